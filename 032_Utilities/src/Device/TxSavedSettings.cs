/*
 * Bundles CommonSettings, TxSettings and a point-to-point flag into one IDeviceSettings object
 * that can be stored with either binary or data-contract serialization.
 */
using Solnerel.Types;
using System;
using System.Runtime.Serialization;

namespace Utilities.Device
{
    [Serializable]
    [DataContract]
    public class TxSavedSettings : IDeviceSettings
    {
        public TxSavedSettings(CommonSettings commonSettings, TxSettings txSettings, bool isPointToPointModeEnabled)
        {
            CommonSettings = commonSettings;
            TxSettings = txSettings;
            IsPointToPointModeEnabled = isPointToPointModeEnabled;
        }

        [DataMember]
        public CommonSettings CommonSettings { get; set; }
        /// <summary>
        /// Data-contract serialization still sets these members despite the private setters, so a
        /// restored instance keeps its saved values.
        /// </summary>
        [DataMember]
        public TxSettings TxSettings { get; private set; }
        [DataMember]
        public bool IsPointToPointModeEnabled { get; private set; }
    }
}
