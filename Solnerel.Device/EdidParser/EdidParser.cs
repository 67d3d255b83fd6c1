/*
 * Decodes the base block of a monitor's EDID. The constructor checks the block, then reads the
 * manufacturer code and the numeric serial. It then makes one pass over the four descriptors. The
 * first descriptor with a pixel clock becomes PreferredMode through ReadDetailedTiming, and text
 * descriptors fill ModelName and SerialNumber. If the block is rejected, only InitializationFailed
 * is set and the other properties stay null.
 */
using System.Linq;
using System.Text;
using KVM.Types;

namespace EdidParser
{
    /// <summary>
    /// Reads a monitor's EDID base block (VESA E-EDID 1.3/1.4): manufacturer, model name, serial
    /// number and the preferred mode (first detailed timing descriptor).
    /// </summary>
    public class EdidParser
    {
        /// <summary>
        /// Only the first 128 bytes are checked and read. Longer arrays are accepted, and any
        /// extension blocks are ignored.
        /// </summary>
        private const int BlockSize = 128;
        private static readonly byte[] Header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };

        /// <summary>
        /// The checksum is the sum of the first 128 bytes modulo 256, with the checksum byte
        /// included.
        /// </summary>
        public EdidParser(byte[] edid)
        {
            // The base block needs its fixed header and a zero byte sum.
            if (edid == null || edid.Length < BlockSize || !edid.Take(Header.Length).SequenceEqual(Header) ||
                edid.Take(BlockSize).Aggregate(0, (sum, value) => (sum + value) & 0xFF) != 0)
            {
                InitializationFailed = true;
                return;
            }

            // The big-endian 16-bit value holds three 5-bit letters, where 1 stands for 'A'.
            // Example: 0x0443 splits into 1, 2 and 3, giving "ABC".
            int manufacturerId = (edid[8] << 8) | edid[9];
            ManufacturerName = new string(new[]
            {
                (char)('A' - 1 + ((manufacturerId >> 10) & 0x1F)),
                (char)('A' - 1 + ((manufacturerId >> 5) & 0x1F)),
                (char)('A' - 1 + (manufacturerId & 0x1F)),
            });
            ModelName = string.Empty;
            // The serial is read little-endian from bytes 12 to 15. Zero means no serial and gives
            // an empty string.
            uint serial = (uint)(edid[12] | (edid[13] << 8) | (edid[14] << 16) | (edid[15] << 24));
            SerialNumber = serial != 0 ? serial.ToString() : string.Empty;

            // Four 18-byte descriptors: a timing when its pixel clock is not zero, else a display descriptor.
            for (int offset = 54; offset < 126; offset += 18)
            {
                // The pixel clock is little-endian, in units of 10 kHz.
                int pixelClock10kHz = edid[offset] | (edid[offset + 1] << 8);
                if (pixelClock10kHz != 0)
                {
                    // Only the first timing descriptor is kept; later ones are skipped.
                    if (PreferredMode == null)
                    {
                        PreferredMode = ReadDetailedTiming(edid, offset, pixelClock10kHz);
                    }
                }
                else if (edid[offset + 3] == 0xFC)
                {
                    ModelName = ReadDescriptorText(edid, offset);
                }
                else if (edid[offset + 3] == 0xFF)
                {
                    // A serial-number text descriptor overrides the numeric serial read above.
                    SerialNumber = ReadDescriptorText(edid, offset);
                }
            }
        }

        public bool InitializationFailed { get; }

        public string ManufacturerName { get; }

        public string ModelName { get; }

        public string SerialNumber { get; }

        /// <summary>The preferred mode, or null when the EDID holds no detailed timing.</summary>
        public VidParamTiming PreferredMode { get; }

        private static string ReadDescriptorText(byte[] edid, int offset)
        {
            // The text is the 13 bytes after the descriptor's 5-byte header, cut at the first
            // newline and trimmed at the end. Example: "Panel\n" followed by spaces gives "Panel".
            return Encoding.ASCII.GetString(edid, offset + 5, 13).Split('\n')[0].TrimEnd();
        }

        private static VidParamTiming ReadDetailedTiming(byte[] d, int o, int pixelClock10kHz)
        {
            // Active and blank sizes are 12-bit: a low byte plus a high nibble from a shared byte.
            // Example: 0x80 with high nibble 7 gives 0x780, which is 1920.
            uint hActive = (uint)(d[o + 2] | ((d[o + 4] & 0xF0) << 4));
            uint hBlank = (uint)(d[o + 3] | ((d[o + 4] & 0x0F) << 8));
            uint vActive = (uint)(d[o + 5] | ((d[o + 7] & 0xF0) << 4));
            uint vBlank = (uint)(d[o + 6] | ((d[o + 7] & 0x0F) << 8));
            uint hFrontPorch = (uint)(d[o + 8] | ((d[o + 11] & 0xC0) << 2));
            uint hSync = (uint)(d[o + 9] | ((d[o + 11] & 0x30) << 4));
            // Vertical porch and sync are 6-bit: four bits from byte 10 and two bits from byte 11.
            uint vFrontPorch = (uint)((d[o + 10] >> 4) | ((d[o + 11] & 0x0C) << 2));
            uint vSync = (uint)((d[o + 10] & 0x0F) | ((d[o + 11] & 0x03) << 4));
            bool interlaced = (d[o + 17] & 0x80) != 0;
            // Example: 14850 becomes 148,500,000 Hz, which still fits in a uint.
            uint pixelClockHz = (uint)pixelClock10kHz * 10000;
            uint hTotal = hActive + hBlank;
            uint vTotal = vActive + vBlank;

            var timing = new VidParamTimingGeneric();
            timing.SetVideoFamilyType(VidParamTiming.EVidParamType.VIDPARAM_TYPE_GENERIC);
            timing.SetPixelClockInHz(pixelClockHz);
            timing.SetHorizontalActive(hActive);
            // For interlaced timings the field's line count is doubled to give the frame height.
            timing.SetVerticalActive(interlaced ? vActive * 2 : vActive);
            timing.SetHorizontalFrontPorch(hFrontPorch);
            timing.SetHorizontalSync(hSync);
            timing.SetHorizontalBackPorch(hBlank - hFrontPorch - hSync);
            timing.SetVerticalFrontPorch(vFrontPorch);
            timing.SetVerticalSync(vSync);
            timing.SetVerticalBackPorch(vBlank - vFrontPorch - vSync);
            // Example: 148,500,000 Hz over an hTotal of 2200 gives 67,500 Hz; over a vTotal of
            // 1125 as well, it rounds to 60 Hz. A zero total yields a rate of 0 instead of
            // dividing.
            timing.SetHorizontalRateInHz(hTotal == 0 ? 0 : pixelClockHz / hTotal);
            timing.SetVerticalRateInHz(hTotal == 0 || vTotal == 0 ? 0 : (uint)System.Math.Round((double)pixelClockHz / hTotal / vTotal));
            timing.SetInterlaced(interlaced);
            // Digital separate sync (bits 4-3 = 11): bit 2 is the vertical polarity, bit 1 the horizontal one.
            bool digitalSeparate = (d[o + 17] & 0x18) == 0x18;
            // When sync is not digital separate, both polarities are reported as negative.
            timing.SetHorizontalPolarityPositive(digitalSeparate && (d[o + 17] & 0x02) != 0);
            timing.SetVerticalPolarityPositive(digitalSeparate && (d[o + 17] & 0x04) != 0);
            return timing;
        }
    }
}
