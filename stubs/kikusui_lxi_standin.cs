// Stand-in für die elektronische Last Kikusui PLZ über LAN (SCPI), ein TCP-Server auf 127.0.0.1:5025
// (der Port ist in last_kikusui_lxi fest). Dahinter dasselbe Lastmodell wie beim Treiber-Stand-in;
// Abfragen werden beantwortet, Einstellungen nicht.
using System;

namespace Stubs
{
    public class kikusui_lxi_standin : geraet_modell, IDisposable
    {
        public readonly kikusui_last_modell last = new kikusui_last_modell();
        private readonly tcp_server server;

        public kikusui_lxi_standin(int port = 5025) { server = new tcp_server(port, befehl); }

        public override string befehl(string zeile)
        {
            if (!zerlegen(zeile, out string cmd, out string arg)) return null;
            switch (cmd)
            {
                case "*IDN?": return "KIKUSUI,PLZ164WA,00000000,1.00\n";
                case "MEAS:CURR?": return zahl(last.strom(), "0.00000") + "\n";
                case "MEAS:VOLT?": return zahl(last.quelle_spannung, "0.00000") + "\n";
                case "MEAS:POW?": return zahl(last.leistung(), "0.00000") + "\n";
                case "OUTP?": return (last.ein ? "1" : "0") + "\n";
                case "OUTP": last.ein = arg == "1" || arg.ToUpperInvariant() == "ON"; return null;
                case "FUNC": last.modus_cr = arg.ToUpperInvariant() == "CR"; return null;
                case "COND": last.leitwert = lies_zahl(arg); return null;
                case "CURR": last.strom_soll = lies_zahl(arg); return null;
                default: return null; // FUNC:CVOP, COND:RANG, CURR:RANG: ohne Einfluss auf das Modell
            }
        }

        public void Dispose() { server.Dispose(); }
    }
}
