/*
 * Drives a counter display over a serial port opened at 1200 baud. start opens the port,
 * displayCount turns a number into a "0C" message, and sendMessage writes it, waiting for an
 * acknowledgement only when _waitACK is set. Errors come back as false instead of exceptions,
 * except from the constructor.
 */
namespace MIVENIX
{
    public class CompteurQUAMERASerial:CompteurQUAMERADisplayInterface
    {
        private MIVENIXSerialPort _serialPort;
        int _SerialBaudRate = 1200;
        public CompteurQUAMERASerial(int v_comNumber)
        {
            _serialPort = new MIVENIXSerialPort(v_comNumber, _SerialBaudRate);
        }

        /// <summary>
        /// When true, sendMessage waits for an acknowledgement after every write; test clears it
        /// for the duration of its own send.
        /// </summary>
        bool _waitACK = false;

        #region surcharge interface
        public override string ToString()
        {
            return _serialPort.PortName;
        }
        public bool displayCount(int value)
        {
            // The value is left-padded with zeros to four characters, so 42 becomes "0042" and is
            // sent as "0C0042"; values above 9999 keep all their digits.
            string strC = value.ToString().PadLeft(4,'0');
            strC = "0C"+strC;
            return sendMessage(strC);
        }
        public bool start()
        {
            try
            {
                _serialPort.Open();
                return init();
            }
            catch
            {
                return false;
            }
        }
        public void stop()
        {
            try
            {
                _serialPort.Close();
            }
            catch
            {
            }
        }

        public bool test()
        {
            bool ret = false;
            // The caller's acknowledgement setting is saved here and restored after the test send,
            // so a test never waits for an ACK and never changes later behaviour.
            bool waitACK = _waitACK;
            try
            {
                _waitACK = false;
                ret = displayCount(1234);
            }
            catch
            {
                ret = false;
            }
            _waitACK = waitACK;
            return ret;
        }
        #endregion
        private bool init()
        {
            return true;
        }

        /// <summary>
        /// Returns true as soon as the string is written when no ACK is expected; otherwise the
        /// result is whatever waitReceiveACK(500) reports, and any exception becomes false.
        /// </summary>
        private bool sendMessage(string msg)
        {
            try
            {
                _serialPort.sendString(msg);
                if (_waitACK)
                {
                    return _serialPort.waitReceiveACK(500);
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
