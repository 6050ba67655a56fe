// Stand-in für den Prüfadapter auf 127.0.0.1 (Port frei wählbar): *IDN? (Version), pins_get ("OK n", n die 16 Eingänge
// als Zahl, vom Test gesetzt), pwm_set compare top (stellt den Servo; Antwort "OK").
using System;

namespace Stubs
{
    public class pruef_adapter_standin : IDisposable
    {
        /// <summary>Die 16 Eingänge des Adapters als Zahl (Bit 15 zuerst), vom Test gesetzt.</summary>
        public volatile int eingaenge;
        /// <summary>Die letzte Servostellung (compare, top) und wie oft der Servo gestellt wurde.</summary>
        public (int, int) servo;
        public int servo_bewegungen;
        private readonly tcp_server server;
        public int port { get { return server.port; } }

        public pruef_adapter_standin(int port = 0) { server = new tcp_server(port, befehl); }

        private string befehl(string zeile)
        {
            if (zeile == "*IDN?") return "P-Adapter V1.3\n";
            if (zeile == "pins_get") return "OK " + eingaenge + "\n";
            if (zeile.StartsWith("pwm_set "))
            {
                string[] werte = zeile.Split(' ');
                servo = (int.Parse(werte[1]), int.Parse(werte[2]));
                servo_bewegungen++;
                return "OK\n";
            }
            return "ERR\n";
        }

        public void Dispose() { server.Dispose(); }
    }
}
