/*
 * Drives a count display over a serial port at 1200 baud. start opens the port; displayCount
 * formats a number and sends it through sendMessage, which returns true after sending unless
 * acknowledgement waiting is on. Every exception is caught and reported as false.
 */
namespace MIVENIX
{
	public class CompteurQUAMERASerial : CompteurQUAMERADisplayInterface
	{
		private MIVENIXSerialPort _serialPort;
		private int _SerialBaudRate = 1200;
		private bool _waitACK = false;
		public CompteurQUAMERASerial(int v_comNumber)
		{
			this._serialPort = new MIVENIXSerialPort(v_comNumber, this._SerialBaudRate);
		}
		public override string ToString()
		{
			return this._serialPort.PortName;
		}

		public bool displayCount(int value)
		{
			// The value is padded to at least four characters: 7 gives "0007", 12345 stays
			// "12345", and -5 gives "00-5".
			string msg = value.ToString().PadLeft(4,'0');            
			msg = "0C" + msg;
			return this.sendMessage(msg);
		}
		public bool start()
		{
			try
			{
				this._serialPort.Open();
				return this.init();
			}
			catch
			{
				return false;
			}
		}
		public void stop()
		{
			try
			{
				this._serialPort.Close();
			}
			catch
			{
			}
		}
		/// <summary>
		/// Clears _waitACK for the duration of the test send so the result depends only on writing
		/// to the port, then restores the previous setting.
		/// </summary>
		public bool test()
		{
			bool result = false;
			bool waitACK = this._waitACK;
			try
			{
				this._waitACK = false;
				result = this.displayCount(1234);
			}
			catch
			{
				result = false;
			}
			this._waitACK = waitACK;
			return result;
		}
		private bool init()
		{
			return true;
		}
        private bool sendMessage(string msg)
		{
			try
			{
				_serialPort.sendString(msg);
				if (this._waitACK)
				{
					// With acknowledgement on, the result is that of waitReceiveACK called with
					// 500.
					return this._serialPort.waitReceiveACK(500);
				}
				else
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}
	}
}
