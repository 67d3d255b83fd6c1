using System.Runtime.Serialization;

namespace Solnerel.Types
{
	/// <summary>
	/// Stop is zero, so an unset action reads as Stop, not Start.
	/// </summary>
	[DataContract (IsReference = true)]
	public enum UserAction
	{
		[EnumMemberAttribute]
		Stop		=0,
		
		[EnumMemberAttribute]
		Start		=1,
	}
}
