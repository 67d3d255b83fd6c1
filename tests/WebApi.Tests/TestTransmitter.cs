using System;
using System.Collections.Generic;
using AppAndDevice;
using Solnerel.ServiceInterface;
using Solnerel.Types;

namespace WebApi.Tests
{
    /// <summary>
    /// A transmitter standing in for Solnerel.Tx's Transmitter behind ServicesHelper: a receiver it
    /// was pre-connected to is kept alive, any other is torn down.
    /// </summary>
    public class TestTransmitter : IWebControllerCommon, IWebControllerTransmitter
    {
        private readonly HashSet<string> receivers = new HashSet<string>();

        public event EventHandler<EventArgs<CommonInformation>> CommonInformationChanged;
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChangedAutonomously;
        public event EventHandler<EventArgs<CommonSettings>> CommonSettingsChanged;
        public event EventHandler<EventArgs<StatisticSample>> StatisticsCreated;
        public event EventHandler<EventArgs<TxInformation>> TransmitterInformationChanged;
        public event EventHandler<EventArgs<TxSettings>> TransmitterSettingsChanged;

        public AggregateResult AcceptPreConnectionFromRx(string receiverIpAddress, string receiverSerialNumber, List<USBDeviceInfo> usbDevices, long currentReceiverBootMark)
        {
            receivers.Add(receiverSerialNumber);
            return new AggregateResult(ResultValue.Success);
        }

        public KeepAliveAction RxKeepAliveHandler(string uuid) => receivers.Contains(uuid) ? KeepAliveAction.Continue : KeepAliveAction.TearDown;

        public CommonInformation GetCommonInformationClone() => throw new NotSupportedException();
        public CommonSettings GetCommonSettingsClone() => throw new NotSupportedException();
        public void CreateSecureLinkError() => throw new NotSupportedException();
        public void CreateSecureSessionError() => throw new NotSupportedException();
        public TxInformation GetTxInformationClone() => throw new NotSupportedException();
        public TxSettings GetTxSettingsClone() => throw new NotSupportedException();
        public Tuple<AggregateResult, CommonSettings, TxSettings> SetSettings(CommonSettings settings, TxSettings transmitterSettings) => throw new NotSupportedException();
        public AggregateResult AcceptConnectionFromRx(string receiverIpAddress, string receiverSerialNumber, string receiverUserName, string receiverFriendlyName,
            int basePortLowerBound, Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex, int decodeBudget, List<USBDeviceInfo> usbDevices, bool isRs232Enabled, OperationalMode operationalMode, out bool isConnectedAsGuest, out bool canConnectUsbDevices, out int netChannelBasePort) => throw new NotSupportedException();
        public AggregateResult AcceptPreConnectionTearDownFromRx(string receiverIpAddress, string receiverSerialNumber) => throw new NotSupportedException();
        public AggregateResult AcceptDisconnectionFromRx(string receiverIpAddress, string receiverSerialNumber, bool onlyMarkUsbAsDisconnected) => throw new NotSupportedException();
        public AggregateResult UpdateEdidOverrideFromRx(string receiverIpAddress, string receiverSerialNumber, Dictionary<int, VideoOutputInformation> videoOutputInfoByOutputIndex, int decodeBudget) => throw new NotSupportedException();
        public AggregateResult UpdateUsbDeviceListFromRx(string receiverIpAddress, string receiverSerialNumber, List<USBDeviceInfo> addedDevices, List<USBDeviceInfo> removedDevices) => throw new NotSupportedException();
        public AggregateResult UpdateRS232SettingsFromRx(string receiverIpAddress, string receiverSerialNumber, bool isRS232Enabled) => throw new NotSupportedException();
        public Result UpdateBoardIdentificationMode(bool isEnabled) => throw new NotSupportedException();
        public void ConnectToRxAudioBackChannel(string receiverIpAddress, string receiverSerialNumber) => throw new NotSupportedException();
        public void DisconnectFromRxAudioBackChannel() => throw new NotSupportedException();
        public AggregateResult ActivatePointToPoint() => throw new NotSupportedException();
        public Dictionary<int, EdidSettings> GetFixedEDIDSettings() => throw new NotSupportedException();
        public AggregateResult SetFixedEDIDSettings(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex) => throw new NotSupportedException();
    }
}
