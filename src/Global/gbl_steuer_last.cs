/*
 * Wraps one electronic load, reached over either USB or LXI, behind one set of bool-returning
 * calls for resistance, current, output state and readings. Each constructor clears both device
 * fields and then stores only the one it receives. Every method tests the USB field first and
 * falls back to the LXI field. USB results are passed on as they are, while an LXI result counts
 * as success only when it equals Error.OK. With no device stored, every call returns false. Each
 * call first appends a note to allg.debug_log.
 */
using Pruefsystem_allg;
using static Geraete.Geräteklassen.last_kikusui_lxi;

namespace Geraete.Global
{
    public class gbl_steuer_last
    {
        Geräteklassen.last_kikusui_usb usb_last;
        Geräteklassen.last_kikusui_lxi lxi_last;
        allgemein allg;

        public gbl_steuer_last(allgemein allg, Geraete.Geräteklassen.last_kikusui_usb usb_last)
        {
            this.usb_last = null;
            this.lxi_last = null;
            this.usb_last = usb_last;
            this.allg = allg;
            allg.debug_log += ("Init usb_last");
        }

        public gbl_steuer_last(allgemein allg, Geraete.Geräteklassen.last_kikusui_lxi lxi_last)
        {
            this.usb_last = null;
            this.lxi_last = null;
            this.lxi_last = lxi_last;
            this.allg = allg;
            allg.debug_log += ("Init lxi_last");
        }

        public bool set_Widerstand_value(double wert)
        {
            // wert is written to the log with the current culture's number format before it is
            // forwarded.
            allg.debug_log += ("Last - set_Widerstand_value " + wert.ToString());
            if (usb_last != null)
                return usb_last.set_Widerstand_value(wert);
            else
            {
                // Any LXI code other than Error.OK gives false, and so does having no LXI device
                // at all.
                if (lxi_last != null)
                    if (lxi_last.set_Widerstand_value(wert) == Geraete.Geräteklassen.last_kikusui_lxi.Error.OK)
                        return true;
                return false;
            }
        }

        public bool set_strom_value(double wert)
        {
            allg.debug_log += ("Last - set_strom_value " + wert.ToString());
            if (usb_last != null)
                return usb_last.set_Strom_value(wert);
            else
            {
                if (lxi_last != null)
                    if (lxi_last.set_strom_value(wert) == Error.OK)
                        return true;
                return false;
            }
        }

        public bool set_Output(bool value)
        {
            allg.debug_log += ("Last - set_Output " + value.ToString());
            if (usb_last != null)
                return usb_last.Output_state(value);
            else
            {
                if (lxi_last != null)
                    if (lxi_last.set_Output(value) == Error.OK)
                        return true;

                return false;
            }
        }

        public bool get_strom(ref double value)
        {
            allg.debug_log += ("Last - get_strom ");
            // The USB read returns its value directly, so this branch reports true whatever was
            // read; only the LXI branch can return false for a failed read.
            if (usb_last != null)
            {
                value = usb_last.get_strom();
                return true;
            }
            else
            {
                if (lxi_last != null)
                    if (lxi_last.get_strom(ref value) == Error.OK)
                        return true;
                // With no device stored, value is left exactly as the caller passed it.
                return false;
            }
        }

        public bool get_spannung(ref double value)
        {
            allg.debug_log += ("Last - get_spannung ");
            if (usb_last != null)
            {
                value = usb_last.get_spannung();
                return true;
            }
            else
            {
                if (lxi_last != null)
                    if (lxi_last.get_spannung(ref value) == Error.OK)
                        return true;
                return false;
            }
        }
    }
}
