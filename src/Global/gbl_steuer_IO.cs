using Pickering.Picmlx.Interop;
using System;
using System.Linq;
using Geraete.Geräteklassen;
using Pruefsystem_allg;

namespace Geraete.Global
{
    /// <summary>
    /// Besides references to its collaborators, its own state is the two load tables, modul_typ and
    /// the two current-measurement flags; every switching action is forwarded to agi_io, matrix or
    /// last.
    /// </summary>
    public class gbl_steuer_IO
    {

        /// <summary>
        /// Lines of the config entry Pruef_werte_MVK, split on ';' by get_Last_multiport: field 1
        /// holds the load value and fields 2 to 6 the five pattern characters. Used for modul_typ
        /// 0, 1, 5, 6, 7 and 8.
        /// </summary>
        string[] MVK_Last;
        /// <summary>
        /// Same layout as MVK_Last, read from Pruef_werte_IDA; used for modul_typ 2, 3 and 4.
        /// </summary>
        string[] IDA_Last;

        /// <summary>
        /// Multiport backend, set only by the first constructor. As the patterns in this class use
        /// them, port 201 carries DO_3..DO_0 at indices 0 to 3 and the supplies at 4 to 7; port 202
        /// carries the programmer enables at 0 and 1, the zero-volt bridge at 2 and the load at 3
        /// to 7; ports 301 and 302 carry the DI channels.
        /// </summary>
        agilent_multiport agi_io;
        /// <summary>
        /// Switching-matrix backend, set only by the second constructor. Rows are found either by a
        /// name given with set_y_name or by an X pin, and the code treats a get_y result of -1 as a
        /// missing row where it checks.
        /// </summary>
        gbl_steuer_matrix matrix;
        /// <summary>
        /// Electronic load paired with the matrix and set only by the second constructor.
        /// Matrix-path code calls it after checking matrix rather than last, so both must be passed
        /// together.
        /// </summary>
        gbl_steuer_last last;
        /// <summary>
        /// Set to true by set_strom_messung_aktor(true) before any link is checked, so even when no
        /// actuator link is found, and cleared by set_strom_messung_aktor(false).
        /// </summary>
        bool dmm_strom_aktor;
        /// <summary>
        /// Set by set_strom_messung_sensor(true) only after it has rerouted a sensor supply link
        /// through the DMM; cleared at the start of the false call.
        /// </summary>
        bool dmm_strom_sensor;

        allgemein allg;
        file_handler FileHdl;
        /// <summary>
        /// Selects the load table in get_Last_multiport. Values 0 to 8 all map to one of the two
        /// tables; any other value finds no table and yields "error".
        /// </summary>
        int modul_typ;


        /// <summary>
        /// Multiport setup: matrix and last stay null, so every matrix branch is skipped.
        /// set_Xport_DO_Spannungsmessung, set_Xport_DO_Strommessung and both set_spannung_messung_*
        /// methods throw with this setup.
        /// </summary>
        public gbl_steuer_IO(allgemein allg, file_handler FileHdl, int modul_typ, agilent_multiport agi_io)
        {
            this.agi_io = null;
            matrix = null;
            last = null;

            dmm_strom_aktor = false;
            dmm_strom_sensor = false;

            this.allg = allg;
            this.FileHdl = FileHdl;
            this.agi_io = agi_io;
            this.modul_typ = modul_typ;

            // The tables are loaded before anything can call set_portLast; an exception from
            // read_config leaves the constructor.
            lade_lastwiderstände();
            allg.debug_log += "gbl_steuer_IO,  INIT()";
        }


        /// <summary>
        /// Matrix setup: agi_io stays null, so the multiport branches are skipped. last must be
        /// supplied because matrix-path code calls it without a check of its own.
        /// </summary>
        public gbl_steuer_IO(allgemein allg, file_handler FileHdl, int modul_typ, gbl_steuer_matrix matrix, gbl_steuer_last last)
        {
            agi_io = null;
            this.matrix = null;
            this.last = null;

            dmm_strom_aktor = false;
            dmm_strom_sensor = false;

            this.matrix = matrix;
            this.last = last;
            this.allg = allg;
            this.FileHdl = FileHdl;
            this.modul_typ = modul_typ;

            lade_lastwiderstände();
            // Runs after all fields are assigned, so the matrix is reset before first use; a null
            // matrix argument throws NullReferenceException here.
            matrix.reset_matrix();
            allg.debug_log += "gbl_steuer_IO,  INIT()";
        }

        /// <summary>
        /// Both tables are read whatever modul_typ is; read_config is called with true and the
        /// entry name, and the returned arrays are stored.
        /// </summary>
        private void lade_lastwiderstände()
        {
            MVK_Last = FileHdl.read_config(true, "Pruef_werte_MVK");
            IDA_Last = FileHdl.read_config(true, "Pruef_werte_IDA");
        }


        /// <summary>
        /// Walks the table chosen by modul_typ and takes the first row whose field 1 equals
        /// last_wert. It returns fields 6, 5, 4, 3 and 2 joined in that order. Example: the row
        /// "r;150;1;0;1;1;0" with last_wert 150 gives "0"+"1"+"1"+"0"+"1" = "01101". A later row
        /// with the same value is never reached. No match, or a modul_typ in neither group, returns
        /// "error".
        /// </summary>
        private string get_Last_multiport(double last_wert)
        {
            if(modul_typ==0|modul_typ==1|modul_typ==5|modul_typ==6|modul_typ==7|modul_typ==8)
            {
                for (int i = 0; i < MVK_Last.Count(); i++)
                {
                    string[] data = MVK_Last[i].Split(';');
                    // The dot is turned into a comma before parsing with the current culture, so
                    // the text is read as a decimal-comma number. A non-numeric field 1 throws
                    // FormatException. A row with fewer than two fields throws here, and a
                    // matching row with fewer than seven throws on the next line.
                    double wert = double.Parse(data[1].Replace('.', ','), System.Globalization.NumberStyles.Any);
                    // The comparison is exact double equality: 150 matches "150", but 150.0001
                    // does not.
                    if (last_wert == wert) { return data[6] + data[5] + data[4] + data[3] + data[2]; }
                }
            }

            if (modul_typ == 2 | modul_typ == 3|modul_typ==4)
            {
                for (int i = 0; i < IDA_Last.Count(); i++)
                {
                    string[] data = IDA_Last[i].Split(';');
                    double wert = double.Parse(data[1].Replace('.', ','), System.Globalization.NumberStyles.Any);
                    if (last_wert == wert) { return data[6] + data[5] + data[4] + data[3] + data[2]; }
                }
            }

            // Sentinel string that set_portLast turns into an exception.
            return "error";
        }


        public void reset_IO()
        {
            // Each backend is checked on its own; reset_multiport and reset_matrix do the actual
            // work.
            if(agi_io!=null){ agi_io.reset_multiport(); }
            if (matrix != null) { matrix.reset_matrix(); }
        }

