/*
 * Declares a printer contract and the delegate for its paper-status event. The interface takes
 * ticket lines to print, supplies mask lines, and reports paper status either through a message or
 * by a synchronous or asynchronous check.
 */
namespace QUAMERA
{
    public delegate void paperStatutEventHandler(object sender, QUAMERAPaperStatutEventArgs statut);

    public interface IDMIPrint
    {
        void printTicket(string[] lines);
        string[] getMask();
        string[] getMaskRecu();
        QUAMERABool paperOK();
        string getpaperMessage();
        void stop();


        /// <summary>
        /// check paper in the printer
        /// </summary>
        void checkPaperStatutAsync();

        /// <summary>
        /// checkPaperStatut
        /// </summary>
        QUAMERAPaperStatut checkPaperStatutSync();

    }

}
