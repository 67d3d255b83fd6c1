using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Flags used to represent the present state of a TxUnit.
	/// </summary>
	/// <remarks>
	/// These are bit values that can be ORed (|) together.
	/// </remarks>
	[DataContract]
	[Flags]
	public enum TxInformationFlags
	{
		/// <summary>
		/// No flags.
		/// </summary>
		[ApiMember (Name = "None", DataType = "TxInformationFlags")]
		[EnumMember]
		None = 0,

		/// <summary>
		/// This Unit is not ready to go.  Don't try to use it.
		/// Probably it will go to this state when third-party software has install some firmware
		/// on the Tx to enable KVM hardware features like HDCP.
		/// </summary>
		[ApiMember (Name = "InitializingInput", DataType = "TxInformationFlags",
			Description = "This Unit is not ready to go.  Don't try to use it.  " +
				"Probably it will go to this state when third-party software has install some firmware " +
				"on the Tx to enable KVM hardware features like HDCP.")]
		[EnumMember]
		InitializingInput = 1
	}
}
