// RuleTests.cs: the rules that the jobs rest on: UnitManager's parsing, UpTime's text, and
// UtilityClass's conversions and checksums.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using static Dalvavo.Tests.ProgramTests;

namespace Dalvavo.Tests {
    /// <summary>
    /// Checks the parsing and conversion rules directly, feeding answers built by ProgramTests'
    /// helpers.
    /// </summary>
    public class RuleTests {

        #region UnitManager

        /// <summary>
        /// An answer with only a T field still gives one unit. An unknown pair such as 09 34 gives
        /// an empty processor name.
        /// </summary>
        [Theory]
        [InlineData(0x04, 0x1F, "RCM 3750")]
        [InlineData(0x65, 0x20, "K64FX512")]
        [InlineData(0x03, 0x34, "RCM 6760")]
        [InlineData(0x09, 0x34, "")]
        public void processorNamesComeFromTheTField(byte low, byte high, String processor) {
            Unit unit = new UnitManager().getUnits(new List<byte[]> { answer(field('T', low, high)) }).Single();
            Assert.Equal(processor, unit.Processor);
        }

        [Fact]
        public void flagsAndUptimeComeFromTheirFields() {
            // In D, a first byte of 0 gives "(S)" and 1 gives "(D)". A second byte of 0x04 sets
            // Ssl and 0x03 does not. In f, '1' gives "•••" and '0' gives "". U is little-endian:
            // 0x00010E10 is 69136, which is 19h 12m 16s.
            List<Unit> units = new UnitManager().getUnits(new List<byte[]> {
                answer(field('D', 0, 0x04), field('f', (byte)'1'), field('U', 0x10, 0x0E, 0x01, 0x00)),
                answer(field('D', 1, 0x03), field('f', (byte)'0'))
            });
            Assert.Equal("(S)", units[0].DhcpOrStatic);
            Assert.True(units[0].Ssl);
            Assert.Equal("•••", units[0].FiDo);
            Assert.Equal(69136, units[0].UpTimeInt);
            Assert.Equal("0d 19h 12m 16s ", units[0].UpTime.ToString());
            Assert.Equal("(D)", units[1].DhcpOrStatic);
            Assert.False(units[1].Ssl);
            Assert.Equal("", units[1].FiDo);
        }

        [Fact]
        public void shortAndBrokenAnswersAreSkipped() {
            List<Unit> units = new UnitManager().getUnits(new List<byte[]> {
                null, Encoding.ASCII.GetBytes("W000"), answer(field('F')), unitAnswer("Kept", 10, 1, 2, 3)
            });
            Assert.Equal("Kept", units.Single().Name);
            Assert.Equal("FW-1", units[0].Firmware);
            Assert.Equal(0x0A010203, units[0].IpInt);
        }

        #endregion

        #region UpTime

        [Fact]
        public void upTimeTextHasDaysHoursMinutesAndSeconds() {
            // 90061 is 86400 + 3600 + 60 + 1.
            Assert.Equal("1d 1h 1m 1s ", new UpTime() { upTime = 90061 }.ToString());
        }

        #endregion

        #region UtilityClass

        [Fact]
        public void ipConversions() {
            // GetIpFrom reads the bytes in reverse. parseIP packs the address most significant
            // first and returns 0 when there are only three parts.
            Assert.Equal("192.168.1.10", UtilityClass.GetIpFrom(new byte[] { 10, 1, 168, 192 }));
            Assert.Equal(unchecked((int)0xC0A8010A), UtilityClass.parseIP("192.168.1.10"));
            Assert.Equal(0, UtilityClass.parseIP("192.168.1"));
            Assert.Equal(UtilityClass.parseIP("192.168.1.10"), UtilityClass.getLongIPAddress("192.168.1.10"));
            Assert.Equal("192.168.1.10", UtilityClass.parseIPtoString(unchecked((int)0xC0A8010A)));
        }

        [Fact]
        public void byteAndHexConversions() {
            // 0xE9 becomes é, one char per byte. In "41425" the odd last digit is ignored.
            // HLfromCount gives high then low, and throws for values above 16 bits.
            Assert.Equal("A\u00E9", UtilityClass.ByteArrayToString(new byte[] { 0x41, 0xE9 }));
            Assert.Equal(26, UtilityClass.HexStringToDec("1a"));
            Assert.Equal("AB", UtilityClass.HexString2Ascii("41425"));
            Assert.Equal("0A-FF", UtilityClass.HexStringFromByteArray(new byte[] { 0x0A, 0xFF }));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, UtilityClass.intToByteArray(0x01020304));
            Assert.Equal(new byte[] { 0x12, 0x34 }, UtilityClass.HLfromCount(0x1234));
            Assert.Throws<OverflowException>(() => UtilityClass.HLfromCount(0x10000));
        }

        [Fact]
        public void checksums() {
            byte[] data = { 0xF0, 0x20, 0x93 };
            // The sum is 0xF0 + 0x20 + 0x93 = 0x1A3. The byte version keeps 0xA3. calcCheckSum
            // XORs only the bytes after the first.
            Assert.Equal(0xA3, UtilityClass.ComputeAdditionChecksum(data));
            Assert.Equal(0x1A3, UtilityClass.ComputeAdditionChecksumInt(data));
            Assert.Equal("A3", UtilityClass.CalculateChecksum(data));
            Assert.Equal(0x20 ^ 0x93, UtilityClass.calcCheckSum(data.ToList()));
        }

        #endregion
    }
}
