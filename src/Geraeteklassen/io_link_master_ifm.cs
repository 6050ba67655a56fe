using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.Json;
using static Common.Http;
using Common.Extensions;


namespace Geraete.Geräteklassen
{
    /// <summary>
    /// ifm ecomat100 IO-Link Master 
    /// Der IOD wird über Ethernet angesteuert.
    /// </summary>
    public class io_link_master_ifm
    {
        /// <summary>
        /// Shared by all requests: every method overwrites url.path before building its request, so
        /// calls on one instance must not overlap.
        /// </summary>
        URL url;
        int port;
        /// <summary>
        /// Applies to each single HTTP request, not to waitReady.
        /// </summary>
        TimeSpan timeout = TimeSpan.FromSeconds(20);
        Random rnd = new Random();

        /// <summary>
        /// IOD Konstruktor.
        /// </summary>
        /// <param name="hostname">Hostname bzw. IP-Adresse des ecomat</param>
        /// <param name="port">IO-Link Port des ecomat</param>
        public io_link_master_ifm(string hostname, int port)
        {
            // HTTP always goes to port 80; the constructor's port is the IO-Link port and only
            // appears inside the request addresses.
            url = new URL()
            {
                protokoll = "http",
                host = hostname,
                port = 80,
                path = "/"
            };

            this.port = port;
        }

        /// <summary>
        /// No state besides url is kept between calls, so there is nothing to release here.
        /// </summary>
        public void Disconnect()
        {
        }

        /// <summary>
        /// Verbindung zum IOD herstellen
        /// </summary>
        public bool Connect()
        {
            // Succeeds when the voltage query to the master goes through.
            return isAktiv();
        }

       private class Antwort<Datatype>
        {
            /// <summary>
            /// Lowercase names match the reply keys, since JsonSerializer compares names
            /// case-sensitively by default.
            /// </summary>
            public int cid { get; set; }
            public int code { get; set; }
            public string error { get; set; }
            /// <summary>
            /// The initializer keeps data non-null when the reply has no "data" member.
            /// </summary>
            public Data data { get; set; } = new Data() ;

            public class Data
            {
                public Datatype value { get; set; }
            }


            public static Antwort<Datatype> FromJSON(string str, bool ignoreEmptyData = false)
            {
                var a = JsonSerializer.Deserialize<Antwort<Datatype>>(str);
                // A code other than 200 or a non-blank error text always throws, even when
                // ignoreEmptyData is set.
                if(a.code != 200 || !string.IsNullOrWhiteSpace(a.error))
                {
                    throw new Exception("Fehlermeldung von IO-Link Master (" + a.code + ").");
                }
                // Write replies carry no value, so their callers pass ignoreEmptyData = true.
                if(!ignoreEmptyData && a.data.value == null)
                {
                    throw new Exception("IO-Link Antwort enthält keine Daten." + (a.code == 0 ? "" : " (Code " + a.code + ")"));
                }

                return a;
            }
        }

