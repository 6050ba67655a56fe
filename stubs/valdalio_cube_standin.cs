// Stand-in für die Webseite des IO-Würfels (valdalio_cube): HTTP auf 127.0.0.1 (Port frei wählbar), eine gehaltene Verbindung.
// GET /index.sht?reqid=1&page=100|101|102&sub=10|11 liefert die Seite mit einer Zeile je Eingang "X0:0n" ... value="01" (ein)
// bzw. value="00" (aus) vor ihrem </tr>, für X0/X1 (sub 10) oder X2/X3 (sub 11). POST /index.sht, dessen Inhalt
// ChannelNNNN.x nennt, schaltet diesen Ausgang um (0-7 X0, 8-15 X1) und liefert die Seite. X2/X3 setzt der Test.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs
{
    public class valdalio_cube_standin : IDisposable
    {
        /// <summary>Je Seite (100, 101, 102) die Zustände X0 bis X3 mit je 8 Eingängen.</summary>
        public readonly Dictionary<int, bool[][]> ports = new Dictionary<int, bool[][]>();
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public valdalio_cube_standin(int port = 0)
        {
            foreach (int seite in new[] { 100, 101, 102 })
                ports[seite] = new[] { new bool[8], new bool[8], new bool[8], new bool[8] };
            server = new tcp_server(port, bedienen);
        }

        private void bedienen(NetworkStream stream)
        {
            http_anfrage anfrage;
            while ((anfrage = http_anfrage.lesen(stream)) != null)
            {
                string parameter = anfrage.methode == "POST" ? anfrage.inhalt : anfrage.pfad.Substring(anfrage.pfad.IndexOf('?') + 1);
                byte[] daten;
                lock (ports) daten = http_anfrage.antwort(seite(parameter, anfrage.methode == "POST"), "text/html");
                stream.Write(daten, 0, daten.Length);
            }
        }

        private string seite(string parameter, bool schalten)
        {
            int nr = int.Parse(Regex.Match(parameter, @"page=(\d+)").Groups[1].Value);
            int sub = int.Parse(Regex.Match(parameter, @"sub=(\d+)").Groups[1].Value);
            bool[][] x = ports[nr];
            Match kanal = Regex.Match(parameter, @"Channel(\d{4})\.x");
            if (schalten && kanal.Success)
            {
                int k = int.Parse(kanal.Groups[1].Value);
                x[k / 8][k % 8] = !x[k / 8][k % 8];
            }
            var html = new StringBuilder("<html><body><form><table>\n");
            for (int p = sub == 11 ? 2 : 0; p <= (sub == 11 ? 3 : 1); p++)
                for (int i = 0; i < 8; i++)
                    html.Append("<tr><td>X" + p + ":0" + i + "</td><td><input value=\"" + (x[p][i] ? "01" : "00") + "\"></td></tr>\n");
            return html.Append("</table></form></body></html>\n").ToString();
        }

        public void Dispose() { server.Dispose(); }
    }
}
