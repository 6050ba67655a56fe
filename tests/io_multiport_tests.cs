/*
 * Tests gbl_steuer_IO built without a matrix, driving agilent_multiport against
 * agilent_multiport_standin, where each switching command shows up as bits in numbered bytes. The
 * fixture opens the socket in the constructor and closes it before disposing the standin. Every
 * check goes through muster, which reads the byte as an eight-character bit string. Some tests
 * preset standin.bytes to show that commands change only their own bits. Others check which load
 * values each modul_typ accepts and that measuring paths without a matrix fail.
 */
using System;
using Geraete.Geräteklassen;
using Geraete.Global;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    public class io_multiport_tests : IDisposable
    {
        private readonly agilent_multiport_standin standin = new agilent_multiport_standin();
        private readonly agilent_multiport multiport;
        private string fehler = "";

        public io_multiport_tests()
        {
            // Connects to whatever port the standin reports.
            multiport = new agilent_multiport("127.0.0.1", standin.port);
            multiport.open_socket();
        }

        public void Dispose()
        {
            multiport.close_socket();
            standin.Dispose();
        }

        private gbl_steuer_IO io(int modul_typ = 0)
        {
            // Each call builds a new gbl_steuer_IO on the same multiport; modul_typ decides which
            // values set_portLast accepts, as the load test shows.
            return new gbl_steuer_IO(new allgemein(), new file_handler(), modul_typ, multiport);
        }

        /// <summary>Eine Abfrage, damit der Stand-in alle vorigen Befehle verarbeitet hat.</summary>
        private string muster(int kanal)
        {
            multiport.waitfor();
            return standin.muster(kanal);
        }

        [Fact]
        public void prueflingsports_ueber_die_digitalen_bytes()
        {
            // reset_IO comes first so the bytes start from a known state before the patterns are
            // applied.
            var steuer = io();
            steuer.reset_IO();
            steuer.set_bitmuster_DI("11111110", "01111111", false);
            steuer.set_modul_versorgung(true, false, true, false);
            steuer.set_Xport_DO("DO_2", true, false);
            steuer.set_portLast(150, ref fehler);

            // The DI patterns land unchanged in bytes 301 and 302. The supply and DO_2 clear bits
            // in byte 201, and the 150 load clears a bit in byte 202.
            Assert.Equal("11111110", muster(301));
            Assert.Equal("01111111", muster(302));
            Assert.Equal("10111010", muster(201));
            Assert.Equal("11111110", muster(202));

            steuer.reset_Xport_DO();
            steuer.reset_Lastwiderst();
            steuer.reset_Xports_DI();
            // After the resets byte 201 still holds the supply bits, so only the DO bit returns to
            // 1.
            Assert.Equal("11111010", muster(201));
            Assert.Equal("11111111", muster(202));
            Assert.Equal("11111111", muster(301));
            Assert.Equal("11111111", muster(302));
        }

        /// <summary>
        /// With 01010101 preset, every call here leaves the lower four bits 0101 as the device had
        /// them, and x in a DO pattern keeps such bits.
        /// </summary>
        [Fact]
        public void x_behaelt_das_bit_wie_es_am_geraet_steht()
        {
            var steuer = io();
            standin.bytes[201] = 0b01010101;
            steuer.set_Xport_DO("DO_0", true, false);
            Assert.Equal("01000101", muster(201));
            steuer.set_Xport_DO("DO_3", false, false);
            Assert.Equal("11000101", muster(201));
            steuer.set_Xport_DO("DO_1", true, true);
            Assert.Equal("11010101", muster(201));
            steuer.set_Xport_DO("DO_ALLE", true, false);
            Assert.Equal("00000101", muster(201));
            steuer.set_Xport_DO("DO_ALLE", false, true);
            Assert.Equal("11110101", muster(201));
            steuer.set_bitmuster_DO("0110xxxx", ref fehler);
            Assert.Equal("01100101", muster(201));
            // 01100000 is refused with an exception and the checked text in fehler.
            Assert.Throws<Exception>(() => steuer.set_bitmuster_DO("01100000", ref fehler));
            Assert.Equal("Interner Fehler, Set bitmuster_DO", fehler);
        }

        /// <summary>
        /// Each row lists the expected bytes 301 and 302 after selecting the port with the slave
        /// and master flags.
        /// </summary>
        [Theory]
        [InlineData("X0", false, true, "11111110", "11111111")]
        [InlineData("X3", true, false, "01111111", "11111111")]
        [InlineData("X5", false, true, "11111111", "11111011")]
        [InlineData("Alle_typ=0", false, false, "00000000", "00000000")]
        [InlineData("Alle_typ=1", false, false, "11111111", "00000000")]
        public void eingangsports_master_slave(string port, bool slave, bool master, string b301, string b302)
        {
            io().set_Xport_DI_(port, slave, master);
            Assert.Equal(b301, muster(301));
            Assert.Equal(b302, muster(302));
        }

        [Fact]
        public void versorgung_verpolt_bruecke_und_programmer()
        {
            var steuer = io();
            // Reversed supply on both gives 11110101 in byte 201, and switching off returns all
            // bits to 1.
            steuer.set_modul_versorgung(true, true, true, true);
            Assert.Equal("11110101", muster(201));
            steuer.set_modul_versorgung(false, true, false, false);
            Assert.Equal("11111111", muster(201));

            // Byte 202 is preset to all ones so each step shows only the bit it clears.
            // proger_reset sets both programmer bits back to 1.
            standin.bytes[202] = 0b11111111;
            steuer.set_null_volt_bruecke(true);
            Assert.Equal("11011111", muster(202));
            steuer.set_null_volt_bruecke(false);
            Assert.Equal("11111111", muster(202));
            steuer.proger_enable_freescale();
            Assert.Equal("10111111", muster(202));
            steuer.proger_enable_netx();
            Assert.Equal("01111111", muster(202));
            steuer.proger_reset();
            Assert.Equal("11111111", muster(202));
        }

        [Fact]
        public void lastwiderstand_aus_der_datei_nach_modultyp()
        {
            // The preset 00100000 shows that set_portLast rewrites the whole byte. modul_typ 2
            // with 4.7 clears only the last bit, and modul_typ 6 with 2200 clears a different
            // single bit.
            standin.bytes[202] = 0b00100000;
            io(2).set_portLast(4.7, ref fehler);
            Assert.Equal("11111110", muster(202));
            io(6).set_portLast(2200, ref fehler);
            Assert.Equal("11101111", muster(202));

            // modul_typ 0 does not accept 4.7, so the call throws and fehler starts with the
            // PortLast-Bestimmung text.
            Assert.Throws<Exception>(() => io(0).set_portLast(4.7, ref fehler));
            Assert.StartsWith("Interner Fehler, in PortLast-Bestimmung", fehler);
        }

        [Fact]
        public void messwege_ohne_matrix_melden_fehler()
        {
            var steuer = io();
            // Without a matrix each measuring path throws. fehler is cleared in between to show
            // that the second call sets it again.
            Assert.Throws<Exception>(() => steuer.set_Xport_DO_Spannungsmessung(true, ref fehler));
            Assert.Equal("Interner Fehler, Matrix == null", fehler);
            fehler = "";
            Assert.Throws<Exception>(() => steuer.set_Xport_DO_Strommessung(true, ref fehler));
            Assert.Equal("Interner Fehler, Matrix == null", fehler);
            Assert.Throws<Exception>(() => steuer.set_spannung_messung_aktor(true, ref fehler));
            Assert.Throws<Exception>(() => steuer.set_spannung_messung_aktor_weiterleitung(true, ref fehler));
        }
    }
}
