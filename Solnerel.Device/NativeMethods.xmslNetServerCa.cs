using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Gets emitted when the caller is required to generate a new content key.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_NewContentKeyEvent
		{
			/// <summary>
			/// IP address of the client.
			/// </summary>
			public UInt32 m_uiIpAddress;
			/// <summary>
			/// Array of command sequence channel hash codes for specific IP address client. Send to all connected IP address clients if IP address 000.000.000.000.
			/// If the length is variable, zero-pad the array on the right from the last valid value to reach the required length. Each command sequence channel is 26 bytes long.
			/// Total content key length is then 104 bytes.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValArray, SizeConst = 104 )]
			public byte[] m_auiContentKey;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_NewContentKeyEvent value1, Xmsl_NewContentKeyEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_NewContentKeyEvent value1, Xmsl_NewContentKeyEvent value2 )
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
				Xmsl_NewContentKeyEvent value2 = (Xmsl_NewContentKeyEvent)obj;

				// A null key maps to length -1, so a null key equals only another null key and
				// never an empty array.
				bool results = ( m_uiIpAddress == value2.m_uiIpAddress ) &&
					( ( m_auiContentKey?.Length ?? -1 ) == ( value2.m_auiContentKey?.Length ?? -1 ) );
				if ( results == true )
				{
					// Two empty arrays are equal on length alone. The contents are only walked
					// when there is at least one byte.
					if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
					{
						// Both arrays are non-null and the same length at this point, because the
						// lengths matched and are above zero.
						results = System.Linq.Enumerable.SequenceEqual<byte>( m_auiContentKey, value2.m_auiContentKey );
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
				int retVal = m_uiIpAddress.GetHashCode();
				// Every key byte is folded in, so a full 104-byte key means 104 shift-and-add
				// steps per hash.
				if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
				{
					foreach( byte iByte in m_auiContentKey )
					{
						retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + iByte.GetHashCode();
					}
				}

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// The lowest byte of the address is printed first. For example, 0x0A00A8C0 prints
				// as 192.168.0.10.
				string lszIPv4 = string.Format( "IP Address = {0}.{1}.{2}.{3}, ",
					m_uiIpAddress & 0xFF,
					( m_uiIpAddress >> 8 ) & 0xFF,
					( m_uiIpAddress >> 16 ) & 0xFF,
					( m_uiIpAddress >> 24 ) & 0xFF );
				// A null key prints as "(null)", which keeps it apart from an empty key that
				// prints 0.
				string lszKeyLength = "Content Key Length = " + ( m_auiContentKey?.Length.ToString() ?? "(null)" );
				System.Text.StringBuilder retVal = new System.Text.StringBuilder( lszIPv4 + lszKeyLength );
				if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
				{
					retVal.Append( ", Content Key = " );
					// At most the first four key bytes reach the text, so a full key is never
					// written to a log through ToString.
					for( int iByte = 0; iByte < 4; iByte++ )
					{
						if ( m_auiContentKey.Length > iByte )
						{
							retVal.Append( string.Format( "{0} ", m_auiContentKey[ iByte ] ) );
						}
					}

					// "..." marks that more than four bytes exist without showing them.
					if ( m_auiContentKey.Length > 4 )
					{
						retVal.Append( "..." );
					}
				}

				return retVal.ToString();
			}
		}

		/// <summary>
		/// Gets emitted when the caller is required to generate a new content key.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_NewContentKeyIPv6Event
		{
			/// <summary>
			/// IPv6 address of the client. Null-terminated ANSI string. A list of valid IPv6 addresses for a specific client. Conversion to IPv6 optional for IPv4 clients.
			/// Sending unspecified IPv6 :: will result in a global wide key that is distributed to every (including IPv4) client!
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
			public string m_szIPv6Addr;
			/// <summary>
			/// Similar to Xmsl_NewContentKeyEvent. Each command sequence channel is 26 bytes long, total content key length is 104 bytes.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValArray, SizeConst = 104 )]
			public byte[] m_auiContentKey;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_NewContentKeyIPv6Event value1, Xmsl_NewContentKeyIPv6Event value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_NewContentKeyIPv6Event value1, Xmsl_NewContentKeyIPv6Event value2 )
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
				Xmsl_NewContentKeyIPv6Event value2 = (Xmsl_NewContentKeyIPv6Event)obj;

				// The IPv6 text compares ordinally. "::1" and an expanded form of the same address
				// count as different.
				bool results = ( m_szIPv6Addr == value2.m_szIPv6Addr ) &&
					( ( m_auiContentKey?.Length ?? -1 ) == ( value2.m_auiContentKey?.Length ?? -1 ) );
				if ( results == true )
				{
					// As in the IPv4 event, an empty array is equal on length alone, and non-empty
					// arrays are compared byte by byte.
					if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
					{
						results = System.Linq.Enumerable.SequenceEqual<byte>( m_auiContentKey, value2.m_auiContentKey );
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
				// A null address seeds the hash with zero, so an event without an address can
				// still be hashed.
				int retVal = m_szIPv6Addr?.GetHashCode() ?? 0;
				if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
				{
					foreach( byte iByte in m_auiContentKey )
					{
						retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + iByte.GetHashCode();
					}
				}

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// Null, empty and whitespace-only addresses all print as "(empty)".
				string lszIPv6 = "IPv6 Address = " + ( string.IsNullOrWhiteSpace( m_szIPv6Addr ) ? "(empty)" : m_szIPv6Addr );
				string lszKeyLength = ", Content Key Length = " + ( m_auiContentKey?.Length.ToString() ?? "(null)" );
				System.Text.StringBuilder retVal = new System.Text.StringBuilder( lszIPv6 + lszKeyLength );
				if ( ( m_auiContentKey?.Length ?? -1 ) > 0 )
				{
					retVal.Append( ", Content Key = " );
					// Only the first four key bytes are printed, followed by "..." when the key is
					// longer.
					for( int iByte = 0; iByte < 4; iByte++ )
					{
						if ( m_auiContentKey.Length > iByte )
						{
							retVal.Append( string.Format( "{0} ", m_auiContentKey[ iByte ] ) );
						}
					}

					if ( m_auiContentKey.Length > 4 )
					{
						retVal.Append( "..." );
					}
				}

				return retVal.ToString();
			}
		}

		/// <summary>
		/// Gets emitted when the caller is advised to invalidate operator-established content key from the IP address passed in.
		/// When 000.000.000.000 is passed in, only advisories to invalidate global keys will be given.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_InvalidateContentKeyEvent
		{
			/// <summary>
			/// IP address of the client.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
			public string m_szIpAddress;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_InvalidateContentKeyEvent value1, Xmsl_InvalidateContentKeyEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_InvalidateContentKeyEvent value1, Xmsl_InvalidateContentKeyEvent value2 )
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
				Xmsl_InvalidateContentKeyEvent value2 = (Xmsl_InvalidateContentKeyEvent)obj;
				// The address string is the only field, so two invalidations for the same address
				// text are always equal.
				return ( m_szIpAddress == value2.m_szIpAddress );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				// A null address hashes to zero, matching Equals, where null equals only null.
				return m_szIpAddress?.GetHashCode() ?? 0;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// Blank addresses print as "(empty)", so a blank address is not mistaken for a
				// missing value in the log.
				return "IPv6 Address = " + ( string.IsNullOrWhiteSpace( m_szIpAddress ) ? "(empty)" : m_szIpAddress ) + ", Last content key is now invalid.";
			}
		}
	}
}
