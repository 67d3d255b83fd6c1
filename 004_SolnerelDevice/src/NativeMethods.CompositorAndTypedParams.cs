/*
 * Gives the managed mirrors of native parameter blocks value semantics. Each struct overrides
 * Equals, GetHashCode and ToString, and defines == and != by calling Equals on a boxed copy. Some
 * structs pack several fields into one uint, and their properties read and write those bits with
 * masks so that changing one field leaves the others untouched. Blocks guarded by an
 * active-parameters bit set, or by an encode mode, compare, hash and print only the fields that
 * the set or mode turns on. Every hash folds fields in a fixed order: it shifts the running value
 * two bits left, ORs in the value shifted right by 30, then adds the next field's hash.
 */
namespace Solnerel.Device;

using System;
using System.Runtime.InteropServices;

public partial class NativeMethods
{
    /// <summary>
    /// Network server parameters, used by xmsl_set_param with param_type XmslParam_NetServer
    /// </summary>
    public partial struct Xmsl_NetServerParamEx
    {
        /// <summary>
        /// Starts from the active set's hash and folds in only the fields whose bit is set, always
        /// in the same order. A field whose bit is clear can hold any value without changing the
        /// hash. For example, with only the HLS count bit set, the result is the active set's hash
        /// mixed once, plus the count's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_uiActiveParams.GetHashCode();

