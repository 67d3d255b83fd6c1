using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Event send when the local long URL is updated. The URL string is empty until the RTSP server is configured to
		/// serve content and is successfully registered to the embedded RTSP lookup server.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_NetServerReadyLongUrlEvent
		{
			/// <summary>
			/// Handle of the net server module that has the new long URL.
			/// </summary>
			public ulong m_hNetServerModule;
			/// <summary>
			/// This is true if we're registered and have a valid global long URL.
			/// We're good to receive stream and mount requests from any and all client(s)!
			/// </summary>
			[MarshalAs( UnmanagedType.Bool )]
			public bool m_bIsReady;

			/// <summary>
			/// LongURL that must be used for an unknown client to view the stream.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 512 )]
			public string m_szLongUrl;
			/// <summary>
			/// This is the SDP that's required by LIVE555 and others to decode the stream.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 512 )]
			public string m_szSdp;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_NetServerReadyLongUrlEvent value1, Xmsl_NetServerReadyLongUrlEvent value2 )
			{
				// Both operators route through Equals(Object), so value2 is boxed on every
				// comparison and the two operators can never disagree with Equals.
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_NetServerReadyLongUrlEvent value1, Xmsl_NetServerReadyLongUrlEvent value2 )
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
				// An exact type match is required, so a boxed event of any other struct compares
				// unequal even if its fields hold the same values.
				if ( GetType() != obj.GetType() ) { return false; }
				Xmsl_NetServerReadyLongUrlEvent value2 = (Xmsl_NetServerReadyLongUrlEvent)obj;

				// String == compares ordinally and treats two nulls as equal, which matches the
				// zero hash that GetHashCode uses for a null string.
				return ( m_hNetServerModule == value2.m_hNetServerModule ) &&
					( m_bIsReady == value2.m_bIsReady ) &&
					( m_szLongUrl == value2.m_szLongUrl ) &&
					( m_szSdp == value2.m_szSdp );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hNetServerModule.GetHashCode();

				// Each step shifts the running hash left by two bits, folds the top two bits back
				// in, then adds the next field's hash. For a handle hash of 5 and IsReady true: (5
				// << 2) | (5 >> 30) = 20, and 20 + 1 = 21.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_bIsReady.GetHashCode();
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + ( m_szLongUrl?.GetHashCode() ?? 0 );
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + ( m_szSdp?.GetHashCode() ?? 0 );

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// InvariantCulture keeps the handle and flag text the same on every machine
				// locale, so log lines can be compared across systems.
				return string.Format(CultureInfo.InvariantCulture, "Net server module = {0}, IsReady = {1}. URL = {2}, SDP = {3}",
					m_hNetServerModule, m_bIsReady, m_szLongUrl, m_szSdp);
			}
		}
	}
}
