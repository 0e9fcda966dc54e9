/*
 * Turns raw input from two kinds of serial reader into badge events, keeps INI-backed photocopy
 * settings, maps read badge codes to numbers through a lazily built static table, keeps an offset
 * to a server clock, and moves byte arrays and files over sockets. The reader classes override
 * getdataIn and report results through DoOnNewBadge or DoOnNewBadgeNumClient inherited from
 * CommonBadgeReaderSerial. BadgesTable loads badges.txt into three hashtables that are searched in
 * a fixed order. Every socket transfer uses the same handshake: a 4-byte little-endian length, an
 * echo of those 4 bytes by the receiver, then the payload.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.IO;
using System.Data;

using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Rebuilds fixed-size frames from a serial byte stream and reports the 4 bytes at frame
    /// indexes 5 to 8 as an unsigned decimal badge number.
    /// </summary>
    public class BadgeReaderSerialIDCaptKorrigo : CommonBadgeReaderSerial
    {
        /// <summary>
        /// Frame being filled, indexed by _countFromSTX; null between frames, so bytes that arrive
        /// outside a frame are ignored.
        /// </summary>
        byte[] _badgeTrame;
        /// <summary>
        /// Offset of the current byte from the byte with value 2 that opened the frame; that
        /// opening byte sits at index 0.
        /// </summary>
        int _countFromSTX = 0;
        public BadgeReaderSerialIDCaptKorrigo(int v_comNumber)
            : base(v_comNumber)
        {
            // Replaces the base class baud rate, so the port must not be opened before this
            // constructor has run.
            _baudRate = 115200;
        }

        /// <summary>
        /// Runs for each SerialDataReceived event and reads whatever bytes are waiting. A frame can
        /// span several events because _badgeTrame and _countFromSTX are kept between calls.
        /// </summary>
        protected override void getdataIn(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                // Sized from BytesToRead as it stands when the event fires; bytes that arrive
                // afterwards are read on a later event.
                byte[] buffer = new byte[sp.BytesToRead];

                sp.Read(buffer, 0, buffer.Length);



                foreach (byte b in buffer)
                {
                    // A byte with value 2 always starts a fresh 11-byte frame and drops any
                    // partial one, wherever it appears.
                    if (b == 2)
                    {
                        _badgeTrame = new byte[11];
                        _countFromSTX = 0;
                    }
                    else
                        _countFromSTX++;

                    // Bytes are stored only after a frame has been opened; with no frame, the
                    // counter still increments but nothing is written.
                    if (_badgeTrame != null)
                    {
                        _badgeTrame[_countFromSTX] = b;

                        // A byte with value 3 closes the frame and is stored at its offset before
                        // the UID is decoded.
                        if (b == 3)// stop frame
                        {
                            string num = "";

                            byte[] bufferUiD = new byte[4];
                            // Indexes 5 to 8 are read in big-endian order. Example: 00 12 34 56
                            // gives 0x00123456, which is 1193046.
                            Array.Copy(_badgeTrame, 5, bufferUiD, 0, 4);
                            // BitConverter follows machine order, so the copy is reversed on
                            // little-endian hosts to keep the most significant byte first.
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(bufferUiD);

                            uint uid = BitConverter.ToUInt32(bufferUiD, 0);
                            _newBadge = uid.ToString();

                            // _newBadge is set before the event is raised and cleared right after,
                            // so it holds a value only while DoOnNewBadge runs.
                            DoOnNewBadge(_newBadge);

                            _newBadge = "";
                            _badgeTrame = null;
                        }
                    }
                }
            }
            catch { Console.WriteLine("Erreur lecture du badge "); }
        }

    }

    /// <summary>
    /// Reads text lines ended by a carriage return from a hand-geometry terminal and turns
    /// recognised or refused messages into badge events.
    /// </summary>
    public class HandkeyRS232Reader : CommonBadgeReaderSerial
    {
        /// <summary>
        /// Characters received since the last carriage return; the text can build up over several
        /// DataReceived events.
        /// </summary>
        protected string _buffer;

        public HandkeyRS232Reader(int v_comNumber)
            : base(v_comNumber)
        {
        }

        /// <summary>
        /// Adds incoming characters to _buffer until character 0x0D arrives, then hands the
        /// finished line to treatdataIn and clears both _buffer and _newBadge for the next message.
        /// </summary>
        protected override void getdataIn(object sender, SerialDataReceivedEventArgs e)
        {

            try
            {
                // Show all the incoming data in the port's buffer
                string resp = _serialPort.ReadExisting();
                foreach (char c in resp)
                {
                    // The carriage return itself is never added to _buffer, so treatdataIn sees
                    // the message without its terminator.
                    if (c == 0x0D)// fin de message
                    {
                        Console.WriteLine("");
                        Console.WriteLine("- " + DateTime.Now.ToLongTimeString() + " 1/ Handkey : DoOnNewBadge = " + _newBadge);
                        treatdataIn();

                        _newBadge = "";
                        // Cleared after treatdataIn returns, whether the line was understood or
                        // not, so an unknown message does not leak into the next one.
                        _buffer = "";
                    }
                    else
                        _buffer += c.ToString();
                }
            }
            catch (Exception ex) { Console.WriteLine("Erreur lecture Handkey " + ex.Message); }
        }

        /// <summary>
        /// Builds a line in the same format that treatdataIn accepts, for tests. Example: 42 gives
        /// "RECONNUEE ( 42)\r", which getBadgeNumFromBuffer parses back to 42.
        /// </summary>
        public static string testPassageSimulation(int numEmpreinte)
        {
            return "RECONNUEE ( " + numEmpreinte + ")\r";
        }

        /// <summary>
        /// Sorts a complete line by case-insensitive keyword. Recognised lines raise
        /// DoOnNewBadgeNumClient with the parsed number. Refused lines raise DoOnNewBadge with a
        /// padded badge string and codeAcces.Pas_acces. Any other line raises no event, and parse
        /// errors are swallowed.
        /// </summary>
        private void treatdataIn()
        {
            try
            {
                // Both keyword sets are checked on the upper-cased text, so casing from the
                // terminal has no effect; the accepted set is tested first.
                if (_buffer.ToUpper().IndexOf("RECONNUEE") >= 0 || _buffer.ToUpper().IndexOf("IDENTITY  VERIFIED") >= 0)
                {
                    // Empreinte reconnue
                    int num = getBadgeNumFromBuffer();
                    _newBadge = num.ToString();

                    DoOnNewBadgeNumClient(num);
                }
                else if (_buffer.ToUpper().IndexOf("REFUSE") >= 0 || _buffer.ToUpper().IndexOf("ACCESS#32DENIED") >= 0)
                {
                    // Empreinte refusée
                    _newBadge = numEmpreinteToBadgeQUAMERA(getBadgeNumFromBuffer());

                    DoOnNewBadge(_newBadge, codeAcces.Pas_acces);
                }
            }
            catch { }
        }

        /// <summary>
        /// Collects the decimal digits that come after the first '(' and stops at ')'. Digits and
        /// other characters before '(' are skipped. Example: "RECONNUEE ( 42)" yields "42".
        /// </summary>
        private int getBadgeNumFromBuffer()
        {
            int i;
            string num = "";
            i = _buffer.IndexOf('(');

            if (i >= 0)
            {
                for (int k = i; k < _buffer.Length; k++)
                {
                    if (_buffer[k] >= '0' & _buffer[k] <= '9')
                        num += _buffer[k].ToString();
                    else if (_buffer[k] == ')') break;
                }
            }
            // With no '(' or no digits, num is empty and int.Parse throws FormatException;
            // treatdataIn catches it and raises no event.
            return int.Parse(num);
        }

        /// <summary>
        /// Left-pads the number to 11 digits and appends "0". Example: 42 becomes "00000000042"
        /// then "000000000420", a 12-character string.
        /// </summary>
        private string numEmpreinteToBadgeQUAMERA(int num)
        {
            return num.ToString().PadLeft(11, '0') + "0";
        }

    }

    /// <summary>
    /// Photocopy settings kept in the [general] section of photocopie.ini in the application
    /// directory. The field initialisers are the defaults used when a key or the whole file is
    /// missing.
    /// </summary>
    public class PhotocopieParams
    {
        /// <summary>
        /// Static, so every instance reads and writes the same file.
        /// </summary>
        public static string filename = QUAMERAFileNameFunctions.AddToApplicationPath("photocopie.ini");

        public int closeDelay_sec = 90;
        public bool haveCouleur;
        public int readerIDNoirBlanc;
        public int readerIDCouleur;

        public int maxPhotoBySession=100;

        /// <summary>
        /// retour true si IDNoirblan > 0 et IDCouleur > 0
        /// </summary>
        public bool couleurAndNoirBlanc { get { return readerIDNoirBlanc > 0 && readerIDCouleur > 0; } }

        public string phidgetDllDir = "";
        public byte phidgetInitComNumberRelay = 1;

        /// <summary>
        /// Reads each key in its own try block, so one missing or non-numeric value leaves that
        /// field at its current value and does not stop the others from loading.
        /// </summary>
        public void loadConfig()
        {
            // With no file, every field keeps its current value, including anything set before the
            // call.
            if (!File.Exists(filename))
                return;

            IniFile ini = new IniFile(filename);
            // Not guarded like the numeric keys: any stored text other than "1", including an
            // absent key, sets haveCouleur to false.
            haveCouleur = ini.GetValue("general", "haveCouleur") == "1";
            try
            {
                closeDelay_sec = int.Parse(ini.GetValue("general", "closeDelay_sec"));
            }
            catch { }

            try
            {
                readerIDNoirBlanc = int.Parse(ini.GetValue("general", "readerIDNoirBlanc"));
            }
            catch { }

            try
            {
                readerIDCouleur = int.Parse(ini.GetValue("general", "readerIDCouleur"));
            }
            catch { }

            phidgetDllDir = ini.GetValue("general", "phidgetDllDir");

            try
            {
                phidgetInitComNumberRelay = byte.Parse(ini.GetValue("general", "phidgetInitComNumberRelay"));
            }
            catch { }

            try
            {
                maxPhotoBySession = int.Parse(ini.GetValue("general", "maxPhotoBySession"));
            }
            catch { }
        }

        /// <summary>
        /// Writes every field back under [general] and saves. Because IniFile is built from the
        /// same path first, other sections or keys it holds may be kept, depending on IniFile.
        /// </summary>
        public void saveConfig()
        {
            IniFile ini = new IniFile(filename);
            ini.SetValue("general", "haveCouleur", QUAMERAConvert.boolToInt(haveCouleur).ToString());
            ini.SetValue("general", "closeDelay_sec", closeDelay_sec.ToString());
            ini.SetValue("general", "readerIDNoirBlanc", readerIDNoirBlanc.ToString());
            ini.SetValue("general", "readerIDCouleur", readerIDCouleur.ToString());

            ini.SetValue("general", "phidgetDllDir", phidgetDllDir);
            ini.SetValue("general", "phidgetInitComNumberRelay", phidgetInitComNumberRelay.ToString());

            ini.SetValue("general", "maxPhotoBySession", maxPhotoBySession.ToString());

            ini.Save();
        }

    }

    /// <summary>
    /// Classe spécifique pour charger la table des badges dans le fichier [badges.txt] du répertoire du programme
    /// </summary>
    public class BadgesTable
    {
        /// <summary>
        /// Client badges: read code to badge number. getBadgeFromTableBadge checks this table
        /// first, and it is the only one used by addbadge and getBadgeNumFromTableBadge.
        /// </summary>
        Hashtable badgesTable;
        /// <summary>
        /// Technical badges: read code to the value from the fourth field of their line, later cast
        /// to BadgeFonction.
        /// </summary>
        Hashtable badgesTech;
        /// <summary>
        /// Disposable badges, checked last: read code to the number from the second field of their
        /// line.
        /// </summary>
        Hashtable badgesJetable;

        /// <summary>
        /// Built the first time any public static member is called. Calls are not synchronised, so
        /// concurrent first calls can build more than one instance.
        /// </summary>
        static BadgesTable _singleton;

        /// <summary>
        /// On the first call the private constructor does the loading. Later calls reread
        /// badges.txt, which replaces all three tables and drops any entries added through addbadge
        /// or loadFromListIndividus.
        /// </summary>
        public static void LoadFichierBadges()
        {
            if (_singleton == null)
                _singleton = new BadgesTable();
            else
                _singleton.loadFichierBadges();
        }

        /// <summary>
        /// Returns null when the code is in none of the three tables.
        /// </summary>
        public static Badge GetBadgeFromTableBadge(string badgeLu)
        {
            if (_singleton == null)
                _singleton = new BadgesTable();
            return _singleton.getBadgeFromTableBadge(badgeLu);
        }

        /// <summary>
        /// Adds or replaces a client mapping. A later call with the same code overwrites the
        /// number, unlike a repeated code in badges.txt.
        /// </summary>
        public static void addbadge(string badgeLu, int badge)
        {
            if (_singleton == null)
                _singleton = new BadgesTable();
            if (!_singleton.badgesTable.ContainsKey(badgeLu))
                _singleton.badgesTable.Add(badgeLu, badge);
            else
                _singleton.badgesTable[badgeLu] = badge;
        }

        public static int GetBadgeNumFromTableBadge(string badgeLu)
        {
            if (_singleton == null)
                _singleton = new BadgesTable();
            return _singleton.getBadgeNumFromTableBadge(badgeLu);
        }

        /// <summary>
        /// Maps every read code of every individual to that individual's Badge parsed as an int. A
        /// null list adds nothing. A non-numeric Badge throws FormatException out of this method,
        /// and entries added before it stay in the table.
        /// </summary>
        public static void loadFromListIndividus(ListIndividuInfo list)
        {
            if (_singleton == null)
                _singleton = new BadgesTable();
            if (list != null)
            {
                foreach (IndivInfoBase indiv in list.individus)
                    foreach (string badgeLu in indiv.badgeLuList)
                        addbadge(badgeLu, int.Parse(indiv.Badge));
            }
        }

        /// <summary>
        /// Any exception from the initial load is swallowed. The tables are created before the file
        /// is opened, so lookups still work on empty tables.
        /// </summary>
        BadgesTable()
        {
            try
            {
                loadFichierBadges();
            }
            catch { }
        }

        /// <summary>
        /// With true, the three tables start empty and badges.txt is not read. With false, this
        /// behaves like the parameterless constructor.
        /// </summary>
        BadgesTable(bool noLoadFichierbadge)
        {
            if (noLoadFichierbadge)
            {
                badgesTable = new Hashtable();
                badgesJetable = new Hashtable();
                badgesTech = new Hashtable();
            }
            else
            {
                try
                {
                    loadFichierBadges();
                }
                catch { }
            }
        }
        /// <summary>
        /// Reads badges.txt, which has one entry per line with fields separated by ';'. Field 0 is
        /// the read code. A third field of "2" marks a technical badge and needs a fourth field. A
        /// third field of "1" marks a disposable badge. Any other line is a client badge.
        /// </summary>
        void loadFichierBadges()
        {
            string filename = "";
            filename = QUAMERAFileNameFunctions.AddToApplicationPath("badges.txt");

            // Creates empty tables only when none exist yet, so a later reload with the file
            // missing keeps the tables as they are.
            if (badgesTable == null)
            {
                badgesTable = new Hashtable();
                badgesJetable = new Hashtable();
                badgesTech = new Hashtable();
            }

            // Returning here means the first load with no file leaves three empty tables.
            if (!File.Exists(filename)) return;

            StreamReader sr = new StreamReader(filename);
            try
            {
                string line = sr.ReadLine();

                // The tables are replaced only once the file is open, so a reload that fails to
                // open the file leaves the old contents in place.
                badgesTable = new Hashtable();
                badgesJetable = new Hashtable();
                badgesTech = new Hashtable();

                while (line != null)
                {
                    if (line.Trim() != "")
                    {
                        try
                        {
                            // Examples: "1234;56" is client 56; "X;7;1" is disposable 7;
                            // "AB;0;2;3" is technical with value 3. The catch below drops a line
                            // with a non-numeric number or a code already present, so the first
                            // occurrence of a code wins.
                            string[] strBad = line.Split(';');// le 3 ème element indique un badge technique

                            // The technical check comes first because it needs the longer line. A
                            // line like "AB;0;2" fails the length test and falls through to the
                            // client table with number 0.
                            if (strBad.Length > 3 && strBad[2] == "2")
                                badgesTech.Add(strBad[0], int.Parse(strBad[3]));
                            else if (strBad.Length > 2 && strBad[2] == "1")
                                badgesJetable.Add(strBad[0], int.Parse(strBad[1]));
                            else
                                badgesTable.Add(strBad[0], int.Parse(strBad[1]));
                        }
                        catch { }
                    }
                    line = sr.ReadLine();
                }
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Looks up the read code in the client table, then the technical table, then the
        /// disposable table, and the first match sets the badge type. A Hashtable indexer returns
        /// null for an absent key, which is how each miss is detected.
        /// </summary>
        Badge getBadgeFromTableBadge(string badgeLu)
        {
            if (badgesTable == null)
                return null;

            Badge badge = null;
            object num = badgesTable[badgeLu];

            if (num != null)
            {
                badge = new Badge();
                badge.Type = BadgeType.BadgeClient;
            }
            else
            {
                num = badgesTech[badgeLu];

                if (num != null)
                {
                    badge = new Badge();
                    badge.Type = BadgeType.BadgeTechnique;
                    // For a technical badge the stored value is the fourth field of its line, so
                    // both Fonction here and num below come from that field, not from the second
                    // field.
                    badge.Fonction = (BadgeFonction)num;
                }
                else
                {
                    num = badgesJetable[badgeLu];

                    if (num != null)
                    {
                        badge = new Badge();
                        badge.Type = BadgeType.BadgeJetable;
                    }
                }
            }

            if (badge != null)
            {
                badge.BadgeLu = badgeLu;
                // Unboxes the value from whichever table matched; all three store boxed int
                // values.
                badge.num = (int)num;
            }

            return badge;
        }


        /// <summary>
        /// Checks only the client table and returns 0 for an unknown code, so 0 cannot be told
        /// apart from a badge actually numbered 0.
        /// </summary>
        int getBadgeNumFromTableBadge(string badgeLu)
        {
            if (badgesTable == null)
                return 0;

            object num = badgesTable[badgeLu];
            if (num == null) return 0;
            return (int)num;
        }
    }


    /// <summary>
    /// Gives the server's date and time by adding two stored offsets to the local clock. The date
    /// offset is in whole days and the time offset is applied to the time of day. Both offsets are
    /// saved as ticks in TouchPanelCongig.config, so they survive a restart.
    /// </summary>
    public class ServeurDateTime
    {
        /// <summary>
        /// Added to the local time of day; it can be negative or, once the date offset is applied,
        /// make up for crossing midnight.
        /// </summary>
        static TimeSpan _deltaToServeurTime = new TimeSpan(0);

        /// <summary>
        /// Difference between the server's calendar date and the local date, always a whole number
        /// of days.
        /// </summary>
        static TimeSpan _deltaToServeurDate = new TimeSpan(0);

        #region public static
        /// <summary>
        /// Restores both offsets from the saved ticks without writing anything back; this belongs
        /// at startup, before any reading of ServeurDateTime.Now.
        /// </summary>
        public static void initFromCurrentConfig()
        {
            _deltaToServeurTime = TimeSpan.FromTicks(TouchPanelCongig.config.deltaToServeurTimeTicks);
            _deltaToServeurDate = TimeSpan.FromTicks(TouchPanelCongig.config.deltaToServeurDateTicks);
        }

        /// <summary>
        /// Example: local 00:02 on day D+1 and server 23:58 on day D give a time offset of +23:56
        /// and a date offset of -1 day. getDateTime then returns day D at 23:58. Exceptions are
        /// swallowed and the offsets may be left half-updated.
        /// </summary>
        public static void initFromServeurConfig(DateTime serveurDateTime)
        {
            try
            {
                // The previous server time is captured before the offsets change, so the check
                // below measures how far this update moved the server clock.
                DateTime save = ServeurDateTime.Now;
                _deltaToServeurTime = serveurDateTime.TimeOfDay - DateTime.Now.TimeOfDay;
                _deltaToServeurDate = serveurDateTime.Date - DateTime.Now.Date;

                // Config is written only when the server clock moved by more than the isDifferent
                // threshold or changed date, which avoids rewriting the file for small drift.
                if (isDifferent(save))
                    saveConfig();
            }
            catch { }
        }

        #region Utilisation courante

        /// <summary>
        /// True when QUAMERADateTime.timeElapsed_ms between the current server time and the given
        /// value exceeds 3 * 60 * 1000 = 180000 ms, or when the calendar dates differ.
        /// </summary>
        public static bool isDifferent(DateTime dateTime)
        {
            return QUAMERADateTime.timeElapsed_ms(getDateTime(), dateTime) > 3 * 60 * 1000 || getDate().Date != dateTime.Date;
        }

        /// <summary>
        /// Leaves the offsets unchanged when the value is within the isDifferent threshold of the
        /// current server time.
        /// </summary>
        public static void set_ifDifferent(DateTime value)
        {
            if (isDifferent(value))
                set(value);
        }

        /// <summary>
        /// Same calculation as initFromServeurConfig, with no exception handling, so errors reach
        /// the caller.
        /// </summary>
        public static void set(DateTime value)
        {
            DateTime save = ServeurDateTime.Now;
            _deltaToServeurDate = value.Date - DateTime.Now.Date;
            _deltaToServeurTime = value.TimeOfDay - DateTime.Now.TimeOfDay;
            if (isDifferent(save))
                saveConfig();
        }
        #endregion

        /// <summary>
        /// Copies both offsets into the shared config as ticks and saves it; a failed save is
        /// ignored, and the offsets stay in memory either way.
        /// </summary>
        static void saveConfig()
        {
            TouchPanelCongig.config.deltaToServeurDateTicks = _deltaToServeurDate.Ticks;
            TouchPanelCongig.config.deltaToServeurTimeTicks = _deltaToServeurTime.Ticks;

            try
            {
                TouchPanelCongig.saveToFile(false);
            }
            catch { }
        }

        /// <summary>
        /// The result can fall outside 0 to 24 hours; getDateTime adds it to the date, so overflow
        /// moves the result into the next or previous day.
        /// </summary>
        public static TimeSpan getTime()
        {
            return DateTime.Now.TimeOfDay + _deltaToServeurTime;
        }

        public static DateTime getDate()
        {
            return DateTime.Now.Date + _deltaToServeurDate;
        }

        /// <summary>
        /// Date and time offsets are applied separately, then combined. Example: local 10:00 with a
        /// +5 min time offset and no date offset gives 10:05 on the local date.
        /// </summary>
        public static DateTime getDateTime()
        {
            return getDate() + getTime();
        }

        public static DateTime dateTime { get { return getDateTime(); } }

        public static DateTime Now { get { return getDateTime(); } }
        #endregion

    }

    /// <summary>
    /// Exception dédiée a la librairie Socket de QUAMERA
    /// </summary>
    public class MIVENIXSocketException : Exception
    {

        /// <summary>
        /// Thrown by the receive methods of MIVENIXSocket when their timeout elapses with the
        /// payload still incomplete.
        /// </summary>
        public MIVENIXSocketException(string msg)
            : base(msg)
        {
        }

        public MIVENIXSocketException() : base() { }
    }
    /// <summary>
    /// Class qui permet de communiquer des valeurs par Sockets
    /// </summary>
    public class MIVENIXSocket
    {
        /// <summary>
        /// Récupère un buffer issue d'un socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <returns>Le buffer</returns>
        public static byte[] ReceiveBuffer(System.Net.Sockets.Socket s)
        {

            // The header is 4 bytes, least significant first. Example: 02 01 00 00 gives 0x01 *
            // 0x100 + 0x02 = 258.
            int sizevalue;
            byte[] buffer = new byte[4];
            // Blocking mode makes each Receive wait for data instead of throwing when none has
            // arrived yet.
            s.Blocking = true;
            // get the emitter content size
            s.Receive(buffer);
            // convert the buffer to an integer
            sizevalue = buffer[3] * 0x1000000 + buffer[2] * 0x10000 + buffer[1] * 0x100 + buffer[0];
            // Confirm the sucessfull Reception
            s.Send(buffer);

            // The header is sent back unchanged, and the sender waits for it before sending the
            // payload.
            buffer = new byte[sizevalue];
            // get the Serialized value
            int received = 0;
            while (received < sizevalue)
            {
                int n = s.Receive(buffer, received, sizevalue - received, System.Net.Sockets.SocketFlags.None);
                // A zero return means the peer closed the connection. The loop stops and the array
                // keeps its full length, with zero bytes after the last one received.
                if (n == 0) break;
                received += n;
            }
            return buffer;
        }
        /// <summary>
        ///  Envoi un buffer dans un socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="buf">le buffer</param>
        /// <param name="size">sa taille</param>
        public static void SendBuffer(System.Net.Sockets.Socket s, byte[] buf, int size)
        {
            // Sends the 4-byte length, waits for the receiver's 4-byte echo, then sends the
            // payload. The echoed bytes are not compared with what was sent.
            byte[] buffer;
            byte[] bufferconfirm = new byte[4];
            s.Blocking = true;
            // A size of -1 sends the whole array as is; any other size sends a copy of only the
            // first size bytes, and the length header reflects that.
            if (size != -1)
            {
                buffer = new byte[size];
                Array.Copy(buf, 0, buffer, 0, size);
            }
            else
            {
                buffer = buf;
            }
            // Converti l'entier en 4 octets et envoi l'information
            bufferconfirm[0] = (byte)(buffer.Length & 0xFF);
            // Dividing and masking takes one byte at a time, least significant first, matching
            // ReceiveBuffer. Example: 300 is 0x12C and is sent as 2C 01 00 00.
            bufferconfirm[1] = (byte)((buffer.Length / 0x100) & 0xFF);
            bufferconfirm[2] = (byte)((buffer.Length / 0x10000) & 0xFF);
            bufferconfirm[3] = (byte)((buffer.Length / 0x1000000) & 0xFF);
            s.Send(bufferconfirm);
            // Attends la confirmationde lecture
            s.Receive(bufferconfirm);
            // envoi la variable
            s.Send(buffer);
        }
        /// <summary>
        /// Envoi un buffer dans un socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="buf">le buffer</param>
        public static void SendBuffer(System.Net.Sockets.Socket s, byte[] buf)
        {
            // Sends all of buf; calls SendBuffer with size -1.
            SendBuffer(s, buf, -1);
        }
        /// <summary>
        ///  Reçoit un GROS buffer depuis un socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="timeout_ms">délai d'attente maximum</param>
        public static MemoryStream receiveBigBuffer(System.Net.Sockets.Socket s, int timeout_ms)
        {
            // Receives one length-prefixed payload into memory and polls the socket until the
            // whole payload has arrived or timeout_ms has passed since the header echo.
            MemoryStream retMemoryStream = new MemoryStream();
            try
            {
                int sizevalue;
                byte[] buffer = new byte[4];
                s.Blocking = true;
                // get the emitter content size
                s.Receive(buffer);
                // convert the buffer to an integer
                sizevalue = buffer[3] * 0x1000000 + buffer[2] * 0x10000 + buffer[1] * 0x100 + buffer[0];
                // Confirm the sucessfull Reception
                s.Send(buffer);
                // The timeout covers the whole payload, counted from after the header exchange,
                // not the gap between chunks.
                int buffertotal = 0;
                int bufferread = 0;
                // get all the datas
                DateTime beforeEnvoit = DateTime.Now;

                // Busy-polls Available without sleeping, so the thread stays busy while it waits
                // for data.
                while (buffertotal < sizevalue)
                {
                    byte[] bufferpart = new byte[4096];
                    if (s.Available > 0)
                    {
                        // Each read is capped at the bytes still expected, so bytes that belong to
                        // a following message stay in the socket.
                        bufferread = s.Receive(bufferpart, 0, Math.Min(bufferpart.Length, sizevalue - buffertotal), System.Net.Sockets.SocketFlags.None);
                        buffertotal += bufferread;
                        retMemoryStream.Write(bufferpart, 0, bufferread);
                    }
                    else if (beforeEnvoit.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0)
                        throw new MIVENIXSocketException("Délai d'attente dépassé");
                }
                TimeSpan whatever = DateTime.Now.Subtract(beforeEnvoit);

                // The returned stream's Position is at its end after the writes, so a caller must
                // rewind it before reading.
                return retMemoryStream;
            }
            catch
            {
                // On any error, including the timeout, both the stream and the socket are closed
                // before the exception is rethrown, so the caller cannot reuse the connection.
                if (retMemoryStream != null)
                    retMemoryStream.Close();
                if (s != null) s.Close();
                throw;
            }
        }

        /// <summary>
        ///  Envoi un GROS buffer dans un socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="buf">le buffer</param>
        public static void sendBigBuffer(System.Net.Sockets.Socket s, byte[] buf)
        {
            // Same handshake as SendBuffer, but the payload is sent in 4096-byte pieces to match
            // the receiver's chunked reads.
            byte[] buffer;
            byte[] bufferconfirm = new byte[4];

            buffer = buf;
            s.Blocking = true;
            // Converti l'entier en 4 octets et envoi l'information
            bufferconfirm[0] = (byte)(buffer.Length & 0xFF);
            bufferconfirm[1] = (byte)((buffer.Length / 0x100) & 0xFF);
            bufferconfirm[2] = (byte)((buffer.Length / 0x10000) & 0xFF);
            bufferconfirm[3] = (byte)((buffer.Length / 0x1000000) & 0xFF);
            s.Send(bufferconfirm);
            // Attends la confirmationde lecture
            s.Receive(bufferconfirm);
            // envoi la variable
            int sizeToSend = 0;
            int sizeToRead = 0;
            bool arreter = false;
            do
            {
                // Example: 10000 bytes go out as 4096, 4096, then 1808. With exactly 8192 bytes, a
                // third pass finds 0 bytes left and sends an empty array before stopping.
                if (buf.Length - sizeToSend < 4096)
                {
                    sizeToRead = buf.Length - sizeToSend;
                    arreter = true;
                }
                else
                    sizeToRead = 4096;
                byte[] bufferpart = new byte[sizeToRead];
                Array.Copy(buf, sizeToSend, bufferpart, 0, sizeToRead);
                sizeToSend += sizeToRead;
                s.Send(bufferpart);
            }
            while (!arreter);
        }

        /// <summary>
        ///  Reçoit un GROS buffer depuis un flux réseau
        /// </summary>
        /// <param name="NTStream">le flux de communication</param>
        /// <param name="timeout_ms">délai d'attente maximum</param>
        public static MemoryStream receiveBigBuffer(System.Net.Sockets.NetworkStream NTStream, int timeout_ms)
        {
            // The stream version of receiveBigBuffer, with the same header, echo, 4096-byte cap
            // and overall timeout, but it waits on DataAvailable.
            MemoryStream retMemoryStream = new MemoryStream();
            try
            {
                int sizevalue;
                byte[] buffer = new byte[4];

                // get the emitter content size
                NTStream.Read(buffer, 0, buffer.Length);
                // convert the buffer to an integer
                sizevalue = buffer[3] * 0x1000000 + buffer[2] * 0x10000 + buffer[1] * 0x100 + buffer[0];
                // Confirm the sucessfull Reception
                NTStream.Write(buffer, 0, buffer.Length);

                int buffertotal = 0;
                int bufferread = 0;
                // get all the datas
                DateTime beforeEnvoit = DateTime.Now;
                while (buffertotal < sizevalue)
                {
                    if (NTStream.DataAvailable)
                    {
                        byte[] bufferpart = new byte[4096];
                        bufferread = NTStream.Read(bufferpart, 0, Math.Min(bufferpart.Length, sizevalue - buffertotal));
                        retMemoryStream.Write(bufferpart, 0, bufferread);

                        buffertotal += bufferread;
                    }
                    else if (beforeEnvoit.AddMilliseconds((double)timeout_ms).CompareTo(DateTime.Now) < 0)
                        throw new MIVENIXSocketException("Délai d'attente dépassé");
                }

                // Logs how long the payload took from the header echo to the last byte.
                TimeSpan whatever = DateTime.Now.Subtract(beforeEnvoit);
                Console.WriteLine("Temps de récupération photo ms = " + whatever.TotalMilliseconds);
            }
            catch
            {
                // The network stream is closed before the rethrow; whether that also closes the
                // socket depends on how the stream was created.
                retMemoryStream.Close();
                if (NTStream != null) NTStream.Close();
                throw;
            }
            return retMemoryStream;
        }

        /// <summary>
        /// Envoi un GROS buffer dans un socket
        /// </summary>
        /// <param name="NTStream">le flux de communication</param>
        /// <param name="buf">le buffer</param>
        public static void sendBigBuffer(System.Net.Sockets.NetworkStream NTStream, byte[] buf)
        {
            // The stream version of sendBigBuffer; it sends the same bytes in the same 4096-byte
            // pieces.
            byte[] buffer;
            byte[] bufferconfirm = new byte[4];

            buffer = buf;

            // Converti l'entier en 4 octets et envoi l'information
            bufferconfirm[0] = (byte)(buffer.Length & 0xFF);
            bufferconfirm[1] = (byte)((buffer.Length / 0x100) & 0xFF);
            bufferconfirm[2] = (byte)((buffer.Length / 0x10000) & 0xFF);
            bufferconfirm[3] = (byte)((buffer.Length / 0x1000000) & 0xFF);

            // The length header must go before the wait for the echo below, because the receiver
            // echoes only after it has read these 4 bytes.
            NTStream.Write(bufferconfirm, 0, bufferconfirm.Length);

            // Attends la confirmationde lecture
            NTStream.Read(bufferconfirm, 0, bufferconfirm.Length);
            // envoi la variable
            int sizeToSend = 0;
            int sizeToRead = 0;
            bool arreter = false;
            do
            {
                // The last piece is always shorter than 4096 and can be empty, which ends the loop
                // just as in the socket version.
                if (buf.Length - sizeToSend < 4096)
                {
                    sizeToRead = buf.Length - sizeToSend;
                    arreter = true;
                }
                else
                    sizeToRead = 4096;
                byte[] bufferpart = new byte[sizeToRead];
                Array.Copy(buf, sizeToSend, bufferpart, 0, sizeToRead);
                sizeToSend += sizeToRead;
                NTStream.Write(bufferpart, 0, bufferpart.Length);
            }
            while (!arreter);
        }
        /// <summary>
        /// recoit un fichier
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="filename">le nom du fichier de destination sur le disque</param>
        public static void receiveFile(System.Net.Sockets.Socket s, string filename, int timeout_ms)
        {
            // A NetworkStream built this way does not own the socket, so closing it in finally
            // leaves the socket open unless the inner call closed it on error.
            System.Net.Sockets.NetworkStream NTStream = new System.Net.Sockets.NetworkStream(s);
            try
            {
                receiveFile(NTStream, filename, timeout_ms);
            }
            finally
            {
                NTStream.Close();
            }
        }
        /// <summary>
        /// recoit un fichier
        /// </summary>
        /// <param name="NTStream">le socket de communication</param>
        /// <param name="filename">le nom du fichier de destination sur le disque</param>
        public static void receiveFile(System.Net.Sockets.NetworkStream NTStream, string filename, int timeout_ms)
        {
            // Any existing file is deleted first, so the destination holds only the bytes of this
            // transfer.
            if (File.Exists(filename))
                File.Delete(filename);

            FileStream fs = new FileStream(filename, FileMode.Create);
            try
            {
                int sizevalue;
                byte[] buffer = new byte[4];

                // get the emitter content size
                NTStream.Read(buffer, 0, buffer.Length);
                // convert the buffer to an integer
                sizevalue = buffer[3] * 0x1000000 + buffer[2] * 0x10000 + buffer[1] * 0x100 + buffer[0];
                // Confirm the sucessfull Reception
                NTStream.Write(buffer, 0, buffer.Length);
                // Same length-prefixed protocol and overall timeout as receiveBigBuffer, with the
                // payload written straight to disk.
                int buffertotal = 0;
                int bufferread = 0;
                // get all the datas
                DateTime beforeEnvoit = DateTime.Now;
                while (buffertotal < sizevalue)
                {
                    if (NTStream.DataAvailable)
                    {
                        byte[] bufferpart = new byte[4096];
                        bufferread = NTStream.Read(bufferpart, 0, Math.Min(bufferpart.Length, sizevalue - buffertotal));
                        fs.Write(bufferpart, 0, bufferread);
                        // Flushing after each chunk writes received data to disk as it arrives
                        // instead of holding it in the FileStream buffer.
                        fs.Flush();
                        buffertotal += bufferread;
                    }
                    else if (beforeEnvoit.AddMilliseconds((double)timeout_ms).CompareTo(DateTime.Now) < 0)
                        throw new MIVENIXSocketException("Délai d'attente dépassé");
                }
                // Closed here on success, so the file is complete and released before the method
                // returns.
                fs.Close();
                return;
            }
            catch
            {
                // On failure the partial file stays on disk and the network stream is closed, then
                // the exception is passed up.
                fs.Close();
                if (NTStream != null) NTStream.Close();
                throw;
            }
        }
        /// <summary>
        ///  Envoi un fichier par Socket
        /// </summary>
        /// <param name="s">le socket de communication</param>
        /// <param name="filename">le fichier source</param>
        public static void sendFile(System.Net.Sockets.Socket s, string filename)
        {

            // Wraps the socket the same way receiveFile does and closes only the wrapper, which
            // leaves the socket open.
            System.Net.Sockets.NetworkStream NTStream = new System.Net.Sockets.NetworkStream(s);
            try
            {
                sendFile(NTStream, filename);
            }
            finally
            {
                NTStream.Close();
            }
        }
        /// <summary>
        ///  Envoi un fichier par Socket
        /// </summary>
        /// <param name="NTStream">le socket de communication</param>
        /// <param name="filename">le fichier source</param>
        public static void sendFile(System.Net.Sockets.NetworkStream NTStream, string filename)
        {
            // FileMode.Open throws if the file does not exist, before anything is sent.
            FileStream fs = new FileStream(filename, FileMode.Open);
            try
            {
                byte[] buffer = new byte[4];
                // Convert the value to a 4byte array
                buffer[0] = (byte)(fs.Length & 0xFF);
                // The file length is encoded in 4 bytes, least significant first, so only the low
                // 32 bits of fs.Length are sent.
                buffer[1] = (byte)((fs.Length / 0x100) & 0xFF);
                buffer[2] = (byte)((fs.Length / 0x10000) & 0xFF);
                buffer[3] = (byte)((fs.Length / 0x1000000) & 0xFF);
                // Send the size of the file
                NTStream.Write(buffer, 0, buffer.Length);
                // Wait for the confirmation
                NTStream.Read(buffer, 0, buffer.Length);
                // Envoi the file
                int bufferpart = 0;
                // Reads and sends 4096-byte pieces until Read returns 0 at end of file; the piece
                // count is not tied to the header value.
                do
                {
                    byte[] bufferfile = new byte[4096];
                    // A zero-byte read ends the loop without a final empty write.
                    bufferpart = fs.Read(bufferfile, 0, 4096);
                    if (bufferpart > 0)
                        NTStream.Write(bufferfile, 0, bufferpart);
                } while (bufferpart > 0);
            }
            finally
            {
                fs.Close();
            }
        }
    }

    /// <summary>
    /// Holds the TCP port number as a static field that can be changed.
    /// </summary>
    class SocketsParam
    {
        /// <summary>
        /// Default listening port; as a public static field, it can be reassigned at run time
        /// before use.
        /// </summary>
        public static int serverPort = 4555;
    }


}
