/*
 * Drives a multimeter over GPIB by wrapping one cls_GPIB instance. open_socket connects it. Each
 * measurement method sends a range or configuration command with SocketSend, then a query with
 * SocketSendReceive, and turns the reply text into a double. The verbindung flag gates every
 * query, so open_socket must succeed before any reading comes back. The strom flag records whether
 * the continuous current setup of get_strom_multi is still loaded; every single-shot measurement
 * clears it, so the next get_strom_multi call sends its setup again.
 */
using System;
using System.Linq;

namespace Geraete.Geräteklassen
{
    public class keithley_gpib
    {
        private bool verbindung = false;
        private DeviceLibrary.Geräteklassen.cls_GPIB gpib = null;
        /// <summary>
        /// True only after get_strom_multi has sent its current configuration; every single-shot
        /// measurement method sets it back to false, so the next get_strom_multi call configures
        /// the device again.
        /// </summary>
        private bool strom = false;


        public keithley_gpib(int board_nr, int device_nr, int karten_art)
        {
            gpib = new DeviceLibrary.Geräteklassen.cls_GPIB(board_nr, device_nr, karten_art);
        }

        public bool open_socket()
        {
            // Every failure path ends in an exception. The exception thrown for a false connect
            // result is itself caught below and replaced, so callers only ever see true or the
            // generic message.
            try
            {
                if (!gpib.connect())
                {
                    verbindung = false;
                    throw new Exception("Verbindung fehlgeschlagen!");
                }

                verbindung = true;
                return true;
            }
            catch
            {
                verbindung = false;

                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }

        }

