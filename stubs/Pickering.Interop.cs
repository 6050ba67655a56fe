// Stand-in für die Pickering-Treiber (Pickering.Picmlx.Interop für die LAN-Sitzung, Pickering.Piplx.Interop für die Karten),
// die nur unter Windows mit installiertem Treiber da sind. Nur die Member, die matrix_pickering ruft;
// dahinter eine simulierte Matrixkarte, die ihre Koppelpunkte je Karte hält. 0 heißt wie beim Treiber: kein Fehler.
using System.Collections.Generic;

namespace Pickering.Picmlx.Interop
{
    public static class PicmlxModule
    {
        private static int letzte_session = 0;

        /// <summary>Die zuletzt geöffnete Session (damit ein Test die Koppelpunkte mit ViewCrosspoint nachsehen kann).</summary>
        public static int neueste_session { get { return letzte_session; } }

        public static int Connect(int bus, string address, int port, int timeout, ref int session)
        {
            session = System.Threading.Interlocked.Increment(ref letzte_session);
            return 0;
        }

        public static int Disconnect(int session)
        {
            Pickering.Piplx.Interop.PiplxModule.session_schliessen(session);
            return 0;
        }

        public static int GetVersion()
        {
            return 100;
        }
    }
}

namespace Pickering.Piplx.Interop
{
    public static class PiplxModule
    {
        // Koppelpunkte je (Session, Karte): Menge aus (Subunit, Zeile, Spalte)
        private static readonly Dictionary<(int, int), HashSet<(int, int, int)>> karten = new Dictionary<(int, int), HashSet<(int, int, int)>>();

        private const int karte_nicht_offen = 1;

        internal static void session_schliessen(int session)
        {
            lock (karten)
            {
                foreach (var k in new List<(int, int)>(karten.Keys))
                    if (k.Item1 == session) karten.Remove(k);
            }
        }

        public static int OpenSpecifiedCard(int session, int bus, int slot, ref int card)
        {
            card = slot;
            lock (karten)
                if (!karten.ContainsKey((session, card)))
                    karten[(session, card)] = new HashSet<(int, int, int)>();
            return 0;
        }

        public static int ClearCard(int session, int card)
        {
            lock (karten)
            {
                if (!karten.TryGetValue((session, card), out var punkte)) return karte_nicht_offen;
                punkte.Clear();
            }
            return 0;
        }

        public static int OpCrosspoint(int session, int card, int subunit, int row, int column, int state)
        {
            lock (karten)
            {
                if (!karten.TryGetValue((session, card), out var punkte)) return karte_nicht_offen;
                if (state != 0) punkte.Add((subunit, row, column));
                else punkte.Remove((subunit, row, column));
            }
            return 0;
        }

        public static int ViewCrosspoint(int session, int card, int subunit, int row, int column, ref short state)
        {
            lock (karten)
            {
                if (!karten.TryGetValue((session, card), out var punkte)) return karte_nicht_offen;
                state = (short)(punkte.Contains((subunit, row, column)) ? 1 : 0);
            }
            return 0;
        }
    }
}
