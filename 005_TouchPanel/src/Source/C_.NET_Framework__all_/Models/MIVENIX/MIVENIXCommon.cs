/*
 * Serial-port framing and transfer routines, plus the person and balance records sent over them.
 * MIVENIXSerialPort adds STX/ETX framed messages, single-byte ACK waits and two size-prefixed bulk
 * transfers: a 4-byte little-endian length that the receiver echoes back, then data in 2048-byte
 * chunks, acknowledged for buffers and not for files. IndivInfoBase, SoldeService, IndivInfoSolde
 * and ListIndividuInfo write themselves field by field after a leading version int, and each must
 * be read in the order it was written. ListIndividuInfo keeps one insertion-ordered list plus
 * sorted indexes, filled by add and emptied by clear.
 */
namespace MIVENIX;

using System;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using QUAMERA;

/// <summary>
/// Liaison serie
/// </summary>
public class MIVENIXSerialPort : SerialPort
{

    #region constantes
    /// <summary>
    /// Chunk size for bulk transfers: sendBigBuffer sends this many bytes between ACK waits,
    /// receiveBigBuffer writes an ACK each time this many bytes have accumulated, and sendFile
    /// reads the file in blocks of this size.
    /// </summary>
    const int c_bufferSize   = 2048;
    #endregion

    /// <summary>
    /// Liason série
    /// </summary>
    /// <param name="comNumber">Num Port Série</param>
    public MIVENIXSerialPort(string comNumber): base(comNumber)
    {
    }

    /// <summary>
    /// Liason série
    /// </summary>
    /// <param name="comNumber">Num Port Série</param>
    public MIVENIXSerialPort(int comNumber) : base("COM" + comNumber.ToString())
    {
    }

    /// <summary>
    /// Liaison serie
    /// </summary>
    /// <param name="comNumber"></param>
    /// <param name="vSpeed"></param>
    public MIVENIXSerialPort(int comNumber, int vSpeed) : base("COM" + comNumber.ToString())
    {
        base.BaudRate = vSpeed;
    }

