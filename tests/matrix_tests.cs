/*
 * Tests gbl_steuer_matrix with two backends: matrix_torrara against matrix_torrara_standin, and
 * matrix_pickering through the Pickering interop modules, read back with
 * PiplxModule.ViewCrosspoint. Besides switching pins by name or X number, it checks the Y-rail
 * bookkeeping. That covers free-rail searches, rail names, the rails a pin sits on, a reset that
 * keeps locked ports, and the state left when the device does not confirm.
 */
using System.Collections.Generic;
using Geraete.Geräteklassen;
using Geraete.Global;
using Pickering.Picmlx.Interop;
using Pickering.Piplx.Interop;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    [Collection("feste_ports")]
    public class matrix_tests
    {
        private static readonly allgemein allg = new allgemein();

        [Fact]
        public void torrara_verbindet_pins_nach_namen_und_trennt_wieder()
        {
            using var standin = new matrix_torrara_standin();
            var matrix = new gbl_steuer_matrix(allg, new matrix_torrara("127.0.0.1"), pins.lxi());
            matrix.connect();
            Assert.StartsWith("TORRARA Matrix", matrix.ident());
            // Name lookup ignores case: u1_hi maps to X 125.
            Assert.Equal(125, matrix.get_x_pin("u1_hi"));

            Assert.True(matrix.Set_Corsspoint(1, "U1_HI", true));
            Assert.True(standin.verbunden(125, 1));
            // An unknown pin name returns false instead of throwing.
            Assert.False(matrix.Set_Corsspoint(1, "GIBT_ES_NICHT", true));
            Assert.True(matrix.set_port(2, 122, 123, true));
            Assert.True(standin.verbunden(122, 2) && standin.verbunden(123, 2));

            Assert.True(matrix.Set_Corsspoint(1, "U1_HI", false));
            Assert.False(standin.verbunden(125, 1));
            Assert.True(matrix.set_port(2, 122, 123, false));
            Assert.Empty(standin.geschlossen());
            matrix.disconnect();
        }

        [Fact]
        public void y_schienen_buchfuehrung()
        {
            using var standin = new matrix_torrara_standin();
            var matrix = new gbl_steuer_matrix(allg, new matrix_torrara("127.0.0.1"), pins.lxi());
            matrix.connect();

            // The extra bool marks the port as locked, which is why X 11 on rail 1 alone survives
            // reset_ports_unwichtig below.
            matrix.set_port(1, 11, true, true);
            matrix.set_port(2, 21, 22, true);
            matrix.set_y_name(2, "DI-OUT");
            matrix.set_port(4, 23, true);
            // Rails 1, 2 and 4 are taken, leaving 3, 5, 6, 7 and 8. The three searches return the
            // first, second and third free rail: 3, 5 and 6.
            Assert.Equal(3, matrix.get_free_y());
            Assert.Equal(5, matrix.get_free_y_2());
            Assert.Equal(6, matrix.get_free_y_3());
            Assert.Equal(2, matrix.get_y(22));
            Assert.Equal(2, matrix.get_y(21, 22));
            // get_y with two pins returns their shared rail or -1; with a name it returns the
            // named rail or -1.
            Assert.Equal(-1, matrix.get_y(21, 23));
            Assert.Equal(2, matrix.get_y("DI-OUT"));
            Assert.Equal(-1, matrix.get_y("frei"));
            matrix.set_port(4, 22, true);
            // After X 22 is added on rail 4, get_ys lists both of its rails, and 22 and 23 count
            // as connected through rail 4.
            Assert.Equal(new List<int> { 2, 4 }, matrix.get_ys(22));
            Assert.True(matrix.check_verbindung(22, 23));
            Assert.False(matrix.check_verbindung(11, 23));
            // true while the rail named DI-OUT carries a connection.
            Assert.True(matrix.get_verbidnung_State("DI-OUT"));

            // nur gesperrte Ports bleiben
            matrix.reset_ports_unwichtig();
            // After the reset, rail 2 is free again and DI-OUT reports no connection.
            Assert.Equal(new List<(int, int)> { (11, 1) }, standin.geschlossen());
            Assert.False(matrix.get_verbidnung_State("DI-OUT"));
            Assert.Equal(2, matrix.get_free_y());

            Assert.True(matrix.reset_matrix());
            Assert.Empty(standin.geschlossen());
            Assert.Equal(1, matrix.get_free_y());
            // Closing X 11 on all eight rails leaves none free, so get_free_y returns -1.
            for (int y = 1; y <= 8; y++) matrix.set_port(y, 11, true);
            Assert.Equal(-1, matrix.get_free_y());
            matrix.disconnect();
        }

        [Fact]
        public void ohne_bestaetigung_bleibt_die_buchfuehrung_stehen()
        {
            // Without connect, ident is empty and set_port and reset_matrix return false.
            var matrix = new gbl_steuer_matrix(allg, new matrix_torrara("127.0.0.1"), pins.lxi());
            Assert.Equal("", matrix.ident());
            Assert.False(matrix.set_port(1, 11, true));
            Assert.False(matrix.reset_matrix());
            // The rail entry from the failed set_port is still recorded, and the failed
            // reset_matrix does not clear it, so get_y(11) returns 1.
            Assert.Equal(1, matrix.get_y(11));
        }

        [Fact]
        public void pickering_schaltet_16_schienen()
        {
            var matrix = new gbl_steuer_matrix(allg, new matrix_pickering("127.0.0.1", 1024), pins.lxi());
            matrix.connect();
            Assert.True(matrix.reset_matrix());
            // neueste_session holds the session of the latest open and is used to read crosspoints
            // directly.
            int session = PicmlxModule.neueste_session;
            Assert.Equal("100", matrix.ident());

            Assert.True(matrix.Set_Corsspoint(16, "ELAST_HI", true));
            Assert.True(matrix.set_port(9, 21, 22, true));
            short zustand = 0;
            // Rail 16 at X 131 reads 1 after ELAST_HI was closed on rail 16, and opening X 131
            // below reads 0 again.
            PiplxModule.ViewCrosspoint(session, 5, 1, 16, 131, ref zustand);
            Assert.Equal(1, zustand);
            Assert.Equal(9, matrix.get_y(21, 22));

            Assert.True(matrix.set_port(16, 131, false));
            PiplxModule.ViewCrosspoint(session, 5, 1, 16, 131, ref zustand);
            Assert.Equal(0, zustand);

            // reset_matrix also opens rail 9, and the free-rail search starts over at 1.
            Assert.True(matrix.reset_matrix());
            PiplxModule.ViewCrosspoint(session, 5, 1, 9, 21, ref zustand);
            Assert.Equal(0, zustand);
            Assert.Equal(1, matrix.get_free_y());
            matrix.disconnect();
        }
    }
}
