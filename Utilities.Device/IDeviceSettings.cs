namespace Utilities.Device
{
	/// <summary>
	/// Params to find the best emanating displays settings
	/// </summary>
	public interface IDeviceSettings
	{
    /// <summary>
    /// Gets or Sets the common settings for QUALETRO devices.
    /// </summary>
    Solnerel.Types.CommonSettings CommonSettings { get; set; }
  }
}
