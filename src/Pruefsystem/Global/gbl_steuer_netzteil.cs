/*
 * Drives the power supplies in one of four setups: agi_netzteil1 and agi_netzteil2, one tti_dual,
 * tti_sing1 and tti_sing2 whose two outputs each form one logical channel, or one four-channel
 * hmp_netzteil. Each constructor fills only one setup and leaves the other device fields null.
 * Each method therefore runs every guarded step, but only the filled setup acts. Logical channels
 * 1 and 2 map to the first and second unit, to tti_dual outputs 1 and 2, or to hmp_netzteil
 * channels 1 and 2. hmp_netzteil channels 3 and 4 are reached directly or through the overvoltage
 * flag. Value texts get a point as decimal separator before they are passed on.
 */
using System;
using System.Globalization;
using System.Linq;
using Pruefsystem_allg;
using Prüfsystem.Geräteklassen;


namespace Prüfsystem.Global
{
    public class gbl_steuer_netzteil
    {
        /// <summary>
        /// Outside the setup the constructor fills, these stay null. The methods pick the setup by
        /// null checks alone.
        /// </summary>
        netzteil_agilent agi_netzteil1;
        netzteil_agilent agi_netzteil2;
        netzteil_tti tti_dual;
        netzteil_tti tti_sing1;
        netzteil_tti tti_sing2;
        netzteil_hmp4040 hmp_netzteil;
        /// <summary>
        /// Nearly every method, and every constructor, appends to its debug_log text, so it must
        /// not be null.
        /// </summary>
        allgemein allg;

        /// <summary>
        /// netzteil1 serves logical channel 1 and netzteil2 serves channel 2.
        /// </summary>
        public gbl_steuer_netzteil(allgemein allg, netzteil_agilent netzteil1, netzteil_agilent netzteil2)
        {
            agi_netzteil1 = null;
            agi_netzteil2 = null;
            tti_dual = null;
            tti_sing1 = null;
            tti_sing2 = null;
            hmp_netzteil = null;
            this.allg = allg;

            allg.debug_log += "Init 2 x netzteil_agilent";
            agi_netzteil1 = netzteil1;
            agi_netzteil2 = netzteil2;
        }

        /// <summary>
        /// One unit with two outputs: output 1 serves logical channel 1 and output 2 serves channel
        /// 2.
        /// </summary>
        public gbl_steuer_netzteil(allgemein allg, netzteil_tti tti_dual)
        {
            agi_netzteil1 = null;
            agi_netzteil2 = null;
            this.tti_dual = null;
            tti_sing1 = null;
            tti_sing2 = null;
            hmp_netzteil = null;
            this.allg = allg;

            allg.debug_log += "Init tti_dual";
            this.tti_dual = tti_dual;
        }
        /// <summary>
        /// Each unit drives both of its outputs as one logical channel. Voltages are split in half
        /// across the two outputs and added up again on readback in get_Volt_output.
        /// </summary>
        public gbl_steuer_netzteil(allgemein allg, netzteil_tti tti_sing1, netzteil_tti tti_sing2)
        {
            agi_netzteil1 = null;
            agi_netzteil2 = null;
            tti_dual = null;
            this.tti_sing1 = null;
            this.tti_sing2 = null;
            hmp_netzteil = null;
            this.allg = allg;

            allg.debug_log += "Init 2 x tti_sing1";
            this.tti_sing1 = tti_sing1;
            this.tti_sing2 = tti_sing2;
        }

        /// <summary>
        /// Four channels. Channels 3 and 4 are used by the overvoltage mode of set_volt and
        /// set_curr and by the per-channel methods.
        /// </summary>
        public gbl_steuer_netzteil(allgemein allg, netzteil_hmp4040 hmp_netzteil)
        {
            agi_netzteil1 = null;
            agi_netzteil2 = null;
            tti_dual = null;
            tti_sing1 = null;
            tti_sing2 = null;
            this.hmp_netzteil = null;
            this.allg = allg;

            allg.debug_log += "Init hmp_netzteil";
            this.hmp_netzteil = hmp_netzteil;
        }

