/*
 * Moves length-prefixed data over a Socket or NetworkStream. Every exchange sends a 4-byte
 * little-endian length, waits for the receiver to echo those four bytes back, then sends the
 * payload; the echo keeps the sender from writing the payload before the receiver has read the
 * length. ReceiveBuffer and SendBuffer move the payload in one call, the Big variants use
 * 4096-byte chunks with a polling timeout on the receive side, and receiveFile and sendFile stream
 * to and from disk. On failure, receiveBigBuffer and receiveFile close their stream, and the
 * socket or NetworkStream they read from, before rethrowing.
 */
using System;
using System.Net.Sockets;
using System.IO;
using QUAMERA;

namespace MIVENIX
{
    /// <summary>
    /// Thrown on a closed connection and on receive timeouts.
    /// </summary>
    public class MIVENIXSocketException : Exception
    {
        public MIVENIXSocketException(string msg)
            : base(msg)
        {
        }
        public MIVENIXSocketException()
        {
        }
    }

    public class MIVENIXSocket
    {
        public static byte[] ReceiveBuffer(Socket s)
        {
            int bufLength;
            byte[] buf = new byte[4];
            s.Blocking = true;
            s.Receive(buf);

            // Little-endian decode: bytes 2C 01 00 00 give 44 + 1*256 = 300.
            bufLength = buf[3] * 16777216 + buf[2] * 65536 + buf[1] * 256 + buf[0];
            // The echoed length is the acknowledgement the sender waits on before sending the
            // payload.
            s.Send(buf);

            byte[] buf2 = new byte[bufLength];
            int received = 0;
            while (received < bufLength)
            {
                int n = s.Receive(buf2, received, bufLength - received, SocketFlags.None);
                // Receive returning 0 means the peer closed the connection before the announced
                // length arrived.
                if (n == 0)
                    throw new MIVENIXSocketException("Connexion fermée");
                received += n;
            }
            return buf2;
        }

        // if size==-1 the process send the whole buffer.
        public static void SendBuffer(Socket s, byte[] buf, int size)
        {
            byte[] buf2;
            byte[] lengthBytes = new byte[4];
            s.Blocking = true;

            // Any size other than -1 copies the first size bytes, so size must not exceed
            // buf.Length.
            if (size != -1)
            {
                buf2 = new byte[size];
                Array.Copy(buf, 0, buf2, 0, size);
            }
            else
                buf2 = buf;

            // Encodes the length low byte first, mirroring the decode in the receive methods: 300
            // becomes 2C 01 00 00.
            lengthBytes[0] = (byte)(buf2.Length & 0x000000ff);
            lengthBytes[1] = (byte)((buf2.Length & 0x0000ff00) / 0x100);
            lengthBytes[2] = (byte)((buf2.Length & 0x00ff0000) / 0x10000);
            lengthBytes[3] = (byte)((buf2.Length & 0xff000000) / 0x1000000);

            s.Send(lengthBytes);
            s.Receive(lengthBytes); //Receive for blocking
            // Sent only after the four-byte echo arrives; the echoed values overwrite lengthBytes
            // and are not compared with what was sent.
            s.Send(buf2);
        }

        public static void SendBuffer(Socket s, byte[] buf)
        {
            SendBuffer(s, buf, -1);
        }
        public static System.IO.MemoryStream receiveBigBuffer(Socket s, int timeout_ms)
        {
            System.IO.MemoryStream returnStream = new System.IO.MemoryStream();
            try
            {
                int bufLength;
                byte[] buf = new byte[4];
                s.Blocking = true;
                s.Receive(buf);

                bufLength = buf[3] * 16777216 + buf[2] * 65536 + buf[1] * 256 + buf[0];
                s.Send(buf);
                int nread = 0;
                int n = 0;
                DateTime startingDate = DateTime.Now;
                // The timeout counts from the length echo across the whole transfer, not per
                // chunk. With timeout_ms 5000, the method throws at the first check after 5 s that
                // finds no data waiting.
                while (nread < bufLength)
                {
                    byte[] buf2 = new byte[4096];
                    if (s.Available > 0)
                    {
                        // Each read is capped at the bytes still owed, so nothing after the
                        // payload is taken off the socket.
                        n = s.Receive(buf2, 0, Math.Min(buf2.Length, bufLength - nread), SocketFlags.None);
                        nread += n;
                        returnStream.Write(buf2, 0, n);
                    }
                    else
                    {
                        if (startingDate.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0)
                        {
                            throw new MIVENIXSocketException("Délai d'attente dépassé");
                        }
                    }
                }
                // The returned MemoryStream is positioned at its end after the writes, so callers
                // must seek to 0 before reading.
                return returnStream;
            }
            catch
            {
                // On any failure the socket is closed before the exception is rethrown, so it
                // cannot be reused after an error here.
                if (returnStream != null)
                    returnStream.Close();
                if (s != null)
                    s.Close();
                throw;
            }

        }

