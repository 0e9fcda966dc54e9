using System;
using System.IO;
using System.Collections;
using QUAMERA;

namespace MIVENIX
{
	/// <summary>
	/// Liste des individus indexée par nom, ID, badge et badge lu.
	/// </summary>
	/// Implémente l'interface Serialisable
	public class ListIndividuInfo : QUAMERA.SerializableQUAMERA
	{
		#region constantes

		/// <summary>
		/// Caractère ACK utilisé lors de l'envoi d'objets sérialisés 
		/// Non asynchrone
		/// </summary>
		private const byte ACK = 6; 
		
		#endregion

		/// <summary>
		/// Serialize always writes this class value, never _versionSerialisation;
		/// _versionSerialisation only records what Deserialize read or what setVersionSerialisation
		/// set.
		/// </summary>
		private static int _versionClass = 1;
		private int _versionSerialisation = _versionClass;

		/// <summary>collection d'objet IndivInfo
		/// </summary>
		private ArrayList _individus = new ArrayList ();
		/// <summary>liste des individus indexé par nom\prenom
		/// </summary>
		private SortedList _Names = new SortedList ();
		/// <summary>liste des individus indexé par ID utilisateur
		/// </summary>
		private SortedList _individusID = new SortedList ();
		/// <summary>liste des individus indexé par badge
		/// </summary>
		private SortedList _Badges = new SortedList ();
		/// <summary>liste des individus indexé par badge lu
		/// </summary>
		private SortedList _badgesLu = new SortedList();
		/// <summary>liste des divisions indexé par designation
		/// </summary>
		private SortedList _divisions = new SortedList ();
		/// <summary>
		/// Informations cohérence liste individus
		/// </summary>
		private long _lastListIndividuMAJ_Ticks ;
		/// <summary>
		/// Indique si les individus sans passageOK doivent être considérés
		/// </summary>
		private bool _withoutPassageOK = true;

		/// <summary>constructeur par défaut
		/// </summary>
		public ListIndividuInfo ()
		{
		}

		/// <summary>
		/// initialise la version de sérialisation
		/// </summary>
		/// <param name="value"></param>
		public void setVersionSerialisation (int value)
		{
			_versionSerialisation = value;
		}

		/// <summary>
		/// retourne la version de sérialisation
		/// </summary>
		/// <returns></returns>
		public int getVersionSerialisation ()
		{
			return _versionSerialisation;
		}

		/// <summary>retourne la liste des individus indexées par badge lu
		/// </summary>
		public SortedList badgesLu
		{
			get {return _badgesLu;}
		}

		#region Propriétés

		/// <summary>pouvoir inclure ou non les objets sans passage
		/// </summary>
		public bool withoutPassageOK
		{
			set { _withoutPassageOK = value; }
		}
	
		/// <summary>
		/// liste des individus
		/// </summary>
		public ArrayList individus
		{
			get {return _individus;}
		}


		/// <summary>
		/// retourne le nombre d'individus dans la collection
		/// </summary>
		/// <returns></returns>
		public int count
		{
			get {return _individus.Count;}
		}

