/*
 * Controls the load through the Kikusui driver library instead of raw text commands. open_socket
 * creates and initializes the driver, takes input CH1 into iChannel and disables it. The
 * verbindung flag then gates the two setters. The measurement and output methods use iChannel
 * directly, so they need a successful open_socket first. close_socket clears the flag and the
 * channel before resetting and closing the driver.
 */
using Kikusui.KikusuiPlz.Interop;

namespace Geraete.Geräteklassen
{
    public class last_kikusui_usb
    {
        private string pDeviceName;

        private KikusuiPlz eLast;
        private KikusuiPlzInput iChannel;
        private bool verbindung = false;


        public last_kikusui_usb(string pDeviceName) // konstruktor
        {
            this.pDeviceName = pDeviceName;
        }

        public string open_socket() // öffne die Verbindung zum Gerät
        {
            try
            {
                eLast = new KikusuiPlz();
                eLast.Initialize(pDeviceName, true, true, "");
                if (eLast.Initialized)
                {
                    iChannel = eLast.Inputs["CH1"];
                    verbindung = true;
                    // The input is disabled right after connecting, so no load is applied until
                    // Output_state(true) is called.
                    iChannel.Enabled = false;
                    return "Verbindung hergestellt";
                }
                else
                {
                    verbindung = false;
                    return "Fehler! Verbindung fehlgeschlagen!";
                }
            }
            catch
            {
                verbindung = false;
                return "Fehler! Verbindung fehlgeschlagen!";
            }
        }

        public void close_socket()
        {
            verbindung = false;
            iChannel = null;
            // The null-conditional calls skip reset and close when open_socket never created a
            // driver. A failed open that did create one is still reset and closed.
            eLast?.Utility.Reset(); // nichts zu schließen, wenn nie verbunden wurde
            eLast?.Close();
        }

        public bool get_socket_state() // returned true wenn Netzteil verbunden ist
        {
            try
            {
                if (!verbindung)
                {
                    return false;
                }
                // The flag alone does not decide. The driver's Initialized state does, and any
                // exception from the driver counts as disconnected.
                if (eLast.Initialized)
                {
                    verbindung = true;
                    return true;
                }
                else
                {
                    verbindung = false;
                    return false;
                }
            }
            catch
            {
                verbindung = false;
                return false;
            }

        }

        public string get_version() // fragt Modelltyp ab
        {
            return eLast.ModelType.ToString();
        }
        // Aktuelle Werte
        public string get_strom_str() // gibt stromwert zurück
        {
            // iChannel is set only by a successful open_socket, so any measurement called before
            // that, or after close_socket, throws a NullReferenceException.
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementCurrent).ToString();
        }
        public string get_spannung_str() // gibt spannungswert zurück
        {
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementVoltage).ToString();
        }
        public string get_power_str() // gibt Leistungswert zurück
        {
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementPower).ToString();
        }

        public double get_strom() // gibt stromwert zurück
        {
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementCurrent);
        }
        public double get_spannung() // gibt spannungswert zurück
        {
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementVoltage);
        }
        public double get_power() // gibt Leistungswert zurück
        {
            return iChannel.Measure(KikusuiPlzMeasurementTypeEnum.KikusuiPlzMeasurementPower);
        }



        // Ausgang aktiv oder nicht aktiv
        public bool Output_state(bool state)
        {
            // setze Ausganngsleistung
            return iChannel.Enabled = state;
        }

        // setze gewünschten Wiederstand
        public bool set_Widerstand_value(double wert)
        {
            if (verbindung)
            {
                // Function and range are set before the value. The conductance is the reciprocal
                // of wert, for example 0.005 for 200 ohms. Without a connection nothing is sent
                // and false is returned.
                iChannel.Function = KikusuiPlzFunctionEnum.KikusuiPlzFunctionModeCR;
                iChannel.CurrentRange = KikusuiPlzRangeTypeEnum.KikusuiPlzRangeMedium;
                // berechne leitwert
                double wert_out = 1 / wert;
                // Wert setzen
                iChannel.Conductance = wert_out;
                return true;
            }
            return false;
        }
        // setze stromwert
        public bool set_Strom_value(double wert)
        {
            if (verbindung)
            {
                // Same order as the resistance setter: constant-current function, medium range,
                // then the current value.
                iChannel.Function = KikusuiPlzFunctionEnum.KikusuiPlzFunctionModeCC;
                iChannel.CurrentRange = KikusuiPlzRangeTypeEnum.KikusuiPlzRangeMedium;
                // Wert setzen
                iChannel.Current = wert;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
