using System;
using System.Windows.Forms;
using MIVENIX;

using QUAMERA;

namespace TouchPanel
{
    // cette class est le serveur centrale qui traite les demandesde check d'acces 
    // TCP : Boucle qui cherche toute les X seconde s'il y a une nouvelle demande 
    // port série : attend un caractère du lecteur de badge

    // cette classe gére également le ou les compteurs actifs  
    internal class ServeurCheckAcces
    {
        /// <summary>
        /// Set by stop() so the serveurStopped handler can tell a requested shutdown from an
        /// unexpected one.
        /// </summary>
        private bool _stopCalled;
        private System.Threading.Timer _restartTimer;

        private ServeurSocket _serveurSocket;
        private MorphoQUAMERA.MorphoTCPServer _MorphoServeur;
        private QUAMERA.SocketRestartServeur _socketRestartServeur;
        private ManageLocalClient _serveurLocal;
        private MIVENIX.CompteurManager _compteurManager;

        public TouchPanel_action _touchPanel_action; 

        // liste contenant les au moins 1 objet par port com configuré
        private System.Collections.Generic.List<ServeurSerial>
         _serveurSerialList = new System.Collections.Generic.List<ServeurSerial>();
         
        /// <summary>
        /// Reads ServeurConfig.config throughout, so createFromXMLFile must have run first, or this
        /// throws NullReferenceException. Order: TCP server, restart timer, serial readers,
        /// counters, general params, then the action handler.
        /// </summary>
        public ServeurCheckAcces()
        {

            _stopCalled = false;
            
            // démarrage de serveur TCP-IP 
            if (ServeurConfig.config.manageTCP)
            {
                startServeurSocket(null);
            }

            // le timer programmable pour redémarrer le serveur régulièrement
            if (ServeurConfig.config.restartServerActivated)
            {
                _socketRestartServeur = new QUAMERA.SocketRestartServeur();
                _socketRestartServeur.start();
            }

            // teste la présence d'un lecteurSerial et démarre le thread associé
            // lecteur local via lecteur serial
            foreach (int com in ServeurConfig.config.getSerialReadersComNumbers())
                addServeurSerial(com);

            //// compteurs locaux via lecteur serial
            loadCompteurs();

            loadGeneralParamsFromBase();

            // Must stay before startChecking below, which uses _touchPanel_action.
            touchpanelAction_create();

            if (ServeurConfig.config.checkActions)
                _touchPanel_action.startChecking();
        }

        /// <summary>
        /// Has the TimerCallback signature so that serveurSocketIsStopped can schedule it directly.
        /// The state argument is not read.
        /// </summary>
        private void startServeurSocket(object state)
        {
            
            // démarrage du serveur d'écoute TCP
            _serveurSocket = new ServeurSocket();
            _serveurSocket.serveurStopped += serveurSocketIsStopped;
            // Because of the null test, the Morpho server is built only once, even when the
            // restart timer calls this method again.
            if (ServeurConfig.config.manageMorphoWave && _MorphoServeur == null)
            {
                _MorphoServeur = new MorphoQUAMERA.MorphoTCPServer();
                _MorphoServeur.MorphoTCPPort = ServeurConfig.config.MorphoTCPPort;
                _MorphoServeur.serveurStopped += MorphoServeurIsStopped;
            }
        }

        public void stop()
        {
            // Set before the socket is stopped, so that serveurSocketIsStopped, when it runs, does
            // not schedule an automatic restart.
            _stopCalled = true;

            if (_serveurSocket != null)
                _serveurSocket.stop();

            if (_MorphoServeur != null)
                _MorphoServeur.stop();

            foreach (ServeurSerial serveurSerial in _serveurSerialList)
                serveurSerial.stop();

            if (_compteurManager != null)
                _compteurManager.stop();
            
            if (_socketRestartServeur != null)
            _socketRestartServeur.stop();

            if (_touchPanel_action != null)
                _touchPanel_action.stopChecking();
        }

        // Un Timer ressuscite le serveur dans un certain delai lorsqu'il est éteint sans appel à stop()
        private void  serveurSocketIsStopped(object sender, EventArgs e)
        {
            if (_stopCalled==false )
            {
                // The delay is 7 s normally and 2 s when running from the IDE (executionFromEDI).
                // For example, 7 * 1000 = 7000 ms of due time.
                int wait_sec = 7;
                
                if(QUAMERADebug.executionFromEDI)
                    wait_sec = 2;

                // A period of -1 (Timeout.Infinite) makes the timer fire once. The callback then
                // builds a fresh ServeurSocket, which is watched by this same handler.
                _restartTimer = new System.Threading.Timer
                (startServeurSocket, null, wait_sec * 1000,
                 -1);
            }
            // Reset so that a requested stop suppresses only one restart. A later stop without
            // stop() will restart the server again.
            _stopCalled = false;
        }

        private void MorphoServeurIsStopped(object sender, EventArgs e)
        {
            QUAMERAConsole.WriteLine("Arrêt de MorphoServeur");
        }

