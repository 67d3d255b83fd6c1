using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Gets emitted when we encounter resolution change. We need to pause and call Xmsl_NetClientChangeConfig to continue with proper configuration.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_NetClientInvalidConfigEvent
		{
			/// <summary>
			/// Handle of the network client module that we need to reconfigure.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Video or audio new media type.
			/// </summary>
			public Xmsl_MediaType m_eNewMediaType;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_NetClientInvalidConfigEvent value1, Xmsl_NetClientInvalidConfigEvent value2 )
			{
				// != is built from this operator, so changing Equals changes both operators
				// together.
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_NetClientInvalidConfigEvent value1, Xmsl_NetClientInvalidConfigEvent value2 )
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
				Xmsl_NetClientInvalidConfigEvent value2 = (Xmsl_NetClientInvalidConfigEvent)obj;

				// A change in media type alone is enough to make two events for the same module
				// unequal.
				return ( m_hModule == value2.m_hModule ) &&
					( m_eNewMediaType == value2.m_eNewMediaType );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				// ulong.GetHashCode folds the upper and lower 32 bits of the 64-bit handle into
				// one int.
				int retVal = m_hModule.GetHashCode();

				// The enum hashes by its underlying value, so media types with different numeric
				// values add different amounts.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_eNewMediaType.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The media type is printed by its enum name where one is defined, otherwise by
				// its number.
				return string.Format( CultureInfo.InvariantCulture, "Module handle = {0}, Media type = {1}", m_hModule, m_eNewMediaType);
			}
		}
	}
}
