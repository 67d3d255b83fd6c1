/*
 * Defines the managed mirrors of event, statistics and capability records exchanged with Solnerel
 * modules, each laid out sequentially so the interop marshaller places fields in declaration
 * order. Every struct here except the user message event pairs == and != with an Equals override
 * that rejects null or another runtime type, unboxes, and compares fields. GetHashCode in each
 * struct feeds the same fields through one shift, OR and add fold, so values that compare equal
 * hash alike. Where a record carries a type or flag set saying which members matter (audio glitch
 * type, session active parameters, video content active parameters), Equals, GetHashCode and
 * ToString all look only at the members that selector enables. ToString renders the fields as
 * text, several with the invariant culture.
 */
using System;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
    /// <summary>
    /// Native methods and associated data structures
    /// </summary>
    public partial class NativeMethods
    {
        #region structures
        /// <summary>
        /// Xmsl_MessageEvent
        /// 
        /// Carries user messages received by a module.
        /// </summary>
        public partial struct Xmsl_UserMessageEvent
        {
            /// <summary>
            /// GetHashCode
            /// 
            /// Override default instance of GetHashCode()
            /// </summary>
            /// <returns>Hash value for the instance object</returns>
            public override int GetHashCode()
            {
                // Seeds the hash with the module handle. The fold used here and in every struct
                // below shifts the running value left two bits, ORs in that value shifted right
                // 30, then adds the next field's hash: a running value of 5 and a next hash of 3
                // give (5 << 2) | (5 >> 30) = 20 | 0 = 20, plus 3 = 23. In C#'s default unchecked
                // context the additions wrap instead of throwing.
                int iHashVal = m_hModule.GetHashCode();
                // m_szIpAddress?.GetHashCode() yields an int?, so the addition is lifted: when the
                // address is null the whole sum is null and ?? sets the running value to 0, which
                // drops the module handle's contribution for that case.
                iHashVal = (((iHashVal << 2) | (iHashVal >> 30)) + m_szIpAddress?.GetHashCode()) ?? 0;
                // The declared size is mixed in whether or not any payload is hashed, so two
                // messages with equal headers but different stated sizes get different inputs
                // here.
                iHashVal = ((iHashVal << 2) | (iHashVal >> 30)) + m_uiMessageSizeBytes.GetHashCode();
                // Compute hash value from array values
                if ((m_uiMessageSizeBytes != 0) && (m_puiMessage != null))
                {
                    // Payload hashing runs only when the stated size is non-zero and the array
                    // exists; it then covers every element of the array, each taken as a byte,
                    // whatever the stated size.
                    foreach (byte ui in m_puiMessage)
                    {
                        // A byte's hash is its value, so bytes 1 then 2 after a running value of
                        // 10 give 40 + 1 = 41, then 164 + 2 = 166.
                        iHashVal = ((iHashVal << 2) | (iHashVal >> 30)) + ui.GetHashCode();
                    }
                }

                // Two messages with the same module, address, size and payload bytes always
                // produce the same value.
                return iHashVal;
            }

            /// <summary>
            /// ToString
            /// 
            /// Return a string representation of the xmsl_MessageEvent
            /// </summary>
            /// <returns>A string representation of module ID, IP address, message length</returns>
            public override string ToString()
            {
                // Prints only the header fields, never the payload; a null address is formatted by
                // string.Format as an empty string.
                return string.Format("Module ID = {0}, m_szIpAddress = {1}, ", m_hModule, m_szIpAddress) +
                    string.Format("Message Size = {0}", m_uiMessageSizeBytes);
            }
        }

        /// <summary>
        /// Xmsl_FirstFrameReadyEvent
        /// 
        /// Information provided when the module's video output provides the first frame
        /// of the advised video mode. 
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]        
        public struct Xmsl_FirstFrameReadyEvent
        {
            /// <summary>Module ID</summary>
            public ulong m_hModule;

            /// <summary>Input A = 0 or Input B = 1</summary>
            public uint m_uiInputIndex;

            /// <summary>
            /// Monotonic microsecond Timestamp based on the time since power up
            /// which is common to all Solnerel modules and can be used for relative
            /// comparisons (start - end)
            /// </summary>
            public ulong m_uiTimestampUsec;

            /// <summary>
            /// Forwards to Equals, boxing value2 into an object; from this operator the null and
            /// type guards always pass, so the field comparison decides the result. The same
            /// pattern is used by every == operator in this file.
            /// </summary>
            public static bool operator ==(Xmsl_FirstFrameReadyEvent value1, Xmsl_FirstFrameReadyEvent value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_FirstFrameReadyEvent value1, Xmsl_FirstFrameReadyEvent value2) => !(value1 == value2);

            /// <summary>
            /// Returns false for null and for any boxed object of another runtime type, even a
            /// different event struct with identical field values, so the unboxing cast below
            /// cannot throw InvalidCastException.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // GetType on a struct is exact, so only a boxed Xmsl_FirstFrameReadyEvent reaches
                // the cast; every other Equals override in this file uses the same guard.
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_FirstFrameReadyEvent structure = (Xmsl_FirstFrameReadyEvent)obj;
                // All three fields count, so the same module and input reporting first frames at
                // different timestamps are different events.
                return (m_hModule == structure.m_hModule) &&
                    (m_uiInputIndex == structure.m_uiInputIndex) &&
                    (m_uiTimestampUsec == structure.m_uiTimestampUsec);
            }

            public override int GetHashCode()
            {
                // Example: a module hash of 7, input index 1 and timestamp hash 100 give 7 << 2 =
                // 28, + 1 = 29, then 29 << 2 = 116, + 100 = 216.
                int iHashCode = m_hModule.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiInputIndex.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiTimestampUsec.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                // Uses string.Format without a format provider, so the current culture applies,
                // unlike the statistics structs below that pass the invariant culture.
                return string.Format("Module ID = {0}, Input Index = {1}, Monotonic microsecond Timestamp = {2}",
                    m_hModule, m_uiInputIndex, m_uiTimestampUsec);
            }
        }

        /// <summary>
        /// Xmsl_AudioGlitchEvent
        /// 
        /// Carries information about an audio content glitch.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_AudioGlitchEvent
        {
            public ulong m_hModule;
            /// <summary>
            /// Glitch kind; besides being compared itself, it decides whether m_uiNbSamplesDropped
            /// takes part in Equals, GetHashCode and ToString.
            /// </summary>
            public Xmsl_AudioGlitchType m_eType;

            /// <summary>
            /// Counted by equality, hashing and printing only when m_eType is
            /// XmslAudioGlitch_SamplesDropped; for any other glitch type its value is ignored by
            /// all three.
            /// </summary>
            public uint m_uiNbSamplesDropped;

            public static bool operator ==(Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2) => !(value1 == value2);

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

                Xmsl_AudioGlitchEvent structure = (Xmsl_AudioGlitchEvent)obj;

                // Module and type must match first; once they do, both sides share the same type,
                // so testing this instance's type alone decides whether the dropped-sample counts
                // must also match.
                bool areEqual = (m_hModule == structure.m_hModule) && 
                    (m_eType == structure.m_eType);
                
                // Example: two SamplesDropped glitches on one module with counts 4 and 9 are
                // unequal, while two glitches of another type holding those same counts are equal.
                if (areEqual && (m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped))
                {
                    areEqual = m_uiNbSamplesDropped == structure.m_uiNbSamplesDropped;
                }

                return areEqual;
            }

            public override int GetHashCode()
            {
                int iHashCode = m_hModule.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eType.GetHashCode();
                // The count is folded in under exactly the condition Equals compares it, so
                // records Equals treats as equal because their counts are ignored also share a
                // hash.
                if (m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped)
                {
                    iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiNbSamplesDropped.GetHashCode();
                }
                return iHashCode;
            }

            public override string ToString()
            {
                // Appends the dropped-sample count only for the SamplesDropped type, giving for
                // example "Module ID = 3, Glitch Type = XmslAudioGlitch_SamplesDropped, Sample
                // Dropped = 4"; other types end after the glitch type.
                return string.Format("Module ID = {0}, Glitch Type = {1}", m_hModule, m_eType) +
                    ((m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped) 
                    ? string.Format(", Sample Dropped = {0}", m_uiNbSamplesDropped) 
                    : string.Empty);
            }
        }

        /// <summary>
        /// Sync with module group event
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_SyncWithGroupEvent
        {
            /// <summary>
            /// Module, input and sync group identifiers all take part in equality and hashing, so
            /// the same input joining a different group counts as a different event.
            /// </summary>
            public ulong m_hModule;
            public uint m_uiInputIndex;
            public uint m_uiSyncGroupId;

            public static bool operator ==(Xmsl_SyncWithGroupEvent value1, Xmsl_SyncWithGroupEvent value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_SyncWithGroupEvent value1, Xmsl_SyncWithGroupEvent value2) => !(value1 == value2);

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

                Xmsl_SyncWithGroupEvent structure = (Xmsl_SyncWithGroupEvent)obj;
                // Field-by-field comparison in declaration order; the first mismatch
                // short-circuits the rest.
                return (m_hModule == structure.m_hModule) && 
                    (m_uiInputIndex == structure.m_uiInputIndex) &&
                    (m_uiSyncGroupId == structure.m_uiSyncGroupId);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_hModule.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiInputIndex.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiSyncGroupId.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format("Module ID = {0}, ", m_hModule) +
                    string.Format("Input Index = {0}, ", m_uiInputIndex) +
                    string.Format("Sync Group ID = {0}", m_uiSyncGroupId);
            }
        }

        /// <summary>
        /// Video output blank/unblank event
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_VoutBlankUnblankEvent
        {
            /// <summary>
            /// The module handle is the only member, so equality, the hash and the text all reduce
            /// to it; no member records whether the event was a blank or an unblank.
            /// </summary>
            public ulong m_hModule;

            public static bool operator ==(Xmsl_VoutBlankUnblankEvent value1, Xmsl_VoutBlankUnblankEvent value2) => value1.Equals(value2);
            
            public static bool operator !=(Xmsl_VoutBlankUnblankEvent value1, Xmsl_VoutBlankUnblankEvent value2) => !(value1 == value2);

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

                Xmsl_VoutBlankUnblankEvent structure = (Xmsl_VoutBlankUnblankEvent)obj;
                return m_hModule == structure.m_hModule;
            }

            public override int GetHashCode()
            {
                // The single-field form of the hash: the handle's own hash is returned without any
                // fold step.
                return m_hModule.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("Module ID = {0}", m_hModule);
            }
        }

        /// <summary>
        /// Event raised when frame rate moderation state changes, either start moderating
        /// or stop moderating.  It is also raised when the moderation divisor changes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_FrameRateModerationEvent
        {
            public ulong m_hModule;

            /// <summary>
            /// Zero - re-enable frame rate moderation
            /// One (non-zero) - disable frame rate moderation
            /// </summary>
            public uint m_uiFpsDivisor;

            public static bool operator ==(Xmsl_FrameRateModerationEvent value1, Xmsl_FrameRateModerationEvent value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_FrameRateModerationEvent value1, Xmsl_FrameRateModerationEvent value2) => !(value1 == value2);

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

                Xmsl_FrameRateModerationEvent structure = (Xmsl_FrameRateModerationEvent)obj;
                // Compares the raw divisor, so each distinct non-zero value is a distinct event
                // even though the field comment groups every non-zero value together.
                return (m_hModule == structure.m_hModule) &&
                    (m_uiFpsDivisor == structure.m_uiFpsDivisor);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_hModule.GetHashCode();
                // Example: a module hash of 7 and a divisor of 2 give 28 + 2 = 30.
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiFpsDivisor.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format("Module ID = {0}, ", m_hModule) +
                    string.Format("FPS Divisor = {0}", m_uiFpsDivisor);
            }
        }

        /// <summary>
        /// Event raised when passthrough state changes, either enter passthrough or exit
        /// passthrough 
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_PassthroughModeEvent
        {
            public ulong m_hModule;
            public uint m_uiInputIndex;

            /// <summary>
            /// Marshals m_bEnter as a 4-byte Win32 BOOL; the attribute sits above the doc comment
            /// but still applies to the field that follows.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            /// <summary>
            /// Zero false - when exit passthrough
            /// One (non-zero) true - when enter passthrough
            /// </summary>
            public bool m_bEnter;

            public static bool operator ==(Xmsl_PassthroughModeEvent value1, Xmsl_PassthroughModeEvent value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_PassthroughModeEvent value1, Xmsl_PassthroughModeEvent value2) => !(value1 == value2);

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

                Xmsl_PassthroughModeEvent structure = (Xmsl_PassthroughModeEvent)obj;
                return (m_hModule == structure.m_hModule) &&
                    (m_uiInputIndex == structure.m_uiInputIndex) &&
                    (m_bEnter == structure.m_bEnter);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_hModule.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiInputIndex.GetHashCode();
                // A bool hashes to 1 for true and 0 for false, so entering versus leaving
                // passthrough on the same module and input changes only this last addend, by one.
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_bEnter.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format("Module ID = {0}, ", m_hModule) +
                    string.Format("Input Index = {0}, ", m_uiInputIndex) +
                    string.Format("Enter Passthrough = {0}", m_bEnter);
            }
        }

        /// <summary>
        /// Xmsl_ModuleStats
        /// 
        /// Current time, current buffer count, and current byte count
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_ModuleStats
        {
            /// <summary>Time since last power cycle in microseconds</summary>
            public ulong m_uiTimeUsec;

            /// <summary>Buffer count</summary>
            public ulong m_uiBufferCount;

            /// <summary>Byte count</summary>
            public ulong m_uiByteCount;

            public static bool operator ==(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2) => !(value1 == value2);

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

                Xmsl_ModuleStats structure = (Xmsl_ModuleStats)obj;
                // All three counters count, including the timestamp, so two snapshots taken at
                // different times are unequal even when the buffer and byte counts have not moved.
                return (m_uiBufferCount == structure.m_uiBufferCount) &&
                    (m_uiByteCount == structure.m_uiByteCount) &&
                    (m_uiTimeUsec == structure.m_uiTimeUsec);
            }

            public override int GetHashCode()
            {
                // Folds in buffer, byte, time order rather than declaration order; only agreement
                // with Equals matters, and Equals compares the same three fields.
                int iHashCode = m_uiBufferCount.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiByteCount.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiTimeUsec.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                // The invariant culture keeps the numbers free of culture-specific formatting when
                // the text is logged or compared.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Buffer count = {0}, Byte count = {1}, Time = {2}us",
                    m_uiBufferCount, m_uiByteCount, m_uiTimeUsec);
            }
        }

        /// <summary>
        /// Xmsl_ModuleStatsEx
        /// 
        /// Current time, current buffer count, and current byte count
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_ModuleStatsEx
        {
            /// <summary>Time since last power cycle in microseconds</summary>
            public ulong m_uiTimeUsec;

            /// <summary>Buffer count</summary>
            public ulong m_uiBufferCount;

            /// <summary>Byte count</summary>
            public ulong m_uiByteCount;
            
            public static bool operator ==(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2) => !(value1 == value2);

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                // Xmsl_ModuleStatsEx has the same three counters as Xmsl_ModuleStats, but this
                // runtime-type check makes Equals between the two types return false.
                if (GetType() != obj.GetType())
                {
                    return false;
                }

                Xmsl_ModuleStatsEx structure = (Xmsl_ModuleStatsEx)obj;
                return (m_uiBufferCount == structure.m_uiBufferCount) &&
                    (m_uiByteCount == structure.m_uiByteCount) &&
                    (m_uiTimeUsec == structure.m_uiTimeUsec);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_uiBufferCount.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiByteCount.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiTimeUsec.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                // Prints time first, then bytes, then buffers, a different order from
                // Xmsl_ModuleStats.ToString.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Time since start = {0} us, Byte count = {1}, Buffer count = {2}",
                    m_uiTimeUsec, m_uiByteCount, m_uiBufferCount);
            }
        }

        /// <summary>
        /// Video transition effect parameters
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_TransitionParam
        {
            /// <summary>Start effect, e.g. FadeIn</summary>
            public Xmsl_VideoTransitEffect m_eStartVte;

            /// <summary>Support "FadeOutIn"</summary>
            public Xmsl_VideoTransitEffectExt m_eStartVteExt;

            /// <summary>Stop effect, e.g. FadeOut</summary>
            public Xmsl_VideoTransitEffect m_eStopVte;

            /// <summary>Support "FadeOutInToBlack"</summary>
            public Xmsl_VideoTransitEffectExt m_eStopVteExt;
        
            /// <summary>VTE duration in milliseconds</summary>
            public uint m_uiVteDurationMsec;

            public static bool operator ==(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2) => !(value1 == value2);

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

                Xmsl_TransitionParam structure = (Xmsl_TransitionParam)obj;
                // Both effects, both extended effects and the duration must all match; a changed
                // duration alone makes two transitions unequal.
                return (m_eStartVte == structure.m_eStartVte) &&
                    (m_eStartVteExt == structure.m_eStartVteExt) &&
                    (m_eStopVte == structure.m_eStopVte) &&
                    (m_eStopVteExt == structure.m_eStopVteExt) &&
                    (m_uiVteDurationMsec == structure.m_uiVteDurationMsec);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_eStartVte.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eStartVteExt.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eStopVte.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eStopVteExt.GetHashCode();
                // Five addends folded in declaration order, the same fields Equals compares.
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiVteDurationMsec.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,"Start effect = {0} (Extended = {1}), Stop effect = {2} (Extended = {3}), Duration = {4}ms",
                    m_eStartVte, m_eStartVteExt, m_eStopVte, m_eStopVteExt, m_uiVteDurationMsec);
            }
        }

        /// <summary>
        /// Font face
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_FontFace
        {
            public Xmsl_FontStyle m_eStyle;           // 4 bytes

            public Xmsl_Charmap m_eCharmap;           // 4 bytes

            /// <summary>
            /// Marshalled as a 4-byte BOOL like the other bool members in this file.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bFixedWidth;

            /// <summary>
            /// The name is marshalled as an inline character array of 80 elements inside the struct
            /// rather than as a pointer, so it takes fixed space in the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string m_szName;

            public static bool operator ==(Xmsl_FontFace value1, Xmsl_FontFace value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_FontFace value1, Xmsl_FontFace value2) => !(value1 == value2);
     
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
           
                Xmsl_FontFace structure = (Xmsl_FontFace)obj;
                // string == compares by content and treats two null names as equal.
                return (m_eStyle == structure.m_eStyle) &&
                    (m_eCharmap == structure.m_eCharmap) &&
                    (m_bFixedWidth == structure.m_bFixedWidth) &&
                    (m_szName == structure.m_szName);
            }

            public override int GetHashCode()
            {
                // A null name starts the hash at 0, in line with Equals treating two null names as
                // equal.
                int iHashCode = m_szName?.GetHashCode() ?? 0;
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eCharmap.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_eStyle.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_bFixedWidth.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                // Renders the name, then the style, then " (fixed width)" only when that flag is
                // true, then the charmap in parentheses.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}{2} ({3})",
                    m_szName, m_eStyle, 
                    m_bFixedWidth ? " (fixed width)" : string.Empty, 
                    m_eCharmap);
            }
        }

        /// <summary>
        /// Session parameters
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_SessionParam
        {
            /// <summary>
            /// Flag set naming the members in use; its m_bEventCallback bit decides whether
            /// m_pfnEventNotifyCallback counts in Equals and GetHashCode.
            /// </summary>
            public SessionActiveParams m_uiActiveParams;
            public Xmsl_EventNotifyCb m_pfnEventNotifyCallback;
            /// <summary>
            /// Compared and hashed by value whatever the flags say.
            /// </summary>
            public nint m_pvUserData;

            public static bool operator ==(Xmsl_SessionParam value1, Xmsl_SessionParam value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_SessionParam value1, Xmsl_SessionParam value2) => !(value1 == value2);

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

                Xmsl_SessionParam structure = (Xmsl_SessionParam)obj;

                bool areEqual = (m_uiActiveParams == structure.m_uiActiveParams) &&
                    (m_pvUserData == structure.m_pvUserData);
                // The flags are equal on both sides by now, so testing this instance's flag is
                // enough; with the callback flag clear, two sessions holding different callbacks
                // are equal.
                if (areEqual && m_uiActiveParams.HasFlag(SessionActiveParams.m_bEventCallback))
                {
                    areEqual = m_pfnEventNotifyCallback == structure.m_pfnEventNotifyCallback;
                }
                return areEqual;
            }

            public override int GetHashCode()
            {
                int iHashCode = m_uiActiveParams.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_pvUserData.GetHashCode();
                // Adds 0 instead of the callback's hash when the flag is clear, mirroring Equals
                // so an ignored callback cannot split equal values into different hashes.
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + 
                    (m_uiActiveParams.HasFlag(SessionActiveParams.m_bEventCallback) ? m_pfnEventNotifyCallback.GetHashCode() : 0);
                return iHashCode;
            }

            public override string ToString()
            {
                // Prints only the flag set; the callback and user data never appear in the text.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,"Session active elements = {0}",
                    m_uiActiveParams);
            }
        }

        /// <summary>
        /// Audio I/O capabilities
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_AudioIoInfo
        {
            public Xmsl_AudioIoType m_eType;                   
            /// <summary>
            /// Both members are compared and hashed; Xmsl_IoInfo below relies on this struct's ==
            /// operator and GetHashCode for its own.
            /// </summary>
            public Xmsl_AudioFormat m_flSupportedFormats; 

            public static bool operator ==(Xmsl_AudioIoInfo value1, Xmsl_AudioIoInfo value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_AudioIoInfo value1, Xmsl_AudioIoInfo value2) => !(value1 == value2);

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

                Xmsl_AudioIoInfo structure = (Xmsl_AudioIoInfo)obj;
                return (m_eType == structure.m_eType) &&
                    (m_flSupportedFormats == structure.m_flSupportedFormats);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_eType.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_flSupportedFormats.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,"Type = {0}, Supported formats = [{1}]",
                    m_eType, m_flSupportedFormats);
            }
        }

        /// <summary>
        /// Xmsl_IoInfo
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_IoInfo
        {
            public Xmsl_IoInfoType m_eType;
            public Xmsl_AudioIoInfo m_oAudio;

            public static bool operator ==(Xmsl_IoInfo value1, Xmsl_IoInfo value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_IoInfo value1, Xmsl_IoInfo value2) => !(value1 == value2);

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

                Xmsl_IoInfo structure = (Xmsl_IoInfo)obj;
                // m_oAudio == structure.m_oAudio invokes Xmsl_AudioIoInfo's operator, which is its
                // field-wise Equals; the nested record is compared for every m_eType value.
                return (m_eType == structure.m_eType) &&
                    (m_oAudio == structure.m_oAudio);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_eType.GetHashCode();
                // The inner struct's folded hash enters as a single addend.
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_oAudio.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                // Embeds Xmsl_AudioIoInfo.ToString in brackets, so the text nests, e.g. "Type = A,
                // Audio I/O info = [Type = B, Supported formats = [C]]".
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,"Type = {0}, Audio I/O info = [{1}]",
                    m_eType, m_oAudio);
            }
        }

        /// <summary>
        /// Audio Volume info
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_AudioVolumeInfo
        {
            /// <summary>volume index </summary>
            public uint m_uiMinVolume;   
         
            /// <summary>volume index </summary>
            public uint m_uiMaxVolume;      
       
            /// <summary>
            /// Current volume on the same index scale as the min and max fields above.
            /// </summary>
            public uint m_uiCurVolume;

            /// <summary>
            /// Mute is held apart from the volume index, so a muted record still reports its
            /// current volume and gain.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bMuted;

            /// <summary>audio level control gain in dB</summary>
            public int m_iMinVolumeGainDb;   
            
            /// <summary>audio level control gain in dB</summary>
            public int m_iMaxVolumeGainDb;
            
            /// <summary>
            /// Current gain in dB, on the same signed scale as the min and max gain fields above.
            /// </summary>
            public int m_iCurVolumeGainDb;

            public static bool operator ==(Xmsl_AudioVolumeInfo value1, Xmsl_AudioVolumeInfo value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_AudioVolumeInfo value1, Xmsl_AudioVolumeInfo value2) => !(value1 == value2);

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

                Xmsl_AudioVolumeInfo structure = (Xmsl_AudioVolumeInfo)obj;
                // All seven members take part; any change in an index, the mute state or a gain
                // breaks equality.
                return (m_uiMinVolume == structure.m_uiMinVolume) &&
                    (m_uiMaxVolume == structure.m_uiMaxVolume) &&
                    (m_uiCurVolume == structure.m_uiCurVolume) &&
                    (m_bMuted == structure.m_bMuted) &&
                    (m_iMinVolumeGainDb == structure.m_iMinVolumeGainDb) &&
                    (m_iMaxVolumeGainDb == structure.m_iMaxVolumeGainDb) &&
                    (m_iCurVolumeGainDb == structure.m_iCurVolumeGainDb);
            }

            public override int GetHashCode()
            {
                int iHashCode = m_uiMinVolume.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiMaxVolume.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_uiCurVolume.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_bMuted.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_iMinVolumeGainDb.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_iMaxVolumeGainDb.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) + m_iCurVolumeGainDb.GetHashCode();
                return iHashCode;
            }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,"Volume min = {0}, max = {1}, current = {2}, muted = {3}; Gain min = {4}, max = {5} current = {6}",
                    m_uiMinVolume, m_uiMaxVolume, m_uiCurVolume, m_bMuted, m_iMinVolumeGainDb, m_iMaxVolumeGainDb, m_iCurVolumeGainDb);
            }
        }

        /// <summary>
        /// Video content report in which m_uiActiveParams marks which of the five members below
        /// hold valid data; members whose flag is clear are ignored by Equals, GetHashCode and
        /// ToString, so their contents do not matter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Xmsl_VideoContentInfo
        {
            /// <summary>
            /// An encoding of the active video content settings
            /// </summary>
            public VideoContentInfoActiveParams m_uiActiveParams; 
            
            /// <summary>Whether or not video is present</summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool m_bVideoPresent;                    
            
            /// <summary>Video mode</summary>
            public Xmsl_VideoMode m_oMode;                  
            
            /// <summary>Pixel format</summary>
            public Xmsl_PixelFormat m_ePixelFormat;      
           
            /// <summary>
            /// The MarshalAs attribute comes before the doc comment yet still marshals m_bEncrypted
            /// as a 4-byte BOOL; the same holds for m_bLowLatency below.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            /// <summary>Whether or not video is encrypted</summary>
            public bool m_bEncrypted;                       
            
            [MarshalAs(UnmanagedType.Bool)]
            /// <summary>Whether or not low latency mode is enabled</summary>
            public bool m_bLowLatency;                     

            public static bool operator ==(Xmsl_VideoContentInfo value1, Xmsl_VideoContentInfo value2) => value1.Equals(value2);

            public static bool operator !=(Xmsl_VideoContentInfo value1, Xmsl_VideoContentInfo value2) => !(value1 == value2);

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

                Xmsl_VideoContentInfo structure = (Xmsl_VideoContentInfo)obj;

                // check each active parameter flag
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) !=
                    structure.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent))
                {
                    return false;
                }
                // Each member gets two checks: both sides must agree on whether its flag is set,
                // then, only when it is set, the values must match. Example: with m_bVideoPresent
                // clear on both, differing presence values still pass; with it set on only one
                // side, the records differ.
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) &&
                    (m_bVideoPresent != structure.m_bVideoPresent))
                {
                    return false;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) !=
                    structure.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode))
                {
                    return false;
                }
                // Uses the != that Xmsl_VideoMode provides, so that type's own definition decides
                // whether two modes match.
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) &&
                    (m_oMode != structure.m_oMode))
                {
                    return false;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) !=
                    structure.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) &&
                    (m_ePixelFormat != structure.m_ePixelFormat))
                {
                    return false;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) !=
                    structure.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) &&
                    (m_bEncrypted != structure.m_bEncrypted))
                {
                    return false;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) !=
                    structure.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency))
                {
                    return false;
                }
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) &&
                    (m_bLowLatency != structure.m_bLowLatency))
                {
                    return false;
                }

                // no structural differences found
                return true;
            }

            public override int GetHashCode()
            {
                // Starts from the whole flag value, then adds each member's hash only when its
                // flag is set and 0 otherwise, so members Equals ignores never change the result.
                int iHashCode = m_uiActiveParams.GetHashCode();
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) +
                    (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) ? m_bVideoPresent.GetHashCode() : 0);
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) +
                    (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) ? m_oMode.GetHashCode() : 0);
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) +
                    (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) ? m_ePixelFormat.GetHashCode() : 0);
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) +
                    (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) ? m_bEncrypted.GetHashCode() : 0);
                iHashCode = ((iHashCode << 2) | (iHashCode >> 30)) +
                    (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) ? m_bLowLatency.GetHashCode() : 0);
                return iHashCode;
            }

            public override string ToString()
            {
                // Builds a comma-separated list of only the valid members, in fixed order; with
                // none of the five flags set it returns an empty string.
                string memberString = string.Empty;
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent))
                {
                    // The separator is written only once something precedes it, so the list never
                    // starts with a comma.
                    if (memberString.Length > 0)
                    {
                        memberString += ", ";
                    }
                    // A bool concatenates as True or False: with the present and encrypted flags
                    // set, presence true and encryption false, the result is "Video Present True,
                    // Encrypted False".
                    memberString += "Video Present " + m_bVideoPresent;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode))
                {
                    if (memberString.Length > 0)
                    {
                        memberString += ", ";
                    }
                    // The mode contributes its own ToString text.
                    memberString += "Video Mode " + m_oMode;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat))
                {
                    if (memberString.Length > 0)
                    {
                        memberString += ", ";
                    }
                    memberString += "Pixel Format " + m_ePixelFormat;
                }

                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted))
                {
                    if (memberString.Length > 0)
                    {
                        memberString += ", ";
                    }
                    memberString += "Encrypted " + m_bEncrypted;
                }
                
                if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency))
                {
                    if (memberString.Length > 0)
                    {
                        memberString += ", ";
                    }
                    memberString += "Low latency " + m_bLowLatency;
                }

                return memberString;
            }
        }
        #endregion
    }
}