        // démarrage des compteurs
        private void loadCompteurs()
        {
            try
            {
                //// les compteurs sont démarrés immédiatement après le check d'accès suivant le fichier de config
                System.Collections.Generic.List<MIVENIX.CompteurQUAMERA> compteurList = new System.Collections.Generic.List<MIVENIX.CompteurQUAMERA>();
                // The new counter configuration takes precedence. The legacy com/readers lists are
                // read only when useCompteurConfigNew is false, and only counters marked actif are
                // kept.
                if (ServeurConfig.config.useCompteurConfigNew)
                {
                    foreach (MIVENIX.CompteurConfig compteurConfig in
                        ServeurConfig.config.compteursConfigList.compteurs)
                        if (compteurConfig.actif)
                            compteurList.Add(new MIVENIX.CompteurQUAMERA(compteurConfig));
                }
                else if (ServeurConfig.config.getCompteursList().Count > 0)
                {
                    foreach (ServeurConfig.CompteurComReaders compteur in
                        ServeurConfig.config.getCompteursList())
                        if (ServeurConfig.config.compteurVirtuel)
                            compteurList.Add(new MIVENIX.CompteurQUAMERA(new MIVENIX.CompteurQUAMERADisplayOnControl("Compteur com" + compteur.com.ToString(), null), compteur.readers));
                        else
                           compteurList.Add(new MIVENIX.CompteurQUAMERA(new MIVENIX.CompteurQUAMERASerial(compteur.com), compteur.readers));                            
                    }

                //// démarrage effectif des compteurs
                if(compteurList.Count>0)
                {
                    foreach (MIVENIX.CompteurQUAMERA compteur in compteurList)
                        DisplayMsg("Compteur : " + compteur.ToString(), QUAMERAConsole.LogLevel.infoUser);
                    // The manager is created only when at least one counter was built. With no
                    // counters, _compteurManager stays null, which is why every method below tests
                    // it.
                    _compteurManager = new MIVENIX.CompteurManager(new MIVENIX.DataConnectionMIVENIX(), compteurList);
                    _compteurManager.start();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a counter failure does not abort the
                // constructor.
                DisplayMsg("Erreur au démarrage des compteurs : " + ex.Message, QUAMERAConsole.LogLevel.infoUser);
            }
        }

        private void loadGeneralParamsFromBase()
        {
            try
            {
                MIVENIX.GeneralParams.loadGeneralParams(new MIVENIX.DataConnectionMIVENIX());
            }
            catch (Exception Ex)
            {
                QUAMERAConsole.WriteLine("Erreur au chargement de 'GeneralsParams' : " + Ex.Message);
            }
        }

        // fonction de test qui teste le ou les compteurs
        public string testCompteurs()
        {
            if ((_compteurManager != null) && (_compteurManager.compteurList.Count>0))
                return _compteurManager.test();
            else
                return "Aucun compteur configuré";
        }

        // fonction de test qui teste le ou les compteurs
        public void testCompteurs(int count)
        {
            if (_compteurManager == null)
                return ;

            // A counter that throws is skipped, so the remaining counters still display the value.
            foreach(MIVENIX.CompteurQUAMERA compteur in _compteurManager.compteurList)
            {
                try
                {
                    compteur.displayCount(count);
                }
                catch
                {

                }
            }
        }


        // fonction de test qui teste le ou les compteurs
        public void compteursCheckCount()
        {
            if (_compteurManager != null)
                _compteurManager.checkCountForce() ;
        }


        // fonction de test qui teste le ou les compteurs
        public void compteursDisplayCountToConsole()
        {
            if (_compteurManager != null)
                _compteurManager.displayCompteToConsole();
        }

        // fonction de demande de comptage pour la synchro des réseaux compteurMesure
        public void comptagesCheckCount()
        {
            if (_compteurManager != null)
                _compteurManager.checkCountForce();
        }

        // event pour que le compteur present informe le badgeuse remote que le compteur vient de changer 
        // permet de faire des boucles de badgeage compteur remote 
        private event MIVENIX.CountChangeEventDelegate _OnCompteurCountChange;
        public void setOnCountChangeEvent(MIVENIX.CountChangeEventDelegate v_delegate)
        {
            // Has effect only once counters are running. With no manager the delegate is silently
            // dropped, so call it after construction.
            if (_compteurManager != null)
                _compteurManager.OnCountChange += v_delegate;
        }


        public TouchPanel_action touchPanel_action
        {
            get
            {
                if (_touchPanel_action == null)
                    touchpanelAction_create();
                return _touchPanel_action;
            }
        }

        public void touchpanelAction_create()
        {
            if (_touchPanel_action == null)
                _touchPanel_action = new TouchPanel_action(new MIVENIX.DataConnectionMIVENIX());
        }

        // ajoute un serveur serial à la liste des serveurs serveurSerial
        public void addServeurSerial(int comNumber)
        {
            _serveurSerialList.Add(new ServeurSerial(comNumber));
        }

        // affichage d'un texte en fonction du niveau de log
        protected void DisplayMsg(string msg, QUAMERAConsole.LogLevel msgType)
        {
            // A message is written only when its level does not exceed the configured loglevel.
            if (msgType <= ServeurConfig.config.loglevel)
                QUAMERAConsole.WriteLine(msg, msgType);
        }

        public void ThreadTest(bool value)
        {
            if (_compteurManager != null)
                _compteurManager.Threadtest(value);
        }

    }
}
