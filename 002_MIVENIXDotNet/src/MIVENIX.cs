/*
 * Resolves the accounting account for a service charge, gates meal passages against
 * pre-encaissement allowances, and works out family-quotient meal prices and aid for one
 * individual. Account lookup loads every COMPTE row that has a service once, then narrows it in
 * memory with a ladder of DataTable filters and stops at the first match by throwing an exception.
 * Pre-encaissement checks share a process-wide activation flag that is read from REGIME once and
 * then cached. QuotientFamilial keeps its configuration in static fields that are loaded once per
 * process. Its per-instance amounts are only meaningful after loadIndividu has run for the
 * individual concerned.
 */
using System;
using System.Windows.Forms;
using System.Data;
using static MIVENIX.MIVENIXCommon;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Account lookup built on the connection held by DataConnectedMIVENIX; it keeps no state of
    /// its own between calls.
    /// </summary>
    public class EncaissementModule : DataConnectedMIVENIX
    {
        public EncaissementModule(DataConnectionMIVENIX v_dataConnection)
            : base(v_dataConnection)
        {
        }

        /// <summary>
        /// The integer value of each member, in declaration order from 0 for Trimestre_courant to 4
        /// for Trimestre_nondefini, is what getCompte compares with the trimestre_compte column of
        /// COMPTE.
        /// </summary>
        public enum TrimestrePos
        {
            Trimestre_courant,
            Trimestre_precedent,
            Trimestre_suivant,
            Annee_civile_anterieur,
            Trimestre_nondefini
        }

        /// <summary>
        /// Thrown by getCompte's filter delegates as soon as a Select returns rows; it unwinds the
        /// nested delegates in one step to the catch that reads the match.
        /// </summary>
        class FoundException : Exception
        {
            public FoundException()
            {
            }
        }

        /// <summary>
        /// Signature of the local delegates in getCompte that add a clause to the shared filter
        /// string.
        /// </summary>
        delegate void Delegate_ReturnVoidFromString(string nom);

        /// <summary>
        /// Signature of the local search routine in getCompte; the bool says whether the
        /// establishment clause takes part.
        /// </summary>
        delegate void Delegate_returnVoidInputBool(bool value);

        /// <summary>
        /// The result comes back by control flow: a successful filter throws FoundException, and
        /// the catch reads the id of the first row in dataRows. The overload without trimester,
        /// year and fees passes zeros for all three.
        /// </summary>
        public int getCompte(int individu, int service, int sous_service, int trimestre, int annee, int fraisID)
        {
            // récupère l'id du compte lié à la prestation concernée en fonction de la présence de 
            // champs liés au statut, au trimestre et l'année renseignés dans 
            // la ficheregroupement concernée
            // la recherche se fait avec des priorités 
            // - 1 - avec statut et trimestre renseignés s'ils sont présents dans lafiche de regroupement (si valeurs passées <>0, sinon omises du filtre de recherche)
            // - 2 - sans trimestre renseigné
            // - 3 - sans statut et trimestre renseigné
            // - 4 - sans statut ni trimestre renseigné
            //
            // entrée :  individu : id de l'individu (necessaire pour récupèrer son statut
            //           trimestre : 1 à 4, peux être 0 auquel cas, ignoré dans le choix du compte
            //           annee : année civile, peux être 0 auquel cas, ignoré dans le choix du compte
            //           service : service concernet
            //           sous_service : ref du sous_service
            // sortie : la ref du compte correspondant aux caractéristiques de l'individu, 0 si aucun compte trouvé
            bool found = false;
            // Shared by the closures and the catch blocks: it always holds the rows of the most
            // recent Select, so the catch reads the set that caused the throw.
            DataRow[] dataRows = null;
            TrimestrePos trimestrePos = TrimestrePos.Trimestre_nondefini;
            int statut = 0;
            int etablissement = 0;

            int compte;
            DataTable comptes;
            //récupère les comptes existant avec un service renseigné pour ne pas avoir à
            //boucler plus tard sur ces cas très improbables
            comptes = getDataConnection().Select("select * from COMPTE where service is not null");

            if (comptes.Rows.Count == 0)
                return 0;

            //récupère le statut de l'individu
            DataTable individus = getDataConnection().Select("select statut, etablissement from individu where id = " + individu.ToString());

            if (individus.Rows.Count == 0)
                return 0;

            // A null statut or etablissement leaves the value at 0, so the filters below then test
            // statut = 0 or etablissement = 0 rather than skipping the criterion.
            if (individus.Rows[0][0] != DBNull.Value)
                statut = (int)individus.Rows[0][0];

            if (individus.Rows[0][1] != DBNull.Value)
                etablissement = (int)individus.Rows[0][1];

            string filtre = "";
            string filtreEtab = "";
            // Every filter built by AppendFiltreFinal starts from this service clause, so no
            // candidate row can belong to another service.
            string filtreService = " (service = " + service.ToString() + ") "; //Conditions REQUISES
            string filtreStatut = " statut = " + statut.ToString();
            string filtreSousService = " sous_service = " + sous_service.ToString();
            string filtreTrimestre = "";

            //calcul le numéro de trimestre : si trimestre non renseigné, le sous_service est défini par ses IDs sans test sur les trimestres

            {
                // With both trimestre and annee at 0, trimestrePos stays Trimestre_nondefini.
                // Example: current period quarter 3 of year Y, call with quarter 1 of Y gives
                // Trimestre_precedent; quarter 2 of Y+1 gives Trimestre_suivant; any quarter of
                // Y-1 gives Annee_civile_anterieur.
                if (trimestre != 0 || annee != 0)
                {
                    int trimestreCourant = getDataConnection().SelectInt("select trimestrecourant from parametres_generaux");
                    int anneeCourante = getDataConnection().SelectInt("select anneecourante from parametres_generaux");

                    if (annee < anneeCourante)
                        trimestrePos = TrimestrePos.Annee_civile_anterieur;
                    else if (annee > anneeCourante)
                        trimestrePos = TrimestrePos.Trimestre_suivant;
                    else
                    {
                        // Only reached when annee equals the current year, so the position depends
                        // on the quarter alone. A trimestre of 0 with the current year falls below
                        // trimestreCourant and yields Trimestre_precedent.
                        if (trimestre == trimestreCourant && annee == anneeCourante)
                            trimestrePos = TrimestrePos.Trimestre_courant;
                        else
                            if (annee < anneeCourante)
                            trimestrePos = TrimestrePos.Annee_civile_anterieur;
                        else if (annee == anneeCourante && trimestre < trimestreCourant) // année fiscale
                            trimestrePos = TrimestrePos.Trimestre_precedent;
                        else if (annee == anneeCourante && trimestre > trimestreCourant)
                            trimestrePos = TrimestrePos.Trimestre_suivant;
                    }
                }

                // Example: Trimestre_precedent gives "trimestre_compte = 1". When the position is
                // undefined the clause reads "trimestre_compte = 4", but service 1 then takes the
                // branch that never adds it.
                filtreTrimestre = "trimestre_compte = " + ((int)trimestrePos).ToString();

                // One full search pass. Its closures write to the captured locals filtre,
                // filtreEtab and dataRows, so every step below builds on the state the previous
                // step left behind.
                Delegate_returnVoidInputBool funcSelect = delegate (bool withEtab)
                {
                    // Adds a clause with AND to whatever filtre holds, or starts filtre when it is
                    // empty.
                    Delegate_ReturnVoidFromString appendFiltre = delegate (string newFiltre)
                    {
                        if (filtre == "")
                        {
                            filtre = newFiltre;
                        }
                        else
                        {
                            filtre = filtre + " AND " + newFiltre;
                        }

                    };

                    // Discards the previous filtre and rebuilds it as the service clause, plus the
                    // establishment clause when withEtab is set, plus newFiltre unless it is
                    // empty. Each step of a ladder therefore starts from the same base.
                    Delegate_ReturnVoidFromString AppendFiltreFinal = delegate (string newFiltre)
                    {
                        {
                            filtre = filtreService;

                            if (withEtab)
                                filtre = filtre + " AND " + filtreEtab;

                            if (newFiltre != "")
                                filtre = filtre + " AND " + newFiltre;
                        }
                    };

                    if (withEtab)
                    {
                        // A probe that runs before the ladder. On the first pass filtre is still
                        // empty, so it keeps only the accounts of the individual's establishment.
                        if (comptes.Columns.Contains("etablissement"))
                        {
                            filtreEtab = " etablissement = " + etablissement.ToString();
                            appendFiltre(filtreEtab);
                            dataRows = comptes.Select(filtre);
                        }
                        // When the individual's establishment has no account, the clause is
                        // widened to other establishments or none for the rest of this pass.
                        // Otherwise the ladder stays restricted to that one establishment.
                        if (dataRows.Length == 0)
                            filtreEtab = " (etablissement <> " + etablissement.ToString() + " OR etablissement is null) ";

                    }
                    else
                    {


                        // The clause is prepared but AppendFiltreFinal only adds it when withEtab
                        // is true, so this pass ignores establishment entirely.
                        filtreEtab = " (etablissement <> " + etablissement.ToString() + " OR etablissement is null) ";
                    }

                    // scolaire
                    if (service == 1)
                    {
                        // School service, with a known period. The search runs from most to least
                        // specific: sub-service + status + period, then status null, then period
                        // null, then both null. The last step accepts an account with no
                        // sub-service at all. The first step that returns rows wins.
                        if (trimestrePos != TrimestrePos.Trimestre_nondefini)
                        {
                            // cherche si la ficheregroupement contient les trois critères renseignés
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre(filtreStatut);
                            appendFiltre(filtreTrimestre);
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre("statut is null");
                            appendFiltre(filtreTrimestre);
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre(filtreStatut);
                            appendFiltre("trimestre_compte is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre("statut is null");
                            appendFiltre("trimestre_compte is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            // sans statut
                            AppendFiltreFinal("sous_service is null");
                            appendFiltre("statut is null");
                            appendFiltre("trimestre_compte is null");
                            // This is the final school fallback; if it is empty too, the pass ends
                            // without a match and control returns to the caller of funcSelect.
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                        }
                        else
                        {
                            // School service without a period: the same ladder with the
                            // trimestre_compte criterion left out entirely rather than required to
                            // be null.
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre(filtreStatut);
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal(filtreSousService);
                            appendFiltre("statut is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            // sans statut
                            AppendFiltreFinal("sous_service is null");
                            appendFiltre("statut is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                        }
                    }
                    else if (service == 2)
                    {
                        // With a fee id, the search only accepts accounts tied to that exact fee.
                        // The individual's status is preferred, then no status. Without a fee id,
                        // only accounts with frais null qualify.
                        if (fraisID > 0)
                        {
                            AppendFiltreFinal(filtreStatut);
                            appendFiltre("frais = " + fraisID.ToString());
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal("statut is null");
                            appendFiltre("frais = " + fraisID.ToString());
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                        }
                        else
                        {
                            AppendFiltreFinal(filtreStatut);
                            appendFiltre("frais is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                            AppendFiltreFinal("statut is null");
                            appendFiltre("frais is null");
                            dataRows = comptes.Select(filtre);
                            if (dataRows.Length > 0)
                                throw new FoundException();
                        }
                    }
                    else
                    {
                        // Every other service matches on status alone: the individual's status
                        // first, then accounts with no status.
                        AppendFiltreFinal(filtreStatut);
                        dataRows = comptes.Select(filtre);
                        if (dataRows.Length > 0)
                            throw new FoundException();
                        AppendFiltreFinal("statut is null");
                        dataRows = comptes.Select(filtre);
                        if (dataRows.Length > 0)
                            throw new FoundException();
                    }
                };


                //traitement des filtres avec sous_service, sous_service

                try
                {
                    // First pass respects establishment when COMPTE has that column; the second
                    // ignores it. found is still false at this point, so the second pass always
                    // runs when the first matched nothing.
                    funcSelect(comptes.Columns.Contains("etablissement"));
                    if (!found)
                        funcSelect(false);
                }
                catch (FoundException )
                {
                    found = true;
                    // dataRows holds the rows of the filter that threw. When several accounts
                    // match the same step, the first row in table order is chosen.
                    compte = (int)dataRows[0]["id"];
                    return compte;
                }
                catch (Exception )
                {
                    // Any other failure, for instance a filter naming a column that COMPTE lacks
                    // (DataTable.Select then throws), gives 0, the same as no account.
                    compte = 0;
                    return compte;
                }



                // Reached when neither pass matched anything.
                return 0;
            }

        }

        /// <summary>
        /// Period, year and fee id are all 0, so service 1 uses the ladder without a period, and
        /// service 2 only looks at accounts with frais null.
        /// </summary>
        public int getCompte(int individu, int service, int sous_service)
        {
            return getCompte(individu, service, sous_service, 0, 0, 0);
        }
    }


    public class PreEncaissementCheck
    {
        /// <summary>
        /// Tri-state cache shared by every caller in the process. Unset means REGIME has not been
        /// queried yet.
        /// </summary>
        static QUAMERABool _activated = QUAMERABool.Unset;

        /// <summary>
        /// Returns true only when a pre-encaissement slot is still open for this individual and
        /// service. If v_addPassage is set, it also consumes one passage of that slot. It always
        /// returns false while the feature is inactive.
        /// </summary>
        public static bool PassageAuthorised(DataConnectionMIVENIX v_dataConnection, int individu, QUAMERABool isTicket, bool v_addPassage, Service service)
        {
            if (!activated(v_dataConnection))
                return false;

            string filterTickets = "";
            // Only the C_Frais service looks at isTicket: True keeps sub-service 2 rows, False
            // keeps sub-service 1 rows, and both keep rows with no sub-service. Unset adds no
            // restriction.
            if (service == Service.C_Frais)
                if (isTicket == QUAMERABool.True)
                    filterTickets = " and (pr.sous_service = 2  or pr.sous_service is null) ";
                else if (isTicket == QUAMERABool.False)
                    filterTickets = " and (pr.sous_service = 1  or pr.sous_service is null) ";

            // The lowest id among the open slots is taken. A slot is open while its finances link
            // is null and its count is below the regime limit. Example: limit 3, NPASSAGE null
            // counts as 0, so the slot stays open for three passages and closes once NPASSAGE
            // reaches 3.
            int preEncID = v_dataConnection.SelectInt("select min(pr.id) as N " +
                                                      "from PRE_ENCAISSEMENT pr " +
                                                      " join INDIVIDU i on i.id=pr.individu " +
                                                      " join regime r on i.regime=r.id " +
                                                      " where  i.id = " + individu.ToString() +
                                                      " and pr.service=" + ((int)service).ToString() + filterTickets +
                                                      " and r.N_PRE_ENCAISSEMENT is not null " +
                                                      " and pr.FINANCES is null " +
                                                      " and (COALESCE(pr.NPASSAGE,0) < r.N_PRE_ENCAISSEMENT) ");
            // si un non-encaissement est trouvé, on incrémente le compteur 
            if ((preEncID > 0) & v_addPassage)
            {
                // Counting the passage here means the next call for the same slot sees one more
                // use.
                addPassage(v_dataConnection, preEncID);
            }

            // A match is only recognised through a positive id.
            return (preEncID > 0);
        }

        /// <summary>
        /// Queries REGIME only on the first call; later calls return the cached answer even if
        /// REGIME changes.
        /// </summary>
        static bool activated(DataConnectionMIVENIX v_dataConnection)
        {
            if (_activated == QUAMERABool.Unset)
            {
                try
                {
                    // The feature is on when at least one regime allows pre-encaissement passages.
                    // A query failure turns it off for the rest of the process.
                    if (v_dataConnection.SelectInt("select count(*) as N from REGIME where N_PRE_ENCAISSEMENT > 0") > 0)
                        _activated = QUAMERABool.True;
                    else
                        _activated = QUAMERABool.False;
                }
                catch
                {
                    _activated = QUAMERABool.False;
                }
            }
            return _activated == QUAMERABool.True;
        }

        /// <summary>
        /// Re-checks activation, so it does nothing while the feature is off.
        /// </summary>
        static void addPassage(DataConnectionMIVENIX v_dataConnection, int preEncID)
        {
            if (!activated(v_dataConnection))
                return;

            // COALESCE makes the first increment on a null counter store 1.
            v_dataConnection.Exec("update PRE_ENCAISSEMENT set NPASSAGE= COALESCE(NPASSAGE,0)+1 where id=" + preEncID.ToString());
        }
    }

    // fonctions communes aux deux types de calcul
    public class QuotientFamilialFunctions
    {
        /// <summary>
        /// True when the individual's regime has at least one tariff for the current year that is
        /// flagged to use the family quotient.
        /// </summary>
        public static bool individusHasTarifQuotient(int individu, DataConnectionMIVENIX v_dataConnection)
        {
            int count = v_dataConnection.SelectInt("select count(*) from individu i" +
                                                    " join TARIF t on t.regime = i.REGIME " +
                                                        " and t.ANNEE = (select ANNEECOURANTE from PARAMETRES_GENERAUX) " +
                                                        " and t.USE_QUOTIENT_FAMILIAL = 1" +
                                                    " where i.id = " + individu.ToString());
            return count > 0;
        }
    }

    public class QuotientFamilial : DataConnectedMIVENIX
    {
        #region Fields

        /// <summary>
        /// These static settings are shared by every instance and filled once by
        /// loadQuotientFamilialParams.
        /// </summary>
        public static bool useQuotientFamilialAide = false;
        public static bool useQuotientFamilialAideOGIL = false;
        public static bool useQuotientFamilialEtendue = false;

        public static bool useQuotientFamilialAideOGILCollege = false;
        public static bool useQuotientFamilialDateValidation = false;

        /// <summary>
        /// Set from the establishment's college flag in loadIndividu; it chooses between the two
        /// default tranche ids.
        /// </summary>
        public bool _isCollege = false;

        private int _individu;
        /// <summary>
        /// The individual's quotient id. -1 means it is not loaded; loadIndividu replaces -1 with a
        /// default tranche.
        /// </summary>
        public int QFIndiv = -1;
        /// <summary>
        /// Ticket tranche id. A value of 0 or below makes QFIndivTicket fall back to QFIndiv.
        /// </summary>
        public int _QFIndivTicket = -1;
        /// <summary>
        /// Per-individual amounts. They are only set by loadIndividu, which leaves them untouched
        /// when its query returns no row.
        /// </summary>
        public decimal montantRepasForfait = 0;
        public decimal montantRepasTicket = 0;
        public decimal montantBaseForfait = 0;
        public decimal montantBaseTicket = 0;
        public decimal aideTicketTCourant = 0;
        public decimal consommeTicketTCourant = 0;
        public decimal aideForfaitTCourant = 0;
        public decimal montantForfaitTCourant = 0;
        public string regimeOGIL = "";
        public static bool interneLimiterATarifBase = false;
        public static bool newCalculResa = false;


        /// <summary>
        /// -1 means the settings have not been loaded; any other value means they are loaded, and 1
        /// means the family quotient is enabled.
        /// </summary>
        static int _useQuotientFamilial = -1;
        static bool _aideOnPassageActive = false;
        public static int minQFIDTarifBaseTicket = 0;
        public static int minQFIDTarifBaseForfait = 0;
        public static decimal MT_MAX_INTERNE_TRANCHEJ = 0;

        /// <summary>
        /// Tranche ids used when an individual has no computed quotient, for lycée and college
        /// respectively.
        /// </summary>
        public static int defautQuotientID_J = 10;
        public static int defautQuotientID_J_College = 110;
        public static decimal tarifBaseTicket = 0;
        public static decimal tarifBaseForfait = 0;

        public static bool interneTarifLastYear = false;

        #endregion
        #region constructors

        /// <summary>
        /// The first instance in the process loads the static settings; later instances skip the
        /// load thanks to the guard.
        /// </summary>
        public QuotientFamilial(DataConnectionMIVENIX v_dataConnection)
            : base(v_dataConnection)
        {
            loadQuotientFamilialParams(v_dataConnection);
        }
        #endregion
        #region methods

        /// <summary>
        /// Loads the static configuration once. The useQuotientFamilialDefined guard stops any
        /// later reload, so settings changed in the database are not seen until restart.
        /// </summary>
        public static void loadQuotientFamilialParams(DataConnectionMIVENIX v_dataConnection)
        {
            if (useQuotientFamilialDefined)
                return;

            // Storing the converted bool replaces the -1 sentinel that useQuotientFamilialDefined
            // tests.
            useQuotientFamilial = false;

            try
            {
                // Aid is on when no PARAM_APPLI row lacks an aid designation; an empty table also
                // counts as on. A failing query is ignored and leaves aid off.
                useQuotientFamilialAide = v_dataConnection.SelectInt("select count(*) as N from PARAM_APPLI where QF_AIDE_DESIGNATION is null or  QF_AIDE_DESIGNATION = '' ") == 0;
                if (useQuotientFamilialAide)
                    useQuotientFamilial = true;
            }
            catch
            {
            }

            // Requires at least one PARAMETRES_GENERAUX row and reads the first. An empty table
            // fails here, because this line is outside any try.
            DataRow paramsGeneraux = v_dataConnection.Select("select * from PARAMETRES_GENERAUX").Rows[0];

            // The general flag is only read when aid has not already enabled the quotient.
            if (!useQuotientFamilial)
                useQuotientFamilial = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "USE_QUOTIENT_FAMILIAL", false);
            useQuotientFamilialEtendue = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "TARIFICATION_ETENDUE", false);
            useQuotientFamilialAideOGIL = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "USE_QUOTIENT_FAMILIAL_OGIL", false);

            // The OGIL mode forces both the quotient and aid on, whatever was read before.
            if (useQuotientFamilialAideOGIL)
            {
                useQuotientFamilial = true;
                useQuotientFamilialAide = true;
                useQuotientFamilialAideOGILCollege = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "OGIL_USE_COLLEGE", false);
            }

            interneTarifLastYear = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "interneTarifLastYear", false);

            useQuotientFamilialDateValidation = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "QUOTIENT_FAMILIAL_DATE", false);

            if (useQuotientFamilial)
            {
                // cette option est dépréciée car ceci devrait être hardcodé dans une fonction (lié à un projet en particulier
                interneLimiterATarifBase = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "OGIL_InterneLimited", false);

                // Tranche id 0 of the current year carries the base prices used as reference for
                // aid.
                tarifBaseTicket = v_dataConnection.SelectDecimal("select MONTANT_TICKET from QUOTIENT_FAMILIAL where id=0 and ANNEE = (select anneecourante from parametres_generaux)");
                tarifBaseForfait = v_dataConnection.SelectDecimal("select MONTANT from QUOTIENT_FAMILIAL where id=0 and ANNEE = (select anneecourante from parametres_generaux)");
                //on recherche les quotient supérieurs
                minQFIDTarifBaseTicket = v_dataConnection.SelectInt("select min(id) as minid from quotient_familial where annee = (select anneecourante from parametres_generaux) " +
                                                                    " and id <> 0 and montant_ticket > " + QUAMERAFirebird.ToSqlFloat((double)tarifBaseTicket));
                // Smallest non-zero tranche id priced above the base price. loadIndividu charges
                // tranches at or above it their own price, and gives tranches below it the base
                // price as reference.
                minQFIDTarifBaseForfait = v_dataConnection.SelectInt("select min(id) as minid from quotient_familial where annee = (select anneecourante from parametres_generaux)" +
                                                                    " and id <> 0  and montant > " + QUAMERAFirebird.ToSqlFloat((double)tarifBaseForfait));

                // The passage table must have an aide column for passage-level aid to be possible.
                _aideOnPassageActive = v_dataConnection.fieldExistsInTable("passage", "aide");

                // utilisé dans le cas où l'on a besoin du calcul à la fin des tickets et non au moment de la réservation en mode "aide sur passages"
                newCalculResa = QUAMERADataRow.getbool_ifNotNullAndExists(paramsGeneraux, "OGIL_newCalculResa", false);

                try
                {
                    // A missing table or column gives 0, which turns off the tranche J cap for
                    // interne boarders in loadIndividu.
                    MT_MAX_INTERNE_TRANCHEJ = v_dataConnection.SelectDecimal("select MT_MAX_INTERNE_TRANCHEJ from QUOTIENT_FAMILIAL_PARAMS ");
                }
                catch
                {
                    MT_MAX_INTERNE_TRANCHEJ = 0;
                }
            }
        }

        /// <summary>
        /// True once the settings have been loaded in this process.
        /// </summary>
        public static bool useQuotientFamilialDefined { get { return _useQuotientFamilial != -1; } }

        /// <summary>
        /// Stored as an int so the same field can also hold the not-loaded sentinel.
        /// </summary>
        public static bool useQuotientFamilial
        {
            get { return (_useQuotientFamilial == 1); }
            set
            {
                _useQuotientFamilial = QUAMERAConvert.boolToInt(value);
            }
        }


        /// <summary>
        /// Passage-level aid needs all three together: OGIL mode, the new reservation calculation,
        /// and the aide column on passage.
        /// </summary>
        public static bool aideOnPassageActive()
        {
            return useQuotientFamilialAideOGIL && newCalculResa && _aideOnPassageActive;
        }


        /// <summary>
        /// Exact, case-sensitive comparison with the two boarder regime codes.
        /// </summary>
        public static bool isInterne(string regime_OGIL)
        {
            return (regime_OGIL == "INTERNE") || (regime_OGIL == "INT-EXTERN");
        }
        /// <summary>
        /// Same test as isInterne, but only applies when the OGIL_InterneLimited setting is on.
        /// </summary>
        public static bool isInterneLimited(string regime_OGIL)
        {
            return (interneLimiterATarifBase && ((regime_OGIL == "INTERNE") || (regime_OGIL == "INT-EXTERN")));
        }

        /// <summary>
        /// Example: _QFIndivTicket 0 and QFIndiv 7 gives 7; _QFIndivTicket 4 gives 4.
        /// </summary>
        public int QFIndivTicket
        {
            get
            {
                if (_QFIndivTicket <= 0)
                    return QFIndiv;
                else
                    return _QFIndivTicket;
            }
        }

        public bool isCollege
        {
            get { return _isCollege; }
        }

        public bool individuHasQuotient
        {
            get { return QFIndiv > 0; }
        }

        /// <summary>
        /// Aid is the gap between the reference price and the charged ticket price. Example: base
        /// 3.50 and meal 1.20 give 2.30. A meal price of 0, or a base not above the meal price,
        /// gives 0.
        /// </summary>
        public decimal getAideTicket()
        {
            if (montantRepasTicket > 0 && montantBaseTicket > montantRepasTicket)
                return montantBaseTicket - montantRepasTicket;
            else
                return 0.0M;

        }


        /// <summary>
        /// Fills the per-individual amounts. It does nothing when the family quotient is disabled,
        /// so the fields keep their previous values.
        /// </summary>
        public void loadIndividu(int v_individu)
        {
            if (!useQuotientFamilial)
                return;

            _individu = v_individu;

            string sql = "";

            // In date-validation mode the quotient comes from QUOTIENT_FAMILIAL_INDIVIDU. The same
            // id is used for ticket and forfait, and no REGIME_OGIL or college column is selected.
            if (useQuotientFamilialDateValidation)
            {
                sql = "select qfi.quotient as qfi, qfi.quotient as QFID_TICKET, qf.montant_ticket as qfimontant_ticket, qf.montant as qfimontant, " +
                       " qf.montant_ticket as qftMONTANT_TICKET, qf.montant as qffMONTANT " +
                       " from QUOTIENT_FAMILIAL_INDIVIDU qfi " +
                       " join individu i on i.id = qfi.individu " 
                       + " join QUOTIENT_FAMILIAL qf on qf.id = qfi.QUOTIENT and qf.annee = (select anneecourante from parametres_generaux) " 
                       + " where qfi.individu = " + _individu.ToString()
                       ;

           }
           else
           {
                // May rewrite the stored quotient before the query below reads it, so the query
                // sees the corrected tranche.
                if (useQuotientFamilialAideOGIL)
                    checkQFIndividu();

                // Extended pricing uses inner joins through the regime and quotient-type mapping.
                // If any tranche or mapping is missing, no row comes back and the amounts stay
                // unchanged.
                if (useQuotientFamilialEtendue)
                {
                    sql = " SELECT DISTINCT  I.QUOTIENT_FAMILIAL as qfi  " +
                                     ", QF_I.montant_ticket qfimontant_ticket " +
                                     ", QF_I.montant qfimontant " +
                                     ", p.QFID_TICKET , qf_t.MONTANT_TICKET as qftMONTANT_TICKET, p.QFID_FORFAIT, qf_f.MONTANT as qffMONTANT " +
                                      (useQuotientFamilialAideOGIL ? " , R.REGIME_OGIL " : "") +
                                      (useQuotientFamilialAideOGILCollege ? " , e.OGIL_LYCEE0_COLLEGE1 " : "") +
                               " FROM GET_TRANCHE_OGILINDIVIDU(" + _individu.ToString() + ") p CROSS JOIN INDIVIDU i " +
                               "   INNER JOIN TARIF t on t.REGIME = i.REGIME and t.ANNEE =  (select anneecourante from parametres_generaux) " +
                               " and t.USE_QUOTIENT_FAMILIAL = 1 " +
                               "   INNER JOIN REGIME r on r.ID = i.REGIME " +
                               "  INNER JOIN REGIME_GFE_PELMENO GFEO ON GFEO.REGIME_PELMENO_ID = R.ID" +
                               " INNER JOIN REGIME_GFE_QF_TYPE GFE_QFT ON GFE_QFT.REGIME_ID = GFEO.REGIME_GFE_ID" +
                               " INNER JOIN QUOTIENT_FAMILIAL QF_I ON QF_I.QFTT_ID = GFE_QFT.QFTT_ID AND QF_I.ID = I.QUOTIENT_FAMILIAL and QF_I.annee = (select anneecourante from parametres_generaux)" +
                               " INNER JOIN QUOTIENT_FAMILIAL QF_F ON QF_F.QFTT_ID = GFE_QFT.QFTT_ID AND QF_F.ID = p.QFID_FORFAIT and QF_F.annee = (select anneecourante from parametres_generaux)" +
                               " INNER JOIN QUOTIENT_FAMILIAL QF_T ON QF_T.QFTT_ID = GFE_QFT.QFTT_ID AND QF_T.ID = p.QFID_TICKET and QF_T.annee = (select anneecourante from parametres_generaux)" +
                                   "   INNER JOIN ETABLISSEMENT e on e.id = i.etablissement " +
                               " WHERE i.id = " + _individu.ToString() + ";";
                }
                else
                {
                    // Left joins keep the row even when a tranche is missing for the current year;
                    // the missing amounts then come back null.
                    sql = "select distinct " +
                           "  i.QUOTIENT_FAMILIAL as qfi, qft.montant_ticket qftMONTANT_TICKET, p.QFID_TICKET, qff.MONTANT as qffMONTANT, qfi.montant_ticket qfimontant_ticket, qfi.montant qfimontant, p.QFID_FORFAIT " +
                        (useQuotientFamilialAideOGIL ? " , R.REGIME_OGIL " : "") +
                        (useQuotientFamilialAideOGILCollege ? " , e.OGIL_LYCEE0_COLLEGE1 " : "") +
                              " from GET_TRANCHE_OGILINDIVIDU(" + _individu.ToString() + ") p " +
                              " CROSS JOIN INDIVIDU i " +
                              "   join TARIF t on t.REGIME = i.REGIME and t.ANNEE =  (select anneecourante from parametres_generaux) " +
                                      " and t.USE_QUOTIENT_FAMILIAL = 1 " +
                              "   left join QUOTIENT_FAMILIAL qfi on qfi.id = i.QUOTIENT_FAMILIAL and qfi.annee = (select anneecourante from parametres_generaux) " +
                              "   left join QUOTIENT_FAMILIAL qft on qft.id = p.QFID_TICKET and qft.annee = (select anneecourante from parametres_generaux) " +
                              "   left join QUOTIENT_FAMILIAL qff on qff.id = p.QFID_FORFAIT and qff.annee = (select anneecourante from parametres_generaux) " +
                                  (useQuotientFamilialAideOGIL ? " left join REGIME r on r.ID = i.REGIME " : "") +
                                  (useQuotientFamilialAideOGILCollege ? " left join etablissement e on e.id = i.etablissement " : "") +
                              " where i.id = " + _individu.ToString();
                }
            
           }

            DataTable tbl = getDataConnection().Select(sql);

            // Only the first row is used; the query is DISTINCT but may still return several rows.
            if (tbl.Rows.Count > 0)
            {
                DataRow row = tbl.Rows[0];

                // QFIndiv is tested against -1 below to pick a default tranche.
                QFIndiv = QUAMERADataRow.getInt(row, "qfi");
                _QFIndivTicket = QUAMERADataRow.getInt(row, "QFID_TICKET");
                
                //on part sur les valeurs de l'individu
                montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "qfimontant_ticket"));
                // The individual's own tranche prices are the starting values.
                montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "qfimontant"));

                //on refait le test pour les valeurs calculées et non les valeurs de l'individu
                montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal_ifNotNull(row, "qftMONTANT_TICKET", montantRepasTicket));
                // The computed ticket and forfait tranches override the starting values whenever
                // their prices are not null.
                montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal_ifNotNull(row, "qffMONTANT", montantRepasForfait));

                // Date-validation mode does not select REGIME_OGIL, so regimeOGIL keeps its
                // previous value.
                if (useQuotientFamilialAideOGIL && !useQuotientFamilialDateValidation)
                    regimeOGIL = QUAMERADataRow.getString(row, "REGIME_OGIL");

                // Boarders are charged the forfait of their quotient id for the previous year; the
                // float result is converted to decimal.
                if (isInterneTarifRepasLastYear(regimeOGIL))
                    montantRepasForfait = (decimal)getTarifRepasForfaitLastYear();

                if (useQuotientFamilialAideOGILCollege)
                {
                    _isCollege = (QUAMERADataRow.getInt_CheckExists(row, "OGIL_LYCEE0_COLLEGE1") == 1);
                }

                // With no quotient, the individual falls back to tranche J: id 10, or 110 for a
                // college. Its prices are loaded only if that tranche exists for the current year.
                if (QFIndiv == -1)
                {
                    if (isCollege)
                        QFIndiv = defautQuotientID_J_College;
                    else
                        QFIndiv = defautQuotientID_J; //si QF non calculé (fiche morale vide ou autres cas) on part de la tranche J : préférable au 0€


                    tbl = getDataConnection().Select("select qf.montant_ticket, qf.montant from QUOTIENT_FAMILIAL qf " +
                                                 " where qf.annee = (select anneecourante from parametres_generaux) and id = " + QFIndiv.ToString());

                    if (tbl.Rows.Count > 0)
                    {
                        row = tbl.Rows[0];
                        montantRepasTicket = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "montant_ticket"));
                        montantRepasForfait = MIVENIX_Common.RoundCurrency(QUAMERADataRow.getDecimal(row, "montant"));
                    }
                }

                // A limited boarder pays the base ticket price, and base equals meal, so
                // getAideTicket returns 0. Otherwise, example: threshold 5, ticket tranche 3, meal
                // 1.20 gives base 3.50 (the tarifBaseTicket) and aid 2.30. Ticket tranche 7 gives
                // base = meal and aid 0.
                if (isInterneLimited(regimeOGIL))
                {
                    montantBaseTicket = tarifBaseTicket;
                    montantRepasTicket = tarifBaseTicket;
                }
                else
                    if (QFIndivTicket >= minQFIDTarifBaseTicket)
                    montantBaseTicket = montantRepasTicket;
                else
                    montantBaseTicket = tarifBaseTicket;

                // Same rule for the forfait, tested on QFIndiv rather than the ticket tranche.
                if (isInterneLimited(regimeOGIL))
                {
                    montantBaseForfait = tarifBaseForfait;
                    montantRepasForfait = tarifBaseForfait;
                }
                else
                    
                {
                    if (QFIndiv >= minQFIDTarifBaseForfait)
                    {
                        montantBaseForfait = montantRepasForfait;
                        // A boarder on the default tranche J has the forfait reference price
                        // capped at MT_MAX_INTERNE_TRANCHEJ, when that setting is positive.
                        if (MT_MAX_INTERNE_TRANCHEJ > 0 && isInterne(regimeOGIL) && (QFIndiv == defautQuotientID_J))
                            montantBaseForfait = MT_MAX_INTERNE_TRANCHEJ;
                    }
                    else
                        montantBaseForfait = tarifBaseForfait;
                }
            }
        }


        /// <summary>
        /// Price of the individual's current quotient id in the year before the current one.
        /// </summary>
        private float getTarifRepasForfaitLastYear()
        {
            return getDataConnection().SelectFloat("select montant " +
                                                   " from QUOTIENT_FAMILIAL q  " +
                                                   " join INDIVIDU i on i.QUOTIENT_FAMILIAL = q.id " +
                                                    " and annee= (select ANNEECOURANTE from PARAMETRES_GENERAUX) -1 " +
                                                    " where i.ID= " + _individu.ToString());
        }

        /// <summary>
        /// Delegates to isInterne alone, so the previous-year forfait in loadIndividu applies to
        /// every INTERNE and INT-EXTERN regime.
        /// </summary>
        bool isInterneTarifRepasLastYear(string regimeOGIL)
        {
            return isInterne(regimeOGIL);
        }

        /// <summary>
        /// Aligns the stored quotient of the individual with the forfait tranche returned by
        /// GET_TRANCHE_OGILINDIVIDU. It relies on _individu having been set first.
        /// </summary>
        void checkQFIndividu()
        {
            try
            {
                int forfaitID = 0;
                // If the procedure returns no row, nothing is changed.
                DataTable programs = getDataConnection().Select("select qfid_Forfait as qfid from GET_TRANCHE_OGILINDIVIDU(" + _individu.ToString() + ") ");
                if (programs.Rows.Count == 0)
                    return;
                forfaitID = QUAMERADataRow.getInt(programs.Rows[0], "qfid");

                // QFIndiv temporarily holds the stored value, so the log insert can record the
                // wrong value next to the right one.
                QFIndiv = getDataConnection().SelectInt("select i.QUOTIENT_FAMILIAL from INDIVIDU i where i.id = " + _individu.ToString());

                if (QFIndiv != forfaitID)
                {
                    try
                    {
                        // The write is done before logging. If the write or the log fails, the
                        // error is only printed and the method carries on.
                        getDataConnection().Exec("update INDIVIDU set QUOTIENT_FAMILIAL = " + forfaitID.ToString() + " where id = " + _individu.ToString());
                        // Logging only happens when the check query for OGIL_ERREUR_QF and
                        // individu returns a positive count.
                        if (getDataConnection().SelectInt(QUAMERAFirebird.fieldExistsInTable_sql("OGIL_ERREUR_QF", "individu")) > 0)
                        {
                            getDataConnection().Exec("insert into OGIL_ERREUR_QF (individu,jourheure,QFPasBon,qfbon,program,msg) " +
                                                 " values (" + _individu.ToString() + ",CURRENT_TIMESTAMP," +
                                                 QFIndiv.ToString() + "," + forfaitID.ToString() +
                                                 "," + DMISQLFormat.toSQL(QUAMERAFileNameFunctions.GetApplicationName()) + ",null)");
                        }
                    }
                    catch (Exception e)
                    {
                        QUAMERAConsole.WriteLine("Erreur checkQFIndividu : " + e.Message);
                    }

                    // The in-memory value follows the procedure even if the database update
                    // failed. loadIndividu later overwrites it with its query result.
                    QFIndiv = forfaitID;
                }
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur checkQFIndividu : " + e.Message);
            }

        }

        /// <summary>
        /// Needs loadIndividu to have run first, because it uses _individu and QFIndiv. It returns
        /// 0 without touching aideTicketTCourant when the quotient is disabled.
        /// </summary>
        public decimal CalculAidesTicket()
        {
            if (!useQuotientFamilial)
                return 0M;

            // An individual without a positive quotient gets no aid, and the stored aid is reset
            // to match.
            if (QFIndiv <= 0)
            {
                aideTicketTCourant = 0M;
                return 0M;
            }

            // Adds up the aid of every row returned by OGIL_CONSOMME_INDIVIDU for this individual,
            // then caches the total in aideTicketTCourant.
            string sql = " select sum(aides) as aides from OGIL_CONSOMME_INDIVIDU(" + _individu.ToString() + ")";
            aideTicketTCourant = getDataConnection().SelectDecimal(sql);

            return aideTicketTCourant;
        }
        #endregion

    }
}
