namespace MIVENIX
{
    /// <summary>
    /// Paramètres d'une imprimante série : port, vitesse, masques du ticket et du reçu.
    /// </summary>
    public class PrinterDriver
    {
        public int comNumber;
        public int serialBaudRate;
        public string[] mask;
        public string[] maskRecu;
    }
}
