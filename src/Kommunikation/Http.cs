/*
 * Sends one HTTP/1.x GET or POST over a new TCP connection and reads the whole response into
 * memory. An HttpRequest resolves the host and builds the request bytes when it is constructed.
 * Request then connects, sends those bytes and wraps the socket in a Receiver that is passed to
 * RequestResult. The Header base constructor reads the status line and header fields through that
 * Receiver. RequestResult then reads the body by Content-Length, by chunked transfer, or until the
 * server closes. A single Timeout object is used for connecting and for every receive, so the time
 * left for reading shrinks as each step uses time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Common.Extensions;

namespace Common
{
    /// <summary>
    /// <para>Eine kleine API für http-Anfragen. Unterstützt wird dabei http Version 1.0 (ohne "KeepAlive") sowie
    /// auch die Version 1.1, jedoch keine persistenten Verbindungen.</para>
    /// <para>Eine Get Anfrage wird mit dem Code<code>Common.Http.HttpRequest.Get reqg = new Common.Http.HttpRequest.Get(url);</code>
    /// erstellt und die Anfrage mit der Zeitüberschreitung <c>timeout</c> verschickt mit: 
    /// <code>Common.Http.RequestResult erg = reqg.Request(timeout);</code>
    /// </para>
    /// </summary>
    public static class Http
    {
        /// <summary>
        /// Buffers socket bytes so that lines and fixed-size blocks can be taken off the front.
        /// Bytes received beyond the current request stay in buffer for the next call. This matters
        /// because a single Receive can return the status line, the headers and part of the body
        /// together.
        /// </summary>
        internal class Receiver
        {
            /// <summary>
            /// Set when a Receive returns 0 bytes, which means the peer closed the connection; it
            /// is never reset.
            /// </summary>
            public bool remoteClosed { get; private set; } = false;
            Socket sock;
            Timeout timeout;
            List<byte> buffer = new List<byte>();
            readonly static byte[] crnl = { 0x0D, 0x0A };
            byte[] rcvbuffer = new byte[4096];

            public Receiver(Socket sock, Timeout timeout)
            {
                this.sock = sock;
                this.timeout = timeout;
            }
            /// <summary>
            /// Returns the next line including its trailing CR LF, decoded as ASCII; callers trim
            /// it. Example: with 'ab\r\nX' buffered, it returns 'ab\r\n' and leaves 'X' in the
            /// buffer.
            /// </summary>
            public string ReceiveUntilCRNL()
            {
                int pos;
                while ((pos = FindBytes(buffer, crnl)) < 0) // CRNL Fundstelle suchen.
                {
                    // Keine CRNL mehr im Buffer.
                    if (!Rcv())
                    {
                        throw new HttpException("Timeout beim Warten auf Daten in \"ReceiveUntilCRNL\".");
                    }
                }
                byte[] data = CutData(pos + crnl.Length);
                string str = Encoding.ASCII.GetString(data);
                return str;
            }
            /// <summary>
            /// Reads until Rcv returns false. That happens both on close and on timeout, so
            /// remoteClosed tells which one it was. The returned array holds everything buffered,
            /// including bytes received before this call.
            /// </summary>
            public byte[] ReceiveUntilConnectionClosed()
            {
                while (Rcv()) { };
                if (remoteClosed)
                {
                    return buffer.ToArray();
                }
                else
                {
                    throw new HttpException("Timeout beim Warten auf Daten in \"ReceiveUntilConnectionClosed\".");
                }
            }
            /// <summary>
            /// Waits until at least size bytes are buffered, then removes exactly size of them and
            /// leaves any extra bytes. A size of 0 returns an empty array without reading.
            /// </summary>
            public byte[] ReceiveUntilSize(int size)
            {
                while (buffer.Count < size)
                {
                    if (Rcv() == false)
                    {
                        throw new HttpException("Timeout beim Warten auf Daten in \"ReceiveUntilSize\".");
                    }
                }
                return CutData(size);
            }
            /// <summary>
            /// Callers only pass a length that is already buffered, so the copy never runs past the
            /// end of the list.
            /// </summary>
            private byte[] CutData(int length)
            {
                byte[] ret = new byte[length];
                IListCopy(ret, buffer, ret.Length);
                buffer.RemoveRange(0, ret.Length);
                return ret;
            }
            private static void IListCopy<T>(IList<T> dest, IList<T> src, int len)
            {
                for (int i = 0; i < len; i++)
                {
                    dest[i] = src[i];
                }
            }
            /// <summary>
            /// Waits until the socket is readable within the time left on the shared Timeout, then
            /// does one Receive of up to 4096 bytes. Returns true only when bytes were added to the
            /// buffer. Returns false on timeout, and also on peer close, in which case remoteClosed
            /// is set.
            /// </summary>
            private bool Rcv()
            {
                List<Socket> reads = new List<Socket>(1);
                reads.Add(sock);
                // Socket.Select takes microseconds, hence the factor 1000 on milliseconds; 2.5 s
                // left gives 2,500,000. Once the deadline has passed the wait is 1000
                // microseconds. Larger values are capped at int.MaxValue, about 35.8 minutes.
                double msec = timeout.Restzeit.TotalMilliseconds * 1000.0;
                if (msec < 0.0)
                {
                    msec = 1000.0;
                }
                if (msec > int.MaxValue)
                {
                    msec = int.MaxValue;
                }
                Socket.Select(reads, null, null, (int)msec);
                // Select removes the socket from reads if it is not readable, so a count of 1
                // means data or a close is waiting.
                if (reads.Count == 1)
                {
                    int rcvd = sock.Receive(rcvbuffer);
                    if (rcvd < 0)
                    {
                        throw new HttpException("Fehler bei Socket.Receive.");
                    }
                    else if (rcvd == 0)
                    {
                        remoteClosed = true;
                    }
                    else
                    {
                        byte[] data = new byte[rcvd];
                        Array.Copy(rcvbuffer, data, data.Length);
                        buffer.AddRange(data);
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Simple search that returns the index of the first occurrence of pattern in data, or
            /// -1. A match that would run past the end counts as not found, so a CR as the last
            /// buffered byte makes ReceiveUntilCRNL wait for more data.
            /// </summary>
            private static int FindBytes(IList<byte> data, IList<byte> pattern)
            {
                for (int i = 0; i < data.Count; i++)
                {
                    int j;
                    for (j = 0; j < pattern.Count; j++)
                    {
                        if (i + j >= data.Count || data[i + j] != pattern[j])
                        {
                            // For the two-byte CRNL pattern j is at most 1 here, so the skip is 0
                            // and every start position is still tried.
                            i += Math.Max(j - 1, 0); // nächster Versuch ab der abweichenden Stelle (i++ der Schleife)
                            break;
                        }
                    }
                    if (j >= pattern.Count)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Constructing a Header consumes the status line, the header fields and the blank line
        /// from the Receiver, and leaves the body there.
        /// </summary>
        public abstract class Header
        {
            protected List<Entry> entries = new List<Entry>();
            public class Entry
            {
                public string name;
                readonly static char[] headerFieldSeparators = { ',', ';' };
                List<string> _values = new List<string>();
                public Entry(string name)
                {
                    this.name = name;
                }
                /// <summary>
                /// Splits at the first colon, so a line with no colon, or one that starts with a
                /// colon, throws. The rest is split on both commas and semicolons: 'Content-Type:
                /// text/html; charset=utf-8' gives the values 'text/html' and 'charset=utf-8'.
                /// Empty parts become empty values.
                /// </summary>
                public static Entry Parse(string line)
                {
                    int endName = line.IndexOf(':');
                    if (endName < 1)
                    {
                        throw new HeaderException("Ungültiger Eintrag im Http Header.");
                    }
                    string name = line.Substring(0, endName);
                    var e = new Entry(name);
                    string values = line.Substring(endName + 1);
                    string[] split = values.Split(headerFieldSeparators);
                    foreach (var item in split)
                    {
                        e.AddValue(item.Trim(charsTrimChunked));
                    }
                    return e;
                }
                public void AddValue(string value)
                {
                    _values.Add(value);
                }
                public void AddValues(string[] values)
                {
                    _values.AddRange(values);
                }
                public string[] GetValues()
                {
                    return _values.ToArray();
                }
                /// <summary>
                /// Joins the values again with '; ', so the example above prints back unchanged,
                /// but values that were separated by commas come back separated by semicolons.
                /// </summary>
                public override string ToString()
                {
                    string ret = name + ":";
                    for (int i = 0; i < _values.Count; i++)
                    {
                        if (i > 0) ret += ";";
                        ret += " " + _values[i];
                    }
                    return ret;
                }
            }
            internal Header(Receiver r)
            {
                /*
                 * Get Request Success Response: (200)
                 * <status-line>CRLF
                 * (<general-header> or <response-header> or <entity-header>)CRLF
                 * CRLF
                 * <entity-body>      (muss bei GET auf 200 nicht vorhanden sein)
                 */
                string line = r.ReceiveUntilCRNL();
                // The status line needs at least two space-separated parts, must start with
                // HTTP/1. in any letter case, and must carry status 200. Any other code, redirects
                // included, throws before the headers are read.
                string[] args = line.Split(' ');
                if (args.Length < 2)
                {
                    throw new HeaderException("Ungültige Blockzahl in der ersten Zeile der Http Antwort.");
                }
                if (!args[0].StartsWith("HTTP/1.", StringComparison.OrdinalIgnoreCase))
                {
                    throw new HeaderException("Ungültiger Headerstart in der Http Antwort.");
                }
                if (!int.TryParse(args[1], out int statusCode))
                {
                    throw new HeaderException("Ungültige Zeichen in Http Statuscode.");
                }
                if (statusCode != 200)
                {
                    throw new HeaderException("Ungültiger Http Statuscode \"" + statusCode.ToString() + "\" empfangen. Erwartet wurde \"200\".");
                }
                // Lines are read until one is empty after trimming. A repeated field name,
                // compared without regard to case, is merged into the first entry, so its values
                // pile up in the order they arrived.
                while ((line = r.ReceiveUntilCRNL().Trim(charsTrimChunked)).Length > 0)
                {
                    var e = Entry.Parse(line);
                    Entry existing = GetEntry(e.name);
                    if (existing == null)
                    {
                        entries.Add(e);
                    }
                    else
                    {
                        existing.AddValues(e.GetValues());
                    }
                }
            }
            internal Entry GetEntry(string name)
            {
                foreach (var item in entries)
                {
                    if (item.name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return item;
                    }
                }
                return null;
            }
            /// <summary>
            /// Returns null when the field is absent and throws when it has more than one value. A
            /// single value is converted with the TypeDescriptor converter for T, so a value that
            /// does not parse throws from the converter.
            /// </summary>
            internal T? GetEntryValue<T>(string name) where T:unmanaged
            {
                Entry e = GetEntry(name);
                if (e == null)
                {
                    return null;
                }
                string[] values = e.GetValues();
                if (values.Length != 1)
                {
                    throw new HeaderException($"Mehrere Einträge für Eintrag \"{e.name}\". Es wurde nur einer erwartet.");
                }
                TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                return (T)tc.ConvertFromString(values[0]);
            }
            /// <summary>
            /// Nested and private, so code outside Header can only catch it as Exception.
            /// </summary>
            class HeaderException : Exception
            {
                public HeaderException(string msg) : base(msg) { }
            }
        }
        /// <summary>
        /// Private, so callers of Request see it only as Exception.
        /// </summary>
        private class HttpException : Exception
        {
            public HttpException(string text) : base(text) { }
            public HttpException(string text, Exception inner) : base(text, inner) { }
        }
        /// <summary>
        /// The base constructor has already read the headers when this constructor reads the body,
        /// so Content-Length and Transfer-Encoding can be found with GetEntry.
        /// </summary>
        public class RequestResult : Header
        {
            readonly byte[] body;
            public string BodyAsUTF8 => Encoding.UTF8.GetString(body);
            public string BodyAsASCII => Encoding.ASCII.GetString(body);
            /// <summary>
            /// Reads the body as ASCII Base64 text and decodes it to UTF-8; a body that is not
            /// valid Base64 throws FormatException.
            /// </summary>
            public string BodyAsUTF8FromBase64 => Encoding.UTF8.GetString(Convert.FromBase64String(BodyAsASCII));
            public byte[] Body => body.CloneArray();
            internal RequestResult(Receiver r) : base(r)
            {
                Entry e;
                // Content-Length wins over chunked encoding. A value of zero or less gives an
                // empty body without reading anything.
                if ((e = GetEntry(headerEntryContentLength)) != null)
                {
                    string[] values = e.GetValues();
                    if (values.Length != 1 || !int.TryParse(values[0], out int contentLength))
                    {
                        throw new HttpException("Ungültiger Wert in \"Content-Length\".");
                    }
                    if (contentLength <= 0)
                    {
                        body = new byte[] { };
                    }
                    else
                    {
                        body = r.ReceiveUntilSize(contentLength);
                    }
                }
                else if ((e = GetEntry(headerEntryTransferEncoding)) != null &&
                    e.GetValues().ArrayContains("chunked"))
                {
                    var b = new List<byte>();
                    // D.h. nächstes Feld in der jeweiligen Zeiele enthält die Länge in ASCII-HEX
                    // Chunklänge bis hierhin ohne CRNL: Chunks including Length field, but not trailing CRNL
                    for (; ; )
                    {
                        // Size lines are read as hex. Anything else, such as a chunk extension
                        // after a semicolon, fails TryParse and throws. An empty line ends the
                        // loop.
                        string sSize = r.ReceiveUntilCRNL().Trim(charsTrimChunked);
                        if (sSize.Length <= 0)
                        {
                            break;
                        }
                        else if (!int.TryParse(sSize, System.Globalization.NumberStyles.HexNumber, null, out int chunkSize))
                        {
                            throw new HttpException("Ungültige Chunklänge bei Http Transfer erhalten.");
                        }
                        else
                        {
                            // Each chunk is followed by CR LF, so size+2 bytes are read and the
                            // last two are dropped. Example: for '5\r\nhello\r\n0\r\n\r\n' it
                            // reads 'hello\r\n' and keeps 'hello'; the 0 chunk then reads only the
                            // final CR LF and ends the loop.
                            byte[] data = r.ReceiveUntilSize(chunkSize + 2);
                            Array.Resize(ref data, data.Length - 2);
                            b.AddRange(data);
                            if (chunkSize <= 0)
                            {
                                break;
                            }
                        }
                    }
                    body = b.ToArray();
                }
                else
                {
                    // With neither a length nor chunked encoding, the body ends when the server
                    // closes. A timeout before that throws rather than returning partial data.
                    body = r.ReceiveUntilConnectionClosed();
                }
            }
        }
        /// <summary>
        /// The endpoint, path and request bytes are fixed when the object is built, so one instance
        /// can be sent again and again, each time over a new connection.
        /// </summary>
        public abstract class HttpRequest
        {
            public readonly IPEndPoint ep;
            public readonly string path;
            public readonly string hostname;
            private byte[] requestBytes = new byte[] { };
            public class Get : HttpRequest
            {
                public Get(Extensions.URL url) : base(url)
                {
                    // Built here rather than in the base constructor because GetByteRequest tests
                    // the derived type, and for Post the postdata field has to be set first.
                    requestBytes = GetByteRequest();
                }
            }
            public class Post : HttpRequest
            {
                internal readonly byte[] postdata;
                private Post(Extensions.URL url, byte[] postdata) : base(url)
                {
                    this.postdata = postdata;
                    requestBytes = GetByteRequest();
                }
                public static Post Create(Extensions.URL url, byte[] postdata)
                {
                    return new Post(url, postdata);
                }
                public static Post CreateWithDataAsBase64(Extensions.URL url, byte[] postdata)
                {
                    // Sends the Base64 text of postdata as ASCII bytes, so Content-Length counts
                    // the encoded length; 3 input bytes become 4.
                    return new Post(url, Encoding.ASCII.GetBytes(Convert.ToBase64String(postdata)));
                }
            }
            public HttpRequest(Extensions.URL url)
            {
                // The scheme must equal 'http' exactly, with ordinal comparison; the port defaults
                // to 80.
                if (url.protokoll != "http")
                {
                    throw new ArgumentException($"Ungültiges Protokoll für http Anfrage. Erwartet wurde \"http\" es liegt aber \"{url.protokoll}\"vor. \"{url}\"", nameof(url));
                }
                int port = url.port ?? 80;
                path = url.path;
                hostname = url.host;
                // A literal IP address is used as it is. Otherwise DNS is queried once, here, and
                // its first address is used for every later Request.
                if (!(IPAddress.TryParse(hostname, out IPAddress ip) || TryGetIpFromHost(hostname, out ip)))
                {
                    throw new ArgumentException($"Konnte den Hostnamen \"{url.host}\" in der URL \"{url}\" nicht auflösen.", nameof(url));
                }
                ep = new IPEndPoint(ip, port);
            }
            byte[] GetByteRequest()
            {
                string requestHeader;
                if (this is Post)
                {
                    requestHeader = "POST ";
                }
                else
                {
                    requestHeader = "GET ";
                }
                // For path /a and host h, a GET yields the lines 'GET /a HTTP/1.1', 'Host: h', the
                // User-Agent line, 'Accept: text/html' and a blank line, each ending in CR LF.
                requestHeader += path + " HTTP/1.1\r\nHost: " + hostname + "\r\nUser-Agent: TorraRa HTTP-Request\r\n";
                int postLength;
                if (this is Post post)
                {
                    postLength = post.postdata.Length;
                    // Every POST is declared as UTF-8 JSON, whatever postdata holds.
                    requestHeader += "Content-Type: application/json; charset=utf-8\r\nContent-Length: " + postLength.ToString() + "\r\n\r\n";
                }
                else
                {
                    postLength = 0;
                    requestHeader += "Accept: text/html\r\n\r\n";
                }
                    
                byte[] requestHeaderData = Encoding.ASCII.GetBytes(requestHeader);
                byte[] ret = new byte[requestHeaderData.Length + postLength];
                requestHeaderData.CopyTo(ret, 0);
                if (postLength > 0)
                {
                    ((Post)this).postdata.CopyTo(ret, requestHeaderData.Length);
                }
                return ret;
            }
            public RequestResult Request(TimeSpan timeout)
            {
                // tmo is shared with the Receiver, so the time spent connecting is taken off the
                // time left for reading.
                var tmo = new Timeout(timeout);
                using (var sock = new Socket(SocketType.Stream, ProtocolType.Tcp)
                {
                    SendTimeout = (int)timeout.TotalMilliseconds,
                    ReceiveTimeout = (int)timeout.TotalMilliseconds
                })
                {
                    // Connect
                    IAsyncResult ia;
                    try
                    {
                        ia = sock.BeginConnect(ep, null, null);
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException("\"BeginConnect\" meldet Fehler.", ex);
                    }
                    // Waits for the connection for the time left, but at least 1 ms, so a zero or
                    // negative remainder still gives WaitOne a positive wait.
                    if (!ia.AsyncWaitHandle.WaitOne(tmo.GetRestzeitAberMindestens(TimeSpan.FromMilliseconds(1))))
                    {
                        throw new HttpException("Es konnte keine Verbindung aufgebaut werden.");
                    }
                    try
                    {
                        // EndConnect raises the error of a failed connection, such as a refusal,
                        // which is wrapped in HttpException.
                        sock.EndConnect(ia);
                    }
                    catch (Exception ex)
                    {
                        throw new HttpException("\"EndConnect\" meldet Fehler.", ex);
                    }
                    // Request
                    if (sock.Send(requestBytes) != requestBytes.Length)
                    {
                        throw new HttpException("Fehler beim Senden von Daten.");
                    }
                    var rcvr = new Receiver(sock, tmo);
                    // The whole response is read inside the using block, before the socket is
                    // disposed.
                    var ret = new RequestResult(rcvr);
                    return ret;
                }
            }
            /// <summary>
            /// Makes one attempt plus retrys repeats, each with a fresh full timeout; retrys of 0
            /// or less means a single attempt. Every exception is caught, and the last one is
            /// rethrown unchanged.
            /// </summary>
            public RequestResult Request(TimeSpan timeout, int retrys)
            {
                int i = 0;
                do
                {
                    try
                    {
                        var reg = Request(timeout);
                        return reg;
                    }
                    catch
                    {
                        if (i >= retrys) throw; // ein Versuch und retrys Wiederholungen
                    }
                    i++;
                } while (true);
            }
        }
        /// <summary>
        /// Catches only SocketException. Returns false when the name cannot be resolved or resolves
        /// to no address.
        /// </summary>
        private static bool TryGetIpFromHost(string host, out IPAddress addr)
        {
            addr = IPAddress.None;
            IPAddress[] hosts;
            try
            {
                hosts = Dns.GetHostAddresses(host);
            }
            catch (SocketException) // Name nicht auflösbar
            {
                return false;
            }
            if (hosts.Length > 0)
            {
                addr = hosts[0];
                return true;
            }
            return false;
        }
        private const string headerEntryContentLength = "Content-Length";
        private const string headerEntryTransferEncoding = "Transfer-Encoding";
        /// <summary>
        /// Used to trim spaces, CR and LF from header lines, header values and chunk size lines.
        /// </summary>
        readonly static char[] charsTrimChunked = new char[] { ' ', '\r', '\n' };
    }
}
