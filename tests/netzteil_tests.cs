using System.Threading.Tasks;
using Geraete.Geräteklassen;
using Geraete.Global;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    public class netzteil_tests
    {
        /// <summary>
        /// One allgemein instance shared by all tests; it is only passed to the wrapper's
        /// constructor.
        /// </summary>
        private static readonly allgemein allg = new allgemein();

        /// <summary>Schaltet den Ausgang des Stand-ins erst nach 300 ms ein, wie ein langsam anlaufendes Netzteil.</summary>
        private static void spaeter_ein(netzteil_kanal kanal)
        {
            // The task is not awaited: the test goes straight into a wait call, which has to see
            // the channel switch on while it is still waiting.
            Task.Delay(300).ContinueWith(_ => kanal.ein = true);
        }

        [Fact]
        public void tti_dual_versorgt_last_und_schaltet_ab()
        {
            using var tti = new netzteil_tti_standin();
            tti.kanal[0].last_ohm = 100;
            var geraet = new netzteil_tti("127.0.0.1", tti.port);
            var netzteil = new gbl_steuer_netzteil(allg, geraet);
            netzteil.connect();

            netzteil.set_volt(24.0, 12.0);
            netzteil.set_curr(0.5, 0.5);
            // The output is still off, so waiting for 24 V fails; after the delayed switch-on the
            // same wait succeeds.
            Assert.False(geraet.waitVolt_output(1, 24));
            spaeter_ein(tti.kanal[0]);
            Assert.True(geraet.waitVolt_output(1, 24));
            netzteil.set_output(true, false);
            netzteil.waitVolt_output(24, 0);

            Assert.Equal(24, netzteil.get_Volt_output(1), 3);
            // Load current is 24 V / 100 Ω = 0.24 A.
            Assert.Equal(0.24, netzteil.get_Curr_output(1), 3);
            Assert.Equal(0, netzteil.getSpannung(2), 3);
            Assert.Equal(12, tti.kanal[1].spannung, 3);

            netzteil.PowerOff(1);
            Assert.Equal(0, netzteil.getStrom(1), 3);
            // reset also clears the setpoint on the device, not only the output.
            netzteil.reset();
            Assert.Equal(0, netzteil.getSpannung(1), 3);
            Assert.Equal(0, tti.kanal[0].spannung);
            netzteil.disconnect();
        }

        [Fact]
        public void zwei_agilent_je_kanal_ein_geraet()
        {
            using var agi1 = new netzteil_agilent_standin();
            using var agi2 = new netzteil_agilent_standin();
            agi1.kanal.last_ohm = 10;
            agi2.kanal.last_ohm = 10;
            var geraet1 = new netzteil_agilent("127.0.0.1", agi1.port);
            // Two single-channel supplies: channel 1 goes to the first device, channel 2 to the
            // second.
            var netzteil = new gbl_steuer_netzteil(allg, geraet1, new netzteil_agilent("127.0.0.1", agi2.port));
            netzteil.connect();

            netzteil.setSpannung(5, 1);
            Assert.False(geraet1.set_volt_wait(5));
            spaeter_ein(agi1.kanal);
            Assert.True(geraet1.set_volt_wait(5));
            netzteil.setSpannung(7, 2);
            netzteil.setStrom(1, 1);
            netzteil.setStrom(0.2, 2);
            netzteil.PowerOn(1);
            netzteil.PowerOn(2);

            Assert.Equal(5, agi1.kanal.spannung);
            Assert.Equal(7, agi2.kanal.spannung);
            Assert.Equal(5, netzteil.getSpannungGemessen(1), 3);
            Assert.Equal(7, netzteil.getSpannungGemessen(2), 3);
            Assert.Equal(0.5, netzteil.getStromGemessen(1), 3);
            // 7 V / 10 Ω would be 0.7 A, so the 0.2 A limit caps it; channel 1 gives 5 V / 10 Ω =
            // 0.5 A, below its 1 A limit.
            Assert.Equal(0.2, netzteil.getStromGemessen(2), 3);
            // Channel 0 does not exist and gives NaN rather than an exception.
            Assert.True(double.IsNaN(netzteil.get_Volt_output(0)));

            netzteil.set_output(false, true);
            Assert.Equal(0, netzteil.getSpannung(1), 3);
            Assert.Equal(7, netzteil.getSpannung(2), 3);

            netzteil.reset();
            Assert.False(agi2.kanal.ein);
            netzteil.disconnect();
        }

        [Fact]
        public void zwei_tti_single_teilen_die_spannung_auf_beide_ausgaenge()
        {
            using var sing1 = new netzteil_tti_standin();
            using var sing2 = new netzteil_tti_standin();
            var netzteil = new gbl_steuer_netzteil(allg, new netzteil_tti("127.0.0.1", sing1.port), new netzteil_tti("127.0.0.1", sing2.port));
            netzteil.connect();

            // Each single supply drives both of its outputs with half the requested voltage: 24 V
            // gives 12 V per output, 12.345 V gives 6.17 V, read back as 2 × 6.17 = 12.34.
            netzteil.set_volt(24.0, 0.0);
            netzteil.set_volt(2, 12.345);
            netzteil.set_curr(1.0, 0.3);
            netzteil.set_output(2, true);
            Assert.Equal(12.34, netzteil.get_Volt_output(2), 3);
            // Only output 2 was switched on, so the first supply's outputs stay off and read 0.
            Assert.Equal(0, netzteil.get_Volt_output(1), 3);

            Assert.Equal(12, sing1.kanal[0].spannung);
            Assert.Equal(12, sing1.kanal[1].spannung);
            Assert.Equal(6.17, sing2.kanal[0].spannung);
            Assert.Equal(6.17, sing2.kanal[1].spannung);
            Assert.Equal(1, sing1.kanal[1].strom_grenze);
            Assert.Equal(0.3, sing2.kanal[1].strom_grenze);
            Assert.False(sing1.kanal[0].ein);
            Assert.True(sing2.kanal[0].ein && sing2.kanal[1].ein);
            netzteil.disconnect();
        }

        [Fact]
        public void hmp4040_ueberspannung_legt_zwei_kanaele_in_reihe()
        {
            using var hmp = new netzteil_hmp4040_standin();
            var geraet = new netzteil_hmp4040("127.0.0.1", hmp.port);
            var netzteil = new gbl_steuer_netzteil(allg, geraet);
            netzteil.connect();

            // With the third argument true, each voltage is split over two channels in series: 30
            // V becomes 15 V on channels 1 and 3, 20 V becomes 10 V on channels 2 and 4, with the
            // current limits copied to both.
            netzteil.set_volt(30.0, 20.0, true);
            netzteil.set_curr(0.5, 0.25, true);
            netzteil.get_Volt_output(1);
            Assert.Equal(new[] { 15.0, 10, 15, 10 }, System.Array.ConvertAll(hmp.kanal, k => k.spannung));
            Assert.Equal(new[] { 0.5, 0.25, 0.5, 0.25 }, System.Array.ConvertAll(hmp.kanal, k => k.strom_grenze));

            // Without the flag only channels 1 and 2 change; channels 3 and 4 keep 15 V and 10 V.
            netzteil.set_volt(12.0, 5.0);
            Assert.False(geraet.waitVolt_output(1, 12));
            spaeter_ein(hmp.kanal[0]);
            Assert.True(geraet.waitVolt_output(1, 12));
            netzteil.set_curr(1.0, 6.0);
            netzteil.get_Volt_output(1);
            Assert.Equal(new[] { 12.0, 5, 15, 10 }, System.Array.ConvertAll(hmp.kanal, k => k.spannung));
            // The 6 A request shows up as a 5 A limit on channel 2.
            Assert.Equal(5, hmp.kanal[1].strom_grenze);

            // The series flag switches channels 3 and 4 together with 1 and 2.
            netzteil.set_output(true, false, true);
            netzteil.get_Volt_output(1);
            Assert.Equal(new[] { true, false, true, false }, System.Array.ConvertAll(hmp.kanal, k => k.ein));
            netzteil.set_volt(4, 3.0);
            hmp.kanal[3].last_ohm = 6;
            netzteil.PowerOn(4);
            Assert.Equal(3, netzteil.get_Volt_output(4), 3);
            // 3 V / 6 Ω would be 0.5 A, but channel 4 still has the 0.25 A limit set in series
            // mode.
            Assert.Equal(0.25, netzteil.get_Curr_output(4), 3);
            netzteil.reset();
            Assert.Equal(0, netzteil.get_Volt_output(4), 3);
            netzteil.disconnect();
        }

        [Fact]
        public void ohne_antwort_ist_das_netzteil_nicht_verbunden()
        {
            // The server answers no line, so the connection counts as not established.
            using var stumm = new tcp_server(0, zeile => null);
            var geraet = new netzteil_agilent("127.0.0.1", stumm.port);
            geraet.open_socket();
            Assert.False(geraet.get_socket_state());
        }

        [Fact]
        public void volt_halbe_rundet_auf_zwei_stellen()
        {
            // The null is cast to choose a constructor; volt_halbe is used without a device.
            var netzteil = new gbl_steuer_netzteil(allg, (netzteil_hmp4040)null);
            // 12.345 / 2 = 6.1725 gives 6.17; 0.013 / 2 = 0.0065 gives 0.01.
            Assert.Equal(6.17, netzteil.volt_halbe(12.345));
            Assert.Equal(0.01, netzteil.volt_halbe(0.013));
        }
    }
}
