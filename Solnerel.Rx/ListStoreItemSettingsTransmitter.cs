/*
 * Holds six transmitter settings of a list store item. Update copies them from a TxUnitSnapshot's
 * CommonSettings and TxSettings and reports whether any value changed. DeepClone copies them into
 * a fresh instance.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class ListStoreItemSettingsTransmitter : ListStoreItemSettings
    {
        public bool DisableAudio { get; private set; }

        public PowerRecoveryPolicy PowerRecoveryPolicy { get; private set; }

        public bool DisablePowerButton { get; private set; }

        public bool IsBondingEnabled { get; private set; }

        public bool IsAdvancedDisplayModesEnabled { get; private set; }

        public bool IsHdcpEnabled { get; private set; }

        /// <summary>
        /// Returns true if at least one property changed. A null Context, CommonSettings or
        /// TxSettings leaves the properties it would supply unchanged, but transmitterSnapshot
        /// itself must not be null.
        /// </summary>
        public bool Update(TxUnitSnapshot transmitterSnapshot)
        {
            bool settingsChanged = false;

            // Each property is compared before assignment, so an unchanged snapshot returns false.
            // If only EnableHdcp flips from false to true, only IsHdcpEnabled is set and the
            // method returns true.
            if (transmitterSnapshot.Context?.CommonSettings != null)
            {
                if (DisableAudio != transmitterSnapshot.Context.CommonSettings.DisableAudio)
                {
                    DisableAudio = transmitterSnapshot.Context.CommonSettings.DisableAudio;
                    settingsChanged = true;
                }

                if (PowerRecoveryPolicy != transmitterSnapshot.Context.CommonSettings.PowerRecoveryPolicy)
                {
                    PowerRecoveryPolicy = transmitterSnapshot.Context.CommonSettings.PowerRecoveryPolicy;
                    settingsChanged = true;
                }

                if (DisablePowerButton != transmitterSnapshot.Context.CommonSettings.DisablePowerButton)
                {
                    DisablePowerButton = transmitterSnapshot.Context.CommonSettings.DisablePowerButton;
                    settingsChanged = true;
                }

                if (IsBondingEnabled != transmitterSnapshot.Context.CommonSettings.EnableNetworkBonding)
                {
                    IsBondingEnabled = transmitterSnapshot.Context.CommonSettings.EnableNetworkBonding;
                    settingsChanged = true;
                }

                if (IsHdcpEnabled != transmitterSnapshot.Context.CommonSettings.EnableHdcp)
                {
                    IsHdcpEnabled = transmitterSnapshot.Context.CommonSettings.EnableHdcp;
                    settingsChanged = true;
                }
            }

            // IsAdvancedDisplayModesEnabled comes from TxSettings rather than CommonSettings, so
            // it has its own null check.
            if (transmitterSnapshot.Context?.TxSettings != null)
            {
                if (IsAdvancedDisplayModesEnabled !=
                    transmitterSnapshot.Context.TxSettings.IsAdvancedDisplayModesEnabled)
                {
                    IsAdvancedDisplayModesEnabled = transmitterSnapshot.Context.TxSettings.IsAdvancedDisplayModesEnabled;
                    settingsChanged = true;
                }
            }

            return settingsChanged;
        }

        /// <summary>
        /// Creates an instance of this exact type and fills it through the protected overload.
        /// </summary>
        public override object DeepClone()
        {
            ListStoreItemSettingsTransmitter obj = new ListStoreItemSettingsTransmitter();
            return DeepClone(obj);
        }

        /// <summary>
        /// Copies the six properties declared here onto obj and returns it, or returns null for a
        /// null obj. Derived types can pass their own instance to reuse this copy.
        /// </summary>
        protected ListStoreItemSettingsTransmitter DeepClone(ListStoreItemSettingsTransmitter obj)
        {
            if (obj == null)
                return null;

            obj.DisableAudio = DisableAudio;
            obj.PowerRecoveryPolicy = PowerRecoveryPolicy;
            obj.DisablePowerButton = DisablePowerButton;
            obj.IsBondingEnabled = IsBondingEnabled;
            obj.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;
            obj.IsHdcpEnabled = IsHdcpEnabled;

            return obj;
        }
    }
}
