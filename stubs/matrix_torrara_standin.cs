// Stand-in für die Torrara-Schaltmatrix über LAN, ein TCP-Server auf 127.0.0.1:9500 (der Port ist in matrix_torrara fest).
// Protokoll wie matrix_torrara es spricht: *idn?, matrix:node reset, matrix:node 0|1 (x|y), matrix:node? (x|y);
// jeder Befehl wird beantwortet (Einstellungen mit "Ok", Abfragen mit 0/1), jede Zeile mit '\n'. Hält die Koppelpunkte.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public class matrix_torrara_standin : geraet_modell, IDisposable
    {
        private readonly HashSet<(int, int)> koppelpunkte = new HashSet<(int, int)>();
        private readonly tcp_server server;

        public matrix_torrara_standin(int port = 9500) { server = new tcp_server(port, befehl); }

        /// <summary>true, wenn der Koppelpunkt (x|y) geschlossen ist.</summary>
        public bool verbunden(int x, int y)
        {
            lock (koppelpunkte) return koppelpunkte.Contains((x, y));
        }

        /// <summary>Die geschlossenen Koppelpunkte (x, y).</summary>
        public List<(int, int)> geschlossen()
        {
            lock (koppelpunkte) return new List<(int, int)>(koppelpunkte);
        }

        private static (int, int) punkt(string text)
        {
            string[] xy = text.Trim().Trim('(', ')').Split('|');
            return (int.Parse(xy[0]), int.Parse(xy[1]));
        }

        public override string befehl(string zeile)
        {
            string z = zeile.ToLowerInvariant();
            lock (koppelpunkte)
            {
                if (z == "*idn?") return "TORRARA Matrix 128x8 V1.0\n";
                if (z == "matrix:node reset") { koppelpunkte.Clear(); return "Ok\n"; }
                if (z.StartsWith("matrix:node? ")) return (koppelpunkte.Contains(punkt(z.Substring(13))) ? "1" : "0") + "\n";
                if (z.StartsWith("matrix:node 1 ")) { koppelpunkte.Add(punkt(z.Substring(14))); return "Ok\n"; }
                if (z.StartsWith("matrix:node 0 ")) { koppelpunkte.Remove(punkt(z.Substring(14))); return "Ok\n"; }
            }
            return "Error\n";
        }

        public void Dispose() { server.Dispose(); }
    }
}
