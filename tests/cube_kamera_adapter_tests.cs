using System;
using System.Threading;
using Geraete.Geräteklassen;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    public class cube_tests
    {
        [Fact]
        public void ausgaenge_schalten_und_eingaenge_lesen()
        {
            using var standin = new valdalio_cube_standin();
            standin.ports[101][0][0] = true;
            standin.ports[101][1][7] = true;
            standin.ports[101][0][5] = standin.ports[101][1][5] = true;
            var cube = new valdalio_cube("127.0.0.1", standin.port, false, 0);

            Assert.Equal("Verbindung hergestellt", cube.open_socket());
            Assert.True(cube.get_verbunden());
            Assert.False(standin.ports[101][0][0] || standin.ports[101][1][7] || standin.ports[101][0][5] || standin.ports[101][1][5]);

            cube.set_output(0, 3, true, 1);
            cube.set_output(0, 3, true, 1);
            // The last argument picks the page: 0 reaches ports[100], 1 reaches ports[101] and 2
            // reaches ports[102], as the assertions below show.
            cube.set_output(1, 2, true, 0);
            Assert.True(standin.ports[101][0][3]);
            Assert.True(standin.ports[100][1][2]);
            Assert.True(cube.get_port_status(0, 3, true, 1));
            cube.set_output(0, 3, false, 1);
            Assert.False(cube.get_port_status(0, 3, true, 1));

            // X2/X3 are only set by the test; asking for ports 2 and 3 must make the cube request
            // sub=11, because sub 10 only lists X0/X1.
            standin.ports[102][2][5] = true;
            standin.ports[102][3][0] = true;
            Assert.True(cube.get_port_status(2, 5, true, 2));
            Assert.True(cube.get_port_status(3, 0, false, 2));
            // X2:05 was set on page 102 only, so page 100 reports it off; X1:02 on page 100 is
            // still on from the earlier set_output.
            Assert.False(cube.get_port_status(2, 5, true, 0));
            Assert.True(cube.get_port_status(1, 2, false, 0));

            Assert.True(cube.get_socket_state());
            Assert.True(cube.set_cube_free());
            cube.close_socket();
            Assert.False(cube.get_verbunden());
            Assert.False(cube.get_socket_state());
        }

        [Fact]
        public void ohne_wuerfel_bleibt_er_unverbunden()
        {
            int port;
            // Disposing stops the listener, so a connect to this port is refused.
            using (var frei = new valdalio_cube_standin()) port = frei.port;
            var cube = new valdalio_cube("127.0.0.1", port, true, 0);
            Assert.Equal("Fehler! Verbindung fehlgeschlagen!", cube.open_socket());
            Assert.False(cube.get_verbunden());
        }
    }

    [de_kultur]
    public class kamera_tests
    {
        [Fact]
        public void leds_pruefen_und_nach_tag_abfragen()
        {
            using var standin = new torrara_kamera_standin();
            var kamera = new torrara_kamera("127.0.0.1", standin.port);
            Assert.Equal("Verbindung hergestellt", kamera.connect());
            Assert.Equal("TORRARA LED-Kamera V2.1", kamera.get_vers());
            Assert.True(kamera.get_socket_state());

            Assert.True(kamera.led_reset_device());
            int anzahl = 0;
            Assert.True(kamera.check_LED_anzahl(ref anzahl));
            Assert.Equal(4, anzahl);

            Assert.True(kamera.led_start());
            // led_start turned recording on, so tag 1 stores G;S;V;G and tag 2 stores S;G;G;V.
            standin.leds = new[] { "G", "S", "V", "G" };
            kamera.led_set_tag(1);
            standin.leds = new[] { "S", "G", "G", "V" };
            kamera.led_set_tag(2);

            string[] daten = null;
            string farbe = "";
            // This reads the current results S;G;G;V, four entries, and index 3 is V.
            Assert.True(kamera.check_LED(3, ref daten, ref farbe));
            Assert.Equal("V", farbe);
            Assert.Equal(4, daten.Length);
            double wert = 0;
            // Tag 1 holds G;S;V;G, whose index 2 is V; tag 2 holds S;G;G;V, whose index 0 is S.
            Assert.True(kamera.check_LED_tag(1, 2, ref wert, ref farbe));
            Assert.Equal("V", farbe);
            Assert.True(kamera.check_LED_tag(2, 0, ref wert, ref farbe));
            Assert.Equal("S", farbe);
            Assert.True(kamera.led_stop());

            kamera.led_set_tag(3);
            Assert.False(kamera.check_LED_tag(3, 1, ref wert, ref farbe));
            kamera.disconnect();
            Assert.False(kamera.get_socket_state());
        }

        [Fact]
        public void ohne_controller_scheitert_connect()
        {
            int port;
            using (var frei = new torrara_kamera_standin()) port = frei.port;
            // Unlike the cube's open_socket, connect throws here, using the same message text that
            // the cube returns.
            Assert.Equal("Fehler! Verbindung fehlgeschlagen!", Assert.Throws<Exception>(() => new torrara_kamera("127.0.0.1", port).connect()).Message);
        }

        [Fact]
        public void ohne_antwort_ist_der_controller_nicht_verbunden()
        {
            // This server accepts the connection but never replies, so the camera must not count
            // the connection alone as connected.
            using var stumm = new tcp_server(0, zeile => null);
            var kamera = new torrara_kamera("127.0.0.1", stumm.port);
            kamera.connect();
            Assert.False(kamera.get_socket_state());
        }
    }

    [de_kultur]
    public class adapter_tests
    {
        private static void warte(Func<bool> bedingung)
        {
            // SpinUntil keeps evaluating the condition for up to 3000 ms and returns false if it
            // never becomes true.
            Assert.True(SpinWait.SpinUntil(bedingung, 3000));
        }

        [Fact]
        public void adapterzustand_codierung_und_entriegeln()
        {
            using var standin = new pruef_adapter_standin();
            var adapter = new pruef_adapter("127.0.0.1", standin.port);
            // Before connect, both calls give -1.
            Assert.Equal(-1, adapter.get_adapter_state());
            Assert.Equal(-1, adapter.get_codierung_oben());

            standin.eingaenge = 0b0100_1010_1000_0111;
            Assert.Equal("Verbindung hergestellt", adapter.connect());
            warte(() => adapter.get_adapter_state() == 1);
            Assert.Equal("P-Adapter V1.3\n", adapter.get_vers());
            Assert.True(adapter.get_socket_state());
            Assert.Equal(42, adapter.get_codierung_unten());
            Assert.Equal(7, adapter.get_codierung_oben());

            // With only bit 12 set the state becomes 2, and with no input set it becomes 0.
            standin.eingaenge = 0b0001_0000_0000_0000;
            warte(() => adapter.get_adapter_state() == 2);
            standin.eingaenge = 0;
            warte(() => adapter.get_adapter_state() == 0);

            // Without set_servo_pos, unlocking sends two pwm_set commands and ends at compare
            // 870000, top 1000000.
            Assert.True(adapter.entriegle_adapter());
            Assert.Equal((870000, 1000000), standin.servo);
            Assert.Equal(2, standin.servo_bewegungen);

            adapter.disconnect();
            Assert.False(adapter.get_socket_state());
            // After disconnect, get_vers returns the text "null", not a null reference.
            Assert.Equal("null", adapter.get_vers());

            // A second connect on the same object works, and bit 14 alone also gives state 1.
            standin.eingaenge = 0b0100_0000_0000_0000;
            Assert.Equal("Verbindung hergestellt", adapter.connect());
            warte(() => adapter.get_adapter_state() == 1);
            adapter.disconnect();
        }

        [Fact]
        public void ohne_antwort_ist_der_adapter_nicht_verbunden()
        {
            using var stumm = new tcp_server(0, zeile => null);
            var adapter = new pruef_adapter("127.0.0.1", stumm.port);
            adapter.connect();
            warte(() => !adapter.get_socket_state());
            Assert.Equal("null", adapter.get_vers());
        }

        [Fact]
        public void bleibt_oben_codiert_bleibt_der_adapter_offen()
        {
            using var standin = new pruef_adapter_standin();
            var adapter = new pruef_adapter("127.0.0.1", standin.port);
            // The first servo_pos shows up as the first move and the second one as the final move.
            adapter.set_servo_pos(new pruef_adapter.servo_pos { servo_pos_open_compare = 800000, servo_pos_open_top = 900000 },
                                  new pruef_adapter.servo_pos { servo_pos_open_compare = 880000, servo_pos_open_top = 900000 });
            standin.eingaenge = 0b0001_0000_0000_0000;
            adapter.connect();
            warte(() => adapter.get_adapter_state() == 2);

            // While bit 12 keeps the state at 2, unlocking returns false and the servo stays at
            // the first position; once the inputs drop to 0, the adapter moves to the second
            // position without another call from the test.
            Assert.False(adapter.entriegle_adapter());
            Assert.Equal((800000, 900000), standin.servo);
            standin.eingaenge = 0;
            warte(() => standin.servo == (880000, 900000));
            adapter.disconnect();
        }
    }
}
