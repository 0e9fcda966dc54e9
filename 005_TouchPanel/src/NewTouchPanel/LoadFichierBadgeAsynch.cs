/*
 * Downloads the badge files from the configured server on a worker thread with a five-minute
 * timeout, recording any error message and always signalling actionEnded.
 */
using System;
using System.Threading;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
	public class LoadFichierBadgeAsynch : QUAMERATimeOutThreadAction
    {
		protected ClientAcces _clientAcces;
		#region itemTraitement
		protected  override void action()
		{
			try
			{
				load();
				actionEnded.Set();
			}
			catch (ThreadAbortException threadAbortExc)
			{
				erreur = threadAbortExc.Message;
				actionEnded.Set(); ;
			}
			catch (Exception exc)
			{
				erreur = exc.Message;
				actionEnded.Set(); 
			}
		}
		#endregion
		#region execute
		public void execute()
		{
			
			int loadListeIndividuTimeOut =  5 * 60 * 1000; // 5 * 60 sec
			base.execute(loadListeIndividuTimeOut);
		}

		public void load()
		{
			// download fichiers badges from server:
			_clientAcces = new ClientAcces(new ClientSocket(TouchPanelCongig.config.serverIP));
			// The client is disposed even when the download throws, and the exception still
			// reaches action.
			try
			{
				_clientAcces.loadFichiersBadgesFromServeur();
			}
			finally
			{
				_clientAcces.Dispose();
			}
		}
		#endregion
	}
}
