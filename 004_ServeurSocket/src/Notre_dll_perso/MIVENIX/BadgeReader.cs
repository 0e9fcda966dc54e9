/*
 * Reads badge codes from serial badge readers and raises them as events, and marks badge strings
 * that fail the touch-panel format checks with a prefix. The abstract base holds the reader id,
 * the active flag, the `OnBadge` event and static helpers that add or detect the invalid prefix.
 * The serial subclasses create the port lazily and wire its data and error handlers to a
 * per-reader buffer, `_newBadge`, which keeps partial codes between data callbacks. One subclass
 * ends a code on a terminator character, then drops repeats and delays dispatch through a timer.
 * The other ends a code once it reaches a fixed number of hex digits.
 */
using System;
using System.IO.Ports;

namespace MIVENIX
{
    public abstract class BadgeReader
    {
        public static string invalideToken = "invalide";

        /// <summary>
        /// Returns true when the token appears anywhere in `s`; the badge is then taken from index
        /// 9, which skips the 8-character token plus the underscore added by `addInvalidToken`.
        /// </summary>
        public static bool isInvalidToken(string s, out string badge)
        {
            int i = s.IndexOf(invalideToken);
            if (i >= 0)
            {    //le badge est invalide mais on a le reste
                badge = s.Substring(9);
                return true;
            }
            else
            {
                badge = s;
                return false;
            }
        }

        public static string addInvalidToken(string badge)
        {
            return ( invalideToken + "_" + badge);   //8 car + _
        }

        /// <summary>
        /// The checks run in a set order. Config badges, forced-refusal badges and badges with a
        /// positive badge-table lookup are returned unchanged before any format check. After that,
        /// a debug end character only requires a badge number, and any other end character requires
        /// the badge format and then the minimum number. Each failure logs its own error code (101,
        /// 102 or 103) and returns the prefixed string instead of the original.
        /// </summary>
        public static string addInvalidTokenIfBadgeNotValidOnTouchPanel(string badgeLu, char endChar)
        {
            string newbadge = badgeLu;
            if (TouchPanelCongig.config.isBadgeConfig(badgeLu) || TouchPanelCongig.config.isBadgeForcerRefus(badgeLu))
                return newbadge;
            if (BadgesTable.GetBadgeNumFromTableBadge(badgeLu) > 0)
                return newbadge;

            if (Badge.isDebugEndChar(endChar))
            {
                if (!Badge.isBadgeNum(badgeLu))
                {
                    QUAMERA.QUAMERAConsoleCE.addLine("Badge invalide (err 101) : Le Badge n'est pas un numéro de badge  : " + badgeLu);
                    newbadge = addInvalidToken(badgeLu);
                }
            }
            else
            {
                if (!Badge.isBadge(badgeLu))
                {
                    QUAMERA.QUAMERAConsoleCE.addLine("Badge invalide (err 102) : Le Badge lu n'est pas un badge (Il doit avoir 8 car mini) : " + badgeLu);
                    newbadge = addInvalidToken(badgeLu);
                }
                else if (Badge.isInferieurToMinNumBadge(badgeLu))
                {
                    QUAMERA.QUAMERAConsoleCE.addLine("Badge invalide (err 103) :  Le badge lu est inférieur à " + Badge.MIN_BADGE_NUM.ToString() + " : " + badgeLu);
                    newbadge = addInvalidToken(badgeLu);
                }
            }

            return newbadge;
        }

        protected int _readerID;
        public int readerID
        {
            get { return _readerID; }
            set { _readerID = value; }
        }

        private bool _actif = true;

        public bool actif
        {
            get { return _actif; }
            set
            {
                _actif = value;
            }
        }

        public virtual void open() { }

        public virtual void close() { }

        /// <summary>
        /// Raised by the protected `DoOnNewBadge` helpers below; each helper checks for null first,
        /// so nothing is sent when no handler is attached.
        /// </summary>
        public event EventBadge OnBadge;

        protected virtual void DoOnNewBadge(string vbadgeLu)
        {
            if (OnBadge != null)
                OnBadge(this, new BadgeEventArgs(vbadgeLu, _readerID));
        }

