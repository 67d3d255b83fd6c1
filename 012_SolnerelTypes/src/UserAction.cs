/*
 * Two-valued serializable command, Stop as zero and Start as one.
 */
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	[DataContract]
	public enum UserAction
	{
		[EnumMemberAttribute]
		Stop		=0,
		
		[EnumMemberAttribute]
		Start		=1,
	}
}
