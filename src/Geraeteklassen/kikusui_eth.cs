/*
 * Controls an electronic load over a raw TCP socket on port 5025, using newline-terminated text
 * commands and ASCII replies. connect opens the socket held in sock, and every other method uses
 * that one socket. Setters send a command without reading a reply; queries send a command and read
 * one reply through get_answer. Failures after construction are mostly returned as Error values.
 * The set_*_value methods switch the output off, change function and value, then switch it back
 * on. A null sock means not connected, and the failing paths of connect and get_socket_state set
 * it back to null.
 */
using System;
using Kikusui.KikusuiPlz.Interop;
using System.Net;
using System.Net.Sockets;
using System.Globalization;



namespace Geraete.Geräteklassen
{
    public class last_kikusui_lxi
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
            NOT_CONNECTED
        }

        IPAddress ip;
        const int port = 5025;
        const string str_idn = "*IDN?\n";

        Socket sock;

        public last_kikusui_lxi (string ip_v4)
        {
            sock = null;
            // IPAddress.Parse throws for text that is not an address, so a bad address fails here,
            // while connect(string) reports the same case as INVALID_IP.
            ip = IPAddress.Parse (ip_v4);
        }

        /// <summary>
        /// The finalizer closes a socket left open only when the object is collected, so the
        /// connection stays open until then unless disconnect is called.
        /// </summary>
        ~last_kikusui_lxi()
        {
            if (sock != null)
                sock.Close();
        }

        byte[] StringToByteArray (string str)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetBytes(str);
        }

        string ByteArrayToString (byte[] arr)
        {
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            return encoding.GetString(arr);
        }

        public Error connect()
        {
            IPEndPoint endPoint;

            // A second connect while a socket exists is refused with CONNECTION_ACTIVE. disconnect
            // must run first to reconnect, even to a new address.
            if (sock != null)
                return Error.CONNECTION_ACTIVE;

            try
            {
                endPoint = new IPEndPoint(ip, port);
                sock = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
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
                disconnect(); // Socket schließen, damit ein späteres connect neu verbindet
                return Error.CONNECT_FAILED;
            }

            return Error.OK;
        }

        public Error connect (string ip_v4)
        {
            try
            {
                // The new address is stored before connect runs, so it is kept even when connect
                // then returns CONNECTION_ACTIVE or CONNECT_FAILED.
                ip = IPAddress.Parse (ip_v4);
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

                // Every other method reads a null sock as not connected, and the empty catch makes
                // sure it is set to null even if Close throws.
                sock = null;
            }
        }

        public Error get_idn (ref string idn)
        {
            // One Receive of up to 128 bytes is taken as the whole reply. Unlike get_answer, all
            // received bytes are kept, so the terminating character stays in idn.
            byte[] buf = new byte[128];

            if (sock == null)
                return Error.NOT_CONNECTED;

            try
            {
                sock.Send(StringToByteArray(str_idn));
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


       public bool get_socket_state() // returned true wenn Netzteil verbunden ist
        {
            if (sock == null)
            {
                return false;
            }
            // Poll waits up to 1000 microseconds for writability, and Available is sampled before
            // the IDN exchange, so the reply read by get_idn does not affect either value.
            bool isConnectedPole = sock.Poll(1000, SelectMode.SelectWrite); // poll sockt einmal
            bool bufferEmpty = (sock.Available == 0);
            string temp = "";
            // sende idn
            if(get_idn(ref temp) != Error.OK) // verbindung unterbrochen
            {
                // A failed IDN exchange closes and drops the socket, so the caller must connect
                // again.
                disconnect();
                return false;
            }
            // The socket is also dropped when, at the poll, it was neither writable nor holding
            // unread data, even if the IDN exchange succeeded.
            if (!isConnectedPole & bufferEmpty) // verbindung unterbrochen
            {
                disconnect();
                return false;
            }
            return true;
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
                // The last received byte is dropped as the terminator, so "1.5\n" becomes "1.5". A
                // Receive that returns 0 bytes gives an array size of -1, which throws and is
                // reported as COMM_FAILED.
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
                // The answer must equal "Ok" exactly once the terminator is dropped; any other
                // text, including a different letter case, gives INVALID_ANSWER.
                if (String.Compare(answer, "Ok") != 0)
                    return Error.INVALID_ANSWER;
            }
            catch
            {
                return Error.INVALID_ANSWER;
            }

            return Error.OK;
        }

        public Error get_strom(ref double value)
        {
            string buf;
            string answer = null;
            buf = "MEAS:CURR?\n";
            try // befehl an Netzteil senden
            {
                // When connect has not succeeded, sock is null and the resulting
                // NullReferenceException is caught here, so the query returns COMM_FAILED rather
                // than NOT_CONNECTED.
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }
            Error err;
            if ((err = get_answer(ref answer)) != Error.OK) // antwort erhalten
                return err;
            // A single-character answer is rejected before parsing. Longer text is parsed with the
            // invariant culture, so "0.125" gives 0.125 whatever the system culture is.
            if (answer.Length == 1) // ungültige Antwort
                return Error.INVALID_ANSWER;
            try { value = double.Parse(answer, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return Error.INVALID_ANSWER; } // z. B. Fehlermeldung statt Zahl
            return Error.OK;
        }

        public Error get_spannung(ref double value) // misst Spannung 
        {
            string buf;
            string answer = null;
            buf = "MEAS:VOLT?\n";
            try // befehl an Netzteil senden
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }
            Error err;
            if ((err = get_answer(ref answer)) != Error.OK) // antwort erhalten
                return err;
            if (answer.Length == 1) // ungültige Antwort
                return Error.INVALID_ANSWER;
            try { value = double.Parse(answer, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return Error.INVALID_ANSWER; } // z. B. Fehlermeldung statt Zahl
            return Error.OK;
        }

        public Error get_power(ref double value) // misst power
        {
            string buf;
            string answer = null;
            buf = "MEAS:POW?\n";
            try // befehl an Netzteil senden
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }
            Error err;
            if ((err = get_answer(ref answer)) != Error.OK) // antwort erhalten
                return err;
            if (answer.Length == 1) // ungültige Antwort
                return Error.INVALID_ANSWER;
            try { value = double.Parse(answer, System.Globalization.CultureInfo.InvariantCulture); }
            catch { return Error.INVALID_ANSWER; } // z. B. Fehlermeldung statt Zahl
            return Error.OK;
        }

        public Error get_Output(ref bool state) // frage an ob Ausgang aktiv
        {
            string buf;
            string answer = null;
            buf = "OUTP?\n";
            try // befehl an Netzteil senden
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
            // The reply must be exactly one character, '0' for off and '1' for on; for anything
            // else state is left unchanged.
            if (answer.Length != 1)
                return Error.INVALID_ANSWER;
            switch (answer[0])
            {
                case '0':
                    state = false;
                    break;
                case '1':
                    state = true;
                    break;
                default:
                    return Error.INVALID_ANSWER;
            }

            return Error.OK;
        }

        public Error set_Output (bool state) // setze Ausganngsleistung
        {
            string buf;

            if (state)
                buf = "OUTP 1\n";
            else
                buf = "OUTP 0\n";

            try
            {
                // Only the command is sent and no acknowledgement is read, so a rejected command
                // is not detected here.
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            return Error.OK;
        }

        Error set_Funktion (string mode) //setze Messfunktion
        {
            string buf;

            // mode is inserted as given; for example "CC" produces "FUNC CC\n".
            buf = "FUNC " + mode + "\n";

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            return Error.OK;
        }

        public Error set_Widerstand_value(double wert) // setze gewünschten Wiederstand
        {
            string buf;
            Error err;

            // Each step returns at once on failure, so an error after this point leaves the output
            // switched off.
            if ((err = set_Output(false)) != Error.OK) // ausschalten, bevor Wert geändert bird
                return err;

            if ((err = set_Funktion("CR")) != Error.OK) // funktionsmodus ändern
                return err;

            buf = "FUNC:CVOP 0\n";

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            // berechne leitwert
            double wert_out = 1 / wert;
            // Wert setzen
            buf = "COND " + wert_out + "\n";
            // The conductance is the reciprocal of the requested resistance, for example 0.02 for
            // 50 ohms. It is formatted in the current culture with commas replaced by dots, and
            // very small values appear in exponent form, such as 1E-05 for 100000 ohms.
            buf = buf.Replace(',', '.');
            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            // The range is sent after the value and is always the medium range.
            buf = "COND:RANG MED\n";

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            // The output is switched on again only when all earlier sends succeeded.
            if ((err = set_Output(true)) != Error.OK) // Netzteil Wieder aktivieren
                return err;

            return Error.OK;
        }

        public Error set_strom_value (double wert) // setze stromwert
        {
            string buf;
            Error err;
            if ((err = set_Output (false)) != Error.OK) // ausschalten, bevor Wert geändert bird
                return err;

            if ((err = set_Funktion ("CC")) != Error.OK) // funktionsmodus ändern
                return err;

            // The current is sent unchanged; for example 1.5 becomes "CURR 1.5\n" after the comma
            // replacement.
            double wert_out = wert;

            buf = "CURR " + wert_out + "\n";
            buf = buf.Replace(',', '.');
            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            buf = "CURR:RANG MED\n";

            try
            {
                sock.Send(StringToByteArray(buf));
            }
            catch
            {
                return Error.COMM_FAILED;
            }

            if ((err = set_Output(true)) != Error.OK) // Netzteil Wieder aktivieren
                return err;

            return Error.OK;
        }
    }
}
