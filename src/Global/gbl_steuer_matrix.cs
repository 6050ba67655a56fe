/*
 * Keeps a switching matrix of Y buses and X ports in step with a software record of which
 * crosspoints are closed. The constructor picks one of two matrix drivers, builds a matrix_pin
 * lookup that maps X names to port numbers, and fixes the bus count at 16 or 8. set_port closes or
 * opens crosspoints on the hardware and records them per bus, each with an optional lock flag. The
 * get_* and check methods answer only from that record, never from the hardware. reset_matrix
 * clears every crosspoint, and reset_ports_unwichtig clears only the unlocked ones. Y numbers are
 * 1-based throughout and index the array as y - 1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Geraete.Geräteklassen;
using Pruefsystem_allg;
using static Geraete.Global.gbl_steuer_matrix;

namespace Geraete.Global
{
    public class gbl_steuer_matrix
    {
        matrix_pickering matrix_lxi;
        matrix_torrara torrara_matrix;

        public matrix_pin matrix_pin;
        allgemein allg;

        /// <summary>
        /// Record for one Y bus. X_Ports and lock_port are parallel lists, with lock_port[i]
        /// flagging X_Ports[i]. An X can appear more than once if it was connected repeatedly.
        /// </summary>
        public struct schiene
        {
            public bool is_in_use;
            public List<int> X_Ports;
            public List<bool> lock_port;
            public string name;
        }

        /// <summary>
        /// One entry per Y bus, at index bus number - 1. The elements are structs, so they are
        /// changed in place through y_schiene[y - 1].field; changing a copy held in a local would
        /// leave the array untouched.
        /// </summary>
        schiene[] y_schiene;

        int y_schiene_count;

        /// <summary>
        /// Pickering variant with 16 buses. The lists must be allocated here because a default
        /// struct holds null lists, and reset_y_schine then calls Clear on them.
        /// </summary>
        public gbl_steuer_matrix(allgemein allg, matrix_pickering matrix_lxi, List<x_pin> pins)
        {
            this.matrix_lxi = null;
            torrara_matrix = null;
            matrix_pin = null;

            y_schiene_count = 0;

            this.allg = allg;
            allg.debug_log += "Init matrix_pickering";
            this.matrix_lxi = matrix_lxi;
            matrix_pin = new matrix_pin(matrix_lxi, pins);

            y_schiene_count = 16;
            y_schiene = new schiene[y_schiene_count];
            for (int i = 0; i < y_schiene_count; i++)
            {
                y_schiene[i].X_Ports = new List<int>();
                y_schiene[i].lock_port = new List<bool>();
            }
            reset_y_schine();
        }

        public gbl_steuer_matrix(allgemein allg, matrix_torrara torrara_matrix, List<x_pin> pins)
        {
            matrix_lxi = null;
            this.torrara_matrix = null;
            matrix_pin = null;

            y_schiene_count = 0;

            this.allg = allg;
            allg.debug_log += "Init torrara_matrix";
            this.torrara_matrix = torrara_matrix;
            matrix_pin = new matrix_pin(torrara_matrix, pins);

            // The Torrara variant has 8 buses, so valid y values here are 1 to 8.
            y_schiene_count = 8;
            y_schiene = new schiene[y_schiene_count];
            for (int i = 0; i < y_schiene_count; i++)
            {
                y_schiene[i].X_Ports = new List<int>();
                y_schiene[i].lock_port = new List<bool>();
            }
            reset_y_schine();
        }

        public void connect()
        {
            if (matrix_lxi != null)
                matrix_lxi.open_socket();
            if (torrara_matrix != null)
                torrara_matrix.connect();
        }

        public void disconnect()
        {
            if(matrix_lxi != null)
                matrix_lxi.close_socket();
            if (torrara_matrix != null)
                torrara_matrix.disconnect();
        }

        public void reset()
        {
            reset_matrix();
        }

        /// <summary>
        /// Returns the Pickering version as text, or the Torrara identification string filled in
        /// through the ref argument.
        /// </summary>
        public string ident()
        {
            string ident = "";
            if(matrix_lxi !=null)
                ident = matrix_lxi.get_version().ToString();
            if (torrara_matrix != null)
                torrara_matrix.get_idn(ref ident);
            return ident;
        }

        public int get_x_pin(string name)
        {
            allg.debug_log += "Matrix get_x_pin " + name;
            return matrix_pin.get_matrix(name);
        }

        /// <summary>
        /// Resolves x_name through matrix_pin. A negative result means the name is not mapped, and
        /// nothing is switched. Connections made here are never locked.
        /// </summary>
        public bool Set_Corsspoint(int y, string x_name, bool verbinden)
        {
            int x1 = get_x_pin(x_name);
            allg.debug_log += "Matrix set_port Y:" + y + " X: " + x1 + " Verbinden: " + verbinden;
            if (x1 >= 0)
            {
                return set_port(y, x1, verbinden, false);
            }
            return false;
        }

        public bool set_port(int y, int x1, bool verbinden)
        {
            allg.debug_log += "Matrix set_port Y:" + y + " X: " + x1 + " Verbinden: " + verbinden;
            return set_port(y, x1, verbinden, false);
        }

        /// <summary>
        /// Single-crosspoint worker. Connecting adds x1 and its lock flag to the bus record.
        /// Disconnecting removes every record entry equal to x1 or to -1. The record is updated
        /// whether or not retval reports hardware success. y must be between 1 and the bus count,
        /// or the array access throws.
        /// </summary>
        public bool set_port(int y, int x1, bool verbinden, bool sperren)
        {
            allg.debug_log += "Matrix set_port Y:" + y + " X: " + x1 + "Verbinden: " + verbinden + " sperren: " + sperren;
            Thread.Sleep(10);
            int x = Convert.ToInt16(verbinden);
            // Pickering reports success through the ref argument, while Torrara succeeds when
            // crosspoint_set returns Error.OK.
            bool retval = false;
            if (verbinden)
            {
                if (matrix_lxi != null)
                    matrix_lxi.M_set_port(y, x1, 1, ref retval);
                if (torrara_matrix != null)
                    if (torrara_matrix.crosspoint_set(x1, y, true) == matrix_torrara.Error.OK)
                        retval = true;

                y_schiene[y - 1].is_in_use = true;
                y_schiene[y - 1].X_Ports.Add(x1);
                y_schiene[y - 1].lock_port.Add(sperren);
            }
            else
            {
                if (matrix_lxi != null)
                    matrix_lxi.M_set_port(y, x1, 0, ref retval);
                if (torrara_matrix != null)
                    if (torrara_matrix.crosspoint_set(x1, y, false) == matrix_torrara.Error.OK)
                        retval = true;

            // After each removal the scan restarts from index 0 via goto, because RemoveAt shifts
            // later entries down. Example: X_Ports [5, 7, 5], disconnect 5 -> [7, 5] -> [7]. The
            // bus stays in use because one entry remains.
            REPEAT:
                for (int i = 0; i < y_schiene[y - 1].X_Ports.Count; i++)
                {
                    if(y_schiene[y-1].X_Ports[i] == x1 || y_schiene[y-1].X_Ports[i] == -1)
                    {
                        y_schiene[y - 1].X_Ports.RemoveAt(i);
                        y_schiene[y - 1].lock_port.RemoveAt(i);
                        i = 0;
                        goto REPEAT;
                    }
                }

                // Only an empty bus is released: its name is cleared, and get_free_y can hand it
                // out again.
                if (y_schiene[y - 1].X_Ports.Count == 0)
                {
                    y_schiene[y - 1].name = "";
                    y_schiene[y - 1].is_in_use = false;
                }
            }
            return retval;
        }

        public bool set_port(int y, int x1, int x2, bool verbinden)
        {

            allg.debug_log += "Matrix set_port Y:" + y +" X1: " + x1 + " X2: " + x2 + " Verbinden: " + verbinden;
            return set_port(y, x1, x2, verbinden, false);
        }

        /// <summary>
        /// Two-port version that bridges x1 and x2 over one bus. y == -1, which get_free_y returns
        /// when no bus is free, gives false without switching.
        /// </summary>
        public bool set_port(int y, int x1, int x2, bool verbinden, bool sperren)
        {
            allg.debug_log += "Matrix set_port Y:" + y + " X1: " + x1 + " X2: " + x2 + " Verbinden: " + verbinden + " sperren: " + sperren;
            Thread.Sleep(10);
            if (y != -1)
            {
                int x = Convert.ToInt16(verbinden);
                bool retval = false;
                if (verbinden)
                {
                    if (matrix_lxi != null)
                    {
                        matrix_lxi.M_set_port(y, x1, 1, ref retval);
                        matrix_lxi.M_set_port(y, x2, 1, ref retval);
                    }
                    // Because && short-circuits, the second Torrara crosspoint is set only when
                    // the first call returned 0, and retval is true only if both succeed.
                    if (torrara_matrix != null)
                        if (torrara_matrix.crosspoint_set(x1, y, true) == 0 && torrara_matrix.crosspoint_set(x2, y, true) == matrix_torrara.Error.OK)
                            retval = true;

                    y_schiene[y - 1].is_in_use = true;
                    y_schiene[y - 1].X_Ports.Add(x1);
                    y_schiene[y - 1].X_Ports.Add(x2);
                    y_schiene[y - 1].lock_port.Add(sperren);
                    y_schiene[y - 1].lock_port.Add(sperren);
                }
                else
                {
                // The label sits before the hardware calls, so each removal from the record also
                // repeats the two open commands before the scan restarts.
                REPEAT:
                    if (matrix_lxi != null)
                    {
                        matrix_lxi.M_set_port(y, x1, 0, ref retval);
                        matrix_lxi.M_set_port(y, x2, 0, ref retval);
                    }
                    if (torrara_matrix != null)
                        if (torrara_matrix.crosspoint_set(x1, y, false) == 0 && torrara_matrix.crosspoint_set(x2, y, false) == matrix_torrara.Error.OK)
                            retval = true;

                    for (int i = 0; i < y_schiene[y - 1].X_Ports.Count; i++)
                    {
                        if (y_schiene[y - 1].X_Ports[i] == x1 || y_schiene[y - 1].X_Ports[i] == x2 || y_schiene[y - 1].X_Ports[i] == -1)
                        {
                            y_schiene[y - 1].X_Ports.RemoveAt(i);
                            y_schiene[y - 1].lock_port.RemoveAt(i);
                            i = 0;
                            goto REPEAT;
                        }
                    }


                    if (y_schiene[y - 1].X_Ports.Count == 0)
                    {
                        y_schiene[y - 1].name = "";
                        y_schiene[y - 1].is_in_use = false;
                    }


                }
                return retval;
            }
            return false;
        }

        /// <summary>
        /// Names a bus so that get_y(string) and get_verbidnung_State can find it. The name is
        /// cleared when the bus empties or the record is reset.
        /// </summary>
        public bool set_y_name(int y, string name)
        {
            allg.debug_log += "Matrix set_y_name: " + y + " -> " + name;
            y_schiene[y - 1].name = name;
            return true;
        }

        /// <summary>
        /// The record is cleared only when the hardware reset reports success. On failure the
        /// record is kept and false is returned.
        /// </summary>
        public bool reset_matrix()
        {
            allg.debug_log += "Matrix reset_matrix";
            bool retval = false;
            if (matrix_lxi != null)
                retval = matrix_lxi.M_reset_matrix();
            if (torrara_matrix != null)
                if (torrara_matrix.crosspoint_clear() == matrix_torrara.Error.OK)
                    retval = true;

            if (retval == true)
            {
                reset_y_schine();
                return true;
            }
            return false;
        }

        private void reset_y_schine()
        {
            allg.debug_log += "Matrix reset_y_schine";
            for (int i = 0; i < y_schiene_count; i++)
            {
                y_schiene[i].is_in_use = false;
                y_schiene[i].X_Ports.Clear();
                y_schiene[i].lock_port.Clear();
                y_schiene[i].name = "";
            }
        }

        /// <summary>
        /// Returns the lowest free bus number (1-based), or -1 when every bus is in use.
        /// </summary>
        public int get_free_y()
        {
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].is_in_use == false)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the second free bus, not the first. Example: buses 1 and 3 used, 2 and 4 free
        /// -&gt; free = 2, then 4 is returned. Returns -1 when fewer than two buses are free.
        /// </summary>
        public int get_free_y_2()
        {
            int free = -1;
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].is_in_use == false && free == -1)
                {
                    free = i +1;
                }
                else
                if (y_schiene[i].is_in_use == false && free != -1)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Same pattern as get_free_y_2, but returns the third free bus number, or -1 when fewer
        /// than three are free.
        /// </summary>
        public int get_free_y_3()
        {
            int free = -1;
            int free2 = -1;
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].is_in_use == false && free == -1)
                {
                    free = i + 1;
                }
                else
                if (y_schiene[i].is_in_use == false && free != -1 && free2 == -1)
                {
                    free2 = i + 1;
                }
                else
                if (y_schiene[i].is_in_use == false && free != -1 && free2 != -1)
                {
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the lowest-numbered bus that records x, or -1. Unlike get_ys, it stops at the
        /// first match.
        /// </summary>
        public int get_y(int x)
        {
            List<int> x_used = new List<int>();
            for (int i = 0; i < y_schiene_count; i++)
            {
                for (int j = 0; j < y_schiene[i].X_Ports.Count; j++)
                        if (y_schiene[i].X_Ports[j] == x)
                            return i + 1;
            }
            return -1;
        }

        /// <summary>
        /// A bus number is added once per matching entry, so a bus holding x twice appears twice in
        /// the list.
        /// </summary>
        public List<int> get_ys(int x)
        {
            List<int> ys = new List<int>();
            for (int i = 0; i < y_schiene_count; i++)
            {
                for (int j = 0; j < y_schiene[i].X_Ports.Count; j++)
                    if (y_schiene[i].X_Ports[j] == x)
                        ys.Add(i + 1);
            }
            return ys;
        }

        public int get_y(string name)
        {
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].name == name)
                    return i + 1;
            }
            return -1;
        }


        /// <summary>
        /// Returns whether the first bus carrying this name is in use, and false when no bus has
        /// the name.
        /// </summary>
        public bool get_verbidnung_State(string name)
        {
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].name == name)
                    return y_schiene[i].is_in_use;

            }
            return false;
        }

        /// <summary>
        /// True when x1 and x2 are recorded on at least one common bus, meaning the record shows
        /// them joined through that bus.
        /// </summary>
        public bool check_verbindung(int x1, int x2)
        {
            List<int> x_ys_1;
            List<int> x_ys_2 = new List<int>();
            x_ys_1 = get_ys(x1);
            x_ys_2 = get_ys(x2);
            for (int i = 0; i < x_ys_1.Count; i++)
            {
                for (int j = 0; j < x_ys_2.Count; j++)
                {
                    if (x_ys_1[i] == x_ys_2[j] && (x_ys_1[i] != -1 || x_ys_2[j] != -1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same search as check_verbindung, but returns the first common bus number, in the order
        /// of x1's buses, or -1.
        /// </summary>
        public int get_y(int x1, int x2)
        {
            List<int> x_ys_1;
            List<int> x_ys_2 = new List<int>();
            x_ys_1 = get_ys(x1);
            x_ys_2 = get_ys(x2);
            for (int i = 0; i < x_ys_1.Count; i++)
            {
                for (int j = 0; j < x_ys_2.Count; j++)
                {
                    if (x_ys_1[i] == x_ys_2[j] && (x_ys_1[i] != -1 || x_ys_2[j] != -1))
                    {
                        return x_ys_1[i];
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Opens every unlocked crosspoint and leaves locked ones closed. Each disconnect goes
        /// through set_port, which removes every entry of that X on the bus, locked copies
        /// included. That is why the scan restarts at j = 0 after each change.
        /// </summary>
        public void reset_ports_unwichtig()
        {
            allg.debug_log += "reset_ports_unwichtig()";
            for (int i = 0; i < y_schiene_count; i++)
            {
                if (y_schiene[i].is_in_use)
                {
                    int j = 0;
                    while (j < y_schiene[i].X_Ports.Count)
                    {
                        if (!y_schiene[i].lock_port[j])
                        {
                            allg.debug_log += "reset_ports_unwichtig(): Clear Point: " + (i+1) + "|" + y_schiene[i].X_Ports[j];
                            set_port(i+1, y_schiene[i].X_Ports[j], false);
                            j = 0; //Y-Schiene hat sich verkürzt -> von Vorn anfangen zu suchen
                        }
                        else
                            j++;

                    }
                }
            }
        }


    }
}
