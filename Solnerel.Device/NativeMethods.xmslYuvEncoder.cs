using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Encoder gets emitted when it advertises highest QP for seconds. Considered an off event when QP drops below max for 1 second.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_EncQpMaxSaturatedEvent
		{
			/// <summary>
			/// Handle of this module.
			/// After you receive this event, your control software should reconfigure the encoder to produce below 100% QP.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Total NALU count in last 1 seconds, all NALUs, aka count of frames encoded.
			/// </summary>
			public UInt32 m_uiNaluCount;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_EncQpMaxSaturatedEvent value1, Xmsl_EncQpMaxSaturatedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_EncQpMaxSaturatedEvent value1, Xmsl_EncQpMaxSaturatedEvent value2 )
			{
				return !( value1 == value2 );
			}

			/// <summary>
			/// Assists Dictionary Lookups.
			/// </summary>
			/// <param name="obj">Object to calculate hash for.</param>
			/// <returns>Returns true if the objects are the same otherwise returns false.</returns>
			public override bool Equals( Object obj )
			{
				if ( obj == null ) { return false; }
				if ( GetType() != obj.GetType() ) { return false; }
				Xmsl_EncQpMaxSaturatedEvent value2 = (Xmsl_EncQpMaxSaturatedEvent)obj;

				// The NALU count is part of identity, so two saturation reports from one encoder
				// differ whenever the per-second count changed.
				return ( m_hModule == value2.m_hModule ) &&
					( m_uiNaluCount == value2.m_uiNaluCount );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hModule.GetHashCode();

				// For a handle hash of 3 and a NALU count of 30: (3 << 2) | 0 = 12, and 12 + 30 =
				// 42.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiNaluCount.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The count covers only the last second, so it is a rate and not a running total.
				return string.Format( CultureInfo.InvariantCulture, "Module handle = {0}, NALU count in last second = {1}",
					m_hModule, m_uiNaluCount);
			}
		}

		/// <summary>
		/// Gets emitted when VPU had to drop frames to maintain performance. This mostly happens when 4K content is encoded.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_FrameSkippedEvent
		{
			/// <summary>
			/// Handle of the module.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Number of encoded frames skipped in last second to account for a constantly set frame rate.
			/// </summary>
			public UInt32 m_uiSkipCount;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_FrameSkippedEvent value1, Xmsl_FrameSkippedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_FrameSkippedEvent value1, Xmsl_FrameSkippedEvent value2 )
			{
				return !( value1 == value2 );
			}

			/// <summary>
			/// Assists Dictionary Lookups.
			/// </summary>
			/// <param name="obj">Object to calculate hash for.</param>
			/// <returns>Returns true if the objects are the same otherwise returns false.</returns>
			public override bool Equals( Object obj )
			{
				if ( obj == null ) { return false; }
				if ( GetType() != obj.GetType() ) { return false; }
				Xmsl_FrameSkippedEvent value2 = (Xmsl_FrameSkippedEvent)obj;

				// The skip count is per second, so repeated reports with the same count from one
				// module compare equal.
				return ( m_hModule == value2.m_hModule ) &&
					( m_uiSkipCount == value2.m_uiSkipCount );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hModule.GetHashCode();

				// For a handle hash of 2 and a skip count of 5: (2 << 2) | 0 = 8, and 8 + 5 = 13.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiSkipCount.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The text states "in last second" because m_uiSkipCount is reset per second, as
				// the field comment describes.
				return string.Format( CultureInfo.InvariantCulture, "Module handle = {0}, Frames skipped in last second = {1}",
					m_hModule, m_uiSkipCount );
			}
		}

		/// <summary>
		/// This event gets emitted when a fragment of the input file was skipped. Usually occurs when VPU is not able to keep up
		/// with encoding 4K content. The parent should decide what to do with the video file based on the skip event.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_FileFragmentSkippedEvent
		{
			/// <summary>
			/// Handle of the module.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Approximate time of the skipped fragment in milliseconds. The parent should remove audio fragment from this audio stream and video frames from the video stream,
			/// where audio stream time = video stream time = m_uiTimeMsec.
			/// </summary>
			public UInt32 m_uiTimeMsec;
			/// <summary>
			/// Count of frames skipped. This can be used to determine which file was affected and how many frames where dropped. This is a per-file frame count.
			/// </summary>
			public UInt32 m_uiFrameCount;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_FileFragmentSkippedEvent value1, Xmsl_FileFragmentSkippedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_FileFragmentSkippedEvent value1, Xmsl_FileFragmentSkippedEvent value2 )
			{
				return !( value1 == value2 );
			}

			/// <summary>
			/// Assists Dictionary Lookups.
			/// </summary>
			/// <param name="obj">Object to calculate hash for.</param>
			/// <returns>Returns true if the objects are the same otherwise returns false.</returns>
			public override bool Equals( Object obj )
			{
				if ( obj == null ) { return false; }
				if ( GetType() != obj.GetType() ) { return false; }
				Xmsl_FileFragmentSkippedEvent value2 = (Xmsl_FileFragmentSkippedEvent)obj;

				// Handle, fragment time and per-file frame count must all match. The same frame
				// count at another time is a different skip.
				return ( m_hModule == value2.m_hModule ) &&
					( m_uiTimeMsec == value2.m_uiTimeMsec ) &&
					( m_uiFrameCount == value2.m_uiFrameCount );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hModule.GetHashCode();

				// Time is mixed in before frame count. Swapping the two fields here would change
				// every hash value.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiTimeMsec.GetHashCode();
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiFrameCount.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The format arguments list frame count before time to match the text. This
				// differs from the field order.
				return string.Format( CultureInfo.InvariantCulture, "Module handle = {0}, Frames skipped = {1}, Time = {2} msec", m_hModule, m_uiFrameCount, m_uiTimeMsec );
			}
		}
	}
}
