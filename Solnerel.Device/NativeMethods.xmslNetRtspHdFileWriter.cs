using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// The layout is sequential, so field order and sizes must match the native event: a 64-bit
		/// handle, a 256-byte ANSI path buffer, then a 32-bit duration.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public struct Xmsl_WrFileOpenCloseEvent
		{
			/// <summary>
			/// Handle of the network file writer module.
			/// </summary>
			public ulong m_hWrFileModule;
			/// <summary>
			/// File Path.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
			public string m_szFilePath;
			/// <summary>
			/// File duration in msec, 0 if not determined.
			/// </summary>
			public UInt32 m_uiFileDurationMsec;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_WrFileOpenCloseEvent value1, Xmsl_WrFileOpenCloseEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_WrFileOpenCloseEvent value1, Xmsl_WrFileOpenCloseEvent value2 )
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
				Xmsl_WrFileOpenCloseEvent value2 = (Xmsl_WrFileOpenCloseEvent)obj;

				// A zero duration means "not determined". Such an event never equals one for the
				// same file that carries a real duration.
				return ( m_hWrFileModule == value2.m_hWrFileModule ) &&
					( m_szFilePath == value2.m_szFilePath ) &&
					( m_uiFileDurationMsec == value2.m_uiFileDurationMsec );
			}

			/// <summary>
			/// Shifts The Hash For More Complex Enumeration.
			/// This Method contains an implementation that calculates the shifted hash code.
			/// </summary>
			/// <returns>Returns the basic Hash code from the main components.</returns>
			public override int GetHashCode()
			{
				int retVal = m_hWrFileModule.GetHashCode();

				// A null path adds zero instead of throwing, so an event that was never filled in
				// can still be hashed.
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + ( m_szFilePath?.GetHashCode() ?? 0 );
				retVal = ( ( retVal << 2 ) | ( retVal >> ( 32 - 2 ) ) ) + m_uiFileDurationMsec.GetHashCode();

				return retVal;
			}

			/// <summary>
			/// Debugging helper method.
			/// </summary>
			/// <returns>Returns an info string.</returns>
			public override string ToString()
			{
				// A zero in the duration slot means the writer had not determined the length. It
				// does not mean an empty file.
				return string.Format( CultureInfo.InvariantCulture, "File writer module = {0}, File path = {1}, File duration = {2} ms",
					m_hWrFileModule, m_szFilePath, m_uiFileDurationMsec );
			}
		}
	}
}
