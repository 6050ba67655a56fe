/*
 * Exercises Http.HttpRequest against an http_gegenstelle peer, which answers each incoming request
 * with the next response string given to its constructor and records each request in anfragen in
 * order. The tests cover body framing by Content-Length, by chunked encoding and by connection
 * close under HTTP/1.0, as well as header lookup, POST bodies, error statuses and a malformed
 * status line. They also check a timeout when a response is null, the URL schemes that are
 * rejected, and retries after a failed answer.
 */
using System;
using System.Text;
using Common;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    public class http_tests
    {
        /// <summary>
        /// One-second timeout passed to each Request call that expects an answer.
        /// </summary>
        private static readonly TimeSpan sekunde = TimeSpan.FromSeconds(1);

        [Fact]
        public void get_und_post_mit_den_drei_arten_des_inhalts()
        {
            // The responses are used in order. The first has Content-Length 5. The second is
            // chunked: 4 bytes of Wiki and 6 bytes of pedia!, ended by the zero-size chunk. The
            // third is HTTP/1.0 with no length, so its body runs until the connection closes.
            using var peer = new http_gegenstelle(
                "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: 5\r\n\r\nHallo",
                "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4\r\nWiki\r\n6\r\npedia!\r\n0\r\n\r\n",
                "HTTP/1.0 200 OK\r\nX-Geraet: Würfel\r\n\r\nbis zum Schluss");

            Http.RequestResult get = new Http.HttpRequest.Get(peer.url("/index.sht?page=1")).Request(sekunde);
            Assert.Equal("Hallo", get.BodyAsUTF8);
            // The lowercase name still finds Content-Type. GetValues splits the value at the
            // semicolon and trims each part.
            Assert.Equal(new[] { "text/html", "charset=utf-8" }, get.GetEntry("content-type").GetValues());
            Assert.Equal(5, get.GetEntryValue<int>("Content-Length"));
            // A header the peer did not send yields null, not an exception.
            Assert.Null(get.GetEntry("Transfer-Encoding"));
            Assert.Equal("GET", peer.anfragen[0].methode);
            Assert.Equal("/index.sht?page=1", peer.anfragen[0].pfad);

            var post = Http.HttpRequest.Post.Create(peer.url("/daten"), Encoding.UTF8.GetBytes("{\"a\":1}"));
            Assert.Equal("Wikipedia!", post.Request(sekunde).BodyAsASCII);
            Assert.Equal("{\"a\":1}", peer.anfragen[1].inhalt);
            // Post.Create is expected to send the body with a Content-Type that starts with
            // application/json.
            Assert.StartsWith("application/json", peer.anfragen[1].kopf["Content-Type"]);

            // CreateWithDataAsBase64 sends the bytes as Base64 text, so the peer's inhalt decodes
            // back to the UTF-8 bytes of Prüfung. The umlaut checks that non-ASCII bytes survive
            // the round trip.
            var base64 = Http.HttpRequest.Post.CreateWithDataAsBase64(peer.url("/b64"), Encoding.UTF8.GetBytes("Prüfung"));
            Assert.Equal(Encoding.ASCII.GetBytes("bis zum Schluss"), base64.Request(sekunde).Body);
            Assert.Equal("Prüfung", Encoding.UTF8.GetString(Convert.FromBase64String(peer.anfragen[2].inhalt)));
        }

        [Fact]
        public void inhalt_in_base64()
        {
            string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Prüfling"));
            // Base64 text is pure ASCII, so its character count equals the byte count needed for
            // Content-Length.
            using var peer = new http_gegenstelle("HTTP/1.1 200 OK\r\nContent-Length: " + b64.Length + "\r\n\r\n" + b64);
            Assert.Equal("Prüfling", new Http.HttpRequest.Get(peer.url("/")).Request(sekunde).BodyAsUTF8FromBase64);
        }

        [Fact]
        public void fehler_status_protokoll_und_zeitueberschreitung()
        {
            // Three answers for three calls on the same request object: a 404, a status line
            // without an HTTP version, and null, for which the test expects the timeout.
            using var peer = new http_gegenstelle("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n", "Quatsch 200\r\n\r\n", null);
            var get = new Http.HttpRequest.Get(peer.url("/fehlt"));
            Assert.Contains("\"404\"", Assert.ThrowsAny<Exception>(() => get.Request(sekunde)).Message);
            // The second call gets Quatsch 200, and the error message must mention Headerstart.
            Assert.Contains("Headerstart", Assert.ThrowsAny<Exception>(() => get.Request(sekunde)).Message);
            DateTime start = DateTime.Now;
            // The 300 ms timeout must fire well inside three seconds, so Request may not block
            // much longer than the timeout it is given.
            Assert.StartsWith("Timeout", Assert.ThrowsAny<Exception>(() => get.Request(TimeSpan.FromMilliseconds(300))).Message);
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(3));

            // An ftp URL for Get and an https URL for Post both make construction throw
            // ArgumentException, before Request is ever called.
            var ftp = new Common.Extensions.URL { protokoll = "ftp", host = "127.0.0.1", path = "/" };
            Assert.Throws<ArgumentException>(() => new Http.HttpRequest.Get(ftp));
            var https = new Common.Extensions.URL { protokoll = "https", host = "127.0.0.1", path = "/" };
            Assert.Throws<ArgumentException>(() => Http.HttpRequest.Post.Create(https, new byte[0]));
        }

        [Fact]
        public void wiederholung_nach_fehlschlag()
        {
            using var peer = new http_gegenstelle("HTTP/1.1 500 Fehler\r\n\r\n", "HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok");
            // The second argument allows one retry: the 500 answer fails, the repeat gets 200 with
            // ok, and the peer records exactly two requests.
            Assert.Equal("ok", new Http.HttpRequest.Get(peer.url("/")).Request(sekunde, 1).BodyAsASCII);
            Assert.Equal(2, peer.anfragen.Count);

            // Every answer here is a 500, so the one allowed retry fails as well and the exception
            // reaches the caller.
            using var immer_fehler = new http_gegenstelle("HTTP/1.1 500 A\r\n\r\n", "HTTP/1.1 500 B\r\n\r\n", "HTTP/1.1 500 C\r\n\r\n", "HTTP/1.1 500 D\r\n\r\n");
            Assert.ThrowsAny<Exception>(() => new Http.HttpRequest.Get(immer_fehler.url("/")).Request(sekunde, 1));
        }
    }
}
