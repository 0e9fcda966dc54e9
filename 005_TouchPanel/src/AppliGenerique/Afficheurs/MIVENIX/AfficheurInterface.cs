namespace MIVENIX
{
    /// <summary>
    /// Afficheur client (POS) : lignes de texte sur un port série.
    /// </summary>
    public interface AfficheurInterface
    {
    }
}
