/*
 * Drives a relay through a serial port control line. openRelay raises RTS or DTR, and a one-shot
 * timer, created disabled, lowers the line again after the delay by calling the protected
 * closeRelay callback. The port either is built from a COM number or is a port shared with other
 * code, and it is opened lazily on the first open. While inactive, opening does nothing and
 * closing only stops the timer.
 */
using System.IO.Ports;
using System.Threading;


namespace QUAMERA
{
    public class CommandRelaySerial : CommandRelayInterface
    {
        public enum RelayCommand
        {
            rts,
            dtr
        }
        protected SerialPort _serialPort;
        private Timer _timerCloseRelay;
        private TimerCallback timerDelegate;
        /// <summary>
        /// Selects which control line is toggled. It is RTS unless the three-argument constructor
        /// sets another value.
        /// </summary>
        private RelayCommand _relayCommand = RelayCommand.rts;

        public CommandRelaySerial(byte v_comNumber) : this(v_comNumber, -1) { }
        /// <summary>
        /// Default pulse length is 500 ms. Constructors pass the delay through setDelay only when
        /// it is positive, so the -1 from the one-argument constructor keeps 500.
        /// </summary>
        private int _delayMs = 500;
        private bool _active = true;
        public CommandRelaySerial(byte v_comNumber, int v_delay_ms)
        {
            if (v_delay_ms > 0)
                setDelay(v_delay_ms);

            _serialPort = new SerialPort("COM" + v_comNumber.ToString());
            timerDelegate = new TimerCallback(closeRelay);
            _timerCloseRelay = new Timer(timerDelegate, null, Timeout.Infinite, Timeout.Infinite);
        }
        public CommandRelaySerial(SerialPort serialPortShared, int v_delay_ms)
        {
            if (v_delay_ms > 0)
                setDelay(v_delay_ms);

            _serialPort = serialPortShared;
            timerDelegate = new TimerCallback(closeRelay);
            _timerCloseRelay = new Timer(timerDelegate, null, Timeout.Infinite, Timeout.Infinite);
        }
        public CommandRelaySerial(byte v_comNumber, int v_delay_ms, RelayCommand v_relayCommand)
            : this(v_comNumber, v_delay_ms)
        {
            _relayCommand = v_relayCommand;
        }

        public void setDelay(int v_delay_ms)
        {
            _delayMs = v_delay_ms;
        }

        public void openRelay()
        {
            openRelay(_delayMs);
        }

        public void openRelay(int v_delay_ms)
        {
            if (!_active)
                return;

            // A delay of zero or less becomes Timeout.Infinite, so the line stays raised until
            // closeRelay is called.
            if (v_delay_ms <= 0)
                v_delay_ms = Timeout.Infinite;

            if (!_serialPort.IsOpen)
                _serialPort.Open();

            if (_relayCommand == RelayCommand.rts)
                _serialPort.RtsEnable = true;
            else
                _serialPort.DtrEnable = true;

            // Change restarts the countdown, so calling openRelay again while the line is raised
            // lengthens the pulse.
            _timerCloseRelay.Change(v_delay_ms, Timeout.Infinite);
        }
        public void closeRelay()
        {
            // Stops any pending timer before lowering the line, so the callback does not fire
            // later.
            if (_timerCloseRelay != null)
                _timerCloseRelay.Change(Timeout.Infinite, Timeout.Infinite);
            if (_active)
                closeRelay(null);
        }
        public void closeCom()
        {
            // With a shared port, this closes the port for every other user too.
            if (_serialPort.IsOpen)
                _serialPort.Close();
        }

        /// <summary>
        /// Runs on a thread pool thread when the timer fires. It is virtual so subclasses can
        /// change how the relay is released.
        /// </summary>
        virtual protected void closeRelay(object state)
        {
            if (_relayCommand == RelayCommand.rts)
                _serialPort.RtsEnable = false;
            else
                _serialPort.DtrEnable = false;
        }
        public void active(bool value)
        {
            _active = value;
        }
    }
}
