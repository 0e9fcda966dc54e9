/*
 * Runs the server side of one touch-panel connection: a subclass supplies the transport (stream,
 * command detection, buffer and file transfer) and this base class answers each command the panel
 * sends. ManageClient opens the stream, polls commandAvailable every 100 ms and hands each command
 * to treatCommand until QUIT, an IO error or the shared stop flag in ConnexionControl, then closes
 * the stream. treatCommand reads the request payload from the stream or through waitReceiveBuffer,
 * queries the CheckAccesModuleTouchPanel given to the constructor, and sends a result command
 * followed by its payload. After each command it records the reader ID and connection time, and
 * later commands reuse that reader ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QUAMERA;
using MIVENIX;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace TouchPanel
{
    /// <summary>
    /// Payload objects are serialized and deserialized directly on stream, between the subclass's
    /// sendCommand and sendBuffer calls, so openStream must assign stream before any command is
    /// treated.
    /// </summary>
    abstract class ManageClientBase
    {
        /// <summary>
        /// Result of treatCommand: quit ends the ManageClient loop, none keeps it polling.
        /// </summary>
        protected enum TreatCommandAction
        {
            none,
            quit
        }

        /// <summary>
        /// Peripheral record for this connection, null until a command ends with a nonzero reader
        /// ID; it is then created and registered in PeriphList.
        /// </summary>
        protected MIVENIX.TouchPanel _touchPanel = null;
        /// <summary>
        /// Last configuration received through GET_CONFIG; while it is null, connection info is
        /// saved with ModeleTouchPanel.unknown.
        /// </summary>
        protected TouchPanelCongig touchpanelConfig;
        protected CheckAccesModuleTouchPanel _checkAccesObj;
        /// <summary>
        /// Bytes go out in the order of the calls in treatCommand, mixing direct Serialize and
        /// WriteByte calls with the subclass send methods on this same stream.
        /// </summary>
        protected Stream stream;
        private DateTime _lastCommandTime = QUAMERA.QUAMERADateTime.dateZero();
        /// <summary>
        /// 0 means the reader is not known yet; GET_CONFIG and ASK_ACTION_TODO always overwrite it,
        /// while CHECK_ACCES and GET_COUNT_PASSAGE_READER set it only while it is still 0.
        /// </summary>
        protected int _readerID = 0;

        /// <summary>
        /// Returns NO_COMMAND when nothing has arrived, which makes ManageClient sleep 100 ms and
        /// poll again.
        /// </summary>
        protected abstract CheckAccesCommand.Command commandAvailable();
        protected abstract void sendCommand(CheckAccesCommand.Command command);
        /// <summary>
        /// Waits for the next buffer from the panel; commands use it for small payloads such as
        /// reader IDs, individual IDs and version numbers, decoded as UTF-8 decimal text.
        /// </summary>
        protected abstract byte[] waitReceiveBuffer();
        protected abstract void sendBigBuffer(byte[] buffer);
        protected abstract void sendBuffer(byte[] buffer);
        protected abstract void sendFile(string filename);
        protected abstract void receiveFile(string filename, int timeout_ms);
        protected abstract void openStream();
        protected abstract void closeStream();

        /// <summary>
        /// The access module supplies every database-backed answer (access checks, photos, lists,
        /// counts, reservations) for the whole life of the connection.
        /// </summary>
        public ManageClientBase(CheckAccesModuleTouchPanel v_checkAccesObj)
        {
            _checkAccesObj = v_checkAccesObj;
        }

        /// <summary>
        /// Once openStream has returned, every exit from the loop reaches closeStream: QUIT, the
        /// stop flag, or any exception, because the outer catch takes all exceptions.
        /// </summary>
        public virtual void ManageClient()
        {
            openStream();
            bool doRun = true;
            CheckAccesCommand.Command command = CheckAccesCommand.Command.NO_COMMAND;
            try
            {
                // The stop flag is read again on each pass, so a stop request is noticed after the
                // command in progress finishes or within one 100 ms poll, as long as it falls
                // inside the flag's five-second window.
                while (doRun && !ConnexionControl.stopAllClients)
                {
                    command = commandAvailable();
                    if (command != CheckAccesCommand.Command.NO_COMMAND)
                    {
                        // Any failure other than an IOException is only logged at Info level, and
                        // the loop goes on to the next command; an IOException reaches the outer
                        // handler and ends the connection.
                        try
                        {
                            if (treatCommand(command) == TreatCommandAction.quit) doRun = false;
                            else checkIfEndConnection();
                        }
                        catch (IOException ioExcp)
                        {
                            /// Erreur lecture socket --> on ferme la connexion
                            throw ioExcp;
                        }
                        catch (Exception ec)
                        {
                            DisplayMsg("Erreur commande " + command.ToString() + " - " + getClientInfos(), QUAMERAConsole.LogLevel.Info);
                        }
                    }
                    else
                    {
                        // Nothing pending: pause so an idle connection does not spin.
                        Thread.Sleep(100);
                    }
                }
                DisplayMsg("Fermeture d'une connexion " + getClientInfos(), QUAMERAConsole.LogLevel.Debug);
            }
            catch (Exception e)
            {
                DisplayMsg("Arrêt " + getClientInfos() + " - Erreur : " + e.Message, QUAMERAConsole.LogLevel.Info);
            }
            closeStream();
        }

        private void checkIfEndConnection()
        {
        }

        protected string getClientInfos()
        {
            return "TouchPanel " + _readerID.ToString() + " - " + getConnexionInfo();
        }

        /// <summary>
        /// Commands the switch does not list fall through it and only get the bookkeeping after the
        /// switch; a command that throws skips that bookkeeping, because the exception leaves the
        /// method.
        /// </summary>
        protected TreatCommandAction treatCommand(CheckAccesCommand.Command command)
        {
            TreatCommandAction retour = TreatCommandAction.none;
            // TEST_CONNEXION is left out of the receipt log; every other command is logged at
            // Analyse level.
            bool showCMDReceived = (command != CheckAccesCommand.Command.TEST_CONNEXION);
            if(showCMDReceived)DisplayMsg("<- Command : " + command.ToString(), QUAMERAConsole.LogLevel.Analyse);

            switch (command)
            {
                // Reads the badge request, asks the access module for the verdict, writes
                // CHECK_ACCES_RESULT then the result, and finally sends the result to a mirror
                // display if one is configured.
                case CheckAccesCommand.Command.CHECK_ACCES: // 3
                    {
                        SendCheckAccesInfo ca = new SendCheckAccesInfo();
                        ca.Deserialize(stream);
                        if (_readerID == 0) _readerID = ca.readerId;
                        DisplayMsg("1/ CheckAcces pour : " + ca.ToString(), QUAMERAConsole.LogLevel.Analyse);
                        if (ca.isBadgeNumClient) DisplayMsg("Badge passé = numéro de badge client",QUAMERAConsole.LogLevel.Warning);
                        CheckAccesInfos retourInfos = _checkAccesObj.checkAcces(ca);
                        if ((retourInfos.codeRetour == codeAcces.Resa_Obligatoire) || (retourInfos.codeRetour == codeAcces.No_resa_repas))
                            DisplayMsg(retourInfos.message, QUAMERAConsole.LogLevel.Warning);
                        // Debug-only delay before answering: for example, debugWaitCheckAcces_ms =
                        // 2000 holds the reply back two seconds. It is skipped when debug mode is
                        // off or the value is 0 or negative.
                        if (ServeurConfig.config.debugMode && (ServeurConfig.config.debugWaitCheckAcces_ms > 0))
                        {
                            DisplayMsg("1.1/ -> Attente " + ServeurConfig.config.debugWaitCheckAcces_ms.ToString() + " millisecondes ", QUAMERAConsole.LogLevel.Debug);
                            Thread.Sleep(ServeurConfig.config.debugWaitCheckAcces_ms);
                        }
                        DisplayMsg(DisplayMessageOnServeur.formatMessageAccesToDisplay(ca.readerId, retourInfos), QUAMERAConsole.LogLevel.Info);
                        if (retourInfos != null) DisplayMsg(" Npassage Repas : " + retourInfos.ToStringCompte(), QUAMERAConsole.LogLevel.Debug);
                        DisplayMsg("2/ -> command.CHECK_ACCES_RESULT " + retourInfos.ToString(), QUAMERAConsole.LogLevel.Analyse);
                        DisplayMsg("     ca.versionSerialisation = " + ca.getVersionSerialisation().ToString(), QUAMERAConsole.LogLevel.Analyse);

                        sendCommand(CheckAccesCommand.Command.CHECK_ACCES_RESULT); // 4
                        // Must come before Serialize so the reply uses the serialization version
                        // the panel sent in its request.
                        retourInfos.setVersionSerialisation(ca.getVersionSerialisation());
                        retourInfos.Serialize(stream);
                        dupliquerAffichageIfConfigurer(ca.readerId, retourInfos);
                        break;
                    }
                case CheckAccesCommand.Command.QUIT: // 2
                    {
                        retour = TreatCommandAction.quit;
                        break;
                    }
                // The panel sends its own configuration; the server stamps the current time, lets
                // loadTouchPanelConfigFromBase update it from the Lecteur_TouchPanel table, then
                // returns it after GET_CONFIG_RESULT. The configuration is sent back even if the
                // database load throws.
                case CheckAccesCommand.Command.GET_CONFIG: // 11
                    {
                        touchpanelConfig = new TouchPanelCongig();
                        touchpanelConfig.Deserialize(stream);
                        _readerID = touchpanelConfig.readerID;
                        DisplayMsg("Connexion lecteur " + _readerID.ToString() + " - " +getConnexionInfo() + " - Configuration : " + touchpanelConfig.ToString(),QUAMERAConsole.LogLevel.Warning);
                        try
                        {
                            touchpanelConfig.setcurrentDateTime(System.DateTime.Now);
                            _checkAccesObj.loadTouchPanelConfigFromBase(touchpanelConfig);
                            if (touchpanelConfig.DoMAJConfig) DisplayMsg("le Touchpanel " + _readerID.ToString() + " va être configuré avec les données de la base de données", QUAMERAConsole.LogLevel.Warning);

                        }
                        catch (Exception)
                        {
                            DisplayMsg("Impossible de charger / mettre à jour la configuration depuis la table Lecteur_TouchPanel", QUAMERAConsole.LogLevel.Warning);
                        }
                        sendCommand(CheckAccesCommand.Command.GET_CONFIG_RESULT); // 12
                        touchpanelConfig.Serialize(stream);
                        DisplayMsg("Lecteur " + _readerID.ToString() + " : Envoi configuration",QUAMERAConsole.LogLevel.Warning);
                        DisplayMsg("TouchpanelConfig.versionSerialisation = " + touchpanelConfig.getVersionSerialisation().ToString(), QUAMERAConsole.LogLevel.Analyse);
                        if (QUAMERAConsole.logLevel == QUAMERAConsole.LogLevel.Analyse) DisplayMsg("Complement : " + touchpanelConfig.complement, QUAMERAConsole.LogLevel.Analyse);
                        break;
                    }
                case CheckAccesCommand.Command.ASK_ACTION_TODO:
                    {
                        // The payload is the reader ID as decimal text, for example "12" sets
                        // _readerID to 12. A non-numeric payload throws, so the command is logged
                        // as failed and no reply is sent.
                        byte[] buffer = waitReceiveBuffer();
                        _readerID = int.Parse(Encoding.UTF8.GetString(buffer,0,buffer.Length));
                        List<CheckAccesCommand.Command> listActionCommands = GetActions();
                        if (listActionCommands != null)
                        {
                            // Each pending action goes out as a bare command, with NO_COMMAND
                            // entries skipped.
                            foreach (CheckAccesCommand.Command actionCommmand in listActionCommands)
                                if (actionCommmand != CheckAccesCommand.Command.NO_COMMAND)
                                {
                                    DisplayMsg("- Lecteur " + _readerID.ToString() + " : Commande envoyée :  " + actionCommmand.ToString(), QUAMERAConsole.LogLevel.Warning);
                                    sendCommand(actionCommmand);
                                }
                        }
                        // Covers a failed lookup (null), an empty list and a list holding only
                        // NO_COMMAND entries; in each of these cases exactly one NO_COMMAND is
                        // written.
                        if (listActionCommands == null || !listActionCommands.Exists(c => c != CheckAccesCommand.Command.NO_COMMAND)) sendCommand(CheckAccesCommand.Command.NO_COMMAND); // le TouchPanel attend une réponse
                        break;
                    }
                case CheckAccesCommand.Command.PHOTO: // 5
                    {
                        // PHOTO_RESULT is sent even when the ID does not parse or getPhoto throws;
                        // a null result is replaced by a one-byte buffer, so a reply always
                        // follows.
                        byte[] returnBuffer = null;
                        byte[] photo = waitReceiveBuffer();
                        string indiv_id = Encoding.UTF8.GetString(photo, 0, photo.Length);
                        try
                        {
                            returnBuffer = _checkAccesObj.getPhoto(int.Parse(indiv_id));
                        }
                        catch (Exception ex)
                        {
                            DisplayMsg("Error in getPhoto : " + ex.Message, QUAMERAConsole.LogLevel.Warning);
                        }
                        sendCommand(CheckAccesCommand.Command.PHOTO_RESULT); // 7
                        if (returnBuffer == null) returnBuffer = new byte[1];
                        sendBigBuffer(returnBuffer);
                        DisplayMsg("-> PHOTO envoyée - IndivID = " + indiv_id, QUAMERAConsole.LogLevel.Analyse);
                        break;
                    }
                case CheckAccesCommand.Command.LIST_INDIVIDU: // 8
                case CheckAccesCommand.Command.LIST_INDIVIDU_WITH_HAVEPHOTO: // 9
                    {
                        // The panel first sends the serialization version it wants, as text. If
                        // reading or parsing it fails, the value stays -1 and the list keeps its
                        // default version.
                        int versionSerialisation = -1;
                        try
                        {
                            byte[] versionBuffer = waitReceiveBuffer();
                            versionSerialisation = int.Parse(Encoding.UTF8.GetString(versionBuffer, 0, versionBuffer.Length));
                        }
                        catch { }
                        // The _WITH_HAVEPHOTO variant passes true as the first argument; the plain
                        // variant passes false.
                        ListIndividuInfo listIndiv = _checkAccesObj.getListIndividus(command == CheckAccesCommand.Command.LIST_INDIVIDU_WITH_HAVEPHOTO,null);
                        sendCommand(CheckAccesCommand.Command.LIST_INDIVIDU_RESULT); // 10
                        DisplayMsg("-> Envoi liste des individus (" + listIndiv.count.ToString() + " individus) en cours ...", QUAMERAConsole.LogLevel.Warning);
                        DisplayMsg("ListIndividu.VersionSerialisation = " + versionSerialisation.ToString(), QUAMERAConsole.LogLevel.Analyse);
                        if (versionSerialisation != -1) listIndiv.setVersionSerialisation(versionSerialisation);
                        
                        // Virtual so a subclass can change how the list is written; the default
                        // serializes it directly on stream.
                        listIndividuSerialize(listIndiv);
                        DisplayMsg("-> Liste des individus envoyée", QUAMERAConsole.LogLevel.Warning);
                        break;
                    }
                case CheckAccesCommand.Command.LOAD_MAJ : // 24
                    {
                        DisplayMsg("-> Envoi de la mise à jour ",QUAMERAConsole.LogLevel.Info);
                        DisplayMsg("-> ATTENTION : si le TouchPanel se bloque, veuillez relancer le serveur pour le débloquer, et relancer la MAJ", QUAMERAConsole.LogLevel.Warning);
                        sendMAJ();
                        break;
                    }
                case CheckAccesCommand.Command.SENDFILE: // 36
                    {
                        DisplayMsg("Reception d'un fichier ", QUAMERAConsole.LogLevel.Warning);
                        // The file is imported under the current _readerID, which is still 0 if no
                        // earlier command on this connection set it.
                        receiveFileFromClient(_readerID);
                        break;
                    }
                case CheckAccesCommand.Command.GET_COUNT_PASSAGE: // 16
                    {
                        // Uses the reader ID learned from earlier commands. The counter value is
                        // -1 when no default CompteurManager exists, and the reply is
                        // GET_COUNT_PASSAGE_RESULT followed by the CountPassage text.
                        MIVENIX.CountPassage cp = _checkAccesObj.getCountPassage(_readerID);
                        cp.countPassageOnCompteur = getCountfromCompteurOnTouchPanel();
                        sendCommand(CheckAccesCommand.Command.GET_COUNT_PASSAGE_RESULT); //17
                        sendString(cp.ToString());
                        DisplayMsg("Envoi compte passage : " + cp.ToString(), QUAMERAConsole.LogLevel.Debug);
                        break;
                    }
                case CheckAccesCommand.Command.GET_COUNT_PASSAGE_READER: // 33
                   {
                       byte[] BufferReaderID = waitReceiveBuffer();
                       int lecteurID = int.Parse(Encoding.UTF8.GetString(BufferReaderID, 0, BufferReaderID.Length));
                       if (_readerID == 0) _readerID = lecteurID;
                       // The database count uses the reader ID from the payload, but
                       // getCountfromCompteurOnTouchPanel still uses _readerID, which takes the
                       // payload ID only if it was 0.
                       MIVENIX.CountPassage cp = _checkAccesObj.getCountPassage(lecteurID);
                       cp.countPassageOnCompteur = getCountfromCompteurOnTouchPanel();
                       sendCommand(CheckAccesCommand.Command.GET_COUNT_PASSAGE_RESULT); //17
                       sendString(cp.ToString());
                       DisplayMsg("Envoi compte passage : " + cp.ToString(), QUAMERAConsole.LogLevel.Debug);
                       break;
                   }
                case CheckAccesCommand.Command.DELETE_NEXT_RESA: // 38
                    {
                        byte[] bufferTolleranceMN = waitReceiveBuffer();
                        int userID = int.Parse(Encoding.UTF8.GetString(bufferTolleranceMN, 0, bufferTolleranceMN.Length)); // le TouchPanel envoie l'individu
                        // The ID parsed from the payload is passed to deleteNextResa together with
                        // this connection's _readerID; the result is serialized after
                        // DELETE_NEXT_RESA_RESULT.
                        ResaDeletedInfos infosDeleted = _checkAccesObj.deleteNextResa(userID, _readerID);
                        sendCommand(CheckAccesCommand.Command.DELETE_NEXT_RESA_RESULT); //39
                        infosDeleted.Serialize(stream);
                        DisplayMsg(infosDeleted.ToString(), QUAMERAConsole.LogLevel.Warning);
                        break;
                    }
                case CheckAccesCommand.Command.MESSAGE: // 26
                    {
                        QUAMERAConsole.LogLevel msgType = QUAMERAConsole.LogLevel.Info;
                        byte[] buffer = waitReceiveBuffer();
                        // Free text from the panel, logged at Info level; no reply is sent.
                        DisplayMsg(QUAMERAConvert.bytesToString(buffer), msgType);
                        break;
                    }
                case CheckAccesCommand.Command.TEST_CONNEXION: // 27
                    {
                        // Replies ACK only; the bookkeeping after the switch still refreshes
                        // lastConnectedOK.
                        sendCommand(CheckAccesCommand.Command.ACK); // 1
                        DisplayMsg("test connexion : ",QUAMERAConsole.LogLevel.Analyse);
                        break;
                    }

                case CheckAccesCommand.Command.SAVE_PASSAGE_DONE: //28
                case CheckAccesCommand.Command.SAVE_PASSAGE_DONE_NO_REPONSE: //29
                    {
                        PassageInfos passageInfos = new PassageInfos();
                        passageInfos.Deserialize(stream);
                        // Both variants save the passage, but only SAVE_PASSAGE_DONE answers: one
                        // raw byte with no command before it. The cast keeps only the low byte of
                        // the code.
                        bool sandRetourCommand = (command == CheckAccesCommand.Command.SAVE_PASSAGE_DONE);
                        CheckAccesInfos ci = _checkAccesObj.savePassageDone(passageInfos);
                        if (sandRetourCommand) stream.WriteByte((byte)ci.codeRetour); // le TouchPanel lit un octet (getByte)
                        DisplayMsg(DisplayMessageOnServeur.formatPassageDoneToDisplay(passageInfos.readerID, ci, passageInfos), QUAMERAConsole.LogLevel.Info);
                        break;
                    }
                case CheckAccesCommand.Command.GET_INDIVIDU_INFOSSOLDE: //30
                    {
                        SendCheckAccesInfo ca = new SendCheckAccesInfo();
                        ca.Deserialize(stream);
                        DisplayMsg("1/ GET_INDIVIDU_INFOSSOLDE pour : " + ca.ToString(), QUAMERAConsole.LogLevel.Analyse);
                        IndivInfoSolde retourInfos = _checkAccesObj.getIndivInfoSolde(ca);
                        // Replies ACK then the serialized balance; an exception from
                        // getIndivInfoSolde is not turned into a reply here and propagates to
                        // ManageClient.
                        sendCommand(CheckAccesCommand.Command.ACK);
                        retourInfos.Serialize(stream);
                        DisplayMsg(" INDIVIDU INFOS SOLDE : " + retourInfos.ToStringDetail(),QUAMERAConsole.LogLevel.Warning);
                        break;
                    }
                case CheckAccesCommand.Command.SAVE_PRE_ENCAISSEMENT: //31
                    {
                        Encaissement encaissement = new Encaissement();
                        encaissement.Deserialize(stream);
                        if (_checkAccesObj.savePreEncaissement(encaissement)) sendCommand(CheckAccesCommand.Command.ACK);
                        else sendCommand(CheckAccesCommand.Command.NACK);
                        break;
                    }
                case CheckAccesCommand.Command.GET_INDIVIDU_INFOS:
                    {
                        SendCheckAccesInfo ca = new SendCheckAccesInfo();
                        ca.Deserialize(stream);
                        DisplayMsg("1/ GET_INDIVIDU_INFOS pour : " + ca.ToString(), QUAMERAConsole.LogLevel.Warning);
                        IndivInfoBase retourInfos = null;
                        string msgErr = "";
                        try
                        {
                            retourInfos = _checkAccesObj.getIndivInfos(ca);
                        }
                        catch (AccesException acE)
                        {
                            msgErr = acE.Message;
                        }
                        catch (Exception ex)
                        {
                            msgErr = ex.Message;
                        }
                        // Always answers in three parts: ACK, an IndivInfoBase (empty if the
                        // lookup threw), then the error text, which is empty on success.
                        sendCommand(CheckAccesCommand.Command.ACK);
                        if (retourInfos == null) retourInfos = new IndivInfoBase();
                        retourInfos.Serialize(stream);
                        //erreur
                        BinaryWriter bw = new BinaryWriter(stream);
                        // BinaryWriter.Write(string) writes the UTF-8 text after a 7-bit encoded
                        // length prefix, so an empty message is a single zero byte.
                        bw.Write(msgErr);
                        DisplayMsg("INDIVIDU INFOS : badge : " + ca.badge + " - " + retourInfos.NomPrenom + " : " + msgErr, QUAMERAConsole.LogLevel.Warning);
                        break;
                    }
                case CheckAccesCommand.Command.ENROLLER_BADGE:
                    {
                        // Reads a 4-byte little-endian individual ID, then a length-prefixed badge
                        // number string; the reply is ACK followed by the error text, empty when
                        // enrolment succeeded.
                        BinaryReader br = new BinaryReader(stream);
                        int individuId = br.ReadInt32();
                        string numBadge = br.ReadString();
                        string retourBadge = "";
                        try
                        {
                            _checkAccesObj.enrollerBadge(individuId, numBadge, ModeleBadge.ModeleKorrigo);
                            QUAMERAConsole.WriteLine("Enregistrement du badge Korrigo " + numBadge);
                            retourBadge = "";
                        }
                        catch (Exception ex)
                        {
                            retourBadge = ex.Message;
                            QUAMERAConsole.WriteLine("Erreur Enregistrement du badge Korrigo " + numBadge + " : " + retourBadge);
                        }

                        sendCommand(CheckAccesCommand.Command.ACK);
                        BinaryWriter bw = new BinaryWriter(stream);
                        bw.Write(retourBadge);

                        break;
                    }
                case CheckAccesCommand.Command.GET_INDIVIDU_RESA_INFOS: // 34
                    {
                        SendCheckAccesInfo ca = new SendCheckAccesInfo();
                        ca.Deserialize(stream);
                        IndividuResaInfos ir = _checkAccesObj.getIndividuResaInfos(ca);
                        // Replies ACK then the reservation information found for the badge in the
                        // request.
                        sendCommand(CheckAccesCommand.Command.ACK);
                        ir.Serialize(stream);
                        DisplayMsg("[" + _readerID.ToString() + "]Ouverture résa hebdo - Badge : " + ca.badge + " - " + ir.codeRetour.ToString() + " - " + (ir.individuInfos != null ? ir.individuInfos.NomPrenom : ""), QUAMERAConsole.LogLevel.Warning);
                        break;
                    } 
                case CheckAccesCommand.Command.SAVE_INDIVIDU_RESA: // 35
                    {
                        IndividuResaInfos ir = new IndividuResaInfos();
                        ir.Deserialize(stream);
                        // Fills in this connection's reader ID only when the panel left it unset,
                        // before saving; the saved result is returned after ACK.
                        ir.setLecteurIfNotSetted(_readerID);
                        DisplayMsg("[" + _readerID.ToString() + "]Sauvegarde résas individu : " + (ir.individuInfos != null ? ir.individuInfos.NomPrenom : ""), QUAMERAConsole.LogLevel.Warning);
                        IndividuResaInfos ca = _checkAccesObj.saveIndividuResa(ir);
                        sendCommand(CheckAccesCommand.Command.ACK);
                        ca.Serialize(stream);
                        break;
                    } 
                case CheckAccesCommand.Command.LOAD_FICHIER_BADGES: //37
                    {
                        DisplayMsg("Envoi du fichier des badges ", QUAMERAConsole.LogLevel.Warning);
                        sendFichierBadges();
                        break;
                    }
                case CheckAccesCommand.Command.LOAD_FICHIER_INDIVIDUS: //40
                    {
                        DisplayMsg("Envoi du fichier des individus ", QUAMERAConsole.LogLevel.Warning);
                        sendFichierIndividus();
                        break;
                    }
                
            }

            // Runs after every command that does not throw, QUIT included: it refreshes
            // lastConnectedOK, or creates and registers the peripheral the first time a reader ID
            // is known.
            if (_touchPanel != null)
            {
                _touchPanel.lastConnectedOK = System.DateTime.Now;
            }
            else
            {
                if(_readerID != 0)
                {
                    _touchPanel = new MIVENIX.TouchPanel(_readerID);
                    MIVENIX.PeriphList.addPeriph(_touchPanel);
                    _touchPanel.lastConnection = System.DateTime.Now;
                    _touchPanel.lastConnectedOK = System.DateTime.Now;
                }
            }

            // Connection info is pushed to the peripheral and to the database after each command,
            // and any failure is ignored. The base getConnexionInfo returns an empty string, so
            // only a subclass that overrides it stores anything.
            try
            {
                // ConnexionInfo à renseigner
                if (_touchPanel != null && getConnexionInfo() != "")
                {
                    _touchPanel.connexionInfo = getConnexionInfo();
                    if(_readerID != 0)_checkAccesObj.setConnexionInfo(_readerID, getConnexionInfo(), touchpanelConfig != null ? touchpanelConfig.modeleTouchPanel : ModeleTouchPanel.unknown);
                }
            }
            catch { }
            return retour;
        }

        /// <summary>
        /// Acts only when readerId equals IDLecteurADupliquer and a display IP is configured; it
        /// opens a new TCPClientTP for each result. Failures are only logged, and the panel's own
        /// reply has already been sent by then.
        /// </summary>
        private void dupliquerAffichageIfConfigurer(int readerId, CheckAccesInfos ca)
        {
            try
            {
                if (ServeurConfig.config.IDLecteurADupliquer == readerId &&
                    ServeurConfig.config.IPAfficheurDupliquer != string.Empty)
                {
                    QUAMERAConsole.WriteLine("Dupliquage affichage",QUAMERAConsole.LogLevel.Analyse);
                    TCPClientTP tcpAffichageDuplique = new TCPClientTP(ServeurConfig.config.IPAfficheurDupliquer);
                    tcpAffichageDuplique.sendCheckAccesResult(ca);
                }
            }
            catch (Exception ex)
            {
                QUAMERAConsole.WriteLine("Erreur dupliquer affichage : " + ex.Message);
            }
        }

        protected virtual void listIndividuSerialize(ListIndividuInfo listIndiv)
        {
            listIndiv.Serialize(stream);
        }
        /// <summary>
        /// Returns null when the lookup throws; the caller treats null like an empty list.
        /// </summary>
        private List<CheckAccesCommand.Command> GetActions()
        {
            try
            {
                return _checkAccesObj.getActionsToDo(_readerID);
            }
            catch { return null; }
            
        }

        /// <summary>
        /// -1 means no default counter manager exists.
        /// </summary>
        protected int getCountfromCompteurOnTouchPanel()
        {
            if (MIVENIX.CompteurManager.compteurManagerDefaut != null)
                return MIVENIX.CompteurManager.compteurManagerDefaut.getCountfromCompteurOnTouchPanel(_readerID);
            else return -1;
        }

        protected void sendString(string s)
        {
            byte[] bufferOut = Encoding.UTF8.GetBytes(s);
            sendBuffer(bufferOut);
        }

        /// <summary>
        /// Filters by enum order: the message is written only when its level compares less than or
        /// equal to ServeurConfig.config.loglevel.
        /// </summary>
        protected void DisplayMsg(string msg, QUAMERAConsole.LogLevel msgType)
        {
            if (msgType <= ServeurConfig.config.loglevel)
                QUAMERAConsole.WriteLine(msg,msgType);
        }
        protected virtual string getConnexionInfo()
        {
            return "";
        }

        /// <summary>
        /// Sends each file in the MAJ folder as a buffer holding its bare name, then the content
        /// through sendFile, with a 500 ms pause after each file; a final "nofile" buffer ends the
        /// list. An exception stops partway through, without "nofile", and is only logged.
        /// </summary>
        protected void sendMAJ()
        {
            try
            {
                string[] filesToSend = System.IO.Directory.GetFiles(QUAMERAFileNameFunctions.AddToApplicationPath(@"MAJ"));
                DisplayMsg("Envoi des fichiers du dossier MAJ", QUAMERAConsole.LogLevel.Warning);
                foreach (string completefilename in filesToSend)
                {
                    string filename = Path.GetFileName(completefilename);
                    DisplayMsg("- Envoi du nom fichier " + filename, QUAMERAConsole.LogLevel.Warning);
                    sendBuffer(Encoding.UTF8.GetBytes(filename));
                    DisplayMsg("- Envoi du fichier " + filename + " en cours ... (après SendBuffer)", QUAMERAConsole.LogLevel.Warning);
                    sendFile(completefilename);
                    Thread.Sleep(500);
                    DisplayMsg("-> fichier envoyé OK " + filename, QUAMERAConsole.LogLevel.Warning);
                }
                sendBuffer(Encoding.UTF8.GetBytes("nofile"));
                DisplayMsg("-> fin de MAJ (nofile envoyé)", QUAMERAConsole.LogLevel.Info);
            }
            catch (System.Exception ex)
            {
                DisplayMsg("Erreur envoi de la mise à jour " + ex.Message, QUAMERAConsole.LogLevel.Warning);
            }
        }
        /// <summary>
        /// The file name stays empty in the error message when createFichierBadges itself throws.
        /// </summary>
        protected void sendFichierBadges()
        {
            string filename = "";
            try
            {    
            filename = _checkAccesObj.createFichierBadges();
            sendFile(filename);
            Thread.Sleep(500);
            DisplayMsg("-> fichier envoyé OK " + filename, QUAMERAConsole.LogLevel.Warning);
            }
            catch (System.Exception ex)
            {
                DisplayMsg("Erreur envoi du fichier " + filename +  "  : " + ex.Message, QUAMERAConsole.LogLevel.Warning);
            }
        }

        protected void sendFichierIndividus()
        {
            string filename = "";
            try
            {
                filename = _checkAccesObj.loadFichierIndividus();
                sendFile(filename);
                Thread.Sleep(500);
                DisplayMsg("-> fichier envoyé OK " + filename, QUAMERAConsole.LogLevel.Warning);
            }
            catch (System.Exception ex)
            {
                DisplayMsg("Erreur envoi du fichier " + filename + "  : " + ex.Message, QUAMERAConsole.LogLevel.Warning);
            }
        }

        /// <summary>
        /// Stores the file under fichiers_envoyés_par_touchpanel in the application folder,
        /// allowing 120 s for the transfer. If it is a backup passage file, it imports the passages
        /// for readerID and moves the file into a secours_traités subfolder.
        /// </summary>
        protected void receiveFileFromClient(int readerID)
        {
            try
            {
                int timeout_ms = 120000;
                byte[] buffer = waitReceiveBuffer();
                // Non-printing characters are removed and Path.GetFileName keeps only the last
                // segment, so a name sent as "sub\log.txt" is saved as log.txt inside the receive
                // folder.
                string filename = Path.GetFileName(QUAMERAString.delNoPrintChar(Encoding.UTF8.GetString(buffer, 0, buffer.Length)));
                DisplayMsg("-> fichier en cours de reception ..........  : " + filename, QUAMERAConsole.LogLevel.Warning);
                string filepath = QUAMERAFileNameFunctions.AddToApplicationPath(QUAMERAFileNameFunctions.Concat("fichiers_envoyés_par_touchpanel", filename));
                if (!Directory.Exists(Path.GetDirectoryName(filepath))) Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                receiveFile(filepath, timeout_ms);
                DisplayMsg("-> fichier recu OK " + filename, QUAMERAConsole.LogLevel.Warning);
                DisplayMsg("-> fichier copié dans " + filepath, QUAMERAConsole.LogLevel.Warning);
                if (SaveSecoursFile.isSecoursFile(filename))
                {
                    SaveSecoursFile ssf = new SaveSecoursFile(new MIVENIX.DataConnectionMIVENIX());
                    ssf.savePassagesSecoursToDataBase(filepath, readerID);

                    string dossier = QUAMERAFileNameFunctions.Concat(Path.GetDirectoryName(filepath), "secours_traités");
                    if (!Directory.Exists(dossier)) Directory.CreateDirectory(dossier);
                    string nom = QUAMERAFileNameFunctions.Concat(dossier, filename);

                    // File.Move throws when the target already exists; the catch below only logs
                    // it, and the passages have already been imported by then.
                    File.Move(filepath, nom);
                }
            }
            catch (System.Exception ex)
            {
                DisplayMsg("Erreur de reception d'un fichier " + ex.Message, QUAMERAConsole.LogLevel.Warning);
            }
        }
    }
}
