/*
 * Checks which crosspoints gbl_steuer_IO closes on a Torrara matrix for each switching command,
 * using the setup and the verbunden helper from matrix_io_aufbau. xUnit builds a new instance per
 * test, so each test starts from a fresh matrix and load. Pin pairs are asserted by name for
 * supply in normal and reversed polarity, overvoltage series wiring, and DI and DO port patterns.
 * The tests also cover the voltage and current measuring paths, the load state read back from
 * kikusui_lxi_standin, and resets that leave no crosspoint closed.
 */
using System;
using System.Linq;
using Xunit;

namespace Geraete.Tests
{
    [de_kultur]
    [Collection("feste_ports")]
    public class io_matrix_tests : matrix_io_aufbau
    {
        [Fact]
        public void modulversorgung_ein_verpolt_aus()
        {
            // The second and fourth arguments choose polarity. With false, U1 goes to pins 1/2 and
            // U2 to pins 3/4 straight; with true, HI and LO are swapped on each pair.
            io.set_modul_versorgung(true, false, true, false);
            Assert.True(verbunden("U1_HI", "BU_IN_PIN1") && verbunden("U1_LO", "BU_IN_PIN2"));
            Assert.True(verbunden("U2_HI", "BU_IN_PIN3") && verbunden("U2_LO", "BU_IN_PIN4"));

            io.set_modul_versorgung(true, true, true, true);
            Assert.True(verbunden("U1_HI", "BU_IN_PIN2") && verbunden("U1_LO", "BU_IN_PIN1"));
            Assert.True(verbunden("U2_HI", "BU_IN_PIN4") && verbunden("U2_LO", "BU_IN_PIN3"));
            // The straight links must be opened when reversing, not left closed beside the swapped
            // ones.
            Assert.False(verbunden("U1_HI", "BU_IN_PIN1") || verbunden("U2_HI", "BU_IN_PIN3"));

            // With both supplies off, no crosspoint may remain closed at all.
            io.set_modul_versorgung(false, false, false, false);
            Assert.Empty(matrix_standin.geschlossen());
        }

        [Fact]
        public void ueberspannung_legt_u3_und_u4_in_reihe()
        {
            // With overvoltage, U3 and U4 are wired in series between each supply's LO and the
            // module pin instead of a direct LO link.
            io.set_modul_versorgung_valdalio2_uberspannung(true, true);
            Assert.True(verbunden("U1_HI", "BU_IN_PIN1") && verbunden("U1_LO", "U3_HI") && verbunden("U3_LO", "BU_IN_PIN2"));
            Assert.True(verbunden("U2_HI", "BU_IN_PIN3") && verbunden("U2_LO", "U4_HI") && verbunden("U4_LO", "BU_IN_PIN4"));
            io.set_modul_versorgung_valdalio2_uberspannung(false, false);
            Assert.Empty(matrix_standin.geschlossen());
        }

        [Fact]
        public void di_muster_mit_messung_und_belastung()
        {
            io.set_modul_versorgung(true, false, true, false);
            // The single 0 in the first pattern selects port 0 here, so only BU_0 gets U2_HI on
            // pin 4 and BU_1 stays open.
            io.set_bitmuster_DI("11111110", "11111111", true);
            Assert.True(verbunden("U2_HI", "BU_0_PIN4"));
            // The DI pattern also ties U1_LO to U2_LO.
            Assert.True(verbunden("U1_LO", "U2_LO"));
            Assert.False(verbunden("U2_HI", "BU_1_PIN4"));

            // The voltmeter goes across pins 1 and 3 of the selected DI port.
            io.set_Xport_DI_OUT_Spannungsmessung();
            Assert.True(verbunden("DMM_U_HI", "BU_0_PIN1") && verbunden("DMM_U_LO", "BU_0_PIN3"));

            // The 150 load is switched onto the same pins as the voltmeter, with modus_cr set and
            // conductance 1/150, about 0.006667, checked to six places.
            io.setDI_belastung_150(true);
            Assert.True(verbunden("ELAST_HI", "BU_0_PIN1") && verbunden("ELAST_LO", "BU_0_PIN3"));
            Assert.True(last_zustand().ein && last_zustand().modus_cr);
            Assert.Equal(1.0 / 150, last_zustand().leitwert, 6);
            io.setDI_belastung_150(false);
            Assert.False(last_zustand().ein);
            Assert.False(verbunden("ELAST_HI", "BU_0_PIN1"));

            // The current path replaces the direct U2_HI link by putting DMM_MA in series between
            // U2_HI and pin 4. Switching it off restores both that link and U2_HI to BU_IN_PIN3.
            io.set_strom_di_eingang(true);
            Assert.False(verbunden("U2_HI", "BU_0_PIN4"));
            Assert.True(verbunden("DMM_MA_LO", "BU_0_PIN4") && verbunden("DMM_MA_HI", "U2_HI"));
            io.set_strom_di_eingang(false);
            Assert.True(verbunden("U2_HI", "BU_0_PIN4") && verbunden("U2_HI", "BU_IN_PIN3"));
            Assert.False(verbunden("DMM_MA_HI", "U2_HI") || verbunden("DMM_MA_LO", "BU_0_PIN4"));

            // reset_Xports_DI removes the DI measuring paths but keeps the module supply.
            io.reset_Xports_DI();
            Assert.False(verbunden("DMM_U_HI", "BU_0_PIN1"));
            Assert.True(verbunden("U1_HI", "BU_IN_PIN1"));
        }