            // Mixing before each add makes the hash depend on field order. A running value of 5
            // becomes 20, because 5 shifted left two is 20 and shifting 5 right by 30 gives
            // nothing, and then the timeout's hash is added.
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams.m_bRtmpTimeout))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_uiRtmpTimeout.GetHashCode();
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsFolder))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = (result + this.m_szHlsFolder?.GetHashCode()) ?? 0;
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsDuration))
            {
                result = (result << 2) | (result >> (32 - 2));
                // The duration and count steps use the same mix-then-add pattern on uint hashes,
                // which equal the numeric value reinterpreted as int.
                result = result + this.m_uiHlsDuration.GetHashCode();
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsCount))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_uiHlsCount.GetHashCode();
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsMaster))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = (result + this.m_szHlsMaster?.GetHashCode()) ?? 0;
            }
            return result;
        }

        /// <summary>
        /// Starts with the active set and appends one labeled part per set bit, in the same order
        /// the hash uses. With only the RTMP timeout bit set and a timeout of 30, the text is the
        /// active set followed by ", RTMP timeout = 30".
        /// </summary>
        public override string ToString()
        {
            string result = string.Format("Active Params = {0}",
                (object)this.m_uiActiveParams);

            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bRtmpTimeout))
            {
                result += string.Format(", RTMP timeout = {0}",
                    (object)this.m_uiRtmpTimeout);
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsFolder))
            {
                // String concatenation turns a null folder into an empty string, so a set bit with
                // a null folder prints the label with nothing after it instead of throwing.
                result = result + ", HLS folder = " + m_szHlsFolder;
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsDuration))
            {
                result += string.Format(", HLS duration = {0}",
                    (object)this.m_uiHlsDuration);
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsCount))
            {
                result += string.Format(", HLS count = {0}",
                    (object)this.m_uiHlsCount);
            }
            if (this.m_uiActiveParams.HasFlag(NetServerExActiveParams
                .m_bHlsMaster))
            {
                // The master playlist name follows the same null rule as the folder: concatenation
                // prints an empty value rather than failing.
                result = result + ", HLS master playlist name = " +
                    m_szHlsMaster;
            }
            return result;
        }
    }

    /// <summary>
    /// File writing parameters. Used with Xmsl_SetParam, XmslType_Writer module and XmslParam_WriteFile; and with Xmsl_PlayerStart, XmslType_Player module and XmslPlayerOption_WriteFile.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_WriteFileParam
    {
        /// <summary>
        /// Parameter block header
        /// </summary>
        public Xmsl_ModuleParamHdr m_oParamHdr;
        /// <summary>
        /// Input frame size, used for raw formats
        /// </summary>
        public Xmsl_Size m_oFrameSize;
        /// <summary>
        /// Pixel format of the input frames
        /// </summary>
        public Xmsl_PixelFormat m_oPixFmt;
        /// <summary>
        /// Directory where to write the files
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 120)]
        public string m_szDir;
        /// <summary>
        /// File base name
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string m_szBaseName;
        /// <summary>
        /// Add date to file name
        /// </summary>
        public Xmsl_DateFormat m_eDateFormat;
        /// <summary>
        /// Video output file format
        /// </summary>
        public Xmsl_VideoFileFormat m_eFileFormat;
        /// <summary>
        /// Maximum time of video to write
        /// </summary>
        public uint m_uiMaxTimeSecs;
        /// <summary>
        /// Combination of options values
        /// </summary>
        public WriteFileParamFlags m_oFlags;

        /// <summary>
        /// Boxes value2 and calls the Equals override, so == compares field by field rather than by
        /// reference. Every struct in this file defines its operators this way, and each comparison
        /// therefore allocates a boxed copy.
        /// </summary>
        public static bool operator ==(Xmsl_WriteFileParam value1,
            Xmsl_WriteFileParam value2) => value1.Equals((object)value2);

        /// <summary>
        /// Defined as the negation of ==, so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(Xmsl_WriteFileParam value1,
            Xmsl_WriteFileParam value2) => !(value1 == value2);

        /// <summary>
        /// Returns false for null or for any object that is not exactly this struct type, then
        /// compares every field. The string fields use ordinary string ==, which is ordinal, so
        /// "Out" and "out" count as different.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // GetType on a boxed struct returns the struct type itself, so a boxed value of any
            // other type is rejected here before the cast below could throw.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_WriteFileParam param = (Xmsl_WriteFileParam)obj;

            // The header comparison goes through Xmsl_ModuleParamHdr's own operator, which matches
            // the private-data pointer by address, not by the data it points to.
            return this.m_oParamHdr == param.m_oParamHdr &&
                this.m_oFrameSize == param.m_oFrameSize &&
                this.m_oPixFmt == param.m_oPixFmt &&
                this.m_szDir == param.m_szDir &&
                this.m_szBaseName == param.m_szBaseName &&
                this.m_eDateFormat == param.m_eDateFormat &&
                this.m_eFileFormat == param.m_eFileFormat &&
                this.m_uiMaxTimeSecs == param.m_uiMaxTimeSecs &&
                this.m_oFlags == param.m_oFlags;
        }

        /// <summary>
        /// Folds all nine fields in declaration order, the same fields Equals checks, so equal
        /// values always hash alike. Null strings add 0 rather than throwing, so a
        /// default-initialized struct can still be hashed.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_oParamHdr.GetHashCode();

            // For int, >> is an arithmetic shift, so a negative running value shifted right by 30
            // fills with ones. For example, -1 gives -4 OR -1, which is -1, so the two halves do
            // not form a pure rotation of the bits.
            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFrameSize.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oPixFmt.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + (this.m_szDir?.GetHashCode() ?? 0);

            result = (result << 2) | (result >> (32 - 2));
            result = result + (this.m_szBaseName?.GetHashCode() ?? 0);

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_eDateFormat.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_eFileFormat.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiMaxTimeSecs.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFlags.GetHashCode();

            return result;
        }

        /// <summary>
        /// Joins three formatted pieces into one line. The directory and base name are quoted, so
        /// empty names and leading or trailing spaces stay visible in the output.
        /// </summary>
        public override string ToString() => string.Format(
            "Header = [{0}], Frame size = {1}, Pixel format = {2}, ",
            (object)this.m_oParamHdr, (object)this.m_oFrameSize,
            (object)this.m_oPixFmt) + string.Format(
                "File directory = '{0}', Base name = '{1}', Date format = {2}, ",
                (object)this.m_szDir, (object)this.m_szBaseName,
                (object)this.m_eDateFormat) + string.Format(
                    "File format = {0}, Max time = {1}s, Flags= {2}",
                    (object)this.m_eFileFormat, (object)this.m_uiMaxTimeSecs,
                    (object)this.m_oFlags);
    }

    /// <summary>
    /// External source parameters. Used with Xmsl_SetParam, XmslType_External module and XmslParam_External, and with
    /// Xmsl_CreatePlayer, XmslType_Player module.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_ExternalParam
    {
        /// <summary>
        /// Parameter block header
        /// </summary>
        public Xmsl_ModuleParamHdr m_oParamHdr;
        /// <summary>
        /// Input frame size, used for raw formats
        /// </summary>
        public Xmsl_Size m_oFrameSize;
        /// <summary>
        /// Pixel format and color space and interlaced flag, raw format
        /// </summary>
        public uint m_oRawPixelFormatAndColorSpaceAndInterlaced;
        /// <summary>
        /// Input frame rate, used for raw formats. If NULL, the rate is 30/1000 (30 FPS).
        /// </summary>
        public Xmsl_FrameRate m_oFrameRate;
        /// <summary>
        /// Callback to get next buffer
        /// </summary>
        public Xmsl_NextBufferCb m_pfnNextBufferCb;
        /// <summary>
        /// Callback user data, will be returned on callback calls
        /// </summary>
        public IntPtr m_pvUserDataCb;

        /// <summary>
        /// Low 31 bits of the packed word: pixel format in bits 0-15 plus color space in bits
        /// 16-30, without the interlaced bit. For a raw value of 0x80030005, this returns
        /// 0x00030005.
        /// </summary>
        public int m_oPixelFormatAndColorSpace
        {
            get
            {
                return (int)(this.m_oRawPixelFormatAndColorSpaceAndInterlaced &
                    0x7FFFFFFF);
            }
            set
            {
                // Keeps bit 31 from the current word and takes only the low 31 bits of value. A
                // negative value therefore cannot switch interlacing on or off through this
                // property.
                this.m_oRawPixelFormatAndColorSpaceAndInterlaced =
                    (uint)(((int)this.m_oRawPixelFormatAndColorSpaceAndInterlaced
                        & unchecked((int)0x80000000)) | (value &
                            unchecked((int)0x7FFFFFFF)));
            }
        }

        /// <summary>
        /// Reads bits 0-15 only, so the 0x80030005 example yields format 5, whatever the color
        /// space and interlace bits hold.
        /// </summary>
        public Xmsl_PixelFormat m_oPixFmt
        {
            get
            {
                return (Xmsl_PixelFormat)(int)(this.m_oRawPixelFormatAndColorSpaceAndInterlaced
                    & 0xFFFFU);
            }
            set
            {
                // Clears the low 16 bits and ORs in the new format, leaving color space and
                // interlacing intact. Setting 7 on 0x80030005 gives 0x80030007. Format values
                // above 0xFFFF lose their high bits.
                this.m_oRawPixelFormatAndColorSpaceAndInterlaced =
                    (this.m_oRawPixelFormatAndColorSpaceAndInterlaced & 0xFFFF0000U)
                    | ((uint)value & 0xFFFFU);
            }
        }

        /// <summary>
        /// Takes bits 16-30 and shifts them down, so 0x80030005 gives 3. Bit 31 is masked off
        /// before the shift, so the interlaced flag never appears in the color space.
        /// </summary>
        public Xmsl_ColorSpace m_eColSpace
        {
            get =>
                (Xmsl_ColorSpace)(int)((this.m_oRawPixelFormatAndColorSpaceAndInterlaced & 0x7FFF0000) >> 16);
            set
            {
                // The 0x8000FFFF mask keeps the interlaced bit and the pixel format. Only the low
                // 15 bits of value are stored, at bits 16-30, so larger values lose their high
                // bits.
                this.m_oRawPixelFormatAndColorSpaceAndInterlaced =
                    (this.m_oRawPixelFormatAndColorSpaceAndInterlaced & 0x8000FFFFU)
                    | (((uint)value & 0x7FFFU) << 16);
            }
        }

        /// <summary>
        /// Tests bit 31 through a signed cast, where that bit is the sign. Any word with it set,
        /// such as 0x80030005, reports true.
        /// </summary>
        public bool m_bInterlaced
        {
            get =>
                ((int)this.m_oRawPixelFormatAndColorSpaceAndInterlaced & unchecked((int)0x80000000)) != 0;
            set
            {
                // Sets or clears only bit 31, where 2147483648 is 0x80000000, and preserves the
                // pixel format and color space.
                this.m_oRawPixelFormatAndColorSpaceAndInterlaced = value ?
                    (this.m_oRawPixelFormatAndColorSpaceAndInterlaced |
                        2147483648U) : (this.m_oRawPixelFormatAndColorSpaceAndInterlaced &
                            0x7FFFFFFFU);
            }
        }

        public static bool operator ==(Xmsl_ExternalParam value1,
            Xmsl_ExternalParam value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_ExternalParam value1,
            Xmsl_ExternalParam value2) => !(value1 == value2);

        /// <summary>
        /// Same null and exact-type checks as the other blocks, then a field comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_ExternalParam param = (Xmsl_ExternalParam)obj;

            // Compares the header, the packed word, size, rate and user-data pointer. Comparing
            // the packed word covers pixel format, color space and interlacing at once. The
            // next-buffer callback takes no part in this comparison.
            return this.m_oParamHdr == param.m_oParamHdr &&
                this.m_oRawPixelFormatAndColorSpaceAndInterlaced ==
                    param.m_oRawPixelFormatAndColorSpaceAndInterlaced &&
                this.m_oFrameSize == param.m_oFrameSize &&
                this.m_oFrameRate == param.m_oFrameRate &&
                this.m_pvUserDataCb == param.m_pvUserDataCb;
        }

        /// <summary>
        /// Folds the header, size, packed word and rate, which are a subset of what Equals checks,
        /// so equal values still get equal hashes. The user-data pointer affects equality but not
        /// the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_oParamHdr.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFrameSize.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oRawPixelFormatAndColorSpaceAndInterlaced.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFrameRate.GetHashCode();

            return result;
        }

        /// <summary>
        /// Prints the unpacked pixel format, color space and interlaced flag through the properties
        /// instead of the raw word. The callback and user data are left out of the text.
        /// </summary>
        public override string ToString() => string.Format(
            "Header = [{0}], Frame size = {1}, Pixel format = {2}, ",
            (object)this.m_oParamHdr, (object)this.m_oFrameSize,
            (object)this.m_oPixFmt) + string.Format(
                "Color Space = {0}, Interlaced = {1}, Frame rate = {2}",
                (object)this.m_eColSpace, (object)this.m_bInterlaced,
                (object)this.m_oFrameRate);
    }

    /// <summary>
    /// External audio source parameters. Used with Xmsl_SetParam, XmslType_ExternalAudio module and XmslParam_ExternalAudio, and with
    /// Xmsl_CreatePlayer, XmslType_Player module.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_ExternalAudioParam
    {
        /// <summary>
        /// Parameter block header
        /// </summary>
        public Xmsl_ModuleParamHdr m_oParamHdr;
        /// <summary>
        /// Input audio buffer format. For PCM formats the lower byte specifies the number of bits per sample;
        /// the 3 next bits specify the number of channels and bit 12, if this bit is set, the number of bits must be at
        /// least 16 (or 24/32) bits and the samples are sent as is to the audio  encoder/writer (for example
        /// -23040 = 16 bits + (1280 = left) => dual mono).
        /// </summary>
        public Xmsl_AudioFormat m_eAudioFormat;
        /// <summary>
        /// Maximum samples, per channel, per buffer.
        /// </summary>
        public uint m_uiSamplesPerBuffer;
        /// <summary>
        /// Callback to get next buffer
        /// </summary>
        public Xmsl_NextBufferCb m_pfnNextBufferCb;
        /// <summary>
        /// Callback user data, will be returned on callback calls
        /// </summary>
        public IntPtr m_pvUserDataCb;

        public static bool operator ==(Xmsl_ExternalAudioParam value1,
            Xmsl_ExternalAudioParam value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_ExternalAudioParam value1,
            Xmsl_ExternalAudioParam value2) => !(value1 == value2);

        /// <summary>
        /// Same null and exact-type guard as the other blocks before the cast.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_ExternalAudioParam param = (Xmsl_ExternalAudioParam)obj;

            // Unlike the video external block, this comparison includes the callback, so two audio
            // blocks that differ only in their callback are unequal.
            return this.m_oParamHdr == param.m_oParamHdr &&
                this.m_eAudioFormat == param.m_eAudioFormat &&
                this.m_uiSamplesPerBuffer == param.m_uiSamplesPerBuffer &&
                this.m_pfnNextBufferCb == param.m_pfnNextBufferCb &&
                this.m_pvUserDataCb == param.m_pvUserDataCb;
        }

        /// <summary>
        /// Folds every field that Equals compares, in declaration order, so the hash and equality
        /// stay in step.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_oParamHdr.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_eAudioFormat.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiSamplesPerBuffer.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            // A null callback adds 0, so a block without a callback can still be hashed.
            result = result + (this.m_pfnNextBufferCb?.GetHashCode() ?? 0);

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_pvUserDataCb.GetHashCode();

            return result;
        }

        /// <summary>
        /// Prints only the header, format and samples per buffer; the callback and user data do not
        /// appear.
        /// </summary>
        public override string ToString() => string.Format(
            "Header = [{0}], Audio Format = {1}, ",
            (object)this.m_oParamHdr, (object)this.m_eAudioFormat) +
                string.Format(
                    "Sample Per Buffer = {0}",
                    (object)this.m_uiSamplesPerBuffer);
    }

    /// <summary>
    /// Compositor parameters, used by  Xmsl_SetParam with param_type XmslParam_Compositor
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_CompositorParam
    {
        /// <summary>
        /// Parameter block header
        /// </summary>
        public Xmsl_ModuleParamHdr m_oParamHdr;
        /// <summary>
        /// Output Frame size
        /// </summary>
        public Xmsl_Size m_oFrameSize;
        /// <summary>
        /// Output pixel format and interlaced flag, if bit 31 is 1, output will be interlaced
        /// </summary>
        public uint m_oRawPixFmtAndInterlaced;
        /// <summary>
        /// Output frame rate, use  Xmsl_MakeRate to generate the needed value
        /// </summary>
        public Xmsl_FrameRate m_oFrameRate;
        /// <summary>
        /// Background color, if active layers are less than maximum allowed layers,
        /// the color is used to fill gaps left by not used layers
        /// </summary>
        public Xmsl_ArgbPixel m_oBkColor;

        /// <summary>
        /// Here the pixel format spans all low 31 bits, unlike the 16-bit field in the external
        /// block. A raw value of 0x80000010 gives 0x10.
        /// </summary>
        public Xmsl_PixelFormat m_oPixFmt
        {
            get
            {
                return (Xmsl_PixelFormat)(int)(this.m_oRawPixFmtAndInterlaced &
                    0x7FFFFFFF);
            }
            set
            {
                // Preserves bit 31 and stores value's low 31 bits, so assigning a format never
                // changes interlacing.
                this.m_oRawPixFmtAndInterlaced =
                    (this.m_oRawPixFmtAndInterlaced & 0x80000000U) |
                        ((uint)value & 0x7FFFFFFFU);
            }
        }

        public bool m_bInterlaced
        {
            // Bit 31 is the sign bit of the signed cast, so the flag is set exactly when that cast
            // is negative.
            get =>
                ((int)this.m_oRawPixFmtAndInterlaced & unchecked((int)0x80000000)) != 0;
            set
            {
                // unchecked((uint)-2147483648) is 0x80000000, the same bit 31 the getter tests.
                // Passing false clears just that bit and keeps the format.
                this.m_oRawPixFmtAndInterlaced = value ?
                    (this.m_oRawPixFmtAndInterlaced |
                        unchecked((uint)-2147483648)) :
                    (this.m_oRawPixFmtAndInterlaced &
                        0x7FFFFFFFU);
            }
        }

        public static bool operator ==(Xmsl_CompositorParam value1,
            Xmsl_CompositorParam value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_CompositorParam value1,
            Xmsl_CompositorParam value2) => !(value1 == value2);

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_CompositorParam param = (Xmsl_CompositorParam)obj;

            // Compares the same five fields that GetHashCode folds, in a different order; the
            // order has no effect on equality.
            return this.m_oParamHdr == param.m_oParamHdr &&
                this.m_oBkColor == param.m_oBkColor &&
                this.m_oRawPixFmtAndInterlaced == param.m_oRawPixFmtAndInterlaced &&
                this.m_oFrameRate == param.m_oFrameRate &&
                this.m_oFrameSize == param.m_oFrameSize;
        }

        /// <summary>
        /// Field order here fixes the hash: header, background color, packed word, rate, then size.
        /// Reordering the steps changes every hash value, even though equality would stay the same.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_oParamHdr.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oBkColor.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oRawPixFmtAndInterlaced.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFrameRate.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oFrameSize.GetHashCode();

            return result;
        }

        /// <summary>
        /// Prints format and interlacing through the properties, so the text shows the two parts
        /// separately rather than the packed word.
        /// </summary>
        public override string ToString() => string.Format(
            "Header = [{0}], Frame size = {1}, Pixel format = {2}, ",
            (object)this.m_oParamHdr, (object)this.m_oFrameSize,
            (object)this.m_oPixFmt) + string.Format(
                "Interlaced = {0}, Frame rate = {1}, Background color = {2}",
                (object)this.m_bInterlaced, (object)this.m_oFrameRate,
                (object)this.m_oBkColor);
    }

    /// <summary>
    /// Extended compositor parameters, used when  CompositorExActiveParams.m_bLowLatency  value is present in
    /// TXmsl_CompositorParamEx.m_uiActiveParams used by  Xmsl_SetParam with param_type XmslParam_CompositorEx
    /// </summary>
    /// <remarks>
    /// Low latency is implemented creating a thread for each slice, however care should be taken not to activate
    /// low latency on systems with limited resources because it may hinder performance.
    /// Different parts of the video can be in different slices and, because of that, the usage of low latency must
    /// be decided by the application where the library is embedded. It is useful to interpolate graphics.
    /// The maximum of output rows per slice is counted to select the value*power of 2, for example: 3 slices, -> 4
    /// slices Use different threads to combine.
    /// When low latency is not used, only one thread is used to combine all layers.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_CompositorExLowLatency
    {
        /// <summary>
        /// Number of slices to use, range 0,1-10 if value is 0,1 this mode is not active, same as when not reported
        /// </summary>
        public uint m_uiSliceCount;

        public static bool operator ==(Xmsl_CompositorExLowLatency value1,
            Xmsl_CompositorExLowLatency value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_CompositorExLowLatency value1,
            Xmsl_CompositorExLowLatency value2) =>
            !(value1 == value2);

        /// <summary>
        /// Only the slice count takes part, so equality, hash and text all depend on that one
        /// value. A count of 0 and a count of 1 are unequal here, because this struct applies no
        /// rule that treats them alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_CompositorExLowLatency compositorExLowLatency =
                (Xmsl_CompositorExLowLatency)obj;

            return this.m_uiSliceCount == compositorExLowLatency.m_uiSliceCount;
        }

        public override int GetHashCode() => this.m_uiSliceCount.GetHashCode();

        public override string ToString() => string.Format("Slice count = {0}",
            (object)this.m_uiSliceCount);
    }

    /// <summary>
    /// Compositor parameters, used by  Xmsl_SetParam with param_type XmslParam_CompositorEx
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_CompositorParamEx
    {
        /// <summary>
        /// Extended data with valid data
        /// </summary>
        public CompositorExActiveParams m_uiActiveParams;
        /// <summary>
        /// Low latency options, extended data
        /// </summary>
        public Xmsl_CompositorExLowLatency m_oLowLatency;

        public static bool operator ==(Xmsl_CompositorParamEx value1,
            Xmsl_CompositorParamEx value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_CompositorParamEx value1,
            Xmsl_CompositorParamEx value2) => !(value1 == value2);

        /// <summary>
        /// Guards against null and other types, like every Equals in this file.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_CompositorParamEx param = (Xmsl_CompositorParamEx)obj;
            // The active sets must match exactly before anything else is compared.
            bool flag = this.m_uiActiveParams == param.m_uiActiveParams;
            // The low-latency block is compared only when its bit is set. Two values with the bit
            // clear are equal even if one stores 4 slices and the other 8.
            if (flag && this.m_uiActiveParams.HasFlag(CompositorExActiveParams.m_bLowLatency))
            {
                flag = this.m_oLowLatency == param.m_oLowLatency;
            }

            return flag;
        }

        /// <summary>
        /// Mirrors Equals: the low-latency hash is folded in only when its bit is set. Values that
        /// Equals treats as equal therefore hash the same, even with different stored slice counts.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_uiActiveParams.GetHashCode();

            if (this.m_uiActiveParams.HasFlag(CompositorExActiveParams
                .m_bLowLatency))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_oLowLatency.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// With the bit clear, the text ignores any slice count stored in the nested block and
        /// reports that no extended parameters are set.
        /// </summary>
        public override string ToString() =>
            this.m_uiActiveParams.HasFlag(CompositorExActiveParams.m_bLowLatency)
            ? string.Format("Low Latency = [{0}]", (object)this.m_oLowLatency) :
            "No extended compositor parameters specified";
    }

    /// <summary>
    /// Module creation parameters block header
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_ModuleParamHdr
    {
        /// <summary>
        /// Module type
        /// </summary>
        public Xmsl_ModuleType m_eType;
        /// <summary>
        /// Module-specific data
        /// </summary>
        public IntPtr m_pvPrivateData;

        public static bool operator ==(Xmsl_ModuleParamHdr value1,
            Xmsl_ModuleParamHdr value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_ModuleParamHdr value1,
            Xmsl_ModuleParamHdr value2) => !(value1 == value2);

        /// <summary>
        /// Returns false for null or another type; otherwise both fields must match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_ModuleParamHdr xmslModuleParamHdr =
                (Xmsl_ModuleParamHdr)obj;

            // IntPtr equality compares addresses. Two headers that point at separate copies of
            // identical private data are therefore unequal.
            return this.m_eType == xmslModuleParamHdr.m_eType &&
                this.m_pvPrivateData == xmslModuleParamHdr.m_pvPrivateData;
        }

        /// <summary>
        /// Mixes the type's hash once and adds the pointer's hash. Every parameter block that
        /// embeds this header starts its own hash from this value.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eType.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_pvPrivateData.GetHashCode();

            return result;
        }

        /// <summary>
        /// The private-data pointer is printed as a number, not followed.
        /// </summary>
        public override string ToString() => string.Format(
            "Type = {0}, Private data = {1}", (object)this.m_eType,
            (object)this.m_pvPrivateData);
    }

    /// <summary>
    /// GOP structure (I and P frames, B frames not supported)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct GOP
    {
        /// <summary>
        /// I frame interval
        /// </summary>
        public uint m_uiIFrameInterval;
        /// <summary>
        /// P frame interval, between I frames
        /// </summary>
        public uint m_uiPFrameInterval;

        public static bool operator ==(GOP value1,
            GOP value2) => value1.Equals((object)value2);

        public static bool operator !=(GOP value1,
            GOP value2) => !(value1 == value2);

        /// <summary>
        /// Both intervals must match; no flag makes either of them optional.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            GOP gop = (GOP)obj;

            return this.m_uiIFrameInterval == gop.m_uiIFrameInterval &&
                this.m_uiPFrameInterval == gop.m_uiPFrameInterval;
        }

        public override int GetHashCode()
        {
            int result = this.m_uiIFrameInterval.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiPFrameInterval.GetHashCode();

            return result;
        }

        public override string ToString() => string.Format(
            "I frame interval = {0}, P frame interval = {1}",
            (object)this.m_uiIFrameInterval, (object)this.m_uiPFrameInterval);
    }

    /// <summary>
    /// Rate control
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct RateControl
    {
        /// <summary>
        /// Rate control mode
        /// </summary>
        public Xmsl_EncodeMode m_eMode;
        /// <summary>
        /// QP = Quantization Parameter = Video Quality. 10-51
        /// </summary>
        public uint m_uiQpMin;
        /// <summary>
        /// QP = Quantization Parameter = Video Quality. 10-51
        /// </summary>
        public uint m_uiQpMax;
        /// <summary>
        /// Skip frames if rate control needs it. Should be true for real time streaming to get low
        /// latency
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool m_bSkipFrame;
        /// <summary>
        /// Maximum bitrate allowed for variable bit rate
        /// </summary>
        public uint m_uiMaxBitRate;
        /// <summary>
        /// Maximum QP in encoder buffer
        /// </summary>
        public uint m_uiMaxLatency;

        public static bool operator ==(RateControl value1,
            RateControl value2) => value1.Equals((object)value2);

        public static bool operator !=(RateControl value1,
            RateControl value2) => !(value1 == value2);

        /// <summary>
        /// This override always compares max bitrate, and compares max latency only in high-quality
        /// rate-control mode. In any other mode, two values that differ only in max latency are
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            RateControl rateControl = (RateControl)obj;
            bool flag = this.m_eMode == rateControl.m_eMode &&
                this.m_uiQpMin == rateControl.m_uiQpMin &&
                this.m_uiQpMax == rateControl.m_uiQpMax &&
                this.m_bSkipFrame == rateControl.m_bSkipFrame &&
                this.m_uiMaxBitRate == rateControl.m_uiMaxBitRate;

            // Latency is checked last, after the other fields have already matched.
            if (flag && this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
            {
                flag = this.m_uiMaxLatency == rateControl.m_uiMaxLatency;
            }

            return flag;
        }

        /// <summary>
        /// Overload for callers that know which encoding parameters are active. It is not an
        /// override: hash sets, dictionaries and == use the single-argument Equals above, not this
        /// one.
        /// </summary>
        public bool Equals(object obj,
            VideoEncodingActiveParams encodingActiveParams)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            RateControl rateControl = (RateControl)obj;
            bool flag = this.m_eMode == rateControl.m_eMode &&
                this.m_uiQpMin == rateControl.m_uiQpMin &&
                this.m_uiQpMax == rateControl.m_uiQpMax &&
                this.m_bSkipFrame == rateControl.m_bSkipFrame;

            // Max bitrate counts only when its bit is set and the CBR bit is clear. With both bits
            // set, values holding bitrates of 4000 and 8000 still compare equal.
            if (flag && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) && !encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
            {
                flag = this.m_uiMaxBitRate == rateControl.m_uiMaxBitRate;
            }

            // Max latency counts only when the mode is high quality and the latency bit is set.
            // Either condition alone is not enough.
            if (flag && this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency))
            {
                flag = this.m_uiMaxLatency == rateControl.m_uiMaxLatency;
            }

            return flag;
        }

        /// <summary>
        /// Matches the single-argument Equals: bitrate always, and latency only in high-quality
        /// mode. Equal values under that rule always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eMode.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiQpMin.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiQpMax.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_bSkipFrame.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiMaxBitRate.GetHashCode();

            if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality)
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_uiMaxLatency.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Pair to the two-argument Equals. Callers should pass the same active set to both, so
        /// that values equal under that set also hash alike.
        /// </summary>
        public int GetHashCode(VideoEncodingActiveParams encodingActiveParams)
        {
            int result = this.m_eMode.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiQpMin.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_uiQpMax.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_bSkipFrame.GetHashCode();

            // Same bitrate condition as the two-argument Equals, so a bitrate that equality
            // ignores never changes the hash.
            if (encodingActiveParams.HasFlag(VideoEncodingActiveParams
                .m_bMaxBitRate) && !encodingActiveParams
                .HasFlag(VideoEncodingActiveParams.m_bCbr))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_uiMaxBitRate.GetHashCode();
            }

            // Same latency condition as the two-argument Equals: high-quality mode plus the
            // latency bit.
            if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality &&
                encodingActiveParams.HasFlag(VideoEncodingActiveParams
                    .m_bMaxLatency))
            {
                result = (result << 2) | (result >> (32 - 2));
                result = result + this.m_uiMaxLatency.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// The plain form always prints max bitrate and never prints max latency, whatever the
        /// mode.
        /// </summary>
        public override string ToString() => string.Format(
            "Rate control mode = {0}, QP min = {1}, QP max = {2}, ",
            (object)this.m_eMode, (object)this.m_uiQpMin, (object)this.m_uiQpMax) +
                string.Format(
                    "Skip frames = {0}, Max bitrate = {1}",
                    (object)this.m_bSkipFrame, (object)this.m_uiMaxBitRate);

        /// <summary>
        /// Appends bitrate and latency under the same conditions the two-argument Equals uses, so
        /// the text shows only the fields that comparison considers.
        /// </summary>
        public string ToString(VideoEncodingActiveParams encodingActiveParams)
        {
            string result = string.Format(
            "Rate control mode = {0}, QP min = {1}, QP max = {2}, ",
            (object)this.m_eMode, (object)this.m_uiQpMin, (object)this.m_uiQpMax) +
                string.Format(
                    "Skip frames = {0}",
                    (object)this.m_bSkipFrame);

            if (encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxBitRate) && !encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bCbr))
            {
                result += ", Max bitrate = " + this.m_uiMaxBitRate.ToString();
            }
            
            // Latency is appended only for high-quality mode with its bit set, after the bitrate
            // part.
            if (this.m_eMode == Xmsl_EncodeMode.XmslEncMode_RateCtlHiQuality && encodingActiveParams.HasFlag(VideoEncodingActiveParams.m_bMaxLatency)) 
            {
                result += ", Max latency = " + this.m_uiMaxLatency.ToString();
            }

            return result;
        }
    }

    /// <summary>
    /// Typed version of XmslDeviceDisplayParamEx, for Device module only
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_DisplayParamExTyped
    {
        /// <summary>
        /// Must be XmslType_Device (2)
        /// </summary>
        public Xmsl_ModuleType m_eType;
        /// <summary>
        /// Current device extended parameters, see XmslDeviceDisplayParamEx for information
        /// </summary>
        public Xmsl_DisplayParamEx m_oDisplayParamEx;

        public static bool operator ==(Xmsl_DisplayParamExTyped value1,
            Xmsl_DisplayParamExTyped value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_DisplayParamExTyped value1,
            Xmsl_DisplayParamExTyped value2) => !(value1 == value2);

        /// <summary>
        /// Guards against null and other types before comparing the tag and the nested block.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_DisplayParamExTyped displayParamExTyped =
                (Xmsl_DisplayParamExTyped)obj;

            // After matching the type tag, equality is delegated to the nested display block's own
            // == operator.
            return this.m_eType == displayParamExTyped.m_eType && this.m_oDisplayParamEx == displayParamExTyped.m_oDisplayParamEx;
        }

        /// <summary>
        /// Type tag first, then the nested block's hash, folded with the same mix step.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eType.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oDisplayParamEx.GetHashCode();

            return result;
        }

        /// <summary>
        /// Wraps the nested block's text in brackets after the type.
        /// </summary>
        public override string ToString() => string.Format("Type = {0}, [{1}]",
            (object)this.m_eType, (object)this.m_oDisplayParamEx);
    }

    /// <summary>
    /// Typed version of XmslCompositorParamEx, for Compositor module only
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_CompositorParamExTyped
    {
        /// <summary>
        /// Must be XmslType_Compositor (43)
        /// </summary>
        public Xmsl_ModuleType m_eType;
        /// <summary>
        /// Current compositor extended parameters, see XmslCompositorParamEx for information
        /// </summary>
        public Xmsl_CompositorParamEx m_oCompositorParamEx;

        public static bool operator ==(Xmsl_CompositorParamExTyped value1,
            Xmsl_CompositorParamExTyped value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_CompositorParamExTyped value1,
            Xmsl_CompositorParamExTyped value2) => !(value1 == value2);

        /// <summary>
        /// Same null and exact-type guard as the other typed wrappers.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_CompositorParamExTyped compositorParamExTyped =
                (Xmsl_CompositorParamExTyped)obj;

            // The nested comparison goes through Xmsl_CompositorParamEx, which ignores the
            // low-latency block when its bit is clear. That rule carries up to this wrapper.
            return this.m_eType == compositorParamExTyped.m_eType && this.m_oCompositorParamEx == compositorParamExTyped.m_oCompositorParamEx;
        }

        /// <summary>
        /// The nested hash follows the same active-bit rule, so equal wrappers keep equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eType.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oCompositorParamEx.GetHashCode();

            return result;
        }

        public override string ToString() => string.Format("Type = {0}, [{1}]",
            (object)this.m_eType, (object)this.m_oCompositorParamEx);
    }

    /// <summary>
    /// Typed version of XmslNetServerParamEx, for Net server module only
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Xmsl_NetServerParamExTyped
    {
        /// <summary>
        /// Must be XmslType_Server (4)
        /// </summary>
        public Xmsl_ModuleType m_eType;
        /// <summary>
        /// Current net server extended parameters, see XmslNetServerParamEx for information
        /// </summary>
        public Xmsl_NetServerParamEx m_oNetServerParamEx;

        public static bool operator ==(Xmsl_NetServerParamExTyped value1,
            Xmsl_NetServerParamExTyped value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_NetServerParamExTyped value1,
            Xmsl_NetServerParamExTyped value2) => !(value1 == value2);

        /// <summary>
        /// Returns false for null or another type before comparing.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_NetServerParamExTyped serverParamExTyped =
                (Xmsl_NetServerParamExTyped)obj;

            // Compares the tag, then the nested net server block with its == operator.
            return this.m_eType == serverParamExTyped.m_eType && this.m_oNetServerParamEx == serverParamExTyped.m_oNetServerParamEx;
        }

        /// <summary>
        /// The nested hash comes from the net server block's GetHashCode above, which ignores
        /// fields whose active bit is clear.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eType.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oNetServerParamEx.GetHashCode();

            return result;
        }

        /// <summary>
        /// The nested text comes from the net server ToString above, so only active fields appear
        /// inside the brackets.
        /// </summary>
        public override string ToString() => string.Format("Type = {0}, [{1}]",
            (object)this.m_eType, (object)this.m_oNetServerParamEx);
    }

    /// <summary>
    /// Typed version of XmslDeviceAudioCaptureParamEx, for Device module only
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public partial struct Xmsl_AudioCaptureParamExTyped
    {
        /// <summary>
        /// Must be XmslType_Device (2)
        /// </summary>
        public Xmsl_ModuleType m_eType;
        /// <summary>
        /// Current device audio capture extended parameters, see XmslDeviceAudioCaptureParamEx for information
        /// </summary>
        public Xmsl_AudioCaptureParamEx m_oAudioCaptureParamEx;

        public static bool operator ==(Xmsl_AudioCaptureParamExTyped value1,
            Xmsl_AudioCaptureParamExTyped value2) => value1.Equals((object)value2);

        public static bool operator !=(Xmsl_AudioCaptureParamExTyped value1,
            Xmsl_AudioCaptureParamExTyped value2) => !(value1 == value2);

        /// <summary>
        /// Same null and exact-type guard as the other wrappers.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            Xmsl_AudioCaptureParamExTyped audioCaptureParamExTyped =
                (Xmsl_AudioCaptureParamExTyped)obj;

            // Both the type tag and the nested audio capture block must match through their ==
            // operators.
            return this.m_eType == audioCaptureParamExTyped.m_eType &&
                this.m_oAudioCaptureParamEx == audioCaptureParamExTyped.m_oAudioCaptureParamEx;
        }

        /// <summary>
        /// Same two-step fold as the other typed wrappers: the tag's hash, mixed once, plus the
        /// nested block's hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = this.m_eType.GetHashCode();

            result = (result << 2) | (result >> (32 - 2));
            result = result + this.m_oAudioCaptureParamEx.GetHashCode();

            return result;
        }
    }
}