		/// <summary>Retourne une collection d'objet <see cref="IndivInfo"/>
		/// correspondant au motif de recherche passé en paramètre
		/// </summary>
		/// <param name="pattern">motif de recherche, le Libelle de l'individu recherché</param>
		/// <returns>
		/// Une collection d'objet <see cref="IndivInfo"/>
		/// <br>Retourne toute la collection si le paramètre est vide</br>
		/// <br>Retourne une collection vide si aucun individu n'a été trouvé</br></returns>
		public ArrayList findIndividus (string pattern)
		{
			// An empty pattern returns the internal list itself, not a copy, so changes made by
			// the caller change this collection. A null pattern passes this test and then throws
			// at IndexOf.
			if (pattern == "") return _individus;
			// When the pattern holds an apostrophe, the early exit below is turned off and every
			// name key is scanned.
			bool mustContainsQuote = (pattern.IndexOf ('\'') >= 0);

			ArrayList alResult = new ArrayList ();
			int longInput = pattern.Length;
			string lowerInput = pattern.ToLower ();
			// Keys are walked in SortedList order. A key matches when its first longInput
			// characters, lowercased, equal the lowercased pattern, e.g. "dup" matches "DUPONT
			// JEAN". Keys shorter than the pattern are skipped and never stop the loop.
			IList keys = _Names.GetKeyList ();
			for (int i=0; i<keys.Count; i++)
			{
				if (keys[i].ToString () == "D'ARTOIS CLAIRE") System.Threading.Thread.Sleep (1);
				if (keys[i].ToString ().Length >= longInput)
				{
					int compareResult = keys[i].ToString ().Substring (0, longInput).ToLower ().CompareTo (lowerInput);
					if (compareResult == 0)
					{
						alResult.Add (_Names.GetByIndex (i));
					}

					// Keys are sorted, so once a key's prefix sorts after the pattern no later key
					// can match and the scan stops.
					if (compareResult > 0)
					{
						if (!mustContainsQuote)
						{
							// ListIndividu trié sur le libelle 
							// on sort de la boucle car le résultat ne sera jamais atteint
							break;
						}
					}
				}
			}

			return alResult;
		}
		//===================================================================	
		/// <summary>Retourne une collection d'objet <see cref="IndivInfoBase"/>
		/// correspondant au status recherché
		/// </summary>
		/// <param name="pattern">motif de recherche, le Libelle de l'individu recherché</param>
		/// <param name="individusOfDivision">liste des individus à examiner</param>
		/// <returns>
		/// Une collection d'objet <see cref="IndivInfoBase"/>
		/// <br>Retourne une collection vide si aucun individu n'a été trouvé</br></returns>
		public ArrayList findIndividusOfDivision (string pattern, IList individusOfDivision)
		{
			ArrayList alResult = new ArrayList ();
			
			foreach (IndivInfoBase ind in individusOfDivision)
			{
				// With _withoutPassageOK true (the default) only individuals whose passageOK is
				// false are kept; with false, all are kept. Unlike findIndividus the prefix test
				// here is case-sensitive, and an empty pattern matches everyone because
				// IndexOf("") is 0.
				if (!_withoutPassageOK || !ind.passageOK)
				{
					if (ind.NomPrenom.IndexOf (pattern)==0)
					{
						alResult.Add (ind);
					}
				}
			}
			return alResult;
		}
		
		//==================================================================
		/// <summary>Retourne un objet <see cref="IndivInfo"/> correspondant au numéro de badge passé en paramètre
		/// </summary>
		/// <param name="badge">numéro de badge de l'individu recherché</param>
		/// <returns>Un objet <see cref="IndivInfo"/> correspondant au numéro de badge passé en paramètre
		/// <br>null si aucun individu n'a été trouvé</br></returns>
		public IndivInfoBase findIndividu (string badge)
		{
			// Returns null when the badge is not indexed. Individuals with an empty badge are
			// never in _Badges.
			if (_Badges.ContainsKey(badge))
				return (IndivInfoBase) _Badges.GetByIndex(_Badges.IndexOfKey(badge));
			else
				return null;
		}

		//==================================================================
		/// <summary>Retourne un objet <see cref="IndivInfo"/> correspondant au numéro de badgeLu passé en paramètre
		/// </summary>
		/// <param name="badgeLu">numéro de badgeLu de l'individu recherché</param>
		/// <returns>Un objet <see cref="IndivInfo"/> correspondant au numéro de badgeLu passé en paramètre
		/// <br>null si aucun individu n'a été trouvé</br></returns>
		public IndivInfoBase findIndividuBybadgeLu (string badgeLu)
		{
			if (_badgesLu.ContainsKey(badgeLu))
				return (IndivInfoBase) _badgesLu.GetByIndex(_badgesLu.IndexOfKey(badgeLu));
			else
				return null;
		}

