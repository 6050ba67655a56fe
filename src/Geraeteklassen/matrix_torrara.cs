/*
 * Operates a TORRARA switching matrix over a TCP socket on port 9500 with newline-terminated text
 * commands. connect opens a new socket and immediately clears all crosspoints, so it reports OK
 * only when the device acknowledges that reset with "Ok". Setting and clearing crosspoints send a
 * command and then read the acknowledgement through check_ok, while crosspoint_get and get_idn
 * read the reply themselves. All of them share the single socket in sock, and a null sock means
 * not connected. get_socket_state checks the identification text, not the socket state.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Geraete.Geräteklassen
{
    public class matrix_torrara
    {
        public enum Error
        {
            OK,
            SOCKET,
            INVALID_IP,
            CONNECT_FAILED,
            INVALID_DEVICE,
            BUFFER_SIZE,
            INVALID_ANSWER,
            COMM_FAILED,
            MATRIX,
            INVALID_ARGUMENT,
            INVALID_NODE,
            CONNECTION_ACTIVE,
            NOT_CONNECTED,
            Verbindung_hergestellt
        }

        IPAddress ip;
        const int port = 9500;
        const string str_idn = "*idn?\n";
        /// <summary>
        /// Expected start of the identification reply. verify compares only this many leading
        /// characters, so any text after them is accepted.
        /// </summary>
        const string str_matrix = "TORRARA Matrix";
        const string str_reset = "matrix:node reset\n";

        Socket sock;

        public matrix_torrara (string ip_v4)
        {
            sock = null;
            ip = IPAddress.Parse (ip_v4);
        }

        ~matrix_torrara()
        {
            if (sock != null)
                sock.Close();
        }

        private byte[] StringToByteArray (string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        private string ByteArrayToString (byte[] arr)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetString(arr);
        }

        public Error connect ()
        {
            if (sock != null) // falls Socket schon geöffnet wurde vorher diesen schließen um neue parameter nutzen zu können(IP)
            { 
                disconnect();
            }

            IPEndPoint endPoint;

            try
            {
                endPoint = new IPEndPoint(ip, port);
                sock = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            catch
            {
                return Error.SOCKET;
            }

            try
            {
                sock.Connect(endPoint);
            }
            catch
            {
                disconnect(); // Socket schließen, damit spätere Aufrufe nicht verbunden annehmen
                return Error.CONNECT_FAILED;
            }
            // A device that does not answer the reset with "Ok" still leaves the socket open, so
            // the caller gets an error while sock stays non-null.
            return crosspoint_clear(); // stsllt sicher dass im Start setzung alle evrbindungen getrennt sind
        }

        public Error connect (string ip_v4 )
        {
            try
            {
                IPAddress ip_new = IPAddress.Parse (ip_v4);
                // The address is replaced only after it parses, so an invalid string returns
                // INVALID_IP and keeps the previous address.
                ip = ip_new;
            }
            catch
            {
                return Error.INVALID_IP;
            }

            return connect();
        }

        public void disconnect()
        {
            if (sock != null)
            {
                try
                {
                    sock.Close();
                }
                catch { }

                sock = null;
            }
        }

        private Error verify()
        {
            string idn = null;
            Error err;

            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            if ((err = get_idn(ref idn)) != Error.OK) // nicht wird gesendet falls Netzwerksocket nicht geöffnet 
                return err;

            try
            {
                // Compares the first 14 characters of idn with str_matrix; a shorter reply differs
                // and gives INVALID_DEVICE.
                if (String.Compare(idn, 0, str_matrix, 0, str_matrix.Length) != 0)
                    return Error.INVALID_DEVICE;
            }
            catch
            {
                return Error.INVALID_DEVICE;
            }

            return Error.OK;
        }

        public bool get_socket_state() // returned true falls Socket ins Netzwerk vorhanden ist
        {
            // A failed check leaves sock as it is, so the next call queries the same socket again.
            if (verify() == Error.OK)
                return true;
            return false;

        }

        public Error get_idn (ref string idn) // lese IDN aus
        {
            byte[] buf = new byte[128];

            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            try
            {
                sock.Send(StringToByteArray(str_idn));
                // The whole reply of one Receive, up to 128 bytes, is kept including its
                // terminator. verify's prefix comparison is not affected by the terminator.
                int count = sock.Receive(buf);
                byte[] buf2;
                buf2 = new byte[count];
                Array.Copy(buf, buf2, count);
                buf = buf2;
                idn = ByteArrayToString (buf);
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            return Error.OK;
        }

        Error get_answer (ref string answer) // empfängt Antwort zu einem Befehl
        {
            byte[] buf = new byte[128];

            if (sock == null) // falls Netwerksocket nicht geöffnet
                return Error.NOT_CONNECTED;

            try
            {
                int count = sock.Receive(buf);
                byte[] buf2;
                // The last received byte is dropped as the terminator, so "Ok\n" becomes "Ok". A
                // zero-byte Receive gives an array size of -1, which throws and returns
                // COMM_FAILED.
                buf2 = new byte[count - 1];
                Array.Copy(buf, buf2, count - 1);
                buf = buf2;
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            try
            {
                answer = ByteArrayToString(buf);
            }
            catch
            {
                return Error.INVALID_ANSWER;
            }

            return Error.OK;
        }

        Error check_ok()
        {
            Error err;
            string answer = null;

            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            if ((err = get_answer (ref answer)) != Error.OK)
                return err;
            try
            {
                // Only the exact text "Ok" counts as success, compared case-sensitively.
                if (String.Compare(answer, "Ok") != 0)
                    return Error.INVALID_ANSWER;
            }
            catch
            {
                return Error.INVALID_ANSWER;
            }

            return Error.OK;
        }

        public Error crosspoint_clear() // löst alle Crosspoints
        {
            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            try
            {
                sock.Send(StringToByteArray(str_reset));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            return check_ok();
        }

        public Error crosspoint_get (int x, int y, ref bool status) // gibt status einzelnen Matrixcrosspoints
        {
            string buf;
            string answer = null;

            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            // Negative coordinates are rejected before anything is sent; no upper limit is checked
            // here.
            if (x < 0 || y < 0)
                return Error.INVALID_ARGUMENT;

            // For x = 3 and y = 5 the query is "matrix:node? (3|5)\n". Once the terminator is
            // dropped, the reply must be exactly "0" or "1"; otherwise status stays unchanged.
            buf = "matrix:node? (" + x.ToString() + "|" + y.ToString() + ")\n"; // frage Status des Crosspoints ab

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            Error err;
            if ((err = get_answer(ref answer)) != Error.OK)
                return err;

            if(answer.Length != 1)
                return Error.INVALID_ANSWER;
            switch(answer[0])
            {
                case '0':
                    status = false;
                    break;
                case '1':
                    status = true;
                    break;
                default:
                    return Error.INVALID_ANSWER;
            }

            return Error.OK;
        }

        public Error crosspoint_set (int x, int y, bool status) // stellt vor das entsprechende Crosspoint verbunden wird
            // es werden nicht verbundne Crosspoints Freigegeben
        {
            string buf;

            if (sock == null) // falls Netzwerkssocket nicht geöffnet
                return Error.NOT_CONNECTED;

            if (x < 0 || y < 0)
                return Error.INVALID_ARGUMENT;

            buf = "matrix:node ";
            if (status)
                buf += "1";
            else
                buf += "0";

            // For x = 3, y = 5 and status true the command is "matrix:node 1 (3|5)\n"; success is
            // reported only after the device answers "Ok".
            buf += " (" + x.ToString() + "|" + y.ToString() + ")\n";

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            return check_ok();
        }

    }
}
