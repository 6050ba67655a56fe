using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Pruefsystem_allg;

namespace Geraete.Geräteklassen
{
    /// <summary>
    /// Same command set as the GPIB class, sent as lines over a 9600-baud serial port. Commands
    /// need an open port; otherwise they are logged and skipped, and queries return "".
    /// </summary>
    public class kalibrator_martel3001_serial
    {
        // klasse um den Kalibrator über die serielle Schnittstelle zu steuern

        string port; // Port des Geräts
        SerialPort mySerialPort;
        allgemein allg;
        bool verbindung;

        public kalibrator_martel3001_serial(allgemein allg, string port)
        {
            this.port = "COM3";
            verbindung = false;
            // konstruktor
            this.allg = allg;
            this.port = port;
            allg.debug_log += "cls_martel3001 Init Serial";
            mySerialPort = new SerialPort(port, 9600);
        }

        public bool connect() // verbinde mit dem Kalibrator
        {
            allg.debug_log += "cls_martel3001 connect ";
            try
            {
                mySerialPort.ReadTimeout = 2000; // nicht endlos auf eine Antwort warten
                // Only IOException and UnauthorizedAccessException are logged and turned into
                // false; any other exception from Open reaches the caller.
                mySerialPort.Open();
                allg.debug_log += " cls_martel3001 Port Open OK";
                verbindung = true;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                allg.debug_log += " cls_martel3001 Port Open Error: " + ex.Message;
                return false;
            }
        }
 
        public bool disconnect() // trenne verbindung zum Kalibrator falls verbunden
        {
            allg.debug_log += "cls_martel3001 disconnect ";
            if (mySerialPort.IsOpen)
            {
                try
                {
                    mySerialPort.Close();
                    allg.debug_log += "cls_martel3001 disconnect  OK";
                }
                catch { }

                mySerialPort = new SerialPort(port, 9600); // geschlossener Port, connect öffnet ihn wieder
                verbindung = false;
            }
            // Returns true even when the port was not open.
            return true;
        }

        public bool get_socket_state() // returned true wenn Kalibrator verbunden ist
        {
            if (!verbindung)
            {
                return false;
            }
            string value = "";
            get_idn (ref value);
            // As in the GPIB class, a failed query leaves value at "", which counts as not
            // connected.
            if (value == "null" || value == "timeout" || value == "")
            {
                return false;
            }
            verbindung = true;
            return true;
        }


        private void write(string send) // schreibe etwas an die Schnitstelle
        {
            if (!mySerialPort.IsOpen)
            {
                allg.debug_log += "cls_martel3001 write_read nicht verbunden ";
                return;
            }
            mySerialPort.WriteLine(send);
        }

        private string write_read(string send) // write und wartet auf antwort
        {
            if (!mySerialPort.IsOpen)
            {
                allg.debug_log += "cls_martel3001 write_read nicht verbunden ";
                return "";
            }
            mySerialPort.WriteLine(send);
            Thread.Sleep(100); // warte kurz
            // ReadLine blocks for up to the 2000 ms ReadTimeout and throws TimeoutException if no
            // line arrives. get_idn catches that, but the measurement methods do not, so there it
            // reaches the caller.
            return mySerialPort.ReadLine();
        }

        public void get_idn(ref string idn) // gebe identifkator des Kalibrators zurück
        {
            // fragt identifkaotr des Kalibrators ab
            try
            {
                idn = write_read("*IDN?"); // frage idn ab
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException) // Fehler beim Senden oder keine Antwort
            {
                allg.debug_log += "cls_martel3001 get_idn Error: " + ex.Message;
            }
        }

        public double getStromEingang(double range)
        {
            string helfer;
           double wert = 0;
            // setze Messfunktion
            write("ISO_MEAS DCI");
            // wert ausgeben
            helfer = write_read("VAL?");
            //filtert wert heraus
            helfer = helfer.Split(',')[0];
            // Split on an empty answer yields [""], so a closed port gives NaN. Non-numeric text
            // makes double.Parse throw.
            wert = helfer == "" ? double.NaN : double.Parse(helfer, System.Globalization.CultureInfo.InvariantCulture);  //strom, leer: nicht verbunden

            return wert;
        }

        public double getSpannungEingang(double range)
        {
            // Same range choice as in the GPIB class: |range| <= 10 selects DC10V, anything above
            // selects DC100V.
            if(Math.Abs(range)<=10)
            {
                write("ISO_MEAS DC10V");
                
            }
            else
            {
                write("ISO_MEAS DC100V");
                
            }

            string helfer;
            double wert = 0;
            // wert ausgeben
            helfer = write_read("VAL?");
            //filtert wert heraus
            helfer = helfer.Split(',')[0];
            wert = helfer == "" ? double.NaN : double.Parse(helfer, System.Globalization.CultureInfo.InvariantCulture);  //Spannung, leer: nicht verbunden

            return wert;
        }


        /// <summary>
        /// The value is formatted in the current culture and any comma is turned into a point, e.g.
        /// 1,5 is sent as "OUT 1.5 A".
        /// </summary>
        public void setStromAusgang (double strom)
        {
           
            // Sende Strom
            write("OUT " + strom.ToString().Replace(',','.') + " A");
          
        }

        public void setSpannungAusgang(double spannung)
        {
            
            // Sende Spannung
            write("OUT " + spannung.ToString().Replace(',', '.') + " V");
        }

        /// <summary>
        /// Above 400 Ω selects OHMS_HIGH; 400 and below select OHMS_LOW. The type is always sent
        /// before OUT.
        /// </summary>
        public void setOhmAusgang(double wiederstand)
        {
            
            // sende Ohm
            if(wiederstand>400) // Messbereich Wiederstand
                write("RTD_TYPE OHMS_HIGH");
            else
                write("RTD_TYPE OHMS_LOW");
            write("OUT " + wiederstand.ToString().Replace(',', '.') + " Ohm");
        }

        public void setOutputEnable() // Ausgang einschalten
        {
            write("OPER");
        }

        public void setOutputDisable() // Ausgang ausschalten
        {
            write("STBY");
        }


        /// <summary>
        /// *CLS is sent between two *RST commands. Without an open port all three are skipped.
        /// </summary>
        public void reset() // Stelle wert auf 0 und schalte Kalibrator aus
        {
            write("*RST");
            write("*CLS");
            write("*RST");
        }


    }
}
