using System;

using QUAMERA;
using System.IO.Ports;
using System.Threading;

namespace MIVENIX
{
    public class PrinterCustomTGCodeBarreSerial : IDMIPrint
    {
        #region declaration

        /// <summary>
        /// Each value is sent as the m byte of GS k. Its decimal text, brought to two characters,
        /// is read as hex. So ITF (5) is sent as byte 05, and code32 (20) is sent as byte 0x20.
        /// </summary>
        public enum TypeCB {UPCA = 0, //          4.10.2 UPC-A                Manual P.76     (11 octets)  = 12 caractères
                            UPCE = 1, //          4.10.3    UPC-E               Manual P.78                     = 7 caractères
                            EAN13 = 2, //   4.10.7              EAN13          Manual P.84 3          (12 octets)  = 13 caractères 
                            EAN8 = 3, //     4.10.8              EAN8           Manual P.87            (7 octets)   = 8 caractères   
                            code39 = 4, //   4.10.9              code39         Manual P.89  4         (1-40 octets)= pair
                            ITF = 5, //      4.10.10             ITF            Manual P.91            (2-38 octets)= pair
                            CODABAR = 6, //  4.10.11  CODABAR (NW-7)            Manual P.93            (2-40 octets)
                            code93 = 7, //   4.10.12             code93         Manual P.95            (1-255 octets)
                            code128 = 8, //  4.10.13             code128        Manual P.97            (2-255 octets)
                            code32 = 20 //   4.10.13.1 All codes 128 subset                           (8 octets)
        };

        private const TypeCB typeCBDefaut = TypeCB.ITF;
        private const int baudrate = 115200;

        #endregion

        #region intégration dans le pilot

        /// <summary>
        /// The COM number comes from the driver. The driver is kept only so getMask and getMaskRecu
        /// can return its masks.
        /// </summary>
        public PrinterCustomTGCodeBarreSerial(PrinterDriver v_driver)
            : this(v_driver.comNumber)
        {
            _driver = v_driver;
        }

        #endregion

        #region constructor

        public PrinterCustomTGCodeBarreSerial(int comNum)
        {
            // The port object is shared by every instance on the same COM number. Closing or
            // opening it here affects them all.
            _serialPort = getSerialPort(comNum);
            paperStatut = new QUAMERAPaperStatut();
        }

        /// <summary>
        /// Un seul port par numéro de COM : le ticket de passage (PrinterTouchPanel) et
        /// les tickets code barre / boisson sont imprimés sur la même imprimante.
        /// </summary>
        private static MIVENIXSerialPort getSerialPort(int comNum)
        {
            // The lock keeps two instances created at the same time for one COM number from each
            // building their own port object.
            lock (_serialPorts)
            {
                if (!_serialPorts.ContainsKey(comNum))
                {
                    // The first instance for a COM number creates the port at the class baud rate.
                    // Later instances reuse it as it is.
                    _serialPorts[comNum] = new MIVENIXSerialPort(comNum, baudrate);
                }
                return (MIVENIXSerialPort)_serialPorts[comNum];
            }
        }
        /// <summary>
        /// Keyed by COM number. Entries are never removed, so a port object lives for the whole
        /// process.
        /// </summary>
        private static System.Collections.Hashtable _serialPorts = new System.Collections.Hashtable();
        /// <summary>
        /// The title is written at the top of every ticket. The other constructors leave it unset.
        /// </summary>
        public PrinterCustomTGCodeBarreSerial(int comNum, string titreTicket)
            : this(comNum)
        {
            _titreTicket = titreTicket;
        }



        #endregion

        #region pilot

        /// <summary>
        /// This overload always prints the barcode as ITF.
        /// </summary>
        public void print(string nomprenom, long numCodeBarre)
        {
            print(nomprenom, numCodeBarre, TypeCB.ITF);
        }

