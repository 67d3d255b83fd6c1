using System;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// This structure contains instantaneous SRT statistics.
		/// </summary>
		public partial struct Xmsl_SrtStatsInstantaneous
		{
			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// Each step below shifts the running value left by two bits, ORs in its top bits,
				// then adds the next field's hash. Field order therefore matters: swapping two
				// fields changes the result. Example: starting at 1, the mix gives (1 << 2) | (1
				// >> 30) = 4, and adding a field hash of 5 gives 9. In the default unchecked
				// context the addition wraps instead of throwing.
				int i_HashCode = m_uiPktSndPeriodUs.GetHashCode();
				// The fields are mixed in declaration order. A field that Equals compares but this
				// method leaves out still keeps hashes consistent, but a field hashed here and not
				// compared in Equals would break hashing for equal values.
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktFlowWindow.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktCongestionWindow.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktFlightSize.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiRttms.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiMbpsBandwidth.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiAvailBufInBytes.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiMbpsMaxBandwidth.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiMaxSegmentSizeInBytes.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktBuffer.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktBufferMs.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiTsbPdSendDelayMs.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiTsbPdRcvDelayMs.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktReorderTolerance.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiPktRcvAvgBelatedTime.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// This text is for logging only. Nothing should parse it back, because the labels
				// and separators are free text.
				return $"Minimum time interval between which consecutive packets = {m_uiPktSndPeriodUs}us," +
					$"maximum number of packets that can be in flight = {m_uiPktFlowWindow}, " +
					$"congestion window size in packets = {m_uiPktCongestionWindow}, " +
					$"the number of packets in flight = {m_uiPktFlightSize}, " +
					$"smoothed round-trip time = {m_uiRttms}ms, " +
					$"estimated bandwidth of the network link = {m_uiMbpsBandwidth}Mbps, " +
					$"available space in the buffer = {m_uiAvailBufInBytes} bytes, " +
					$"transmission bandwidth limit, = {m_uiMbpsMaxBandwidth}Mbps, " +
					$"maximum segment size = {m_uiMaxSegmentSizeInBytes}bytes, " +
					$"the number of packets = {m_uiPktBuffer}, " +
					$"the timespan of packets = {m_uiPktBufferMs}ms, " +
					$"timestamp-based packet delivery delay value (peer) = {m_uiTsbPdSendDelayMs}ms, " +
					$"timestamp-based packet delivery delay value (receiver)  = {m_uiTsbPdRcvDelayMs}ms, " +
					$"instant value of the packet reorder tolerance = {m_uiPktReorderTolerance}, " +
					$"Accumulated difference between the current time and the late packet = {m_uiPktRcvAvgBelatedTime}.";
			}
		} // Xmsl_SrtStatsInstantaneous

		/// <summary>
		/// This structure contains SRT statistics of module.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ModuleSrtStats
		{
			/// <summary>
			/// Accumulated statistics.
			/// </summary>
			public Xmsl_SrtStatsAccumulated m_oAccumulated;

			/// <summary>
			/// Interval statistics.
			/// </summary>
			public Xmsl_SrtStatsInterval m_oInterval;

			/// <summary>
			/// Instantaneous statistics.
			/// </summary>
			public Xmsl_SrtStatsInstantaneous m_oInstantaneous;

			/// <summary>
			/// Indicates whether the specified SRT statistics structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_ModuleSrtStats value1, Xmsl_ModuleSrtStats value2)
			{
				// Equals takes object, so each operator call boxes both operands. The nested
				// comparisons in Equals call the operators of the contained structures, so
				// equality here depends on theirs.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified SRT statistics structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_ModuleSrtStats value1, Xmsl_ModuleSrtStats value2)
			{
				// This is defined as the negation of ==, so it can never disagree with Equals.
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// A null argument must be rejected before GetType is called, or the call would
				// throw.
				if (obj == null)
				{
					return false;
				}
				// This exact type check makes a boxed value of any other type unequal, even one
				// with the same field values. It also makes the unboxing cast below unable to
				// fail.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_ModuleSrtStats value = (Xmsl_ModuleSrtStats)obj;
				// Each part is compared through its own == operator, so the rules of the three
				// statistics structures decide the result.
				return (m_oAccumulated == value.m_oAccumulated) && (m_oInterval == value.m_oInterval) && (m_oInstantaneous == value.m_oInstantaneous);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// The parts are hashed in the same order as they are compared. If a part's Equals
				// ignores some of its fields, its hash must ignore them too for this combination
				// to stay valid.
				int i_HashCode = m_oAccumulated.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_oInterval.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_oInstantaneous.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// Each nested structure is expanded through its own ToString, so this line can be
				// long.
				return $"Accumulated = {m_oAccumulated}, Interval = {m_oInterval}, Instantaneous = {m_oInstantaneous}us";
			} // ToString
		} // Xmsl_ModuleSrtStats

		/// <summary>
		/// This structure contains statistics of module.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_ModuleStatsEx
		{
			/// <summary>
			/// Time since start, in microseconds.
			/// </summary>
			public ulong m_uiTimeUsec;

			/// <summary>
			/// Buffer count.
			/// </summary>
			public ulong m_uiBufferCount;

			/// <summary>
			/// Byte count.
			/// </summary>
			public ulong m_uiByteCount;

			/// <summary>
			/// Indicates whether the specified module statistics structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified module statistics structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_ModuleStatsEx value1, Xmsl_ModuleStatsEx value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_ModuleStatsEx can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_ModuleStatsEx value = (Xmsl_ModuleStatsEx)obj;
				// All three counters must match. The comparison order differs from the declaration
				// order, but that does not change the result.
				return (m_uiBufferCount == value.m_uiBufferCount) && (m_uiByteCount == value.m_uiByteCount) && (m_uiTimeUsec == value.m_uiTimeUsec);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// A ulong hash folds its high and low 32 bits into one int, so counters that
				// differ only in their upper bits can still collide. The mixing order here (buffer
				// count, byte count, time) is independent of the declaration order.
				int i_HashCode = m_uiBufferCount.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiByteCount.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiTimeUsec.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// The time is reported in microseconds, as the field name says.
				return $"Time since start = {m_uiTimeUsec} us, Byte count = {m_uiByteCount}, Buffer count = {m_uiBufferCount}";
			} // ToString
		} // Xmsl_ModuleStatsEx

		/// <summary>
		/// This structure contains information about SRT statistics event.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_SrtStatisticsEvent
		{
			/// <summary>
			/// Module handle.
			/// </summary>
			public ulong m_hModule;

			/// <summary>
			/// SRT statistics.
			/// </summary>
			public Xmsl_ModuleSrtStats m_oSrtStats;

			/// <summary>
			/// Indicates whether the specified event structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_SrtStatisticsEvent value1, Xmsl_SrtStatisticsEvent value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified event structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_SrtStatisticsEvent value1, Xmsl_SrtStatisticsEvent value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_SrtStatisticsEvent can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_SrtStatisticsEvent value = (Xmsl_SrtStatisticsEvent)obj;
				// The handle is compared as a plain number, and the statistics through the ==
				// operator of Xmsl_ModuleSrtStats.
				return (m_hModule == value.m_hModule) && (m_oSrtStats == value.m_oSrtStats);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This seeds the hash with the module handle, then mixes in the nested statistics
				// hash.
				int i_HashCode = m_hModule.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_oSrtStats.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// The statistics part is expanded in full through its nested ToString.
				return $"Module handle = {m_hModule}, " +
					$"SRT statistics = {m_oSrtStats}";
			} // ToString
		} // Xmsl_SrtStatisticsEvent

		/// <summary>
		/// This structure contains information about SRT stream ID event.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_SrtStreamIDEvent
		{
			/// <summary>
			/// Module handle.
			/// </summary>
			public ulong m_hModule;

			/// <summary>
			/// SRT stream ID length.
			/// </summary>
			public ulong m_uiStreamIDLength;

			/// <summary>
			/// SRT stream ID (null terminated).
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
			public string m_szStreamID;

			/// <summary>
			/// Indicates whether the specified event structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_SrtStreamIDEvent value1, Xmsl_SrtStreamIDEvent value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified event structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_SrtStreamIDEvent value1, Xmsl_SrtStreamIDEvent value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_SrtStreamIDEvent can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_SrtStreamIDEvent value = (Xmsl_SrtStreamIDEvent)obj;
				// The string == operator compares by ordinal character content and treats two null
				// references as equal. The length field is compared separately, so two events with
				// the same text but different lengths are unequal.
				return (m_hModule == value.m_hModule) && (m_uiStreamIDLength == value.m_uiStreamIDLength) && (m_szStreamID == value.m_szStreamID);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This seeds the hash with the handle, then mixes in the declared length.
				int i_HashCode = m_hModule.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiStreamIDLength.GetHashCode();
				// The ?. operator lifts the addition to int?. When m_szStreamID is null the sum is
				// null, and ?? then returns 0 for the whole hash, not just for the string part.
				return (((i_HashCode << 2) | (i_HashCode >> 30)) + m_szStreamID?.GetHashCode()) ?? 0;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// Plain concatenation turns a null stream ID into an empty tail instead of
				// throwing.
				return $"Module handle = {m_hModule}, " +
					$"SRT stream ID length = {m_uiStreamIDLength}, " +
					"SRT stream ID = " + m_szStreamID;
			} // ToString
		} // Xmsl_SrtStreamIDEvent

		/// <summary>
		/// This structure contains information about transition.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_TransitionParam
		{
			/// <summary>
			/// Start video transition effect.
			/// </summary>
			public Xmsl_VideoTransitEffect m_eStartVte;

			/// <summary>
			/// Start video transition effect extended.
			/// </summary>
			public Xmsl_VideoTransitEffectExt m_eStartVteExt;

			/// <summary>
			/// Stop video transition effect.
			/// </summary>
			public Xmsl_VideoTransitEffect m_eStopVte;

			/// <summary>
			/// Stop video transition effect extended.
			/// </summary>
			public Xmsl_VideoTransitEffectExt m_eStopVteExt;

			/// <summary>
			/// Video transition effect duration.
			/// </summary>
			public uint m_uiVteDurationMsec;

			/// <summary>
			/// Indicates whether the specified transition structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified transition structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_TransitionParam value1, Xmsl_TransitionParam value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_TransitionParam can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_TransitionParam value = (Xmsl_TransitionParam)obj;
				// Start and stop effects, their extended forms and the duration must all match.
				// Enum values compare by their underlying number.
				return (m_eStartVte == value.m_eStartVte) && (m_eStartVteExt == value.m_eStartVteExt) &&
					(m_eStopVte == value.m_eStopVte) && (m_eStopVteExt == value.m_eStopVteExt) &&
					(m_uiVteDurationMsec == value.m_uiVteDurationMsec);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This mixes the fields in declaration order. An enum hash is derived from its
				// underlying value.
				int i_HashCode = m_eStartVte.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_eStartVteExt.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_eStopVte.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_eStopVteExt.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiVteDurationMsec.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// Enums print by name when the value is defined, otherwise by number.
				return $"Start effect = {m_eStartVte} (Extended = {m_eStartVteExt}), " +
					$"Stop effect = {m_eStopVte} (Extended = {m_eStopVteExt}), " +
					$"Duration = {m_uiVteDurationMsec}ms";
			} // ToString
		} // Xmsl_TransitionParam

		/// <summary>
		/// This structure contains information about font face.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_FontFace
		{
			/// <summary>
			/// Font style.
			/// </summary>
			public Xmsl_FontStyle m_eStyle;

			/// <summary>
			/// Character map.
			/// </summary>
			public Xmsl_Charmap m_eCharmap;

			/// <summary>
			/// Font fixed width (0 - no, 1 - yes).
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bFixedWidth;

			/// <summary>
			/// Name of the face (zero-terminated).
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string m_szName;

			/// <summary>
			/// Indicates whether the specified font face structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_FontFace value1, Xmsl_FontFace value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified font face structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_FontFace value1, Xmsl_FontFace value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_FontFace can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_FontFace value = (Xmsl_FontFace)obj;
				// The name is compared by ordinal string equality, so case and any trailing
				// characters left by the marshaler count.
				return (m_eStyle == value.m_eStyle) && (m_eCharmap == value.m_eCharmap) &&
					(m_bFixedWidth == value.m_bFixedWidth) && (m_szName == value.m_szName);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// A null name contributes 0 here, so a default-constructed value can be hashed
				// without throwing. The name goes first, unlike the field order in Equals, which
				// is harmless.
				int i_HashCode = m_szName?.GetHashCode() ?? 0;
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_eCharmap.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_eStyle.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_bFixedWidth.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// The fixed-width note appears only when the flag is set, and a null name prints
				// as empty.
				return $"{m_szName} {m_eStyle}{(m_bFixedWidth ? " (fixed width)" : string.Empty)} ({m_eCharmap})";
			} // ToString
		} // Xmsl_FontFace

		/// <summary>
		/// This structure is used for creating session instance.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_SessionParam
		{
			/// <summary>
			/// Session active params.
			/// </summary>
			public SessionActiveParams m_uiActiveParams;

			/// <summary>
			/// Event notify callback function.
			/// </summary>
			public Xmsl_EventNotifyCb m_pfnEventNotifyCallback;

			/// <summary>
			/// User data for event notify callback function.
			/// </summary>
			public IntPtr m_pvUserData;

			/// <summary>
			/// Indicates whether the specified session param structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_SessionParam value1, Xmsl_SessionParam value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified session param structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_SessionParam value1, Xmsl_SessionParam value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_SessionParam can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_SessionParam value = (Xmsl_SessionParam)obj;
				// The user data pointer is compared by address, not by what it points to.
				bool result = (m_uiActiveParams == value.m_uiActiveParams) && (m_pvUserData == value.m_pvUserData);
				// The callback counts only when its bit is set in the active-parameters mask. With
				// the bit clear, two values with different delegates are still equal.
				if (result && m_uiActiveParams.HasFlag(SessionActiveParams.m_bEventCallback))
				{
					// Delegate equality compares the target object and method, not the reference
					// to the delegate instance.
					result = m_pfnEventNotifyCallback == value.m_pfnEventNotifyCallback;
				}
				return result;
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This hash follows the same rule as Equals: the callback adds 0 unless its active
				// bit is set, so values that Equals treats as equal always hash alike.
				int i_HashCode = m_uiActiveParams.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_pvUserData.GetHashCode();
				// Enum.HasFlag boxes on older runtimes, so this method allocates.
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(SessionActiveParams.m_bEventCallback) ? m_pfnEventNotifyCallback.GetHashCode() : 0);
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// Only the active mask is printed. The callback and the user data pointer are left
				// out of log text.
				return $"Session active elements = {m_uiActiveParams}";
			} // ToString
		} // Xmsl_SessionParam

		/// <summary>
		/// This structure contains information about audio lines of module.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_AudioIoInfo
		{
			/// <summary>
			/// Audio I/O type.
			/// </summary>
			public Xmsl_AudioIoType m_eType;

			/// <summary>
			/// Supported format(s) of audio data.
			/// </summary>
			public Xmsl_AudioFormat m_flSupportedFormats;

			/// <summary>
			/// Indicates whether the specified audio input info structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_AudioIoInfo value1, Xmsl_AudioIoInfo value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified audio input info structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_AudioIoInfo value1, Xmsl_AudioIoInfo value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_AudioIoInfo can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_AudioIoInfo value = (Xmsl_AudioIoInfo)obj;
				// The supported formats are compared as one whole mask, so the same set of flags
				// is needed for equality, not just an overlap.
				return (m_eType == value.m_eType) && (m_flSupportedFormats == value.m_flSupportedFormats);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This mixes the type first, then the format mask.
				int i_HashCode = m_eType.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_flSupportedFormats.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// A flags enum prints as a comma-separated list of names when every bit is named.
				return $"Type = {m_eType}, Supported formats = [{m_flSupportedFormats}]";
			} // ToString
		} // Xmsl_AudioIoInfo

		/// <summary>
		/// This structure contains information about the audio or video I/O line of module.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_IoInfo
		{
			/// <summary>
			/// I/O type.
			/// </summary>
			public Xmsl_IoInfoType m_eType;

			/// <summary>
			/// Information about the audio I/O line.
			/// </summary>
			public Xmsl_AudioIoInfo m_oAudio;

			/// <summary>
			/// Indicates whether the specified I/O info structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_IoInfo value1, Xmsl_IoInfo value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified I/O info structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_IoInfo value1, Xmsl_IoInfo value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_IoInfo can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_IoInfo value = (Xmsl_IoInfo)obj;
				// The audio part is always compared whatever m_eType holds, so its content must
				// match even when the line is not audio.
				return (m_eType == value.m_eType) && (m_oAudio == value.m_oAudio);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This hashes both fields unconditionally, in step with Equals.
				int i_HashCode = m_eType.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_oAudio.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// The audio part is always printed, whatever the type.
				return $"Type = {m_eType}, Audio I/O info = [{m_oAudio}]";
			} // ToString
		} // Xmsl_IoInfo

		/// <summary>
		/// This structure contains information about audio volume levels (attenuation) of audio I/O line of module.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_AudioVolumeInfo
		{
			/// <summary>
			/// Minimum volume level.
			/// </summary>
			public uint m_uiMinVolume;

			/// <summary>
			/// Maximum volume level.
			/// </summary>
			public uint m_uiMaxVolume;

			/// <summary>
			/// Current volume level.
			/// </summary>
			public uint m_uiCurVolume;

			/// <summary>
			/// True if the current volume level is muted; otherwise, false.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bMuted;

			/// <summary>
			/// Minimum volume gain, in decibels.
			/// </summary>
			public int m_iMinVolumeGainDb;

			/// <summary>
			/// Maximum volume gain, in decibels.
			/// </summary>
			public int m_iMaxVolumeGainDb;

			/// <summary>
			/// Current volume gain, in decibels.
			/// </summary>
			public int m_iCurVolumeGainDb;

			/// <summary>
			/// Indicates whether the specified audio volume info structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_AudioVolumeInfo value1, Xmsl_AudioVolumeInfo value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified audio volume info structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_AudioVolumeInfo value1, Xmsl_AudioVolumeInfo value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_AudioVolumeInfo can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_AudioVolumeInfo value = (Xmsl_AudioVolumeInfo)obj;
				// Levels, mute state and decibel gains must all match. No range check is applied,
				// so a current value outside its minimum and maximum still compares normally.
				return (m_uiMinVolume == value.m_uiMinVolume) && (m_uiMaxVolume == value.m_uiMaxVolume) &&
					(m_uiCurVolume == value.m_uiCurVolume) && (m_bMuted == value.m_bMuted) && (m_iMinVolumeGainDb == value.m_iMinVolumeGainDb) &&
					(m_iMaxVolumeGainDb == value.m_iMaxVolumeGainDb) && (m_iCurVolumeGainDb == value.m_iCurVolumeGainDb);
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This mixes the seven fields in declaration order. A bool hashes to 1 for true
				// and 0 for false.
				int i_HashCode = m_uiMinVolume.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiMaxVolume.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_uiCurVolume.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_bMuted.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_iMinVolumeGainDb.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_iMaxVolumeGainDb.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + m_iCurVolumeGainDb.GetHashCode();
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// Ranges print as [min, max], followed by the current value.
				return $"Volume range:[{m_uiMinVolume}, {m_uiMaxVolume}], current = {m_uiCurVolume}, " +
					$"muted = {m_bMuted}; Gain range: [{m_iMinVolumeGainDb}, {m_iMaxVolumeGainDb}], " +
					$"current = {m_iCurVolumeGainDb}";
			} // ToString
		} // Xmsl_AudioVolumeInfo

		/// <summary>
		/// This structure contains information about video content.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct Xmsl_VideoContentInfo
		{
			/// <summary>
			/// Active elements bit-mask.
			/// </summary>
			public VideoContentInfoActiveParams m_uiActiveParams;

			/// <summary>
			/// Video present.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bVideoPresent;

			/// <summary>
			/// Video mode.
			/// </summary>
			public Xmsl_VideoMode m_oMode;

			/// <summary>
			/// Pixel format.
			/// </summary>
			public Xmsl_PixelFormat m_ePixelFormat;

			/// <summary>
			/// Encrypted.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEncrypted;

			/// <summary>
			/// Low latency.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bLowLatency;

			/// <summary>
			/// Transfer function.
			/// </summary>
			public Xmsl_TransferFunction m_eTransferFunc;

			/// <summary>
			/// Indicates whether the specified video content info structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_VideoContentInfo value1, Xmsl_VideoContentInfo value2)
			{
				// This boxes both operands and calls the object overload of Equals.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified video content info structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_VideoContentInfo value1, Xmsl_VideoContentInfo value2)
			{
				return !(value1 == value2);
			} // operator !=

			/// <summary>
			/// Indicates whether the specified object is equal to the current object.
			/// </summary>
			/// <param name="obj"> The object to compare. </param>
			/// <returns> true if the object is equal to the current object; otherwise, false. </returns>
			public override bool Equals(object obj)
			{
				// This rejects null before the type check.
				if (obj == null)
				{
					return false;
				}
				// Only another boxed Xmsl_VideoContentInfo can compare equal.
				if (GetType() != obj.GetType())
				{
					return false;
				}
				Xmsl_VideoContentInfo value = (Xmsl_VideoContentInfo)obj;
				// For each optional field, both values must first agree on whether its active bit
				// is set. The field itself is compared only when the bit is set, so stale data in
				// inactive fields never affects equality.
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent))
				{
					return false;
				}
				// Once the bits agree, checking this value's bit is enough.
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) && (m_bVideoPresent != value.m_bVideoPresent))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode))
				{
					return false;
				}
				// The mode is compared through the == operator of Xmsl_VideoMode.
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) && (m_oMode != value.m_oMode))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) && (m_ePixelFormat != value.m_ePixelFormat))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) && (m_bEncrypted != value.m_bEncrypted))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) && (m_bLowLatency != value.m_bLowLatency))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bTransferFunc) != value.m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bTransferFunc))
				{
					return false;
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bTransferFunc) && (m_eTransferFunc != value.m_eTransferFunc))
				{
					return false;
				}
				// Bits outside the six checked above are not compared here.
				return true;
			} // Equals

			/// <summary>
			/// Computes a hash code for an object of this type.
			/// </summary>
			/// <return> A hash code. </return>
			public override int GetHashCode()
			{
				// This hash seeds with the whole active mask, then adds each field only when its
				// bit is set. Inactive fields add 0, matching Equals, which ignores them.
				int i_HashCode = m_uiActiveParams.GetHashCode();
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent) ? m_bVideoPresent.GetHashCode() : 0);
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode) ? m_oMode.GetHashCode() : 0);
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat) ? m_ePixelFormat.GetHashCode() : 0);
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted) ? m_bEncrypted.GetHashCode() : 0);
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency) ? m_bLowLatency.GetHashCode() : 0);
				i_HashCode = ((i_HashCode << 2) | (i_HashCode >> 30)) + (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bTransferFunc) ? m_eTransferFunc.GetHashCode() : 0);
				return i_HashCode;
			} // GetHashCode

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns> A string that represents the current object. </returns>
			public override string ToString()
			{
				// The result is built only from fields whose active bits are set. With no bits
				// set, it is an empty string.
				String szString = string.Empty;
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bVideoPresent))
				{
					// A separator goes in only after a first item, so there is never a leading ",
					// ".
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Video Present = " + m_bVideoPresent.ToString();
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bMode))
				{
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Video Mode = " + m_oMode.ToString();
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bPixelFormat))
				{
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Pixel Format = " + m_ePixelFormat.ToString();
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bEncrypted))
				{
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Encrypted = " + m_bEncrypted.ToString();
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bLowLatency))
				{
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Low latency = " + m_bLowLatency.ToString();
				}
				if (m_uiActiveParams.HasFlag(VideoContentInfoActiveParams.m_bTransferFunc))
				{
					if (szString.Length > 0)
					{
						szString += ", ";
					}
					szString += "Transfer function = " + m_eTransferFunc.ToString();
				}
				return szString;
			} // ToString
		} // Xmsl_VideoContentInfo

		/// <summary>
		/// This structure contains information about audio content.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public partial struct Xmsl_AudioContentInfo
		{
			/// <summary>
			/// Active elements bit-mask.
			/// </summary>
			public AudioContentInfoActiveParams m_uiActiveParams;

			/// <summary>
			/// Audio present.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bAudioPresent;

			/// <summary>
			/// Audio parameters.
			/// </summary>
			public Xmsl_AudioParameters m_oParameters;

			/// <summary>
			/// AAC profile.
			/// </summary>
			public Xmsl_AacProfile m_eAacProfile;

			/// <summary>
			/// Encrypted.
			/// </summary>
			[MarshalAs(UnmanagedType.Bool)]
			public bool m_bEncrypted;

			/// <summary>
			/// Number of valid tracks.
			/// </summary>
			public uint m_uiNumberOfTracks;

			/// <summary>
			/// Track PIDs.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public uint[] m_auiTrackPid;

			/// <summary>
			/// Indicates whether the specified audio content info structures are equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are equal; otherwise, false. </returns>
			public static bool operator ==(Xmsl_AudioContentInfo value1, Xmsl_AudioContentInfo value2)
			{
				// This boxes both operands and calls the object overload of Equals defined for
				// this partial structure.
				return value1.Equals(value2);
			} // operator ==

			/// <summary>
			/// Indicates whether the specified audio content info structures are not equal.
			/// </summary>
			/// <param name="value1"> The first structure to compare. </param>
			/// <param name="value2"> The second structure to compare. </param>
			/// <returns> true if the structures are not equal; otherwise, false. </returns>
			public static bool operator !=(Xmsl_AudioContentInfo value1, Xmsl_AudioContentInfo value2)
			{
				// This is defined as the negation of ==, so it follows the same rule as Equals.
				return !(value1 == value2);
			} // operator !=
		} // Xmsl_AudioContentInfo
	}
}
