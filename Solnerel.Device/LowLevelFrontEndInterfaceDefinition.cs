/*
 * Declares dead-key flags, content key event kinds and the client contract for power settings,
 * EDID handling and video output queries. GetVideoOutId maps an input port index to an output id,
 * which GetVideoOutputInformation then reads, returning every detail through out parameters.
 */
using System;
using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Device
{
    [Flags]
    public enum DeadKey
    {
        None = 0,

        /// <summary>
        /// Flags start at bit 8, leaving the low byte clear; LeftControl | LeftShift is 0x300 (768)
        /// and all eight together are 0xFF00.
        /// </summary>
        LeftControl = 1 << 8,
        LeftShift = 1 << 9,
        LeftAlt = 1 << 10,
        LeftMeta = 1 << 11,
        RightControl = 1 << 12,
        RightShift = 1 << 13,
        RightAlt = 1 << 14,
        RightMeta = 1 << 15
    }

    public enum ContentKeyStatusChangedEventType
    {
        Unknown = 0,
        /// <summary>
        /// Members after Unknown take 1 through 13 in order, so inserting one shifts the numbers of
        /// all that follow.
        /// </summary>
        AddedByUUID,
        AddedByAddress,
        UpdatedByUUID,
        UpdatedByAddress,
        RemovedByUUID,
        RemovedByAddress,
        SwitchedFromAddressToUUID,
        NewContentKeyWithUUID,
        NewContentKeyWithoutUUID,
        UpdatedContentKeyWithUUID,
        UpdatedContentKeyWithoutUUID,
        InvalidatedContentKeyWithUUID,
        InvalidatedContentKeyWithoutUUID
    }

    public interface ILowLevelFrontEndClient
    {
        PowerRecoveryPolicy GetPowerRecoveryPolicy();

        bool IsPowerButtonEnabled();

        bool IsWakeOnLanEnabled();

        bool SetPowerButtonState(bool enable);

        bool SetWakeOnLanState(bool enable);

        bool SetPowerRecoveryPolicy(PowerRecoveryPolicy policy);

        Result SetEdidSettings(
            Dictionary<int /* PortIndex */, Solnerel.Types.EdidSettings> edidSettings,
            int decodeBudget);

        Dictionary<int /* PortIndex */, Solnerel.Types.EdidSettings> GetEdidSettings(int videoInputCount);

        void UpdateAudioEdidSettings(EdidInformation edidInformation);

        void IgnoreFailSecureErrors(bool ignore);

        /// <summary>
        /// Returns a bool and gives back the filtered EDIDs by port through the out dictionary;
        /// decodeBudget is passed here as in SetEdidSettings.
        /// </summary>
        bool FilterEdids(
            Dictionary<int /* Port */, byte[]> edidByPortIndex,
            int decodeBudget,
            out Dictionary<int /* Port */, byte[]> filteredEdidByPortIndex);

        Dictionary<int /* Port */, OutputInformation> ReplicateEdid(
            OutputInformation outputInformation);

        NativeMethods.Xmsl_VoutId GetVideoOutId(int inputPortIndex);

        void GetVideoOutputInformation(
            NativeMethods.Xmsl_VoutId videoOutId,
            out string modelName,
            out string manufacturerName,
            out string serialNumber,
            out VideoMode preferredMode,
            out bool isHdcpCapable,
            out bool isAudioPresent,
            out uint edidSize,
            out byte[] edidArray);
    }
}
