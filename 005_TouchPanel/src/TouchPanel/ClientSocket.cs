/*
 * Implements the base class's send and receive operations over a TcpClient connected to
 * SocketsParam.serverPort. The constructor opens the connection, and trySend and
 * ViderReceiveBuffer reopen it when it is null or found closed, retrying once before throwing.
 * Each command starts in sendNewCommand, which discards pending input, sends the one-byte command
 * code and opens a NetworkStream in the inherited stream field. Replies are then read through
 * getReponse and getByte. endCommand discards leftover bytes and closes that stream, and it also
 * drops the connection when the static disconnectAfterEachCall flag is set.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net;
using QUAMERA;

namespace MIVENIX
{
	public class ClientSocket : ClientAccesStream, IDisposable
	{
		/// <summary>
		/// Static, so it applies to every ClientSocket instance at once.
		/// </summary>
		public static bool disconnectAfterEachCall = false;
		private bool _disconnectAfterEachCall { get { return disconnectAfterEachCall; } }
		private TcpClient client = null;
		private string _serverIP = "127.0.0.1";
		public ClientSocket(string serverIP):base()
		{
			_receiveTimeOutOnePhoto_ms = 10000;
			// Short timeout for ordinary replies; receiveBigBuffer uses the longer 10000 ms one.
			_receiveTimeOut_ms = 2000;
			connect(serverIP);
		}
		/// <summary>
		/// Passing null keeps the default address 127.0.0.1.
		/// </summary>
		public ClientSocket():this((string)null) { }
		public void Dispose()
		{CloseSocket();}
		private void CloseSocket()
		{
			if (client == null) return;
			try{
				client.Close();}
			catch{}
			client = null;
		}
		private void connect(string vserverIP)
		{
			// A null or empty argument keeps the previous address, which is how connect(null)
			// reconnects to the same server.
			if (vserverIP != null && vserverIP.Length > 0) _serverIP = vserverIP;
			connect();
		}
		private void connect()
		{
            client = new TcpClient();
            // If the first character is a digit, the address is parsed as a literal IP; anything
            // else is resolved through DNS.
            char c = _serverIP[0];
            if (c >= '0' && c <= '9')
            {
                client.Connect(new IPEndPoint(IPAddress.Parse(_serverIP), SocketsParam.serverPort));
            }
            else
            {
                IPHostEntry server = Dns.GetHostEntry(_serverIP);
                IPAddress ipv4 = null;
                // Uses the first IPv4 address in the DNS answer; if there is none, TcpClient
                // resolves the name itself.
                foreach (IPAddress ip in server.AddressList)
                {
                    if (DMIIPAddress.isIPV4(ip.ToString()))
                    {
                        ipv4 = ip;
                        break;
                    }
                }
                if (ipv4 != null)
                {
                    client.Connect(ipv4, SocketsParam.serverPort);
                }
                else
                {
                    client.Connect(_serverIP, SocketsParam.serverPort);
                }
            }
			displayMsg("Client connecté", QUAMERAConsoleCE.LogLevel.DEBUG1);
		}
		public string checkBadge(string vbadge)
		{
			SendCheckAccesInfo s = new SendCheckAccesInfo(vbadge,1);
			CheckAccesInfos c = checkAcces(s);
			return c.ToString();
		}
		
		private void trySend(byte[] data)
		{
			int nbTry = 0;
			while (nbTry < 2)
			{
				try
				{
					// A socket that polls readable with zero bytes available means the server
					// closed it, so it is closed here and reconnected before sending.
					if (client != null && client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Available == 0) CloseSocket(); // connexion fermée par le serveur
					if (client == null) connect(null);
					client.Client.Send(data);
				}
				catch (Exception e)
				{
					CloseSocket();
					// There are two attempts in total: the first failure closes the socket so the
					// next pass reconnects, and the second failure throws.
					nbTry++;
					if (nbTry == 2)
					{
						QUAMERAConsoleCE.addLineIfDebug2(" Echec ClientSocket.trySend : (" + e.Message + ")");
						throw new QUAMERACommunicationException("Serveur non connecté");
					}
					continue;
				}
				break;
			}
		}
		private void ViderReceiveBuffer()
		{
			int nbTry = 0;
			while (nbTry < 2)
			{
				try
				{
					if (client == null) connect(null);
					byte[] data = new byte[4096];
					while (client.Client.Available > 0)
					{
						client.Client.Receive(data);
					}
				}
				catch
				{
					CloseSocket();
					nbTry++;
					if (nbTry == 2) throw new Exception("Erreur de connexion au serveur ");
					continue;
				}
				break;
			}
		}
		public override void disconnect()
		{
			try
			{
				// When there is no connection there is nothing to send quit to, and the finally
				// block still runs.
				if (client == null) return;
				quit();
			}
			finally
			{CloseSocket();}
		}
		protected override void sendNewCommand(CheckAccesCommand.Command cmd)
		{
			try
			{
				byte[] b = new byte[1];
				b[0] = (byte)cmd;
                // Leftover bytes from an earlier exchange are discarded so that the next reply
                // read belongs to this command.
                freeStream();
				trySend(b);
                if (client != null && client.Client != null)
                {
                    stream = new NetworkStream(client.Client);
                }
			}
			catch (Exception)
			{
				CloseSocket();
				throw;
			}
		}
		protected override CheckAccesCommand.Command getReponse()
		{
			return getReponse(receiveTimeOut_ms);
		}
		protected override CheckAccesCommand.Command getReponse(int timeOut_ms)
		{
			// With a zero timeout the wait loop is skipped and Receive blocks until data arrives.
			if (QUAMERADebug.noTimeOut) timeOut_ms = 0;
			if (timeOut_ms > 0)
			{
				DateTime t = DateTime.Now.AddMilliseconds(timeOut_ms);
				// Checks Available every 50 ms until data arrives or the deadline passes; with
				// 2000 ms that is about 40 checks before throwing.
				while (client.Client.Available == 0)
				{
					if (t > DateTime.Now)
					{
						System.Threading.Thread.Sleep(50);
					}
					else
					{
						throw new QUAMERACommunicationException("Le serveur ne répond pas");
					}
				}
			}
			byte[] b = new byte[1];
			client.Client.Receive(b);
			return (CheckAccesCommand.Command)b[0];
		}
		protected override byte getByte(int timeOut_ms)
		{
			if (QUAMERADebug.noTimeOut) timeOut_ms = 0;
			if (timeOut_ms > 0)
			{
				DateTime t = DateTime.Now.AddMilliseconds(timeOut_ms);
				while (client.Client.Available == 0)
				{
					if (t > DateTime.Now)
					{
						System.Threading.Thread.Sleep(50);
					}
					else
					{
						throw new QUAMERACommunicationException("Le serveur ne répond pas");
					}
				}
			}
			byte[] b = new byte[1];
			client.Client.Receive(b);
			return b[0];
		}
		protected override void endCommand()
		{
			try
			{
                flushStream();
                if (stream != null)
                {
                    try { stream.Close(); }
                    catch { }
                }
                stream = null;
                if (_disconnectAfterEachCall) CloseSocket();
			}
			catch (Exception)
			{CloseSocket();}
		}
        protected void freeStream()
        {
            flushStream();
            if (stream != null)
            {
                try { stream.Close(); }
                catch { }
            }
            stream = null;
        }
		protected override void flushStream()
		{
			try
			{
				int r = 0; 
				// Reads 1024-byte chunks until Available reports zero; any socket error closes the
				// connection instead of propagating.
				do
				{
					r = client.Client.Available;
					if (r > 0)
					{
						client.Client.Receive(new byte[1024]);
					}
				}while(r > 0);
			}
			catch
			{CloseSocket();}
		}
		protected override void sendBuffer(byte[] buffer)
		{
			MIVENIXSocket.SendBuffer(client.Client, buffer);
		}
		protected override byte[] waitReceiveBuffer()
			{ return MIVENIXSocket.ReceiveBuffer(client.Client); }
		protected override byte[] waitReceiveBuffer(int timeOut_ms)
			{ throw new Exception("Non implémenté"); }
		protected override MemoryStream receiveBigBuffer()
		{ return MIVENIXSocket.receiveBigBuffer(client.Client, _receiveTimeOutOnePhoto_ms);}
		protected override void receiveFile(string filename)
		{
			// Each file transfer wraps the same socket in its own NetworkStream, which is closed
			// afterwards.
			NetworkStream s = new NetworkStream(client.Client);
			try
			{
				MIVENIXSocket.receiveFile(s, filename, _receiveTimeOutMAJ_ms);
			}
			finally
			{s.Close();}
		}
		protected override void sendFile(string pathfilename)
		{
			NetworkStream s = new NetworkStream(client.Client);
			try
			{
				MIVENIXSocket.sendFile(s, pathfilename);
			}
			finally
			{s.Close();}
		}
	}
}