        /// <summary>
        /// Each row gives the port selection, the slave and master flags, a pin that must end up on
        /// the DI-OUT rail and a pin that must be fed from U2_HI. The two Alle rows show that typ=0
        /// and typ=1 pick different pins.
        /// </summary>
        [Theory]
        [InlineData("X0", false, true, "BU_0_PIN1", "BU_0_PIN2")]
        [InlineData("X6", true, false, "BU_6_PIN5", "BU_6_PIN4")]
        [InlineData("Alle_typ=0", false, false, "BU_0_PIN5", "BU_7_PIN2")]
        [InlineData("Alle_typ=1", false, false, "BU_7_PIN1", "BU_4_PIN4")]
        public void di_ports_master_slave(string port, bool slave, bool master, string aus, string ein)
        {
            io.set_Xport_DI_(port, slave, master);
            Assert.True(verbunden("U2_HI", ein));
            // The pin that is not fed is compared by rail with DI-OUT through get_y, so the test
            // does not depend on which rail number was chosen.
            Assert.Equal(matrix.get_y("DI-OUT"), matrix.get_y(pinliste.First(p => p.name == aus).nr));
            Assert.False(verbunden("U2_HI", aus));
        }

        [Fact]
        public void do_muster_spannung_und_laststrom()
        {
            // Before any DO pattern is set, the call throws and leaves the checked text in fehler.
            Assert.Throws<Exception>(() => io.set_Xport_DO_Spannungsmessung(true, ref fehler));
            Assert.Equal("Interner Fehler, in set_Xport_DO_Strommessung", fehler);
            // This pattern is refused with an exception, while 0xx0xxxx below is accepted.
            Assert.Throws<Exception>(() => io.set_bitmuster_DO("0xxx0xxx", ref fehler));

            // The accepted pattern links BU_3 to BU_0 on pins 4 and 3. The measurements that
            // follow use BU_3 for voltage and BU_0 for the load.
            io.set_bitmuster_DO("0xx0xxxx", ref fehler);
            Assert.True(verbunden("BU_3_PIN4", "BU_0_PIN4") && verbunden("BU_3_PIN3", "BU_0_PIN3"));
            Assert.False(verbunden("BU_1_PIN4", "BU_0_PIN4"));

            io.set_Xport_DO_Spannungsmessung(true, ref fehler);
            Assert.True(verbunden("DMM_U_HI", "BU_3_PIN4") && verbunden("DMM_U_LO", "BU_3_PIN3"));
            io.set_Xport_DO_Spannungsmessung(false, ref fehler);
            Assert.False(verbunden("DMM_U_HI", "BU_3_PIN4"));

            // set_portLast(150) returns true and puts the load across pins 4 and 3 of port 0.
            Assert.True(io.set_portLast(150, ref fehler));
            Assert.True(verbunden("ELAST_HI", "BU_0_PIN4") && verbunden("ELAST_LO", "BU_0_PIN3"));
            Assert.True(last_zustand().ein);
            Assert.Equal(1.0 / 150, last_zustand().leitwert, 6);
            io.reset_Lastwiderst();
            Assert.False(last_zustand().ein);
            // The matrix link of the load is checked only after set_Xport_DO_Strommessung(false);
            // reset_Lastwiderst is checked only for turning the load off.
            io.set_Xport_DO_Strommessung(false, ref fehler);
            Assert.False(verbunden("ELAST_HI", "BU_0_PIN4"));

            // A 1 in the first position drops the BU_3 to BU_0 link again.
            io.set_bitmuster_DO("1xxxxxxx", ref fehler);
            Assert.False(verbunden("BU_3_PIN4", "BU_0_PIN4"));
            io.reset_Xport_DO();
            Assert.Empty(matrix_standin.geschlossen());
        }

