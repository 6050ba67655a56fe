/*
 * Forwards calibrator commands to one of two device drivers, a GPIB one or a serial one, depending
 * on which constructor built the object. Each public method checks the serial driver first, then
 * the GPIB driver, and calls the method of the same name on whichever one is set. When neither is
 * set, for example after passing null to a constructor, the method appends a message to
 * allg.debug_log. It then returns false, NaN or nothing.
 */
using System.Security.Cryptography;
using Geraete.Geräteklassen;
using Pruefsystem_allg;

namespace Geraete.Global
{
    public class gbl_steuer_kalibrator
    {
        /// <summary>
        /// Shared object whose debug_log string gets a trace line at construction and from every
        /// call that finds no driver.
        /// </summary>
        allgemein allg;
        /// <summary>
        /// At most one of the two driver fields is non-null, because each constructor clears both
        /// before storing the one it receives.
        /// </summary>
        kalibrator_martel3001_gpib martel3001_gpib;
        kalibrator_martel3001_serial martel3001_serial;

        /// <summary>
        /// Selects the GPIB path and leaves the serial field null, so every later call is
        /// dispatched to martel3001_gpib.
        /// </summary>
        public gbl_steuer_kalibrator(allgemein allg, kalibrator_martel3001_gpib martel3001_gpib)
        {
            this.martel3001_gpib = null;
            martel3001_serial = null;

            this.allg = allg;
            allg.debug_log += "Init kalibrator_martel3001_gpib";
            this.martel3001_gpib = martel3001_gpib;
        }

        /// <summary>
        /// Selects the serial path and leaves the GPIB field null.
        /// </summary>
        public gbl_steuer_kalibrator(allgemein allg, kalibrator_martel3001_serial martel3001_serial)
        {
            martel3001_gpib = null;
            this.martel3001_serial = null;

            this.allg = allg;
            allg.debug_log += "Init martel3001_serial";
            this.martel3001_serial = martel3001_serial;
        }


        /// <summary>
        /// Returns the driver's connect result, or false with no driver, so a false return does not
        /// separate a failed connection from a missing driver.
        /// </summary>
        public bool connect()
        {
            if (martel3001_serial != null)
                return martel3001_serial.connect();
            else if (martel3001_gpib != null)
                return martel3001_gpib.connect();
            else
            {
                allg.debug_log += "connect unbekanntes gerät";
                return false;
            }
        }

        public bool get_socket_state()
        {
            if (martel3001_serial != null)
                return martel3001_serial.get_socket_state();
            else if (martel3001_gpib != null)
                return martel3001_gpib.get_socket_state();
            else
            {
                allg.debug_log += "get_socket_state unbekanntes gerät";
                return false;
            }
        }

        /// <summary>
        /// Fills idn through the driver; with no driver, idn keeps whatever value the caller passed
        /// in.
        /// </summary>
        public void get_idn(ref string idn)
        {
            if (martel3001_serial != null)
                martel3001_serial.get_idn(ref idn);
            else if (martel3001_gpib != null)
                martel3001_gpib.get_idn(ref idn);
            else
            {
                allg.debug_log += "get_socket_state unbekanntes gerät";
               
            }
        }

        /// <summary>
        /// range is passed unchanged to the driver. NaN marks the no-driver case, so callers must
        /// test for it with double.IsNaN, since NaN never compares equal to itself.
        /// </summary>
        public double getStromEingang(double range)
        {
            if (martel3001_serial != null)
                return martel3001_serial.getStromEingang(range);
            else if (martel3001_gpib != null)
                return martel3001_gpib.getStromEingang(range);
            else
            {
                allg.debug_log += "getStromEingang unbekanntes gerät";
                return double.NaN;
            }
        }

        public double getSpannungEingang(double range)
        {
            if (martel3001_serial != null)
                return martel3001_serial.getSpannungEingang(range);
            else if (martel3001_gpib != null)
                return martel3001_gpib.getSpannungEingang(range);
            else
            {
                allg.debug_log += "getSpannungEingang unbekanntes gerät";
                return double.NaN;
            }
        }

        /// <summary>
        /// The setters only dispatch and return nothing, so a missing driver shows up only as a
        /// debug_log line.
        /// </summary>
        public void setStromAusgang(double strom)
        {
            if (martel3001_serial != null)
                martel3001_serial.setStromAusgang(strom);
            else if (martel3001_gpib != null)
                martel3001_gpib.setStromAusgang(strom);
            else
            {
                allg.debug_log += "setStromAusgang unbekanntes gerät";

            }
        }

        public void setSpannungAusgang(double spannung)
        {
            if (martel3001_serial != null)
                martel3001_serial.setSpannungAusgang(spannung);
            else if (martel3001_gpib != null)
                martel3001_gpib.setSpannungAusgang(spannung);
            else
            {
                allg.debug_log += "setSpannungAusgang unbekanntes gerät";

            }
        }

        public void setOhmAusgang(double wiederstand)
        {
            if (martel3001_serial != null)
                martel3001_serial.setOhmAusgang(wiederstand);
            else if (martel3001_gpib != null)
                martel3001_gpib.setOhmAusgang(wiederstand);
            else
            {
                allg.debug_log += "setOhmAusgang unbekanntes gerät";

            }
        }

        public void setOutputEnable()
        {
            if (martel3001_serial != null)
                martel3001_serial.setOutputEnable();
            else if (martel3001_gpib != null)
                martel3001_gpib.setOutputEnable();
            else
            {
                allg.debug_log += "setOutputEnable unbekanntes gerät";

            }
        }

        public void setOutputDisable()
        {
            if (martel3001_serial != null)
                martel3001_serial.setOutputDisable();
            else if (martel3001_gpib != null)
                martel3001_gpib.setOutputDisable();
            else
            {
                allg.debug_log += "setOutputDisable unbekanntes gerät";

            }
        }

        /// <summary>
        /// Only the GPIB driver is dispatched here, so an instance built with the serial driver
        /// takes the else branch and only logs.
        /// </summary>
        public void waitfor()
        {
            if (martel3001_gpib != null)
                martel3001_gpib.waitfor();
            else
            {
                allg.debug_log += "setOutputDisable unbekanntes gerät";

            }
        }

        /// <summary>
        /// Dispatches reset to whichever driver is set; what happens on the device is up to the
        /// driver class.
        /// </summary>
        public void reset()
        {
            if (martel3001_serial != null)
                martel3001_serial.reset();
            else if (martel3001_gpib != null)
                martel3001_gpib.reset();
            else
            {
                allg.debug_log += "setOutputDisable unbekanntes gerät";

            }
        }
    }
}
