/*
 * Puts one of three multimeter drivers, plus an optional electronic load, behind a single
 * measuring interface that returns readings as text. Each constructor fills one driver field.
 * Every measuring method checks the fields in the same order, agi_multimeter, kei_multimeter,
 * keysight_multi, uses the first that is set, and returns "NaN" when none is. For kei_multimeter
 * and keysight_multi, get_volt reduces the range text to "1", "10" or "100". For channels 105, 106
 * and 108 it also switches a signal route through steuer_io around the reading. The load methods
 * act only when a constructor taking a gbl_steuer_last was used.
 */
using System;
using System.Linq;
using Prüfsystem.Geräteklassen;

namespace Prüfsystem.Global
{
    public class gbl_steuer_multimeter
    {
        /// <summary>
        /// Only one of these three driver fields is set per instance, and it decides which branch
        /// every measuring method takes.
        /// </summary>
        agilent_multiport agi_multimeter;
        agilent_multimeter keysight_multi;
        keithley_gpib kei_multimeter;
        gbl_steuer_IO steuer_io;
        /// <summary>
        /// Stays null with the agi_multimeter constructor, so the load methods then do nothing or
        /// return 0.
        /// </summary>
        Prüfsystem.Geräteklassen.gbl_steuer_last last;
        public gbl_steuer_multimeter(agilent_multiport agi_multimeter, gbl_steuer_IO steuer_io)
        {
            this.agi_multimeter = agi_multimeter;
            this.steuer_io = steuer_io;
        }
        public gbl_steuer_multimeter(keithley_gpib kei_multimeter, gbl_steuer_IO steuer_io, Prüfsystem.Geräteklassen.gbl_steuer_last last)
        {
            this.kei_multimeter = kei_multimeter;
            this.steuer_io = steuer_io;
            this.last = last;
        }

        public gbl_steuer_multimeter(agilent_multimeter keysight_multi, gbl_steuer_IO steuer_io, Prüfsystem.Geräteklassen.gbl_steuer_last last)
        {
            this.keysight_multi = keysight_multi;
            this.steuer_io = steuer_io;
            this.last = last;
        }

        /// <summary>
        /// For callers that do not need the switching error text from steuer_io; the error is
        /// thrown away.
        /// </summary>
        public string get_volt(int kanal, string messbereich)
        {
            string error = "";
            return get_volt(kanal, messbereich, ref error);
        }


        public string get_volt(int kanal, string messbereich, ref string error)
        {

            // agi_multimeter gets channel and range text unchanged, and none of the steuer_io
            // switching below happens for it.
            if (agi_multimeter != null)
                return agi_multimeter.get_volt(kanal, messbereich);
            else if (kei_multimeter != null)
            {
                // Range mapping traced: "250mV" becomes "0.100", then 0.1, giving "1". "5V"
                // becomes "5", giving "10". "24V" gives "100". Anything below 0.1 also ends as
                // "1".
                if (messbereich.Contains("mV"))
                {
                    messbereich = "0.100";
                }
                messbereich = messbereich.Replace("V", "");

                if (Convert.ToDouble(messbereich.Replace(".", ",")) > 10)
                    messbereich = "100";
                else if (Convert.ToDouble(messbereich.Replace(".", ",")) <= 10 && Convert.ToDouble(messbereich.Replace(".", ",")) >= 1)
                    messbereich = "10";
                else if (Convert.ToDouble(messbereich.Replace(".", ",")) < 1 && Convert.ToDouble(messbereich.Replace(".", ",")) >= 0.1)
                    messbereich = "1";
                else
                    messbereich = "1";

                // Channel 108 only sets the route here. It is not one of the bracketed cases
                // below, so it ends in the plain reading, and this branch never resets the route.
                if (kanal == 108)//DI6 Diag,Ana-Eingang
                {
                    steuer_io.set_Xport_DI_OUT_Spannungsmessung();
                }

                // Channels 106 and 105 switch their route on, take one reading, and switch it off
                // before returning. Switching errors are written to error but do not stop the
                // reading.
                if (kanal == 106)//DI4 Overvoltage
                {
                    steuer_io.set_Xport_DO_Spannungsmessung(true, ref error);
                    string temp = kei_multimeter.get_volt(messbereich);
                    steuer_io.set_Xport_DO_Spannungsmessung(false, ref error);
                    return temp;
                }
                else if (kanal == 105)//DI5 Andere
                {
                    steuer_io.set_spannung_messung_aktor_weiterleitung(true, ref error);
                    string temp = kei_multimeter.get_volt(messbereich);
                    steuer_io.set_spannung_messung_aktor_weiterleitung(false, ref error);
                    return temp;
                }
                else
                    return kei_multimeter.get_volt(messbereich);


            }
            else if (keysight_multi != null)
            {

                if (messbereich.Contains("mV"))
                {
                    messbereich = "0.100";
                }
                messbereich = messbereich.Replace("V", "");

                if (Convert.ToDouble(messbereich.Replace(".", ",")) > 10)
                    messbereich = "100";
                else if (Convert.ToDouble(messbereich.Replace(".", ",")) <= 10 && Convert.ToDouble(messbereich.Replace(".", ",")) >= 1)
                    messbereich = "10";
                else if (Convert.ToDouble(messbereich.Replace(".", ",")) < 1 && Convert.ToDouble(messbereich.Replace(".", ",")) >= 0.1)
                    messbereich = "1";
                else
                    messbereich = "1";
                //Multimeter access Belastungswiederstände
                if (kanal == 108)//Analog,Diag Messung
                {
                    // The 150 load goes on first and gets 300 ms to settle before the route is
                    // set. It is switched off in the last else branch, after the reading.
                    steuer_io.setDI_belastung_150(true);
                    System.Threading.Thread.Sleep(300);
                    steuer_io.set_Xport_DI_OUT_Spannungsmessung();
                }

                if (kanal == 106)//Overvoltage messung
                {
                    steuer_io.set_Xport_DO_Spannungsmessung(true, ref error);
                    System.Threading.Thread.Sleep(100);
                    double temp = 0;
                    keysight_multi.get_spannung(Convert.ToDouble(messbereich), ref temp);
                    steuer_io.set_Xport_DO_Spannungsmessung(false, ref error);
                    return temp.ToString();
                }
                else if (kanal == 105)
                {
                    //Messung spannung am Aktor 
                    steuer_io.set_spannung_messung_aktor_weiterleitung(true, ref error);
                    System.Threading.Thread.Sleep(100);
                    double temp = 0;
                    keysight_multi.get_spannung(Convert.ToDouble(messbereich), ref temp);
                    steuer_io.set_spannung_messung_aktor_weiterleitung(false, ref error);
                    return temp.ToString();
                }
                else
                {
                    double temp = 0;
                    keysight_multi.get_spannung(Convert.ToDouble(messbereich), ref temp);
                    if (kanal == 108)
                    {
                        steuer_io.setDI_belastung_150(false);
                    }

                    // Readings within ±0.0001 become exactly 0. This happens only on this path,
                    // which includes channel 108, and not for 105 or 106.
                    if (temp <= 0.0001 && temp >= -0.0001)
                        temp = 0;
                    return temp.ToString();
                }


            }
            else
                return "NaN";
        }