    /// <summary>
    /// Envoi tableau de byte
    /// </summary>
    /// <param name="buffer"></param>
    public void Write(byte[] buffer)
    {
        // Sends the whole array as is, with no STX/ETX framing, unlike sendBuffer.
        Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Timeout en ms
    /// </summary>
    private int _timeOut_ms             = 4000;

    /// <summary>
    /// sendBuffer omits the trailing byte when this is zero; waitReceiveBuffer compares every
    /// received data byte against it to find the end of a message.
    /// </summary>
    byte _ETX                           = 3;

    /// <summary>
    /// ETX par défaut 0x03, mettre à 0 si pas d'ETX
    /// </summary>
    public byte ETX
    {
        get {return _ETX;}
        set {_ETX = value;}
    }

    /// <summary>
    /// sendBuffer omits the leading byte when this is zero; waitReceiveBuffer discards input until
    /// it reads a byte equal to this value.
    /// </summary>
    byte _STX                           = 2;

    /// <summary>
    /// STX par défaut 0x02, mettre à 0 si pas de STX
    /// </summary>
    public byte STX
    {
        get {return _STX;}
        set {_STX = value;}
    }

    /// <summary>
    /// Matched by waitReceiveACK and written back by receiveBigBuffer every 2048 bytes and once
    /// more at the end of a transfer.
    /// </summary>
    byte _ACK                           = 6;

    /// <summary>
    /// ACK du protocole
    /// </summary>
    public byte ACK
    {
        get {return _ACK;}
        set {_ACK = value;}
    }
    /// <summary>
    /// Permet d'attendre la réception d'un buffer sur la liaison série.
    /// </summary>
    /// <returns></returns>
    public byte[] waitReceiveBuffer()
    {
        // Reads one framed message: bytes are dropped one at a time until one equals STX, then
        // everything up to, but not including, the first ETX is collected and returned without the
        // frame bytes. Bytes that follow ETX within the same read chunk are consumed and not kept.
        // If the port stays idle past _timeOut_ms counted from the call start, a
        // MIVENIXSerialTimeOutException is thrown.
        byte[] ret;
        bool exitLoop   = false;

        DateTime beginTime = DateTime.Now;
        // wait counts idle polls so the clock is read only on every 52nd empty pass: it is
        // compared with 50 before being incremented, so the check fires when it reaches 51 and
        // then restarts from 0.
        int wait = 0;

        bool startStxMatch  = false;

        System.IO.MemoryStream buffer = new System.IO.MemoryStream();

        try
        {
            while (!exitLoop)
            {
                if (this.BytesToRead > 0)
                {
                    // The start byte is searched one byte at a time so that data after it stays in
                    // the port buffer for the bulk read below.
                    if (!startStxMatch)
                    {
                        byte[] _stx = new byte[1];
                        this.Read(_stx, 0 ,1);
                        startStxMatch = (_stx[0] == this.STX);
                    }
                    else
                    {
                        // Reads everything currently available; the loop can pass here several
                        // times before ETX shows up, appending each chunk to the memory stream.
                        byte[] curBuffer = new byte[this.BytesToRead];
                        this.Read(curBuffer, 0, curBuffer.Length);

                        int cnt = 0;
                        foreach(byte i in curBuffer)
                        {
                            // cnt stops at the ETX position, so only the bytes before it are kept:
                            // for chunk 41 42 03 44, cnt is 2, 41 42 are written and 44 is
                            // dropped.
                            if (i == this.ETX)
                            {
                                exitLoop = true;
                                break;
                            }
                            cnt ++;
                        }
                        buffer.Write(curBuffer, 0, cnt); 
                    }
                }
                else
                {
                    // Timeout
                    if (wait++ > 50)
                    {
                        wait = 0;
                        // The deadline is fixed at the call start and is not renewed when data
                        // arrives, so it bounds the whole message rather than the gap between
                        // bytes.
                        if (beginTime.AddMilliseconds(_timeOut_ms).CompareTo(DateTime.Now) < 0 )
                        {
                            throw new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur");
                        }
                    }
                }
            }

            // ToArray copies just the collected bytes; the finally block closes the memory stream
            // on both the normal and the timeout path.
            ret = buffer.ToArray();
        }
        finally
        {
            buffer.Close();
        }
        return ret;
    }

    /// <summary>
    /// Permet d'attendre la réception d'une chaine sur la liaison série
    /// </summary>
    /// <returns></returns>
    public string waitReceiveString()
    {
        // Decodes the frame body as UTF-8, matching sendString's encoding; an empty frame gives an
        // empty string.
        byte[] buffer = waitReceiveBuffer();
        return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Permet d'attendre la réception du code ACK sur la liaison série
    /// </summary>
    /// <param name="v_timeOut_ms">Valeur d'attente de réception si égal à 0 alors attend 4000ms par défaut</param>
    /// <returns></returns>
    public bool waitReceiveACK(int v_timeOut_ms)
    {
        // Zero selects the 4000 ms default held in _timeOut_ms; any other value is used as the
        // wait length.
        if (v_timeOut_ms == 0)
        {
            v_timeOut_ms = _timeOut_ms;
        }
        bool ret = false;
        System.DateTime beginTime = System.DateTime.Now;

        int wait = 0;
        try
        {
            // Non-ACK bytes are read and discarded one by one; the loop ends at the first byte
            // equal to ACK.
            while (!ret)
            {
                if (this.BytesToRead > 0)
                {
                    byte[] ack = new byte[1];
                    this.Read(ack, 0 ,1);
                    ret = ack[0] == this.ACK;
                }
                else
                {
                    // Timeout
                    if (wait++ > 50)
                    {
                        wait = 0;
                        if (beginTime.AddMilliseconds(v_timeOut_ms).CompareTo(DateTime.Now) < 0 )
                        {
                            throw new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur");
                        }
                    }
                }
            }
        }
        catch{ret = false;}

        // The timeout exception thrown inside the loop is caught above, so a missed ACK, like a
        // read error, is reported as false rather than thrown.
        return ret;
    }

    /// <summary>
    /// Envoi un buffer en ajoutant le STX et le ETX
    /// </summary>
    /// <param name="buffer">le contenu du message</param>
    public void sendBuffer(byte[] buffer)
    {
        // Builds one array holding optional STX, payload and optional ETX, then writes it in a
        // single call. With the defaults and payload 41 42 43, bufferLen becomes 5 and the bytes
        // sent are 02 41 42 43 03; with STX set to 0 the payload starts at index 0 and four bytes
        // go out.
        int index = 0;

        // Taille du buffer résultant
        int bufferLen = buffer.Length;

        if (this.STX != 0)
        {
            bufferLen ++;
        }

        if (this.ETX != 0)
        {
            bufferLen ++;
        }

        byte[] localBuffer = new byte[bufferLen];
        index = 0;

        if (this.STX != 0)
        {
            localBuffer[index] = this.STX;
            index ++;
        }

        buffer.CopyTo(localBuffer, index);

        if (this.ETX != 0)
        {
            localBuffer[localBuffer.Length - 1] = this.ETX;
        }

        // The port is opened on demand here; the other send and receive methods do not open it
        // themselves.
        if (!this.IsOpen)
        {
            this.Open();
        }

        this.Write(localBuffer , 0, localBuffer.Length);
    }

    /// <summary>
    /// Envoi une chaine en ajoutant le STX et le ETX
    /// </summary>
    /// <param name="value">le contenu du message</param>
    public void sendString(string value)
    {

        // Encodes as UTF-8, so a non-ASCII character adds more than one byte to the payload.
        sendBuffer(Encoding.UTF8.GetBytes(value));
    }

    /// <summary>
    /// Envoi un très gros buffer sans peur de la saturation. 
    /// Il effectue l'envoi par paquet de 2048 bytes et attend des ACK
    /// </summary>
    /// <param name="buf">Le buffer à envoyer</param>
    public void sendBigBuffer(byte[] buf)
    {
        // Sends a 4-byte little-endian length, reads a 4-byte reply and ignores its content, then
        // sends 2048-byte chunks, each followed by a wait for one ACK byte. A 5000-byte buffer
        // gives length bytes 88 13 00 00 and chunks of 2048, 2048 and 904, matching the three ACKs
        // receiveBigBuffer writes for that size.
        byte[] size = buf;
        
        byte[] _sizeBuffer = new byte[4];

        _sizeBuffer[0] = (byte)((size.Length      ) & 0x00FF);
        _sizeBuffer[1] = (byte)((size.Length/256  ) & 0x00FF);
        _sizeBuffer[2] = (byte)((size.Length/65536) & 0x00FF);
        _sizeBuffer[3] = (byte)((size.Length/16777216) & 0x00FF);

        this.Write(_sizeBuffer, 0, _sizeBuffer.Length);

        // Attend le retour du SI
        this.Read(_sizeBuffer, 0 ,4);

        // Envoi du buffer
        int start = 0;
        bool exitLoop = false;
        do
        {
            int curLen = 0;
            // The strict comparison means an exact multiple of 2048 ends with a zero-length pass:
            // for 4096 bytes the chunks are 2048, 2048 and 0, and that last ACK wait consumes the
            // final ACK receiveBigBuffer sends after its second chunk ACK.
            if (buf.Length - start < c_bufferSize)
            {
                curLen = buf.Length - start;
                exitLoop = true;
            }
            else
            {
                curLen = c_bufferSize;
            }
            
            byte[] curBuffer= new byte[curLen];
            
            // Recupère un paquet
            System.Array.Copy(buf, start, curBuffer, 0, curLen);

            // Mets à jour le pointeur
            start += curLen;

            // Envoi le buffer
            this.Write(curBuffer, 0, curBuffer.Length);

            // Attend l'ACK du SI
            if (  !waitReceiveACK(_timeOut_ms) )
            {
                // waitReceiveACK returns false on timeout instead of throwing, so the timeout
                // surfaces here as a QUAMERATimeOutException.
                throw new QUAMERATimeOutException("Délai attente ACK dépassé");
            }
        } 
        while (!exitLoop);

        // Drops anything still pending on input after the last ACK, so the next exchange starts
        // from an empty receive buffer.
        this.DiscardInBuffer();
    }

    /// <summary>
    /// Reçoit un gros stream
    /// </summary>
    /// <param name="timeout_ms"></param>
    /// <returns></returns>
	public MemoryStream receiveBigBuffer(int timeout_ms)
    {
        // Receiving side of sendBigBuffer. It waits up to timeout_ms for four length bytes, echoes
        // them, then reads until the announced count has arrived, writing an ACK each time 2048
        // bytes have accumulated and one more at the end. The returned MemoryStream is positioned
        // after its last byte, so a caller must rewind it before reading. On any failure the
        // stream is closed and the exception rethrown.
        MemoryStream ret = new MemoryStream();

        try
        {
            // Taille du buffer
            byte[] sizeBuffer = new byte[4];

            byte[] ack = new byte[1];
            ack[0] = this.ACK;

            DateTime sizeBeginTime = DateTime.Now;
            // Polls every 20 ms until all four length bytes are buffered, so the single Read below
            // gets the whole field.
            while (this.BytesToRead < 4)
            {
                if (sizeBeginTime.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0 )
                {
                    throw new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur");
                }
                Thread.Sleep(20);
            }

            this.Read(sizeBuffer, 0 ,4);
            // Little-endian decode: bytes 88 13 00 00 give 0x13 * 256 + 0x88 = 5000.
            int bufferSize = (sizeBuffer[3] * 16777216) + (sizeBuffer[2] * 65536 )  + (sizeBuffer[1] * 256)  + sizeBuffer[0];

            // This echo is what sendBigBuffer's 4-byte Read waits for before it starts sending
            // chunks.
            this.Write(sizeBuffer, 0, 4);  // Ecris taille du buffer => ACK

            // Réception du buffer
            int cumul = 0;
            // cumul counts all bytes received, cumul_s only those received since the last ACK.
            int cumul_s = 0;
            DateTime beginTime = DateTime.Now;
            int wait = 0;

            while (cumul < bufferSize)
            {
                int toRead = this.BytesToRead;
                // Reads only once a full 2048-byte chunk is buffered or the remaining count fits
                // in one chunk, so partial chunks mid-transfer are left to accumulate. For 5000
                // bytes it reads at 2048 available, again at 2048, then whatever of the last 904
                // bytes is present.
                if ((toRead > 0) && ((toRead >= c_bufferSize) || (bufferSize - cumul <= c_bufferSize)))
                {
                    byte[] curBuffer = new byte[toRead];
                    int cur = this.Read(curBuffer, 0, curBuffer.Length);
                    cumul += cur;
                    cumul_s += cur;
                    // cumul_s is reset to 0 rather than reduced by 2048; because the sender waits
                    // for this ACK before sending more, at most one chunk is pending and the ACKs
                    // line up with sendBigBuffer's chunks.
                    if (cumul_s >= c_bufferSize)
                    {
                        cumul_s = 0;
                        this.Write(ack); 
                    }

                    ret.Write(curBuffer, 0, cur);
                }
                else
                {
                    // Timeout
                    if (wait++ > 50)
                    {
                        wait = 0;
                        // This deadline starts when the data phase begins and is not renewed per
                        // chunk, so timeout_ms bounds the whole transfer, not the gap between
                        // chunks.
                        if (beginTime.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0 )
                        {
                            throw new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur");
                        }
                    }
                }
            }
            // The final ACK tells the sender the whole buffer arrived; for an exact multiple of
            // 2048 it answers sendBigBuffer's zero-length last pass.
            this.Write(ack);  // Ecris ACK final
        }
        catch
        {
            if (ret != null)
            {
                ret.Close();
            }
            throw;
        }
        return ret;
    }


    /// <summary>
    /// Envoi un fichier sans compression
    /// </summary>
    /// <param name="filename">Le nom complet du fichier</param>
    public void sendFile(string filename)
    {
        // Sends the file's 4-byte little-endian length, waits up to 4000 ms for a 4-byte reply
        // that is read and discarded, then streams the content in 2048-byte blocks with no ACKs.
        // FileMode.Open makes a missing file throw before anything is sent.
        FileStream fls = new FileStream(filename, FileMode.Open);

        try
        {
            // Envoi la taille du fichier
            byte[] lengtBuffer    = new byte[4];

            lengtBuffer[0] = (byte)((fls.Length      ) & 0x00FF);
            lengtBuffer[1] = (byte)((fls.Length/256  ) & 0x00FF);
            lengtBuffer[2] = (byte)((fls.Length/65536) & 0x00FF);
            lengtBuffer[3] = (byte)((fls.Length/16777216) & 0x00FF);

            this.Write(lengtBuffer, 0, lengtBuffer.Length);

            // Attend la réception
            DateTime sizeBeginTime = DateTime.Now;
            while (this.BytesToRead < 4)
            {
                if (sizeBeginTime.AddMilliseconds(_timeOut_ms).CompareTo(DateTime.Now) < 0 )
                {
                    throw new MIVENIXSerialTimeOutException("Erreur de communication avec le serveur");
                }
                Thread.Sleep(20);
            }
            this.Read(lengtBuffer, 0 ,4);
            
            // Envoi du fichier
            int cumul = 0;
            do
            {
                byte[] buffer = new byte[c_bufferSize];
                // cumul here is the byte count of the latest file read, not a running total; a
                // return of 0 marks end of file and stops the loop.
                cumul = fls.Read(buffer, 0, c_bufferSize);
                
                if (cumul > 0)
                {
                    this.Write(buffer, 0 ,cumul);
                }
            } while(cumul > 0);

        }
        finally
        {
            fls.Close();
        }
    }

    /// <summary>
    /// Réceptionne un fichier sans compression
    /// </summary>
    /// <param name="filename">Le nom complet du fichier</param>
    /// <param name="timeout_ms">valeur zero ou time out</param>
    public void receiveFile(string filename, int timeout_ms)
    {

        // An existing file at the path is deleted before the new one is created, so a transfer
        // that fails part way leaves only the bytes received so far.
        if (System.IO.File.Exists(filename)) 
        {
            System.IO.File.Delete(filename);
        }
        FileStream fls = new System.IO.FileStream(filename, FileMode.Create);

        try
        {
            // Réception de la taille du fichier
            byte[] lengtBuffer    = new byte[4];
            int lenRead = 0;
            // Read may return fewer than four bytes, so this loops until the whole length field is
            // in; these reads block according to the port's ReadTimeout, not timeout_ms.
            while (lenRead < lengtBuffer.Length)
            {
                lenRead += this.Read(lengtBuffer, lenRead, lengtBuffer.Length - lenRead);
            }

            // Taille du fichier
            int fileLength = (lengtBuffer[3] * 16777216 )
                + (lengtBuffer[2] * 65536 )
                + (lengtBuffer[1] * 256)
                + lengtBuffer[0];
            
            // renvoi la taille juste pour la forme (compatibilité)
            this.Write(lengtBuffer, 0, lengtBuffer.Length);

            // cumul is the running total written to the file; the loop ends once it reaches the
            // announced length.
            int cumul = 0;

            DateTime beginTime = DateTime.Now;

            // Réception du fichier
            while (cumul < fileLength)
            {
                int toRead = this.BytesToRead;
                if (toRead > 0)
                {
                    byte[] buffer = new byte[toRead];
                    int cur = this.Read(buffer, 0, buffer.Length);
                    fls.Write(buffer, 0, cur);
                    // Flushing after each chunk pushes received data to disk as it arrives.
                    fls.Flush();
                    cumul += cur;
                }
                else 
                {
                    // Timeout
                    if (timeout_ms != 0)
                    {
                        // A timeout_ms of 0 skips this check, so the loop waits indefinitely for
                        // the remaining bytes; otherwise the deadline counts from the start of the
                        // data phase and is not renewed when data arrives.
                        if (beginTime.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0 )
                        {
                            throw new MIVENIXSerialTimeOutException("Délai d'attente dépassé");
                        }
                    }
                }
            }
        }
        finally
        {
            fls.Close();
        }
    }

    /// <summary>
    /// Retourne le nom du port série
    /// </summary> 
    /// <returns></returns>
    public override string ToString()
    {
        // Returns only the port name, such as COM3 for the int constructor given 3.
        return this.PortName;
    }
}

/// <summary>
/// Timeout raised by the serial routines when expected bytes do not arrive in time; as a
/// QUAMERACommunicationTimeOutException it can be caught through that base type.
/// </summary>
public class MIVENIXSerialTimeOutException : QUAMERA.QUAMERACommunicationTimeOutException
{
    public MIVENIXSerialTimeOutException(string msg) : base(msg)
    {
    }

    public MIVENIXSerialTimeOutException()
    {
    }
}

/// <summary>
/// Turns a SerializableQUAMERA into bytes and back through a MemoryStream, using the object's own
/// Serialize and Deserialize layout.
/// </summary>
public static class SerializableQUAMERAToByte
{
    /// <summary>
    /// Converti un structure SerializableQUAMERA en bytes
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static byte[] toByte(SerializableQUAMERA val)
    {
        MemoryStream ms = new MemoryStream();
        val.Serialize(ms);
        return ms.GetBuffer();
    }

    /// <summary>
    /// Converti des bytes en structure SerializableQUAMERA
    /// </summary>
    /// <param name="bytes"></param>
    /// <param name="val"></param>
    public static void fromByte(byte[] bytes, SerializableQUAMERA val)
    {
        MemoryStream ms = new MemoryStream(bytes);
        // Fills the caller's existing object, reading from the start of bytes.
        val.Deserialize(ms);
    }
}

/// <summary>
/// Person record used by the terminal lists: identity, active badge, division and regime, flags,
/// free message, photo and a list of badges read but not active. It has three forms: semicolon text
/// (toText and the text constructor), binary (Serialize and Deserialize) and the complement string
/// that packs the read-badge list.
/// </summary>
public class IndivInfoBase : SerializableQUAMERA
{
    #region variables
    /// <summary>
    /// Starts at the class version and is overwritten by Deserialize with the version read from the
    /// stream; Serialize writes _versionClass, not this field.
    /// </summary>
    private int _versionSerialisation           = _versionClass;
    protected int _ID;
    protected string _NomPrenom                 = "";
    protected string _Badge                     = "";
    protected bool _IsEleve;
    protected bool _isForfait;
    protected int  _regime;
    protected int  _division;
    protected string _divisionDes               = "";
    private string  _message                    = "";
    protected byte[] _photo;
    protected bool _passageOK;
    protected IndividuAccesInfos _accesInfos;
    /// <summary>
    /// The null date from MIVENIXCommon.getNullDate means no photo; havePhoto tests this date, not
    /// the _photo bytes.
    /// </summary>
    protected DateTime _photoDate               = MIVENIXCommon.getNullDate();
    /// <summary>
    /// Badges read but not active; addBadgeLu keeps it free of duplicates, while setComplement
    /// appends without checking.
    /// </summary>
    private ArrayList _badgeLuList              = new ArrayList();

    public void setVersionSerialisation(int value)
    {
        _versionSerialisation = value;
    }

    public int getVersionSerialisation()
    {
        return _versionSerialisation;
    }

    public static int getVersionClass()
    {
        return _versionClass;
    }
    #endregion

    #region Properties

    /// <summary>
    /// ID
    /// </summary>
    public int ID
    {
        get {return _ID;}
        set {_ID = value;}
    }

    /// <summary>
    /// Nom Prenom
    /// </summary>
    public string NomPrenom
    {
        get {return _NomPrenom;}
        set {_NomPrenom = value;}
    }

    /// <summary>
    /// Badge Actif
    /// </summary>
    public string Badge
    {
        get {return _Badge;}
        set {_Badge = value;}
    }

    /// <summary>
    /// Est Elève
    /// </summary>
    public bool IsEleve
    {
        get {return _IsEleve;}
        set {_IsEleve = value;}
    }

    /// <summary>
    /// Est Forfait
    /// </summary>
    public bool isForfait
    {
        get{return _isForfait;}
        set{_isForfait = value;}
    }

    /// <summary>
    /// Regime
    /// </summary>
    public int regime
    {
        get{return _regime;}
        set{_regime = value;}
    }

    /// <summary>
    /// Division
    /// </summary>
    public int division
    {
        get{return _division;}
        set{_division = value;}
    }

    /// <summary>
    /// Division Designation
    /// </summary>
    public string divisionDes
    {
        get{return _divisionDes;}
        set{_divisionDes = value;}
    }

    /// <summary>
    /// Complement
    /// </summary>
    public string complement
    {
        // Reading builds the badges_lu complement from badgeLuList; writing parses one and appends
        // its badges to the list without clearing it first.
        get{return getComplement();}
        set{setComplement(value);}
    }

    /// <summary>
    /// Liste des badges non actifs
    /// </summary>
    public ArrayList badgeLuList
    {
        get
        {
            return _badgeLuList;
        }
    }
    
    /// <summary>
    /// Ajoute un badge sur la liste des badges lus mais non reconnu (non actifs)
    /// </summary>
    /// <param name="badgeLu"></param>
    public void addBadgeLu(string badgeLu)
    {
        // Linear scan with exact, case-sensitive string equality; the loop runs to the end even
        // after a match.
        bool exists = false;
        foreach(string s in _badgeLuList)
        {
            if (s == badgeLu)
            {
                exists = true;
            }
        }
        if (!exists)
        {
            _badgeLuList.Add(badgeLu);
        }
    }

    public void setComplement(string value)
    {
        // Null and empty strings are ignored, leaving the list unchanged.
        if ((value == "") || (value == null) || (value == String.Empty))
        {
            return;
        }
        Complement cmp = new Complement(value);

        string badges_lu = "";
        if (cmp.keyExists("badges_lu"))
        {
            badges_lu = cmp.getValue("badges_lu");
        }
        if (badges_lu != "")
        {
            // The value is separated by '|': A1|B2 adds A1 and B2.
            string[] bdgs = badges_lu.Split('|');
            foreach(string s in bdgs)
            {
                _badgeLuList.Add(s);
            }
        }
    }

    private string getComplement()
    {
        Complement cmp = null;

        // With no read badges the complement is the empty string, which setComplement ignores on
        // the way back in.
        if (_badgeLuList.Count == 0)
        {
            return "";
        }
        string bdgs = "";
        // Joins entries with '|', so A1 and B2 give A1|B2, stored under key badges_lu; the final
        // text form comes from Complement.ToString.
        for(int i = 0; i< _badgeLuList.Count; i ++)
        {
            if (bdgs == "")
            {
                bdgs = _badgeLuList[i].ToString();
            }
            else
            {
                bdgs = bdgs + "|" + _badgeLuList[i].ToString();
            }
        }
        if (bdgs != "")
        {
            cmp = new Complement();
            cmp.setValue("badges_lu", bdgs);
        }

        if (cmp != null)
        {
            return cmp.ToString();
        }
        return "";
    }

    public string message
    {
        get
        {
            return _message;
        }
        set
        {
            _message = value;
        }
    }

    public byte[] photo
    {
        get
        {
            return _photo;
        }
        set
        {
            _photo = value;
        }
    }
    /// <summary>
    /// Date de la photo compare en timestamp
    /// </summary>
    public DateTime photoDate
    {
        get
        {
            return _photoDate;
        }
        set
        {
            _photoDate = value;
        }
    }

    /// <summary>
    /// Retourne si l'utilisateur à une photo
    /// </summary>
    /// <returns></returns>
    public bool havePhoto()
    {
        return !MIVENIXCommon.isNullDate(_photoDate);
    }

    /// <summary>
    /// Indique si l'individu à déjà capté
    /// </summary>
    public bool passageOK
    {
        get {return _passageOK;}
        set {_passageOK = value;}
    }
    #endregion

    #region constructeur
    public IndivInfoBase()
    {}

    public IndivInfoBase(int v_id, string v_nomPrenom, string v_badge)
    {
        _ID = v_id;
        _NomPrenom = v_nomPrenom;
        _Badge = v_badge;
    }

    public IndivInfoBase(string fromText)
    {
        // Parses the toText layout
        // ID;Badge;NomPrenom;division;divisionDes;regime;IsEleve;isForfait;message. At least eight
        // fields are required; empty division or regime fields leave them at 0, and the flags are
        // true only for 1. Example: 12;AB01;X Y;3;6A;1;1;0;hi gives ID 12, division 3, IsEleve
        // true, isForfait false, message hi. A non-numeric ID throws FormatException, which
        // loadFromTextFile swallows.
        string[] fields = fromText.Split(';');

        _ID     = int.Parse(fields[0]);
        _Badge = fields[1];
        _NomPrenom = fields[2];
        if (fields[3] != "")
        {
            _division = int.Parse(fields[3]);
        }
        _divisionDes = fields[4];
        if (fields[5] != "")
        {
            _regime  = int.Parse(fields[5]);
        }
        _IsEleve = fields[6] == "1";
        _isForfait = fields[7] == "1";
        if (fields.Length > 8)
        {
            _message = fields[8];
        }
    }

    public string toText()
    {
        // Writes the nine fields the text constructor reads, booleans as 1 or 0 through
        // QUAMERAConvert.boolToInt; division and regime are written as numbers, so 0 reloads as 0.
        string ret = _ID.ToString() + ";" 
            + _Badge.ToString() + ";"
            + _NomPrenom.ToString() + ";"
            + _division.ToString() + ";"
            + _divisionDes.ToString() + ";"
            + _regime.ToString() + ";"
            + QUAMERAConvert.boolToInt(_IsEleve).ToString() + ";"
            + QUAMERAConvert.boolToInt(_isForfait).ToString() + ";"
            + _message;

        return ret;
    }
    #endregion

    /// <summary>
    /// To String
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // Gives name - Badge badge, which add uses in its error message.
        return string.Join(" - Badge ", new string[]{_NomPrenom, _Badge});
    }


    #region methodes d'interface
    /// <summary>
    /// Flushes the writer without closing it, so the stream stays open for further writes such as
    /// the balance part in IndivInfoSolde.
    /// </summary>
    public void Serialize(System.IO.Stream stream)
    {
        BinaryWriter bw = new BinaryWriter(stream);
        Serialize(bw);
        bw.Flush();
    }

    /// <summary>
    /// Binary layout: int class version, int ID, strings NomPrenom, Badge and divisionDes, bools
    /// IsEleve and isForfait, string complement, string message, int 1, long photoDate ticks.
    /// division, regime, photo and passageOK are not written, so a deserialized copy has them at
    /// their defaults.
    /// </summary>
    public void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(_versionClass);

        writer.Write(_ID);
        writer.Write(_NomPrenom);
        writer.Write(_Badge);
        writer.Write(_divisionDes);
        writer.Write(_IsEleve);
        writer.Write(_isForfait);

        writer.Write(complement);

        string msg;
        // The message is capped at 200 characters on the wire; longer text is truncated, not
        // rejected.
        if (_message.Length > 200) 
        {
            msg = _message.Substring(0,200);
        }
        else
        {
            msg = _message;
        }
        writer.Write(msg);

        // The literal 1 announces the photo-date block; Deserialize reads the ticks only when this
        // int equals 1.
        writer.Write( 1);
        writer.Write(_photoDate.Ticks);
    }

