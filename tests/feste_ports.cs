using System.Collections.Generic;
using System.Reflection;
using Geraete.Global;
using Xunit;

namespace Geraete.Tests
{
    /// <summary>Tests mit den im Code festen Ports (5025 Last, 9500 Matrix) laufen nacheinander.</summary>
    [CollectionDefinition("feste_ports", DisableParallelization = true)]
    public class feste_ports { }

    public static class pins
    {
        /// <summary>
        /// Die Pinliste des Prüfsystems mit den Nummern aus matrix_pin.get_pin_lxi;
        /// die dort namenlosen Einträge 5 bis 8 sind U3_HI, U3_LO, U4_HI, U4_LO;
        /// der Netzschalter (dort nicht geführt) mit seinen Nummern aus get_pin_sh_sw.
        /// </summary>
        public static List<x_pin> lxi()
        {
            // get_pin_lxi is private, so a renamed or removed method gives null here, and the
            // Invoke below then throws.
            MethodInfo get_pin_lxi = typeof(matrix_pin).GetMethod("get_pin_lxi", BindingFlags.NonPublic | BindingFlags.Instance);
            var pin = new matrix_pin();
            var liste = new List<x_pin> { new x_pin(5, "U3_HI"), new x_pin(6, "U3_LO"), new x_pin(7, "U4_HI"), new x_pin(8, "U4_LO"),
                new x_pin(86, "Switch_VCC"), new x_pin(87, "Switch_GND") };
            var namen = new List<string> { "U1_HI", "U1_LO", "U2_HI", "U2_LO", "DMM_U_LO", "DMM_MA_LO", "DMM_U_HI", "DMM_MA_HI",
                "ELAST_HI", "ELAST_LO", "ELAST_HI_SENS", "ELAST_LO_SENS", "PE_PLÄTTCHEN", "PE_GEWINDE" };
            // For each i from 1 to 5 this adds BU_IN_PINi, BU_OUT_PINi and BU_0_PINi to BU_7_PINi,
            // 10 names each and 50 in all. With the 14 names above and the 6 fixed pins, the list
            // has 70 entries.
            for (int i = 1; i <= 5; i++)
            {
                namen.Add("BU_IN_PIN" + i);
                namen.Add("BU_OUT_PIN" + i);
                for (int bu = 0; bu <= 7; bu++)
                    namen.Add("BU_" + bu + "_PIN" + i);
            }
            foreach (string name in namen)
                liste.Add(new x_pin((int)get_pin_lxi.Invoke(pin, new object[] { name }), name));
            return liste;
        }
    }
}
