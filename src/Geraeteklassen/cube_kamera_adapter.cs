/*
 * Three TCP clients for test equipment share one pattern: a verbindung flag gates every request,
 * and a send or receive failure clears it. valdalio_cube sends HTTP GET and POST requests to a
 * device's /index.sht page. It parses the returned HTML into four cached arrays of eight
 * input/output states and changes an output only when the cached state differs from the wanted
 * one. torrara_kamera sends short newline-terminated text commands and returns the first chunk of
 * each reply. pruef_adapter starts a worker thread on each connect. The worker polls a 16-bit pin
 * word about every 100 ms into a binary string and drives a servo with pwm_set when
 * entriegle_adapter raises the open flag. In all three, open_socket or connect must succeed before
 * any request does more than return "-0" or "null".
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;

using System.Threading;
using System.IO.Ports;


namespace Geraete.Geräteklassen
{
    /// <summary>
    /// Keeps one TCP socket to a device's web interface and a cache of 32 IO states: ports X0 to
    /// X3, eight pins each. Every accepted reply is parsed into that cache. set_output compares
    /// against it to decide whether a request is needed, and get_port_status reads from it.
    /// </summary>
    public class valdalio_cube
    {
       
        /// <summary>
        /// TCP port passed to BeginConnect in open_socket.
        /// </summary>
        private int port;
        //Lokale Variablen
        System.Threading.Thread do_refresh;
        /// <summary>
        /// Chooses in output_reset whether the reset goes to device_id 1 or device_id 2.
        /// </summary>
        private bool cube_modul_erw;    //0 = kein erw-Modul

        /// <summary>
        /// This class only writes this flag: true at the end of set_output and get_port_status, and
        /// false at the start of set_cube_free.
        /// </summary>
        public bool cube_aktualisieren;
        /// <summary>
        /// set_cube_free blocks, polling every 10 ms, for as long as this stays true. This class
        /// never assigns it.
        /// </summary>
        public bool cube_check_laeuft { get; set; }

        /// <summary>
        /// Milliseconds to sleep after each send and before the first Receive. A value of 0 starts
        /// reading at once.
        /// </summary>
        public int wait_recive_msg { get; set; }

        /// <summary>
        /// Counts X0/X1 replies that lacked the expected labels and so were not parsed. It is never
        /// reset here.
        /// </summary>
        public int error_x0_x1 { get; set; }
        public int error_x2_x3 { get; set; }

        /// <summary>
        /// Gate for every request method. It is set by open_socket and get_socket_state, and
        /// cleared by close_socket and by any exception while talking to the device.
        /// </summary>
        bool verbindung = false;
        string ip = "";
        Socket sock = null;

        //IO Status Array
        bool[] state_x0 = new bool[8];
        /// <summary>
        /// Like state_x0, each of the four arrays holds pins 0 to 7 of one port. An entry is true
        /// only when the parsed value text was exactly 01.
        /// </summary>
        bool[] state_x1 = new bool[8];
        bool[] state_x2 = new bool[8];
        bool[] state_x3 = new bool[8];

        /// <summary>
        /// Makes the first successful open_socket call output_reset, so every output starts
        /// switched off.
        /// </summary>
        private bool first_run = true;

        /// <summary>
        /// Only stores the settings. No connection is made until open_socket is called.
        /// </summary>
        public valdalio_cube(string ip, int port, bool cube_modul_erw, int wait_recive_msg)
        {
            this.port = port;       //init member variable using keywor this so it will not confuse local viable port
            this.ip = ip;
            this.cube_modul_erw = cube_modul_erw;
            this.wait_recive_msg = wait_recive_msg;
            // The thread is only constructed here. make_refresh runs only once Start is called on
            // it.
            do_refresh = new Thread(make_refresh);

            

        }

        /////////////////////////////////////////////////////////
        /*Verbindung* socket, close, check_socket*/
        public string open_socket()
        {
            try
            {
                // When already marked connected, success is reported without touching the socket.
                if (verbindung == false)
                {
                    sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    // BeginConnect plus WaitOne(1000) limits the connect attempt to one second.
                    // WaitOne returns false if the connect is still pending.
                    IAsyncResult ar = sock.BeginConnect(ip, port, null, null);
                    bool success = ar.AsyncWaitHandle.WaitOne(1000, true);

                    // Both a timeout and a completed but failed connect close the socket and
                    // throw. The catch below turns that into the error text with verbindung false.
                    if (!success || !sock.Connected)
                    {
                        sock.Close();
                        throw new ApplicationException("Failed to connect server.");
                    }

                    if (sock == null)
                    {
                        verbindung = false;
                        return "Verbindung fehlgeschlagen!";
                    }
                    else
                    {
                        // verbindung must be true before output_reset runs, because output_reset
                        // issues HTTP requests through set_output over this new socket.
                        verbindung = true;
                        // On the first success only, every output is driven off. output_reset also
                        // clears first_run itself.
                        if (first_run)
                            output_reset();
                        first_run = false;
                        return "Verbindung hergestellt";
                    }
                }
                else
                {
                    // No liveness check is made here; get_socket_state does that.
                    return "Verbindung hergestellt";
                }
            }
            catch
            {
                // Any exception ends here, so callers can tell the outcome only by the returned
                // text.
                verbindung = false;
                return "Fehler! Verbindung fehlgeschlagen!";
            }
        }
        /// <summary>
        /// The flag is cleared first. A failing Shutdown, for example on an already dropped peer,
        /// is ignored so that Close still runs.
        /// </summary>
        public void close_socket()
        {
            verbindung = false;
            try
            {
                sock.Shutdown(SocketShutdown.Both);
            }
            catch { }
            sock.Close();
        }
        public bool get_verbunden()
        {
            return verbindung;
        }
        /// <summary>
        /// Treats the link as lost only when the socket is not writable and has no unread bytes. In
        /// every other case it re-asserts verbindung as true.
        /// </summary>
        public bool get_socket_state()
        {
            if (verbindung == false)
            {
                return false;
            }
            else
            {
                // Socket.Poll takes microseconds, so this waits at most 1 ms for writability.
                bool socketReady = sock.Poll(1000, SelectMode.SelectWrite);   //get_vers kann bei der Cubedatei nicht funktionieren.
                bool isClosed = (sock.Available == 0);
                if (!socketReady && isClosed)
                {
                    verbindung = false;
                    return false;
                }
                else
                {
                    verbindung = true;
                    return true;
                }
            }
        }
        /////////////////////////////////////////////////////////
        /*Kommunikation* sende, empfange*/
        private string SocketSendReceive(string send)
        {
            // Wraps the send string as the body of an application/x-www-form-urlencoded POST to
            // /index.sht. It sends the request, collects the reply, and parses the IO states out
            // of it. set_output calls it to switch a channel.
            try
            {
                // When not connected, nothing is sent and "-0" is returned.
                if (verbindung == true)
                {

                    //http Schnittstelle des Cubes benutzen
                    // http antwort
                    //HTTP/1.1 200 OK
                    //Server: resol_vbus
                    //Content-Type: text/html
                    //Content-Length: xx
                    //Connection: close
                    //DATEN

                    //cube struktur HTTP - post
                    string httpheader = "POST /index.sht HTTP/1.1\r\n" +
                    "Host: " + ip + "\r\n" +
                    "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                    "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                    "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                    "Accept-Encoding: gzip, deflate\r\n" +
                    "Connection: keep-alive\r\n" +
                    "Referer: http://" + ip + "/index.sht\r\n" +
                    "Content-Type: application/x-www-form-urlencoded\r\n";

                    //http content
                    string body = send;

                    //strig to byte array
                    byte[] byteData = Encoding.ASCII.GetBytes(httpheader + "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);

                    byte[] buffer = new byte[4096];              //4096 buffer groß ist vom cube aber auch vorgeschrieben

                    //Senden
                    sock.Send(byteData, byteData.Length, SocketFlags.None);

                    //Empfangen
                    int bytes = 0;
                    string page = "";
                    // After 1000 ms without data, Receive throws. The catch below then closes the
                    // socket and returns "timeout".
                    sock.ReceiveTimeout = 1000;                  //Wichtig um timeout zu verhindern

                    // The reply is given wait_recive_msg milliseconds to arrive before the first
                    // read.
                    Thread.Sleep(wait_recive_msg);

                    //Paket mit define Länge erhalten
                    do
                    {
                        //count recived bytes
                        bytes = sock.Receive(buffer, buffer.Length, 0);

                        //add string recived
                        page = page + Encoding.ASCII.GetString(buffer, 0, bytes);

                        //Check if answer is complete
                        if (bytes != 0)
                        {    //exit while if complette packet is recived
                            // Reading stops as soon as a received chunk ends in a line feed, or
                            // when Receive returns 0 because the peer closed. For example, a chunk
                            // ending in "</html>\r\n" stops the loop, while a chunk ending in ">"
                            // leads to another Receive.
                            if (buffer[bytes - 1] == (byte)'\n')//check the last entry in the message
                            {
                                break;
                            }
                        }
                    } while (bytes > 0);

                    // Unlike the two GET methods, the POST reply is parsed without first checking
                    // it for IO labels.
                    port_status_auswerten(page);

                    return page;
                }
                else
                {
                    return "-0";
                }
            }
            catch
            {
                // A send error or receive timeout marks the link down and closes the socket. The
                // next set_output, or get_port_status with refresh, then reconnects through
                // open_socket.
                verbindung = false;
                close_socket();
                return "timeout";
            }
        }
        /////////////////////////////////////////////////////////
        /*Processing*/
        public void make_refresh()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                
                if (verbindung)
                {
                }
                
            }
        }
        /// <summary>
        /// Reads the page that holds ports X0 and X1. device_id 0, 1 and 2 select page 100, 101 and
        /// 102, always with sub=10. For any other device_id the request string stays empty.
        /// </summary>
        public string hole_portstatus_only_x0_x1(int device_id)
        {
            try
            {
                if (verbindung == true)
                {

                    string httpheader = "";

                    //get request auf cube (server:ip/index.sht?reqid=1&page=100&sub=10) teil nach ? = Datenparameter
                    if (device_id == 0)
                        httpheader = "GET /index.sht?reqid=1&page=100&sub=10 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=100&sub=10\r\n" +
                         "\r\n";
                    if (device_id == 1)
                        httpheader = "GET /index.sht?reqid=1&page=101&sub=10 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=101&sub=10\r\n" +
                         "\r\n";
                    if (device_id == 2)
                        httpheader = "GET /index.sht?reqid=1&page=102&sub=10 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=102&sub=10\r\n" +
                         "\r\n";

                    //strig to byte array
                    byte[] byteData = Encoding.ASCII.GetBytes(httpheader);

                    // Each Receive takes up to 18000 bytes. The loop below still gathers further
                    // chunks until a line feed ends one.
                    byte[] buffer = new byte[18000];

                    //Senden
                    sock.Send(byteData, byteData.Length, SocketFlags.None);

                    //Empfangen
                    int bytes = 0;
                    string page = "";
                    // Same one-second receive limit as in SocketSendReceive. A timeout leads to
                    // the catch, which closes the socket and returns "timeout".
                    sock.ReceiveTimeout = 1000;                  //Wichtig um timeout zu verhindern

                    Thread.Sleep(wait_recive_msg);

                    //Paket mit define Länge erhalten
                    do
                    {
                        //count recived bytes
                        bytes = sock.Receive(buffer, buffer.Length, 0);

                        //add string recived
                        page = page + Encoding.ASCII.GetString(buffer, 0, bytes);

                        //Check if answer is complete
                        if (bytes != 0)
                        {    //exit while if complette packet is recived
                            if (buffer[bytes - 1] == (byte)'\n')//check the last entry in the message
                            {
                                break;
                            }
                        }
                    } while (bytes > 0);

                    // The reply is parsed only if it contains an X0 or X1 pin label such as X0:03.
                    // Otherwise error_x0_x1 grows and the cache keeps its old values. The raw page
                    // is returned either way.
                    if (page.Contains("X0:0") || page.Contains("X1:0")) //HTTP Antwort ist in Ordnung wenn hier IO-Daten zu finden sind
                        port_status_auswerten(page);
                    else
                        error_x0_x1++;

                    return page;
                }
                else
                {
                    // Not connected: no request is sent and "-0" is returned.
                    return "-0";
                }
            }
            catch
            {
                // Any failure, including the receive timeout, closes the socket so the next user
                // call reconnects.
                verbindung = false;
                close_socket();
                return "timeout";
            }
        }

        /// <summary>
        /// Same request and receive sequence as hole_portstatus_only_x0_x1, but sub=11 selects the
        /// page with ports X2 and X3. The label check and error counter are the X2/X3 ones.
        /// </summary>
        public string hole_portstatus_only_x2_x3(int device_id)
        {
            try
            {
                if (verbindung == true)
                {

                    string httpheader = "";

                    //get request auf cube (server:ip/index.sht?reqid=1&page=100&sub=11) teil nach ? = Datenparameter
                    if (device_id == 0)
                        httpheader = "GET /index.sht?reqid=1&page=100&sub=11 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=100&sub=11\r\n" +
                         "\r\n";
                    if (device_id == 1)
                        httpheader = "GET /index.sht?reqid=1&page=101&sub=11 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=101&sub=11\r\n" +
                         "\r\n";
                    if (device_id == 2)
                        httpheader = "GET /index.sht?reqid=1&page=102&sub=11 HTTP/1.1\r\n" +
                         "Host: " + ip + "\r\n" +
                         "User-Agent: Mozilla/5.0 (X11; Linux x86_64; rv:13.0) Gecko/20100101 Firefox/13.0\r\n" +
                         "Accept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\n" +
                         "Accept-Language: de-de,de;q=0.8,en-us;q=0.5,en;q=0.3\r\n" +
                         "Accept-Encoding: gzip, deflate\r\n" +
                         "Connection: keep-alive\r\n" +
                         "Referer: http://" + ip + "/index.sht?reqid=1&page=102&sub=11\r\n" +
                         "\r\n";

                    //strig to byte array
                    byte[] byteData = Encoding.ASCII.GetBytes(httpheader);

                    // Same 18000-byte chunk size as the X0/X1 read.
                    byte[] buffer = new byte[18000];

                    //Senden
                    sock.Send(byteData, byteData.Length, SocketFlags.None);

                    //Empfangen
                    int bytes = 0;
                    string page = "";
                    sock.ReceiveTimeout = 1000;                  //Wichtig um timeout zu verhindern

                    Thread.Sleep(wait_recive_msg);

                    //Paket mit define Länge erhalten
                    do
                    {
                        //count recived bytes
                        bytes = sock.Receive(buffer, buffer.Length, 0);

                        //add string recived
                        page = page + Encoding.ASCII.GetString(buffer, 0, bytes);

                        //Check if answer is complete
                        if (bytes != 0)
                        {    //exit while if complette packet is recived
                            if (buffer[bytes - 1] == (byte)'\n')//check the last entry in the message
                            {
                                break;
                            }
                        }
                    } while (bytes > 0);

                    // A reply without an X2 or X3 label is counted in error_x2_x3 and leaves the
                    // cache untouched.
                    if (page.Contains("X3:0") || page.Contains("X2:0"))  //HTTP Antwort ist in Ordnung wenn hier IO-Daten zu finden sind
                        port_status_auswerten(page);
                    else
                        error_x2_x3++;

                    return page;
                }
                else
                {
                    return "-0";
                }
            }
            catch
            {
                verbindung = false;
                close_socket();
                return "timeout";
            }
        }
        /// <summary>
        /// Fills the four state arrays from one HTML page. Each port is searched independently
        /// inside its own try, so a page carrying only X0 and X1 leaves the X2 and X3 entries as
        /// they were. Within a port, a missing label makes IndexOf return -1 and Substring throw.
        /// That port's loop then stops, so pins already read keep their new values and later pins
        /// keep their old ones.
        /// </summary>
        private void port_status_auswerten(string http_antwort)
        {
            int start = http_antwort.IndexOf("input");
            int end = http_antwort.Length - start;
            string inhalt = http_antwort;

            //IO Status von x0 raus nehmen
            try
            {
                // Pin labels are the port name, ":0" and the pin digit, so pin 3 of X0 is searched
                // as "X0:03".
                for (int a = 0; a <= 7; a++)
                {
                    // text1 runs from the pin label up to the next "</tr>", which keeps the value
                    // search inside that pin's table row.
                    string text1 = inhalt.Substring(inhalt.IndexOf("X0:0" + a.ToString()), inhalt.IndexOf("</tr>", inhalt.IndexOf("X0:0" + a.ToString())) - inhalt.IndexOf("X0:0" + a.ToString()));
                    // Takes exactly ten characters from "value=", then strips the name and the
                    // quotes. For example, value="01" becomes 01 and gives true, while value="00"
                    // gives false.
                    string text2 = text1.Substring(text1.IndexOf("value="), 10);
                    text2 = text2.Replace("value=", "");
                    text2 = text2.Replace("\"", "");

                    // Only the exact text 01 counts as on. Any other value, including an empty
                    // one, stores false.
                    if (text2 == "01")
                    {
                        state_x0[a] = true;
                    }
                    else
                    {
                        state_x0[a] = false;
                    }
                }
            }
            catch
            {
                //error X0 not recived
            }

            //IO Status von x1 raus nehmen
            try
            {
                // Same extraction for port X1, labels X1:00 to X1:07.
                for (int a = 0; a <= 7; a++)
                {
                    string text1 = inhalt.Substring(inhalt.IndexOf("X1:0" + a.ToString()), inhalt.IndexOf("</tr>", inhalt.IndexOf("X1:0" + a.ToString())) - inhalt.IndexOf("X1:0" + a.ToString()));
                    string text2 = text1.Substring(text1.IndexOf("value="), 10);
                    text2 = text2.Replace("value=", "");
                    text2 = text2.Replace("\"", "");

                    if (text2 == "01")
                    {
                        state_x1[a] = true;
                    }
                    else
                    {
                        state_x1[a] = false;
                    }
                }
            }
            catch
            {
                //error X1 not recived
            }

            //IO Status von x2 raus nehmen
            try
            {
                // Same extraction for port X2, labels X2:00 to X2:07.
                for (int a = 0; a <= 7; a++)
                {
                    string text1 = inhalt.Substring(inhalt.IndexOf("X2:0" + a.ToString()), inhalt.IndexOf("</tr>", inhalt.IndexOf("X2:0" + a.ToString())) - inhalt.IndexOf("X2:0" + a.ToString()));
                    string text2 = text1.Substring(text1.IndexOf("value="), 10);
                    text2 = text2.Replace("value=", "");
                    text2 = text2.Replace("\"", "");

                    if (text2 == "01")
                    {
                        state_x2[a] = true;
                    }
                    else
                    {
                        state_x2[a] = false;
                    }
                }
            }
            catch
            {
                //error X2 not recived
            }

            //IO Status von x3 raus nehmen
            try
            {
                // Same extraction for port X3, labels X3:00 to X3:07.
                for (int a = 0; a <= 7; a++)
                {
                    string text1 = inhalt.Substring(inhalt.IndexOf("X3:0" + a.ToString()), inhalt.IndexOf("</tr>", inhalt.IndexOf("X3:0" + a.ToString())) - inhalt.IndexOf("X3:0" + a.ToString()));
                    string text2 = text1.Substring(text1.IndexOf("value="), 10);
                    text2 = text2.Replace("value=", "");
                    text2 = text2.Replace("\"", "");

                    if (text2 == "01")
                    {
                        state_x3[a] = true;
                    }
                    else
                    {
                        state_x3[a] = false;
                    }
                }
            }
            catch
            {
                //error X3 not recived
            }
        }

        /////////////////////////////////////////////////////////
        /*User-Funktion*/
        public void set_output(int X_port, int port_nr, bool state, int device_id)
        {
            // device_id 0, 1 and 2 map to page 100, 101 and 102. Any other id leaves the page
            // number empty in the request.
            string text_device_id = "";
            if (device_id == 0) text_device_id = "100";
            if (device_id == 1) text_device_id = "101";
            if (device_id == 2) text_device_id = "102";


            //Socket öffnen
            if (verbindung == false)
            {
                // A failed connect is not reported here. The following reads and posts then simply
                // return "-0".
                open_socket();
            }

            // Only ports X0 and X1 can be switched. For any other X_port, or a port_nr outside 0
            // to 7, no request is sent.
            if (X_port == 0)
            {
                // Reads the current X0/X1 states first. The POST carries no on or off value, so it
                // is sent only when the cached state differs from the wanted one. The request
                // therefore acts as a change of state, never as a repeat.
                hole_portstatus_only_x0_x1(device_id);
                if (port_nr == 0)
                {
                    // X0 pins 0 to 7 use Channel0000 to Channel0007.
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0000.x=12&Channel0000.y=11");
                }
                if (port_nr == 1)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0001.x=10&Channel0001.y=7");
                }
                if (port_nr == 2)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0002.x=10&Channel0002.y=7");
                }
                if (port_nr == 3)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0003.x=6&Channel0003.y=11");
                }
                if (port_nr == 4)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0004.x=10&Channel0004.y=7");
                }
                if (port_nr == 5)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0005.x=10&Channel0005.y=7");
                }
                if (port_nr == 6)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0006.x=10&Channel0006.y=7");
                }
                if (port_nr == 7)
                {
                    if (state_x0[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0007.x=10&Channel0007.y=7");
                }
            }
            // X1 pins are numbered after X0's, so port_nr 3 on X1 posts Channel0011.
            if (X_port == 1)
            {
                // Refreshes the X0/X1 cache before comparing, exactly as for port 0.
                hole_portstatus_only_x0_x1(device_id);
                if (port_nr == 0)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0008.x=12&Channel0008.y=11");
                }
                if (port_nr == 1)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0009.x=10&Channel0009.y=7");
                }
                if (port_nr == 2)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0010.x=10&Channel0010.y=7");
                }
                if (port_nr == 3)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0011.x=6&Channel0011.y=11");
                }
                if (port_nr == 4)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0012.x=10&Channel0012.y=7");
                }
                if (port_nr == 5)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0013.x=10&Channel0013.y=7");
                }
                if (port_nr == 6)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0014.x=10&Channel0014.y=7");
                }
                if (port_nr == 7)
                {
                    if (state_x1[port_nr] != state)
                        SocketSendReceive("reqid=1&page=" + text_device_id + "&sub=10&type=6&Channel0015.x=10&Channel0015.y=7");
                }
            }
            cube_aktualisieren = true;
        }
        /// <summary>
        /// With refresh false, the cached value is returned without network traffic. With refresh
        /// true, all 32 states are first cleared and then re-read. A port_nr outside 0 to 7 throws
        /// IndexOutOfRangeException, and an X_port outside 0 to 3 returns false.
        /// </summary>
        public bool get_port_status(int X_port, int port_nr, bool refresh, int device)
        {
            //Status Array löschen
            if (refresh == true)
            {
                // Clearing first means any pin that cannot be parsed, or a failed request, reads
                // as false rather than as a stale value.
                for (int a = 0; a <= 7; a++)
                {
                    state_x0[a] = false;
                    state_x1[a] = false;
                    state_x2[a] = false;
                    state_x3[a] = false;
                }
            }

            //Status neu abholen
            if (refresh == true && verbindung) //muss verbindung vor dem Aufrufen geprüft werden!!!            
            {
                hole_portstatus_only_x0_x1(device);
                // Ports X2 and X3 are fetched only for device ids other than 0. For device 0 they
                // therefore stay false after a refresh.
                if (device != 0)
                    hole_portstatus_only_x2_x3(device);
            }
            else if (refresh == true && verbindung == false)
            {
                // If this reconnect fails, both reads return "-0" and every pin reads false.
                open_socket();
                hole_portstatus_only_x0_x1(device);
                if (device != 0)
                    hole_portstatus_only_x2_x3(device);
            }
            cube_aktualisieren = true;
            //Status abfragen
            if (X_port == 0)
                return state_x0[port_nr];
            else if (X_port == 1)
                return state_x1[port_nr];
            else if (X_port == 2)
                return state_x2[port_nr];
            else if (X_port == 3)
                return state_x3[port_nr];
            else
                return false;
        }
        /// <summary>
        /// set all Outputs of The CUBE False
        /// </summary>
        public void output_reset()
        {
            // Must be cleared before the first set_output. That set_output may call open_socket,
            // which would otherwise call output_reset again from inside itself.
            first_run = false;
            //set all outputs to the cubes false
            if (cube_modul_erw == false)
            {
                // Without the extension module, device_id 1 (page 101) is reset: X1 first, then
                // X0. Each call re-reads the state page and posts only for pins that are currently
                // on.
                set_output(1, 0, false, 1);
                set_output(1, 1, false, 1);
                set_output(1, 2, false, 1);
                set_output(1, 3, false, 1);
                set_output(1, 4, false, 1);
                set_output(1, 6, false, 1);
                set_output(1, 7, false, 1);
                set_output(1, 5, false, 1);

                set_output(0, 0, false, 1);
                set_output(0, 1, false, 1);
                set_output(0, 2, false, 1);
                set_output(0, 3, false, 1);
                set_output(0, 4, false, 1);
                set_output(0, 6, false, 1);
                set_output(0, 7, false, 1);
                set_output(0, 5, false, 1);
                

            }
            // With the extension module, the same sixteen set_output calls go to device_id 2 (page
            // 102).
            if (cube_modul_erw == true)
            {
                set_output(1, 0, false, 2);
                set_output(1, 1, false, 2);
                set_output(1, 2, false, 2);
                set_output(1, 3, false, 2);
                set_output(1, 4, false, 2);
                set_output(1, 6, false, 2);
                set_output(1, 7, false, 2);
                set_output(1, 5, false, 2);

                set_output(0, 0, false, 2);
                set_output(0, 1, false, 2);
                set_output(0, 2, false, 2);
                set_output(0, 3, false, 2);
                set_output(0, 4, false, 2);
                set_output(0, 6, false, 2);
                set_output(0, 7, false, 2);
                set_output(0, 5, false, 2);
            }
        }
        /// <summary>
        /// funktion wartet bis cube frei gegeben ist
        /// </summary>
        /// <returns></returns>
        public bool set_cube_free()
        {
            //stop cube scan
            cube_aktualisieren = false;
            // No time limit: this loops every 10 ms until cube_check_laeuft is false. The result
            // is always true once it returns.
            while (cube_check_laeuft == true)
            {   //wait until cube reported he is done
                System.Threading.Thread.Sleep(10);
            }
            // A fixed extra 50 ms pause after the flag drops.
            System.Threading.Thread.Sleep(50);
            return true;
        }
    }



    /// <summary>
    /// Sends short text commands over its own TCP socket and returns the first chunk of each reply.
    /// Commands go out only while verbindung is true, and send or receive failures surface as
    /// exceptions.
    /// </summary>
    public class torrara_kamera
    {
        private int port;
        bool verbindung = false;
        string ip = "";
        Socket sock = null;


        /// <summary>
        /// Only stores address and port. connect opens the socket.
        /// </summary>
        public torrara_kamera(string ip, int port)
        {
            this.port = port;       //init member variable using keywor this so it will not confuse local viable port
            this.ip = ip;

        }

        /// <summary>
        /// Unlike valdalio_cube.open_socket, this throws on failure instead of returning error
        /// text, and every inner exception is replaced by a generic one. Each call creates a new
        /// socket even when already connected.
        /// </summary>
        public string connect()
        {
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult ar = sock.BeginConnect(ip, port, null, null);
                // Waits at most one second for the connect to finish.
                bool success = ar.AsyncWaitHandle.WaitOne(1000, true);
                bool con = sock.Connected;
                if (!success && !con)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }
                // Also catches the case where the wait finished but the connect itself did not
                // succeed.
                if (!con)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }

                if (sock == null)
                {
                    verbindung = false;
                    throw new Exception("Verbindung fehlgeschlagen!");
                }
                else
                {
                    // Disables Nagle buffering so each short command leaves immediately instead of
                    // waiting to be combined.
                    sock.NoDelay = true;
                    verbindung = true;
                    return "Verbindung hergestellt";
                }


            }
            catch
            {
                verbindung = false;
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
        }

        /// <summary>
        /// Shutdown and Close run before the flag is cleared.
        /// </summary>
        public void disconnect()
        {
            sock.Shutdown(SocketShutdown.Both);
            //close the socket
            sock.Close();
            verbindung = false;
        }



        /////////////////////////////////////////////////////////
        /*Kommunikation* sende, empfange*/
        private bool SocketSend(string send)
        {
            // Returns false without sending when disconnected. A send error throws, and a
            // successful send is followed by a 5 ms pause.
            try
            {
                if (verbindung == true)
                {
                    //strig to byte array
                    byte[] byteData = Encoding.ASCII.GetBytes(send);
                    //send bytes
                    sock.Send(byteData, byteData.Length, SocketFlags.None);
                }
                else
                {
                    return false;
                }
            }
            catch //timeout
            {
                throw new Exception("Fehler bei der Kommunikation mit Prüf-Adapter");
            }
            Thread.Sleep(5);
            return true;
        }
        /// <summary>
        /// Each command gets exactly one Receive of up to 4096 bytes, so only what has arrived
        /// within 400 ms is returned. Send and receive failures clear verbindung and throw, but
        /// leave the socket open.
        /// </summary>
        private string SocketSendReceive(string send)
        {
            if (verbindung == true)
            {
                //strig to byte array
                byte[] byteData = Encoding.ASCII.GetBytes(send);
                //Empfangs Buffer
                byte[] buffer = new byte[4096];

                //Senden
                try
                {
                    sock.Send(byteData, byteData.Length, SocketFlags.None);
                }
                catch
                {
                    verbindung = false;
                    throw new Exception("Fehler bei der Kommunikation mit Prüf-Adapter");
                }
                //Empfangen
                int bytes = 0;
                string page = "";
                // After 400 ms without data, Receive throws. The catch below converts that into a
                // "timeout" exception.
                sock.ReceiveTimeout = 400;//Wichtig um timeout zu verhindern
                try
                {
                    bytes = sock.Receive(buffer, buffer.Length, 0);
                }
                catch
                {
                    verbindung = false;
                    throw new Exception("timeout");
                }
                // The reply text is returned unchanged, including any trailing line feed.
                page = page + Encoding.ASCII.GetString(buffer, 0, bytes);
                return page;
            }
            else
            {
                // Not connected: nothing is sent and "-0" is returned.
                return "-0";
            }

        }


        /////////////////////////////////////////////////////////
        public bool get_socket_state()
        {
            // Checks liveness with a real round trip: a version request whose timeout returns
            // false. By then SocketSendReceive has already cleared verbindung.
            if (verbindung == false)
            {
                return false;
            }
            else
            {
                string temp;
                try { temp = get_vers(); }
                catch { return false; } // keine Antwort auf die Versionsabfrage (timeout)
                // 1 ms writability poll, combined with the unread-byte count as in valdalio_cube.
                bool socketReady = sock.Poll(1000, SelectMode.SelectWrite);
                bool isClosed = (sock.Available == 0);
                if (temp == "null" || temp == "timeout")
                    return false;
                else if (!socketReady && isClosed)
                {
                    verbindung = false;
                    return false;
                }
                else
                {
                    verbindung = true;
                    return true;
                }
            }
        }


        /////////////////////////////////////////////////////////
        /*KAMERA*FUNKTIONEN*/
        /// <summary>
        /// request controller version
        /// </summary>
        /// <returns></returns>
        public string get_vers()
        {
            // Returns "null" without sending anything when not connected.
            if (verbindung)
                return SocketSendReceive("*IDN*\n");
            else
                return "null";
                
        }
        /// <summary>
        /// komplettes Reset des Controllers
        /// </summary>
        /// <returns></returns>
        public bool led_reset_device()
        {
            // STOP then CLR are sent in that order. Both replies are ignored, so the result is
            // true unless a communication exception propagates.
            string er = "";
            er = SocketSendReceive("*STOP*\n");
            er = SocketSendReceive("*CLR*\n");
            return true;
        }
        /// <summary>
        /// start die Messung bzw die aufnahme
        /// </summary>
        /// <returns></returns>
        public bool led_start()
        {
            // The reply to START is ignored. Failures show up only as exceptions.
            string er = "";
            er = SocketSendReceive("*START*\n");
            
            return true;
        }
        /// <summary>
        /// stoppt die Aufnahme
        /// </summary>
        /// <returns></returns>
        public bool led_stop()
        {
            // Same as the STOP step in led_reset_device.
            string er = "";
            er = SocketSendReceive("*STOP*\n");
            return true;
        }
        /// <summary>
        /// fragt die aktuell verwendeten (angeschlossenen LEDs ab
        /// </summary>
        /// <param name="anz"></param>
        /// <returns></returns>
        public bool check_LED_anzahl(ref int anz)
        {
            // anz is zeroed first so a failed parse leaves 0. Convert.ToInt32 allows surrounding
            // whitespace, so a reply like "12\n" gives 12. When disconnected, the "-0" placeholder
            // parses as 0 and the method still returns true.
            anz = 0;

            string er = "";
            er = SocketSendReceive("*ANZ*\n");

            try
            {
                anz = Convert.ToInt32(er);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// stellt auf den Kamera Controller eine globalen Zähler
        /// auf den Wert Tag
        /// mit diesem zähler kann nachher dann später nachgefragt
        /// werden with welchen Zustand die LEDs im jeweiligen Tag waren!
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public bool led_set_tag(int tag)
        {
            // The tag number is sent as decimal text after "*SET_TAG: ". The reply is ignored.
            string er = "";
            er = SocketSendReceive("*SET_TAG: " + tag.ToString() + "\n");
            return true;
        }
        /// <summary>
        /// frage den Zustand der LEDs ab
        /// daten ist ein array in dieser Variable werden die Werte für den aktuellen
        /// aufnahme Tag gespeichert
        /// farbe ist aus 'G' = Gut | 'S' = Schlecht | 'V' = Voralarm
        /// wert ist die aufsummierte Helligkeit der einzelnen LEDs
        /// </summary>
        /// <param name="kanal"></param>
        /// <param name="daten"></param>
        /// <param name="farbe"></param>
        /// <returns></returns>
        public bool check_LED(int kanal, ref string[] daten, ref string farbe)
        {
            // The whole reply is split on ';' into daten, and farbe takes the field at index
            // kanal. For example, the reply "G;S;V" with kanal 1 gives farbe "S". With too few
            // fields the index throws and false is returned, but daten has already been replaced.
            string er = "";
            er = SocketSendReceive("*LED_ignor? " + kanal.ToString() + "\n");

            try
            {
                daten = (er.Split(';'));
                farbe = daten[kanal];
                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// fragt die Helligkeit der Einzelne LESd anhand des im Controller
        /// gespeicherten Tag Werten werden die Daten genutzt tag kann von 0-32 gehen
        /// tag 0 alle Daten Tag 32 neuste Wert Tag 15 Wert genau auf der hälfte!
        /// Achtung RICHTG ist nur wenn aufgenommen wird!
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="farb_kanal"></param>
        /// <param name="wert"></param>
        /// <param name="farbe"></param>
        /// <returns></returns>
        public bool check_LED_tag(int tag, int farb_kanal, ref double wert, ref string farbe)
        {
            // The reply is split on ';' and field farb_kanal becomes farbe. For example, "G;V"
            // with farb_kanal 0 gives "G". An index past the last field returns false.
            string er = "";
            er = SocketSendReceive("*TAG? " + tag.ToString() + "\n");
            try
            {
                string[] teleg = er.Split(';');
                farbe = teleg[farb_kanal];

                return true;
            }
            catch
            {
                return false;
            }
        }





    }



    ///////////////////////////////////////////////////////////////////////////////
    //                            P-ADAPTER
    public class pruef_adapter
    {
        /// <summary>
        /// TCP port used by connect.
        /// </summary>
        private int port;
        /// <summary>
        /// A .NET Thread object cannot be started twice, so connect builds a fresh worker for each
        /// connection.
        /// </summary>
        System.Threading.Thread thr_worker;

        /// <summary>
        /// The worker loop runs while this is true. disconnect clears it, and so does any failed
        /// send or receive, which also ends the loop.
        /// </summary>
        bool verbindung = false;
        string ip = "";
        Socket sock = null;

        /// <summary>
        /// Filled once per connection by the worker's first request. get_vers only returns this
        /// stored text.
        /// </summary>
        string version = "";
        /// <summary>
        /// Handshake between entriegle_adapter, which sets it, and the worker, which clears it
        /// after driving the servo back to the closed position.
        /// </summary>
        bool open = false;


        /// <summary>
        /// Values sent with pwm_set while the adapter is being opened.
        /// </summary>
        servo_pos servo_oeffen;
        /// <summary>
        /// Values sent with pwm_set to return the servo.
        /// </summary>
        servo_pos servo_geschlossen;

        /// <summary>
        /// Last pin word as 16 binary digits, most significant bit first, written by the worker and
        /// read by the getters. For example, the reply "OK 1234" gives 1234, which becomes
        /// "10011010010" and pads to "0000010011010010".
        /// </summary>
        string inouts;

        /// <summary>
        /// Sets default servo values and creates a worker thread, which is not started. connect
        /// replaces it with a running one.
        /// </summary>
        public pruef_adapter(string ip, int port)
        {
            this.port = port;       //init member variable using keywor this so it will not confuse local viable port
            this.ip = ip;

            servo_oeffen = new servo_pos();
            servo_oeffen.servo_pos_open_compare = 850000;
            servo_oeffen.servo_pos_open_top = 1000000;

            servo_geschlossen = new servo_pos();
            servo_geschlossen.servo_pos_open_compare = 870000;
            servo_geschlossen.servo_pos_open_top = 1000000;

            thr_worker = new System.Threading.Thread(worker);
            
        }
        /// <summary>
        /// Stores references to the given objects. Later changes to their properties therefore
        /// affect the next pwm_set the worker sends.
        /// </summary>
        public void set_servo_pos(servo_pos servo_oeffen, servo_pos servo_geschlossen)
        {
            this.servo_geschlossen = servo_geschlossen;
            this.servo_oeffen = servo_oeffen;
        }
        /// <summary>
        /// Same connect sequence as torrara_kamera. In addition, on success a new worker starts
        /// polling the adapter.
        /// </summary>
        public string connect()
        {
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult ar = sock.BeginConnect(ip, port, null, null);
                // Waits at most one second for the TCP connect.
                bool success = ar.AsyncWaitHandle.WaitOne(1000, true);
                bool con = sock.Connected;
                if (!success && !con)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }
                // A finished wait without an established connection is also treated as failure.
                if (!con)
                {
                    sock.Close();
                    throw new ApplicationException("Failed to connect server.");
                }

                if (sock == null)
                {
                    verbindung = false;
                    throw new Exception("Verbindung fehlgeschlagen!");
                }
                else
                {
                    // Disables Nagle buffering so the short pins_get and pwm_set lines are sent at
                    // once.
                    sock.NoDelay = true;
                    verbindung = true;
                    thr_worker = new System.Threading.Thread(worker); // je Verbindung ein neuer Worker
                    thr_worker.Start();
                    return "Verbindung hergestellt";
                }


            }
            catch
            {
                verbindung = false;
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
        }
        public void disconnect()
        {
            // Closing the socket makes the worker's pending or next Receive fail. That failure
            // clears verbindung and lets the worker leave its loop.
            sock.Shutdown(SocketShutdown.Both);
            //close the socket
            sock.Close();
            verbindung = false;
            thr_worker.Join(); // Worker der alten Verbindung endet, bevor neu verbunden wird
        }
       

        
        /////////////////////////////////////////////////////////
        /*Kommunikation*/
        private bool SocketSend(string send)
        {
            // Same behaviour as torrara_kamera.SocketSend: false when disconnected, an exception
            // on error, and 5 ms pause after sending.
            try
            {
                if (verbindung == true)
                {
                    //strig to byte array
                    byte[] byteData = Encoding.ASCII.GetBytes(send);
                    //send bytes
                    sock.Send(byteData, byteData.Length, SocketFlags.None);
                }
                else
                {
                    return false;
                }
            }
            catch //timeout
            {
                throw new Exception("Fehler bei der Kommunikation mit Prüf-Adapter");
            }
            Thread.Sleep(5);
            return true;
        }
        /// <summary>
        /// One send and a single Receive of up to 4096 bytes within 400 ms. The worker uses this
        /// for every pins_get, so a single timeout clears verbindung and stops the polling loop.
        /// </summary>
        private string SocketSendReceive(string send)
        {
            if (verbindung == true)
            {
                //strig to byte array
                byte[] byteData = Encoding.ASCII.GetBytes(send);
                //Empfangs Buffer
                byte[] buffer = new byte[4096];

                //Senden
                try
                {
                    sock.Send(byteData, byteData.Length, SocketFlags.None);
                }
                catch
                {
                    verbindung = false;
                    throw new Exception("Fehler bei der Kommunikation mit Prüf-Adapter");
                }
                //Empfangen
                int bytes = 0;
                string page = "";
                // After 400 ms without data, Receive throws, and the catch below clears
                // verbindung.
                sock.ReceiveTimeout = 400;//Wichtig um timeout zu verhindern
                try
                {
                    bytes = sock.Receive(buffer, buffer.Length, 0);
                }
                catch
                {
                    verbindung = false;
                    throw new Exception("timeout");
                }
                page = page + Encoding.ASCII.GetString(buffer, 0, bytes);
                return page;
            }
            else
            {
                return "-0";
            }

        }

        /// <summary>
        /// ob die verbindung (noch) besteht!
        /// </summary>
        /// <returns></returns>
        public bool get_socket_state()
        {
            // Unlike the camera version, get_vers here returns the stored version text without
            // traffic. "timeout" means the version request at connect time failed, and "null"
            // means not connected.
            if (verbindung == false)
            {
                return false;
            }
            else
            {
                string temp = get_vers();
                // 1 ms writability poll, combined with the unread-byte count.
                bool socketReady = sock.Poll(1000, SelectMode.SelectWrite);
                bool isClosed = (sock.Available == 0);
                if (temp == "null" || temp == "timeout")
                    return false;
                else if (!socketReady && isClosed)
                {
                    verbindung = false;
                    return false;
                }
                else
                {
                    verbindung = true;
                    return true;
                }
            }
        }

        /// <summary>
        /// Liest die OBERE Codierung aus wenn die Leitungen von der DUT angeschlossen wurden 
        /// WERT 0 deutet an das wohl kein DUT angeschlossen ist!
        /// </summary>
        /// <returns></returns>
        public int get_codierung_oben()
        {
            // Characters 10 to 15 of inouts are bits 5 down to 0 of the pin word. For
            // "0000010011010010" that is "010010", which is 18, the same as 1234 AND 63. Returns
            // -1 before the worker has read any pins.
            if (inouts != null && inouts.Length > 0)
            {
                string text1 = inouts;
                // Substring(10, 6) relies on inouts being exactly 16 characters, which PadLeft in
                // the worker ensures for values below 65536.
                string text2 = text1.Substring(10, 6);
                int lesen = Convert.ToInt32(text2, 2);
                return lesen;
            }
            else
                return -1;
        }
        /// <summary>
        /// Liest die UNTERE Codierung aus wenn die Leitungen von der DUT angeschlossen wurden 
        /// WERT 0 deutet an das wohl kein DUT angeschlossen ist!
        /// </summary>
        /// <returns></returns>
        public int get_codierung_unten()
        {
            // Characters 4 to 9 are bits 11 down to 6. For "0000010011010010" that is "010011",
            // which is 19, the same as 1234 shifted right by 6 and masked with 63. Returns -1
            // before any pins were read.
            if (inouts != null && inouts.Length > 0)
            {
                string text1 = inouts;
                string text2 = text1.Substring(4, 6);
                int lesen = Convert.ToInt32(text2, 2);
                return lesen;
            }
            else
                return -1;
        }
        /// <summary>
        /// get Codierung
        /// </summary>
        /// <returns></returns>
        public int get_adapter_state()
        {
            // Index 1 of inouts is bit 14 and index 3 is bit 12. Bit 14 is checked first, so if
            // both are set the result is 1. The result is 0 when neither is set and -1 when no pin
            // word has been read. For 1234, both characters are '0', giving 0.
            if (inouts != null && inouts.Length>0)
            {
                string text3 = inouts;

                //DUT Abfragen ob es eingesetzt ist
                //in_outs4 invertiert != 0 DUT Codierung unten eingesteckt
                string textout4 = text3.Substring(1,1);
                //in_outs8 invertiert != 0 DUT Codierung oben einegesteckt
                string textout8 = text3.Substring(3, 1);

                if(textout4 == "1")
                    return 1;
                if(textout8 == "1")
                    return 2;
                
                return 0;
                
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Starte den Vorgang damit sich der Adapter öffnet
        /// Das Ergebnis kann nur mit get_codierung_oben und get_codierung_unten
        /// nachgefragt werden!
        /// </summary>
        public bool entriegle_adapter()
        {
            // Raises the open flag for the worker and waits up to ten rounds of 100 ms for it to
            // be cleared. On false the flag stays set, so the worker keeps handling the request.
            int cnt = 10;
            open = true;
            while(open == true && cnt > 0)
            {
                Thread.Sleep(100);
                cnt--;
                // The counter reaches 0 after the tenth sleep, so the wait never exceeds about one
                // second.
                if (cnt <= 0)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs on its own thread for one connection. It reads the version once, then polls the
        /// pins and serves open requests until verbindung turns false. inouts and open are shared
        /// with the caller's thread without locking.
        /// </summary>
        private void worker()
        {
            try { version = SocketSendReceive("*IDN?\n"); }
            catch { version = "timeout"; } // Adapter antwortet nicht: SocketSendReceive hat die Verbindung schon beendet
            string antwort2 = "";
            // Each round takes at least 100 ms, plus the pins_get round trip, plus another 100 ms
            // when an open request is pending.
            while (verbindung == true)
            {
                try
                {
                    //request inputs via telegram pins_get
                    int input1 = Convert.ToInt32(SocketSendReceive("pins_get\n").Replace("OK ", "").Replace("\n", ""));
                    //Convert integer to bit representation
                    inouts = Convert.ToString(input1, 2);
                    // Padding to 16 digits keeps the getters' fixed indices on the same bits. A
                    // value of 65536 or more, or a negative one, gives a longer string, and the
                    // indices then point at other bits.
                    inouts = inouts.PadLeft(16, '0');

                    // Drives the servo to the open position and waits 100 ms. Then, unless
                    // get_adapter_state reports 2, it sends the closed position and clears open.
                    // While the state stays 2, the open position is resent every round.
                    if (open == true)
                    {
                        // With the default values the line sent is "pwm_set 850000 1000000"
                        // followed by a line feed.
                        antwort2 = SocketSendReceive("pwm_set " + servo_oeffen.servo_pos_open_compare.ToString() + " " + servo_oeffen.servo_pos_open_top.ToString() + '\n');
                        Thread.Sleep(100);
                        // The decision uses the pin word read at the start of this round, since
                        // inouts is not refreshed between the two pwm_set requests.
                        if (get_adapter_state() != 2)
                        {
                            antwort2 = SocketSendReceive("pwm_set " + servo_geschlossen.servo_pos_open_compare.ToString() + " " + servo_geschlossen.servo_pos_open_top.ToString() + '\n');
                            open = false;
                        }
                    }

                    // Pause between polls so the adapter is asked about ten times per second at
                    // most.
                    Thread.Sleep(100);
                }
                catch
                {
                    //input timeout not needet if failed try again
                }

            }
        }

        /// <summary>
        /// die bei der verbindung vom adapter abgefragte Versions- und Typinfo
        /// wur hier gelagert!
        /// </summary>
        /// <returns></returns>
        public string get_vers()
        {
            // Gives the stored version only while connected. Otherwise it returns "null".
            if (verbindung == true)
                return version;
            else
                return "null";
        }

        /// <summary>
        /// Holds the two numbers of one pwm_set command. servo_pos_open_compare is sent first and
        /// servo_pos_open_top second.
        /// </summary>
        public class servo_pos
        {
            public int servo_pos_open_compare { get; set; }
            public int servo_pos_open_top { get; set; }
            public servo_pos()
            {

            }

        }


    }

}
