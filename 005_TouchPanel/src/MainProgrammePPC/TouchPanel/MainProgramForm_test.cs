/*
 * Diagnostic form that lets an operator drive a touch-panel client by hand: badge checks and photo
 * fetches against the configured server IP, relay opening, counter display, raw serial
 * badge-reader capture, config save and load, and server file loads. Most handlers go through the
 * TouchPanelClientObject given to the second constructor. When that object does not drive a
 * device, the form creates its own relay or counter in a field and keeps it for later clicks.
 * Reading a serial port stops the client object first and records this in
 * _touchPanelClientObjectStopped, so the Closed handler can restart it. Results from other threads
 * reach the UI through setPhotoSynch, displayText and addListBox, which re-post themselves with
 * BeginInvoke when called off the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Threading;

using QUAMERA;
using MIVENIX;
using System.IO;
using System.IO.Ports;

namespace TouchPanel
{
	public class TestForm : Form
	{
		/// <summary>
		/// Client object that most buttons drive; null when the parameterless constructor is used.
		/// Only buttonTestCompteur_Click and openbadgeReaderCom check it for null, so the other
		/// handlers need it set.
		/// </summary>
		private TouchPanelClientObject _touchPanelClientObject = null;

		private ClientAcces clientAcces = null;

		private System.Threading.Timer timerClear = null;

		/// <summary>
		/// Created by GetPhotoSocket on its first call and reused on later calls.
		/// </summary>
		private MIVENIX.ClientSocket clientSocket = null;

		/// <summary>
		/// Relays this form opens itself when the client object reports the matching relay
		/// inactive. Each one is created on first use with the delay current at that moment, then
		/// kept.
		/// </summary>
		private CommandRelayInterface  _commandRelay1 = null;
		private CommandRelayInterface  _commandRelay2 = null;
		private CommandRelayInterface  _commandRelay3 = null;
		private CommandRelayInterface  _commandRelay4 = null;
		/// <summary>
		/// Opened and started on the first counter test when there is no client object; stopped by
		/// buttonClose_Click.
		/// </summary>
		private MIVENIX.CompteurQUAMERASerial _compteur=null;

		/// <summary>
		/// Set to true only when loadMAJFromServeur reports loaded updates, just before the form
		/// closes itself.
		/// </summary>
		public bool closeAppli = false;

		/// <summary>
		/// Holds at most one badge-reader port; opening another reader closes and disposes the
		/// previous one first.
		/// </summary>
		private SerialPort serialPortbadgeReader = null;

		/// <summary>
		/// True once openbadgeReaderCom has stopped the client object; TestForm_Closed then starts
		/// it again.
		/// </summary>
		private bool _touchPanelClientObjectStopped = false;

		/// <summary> 
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button buttonPassage;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonGetPhoto;
		private System.Windows.Forms.Button buttonClearPhoto;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox checkBoxDisplayPhoto;
		private System.Windows.Forms.Button buttonOpenRelay;
		private System.Windows.Forms.Button buttonTestCompteur;
		private System.Windows.Forms.TextBox textBoxCompteur;
		private System.Windows.Forms.Button buttonCheckMAJfromServeur;
		private System.Windows.Forms.Button buttonClearLogFile;
		private System.Windows.Forms.Button buttonReadPortSerie1;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Button buttonDisplayAfficheur;
		private System.Windows.Forms.TextBox textBoxAfficheurL1;
		private System.Windows.Forms.TextBox textBoxAfficheurL2;
		private System.Windows.Forms.Button buttonSendMessage;
		private System.Windows.Forms.TextBox textBoxSendMessage;
		private System.Windows.Forms.Button buttonTestPhotocopieur;
		private System.Windows.Forms.Button buttonTestCourant;
		private System.Windows.Forms.TextBox textBoxTestCourant;
		private System.Windows.Forms.Button buttonLoadFichierBadges;
		private System.Windows.Forms.Button buttonReadPortSerie2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TextBox textBoxDelaymsrelay;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button buttonTestCourant2;
		private System.Windows.Forms.Button buttonLoadFichierIndividus;
		private System.Windows.Forms.Button buttonOpenRelay2;
		private System.Windows.Forms.Button buttonOpenRelay3;
		private System.Windows.Forms.Button buttonOpenRelay4;
		private System.Windows.Forms.Button buttonPrintTicket;

		public TestForm()
		{
			//
			// Requis pour la prise en charge du Concepteur Windows Forms
			//
			InitializeComponent();
			pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;

			// Replaces the designer default of "1000" with the configured relay delay.
			textBoxDelaymsrelay.Text = TouchPanelCongig.config.openRelayDelay_ms.ToString();
			
		}

		/// <summary>
		/// Chaining to this() builds the controls before the client object is stored.
		/// </summary>
		public TestForm(TouchPanelClientObject v_touchPanelClientObject)  :this()
		{
			_touchPanelClientObject = v_touchPanelClientObject ;		
		}

		private void buttonPassage_Click(object sender, System.EventArgs e)
		{
			// Any failure, including a connection error, ends up as a message box from the catch.
			try
			{
				// A new access client and socket are built on each click, so nothing is cached
				// between checks.
				ClientAcces clientAcces = new ClientAcces(new ClientSocket(TouchPanelCongig.config.serverIP));
				string result = clientAcces.checkBadge(textBox1.Text,0).ToString();
				MessageForm.Show(result);
			}
			catch (Exception ex)
			{
				MessageForm.Show(ex.Message);
			}
		}

		private void buttonGetPhoto_Click(object sender, System.EventArgs e)
		{
			label2.Text="";
			try
			{
				// Convert.ToInt32 throws on empty or non-numeric text, and the catch shows the
				// error. The photo is fetched even when display is unchecked.
				byte[] stream = _touchPanelClientObject.testgetPhotoFromServeur(Convert.ToInt32(textBox1.Text));

				this.Refresh();
				if  (checkBoxDisplayPhoto.Checked == true  )
				{
					this.Refresh();
				
					// A null or one-byte reply counts as no photo and clears the box instead of
					// being decoded.
					if (stream != null && stream.Length>1)
					{
						pictureBox.Image = QUAMERAConvert.StreamToImage(stream);
					}
					else
					{
						clearPhoto(null);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Talks to the server socket directly instead of through the client object. Parse and
		/// socket exceptions propagate to the caller.
		/// </summary>
		private void GetPhotoSocket(object sender, System.EventArgs e)
		{
			if (clientSocket == null)
			{
				clientSocket = new ClientSocket(TouchPanelCongig.config.serverIP);
			}
			byte[] stream = clientSocket.getPhoto(Convert.ToInt32(textBox1.Text));

			this.Refresh();
			if (stream != null && stream.Length>1)
			{
				pictureBox.Image = QUAMERA.QUAMERAConvert.StreamToImage(stream);
			}
			else
			{
				clearPhoto(null);
			}
		}

		/// <summary>
		/// Takes an unused object argument in the shape of a timer callback; callers pass null.
		/// </summary>
		private void clearPhoto(object state)
		{
			setPhotoSynch(null);
		}
		delegate void setPhotoDelegate(Image photo );

		/// <summary>
		/// Off the UI thread it re-posts itself with BeginInvoke and returns at once, so the swap
		/// happens later. The old image is disposed before it is replaced, and passing null only
		/// clears the box.
		/// </summary>
		private void setPhotoSynch(Image photo)
		{
			if (pictureBox.InvokeRequired == true)
			{	
				setPhotoDelegate me =  new setPhotoDelegate( setPhotoSynch);
				BeginInvoke ( me , new object[]{photo});
				return ; 
			}

			if (pictureBox.Image !=  null)
			{
				pictureBox.Image.Dispose();
				pictureBox.Image =null;

			}

			if (photo != null) { pictureBox.Image=photo; }

		}

		/// <summary>
		/// Va affecter la propriété Text du controle passé en param dans le thread qu'il crée
		/// </summary>
		private  delegate void SetTextDelegate(Control sender,string text);

		/// <summary>
		/// Tests InvokeRequired on the control passed in, so it works for any control. The
		/// cross-thread path is asynchronous.
		/// </summary>
		private void displayText(Control  sender,string text)
		{
			if ( sender.InvokeRequired )
			{
				SetTextDelegate _delegate = new SetTextDelegate(displayText) ;
				object[] argument = new object[]{sender , text } ;
				sender.BeginInvoke( _delegate, argument)  ;
			}
			else
			{
			
				sender.Text = text ;
			}
		}

		private void buttonClearPhoto_Click(object sender, System.EventArgs e)
		{
			clearPhoto(null);
			buttonGetPhoto.Focus();
		}

		private void buttonOpenRelay_Click(object sender, System.EventArgs e)
		{

			try
			{
				// Falls back to 1000 ms when the delay box does not parse as an integer; the empty
				// catch swallows the parse error.
				int timeout = 1000;
				try
				{
					timeout = int.Parse(textBoxDelaymsrelay.Text);
				}
				catch{}
			


				// Chooses the relay by comparing the sender with buttons 2 to 4. Anything else,
				// including buttonOpenRelay, goes to relay 1, and the Tag values are never read.
				if (sender == buttonOpenRelay2)
				{
					// When the client object reports this relay active, the open goes through it
					// and no local relay object is created.
					if (_touchPanelClientObject.commandRelay2IsActive() == true)
					{
						_touchPanelClientObject.openRelay(timeout, 2);
					}
					else
					{
						// Built once with the delay of that first click; later clicks reuse it and
						// pass their own delay only to openRelay. E.g. first click at 1000 builds
						// it with 1000, and a later click at 500 calls openRelay(500).
						if (_commandRelay2 == null)
						{
							// Dalranor models get a GPIO relay; other models get a serial relay on
							// the configured COM number.
							if (TouchPanelCongig.isModelDalranor() )
							{
								_commandRelay2 = new CommandRelayGPIO(MIVENIX.TouchPanelCongig.config.comNumberRelay2, timeout );
							}
							else
							{
								_commandRelay2 = new CommandRelaySerial(MIVENIX.TouchPanelCongig.config.comNumberRelay2, timeout );
							}
						}
						_commandRelay2.openRelay(timeout);
					}
				}
				else
				if (sender == buttonOpenRelay3)
				{
					if (_touchPanelClientObject.commandRelay3IsActive() == true)
					{
						_touchPanelClientObject.openRelay(timeout, 3);
					}
					else
					{
						// For relays 3 and 4 the only constructor branch is the Dalranor GPIO one.
						if (_commandRelay3 == null)
						{
							if (TouchPanelCongig.isModelDalranor() )
							{
								_commandRelay3 = new CommandRelayGPIO(MIVENIX.TouchPanelCongig.config.comNumberRelay3, timeout );
							}
						}
						_commandRelay3.openRelay(timeout);
					}
				}
				else
				if (sender == buttonOpenRelay4)
				{
					if (_touchPanelClientObject.commandRelay4IsActive() == true)
					{
						_touchPanelClientObject.openRelay(timeout, 4);
					}
					else
					{
						if (_commandRelay4 == null)
						{
							if (TouchPanelCongig.isModelDalranor() )
							{
								_commandRelay4 = new CommandRelayGPIO(MIVENIX.TouchPanelCongig.config.comNumberRelay4, timeout );
							}
						}
						_commandRelay4.openRelay(timeout);
					}
				}
				else
				{
					if (_touchPanelClientObject.commandRelay1IsActive() == true)
					{
						_touchPanelClientObject.openRelay(timeout, 1);
					}
					else
					{
						if (_commandRelay1 == null)
						{
							if (TouchPanelCongig.isModelDalranor() )
							{
								_commandRelay1 = new CommandRelayGPIO(MIVENIX.TouchPanelCongig.config.comNumberRelay, timeout );
							}
							else
							{
								_commandRelay1 = new CommandRelaySerial(MIVENIX.TouchPanelCongig.config.comNumberRelay, timeout );
							}
						}
						_commandRelay1.openRelay(timeout);
					}
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
	
		}

		private void buttonTest_Click(object sender, System.EventArgs e)
		{
			// Adds the display-string conversion of a fixed two-byte array to the list.
			listBox1.Items.Add(QUAMERA.QUAMERAConvert.ByteArrayToAsciiString_Display(new byte[]{49,50}) );

		}
		/// <summary>
		/// Builds a text report from decoding a fixed byte array with Encoding.Unicode (UTF-16
		/// little-endian, two bytes per character). The report gives the number of characters, then
		/// each one in brackets.
		/// </summary>
		public string Demo()
		{
			string retour="";

			// Now we need to convert it into a char array.
			int count;char[] chars;
			// Each byte usually corresponds to a char, therefore you will obtain an array containing as many items as there are in the byte array.
			byte[] bytes={0x55, 00, 0x6e, 00, 0x69, 00, 0x63, 00, 0x6f, 00, 0x64, 00, 0x65, 00};
			System.Text.Decoder decoder=System.Text.Encoding.Unicode.GetDecoder();
			// GetCharCount sizes the array exactly, so GetChars can fill it. count is the number
			// of characters actually written.
			int charCount=decoder.GetCharCount(bytes, 0, bytes.Length);
			chars=new Char[charCount];
			count = decoder.GetChars(bytes, 0, bytes.Length, chars, 0);
			retour = retour + (string.Format("{0} characters used to decode bytes.", count) ) + "\n";

			// Print each char.
			retour +="Decoded chars: ";
			foreach (char c in chars)
			{
				retour += string.Format("[{0}]", c);
			}
			retour+="\n";
			return retour;
		}

		/// <summary>
		/// Saves the photo for the numeric ID in textBox1, stamped with ServeurDateTime.Now.
		/// </summary>
		private void buttonPhotoToFile_Click(object sender, System.EventArgs e)
		{
			// save photo individu 
			_touchPanelClientObject.loadPhotoIndivAndSaveToFile(Convert.ToInt32(textBox1.Text), ServeurDateTime.Now);
		}

		private void buttonPhotoFromFile_Click(object sender, System.EventArgs e)
		{
			clearPhoto(null);
			// Opens photos\<textBox1 text> under the application path. The text is used as the
			// file name exactly as typed, so it must include any extension.
			string path = QUAMERAFileNameFunctions.AddToApplicationPath("photos");
			FileStream stream = new FileStream(path + "\\" + textBox1.Text , FileMode.Open) ;

	
			MemoryStream memoryStream = new MemoryStream();
			// Copies in chunks of at most 3000 bytes, with the last chunk sized to what remains.
			// E.g. a 7000-byte file is read as 3000, 3000, then 1000.
			while (stream.Position < stream.Length)
			{
				byte[] buffer = null;

				if (stream.Position + 3000 > stream.Length)
				{
					buffer = new byte[stream.Length - stream.Position];

				}
				else
				{
					buffer = new byte[3000];
				}

				int count =stream.Read(buffer, 0 , buffer.Length) ;
				// Writes count rather than the buffer length, so a short read adds no trailing
				// zeros.
				memoryStream.Write(buffer, 0, count );
			}
			stream.Close();


			pictureBox.Image = new Bitmap(memoryStream);
			memoryStream.Close();

		}

		private void buttonTestCompteur_Click(object sender, System.EventArgs e)
		{
			try
			{
				// With a client object the value goes through it. Otherwise a local counter is
				// used, and only when a counter COM number above 0 is configured; if not, the
				// click does nothing.
				if (_touchPanelClientObject != null)
				{
					_touchPanelClientObject.test_compteurSend(Convert.ToInt32(textBoxCompteur.Text));
				}
				else
				{
					if (MIVENIX.TouchPanelCongig.config.comNumberCompteur >0)
					{
						// Created and started once, then reused for every later value.
						if (_compteur == null)
						{
							_compteur = new MIVENIX.CompteurQUAMERASerial(MIVENIX.TouchPanelCongig.config.comNumberCompteur);
							_compteur.start();
						}

						_compteur.displayCount(Convert.ToInt32(textBoxCompteur.Text)); 
					}
				}
			}
			catch(Exception ex)
			{
				QUAMERA.MessageForm.ShowFlash(ex.Message);
			}
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			// Stops only the counter this form created itself; errors from stop are ignored.
			if (_compteur != null)
			{
				try
				{
					_compteur.stop();
				}
				catch {}
			}
		}

		private void buttonCheckMAJfromServeur_Click(object sender, System.EventArgs e)
		{
			try
			{
				// True means updates were loaded. closeAppli is set before Close, so it already
				// reads true while the form is closing.
				if  (_touchPanelClientObject.loadMAJFromServeur() )
				{
					closeAppli = true;
					MessageBox.Show("Des mises à jour ont été chargées, le programme va être redémarré");
					this.Close();
				}
				else
				{
					MessageBox.Show("Aucune mise à jour n'a été chargé");
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Erreur de mise à jour " + ex.Message);
				
			}	
		}

		private void buttonClearLogFile_Click(object sender, System.EventArgs e)
		{
			QUAMERAConsoleCE.deleteContent();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			openbadgeReaderCom(1);
		}

		private void buttonReadPortSerie2_Click(object sender, System.EventArgs e)
		{
			openbadgeReaderCom(2);
		}
		/// <summary>
		/// Replaces any open reader port and stops the client object, ignoring failures. It then
		/// opens the chosen reader's port and logs the bytes it receives.
		/// </summary>
		private void openbadgeReaderCom(int readerNum)
		{
			try
			{
				if (serialPortbadgeReader != null)
				{
					serialPortbadgeReader.Close();
					serialPortbadgeReader.Dispose();
					serialPortbadgeReader = null;
				}

				if (serialPortbadgeReader == null)
				{
					if (_touchPanelClientObject != null)
					{
						// stop touchpanel
						try
						{
							_touchPanelClientObject.stop();
							// The flag is set only if stop did not throw, so a failed stop is not
							// followed by a restart on close.
							_touchPanelClientObjectStopped = true;
						}
						catch{}
					}
					if (readerNum == 1)
					{
						// The two reader branches differ only in the COM number, reader type and
						// speed settings they read. A speed of 0 or less keeps the baud rate the
						// port came with.
						CommonBadgeReaderSerial reader = TouchPanelCongig.config.createSerialReader((byte)MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader,MIVENIX.TouchPanelCongig.config.serialReaderType);
						serialPortbadgeReader = reader.getPort();
						if (MIVENIX.TouchPanelCongig.config.serialReaderSpeed > 0)
						{
							serialPortbadgeReader.BaudRate = MIVENIX.TouchPanelCongig.config.serialReaderSpeed;
						} 
					}
					else
					{
						CommonBadgeReaderSerial reader = TouchPanelCongig.config.createSerialReader((byte)MIVENIX.TouchPanelCongig.config.comNumberSerialBadgeReader2,MIVENIX.TouchPanelCongig.config.serialReader2Type);
							serialPortbadgeReader = reader.getPort();
						if (MIVENIX.TouchPanelCongig.config.serialReader2Speed > 0)
						{
							serialPortbadgeReader.BaudRate = MIVENIX.TouchPanelCongig.config.serialReader2Speed;
						} 
					}
					// Attached to the fresh port object each time, since any previous port was
					// disposed above.
					serialPortbadgeReader.DataReceived +=new SerialDataReceivedEventHandler(serialPortbadgeReader_DataReceived);
				}
				serialPortbadgeReader.Open();
				this.addListBox("Lecture sur port com activée ");
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		/// <summary>
		/// Runs on the serial port's event thread, which is why output goes through addListBox. The
		/// received text is logged twice: once as is, then as decimal char codes. E.g. "AB" gives
		/// "65 66 ".
		/// </summary>
		private void serialPortbadgeReader_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				string str =serialPortbadgeReader. ReadExisting();

				string strdec="";
				foreach( char ch in str)
				{
					strdec += Convert.ToString((int)ch) + " " ;
				}
				this.addListBox("ASCII : " + str);
				System.Threading.Thread.Sleep(100);
				Application.DoEvents();
						
				this.addListBox("Decimal : " + strdec);
			}	
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}


		delegate void addListBoxDelegate(string text);
		/// <summary>
		/// Called from the serial and loader threads. Off the UI thread it re-posts itself with
		/// BeginInvoke and returns, so the item is added later.
		/// </summary>
		private void addListBox(string text)
		{
			if (listBox1.InvokeRequired)
			{
				listBox1.BeginInvoke(new addListBoxDelegate(addListBox),new object[]{text});
				return;
			}
			listBox1.Items.Add(text);


		}

		/// <summary>
		/// Closes the reader port and restarts the client object only if openbadgeReaderCom stopped
		/// it. Errors are shown, not rethrown.
		/// </summary>
		private void TestForm_Closed(object sender, System.EventArgs e)
		{
			try
			{
				if (serialPortbadgeReader != null)
				{
					serialPortbadgeReader.Close();
				}
				if (_touchPanelClientObjectStopped == true)
				{
					_touchPanelClientObject.start();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void buttonDisplayAfficheur_Click(object sender, System.EventArgs e)
		{
			
		}

		private void buttonSendMessage_Click(object sender, System.EventArgs e)
		{
			_touchPanelClientObject.sendMessageToServeur(this.textBoxSendMessage.Text);
		}

		private void buttonTestPhotocopieur_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Only a photocopier-mode client object supports this test; other modes get a hint
				// to set the <service> parameter.
				if (_touchPanelClientObject is TouchPanelClientObjectPhotocop)
				{
					((TouchPanelClientObjectPhotocop)_touchPanelClientObject).testPassageBadge() ;
				}
				else
				{
					MessageForm.Show("Activer le mode photocopie dans le fichier de configuration (Paramètre <service>)");
				}
			}
			catch(Exception ex)
			{
				MessageForm.Show(ex.Message);
			}
		}

		private void buttonTestCourant_Click(object sender, System.EventArgs e)
		{
			// Sets resaNJours to 21 and saves the config asynchronously, so the list shows the
			// value before the file write finishes.
			MIVENIX.TouchPanelCongig.config.resaNJours =21;
			this.listBox1.Items.Add("resaNJours = " + MIVENIX.TouchPanelCongig.config.resaNJours.ToString());
			MIVENIX.TouchPanelCongig.config.saveToFileAsynch();
		}
		
		private void buttonTestCourant2_Click(object sender, System.EventArgs e)
		{
			// Sets 14 in memory, then shows resaNJours again after loadFromFile, before
			// saveToFile(false) writes the file synchronously. DoEvents lets each list line paint
			// before the next blocking call.
			MIVENIX.TouchPanelCongig.config.resaNJours =14;
			this.listBox1.Items.Add("resaNJours = " + MIVENIX.TouchPanelCongig.config.resaNJours.ToString());
			this.listBox1.Items.Add("chargement fichier ....") ;
			Application.DoEvents();
			MIVENIX.TouchPanelCongig.loadFromFile();
			this.listBox1.Items.Add("fichier chargé") ;
			Application.DoEvents();
			this.listBox1.Items.Add("resaNJours = " + MIVENIX.TouchPanelCongig.config.resaNJours.ToString());

			this.listBox1.Items.Add("Sauvegarde fichier non asynch en cours .....") ;
			Application.DoEvents();
			MIVENIX.TouchPanelCongig.saveToFile(false);
			this.listBox1.Items.Add("fichier sauvegardé") ;
			Application.DoEvents();

		
		}
		/// <summary>
		/// Starts a background load of individus, with the number from textBoxTestCourant;
		/// loadIndividus_loadEnded receives the result.
		/// </summary>
		private void loadIndividusAsynch()
		{
			LoadListIndividuAsynch loadIndividu = new LoadListIndividuAsynch();
			loadIndividu.loadEnded += new EventHandler(loadIndividus_loadEnded);
			loadIndividu.loadAsynch(true,Convert.ToInt32(textBoxTestCourant.Text));
		}
		/// <summary>
		/// The sender is cast to both LoadListIndividu and LoadListIndividuAsynch, so the event
		/// source must be both. A loaded list replaces the client object's list, and a server error
		/// is still reported after a successful load.
		/// </summary>
		private void loadIndividus_loadEnded(object sender, EventArgs e)
		{
			if ( ((LoadListIndividu)sender).listIndividus != null)
			{
				this.addListBox(((LoadListIndividu)sender).listIndividus.count.ToString() + " individus chargés depuis serveur " + ((LoadListIndividu)sender).loadedFromServeur.ToString());
				_touchPanelClientObject.listIndividus = ((LoadListIndividu)sender).listIndividus;
			}else
				this.addListBox("Liste individus null");
			if (((LoadListIndividuAsynch)sender).erreurFromServeur != null)
			{
				this.addListBox("Erreur from serveur " + ((LoadListIndividuAsynch)sender).erreurFromServeur);
			}
		}


		/// <summary>
		/// The progress form is hidden by the catch if starting fails, otherwise by
		/// loadIndividuAsynch_ended.
		/// </summary>
		private void loadIndividusFromServeurAsynch()
		{
			ProgressDelegate progress = QUAMERA.WaitForm.ShowProgress("Chargement des individus en cours ...");
			try
			{
				LoadIndividusFromServeurAsynch	loadIndividu = new LoadIndividusFromServeurAsynch();
				loadIndividu.progress = progress;
				loadIndividu.ended += new QUAMERA.QUAMERATimeOutThreadAction.EndedEventHandler(loadIndividuAsynch_ended);
				loadIndividu.execute(Convert.ToInt32(textBoxTestCourant.Text));
				listBox1.Items.Add("Chargement des individus en cours");

			}
			catch
			{
				QUAMERA.WaitForm.Hide();
				MessageForm.Show("erreur");
			}
		}
		/// <summary>
		/// A time-out is checked before the error text. Either one returns early, so the client
		/// object's list stays unchanged.
		/// </summary>
		private void loadIndividuAsynch_ended(object sender, QUAMERA.QUAMERATimeOutThreadAction.EndedEventArgs e)
		{
			QUAMERA.WaitForm.Hide();
			if (e.timeOutReached ==true)
			{
				this.addListBox("Erreur - Arret suite TimeOut ");
				return;
			}
			if (e.erreur != null  &&  e.erreur != "")
			{
				this.addListBox("Erreur : " + e.erreur  );
				return;
			}

			if ( ((LoadIndividusFromServeurAsynch)sender).listIndividus != null)
			{
				this.addListBox(((LoadIndividusFromServeurAsynch)sender).listIndividus.count.ToString() + "individus chargés" );
				_touchPanelClientObject.listIndividus = ((LoadListIndividu)sender).listIndividus;
			}
			else
				this.addListBox("Liste individus null");
		}
		private void buttonLoadFichierBadges_Click(object sender, System.EventArgs e)
		{
			// Subscribes again on every click, so after three clicks a single completion shows the
			// flash three times.
			_touchPanelClientObject.loadFichierBadgesEnded +=new EventHandler(_touchPanelClientObject_loadFichierBadgesEnded);			
			_touchPanelClientObject.loadFichierBadgesFromServeurAsynch();
		}

		private void _touchPanelClientObject_loadFichierBadgesEnded(object sender, EventArgs e)
		{
			QUAMERA.MessageForm.ShowFlash("Fichier badge chargé");
		}

		private void buttonLoadFichierIndividus_Click(object sender, System.EventArgs e)
		{
			// The flash appears once the call returns without throwing; exceptions are not caught
			// here.
			_touchPanelClientObject.loadFichierIndividusFromServeur();
			QUAMERA.MessageForm.ShowFlash("Fichier individus chargé");
		}


		private void buttonPrintTicket_Click(object sender, System.EventArgs e)
		{

			// The dialog gets the client object's barcode printer and is disposed by the using
			// block after ShowDialog returns.
			using ( PrintTicketFormTest form = new PrintTicketFormTest(_touchPanelClientObject.printerCodeBarre))	
			{
				form.ShowDialog();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer-generated layout. All four relay buttons share buttonOpenRelay_Click, and
		/// buttonReadPortSerie1 is wired to button1_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonClose = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.buttonPassage = new System.Windows.Forms.Button();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.buttonGetPhoto = new System.Windows.Forms.Button();
			this.buttonClearPhoto = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.checkBoxDisplayPhoto = new System.Windows.Forms.CheckBox();
			this.buttonOpenRelay = new System.Windows.Forms.Button();
			this.buttonTestCompteur = new System.Windows.Forms.Button();
			this.textBoxCompteur = new System.Windows.Forms.TextBox();
			this.buttonCheckMAJfromServeur = new System.Windows.Forms.Button();
			this.buttonClearLogFile = new System.Windows.Forms.Button();
			this.buttonReadPortSerie1 = new System.Windows.Forms.Button();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.buttonDisplayAfficheur = new System.Windows.Forms.Button();
			this.textBoxAfficheurL1 = new System.Windows.Forms.TextBox();
			this.textBoxAfficheurL2 = new System.Windows.Forms.TextBox();
			this.buttonSendMessage = new System.Windows.Forms.Button();
			this.textBoxSendMessage = new System.Windows.Forms.TextBox();
			this.buttonTestPhotocopieur = new System.Windows.Forms.Button();
			this.buttonTestCourant = new System.Windows.Forms.Button();
			this.textBoxTestCourant = new System.Windows.Forms.TextBox();
			this.buttonLoadFichierBadges = new System.Windows.Forms.Button();
			this.buttonReadPortSerie2 = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBoxDelaymsrelay = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonTestCourant2 = new System.Windows.Forms.Button();
			this.buttonLoadFichierIndividus = new System.Windows.Forms.Button();
			this.buttonOpenRelay2 = new System.Windows.Forms.Button();
			this.buttonOpenRelay3 = new System.Windows.Forms.Button();
			this.buttonOpenRelay4 = new System.Windows.Forms.Button();
			this.buttonPrintTicket = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.buttonClose.Location = new System.Drawing.Point(661, 251);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(134, 46);
			this.buttonClose.TabIndex = 1;
			this.buttonClose.TabStop = false;
			this.buttonClose.Text = "Fermer";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// textBox1
			// 
			this.textBox1.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.textBox1.Location = new System.Drawing.Point(3, 26);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(185, 35);
			this.textBox1.TabIndex = 0;
			// 
			// buttonPassage
			// 
			this.buttonPassage.Location = new System.Drawing.Point(3, 58);
			this.buttonPassage.Name = "buttonPassage";
			this.buttonPassage.Size = new System.Drawing.Size(185, 28);
			this.buttonPassage.TabIndex = 2;
			this.buttonPassage.Text = "Passage";
			this.buttonPassage.Click += new System.EventHandler(this.buttonPassage_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.Black;
			this.pictureBox.Location = new System.Drawing.Point(625, 14);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(158, 170);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(3, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(187, 20);
			this.label1.Text = "badge ou ID de l'individu";
			// 
			// buttonGetPhoto
			// 
			this.buttonGetPhoto.Location = new System.Drawing.Point(626, 148);
			this.buttonGetPhoto.Name = "buttonGetPhoto";
			this.buttonGetPhoto.Size = new System.Drawing.Size(113, 32);
			this.buttonGetPhoto.TabIndex = 5;
			this.buttonGetPhoto.Text = "Photo";
			this.buttonGetPhoto.Click += new System.EventHandler(this.buttonGetPhoto_Click);
			// 
			// buttonClearPhoto
			// 
			this.buttonClearPhoto.Location = new System.Drawing.Point(625, 186);
			this.buttonClearPhoto.Name = "buttonClearPhoto";
			this.buttonClearPhoto.Size = new System.Drawing.Size(158, 20);
			this.buttonClearPhoto.TabIndex = 6;
			this.buttonClearPhoto.Text = "Effacer";
			this.buttonClearPhoto.Click += new System.EventHandler(this.buttonClearPhoto_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(626, 229);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(144, 20);
			this.label2.Text = "label2";
			// 
			// checkBoxDisplayPhoto
			// 
			this.checkBoxDisplayPhoto.Checked = true;
			this.checkBoxDisplayPhoto.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxDisplayPhoto.Location = new System.Drawing.Point(625, 202);
			this.checkBoxDisplayPhoto.Name = "checkBoxDisplayPhoto";
			this.checkBoxDisplayPhoto.Size = new System.Drawing.Size(145, 19);
			this.checkBoxDisplayPhoto.TabIndex = 13;
			this.checkBoxDisplayPhoto.Text = "Afficher photo";
			// 
			// buttonOpenRelay
			// 
			this.buttonOpenRelay.Location = new System.Drawing.Point(13, 14);
			this.buttonOpenRelay.Name = "buttonOpenRelay";
			this.buttonOpenRelay.Size = new System.Drawing.Size(113, 31);
			this.buttonOpenRelay.TabIndex = 17;
			this.buttonOpenRelay.Tag = "1";
			this.buttonOpenRelay.Text = "Ouvrir le relais";
			this.buttonOpenRelay.Click += new System.EventHandler(this.buttonOpenRelay_Click);
			// 
			// buttonTestCompteur
			// 
			this.buttonTestCompteur.Location = new System.Drawing.Point(13, 160);
			this.buttonTestCompteur.Name = "buttonTestCompteur";
			this.buttonTestCompteur.Size = new System.Drawing.Size(113, 37);
			this.buttonTestCompteur.TabIndex = 21;
			this.buttonTestCompteur.Text = "Tester compteur";
			this.buttonTestCompteur.Click += new System.EventHandler(this.buttonTestCompteur_Click);
			// 
			// textBoxCompteur
			// 
			this.textBoxCompteur.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular);
			this.textBoxCompteur.Location = new System.Drawing.Point(132, 162);
			this.textBoxCompteur.Name = "textBoxCompteur";
			this.textBoxCompteur.Size = new System.Drawing.Size(66, 35);
			this.textBoxCompteur.TabIndex = 23;
			this.textBoxCompteur.Text = "8888";
			// 
			// buttonCheckMAJfromServeur
			// 
			this.buttonCheckMAJfromServeur.Location = new System.Drawing.Point(204, 223);
			this.buttonCheckMAJfromServeur.Name = "buttonCheckMAJfromServeur";
			this.buttonCheckMAJfromServeur.Size = new System.Drawing.Size(188, 31);
			this.buttonCheckMAJfromServeur.TabIndex = 27;
			this.buttonCheckMAJfromServeur.Text = "Vérification MAJ du serveur";
			this.buttonCheckMAJfromServeur.Click += new System.EventHandler(this.buttonCheckMAJfromServeur_Click);
			// 
			// buttonClearLogFile
			// 
			this.buttonClearLogFile.Location = new System.Drawing.Point(13, 263);
			this.buttonClearLogFile.Name = "buttonClearLogFile";
			this.buttonClearLogFile.Size = new System.Drawing.Size(185, 28);
			this.buttonClearLogFile.TabIndex = 31;
			this.buttonClearLogFile.Text = "Effacer fichier log";
			this.buttonClearLogFile.Click += new System.EventHandler(this.buttonClearLogFile_Click);
			// 
			// buttonReadPortSerie1
			// 
			this.buttonReadPortSerie1.Location = new System.Drawing.Point(13, 88);
			this.buttonReadPortSerie1.Name = "buttonReadPortSerie1";
			this.buttonReadPortSerie1.Size = new System.Drawing.Size(222, 33);
			this.buttonReadPortSerie1.TabIndex = 35;
			this.buttonReadPortSerie1.Text = "Lire port com Badge port série  1";
			this.buttonReadPortSerie1.Click += new System.EventHandler(this.button1_Click);
			// 
			// listBox1
			// 
			this.listBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.listBox1.Location = new System.Drawing.Point(13, 302);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(775, 146);
			this.listBox1.TabIndex = 36;
			// 
			// buttonDisplayAfficheur
			// 
			this.buttonDisplayAfficheur.Location = new System.Drawing.Point(13, 203);
			this.buttonDisplayAfficheur.Name = "buttonDisplayAfficheur";
			this.buttonDisplayAfficheur.Size = new System.Drawing.Size(186, 27);
			this.buttonDisplayAfficheur.TabIndex = 40;
			this.buttonDisplayAfficheur.Text = "Afficheur Pos OCD 100";
			this.buttonDisplayAfficheur.Visible = false;
			this.buttonDisplayAfficheur.Click += new System.EventHandler(this.buttonDisplayAfficheur_Click);
			// 
			// textBoxAfficheurL1
			// 
			this.textBoxAfficheurL1.Location = new System.Drawing.Point(3, 88);
			this.textBoxAfficheurL1.Name = "textBoxAfficheurL1";
			this.textBoxAfficheurL1.Size = new System.Drawing.Size(185, 23);
			this.textBoxAfficheurL1.TabIndex = 41;
			this.textBoxAfficheurL1.Text = "Nom indivdu prenom";
			// 
			// textBoxAfficheurL2
			// 
			this.textBoxAfficheurL2.Location = new System.Drawing.Point(3, 117);
			this.textBoxAfficheurL2.Name = "textBoxAfficheurL2";
			this.textBoxAfficheurL2.Size = new System.Drawing.Size(185, 23);
			this.textBoxAfficheurL2.TabIndex = 42;
			this.textBoxAfficheurL2.Text = "Passage autorise";
			// 
			// buttonSendMessage
			// 
			this.buttonSendMessage.Location = new System.Drawing.Point(430, 172);
			this.buttonSendMessage.Name = "buttonSendMessage";
			this.buttonSendMessage.Size = new System.Drawing.Size(193, 34);
			this.buttonSendMessage.TabIndex = 46;
			this.buttonSendMessage.Text = "Envoyer message au serveur";
			this.buttonSendMessage.Click += new System.EventHandler(this.buttonSendMessage_Click);
			// 
			// textBoxSendMessage
			// 
			this.textBoxSendMessage.Location = new System.Drawing.Point(430, 212);
			this.textBoxSendMessage.Name = "textBoxSendMessage";
			this.textBoxSendMessage.Size = new System.Drawing.Size(193, 23);
			this.textBoxSendMessage.TabIndex = 47;
			this.textBoxSendMessage.Text = "essai message pour serveur";
			// 
			// buttonTestPhotocopieur
			// 
			this.buttonTestPhotocopieur.Location = new System.Drawing.Point(427, 262);
			this.buttonTestPhotocopieur.Name = "buttonTestPhotocopieur";
			this.buttonTestPhotocopieur.Size = new System.Drawing.Size(222, 34);
			this.buttonTestPhotocopieur.TabIndex = 51;
			this.buttonTestPhotocopieur.Text = "Photocopieur : test passage badge ";
			this.buttonTestPhotocopieur.Click += new System.EventHandler(this.buttonTestPhotocopieur_Click);
			// 
			// buttonTestCourant
			// 
			this.buttonTestCourant.Location = new System.Drawing.Point(13, 234);
			this.buttonTestCourant.Name = "buttonTestCourant";
			this.buttonTestCourant.Size = new System.Drawing.Size(92, 28);
			this.buttonTestCourant.TabIndex = 55;
			this.buttonTestCourant.Text = "Test courant";
			this.buttonTestCourant.Click += new System.EventHandler(this.buttonTestCourant_Click);
			// 
			// textBoxTestCourant
			// 
			this.textBoxTestCourant.Location = new System.Drawing.Point(430, 239);
			this.textBoxTestCourant.Name = "textBoxTestCourant";
			this.textBoxTestCourant.Size = new System.Drawing.Size(100, 23);
			this.textBoxTestCourant.TabIndex = 59;
			this.textBoxTestCourant.Text = "2000000";
			// 
			// buttonLoadFichierBadges
			// 
			this.buttonLoadFichierBadges.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
			this.buttonLoadFichierBadges.Location = new System.Drawing.Point(204, 258);
			this.buttonLoadFichierBadges.Name = "buttonLoadFichierBadges";
			this.buttonLoadFichierBadges.Size = new System.Drawing.Size(188, 33);
			this.buttonLoadFichierBadges.TabIndex = 63;
			this.buttonLoadFichierBadges.Text = "Charger fichier badges";
			this.buttonLoadFichierBadges.Click += new System.EventHandler(this.buttonLoadFichierBadges_Click);
			// 
			// buttonReadPortSerie2
			// 
			this.buttonReadPortSerie2.Location = new System.Drawing.Point(13, 123);
			this.buttonReadPortSerie2.Name = "buttonReadPortSerie2";
			this.buttonReadPortSerie2.Size = new System.Drawing.Size(222, 34);
			this.buttonReadPortSerie2.TabIndex = 67;
			this.buttonReadPortSerie2.Text = "Lire port com Badge port série  2";
			this.buttonReadPortSerie2.Click += new System.EventHandler(this.buttonReadPortSerie2_Click);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.textBox1);
			this.panel1.Controls.Add(this.buttonPassage);
			this.panel1.Controls.Add(this.textBoxAfficheurL1);
			this.panel1.Controls.Add(this.textBoxAfficheurL2);
			this.panel1.Location = new System.Drawing.Point(427, 14);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(193, 151);
			// 
			// textBoxDelaymsrelay
			// 
			this.textBoxDelaymsrelay.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
			this.textBoxDelaymsrelay.Location = new System.Drawing.Point(250, 17);
			this.textBoxDelaymsrelay.Name = "textBoxDelaymsrelay";
			this.textBoxDelaymsrelay.Size = new System.Drawing.Size(66, 26);
			this.textBoxDelaymsrelay.TabIndex = 70;
			this.textBoxDelaymsrelay.Text = "1000";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(322, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(59, 20);
			this.label3.Text = "délai ms";
			// 
			// buttonTestCourant2
			// 
			this.buttonTestCourant2.Location = new System.Drawing.Point(106, 234);
			this.buttonTestCourant2.Name = "buttonTestCourant2";
			this.buttonTestCourant2.Size = new System.Drawing.Size(92, 28);
			this.buttonTestCourant2.TabIndex = 74;
			this.buttonTestCourant2.Text = "Test courant";
			this.buttonTestCourant2.Click += new System.EventHandler(this.buttonTestCourant2_Click);
			// 
			// buttonLoadFichierIndividus
			// 
			this.buttonLoadFichierIndividus.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular);
			this.buttonLoadFichierIndividus.Location = new System.Drawing.Point(204, 188);
			this.buttonLoadFichierIndividus.Name = "buttonLoadFichierIndividus";
			this.buttonLoadFichierIndividus.Size = new System.Drawing.Size(188, 33);
			this.buttonLoadFichierIndividus.TabIndex = 79;
			this.buttonLoadFichierIndividus.Text = "Charger fichier individus";
			this.buttonLoadFichierIndividus.Click += new System.EventHandler(this.buttonLoadFichierIndividus_Click);
			// 
			// buttonOpenRelay2
			// 
			this.buttonOpenRelay2.Location = new System.Drawing.Point(132, 14);
			this.buttonOpenRelay2.Name = "buttonOpenRelay2";
			this.buttonOpenRelay2.Size = new System.Drawing.Size(113, 31);
			this.buttonOpenRelay2.TabIndex = 84;
			this.buttonOpenRelay2.Tag = "2";
			this.buttonOpenRelay2.Text = "Ouvrir le relais 2";
			this.buttonOpenRelay2.Click += new System.EventHandler(this.buttonOpenRelay_Click);
			// 
			// buttonOpenRelay3
			// 
			this.buttonOpenRelay3.Location = new System.Drawing.Point(13, 51);
			this.buttonOpenRelay3.Name = "buttonOpenRelay3";
			this.buttonOpenRelay3.Size = new System.Drawing.Size(113, 31);
			this.buttonOpenRelay3.TabIndex = 89;
			this.buttonOpenRelay3.Tag = "2";
			this.buttonOpenRelay3.Text = "Ouvrir le relais 3";
			this.buttonOpenRelay3.Click += new System.EventHandler(this.buttonOpenRelay_Click);
			// 
			// buttonOpenRelay4
			// 
			this.buttonOpenRelay4.Location = new System.Drawing.Point(132, 51);
			this.buttonOpenRelay4.Name = "buttonOpenRelay4";
			this.buttonOpenRelay4.Size = new System.Drawing.Size(113, 31);
			this.buttonOpenRelay4.TabIndex = 90;
			this.buttonOpenRelay4.Tag = "2";
			this.buttonOpenRelay4.Text = "Ouvrir le relais 4";
			this.buttonOpenRelay4.Click += new System.EventHandler(this.buttonOpenRelay_Click);
			// 
			// buttonPrintTicket
			// 
			this.buttonPrintTicket.Location = new System.Drawing.Point(258, 123);
			this.buttonPrintTicket.Name = "buttonPrintTicket";
			this.buttonPrintTicket.Size = new System.Drawing.Size(123, 34);
			this.buttonPrintTicket.TabIndex = 95;
			this.buttonPrintTicket.Text = "Imprimer un ticket";
			this.buttonPrintTicket.Click += new System.EventHandler(this.buttonPrintTicket_Click);
			// 
			// TestForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(798, 455);
			this.Controls.Add(this.buttonPrintTicket);
			this.Controls.Add(this.buttonOpenRelay4);
			this.Controls.Add(this.buttonOpenRelay3);
			this.Controls.Add(this.buttonOpenRelay2);
			this.Controls.Add(this.buttonLoadFichierIndividus);
			this.Controls.Add(this.buttonTestCourant2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.textBoxDelaymsrelay);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.buttonReadPortSerie2);
			this.Controls.Add(this.buttonLoadFichierBadges);
			this.Controls.Add(this.textBoxTestCourant);
			this.Controls.Add(this.buttonTestCourant);
			this.Controls.Add(this.buttonTestPhotocopieur);
			this.Controls.Add(this.textBoxSendMessage);
			this.Controls.Add(this.buttonSendMessage);
			this.Controls.Add(this.buttonDisplayAfficheur);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.buttonReadPortSerie1);
			this.Controls.Add(this.buttonClearLogFile);
			this.Controls.Add(this.buttonCheckMAJfromServeur);
			this.Controls.Add(this.textBoxCompteur);
			this.Controls.Add(this.buttonTestCompteur);
			this.Controls.Add(this.buttonOpenRelay);
			this.Controls.Add(this.checkBoxDisplayPhoto);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonClearPhoto);
			this.Controls.Add(this.buttonGetPhoto);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.buttonClose);
			this.Name = "TestForm";
			this.Text = "TestForm";
			this.Closed += new System.EventHandler(this.TestForm_Closed);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	}
}
