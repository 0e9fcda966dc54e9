/*
 * Runs a TCP server that receives reader control frames, checks access for each one and answers
 * with a display frame. The constructor starts a background thread running listen. listen accepts
 * connections, reuses one access-check module per remote IP, and hands each connection to the
 * thread pool as a ManageMorphoClient. Service then loops: it parses a frame, calls checkAcces,
 * writes the 0x51 reply and, if configured, mirrors the result to a second display. stop closes
 * the listener to unblock the accept loop, after which serveurStopped is raised on the listener
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Net;
using System.Net.Sockets;

using System.Windows.Forms;
using QUAMERA;
using MIVENIX;
using TouchPanel;

namespace MorphoQUAMERA
{
    class MorphoTCPServer
    {
        public bool started = false;
        public EventHandler serveurStopped;

        /// <summary>
        /// The flag is static, so one stop flag is shared by every server instance, and start
        /// resets it for all of them.
        /// </summary>
        private static bool _doStop = false;
        private static object _lockdoStop = new object();
        public static bool doStop
        {
            get { return _doStop; }
            set
            {
                lock (_lockdoStop)
                {
                    _doStop = value;
                }
            }
        }

        /// <summary>
        /// The property initializer runs before the constructor body, so the thread started there
        /// reads the configured port.
        /// </summary>
        public int MorphoTCPPort { get; set; } = TouchPanel.ServeurConfig.config.MorphoTCPPort;
        private Thread mainThread = null;
        TcpListener listener = null;

        /// <summary>
        /// Keyed by remote IP string and used only on the listen thread. One module serves every
        /// connection from the same IP, including concurrent ones.
        /// </summary>
        private Dictionary<String, CheckAccesModuleTouchPanel> _checkAccesModules = new Dictionary<string, CheckAccesModuleTouchPanel>();

        public MorphoTCPServer()
        {
            start();
        }

        public void start()
        {
            doStop = false;
            mainThread = new Thread(delegate()
            {
                listen();
                serveurEnd();
            });
            mainThread.Start();
        }

        public void stop()
        {
            // Stopping the listener first makes the blocking AcceptTcpClient throw, which ends
            // listen. Setting doStop alone would not wake the loop until another client connected.
            listener.Stop();
            doStop = true;
        }

        private void serveurEnd()
        {
            // Raised with null event args on the listen thread, after listen has returned.
            if (serveurStopped != null)
                serveurStopped(this, null);
        }

        private void listen()
        {
            try
            {
                started = true;
                doStop = false;

                IPAddress hostadd;
                List<IPAddress> AddressList = new List<IPAddress>(Dns.GetHostEntry(Dns.GetHostName()).AddressList);
                // The server binds to the first IPv4 address of the host rather than to all
                // interfaces. With no IPv4 address, the thrown exception is logged by the general
                // catch.
                hostadd = AddressList.Find(delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; });
                if( hostadd == null)
                {
                    throw new Exception("Aucune AddressFamily.InterNetwork a été trouvé.");
                }

                listener = new TcpListener(hostadd, MorphoTCPPort);

                listener.Start();
                QUAMERAConsole.WriteLine("Le End Point Serveur MorphoQUAMERA : " + listener.LocalEndpoint);
                TcpClient clientSocket = null;

                while (!doStop)
                {
                    clientSocket = listener.AcceptTcpClient();
                    String remoteIP = ((IPEndPoint)clientSocket.Client.RemoteEndPoint).Address.ToString();
                    QUAMERAConsole.WriteLine("Client connecté : " + remoteIP, QUAMERAConsole.LogLevel.INFO);
                    QUAMERADebug.writeLogFromlast("Client connecté : " + remoteIP);
                    CheckAccesModuleTouchPanel cA = null;
                    if (_checkAccesModules.ContainsKey(remoteIP))
                        cA = _checkAccesModules[remoteIP];
                    else
                    {
                        cA = new CheckAccesModuleTouchPanel(new DataConnectionMIVENIXAndPhoto());
                        QUAMERAConsole.WriteLine("Création d'un nouveau controlleur d'accès pour " + remoteIP);
                        _checkAccesModules.Add(remoteIP, cA);
                    }
                    // The ManageMorphoClient constructor runs its reader-ID database lookup here,
                    // on the accept thread, before the connection is queued.
                    ThreadPool.QueueUserWorkItem(Service, new ManageMorphoClient(clientSocket, cA));

                }
            }
            catch (SocketException ex)
            {
                QUAMERAConsole.WriteLine("Erreur , arrêt du serveur : " + ex.Message);

                // Interrupted is the error raised when stop closes the listener during
                // AcceptTcpClient.
                if (ex.SocketErrorCode == SocketError.Interrupted)
                    QUAMERAConsole.WriteLine("le serveur a été arrêté ");
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("WSACancelBlockingCall"))
                    QUAMERAConsole.WriteLine("erreur " + e.Message);
            }
            finally
            {
                try
                {
                    // listener is null if the failure happened before it was created; the empty
                    // catch absorbs the resulting exception.
                    listener.Stop();
                }
                catch
                {
                }
                QUAMERAConsole.WriteLine("Le serveur s''est arrété");
            }

            started = false;
        }


        public void Service(object infos)
        {

            ManageMorphoClient mgL = infos as ManageMorphoClient;
            // Each Read is handled as one complete frame, and the parser receives the whole
            // 50-byte buffer rather than only the i bytes just read.
            Byte[] bytes = new Byte[50];
            TcpClient clientSocket = mgL._CanalTcp;
            try
            {
                NetworkStream networkStream = clientSocket.GetStream();
                int i;

                // Read returns 0 when the reader closes its side, which ends the loop and closes
                // the socket.
                while ((i = networkStream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    Byte[] msgBack = null;
                    CheckAccesInfos res = null;
                    SendCheckAccesInfo info = null;
                    try
                    {
                        QUAMERAConsole.WriteLine("Recu hexa : {0}", System.BitConverter.ToString(bytes), QUAMERAConsole.LogLevel.DEBUG);

                        MorphoMessageClient con_mess = new MorphoMessageClient(bytes);

                        info = new SendCheckAccesInfo();
                        info.badge = con_mess.userID.ToString();
                        info.readerId = mgL._readerID;

                        QUAMERAConsole.WriteLine("Recu lecteur MorphoWave : " + info.readerId + " : {0}", con_mess.ToString(), QUAMERAConsole.LogLevel.INFO);
                        //Lecteur biométrie ne devrais pas envoyer d'identifiant à 0
                        if (info.badge == "0")
                            QUAMERAConsole.WriteLine("MorphoWave, Identifiant 0 recu. Recu hexa : {0}", BitConverter.ToString(bytes));

                        info.isFullBadgeNum = false;

                        res = (CheckAccesInfos)mgL._checkAccesObj.checkAcces(info);

                        QUAMERAConsole.WriteLine(DisplayMessageOnServeur.formatMessageAccesToDisplay(info.readerId, res));
                        String[] messageToDisplay = MorphoDisplayMessage.formatMessage(res);
                        // Only Passage_Autorise produces the ok display frame; every other return
                        // code is shown as refused.
                        msgBack = MorphoMessageServeur.getMsg51(res.codeRetour == codeAcces.Passage_Autorise, messageToDisplay);

                    }
                    catch (Exception e)
                    {
                        QUAMERAConsole.WriteLine("QUAMERA : Format du message recu incorrect " + e.Message);
                        // Parse or check errors still produce a reply, so the reader receives a
                        // refused display frame with the error text.
                        msgBack = MorphoMessageServeur.getMsg51(false, "Erreur " + e.Message);
                    }

                    networkStream.Write(msgBack, 0, msgBack.Length);
                    QUAMERADebug.writeLogFromlast("4/ apres write");
                    // Mirroring runs after the reply is written, so a slow or failing second
                    // display does not delay the reader's answer.
                    if (info != null)
                        dupliquerAffichageIfConfigurer(info.readerId, res);
                }

                clientSocket.Close();

            }
            catch (Exception e)
            {
                try
                {
                    clientSocket.Close();
                }
                catch
                {
                }
                QUAMERAConsole.WriteLine("Erreur client : " + e.Message);
            }
            finally
            {
                QUAMERAConsole.WriteLine("Arrêt client ", QUAMERAConsole.LogLevel.DEBUG);
            }
            QUAMERADebug.writeLogFromlast("5/ fin service");
        }
        private void dupliquerAffichageIfConfigurer(int readerId, CheckAccesInfos ca)
        {
            try
            {
                // Mirrors only for the one configured reader ID and only when a display IP is set;
                // errors are logged and not passed on.
                if (ServeurConfig.config.IDLecteurADupliquer == readerId
                    && ServeurConfig.config.IPAfficheurDupliquer != String.Empty)
                {
                    QUAMERAConsole.WriteLine("Dupliquage affichage", QUAMERAConsole.LogLevel.INFO);
                    TCPClientTP tcp = new TCPClientTP(ServeurConfig.config.IPAfficheurDupliquer);
                    tcp.sendCheckAccesResult(ca);
                    tcp = null;
                }
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("Erreur dupliquer affichage : " + e.Message);
            }
        }
    }

    /// <summary>
    /// Bundles one accepted connection with its access-check module and the reader ID resolved from
    /// the remote IP.
    /// </summary>
    class ManageMorphoClient
    {
        public CheckAccesModuleTouchPanel _checkAccesObj;
        public TcpClient _CanalTcp;
        public int _readerID = 0;

        public ManageMorphoClient(TcpClient tcpClient, CheckAccesModuleTouchPanel cA)
        {
            _checkAccesObj = cA;
            _CanalTcp = tcpClient;
            _readerID = getReaderID();
        }

        private int getReaderID()
        {
            try
            {
                string stmp = _CanalTcp.Client.RemoteEndPoint.ToString();
                // The endpoint text has the form address:port and the listener accepts only IPv4,
                // so the part before the first colon is the address.
                string ip = stmp.Split(':')[0];
                int readerID = _checkAccesObj.SelectInt("Select id from LECTEUR where IP = " + DMISQLFormat.toSQL(ip));
                return readerID;
            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine("ERREUR getReaderID : " + e.Message);
                // Any lookup error gives reader ID 0, and the mirroring check later compares that
                // value against the configured reader ID.
                return 0;
            }
        }

    }
}