    public void Deserialize(System.IO.Stream stream)
    {
        BinaryReader br = new BinaryReader(stream);
        Deserialize(br);
    }

    public void Deserialize(System.IO.BinaryReader reader)
    {
        // Fields must be read in exactly Serialize's order. The complement assignment goes through
        // setComplement, so read badges are appended to any already in the list.
        _versionSerialisation = reader.ReadInt32();

        _ID = reader.ReadInt32();
        _NomPrenom = reader.ReadString();
        _Badge = reader.ReadString();
        _divisionDes = reader.ReadString();
        _IsEleve = reader.ReadBoolean();
        _isForfait = reader.ReadBoolean();
        complement = reader.ReadString();
        _message = reader.ReadString();

        int read_version = reader.ReadInt32();
        if (read_version == 1)
        {
            try
            {
                // Both an out-of-range tick count and a stream that ends here are swallowed,
                // leaving photoDate at its previous value.
                _photoDate = new DateTime(reader.ReadInt64());
            }
            catch
            {}
        }
    }

    public void clone(IndivInfoBase source)
    {
        // Copies every field; the read-badge list is extended through the complement round trip
        // rather than replaced. The photo array is copied element by element so the two objects do
        // not share it, and when the source has no photo this object's existing _photo is kept.
        _versionSerialisation = source._versionSerialisation;
        _Badge                = source._Badge; 
        _division             = source._division;
        _ID                   = source._ID;
        _IsEleve              = source._IsEleve;
        _isForfait            = source._isForfait;
        _NomPrenom            = source._NomPrenom;
        _regime               = source._regime;
        _divisionDes          = source._divisionDes;
        _photoDate            = source._photoDate;
        this.complement       = source.complement;
        _message              = source._message;
        _passageOK            = source._passageOK;
        if (source._photo != null)
        {
            _photo = new byte[source._photo.Length];
            for(int i=0; i < source._photo.Length;i++)
            {
                _photo[i] = source._photo[i];
            }
        }
    }
    #endregion

