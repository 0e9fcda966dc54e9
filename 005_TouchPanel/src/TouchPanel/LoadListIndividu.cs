/*
 * Loads the list of individuals either from the server or from a local serialized cache file named
 * by the config, and rewrites that cache after each successful load. LoadListIndividu holds the
 * result and the load flags. LoadListIndividusSynch works on the calling thread and falls back to
 * the server when the local file gives nothing. LoadListIndividuAsynch starts timed worker actions
 * and raises loadEnded when they finish; when the server load fails, it tries the local file
 * before raising the event. Each worker derived from LoadIndividusAsynch opens and disposes its
 * own ClientAcces.
 */
using System;
using System.IO;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
	// Classe permettant de charger les individus 
	// a partir du serveur ou d'un fichier local
	internal class LoadListIndividu
	{
		public MIVENIX.ListIndividuInfo listIndividus = null;
		public bool loadedFromServeur = false;
		/// <summary>
		/// A value of zero ticks means the list has never been loaded from the server.
		/// </summary>
		public DateTime lastLoadFromServeur = new DateTime(0);
		// Enregistrement du fichier des individus
		public void saveListIndividusToFile()
		{
			// Nothing is written when no list is loaded, so any earlier cache file is kept.
			if (listIndividus == null) return;
			try
			{
				// FileMode.Create truncates an existing cache; failures are only logged.
				FileStream s = new FileStream(TouchPanelCongig.config.getListIndividuFileName(), FileMode.Create);
				try
				{
					listIndividus.Serialize(s);
				}
				finally
				{
					s.Close();
				}
			}
			catch (Exception e)
			{
				QUAMERAConsoleCE.addLine(e.Message);
			}
		}

		public static void deleteFileIndividu()
		{
			try
			{
				// Errors, for example a missing or locked file, are silently ignored.
				File.Delete(TouchPanelCongig.config.getListIndividuFileName());
			}
			catch {};
		}
		
		protected void logError(string msg)
		{
			QUAMERAConsoleCE.addLine(msg);
		}
	}

	internal class LoadListIndividusSynch : LoadListIndividu
	{
		public void loadListIndividus(ClientAcces clientAcces, bool withHavePhotoInfo, bool v_loadListIndividuFromServeur, ProgressDelegate progress)
		{
			if (v_loadListIndividuFromServeur)
			{
				if (progress != null) progress(0,0, "Chargement des individus à partir du serveur ...");
				// Exceptions from the server call reach the caller, and the cache is not rewritten
				// in that case.
				listIndividus = clientAcces.getListIndividus(withHavePhotoInfo, progress);
				loadedFromServeur = true;
				lastLoadFromServeur = ServeurDateTime.Now;
				if (progress != null) progress(0,0, "Sauvegarde des individus dans le fichier local ...");
				saveListIndividusToFile();
			}
			else
			{
				if (progress != null) progress(0,0, "Chargement des individus à partir du fichier local ...");
				loadListIndividusFromFile(progress);
				// Falls back to the server only when the file gave nothing (missing, unreadable or
				// zero entries), a client was supplied and the config allows it; this path does
				// not set loadedFromServeur or lastLoadFromServeur.
				if ((listIndividus == null || listIndividus.count == 0) && clientAcces != null && ! TouchPanelCongig.config.neverLoadListIndividusFromServeur)
				{
					// on n'a pas trouvé le fichier local
					if (progress != null) progress(0,0, "Chargement des individus à partir du serveur ...");
					listIndividus = clientAcces.getListIndividus(withHavePhotoInfo, progress);
					if (progress != null) progress(0,0, "Sauvegarde des individus dans le fichier local ...");
					saveListIndividusToFile();
				}
			}
		}
		
		// Chargement du fichier des individus
		private void loadListIndividusFromFile(ProgressDelegate progress)
		{
			// Reset first so a failed read leaves null rather than the previous list; the new list
			// is assigned only after Deserialize completes.
			listIndividus = null;
			MIVENIX.ListIndividuInfo newListIndividus = new MIVENIX.ListIndividuInfo();
			try
			{
				FileStream s = new FileStream(TouchPanelCongig.config.getListIndividuFileName(), FileMode.Open);
				try
				{
					newListIndividus.Deserialize(s, progress);
					listIndividus = newListIndividus;
				}
				finally
				{
					s.Close();
				}
			}
			catch
			{
				logError("Erreur de chargement du fichier listIndividu");
			}
		}
		public void loadListIndividusFromTextFile(string filename)
		{
			listIndividus = null;
			MIVENIX.ListIndividuInfo newListIndividus = new MIVENIX.ListIndividuInfo();
			try
			{
				newListIndividus.loadFromTextFile(filename);
				listIndividus = newListIndividus;
				// A text file that parses successfully also replaces the binary cache.
				saveListIndividusToFile();
			}
			catch
			{
				logError("Erreur de chargement du fichier listIndividu");
			}
		}
	}

	internal class LoadListIndividuAsynch : LoadListIndividu
	{
		// Chargement asynchrone (premier plan) avec message
        public void loadAsynch(bool fromServeur, int v_timeoutFromServeur_ms)
        {
            // The stored timeout also applies to later calls, including
            // loadAsynchfromServeurTextFile.
            timeoutFromServeur_ms = v_timeoutFromServeur_ms;
            loadAsynch(fromServeur);
        }

        /// <summary>
        /// Defaults to 300000 ms for server loads; the local file load uses a fixed 120000 ms.
        /// </summary>
        int timeoutFromServeur_ms = 300000;

        public void loadAsynchfromServeurTextFile()
        {
            LoadIndividusFromServeurTextFileAsynch LoadIndividusFromServeur = new LoadIndividusFromServeurTextFileAsynch();
            LoadIndividusFromServeur.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(this.loadAsynchfromServeur_ended);
            LoadIndividusFromServeur.execute(timeoutFromServeur_ms);
        }

		public void loadAsynch(bool fromServeur)
		{
			if (fromServeur) loadAsynchFromServeur();
			else loadAsynchFromLocalFile();
		}

		public event System.EventHandler loadEnded;
		public string erreurFromServeur;
		
		protected void OnLoadEnded(System.EventArgs e)
		{
			// Copied to a local variable so a handler removed between the null check and the call
			// cannot cause a null invocation.
			System.EventHandler handler = loadEnded;
			if (handler != null)
				handler(this, e);
		}

		private void loadAsynchFromServeur()
		{
			LoadIndividusFromServeurAsynch LoadIndividusFromServeur = new LoadIndividusFromServeurAsynch();
			LoadIndividusFromServeur.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(this.loadAsynchfromServeur_ended);
			LoadIndividusFromServeur.execute(timeoutFromServeur_ms);
		}

		private void loadAsynchFromLocalFile()
		{
			LoadIndividuFromLocalFileAsynch LoadIndividuFromLocalFile = new LoadIndividuFromLocalFileAsynch();
			LoadIndividuFromLocalFile.ended += new QUAMERATimeOutThreadAction.EndedEventHandler(this.loadAsynchfromFile_ended);
			LoadIndividuFromLocalFile.execute(120000);
		}
		
		private void loadAsynchfromServeur_ended(object sender, QUAMERATimeOutThreadAction.EndedEventArgs e)
		{
			// A null list means the worker produced nothing; its error text is kept in
			// erreurFromServeur and the local file is tried, whose completion raises loadEnded.
			if (((LoadIndividusAsynch)sender).listIndividus != null)
			{
				loadedFromServeur = true;
				lastLoadFromServeur = ServeurDateTime.Now;
				listIndividus = ((LoadIndividusAsynch)sender).listIndividus;
				saveListIndividusToFile();
				OnLoadEnded(null);
			}
			else 
			{
				erreurFromServeur = e.erreur;
				loadAsynchFromLocalFile();
			}
		}

		private void loadAsynchfromFile_ended(object sender, QUAMERATimeOutThreadAction.EndedEventArgs e)
		{
			// A null list from the file leaves listIndividus unchanged, but loadEnded is still
			// raised so listeners are told the load finished.
			if (((LoadIndividusAsynch)sender).listIndividus != null)
			{
				listIndividus = ((LoadIndividusAsynch)sender).listIndividus;
				saveListIndividusToFile();
			}
			OnLoadEnded(null);
		}
	}

	internal abstract class LoadIndividusAsynch : QUAMERATimeOutThreadAction
	{
		protected MIVENIX.ListIndividuInfo _listIndividus = null;
		public ProgressDelegate progress;
		
		public MIVENIX.ListIndividuInfo listIndividus { get { return _listIndividus; } }
		
		public abstract void load();
		
		/// <summary>
		/// actionEnded is set on both success and failure; on failure the message goes to erreur
		/// and _listIndividus keeps its earlier value.
		/// </summary>
		protected override void action()
		{
			try
			{
				load();
				actionEnded.Set();
			}
			catch(Exception e)
			{
				erreur = e.Message;
				actionEnded.Set();
			}
		}
	}

	internal class LoadIndividusFromServeurAsynch : LoadIndividusAsynch
	{
        protected ClientAcces _clientAcces;
		public override void load()
		{
			// Opens a new connection to the configured server for each load and disposes it in the
			// finally block even when the download throws.
			_clientAcces = new ClientAcces(new ClientSocket(TouchPanelCongig.config.serverIP));
			try
			{
				_listIndividus = _clientAcces.getListIndividus(true, progress);
			}
			finally
			{
				_clientAcces.Dispose();
			}

		}
	}
    internal class LoadIndividusFromServeurTextFileAsynch : LoadIndividusAsynch
    {
        protected ClientAcces _clientAcces;
        public override void load()
        {
            _clientAcces = new ClientAcces(new ClientSocket(TouchPanelCongig.config.serverIP));
            try
            {
                // The server call returns a file path, which a synchronous loader parses as text;
                // that loader also rewrites the local cache.
                string fic = _clientAcces.loadFichierIndividuFromServeur();
                LoadListIndividusSynch l = new LoadListIndividusSynch();
                l.loadListIndividusFromTextFile(fic);
                _listIndividus = l.listIndividus;
            }
            finally
            {
                _clientAcces.Dispose();
            }

        }
    }
}
