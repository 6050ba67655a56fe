/*
 * Hides which power supplies are fitted behind one set of channel-based calls. Each constructor
 * fills only the fields for its configuration and leaves the rest null, and every method checks
 * each field for null, so the constructor used decides which devices receive commands. Logical
 * channel 1 and 2 map to the two agilent units, the two outputs of tti_dual, or the two tti_sing
 * units, while the hmp_netzteil accepts channels 1 to 4. For each tti_sing unit both outputs
 * receive half the requested voltage and its voltage readback is the sum of both outputs; in the
 * two-value setters a value of 0 means leave that channel unchanged.
 */
using System;
using Geraete.Geräteklassen;

namespace Geraete.Global
{
    /// <summary>
    /// Ermöglicht eine gemeinsame Steuerung verschiedener Netzteile, die in unterschiedlichen
    /// Konfigurationen laufen können. Dazu gehören sowohl identische Geräte (z. B. 2 x 6632A)
    /// als auch gemischte Kombinationen (z. B. 6632A + E3630A).
    /// Die Steuerung erfolgt zentral über diese Klasse.
    /// </summary>
    public class gbl_steuer_netzteil
    {
        /// <summary>
        /// At most the fields named by one constructor are non-null; the null checks in every
        /// method depend on the others staying null.
        /// </summary>
        netzteil_agilent agi_netzteil1 = null;
        netzteil_agilent agi_netzteil2 = null;
        netzteil_tti tti_dual = null;
        netzteil_tti tti_sing1 = null;
        netzteil_tti tti_sing2 = null;
        netzteil_hmp4040 hmp_netzteil = null;
        Pruefsystem_allg.allgemein allg;

        /// <summary>
        /// Each constructor logs the chosen configuration to allg.debug_log, which the other
        /// methods also append to, so allg must not be null.
        /// </summary>
        public gbl_steuer_netzteil(Pruefsystem_allg.allgemein allg, netzteil_agilent netzteil1, netzteil_agilent netzteil2)
        {
            this.allg = allg;
            allg.debug_log += "Init 2 x netzteil_agilent";
            this.agi_netzteil1 = netzteil1;
            this.agi_netzteil2 = netzteil2;
        }

        public gbl_steuer_netzteil(Pruefsystem_allg.allgemein allg, netzteil_tti tti_dual)
        {
            this.allg = allg;
            allg.debug_log += "Init tti_dual";
            this.tti_dual = tti_dual;
        }

        public gbl_steuer_netzteil(Pruefsystem_allg.allgemein allg, netzteil_tti tti_sing1, netzteil_tti tti_sing2)
        {
            this.allg = allg;
            allg.debug_log += "Init 2 x tti_sing1";
            this.tti_sing1 = tti_sing1;
            this.tti_sing2 = tti_sing2;
        }

        public gbl_steuer_netzteil(Pruefsystem_allg.allgemein allg, netzteil_hmp4040 hmp_netzteil)
        {
            this.allg = allg;
            allg.debug_log += "Init hmp_netzteil";
            this.hmp_netzteil = hmp_netzteil;
        }


        /// <summary>
        /// Opens the sockets of the present devices in fixed order; there is no error handling
        /// here, so an exception from one open_socket stops the remaining devices from being
        /// opened.
        /// </summary>
        public void connect()
        {
            if (agi_netzteil1 != null) agi_netzteil1.open_socket();
            if (agi_netzteil2 != null) agi_netzteil2.open_socket();
            if (tti_dual != null) tti_dual.open_socket();
            if (tti_sing1 != null) tti_sing1.open_socket();
            if (tti_sing2 != null) tti_sing2.open_socket();
            if (hmp_netzteil != null) hmp_netzteil.open_socket();
        }

        public void disconnect()
        {
            if (agi_netzteil1 != null) agi_netzteil1.close_socket();
            if (agi_netzteil2 != null) agi_netzteil2.close_socket();
            if (tti_dual != null) tti_dual.close_socket();
            if (tti_sing1 != null) tti_sing1.close_socket();
            if (tti_sing2 != null) tti_sing2.close_socket();
            if (hmp_netzteil != null) hmp_netzteil.close_socket();

        }