    /// <summary>
    /// Version written first by Serialize; Deserialize stores what it reads in
    /// _versionSerialisation.
    /// </summary>
    private static int _versionClass = 1;
}

/// <summary>
/// One balance line per service and sub-service, serialized as version, service as int,
/// sous_service, solde, creditPassage and prepaiement.
/// </summary>
public class SoldeService : SerializableQUAMERA
{
    #region variables
    private int _versionSerialisation = _versionClass;
    public Service service;
    public int      sous_service;
    public decimal  solde;
    public int      creditPassage;
    public bool     prepaiement;
    #endregion

    #region interfaces
    public void Deserialize(System.IO.Stream stream) 
    {
        BinaryReader br = new BinaryReader(stream);
        Deserialize(br);
    }
    public void Serialize(System.IO.Stream stream)
    {
        BinaryWriter bw = new BinaryWriter(stream);
        Serialize(bw);
        bw.Flush();
    }

    public void Deserialize(System.IO.BinaryReader reader)
    {
        _versionSerialisation   = reader.ReadInt32();
        service                 = (Service)reader.ReadInt32();
        sous_service            = reader.ReadInt32();
        // solde travels as a double, so the decimal passes through double precision on both sides.
        solde                   = (decimal)reader.ReadDouble();
        creditPassage           = reader.ReadInt32();
        prepaiement             = reader.ReadBoolean();
    }
    public void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(_versionClass);
        writer.Write((int)service);
        writer.Write(sous_service);
        writer.Write((double)solde);
        writer.Write(creditPassage);
        writer.Write(prepaiement);
    }
    public int getVersionSerialisation()
    {
        return _versionSerialisation;
    }

    public void setVersionSerialisation(int value)
    {
        _versionSerialisation = value;
    }
    #endregion

    private static int _versionClass              = 1;
    public SoldeService()
    {}
}

