using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Linq;

namespace Dalvavo {
    /// <summary>
    /// Every socket uses port 9999 on the unit's side and a free local port bound to the chosen
    /// interface.
    /// </summary>
    public static class UDPHandler {

        #region methods
        /// <summary>
        /// the broadcast mechanism, same as searching for specific unit
        /// </summary>
        /// <param name="listenEndPointIP">the endpoint to listen to</param>
        /// <returns>the list of answers</returns>
        public static List<byte[]> broadcast(String listenEndPointIP) {
            List<byte[]> recBytes = new List<byte[]>();
            // The client created here is closed below before it is replaced.
            UdpClient udpClient = new UdpClient();
            try {
                // Binding to the given local address picks which network interface the broadcast
                // leaves from; port 0 lets the system choose the port.
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(listenEndPointIP), 0);
                udpClient.Close();
                udpClient = new UdpClient(localEndPoint);

                Byte[] sendBytes = Encoding.ASCII.GetBytes("W");
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Broadcast, 9999);

                // if we have to encrypt ...
                if (SettingsHandler.useEncryption) {
                    byte[] encrypted = EncryptionHandler.EncryptStringToBytes_Aes(sendBytes);
                    udpClient.Send(encrypted, encrypted.Length, endPoint);
                } else {
                    udpClient.Send(sendBytes, sendBytes.Length, endPoint);
                }

                endPoint = new IPEndPoint(IPAddress.Any, 0);

                // A receive timeout raises SocketException, which ends the loop below; that is the
                // normal way this loop stops.
                udpClient.Client.ReceiveTimeout = 1500;
                String loopString = String.Empty;
                do {
                    try {
                        recBytes.Add(udpClient.Receive(ref endPoint));
                    } catch (SocketException) {
                        // happens inside the manual search, as we have a receive timeout, skip this silently
                        break;
                    }
                    // just to catch the end
                    loopString = System.Text.Encoding.ASCII.GetString(recBytes.Last());
                } while (loopString != String.Empty);
            } catch (SocketException) {
                // if there is no route to the server then all answers are empty
                udpClient.Close();
            } finally {
                udpClient.Close();
            }
            return recBytes;

        }

        /// <summary>
        /// the easy unicast mechanism
        /// </summary>
        /// <param name="listenEndPointIP">the endpoint to listen to</param>
        /// <param name="searchForIp">the IP to search for</param>
        /// <returns>the answers</returns>
        public static List<byte[]> unicast(String listenEndPointIP, String searchForIp) {
            List<byte[]> recBytes = new List<byte[]>();
            UdpClient udpClient = new UdpClient();
            try {
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(listenEndPointIP), 0);
                udpClient.Close();
                udpClient = new UdpClient(localEndPoint);

                Byte[] sendBytes = Encoding.ASCII.GetBytes("W");
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(searchForIp), 9999);

                // if we have to encrypt ...
                if (SettingsHandler.useEncryption) {
                    byte[] encrypted = EncryptionHandler.EncryptStringToBytes_Aes(sendBytes);
                    udpClient.Send(encrypted, encrypted.Length, endPoint);
                } else {
                    udpClient.Send(sendBytes, sendBytes.Length, endPoint);
                }

                // wait for the receive timeout, some bytes will come later by default
                endPoint = new IPEndPoint(IPAddress.Any, 0);
                udpClient.Client.ReceiveTimeout = 1000;
                String loopString = String.Empty;
                do {
                    try {
                        recBytes.Add(udpClient.Receive(ref endPoint));
                    } catch (SocketException) {
                        // happens inside the manual search, as we have a receive timeout, skip this silently
                        break;
                    }
                    // just to catch the end
                    loopString = System.Text.Encoding.ASCII.GetString(recBytes.Last());
                } while (loopString != String.Empty);
            } catch (SocketException) {
                // if there is no route to the server then all answers are empty
                udpClient.Close();
            } finally {
                udpClient.Close();
            }
            return recBytes;

        }

        /// <summary>
        /// a unicast send for the F message
        /// </summary>
        /// <param name="msg">input: the message to send</param>
        /// <param name="listenEndPointIP">input: endpoint to listen to</param>
        /// <param name="sendToIp">input: IP to reach</param>
        public static void sendParameters(List<byte> msg, String listenEndPointIP, String sendToIp) {
            UdpClient udpClient = new UdpClient();
            try {
                IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Parse(listenEndPointIP), 0);
                udpClient.Close();
                udpClient = new UdpClient(localEndPoint);

                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(sendToIp), 9999);
                // if we have to encrypt ...
                if (SettingsHandler.useEncryption) {
                    byte[] enMsg = EncryptionHandler.EncryptStringToBytes_Aes(msg.ToArray());
                    udpClient.Send(enMsg, enMsg.Length, endPoint);
                } else {
                    // The list is copied to an array twice; msg.Count equals that array's length.
                    udpClient.Send(msg.ToArray(), msg.Count, endPoint);
                }

            } catch (SocketException) {
                udpClient.Close();
            } finally {
                udpClient.Close();
            }
        }

        #endregion
    }
}
