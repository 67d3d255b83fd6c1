using System;
using System.Runtime.InteropServices;

namespace Solnerel.Device
{
	public partial class NativeMethods
	{
		/// <summary>
		/// Used by middleware module to emit a command reply from the network.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Ansi )]
		public partial struct Xmsl_UserMessageEvent
		{
			/// <summary>
			/// Always zero.
			/// </summary>
			public ulong m_hModule;
			/// <summary>
			/// Network message origin. Zero-terminated ASCII string.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 64 )]
			public string m_szIpAddress;
			/// <summary>
			/// Must be in the range of parent's boundaries specified at parent's creation time: XMSL_MAX_APP_MODULE_MESSAGE_SIZE_BYTES. Only when message size == 0, the property may be set to NULL.
			/// </summary>
			public uint m_uiMessageSizeBytes;
			/// <summary>
			/// The buffer containing the message to send. Message may contain no more than m_uiMessageSizeBytes bytes. Only when message size == 0, the property may be set to NULL.
			/// </summary>
			public byte[] m_puiMessage;

			/// <summary>
			/// See if the two instances are equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are equal, or false if they are not.</returns>
			public static bool operator ==( Xmsl_UserMessageEvent value1, Xmsl_UserMessageEvent value2 )
			{
				return value1.Equals(value2);
			}

			/// <summary>
			/// See if the two instances aren't equal.
			/// </summary>
			/// <param name="value1">Left-side operand.</param>
			/// <param name="value2">Right-side operand.</param>
			/// <returns>Returns true if the two instances are different, or false if they are the same.</returns>
			public static bool operator !=( Xmsl_UserMessageEvent value1, Xmsl_UserMessageEvent value2 )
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
				Xmsl_UserMessageEvent value2 = (Xmsl_UserMessageEvent)obj;
				// The module handle is compared even though the field comment says it is always
				// zero.
				bool results = ( m_hModule == value2.m_hModule ) &&
					( m_szIpAddress == value2.m_szIpAddress ) &&
					( m_uiMessageSizeBytes == value2.m_uiMessageSizeBytes ) &&
					( ( m_puiMessage?.Length ?? -1 ) == ( value2.m_puiMessage?.Length ?? -1 ) );
				if ( results == true )
				{
					// With a declared size of zero, two messages with equal array lengths count as
					// equal whatever the arrays hold.
					if ( m_uiMessageSizeBytes > 0 )
					{
						// A null array has length -1 here, so it skips the byte comparison. The
						// length check above already required both sides to match.
						if ( ( m_puiMessage?.Length ?? -1 ) > 0 )
						{
							// Whole arrays are compared, including any bytes past
							// m_uiMessageSizeBytes.
							results = System.Linq.Enumerable.SequenceEqual<byte>( m_puiMessage, value2.m_puiMessage );
						}
					}
				}

				return results;
			}
		}
	}
}
