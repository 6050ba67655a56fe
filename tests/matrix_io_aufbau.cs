/*
 * Builds, for each test instance, the matrix, the LAN load and the gbl_steuer_IO that
 * io_matrix_tests use. The constructor connects the matrix and the load to their standins before
 * gbl_steuer_IO is created. Dispose disconnects the clients before disposing the standins.
 * verbunden and last_zustand let tests assert on what the standins received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geraete.Geräteklassen;
using Geraete.Global;
using Pruefsystem_allg;
using Stubs;

namespace Geraete.Tests
{
    /// <summary>gbl_steuer_IO mit Torrara-Matrix und Kikusui-Last (LAN), wie ein Prüfprogramm es aufbaut.</summary>
    public abstract class matrix_io_aufbau : IDisposable
    {
        protected readonly matrix_torrara_standin matrix_standin = new matrix_torrara_standin();
        protected readonly kikusui_lxi_standin last_standin = new kikusui_lxi_standin();
        /// <summary>
        /// pins.lxi() supplies the name to X number list that both gbl_steuer_matrix and verbunden
        /// use.
        /// </summary>
        protected readonly List<x_pin> pinliste = pins.lxi();
        protected readonly gbl_steuer_matrix matrix;
        protected readonly last_kikusui_lxi lxi = new last_kikusui_lxi("127.0.0.1");
        protected readonly gbl_steuer_last last;
        protected readonly gbl_steuer_IO io;
        protected string fehler = "";

        protected matrix_io_aufbau()
        {
            var allg = new allgemein();
            matrix = new gbl_steuer_matrix(allg, new matrix_torrara("127.0.0.1"), pinliste);
            matrix.connect();
            lxi.connect();
            last = new gbl_steuer_last(allg, lxi);
            // modul_typ 0 here; this overload takes the matrix and the load instead of a
            // multiport.
            io = new gbl_steuer_IO(allg, new file_handler(), 0, matrix, last);
        }

        public void Dispose()
        {
            matrix.disconnect();
            lxi.disconnect();
            matrix_standin.Dispose();
            last_standin.Dispose();
        }

        /// <summary>true, wenn die beiden Pins auf der Matrix über eine Y-Schiene verbunden sind.</summary>
        protected bool verbunden(string pin1, string pin2)
        {
            // First throws if a name is missing from pinliste, so a misspelt pin fails the test
            // instead of returning false.
            int x1 = pinliste.First(p => p.name == pin1).nr, x2 = pinliste.First(p => p.name == pin2).nr;
            // Checks rails 1 to 8. For example, both pins closed on rail 3 gives true, while the
            // pins on rails 3 and 5 only gives false.
            return Enumerable.Range(1, 8).Any(y => matrix_standin.verbunden(x1, y) && matrix_standin.verbunden(x2, y));
        }

        /// <summary>Zustand der Last nach einer Abfrage (die vorigen Einstellungen sind verarbeitet).</summary>
        protected kikusui_last_modell last_zustand()
        {
            double u = 0;
            // The voltage value is discarded; only the query's round trip matters.
            last.get_spannung(ref u);
            return last_standin.last;
        }
    }
}
