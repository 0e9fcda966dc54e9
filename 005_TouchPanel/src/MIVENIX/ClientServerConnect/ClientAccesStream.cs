/*
 * Client side of a request/response protocol over one shared Stream. Each public operation writes
 * a one-byte command code and then its arguments, which may be serialized objects, UTF-8 text
 * buffers or a BinaryWriter payload. It then waits for a one-byte reply code within a configured
 * timeout and, on the expected code, deserializes the answer from the same stream. Derived classes
 * supply the transport details through the abstract members: reading replies, framing buffers,
 * moving files and clearing leftovers. Most operations run endCommand in a finally block so the
 * next command starts from a clean stream even after an exception, and the update download loops
 * share the _stopLoadMAJ flag.
 */
using System;
using System.Text;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Classe de base pour les connexions ethernet et série
    /// </summary>
    public abstract class ClientAccesStream:ClientAccesInterface
    {
        /// <summary>
        /// Default reply wait for the parameterless getReponse overrides, 5000 ms; readable and
        /// writable through receiveTimeOut_ms.
        /// </summary>
        protected int _receiveTimeOut_ms=5000;
        /// <summary>
        /// Wait allowed for a photo transfer; a derived class can raise it in its constructor, as
        /// the serial client does with 120000.
        /// </summary>
        protected int _receiveTimeOutOnePhoto_ms=10000;
        /// <summary>
        /// Wait allowed for each file received during an update download, 120000 ms (two minutes);
        /// no property exposes it.
        /// </summary>
        protected int _receiveTimeOutMAJ_ms=120000;
       

        #region abstract methodes

        /// <summary>
        /// Reads one reply code from the server; each implementation picks its own default timeout.
        /// </summary>
        protected abstract CheckAccesCommand.Command getReponse();
        protected abstract CheckAccesCommand.Command getReponse(int timeOut_ms);
        /// <summary>
        /// Reads one raw byte that is not treated as a command code; savePassageDone casts it to
        /// codeAcces.
        /// </summary>
        protected abstract byte getByte(int timeOut_ms);
        
        
        /// <summary>
        /// Called in finally blocks after each exchange so unread reply bytes are not taken as part
        /// of the next command.
        /// </summary>
        protected abstract void endCommand();
        protected abstract void flushStream();
        /// <summary>
        /// Receives a large payload such as a photo; getPhoto treats a null result as no photo.
        /// </summary>
        protected abstract System.IO.MemoryStream receiveBigBuffer();

        /// <summary>
        /// Receives one framed buffer; the update loops read each file name this way.
        /// </summary>
        protected abstract byte[] waitReceiveBuffer();
        protected abstract byte[] waitReceiveBuffer(int timeOut_ms);
        protected abstract void receiveFile(string filename);
        protected abstract void sendFile(string filename);
        #endregion
        /// <summary>
        /// Commands and serialized objects are written here and replies are deserialized from it,
        /// so exchanges must not overlap.
        /// </summary>
        protected Stream stream;

        /// <summary>
        /// Every command starts with a single byte, the enum value cast to byte, so command codes
        /// must fit in 0..255.
        /// </summary>
        protected virtual void sendNewCommand(CheckAccesCommand.Command cmd)
        {
            byte[] bytes = new byte[1];
            bytes[0] = (byte)cmd;
            stream.Write(bytes, 0, 1);
        }

       
        #region properties

        /// <summary>
        /// Set by loadMAJ_stop and cleared at the start of loadMAJ and loadFiles. It is only tested
        /// between files, so a stop takes effect after the current file has been received.
        /// </summary>
        protected bool _stopLoadMAJ;
        public int receiveTimeOut_ms
        {
            get { return _receiveTimeOut_ms; }
            set { _receiveTimeOut_ms = value; }
        }
        public int receiveTimeOutOnePhoto_ms
        {
            get { return _receiveTimeOutOnePhoto_ms; }
            set { _receiveTimeOutOnePhoto_ms = value; }
        }
        #endregion
        #region ClientAccesInterface Membres

        /// <summary>
        /// Sends CHECK_ACCES and the serialized request, then builds a result on each handled path.
        /// On CHECK_ACCES_RESULT it returns the server's answer. On any other reply code it returns
        /// a copy seeded from the request and flagged Erreur_inconnue. On an AccesException it
        /// returns that exception's code and message. Other exceptions propagate after endCommand
        /// runs.
        /// </summary>
        public CheckAccesInfos checkAcces(SendCheckAccesInfo infos)
        {
            CheckAccesInfos rep = null;
            // This write happens before the try, so if it fails the exception propagates without
            // endCommand.
            sendNewCommand(CheckAccesCommand.Command.CHECK_ACCES);
            try
            {
                infos.Serialize(stream);
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.CHECK_ACCES_RESULT)
                {
                    rep = new CheckAccesInfos();
                    rep.Deserialize(stream);
                }
                else//pb communication
                {
                    // Seeded from the request rather than left empty, then flagged with the
                    // unknown-error code and a message.
                    rep = new CheckAccesInfos(infos);
                    rep.codeRetour = codeAcces.Erreur_inconnue;
                    rep.message = "Erreur de communication avec le serveur ";   
                }
            }
            catch (AccesException ex)
            {
                rep = new CheckAccesInfos();
                rep.codeRetour = ex.Code;
                rep.message = ex.Message;
            }
            finally
            {
                this.endCommand();
            }
            
            return rep;
        }

        /// <summary>
        /// Does nothing by default; the serial client overrides it to open its port.
        /// </summary>
        public virtual void connect()
        {

        }

        public virtual void disconnect()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual  CheckAccesInfos forcerRefus(int indivID, int v_readerID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Requests the individual list, with or without the photo-availability flags. The client's
        /// IndivInfoBase class version is sent first as UTF-8 text. Returns null when the reply is
        /// not LIST_INDIVIDU_RESULT.
        /// </summary>
        public virtual ListIndividuInfo getListIndividus(bool withHavePhotoInfo, QUAMERA.ProgressDelegate progress)
        {
            ListIndividuInfo rep = null;
            QUAMERAConsoleCE.addLineIfDebug2("Début ClientAccesStream.getListIndividus");
            if (withHavePhotoInfo)
            {
                sendNewCommand(CheckAccesCommand.Command.LIST_INDIVIDU_WITH_HAVEPHOTO);
            }
            else
            {
                sendNewCommand(CheckAccesCommand.Command.LIST_INDIVIDU);
            }
            try
            {
                //on envoie la version de classe
                this.sendBuffer(Encoding.UTF8.GetBytes(IndivInfoBase.getVersionClass().ToString()));
           

                if (getReponse(TouchPanelCongig.config.timeout_getListIndividu_ms()) == CheckAccesCommand.Command.LIST_INDIVIDU_RESULT)
                {
                    rep= listIndividuDeserialize(progress);
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// Hook that lets a transport change how the list is read; the serial client passes an
        /// extra true argument.
        /// </summary>
        protected virtual ListIndividuInfo listIndividuDeserialize(ProgressDelegate progress)
        {
            ListIndividuInfo rep;
            rep = new ListIndividuInfo();
            rep.Deserialize(stream, progress);
            return rep;
        }

        /// <summary>
        /// Sends PHOTO and the individual ID as decimal UTF-8 text; for example, ID 42 goes out as
        /// the two bytes '4','2'. Returns the received bytes, or null on another reply code or when
        /// no buffer comes back. ToArray copies the MemoryStream content before finally closes it,
        /// so the returned array stays valid.
        /// </summary>
        public virtual  byte[] getPhoto(int individuID)
        {
            byte[] rep = null;
            MemoryStream ms = null;
           
            try
            {
                sendNewCommand(CheckAccesCommand.Command.PHOTO);
                //------- envoyer le numero d'individu
                sendBuffer(Encoding.UTF8.GetBytes(individuID.ToString()));
                
                if (getReponse(TouchPanelCongig.config.timeout_getReponsePhoto_ms()) == CheckAccesCommand.Command.PHOTO_RESULT)
                {
                    ms = receiveBigBuffer();
                }
                if (ms != null)
                {
                    rep = ms.ToArray();
                }
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return rep;
        }

        /// <summary>
        /// The reply code itself is the answer, read with the default timeout.
        /// </summary>
        public virtual CheckAccesCommand.Command getActionToDo(int readerID)
        {
            sendNewCommand(CheckAccesCommand.Command.ASK_ACTION_TODO);
            sendBuffer(Encoding.UTF8.GetBytes(readerID.ToString()));
            return getReponse();
        }

        /// <summary>
        /// Sends a text message and awaits no reply.
        /// </summary>
        public void sendMessageToServeur(string msg)
        {
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.MESSAGE);
                this.sendBuffer(Encoding.UTF8.GetBytes(msg));
            }
            finally
            {
                this.endCommand();
            }
        }

        /// <summary>
        /// Downloads the badge file into badges.txt under the application path; the transport's
        /// receiveFile performs the transfer.
        /// </summary>
        public void loadFichiersBadgesFromServeur()
        {
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.LOAD_FICHIER_BADGES);
                string filename = TouchPanelCongig.addToApplicationPath("badges.txt");
                this.receiveFile(filename);
            }
            finally
            {
                this.endCommand();
            }
        }

        /// <summary>
        /// Same exchange for individus.txt. Returns the local path so the caller can read the file,
        /// and endCommand still runs after the return value is computed.
        /// </summary>
        public String loadFichierIndividuFromServeur()
        {
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.LOAD_FICHIER_INDIVIDUS);
                string filename = TouchPanelCongig.addToApplicationPath("individus.txt");
                this.receiveFile(filename);
                return filename;
            }
            finally
            {
                this.endCommand();
            }
        }

        /// <summary>
        /// Returns true only when the server answers ACK within 1500 ms. Any exception, including
        /// the timeout, yields false, and the cleanup in the catch is itself guarded, so no
        /// exception escapes this method.
        /// </summary>
        public bool testConnexion()
        {
            bool rep = false;
            try
            {
              
                this.sendNewCommand(CheckAccesCommand.Command.TEST_CONNEXION);
                if (getReponse(1500) == CheckAccesCommand.Command.ACK)
                {
                    rep = true;
                }
                // Called on the normal path; if it throws, the catch calls it once more inside its
                // own guard.
                endCommand();
            }
            catch 
            {
                try
                {
                    this.endCommand();
                }
                catch{ }
            }

            return rep;
        }

        /// <summary>
        /// With waitReponse, the reply byte is cast directly to codeAcces, so byte 3 becomes
        /// codeAcces value 3. Without it, NotDefined is returned. The 10000 ms wait is fixed here
        /// rather than read from the configuration.
        /// </summary>
        public codeAcces savePassageDone(PassageInfos v_passageInfos,bool waitReponse)
        {
            codeAcces result = codeAcces.NotDefined;
            try
            {
                if (waitReponse)
                {
                    this.sendNewCommand(CheckAccesCommand.Command.SAVE_PASSAGE_DONE);
                    v_passageInfos.Serialize(this.stream);
                     
                    result= (codeAcces) this.getByte(10000);
                }
                else
                {
                    // A separate command code tells the server to send no result byte, so none is
                    // read.
                    this.sendNewCommand(CheckAccesCommand.Command.SAVE_PASSAGE_DONE_NO_REPONSE);
                    v_passageInfos.Serialize(this.stream);
                }
            }
            finally
            {
                this.endCommand();
            }
            return result;
        }

        /// <summary>
        /// Sends DELETE_NEXT_RESA and the user ID as text. Returns the deleted reservation details
        /// on DELETE_NEXT_RESA_RESULT, otherwise null.
        /// </summary>
        public ResaDeletedInfos deleteNextResa(int userID,int readerID)
        {
            ResaDeletedInfos rep = null;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.DELETE_NEXT_RESA);

                this.sendBuffer(Encoding.UTF8.GetBytes(userID.ToString()));
        
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.DELETE_NEXT_RESA_RESULT)
                {
                    rep = new ResaDeletedInfos();
                    rep.Deserialize(stream);
                    
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// Returns the balance information when the reply within the check-access timeout is ACK,
        /// null on any other code.
        /// </summary>
        public IndivInfoSolde getIndivInfoSolde(SendCheckAccesInfo infos)
        {
            IndivInfoSolde rep = null;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.GET_INDIVIDU_INFOSSOLDE);
                infos.Serialize(stream);
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.ACK)
                {
                    rep = new IndivInfoSolde();
                    rep.Deserialize(stream);
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// After the individual data, the server appends a string. A non-empty one is thrown as an
        /// exception carrying the server's text, so the caller receives either data or an error.
        /// </summary>
        public IndivInfoBase getIndivInfos(SendCheckAccesInfo infos)
        {
            IndivInfoBase rep = null;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.GET_INDIVIDU_INFOS);
                infos.Serialize(stream);
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.ACK)
                {
                    rep = new IndivInfoBase();
                    rep.Deserialize(stream);
                    // BinaryReader.ReadString expects a 7-bit encoded length prefix; an empty
                    // string arrives as the single byte 0.
                    BinaryReader br = new BinaryReader(stream);
                    string resultSuplementaire = br.ReadString();
                    if (resultSuplementaire != "")
                    {
                        throw new Exception(resultSuplementaire);
                    } 
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// Same pattern as the other queries, ACK then deserialize; returns null when the reply is
        /// not ACK.
        /// </summary>
        public IndividuResaInfos getIndividuResaInfos(SendCheckAccesInfo infos)
        {
            IndividuResaInfos rep = null;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.GET_INDIVIDU_RESA_INFOS);
                infos.Serialize(stream);
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.ACK)
                {
                    rep = new IndividuResaInfos();
                    rep.Deserialize(stream);
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// Returns the reservation as the server sends it back after ACK, which may differ from the
        /// one sent; otherwise null.
        /// </summary>
        public IndividuResaInfos saveIndividuResa(IndividuResaInfos resaInfos)
        {
            IndividuResaInfos rep = null;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.SAVE_INDIVIDU_RESA);
                resaInfos.Serialize(stream);
                if (getReponse(TouchPanelCongig.config.timeout_checkAcces_ms) == CheckAccesCommand.Command.ACK)
                {
                    rep = new IndividuResaInfos();
                    rep.Deserialize(stream);
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
            
        }

        /// <summary>
        /// True only when the reply within the base timeout is ACK; no payload follows.
        /// </summary>
        public bool savePreEncaissement(Encaissement v_encaissement)
        {
            bool rep = false;
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.SAVE_PRE_ENCAISSEMENT);
                v_encaissement.Serialize(stream);
                CheckAccesCommand.Command cr = getReponse(TouchPanelCongig.config.timeout_getReponseBase_ms());
                rep = (cr == CheckAccesCommand.Command.ACK);
                
            }
            finally
            {
                this.endCommand();
            }
            return rep;
        }

        /// <summary>
        /// The payload is the individual ID as a 4-byte little-endian int, followed by the badge as
        /// a length-prefixed UTF-8 string. For example, ID 7 with badge "AB" writes 07 00 00 00 02
        /// 41 42. Returns the server's text after ACK, otherwise a fixed error message.
        /// </summary>
        public string enrollerBadge(int individu,string badgeToSave)
        {
            string rep = "";
            try
            {
                this.sendNewCommand(CheckAccesCommand.Command.ENROLLER_BADGE);
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(individu);
                writer.Write(badgeToSave);

                CheckAccesCommand.Command cr = getReponse(TouchPanelCongig.config.timeout_getReponseBase_ms());
                if (cr != CheckAccesCommand.Command.ACK)
                {
                    rep = "Erreur enregistrement";
                  
                }
                else
                {
                    BinaryReader reader = new BinaryReader(stream);
                    rep = reader.ReadString();
                }
            }
            finally
            {
                this.endCommand();
            }
            return rep;
            
        }

        /// <summary>
        /// Downloads update files into the MAJ folder. Each round reads a file name and then that
        /// file, and the server marks the end with the name nofile. Returns true when at least one
        /// file arrived. Any exception, including a rejected name, is logged and turned into false.
        /// </summary>
        public bool loadMAJ()
        {
            try
            {
                sendNewCommand(CheckAccesCommand.Command.LOAD_MAJ);
                string filename = "";

                int cptFile = 0;
                _stopLoadMAJ = false;
                do
                {
                    byte[] resultBytes = waitReceiveBuffer();
                    // Non-printable characters are stripped so stray control bytes neither reach
                    // the path nor break the comparison with nofile.
                    filename = QUAMERAString.delNoPrintChar(Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length));
                    QUAMERAConsoleCE.addLine("Début de reception du fichier " + filename);
                    //le répertoire doit exister - évite la ommtée d'exception de create       
                    Directory.CreateDirectory(TouchPanelCongig.addToApplicationPath("MAJ"));

                    if (filename != "nofile")
                    {
                        string fullfilename = TouchPanelCongig.addToApplicationPath("MAJ\\" + filename);
                        // Rejects a name whose resolved path lands outside MAJ. For example,
                        // ..\app.exe resolves to the application folder itself and is refused
                        // before anything is written.
                        if (!isInsideFolder(TouchPanelCongig.addToApplicationPath("MAJ"), fullfilename))
                        {
                            throw new IOException("Nom de fichier invalide : " + filename);
                        }
                        receiveFile(fullfilename);
                        QUAMERAConsoleCE.addLine("Fichier " + fullfilename + " reçu", QUAMERAConsoleCE.LogLevel.Info);
                        cptFile++;
                    }
                    else
                    {
                        QUAMERAConsoleCE.addLine("nofile recu ", QUAMERAConsoleCE.LogLevel.Info);
                    }   
                    
                }while (filename != "nofile" && !_stopLoadMAJ);
                // A stop after some files still counts as success; two files received and then a
                // stop gives true.
                return cptFile > 0;
            }
            catch  
            {
                QUAMERAConsoleCE.addLine("Erreur loadMAJ");
                return false;
            }
        }

        /// <summary>
        /// Same protocol and LOAD_MAJ command as loadMAJ, but files are saved into the download
        /// folder. Exceptions are not caught here, so a rejected name or a transfer failure reaches
        /// the caller.
        /// </summary>
        public bool loadFiles()
        {
            sendNewCommand(CheckAccesCommand.Command.LOAD_MAJ);
            string filename = "";
            int cptFile = 0;

            _stopLoadMAJ = false;
            do
            {
                byte[] resultBytes = waitReceiveBuffer();
                filename = QUAMERAString.delNoPrintChar(Encoding.UTF8.GetString(resultBytes, 0, resultBytes.Length));
                Directory.CreateDirectory(TouchPanelCongig.addToApplicationPath("download"));

                if (filename != "nofile")
                {
                    string fullfilename = TouchPanelCongig.addToApplicationPath("download\\" + filename);
                    if (!isInsideFolder(TouchPanelCongig.addToApplicationPath("download"), fullfilename))
                    {
                        throw new IOException("Nom de fichier invalide : " + filename);
                    }
                    receiveFile(fullfilename);
                    QUAMERAConsoleCE.addLine("Reception fichier " + fullfilename, QUAMERAConsoleCE.LogLevel.Info);
                    cptFile++;
                }
               
            } while (filename != "nofile" && !_stopLoadMAJ);
            return cptFile > 0;
        }

        /// <summary>
        /// Only sets the flag; a running download loop sees it after finishing its current file.
        /// </summary>
        public void loadMAJ_stop()
        {
            _stopLoadMAJ = true;
        }

        /// <summary>
        /// Compares full paths case-insensitively after appending a separator to the base, so a
        /// sibling folder does not count as inside. For example, base C:\app\MAJ\ accepts
        /// C:\app\MAJ\a.cab and rejects C:\app\MAJ2\a.cab.
        /// </summary>
        private static bool isInsideFolder(string folder, string fullfilename)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(fullfilename);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends QUIT without waiting for any reply.
        /// </summary>
        public virtual void quit()
        {
            sendNewCommand(CheckAccesCommand.Command.QUIT);
        }
       
        /// <summary>
        /// récupéfre la config depuis le serveur pour le poste courant
        /// </summary>
        /// <param name="v_current_config">infos sur le poste</param>
        /// <returns>config touchPanelConfig</returns>
        public virtual Object getConfig(Object v_current_config )
        {
            TouchPanelCongig serverConfig = null;
            sendNewCommand(CheckAccesCommand.Command.GET_CONFIG);
            // The argument must be a TouchPanelCongig, otherwise the cast throws. The command and
            // serialization happen before the try, so a failure there skips endCommand.
            TouchPanelCongig clientConfig = (TouchPanelCongig)v_current_config;
            clientConfig.Serialize(stream);
      
            try
            {
               
                // serverConfig stays null unless the reply within the configured timeout is
                // GET_CONFIG_RESULT.
                if (getReponse(TouchPanelCongig.config.timeout_GET_CONFIG_ms()) == CheckAccesCommand.Command.GET_CONFIG_RESULT)
                {
                    serverConfig = new TouchPanelCongig();
                    serverConfig.Deserialize(stream);
                }
            }
            finally
            {
                endCommand();
            }
            return serverConfig;
            
        }

        /// <summary>
        /// On GET_COUNT_PASSAGE_RESULT, reads one more buffer holding the counts as text and parses
        /// it with CountPassage.countPassageFromString; returns null on any other code.
        /// </summary>
        public virtual CountPassage getCountPassage(int v_readerID)
        {
           
            sendNewCommand(CheckAccesCommand.Command.GET_COUNT_PASSAGE_READER);
            sendBuffer(Encoding.UTF8.GetBytes(v_readerID.ToString()));
            if (getReponse(TouchPanelCongig.config.timeout_GET_COUNT_PASSAGE_ms()) == CheckAccesCommand.Command.GET_COUNT_PASSAGE_RESULT)
            {
                byte[] bytesResult = waitReceiveBuffer();
                string strResult = QUAMERAConvert.bytesToString(bytesResult);
                return CountPassage.countPassageFromString(strResult);
            }
            return null;
        }
       
        #endregion
        /// <summary>
        /// Writes the raw bytes with no length prefix or delimiter; the serial client overrides
        /// this to use its port's own sendBuffer.
        /// </summary>
        protected virtual void sendBuffer(byte[] buffer)
        {
            this.stream.Write(buffer, 0, buffer.Length);
        }



        #region Synchro

        /// <summary>
        /// Sends SENDFILE, then only the file name without its directory, then the contents through
        /// the transport's sendFile. No reply is read.
        /// </summary>
        public void sendFileToServeur(string path)
        {
            sendNewCommand(CheckAccesCommand.Command.SENDFILE);
            
            //envoi du nom de fichier
            string filename=Path.GetFileName(path);
            sendBuffer(Encoding.UTF8.GetBytes(filename));

            //envoi du fichier
            sendFile(path);
        }
        #endregion









        protected void displayMsg(string msg, QUAMERAConsoleCE.LogLevel logLevel)
        {
            QUAMERAConsoleCE.addLine(msg, logLevel);
        }

    }
}