        /// <summary>
        /// The agilent and hmp devices use reset_device, the tti devices reset; absent devices are
        /// skipped.
        /// </summary>
        public void reset()
        {
            if (agi_netzteil1 != null) agi_netzteil1.reset_device();
            if (agi_netzteil2 != null) agi_netzteil2.reset_device();
            if (tti_dual != null) tti_dual.reset();
            if (tti_sing1 != null) tti_sing1.reset();
            if (tti_sing2 != null) tti_sing2.reset();
            if (hmp_netzteil != null) hmp_netzteil.reset_device();
        }

        /// <summary>
        /// Halbiert die Spannung volt sauber mit Runden auf 2 Nachkommastellen
        /// </summary>
        /// <param name="volt">Spannung in Klemme II</param>
        public double volt_halbe(double volt)
        {
            // Halves and rounds to two decimals, so 24 gives 12 and 3.3 gives 1.65; the raw and
            // halved values are logged on every call.
            allg.debug_log += "volt_halbe() RAW :" + volt.ToString();
            double volt2 = volt / 2;
            volt2 = Math.Round(volt2, 2);
            allg.debug_log += "volt_halbe() Halb:" + volt2.ToString();
            return volt2;
        }


        /// <summary>
        /// Spannungsausgang einstellen
        /// </summary>
        public void set_volt(double volt1, double volt2, bool ueberspannung = false)
        {
            // volt1 targets logical channel 1 and volt2 channel 2. A value of 0 sends nothing, so
            // 0 V cannot be set through this method and the previous setting stays.
            allg.debug_log += "netzteil set_volt " + volt1.ToString() + " "+ volt2.ToString();
            if (agi_netzteil1 != null) if (volt1 != 0) agi_netzteil1.set_volt(volt1);
            if (agi_netzteil2 != null) if (volt2 != 0) agi_netzteil2.set_volt(volt2);
            if (tti_dual != null) if (volt1 != 0) tti_dual.set_volt(1, volt1); 
            if (tti_dual != null) if (volt2 != 0) tti_dual.set_volt(2, volt2);
            // Each tti_sing unit gets half the voltage on both of its outputs: volt1 = 24 sets 12
            // V on output 1 and 12 V on output 2 of tti_sing1.
            if (tti_sing1 != null) if (volt1 != 0) { tti_sing1.set_volt(1, volt_halbe(volt1)); tti_sing1.set_volt(2, volt_halbe(volt1)); }
            if (tti_sing2 != null) if (volt2 != 0) { tti_sing2.set_volt(1, volt_halbe(volt2)); tti_sing2.set_volt(2, volt_halbe(volt2)); }
            // Without ueberspannung the hmp gets the full values on channels 1 and 2. With it,
            // volt1 is halved onto channels 1 and 3 and volt2 onto channels 2 and 4, so volt1 = 30
            // sets 15 V on channels 1 and 3.
            if (hmp_netzteil != null) {
                if (volt1 != 0 && !ueberspannung) { hmp_netzteil.set_volt(1, volt1); allg.debug_log += "set_volt() hmp_netzteil set Kanal 1:" + volt1.ToString(); }
                else if (volt1 != 0 && ueberspannung) {
                    hmp_netzteil.set_volt(1, volt_halbe(volt1)); hmp_netzteil.set_volt(3, volt_halbe(volt1));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 1:" + volt_halbe(volt1).ToString();
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 3:" + volt_halbe(volt1).ToString(); }

                if (volt2 != 0 && !ueberspannung) { hmp_netzteil.set_volt(2, volt2); allg.debug_log += "set_volt() hmp_netzteil set Kanal 2:" + volt2.ToString(); }
                else if (volt2 != 0 && ueberspannung) {
                    hmp_netzteil.set_volt(2, volt_halbe(volt2)); hmp_netzteil.set_volt(4, volt_halbe(volt2));
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 2:" + volt_halbe(volt2).ToString();
                    allg.debug_log += "set_volt() hmp_netzteil set Kanal 4:" + volt_halbe(volt2).ToString();
                }
            }
        }

        /// <summary>
        /// Spannungsausgang einstellen
        /// </summary>
        public void set_volt(int channel, double volt)
        {
            // Only channels 1 and 2 reach the agilent and tti devices, with tti_sing halving as in
            // the two-value overload; the hmp takes channels 1 to 4 unhalved. Any other channel
            // number or a volt of 0 sends nothing.
            allg.debug_log += "netzteil set_volt CH: " + channel.ToString() + "V: " + volt.ToString();
            if (agi_netzteil1 != null) if (volt != 0 && channel == 1) agi_netzteil1.set_volt(volt);
            if (agi_netzteil2 != null) if (volt != 0 && channel == 2) agi_netzteil2.set_volt(volt);
            if (tti_dual != null) if (volt != 0 && channel == 1) tti_dual.set_volt(1, volt);
            if (tti_dual != null) if (volt != 0 && channel == 2) tti_dual.set_volt(2, volt);
            if (tti_sing1 != null) if (volt != 0 && channel == 1) { tti_sing1.set_volt(1, volt_halbe(volt)); tti_sing1.set_volt(2, volt_halbe(volt)); }
            if (tti_sing2 != null) if (volt != 0 && channel == 2) { tti_sing2.set_volt(1, volt_halbe(volt)); tti_sing2.set_volt(2, volt_halbe(volt)); }
            if (hmp_netzteil != null) if (volt != 0 && channel == 1) hmp_netzteil.set_volt(1, volt);
            if (hmp_netzteil != null) if (volt != 0 && channel == 2) hmp_netzteil.set_volt(2, volt);
            if (hmp_netzteil != null) if (volt != 0 && channel == 3) hmp_netzteil.set_volt(3, volt);
            if (hmp_netzteil != null) if (volt != 0 && channel == 4) hmp_netzteil.set_volt(4, volt);

        }

        /// <summary>
        /// Stromausgang einstellen
        /// </summary>
        public void set_curr(double strom1, double strom2, bool ueberspannung = false)
        {
            // Unlike the voltage, the current is never halved: each tti_sing unit gets the full
            // value on both outputs, and a value of 0 leaves that channel unchanged.
            allg.debug_log += "netzteil set_curr " + strom1.ToString() + " " + strom2.ToString();
            if (agi_netzteil1 != null) if (strom1 != 0) agi_netzteil1.set_curr(strom1);
            if (agi_netzteil2 != null) if (strom2 != 0) agi_netzteil2.set_curr(strom2);
            if (tti_dual != null) if (strom1 != 0) tti_dual.set_curr(1, strom1);
            if (tti_dual != null) if (strom2 != 0) tti_dual.set_curr(2, strom2);
            if (tti_sing1 != null) if (strom1 != 0) { tti_sing1.set_curr(1, strom1); tti_sing1.set_curr(2, strom1); }
            if (tti_sing2 != null) if (strom2 != 0) { tti_sing2.set_curr(1, strom2); tti_sing2.set_curr(2, strom2); }
            if (hmp_netzteil != null) {
                // With ueberspannung the hmp pairs channels as in set_volt, 1 with 3 and 2 with 4,
                // and each channel of a pair gets the full current.
                if (!ueberspannung) { 
                    if (strom1 != 0) {
                        hmp_netzteil.set_curr(1, strom1); allg.debug_log += "set_curr() hmp_netzteil set Kanal 1:" + strom1.ToString();
                    } if (strom2 != 0) { 
                        hmp_netzteil.set_curr(2, strom2); allg.debug_log += "set_curr() hmp_netzteil set Kanal 2:" + strom2.ToString();
                    }
                }
                else { 
                    if (strom1 != 0) {
                        hmp_netzteil.set_curr(1, strom1); hmp_netzteil.set_curr(3, strom1); allg.debug_log += "set_curr() hmp_netzteil set Kanal 1 und 3:" + strom1.ToString();
                    } if (strom2 != 0) {
                        hmp_netzteil.set_curr(2, strom2); hmp_netzteil.set_curr(4, strom2); allg.debug_log += "set_curr() hmp_netzteil set Kanal 2 und 4:" + strom2.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Stromausgang einstellen
        /// </summary>
        public void set_curr(int channel, double strom)
        {
            allg.debug_log += "netzteil set_curr CH: " + channel.ToString() + " Strom" + strom.ToString();
            if (agi_netzteil1 != null) if (strom != 0 && channel == 1) agi_netzteil1.set_curr(strom);
            if (agi_netzteil2 != null) if (strom != 0 && channel == 2) agi_netzteil2.set_curr(strom);
            if (tti_dual != null) if (strom != 0 && channel == 1) tti_dual.set_curr(1, strom);
            if (tti_dual != null) if (strom != 0 && channel == 2) tti_dual.set_curr(2, strom);
            if (tti_sing1 != null) if (strom != 0 && channel == 1) { tti_sing1.set_curr(1, strom); tti_sing1.set_curr(2, strom); }
            if (tti_sing2 != null) if (strom != 0 && channel == 2) { tti_sing2.set_curr(1, strom); tti_sing2.set_curr(2, strom); }
            if (hmp_netzteil != null) if (strom != 0 && channel == 1) hmp_netzteil.set_curr(1, strom);
            if (hmp_netzteil != null) if (strom != 0 && channel == 2) hmp_netzteil.set_curr(2, strom);
            if (hmp_netzteil != null) if (strom != 0 && channel == 3) hmp_netzteil.set_curr(3, strom);
            if (hmp_netzteil != null) if (strom != 0 && channel == 4) hmp_netzteil.set_curr(4, strom);
        }

        /// <summary>
        /// Ausgang ein/aus 
        /// </summary>
        public void set_output(bool output_state1, bool output_state2, bool output_state3 = false, bool output_state4 = false)
        {
            // There is no zero filter here: every present device receives a state. output_state3
            // and output_state4 only reach the hmp, and because they default to false, a
            // two-argument call switches hmp channels 3 and 4 off.
            allg.debug_log += "netzteil set_output 1: " + output_state1.ToString() + " 2" + output_state2.ToString();
            if (agi_netzteil1 != null) agi_netzteil1.set_output(output_state1);
            if (agi_netzteil2 != null) agi_netzteil2.set_output(output_state2);
            if (tti_dual != null) tti_dual.set_output(1, output_state1);
            if (tti_dual != null) tti_dual.set_output(2, output_state2);
            // Both outputs of a tti_sing unit always switch together, following its logical
            // channel.
            if (tti_sing1 != null) { tti_sing1.set_output(1, output_state1); tti_sing1.set_output(2, output_state1); }
            if (tti_sing2 != null) { tti_sing2.set_output(1, output_state2); tti_sing2.set_output(2, output_state2); }
            if (hmp_netzteil != null) hmp_netzteil.set_output(1, output_state1);
            if (hmp_netzteil != null) hmp_netzteil.set_output(2, output_state2);
            if (hmp_netzteil != null) hmp_netzteil.set_output(3, output_state3);
            if (hmp_netzteil != null) hmp_netzteil.set_output(4, output_state4);
        }

        /// <summary>
        /// Ausgang ein/aus 
        /// </summary>
        public void set_output(int channel, bool output_state)
        {
            // Channel 1 or 2 switches both outputs of the matching tti_sing unit; channels 3 and 4
            // only affect the hmp, and other numbers switch nothing.
            allg.debug_log += "netzteil set_output CH: " + channel.ToString() + " State:" + output_state.ToString();
            if (agi_netzteil1 != null) if (channel == 1) agi_netzteil1.set_output(output_state);
            if (agi_netzteil2 != null) if (channel == 2) agi_netzteil2.set_output(output_state);
            if (tti_dual != null) if (channel == 1) tti_dual.set_output(1, output_state);
            if (tti_dual != null) if (channel == 2) tti_dual.set_output(2, output_state);
            if (tti_sing1 != null) if (channel == 1) { tti_sing1.set_output(1, output_state); tti_sing1.set_output(2, output_state); }
            if (tti_sing2 != null) if (channel == 2) { tti_sing2.set_output(1, output_state); tti_sing2.set_output(2, output_state); }
            if (hmp_netzteil != null) if (channel == 1) hmp_netzteil.set_output(1, output_state);
            if (hmp_netzteil != null) if (channel == 2) hmp_netzteil.set_output(2, output_state);
            if (hmp_netzteil != null) if (channel == 3) hmp_netzteil.set_output(3, output_state);
            if (hmp_netzteil != null) if (channel == 4) hmp_netzteil.set_output(4, output_state);
        }

        /// <summary>
        /// Shortcut for set_output with the state false, using the channel mapping of the
        /// single-channel overload.
        /// </summary>
        public void PowerOff(int channel)
        {
            set_output(channel, false);
        }

        public void PowerOn(int channel)
        {
            set_output(channel, true);
        }

        /// <summary>
        /// Die Funktion wartet, bis die gewünschte Spannung am Netzteil eingestellt ist.
        /// </summary>
        public void waitVolt_output(double wert1, double wert2)
        {
            // Values of 0 skip the wait. The tti_sing units are waited on for half the value on
            // each output, matching what set_volt sent; the hmp is only waited on for channels 1
            // and 2 with the unhalved value.
            if (agi_netzteil1 != null) if (wert1 != 0) agi_netzteil1.waitVolt_output(wert1);
            if (agi_netzteil2 != null) if (wert2 != 0) agi_netzteil2.waitVolt_output(wert2);
            if (tti_dual != null) if (wert1 != 0) tti_dual.waitVolt_output(1, wert1);
            if (tti_dual != null) if (wert2 != 0) tti_dual.waitVolt_output(2, wert2);
            if (tti_sing1 != null) if (wert1 != 0) { tti_sing1.waitVolt_output(1, volt_halbe(wert1)); tti_sing1.waitVolt_output(2, volt_halbe(wert1)); }
            if (tti_sing2 != null) if (wert2 != 0) { tti_sing2.waitVolt_output(1, volt_halbe(wert2)); tti_sing2.waitVolt_output(2, volt_halbe(wert2)); }
            if (hmp_netzteil != null) if (wert1 != 0) hmp_netzteil.waitVolt_output(1, wert1);
            if (hmp_netzteil != null) if (wert2 != 0) hmp_netzteil.waitVolt_output(2, wert2);
        }

        /// <summary>
        /// Die Funktion wartet, bis die gewünschte Spannung am Netzteil eingestellt ist.
        /// </summary>
        public void waitVolt_output(int kanal, double wert)
        {
            // Uses the same channel mapping and halving as the single-channel set_volt, with the
            // hmp accepting channels 1 to 4.
            if (agi_netzteil1 != null) if (wert != 0 && kanal == 1) agi_netzteil1.waitVolt_output(wert);
            if (agi_netzteil2 != null) if (wert != 0 && kanal == 2) agi_netzteil2.waitVolt_output(wert);
            if (tti_dual != null) if (wert != 0 && kanal == 1) tti_dual.waitVolt_output(1, wert);
            if (tti_dual != null) if (wert != 0 && kanal == 2) tti_dual.waitVolt_output(2, wert);
            if (tti_sing1 != null) if (wert != 0 && kanal == 1) { tti_sing1.waitVolt_output(1, volt_halbe(wert)); tti_sing1.waitVolt_output(2, volt_halbe(wert)); }
            if (tti_sing2 != null) if (wert != 0 && kanal == 2) { tti_sing2.waitVolt_output(1, volt_halbe(wert)); tti_sing2.waitVolt_output(2, volt_halbe(wert)); }
            if (hmp_netzteil != null) if (wert != 0 && kanal == 1) hmp_netzteil.waitVolt_output(1, wert);
            if (hmp_netzteil != null) if (wert != 0 && kanal == 2) hmp_netzteil.waitVolt_output(2, wert);
            if (hmp_netzteil != null) if (wert != 0 && kanal == 3) hmp_netzteil.waitVolt_output(3, wert);
            if (hmp_netzteil != null) if (wert != 0 && kanal == 4) hmp_netzteil.waitVolt_output(4, wert);
        }

        /// <summary>
        /// Die Funktion holt den Strom von dem Gerät
        /// </summary>
        public double get_Curr_output(int kanal)
        {
            // The first matching branch decides. tti_dual and hmp pass any non-zero kanal straight
            // through, while the tti_sing units read current from output 1 only. Kanal 0 matches
            // no branch in any configuration and gives NaN, as does a channel with no device.
            allg.debug_log += "netzteil get_Curr_output CH: " + kanal.ToString();
            if (agi_netzteil1 != null && kanal == 1) return agi_netzteil1.get_curr_mess();
            else if (agi_netzteil2 != null && kanal == 2) return agi_netzteil2.get_curr_mess();
            else if (tti_dual != null && kanal != 0) return tti_dual.get_curr_mess(kanal);
            else if (tti_sing1 != null && kanal == 1) return tti_sing1.get_curr_mess(1);
            else if (tti_sing2 != null && kanal == 2) return tti_sing2.get_curr_mess(1);
            else if (hmp_netzteil != null && kanal != 0) return hmp_netzteil.get_curr_mess(kanal);
            else return double.NaN;
        }

        /// <summary>
        /// Die Funktion holt die Spannung von dem Gerät
        /// </summary>
        public double get_Volt_output(int kanal)
        {
            allg.debug_log += "netzteil get_Volt_output CH: " + kanal.ToString();
            if (agi_netzteil1 != null && kanal == 1) return agi_netzteil1.get_volt_mess();
            else if (agi_netzteil2 != null && kanal == 2) return agi_netzteil2.get_volt_mess();
            else if (tti_dual != null && kanal != 0) return tti_dual.get_volt_mess(kanal);
            else if (tti_sing1 != null && kanal == 1) return tti_sing1.get_volt_mess(1) + tti_sing1.get_volt_mess(2);
            else if (tti_sing2 != null && kanal == 2) return tti_sing2.get_volt_mess(1) + tti_sing2.get_volt_mess(2);
            else if (hmp_netzteil != null && kanal != 0) return hmp_netzteil.get_volt_mess(kanal);
            // Reached for kanal 0 or when no present device serves the requested channel.
            return double.NaN;
        }


        /// <summary>
        /// Strom einstellen
        /// </summary>
        public void setStrom(double strom, int Channel = 1)
        {
            // The argument order differs from set_curr, with the channel last and defaulting to 1;
            // setSpannung maps to set_volt the same way.
            set_curr(Channel, strom);
        }

        /// <summary>
        /// Spannung einstellen
        /// </summary>
        public void setSpannung(double spannung, int Channel = 1)
        {
            set_volt(Channel, spannung);
        }

        /// <summary>
        /// Strom auslesen
        /// </summary>
        public double getStrom(int Channel = 0)
        {
            // The default Channel of 0 matches no branch in get_Curr_output, so a call without
            // argument returns NaN; getSpannung and both Gemessen variants behave the same way.
            return get_Curr_output(Channel);
        }

        /// <summary>
        /// Spannug auslesen
        /// </summary>
        public double getSpannung(int Channel = 0)
        {
            return get_Volt_output(Channel);
        }

        /// <summary>
        /// Strom auslesen (hier gleich wie getStrom wird im AGI875X_Funktionen direkt genutzt)
        /// </summary>
        public double getStromGemessen(int Channel = 0)
        {
            return get_Curr_output(Channel);
        }

        /// <summary>
        /// Spannung auslesen (hier gleich wie getSpannung wird im AGI875X_Funktionen direkt genutzt)
        /// </summary>
        public double getSpannungGemessen(int Channel = 0)
        {
            return get_Volt_output(Channel);
        }
    }
}
