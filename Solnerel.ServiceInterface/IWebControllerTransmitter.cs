/*
 * Contract the transmitter side exposes to the web layer. It has change events and getters for
 * transmitter information and settings. It also has handlers for what a receiver sends:
 * pre-connection, connection, tear-down, disconnection, EDID, USB and RS-232 updates, and
 * keep-alives. Several handler parameters mirror request DTO fields, such as the address, serial
 * number, USB device lists and boot mark. The contract also covers the audio back channel,
 * point-to-point mode and fixed EDID settings.
 */
using ChannelSpeakersSelection = Solnerel.Types.CommonSettings.ChannelSpeakersSelection;
using AudioSettings = Solnerel.Types.CommonSettings.AudioSettings;

using VideoInputInformation = Solnerel.Types.VideoInputInformation;
using VideoOutputInformation = Solnerel.Types.VideoOutputInformation;

using AppAndDevice;

using Solnerel.Types;
using System;
using System.Collections.Generic;

namespace Solnerel.ServiceInterface
{
    public interface IWebControllerTransmitter
    {
        event EventHandler<EventArgs<TxInformation>> TransmitterInformationChanged;

        event EventHandler<EventArgs<TxSettings>> TransmitterSettingsChanged;

        TxInformation GetTxInformationClone();

        TxSettings GetTxSettingsClone();

        Tuple<AggregateResult, CommonSettings, TxSettings> SetSettings(CommonSettings settings, TxSettings transmitterSettings);

        /// <summary>
        /// Takes the four fields of PreConnectionFromRxRequest in the same order: address, serial
        /// number, USB devices and boot mark.
        /// </summary>
        AggregateResult AcceptPreConnectionFromRx(string receiverIpAddress, string receiverSerialNumber, List<USBDeviceInfo> usbDevices, long currentReceiverBootMark);

        /// <summary>
        /// Besides the result, three out values report whether the receiver is connected as a
        /// guest, whether its USB devices may connect, and the net channel base port.
        /// </summary>
        AggregateResult AcceptConnectionFromRx(string receiverIpAddress, string receiverSerialNumber, string receiverUserName, string receiverFriendlyName,
            int basePortLowerBound, Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex,
            int decodeBudget, List<USBDeviceInfo> usbDevices, bool isRs232Enabled, OperationalMode operationalMode, out bool isConnectedAsGuest, out bool canConnectUsbDevices, out int netChannelBasePort);

        AggregateResult AcceptPreConnectionTearDownFromRx(string receiverIpAddress, string receiverSerialNumber);

        AggregateResult AcceptDisconnectionFromRx(string receiverIpAddress, string receiverSerialNumber, bool onlyMarkUsbAsDisconnected);

        AggregateResult UpdateEdidOverrideFromRx(string receiverIpAddress, string receiverSerialNumber,
            Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex, int decodeBudget);

        /// <summary>
        /// Matches UpdateTransmitterUSBDeviceInfoRequest, where added and removed devices arrive as
        /// separate lists.
        /// </summary>
        AggregateResult UpdateUsbDeviceListFromRx(string receiverIpAddress, string receiverSerialNumber, List<USBDeviceInfo> addedDevices, List<USBDeviceInfo> removedDevices);

        AggregateResult UpdateRS232SettingsFromRx(string receiverIpAddress, string receiverSerialNumber, bool isRS232Enabled);

        KeepAliveAction RxKeepAliveHandler(string uuid);

        Result UpdateBoardIdentificationMode(bool isEnabled);

        /// <summary>
        /// Parameters match the Address and SerialNumber of RxAudioBackChannelRequest, whose route
        /// accepts POST and DELETE; disconnecting takes no arguments.
        /// </summary>
        void ConnectToRxAudioBackChannel(string receiverIpAddress, string receiverSerialNumber);

        void DisconnectFromRxAudioBackChannel();

        AggregateResult ActivatePointToPoint();

        Dictionary<int, EdidSettings> GetFixedEDIDSettings();

        AggregateResult SetFixedEDIDSettings(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex);
    }
}
