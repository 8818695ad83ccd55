using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Globalization;

namespace Dalvavo {
    public static class UtilityClass {

        #region methods

        /// <summary>
        /// byte array to string for simple ascii presentation
        /// </summary>
        /// <param name="bytes">the byte array</param>
        /// <returns></returns>
        public static string ByteArrayToString(byte[] bytes) {
            string result = string.Empty;
            // Each byte maps straight to the character with the same code, so it is Latin-1 and
            // not UTF-8.
            foreach (byte singleByte in bytes) {
                result += (char)singleByte;
            }

            return result;
        }

        /// <summary>
        /// for converting a hex string to an int
        /// </summary>
        /// <param name="hexValue"></param>
        /// <returns></returns>
        public static int HexStringToDec(string hexValue) {
            char[] array = hexValue.ToUpperInvariant().ToCharArray();
            Array.Reverse(array);
            int result = 0;
            string hexchars = "0123456789ABCDEF";

            for (int i = 0; i < array.Length; i++) {
                // Characters that are not hex digits give IndexOf -1 and subtract from the result
                // instead of throwing.
                result += ((int)(hexchars.IndexOf(array[i]) *
                                 Math.Pow(16, i)));
            }

            return result;
        }

        /// <summary>
        /// just a little playground
        /// </summary>
        /// <param name="toBeConverted"></param>
        /// <returns></returns>
        public static byte[] intToByteArrayTest(int toBeConverted) {
            byte[] returnValue = new byte[4];
            int mask = 0xFF;

            // Big-endian: 0x01020304 becomes 01 02 03 04.
            for (int i = returnValue.Length - 1; i >= 0; i--) {
                returnValue[i] = (byte)(toBeConverted & mask);
                toBeConverted >>= 8;
            }
            return returnValue;
        }

        /// <summary>
        /// just convert an int to an byte array
        /// </summary>
        /// <param name="toBeConverted"></param>
        /// <returns></returns>
        public static byte[] intToByteArray(int toBeConverted) {
            byte[] returnValue = new byte[4];
            int mask = 0xFF;

            for (int i = returnValue.Length - 1; i >= 0; i--) {
                returnValue[i] = (byte)(toBeConverted & mask);
                toBeConverted >>= 8;
            }

            return returnValue;
        }

        /// <summary>
        /// convert a byte array to hex string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string HexStringFromByteArray(byte[] byteArray) {
            return System.BitConverter.ToString(byteArray);
        }

        /// <summary>
        /// convert hex string to string string ;-)
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static string HexString2Ascii(string hexString) {
            StringBuilder sb = new StringBuilder();
            // An odd trailing character is ignored.
            for (int i = 0; i <= hexString.Length - 2; i += 2)
                sb.Append
                (
                    Convert.ToString
                    (
                        Convert.ToChar(int.Parse(hexString.Substring(i, 2), NumberStyles.HexNumber))
                    )
                );
            return sb.ToString();
        }


        /// <summary>
        /// get the IP address from the array bytes
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string GetIpFrom(byte[] byteArray) {
            List<int> ipAdressParts = new List<int>();
            //ordering is necessary, because GtIpAdress works with low endian
            foreach (byte b in byteArray) {
                ipAdressParts.Add(Convert.ToInt32(b));
            }
            string ip = ipAdressParts[3].ToString() + "." + ipAdressParts[2].ToString() + "." +
                        ipAdressParts[1].ToString() + "." + ipAdressParts[0].ToString();
            return ip;
        }

        /// <summary>
        /// parse an IP string to an int
        /// </summary>
        /// <param name="IPNumber"></param>
        /// <returns></returns>
        public static int parseIP(string IPNumber) {
            int num = 0;
            string[] strArr = IPNumber.Split('.');
            if (strArr.Length == 4) {
                // Octets from 128 upward in the first position give a negative result. Text
                // without exactly four parts gives 0.
                num = Convert.ToInt32(strArr[0]) << 24;
                num += Convert.ToInt32(strArr[1]) << 16;
                num += Convert.ToInt32(strArr[2]) << 8;
                num += Convert.ToInt32(strArr[3]);
            }
            return num;
        }

        /// <summary>
        /// convert an IP string to an int
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static int getLongIPAddress(string ipAddress) {
            IPAddress ipaddr = IPAddress.Parse(ipAddress);
            byte[] addrbytes = ipaddr.GetAddressBytes();
            int num = BitConverter.ToInt32(addrbytes, 0);
            return IPAddress.NetworkToHostOrder(num);
        }

        /// <summary>
        /// convert an int to an IP string
        /// </summary>
        /// <param name="IPNumber"></param>
        /// <returns></returns>
        public static String parseIPtoString(int IPNumber) {
            int n1 = (IPNumber >> 24) & 0xff;
            int n2 = (IPNumber >> 16) & 0xff;
            int n3 = (IPNumber >> 8) & 0xff;
            int n4 = (IPNumber) & 0xff;
            return n1 + "." + n2 + "." + n3 + "." + n4;
        }

        /// <summary>
        /// string output for e hex value
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<byte> HLfromCount(int count) {

            // Throws OverflowException for counts below 0 or above 65535.
            UInt16 bytlenShrt = Convert.ToUInt16(count);
            Byte high = (byte)(bytlenShrt >> 8);
            Byte low = (byte)(bytlenShrt & 0xFF);

            return new List<byte>() { high, low };
        }

        /// <summary>
        /// this function compute the checksum and caculate it
        /// </summary>
        /// <param name="data">the data byte with the size of how many bytes we want to sum to get our checksum</param>
        /// <returns>the lower byte of the sum</returns>
        public static byte ComputeAdditionChecksum(Byte[] data) {

            // Byte addition wraps, so only the low 8 bits of the sum are kept.
            Byte sum = 0;

            foreach (Byte b in data) {
                sum += b;
            }

            return sum;
        }

        /// <summary>
        /// this function simply calculates the checksum as int
        /// </summary>
        /// <param name="data">the byte array to sum up</param>
        /// <returns></returns>
        public static int ComputeAdditionChecksumInt(Byte[] data) {

            int checksum = 0;

            foreach (Byte b in data) {
                checksum += b;
            }

            return checksum;
        }

        /// <summary>
        /// this function compute the checksum for the firmware and caculate it
        /// </summary>
        /// <param name="bytes">the data byte to calc checksum</param>
        /// <returns></returns>
        public static byte calcCheckSum(List<byte> bytes) {
            //1. start the checksum at zero
            byte checksum = 0;
            //2. calc the checkcum
            for (int i = 1; i < bytes.Count; i++) {
                checksum = Convert.ToByte(Convert.ToInt16(checksum) ^ Convert.ToInt16(bytes[i])); // c# doesn't have a xor byte version
            }
            return checksum;
        }

        /// <summary>
        /// this function compute the checksum for the sring and caculate it
        /// </summary>
        /// <param name="byteToCalculate">byte to compute the checksum</param>
        /// <returns></returns>
        public static String CalculateChecksum(Byte[] byteToCalculate) {

            int sum = 0;

            foreach (Byte b in byteToCalculate) {
                sum += b;
            }

            // Example: bytes summing to 0x1A3 give "A3".
            sum = sum & 0xFF;   // to lower byte

            return sum.ToString("X2");  // c# hex format
        }

        #endregion
    }
}
