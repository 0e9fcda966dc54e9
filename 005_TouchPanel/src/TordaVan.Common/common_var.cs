/*
 * Shared lookups and settings. codeAccesStr turns a codeAcces value into its French label by
 * position. MIVENIXCommon exposes a process-wide instance holding two rounding flags read from an
 * ini file, plus the service designation table and null-date helpers. RoundCurrency depends on
 * LoadFromIniFile having run; before that ArrondiVrai is false and amounts are truncated. Service
 * lookups convert between a Service value and its label through the array index, so the enum order
 * and the array order must match.
 */
using System;
namespace MIVENIX
{
    public static class codeAccesStr
    {
        /// <summary>
        /// Indexed by the integer value of codeAcces, so entries must stay in enum order; inserting
        /// one shifts every later label. "Badge inactif" appears twice, so a label does not
        /// identify a single code.
        /// </summary>
        private static string[] _code = new string[] {  "Passage autorisé"
                                            ,"Droits épuisés"
                                            ,"Service fermé"
                                            ,"Mauvais jour"
                                            ,"Mauvaise heure"
                                            ,"Badge inconnu"
                                            ,"Badge invalide"
                                            ,"Individu suspendu"
                                            ,"Prestation interdite"
                                            ,"Badge usagé"
                                            ,"Deja passé"
                                            ,"Badge jetable interdit"
                                            ,"Tarif indisponible"
                                            ,"Badge inapplicable"
                                            ,"Parking complet"
                                            ,"Resa fermée"
                                            ,"Déjà réservé"
                                            ,"Résa obligatoire"
                                            ,"Lecteur occupé"
                                            ,"Badge non passé"
                                            ,"Touche inconnue"
                                            ,"Touche interdite"
                                            ,"Aucun article"
                                            ,"Erreur communication"
                                            ,"Résa max atteind"
                                            ,"Date résa dépassée"
                                            ,"Montant invalide"
                                            ,"Pas d'accés"
                                            ,"Hors horaire"
                                            ,"Quota semaine atteind"
                                            ,"Mauvais lecteur"
                                            ,"Pas de passage"
                                            ,"Refus autorisation"
                                            ,"Hors horaire prestation"
                                            ,"Lecteur inconnu"
                                            ,"No lecteur resa"
                                            ,"No resa repas"
                                            ,"Erreur inconnue"
                                            ,"Service inconnu"
                                            ,"Pas de réponse"
                                            ,"Badge inactif"
                                            ,"Badge notInit"
                                            ,"Lecteur fermé"
                                            ,"Autre refus"
                                            ,"Badge inactif"
                                            ,"Presence enregistrée"
                                            ,"NoAction"
                                            ,"Database non connectée"
                                            ,"DataBase erreur"
                                            ,"Erreur création passage"
                                            ,"session inconnue"
                                            ,"mot de passe inconnu"
                                            ,"fonction non traitée"
                                            ,"Badge technique"
                                            ,"Serveur non connecté"
                                            ,"Calendrier : pas acces"
                                            ,"Mot de passe non valide"
                                            ,"Nbr badge oublié dépassé"
                                            ,"Empreinte Refusée"
                                            ,"Peripherique non connecte"
                                            ,"Pré-encaissement interdit"
                                            ,"Plusieurs prestations"
                                            ,"Jour de Congé"
                                            ,"Quota prestation/jour atteint"
                                            ,"Impression ticket code barre"
                                            ,"Borne de consultation"
                                            ,"Annulation"
                                            ,"Acces interdit du groupe"
                                            ,"Acces interdit division"
                                            ,""};
        /// <summary>
        /// Casts the enum to int and indexes the array directly; a value outside the array bounds
        /// throws IndexOutOfRangeException instead of returning a default label.
        /// </summary>
        public static string toString(codeAcces v_code)
        {
            return _code[(int)v_code];
        }
    }
    public class MIVENIXCommon
    {
        /// <summary>
        /// Created when the type is first used; both rounding flags are false until LoadFromIniFile
        /// is called on this instance.
        /// </summary>
        public static MIVENIXCommon MIVENIX_Common = new MIVENIXCommon();
        public bool ArrondiVrai;
        public bool ArrondiVraiRemisePrincipe;

        public MIVENIXCommon()
        {

        }

        /// <summary>
        /// Eleven labels at indexes 0 to 10, read by position in both serviceFromString and
        /// serviceToString.
        /// </summary>
        public static string[] servicesDesignation = new string[]{"Non défini", "Restauration", "Produits", "Acces", 
            "Réservation", "Cafeteria", "Tout services", "Photocopie", "Boisson", "Foyer", "Retard"};

        /// <summary>
        /// Looks for section "General", then "general". When neither exists, both flags keep their
        /// previous values. Only the exact value "1" sets a flag true; any other returned value
        /// sets it false.
        /// </summary>
        public void LoadFromIniFile(string fileName)
        {
            QUAMERA.IniFile inifile = new QUAMERA.IniFile(fileName);
            string section = "General";
            if (!inifile.SectionExists(section))
                section = "general";
            if (inifile.SectionExists(section))
            {
                this.ArrondiVrai = inifile.GetValue(section, "ArrondiVrai") == "1";
                this.ArrondiVraiRemisePrincipe = inifile.GetValue(section, "ArrondiVraiRemisePrincipe") == "1";
            }
        }

        /// <summary>
        /// Math.Round on decimal uses banker's rounding by default: 2.345 becomes 2.34 and 2.355
        /// becomes 2.36.
        /// </summary>
        static decimal RoundCentime(decimal val)
        {
            return Math.Round(val, 2);
        }

        static decimal TruncCentime(decimal val)
        {
            // Scales to centimes, drops the fraction toward zero and scales back: 2.349 gives
            // 234.9, then 234, then 2.34; -2.349 gives -2.34.
            return Math.Truncate(val * 100) / 100;
        }

        /// <summary>
        /// Chooses by the flag loaded from the ini file: 1.999 gives 2.00 when ArrondiVrai is true
        /// and 1.99 when it is false.
        /// </summary>
        public decimal RoundCurrency(decimal val)
        {
            if (ArrondiVrai)
                return RoundCentime(val);
            else
                return TruncCentime(val);
        }
        
        public const string DuplexIniFileName = "duplex.ini";
        
        public static DateTime getNullDate()
        {
            // Zero ticks, equal to DateTime.MinValue.
            return new DateTime(0);
        }
        
        public static bool isNullDate(DateTime value)
        {
            // No DateTime has fewer than zero ticks, so this is true only for DateTime.MinValue;
            // CompareTo compares ticks and ignores Kind.
            return value.CompareTo(getNullDate()) <= 0;
        }

        public static Service serviceFromString(string designation)
        {
            // Exact, case-sensitive match through Array.IndexOf. For example, "Photocopie" is
            // found at index 7 and cast to Service; unknown text returns C_NoService.
            int idx = Array.IndexOf(servicesDesignation, designation);
            if (idx >= 0)
                return (Service)idx;
            else
                return Service.C_NoService;
        }

        public static string serviceToString(Service service)
        {
            // Indexes the array with the enum's integer value; any value outside 0 to 10 throws
            // IndexOutOfRangeException.
            return servicesDesignation[(int)service];
        }

    }
}