		//==================================================================
		/// <summary>Retourne un objet <see cref="IndivInfo"/> correspondant à l'ID passé en paramètre
		/// </summary>
		/// <param name="v_individuID">ID de l'individu recherché</param>
		/// <returns>Un objet <see cref="IndivInfo"/> correspondant à l'ID passé en paramètre
		/// <br>null si aucun individu n'a été trouvé</br></returns>
		public IndivInfoBase getIndividu (int v_individuID)
		{
			// Individuals with ID 0 are never indexed by add, so getIndividu(0) returns null.
			if (_individusID.ContainsKey(v_individuID))
				return (IndivInfoBase) _individusID.GetByIndex(_individusID.IndexOfKey(v_individuID));
			else
				return null;
		}

		//==================================================================
		/// <summary>Ajoute un individu à la liste
		/// </summary>
		/// <param name="v_indiv">Objet <see cref="IndivInfoBase"/></param>
		public void add (IndivInfoBase v_indiv)
		{
			try
			{
				// A second individual with an already indexed non-empty badge is silently dropped,
				// so the first one added wins. Individuals with an empty badge are always
				// accepted.
				if (v_indiv.Badge != "" && _Badges.ContainsKey(v_indiv.Badge))
					return;

				// The individual joins _individus before any index, so if a later index insert
				// throws it stays in the list while the error is rethrown. A duplicate NomPrenom
				// is retried as NomPrenom + " " + Badge, e.g. a second "MARTIN PAUL" with badge
				// "123" becomes "MARTIN PAUL 123". With an empty badge the duplicate gets no name
				// key and findIndividus cannot find it. ID 0 and an empty badge are not indexed.
				_individus.Add (v_indiv);
				//--------------------------
				// Ajout d'un ind par son nom et prénom
				try
				{	_Names.Add (v_indiv.NomPrenom, v_indiv); } 
				catch
				{	if (v_indiv.Badge != "")
						_Names.Add (v_indiv.NomPrenom + " " + v_indiv.Badge, v_indiv);
				}
				//--------------------------
				// Ajout d'un ind par son ID
				if (v_indiv.ID != 0)
					_individusID.Add (v_indiv.ID, v_indiv);

				//--------------------------
				// Ajout d'un ind par son numéro de badge
				if (v_indiv.Badge != "")
					_Badges.Add (v_indiv.Badge, v_indiv);

				//--------------------------
				// Ajout d'un ind par son badgeLu
				if (v_indiv.badgeLuList.Count > 0)
				{
					// A badgeLu already owned by someone else is reassigned, so the last
					// individual added wins here, unlike the badge index.
					foreach (string badgeLu in v_indiv.badgeLuList)
					{
						if (_badgesLu.ContainsKey (badgeLu))
							_badgesLu [badgeLu] = v_indiv;
						else
							_badgesLu.Add (badgeLu, v_indiv);
					}
				}

				//--------------------------
				// Ajout des divisions
				if (!_divisions.ContainsKey (v_indiv.divisionDes))
					_divisions.Add (v_indiv.divisionDes, v_indiv.divisionDes);
			}
			catch (Exception e)
			{
				// Every failure is rewrapped as a plain Exception carrying only the message, so
				// callers cannot tell failures apart by type.
				throw new Exception ("Erreur ajout individu " + v_indiv.ToString () + " : " + e.Message);
			}
		}

		/// <summary>efface tous les individus de la collection
		/// </summary>
		public void clear ()
		{
			// All six collections are cleared together so the indexes never point at individuals
			// missing from _individus. _lastListIndividuMAJ_Ticks and _withoutPassageOK are kept.
			_individus.Clear ();
			_Names.Clear ();
			_individusID.Clear ();
			_Badges.Clear ();
			_badgesLu.Clear ();
			_divisions.Clear ();
		}
		
