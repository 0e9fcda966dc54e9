/*
 * Serves touch-panel clients over TCP or a serial port. ServeurSocket accepts connections on a
 * background thread and gives each one its own access module and data connection. It then queues a
 * ManageTCPClient on the thread pool. ServeurSerial does the same for a single COM port. Both
 * client classes supply the transport primitives used by ManageClientBase: one-byte commands,
 * buffers, files, and stream open and close. The serial class also replaces the client loop
 * itself. Stopping clears run flags; for TCP it also stops the listener, which ends the accept
 * loop and raises serveurStopped.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;

using MIVENIX;
using QUAMERA;



namespace TouchPanel 
{
    // classe de gestion d'un client via TCP
    class ManageTCPClient : ManageClientBase
    {
        private TcpClient _CanalTcp;
        /// <summary>
        /// Sequence number given by the listener; the first client accepted gets 0.
        /// </summary>
        private int _NumClient;

        public ManageTCPClient(TcpClient v_CanalTcp, int v_NumClient, CheckAccesModuleTouchPanel v_checkAccesObj)
            : base(v_checkAccesObj)
        {
            _NumClient = v_NumClient;
            _CanalTcp = v_CanalTcp;
        }

        private Socket socket { get { return _CanalTcp.Client; } }

        public TcpClient CanalTcp
        {
            get
            {
                return _CanalTcp;
            }

            set
            {
                _CanalTcp = value;
            }
        }

        public int NumClient
        {
            get
            {
                return _NumClient;
            }

            set
            {
                _NumClient = value;
            }
        }
        /// <summary>
        /// Starts at the zero date, so the first call to ckeckConnection runs the check at once.
        /// </summary>
        private DateTime lastCheckConnection = QUAMERADateTime.dateZero();

        /// <summary>
        /// Runs the check at most once every 30 seconds, or every 10 seconds when launched from the
        /// IDE. The socket is briefly switched to non-blocking mode; it is polled, then a
        /// zero-length send is made. Any SocketException is rethrown as a plain Exception, and
        /// blocking mode is restored in finally.
        /// </summary>
        private void ckeckConnection()
        {
            int delaiCkeckSec = 30;
            if (QUAMERADebug.executionFromEDI) delaiCkeckSec = 10;
            if (QUAMERADateTime.timeElapsedSec(lastCheckConnection) > delaiCkeckSec)
            {
                lastCheckConnection = DateTime.Now;
                bool old_blocking = socket.Blocking;
                try
                {
                    socket.Blocking = false;
                    byte[] buffer_check = new byte[1];
                    // 	check encore si le client est connecté 
                    if (!socket.Poll(1, SelectMode.SelectRead)) // la méthode poll retourne true s'il a quelquechose à lire
                        QUAMERAConsole.WriteLine("Deconnecté ", QUAMERAConsole.LogLevel.debug);
                    // 0 pour pas de drapeau:
                    socket.Send(buffer_check, 0, SocketFlags.None);
                    QUAMERAConsole.WriteLine("Connected ", QUAMERAConsole.LogLevel.debug);
                }
                catch (SocketException se)
                {
                    // 10035 is WSAEWOULDBLOCK, which still throws, but with a message saying the
                    // client is connected. Every other code is reported as a lost connection, with
                    // the code shown.
                    if (se.NativeErrorCode.Equals(10035))
                    {
                        throw new Exception("Tj connecté mais erreur 10035 == WSAEWOULDBLOCK ");
                    }
                    else
                    {
                        throw new Exception("Le client n'est plus connecté (" + se.NativeErrorCode.ToString() + ")");
                    }
                }
                finally
                {
                    socket.Blocking = old_blocking;
                }
            }
        }

        /// <summary>
        /// Reads exactly one byte, and only when data is waiting, then casts it to the Command
        /// enum. Otherwise it returns NO_COMMAND, so the caller can poll without blocking.
        /// </summary>
        protected override CheckAccesCommand.Command commandAvailable()
        {
            if (socket.Connected && socket.Available > 0)
            {
                byte[] com = new byte[1];
                socket.Receive(com, 1, SocketFlags.None);
                return (CheckAccesCommand.Command)com[0];
            }
            else
                return CheckAccesCommand.Command.NO_COMMAND;
        }


        protected override void sendCommand(CheckAccesCommand.Command command)
        {
            byte[] id_commantout = new byte[1];
            // A command travels as one byte, so only enum values from 0 to 255 arrive intact.
            id_commantout[0] = (byte)command;
            _CanalTcp.Client.Send(id_commantout);
        }

        protected override byte[] waitReceiveBuffer()
        {
            return MIVENIXSocket.ReceiveBuffer(_CanalTcp.Client);
        }
        protected override void sendBigBuffer(byte[] buffer)
        {
            MIVENIXSocket.sendBigBuffer(_CanalTcp.Client, buffer);
        }
        protected override void sendBuffer(byte[] buffer)
        {
            MIVENIXSocket.SendBuffer(_CanalTcp.Client, buffer);
        }

        protected override void sendFile(string filename)
        {
            MIVENIXSocket.sendFile(_CanalTcp.Client, filename);
        }

        protected override void receiveFile(string filename, int timeout_ms)
        {
            MIVENIXSocket.receiveFile(_CanalTcp.Client, filename, timeout_ms);
        }

        /// <summary>
        /// Close errors are swallowed, so closing an already broken or closed socket does not
        /// throw.
        /// </summary>
        protected override void closeStream()
        {
            if (stream != null) { try { stream.Close(); } catch { } }
            if (socket != null) { try { socket.Close(); } catch { } }
        }

        protected override void openStream()
        {
            if (socket != null) stream = new NetworkStream(socket);
        }

        /// <summary>
        /// Returns the remote address as "ip:port", or an empty string when the endpoint can no
        /// longer be read.
        /// </summary>
        protected override string getConnexionInfo()
        {
            try
            {
                return CanalTcp.Client.RemoteEndPoint.ToString();
            }
            catch
            {
                return "";
            }
        }
    }

    // classe de gestion de connexion d'un client via port com
    class ManageSerialClient : ManageClientBase
    {
        MIVENIXSerialPort _comPort;
        /// <summary>
        /// Cleared by ServeurSerial.stop. The loop tests it only between polls, so stopping takes
        /// effect after the current command or the 50 ms sleep.
        /// </summary>
        internal bool run = true;
        public ManageSerialClient(MIVENIXSerialPort v_comPort, CheckAccesModuleTouchPanel v_checkAccesObj)
            : base(v_checkAccesObj)
        {
            _comPort = v_comPort;
        }


        /// <summary>
        /// Polls for one-byte commands and hands each to treatCommand. An exception inside a
        /// command is only logged and the loop carries on. An exception while polling breaks out of
        /// the loop. A quit result only logs a message and does not end the loop. The port is
        /// closed in finally on every exit.
        /// </summary>
        public override void ManageClient()
        {
            openStream();

            CheckAccesCommand.Command command = CheckAccesCommand.Command.NO_COMMAND;
            try
            {
                while (run)
                {
                    try
                    {
                        command = commandAvailable();

                        if (command != CheckAccesCommand.Command.NO_COMMAND)
                        {
                            try
                            {
                                if (treatCommand(command) == TreatCommandAction.quit)
                                    DisplayMsg("Arrêt " + getClientInfos(), QUAMERAConsole.LogLevel.log);
                            }
                            catch
                            {
                                DisplayMsg("Erreur commande " + command.ToString() + " - " + getClientInfos(), QUAMERAConsole.LogLevel.log);
                            }
                        }
                        else
                            Thread.Sleep(50);
                    }
                    catch (System.Exception ex)
                    {
                        DisplayMsg("Arrêt " + getClientInfos() + " - Erreur : " + ex.Message, QUAMERAConsole.LogLevel.log);
                        break;
                    }
                }
            }
            finally
            {
                DisplayMsg("Arrêt de gestion de " + getClientInfos(), QUAMERAConsole.LogLevel.log);
                closeStream();
            }
        }

        protected override byte[] waitReceiveBuffer()
        {
            return _comPort.waitReceiveBuffer();
        }
        protected override void sendBigBuffer(byte[] buffer)
        {
            _comPort.sendBigBuffer(buffer);
        }

        protected override void sendBuffer(byte[] buffer)
        {
            _comPort.sendBuffer(buffer);
        }

        protected override void sendFile(string filename)
        {
            _comPort.sendFile(filename);
        }

        protected override void receiveFile(string filename, int timeout_ms)
        {
            _comPort.receiveFile(filename, timeout_ms);
        }


        /// <summary>
        /// Non-blocking check: with nothing buffered it returns NO_COMMAND; otherwise it reads a
        /// single byte as the command.
        /// </summary>
        protected override CheckAccesCommand.Command commandAvailable()
        {
            if (_comPort.BytesToRead == 0)
                return CheckAccesCommand.Command.NO_COMMAND;
            else
            {
                byte[] com = new byte[1];
                _comPort.Read(com, 0, 1);
                return (CheckAccesCommand.Command)com[0];
            }
        }

        protected override void sendCommand(CheckAccesCommand.Command command)
        {
            byte[] id_commantout = new byte[1];
            id_commantout[0] = (byte)command;
            _comPort.Write(id_commantout, 0, 1);
        }

        protected override void closeStream()
        {
            _comPort.Close();
        }
        protected override void openStream()
        {
            // The port must be opened before BaseStream is read, because the shared stream field
            // comes from the open port.
            _comPort.Open();
            stream = _comPort.BaseStream;
        }

        public override string ToString()
        {
            if (_comPort != null)
                return _comPort.PortName;
            else
                return "Port com non défini";
        }

       /// <summary>
       /// Writes the list straight to the port's stream, using the arguments true and 2000.
       /// </summary>
       protected override void listIndividuSerialize(ListIndividuInfo listIndiv)
        {
            listIndiv.Serialize(stream, true, 2000);
        }

        protected override string getConnexionInfo()
        {
            if (_comPort != null)
                return _comPort.ToString();
            else
                return "";
        }
    }



    // classe exécutant des taches manuelles passées par l'interface 
    class ManageManualTask
    {
        protected CheckAccesModuleTouchPanel _checkAccesObj;
        /// <summary>
        /// Runs the same person-list export and import on demand, with no client connection
        /// involved.
        /// </summary>
        public ManageManualTask(CheckAccesModuleTouchPanel v_checkAccesObj)
        {
            _checkAccesObj = v_checkAccesObj;
        }

        public void listIndividusToTextFile(string filename)
        {
            ListIndividuInfo listIndiv = _checkAccesObj.getListIndividus(false, null);
            listIndiv.saveToTextFile(filename);
        }

        public ListIndividuInfo textFileToListIndividus(string filename)
        {
            ListIndividuInfo listIndiv = new ListIndividuInfo();
            listIndiv.loadFromTextFile(filename);
            return listIndiv;
        }
    }

    /***************************************************************/
    // classe de gestion du serveur touchpanel
    /***************************************************************/

    public class ServeurSocket
    {
        public ServeurSocket()
        {
            // The constructor starts listening straight away, so creating the object is enough to
            // run the server.
            start();

        }

        private int numClient;
        private bool run = false;

        public void start()
        {
            run = true;
            ConnexionControl.stopAllClients = false;
            // The thread runs listen and then serveurEnd, so serveurStopped fires however listen
            // ends.
            mainThread = new Thread(() => { listen(); serveurEnd(); });
            mainThread.Start();
            QUAMERAConsole.WriteLine("le serveur est démarré");
        }

        public void stop()
        {
            // Stopping the listener makes the blocking AcceptTcpClient throw. That exits the loop
            // in listen, which then reports the end. Clients already running see stopAllClients
            // set to true.
            ConnexionControl.stopAllClients = true;
            
            listener.Stop();
            run = false;
        }
        private Thread mainThread=null;
        private TcpListener listener=null;

        /// <summary>
        /// Raised on the listening thread with null event arguments, not on the thread that called
        /// stop.
        /// </summary>
        public System.EventHandler serveurStopped;

        private void serveurEnd()
        {
            if (serveurStopped != null) serveurStopped(this, null);
        }

        private void listen()
        {
            try
            {
                 // on repasse à vrai qaund on redémarre
                ConnexionControl.stopAllClients = false;
                run = true;
                IPAddress hostadd = Dns.Resolve("localhost").AddressList[0];
                // The server binds to all local interfaces.
                hostadd = IPAddress.Any;
                // Mode console seulement quand le port n'est pas standard
                if (SocketsParam.serverPort != 4555)
                    QUAMERAConsole.WriteLine("Serveur en écoute sur PORT : " + SocketsParam.serverPort);
                listener = new TcpListener(hostadd, SocketsParam.serverPort);
                listener.Start();// on démarre le service d'écoute
                TcpClient client = null;
                while (run)
                {
                    // bloquant tant qu'il n'y a pas de connexion :
                    client = listener.AcceptTcpClient();
                    QUAMERAConsole.WriteLine("Client connecté : " + client.Client.RemoteEndPoint.ToString(), QUAMERAConsole.LogLevel.inform);
                        CheckAccesModuleTouchPanel checkAccesObj;
                        // Each connection gets a new module and data connection, so clients share
                        // no database state. Its passage counter is set up before the client is
                        // queued. numClient++ hands out 0, 1, 2 and so on.
                        checkAccesObj = new CheckAccesModuleTouchPanel(new DataConnectionMIVENIXAndPhoto());

                        // gestion du compteur : 
                        checkAccesObj.initPassageCompteur(ServeurConfig.config.getlecteursIDInCount());

                        // lancement du thread de gestion :
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Service), new ManageTCPClient(client, numClient++, checkAccesObj));

                }
            }
            catch(Exception ex )
            {
                // The message from an accept cancelled by stop is not logged; any other error is.
                if (!ex.Message.Contains("WSACancelBlockingCall")) QUAMERAConsole.WriteLine("erreur " + ex.Message);
            }
            finally
            {
                // Stop is wrapped because the listener may be null if startup failed, or already
                // stopped by stop().
                try
                {
                    listener.Stop();
                }
                catch
                {
                }
                QUAMERAConsole.WriteLine("Le serveur s''est arrété");
            }
        }


        // méthode exécutée dans le thread client 
        public void Service(object infos)
        {
            // Exceptions from the client loop are logged with the reason. An end-of-client line is
            // logged in every case.
            ManageTCPClient client = infos as  ManageTCPClient;
            try
            {
                client.ManageClient();
            }
            catch (System.Exception ex)
            {
                QUAMERAConsole.WriteLine("Arrêt client " + client.ToString() + " : " + ex.Message, QUAMERAConsole.LogLevel.inform);
            }
            finally
            {
                QUAMERAConsole.WriteLine( "Arrêt client " + client.ToString(), QUAMERAConsole.LogLevel.inform);
            }
        }
    }


    // cette classe permet l'ouverture du port com, puis appelle ManageSerialClient pour gérer la connexion
    public class ServeurSerial
    {
        public ServeurSerial(MIVENIXSerialPort v_comPort)
            
        {
            // The port is not opened here; ManageClient opens it on the pool thread after service
            // starts.
            CheckAccesModuleTouchPanel checkAccesObj = new CheckAccesModuleTouchPanel(new DataConnectionMIVENIXAndPhoto());
               
            // gestion du compteur : 
            checkAccesObj.initPassageCompteur(ServeurConfig.config.getlecteursIDInCount());
       
            _client = new ManageSerialClient(v_comPort,checkAccesObj);
            ThreadPool.QueueUserWorkItem(new WaitCallback(service), _client);
        }
        /// <summary>
        /// Builds the port name from the number, so 3 gives "COM3".
        /// </summary>
        public ServeurSerial(int comNumber):this(new MIVENIXSerialPort("COM" + comNumber.ToString()))
        {   }

        private void service(object state) //gestion du service dans la thread
        {
            ManageSerialClient client = state as ManageSerialClient;
            QUAMERAConsole.WriteLine( "- " + client.ToString() + "  ouvert ");
            try
            {
                client.ManageClient();
            }
            catch (System.Exception ex)
            {
                QUAMERAConsole.WriteLine( "- Erreur gestion client port com  : " + ex.Message);
            }
            finally
            {
                QUAMERAConsole.WriteLine("Fin client " + client.ToString());
            }
        }

        private ManageSerialClient _client;

        /// <summary>
        /// Only clears the loop flag. The port is closed by the loop's finally once it sees the
        /// flag.
        /// </summary>
        public void stop()
        {
            _client.run = false;
        }
    }
}
