/*
 * Drives a two-line, 20-character serial customer display. Each message goes out as one 43-byte
 * frame, after a separate clear byte. displayTempMessage shows a message and arms a one-shot timer
 * whose callback puts the permanent lines back. The port is opened lazily by displayMessage and
 * clear, and the first successful open shows the permanent lines at once.
 */
using System;
using System.Threading;
using QUAMERA;

namespace MIVENIX
{
    public class AfficheurPos
    {
        const byte _carPerLine = 20;
        const int _nLines = 2;
        const int _ncar = _carPerLine;
        const byte effaceCar = 0x0C;

        System.IO.Ports.SerialPort _com;
        int _displayMsgDelay_ms = 3000;

        public int displayMsgDelay_ms         
        {
            get { return _displayMsgDelay_ms; }
            set{ _displayMsgDelay_ms = value; }
        }
        string _permanentMessageL1 = "";

        public string permanentMessageL1
        {
            get { return _permanentMessageL1; }
            set { _permanentMessageL1 = value; }
        }
        string _permanentMessageL2 = "";

        public string permanentMessageL2
        {
            get { return _permanentMessageL2; }
            set { _permanentMessageL2 = value; }
        }

        System.Threading.Timer _timerTempMsg;
        bool _closeComAfterSend;
        public AfficheurPos(int _comNum)
        {
            _com = new System.IO.Ports.SerialPort("COM" + _comNum.ToString());
            _com.BaudRate = 9600;
            _com.DataBits = 8;
            _com.Parity = System.IO.Ports.Parity.None;
            _com.StopBits = System.IO.Ports.StopBits.One;

            // Created disarmed, with Infinite due time and period. Only displayTempMessage starts
            // it, and it fires once per arming.
            _timerTempMsg = new System.Threading.Timer(new System.Threading.TimerCallback(timerDelayElapsed), null, Timeout.Infinite, Timeout.Infinite);

        }
        bool _firtsOpen=true;
        public void open()
        {
            if (!_com.IsOpen)
            {
                _com.Open();
                // displayWaitMessage calls open again through displayMessage, but the port is
                // already open by then, so this branch runs at most once per instance.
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
            line1 = QUAMERA.QUAMERAString.SubString(line1, 0, _ncar);
            line2 = QUAMERA.QUAMERAString.SubString(line2, 0, _ncar);
            open();
            clear();
            byte[] buf = new byte[43];
            string str1 = formatLine(line1);
            string str2 = formatLine(line2);
            byte[] buf2 = QUAMERAConvert.stringToBytes(str1 + str2);
            Array.Copy(buf2, 0, buf, 2, 40);
            buf[0] = 27;
            buf[1] = 0x46;
            buf[42] = 13;
            _com.Write(buf, 0, 43);
            if (_closeComAfterSend)
                close();
        }
        string formatLine(string val)
        {
            string ret = "";
            // Every character that is not alphanumeric or one of , . - ' becomes a space, so "A+B"
            // gives "A B" padded with spaces to 20. PadRight only lengthens and never cuts.
            val = QUAMERAString.replaceAccent(val);
            for (int i = 0; i < val.Length; i++)
            {
                if (QUAMERAString.isAlphaNum(val[i]) || val[i] == ',' || val[i] == '.' || val[i] == '-' || val[i] == '\'')
                    ret += val[i];
                else
                    ret += (char)0x20;
            }
            ret = ret.PadRight(_ncar, (char)0x20);
            return ret;
        }
        public void displayTempMessage(string[] lines)
        {
            // An empty array shows nothing, a single line leaves the second line blank, and
            // elements after the second are ignored.
            if (lines.Length > 1)
                displayTempMessage(lines[0], lines[1], _displayMsgDelay_ms);
            else
                if (lines.Length > 0)
                displayTempMessage(lines[0], "", _displayMsgDelay_ms);
        }
        public void displayTempMessage(string line1, string line2)
        {
            displayTempMessage(line1, line2, _displayMsgDelay_ms);
        }
        public void displayTempMessage(string line1, string line2, int delay_ms)
        {
            displayMessage(line1, line2);
            // Change restarts the countdown, so a new temporary message before expiry pushes the
            // return to the permanent lines back by the full delay.
            _timerTempMsg.Change(delay_ms, Timeout.Infinite);
        }
        public void displayWaitMessage()
        {
            displayMessage(_permanentMessageL1, _permanentMessageL2);
        }
        public void clear()
        {
            open();
            byte[] buf = { effaceCar };
            _com.Write(buf, 0, buf.Length);
        }

        private void timerDelayElapsed(object state)
        {
            // Runs on a timer thread, so errors are swallowed here and never escape the callback.
            try
            {
                displayWaitMessage();
            }
            catch
            {
            }
        }
    }
}
