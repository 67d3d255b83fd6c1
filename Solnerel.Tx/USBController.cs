using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using Utilities.Device;
using EventArgs = System.EventArgs;
using NativeMethods = Solnerel.Tx.UsbIp.NativeMethods;

namespace Solnerel.Tx
{
	/// <summary>
	/// USB controller to access Device's USB driver functionality.
	/// </summary>
	public class USBController : IDisposable
	{
		/// <summary>
		/// Windows event message prefix used in log4net outputs.
		/// </summary>
		public const string USBPrefix = "[USB]";

		/// <summary>
		/// The maximum number of times the device driver is contacted to create a virtual
		/// mouse or keyboard for an Rx.
		/// </summary>
		private const int VirtualDeviceCreationMaxRetry = 3;

		/// <summary>
		/// The delay (in [ms]) introduced between each retry while contacting the device
		/// driver to create a virtual mouse or keyboard for an Rx.
		/// </summary>
		private const int DelayBetweenRetry = 250;

		/// <summary>Helper for tracing.</summary>
		private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(typeof(USBController)));

		/// <summary>Lock object used to access <see cref="connectionStatusByIP"/>.</summary>
		private readonly object connectionStatusByIPLock = new object();

		/// <summary>
		/// Stores the different Rx USB connectivity status, indexed by Rx IP
		/// address.
		/// </summary>
		private readonly Dictionary<string, RxConnectionStatus> connectionStatusByIP =
			new Dictionary<string, RxConnectionStatus>(23);

		/// <summary>Lock object used to access <see cref="operationCancellationTokenSource"/>.</summary>
		private readonly object operationCancellationTokenSourceLock = new object();

		/// <summary>Cancellation token used to cancel Rx USB operations.</summary>
		private CancellationTokenSource operationCancellationTokenSource;

		/// <summary>IP address corresponding to <see cref="operationCancellationTokenSource"/>.</summary>
		private string operationCancellationCurrentReceiverIPAddress;

		/// <summary>
		/// Pointer to the USB driver.
		/// </summary>
		private IntPtr handle = IntPtr.Zero;

		/// <summary>
		/// Delegate to the driver callback.
		/// </summary>
		private NativeMethods.tx_EventCallback transmitterEventCallbackDelegate;

		/// <summary>
		/// Transmitter's USB event queue reference.
		/// </summary>
		private BlockingCollection<object> transmitterEventQueue;

		#region USB operation processing

		/// <summary>
		/// Queue used to synchronize USB operations, such as connect,
		/// disconnect, etc... operations.
		/// </summary>
		private USBOperationQueue<BaseAction<ActionCode, USBOperationPriority>> usbOperationQueue;

		/// <summary>Flag indicating if instance has been disposed.</summary>
		private bool disposed;

		/// <summary>
		/// Enumeration describing the USB operation.
		/// </summary>
		private enum ActionCode
		{
			Unknown,
			ConnectToRx,
			TearDownConnectionToRx,
			PreconnectToRx,
			TearDownPreconnectionToRx,
			UpdateConnectivityToRx,
			RemoveDevice
		};

		/// <summary>
		/// Generic structure to represent a USB action to perform, in
		/// order to have a synchronized access to the USB driver.
		/// </summary>
		private class BaseUSBOperationAction : BaseAction<ActionCode, USBOperationPriority>, IMatchProperty
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="BaseUSBOperationAction" /> class.
			/// </summary>
			/// <param name="code">The code describing the action.</param>
			/// <param name="priorityInQueue">
			/// Priority of this object when inserted into the queue.
			/// </param>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			protected BaseUSBOperationAction(ActionCode code, USBOperationPriority priorityInQueue, string receiverIPAddress)
				: base(code, priorityInQueue)
			{
				ReceiverIPAddress = receiverIPAddress;
			}

			/// <summary>
			/// The IP address of the Rx concerned by this operation.
			/// </summary>
			public string ReceiverIPAddress { get; private set; }

			/// <summary>
			/// Returns the IP address used when executing operation over a USB device shared on this Tx's
			/// LAN. Required by <see cref="IMatchProperty" />.
			/// </summary>
			public string StringValue => ReceiverIPAddress;

			/// <summary>
			/// No associated integer value.
			/// </summary>
			public int IntValue => throw new NotSupportedException();

