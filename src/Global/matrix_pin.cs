/*
 * Maps symbolic pin names to numeric matrix positions. x_pin pairs a number with a name, and
 * matrix_pin holds a list of these together with one of two switching-matrix drivers, chosen by
 * the constructor. get_matrix searches that list ignoring letter case. Two private tables
 * translate fixed names to numbers using exact, case-sensitive comparisons. All three lookups
 * return -1 for a name they do not know.
 */
using System;
using System.Collections.Generic;
using Geraete.Geräteklassen;

namespace Geraete.Global
{
    /// <summary>
    /// A single name-to-number entry; both fields are public and can be changed after construction.
    /// </summary>
    public class x_pin
    {
        /// <summary>
        /// The value get_matrix returns when name matches.
        /// </summary>
        public int nr;
        public string name;

        public x_pin(int nr, string name)
        {
            this.nr = nr;
            this.name = name;
        }
    }

    public class matrix_pin
    {
        /// <summary>
        /// Searched by get_matrix. The parameterless constructor leaves this null, so pins must be
        /// assigned before get_matrix is called, or that call throws.
        /// </summary>
        public List<x_pin> pins;

        /// <summary>
        /// Each constructor stores only its own matrix driver; the other field stays null.
        /// </summary>
        Geräteklassen.matrix_pickering matrix_lxi = null;
        Geräteklassen.matrix_torrara torrara_matrix = null;

        public matrix_pin(Geräteklassen.matrix_pickering matrix, List<x_pin> pins)
        {
            matrix_lxi = matrix;
            this.pins = pins;
        }

        public matrix_pin(matrix_torrara matrix, List<x_pin> pins)
        {
            this.torrara_matrix = matrix;
            this.pins = pins;
        }

        /// <summary>
        /// Leaves pins and both driver fields null.
        /// </summary>
        public matrix_pin() { }

        /// <summary>
        /// Scans pins in list order and returns nr of the first entry whose name matches once both
        /// sides are lowercased, so "u1_hi" finds an entry named "U1_HI". With duplicate names the
        /// earlier entry wins.
        /// </summary>
        public int get_matrix(string name)
        {
            for (int i = 0; i < pins.Count; i++)
            {
                // A null name in the list or a null argument makes ToLower throw.
                if (pins[i].name.ToLower() == name.ToLower())
                    return pins[i].nr;
            }
            // -1 also results for an empty pins list.
            return -1;
        }