        /// <summary>
        /// Halves a voltage text for setups that split one voltage over two outputs. For the
        /// result, the comma becomes a point and the text is parsed invariantly, so "24" and "24,0"
        /// both give 12. The half is rounded to two decimals and formatted, and any comma turns
        /// back into a point. For example, "12,5" gives "6.25".
        /// </summary>
        public string volt_halbe(string volt)
        {
            allg.debug_log += "volt_halbe() RAW :" + volt;
            double zahl = (double.Parse(volt, System.Globalization.NumberStyles.Any));
            double zahl2 = (double.Parse(volt.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture));
            double temp = (double.Parse(volt.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture) / 2);

            temp = Math.Round(temp, 2);
            allg.debug_log += "volt_halbe() Halb:" + temp.ToString();
            return temp.ToString().Replace(",", ".");
        }

        /// <summary>
        /// Sets both logical channels at once. An empty string leaves that side alone. A null value
        /// is not filtered here and would reach Replace or volt_halbe. ueberspannung affects only
        /// hmp_netzteil.
        /// </summary>
        public void set_volt(string volt1, string volt2,bool ueberspannung = false)
        {
            allg.debug_log += "netzteil set_volt " + volt1 + " " + volt2;

            if (agi_netzteil1 != null && volt1 != "")
                agi_netzteil1.set_volt(volt1.Replace(",", "."));

            if (agi_netzteil2 != null && volt2 != "")
                agi_netzteil2.set_volt(volt2.Replace(",", "."));

            if (tti_dual != null && volt1 != "")
                tti_dual.set_volt(1, volt1.Replace(",", "."));

            if (tti_dual != null && volt2 != "")
                tti_dual.set_volt(2, volt2.Replace(",", "."));

            // Each single unit gets half the requested voltage on both outputs, because the
            // outputs are read back as a series sum. For example, 24 becomes 12 on outputs 1 and
            // 2.
            if (tti_sing1 != null && volt1 != "")
            {
                tti_sing1.set_volt(1, volt_halbe(volt1));
                tti_sing1.set_volt(2, volt_halbe(volt1));
            }
            if (tti_sing2 != null && volt2 != "")
            {
                tti_sing2.set_volt(1, volt_halbe(volt2));
                tti_sing2.set_volt(2, volt_halbe(volt2));
            }
            if (hmp_netzteil != null)
            {
                // Normal mode writes the full voltage to hmp_netzteil channels 1 and 2.
                // Overvoltage mode halves each value onto a pair: volt1 to channels 1 and 3, volt2
                // to channels 2 and 4, so 30 becomes 15 on both. The single & gives the same
                // result as && here because both operands are plain bools.
                if (volt1 != "" && !ueberspannung)
                {
                    hmp_netzteil.set_volt(1, volt1.Replace(",", "."));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 1:" + volt1;
                }
                else if(volt1 != "" & ueberspannung)
                {
                    hmp_netzteil.set_volt(1, volt_halbe(volt1));
                    hmp_netzteil.set_volt(3, volt_halbe(volt1));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 1:" + volt_halbe(volt1);
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 3:" + volt_halbe(volt1);
                }

                if (volt2 != "" && !ueberspannung)
                {
                    hmp_netzteil.set_volt(2, volt2.Replace(",", "."));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 2:" + volt2;

                }
                else if(volt2 != "" & ueberspannung)
                {
                    hmp_netzteil.set_volt(2, volt_halbe(volt2));
                    hmp_netzteil.set_volt(4, volt_halbe(volt2));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 2:" + volt_halbe(volt2);
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 4:" + volt_halbe(volt2);
                }

            }
        }