			/// <summary>
			/// No the value not kept - required by <see cref="IMatchProperty" />.
			/// </summary>
			public bool KeepSpecificReferenceAfterMatch
			{
				get { return false; }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// Not supported - required by <see cref="IMatchProperty" />.
			/// </summary>
			public object SpecificReference
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				return string.Format(string.Format("{0} #{1} ReceiverIPAddress={2}", Code, ID, ReceiverIPAddress));
			}
		}

		/// <summary>
		/// Structure used to specify a USB connection action.
		/// </summary>
		private class ConnectToRxAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="ConnectToRxAction" /> class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			/// <param name="usbDevices">
			/// USB devices collection.
			/// </param>
			public ConnectToRxAction(string receiverIPAddress, IEnumerable<USBDeviceInfo> usbDevices)
				: base(ActionCode.ConnectToRx, USBOperationPriority.Connection, receiverIPAddress)
			{
				UsbDevices = usbDevices;
			}

			/// <summary>
			/// USB device collection, whom shall be connected over the USB for the remote Rx.
			/// </summary>
			public IEnumerable<USBDeviceInfo> UsbDevices { get; private set; }

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(base.ToString());

				if (UsbDevices != null)
				{
					sb.AppendLine("USB devices :");
					foreach (USBDeviceInfo usbDevice in UsbDevices)
					{
						sb.AppendLine(usbDevice.ToString());
					}
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Structure used to specify a USB tear down connection action.
		/// </summary>
		private class TearDownConnectionToRxAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="TearDownConnectionToRxAction" /> class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			/// <param name="onlyMarkAsDisconnected">
			/// See parameter of same name in <see cref="USBController.TearDownConnectionToRx"/>.
			/// </param>
			public TearDownConnectionToRxAction(string receiverIPAddress, bool onlyMarkAsDisconnected)
				: base(ActionCode.TearDownConnectionToRx, USBOperationPriority.Connection, receiverIPAddress)
			{
				OnlyMarkAsDisconnected = onlyMarkAsDisconnected;
			}

			/// <summary>
			/// If this flag is true, then instead of detaching USB devices, the operation
			/// will mark them as disconnected in the driver's own book-keeping records only.
			/// </summary>
			public bool OnlyMarkAsDisconnected { get; private set; }

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(base.ToString());
				sb.AppendLine(string.Format("{0}={1}", nameof(OnlyMarkAsDisconnected), OnlyMarkAsDisconnected));
				return sb.ToString();
			}
		}

		/// <summary>
		/// Structure used to specify a USB preconnection action.
		/// </summary>
		private class PreconnectToRxAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="PreconnectToRxAction" /> class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			/// <param name="usbDevices">
			/// USB devices collection.
			/// </param>
			public PreconnectToRxAction(string receiverIPAddress, IEnumerable<USBDeviceInfo> usbDevices)
				: base(ActionCode.PreconnectToRx, USBOperationPriority.Preconnection, receiverIPAddress)
			{
				UsbDevices = usbDevices;
			}

			/// <summary>
			/// USB device collection, whom shall be preconnected (made available
			/// to the protocol) over the USB for the remote Rx. No required parameter.
			/// </summary>
			public IEnumerable<USBDeviceInfo> UsbDevices { get; private set; }

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(base.ToString());
				if (UsbDevices != null)
				{
					sb.AppendLine("USB devices :");
					foreach (USBDeviceInfo usbDevice in UsbDevices)
					{
						sb.AppendLine(usbDevice.ToString());
					}
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Structure used to specify a USB tear down preconnection action.
		/// </summary>
		private class TearDownPreconnectionToRxAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="TearDownPreconnectionToRxAction" />
			/// class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			public TearDownPreconnectionToRxAction(string receiverIPAddress)
				: base(ActionCode.TearDownPreconnectionToRx, USBOperationPriority.Preconnection, receiverIPAddress)
			{
			}
		}

		/// <summary>
		/// Structure used to specify a USB update connection action.
		/// </summary>
		private class UpdateConnectivityToRxAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="UpdateConnectivityToRxAction" /> class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			/// <param name="addedDevices">
			/// USB devices collection to connect to the receiver IP.
			/// </param>
			/// <param name="removedDevices">
			/// USB device collection to disconnect from the receiver IP.
			/// </param>
			public UpdateConnectivityToRxAction(string receiverIPAddress,
				IEnumerable<USBDeviceInfo> addedDevices,
				IEnumerable<USBDeviceInfo> removedDevices)
				: base(ActionCode.UpdateConnectivityToRx, USBOperationPriority.UpdateConnectivity, receiverIPAddress)
			{
				AddedDevices = addedDevices;
				RemovedDevices = removedDevices;
			}

			/// <summary>
			/// USB device collection, whom shall be added to the USB dance for the remote Rx. No required.
			/// </summary>
			public IEnumerable<USBDeviceInfo> AddedDevices { get; private set; }

			/// <summary>
			/// USB device collection, whom shall be removed from the USB dance for the remote Rx. No required.
			/// </summary>
			public IEnumerable<USBDeviceInfo> RemovedDevices { get; private set; }

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine(base.ToString());

				if (AddedDevices != null)
				{
					sb.AppendLine("Added USB devices :");
					foreach (USBDeviceInfo addedDevice in AddedDevices)
					{
						sb.AppendLine(addedDevice.ToString());
					}
				}

				if (RemovedDevices != null)
				{
					sb.AppendLine("Removed USB devices :");
					foreach (USBDeviceInfo removedDevice in RemovedDevices)
					{
						sb.AppendLine(removedDevice.ToString());
					}
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Structure used to specify a remove device action.
		/// </summary>
		private class RemoveDeviceAction : BaseUSBOperationAction
		{
			/// <summary>
			/// Instantiates a new instance of the <see cref="RemoveDeviceAction" /> class.
			/// </summary>
			/// <param name="receiverIPAddress">
			/// The Rx IP address concerned by this operation.
			/// </param>
			/// <param name="busID">
			/// The bus id of the device to remove from the Virtual Hub.
			/// </param>
			public RemoveDeviceAction(string receiverIPAddress, string busID)
				: base(ActionCode.RemoveDevice, USBOperationPriority.RemoveDevice, receiverIPAddress)
			{
				BusID = busID;
			}

			/// <summary>
			/// Bus id of the device concerned by this operation.
			/// </summary>
			public string BusID { get; private set; }
		}
		#endregion

		/// <summary>
		/// Defines the USB driver configuration to use for this Tx.
		/// </summary>
		/// <param name="contentKeysByAddress">
		/// Optional dictionary of content key to provide for updates,
		/// indexed by Rx IP address.
		/// </param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if initialization was successful, otherwise a Result with
		/// <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		public Result Start(IEnumerable<KeyValuePair<IPAddress, byte[]>> contentKeysByAddress = null)
		{
			const string methodName = nameof(USBController) + "." + nameof(Start);

			using (var watch = new IntervalWatch())
			{
				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_Create)));
				// The second argument indicates whether the driver manages device enumeration (1) or not (0).
				NativeMethods.ErrCode result = NativeMethods.tx_Create(out this.handle, 1);
				if (result != NativeMethods.ErrCode.ErrCode_Success)
				{
					string message = string.Format("{0} failed with error code {1}", nameof(NativeMethods.tx_Create), result);
					Log.Error(string.Format("{0} {1}", USBPrefix, message));
					// On failure the handle stays zero, so Stop will later throw
					// InvalidOperationException instead of destroying anything.
					return new Result(ResultValue.Failed_InternalError, methodName, message);
				}

				Log.Info(string.Format("{0} {1} completed successfully", USBPrefix, nameof(NativeMethods.tx_Create)));

				// Both worker threads are started before tx_Init because the callback registered
				// there posts into transmitterEventQueue, and it must exist before the driver can
				// raise its first event.
				this.StartTransmitterUsbEventProcessingThread();
				// The operation queue is created here, before any public request method can
				// enqueue; AddAction silently drops actions while usbOperationQueue is null.
				this.StartUSBOperationProcessingThread();

				// The delegate is kept in a field so the garbage collector cannot reclaim it while
				// the native driver still holds the callback pointer; a local would be collected
				// and the driver would call into freed memory.
				this.transmitterEventCallbackDelegate = new NativeMethods.tx_EventCallback(this.TxEventCallback);

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_Init)));
				result = NativeMethods.tx_Init(this.handle, this.transmitterEventCallbackDelegate, IntPtr.Zero);
				if (result != NativeMethods.ErrCode.ErrCode_Success)
				{
					string message = string.Format("{0} failed with error code {1}", nameof(NativeMethods.tx_Init), result);
					Log.Error(string.Format("{0} {1}", USBPrefix, message));
					// At this point the handle is non-zero and both threads are running; the
					// caller must still call Stop or Dispose to release the driver.
					return new Result(ResultValue.Failed_InternalError, methodName, message);
				}

				Log.Info(string.Format("{0} {1} completed successfully", USBPrefix, nameof(NativeMethods.tx_Init)));

				// If there are content keys to provide to USB, provide them.
				if (contentKeysByAddress != null)
				{
					foreach (KeyValuePair<IPAddress, byte[]> contentKeyForAddress in contentKeysByAddress)
					{
						// Each key is pushed independently; a failing address is logged by
						// UpdateContentKey and does not stop the remaining ones or change the
						// Start result.
						this.UpdateContentKey(contentKeyForAddress.Value, contentKeyForAddress.Key.ToString());
					}
				}

				return new Result(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Stops the USB driver, which stops operation as a USB dongle.
		/// </summary>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if destroy was successful, otherwise a Result with
		/// <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// Thrown when driver is not initialized.
		/// </exception>
		public Result Stop()
		{
			const string methodName = nameof(USBController) + "." + nameof(Stop);

			using (var watch = new IntervalWatch())
			{
				// A second call reaches the else branch and throws.
				if (this.handle != IntPtr.Zero)
				{
					lock (this.connectionStatusByIPLock)
					{
						Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_Destroy)));

						NativeMethods.tx_Destroy(this.handle);
						Log.Info(string.Format("{0} {1} completed", USBPrefix, nameof(NativeMethods.tx_Destroy)));
						// The handle is cleared before the queue is closed, so any action still
						// running sees a zero handle and returns Failed_InvalidArgument from its
						// prechecks.
						this.handle = IntPtr.Zero;
						this.connectionStatusByIP.Clear();
					}

					if (this.usbOperationQueue != null)
					{
						// Closing the queue ends the Consume loop of the operation thread; nulling
						// the field afterwards makes later AddAction calls no-ops.
						this.usbOperationQueue.CompleteAdding = true;
						this.usbOperationQueue = null;
					}

					return new Result(ResultValue.Successful, methodName);
				}
				else
				{
					// Driver is not initialized.
					throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Requests preconnection of the provided USB devices to the receiver specified by
		/// its IP address.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver concerned by connection.
		/// </param>
		/// <param name="usbDevices">
		/// USB device collection, whom shall be preconnected (made available
		/// to the protocol) over the USB for the remote Rx. No required parameter.
		/// </param>
		public void PreConnectToRx(string receiverIPAddress, IEnumerable<USBDeviceInfo> usbDevices)
		{
			this.AddAction(new PreconnectToRxAction(receiverIPAddress, usbDevices));
		}

		/// <summary>
		/// Requests teardown of a previously made preconnection for the receiver
		/// specified by its IP address.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver concerned by connection.
		/// </param>
		public void TearDownPreConnectionToRx(string receiverIPAddress)
		{
			this.AddAction(new TearDownPreconnectionToRxAction(receiverIPAddress));
		}

		/// <summary>
		/// Requests connection of the provided USB devices to the receiver specified by
		/// its IP address.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver concerned by connection.
		/// </param>
		/// <param name="usbDevices">
		/// USB device collection, whom shall connect over the USB for the remote Rx.
		/// </param>
		public void ConnectToRx(string receiverIPAddress, IEnumerable<USBDeviceInfo> usbDevices)
		{
			this.AddAction(new ConnectToRxAction(receiverIPAddress, usbDevices));
		}

		/// <summary>
		/// Requests teardown of connection for the receiver specified by
		/// its IP address.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver concerned by connection.
		/// </param>
		/// <param name="onlyMarkAsDisconnected">
		/// If this flag is true, then instead of sending detach packets,
		/// it will act as if detach was sent but did not reach destination (used by
		/// Device for asynchronous error management)
		/// - it will mark the device as detached in
		/// the driver's own book-keeping records only, which helps speed-up operations on the
		/// USB bus pair connection a lot: this is important due to performance considerations in
		/// the protocol Paquet layer.
		/// </param>
		public void TearDownConnectionToRx(string receiverIPAddress, bool onlyMarkAsDisconnected)
		{
			this.AddAction(new TearDownConnectionToRxAction(receiverIPAddress, onlyMarkAsDisconnected));
		}

		/// <summary>
		/// Requests update of the USB bus dance for the receiver specified by
		/// its IP address.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver concerned by update.
		/// </param>
		/// <param name="addedDevices">
		/// USB device collection, whom shall be added to the USB dance for the remote
		/// Rx.
		/// </param>
		/// <param name="removedDevices">
		/// USB device collection, whom shall be removed from the USB dance for the remote
		/// Rx.
		/// </param>
		public void UpdateConnectivityToRx(string receiverIPAddress,
			IEnumerable<USBDeviceInfo> addedDevices,
			IEnumerable<USBDeviceInfo> removedDevices)
		{
			// Updates are queued without cancelling the running operation for the same receiver,
			// so they wait their turn instead of interrupting a connect or teardown.
			this.AddAction(new UpdateConnectivityToRxAction(receiverIPAddress, addedDevices, removedDevices), false);
		}

		/// <summary>
		/// Event raised when host connection changes state.
		/// </summary>
		public event UsbHostConnectivityDelegate UsbHostConnectionChanged;

		/// <summary>
		/// Provides the content key to the Tx USB driver for updates, for a certain receiver Rx (shared USB devices only).
		/// </summary>
		/// <param name="contentKey">Content key to provide to update shared USB devices.</param>
		/// <param name="ipAddress">Rx IP address.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if content key was updated successful,
		/// otherwise a Result with <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		public Result UpdateContentKey(byte[] contentKey, string ipAddress)
		{
			const string methodName = nameof(USBController) + "." + nameof(UpdateContentKey);
			// contentKey must not be null, since its Length is read here; the handle is passed as
			// is, so calling this before Start sends a zero handle to the driver.
			NativeMethods.ErrCode result = NativeMethods.tx_SetContentKey(this.handle,
				contentKey,
				contentKey.Length,
				ipAddress);

			if (result == NativeMethods.ErrCode.ErrCode_Success)
			{
				return new Result(ResultValue.Successful, methodName, result.ToString());
			}
			else
			{
				Log.Error(string.Format("{0} {1} failed with return code {2}.",
					USBPrefix,
					nameof(NativeMethods.tx_SetContentKey),
					result.ToString()));
				return new Result(ResultValue.Failed_InternalError, methodName, result.ToString());
			}
		}

		/// <summary>
		/// Disposes an instance of the <see cref="USBController" /> class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Disposes an instance of the <see cref="USBController" /> class.
		/// </summary>
		/// <param name="disposing">
		/// Must pass true.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Stop throws when the driver is not running, so it is only called while a
					// handle exists.
					if (this.handle != IntPtr.Zero)
					{
						this.Stop();
					}
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Safely adds the specifed action to the queue.
		/// </summary>
		/// <param name="action">Action to add.</param>
		/// <param name="cancelCurrentOperation">
		/// If true, then cancel currently running operation
		/// of same IP address (use true for operation that are expected to be performed
		/// ASAP, false for operations that will just wait their turn).
		/// </param>
		private void AddAction(BaseUSBOperationAction action, bool cancelCurrentOperation = true)
		{
			// Before adding new action, signal any conflicting (same IP) action to cancel
			// itself, as we'd like the new action to start asap.
			if (cancelCurrentOperation)
			{
				// Cancellation only reaches the action currently executing; actions already
				// waiting in the queue for the same address are not removed and still run.
				this.CancelCurrentAction(action.ReceiverIPAddress);
			}

			Log.Debug(string.Format("{0} Adding action to the queue : {1}.", USBPrefix, action));
			// When the queue is null (before Start or after Stop) the action is dropped without
			// any error or log beyond the debug line above.
			this.usbOperationQueue?.EnqueueItem(action, action.PriorityInQueue);
		}

		/// <summary>
		/// Cancels the current USB operation if IP address specified matches the one currently
		/// being processed.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of receiver considered - if matches, then USB operation will
		/// get cancelled.
		/// </param>
		private void CancelCurrentAction(string receiverIPAddress)
		{
			lock (this.operationCancellationTokenSourceLock)
			{
				// An empty or null address never cancels anything, so requests without an address
				// cannot interrupt the running operation.
				if (!string.IsNullOrEmpty(receiverIPAddress) &&
					(receiverIPAddress == this.operationCancellationCurrentReceiverIPAddress))
				{
					this.operationCancellationTokenSource?.Cancel();
				}
			}
		}

		/// <summary>
		/// Processes an USB preconnect action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessPreconnectToRxAction(PreconnectToRxAction action, CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessPreconnectToRxAction);

			using (var watch = new IntervalWatch())
			{
				// NOTE: we do not check cancelToken.IsCancellationRequested because we at least
				// want to do the precheck phase once, because we cannot guarantee that the caller does
				// not want to pass "false" to "cancelCurrentOperation"
				// => this CAN lead to programming errors at somepoint in time
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;
				IEnumerable<USBDeviceInfo> usbDevices = action.UsbDevices;

				if (this.handle == IntPtr.Zero)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				// All state changes for a receiver happen under connectionStatusByIPLock, shared
				// with the event thread that clears virtual device references.
				lock (this.connectionStatusByIPLock)
				{
					return this.PreConnectToRxInternal(receiverIPAddress, usbDevices, true, cancelToken);
				}
			}
		}

		/// <summary>
		/// Processes an USB preconnect teardown action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessTearDownPreconnectToRxAction(TearDownPreconnectionToRxAction action,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessTearDownPreconnectToRxAction);

			using (var watch = new IntervalWatch())
			{
				// NOTE: we do not check cancelToken.IsCancellationRequested because we at least
				// want to do the precheck phase once, because we cannot guarantee that the caller does
				// not want to pass "false" to "cancelCurrentOperation"
				// => this CAN lead to programming errors at somepoint in time
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;

				if (this.handle == IntPtr.Zero)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				lock (this.connectionStatusByIPLock)
				{
					return this.TearDownPreConnectToRxInternal(receiverIPAddress, true, cancelToken);
				}
			}
		}

		/// <summary>
		/// Processes an USB connect action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessConnectToRxAction(ConnectToRxAction action,CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessConnectToRxAction);

			using (var watch = new IntervalWatch())
			{
				// NOTE: we do not check cancelToken.IsCancellationRequested because we at least
				// want to do the precheck phase once, because we cannot guarantee that the caller does
				// not want to pass "false" to "cancelCurrentOperation"
				// => this CAN lead to programming errors at somepoint in time
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;
				IEnumerable<USBDeviceInfo> usbDevices = action.UsbDevices;

				if (this.handle == IntPtr.Zero)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				lock (this.connectionStatusByIPLock)
				{
					return this.ConnectToRxInternal(receiverIPAddress, usbDevices, cancelToken);
				}
			}
		}

		/// <summary>
		/// Processes an USB connect teardown action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessTearDownConnectToRxAction(TearDownConnectionToRxAction action,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessTearDownConnectToRxAction);

			using (var watch = new IntervalWatch())
			{
				// NOTE: we do not check cancelToken.IsCancellationRequested because we at least
				// want to do the precheck phase once, because we cannot guarantee that the caller does
				// not want to pass "false" to "cancelCurrentOperation"
				// => this CAN lead to programming errors at somepoint in time
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;
				bool onlyMarkAsDisconnected = action.OnlyMarkAsDisconnected;

				if (this.handle == IntPtr.Zero)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				lock (this.connectionStatusByIPLock)
				{
					return this.TearDownConnectToRxInternal(receiverIPAddress,
						onlyMarkAsDisconnected,
						cancelToken);
				}
			}
		}

		/// <summary>
		/// Processes an USB update action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessUpdateConnectivityToRxAction(UpdateConnectivityToRxAction action,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessUpdateConnectivityToRxAction);

			using (var watch = new IntervalWatch())
			{
				// NOTE: we do not check cancelToken.IsCancellationRequested because we at least
				// want to do the precheck phase once, because we cannot guarantee that the caller does
				// not want to pass "false" to "cancelCurrentOperation"
				// => this CAN lead to programming errors at somepoint in time
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;
				IEnumerable<USBDeviceInfo> addedDevices = action.AddedDevices;
				IEnumerable<USBDeviceInfo> removedDevices = action.RemovedDevices;

				if (this.handle == IntPtr.Zero)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				// We allow for empty content lists (e.g. for disabling all).
				if ((addedDevices == null) && (removedDevices == null))
				{
					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				lock (this.connectionStatusByIPLock)
				{
					return this.UpdateConnectivityToRxInternal(receiverIPAddress,
						addedDevices,
						removedDevices,
						cancelToken);
				}
			}
		}

		/// <summary>
		/// Processes an USB removedevice action.
		/// </summary>
		/// <param name="action">Action to process.</param>
		/// <param name="cancelToken">Cancellation token - still sent, but return immediately.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if all went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ProcessRemoveDeviceAction(RemoveDeviceAction action, CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(ProcessRemoveDeviceAction);

			using (var watch = new IntervalWatch())
			{
				if (action == null)
				{
					return new AggregateResult(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(action)));
				}

				string receiverIPAddress = action.ReceiverIPAddress;
				string busID = action.BusID;

				Log.Debug(string.Format("{0} IPAddress= {1}, BusID={2}",
					USBPrefix,
					receiverIPAddress ?? "null",
					busID ?? "null"));

				RxConnectionStatus currentConnectivity;
				// This lookup runs without connectionStatusByIPLock, unlike the other Process
				// methods; it also needs a non-null address, as Dictionary throws on a null key.
				if (this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity) &&
					currentConnectivity.AttachedUsbDevices.FirstOrDefault(u => u.BusID == busID) is { } usbDevice &&
					currentConnectivity.IsConnected)
				{
					// Up to VirtualDeviceCreationMaxRetry attempts with DelayBetweenRetry between
					// them: with 3 and 250 ms the worst case is about 500 ms of sleep plus three
					// driver calls.
					bool success = false;
					for (int currentTry = 0; !success && (currentTry < VirtualDeviceCreationMaxRetry); currentTry++)
					{
						Log.Debug(string.Format("{0} Attempting to attach device {1} (attempt #{2})...",
							USBPrefix,
							usbDevice,
							currentTry + 1));

						try
						{
							success = this.AttachDevice(receiverIPAddress, usbDevice.BusID).IsSuccess;
						}
						catch (Exception e)
						{
							Log.Error(
								string.Format("{0} {1} attempt of device {2} failed",
									USBPrefix,
									nameof(this.AttachDevice),
									usbDevice),
								e);
						}

						if (!success)
						{
							Log.Debug(
								string.Format("{0} Failed to to attach device {1} ", USBPrefix, usbDevice) +
								string.Format("on attempt #{0}/{1}",
									currentTry + 1,
									VirtualDeviceCreationMaxRetry));
							// No sleep after the last attempt; the action fails immediately
							// instead of waiting another 250 ms.
							if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
							{
								Thread.Sleep(DelayBetweenRetry);
							}
							else
							{
								return new AggregateResult(ResultValue.Failed_InternalError, methodName);
							}
						}
						else
						{
							Log.Debug(
								string.Format("{0} Device {1} attached!",
									USBPrefix,
									usbDevice));
						}
					}
				}

				// A receiver that is unknown, not connected, or lacks the bus id is reported as
				// success without any driver call.
				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Preconnects USB devices from Tx to Rx (i.e. makes them available to the protocol).
		/// </summary>
		/// <param name="receiverIPAddress">IP address of the Rx for which to do this operation.</param>
		/// <param name="usbDevices">
		/// The list of USB devices to available for connection.
		/// WARNING: they should have all the bus id setup).
		/// </param>
		/// <param name="explicitPreConnectionOperation">
		/// If true, then external call to this function has been made, hence will preconnect the
		/// devices, which is not done if mere attachement is required.
		/// </param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if the preconnection went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult PreConnectToRxInternal(string receiverIPAddress,
			IEnumerable<USBDeviceInfo> usbDevices,
			bool explicitPreConnectionOperation,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.PreConnectToRxInternal);

			using (var watch = new IntervalWatch())
			{
				// Pre checks.
				if (cancelToken.IsCancellationRequested)
				{
					return new AggregateResult(ResultValue.Failed_InternalError,
						nameof(this.PreConnectToRxInternal),
						"Operation was cancelled");
				}

				RxConnectionStatus currentConnectivity;
				if (!this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity))
				{
					currentConnectivity = new RxConnectionStatus();
				}

				// Already preconnected? We may simply need to update the connection action.
				if ((currentConnectivity.IsPreConnected || currentConnectivity.IsConnected) &&
					(currentConnectivity.VirtualMouseDevice != null) &&
					(currentConnectivity.VirtualKeyboardDevice != null))
				{
					// Update preconnected flag if that's what is required.
					if (explicitPreConnectionOperation)
					{
						// When called from ConnectToRxInternal the flag is left as is, so a
						// connect does not mark the receiver as explicitly preconnected.
						currentConnectivity.IsPreConnected = true;
					}

					this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;

					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				// Now bring sharable devices connection up.
				if (usbDevices != null)
				{
					foreach (USBDeviceInfo usbDevice in usbDevices)
					{
						if (cancelToken.IsCancellationRequested)
						{
							return new AggregateResult(ResultValue.Failed_InternalError,
								nameof(this.PreConnectToRxInternal),
								"Operation was cancelled");
						}

						if (usbDevice.IsShared)
						{
							// HID "compatible" devices are those matching one of the USB HID category, in which case we need
							// to follow the whole dance for it.
							bool isMouseCompatibleHIDDevice = (usbDevice.Type == USBDeviceType.Mouse) ||
								(usbDevice.Type == USBDeviceType.Touchscreen);
							// A Mouse device counts as both mouse- and keyboard-compatible, so one
							// shared mouse can back both virtual devices; a Touchscreen backs only
							// the mouse and a Keyboard only the keyboard.
							bool isKeyboardCompatibleHIDDevice = (usbDevice.Type == USBDeviceType.Mouse) ||
								(usbDevice.Type == USBDeviceType.Keyboard);

							// First, virtual mouse, if not already attached.
							if (isMouseCompatibleHIDDevice && (currentConnectivity.VirtualMouseDevice == null))
							{
								bool success = false;
								Log.Info(string.Format("{0} Attempting to create virtual mouse...", USBPrefix));
								for (int currentTry = 0;
									!success && (currentTry < VirtualDeviceCreationMaxRetry);
									currentTry++)
								{
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.PreConnectToRxInternal),
											"Operation was cancelled");
									}

									success = this.CreateVirtualMouse(receiverIPAddress).IsSuccess;

									if (!success)
									{
										Log.Info(
											string.Format("{0} Failed to create a virtual mouse ", USBPrefix) +
											string.Format("on attempt #{0}/{1}",
												currentTry + 1,
												VirtualDeviceCreationMaxRetry));
										if (cancelToken.IsCancellationRequested)
										{
											return new AggregateResult(ResultValue.Failed_InternalError,
												nameof(this.PreConnectToRxInternal),
												"Operation was cancelled");
										}

										if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
										{
											Thread.Sleep(DelayBetweenRetry);
										}
									}
									else
									{
										// No retry attempt required - creation went well.
										Log.Info(string.Format("{0} Create virtual mouse successful!", USBPrefix));
									}
								}

								// If every attempt fails, the mouse stays null and the method
								// still returns success; a later device in the list or a later
								// preconnect can retry.
								if (success)
								{
									Log.Info(string.Format("{0} Virtual mouse created!",
										USBPrefix));
									currentConnectivity.VirtualMouseDevice = usbDevice;
								}
							}

							// Then, virtual keyboard, if not already attached.
							if (isKeyboardCompatibleHIDDevice && (currentConnectivity.VirtualKeyboardDevice == null))
							{
								bool success = false;
								Log.Info(string.Format("{0} Attempting to create virtual keyboard...", USBPrefix));
								for (int currentTry = 0;
									!success && (currentTry < VirtualDeviceCreationMaxRetry);
									currentTry++)
								{
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.PreConnectToRxInternal),
											"Operation was cancelled");
									}

									success = this.CreateVirtualKeyboard(receiverIPAddress).IsSuccess;

									if (!success)
									{
										Log.Info(
											string.Format("{0} Failed to create a virtual keyboard ", USBPrefix) +
											string.Format("on attempt #{0}/{1}",
												currentTry + 1,
												VirtualDeviceCreationMaxRetry));
										if (cancelToken.IsCancellationRequested)
										{
											return new AggregateResult(ResultValue.Failed_InternalError,
												nameof(this.PreConnectToRxInternal),
												"Operation was cancelled");
										}

										if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
										{
											Thread.Sleep(DelayBetweenRetry);
										}
									}
									else
									{
										// No retry attempt required - creation went well.
										Log.Info(string.Format("{0} Create virtual keyboard successful!", USBPrefix));
									}
								}

								if (success)
								{
									Log.Info(string.Format("{0} Virtual keyboard created!",
										USBPrefix));
									currentConnectivity.VirtualKeyboardDevice = usbDevice;
								}
							}
						}
					}
				}

				// Update preconnected flag if that's what is required.
				if (explicitPreConnectionOperation)
				{
					currentConnectivity.IsPreConnected = true;
				}

				// The status is stored even if no virtual device could be created, so the receiver
				// entry exists from now on.
				this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;

				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Unpreconnects the USB connections between Tx and Rx.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of the Rx for which to do this operation.
		/// </param>
		/// <param name="explicitPreConnectionOperation">
		/// If true, then external call to this function has been made, hence will unpreconnect the
		/// devices, which is not done if mere detachement is required.
		/// </param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if the unpreconnection went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult TearDownPreConnectToRxInternal(string receiverIPAddress,
			bool explicitPreConnectionOperation,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.TearDownPreConnectToRxInternal);

			using (var watch = new IntervalWatch())
			{
				// Pre check.
				if (cancelToken.IsCancellationRequested)
				{
					return new AggregateResult(ResultValue.Failed_InternalError,
						nameof(this.TearDownPreConnectToRxInternal),
						"Operation was cancelled");
				}

				RxConnectionStatus currentConnectivity;
				// A missing entry yields a fresh status, so an unknown receiver goes through the
				// checks below with everything false.
				if (!this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity))
				{
					currentConnectivity = new RxConnectionStatus();
				}

				// An implicit call from a connection teardown skips this early exit, so the
				// virtual devices are still destroyed after the connection is dropped.
				if (!currentConnectivity.IsPreConnected &&
					!currentConnectivity.IsConnected &&
					explicitPreConnectionOperation)
				{
					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				// There are still connected devices => simply update current preconnected flag as required.
				if (currentConnectivity.IsConnected)
				{
					currentConnectivity.IsPreConnected = false;
					this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;
					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				if (currentConnectivity.VirtualMouseDevice != null)
				{
					string busID = currentConnectivity.VirtualMouseDevice.BusID;
					// The reference is cleared before the driver call, so a cancellation right
					// after still leaves bookkeeping saying the mouse is gone.
					currentConnectivity.VirtualMouseDevice = null;
					this.DestroyVirtualMouse(receiverIPAddress);
					if (cancelToken.IsCancellationRequested)
					{
						return new AggregateResult(ResultValue.Failed_InternalError,
							nameof(this.TearDownPreConnectToRxInternal),
							"Operation was cancelled");
					}

					this.DetachDevice(receiverIPAddress, busID);
					if (cancelToken.IsCancellationRequested)
					{
						return new AggregateResult(ResultValue.Failed_InternalError,
							nameof(this.TearDownPreConnectToRxInternal),
							"Operation was cancelled");
					}
				}

				if (currentConnectivity.VirtualKeyboardDevice != null)
				{
					string busID = currentConnectivity.VirtualKeyboardDevice.BusID;
					currentConnectivity.VirtualKeyboardDevice = null;
					this.DestroyVirtualKeyboard(receiverIPAddress);
					if (cancelToken.IsCancellationRequested)
					{
						return new AggregateResult(ResultValue.Failed_InternalError,
							nameof(this.TearDownPreConnectToRxInternal),
							"Operation was cancelled");
					}

					this.DetachDevice(receiverIPAddress, busID);
				}

				currentConnectivity.IsPreConnected = false;
				this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;
				// The entry is removed only when nothing remains, keeping connectionStatusByIP
				// from holding empty statuses for old receivers.
				if (currentConnectivity.IsEverythingDisconnected())
				{
					this.connectionStatusByIP.Remove(receiverIPAddress);
				}

				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Performs a USB connection between Tx and Rx over the USB.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of the Rx for which to do this operation.
		/// </param>
		/// <param name="usbDevices">
		/// The list of USB devices to connect.
		/// WARNING: they should have all the bus id setup).
		/// </param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if the connection went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult ConnectToRxInternal(string receiverIPAddress,
			IEnumerable<USBDeviceInfo> usbDevices,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.ConnectToRxInternal);

			using (var watch = new IntervalWatch())
			{
				// Pre checks.
				if (cancelToken.IsCancellationRequested)
				{
					return new AggregateResult(ResultValue.Failed_InternalError,
						nameof(this.ConnectToRxInternal),
						"Operation was cancelled");
				}

				// Make sure the shared devices are preconnected first.
				AggregateResult preConnectResult = null;
				// Passing false lets preconnection create the virtual mouse and keyboard without
				// marking the receiver as explicitly preconnected, so a later connection teardown
				// also tears them down.
				preConnectResult = this.PreConnectToRxInternal(receiverIPAddress, usbDevices, false, cancelToken);
				if (!preConnectResult.IsSuccess)
				{
					return preConnectResult;
				}

				RxConnectionStatus currentConnectivity;
				// Read after preconnection because PreConnectToRxInternal may have just stored a
				// new status object for this address.
				if (!this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity))
				{
					currentConnectivity = new RxConnectionStatus();
				}

				// Already connected? May be this is just an update.
				if (currentConnectivity.IsConnected)
				{
					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				// Now bring sharable devices connection up.
				if (usbDevices != null)
				{
					foreach (USBDeviceInfo usbDevice in usbDevices)
					{
						// Only non-shared devices are attached here; shared devices are
						// represented by the virtual mouse and keyboard created during
						// preconnection.
						if (!usbDevice.IsShared)
						{
							List<USBDeviceInfo> attachedUsbDevices = currentConnectivity.AttachedUsbDevices;
							bool success = false;
							Log.Info(string.Format("{0} Attempting to attach device {1}...", USBPrefix, usbDevice));
							for (int currentTry = 0; !success && (currentTry < VirtualDeviceCreationMaxRetry);
								currentTry++)
							{
								if (cancelToken.IsCancellationRequested)
								{
									return new AggregateResult(ResultValue.Failed_InternalError,
										nameof(this.ConnectToRxInternal),
										"Operation was cancelled");
								}

								success = this.AttachDevice(receiverIPAddress, usbDevice.BusID).IsSuccess;

								if (!success)
								{
									Log.Info(
										string.Format("{0} Failed to to attach device {1} ",
											USBPrefix,
											usbDevice) +
										string.Format("on attempt #{0}/{1}",
											currentTry + 1,
											VirtualDeviceCreationMaxRetry));
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.ConnectToRxInternal),
											"Operation was cancelled");
									}

									if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
									{
										Thread.Sleep(DelayBetweenRetry);
									}
								}
								else
								{
									Log.Info(string.Format("{0} Device {1} attached!",
										USBPrefix,
										usbDevice));
									// Only devices attached successfully are recorded, so the
									// teardown later detaches exactly these.
									attachedUsbDevices.Add(usbDevice);
								}
							}
						}
					}
				}

				// The requested list is stored even for devices that failed to attach, and the
				// receiver is marked connected regardless of attach failures.
				currentConnectivity.UsbDevices = usbDevices?.ToList() ?? new List<USBDeviceInfo>();
				currentConnectivity.IsConnected = true;
				this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;

				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Unconnect an USB connection between Tx and Rx over the USB (i.e. detach USB devices).
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of the Rx for which to do this operation.
		/// </param>
		/// <param name="onlyMarkAsDisconnected">
		/// If this flag is true, then instead of sending detach packets
		/// it will act as if detach was sent but did not reach destination (used by
		/// Device for asynchronous error management)
		/// - it will mark the device as detached in
		/// the driver's own book-keeping records only, which helps speed-up operations on the
		/// USB bus pair connection a lot: this is important due to performance considerations in
		/// the protocol Paquet layer.
		/// </param>
		/// <param name="cancelToken">Cancellation token.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if the unconnection went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult TearDownConnectToRxInternal(string receiverIPAddress,
			bool onlyMarkAsDisconnected,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.TearDownConnectToRxInternal);

			using (var watch = new IntervalWatch())
			{
				// Pre checks.
				if (cancelToken.IsCancellationRequested)
				{
					return new AggregateResult(ResultValue.Failed_InternalError,
						nameof(this.TearDownConnectToRxInternal),
						"Operation was cancelled");
				}

				RxConnectionStatus currentConnectivity;
				if (!this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity))
				{
					currentConnectivity = new RxConnectionStatus();
				}

				List<USBDeviceInfo> attachedUsbDevices = currentConnectivity.AttachedUsbDevices;

				// Really unconnect (i.e. detach) USB devices?
				if (!onlyMarkAsDisconnected)
				{
					foreach (USBDeviceInfo usbDevice in attachedUsbDevices)
					{
						if (cancelToken.IsCancellationRequested)
						{
							return new AggregateResult(ResultValue.Failed_InternalError,
								nameof(this.TearDownConnectToRxInternal),
								"Operation was cancelled");
						}

						this.DetachDevice(receiverIPAddress, usbDevice.BusID);
					}
				}

				// Update book-keeping records.
				currentConnectivity.AttachedUsbDevices.Clear();

				currentConnectivity.IsConnected = false;
				// Here the implicit teardown passes false so it proceeds past the "nothing
				// connected" exit and destroys the virtual devices.
				if (!currentConnectivity.IsPreConnected)
				{
					// Not preconnected either => full tear down.
					AggregateResult preConnectTearDown = this.TearDownPreConnectToRxInternal(receiverIPAddress,
						false,
						cancelToken);
					if (!preConnectTearDown.IsSuccess)
					{
						return preConnectTearDown;
					}
				}

				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Update the Rx/Tx connectivity status on the USB bus, preserving shared devices
		/// preconnect status.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP address of the Rx for which to do this operation.
		/// </param>
		/// <param name="addedDevices">
		/// USB device collection, whom shall be added to the USB dance for the remote Rx.
		/// </param>
		/// <param name="removedDevices">
		/// USB device collection, whom shall be removed from the USB dance for the remote Rx.
		/// </param>
		/// <param name="cancelToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if the update went well,
		/// otherwise a Result with a <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private AggregateResult UpdateConnectivityToRxInternal(string receiverIPAddress,
			IEnumerable<USBDeviceInfo> addedDevices,
			IEnumerable<USBDeviceInfo> removedDevices,
			CancellationToken cancelToken)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.UpdateConnectivityToRxInternal);

			using (var watch = new IntervalWatch())
			{
				// Pre checks.
				if (cancelToken.IsCancellationRequested)
				{
					return new AggregateResult(ResultValue.Failed_InternalError,
						nameof(this.UpdateConnectivityToRxInternal),
						"Operation was cancelled");
				}

				RxConnectionStatus currentConnectivity;
				if (!this.connectionStatusByIP.TryGetValue(receiverIPAddress, out currentConnectivity))
				{
					// Updates for a receiver with no recorded status do nothing; connect or
					// preconnect must come first.
					return new AggregateResult(ResultValue.Successful_NoOperationPerformed, methodName);
				}

				// Removals run before additions, so a shared HID replaced in one update frees its
				// virtual device slot for the added one.
				if (removedDevices != null)
				{
					foreach (USBDeviceInfo removedDevice in removedDevices)
					{
						if (cancelToken.IsCancellationRequested)
						{
							return new AggregateResult(ResultValue.Failed_InternalError,
								nameof(this.UpdateConnectivityToRxInternal),
								"Operation was cancelled");
						}

						if (removedDevice.IsShared)
						{
							if (currentConnectivity.IsPreConnected || currentConnectivity.IsConnected)
							{
								// HID "compatible" devices are those matching one of the USB HID category, in which case we need
								// to follow the whole dance for it.
								bool isMouseCompatibleHIDDevice = (removedDevice.Type == USBDeviceType.Mouse) ||
									(removedDevice.Type == USBDeviceType.Touchscreen);
								bool isKeyboardCompatibleHIDDevice = (removedDevice.Type == USBDeviceType.Mouse) ||
									(removedDevice.Type == USBDeviceType.Keyboard);
								// Matching is by reference to the device that created the virtual
								// mouse; removing another device of the same type leaves the
								// virtual mouse alive.
								if (isMouseCompatibleHIDDevice && (currentConnectivity.VirtualMouseDevice == removedDevice))
								{
									currentConnectivity.VirtualMouseDevice = null;
									this.DestroyVirtualMouse(receiverIPAddress);
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.UpdateConnectivityToRxInternal),
											"Operation was cancelled");
									}
									this.DetachDevice(receiverIPAddress, removedDevice.BusID);
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.UpdateConnectivityToRxInternal),
											"Operation was cancelled");
									}
								}

								if (isKeyboardCompatibleHIDDevice && (currentConnectivity.VirtualKeyboardDevice == removedDevice))
								{
									currentConnectivity.VirtualKeyboardDevice = null;
									this.DestroyVirtualKeyboard(receiverIPAddress);
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.UpdateConnectivityToRxInternal),
											"Operation was cancelled");
									}
									this.DetachDevice(receiverIPAddress, removedDevice.BusID);
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.UpdateConnectivityToRxInternal),
											"Operation was cancelled");
									}
								}

								// Shared devices never fall through to the attach list handling
								// below while the receiver is preconnected or connected.
								continue;
							}
						}

						if (currentConnectivity.IsConnected &&
							currentConnectivity.AttachedUsbDevices.Contains(removedDevice))
						{
							this.DetachDevice(receiverIPAddress, removedDevice.BusID);
							currentConnectivity.AttachedUsbDevices.Remove(removedDevice);
						}
					}
				}

				if (addedDevices != null)
				{
					foreach (USBDeviceInfo addedDevice in addedDevices)
					{
						if (cancelToken.IsCancellationRequested)
						{
							return new AggregateResult(ResultValue.Failed_InternalError,
								nameof(this.UpdateConnectivityToRxInternal),
								"Operation was cancelled");
						}

						if (addedDevice.IsShared)
						{
							if (currentConnectivity.IsPreConnected || currentConnectivity.IsConnected)
							{
								// HID "compatible" devices are those matching one of the USB HID category, in which case we need
								// to follow the whole dance for it.
								bool isMouseCompatibleHIDDevice = (addedDevice.Type == USBDeviceType.Mouse) ||
									(addedDevice.Type == USBDeviceType.Touchscreen);
								bool isKeyboardCompatibleHIDDevice = (addedDevice.Type == USBDeviceType.Mouse) ||
									(addedDevice.Type == USBDeviceType.Keyboard);
								if (isMouseCompatibleHIDDevice && (currentConnectivity.VirtualMouseDevice == null))
								{
									Log.Info(string.Format("{0} Attempting to create virtual mouse...", USBPrefix));
									bool success = false;
									for (int currentTry = 0;
										!success && (currentTry < VirtualDeviceCreationMaxRetry);
										currentTry++)
									{
										if (cancelToken.IsCancellationRequested)
										{
											return new AggregateResult(ResultValue.Failed_InternalError,
												nameof(this.UpdateConnectivityToRxInternal),
												"Operation was cancelled");
										}

										success = this.CreateVirtualMouse(receiverIPAddress).IsSuccess;

										if (!success)
										{
											Log.Info(
												string.Format("{0} Failed to create a virtual mouse ", USBPrefix) +
												string.Format("on attempt #{0}/{1}",
													currentTry + 1,
													VirtualDeviceCreationMaxRetry));
											if (cancelToken.IsCancellationRequested)
											{
												return new AggregateResult(ResultValue.Failed_InternalError,
													nameof(this.UpdateConnectivityToRxInternal),
													"Operation was cancelled");
											}

											if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
											{
												Thread.Sleep(DelayBetweenRetry);
											}
										}
										else
										{
											// No retry attempt required - creation went well.
											Log.Info(string.Format("{0} Create virtual mouse successful!",
												USBPrefix));
										}
									}

									if (success)
									{
										Log.Info(string.Format("{0} Virtual mouse created!",
											USBPrefix));
										currentConnectivity.VirtualMouseDevice = addedDevice;
									}
								}

								if (isKeyboardCompatibleHIDDevice && (currentConnectivity.VirtualKeyboardDevice == null))
								{
									Log.Info(string.Format("{0} Attempting to create virtual keyboard...", USBPrefix));
									bool success = false;
									for (int currentTry = 0;
										!success && (currentTry < VirtualDeviceCreationMaxRetry);
										currentTry++)
									{
										if (cancelToken.IsCancellationRequested)
										{
											return new AggregateResult(ResultValue.Failed_InternalError,
												nameof(this.UpdateConnectivityToRxInternal),
												"Operation was cancelled");
										}

										success = this.CreateVirtualKeyboard(receiverIPAddress).IsSuccess;

										if (!success)
										{
											Log.Info(
												string.Format("{0} Failed to create a virtual keyboard ", USBPrefix) +
												string.Format("on attempt #{0}/{1}",
													currentTry + 1,
													VirtualDeviceCreationMaxRetry));
											if (cancelToken.IsCancellationRequested)
											{
												return new AggregateResult(ResultValue.Failed_InternalError,
													nameof(this.UpdateConnectivityToRxInternal),
													"Operation was cancelled");
											}

											if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
											{
												Thread.Sleep(DelayBetweenRetry);
											}
										}
										else
										{
											// No retry attempt required - creation went well.
											Log.Info(string.Format("{0} Create virtual keyboard successful!",
												USBPrefix));
										}
									}

									// The continue only skips to the next added device; the mouse
									// step above has already run for this device.
									if (!success)
									{
										continue;
									}

									Log.Info(string.Format("{0} Virtual keyboard created!",
										USBPrefix));
									currentConnectivity.VirtualKeyboardDevice = addedDevice;
								}

								continue;
							}
						}

						// Non-shared devices are attached only on a full connection; already
						// attached ones are skipped to avoid a second attach.
						if (currentConnectivity.IsConnected &&
							!currentConnectivity.AttachedUsbDevices.Contains(addedDevice))
						{
							bool success = false;
							for (int currentTry = 0; !success && (currentTry < VirtualDeviceCreationMaxRetry);
								currentTry++)
							{
								// Unlike the loops above, cancellation is not checked before each
								// attempt here, only after a failure.
								Log.Info(string.Format("{0} Attempting to attach device {1}...",
									USBPrefix,
									addedDevice));
								success = this.AttachDevice(receiverIPAddress, addedDevice.BusID).IsSuccess;

								if (!success)
								{
									Log.Info(
										string.Format("{0} Failed to to attach device {1} ",
											USBPrefix,
											addedDevice) +
										string.Format("on attempt #{0}/{1}",
											currentTry + 1,
											VirtualDeviceCreationMaxRetry));
									if (cancelToken.IsCancellationRequested)
									{
										return new AggregateResult(ResultValue.Failed_InternalError,
											nameof(this.UpdateConnectivityToRxInternal),
											"Operation was cancelled");
									}

									if (currentTry < (VirtualDeviceCreationMaxRetry - 1))
									{
										Thread.Sleep(DelayBetweenRetry);
									}
								}
								else
								{
									Log.Info(string.Format("{0} Device {1} attached!",
										USBPrefix,
										addedDevice));
									currentConnectivity.AttachedUsbDevices.Add(addedDevice);
								}
							}
						}
					}
				}

				this.connectionStatusByIP[receiverIPAddress] = currentConnectivity;

				return new AggregateResult(ResultValue.Successful, methodName);
			}
		}

		/// <summary>
		/// Starts a thread dedicated for the purpose of processing transmitter USB events.
		/// </summary>
		private void StartTransmitterUsbEventProcessingThread()
		{
			this.transmitterEventQueue = new BlockingCollection<object>();
			Thread usbEventProcessingThread = new Thread(
				() =>
					{
						const string methodName = nameof(USBController) + "." + nameof(this.StartTransmitterUsbEventProcessingThread);
						
						Log.Info(string.Format("{0} {1} : Thread started!",
							USBPrefix,
							methodName));
						foreach (object eventData in this.transmitterEventQueue.GetConsumingEnumerable())
						{
							Log.Info(string.Format("{0} Processing event {1}", USBPrefix, eventData?.GetType()));
							// Start, stop and error events are drained from the queue but have no
							// effect.
							if (eventData is UsbStartStopErrorEventArgs)
							{
								// Not handled / not specified, yet.
								continue;
							}

							// Subscribers run on the USB_TxEvent thread, not on the driver
							// callback thread, so a slow handler delays later events but not the
							// driver.
							if (eventData is EventArgs<bool> hostConnectedEvent)
							{
								this.UsbHostConnectionChanged?.Invoke(hostConnectedEvent.Value);
							}

							if (eventData is VirtualHidDeviceClosedEventArgs deviceClosedEvent)
							{
								// Only the reference is cleared; the status is not removed, and
								// the next preconnect or update recreates the closed device.
								lock (this.connectionStatusByIPLock)
								{
									if (this.connectionStatusByIP.TryGetValue(deviceClosedEvent.ReceiverAddress,
										out RxConnectionStatus currentStatus))
									{
										if (deviceClosedEvent.IsMouse && (currentStatus.VirtualMouseDevice != null))
										{
											currentStatus.VirtualMouseDevice = null;
										}

										if (deviceClosedEvent.IsKeyboard && (currentStatus.VirtualKeyboardDevice != null))
										{
											currentStatus.VirtualKeyboardDevice = null;
										}
									}
								}
							}
						}
					});
			usbEventProcessingThread.Name = "USB_TxEvent";
			usbEventProcessingThread.IsBackground = true;
			usbEventProcessingThread.Start();
		}

		/// <summary>
		/// Starts the USB operation processing thread.
		/// </summary>
		private void StartUSBOperationProcessingThread()
		{
			this.usbOperationQueue = new USBOperationQueue<BaseAction<ActionCode, USBOperationPriority>>();

			Thread usbOperationProcessingThread = new Thread(
				() =>
					{
						ReactiveQueueEntry<BaseAction<ActionCode, USBOperationPriority>> entry = null;
						BaseUSBOperationAction currentAction = null;

						// Consume returns false once the queue is completed by Stop; the
						// null-conditional also ends the loop once Stop has nulled the field.
						while (this.usbOperationQueue?.Consume(out entry) ?? false)
						{
							currentAction = entry?.Value as BaseUSBOperationAction;
							AggregateResult result = null;
							CancellationToken cancelToken = CancellationToken.None;
							try
							{
								if ((currentAction != null) && (currentAction.Code != ActionCode.Unknown))
								{
									lock (this.operationCancellationTokenSourceLock)
									{
										this.operationCancellationCurrentReceiverIPAddress =
											currentAction.ReceiverIPAddress;
										// A fresh source is created per action, so a cancel aimed
										// at the previous action can never affect this one.
										this.operationCancellationTokenSource = new CancellationTokenSource();
										cancelToken = this.operationCancellationTokenSource.Token;
									}

									Log.Debug(string.Format("[QUEUE] {0} Action {1} starting.",
										USBPrefix,
										currentAction.ToString()));
								}

								switch (currentAction?.Code)
								{
									case ActionCode.ConnectToRx:
										result = this.ProcessConnectToRxAction(currentAction as ConnectToRxAction,
											cancelToken);
										break;

									case ActionCode.TearDownConnectionToRx:
										result = this.ProcessTearDownConnectToRxAction(
											currentAction as TearDownConnectionToRxAction,
											cancelToken);
										break;

									case ActionCode.PreconnectToRx:
										result = this.ProcessPreconnectToRxAction(
											currentAction as PreconnectToRxAction,
											cancelToken);
										break;

									case ActionCode.TearDownPreconnectionToRx:
										result = this.ProcessTearDownPreconnectToRxAction(
											currentAction as TearDownPreconnectionToRxAction,
											cancelToken);
										break;

									case ActionCode.UpdateConnectivityToRx:
										result = this.ProcessUpdateConnectivityToRxAction(
											currentAction as UpdateConnectivityToRxAction,
											cancelToken);
										break;

									case ActionCode.RemoveDevice:
										result = this.ProcessRemoveDeviceAction(currentAction as RemoveDeviceAction,
											cancelToken);
										break;

									case ActionCode.Unknown:
									default:
										Log.Warn(string.Format(
											"[QUEUE] {0} Unknown action request {1} - no processing done !",
											USBPrefix,
											currentAction?.ToString() ?? "null"));
										break;
								}

								if ((currentAction != null) && (currentAction.Code != ActionCode.Unknown))
								{
									if (result != null)
									{
										Log.Debug(string.Format("[QUEUE] {0} Action {1} completed and returned {2}.",
											USBPrefix,
											currentAction.ToString(),
											result));
									}

									lock (this.operationCancellationTokenSourceLock)
									{
										// Cleared under the same lock CancelCurrentAction uses, so
										// a concurrent cancel either hits this action's source or
										// finds null, never a disposed one.
										this.operationCancellationTokenSource.Dispose();
										this.operationCancellationTokenSource = null;
										this.operationCancellationCurrentReceiverIPAddress = null;
									}
								}
							}
							catch (Exception e)
							{
								Log.Error("Exception occurred in async action processing, " +
									string.Format("current action = {0}", currentAction?.ToString() ?? "(unknown action)"),
									e);
							}
						}
					});
			usbOperationProcessingThread.Name = "USB_OpProc";
			usbOperationProcessingThread.IsBackground = true;
			usbOperationProcessingThread.Start();
		}

		/// <summary>
		/// USB transmitter's event callback (registered when the driver is initialized).
		/// </summary>
		/// <param name="hTx">Transmitter handle.</param>
		/// <param name="privatePtr">Not used.</param>
		/// <param name="transmitterEvent">Event that happened.</param>
		/// <param name="eventData">
		/// Some event's may require to provide some information
		/// to the client (this is what this parameter is for).
		/// </param>
		/// <returns>Success.</returns>
		private NativeMethods.ErrCode TxEventCallback(IntPtr hTx,
			IntPtr privatePtr,
			NativeMethods.TxEvents transmitterEvent,
			IntPtr eventData)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.TxEventCallback);

			// Do not log "still alive", because this event is very often, there is no
			// need to have it in the logs...
			if (transmitterEvent != NativeMethods.TxEvents.TxEvent_StillAlive)
			{
				Log.Info(string.Format("{0} TxEvent = {1}", USBPrefix, transmitterEvent));
			}

			if (hTx == IntPtr.Zero)
			{
				Log.Info(string.Format("{0} USB driver handle is invalid.", USBPrefix));
				return NativeMethods.ErrCode.ErrCode_Fail;
			}

			try
			{
				switch (transmitterEvent)
				{
					// Transmitter just got started.
					case NativeMethods.TxEvents.TxEvent_Start:
						UsbStartStopErrorEventArgs startSuccessEvent = new UsbStartStopErrorEventArgs { Start = true, Error = false };
						this.transmitterEventQueue.Add(startSuccessEvent);
						break;

					// Transmitter failed to start.
					case NativeMethods.TxEvents.TxEvent_StartError:
						UsbStartStopErrorEventArgs startFailedEvent = new UsbStartStopErrorEventArgs { Start = true, Error = true };
						this.transmitterEventQueue.Add(startFailedEvent);
						break;

					// Transmitter actually stopped.
					case NativeMethods.TxEvents.TxEvent_Stop:
						UsbStartStopErrorEventArgs stopEvent = new UsbStartStopErrorEventArgs { Start = false, Error = false };
						this.transmitterEventQueue.Add(stopEvent);
						// Completing the queue after Stop ends the event thread; later callbacks
						// throw InvalidOperationException on Add, which is caught below.
						this.transmitterEventQueue.CompleteAdding();
						break;

					// Virtual USB host has been connected on local PC.
					case NativeMethods.TxEvents.TxEvent_HostConnected:
						EventArgs<bool> hostConnectedEvent = new EventArgs<bool>(true);
						this.transmitterEventQueue.Add(hostConnectedEvent);
						break;

					// Virtual USB host has been disconnected from local PC.
					case NativeMethods.TxEvents.TxEvent_HostNotConnected:
						EventArgs<bool> hostDisconnectedEvent = new EventArgs<bool>(false);
						this.transmitterEventQueue.Add(hostDisconnectedEvent);
						break;

					// Virtual USB mouse has been closed in local module => we must here declare virtual USB mouse as disconnected.
					case NativeMethods.TxEvents.TxEvent_MouseClosed:
						// eventData is read as an ANSI string holding the receiver address; it
						// must be copied here because the pointer belongs to the driver only for
						// this call.
						string ipAddressOfRxWithClosedMouse = Marshal.PtrToStringAnsi(eventData);
						VirtualHidDeviceClosedEventArgs mouseClosedEvent = new VirtualHidDeviceClosedEventArgs
							{ ReceiverAddress = ipAddressOfRxWithClosedMouse, IsMouse = true };
						this.transmitterEventQueue.Add(mouseClosedEvent);
						break;

					// Virtual USB keyboard has been closed in local module => we must here declare virtual USB
					// keyboard as disconnected.
					case NativeMethods.TxEvents.TxEvent_KeyboardClosed:
						string ipAddressOfRxWithClosedKeyboard = Marshal.PtrToStringAnsi(eventData);
						VirtualHidDeviceClosedEventArgs keyboardClosedEvent = new VirtualHidDeviceClosedEventArgs
							{ ReceiverAddress = ipAddressOfRxWithClosedKeyboard, IsKeyboard = true };
						this.transmitterEventQueue.Add(keyboardClosedEvent);
						break;

					case NativeMethods.TxEvents.TxEvent_StillAlive:
						// No action for that one - log not even set, for performance reason.
						break;

					default:
						string arg = Marshal.PtrToStringAnsi(eventData);
						Log.Info(string.Format("{0} TxEvent = {1} not handled. eventData={2}",
							USBPrefix,
							transmitterEvent,
							arg ?? "null"));
						break;
				}
			}
			catch (InvalidOperationException)
			{
				// Thrown by the BlockingCollection.Add and BlockingCollection.CompleteAdding methods when 
				// CompleteAdding has already been called.
				// => we ignore this exception - it's OK. It happens for instance when the Stop event occurs.
			}
			catch (Exception e)
			{
				Log.Warn(string.Format("{0} Exception occurred", USBPrefix), e);

				// Other exceptions are rethrown into the native caller after logging.
				throw;
			}

			// Success is returned even for unhandled event types and after the queue is closed.
			return NativeMethods.ErrCode.ErrCode_Success;
		}

		/// <summary>
		/// Create a Virtual Hid Mouse attached to the specified remote receiver.
		/// If a Virtual Hid Mouse is already present, no action is performed.
		/// </summary>
		/// <param name="receiverIPAddress">IP Address of the receiver.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if creation was successful, otherwise
		/// a Result with <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private Result CreateVirtualMouse(string receiverIPAddress)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.CreateVirtualMouse);

			using (var watch = new IntervalWatch())
			{
				if (this.handle == IntPtr.Zero)
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_CreateVirtualMouse)));
				NativeMethods.ErrCode result = NativeMethods.tx_CreateVirtualMouse(this.handle, receiverIPAddress);
				Log.Info(string.Format("{0} {1} returned {2}...",
					USBPrefix,
					nameof(NativeMethods.tx_CreateVirtualMouse),
					result));

				if (result == NativeMethods.ErrCode.ErrCode_Success)
				{
					return new Result(ResultValue.Successful,
						methodName,
						string.Format("{0} succeeded", nameof(NativeMethods.tx_CreateVirtualMouse)));
				}
				else
				{
					return new Result(ResultValue.Failed_InternalError,
						methodName,
						string.Format("{0} failed with error code {1}", nameof(NativeMethods.tx_CreateVirtualMouse), result));
				}
			}
		}

		/// <summary>
		/// Destroys a previously created Virtual Hid Mouse attached to the specified remote receiver.
		/// If the mouse doesn't exist, no action is performed.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// The IP Address of the receiver to which the Virtual Hid Mouse should be destroyed.
		/// </param>
		private void DestroyVirtualMouse(string receiverIPAddress)
		{
			using (var watch = new IntervalWatch())
			{
				// Destroy and detach never report failure, so teardown paths continue even when
				// the driver call does nothing.
				if ((this.handle == IntPtr.Zero) || string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					// Nothing to do - no failure thrown.
					return;
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_DestroyVirtualMouse)));

				NativeMethods.tx_DestroyVirtualMouse(this.handle, receiverIPAddress);
				Log.Info(string.Format("{0} {1} completed",
					USBPrefix,
					nameof(NativeMethods.tx_DestroyVirtualMouse)));
			}
		}

		/// <summary>
		/// Creates a Virtual Hid Keyboard attached to the specified remote receiver.
		/// If the keyboard already exist, no action is performed.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// IP Address of the receiver to which the Virtual Hid Keyboard should be created.
		/// </param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if creation was successful, otherwise
		/// a Result with <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private Result CreateVirtualKeyboard(string receiverIPAddress)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.CreateVirtualKeyboard);

			using (var watch = new IntervalWatch())
			{
				if (this.handle == IntPtr.Zero)
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or whitespace", nameof(receiverIPAddress)));
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_CreateVirtualKeyboard)));
				NativeMethods.ErrCode result = NativeMethods.tx_CreateVirtualKeyboard(this.handle, receiverIPAddress);
				Log.Info(string.Format("{0} {1} returned {2}...",
					USBPrefix,
					nameof(NativeMethods.tx_CreateVirtualKeyboard),
					result));

				if (result == NativeMethods.ErrCode.ErrCode_Success)
				{
					return new Result(ResultValue.Successful,
						methodName,
						string.Format("{0} succeeded", nameof(NativeMethods.tx_CreateVirtualKeyboard)));
				}
				else
				{
					return new Result(ResultValue.Failed_InternalError,
						methodName,
						string.Format("{0} failed with error code {1}",
							nameof(NativeMethods.tx_CreateVirtualKeyboard),
							result));
				}
			}
		}

		/// <summary>
		/// Destroys a previously created Virtual Hid Keyboard attached to the specified remote receiver.
		/// If the keyboard doesn't exist, no action is performed.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// The IP Address of the receiver to which the Virtual Hid Keyboard should be destroyed.
		/// </param>
		private void DestroyVirtualKeyboard(string receiverIPAddress)
		{
			using (var watch = new IntervalWatch())
			{
				if ((this.handle == IntPtr.Zero) || string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					// Nothing to do - no failure thrown.
					return;
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_DestroyVirtualKeyboard)));
				NativeMethods.tx_DestroyVirtualKeyboard(this.handle, receiverIPAddress);
				Log.Info(string.Format("{0} {1} completed",
					USBPrefix,
					nameof(NativeMethods.tx_DestroyVirtualKeyboard)));
			}
		}

		/// <summary>
		/// Attaches a Usb Device on the Usb Bus.
		/// Once Attached, the Usb Device will be visible to the client as a real Usb Device.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// The receiver's IP address where the remote device is to be attached to.
		/// </param>
		/// <param name="busId">The local Bus Device Id to the remote Usb Device.</param>
		/// <returns>
		/// <see cref="ResultValue.Successful" /> if attachment was successful, otherwise
		/// a Result with <see cref="ResultValue" /> indicating the error and a message.
		/// </returns>
		private Result AttachDevice(string receiverIPAddress, string busId)
		{
			const string methodName = nameof(USBController) + "." + nameof(this.AttachDevice);

			using (var watch = new IntervalWatch())
			{
				if (this.handle == IntPtr.Zero)
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null", nameof(this.handle)));
				}

				if (string.IsNullOrWhiteSpace(receiverIPAddress))
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(receiverIPAddress)));
				}

				if (string.IsNullOrWhiteSpace(busId))
				{
					return new Result(ResultValue.Failed_InvalidArgument,
						methodName,
						string.Format("{0} is null or all white spaces", nameof(busId)));
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_AttachDevice)));
				NativeMethods.ErrCode result = NativeMethods.tx_AttachDevice(this.handle, receiverIPAddress, busId);
				Log.Info(string.Format("{0} {1} returned {2}...",
					USBPrefix,
					nameof(NativeMethods.tx_AttachDevice),
					result));

				if (result == NativeMethods.ErrCode.ErrCode_Success)
				{
					return new Result(ResultValue.Successful,
						methodName,
						string.Format("{0} succeeded", nameof(NativeMethods.tx_AttachDevice)));
				}
				else
				{
					return new Result(ResultValue.Failed_InternalError,
						methodName,
						string.Format("{0} failed with error code {1}",
							nameof(NativeMethods.tx_AttachDevice),
							result));
				}
			}
		}

		/// <summary>
		/// Removes a Usb Device from the Usb Bus.
		/// Once removed, the Usb Device won't be available to the client anymore.
		/// </summary>
		/// <param name="receiverIPAddress">
		/// The receiver's IP address where the remote device is to be detached from.
		/// </param>
		/// <param name="busId">The local Bus Device Id to the remote Usb Device.</param>
		private void DetachDevice(string receiverIPAddress, string busId)
		{
			using (var watch = new IntervalWatch())
			{
				if ((this.handle == IntPtr.Zero) || string.IsNullOrWhiteSpace(receiverIPAddress) ||
					string.IsNullOrWhiteSpace(busId))
				{
					// Nothing to do - no failure thrown.
					return;
				}

				Log.Info(string.Format("{0} {1} starting...", USBPrefix, nameof(NativeMethods.tx_DetachDevice)));

				NativeMethods.tx_DetachDevice(this.handle, receiverIPAddress, busId);
				Log.Info(string.Format("{0} {1} completed.",
					USBPrefix,
					nameof(NativeMethods.tx_DetachDevice)));
			}
		}

		/// <summary>
		/// Helper structure to track the USB connection status of a particular Rx (using its IP address).
		/// </summary>
		private class RxConnectionStatus
		{
			/// <summary>
			/// True if pair Rx/Tx is known to be preconnected.
			/// </summary>
			public bool IsPreConnected { get; set; }

			/// <summary>
			/// True if pair Rx/Tx is known to be completely connected (i.e. all USB connections are available).
			/// </summary>
			public bool IsConnected { get; set; }

			/// <summary>
			/// Reference to the virtual HID mouse device corresponding to current Rx-Tx association / pair. Is null if no
			/// such device exists. In this case data corresponding to the device is null.
			/// </summary>
			public USBDeviceInfo VirtualMouseDevice { get; set; }

			/// <summary>
			/// Reference to the virtual HID keyboard device corresponding to current Rx-Tx association / pair. Is null if
			/// no such device exists. In this case data corresponding to the device is null.
			/// </summary>
			public USBDeviceInfo VirtualKeyboardDevice { get; set; }

			/// <summary>
			/// List of USB devices to connect for the pair Rx/Tx.
			/// </summary>
			public List<USBDeviceInfo> UsbDevices { get; set; } = new List<USBDeviceInfo>();

			/// <summary>
			/// List of USB Device known to be attached for the pair Rx/Tx.
			/// </summary>
			public List<USBDeviceInfo> AttachedUsbDevices { get; set; } = new List<USBDeviceInfo>();

			/// <summary>
			/// Helper method stating that everything in this status is cleared and nothing is connected.
			/// </summary>
			/// <returns>True if everything is cleared and disconnected.</returns>
			public bool IsEverythingDisconnected()
			{
				// Used to decide whether a receiver entry can be deleted; the UsbDevices list is
				// not checked.
				return !this.IsPreConnected && !this.IsConnected && (this.AttachedUsbDevices.Count == 0) &&
					(this.VirtualMouseDevice == null) && (this.VirtualKeyboardDevice == null);
			}

			/// <summary>
			/// Returns a <see cref="System.String" /> that represents this instance.
			/// </summary>
			/// <returns>
			/// A <see cref="System.String" /> that represents this instance.
			/// </returns>
			public override string ToString()
			{
				return string.Format("IsPreConnected={0}, IsConnected={1}, ", this.IsPreConnected, this.IsConnected) +
					string.Format("AttachedUsbDevices.Count={0}, ", this.AttachedUsbDevices.Count) +
					string.Format("VirtualMouseDevice.IsNull={0}, VirtualKeyboardDevice.IsNull={1}",
						this.VirtualMouseDevice == null,
						this.VirtualKeyboardDevice == null);
			}
		}

		/// <summary>
		/// VHID mouse/keyboard device closed report arguments.
		/// </summary>
		private class VirtualHidDeviceClosedEventArgs : EventArgs
		{
			/// <summary>
			/// Gets or sets the rx address where the virtual device is closed.
			/// </summary>
			public string ReceiverAddress { get; set; }

			/// <summary>
			/// Gets a value indicating whether it is a virtual mouse.
			/// </summary>
			public bool IsMouse { get; set; }

			/// <summary>
			/// Gets a value indicating whether it is a virtual keyboard.
			/// </summary>
			public bool IsKeyboard { get; set; }
		}

		/// <summary>
		/// Type of event that is generated.
		/// </summary>
		private class UsbStartStopErrorEventArgs : EventArgs
		{
			/// <summary>
			/// Gets or sets a value indicating whether the event refers to a startup or not (otherwise
			/// it refers to a shutdown).
			/// </summary>
			public bool Start { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether the event is an error.
			/// </summary>
			public bool Error { get; set; }
		}
	}
}
