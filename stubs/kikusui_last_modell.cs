// Stand-in: Modell der elektronischen Last Kikusui PLZ, gemeinsam für den Treiber-Stand-in (USB) und den LAN-Stand-in.
// Die Last hängt an einer Quelle, deren Spannung der Test setzt; eingeschaltet zieht sie Strom nach Betriebsart
// (CR: Spannung x Leitwert, CC: eingestellter Strom), ausgeschaltet keinen.
namespace Stubs
{
    public class kikusui_last_modell
    {
        public double quelle_spannung;
        public bool ein;
        public bool modus_cr;
        public double leitwert;
        public double strom_soll;

        public double strom()
        {
            if (!ein) return 0;
            // In CC mode this gives the set current even at zero source voltage, unlike a real
            // load.
            return modus_cr ? quelle_spannung * leitwert : strom_soll;
        }

        public double leistung()
        {
            return quelle_spannung * strom();
        }

        public void reset()
        {
            ein = false;
            modus_cr = false;
            leitwert = 0;
            strom_soll = 0;
        }
    }
}
