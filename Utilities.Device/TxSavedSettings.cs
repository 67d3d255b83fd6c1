namespace Utilities.Device;

using System;
using System.Runtime.Serialization;
using Solnerel.Types;

/// <summary>
/// Saved Tx state for DataContract serialization; properties with private setters are still
/// restored.
/// </summary>
[Serializable]
[DataContract]
public class TxSavedSettings : IDeviceSettings
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TxSavedSettings"/> class.
    /// </summary>
    /// <param name="commonSettings">Common settings</param>
    /// <param name="txSettings">Tx specific settings</param>
    /// <param name="isPointToPointModeEnabled">Is PointToPoint mode enabled</param>
    public TxSavedSettings(CommonSettings commonSettings, TxSettings txSettings, bool isPointToPointModeEnabled)
    {
        this.CommonSettings = commonSettings;
        this.TxSettings = txSettings;
        this.IsPointToPointModeEnabled = isPointToPointModeEnabled;
    }

    /// <summary>
    /// Gets common settings
    /// </summary>
    [DataMember]
    public CommonSettings CommonSettings { get; set; }

    /// <summary>
    /// Gets Tx specific settings
    /// </summary>
    [DataMember]
    public TxSettings TxSettings { get; private set; }

    /// <summary>
    /// Gets a value indicating whether PointToPoint is enabled
    /// </summary>
    [DataMember]
    public bool IsPointToPointModeEnabled { get; private set; }
}
