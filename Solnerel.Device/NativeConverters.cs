/*
 * Converts values between the managed Solnerel types and the NativeMethods structs and enums
 * passed across the native boundary, mostly as paired ToManaged/ToNative extension methods. Enums
 * are converted by plain casts, so the numeric values of the managed and native members must line
 * up. Compound structs are built field by field, and the nested converters are reused: Rectangle
 * goes through Position and Size, VideoMode through Size and FrameRate, and VideoParameters
 * through VideoMode. Two methods translate video timings between the Xmsl and LVideo layouts and
 * derive line, field and frame rates from the pixel clock. The rest turn dotted IPv4 strings into
 * reversed byte arrays and back, and pack hotkey combinations into uint codes. The only shared
 * state is the logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using Key = Solnerel.Types.Key;

namespace Solnerel.Device
{
    public static class NativeConverters
    {
        /// <summary>
        /// Only the two video timing translators use this logger. When a timing total is zero they
        /// log an error and carry on with zero rates instead of throwing.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// A plain cast keeps the numeric value and does not check that it names a defined member.
        /// The same holds for the other enum casts below.
        /// </summary>
        public static SubDeviceType ToManaged(this NativeMethods.Xmsl_SubDeviceType other)
        {
            return (SubDeviceType)other;
        }

        public static NativeMethods.Xmsl_SubDeviceType ToNative(this SubDeviceType other)
        {
            return (NativeMethods.Xmsl_SubDeviceType)other;
        }

        /// <summary>
        /// Combined flags pass through unchanged here. The reverse ToManaged rejects any value with
        /// more than one bit set.
        /// </summary>
        public static NativeMethods.Xmsl_AudioFormat ToNative(this AudioSamplingFormat other)
        {
            return (NativeMethods.Xmsl_AudioFormat)other;
        }

        // Prevents multiple sample format to be specified in Xmsl_AudioFormat
        public static AudioSamplingFormat ToManaged(this NativeMethods.Xmsl_AudioFormat other)
        {
            // Counts the set bits so that more than one is rejected.
            int iNbFlags = 0;
            // Bit positions are tested from 0 up to the number of defined enum members minus one.
            // The method throws as soon as a second set bit is found. A value of zero has no bits
            // set and is cast as is.
            for (int i = 0, iCount = Enum.GetValues(typeof(NativeMethods.Xmsl_AudioFormat)).Length; i < iCount; ++i)
            {
                var value = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(value))
                {
                    ++iNbFlags;
                    if (iNbFlags > 1)
                    {
                        throw new InvalidOperationException(string.Format("Unable to convert XMSL audio format {0} to managed AudioSamplingFormat: more than 1 bit is set", other));
                    }
                }
            }
            return (AudioSamplingFormat)other;
        }

        /// <summary>
        /// Splits a flag set into one managed value per set bit, in ascending bit order. For
        /// example, bits 0 and 2 set (value 5) gives [1, 4], and zero gives an empty array.
        /// </summary>
        public static AudioSamplingFormat[] ToManagedArray(this NativeMethods.Xmsl_AudioFormat other)
        {
            List<AudioSamplingFormat> arrayList = new List<AudioSamplingFormat>();
            for (int i = 0; i < 32; i++) //NativeMethods.Xmsl_AudioFormat can only hold 32 bit flags
            {
                // At i = 31 the shift yields int.MinValue, which is the top bit, so all 32
                // positions are covered.
                var value = (NativeMethods.Xmsl_AudioFormat)(1 << i);
                if (other.HasFlag(value))
                {
                    // Each entry is a single-bit value, so it satisfies the one-bit rule that
                    // ToManaged enforces.
                    arrayList.Add((AudioSamplingFormat)value);
                }
            }
            return arrayList.ToArray();
        }

        /// <summary>
        /// Maps each of the three known policies to its native restart behaviour. Any other value
        /// reaches the default branch and throws.
        /// </summary>
        public static NativeMethods.AutoRestartBehavior ToNative(this PowerRecoveryPolicy other)
        {
            switch (other)
            {
                case PowerRecoveryPolicy.NoBoot:
                    return NativeMethods.AutoRestartBehavior.StayInS5;
                case PowerRecoveryPolicy.AutoBoot:
                    return NativeMethods.AutoRestartBehavior.GoToS0;
                case PowerRecoveryPolicy.LastState:
                    return NativeMethods.AutoRestartBehavior.GoToLastRecordedState;
                default:
                    throw new ArgumentException(String.Format("Unkown value {0}", other));
            }
        }

        /// <summary>
        /// Unknown native values map to Unknown instead of throwing. ToNative, by contrast, throws
        /// ArgumentException for anything outside the three known policies, including Unknown.
        /// </summary>
        public static PowerRecoveryPolicy ToManaged(this NativeMethods.AutoRestartBehavior other)
        {
            switch (other)
            {
                case NativeMethods.AutoRestartBehavior.StayInS5:
                    return PowerRecoveryPolicy.NoBoot;
                case NativeMethods.AutoRestartBehavior.GoToS0:
                    return PowerRecoveryPolicy.AutoBoot;
                case NativeMethods.AutoRestartBehavior.GoToLastRecordedState:
                    return PowerRecoveryPolicy.LastState;
                default:
                    return PowerRecoveryPolicy.Unknown;
            }
        }

        /// <summary>
        /// The coordinates are copied as they are, with no range or type change.
        /// </summary>
        public static Position ToManaged(this NativeMethods.Xmsl_Pos other)
        {
            return new Position
            {
                X = other.m_iX,
                Y = other.m_iY
            };
        }

        public static NativeMethods.Xmsl_Pos ToNative(this Position other)
        {
            return new NativeMethods.Xmsl_Pos
            {
                m_iX = other.X,
                m_iY = other.Y
            };
        }

        /// <summary>
        /// The unsigned dimensions are cast to int. In an unchecked context a value above
        /// int.MaxValue comes out negative. Going the other way, ToNative turns a negative width or
        /// height into a large uint. The same casts appear in the frame rate, video parameter and
        /// audio converters.
        /// </summary>
        public static Size ToManaged(this NativeMethods.Xmsl_Size other)
        {
            return new Size
            {
                Width = (int)other.m_uiWidth,
                Height = (int)other.m_uiHeight
            };
        }

        public static NativeMethods.Xmsl_Size ToNative(this Size other)
        {
            return new NativeMethods.Xmsl_Size
            {
                m_uiWidth = (uint)other.Width,
                m_uiHeight = (uint)other.Height
            };
        }

        /// <summary>
        /// The native rectangle is stored as an origin plus a size, while the managed one uses
        /// edges, so Right and Bottom are computed. For example, position (10, 20) with size (100,
        /// 50) gives Left 10, Top 20, Right 110, Bottom 70.
        /// </summary>
        public static Rectangle ToManaged(this NativeMethods.Xmsl_Rect other)
        {
            var position = ToManaged(other.m_oPos);
            var size = ToManaged(other.m_oSize);
            return new Rectangle
            {
                Left = position.X,
                Top = position.Y,
                Right = position.X + size.Width,
                Bottom = position.Y + size.Height
            };
        }

        /// <summary>
        /// Goes back through the managed Position and Size via GetTopLeft and GetSize, then reuses
        /// the scalar ToNative converters.
        /// </summary>
        public static NativeMethods.Xmsl_Rect ToNative(this Rectangle other)
        {
            return new NativeMethods.Xmsl_Rect
            {
                m_oPos = ToNative(other.GetTopLeft()),
                m_oSize = ToNative(other.GetSize())
            };
        }

        /// <summary>
        /// The fraction is kept as numerator and denominator without reducing it or checking for a
        /// zero denominator.
        /// </summary>
        public static FrameRate ToManaged(this NativeMethods.Xmsl_FrameRate other)
        {
            return new FrameRate
            {
                Numerator = (int)other.m_uiNumerator,
                Denominator = (int)other.m_uiDenominator
            };
        }

        public static NativeMethods.Xmsl_FrameRate ToNative(this FrameRate other)
        {
            return new NativeMethods.Xmsl_FrameRate
            {
                m_uiNumerator = (uint)other.Numerator,
                m_uiDenominator = (uint)other.Denominator
            };
        }

        /// <summary>
        /// Composes the size and frame rate converters, so their cast rules apply to the nested
        /// fields.
        /// </summary>
        public static VideoMode ToManaged(this NativeMethods.Xmsl_VideoMode other)
        {
            return new VideoMode
            {
                FrameSize = ToManaged(other.m_oFrameSize),
                FrameRate = ToManaged(other.m_oFrameRate),
                IsInterlaced = other.m_bInterlaced
            };
        }

        public static NativeMethods.Xmsl_VideoMode ToNative(this VideoMode other)
        {
            return new NativeMethods.Xmsl_VideoMode
            {
                m_oFrameSize = other.FrameSize.ToNative(),
                m_oFrameRate = other.FrameRate.ToNative(),
                m_bInterlaced = other.IsInterlaced
            };
        }

        /// <summary>
        /// The mode is converted through the VideoMode converter. Each timing count is cast from
        /// uint to int, and the sync polarity flags are copied unchanged.
        /// </summary>
        public static VideoParameters ToManaged(this NativeMethods.Xmsl_VideoParameters other)
        {
            return new VideoParameters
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
        }

        public static NativeMethods.Xmsl_VideoParameters ToNative(this VideoParameters other)
        {
            return new NativeMethods.Xmsl_VideoParameters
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
        }
        
        /// <summary>
        /// Copies the Xmsl timings into the LVideo layout and adds derived horizontal and vertical
        /// rates. Interlace and sync polarity are folded into the combined details field.
        /// </summary>
        public static NativeMethods.LVideo_VidParam XmslToLiberatusNative(this NativeMethods.Xmsl_VideoParameters other)
        {
            // Each total is a full line or frame: active pixels or lines plus front porch, back
            // porch and sync. Both are unsigned sums.
            var totalHTime = other.m_oMode.m_oFrameSize.m_uiWidth + other.m_uiHorzFrontPorch + other.m_uiHorzBackPorch + other.m_uiHorzSync;
            var totalVTime = other.m_oMode.m_oFrameSize.m_uiHeight + other.m_uiVertFrontPorch + other.m_uiVertBackPorch + other.m_uiVertSync;

            // A zero total is only logged. The rate fields below check for zero themselves and
            // fall back to 0, so no division by zero happens.
            if (totalHTime == 0)
            {
                var s = "XmslToLiberatusNative uiHorzSize is zero";
                Log.Error(s);
            }
            if (totalVTime == 0)
            {
                var s = "XmslToLiberatusNative uiVertSize is zero";
                Log.Error(s);
            }

            // The active size, pixel clock, porches and sync widths are copied unchanged. The
            // rates use integer division. For example, 1920x1080 with horizontal 88/148/44 (total
            // 2200), vertical 4/36/5 (total 1125) and a pixel clock of 148500 gives uiHRate_kHz 67
            // (148500/2200 = 67.5, truncated) and uiVRate_Hz 60 (148500000/2475000).
            var retVal = new NativeMethods.LVideo_VidParam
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
                uiHRate_kHz = (uint)(totalHTime != 0 ? ((int)((other.m_uiPixelClock) / totalHTime)) : 0),
                uiVRate_Hz = (uint)((totalHTime != 0) && (totalVTime != 0) ? (int)(other.m_uiPixelClock * 1000 / (totalHTime * totalVTime)) : 0),
                uiReserved2 = 0
            };

            // Only interlace and the two sync polarities come from the input. The other arguments
            // are fixed at false, ColorSpace.RGBFull, LCSSAMPLING_444 and Channel_8bits.
            retVal.WriteCombinedVideoDetails(other.m_oMode.m_bInterlaced,
                false,
                other.m_bHorzSyncPolarity,
                other.m_bVertSyncPolarity,
                false,
                NativeMethods.ColorSpace.RGBFull,
                NativeMethods.ChromaSubSampling.LCSSAMPLING_444,
                NativeMethods.ColorDepth.Channel_8bits);

            return retVal;
        }

        /// <summary>
        /// Reverses XmslToLiberatusNative. The frame rate is rebuilt from the pixel clock and
        /// timing totals, because the LVideo struct is read here only for timings and the combined
        /// details.
        /// </summary>
        public static NativeMethods.Xmsl_VideoParameters LiberatusToXmslNative(this NativeMethods.LVideo_VidParam other)
        {
            // Only the interlace flag and the two sync polarities are used. The other combined
            // details are discarded.
            other.ReadCombinedVideoDetails(out bool bInterlaced,
                out bool _,
                out bool bHSyncPolarity,
                out bool bVSyncPolarity,
                out bool _,
                out NativeMethods.ColorSpace _,
                out NativeMethods.ChromaSubSampling _,
                out NativeMethods.ColorDepth _);

            var totalHTime = other.uiHActive + other.uiHFPorch + other.uiHBPorch + other.uiHSync;
            // For interlaced modes the vertical porches and sync are doubled and one extra line is
            // added. For example, 1080 active lines with porches 2 and 15 and sync 5 give 1080 + 4
            // + 30 + 10 + 1 = 1125. Progressive modes just add the four values.
            var totalVTime = (uint)(other.uiVActive + other.uiVFPorch*(bInterlaced ? 2 : 1) + other.uiVBPorch * (bInterlaced ? 2 : 1) + other.uiVSync * (bInterlaced ? 2 : 1) + ( (bInterlaced) ? 1 : 0));

            // If either total is zero the numerator stays 0, so the resulting frame rate is
            // 0/1000.
            uint uiFrameRateNum = 0;

            if ((totalHTime != 0)&&(totalVTime != 0))
            {
                // Computes the frame rate in thousandths of a hertz, in double, then truncates it.
                // For example, a pixel clock of 148352 kHz over 2200 x 1125 gives
                // 148352000/2475000 = 59.9402, which becomes 59940 and with the denominator of
                // 1000 is 59.94.
                uiFrameRateNum = (uint) (other.uiPixelClock_kHz * 1000.0 / (totalHTime * totalVTime) * 1000.0);
            }
            else
            {
                if (totalHTime == 0)
                {
                    var s = "LiberatusToXmslNative uiHorzSize is zero";
                    Log.Error(s);
                }
                if (totalVTime == 0)
                {
                    var s = "LiberatusToXmslNative uiVertSize is zero";
                    Log.Error(s);
                }
            }

            // The porch and sync values are copied without the interlace doubling. That doubling
            // affects only the frame-rate calculation above.
            var nativeRetVal = new NativeMethods.Xmsl_VideoParameters
            {
                m_uiPixelClock = other.uiPixelClock_kHz,
                m_uiHorzFrontPorch = other.uiHFPorch,
                m_uiHorzBackPorch = other.uiHBPorch,
                m_uiHorzSync = other.uiHSync,
                m_uiVertFrontPorch = other.uiVFPorch,
                m_uiVertBackPorch = other.uiVBPorch,
                m_uiVertSync = other.uiVSync,
                m_bHorzSyncPolarity = bHSyncPolarity,
                m_bVertSyncPolarity = bVSyncPolarity
            };
            // The frame size, frame rate and interlace flag are set on the nested mode after
            // construction. They are filled from the active size, the computed numerator and the
            // flag read earlier.
            nativeRetVal.m_oMode.m_oFrameSize.m_uiHeight = other.uiVActive;
            nativeRetVal.m_oMode.m_oFrameSize.m_uiWidth = other.uiHActive;
            nativeRetVal.m_oMode.m_oFrameRate.m_uiNumerator = uiFrameRateNum;
            nativeRetVal.m_oMode.m_oFrameRate.m_uiDenominator = 1000;               // We can't get a precise frame rate so we created the most possible precise fraction
            nativeRetVal.m_oMode.m_bInterlaced = bInterlaced;

            return nativeRetVal;
        }

        /// <summary>
        /// A straight field copy with uint-to-int casts. The reverse ToNative does int-to-uint
        /// casts with the same sign caveat as the size converters.
        /// </summary>
        public static AudioParameters ToManaged(this NativeMethods.Xmsl_AudioParameters other)
        {
            return new AudioParameters
            {
                SamplingRate = (int)other.m_uiSampleRate,
                SampleSize = (int)other.m_uiSampleSize,
                ChannelCount = (int)other.m_uiNbChannels,
                IsPCM = other.m_bIsPcm
            };
        }

        public static NativeMethods.Xmsl_AudioParameters ToNative(this AudioParameters other)
        {
            return new NativeMethods.Xmsl_AudioParameters
            {
                m_uiSampleRate = (uint)other.SamplingRate,
                m_uiSampleSize = (uint)other.SampleSize,
                m_uiNbChannels = (uint)other.ChannelCount,
                m_bIsPcm = other.IsPCM
            };
        }

        /// <summary>
        /// The caller's array must hold at least four bytes, because indexes 0 to 3 are always
        /// written. A null address string throws NullReferenceException at Split. The input needs
        /// at least four dot-separated parts, and only the first four are checked, so "1.2.3.4.5"
        /// is accepted.
        /// </summary>
        public static void ParseAddressString(string address, ref byte[] addressBytes)
        {
            int[] intAddress = new int[4];

            var addressParts = address.Split('.');
            bool success = true;

            if (addressParts.Length >= 4)
            {
                for (int index = 0; index < 4; ++index)
                {
                    // int.TryParse with default styles also accepts surrounding whitespace and a
                    // leading sign, so " 7" or "+7" pass. The range check then rejects anything
                    // outside 0 to 255.
                    success = int.TryParse(addressParts[index], out intAddress[index]);

                    if (!success || intAddress[index] < 0 || intAddress[index] > 255)
                    {
                        success = false;
                        break;
                    }
                }
            }
            else
            {
                success = false;
            }


            if (success)
            {
                addressBytes[0] = (byte)intAddress[3];
                addressBytes[1] = (byte)intAddress[2];
                addressBytes[2] = (byte)intAddress[1];
                addressBytes[3] = (byte)intAddress[0];
            }
            else
            {
                // Any parse failure zeroes all four bytes rather than leaving partial results.
                addressBytes[0] = addressBytes[1] = addressBytes[2] = addressBytes[3] = 0;
            }
        }

        public static string FormatAddressString(byte[] address)
        {
            return $"{address[3]}.{address[2]}.{address[1]}.{address[0]}";
        }

        /// <summary>
        /// Unpacks a hotkey code. The low byte is the key, bits 8 to 15 are modifier flags, and any
        /// bits above 15 are dropped by the masks.
        /// </summary>
        public static KeyCombination ToManaged(this uint other)
        {
            DeadKey deadKeys = (DeadKey) (other & 0xFF00);
            uint activeKey = (other & 0x00FF);

            // Each of the eight modifier flags maps to its matching Key. The set holds no
            // duplicates, and modifier bits that match none of the eight tested flags are ignored.
            HashSet<Key> finalDeadKeys = new HashSet<Key>();
            if (deadKeys.HasFlag(DeadKey.LeftControl))
                finalDeadKeys.Add(Key.LeftControl);
            if (deadKeys.HasFlag(DeadKey.LeftShift))
                finalDeadKeys.Add(Key.LeftShift);
            if (deadKeys.HasFlag(DeadKey.LeftAlt))
                finalDeadKeys.Add(Key.LeftAlt);
            if (deadKeys.HasFlag(DeadKey.LeftMeta))
                finalDeadKeys.Add(Key.LeftMeta);
            if (deadKeys.HasFlag(DeadKey.RightControl))
                finalDeadKeys.Add(Key.RightControl);
            if (deadKeys.HasFlag(DeadKey.RightShift))
                finalDeadKeys.Add(Key.RightShift);
            if (deadKeys.HasFlag(DeadKey.RightAlt))
                finalDeadKeys.Add(Key.RightAlt);
            if (deadKeys.HasFlag(DeadKey.RightMeta))
                finalDeadKeys.Add(Key.RightMeta);

            return new KeyCombination((Key) activeKey, finalDeadKeys);
        }

        /// <summary>
        /// Packs a combination the opposite way: it starts from the active key's numeric value and
        /// ORs in one flag per recognised modifier. Keys in DeadKeys that are not among the eight
        /// modifiers are skipped silently.
        /// </summary>
        public static uint ToNative(this KeyCombination other)
        {
            uint retVal = (uint) other.ActiveKey;
            foreach (var deadKey in other.DeadKeys)
            {
                switch (deadKey)
                {
                    case Key.LeftControl:
                        retVal |= (uint)DeadKey.LeftControl;
                        break;
                    case Key.LeftShift:
                        retVal |= (uint)DeadKey.LeftShift;
                        break;
                    case Key.LeftAlt:
                        retVal |= (uint)DeadKey.LeftAlt;
                        break;
                    case Key.LeftMeta:
                        retVal |= (uint)DeadKey.LeftMeta;
                        break;
                    case Key.RightControl:
                        retVal |= (uint)DeadKey.RightControl;
                        break;
                    case Key.RightShift:
                        retVal |= (uint)DeadKey.RightShift;
                        break;
                    case Key.RightAlt:
                        retVal |= (uint)DeadKey.RightAlt;
                        break;
                    case Key.RightMeta:
                        retVal |= (uint)DeadKey.RightMeta;
                        break;
                    default:
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Converts element by element and keeps the order. A null array, or a null element whose
        /// ActiveKey is read, throws NullReferenceException.
        /// </summary>
        public static uint[] ToNative(this KeyCombination[] other)
        {
            uint[] retVal = new uint[other.Length];
            for (int i = 0; i < other.Length; ++i)
            {
                retVal[i] = other[i].ToNative();
            }
            return retVal;
        }

        /// <summary>
        /// Flattens the settings in a fixed order: OSDInvoke, OSDQuickInvoke, the transmitter
        /// values, then the per-display USB values. A null settings object gives an empty array.
        /// Null entries are skipped rather than padded, so positions shift when any hotkey is
        /// missing.
        /// </summary>
        public static uint[] ToNative(this HotKeysSettings other)
        {
            List<uint> retval = new List<uint>();
            if (other?.OSDInvoke != null)
            {
                retval.Add(other.OSDInvoke.ToNative());
            }
            if (other?.OSDQuickInvoke != null)
            {
                retval.Add(other.OSDQuickInvoke.ToNative());
            }
            if (other?.TransmitterInvokesByUuid != null)
            {
                // Dictionary values are taken in whatever order Values enumerates them, and null
                // entries are filtered out before conversion.
                retval.AddRange(other.TransmitterInvokesByUuid.Values.Where(i => i != null).Select(i => i.ToNative()));
            }
            if (other?.UsbFocusHotkeyPerDisplayOutput != null)
            {
                retval.AddRange(other.UsbFocusHotkeyPerDisplayOutput.Values.Where(i => i != null).Select(i => i.ToNative()));
            }
            return retval.ToArray();
        }
    }
}