/// <summary>
/// IndivInfoBase extended with balance lines, an access result code and a pre-collection number;
/// its Stream serialization appends these after the base record.
/// </summary>
public class IndivInfoSolde : IndivInfoBase
{
    #region variables
    private SoldeService[] _soldeServices;
    public  codeAcces codeRetour;
    public  int NPreEncaissement;
    #endregion

    #region properties
    /// <summary>
    /// Restaurant balance picked by billing mode: for a forfait person only sub-service 1 lines
    /// count, otherwise only sub-service 2, and matching lines are summed. With lines
    /// (restauration, 1, 12.5) and (restauration, 2, 3), a forfait person gets 12.5 and a ticket
    /// person 3.
    /// </summary>
    public decimal soldeResto
    {
        get
        {
            decimal ret = 0;
            if (_soldeServices != null)
            {
                foreach(SoldeService ss in _soldeServices)
                {
                    if (ss.service == Service.C_Restauration)
                    {
                        if (_isForfait && ss.sous_service == 1)
                        {
                            ret += ss.solde;
                        }
                        else if ((!_isForfait) && (ss.sous_service == 2))
                        {
                            ret += ss.solde;
                        }
                    }
                }
            }
            return ret;
        }
    }

    public bool haveSoldeInfos
    {
        get
        {
            return (_soldeServices != null) && (_soldeServices.Length > 0);
        }
    }

