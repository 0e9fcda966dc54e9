/*
 * Listens on a TCP port for a restart request: the first connection accepted sets the stop-all and
 * restart flags in ConnexionControl and ends the listening. start runs listen on its own thread
 * and raises serveurStopped when it returns. stop sets the stop flag and stops the listener, which
 * makes a pending accept throw so the thread ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAMERA;
using TouchPanel;
using MIVENIX;

namespace QUAMERA
{
    class SocketRestartServeur
    {
        private bool run = false;
        TcpListener listener = null;
        Thread mainThread = null;
        /// <summary>
        /// Static, so every instance listens on the same port unless it is changed before start.
        /// </summary>
        public static int port = 4556;
        public EventHandler serveurStopped;

        public SocketRestartServeur()
        {}

        public void start()
        {
            run = true;
            mainThread = new Thread(
               () =>
               {
                   listen();
                   serveurEnd();
               });
            mainThread.Start();
            QUAMERAConsole.WriteLine("le serveur est démarré");
        }

        public void stop()
        {
            TouchPanel.ConnexionControl.stopAllClients = true;
            listener.Stop();
            run = false;
        }

        private void serveurEnd()
        {
            // Raised on the listening thread, not on the thread that called start.
            if (serveurStopped != null) serveurStopped(this,null);
        }

        private void listen()
        {
            try
            {
                TouchPanel.ConnexionControl.stopAllClients = false;
                run = true;
                IPAddress ipAd = Dns.Resolve("localhost").AddressList[0];
                ipAd = IPAddress.Any;
                QUAMERAConsole.WriteLine("SocketRestartServeur en écoute sur PORT : " + port.ToString());
                listener = new TcpListener(ipAd, port);
                listener.Start();
                TcpClient connectedClient = null;
                while (run)
                {
                    // Blocks until a client connects; the client only triggers the restart and
                    // nothing is read from it.
                    connectedClient = listener.AcceptTcpClient();
                    // Cleared at once so a single request ends the loop.
                    run = false;
                    QUAMERAConsole.WriteLine("Redémarrage de MIVENIXServeur demandé par : " + connectedClient.Client.RemoteEndPoint.ToString());
                    ConnexionControl.stopAllClients = true;
                    ConnexionControl.restartMIVENIXServeur = true;
                }
            }
            catch(Exception e)
            {
                QUAMERAConsole.WriteLine("Arrêt SocketRestartServeur : " + e.Message);
            }
            finally
            {
                try
                {
                    listener.Stop();
                }
                catch (Exception)
                { }
                QUAMERAConsole.WriteLine("SocketRestartServeur s''est arrété");
            }
        }
    }
}
