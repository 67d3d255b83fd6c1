using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Gets emitted when monitor was detected either during the initial discovery or after HPD. Subscribers are then advised to reconfigure.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_MonitorHotPlugDetectedEvent
		{
			/// <summary>
			/// The video output id comes first in the native layout. Its equality and hashing come
			/// from Xmsl_VoutId's own operators.
			/// </summary>
			public Xmsl_VoutId m_oVoutId;
			/// <summary>
			/// True = new monitor plugged in. False = monitor detached.
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bPlugged;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_MonitorHotPlugDetectedEvent value1, Xmsl_MonitorHotPlugDetectedEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_MonitorHotPlugDetectedEvent value1, Xmsl_MonitorHotPlugDetectedEvent value2 )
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
				Xmsl_MonitorHotPlugDetectedEvent value2 = (Xmsl_MonitorHotPlugDetectedEvent)obj;

				// A plug and an unplug on the same output are unequal events, because only
				// m_bPlugged differs.
				return ( m_oVoutId == value2.m_oVoutId ) && ( m_bPlugged == value2.m_bPlugged );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				// The output id hash is the seed, and the plugged flag adds 1 or 0 after the
				// shift.
				int retVal = m_oVoutId.GetHashCode();

				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bPlugged.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The plugged flag is printed as the word "Attached" or "detached" rather than as
				// True or False.
				return string.Format( CultureInfo.InvariantCulture, "Video out Id = [{0}], Monitor was {1}", m_oVoutId, m_bPlugged ? "Attached" : "detached" );
			}
		}
	}
}
