namespace Utilities.Device
{
	/// <summary>
	/// Defines the priority when selecting the Ethernet port to be used.
	/// </summary>
	public enum EthernetPortPriority
	{
		/// <summary>
		/// The values are explicit, so keep them stable.
		/// </summary>
		First = 0,
		Second = 1,
		FirstThenSecond = 2,
		SecondThenFirst = 3,

		// The names the device's NetworkHelper and NetworkController use for the same values
		Interface1 = First,
		Interface2 = Second,
		Auto = FirstThenSecond,
		Linux = FirstThenSecond
	}
}
