/*
 * Builds a 128-byte EDID base block in memory and checks what the parser reads from it. Corrupted
 * copies of the same block check that it sets InitializationFailed instead of reading.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace Device.Tests
{
    public class EdidParserTests
    {
        /// <summary>An EDID base block: "DEL" monitor "DELL U2415", serial "ABC123", preferred mode 1920x1080@60 (148.5 MHz).</summary>
        private static byte[] MonitorEdid()
        {
            var edid = new byte[128];
            // The block begins with the fixed EDID header, followed by the manufacturer bytes.
            new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x10, 0xAC }.CopyTo(edid, 0);
            edid[18] = 1;
            edid[19] = 4;
            // The first detailed timing descriptor, at offset 54, holds the mode that the parser
            // reports as preferred.
            new byte[] { 0x02, 0x3A, 0x80, 0x18, 0x71, 0x38, 0x2D, 0x40, 0x58, 0x2C, 0x45, 0x00, 0, 0, 0, 0, 0, 0x1E }.CopyTo(edid, 54);
            Descriptor(edid, 72, 0xFC, "DELL U2415");
            Descriptor(edid, 90, 0xFF, "ABC123");
            Descriptor(edid, 108, 0x10, string.Empty);
            // The last byte makes all 128 bytes add up to a multiple of 256. For example, if the
            // first 127 bytes sum to 300, then 300 % 256 is 44 and the byte is 212, giving a total
            // of 512. If the sum is already a multiple of 256, 256 wraps to 0 in the byte cast.
            edid[127] = (byte)(256 - edid.Take(127).Sum(b => b) % 256);
            return edid;
        }

        private static void Descriptor(byte[] edid, int offset, byte tag, string text)
        {
            // The descriptor's tag goes at offset 3, and its text field starts at offset 5.
            edid[offset + 3] = tag;
            // The text is ended by a newline, padded with spaces and cut to the 13-byte field, so
            // longer text is truncated.
            Encoding.ASCII.GetBytes((text + "\n").PadRight(13)).Take(13).ToArray().CopyTo(edid, offset + 5);
        }

        [Fact]
        public void ReadsTheMonitorNamesAndItsPreferredMode()
        {
            var parser = new EdidParser.EdidParser(MonitorEdid());

            Assert.False(parser.InitializationFailed);
            Assert.Equal(("DEL", "DELL U2415", "ABC123"), (parser.ManufacturerName, parser.ModelName, parser.SerialNumber));
            Assert.Equal(1920u, parser.PreferredMode.GetHorizontalActive());
            Assert.Equal(1080u, parser.PreferredMode.GetVerticalActive());
            Assert.Equal(60u, parser.PreferredMode.GetVerticalRateInHz());
            Assert.Equal(148500000u, parser.PreferredMode.GetPixelClockInHz());
            Assert.Equal((88u, 44u, 148u), (parser.PreferredMode.GetHorizontalFrontPorch(), parser.PreferredMode.GetHorizontalSync(), parser.PreferredMode.GetHorizontalBackPorch()));
            Assert.False(parser.PreferredMode.IsInterlaced());
            Assert.True(parser.PreferredMode.IsHorizontalPolarityPositive());
        }

        [Fact]
        public void RefusesAnEdidWithABadChecksumOrHeader()
        {
            var badChecksum = MonitorEdid();
            // Raising the checksum byte by one leaves the total one above a multiple of 256.
            badChecksum[127]++;
            var badHeader = MonitorEdid();
            badHeader[0] = 0xFF;

            Assert.True(new EdidParser.EdidParser(badChecksum).InitializationFailed);
            Assert.True(new EdidParser.EdidParser(badHeader).InitializationFailed);
            // A block one byte short of 128 is also refused.
            Assert.True(new EdidParser.EdidParser(new byte[127]).InitializationFailed);
        }
    }
}