        /// <summary>
        /// testet ob der Port belegt ist?
        /// </summary>
        public bool isAktiv()
        {
            string path = "processdatamaster/voltage/getdata";
            url.path = "/" +path;
            string jsonRequest = "{\n"+
                      "\"code\":\"request\",\n" +
                      "\"cid\":" + GetCID() + ",\n" +
                      "\"adr\":\"" + path + "\"\n" +
                      "}";
            var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));
            var result = request.Request(timeout);
            // The reply body is not evaluated; the result is true whenever Request returns.
            return true;
        }

        /// <summary>
        /// testet ob der IOL bereit ist - beim Start des Ports wartet der echte IOD eine Weile, bis er bereit ist
        /// ..der ifm IOD kann also Antworten das der Port noch nicht bereit ist
        /// </summary>
        public bool isReady()
        {
            string path = "iolinkmaster/port[" + port + "]/iolinkdevice/status/getdata";
            url.path = "/" + path;
            string jsonRequest = "{\n" +
                      "\"code\":\"request\",\n" +
                      "\"cid\":" + GetCID() + ",\n" +
                      "\"adr\":\"" + path + "\"\n" +
                      "}";
            var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));
            var result = request.Request(timeout);
            Antwort<int> antwort = Antwort<int>.FromJSON(result.BodyAsASCII);

            // Only device status 2 counts as ready; any other value yields false rather than an
            // exception.
            return antwort.data.value == 2;
        }

        /// <summary>
        /// wartet bis der IOL bereit ist
        /// ..der ifm IOD kann also Antworten das der Port noch nicht bereit ist. Diese Funktion wartet auf die gute Antwort
        /// timeout_ms : Zeitdauer wie lange max gewartet werden soll in ms
        /// Exception -> wenn der der IOD nicht innerhalb der Zeitdauer antwortet
        /// </summary>
        public void waitReady(uint timeout_ms)
        {
            DateTime now = DateTime.Now;
            // isReady runs at least once, even for timeout_ms 0. Each query may itself block up to
            // the 20 s request timeout, so the total wait can exceed timeout_ms.
            while (!isReady())
            {
                Thread.Sleep(10);
                // The deadline counts from the first query, not from the last one.
                if (now.AddMilliseconds(timeout_ms) < DateTime.Now)
                {
                    throw new Exception("Das IO-Link Gerät wurde innerhalb des Timeouts nicht Bereit.");
                }
            }


        }

        /// <summary>
        /// returned die nextge Transaction ID des ifm-ecomat100
        /// </summary>
        private int GetCID()
        {
            // rnd.Next() is never negative, so after the modulo the id is in 0..9998, e.g. 123456
            // % 9999 = 3468.
            int r = rnd.Next();
            if (r < 0)
                r *= -1;
            r %= 9999;
            return r;
        }

        /// <summary>
        /// Daten an das IO-Link Gerät senden
        /// </summary>
        /// <param name="index">IO-Link Index</param>
        /// <param name="subindex">IO-Link Subindex</param>
        /// <param name="data">Daten als Bytearray</param>
        public bool WriteDeviceData(int index, int subindex, byte[] data)
        {
            //Anfragestring zusammensetzen
            string path = "/iolinkmaster/port[" + port + "]/iolinkdevice/iolwriteacyclic";
            url.path = path;
            string jsonRequest = "{\n" +
                      "\"code\":\"request\",\n" +
                      "\"cid\":" + GetCID() + ",\n" +
                      "\"adr\":\"" + path + "\",\n" +
                      "\"data\":{\"index\":" + index + ",\"subindex\":" + subindex + ",\"value\":\"" + BytesToHexString(data) + "\"}\n" +
                      "}";
            //Verbindung gemäß URL erstellen
            var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));
            //Anfrage senden
            var result = request.Request(timeout);
            //Antwort auswerten
            Antwort<string> antwort = Antwort<string>.FromJSON(result.BodyAsASCII, true);

            return true; 
        }

        /// <summary>
        /// Prozessdaten austauschen
        /// Die ausgehenden bytes input werden an den IOD gesendet.
        /// die eingehenden bytes werden in &ref byte[] data ausgetauscht
        /// </summary>
        public bool ProcessData(byte[] input, ref byte[] data)
        {
            //PD-IN vom IOD lesen
            if(input != null && input.Length != 0)
            {
                //Anfragestring zusammensetzen
                string path = "iolinkmaster/port[" + port + "]/iolinkdevice/pdout/setdata";
                url.path = "/" + path;
                string jsonRequest = "{\n" +
                          "\"code\":\"request\",\n" +
                          "\"cid\":" + GetCID() + ",\n" +
                          "\"adr\":\"" + path + "\",\n" +
                          "\"data\":{\"newvalue\":\"" + BytesToHexString(input) + "\"}\n" +
                          "}";

                //Verbindung gemäß URL erstellen
                var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));

                //Anfrage senden
                var result = request.Request(timeout);
                //Antwort auswerten
                Antwort<string> antwort = Antwort<string>.FromJSON(result.BodyAsASCII, true);


                // After a write, data is replaced by an empty array, not by input data.
                data = new byte[0];
            }
            else 
            {
                //Anfragestring zusammensetzen
                string path = "/iolinkmaster/port[" + port + "]/iolinkdevice/pdin/getdata";
                url.path = path;
                string jsonRequest = "{\n" +
                          "\"code\":\"request\",\n" +
                          "\"cid\":" + GetCID() + ",\n" +
                          "\"adr\":\"" + path + "\"\n" +
                          "}";

                //Verbindung gemäß URL erstellen
                var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));

                //Anfrage senden
                var result = request.Request(timeout);
                //Antwort auswerten
                Antwort<string> antwort = Antwort<string>.FromJSON(result.BodyAsASCII);

                // PD-IN arrives as a hex string, e.g. "0A1B" becomes {0x0A, 0x1B}.
                data = HexStringToBytes(antwort.data.value);
            }
            return true;
        }

        public void ReadDeviceData(int index, int subindex, ref byte[] data)
        {
            //Anfragestring zusammensetzen
            string path = "/iolinkmaster/port[" + port + "]/iolinkdevice/iolreadacyclic";
            url.path = path;
            string jsonRequest = "{\n" +
                      "\"code\":\"request\",\n" +
                      "\"cid\":" + GetCID() + ",\n" +
                      "\"adr\":\"" + path + "\",\n" +
                      "\"data\":{\"index\":" + index + ",\"subindex\":" + subindex + "}\n" +
                      "}";

            //Verbindung gemäß URL erstellen
            var request = Common.Http.HttpRequest.Post.Create(url, Encoding.ASCII.GetBytes(jsonRequest));
            //Anfrage senden
            var result = request.Request(timeout);
            //Antwort auswerten
            Antwort<string> antwort = Antwort<string>.FromJSON(result.BodyAsASCII);

            data = HexStringToBytes(antwort.data.value);
        }



        byte[] HexStringToBytes(string hex)
        {
            // Takes two characters per even index; an odd-length string makes Substring throw on
            // the last digit, and an empty string gives an empty array.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        string BytesToHexString(byte[] data)
        {
            string s = "";
            for (int i = 0; i < data.Length; i++)
            {
                // Two uppercase digits per byte, e.g. {0x0A, 0xFF} gives "0AFF"; an empty array
                // gives "".
                s += data[i].ToString("X2");
            }
            return s;
        }


    }
}
