/*
 * Wraps one electronic load, reached either over USB or over LXI, behind one set of bool-returning
 * calls to set resistance, current and input state and to read back current and voltage. Each
 * constructor stores just one driver and leaves the other null. Every method appends a trace line
 * to allg.debug_log and then forwards to whichever driver is set, checking the USB one first. LXI
 * results of type Error count as success only when they equal Error.OK, and with no driver set
 * every call returns false.
 */
using Pruefsystem_allg;
using Geraete.Geräteklassen;

namespace Prüfsystem.Geräteklassen
{
    public class gbl_steuer_last
    {
        /// <summary>
        /// A constructor sets at most one of usb_last and lxi_last; the methods test usb_last
        /// first, so it decides which path is taken.
        /// </summary>
        last_kikusui_usb usb_last;
        last_kikusui_lxi lxi_last;

        /// <summary>
        /// Shared object whose debug_log receives a trace line on construction and on every call.
        /// </summary>
        allgemein allg;
        

        /// <summary>
        /// Konstruktor, benötigt allgemein allg
        /// </summary>
        /// <param name="allg"></param>
        public gbl_steuer_last(allgemein allg, last_kikusui_usb usb_last)
        {
            // Both driver fields are cleared before the one passed in is stored, so this instance
            // takes the USB path, or no path at all if usb_last is null.
            this.usb_last = null;
            this.lxi_last = null;

            this.usb_last = usb_last;
            this.allg = allg;

            allg.debug_log += "Init usb_last";
        }

        /// <summary>
        /// Konstruktor, benötigt allgemein allg
        /// </summary>
        /// <param name="allg"></param>
        public gbl_steuer_last(allgemein allg, last_kikusui_lxi lxi_last)
        {
            // Same clearing as the USB constructor, so this instance uses only the LXI driver.
            this.usb_last = null;
            this.lxi_last = null;

            this.lxi_last = lxi_last;
            this.allg = allg;

            allg.debug_log += "Init lxi_last";
        }


        /// <summary>
        /// Setzt den Widerstand an der Elektronische Last
        /// </summary>
        /// <param name="wert"></param>
        /// <returns></returns>
        public bool set_Widerstand_value(double wert)
        {
            allg.debug_log += "Last - set_Widerstand_value " + wert.ToString();

            // The USB driver reports success as a bool, so its result is returned unchanged.
            if (this.usb_last != null)
            {
                return this.usb_last.set_Widerstand_value(wert);
            }
            else
            {
                // LXI path: any Error other than OK falls through to false, just as having no
                // driver does.
                if (this.lxi_last != null)
                {
                    if (lxi_last.set_Widerstand_value(wert) == last_kikusui_lxi.Error.OK)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Setzt den Stromstärke an der Elektronische Last
        /// </summary>
        /// <param name="wert"></param>
        /// <returns></returns>
        public bool set_strom_value(double wert)
        {
            allg.debug_log += "Last - set_strom_value " + wert.ToString();

            if (usb_last != null)
            {
                return this.usb_last.set_Strom_value(wert);
            }
            else
            {
                if (lxi_last != null)
                {
                    if (lxi_last.set_strom_value(wert) == last_kikusui_lxi.Error.OK)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Setzt den Eingang der Elektronische Last
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool set_Output(bool value)
        {
            allg.debug_log += "Last - set_Output " + value.ToString();

            if (usb_last != null)
            {
                return this.usb_last.Output_state(value);
            }
            else
            {
                if (lxi_last != null)
                {
                    if (lxi_last.set_Output(value) == last_kikusui_lxi.Error.OK)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Liest die gemessene Stromstärke an der Elektronische Last
        /// </summary>
        /// <returns></returns>
        public bool get_strom(ref double value)
        {
            allg.debug_log += "Last - get_strom ";

            if (usb_last != null)
            {
                // The USB read returns the measured value itself rather than a status, so this
                // path always reports success.
                value = this.usb_last.get_strom();
                return true;
            }
            else
            {
                if (lxi_last != null)
                {
                    // The LXI driver writes the reading through ref value; the returned bool only
                    // says whether the driver answered OK.
                    if (lxi_last.get_strom(ref value) == last_kikusui_lxi.Error.OK)
                    {
                        return true;
                    }
                } 
            }

            // With neither driver set, value keeps whatever the caller passed in.
            return false;
        }

        /// <summary>
        /// Liest die gemessene Spannung an der Elektronische Last
        /// </summary>
        /// <returns></returns>
        public bool get_spannung(ref double value)
        {
            allg.debug_log += "Last - get_spannung ";

            if (usb_last != null)
            {
                // As in get_strom, the USB reading is taken as is and always counted as success.
                value = this.usb_last.get_spannung();
                return true;
            }
            else
            {
                if (lxi_last != null)
                {
                    if (lxi_last.get_spannung(ref value) == last_kikusui_lxi.Error.OK)
                    {
                        return true;
                    }
            }
            }

            return false;
        }
    }
}