        public bool close_socket()
        {
            try
            {
                // The flag is cleared before disconnecting, so it stays false even when disconnect
                // throws and false is returned.
                verbindung = false;
                gpib.disconnect();
            }
            catch
            {
                verbindung = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes without checking verbindung and pauses 5 ms after each write. Any error from the
        /// GPIB write is replaced by a generic communication exception, so the caller loses the
        /// original message.
        /// </summary>
        private bool SocketSend(string send)
        {
            // Sendet einen Befehl an das Gerät

            try
            {
                gpib.write(send);
            }
            catch
            {
                throw new Exception("Fehler bei der Kommunikation mit Multimeter");
            }

            System.Threading.Thread.Sleep(5);
            return true;
        }



        private string SocketSendReceive(string send) // sende Nachricht und warte auf antwort
        {
            string answer = "";
            // Sendet einen Befehl an das Gerät und wartet auf antwort
            try
            {
                // Without a connection the method returns null instead of querying. The
                // measurement methods then fail on value_str.ToString() and report that as an
                // invalid reading.
                if (verbindung)
                {
                    answer = gpib.write_read(send);
                    return answer;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                throw new Exception("Fehler bei der Kommunikation mit Multimeter");
            }
        }


        public bool get_socket_state() // returned true wenn Multimeter verbunden ist
        {
            if (!verbindung)
            {
                return false;
            }
            string identifikation;
            // An exception from the query counts as a lost device, and so do the literal replies
            // "null" and "timeout"; any other reply keeps the flag true.
            try { identifikation = get_identifikation(); }
            catch { return false; } // keine Antwort vom Multimeter
            if (identifikation == "null" || identifikation == "timeout")
            {
                return false;
            }
            verbindung = true;
            return true;
        }


        public string get_identifikation() // gibt die identifikation des Geräts zurück
        {
            return SocketSendReceive("*IDN? \n"); // sende Befehl an Multimeter und gebe Antwort zurück
        }


        public bool get_spannung_DC(double range, ref double value) // gibt einzelmesswert zurück
        {
            strom = false;
            try
            {
                // The range is formatted in the current culture with commas turned into dots, so
                // 0,1 on a comma culture is sent as 0.1.
                SocketSend(":SENS:VOLT:DC:RANG " + range.ToString().Replace(',', '.') + "\n"); // Setze Messbereich
                string value_str = SocketSendReceive("MEAS:VOLT:DC? \n");
                value_str = value_str.ToString();
                value_str = value_str.Replace("\n", ""); // entferne \n
                // After the newline is removed, the dot becomes a comma and the text is parsed
                // with NumberStyles.Any in the current culture, so the comma is read as the
                // decimal separator where the culture uses one. A reply of exactly "-0" returns
                // false and leaves value unchanged.
                value_str = value_str.Replace(".", ","); // tausche Punkt gegen Komma

                if (value_str != "-0")
                {
                    value = (double.Parse(value_str, System.Globalization.NumberStyles.Any));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as one exception carrying the original message,
                // including the null reply when not connected and a parse error.
                throw new Exception("Ungültiger Messwert, Fehler: "+ex.Message);
            }

        }

        public bool get_spannung_AC(double range, ref double value) // gibt einzelmesswert zurück
        {
            strom = false;
            try
            {
                SocketSend(":SENS:VOLT:AC:RANG " + range.ToString().Replace(',', '.') + "\n"); // Setze Messbereich
                string value_str = SocketSendReceive("MEAS:VOLT:AC? \n");
                value_str = value_str.ToString();
                value_str = value_str.Replace("\n", ""); // entferne \n
                value_str = value_str.Replace(".", ","); // tausche Punkt gegen Komma

                if (value_str != "-0")
                {
                    value = (double.Parse(value_str, System.Globalization.NumberStyles.Any));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ungültiger Messwert, Fehler: " + ex.Message);
            }

        }

        public bool get_wiederstand(double range, ref double value ) // gibt einzelmesswert zurück
        {
            strom = false;
            try
            {
                // Resistance sets the upper range limit and then sends a digits setting of 4, both
                // before the query.
                SocketSend(":SENS:RES:RANG:UPP " + range.ToString().Replace(',', '.') + "\n"); // Setze Messbereich
                SocketSend(":SENS:RES:DIG 4 \n"); // Setzte Genauigkeit
                string value_str = SocketSendReceive("MEAS:RES? \n");
                value_str = value_str.ToString();
                value_str = value_str.Replace("\n", ""); // entferne \n
                value_str = value_str.Replace(".", ","); // tausche Punkt gegen Komma

                if (value_str != "-0")
                {
                    value = (double.Parse(value_str, System.Globalization.NumberStyles.Any));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ungültiger Messwert, Fehler: " + ex.Message);
            }

        }

        public bool get_strom_dc(double range,ref double value) // gibt einzelmesswert zurück
        {
            strom = false;
            try
            {
                SocketSend(":SENS:CURR:DC:RANG " + range.ToString().Replace(',', '.') + "\n"); // Setze Messbereich
                string value_str = SocketSendReceive("MEAS:CURR:DC? \n");
                value_str = value_str.ToString();
                value_str = value_str.Replace("\n", ""); // entferne \n
                value_str = value_str.Replace(".", ","); // tausche Punkt gegen Komma

                if (value_str != "-0")
                {
                    value = (double.Parse(value_str, System.Globalization.NumberStyles.Any));
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ungültiger Messwert, Fehler: " + ex.Message);
            }

        }



        public string get_strom_multi(string messbereich ) // gibt einzelmesswert zurück
        {
            string value_str; // var um antwort vor verarbeitung zu speichern
            try
            {
                // The full current configuration is sent as one line only while strom is false.
                // Later calls just send READ? on the loaded setup until a single-shot method
                // clears strom, and the 100 ms wait follows only this configuration step.
                if (!strom) // lade messung falls zuvor widerstand gemessen wurde
                {
                    SocketSend(":SENS:FUNC 'CURR:DC';:SENS:CURR:DC:NPLC 0.02;:SENS:CURR:DC:RANG:AUTO 0;:SENS:CURR:DC:RANG " + messbereich.Replace(",", ".") + ";:SAMP:COUN 1");
                    strom = true;
                    System.Threading.Thread.Sleep(100); // warte für mindestens eine zyklus
                }

                value_str = SocketSendReceive("READ? \n");
                value_str = value_str.ToString();
                value_str = value_str.Replace("\n", ""); // entferne \n
                value_str = value_str.Replace(".", ","); // tausche Punkt gegen Komma

                // Unlike the single-shot methods this returns text: the parsed value formatted in
                // the current culture, "Fehler" for a "-0" reply, and "Ungültiger Messwert" for
                // any exception, including a null reply when not connected.
                if (value_str != "-0")
                {
                    double value = (double.Parse(value_str, System.Globalization.NumberStyles.Any));
                   return value.ToString();
                }
                else
                {
                    return "Fehler";
                }
            }
            catch
            {
                return "Ungültiger Messwert";
            }

        }

        public void reset()
        {
            SocketSend("*RST\n");
        }

        public void waitfor()
        {
            // Sends the identification query and discards the reply. Its only effect is the round
            // trip through SocketSendReceive, which is skipped when not connected.
            get_identifikation();
        }
    }
}
