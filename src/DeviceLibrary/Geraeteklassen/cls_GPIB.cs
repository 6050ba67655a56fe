/*
 * Talks to one instrument on a GPIB bus through the NI-488.2 Device class: the constructor only
 * stores the board, address and card type, connect opens the Device, and write and write_read send
 * text commands. Calling write or write_read before connect or after disconnect fails on the null
 * device.
 */
using NationalInstruments.NI4882;

namespace DeviceLibrary.Geräteklassen
{
    /// <summary>
    /// Ein Gerät am GPIB-Bus (NI-488.2), angesprochen über Board-Nummer und primäre Adresse.
    /// </summary>
    public class cls_GPIB
    {
        private int board_nr;
        private int device_nr;
        private int karten_art;
        private Device device = null;

        public cls_GPIB(int board_nr, int device_nr, int karten_art)
        {
            this.board_nr = board_nr;
            this.device_nr = device_nr;
            this.karten_art = karten_art;
        }

        public bool connect()
        {
            // The address is cast to byte, so only values 0 to 255 are kept unchanged.
            device = new Device(board_nr, (byte)device_nr);
            return true;
        }

        public bool disconnect()
        {
            if (device != null)
                device.Dispose();
            device = null;
            return true;
        }

        public void write(string send)
        {
            device.Write(send);
        }

        public string write_read(string send)
        {
            device.Write(send);
            return device.ReadString();
        }
    }
}
