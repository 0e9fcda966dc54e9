/*
 * Sends ticket lines to a printer over a serial port whose number and baud rate come from the
 * PrinterDriver. The constructor opens the port through start. printTicket keeps the last lines in
 * ticket and writes them one by one with sendString. The paper-status and test members return
 * fixed values, and the masks are read straight from the driver.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace MIVENIX
{
    class PrinterQUAMERASerial : QUAMERA.IDMIPrint
    {
        MIVENIXSerialPort _serialPort;
        int _SerialBaudRate = 9600;
        PrinterDriver _driver;
        string[] _ticket;
        public PrinterQUAMERASerial(PrinterDriver v_driver)
        {
            _driver = v_driver;
            _serialPort = new MIVENIXSerialPort(_driver.comNumber,_driver.serialBaudRate);	
            // start reports failure by logging and returning false, so a constructed printer may
            // have a closed port.
            start();
        }
        public void printTicket(string[] lines)
        {
            _ticket = lines;
            // The lines are stored before sending, so ticket holds them even if a send throws
            // partway.
            foreach (string s in lines)
            {
                _serialPort.sendString(s);
            }
        }
        public string[] ticket { get {return _ticket;} }

        public string[] getMask()
        {
            return _driver.mask;
        }
        public string[] getMaskRecu()
        {
            return _driver.maskRecu;
        }
        public override string ToString()
        {
            return "Printer com " + _serialPort.PortName;
        }

        public bool start()
        {
            try
            {
                // Skips Open when the port is already open, so start can be called again after
                // stop.
                if (!_serialPort.IsOpen)
                    _serialPort.Open();

                return init();
            }
            catch (Exception e)
            {
                QUAMERA.QUAMERAConsoleCE.addLine("Erreur PrinterQuameRaSerial.Start :" + e.Message);
                return false;
            }
        }
        public void stop()
        {
            try
            {
                // Errors on close are swallowed, so stop never throws.
                _serialPort.Close();
            }
            catch
            {
            }
        }
        public void checkPaperStatutAsync()
        {
        }
        public QUAMERA.QUAMERAPaperStatut checkPaperStatutSync()
        {
            return null;
        }
        public QUAMERA.QUAMERABool paperOK()
        {
            return QUAMERA.QUAMERABool.notDefined;
        }
        public string getpaperMessage()
        {
            return "";
        }
        public bool test()
        {
            bool val = false;
            try
            {   
                val = true;
            }
            catch
            {
                val = false;
            }
            return val;
        }
        bool init()
        {
            return true; 
        }


        
    }
}
