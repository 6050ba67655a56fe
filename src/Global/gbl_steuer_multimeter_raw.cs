/*
 * Gives direct access to a single multimeter, chosen by which constructor was used. Unlike
 * gbl_steuer_multimeter, it does no channel routing and drives no electronic load. connect,
 * disconnect, reset and every measuring call go to the multiport first, then the Keithley, then
 * the Keysight meter. The measuring methods return NaN when no meter is set.
 */
using System;
using Geraete.Geräteklassen;

namespace Geraete.Global
{
    public class gbl_steuer_multimeter_raw
    {
        agilent_multiport agi_multi_port;
        agilent_multimeter keysight_multimeter;
        keithley_gpib kei_multimeter;

        public gbl_steuer_multimeter_raw(agilent_multiport agi_multi_port)
        {
            this.agi_multi_port = agi_multi_port;
        }

        public gbl_steuer_multimeter_raw(keithley_gpib keithley_multimeter)
        {
            this.kei_multimeter = keithley_multimeter;
        }

        public gbl_steuer_multimeter_raw(agilent_multimeter keysight_multi)
        {
            this.keysight_multimeter = keysight_multi;
        }

        public void connect()
        {
            if (agi_multi_port != null) agi_multi_port.open_socket();
            else if (kei_multimeter != null) kei_multimeter.open_socket();
            else if (keysight_multimeter != null) keysight_multimeter.connect();
        }

        public void disconnect()
        {
            if (agi_multi_port != null) agi_multi_port.close_socket();
            else if (kei_multimeter != null) kei_multimeter.close_socket();
            else if (keysight_multimeter != null) keysight_multimeter.disconnect();
        }

        /// <summary>
        /// reset has no Keysight branch, so it does nothing for that meter.
        /// </summary>
        public void reset()
        {
            if (agi_multi_port != null) agi_multi_port.reset_multiport();
            else if (kei_multimeter != null) kei_multimeter.reset();
        }

        /// <summary>
        /// The arguments are passed in swapped order, because get_spannung_DC takes the range first
        /// and the channel as an optional second argument.
        /// </summary>
        public double get_volt(int kanal, double messbereich)
        {
            return get_spannung_DC(messbereich, kanal);
        }

        /// <summary>
        /// kanal defaults to 0 and is only passed to the multiport; the Keithley and Keysight calls
        /// do not receive it.
        /// </summary>
        public double get_spannung_DC(double messbereich, int kanal = 0)
        {
            if (agi_multi_port != null)
            {
                double retVal = 0;
                agi_multi_port.get_volt(kanal, messbereich, ref retVal);
                return retVal;
            }
            else if(kei_multimeter != null)
            {
                double retval = 0;
                kei_multimeter.get_spannung_DC(messbereich, ref retval);
                return retval;
            }else if(keysight_multimeter != null)
            {
                double retval = 0;
                keysight_multimeter.get_spannung_dc(messbereich, ref retval);
                // Keysight readings within ±0.0001 are set to 0, so -0.00008 becomes 0. Keithley
                // and multiport readings are returned unfiltered.
                if (retval <= 0.0001 && retval >= -0.0001) //rauschen rausfiltern
                    retval = 0;
                return retval;
            }
            return double.NaN;
        }

        public double get_ohm(int kanal, double messbereich)
        {
            if(agi_multi_port != null)
            {
                double retVal = 0;
                agi_multi_port.get_wiederstand(kanal, messbereich, ref retVal);
                return retVal;
            }else if(kei_multimeter != null)
            {
                double retval = 0;
                kei_multimeter.get_wiederstand(messbereich, ref retval);
                return retval;
            }else if(keysight_multimeter != null)
            {
                double retval = 0;
                keysight_multimeter.get_wiederstand(messbereich, ref retval);
                return retval;
            }
            return double.NaN;
        }

        public double getStromDC(double messbereich, int kanal = 0, bool multi = false)
        {
            // The multiport throws here. For the Keithley, multi switches to get_strom_multi with
            // the range passed as text, and the Keysight ignores multi.
            if (agi_multi_port != null) throw new Exception("nicht implementiert");
            if(kei_multimeter != null)
            {
                if (multi)
                    return Convert.ToDouble(kei_multimeter.get_strom_multi(messbereich.ToString()));
                else
                {
                    double retval = 0;
                    kei_multimeter.get_strom_dc(messbereich, ref retval);
                    return retval;
                }
            }else if(keysight_multimeter != null)
            {
                double retval = 0;
                keysight_multimeter.get_strom_dc(messbereich, ref retval);
                return retval;
            }
            return double.NaN;
        }

        /// <summary>
        /// No wait step exists for the Keysight meter, so for it this returns immediately.
        /// </summary>
        public void waitfor()
        {
            if (agi_multi_port != null) agi_multi_port.waitfor();
            if(kei_multimeter != null) kei_multimeter.waitfor();
        }
    }
}