        public void reset_Xport_DO()
        {
            if (agi_io != null)
            {
                // Writes '1' to positions 0 to 3 of port 201, which set_Xport_DO maps to
                // DO_3..DO_0, and 'x' to positions 4 to 7, which set_modul_versorgung uses for the
                // supplies.
                agi_io.set_multiport("1111xxxx", 201);               
            }
            if (matrix != null)
            {
                // On the matrix path the call is reset_ports_unwichtig, the same one used by
                // reset_Xports_DI, set_bitmuster_DI and set_bitmuster_DO.
                matrix.reset_ports_unwichtig();
            }
        }

        public void reset_Lastwiderst()
        {
            if (agi_io != null)
            {
                // All eight positions of port 202 become '1'. This also sets the programmer
                // positions 0 and 1 as proger_reset does, and the bridge position 2 as
                // set_null_volt_bruecke(false) does.
                agi_io.set_multiport("11111111", 202);
            }
            if(matrix!=null)
            {
                // Guarded by the matrix check but calls last; only the load output is switched off
                // here.
                last.set_Output(false);
            }
        }


        public void reset_Xports_DI()
        {
            if (agi_io != null)
            {
                // Both DI ports go to all '1', which selects no DI channel, since set_bitmuster_DI
                // and set_Xport_DI_ use '0' to select one.
                agi_io.set_multiport("11111111", 301);
                agi_io.set_multiport("11111111", 302);
            }
            if (matrix != null)
            {
                matrix.reset_ports_unwichtig();
            }

        }


        /// <summary>
        /// Needs the matrix backend and two rows named by earlier calls: DI-IN from
        /// set_bitmuster_DI or set_Xport_DI_, and Aktor_Plus from set_modul_versorgung. With messen
        /// true, U2_HI is taken off the DI-IN row and the DMM current input is placed between the
        /// Aktor_Plus row, which carries U2_HI, and the DI-IN row. The input current then flows
        /// from DMM_MA_HI to DMM_MA_LO.
        /// </summary>
        public void set_strom_di_eingang(bool messen)
        {
            if(messen)
            {
                int y1 = matrix.get_y("DI-IN");
                int y2=matrix.get_y("Aktor_Plus");

                // If no DI-IN row exists, nothing is switched.
                if (y1!=-1)
                {                   
                    // U2_HI is opened first, so once DMM_MA_LO and DMM_MA_HI are closed the DI
                    // input is fed only through the meter.
                    matrix.set_port(y1, matrix.get_x_pin("U2_HI"), false);

                    matrix.set_port(y1, matrix.get_x_pin("DMM_MA_LO"), true);

                    int y3 = matrix.get_free_y();
                    int x1 = matrix.get_x_pin("U2_HI");
                   

                    matrix.set_port(y2, matrix.get_x_pin("DMM_MA_HI"), true);
                }
            }
            else
            {
                // Reverses the messen path: U2_HI goes back onto DI-IN and DMM_MA_LO comes off it.
                int y1 = matrix.get_y("DI-IN");

                matrix.set_port(y1, matrix.get_x_pin("U2_HI"), true);
                matrix.set_port(y1, matrix.get_x_pin("DMM_MA_LO"), false);

                // The row with the meter high side is looked up by the number 121, not by the
                // Aktor_Plus name. Both DMM_MA_HI and DMM_MA_LO are opened on it in one call.
                int y2 = matrix.get_y(121);
                matrix.set_port(y2, matrix.get_x_pin("DMM_MA_HI"), matrix.get_x_pin("DMM_MA_LO"), false);

            }

        }
        /// <summary>
        /// Runs the two-pattern overload first, so rows are allocated and named. Only then does it
        /// look up DI-IN by that name and put U2_HI on it when extern_Aktor_Spannung is true. On
        /// the multiport backend the flag has no effect.
        /// </summary>
        public void set_bitmuster_DI(string muster301,string muster302, Boolean extern_Aktor_Spannung)
        {
            // Every trace in this class extends allg.debug_log by string concatenation.
            allg.debug_log += "set_bitmuster_DI,  muster301: " + muster301 + ", muster301: " +muster302+"  extern_Aktor: "+ extern_Aktor_Spannung;

            set_bitmuster_DI(muster301, muster302);

            if (matrix != null & extern_Aktor_Spannung == true)
            {
                int y = matrix.get_y("DI-IN");
                
                matrix.set_port(y, matrix.get_x_pin("U2_HI"), true);
                allg.debug_log += "set_bitmuster_DI, matrix.set_port TURE y="+y+"|"+matrix.get_x_pin("U2_HI");

            }
        }


