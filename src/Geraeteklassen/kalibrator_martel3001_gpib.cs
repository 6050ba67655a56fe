/*
 * Drives a calibrator over GPIB by sending text commands through a cls_GPIB object built in the
 * constructor. connect sets the verbindung flag, and write and write_read only talk to the device
 * while it is set, so connect must succeed before any measurement or output call has an effect.
 * Setters send commands through write; the two measurement getters select a measuring function and
 * then parse the first comma-separated field of the VAL? reply.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Geraete.Geräteklassen
{
    public class kalibrator_martel3001_gpib
    {
        private Pruefsystem_allg.allgemein allg;
        private  bool verbindung = false;
        DeviceLibrary.Geräteklassen.cls_GPIB gpib = null;

        public kalibrator_martel3001_gpib(Pruefsystem_allg.allgemein allg, int board_nr, int device_nr, int karten_art)
        {
            this.allg = allg;
            gpib = new DeviceLibrary.Geräteklassen.cls_GPIB(board_nr, device_nr, karten_art);
        }

        /// <summary>
        /// Only IOException is caught and logged; any other exception from gpib.connect reaches the
        /// caller and leaves verbindung unchanged.
        /// </summary>
        public bool connect()
        {
                try
                {
                    verbindung = gpib.connect();
                    return verbindung;
                }
                catch (System.IO.IOException e)
                {
                    allg.debug_log += " cls_martel3001 Port Open Error: " + e.Message;

                    return false;
                }
        }

        public bool disconnect()
        {
                try
                {
                    return verbindung = gpib.disconnect();
                }
                catch (System.IO.IOException e)
                {
                    allg.debug_log += e.Message;
                    return false;
                }
        }

        private bool write(string send)
        {
            // Any exception from the send is logged and reported as false; otherwise, including
            // when nothing is sent because the flag is not set, the method pauses 5 ms and returns
            // true.
            try
            {
                if (verbindung)
                    gpib.write(send);
            }
            catch
            {
                allg.debug_log += "Fehler bei der Kommunikation mit martel3001_gpib";
                return false;
            }
            Thread.Sleep(5);
            return true;
        }

        /// <summary>
        /// Returns an empty string when not connected; exceptions from gpib.write_read are not
        /// caught here and reach the caller.
        /// </summary>
        private string write_read(string send)
        {
            string s = "";
            if (verbindung)
                s = gpib.write_read(send);
            return s;
        }


        /// <summary>
        /// Reports false without any traffic when not connected; otherwise an empty reply, the text
        /// null or the text timeout count as no device. An exception swallowed in get_idn leaves
        /// idn empty, so it also yields false.
        /// </summary>
        public bool get_socket_state()
        {
            if (!verbindung)
            {
                return false;
            }
            else
            {
                string idn = "";
                get_idn(ref idn);
                if(idn == "null" || idn == "timeout" || idn == "")
                        return false;
                verbindung = true;
                return true;
            }


        }

        public void get_idn(ref string idn)
        {
            try
            {
                idn = write_read("*IDN?");
            }
            catch (Exception e) when (e is System.IO.IOException || e is NationalInstruments.NI4882.GpibException) // kein Gerät oder keine Antwort
            {
                allg.debug_log += "cls_martel3001 get_idn Error: " + e.Message;
            }
        }

        /// <summary>
        /// Die Funktion holt den Aktuellen Strom
        /// </summary>
        public double getStromEingang(double range)
        {
            string e_st = "";
            double strom = 0;
            write("ISO_MEAS DCI");
            // Only the first comma-separated field is parsed: a reply such as "0.0125,x" gives
            // 0.0125, and an empty reply, as when not connected, gives NaN instead of a parse
            // error.
            e_st = write_read("VAL?").Split(',')[0];
            strom = e_st == "" ? double.NaN : double.Parse(e_st, CultureInfo.InvariantCulture); // leer: nicht verbunden
            return strom;
        }
        /// <summary>
        /// Die Funktion holt die aktuelle Spannung
        /// </summary>
        public double getSpannungEingang(double range)
        {
            // A range of magnitude up to 10 selects DC10V, anything larger DC100V: -10 and 10 give
            // DC10V, 10.5 gives DC100V.
            if (Math.Abs(range) <= 10)
                write("ISO_MEAS DC10V");
            else
                write("ISO_MEAS DC100V");
            string e_st = "";
            double strom = 0;
            e_st = write_read("VAL?").Split(',')[0];
            strom = e_st == "" ? double.NaN : double.Parse(e_st, CultureInfo.InvariantCulture); // leer: nicht verbunden
            return strom;

        }

        /// <summary>
        /// Die funktion setzt den Ausgangsstrom des Testgeräts
        /// </summary>
        /// <param name="strom"></param>
        public void setStromAusgang(double strom)
        {
            write("OUT " + strom.ToString(CultureInfo.InvariantCulture) + " A");
        }

        /// <summary>
        /// Die funktion setzt die Ausgangsspannung des Testgeräts
        /// </summary>
        public void setSpannungAusgang(double spannung)
        {
            write("OUT " + spannung.ToString(CultureInfo.InvariantCulture) + " V");
        }

        /// <summary>
        /// Die funktion setzt den Ausgangswiderstand des Testgeräts
        /// </summary>
        public void setOhmAusgang(double wiederstand)
        {
            // Values above 400 select OHMS_HIGH, exactly 400 still uses OHMS_LOW; the range
            // command is sent before the value.
            if (wiederstand > 400)
                write("RTD_TYPE OHMS_HIGH");
            else
                write("RTD_TYPE OHMS_LOW");
            write("OUT " + wiederstand.ToString(CultureInfo.InvariantCulture) + " Ohm");
        }

        /// <summary>
        /// die funktion schaltet den ausgang des Testgeräts  ein 
        /// </summary>
        public void setOutputEnable()
        {
            write("OPER");
        }

        /// <summary>
        /// die funktion schaltet den Ausgang des Testgeräts  aus 
        /// </summary>
        public void setOutputDisable()
        {
            write("STBY");
        }

        public void waitfor()
        {
            string idn = "";
            get_idn(ref idn);
        }

        /// <summary>
        /// die funktion setzt das testgerät auf wkeinstellung zurück 
        /// </summary>
        public void reset()
        {
            // Each command goes through write, so each is followed by a 5 ms pause and none is
            // sent while disconnected.
            write("*RST");
            write("*CLS");
            write("*RST");
        }
    }
}
