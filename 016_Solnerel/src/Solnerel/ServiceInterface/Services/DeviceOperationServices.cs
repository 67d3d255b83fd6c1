using System;

using AppAndDevice;
using NLog;
using ServiceStack;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Solnerel.WebServiceModel;

namespace Solnerel.ServiceInterface.Services
{
	/// <summary>
	/// The operations a receiver asks of a transmitter (and of itself) whose work the device already
	/// does behind IWebControllerTransmitter / IWebControllerReceiver: each method hands the request
	/// on to it.
	/// </summary>
	[Authenticate]
	public class DeviceOperationServices : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		private static IWebControllerTransmitter Transmitter => ServicesHelper.Instance.Transmitter;

		private static IWebControllerReceiver Receiver => ServicesHelper.Instance.Receiver;

		public AggregateResultResponse Put(PreConnectionFromRxRequest request) => Handle(request, DeviceType.Transmitter, () =>
			Transmitter.AcceptPreConnectionFromRx(request.Address, request.SerialNumber, request.USBDevices, request.CurrentReceiverBootMark));

		public AggregateResultResponse Delete(PreConnectionFromRxRequest request) => Handle(request, DeviceType.Transmitter, () =>
			Transmitter.AcceptPreConnectionTearDownFromRx(request.Address, request.SerialNumber));

		public AggregateResultResponse Delete(ConnectionFromReceiverRequest request) => Handle(request, DeviceType.Transmitter, () =>
			Transmitter.AcceptDisconnectionFromRx(request.Address, request.SerialNumber, false));

		public ResultResponse Post(RS232SettingsUpdateFromRXRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
			Transmitter.UpdateRS232SettingsFromRx(request.Address, request.SerialNumber, request.IsRS232Enabled));

		public ResultResponse Post(UpdateTransmitterUSBDeviceInfoRequest request) => HandleResult(request, DeviceType.Transmitter, () =>
			Transmitter.UpdateUsbDeviceListFromRx(request.Address, request.SerialNumber, request.AddedDevicesInfo, request.RemovedDevicesInfo));

		public AggregateResultResponse Post(RxAudioBackChannelRequest request) => Handle(request, DeviceType.Transmitter, () =>
		{
			Transmitter.ConnectToRxAudioBackChannel(request.Address, request.SerialNumber);
			return new AggregateResult(ResultValue.Success);
		});

		public AggregateResultResponse Delete(RxAudioBackChannelRequest request) => Handle(request, DeviceType.Transmitter, () =>
		{
			Transmitter.DisconnectFromRxAudioBackChannel();
			return new AggregateResult(ResultValue.Success);
		});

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
		/// A device that is not the one the request is meant for answers FunctionNotSupported.
		/// </summary>
		private AggregateResultResponse Handle(object request, DeviceType deviceType, Func<AggregateResult> operation)
		{
			Result result = HandleResult(request, deviceType, operation)?.Result;
			return result == null ? null : new AggregateResultResponse { AggregateResult = result as AggregateResult ?? new AggregateResult(result) };
		}

		private ResultResponse HandleResult(object request, DeviceType deviceType, Func<Result> operation)
		{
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
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);
				return null;
			}
		}
	}
}
