// Stand-in für die JSON-Schnittstelle des ifm IO-Link-Masters: HTTP-Server auf 127.0.0.1:80 (io_link_master_ifm legt Port 80 fest).
// Nimmt POST-Anfragen {"code":"request","cid":n,"adr":"...","data":{...}} an (Adresse mit oder ohne führendes '/') und
// antwortet {"cid":n,"code":200,"data":{"value":...}}. Je Port hält er den Gerätestatus (2 = bereit), die Prozessdaten aus,
// die Prozessdaten ein (vom Test gesetzt) und die azyklischen Parameter nach Index und Subindex.
// Eine unbekannte Adresse oder ein nicht vorhandener Parameter bekommt einen Code ungleich 200.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs
{
    public class io_link_port
    {
        public int status = 2;
        public string pdout = "";
        public string pdin = "";
        public readonly Dictionary<(int, int), string> parameter = new Dictionary<(int, int), string>();
    }

    public class io_link_master_standin : IDisposable
    {
        public readonly Dictionary<int, io_link_port> ports = new Dictionary<int, io_link_port>();
        /// <summary>
        /// The supply voltage query returns this fixed value set by the test, not a measured one as
        /// on a real master.
        /// </summary>
        public double versorgung_mv = 24000;
        private readonly tcp_server server;

        public io_link_master_standin(int port = 80)
        {
            for (int i = 1; i <= 8; i++) ports[i] = new io_link_port();
            server = new tcp_server(port, stream =>
            {
                http_anfrage anfrage = http_anfrage.lesen(stream);
                if (anfrage == null) return;
                string json;
                lock (ports) json = beantworten(anfrage.inhalt);
                byte[] daten = http_anfrage.antwort(json, "application/json");
                stream.Write(daten, 0, daten.Length);
            });
        }

        private string beantworten(string anfrage)
        {
            JsonNode json = JsonNode.Parse(anfrage);
            int cid = (int)json["cid"];
            string adr = ((string)json["adr"]).TrimStart('/');
            JsonNode data = json["data"];

            if (adr == "processdatamaster/voltage/getdata") return ok(cid, versorgung_mv);
            Match m = Regex.Match(adr, @"^iolinkmaster/port\[(\d+)\]/iolinkdevice/(.+)$");
            if (!m.Success || !ports.TryGetValue(int.Parse(m.Groups[1].Value), out io_link_port port))
                return fehler(cid, 404);
            switch (m.Groups[2].Value)
            {
                case "status/getdata": return ok(cid, port.status);
                case "pdin/getdata": return ok(cid, port.pdin);
                case "pdout/setdata": port.pdout = (string)data["newvalue"]; return ok(cid, null);
                case "iolwriteacyclic":
                    port.parameter[((int)data["index"], (int)data["subindex"])] = (string)data["value"];
                    return ok(cid, null);
                case "iolreadacyclic":
                    if (!port.parameter.TryGetValue(((int)data["index"], (int)data["subindex"]), out string wert))
                        return fehler(cid, 530);
                    return ok(cid, wert);
                default: return fehler(cid, 404);
            }
        }

        private static string ok(int cid, object wert)
        {
            if (wert == null) return "{\"cid\":" + cid + ",\"code\":200}";
            return "{\"cid\":" + cid + ",\"code\":200,\"data\":{\"value\":" + JsonSerializer.Serialize(wert) + "}}";
        }

        private static string fehler(int cid, int code)
        {
            return "{\"cid\":" + cid + ",\"code\":" + code + "}";
        }

        public void Dispose() { server.Dispose(); }
    }
}
