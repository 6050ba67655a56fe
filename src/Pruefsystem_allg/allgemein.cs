using System;

namespace Pruefsystem_allg
{
    /// <summary>
    /// Allgemeine Dienste des Prüfsystems, die jede Geräteklasse bekommt.
    /// </summary>
    public class allgemein
    {
        /// <summary>
        /// Debug-Ausgabe: jedes <c>allg.debug_log += text</c> schreibt text als eine Zeile mit Zeitstempel auf die Standardausgabe.
        /// </summary>
        public string debug_log
        {
            get { return ""; }
            set { Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + value); }
        }
    }
}
