// Stand-in-Helfer: TCP-Server auf 127.0.0.1, der jede Verbindung in einem eigenen Thread bedient. Die zeilenweise Form
// gibt die empfangenen Zeilen (bis '\n') an ein Gerätemodell und schreibt dessen Antworten zurück;
// mehrere Befehle in einem Paket werden einzeln beantwortet.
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
        private readonly Action<NetworkStream> bedienen;

        public int port { get; }

        /// <summary>Startet den Server; port 0 wählt einen freien Port. bedienen bekommt den Strom jeder Verbindung.</summary>
        public tcp_server(int port, Action<NetworkStream> bedienen)
        {
            this.bedienen = bedienen;
            listener = new TcpListener(IPAddress.Loopback, port);
            if (port != 0) // feste Ports gleich wieder belegbar
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(annehmen) { IsBackground = true }.Start();
        }

        /// <summary>Zeilenweiser Server: modell bekommt jede Zeile und gibt die Antwort oder null (keine Antwort).</summary>
        public tcp_server(int port, Func<string, string> modell) : this(port, stream => zeilen(stream, modell)) { }

        private void annehmen()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { return; }
                new Thread(() =>
                {
                    using (client)
                    {
                        try { bedienen(client.GetStream()); }
                        catch { }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        private static void zeilen(NetworkStream stream, Func<string, string> modell)
        {
            var puffer = new StringBuilder();
            byte[] buf = new byte[4096];
            int n;
            while ((n = stream.Read(buf, 0, buf.Length)) > 0)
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
                    {
                        byte[] daten = Encoding.ASCII.GetBytes(antwort);
                        stream.Write(daten, 0, daten.Length);
                    }
                }
                puffer.Clear().Append(text);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
