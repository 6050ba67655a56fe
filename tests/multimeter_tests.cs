using System;
using Geraete.Geräteklassen;
using Geraete.Global;
using NationalInstruments.NI4882;
using Pruefsystem_allg;
using Stubs;
using Xunit;

namespace Geraete.Tests
{
    /// <summary>Multimeter über gbl_steuer_multimeter: die Kanäle 108, 106 und 105 werden über gbl_steuer_IO (Matrix und Last) geführt.</summary>
    [de_kultur]
    [Collection("feste_ports")]
    public class multimeter_tests : matrix_io_aufbau
    {
        /// <summary>
        /// Simulated meter: eingang maps a function name such as "VOLT:DC" to the value returned,
        /// funktion and bereich record what was last configured.
        /// </summary>
        private readonly multimeter_modell keithley = new multimeter_modell("KEITHLEY INSTRUMENTS INC.,MODEL 2000,0000000,A01");

        public multimeter_tests()
        {
            // Device.bus is static and shared, so the write is locked and this class is placed in
            // the "feste_ports" collection so tests using address (0,16) do not run in parallel.
            lock (Device.bus) Device.bus[(0, 16)] = keithley;
        }

        [Fact]
        public void keithley_misst_di_do_und_aktor_ueber_die_matrix()
        {
            var kei = new keithley_gpib(0, 16, 0);
            Assert.True(kei.open_socket());
            var dmm = new gbl_steuer_multimeter(kei, io, last);
            keithley.eingang["VOLT:DC"] = 23.5;

            // Sets the digital-input pattern before measuring channel 108; the next assertions
            // show the meter is then routed to BU_0_PIN1 (high) and BU_0_PIN3 (low).
            io.set_bitmuster_DI("11111110", "11111111");
            Assert.Equal(23.5, dmm.get_volt(108, 100));
            Assert.True(verbunden("DMM_U_HI", "BU_0_PIN1") && verbunden("DMM_U_LO", "BU_0_PIN3"));

            // After the outputs change, channel 106 must still read the new value and the meter
            // must not stay on BU_3_PIN4.
            io.set_bitmuster_DO("0xxxxxxx", ref fehler);
            keithley.eingang["VOLT:DC"] = 24.25;
            Assert.Equal(24.25, dmm.get_volt(106, 100, ref fehler));
            Assert.False(verbunden("DMM_U_HI", "BU_3_PIN4"));

            // Channel 105 with range 10 returns the small value unchanged; the meter is again not
            // left on BU_OUT_PIN3.
            keithley.eingang["VOLT:DC"] = 0.125;
            Assert.Equal(0.125, dmm.get_volt(105, 10));
            Assert.False(verbunden("DMM_U_HI", "BU_OUT_PIN3"));
            kei.close_socket();
        }

        [Fact]
        public void keithley_widerstand_und_strom_einzeln_und_fortlaufend()
        {
            var kei = new keithley_gpib(0, 16, 0);
            kei.open_socket();
            var dmm = new gbl_steuer_multimeter(kei, io, last);
            keithley.eingang["RES"] = 1234.5;
            keithley.eingang["CURR:DC"] = 0.0125;
            keithley.eingang["VOLT:DC"] = 5;

            Assert.Equal(1234.5, dmm.get_ohm(0, 10000));
            // false requests a single current reading; it comes back as set in eingang.
            Assert.Equal(0.0125, dmm.get_strom(0, 0.1, false));
            Assert.Equal(5, dmm.get_volt(101, 10));
            // true requests continuous measurement; afterwards the model stays on "CURR:DC", so
            // the next read with range 1 returns the new value 0.5 directly.
            Assert.Equal(0.0125, dmm.get_strom(0, 0.1, true));
            Assert.Equal("CURR:DC", keithley.funktion);
            keithley.eingang["CURR:DC"] = 0.5;
            Assert.Equal(0.5, dmm.get_strom(0, 1, true));
            // Ends the running measurement sequence before the socket is closed.
            dmm.waitfor();
            kei.close_socket();
        }

        [Fact]
        public void keysight_belastet_di_mit_150_ohm_und_filtert_rauschen()
        {
            using var standin = new agilent_multimeter_standin();
            var keysight = new agilent_multimeter("127.0.0.1", standin.port);
            keysight.connect();
            var dmm = new gbl_steuer_multimeter(keysight, io, last);
            standin.dmm.eingang["VOLT:DC"] = 11.5;
            standin.dmm.eingang["RES"] = 470;
            standin.dmm.eingang["CURR:DC"] = 0.02;

            io.set_bitmuster_DI("11111110", "11111111");
            Assert.Equal(11.5, dmm.get_volt(108, 100));
            Assert.True(verbunden("DMM_U_HI", "BU_0_PIN1"));
            Assert.False(verbunden("ELAST_HI", "BU_0_PIN1"));
            Assert.False(last_zustand().ein);
            // While measuring DI channel 108 the load stays switched off, but its conductance is
            // set to 1/150 S, i.e. DI is loaded with 150 Ω, and the load terminal is not connected
            // to the pin.
            Assert.Equal(1.0 / 150, last_zustand().leitwert, 6);

            standin.dmm.eingang["VOLT:DC"] = 0.00008;
            // 0.00008 V with range 1 comes back as 0: the keysight path suppresses readings this
            // close to zero.
            Assert.Equal(0, dmm.get_volt(101, 1));
            Assert.Equal(470, dmm.get_ohm(0, 1000));
            Assert.Equal(0.02, dmm.get_strom(0, 0.1, false));
            keysight.disconnect();
        }

