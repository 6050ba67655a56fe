/*
 * Controls a single-output power supply over a raw TCP socket using ASCII text commands ended by a
 * newline. open_socket must succeed first, because it sets the verbindung flag that every send
 * checks. Setters go through SocketSend, which only writes. Queries go through SocketSendReceive,
 * which writes and then reads one reply. Numeric replies are parsed after the decimal point is
 * swapped for a comma, and the wait methods poll readings until they lie within 0.5 V of a target.
 */
using System;
using System.Net.Sockets;
using System.Text;


namespace Geraete.Geräteklassen
{
    public class netzteil_agilent

    {
        private int port;
        /// <summary>
        /// Set by open_socket and cleared on close or failure; while it is false, no command
        /// reaches the socket.
        /// </summary>
        private bool verbindung = false;
        private string ip = "";
        private Socket sock = null;

        public netzteil_agilent(string ip, int port)
        {
            this.port = port;
            this.ip = ip;
        }

        /// <summary>
        /// Waits at most 1000 ms for the connect. Every failure ends in the catch, which clears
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

                // Disables Nagle buffering so each short command leaves at once.
                sock.NoDelay = true;
                verbindung = true;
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
        /// Returns false without sending when not connected; the 5 ms pause after a write spaces
        /// out consecutive commands.
        /// </summary>
        private bool SocketSend(string send)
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
        /// Reads once into a 4096-byte buffer, so the reply is whatever arrived in that single
        /// read, terminator included. If no reply comes within 400 ms, an exception with the
        /// message "timeout" is thrown. When not connected it returns "-0" without using the
        /// socket.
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
        /// Returns false when not connected or when the version query throws. If the socket is then
        /// neither writable within 1000 microseconds nor holding unread bytes, the link is treated
        /// as lost and verbindung is cleared.
        /// </summary>
        public bool get_socket_state()
        {

            if (!verbindung)
            {
                return false;
            }

            string s;
            try { s = get_vers(); }
            catch { return false; } // keine Antwort auf die Versionsabfrage (timeout)
            bool socketReady = sock.Poll(1000, SelectMode.SelectWrite);
            bool isClosed = (sock.Available == 0);
            if ((s == "null") || s == "timeout")
            {
                return false;

            }
            else if (!socketReady & isClosed)
            {
                verbindung = false;
                return false;
            }
            else { verbindung = true; return true; }


        }

        public bool get_output_sate()
        {
            // Only the exact reply "1\n" counts as on.
            string t = SocketSendReceive("OUTP?\n");
            if (t != "1\n")
                return false;
            else return true;

        }

        public double get_volt()
        {
            // With a comma-decimal culture, "12.5\n" becomes "12,5\n" and parses to 12.5;
            // double.Parse accepts the trailing newline as white space.
            return double.Parse(SocketSendReceive("VOLT?\n").Replace('.', ','));
        }

        public double get_curr()
        {
            return double.Parse(SocketSendReceive("CURR?\n").Replace('.', ','));
        }

        public double get_volt_mess()
        {
            string temp2 = SocketSendReceive($"MEAS:VOLT?\n");

            // Drops the last character, the line terminator, so "0.003\n" becomes "0,003".
            string temp = (temp2.Substring(0, temp2.Length - 1)).Replace(".", ",");
            double volt = double.Parse(temp);
            // Readings between -0.01 and 0 are reported as 0: -0.004 returns 0, while -0.02 is
            // returned unchanged.
            if (volt < 0 && volt > -0.01)
            {
                return 0;
            }
            else return volt;
        }

        public double get_curr_mess()
        {

            string temp = SocketSendReceive($"MEAS:CURR?\n").Replace('.', ',');
            double strom = System.Convert.ToDouble(temp);
            if (strom < 0 && strom > -0.01)
            {
                return 0;
            }
            else return strom;
        }

        public void set_output(bool output_state)
        {
            if (output_state)
                SocketSend("OUTP ON\n");
            else
                SocketSend("OUTP OFF\n");
        }


        /// <summary>
        /// Does nothing when not connected. The value is formatted with the current culture and any
        /// comma is turned back into a point, so 12,5 is sent as "VOLT 12.5".
        /// </summary>
        public void set_volt(double volt)
        {

            if (verbindung)
                SocketSend("VOLT " + volt.ToString().Replace(',', '.') + "\n");
        }

        public bool set_volt_wait(double volt)
        {
            set_volt(volt);
            return waitVolt_output(volt);

        }


        public void set_curr(double curr)
        {

            if (verbindung)
                SocketSend("CURR " + curr.ToString().Replace(',', '.') + "\n");
        }



        public string get_vers()
        {
            if (verbindung) return SocketSendReceive("SYSTEM:VERSION? \n"); else return "null";
        }



        /// <summary>
        /// Checks the programmed setpoint, not the output, up to ten times with no delay between
        /// queries; a difference of exactly 0.5 V fails.
        /// </summary>
        public bool waitVolt(double volt)
        {

            int counter = 0;
            while (counter < 10)
            {
                double temp = get_volt();

                if (temp - volt > -0.5 && temp - volt < 0.5)
                {
                    {
                        return true;
                    }
                }
                counter++;
            }

            return false;
        }



        /// <summary>
        /// Takes up to ten measured readings 100 ms apart, so it gives up after about one second
        /// plus query time. For example, a target of 12.0 and a reading of 11.6 give -0.4, which is
        /// inside the window, so it returns true.
        /// </summary>
        public bool waitVolt_output(double volt)
        {


            int counter = 0;
            while (counter < 10)
            {
                double temp = get_volt_mess();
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


        public string reset_device()
        {
            // Returns SocketSend's result as "True" or "False", or "null" when not connected.
            if (verbindung) return SocketSend("*RST\n").ToString(); else return "null";
        }





    }
}
