// Stand-in-Helfer: liest eine HTTP/1.1-Anfrage (Kopf bis zur Leerzeile, Inhalt nach Content-Length) von einer Verbindung.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Stubs
{
    public class http_anfrage
    {
        public string methode;
        public string pfad;
        public readonly Dictionary<string, string> kopf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string inhalt = "";

        /// <summary>Die nächste Anfrage, oder null, wenn die Gegenstelle die Verbindung geschlossen hat.</summary>
        public static http_anfrage lesen(Stream stream)
        {
            string zeile = zeile_lesen(stream);
            if (string.IsNullOrEmpty(zeile)) return null;
            string[] teile = zeile.Split(' ');
            var anfrage = new http_anfrage { methode = teile[0], pfad = teile.Length > 1 ? teile[1] : "" };
            while ((zeile = zeile_lesen(stream)) != null && zeile.Length > 0)
            {
                int doppelpunkt = zeile.IndexOf(':');
                if (doppelpunkt > 0) anfrage.kopf[zeile.Substring(0, doppelpunkt).Trim()] = zeile.Substring(doppelpunkt + 1).Trim();
            }
            // Only a body announced by Content-Length is read; a chunked body, which HTTP/1.1
            // allows, is not decoded here.
            if (anfrage.kopf.TryGetValue("Content-Length", out string laenge))
            {
                byte[] daten = new byte[int.Parse(laenge)];
                int gelesen = 0, n;
                while (gelesen < daten.Length && (n = stream.Read(daten, gelesen, daten.Length - gelesen)) > 0) gelesen += n;
                anfrage.inhalt = Encoding.UTF8.GetString(daten, 0, gelesen);
            }
            return anfrage;
        }

        private static string zeile_lesen(Stream stream)
        {
            var zeile = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n') return zeile.ToString().TrimEnd('\r');
                zeile.Append((char)b);
            }
            return zeile.Length > 0 ? zeile.ToString() : null;
        }

        /// <summary>Eine Antwort mit Status 200 und Content-Length.</summary>
        public static byte[] antwort(string inhalt, string typ)
        {
            byte[] daten = Encoding.UTF8.GetBytes(inhalt);
            string kopf = "HTTP/1.1 200 OK\r\nContent-Type: " + typ + "\r\nContent-Length: " + daten.Length + "\r\n\r\n";
            byte[] alles = new byte[Encoding.ASCII.GetByteCount(kopf) + daten.Length];
            Encoding.ASCII.GetBytes(kopf).CopyTo(alles, 0);
            daten.CopyTo(alles, alles.Length - daten.Length);
            return alles;
        }
    }
}