        /// <summary>
        /// Per-channel variant with no overvoltage mode. The value goes unhalved to hmp_netzteil,
        /// so channels 3 and 4 must be set separately. Channels 3 and 4 have no effect on the other
        /// setups, and numbers outside 1 to 4 change nothing.
        /// </summary>
        public void set_volt(int channel,string volt)
        {
            allg.debug_log += "netzteil set_volt CH: " + channel.ToString()+"V: "+volt;

            if (agi_netzteil1 != null && volt != "" && channel == 1)
                agi_netzteil1.set_volt(volt.Replace(",", "."));

            if (agi_netzteil2 != null && volt != "" && channel == 2)
                agi_netzteil2.set_volt(volt.Replace(",", "."));

            if (tti_dual != null && volt != "" && channel==1)
                tti_dual.set_volt(1, volt.Replace(",", "."));

            if (tti_dual != null && volt != "" && channel == 2)
                tti_dual.set_volt(2, volt.Replace(",", "."));


            if (tti_sing1 != null && volt != "" && channel == 1)
            {
                tti_sing1.set_volt(1, volt_halbe(volt));
                tti_sing1.set_volt(2, volt_halbe(volt));
            }
            if (tti_sing2 != null && volt != "" && channel == 2)
            {
                tti_sing2.set_volt(1, volt_halbe(volt));
                tti_sing2.set_volt(2, volt_halbe(volt));
            }
            if (hmp_netzteil != null && volt != "" && channel == 1)
                hmp_netzteil.set_volt(1, volt.Replace(",", "."));

            if (hmp_netzteil != null && volt != "" && channel == 2)
                hmp_netzteil.set_volt(2, volt.Replace(",", "."));

            if (hmp_netzteil != null && volt != "" && channel == 3)
                hmp_netzteil.set_volt(3, volt.Replace(",", "."));

            if (hmp_netzteil != null && volt != "" && channel == 4)
                hmp_netzteil.set_volt(4, volt.Replace(",", "."));
        }

        /// <summary>
        /// Same channel mapping as set_volt(string, string), except that current is never halved.
        /// Each single TTi unit, and each hmp_netzteil pair in overvoltage mode, gets the full
        /// value on both outputs.
        /// </summary>
        public void set_curr(string strom1, string strom2,bool ueberspannung = false)
        {
            allg.debug_log += "netzteil set_curr " + strom1 + " " + strom2;

            if (agi_netzteil1 != null && strom1 != "")
                agi_netzteil1.set_curr(strom1.Replace(",", "."));

            if (agi_netzteil2 != null && strom2 != "")
                agi_netzteil2.set_curr(strom2.Replace(",", "."));

            if (tti_dual != null && strom1 != "")
                tti_dual.set_curr(1, strom1.Replace(",", "."));

            if (tti_dual != null && strom2 != "")
                tti_dual.set_curr(2, strom2.Replace(",", "."));

            if (tti_sing1 != null && strom1 != "")
            {
                tti_sing1.set_curr(1, strom1.Replace(",", "."));
                tti_sing1.set_curr(2, strom1.Replace(",", "."));
            }
            if (tti_sing2 != null && strom2 != "")
            {
                tti_sing2.set_curr(1, strom2.Replace(",", "."));
                tti_sing2.set_curr(2, strom2.Replace(",", "."));
            }
            if (hmp_netzteil != null)
            {
                // With the overvoltage flag set, the limits are also copied to channels 3 and 4.
                // These are the same channel pairs that set_volt uses in that mode.
                if(!ueberspannung)
                {

                    if (strom1 != "")
                    {
                        hmp_netzteil.set_curr(1, strom1.Replace(",", "."));
                        allg.debug_log += "set_curr() hmp_netzteil set Kanal 1:" + strom1;
                    }

                    if (strom2 != "")
                    {
                        hmp_netzteil.set_curr(2, strom2.Replace(",", "."));
                        allg.debug_log += "set_curr() hmp_netzteil set Kanal 2:" + strom2;
                    }
                }
                else
                {

                    if (strom1 != "")
                    {
                        hmp_netzteil.set_curr(1, strom1.Replace(",", "."));
                        hmp_netzteil.set_curr(3, strom1.Replace(",", "."));
                        allg.debug_log += "set_curr() hmp_netzteil set Kanal 1 und 3:" + strom1;
                    }

                    if (strom2 != "")
                    {
                        hmp_netzteil.set_curr(2, strom2.Replace(",", "."));
                        hmp_netzteil.set_curr(4, strom2.Replace(",", "."));
                        allg.debug_log += "set_curr() hmp_netzteil set Kanal 2 und 4:" + strom2;
                    }
                }
            }
        }
        /// <summary>
        /// Per-channel current setter. Like set_volt(int, string), it has no overvoltage pairing,
        /// ignores unknown channel numbers and skips empty text.
        /// </summary>
        public void set_curr(int channel, string strom)
        {
            allg.debug_log += "netzteil set_curr CH: " + channel.ToString()+ " Strom" + strom;

            if (agi_netzteil1 != null && strom != "" && channel == 1)
                agi_netzteil1.set_curr(strom.Replace(",", "."));

            if (agi_netzteil2 != null && strom != "" && channel == 2)
                agi_netzteil2.set_curr(strom.Replace(",", "."));

            if (tti_dual != null && strom != "" && channel == 1)
                tti_dual.set_curr(1, strom.Replace(",", "."));

            if (tti_dual != null && strom != "" && channel == 2)
                tti_dual.set_curr(2, strom.Replace(",", "."));

            if (tti_sing1 != null && strom != "" && channel == 1)
            {
                tti_sing1.set_curr(1, strom.Replace(",", "."));
                tti_sing1.set_curr(2, strom.Replace(",", "."));
            }
            if (tti_sing2 != null && strom != "" && channel == 2)
            {
                tti_sing2.set_curr(1, strom.Replace(",", "."));
                tti_sing2.set_curr(2, strom.Replace(",", "."));
            }
            if (hmp_netzteil != null && strom != "" && channel == 1)
                hmp_netzteil.set_curr(1, strom.Replace(",", "."));

            if (hmp_netzteil != null && strom != "" && channel == 2)
                hmp_netzteil.set_curr(2, strom.Replace(",", "."));

            if (hmp_netzteil != null && strom != "" && channel == 3)
                hmp_netzteil.set_curr(3, strom.Replace(",", "."));

            if (hmp_netzteil != null && strom != "" && channel == 4)
                hmp_netzteil.set_curr(4, strom.Replace(",", "."));
        }

