/*
 * Actions sent to a TX in point-to-point mode: reboot, mirror settings, time synchronization,
 * fixed EDID, advanced display modes and local console. Most methods take both the TX uuid and its
 * address, but SynchronizeTime takes only the address.
 */
using System.Collections.Generic;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx.Interfaces
{
    /// <summary>
    /// UpdateMirrorSettings has two overloads that differ only in the settings type, CommonSettings
    /// or MirrorSettingsInPointToPoint, so the argument's type picks the one called.
    /// </summary>
    public interface IActionOnTxInPointToPointClient
    {
        // 5.679 STP 10
        Result Reboot(string txUuid, string txAddress);

        // 5.679 CMM 5
        AggregateResult UpdateMirrorSettings(string txUuid, string txAddress, CommonSettings commonSettings);

        // 5.679 CMM 4
        AggregateResult UpdateMirrorSettings(string txUuid, string txAddress, MirrorSettingsInPointToPoint mirrorSettings);

        // 5.679 STP 12
        Result SynchronizeTime(string txAddress);

        // 5.679 EDID 10, 13

        AggregateResult UpdateFixedEdid(string txUuid, string txAddress, Dictionary<int, Solnerel.Types.EdidSettings> edidSettingsByOutputIndex);

        // 5.679 EDID 11
        AggregateResult UpdateAdvancedDisplayModes(string txUuid, string txAddress, bool enabled);

        // 5.679 EDID 12
        AggregateResult UpdateAllowLocalConsole(string txUuid, string txAddress, bool enabled);
    }
}
