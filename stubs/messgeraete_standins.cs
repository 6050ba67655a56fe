// Stand-ins für die Multimeter: Keithley am GPIB (Modell für den NI-488.2-Stand-in) und Keysight-DMM über LAN
// (TCP-Server auf 127.0.0.1, Port frei wählbar). Beide merken sich die eingestellte Messfunktion (der Keithley auch den Messbereich) und antworten
// auf jede Messabfrage mit dem Wert, den der Test für diese Funktion angelegt hat.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Stubs
{
    public class multimeter_modell : geraet_modell
    {
        /// <summary>Angelegte Werte je Messfunktion ("VOLT:DC", "VOLT:AC", "RES", "CURR:DC"), vom Test gesetzt.</summary>
        public readonly Dictionary<string, double> eingang = new Dictionary<string, double>();
        /// <summary>Die zuletzt eingestellte Messfunktion.</summary>
        public string funktion = "VOLT:DC";
        /// <summary>Eingestellter Messbereich je Messfunktion (SENS:...:RANG n); einen Bereich, der keine Zahl ist, verwirft das Gerät.</summary>
        public readonly Dictionary<string, double> bereich = new Dictionary<string, double>();
        private readonly string idn;

        public multimeter_modell(string idn) { this.idn = idn; }

        private string messwert()
        {
            eingang.TryGetValue(funktion, out double wert);
            return zahl(wert, "0.00000000E+00") + "\n";
        }

        public override string befehl(string zeile)
        {
            string antwort = null;
            foreach (string teil in zeile.Split(';'))
            {
                string z = teil.Trim().TrimStart(':').ToUpperInvariant();
                // *RST here resets only the function; a real 34465A also returns to autorange, but
                // bereich keeps its values.
                if (z == "*IDN?") antwort = idn + "\n";
                else if (z == "*RST") funktion = "VOLT:DC";
                else if (z.StartsWith("SENS:") && z.Contains(":RANG") && !z.Contains(":AUTO"))
                {
                    if (double.TryParse(z.Substring(z.IndexOf(' ') + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
                        bereich[z.Substring(5, z.IndexOf(":RANG") - 5)] = b;
                }
                else if (z.StartsWith("SENS:FUNC ")) funktion = z.Substring(10).Trim('\'', '"', ' ');
                else if (z.StartsWith("MEAS:") && z.Contains('?'))
                {
                    funktion = z.Substring(5, z.IndexOf('?') - 5);
                    antwort = messwert();
                }
                else if (z == "READ?") antwort = messwert();
                else if (z == "*OPC?") antwort = "1\n";
            }
            return antwort;
        }
    }

    /// <summary>Keysight-Digitalmultimeter über LAN (SCPI: MEAS:VOLT:DC?, MEAS:RES?, MEAS:CURR:DC? mit Messbereich).</summary>
    public class agilent_multimeter_standin : IDisposable
    {
        public readonly multimeter_modell dmm = new multimeter_modell("Keysight Technologies,34465A,MY00000000,A.03.00");
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public agilent_multimeter_standin(int port = 0) { server = new tcp_server(port, dmm.befehl); }

        public void Dispose() { server.Dispose(); }
    }
}
