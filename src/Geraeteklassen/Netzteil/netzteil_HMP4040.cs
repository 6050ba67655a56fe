/*
 * Controls a multi-channel power supply over a raw TCP socket with ASCII commands ended by a
 * newline. The instrument keeps one selected channel, so every per-channel method first calls
 * set_kanal and then sends a command that acts on the selected channel. That selection is state
 * that carries over between consecutive calls. open_socket sets the verbindung flag that gates
 * every send, then switches channels 1 and 2 off. Replies come from a single read and are parsed
 * after the decimal point is swapped for a comma.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Geraete.Geräteklassen
{
    public class netzteil_hmp4040

    {
        private int port;
        /// <summary>
        /// Set by open_socket and cleared on close or failure; while it is false, SocketSend and
        /// SocketSendReceive leave the socket untouched.
        /// </summary>
        private bool verbindung = false;
        private string ip = "";
        private Socket sock = null;

        public netzteil_hmp4040(string ip, int port)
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
                // while it is false. A send failure here also lands in the catch and fails the
                // connect.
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
        /// Returns false without sending when not connected and pauses 5 ms after each write; send
        /// errors are rethrown with only their message.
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
            catch (Exception e)
            {
                throw new Exception(e.Message);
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
        /// The whole check runs inside a try, so a failing version query yields false. A socket
        /// that is neither writable within 1000 microseconds nor holding unread bytes also clears
        /// verbindung.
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
            // *IDN? is the standard identification query; the reply text is returned unparsed.
            if (verbindung) return SocketSendReceive("*IDN? \n"); else return "null";
        }

        public string reset_device()
        {
            // Returns SocketSend's result as "True" or "False", or "null" when not connected.
            if (verbindung) return SocketSend("*RST\n").ToString(); else return "null";
        }

        public void set_kanal(int kanal)
        {
            // For example, kanal 2 sends "INSTrument:SELect OUTput2", and that selection stays
            // until the next call.
            SocketSend("INSTrument:SELect OUTput" + kanal.ToString() + "\n");
        }

        public void set_output(int kanal, bool output_state)
        {
            set_kanal(kanal);

            if (output_state)
                SocketSend("OUTP ON\n");
            else
                SocketSend("OUTP OFF\n");
        }

        public double get_volt(int kanal)
        {
            set_kanal(kanal);
            return System.Convert.ToDouble(SocketSendReceive("VOLT?\n").Replace("\n", "").Replace('.', ','));
        }

        public double get_curr(int kanal)
        {
            set_kanal(kanal);
            return System.Convert.ToDouble(SocketSendReceive("CURR?\n").Replace("\n", "").Replace('.', ','));
        }

        public double get_volt_mess(int kanal)
        {
            set_kanal(kanal);

            string temp2 = SocketSendReceive($"MEAS:VOLT?\n");

            // Drops the last character and any "V", so "5.012\n" becomes "5,012" and parses as
            // 5.012. Readings between -0.01 and 0 are then reported as 0.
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
            set_kanal(kanal);

            string temp = SocketSendReceive($"MEAS:CURR?\n").Replace('.', ',');
            double strom = System.Convert.ToDouble(temp);
            if (strom < 0 && strom > -0.01)
            {
                return 0;
            }
            else return strom;
        }



        public void set_volt(int kanal, double volt)
        {
            set_kanal(kanal);
            // Sends nothing when not connected, since set_kanal and this line both depend on the
            // flag. A culture comma becomes a point, so 12,5 goes out as "VOLT 12.5".
            if (verbindung)
                SocketSend("VOLT " + volt.ToString().Replace(',', '.') + "\n");
        }


        public void set_curr(int kanal, double strom)
        {
            set_kanal(kanal);
            // Limits the current to 5: 3.2 sends "CURR 3.2", while 7.5 sends "CURR 5.00".
            if (verbindung && strom <= 5)
                SocketSend("CURR " + strom.ToString().Replace(',', '.') + "\n");
            if (verbindung && strom > 5)
                SocketSend("CURR 5.00\n");
        }

        /// <summary>
        /// Reads the measured voltage of kanal up to ten times, 100 ms apart. Returns true as soon
        /// as it is within 0.5 V either side of volt, and false after about one second.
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
    }
}