        /// <summary>
        /// output_state3 and output_state4 reach only hmp_netzteil. They default to false, so a
        /// two-argument call switches hmp_netzteil channels 3 and 4 off. Unlike the setters,
        /// nothing is skipped: every filled device output is driven to its given state.
        /// </summary>
        public void set_output(bool output_state1, bool output_state2, bool output_state3 = false, bool output_state4 = false)
        {
            allg.debug_log += "netzteil set_output 1: " + output_state1.ToString() + " 2" + output_state2.ToString();
            if (agi_netzteil1 != null)
                agi_netzteil1.set_output(output_state1);

            if (agi_netzteil2 != null)
                agi_netzteil2.set_output(output_state2);

            if (tti_dual != null)
                tti_dual.set_output(1, output_state1);

            if (tti_dual != null)
                tti_dual.set_output(2, output_state2);

            // Both outputs of a single unit switch together because they form one logical channel.
            if (tti_sing1 != null)
            {
                tti_sing1.set_output(1, output_state1);
                tti_sing1.set_output(2, output_state1);
            }
            if (tti_sing2 != null)
            {
                tti_sing2.set_output(1, output_state2);
                tti_sing2.set_output(2, output_state2);
            }
            if (hmp_netzteil != null)
                hmp_netzteil.set_output(1, output_state1);

            if (hmp_netzteil != null)
                hmp_netzteil.set_output(2, output_state2);

            if (hmp_netzteil != null)
                hmp_netzteil.set_output(3, output_state3);

            if (hmp_netzteil != null)
                hmp_netzteil.set_output(4, output_state4);

        }

