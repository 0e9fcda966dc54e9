using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QUAMERA;
using MIVENIX.Status;

namespace TouchPanel
{
	public class TCPServeurOnTP
	{
        public static TCPServeurOnTP serveurOnTP = null;
        public const int port = 4556;
		#region run
		private static object _lockRun = new object();
		private static bool _run = false;
		/// <summary>
		/// Locked because the flag is read by the listener and client loops and written from other
		/// threads.
		/// </summary>
		public static bool run
		{
			get
			{
				bool returnValue;
				lock (_lockRun)
				{
					returnValue = _run;
				}
				return returnValue;
			}

			set
			{
				lock (_lockRun)
				{
					_run = value;
				}
			}
		}
		#endregion

		private Thread mainThread;
		private int numClient;
		private TcpListener listener;
		private TouchPanelClientObject _TCObject;

		public TCPServeurOnTP()
		{
			start();
		}

		public TCPServeurOnTP(TouchPanelClientObject v_TCObject)
		{
			_TCObject = v_TCObject;
			start();
		}

		private void start()
		{
			run = true;
			ThreadStart listenDelegate = new ThreadStart(listen);
			mainThread = new Thread(listenDelegate);
			mainThread.Start();
            QUAMERAConsoleCE.addLine("le serveur est démarré");
		}

		/// <summary>
		/// Clients are handled one at a time on this thread. A second client is not accepted until
		/// the first one's waitCommand returns.
		/// </summary>
		private void listen()
		{
			try
			{
				// affiche les informations du serveur
				run = true;
				IPHostEntry host = Dns.Resolve("localhost");
				IPAddress ip_Address = host.AddressList[0];
				IPAddress ip_AddressEcoute = IPAddress.Any;
                QUAMERAConsoleCE.addLine("Serveur en écoute sur PORT : " + port); 

				// creation de l'objet de criutre pour les connexions clientes
				listener = new TcpListener(port);

				// commence l'ecoute des connexions du client
				listener.Start();

				// thread du client objet

				TcpClient tmpclient = null;

				while (run)
				{
					// Blocks here, so clearing run takes effect only after another client
					// connects.
					tmpclient = listener.AcceptTcpClient();

					try
					{
						// Création d'une communication client
						ManageClient manageClient = new ManageClient(tmpclient, _TCObject);

						// Attente d'un commande
						if (manageClient.waitCommand() == TreatCommandAction.stopServer)
						{
							QUAMERAConsoleCE.addLine("Arrêt du serveur : manageClient.waitCommand() == TreatCommandAction.stopServer"); 
							run = false;
						}
					}
					catch (Exception ex)
					{
						QUAMERAConsoleCE.addLine("erreur client " + ex.Message);
					}
				}
			}
			catch (Exception e)
			{
				// Affichage des exceptions survenues sauf l'exception de l'arret du serveur:
				if (e.Message.IndexOf("WSACancelBlockingCall") < 0)
				{
                    QUAMERAConsoleCE.addLine("erreur " + e.Message); 
				}
			}
			finally
			{
				listener.Stop();
                QUAMERAConsoleCE.addLine("Arrêt du serveur"); 
			}
		}

		public void Service(Object infos)
		{
			ManageClient manageClient = infos as ManageClient;

			try
			{
				// Attente d'une commande
				manageClient.waitCommand();
			}
			catch (Exception e)
			{
                QUAMERAConsoleCE.addLine("Arrêt client " + manageClient.ToString() + " : " + e.Message);
			}
			finally
			{
                QUAMERAConsoleCE.addLine("Arrêt client " + manageClient.ToString()); 
			}
		}


		#region Public method

		/// <summary>
		/// A local connection sends the stop command so the blocked Accept returns. The sleep gives
		/// the listener time to handle it before run is cleared.
		/// </summary>
		public void sendStopServer()
		{
			// envoie la commande d'arrêt au serveur au cas où il serait bloqué en attente d'une commande
			TCPClientTP.sendStopToLocalServer();
			// Arreter le thead serveur
			System.Threading.Thread.Sleep(500);
			run = false;
		}

		#endregion
	}
}