        public static void sendBigBuffer(Socket s, byte[] buf)
        {
            byte[] buf2 = buf;
            byte[] lengthBytes = new byte[4];
            s.Blocking = true;

            lengthBytes[0] = (byte)(buf2.Length & 0x000000ff);
            lengthBytes[1] = (byte)((buf2.Length & 0x0000ff00) / 0x100);
            lengthBytes[2] = (byte)((buf2.Length & 0x00ff0000) / 0x10000);
            lengthBytes[3] = (byte)((buf2.Length & 0xff000000) / 0x1000000);

            s.Send(lengthBytes);
            s.Receive(lengthBytes); //Receive for blocking
            int startIndex = 0;
            bool lastPacket = false;
            do
            {
                int length;
                // Sends 4096-byte chunks until fewer than 4096 remain: 10000 bytes go as 4096,
                // 4096, 1808. When the length is an exact multiple, such as 8192, the loop ends
                // with a zero-length send.
                if (buf.Length - startIndex < 4096)
                {
                    length = buf.Length - startIndex;
                    lastPacket = true;
                }
                else
                    length = 4096;
                byte[] buf3 = new byte[length];
                System.Array.Copy(buf, startIndex, buf3, 0, length);
                startIndex += length;
                s.Send(buf3);
            } while (!lastPacket);
        }
        public static System.IO.MemoryStream receiveBigBuffer(NetworkStream NTStream, int timeout_ms)
        {
            MemoryStream returnStream = new MemoryStream();
            try
            {
                int bufLength;
                byte[] lengthBytes = new byte[4];
                NTStream.Read(lengthBytes, 0, lengthBytes.Length);

                bufLength = lengthBytes[3] * 16777216 + lengthBytes[2] * 65536 + lengthBytes[1] * 256 + lengthBytes[0];
                NTStream.Write(lengthBytes, 0, lengthBytes.Length);
                int nread = 0;
                int n = 0;
                DateTime startingDate = DateTime.Now;
                while (nread < bufLength)
                {
                    // Same polling timeout as the Socket overload, measured from after the length
                    // echo.
                    if (NTStream.DataAvailable)
                    {
                        byte[] buf2 = new byte[4096];
                        n = NTStream.Read(buf2, 0, buf2.Length);
                        returnStream.Write(buf2, 0, n);
                        nread += n;
                    }
                    else
                    {
                        if (startingDate.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0)
                            throw new MIVENIXSocketException("Délai d'attente dépassé");
                    }
                }
            }
            catch
            {
                // On failure both the partial MemoryStream and NTStream are closed before
                // rethrowing.
                returnStream.Close();
                if (NTStream != null)
                    NTStream.Close();
                throw;
            }

            return returnStream;
        }

        public static void sendBigBuffer(NetworkStream NTStream, byte[] buf)
        {
            byte[] buf2 = buf;
            byte[] lengthBytes = new byte[4];

            lengthBytes[0] = (byte)(buf2.Length & 0x000000ff);
            lengthBytes[1] = (byte)((buf2.Length & 0x0000ff00) / 0x100);
            lengthBytes[2] = (byte)((buf2.Length & 0x00ff0000) / 0x10000);
            lengthBytes[3] = (byte)((buf2.Length & 0xff000000) / 0x1000000);

            NTStream.Write(lengthBytes, 0, lengthBytes.Length);
            NTStream.Read(lengthBytes, 0, lengthBytes.Length); //Receive for blocking
            int startIndex = 0;
            bool lastPacket = false;
            do
            {
                int length;
                if (buf.Length - startIndex < 4096)
                {
                    length = buf.Length - startIndex;
                    lastPacket = true;
                }
                else
                    length = 4096;
                byte[] buf3 = new byte[length];
                System.Array.Copy(buf, startIndex, buf3, 0, length);
                startIndex += length;
                NTStream.Write(buf3, 0, buf3.Length);
            } while (!lastPacket);
        }

