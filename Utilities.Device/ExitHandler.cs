namespace Utilities.Device
{
	/// <summary>
	/// Delegate definition used when a device is being destroyed.
	/// </summary>
	public delegate void ExitHandler();
}
