/*
 * Decides access without a server and keeps each granted passage through a Secours instance.
 * checkAcces matches the request against the local individual list, applies the per-day limit and
 * stores authorized passages. It remembers the last refusal so that forcerRefus can let it through
 * later. Both methods share one lock because one writes _lastRefus and the other reads and clears
 * it. Photo and configuration requests return null and testConnexion returns false. Requests that
 * need server data throw the exception built by serveurNonAccessible.
 */
using System;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Accès "serveur" du mode secours : le contrôle d'accès est décidé sur la liste locale
    /// des individus et les passages sont gardés par <see cref="Secours"/> pour être exportés plus tard.
    /// Les demandes qui ont besoin du serveur échouent comme un serveur non connecté.
    /// </summary>
    public class ClientSecours : ClientAccesInterface
    {
        private Secours _secours;
        /// <summary>
        /// Last result of checkAcces that was not Passage_Autorise. An authorized check sets it
        /// back to null, and forcerRefus clears it. The early returns in checkAcces leave it
        /// unchanged, so an older refusal can still be forced after them.
        /// </summary>
        private CheckAccesInfos _lastRefus;
        /// <summary>
        /// Shared by checkAcces and forcerRefus so that reading and clearing _lastRefus cannot
        /// interleave with a new check. C# lock is reentrant, so checkAcces can call forcerRefus
        /// while it already holds the lock.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Secours' constructor reloads the passages kept in its file, so passages from an earlier
        /// run still count toward the daily limits.
        /// </summary>
        public ClientSecours()
            : this(new Secours())
        {
        }

        public ClientSecours(Secours v_secours)
        {
            // The same Secours instance supplies the individual list, the limits and the counts,
            // and receives every recorded passage.
            _secours = v_secours;
        }

        public Secours secours
        {
            get { return _secours; }
        }

        /// <summary>
        /// Callers throw the returned exception, so anything that catches communication errors
        /// handles these calls like an unreachable server.
        /// </summary>
        private static QUAMERACommunicationException serveurNonAccessible()
        {
            return new QUAMERACommunicationException("Mode secours : serveur non accessible");
        }

        #region ClientAccesInterface Membres

        public CheckAccesInfos checkAcces(SendCheckAccesInfo infos)
        {
            lock (_lock)
            {
                CheckAccesInfos ca = new CheckAccesInfos(infos);
                DateTime now = ServeurDateTime.getDateTime();
                // The service is resolved from the same instant used for the passage and for the
                // counts, so all three agree.
                ca.service = TouchPanelCongig.config.serviceCurrent(now);

                if (infos.badge == Badge.GetBadgeForcerRefusOK())
                {
                    // With indivID 0, forcerRefus accepts whatever refusal is stored, whoever it
                    // belonged to.
                    return forcerRefus(0, infos.readerId);
                }
                if (infos.badge == Badge.GetBadgeLaisserPasserOK())
                {
                    // The let-pass badge is authorized without recording a passage and without
                    // touching counts or _lastRefus.
                    ca.codeRetour = codeAcces.Passage_Autorise;
                    return ca;
                }
                if (infos.badgeOubliPass != "" || infos.ticketBadge)
                {
                    // le mot de passe badge oublié n'est connu que du serveur
                    ca.codeRetour = codeAcces.ServerNotConnected;
                    ca.message = "Badge oublié impossible en mode secours";
                    return ca;
                }
                if (infos.userId == 0 && (infos.badge == null || infos.badge == ""))
                {
                    // There is neither a user ID nor a badge to look up, so the request is
                    // rejected before searching the list.
                    ca.codeRetour = codeAcces.Badge_Invalide;
                    return ca;
                }

                IndivInfoBase indiv = _secours.findIndividu(infos);
                ca.individu = indiv;
                // The passage is built before the decision because countPassagesIndividu needs its
                // date, userID and badge. It is stored only if access is granted.
                PassageInfos p = newPassage(infos, indiv, now, ca.service);
                // An individual who is not in the list is refused only when secoursOnlyIndivInList
                // is set. Otherwise the passage is accepted and recorded under the badge or the
                // requested userId.
                if (indiv == null && TouchPanelCongig.config.secoursOnlyIndivInList)
                {
                    ca.codeRetour = codeAcces.Badge_Inconnu;
                }
                else if (TouchPanelCongig.config.secoursNPassageMaxIndividu > 0
                    && _secours.countPassagesIndividu(p) >= TouchPanelCongig.config.secoursNPassageMaxIndividu)
                {
                    // Reached only when secoursNPassageMaxIndividu is positive, since 0 disables
                    // the limit. With a maximum of 2 and two passages already kept today for this
                    // userID (or for this badge when the userID is 0), 2 >= 2 refuses.
                    ca.codeRetour = codeAcces.Deja_Passe;
                }
                else
                {
                    ca.codeRetour = codeAcces.Passage_Autorise;
                    // Secours.addPassage appends the line to its file at once, so the passage
                    // survives a restart before export.
                    _secours.addPassage(p);
                }
                // The counts are taken after addPassage, so an authorized passage is included in
                // the numbers shown.
                setCountPassages(ca, now);
                // Any refusal is kept so that forcerRefus can let it through.
                _lastRefus = (ca.codeRetour == codeAcces.Passage_Autorise) ? null : ca;
                return ca;
            }
        }

        /// <summary>
        /// The userID comes from the local individual when one is found and from the request
        /// otherwise. When it is 0, Secours.toLine writes the badge instead of the USERID form.
        /// </summary>
        private static PassageInfos newPassage(SendCheckAccesInfo infos, IndivInfoBase indiv, DateTime jourHeure, Service service)
        {
            PassageInfos p = new PassageInfos();
            p.jourHeure = jourHeure;
            p.service = service;
            p.readerID = infos.readerId;
            p.prestation = infos.prestation;
            p.isManuel = infos.isManuel;
            p.isSecours = true;
            p.badge = infos.badge;
            p.userID = (indiv != null) ? indiv.ID : infos.userId;
            return p;
        }

        /// <summary>
        /// Both counts cover passages kept for the current day, the second one only those of the
        /// same service.
        /// </summary>
        private void setCountPassages(CheckAccesInfos ca, DateTime now)
        {
            CountPassage cp = _secours.countPassages(now, ca.service);
            ca.countPassageOnReader = cp.countPassageOnReader;
            ca.countPassageOnService = cp.countPassageOnService;
        }

        /// <summary>
        /// laisse passer le dernier refus (de l'individu indivID s'il est donné)
        /// </summary>
        public CheckAccesInfos forcerRefus(int indivID, int vLecteurID)
        {
            lock (_lock)
            {
                CheckAccesInfos refus = _lastRefus;
                // The refusal is cleared before it is checked, so it can be forced at most once. A
                // request for another individual also discards it.
                _lastRefus = null;
                DateTime now = ServeurDateTime.getDateTime();
                // Example: if the last refusal was for individual 12, forcerRefus(15, r) answers
                // Pas_De_Passage and the refusal for 12 is lost.
                if (refus == null || (indivID != 0 && (refus.individu == null || refus.individu.ID != indivID)))
                {
                    CheckAccesInfos ca = new CheckAccesInfos(new SendCheckAccesInfo(Badge.GetBadgeForcerRefusOK(), vLecteurID));
                    ca.codeRetour = codeAcces.Pas_De_Passage;
                    return ca;
                }
                // The service is taken at forcing time, not at the time of the refusal. The
                // passage reuses the input of the refused request.
                PassageInfos p = newPassage(refus.inputInfos, refus.individu, now, TouchPanelCongig.config.serviceCurrent(now));
                p.isForced = true;
                // A forced passage is stored like any other, so it counts toward that individual's
                // daily limit afterwards.
                _secours.addPassage(p);
                CheckAccesInfos result = new CheckAccesInfos(refus.inputInfos);
                result.service = p.service;
                result.individu = refus.individu;
                result.forceAccessAllowed = true;
                result.codeRetour = codeAcces.Passage_Autorise;
                setCountPassages(result, now);
                return result;
            }
        }

        public byte[] getPhoto(int individuID)
        {
            // pas de photo du serveur en mode secours : seules les photos locales sont affichées
            return null;
        }

        /// <summary>
        /// Returns the local list whatever the arguments are. It is null until a list has been
        /// given to Secours.
        /// </summary>
        public ListIndividuInfo getListIndividus(bool withHavePhotoInfo, ProgressDelegate progress)
        {
            return _secours.listIndividus;
        }

        public object getConfig(object v_current_config)
        {
            return null;
        }

        /// <summary>
        /// The reader ID is ignored: the counts cover every passage kept today, whichever reader
        /// made it.
        /// </summary>
        public CountPassage getCountPassage(int v_readerID)
        {
            DateTime now = ServeurDateTime.getDateTime();
            return _secours.countPassages(now, TouchPanelCongig.config.serviceCurrent(now));
        }

        public codeAcces savePassageDone(PassageInfos v_passageInfos, bool waitReponse)
        {
            // The caller's object is modified before it is stored. Passage_Autorise is returned
            // whether or not waitReponse is set.
            v_passageInfos.isSecours = true;
            _secours.addPassage(v_passageInfos);
            return codeAcces.Passage_Autorise;
        }

        public IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos)
        {
            throw serveurNonAccessible();
        }

        public IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo infos)
        {
            throw serveurNonAccessible();
        }

        public IndividuResaInfos saveIndividuResa(IndividuResaInfos resaInfos)
        {
            throw serveurNonAccessible();
        }

        public ResaDeletedInfos deleteNextResa(int userID, int readerID)
        {
            throw serveurNonAccessible();
        }

        public bool savePreEncaissement(Encaissement _encaissement)
        {
            throw serveurNonAccessible();
        }

        public string enrollerBadge(int individu, string badgeToSave)
        {
            throw serveurNonAccessible();
        }

        public void loadFichiersBadgesFromServeur()
        {
            throw serveurNonAccessible();
        }

        public string loadFichierIndividuFromServeur()
        {
            throw serveurNonAccessible();
        }

        public bool loadMAJ()
        {
            throw serveurNonAccessible();
        }

        public bool loadFiles()
        {
            throw serveurNonAccessible();
        }

        public void sendFileToServeur(string path)
        {
            throw serveurNonAccessible();
        }

        public void sendMessageToServeur(string msg)
        {
            throw serveurNonAccessible();
        }

        public IndivInfoBase getIndivInfos(SendCheckAccesInfo infos)
        {
            throw serveurNonAccessible();
        }

        /// <summary>
        /// Always false, so callers treat this client as disconnected.
        /// </summary>
        public bool testConnexion()
        {
            return false;
        }

        /// <summary>
        /// Nothing to release: Secours writes each passage to its file when it is added.
        /// </summary>
        public void quit()
        {
        }

        public void disconnect()
        {
        }
        #endregion
    }
}