        [Fact]
        public void messwege_strom_und_spannung_am_aktor()
        {
            // Called before set_modul_versorgung, this throws and sets fehler to the checked text.
            Assert.Throws<Exception>(() => io.set_spannung_messung_aktor(true, ref fehler));
            Assert.Equal("Interner Fehler, in set_spannung_messungaktor", fehler);
            io.set_modul_versorgung(true, false, true, false);

            // The sensor current path opens U1_HI to BU_IN_PIN1 and puts DMM_MA in its place.
            io.set_strom_messung_sensor(true);
            Assert.True(verbunden("DMM_MA_HI", "U1_HI") && verbunden("DMM_MA_LO", "BU_IN_PIN1"));
            Assert.False(verbunden("U1_HI", "BU_IN_PIN1"));
            io.set_strom_messung_sensor(false);
            Assert.True(verbunden("U1_HI", "BU_IN_PIN1"));
            Assert.False(verbunden("DMM_MA_HI", "U1_HI") || verbunden("DMM_MA_LO", "BU_IN_PIN1"));

            io.set_strom_messung_aktor(true);
            Assert.True(verbunden("DMM_MA_HI", "U2_HI") && verbunden("DMM_MA_LO", "BU_IN_PIN3"));
            Assert.False(verbunden("U2_HI", "BU_IN_PIN3"));
            io.set_modul_versorgung(true, false, true, false); // beendet die Strommessung
            Assert.True(verbunden("U2_HI", "BU_IN_PIN3"));
            Assert.False(verbunden("DMM_MA_LO", "BU_IN_PIN3"));

            io.set_spannung_messung_aktor(true, ref fehler);
            Assert.True(verbunden("DMM_U_HI", "BU_IN_PIN3") && verbunden("DMM_U_LO", "BU_IN_PIN4"));
            io.set_spannung_messung_aktor(false, ref fehler);
            Assert.False(verbunden("DMM_U_HI", "BU_IN_PIN3"));

            // The forwarding variant measures on the BU_OUT pins instead of BU_IN.
            io.set_spannung_messung_aktor_weiterleitung(true, ref fehler);
            Assert.True(verbunden("DMM_U_HI", "BU_OUT_PIN3") && verbunden("DMM_U_LO", "BU_OUT_PIN4"));
            io.set_spannung_messung_aktor_weiterleitung(false, ref fehler);
            Assert.False(verbunden("DMM_U_HI", "BU_OUT_PIN3"));

            // reset_IO clears every crosspoint, the supply included.
            io.reset_IO();
            Assert.Empty(matrix_standin.geschlossen());
        }

        [Fact]
        public void nullvolt_bruecke_ohm_pruefung_und_netzschalter()
        {
            // false closes the U1_LO to U2_LO bridge and true opens it.
            io.set_null_volt_bruecke(false);
            Assert.True(verbunden("U1_LO", "U2_LO"));
            io.set_null_volt_bruecke(true);
            Assert.False(verbunden("U1_LO", "U2_LO"));

            // The ohm check puts the voltmeter leads across both grounds; switching it off leaves
            // nothing closed.
            io.set_null_volt_ohm_check(true);
            Assert.True(verbunden("DMM_U_LO", "U1_LO") && verbunden("DMM_U_HI", "U2_LO"));
            io.set_null_volt_ohm_check(false);
            Assert.Empty(matrix_standin.geschlossen());

            // The power switch connects U1_HI to Switch_VCC and U1_LO to Switch_GND.
            io.set_power_switch(true);
            Assert.True(verbunden("U1_HI", "Switch_VCC") && verbunden("U1_LO", "Switch_GND"));
            io.set_power_switch(false);
            Assert.Empty(matrix_standin.geschlossen());
        }
    }
}