        /// <summary>
        /// Passes 0 and the error code along with the badge and the reader id.
        /// </summary>
        protected virtual void DoOnNewBadge(string vbadgeLu, codeAcces v_codeErreur)
        {
            if (OnBadge != null)
                OnBadge(this, new BadgeEventArgs(vbadgeLu, _readerID, (int)0, v_codeErreur));
        }

        /// <summary>
        /// Sends the number as text along with a true flag.
        /// </summary>
        protected virtual void DoOnNewBadgeNumClient(int vbadgeNum)
        {
            if (OnBadge != null)
                OnBadge(this, new BadgeEventArgs(vbadgeNum.ToString(), _readerID, true));
        }        
    }

    public class BadgeReaderKeyBoard : BadgeReader
    {
        /// <summary>
        /// Has the same signature as the protected base method and hides it, so outside code such
        /// as keyboard input can raise `OnBadge`.
        /// </summary>
        public  void DoOnNewBadge(string vbadgeNum)
        {
            base.DoOnNewBadge(vbadgeNum);
        }
    }

    public abstract class CommonBadgeReaderSerial : BadgeReader
    {
        protected int _comNumber;
        protected MIVENIXSerialPort _serialPort;

        public int comNumber { get { return _comNumber; } set { _comNumber = value; } }

        protected int _baudRate = 9600;
        public int baudRate { get { return _baudRate; } set { _baudRate = value; } }


        private byte _serialReaderEndChar = 0x00;
        public byte serialReaderEndChar { get { return _serialReaderEndChar; } set { _serialReaderEndChar = value; } }

        /// <summary>
        /// With the default end character 0x00, a NUL byte also ends a code, as do CR, '$' and
        /// character 3.
        /// </summary>
        protected bool isSerialreaderEndChar(char c) { return (c == serialReaderEndChar || c == '\r' || c == '$' || c == (char)3); }


        /// <summary>
        /// Collects hex digits across several `DataReceived` callbacks, because one callback may
        /// hold only part of a code. It is cleared after a dispatch and on errors.
        /// </summary>
        protected string _newBadge = "";
        public CommonBadgeReaderSerial(int v_comNumber)
        {
            _comNumber = v_comNumber;
        }
        public CommonBadgeReaderSerial(int v_comNumber, int v_baudRate)
            : this(v_comNumber)
        {
            _baudRate = v_baudRate;
        }

        public override void open()
        {
            getPort();
            QUAMERA.QUAMERAConsoleCE.addLineIfDebug2("Ouverture port com");
            _serialPort.Open();
        }
        /// <summary>
        /// Creates the port only once and attaches the handlers at that moment, so they are never
        /// attached twice. `close` sets the port to null, so the next `open` builds a new port.
        /// </summary>
        public SerialPort getPort()
        {
            if (_serialPort == null)
            {
                _serialPort = new MIVENIXSerialPort("COM" + _comNumber.ToString());
                _serialPort.BaudRate = _baudRate;
                _serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(getdataIn);
                _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(getSerialError);
            }
            return _serialPort;
        }

        protected abstract void getdataIn(object sender, System.IO.Ports.SerialDataReceivedEventArgs e);

        public override void close()
        {
            if (_serialPort == null)
                return;
            _serialPort.Close();
            _serialPort = null;
        }

        /// <summary>
        /// Unlike `open` and `close`, these reuse the current port object and do nothing when no
        /// port has been created yet.
        /// </summary>
        public void openPort()
        {
            if (_serialPort != null)
                _serialPort.Open();
        }
        public void closePort()
        {
            if (_serialPort != null)
                _serialPort.Close();
        }

        /// <summary>
        /// Drops both buffers and the partial code, so after a line error the next code starts
        /// clean.
        /// </summary>
        protected void getSerialError(object sender, SerialErrorReceivedEventArgs e)
        {
            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();
            _newBadge = "";
            Console.WriteLine("Erreur port com : " + e.ToString());
        }
    }


    public class BadgeReaderSerial : CommonBadgeReaderSerial
    {
        public BadgeReaderSerial(int v_comNumber)
            : base(v_comNumber)
        {
        }

        private DateTime lastbadgeTime;
        private string lastBadge = "";

