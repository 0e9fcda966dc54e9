namespace MIVENIX
{
    /// <summary>
    /// Afficheur client (POS) : lignes de texte sur un port série.
    /// </summary>
    public interface AfficheurInterface
    {
        bool start();
        void stop();
        void sendLignes(string[] lines);
        void efface();
    }
}
