// Stand-ins für die Netzteile über LAN: Agilent (ein Ausgang, SCPI), TTI (zwei Ausgänge, TTI-Befehle) und
// R&S HMP4040 (vier Ausgänge, SCPI mit Kanalwahl), jeweils ein TCP-Server auf 127.0.0.1.
// Je Ausgang: Sollspannung, Strombegrenzung, Ausgang ein/aus. Eingeschaltet liefert er die Sollspannung und den Strom,
// den der vom Test gesetzte Lastwiderstand zieht, höchstens die Strombegrenzung; ausgeschaltet 0.
using System;

namespace Stubs
{
    /// <summary>
    /// Reaching the current limit leaves the measured voltage at the setpoint here; a real supply
    /// in current limiting lowers its output voltage to the limit times the load resistance.
    /// </summary>
    public class netzteil_kanal
    {
        public double spannung;
        public double strom_grenze;
        public bool ein;
        /// <summary>Lastwiderstand am Ausgang in Ohm (vom Test gesetzt), unendlich = offen.</summary>
        public double last_ohm = double.PositiveInfinity;

        public double mess_spannung() { return ein ? spannung : 0; }
        public double mess_strom() { return ein ? Math.Min(spannung / last_ohm, strom_grenze) : 0; }
        public void reset() { spannung = 0; strom_grenze = 0; ein = false; }
    }

    /// <summary>Agilent-Netzteil (z. B. 6632): VOLT, CURR, OUTP ON|OFF, MEAS:VOLT?, MEAS:CURR?, OUTP?, SYSTEM:VERSION?, *RST</summary>
    public class netzteil_agilent_standin : geraet_modell, IDisposable
    {
        public readonly netzteil_kanal kanal = new netzteil_kanal();
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public netzteil_agilent_standin(int port = 0) { server = new tcp_server(port, befehl); }

        public override string befehl(string zeile)
        {
            if (!zerlegen(zeile, out string cmd, out string arg)) return null;
            switch (cmd)
            {
                case "VOLT": kanal.spannung = lies_zahl(arg); return null;
                case "CURR": kanal.strom_grenze = lies_zahl(arg); return null;
                case "OUTP": kanal.ein = arg.Trim().ToUpperInvariant() == "ON" || arg.Trim() == "1"; return null;
                case "VOLT?": return zahl(kanal.spannung, "0.0000") + "\n";
                case "CURR?": return zahl(kanal.strom_grenze, "0.0000") + "\n";
                case "MEAS:VOLT?": return zahl(kanal.mess_spannung(), "0.0000") + "\n";
                case "MEAS:CURR?": return zahl(kanal.mess_strom(), "0.0000") + "\n";
                case "OUTP?": return (kanal.ein ? "1" : "0") + "\n";
                case "SYSTEM:VERSION?": return "1997.0\n";
                case "*RST": kanal.reset(); return null;
                default: return null;
            }
        }

        public void Dispose() { server.Dispose(); }
    }

    /// <summary>TTI-Netzteil (zwei Ausgänge): Vn, In, OPn 0|1, Vn?, In?, VnO?, InO?, OPn?, *IDN?, *RST; Zeilenende \r\n.</summary>
    public class netzteil_tti_standin : geraet_modell, IDisposable
    {
        public readonly netzteil_kanal[] kanal = { new netzteil_kanal(), new netzteil_kanal() };
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public netzteil_tti_standin(int port = 0) { server = new tcp_server(port, befehl); }

        public override string befehl(string zeile)
        {
            if (!zerlegen(zeile, out string cmd, out string arg)) return null;
            if (cmd == "*IDN?") return "THURLBY THANDAR, CPX400DP, 0, 1.00\r\n";
            if (cmd == "*RST") { kanal[0].reset(); kanal[1].reset(); return null; }

            string art = cmd.StartsWith("OP") ? "OP" : cmd.Substring(0, 1);
            string rest = cmd.Substring(art.Length);
            int nr = rest.Length > 0 && char.IsDigit(rest[0]) ? rest[0] - '0' : 0;
            if (nr < 1 || nr > 2) return null;
            netzteil_kanal k = kanal[nr - 1];
            rest = rest.Substring(1);
            switch (art + rest)
            {
                case "V": k.spannung = lies_zahl(arg); return null;
                case "I": k.strom_grenze = lies_zahl(arg); return null;
                case "OP": k.ein = arg.Trim() == "1"; return null;
                case "V?": return "V" + nr + " " + zahl(k.spannung) + "\r\n";
                case "I?": return "I" + nr + " " + zahl(k.strom_grenze) + "\r\n";
                case "VO?": return zahl(k.mess_spannung()) + "V\r\n";
                case "IO?": return zahl(k.mess_strom()) + "A\r\n";
                case "OP?": return (k.ein ? "1" : "0") + "\r\n";
                default: return null;
            }
        }

        public void Dispose() { server.Dispose(); }
    }

    /// <summary>R&amp;S HMP4040 (vier Ausgänge): INSTrument:SELect OUTputn, VOLT, CURR, OUTP ON|OFF, VOLT?, CURR?, MEAS:VOLT?, MEAS:CURR?, *IDN?, *RST</summary>
    public class netzteil_hmp4040_standin : geraet_modell, IDisposable
    {
        public readonly netzteil_kanal[] kanal = { new netzteil_kanal(), new netzteil_kanal(), new netzteil_kanal(), new netzteil_kanal() };
        private int gewaehlt = 0;
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public netzteil_hmp4040_standin(int port = 0) { server = new tcp_server(port, befehl); }

        public override string befehl(string zeile)
        {
            if (!zerlegen(zeile, out string cmd, out string arg)) return null;
            netzteil_kanal k = kanal[gewaehlt];
            switch (cmd)
            {
                case "INSTRUMENT:SELECT":
                    int nr = int.Parse(arg.ToUpperInvariant().Replace("OUTPUT", ""));
                    if (nr >= 1 && nr <= 4) gewaehlt = nr - 1;
                    return null;
                case "VOLT": k.spannung = lies_zahl(arg); return null;
                case "CURR": k.strom_grenze = lies_zahl(arg); return null;
                case "OUTP": k.ein = arg.ToUpperInvariant() == "ON" || arg == "1"; return null;
                case "VOLT?": return zahl(k.spannung) + "\n";
                case "CURR?": return zahl(k.strom_grenze) + "\n";
                case "MEAS:VOLT?": return zahl(k.mess_spannung()) + "\n";
                case "MEAS:CURR?": return zahl(k.mess_strom()) + "\n";
                case "*IDN?": return "HAMEG,HMP4040,000000000,HW50020001/SW2.51\n";
                case "*RST": foreach (var kk in kanal) kk.reset(); return null;
                default: return null;
            }
        }

        public void Dispose() { server.Dispose(); }
    }
}
