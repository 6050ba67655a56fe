/*
 * Controls a multi-channel power supply over a raw TCP socket with ASCII commands ended by a
 * newline. The channel number is written into each command (V1, I2, OP1), so no separate selection
 * step is needed. open_socket sets the verbindung flag that gates every send, then switches
 * channels 1 and 2 off. Setters only write through SocketSend, while queries write and read one
 * reply through SocketSendReceive. The reply text is trimmed and its decimal point swapped for a
 * comma before parsing.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Geraete.Geräteklassen
{
    public class netzteil_tti

    {
        private int port;
        /// <summary>
        /// Set by open_socket and cleared on close or failure; while it is false, no command
        /// reaches the socket.
        /// </summary>
        private bool verbindung = false;
        private string ip = "";
        private Socket sock = null;

        public netzteil_tti(string ip, int port)
        {
            this.port = port;
            this.ip = ip;
        }

        /// <summary>
        /// Waits at most 1000 ms for the connect. Any failure ends in the catch, which clears
        /// verbindung, closes the socket and throws one generic exception.
        /// </summary>
        public string open_socket()
        {


            #region try catch open socket 
            try
            {
                sock?.Close(); // alte Verbindung schließen, bevor neu verbunden wird
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                var result = sock.BeginConnect(ip, port, null, null);

                var success = result.AsyncWaitHandle.WaitOne(1000, true);
                bool connection_state = sock.Connected;
                if (!success && !connection_state)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }
                if (!connection_state)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }

                if (sock == null)
                {
                    verbindung = false;
                    throw new Exception("Verbindung fehlgeschlagen!");

                }

                sock.NoDelay = true;
                verbindung = true;
                // These calls must come after verbindung is set, since SocketSend sends nothing
                // while it is false. A send failure here also fails the connect.
                set_output(1, false);
                set_output(2, false);

                return "Verbindung hergestellt";



            }
            catch
            {
                verbindung = false;
                sock?.Close();
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
            #endregion
        }
        public void close_socket()
        {
            sock.Shutdown(SocketShutdown.Both);
            sock.Close();
            verbindung = false;
        }
        /// <summary>
        /// Returns false without sending when not connected. Any send error becomes the same
        /// communication exception that SocketSendReceive throws, and each write is followed by a 5
        /// ms pause.
        /// </summary>
        public bool SocketSend(string send)
        {
            try
            {
                if (verbindung)
                {
                    byte[] msg = Encoding.ASCII.GetBytes(send);
                    sock.Send(msg, msg.Length, SocketFlags.None);

                }
                else
                {
                    return false;
                }


            }
            catch
            {
                throw new Exception("Fehler bei der Kommunikation mit Netzteil");
            }
            System.Threading.Thread.Sleep(5);
            return true;
        }

        /// <summary>
        /// Makes one Receive of up to 4096 bytes with a 400 ms timeout, and any receive error
        /// becomes an exception with the message "timeout". Returns "-0" when not connected.
        /// </summary>
        private string SocketSendReceive(string send)
        {

            if (verbindung)
            {
                string t = null;
                byte[] msg1 = null;
                byte[] bytes = new byte[4096];
                int bytesRec1 = 0;
                msg1 = Encoding.ASCII.GetBytes(send);

                try
                {
                    sock.Send(msg1, msg1.Length, SocketFlags.None);
                }
                catch
                {
                    throw new Exception("Fehler bei der Kommunikation mit Netzteil");
                }
                t = "";


                sock.ReceiveTimeout = 400;
                try
                {
                    bytesRec1 = sock.Receive(bytes, bytes.Length, SocketFlags.None);
                }
                catch
                {
                    throw new Exception("timeout");
                }

                t += Encoding.ASCII.GetString(bytes, 0, bytesRec1);
                return t;
            }
            else
            {
                return "-0";
            }

        }

        /// <summary>
        /// A failing version query yields false through the catch. A socket that is neither
        /// writable within 1000 microseconds nor holding unread bytes also clears verbindung.
        /// </summary>
        public bool get_socket_state()
        {
            try
            {
                if (!verbindung)
                {
                    return false;
                }

                string s = get_vers();
                bool socketReady = sock.Poll(1000, SelectMode.SelectWrite);
                bool isClosed = (sock.Available == 0);
                if ((s == "null") || s == "timeout") return false;
                else if (!socketReady & isClosed)
                {
                    verbindung = false;
                    return false;
                }
                verbindung = true;
                return true;

            }
            catch
            {
                return false;

            }


        }

        public string get_vers()
        {
            if (verbindung) return SocketSendReceive("*IDN? \n"); else return "null";
        }

        public bool get_output_sate(int kanal)
        {
            // For example, kanal 1 sends "OP1?". The comparison includes the carriage return, so
            // only "1\r\n" counts as on.
            string t = SocketSendReceive($"OP{kanal}?\n");
            if (t != "1\r\n")
                return false;
            else return true;

        }

        public double get_volt(int kanal)
        {
            // Drops the first three characters of the reply and its newline; a reply "V1 5.000\n"
            // would become "5,000" and parse as 5.
            return double.Parse(SocketSendReceive($"V{kanal}?\n").Substring(3).Replace("\n", "").Replace('.', ','));
        }

        public double get_curr(int kanal)
        {
            return double.Parse(SocketSendReceive($"I{kanal}?\n").Substring(3).Replace("\n", "").Replace('.', ','));
        }

        public double get_volt_mess(int kanal)
        {
            string temp2 = SocketSendReceive($"V{kanal}O?\n");

            // Drops the last character and any "V". Readings between -0.01 and 0 are reported as
            // 0, so -0.004 returns 0.
            string temp = (temp2.Substring(0, temp2.Length - 1)).Replace(".", ",").Replace("V", "");
            double volt = double.Parse(temp);
            if (volt < 0 && volt > -0.01)
            {
                return 0;
            }
            else return volt;
        }

        public double get_curr_mess(int kanal)
        {

            string temp = SocketSendReceive($"I{kanal}O?\n").Replace("A", "").Replace(".", ",");
            double strom = System.Convert.ToDouble(temp);
            if (strom < 0 && strom > -0.01)
            {
                return 0;
            }
            else return strom;
        }



        public void set_output(int kanal, bool output_state)
        {
            if (output_state)
                SocketSend($"OP{kanal} 1\n");
            else
                SocketSend($"OP{kanal} 0\n");
        }


        public void set_volt(int kanal, double volt)
        {
            // Sends nothing when not connected. For example, kanal 2 and 12,5 produce "V2 12.5"
            // once the culture comma becomes a point.
            if (verbindung)
                SocketSend($"V{kanal} " + volt.ToString().Replace(',', '.') + "\n");
        }
        public void set_curr(int kanal, double strom)
        {
            // Limits the current to 2: for kanal 1, 1.5 sends "I1 1.5", while 3 sends "I1 2.00".
            if (verbindung && strom <= 2)
                SocketSend($"I{kanal} " + strom.ToString().Replace(',', '.') + "\n");
            if (verbindung && strom > 2)
                SocketSend($"I{kanal} 2.00\n");
        }

        /// <summary>
        /// Reads the measured voltage of kanal up to ten times, 100 ms apart. Returns true once it
        /// is within 0.5 V either side of volt, and false after about one second.
        /// </summary>
        public bool waitVolt_output(int kanal, double volt)
        {
            int counter = 0;

            while (counter < 10)
            {
                double temp = get_volt_mess(kanal);
                double ergebnis = temp - volt;
                if (ergebnis > -0.5 && ergebnis < 0.5)
                {
                    {
                        return true;
                    }
                }
                counter++;
                System.Threading.Thread.Sleep(100);
            }

            return false;
        }

        /// <summary>
        /// Sends the standard *RST reset command only when connected; unlike the reset_device
        /// methods, it returns nothing.
        /// </summary>
        public void reset()
        {
            if (verbindung)
                SocketSend($"*RST\n");
        }
    }
}