    public decimal soldeForfait
    {
        get
        {
            decimal ret;
            // Returns the first restaurant sub-service 1 balance rather than a sum, and 0 when
            // there is none or no lines are set.
            if (_soldeServices != null)
            {
                foreach(SoldeService ss in _soldeServices)
                {
                    if ((ss.service == Service.C_Restauration) && (ss.sous_service == 1))
                    {
                        ret = ss.solde;
                        return ret;
                    }
                }
            }
            return 0;
        }
    }

    public decimal soldeTicket
    {
        get
        {
            decimal ret;
            // Returns the first restaurant sub-service 2 balance rather than a sum, and 0 when
            // there is none or no lines are set.
            if (_soldeServices != null)
            {
                foreach(SoldeService ss in _soldeServices)
                {
                    if ((ss.service == Service.C_Restauration) && (ss.sous_service == 2))
                    {
                        ret = ss.solde;
                        return ret;
                    }
                }
            }
            return 0;
        }
    }

    public int creditRepas
    {
        get
        {
            int ret;
            // Uses the creditPassage of the first restaurant sub-service 2 line; -1 means no such
            // line, which ToStringDetail uses to leave the credit out.
            if (_soldeServices != null)
            {
                foreach(SoldeService ss in _soldeServices)
                {
                    if ((ss.service == Service.C_Restauration) && (ss.sous_service == 2))
                    {
                        ret = ss.creditPassage;
                        return ret;
                    }
                }
            }
            return -1;
        }
    }
    
    public SoldeService soldeService(Service service, int sous_service)
    {
        // Exact match on both service and sous_service; null when no line matches or no lines are
        // set.
        if (_soldeServices != null)
        {
            foreach(SoldeService ss in _soldeServices)
            {
                if ((ss.service == service) && (ss.sous_service == sous_service))
                {
                    return ss;
                }
            }
        }
        return null;
    }

    public SoldeService[] soldeServices
    {
        get {return _soldeServices;}
        set {_soldeServices = value;}
    }
    #endregion

    public void Serialize(System.IO.Stream stream)
    {
        // Writes the base record with the same BinaryWriter, then an int count of balance lines (0
        // when null), each line, codeRetour as int and NPreEncaissement. These methods hide the
        // base ones rather than override them, so a call through an IndivInfoBase or
        // SerializableQUAMERA reference writes and reads only the base record.
        BinaryWriter bw = new BinaryWriter(stream);
        Serialize(bw);

        int length = 0;
        if (_soldeServices != null)
        {
            length = _soldeServices.Length;
        }

        bw.Write(length);

        if (_soldeServices != null)
        {
            foreach(SoldeService ss in _soldeServices)
            {
                ss.Serialize(bw);
            }
        }

        bw.Write((int)codeRetour);
        bw.Write(NPreEncaissement);

        bw.Flush();
    }
    public void Deserialize(System.IO.Stream stream)
    {
        BinaryReader br = new BinaryReader(stream);
        Deserialize(br);

        int length = br.ReadInt32();
        // A negative count is rejected; a zero count gives an empty array, so after deserializing
        // soldeServices is never null.
        if (length < 0)
        {
            throw new InvalidDataException("Nombre de soldes invalide : " + length);
        }

        ArrayList soldes = new ArrayList();
        for(int i=0;i<length;i++)
        {
            SoldeService ss = new SoldeService();
            ss.Deserialize(br);
            soldes.Add(ss);
        }
        _soldeServices = (SoldeService[])soldes.ToArray(typeof(SoldeService));

        codeRetour = (codeAcces)br.ReadInt32();
        NPreEncaissement = br.ReadInt32();
    }

    public IndivInfoSolde()
    {
        // -1 marks no pre-collection number until one is set or deserialized.
        NPreEncaissement = -1; 
    }
    
    public string ToStringDetail()
    {
        // codeRetour is appended right after the badge with no separator; balance details are
        // added only when lines exist.
        string ret = base.ToString() + codeRetour.ToString();
        if (haveSoldeInfos)
        {
            if (isForfait)
            {
                ret +=" - Solde forfait : " + soldeForfait;
            }
            else
            {
                ret += " - Solde ticket : " + soldeTicket;
            }
            if (creditRepas >= 0)
            {
                ret += " - Crédit repas : " + creditRepas;
            }
        }
        return ret;
    }
}