        public static void receiveFile(Socket s, string filename, int timeout_ms)
        {
            // A NetworkStream built from a socket alone does not own it, so closing it here leaves
            // s open.
            NetworkStream NTStream = new NetworkStream(s);
            try
            {
                receiveFile(NTStream, filename, timeout_ms);
            }
            finally
            {
                NTStream.Close();
            }
        }
        public static void receiveFile(NetworkStream NTStream, string filename, int timeout_ms)
        {
            // Any existing file is replaced; on failure the partly written file stays on disk
            // after its stream is closed.
            if (File.Exists(filename))
                File.Delete(filename);
            FileStream returnStream = new FileStream(filename, FileMode.Create);
            try
            {
                int bufLength;
                byte[] lengthBytes = new byte[4];
                NTStream.Read(lengthBytes, 0, lengthBytes.Length);

                bufLength = lengthBytes[3] * 16777216 + lengthBytes[2] * 65536 + lengthBytes[1] * 256 + lengthBytes[0];
                NTStream.Write(lengthBytes, 0, lengthBytes.Length);
                int nread = 0;
                int n = 0;
                DateTime startingDate = DateTime.Now;
                while (nread < bufLength)
                {
                    if (NTStream.DataAvailable)
                    {
                        byte[] buf2 = new byte[4096];
                        n = NTStream.Read(buf2, 0, buf2.Length);
                        returnStream.Write(buf2, 0, n);
                        // Flushing each chunk keeps the file on disk up to date with the bytes
                        // received so far.
                        returnStream.Flush();
                        nread += n;
                    }
                    else
                    {
                        if (startingDate.AddMilliseconds(timeout_ms).CompareTo(DateTime.Now) < 0)
                            throw new MIVENIXSocketException("Délai d'attente dépassé");
                    }
                }
                returnStream.Close();
            }
            catch
            {
                returnStream.Close();
                if (NTStream != null)
                    NTStream.Close();
                throw;
            }

        }

        public static void sendFile(Socket s, string filename)
        {
            NetworkStream NTStream = new NetworkStream(s);
            try
            {
                sendFile(NTStream, filename);
            }
            finally
            {
                NTStream.Close();
            }
        }
        public static void sendFile(NetworkStream NTStream, string filename)
        {
            FileStream paramStream = new FileStream(filename, FileMode.Open);
            try
            {
                byte[] lengthBytes = new byte[4];

                // The file length is a long, and only its low 32 bits go into the prefix.
                lengthBytes[0] = (byte)(paramStream.Length & 0x000000ff);
                lengthBytes[1] = (byte)((paramStream.Length & 0x0000ff00) / 0x100);
                lengthBytes[2] = (byte)((paramStream.Length & 0x00ff0000) / 0x10000);
                lengthBytes[3] = (byte)((paramStream.Length & 0xff000000) / 0x1000000);

                NTStream.Write(lengthBytes, 0, lengthBytes.Length);
                NTStream.Read(lengthBytes, 0, lengthBytes.Length); //Receive for blocking
                int n = 0;
                // Reads until FileStream.Read returns 0 and sends each block as it is read; no
                // timeout applies on this side.
                do
                {
                    byte[] buf2 = new byte[4096];
                    n = paramStream.Read(buf2, 0, 4096);
                    if (n > 0)
                        NTStream.Write(buf2, 0, n);
                } while (n > 0);
            }
            finally
            {
                paramStream.Close();
            }
        }
    }

    class SocketsParam
    {
        /// <summary>
        /// A public static field, so any code can change the port at run time.
        /// </summary>
        public static int serverPort = 4555;
    }
}