        /// <summary>
        /// Switches one logical channel. Channels 3 and 4 exist only on hmp_netzteil, and other
        /// numbers do nothing.
        /// </summary>
        public void set_output(int channel, bool output_state)
        {
            allg.debug_log += "netzteil set_output CH: " + channel.ToString() + " State:" + output_state.ToString();

            if (agi_netzteil1 != null && channel ==1)
                agi_netzteil1.set_output(output_state);

            if (agi_netzteil2 != null && channel==2)
                agi_netzteil2.set_output(output_state);

            if (tti_dual != null && channel==1)
                tti_dual.set_output(1, output_state);

            if (tti_dual != null && channel==2)
                tti_dual.set_output(2, output_state);

            if (tti_sing1 != null && channel==1)
            {
                tti_sing1.set_output(1, output_state);
                tti_sing1.set_output(2, output_state);
            }
            if (tti_sing2 != null && channel==2)
            {
                tti_sing2.set_output(1, output_state);
                tti_sing2.set_output(2, output_state);
            }
            if (hmp_netzteil != null && channel==1)
                hmp_netzteil.set_output(1, output_state);

            if (hmp_netzteil != null && channel==2)
                hmp_netzteil.set_output(2, output_state);

            if (hmp_netzteil != null && channel==3)
                hmp_netzteil.set_output(3, output_state);

            if (hmp_netzteil != null && channel==4)
                hmp_netzteil.set_output(4, output_state);

        }
        /// <summary>
        /// Passes the target voltage to each device's own waitVolt_output, skipping a side whose
        /// value is null or empty. agi_netzteil1 and agi_netzteil2 get the text without comma
        /// conversion. Single TTi units wait for half the value on each output. hmp_netzteil is
        /// asked only about channels 1 and 2, with the full value. Unlike the setters, this method
        /// does not write to debug_log.
        /// </summary>
        public void waitVolt_output(string wert1, string wert2)
        {
            if (agi_netzteil1 != null && wert1 != "" && wert1 != null)
                agi_netzteil1.waitVolt_output(wert1);

            if (agi_netzteil2 != null && wert2 != "" && wert2 != null)
                agi_netzteil2.waitVolt_output(wert2);

            if (tti_dual != null && wert1 != "" && wert1 != null)
                tti_dual.waitVolt_output(1, wert1.Replace(",", "."));

            if (tti_dual != null && wert2 != "" && wert2 != null)
                tti_dual.waitVolt_output(2, wert2.Replace(",", "."));

            if (tti_sing1 != null && wert1 != "" && wert1 != null)
            {
                tti_sing1.waitVolt_output(1, volt_halbe(wert1));
                tti_sing1.waitVolt_output(2, volt_halbe(wert1));
            }
            if (tti_sing2 != null && wert2 != "" && wert2 != null)
            {
                tti_sing2.waitVolt_output(1, volt_halbe(wert2));
                tti_sing2.waitVolt_output(2, volt_halbe(wert2));
            }
            if (hmp_netzteil != null && wert1 != "" && wert1 != null)
                hmp_netzteil.waitVolt_output(1, wert1.Replace(",", "."));
            if (hmp_netzteil != null && wert2 != "" && wert2 != null)
                hmp_netzteil.waitVolt_output(2, wert2.Replace(",", "."));

        }

