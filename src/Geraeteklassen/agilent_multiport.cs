/*
 * Drives a data-acquisition unit with SCPI text lines over raw TCP: open_socket connects with a 1
 * s timeout, commands without a reply go through SocketSend, and queries go through
 * SocketSendReceive, which takes the reply from one receive with a 2 s timeout. Numbers are sent
 * with a decimal point and parsed after turning it into a comma, so parsing needs a comma culture.
 * Until open_socket succeeds, SocketSend sends nothing and queries yield "-0", read as zero.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Geraete.Geräteklassen
{
    /// <summary>
    /// Agilent 34970A/34972A Datenerfassung über LAN (SCPI):
    /// Slot 1 Multiplexer (Kanal 101-120) mit internem DMM, Slot 2 und 3 digitale IO (Bytes 201, 202, 301, 302).
    /// </summary>
    public class agilent_multiport
    {
        private int port;
        private bool verbindung = false;
        private string ip = "";
        private Socket sock = null;

        public agilent_multiport(string ip, int port)
        {
            this.port = port;
            this.ip = ip;
        }

        public string open_socket()
        {
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                var result = sock.BeginConnect(ip, port, null, null);

                var success = result.AsyncWaitHandle.WaitOne(1000, true);
                if (!success || !sock.Connected)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }

                sock.NoDelay = true;
                verbindung = true;
                return "Verbindung hergestellt";
            }
            catch
            {
                verbindung = false;
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
        }

        public void close_socket()
        {
            verbindung = false;
            sock.Shutdown(SocketShutdown.Both);
            sock.Close();
        }

        private bool SocketSend(string send)
        {
            if (!verbindung)
                return false;
            try
            {
                byte[] msg = Encoding.ASCII.GetBytes(send);
                sock.Send(msg, msg.Length, SocketFlags.None);
            }
            catch
            {
                throw new Exception("Fehler bei der Kommunikation mit Multiport");
            }
            System.Threading.Thread.Sleep(5);
            return true;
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
                throw new Exception("Fehler bei der Kommunikation mit Multiport");
            }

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

        private static string zahl(double wert)
        {
            return wert.ToString().Replace(',', '.');
        }

        private static double messwert(string antwort)
        {
            // Reverse of zahl: strips line feeds and turns the point into a comma, so
            // "+2.40E+01\n" parses to 24 under a comma culture.
            return double.Parse(antwort.Replace("\n", "").Replace('.', ','));
        }

        public void reset_multiport()
        {
            // *RST comes first, then all four bytes are driven to 255; these patterns hold no 'x',
            // so no byte is read back.
            SocketSend("*RST\n");
            set_multiport("11111111", 201);
            set_multiport("11111111", 202);
            set_multiport("11111111", 301);
            set_multiport("11111111", 302);
        }

        /// <summary>
        /// Setzt das Byte kanal (201, 202, 301, 302) nach muster: 8 Zeichen, höchstwertiges Bit zuerst,
        /// '0'/'1' setzen das Bit, 'x' lässt es, wie es am Gerät gerade steht.
        /// </summary>
        public void set_multiport(string muster, int kanal)
        {
            int wert = 0;
            // Only with an 'x' is the current byte read, because those bits must keep their state;
            // otherwise wert starts at 0 and any bit not marked '1' ends up 0.
            if (muster.Contains('x'))
                wert = (int)messwert(SocketSendReceive("SOUR:DIG:DATA:BYTE? (@" + kanal + ")\n"));

            // muster needs at least eight characters. Example: "1x0xxxxx" on a byte reading 85
            // (01010101) sets bit 128 and clears bit 32, giving 213 (11010101).
            for (int i = 0; i < 8; i++)
            {
                int bit = 1 << (7 - i);
                if (muster[i] == '1') wert |= bit;
                else if (muster[i] == '0') wert &= ~bit;
            }
            // The byte goes out as a decimal number, e.g. "SOUR:DIG:DATA:BYTE 213,(@201)"; no
            // reply is awaited.
            SocketSend("SOUR:DIG:DATA:BYTE " + wert + ",(@" + kanal + ")\n");
        }

        public bool get_volt(int kanal, double messbereich, ref double wert)
        {
            // Sends e.g. "MEAS:VOLT:DC? 10,(@101)" and parses the reply; returns true or throws.
            wert = messwert(SocketSendReceive("MEAS:VOLT:DC? " + zahl(messbereich) + ",(@" + kanal + ")\n"));
            return true;
        }

        public bool get_wiederstand(int kanal, double messbereich, ref double wert)
        {
            wert = messwert(SocketSendReceive("MEAS:RES? " + zahl(messbereich) + ",(@" + kanal + ")\n"));
            return true;
        }

        public void waitfor()
        {
            // Blocks until the device answers *OPC? or the 2000 ms receive timeout throws; the
            // reply is discarded.
            SocketSendReceive("*OPC?\n");
        }
    }
}
