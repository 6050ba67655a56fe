/*
 * Drives gbl_steuer_last over both Kikusui load transports: LAN through last_kikusui_lxi with
 * kikusui_lxi_standin, and USB through last_kikusui_usb with the KikusuiPlz.simulation table. The
 * current must follow either source voltage divided by resistance or the set current value. Calls
 * must return false when no connection exists.
 */
using Geraete.Geräteklassen;
using Geraete.Global;
using Kikusui.KikusuiPlz.Interop;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    [Collection("feste_ports")]
    public class last_tests
    {
        private static readonly allgemein allg = new allgemein();

        [Fact]
        public void lxi_last_zieht_strom_nach_widerstand_und_stromwert()
        {
            var lxi = new last_kikusui_lxi("127.0.0.1");
            // Connecting before kikusui_lxi_standin exists returns CONNECT_FAILED; the same object
            // connects once it runs.
            Assert.Equal(last_kikusui_lxi.Error.CONNECT_FAILED, lxi.connect());
            using var standin = new kikusui_lxi_standin();
            standin.last.quelle_spannung = 24;
            Assert.Equal(last_kikusui_lxi.Error.OK, lxi.connect());
            var last = new gbl_steuer_last(allg, lxi);
            double strom = 0, spannung = 0;

            // With 24 V and 100 Ohm the current is 24 / 100 = 0.24 A, and the voltage reads back
            // as the 24 V source.
            Assert.True(last.set_Widerstand_value(100));
            Assert.True(last.get_strom(ref strom));
            Assert.Equal(0.24, strom, 4);
            Assert.True(last.get_spannung(ref spannung));
            Assert.Equal(24, spannung, 4);

            // Setting a current of 0.5 A replaces the resistance mode.
            Assert.True(last.set_strom_value(0.5));
            last.get_strom(ref strom);
            Assert.Equal(0.5, strom, 4);

            // Over LAN, set_Output(false) returns true, and with the output off the current reads
            // 0.
            Assert.True(last.set_Output(false));
            last.get_strom(ref strom);
            Assert.Equal(0, strom);
            lxi.disconnect();
        }

        [Fact]
        public void usb_last_zieht_strom_nach_stromwert_und_widerstand()
        {
            var usb = new last_kikusui_usb("USB0::0x0B3E::0x1029::LAST1::INSTR");
            Assert.Equal("Verbindung hergestellt", usb.open_socket());
            // The source voltage is set in the simulation table after opening, under the same
            // resource string.
            KikusuiPlz.simulation["USB0::0x0B3E::0x1029::LAST1::INSTR"].quelle_spannung = 12;
            var last = new gbl_steuer_last(allg, usb);
            double strom = 0, spannung = 0;

            Assert.True(last.set_strom_value(0.3));
            Assert.True(last.set_Output(true));
            last.get_strom(ref strom);
            Assert.Equal(0.3, strom, 6);

            // 12 V / 60 Ohm = 0.2 A.
            Assert.True(last.set_Widerstand_value(60));
            last.get_strom(ref strom);
            Assert.Equal(0.2, strom, 6);
            last.get_spannung(ref spannung);
            Assert.Equal(12, spannung);

            // Over USB the test expects false from set_Output(false), and the current then reads
            // 0.
            Assert.False(last.set_Output(false));
            last.get_strom(ref strom);
            Assert.Equal(0, strom);
            usb.close_socket();
        }

        [Fact]
        public void ohne_verbindung_meldet_die_last_fehler()
        {
            // A LAN object that never connected makes each call return false instead of throwing.
            var lxi = new gbl_steuer_last(allg, new last_kikusui_lxi("127.0.0.1"));
            double wert = 0;
            Assert.False(lxi.set_Output(true));
            Assert.False(lxi.get_strom(ref wert));
            Assert.False(lxi.set_Widerstand_value(100));

            // An unopened USB resource returns false the same way.
            var usb = new gbl_steuer_last(allg, new last_kikusui_usb("USB0::NICHT_GEOEFFNET"));
            Assert.False(usb.set_Widerstand_value(100));
            Assert.False(usb.set_strom_value(1));
        }
    }
}
