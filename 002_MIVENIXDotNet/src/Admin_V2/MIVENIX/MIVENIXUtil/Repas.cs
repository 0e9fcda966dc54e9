namespace MIVENIX
{
    /// <summary>
    /// Table REPAS : noms des colonnes et identifiants des repas
    /// </summary>
    public static class Repas
    {
        public const string HeureDebutColumn = "heure_debut";
        public const string HeureFinColumn = "heure_fin";

        public enum RepasID
        {
            Midi = 2
        }
    }
}
