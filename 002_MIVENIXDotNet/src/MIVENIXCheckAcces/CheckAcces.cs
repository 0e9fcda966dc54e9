/*
 * Decides whether a person, badge or web reservation may pass at a reader for a given service
 * (restaurant, reservation, photocopy, access and others), and records the outcome as a row in
 * PASSAGE. Entry points such as CheckBadge, CheckIndiv, checkResa and forcerRefus set the reader,
 * service, meal and prestation, then run CheckIndividu. CheckIndividu chains suspension, calendar,
 * access-rule, quota, reservation and finance checks, and each of them refuses by throwing
 * AccesException. The entry points catch that exception and leave the outcome in codeRetour and
 * ErrorMsg, so the instance carries state from a check into the following CreatePassage call,
 * which reads codeRetour, prestation, tarif, the reservation found and the amount computed. The
 * same instance also serves balance and identity lookups for display, and saveReservation runs
 * checkResa and CreatePassage together for reservations.
 */
using System;
using System.Data;
using System.Collections.Generic;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// class de vérification des accès pour logiciel MIVENIX
    /// ne servent ici que les table de DATA :
    /// regime, 
    /// division,
    /// individu,
    /// passage,
    /// passage_repas,
    /// prestation,
    /// tarif,
    /// repas,
    /// lecteur,
    /// </summary>
    public class CheckAcces : DataConnectedMIVENIXAndPhoto
    {
        /// <summary>
        /// Reader loaded by each entry point from its ID; lecteurID reports 0 when it is null.
        /// </summary>
        private ReaderBase _reader;
        /// <summary>
        /// Number of copies requested for a photocopy passage; it is passed to PhotocopiePassage,
        /// written to NOMBRE and must be positive for doSavePassage to save an allowed photocopy.
        /// </summary>
        public int nombre;
        /// <summary>
        /// Reservation request being processed; checkResa keeps the caller's object here, so
        /// codeRetour, montant, repas, individu and id_mivenix written to it are visible to that
        /// caller.
        /// </summary>
        public ResaInfos resaInfos;
        public IndivInfo individu;
        public Badge badge;
        /// <summary>
        /// Wallets of the individual, filled by CheckFinance; CreatePassage reads the quotient only
        /// when it is set, and getSoldesIndividu fills it through getSoldeRestoInfos before reading
        /// balances.
        /// </summary>
        private PorteMonnaiesIndiv PM;
        private Prestation prestation;
        private Tarif tarif;
        /// <summary>
        /// When set, the prepaid balance and rights-end checks in CheckFinance and the photocopy
        /// check no longer refuse.
        /// </summary>
        private bool _NotCheckDroit;
        /// <summary>
        /// When set, CheckIndividu skips suspension, calendar and access-rule checks and only picks
        /// a prestation; CheckNPassage also returns early for ticket tariffs.
        /// </summary>
        private bool _NotCheckAcces;
        /// <summary>
        /// When set, a missing reservation does not raise Resa_Obligatoire even if the tariff
        /// requires one.
        /// </summary>
        private bool _NotCheckResaObligatoire;
        /// <summary>
        /// Written to TYPE_PASSAGE of the recorded passage as 1 or 0.
        /// </summary>
        private bool _isManualPassage;
        /// <summary>
        /// When set, access rules, suspensions and the access tariff lookup compare only the day
        /// and ignore the time of _jourHeure.
        /// </summary>
        private bool _checkOnlyDay;
        /// <summary>
        /// Reservation passage found by CheckReservationDone for the current prestation and day; a
        /// non-zero montant means the meal is already paid, and its ID becomes the RESERVATION of
        /// the new passage.
        /// </summary>
        private ReservationDone _resaDone;
        /// <summary>
        /// Meal ID written as IDREPAS; it also restricts the daily restaurant count in
        /// CheckNPassage, and 0 is written as null.
        /// </summary>
        private int FRepas;
        /// <summary>
        /// Photocopy consumption computed by CheckFinancePhotocopie and reused by CreatePassage for
        /// the amount and by createPassagePhotocopie for the detail row.
        /// </summary>
        private PhotocopiePassage _photocopiePassage;
        /// <summary>
        /// Reservation controller created in init and used by CheckIndividu and
        /// loadJourReserverAndPrestation; checkResa builds a separate one for its pre-checks.
        /// </summary>
        private ReservationControl _reservationControl;

        /// <summary>
        /// Set by CheckBadgeForcerRefus; a forced passage is recorded with FORCED = 1, is charged
        /// even when codeRetour is a refusal, and bypasses the calendar and required-reservation
        /// checks.
        /// </summary>
        private bool forcer;
        /// <summary>
        /// ID of the refused passage being overridden; it is written to the new passage's PASSAGE
        /// column and that old row is then updated to point back to the new one.
        /// </summary>
        private int PassageForceRefus = 0; 
        private bool ForcePassageAllowed;
        /// <summary>
        /// Outcome of the last check, Non_traiter while a check runs; CreatePassage,
        /// createPassageResaWeb and doSavePassage branch on it.
        /// </summary>
        public codeAcces codeRetour;
        /// <summary>
        /// ID of the PASSAGE row created by the last successful CreatePassage, used for the
        /// forgotten-badge link and resaInfos.id_mivenix.
        /// </summary>
        public long IdPassage;
        //
        public int CreditRepas = -1;//info pour l'affichage de crédit repas
        /// <summary>
        /// Detail text from the last AccesException or unexpected error; left unchanged when the
        /// exception carries an empty info.
        /// </summary>
        public string ErrorMsg = "";
        /// <summary>
        /// Balance of the wallet matching the tariff, forfait or ticket; for tickets it is
        /// recomputed after the meal has been counted.
        /// </summary>
        public decimal SoldeService;
        /// <summary>
        /// Whether the reader should show the balance, computed by checkDisplaySolde.
        /// </summary>
        public bool displaySolde;
        /// <summary>
        /// Wallet ID chosen by the finance check and written to PORTE_MONNAIE; 0 is written as null
        /// unless a reservation passage supplies a wallet.
        /// </summary>
        long _PorteMonnaieID = 0;
        public bool Prepaiement = false;
        /// <summary>
        /// Rights end date of the forfait wallet, only filled for prepaid forfaits while rights are
        /// checked.
        /// </summary>
        public DateTime FinDroits;
        /// <summary>
        /// Raised by checkAlarmCreditRepas when the remaining meal credit falls to the regime's
        /// alarm threshold.
        /// </summary>
        public bool alarmCreditRepas = false; 
        //
        public bool forceAccessAllowed = false;
        /// <summary>
        /// Ticket amount set by CheckFinance or CheckBadgeJetable; CreatePassage charges it unless
        /// the meal is already paid, the service is photocopy, or the passage is refused and not
        /// forced.
        /// </summary>
        private decimal _montantRepas = 0; 
        /// <summary>
        /// Amount actually written to the last created passage.
        /// </summary>
        public decimal montantPassage = 0;
        /// <summary>
        /// Set by getSoldeRestoInfos so CheckFinance computes balances without refusing and without
        /// counting the meal as consumed.
        /// </summary>
        private bool _isConsultation = false;
        /// <summary>
        /// Time of the last forced-refusal request, compared with _lastCheck in
        /// CheckBadgeForcerRefus(int).
        /// </summary>
        DateTime _lastForcerRefus;
        DateTime _lastCheck;
        /// <summary>
        /// Refused passages older than this many seconds before _jourHeure cannot be overridden by
        /// a forced-refusal badge.
        /// </summary>
        int WaitSecondesBadgeForceRefus = 15;
        /// <summary>
        /// Set by setBoissonAdd and written to the boissonAdd column, so the drink ticket is
        /// recorded with the passage.
        /// </summary>
        internal bool boissonAdd = false;

        /// <summary>
        /// Moment being checked; it starts at construction time and CheckBadge and CheckIndiv do
        /// not refresh it, so callers set it with SetJourHeure, while reservation checks replace it
        /// with the reservation days.
        /// </summary>
        private DateTime _jourHeure = DateTime.Now;
        /// <summary>
        /// Service being checked; most entry points take it from the reader, and it decides which
        /// checks and quotas apply.
        /// </summary>
        private Service _service = Service.C_Restauration;
        /// <summary>
        /// Candidate prestations when several match; CheckDroitAccesOfPrestationsList narrows them
        /// to the single one kept in prestation.
        /// </summary>
        private List<Prestation> prestations = new List<Prestation>();

        /// <summary>
        /// connecte la classe à la base MIVENIX données , avec un CheckParam spécifique
        /// </summary>
        /// <param name="v_dataConnection">base données</param>
        public CheckAcces(DataConnectionMIVENIX v_dataConnection) : base(v_dataConnection)
        {
            // init prepares the parameters and controllers before any check runs.
            init();
        }

        /// <summary>
        /// connecte la class à la base data et à la base des photo d'individu
        /// </summary>
        /// <param name="v_dataConnection">connexion <see cref="DataConnectionMIVENIXAndPhoto"/></param>
        public CheckAcces(DataConnectionMIVENIXAndPhoto v_dataConnection) : base(v_dataConnection)
        {
            init();
        }


        /// <summary>
        /// Prepares shared state used by the checks: general parameters, the reservation controller
        /// and the forgotten-badge controller.
        /// </summary>
        void init()
        {
            GeneralParams.loadGeneralParams_null_orTrimestreChange_orDayChange(getDataConnection());
            _reservationControl = new ReservationControl(getDataConnection());
            // A failure to create the forgotten-badge controller is ignored, so the constructor
            // still completes.
            try
            {
                BadgeOubliControl.createBadgeOubliControl(getDataConnection());
            }
            catch { }
        }


        /// <summary>
        /// Static shared parameters, read through CheckAccesGeneralParams and not owned by this
        /// instance.
        /// </summary>
        private CheckAccesGeneralParams _generalParams { 
            get { return CheckAccesGeneralParams.generalParams; }
        }
        /// <summary>
        /// Reader ID used in SQL filters; several queries drop their reader condition when it is 0.
        /// </summary>
        private int lecteurID {
            get { if (_reader != null) { return _reader.Id; } else return 0; }
        }

        

        #region acessors
        public ReaderBase reader {
            get { return _reader; }
        }

        public bool NotCheckDroit
        {
            set { _NotCheckDroit = value; }
        }

        public bool NotCheckAcces
        {
            set { _NotCheckAcces = value; }
        }
        public bool NotCheckResaObligatoire
        {
            set { _NotCheckResaObligatoire = value; }
        }

        public bool isManualPassage
        {
            set { _isManualPassage = value; }
        }

        public bool checkOnlyDay
        {
            set { _checkOnlyDay = value; }
        }

        /// <summary>
        /// Fixes the moment used by day and hour checks; call it before a check when the check time
        /// is not the construction time.
        /// </summary>
        public void SetJourHeure(DateTime vjourHeure)
        {
            _jourHeure = vjourHeure;
        }
        /// <summary>
        /// retourne individu.ID ou 0 si null.
        /// </summary>
        public int individuID {
            get
            {
                if (individu != null) { return individu.ID; }
                else { return 0; }
            }
        }
        public Prestation getPrestation()
        {
            return prestation;
        }
        /// <summary>
        /// charge la prestation courante à partir de son id et le repas associé
        /// </summary>
        /// <param name="id"></param>
        public void setPrestation(int id)
        {
            // Loads the prestation by ID and then derives FRepas from its access hours, so later
            // checks use this prestation instead of searching for one.
            prestation = new Prestation();
            prestation.id = id;
            prestation.loadFromBase(getDataConnection());
            setRepasOfPrestation();
        }
        public Tarif getTarif()
        {
            return tarif;
        }
        public Service service
        {
            get { return _service; }
        }
        /// <summary>
        /// forfait techique ou normal
        /// </summary>
        /// <returns></returns>
        public bool IsForfait()
        {
            // A null tariff counts as not forfait.
            if (tarif != null) return tarif.Forfait;
            return false;
        }

        /// <summary>
        /// le montant du repas ou 0 si la finance n'a pas été traité ou si le repas est payé
        /// </summary>
        public decimal montantRepas
        {
            // Set only by the ticket branch of CheckFinance and by CheckBadgeJetable; other paths
            // leave its previous value, which starts at 0.
            get { return _montantRepas; }
        }
        #endregion

        #region checkBadge
        
        /// <summary>
        /// check MIVENIX pour un badgen eventuelement avec un nombre (cas photocopie)
        /// badge de type client, transmet le badge à CheckIndiv à partir du traitement du badge et sinon
        /// renvoi un code et travaille avec forceAccessAllowed = true
        /// </summary>
        /// <param name="ident"></param>
        /// <param name="vLecteurID">le lecteur , si 0 pas de lecteur </param>
        public void CheckBadge(string ident, int vLecteurID, bool IsBadge)
        {
            // Runs the whole badge check inside one transaction; an AccesException becomes
            // codeRetour and the transaction is committed, while other exceptions roll back and
            // are rethrown.
            try
            {
                // Recorded so CheckBadgeForcerRefus(int) can tell whether a forced refusal came
                // after this check.
                _lastCheck = DateTime.Now;
                getDataConnection().StartTransaction();
                //Petit check
                codeRetour = codeAcces.Non_traiter;
                ErrorMsg = "";

                // The reader fixes the service; for the restaurant the meal is then derived from
                // _jourHeure.
                _reader = new ReaderBase(vLecteurID);
                DataMIVENIXLoader.LoadReader(getDataConnection(), _reader);
                _service = _reader.service;

                if (_service == Service.C_Restauration)
                {
                    SetRepas();
                }

                badge = null;
                // Forgotten-badge tickets are tried first when the controller is active; an ident
                // linked to an individual checks that individual before BadgeOubli_SetPassage is
                // called with the ticket, and an ident with no individual falls through to the
                // normal badge lookup.
                if (IsBadge && badge == null && BadgeOubliControl.singleton.active && BadgeOubliControl.singleton.useBadgeOubliTicket)
                {
                    QUAMERAConsole.WriteLine("useBadgeOubliTicket badgelu : " + ident, QUAMERAConsole.LogLevel.information);
                    int id = BadgeOubliControl.singleton.BadgeOubli_getIndividu(ident);
                    if (id != 0)
                    {
                        badge = Badge.newBadgeOubliTicket(ident);
                        CheckIndividu(id.ToString(), false);

                        BadgeOubliControl.singleton.BadgeOubli_SetPassage(getDataConnection(), ident);
                    }
                }

                // Resolves the badge by number; its type chooses the path below.
                if (badge == null)
                    badge = BadgeControl.getBadge(ident, IsBadge, getDataConnection());
                // From here ident holds the badge number from the resolved badge, not the raw
                // input.
                ident = badge.num.ToString();
                // A client badge linked to an individual in the badge table is checked by that ID;
                // otherwise the badge number is used to find the individual.
                if (badge.Type == BadgeType.BadgeClient)
                {
                    //identification via le badge
                    if (badge.individuTableBadge > 0)
                        CheckIndividu(badge.individuTableBadge.ToString(), false);
                    else
                        CheckIndividu(ident, true);
                }
                else if (badge.Type == BadgeType.BadgeTechnique)
                {
                    // A ticket badge only needs a prestation open at this hour, a forced-refusal
                    // badge overrides the last refused client passage, and the other functions are
                    // refused with the codes below. Same switch as treatBadgeTechnique.
                    switch (badge.Fonction)
                    {
                        case BadgeFonction.FB_TicketPM:
                            GetPrestation();
                            forceAccessAllowed = true;
                            break;
                        case BadgeFonction.FB_ForcerRefus:
                            forceAccessAllowed = true;
                            CheckBadgeForcerRefus();
                            break;
                        case BadgeFonction.FB_Inconnue:
                        case BadgeFonction.FB_CleControleReservation:
                        case BadgeFonction.FB_Compteur:
                            throw new AccesException(codeAcces.Pas_De_Passage);
                        case BadgeFonction.FB_Passagemanuel:
                            throw new AccesException(codeAcces.Badge_Inapplicable);
                        default:
                            throw new AccesException(codeAcces.Badge_Inapplicable);
                    }
                }
                else if (badge.Type == BadgeType.BadgeJetable)
                {
                    // Disposable badges need a prestation open at this hour and an active, unused
                    // badge row.
                    GetPrestation();
                    CheckBadgeJetable();
                }
                else if (badge.Type == BadgeType.BadgeOubli)
                {
                }
                else {
                    // A badge type not handled above is refused as unknown.
                    throw new AccesException(codeAcces.Badge_Inconnu);
                }
                
                // Reaching this line without an exception means every step passed.
                codeRetour = codeAcces.Passage_Autorise;

            }
            catch (AccesException e)
            {//attention pas de throw
                // Refusals are not rethrown; the caller reads codeRetour and ErrorMsg, then may
                // call CreatePassage to record the refusal.
                codeRetour = e.Code;
                if (e.info != "") ErrorMsg = e.info;
            }
            catch (Exception )
            {
                getDataConnection().Rollback_NoException();
                throw;
            }
            // The commit runs after allowed and refused checks alike.
            getDataConnection().Commit_NoException();
        }
        void treatBadgeTechnique()
        {
            // Handles a badge found to be technical, either by its type or through CheckIndividu
            // when the individual's name marks a function; it throws for every function except the
            // ticket and forced-refusal ones.
            switch (badge.Fonction)
            {
                case BadgeFonction.FB_TicketPM:
                    GetPrestation();
                    forceAccessAllowed = true;
                    break;
                case BadgeFonction.FB_ForcerRefus:
                    forceAccessAllowed = true;
                    CheckBadgeForcerRefus();
                    break;
                case BadgeFonction.FB_Inconnue:
                case BadgeFonction.FB_CleControleReservation:
                case BadgeFonction.FB_Compteur:
                    throw new AccesException(codeAcces.Pas_De_Passage);
                case BadgeFonction.FB_Passagemanuel:
                    throw new AccesException(codeAcces.Badge_Inapplicable);
                default:
                    throw new AccesException(codeAcces.Badge_Inapplicable);
            }
        }
        #endregion

        #region checkIndiv

        /// <summary>
        /// check MIVENIX , et passe en forceAccessAllowed = false
        /// </summary>
        /// <param name="indivID"></param>
        /// <param name="vLecteurID">le lecteur , si 0 pas de lecteur </param>
        public void CheckIndiv(int indivID, int vLecteurID)
        {
            // Checks an individual by ID in one transaction, with the same exception handling as
            // CheckBadge and no badge involved.
            try
            {
                _lastCheck = DateTime.Now;
                getDataConnection().StartTransaction();
                //Petit check
                codeRetour = codeAcces.Non_traiter;
                ErrorMsg = "";

                _reader = new ReaderBase(vLecteurID);
                DataMIVENIXLoader.LoadReader(getDataConnection(), _reader);
                // With reader ID 0 the service set before the call is kept, so CheckIndiv can
                // check a service not bound to a reader.
                if (vLecteurID != 0)
                    _service = _reader.service;
                badge = null;
                //
                if (_service == Service.C_Restauration)
                {
                    //on charge le repas depuis le lecteur.
                    SetRepas();
                }
                //
                CheckIndividu(indivID.ToString(), false);
                //
                codeRetour = codeAcces.Passage_Autorise;

            }
            //
            catch (AccesException e)
            {//attention pas de throw
                codeRetour = e.Code;
                if (e.info != "") ErrorMsg = e.info;
            }
            catch (Exception)
            {
                getDataConnection().Rollback_NoException();
                throw;
            }
            getDataConnection().Commit_NoException();
        }
        #endregion

        #region écran de résa check
        /// <summary>
        /// test si jour de l'individu est utilisable pour cette prestation (jourReserved)
        /// </summary>
        public void checkResa(ResaInfos v_resa)
        {
            // Checks a reservation request for its reserved day without time of day; unlike
            // CheckBadge it opens no transaction and turns unexpected errors into Erreur_inconnue
            // instead of rethrowing.
            try
            {
                //petit check
                resaInfos = v_resa;
                _lastCheck = DateTime.Now;
                badge = null;
                codeRetour = codeAcces.Non_traiter;
                ErrorMsg = "";

                //set make_resa_service
                _service = Service.C_Reservation;
                // Reservation rules apply to the whole day, so hours are ignored in access,
                // suspension and tariff checks.
                _checkOnlyDay = true;

                //set du jourHeure pour les check sur heures
                _jourHeure = resaInfos.jourOfResa;

                //
                if (resaInfos.prestation != 0)
                {
                    // A given prestation is loaded so CheckIndividu does not search one; its meal
                    // fills resaInfos.repas when that is 0.
                    prestation = new Prestation();
                    prestation.id = resaInfos.prestation;
                    prestation.loadFromBase(getDataConnection());
                    //
                    if (resaInfos.repas == 0)
                    {
                        setRepasOfPrestation();
                        resaInfos.repas = FRepas;
                    }
                }
                //
                if (resaInfos.lecteur != 0)
                {
                    _reader = new ReaderBase(resaInfos.lecteur);
                    DataMIVENIXLoader.LoadReader(getDataConnection(), _reader);
                }
                //
                var rservationControl = new ReservationControl(getDataConnection());
                // The reservation deadline and reservation rules are checked before the
                // individual, so a late request is refused before the person is loaded.
                rservationControl.checkFinResaAtteind(resaInfos);
                //
                rservationControl.checkReservation(resaInfos);
                //
                CheckIndividu(resaInfos.individu.ToString(), false);
                //
                codeRetour = codeAcces.Passage_Autorise;
            }
            //
            catch (AccesException e)
            {//attention pas de throw
                codeRetour = e.Code;
                if (e.info != "") ErrorMsg = e.info;
            }
            catch (Exception e)
            {
                // Any other error is reported through the code instead of propagating.
                codeRetour = codeAcces.Erreur_inconnue;
                ErrorMsg = e.Message;
            }
            // The result is copied back into the caller's reservation object.
            resaInfos.codeRetour = codeRetour;
        }

        #endregion


        #region badgeForcerRefus


        /// <summary>
        /// numéro de badge existe qui peut est utilisé pour ce client (individu.Badge et ident = individu.Badge)
        /// </summary>
        /// <param name="badgeNum">num</param>
        /// <returns>true si le client peut utiliser ce code badge</returns>
        public bool badgeClientExists(int badgeNum)
        {
            // Counts individuals whose BADGE equals the number; true when at least one exists.
            return getDataConnection().SelectInt("select count(*) as N from INDIVIDU where BADGE=" + badgeNum) > 0;
        }
        /// <summary>
        /// forcer le refus, permet de deverouiller l'état du lecteur. attention pour les badge probleme
        /// </summary>
        /// <param name="individuID"></param>
        /// <param name="vLecteurID"></param>
        public void forcerRefus(int individuID, int vLecteurID)
        {
            // Overrides the most recent refused client passage on a reader, in one transaction.
            try
            {
                // Marks the request time; CheckBadgeForcerRefus() passes ID 0, so the comparison
                // with _lastCheck is skipped on this path.
                _lastForcerRefus = DateTime.Now;
                getDataConnection().StartTransaction();

                //Petit check
                codeRetour = codeAcces.Non_traiter;
                ErrorMsg = "";

                _reader = new ReaderBase(vLecteurID);
                DataMIVENIXLoader.LoadReader(getDataConnection(), _reader);
                _service = _reader.service;

                // A prestation open at this hour is required before the override; none gives
                // Refus_Autorisation, Mauvais_Jour or Mauvais_Lecteur.
                GetPrestation();
                forceAccessAllowed = true;
                CheckBadgeForcerRefus();
                //
                codeRetour = codeAcces.Passage_Autorise;

            }
            catch (AccesException e)
            {//attention pas de throw
                codeRetour = e.Code;
                if (e.info != "") ErrorMsg = e.info;
            }
            catch (Exception)
            {
                getDataConnection().Rollback_NoException();
                throw;
            }
            getDataConnection().Commit_NoException();
        }
        #endregion

        #region create passage à partir ProcessDebit
        public bool CreatePassage()
        {
            // Records the result of the preceding check as a PASSAGE row and returns false when
            // nothing is recorded; database errors roll back and surface as AccesException with
            // ErreurCreatePassage.
            try
            {
                int badgeID = 0, TypeBadge = 0, FctBadge = 0, individuID = 0;
                long porteMonnaie = 0;
                decimal montant = 0;
                long passage = 0;

                // These codes are never recorded.
                if (
                    codeRetour == codeAcces.Touche_Interdite ||
                    codeRetour == codeAcces.Mauvaise_Heure ||
                    codeRetour == codeAcces.Erreur_inconnue ||
                    codeRetour == codeAcces.Badge_NotInit ||
                    codeRetour == codeAcces.Badge_Inconnu)
                    return false;
                // Readers flagged noRecordPassage, and access prestations that do not archive
                // passages, record nothing.
                if (_reader != null && reader.noRecordPassage) return false;
                int prestaID = 0;
                bool coucouACesSalopards = false;
                if (prestation != null)
                {
                    if (_service == Service.C_Acces && !prestation.archiverPassage) return false;
                    prestaID = prestation.id;
                    coucouACesSalopards = prestation.RemisePossible;
                }

                // The early returns above happen before any transaction is opened; from here a
                // ReturnException commits and returns false.
                getDataConnection().StartTransaction();

                if (badge != null)
                {
                    TypeBadge = (int)badge.Type;
                    FctBadge = (int)badge.Fonction;
                    badgeID = badge.num;
                    // A disposable badge is marked used only when allowed, a technical badge is
                    // recorded only as an allowed ticket badge, and a client badge needs a loaded
                    // individual.
                    switch (badge.Type)
                    {
                        case BadgeType.BadgeJetable:
                            if (codeRetour == codeAcces.Passage_Autorise)
                                UpdateTableBadgeJetableGestion();
                            else
                                throw new QUAMERA.ReturnException();
                            break;
                        case BadgeType.BadgeTechnique:
                            if (badge.Fonction != BadgeFonction.FB_TicketPM || codeRetour != codeAcces.Passage_Autorise) throw new QUAMERA.ReturnException();
                            break;
                        case BadgeType.BadgeClient:
                            if (individu == null) throw new QUAMERA.ReturnException();
                            break;
                    }

                }
                
                if (individu == null)
                    individuID = 0;
                else
                    individuID = individu.ID;
                // The individual's own badge number, when set, replaces the badge read, so the row
                // carries the person's badge.
                if (individu != null && individu.Badge != null && individu.Badge != "")
                    badgeID = int.Parse(individu.Badge);
                // A row needs at least a badge or an individual, except for ticket badges.
                if (badgeID == 0 & individuID == 0 & !(FctBadge == (int)BadgeFonction.FB_TicketPM))
                    throw new ReturnException();

                //finance
                porteMonnaie = _PorteMonnaieID;
                // Refused and not forced, or a reservation already paid, gives 0; photocopy takes
                // the consumption amount; otherwise the ticket amount set by CheckFinance.
                if (((codeRetour != codeAcces.Passage_Autorise) & !forcer) || repasAlreadyPayed())
                    montant = 0;
                else if (service == Service.C_Photocopie)
                    montant = new decimal(_photocopiePassage.getMontantConso());
                else
                    montant = _montantRepas;

                

                string comment = "";
                // Message column: photocopy shows the count, forced passages are marked, and
                // refusals carry the code name.
                if (service == Service.C_Photocopie && codeRetour == codeAcces.Passage_Autorise)
                {
                    comment = "Nombre = " + nombre;
                    if (forcer)
                        comment += " - Passage forcé";
                }
                else if (forcer)
                    comment += "Passage forcé";
                else if (codeRetour != codeAcces.Passage_Autorise)
                    comment = codeRetour.ToString();
                // A text longer than 30 characters keeps its first 29 characters; a 35-character
                // message becomes 29 characters.
                if (comment.Length > 30) comment = comment.Substring(0, 29);


                // An allowed or forced passage consumes the reservation found by
                // CheckReservationDone, and takes its wallet when the finance check gave none.
                if (_resaDone.IDpassage != 0)
                {
                    if (codeRetour == codeAcces.Passage_Autorise || forcer)
                    {
                        passage = _resaDone.IDpassage;
                        if (_resaDone.porteMonnaie != 0 && porteMonnaie == 0)
                        {
                            porteMonnaie = _resaDone.porteMonnaie;
                        }
                    }
                }

                // Recorded day and hour default to the checked moment.
                DateTime FJourHeure = _jourHeure;
                DateTime dateResaPassage = QUAMERADateTime.dateZero();
                if (_service == Service.C_Reservation)
                {
                    // With the new reservation calculation, JOUR and HEURE hold the reserved day
                    // and date_de_reservation holds when the request was made; otherwise JOUR
                    // holds the request time.
                    if (QuotientFamilial.newCalculResa)
                    {
                        dateResaPassage = DateTime.Now;
                        if (resaInfos != null)
                        {
                            if (!QUAMERADateTime.isZero(resaInfos.jourReserved))
                                FJourHeure = resaInfos.jourReserved;
                            if (!QUAMERADateTime.isZero(resaInfos.jourOfResa))
                                dateResaPassage = resaInfos.jourOfResa;
                        }
                    }
                    else if (resaInfos != null)
                    {
                        FJourHeure = resaInfos.jourOfResa;
                    }
                }


                int QFIndiv = 0; 
                decimal aidebase = 0;

                // Quotient values are used only when aid by quotient is enabled and the wallets
                // were loaded with a positive quotient.
                if (QuotientFamilial.useQuotientFamilialAideOGIL && PM != null && PM.quotientFamilial.QFIndiv > 0)
                {
                    // A ticket tariff stores the ticket quotient, a forfait or missing tariff the
                    // general one, and a tariff not using the quotient stores none.
                    if (tarif != null && !tarif.Forfait)
                        QFIndiv = PM.quotientFamilial.QFIndivTicket;
                    else
                        QFIndiv = PM.quotientFamilial.QFIndiv;
                    if (tarif != null && !tarif.useQuotientfamilial)
                        QFIndiv = 0;
                    if (QuotientFamilial.newCalculResa && _service == Service.C_Reservation && tarif != null && !tarif.Forfait)
                        aidebase = PM.quotientFamilial.getAideTicket();
                    // Inside this branch, when the meal was paid at reservation and aid is
                    // recorded per passage, the reservation's amount and aid move to this passage
                    // and the reservation row is zeroed. Example: reservation montant 3.00 and
                    // aide 1.00 give this row montant 4.00 and AIDE 1.00, and the reservation row
                    // 0 and 0.
                    if (_resaDone.IDpassage > 0 && _resaDone.montant > 0 && QuotientFamilial.aideOnPassageActive() && repasAlreadyPayed())
                    {
                        montant = _resaDone.montant + _resaDone.aide;
                        aidebase = _resaDone.aide;
                        getDataConnection().Exec("update passage set montant = 0 , aide = 0 where id = " + _resaDone.IDpassage);
                    }
                    else if (QuotientFamilial.aideOnPassageActive() && montant > 0 && PM.quotientFamilial != null)
                    {
                        // Otherwise a charged passage receives the ticket aid from the quotient.
                        aidebase = PM.quotientFamilial.getAideTicket();
                    }
                }
                int regimeID = 0;
                if (individu != null)
                    regimeID = individu.regime;
                // The ID is taken before the insert so it can be stored and linked from the
                // refused and reservation rows.
                IdPassage = getDataConnection().getID("PASSAGE");

                // Optional columns are listed only under the same conditions that append their
                // values below, in the same order: quotient, then DATE_REPAS_RESA, ID_WEB_RESA,
                // AIDE, boissonAdd and date_de_reservation; PASSAGE receives PassageForceRefus and
                // RESERVATION the reservation ID.
                string sql = "insert into PASSAGE (ID, INDIVIDU, PORTE_MONNAIE, JOUR,HEURE, BADGE, REGIME, SERVICE, PRESTATION, REMISE_POSSIBLE, IDREPAS,MONTANT, NOMBRE,REFUS, FORCED, LECTEUR, TYPEBADGE, FCT_BADGE, TYPE_PASSAGE, MESSAGES " +
                      (QFIndiv > 0 ? ", QUOTIENT_FAMILIAL " : "") +
                      ",PASSAGE, RESERVATION " +
                      (service == Service.C_Reservation ? ",DATE_REPAS_RESA " : "") +
                      ((resaInfos != null && resaInfos.id_web != 0) ? ",ID_WEB_RESA " : "") +
                      ((aidebase > 0) ?  ",AIDE " : "") +
                      (boissonAdd ? ",boissonAdd " : "") +
                      (!QUAMERA.QUAMERADateTime.isZero(dateResaPassage) ? ",date_de_reservation ": "") +
                      " ) values ( "
                      + IdPassage + "," + QUAMERAFirebird.NullIfZero(individuID) + "," + QUAMERAFirebird.NullIfZero(porteMonnaie) + ","
                      + QUAMERAFirebird.ToSQLJour(FJourHeure) + "," + QUAMERAFirebird.ToSQLHeure(FJourHeure) + "," + QUAMERAFirebird.NullIfZero(badgeID) + "," +
                      QUAMERAFirebird.NullIfZero(regimeID) + "," + ((int)_service) + "," + QUAMERAFirebird.NullIfZero(prestaID) + "," +
                      QUAMERAConvert.boolToInt(coucouACesSalopards) + "," + QUAMERAFirebird.NullIfZero(FRepas) + "," + QUAMERAFirebird.ToSqlDecimal(montant) + "," +
                      QUAMERAFirebird.NullIfZero(nombre) + "," + ((int)codeRetour) + "," + QUAMERAConvert.boolToInt(forcer) + "," + QUAMERAFirebird.NullIfZero(lecteurID)
                      + "," + TypeBadge + "," + QUAMERAFirebird.NullIfZero(FctBadge) + "," + QUAMERAConvert.boolToInt(_isManualPassage) + ","
                      + QUAMERAFirebird.ToSQLString(comment) + (QFIndiv > 0 ? "," + QFIndiv : "") + "," + QUAMERAFirebird.NullIfZero(PassageForceRefus) + "," +  QUAMERAFirebird.NullIfZero(passage);
                // Exposed so the caller and the reservation object know the amount charged.
                montantPassage = montant;
                // For reservations the reserved day fills DATE_REPAS_RESA, or null without a
                // request object.
                if (_service == Service.C_Reservation)
                {
                    if (resaInfos != null)
                    {
                        resaInfos.montant = montant;
                        sql += "," + QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved);
                        if (resaInfos.id_web != 0)
                            sql += "," + resaInfos.id_web;
                    }
                    else
                        sql += ",null";
                }
                if (aidebase > 0)
                {
                    sql += "," + QUAMERAFirebird.ToSqlDecimal(aidebase); 
                }
                if (boissonAdd) {
                    sql +=", 1";
                }
                if (! QUAMERADateTime.isZero(dateResaPassage))
                {
                    sql += ","  + QUAMERAFirebird.ToSQLJourHeure(dateResaPassage);
                }

                sql += ")";
                getDataConnection().Exec(sql);
                // Links the web request to the recorded passage; createPassageResaWeb writes this
                // value.
                if (resaInfos != null)
                    resaInfos.id_mivenix = IdPassage;
                // The overridden refused passage now points to this one, so the forced-refusal
                // search, which needs PASSAGE null, will not pick it again; an error in this
                // update is ignored.
                if (PassageForceRefus != 0)
                {
                    // mettre a jour le passage suite a forceRefus
                    try
                    {
                        getDataConnection().Exec("Update PASSAGE set passage = " + this.IdPassage + " where ID = " + PassageForceRefus);
                    }
                    catch { }
                }

                // The photocopy detail row is written inside the same transaction.
                if (service == Service.C_Photocopie)
                    createPassagePhotocopie(IdPassage);
                getDataConnection().Commit_NoException();
            }
            catch (ReturnException)
            {
                // Early exits are not errors: the transaction is committed and nothing was
                // inserted.
                getDataConnection().Commit_NoException();
                return false;
            }
            catch (Exception e)
            {
                // Any database error undoes the insert and surfaces as ErreurCreatePassage with
                // the original message.
                getDataConnection().Rollback_NoException();
                throw new AccesException(codeAcces.ErreurCreatePassage, e.Message);
            }
            return true;
        }

        public void createPassageResaWeb()
        {
            // Writes the outcome of a web reservation to RESA_WEB; enregistrer is true when
            // allowed or forced, and id_mivenix is filled by CreatePassage, so calling this after
            // it links the row to the new passage.
            resaInfos.enregistrer = codeRetour == codeAcces.Passage_Autorise || forcer;
            string sql =
                "insert into RESA_WEB (ID, ID_MIVENIX , INDIVIDU, ENREGISTRER, codeAccesMIVENIX, jourReserver, jourHeureOfResa, jourHeureEnregistrer) " +
                " values (" + resaInfos.id_web + "," +
                QUAMERAFirebird.NullIfZero(resaInfos.id_mivenix) + "," +
                QUAMERAFirebird.NullIfZero(resaInfos.individu) + "," +
                (resaInfos.enregistrer ? "1":"0") + "," +
                ((int)codeRetour) + "," +
                QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved) + "," +
                QUAMERAFirebird.ToSQLJourHeure(resaInfos.jourOfResa) + "," +
                QUAMERAFirebird.ToSQLJourHeure(_jourHeure) + ")";
            getDataConnection().Exec(sql);
        }


        /// <summary>
        /// permet de savoir si le passage ou le code peut return code d'accès et resaInfos.jourOfResa etc... si le passage peut etre effectué
        /// </summary>
        /// <returns></returns>
        public bool doSavePassage()
        {
            // Photocopy passages with no positive count are not saved when allowed, nor when
            // refused without forceAccessAllowed; consultation readers never save.
            bool saveOK = true;
            if (service == Service.C_Photocopie)
            {
                if (nombre <= 0)
                {
                    if (codeRetour == codeAcces.Passage_Autorise)
                        saveOK = false;
                    else if (!forceAccessAllowed)
                        saveOK = false;
                }
            }
            if (this.reader != null && this.reader.consultation) saveOK = false;
            return saveOK;
        }

        /// <summary>
        /// créé un passage photocopie. Aucune fonction pour modifier le nombre de passage, ne fit pas faire.
        /// </summary>
        /// <param name="IdPassage"></param>
        public void createPassagePhotocopie(long IdPassage)
        {

            // Writes the photocopy detail only for an allowed passage with a computed consumption,
            // a loaded individual and a prestation; otherwise nothing happens.
            if (_photocopiePassage != null && individu != null &&
                codeRetour == codeAcces.Passage_Autorise &&
                individu.ID != 0 && prestation != null && prestation.id != 0)
            {
                //création d'un passage photocopie
                long photocopieID = getDataConnection().getID("PASSAGE_PHOTOCOPIE");
                string sql = "insert into PASSAGE_PHOTOCOPIE values ("
                    + photocopieID + "," + IdPassage + "," + _photocopiePassage.photocopieurIndivID + "," +
                    _photocopiePassage.GetGratuitConso() + "," +
                    _photocopiePassage.GetPayantConso() + "," + QUAMERAFirebird.ToSqlFloat(_photocopiePassage.getMontantConso()) + ")";
                QUAMERAConsole.WriteLine(" sql createPassagePhotocopie =" + sql, QUAMERAConsole.LogLevel.information);
                getDataConnection().Exec(sql);
            }
        }
        #endregion

        #region individu infos
        /// <summary>
        /// les infos d'accès à l'individu pour désigner ses soldes de services pour chaque service 
        /// il n'a pas connecté sur son compte pour des questions de performance.
        /// individu.codeRetour contient le code d'accès
        /// </summary>
        /// <param name="userID">ident à prendre en compte</param>
        /// <param name="readerID">pour les problèmes de lecture</param>
        public IndivInfoSolde getSoldesIndividuID(string userID, int readerID)
        {
            // Looks up the individual by ID.
            return getSoldesIndividu(userID, false, false, readerID);
        }
        public IndivInfoSolde getSoldesIndividuBadge(string badge, bool isFullBadgeNum, int readerID)
        {
            // Looks up the individual through a badge.
            return getSoldesIndividu(badge, true, isFullBadgeNum, readerID);
        }
        //
        public IndivInfoSolde getSoldesIndividu(string ident, bool isBadge, bool isFullBadgeNum, int readerID)
        {
            // Builds the display balances of an individual without counting a meal; errors are
            // returned in infos.codeRetour instead of being thrown.
            IndivInfoSolde infos = new IndivInfoSolde();
            infos.codeRetour = codeAcces.Non_traiter;
            try
            {
                //petit check

                ReaderBase lecteur = new ReaderBase(readerID);
                DataMIVENIXLoader.LoadReader(getDataConnection(), lecteur);
                //test si badge
                badge = null;
                // Only client badges are accepted; a badge linked to an individual switches the
                // lookup to that ID.
                if (isBadge)
                {
                    badge = BadgeControl.getBadge(ident, isFullBadgeNum, getDataConnection());
                    if (badge != null)
                    {
                        if (badge.Type != BadgeType.BadgeClient)
                            throw new AccesException(codeAcces.Badge_Inconnu);
                        ident = badge.num.ToString();
                        if (badge.individuTableBadge > 0)
                        {
                            ident = badge.individuTableBadge.ToString();
                            isBadge = false;
                        }
                    }
                }
                //
                individu = new IndivInfo();
                individu.LoadIndivInfos(getDataConnection(), ident, isBadge, true);
                if (getDataConnectionPhoto() != null && lecteur.display_photo)
                    individu.photoDate = DataMIVENIXLoader.havePhoto(getDataConnectionPhoto(), individu.ID);

                // Identity is copied before the balance work so it is still returned if that work
                // fails.
                infos.clone(individu);

                // getSoldeRestoInfos runs the finance check in consultation mode, which fills PM
                // without refusing or counting a meal.
                getSoldeRestoInfos();
                // The individual counts as forfait when isTicket finds no ticket tariff for the
                // regime.
                individu.isForfait = !isTicket(individu.ID);

                // Index 0 holds the ticket wallet (sous_service 2) with meal credit, index 1 the
                // forfait wallet (sous_service 1).
                infos.soldeServices = new SoldeService[2];
                SoldeService SoldeT = new SoldeService();
                SoldeT.solde = PM.PMTicket.getSolde();
                SoldeT.sous_service = 2;
                SoldeT.service = Service.C_Restauration;
                SoldeT.creditPassage = PM.PMTicket.GetCreditRepas();
                SoldeT.prepaiement = PM.PMTicket.Prepaiement;
                infos.soldeServices[0] = SoldeT;

                //
                SoldeService SoldeF = new SoldeService();
                SoldeF.solde = PM.PMForfait.getSolde();
                SoldeF.sous_service = 1;
                SoldeF.service = Service.C_Restauration;
                SoldeF.prepaiement = PM.PMForfait.Prepaiement;
                infos.soldeServices[1] = SoldeF;
                //
                infos.codeRetour = codeAcces.Passage_Autorise;
            }
            catch (AccesException e)
            {
                // On refusal the identity loaded so far is still returned with the code.
                if (individu != null) infos.clone(individu);
                infos.codeRetour = e.Code;
                if (e.info != "") ErrorMsg = e.info;
            }
            catch (Exception e)
            {
                infos.codeRetour = codeAcces.Erreur_inconnue;
                ErrorMsg = e.Message;
            }
            return infos;
        }

        /// <summary>
        /// retourne les infos de l'individu
        /// </summary>
        /// <param name="ident">ident à prendre en compte</param>
        /// <param name="readerID">pour les problèmes de lecture</param>
        public IndivInfoBase getIndivInfos(string ident, bool isBadge, bool isFullBadgeNum, int readerID)
        {
            // Returns the identity of an individual found by ID or badge; unlike getSoldesIndividu
            // it throws, wrapping other errors as Erreur_inconnue.
            IndivInfoBase infos = new IndivInfoBase();
            try
            {
                ReaderBase lecteur = new ReaderBase(readerID);
                DataMIVENIXLoader.LoadReader(getDataConnection(), lecteur);
                //
                badge = null;
                if (isBadge)
                {
                    badge = BadgeControl.getBadge(ident, isFullBadgeNum, getDataConnection());
                    if (badge != null)
                    {
                        if (badge.Type != BadgeType.BadgeClient)
                            throw new AccesException(codeAcces.Badge_Inconnu);
                        ident = badge.num.ToString();
                        if (badge.individuTableBadge > 0)
                        {
                            ident = badge.individuTableBadge.ToString();
                            isBadge = false;
                        }
                    }
                }
                //
                individu = new IndivInfo();
                individu.LoadIndivInfos(getDataConnection(), ident, isBadge, false);
                if (getDataConnectionPhoto() != null && lecteur.display_photo)
                    individu.photoDate = DataMIVENIXLoader.havePhoto(getDataConnectionPhoto(), individu.ID);

                infos.clone(individu);

            }
            catch (AccesException)
            {
                // Access refusals pass through unchanged.
                throw;
            }
            catch (Exception e)
            {
                throw new AccesException(codeAcces.Erreur_inconnue, e.Message);
            }
            return infos;
        }

        /// <summary>
        /// check sur donner créances individu 
        /// </summary>
        /// <param name="individuID"></param>
        /// <returns></returns>
        private bool isTicket(int individuID)
        {
            // Counts tariffs of the individual's regime for prestations with service 1 and
            // FORFAIT_TICKET 2; true when any exists.
            int ret = getDataConnection().SelectInt(
                "SELECT count(*) from TARIF t  "+
                "join INDIVIDU i on t.regime = i.regime  "+
                "join PRESTATION p on t.prestation = p.id  "+
                "where i.id=" + individuID + " and p.service=1 and t.FORFAIT_TICKET=2");
            return ret > 0;
        }

        #endregion

        #region réservation static fonction
        public static bool saveReservation(ResaInfos resaInfos, DataConnectionMIVENIX connection)
        {
            // Static shortcut that runs a reservation on a new instance bound to the connection.
            CheckAcces ca = new CheckAcces(connection);
            return ca.saveReservation(resaInfos);
        }

        /// <summary>
        /// création d'un passage pour résa web
        /// </summary>
        /// <param name="resaInfos"></param>
        /// <returns>true si le passage est enregistré (resaInfos.enregistrer), codeRetour dans resaInfos.codeRetour</returns>
        public bool saveReservation(ResaInfos resaInfos)
        {
            // Without a prestation, the candidates for the reserved day, meal and individual are
            // listed; the meal comes from the reader when not given.
            if (resaInfos.prestation == 0)
            {
                if (resaInfos.repas == 0 && resaInfos.lecteur != 0)
                {
                    resaInfos.repas = getDataConnection().SelectInt("select repas from lecteur where id=" + resaInfos.lecteur);
                }
                prestations = Prestation.getPrestationListOfRepas_WithTarifIndividu(getDataConnection(), resaInfos.jourReserved, resaInfos.repas, resaInfos.individu);

                // No candidate gives Pas_acces; a single candidate is checked directly.
                if (prestations.Count == 0)
                {
                    resaInfos.codeRetour = codeAcces.Pas_acces;
                }
                else if (prestations.Count == 1)
                {
                    resaInfos.prestation = prestations[0].id;
                    checkResa(resaInfos);
                }
                else {
                    // With several candidates each is checked; the allowed ones are kept and one
                    // failure code is kept for the answer.
                    List<Prestation> prestationsChecked = new List<Prestation>();
                    codeAcces erreurCode = codeAcces.Passage_Autorise;
                    foreach (var p in prestations)
                    {
                        try
                        {
                            resaInfos.prestation = p.id;
                            checkResa(resaInfos);
                            // Once Droits_Epuises is seen it is kept; otherwise the latest failure
                            // wins. Example: Mauvais_Jour, Droits_Epuises, Hors_Horaire give
                            // Droits_Epuises.
                            if (resaInfos.codeRetour == codeAcces.Passage_Autorise)
                                prestationsChecked.Add(p);
                            else if (erreurCode != codeAcces.Droits_Epuises)
                                erreurCode = resaInfos.codeRetour;
                        }
                        catch {
                            if (erreurCode != codeAcces.Droits_Epuises)
                                erreurCode = resaInfos.codeRetour;
                        }
                    }
                    resaInfos.codeRetour = erreurCode;
                    // More than one allowed candidate gives Tarif_Indisponible; exactly one is
                    // checked again, which leaves prestation, tariff and amounts set for it before
                    // CreatePassage.
                    if (prestationsChecked.Count > 1)
                    {
                        resaInfos.codeRetour = codeAcces.Tarif_Indisponible;
                    }
                    else if (prestationsChecked.Count == 1)
                    {
                        resaInfos.prestation = prestationsChecked[0].id;
                        checkResa(resaInfos);
                    }
                    else if (prestationsChecked.Count == 0)
                    {
                        resaInfos.codeRetour = erreurCode;
                    }
                }
            }
            else
                checkResa(resaInfos);
            // CreatePassage runs in every case; it returns false for codes it does not record, and
            // that becomes enregistrer.
            resaInfos.enregistrer = CreatePassage();
            return resaInfos.enregistrer;
        }
        #endregion

        #region check badge oubli        
        public static void checkBadgeOubli(string badge, string pass, int userID)
        {
            // Delegates the forgotten-badge password check to the controller.
            BadgeOubliControl.singleton.checkBadgeOubli(badge, pass, userID);
        }

        public void insertNewPassageBadgeOubli()
        {
            // Links the last recorded passage to the individual's forgotten badge, only for an
            // allowed or forced passage of a known individual.
            if (individu == null || individu.ID == 0) return;
            if (codeRetour != codeAcces.Passage_Autorise && !forcer) return;
            BadgeOubliControl.singleton.insertNewPassageBadgeOubli(individu.ID, this.IdPassage);
        }

        #endregion

        #region recherche prestations


        /// <summary>
        /// récupère les prestation du service avec les heures, ajoute les prestations à la collection si non vérifié en heure ajout quand meme des prestation du service
        /// </summary>
        private void GetPrestation()
        {
            // Picks one prestation open at _jourHeure for the service, used for technical and
            // disposable badges; it throws Refus_Autorisation, Mauvais_Jour or Mauvais_Lecteur
            // when none fits.
            string sql = " select p.id, p.REMISE_PRINCIPE, pl.lecteur as lecteur, a.*, p.designation as prestationDes, p.NB_PLACE"
              + " from acces a"
              + " left join heure_acces h on h.acces=a.id "
              + " join prestation p on a.prestation=p.id "
              + " left join PRESTATION_LECTEUR pl on pl.prestation = p.id "
              + " where a.regroupement = 1 "
              + " and ((cast(heure_debut as time) <= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_debut is null) ) "
              + " AND ((cast(heure_fin as time) >= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_fin is null))"
              + " and p.service=" + ((int)_service);
            DataTable dt = getDataConnection().Select(sql);

            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.Refus_Autorisation);
            //err jour autorisé
            bool empty;
            // Day columns are matched by the English DayOfWeek name; on a Monday the filter is
            // "Monday= 1".
            empty = (dt.Select(_jourHeure.DayOfWeek.ToString() + "= 1 ").Length == 0);
            if (empty) throw new AccesException(codeAcces.Mauvais_Jour);
            //err lecteur
            if (lecteurID != 0)
            {
                empty = (dt.Select(_jourHeure.DayOfWeek.ToString() + "= 1  and lecteur is null or lecteur = " + lecteurID).Length == 0);
                if (empty)
                    throw new AccesException(codeAcces.Mauvais_Lecteur);
            }
            prestation = new Prestation();
            DataRow dr = dt.Rows[0];
            // When several rows match and a reader is set, a row bound to that reader is
            // preferred; otherwise the first row is used.
            if (dt.Rows.Count > 1 & lecteurID != 0)
            {
                DataRow[] drs = dt.Select(" LECTEUR = " + lecteurID);
                if (drs.Length != 0)
                    dr = drs[0];
            }
            prestation.id = (int)dr[0];
            if (dr[1] != DBNull.Value)
                prestation.RemisePossible = (int)dr[1] == 1;
            prestation.designation = QUAMERADataRow.getString(dr, "prestationDes");
            prestation.service = _service;
            prestation.nPassageMaxJour = QUAMERADataRow.getInt(dr, "NB_PLACE");
        }

        /// <summary>
        /// test si check les prestations du service en capable de gérer des heuristiques de test par contre pas le lecteur
        /// en absence de lecteur ( web,forcer pass) prend lecteurID = 0
        /// </summary>
        private string GetPrestations_sql(bool withHours)
        {
            // With hours it returns prestation rows of the service; without hours it returns only
            // a count, used to tell an hour problem from a reader problem.
            string sql = " select " + QUAMERAFunctions.IfThen(!withHours, " count(*) ", 
                " p.id as id, p.REMISE_PRINCIPE, pl.lecteur as lecteur, a.*,"
              + " p.designation as prestationDes, p.ARCHIVAGE_PASSAGE, p.NB_PLACE ")
              + " from acces a"
              + " left join heure_acces h on h.acces=a.id "
              + " join prestation p on a.prestation=p.id "
              + " left join PRESTATION_LECTEUR pl on pl.prestation = p.id "
              + " where a.regroupement = 1 "
              + " and p.service=" + ((int)_service);
            // Prestations marked NO_CONTROL are left out when that parameter is on.
            if (CheckAccesGeneralParams.generalParams.usePrestationNoControl)
            {
                sql += " and (p.NO_CONTROL = 0 or p.NO_CONTROL is null) " ;
            }
            if (withHours)
               sql += " and ((cast(heure_debut as time) <= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_debut is null) ) "
                  + " and ((cast(heure_fin as time) >= " + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + ") or (heure_fin is null)) ";
            return sql;
        }


        /// <summary>
        /// récupère toutes les prestations correspondant , test les errorCode sur les prestation slan array prestations
        /// ajoute les prestations non vides.
        /// </summary>
        private void GetPrestations()
        {
            // Fills prestations with every distinct prestation open at this day, hour and reader;
            // CheckDroitAccesOfPrestationsList later reduces them to one.
            prestations.Clear();
            DataRow[] drs;

          
            DataTable dt = getDataConnection().Select(GetPrestations_sql(true));
            string jour = _jourHeure.DayOfWeek.ToString() + "= 1 ";

            // No row at this hour gives Refus_Autorisation, and no row for today gives
            // Mauvais_Jour.
            if (dt.Rows.Count == 0) throw new AccesException(codeAcces.Refus_Autorisation);
            //err jour autorisé
            if ((drs = dt.Select(jour)).Length == 0)
                throw new AccesException(codeAcces.Mauvais_Jour);
            //err lecteur
            string lecteurFiltre = " (lecteur is null or lecteur = " + lecteurID + ") ";
            if (lecteurID != 0)
            {
                if ((drs = dt.Select(jour + " and " + lecteurFiltre)).Length == 0)
                {
                    // When nothing fits the reader, rows of the service at any hour give
                    // Hors_Horaire; otherwise Mauvais_Lecteur.
                    if (getDataConnection().SelectInt(GetPrestations_sql(false)) > 0)
                        throw new AccesException(codeAcces.Hors_Horaire);
                    throw new AccesException(codeAcces.Mauvais_Lecteur);
                }
            }

            // Rows bound to this reader take priority over rows open to every reader.
            if (drs.Length > 1 & lecteurID != 0)
            {
                DataRow[] drLec = dt.Select(jour + " and LECTEUR = " + lecteurID);
                if (drLec.Length != 0)
                    drs = drLec;
            }

            // The joins can return one prestation several times, once per hour or reader row, so
            // duplicates by ID are skipped.
            foreach (DataRow dr in drs)
            {
                bool inside = false;
                foreach (Prestation pp in prestations)
                {
                    if (pp.id == (int)dr[0])
                        inside = true;
                }
                if (!inside)
                {
                    Prestation p = new Prestation();
                    p.id = QUAMERADataRow.getInt(dr, "ID");
                    p.RemisePossible = (QUAMERADataRow.getInt(dr, "REMISE_PRINCIPE") == 1);
                    p.designation = QUAMERADataRow.getString(dr, "prestationDes");
                    p.SetArchiverPassage(QUAMERADataRow.getInt(dr, "ARCHIVAGE_PASSAGE") == 1);
                    p.nPassageMaxJour = QUAMERADataRow.getInt(dr, "NB_PLACE");

                    p.service = _service;
                    prestations.Add(p);
                }
            }
        }

        #endregion

        #region repas restauration

        /// <summary>
        /// set le repas associé à l'heure de DDD
        /// </summary>
        private void SetRepas()
        {
            // Selects the meal whose hours contain _jourHeure; a query error leaves FRepas at 0.
            try
            {
                FRepas = getDataConnection().SelectInt("Select ID from repas where  cast(HEURE_DEBUT as time) <=" + QUAMERAFirebird.ToSQLHeureShort(_jourHeure) + " and cast(HEURE_FIN as time) >=" + QUAMERAFirebird.ToSQLHeureShort(_jourHeure));
            }
            catch
            {
                FRepas = 0;
            }
        }
        /// <summary>
        /// dans le cas d'un regroupement, la prestation courante doit être affecté via setPrestation() au préalable
        /// </summary>
        private void setRepasOfPrestation()
        {
            // Finds the meal whose hours overlap the prestation's access hours: access starting
            // inside the meal, or starting before it and ending after its start. Example: meal
            // 11:30 to 14:00 and access 11:00 to 13:00 match by the second rule.
            if (prestation != null && prestation.id > 0)
            {
                FRepas = getDataConnection().SelectInt(
                    " select r.ID as repas " +
                    " from REPAS r, HEURE_ACCES h, PRESTATION p " +
                    " left join ACCES a on a.valeur = p.id " +
                    " where a.regroupement = 1 " +
                    " and h.acces = a.id " +
                    " and (((h.heure_debut >= r.heure_debut) and (h.heure_debut < r.heure_fin)) "+
                    "    or    ((h.heure_debut <= r.heure_debut) and (h.heure_fin > r.heure_debut)) )" +
                    " and p.ID = " + prestation.id + " and service = 1");
            }
        }

        #endregion

        #region individu verification
        /// <summary>
        /// individu -> check complet d'un individu, utilise le ident comme ID ou comme Badge pour alimenter individu et badge
        /// </summary>
        /// <param name="ident"></param>
        /// <param name="isbadge"></param>
        /// <returns></returns>
        public void CheckIndividu(string ident, bool isbadge)
        {
            //chargement des infos de l'individu à partir de id
            individu = new IndivInfo();
            individu.LoadIndivInfos(getDataConnection(), ident, isbadge, true);
            // The photo date is only looked up for readers that show photos and when a photo
            // database is connected.
            if (getDataConnectionPhoto() != null && _reader != null && _reader.display_photo)
                individu.photoDate = DataMIVENIXLoader.havePhoto(getDataConnectionPhoto(), individu.ID);
            //vérification de la prsence de fonction dans p_coment
            if (badge != null && Badge.badgeTechniqueFromNomIndividu(individu.NomPrenom) != BadgeFonction.FB_PassageClient)
            {
                // An individual whose name marks a badge function turns the badge into a technical
                // one; treatBadgeTechnique handles it and all individual checks are skipped.
                badge.Type = BadgeType.BadgeTechnique;
                badge.Fonction = Badge.badgeTechniqueFromNomIndividu(individu.NomPrenom);
                treatBadgeTechnique();
                return;
            }

            // For reservations the reserved day and prestation are loaded first; a No_lecteur_resa
            // refusal switches to the reader's service_hors_resa when it has one, and any other
            // refusal propagates.
            if (_service == Service.C_Reservation)
            {
                try
                {
                    loadJourReserverAndPrestation();
                }
                catch (AccesException e)
                {
                    if(e.Code == codeAcces.No_lecteur_resa && reader.service_hors_resa != Service.C_NoService)
                    {
                        _service = reader.service_hors_resa;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            //
            if (prestation == null || prestation.id == 0)
            {
                // Outside reservations a missing prestation is searched among those open now.
                if(service != Service.C_Reservation)
                    GetPrestations();
            }
            // Set before the individual checks, so it stays true even when one of them refuses.
            forceAccessAllowed = true;
            //
            CheckIndividu();
        }


        /// <summary>
        /// controle d'accès pour individu via prestations.
        /// accès via les prestations soit le type d'accès soit l'individu , le regime, le lecteur et les heures
        /// controle sur passages en fonction éventuellement des heures, givre calendrier et messages
        /// </summary>
        private void CheckIndividu()
        {

            // Runs the checks in order, each throwing AccesException to refuse; the access rules
            // fix prestation before GetTarif, which reads it.
            if (!_NotCheckAcces)
            {
                CheckSuspension();
                checkCalendrier();
                CheckDroitAccesOfPrestationsList();
            }
            else if (prestation == null || prestation.id == 0)
            {
                // With access checks off, a prestation is still picked from the candidates,
                // allowing only one.
                if (prestations.Count == 0)
                    GetPrestations();
                if (prestations.Count > 0)
                    getPrestationAllowedForIndividu_InMultiPrestations();
            }

            // The daily passage limit of the prestation applies when the parameter enables it.
            if (_service ==  Service.C_Restauration || _service == Service.C_Reservation) {
                if (_generalParams.restoUseMaxPass && prestation != null)
                    prestation.checkNPassageMaxJour(getDataConnection(), _service, _jourHeure);
            }
            GetTarif();
            // Reservations go through the reservation controller and the weekly meal limit of the
            // tariff; other services through CheckNPassage.
            if (_service == Service.C_Reservation)
            {
                // A request object without individual receives the loaded one's ID.
                if (resaInfos.individu == 0 && individu != null)
                    resaInfos.individu = individu.ID;
                _reservationControl.checkReservation(resaInfos);
                if (tarif != null)
                    _reservationControl.checkNRepasSemaine(tarif.NJoursSemaine);
            }
            else
            {
                CheckNPassage();
            }
            // Runs before the finance step so repasAlreadyPayed sees the reservation found here.
            if (_service == Service.C_Restauration && ReservationControl.isActive())
                CheckReservationDone();

            //finance
            if (repasAlreadyPayed())
            {
                // A meal already paid at reservation is not charged; balances are read in
                // consultation mode only.
                getSoldeRestoInfos();
            }
            else if (_service == Service.C_Reservation)
            {
                // Reservations are checked financially only when the tariff debits at reservation
                // or the parameter asks for it.
                if (tarif != null && (tarif.debitResa || _generalParams.resaCheckFinance))
                {
                    CheckFinance();
                }
                else
                {
                    getSoldeRestoInfos();
                }
            }
            else if (_service != Service.C_Acces)
            {
                // Access services have no finance check.
                CheckFinance();
            }
            setBoissonAdd();
        }

        private void setBoissonAdd()
        {
            // A drink ticket is flagged only when the parameter, the tariff and the reader all
            // allow it on a restaurant passage.
            if (_generalParams.boissonAdd && this.service == Service.C_Restauration &&
                tarif != null && tarif.boissonAdd && this._reader != null && _reader.boissonAdd)
            {
                QUAMERAConsole.WriteLine("Imprimer un ticket boisson", QUAMERAConsole.LogLevel.information);
                //on envois les ticket boisson qu'une fois avec le premier
                //lors d un second passage tarif sans "tarif.boissonAdd" et lecteur sans "_reader.boissonAdd", ou le lecteur du client est autorisé a servir des ticket boisson
                //cela evite des conditions
                boissonAdd = true;
            }
        
        }

        void checkConges(DateTime jour)
        {
            // Refuses with Pas_acces and "Jour de congé" when a holiday row covers the day; a
            // query error counts as no holiday.
            string sql = "select count(*) as N from conge where " + QUAMERAFirebird.ToSQLJour(jour) + " between debut and fin";
            bool ret = false;
            try
            {
                ret = (getDataConnection().SelectInt(sql) > 0);
            }
            catch { }
            if (ret)
                throw new AccesException(codeAcces.Pas_acces, "Jour de congé");
        }

        /// <summary>
        /// reservation et checkOnlyDay
        /// charge jourReserver, prestation, les prestations
        /// change le _jourhour aussi pour forcé à être seulement sur le jour.
        /// </summary>
        private void loadJourReserverAndPrestation()
        {
            // Fills the reservation request defaults from the current check (request time, reader,
            // prestation, reserved day and meal), then moves the check to the reserved day without
            // hours.
            int prestationID = 0;
            if (resaInfos == null) resaInfos = new ResaInfos();
            ////
            if (QUAMERADateTime.isZero(resaInfos.jourOfResa))
                resaInfos.jourOfResa = _jourHeure;
            if (resaInfos.lecteur == 0)
                resaInfos.lecteur = lecteurID;

            if (prestation != null)
                resaInfos.prestation = prestation.id;

            // A missing reserved day is taken from the reservation controller.
            if (QUAMERADateTime.isZero(resaInfos.jourReserved))
            {
                _reservationControl.loadJourReserver_fromTableResaJours(resaInfos);
                resaInfos.jourReserved = _reservationControl.getNextJourNotCongeIfConge(resaInfos.jourReserved);
            }
            
            //
            if (resaInfos.prestation != 0)
                prestationID = resaInfos.prestation;
            // The prestation comes from the request, else from the reader's reservation
            // prestation.
            if (prestationID == 0 && reader != null && reader.prestationResa > 0)
                prestationID = reader.prestationResa;
            //
            if (FRepas == 0)
            {
                // The meal comes from the request, else the reader's reservation meal, else 2;
                // FRepas keeps any value already set.
                if (resaInfos.repas == 0)
                {
                    if (reader != null && reader.repasResa != 0)
                        resaInfos.repas = reader.repasResa;
                    else
                        resaInfos.repas = 2;
                }
                FRepas = resaInfos.repas;
            }
            // Without a prestation, candidates for the reserved day, meal and individual are
            // listed; none gives Pas_acces.
            if (prestationID == 0)
            {
                prestations = Prestation.getPrestationListOfRepas_WithTarifIndividu(getDataConnection(), resaInfos.jourReserved, FRepas, individuID);
                if (prestations.Count == 0)
                {
                    throw new AccesException(codeAcces.Pas_acces);
                }
            }
            else
            {
                // A prestation already loaded with the same ID is kept.
                if (prestation == null || prestation.id != prestationID)
                {
                    prestation = new Prestation();
                    prestation.id = prestationID;
                    prestation.loadFromBase(getDataConnection());
                }
            }
            //
            _checkOnlyDay = true;
            // Later checks now use the reserved day instead of the request moment.
            _jourHeure = resaInfos.jourReserved;
        }

        /// <summary>
        /// les suspension sont prise en compte
        /// </summary>
        private void CheckSuspension()
        {
            //test suspension. les suspensions sont enregistrer en service = 1;
            Service svc = 0;
            // Reservation suspensions are stored under the restaurant service, so that service is
            // used in the query.
            if (_service == Service.C_Reservation) svc = Service.C_Restauration;
            else svc = _service;

            // Counts suspensions for the individual's division, regime or ID, for this service or
            // 6, active on the day with null ends open and, unless day-only, at this hour; an end
            // hour earlier than the start hour does not limit. Suspensions deactivated for this
            // individual are excluded.
            int Ret = getDataConnection().SelectInt(
                "select count(ID) from SUSPENSION " +
      	        " where (" +
      		        " (regroupement= 2 and valeur=" + individu.division + " ) or" +
      		        " (regroupement= 3 and valeur=" + individu.regime + " ) or" +
      		        " (regroupement= 5 and valeur=" + individu.ID + " ) " +
                " ) and service in (" + ((int)svc) + ",6) " +
                " and (cast(debut as date) <= " + QUAMERAFirebird.ToSQLJour(_jourHeure) + " or debut is null) " +
      	        " and (cast(fin as date)  >= " + QUAMERAFirebird.ToSQLJour(_jourHeure) + " or fin is null ) " +
                (_checkOnlyDay? "" : 
      	        " and (cast(heure_debut as time) <= " + QUAMERAFirebird.ToSQLHeureSeule(_jourHeure) + " or heure_debut is null) " +
      	        " and (cast(heure_fin as time) >= " + QUAMERAFirebird.ToSQLHeureSeule(_jourHeure) + " or heure_fin is null or heure_fin < heure_debut) ") +
      	        " and SUSPENSION.ID not in (select suspension from SUSPENSION_INACTIF where individu =" + individu.ID +")");
            if (Ret > 0)
            {
                throw new AccesException(codeAcces.Individu_Suspendu);
            }
        }


        /// <summary>
        /// voir si l'accès est possible pour la liste de prestation , si plusieurs prestation possible
        /// tri sur les individus
        /// </summary>
        private void CheckDroitAccesOfPrestationsList()
        {
            // A prestation already chosen is checked alone.
            if (prestation != null && prestation.id != 0) {
                CheckDroitAcces();
                return;
            }

            List<Prestation> list = new List<Prestation>();
            List<AccesException> erreurs = new List<AccesException>();
            // Each candidate is tried by setting prestation and running CheckDroitAcces; failures
            // are kept to report the first one if none passes.
            foreach (Prestation p in prestations)
            {
                prestation = p;
                try
                {
                    CheckDroitAcces();
                    list.Add(p);
                }
                catch (AccesException e)
                {
                    erreurs.Add(e);
                }
            }
            // With several allowed, for the restaurant with reservations active, the one already
            // reserved today wins.
            if (list.Count > 1)
            {
                //tri des prestations par reservation si resa possible
                if (ReservationControl.isActive() && _service == Service.C_Restauration)
                {
                    foreach (Prestation p in list)
                    {
                        if (CheckReservationDoneForPrestation(p.id))
                        {
                            prestation = p;
                            return;
                        }
                    }
                }

                //prendre les prestation correspondant aux tarif pour individu
                Tarif tForfait = null;
                Tarif tTicket = null;
                //construction d'une list modifiée des prestations et tarifs correspondants

                List<Prestation> listTarifIndividu = new List<Prestation>();
                // Candidates without a tariff for the individual are dropped; for restaurant and
                // reservation prestations the last forfait and last ticket tariff found are kept.
                foreach (Prestation p in list)
                {
                    try
                    {
                        Tarif t = new Tarif();
                        t.LoadFromBase_individu(getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, individu.ID, p.id);
                        if (p.service == Service.C_Reservation || p.service == Service.C_Restauration)
                        {
                            if (t.Forfait)
                            {
                                tForfait = t;
                            }
                            else
                            {
                                tTicket = t;
                            }
                        }
                        listTarifIndividu.Add(p);
                    }
                    catch
                    {//juste pas de tarif pour la prestation
                    }
                }
                list.Clear();
                foreach (Prestation p in listTarifIndividu)
                {
                    list.Add(p);
                }
                //
                if (list.Count == 0)
                    throw new AccesException(codeAcces.Tarif_Indisponible);
                //tri
                if (list.Count == 1)
                {
                    prestation = list[0];
                }
                else
                {
                    // For restaurant or reservation, several remaining candidates are split only
                    // when both a forfait and a ticket tariff exist.
                    if (_service == Service.C_Reservation || _service == Service.C_Restauration)
                    {
                        //pas deux tarif possibles.
                        if (tForfait == null || tTicket == null)
                            throw new AccesException(codeAcces.Tarif_Indisponible);
                        //
                        int prestaID = 0;
                        // The forfait is used when it has no passage today and this week's days
                        // stay under its weekly limit; otherwise the ticket. Example:
                        // NJoursSemaine 4 with 4 days already used gives the ticket prestation.
                        if (tForfait != null && NPassageJoursOfPrestationResto(tForfait.Prestation) == 0 &&
                            NPassagesSemaineOfPrestationResto(tForfait.Prestation) < tForfait.NJoursSemaine)
                        {
                            prestaID = tForfait.Prestation;
                        }
                        else if (tTicket != null)
                            prestaID = tTicket.Prestation;

                        foreach (Prestation p in list)
                        {
                            if (p.id == prestaID)
                            {
                                prestation = p;
                                return;
                            }
                        }
                    }
                    // Any other case with several candidates is refused as Tarif_Indisponible.
                    throw new AccesException(codeAcces.Tarif_Indisponible);
                }
            }
            else if (list.Count == 0)
            {
                // No allowed candidate rethrows the first collected refusal, or Refus_Autorisation
                // when there were none.
                if (erreurs.Count > 0)
                    throw erreurs[0];
                throw new AccesException(codeAcces.Refus_Autorisation);
            }
            else
            {
                prestation = list[0];
            }
        }

        private void getPrestationAllowedForIndividu_InMultiPrestations()
        {
            // Used when access checks are off; a single candidate is taken, otherwise exactly one
            // must pass CheckDroitAcces or Tarif_Indisponible is thrown.
            if (prestations.Count == 1) {
                prestation = prestations[0];
                return;
            }
            List<Prestation> list = new List<Prestation>();
            List<AccesException> erreurs = new List<AccesException>();
            foreach (Prestation p in prestations)
            {
                prestation = p;
                try
                {
                    CheckDroitAcces();
                    list.Add(p);
                }
                catch (AccesException e)
                {
                    erreurs.Add(e);
                }
            }
            if (list.Count != 1)
                throw new AccesException(codeAcces.Tarif_Indisponible);
            prestation = list[0];
        }
        /// <summary>
        /// criteres accès
        /// renvoi une exception si accès refusé sur la prestation (en fonction des critères)
        /// </summary>
        private void CheckDroitAcces()
        {
            // Evaluates the access rows of prestation in layers: individual allowed, individual
            // forbidden, group, regime, division, then forbidden group. It returns to allow and
            // throws AccesException to refuse.
            codeAcces ErrorCode = codeAcces.Non_traiter;
            string horaire = "";
            string sqlSelect =
             "select a.id, al.lecteur, cast(debut as time) as debut, cast(fin as time) as fin ";
            string sqlWHERE =
              " from acces a" +
              " left join acces_lecteurs al on al.acces=a.id " +
              " where  a.prestation=" + prestation.id;
            // The day filter uses the French day column name from _jourHeure.
            string sqlCommonJour =
              sqlWHERE +
              " and " + QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "=1 ";
            string sqlCommonJourHeure = sqlCommonJour;
            // With day-only checks the hour filter is left out.
            if (!_checkOnlyDay)
            {
                // The fixed literal in the query is accepted like a null start or end.
                sqlCommonJourHeure += " and ((debut  <= " + QUAMERAFirebird.ToSQLHeure(_jourHeure) + ") or (debut is null) or (debut = '12-30-1899 00:00')) " +
                  " and ((fin  >= " + QUAMERAFirebird.ToSQLHeure(_jourHeure) + ") or (fin is null) or (fin = '12-30-1899 00:00')) ";
            }
            try
            {

                bool AccesExclusif_WithHerited = false;
                try
                {
                    // Read once per call; an error leaves it false.
                    AccesExclusif_WithHerited = getDataConnection().SelectInt("select AccesExclusif_WithHerited from PARAMETRES_GENERAUX") == 1;
                }
                catch { }


                // sur individu seul autorisé
                DataTable tb = getDataConnection().Select(sqlSelect + sqlCommonJour + " and type_acces=2 " +
                  " and (regroupement=5 and valeur=" + individu.ID + ")");
                // Rows with type_acces 2, regroupement 5 and the individual's ID allow passage at
                // once when hours and reader fit; otherwise their code stays in ErrorCode and is
                // reported instead of later failures.
                if (tb.Rows.Count > 0)
                {
                    if (_checkOnlyDay)
                        ErrorCode = filtrer_Lecteur(tb.Rows, lecteurID);
                    else
                        ErrorCode = filtrerHeures_Lecteur(tb, _jourHeure, lecteurID);
                    if (ErrorCode == codeAcces.Passage_Autorise)
                        return;
                }

                // sur individu interdit
                if (getDataConnection().SelectInt("select count(*) " + sqlWHERE + " and type_acces=3 " +
                  " and (regroupement=5 and valeur=" + individu.ID + ")") > 0)
                {
                    // If rows with type_acces 3 for the individual exist, today's rows are
                    // filtered: a failing filter throws its code, no row today throws
                    // Mauvais_Jour, and a passing one returns unless AccesExclusif_WithHerited is
                    // 1, which continues with the checks below.
                    tb = getDataConnection().Select(sqlSelect + sqlCommonJour + " and type_acces=3 " +
                      " and (regroupement=5 and valeur=" + individu.ID + ")");
                    if (tb.Rows.Count > 0)
                    {
                        if (_checkOnlyDay)
                            ErrorCode = filtrer_Lecteur(tb.Rows, lecteurID);
                        else
                            ErrorCode = filtrerHeures_Lecteur(tb, _jourHeure, lecteurID);
                        if (ErrorCode == codeAcces.Passage_Autorise)
                        {
                            if (!AccesExclusif_WithHerited)
                                return;
                            ErrorCode = codeAcces.Non_traiter;
                        }
                        else
                            throw new AccesException(ErrorCode);
                    }
                    else
                        throw new AccesException(codeAcces.Mauvais_Jour);
                }



                // With group access on, an allowing row for the individual's group skips the
                // regime and division checks.
                bool groupeAccesDone = false;
                if (CheckAccesGeneralParams.generalParams.accesOnGroupe)
                    groupeAccesDone = checkAccesAllowedOngroupe(horaire, sqlSelect, sqlCommonJourHeure);

                if (!groupeAccesDone)
                {
                    //interdit si pas de regime autoriser
                    horaire = " and (regroupement=3 and valeur=" + individu.regime + ")";
                    // A regime row at this day and hour must fit the reader; without one, the code
                    // is Pas_acces when the regime has no row at all, Mauvais_Jour when none is
                    // for today, and Hors_Horaire when today's rows are for another hour.
                    tb = getDataConnection().Select(sqlSelect + sqlCommonJourHeure + horaire);
                    if (tb.Rows.Count > 0)
                    {
                        if (!filtreLecteurOK(tb))
                        {
                            throw new AccesException(codeAcces.Mauvais_Lecteur);
                        }
                    }
                    else
                    {
                        if (getDataConnection().SelectInt("select count(*) " + sqlCommonJour + horaire) == 0)
                        {
                            if (getDataConnection().SelectInt("select count(*) " + sqlWHERE + horaire) == 0)
                            {
                                throw new AccesException(codeAcces.Pas_acces);
                            }
                            else
                                throw new AccesException(codeAcces.Mauvais_Jour);
                        }
                        else
                            throw new AccesException(codeAcces.Hors_Horaire);
                    }

                    //interdit si division pas dans liste MIVENIX
                    if (getDataConnection().SelectInt("select count(*) " + sqlWHERE + " and (regroupement=2 and valeur=" + individu.division + ")") > 0)
                    {
                        // Division rules apply only when the prestation has rows for the
                        // individual's division; those must then match day, hour and reader.
                        horaire = " and (regroupement=2 and valeur=" + individu.division + ")";
                        tb = getDataConnection().Select(sqlSelect + sqlCommonJourHeure + horaire);
                        // test division
                        if (tb.Rows.Count == 0)
                        {
                            if (getDataConnection().SelectInt("select count(*) " + sqlCommonJour + horaire) == 0)
                                throw new AccesException(codeAcces.Mauvais_Jour);
                            else
                                throw new AccesException(codeAcces.Hors_Horaire);
                        }
                        else
                        {
                            if (!filtreLecteurOK(tb))
                            {
                                // voir lecteur...
                                throw new AccesException(codeAcces.Mauvais_Lecteur);
                            }
                        }
                    }
                }
                //forfait interdit si le groupe de l'indi est interdit : voir si utile.
                if (CheckAccesGeneralParams.generalParams.accesOnGroupe)
                {
                    // With group access on, a forbidding row for the group at this day and hour
                    // refuses, even after the allowed paths above.
                    horaire = " and (regroupement=4 and type_acces = 3 and valeur=(select groupe from individu where id = " + individu.ID + "))";
                    tb = getDataConnection().Select(sqlSelect + sqlCommonJourHeure + horaire);
                    if (tb.Rows.Count > 0)
                    {
                        throw new AccesException(codeAcces.Acces_interdit_groupe);
                    }
                }
                //
                //autorisé
            }
            catch (System.Exception)
            {
                // A code found in the individual layer replaces any later failure. Example: an
                // individual row gives Hors_Horaire and the regime check then throws Pas_acces;
                // the caller receives Hors_Horaire.
                if (ErrorCode != codeAcces.Non_traiter)
                    throw new AccesException(ErrorCode);
                else
                    throw;
            }
        }


        private bool checkAccesAllowedOngroupe(string sqlWhere, string sqlSelect, string SQLCommonJourHeure) {
                // True when the individual's group has an allowing row at this day and hour.
                sqlWhere = " and (regroupement=4 and type_acces = 2 and valeur=(select groupe from individu where id = " + individu.ID + "))";
                DataTable tb = getDataConnection().Select(sqlSelect + SQLCommonJourHeure + sqlWhere);

                //autorisé sur ce groupe
                return tb.Rows.Count > 0;
        }
        /// <summary>
        /// en cas de réservation , le lecteur est ignoré pour le controle.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool filtreLecteurOK(DataTable dt)
        {
            // Rows with no reader, reader 0 or this reader match; reservations ignore the reader.
            if (_service == Service.C_Reservation) return true;
            return dt.Select(" (lecteur is null or lecteur=0 or lecteur=" +
              lecteurID +
              ")").Length > 0;
        }
        private bool filtrer(DataTable dt, string filtre)
        {
            // True when any row matches the filter expression.
            return dt.Select(filtre).Length > 0;
        }
        private codeAcces filtrerHeures_Lecteur(DataTable dt, DateTime heure, int lecteur)
        {
            // Keeps rows whose start and end, when set, enclose the time; none gives Hors_Horaire.
            // Then, with a reader, a kept row with no reader or this reader must exist, else
            // Mauvais_Lecteur. Example: 12:10 against 11:30 to 13:30 bound to reader 3, checked at
            // reader 5, gives Mauvais_Lecteur.
            List<DataRow> drs = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["debut"] != DBNull.Value)
                {
                    if (heure.TimeOfDay < (TimeSpan)dr["debut"])
                        continue;
                }
                if (dr["fin"] != DBNull.Value)
                {
                    if (heure.TimeOfDay > (TimeSpan)dr["fin"])
                        continue;
                }
                drs.Add(dr);
            }
            if (drs.Count == 0)
                return codeAcces.Hors_Horaire;

            if (lecteur != 0)
            {
                List<DataRow> drs2 = new List<DataRow>();
                foreach (DataRow dr in drs)
                {
                    if (dr["lecteur"] == DBNull.Value || (int)dr["lecteur"] == lecteur)
                        drs2.Add(dr);
                }
                if (drs2.Count == 0)
                    return codeAcces.Mauvais_Lecteur;
            }
            return codeAcces.Passage_Autorise;
        }
        private codeAcces filtrer_Lecteur(DataRowCollection rows, int lecteur)
        {
            // Same reader test as filtrerHeures_Lecteur without the hours; reader 0 always allows.
            if (lecteur != 0)
            {
                List<DataRow> drs2 = new List<DataRow>();
                foreach (DataRow dr in rows)
                {
                    if (dr["lecteur"] == DBNull.Value || (int)dr["lecteur"] == lecteur)
                        drs2.Add(dr);
                }
                if (drs2.Count == 0)
                    return codeAcces.Mauvais_Lecteur;
            }
            return codeAcces.Passage_Autorise;
        }


        /// <summary>
        /// le calendrier des accès est pris en compte
        /// </summary>
        private void checkCalendrier()
        {
            // Only active calendars, restaurant or reservation services, a loaded individual and
            // non-forced passages are checked.
            if (!_generalParams.calendrierIsActif())
                return;
            if (_service != Service.C_Restauration && _service != Service.C_Reservation)
                return;
            if (individu == null)
                return;
            if (forcer)
                return;
            // The day tested is the database's current_date.
            if (getDataConnection().SelectInt(
                "select count(*) as N " +
                " from CALENDRIER_ACCES " +
                " where individu=" + individu.ID + " and jour=current_date and noacces=1") > 0)
            {
                throw new AccesException(codeAcces.CalendrierNoAcces);
            }
        }



        /// <summary>
        /// tarif
        /// </summary>
        private void GetTarif()
        {
            // A tariff set on the regime's access row wins; otherwise the tariff of the trimester,
            // regime and prestation. Requires prestation and individu to be loaded.
            tarif = new Tarif();
            //tarif par regime sur l'accès controler
            int AccesTarif = this.getAccesTarifOfRegime();
            if (AccesTarif != 0)
            {
                tarif.loadFromBase(getDataConnection(), AccesTarif, TrimestreInfo.trimestreInfo.trimestre);
            }
            else
            {
                //tarif pour prestation et regime
                tarif.LoadFromBase(getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, individu.regime, prestation.id);
            }
        }



        /// <summary>
        /// AccesTarif sur les acces de la prestation associé au régime individu
        /// retour var
        /// </summary>
        /// <returns></returns>
        private int getAccesTarifOfRegime()
        {
            string sql;
            // Looks for a non-null tariff on the prestation's access rows for the regime today,
            // within hours unless day-only, and open to this reader.
            sql = "select distinct(a.tarif) from ACCES a " +
                " left join ACCES_LECTEURS al on al.acces=a.id" +
                " where prestation=" + prestation.id +
                " and regroupement=3 and valeur=" + individu.regime +
                " and " + QUAMERADateTime.DayOfWeekToFrenchString(_jourHeure) + "=1 " +
                " and a.tarif is not null ";
            if (!_checkOnlyDay)
            {
                sql += " and " + QUAMERAFirebird.ToSQLHeure(_jourHeure) + " between debut and fin ";
            }
            if (lecteurID != 0)
                sql += " and (lecteur is null or lecteur=" + lecteurID + ")";

            return getDataConnection().SelectInt(sql);
        }

        #endregion

        #region passage verification
        /// <summary>
        /// limitation de passages par jour et00 controle annexes : anti passBack, passage jour, passage hors worig
        /// </summary>
        private void CheckNPassage()
        {
            // Applies the daily passage limit for the service, then the weekly limits, then
            // anti-passback for access readers; it throws to refuse.
            int Ret = 0, n = 1;
            string w = "";
            // Ticket passages are not limited when access checks are off.
            if (!tarif.Forfait && _NotCheckAcces)
                return;

            //test en service en fonction du service appelant
            switch (_service)
            {
                case Service.C_Restauration:
                    w = "NPassageResto";
                    break;
                // Reservations do not reach here, since CheckIndividu sends them to the
                // reservation controller.
                case Service.C_Reservation:
                    //déjà test pour resa
                    throw new Exception("CheckNPassage traité par _reservationControl ");
                case Service.C_Cafeteria:
                case Service.C_TousServices:
                    w = "NPASSAGESCAFETERIA";
                    break;
                case Service.C_Photocopie:
                    w = "NPASSAGESPHOTOCOPIE";
                    break;
                case Service.C_Acces:
                    w = "NPASSAGESACCES";
                    break;
                case Service.C_boisson:
                case Service.c_retard:
                case Service.C_Frais:
                    return;
                default:
                    return;
            }

            // A forfait allows one passage per day; tickets take the limit column of the regime
            // for this service, and a limit of 0 or of 99 and above skips the daily check.
            if (tarif.Forfait)
            {
                n = 1;
            }
            else
            {
                n = getDataConnection().SelectInt("select " + w + " from REGIME where ID = " + individu.regime);
            }
            //debiteur jour
            if (n != 0 && n < 99)
            {
                // Counts today's allowed or forced passages of the individual for the service,
                // restricted to the current meal for the restaurant.
                string sql = "Select jour, heure " +
                    " from PASSAGE " +
                    " where INDIVIDU = " + individu.ID +
                    " and JOUR =" + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                    " and service=" + ((int)_service) +
                    " and (REFUS = 0 or FORCED = 1)";
                if(_service == Service.C_Restauration)
                    sql += " and idrepas =" + FRepas;

                DataTable tbl = getDataConnection().Select(sql);
                Ret = tbl.Rows.Count;
                // Example: limit 2 and two passages today refuse. When a single passage reached
                // the limit, its time in HH:mm goes into the message.
                if (Ret >= n)
                {
                    //le message mettre l'heure de la 1ère conso
                    string heurePassage = "";
                    if (Ret == 1)
                    {
                        try
                        {
                            heurePassage = ((DateTime)tbl.Rows[0][1]).ToString("HH:mm");
                        }
                        catch { }
                        throw new AccesException(codeAcces.Quota_Prestation_jour, heurePassage);
                    }
                    throw new AccesException(codeAcces.Quota_Prestation_jour);
                }
            }
            // The midday and evening weekly counter replaces the weekly day count when the
            // parameter is on.
            if (CheckAccesGeneralParams.generalParams.compteurForMidiSoir)
            {
                checkNPassagesSemaine_compteurMidiSoir();
            }
            else
            {
                checkNPassagesSemaine();
            }
            //AntipassBack en sec le parametre lecteur à 0 si pas de controle
            if (_service == Service.C_Acces && reader != null && reader.AntiPassBack_sec > 0)
                checkAntiPassTime();
        }


        /// <summary>
        /// anti passBack
        /// </summary>
        private void checkAntiPassTime()
        {
            //antipassback en s depuis le lecteur si = 0 , ne teste pas
            try
            {
                // Does nothing when the reader has no defined direction or no delay; errors other
                // than refusals are ignored.
                if (reader.entree == QUAMERABool.notDefined || reader.AntiPassBack_sec <= 0) return;
                // Counts today's allowed or forced passages of the individual, whose regime has
                // anti-passback, on readers with the same direction and service, at most
                // AntiPassBack_sec seconds before now. Example: a 60 second delay and a passage 30
                // seconds ago refuse.
                string sql = "Select count(p.id) " +
                    " from PASSAGE p " +
                    " join lecteur l on p.lecteur = l.id " +
                    " join INDIVIDU i on p.individu = i.id " +
                    " join REGIME r on r.id = i.regime and r.ANTI_PASS_BACK = 1 " +
                    " where p.INDIVIDU = " + individu.ID +
                    " and p.JOUR =" + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                    " and (" + QUAMERAFirebird.ToSQLHeureCast(_jourHeure) + " - cast(p.heure as time)) between 0 and " + _reader.AntiPassBack_sec +
                    " and (p.REFUS = 0 or p.FORCED = 1)" +
                    " and l.ANTI_PASS_BACK_SEC > 0 " +
                    " and l.ENTREE = " + ((int)reader.entree) +
                    " and l.SERVICE = " + ((int)reader.service);

                if (getDataConnection().SelectInt(sql) > 0)
                    throw new AccesException(codeAcces.Quota_Prestation_jour);
            }
            catch (AccesException) { throw; }
            catch (Exception) { }//pas grave si erreur
        }

        /// <summary>
        /// verifie les passgages faits depuis la date de DDD pour voir si on atteind le max. ne concerne que les debiteurs en jour
        /// </summary>
        protected void checkNPassagesSemaine()
        {
            // Applies only when the tariff limits days per week to between 1 and 6; counts
            // distinct days with passages on this prestation and refuses once the limit is
            // reached.
            if (tarif != null && tarif.NJoursSemaine != 7 && tarif.NJoursSemaine > 0)
            {
                int dayOfWeek = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
                // The week runs from dateBegin to dateEnd, seven days. Example: if DayOfWeekToInt
                // gives 3, the range is two days back to four days ahead.
                DateTime dateBegin = _jourHeure.Date.AddDays(-(dayOfWeek - 1));
                DateTime dateEnd = _jourHeure.Date.AddDays(7 - dayOfWeek);
                if (getDataConnection().SelectInt(
                  "select count(distinct jour) from PASSAGE " +
                  " where (INDIVIDU = " + individu.ID + ") and (REFUS = 0 or FORCED = 1) " +
                  " and (jour >= " + QUAMERAFirebird.ToSQLJour(dateBegin) + " AND jour <= " + QUAMERAFirebird.ToSQLJour(dateEnd) + ") " +
                  " and service=" + (int)_service +
                  " and prestation=" + prestation.id) >= tarif.NJoursSemaine)
                    throw new AccesException(codeAcces.Quota_Semaine);
            }
        }

        protected int NPassagesSemaineOfPrestationResto(int pID)
        {
            // Same week range as checkNPassagesSemaine; returns the distinct days this week with
            // restaurant passages on the prestation.
            int dayOfWeek = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
            DateTime dateBegin = _jourHeure.Date.AddDays(-(dayOfWeek - 1));
            DateTime dateEnd = _jourHeure.Date.AddDays(7 - dayOfWeek);
            return getDataConnection().SelectInt(
            "select count(distinct jour) from PASSAGE " +
            " where (INDIVIDU = " + individu.ID + ") and (REFUS = 0 or FORCED = 1) " +
            " and (jour >= " + QUAMERAFirebird.ToSQLJour(dateBegin) + " AND jour <= " + QUAMERAFirebird.ToSQLJour(dateEnd) + ") " +
            " and service=" + (int)Service.C_Restauration +
            " and prestation=" + pID);
        }


        protected int NPassageJoursOfPrestationResto(int pID)
        {
            // Returns 1 when the individual has an allowed or forced restaurant passage on the
            // prestation today, else 0.
            return getDataConnection().SelectInt(
            "select count(distinct jour) from PASSAGE " +
            " where INDIVIDU = " + individu.ID + " and (REFUS = 0 or FORCED = 1) " +
            " and jour = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
            " and service=" + (int)Service.C_Restauration +
            " and prestation=" + pID);
        }


        /// <summary>
        /// verifie si le compeur midi soir n'est pas atteint
        /// dans le cas d'une midi ou du soir, compte le nb de passage associé à une résa pour le midi ou le soir de la semaine
        /// </summary>
        /// <exception cref="AccesException"> limite atteinte</exception>
        protected void checkNPassagesSemaine_compteurMidiSoir()
        {
            // Uses the regime's weekly limit for meals 2 and 4 when it is set.
            if (individu != null)
            {
                int limit = getDataConnection().SelectInt("select N_PASSAGES_SEMAINE_MIDI_SOIR from REGIME where  id=" + individu.regime);

                // A limit of 0 falls back to the day count and a limit of 14 skips the check.
                if (limit == 0)//pas d'incidences si pas activé.
                {
                    checkNPassagesSemaine();
                }
                else if (limit == 14) {
                    //on ne controle pas si 14
                    return;
                }
                else
                {
                    int dayOfWeek = QUAMERADateTime.DayOfWeekToInt(_jourHeure);
                    DateTime dateBegin = _jourHeure.Date.AddDays(-(dayOfWeek - 1));
                    DateTime dateEnd = _jourHeure.Date.AddDays(7 - dayOfWeek);
                    // Counts passages, not days, so two meals in one day count twice; reaching the
                    // limit refuses with Quota_Semaine.
                    if (getDataConnection().SelectInt(
                      "select count(*) from PASSAGE " +
                      " where (INDIVIDU = " + individu.ID + ") and (REFUS = 0 or FORCED = 1) " +
                      " and (jour >= " + QUAMERAFirebird.ToSQLJour(dateBegin) + " AND jour <= " + QUAMERAFirebird.ToSQLJour(dateEnd) + ") " +
                      " and service=" + (int)_service +
                      " and IDRepas in (2,4)") >= limit)
                        throw new AccesException(codeAcces.Quota_Semaine);
                }
            }
        }

        protected void checkNResaMaxForPrestation()
        {
            // Refuses when more reservations than NB_RESERVATION are recorded for the reserved
            // day; a maximum of 0 disables it. Example: maximum 50 refuses at 51 counted, not at
            // 50.
            int max = this.SelectInt("select NB_RESERVATION from PRESTATION where id = " + prestation.id);
            if (max > 0 && this.SelectInt(" select count(*) from PASSAGE where "+
                "   DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(resaInfos.jourReserved) + " and service = " + (int)Service.C_Reservation
                + " and (refus = 0 or forced = 1) and prestation = " + prestation.id) > max)
                throw new AccesException(codeAcces.Resa_max_Atteind);
                
        }

        #endregion

        #region reservation

        /// <summary>
        /// test si resa déja faite resaDone.id
        /// (la resa doit être à cette prestation et dans le bon horaire de la prestation fait avant appel)
        /// jourOfResa et jourReserved sont mis à l'identique dans ce cas
        /// </summary>
        private void CheckReservationDone()
        {
            // Finds today's unconsumed reservation for this prestation and individual and stores
            // it in _resaDone for the finance and passage logic.
            if (!ReservationControl.isActive()) return;
            // Cleared first so an earlier check's reservation is not reused.
            _resaDone.IDpassage = 0;
            _resaDone.porteMonnaie = 0;
            _resaDone.montant = 0;
            _resaDone.aide = 0;
            // A reservation already referenced by another passage's RESERVATION column is consumed
            // and excluded; only allowed or forced reservations count.
            DataTable dt = getDataConnection().Select(" select p.ID, p.MONTANT, "+ QUAMERAFunctions.IfThen(QuotientFamilial.aideOnPassageActive(), "p.AIDE,", "")+
                " p.PORTE_MONNAIE from PASSAGE p "+
                " left join passage p2 on p2.reservation = p.id "+
                " where p.prestation = " + prestation.id + 
                " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_jourHeure) + 
                " and p.individu = " + individu.ID + 
                " and (p.refus = 0 or (p.refus > 0 and p.forced = 1)) and p2.reservation is null");
            // No reservation refuses with Resa_Obligatoire only when the tariff requires one at
            // this time and neither forcing nor the bypass flag applies.
            if (dt.Rows.Count == 0)
            {
                if (!forcer)
                {
                    if (tarif != null && tarif.resaBloquant(_jourHeure) && !_NotCheckResaObligatoire)
                    throw new AccesException(codeAcces.Resa_Obligatoire);
                }
            }
            else
            {
                // The first row found is used.
                _resaDone.IDpassage = (int)dt.Rows[0]["id"];
                _resaDone.montant = QUAMERADataRow.getDecimal(dt.Rows[0], "montant");
                _resaDone.porteMonnaie = QUAMERADataRow.getInt(dt.Rows[0], "PORTE_MONNAIE");
                if (QuotientFamilial.aideOnPassageActive())
                    _resaDone.aide = QUAMERADataRow.getDecimal(dt.Rows[0], "aide");
            }
        }
        /// <summary>
        /// test si resa déja faite
        /// (la resa doit être à cette prestation et dans le bon horaire de la prestation fait avant appel)
        /// </summary>
        private bool CheckReservationDoneForPrestation(int prestationID)
        {
            // True when this prestation has an unconsumed reservation today; used to pick among
            // allowed prestations.
            if (!ReservationControl.isActive()) return false;
            return getDataConnection().SelectInt(" select count(*) from PASSAGE p " +
                "   left join passage p2 on p2.reservation = p.id " +
                " where p.prestation = " + prestationID + 
                " and p.DATE_REPAS_RESA = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                " and p.individu = " + individu.ID + 
                " and (p.refus = 0 or (p.refus > 0 and p.forced = 1)) and p2.reservation is null") > 0;
        }
        #endregion

        #region control finanical
        /// <summary>
        /// Gestion financiere du client
        /// </summary>
        private void CheckFinance()
        {
            // Computes balance, amount and credit, and refuses when a prepaid wallet cannot pay;
            // photocopies use their own consumption check.
            if (service == Service.C_Photocopie)
            {
                //cas photocopie
                CheckFinancePhotocopie();
                return;
            }
            // A new wallet set is built on each call and replaces the previous one.
            PM = new PorteMonnaiesIndiv(getDataConnection());
            PM.CalculSolde(individu.ID, tarif, ReaderBase.displaySoldePostpaiement(_reader));
            // Forfait: prepaid wallets refuse on debit when the parameter blocks debtors, or when
            // rights ended before today and no pre-collection allows the passage.
            if (tarif.Forfait)
            {
                SoldeService = PM.PMForfait.getSolde();
                _PorteMonnaieID = PM.PMForfait.IDPorteMonnaie;
                Prepaiement = PM.PMForfait.IsPrepaiement(tarif.paiementType);
                displaySolde = checkDisplaySolde();
                //détail: si débiteur -> test 
                if (PM.PMForfait.IsPrepaiement(tarif.paiementType) & ! _NotCheckDroit)
                {
                    // The tolerance of 0.005 absorbs rounding; a balance of -0.01 refuses.
                    if (_generalParams.bloquer_debiteur_forfait && (float)SoldeService < -0.005)
                        throw new AccesException(codeAcces.Droits_Epuises);//solde insuffisant pour la date de l'action.                    
                    FinDroits = PM.PMForfait.GetFinDroits(TrimestreInfo.trimestreInfo);
                    if (FinDroits < _jourHeure.Date && noPreEncaissement(0, true))
                        throw new AccesException(codeAcces.Droits_Epuises);
                }
            }
            else
            {
                // Ticket: the amount starts at the tariff price, which is also the wallet unit
                // price.
                _montantRepas = tarif.Montant;
                PM.PMTicket.montantUnitaire = tarif.Montant;

                _PorteMonnaieID = PM.PMTicket.IDPorteMonnaie;
                SoldeService = PM.PMTicket.getSolde();
                Prepaiement = PM.PMTicket.IsPrepaiement(tarif.paiementType);
                displaySolde = checkDisplaySolde();

                //détail si débiteur ->test solde
                decimal testMontant = _montantRepas;
                //si aide
                if (QuotientFamilial.useQuotientFamilialAide && PM.quotientFamilial.QFIndiv != 0 &&
                    PM.PMTicket.quotientFamilialMontant != 0 && tarif.useQuotientfamilial)
                {
                    // With quotient aid the wallet is tested against the quotient amount; the
                    // charged amount becomes montantRepasTicket for reservations under the new
                    // calculation, else montantBaseTicket.
                    testMontant = PM.PMTicket.quotientFamilialMontant;
                    PM.PMTicket.montantUnitaire = testMontant;
                    if (QuotientFamilial.newCalculResa && _service == Service.C_Reservation)
                    {
                        _montantRepas = PM.quotientFamilial.montantRepasTicket;
                    }
                    else
                    {
                        _montantRepas = PM.quotientFamilial.montantBaseTicket;
                    }
                }
                // A tariff that does not debit at reservation charges nothing, and tests nothing
                // unless the parameter forces the check.
                if (_service == Service.C_Reservation && !tarif.debitResa)
                {
                    _montantRepas = 0;
                    if (!_generalParams.resaCheckFinance)
                        testMontant = 0;
                }
                // A prepaid wallet refuses when balance plus ExcedentBoursePayable plus allowed
                // overdraft minus the amount is below -0.005, unless rights checks are off,
                // nothing is due, a pre-collection allows it or this is a consultation. Example:
                // balance 2.00, no excess or overdraft, amount 3.50 gives -1.50 and refuses.
                if (PM.PMTicket.IsPrepaiement(tarif.paiementType) & !_NotCheckDroit & testMontant > 0 &&
                    SoldeService + PM.ExcedentBoursePayable + PM.PMTicket.DecouvertAutorise - testMontant < -0.005m &&
                    noPreEncaissement(QUAMERABool.True, true) && !isConsultation)
                {
                    throw new AccesException(codeAcces.Droits_Epuises);//solde insuffisant pour la date de l' action (Action coté serveur)
                }
                // Outside consultation the meal is counted as consumed, so the balance read next
                // includes it.
                if (!isConsultation)
                    PM.PMTicket.consomme += testMontant;
                SoldeService = PM.PMTicket.getSolde();
                CreditRepas = PM.PMTicket.GetCreditRepas(PM.ExcedentBoursePayable);
                // A deficit covered by ExcedentBoursePayable is shown as 0.
                if (SoldeService < 0 && PM.ExcedentBoursePayable > -SoldeService)
                    this.SoldeService = 0;
                // Postpaid balances hidden on this reader are shown as 0.
                if (PM.nocheckFinanceDoneSuitePostpaiement && (!displaySolde))
                    this.SoldeService = 0;
                // No positive balance means no meal credit to show.
                if (SoldeService <= 0)
                    CreditRepas = -1;
                checkAlarmCreditRepas();
            }
        }

        bool isConsultation
        {
            get { return _isConsultation; }
        }


        /// <summary>
        /// prépaiement check des créances
        /// </summary>
        /// <returns></returns>
        bool noPreEncaissement(QUAMERABool isTicket, bool addPassage)
        {
            // True means no pre-collection allows the passage; an error is logged and also gives
            // true, which lets the refusal conditions apply.
            try
            {
                return !PreEncaissementCheck.PassageAuthorised(getDataConnection(), individu.ID, isTicket, true, this.service);
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur noPreEncaissement : " + e.Message, QUAMERAConsole.LogLevel.error);
                return true; //exception non block
            }
        }




        void checkAlarmCreditRepas()
        {
            // Example: regime threshold 3 and 2 meals left raise the alarm; a threshold of 0 or a
            // query error leaves it off.
            alarmCreditRepas = false;
            if (this.Prepaiement && CreditRepas >= 0 && _generalParams.alarmCreditRepasExists && individu != null)
            {
                try
                {
                    int n = getDataConnection().SelectInt("select ALARM_CREDITREPAS from regime where id=" + individu.regime);
                    alarmCreditRepas = ((n > 0) && (CreditRepas <= n));
                }
                catch
                {
                    alarmCreditRepas = false;
                }
            }
        }

        private void CheckFinancePhotocopie()
        {
            // Loads the individual's photocopy wallet for the prestation and the requested count.
            _photocopiePassage = new PhotocopiePassage();
            _photocopiePassage.NombreConso = nombre;
            _photocopiePassage.loadFrombase(individu.ID, prestation.id, getDataConnection());
            _PorteMonnaieID = _photocopiePassage.PM.Id;
            // A prepaid wallet with nothing left, or fewer copies left than requested, refuses
            // unless rights checks are off or the passage is forced.
            if (!_NotCheckDroit && !forcer && ((_photocopiePassage.getNombreRestant(false) == 0) | (_photocopiePassage.getNombreRestant(false) < _photocopiePassage.NombreConso)) && _photocopiePassage.Prepaiement)
            {
                throw new AccesException(codeAcces.Droits_Epuises);//solde insuffisant pour la date de l'action.
            }
            // Remaining copies are shown as credit for prepaid wallets, -1 otherwise.
            if (_photocopiePassage.Prepaiement)
            {
                CreditRepas = _photocopiePassage.getNombreRestant(true);
            }
            else
            {
                CreditRepas = -1;
            }
        }


        /// <summary>
        /// test si resa faite > donne montant ou rien
        /// </summary>
        /// <returns></returns>
        bool repasAlreadyPayed()
        {
            // True when the reservation found by CheckReservationDone has a non-zero amount.
            return _resaDone.montant != 0;
        }

        /// <summary>
        /// affichage du solde en fonction du lecteur, du type de paiement et de l'individu
        /// </summary>
        /// <returns></returns>
        private bool checkDisplaySolde()
        {
            // Postpaid wallets without finance check show nothing when the reader hides postpaid
            // balances.
            if (PM != null && PM.nocheckFinanceDoneSuitePostpaiement && !ReaderBase.displaySoldePostpaiement(_reader))
                return false;
            // Prepaid balances show when the reader shows balances; postpaid ones follow the
            // reader's postpaid setting.
            bool display = Prepaiement;
            if (!ReaderBase.displaySolde(_reader))
            {
                display = false;
            }
            else
            {
                if (!Prepaiement)
                    display = ReaderBase.displaySoldePostpaiement(_reader);
                // Pupils' balances are hidden when the reader hides student balances.
                if (individu != null && individu.IsEleve && !ReaderBase.displaySoldeStudent(_reader))
                    display = false;
            }
            return display;
        }
        #endregion
        #region resto consultations
        /// <summary>
        /// on prend le tarif du repas midi s'il est débiteur. sinon rien
        /// </summary>
        private void getSoldeRestoInfos()
        {
            // Consultation mode: CheckFinance fills balances without refusing or counting the
            // meal, using the lunch tariff when none was chosen.
            _isConsultation = true;
            if (tarif == null)
                getTarifRestoDejeuner();
            CheckFinance();
        }

        /// <summary>
        /// chercher sa prestation de resto dejeuner
        /// chercher le tarif associé à la prestation et à l'individu.
        /// </summary>
        private void getTarifRestoDejeuner()
        {
            // The tariff is replaced only when a lunch prestation exists and its tariff for the
            // regime has a non-zero ID.
            int prestationID = Prestation.getPrestationOfRepasMidi(getDataConnection(), false);
            if (prestationID > 0)
            {
                Tarif t = new Tarif();
                t.LoadFromBase(getDataConnection(), TrimestreInfo.trimestreInfo.trimestre, individu.regime, prestationID);
                if (t.id != 0) tarif = t;
            }
        }
        #endregion

        #region Badgesref et forcer refus
        void CheckBadgeJetable()
        {
            // Requires a management row that is active and not yet used; the amount comes from the
            // BADGE_JETABLE range whose DEBUT and FIN enclose the badge number, or 0 when the
            // lookup fails. Example: badge 1050 with a range 1000 to 1999 takes that range's
            // amount.
            DataTable dt = getDataConnection().Select(
              "Select actif,DATE_UTILISATION " +
              " from BADGE_JETABLE_GESTION where BADGE=" + badge.num);
            // A missing row gives Badge_NotInit, an inactive one BJ_Inactif, and a used one
            // Badge_Usage.
            if (dt.Rows.Count == 0)
                throw new AccesException(codeAcces.Badge_NotInit);
            if (dt.Rows[0]["actif"] == DBNull.Value || ((int)dt.Rows[0]["actif"]) == 0)
                throw new AccesException(codeAcces.BJ_Inactif);
            if (dt.Rows[0]["DATE_UTILISATION"] != DBNull.Value)
                throw new AccesException(codeAcces.Badge_Usage);
            //
            try { _montantRepas = (decimal)getDataConnection().SelectValue("Select montant from BADGE_JETABLE " +
              " where DEBUT <=" + badge.num +
              " and FIN >= " + badge.num); }
            catch { _montantRepas = 0; }
        }


        /// <summary>
        /// permettre de deverrouiller l'état du lecteur ,  en mode refus
        /// </summary>
        private void CheckBadgeForcerRefus()
        {
            // Called without an individual, so the timing guard is skipped and a refused passage
            // of any individual may be overridden.
            CheckBadgeForcerRefus(0);
        }


        private void CheckBadgeForcerRefus(int individuID)
        {
            // With an individual, a forced refusal made after the last check is refused.
            if (individuID != 0 && _lastForcerRefus.CompareTo(_lastCheck) > 0)
                throw new AccesException(codeAcces.Pas_De_Passage);
            _lastForcerRefus = DateTime.Now;
            DataTable dt;
            // Finds the latest refused, not forced, client passage today within the last
            // WaitSecondesBadgeForceRefus seconds, on this reader when set, and not yet
            // overridden. Example: at 12:00:20 only passages after 12:00:05 count.
            dt = getDataConnection().Select(
                " select ID,individu,badge from PASSAGE " +
                " where "+QUAMERAFunctions.IfThen(lecteurID > 0, " lecteur = "+lecteurID+" and ", "") +
                " (REFUS > 0 and forced <> 1) " +
                " and TYPEBADGE = " + ((int)BadgeType.BadgeClient) +
                " and  jour = " + QUAMERAFirebird.ToSQLJour(_jourHeure) +
                " and HEURE > " + QUAMERAFirebird.ToSQLHeure(_jourHeure.AddSeconds(-WaitSecondesBadgeForceRefus)) +
                " and PASSAGE is null " + QUAMERAFunctions.IfThen(individuID != 0, " and individu=" + individuID, "") +
                " order by HEURE desc ");
            if (dt.Rows.Count == 0)
                throw new AccesException(codeAcces.Pas_De_Passage);
            // Remembers the refused passage so CreatePassage links both rows.
            PassageForceRefus = (int)dt.Rows[0][0];
            // Access, rights and required-reservation checks are bypassed and the passage is
            // marked forced before the badge is checked again.
            _NotCheckAcces = true;
            _NotCheckDroit = true;
            _NotCheckResaObligatoire = true;
            forcer = true;
            // The refused passage's badge is checked again through CheckBadge, which opens its own
            // transaction and sets codeRetour and badge.
            CheckBadge(dt.Rows[0]["badge"].ToString(), lecteurID, false); 
            // When allowed, the forced passage proceeds.
            if (codeRetour == codeAcces.Passage_Autorise) { forcer = true; return; }
            // Otherwise the badge is marked technical so CreatePassage records no passage for it,
            // and Autre_Refus carries the code name.
            if (badge != null)
                badge.Type = BadgeType.BadgeTechnique;
            throw new AccesException(codeAcces.Autre_Refus, codeRetour.ToString());
        }
        #endregion

        #region update badge jetable et refus
        void UpdateTableBadgeJetableGestion()
        {
            // Marks the disposable badge used with the date, service and meal, so
            // CheckBadgeJetable later refuses it with Badge_Usage.
            getDataConnection().Exec("UPDATE BADGE_JETABLE_GESTION SET " +
              " DATE_UTILISATION =" + QUAMERAFirebird.ToSQLJourHeure(_jourHeure) +
              " ,SERVICES=" + ((int)_service) +
              " ,REPAS = " + QUAMERAFirebird.NullIfZero(FRepas) +
              " WHERE BADGE = " + badge.num);
        }
        #endregion
    }
}
