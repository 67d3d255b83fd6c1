using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Event gets emitted when we detect a change in the video input or output.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_VideoInModeChangedEvent
		{
			/// <summary>
			/// Port index of which the signal had a change.
			/// </summary>
			public uint m_uiPortIndex;
			/// <summary>
			/// false = invalid signal or new media parameters has been advertised to dependent modules.
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bValidSignal;
			/// <summary>
			/// Video parameters.
			/// </summary>
			public Xmsl_VideoParameters m_oVideoParams;
			/// <summary>
			/// Unique identifier for this event. Other modules will send the same identifier when accepting the new mode.
			/// </summary>
			public uint m_uiEventPairUid;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_VideoInModeChangedEvent value1, Xmsl_VideoInModeChangedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_VideoInModeChangedEvent value1, Xmsl_VideoInModeChangedEvent value2 )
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
				Xmsl_VideoInModeChangedEvent value2 = (Xmsl_VideoInModeChangedEvent)obj;

				// The video parameters are left out here on purpose. They are only compared below,
				// once the signal is known to be valid.
				bool results = ( m_uiPortIndex == value2.m_uiPortIndex ) &&
					( m_bValidSignal == value2.m_bValidSignal ) &&
					( m_uiEventPairUid == value2.m_uiEventPairUid );
				if ( results == true )
				{
					// When the signal is invalid, two events with the same port, flag and pair id
					// count as equal whatever their parameter fields hold.
					if ( m_bValidSignal == true )
					{
						// This relies on Xmsl_VideoParameters defining its own == operator for a
						// field-by-field comparison.
						results = ( m_oVideoParams == value2.m_oVideoParams );
					}
				}

				return results;
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_uiPortIndex.GetHashCode();

				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bValidSignal.GetHashCode();
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiEventPairUid.GetHashCode();
				// This must mirror Equals. The parameters are mixed in only for a valid signal, so
				// equal events always hash equal. Changing one side without the other breaks
				// dictionary lookups.
				if ( m_bValidSignal == true )
				{
					retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_oVideoParams.GetHashCode();
				}

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The parameters are printed even when the signal is invalid, although Equals
				// ignores them in that case.
				return string.Format( CultureInfo.InvariantCulture, "Port index = {0}, Valid signal = {1}, Pair ID = {2}, Video parameters = {3}",
					m_uiPortIndex,
					m_bValidSignal,
					m_uiEventPairUid,
					m_oVideoParams );
			}
		}

		/// <summary>
		/// Event gets emitted when we detect a change in the audio input mode.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_AudioInModeChangedEvent
		{
			/// <summary>
			/// Port index of which the signal had a change.
			/// </summary>
			public uint m_uiPortIndex;
			/// <summary>
			/// false = invalid signal or new media parameters has been advertised to dependent modules.
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bValidSignal;
			/// <summary>
			/// Audio parameters.
			/// </summary>
			public Xmsl_AudioParameters m_oAudioParams;
			/// <summary>
			/// Unique identifier for this event. Other modules will send the same identifier when accepting the new mode.
			/// </summary>
			public uint m_uiEventPairUid;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_AudioInModeChangedEvent value1, Xmsl_AudioInModeChangedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_AudioInModeChangedEvent value1, Xmsl_AudioInModeChangedEvent value2 )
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
				Xmsl_AudioInModeChangedEvent value2 = (Xmsl_AudioInModeChangedEvent)obj;

				// Same rule as the video event: the audio parameters only take part once port,
				// flag and pair id all match.
				bool results = ( m_uiPortIndex == value2.m_uiPortIndex ) &&
					( m_bValidSignal == value2.m_bValidSignal ) &&
					( m_uiEventPairUid == value2.m_uiEventPairUid );
				if ( results == true )
				{
					if ( m_bValidSignal == true )
					{
						// This relies on Xmsl_AudioParameters defining its own == operator.
						results = ( m_oAudioParams == value2.m_oAudioParams );
					}
				}

				return results;
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_uiPortIndex.GetHashCode();

				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bValidSignal.GetHashCode();
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiEventPairUid.GetHashCode();
				// This must stay in step with Equals, which ignores the audio parameters when the
				// signal is invalid.
				if ( m_bValidSignal == true )
				{
					retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_oAudioParams.GetHashCode();
				}

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The audio parameters are printed whether or not the signal is valid.
				return string.Format( CultureInfo.InvariantCulture, "Port index = {0}, Valid signal = {1}, Pair ID = {2}, Audio parameters = {3}",
					m_uiPortIndex,
					m_bValidSignal,
					m_uiEventPairUid,
					m_oAudioParams );
			}
		}

		/// <summary>
		/// Gets emitted when a module finished transitioning it's virtual input to the display.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_EndTransitEvent
		{
			/// <summary>
			/// Handle of this composition.
			/// </summary>
			public ulong m_hCompModule;
			/// <summary>
			/// Input index.
			/// </summary>
			public uint m_uiInputIndex;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_EndTransitEvent value1, Xmsl_EndTransitEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_EndTransitEvent value1, Xmsl_EndTransitEvent value2 )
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
				Xmsl_EndTransitEvent value2 = (Xmsl_EndTransitEvent)obj;

				// A completed transit is identified by composition handle plus input index, so the
				// same input on two compositions gives unequal events.
				return ( m_hCompModule == value2.m_hCompModule ) && ( m_uiInputIndex == value2.m_uiInputIndex );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hCompModule.GetHashCode();

				// For a handle hash of 3 and input index 2: (3 << 2) | 0 = 12, and 12 + 2 = 14.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiInputIndex.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				return string.Format( CultureInfo.InvariantCulture, "Handle = {0}, input index = {1}", m_hCompModule, m_uiInputIndex );
			}
		}

		/// <summary>
		/// Gets emitted when the network client had to drop at least one frame to accomodate timely viewing.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_NetClientSkipFrameEvent
		{
			/// <summary>
			/// Handle of this module.
			/// </summary>
			public ulong m_hNetClientModule;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_NetClientSkipFrameEvent value1, Xmsl_NetClientSkipFrameEvent value2 )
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
				Xmsl_NetClientSkipFrameEvent value2 = (Xmsl_NetClientSkipFrameEvent)obj;

				// The event carries only the module handle, so every skip event from the same
				// client compares equal.
				return ( m_hNetClientModule == value2.m_hNetClientModule );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				// No mixing step is needed with a single field. The hash is simply the folded
				// 64-bit handle.
				return m_hNetClientModule.GetHashCode();
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				return string.Format( CultureInfo.InvariantCulture, "Handle = {0}", m_hNetClientModule );
			}
		}

		/// <summary>
		/// Gets emitted from modules that have an end-to-end latency observant parent.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_LatencyStatEvent
		{
			/// <summary>
			/// Handle of the module emitting the statistic.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Latency in microseconds in the pipeline.
			/// </summary>
			public UInt32 m_uiLatencyUsec;
			/// <summary>
			/// True if the IPC latency ring buffer is not empty. False if we encountered an emptiness.
			/// It simply means we're restarting the latency pipe. The latency information is not valid when this is false!
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bOptimalPipeline;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_LatencyStatEvent value1, Xmsl_LatencyStatEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_LatencyStatEvent value1, Xmsl_LatencyStatEvent value2 )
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
				Xmsl_LatencyStatEvent value2 = (Xmsl_LatencyStatEvent)obj;

				// Latency is compared even when m_bOptimalPipeline is false, when the field
				// comment says the value is not valid.
				return ( m_hModule == value2.m_hModule ) &&
					( m_uiLatencyUsec == value2.m_uiLatencyUsec ) &&
					( m_bOptimalPipeline == value2.m_bOptimalPipeline );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hModule.GetHashCode();

				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiLatencyUsec.GetHashCode();
				// The flag is mixed in last. true adds 1 and false adds 0 after the final shift.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bOptimalPipeline.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// "us" is microseconds, matching the Usec field. A value of 1500 therefore reads
				// as 1.5 ms.
				return string.Format( CultureInfo.InvariantCulture, "Module handle = {0}, Latency = {1} us, Optimal Pipeline = {2}", m_hModule, m_uiLatencyUsec, m_bOptimalPipeline );
			}
		}
	}
}
