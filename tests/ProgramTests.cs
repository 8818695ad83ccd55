// ProgramTests.cs: one test a job, through Program as a user calls it, with test sockets at
// 127.0.0.x inside the private network namespace that test.sh opens, and a socat pty pair.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Dalvavo.Tests {
    /// <summary>
    /// Each test calls Program.Main the way a user would and plays the unit itself: a UDP socket on
    /// port 9999 at a 127.0.0.x address, or the far end of a pty pair. It then checks both the
    /// bytes the unit got and the console text.
    /// </summary>
    public class ProgramTests {

        #region helpers

        /// <summary>
        /// Builds one tagged field as the tag, a length byte and the data. For example, field('T',
        /// 0x00, 0x34) gives 'T', 2, 0x00, 0x34.
        /// </summary>
        internal static byte[] field(char tag, params byte[] data) {
            return new byte[] { (byte)tag, (byte)data.Length }.Concat(data).ToArray();
        }

        /// <summary>
        /// Writes the search answer header, "W" followed by the body length as four uppercase hex
        /// digits. One 4-byte field therefore gives "W0004".
        /// </summary>
        internal static byte[] answer(params byte[][] fields) {
            byte[] body = fields.SelectMany(f => f).ToArray();
            return Encoding.ASCII.GetBytes("W" + body.Length.ToString("X4")).Concat(body).ToArray();
        }

        /// <summary>
        /// Takes the IP most significant byte first and lays it out the way each field carries it.
        /// 'I' holds it reversed, 'M' holds it after 02 00, and 'G' holds 1 and then the first
        /// three bytes reversed. 'U' is 0x0E10, which is 3600 seconds.
        /// </summary>
        internal static byte[] unitAnswer(String name, params byte[] ip) {
            return answer(field('#', Encoding.ASCII.GetBytes(name)), field('I', ip.Reverse().ToArray()),
                          field('M', 2, 0, ip[0], ip[1], ip[2], ip[3]), field('F', Encoding.ASCII.GetBytes("FW-1\0")),
                          field('T', 0x00, 0x34), field('U', 0x10, 0x0E, 0, 0), field('D', 1, 0),
                          field('G', 1, ip[2], ip[1], ip[0]), field('N', 0, 255, 255, 255), field('f', (byte)'0'));
        }

        /// <summary>
        /// a unit at listenOn that gets one datagram and sends the answers from 127.0.0.x
        /// </summary>
        private static Task<byte[]> unit(String listenOn, String answerFrom, params byte[][] answers) {
            // The socket is bound before the task starts, so it already exists when Program.Main
            // sends right after unit() returns.
            UdpClient listener = new UdpClient();
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Client.Bind(new IPEndPoint(IPAddress.Parse(listenOn), 9999));
            // With nothing received, Receive throws after 5 s, so awaiting the task fails instead
            // of hanging.
            listener.Client.ReceiveTimeout = 5000;
            return Task.Run(() => {
                using (listener)
                using (UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Parse(answerFrom), 0))) {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] received = listener.Receive(ref from);
                    foreach (byte[] a in answers) {
                        sender.Send(a, a.Length, from);
                    }
                    // Only the first datagram is kept and returned.
                    return received;
                }
            });
        }

        /// <summary>
        /// Both streams go into one writer, so usage text and results are read together. The
        /// finally block restores the console even when the exit code assertion fails.
        /// </summary>
        private static String run(int exitCode, params String[] args) {
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out, stderr = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            try {
                Assert.Equal(exitCode, Program.Main(args));
            } finally {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            return output.ToString();
        }

        /// <summary>
        /// ISO-8859-1 maps each byte to the char with the same code. Frames with zero bytes or
        /// bytes from 0x80 upward therefore compare one-to-one as strings.
        /// </summary>
        private static String text(byte[] bytes) {
            return Encoding.GetEncoding("ISO-8859-1").GetString(bytes);
        }

        #endregion

        #region tests

        [Fact]
        public void searchBroadcastsAWAndListsTheUnitThatAnswers() {
            Task<byte[]> listener = unit("255.255.255.255", "127.0.0.31", unitAnswer("RobotS", 127, 0, 0, 31));
            String output = run(0, "search", "127.0.0.1");
            Assert.Equal("W", text(listener.Result));
            Assert.Equal("127.0.0.31\t02-00-7F-00-00-1F\tRobotS\tFW-1\tRCM 6700\t0d 1h 0m 0s \t(D)\t127.0.0.1\t255.255.255.0\t\n", output);
        }

        [Fact]
        public void findListsOnlyTheWellFormedAnswer() {
            // The 'I' field claims 9 bytes but only 2 follow, while the header still counts the
            // body correctly. The parser must drop only this frame.
            byte[] malformed = answer(field('#', Encoding.ASCII.GetBytes("Broken")), new byte[] { (byte)'I', 9, 1, 2 });
            Task<byte[]> listener = unit("127.0.0.32", "127.0.0.32", malformed, unitAnswer("RobotF", 127, 0, 0, 32));
            String output = run(0, "find", "127.0.0.1", "127.0.0.32");
            Assert.Equal("W", text(listener.Result));
            Assert.StartsWith("127.0.0.32\t02-00-7F-00-00-20\tRobotF\t", output);
            Assert.Single(output.Trim().Split('\n'));
        }

        [Fact]
        public void findSortsUnitsOfBothSignsByIpIntConsistently() {
            unit("127.0.0.33", "127.0.0.33", unitAnswer("A", 10, 0, 0, 1), unitAnswer("C", 200, 0, 0, 1), unitAnswer("B", 127, 0, 0, 1));
            String[] lines = run(0, "find", "127.0.0.1", "127.0.0.33").Trim().Split('\n');
            Assert.Equal(new[] { "200.0.0.1", "10.0.0.1", "127.0.0.1" }, lines.Select(l => l.Split('\t')[0]));
        }

        [Fact]
        public void findWithoutAnswerSaysSo() {
            // Nothing listens at .34, so the output is only the empty-list line.
            Assert.Equal("no unit answered\n", run(0, "find", "127.0.0.1", "127.0.0.34"));
        }

        [Fact]
        public void configSendsTheTFrame() {
            Task<byte[]> listener = unit("127.0.0.35", "127.0.0.35");
            // The expected frame carries the firmware as "FW-1", so the text after the space is
            // not sent. 49 is the length of that frame.
            String output = run(0, "config", "127.0.0.1", "127.0.0.35", "24", "pw", "FW-1 (description)", "true", "false", "tftp.local", "60", "DEU");
            Assert.Equal("T07A02P04I02S0AC03M02F02pwFW-160tftp.localDEU1840", text(listener.Result));
            Assert.Equal("sent 49 bytes to 127.0.0.35\n", output);
        }

        [Fact]
        public void flashSendsTheHexFileAsEFrame() {
            String hexFile = Path.GetTempFileName();
            File.WriteAllText(hexFile, ":001AABCDEFGHIJKLMNOPQRSTUVWXYZ:01044142\n");
            Task<byte[]> listener = unit("127.0.0.36", "127.0.0.36");
            run(0, "flash", "127.0.0.1", "127.0.0.36", hexFile);
            Assert.Equal("E03:01AABCDEFGHIJKLMNOPQRSTUVWXYZ:002AB'F04\0\0\0 ", text(listener.Result));
            File.Delete(hexFile);
        }

        [Fact]
        public void trapSendsTheTrapCodeLeastSignificantByteFirst() {
            Task<byte[]> listener = unit("127.0.0.37", "127.0.0.37");
            // 16909060 is 0x01020304, and the frame ends with 04 03 02 01.
            run(0, "trap", "127.0.0.1", "127.0.0.37", "16909060");
            Assert.Equal("E01C104\x04\x03\x02\x01", text(listener.Result));
        }

        [Fact]
        public void withPasswordTheFrameIsEncryptedByTheContract() {
            // -k sets SettingsHandler's static fields for the whole process. The finally block
            // turns encryption off again so later tests send plain frames.
            Task<byte[]> listener = unit("127.0.0.38", "127.0.0.38");
            try {
                run(0, "-k", "secret", "trap", "127.0.0.1", "127.0.0.38", "1");
            } finally {
                SettingsHandler.useEncryption = false;
            }
            byte[] received = listener.Result;
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create()) {
                // Decrypts the way EncryptionHandler encrypts: the key is SHA-256 of the
                // password's ASCII bytes and the IV is the first 16 bytes. Trap code 1 comes out
                // as 01 00 00 00.
                aes.Key = sha.ComputeHash(Encoding.ASCII.GetBytes("secret"));
                aes.IV = received.Take(16).ToArray();
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(received, 16, received.Length - 16);
                Assert.Equal("E01C104\x01\0\0\0", text(plain));
            }
        }

        [Fact]
        public void tooFewArgumentsPrintTheUsage() {
            // flash needs three arguments after the command and gets two. Main returns 1 and
            // writes the usage to the error stream, which run captures.
            Assert.StartsWith("mono Dalvavo.exe [-k <password>] ports\n", run(1, "flash", "127.0.0.1", "127.0.0.39"));
        }

        [Fact]
        public void trapOnASerialPortGetsTheUnitsAnswer() {
            String programEnd = "/tmp/dalvavo-test-tty", unitEnd = "/tmp/dalvavo-test-unit-tty";
            File.Delete(programEnd);
            File.Delete(unitEnd);
            // socat links two raw ptys. The program writes to one end and the test reads as the
            // unit on the other.
            Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + programEnd + " pty,raw,echo=0,link=" + unitEnd);
            try {
                // Waits up to 50 × 100 ms for socat to create the unit's link.
                for (int i = 0; i < 50 && !File.Exists(unitEnd); i++) {
                    Thread.Sleep(100);
                }
                using (SerialPort port = new SerialPort(unitEnd, 19200, Parity.None, 8, StopBits.One)) {
                    port.ReadTimeout = 5000;
                    port.Open();
                    Task<byte[]> serialUnit = Task.Run(() => {
                        // A trap frame is 11 bytes: "E01C104" and the four code bytes. Reads loop
                        // until all 11 have arrived. The answer is the first byte followed by
                        // "OK\r\n".
                        byte[] frame = new byte[11];
                        for (int read = 0; read < frame.Length; ) {
                            read += port.Read(frame, read, frame.Length - read);
                        }
                        port.Write(new byte[] { frame[0], (byte)'O', (byte)'K', (byte)'\r', (byte)'\n' }, 0, 5);
                        return frame;
                    });
                    // "-" as the local IP is never used here, because the unit path is not an IP
                    // address and so the serial branch is taken. 258 is 0x0102, so the code bytes
                    // are 02 01 00 00.
                    Assert.Equal("sent 11 bytes to " + programEnd + "\n", run(0, "trap", "-", programEnd, "258"));
                    Assert.Equal("E01C104\x02\x01\0\0", text(serialUnit.Result));
                }
            } finally {
                socat.Kill();
            }
        }

        #endregion
    }
}
