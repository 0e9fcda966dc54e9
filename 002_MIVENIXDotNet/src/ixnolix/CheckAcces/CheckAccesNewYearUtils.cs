/*
 * Loads access-check settings from the database into one shared object, and lets the three "not
 * check" switches be changed at runtime. `loadFrombase` runs one query per setting, then ends by
 * calling `loadNotCheckFromBase`. `loadNotCheckFromBaseIfChange` can be called again later to
 * reload those switches only when the stored timestamp has moved. The static `generalParams`
 * instance is what other code reads, for example `Tarif.loadFromRow` checks
 * `generalParams.boissonAdd`.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using System.Data;
using System.Data.SqlClient;

using MIVENIX;
using QUAMERA;


namespace MIVENIX
{
	public class CheckAccesGeneralParams
	{

        static object lockChange = new object();

		/// <summary>
		/// Process-wide instance, null until assigned. `Tarif.loadFromRow` reads it directly, so it
		/// must be set before tarifs are loaded, or that read throws `NullReferenceException`.
		/// </summary>
		public static CheckAccesGeneralParams generalParams;

		private bool _calendrierIsActif = false;
		private bool _alarmCreditRepasExists = false;
		private bool _bloquer_debiteur_forfait = false;

		private bool _compteurForMidiSoir = false;
		
		private bool _resaCheckFinance = false;
		private bool _checkCongeOnRegime = false;
		
		private bool _usePrestationNoControl = false;
		private bool _restoUseMaxPass = false;
		
		private bool _ATBActif = false;

		private int _resaNJoursAvant = 0;
		private int _resaNJoursApres = 0;

		private bool _boissonAdd = false;

		private bool _badgeTempoActif = false;

		private bool _accesOnGroupe = false;
		public bool accesOnGroupe
		{
			get { return _accesOnGroupe; }
		}


		public bool bloquer_debiteur_forfait
		{
			get { return _bloquer_debiteur_forfait; }
		}
		public bool calendrierIsActif()
		{
			return _calendrierIsActif;
		}
		public bool alarmCreditRepasExists
		{
			get { return _alarmCreditRepasExists; }
		}
		public bool ATBActif
		{
			get { return _ATBActif; }
		}
		public bool compteurForMidiSoir
		{
			get { return _compteurForMidiSoir; }
		}
		public bool resaCheckFinance
		{
			get { return _resaCheckFinance; }
		}
		public int resaNJoursAvant
		{
			get { return _resaNJoursAvant; }
		}
		public int resaNJoursApres
		{
			get { return _resaNJoursApres; }
		}
		public bool usePrestationNoControl
		{
			get { return _usePrestationNoControl; }
		}
        public bool badgeTempoActif
        {
            get { return _badgeTempoActif; }
        }

        public bool restoUseMaxPass
        {
            get { return _restoUseMaxPass; }
        }

        /// <summary>
        /// Switches that start false and change in two ways: through the setters below, or by being
        /// reloaded from the first row of PARAM_CHECKACCES.
        /// </summary>
        private bool _NotCheckDroit=false;
        private bool _NotCheckAcces=false;
        private bool _NotCheckResaObligatoire=false;

        public bool NotCheckDroit
        {
            get
            {
                return _NotCheckDroit;
            }
            set
            {
                // `lockChange` is static, so writes through these setters are serialized across
                // every instance, not just this one.
                lock(lockChange)
                    _NotCheckDroit = value;
            }
        }

        public bool NotCheckAcces
        {
            get
            {
                return _NotCheckAcces;
            }
            set
            {
                lock(lockChange)
                _NotCheckAcces = value;
            }
        }
        public bool NotCheckResaObligatoire
        {
            get
            {
                return _NotCheckResaObligatoire;
            }
            set
            {
                lock(lockChange)
                _NotCheckResaObligatoire = value;
            }
        }

		public bool boissonAdd
		{
			get { return _boissonAdd; }
		}

		/// <summary>
		/// Each setting has its own try/catch, so a missing table or column affects only that
		/// setting. Most catches are empty and keep the field's previous value; the first two reset
		/// their flag to false instead.
		/// </summary>
		public void loadFrombase(DataConnectionMIVENIX dataConnection)
		{
			try
			{
				// Existence test rather than a stored flag: 0 rows gives false, and 3 calendar
				// rows gives true.
				_calendrierIsActif = (dataConnection.SelectInt("select count(*) as N from CALENDRIER_ACCES") > 0);

			}
			catch
			{
				_calendrierIsActif = false;
			}

            try
            {
                _ATBActif = (dataConnection.SelectInt("select count(*) as N from LECTEUR where ATB_ACTIF = 1 ") > 0);

            }
            catch
            {
                _ATBActif = false;
            }

            try
            {
                _alarmCreditRepasExists = (dataConnection.SelectInt("select count(*) from REGIME where ALARM_CREDITREPAS > 0 ") > 0);
            }
            catch { }

            try
            {
                // A stored flag that must equal exactly 1; a value of 2 gives false here.
                _bloquer_debiteur_forfait = (dataConnection.SelectInt("select bloquer_debiteur_forfait from PARAMETRES_GENERAUX") == 1);
            }
            catch { }

            try
            {
                _compteurForMidiSoir = (dataConnection.SelectInt("select COMPTEUR_MIDI_SOIR from PARAMETRES_GENERAUX") == 1);

            }
            catch { }

            try
            {
                _resaCheckFinance = (dataConnection.SelectInt("select RESA_CHECK_FINANCE  from PARAM_APPLI") == 1);

            }
            catch { }

            try
            {
                _usePrestationNoControl = (dataConnection.SelectInt("select count(*) as N from PRESTATION where NO_CONTROL = 1") > 0);
            }
            catch { }


            try
            {
                // Raw day counts, stored as they come; they stay 0 if the query fails on the first
                // load.
                _resaNJoursApres = dataConnection.SelectInt("select N_JOURS_APRES  from PARAM_RESA");
            }
            catch { }

            try
            {
                _resaNJoursAvant = dataConnection.SelectInt("select N_JOURS_AVANT  from PARAM_RESA");
            }
            catch { }


            try
            {
                // Uses > 0, unlike the == 1 tests above, so a stored 2 still makes this true.
                _badgeTempoActif = (dataConnection.SelectInt("select BADGE_TEMPO_ACTIF  from PARAM_APPLI") > 0);
            }
            catch
            {
            }

            try
            {
                _restoUseMaxPass = (dataConnection.SelectInt("select RESTO_USE_MAX_PASS from PARAM_APPLI") > 0);
            }
            catch
            {
            }

            try
            {
                _boissonAdd = dataConnection.SelectInt("select boissonAdd from PARAM_APPLI") == 1;
            }
            catch
            {
            }
            try
            {
                _accesOnGroupe = dataConnection.SelectInt("select ACCESS_ON_GROUPE from PARAMETRES_GENERAUX") == 1;
            }
            catch { }
            try
            {
                // Reset before the queries, so a failing count, or a CONGE table with no rows,
                // leaves it false even on a reload.
                _checkCongeOnRegime = false;

                if (dataConnection.SelectInt("select count(*) from CONGE") > 0)
                {
                    _checkCongeOnRegime = (dataConnection.SelectInt("select RESA_CHECK_FINANCE  from PARAM_APPLI") == 1);
                }

            }
            catch { }


            loadNotCheckFromBase(dataConnection);

		}


        /// <summary>
        /// Zero ticks (`DateTime.MinValue`), which only stays equal to the stored value if the
        /// database holds that same minimum date.
        /// </summary>
        DateTime _NotChecklastChange = new DateTime(0);

        public void loadNotCheckFromBase(DataConnectionMIVENIX dataConnection)
        {

            // When the table is absent, the switches and timestamp are left as they are.
            if (dataConnection.tableExists("PARAM_CHECKACCES"))
            {
                try
                {
                    DataTable t = dataConnection.Select("select * from PARAM_CHECKACCES");

                    if (t.Rows.Count > 0)
                    {
                        // Only the first row is read; any further rows are ignored. The timestamp
                        // is saved with the flags, so the next change check compares against this
                        // load.
                        _NotCheckAcces = t.Rows[0].getInt("NotCheckAcces") == 1;
                        _NotCheckDroit = t.Rows[0].getInt("NotCheckDroit") == 1;
                        _NotCheckResaObligatoire = t.Rows[0].getInt("NotCheckResaObligatoire") == 1;
                        _NotChecklastChange = t.Rows[0].getDateTime("lastchange");
                    }
                }
                catch { }
            }
 
        }

        /// <summary>
        /// Returns true when a reload happened. It returns false when the table is absent, the
        /// timestamp is unchanged, or the query throws.
        /// </summary>
        public bool loadNotCheckFromBaseIfChange(DataConnectionMIVENIX dataConnection)
        {
            bool result = false;

            if (dataConnection.tableExists("PARAM_CHECKACCES"))
            {
                try
                {
                    // Any difference from the saved timestamp triggers a reload, whether the
                    // stored time moved forward or backward.
                    if (dataConnection.SelectDateTime("select lastchange from PARAM_CHECKACCES") != _NotChecklastChange)
                    {
                        result = true;

                        loadNotCheckFromBase(dataConnection);
                    }
                }
                catch { }
            }

            return result;
        }


	}

}
