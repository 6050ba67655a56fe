/*
 * Runs one calibration sequence through gbl_steuer_kalibrator over two transports and checks its
 * effects on martel3001_modell. One transport is a serial port from martel3001_serial_standin; the
 * other is GPIB through Device.bus. A third test passes a null device: connect and
 * get_socket_state return false, get_idn leaves the string unchanged, readings return NaN, and no
 * setter throws.
 */
using Geraete.Geräteklassen;
using Geraete.Global;
using NationalInstruments.NI4882;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    public class kalibrator_tests
    {
        private static readonly allgemein allg = new allgemein();

        /// <summary>Der Ablauf eines Prüfprogramms am Kalibrator, gleich an welchem Anschluss.</summary>
        private static void kalibrieren(gbl_steuer_kalibrator kal, martel3001_modell martel)
        {
            Assert.True(kal.connect());
            Assert.True(kal.get_socket_state());
            string idn = "";
            kal.get_idn(ref idn);
            Assert.StartsWith("MARTEL,3001", idn);

            kal.setSpannungAusgang(5.5);
            kal.setOutputEnable();
            // waitfor and the following get_idn query make sure the earlier commands are processed
            // before the model fields are read.
            kal.waitfor();
            kal.get_idn(ref idn);
            Assert.Equal((5.5, "V", true), (martel.ausgang_wert, martel.ausgang_einheit, martel.oper));

            // The current setting is replaced by the resistance output before the check. 100 Ohm
            // selects OHMS_LOW, and 1000 Ohm later selects OHMS_HIGH.
            kal.setStromAusgang(0.02);
            kal.setOhmAusgang(100);
            kal.get_idn(ref idn);
            Assert.Equal((100.0, "Ohm", "OHMS_LOW"), (martel.ausgang_wert, martel.ausgang_einheit, martel.rtd_typ));
            kal.setOhmAusgang(1000);
            kal.setOutputDisable();
            kal.get_idn(ref idn);
            Assert.Equal(("OHMS_HIGH", false), (martel.rtd_typ, martel.oper));

            // Readings come from eingang by function key. Range 10 reads DC10V, while -50 still
            // reads DC100V. The second current reading checks the switch back after voltage
            // readings.
            martel.eingang["DCI"] = 12.5;
            martel.eingang["DC10V"] = 4.25;
            martel.eingang["DC100V"] = 48.5;
            Assert.Equal(12.5, kal.getStromEingang(20));
            Assert.Equal(4.25, kal.getSpannungEingang(10));
            Assert.Equal(48.5, kal.getSpannungEingang(-50));
            Assert.Equal(12.5, kal.getStromEingang(20));

            kal.setOutputEnable();
            // reset sets the output value to 0 and turns the output off, even after
            // setOutputEnable.
            kal.reset();
            kal.get_idn(ref idn);
            Assert.Equal((0.0, false), (martel.ausgang_wert, martel.oper));
        }

        [Fact]
        public void martel_an_der_seriellen_schnittstelle()
        {
            using var standin = new martel3001_serial_standin();
            var seriell = new kalibrator_martel3001_serial(allg, standin.port_name);
            kalibrieren(new gbl_steuer_kalibrator(allg, seriell), standin.martel);
            // After disconnect, the same object can connect again.
            seriell.disconnect();
            Assert.True(seriell.connect());
            Assert.False(new kalibrator_martel3001_serial(allg, standin.port_name + "_fehlt").connect()); // kein solcher Port
            lock (standin.martel) Assert.False(seriell.get_socket_state()); // der Kalibrator antwortet nicht
            seriell.disconnect();
        }

        [Fact]
        public void martel_am_gpib()
        {
            var martel = new martel3001_modell();
            // Registers the model at board 0, address 5 in Device.bus under its lock, where
            // kalibrator_martel3001_gpib(allg, 0, 5, 0) then finds it.
            lock (Device.bus) Device.bus[(0, 5)] = martel;
            var gpib = new kalibrator_martel3001_gpib(allg, 0, 5, 0);
            kalibrieren(new gbl_steuer_kalibrator(allg, gpib), martel);
            gpib.disconnect();

            var ohne_geraet = new kalibrator_martel3001_gpib(allg, 0, 6, 0);
            // connect succeeds even at an empty address, so only get_socket_state shows the
            // missing device.
            Assert.True(ohne_geraet.connect());
            Assert.False(ohne_geraet.get_socket_state()); // an der Adresse antwortet kein Gerät
        }

        [Fact]
        public void unbekanntes_geraet()
        {
            // The cast selects the constructor overload that takes kalibrator_martel3001_gpib,
            // since a bare null would not pick one.
            var kal = new gbl_steuer_kalibrator(allg, (kalibrator_martel3001_gpib)null);
            string idn = "leer";
            Assert.False(kal.connect());
            Assert.False(kal.get_socket_state());
            kal.get_idn(ref idn);
            Assert.Equal("leer", idn);
            Assert.True(double.IsNaN(kal.getStromEingang(1)));
            Assert.True(double.IsNaN(kal.getSpannungEingang(1)));
            kal.setSpannungAusgang(1);
            kal.setStromAusgang(1);
            kal.setOhmAusgang(1);
            kal.setOutputEnable();
            kal.setOutputDisable();
            kal.waitfor();
            kal.reset();
        }
    }
}
