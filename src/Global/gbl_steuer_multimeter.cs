/*
 * Reads voltage, resistance and current from whichever of three multimeter types was passed to the
 * constructor, and drives an electronic load through gbl_steuer_last. Every measuring method
 * checks the multiport, the Keithley and the Keysight fields in that order, and returns NaN when
 * none is set. For the Keithley and Keysight meters, some channel numbers first switch signal
 * routing through gbl_steuer_IO, then take the reading, and for most of them switch the routing
 * back. The load helpers switch the load output on, wait, read, and switch it off again. They do
 * nothing and return 0 when no load was given, as with the multiport constructor.
 */
using System;
using System.Threading;
using Geraete.Geräteklassen;

namespace Geraete.Global
{
    public class gbl_steuer_multimeter
    {
        agilent_multiport agi_multimeter;
        agilent_multimeter keysight_multi;
        keithley_gpib kei_multimeter;
        gbl_steuer_IO steuer_io;
        gbl_steuer_last last;
        /// <summary>
        /// The multiport constructor stores no load, so for such an instance the eLast methods
        /// always return 0 and set_elast_output does nothing.
        /// </summary>
        public gbl_steuer_multimeter(agilent_multiport agi_multimeter, gbl_steuer_IO steuer_io)
        {
            this.agi_multimeter = agi_multimeter;
            this.steuer_io = steuer_io;
        }

        public gbl_steuer_multimeter(keithley_gpib kei_multimeter, gbl_steuer_IO steuer_io, gbl_steuer_last last)
        {
            this.kei_multimeter = kei_multimeter;
            this.steuer_io = steuer_io;
            this.last = last;
        }

        public gbl_steuer_multimeter(agilent_multimeter keysight_multi, gbl_steuer_IO steuer_io, gbl_steuer_last last)
        {
            this.keysight_multi = keysight_multi;
            this.steuer_io = steuer_io;
            this.last = last;
        }

        public double get_volt(int kanal, double messbereich)
        {
            string error = "";
            return get_volt(kanal, messbereich, ref error);
        }

        /// <summary>
        /// error is written only by the gbl_steuer_IO routing calls; the meters themselves report
        /// nothing into it.
        /// </summary>
        public double get_volt(int kanal, double messbereich, ref string error)
        {
            double retVal;
            if (agi_multimeter != null)
            {
                retVal = 0;
                agi_multimeter.get_volt(kanal, messbereich, ref retVal);
                return retVal;
            }
            else if (kei_multimeter != null)
            {
                // For channel 108 the routing is only added ahead of the ordinary reading in the
                // final else branch, and unlike 105 and 106 it is not switched back in this
                // method.
                if (kanal == 108)
                {
                    steuer_io.set_Xport_DI_OUT_Spannungsmessung();
                }

                // For 106 and 105 the routing is enabled just for the one reading and disabled
                // again before the value is returned.
                if (kanal == 106)
                {
                    steuer_io.set_Xport_DO_Spannungsmessung(true, ref error);
                    retVal = 0;
                    kei_multimeter.get_spannung_DC(messbereich, ref retVal);
                    steuer_io.set_Xport_DO_Spannungsmessung(false, ref error);
                    return retVal;
                }
                else if (kanal == 105)
                {
                    steuer_io.set_spannung_messung_aktor_weiterleitung(true, ref error);
                    retVal = 0;
                    kei_multimeter.get_spannung_DC(messbereich, ref retVal);
                    steuer_io.set_spannung_messung_aktor_weiterleitung(false, ref error);
                    return retVal;
                }
                else
                {
                    retVal = 0;
                    kei_multimeter.get_spannung_DC(messbereich, ref retVal);
                    return retVal;
                }
            }
            else if (keysight_multi != null)
            {

                // The Keysight path also switches setDI_belastung_150 on and waits 300 ms before
                // routing channel 108; it is switched off again after the reading below.
                if (kanal == 108)
                {
                    steuer_io.setDI_belastung_150(true);
                    Thread.Sleep(300);
                    steuer_io.set_Xport_DI_OUT_Spannungsmessung();
                }

                if (kanal == 106)
                {
                    steuer_io.set_Xport_DO_Spannungsmessung(true, ref error);
                    // A 100 ms pause follows the routing switch before the meter is read.
                    Thread.Sleep(100);
                    double retval = 0;
                    keysight_multi.get_spannung_dc(messbereich, ref retval);
                    steuer_io.set_Xport_DO_Spannungsmessung(false, ref error);
                    return retval;
                }
                else if (kanal == 105)
                {
                    steuer_io.set_spannung_messung_aktor_weiterleitung(true, ref error);
                    Thread.Sleep(100);
                    double retval = 0;
                    keysight_multi.get_spannung_dc(messbereich, ref retval);
                    steuer_io.set_spannung_messung_aktor_weiterleitung(false, ref error);
                    return retval;
                }
                else
                {
                    retVal = 0;
                    keysight_multi.get_spannung_dc(messbereich, ref retVal);

                    if (kanal == 108)
                    {
                        steuer_io.setDI_belastung_150(false);
                    }
                    // Readings within ±0.0001 are forced to 0: 0.00005 becomes 0, while 0.0002 is
                    // kept. Only this Keysight branch filters, not the 105 or 106 branches or the
                    // Keithley.
                    if (retVal <= 0.0001 && retVal >= -0.0001) //rauschen rausfiltern
                        retVal = 0;
                    return retVal;
                }


            }
            return double.NaN;
        }

