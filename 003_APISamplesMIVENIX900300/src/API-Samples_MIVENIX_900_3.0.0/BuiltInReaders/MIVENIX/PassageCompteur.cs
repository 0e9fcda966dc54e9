/*
 * Keeps per-reader passage counts for one service and reloads them from the database only when
 * needed. getCountPassage recounts on the first call, when a passage with a higher ID than the
 * last one seen exists, for the restaurant service when the current meal changes, or when the
 * shared forceDoCountDB flag is set. A recount clears the cached list and refills it from the
 * per-reader totals, keeping only the listed readers when a reader list is given. The same list
 * instance is returned every time, so callers holding it see later updates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading;
using QUAMERA;
namespace MIVENIX
{
	public class PassageCompteur
	{
		private static bool _forceDoCountDB = false;
		private static object lock_forceDoCountDB = new object();
		private DateTime _lastCheckCount = QUAMERADateTime.dateZero();
		private int _currentRepas;
		private Service _service = Service.C_Restauration;
		private DataConnectionMIVENIX _dataconnection;
		private List<int> _lecteursIDInCount;
		private long _lastPassageID;
		private PassageCompteurOnreaderList _passageOnreaderList;
		/// <summary>
		/// Static, so one request affects all instances; the first instance that sees it set clears
		/// it, and the others keep their cached counts.
		/// </summary>
		public static bool forceDoCountDB
		{
			get
			{
				return PassageCompteur._forceDoCountDB;
			}
			set
			{
				object obj = PassageCompteur.lock_forceDoCountDB;
				Monitor.Enter(obj);
				try
				{
					PassageCompteur._forceDoCountDB = value;
				}
				finally
				{
					Monitor.Exit(obj);
				}
			}
		}

		public PassageCompteur(DataConnectionMIVENIX vdataconnection, Service v_service, List<int> v_lecteursIDInCount)
		{
			this._dataconnection = vdataconnection;
			this._service = v_service;
			this._lecteursIDInCount = v_lecteursIDInCount;
		}

		public PassageCompteurOnreaderList getCountPassage()
		{
			return this.getCountPassage(DateTime.Now);
		}

		public int currentRepas
		{
			get
			{
				return this._currentRepas;
			}
		}
		public PassageCompteurOnreaderList getCountPassage(DateTime jourheure)
		{
			bool doCountDB = false;
			// The first call recounts without calling newPassageAdded, so _lastPassageID is still
			// 0 and the next call recounts again if any passage exists.
			if (this._passageOnreaderList == null)
			{
				this._passageOnreaderList = new PassageCompteurOnreaderList();
				doCountDB = true;
			}
			else
			{
				doCountDB = this.newPassageAdded();
			}
			if (!doCountDB && this._service == Service.C_Restauration && QUAMERADateTime.timeElapsedSec(this._lastCheckCount) > 60L)
			{
				// A change of meal means the cached counts belong to the previous meal and must be
				// reloaded.
				int currentRepasWithCompte = DataMIVENIXLoader.getCurrentRepasWithCompte(this._dataconnection, jourheure, true);
				doCountDB = (this._currentRepas != currentRepasWithCompte);
				this._currentRepas = currentRepasWithCompte;
			}
			if (!doCountDB && PassageCompteur.forceDoCountDB)
			{
				doCountDB = true;
				PassageCompteur.forceDoCountDB = false;
			}
			if (doCountDB)
			{
				this._passageOnreaderList.clear();
				// Each row holds a reader ID in column 0 and its count in column 1; the call may
				// also update _currentRepas through the ref argument.
				int[,] countPassageByReader = DataMIVENIXLoader.getCountPassageByReader(this._dataconnection, this._service, jourheure, ref this._currentRepas);
				for (int i = countPassageByReader.GetLowerBound(0); i <= countPassageByReader.GetUpperBound(0); i++)
				{
					int readerID = countPassageByReader[i, 0]; //ID du Lecteur
					int countPassage = countPassageByReader[i, 1];//Nb passage à partir du pointeur
					// A null or empty reader list means every reader returned is kept.
					if (this._lecteursIDInCount == null || this._lecteursIDInCount.Count == 0)
					{
						this._passageOnreaderList.setValue(readerID, countPassage);
					}
					else
					{
						if (this._lecteursIDInCount.Contains(readerID))
						{
							this._passageOnreaderList.setValue(readerID, countPassage);
						}
					}
				}
			}
			return this._passageOnreaderList;
		}
		/// <summary>
		/// Compares the newest passage ID in the database with the last one seen and records it, so
		/// each new passage triggers exactly one recount.
		/// </summary>
		private bool newPassageAdded()
		{
			long lastPassageID = DataMIVENIXLoader.lastPassageAdded(this._dataconnection);
			if (lastPassageID > this._lastPassageID)
			{
				this._lastPassageID = lastPassageID;
				return true;
			}
			return false;
		}
	}
}