        /// <summary>
        /// Each pattern has eight characters, and '0' selects a channel; any other character leaves
        /// it unswitched. Indices 7 and 6 of muster301 are the two channels of BU_0, 5 and 4 those
        /// of BU_1, down to 1 and 0 for BU_3; muster302 does the same for BU_4 to BU_7. On the
        /// matrix path a pattern shorter than eight characters throws IndexOutOfRangeException.
        /// </summary>
        public void set_bitmuster_DI(string muster301, string muster302)
        {
            if (agi_io != null)
            {               
                     // The patterns go to ports 301 and 302 unchanged, with the same '0' meaning.
                     agi_io.set_multiport(muster301, 301);
                     agi_io.set_multiport(muster302, 302);                
            }
            if (matrix != null)
            {
                // Ports are cleared and the U1_LO–U2_LO bridge is closed before any free row is
                // requested, so get_free_y sees the state after that clearing.
                matrix.reset_ports_unwichtig();
                set_null_volt_bruecke(false);

                // Three rows are taken: y1 becomes DI-OUT, y3 DI-IN and y2 DI-0V, but the names
                // are assigned only after all channels are set.
                int y1 = matrix.get_free_y();
                int y3 = matrix.get_free_y_2();
                int y2 = matrix.get_free_y_3();


                // U2_HI goes onto the DI-IN row whether or not any channel is selected.
                matrix.set_port(y3, matrix.get_x_pin("U2_HI"), true);


                // The first channel of a connector uses PIN1 on DI-OUT and PIN4 on DI-IN, and the
                // second uses PIN5 and PIN2; both share PIN3 on DI-0V. Example: muster301
                // "11111110" selects only index 7 and closes BU_0_PIN1, BU_0_PIN4 and BU_0_PIN3.
                if (muster301[7] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_0_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN3"), true); }
                if (muster301[6] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_0_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN3"), true); }

                if (muster301[5] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_1_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN3"), true); }
                if (muster301[4] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_1_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN3"), true); }

                if (muster301[3] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_2_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN3"), true); }
                if (muster301[2] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_2_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN3"), true); }

                if (muster301[1] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_3_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN3"), true); }
                if (muster301[0] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_3_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN3"), true); }


                // muster302 follows the same index scheme for BU_4 to BU_7, with index 7 as the
                // PIN1/PIN4 channel of BU_4.
                if (muster302[7] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_4_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN3"), true); }
                if (muster302[6] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_4_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN3"), true); }

                if (muster302[5] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_5_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN3"), true); }
                if (muster302[4] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_5_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN3"), true); }

                if (muster302[3] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_6_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN3"), true); }
                if (muster302[2] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_6_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN3"), true); }

                if (muster302[1] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN1"), true); matrix.set_port(y3, matrix.get_x_pin("BU_7_PIN4"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN3"), true); }
                if (muster302[0] == '0') { matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN5"), true); matrix.set_port(y3, matrix.get_x_pin("BU_7_PIN2"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN3"), true); }

                // setDI_belastung_150, set_Xport_DI_OUT_Spannungsmessung, set_strom_di_eingang and
                // the extern_Aktor_Spannung overload look these names up later.
                matrix.set_y_name(y3, "DI-IN");
                matrix.set_y_name(y1, "DI-OUT");
                matrix.set_y_name(y2, "DI-0V");
                // The 100 ms wait runs only on the matrix path, after all switching and naming.
                System.Threading.Thread.Sleep(100);
            }

        }


        /// <summary>
        /// Takes a pattern for the four DO positions: either four characters, or eight with 'x' in
        /// positions 4 to 7. Index 3 is DO_0/BU_0 and index 0 is DO_3/BU_3. Example: "0110" becomes
        /// "0110xxxx" on port 201, and on the matrix it connects BU_0 and BU_3 while opening BU_1
        /// and BU_2.
        /// </summary>
        public bool set_bitmuster_DO(string muster_201, ref string error)
        {
            // A length of four or less skips the index checks. A length of 5 to 7 makes the check
            // read past the end and throw IndexOutOfRangeException. A length below four fails
            // later in Substring or in the matrix indexing.
            if (muster_201.Length <= 4 || (muster_201[4] == 'x' && muster_201[5] == 'x' && muster_201[6] == 'x' && muster_201[7] == 'x'))
            {

                if (agi_io != null)
                {
           
                        // Positions 4 to 7 are always written as 'x' here, whatever the input
                        // length.
                        agi_io.set_multiport(muster_201.Substring(0, 4) + "xxxx", 201);                  
                }
                if (matrix != null)
                {
                    matrix.reset_ports_unwichtig();
                    // Rows named by an earlier call are reused, and only a missing name (-1) leads
                    // to a new row, so repeated calls build on the same two rows.
                    int y2 = matrix.get_y("DO_out_plus");
                    int y3 = matrix.get_y("DO_out_minus");

                    if(y2==-1)
                    {
                        y2 = matrix.get_free_y();
                        matrix.set_y_name(y2, "DO_out_plus");
                    }
                    if (y3 == -1)
                    {
                        y3 = matrix.get_free_y_2();
                        matrix.set_y_name(y3, "DO_out_minus");
                    }


                    // '0' closes PIN3 to DO_out_minus and PIN4 to DO_out_plus, and '1' opens both.
                    // Any other character, such as 'x', leaves that output as it is.
                    if (muster_201[3] == '0') { matrix.set_port(y3, matrix.get_x_pin("BU_0_PIN3"), true);  matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN4"), true); }
                    else if(muster_201[3] == '1') { matrix.set_port(y3, matrix.get_x_pin("BU_0_PIN3"), false); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN4"), false); }


                    if (muster_201[2] == '0') { matrix.set_port(y3, matrix.get_x_pin("BU_1_PIN3"), true);  matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN4"), true); }
                    else if (muster_201[2] == '1') { matrix.set_port(y3, matrix.get_x_pin("BU_1_PIN3"), false); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN4"), false); }

                    if (muster_201[1] == '0') { matrix.set_port(y3, matrix.get_x_pin("BU_2_PIN3"), true);  matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN4"), true); }
                    else if (muster_201[1] == '1') { matrix.set_port(y3, matrix.get_x_pin("BU_2_PIN3"), false); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN4"), false); }

                    if (muster_201[0] == '0') { matrix.set_port(y3, matrix.get_x_pin("BU_3_PIN3"), true);  matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN4"), true); }
                    else if (muster_201[0] == '1') { matrix.set_port(y3, matrix.get_x_pin("BU_3_PIN3"), false); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN4"), false); }

                    matrix.set_y_name(y2, "DO_out_plus");
                    matrix.set_y_name(y3, "DO_out_minus");
                }

                return true;
            }
            else
            {
                // Any other pattern fills error and throws, so the method never returns false; the
                // ref text is there for callers that catch the exception.
                error = "Interner Fehler, Set bitmuster_DO";
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Needs the matrix backend, last, and the rows named by set_bitmuster_DI. y_0V holds the
        /// row named DI-OUT and y_in the row named DI-0V, so ELAST_HI goes to DI-OUT and ELAST_LO
        /// to DI-0V, and the 150 load sits between them.
        /// </summary>
        public void setDI_belastung_150(bool belasten)
        {

            int y_0V = matrix.get_y("DI-OUT");
            int y_in = matrix.get_y("DI-0V");

            if (belasten == true)
            {
                matrix.set_port(y_in, matrix.get_x_pin("ELAST_LO"), true);
                matrix.set_port(y_0V, matrix.get_x_pin("ELAST_HI"), true);

                // The resistance is set before the output is enabled, so the load comes on with
                // this value.
                last.set_Widerstand_value(150);
                last.set_Output(true);
            }
            else
            {
                matrix.set_port(y_in, matrix.get_x_pin("ELAST_LO"), false);
                matrix.set_port(y_0V, matrix.get_x_pin("ELAST_HI"), false);

                // Only the output is switched off; an enabling call elsewhere in this class sets
                // its own value first.
                last.set_Output(false);
            }


        }


        /// <summary>
        /// Puts the DMM voltage input across DI-OUT (HI) and DI-0V (LO), using the names from
        /// set_bitmuster_DI. This method only closes these links.
        /// </summary>
        public void set_Xport_DI_OUT_Spannungsmessung()
        {
            int y_0V = matrix.get_y("DI-OUT");
            int y_in = matrix.get_y("DI-0V");


            matrix.set_port(y_in, matrix.get_x_pin("DMM_U_LO"), true);
            matrix.set_port(y_0V, matrix.get_x_pin("DMM_U_HI"), true);

            System.Threading.Thread.Sleep(100);
        }



        /// <summary>
        /// Selects one DI channel by connector name, X0 to X7, as master or slave, or a fixed
        /// group: "Alle_typ=0" for BU_0 to BU_7 and "Alle_typ=1" for BU_4 to BU_7. On the matrix
        /// the master channel uses PIN1 on DI-OUT and PIN2 on DI-IN, and the slave uses PIN5 and
        /// PIN4. Any other port_name selects no channel but still clears the ports, closes the
        /// bridge, puts U2_HI on the new DI-IN row and names the rows.
        /// </summary>
        public void set_Xport_DI_(string port_name, bool slave, bool master)
        {
            // Both stay -1 on the multiport backend, where the rows are not used.
            int y1=-1;
            int y2=-1;

            if (matrix != null)
            {            
                matrix.reset_ports_unwichtig();
                set_null_volt_bruecke(false);
                y1 = matrix.get_free_y();
                y2 = matrix.get_free_y_2();

                // U2_HI goes onto y2, which is named DI-IN at the end, before any channel pin is
                // added.
                matrix.set_port(y2, matrix.get_x_pin("U2_HI"), true);
            }



            if (port_name == "X0")
            {
                if (agi_io != null)
                {
                    // Master clears index 7 of port 301 and slave clears index 6, matching the
                    // BU_0 channels in set_bitmuster_DI; port 302 goes to all '1'. If both flags
                    // are true, both writes run and the slave pattern is written last.
                    if (master == true) { agi_io.set_multiport("11111110", 301); agi_io.set_multiport("11111111", 302); }
                    if (slave == true) { agi_io.set_multiport("11111101", 301); agi_io.set_multiport("11111111", 302); }
                }
                if (matrix!=null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN4"), true);  }
                }
            }
            else if (port_name == "X1")
            {
                if (agi_io != null)
                {
                    // X1 to X3 move the cleared positions two places left each time: indices 5/4,
                    // then 3/2, then 1/0 of port 301.
                    if (master == true) { agi_io.set_multiport("11111011", 301); agi_io.set_multiport("11111111", 302); }
                    if (slave == true) { agi_io.set_multiport("11110111", 301); agi_io.set_multiport("11111111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN4"), true);  }
                }
            }
            else if (port_name == "X2")
            {
                if (agi_io != null)
                {
                    if (master == true) { agi_io.set_multiport("11101111", 301); agi_io.set_multiport("11111111", 302); }
                    if (slave == true) { agi_io.set_multiport("11011111", 301); agi_io.set_multiport("11111111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN4"), true);  }
                }
            }
            else if (port_name == "X3")
            {
                if (agi_io != null)
                {
                    if (master == true) { agi_io.set_multiport("10111111", 301); agi_io.set_multiport("11111111", 302); }
                    if (slave == true) { agi_io.set_multiport("01111111", 301); agi_io.set_multiport("11111111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN4"), true);  }
                }
            }

            else if (port_name == "X4")
            {
                if (agi_io != null)
                {
                    // X4 to X7 repeat the same scheme on port 302, with port 301 at all '1'.
                    if (master == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11111110", 302); }
                    if (slave == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11111101", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN4"), true);  }
                }
            }
            else if (port_name == "X5")
            {
                if (agi_io != null)
                {
                    if (master == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11111011", 302); }
                    if (slave == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11110111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN4"), true);  }
                }
            }
            else if (port_name == "X6")
            {
                if (agi_io != null)
                {
                    if (master == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11101111", 302); }
                    if (slave == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("11011111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN4"), true);  }
                }
            }
            else if (port_name == "X7")
            {
                if (agi_io != null)
                {
                    if (master == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("10111111", 302); }
                    if (slave == true) { agi_io.set_multiport("11111111", 301); agi_io.set_multiport("01111111", 302); }
                }
                if (matrix != null)
                {
                    if (master == true) { matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN2"), true);  }
                    if (slave == true) { matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN4"), true);  }
                }
            }
            else if (port_name == "Alle_typ=0")
            {

                // All sixteen DI positions go to '0', and on the matrix both channels of all eight
                // connectors land on the same two rows.
                if (agi_io != null)
                {
                    agi_io.set_multiport("00000000", 301);
                    agi_io.set_multiport("00000000", 302);
                }

                if (matrix != null)
                {
                    matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_0_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_0_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_1_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_1_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_2_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_2_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_3_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_3_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN4"), true);
                }

            }
            else if (port_name == "Alle_typ=1")
            {
                if (agi_io != null)
                {
                    // Port 301 is all '1', so only the BU_4 to BU_7 channels on port 302 are
                    // selected.
                    agi_io.set_multiport("11111111", 301);
                    agi_io.set_multiport("00000000", 302);

                }
                if (matrix != null)
                {
                    matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_4_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_4_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_5_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_5_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_6_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_6_PIN4"), true);

                    matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN1"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN2"), true);
                    matrix.set_port(y1, matrix.get_x_pin("BU_7_PIN5"), true); matrix.set_port(y2, matrix.get_x_pin("BU_7_PIN4"), true);
                }
            }

            // Unlike set_bitmuster_DI, this method names no DI-0V row.
            if (matrix != null)
            {
                matrix.set_y_name(y1, "DI-OUT");
                matrix.set_y_name(y2, "DI-IN");


            }
        }

        /// <summary>
        /// Multiport only; on the matrix backend this method switches nothing. DO_n is position 3-n
        /// of port 201. With an and no reset, '0' goes to that position only. With an and reset,
        /// '0' goes there and '1' to the other three. With reset and no an, '1' goes to all four.
        /// With neither, '1' goes to that position only. Example: DO_1 with an and reset gives
        /// "1101xxxx".
        /// </summary>
        public void set_Xport_DO(string do_name, Boolean an, Boolean reset)
        {
            if (do_name == "DO_0")
            {
                if (agi_io != null)
                {
                    if (an == true && reset == false) { agi_io.set_multiport("xxx0xxxx", 201); }
                    else if (an == true && reset == true) { agi_io.set_multiport("1110xxxx", 201); }
                    else if (reset == true) { agi_io.set_multiport("1111xxxx", 201); }
                    else { agi_io.set_multiport("xxx1xxxx", 201); }
                }
            }
            if (do_name == "DO_1")
            {
                if (agi_io != null)
                {
                    if (an == true && reset == false) { agi_io.set_multiport("xx0xxxxx", 201); }
                    else if (an == true && reset == true) { agi_io.set_multiport("1101xxxx", 201); }
                    else if (reset == true) { agi_io.set_multiport("1111xxxx", 201); }
                    else { agi_io.set_multiport("xx1xxxxx", 201); }
                }
            }
            if (do_name == "DO_2")
            {
                if (agi_io != null)
                {
                    if (an == true && reset == false) { agi_io.set_multiport("x0xxxxxx", 201); }
                    else if (an == true && reset == true) { agi_io.set_multiport("1011xxxx", 201); }
                    else if (reset == true) { agi_io.set_multiport("1111xxxx", 201); }
                    else { agi_io.set_multiport("x1xxxxxx", 201); }
                }
            }

            if (do_name == "DO_3")
            {
                if (agi_io != null)
                {
                    if (an == true && reset == false) { agi_io.set_multiport("0xxxxxxx", 201); }
                    else if (an == true && reset == true) { agi_io.set_multiport("0111xxxx", 201); }
                    else if (reset == true) { agi_io.set_multiport("1111xxxx", 201); }
                    else { agi_io.set_multiport("1xxxxxxx", 201); }
                }
            }
            // DO_ALLE ignores reset: an writes "0000xxxx", anything else writes "1111xxxx". A name
            // other than DO_0 to DO_3 or DO_ALLE writes nothing.
            if (do_name == "DO_ALLE")
            {
                if (agi_io != null)
                {
                    if (an == true && reset == false) { agi_io.set_multiport("0000xxxx", 201); }
                    else if (an == true && reset == true) { agi_io.set_multiport("0000xxxx", 201); }
                    else if (reset == true) { agi_io.set_multiport("1111xxxx", 201); }
                    else { agi_io.set_multiport("1111xxxx", 201); }
                }
            }
        }


        /// <summary>
        /// On the matrix backend the value goes to last, ELAST is connected to the DO rows, and the
        /// load output is enabled, in that order. Failures come back as exceptions rather than
        /// false.
        /// </summary>
        public bool set_portLast(double wert, ref string error)
        {
            if (agi_io != null)
            {
                string bitmuster = get_Last_multiport(wert);
                // The five-character table pattern is prefixed with "11x" to make eight
                // characters. The programmer positions become '1' and the bridge position is given
                // as 'x'. Example: "01101" becomes "11x01101" on port 202.
                if (bitmuster != "error") { agi_io.set_multiport("11x" + bitmuster, 202); }
                else
                {
                    error = "Interner Fehler, in PortLast-Bestimmung, Meldung der Funktion 'get_Last_multiport': " + bitmuster.ToString();
                    // A value that is not in the table fills error and throws before anything is
                    // written to port 202.
                    throw new Exception(error);
                }
            }
            if (matrix != null)
            {
                last.set_Widerstand_value(wert);
                // Needs the DO_out_plus and DO_out_minus rows from set_bitmuster_DO. Without them
                // this call throws before the load output is enabled.
                set_Xport_DO_Strommessung(true, ref error);
                last.set_Output(true);
            }
            return true;
        }


        /// <summary>
        /// Connects the DMM voltage input across the DO rows named by set_bitmuster_DO, HI to plus
        /// and LO to minus, or opens the same pair when messen is false. A missing row or a null
        /// matrix fills error and throws, so true is the only return value.
        /// </summary>
        public bool set_Xport_DO_Spannungsmessung(bool messen, ref string error)
        {
            if (matrix != null)
            {
                int y_plus = matrix.get_y("DO_out_plus");
                int y_minus = matrix.get_y("DO_out_minus");

                if (y_plus != -1 && y_minus != -1)
                {
                    if (messen == true)
                    {
                        matrix.set_port(y_plus, matrix.get_x_pin("DMM_U_HI"), true);
                        matrix.set_port(y_minus, matrix.get_x_pin("DMM_U_LO"), true);
                    }
                    else
                    {
                        matrix.set_port(y_plus, matrix.get_x_pin("DMM_U_HI"), false);
                        matrix.set_port(y_minus, matrix.get_x_pin("DMM_U_LO"), false);
                    }
                }
                else
                {
                    error = "Interner Fehler, in set_Xport_DO_Strommessung";
                    throw new Exception(error);
                }
                return true;
            }
            else
            {
                error = "Interner Fehler, Matrix == null";
                throw new Exception(error);
            }
        }


        /// <summary>
        /// Same shape as set_Xport_DO_Spannungsmessung, but it switches the load terminals ELAST_HI
        /// and ELAST_LO onto the DO rows. set_portLast calls it with true before enabling last.
        /// </summary>
        public bool set_Xport_DO_Strommessung(bool messen, ref string error)
        {
            if (matrix != null)
            {
                int y_plus = matrix.get_y("DO_out_plus");
                int y_minus = matrix.get_y("DO_out_minus");

                if (y_plus != -1 && y_minus != -1)
                {
                    if (messen == true)
                    {
                        matrix.set_port(y_plus, matrix.get_x_pin("ELAST_HI"), true);
                        matrix.set_port(y_minus, matrix.get_x_pin("ELAST_LO"), true);
                    }
                    else
                    {
                        matrix.set_port(y_plus, matrix.get_x_pin("ELAST_HI"), false);
                        matrix.set_port(y_minus, matrix.get_x_pin("ELAST_LO"), false);
                    }
                }
                else
                {
                    error = "Interner Fehler, in set_Xport_DO_Strommessung";
                    throw new Exception(error);
                }
                return true;
            }
            else
            {
                error = "Interner Fehler, Matrix == null";
                throw new Exception(error);
            }
        }



        public void proger_enable_freescale()
        {
            if (agi_io != null)
            {
                // Only position 1 of port 202 is '0'. Positions 0 and 2 to 7 are written as '1',
                // which sets the bridge as set_null_volt_bruecke(false) does and puts all the load
                // positions that set_portLast uses at '1'.
                agi_io.set_multiport("10111111", 202);
            }
        }
        public void proger_enable_netx()
        {
            if (agi_io != null)
            {
                // Same write as the method above, but with position 0 at '0' instead of position
                // 1.
                agi_io.set_multiport("01111111", 202);
            }
        }
        public void proger_reset()
        {
            if (agi_io != null)
            {
                // Writes the same all-'1' pattern to port 202 as reset_Lastwiderst.
                agi_io.set_multiport("11111111", 202);
            }
        }



        /// <summary>
        /// Matrix only. With pruefen true, the DMM voltage input is placed across U1_LO (LO) and
        /// U2_LO (HI), with get_free_y called once for each pin pair. With pruefen false, the rows
        /// are taken by the numbers 123 and 122, and both pin pairs are opened there.
        /// </summary>
        public void set_null_volt_ohm_check(bool pruefen)
        {
            if (matrix != null)
            {
                if (pruefen == true)
                {
                    matrix.set_port(matrix.get_free_y(), matrix.get_x_pin("DMM_U_LO"), matrix.get_x_pin("U1_LO"), true);
                    matrix.set_port(matrix.get_free_y(), matrix.get_x_pin("DMM_U_HI"), matrix.get_x_pin("U2_LO"), true);
                }
                else
                {
                    matrix.set_port(matrix.get_y(123), matrix.get_x_pin("DMM_U_LO"), matrix.get_x_pin("U1_LO"), false);
                    matrix.set_port(matrix.get_y(122), matrix.get_x_pin("DMM_U_HI"), matrix.get_x_pin("U2_LO"), false);
                }
            }
        }

        /// <summary>
        /// open false closes the link between U1_LO and U2_LO, and open true breaks it; on the
        /// multiport backend this is position 2 of port 202, '1' for closed and '0' for open.
        /// Opening waits 500 ms on either backend; closing does not wait.
        /// </summary>
        public void set_null_volt_bruecke(bool open)
        {

            allg.debug_log += "set_null_volt_bruecke, Start, " + open;
            if (agi_io != null)
            {
                allg.debug_log += "set_null_volt_bruecke, Start agi_io";
                if (open == false) { agi_io.set_multiport("xx1xxxxx", 202); }
                if (open == true) { agi_io.set_multiport("xx0xxxxx", 202); System.Threading.Thread.Sleep(500); }
            }

            if (matrix != null)
            {
                allg.debug_log += "set_null_volt_bruecke, Start matrix";
                // Reuses the row named minus_brücke if an earlier close named it, otherwise takes
                // a free row. When opening without a named row, the disconnect goes to that free
                // row.
                int y1 = matrix.get_y("minus_brücke");

                if (y1 == -1)
                {
                    y1 = matrix.get_free_y();
                }

                if (open == false)
                { //Lastaktor U22 (128), BU0-BU9 (Verbraucher) U12(126)

                    // Putting both LO pins on one row makes the link, and the row is named so a
                    // later open call can find it.
                    matrix.set_port(y1, matrix.get_x_pin("U1_LO"), matrix.get_x_pin("U2_LO"), true);
                    matrix.set_y_name(y1, "minus_brücke");
                    allg.debug_log += "set_null_volt_bruecke,  Schließe verbindung zwischen U1_LO(126) und U2_LO(128) über Y-Schiene " + y1;
                }

                if (open == true)
                { //Lastaktor U22 (128), BU0-BU9 (Verbraucher) U12(126)
                    matrix.set_port(y1, matrix.get_x_pin("U1_LO"), matrix.get_x_pin("U2_LO"), false);
                    allg.debug_log += "set_null_volt_bruecke,  Öffne verbindung zwischen U1_LO(126) und U2_LO(128) über Y-Schiene " + y1;
                    System.Threading.Thread.Sleep(500);
                }

            }
        }


        /// <summary>
        /// Matrix only. On puts U1_HI with Switch_VCC and U1_LO with Switch_GND on two free rows.
        /// Off finds the rows by the X pins of Switch_VCC and Switch_GND and opens both pairs. No
        /// names are set, so the off call finds its rows only through those pins.
        /// </summary>
        public void set_power_switch(Boolean an)
        {
            if (matrix != null)
            {
                if (an == true)
                {
                    int y1 = matrix.get_free_y();
                    int y2 = matrix.get_free_y_2();
                    matrix.set_port(y2, matrix.get_x_pin("U1_LO"), matrix.get_x_pin("Switch_GND"), true);
                    matrix.set_port(y1, matrix.get_x_pin("U1_HI"), matrix.get_x_pin("Switch_VCC"), true);

                }
                else
                {
                    int y1 = matrix.get_y(matrix.get_x_pin("Switch_VCC"));
                    int y2 = matrix.get_y(matrix.get_x_pin("Switch_GND"));
                    matrix.set_port(y1, matrix.get_x_pin("U1_HI"), matrix.get_x_pin("Switch_VCC"), false);
                    matrix.set_port(y2, matrix.get_x_pin("U1_LO"), matrix.get_x_pin("Switch_GND"), false);
                }
            }
        }      


        /// <summary>
        /// Switches the sensor supply U1 and the actuator supply U2 on, off or reversed. On the
        /// multiport backend port 201 is written twice: first the sensor positions 6 and 7 ("10"
        /// normal, "01" reversed, "11" off), then the actuator positions 4 and 5 with the same
        /// codes. Both writes also put '1' on DO positions 0 to 3. On the matrix it removes
        /// opposite-polarity links and adds each wanted link only if check_verbindung reports it
        /// missing, naming them Sensor_Plus/Minus and Aktor_Plus/Minus.
        /// </summary>
        public void set_modul_versorgung(bool Sensor_an, bool Sensor_verpolung, bool Aktor_an, bool Aktor_verpolung)
        {
            if (agi_io != null)
            {
                if (Sensor_verpolung == false)
                {
                    if (Sensor_an == true) { agi_io.set_multiport("1111xx10", 201); }
                    else { agi_io.set_multiport("1111xx11", 201); }
                }
                else
                {
                    if (Sensor_an == true) { agi_io.set_multiport("1111xx01", 201); }
                    else { agi_io.set_multiport("1111xx11", 201); }
                }

                if (Aktor_verpolung == false)
                {
                    if (Aktor_an == true && Aktor_verpolung == false) { agi_io.set_multiport("111110xx", 201); }
                    else { agi_io.set_multiport("111111xx", 201); }
                }
                else
                {
                    if (Aktor_an == true && Aktor_verpolung == true) { agi_io.set_multiport("111101xx", 201); }
                    else { agi_io.set_multiport("111111xx", 201); }
                }
            }
            if (matrix != null)
            {


                // Ending a current measurement first puts U1_HI or U2_HI back directly on its pin,
                // so the checks below see the plain supply wiring rather than the DMM path.
                if (dmm_strom_sensor == true) { set_strom_messung_sensor(false); }
                if (dmm_strom_aktor == true) { set_strom_messung_aktor(false); }


                ////////////////////////////////////////////////Sensor////////////////////////////////////////////////

                //Priüft ob Verbindung an BU_IN_Pin1 Vorhanden ist
                if (Sensor_an == true)
                {
                    // Normal polarity means U1_HI to BU_IN_PIN1 and U1_LO to BU_IN_PIN2. The
                    // reversed links are opened first, so both polarities are not closed together.
                    if (Sensor_verpolung == false)
                    {
                        //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN2")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_HI")), matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_HI"), false, false);
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_LO"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_LO")), matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_LO"), false, false);
                        }


                        // Each link is added only when it is missing, so calling again with the
                        // same arguments adds no second row.
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI"), true, true);
                            matrix.set_y_name(y, "Sensor_Plus");
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_LO"), matrix.get_x_pin("BU_IN_PIN2")) == false)
                        {
                            int y2 = matrix.get_free_y();
                            matrix.set_port(y2, matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_LO"), true, true);
                            matrix.set_y_name(y2, "Sensor_Minus");
                        }
                    }
                    else
                    {
                        //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI")), matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI"), false, false);
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_LO"), matrix.get_x_pin("BU_IN_PIN2")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_LO")), matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_LO"), false, false);
                        }


                        if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), 12) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_HI"), true, true);
                            matrix.set_y_name(y, "Sensor_Plus");
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_LO"), matrix.get_x_pin("BU_IN_PIN1")) == false)
                        {
                            int y2 = matrix.get_free_y();
                            matrix.set_port(y2, matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_LO"), true, true);
                            matrix.set_y_name(y2, "Sensor_Minus");
                        }
                    }
                }
                else
                {
                    // Off: whichever polarity is present is recognised by its U1_HI link, and both
                    // of its links are opened.
                    if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI")), matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_LO")), matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_LO"), false);
                    }

                    if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN2")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_HI")), matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U1_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_LO")), matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_LO"), false);
                    }
                }


                ////////////////////////////////////////////////Aktor////////////////////////////////////////////////


                //Priüft ob Verbindung an BU_IN_Pin1 Vorhanden ist
                if (Aktor_an == true)
                {
                    // The actuator side mirrors the sensor side with U2 and BU_IN_PIN3/PIN4:
                    // normal polarity puts U2_HI on PIN3 and U2_LO on PIN4, and reversed polarity
                    // swaps them.
                    if (Aktor_verpolung == false)
                    {
                        //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI"), false);
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO"), false);
                        }


                        if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI"), true, true);
                            matrix.set_y_name(y, "Aktor_Plus");

                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN4")) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_LO"), true, true);
                            matrix.set_y_name(y, "Aktor_Minus");
                        }
                    }
                    else
                    {
                        //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI"), false);
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), 128), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_LO"), false);
                        }


                        if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4")) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI"), true, true);
                            matrix.set_y_name(y, "Aktor_Plus");
                        }
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN3")) == false)
                        {
                            int y = matrix.get_free_y();
                            matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO"), true, true);
                            matrix.set_y_name(y, "Aktor_Minus");
                        }
                    }
                }
                else
                {
                    // Off for the actuator works as for the sensor: the polarity is found by its
                    // U2_HI link, and both links of that polarity are opened.
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_LO")), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_LO"), false);
                    }

                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO"), false);
                    }
                }

                // A 100 ms wait after all matrix switching; the multiport path returns without
                // waiting.
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Matrix only. It calls reset_matrix before switching, unlike set_modul_versorgung, which
        /// keeps existing links. The supplies are then built with an extra source in the minus
        /// path: U3 for the sensor (U1_HI to PIN1, PIN2 to U3_LO, U3_HI to U1_LO) and U4 for the
        /// actuator (U2_HI to PIN3, PIN4 to U4_LO, U4_HI to U2_LO). The dmm_strom flags are not
        /// changed here.
        /// </summary>
        public void set_modul_versorgung_valdalio2_uberspannung(bool Sensor_an, bool Aktor_an)
        {

            allg.debug_log += "set_modul_versorgung_valdalio2_uberspannung()";

            if (matrix != null)
            {
                matrix.reset_matrix();

                ////////////////////////////////////////////////Sensor////////////////////////////////////////////////

                //Priüft ob Verbindung an BU_IN_Pin1 Vorhanden ist
                if (Sensor_an == true)
                {

                    if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI"), true, true);
                        matrix.set_y_name(y, "Sensor_Plus");
                    }
                    if (matrix.check_verbindung(matrix.get_x_pin("U1_LO"), matrix.get_x_pin("U3_HI")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("U3_HI"), matrix.get_x_pin("U1_LO"), true, true);
                        matrix.set_y_name(y, "Sensor_Minus_Reihe");
                    }
                    if (matrix.check_verbindung(matrix.get_x_pin("U3_LO"), matrix.get_x_pin("BU_IN_PIN2")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U3_LO"), true, true);
                        matrix.set_y_name(y, "Sensor_Minus");
                    }
                }
                else
                {
                    //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                    if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                    {
                        // Off acts only when the U1_HI–PIN1 link exists, and then opens all three
                        // sensor links, including the one through U3.
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI")), matrix.get_x_pin("BU_IN_PIN1"), matrix.get_x_pin("U1_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("U3_HI"), matrix.get_x_pin("U1_LO")), matrix.get_x_pin("U3_HI"), matrix.get_x_pin("U1_LO"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U3_LO")), matrix.get_x_pin("BU_IN_PIN2"), matrix.get_x_pin("U3_LO"), false);
                    }
                }


                ////////////////////////////////////////////////Aktor////////////////////////////////////////////////


                //Priüft ob Verbindung an BU_IN_Pin1 Vorhanden ist
                if (Aktor_an == true)
                {
                    //Prüft ob Verbindung an den Pins 1 und 2 besteht löscht diese Verbindung ohne neues anlegen
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U2_HI"), false);
                    }
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_LO"), false);
                    }


                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI"), true, true);
                        matrix.set_y_name(y, "Aktor_Plus");

                    }
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("U4_LO")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("U4_HI"), matrix.get_x_pin("U2_LO"), true, true);
                        matrix.set_y_name(y, "Aktor_Minus_Reihe");
                    }
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_LO"), matrix.get_x_pin("BU_IN_PIN4")) == false)
                    {
                        int y = matrix.get_free_y();
                        matrix.set_port(y, matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U4_LO"), true, true);
                        matrix.set_y_name(y, "Aktor_Minus");
                    }

                }
                else
                {
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                    {
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI")), matrix.get_x_pin("BU_IN_PIN3"), matrix.get_x_pin("U2_HI"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("U4_HI"), matrix.get_x_pin("U2_LO")), matrix.get_x_pin("U4_HI"), matrix.get_x_pin("U2_LO"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U4_LO")), matrix.get_x_pin("BU_IN_PIN4"), matrix.get_x_pin("U4_LO"), false);
                    }
                }

                // Waits 500 ms, compared with the 100 ms in set_modul_versorgung.
                System.Threading.Thread.Sleep(500);
            }
        }



        /// <summary>
        /// Reroutes the sensor supply through the DMM current input. The U1_HI row gets DMM_MA_HI,
        /// a free row joins DMM_MA_LO with the sensor pin, and the pin is then taken off the U1_HI
        /// row. It handles either polarity by checking PIN1 first and PIN2 second. If U1_HI reaches
        /// neither pin, nothing changes and dmm_strom_sensor keeps its value.
        /// </summary>
        public void set_strom_messung_sensor(bool messen)
        {
            if (matrix != null)
            {
                if (messen == true)
                {
                    if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                    {
                        // The row is found through the U1_HI pin, which is the Sensor_Plus row
                        // from set_modul_versorgung. The meter path is closed before PIN1 is
                        // removed, so PIN1 keeps a path to U1_HI throughout.
                        int Plus = matrix.get_y(matrix.get_x_pin("U1_HI"));
                        matrix.set_port(Plus, matrix.get_x_pin("DMM_MA_HI"), true);

                        int Minus = matrix.get_free_y();
                        matrix.set_port(Minus, matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN1"), true);

                        matrix.set_port(Plus, matrix.get_x_pin("BU_IN_PIN1"), false);
                        dmm_strom_sensor = true;
                    }
                    else
                    {
                        // Reversed sensor polarity: the same three steps are applied to
                        // BU_IN_PIN2.
                        if (matrix.check_verbindung(matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN2")) == true)
                        {
                            int Plus = matrix.get_y(matrix.get_x_pin("U1_HI"));
                            matrix.set_port(Plus, matrix.get_x_pin("DMM_MA_HI"), true);

                            int Minus = matrix.get_free_y();
                            matrix.set_port(Minus, matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN2"), true);

                            matrix.set_port(Plus, matrix.get_x_pin("BU_IN_PIN2"), false);
                            dmm_strom_sensor = true;
                        }
                    }
                }
                else
                {
                    // The flag is cleared before any check, so it is false afterwards even when no
                    // DMM link is found.
                    dmm_strom_sensor = false;
                    if (matrix.check_verbindung(matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN1")) == true)
                    {
                        // PIN1 goes back onto the U1_HI row before the meter links are opened,
                        // again keeping a path from U1_HI to the pin. The DMM_MA_LO row is then
                        // looked up twice: once to drop PIN1 and once to drop DMM_MA_LO itself.
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("U1_HI")), matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN1"), true, true);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("BU_IN_PIN1"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("DMM_MA_LO"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_HI")), matrix.get_x_pin("DMM_MA_HI"), false);
                    }
                    else
                    {
                        if (matrix.check_verbindung(matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN2")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("U1_HI")), matrix.get_x_pin("U1_HI"), matrix.get_x_pin("BU_IN_PIN2"), true, true);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("BU_IN_PIN2"), false);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("DMM_MA_LO"), false);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_HI")), matrix.get_x_pin("DMM_MA_HI"), false);
                        }
                    }

                }
            }
        }


        /// <summary>
        /// Actuator counterpart of set_strom_messung_sensor for U2_HI and BU_IN_PIN3/PIN4. Here
        /// dmm_strom_aktor is set to true before the links are checked, so it becomes true even
        /// when U2_HI reaches neither pin.
        /// </summary>
        public void set_strom_messung_aktor(bool messen)
        {
            if (matrix != null)
            {

                if (messen == true)
                {
                    dmm_strom_aktor = true;
                    if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                    {
                        // Same order as on the sensor side: the meter path is closed on the U2_HI
                        // row and on a free row, then PIN3 is taken off the U2_HI row.
                        int Plus = matrix.get_y(matrix.get_x_pin("U2_HI"));
                        matrix.set_port(Plus, matrix.get_x_pin("DMM_MA_HI"), true);

                        int Minus = matrix.get_free_y();
                        matrix.set_port(Minus, matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN3"), true);
                        matrix.set_port(Plus, matrix.get_x_pin("BU_IN_PIN3"), false);
                    }
                    else
                    {
                        if (matrix.check_verbindung(matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                        {
                            int Plus = matrix.get_y(matrix.get_x_pin("U2_HI"));
                            matrix.set_port(Plus, matrix.get_x_pin("DMM_MA_HI"), true);

                            int Minus = matrix.get_free_y();
                            matrix.set_port(Minus, matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN4"), true);
                            matrix.set_port(Plus, matrix.get_x_pin("BU_IN_PIN4"), false);
                        }
                    }
                }
                else
                {
                    dmm_strom_aktor = false;
                    if (matrix.check_verbindung(matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN3")) == true)
                    {
                        // U2_HI is restored to PIN3 first; only then are the meter links opened.
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("U2_HI")), matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN3"), true, true);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("BU_IN_PIN3"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("DMM_MA_LO"), false);
                        matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_HI")), matrix.get_x_pin("DMM_MA_HI"), false);

                    }
                    else
                    {
                        if (matrix.check_verbindung(matrix.get_x_pin("DMM_MA_LO"), matrix.get_x_pin("BU_IN_PIN4")) == true)
                        {
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("U2_HI")), matrix.get_x_pin("U2_HI"), matrix.get_x_pin("BU_IN_PIN4"), true, true);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("BU_IN_PIN4"), false);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_LO")), matrix.get_x_pin("DMM_MA_LO"), false);
                            matrix.set_port(matrix.get_y(matrix.get_x_pin("DMM_MA_HI")), matrix.get_x_pin("DMM_MA_HI"), false);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Puts the DMM voltage input across the actuator supply pins: HI on the row that carries
        /// BU_IN_PIN3 and LO on the row that carries BU_IN_PIN4. With reversed polarity PIN3 sits
        /// on U2_LO, so the reading changes sign. A missing row or a null matrix fills error and
        /// throws.
        /// </summary>
        public bool set_spannung_messung_aktor(bool messen, ref string error)
        {
            if (matrix != null)
            {
                int y1 = matrix.get_y(matrix.get_x_pin("BU_IN_PIN3"));
                int y2 = matrix.get_y(matrix.get_x_pin("BU_IN_PIN4"));

                if (y1 != -1 && y2 != -1)
                {
                    if (messen == true)
                    {
                        matrix.set_port(y1, matrix.get_x_pin("DMM_U_HI"), true);
                        matrix.set_port(y2, matrix.get_x_pin("DMM_U_LO"), true);
                    }
                    else
                    {
                        matrix.set_port(y1, matrix.get_x_pin("DMM_U_HI"), false);
                        matrix.set_port(y2, matrix.get_x_pin("DMM_U_LO"), false);
                    }

                }
                else
                {
                    error = "Interner Fehler, in set_spannung_messungaktor";
                    throw new Exception(error);
                }

                return true;
            }
            else
            {
                error = "Interner Fehler, Matrix == null";
                throw new Exception(error);
            }
        }


        /// <summary>
        /// Measures on the BU_OUT side: BU_OUT_PIN3 and DMM_U_HI share one row, and BU_OUT_PIN4 and
        /// DMM_U_LO the other. Rows named by an earlier true call are reused. Only when both names
        /// are missing are two free rows taken, and they are named only when messen is true.
        /// </summary>
        public bool set_spannung_messung_aktor_weiterleitung(bool messen, ref string error)
        {
            if (matrix != null)
            {
                int y1 = matrix.get_y("aktor_plus_weiter");
                int y2 = matrix.get_y("aktor_minus_weiter");

                if(y1== -1 && y2 == -1)
                {
                    y1 = matrix.get_free_y();
                    y2 = matrix.get_free_y_2();
                }


                // If only one of the two names exists, the other row stays -1 and this check
                // throws with error filled.
                if (y1 != -1 && y2 != -1)
                {
                    if (messen == true)
                    {
                        matrix.set_port(y1, matrix.get_x_pin("BU_OUT_PIN3"), matrix.get_x_pin("DMM_U_HI"), true);
                        matrix.set_port(y2, matrix.get_x_pin("BU_OUT_PIN4"), matrix.get_x_pin("DMM_U_LO"), true);

                        matrix.set_y_name(y1, "aktor_plus_weiter");
                        matrix.set_y_name(y2, "aktor_minus_weiter");
                    }
                    else
                    {
                        matrix.set_port(y1, matrix.get_x_pin("BU_OUT_PIN3"), matrix.get_x_pin("DMM_U_HI"), false);
                        matrix.set_port(y2, matrix.get_x_pin("BU_OUT_PIN4"), matrix.get_x_pin("DMM_U_LO"), false);
                    }

                }
                else
                {
                    error = "Interner Fehler, in set_spannung_messung_aktor_weiterleitung";
                    throw new Exception(error);
                }

                return true;
            }
            else
            {
                error = "Interner Fehler, Matrix == null";
                throw new Exception(error);
            }
        }

    }
}
