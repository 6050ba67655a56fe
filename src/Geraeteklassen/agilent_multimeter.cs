/*
 * Measures DC voltage, resistance and DC current by sending one SCPI MEAS query over a raw TCP
 * socket and parsing the single reply into a double. connect must succeed first: it creates the
 * socket that SocketSendReceive and disconnect use, and sets the flag without which queries return
 * "-0", read as zero. Replies are parsed in the current culture after the decimal point is turned
 * into a comma, so a comma culture such as the example's de-DE is needed.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Geraete.Geräteklassen
{
    /// <summary>
    /// Keysight Digitalmultimeter über LAN (SCPI).
    /// </summary>
    public class agilent_multimeter
    {
        private int port;
        private bool verbindung = false;
        private string ip = "";
        private Socket sock = null;

        public agilent_multimeter(string ip, int port)
        {
            this.port = port;
            this.ip = ip;
        }

        public bool connect()
        {
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                var result = sock.BeginConnect(ip, port, null, null);

                // Waits at most 1000 ms for the connection; the ApplicationException thrown on
                // timeout is caught below and replaced by the general connection error.
                var success = result.AsyncWaitHandle.WaitOne(1000, true);
                if (!success || !sock.Connected)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }

                sock.NoDelay = true;
                verbindung = true;
                return true;
            }
            catch
            {
                verbindung = false;
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
        }

        public void disconnect()
        {
            verbindung = false;
            sock.Shutdown(SocketShutdown.Both);
            sock.Close();
        }

        private string SocketSendReceive(string send)
        {
            if (!verbindung)
                return "-0";

            byte[] msg1 = Encoding.ASCII.GetBytes(send);
            byte[] bytes = new byte[4096];
            int bytesRec1 = 0;
            try
            {
                sock.Send(msg1, msg1.Length, SocketFlags.None);
            }
            catch
            {
                throw new Exception("Fehler bei der Kommunikation mit Multimeter");
            }

            // A single Receive takes whatever part of the reply has arrived, up to 4096 bytes;
            // after 2000 ms without data the socket error becomes the "timeout" exception.
            sock.ReceiveTimeout = 2000;
            try
            {
                bytesRec1 = sock.Receive(bytes, bytes.Length, SocketFlags.None);
            }
            catch
            {
                throw new Exception("timeout");
            }
            return Encoding.ASCII.GetString(bytes, 0, bytesRec1);
        }

        private bool messen(string funktion, double messbereich, ref double wert)
        {
            // The range goes out with a decimal point: 0,1 in de-DE becomes "MEAS:RES? 0.1". A
            // reply "+1.23E+02" becomes "+1,23E+02" and parses to 123; messen returns true or
            // throws.
            string antwort = SocketSendReceive("MEAS:" + funktion + "? " + messbereich.ToString().Replace(',', '.') + "\n");
            wert = double.Parse(antwort.Replace("\n", "").Replace('.', ','));
            return true;
        }

        public bool get_spannung_dc(double messbereich, ref double wert)
        {
            return messen("VOLT:DC", messbereich, ref wert);
        }

        public bool get_wiederstand(double messbereich, ref double wert)
        {
            return messen("RES", messbereich, ref wert);
        }

        public bool get_strom_dc(double messbereich, ref double wert)
        {
            return messen("CURR:DC", messbereich, ref wert);
        }
    }
}
