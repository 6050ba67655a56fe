// Stand-in für die .NET-API von NI-488.2 (NationalInstruments.NI4882, nur mit NI-Treiber und GPIB-Karte).
// Nur die Member, die cls_GPIB ruft. Statt des Busses eine Tabelle: je (Board, Adresse) ein simuliertes Gerät,
// das der Test anschließt. Wie am echten Bus verwirft ein neuer Befehl eine nicht abgeholte Antwort;
// ReadString ohne Antwort läuft in den Timeout.
using System;
using System.Collections.Generic;
using Stubs;

namespace NationalInstruments.NI4882
{
    public class GpibException : Exception
    {
        public GpibException(string message) : base(message) { }
    }

    public class Device : IDisposable
    {
        /// <summary>Die Geräte am simulierten Bus, je (Board, primäre Adresse).</summary>
        public static readonly Dictionary<(int, byte), geraet_modell> bus = new Dictionary<(int, byte), geraet_modell>();

        private readonly int board;
        private readonly byte adresse;
        private string ausgabe = null;

        public Device(int boardNumber, byte primaryAddress)
        {
            board = boardNumber;
            adresse = primaryAddress;
        }

        private geraet_modell geraet()
        {
            lock (bus)
            {
                if (!bus.TryGetValue((board, adresse), out geraet_modell g))
                    throw new GpibException("No Listeners on the GPIB (Board " + board + ", Adresse " + adresse + ")");
                return g;
            }
        }

        public void Write(string data)
        {
            geraet_modell g = geraet();
            lock (g) ausgabe = g.befehl(data.Trim());
        }

        public string ReadString()
        {
            geraet();
            if (ausgabe == null)
                throw new GpibException("Timeout: keine Antwort vom Gerät");
            string s = ausgabe;
            ausgabe = null;
            return s;
        }

        public void Dispose()
        {
            ausgabe = null;
        }
    }
}
