using System;
using System.IO;
using System.Linq;

namespace Pruefsystem_allg
{
    /// <summary>
    /// Liest die Datendateien des Prüfsystems (config/*.csv neben dem Programm, Trennzeichen ';').
    /// </summary>
    public class file_handler
    {
        /// <summary>
        /// Liefert die Zeilen der Datei config/&lt;name&gt;.csv, mit ohne_kopf = true ohne die Kopfzeile.
        /// </summary>
        public string[] read_config(bool ohne_kopf, string name)
        {
            string pfad = Path.Combine(AppContext.BaseDirectory, "config", name + ".csv");
            string[] zeilen = File.ReadAllLines(pfad);
            return ohne_kopf ? zeilen.Skip(1).ToArray() : zeilen;
        }
    }
}
