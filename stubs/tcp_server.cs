// Stand-in-Helfer: TCP-Server auf 127.0.0.1, der die empfangenen Zeilen (bis '\n') an ein Gerätemodell gibt
// und dessen Antworten zurückschreibt. Mehrere Befehle in einem Paket werden einzeln beantwortet.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class tcp_server : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Func<string, string> modell;
        private volatile bool laeuft = true;

        public int port { get; }

        /// <summary>Startet den Server; port 0 wählt einen freien Port.</summary>
        public tcp_server(int port, Func<string, string> modell)
        {
            this.modell = modell;
            listener = new TcpListener(IPAddress.Loopback, port);
            if (port != 0) // feste Ports gleich wieder belegbar
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(annehmen) { IsBackground = true }.Start();
        }

        private void annehmen()
        {
            while (laeuft)
            {
                Socket client;
                try { client = listener.AcceptSocket(); }
                catch { return; }
                new Thread(() => bedienen(client)) { IsBackground = true }.Start();
            }
        }

        private void bedienen(Socket client)
        {
            var puffer = new StringBuilder();
            byte[] buf = new byte[4096];
            try
            {
                int n;
                while (laeuft && (n = client.Receive(buf)) > 0)
                {
                    puffer.Append(Encoding.ASCII.GetString(buf, 0, n));
                    string text = puffer.ToString();
                    int ende;
                    while ((ende = text.IndexOf('\n')) >= 0)
                    {
                        string zeile = text.Substring(0, ende).Trim();
                        text = text.Substring(ende + 1);
                        string antwort;
                        lock (modell) antwort = modell(zeile);
                        if (antwort != null)
                            client.Send(Encoding.ASCII.GetBytes(antwort));
                    }
                    puffer.Clear().Append(text);
                }
            }
            catch { }
            finally { client.Close(); }
        }

        public void Dispose()
        {
            laeuft = false;
            listener.Stop();
        }
    }
}
