// UnitStandIn.cs: a stand-in for one networked unit (a robot controller), not its firmware. It
// answers Dalvavo's W search from <ip>:9999 and prints every other frame it gets, by UDP or on a
// serial port, so that the program's jobs can run on a machine without units.
// mono UnitStandIn.exe <ip> <name> <firmware> [-k <password>] [-s <serialPort>]
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Dalvavo.Stubs {
    /// <summary>
    /// One process is one unit; with -k every datagram is decrypted by EncryptionHandler's contract.
    /// </summary>
    public static class UnitStandIn {

        #region members

        private static IPAddress ip;
        private static String name;
        private static String firmware;
        private static String password;
        private static DateTime started = DateTime.Now;

        #endregion

        #region methods

        public static void Main(String[] args) {
            ip = IPAddress.Parse(args[0]);
            name = args[1];
            firmware = args[2];
            String serialPort = null;
            for (int i = 3; i + 1 < args.Length; i += 2) {
                if (args[i] == "-k") {
                    password = args[i + 1];
                } else if (args[i] == "-s") {
                    serialPort = args[i + 1];
                }
            }

            UdpClient unicast = new UdpClient(new IPEndPoint(ip, 9999));
            UdpClient broadcast = new UdpClient();
            broadcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            broadcast.Client.Bind(new IPEndPoint(IPAddress.Broadcast, 9999));
            if (serialPort != null) {
                new Thread(() => serveSerial(serialPort)).Start();
            }
            new Thread(() => listen(broadcast, unicast)).Start();
            Console.WriteLine(name + " listening on " + ip + ":9999");
            listen(unicast, unicast);
        }

        /// <summary>
        /// answers every W received on the socket and prints every other datagram
        /// </summary>
        private static void listen(UdpClient socket, UdpClient answerFrom) {
            while (true) {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram = socket.Receive(ref sender);
                if (password != null) {
                    try {
                        datagram = decrypt(datagram);
                    } catch (Exception) {
                        Console.WriteLine(name + " could not decrypt " + datagram.Length + " bytes");
                        continue;
                    }
                }
                if (datagram.Length == 1 && datagram[0] == (byte)'W') {
                    byte[] answer = searchAnswer();
                    answerFrom.Send(answer, answer.Length, sender);
                } else {
                    print(datagram);
                }
            }
        }

        /// <summary>
        /// reads frames on the serial port, a frame ending after 100 ms of quiet, and answers each
        /// </summary>
        private static void serveSerial(String portName) {
            SerialPort port = new SerialPort(portName, 19200, Parity.None, 8, StopBits.One);
            port.Open();
            byte[] buffer = new byte[4096];
            while (true) {
                List<byte> frame = new List<byte>();
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                try {
                    while (true) {
                        int count = port.Read(buffer, 0, buffer.Length);
                        frame.AddRange(buffer.Take(count));
                        port.ReadTimeout = 100;
                    }
                } catch (TimeoutException) {
                }
                print(frame.ToArray());
                port.Write(new byte[] { frame[0], (byte)'O', (byte)'K', (byte)'\r', (byte)'\n' }, 0, 5);
            }
        }

        /// <summary>
        /// the IV is the first 16 bytes, the key the SHA-256 of the password
        /// </summary>
        private static byte[] decrypt(byte[] data) {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create()) {
                aes.Key = sha.ComputeHash(Encoding.ASCII.GetBytes(password));
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor()) {
                    return decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                }
            }
        }

        /// <summary>
        /// the W header with the length of the tagged fields that follow it
        /// </summary>
        private static byte[] searchAnswer() {
            byte[] ipBytes = ip.GetAddressBytes();
            int upTime = (int)(DateTime.Now - started).TotalSeconds;
            List<byte> fields = new List<byte>();
            addField(fields, '#', Encoding.ASCII.GetBytes(name));
            addField(fields, 'I', ipBytes.Reverse());
            addField(fields, 'M', new byte[] { 0x02, 0x00 }.Concat(ipBytes));
            addField(fields, 'F', Encoding.ASCII.GetBytes(firmware).Concat(new byte[] { 0x00 }));
            addField(fields, 'T', new byte[] { 0x00, 0x34 });
            addField(fields, 'U', new byte[] { (byte)upTime, (byte)(upTime >> 8), (byte)(upTime >> 16), (byte)(upTime >> 24) });
            addField(fields, 'D', new byte[] { 0x01, (byte)(password != null ? 0x04 : 0x00) });
            addField(fields, 'G', new byte[] { 0x01, ipBytes[2], ipBytes[1], ipBytes[0] });
            addField(fields, 'N', new byte[] { 0x00, 0xFF, 0xFF, 0xFF });
            addField(fields, 'f', new byte[] { (byte)'0' });
            return Encoding.ASCII.GetBytes("W" + fields.Count.ToString("X4")).Concat(fields).ToArray();
        }

        private static void addField(List<byte> fields, char tag, IEnumerable<byte> data) {
            byte[] bytes = data.ToArray();
            fields.Add((byte)tag);
            fields.Add((byte)bytes.Length);
            fields.AddRange(bytes);
        }

        /// <summary>
        /// prints a frame as text, a non-printable byte as \xNN
        /// </summary>
        private static void print(byte[] frame) {
            StringBuilder text = new StringBuilder();
            foreach (byte b in frame) {
                text.Append(b >= 0x20 && b < 0x7F ? ((char)b).ToString() : "\\x" + b.ToString("X2"));
            }
            Console.WriteLine(name + " got " + frame.Length + " bytes: " + text);
        }

        #endregion
    }
}