        public double get_ohm(int kanal, double messbereich)
        {
            double retval = 0;
            if (agi_multimeter != null)
            {
                // Only the multiport receives kanal; the Keithley and Keysight calls take just the
                // range.
                agi_multimeter.get_wiederstand(kanal, messbereich, ref retval);
                return retval;
            }
            else if (kei_multimeter != null)
            {
                kei_multimeter.get_wiederstand(messbereich, ref retval);
                return retval;
            }
            else if (keysight_multi != null)
            {
                double retval1 = 0;
                keysight_multi.get_wiederstand(messbereich, ref retval1);
                return retval1;
            }
            return double.NaN;
        }

        public double get_strom(int kanal, double messbereich, bool multi)
        {
            if (agi_multimeter != null) throw new Exception("nicht implementiert");
            else if (kei_multimeter != null)
            {
                if (multi)
                {
                    return Convert.ToDouble(kei_multimeter.get_strom_multi(messbereich.ToString()));
                }
                else
                {
                    double retval = 0;
                    kei_multimeter.get_strom_dc(messbereich, ref retval);
                    return retval;
                }
            }
            else if (keysight_multi != null)
            {
                double retval = 0;
                keysight_multi.get_strom_dc(messbereich, ref retval);
                return retval;
            }
            return double.NaN;
        }

        public void waitfor()
        {
            // There is no wait step for the Keysight meter, so for that meter this returns at
            // once.
            if (agi_multimeter != null) agi_multimeter.waitfor();
            if (kei_multimeter != null) kei_multimeter.waitfor();
        }

        public void set_elast_output(bool state)
        {
            // The result of set_Output is discarded, so a failed switch is not reported to the
            // caller.
            if (last != null)
                last.set_Output(state);
        }

        public double get_eLast_strom()
        {
            double val = 0;
            if (last != null)
            {
                // The output is on only for the 200 ms pause and the reading, then switched off
                // again; val stays 0 when no load is stored.
                last.set_Output(true);
                Thread.Sleep(200);
                last.get_strom(ref val);
                last.set_Output(false);
            }
            return val;

        }

        /// <summary>
        /// Reads the load current without touching the output, for use after the output has already
        /// been switched on through set_elast_output.
        /// </summary>
        public double get_eLast_mess_strom()
        {
            double val = 0;
            if (last != null)
            {
                last.get_strom(ref val);
            }
            return val;
        }

        public double get_eLast_spannung()
        {
            double val = 0;
            if (last != null)
            {
                last.set_Output(true);
                Thread.Sleep(200);
                last.get_spannung(ref val);
                last.set_Output(false);
            }
            return val;
        }
    }
}
