/*
 * Drives a two-line, 20-character customer display over a serial port at 9600 baud. start opens
 * the port and stop closes it, ignoring errors. sendLignes pads or truncates each line and sends
 * them as one string that begins with the clear byte, and efface sends the clear byte alone.
 */
using System;

using DalraNor; 
using System.Windows.Forms;
using CodePPC.General; 

namespace MIVENIX
{
	public class AfficheurPOSLIGNE_OCD100 : AfficheurInterface
	{
 
		private const int _SerialBaudRate = 9600; 
		private const int _nLines = 2;
		private const int _ncar = 20;

        private const byte effaceCar = 0x0C;  // Ordre Effacement afficheur

		private MIVENIXSerialPort _serialPort;

		public AfficheurPOSLIGNE_OCD100(int v_comNumber)
		{
			_serialPort = new MIVENIXSerialPort(v_comNumber, _SerialBaudRate);            
		}

		public void sendLignes(string[] lines)
		{
			int i = 0;
			string message = "";
			foreach (string l in lines)
			{
                // Each line is cut to 20 characters and shorter ones are padded with spaces, so
                // "ABC" becomes "ABC" plus 17 spaces and the next line starts at a fixed position.
                message += l.Substring(0, Math.Min(l.Length, _ncar));

                if (l.Length < _ncar)
				{
                    for (int j = l.Length; j < _ncar;j++ )
                    {
                        message += " ";
                    }
				}
				if (++i > _nLines)
					break;
			}

            message = Convert.ToChar(effaceCar) + message; 
			sendMessage(message);

		}

		private bool sendMessage(String msg)
		{
			try
			{	
				_serialPort.sendString(msg);
				return true; 
			}
			catch 
			{
				return false; 
			}
		}

		public void efface()
		{
            byte[] buffer = new byte[1];
			buffer[0] = effaceCar;
			_serialPort.sendBuffer(buffer);
		}
			
		public bool start()
		{
			try
			{
				_serialPort.Open();
				return true; 
			}
			catch 
			{
				return false ;
			}
		}	

		public void stop()
		{
			try
			{
				_serialPort.Close();
			}
			catch 
			{
			}		
		}

	}
}