        /// <summary>
        /// Fixed name-to-number table using exact, case-sensitive string equality, so "u1_hi" gives
        /// -1 here. The checks run top to bottom and the first match wins. Several names share a
        /// number: DMM_U_LO and DMM_MA_LO both give 9, and each PIN3 of BU_0 to BU_3 shares its
        /// number with a DO minus entry (BU_1_PIN3 and DO2- both give 23). A number therefore
        /// cannot be turned back into a unique name.
        /// </summary>
        int get_pin_sh_sw(string name)
        {
            // Numbers do not follow pin order everywhere. BU_IN_PIN1 gives 18 and BU_IN_PIN2 gives
            // 17, BU_IN_PIN5 jumps to 71, and BU_IN_EW_PIN1 to PIN5 count down from 85 to 81. For
            // sockets BU_4 to BU_7, PIN3 comes from a separate run of 63 to 66 rather than from
            // the socket's own block.
            if (name == "U1_HI")
                return 1;
            else if (name == "U1_LO")
                return 2;
            else if (name == "U2_HI")
                return 3;
            else if (name == "U2_LO")
                return 4;
            else if (name == "U3_HI")
                return 5;
            else if (name == "U3_LO")
                return 6;
            else if (name == "U4_HI")
                return 7;
            else if (name == "U4_LO")
                return 8;
            else if (name == "DMM_U_LO")
                return 9;
            else if (name == "DMM_MA_LO")
                return 9;
            else if (name == "DMM_U_HI")
                return 10;
            else if (name == "DMM_MA_HI")
                return 11;
            else if (name == "ELAST_HI")
                return 12;
            else if (name == "ELAST_LO")
                return 13;
            else if (name == "Reserve_15")
                return 15;
            else if (name == "Reserve_16")
                return 16;
            else if (name == "BU_IN_PIN1")
                return 18;
            else if (name == "BU_IN_PIN2")
                return 17;
            else if (name == "BU_IN_PIN3")
                return 20;
            else if (name == "BU_IN_PIN4")
                return 19;
            else if (name == "BU_IN_PIN5")
                return 71;
            else if (name == "DO1-")
                return 21;
            else if (name == "DO1+")
                return 22;
            else if (name == "DO2-")
                return 23;
            else if (name == "DO2+")
                return 24;
            else if (name == "DO3-")
                return 25;
            else if (name == "DO3+")
                return 26;
            else if (name == "DO4-")
                return 27;
            else if (name == "DO4+")
                return 28;
            else if (name == "PE_PLÄTTCHEN")
                return 29;
            else if (name == "PE_GEWINDE")
                return 30;
            else if (name == "BU_0_PIN1")
                return 34;
            else if (name == "BU_0_PIN2")
                return 31;
            else if (name == "BU_0_PIN3")
                return 21;
            else if (name == "BU_0_PIN4")
                return 33;
            else if (name == "BU_0_PIN5")
                return 32;
            else if (name == "BU_1_PIN1")
                return 38;
            else if (name == "BU_1_PIN2")
                return 35;
            else if (name == "BU_1_PIN3")
                return 23;
            else if (name == "BU_1_PIN4")
                return 37;
            else if (name == "BU_1_PIN5")
                return 36;
            else if (name == "BU_2_PIN1")
                return 42;
            else if (name == "BU_2_PIN2")
                return 39;
            else if (name == "BU_2_PIN3")
                return 25;
            else if (name == "BU_2_PIN4")
                return 41;
            else if (name == "BU_2_PIN5")
                return 40;
            else if (name == "BU_3_PIN1")
                return 46;
            else if (name == "BU_3_PIN2")
                return 43;
            else if (name == "BU_3_PIN3")
                return 27;
            else if (name == "BU_3_PIN4")
                return 45;
            else if (name == "BU_3_PIN5")
                return 44;
            else if (name == "BU_4_PIN1")
                return 50;
            else if (name == "BU_4_PIN2")
                return 47;
            else if (name == "BU_4_PIN3")
                return 63;
            else if (name == "BU_4_PIN4")
                return 49;
            else if (name == "BU_4_PIN5")
                return 48;
            else if (name == "BU_5_PIN1")
                return 54;
            else if (name == "BU_5_PIN2")
                return 51;
            else if (name == "BU_5_PIN3")
                return 64;
            else if (name == "BU_5_PIN4")
                return 53;
            else if (name == "BU_5_PIN5")
                return 52;
            else if (name == "BU_6_PIN1")
                return 58;
            else if (name == "BU_6_PIN2")
                return 55;
            else if (name == "BU_6_PIN3")
                return 65;
            else if (name == "BU_6_PIN4")
                return 57;
            else if (name == "BU_6_PIN5")
                return 56;
            else if (name == "BU_7_PIN1")
                return 62;
            else if (name == "BU_7_PIN2")
                return 59;
            else if (name == "BU_7_PIN3")
                return 66;
            else if (name == "BU_7_PIN4")
                return 61;
            else if (name == "BU_7_PIN5")
                return 60;
            else if (name == "BU_OUT_PIN1")
                return 74;
            else if (name == "BU_OUT_PIN2")
                return 73;
            else if (name == "BU_OUT_PIN3")
                return 76;
            else if (name == "BU_OUT_PIN4")
                return 75;
            else if (name == "BU_OUT_PIN5")
                return 72;
            else if (name == "BU_IN_EW_PIN5")
                return 81;
            else if (name == "BU_IN_EW_PIN4")
                return 82;
            else if (name == "BU_IN_EW_PIN3")
                return 83;
            else if (name == "BU_IN_EW_PIN2")
                return 84;
            else if (name == "BU_IN_EW_PIN1")
                return 85;
            else if (name == "Switch_VCC")
                return 86;
            else if (name == "Switch_GND")
                return 87;
            else
                return -1;
        }

