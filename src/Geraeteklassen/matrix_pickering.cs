/*
 * Switches crosspoints on a Pickering matrix card reached over the network through the Picmlx and
 * Piplx interop modules. open_socket connects to ip and port and stores the handle in session,
 * which every later call passes on. The card is opened into cardnum before each reset or switching
 * call. verbindung records a successful connect, and get_socket_state checks it against the module
 * version.
 */
using System;
using System.Collections.Generic;
using Pickering.Picmlx.Interop;
using Pickering.Piplx.Interop;

namespace Geraete.Geräteklassen
{
    public class matrix_pickering
    {
        int port;
        /// <summary>
        /// Record kept for each of the 16 entries in y_schine; the constructor creates both lists
        /// for every entry.
        /// </summary>
        public struct schine
        {
            public bool is_in_use;
            public List<int> X_Ports;
            public List<bool> lock_port;
            public string name;
        }
        schine[] y_schine;

        private bool verbindung = false;

        string ip = "";
        int session = 0;

        int cardnum = 0;


        public matrix_pickering (string ip, int port)
        {
            this.port = port;
            this.ip = ip;
            y_schine = new schine[16];
            for (int i = 0; i < 16; i++)
            {
                y_schine[i].X_Ports = new List<int>();
                y_schine[i].lock_port = new List<bool>();
            }
               
        }

        public string open_socket() // Verbinduung mit Lan-Crossover-Card über das Netzwerk öffnen
        {
            int status;
            try
            {
                // A status of 0 from Connect counts as success. Any other status, and any
                // exception from the module, ends in the same thrown exception.
                status = PicmlxModule.Connect(0, ip, port, 2000, ref session);
                if (status == 0)
                {
                    verbindung = true;
                    return "Verbindung hergestellt";
                }
                else
                {
                    verbindung = false;
                    throw new Exception("Fehler! Verbindung fehlgeschlagen!");
                }
            }
            catch
            {
                verbindung = false;
                throw new Exception("Fehler! Verbindung fehlgeschlagen!");
            }
        }

        public void close_socket()
        {
            // The disconnect status is not checked, and the flag is cleared whatever Disconnect
            // returns.
            int status = PicmlxModule.Disconnect(session);
            verbindung = false;
        }

        public bool get_socket_state() // returned true wenn Netzteil verbunden ist
        {
            try
            {
                if (!verbindung)
                {
                    return false;
                }
                if (get_version() != 0)
                {
                    verbindung = true;
                    return true;
                }
                else
                {
                    verbindung = false;
                    return false;
                }
            }
            catch
            {
                verbindung = false;
                return false;
            }

        }

        public int get_version() // fragt Modelltyp ab
        {
            return PicmlxModule.GetVersion();
        }



        public bool M_reset_matrix() // Matrix auf start Schaltung zurücksetzen
        {
            // The open status is not checked here; only a ClearCard status of 0 gives true.
            PiplxModule.OpenSpecifiedCard(session, 0, 5, ref cardnum);
            if (PiplxModule.ClearCard(session, cardnum) == 0)
                return true;
            return false;
        }

        public bool M_set_port (int y, int x1, int verbinden, ref bool crosspoint_state) // Matrixeingang mit Matrixausgang verbinden
        {
            int status = PiplxModule.OpenSpecifiedCard(session, 0, 5, ref cardnum);
            // 1. false falls Card noch nicht geöffnet wurde
            // 2. öffnet die Card falls Card noch nicht geöffnet wurde

            if (status == 0)
            {
            // The return value is true whenever the card opened. Whether the switch took effect is
            // reported through crosspoint_state, which is set by reading the crosspoint back and
            // comparing it with verbinden; for example, verbinden 1 and a read-back of 1 give
            // true.
            PiplxModule.OpCrosspoint(session, cardnum, 1, y, x1, verbinden);
            short state = new short();
            PiplxModule.ViewCrosspoint(session, cardnum, 1, y, x1, ref state);
            // state == verbuinden , so ist der crosspoint in dem gewünschetn state
            // ließt crosspoint aus um sicherzustellen, dass dieser im gegwünschten state ist
            if (state == verbinden)
                crosspoint_state = true;
            else
                    crosspoint_state = false;
                return true;
            }
            else
                return false;
        }
    }
}
