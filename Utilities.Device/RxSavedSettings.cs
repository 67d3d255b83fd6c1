namespace Utilities.Device;

using System;
using System.Runtime.Serialization;
using Solnerel.Types;

/// <summary>
/// Saved Rx state written through DataContract serialization; every DataMember property must stay
/// serializable to read older files.
/// </summary>
[Serializable]
[DataContract]
public class RxSavedSettings : IDeviceSettings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RxSavedSettings"/> class.
    /// </summary>
    /// <param name="commonSettings">Common settings</param>
    /// <param name="rxSettings">Rx specific settings</param>
    /// <param name="isPointToPointModeEnabled">Is PointToPoint mode enabled</param>
    /// <param name="automaticLoginUserName">Automatic login name</param>
    public RxSavedSettings(CommonSettings commonSettings, RxSettings rxSettings,
        bool isPointToPointModeEnabled, string automaticLoginUserName)
    {
        this.CommonSettings = commonSettings;
        this.RxSettings = rxSettings;
        this.IsPointToPointModeEnabled = isPointToPointModeEnabled;
        this.AutomaticLoginUserName = automaticLoginUserName;
    }

    /// <summary>
    /// Gets common settings
    /// </summary>
    [DataMember]
    public CommonSettings CommonSettings { get; set; }

    /// <summary>
    /// Gets Rx specific settings
    /// </summary>
    [DataMember]
    public RxSettings RxSettings { get; private set; }

    /// <summary>
    /// Gets a value indicating whether Point to Point is enabled
    /// </summary>
    [DataMember]
    public bool IsPointToPointModeEnabled { get; private set; }

    /// <summary>
    /// Gets automatic login name
    /// </summary>
    [DataMember]
    public string AutomaticLoginUserName { get; private set; }
}
