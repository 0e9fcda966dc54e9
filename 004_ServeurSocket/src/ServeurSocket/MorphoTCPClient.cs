/*
 * Sends one control result to a reader endpoint over TCP and logs the reply. sendControl resolves
 * the address from MorphoTCPParams and connects. It then sends the success or failure frame built
 * by MorphoMessageClient, reads a single reply and closes the socket. Every exception is caught
 * and logged, so callers get no error signal.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Net;
using System.Net.Sockets;

using MorphoQUAMERA;
using QUAMERA;

namespace MorphoQUAMERA
{
    class MorphoTCPClient
    {
        public static void sendControl(int userID, bool ok, MorphoMessageClient.ErrorCode errorCode)
        {
            // Receive is called once, so only the bytes returned by that one call, at most 1024,
            // are logged.
            byte[] bytes = new byte[1024];
            try
            {
                IPAddress ipAddress;
                // A null or empty serverIP falls back to the first IPv4 address of the local host.
                // If the host has none, ipAddress is null, the IPEndPoint constructor throws, and
                // the outer catch logs the exception.
                if (MorphoTCPParams.serverIP != null && MorphoTCPParams.serverIP != String.Empty)
                {
                    ipAddress = IPAddress.Parse(MorphoTCPParams.serverIP);
                }
                else
                {
                    List<IPAddress> AddressList = new List<IPAddress>(Dns.GetHostEntry(Dns.GetHostName()).AddressList);
                    ipAddress = AddressList.Find(delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; });
                }

                IPEndPoint remoteEP = new IPEndPoint(ipAddress, MorphoTCPParams.port);
                Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    sender.Connect(remoteEP);

                    QUAMERAConsole.WriteLine("CLIENT : Socket connected port " + MorphoTCPParams.port + " to " +
                        sender.RemoteEndPoint.ToString());

                    byte[] testMorpho;
                    // errorCode is used only in the failure frame; the success frame carries just
                    // the ID.
                    if (ok)
                        testMorpho = MorphoMessageClient.getMsgControlOK(userID);
                    else
                        testMorpho = MorphoMessageClient.getMsgControlKO(errorCode, userID);

                    int bytesSent = sender.Send(testMorpho);
                    int bytesRec = sender.Receive(bytes);
                    String s2 = System.Text.Encoding.ASCII.GetString(bytes, 0, bytesRec);
                    QUAMERAConsole.WriteLine("CLIENT :  recu = " + QUAMERA.QUAMERAString.delNoPrintChar(s2));

                    // Release the socket.
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();

                }
                catch (ArgumentNullException ane)
                {
                    QUAMERAConsole.WriteLine("CLIENT :  ArgumentNullException : " + ane.ToString());
                }
                catch (SocketException se)
                {
                    QUAMERAConsole.WriteLine("SocketException : " + se.ToString());
                }
                catch (Exception e)
                {
                    QUAMERAConsole.WriteLine("Unexpected exception: " + e.ToString());
                }

            }
            catch (Exception e)
            {
                QUAMERAConsole.WriteLine(e.ToString());
            }
            QUAMERAConsole.WriteLine("CLIENT : terminé");
        }

    }
}
