/*
 * Carries the RestartAction of a restart request to RestartEventHandler subscribers; the value is
 * fixed when the object is created and is read-only.
 */
using System;

namespace TouchPanel
{
    public delegate void RestartEventHandler(object sender, RestartEventArgs e);

    /// <summary>
    /// demande de redémarrage du programme
    /// </summary>
    public class RestartEventArgs : EventArgs
    {
        private RestartAction _restartAction;

        public RestartEventArgs(RestartAction v_restartAction)
        {
            _restartAction = v_restartAction;
        }

        public RestartAction restartAction
        {
            get { return _restartAction; }
        }
    }
}
