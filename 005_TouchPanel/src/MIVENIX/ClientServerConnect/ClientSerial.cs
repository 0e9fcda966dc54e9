/*
 * Serial-port transport for the stream protocol. The constructor opens the port and reuses its
 * BaseStream for the shared serialization, while framed buffers, big buffers and file transfers go
 * through the MIVENIXSerialPort helper. Before each command, the port is reopened if closed and
 * both buffers are discarded. Replies are awaited by polling BytesToRead every 50 ms until a
 * deadline, and ending a command only discards pending input.
 */
using System;
using QUAMERA;
using System.IO;
using System.Threading;

namespace MIVENIX
{
    public class ClientSerial : ClientAccesStream
    {
        MIVENIXSerialPort _comPort;

        /// <summary>
        /// Builds the port name from the number; for example, 3 becomes COM3.
        /// </summary>
        public ClientSerial(int comNumber):this(new MIVENIXSerialPort( "COM" +comNumber.ToString()))
        {

        }

        public ClientSerial(MIVENIXSerialPort v_comPort)
        {
            // Photos over serial get two minutes instead of the 10 s base default.
            _receiveTimeOutOnePhoto_ms = 120000;
            _comPort = v_comPort;
            connect();

            this.stream = _comPort.BaseStream;

            // These stream timeouts govern reads and writes made directly on the shared stream,
            // such as object serialization.
            this.stream.ReadTimeout = 5000;
            this.stream.WriteTimeout = 3000;
           
        }
        protected override void sendNewCommand(CheckAccesCommand.Command cmd)
        {
            if (!_comPort.IsOpen)
            {
                _comPort.Open();
            }
            QUAMERAConsoleCE.addLineIfDebug2("sendNewCommand " +  cmd.ToString());

            // Discarding leftovers from an earlier exchange keeps a stale byte from being read as
            // this command's reply.
            _comPort.DiscardInBuffer();
            _comPort.DiscardOutBuffer();
            base.sendNewCommand(cmd);
            QUAMERAConsoleCE.addLineIfDebug2("sendNewCommand done " + cmd.ToString());
        }

        protected override CheckAccesCommand.Command getReponse(int timeOut_ms)
        {
            // The debug switch sets the timeout to 0, which skips the polling loop and goes
            // straight to a blocking Read.
            if (QUAMERADebug.noTimeOut)
            {
                timeOut_ms = 0;
            }
            DateTime endWait;
            if (timeOut_ms > 0)
            {
                endWait = DateTime.Now.AddMilliseconds(timeOut_ms);
                // Polls every 50 ms; with 1500 ms the deadline passes after about 30 sleeps, and a
                // QUAMERACommunicationException is thrown.
                while (_comPort.BytesToRead == 0)
                {
                    if (endWait > DateTime.Now)
                    {
                        Thread.Sleep(50);
                    }
                    else
                    {
                        throw new QUAMERACommunicationException("Le serveur ne répond pas");
                    }
                }
            }
            byte[] reponse = new byte[1];
            _comPort.Read(reponse, 0, 1);
            return (CheckAccesCommand.Command)reponse[0];
        }

        protected override CheckAccesCommand.Command getReponse()
        {
            return getReponse(_receiveTimeOut_ms);
        }

        protected override byte getByte(int timeOut_ms)
        {
             // Same wait logic as getReponse, but returns the raw byte instead of a command code.
             if (QUAMERADebug.noTimeOut)
            {
                timeOut_ms = 0;
            }
            DateTime endWait;
            if (timeOut_ms > 0)
            {
                endWait = DateTime.Now.AddMilliseconds(timeOut_ms);
                while (_comPort.BytesToRead == 0)
                {
                    if (endWait > DateTime.Now)
                    {
                        Thread.Sleep(50);
                    }
                    else
                    {
                        throw new QUAMERACommunicationException("Le serveur ne répond pas");
                    }
                }
            }
            byte[] reponse = new byte[1];
            _comPort.Read(reponse, 0, 1);
            return reponse[0];
        }

        /// <summary>
        /// Only clears unread input; outgoing data is left untouched.
        /// </summary>
        protected override void endCommand()
        {
            flushStream();
        }

        protected override void flushStream()
        {
            _comPort.DiscardInBuffer();
        }
       
        public override void connect()
        {
            _comPort.Open();
        }

        public override void disconnect()
        {
            _comPort.Close();
        }

        protected override MemoryStream receiveBigBuffer()
        {
            return _comPort.receiveBigBuffer(_receiveTimeOutOnePhoto_ms);
        }

        protected override  void sendBuffer(byte[] buffer)
        {
            _comPort.sendBuffer(buffer);
        }

        protected override byte[] waitReceiveBuffer()
        {
            return _comPort.waitReceiveBuffer();
        }

        protected override byte[] waitReceiveBuffer(int timeOut_ms)
        {
            throw new Exception("Non implémenté");
        }

        protected override  void receiveFile(string filename)
        {
            _comPort.receiveFile(filename,_receiveTimeOutMAJ_ms);
        }

        protected override void sendFile(string pathfilename)
        {
            _comPort.sendFile(pathfilename);
        }

        protected override ListIndividuInfo listIndividuDeserialize(ProgressDelegate progress)
        {
            ListIndividuInfo rep;
            rep = new ListIndividuInfo();
            // Passes true as the extra argument, unlike the base version of this hook.
            rep.Deserialize(stream, progress,true);
            return rep;
        }

    }
}
