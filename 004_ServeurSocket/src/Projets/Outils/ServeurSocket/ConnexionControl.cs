/*
 * Holds process-wide flags that let one thread ask every client connection to stop and ask for a
 * server restart; the stop request reads as true only for about five seconds after it is set.
 */
using System;
using QUAMERA;
using System.Net.Sockets;

namespace TouchPanel
{
    class ConnexionControl
    {

        private static bool _stopAllClients = false;
        private static DateTime _lastStopAllAsked = QUAMERADateTime.dateZero();
        public static bool stopAllClients
        {
            get
            {
                // Example: set at time t, this reads true while timeElapsedSec reports under 5,
                // then false again though _stopAllClients itself stays true.
                return _stopAllClients && QUAMERADateTime.timeElapsedSec(_lastStopAllAsked) < 5;
            }
            set
            {
                _stopAllClients = value;
                if (value) _lastStopAllAsked = System.DateTime.Now;
            }
        }


        public static bool _restartMIVENIXServeur = false;
        public static bool restartMIVENIXServeur
        {
            get
            {
                return _restartMIVENIXServeur;
            }
            set
            {
                lock (_lockrestartMIVENIXServeur)
                {
                    _restartMIVENIXServeur = value;
                }
            }
        }
        private static object _lockrestartMIVENIXServeur = new object();

    }
}
