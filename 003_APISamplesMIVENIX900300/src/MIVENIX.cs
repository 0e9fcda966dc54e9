/*
 * Drives a two-line, 20-character text display over a serial port at 9600 baud, 8 data bits, no
 * parity and one stop bit. Every message goes through displayMessage, which opens the port on
 * demand, sends a clear byte and then one framed buffer holding both lines. A one-shot timer
 * restores the permanent two lines after a temporary message. The very first open of the port also
 * shows those permanent lines.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

using QUAMERA;

namespace MIVENIX
{
    public class AfficheurPos
    {
        /// <summary>
        /// Default delay used by displayTempMessage before the permanent lines come back.
        /// </summary>
        private int _displayMsgDelay_ms = 3000;
        public int displayMsgDelay_ms
        {
            get { return _displayMsgDelay_ms; }
            set { _displayMsgDelay_ms = value; }
        }
        private string _permanentMessageL1 = "";
        public string permanentMessageL1
        {
            get { return _permanentMessageL1; }
            set { _permanentMessageL1 = value; }
        }
        private string _permanentMessageL2 = "";
        public string permanentMessageL2
        {
            get { return _permanentMessageL2; }
            set { _permanentMessageL2 = value; }
        }

        private SerialPort _com;

        // Offset de l'écran
        private const byte _carPerLine = 20;
        private const int _nLines = 2;
        private const int _ncar = _carPerLine;


        private const byte effaceCar = 0x0C;

        /// <summary>
        /// Created stopped, with an infinite due time, and armed only by displayTempMessage as a
        /// one-shot.
        /// </summary>
        private System.Threading.Timer _timerTempMsg;
        private bool _closeComAfterSend = false;


        /// <summary>
        /// Cleared before displayWaitMessage runs. The nested open() inside displayMessage then
        /// sees the port already open and does not recurse, and a failure there is not retried.
        /// </summary>
        private bool _firtsOpen = true;//1er Open fait dans l'application

        public AfficheurPos(int _comNum)
        {
            _com = new SerialPort("COM" + _comNum.ToString());
            _com.BaudRate = 9600;
            _com.DataBits = 8;
            _com.Parity = Parity.None;
            _com.StopBits = StopBits.One;
            _timerTempMsg = new System.Threading.Timer(timerDelayElapsed, null, Timeout.Infinite, Timeout.Infinite);

        }

        public void open()
        {
            if (!_com.IsOpen)
            {
                _com.Open();
                if (_firtsOpen)
                {
                    _firtsOpen = false;
                    displayWaitMessage();
                }
            }
        }

        public void close()
        {
            if (_com.IsOpen)
                _com.Close();
        }

        public void displayMessage(string line1, string line2)
        {
            // Cut to 20 characters here; formatLine then pads each line back to exactly 20.
            line1 = QUAMERAString.SubString(line1, 0, _ncar);
            line2 = QUAMERAString.SubString(line2, 0, _ncar);

            open();

            clear();

            // 43 bytes: a two-byte header (27, 70), 40 text bytes at offsets 2 to 41, and 13 at
            // index 42; that hard-coded index is the last byte only while the display stays 2 x
            // 20.
            byte[] data = new byte[1 + _ncar * _nLines + 2];
            string d1 = formatLine(line1);
            string d2 = formatLine(line2);
            Array.Copy(QUAMERAConvert.stringToBytes(d1 + d2), 0, data, 2, _ncar * _nLines);

            data[0] = 27;
            data[1] = 70;
            data[42] = 13;

            _com.Write(data, 0, data.Length);

            if (_closeComAfterSend)
                close();

        }

        //-------------------------------------------------------   
        private string formatLine(string val)
        {
            //-----------------
            // ENLEVE LES CAR SPECIAUX
            //-----------------
            string ret = "";
            // Accents are replaced first. Then any character other than a letter, digit, comma,
            // period, hyphen or apostrophe becomes a space, e.g. "A#1" becomes "A 1" followed by
            // 17 spaces.
            val = QUAMERAString.replaceAccent(val);
            for (int i = 0; i < val.Length; i++)
            {
                if (QUAMERAString.isAlphaNum(val[i])
                    || val[i] == ','
                    || val[i] == '.'
                    || val[i] == '-'
                    || val[i] == '\'')
                    ret += val[i];
                else
                    ret += ' ';
            }
            //-----------------
            // MISE EN FRM 20 car
            //-----------------
            ret = ret.PadRight(_ncar, ' ');
            return ret;
        }

        //-------------------------------------------------------   
        public void displayTempMessage(string[] lines)
        {
            // An empty array shows nothing, and lines beyond the second are ignored.
            if (lines.Length > 1)
                displayTempMessage(lines[0], lines[1]);
            else if (lines.Length > 0)
                displayTempMessage(lines[0], "");
        }
        //-------------------------------------------------------   
        public void displayTempMessage(string line1, string line2)
        {
            displayTempMessage(line1, line2, _displayMsgDelay_ms);
        }
        //-------------------------------------------------------   
        public void displayTempMessage(string line1, string line2, int delay_ms)
        {
            displayMessage(line1, line2);
            // Resetting the due time means a new temporary message postpones the return of the
            // permanent one.
            _timerTempMsg.Change(delay_ms, Timeout.Infinite);
        }
        //-------------------------------------------------------   
        public void displayWaitMessage()
        {
            displayMessage(_permanentMessageL1, _permanentMessageL2);
        }
        //-------------------------------------------------------   
        public void clear()
        {
            open();
            byte[] data = new byte[1] { effaceCar };
            _com.Write(data, 0, data.Length);
        }
        //-------------------------------------------------------   
        private void timerDelayElapsed(object state)
        {
            // Runs on a thread-pool thread; port errors are swallowed so the callback never
            // throws.
            try
            {
                displayWaitMessage();
            }
            catch { }
        }
    }
}
