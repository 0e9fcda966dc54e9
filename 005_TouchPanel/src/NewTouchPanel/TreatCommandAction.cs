namespace MIVENIX.Status
{
    /// <summary>
    /// suite à donner après le traitement d'une commande reçue par le serveur du touchPanel
    /// </summary>
    public enum TreatCommandAction
    {
        none,
        quit,
        stopServer
    }
}
