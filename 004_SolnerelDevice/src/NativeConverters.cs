/*
 * Converts values between the managed Solnerel.Types models and the native interop enums and
 * structs of NativeMethods, mostly as ToManaged/ToNative extension pairs that cast enums by
 * numeric value and copy struct fields, casting between uint and int where the signedness differs.
 * Compound structs are converted by composing the smaller converters: video parameters go through
 * video mode, size and frame rate, and rectangles go through position and size. Two methods
 * translate directly between the Xmsl and LVideo native video layouts and derive line and frame
 * rates from the timing totals. Other methods parse and format IPv4 and IPv6 addresses as arrays
 * stored last-group-first, and pack key combinations into uint codes with the active key in the
 * low byte and the modifiers in the next byte. The only shared state is a logger that reports zero
 * timing totals.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using AppAndDevice;
using NLog;


namespace Solnerel.Device
{
    internal static class NativeConverters
    {
        #region SubDeviceType

        //conversion are 1-to-1 for all fields
        public static Solnerel.Types.SubDeviceType ToManaged(this NativeMethods.Xmsl_SubDeviceType other)
            => (Solnerel.Types.SubDeviceType)other;

        //conversion are 1-to-1 for all fields
        public static NativeMethods.Xmsl_SubDeviceType ToNative(this Solnerel.Types.SubDeviceType other)
            => (NativeMethods.Xmsl_SubDeviceType)other;


        #endregion

        #region AudioSamplingFormat

        /// <summary>
        /// Plain numeric cast. It works only because each managed AudioSamplingFormat value has the
        /// same number as its native flag, and it does no validation, so a managed value that
        /// combines several bits passes straight through.
        /// </summary>
        public static NativeMethods.Xmsl_AudioFormat ToNative(this Solnerel.Types.AudioSamplingFormat other)
            => (NativeMethods.Xmsl_AudioFormat)other;

        //conversion are 1-to-1 for all fields
        //order of xmsl enums and c# enums must be the same
        public static Solnerel.Types.AudioSamplingFormat ToManaged(this NativeMethods.Xmsl_AudioFormat other)
        {
            // Counts set bits so that a native value holding several formats is rejected. A value
            // with no bits set passes the check and is cast unchanged.
            int nbOfSetFlags = 0;
            // Tests bit positions 0 to N-1, where N is the number of names the native enum
            // declares, so the check assumes the flags are consecutive single bits starting at 1.
            // For example, 0b101 finds bit 0, then bit 2, and throws on that second bit.
            for (int i = 0, flagsToCheck = Enum.GetValues(typeof(NativeMethods.Xmsl_AudioFormat)).Length; i < flagsToCheck; i++)
            {
                NativeMethods.Xmsl_AudioFormat maskValue = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(maskValue) == true)
                {
                    nbOfSetFlags++;
                    if (nbOfSetFlags > 1)
                    {
                        // Error here: only one bit should be set
                        throw new InvalidOperationException($"Unable to convert XMSL audio format {other} to managed AudioSamplingFormat: more than 1 bit is set");
                    }
                }
            }
            // Same-value cast as in ToNative, reached only when zero or one of the tested bits is
            // set.
            return (Solnerel.Types.AudioSamplingFormat)(other);
        }

        /// <summary>
        /// Splits a combined native mask into one managed value per set bit, in ascending bit
        /// order. For 0b101 the result holds the values for bit 0 and bit 2, and 0 yields an empty
        /// array.
        /// </summary>
        public static Solnerel.Types.AudioSamplingFormat[] ToManagedArray(this NativeMethods.Xmsl_AudioFormat other)
        {
            List<Solnerel.Types.AudioSamplingFormat> res = new List<Solnerel.Types.AudioSamplingFormat>();
            //order of xmsl enums and c# enums must be the same
            for (int i = 0; i < (int)Types.AudioSamplingFormat.COUNT; ++i)
            {
                // The loop bound is the managed COUNT member, so native bits at position COUNT and
                // above are not reported.
                NativeMethods.Xmsl_AudioFormat maskValue = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(maskValue))
                {
                    // Casting the single-bit mask relies on the managed enum using the same bit
                    // values as the native one.
                    res.Add((Solnerel.Types.AudioSamplingFormat)maskValue);
                }
            }
            return res.ToArray();
        }

        #endregion

        #region AutoRestartBehavior

        //conversion are 1-to-1 for 2nd -> 3rd enums
        public static NativeMethods.AutoRestartBehavior ToNative(this Solnerel.Types.PowerRecoveryPolicy other)
        {
            // Maps the three supported policies. Any other value, such as Error, throws
            // ArgumentException.
            switch (other)
            {
                case Types.PowerRecoveryPolicy.ChangeS5S3:
                    return NativeMethods.AutoRestartBehavior.StayInS5;
                case Types.PowerRecoveryPolicy.ChangeS5StayS0:
                    return NativeMethods.AutoRestartBehavior.GoToS0;
                case Types.PowerRecoveryPolicy.NoChange:
                    return NativeMethods.AutoRestartBehavior.GoToLastRecordedState;
                default:
                    throw new ArgumentException($"Unkown value {other}");
            }
        }

        /// <summary>
        /// Unlike ToNative, an unknown native value does not throw here but maps to
        /// PowerRecoveryPolicy.Error. Converting that result back with ToNative then throws.
        /// </summary>
        public static Solnerel.Types.PowerRecoveryPolicy ToManaged(this NativeMethods.AutoRestartBehavior other)
        {
            switch (other)
            {
                case NativeMethods.AutoRestartBehavior.StayInS5:
                    return Solnerel.Types.PowerRecoveryPolicy.ChangeS5S3;
                case NativeMethods.AutoRestartBehavior.GoToS0:
                    return Solnerel.Types.PowerRecoveryPolicy.ChangeS5StayS0;
                case NativeMethods.AutoRestartBehavior.GoToLastRecordedState:
                    return Solnerel.Types.PowerRecoveryPolicy.NoChange;
                default:
                    return Solnerel.Types.PowerRecoveryPolicy.Error;
            }
        }

        #endregion

        #region Position

        //conversion are 1-to-1 for all fields
        public static Solnerel.Types.Position ToManaged(this NativeMethods.Xmsl_Pos other)
            => new Types.Position { X = other.m_iX, Y = other.m_iY };

        //conversion are 1-to-1 for all fields
        public static NativeMethods.Xmsl_Pos ToNative(this Solnerel.Types.Position other)
            => new NativeMethods.Xmsl_Pos() { m_iX = other.X, m_iY = other.Y };

        #endregion

        #region Size
        //2 fields to mistreat
        public static Solnerel.Types.Size ToManaged(this NativeMethods.Xmsl_Size other)
            => new Solnerel.Types.Size { Width = (int)other.m_uiWidth, Height = (int)other.m_uiHeight };

        //2 fields to mistreat
        public static NativeMethods.Xmsl_Size ToNative(this Solnerel.Types.Size other)
            => new NativeMethods.Xmsl_Size() { m_uiWidth = (uint)other.Width, m_uiHeight = (uint)other.Height };

        #endregion

        #region Rectangle

        /// <summary>
        /// Turns position plus size into edge coordinates, with Right and Bottom one past the last
        /// pixel: position (10,20) with size 100x50 gives Left 10, Top 20, Right 110 and Bottom 70.
        /// </summary>
        public static Solnerel.Types.Rectangle ToManaged(this NativeMethods.Xmsl_Rect other)
        {
            var pos = other.m_oPos.ToManaged();
            // Goes through the Size converter, so the unsigned width and height are cast to int
            // before they are added to the position.
            var size = other.m_oSize.ToManaged();
            return new Types.Rectangle { Left = pos.X, Top = pos.Y, Right = pos.X + size.Width, Bottom = pos.Y + size.Height };
        }

        /// <summary>
        /// Goes back through the Rectangle's own GetTopLeft and GetSize, then reuses the Position
        /// and Size converters for the native fields.
        /// </summary>
        public static NativeMethods.Xmsl_Rect ToNative(this Solnerel.Types.Rectangle other)
        {
            return new NativeMethods.Xmsl_Rect(){m_oPos=other.GetTopLeft().ToNative(),m_oSize=other.GetSize().ToNative()};
        }

        #endregion

        #region FrameRate
        //2 fields to mistreat
        public static Solnerel.Types.FrameRate ToManaged(this NativeMethods.Xmsl_FrameRate other)
                    => new Types.FrameRate { Numerator = (int)other.m_uiNumerator, Denominator = (int)other.m_uiDenominator };

        //2 fields to mistreat
        public static NativeMethods.Xmsl_FrameRate ToNative(this Solnerel.Types.FrameRate other)
            => new NativeMethods.Xmsl_FrameRate() { m_uiNumerator = (uint)other.Numerator, m_uiDenominator = (uint)other.Denominator };

        #endregion

        #region VideoMode

        //conversion are 1-to-1 for all fields
        public static Solnerel.Types.VideoMode ToManaged(this NativeMethods.Xmsl_VideoMode other)
            => new Types.VideoMode { FrameSize = other.m_oFrameSize.ToManaged(), FrameRate = other.m_oFrameRate.ToManaged(), IsInterlaced = other.m_bInterlaced };

        //conversion are 1-to-1 for all fields
        public static NativeMethods.Xmsl_VideoMode ToNative(this Solnerel.Types.VideoMode other)
            => new NativeMethods.Xmsl_VideoMode() { m_oFrameSize = other.FrameSize.ToNative(), m_oFrameRate = other.FrameRate.ToNative(), m_bInterlaced = other.IsInterlaced };

        #endregion

        #region VideoParameters
        //4 fields to mistreat
        //2 sub structs
        public static Solnerel.Types.VideoParameters ToManaged(this NativeMethods.Xmsl_VideoParameters other)
            => new Solnerel.Types.VideoParameters
            {
                Mode = other.m_oMode.ToManaged(),
                PixelClock = (int)other.m_uiPixelClock,
                HorizontalFrontPorch = (int)other.m_uiHorzFrontPorch,
                HorizontalBackPorch = (int)other.m_uiHorzBackPorch,
                HorizontalSync = (int)other.m_uiHorzSync,
                VerticalFrontPorch = (int)other.m_uiVertFrontPorch,
                VerticalBackPorch = (int)other.m_uiVertBackPorch,
                VerticalSync = (int)other.m_uiVertSync,
                HorizontalSyncPolarity = other.m_bHorzSyncPolarity,
                VerticalSyncPolarity = other.m_bVertSyncPolarity
            };

        //conversion are 1-to-1 for all fields
        public static NativeMethods.Xmsl_VideoParameters ToNative(this Solnerel.Types.VideoParameters other)
            => new NativeMethods.Xmsl_VideoParameters()
            {
                m_oMode = other.Mode.ToNative(),
                m_uiPixelClock = (uint)other.PixelClock,
                m_uiHorzFrontPorch = (uint)other.HorizontalFrontPorch,
                m_uiHorzBackPorch = (uint)other.HorizontalBackPorch,
                m_uiHorzSync = (uint)other.HorizontalSync,
                m_uiVertFrontPorch = (uint)other.VerticalFrontPorch,
                m_uiVertBackPorch = (uint)other.VerticalBackPorch,
                m_uiVertSync = (uint)other.VerticalSync,
                m_bHorzSyncPolarity = other.HorizontalSyncPolarity,
                m_bVertSyncPolarity = other.VerticalSyncPolarity
            };


        /// <summary>
        /// Builds the LVideo parameter layout from an Xmsl one and also derives line and frame
        /// rates from the timing totals. Zero totals are logged, but the result is still built,
        /// with the affected rates set to 0.
        /// </summary>
        public static NativeMethods.LVideo_VidParam XmslToLiberatusNative(this NativeMethods.Xmsl_VideoParameters other)
        {
            // Total pixels per line is the active width plus the horizontal blanking: 1920 + 88 +
            // 148 + 44 gives 2200.
            uint totalHoriz = other.m_oMode.m_oFrameSize.m_uiWidth + other.m_uiHorzFrontPorch + other.m_uiHorzBackPorch + other.m_uiHorzSync;
            // Total lines per frame is the active height plus the vertical blanking: 1080 + 4 + 36
            // + 5 gives 1125. The vertical values are not doubled here for interlaced modes,
            // unlike in LiberatusToXmslNative.
            uint totalVert = other.m_oMode.m_oFrameSize.m_uiHeight + other.m_uiVertFrontPorch + other.m_uiVertBackPorch + other.m_uiVertSync;

            // Only logs. The ternaries in the initializer guard the divisions, so execution
            // continues.
            if (totalHoriz == 0)
            {
                string errorMsg = "XmslToLiberatusNative uiHorzSize is zero";
                Log.Error(errorMsg);
            }

            // Also only logs. The rates below use integer division with the pixel clock taken as
            // kHz: 148500 / 2200 gives a line rate of 67 (67.5 truncated), and 148500 * 1000 /
            // (2200 * 1125) gives 60 Hz. Either rate is 0 when a total it divides by is 0.
            if (totalVert == 0)
            {
                string errorMsg = "XmslToLiberatusNative uiVertSize is zero";
                Log.Error(errorMsg);
            }

            // note: in the following fields: uiVActive, uiPixelClock_kHz, uiVFPorch, uiVBPorch and uiVSync values are logged in halved frame resolution, if interlaced is true
            // this is due to the Liberatus behavior, where these field are directly written on the inputs ports, and the main video device is responsible of splitting them into
            // the top field resolution and the bottom field resolution
            var libVideoParam = new NativeMethods.LVideo_VidParam
            {
                uiHActive = other.m_oMode.m_oFrameSize.m_uiWidth,
                uiVActive = other.m_oMode.m_oFrameSize.m_uiHeight,
                uiPixelClock_kHz = other.m_uiPixelClock,
                uiHFPorch = other.m_uiHorzFrontPorch,
                uiHBPorch = other.m_uiHorzBackPorch,
                uiHSync = other.m_uiHorzSync,
                uiVFPorch = other.m_uiVertFrontPorch,
                uiVBPorch = other.m_uiVertBackPorch,
                uiVSync = other.m_uiVertSync,
                uiHRate_kHz = totalHoriz != 0 ? other.m_uiPixelClock / totalHoriz : 0,
                uiVRate_Hz = (totalHoriz != 0 && totalVert != 0) ? other.m_uiPixelClock * 1000 / (totalHoriz * totalVert) : 0,
                uiReserved2 = 0x00
            };

            // Packs the interlace flag and the two sync polarities into the combined details
            // field. The other properties are fixed to non-square pixels, full-range RGB, 4:4:4
            // sampling and 8 bits per channel.
            libVideoParam.WriteCombinedVideoDetails(other.m_oMode.m_bInterlaced, //bool Interlaced
                                                                     false, //bool SquarePixel
                                                                     other.m_bHorzSyncPolarity, //bool HSyncHighPolarity
                                                                     other.m_bVertSyncPolarity, //bool VSyncHighPolarity
                                                                     false, //bool rangeLimited
                                                                     NativeMethods.ColorSpace.RGBFull, //LCSCOLORSPACE ColorSpace
                                                                     NativeMethods.ChromaSubSampling.LCSSAMPLING_444, //LCSSAMPLING TxSampling
                                                                     NativeMethods.ColorDepth.Channel_8bits); //LCSCOLORDEPTH ColorDepth
            return libVideoParam;
        }

        //conversion are 1-to-1 for all fields
        public static NativeMethods.Xmsl_VideoParameters LiberatusToXmslNative(this NativeMethods.LVideo_VidParam other)
        {
            bool abIntFlag, abRtVdCodeFlag, abHsPolMask, abVsPolMask,
                unused;
            NativeMethods.ColorSpace unused3;
            NativeMethods.ChromaSubSampling unused4;
            NativeMethods.ColorDepth unused5;

            // Decodes the combined details field written by WriteCombinedVideoDetails. Of the
            // eight outputs, only the interlace flag and the two sync polarities feed the result,
            // and the rest are discarded.
            other.ReadCombinedVideoDetails(out abIntFlag, //out bool Interlaced
                                           out abRtVdCodeFlag, //out bool SquarePixel
                                           out abHsPolMask, //out bool HSyncHighPolarity
                                           out abVsPolMask, //out bool VSyncHighPolarity
                                           out unused, //out bool rangeLimited
                                           out unused3, //out LCSCOLORSPACE ColorSpace
                                           out unused4, //out LCSSAMPLING TxSampling
                                           out unused5); //out LCSCOLORDEPTH ColorDepth

            // Same horizontal total as in XmslToLiberatusNative.
            uint totalHoriz = other.uiHActive + other.uiHFPorch + other.uiHBPorch + other.uiHSync;
            // In interlaced mode the stored vertical porch and sync counts are doubled and one
            // extra line is added, while the active lines are taken as stored. For example, 1080
            // active lines, porches of 2 and 15 and a sync of 5 give 1080 + 4 + 30 + 10 + 1 = 1125
            // lines, while the same values in progressive mode give 1102.
            uint totalVert = (uint)(other.uiVActive
                    + other.uiVFPorch * (abIntFlag ? 2 : 1)
                    + other.uiVBPorch * (abIntFlag ? 2 : 1)
                    + other.uiVSync * (abIntFlag ? 2 : 1)
                    + (abIntFlag ? 1 : 0)); //The PLL needs a supplementary line in an interlaced mode and it is the bottom field ! (I don't know if we are in this case) Cf AN-413 Liberatus
            // Kept as double so the frame rate below keeps its fraction before it is scaled to
            // thousandths.
            double uint_PixelClock_kHz = other.uiPixelClock_kHz;
            // Stays 0 when either total is zero, which gives a 0/1000 frame rate.
            uint uiFrameRate = 0;
            if (totalHoriz != 0 && totalVert != 0)
            {
                // Frame rate in thousandths of a frame per second, to match the denominator of
                // 1000 set below. A clock of 148500 kHz over 2200 x 1125 gives 60.000 and a
                // numerator of 60000, while 148352 kHz gives 59.9402… truncated to 59940.
                uiFrameRate = (uint)(uint_PixelClock_kHz * 1000 / (totalHoriz * totalVert) * 1000);
            }
            else
            {
                // Only logs, so the conversion still completes, with a zero frame rate.
                if (totalHoriz == 0)
                {
                    string errorMsg = "LiberatusToXmslNative uiHorzSize is zero";
                    Log.Error(errorMsg);
                }
                if (totalVert == 0)
                {
                    string errorMsg = "LiberatusToXmslNative uiVertSize is zero";
                    Log.Error(errorMsg);
                }
            }
            // The pixel clock and blanking values are copied unchanged. The interlaced doubling
            // used for totalVert above only affects the frame rate, not the stored porch and sync
            // fields.
            var xmslVideoParam = new NativeMethods.Xmsl_VideoParameters
            {
                m_uiPixelClock = other.uiPixelClock_kHz,
                m_uiHorzFrontPorch = other.uiHFPorch,
                m_uiHorzBackPorch = other.uiHBPorch,
                m_uiHorzSync = other.uiHSync,
                m_uiVertFrontPorch = other.uiVFPorch,
                m_uiVertBackPorch = other.uiVBPorch,
                m_uiVertSync = other.uiVSync,
                m_bHorzSyncPolarity = abHsPolMask,
                m_bVertSyncPolarity = abVsPolMask
            };
            // The nested mode fields are assigned through the local struct after the initializer,
            // which modifies xmslVideoParam in place.
            xmslVideoParam.m_oMode.m_oFrameSize.m_uiHeight = other.uiVActive;
            xmslVideoParam.m_oMode.m_oFrameSize.m_uiWidth = other.uiHActive;
            xmslVideoParam.m_oMode.m_oFrameRate.m_uiNumerator = uiFrameRate; //To write the FramRate we should check if it is an exact value such as 25 or std values such as 23.98
            xmslVideoParam.m_oMode.m_oFrameRate.m_uiDenominator = 1000;
            // The interlace flag comes from the decoded details field, not from any vertical
            // value.
            xmslVideoParam.m_oMode.m_bInterlaced = abIntFlag;
            return xmslVideoParam;
        }

        #endregion

        #region AudioParameters
        //4 fields to mistreat
        public static Solnerel.Types.AudioParameters ToManaged(this NativeMethods.Xmsl_AudioParameters other)
            => new Types.AudioParameters
            {
                SamplingRate = (int)other.m_uiSampleRate,
                SampleSize = (int)other.m_uiSampleSize,
                ChannelCount = (int)other.m_uiNbChannels,
                IsPCM = other.m_bIsPcm
            };

        //4 fields to mistreat
        public static NativeMethods.Xmsl_AudioParameters ToNative(this Solnerel.Types.AudioParameters other)
            => new NativeMethods.Xmsl_AudioParameters()
            {
                m_uiSampleRate = (uint)other.SamplingRate,
                m_uiSampleSize = (uint)other.SampleSize,
                m_uiNbChannels = (uint)other.ChannelCount,
                m_bIsPcm = other.IsPCM
            };

        #endregion

        #region IpV4 utils

        public static void ParseAddressString(string address, ref byte[] addressBytes)
        {
            //eg. 192.168.98.27

            int[] intValues = new int[4];
            var words = address.Split('.');
            // Fewer than four parts fails at once. Parts after the fourth are never read, so
            // "1.2.3.4.5" parses as 1.2.3.4.
            var correctlyParsed = words.Length >= 4;

            // The loop stops at the first invalid part, and correctlyParsed then stays false.
            for (var i = 0; i < 4 && correctlyParsed; i++)
            {
                //parse
                correctlyParsed = int.TryParse(words[i], out intValues[i]);
                // Rejects values that do not fit in one byte, such as 256 or -1.
                correctlyParsed = correctlyParsed && (intValues[i] >= 0 && intValues[i] <= 255);
            }

            if (correctlyParsed)
            {
                //intValues [192, 168, 98, 27] reversed
                addressBytes[0] = (byte)intValues[3];
                addressBytes[1] = (byte)intValues[2];
                addressBytes[2] = (byte)intValues[1];
                addressBytes[3] = (byte)intValues[0];
                return;
            }
            addressBytes[0] = addressBytes[1] = addressBytes[2] = addressBytes[3] = 0;
        }

        /// <summary>
        /// Parses IPv6 text into eight 16-bit words stored in reversed order, with the last group
        /// at index 0, matching the order used for IPv4. Groups that are missing stay 0, and any
        /// bad fragment zeroes the whole result.
        /// </summary>
        public static void ParseIpv6AddressString(string ipv6Address, ref ushort[] ipv6AddressWords)
        {
            // eg 2001:db8:3333:4444:5555:6666:7777:8888
            // eg ::1:0:a:2
            // eg 2001:: => 2001:0000:0000:0000:0000:0000:0000:0000
            // eg ::9:abcd => 0000:0000:0000:0000:0000:0000:0009:abcd
            // eg 2001::9 => 2001:0000:0000:0000:0000:0000:0000:0009

            bool correctlyParsed = true;
            // Scratch values, all 0 by default, so groups covered by "::" or absent from the text
            // end up 0.
            int[] ipv6AddressValues = new int[8];

            // This local function writes straight into ipv6AddressValues. Fragments are read as
            // hexadecimal and must fit in 16 bits, and an empty fragment fails TryParse.
            bool ParsingAddressFragment(string fragment, int wordIndex)
            {
                return int.TryParse(fragment, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ipv6AddressValues[wordIndex]) &&
                                    ipv6AddressValues[wordIndex] >= 0 && ipv6AddressValues[wordIndex] <= ushort.MaxValue;
            }

            // Splitting on "::" gives the groups before and after the compressed run. With no
            // "::", the whole address is the left part.
            var leftRightWords = ipv6Address.Split(new string[] { "::" }, StringSplitOptions.None);

            // An empty left part means the text began with "::", so nothing fills the top words.
            if (!string.IsNullOrWhiteSpace(leftRightWords[0]))
            {
                var words = leftRightWords[0].Split(':');
                // Left groups are placed downward from index 7, so "2001:db8::" puts 0x2001 at
                // index 7 and 0xdb8 at index 6.
                for (int i = 0, j = ipv6AddressValues.Length - 1; i < words.Length; ++i, --j)
                {
                    if (!ParsingAddressFragment(words[i], j))
                    {
                        correctlyParsed = false;
                        break;
                    }
                }
            }

            // The right part is read only when the split produced exactly two pieces, that is,
            // when the text holds a single "::".
            if (correctlyParsed && leftRightWords.Length == 2)
            {
                if (!string.IsNullOrWhiteSpace(leftRightWords[1]))
                {
                    var words = leftRightWords[1].Split(':');
                    // Right groups are placed so that the last one lands at index 0: "::9:abcd"
                    // puts 0xabcd at index 0 and 9 at index 1.
                    for (int i = 0, j = words.Length - 1; i < words.Length; ++i, --j)
                    {
                        if (!ParsingAddressFragment(words[i], j))
                        {
                            correctlyParsed = false;
                            break;
                        }
                    }
                }
            }

            // Copies the result into the caller's array, which must hold eight words. On failure
            // every word is written as 0.
            for (int i = 0; i < 8; ++i)
            {
                ipv6AddressWords[i] = (ushort)(correctlyParsed ? ipv6AddressValues[i] : 0);
            }
        }

        public static string FormatAddressString(byte[] address)
        {
            return $"{address[3]}.{address[2]}.{address[1]}.{address[0]}";
        }

        /// <summary>
        /// Formats eight reversed-order words, as ParseIpv6AddressString produces them, into
        /// lowercase hex without leading zeros. The longest run of two or more zero words is
        /// replaced with "::".
        /// </summary>
        public static string FormatIPv6AddressString(ushort[] address)
        {
            // Look for the longest sequence of zeros in the address
            int longestChainZeroOffset = int.MinValue;
            // A run must be strictly longer to replace the current best, so among equal runs the
            // one at the lowest index wins. Because output goes from the highest index down, that
            // is the run printed last.
            int longestChainZeroSize = 0;

            int zeroOffset = int.MinValue;
            int zeroSize = 0;

            // True while inside a run of zero words, during which zeroOffset and zeroSize describe
            // that run.
            var zeroCatchParsing = false;

            for (var i = 0; i < address.Length; ++i)
            {
                if (address[i] == 0)
                {
                    if (!zeroCatchParsing)
                    {
                        zeroOffset = i;
                        zeroSize = 1;
                        zeroCatchParsing = true;
                    }
                    else
                    {
                        zeroSize++;
                    }
                }
                else if (zeroCatchParsing)
                {
                    // A nonzero word closes the current run, which is kept if it is longer than
                    // the best so far.
                    if (zeroSize > longestChainZeroSize)
                    {
                        longestChainZeroOffset = zeroOffset;
                        longestChainZeroSize = zeroSize;
                    }

                    zeroOffset = int.MinValue;
                    zeroSize = 0;
                    zeroCatchParsing = false;
                }
            }

            // A run that reaches the last index is never closed inside the loop, so it is compared
            // here.
            if (zeroCatchParsing)
            {
                if (zeroSize > longestChainZeroSize)
                {
                    longestChainZeroOffset = zeroOffset;
                    longestChainZeroSize = zeroSize;
                }
            }

            // A single zero word is printed as "0" rather than compressed.
            if (longestChainZeroSize >= 2)
            {
                // :: found !
                //Loop from index 7 -> end of the zeros chain index
                //then ::
                //then from beginning of the zeros chain index -> index 0
                var chainEndIndex = longestChainZeroOffset;
                // chainEndIndex is the lowest index of the run and chainBeginingIndex its highest,
                // because printing goes from high indices to low ones.
                var chainBeginingIndex = chainEndIndex + longestChainZeroSize - 1;
                var addressString = string.Empty;

                // Appends the words from start down to end with colons between them. When start is
                // below end it appends nothing, which is how a leading or trailing "::" comes out.
                void Loop(int start, int end)
                {
                    for (int i = start; i >= end; --i)
                    {
                        addressString += address[i].ToString("x");
                        if (i > end)
                        {
                            addressString += ":";
                        }
                    }
                }

                // Example: [9,0,0,0,0,0,0,0x2001] has a zero run from index 1 to 6, so this prints
                // "2001", then "::", then "9", giving "2001::9". An all-zero address gives "::".
                Loop(address.Length - 1, chainBeginingIndex + 1);
                addressString += "::";
                Loop(chainEndIndex - 1, 0);

                return addressString;
            }

            // No run to compress, so all eight words are printed from index 7 down to index 0.
            return string.Join(":", address
                                    .Reverse()
                                    .Select(i => i.ToString("x"))
            );
        }

        #endregion

        #region KeyCombination

        /// <summary>
        /// Unpacks a native key code: the low byte becomes the active key, and each DeadKey flag
        /// found in the second byte adds the matching modifier Key.
        /// </summary>
        public static Types.KeyCombination ToManaged(this uint other)
        {
            // Only bits 8 to 15 are kept for the modifier tests, so bits above 0xFFFF cannot match
            // any modifier.
            var eghForm = (DeadKey)(other & 0xFF00);
            uint csc = other & 0xFF;
            // A set ignores repeats, so a modifier is listed at most once whatever the flags look
            // like.
            var deadKeys = new HashSet<Types.Key>();
            if (eghForm.HasFlag(DeadKey.LeftControl)) { deadKeys.Add(Types.Key.LeftControl); }
            if (eghForm.HasFlag(DeadKey.LeftShift)) { deadKeys.Add(Types.Key.LeftShift); }
            if (eghForm.HasFlag(DeadKey.LeftAlt)) { deadKeys.Add(Types.Key.LeftAlt); }
            if (eghForm.HasFlag(DeadKey.LeftMeta)) { deadKeys.Add(Types.Key.LeftMeta); }
            if (eghForm.HasFlag(DeadKey.RightControl)) { deadKeys.Add(Types.Key.RightControl); }
            if (eghForm.HasFlag(DeadKey.RightShift)) { deadKeys.Add(Types.Key.RightShift); }
            if (eghForm.HasFlag(DeadKey.RightAlt)) { deadKeys.Add(Types.Key.RightAlt); }
            if (eghForm.HasFlag(DeadKey.RightMeta)) { deadKeys.Add(Types.Key.RightMeta); }

            // The low byte is cast straight to Key, so the Key values for active keys must equal
            // the native codes.
            return new Types.KeyCombination((Types.Key)csc, deadKeys);
        }

        /// <summary>
        /// Reverse packing: the active key value is taken as is, and each recognised modifier ORs
        /// in one bit of the second byte. An active key value of 4 with LeftShift and RightAlt
        /// gives 4 | 0x200 | 0x4000 = 0x4204. Keys in DeadKeys other than the eight modifiers add
        /// nothing.
        /// </summary>
        public static uint ToNative(this Types.KeyCombination other)
        {
            uint kc = (uint)other.ActiveKey;
            foreach (var deadKey in other.DeadKeys)
            {
                switch (deadKey)
                {
                    case Types.Key.LeftControl:
                        kc |= 0x100;
                        break;
                    case Types.Key.LeftShift:
                        kc |= 0x200;
                        break;
                    case Types.Key.LeftAlt:
                        kc |= 0x400;
                        break;
                    case Types.Key.LeftMeta:
                        kc |= 0x800;
                        break;
                    case Types.Key.RightControl:
                        kc |= 0x1000;
                        break;
                    case Types.Key.RightShift:
                        kc |= 0x2000;
                        break;
                    case Types.Key.RightAlt:
                        kc |= 0x4000;
                        break;
                    case Types.Key.RightMeta:
                        kc |= 0x8000;
                        break;
                    default:
                        break;
                }
            }
            return kc;
        }

        /// <summary>
        /// Converts element by element, keeping the input order and length.
        /// </summary>
        public static uint[] ToNative(this Types.KeyCombination[] other)
        {
            var output = new uint[other.Length];
            for (var i = 0; i < other.Length; i++)
            {
                output[i] = other[i].ToNative();
            }
            return output;
        }

        /// <summary>
        /// Order of keycombinations : OSDInvoke[0] ... OSDInvoke[n] < OSDQuickInvoke[0] ... OSDQuickInvoke[n] < TransmitterInvokesByUuid[0] ... TransmitterInvokesByUuid[n] < UsbFocusKeyCombinaison[0] ...  UsbFocusKeyCombinaison[n]
        /// Used to memorize in C context the key combinaions associated to each type (useful to detect pressed KC otherwise with always the same values ​​can't determined if it is OSDinvoke or a Transmitter )
        /// </summary>
        /// <param name="other">Hotkeys setting </param>
        /// <returns>The array of km on uint format</returns>
        public static uint[] ToNative(this Types.HotKeysSettings other)
        {
            // Groups are appended in the fixed order of the summary, but null and None entries are
            // dropped, so the array length and the start of each group depend on how many entries
            // were skipped. A null settings object yields an empty array.
            var sortedNativeKeyCombinaison = new List<uint>();
            if (other?.OSDInvoke != null && other.OSDInvoke != Types.KeyCombination.None)
            {
                sortedNativeKeyCombinaison.Add(other.OSDInvoke.ToNative());
            }

            if (other?.OSDQuickInvoke != null && other.OSDQuickInvoke != Types.KeyCombination.None)
            {
                sortedNativeKeyCombinaison.Add(other.OSDQuickInvoke.ToNative());
            }

            // Within each dictionary group, the order follows the order in which the dictionary
            // enumerates its Values.
            if (other?.TransmitterInvokesByUuid != null)
            {
                sortedNativeKeyCombinaison.AddRange
                (
                    other.TransmitterInvokesByUuid.Values
                        .Where(i => { return i != null && i != Types.KeyCombination.None; })
                        .Select(i => { return i.ToNative(); })
                );
            }

            if (other?.UsbFocusHotkeyPerDisplayOutput != null)
            {
                sortedNativeKeyCombinaison.AddRange
                (
                    other.UsbFocusHotkeyPerDisplayOutput.Values
                        .Where(i => { return i != null && i != Types.KeyCombination.None; })
                        .Select(i => { return i.ToNative(); })
                );
            }
            return sortedNativeKeyCombinaison.ToArray();
        }

        #endregion

        /// <summary>
        /// Static readonly fields are initialised before first access, so this logger is ready for
        /// the video converters even though it is declared last.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
    }
}
