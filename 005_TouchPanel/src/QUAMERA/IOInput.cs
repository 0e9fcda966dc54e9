using System.Threading;
using DalraNor;

namespace QUAMERA
{
    /// <summary>
    /// Entrée GPIO du modèle Dalranor (Windows CE) : l'état de l'entrée est lu toutes les 50 ms,
    /// stateChange est levé à chaque changement avec le nouvel état (0 ou 1).
    /// </summary>
    public class IOInput
    {
        public delegate void StateEventHandler(object sender, uint state);
        public event StateEventHandler stateChange;

        private const int _pollDelayMs = 50;
        private GPIO _gpio;
        private uint _state;
        private Timer _timerPoll;

        public IOInput(byte v_gpioNumber)
        {
            _gpio = new GPIO(v_gpioNumber);
            if (_gpio.openGPIODevice())
            {
                _state = _gpio.getGPIOValue();
                _timerPoll = new Timer(new TimerCallback(poll), null, _pollDelayMs, _pollDelayMs);
            }
        }

        private void poll(object state)
        {
            uint newState = _gpio.getGPIOValue();
            if (newState == _state)
                return;

            _state = newState;
            if (stateChange != null)
                stateChange(this, newState);
        }
    }
}
