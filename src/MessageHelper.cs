using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Collections;
using System.IO;



namespace Dalvavo {
    /// <summary>
    /// Builds the ASCII command frames sent to units; every length field is two upper-case hex
    /// characters from countToHexLen.
    /// </summary>
    public static class MessageHelper {

        #region public methods

        /// <summary>
        /// Intel HEX file is expected as file (E message)
        /// </summary>
        /// <param name="path">path to the HEX file</param>
        /// <returns>the converted e message</returns>
        public static List<byte> createEMsg(String path) {

            String input = String.Empty;
            String HEXMSGStr = String.Empty;

            // Only the first line is read, so the file must hold all records on one line with no
            // line breaks.
            using (var sr = new StreamReader(path)) {
                input = sr.ReadLine();
            }

            // convert Intel HEX to binary
            int i = 0;
            int CountOfLines = 0;
            bool wordMode = false;                              // only true if word mode detected (record type 3)

            // Each record is copied as ':' plus its first character, then the count, then its
            // data; the remaining fields are skipped, so the index must land exactly on the next
            // ':'.
            for (; input.Length > i; ) {                            // go through all lines. Each line is a string starting with ':'
                CountOfLines++;
                HEXMSGStr += input[i];                       // add := 
                HEXMSGStr += input[i + 1];
                i = i + 2;
                // Word mode is decided again for every record from the character read here.
                wordMode = input[i] == '1';                 // true if the second record appears with a '1'
                i++;                                          // dont need to read the second record as it is not used
                // Example: count "10" is 16 bytes; in word mode the stored count becomes "08" and
                // each pair of hex digits is turned into one character.
                int anzahl = Convert.ToInt16(input.Substring(i, 2), 16); // get the amout of data bytes, cause we need 16bit words in word mode, but only get 8bit we have to read 2 bytes
                HEXMSGStr += String.Format("{0:X2}", anzahl / (wordMode ? 2 : 1));
                i = i + 2;
                for (int j = 0; j < anzahl; j++) { // all these bytes are data we need to convert
                    if (wordMode) {
                        int thisByte = Convert.ToInt16(input.Substring(i, 2), 16);
                        HEXMSGStr += (char)thisByte;
                        i = i + 2;
                        // The extra increment consumes the second hex digit pair, because two
                        // counted bytes are read per pass.
                        j++;
                    } else {
                        HEXMSGStr += input[i];
                        i++;
                    }
                }
            }

            List<byte> returnList = new List<byte>();
            returnList.Add(Convert.ToByte('E'));
            // The count is one more than the number of records, to include the fixed end record
            // added below.
            returnList.AddRange(countToHexLen(CountOfLines + 1));
            foreach (var hexchar in HEXMSGStr)
                returnList.Add(Convert.ToByte(hexchar));
            returnList.Add(Convert.ToByte('\''));
            // use the fix restart coordinator line permanently
            returnList.Add(Convert.ToByte('F'));
            returnList.Add(Convert.ToByte('0'));
            returnList.Add(Convert.ToByte('4'));
            // origninal end
            returnList.Add(Convert.ToByte(0));
            returnList.Add(Convert.ToByte(0));
            returnList.Add(Convert.ToByte(0));
            // use the program counter setting 0x20 by default
            returnList.Add(Convert.ToByte(0x20));
            return returnList;
        }

        /// <summary>
        /// create an e message based on an int (trap code)
        /// </summary>
        /// <param name="trap">the trap code</param>
        /// <returns>the converted e message</returns>
        public static List<byte> createEMsg(int trap) {
            List<byte> returnList = new List<byte>();
            returnList.Add(Convert.ToByte('E'));
            // Exactly one record follows, so the count is always 1.
            returnList.AddRange(countToHexLen(1));
            returnList.Add(Convert.ToByte('C'));
            returnList.Add(Convert.ToByte('1'));
            returnList.Add(Convert.ToByte('0'));
            returnList.Add(Convert.ToByte('4'));
            // The trap code is sent least significant byte first; for example 0x01020304 is sent
            // as 04 03 02 01.
            returnList.Add(Convert.ToByte((trap) & 0xFF));
            returnList.Add(Convert.ToByte((trap >> 8) & 0xFF));
            returnList.Add(Convert.ToByte((trap >> 16) & 0xFF));
            returnList.Add(Convert.ToByte((trap >> 24) & 0xFF));
            return returnList;
        }

