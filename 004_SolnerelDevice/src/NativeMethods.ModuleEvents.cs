/*
 * Defines value types laid out for interop so that event data from native modules can be marshaled
 * into managed structs and then compared, hashed and logged. Each struct adds the same four pieces
 * to its fields: == and != that forward to Equals, an Equals that rejects null or a different
 * runtime type before comparing fields, a GetHashCode that folds the field hashes together with a
 * shift-and-add step, and a ToString for diagnostics. Strings and byte arrays use fixed-size
 * inline marshaling. Where a validity flag marks other fields as meaningless, Equals and
 * GetHashCode skip those fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
    public partial class NativeMethods
    {
        /// <summary>
        /// IDs of XMSL_EVENT_NET_SERVER_RTMP_MESSAGE Xmsl Events
        /// </summary>
        public struct Xmsl_NetServerRTMPMessageEvent
        {

            /// <summary>
            /// The handle of the net client module that raised the event (output field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// Message from RTMP module
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 252)]
            public String m_szMessage;

            /// <summary>
            /// Equality is by value. The operator hands both operands to Equals, which boxes value2
            /// as an object and compares field by field rather than by reference.
            /// </summary>
            public static bool operator ==(Xmsl_NetServerRTMPMessageEvent value1, 
                                           Xmsl_NetServerRTMPMessageEvent value2) 
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Defined as the exact negation of ==, so the two operators can never disagree for the
            /// same pair of events.
            /// </summary>
            public static bool operator !=(Xmsl_NetServerRTMPMessageEvent value1, 
                                           Xmsl_NetServerRTMPMessageEvent value2) 
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Returns true only for a boxed event of this same struct type that has the same
            /// module handle and the same message text. The message comes from a fixed
            /// 252-character inline buffer whose last character is reserved for the terminator, so
            /// longer text never reaches this comparison.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                // Structs are sealed, so matching runtime types means obj is exactly this struct
                // and the unboxing cast below cannot throw. A different event struct that holds
                // the same values still compares unequal.
                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetServerRTMPMessageEvent other = (Xmsl_NetServerRTMPMessageEvent)obj;

                // The handle is compared first, so events from different modules are rejected
                // without comparing the strings. String == is ordinal and case-sensitive.
                return (m_hModule == other.m_hModule) &&
                       (m_szMessage == other.m_szMessage);
            }

            /// <summary>
            /// Feeds the same two fields that Equals compares, so events that Equals treats as
            /// equal always produce equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                // The running hash is shifted left by two, ORed with itself shifted right by 30,
                // and then the next field's hash is added. For a non-negative hash this is a
                // two-bit left rotation. The unchecked block makes overflow wrap instead of
                // throwing. Example: hash 5 gives 20 | 0 = 20, and then the message hash is added.
                unchecked { hash = (hash << 2 | hash >> 30) + m_szMessage.GetHashCode(); }
                return hash;
            }

            /// <summary>
            /// Produces one diagnostic line with the handle in decimal and the message as stored,
            /// ending in a period.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Net server RTMP module = {0}, Message = {1}.",
                                      m_hModule, m_szMessage);
            }       
        }

        /// <summary>
        /// IDs of XMSL_EVENT_NET_SERVER_READY_LONG_URL Xmsl Events
        /// </summary>
        public struct Xmsl_NetServerReadyLongUrlEvent
        {

            /// <summary>
            /// The handle of the net server module that raised the event (output field)
            /// </summary>
            public UInt64 m_hNetServerModule;

            /// <summary>
            /// Non-zero if it is ready
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bIsReady;

            /// <summary>
            /// Long media URL (query in the Producer's GUI)
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public String m_szLongUrl;

            /// <summary>
            /// Bitstream HTTP SDP (query in the Producer's GUI)
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public String m_szSdp;

            /// <summary>
            /// Same forwarding pattern as the other events: all of the work is the four-field check
            /// in Equals.
            /// </summary>
            public static bool operator ==(Xmsl_NetServerReadyLongUrlEvent value1,      
                                           Xmsl_NetServerReadyLongUrlEvent value2) 
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Negates == so inequality stays consistent with Equals.
            /// </summary>
            public static bool operator !=(Xmsl_NetServerReadyLongUrlEvent value1, 
                                           Xmsl_NetServerReadyLongUrlEvent value2) 
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal only when the handle, the ready flag, the long URL and the SDP text all match.
            /// Each string is limited by its 512-character inline buffer.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetServerReadyLongUrlEvent other = (Xmsl_NetServerReadyLongUrlEvent)obj;

                // The ready flag is compared even when it is false. A not-ready event with empty
                // strings therefore differs from a not-ready event that still carries URL text.
                return (m_hNetServerModule == other.m_hNetServerModule) && 
                       (m_bIsReady == other.m_bIsReady) &&
                       (m_szLongUrl == other.m_szLongUrl) &&
                       (m_szSdp == other.m_szSdp);
            }

            /// <summary>
            /// Folds four fields in declaration order. Every step shifts before it adds, so
            /// swapping the URL and SDP values between two events generally changes the hash.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hNetServerModule.GetHashCode();
                // Boolean.GetHashCode gives 1 for true and 0 for false. The flag therefore moves
                // the running value by at most one before the strings are mixed in.
                unchecked { hash = (hash << 2 | hash >> 30) + m_bIsReady.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_szLongUrl.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_szSdp.GetHashCode(); }

                return hash;
            }

            /// <summary>
            /// The handle and ready state go through String.Format, while the URL and SDP are
            /// appended with +. A null string in either of those prints as nothing rather than
            /// failing.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Net server module = {0}, IsReady = {1}. ",
                                      m_hNetServerModule, m_bIsReady) +
                       "URL = " + m_szLongUrl + ", " +
                       "SDP = " + m_szSdp;
            }         
        }

        /// <summary>
        /// IDs of XMSL_EVENT_NET_CLIENT_INV_CONFIG Xmsl Events
        /// </summary>
        public struct Xmsl_NetClientInvalidConfigEvent
        {
            /// <summary>
            /// The net client module handle (input field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// The media type reported by the producer does not match the config
            /// </summary>
            public Xmsl_MediaType m_eNewMediaType;

            /// <summary>
            /// Delegates to Equals, which compares the handle and the media type.
            /// </summary>
            public static bool operator ==(Xmsl_NetClientInvalidConfigEvent value1, 
                                           Xmsl_NetClientInvalidConfigEvent value2) 
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Negation of ==, kept in step with Equals.
            /// </summary>
            public static bool operator !=(Xmsl_NetClientInvalidConfigEvent value1, 
                                           Xmsl_NetClientInvalidConfigEvent value2) 
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the module handle and the reported media type match. Enum == compares the
            /// underlying integers.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                // The cast cannot fail because the runtime type was just matched exactly.
                Xmsl_NetClientInvalidConfigEvent other = (Xmsl_NetClientInvalidConfigEvent)obj;

                return (m_hModule == other.m_hModule) 
                    && (m_eNewMediaType == other.m_eNewMediaType);
            }

            /// <summary>
            /// An enum's hash is the hash of its underlying integer value. The result therefore
            /// depends only on the handle and the numeric media type.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_eNewMediaType.GetHashCode(); }                
                return hash;
            }

            public override string ToString()
            {
                // The text has no trailing period, unlike the net server events.
                return String.Format("Module handle = {0}, Media type = {1}", 
                    m_hModule, m_eNewMediaType);
            }         
        }

        /// <summary>
        /// IDs of XMSL_EVENT_WRFILE_OPENED and _CLOSED Xmsl Events
        /// </summary>
        public struct Xmsl_WrFileOpenCloseEvent 
        {

            /// <summary>
            /// The WrFile module that raised the event
            /// </summary>
            public UInt64 m_hWrFileModule;

            /// <summary>
            /// Path to file
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String m_szFilePath;

            /// <summary>
            /// File duration in milliseconds, or 0 if determining duration is not
            /// possible (for example a growing file).
            /// This member is valid only in the XMSL_EVENT_WRFILE_CLOSED event.
            /// In XMSL_EVENT_WRFILE_OPENED it will be set to 0.
            /// </summary>
            public UInt32 m_uiFileDurationMsec;

            /// <summary>
            /// Forwards to Equals, so the handle, path and duration must all match.
            /// </summary>
            public static bool operator ==(Xmsl_WrFileOpenCloseEvent value1,
                                           Xmsl_WrFileOpenCloseEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_WrFileOpenCloseEvent value1,
                                           Xmsl_WrFileOpenCloseEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Serves both the opened and the closed notification. Nothing in the struct says which
            /// one it came from; the two can be told apart only through the duration.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_WrFileOpenCloseEvent other = (Xmsl_WrFileOpenCloseEvent)obj;

                // Duration is part of equality. An opened event, whose duration is 0, and a closed
                // event for the same module and path therefore differ, unless the closed file's
                // duration could not be determined and is also 0.
                return (m_hWrFileModule == other.m_hWrFileModule) &&
                       (m_szFilePath == other.m_szFilePath) &&
                       (m_uiFileDurationMsec == other.m_uiFileDurationMsec);
            }

            /// <summary>
            /// Starts from the writer handle, then shifts and adds the path hash, then shifts again
            /// and adds the duration. A UInt32 hashes to its own value, so a 1500 ms duration adds
            /// exactly 1500 in the last step.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hWrFileModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_szFilePath.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiFileDurationMsec.GetHashCode(); }

                return hash;
            }

            public override string ToString()
            {
                // Two format calls are joined so the duration always ends the text, shown in
                // milliseconds as stored.
                return String.Format("File writer module = {0}, File path = {1}, " ,
                                      m_hWrFileModule, m_szFilePath) +
                       String.Format("File duration = {0} ms", m_uiFileDurationMsec);
            }
        }

        /// <summary>
        /// Input event XMSL_EVENT_VI_MODE_CHANGED
        /// </summary>
        public struct Xmsl_VideoInModeChangedEvent
        {
            /// <summary>
            /// Port Index.
            /// Value Range: 0 - 3
            /// </summary>
            public UInt32 m_uiPortIndex;

            /// <summary>
            /// Signal valid indicator. If false, the all other parameters except m_uiPortIndex are invalid
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bValidSignal;

            /// <summary>
            /// Believed video mode.
            /// Valid only if 'm_bValidSignal' is TRUE
            /// </summary>
            public Xmsl_VideoParameters m_oVideoParams;

            /// <summary>
            /// Event sequence
            /// </summary>
            public UInt32 m_uiEventPairUid;

            /// <summary>
            /// Forwards to Equals, including its rule that the video parameters are ignored when
            /// the signal is invalid.
            /// </summary>
            public static bool operator ==(Xmsl_VideoInModeChangedEvent value1,
                                           Xmsl_VideoInModeChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_VideoInModeChangedEvent value1,
                                           Xmsl_VideoInModeChangedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Events are equal when the port, the signal flag and the pair UID match. The video
            /// parameters must also match, but only when the signal is valid; with an invalid
            /// signal they carry no meaning and are not compared.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_VideoInModeChangedEvent other = (Xmsl_VideoInModeChangedEvent)obj;

                // The pair UID is always compared, so two identical mode reports with different
                // sequence values are distinct events.
                bool res = (m_uiPortIndex == other.m_uiPortIndex) &&
                           (m_bValidSignal == other.m_bValidSignal) &&
                           (m_uiEventPairUid == other.m_uiEventPairUid);
                // Checking only this.m_bValidSignal is enough, because res is already false unless
                // both flags are equal.
                if (res && m_bValidSignal)
                    res = res && (m_oVideoParams == other.m_oVideoParams);
                return res;
            }

            /// <summary>
            /// Mirrors Equals: the parameters are hashed only for a valid signal. Two
            /// invalid-signal events that Equals calls equal therefore get the same hash even when
            /// their parameter fields hold different leftover values.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiPortIndex.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_bValidSignal.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiEventPairUid.GetHashCode(); }
                // Example with port 1, flag false and pair 7: the hash 1 becomes 4 + 0 = 4, then
                // 16 + 7 = 23, and the parameter step is skipped.
                if (m_bValidSignal)
                    unchecked { hash = (hash << 2 | hash >> 30) + m_oVideoParams.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // The parameters are printed regardless of the flag, so with an invalid signal the
                // text shows values that Equals ignores.
                return String.Format("Port index = {0}, Valid signal = {1}, ", 
                                      m_uiPortIndex, m_bValidSignal) +
                       String.Format("Pair ID = {0}, Video parameters = {1}",
                                      m_uiEventPairUid, m_oVideoParams);
            }
        }

        /// <summary>
        /// Input event XMSL_EVENT_AI_MODE_CHANGED
        /// </summary>
        public struct Xmsl_AudioInModeChangedEvent
        {
            /// <summary>
            /// Port Index.
            /// Value Range: 0 - 3
            /// </summary>
            public UInt32 m_uiPortIndex;

            /// <summary>
            /// Signal valid indicator. If false, the all other parameters except m_uiPortIndex and m_uiEventPairUid are invalid
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bValidSignal;

            /// <summary>
            /// Believed audio mode.
            /// Valid only if 'm_bValidSignal' is TRUE
            /// </summary>
            public Xmsl_AudioParameters m_oAudioParams;

            /// <summary>
            /// Input event sequence
            /// </summary>
            public UInt32 m_uiEventPairUid;

            /// <summary>
            /// Forwards to Equals, which handles the signal-validity rule.
            /// </summary>
            public static bool operator ==(Xmsl_AudioInModeChangedEvent value1,
                                           Xmsl_AudioInModeChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_AudioInModeChangedEvent value1,
                                           Xmsl_AudioInModeChangedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Same shape as the video input event. Port, flag and pair UID are always compared,
            /// and the audio parameters are compared only when the signal is valid, matching the
            /// field rule that only the port and the pair UID stay meaningful otherwise.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AudioInModeChangedEvent other = (Xmsl_AudioInModeChangedEvent)obj;

                bool res = (m_uiPortIndex == other.m_uiPortIndex) &&
                           (m_bValidSignal == other.m_bValidSignal) &&
                           (m_uiEventPairUid == other.m_uiEventPairUid);
                // The parameter comparison runs only after the three plain fields have already
                // matched.
                if (res && m_bValidSignal)
                    res = res && (m_oAudioParams == other.m_oAudioParams);
                return res;
            }

            /// <summary>
            /// Hashes the same fields as Equals under the same condition, which keeps equal events
            /// at equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiPortIndex.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_bValidSignal.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiEventPairUid.GetHashCode(); }
                // Example with port 2, a valid signal and pair 3: 2 becomes 8 + 1 = 9, then 36 + 3
                // = 39, and then 156 plus the audio parameter hash.
                if (m_bValidSignal)
                    unchecked { hash = (hash << 2 | hash >> 30) + m_oAudioParams.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // Prints the audio parameters through their own ToString, whether or not the
                // signal is valid.
                return String.Format("Port index = {0}, Valid signal = {1}, ",
                                      m_uiPortIndex, m_bValidSignal) +
                       String.Format("Pair ID = {0}, Audio parameters = {1}",
                                      m_uiEventPairUid, m_oAudioParams);
            }
        }

        /// <summary>
        /// Input event XMSL_EVENT_ANC_MODE_CHANGED
        /// </summary>
        public struct Xmsl_AncInModeChangedEvent
        {
            /// <summary>
            /// Port Index.
            /// Value Range: 0 - 3
            /// </summary>
            public UInt32 m_uiPortIndex;

            /// <summary>
            /// Signal valid indicator. If false, the all other parameters except m_uiPortIndex are invalid
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bValidSignal;

            /// <summary>
            /// Believed ancillary parameters.
            /// Valid only if 'm_bValidSignal' is TRUE
            /// </summary>
            public Xmsl_AncCaptureParam m_oAncillaryParams;

            /// <summary>
            /// Forwards to Equals.
            /// </summary>
            public static bool operator ==(Xmsl_AncInModeChangedEvent value1,
                                           Xmsl_AncInModeChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_AncInModeChangedEvent value1,
                                           Xmsl_AncInModeChangedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Ancillary mode change: equality uses the port and the flag, plus the ancillary
            /// parameters only when the signal is valid.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_AncInModeChangedEvent other = (Xmsl_AncInModeChangedEvent)obj;

                // This event has no pair UID, so only the port and the flag are compared before
                // the optional parameter check.
                bool res = (m_uiPortIndex == other.m_uiPortIndex) &&
                           (m_bValidSignal == other.m_bValidSignal);
                // Relies on the flags already being equal, so this side's flag decides for both.
                if (res && m_bValidSignal)
                    res = res && (m_oAncillaryParams == other.m_oAncillaryParams);
                return res;
            }

            /// <summary>
            /// Unlike the audio and video events, both branches below perform one more shift. The
            /// total number of shifts is the same whether or not the signal is valid.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiPortIndex.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_bValidSignal.GetHashCode(); }
                if (m_bValidSignal)
                    unchecked { hash = (hash << 2 | hash >> 30) + m_oAncillaryParams.GetHashCode(); }
                else
                {
                    // With no valid parameters the hash is still shifted, adding nothing. Example
                    // with port 1 and an invalid signal: 1 becomes 4, and then 16.
                    unchecked { hash = hash << 2 | hash >> 30; }
                }
                return hash;
            }

            public override string ToString()
            {
                // Three format calls are concatenated. The parameters appear even when the signal
                // flag is false.
                return String.Format("Port index = {0}, ", m_uiPortIndex) +
                       String.Format("Valid signal = {0}, ", m_bValidSignal) +
                       String.Format("Ancillary parameters = {0}", m_oAncillaryParams);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_END_TRANSIT Xmsl Events
        /// </summary>
        public struct Xmsl_EndTransitEvent 
        {
            /// <summary>
            /// The handle of the component module that raised the event (output field)
            /// </summary>
            public UInt64 m_hCompModule;

            /// <summary>
            /// The input index
            /// </summary>
            public UInt32 m_uiInputIndex;

            /// <summary>
            /// Forwards to Equals, which compares the handle and the input index.
            /// </summary>
            public static bool operator ==(Xmsl_EndTransitEvent value1,
                                           Xmsl_EndTransitEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_EndTransitEvent value1,
                                           Xmsl_EndTransitEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when both events name the same component module and the same input index.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_EndTransitEvent other = (Xmsl_EndTransitEvent)obj;

                return (m_hCompModule == other.m_hCompModule) &&
                       (m_uiInputIndex == other.m_uiInputIndex);
            }

            /// <summary>
            /// UInt64.GetHashCode XORs the low and high 32-bit halves. Example: handle 0x100000002
            /// hashes to 2 ^ 1 = 3, which becomes 12 before the input index is added.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hCompModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiInputIndex.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // The handle is labelled only as Handle, without naming the component module.
                return String.Format("Handle = {0}, input index = {1}",
                                      m_hCompModule, m_uiInputIndex);
            }       
        }

        /// <summary>
        /// IDs of XMSL_EVENT_NET_CLIENT_SKIP_FRAME Xmsl Events
        /// </summary>
        public struct Xmsl_NetClientSkipFrameEvent
        {
            /// <summary>
            /// The handle of the net client module that raised the event (output field)
            /// </summary>
            public UInt64 m_hNetClientModule;

            /// <summary>
            /// Forwards to Equals; the handle is the only field.
            /// </summary>
            public static bool operator ==(Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// With a single field, two skip-frame events are equal exactly when they come from the
            /// same net client module.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NetClientSkipFrameEvent other = (Xmsl_NetClientSkipFrameEvent)obj;

                return (m_hNetClientModule == other.m_hNetClientModule);
            }

            public override int GetHashCode()
            {
                // A single field needs no mixing, so the hash is the handle's own UInt64 hash.
                return m_hNetClientModule.GetHashCode();
            }

            public override string ToString()
            {
                // Prints only the handle in decimal.
                return String.Format("Handle = {0}", m_hNetClientModule);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_LATENCY_STAT Xmsl Events
        /// </summary>
        public struct Xmsl_LatencyStatEvent 
        {
            /// <summary>
            /// The module handle (output field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// Actual latency
            /// </summary>
            public UInt32 m_uiLatencyUsec;

            /// <summary>
            /// Defines whether the pipeline is optimal
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bOptimalPipeline;

            /// <summary>
            /// Forwards to Equals over the handle, the latency and the pipeline flag.
            /// </summary>
            public static bool operator ==(Xmsl_LatencyStatEvent value1,
                                           Xmsl_LatencyStatEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_LatencyStatEvent value1,
                                           Xmsl_LatencyStatEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal only when all three reported values are identical.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_LatencyStatEvent other = (Xmsl_LatencyStatEvent)obj;

                // Latency is compared exactly in microseconds, so two reports for the same module
                // that differ by 1 microsecond are unequal.
                return (m_hModule == other.m_hModule) &&
                       (m_uiLatencyUsec == other.m_uiLatencyUsec) &&
                       (m_bOptimalPipeline == other.m_bOptimalPipeline);
            }

            /// <summary>
            /// Handle, then latency, then the flag, each added after a shift. A UInt32 latency
            /// hashes to its own value.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiLatencyUsec.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_bOptimalPipeline.GetHashCode(); }
                return hash;
            }

            /// <summary>
            /// Prints the raw microsecond count with a "us" suffix, without converting units.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Module handle = {0}, Latency = {1} us, ", 
                                      m_hModule, m_uiLatencyUsec) +
                       String.Format("Optimal Pipeline = {0}",  m_bOptimalPipeline);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_BUTTON_STATE_CHANGED Xmsl Events
        /// </summary>
        public struct Xmsl_ButtonStateChangedEvent 
        {
            /// <summary>
            /// The button user I/O ID
            /// </summary>
            public Xmsl_UserIoId m_eUserIoId;

            /// <summary>
            /// The new button state. True == button pressed
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bNewState;
            
            /// <summary>
            /// The old button state duration in milliseconds
            /// </summary>
            public UInt64 m_uiOldStateTimeMsec;

            /// <summary>
            /// Forwards to Equals over the I/O ID, the new state and the old-state duration.
            /// </summary>
            public static bool operator ==(Xmsl_ButtonStateChangedEvent value1,
                                           Xmsl_ButtonStateChangedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_ButtonStateChangedEvent value1,
                                           Xmsl_ButtonStateChangedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the button, its new state and the duration of the state that just ended
            /// all match. Two presses of the same button held for different times are therefore
            /// distinct.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ButtonStateChangedEvent other = (Xmsl_ButtonStateChangedEvent)obj;

                // The enum ID is compared by its underlying value.
                return (m_eUserIoId == other.m_eUserIoId) &&
                       (m_bNewState == other.m_bNewState) &&
                       (m_uiOldStateTimeMsec == other.m_uiOldStateTimeMsec);
            }

            /// <summary>
            /// Starts from the enum's underlying value hash and adds the flag and the duration in
            /// field order.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_eUserIoId.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_bNewState.GetHashCode(); }
                // The 64-bit duration is reduced to 32 bits by XORing its halves before it is
                // added. Durations below 2^32 ms contribute their own value.
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiOldStateTimeMsec.GetHashCode(); }
                return hash;
            }

            /// <summary>
            /// "Pressed" shows the new state as True or False. The duration refers to the previous
            /// state.
            /// </summary>
            public override string ToString()
            {
                return String.Format("Button user I/O ID = {0}, Pressed = {1}",
                                      m_eUserIoId, m_bNewState) +
                       String.Format(", Old state duration = {0} msec", m_uiOldStateTimeMsec);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_LCD_SCROLL_LOOPED Xmsl Events
        /// </summary>
        public struct Xmsl_LcdScrollLoopedEvent 
        {
            /// <summary>
            /// The LCD user I/O ID
            /// </summary>
            public Xmsl_UserIoId m_eUserIoId;

            /// <summary>
            /// Position in pixels where scroll in the specified line starts 
            /// over from the beginning.
            /// </summary>
            public UInt32 m_uiLinePos;

            /// <summary>
            /// Forwards to Equals over the LCD ID and the line position.
            /// </summary>
            public static bool operator ==(Xmsl_LcdScrollLoopedEvent value1,
                                           Xmsl_LcdScrollLoopedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_LcdScrollLoopedEvent value1,
                                           Xmsl_LcdScrollLoopedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the same LCD reports a loop at the same pixel position.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_LcdScrollLoopedEvent other = (Xmsl_LcdScrollLoopedEvent)obj;

                return (m_eUserIoId == other.m_eUserIoId) &&
                       (m_uiLinePos == other.m_uiLinePos);
            }

            /// <summary>
            /// Example with ID value 1 and position 40: 1 becomes 4, plus 40 gives 44.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_eUserIoId.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiLinePos.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // Formats the LCD ID and the pixel position on one line.
                return String.Format("LCD user I/O ID = {0}, Line position = {1}",
                                      m_eUserIoId, m_uiLinePos);
            }
        }

        //Added for the adaptive QP which means if current QP has already reaches the max value for a
        //contineous time, and the throughput is still to much to handle. This must be
        //something wrong as something is not good as they was.
        /// <summary>
        /// IDs of XMSL_EVENT_ENC_QP_MAX_SATURATED Xmsl Events
        /// </summary>
        public struct Xmsl_EncQpMaxSaturatedEvent 
        {
            /// <summary>
            /// The module handle (output field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// NALU count in last second
            /// </summary>
            public UInt32 m_uiNaluCount;

            /// <summary>
            /// Forwards to Equals over the handle and the NALU count.
            /// </summary>
            public static bool operator ==(Xmsl_EncQpMaxSaturatedEvent value1,
                                           Xmsl_EncQpMaxSaturatedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_EncQpMaxSaturatedEvent value1,
                                           Xmsl_EncQpMaxSaturatedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal only when the same module reports the same NALU count for its last second.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_EncQpMaxSaturatedEvent other = (Xmsl_EncQpMaxSaturatedEvent)obj;

                return (m_hModule == other.m_hModule) &&
                       (m_uiNaluCount == other.m_uiNaluCount);
            }

            /// <summary>
            /// Shift-and-add over the handle hash and the count, where the count adds its own
            /// value.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiNaluCount.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // Labels the count as covering the last second, as reported by the module.
                return String.Format("Module handle = {0}, NALU count in last second = {1}",
                                      m_hModule, m_uiNaluCount);
            }
        }

        //Added the event for saturation with frame skipping to prevent unintent slow-down 
        //after the incoing bitrate is suddenly too much to handle because it reaches the max 
        //quantization, the frames are skipped.
        /// <summary>
        /// IDs of XMSL_EVENT_FRAME_SKIPPED Xmsl Events
        /// </summary>
        public struct Xmsl_FrameSkippedEvent 
        {
            /// <summary>
            /// The module handle (output field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// Frames skipped in last second
            /// </summary>
            public UInt32 m_uiSkipCount;

            /// <summary>
            /// Forwards to Equals over the handle and the skip count.
            /// </summary>
            public static bool operator ==(Xmsl_FrameSkippedEvent value1,
                                            Xmsl_FrameSkippedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_FrameSkippedEvent value1,
                                            Xmsl_FrameSkippedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the same module reports the same number of frames skipped in the last
            /// second.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_FrameSkippedEvent other = (Xmsl_FrameSkippedEvent)obj;

                return (m_hModule == other.m_hModule) &&
                       (m_uiSkipCount == other.m_uiSkipCount);
            }

            /// <summary>
            /// Example with handle hash 3 and 10 skipped frames: 3 becomes 12, plus 10 gives 22.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiSkipCount.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // Prints the handle and the per-second skip count on one line.
                return String.Format("Module handle = {0}, Frames skipped in last second = {1}", m_hModule, m_uiSkipCount);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_REDO_CONNECTION Xmsl Events
        /// </summary>
        public struct Xmsl_RedoConnectionEvent 
        {
            /// <summary>
            /// The module handle (output field)
            /// </summary>
            public UInt64 m_hModule;


            /// <summary>
            /// Forwards to Equals; only the module handle takes part.
            /// </summary>
            public static bool operator ==(Xmsl_RedoConnectionEvent value1,
                                           Xmsl_RedoConnectionEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_RedoConnectionEvent value1,
                                           Xmsl_RedoConnectionEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Two reconnection events are equal whenever they name the same module, so repeated
            /// events from one module cannot be told apart.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_RedoConnectionEvent other = (Xmsl_RedoConnectionEvent)obj;

                return (m_hModule == other.m_hModule);
            }

            public override int GetHashCode()
            {
                // The handle is the only field, so its hash is returned directly.
                return m_hModule.GetHashCode();
            }

            public override string ToString()
            {
                // Prints the handle in decimal.
                return String.Format("Module handle = {0}", m_hModule);
            }
        }


        /// <summary>
        /// IDs of XMSL_EVENT_FILE_FRAGMENT_SKIPPED Xmsl Events
        /// </summary>
        public struct Xmsl_FileFragmentSkippedEvent 
        {

            /// <summary>
            /// The module handle (output field)
            /// </summary>
            public UInt64 m_hModule;

            /// <summary>
            /// Time in milliseconds
            /// </summary>
            public UInt32 m_uiTimeMsec;

            /// <summary>
            /// Number of skipped frames
            /// </summary>
            public UInt32 m_uiFrameCount;

            /// <summary>
            /// Forwards to Equals over the handle, the time and the frame count.
            /// </summary>
            public static bool operator ==(Xmsl_FileFragmentSkippedEvent value1,
                                           Xmsl_FileFragmentSkippedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_FileFragmentSkippedEvent value1,
                                           Xmsl_FileFragmentSkippedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the module, the time in milliseconds and the number of skipped frames all
            /// match.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_FileFragmentSkippedEvent other = (Xmsl_FileFragmentSkippedEvent)obj;

                return (m_hModule == other.m_hModule) &&
                       (m_uiTimeMsec == other.m_uiTimeMsec) &&
                       (m_uiFrameCount == other.m_uiFrameCount);
            }

            /// <summary>
            /// Fields are folded in declaration order: handle, then time, then frame count.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_hModule.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiTimeMsec.GetHashCode(); }
                unchecked { hash = (hash << 2 | hash >> 30) + m_uiFrameCount.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // Prints the frame count before the time, the reverse of the order used by the
                // fields and the hash.
                return String.Format("Module handle = {0}, Frames skipped = {1}, ",
                                      m_hModule, m_uiFrameCount) +
                       String.Format("Time = {0} msec", m_uiTimeMsec);
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_MONITOR_HOT_PLUG_DETECTED Xmsl Events
        /// </summary>
        public struct Xmsl_MonitorHotPlugDetectedEvent 
        {
            /// <summary>
            /// Video out ID
            /// </summary>
            public Xmsl_VoutId m_oVoutId;

            /// <summary>
            /// TRUE if the Monitor has just been attached, FALSE if just detached
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public Boolean m_bPlugged;

            /// <summary>
            /// Forwards to Equals over the output ID and the plug state.
            /// </summary>
            public static bool operator ==(Xmsl_MonitorHotPlugDetectedEvent value1,
                                           Xmsl_MonitorHotPlugDetectedEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_MonitorHotPlugDetectedEvent value1,
                                           Xmsl_MonitorHotPlugDetectedEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Equal when the same video output reports the same transition, attached or detached.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_MonitorHotPlugDetectedEvent other = (Xmsl_MonitorHotPlugDetectedEvent)obj;

                // The output ID comparison uses the equality defined for its own type.
                return (m_oVoutId == other.m_oVoutId) &&
                       (m_bPlugged == other.m_bPlugged);
            }

            /// <summary>
            /// Starts from the output ID's own hash and then adds 1 or 0 for the plug flag after a
            /// shift.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_oVoutId.GetHashCode();
                unchecked { hash = (hash << 2 | hash >> 30) + m_bPlugged.GetHashCode(); }
                return hash;
            }

            public override string ToString()
            {
                // The ID is shown through its own ToString inside square brackets, followed by
                // "Attached" or "detached" according to the flag.
                return String.Format("Video out Id = [{0}], Monitor was {1}",
                                      m_oVoutId, m_bPlugged ? "Attached" : "detached");
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_NEW_CONTENT_KEY Xmsl Events
        /// </summary>
        public struct Xmsl_NewContentKeyEvent
        {
            /// <summary>
            /// IPv4 address packed into 32 bits. ToString treats the lowest byte as the first
            /// dotted part.
            /// </summary>
            public UInt32  m_uiIpAddress;
            
            /// <summary>
            /// Content key array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 104)]
            public byte[] m_auiContentKey;

            /// <summary>
            /// Forwards to Equals, which compares the address and the key contents, not the array
            /// reference.
            /// </summary>
            public static bool operator ==(Xmsl_NewContentKeyEvent value1,
                                           Xmsl_NewContentKeyEvent value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_NewContentKeyEvent value1,
                                           Xmsl_NewContentKeyEvent value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Compares the key by its bytes, not by array identity, so two separately marshaled
            /// copies of the same key are equal.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NewContentKeyEvent other = (Xmsl_NewContentKeyEvent)obj;

                // A null array is mapped to length -1. Two null keys therefore match, a null key
                // never matches an empty one, and arrays of different lengths fail before any byte
                // is read.
                bool bRes = m_uiIpAddress == other.m_uiIpAddress &&
                            (m_auiContentKey?.Length ?? -1) == (other.m_auiContentKey?.Length ?? -1);
                if (bRes)
                {
                    // Bytes are compared only when there is at least one. Equal lengths above zero
                    // mean the other array is also non-null, so SequenceEqual always gets two
                    // arrays. Two empty arrays are equal without the call.
                    if ((m_auiContentKey?.Length ?? -1) > 0)
                    {
                        bRes = m_auiContentKey.SequenceEqual(other.m_auiContentKey);
                    }
                }

                return bRes;
            }

            /// <summary>
            /// Mixes every key byte in order after the address. A null key and an empty key both
            /// leave only the address hash. They compare unequal in Equals, and unequal values are
            /// allowed to share a hash.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = m_uiIpAddress.GetHashCode();

                if ((m_auiContentKey?.Length ?? -1) > 0)
                {
                    foreach (byte b in m_auiContentKey)
                    {
                        // Each byte hashes to its own value, 0 to 255. Example with address hash 1
                        // and key bytes 3 and 4: 4 + 3 = 7, then 28 + 4 = 32. A key filled by
                        // marshaling has 104 bytes, so this loop runs 104 times.
                        unchecked { hash = (hash << 2 | hash >> 30) + b.GetHashCode(); }
                    }
                }

                return hash;
            }

            public override string ToString()
            {
                string strRes = String.Format("IP Address = {0}.{1}.{2}.{3}, ",
                                               m_uiIpAddress & 0xff,
                                              (m_uiIpAddress >> 8) & 0xff,
                                              (m_uiIpAddress >> 16) & 0xff,
                                              (m_uiIpAddress >> 24) & 0xff) +
                                "Content Key Length = " +
                                (m_auiContentKey?.Length.ToString() ?? "(null)");

                // The builder starts from the fixed part so that key bytes can be appended only
                // when there are some.
                StringBuilder sb = new StringBuilder(strRes);

                // An empty or null key stops after the length, with no key section at all.
                if ((m_auiContentKey?.Length ?? -1) > 0)
                {
                    // Append the content key
                    sb.Append(", Content Key = ");
                    // Shows at most the first four bytes in decimal, each followed by a space. A
                    // two-byte key prints just those two.
                    for (int i = 0; i < 4; i++)
                    {
                        if (m_auiContentKey.Length > i)
                        {
                            sb.Append(String.Format("{0} ", m_auiContentKey[i]));
                        }
                    }
                    // The ellipsis marks that bytes past the fourth were left out. It appears for
                    // any key filled by marshaling, because that fixes the length at 104.
                    if (m_auiContentKey.Length > 4) 
                    {
                        sb.Append("...");
                    }
                }

                // Example with key bytes 9, 8, 7, 6, 5: the key part reads "9 8 7 6 ...".
                return sb.ToString();
            }
        }

        /// <summary>
        /// IDs of XMSL_EVENT_NEW_CONTENT_KEY_IPV6 Xmsl Events
        /// </summary>
        public struct Xmsl_NewContentKeyIPv6Event
        {
            /// <summary>
            /// IPv6 address string
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String m_szIPv6Addr;

            /// <summary>
            /// Content key array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 104)]
            public byte[] m_auiContentKey;

            /// <summary>
            /// Forwards to Equals over the address string and the key bytes.
            /// </summary>
            public static bool operator ==(Xmsl_NewContentKeyIPv6Event value1,
                                           Xmsl_NewContentKeyIPv6Event value2)
            {
                return value1.Equals(value2);
            }

            /// <summary>
            /// Inverse of ==.
            /// </summary>
            public static bool operator !=(Xmsl_NewContentKeyIPv6Event value1,
                                           Xmsl_NewContentKeyIPv6Event value2)
            {
                return !(value1 == value2);
            }

            /// <summary>
            /// Same key rules as the IPv4 event, with the address held as text from a 64-character
            /// inline buffer.
            /// </summary>
            public override bool Equals(Object obj)
            {
                // if parameter is null return false.
                if (obj == null)
                {
                    return false;
                }

                if (this.GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_NewContentKeyIPv6Event other = (Xmsl_NewContentKeyIPv6Event)obj;

                // Address strings are compared ordinally, so the same IPv6 address written in two
                // forms, such as with and without zero compression, counts as different.
                bool bRes = m_szIPv6Addr == other.m_szIPv6Addr && 
                            (m_auiContentKey?.Length ?? -1) == (other.m_auiContentKey?.Length ?? -1);
                if (bRes)
                {
                    // As in the IPv4 event, SequenceEqual runs only when both arrays exist and
                    // share a positive length.
                    if ((m_auiContentKey?.Length ?? -1) > 0)
                    {
                        bRes = m_auiContentKey.SequenceEqual(other.m_auiContentKey);
                    }
                }

                return bRes;
            }

            /// <summary>
            /// Same byte-folding loop as the IPv4 event, starting from the address text instead of
            /// a number.
            /// </summary>
            public override int GetHashCode()
            {
                // A null address hashes as 0 instead of being dereferenced. Null and empty address
                // text both start from a fixed value, and the key bytes are added on top.
                int hash = m_szIPv6Addr?.GetHashCode() ?? 0;

                if ((m_auiContentKey?.Length ?? -1) > 0)
                {
                    foreach (byte b in m_auiContentKey)
                    {
                        // Example with address hash 0 and key bytes 1 and 2: 0 + 1 = 1, then 4 + 2
                        // = 6.
                        unchecked { hash = (hash << 2 | hash >> 30) + b.GetHashCode(); }
                    }
                }

                return hash;
            }

            public override string ToString()
            {
                // Null, empty or whitespace-only address text all print as "(empty)", so these
                // cases look alike in the output even though Equals tells them apart.
                string strRes = "IPv6 Address = " + (string.IsNullOrWhiteSpace(m_szIPv6Addr) ? "(empty)" : m_szIPv6Addr) +
                                ", Content Key Length = " +
                                (m_auiContentKey?.Length.ToString() ?? "(null)");

                // The key section is appended to this builder only when there are bytes to show.
                StringBuilder sb = new StringBuilder(strRes);

                // A null or empty key ends the text at its length.
                if ((m_auiContentKey?.Length ?? -1) > 0)
                {
                    // Append the content key
                    sb.Append(", Content Key = ");
                    // Shows at most four leading bytes in decimal, each followed by a space.
                    for (int i = 0; i < 4; i++)
                    {
                        if (m_auiContentKey.Length > i)
                        {
                            sb.Append(String.Format("{0} ", m_auiContentKey[i]));
                        }
                    }
                    // Marks a longer key with an ellipsis rather than printing all of its bytes.
                    if (m_auiContentKey.Length > 4) 
                    {
                        sb.Append("...");
                    }
                }

                // The result is the address, the key length and, when present, the shortened key
                // preview.
                return sb.ToString();
            }
        }
    }
}
