// Program.cs: the start of Dalvavo, a console program with typed commands.
using System;
using System.Collections.Generic;
using System.Net;

namespace Dalvavo {
    /// <summary>
    /// Reads one command from the arguments and runs it with the program's classes.
    /// </summary>
    public static class Program {

        #region members

        private const String usage =
            "mono Dalvavo.exe [-k <password>] ports\n" +
            "mono Dalvavo.exe [-k <password>] search <localIp>\n" +
            "mono Dalvavo.exe [-k <password>] find <localIp> <unitIp>\n" +
            "mono Dalvavo.exe [-k <password>] config <localIp> <unit> <mask> <password> <firmware> <fido> <restart> <server> <interval> <countryCode>\n" +
            "mono Dalvavo.exe [-k <password>] flash <localIp> <unit> <hexFile>\n" +
            "mono Dalvavo.exe [-k <password>] trap <localIp> <unit> <trapCode>";

        #endregion

        #region methods

        /// <summary>
        /// runs the command given in the arguments
        /// </summary>
        /// <param name="args">input: [-k password] command and its arguments</param>
        /// <returns>0, or 1 after printing the usage</returns>
        public static int Main(String[] args) {
            int offset = 0;
            if (args.Length >= 2 && args[0] == "-k") {
                SettingsHandler.useEncryption = true;
                SettingsHandler.encryptionPw = args[1];
                offset = 2;
            }
            String command = args.Length > offset ? args[offset] : String.Empty;
            int count = args.Length - offset;
            List<byte> frame;

            if (command == "ports" && count >= 1) {
                foreach (String port in SerialPortClient.getComPorts()) {
                    Console.WriteLine(port);
                }
                return 0;
            } else if (command == "search" && count >= 2) {
                printUnits(UDPHandler.broadcast(args[offset + 1]));
                return 0;
            } else if (command == "find" && count >= 3) {
                printUnits(UDPHandler.unicast(args[offset + 1], args[offset + 2]));
                return 0;
            } else if (command == "config" && count >= 11) {
                frame = MessageHelper.createTMsg(int.Parse(args[offset + 3]), args[offset + 4], args[offset + 5],
                                                 Boolean.Parse(args[offset + 6]), Boolean.Parse(args[offset + 7]),
                                                 args[offset + 8], args[offset + 9], args[offset + 10]);
            } else if (command == "flash" && count >= 4) {
                frame = MessageHelper.createEMsg(args[offset + 3]);
            } else if (command == "trap" && count >= 4) {
                frame = MessageHelper.createEMsg(int.Parse(args[offset + 3]));
            } else {
                Console.Error.WriteLine(usage);
                return 1;
            }

            // the unit is an IP address or else a serial port name
            String unit = args[offset + 2];
            IPAddress unitIp;
            if (IPAddress.TryParse(unit, out unitIp)) {
                UDPHandler.sendParameters(frame, args[offset + 1], unit);
            } else {
                SerialPortClient.setPort(unit);
                SerialPortClient.initSerialPort();
                SerialPortClient.sendOnSerial(frame.ToArray());
            }
            Console.WriteLine("sent " + frame.Count + " bytes to " + unit);
            return 0;
        }

        /// <summary>
        /// prints the units of the answers, sorted by IP, one line a unit
        /// </summary>
        /// <param name="answers">input: the answers of the units</param>
        private static void printUnits(List<byte[]> answers) {
            List<Unit> units = new UnitManager().getUnits(answers);
            units.Sort();
            if (units.Count == 0) {
                Console.WriteLine("no unit answered");
            }
            foreach (Unit unit in units) {
                Console.WriteLine(String.Join("\t", unit.IpString, unit.MACString, unit.Name, unit.Firmware,
                                              unit.Processor, Convert.ToString(unit.UpTime), unit.DhcpOrStatic, unit.Gate,
                                              unit.Mask, unit.FiDo) + (unit.Ssl ? "\tSSL" : ""));
            }
        }

        #endregion
    }
}
