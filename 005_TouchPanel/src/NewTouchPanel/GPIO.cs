/*
 * Wraps one pin of the Windows CE GPIO driver through coredll. openGPIODevice opens the "GPI1:"
 * device and must run before setGPIOValue or getGPIOValue, which pass the pin number as a 4-byte
 * buffer in DeviceIoControl requests. closeGPIODevice releases the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms; 

namespace DalraNor 
{
	/// <summary>
	/// Summary description for GPIO.
	/// </summary>
	class GPIO
	{
		[ DllImport( "coredll.dll", EntryPoint="CreateFile" )]
		private static extern IntPtr 
			CreateFile( string                lpFileName,        // file name
			uint                  dwDesiredAccess,            // access mode
			uint                  dwShareMode,                // share mode
			int                   lpSecurityAttributes,     // SD
			int                      dwCreationDisposition,    // how to create
			int                      dwFlagsAndAttributes,    // file attributes
			int                      hTemplateFile            // handle to template file
			);

		[DllImport("coredll.dll", SetLastError=true)]
		internal static extern bool DeviceIoControl(
			IntPtr hDevice,
			uint IoControlCode,
			byte[] InBuffer,
			uint nInBufferSize,
			byte[] OutBuffer,
			uint nOutBufferSize, 
			ref  uint pBytesReturned,
			IntPtr pOverlapped
			);

		[DllImport("coredll.dll", EntryPoint="CloseHandle")]
		private static extern int CloseHandle(IntPtr hObject );

		private const int    OPEN_EXISTING=3;
		private const uint    FILE_DEVICE_GPIDEV= 0x00008000;
		private const uint    METHOD_BUFFERED        = 0;
		private const uint    FILE_ANY_ACCESS       = 0;
		private const uint    GENERIC_READ           = 0x80000000;
		private const uint    GENERIC_WRITE          = 0x40000000;
		private const uint    IOCTL_USERGPIO_SET     = 0x80002004;
		private const uint    IOCTL_USERGPIO_CLR     = 0x80002008;
		private const uint    IOCTL_USERGPIO_GET     = 0x8000200C;

		#region local Variables
		private uint gpio;
		private IntPtr gpiodriver;
		#endregion

		#region constructeur
		public GPIO( uint gpio)
		{
			this.gpio=gpio;
		}

		#endregion
		#region méthode openGPIODevice
		public bool openGPIODevice()
		{
			gpiodriver = CreateFile("GPI1:",GENERIC_READ|GENERIC_WRITE,
				0,0,OPEN_EXISTING,0,0);
			// CreateFile returns INVALID_HANDLE_VALUE (-1) on failure; the user then sees a
			// message box and the stored handle stays -1.
			if (gpiodriver == (IntPtr) (-1) )
			{
				System.Windows.Forms.MessageBox.Show("Open GPIO device failed");
				return false;
			}
			return true;
		}
		#endregion
		#region méthode closeGPIODevice
		public int closeGPIODevice()
		{
			// Returns the CloseHandle result, which is non-zero on success.
			return CloseHandle(gpiodriver);
		}
		#endregion
		#region méthode setGPIOValue
		public bool setGPIOValue(int value)
		{
			uint bytesReturned=0;

			// The pin number is passed as its 4 bytes in machine byte order. A value of 1 sets the
			// pin, and any other value, such as 0 or 2, clears it. The result is DeviceIoControl's
			// success flag.
			byte[] data = BitConverter.GetBytes(gpio);
			if (value == 1 )
				return DeviceIoControl(gpiodriver,IOCTL_USERGPIO_SET,data, (uint) data.Length, null, 0, ref bytesReturned, IntPtr.Zero);
			else
				return DeviceIoControl(gpiodriver,IOCTL_USERGPIO_CLR,data, (uint) data.Length, null, 0, ref bytesReturned, IntPtr.Zero);

		}
		#endregion
		#region méthode getGPIOValue
		public uint getGPIOValue()
		{
			uint bytesReturned=0;

			byte[] buffer = new byte[4];
			byte[] data = BitConverter.GetBytes(gpio);
			// Only the first of the four returned bytes is used; if the call fails the buffer
			// stays zeroed and 0 is returned.
			DeviceIoControl(gpiodriver,IOCTL_USERGPIO_GET,data, (uint) data.Length, buffer, 4, ref bytesReturned, IntPtr.Zero);
			return buffer[0];
		}
		#endregion
	}
}
