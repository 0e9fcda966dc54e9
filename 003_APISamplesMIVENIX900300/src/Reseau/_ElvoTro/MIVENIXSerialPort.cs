/*
 * Extends SerialPort with framed message exchange (STX and ETX around a payload), ACK waits and
 * length-prefixed transfers of buffers and files. Big buffers are sent in 2048-byte packets, each
 * followed by an ACK from the receiver. Each transfer starts with a 4-byte little-endian length
 * that the receiver echoes back. Under Mono, Open starts a polling thread that raises
 * DataReceived, because the base event never fires there. The default 4000 ms timeout and the
 * framing bytes are instance state shared by all methods.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Ports;

namespace MIVENIX
{
	public class MIVENIXSerialPort : SerialPort
	{
		/// <summary>
		/// Default wait used by waitReceiveBuffer, by sendBigBuffer's ACK waits, by sendFile's echo
		/// wait, and by waitReceiveACK when 0 is passed.
		/// </summary>
		private int _timeOut_ms = 4000;
		/// <summary>
		/// The sender waits for an ACK after each packet of this size, and the receiver sends one
		/// every time this many bytes arrive, so both ends must use the same value.
		/// </summary>
		private const int c_bufferSize = 2048; // ne pas modifier (MIVENIXDuplex)
		private byte _ETX = 0x03;
		private byte _STX = 0x02;
		private byte _ACK = 0x06;

		/// <summary>
		/// Setting STX or ETX to 0 leaves that byte out of frames built by sendBuffer.
		/// </summary>
		public byte ETX { get { return _ETX; } set { _ETX = value; } }
		public byte STX { get { return _STX; } set { _STX = value; } }
		public byte ACK { get { return _ACK; } set { _ACK = value; } }

        public MIVENIXSerialPort(string comNumber) : base(comNumber) { }
		public MIVENIXSerialPort(int comNumber) : base("COM" + comNumber.ToString()) { }
		public MIVENIXSerialPort(int comNumber, int vSpeed) : base("COM" + comNumber.ToString()) { BaudRate = vSpeed; }

		/// <summary>
		/// Copy of the subscribed handlers that the Mono polling thread invokes directly.
		/// </summary>
		private SerialDataReceivedEventHandler _dataReceived;
		/// <summary>
		/// Generation counter: each Open increments it, and an older polling thread stops once it
		/// sees a newer value.
		/// </summary>
		private int _openCount = 0;

		/// <summary>
		/// Sous Mono, SerialPort ne déclenche jamais DataReceived : Open() lance alors un thread qui le déclenche
		/// tant que le port reste ouvert.
		/// </summary>
		public new event SerialDataReceivedEventHandler DataReceived
		{
			// Each handler is kept both on the base event and in the private copy, so it fires on
			// either runtime.
			add { base.DataReceived += value; _dataReceived += value; }
			remove { base.DataReceived -= value; _dataReceived -= value; }
		}

		public new void Open()
		{
			base.Open();
			if (Type.GetType("Mono.Runtime") != null)
			{
				// Captured per thread so that a close followed by a new Open retires the previous
				// thread.
				int open = ++_openCount;
				Thread thread = new Thread(delegate()
				{
					try
					{
						while (IsOpen && open == _openCount)
						{
							SerialDataReceivedEventHandler handler = _dataReceived;
							// Handlers receive null event args and are called every 20 ms while
							// bytes are pending. An exception silently ends the thread.
							if (handler != null && BytesToRead > 0)
								handler(this, null);
							Thread.Sleep(20);
						}
					}
					catch { }
				});
				// A background thread does not keep the process alive after the application exits.
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Method: writes an char buffer at the current character position and advances the character position by the number of bytes written.
		/// Returns: n/a.
		/// Exceptions: ArgumentNullException, InvalidOperationException, ArgumentOutOfRangeException.
		/// </summary>
		public void Write(byte[] buffer)
		{
			// write the count, offset, and buffer contents
			Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Method: reads a framed message from the serial port which starts with STX and is terminated with ETX.
		/// Returns: the received data.
		/// Exceptions: MIVENIXSerialTimeOutException, InvalidOperationException.
		/// </summary>
		public byte[] waitReceiveBuffer()
		{
            // Bytes before STX are read and discarded one at a time. After STX, each available
            // chunk is read, and bytes up to the first ETX are kept. Example: STX A B ETX C
            // returns A B, and C is lost.
            bool fin = false;
            DateTime timeStart = DateTime.Now;
			int timeActif = 0;
			bool debutRecu = false;
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				while(!fin)
				{
					if(BytesToRead > 0)
					{
						if(!debutRecu)
						{
							byte[] debut = new byte[1];
							Read(debut, 0, 1);
							debutRecu = (debut[0]==STX);
						}
						else
						{
							byte[] buf = new byte[BytesToRead];
							Read(buf, 0, buf.Length);
							int nData = 0;
							foreach(byte bii in buf)
							{
								if(bii==ETX) {fin = true; break;}
								nData++;
							}
							memoryStream.Write(buf, 0, nData);
						}
					}
					else
					{
						// The clock is checked about every 51 idle passes. The timeout runs from
						// the start of the call, not from the last byte received.
						if(timeActif++>50)
						{
							timeActif = 0;
							if(timeStart.AddMilliseconds(_timeOut_ms).CompareTo(DateTime.Now)<0)
							{
								throw(new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur"));
							}
						}
					}
				}
				return(memoryStream.ToArray());
			}
			finally
			{
				memoryStream.Close();
			}
		}

		public string waitReceiveString()
		{
			byte[] buf = waitReceiveBuffer();
			// The payload is decoded as UTF-8, matching sendString.
			return(System.Text.Encoding.UTF8.GetString(buf, 0, buf.Length));
		}

		/// <summary>
		/// Method: teste la reception de l'acquittement ACK.
		/// Returns: bool reception acquittement.
		/// Exceptions: n/a.
		/// </summary>
        public bool waitReceiveACK(int v_timeOut_ms)
		{
			// 0 selects the default timeout.
			if(v_timeOut_ms==0)
				v_timeOut_ms = _timeOut_ms;
            bool rep = false;
            DateTime timeStart = DateTime.Now;
			try
			{
				// ReadTimeout stays set on the port after this call and affects later blocking
				// reads. A timeout or any other error returns false.
				ReadTimeout = v_timeOut_ms;
				rep = ReadByte()==ACK;
			}
			catch{rep = false;}
			return(rep);
		}

		/// <summary>
		/// Method: writes an char buffer at the current character position.
		/// The buffer is framed with STX and ETX when they are not zero.
		/// Returns: n/a.
		/// Exceptions: ArgumentNullException, IOException, InvalidOperationException, TimeoutException.
		/// </summary>
		public void sendBuffer(byte[] buffer)
		{
			// Frame the input with ETX and STX
			int nChar = 0;
			// One extra byte for each non-zero framing byte: a 3-byte payload becomes STX p p p
			// ETX (5 bytes), or 4 bytes when STX is 0.
			int lengthBuffer = buffer.Length;
			if(STX!=0)
				lengthBuffer++;
			if(ETX != 0)
				lengthBuffer++;

			// Allocate a string array large enough to hold our input plus terminator
			byte[] sendBuffer = new byte[lengthBuffer];

			// Construct our message frame
			nChar = 0;
			if(STX!=0)
			{
				sendBuffer[nChar] = STX;
				nChar++;
			}
			// The payload goes after the optional STX, and ETX always takes the last slot. A
			// closed port is opened through the overriding Open.
			buffer.CopyTo(sendBuffer, nChar);
			if(ETX!=0)
				sendBuffer[sendBuffer.Length-1] = ETX;

			// open the com port if not already open
			if(!IsOpen)
				Open();

			// write out the message including STX and ETX
			Write(sendBuffer, 0, sendBuffer.Length);
		}

		public void sendString(string value)
		{
			sendBuffer(Encoding.UTF8.GetBytes(value));
		}

		public void sendBigBuffer(byte[] buf)
		{
			byte[] bufInt = buf;
			byte[] taille = new byte[4];
			// Little-endian length: 5000 (0x1388) is sent as 88 13 00 00.
			taille[0] = (byte)(bufInt.Length & 0xFF);
			taille[1] = (byte)((bufInt.Length / 0x100) & 0xFF);
			taille[2] = (byte)((bufInt.Length / 0x10000) & 0xFF);
			taille[3] = (byte)((bufInt.Length / 0x1000000) & 0xFF);
			Write(taille, 0, taille.Length);   // taille
			// Reads back up to four bytes as the receiver's echo; their contents are not checked.
			Read(taille, 0, 4);
			int nCharEnvoye = 0;
			bool dernier = false;
			do
			{
				int sizePacket = 0;
				// Example: 5000 bytes go out as 2048, 2048 and 904. A length that is an exact
				// multiple of 2048 ends with an empty packet whose ACK wait takes the receiver's
				// closing ACK.
				if(buf.Length - nCharEnvoye < c_bufferSize)
				{
					sizePacket = buf.Length - nCharEnvoye;
					dernier = true;
				}
				else
					sizePacket = c_bufferSize;
				byte[] pack = new byte[sizePacket];
				Array.Copy(buf, nCharEnvoye, pack, 0, sizePacket);
				nCharEnvoye += sizePacket;
				Write(pack, 0, pack.Length);              
				if(!waitReceiveACK(_timeOut_ms))
					throw(new QUAMERA.QUAMERATimeOutException("Délai attente ACK dépassé"));
			}while(!dernier);
			// Drops any bytes still pending once the last ACK has been received.
			DiscardInBuffer();
		}
		public MemoryStream receiveBigBuffer(int timeout_ms)
		{
			MemoryStream rep = new MemoryStream();
			try
			{
				int taille;
				byte[] tailleB = new byte[4];
				byte[] charACK = {ACK};
				DateTime dtTaille = DateTime.Now;
				// Polls every 20 ms until all four length bytes have arrived or timeout_ms has
				// passed.
				while(BytesToRead<4)
				{
					if(dtTaille.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now)<0)
						throw(new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur"));
					Thread.Sleep(20);
				}
				Read(tailleB, 0, 4);
				taille = tailleB[3]*0x1000000 + tailleB[2]*0x10000 + tailleB[1]*0x100 + tailleB[0];
				// Echoes the length back as the confirmation that sendBigBuffer reads.
				Write(tailleB, 0, 4);

				int nChar = 0;
				int nCharPourPacket = 0;
				DateTime dtStart = DateTime.Now;
				int timeActif = 0;
				int nPacket = taille/c_bufferSize;
				while(nChar < taille)
				{
					int nData = BytesToRead;
					if(nData>0)
					{
						// Reads only when a whole packet is pending or the remainder fits in one
						// packet. With 5000 bytes it waits for 2048 twice, then takes the last 904
						// as they arrive.
						if((nData>=c_bufferSize) || (taille-nChar<=c_bufferSize))
						{
							byte[] donneeRecu = new byte[nData];
							int nCharRecu = Read(donneeRecu, 0, donneeRecu.Length);
							nChar += nCharRecu;
							nCharPourPacket += nCharRecu;
							// The counter resets to 0 rather than subtracting, which works because
							// the sender waits for this ACK before sending more.
							if(nCharPourPacket>=c_bufferSize)
							{
								nCharPourPacket = 0;
								Write(charACK);
							}
							rep.Write(donneeRecu, 0, nCharRecu);
							continue;
						}
					}
					if(timeActif++>50)
					{
						timeActif = 0;
						// One deadline covers the whole transfer from the start of the data phase;
						// progress does not extend it.
						if(dtStart.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now)<0)
						{
							throw(new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur"));
						}
					}
				}
				// A final ACK after the whole buffer has arrived; for a 5000-byte transfer it
				// answers the sender's third ACK wait.
				Write(charACK);
				return(rep);
			}
			catch{if(rep != null) rep.Close(); throw;}
		}
		public void sendFile(string filename)
		{
			// FileMode.Open throws if the file does not exist.
			FileStream fs = new FileStream(filename, FileMode.Open);
			try
			{
				int taille;
				taille = (int)fs.Length;
				byte[] tailleB = new byte[4];
				tailleB[0] = (byte)(fs.Length & 0xFF);
				tailleB[1] = (byte)((fs.Length / 0x100) & 0xFF);
				tailleB[2] = (byte)((fs.Length / 0x10000) & 0xFF);
				tailleB[3] = (byte)((fs.Length / 0x1000000) & 0xFF);
				Write(tailleB, 0, tailleB.Length);
				DateTime dtTaille = DateTime.Now;
				// Waits up to the default timeout for the four echoed length bytes.
				while(BytesToRead<4)
				{
					if(dtTaille.AddMilliseconds(_timeOut_ms).CompareTo(DateTime.Now)<0)
						throw(new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur"));
					Thread.Sleep(20);
				}
				Read(tailleB, 0, 4);
				int nChar;
				// After the echo, the file goes out in 2048-byte chunks without waiting for any
				// ACK.
				do
				{
					nChar = 0;
					byte[] donnee = new byte[c_bufferSize];
					nChar = fs.Read(donnee, 0, c_bufferSize);
					if(nChar>0)
						Write(donnee, 0, nChar);
				}while(nChar>0);
			}
			finally
			{
				fs.Close();
			}
		}
		public void receiveFile(string filename, int timeout_ms)
		{
			// An existing file is deleted first, so a failed transfer leaves a partial file in its
			// place.
			if(File.Exists(filename))
				File.Delete(filename);
			FileStream fs = new FileStream(filename, FileMode.Create);
			try
			{
				int taille;
				byte[] tailleB = new byte[4];
				// Blocking reads for the length bytes, limited only by the port's ReadTimeout,
				// repeat until all four have arrived.
				int nLu = Read(tailleB, 0, tailleB.Length);
				while(nLu < tailleB.Length)
					nLu += Read(tailleB, nLu, tailleB.Length - nLu);
				taille = tailleB[3]*0x1000000 + tailleB[2]*0x10000 + tailleB[1]*0x100 + tailleB[0];
				Write(tailleB, 0, tailleB.Length);
				int nTaille = 0;
				int nData;
				DateTime dtStart = DateTime.Now;
				while(nTaille < taille)
				{
					nData = BytesToRead;
					if(nData>0)
					{
						byte[] donneeRecu = new byte[nData];
						int nCharRecu = Read(donneeRecu, 0, donneeRecu.Length);
						fs.Write(donneeRecu, 0, nCharRecu);
						// Flushing each chunk keeps the bytes received so far on disk if the
						// transfer later throws.
						fs.Flush();
						nTaille += nCharRecu;
					}
					else
					{
						// A timeout_ms of 0 waits indefinitely. Otherwise the limit runs from the
						// start of the data phase and is not reset by progress.
						if(timeout_ms != 0)
						{
							if(dtStart.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now)<0)
							{
								throw(new MIVENIXSerialTimeOutException("Délai d'attente dépassé"));
							}
						}
					}
				}
			}
			finally
			{
				fs.Close();
			}
		}
		public override string ToString()
		{
			// Example: a port opened with number 3 shows as "COM3".
			return(PortName);
		}
	}

	/// <summary>
	/// Deriving from QUAMERACommunicationTimeOutException lets callers that catch that base type
	/// also handle serial timeouts.
	/// </summary>
	public class MIVENIXSerialTimeOutException : QUAMERA.QUAMERACommunicationTimeOutException
	{
		public MIVENIXSerialTimeOutException(string msg) : base(msg)
		{
		}
		public MIVENIXSerialTimeOutException() : base()
		{
		}
	}
}