        /// <summary>
        /// creates the t message from the user input
        /// </summary>
        /// <param name="mask">input: subnet mask</param>
        /// <param name="pass">input: password as string</param>
        /// <param name="firmware">input: the firmware/name to display</param>
        /// <param name="fido">input: usage of FiDo</param>
        /// <param name="restart">input: final restart of device yes/no</param>
        /// <param name="server">input: the tftp server to use, max. 42 chars</param>
        /// <param name="interval">input: the FiDo reporting interval</param>
        /// <param name="countryCode">input: the three chars country code, only ASCII alpha allowed for FCC check</param>
        /// <returns></returns>
        public static List<byte> createTMsg(int mask, String pass, String firmware,
                                                Boolean fido, Boolean restart,
                                                String server, String interval, String countryCode) {

            //normalize the firmware and name output, removing the comments in the firmware line from the file
            if (firmware.Contains(" ")) { //remove the description
                // Cuts the text at the first space, so only the firmware name before any
                // description is sent.
                firmware = getNameValue(firmware);
            }

            // start the message
            List<byte> tmsg = new List<byte>() { Convert.ToByte('T'), Convert.ToByte('0'), Convert.ToByte('7') };

            // the length definitions
            tmsg.Add(Convert.ToByte('A'));
            // All five lengths come before all five values, in the same order; each is two hex
            // characters, so every field must be shorter than 256 characters.
            tmsg.AddRange(countToHexLen(pass.Length));
            tmsg.Add(Convert.ToByte('P'));
            tmsg.AddRange(countToHexLen(firmware.Length));
            tmsg.Add(Convert.ToByte('I'));
            tmsg.AddRange(countToHexLen(interval.Length));
            tmsg.Add(Convert.ToByte('S'));
            tmsg.AddRange(countToHexLen(server.Length));
            tmsg.Add(Convert.ToByte('C'));
            tmsg.AddRange(countToHexLen(countryCode.Length));
            tmsg.Add(Convert.ToByte('M'));

            // The ASCII characters "02" declare a two-character length for both the mask and the
            // flags fields.
            List<byte> lenFlags = new List<byte>() { (byte)0x30, (byte)0x32 };//keep lengths of flags constant and unconditional

            tmsg.AddRange(lenFlags);
            tmsg.Add(Convert.ToByte('F'));
            tmsg.AddRange(lenFlags);

            // values of the definitions
            foreach (char c in pass) {
                // Convert.ToByte throws on characters above 255, so these fields must be Latin-1
                // text.
                tmsg.Add(Convert.ToByte(c));
            }
            foreach (char c in firmware) {
                tmsg.Add(Convert.ToByte(c));
            }
            foreach (char c in interval) {
                tmsg.Add(Convert.ToByte(c));
            }
            foreach (char c in server) {
                tmsg.Add(Convert.ToByte(c));
            }
            foreach (char c in countryCode) {
                tmsg.Add(Convert.ToByte(c));
            }

            // create the flags byte for FiDo and Restart
            // but use it in a hex way for 2 byte format
            tmsg.AddRange(countToHexLen(mask));
            tmsg.AddRange(flagBytes(fido, restart));

            return tmsg;
        }

        #endregion

        #region private methods

        /// <summary>
        /// creates the flag byte with the FiDo flag and the Restart flag
        /// </summary>
        /// <param name="fido">input: fido on or off</param>
        /// <param name="restart">input: restart on or off</param>
        /// <returns>the flags byte list</returns>
        private static List<byte> flagBytes(Boolean fido, Boolean restart) {

            byte[] bytes = new byte[1];
            // With one zero byte, the BitArray starts with all eight bits clear.
            BitArray bitarray = new BitArray(bytes);
            if (fido)
                bitarray.Set(2, fido);                      // set the third highest bit to fido
            if (restart)
                bitarray.Set(1, restart);                   // restart byte set
            bitarray.CopyTo(bytes, 0);                  // create the complete byte

            List<byte> flags = countToHexLen(bytes[0]);
            // The two hex characters are sent in swapped order: value 6 becomes "06" and is sent
            // as '6','0'.
            return new List<byte>() { flags[1], flags[0] };


        }

        /// <summary>
        /// calc the two hex values
        /// </summary>
        /// <param name="count">input: the int to convert</param>
        /// <returns>the hex length</returns>
        private static List<byte> countToHexLen(int count) {
            //calc the two hex values
            String countHex = String.Format("{0:X}", count);
            List<byte> countHexLength = new List<byte>();
            // Counts of 256 or more produce three or more digits and fall through, returning an
            // empty list.
            switch (countHex.Length) {
                case 1:
                    countHexLength = new List<byte>() { (byte)0x30, Convert.ToByte(countHex[0]) };
                    break;
                case 2:
                    countHexLength = new List<byte>() { Convert.ToByte(countHex[0]), Convert.ToByte(countHex[1]) };
                    break;

            }
            return countHexLength;

        }

        /// <summary>
        /// copy the string without the description part
        /// </summary>
        /// <param name="firmware">hold the firmware and description</param>
        /// <returns>the normalized string</returns>
        private static String getNameValue(String firmware) {
            String firmFront = "";
            // Returns -1 when there is no space, so the loop below copies nothing and the result
            // is empty.
            int s = GetNthIndex(firmware, ' ', 1);
            if (s == -1)
                GetNthIndex(firmware, '(', 1);
            for (int i = 0; i < s; i++) {
                firmFront += firmware[i];
            }
            return firmFront;
        }

        /// <summary>
        /// find a char inside a string
        /// </summary>
        /// <param name="s">the string in which to find</param>
        /// <param name="t">which char to find</param>
        /// <param name="n">how often appearance</param>
        /// <returns>the position of the found char inside the string</returns>
        private static int GetNthIndex(string s, char t, int n) {
            // Counts only matches of t; returns -1 if there are fewer than n of them.
            int count = 0;
            for (int i = 0; i < s.Length; i++) {
                if (s[i] == t) {
                    count++;
                    if (count == n) {
                        return i;
                    }
                }
            }
            return -1;
        }

        #endregion

    }
}
