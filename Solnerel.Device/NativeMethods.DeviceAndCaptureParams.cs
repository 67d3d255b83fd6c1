/*
 * Gives native interop structs for device, capture and encoding parameters value equality, hash
 * codes and readable text. The audio encoding and audio capture structs compare some fields only
 * when a flag or another field says they are in use. Their hash codes skip the same fields, so
 * values that compare equal also hash alike. The channel map keeps two fixed 16-byte buffers
 * behind properties that check and copy the data. Each == operator shown here calls Equals, and
 * each hash is built by shifting the running value and adding the next field's hash. Field order
 * and the MarshalAs sizes set the native layout, so reordering or resizing fields changes what the
 * native side reads.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        public partial struct Xmsl_AudioEncodingParam
        {
            /// <summary>
            /// Two encoding parameter sets are equal when, for each of the six optional settings,
            /// both mark it active or both mark it inactive, and every active setting holds the
            /// same value. Settings whose flag is clear are ignored, so their leftover values do
            /// not matter.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_AudioEncodingParam other = (Xmsl_AudioEncodingParam)obj;
                // The presence of the flag is compared before the value. This way a setting that
                // is active on one side and inactive on the other counts as a difference, even if
                // the stored numbers happen to match.
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) && m_uiBitRate != other.m_uiBitRate)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) && m_eProfile != other.m_eProfile)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) && m_eQualityLevel != other.m_eQualityLevel)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) && m_eStreamFormat != other.m_eStreamFormat)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) && m_bUseTns != other.m_bUseTns)
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) != other.m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) && m_uiMaxLatency != other.m_uiMaxLatency)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// The hash starts from the whole active-flags value, then mixes in each setting's hash
            /// only when that setting's flag is set. A setting whose flag is clear adds 0, matching
            /// Equals, which ignores inactive values.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiActiveParams.GetHashCode();
                // Each step shifts the running hash left by two, ORs in its top bits moved down,
                // and adds the next part. For example, with hash 5 and an inactive bit rate: 5 <<
                // 2 is 20, 5 >> 30 is 0, so the hash becomes 20 + 0 = 20.
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate) ? m_uiBitRate.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile) ? m_eProfile.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel) ? m_eQualityLevel.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat) ? m_eStreamFormat.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns) ? m_bUseTns.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency) ? m_uiMaxLatency.GetHashCode() : 0);
                return hash;
            }

            /// <summary>
            /// Prints every setting, including inactive ones, so a value shown here may be one that
            /// Equals ignores.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Bitrate = {0}, Profile = {1}, Quality = {2}, StreamFormat = {3}, UseTNS = {4}, MaxLatency = {5}",
                    m_uiBitRate, m_eProfile, m_eQualityLevel, m_eStreamFormat, m_bUseTns, m_uiMaxLatency);
            }
        }

        /// <summary>
        /// Audio channel map passed to native code as two fixed 16-byte tables plus a 16-bit field.
        /// The tables sit behind properties that hand out and take in copies, so a caller never
        /// holds a reference to the struct's own buffers.
        /// </summary>
        [Serializable]
        public struct Xmsl_AudioChannelMap
        {
            /// <summary>
            /// ByValArray with SizeConst 16 embeds the array inline in the native struct. The
            /// setters and the constructor keep the buffer at exactly 16 bytes to fill that space.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] m_aoDstTrackInfoValues;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] m_aoSrcChannelMapsValues;
            private ushort m_flActiveSrcChannelMapValue;

            /// <summary>
            /// Always allocates fresh 16-byte buffers and copies at most 16 bytes from each
            /// argument. A null argument leaves its table all zeros. For example, a 4-byte input
            /// fills slots 0 to 3 and leaves slots 4 to 15 at 0, while a 20-byte input keeps only
            /// its first 16 bytes.
            /// </summary>
            private Xmsl_AudioChannelMap(byte[] aoDstTrackInfoValues, byte[] aoSrcChannelMapsValues, ushort flActiveSrcChannelMapValue)
            {
                m_aoDstTrackInfoValues = new byte[16];
                m_aoSrcChannelMapsValues = new byte[16];
                if (aoDstTrackInfoValues != null)
                {
                    Array.Copy(aoDstTrackInfoValues, m_aoDstTrackInfoValues, Math.Min(aoDstTrackInfoValues.Length, m_aoDstTrackInfoValues.Length));
                }
                if (aoSrcChannelMapsValues != null)
                {
                    Array.Copy(aoSrcChannelMapsValues, m_aoSrcChannelMapsValues, Math.Min(aoSrcChannelMapsValues.Length, m_aoSrcChannelMapsValues.Length));
                }
                m_flActiveSrcChannelMapValue = flActiveSrcChannelMapValue;
            }

            /// <summary>
            /// Returns a copy, so changing the returned array does not change the struct; assign it
            /// back through the setter instead. On a default-constructed struct, whose buffer is
            /// null, this returns null.
            /// </summary>
            public byte[] m_aoDstTrackInfo
            {
                get
                {
                    return m_aoDstTrackInfoValues?.Clone() as byte[];
                }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    // A length other than 16 is rejected instead of padded, unlike the private
                    // constructor.
                    if (value.Length != 16)
                    {
                        throw new ArgumentException("value needs to be an array of 16 elements.");
                    }
                    // Each entry must be between 0 and 32. A table with any byte of 33 or more
                    // throws before the stored buffer is touched.
                    if (value.Any(i => i > 32))
                    {
                        throw new ArgumentOutOfRangeException("value", string.Format("All value need to be smaller or equal to {0}", 32));
                    }
                    // The buffer is replaced by a fresh copy, so copies of this struct made
                    // earlier keep their own bytes.
                    m_aoDstTrackInfoValues = (byte[])value.Clone();
                }
            }

            /// <summary>
            /// Same copy-in and copy-out rules as the destination table, but with only the length
            /// check: any byte value from 0 to 255 is accepted.
            /// </summary>
            public byte[] m_aoSrcChannelMaps
            {
                get
                {
                    return m_aoSrcChannelMapsValues?.Clone() as byte[];
                }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    if (value.Length != 16)
                    {
                        throw new ArgumentException("value needs to be an array of 16 elements.");
                    }
                    m_aoSrcChannelMapsValues = (byte[])value.Clone();
                }
            }

            /// <summary>
            /// Plain pass-through with no validation. ToString prints it as four hexadecimal
            /// digits.
            /// </summary>
            public ushort m_flActiveSrcChannelMap
            {
                get
                {
                    return m_flActiveSrcChannelMapValue;
                }
                set
                {
                    m_flActiveSrcChannelMapValue = value;
                }
            }

            /// <summary>
            /// Both operators go through Equals, so they compare table contents, not buffer
            /// references.
            /// </summary>
            public static bool operator ==(Xmsl_AudioChannelMap value1, Xmsl_AudioChannelMap value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioChannelMap value1, Xmsl_AudioChannelMap value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Compares the 16-bit active map first, then each table. Either step can set the
            /// result to false, and a false result skips the later table comparisons.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_AudioChannelMap other = (Xmsl_AudioChannelMap)obj;
                bool result = m_flActiveSrcChannelMapValue == other.m_flActiveSrcChannelMapValue;
                if (result)
                {
                    // A null table and a non-null table are never equal. So a default-constructed
                    // struct, whose tables are null, does not equal Default, whose tables are
                    // zero-filled, even though both hold no data.
                    if ((m_aoDstTrackInfoValues == null) != (other.m_aoDstTrackInfoValues == null))
                    {
                        result = false;
                    }
                    else if (m_aoDstTrackInfoValues != null)
                    {
                        result = m_aoDstTrackInfoValues.SequenceEqual(other.m_aoDstTrackInfoValues);
                    }
                }
                if (result)
                {
                    if ((m_aoSrcChannelMapsValues == null) != (other.m_aoSrcChannelMapsValues == null))
                    {
                        result = false;
                    }
                    else if (m_aoSrcChannelMapsValues != null)
                    {
                        result = m_aoSrcChannelMapsValues.SequenceEqual(other.m_aoSrcChannelMapsValues);
                    }
                }
                return result;
            }

            /// <summary>
            /// Walks every byte of both tables after the active map, skipping a table that is null.
            /// For an active map of 0 with all-zero tables, every step gives 0, so the hash is 0.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_flActiveSrcChannelMapValue.GetHashCode();
                if (m_aoDstTrackInfoValues != null)
                {
                    for (int i = 0; i < m_aoDstTrackInfoValues.Length; i++)
                    {
                        hash = (hash << 2 | hash >> 30) + m_aoDstTrackInfoValues[i].GetHashCode();
                    }
                }
                if (m_aoSrcChannelMapsValues != null)
                {
                    for (int i = 0; i < m_aoSrcChannelMapsValues.Length; i++)
                    {
                        hash = (hash << 2 | hash >> 30) + m_aoSrcChannelMapsValues[i].GetHashCode();
                    }
                }
                return hash;
            }

            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();
                // The X4 format pads the active map to four hexadecimal digits; for example, 3
                // prints as 0003.
                builder.AppendLine(string.Format("{0}={1:X4}", "m_flActiveSrcChannelMap", m_flActiveSrcChannelMap));
                builder.AppendLine("m_aoDstTrackInfo=");
                builder.AppendLine("{");
                if (m_aoDstTrackInfoValues != null)
                {
                    for (int i = 0; i < m_aoDstTrackInfoValues.Length; i++)
                    {
                        // Each destination entry is printed with a two-digit index, from [00] to
                        // [15].
                        builder.AppendLine(string.Format("    [{0:D2}]m_uiChannelCount = {1}", i, m_aoDstTrackInfoValues[i]));
                    }
                }
                builder.AppendLine("}");
                builder.AppendLine("m_aoSrcChannelMaps=");
                builder.AppendLine("{");
                if (m_aoSrcChannelMapsValues != null)
                {
                    for (int i = 0; i < m_aoSrcChannelMapsValues.Length; i++)
                    {
                        // Each source byte is split into halves: the low four bits are printed as
                        // Track and the high four bits as Channel. For example, byte 0x21 prints
                        // as Track=1 Channel=2.
                        builder.AppendLine(string.Format("    [{0:D2}]Track={1} ", i, m_aoSrcChannelMapsValues[i] & 15) + string.Format("Channel={0}", m_aoSrcChannelMapsValues[i] >> 4));
                    }
                }
                builder.AppendLine("}");
                return builder.ToString();
            }

            /// <summary>
            /// Shared instance built through the private constructor, with zero-filled 16-byte
            /// tables and an active map of 0.
            /// </summary>
            public static Xmsl_AudioChannelMap Default = new Xmsl_AudioChannelMap(new byte[16], new byte[16], 0);
        }

        /// <summary>
        /// One thermometer record as laid out in the native device info table. It is compared field
        /// by field by value.
        /// </summary>
        [Serializable]
        public struct Xmsl_ThermometerInfo
        {
            public Xmsl_SubDeviceType m_eSubDeviceType;
            public uint m_uiThermometerId;
            /// <summary>
            /// ByValTStr with SizeConst 16 gives a fixed 16-character inline buffer that includes
            /// the terminator, so at most 15 characters reach native code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string m_szName;

            public static bool operator ==(Xmsl_ThermometerInfo value1, Xmsl_ThermometerInfo value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_ThermometerInfo value1, Xmsl_ThermometerInfo value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_ThermometerInfo other = (Xmsl_ThermometerInfo)obj;
                // The string == operator compares ordinally, and two null names count as equal.
                return m_eSubDeviceType == other.m_eSubDeviceType && m_uiThermometerId == other.m_uiThermometerId && m_szName == other.m_szName;
            }

            public override int GetHashCode()
            {
                int hash = m_eSubDeviceType.GetHashCode();
                // A null name adds 0, so it hashes the same way it compares: equal to another null
                // name.
                hash = (hash << 2 | hash >> 30) + (m_szName != null ? m_szName.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + m_uiThermometerId.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Thermometer ID = {0}, Type = {1}, Name = {2}", m_uiThermometerId, m_eSubDeviceType, m_szName);
            }
        }

        /// <summary>
        /// Device description filled by native code. It holds identity, revision, memory and port
        /// counts, plus up to eight thermometer records, of which m_uiThermometerCount is the
        /// number that Equals, GetHashCode and ToString use.
        /// </summary>
        [Serializable]
        public struct Xmsl_DeviceInfo
        {
            public ushort m_uiDeviceId;
            public ushort m_uiVendorId;
            public uint m_uiSubSystemId;
            public uint m_uiAsicRev;
            public uint m_uiPcbRev;
            /// <summary>
            /// Each of these strings occupies a fixed 64-character inline buffer, terminator
            /// included.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szProductName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szSerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szPcbNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szFirmwareVersion;
            /// <summary>
            /// UnmanagedType.Bool marshals as a 4-byte Win32 BOOL, not a single byte. This keeps
            /// the offsets of the fields that follow aligned with the native struct.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bSysProcessorOnBoard;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bSysProcessorOnPrimaryBus;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bExtProcessorAvailable;
            public uint m_uiLocalMemorySize;
            public uint m_uiSystemMemorySize;
            public uint m_uiMaxApertureSize;
            public uint m_uiChipCount;
            public uint m_uiChipIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string m_szPinsReleaseDate;
            public uint m_uiVinCount;
            public uint m_uiVinPassthroughCount;
            public uint m_uiVoutCount;
            public uint m_uiOnBoardVoutCount;
            public uint m_uiAinCount;
            public uint m_uiAoutCount;
            public uint m_uiThermometerCount;
            /// <summary>
            /// Fixed inline table of eight thermometer records. Native marshalling needs an array
            /// of that size here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Xmsl_ThermometerInfo[] m_aoThermoInfo;

            public static bool operator ==(Xmsl_DeviceInfo value1, Xmsl_DeviceInfo value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_DeviceInfo value1, Xmsl_DeviceInfo value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_DeviceInfo other = (Xmsl_DeviceInfo)obj;
                // Every scalar and string field must match, including the thermometer count,
                // before the thermometer table is looked at.
                bool result = m_uiDeviceId == other.m_uiDeviceId && m_uiVendorId == other.m_uiVendorId && m_uiSubSystemId == other.m_uiSubSystemId && m_uiAsicRev == other.m_uiAsicRev && m_uiPcbRev == other.m_uiPcbRev && m_szProductName == other.m_szProductName && m_szSerialNumber == other.m_szSerialNumber && m_szPcbNumber == other.m_szPcbNumber && m_szFirmwareVersion == other.m_szFirmwareVersion && m_bSysProcessorOnBoard == other.m_bSysProcessorOnBoard && m_bSysProcessorOnPrimaryBus == other.m_bSysProcessorOnPrimaryBus && m_bExtProcessorAvailable == other.m_bExtProcessorAvailable && m_uiLocalMemorySize == other.m_uiLocalMemorySize && m_uiSystemMemorySize == other.m_uiSystemMemorySize && m_uiMaxApertureSize == other.m_uiMaxApertureSize && m_uiChipCount == other.m_uiChipCount && m_uiChipIndex == other.m_uiChipIndex && m_szPinsReleaseDate == other.m_szPinsReleaseDate && m_uiVinCount == other.m_uiVinCount && m_uiVinPassthroughCount == other.m_uiVinPassthroughCount && m_uiVoutCount == other.m_uiVoutCount && m_uiOnBoardVoutCount == other.m_uiOnBoardVoutCount && m_uiAinCount == other.m_uiAinCount && m_uiAoutCount == other.m_uiAoutCount && m_uiThermometerCount == other.m_uiThermometerCount;
                // The tables are compared only when the count is above zero. When it is, both
                // arrays must be non-null, or SequenceEqual throws ArgumentNullException.
                if (result && m_uiThermometerCount > 0u)
                {
                    // SequenceEqual compares the whole arrays, including entries past
                    // m_uiThermometerCount, using the thermometer struct's Equals.
                    result = m_aoThermoInfo.SequenceEqual(other.m_aoThermoInfo);
                }
                return result;
            }

            public override int GetHashCode()
            {
                int hash = m_uiDeviceId.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiVendorId.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiSubSystemId.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiAsicRev.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiPcbRev.GetHashCode();
                hash = (hash << 2 | hash >> 30) + (m_szProductName != null ? m_szProductName.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_szSerialNumber != null ? m_szSerialNumber.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_szPcbNumber != null ? m_szPcbNumber.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_szFirmwareVersion != null ? m_szFirmwareVersion.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + m_bSysProcessorOnBoard.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_bSysProcessorOnPrimaryBus.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_bExtProcessorAvailable.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiLocalMemorySize.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiSystemMemorySize.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiMaxApertureSize.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiChipCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiChipIndex.GetHashCode();
                hash = (hash << 2 | hash >> 30) + (m_szPinsReleaseDate != null ? m_szPinsReleaseDate.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + m_uiVinCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiVinPassthroughCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiVoutCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiOnBoardVoutCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiAinCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiAoutCount.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiThermometerCount.GetHashCode();
                // Only the first m_uiThermometerCount entries are hashed. Equals checks every
                // entry, so values it finds equal still hash the same. The count must not exceed
                // the array length, or indexing throws.
                for (int i = 0; i < m_uiThermometerCount; i++)
                {
                    hash = (hash << 2 | hash >> 30) + m_aoThermoInfo[i].GetHashCode();
                }
                return hash;
            }

            public override string ToString()
            {
                // The format indexes are not in argument order: {0}.{1}.{2} joins device, vendor
                // and subsystem IDs, and the PCB number {7} is printed before the PCB revision
                // {4}. The thermometer count itself is not printed.
                string text = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}, ASIC rev = {3}, PCB #{7} rev {4}, Product name = '{5}', Serial = {6}, FW rev = {8}, System Proc: {9} on-board, {10} on primary bus, {11} external; Local mem = {12}, System mem = {13}, Max aperture = {14}, Chip count = {15}, Chip index = {16}, PINS release date = {17}, VIn Count = {18}, VIn Passthrough Count = {19}, VOut count = {20}, On-board VOut count = {21}, Audio In Count = {22}, Audio Out Count = {23}",
                    m_uiDeviceId, m_uiVendorId, m_uiSubSystemId, m_uiAsicRev, m_uiPcbRev, m_szProductName, m_szSerialNumber, m_szPcbNumber, m_szFirmwareVersion, m_bSysProcessorOnBoard, m_bSysProcessorOnPrimaryBus, m_bExtProcessorAvailable, m_uiLocalMemorySize, m_uiSystemMemorySize, m_uiMaxApertureSize, m_uiChipCount, m_uiChipIndex, m_szPinsReleaseDate, m_uiVinCount, m_uiVinPassthroughCount, m_uiVoutCount, m_uiOnBoardVoutCount, m_uiAinCount, m_uiAoutCount);
                // Adds one ", "-separated entry per counted thermometer, using that record's own
                // text form.
                for (int i = 0; i < m_uiThermometerCount; i++)
                {
                    text = text + ", " + m_aoThermoInfo[i].ToString();
                }
                return text;
            }
        }

        /// <summary>
        /// Video capture parameters: a module header, the capture port index and the pixel format.
        /// Equality needs all three to match.
        /// </summary>
        public struct Xmsl_CaptureParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public uint m_uiPortIndex;
            public Xmsl_PixelFormat m_oPixFmt;

            public static bool operator ==(Xmsl_CaptureParam value1, Xmsl_CaptureParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_CaptureParam value1, Xmsl_CaptureParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_CaptureParam other = (Xmsl_CaptureParam)obj;
                // Relies on == operators defined by the header and pixel-format types for those
                // two fields.
                return m_oParamHdr == other.m_oParamHdr && m_oPixFmt == other.m_oPixFmt && m_uiPortIndex == other.m_uiPortIndex;
            }

            public override int GetHashCode()
            {
                int hash = m_oParamHdr.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_oPixFmt.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiPortIndex.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Port index = {1}, Pixel format = {2}", m_oParamHdr, m_uiPortIndex, m_oPixFmt);
            }
        }

        /// <summary>
        /// Audio capture parameters. The failsafe fields are nested: the start-in-failsafe flag
        /// matters only when silence failsafe is enabled, and the default failsafe format matters
        /// only when both are set.
        /// </summary>
        public struct Xmsl_AudioCaptureParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public uint m_uiPortIndex;
            public Xmsl_AudioFormat m_eFormat;
            /// <summary>
            /// These three flags marshal as 4-byte BOOL values, keeping the native field offsets
            /// intact.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bLowLatency;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableSilenceFailsafe;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bAllowStartInFailsafe;
            public Xmsl_AudioFormat m_eDefaultFailsafeFormat;
            public AudioCaptureParamFlags m_flFlags;

            public static bool operator ==(Xmsl_AudioCaptureParam value1, Xmsl_AudioCaptureParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioCaptureParam value1, Xmsl_AudioCaptureParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_AudioCaptureParam other = (Xmsl_AudioCaptureParam)obj;
                // The header, port, format, low-latency, failsafe-enable and flag fields are
                // compared unconditionally. The two nested failsafe fields are checked only
                // afterwards.
                bool result = m_oParamHdr == other.m_oParamHdr && m_uiPortIndex == other.m_uiPortIndex && m_eFormat == other.m_eFormat && m_bLowLatency == other.m_bLowLatency && m_bEnableSilenceFailsafe == other.m_bEnableSilenceFailsafe && m_flFlags == other.m_flFlags;
                // The failsafe value of this instance decides, but the equality above already
                // forced both sides to agree on it. For example, two values with failsafe disabled
                // are equal even if one allows start in failsafe and the other does not.
                if (result && m_bEnableSilenceFailsafe)
                {
                    result = m_bAllowStartInFailsafe == other.m_bAllowStartInFailsafe;
                    if (result && m_bAllowStartInFailsafe)
                    {
                        result = m_eDefaultFailsafeFormat == other.m_eDefaultFailsafeFormat;
                    }
                }
                return result;
            }

            public override int GetHashCode()
            {
                int hash = m_oParamHdr.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiPortIndex.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_eFormat.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_bLowLatency.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_bEnableSilenceFailsafe.GetHashCode();
                // Mirrors Equals: a nested failsafe field adds 0 when its enabling flag is clear,
                // so values Equals treats as equal also hash the same.
                hash = (hash << 2 | hash >> 30) + (m_bEnableSilenceFailsafe ? m_bAllowStartInFailsafe.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + (m_bEnableSilenceFailsafe && m_bAllowStartInFailsafe ? m_eDefaultFailsafeFormat.GetHashCode() : 0);
                hash = (hash << 2 | hash >> 30) + m_flFlags.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                // The start-in-failsafe detail is printed only when silence failsafe is enabled,
                // and the default format is named only when start in failsafe is allowed.
                return string.Format("Header = [{0}], Port index = {1}, Format = {2}, ", m_oParamHdr, m_uiPortIndex, m_eFormat)
                    + "Low Latency = " + (m_bLowLatency ? "enabled" : "disabled")
                    + ", Enable silence failsafe = " + (m_bEnableSilenceFailsafe ? "enabled" : "disabled")
                    + (m_bEnableSilenceFailsafe ? (m_bAllowStartInFailsafe ? "allow start in " + m_eDefaultFailsafeFormat : "no start in silence") : string.Empty)
                    + ", " + string.Format("Flags = {0}", m_flFlags);
            }
        }

        /// <summary>
        /// Audio playback parameters, with just a module header and port index. Equality and
        /// hashing use both fields.
        /// </summary>
        public struct Xmsl_AudioPlaybackParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public uint m_uiPortIndex;

            public static bool operator ==(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AudioPlaybackParam value1, Xmsl_AudioPlaybackParam value2)
            {
                return !(value1 == value2);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }
                Xmsl_AudioPlaybackParam other = (Xmsl_AudioPlaybackParam)obj;
                return m_oParamHdr == other.m_oParamHdr && m_uiPortIndex == other.m_uiPortIndex;
            }

            public override int GetHashCode()
            {
                int hash = m_oParamHdr.GetHashCode();
                hash = (hash << 2 | hash >> 30) + m_uiPortIndex.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Header = [{0}], Port index = {1}", m_oParamHdr, m_uiPortIndex);
            }
        }

        public partial struct Xmsl_NetClientParam
        {
            /// <summary>
            /// Field order here sets the native layout, because C# structs use sequential layout by
            /// default. Fields must not be reordered, and new ones should not be inserted between
            /// existing ones.
            /// </summary>
            public Xmsl_ModuleParamHdr m_oParamHdr;
            public Xmsl_NetProtocol m_eProtocol;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szUrl;
            public ushort m_uiBasePort;
            /// <summary>
            /// Four bytes, matching an IPv4 address. The ByValArray size means the array must hold
            /// the declared element count when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_auiMcastAddr;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szNetInterface;
            public uint m_uiMaxBitRate;
            public ushort m_uiRtpAudioPort;
            public ushort m_uiNetChannelPort;
            public NetChannelClientOptions m_uiNetChannelOptions;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEnableSrt;
            public uint m_uiSrtLatencyMsec;
            public uint m_uiSrtKeyLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string m_szSrtPassphrase;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bUseIPv6;
            /// <summary>
            /// Eight 16-bit words, matching an IPv6 address. Each element is marshalled as an
            /// unsigned 2-byte value.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
            public ushort[] m_auiMcastAddrIPv6;
            public Xmsl_SrtMode m_eSrtMode;
            /// <summary>
            /// Fixed 1024-character inline buffer, terminator included, set alongside the
            /// 128-character m_szUrl. Longer strings are cut to fit when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string m_szLongUrl;
        }
    }
}
