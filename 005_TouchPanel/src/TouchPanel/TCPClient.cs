/*
 * Sends one-byte commands to a listener on TCP port 4556, opening a new connection for each
 * exchange. Each public send connects when no client is open, then writes the command byte and any
 * payload through a lazily created NetworkStream. It then writes QUIT and disconnects, which
 * clears client and stream so the next call reconnects. The target is an IP address or a host name
 * resolved through DNS.
 */
using System;
using System.Net;
using System.Net.Sockets;
using MIVENIX;
using System.Threading;
using QUAMERA;


namespace TouchPanel
{
    public class TCPClientTP
    {
        const int port = 4556;
        private TcpClient client;
        private NetworkStream _stream = null;

        public static void sendOneCommand(CheckAccesCommand.Command cmd, string IP)
        {
            TCPClientTP c = new TCPClientTP(IP);
            c.sendCommand(cmd);
            c = null;
        }
        /// <summary>
        /// Created on first use from the connected socket and reset to null by CloseSocket. It
        /// stays null while no client is connected.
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
        private string _serverIP = "127.0.0.1";
        public TCPClientTP()
        { 
        }
        public TCPClientTP(string IP)
        {
            _serverIP = IP;
        }
        public void testSend()
        {
            if (client == null)
                connect(_serverIP);

            sendNewCommand(CheckAccesCommand.Command.DISPLAY_CHECK_ACCES_RESULT);
            Thread.Sleep(100);
            sendNewCommand(CheckAccesCommand.Command.QUIT);
            this.disconnect();
        }

        /// <summary>
        /// The payload travels between the display command and QUIT on the same connection, so the
        /// receiver reads it right after the command byte.
        /// </summary>
        public void sendCheckAccesResult(CheckAccesInfos ca)
        {
            if (client == null)
                connect(_serverIP);

            sendNewCommand(CheckAccesCommand.Command.DISPLAY_CHECK_ACCES_RESULT);
            ca.Serialize(stream);
            
            sendNewCommand(CheckAccesCommand.Command.QUIT);
            this.disconnect();
        }

        public void sendCommand(CheckAccesCommand.Command cmd)
        {
            if (client == null)
                connect(_serverIP);

            sendNewCommand(cmd);
            sendNewCommand(CheckAccesCommand.Command.QUIT);
            this.disconnect();
        }

        private void connect(string vserverIP)
        {
            // A null or empty argument keeps the previous _serverIP. Only the first character
            // picks the path: a digit means the text is parsed as an IP address. Otherwise DNS is
            // queried and the first IPv4 address is used, falling back to connecting by name when
            // none is found.
            if (vserverIP != null && vserverIP.Length > 0)
                _serverIP = vserverIP;
            client = new TcpClient();
            char c = _serverIP[0];
            if (c >= '0' & c <= '9')    //IP
                client.Connect(new IPEndPoint(IPAddress.Parse(_serverIP), port));
            else //name
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(_serverIP);
                IPAddress ipadress = null;
                foreach (IPAddress a in hostEntry.AddressList)
                {
                    if (DMIIPAddress.isIPV4(a.ToString()))
                    {
                        ipadress = a;
                        break;
                    }
                }
                if (ipadress != null)
                    client.Connect(ipadress, port);
                else
                    client.Connect(_serverIP, port);
            }
            QUAMERAConsoleCE.addLineIfDebug1("Client connecté");
        }

        public void disconnect()
        {
            // The finally block makes CloseSocket run on every path, including the early return.
            try
            {
                if (client == null)
                    return;
            }
            finally
            {
                CloseSocket();
            }
        }
        private void sendNewCommand(CheckAccesCommand.Command cmd)
        {
            byte[] data = new byte[1];
            // The command value is cast to one byte, so only its low 8 bits are sent.
            data[0] = (byte)cmd;
            stream.Write(data, 0, 1);
        }

        private void CloseSocket()
        {
            if (client == null)
                return;

            try
            {
                // Errors while closing are ignored, and both fields are cleared afterwards so the
                // next send opens a fresh connection.
                client.Close();
            }
            catch
            {
            }
            client = null;
            _stream = null;
        }
        public static void sendStopToLocalServer()
        {
            // Sends STOP_SERVER to the loopback address without a QUIT byte. Any failure, such as
            // no local listener, is swallowed.
            try
            {
                TCPClientTP tcpClient = new TCPClientTP();
                tcpClient.connect("127.0.0.1");
                tcpClient.sendNewCommand(CheckAccesCommand.Command.STOP_SERVER);
                tcpClient.disconnect();
                tcpClient = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
