/*
 * Declares the low-level front-end settings operations: power button, Wake-on-LAN, power-recovery
 * policy, per-input EDID settings, audio EDID updates, and whether fail-secure errors are ignored.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Device
{
    public interface ILowLevelFrontEndAction
    {
        PowerRecoveryPolicy GetPowerRecoveryPolicy();
        bool IsPowerButtonEnabled();
        bool IsWakeOnLanEnabled();
        bool SetPowerButtonState(bool enable);
        bool SetWakeOnLanState(bool enable);
        bool SetPowerRecoveryPolicy(PowerRecoveryPolicy policy);
        /// <summary>
        /// Takes the same int-keyed dictionary shape that GetEdidSettings returns, so settings read
        /// there can be passed back.
        /// </summary>
        Result SetEdidSettings(Dictionary<int, EdidSettings> edidSettings, int decodeBudget);
        Dictionary<int, EdidSettings> GetEdidSettings(int videoInputCount);
        void UpdateAudioEdidSettings(EdidInformation edidInformation);
        void IgnoreFailSecureErrors(bool ignore);
    }
}
