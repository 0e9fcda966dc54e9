/*
 * Sends one-byte commands to a touch-panel server on TCP port 4556. Each public send opens a new
 * connection, writes the command byte, writes `QUIT` and closes the connection, so no connection
 * is held between calls. The network stream is created lazily over the current socket and is reset
 * together with the client in `CloseSocket`.
 */
using System;
using System.Net.Sockets;
using MIVENIX;
using QUAMERA;
using System.Net;


namespace TouchPanel
{
    public class TCPClientTP
    {
        TcpClient client;
        const int port = 4556;
        NetworkStream _stream;

        public static void sendOneCommand(MIVENIX.CheckAccesCommand.Command cmd, string IP)
        {

            TCPClientTP cli = new TCPClientTP(IP); ;
            cli.sendCommand(cmd);
            cli = null;
        }

      

        /// <summary>
        /// Built on first use from the connected socket. It returns null when there is no client,
        /// so a write before `connect` fails.
        /// </summary>
        private NetworkStream stream
        {
            get
            {

                if (_stream == null && client != null && client.Client != null)
                    _stream = new NetworkStream(client.Client);
                return _stream;
            }
        }

        string _serverIP = "127.0.0.1";

        public TCPClientTP() {  }

        public TCPClientTP(string IP) { _serverIP = IP; }

        public void testSend()
        {
            if (client == null)
                connect(_serverIP);
            sendNewCommand(MIVENIX.CheckAccesCommand.Command.Checkaccess_result);
            System.Threading.Thread.Sleep(100);
            sendNewCommand(MIVENIX.CheckAccesCommand.Command.QUIT);
            disconnect();
        }

        public void sendCheckAccesResult(CheckAccesInfos ca)
        {
            if (client == null)
                connect(_serverIP);
            sendNewCommand(MIVENIX.CheckAccesCommand.Command.Checkaccess_result);
            // The serialized infos follow the command byte on the same stream, before `QUIT`.
            ca.Serialize(stream);
            sendNewCommand(MIVENIX.CheckAccesCommand.Command.QUIT);
            disconnect();
        }

        public void sendCommand(MIVENIX.CheckAccesCommand.Command cmd)
        {
            if (client == null)
                connect(_serverIP);
            sendNewCommand(cmd);

            sendNewCommand(MIVENIX.CheckAccesCommand.Command.QUIT);
            disconnect();
        }


        private void connect(string vserverIP)
        {
            // A null or empty argument keeps the current address, which defaults to 127.0.0.1.
            if (vserverIP != null && vserverIP.Length > 0) _serverIP = vserverIP;

            client = new TcpClient();
            // A leading digit selects parsing as an IP address. Otherwise the name is resolved by
            // DNS and the first IPv4 address is used, and the hostname connect overload is the
            // fallback when DNS returns no IPv4 address. An empty stored address throws here.
            char c = _serverIP[0];
            if (c >= '0' && c <= '9')
                client.Connect(new IPEndPoint(IPAddress.Parse(_serverIP), port));   // use the ipaddress as in the server program   
            else
            {
                IPHostEntry host = System.Net.Dns.GetHostEntry(_serverIP);
                IPAddress ip = null;
                foreach (IPAddress hostadr in host.AddressList)
                {
                    if (DMIIPAddress.isIPV4(hostadr.ToString()))
                    {
                        ip = hostadr;
                        break;
                    }
                }
                if (ip != null)
                    client.Connect(ip, port);
                else
                    client.Connect(_serverIP, port);
            }


            QUAMERAConsoleCE.addLineIfDebug1("Client connecté");
        }

        public void disconnect()
        {
            try
            {
                // The `finally` block still calls `CloseSocket`, which returns on its own when
                // there is no client.
                if (client == null)
                    return;
            }
            finally
            {
                CloseSocket();
            }
        }

        private void sendNewCommand(MIVENIX.CheckAccesCommand.Command cmd)
        {
            byte[] cmdb = new byte[1];
            // Each command goes out as a single byte, so only enum values from 0 to 255 keep their
            // meaning.
            cmdb[0] = (byte)cmd;
            stream.Write(cmdb, 0, 1);//char
        }


        private void CloseSocket()
        {
            if (client == null)
                return;
            try
            {
                client.Close();
            }
            catch { }
            // Reset even when `Close` throws, so the next send opens a new connection and a new
            // stream.
            client = null;
            _stream = null;
        }

        /// <summary>
        /// Sends `STOP_SERVER` to the local server without a `QUIT` byte, and ignores any failure,
        /// including a refused connection.
        /// </summary>
        public static void sendStopToLocalServer()
        {
            try
            {
                TCPClientTP cTS2 = new TCPClientTP();
                cTS2.connect("127.0.0.1");
                cTS2.sendNewCommand(MIVENIX.CheckAccesCommand.Command.STOP_SERVER);
                cTS2.disconnect();
                cTS2 = null;
            }
            catch (Exception)
            {
            }
        }

    }
}
