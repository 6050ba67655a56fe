// Stand-in für den Torrara-Kamera-Controller (LED-Prüfung) auf 127.0.0.1 (Port frei wählbar). Beantwortet jeden Befehl:
// *IDN*, *START*, *STOP*, *CLR*, *ANZ* (Anzahl LEDs), *SET_TAG: n, *LED_ignor? k und *TAG? n
// (die Ergebnisse der LEDs 'G'/'S'/'V' mit ';' verbunden). Die Ergebnisse setzt der Test; bei laufender Aufnahme
// merkt sich *SET_TAG: n die Ergebnisse zu diesem Tag.
using System;
using System.Collections.Generic;

namespace Stubs
{
    public class torrara_kamera_standin : IDisposable
    {
        /// <summary>Das aktuelle Ergebnis je LED ('G' gut, 'S' schlecht, 'V' Voralarm), vom Test gesetzt.</summary>
        public string[] leds = { "G", "G", "G", "G" };
        public bool aufnahme;
        private readonly Dictionary<int, string> tags = new Dictionary<int, string>();
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public torrara_kamera_standin(int port = 0) { server = new tcp_server(port, befehl); }

        private string befehl(string zeile)
        {
            if (zeile == "*IDN*") return "TORRARA LED-Kamera V2.1";
            if (zeile == "*START*") { aufnahme = true; return "OK"; }
            if (zeile == "*STOP*") { aufnahme = false; return "OK"; }
            if (zeile == "*CLR*") { tags.Clear(); return "OK"; }
            if (zeile == "*ANZ*") return leds.Length.ToString();
            if (zeile.StartsWith("*SET_TAG:"))
            {
                if (aufnahme) tags[int.Parse(zeile.Substring(9))] = string.Join(";", leds);
                return "OK";
            }
            if (zeile.StartsWith("*LED_ignor?")) return string.Join(";", leds);
            if (zeile.StartsWith("*TAG?"))
            {
                tags.TryGetValue(int.Parse(zeile.Substring(5)), out string ergebnis);
                return ergebnis ?? "ERR";
            }
            return "ERR";
        }

        public void Dispose() { server.Dispose(); }
    }
}