        /// <summary>
        /// Hex digits 0–F are appended to the buffer and any other non-terminator character is
        /// ignored. A terminator dispatches the buffered code unless it is empty or a recent
        /// repeat, and it clears the buffer in every case.
        /// </summary>
        protected override void getdataIn(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                string s = _serialPort.ReadExisting();
                QUAMERA.QUAMERAConsoleCE.addLineIfDebug2(s);

                foreach (char c in s)
                {
                    if (isSerialreaderEndChar(c) || Badge.isDebugEndChar(c))
                    {
                        //dernier carcatere du badge
                        if (!checkSameBadgeAgain(_newBadge))  //on passe le badge d'un chaque badge
                        {
                            if (_newBadge.Length > 0)
                            {
                                if (TouchPanelCongig.config.useCheckBadgeValidOnTouchPanel)
                                    _newBadge = BadgeReader.addInvalidTokenIfBadgeNotValidOnTouchPanel(_newBadge, c);

                                DoOnNewbadgeTimer(_newBadge);
                            }
                        }
                        _newBadge = "";
                    }
                    else if (QUAMERA.QUAMERAString.isHexaCar_0_to_F(c))
                        _newBadge += c.ToString();

                }
            }
            catch (Exception)
            {
                _newBadge = "";
                Console.WriteLine("Erreur reading badge ");
            }
        }

        /// <summary>
        /// Suppresses a code that equals the previous one within 1000 ms of the last read. The time
        /// is reset on every call, so a badge held on the reader stays suppressed. Example: reads
        /// of "1A2B" at 0, 600 and 1400 ms send only the first, because 1400 is within 1000 ms of
        /// 600.
        /// </summary>
        private bool checkSameBadgeAgain(string v_badge)
        {
            bool ret = false;
            if (v_badge == lastBadge)
            {
                if (lastbadgeTime.AddMilliseconds(1000) > DateTime.Now)
                    ret = true;
            }
            // An empty code does not replace the remembered badge.
            if (v_badge.Length > 0)
                lastBadge = v_badge;
            lastbadgeTime = DateTime.Now;
            return ret;
        }

        protected System.Threading.Timer _timerNewBadge;

        /// <summary>
        /// Dispatch happens through a one-shot timer after 100 ms. While a timer is pending, new
        /// codes are dropped, except config badges, which always get a new timer.
        /// </summary>
        protected void DoOnNewbadgeTimer(string vbadgeNum)
        {
            if (_timerNewBadge == null || TouchPanelCongig.config.isBadgeConfig(vbadgeNum))
                _timerNewBadge = new System.Threading.Timer(new System.Threading.TimerCallback(newBadge), vbadgeNum, 100, System.Threading.Timeout.Infinite);
        }

        protected void newBadge(object state)
        {
            string badge = (string)state;
            try
            {
                DoOnNewBadge(badge);
            }
            finally
            {
                // Cleared in `finally` so the next code can be scheduled even if an `OnBadge`
                // handler throws.
                _timerNewBadge = null;
            }
        }
    }

    public class BadgeReaderSerialMyFare : CommonBadgeReaderSerial
    {
        private int _maxBadgeLenght = 8;

        public BadgeReaderSerialMyFare(int v_comNumber)
            : base(v_comNumber)
        {
            _baudRate = 9600;
        }

        public BadgeReaderSerialMyFare(int v_comNumber, int v_maxBadgeLenght)
            : this(v_comNumber)
        {
            _maxBadgeLenght = v_maxBadgeLenght;
        }

        /// <summary>
        /// No terminator is used here. A code is sent as soon as the buffer holds `_maxBadgeLenght`
        /// hex digits, so with the default of 8, "04A1B2C3D4" sends "04A1B2C3" and keeps "D4" for
        /// the next code.
        /// </summary>
        protected override void getdataIn(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                string s = _serialPort.ReadExisting();
                foreach (char c in s)
                {
                    if (QUAMERA.QUAMERAString.isHexaCar_0_to_F(c))
                        _newBadge += c.ToString();
                    if (_newBadge.Length >= _maxBadgeLenght)
                    {
                        Console.WriteLine();
                        Console.WriteLine("- " + DateTime.Now.ToLongTimeString()+" 1/ SerialPort : DoOnNewBadge = " + _newBadge);
                        DoOnNewBadge(QUAMERA.QUAMERAString.DelNoAlphaNum(_newBadge));
                        _newBadge = "";
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("Erreur lecture du badge ");
            }
        }
    }
}
