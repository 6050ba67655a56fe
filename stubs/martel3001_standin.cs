// Stand-in für den Kalibrator Martel 3001: ein Modell hinter beiden Anschlüssen, am GPIB (über den NI-488.2-Stand-in)
// und an einer seriellen Schnittstelle (ein Paar Pseudo-Terminals von socat, der Stand-in am anderen Ende).
// Hält Ausgangswert und Einheit, OPER/STBY, RTD-Typ und Messfunktion (ISO_MEAS DCI|DC10V|DC100V);
// beantwortet *IDN? und VAL? (der vom Test angelegte Wert der gewählten Funktion als "wert,einheit"), schweigt auf Einstellungen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Stubs
{
    public class martel3001_modell : geraet_modell
    {
        public double ausgang_wert;
        public string ausgang_einheit = "V";
        public bool oper;
        public string rtd_typ = "";
        public string mess_funktion = "DCI";
        /// <summary>Angelegte Eingangswerte je Messfunktion ("DCI", "DC10V", "DC100V"), vom Test gesetzt.</summary>
        public readonly Dictionary<string, double> eingang = new Dictionary<string, double>();

        public override string befehl(string zeile)
        {
            if (!zerlegen(zeile, out string cmd, out string arg)) return null;
            switch (cmd)
            {
                case "*IDN?": return "MARTEL,3001,000000,1.00\n";
                case "VAL?":
                    eingang.TryGetValue(mess_funktion, out double wert);
                    return zahl(wert, "0.0000") + "," + (mess_funktion == "DCI" ? "mA" : "V") + "\n";
                case "ISO_MEAS": mess_funktion = arg.ToUpperInvariant(); return null;
                case "RTD_TYPE": rtd_typ = arg.ToUpperInvariant(); return null;
                case "OUT":
                    string[] wert_einheit = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    ausgang_wert = lies_zahl(wert_einheit[0]);
                    ausgang_einheit = wert_einheit.Length > 1 ? wert_einheit[1] : "";
                    return null;
                case "OPER": oper = true; return null;
                case "STBY": oper = false; return null;
                case "*RST": ausgang_wert = 0; oper = false; return null;
                default: return null; // *CLS
            }
        }
    }

    /// <summary>Der Martel 3001 an einer seriellen Schnittstelle: socat legt ein Paar Pseudo-Terminals an,
    /// die Geräteklasse öffnet port_name, der Stand-in bedient das andere Ende.</summary>
    public class martel3001_serial_standin : IDisposable
    {
        public readonly martel3001_modell martel = new martel3001_modell();
        public readonly string port_name;
        private readonly Process socat;
        private readonly SerialPort geraet;
        private volatile bool laeuft = true;

        public martel3001_serial_standin()
        {
            string basis = Path.Combine(Path.GetTempPath(), "martel_" + Guid.NewGuid().ToString("N"));
            port_name = basis + "_pruefsystem";
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port_name + " pty,raw,echo=0,link=" + basis + "_geraet")
            { UseShellExecute = false, RedirectStandardError = true });
            for (int i = 0; i < 100 && !(File.Exists(port_name) && File.Exists(basis + "_geraet")); i++)
                Thread.Sleep(20);
            geraet = new SerialPort(basis + "_geraet", 9600) { NewLine = "\n" };
            geraet.Open();
            new Thread(bedienen) { IsBackground = true }.Start();
        }

        private void bedienen()
        {
            try
            {
                while (laeuft)
                {
                    string antwort;
                    string zeile = geraet.ReadLine();
                    lock (martel) antwort = martel.befehl(zeile);
                    if (antwort != null) geraet.Write(antwort);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            laeuft = false;
            try { geraet.Close(); } catch { }
            try { socat.Kill(); socat.WaitForExit(); } catch { }
        }
    }
}
