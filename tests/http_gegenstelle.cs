using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stubs;

namespace Geraete.Tests
{
    /// <summary>Kleine HTTP-Gegenstelle für die Tests von Common.Http: beantwortet jede Verbindung mit der nächsten
    /// vorbereiteten Antwort (roh, danach schließt sie) oder schweigt bei null; merkt sich die Anfragen.</summary>
    public class http_gegenstelle : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Queue<string> antworten = new Queue<string>();
        public readonly List<http_anfrage> anfragen = new List<http_anfrage>();
        public int port { get; }

        public http_gegenstelle(params string[] antworten)
        {
            foreach (string a in antworten) this.antworten.Enqueue(a);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        http_anfrage anfrage = http_anfrage.lesen(stream);
                        string antwort;
                        lock (anfragen)
                        {
                            anfragen.Add(anfrage);
                            antwort = this.antworten.Count > 0 ? this.antworten.Dequeue() : null;
                        }
                        if (antwort == null) continue; // schweigen, Verbindung bleibt offen
                        byte[] daten = Encoding.ASCII.GetBytes(antwort);
                        stream.Write(daten, 0, daten.Length);
                        client.Close();
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        public Common.Extensions.URL url(string pfad)
        {
            return new Common.Extensions.URL { protokoll = "http", host = "127.0.0.1", port = port, path = pfad };
        }

        public void Dispose() { listener.Stop(); }
    }
}
