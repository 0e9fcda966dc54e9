/*
 * Drives a relay through one GPIO output. Opening writes 1 and arms a one-shot timer, and the
 * timer's callback writes 0, so a timed pulse ends on the timer's thread. Closing by hand disarms
 * that timer first.
 */
using System.Threading;
using DalraNor;

namespace QUAMERA
{
    /// <summary>
    /// Relais sur une sortie GPIO du modèle Dalranor (Windows CE).
    /// </summary>
    public class CommandRelayGPIO : CommandRelayInterface
    {
        private GPIO _gpio;
        /// <summary>
        /// Becomes true only once openGPIODevice succeeds, so a failed open is tried again on the
        /// next write.
        /// </summary>
        private bool _deviceOpened = false;
        private Timer _timerCloseRelay;
        private int _delayMs = 500;
        private bool _active = true;

        public CommandRelayGPIO(byte v_gpioNumber, int v_delay_ms)
        {
            // A zero or negative delay keeps the 500 ms default.
            if (v_delay_ms > 0)
                _delayMs = v_delay_ms;

            _gpio = new GPIO(v_gpioNumber);
            _timerCloseRelay = new Timer(new TimerCallback(closeRelay), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void openRelay()
        {
            openRelay(_delayMs);
        }

        public void openRelay(int v_delay_ms)
        {
            if (!_active)
                return;

            // Timeout.Infinite leaves the timer disarmed, so the relay stays open until closeRelay
            // is called.
            if (v_delay_ms <= 0)
                v_delay_ms = Timeout.Infinite;

            openDevice();
            _gpio.setGPIOValue(1);

            _timerCloseRelay.Change(v_delay_ms, Timeout.Infinite);
        }

        public void closeRelay()
        {
            // Disarming first stops a pending pulse from writing 0 later.
            _timerCloseRelay.Change(Timeout.Infinite, Timeout.Infinite);
            if (_active)
                closeRelay(null);
        }

        public void active(bool value)
        {
            _active = value;
        }

        /// <summary>
        /// The timer runs this callback without checking _active.
        /// </summary>
        private void closeRelay(object state)
        {
            openDevice();
            _gpio.setGPIOValue(0);
        }

        private void openDevice()
        {
            if (!_deviceOpened)
                _deviceOpened = _gpio.openGPIODevice();
        }
    }
}