		//==================================================================
		/// <summary>Retourne une collection d'objet <see cref="IndivInfoBase"/>
		/// correspondant à la division
		/// </summary>
		/// <param name="v_division">désignation de la division</param>
		/// <returns>
		/// Une collection d'objet <see cref="IndivInfoBase"/>
		/// <br>Retourne une collection vide si aucun individu n'a été trouvé</br></returns>
		public ArrayList getIndividusOfDivision (string v_division)
		{
			ArrayList alResult = new ArrayList ();
			
			// The division must match exactly, case included. Then the same passageOK filter as
			// findIndividusOfDivision applies.
			foreach (IndivInfoBase ind in individus)
			{
				if (ind.divisionDes == v_division)
				{
					if (!_withoutPassageOK || !ind.passageOK)
					{
						alResult.Add (ind);
					}
				}
			}
			return alResult;
		}

		//==================================================================
		/// <summary>Retourne la liste des divisions contenues dans les individus
		/// </summary>
		/// <returns>
		/// liste des divisions
		/// </returns>
		public System.Collections.IList getDivisionsDesignationList ()
		{
			// Sorted designations, each listed once, taken from every individual added since the
			// last clear.
			return _divisions.GetKeyList ();
		}
		
		#endregion
	
	
		#region interface Serialisable

		/// <summary>s&apos;occupe de sérialiser la liste
		/// </summary>
		/// <param name="stream">le Flux utilisé pour s&apos;y écrire</param>
		public void Serialize(Stream stream)
		{
			Serialize (stream, false, 0);
		}

		/// <summary>s&apos;occupe de sérialiser la liste
		/// </summary>
		/// <param name="stream">le Flux utilisé pour s&apos;y écrire</param>
		/// <param name="waitACK">Attendre accusé de réception</param>
		/// <param name="timeoutACK_ms">timeout en millisecondes pour l'accusé
		/// de réception</param>
		public void Serialize(Stream stream, bool waitACK, int timeoutACK_ms)
		{
			// Wire layout: int32 class version, int64 update ticks, int32 count, then each
			// individual. Deserialize reads the same order.
			BinaryWriter writer = new BinaryWriter (stream);
			BinaryReader readerACK = null;
			if (waitACK)
				readerACK = new BinaryReader(stream);

			writer.Write (_versionClass);
			writer.Write(_lastListIndividuMAJ_Ticks);
			writer.Write(_individus.Count);

			// With waitACK the sender reads one ACK byte from the same stream after each
			// individual before sending the next. The receiver must therefore deserialize with
			// sendACK true, or both sides block.
			foreach (IndivInfoBase ind in _individus)
			{
				ind.Serialize (writer);
				if (waitACK) 
					doWaitACK (readerACK, timeoutACK_ms, ind);
			}
			// The writer is flushed but not closed: the stream belongs to the caller and may still
			// carry ACK replies.
			writer.Flush ();
		}

		private void doWaitACK (BinaryReader readerACK, int timeoutACK_ms, IndivInfoBase ind)
		{
			try
			{
				// Any byte other than ACK, or the end of the stream, raises an error. It is logged
				// and then rethrown to abort the whole transfer.
				byte val = readerACK.ReadByte ();
				if (val != ACK) throw new Exception ("Erreur communication (doWaitACK)");
			}
			catch (Exception e)
			{
				QUAMERAConsoleCE.addLineIfDebug2 ("TimeOut doWaitACK " + e.Message);
				throw e;
			}
		}

		/// <summary>s&apos;occupe de désérialiser une instance
		/// </summary>
		/// <param name="stream">le Flux utilisé pour y lire les valeurs</param>
		public void Deserialize(Stream stream)
		{
			Deserialize (stream, null);
		}