        /// <summary>
        /// Single-channel wait. kanal picks the device or hmp_netzteil channel as in set_volt(int,
        /// string), and a kanal outside 1 to 4 does nothing.
        /// </summary>
        public void waitVolt_output(int kanal, string wert)
        {
            if (agi_netzteil1 != null && wert != "" && wert != null && kanal == 1)
                agi_netzteil1.waitVolt_output(wert);

            if (agi_netzteil2 != null && wert != "" && wert != null && kanal == 2)
                agi_netzteil2.waitVolt_output(wert);

            if (tti_dual != null && wert != "" && wert != null && kanal == 1)
                tti_dual.waitVolt_output(1, wert.Replace(",", "."));

            if (tti_dual != null && wert != "" && wert != null && kanal == 2)
                tti_dual.waitVolt_output(2, wert.Replace(",", "."));

            if (tti_sing1 != null && wert != "" && wert != null && kanal == 1)
            {
                tti_sing1.waitVolt_output(1, volt_halbe(wert));
                tti_sing1.waitVolt_output(2, volt_halbe(wert));
            }
            if (tti_sing2 != null && wert != "" && wert != null && kanal == 2)
            {
                tti_sing2.waitVolt_output(1, volt_halbe(wert));
                tti_sing2.waitVolt_output(2, volt_halbe(wert));
            }
            if (hmp_netzteil != null && wert != "" && wert != null && kanal == 1)
                hmp_netzteil.waitVolt_output(1, wert.Replace(",", "."));

            if (hmp_netzteil != null && wert != "" && wert != null && kanal == 2)
                hmp_netzteil.waitVolt_output(2, wert.Replace(",", "."));

            if (hmp_netzteil != null && wert != "" && wert != null && kanal == 3)
                hmp_netzteil.waitVolt_output(3, wert.Replace(",", "."));

            if (hmp_netzteil != null && wert != "" && wert != null && kanal == 4)
                hmp_netzteil.waitVolt_output(4, wert.Replace(",", "."));

        }
        /// <summary>
        /// tti_dual and hmp_netzteil pass any non-zero kanal straight to the device. The agi and
        /// single TTi setups accept only 1 or 2. A single TTi unit is read on output 1 only.
        /// Anything unmatched, kanal 0 included, returns "error".
        /// </summary>
        public string get_Curr_output(int kanal)
        {
            allg.debug_log += "netzteil get_Curr_output CH: " + kanal.ToString();
            if (agi_netzteil1 != null && kanal == 1)
                return agi_netzteil1.get_curr_mess();
            else if (agi_netzteil2 != null && kanal == 2)
                return agi_netzteil2.get_curr_mess();
            else if (tti_dual != null && kanal != 0)
                return tti_dual.get_curr_mess(kanal);
            else if (tti_sing1 != null && kanal == 1)
                return tti_sing1.get_curr_mess(1);
            else if (tti_sing2 != null && kanal == 2)
                return tti_sing2.get_curr_mess(1);
            else if (hmp_netzteil != null && kanal != 0)
                return hmp_netzteil.get_curr_mess(kanal);
            else
                return "error";
        }

        /// <summary>
        /// Same dispatch as get_Curr_output, except for single TTi units, where the two output
        /// voltages are added.
        /// </summary>
        public string get_Volt_output(int kanal)
        {
            allg.debug_log += "netzteil get_Volt_output CH: " + kanal.ToString();
            // For a single TTi unit, each output reading gets its comma turned into a point and is
            // parsed invariantly, then the two are added. For example, "6.00" and "6,01" give
            // 12.01. The sum is formatted in the current culture and any comma becomes a point, so
            // the result is "12.01".
            if (agi_netzteil1 != null && kanal == 1)
                return agi_netzteil1.get_volt_mess();
            else if (agi_netzteil2 != null && kanal == 2)
                return agi_netzteil2.get_volt_mess();
            else if (tti_dual != null && kanal != 0)
                return tti_dual.get_volt_mess(kanal);
            else if (tti_sing1 != null && kanal == 1)
                return (double.Parse(tti_sing1.get_volt_mess(1).Replace(",", "."), CultureInfo.InvariantCulture) + double.Parse(tti_sing1.get_volt_mess(2).Replace(",", "."), CultureInfo.InvariantCulture)).ToString().Replace(",", "."); // beide Ausgänge in Reihe
            else if (tti_sing2 != null && kanal == 2)
                return (double.Parse(tti_sing2.get_volt_mess(1).Replace(",", "."), CultureInfo.InvariantCulture) + double.Parse(tti_sing2.get_volt_mess(2).Replace(",", "."), CultureInfo.InvariantCulture)).ToString().Replace(",", ".");
            else if (hmp_netzteil != null && kanal != 0)
                return hmp_netzteil.get_volt_mess(kanal);
            else
                return "error";
        }
    }
}
