/*
 * Declares C# copies of native structures for audio input state, monitor and EDID reporting, video
 * output and input identifiers, cable-plug events, video timing and board settings, all laid out
 * sequentially with 4-byte packing so the interop marshaller can pass them to native code. Most of
 * the structs pair == and != with an Equals override that rejects null and other types, unboxes,
 * and compares fields, and with a hash that folds each field in by shifting left 2, ORing in the
 * value shifted right 30, then adding. Structs holding 256-byte EDID arrays must be created
 * through their Populate factory, because a default instance holds null arrays. The video
 * parameter struct packs several flags and enum fields into one 32-bit word, which is read and
 * written through a pair of helper methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Solnerel.Device
{
    /// <summary>
    /// Class to define the native records/enums/structs etc here in C#, rather than do manual
    /// marshalling everywhere I wish to use them.  Note that these types are copies of those
    /// in interface/native/include/NativeTypes folder...
    /// </summary>
    public partial class NativeMethods
    {
        /// <summary>
        /// <para>
        /// Structure defining the information about an audio input of ImageX - that is, physical
        /// Thumb interface or HDMI interface, or an AoIP stream - NOT including the information about
        /// output cables.
        /// </para>
        /// 
        /// <para>For an overview of ImageX audio, see @ref audio_overview</para>
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_AudioContentInfo
        {
            ///
            /// See at top of file, in this structure.  Values in this bitmask indicate whether the corresponding
            /// variable has a valid (up-to-date) value...
            ///
            public AudioContentInfoActiveParams m_uiActiveParams;
            ///
            /// Indicates whether or not audio is present - relevant for any type of audio input, even if
            /// it only has two parameters...
            ///
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bAudioPresent;
            ///
            /// Tells frame rate, frequency and such details - only valid if m_bAudioPresent is true
            /// AND m_varActiveParams indicates that pxcNativeTypes::Xmsl_AudioParameters::TYPE_AUDIO_PARAMETERS
            /// is being reported.
            ///
            public Xmsl_AudioParameters m_oParameters;
            ///
            /// Tells AAC profile being used - only valid if m_bAudioPresent is true (and instead of m_oParameters
            /// records) AND m_varActiveParams indicates that pxcNativeTypes::Xmsl_AudioContentInfo::m_eAacProfile is
            /// being reported
            ///
            public Xmsl_AacProfile m_eAacProfile;
            ///
            /// Indicates whether the audio bitstream is encrypted or not.  Not all audio appliances (esp. non-HDMI)
            /// are capable of supporting or detecting HDCP-on-HDMI encrypted audio.  Only valid if m_bAudioPresent
            /// is true AND m_varActiveParams indicates that pxcNativeTypes::Xmsl_AudioContentInfo::m_bEncrypted
            /// is being reported.
            ///
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEncrypted;

            /// <summary>
            /// Both operators route through Equals, so each comparison boxes the struct, and the
            /// flag-aware rules in Equals decide the result.
            /// </summary>
            public static bool operator== (Xmsl_AudioContentInfo value1, Xmsl_AudioContentInfo value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator!= (Xmsl_AudioContentInfo value1, Xmsl_AudioContentInfo value2)
            {
                return !(value1 == value2);
            }
            /// <summary>
            /// Two values are equal only when, for each of the four reported fields, both agree on
            /// whether that field's bit is set in m_uiActiveParams and, where the bit is set, hold
            /// the same value. Fields whose bit is clear are ignored, so stale data left in them
            /// never makes two reports differ. Bits of the mask other than these four are not
            /// compared here.
            /// </summary>
            public override bool Equals(object obj)
            {
                // A null argument never equals a struct value, and the type check that follows
                // rejects boxed values of any other type before the unboxing cast can throw.
                if (obj == null)
                {
                    return false;
                }
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioContentInfo data = (Xmsl_AudioContentInfo)obj;

                // Example: if this value reports m_bParameters but the other does not, they differ
                // at the matching check below, even when every stored field is identical.
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAudioPresent) != data.m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAudioPresent))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAudioPresent) && (m_bAudioPresent != data.m_bAudioPresent))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bParameters) != data.m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bParameters))
                {
                    return false;
                }
                // m_oParameters is compared through its own != operator, and only when both sides
                // report it.
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bParameters) && (m_oParameters != data.m_oParameters))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAacProfile) != data.m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAacProfile))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAacProfile) && (m_eAacProfile != data.m_eAacProfile))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bEncrypted) != data.m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bEncrypted))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bEncrypted) && (m_bEncrypted != data.m_bEncrypted))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Starts from the whole active-parameters mask, then, for each of the four fields in
            /// declaration order, shifts the running value, ORs in the value shifted right 30, and
            /// adds the field's hash only if its bit is set, or 0 otherwise. For a small positive
            /// running value r, each step gives 4r plus the field hash; for example, r = 3 followed
            /// by a reported true bool (hash 1) gives 13.
            /// </summary>
            public override int GetHashCode()
            {
                int result = m_uiActiveParams.GetHashCode();

                result = ((result << 2) | (result >> (32 - 2))) + (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAudioPresent) ? m_bAudioPresent.GetHashCode() : 0);
                result = ((result << 2) | (result >> (32 - 2))) + (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bParameters) ? m_oParameters.GetHashCode() : 0);
                result = ((result << 2) | (result >> (32 - 2))) + (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAacProfile) ? m_eAacProfile.GetHashCode() : 0);
                result = ((result << 2) | (result >> (32 - 2))) + (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bEncrypted) ? m_bEncrypted.GetHashCode() : 0);

                return result;
            }

            /// <summary>
            /// Builds a comma-separated list of only the fields whose bit is set, in the order
            /// present, parameters, AAC profile, encrypted, and returns an empty string when no bit
            /// is set. Example: present reported as true and encrypted reported as false gives
            /// "Audio Present True, Encrypted False".
            /// </summary>
            public override string ToString()
            {
                string result = string.Empty;
                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAudioPresent))
                {
                    // The separator is added only once an entry already exists, so the text never
                    // starts with a comma.
                    if (result.Length > 0)
                    {
                        result += ", ";
                    }
                    result += "Audio Present" + " " + m_bAudioPresent.ToString();
                }

                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bParameters))
                {
                    if (result.Length > 0)
                    {
                        result += ", ";
                    }
                    // Concatenation calls the nested parameters struct's own ToString.
                    result += "Parameters" + " " + m_oParameters;
                }

                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bAacProfile))
                {
                    if (result.Length > 0)
                    {
                        result += ", ";
                    }
                    result += "AAC Profile" + " " + m_eAacProfile;
                }

                if (m_uiActiveParams.HasFlag(AudioContentInfoActiveParams.m_bEncrypted))
                {
                    if (result.Length > 0)
                    {
                        result += ", ";
                    }
                    result += "Encrypted" + " " + m_bEncrypted.ToString();
                }


                return result;
            }
        }

        /// <summary>
        /// Connection state and EDID sizes for one monitor. Each bool is marshalled as a 4-byte
        /// Win32 BOOL, so the native layout is four 32-bit fields totalling 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_MonitorInfo
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool    m_bIsConnected;                  //! Is the sink/monitor connected
            public UInt32  m_uiEdidSize;                    //! Size of the EDID
            [MarshalAs(UnmanagedType.Bool)]
            public bool    m_bEdidOverrideSupported;        //! Is the EDID override supported
            public UInt32  m_uiEdidOverrideSize;            //! Size of the EDID override

            public static bool operator ==(Xmsl_MonitorInfo value1, Xmsl_MonitorInfo value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_MonitorInfo value1, Xmsl_MonitorInfo value2)
            {
                return !(value1 == value2);
            }
            /// <summary>
            /// Unlike the audio struct, every field takes part in equality, with no mask deciding
            /// which ones count.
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

                Xmsl_MonitorInfo data = (Xmsl_MonitorInfo)obj;

                return (m_bIsConnected == data.m_bIsConnected) && (m_uiEdidSize == data.m_uiEdidSize) && (m_bEdidOverrideSupported == data.m_bEdidOverrideSupported) && (m_uiEdidOverrideSize == data.m_uiEdidOverrideSize);
            }
            /// <summary>
            /// Folds the four fields in declaration order. Example: connected true, EDID size 256,
            /// override false, override size 0 gives 1, then 4 + 256 = 260, then 1040, then 4160.
            /// </summary>
            public override int GetHashCode()
            {
                int result = m_bIsConnected.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiEdidSize.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bEdidOverrideSupported.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiEdidOverrideSize.GetHashCode();
                return result;
            }
            /// <summary>
            /// Uses the invariant culture, so the text does not depend on the current thread
            /// culture; booleans print as True or False.
            /// </summary>
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Is connected = {0}, EDID size = {1}, EDID override supported = {2}, EDID override size = {3}", m_bIsConnected, m_uiEdidSize, m_bEdidOverrideSupported, m_uiEdidOverrideSize);
            }
        };

        /// <summary>
        /// Carries the same four leading fields as Xmsl_MonitorInfo in the same order, followed by
        /// a flags field, so this layout begins with exactly the shorter struct's layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_MonitorInfoEx
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsConnected;                  //! Is the sink/monitor connected
            public UInt32 m_uiEdidSize;                    //! Size of the EDID
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bEdidOverrideSupported;        //! Is the EDID override supported
            public UInt32 m_uiEdidOverrideSize;            //! Size of the EDID override
            public MonitorInfoExFlags m_uiFlags;                          //! Flags bittok-list

            public static bool operator ==(Xmsl_MonitorInfoEx value1, Xmsl_MonitorInfoEx value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_MonitorInfoEx value1, Xmsl_MonitorInfoEx value2)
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

                Xmsl_MonitorInfoEx data = (Xmsl_MonitorInfoEx)obj;

                // The flags field is compared as a whole, so any single differing bit makes the
                // values unequal.
                return (m_bIsConnected == data.m_bIsConnected) && 
                        (m_uiEdidSize == data.m_uiEdidSize) 
                        && (m_bEdidOverrideSupported == data.m_bEdidOverrideSupported) 
                        && (m_uiEdidOverrideSize == data.m_uiEdidOverrideSize)
                        && (m_uiFlags == data.m_uiFlags);
            }
            public override int GetHashCode()
            {
                int result = m_bIsConnected.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiEdidSize.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bEdidOverrideSupported.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiEdidOverrideSize.GetHashCode();
                // The flags field is folded in last, after the same four steps as
                // Xmsl_MonitorInfo, so two values that differ only in flags usually hash
                // differently.
                result = ((result << 2) | (result >> (32 - 2))) + m_uiFlags.GetHashCode();
                return result;
            }
            /// <summary>
            /// Builds the text by concatenation without an explicit culture, and the flags print
            /// through the enum's own ToString.
            /// </summary>
            public override string ToString()
            {
                return "Is connected = " + m_bIsConnected + ", " + "EDID size = " + m_uiEdidSize + ", " + "EDID override supported = " + m_bEdidOverrideSupported + ", " + "EDID override size = " + m_uiEdidOverrideSize + ", " + "Flags = " + m_uiFlags;
            }
        };

        /// <summary>
        /// Identifies a video output by its type plus an index within that type; equality requires
        /// both parts to match.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_VoutId
        {
            public Xmsl_VoutType m_eVoutType;
            public UInt32 m_uiVoutIndex;

            public static bool operator ==(Xmsl_VoutId value1, Xmsl_VoutId value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_VoutId value1, Xmsl_VoutId value2)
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

                Xmsl_VoutId data = (Xmsl_VoutId)obj;

                return (m_uiVoutIndex == data.m_uiVoutIndex) && (m_eVoutType == data.m_eVoutType);
            }

            /// <summary>
            /// Example: a type whose hash is 1 with index 3 gives (1 &lt;&lt; 2) + 3 = 7.
            /// </summary>
            public override int GetHashCode()
            {
                int result = m_eVoutType.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiVoutIndex.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // Formats with the invariant culture, showing the enum name (or number) followed
                // by the index.
                return string.Format(CultureInfo.InvariantCulture, "Vout type = {0}, Index = {1}", m_eVoutType, m_uiVoutIndex);
            }
        };

        /// <summary>
        /// Pairs a video input index with the output identifier it loops back to; the nested
        /// Xmsl_VoutId is laid out inline, not as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_VinPassthroughInfo
        {
            public UInt32 m_uiVinIndex;                            //! vin index 
            public Xmsl_VoutId m_oVoutId;                        //! loopback vout id

            public static bool operator ==(Xmsl_VinPassthroughInfo value1, Xmsl_VinPassthroughInfo value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_VinPassthroughInfo value1, Xmsl_VinPassthroughInfo value2)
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

                Xmsl_VinPassthroughInfo data = (Xmsl_VinPassthroughInfo)obj;

                // The nested identifier is compared with its own == operator, which checks both
                // type and index.
                return (m_uiVinIndex == data.m_uiVinIndex) && (m_oVoutId == data.m_oVoutId);
            }

            public override int GetHashCode()
            {
                int result = m_uiVinIndex.GetHashCode();
                // The nested identifier's hash, itself built from type and index, is folded in
                // after the input index.
                result = ((result << 2) | (result >> (32 - 2))) + m_oVoutId.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // The nested identifier prints through its own ToString, so the identifier part
                // reads as "Vout type = ..., Index = ...".
                return string.Format(CultureInfo.InvariantCulture, "Video Input Index = {0}, Identifier = {1}", m_uiVinIndex, m_oVoutId);
            }
        };

        /// <summary>
        /// Reports a cable being plugged into or pulled from a video input port, by port index.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_VinCableDetectedEvent
        {
            public UInt32 m_uiPortIndex;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bPlugged;

            public static bool operator ==(Xmsl_VinCableDetectedEvent value1, Xmsl_VinCableDetectedEvent value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_VinCableDetectedEvent value1, Xmsl_VinCableDetectedEvent value2)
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

                Xmsl_VinCableDetectedEvent data = (Xmsl_VinCableDetectedEvent)obj;

                // Both the port and the plugged state must match, so an attach event and a detach
                // event on the same port are unequal.
                return (m_uiPortIndex == data.m_uiPortIndex) && (m_bPlugged == data.m_bPlugged);
            }

            public override int GetHashCode()
            {
                int result = m_uiPortIndex.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bPlugged.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // Example: port 1 unplugged prints "Video in Id = [1], Cable was detached".
                return string.Format(CultureInfo.InvariantCulture, "Video in Id = [{0}], Cable was {1}", m_uiPortIndex, m_bPlugged ? "Attached" : "detached");
            }
        };

        /// <summary>
        /// Has the same fields as the video-input cable event, but Equals returns false for a boxed
        /// video-input event, even one with identical values, because of the exact-type check.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct Xmsl_AnalogAoutCableDetectedEvent
        {
            public UInt32 m_uiPortIndex;
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bPlugged;

            public static bool operator ==(Xmsl_AnalogAoutCableDetectedEvent value1, Xmsl_AnalogAoutCableDetectedEvent value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_AnalogAoutCableDetectedEvent value1, Xmsl_AnalogAoutCableDetectedEvent value2)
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

                Xmsl_AnalogAoutCableDetectedEvent data = (Xmsl_AnalogAoutCableDetectedEvent)obj;

                return (m_uiPortIndex == data.m_uiPortIndex) && (m_bPlugged == data.m_bPlugged);
            }

            public override int GetHashCode()
            {
                int result = m_uiPortIndex.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bPlugged.GetHashCode();
                return result;
            }

            public override string ToString()
            {
                // Example: port 0 plugged prints "Audio out Id = [0], Cable was attached".
                return string.Format(CultureInfo.InvariantCulture, "Audio out Id = [{0}], Cable was {1}", m_uiPortIndex, m_bPlugged ? "attached" : "detached");
            }
        };

        /// <summary>
        /// A single 256-byte EDID block marshalled inline; no equality or text members are declared
        /// here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct XtoEdid_EdidBuffer
        {
            /// <summary>
            /// SizeConst fixes the native size at 256 bytes. A default instance holds a null array,
            /// so the array has to come from Populate.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidData; //! What the EDID contains if isMonitorConnected[idx] is true and isEdidPresentOnConnector[idx] is true
            /// <summary>
            /// Returns an instance whose array is 256 zero bytes, matching the marshalled size, so
            /// it can be handed to native code to fill.
            /// </summary>
            public static XtoEdid_EdidBuffer Populate()
            {
                var result = new XtoEdid_EdidBuffer();

                result.m_auiEdidData = new byte[256];

                return result;
            }
        };

        /// <summary>
        /// Each of the four connectors gets a connected flag, an EDID-present flag and a 256-byte
        /// EDID block, in that order, followed by a pointer-sized decoder limit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct XtoEdid_EdidData
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected0;                    //! n'th element indicates whether n'th edid connector is connected to a monitor
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector0;              //! An edid must be be presented or donated by connected monitor
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector0;           //! What the EDID contains if isMonitorConnected[idx] is true and isEdidPresentOnConnector[idx] is true

            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected1;                    //! n'th element indicates whether n'th edid connector is connected to a monitor
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector1;              //! An edid must be be presented or donated by connected monitor
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector1;           //! What the EDID contains if isMonitorConnected[idx] is true and isEdidPresentOnConnector[idx] is true

            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected2;                    //! n'th element indicates whether n'th edid connector is connected to a monitor
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector2;              //! An edid must be be presented or donated by connected monitor
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector2;           //! What the EDID contains if isMonitorConnected[idx] is true and isEdidPresentOnConnector[idx] is true

            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsMonitorConnected3;                    //! n'th element indicates whether n'th edid connector is connected to a monitor
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bIsEdidPresentOnConnector3;              //! An edid must be be presented or donated by connected monitor
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] m_auiEdidDataConnector3;           //! What the EDID contains if isMonitorConnected[idx] is true and isEdidPresentOnConnector[idx] is true

            /// <summary>
            /// SysUInt with nuint makes this field 4 bytes in a 32-bit process and 8 in a 64-bit
            /// one. With 264 bytes per connector, the struct is 1060 or 1064 bytes depending on
            /// process bitness.
            /// </summary>
            [MarshalAs(UnmanagedType.SysUInt)]
            public nuint m_uiDecoderLimit;                               //! Number of video input ports

            public static bool operator ==(XtoEdid_EdidData value1, XtoEdid_EdidData value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(XtoEdid_EdidData value1, XtoEdid_EdidData value2)
            {
                return !(value1 == value2);
            }
            /// <summary>
            /// Allocates all four EDID arrays at their marshalled length of 256. Equals,
            /// GetHashCode and ToString all walk these arrays, so an instance without them throws
            /// when it is compared, hashed or printed.
            /// </summary>
            public static XtoEdid_EdidData Populate() 
            {
                var result = new XtoEdid_EdidData();

                result.m_auiEdidDataConnector0 = new byte[256];
                result.m_auiEdidDataConnector1 = new byte[256];
                result.m_auiEdidDataConnector2 = new byte[256];
                result.m_auiEdidDataConnector3 = new byte[256];

                return result;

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

                XtoEdid_EdidData data = (XtoEdid_EdidData)obj;

                // Compares the eight flags first, then each EDID block byte by byte with
                // SequenceEqual, and finally the decoder limit. The EDID bytes are compared even
                // for connectors flagged as disconnected.
                return (m_bIsEdidPresentOnConnector0 == data.m_bIsEdidPresentOnConnector0) && (m_bIsMonitorConnected0 == data.m_bIsMonitorConnected0) && (m_bIsEdidPresentOnConnector1 == data.m_bIsEdidPresentOnConnector1) && (m_bIsMonitorConnected1 == data.m_bIsMonitorConnected1) && (m_bIsEdidPresentOnConnector2 == data.m_bIsEdidPresentOnConnector2) && (m_bIsMonitorConnected2 == data.m_bIsMonitorConnected2) && (m_bIsEdidPresentOnConnector3 == data.m_bIsEdidPresentOnConnector3) && (m_bIsMonitorConnected3 == data.m_bIsMonitorConnected3) && m_auiEdidDataConnector0.SequenceEqual(data.m_auiEdidDataConnector0) && m_auiEdidDataConnector1.SequenceEqual(data.m_auiEdidDataConnector1) && m_auiEdidDataConnector2.SequenceEqual(data.m_auiEdidDataConnector2) && m_auiEdidDataConnector3.SequenceEqual(data.m_auiEdidDataConnector3) && (m_uiDecoderLimit == data.m_uiDecoderLimit);
            }
            /// <summary>
            /// Folds the flags and decoder limit first, then every byte of all four blocks, 1024
            /// bytes in all, so the hash depends on the full EDID content. The order differs from
            /// the field order, but it is fixed, which is what keeps the hash repeatable.
            /// </summary>
            public override int GetHashCode()
            {
                int result = m_bIsEdidPresentOnConnector0.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsMonitorConnected0.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsEdidPresentOnConnector1.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsMonitorConnected1.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsEdidPresentOnConnector2.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsMonitorConnected2.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsEdidPresentOnConnector3.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_bIsMonitorConnected3.GetHashCode();
                result = ((result << 2) | (result >> (32 - 2))) + m_uiDecoderLimit.GetHashCode();
                foreach (Byte x in m_auiEdidDataConnector0)
                {
                    result = ((result << 2) | (result >> (32 - 2))) + x.GetHashCode();
                }
                foreach (Byte x in m_auiEdidDataConnector1)
                {
                    result = ((result << 2) | (result >> (32 - 2))) + x.GetHashCode();
                }
                foreach (Byte x in m_auiEdidDataConnector2)
                {
                    result = ((result << 2) | (result >> (32 - 2))) + x.GetHashCode();
                }
                foreach (Byte x in m_auiEdidDataConnector3)
                {
                    result = ((result << 2) | (result >> (32 - 2))) + x.GetHashCode();
                }
                return result;
            }
            /// <summary>
            /// Renders each EDID block as dash-separated, two-digit uppercase hex; for example,
            /// bytes 0, 255 and 16 become "00-FF-10". A full 256-byte block becomes 767 characters,
            /// because 256 pairs need 255 dashes.
            /// </summary>
            public override string ToString()
            {
                string strEdid0 = string.Empty;
                string strEdid1 = string.Empty;
                string strEdid2 = string.Empty;
                string strEdid3 = string.Empty;
                foreach (byte b in m_auiEdidDataConnector0)
                {
                    // A dash is added only before the second and later bytes, so no dash leads or
                    // trails.
                    if (strEdid0.Length > 0) { strEdid0 += "-"; }
                    strEdid0 += b.ToString("X2");
                }
                foreach (byte b in m_auiEdidDataConnector1)
                {
                    if (strEdid1.Length > 0) { strEdid1 += "-"; }
                    strEdid1 += b.ToString("X2");
                }
                foreach (byte b in m_auiEdidDataConnector2)
                {
                    if (strEdid2.Length > 0) { strEdid2 += "-"; }
                    strEdid2 += b.ToString("X2");
                }
                foreach (byte b in m_auiEdidDataConnector3)
                {
                    if (strEdid3.Length > 0) { strEdid3 += "-"; }
                    strEdid3 += b.ToString("X2");
                }

                // Produces five lines: the decoder limit, then one line per connector with its two
                // flags and its hex dump. string.Format here uses the current culture.
                var result = new StringBuilder();

                result.AppendLine(string.Format("Decoder Limit = {0}", m_uiDecoderLimit));
                result.AppendLine(string.Format("Monitor Connected 0 = {0}, Edid Present 0 = {1}, Edid 0 = {2}", m_bIsMonitorConnected0, m_bIsEdidPresentOnConnector0, strEdid0));
                result.AppendLine(string.Format("Monitor Connected 1 = {0}, Edid Present 1 = {1}, Edid 1 = {2}", m_bIsMonitorConnected1, m_bIsEdidPresentOnConnector1, strEdid1));
                result.AppendLine(string.Format("Monitor Connected 2 = {0}, Edid Present 2 = {1}, Edid 2 = {2}", m_bIsMonitorConnected2, m_bIsEdidPresentOnConnector2, strEdid2));
                result.AppendLine(string.Format("Monitor Connected 3 = {0}, Edid Present 3 = {1}, Edid 3 = {2}", m_bIsMonitorConnected3, m_bIsEdidPresentOnConnector3, strEdid3));

                return result.ToString();
            }
        };

        /// <summary>
        /// Video timing: active size, rates, porch and sync widths, and a packed details word,
        /// followed by a 64-bit reserved field. With 4-byte packing, the reserved field starts at
        /// offset 48 and the struct is 56 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct LVideo_VidParam
        {
            public UInt32           uiHActive;
            public UInt32           uiVActive;
            public UInt32           uiVRate_Hz;
            public UInt32           uiHRate_kHz;
            public UInt32           uiPixelClock_kHz;
            public UInt32           uiHFPorch;
            public UInt32           uiHSync;
            public UInt32           uiHBPorch;
            public UInt32           uiVFPorch;
            public UInt32           uiVSync;
            public UInt32           uiVBPorch;
            /// <summary>
            /// Bit layout used by the helpers below: bits 0-4 hold interlaced, bottom-field-first,
            /// horizontal sync positive, vertical sync positive and YUV; bits 5-8 hold color space;
            /// bits 9-10 hold chroma subsampling; bits 11-12 hold color depth.
            /// WriteCombinedVideoDetails leaves bits 13-31 untouched.
            /// </summary>
            public UInt32           uiCombinedVideoDetails;     //! Mask of --- it must use bit shifting to read deeper state from the combined info

            public UInt64           uiReserved2;

            /// <summary>
            /// Extracts each field by shifting it down to bit 0 and masking it to its width. The
            /// enum results are plain casts, so a packed value with no named member comes back as
            /// an unnamed enum value rather than an error.
            /// </summary>
            public void ReadCombinedVideoDetails(out bool bInterlaced, out bool bBottomFieldFirst, out bool bHorizontalSyncPositive, out bool bVerticalSyncPositive, out bool bIsYuv, out ColorSpace fColorSpace, out ChromaSubSampling fChromaSubSampling, out ColorDepth fColorDepth)
            {
                bInterlaced = ((uiCombinedVideoDetails >> 0) & 0x1) != 0;
                bBottomFieldFirst = ((uiCombinedVideoDetails >> 1) & 0x1) != 0;
                bHorizontalSyncPositive = ((uiCombinedVideoDetails >> 2) & 0x1) != 0;
                bVerticalSyncPositive = ((uiCombinedVideoDetails >> 3) & 0x1) != 0;
                bIsYuv = ((uiCombinedVideoDetails >> 4) & 0x1) != 0;
                // The 0xf mask gives color space four bits, so raw values 0 to 15 can be read
                // back.
                fColorSpace = (ColorSpace)((uiCombinedVideoDetails >> 5) & 0xf);
                fChromaSubSampling = (ChromaSubSampling)((uiCombinedVideoDetails >> 9) & 0x3);
                fColorDepth = (ColorDepth)((uiCombinedVideoDetails >> 11) & 0x3);
            }
            /// <summary>
            /// Clears bits 0-12 and ORs in the new values, keeping bits 13 and above. The enum
            /// values are shifted without masking, so each must fit its width (color space 0-15,
            /// subsampling and depth 0-3), or it sets bits of the next field. Example: interlaced
            /// and YUV set, with raw color space 2, subsampling 1 and depth 0, gives 1 + 16 + 64 +
            /// 512 = 593, which is 0x251.
            /// </summary>
            public void WriteCombinedVideoDetails(bool bInterlaced = false, bool bBottomFieldFirst = false, bool bHorizontalSyncPositive = false, bool bVerticalSyncPositive = false, bool bIsYuv = false, ColorSpace fColorSpace = ColorSpace.RGBFull, ChromaSubSampling fChromaSubSampling = ChromaSubSampling.LCSSAMPLING_444, ColorDepth fColorDepth = ColorDepth.Channel_8bits)
            {
                // 0xffffe000 has bits 0-12 clear, so none of the previous flag or enum values
                // survive into the ORs that follow.
                uiCombinedVideoDetails &= 0xffffe000;
                uiCombinedVideoDetails |= (UInt32)(bInterlaced ? 1 : 0) << 0;
                uiCombinedVideoDetails |= (UInt32)(bBottomFieldFirst ? 1 : 0) << 1;
                uiCombinedVideoDetails |= (UInt32)(bHorizontalSyncPositive ? 1 : 0) << 2;
                uiCombinedVideoDetails |= (UInt32)(bVerticalSyncPositive ? 1 : 0) << 3;
                uiCombinedVideoDetails |= (UInt32)(bIsYuv ? 1 : 0) << 4;
                uiCombinedVideoDetails |= (UInt32)fColorSpace << 5;
                uiCombinedVideoDetails |= (UInt32)fChromaSubSampling << 9;
                uiCombinedVideoDetails |= (UInt32)fColorDepth << 11;
            }
            /// <summary>
            /// Decodes the packed word through ReadCombinedVideoDetails and prints each flag and
            /// enum by name, so it always matches the bit layout used for reading.
            /// </summary>
            public string CombinedVideoDetailsToString()
            {
                bool bInterlaced, bBottomFieldFirst, bHorizontalSyncPositive, bVerticalSyncPositive, bIsYuv;
                ColorSpace fColorSpace;
                ChromaSubSampling fChromaSubSampling;
                ColorDepth fColorDepth;

                ReadCombinedVideoDetails(out bInterlaced, out bBottomFieldFirst, out bHorizontalSyncPositive, out bVerticalSyncPositive, out bIsYuv, out fColorSpace, out fChromaSubSampling, out fColorDepth);

                return string.Format("bInterlaced = {0}, bBottomFieldFirst = {1}, bHorizontalSyncPositive = {2}, bVerticalSyncPositive = {3}, bIsYuv = {4}, fColorSpace = {5}, fChromaSubSampling = {6}, fColorDepth = {7}", bInterlaced, bBottomFieldFirst, bHorizontalSyncPositive, bVerticalSyncPositive, bIsYuv, fColorSpace, fChromaSubSampling, fColorDepth);
            }
            /// <summary>
            /// Prints the details word both as eight hex digits and in decoded form, and the
            /// reserved field as sixteen hex digits.
            /// </summary>
            public override string ToString()
            {
                return string.Format("uiHActive = {0}, uiVActive = {1}, uiVRate_Hz = {2}, uiHRate_kHz = {3}, uiPixelClock_kHz = {4}, uiHFPorch = {5}, uiHSync = {6}, uiHBPorch = {7}, uiVFPorch = {8}, uiVSync = {9}, uiVBPorch = {10}, uiCombinedVideoDetails = (0x{11:X8}) [{12}], uiReserved2 = {13:X16}", uiHActive, uiVActive, uiVRate_Hz, uiHRate_kHz, uiPixelClock_kHz, uiHFPorch, uiHSync, uiHBPorch, uiVFPorch, uiVSync, uiVBPorch, uiCombinedVideoDetails, CombinedVideoDetailsToString(), uiReserved2);
            }
        };

        /// <summary>
        /// Wraps one 4-byte BOOL for the wake-on-LAN setting; equality, hash and text all depend
        /// only on it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public struct LBoard_CustomCall_WakeOnLanEnableState
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool bWakeOnLanEnable;

            public static bool operator ==(LBoard_CustomCall_WakeOnLanEnableState value1, LBoard_CustomCall_WakeOnLanEnableState value2)
            {
                return value1.Equals(value2);
            }
            public static bool operator !=(LBoard_CustomCall_WakeOnLanEnableState value1, LBoard_CustomCall_WakeOnLanEnableState value2)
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

                LBoard_CustomCall_WakeOnLanEnableState data = (LBoard_CustomCall_WakeOnLanEnableState)obj;

                return bWakeOnLanEnable == data.bWakeOnLanEnable;
            }
            public override int GetHashCode()
            {
                // The bool hash is 1 for true and 0 for false, so the only two states hash
                // differently.
                return bWakeOnLanEnable.GetHashCode();
            }
            public override string ToString()
            {
                return string.Format(CultureInfo.InvariantCulture, "Enabled = {0}", bWakeOnLanEnable);
            }
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        public partial struct LBoard_CustomCall_PowerDownButtonEnableState
        {
            /// <summary>
            /// One 4-byte BOOL for the power-down button setting; the struct is partial, and the
            /// equality and hash declared here use only this field.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bPowerDownButtonEnable;

            public static bool operator ==(LBoard_CustomCall_PowerDownButtonEnableState value1, LBoard_CustomCall_PowerDownButtonEnableState value2)
            {
                return value1.Equals(value2);
            }

            public static bool operator !=(LBoard_CustomCall_PowerDownButtonEnableState value1, LBoard_CustomCall_PowerDownButtonEnableState value2)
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

                LBoard_CustomCall_PowerDownButtonEnableState data = (LBoard_CustomCall_PowerDownButtonEnableState)obj;

                return m_bPowerDownButtonEnable == data.m_bPowerDownButtonEnable;
            }

            /// <summary>
            /// Returns 1 for true and 0 for false, which matches Equals, since that also compares
            /// only this field.
            /// </summary>
            public override int GetHashCode()
            {
                return m_bPowerDownButtonEnable.GetHashCode();
            }
        };
    }
}
