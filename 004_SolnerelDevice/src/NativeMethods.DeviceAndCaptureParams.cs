/*
 * Gives interop structs for device identity and per-port capture and playback settings value
 * semantics, with string and array layout fixed by marshalling attributes. Each struct overrides
 * equality, hashing and text formatting, and its == and != simply forward to Equals. Every hash is
 * built the same way: start from one field's hash, then for each further field shift the running
 * value left two bits, OR in the running value shifted right 30, and add that field's hash. Where
 * a field only matters under a flag or switch, Equals skips it and GetHashCode adds nothing for
 * it, so values that compare equal still hash equal.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        public partial struct Xmsl_AudioEncodingParam
        {
            /// <summary>
            /// Hashes the active-parameter mask, then folds in six fields in a fixed order, each
            /// only when its bit in m_uiActiveParams is set. An unset field still takes one shift
            /// step with zero added, so each field keeps the same position in the fold whatever the
            /// mask is. Two values that differ only in a field whose bit is clear get the same
            /// hash.
            /// </summary>
            public override int GetHashCode()
            {
                // Starting from the mask means two values with different active sets usually hash
                // differently even when all their fields are zero.
                var hashCode = m_uiActiveParams.GetHashCode();

                // Mixing step used throughout the file: with hashCode = 1, (1 << 2) | (1 >> 30) is
                // 4, and the field's hash is then added to 4.
                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bBitRate)
                               ? m_uiBitRate.GetHashCode()
                               : 0);

                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bProfile)
                               ? m_eProfile.GetHashCode()
                               : 0);

                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bQualityLevel)
                               ? m_eQualityLevel.GetHashCode()
                               : 0);

                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bStreamFormat)
                               ? m_eStreamFormat.GetHashCode()
                               : 0);

                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bUseTns)
                               ? m_bUseTns.GetHashCode()
                               : 0);

                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (m_uiActiveParams.HasFlag(AudioEncodingActiveParams.m_bMaxLatency)
                               ? m_uiMaxLatency.GetHashCode()
                               : 0);

                return hashCode;
            }

            /// <summary>
            /// Prints every field regardless of m_uiActiveParams, so inactive fields appear with
            /// whatever values they hold.
            /// </summary>
            public override string ToString()
            {
                return $"Bitrate = {m_uiBitRate}, Profile = {m_eProfile}, Quality = {m_eQualityLevel}, " +
                       $"StreamFormat = {m_eStreamFormat}, UseTNS = {m_bUseTns}, MaxLatency = {m_uiMaxLatency}";
            }
        }

        /// <summary>
        /// Per-track audio routing table marshalled as two inline 16-byte arrays plus a 16-bit
        /// mask. The public properties hand out copies of the arrays and replace storage on each
        /// set, so no caller keeps a reference into a struct's storage.
        /// </summary>
        [Serializable]
        public struct Xmsl_AudioChannelMap
        {
            /// <summary>
            /// Sixteen bytes, one per destination track; the public setter caps each value at 32.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] m_aoDstTrackInfoValues;

            /// <summary>
            /// Sixteen packed bytes; ToString reads the low nibble of each as a track and the high
            /// nibble as a channel.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] m_aoSrcChannelMapsValues;

            /// <summary>
            /// Backing value for the mask; the struct stores it as given and applies no rule to its
            /// bits.
            /// </summary>
            private ushort m_flActiveSrcChannelMapValue;
            /// <summary>
            /// Always allocates fresh 16-byte arrays and copies at most 16 bytes from each input. A
            /// shorter input leaves trailing zeros, a longer one is cut at 16, and a null input
            /// leaves its array all zeros. Example: a 4-byte source fills indexes 0 to 3 and leaves
            /// 4 to 15 at zero.
            /// </summary>
            private Xmsl_AudioChannelMap(byte[] aoDstTrackInfoValues, byte[] aoSrcChannelMapsValues, ushort flActiveSrcChannelMapValue)
            {
                m_aoDstTrackInfoValues = new byte[16];
                m_aoSrcChannelMapsValues = new byte[16];
                if (aoDstTrackInfoValues != null)
                {
                    Array.Copy(aoDstTrackInfoValues, m_aoDstTrackInfoValues,
                        Math.Min(aoDstTrackInfoValues.Length, m_aoDstTrackInfoValues.Length));
                }

                if (aoSrcChannelMapsValues != null)
                {
                    Array.Copy(aoSrcChannelMapsValues, m_aoSrcChannelMapsValues,
                        Math.Min(aoSrcChannelMapsValues.Length, m_aoSrcChannelMapsValues.Length));
                }

                m_flActiveSrcChannelMapValue = flActiveSrcChannelMapValue;
            }


            /// <summary>
            /// Returns a clone, so edits to the returned array do not reach the struct; on a
            /// default-constructed instance the backing array is null and the getter returns null.
            /// </summary>
            public byte[] m_aoDstTrackInfo
            {
                get { return m_aoDstTrackInfoValues?.Clone() as byte[]; }
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    // Exactly 16 elements are required to match the fixed marshalled size; unlike
                    // the private constructor, this setter neither pads nor truncates.
                    if (value.Length != 16)
                    {
                        throw new ArgumentException("value needs to be an array of " + 16 + " elements.");
                    }

                    // Any byte above 32 rejects the whole array, and the stored array stays
                    // unchanged because this check runs before storage is replaced.
                    if (value.Any(i => i > 32))
                    {
                        throw new ArgumentOutOfRangeException(nameof(value),
                            $"All value need to be smaller or equal to {32}");
                    }

                    // Fresh storage is allocated on every set, so copies of the struct never
                    // share this array.
                    m_aoDstTrackInfoValues = new byte[16];

                    Array.Copy(value, m_aoDstTrackInfoValues, 16);
                }
            }


            /// <summary>
            /// Same copy-out behaviour as m_aoDstTrackInfo: callers get a clone, or null on a
            /// default-constructed instance.
            /// </summary>
            public byte[] m_aoSrcChannelMaps
            {
                get { return m_aoSrcChannelMapsValues?.Clone() as byte[]; }
                // Only null and length are checked here; any byte value from 0 to 255 is accepted.
                set
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    if (value.Length != 16)
                    {
                        throw new ArgumentException("value needs to be an array of " + 16 + " elements.");
                    }

                    m_aoSrcChannelMapsValues = new byte[16];

                    Array.Copy(value, m_aoSrcChannelMapsValues, 16);
                }
            }


            public ushort m_flActiveSrcChannelMap
            {
                get { return m_flActiveSrcChannelMapValue; }
                set { m_flActiveSrcChannelMapValue = value; }
            }


            /// <summary>
            /// Value equality through Equals; the operands are struct copies, so no null case
            /// arises.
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
            /// Compares the mask first, then each array, by null-ness and then element by element;
            /// a null array equals only another null array. Because the default value holds null
            /// arrays while Default holds zero-filled ones, default(Xmsl_AudioChannelMap) and
            /// Default are not equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // The exact runtime type must match, so a boxed value of any other type returns
                // false even when its fields look the same.
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioChannelMap other = (Xmsl_AudioChannelMap)obj;
                bool flag = m_flActiveSrcChannelMapValue == other.m_flActiveSrcChannelMapValue;
                if (flag)
                {
                    // A null array and a zero-filled array count as different here, even though
                    // both print no meaningful entries.
                    if ((m_aoDstTrackInfoValues == null) != (other.m_aoDstTrackInfoValues == null))
                    {
                        flag = false;
                    }
                    else if (m_aoDstTrackInfoValues != null)
                    {
                        flag = m_aoDstTrackInfoValues.SequenceEqual(other.m_aoDstTrackInfoValues);
                    }
                }

                if (flag)
                {
                    if ((m_aoSrcChannelMapsValues == null) != (other.m_aoSrcChannelMapsValues == null))
                    {
                        flag = false;
                    }
                    else if (m_aoSrcChannelMapsValues != null)
                    {
                        flag = m_aoSrcChannelMapsValues.SequenceEqual(other.m_aoSrcChannelMapsValues);
                    }
                }

                return flag;
            }

            /// <summary>
            /// Folds the mask, then all 16 destination bytes, then all 16 source bytes. A null
            /// array adds nothing, and its steps are skipped entirely rather than kept as
            /// fixed-position shifts.
            /// </summary>
            public override int GetHashCode()
            {
                int num = m_flActiveSrcChannelMapValue.GetHashCode();
                if (m_aoDstTrackInfoValues != null)
                {
                    for (int i = 0; i < m_aoDstTrackInfoValues.Length; i++)
                    {
                        num = ((num << 2) | (num >> 30)) + m_aoDstTrackInfoValues[i].GetHashCode();
                    }
                }

                if (m_aoSrcChannelMapsValues != null)
                {
                    for (int j = 0; j < m_aoSrcChannelMapsValues.Length; j++)
                    {
                        num = ((num << 2) | (num >> 30)) + m_aoSrcChannelMapsValues[j].GetHashCode();
                    }
                }

                return num;
            }

            /// <summary>
            /// Builds a multi-line dump: the mask in hex, one line per destination entry, and one
            /// line per source entry split into its two nibbles. Null arrays print as empty braces.
            /// </summary>
            public override string ToString()
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"{nameof(m_flActiveSrcChannelMap)}={m_flActiveSrcChannelMap: X4}");
                sb.AppendLine($"m_aoDstTrackInfo=");
                sb.AppendLine("{");
                if (m_aoDstTrackInfoValues != null)
                {
                    for (int i = 0; i < m_aoDstTrackInfoValues.Length; i++)
                    {
                        sb.AppendLine($"    [{i:D2}]m_uiChannelCount = {m_aoDstTrackInfoValues[i]}");
                    }
                }

                sb.AppendLine("}");

                sb.AppendLine($"m_aoSrcChannelMaps=");
                sb.AppendLine("{");
                if (m_aoSrcChannelMapsValues != null)
                {
                    for (int i = 0; i < m_aoSrcChannelMapsValues.Length; i++)
                    {
                        // The low four bits give the track and the upper four give the channel, so
                        // both range from 0 to 15. Example: a byte of 0x23 prints as Track=3
                        // Channel=2.
                        sb.AppendLine(
                            $"    [{i:D2}]Track={m_aoSrcChannelMapsValues[i] & 0x0F} " +
                            $"Channel={m_aoSrcChannelMapsValues[i] >> 4}");
                    }
                }

                sb.AppendLine("}");

                return sb.ToString();
            }

            /// <summary>
            /// Shared instance with zero-filled arrays and a zero mask, built through the private
            /// constructor so that its arrays are non-null.
            /// </summary>
            public static Xmsl_AudioChannelMap Default = new Xmsl_AudioChannelMap(new byte[16], new byte[16],
                0);
        }

        /// <summary>
        /// Thermometer entry embedded inside Xmsl_DeviceInfo; its name is marshalled as an inline
        /// buffer of 16 characters.
        /// </summary>
        [Serializable]
        public struct Xmsl_ThermometerInfo
        {
            public Xmsl_SubDeviceType m_eSubDeviceType;

            public uint m_uiThermometerId;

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

            /// <summary>
            /// All three fields must match; names compare as strings by value, and two null names
            /// count as equal.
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

                Xmsl_ThermometerInfo other = (Xmsl_ThermometerInfo)obj;
                return m_eSubDeviceType == other.m_eSubDeviceType &&
                       m_uiThermometerId == other.m_uiThermometerId &&
                       m_szName == other.m_szName;
            }

            /// <summary>
            /// Folds the sub-device type, then the name, then the ID; a null name adds zero.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = m_eSubDeviceType.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (m_szName != null ? m_szName.GetHashCode() : 0);
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiThermometerId.GetHashCode();

                return hashCode;
            }

            public override string ToString()
            {
                return
                    $"Thermometer ID = {m_uiThermometerId}, Type = {m_eSubDeviceType}, Name = {m_szName}";
            }
        }

        /// <summary>
        /// Device identity and capability record filled in on the native side. Strings are inline
        /// fixed-length buffers, and the thermometer list is an inline array of 8 slots, of which
        /// m_uiThermometerCount are treated as in use.
        /// </summary>
        [Serializable]
        public struct Xmsl_DeviceInfo
        {
            public ushort m_uiDeviceId;

            public ushort m_uiVendorId;

            public uint m_uiSubSystemId;

            public uint m_uiAsicRev;

            public uint m_uiPcbRev;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szProductName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szSerialNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szPcbNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string m_szFirmwareVersion;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bSysProcessorOnBoard;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bSysProcessorOnPrimaryBus;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bExtProcessorAvailable;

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

            /// <summary>
            /// Number of m_aoThermoInfo slots that GetHashCode and ToString walk; Equals looks at
            /// the array at all only when this is non-zero.
            /// </summary>
            public uint m_uiThermometerCount;

            /// <summary>
            /// Fixed inline array of 8 slots, whatever the thermometer count.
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

            /// <summary>
            /// Compares every scalar and string field in declaration order, stopping at the first
            /// mismatch, then looks at the thermometer array only when the count is non-zero. With
            /// a zero count the arrays are ignored entirely, so two records that differ only in
            /// their thermometer slots still compare equal.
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

                Xmsl_DeviceInfo other = (Xmsl_DeviceInfo)obj;
                bool result = m_uiDeviceId == other.m_uiDeviceId &&
                              m_uiVendorId == other.m_uiVendorId &&
                              m_uiSubSystemId == other.m_uiSubSystemId &&
                              m_uiAsicRev == other.m_uiAsicRev &&
                              m_uiPcbRev == other.m_uiPcbRev &&
                              m_szProductName == other.m_szProductName &&
                              m_szSerialNumber == other.m_szSerialNumber &&
                              m_szPcbNumber == other.m_szPcbNumber &&
                              m_szFirmwareVersion == other.m_szFirmwareVersion &&
                              m_bSysProcessorOnBoard == other.m_bSysProcessorOnBoard &&
                              m_bSysProcessorOnPrimaryBus == other.m_bSysProcessorOnPrimaryBus &&
                              m_bExtProcessorAvailable == other.m_bExtProcessorAvailable &&
                              m_uiLocalMemorySize == other.m_uiLocalMemorySize &&
                              m_uiSystemMemorySize == other.m_uiSystemMemorySize &&
                              m_uiMaxApertureSize == other.m_uiMaxApertureSize &&
                              m_uiChipCount == other.m_uiChipCount && m_uiChipIndex == other.m_uiChipIndex
                                                                   && m_szPinsReleaseDate == other.m_szPinsReleaseDate
                                                                   && m_uiVinCount == other.m_uiVinCount
                                                                   && m_uiVinPassthroughCount == other.m_uiVinPassthroughCount
                                                                   && m_uiVoutCount == other.m_uiVoutCount
                                                                   && m_uiOnBoardVoutCount == other.m_uiOnBoardVoutCount
                                                                   && m_uiAinCount == other.m_uiAinCount
                                                                   && m_uiAoutCount == other.m_uiAoutCount
                                                                   && m_uiThermometerCount == other.m_uiThermometerCount;

                if (result && m_uiThermometerCount > 0)
                {
                    // SequenceEqual compares every slot of both arrays, not only the first
                    // m_uiThermometerCount, using Xmsl_ThermometerInfo.Equals for each element.
                    result = m_aoThermoInfo.SequenceEqual(other.m_aoThermoInfo);
                }

                return result;
            }

            /// <summary>
            /// Folds all scalar and string fields in declaration order, then the first
            /// m_uiThermometerCount thermometer entries. Example: with a count of 2, slots 0 and 1
            /// are mixed in and slots 2 to 7 are not.
            /// </summary>
            public override int GetHashCode()
            {
                int num = m_uiDeviceId.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiVendorId.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiSubSystemId.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiAsicRev.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiPcbRev.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_szProductName.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_szSerialNumber.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_szPcbNumber.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_szFirmwareVersion.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_bSysProcessorOnBoard.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_bSysProcessorOnPrimaryBus.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_bExtProcessorAvailable.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiLocalMemorySize.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiSystemMemorySize.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiMaxApertureSize.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiChipCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiChipIndex.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_szPinsReleaseDate.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiVinCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiVinPassthroughCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiVoutCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiOnBoardVoutCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiAinCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiAoutCount.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiThermometerCount.GetHashCode();

                // Only the in-use slots are mixed in, and a count of zero skips the loop entirely.
                for (int i = 0; i < m_uiThermometerCount; i++)
                {
                    num = ((num << 2) | (num >> 30)) + m_aoThermoInfo[i].GetHashCode();
                }

                return num;
            }

            /// <summary>
            /// Produces a one-line summary that starts with the three IDs joined by dots, followed
            /// by one thermometer description per in-use slot, each after ", ". Example: IDs 1, 2
            /// and 3 start the string with "1.2.3, ".
            /// </summary>
            public override string ToString()
            {
                string result =
                    $"{m_uiDeviceId}.{m_uiVendorId}.{m_uiSubSystemId}, " +
                    $"ASIC rev = {m_uiAsicRev}, PCB #{m_szPcbNumber} rev {m_uiPcbRev}, " +
                    $"Product name = '{m_szProductName}', Serial = {m_szSerialNumber}, " +
                    $"FW rev = {m_szFirmwareVersion}, System Proc: {m_bSysProcessorOnBoard} " +
                    $"on-board, {m_bSysProcessorOnPrimaryBus} on primary bus, {m_bExtProcessorAvailable} external; " +
                    $"Local mem = {m_uiLocalMemorySize}, System mem = {m_uiSystemMemorySize}, " +
                    $"Max aperture = {m_uiMaxApertureSize}, Chip count = {m_uiChipCount}, " +
                    $"Chip index = {m_uiChipIndex}, PINS release date = {m_szPinsReleaseDate}, " +
                    $"VIn Count = {m_uiVinCount}, VIn Passthrough Count = {m_uiVinPassthroughCount}, " +
                    $"VOut count = {m_uiVoutCount}, On-board VOut count = {m_uiOnBoardVoutCount}, " +
                    $"Audio In Count = {m_uiAinCount}, Audio Out Count = {m_uiAoutCount}";

                // Prints only the in-use slots; the remaining slots of the inline array are left
                // out.
                for (int i = 0; i < m_uiThermometerCount; i++)
                {
                    result += ", " + m_aoThermoInfo[i].ToString();
                }

                return result;
            }
        }

        /// <summary>
        /// Video capture settings for one port: a module header, the port index and the pixel
        /// format.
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

            /// <summary>
            /// All three fields must match; the header and the pixel format compare through their
            /// own == operators.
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

                Xmsl_CaptureParam other = (Xmsl_CaptureParam)obj;
                return m_oParamHdr == other.m_oParamHdr && m_oPixFmt == other.m_oPixFmt && m_uiPortIndex == other.m_uiPortIndex;
            }

            /// <summary>
            /// Folds the header, then the pixel format, then the port index.
            /// </summary>
            public override int GetHashCode()
            {
                int num = m_oParamHdr.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_oPixFmt.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiPortIndex.GetHashCode();

                return num;
            }

            public override string ToString()
            {
                return $"Header = [{m_oParamHdr}], Port index = {m_uiPortIndex}, Pixel format = {m_oPixFmt}";
            }
        }

        /// <summary>
        /// Audio capture settings for one port, including a silence failsafe whose two sub-settings
        /// count only when it is enabled.
        /// </summary>
        public struct Xmsl_AudioCaptureParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;

            public uint m_uiPortIndex;

            public Xmsl_AudioFormat m_eFormat;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bLowLatency;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableSilenceFailsafe;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bAllowStartInFailsafe;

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

            /// <summary>
            /// Always compares the header, port, format, low-latency switch, failsafe switch and
            /// flags. m_bAllowStartInFailsafe is compared only when the failsafe is on, and
            /// m_eDefaultFailsafeFormat only when both are on; because each switch is compared
            /// before it is used, both sides share it. Example: with the failsafe off, two values
            /// that differ only in their default failsafe format are equal.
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

                Xmsl_AudioCaptureParam other = (Xmsl_AudioCaptureParam)obj;
                bool result = m_oParamHdr == other.m_oParamHdr && m_uiPortIndex == other.m_uiPortIndex &&
                              m_eFormat == other.m_eFormat && m_bLowLatency == other.m_bLowLatency &&
                              m_bEnableSilenceFailsafe == other.m_bEnableSilenceFailsafe && m_flFlags == other.m_flFlags;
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

            /// <summary>
            /// Mirrors Equals: each failsafe sub-field adds zero when its switches are off, but
            /// still takes a shift step, so the flags that follow keep their position in the fold.
            /// </summary>
            public override int GetHashCode()
            {
                int num = m_oParamHdr.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_uiPortIndex.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_eFormat.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_bLowLatency.GetHashCode();
                num = ((num << 2) | (num >> 30)) + m_bEnableSilenceFailsafe.GetHashCode();
                num = ((num << 2) | (num >> 30)) + (m_bEnableSilenceFailsafe ? m_bAllowStartInFailsafe.GetHashCode() : 0);
                num = ((num << 2) | (num >> 30)) + ((m_bEnableSilenceFailsafe && m_bAllowStartInFailsafe) ? m_eDefaultFailsafeFormat.GetHashCode() : 0);
                num = ((num << 2) | (num >> 30)) + m_flFlags.GetHashCode();

                return num;
            }

            /// <summary>
            /// The failsafe part appears only when the failsafe is enabled: either "allow start in"
            /// with the default format, or "no start in silence". It is appended right after the
            /// word "enabled" with no separator.
            /// </summary>
            public override string ToString()
            {
                return $"Header = [{m_oParamHdr}], Port index = {m_uiPortIndex}, Format = {m_eFormat}, " +
                       $"Low Latency = {(m_bLowLatency ? "enabled" : "disabled")}, " +
                       $"Enable silence failsafe = {(m_bEnableSilenceFailsafe ? "enabled" : "disabled")}" +
                       $"{(m_bEnableSilenceFailsafe ? (m_bAllowStartInFailsafe ? $"allow start in {m_eDefaultFailsafeFormat.ToString()}" : "no start in silence") : String.Empty)}, " +
                       $"Flags = {m_flFlags}";
            }
        }

        /// <summary>
        /// Ancillary-data capture settings for one port; m_flFlags selects which of the three
        /// switches take part in comparison, hashing and printing.
        /// </summary>
        public struct Xmsl_AncCaptureParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;

            public uint m_uiPortIndex;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableHancCapture;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableVancCapture;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableLevelB;

            /// <summary>
            /// Mask whose bits decide whether each matching switch field is compared, hashed and
            /// printed.
            /// </summary>
            public AncCaptureParamFlags m_flFlags;


            public static bool operator ==(Xmsl_AncCaptureParam value1, Xmsl_AncCaptureParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AncCaptureParam value1, Xmsl_AncCaptureParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The header, port and flags must match first; then each switch is compared only if
            /// its flag bit is set. Because the flags have already matched, a bit tested on this
            /// instance is set on the other too. Example: with only the HANC bit set, values that
            /// differ in m_bEnableVancCapture or m_bEnableLevelB are still equal.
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

                Xmsl_AncCaptureParam other = (Xmsl_AncCaptureParam)obj;
                bool result = m_oParamHdr == other.m_oParamHdr && m_uiPortIndex == other.m_uiPortIndex &&
                              m_flFlags == other.m_flFlags;
                if (result && m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableHancCapture))
                {
                    result = m_bEnableHancCapture == other.m_bEnableHancCapture;
                }

                if (result && m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableVancCapture))
                {
                    result = m_bEnableVancCapture == other.m_bEnableVancCapture;
                }

                if (result && m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableLevelB))
                {
                    result = m_bEnableLevelB == other.m_bEnableLevelB;
                }

                return result;
            }

            /// <summary>
            /// Folds the header and port, then each of the three switches whose flag bit is set; a
            /// clear bit still applies a bare shift step so that positions stay fixed. m_flFlags
            /// itself is not mixed in, so values that differ only in their flags can share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiPortIndex.GetHashCode();
                if (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableHancCapture))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableHancCapture.GetHashCode();
                }
                else
                {
                    hashCode = (hashCode << 2) | (hashCode >> 30);
                }

                if (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableVancCapture))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableVancCapture.GetHashCode();
                }
                else
                {
                    hashCode = (hashCode << 2) | (hashCode >> 30);
                }

                if (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableLevelB))
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableLevelB.GetHashCode();
                }
                else
                {
                    hashCode = (hashCode << 2) | (hashCode >> 30);
                }

                return hashCode;
            }

            /// <summary>
            /// Appends each flagged switch's text directly after the flags, with no separator
            /// between the parts.
            /// </summary>
            public override string ToString()
            {
                return $"Header = [{m_oParamHdr}], Port index = {m_uiPortIndex}, " +
                       $"Ancillary capture parameters flags = {m_flFlags}" +
                       (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableHancCapture)
                           ? $"Horizontal ancillary capture = {m_bEnableHancCapture}"
                           : String.Empty) +
                       (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableVancCapture)
                           ? $"Vertical ancillary capture = {m_bEnableVancCapture}"
                           : String.Empty) +
                       (m_flFlags.HasFlag(AncCaptureParamFlags.m_bEnableLevelB)
                           ? $"SDI level B capture = {m_bEnableLevelB}"
                           : String.Empty);
            }
        }

        public partial struct Xmsl_AncPlaybackParam
        {
            public Xmsl_ModuleParamHdr m_oParamHdr;

            public uint m_uiPortIndex;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableVanc;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableHanc;

            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnableVanc3GB;

            /// <summary>
            /// When set, m_oVideoParams takes part in Equals and GetHashCode; when clear, both
            /// ignore it.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool m_bForceVideoParams;

            public Xmsl_VideoParameters m_oVideoParams;

            public static bool operator ==(Xmsl_AncPlaybackParam value1, Xmsl_AncPlaybackParam value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(Xmsl_AncPlaybackParam value1, Xmsl_AncPlaybackParam value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// The header, port and all four switches must match; the video parameters are then
            /// compared through their == operator only when m_bForceVideoParams is set, a switch
            /// both sides share after the first check.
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

                Xmsl_AncPlaybackParam other = (Xmsl_AncPlaybackParam)obj;
                bool result = m_oParamHdr == other.m_oParamHdr && m_uiPortIndex == other.m_uiPortIndex &&
                              m_bEnableVanc == other.m_bEnableVanc && m_bEnableHanc == other.m_bEnableHanc &&
                              m_bEnableVanc3GB == other.m_bEnableVanc3GB
                              && m_bForceVideoParams == other.m_bForceVideoParams;
                if (result && m_bForceVideoParams)
                {
                    result = m_oVideoParams == other.m_oVideoParams;
                }

                return result;
            }

            /// <summary>
            /// Folds the header, port and every switch, then the video parameters only when they
            /// are forced. Otherwise a bare shift keeps the fold the same length, in step with
            /// Equals, so equal values hash equal.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = m_oParamHdr.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_uiPortIndex.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableVanc.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableHanc.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bEnableVanc3GB.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_bForceVideoParams.GetHashCode();
                if (m_bForceVideoParams)
                {
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + m_oVideoParams.GetHashCode();
                }
                else
                {
                    hashCode = (hashCode << 2) | (hashCode >> 30);
                }

                return hashCode;
            }
        }
    }
}
