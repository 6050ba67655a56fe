using System;
using System.Collections.Generic;
using System.Text;
using Stubs;

namespace Geraete.Tests
{
    /// <summary>Kleine HTTP-Gegenstelle für die Tests von Common.Http: beantwortet jede Verbindung mit der nächsten
    /// vorbereiteten Antwort (roh, danach schließt sie) oder schweigt bei null; merkt sich die Anfragen.</summary>
    public class http_gegenstelle : IDisposable
    {
        private readonly Queue<string> antworten;
        public readonly List<http_anfrage> anfragen = new List<http_anfrage>();
        private readonly tcp_server server;

        public http_gegenstelle(params string[] antworten)
        {
            this.antworten = new Queue<string>(antworten);
            server = new tcp_server(0, stream =>
            {
                // Only one request is served per connection. After the reply the handler returns
                // and the client is closed, which ends a response that has no length, such as an
                // HTTP/1.0 one.
                http_anfrage anfrage = http_anfrage.lesen(stream);
                string antwort;
                // Each connection runs on its own thread, so the request list and the queue are
                // shared.
                lock (anfragen)
                {
                    anfragen.Add(anfrage);
                    antwort = this.antworten.Count > 0 ? this.antworten.Dequeue() : null;
                }
                if (antwort == null)
                    stream.Read(new byte[1], 0, 1); // schweigen, bis der Client aufgibt
                else
                    stream.Write(Encoding.ASCII.GetBytes(antwort));
            });
        }

        public Common.Extensions.URL url(string pfad)
        {
            return new Common.Extensions.URL { protokoll = "http", host = "127.0.0.1", port = server.port, path = pfad };
        }

        public void Dispose() { server.Dispose(); }
    }
}