        /// <summary>
        /// Brings the number to the length its barcode type expects. Examples: EAN13, UPCA and UPCE
        /// give 12345 as "000000012345". Code39 gives "123" as "0123", rounding the length up to an
        /// even value from 2 to 12. ITF gives "12345" as "012345", since ITF encodes digit pairs.
        /// EAN8 is brought to 8 characters. The other types are sent unchanged.
        /// </summary>
        private string formatNumCB(long numCodeBarre, TypeCB typeCodeBarre)
        {
            string ret = numCodeBarre.ToString();
            switch (typeCodeBarre)
            {
                case TypeCB.EAN13:
                case TypeCB.UPCA:
                case TypeCB.UPCE:
                    ret = ret.padLeftOrTrunc(12, '0');
                    break;
                case TypeCB.code39:
                    int modulo = 0;
                    if (ret.Length == 0)
                    {
                        //bug avec 0=> 12 caracteres a ne pas dépasser!
                        modulo = 0;
                    }
                    else
                        if (ret.Length <= 2)
                        {
                            modulo = 2;
                        }
                        else
                            if (ret.Length <= 4)
                            {
                                modulo = 4;
                            }
                            else
                                if (ret.Length <= 6)
                                {
                                    modulo = 6;
                                }
                                else
                                    if (ret.Length <= 8)
                                    {
                                        modulo = 8;
                                    }
                                    else
                                        if (ret.Length <= 10)
                                        {
                                            modulo = 10;
                                        }
                                        else
                                            if (ret.Length <= 12)
                                            {
                                                modulo = 12;
                                            }

                    // Code39 numbers longer than 12 digits leave modulo at 0, the same as the
                    // empty case.
                    ret = ret.padLeftOrTrunc(modulo, '0');
                    break;
                case TypeCB.ITF:
                    ret = ret.padLeftOrTrunc(ret.Length + (ret.Length % 2), '0');
                    break;
                case TypeCB.EAN8:
                    ret = ret.padLeftOrTrunc(8, '0');
                    break;
                    
            }
            return ret;
        }

