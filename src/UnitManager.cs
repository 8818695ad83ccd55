using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Linq;
using System.Net;

namespace Dalvavo {
    /// <summary>
    /// Parses discovery answers into Unit objects; the list returned is the same object that the
    /// next getUnits call clears and fills again.
    /// </summary>
    public class UnitManager {

        #region members

        private List<Unit> mUnits = new List<Unit>();
        #endregion

        #region methods

        /// <summary>
        /// extract the units from the array of answers
        /// </summary>
        /// <param name="answers">input: array of units answers</param>
        /// <returns>the units list</returns>
        public List<Unit> getUnits(List<byte[]> answers) {
            // Clearing the shared list also empties any list returned earlier.
            mUnits.Clear();
            foreach (byte[] answer in answers) {
                // Answers shorter than the 5-byte header are skipped.
                if (answer == null || answer.Length < 5) {
                    continue;
                }
                // cut five bytes from the original answer to retrieve a clean unit
                byte[] dataUnit = new byte[answer.Length - 5];
                System.Buffer.BlockCopy(answer, 5, dataUnit, 0, dataUnit.Length);
                // Any parsing error drops only this answer; the other answers are still added.
                try {
                    // create a unit by parsing the unit data answer message
                    Unit newUnit = extractData(dataUnit);
                    mUnits.Add(newUnit);
                } catch (Exception) {
                    continue;
                }

            }
            return mUnits;
        }
        #endregion

        #region private methods

        /// <summary>
        /// extract data is a private method that do the dirty job ;-)
        /// </summary>
        /// <param name="recBytes">the message to cut in pieces</param>
        /// <returns>The new unit</returns>
        private Unit extractData(byte[] recBytes) {

            // Fields whose tag is missing from the answer keep their default values, for example a
            // null Name.
            Unit unit = new Unit();

            List<byte> byteList = recBytes.ToList();
            List<byte> currByteList = new List<byte>();

            // run through every part of the message, cut from complete answer list
            while (byteList.Count() > 1) {

                // retrieve very first byte of the remaining string to parse
                currByteList.Clear();
                // If the length goes beyond the remaining bytes this throws, and getUnits drops
                // the whole answer.
                for (int j = 0; j < byteList[1] + 2; j++) {
                    currByteList.Add(byteList[j]);
                }
                byteList.RemoveRange(0, currByteList.Count());

                byte currByte = currByteList[0];
                currByteList.RemoveRange(0, 2);
                switch (currByte) {
                    case (Byte)'#':
                        unit.Name = UtilityClass.ByteArrayToString(currByteList.ToArray());
                        break;
                    case (Byte)'D':
                        // Requires at least two data bytes; bit value 4 of the second byte marks
                        // SSL.
                        unit.DhcpOrStatic = (currByteList[0] == 0) ? "(S)" : "(D)";
                        unit.Ssl = ((currByteList[1] & 0x04) == 0) ? false : true;
                        break;
                    case (Byte)'F':
                        unit.Firmware = removeNullTermination(UtilityClass.ByteArrayToString(currByteList.ToArray()));
                        break;
                    case (Byte)'G':
                        unit.Gate = UtilityClass.GetIpFrom(currByteList.ToArray());
                        break;
                    case (Byte)'I':
                        // some manipulation to obtain the integer formats
                        unit.IpString = UtilityClass.GetIpFrom(currByteList.ToArray());
                        unit.Ip = IPAddress.Parse(unit.IpString);
                        unit.IpInt = UtilityClass.parseIP(unit.IpString);
                        break;
                    case (Byte)'M':
                        unit.MACString = UtilityClass.HexStringFromByteArray(currByteList.ToArray());
                        // The dashes from BitConverter output are removed because
                        // PhysicalAddress.Parse accepts the plain form.
                        unit.MACAddress = PhysicalAddress.Parse(UtilityClass.HexStringFromByteArray(currByteList.ToArray()).Replace("-", ""));
                        break;
                    case (Byte)'N':
                        unit.Mask = UtilityClass.GetIpFrom(currByteList.ToArray());
                        break;
                    case (Byte)'T':
                        unit.Processor = getProcessorType(currByteList);
                        break;
                    case (Byte)'U':
                        // Uptime in seconds, least significant byte first; for example bytes 10 0E
                        // 00 00 give 3600 seconds, which is one hour.
                        int time = currByteList[3] << 24;
                        time |= currByteList[2] << 16;
                        time |= currByteList[1] << 8;
                        time |= currByteList[0];
                        unit.UpTime = new UpTime();
                        unit.UpTime.upTime = time;
                        unit.UpTimeInt = time;
                        break;
                    case (Byte)'f':
                        // get the info if the fido flag is set
                        if (currByteList[0] == (byte)0x31) {
                            unit.FiDo = "•••";
                        } else {
                            unit.FiDo = "";
                        }
                        break;
                    default:

                        break;
                }

            }
            return unit;
        }

        /// <summary>
        /// get the unique unit id and return the string of it
        /// </summary>
        /// <param name="bytes">unique unit id bytes</param>
        /// <returns>string result from the bytes</returns>
        private String getProcessorType(List<byte> bytes) {
            String uid = String.Empty;
            // switch on low array
            switch (bytes[1]) {
                case (byte)0x1F:
                    if (bytes[0] == (byte)0x00) {
                        uid = "RCM 3700";
                    }
                    if (bytes[0] == (byte)0x04) {
                        uid = "RCM 3750";
                    }
                    break;
                case (byte)0x20:
                    if (bytes[0] == (byte)0x63) {
                        uid = "K60FX512";
                    }
                    if (bytes[0] == (byte)0x65) {
                        uid = "K64FX512";
                    }
                    break;
                case (byte)0x31:
                    if (bytes[0] == (byte)0x00) {
                        uid = "RCM 5700";
                    }
                    if (bytes[0] == (byte)0x01) {
                        uid = "RCM 5750";
                    }
                    break;
                case (byte)0x34:
                    if (bytes[0] == (byte)0x00) {
                        uid = "RCM 6700";
                    }
                    if (bytes[0] == (byte)0x01) {
                        uid = "RCM 6750";
                    }
                    if (bytes[0] == (byte)0x02) {
                        uid = "RCM 6710";
                    }
                    if (bytes[0] == (byte)0x03) {
                        uid = "RCM 6760";
                    }
                    break;
            }

            return uid;

        }

        /// <summary>
        /// a simple method to remove the 0x00 from the firmwware
        /// </summary>
        /// <param name="str">the firmware to trim</param>
        /// <returns>the trimmed firmware</returns>
        private String removeNullTermination(String str) {
            // Throws on an empty string, which getUnits then catches, dropping that unit.
            if (str[str.Length - 1] == (byte)0x00) {
                str = str.Remove(str.Length - 1);
            }
            return str;
        }

        #endregion
    }
}
