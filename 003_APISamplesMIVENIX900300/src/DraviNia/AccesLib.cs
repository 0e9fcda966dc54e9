/*
 * Defines the shared vocabulary of the access system: services, result codes, badge functions,
 * types and models, weekday numberings, the client-to-server access interface and network
 * timeouts. Several of these enums are converted to and from int, as BadgeTable and the
 * serializers do, so their numeric values are part of stored and transmitted data.
 */
using System.Net.Sockets;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Explicit service identifiers running without gaps from 0 to 11.
    /// </summary>
    public enum Service
    {
        C_NoService		= 0	,	// Selon la manière dont le module est appelé, certaines actions peuvent être inhibés (Ex : Accés, reservation ...)
		C_Restauration	= 1,
        C_Frais			= 2,
		C_Acces			= 3,
		C_Reservation	= 4,
		C_Cafeteria     = 5,
		C_TousServices  = 6,	// Consultation de Compte pour lecteurs CSV
        C_Photocopie    = 7,    // GCC avec Photocopie
        C_boisson       = 8,    // Frais Boisson      
        c_foyer    = 9,    // Frais Foyer
        c_retard      = 10,    // Retard
        c_serviceEnd = 11	// Fin de liste

    }

    // gestion du conteux de passage d'objet accèsinfos
    public enum States
    {
        Non_init,
        Non_Reponse,
        Reponse_OK,
        Non_actif
    };


    /// <summary>
    /// Access result codes: 0 grants passage, and higher values give refusal or status reasons.
    /// IndividuResaInfos and ResaInfos write these as int, so renumbering a value changes the
    /// meaning of data already serialized. NotDefined (69) is the starting value of
    /// ResaInfos.codeRetour.
    /// </summary>
    public enum codeAcces
    {
		Passage_Autorise		=0,
        Droits_Epuises		=1,
        Service_Ferme		=2,
        Mauvais_Jour		=3,
        Mauvaise_Heure		=4,
        Badge_Inconnu		=5,
        Badge_Invalide		=6,
        Individu_Suspendu		=7,
		PrestationInterdite	=8,
        Badge_Usage			=9,
        Deja_Passe			=10,
		Badge_Jet_Interdit	=11,
        Tarif_Indisponible	=12,
		Badge_Inapplicable	=13,
		Parking_Complet		=14,
        Resa_Fermee			=15,
        Deja_Reserve		=16,
        Resa_Obligatoire	=17,
        Lecteur_Occupe		=18,
        BadgeNonPasse		=19,
		Touche_Inconnue		=20,
		Touche_Interdite	=21,
        Aucun_Article       =22,
        Erreur_com          =23,
        Resa_max_Atteind    =24,
        DateResaDepassee    =25,
        Montant_Invalide    =26,
        Pas_acces           =27,
        Hors_Horaire        =28,
        Quota_Semaine       =29,
        Mauvais_Lecteur     =30,
        Pas_De_Passage      =31,
        Refus_Autorisation  =32,
        HorsHoraire_Prestation =33,
        Lecteur_inconnu     = 34,
        No_lecteur_resa     = 35,
        No_resa_repas       = 36,
        Erreur_inconnue     = 37,
        Service_inconnu     = 38,
        Pas_de_Reponse     = 39,
        Badge_Inactif = 40, 
        Badge_NotInit = 41,
        Lecteur_Ferme = 42,
        Autre_Refus = 43,
        BJ_Inactif = 44,
        PresenceSaved = 45,
        NoAction = 46,
        DatabaseNonConnecte = 47,
        DataBaseError = 48,
        ErreurCreatePassage = 49,
        session_inconnue = 50,
        passe_inconnu = 51,
        Non_traiter = 52,
        Badge_technique = 53,
        ServerNotConnected = 54,
        CalendrierNoAcces = 55,
        PasseNonValide = 56,
        NBadgeOubli = 57,
        EmpreinteRefus = 58,
        PeriphNotConnected = 59,
        PreEncaisseInterdit = 60,
        PrestationsMultiple = 61,
        Conge = 62,
        Quota_Prestation_jour = 63,
        Print_codeBarre = 64,
        Consultation = 65,
        Annulation = 66,
        Acces_interdit_groupe = 67,
        Acces_interdit_division = 68,

        NotDefined = 69

    };

    /// <summary>
    /// BadgeTable casts FONCTION_BADGES_TECH straight to this enum and uses FB_PassageClient when
    /// the column is null.
    /// </summary>
    public enum BadgeFonction
    {
        FB_Inconnue			= 0,
        FB_PassageClient	= 1,
        FB_LaisserPasser	= 2,
        FB_ForcerRefus		= 3,
        FB_CleControleAcces	= 4,
        FB_CleControleDebit	= 5,
        FB_CleControleReservation =6,
        FB_Compteur			= 7,
        FB_TicketPM			= 8,
        FB_EssaiOuverture   = 9,
        FB_AccesContinue	= 10,
        FB_Configuration	= 11,
        FB_Passagemanuel	= 12,
		FB_End				= 13	// Fin de listes
    };

    /// <summary>
    /// Sunday-based numbering from 0 to 6, the same values as .NET DayOfWeek.
    /// </summary>
    public enum JourSemaine_DDD_fr_dimanche0
    {
        dimanche = 0,
        lundi,
        mardi,
        mercredi,
        jeudi,
        vendredi,
        samedi
    };

    /// <summary>
    /// Monday-based numbering from 1 to 7, with Sunday last.
    /// </summary>
    public enum JourSemaine_DDD_fr_Lundi1
    {
        lundi = 1,
        mardi,
        mercredi,
        jeudi,
        vendredi,
        samedi,
        dimanche
    }


    /// <summary>
    /// Implicit values from 0 to 4; BadgeTable casts TYPE_BADGE to this enum, so the declaration
    /// order matches stored integers, and BadgeClient (0) is its default.
    /// </summary>
    public enum BadgeType
    {
        BadgeClient,
        BadgeJetable,
        BadgeTechnique,
        BadgeOubli,
        NoBadge
    };


    public enum ModeleTouchPanel
    {
        unknown,
        IOVU,
        dalranor,
        PCWindows
    }

    
    /// <summary>
    /// Explicit values from 0 to 17; ModeleEnd takes 18 and marks the end of the list.
    /// </summary>
    public enum ModeleBadge
    {
        ModeleCodeBarreQUAMERA 			=0,
        ModeleCartePuce 			=1,
        ModeleHandKey 				=2,
        ModeleDCN 					=3,
        ModeleProxQUAMERA 				=4,
        ModeleUnknown 				=5,
        ModeleCRIC 					=6,
        ModeleProxLattes            =7, 
        ModeleCodeBarreQUAMERA10 		=8,
        ModeleCodeBarreQUAMERA12 		=9,
        ModeleARD 					=10,
        ModeleSTID_LorraineMultipass=11,
        ModeleSTID_MyFare 			=12,	//MyFare des boutiques culturelles mais aussi Multipass des transports
        ModeleSTID_CarteJeuneMidiPyr=13,
        ModeleSYTEL					=14,
        STIDDecimal					=15,
        ModelebadgeNum				=16,
        ModeleKorrigo               =17,
        ModeleEnd 						            // fin des badges
    }

    public enum BadgeReaderType
    {
        unknown,
        barcode,
        prox,
        proxMyFare,
        prox_bi_techno,
        idcapt_korrigo

    };

    /// <summary>
    /// Pairs a site code with a badge number.
    /// </summary>
    public struct BadgeNumSite
    {
        public int codesite;
        public int badgeNum;
    }

    //interface client acces
    public interface ClientAccesInterface
    {
        /// <summary>
        /// Operations a reader client performs against the server: access checks, photos,
        /// individual lists, balances, reservations, pre-payments, badge enrolment, file and
        /// message transfer, and connection control. getListIndividus reports progress through the
        /// delegate it is given.
        /// </summary>
        CheckAccesInfos checkAcces(SendCheckAccesInfo infos);

        byte[] getPhoto(int individuID);

        ListIndividuInfo getListIndividus(bool withHavePhotoInfo, ProgressDelegate progress);

        CheckAccesInfos forcerRefus(int indivID, int vLecteurID);

        object getConfig(object v_current_config);

        CountPassage getCountPassage(int v_readerID);

        codeAcces savePassageDone(PassageInfos v_passageInfos, bool waitReponse);

        IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos);

        IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo infos);

        IndividuResaInfos saveIndividuResa(IndividuResaInfos resaInfos);

        ResaDeletedInfos deleteNextResa(int userID, int readerID);

        bool savePreEncaissement(Encaissement _encaissement);

        string enrollerBadge(int individu, string badgeToSave);

        void loadFichiersBadgesFromServeur();
        string loadFichierIndividuFromServeur();
        bool loadMAJ();

        bool loadFiles();

        void sendFileToServeur(string path);

        void sendMessageToServeur(string msg);

        bool testConnexion();
        void quit();
        void disconnect();

        IndivInfoBase getIndivInfos(SendCheckAccesInfo infos);
    }

    /// <summary>
    /// Signature for a function that performs an access check from the sent info and returns the
    /// result.
    /// </summary>
    public delegate CheckAccesInfos SendCheckAccesInfosDelegate(SendCheckAccesInfo _input);

    /// <summary>
    /// Timeouts in milliseconds. Serial variants are longer than their IP counterparts, for example
    /// receive 2000 against receive_serial 5000, and bulk transfers such as MAJ or one photo over
    /// serial allow 120000, which is two minutes.
    /// </summary>
    public static class TouchPanelTimeOut_ms
    {
        public const int test_connexion = 1500;
        public const int receive = 2000;
        public const int receive_serial = 5000;
        public const int send_serial = 3000;

        public const int receive_ack_IP = 1000;
        public const int receive_ack_serial = 2000;

        public const int receive_OnePhoto = 10000;
        public const int receive_OnePhoto_serial = 120000;

        public const int receive_MAJ = 120000;
        public const int receive_listIndividu_tcp = 120000;

        public const int receive_command_getReponse = 2000;
        public const int receive_command_getReponse_listIndividu = 60000;

        public const int checkAcces = 10000;
        public const int checkAccesMinValue = 4000;

        public const int getConfigTimeOut = 4000;
        public const int shortDatabaseRequete = 4000;

    }
}