        [Fact]
        public void last_ueber_das_multimeter()
        {
            // The meter is never opened here; only the electronic load is used.
            var dmm = new gbl_steuer_multimeter(new keithley_gpib(0, 16, 0), io, last);
            last_standin.last.quelle_spannung = 24;
            last.set_Widerstand_value(100);
            last.set_Output(false);

            // Current follows from the load's own values: 24 V / 100 Ω = 0.24 A, even while the
            // output is off.
            Assert.Equal(0.24, dmm.get_eLast_strom(), 4);
            // The measured current stays 0 until the load output is switched on, then it is 0.24
            // A.
            Assert.Equal(0, dmm.get_eLast_mess_strom());
            Assert.Equal(24, dmm.get_eLast_spannung(), 4);
            dmm.set_elast_output(true);
            Assert.Equal(0.24, dmm.get_eLast_mess_strom(), 4);
        }
    }

    [de_kultur]
    public class multimeter_ohne_matrix_tests
    {
        [Fact]
        public void multiport_misst_auf_seinen_kanaelen()
        {
            using var standin = new agilent_multiport_standin();
            standin.eingang[105] = 3.3;
            standin.eingang[101] = 220;
            var multiport = new agilent_multiport("127.0.0.1", standin.port);
            multiport.open_socket();
            // The second argument null means no matrix, so channels are measured directly on the
            // multiport.
            var dmm = new gbl_steuer_multimeter(multiport, null);

            Assert.Equal(3.3, dmm.get_volt(105, 10));
            Assert.Equal(0, dmm.get_volt(106, 10));
            Assert.Equal(220, dmm.get_ohm(101, 1000));
            // Current is not supported on the multiport and throws with this exact message.
            Assert.Equal("nicht implementiert", Assert.Throws<Exception>(() => dmm.get_strom(105, 1, false)).Message);
            dmm.waitfor();
            multiport.close_socket();
        }

        [Fact]
        public void raw_steuert_alle_drei_multimeter()
        {
            var keithley = new multimeter_modell("KEITHLEY INSTRUMENTS INC.,MODEL 2000,0000000,A01");
            keithley.eingang["VOLT:DC"] = 1.5;
            keithley.eingang["RES"] = 100;
            keithley.eingang["CURR:DC"] = 0.001;
            lock (Device.bus) Device.bus[(1, 22)] = keithley;
            var kei = new gbl_steuer_multimeter_raw(new keithley_gpib(1, 22, 0));
            kei.connect();
            kei.reset();
            Assert.Equal(1.5, kei.get_volt(101, 10));
            Assert.Equal(100, kei.get_ohm(0, 1000));
            Assert.Equal(0.001, kei.getStromDC(0.01));
            // The range passed to getStromDC is written to the model as the "CURR:DC" range.
            Assert.Equal(0.01, keithley.bereich["CURR:DC"]);
            Assert.Equal(0.001, kei.getStromDC(0.01, 0, true));
            kei.reset();
            // reset returns the model to voltage measurement.
            Assert.Equal("VOLT:DC", keithley.funktion);
            kei.waitfor();
            kei.disconnect();

            using var keysight_standin = new agilent_multimeter_standin();
            // A value just below zero is also suppressed to 0 on the raw keysight path.
            keysight_standin.dmm.eingang["VOLT:DC"] = -0.00009;
            keysight_standin.dmm.eingang["CURR:DC"] = 0.25;
            var keysight = new gbl_steuer_multimeter_raw(new agilent_multimeter("127.0.0.1", keysight_standin.port));
            keysight.connect();
            Assert.Equal(0, keysight.get_spannung_DC(1));
            Assert.Equal(0.25, keysight.getStromDC(1));
            keysight.disconnect();

            using var multiport_standin = new agilent_multiport_standin();
            multiport_standin.eingang[102] = 12.5;
            // Port 201 starts at all zeros; after reset and waitfor it reads "11111111".
            multiport_standin.bytes[201] = 0;
            var multiport = new gbl_steuer_multimeter_raw(new agilent_multiport("127.0.0.1", multiport_standin.port));
            multiport.connect();
            multiport.reset();
            Assert.Equal(12.5, multiport.get_volt(102, 100));
            Assert.Throws<Exception>(() => multiport.getStromDC(1));
            multiport.waitfor();
            Assert.Equal("11111111", multiport_standin.muster(201));
            multiport.disconnect();
        }

        [Fact]
        public void keithley_ohne_antwort_meldet_ungueltigen_messwert()
        {
            // Address (0,17) has no model on the bus and the socket is never opened, so the
            // reading is reported as invalid.
            var nicht_verbunden = new keithley_gpib(0, 17, 0);
            double wert = 0;
            Assert.StartsWith("Ungültiger Messwert", Assert.Throws<Exception>(() => nicht_verbunden.get_spannung_DC(10, ref wert)).Message);

            // With no model at (3,30), open_socket leaves the socket closed; resistance then
            // throws a communication error, while get_strom_multi returns the message as a string
            // instead of throwing.
            var ohne_geraet = new keithley_gpib(3, 30, 0);
            ohne_geraet.open_socket();
            Assert.False(ohne_geraet.get_socket_state());
            Assert.Contains("Fehler bei der Kommunikation", Assert.Throws<Exception>(() => ohne_geraet.get_wiederstand(10, ref wert)).Message);
            Assert.Equal("Ungültiger Messwert", ohne_geraet.get_strom_multi("1"));
        }
    }
}
