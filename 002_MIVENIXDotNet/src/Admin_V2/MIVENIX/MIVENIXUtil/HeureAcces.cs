namespace MIVENIX
{
    /// <summary>
    /// Table HEURE_ACCES : noms des colonnes
    /// </summary>
    public static class HeureAcces
    {
        public const string heureDebut = "heure_debut";
        public const string heureFin = "heure_fin";
    }
}
