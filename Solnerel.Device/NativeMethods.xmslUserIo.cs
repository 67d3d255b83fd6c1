using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Event that gets emitted when user I/O module detects a change in the button state.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_ButtonStateChangedEvent
		{
			/// <summary>
			/// VOL_BACK or VOL_MANAGE.
			/// </summary>
			public Xmsl_UserIoId m_eUserIoId;
			/// <summary>
			/// New state of the button.
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bNewState;
			/// <summary>
			/// How long the button was in previous state in millisecond.
			/// </summary>
			public UInt64 m_uiOldStateTimeMsec;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_ButtonStateChangedEvent value1, Xmsl_ButtonStateChangedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_ButtonStateChangedEvent value1, Xmsl_ButtonStateChangedEvent value2 )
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
				Xmsl_ButtonStateChangedEvent value2 = (Xmsl_ButtonStateChangedEvent)obj;

				// The previous-state duration takes part, so two presses of the same button with
				// different hold times are distinct events.
				return ( m_eUserIoId == value2.m_eUserIoId ) &&
					( m_bNewState == value2.m_bNewState ) &&
					( m_uiOldStateTimeMsec == value2.m_uiOldStateTimeMsec );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_eUserIoId.GetHashCode();

				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bNewState.GetHashCode();
				// The 64-bit duration is folded to 32 bits by ulong.GetHashCode before it is
				// added.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiOldStateTimeMsec.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The "Pressed" label shows m_bNewState directly, so true prints as True and false
				// as False.
				return string.Format( CultureInfo.InvariantCulture, "Button user I/O ID = {0}, Pressed = {1}, Old state duration = {2} msec",
					m_eUserIoId, m_bNewState, m_uiOldStateTimeMsec);
			}
		}

		/// <summary>
		/// Event that gets emitted when user I/O module finished one pass through the scrolling text.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_LcdScrollLoopedEvent
		{
			/// <summary>
			/// VOL_BACK or VOL_MANAGE.
			/// </summary>
			public Xmsl_UserIoId m_eUserIoId;
			/// <summary>
			/// Zero if scrolling up, non-zero if down.
			/// </summary>
			public UInt32 m_uiLinePos;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_LcdScrollLoopedEvent value1, Xmsl_LcdScrollLoopedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_LcdScrollLoopedEvent value1, Xmsl_LcdScrollLoopedEvent value2 )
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
				Xmsl_LcdScrollLoopedEvent value2 = (Xmsl_LcdScrollLoopedEvent)obj;

				// Both the user I/O id and the line position must match. Scrolling up (0) and down
				// (non-zero) on the same display are unequal.
				return ( m_eUserIoId == value2.m_eUserIoId ) && ( m_uiLinePos == value2.m_uiLinePos );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_eUserIoId.GetHashCode();

				// For an id hash of 1 and a line position of 0: (1 << 2) | 0 = 4, and 4 + 0 = 4.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiLinePos.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The line position is printed as its raw number. Any non-zero value means down.
				return string.Format( CultureInfo.InvariantCulture, "LCD user I/O ID = {0}, Line position = {1}", m_eUserIoId, m_uiLinePos );
			}
		}
	}
}
