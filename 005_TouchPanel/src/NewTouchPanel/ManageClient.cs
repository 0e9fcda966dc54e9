/*
 * Serves one accepted TCP connection. waitCommand polls the socket for one-byte commands and hands
 * each to treatCommand. It stops when the peer quits or closes, when a stop-server command
 * arrives, or when the shared TCPServeurOnTP.run flag turns false, then closes the stream and
 * socket. A display command is followed on the same stream by a serialized check-access result,
 * which is shown on the form matching the platform. Relay commands are forwarded to the
 * TouchPanelClientObject when one was given, and the returned action lets the caller stop
 * listening.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using System.Windows.Forms;
using QUAMERA;
using MIVENIX;
using MIVENIX.Status;

namespace TouchPanel
{
	public class ManageClient
	{
		#region Variables

		private TcpClient _tcpClient;
		private Stream stream;

        private TouchPanelClientObject _TCObject;

		#endregion

		#region Constructeur

		public ManageClient(TcpClient vtcpClient)
		{
			_tcpClient = vtcpClient;
		}

		/// <summary>
		/// Only this constructor gives relay commands a target; with the other constructor they are
		/// ignored.
		/// </summary>
		public ManageClient(TcpClient vtcpClient, TouchPanelClientObject v_TCObject)
		{
			_tcpClient = vtcpClient;
            _TCObject = v_TCObject; 
		}
		#endregion
		#region Description

		private Socket socket
		{
			get
			{
				if (_tcpClient != null)
				{
					return _tcpClient.Client;
				}
				return null;
			}
		}

		#endregion

		#region Method CreateStream

		public TreatCommandAction waitCommand()
		{
			// Création d'un flux en lecture
			if (socket != null)
			{
				// The stream is only used to read the payload of a display command. A null socket
				// makes commandAvailable throw, and the outer catch logs that and ends the
				// connection.
				stream = new NetworkStream(socket);
			}

			TreatCommandAction returnTreat = TreatCommandAction.none;
			bool continu = true;
            MIVENIX.CheckAccesCommand.Command commandLue = 0;

			try
			{
				while (continu && TCPServeurOnTP.run)
				{
					// attente d'une commande
					commandLue = commandAvailable();

                    if (commandLue != MIVENIX.CheckAccesCommand.Command.NO_COMMAND)
					{
						try
						{
							returnTreat = treatCommand(commandLue);
							switch (returnTreat)
							{
								case TreatCommandAction.quit:
									continu = false;
									break;
								case TreatCommandAction.stopServer:
									continu = false;
									// Clearing the shared flag also makes the listener loop stop
									// after this connection.
									TCPServeurOnTP.run = false;
									break;
								default:
									break;
							}
						}
						catch (IOException ioException) // connexion indisponible
						{
							// A lost connection is rethrown to the outer catch, which ends the
							// loop; other errors are logged and the next command is read.
							throw ioException;
						}
						catch (Exception ex)
						{
                            QUAMERAConsoleCE.addLine("Erreur commande " + commandLue.ToString() + " - " + ex.Message);
						}
					}
					else
					{
						// With no data yet, the socket is polled again every 100 ms.
						Thread.Sleep(100);
					}
				}
                QUAMERAConsoleCE.addLine("Fermeture d'une connexion "); 
			}
			catch (Exception e)
			{
                QUAMERAConsoleCE.addLine("Arrêt du client - Erreur : " + e.Message); 
			}
			if (stream != null)
			{
				try
				{
					stream.Close();
				}
				catch
				{
				}
			}
			if (socket != null)
			{
				try
				{
					socket.Close();
				}
				catch
				{
				}
			}
			return returnTreat;
		}

		#endregion

		#region Method Treat Command

		private TreatCommandAction treatCommand(MIVENIX.CheckAccesCommand.Command command)
		{
            QUAMERAConsoleCE.addLineIfDebug1("New command : " + command.ToString()); 
			TreatCommandAction returnTreat = TreatCommandAction.none;
			try
			{
				switch (command)
				{
                    case MIVENIX.CheckAccesCommand.Command.STOP_SERVER:
						returnTreat = TreatCommandAction.stopServer; 
						break;

                    case MIVENIX.CheckAccesCommand.Command.QUIT:
						returnTreat = TreatCommandAction.quit;
						break;

                    case MIVENIX.CheckAccesCommand.Command.DISPLAY_CHECK_ACCES_RESULT:
						{
                            // Lecture du CheckAcces résultat :
                            MIVENIX.CheckAccesInfos checkAccesResult = new CheckAccesInfos();
							// The result's serialized data follows the command byte directly on
							// the stream.
							checkAccesResult.Deserialize(stream);
                            if(checkAccesResult.individu != null)
                            {
                                loadPhoto(checkAccesResult.individu);
                            }
                            if(TouchPanelClientForm.isWindowsCE)
                            {
                                DisplayForm2.DisplayCheckAccesResultStatic(checkAccesResult);
                            }
                            else
                            {
                                DisplayForm.DisplayCheckAccesResultStatic(checkAccesResult);
                            }
						}
						break;

                    case MIVENIX.CheckAccesCommand.Command.RELAYS_ALWAYS_OPEN:
                        {
                            if (_TCObject != null)
                                _TCObject.openRelaysForce();
                        } 
                        break; 
                    case MIVENIX.CheckAccesCommand.Command.RELAYS_ALWAYS_CLOSE:
                        {
                            if (_TCObject != null)
                                _TCObject.closeRelayForce();
                        } 
                        break; 
                    case MIVENIX.CheckAccesCommand.Command.RELAYS_ACTIVE:
                        {
                            if (_TCObject != null)
                                _TCObject.activeRelays(true);
                        } 
                        break; 
				}
			}
			catch (Exception)
			{
                QUAMERAConsoleCE.addLine("Erreur treatCommand " + command.ToString());
			}
			// Unknown commands and any error return none, so the connection stays open.
			return returnTreat;
		}


        private void loadPhoto(MIVENIX.IndivInfoBase indiv)
        {
            if (indiv != null && indiv.havePhoto())
            {
                TouchPanelClientObject.checkPhoto(indiv, null);
            }
        }

		#endregion

		#region Méthodes de dialogue

		public MIVENIX.CheckAccesCommand.Command commandAvailable()
		{
			if (socket.Connected && socket.Available > 0)
			{
				byte[] bCommand = new byte[1];
				socket.Receive(bCommand, 1, SocketFlags.None);
				// Any byte value is cast straight to a Command, so an undefined byte gives a value
				// that no case handles.
				return (MIVENIX.CheckAccesCommand.Command)bCommand[0];
			}
			// A readable socket with nothing to read means the peer closed the connection, which
			// is treated as QUIT.
			if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0) // connexion fermée par le client
				return MIVENIX.CheckAccesCommand.Command.QUIT;
			return MIVENIX.CheckAccesCommand.Command.NO_COMMAND;
		}

		#endregion

		private void displayMessage(string msg)
		{
			QUAMERAConsoleCE.addLine(msg);
            // Logs the message, then shows the authorized result and the exhausted-rights result
            // in turn.
            DisplayForm2.DisplayCheckAccesResult_test(codeAcces.Passage_Autorise); 
            DisplayForm2.DisplayCheckAccesResult_test(codeAcces.Droits_Epuises); 
		}
	}
}
