/*
 * Looks up a person's balance information at a pre-payment kiosk and tracks the pre-payments saved
 * for them. A badge read or manual entry moves the state to checkingAccess and queues
 * startPreEncaissement on the thread pool. That worker connects if needed, fetches the
 * information, checks the photo, reports communication errors, and then returns the state to
 * waitingBadge. savePreEncaissement counts successful saves, and endPreEncaissement resets the
 * state and raises eventEndIndiv.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using QUAMERA;
using MIVENIX;
namespace TouchPanel
{
    using MIVENIX;

    public class TouchPanelClientBornePreEncaissement : TouchPanelClientObject
    {
        /// <summary>
        /// Starts at -1 and rises only after each successful save, so it reads 0 after the first
        /// save.
        /// </summary>
        private int _NPreEncaissement = -1;
        public event EventHandler eventEndIndiv;
        public int NPreEncaissement
        {
            get { return _NPreEncaissement; }
        }
        protected override void callCheckAccesAsynchrone(SendCheckAccesInfo CAInfo)
        {
            // Unpacks the info object into the overload below, which builds a fresh
            // SendCheckAccesInfo from these values.
            callCheckAccesAsynchrone(CAInfo.badge, CAInfo.readerId, CAInfo.isManuel, CAInfo.isBadgeNumClient);
        }

        /// <summary>
        /// fonction permettant d'appeler le thread serveur et d'attendre la
        /// réponse dès qu'une vérification d'accès est nécessaire
        /// </summary>
        protected override void callCheckAccesAsynchrone(String ident, int v_readerID, bool isManual, bool isBadgeNumClient)
        {
            setState(State.checkingAccess);
            doEventCheckingAcces();
            // Pumps pending UI messages so the checking-access state can be shown before the
            // lookup is queued.
            System.Windows.Forms.Application.DoEvents();
            WaitCallback operationIndividualInfoSolde = new WaitCallback(startPreEncaissement);
            SendCheckAccesInfo sci = null;
            if (isManual)
            {
                // For manual entry ident must be numeric; otherwise int.Parse throws here, on the
                // calling thread, before any work is queued.
                sci = new SendCheckAccesInfo(int.Parse(ident), v_readerID, true, false);
            }
            else
            {
                sci = new SendCheckAccesInfo(ident, v_readerID);
            }
            if (isBadgeNumClient)
            {
                sci.isFullBadgeNum = false;
            }
            // startPreEncaissement then runs on a pool thread, not the UI thread.
            ThreadPool.QueueUserWorkItem(operationIndividualInfoSolde, sci);
        }

        /// <summary>
        /// fonction passée au thread indépendant et traitant de la réponse
        /// serveur (thread applicatif)
        /// </summary>
        /// <param name="input">trame à envoyer</param>
        private void startPreEncaissement(Object input)
        {
            IndivInfoSolde s = null;
            try
            {
                // Connects lazily; if there is still no connection, the exception raised below is
                // handled as a disconnected server.
                if (clientAcces == null)
                {
                    connectToServer();
                    if (clientAcces == null)
                    {
                        throw new QUAMERACommunicationException("Le serveur ne répond pas");
                    }
                }

                SendCheckAccesInfo parameter = (SendCheckAccesInfo)input;
                s = (IndivInfoSolde)clientAcces.getIndivInfoSolde(parameter);
                // The server is marked connected only outside secoursMode.
                if (!TouchPanelCongig.config.secoursMode)
                {
                    this.setServerConnected(true);
                }
                // Photo failures are only logged, so the fetched information is still displayed.
                try
                {
                    if (s.ID != 0 && s.havePhoto())
                    {
                        this.checkPhoto(s);
                    }
                }
                catch (Exception ex)
                {
                    this.logError("Erreur photo : " + ex.Message);
                }
            }
            catch (QUAMERACommunicationException ex)
            {
                this.setServerConnected(false);
                this.logError(ex.Message);
                this.displayError("Serveur non connecté");
            }
            catch (Exception ex)
            {
                this.logError("Erreur  : " + ex.Message);
                this.displayError("Erreur  : " + ex.Message);
            }
            // Runs after every outcome above; s stays null when the lookup failed, and then only
            // the state is reset.
            try
            {
                if (s != null)
                {
                    this.displayIndivInfos(s);
                    setState(State.waitingBadge);
                }
                else
                {
                    setState(State.waitingBadge);
                }
            }
            catch (Exception ex)
            {
                this.displayMessage("Erreur  : " + ex.Message);
                setState(State.waitingBadge);
            }
        }
        public bool savePreEncaissement(Encaissement v_encaissement)
        {
           // The counter advances only when the server returns true.
           bool result = clientAcces.savePreEncaissement(v_encaissement);
           if (result)
               _NPreEncaissement++;
            return result;
        }
        public void waitUserResponse()
        {
            setState(State.waitUserReponse);
        }
        public void endPreEncaissement()
        {
            setState(State.waitingBadge);
            // Raised with null sender and arguments, and only when a handler is attached.
            if (eventEndIndiv != null)
            {
                eventEndIndiv(null, null);
            }
        }
    }
}
