/*
 * Sends one file to the configured server as a timed action, allowing 300000 ms (five minutes)
 * through the base class's execute. action runs send and records any exception text in the
 * inherited erreur field. A missing file is reported the same way, through erreur, instead of
 * being thrown.
 */
using System;
using QUAMERA;
using System.Threading;
using MIVENIX;

namespace TouchPanel
{
    public class SendFileAsynch : QUAMERA.QUAMERATimeOutThreadAction
    {
        protected ClientAcces _clientAcces = null;
        private string _pathfilename;

        public SendFileAsynch(string v_pathfilename)
        {

            _pathfilename = v_pathfilename;
        }
        protected override void action()
        {
            try
            {
                send();
                // actionEnded is set here and in both catch blocks, so it is signalled whether
                // send succeeds, returns early or throws.
                actionEnded.Set();
            }
            catch (ThreadAbortException tae)
            {
                this.erreur = tae.Message;
                actionEnded.Set();
                return;
            }
            catch (Exception e)
            {
                this.erreur = e.Message;
                actionEnded.Set();
                return;
            }
        }
        public void execute()
        {
            int delayTimeOut = 300000; //5 minutes

            base.execute(delayTimeOut);
        }
        public void send()
        {
            if (!System.IO.File.Exists(_pathfilename))
            {
                // Nothing is thrown for a missing file, so action still sets actionEnded through
                // its normal path.
                this.erreur = "Le fichier " + _pathfilename + " n'existe pas";
                return;
            }

            _clientAcces = new ClientAcces(new ClientSocket(TouchPanelCongig.config.serverIP));
            try
            {
                _clientAcces.sendFile(_pathfilename);
            }
            finally
            {
                // The connection is disposed even when sendFile throws, and the exception then
                // reaches action's catch blocks.
                _clientAcces.Dispose();
            }
        }
    }
}