        /// <summary>
        /// Second fixed table, also exact and case-sensitive, with the first match winning and -1
        /// otherwise. It has ELAST_HI_SENS and ELAST_LO_SENS, which the other table lacks. It has
        /// no U3, U4, DO, Reserve, Switch or BU_IN_EW names, so those give -1 here. DMM_U_LO and
        /// DMM_MA_LO get separate numbers here, 123 and 124.
        /// </summary>
        int get_pin_lxi(string name)
        {
            // The socket entries form a regular run. BU_IN_PINk gives 10 + k, BU_OUT_PINk gives 15
            // + k, and BU_n_PINk gives 21 + 5n + (k - 1), so BU_2_PIN3 = 21 + 10 + 2 = 33 and
            // BU_7_PIN5 = 60. PE_PLÄTTCHEN and PE_GEWINDE follow at 61 and 62, and names must
            // match including the Ä.
            if (name == "U1_HI") return 125;
            else if (name == "U1_LO") return 126;
            else if (name == "U2_HI") return 127;
            else if (name == "U2_LO") return 128;
            else if (name == "") return 5;
            else if (name == "") return 6;
            else if (name == "") return 7;
            else if (name == "") return 8;
            else if (name == "DMM_U_LO") return 123;
            else if (name == "DMM_MA_LO") return 124;
            else if (name == "DMM_U_HI") return 122;
            else if (name == "DMM_MA_HI") return 121;
            else if (name == "ELAST_HI") return 131;
            else if (name == "ELAST_LO") return 133;
            else if (name == "ELAST_HI_SENS") return 130;
            else if (name == "ELAST_LO_SENS") return 132;
            else if (name == "BU_IN_PIN1") return 11;
            else if (name == "BU_IN_PIN2") return 12;
            else if (name == "BU_IN_PIN3") return 13;
            else if (name == "BU_IN_PIN4") return 14;
            else if (name == "BU_IN_PIN5") return 15;
            else if (name == "BU_OUT_PIN1") return 16;
            else if (name == "BU_OUT_PIN2") return 17;
            else if (name == "BU_OUT_PIN3") return 18;
            else if (name == "BU_OUT_PIN4") return 19;
            else if (name == "BU_OUT_PIN5") return 20;
            else if (name == "BU_0_PIN1") return 21;
            else if (name == "BU_0_PIN2") return 22;
            else if (name == "BU_0_PIN3") return 23;
            else if (name == "BU_0_PIN4") return 24;
            else if (name == "BU_0_PIN5") return 25;
            else if (name == "BU_1_PIN1") return 26;
            else if (name == "BU_1_PIN2") return 27;
            else if (name == "BU_1_PIN3") return 28;
            else if (name == "BU_1_PIN4") return 29;
            else if (name == "BU_1_PIN5") return 30;
            else if (name == "BU_2_PIN1") return 31;
            else if (name == "BU_2_PIN2") return 32;
            else if (name == "BU_2_PIN3") return 33;
            else if (name == "BU_2_PIN4") return 34;
            else if (name == "BU_2_PIN5") return 35;
            else if (name == "BU_3_PIN1") return 36;
            else if (name == "BU_3_PIN2") return 37;
            else if (name == "BU_3_PIN3") return 38;
            else if (name == "BU_3_PIN4") return 39;
            else if (name == "BU_3_PIN5") return 40;
            else if (name == "BU_4_PIN1") return 41;
            else if (name == "BU_4_PIN2") return 42;
            else if (name == "BU_4_PIN3") return 43;
            else if (name == "BU_4_PIN4") return 44;
            else if (name == "BU_4_PIN5") return 45;
            else if (name == "BU_5_PIN1") return 46;
            else if (name == "BU_5_PIN2") return 47;
            else if (name == "BU_5_PIN3") return 48;
            else if (name == "BU_5_PIN4") return 49;
            else if (name == "BU_5_PIN5") return 50;
            else if (name == "BU_6_PIN1") return 51;
            else if (name == "BU_6_PIN2") return 52;
            else if (name == "BU_6_PIN3") return 53;
            else if (name == "BU_6_PIN4") return 54;
            else if (name == "BU_6_PIN5") return 55;
            else if (name == "BU_7_PIN1") return 56;
            else if (name == "BU_7_PIN2") return 57;
            else if (name == "BU_7_PIN3") return 58;
            else if (name == "BU_7_PIN4") return 59;
            else if (name == "BU_7_PIN5") return 60;
            else if (name == "PE_PLÄTTCHEN") return 61;
            else if (name == "PE_GEWINDE") return 62;
            else return -1;
        }
    }
}
