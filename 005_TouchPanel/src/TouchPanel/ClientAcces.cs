/*
 * Wraps one connection object and forwards each server request to it under a single lock, so calls
 * from several threads reach the connection one at a time. Most methods only forward. checkBadge
 * and checkPass build the request themselves, and getActionToDo is answered only by stream
 * connections. Dispose releases the connection under the same lock, so it waits for any request in
 * progress.
 */
using System;
using QUAMERA;
using MIVENIX;

namespace TouchPanel
{
    /// <summary>
    /// Accès au serveur du touchPanel : transmet les demandes à la connexion
    /// (ClientSocket, ClientSerial ou ClientSecours) une demande à la fois
    /// </summary>
    public class ClientAcces : IDisposable
    {
        private ClientAccesInterface _client;
        /// <summary>
        /// Each request holds this lock for the whole call to the connection, so a slow reply
        /// blocks every other request meanwhile.
        /// </summary>
        private object _lock = new object();

        public ClientAcces(ClientAccesInterface v_client)
        {
            _client = v_client;
        }

        public CheckAccesInfos checkAcces(SendCheckAccesInfo infos)
        {
            lock (_lock)
            {
                return _client.checkAcces(infos);
            }
        }

        public CheckAccesInfos checkBadge(string badge, int readerID)
        {
            // Takes no lock itself, because checkAcces takes it.
            return checkAcces(new SendCheckAccesInfo(badge, readerID));
        }

        /// <summary>
        /// vérifie le mot de passe badge oublié d'un badge
        /// </summary>
        /// <returns>l'ID de l'individu si le mot de passe est bon, 0 sinon</returns>
        public int checkPass(string badge, string pass)
        {
            // A null or empty password is refused with 0 without contacting the server.
            if (pass == null || pass == "")
            {
                return 0;
            }
            // le serveur contrôle le mot de passe badge oublié avant de renvoyer l'individu
            SendCheckAccesInfo infos = new SendCheckAccesInfo(badge, TouchPanelCongig.config.readerID);
            infos.badgeOubliPass = pass;
            // getIndividuResaInfos takes the lock, so this method does not take it itself.
            IndividuResaInfos rep = getIndividuResaInfos(infos);
            // A null reply and a reply without individual data both return 0.
            if (rep == null || rep.individuInfos == null)
            {
                return 0;
            }
            return rep.individuInfos.ID;
        }

        public byte[] getPhoto(int individuID)
        {
            lock (_lock)
            {
                return _client.getPhoto(individuID);
            }
        }

        /// <summary>
        /// progress is handed to the connection, so it runs while the lock is held.
        /// </summary>
        public ListIndividuInfo getListIndividus(bool withHavePhotoInfo, ProgressDelegate progress)
        {
            lock (_lock)
            {
                return _client.getListIndividus(withHavePhotoInfo, progress);
            }
        }

        public CheckAccesCommand.Command getActionToDo(int readerID)
        {
            // Any connection that is not a ClientAccesStream gets NO_COMMAND without taking the
            // lock.
            ClientAccesStream stream = _client as ClientAccesStream;
            if (stream == null)
            {
                return CheckAccesCommand.Command.NO_COMMAND;
            }
            lock (_lock)
            {
                return stream.getActionToDo(readerID);
            }
        }

        public object getConfig(object v_current_config)
        {
            lock (_lock)
            {
                return _client.getConfig(v_current_config);
            }
        }

        public CountPassage getCountPassage(int v_readerID)
        {
            lock (_lock)
            {
                return _client.getCountPassage(v_readerID);
            }
        }

        /// <summary>
        /// waitReponse is passed through unchanged, and the connection decides whether to block for
        /// the reply.
        /// </summary>
        public codeAcces savePassageDone(PassageInfos v_passageInfos, bool waitReponse)
        {
            lock (_lock)
            {
                return _client.savePassageDone(v_passageInfos, waitReponse);
            }
        }

        public IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos)
        {
            lock (_lock)
            {
                return _client.getIndivInfoSolde(infos);
            }
        }

        public IndivInfoBase getIndivInfos(SendCheckAccesInfo infos)
        {
            lock (_lock)
            {
                return _client.getIndivInfos(infos);
            }
        }

        public IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo infos)
        {
            lock (_lock)
            {
                return _client.getIndividuResaInfos(infos);
            }
        }

        public IndividuResaInfos saveIndividuResa(IndividuResaInfos resaInfos)
        {
            lock (_lock)
            {
                return _client.saveIndividuResa(resaInfos);
            }
        }

        public ResaDeletedInfos deleteNextResa(int userID, int readerID)
        {
            lock (_lock)
            {
                return _client.deleteNextResa(userID, readerID);
            }
        }

        public bool savePreEncaissement(Encaissement v_encaissement)
        {
            lock (_lock)
            {
                return _client.savePreEncaissement(v_encaissement);
            }
        }

        public string enrollerBadge(int individu, string badgeToSave)
        {
            lock (_lock)
            {
                return _client.enrollerBadge(individu, badgeToSave);
            }
        }

        public void loadFichiersBadgesFromServeur()
        {
            lock (_lock)
            {
                _client.loadFichiersBadgesFromServeur();
            }
        }

        public string loadFichierIndividuFromServeur()
        {
            lock (_lock)
            {
                return _client.loadFichierIndividuFromServeur();
            }
        }

        public bool loadMAJ()
        {
            lock (_lock)
            {
                return _client.loadMAJ();
            }
        }

        public bool loadFiles()
        {
            lock (_lock)
            {
                return _client.loadFiles();
            }
        }

        public void sendFile(string path)
        {
            lock (_lock)
            {
                _client.sendFileToServeur(path);
            }
        }

        public void sendMessageToServeur(string msg)
        {
            lock (_lock)
            {
                _client.sendMessageToServeur(msg);
            }
        }

        public bool testConnexion()
        {
            lock (_lock)
            {
                return _client.testConnexion();
            }
        }

        public void sendQuit()
        {
            lock (_lock)
            {
                // Only sends the quit request and does not release the connection, which is left
                // to Dispose.
                _client.quit();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // Disposable connections are disposed. Other connections are only disconnected.
                if (_client is IDisposable)
                {
                    ((IDisposable)_client).Dispose();
                }
                else
                {
                    _client.disconnect();
                }
            }
        }
    }
}
