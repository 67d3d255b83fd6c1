/*
 * Exposes the web endpoints and passes each request to the device's transmitter or receiver
 * controller. Every call goes through HandleResult: a device of the wrong type answers
 * FunctionNotSupported, and an exception is logged and turned into a null response. The connection
 * begin, complete and end calls of both request shapes share Connect, ReadBackConnection and
 * Disconnect. These keep a static per-serial-number record of the PUT answer and decode budget,
 * which the GET and the EDID update read back. The remote receiver operations go through Remote,
 * which adds a context to the answer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using AppAndDevice;
using NLog;
using ServiceStack;
using ServiceStack.Auth;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Solnerel.WebServiceModel;

namespace Solnerel.ServiceInterface.Services
{
    /// <summary>
    /// The operations a receiver asks of a transmitter (and of itself), and the remote control of a
    /// receiver, whose work the device already does behind IWebControllerTransmitter /
    /// IWebControllerReceiver: each method hands the request on to it.
    /// </summary>
    [Authenticate]
    public class DeviceOperationServices : Service
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Both properties are read on each call, so every request uses whatever ServicesHelper
        /// holds at that moment.
        /// </summary>
        private static IWebControllerTransmitter Transmitter => ServicesHelper.Instance.Transmitter;

        private static IWebControllerReceiver Receiver => ServicesHelper.Instance.Receiver;

        public AggregateResultResponse Put(PreConnectionFromRxRequest request) => Handle(request, DeviceType.Transmitter, () =>
            Transmitter.AcceptPreConnectionFromRx(request.Address, request.SerialNumber, request.USBDevices, request.CurrentReceiverBootMark));

        public AggregateResultResponse Delete(PreConnectionFromRxRequest request) => Handle(request, DeviceType.Transmitter, () =>
            Transmitter.AcceptPreConnectionTearDownFromRx(request.Address, request.SerialNumber));

        /// <summary>
        /// What the transmitter answered to each receiver's connection begin (PUT), and the decode budget the receiver
        /// sent, by receiver serial number: the transmitter publishes neither the port it gave nor the budget, which the
        /// complete (GET) and the EDID update read back.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (ConnectionFromRxResponse Response, int DecodeBudget)> ConnectionsBySerialNumber =
            new ConcurrentDictionary<string, (ConnectionFromRxResponse Response, int DecodeBudget)>();

        /// <summary>
        /// Only this request shape carries an operational mode; the ConnectionFromRxRequest variant
        /// below always passes OperationalMode.Unknown.
        /// </summary>
        public ConnectionFromRxResponse Put(ConnectionFromReceiverRequest request) => Connect(request, request.Address, request.SerialNumber, request.FriendlyName,
            request.BasePortLowerBound, request.EdidSettingsByOutputIndex, request.DecodeBudget, request.IsRs232Enabled, request.OperationalMode);

        public ConnectionFromRxResponse Get(ConnectionFromReceiverRequest request) => ReadBackConnection(request, request.SerialNumber);

        public ConnectionFromRxResponse Delete(ConnectionFromReceiverRequest request) => Disconnect(request, request.Address, request.SerialNumber);

        public ConnectionFromRxResponse Put(ConnectionFromRxRequest request) => Connect(request, request.Address, request.SerialNumber, request.FriendlyName,
            request.BasePortLowerBound, request.EdidSettingsByOutputIndex, request.DecodeBudget, request.IsRs232Enabled, OperationalMode.Unknown);

        public ConnectionFromRxResponse Get(ConnectionFromRxRequest request) => ReadBackConnection(request, request.SerialNumber);

        public ConnectionFromRxResponse Delete(ConnectionFromRxRequest request) => Disconnect(request, request.Address, request.SerialNumber);

        /// <summary>
        /// The address is the caller's remote IP, not a request field. The decode budget is the one
        /// stored by the last connection PUT for this serial number, or 0 when none is stored. A
        /// null serial number is looked up as the empty string, which matches how Connect stores
        /// it.
        /// </summary>
        public AggregateResultResponse Put(UpdateEdidFromRx request) => Handle(request, DeviceType.Transmitter, () =>
            Transmitter.UpdateEdidOverrideFromRx(Request.RemoteIp, request.SerialNumber,
                request.EdidSettingsByOutputIndex?.ToDictionary(edid => edid.Key, edid => ToVideoOutputInformation(edid.Value)),
                ConnectionsBySerialNumber.TryGetValue(request.SerialNumber ?? string.Empty, out var begun) ? begun.DecodeBudget : 0));

        public ResultResponse Post(RS232SettingsUpdateFromRXRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
            Transmitter.UpdateRS232SettingsFromRx(request.Address, request.SerialNumber, request.IsRS232Enabled));

        public ResultResponse Post(UpdateTransmitterUSBDeviceInfoRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
            Transmitter.UpdateUsbDeviceListFromRx(request.Address, request.SerialNumber, request.AddedDevicesInfo, request.RemovedDevicesInfo));

        /// <summary>
        /// The back channel call returns nothing, so any outcome other than an exception is
        /// reported as Success.
        /// </summary>
        public AggregateResultResponse Post(RxAudioBackChannelRequest request) => Handle(request, DeviceType.Transmitter, () =>
        {
            Transmitter.ConnectToRxAudioBackChannel(request.Address, request.SerialNumber);
            return new AggregateResult(ResultValue.Success);
        });

        /// <summary>
        /// The request's address and serial number are not used; whichever back channel is open
        /// gets disconnected.
        /// </summary>
        public AggregateResultResponse Delete(RxAudioBackChannelRequest request) => Handle(request, DeviceType.Transmitter, () =>
        {
            Transmitter.DisconnectFromRxAudioBackChannel();
            return new AggregateResult(ResultValue.Success);
        });

        public ConnectionResponse Put(ConnectionRequest request) => Remote(request, () => Receiver.RemoteConnect(request.ConnectionId),
            (result, context) => new ConnectionResponse { Result = result, Context = context });

        public ConnectionResponse Delete(ConnectionRequest request) => Remote(request, () => Receiver.RemoteDisconnect(),
            (result, context) => new ConnectionResponse { Result = result, Context = context });

        public ConnectionResponse Put(ModifyConnectionRequest request) => Remote(request, () => Receiver.RemoteSwitch(request.ConnectionId),
            (result, context) => new ConnectionResponse { Result = result, Context = context });

        public CreateConnectionToTxResponse Put(CreateConnectionToTx request) => Remote(request, () => Receiver.RemoteConnectToTx(request.SerialNumber),
            (result, context) => new CreateConnectionToTxResponse { Result = result, Context = context });

        public CreateConnectionToTxResponse Put(CreateAdvancedConnectionToTxRequest request) => Remote(request, () => Receiver.RemoteConnect(request.ConnectionMapping),
            (result, context) => new CreateConnectionToTxResponse { Result = result, Context = context });

        public ModifyConnectionToTxResponse Put(ModifyConnectionToTx request) => Remote(request, () => Receiver.RemoteSwitchToTx(request.SerialNumber),
            (result, context) => new ModifyConnectionToTxResponse { Result = result, Context = context });

        public DeleteConnectionToTxResponse Delete(DeleteConnectionToTx request) => Remote(request, () => Receiver.RemoteDisconnect(),
            (result, context) => new DeleteConnectionToTxResponse { Result = result, Context = context });

        [RequiredRole("Admin")]
        public AggregateResultResponse Put(PointToPointModeRequest request) => Handle(request, DeviceType.Transmitter, () => Transmitter.ActivatePointToPoint());

        [RequiredRole("Admin")]
        public AggregateResultResponse Put(SwitchToPointToPointRequest request) => Handle(request, DeviceType.Receiver, () => Receiver.SwitchToPointToPoint());

        [RequiredRole("Admin")]
        public ResultResponse Put(EnableBoardIdentificationModeRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
            Transmitter.UpdateBoardIdentificationMode(true));

        [RequiredRole("Admin")]
        public ResultResponse Delete(DisableBoardIdentificationModeRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
            Transmitter.UpdateBoardIdentificationMode(false));

        /// <summary>
        /// AcceptConnectionFromRx reports the guest flag, the USB permission and the net channel
        /// base port through out parameters, which are copied into the response inside the
        /// operation. The session user name is null when no session is found. A null EDID map is
        /// passed on as null. Only a null result, meaning an exception, skips storing. A failure or
        /// FunctionNotSupported answer is still stored.
        /// </summary>
        private ConnectionFromRxResponse Connect(object request, string address, string serialNumber, string friendlyName, int basePortLowerBound,
            Dictionary<int, EdidSettings> edidSettingsByOutputIndex, int decodeBudget, bool isRs232Enabled, OperationalMode operationalMode)
        {
            var response = new ConnectionFromRxResponse();
            response.Result = Handle(request, DeviceType.Transmitter, () =>
            {
                AggregateResult result = Transmitter.AcceptConnectionFromRx(address, serialNumber, SessionAs<AuthUserSession>()?.UserName, friendlyName, basePortLowerBound,
                    edidSettingsByOutputIndex?.ToDictionary(edid => edid.Key, edid => ToVideoOutputInformation(edid.Value)), decodeBudget, null, isRs232Enabled, operationalMode,
                    out bool isConnectedAsGuest, out bool canConnectUsbDevices, out int netChannelBasePort);
                response.IsConnectedAsGuest = isConnectedAsGuest;
                response.CanConnectUsbDevices = canConnectUsbDevices;
                response.NetChannelBasePort = netChannelBasePort;
                return result;
            })?.AggregateResult;
            if (response.Result == null)
            {
                return null;
            }
            // A null serial number is stored under the empty string. A later PUT for the same
            // serial number replaces the entry.
            ConnectionsBySerialNumber[serialNumber ?? string.Empty] = (response, decodeBudget);
            return response;
        }

        /// <summary>
        /// The receiver stands connected while the transmitter names it its connected receiver or one of its guests.
        /// </summary>
        private ConnectionFromRxResponse ReadBackConnection(object request, string serialNumber)
        {
            var response = new ConnectionFromRxResponse();
            response.Result = Handle(request, DeviceType.Transmitter, () =>
            {
                TxInformation information = Transmitter.GetTxInformationClone();
                response.IsConnectedAsGuest = information.ConnectedGuestReceiverUuids?.Contains(serialNumber) == true;
                if (!response.IsConnectedAsGuest && (string.IsNullOrEmpty(serialNumber) || information.ConnectedReceiverUuid != serialNumber))
                {
                    return new AggregateResult(ResultValue.NotRunning, request.GetType().Name, serialNumber + " is not connected");
                }
                // Entries live only in this process's memory. With no stored PUT, the defaults are
                // returned: no USB permission, port 0, and Success.
                ConnectionsBySerialNumber.TryGetValue(serialNumber, out var begun);
                response.CanConnectUsbDevices = begun.Response?.CanConnectUsbDevices ?? false;
                response.NetChannelBasePort = begun.Response?.NetChannelBasePort ?? 0;
                return begun.Response?.Result ?? new AggregateResult(ResultValue.Success);
            })?.AggregateResult;
            return response.Result == null ? null : response;
        }

        /// <summary>
        /// The stored entry is removed before the transmitter is asked, so it is gone even when the
        /// disconnection fails or throws.
        /// </summary>
        private ConnectionFromRxResponse Disconnect(object request, string address, string serialNumber)
        {
            ConnectionsBySerialNumber.TryRemove(serialNumber ?? string.Empty, out _);
            AggregateResult result = Handle(request, DeviceType.Transmitter, () => Transmitter.AcceptDisconnectionFromRx(address, serialNumber, false))?.AggregateResult;
            return result == null ? null : new ConnectionFromRxResponse { Result = result };
        }

        /// <summary>
        /// The receiver sends each output's monitor as the EdidSettings its EdidMapping makes of the output information
        /// (the empty EDID for an output with no monitor); the transmitter takes it back as that output information.
        /// </summary>
        private static VideoOutputInformation ToVideoOutputInformation(EdidSettings settings)
        {
            byte[] edid = settings?.Information?.Edid ?? EdidInformation.EmptyEDID;
            return new VideoOutputInformation
            {
                Edid = edid,
                IsConnected = !edid.SequenceEqual(EdidInformation.EmptyEDID),
                MonitorManufacturer = settings?.Information?.Manufacturer,
                MonitorModel = settings?.Information?.Model,
                MonitorSerialNumber = settings?.Information?.SerialNumber,
                MonitorRecommendedMode = settings?.Information?.RecommendedMode
            };
        }

        /// <summary>
        /// A remote control request to the receiver: its answer carries the receiver's context once the operation is done.
        /// </summary>
        private T Remote<T>(object request, Func<AggregateResult> operation, Func<AggregateResult, Context, T> response) where T : class
        {
            // The response is built only after the operation has returned, so the context reflects
            // the receiver's state after it.
            AggregateResult result = Handle(request, DeviceType.Receiver, operation)?.AggregateResult;
            return result == null ? null : response(result, ServicesHelper.Instance.GenerateContext(0, 0, 0, 0, 0, 0, 0));
        }

        /// <summary>
        /// A device that is not the one the request is meant for answers FunctionNotSupported.
        /// </summary>
        private AggregateResultResponse Handle(object request, DeviceType deviceType, Func<AggregateResult> operation)
        {
            Result result = HandleResult(request, deviceType, operation)?.Result;
            return result == null ? null : new AggregateResultResponse { AggregateResult = result as AggregateResult ?? new AggregateResult(result) };
        }

        private ResultResponse HandleResult(object request, DeviceType deviceType, Func<Result> operation)
        {
            // The device type is checked before the operation runs, so on the wrong device the
            // operation is never called.
            if (ServicesHelper.Instance.DeviceType != deviceType)
            {
                return new ResultResponse { Result = new AggregateResult(ResultValue.FunctionNotSupported, request.GetType().Name, "Not supported by this device.") };
            }
            try
            {
                return new ResultResponse { Result = operation() };
            }
            catch (Exception ex)
            {
                // The exception is only logged. The caller gets a null response instead of an
                // error result.
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);
                return null;
            }
        }
    }
}
