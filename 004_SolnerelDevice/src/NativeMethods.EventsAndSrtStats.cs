/*
 * Defines value-type payloads for native events and SRT transport statistics, laid out
 * sequentially with the platform's default packing so that marshaling can copy them field by field
 * to and from native memory. Each struct gives value equality: its == operator calls
 * Equals(object), which returns false for null or a different runtime type and then compares
 * fields. The hash methods fold fields in a fixed order with a two-bit shift-or and then an add,
 * and they skip fields that Equals ignores, so equal values always hash equally. ToString builds
 * one-line text for logs. No state is shared and no call order is required.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Device {
    public partial class NativeMethods {
        #region Event Structure Definitions
        /// <summary>
        /// Carries only an address string. CharSet.Auto lets the runtime choose ANSI or Unicode for
        /// the platform. ByValTStr with SizeConst 64 reserves a fixed inline buffer of 64
        /// characters that includes the terminating null, so a longer string is cut to 63
        /// characters when marshaled to native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet=CharSet.Auto)]
        public struct Xmsl_InvalidateContentKeyEvent {
            /// <summary>
            /// This is the struct's only field, so equality, hashing and text all depend on it
            /// alone.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_szIpAddress;

            #region Overridden Methods

            /// <summary>
            /// Delegates to Equals(object), so the right operand is boxed on every comparison. Two
            /// default values, both with a null address, compare equal because string == treats two
            /// nulls as equal.
            /// </summary>
            public static bool operator == (Xmsl_InvalidateContentKeyEvent value1, Xmsl_InvalidateContentKeyEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_InvalidateContentKeyEvent value1, Xmsl_InvalidateContentKeyEvent value2) {
                // Defined as the negation of ==, so the two operators can never disagree.
                return !(value1 == value2);
            }

            /// <summary>
            /// Accepts only a boxed value of exactly this struct type. The string == below is
            /// ordinal and case-sensitive, so two addresses that differ only in letter case are
            /// unequal.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                // The unboxing cast cannot fail here because the runtime type was matched just
                // above.
                Xmsl_InvalidateContentKeyEvent evt = (Xmsl_InvalidateContentKeyEvent)obj;
                return m_szIpAddress == evt.m_szIpAddress;
            }

            public override int GetHashCode() {
                // A null address hashes to 0, which matches Equals treating two null addresses as
                // equal.
                return m_szIpAddress?.GetHashCode() ?? 0;
            }

            public override string ToString() {
                // Null, empty and whitespace-only addresses all print as "(empty)", so the log
                // line never shows a blank value.
                return $"IPv6 Address = { ((string.IsNullOrWhiteSpace(m_szIpAddress)) ? "(empty)" : m_szIpAddress) }"
                    + $", Last content key is now invalid."
                    ;
            }
            #endregion
        }

        /// <summary>
        /// Pairs a module handle and a sender address with a declared message byte count and a
        /// managed byte array. The count and the array length are separate values, and equality
        /// reads both of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0, CharSet=CharSet.Auto)]
        public struct Xmsl_UserMessageEvent {
            public UInt64 m_hModule; //< The module that sent this message
            /// <summary>
            /// The same 64-character inline string as in the content-key event, with the character
            /// set chosen by this struct's CharSet.Auto.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string m_szIpAddress;
            /// <summary>
            /// Declared byte count. Equals and GetHashCode look at the message bytes only when this
            /// count is non-zero.
            /// </summary>
            public UInt32 m_uiMessageSizeBytes;
            /// <summary>
            /// A managed array reference rather than an inline buffer. Equals treats null and empty
            /// as different, because a null array's length is mapped to -1 and an empty array's
            /// length is 0.
            /// </summary>
            public byte[] m_puiMessage;

            #region Overridden Methods

            public static bool operator ==(Xmsl_UserMessageEvent value1, Xmsl_UserMessageEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_UserMessageEvent value1, Xmsl_UserMessageEvent value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// Checks the cheap scalar fields and array lengths first, and runs the byte-by-byte
            /// comparison only when those already match.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_UserMessageEvent evt = (Xmsl_UserMessageEvent)obj;

                // First pass: compares the scalar fields and the array lengths, with a null array
                // counted as length -1. For example, a null array against an empty one gives -1
                // versus 0, so the values are unequal even when their declared sizes match.
                bool isEqual = m_hModule == evt.m_hModule
                            && m_szIpAddress == evt.m_szIpAddress
                            && m_uiMessageSizeBytes == evt.m_uiMessageSizeBytes
                            && (m_puiMessage?.Length ?? -1) == (evt.m_puiMessage?.Length ?? -1);

                // Contents are compared only when the declared size is non-zero. With
                // m_uiMessageSizeBytes at 0, two arrays of equal length but different bytes still
                // compare equal, and GetHashCode matches this by skipping the bytes under the same
                // condition.
                if (isEqual && m_uiMessageSizeBytes > 0) {
                    // Reaching this point means the lengths already matched, so a positive length
                    // on this side guarantees that evt.m_puiMessage is non-null before
                    // SequenceEqual reads it.
                    if ((m_puiMessage?.Length ?? -1) > 0) {
                        isEqual = m_puiMessage.SequenceEqual(evt.m_puiMessage);
                    }
                }

                return isEqual;
            }

            public override int GetHashCode() {
                // UInt64.GetHashCode XORs the low and high 32-bit halves, so every bit of the
                // module handle can affect the starting value.
                int hash = m_hModule.GetHashCode();
                // The shift-or moves the accumulated bits before each new field is added, so
                // fields land at different bit positions and their order matters. For a
                // non-negative hash such as 0x40000001, the result is 0x00000004 | 0x1 = 5, which
                // is a two-bit left rotation.
                hash = (hash << 2) | (hash >> 30);
                // A null address adds 0, which stays consistent with two null addresses being
                // equal.
                hash = hash + (m_szIpAddress?.GetHashCode() ?? 0);
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiMessageSizeBytes.GetHashCode();
                // Bytes are folded in one at a time only when the size is non-zero and the array
                // exists. An empty array adds nothing. byte.GetHashCode returns the byte value
                // itself, so the bytes {1, 2} add 1 after one shift and 2 after the next.
                if (m_uiMessageSizeBytes != 0 && m_puiMessage != null) {
                    foreach (byte val in m_puiMessage) {
                        hash = (hash << 2) | (hash >> 30);
                        hash += val.GetHashCode();
                    }
                }

                return hash;
            }

            public override string ToString() {
                // The message bytes are left out of the text. Only the handle, the address and the
                // declared size appear.
                return $"Module ID = {m_hModule}, m_szIpAddress = {m_szIpAddress}, " +
                    $"Message Size = {m_uiMessageSizeBytes}";
            }
            #endregion
        }
        /// <summary>
        /// Reports the first frame read on one input of a module, with a monotonic microsecond
        /// timestamp. All three fields take part in equality, so the same input reported at two
        /// different instants compares unequal.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_FirstFrameReadyEvent {
            public UInt64 m_hModule;                        //< component handle. Only valid for input components.
            public UInt32 m_uiInputIndex;                   //< 0-indexed input connector. Only valid for input components.
            public UInt64 m_uiTimestampUsec;                //< Monotonic time the frame was read in microseconds

            #region Overridden Methods

            /// <summary>
            /// Value equality through Equals(object); as in the other structs, the right operand is
            /// boxed for the call.
            /// </summary>
            public static bool operator == (Xmsl_FirstFrameReadyEvent value1, Xmsl_FirstFrameReadyEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator != (Xmsl_FirstFrameReadyEvent value1, Xmsl_FirstFrameReadyEvent value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_FirstFrameReadyEvent evt = (Xmsl_FirstFrameReadyEvent)obj;
                // Handle, input index and timestamp must all match for two events to be equal.
                return m_hModule == evt.m_hModule && m_uiInputIndex == evt.m_uiInputIndex && m_uiTimestampUsec == evt.m_uiTimestampUsec;
            }

            public override int GetHashCode() {
                // Worked example with handle 1, input index 2 and timestamp 3: start at 1,
                // shift-or gives 4, adding 2 gives 6, shift-or gives 24, and adding 3 gives 27.
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiInputIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTimestampUsec.GetHashCode();
                return hash;
            }

            public override string ToString() {
                // Prints the raw handle and timestamp numbers with no unit conversion.
                return $"Module ID = {m_hModule}, Input Index = {m_uiInputIndex}, Monotonic microsecond Timestamp = {m_uiTimestampUsec}";
            }
            #endregion
        }
        /// <summary>
        /// Describes an audio glitch on a module. The dropped-sample count matters only for the
        /// XmslAudioGlitch_SamplesDropped type; equality, hashing and text all ignore it for any
        /// other type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_AudioGlitchEvent {
            public UInt64 m_hModule;                        //< Component handle 
            /// <summary>
            /// Only the XmslAudioGlitch_SamplesDropped value changes how the members below behave.
            /// </summary>
            public Xmsl_AudioGlitchType m_eType; //< Audio glitch Type
            /// <summary>
            /// Read by Equals, GetHashCode and ToString only when m_eType is
            /// XmslAudioGlitch_SamplesDropped.
            /// </summary>
            public UInt32 m_uiNbSamplesDropped;             //< Number of audio samples dropped

            #region Overridden Methods

            public static bool operator == (Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator != (Xmsl_AudioGlitchEvent value1, Xmsl_AudioGlitchEvent value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// Returns early on null or a type mismatch. Otherwise the result depends on the glitch
            /// type, as handled below.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_AudioGlitchEvent evt = (Xmsl_AudioGlitchEvent)obj;
                // Handle and type must match first. When the type is not SamplesDropped, two
                // events that differ only in m_uiNbSamplesDropped, for example 10 versus 0, are
                // equal.
                bool isEqual = m_hModule == evt.m_hModule && m_eType == evt.m_eType;

                // Checking this side's type is enough, because both types were already found
                // equal.
                if (isEqual && m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped) {
                    isEqual = m_uiNbSamplesDropped == evt.m_uiNbSamplesDropped;
                }

                return isEqual;
            }

            public override int GetHashCode() {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eType.GetHashCode();
                // Folds in the count only for SamplesDropped, the same condition Equals uses, so
                // values that Equals treats as equal never hash differently.
                if (m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped) {
                    hash = (hash << 2) | (hash >> 30);
                    hash += m_uiNbSamplesDropped.GetHashCode();
                }

                return hash;
            }

            public override string ToString() {
                // Appends the sample count only for SamplesDropped, so other glitch types print
                // just the module and the type.
                return $"Module ID = {m_hModule}, Glitch Type = { m_eType }"
                    + ((m_eType == Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped) ? $", Sample Dropped = {m_uiNbSamplesDropped}" : string.Empty)
                    ;
            }
            #endregion
        }
        /// <summary>
        /// Ties one input of a module to a sync group id, and all three fields together form the
        /// identity used for equality and hashing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_SyncWithGroupEvent {
            public UInt64 m_hModule;                        //< Module handle
            public UInt32 m_uiInputIndex;                   //< Input index of the input
            public UInt32 m_uiSyncGroupId;                  //< Id of the Sync Group this input is a part of

            #region Overridden Methods

            public static bool operator == (Xmsl_SyncWithGroupEvent value1, Xmsl_SyncWithGroupEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator != (Xmsl_SyncWithGroupEvent value1, Xmsl_SyncWithGroupEvent value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// Any difference in handle, input index or group id makes the events unequal, so the
            /// same input reported with another group id is a different value.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_SyncWithGroupEvent evt = (Xmsl_SyncWithGroupEvent)obj;
                return m_hModule == evt.m_hModule && m_uiInputIndex == evt.m_uiInputIndex && m_uiSyncGroupId == evt.m_uiSyncGroupId;
            }

            public override int GetHashCode() {
                // Worked example with handle 5, input index 1 and group 7: start at 5, shift-or
                // gives 20, adding 1 gives 21, shift-or gives 84, and adding 7 gives 91.
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiInputIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiSyncGroupId.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}, " +
                    $"Input Index = {m_uiInputIndex}, " +
                    $"Sync Group ID = {m_uiSyncGroupId}";
            }
            #endregion
        }
        /// <summary>
        /// Carries only a module handle, so equality, hash and text all reduce to that one value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_VoutBlankUnblankEvent {
            public UInt64 m_hModule;                        //< Module handle

            #region Overridden Methods

            public static bool operator ==(Xmsl_VoutBlankUnblankEvent value1, Xmsl_VoutBlankUnblankEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_VoutBlankUnblankEvent value1, Xmsl_VoutBlankUnblankEvent value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// After the type check, the single handle comparison decides the result.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_VoutBlankUnblankEvent evt = (Xmsl_VoutBlankUnblankEvent)obj;
                return m_hModule == evt.m_hModule;
            }

            public override int GetHashCode() {
                // Returns the handle's own UInt64 hash, with its low and high 32-bit halves XORed,
                // so no shift-or step is needed.
                return m_hModule.GetHashCode();
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}";
            }
            #endregion
        }
        /// <summary>
        /// Pairs a module handle with an FPS divisor. Both fields decide equality and hashing, and
        /// the divisor is reported as a raw number without computing any resulting rate.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_FrameRateModerationEvent {
            public UInt64 m_hModule;
            /// <summary>
            /// Used only as a plain number here. Nothing in this struct divides by it, so a zero
            /// value is stored, compared and printed without error.
            /// </summary>
            public UInt32 m_uiFpsDivisor;

            #region Overridden Methods

            public static bool operator ==(Xmsl_FrameRateModerationEvent value1, Xmsl_FrameRateModerationEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_FrameRateModerationEvent value1, Xmsl_FrameRateModerationEvent value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_FrameRateModerationEvent evt = (Xmsl_FrameRateModerationEvent)obj;
                return m_hModule == evt.m_hModule && m_uiFpsDivisor == evt.m_uiFpsDivisor;
            }

            public override int GetHashCode() {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                // Worked example with handle 0 and divisor 2: the start is 0, shift-or leaves 0,
                // and adding 2 gives 2.
                hash += m_uiFpsDivisor.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}, "
                    + $"FPS Divisor = {m_uiFpsDivisor}";
            }
            #endregion
        }
        /// <summary>
        /// Carries a module handle, an input index and a flag that the text labels Enter
        /// Passthrough. The flag is part of equality, so the same input with the flag true and with
        /// it false compares unequal.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_PassthroughModeEvent {
            public UInt64 m_hModule;                        //< Module handle
            public UInt32 m_uiInputIndex;
            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL, where any non-zero native value reads as true.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool m_bEnter;

            #region Overridden Methods

            public static bool operator ==(Xmsl_PassthroughModeEvent value1, Xmsl_PassthroughModeEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_PassthroughModeEvent value1, Xmsl_PassthroughModeEvent value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// Compares handle, input index and flag. The flags are compared as managed bools,
            /// after marshaling has already turned any non-zero native value into true.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_PassthroughModeEvent evt = (Xmsl_PassthroughModeEvent)obj;
                return m_hModule == evt.m_hModule && m_uiInputIndex == evt.m_uiInputIndex && m_bEnter == evt.m_bEnter;
            }

            public override int GetHashCode() {
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiInputIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                // bool.GetHashCode gives 1 for true and 0 for false. With handle 0 and input 0,
                // the hash is therefore 1 when m_bEnter is true and 0 when it is false.
                hash += m_bEnter.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}, "
                    + $"Input Index = {m_uiInputIndex}, "
                    + $"Enter Passthrough = {m_bEnter}";
            }
            #endregion
        }
        /// <summary>
        /// Reports the state of one IO line by index. It carries no module handle, so equality and
        /// hashing use only the index and the state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct XmslEvent_GpioStateChanged {
            public UInt32 m_uiIoIndex;
            /// <summary>
            /// Marshaled as a 4-byte Win32 BOOL; a non-zero native value becomes true.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] public bool m_bState;

            #region Overridden Methods

            public static bool operator ==(XmslEvent_GpioStateChanged value1, XmslEvent_GpioStateChanged value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(XmslEvent_GpioStateChanged value1, XmslEvent_GpioStateChanged value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                XmslEvent_GpioStateChanged evt = (XmslEvent_GpioStateChanged)obj;

                // Both index and state must match, so a line that is toggled twice produces a
                // value equal to the first event.
                return m_uiIoIndex == evt.m_uiIoIndex && m_bState == evt.m_bState;
            }

            public override int GetHashCode() {
                // Worked example with index 3 and state true: start at 3, shift-or gives 12, and
                // adding 1 gives 13.
                int hash = m_uiIoIndex.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_bState.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"IO Index = {m_uiIoIndex}, State = {m_bState}";
            }
            #endregion
        }
        /// <summary>
        /// Pairs a component handle with its media type, and both fields take part in equality and
        /// hashing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_NetClientParsingDoneEvent {
            public UInt64 m_hModule;                        //< Component handle
            public Xmsl_MediaType m_eMediaType;          //< The media type of the component

            #region Overridden Methods

            public static bool operator ==(Xmsl_NetClientParsingDoneEvent value1, Xmsl_NetClientParsingDoneEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_NetClientParsingDoneEvent value1, Xmsl_NetClientParsingDoneEvent value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_NetClientParsingDoneEvent evt = (Xmsl_NetClientParsingDoneEvent)obj;
                return m_hModule == evt.m_hModule && m_eMediaType == evt.m_eMediaType;
            }

            public override int GetHashCode() {
                // An enum hashes through its underlying value. With handle 1 and a media type
                // whose underlying value is 3, the hash goes 1, then 4, then 7.
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eMediaType.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}, Media Type = { m_eMediaType }";
            }
            #endregion
        }
        /// <summary>
        /// Holds the outcome of an asynchronous module creation: the new handle and a result code.
        /// Both must match, so two failed creations that both report handle 0 and the same code
        /// compare equal.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_CreateModuleAsyncDoneEvent {
            public UInt64 m_hModule;                        //< Returns the created module handle or 0 if module creation failed
            /// <summary>
            /// Compared with == and hashed through its own GetHashCode, so the definition of this
            /// type decides both.
            /// </summary>
            public Solnerel.Types.LowLevelResult m_eRetCode;

            #region Overridden Methods

            public static bool operator ==(Xmsl_CreateModuleAsyncDoneEvent value1, Xmsl_CreateModuleAsyncDoneEvent value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_CreateModuleAsyncDoneEvent value1, Xmsl_CreateModuleAsyncDoneEvent value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_CreateModuleAsyncDoneEvent evt = (Xmsl_CreateModuleAsyncDoneEvent)obj;
                return m_hModule == evt.m_hModule && m_eRetCode == evt.m_eRetCode;
            }

            public override int GetHashCode() {
                // With a handle of 0, the start and the shift-or both stay 0, so the result code's
                // hash becomes the whole result.
                int hash = m_hModule.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_eRetCode.GetHashCode();
                return hash;
            }

            public override string ToString() {
                return $"Module ID = {m_hModule}, Return Code = { m_eRetCode }";
            }
            #endregion
        }
        /// <summary>
        /// A snapshot of a module's running totals at one monotonic microsecond instant. Equality
        /// needs all three fields to match, so two snapshots with identical counts taken at
        /// different times are unequal.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_ModuleStats {
            public UInt64 m_uiTimeUsec;                     //< Monotonic time of the stat instant in microseconds
            public UInt64 m_uiBufferCount;                  //< Number of buffers that we've received since the creation of the module
            public UInt64 m_uiByteCount;                    //< Number of bytes that we've received since the creation of the module

            #region Overridden Methods

            public static bool operator ==(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_ModuleStats value1, Xmsl_ModuleStats value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_ModuleStats evt = (Xmsl_ModuleStats)obj;
                // Compares the fields in a different order from their declaration. The result is
                // the same, because all three must match.
                return m_uiBufferCount == evt.m_uiBufferCount && m_uiByteCount == evt.m_uiByteCount && m_uiTimeUsec == evt.m_uiTimeUsec;
            }

            public override int GetHashCode() {
                // Hashing starts from the buffer count rather than the first declared field. The
                // order changes only the hash values, not their consistency with Equals.
                int hash = m_uiBufferCount.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteCount.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTimeUsec.GetHashCode();
                return hash;
            }

            public override string ToString() {
                // The time is printed as its raw microsecond value with a "us" suffix.
                return $"Buffer count = {m_uiBufferCount}, Byte count = {m_uiByteCount}, Time = {m_uiTimeUsec}us";
            }
            #endregion
        }
        /// <summary>
        /// Twelve 64-bit totals counted since module creation, the first being elapsed
        /// milliseconds. Sequential marshaling maps fields by declaration order, so reordering them
        /// would misread the native data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_SrtStatsAccumulated {
            public UInt64 m_uiTimeStampMs;                  //< Elapsed time between the creation of the module and the generation of these stats in ms
            public UInt64 m_uiTotalPackets;                 //< Total number of DATA packets
            public UInt64 m_uiLossPackets;                  //< Total number of lost DATA packets
            public UInt64 m_uiRetransPackets;               //< Total number of retransmitted packets
            public UInt64 m_uiAckPackets;                   //< Total number of ACK packets
            public UInt64 m_uiNakPackets;                   //< Total number of NAK packets
            public UInt64 m_uiDropPackets;                  //< Total number of dropped packets
            public UInt64 m_uiSndDurationUs;                //< Total time spent in high-performance packet construction and the sending app kernel in microseconds
            public UInt64 m_uiRcvUndecryptPackets;          //< Total number of packets that failed to be decrypted
            public UInt64 m_uiFilterExtraPackets;           //< Total number of packets control packets
            public UInt64 m_uiRcvFilterSupplyPackets;       //< Total number of received DATA packets
            public UInt64 m_uiRcvFilterLossPackets;         //< Total number of lost DATA packets

            #region Overridden Methods

            public static bool operator ==(Xmsl_SrtStatsAccumulated value1, Xmsl_SrtStatsAccumulated value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_SrtStatsAccumulated value1, Xmsl_SrtStatsAccumulated value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_SrtStatsAccumulated evt = (Xmsl_SrtStatsAccumulated)obj;
                // All twelve fields must match, including the timestamp. Two snapshots taken at
                // different times are therefore never equal, even when every counter is the same.
                return m_uiTimeStampMs == evt.m_uiTimeStampMs
                    && m_uiTotalPackets == evt.m_uiTotalPackets
                    && m_uiLossPackets == evt.m_uiLossPackets
                    && m_uiRetransPackets == evt.m_uiRetransPackets
                    && m_uiAckPackets == evt.m_uiAckPackets
                    && m_uiNakPackets == evt.m_uiNakPackets
                    && m_uiDropPackets == evt.m_uiDropPackets
                    && m_uiSndDurationUs == evt.m_uiSndDurationUs
                    && m_uiRcvUndecryptPackets == evt.m_uiRcvUndecryptPackets
                    && m_uiFilterExtraPackets == evt.m_uiFilterExtraPackets
                    && m_uiRcvFilterSupplyPackets == evt.m_uiRcvFilterSupplyPackets
                    && m_uiRcvFilterLossPackets == evt.m_uiRcvFilterLossPackets
                    ;
            }

            public override int GetHashCode() {
                // Folds all twelve fields in declaration order with the same shift-or and add used
                // by the event structs, so a change in one counter changes the input to every
                // later round.
                int hash = m_uiTimeStampMs.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiTotalPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiLossPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRetransPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiAckPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiNakPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiDropPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiSndDurationUs.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvUndecryptPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiFilterExtraPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvFilterSupplyPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvFilterLossPackets.GetHashCode();
                return hash;
            }

            public override string ToString() {
                // Builds one long line. Each counter is printed raw, with "ms" and "us" suffixes
                // only on the two time fields.
                return $"Time elapsed = {m_uiTimeStampMs}ms, "
                    + $"total number of sent/received DATA packets = {m_uiTotalPackets}, "
                    + $"total number of data packets lost = {m_uiLossPackets} "
                    + $"total number of retransmitted packets = {m_uiRetransPackets}, "
                    + $"total number of sent/received ACK = {m_uiAckPackets}, "
                    + $"total number of sent NAK = {m_uiNakPackets} "
                    + $"total number of dropped packets = {m_uiDropPackets}, "
                    + $"total accumulated time in microseconds = {m_uiSndDurationUs}us "
                    + $"total number of packets that failed to be decrypted = {m_uiRcvUndecryptPackets}, "
                    + $"total number of packet filter control packets = {m_uiFilterExtraPackets}, "
                    + $"total number of sent/received DATA = {m_uiRcvFilterSupplyPackets} "
                    + $"total number of lost DATA packets filter = {m_uiRcvFilterLossPackets}."
                    ;
            }
            #endregion
        }
        /// <summary>
        /// Seventeen 64-bit counters for one statistics interval. Compared with the accumulated
        /// form, it has no timestamp but adds a rate, a reorder distance, a belated-packet count
        /// and byte totals.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public struct Xmsl_SrtStatsInterval {
            public UInt64 m_uiTotalPackets;                 //< Total number of DATA packets
            public UInt64 m_uiLossPackets;                  //< Total number of lost DATA packets
            public UInt64 m_uiRetransPackets;               //< Total number of retransmitted packets
            public UInt64 m_uiAckPackets;                   //< Total number of ACK packets
            public UInt64 m_uiNakPackets;                   //< Total number of NAK packets
            public UInt64 m_uiDropPackets;                  //< Total number of dropped packets
            public UInt64 m_uiMbpsRate;                     //< Sending/Receiving rate in Mbps
            public UInt64 m_uiSndDurationUs;                //< Total time spent in high-performance packet construction and the sending app kernel in microseconds
            public UInt64 m_uiRcvUndecryptPackets;          //< Total number of packets that failed to be decrypted
            public UInt64 m_uiFilterExtraPackets;           //< Total number of packets control packets
            public UInt64 m_uiRcvFilterSupplyPackets;       //< Total number of received DATA packets
            public UInt64 m_uiRcvFilterLossPackets;         //< Total number of lost DATA packets
            public UInt64 m_uiPktReorderDistance;           //< Average value of the distance (in sequence numbers) between the two original packets that formed the RLE (loss) while calculating m_uiPktReorderTolerance
            public UInt64 m_uiRcvBelatedPackets;            //< Number of packets received that was already considered lost, or was already received.
            public UInt64 m_uiByteSndRcv;                   //< Number of packet sent/received in bytes
            public UInt64 m_uiByteRcvLoss;                  //< Number of packet lost expressed in bytes
            public UInt64 m_uiByteRetrans;                  //< Number of packet retransmitted in bytes

            #region Overridden Methods

            public static bool operator ==(Xmsl_SrtStatsInterval value1, Xmsl_SrtStatsInterval value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_SrtStatsInterval value1, Xmsl_SrtStatsInterval value2) {
                return !(value1 == value2);
            }

            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_SrtStatsInterval evt = (Xmsl_SrtStatsInterval)obj;
                // All seventeen fields take part, so two intervals are equal only when every
                // counter, including the rate, matches.
                return m_uiTotalPackets == evt.m_uiTotalPackets
                    && m_uiLossPackets == evt.m_uiLossPackets
                    && m_uiRetransPackets == evt.m_uiRetransPackets
                    && m_uiAckPackets == evt.m_uiAckPackets
                    && m_uiNakPackets == evt.m_uiNakPackets
                    && m_uiDropPackets == evt.m_uiDropPackets
                    && m_uiMbpsRate == evt.m_uiMbpsRate
                    && m_uiSndDurationUs == evt.m_uiSndDurationUs
                    && m_uiRcvUndecryptPackets == evt.m_uiRcvUndecryptPackets
                    && m_uiFilterExtraPackets == evt.m_uiFilterExtraPackets
                    && m_uiRcvFilterSupplyPackets == evt.m_uiRcvFilterSupplyPackets
                    && m_uiRcvFilterLossPackets == evt.m_uiRcvFilterLossPackets
                    && m_uiPktReorderDistance == evt.m_uiPktReorderDistance
                    && m_uiRcvBelatedPackets == evt.m_uiRcvBelatedPackets
                    && m_uiByteSndRcv == evt.m_uiByteSndRcv
                    && m_uiByteRcvLoss == evt.m_uiByteRcvLoss
                    && m_uiByteRetrans == evt.m_uiByteRetrans
                    ;
            }

            public override int GetHashCode() {
                // Uses the same fold in declaration order across all seventeen fields, so the hash
                // covers exactly what Equals compares.
                int hash = m_uiTotalPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiLossPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRetransPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiAckPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiNakPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiDropPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiMbpsRate.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiSndDurationUs.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvUndecryptPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiFilterExtraPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvFilterSupplyPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvFilterLossPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiPktReorderDistance.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiRcvBelatedPackets.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteSndRcv.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteRcvLoss.GetHashCode();
                hash = (hash << 2) | (hash >> 30);
                hash += m_uiByteRetrans.GetHashCode();
                return hash;
            }

            public override string ToString() {
                // Prints each counter raw. The byte totals get a "bytes" suffix and the rate gets
                // an "Mbps" suffix.
                return $"Total number of data packets = {m_uiTotalPackets},"
                    + $"total number of loss packets = {m_uiLossPackets},"
                    + $"total number of retransmitted packets = {m_uiRetransPackets},"
                    + $"total number of sent/received ACK = {m_uiAckPackets},"
                    + $"total number of sent NAK = {m_uiNakPackets},"
                    + $"total number of dropped packets = {m_uiDropPackets},"
                    + $"sending/receiving rate = {m_uiMbpsRate}Mbps,"
                    + $"total accumulated time in microseconds = {m_uiSndDurationUs}us "
                    + $"total number of packets that failed to be decrypted = {m_uiRcvUndecryptPackets}, "
                    + $"total number of packet filter control packets = {m_uiFilterExtraPackets}, "
                    + $"total number of sent/received DATA = {m_uiRcvFilterSupplyPackets}, "
                    + $"total number of lost DATA packets filter = {m_uiRcvFilterLossPackets}, "
                    + $"the distance in sequence numbers between the two original packets = {m_uiPktReorderDistance},"
                    + $"number of packets received but IGNORED = {m_uiRcvBelatedPackets},"
                    + $"number of packet send/received = {m_uiByteSndRcv} bytes,"
                    + $"number of packet lost expressed = {m_uiByteRcvLoss} bytes,"
                    + $"number of packet retransmitted = {m_uiByteRetrans} bytes."
                    ;
            }
            #endregion
        }
        [StructLayout(LayoutKind.Sequential, Pack = 0)]
        public partial struct Xmsl_SrtStatsInstantaneous {
            /// <summary>
            /// Fifteen 64-bit values that describe the link at one moment, with each unit carried
            /// in the field name's suffix. The struct is declared partial; here it overrides Equals
            /// and the two operators.
            /// </summary>
            public UInt64 m_uiPktSndPeriodUs;               //< Packet sending period in microseconds
            public UInt64 m_uiPktFlowWindow;                //< Flow window size in packets
            public UInt64 m_uiPktCongestionWindow;          //< Congestion window size in packets
            public UInt64 m_uiPktFlightSize;                //< Number of packets on the fly
            public UInt64 m_uiRttms;                        //< RTT (Round Trip Time) in ms
            public UInt64 m_uiMbpsBandwidth;                //< Estimated bandwidth in Mbps
            public UInt64 m_uiAvailBufInBytes;              //< Available sending buffer (bytes)
            public UInt64 m_uiMbpsMaxBandwidth;             //< Maximum bandwidth in Mbps
            public UInt64 m_uiMaxSegmentSizeInBytes;        //< Maximum segment size in bytes
            public UInt64 m_uiPktBuffer;                    //< Number of packets in the buffer
            public UInt64 m_uiPktBufferMs;                  //< Time of the first packet in the buffer to be played in ms
            public UInt64 m_uiTsbPdSendDelayMs;             //< TSBPD sending buffer time span limit in ms
            public UInt64 m_uiTsbPdRcvDelayMs;              //< TSBPD receiving buffer time span limit in ms
            public UInt64 m_uiPktReorderTolerance;          //< How much the misordering of arrival packet is tolerated at this moment
            public UInt64 m_uiPktRcvAvgBelatedTime;         //< Average value of the difference between the time the packet was expected to be received, and when it was actually received.

            #region Overridden Methods

            /// <summary>
            /// Boxes the right operand on each comparison, like the other structs' operators.
            /// </summary>
            public static bool operator ==(Xmsl_SrtStatsInstantaneous value1, Xmsl_SrtStatsInstantaneous value2) {
                return value1.Equals(value2);
            }
            public static bool operator !=(Xmsl_SrtStatsInstantaneous value1, Xmsl_SrtStatsInstantaneous value2) {
                return !(value1 == value2);
            }

            /// <summary>
            /// Accepts only a boxed value of this exact type, then requires all fifteen fields to
            /// match.
            /// </summary>
            public override bool Equals(object obj) {
                if (obj == null) {
                    return false; //value can't be null
                }
                if (GetType() != obj.GetType()) {
                    return false; //types do not match
                }

                Xmsl_SrtStatsInstantaneous evt = (Xmsl_SrtStatsInstantaneous)obj;
                // Every field is part of equality, including fast-changing ones such as m_uiRttms.
                // Snapshots that differ in any single value, for example an RTT of 20 ms versus 21
                // ms, are unequal.
                return m_uiPktSndPeriodUs == evt.m_uiPktSndPeriodUs
                    && m_uiPktFlowWindow == evt.m_uiPktFlowWindow
                    && m_uiPktCongestionWindow == evt.m_uiPktCongestionWindow
                    && m_uiPktFlightSize == evt.m_uiPktFlightSize
                    && m_uiRttms == evt.m_uiRttms
                    && m_uiMbpsBandwidth == evt.m_uiMbpsBandwidth
                    && m_uiAvailBufInBytes == evt.m_uiAvailBufInBytes
                    && m_uiMbpsMaxBandwidth == evt.m_uiMbpsMaxBandwidth
                    && m_uiMaxSegmentSizeInBytes == evt.m_uiMaxSegmentSizeInBytes
                    && m_uiPktBuffer == evt.m_uiPktBuffer
                    && m_uiPktBufferMs == evt.m_uiPktBufferMs
                    && m_uiTsbPdSendDelayMs == evt.m_uiTsbPdSendDelayMs
                    && m_uiTsbPdRcvDelayMs == evt.m_uiTsbPdRcvDelayMs
                    && m_uiPktReorderTolerance == evt.m_uiPktReorderTolerance
                    && m_uiPktRcvAvgBelatedTime == evt.m_uiPktRcvAvgBelatedTime
                    ;
            }
            #endregion
        }
        #endregion
    }
}