/// <summary>
/// Event data carrying one IndivInfoSolde, which cannot be replaced once constructed.
/// </summary>
public class SoldesIndivInfosArgs : EventArgs
{
    private IndivInfoSolde _soldesIndiv;
    
    public IndivInfoSolde soldesIndiv
    {
        get {return _soldesIndiv;}
    }
    
    public SoldesIndivInfosArgs(IndivInfoSolde v_soldesIndiv)
    {
        _soldesIndiv = v_soldesIndiv;
    }
}

/// <summary>
/// In-memory directory of individuals. _individus holds every added record in insertion order,
/// while the SortedLists index the same objects by name, ID, active badge and read badge and
/// collect distinct division designations. Only add and clear keep these collections consistent
/// with each other.
/// </summary>
public class ListIndividuInfo : SerializableQUAMERA
{
    #region variables
    private int _versionSerialisation          = _versionClass;
    private ArrayList _individus                = new ArrayList();
    private SortedList _Names                   = new SortedList();
    private SortedList _individusID             = new SortedList();
    private SortedList _Badges                  = new SortedList();
    private SortedList _badgesLu                = new SortedList();
    private SortedList _divisions               = new SortedList();

    private const byte ACK = 6;
    /// <summary>
    /// When true, the division queries leave out individuals whose passageOK is set; it can only be
    /// changed through the write-only property.
    /// </summary>
    private bool _withoutPassageOK  = true;
    /// <summary>
    /// Update timestamp stored as ticks; it travels in the stream header right after the version.
    /// </summary>
    private long _lastListIndividuMAJ_Ticks;
    #endregion
    #region constructeur
    public ListIndividuInfo()
    {
    }
    #endregion

    #region versions
    public void setVersionSerialisation(int value)
    {
        _versionSerialisation = value;
    }

    public int getVersionSerialisation()
    {
        return _versionSerialisation;
    }
    #endregion
    #region properties

    public SortedList badgesLu
    {
        get {return _badgesLu;}
    }

    public bool withoutPassageOK
    {
        set{_withoutPassageOK = value;}
    }

    public ArrayList individus
    {
        get
        {
            return _individus;
        }
    }

    public int count
    {
        get
        {
            return _individus.Count;
        }
    }
    #endregion

    public ArrayList findIndividus(string pattern)
    {
        // An empty pattern returns the internal list itself, not a copy, so changes to the result
        // change the directory.
        if (pattern == "")
        {
            return _individus;
        }

        // Names are matched by case-insensitive prefix while walking keys in sorted order, and the
        // walk stops at the first key whose prefix sorts after the pattern. Example: pattern ab
        // over keys ABC, ABEL, BAR collects the first two and stops at BAR. When the pattern holds
        // an apostrophe the early stop is turned off and every key is checked.
        bool searchWithQuote        = (pattern.IndexOf('\'') >= 0);

        ArrayList ret               = new ArrayList();
        int longPattern             = pattern.Length;
        string lcPattern            = pattern.ToLower();

        IList keys = _Names.GetKeyList();
        for(int i=0; i <keys.Count; i++)
        {
            if (keys[i].ToString() == "N'DURAND CLAIRE")
            {
                
                System.Threading.Thread.Sleep(1);
            }
            // Keys shorter than the pattern cannot match and are skipped without ending the walk.
            if (keys[i].ToString().Length >= longPattern)
            {
                string compare  = keys[i].ToString().Substring(0, longPattern).ToLower();
                int comp        = compare.CompareTo(lcPattern);
                if (comp == 0)
                {
                    ret.Add(_Names.GetByIndex(i));
                }
                else if (( comp > 0) && (!searchWithQuote))
                {
                    break;
                }
            }
        }
        return ret;
    }

    public ArrayList findIndividusOfDivision(string pattern, IList individusOfDivision)
    {
        ArrayList ret = new ArrayList();

        // The prefix test uses IndexOf, so it is case-sensitive; an empty pattern matches everyone
        // who passes the passageOK filter.
        foreach (IndivInfoBase ind in individusOfDivision)
        {
            if ((!_withoutPassageOK) || (!ind.passageOK))
            {
                if (ind.NomPrenom.IndexOf(pattern) == 0)
                {
                    ret.Add(ind);
                }
            }
        }

        return ret;
    }

    public IndivInfoBase findIndividu(string badge)
    {
        // Key lookup in the active-badge index; null when the badge is not indexed.
        if (_Badges.ContainsKey(badge))
        {
            return (IndivInfoBase)_Badges.GetByIndex(_Badges.IndexOfKey(badge));
        }

        return null;
    }

    public IndivInfoBase findIndividuBybadgeLu(string badgeLu)
    {
        if (_badgesLu.ContainsKey(badgeLu))
        {
            return (IndivInfoBase)_badgesLu.GetByIndex(_badgesLu.IndexOfKey(badgeLu));
        }

        return null;
    }


    public IndivInfoBase getIndividu(int v_individuID)
    {
        // Individuals added with ID 0 are not indexed, so getIndividu(0) returns null.
        if (_individusID.ContainsKey(v_individuID))
        {
            return (IndivInfoBase)_individusID.GetByIndex(_individusID.IndexOfKey(v_individuID));
        }
        return null;
    }

    public void add(IndivInfoBase v_indiv)
    {
        try
        {
            // A record whose non-empty badge is already indexed is skipped without error, so the
            // first record for a badge wins; records with empty badges are never rejected here.
            if ((v_indiv.Badge != "") && (_Badges.ContainsKey(v_indiv.Badge)))
            {
                return;
            }
            _individus.Add(v_indiv);
            try
            {
                // A duplicate name makes SortedList.Add throw; the record is then indexed under
                // name plus space plus badge, and if it has no badge it stays out of the name
                // index and findIndividus cannot find it, though it is in individus.
                _Names.Add(v_indiv.NomPrenom, v_indiv);
            }
            catch
            {
                if (v_indiv.Badge != "")
                {
                    _Names.Add(v_indiv.NomPrenom + " " + v_indiv.Badge, v_indiv);
                }
            }
            // A second record with the same non-zero ID makes Add throw, which is rewrapped below
            // with the record's ToString text.
            if (v_indiv.ID != 0)
            {
                _individusID.Add(v_indiv.ID, v_indiv);
            }
            if (v_indiv.Badge != "")
            {
                _Badges.Add(v_indiv.Badge, v_indiv);
            }

            if (v_indiv.badgeLuList.Count > 0)
            {
                foreach(string bdgLu in v_indiv.badgeLuList)
                {
                    // For read badges the last added individual wins, replacing any earlier owner.
                    if (_badgesLu.ContainsKey(bdgLu))
                    {
                        _badgesLu[bdgLu] = v_indiv;
                    }
                    else
                    {
                        _badgesLu.Add(bdgLu, v_indiv);
                    }
                }
            }

            // Divisions are keyed by designation text, so the designation list stays distinct and
            // sorted.
            if (!_divisions.ContainsKey(v_indiv.divisionDes))
            {
                _divisions.Add(v_indiv.divisionDes, v_indiv.divisionDes);
            }

        }
        catch(Exception ex)
        {
            // The original exception is reduced to its message inside a new Exception.
            throw new Exception("Erreur ajout individu " + v_indiv.ToString() + " : " + ex.Message);
        }
    }