        /// <summary>
        /// Only keysight_multi gets the range as a number, parsed with the current culture.
        /// kei_multimeter gets the text as given, and kanal is used only by agi_multimeter.
        /// </summary>
        public string get_ohm(int kanal, string messbereich)
        {
            if (agi_multimeter != null)
                return agi_multimeter.get_ohm(kanal, messbereich);
            else if (kei_multimeter != null)
            {
                return kei_multimeter.get_ohm(messbereich);
            }
            else if (keysight_multi != null)
            {
                double temp = 0;
                keysight_multi.get_wiederstand(Convert.ToDouble(messbereich), ref temp);
                return temp.ToString();
            }
            else
                return "NaN";
        }


        /// <summary>
        /// agi_multimeter returns a fixed text instead of a reading. multi chooses between the two
        /// kei_multimeter current calls, and no branch uses kanal.
        /// </summary>
        public string get_strom(int kanal, string messbereich, bool multi)
        {
            if (agi_multimeter != null)
                return "nicht implementiert";
            else if (kei_multimeter != null)
            {
                if (multi)
                    return kei_multimeter.get_strom_multi(messbereich);
                else
                    return kei_multimeter.get_strom(messbereich);

            }
            else if (keysight_multi != null)
            {
                double temp = 0;
                keysight_multi.get_strom(Convert.ToDouble(messbereich), ref temp);
                return temp.ToString();
            }
            else
                return "NaN";
        }

        /// <summary>
        /// Only agi_multimeter and kei_multimeter are waited on. With keysight_multi this returns
        /// at once.
        /// </summary>
        public void waitfor()
        {
            if (agi_multimeter != null)
                agi_multimeter.waitfor();
            if (kei_multimeter != null)
                kei_multimeter.waitfor();

        }

        public void set_elast_output(bool state)
        {
            if (last != null)
                last.set_Output(state);
        }

        /// <summary>
        /// Switches the load output on, waits 200 ms, reads the current, then switches it off.
        /// Returns 0 when no load is set.
        /// </summary>
        public double get_eLast_strom()
        {
            double output = 0;
            if (last != null)
            {
                last.set_Output(true);
                System.Threading.Thread.Sleep(200);
                last.get_strom(ref output);
                last.set_Output(false);
            }
            return output;
        }
        /// <summary>
        /// Reads without touching the load output, so the caller must switch it on first, for
        /// example with set_elast_output(true).
        /// </summary>
        public double get_eLast_mess_strom()
        {
            double output = 0;
            if (last != null)
            {
                last.get_strom(ref output);
            }
            return output;
        }
        /// <summary>
        /// Same on, 200 ms, read, off order as get_eLast_strom, but reads voltage.
        /// </summary>
        public double get_eLast_spannung()
        {
            double output = 0;

            if (last != null)
            {
                last.set_Output(true);
                System.Threading.Thread.Sleep(200);
                last.get_spannung(ref output);
                last.set_Output(false);
            }
            return output;
        }

    }
}
