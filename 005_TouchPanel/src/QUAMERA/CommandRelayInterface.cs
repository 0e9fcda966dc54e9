namespace QUAMERA
{
    /// <summary>
    /// Commande d'un relais : ouverture (temporisée ou non), fermeture, activation.
    /// </summary>
    public interface CommandRelayInterface
    {
        /// <summary>ouvre le relais pour le délai par défaut</summary>
        void openRelay();

        /// <summary>ouvre le relais pendant v_delay_ms ; si v_delay_ms &lt;= 0 le relais reste ouvert</summary>
        void openRelay(int v_delay_ms);

        void closeRelay();

        /// <summary>false : le relais ne répond plus aux ouvertures / fermetures</summary>
        void active(bool value);
    }
}
