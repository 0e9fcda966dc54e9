/*
 * Signals a server by opening a TCP connection to port 4556 at the given address, holding it for
 * one second and closing it; no data is sent or read.
 */
using System.Net.Sockets;
using System.Net;
using ClientMIVENIXCommon;
using QUAMERA;
using System.Windows.Forms;
using System.Threading;

namespace TouchPanel
{
    class ClientSocketServeurControl
    {
        const int serverPort_restart = 4556;
        TcpClient client;

        public static void restartServeur_static(string serverAddress)
        {
            ClientSocketServeurControl cs = new ClientSocketServeurControl();
            cs.restartServeur(serverAddress);
        }
        public void restartServeur(string serverAddress)
        {
            connect(serverAddress);
        }
        private void connect(string _serverIP)
        {
            client = new TcpClient();
            // An empty address throws IndexOutOfRangeException here.
            char c = _serverIP[0];
            // IPAddress.Parse accepts only a literal IP address, not a host name, and throws
            // otherwise.
            client.Connect(new IPEndPoint(IPAddress.Parse(_serverIP), serverPort_restart));
            // Keeps the connection open for a second before closing it.
            System.Threading.Thread.Sleep(1000);
            if (client != null)
            {
                try { client.Close(); }
                catch { }
            }
            client = null;
        }     
    }
}