		/// <summary>s&apos;occupe de désérialiser une instance
		/// </summary>
		/// <param name="stream">le Flux utilisé pour y lire les valeurs</param>
		/// <param name="progress">progress</param>
		public void Deserialize(Stream stream, QUAMERA.ProgressDelegate progress)
		{
			Deserialize (stream, progress, false);
		}

		/// <summary>
		/// s&apos;occupe de désérialiser une instance
		/// </summary>
		/// <param name="stream">le Flux utilisé pour y lire les valeurs</param>
		/// <param name="progress">progress</param>
		/// <param name="sendACK">envoyer un accusé de réception pour chaque individu</param>
		public void Deserialize(Stream stream, QUAMERA.ProgressDelegate progress, bool sendACK)
		{
			BinaryReader reader = new BinaryReader(stream);
			BinaryWriter writer = null;
			if (sendACK)
				writer = new BinaryWriter (stream);

			// The received version is stored but nothing below branches on it.
			_versionSerialisation = reader.ReadInt32();
			_lastListIndividuMAJ_Ticks = reader.ReadInt64 ();
			int inds = reader.ReadInt32();
			QUAMERAConsoleCE.addLineIfDebug2 (" - ListIndividu.Deserialize : Nombre = " + inds.ToString ());
			// The list is not cleared first, so received individuals are appended to the current
			// contents. Each goes through add, so a duplicate badge is dropped and count can end
			// below inds.
			for (int i = 0; i < inds; i++)
			{
				IndivInfoBase ind = new IndivInfoBase ();
				try
				{
					ind.Deserialize (reader);
					// The ACK follows a successful read and comes before add, so the sender has
					// moved on even if add then throws.
					if (sendACK)
						writer.Write(ACK);
					add (ind);
				}
				catch (Exception e)
				{
					string msg = "";
					// Reading the message is guarded so the log and rethrow below always run.
					try {msg = e.Message;} catch {}
					QUAMERAConsoleCE.addLine("Erreur ListIndividu.Deserialize " + msg);
					throw new Exception("Erreur ListIndividu.Deserialize " + msg);
				}

				//progression
				if (progress != null)
				{
					// Called after each individual with the total and the zero-based index.
					// Returning false aborts with an exception, and the individuals already added
					// stay in the list.
					bool cont =  progress (inds, i, string.Empty);
					if (!cont) 
						throw new Exception ("Arrêt du traitement");
				}
			}
			QUAMERAConsoleCE.addLineIfDebug2 (" - Fin ListIndividu.Deserialize ");
		}

		#endregion

		/// <summary>retourne ou spécifie la date et l'heure de la mise à jour de la liste d'individus
		/// on utilise un long au lieu d'une date pour des question de performance
		/// </summary>
		public long lastListIndividuMAJ_Ticks
		{
			get { return _lastListIndividuMAJ_Ticks; }
			set { _lastListIndividuMAJ_Ticks = value; }
		}

		/// <summary>lit un fichier texte et le charge dans la collection
		/// </summary>
		/// <param name="filename"></param>
		public void loadFromTextFile (string filename)
		{
			// Clearing first makes the file replace the current contents. Lines that fail to parse
			// or to add are skipped without any report.
			clear ();
			StreamReader sr = new StreamReader (filename);
			try
			{
                string lin = null;
				while ((lin = sr.ReadLine ()) != null)
				{
					try
					{
						IndivInfoBase ind = new IndivInfoBase (lin);
						add (ind);
					}
					catch {}
				}
			}
			finally 
			{
				sr.Close ();
			}
		}

		/// <summary>
		/// sauvegarde dans un fichier texte
		/// </summary>
		/// <param name="filename"></param>
		public void saveToTextFile (string filename)
		{
			using (StreamWriter sw = new StreamWriter (filename))
			{
				// One line per individual from toText; loadFromTextFile reads the file back one
				// line at a time.
				foreach (IndivInfoBase ind in individus)
				{
					sw.WriteLine (ind.toText ());
				}
				sw.Close ();
			}
		}

	}
}