    public void clear()
    {
        // Empties the list and all indexes together; lastListIndividuMAJ_Ticks is left unchanged.
        _individus.Clear();
        _Names.Clear();
        _individusID.Clear();
        _Badges.Clear();
        _badgesLu.Clear();
        _divisions.Clear();
    }  

    public ArrayList getIndividusOfDivision(string v_division)
    {
        ArrayList ret = new ArrayList();

        // Exact designation match, with the same passageOK filter as findIndividusOfDivision; the
        // result keeps insertion order.
        foreach (IndivInfoBase ind in individus)
        {
            if (ind.divisionDes == v_division)
            {
                if ((!_withoutPassageOK) || (!ind.passageOK))
                {
                    ret.Add(ind);
                }
            }
        }
        return ret;
    }

    public IList getDivisionsDesignationList()
    {
        // Keys come back in the SortedList's sort order.
        return _divisions.GetKeyList();
    }

    #region SerializableQUAMERA
    public void Serialize(System.IO.Stream stream) 
    {
        // Plain serialization without the per-record ACK handshake.
        Serialize(stream, false, 0);
    }
    
    public void Serialize(System.IO.Stream stream, bool waitACK, int timeoutACK_ms) 
    {
        // Stream layout: int class version, long update ticks, int count, then each individual's
        // base record. With waitACK the method reads one byte from the same stream after each
        // record, so the stream must carry data both ways and the peer must be deserializing with
        // sendACK.
        BinaryWriter bw = new BinaryWriter(stream);
        BinaryReader br = null;
        if (waitACK)
        {
            br = new BinaryReader(stream);
        }

        bw.Write(_versionClass);

        bw.Write(_lastListIndividuMAJ_Ticks);

        bw.Write(_individus.Count);
        foreach(IndivInfoBase individu in _individus)
        {
            individu.Serialize(bw);

            // Attends les ACK
            if (waitACK)
            {
                this.doWaitACK(br, timeoutACK_ms, individu);
            } 
        }
        bw.Flush();
    }

    private void doWaitACK(BinaryReader readerACK, int timeoutACK_ms, IndivInfoBase ind)
    {
        // Any byte other than ACK (6) raises an error; that error and any read failure are logged
        // at debug level and rethrown.
        try
        {
            // Attend ACK 
            byte ack = readerACK.ReadByte();
            if (ack != ACK)
            {
                throw new Exception("Erreur communication (doWaitACK)");
            }
        }
        catch (Exception ex)
        {
            QUAMERAConsoleCE.addLineIfDebug2("TimeOut doWaitACK " + ex.Message);
            throw ex;
        }
    }

    public void Deserialize(System.IO.Stream stream)
    {
        Deserialize(stream, null);
    }

    public void Deserialize(System.IO.Stream stream, ProgressDelegate progress)
    {
        Deserialize(stream, progress, false);
    }

    /// <summary>
    /// Reads the layout written by Serialize and adds each record through add without clearing
    /// first, so records already present stay and duplicate badges are skipped. With sendACK an ACK
    /// byte is written right after each record is decoded, before add runs.
    /// </summary>
    public void Deserialize(System.IO.Stream stream, ProgressDelegate progress, bool sendACK)
    {
        BinaryReader br = new BinaryReader(stream);
        BinaryWriter bw = null;
        if (sendACK)
        {
            bw = new BinaryWriter(stream);
        }

        // The stored version is kept but does not change how the following fields are parsed.
        _versionSerialisation = br.ReadInt32();

        _lastListIndividuMAJ_Ticks = br.ReadInt64();

        int count = br.ReadInt32();
        QUAMERAConsoleCE.addLineIfDebug2(" - ListIndividu.Deserialize : Nombre = " + count);
        for(int i=0;i<count; i++)
        {
            IndivInfoBase individu = new IndivInfoBase();
            try
            {
                individu.Deserialize(br);
                if (sendACK)
                {    
                    bw.Write(ACK);      
                }
                add(individu);
            }
            catch (Exception ex)
            {
                string aff = "";
                try
                {
                    aff = ex.Message;
                }
                catch{}

                QUAMERAConsoleCE.addLine("Erreur ListIndividu.Deserialize " + aff);
                // Any decode or add failure ends the whole load with a new Exception carrying only
                // the message text; records added before it remain.
                throw new Exception("Erreur ListIndividu.Deserialize " + aff);
            }
            
            if (progress != null)
            {
                // progress gets the count and the zero-based index, so its last call receives
                // count minus 1; returning false aborts the load with an exception.
                if (!progress(count, i, String.Empty))
                {
                    throw new Exception("Arrêt du traitement");
                }
            }
        }
        QUAMERAConsoleCE.addLineIfDebug2(" - Fin ListIndividu.Deserialize ");
    }

    public void loadFromTextFile(string filename)
    {
        
        // Clears the directory first, then adds one record per line; lines that fail to parse or
        // to add are skipped silently, so a partly bad file still loads.
        clear();
        StreamReader sr = new StreamReader(filename);
        try
        {
            string line = null;

            while((line = sr.ReadLine()) != null)
            {
                try
                {
                    IndivInfoBase indiv = new IndivInfoBase(line);
                    add(indiv);
                }
                catch
                {}
            }

        }
        finally
        {

            sr.Close();
        }
    }
    
    public void saveToTextFile(string filename)
    {
        // Writes one toText line per individual in insertion order, replacing any existing file;
        // loadFromTextFile reads the same format, and unlike the binary form it keeps division and
        // regime.
        using (StreamWriter sw = new StreamWriter(filename))
        {
            foreach(IndivInfoBase ind in individus)
            {
                sw.WriteLine(ind.toText());
            }
            sw.Close();
        }
    }
    #endregion

    #region methodes
    public long lastListIndividuMAJ_Ticks
    {
        get
        {
            return this._lastListIndividuMAJ_Ticks;
        }
        set
        {
            this._lastListIndividuMAJ_Ticks = value;
        }
    }
    #endregion
    /// <summary>
    /// Version written first by Serialize; Deserialize stores what it reads in
    /// _versionSerialisation.
    /// </summary>
    private static int _versionClass = 1;
}