        /// <summary>
        /// Appends nretour line-feed bytes (0A) to btosend. The caller must have reset btosend
        /// first.
        /// </summary>
        private void addRetourLigne(int nretour)
        {
            string retourLigne = "";
            for (int i = 0; i < nretour; i++)
            {
                retourLigne += "0A ";
            }
            byte[] tosend = QUAMERAConvertcarToString.toByte(retourLigne, QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);
        }
        /// <summary>
        /// Builds the whole drink ticket in btosend and sends it in one write. Throws without
        /// printing if the paper check fails.
        /// </summary>
        public void printTicketBoisson(string nomprenom)
        {
            if (!checkpaperStatutBeforePrint())
            {
                throw new Exception("Impossible d'imprimer un ticket : " + paperStatut.ToString());
            }

            // The reset must come after the paper check. That check leaves its status request in
            // btosend, and without the reset it would be printed again.
            btosend = QUAMERAConvertcarToString.toByte("", QUAMERAConvertcarToString.Type.ascii);
            byte[] tosend = QUAMERAConvertcarToString.toByte("1B 5C 00 ", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend,tosend);

            //GS L m (x l) (y h)              Character Magnification          Manual P.114 
            //Select character magnification. 
            //0≤ m ≤7
            //0≤ (x l) ≤8 
            //0≤ (x h) ≤0 
            //0≤ (y l) ≤8 
            //0≤ (y h) ≤0 
            //Default=m=0,(x l)=(x h)=(y l)=(y h)=0 
            //(x l),x=1 

            string hexa = "1D 4C 20 00 ";
            tosend = QUAMERAConvertcarToString.toByte(hexa, QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            tosend = QUAMERAConvertcarToString.toByte("=======================", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);

            tosend = QUAMERAConvertcarToString.toByte(_titreTicket, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            tosend = QUAMERAConvertcarToString.toByte("=======================", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);

            tosend = QUAMERAConvertcarToString.toByte("Bon pour une BOISSON", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);

            tosend = QUAMERAConvertcarToString.toByte("=======================", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            tosend = QUAMERAConvertcarToString.toByte("Pour : " + nomprenom, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            // Day/month/year followed by 24-hour time, with a literal H between hours and minutes.
            string dt = DateTime.Now.ToString("dd/MM/yyyy HH'H'mm");

            tosend = QUAMERAConvertcarToString.toByte("Le :" + dt, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);
            
            tosend = QUAMERAConvertcarToString.toByte("-----------------------", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);
            //GS K m                          Cut Paper                        Manual P.118 
            //Cut the paper. 
            //The head of the printer is not driven, unprinted data in the print buffer is cleared and
            // the mode (standard mode or page mode) is as it was before this command execution. 
            //m =27, 55  Full cut. 
            //The paper is cut at the cutting position immediately. 
            //m =28, 56  Semicut. 
            //The paper is cut at the position where the paper portion is left after actuating the cutter.

            //[Name] Cut any paper type (Full cut/Partial cut) 
            //[Format] ASCII GS m
            //HEX 1D 03 C0 34 
            //Decimal 29 3 192 52 
            tosend = QUAMERAConvertcarToString.toByte("1C C0 34", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);


            // The port is opened on first use and left open until stop().
            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
            }
            _serialPort.Write(btosend);

        }

        /// <summary>
        /// Badge ticket: title, name and time, then the barcode if numCodeBarre is positive. Throws
        /// without printing if the paper check fails.
        /// </summary>
        public void print(string nomprenom, long numCodeBarre, TypeCB typeCodeBarre)
        {
            if (!checkpaperStatutBeforePrint())
            {
                throw new Exception("Impossible d'imprimer un ticket : " + paperStatut.ToString());
            }

            byte[] tosend;
            // Zero or a negative number prints the ticket without the barcode section.
            bool printCodeBarre = numCodeBarre > 0;

            // Same reset as for the drink ticket. It drops the status request left in btosend by
            // the paper check.
            btosend = QUAMERAConvertcarToString.toByte("", QUAMERAConvertcarToString.Type.ascii);
            tosend = QUAMERAConvertcarToString.toByte("1B 5C 00 ", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            //GS L m (x l) (y h)              Character Magnification          Manual P.114 
            //Select character magnification. 
            //0≤ m ≤7
            //0≤ (x l) ≤8 
            //0≤ (x h) ≤0 
            //0≤ (y l) ≤8 
            //0≤ (y h) ≤0 
            //Default=m=0,(x l)=(x h)=(y l)=(y h)=0 
            //(x l),x=1 

            string hexa = "1D 4C 20 00 ";
            tosend = QUAMERAConvertcarToString.toByte(hexa, QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            tosend = QUAMERAConvertcarToString.toByte(_titreTicket, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);

            tosend = QUAMERAConvertcarToString.toByte("-----------------------", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);

            tosend = QUAMERAConvertcarToString.toByte("Ticket badge", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            tosend = QUAMERAConvertcarToString.toByte(nomprenom, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            // Time comes before the date here, the reverse of the drink ticket.
            string hhmmMaintenant = DateTime.Now.ToString("HH'H'mm dd/MM/yyyy ");
            tosend = QUAMERAConvertcarToString.toByte(hhmmMaintenant, QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(2);

            string zoneCB_GSw_ = "";
            //puis on imprime dans GS w
            if (printCodeBarre)
            {
                hexa = "1B 5C 30 00 "; //1B 5C n [NL / nH]
                tosend = QUAMERAConvertcarToString.toByte(hexa, QUAMERAConvertcarToString.Type.hex);
                btosend = QUAMERAByte.addBytes(btosend, tosend);

                //GS w  n    Nb  1B   Ó 64          Barcode Width            1D 5C  n130       Manual P.131
                //Select barcode width.
                //n = 2  Width 2 (0.25 mm)    Default setting.
                //n = 3  Width 3 (0.375 mm)
                //n = 4  Width 4 (0.5 mm)
                //Note
                //2≤ n ≤4

                //GS H n Barcode Text Printing Position  1D 7C n 131 Manual P.133
                //Select HRI character print position of the barcode.
                //n=0   Not print.
                //n=1   Print above barcode.
                //n=2   Print below barcode.
                //n=3   Print above and below barcode.
                // Default
                //0

                //GS w  n    Nb  1B   Ó 64          Barcode Width            1D 5C  n 130 Manual P.131
                //Select barcode width.
                //n = 2  Width 2 (0.25 mm)    Default setting.
                //n = 3  Width 3 (0.375 mm)
                //n = 4  Width 4 (0.5 mm)
                //Note
                //2≤ n ≤4

                //GS H n Barcode Text Printing Position  1D 7C n 131 Manual P.133
                //Select HRI character print position of the barcode.
                //n=0   Not print.
                //n=1   Print above barcode.
                //n=2   Print below barcode.
                //n=3   Print above and below barcode.
                // Default
                //0
                zoneCB_GSw_ = "1D 77 78 ";
                // Chooses the HRI position from the table above: 02 prints the digits below the
                // barcode, 00 prints none.
                if (_printNumvisible)
                {
                    zoneCB_GSw_ += "1D 48 02 ";
                }
                else
                {
                    zoneCB_GSw_ += "1D 48 00 ";
                }

                //GS k m    d1...dk NULL           Nul                  m = 73 / 0 <=n <= 255
                // GS k  m    n d1 ... dn            Nb <> 0              m = 74 / 0 <= k <= 255 
                //Specifies the barcode system.
                zoneCB_GSw_ += "1D 6B ";
                // Type byte of GS k. See the note on TypeCB for how it is encoded.
                zoneCB_GSw_ += ((int)typeCodeBarre).ToString().padLeftOrTrunc(2, '0');
                tosend = QUAMERAConvertcarToString.toByte(zoneCB_GSw_, QUAMERAConvertcarToString.Type.hex);
                btosend = QUAMERAByte.addBytes(btosend, tosend);

                // The data goes out as ASCII digits. Padding matters for the fixed-length types,
                // which need an exact digit count.
                string numcbf = formatNumCB(numCodeBarre, typeCodeBarre); 
                tosend = QUAMERAConvertcarToString.toByte(numcbf.ToString(), QUAMERAConvertcarToString.Type.ascii);
                btosend = QUAMERAByte.addBytes(btosend, tosend);

                // This NUL ends the data in the "GS k m d1...dk NULL" form noted above. The digits
                // cannot contain a 00 byte, so the data cannot end early.
                hexa = "00 ";
                tosend = QUAMERAConvertcarToString.toByte(hexa, QUAMERAConvertcarToString.Type.hex);
                btosend = QUAMERAByte.addBytes(btosend, tosend);

                hexa = "1B 5C 00 ";  //relache le carton
                tosend = QUAMERAConvertcarToString.toByte(hexa, QUAMERAConvertcarToString.Type.hex);
                btosend = QUAMERAByte.addBytes(btosend, tosend);

                addRetourLigne(2);
            }

            tosend = QUAMERAConvertcarToString.toByte("-----------------------", QUAMERAConvertcarToString.Type.ascii);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            addRetourLigne(1);
            //GS K m                          Cut Paper                        Manual P.118 
            //Cut the paper. 
            //The head of the printer is not driven, unprinted data in the print buffer is cleared and
            // the mode (standard mode or page mode) is as it was before this command execution. 
            //m =27, 55  Full cut. 
            //The paper is cut at the cutting position immediately. 
            //m =28, 56  Semicut. 
            //The paper is cut at the position where the paper portion is left after actuating the cutter.

            //[Name] Cut any paper type (Full cut/Partial cut) 
            //[Format] ASCII GS m
            //HEX 1D 03 C0 34 
            //Decimal 29 3 192 52 
            tosend = QUAMERAConvertcarToString.toByte("1C C0 34", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
            }
            _serialPort.Write(btosend);
        }

        /// <summary>
        /// Writes the lines exactly as given, with no line feeds added between them. Callers must
        /// include their own breaks. An empty array prints only the setup bytes and the cut.
        /// </summary>
        public void printTicket(string[] lines)
        {
            if (!checkpaperStatutBeforePrint())
            {
                throw new Exception("Impossible d'imprimer un ticket : " + paperStatut.ToString());
            }

            btosend = QUAMERAConvertcarToString.toByte("", QUAMERAConvertcarToString.Type.ascii);
            byte[] tosend = QUAMERAConvertcarToString.toByte("1B 5C 00 ", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            tosend = QUAMERAConvertcarToString.toByte("1D 4C 20 00 ", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            foreach (string line in lines)
            {
                tosend = QUAMERAConvertcarToString.toByte(line, QUAMERAConvertcarToString.Type.ascii);
                btosend = QUAMERAByte.addBytes(btosend, tosend);
            }

            //coupe le papier
            tosend = QUAMERAConvertcarToString.toByte("1C C0 34", QUAMERAConvertcarToString.Type.hex);
            btosend = QUAMERAByte.addBytes(btosend, tosend);

            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
            }
            _serialPort.Write(btosend);
        }


        /// <summary>
        /// Returns null when the instance was built from a COM number instead of a driver.
        /// </summary>
        public string[] getMask()
        {
            if (_driver != null)
                return _driver.mask;
            else
                return null;
        }

        /// <summary>
        /// Returns null when the instance was built from a COM number instead of a driver.
        /// </summary>
        public string[] getMaskRecu()
        {
            if (_driver != null)
                return _driver.maskRecu;
            else
                return null;

        }

        /// <summary>
        /// Closes the shared port for every instance on this COM number. The next print or status
        /// check reopens it.
        /// </summary>
        public void stop()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        public QUAMERABool paperOK()
        {
            return paperStatut.OK;
        }

        public string getpaperMessage()
        {
            return paperStatut.ToString();
        }


        /// <summary>
        /// Whether printing is blocked on paper status depends on a static setting common to all
        /// printers, not on this instance.
        /// </summary>
        public bool paperStatutActivate
        {
            get
            {
                return QUAMERAPaperStatut.blockIfPaperKOCommon != QUAMERAPaperStatut.PaperKOAction.noAction;
            }
        }

        /// <summary>
        /// The reply is handled in _serialPort_DataReceived, which unsubscribes itself. Each call
        /// therefore handles a single reply.
        /// </summary>
        public void checkPaperStatutAsync()
        {
            paperStatut.reset();
            assignEventdatareceived(true);
            sendCheckPaperStatut();
        }

        private void sendCheckPaperStatut()
        {
            byte[] tosend = QUAMERAConvertcarToString.toByte("10 04 04", QUAMERAConvertcarToString.Type.hex);
            // Replaces btosend with the request. This is why every print method rebuilds btosend
            // after checking paper status.
            btosend = tosend;
            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
            }
            _serialPort.Write(btosend);
        }

        /// <summary>
        /// Tracks subscription so repeated calls never attach the handler twice. A double
        /// subscription would process each reply twice.
        /// </summary>
        public void assignEventdatareceived(bool doAssign)
        {
            if (
                (this._dataReceivedAssigned &&  doAssign == true) ||
                (!this._dataReceivedAssigned && doAssign == false))
            {
                return;
            }
            if (doAssign)
            {
                _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            }
            else
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added above.
                _serialPort.DataReceived -= new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            }
            _dataReceivedAssigned = doAssign;
        }

        /// <summary>
        /// Both fields are set to notDefined first. If no known status byte arrives, they stay
        /// notDefined.
        /// </summary>
        public QUAMERAPaperStatut checkPaperStatutSync()
        {
            paperStatut.paperEngaged = QUAMERABool.notDefined;
            paperStatut.paperLow = QUAMERABool.notDefined;

            // Unsubscribes before sending so the event handler does not consume the reply meant
            // for the read loop below.
            assignEventdatareceived(false);
            sendCheckPaperStatut();
            
            // Fixed wait for the reply. Bytes arriving later stay in the input buffer and are
            // drained by the next check.
            Thread.Sleep(100);
            int r = 0;
            // Drains all pending bytes and keeps only the last one. An empty buffer leaves r at 0,
            // which setpaperStatut ignores.
            while (_serialPort.BytesToRead > 0)
            {
                r = _serialPort.ReadByte();
            }
            setpaperStatut(r);
            return paperStatut;
        }

        /// <summary>
        /// Returns true without querying the printer when blocking is inactive.
        /// </summary>
        private bool checkpaperStatutBeforePrint()
        {
            if (!paperStatutActivate)
            {
                return true;
            }

            QUAMERAPaperStatut res3 = checkPaperStatutSync();
            if (res3.OK == QUAMERABool.False)
            {
                // Listeners are notified of the failed status before the caller throws.
                dostatutChange(this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the status byte onto the two flags: 30 means low and engaged, 114 neither, 18
        /// engaged only, 126 low only. Any other value leaves both flags unchanged.
        /// </summary>
        private void setpaperStatut(int value)
        {
            switch(value)
            {
                case 30 : 
                    paperStatut.paperLow= QUAMERABool.True;
                    paperStatut.paperEngaged = QUAMERABool.True;break;
                case 114 : 
                    paperStatut.paperLow= QUAMERABool.False;
                    paperStatut.paperEngaged = QUAMERABool.False;break;
                case 18 : 
                    paperStatut.paperLow= QUAMERABool.False;
                    paperStatut.paperEngaged = QUAMERABool.True;break;
                case 126 : 
                    paperStatut.paperLow= QUAMERABool.True;
                    paperStatut.paperEngaged = QUAMERABool.False;break;
            }
        }
        void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Unsubscribes before reading, so only one reply is handled per asynchronous request.
            assignEventdatareceived(false);
            try
            {
                int r = 0;
                while (_serialPort.BytesToRead > 0)
                {
                    r = _serialPort.ReadByte();

                    //r (oct)  -> statut
                    //30             1 1
                    //126	         1 0 
                    //114	         0 0 
                    //18	         0 1 
                }

                QUAMERABool oldpaperLow = paperStatut.paperLow;
                QUAMERABool oldpaperEngaged = paperStatut.paperEngaged;

                setpaperStatut(r);

                // Raises the event only when a flag actually changed, not on every reply.
                if (paperStatut.paperEngaged != oldpaperEngaged ||
                    paperStatut.paperLow != oldpaperLow)
                {
                    dostatutChange(this);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. The handler stays unsubscribed until the next
                // checkPaperStatutAsync.
                QUAMERAConsoleCE.addLine("Erreur getdataIn " + ex.Message);
            }
        }

        /// <summary>
        /// Raises paperStatutChange with the current status. Does nothing when no one is
        /// subscribed.
        /// </summary>
        private void dostatutChange(PrinterCustomTGCodeBarreSerial printerCustomTGCodeBarreSerial)
        {
            if (paperStatutChange != null)
            {
                paperStatutChange(this, new QUAMERAPaperStatutEventArgs(paperStatut));
            }
        }

        #endregion
        #region declaration spécifique pour la dev

        private string _titreTicket;
        private bool _printNumvisible = false;

        private MIVENIXSerialPort _serialPort;
        private PrinterDriver _driver = null;
        private byte[] btosend;

        /// <summary>
        /// A public delegate field, not an event, so any holder can replace or invoke it.
        /// </summary>
        public paperStatutEventHandler paperStatutChange;
        public QUAMERAPaperStatut paperStatut;
        private bool _dataReceivedAssigned;
        #endregion

    }
}
