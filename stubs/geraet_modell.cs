// Stand-in-Helfer: Grundlage der simulierten Messgeräte. Ein Modell bekommt eine Befehlszeile und gibt die Antwort
// samt Zeilenende zurück, oder null, wenn das Gerät auf den Befehl schweigt (Einstellungen bei SCPI-Geräten).
using System.Globalization;

namespace Stubs
{
    public abstract class geraet_modell
    {
        public abstract string befehl(string zeile);

        /// <summary>Teilt eine Befehlszeile in Befehl (groß geschrieben) und Wert; false bei leerer Zeile.</summary>
        protected static bool zerlegen(string zeile, out string befehl, out string wert)
        {
            string[] teile = zeile.Trim().Split(' ', 2, System.StringSplitOptions.RemoveEmptyEntries);
            befehl = teile.Length > 0 ? teile[0].ToUpperInvariant() : "";
            wert = teile.Length > 1 ? teile[1].Trim() : "";
            return teile.Length > 0;
        }

        /// <summary>Zahl mit Dezimalpunkt, wie Geräte sie senden.</summary>
        public static string zahl(double wert, string format = "0.000")
        {
            return wert.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>Zahl aus einem Befehl (Dezimalpunkt).</summary>
        public static double lies_zahl(string text)
        {
            return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }
    }
}
