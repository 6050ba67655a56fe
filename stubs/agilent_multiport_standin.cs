// Stand-in für die Agilent 34970A/34972A (Datenerfassung mit Multiplexer und digitalen IO) über LAN (SCPI),
// ein TCP-Server auf 127.0.0.1 (Port frei wählbar). Hält die vier digitalen Bytes 201, 202, 301, 302;
// misst auf den Slot-1-Kanälen den Wert, den der Test an den Kanal gelegt hat. Abfragen werden beantwortet, Einstellungen nicht.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public class agilent_multiport_standin : geraet_modell, IDisposable
    {
        /// <summary>Die digitalen Bytes je Kanal.</summary>
        public readonly Dictionary<int, int> bytes = new Dictionary<int, int> { { 201, 255 }, { 202, 255 }, { 301, 255 }, { 302, 255 } };
        /// <summary>Der Wert, der an einem Multiplexer-Kanal (101-120) anliegt (vom Test gesetzt).</summary>
        public readonly Dictionary<int, double> eingang = new Dictionary<int, double>();
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public agilent_multiport_standin(int port = 0) { server = new tcp_server(port, befehl); }

        /// <summary>Das Byte als 8 Zeichen, höchstwertiges Bit zuerst.</summary>
        public string muster(int kanal)
        {
            lock (bytes) return Convert.ToString(bytes[kanal], 2).PadLeft(8, '0');
        }

        private static int kanal(string text)
        {
            int start = text.IndexOf("(@") + 2;
            return int.Parse(text.Substring(start, text.IndexOf(')', start) - start));
        }

        public override string befehl(string zeile)
        {
            string z = zeile.ToUpperInvariant();
            lock (bytes)
            {
                if (z == "*OPC?") return "1\n";
                // Only the short keyword forms are recognised here, whereas the real 34970A, as an
                // SCPI instrument, also accepts long forms such as SOURce:DIGital:DATA:BYTE?.
                if (z.StartsWith("SOUR:DIG:DATA:BYTE? ")) return bytes[kanal(z)] + "\n";
                if (z.StartsWith("SOUR:DIG:DATA:BYTE ")) { bytes[kanal(z)] = int.Parse(z.Substring(19, z.IndexOf(',') - 19)); return null; }
                if (z.StartsWith("MEAS:VOLT:DC? ") || z.StartsWith("MEAS:RES? "))
                {
                    eingang.TryGetValue(kanal(z), out double wert);
                    return zahl(wert, "0.00000000E+00") + "\n";
                }
            }
            return null;
        }

        public void Dispose() { server.Dispose(); }
    }
}
