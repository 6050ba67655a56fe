/*
 * Drives a switching matrix of either Pickering type (16 Y rails) or Torrara type (8 Y rails) and
 * keeps its own table of which X ports sit on which Y rail. Each constructor stores one driver,
 * builds a matrix_pin for label-to-X lookups and empties the table. set_port opens or closes
 * crosspoints on the hardware and then updates the table, which get_free_y*, get_y, get_ys and
 * check_verbindung read without touching the hardware. Rails are numbered from 1 outside the
 * class. reset_matrix clears hardware and table together, while reset_ports_unwichtig opens every
 * crosspoint not marked as locked.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Pruefsystem_allg;

namespace Prüfsystem.Geräteklassen
{
    public class gbl_steuer_matrix
    {
        private matrix_pickering matrix_lxi;
        private matrix_torrara torrara_matrix;
        private matrix_pin matrix_pin;
        private allgemein allg;

        /// <summary>
        /// Bookkeeping for one Y rail. X_Ports and lock_port are parallel lists, and lock_port[i]
        /// says whether X_Ports[i] survives reset_ports_unwichtig. is_in_use is set on any connect
        /// and cleared only when X_Ports becomes empty. Because schiene is a struct, every change
        /// goes through y_schiene[index].field; changing a local copy would leave the array
        /// untouched.
        /// </summary>
        public struct schiene
        {
            public bool is_in_use;
            public List<int> X_Ports;
            public List<bool> lock_port;
            public string name;
        }

        /// <summary>
        /// Index is rail number minus one; the length is 16 or 8 depending on the constructor, and
        /// y_schiene_count holds that length.
        /// </summary>
        private schiene[] y_schiene;
        private int y_schiene_count;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="allg"></param>
        /// <param name="matrix_lxi"></param>
        public gbl_steuer_matrix(allgemein allg, matrix_pickering matrix_lxi)
        {
            this.matrix_lxi = null;
            this.torrara_matrix = null;
            this.matrix_pin = null;
            this.y_schiene_count = 0;

            this.allg = allg;

            this.allg.debug_log += "Init matrix_pickering";

            this.matrix_lxi = matrix_lxi;
            // matrix_pin is built from the same driver so that get_x_pin can translate header
            // labels to X numbers.
            this.matrix_pin = new matrix_pin(matrix_lxi);

            this.y_schiene_count = 16;
            this.y_schiene = new schiene[y_schiene_count];

            // Struct elements start with null lists, so each rail gets its own lists before
            // reset_y_schine clears them.
            for (int i = 0; i<y_schiene_count; i++)
            {
                this.y_schiene[i].X_Ports = new List<int>();
                this.y_schiene[i].lock_port = new List<bool>();
            }

            this.reset_y_schine();
        }

        public gbl_steuer_matrix(allgemein allg, matrix_torrara torrara_matrix)
        {
            this.matrix_lxi = null;
            this.torrara_matrix = null;
            this.matrix_pin = null;
            this.y_schiene_count = 0;

            this.allg = allg;

            this.allg.debug_log += "Init torrara_matrix";

            this.torrara_matrix = torrara_matrix;
            this.matrix_pin = new matrix_pin(torrara_matrix);

            // The Torrara matrix has 8 rails, so valid y values here are 1 to 8.
            this.y_schiene_count = 8;
            this.y_schiene = new schiene[y_schiene_count];

            for (int i = 0; i < y_schiene_count; i++)
            {
                this.y_schiene[i].X_Ports = new List<int>();
                this.y_schiene[i].lock_port = new List<bool>();
            }

            this.reset_y_schine();
        }


        /// <summary>
        /// Ermittelt den X Pin eines Pickering Headers.
        /// </summary>
        /// <param name="name"> Ist Label welches An dem Header ist</param>
        /// <returns></returns>
        public int get_x_pin(string name)
        {
            allg.debug_log += "Matrix get_x_pin " + name;
            // The label lookup is left entirely to matrix_pin; the rail table is not consulted.
            return this.matrix_pin.get_matrix(name);
        }


        /// <summary>
        /// Methode um eine Verbindung zu erzeugen oder abzubauen 
        /// </summary>
        /// <param name="y">Y-Schiene</param>
        /// <param name="x1">X-Port</param>
        /// <param name="verbinden">Verbindung setzen oder lösen</param>
        /// <returns></returns>
        public bool set_port(int y, int x1, bool verbinden)
        {
            allg.debug_log += "Matrix set_port Y:" + y.ToString() + " X: " + x1.ToString() + " Verbinden: " + verbinden.ToString();

            // Connections made through this overload are unlocked, so reset_ports_unwichtig may
            // open them later.
            return this.set_port(y, x1, verbinden, false);
        }


        /// <summary>
        /// Methode um eine Verbindung zu erzeugen oder abzubauen 
        /// </summary>
        /// <param name="y">Y-Schiene</param>
        /// <param name="x1">X-Port</param>
        /// <param name="verbinden">Verbindung setzen (true) oder lösen (false)</param>
        /// <param name="sperren">sperren eines Ports, dass er beim Prüfvorgang durch reset_ports_unwichtig() nicht abgebaut wird</param>
        /// <returns></returns>
        public bool set_port(int y, int x1, bool verbinden, bool sperren)
        {
            allg.debug_log += "Matrix set_port Y:" + y.ToString() + " X: " + x1.ToString() + "Verbinden: " + verbinden.ToString() + " sperren: " + sperren.ToString();
            // A 10 ms pause comes before every switching command, including each port released by
            // reset_ports_unwichtig.
            Thread.Sleep(10);

            // state ends up as the hardware result. For Pickering it is whatever M_set_port writes
            // back, and for Torrara it is true only if crosspoint_set returned OK.
            bool state = false;

            if (verbinden)
            {
                if (this.matrix_lxi != null)
                {
                    this.matrix_lxi.M_set_port(y, x1, 1, ref state);
                }

                if (this.torrara_matrix != null)
                {
                    // Torrara takes the X port first and the Y rail second, the reverse of the
                    // Pickering call.
                    if (this.torrara_matrix.crosspoint_set(x1, y, true) == matrix_torrara.Error.OK)
                    {
                        state = true;
                    }
                }

                // The table is updated whether or not the hardware reported success, so get_y and
                // get_free_y follow the request rather than state.
                this.y_schiene[y - 1].is_in_use = true;
                this.y_schiene[y - 1].X_Ports.Add(x1);
                this.y_schiene[y - 1].lock_port.Add(sperren);
            }
            else
            {
                if (this.matrix_lxi != null)
                {
                    this.matrix_lxi.M_set_port(y, x1, 0, ref state);
                }

                if (this.torrara_matrix != null)
                {
                    if (this.torrara_matrix.crosspoint_set(x1, y, false) == matrix_torrara.Error.OK)
                    {
                        state = true;
                    }
                }

                // Removes every entry equal to x1, and any -1 entry, together with its lock flag.
                // Setting i = -1 restarts the scan at 0 after each removal, so no element is
                // skipped after the list shifts. Example: X_Ports [5, 7, 5] with x1 = 5 becomes
                // [7].
                for (int i = 0; i < this.y_schiene[y - 1].X_Ports.Count; i++)
                {
                    if (this.y_schiene[y - 1].X_Ports[i] == x1 || this.y_schiene[y - 1].X_Ports[i] == -1)
                    {
                        this.y_schiene[y - 1].X_Ports.RemoveAt(i);
                        this.y_schiene[y - 1].lock_port.RemoveAt(i);

                        i = -1;
                    }
                }


                // A rail with no ports left is freed and loses its name, so get_y(name) no longer
                // finds it.
                if (this.y_schiene[y - 1].X_Ports.Count == 0)
                {
                    this.y_schiene[y - 1].name = "";
                    this.y_schiene[y - 1].is_in_use = false;
                }
            }

            return state;
        }


        /// <summary>
        /// Methode um eine Verbindung zu erzeugen oder abzubauen 
        /// </summary>
        /// <param name="y">Y-Schiene</param>
        /// <param name="x1">X-Port</param>
        /// <param name="x2">X-Port</param>
        /// <param name="verbinden">Verbindung setzen (true) oder lösen (false)</param>
        /// <returns></returns>
        public bool set_port(int y, int x1, int x2, bool verbinden)
        {
            allg.debug_log += "Matrix set_port Y:" + y.ToString() + " X1: " + x1.ToString() + " X2: " + x2.ToString() + " Verbinden: " + verbinden.ToString();

            // Connections made through this overload are unlocked.
            return this.set_port(y, x1, x2, verbinden, false);
        }


        /// <summary>
        /// Methode um eine Verbindung erzeugen oder abzubauen. 
        /// </summary>
        /// <param name="y">Y-Schiene</param>
        /// <param name="x1">X-Port</param>
        /// <param name="x2">X-Port</param>
        /// <param name="verbinden">Verbindung setzen (true) oder lösen (false)</param>
        /// <param name="sperren">sperren eines Ports, dass er beim Prüfvorgang durch reset_ports_unwichtig() nicht abgebaut wird</param>
        /// <returns></returns>
        public bool set_port(int y, int x1, int x2, bool verbinden, bool sperren)
        {
            allg.debug_log += "Matrix set_port Y:" + y.ToString() + " X1: " + x1.ToString() + " X2: " + x2.ToString() + " Verbinden: " + verbinden.ToString() + " sperren: " + sperren.ToString();
            Thread.Sleep(10);

            // A y of -1 is what get_free_y and get_y return when nothing matches; it is answered
            // with false here instead of indexing y_schiene[-2].
            if (y != -1)
            {
                bool state = false;

                if (verbinden)
                {
                    if (this.matrix_lxi != null)
                    {
                        // With Pickering both calls write the same state, so the result reflects
                        // only the second port.
                        this.matrix_lxi.M_set_port(y, x1, 1, ref state);
                        this.matrix_lxi.M_set_port(y, x2, 1, ref state);
                    }

                    if (this.torrara_matrix != null)
                    {
                        // && short-circuits: if x1 fails, x2 is not switched and state stays
                        // false.
                        if (this.torrara_matrix.crosspoint_set(x1, y, true) == matrix_torrara.Error.OK &&
                            this.torrara_matrix.crosspoint_set(x2, y, true) == matrix_torrara.Error.OK)
                        {
                            state = true;
                        }
                    }

                    // Both ports are recorded with the same lock flag, two entries per call, so
                    // repeated connects make the lists grow.
                    this.y_schiene[y - 1].is_in_use = true;

                    this.y_schiene[y - 1].X_Ports.Add(x1);
                    this.y_schiene[y - 1].X_Ports.Add(x2);

                    this.y_schiene[y - 1].lock_port.Add(sperren);
                    this.y_schiene[y - 1].lock_port.Add(sperren);
                }
                else
                {
                    bool entfernt = true;

                    // Each pass reissues the open commands for both ports and removes one matching
                    // entry (x1, x2 or -1). The loop ends after a pass that finds nothing, so n
                    // matching entries mean n + 1 passes of hardware commands.
                    while (entfernt)
                    {
                        entfernt = false;

                        if (this.matrix_lxi != null)
                        {
                            this.matrix_lxi.M_set_port(y, x1, 0, ref state);
                            this.matrix_lxi.M_set_port(y, x2, 0, ref state);
                        }

                        if (this.torrara_matrix != null)
                        {
                            if (this.torrara_matrix.crosspoint_set(x1, y, false) == matrix_torrara.Error.OK &&
                                this.torrara_matrix.crosspoint_set(x2, y, false) == matrix_torrara.Error.OK)
                            {
                                state = true;
                            }
                        }

                        for (int i = 0; i < this.y_schiene[y - 1].X_Ports.Count; i++)
                        {
                            if (this.y_schiene[y - 1].X_Ports[i] == x1 || this.y_schiene[y - 1].X_Ports[i] == x2 || this.y_schiene[y - 1].X_Ports[i] == -1)
                            {
                                this.y_schiene[y - 1].X_Ports.RemoveAt(i);
                                this.y_schiene[y - 1].lock_port.RemoveAt(i);

                                entfernt = true;
                                break;
                            }
                        }
                    }


                    if (this.y_schiene[y - 1].X_Ports.Count == 0)
                    {
                        this.y_schiene[y - 1].name = "";
                        this.y_schiene[y - 1].is_in_use = false;
                    }
                }

                return state;
            }

            return false;
        }


        /// <summary>
        /// Legt den Namen einer y-Schiene
        /// </summary>
        /// <param name="y"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool set_y_name(int y, string name)
        {
            allg.debug_log += "Matrix set_y_name: " + y.ToString() + " -> " + name;

            // The name is stored without checks and no other rail's name is cleared, so
            // get_y(name) returns the lowest rail that carries it.
            this.y_schiene[y - 1].name = name;
            return true;
        }
        
        /// <summary>
        /// Setzt die Matrix zurück
        /// </summary>
        /// <returns></returns>
        public bool reset_matrix()
        {
            allg.debug_log += "Matrix reset_matrix";

            // state is true if the Pickering reset reports true or the Torrara clear returns OK.
            // Only then is the table wiped, so on failure the recorded connections remain.
            bool state = false;

            if (this.matrix_lxi != null)
            {
                state = this.matrix_lxi.M_reset_matrix();
            }

            if (this.torrara_matrix != null)
            {
                if (this.torrara_matrix.crosspoint_clear() == matrix_torrara.Error.OK)
                {
                    state = true;
                }
            }

            if (state == true)
            {
                this.reset_y_schine();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resettet alle Werte der Y-Schienen
        /// </summary>
        private void reset_y_schine()
        {
            allg.debug_log += "Matrix reset_y_schine";

            // The lists are cleared, not replaced, so the lists made in the constructor are
            // reused.
            for (int i = 0; i<this.y_schiene_count; i++)
            {
                this.y_schiene[i].is_in_use = false;
                this.y_schiene[i].X_Ports.Clear();
                this.y_schiene[i].lock_port.Clear();

                this.y_schiene[i].name = "";
            }
        }

        /// <summary>
        /// Liefert eine freie Y-Schiene
        /// </summary>
        /// <returns></returns>
        public int get_free_y()
        {
            // Returns the lowest unused rail number, or -1 when all rails are in use.
            for (int i = 0; i < this.y_schiene_count; i++)
            {
                if (this.y_schiene[i].is_in_use == false)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Liefert eine freie Y-Schiene
        /// </summary>
        /// <returns></returns>
        public int get_free_y_2()
        {
            // Skips the first free rail and returns the second one. Example with 8 rails and rails
            // 1 and 3 in use: get_free_y gives 2, this method gives 4 and get_free_y_3 gives 5.
            int temp = -1;

            for (int i = 0; i < this.y_schiene_count; i++)
            {
                //ist die schiene frei wir der wert gespeichert
                if (this.y_schiene[i].is_in_use == false && temp == -1)
                {
                    temp = i + 1;
                }
                //wenn der wert noch gesetzt ist und eine weitere schiene frei ist wird der wert zurück geliefert
                else if (this.y_schiene[i].is_in_use == false && temp != -1)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Liefert eine freie Y-Schiene
        /// </summary>
        /// <returns></returns>
        public int get_free_y_3()
        {
            // Same pattern one step further: temp1 and temp2 only mark the first two free rails,
            // and the third free rail is returned, or -1 if there are fewer than three.
            int temp1 = -1;
            int temp2 = -1;

            for (int i = 0; i < this.y_schiene_count; i++)
            {
                //ist die schiene frei wir der wert gespeichert
                if (this.y_schiene[i].is_in_use == false && temp1 == -1)
                {
                    temp1 = i + 1;
                }
                //wenn der wert noch gesetzt ist und eine weitere schiene frei ist wird der wert zwischengespeichert
                else if (this.y_schiene[i].is_in_use == false && temp1 != -1 && temp2 == -1)
                {
                    temp2 = i + 1;
                }
                //wenn der wert noch gesetzt ist und eine weitere schiene frei ist wird der wert zurück geliefert
                else if (this.y_schiene[i].is_in_use == false && temp1 != -1 && temp2 != -1)
                {
                    return i + 1;
                }
            }

            return -1;
        }


        /// <summary>
        /// Liefert den Y-Port welcher gesucht wird
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public int get_y(int x)
        {
            // Returns the lowest rail whose X_Ports contains x, or -1.
            for (int i = 0; i<this.y_schiene_count; i++)
            {
                for (int j = 0; j<this.y_schiene[i].X_Ports.Count; j++)
                {
                    if (this.y_schiene[i].X_Ports[j] == x)
                    {
                        return i+1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Liefert den Y-Port welcher gesucht wird
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public List<int> get_ys(int x)
        {
            // Holds one entry per occurrence, in ascending rail order. A port recorded twice on a
            // rail appears twice, and a port on no rail gives an empty list.
            List<int> ys = new List<int>();

            for (int i = 0; i < this.y_schiene_count; i++)
            {
                for (int j = 0; j < this.y_schiene[i].X_Ports.Count; j++)
                {
                    if (this.y_schiene[i].X_Ports[j] == x)
                    {
                        ys.Add(i + 1);
                    }
                }
            }

            return ys;
        }


        /// <summary>
        /// Liefert den Y-Port welcher gesucht wird
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int get_y(string name)
        {
            for (int i = 0; i < this.y_schiene_count; i++)
            {
                // Unused rails hold an empty name after a reset, so get_y("") returns the first
                // rail without a name.
                if (this.y_schiene[i].name == name)
                {
                    return i + 1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Liefert, ob die Y-Schiene mit dem gesuchten Namen belegt ist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool get_verbidnung_State(string name)
        {
            // A name that is not found gives false, the same as a named rail that is not in use.
            for (int i = 0; i < this.y_schiene_count; i++)
            {
                if (this.y_schiene[i].name == name)
                {
                    return this.y_schiene[i].is_in_use;
                }
            }

            return false;
        }

        /// <summary>
        /// Kontrolliert ob schon einer der Ports mit einander verbunden ist
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        public bool check_verbindung(int x1, int x2)
        {
            // True when x1 and x2 share at least one rail in the table, whatever the hardware
            // state is. Example: x1 on rails [2, 5] and x2 on [5] gives true.
            List<int> x1_y = new List<int>();

            List<int> x2_y = new List<int>();

            x1_y = get_ys(x1);
            x2_y = get_ys(x2);

            for (int i = 0; i<x1_y.Count; i++)
            {
                for (int j = 0; j<x2_y.Count; j++)
                {
                    if (x1_y[i] == x2_y[j] && x1_y[i] != -1 && x2_y[j] != -1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Liefert die Y-Schiene, über die beide Ports mit einander verbunden sind
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="x2"></param>
        /// <returns></returns>
        public int get_y(int x1, int x2)
        {
            List<int> x1_y = new List<int>();

            List<int> x2_y = new List<int>();

            x1_y = get_ys(x1);
            x2_y = get_ys(x2);

            // The first common rail in x1's ascending list is taken, so the lowest shared rail
            // number is returned.
            for (int i = 0; i < x1_y.Count; i++)
            {
                for (int j = 0; j < x2_y.Count; j++)
                {
                    if (x1_y[i] == x2_y[j] && x1_y[i] != -1 && x2_y[j] != -1)
                    {
                        return x1_y[i];
                    }
                }
            }

            return -1;
        }


        /// <summary>
        /// Entfernt alle nicht gesperrten Ports 
        /// </summary>
        /// <returns></returns>
        public void reset_ports_unwichtig()
        {
            allg.debug_log += "reset_ports_unwichtig()";

            // Count() here is the LINQ extension on the array and equals its length.
            for (int i = 0; i < this.y_schiene.Count(); i++)
            {
                if (this.y_schiene[i].is_in_use == true)
                {
                    // j is not advanced in the loop header. Unlocked entries are opened through
                    // set_port, which removes them from this rail together with every other entry
                    // with the same X and any -1, so the scan restarts at 0. Locked entries are
                    // stepped over.
                    for (int j = 0; j < this.y_schiene[i].X_Ports.Count;)
                    {
                        if (this.y_schiene[i].lock_port[j] == false)
                        {
                            allg.debug_log += "reset_ports_unwichtig(): Clear Point: " + (i + 1).ToString() + "|" + this.y_schiene[i].X_Ports[j].ToString();

                            // Uses the three-argument overload, so each release is logged twice
                            // and delayed by 10 ms.
                            this.set_port(i + 1, this.y_schiene[i].X_Ports[j], false);

                            j = 0;
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }

        }
    }
}
