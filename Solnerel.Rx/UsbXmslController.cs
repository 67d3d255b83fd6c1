/*
 * Drives a receiver-side USB redirection driver through native Xmsl_RxUsb calls and turns public
 * requests into queued state-conformance actions. The constructor checks its dependencies,
 * subscribes to front-end and UUID/address events, and probes once whether the driver is
 * available. Start enables the driver with a callback, seeds the transmitter registry from the
 * UUID/address map, loads digitizer links from the settings file, arms a one-shot timer, starts
 * the action processing thread and queues an initial register action. Most public operations do
 * not change fields directly: each one enqueues a ConformToStateAction that carries one slice of
 * UsbState. Stop undoes what Start set up and resets every tracked field, then raises focus and
 * device events after the lock is released. Shared fields are guarded by operationLock, with two
 * smaller locks for the exclusion map and the transmitter registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;
using static Solnerel.Device.NativeMethods;


namespace Solnerel.Rx
{
	internal partial class UsbXmslController : IDisposable
	{
		#region Actions
		/// <summary>
		/// Assigned once in the constructor from Xmsl_RxUsb_IsAvailable and never changed
		/// afterwards.
		/// </summary>
		private readonly bool isDriverAvailable;
		private readonly XSession session;
		private readonly UuidAddressInterdependencyController uuidAddressInterdependencyController;
		private readonly LowLevelFrontEnd lowLevelFrontEnd;
		/// <summary>
		/// The delegate is kept in a readonly field so the instance passed to Xmsl_RxUsb_Enable
		/// stays referenced while native code can call it; a delegate referenced only by native
		/// code could be garbage collected.
		/// </summary>
		private readonly Xmsl_UsbDeviceNotifyCb usbDeviceUpdateCallback;
		private readonly Dictionary<int, DisplayOutputLayoutRegions> layoutRegionByLayoutId;
		/// <summary>
		/// Main lock for the focus fields, the started flag, the device list and the digitizer
		/// links; public getters take it so they read a consistent snapshot.
		/// </summary>
		private readonly object operationLock = new object();
		private bool isDisposed;
		private bool isStarted;
		private bool isFocusSetOnLocal;
		private FocusMode currentFocusMode;
		/// <summary>
		/// Created in the constructor; Stop sets CompleteAdding and then drops the reference to
		/// null.
		/// </summary>
		private UsbXmslControllerActionQueue<BaseAction<ActionCode, UsbXmslControllerActionPriority>> usbActionQueue;
		private bool isPointToPointEnabled;
		private bool useHotkeysToSwitchUsbFocus;
		private bool useHotkeysToSwitchUsbFocusForceByUsbController;
		private (PhysicalMonitorsLayout layout, CompleteConnectionParameters ccp)? currentConnectivityParameters;

		private readonly Dictionary<string, IPAddressEx> registeredTransmitterAddressByUuid = new Dictionary<string, IPAddressEx>();

		/// <summary>
		/// Read under operationLock by IsKeyboardConnected and both digitizer properties; Stop
		/// clears it.
		/// </summary>
		private readonly List<(USBDeviceInfo device, USBDeviceStatus status)> completeUsbDeviceInfoAndStatusList = new List<(USBDeviceInfo device, USBDeviceStatus status)>();

		private uint currentMouseLayoutId;

		/// <summary>
		/// Null before Start and after Stop; each reader falls back to an empty dictionary when it
		/// is null.
		/// </summary>
		private Dictionary<string, DigitizerSettings.LinkedDisplayOutput> linkedDisplayOutputByDigitizerId;
		private bool isDigitizerCalibrationInProgress;

		/// <summary>
		/// One-shot timer created in Start with an infinite period, so it fires once; Stop takes it
		/// out with Interlocked.Exchange before disposing it.
		/// </summary>
		private Timer usbCallbackBootInactivityTimer;
		private readonly object usbStateExclusionStateByUuidLock = new object();
		/// <summary>
		/// Keyed by transmitter UUID; ExcludeUsbDevices snapshots the whole map into each
		/// UsbExcludeState, so every queued action carries all exclusions, not only the one that
		/// changed.
		/// </summary>
		private readonly Dictionary<string, bool> usbStateExclusionStateByUuid = new Dictionary<string, bool>();
		private readonly object usbStateTransmitterRegistryLock = new object();
		/// <summary>
		/// Seeded in Start from the non-local UUID/address pairs and emptied in Stop, always under
		/// usbStateTransmitterRegistryLock.
		/// </summary>
		private readonly HashSet<UsbState.UsbRegisterState.UsbRegisterElement> usbStateTransmitterRegistry = new HashSet<UsbState.UsbRegisterState.UsbRegisterElement>();

		public const string LocalString = "local";
		public const string LocalGetLogsString = "local_getlogs";
		public const string USBPrefix = "[USB]";
		/// <summary>
		/// Unspecified IPv4 address; Start parses it to filter the local entry out of the
		/// UUID/address map, and it is the initial focused address.
		/// </summary>
		private const string IPv4LocalAddress = "0.0.0.0";
		private const string IPv6LocalAddress = "::";

		private const string DriverNotAvailableMessage = "The driver is not available";
		private const string DriverAlreadyStartedMessage = "The driver is already started";
		private const string DriverNotStartedMessage = "The driver is not started";
		private const string DriverOperationFailedMessageFormat = "The driver operation failed with result={0}";
		private const string InstanceDisposedMessage = "This instance was disposed";
		private const string ArgumentNullMessageFormat = "Argument \"{0}\" is null";
		private const string ArgumentNullOrWhitespacesMessageFormat = "Argument \"{0}\" is null or only whitespaces";
		private const string UuidAddressLookUpFailedMessageFormat = "Cannot find an address associated with UUID \"{0}\"";
		private const string TransmitterNotRegisteredMessageFormat = "Transmitter \"{0}\" is not registered";

		/// <summary>
		/// Starts at LocalString, and Stop sets it back to that value.
		/// </summary>
		private string currentlyFocusedTransmitterUUID = LocalString;
		/// <summary>
		/// Both accessors take operationLock; the setter logs only when the value actually changes,
		/// so repeated assignments of the same UUID stay silent.
		/// </summary>
		private string CurrentlyFocusedTransmitterUUID
		{
			get
			{
				lock (operationLock)
					return currentlyFocusedTransmitterUUID;
			}

			set
			{
				lock (operationLock)
				{
					if (currentlyFocusedTransmitterUUID != value)
					{
						currentlyFocusedTransmitterUUID = value;
						Log.Debug($"{USBPrefix} CurrentlyFocusedTransmitterUUID={currentlyFocusedTransmitterUUID}", nameof(CurrentlyFocusedTransmitterUUID));
					}
				}
			}
		}

		private List<USBDeviceInfoBase> usbDevicesWhiteList = new List<USBDeviceInfoBase>();
		private bool permitAllHidDevices = true;
		private bool permitAllNonHidDevices = true;

		private string currentlyFocusedTransmitterAddress = IPv4LocalAddress;
		private string CurrentlyFocusedTransmitterAddress
		{
			get
			{
				lock (operationLock)
					return currentlyFocusedTransmitterAddress;
			}

			set
			{
				lock (operationLock)
				{
					if (currentlyFocusedTransmitterAddress != value)
					{
						currentlyFocusedTransmitterAddress = value;
						Log.Debug($"{USBPrefix} CurrentlyFocusedTransmitterAddress={currentlyFocusedTransmitterAddress}", nameof(CurrentlyFocusedTransmitterAddress));
					}
				}
			}
		}

		/// <summary>
		/// The stored state is never handed out directly; callers of CurrentState work on a deep
		/// clone.
		/// </summary>
		private UsbState currentState = new UsbState();
		private UsbState CurrentState
		{
			// Each read returns a fresh deep clone, so changes a caller makes to the result do not
			// reach the stored state.
			get => (UsbState)currentState.DeepClone();
			set
			{
				// The clone is skipped when the incoming value compares equal under UsbState's !=
				// operator.
				if (currentState != value)
					currentState = (UsbState)value.DeepClone();
			}
		}

		private UsbState requiredState = new UsbState();
		private UsbState RequiredState
		{
			get => (UsbState)requiredState.DeepClone();
			set
			{
				if (requiredState != value)
					requiredState = (UsbState)value.DeepClone();
			}
		}

		public UsbXmslController(XSession session, UuidAddressInterdependencyController uuidAddressInterdependencyController, LowLevelFrontEnd lowLevelFrontEnd, Dictionary<int, DisplayOutputLayoutRegions> layoutRegionByLayoutId)
		{
			lock (operationLock)
			{
				// A null session and a session whose Handle is IntPtr.Zero are both rejected with
				// ArgumentNullException.
				if ((session?.Handle ?? IntPtr.Zero) == IntPtr.Zero)
				{
					Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(session))}.");
					throw new ArgumentNullException(nameof(session));
				}

				if (uuidAddressInterdependencyController == null)
				{
					Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(uuidAddressInterdependencyController))}.");
					throw new ArgumentNullException(nameof(uuidAddressInterdependencyController));
				}

				if (lowLevelFrontEnd == null)
				{
					Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(lowLevelFrontEnd))}.");
					throw new ArgumentNullException(nameof(lowLevelFrontEnd));
				}

				if (layoutRegionByLayoutId == null)
				{
					Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrWhitespacesMessageFormat, nameof(layoutRegionByLayoutId))}.");
					throw new ArgumentNullException(nameof(layoutRegionByLayoutId));
				}

				this.session = session;
				this.uuidAddressInterdependencyController = uuidAddressInterdependencyController;
				this.lowLevelFrontEnd = lowLevelFrontEnd;
				this.layoutRegionByLayoutId = layoutRegionByLayoutId;

				// Subscriptions are made only after all four arguments pass validation, so a
				// constructor that throws leaves no handlers attached.
				this.lowLevelFrontEnd.HotKeyPressed += LowLevelFrontEnd_HotkeyPressedEventHandler;
				this.lowLevelFrontEnd.UsbFocusChanged += LowLevelFrontEnd_UsbFocusChangedEventHandler;
				this.lowLevelFrontEnd.UsbDigitizerTouched += LowLevelFrontEnd_UsbDigitizerTouchedEventHandler;
				this.uuidAddressInterdependencyController.InterdependencyChanged += UuidAddressInterdependencyController_InterdependencyChanged;

				usbDeviceUpdateCallback = UsbDeviceUpdateCallback;
				usbActionQueue = new UsbXmslControllerActionQueue<BaseAction<ActionCode, UsbXmslControllerActionPriority>>();

				// The native availability probe runs inside an IntervalWatch with a one-second
				// threshold; a false result is logged as a warning and does not throw.
				using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_IsAvailable", true, TimeSpan.FromSeconds(1)))
				{
					isDriverAvailable = Xmsl_RxUsb_IsAvailable();
				}

				if (!isDriverAvailable)
					Log.Warn($"{USBPrefix} {DriverNotAvailableMessage}.");
			}
		}

		#region IDisposable Support

		/// <summary>
		/// The finalizer takes operationLock and calls Dispose(false).
		/// </summary>
		~UsbXmslController()
		{
			lock (operationLock)
			{
				Log.Debug($"{USBPrefix} Finalizing {nameof(UsbXmslController)}.");
				Dispose(false);
			}
		}

		#endregion

		#region Private Methods

		#endregion

		#endregion

		#region Operations

		/// <summary>
		/// Starts the USB driver
		/// </summary>
		/// <returns>The completion status of the operation</returns>
		public Result Start()
		{
			// Declared outside the lock so the result is returned after operationLock is released.
			Result tr;

			lock (operationLock)
			{
				const string operationTag = "UsbXmslController.Start";

				// Continues only when CheckDriverCondition, called with false, converts to true;
				// otherwise its failed Result is returned unchanged.
				if ((bool)(tr = CheckDriverCondition(operationTag, false)))
				{
					LowLevelReturnCode llrc;
					using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_Enable", true, TimeSpan.FromSeconds(1)))
					{
						llrc = Xmsl_RxUsb_Enable(session.Handle, usbDeviceUpdateCallback, IntPtr.Zero);
					}

					if (llrc == LowLevelReturnCode.Success)
					{
						isStarted = true; // the driver operation succeeded and the driver must be stopped in the Stop method

						// Entries whose address equals this parsed local address are left out of
						// the transmitter registry.
						var localAddress = IPAddressEx.Parse(IPv4LocalAddress);

						UsbState.UsbRegisterState currentTxRegisterState = null;
						lock (usbStateTransmitterRegistryLock)
						{
							// Iterates a deep copy, materialized with ToList, so the controller's
							// map can change without affecting this loop; each element is created
							// with its third argument set to true.
							foreach (var keyValuePair in uuidAddressInterdependencyController.GetAllAddressByUUIDDeepCopy().Where(i => i.Value != localAddress).ToList())
								usbStateTransmitterRegistry.Add(new UsbState.UsbRegisterState.UsbRegisterElement(keyValuePair.Key, keyValuePair.Value, true));

							// When no remote transmitter is known, currentTxRegisterState stays
							// null and no initial register action is queued.
							if (usbStateTransmitterRegistry.Count != 0)
								currentTxRegisterState = new UsbState.UsbRegisterState(usbStateTransmitterRegistry.ToList());
						}

						// A new dictionary is built even when the settings file is missing or has
						// no links, so readers see an empty map instead of null once Start has
						// succeeded.
						linkedDisplayOutputByDigitizerId = new Dictionary<string, DigitizerSettings.LinkedDisplayOutput>();
						var digitizerSettingsFromFile =
							SettingsFileManager.Instance.Load<DigitizerSettings>();
						var linkedDisplayOutputByDigitizerIdFromFile =
							digitizerSettingsFromFile?.LinkedDisplayOutputByDigitizerId;

						if (linkedDisplayOutputByDigitizerIdFromFile != null)
						{
							foreach (var keyValuePair in linkedDisplayOutputByDigitizerIdFromFile)
								linkedDisplayOutputByDigitizerId.Add(keyValuePair.Key, keyValuePair.Value);
						}

						// needed until bus id refresh on UsbDeviceUpdateCallback is available
						usbCallbackBootInactivityTimer = new Timer(TryDeactivateUsbCallbackBootInactivityTimer, null, UsbCallbackBootInactivityTimeout, Timeout.InfiniteTimeSpan);
						// The processing thread is started before the initial register action is
						// passed to AddAction.
						StartUsbActionProcessingThread();

						if (currentTxRegisterState != null)
							AddAction(new ConformToStateAction(registerState: currentTxRegisterState));

						tr = new Result(ResultValue.OK, operationTag);
					}
					else
					{
						// On a native failure, isStarted stays false and the returned Result
						// carries the LowLevelReturnCode in its message.
						string message = string.Format(DriverOperationFailedMessageFormat, llrc);
						Log.Error($"{USBPrefix} {message}.");
						tr = new Result(ResultValue.DriverOperationFailed, operationTag, message);
					}
				}
			}

			return tr;
		}

		/// <summary>
		/// Stops the USB driver
		/// </summary>
		/// <returns>The completion status of the operation</returns>
		public Result Stop()
		{
			const string operationTag = "UsbXmslController.Stop";

			lock (operationLock)
			{
				Result tr;
				// A failed CheckDriverCondition (called with true) returns at once and leaves
				// every field untouched.
				if (!(bool)(tr = CheckDriverCondition(operationTag, true)))
					return tr;

				// DisconnectInternal runs before Xmsl_RxUsb_Disable, while the driver is still
				// enabled.
				DisconnectInternal();

				using (new IntervalWatch($"{USBPrefix} Xmsl_RxUsb_Disable", true, TimeSpan.FromSeconds(1)))
				{
					Xmsl_RxUsb_Disable(session.Handle);
				}

				isStarted = false;

				if (usbActionQueue != null)
				{
					// CompleteAdding is set before the reference is cleared, so the queue is told
					// that no further actions will arrive.
					usbActionQueue.CompleteAdding = true;
					usbActionQueue = null;
				}

				CurrentlyFocusedTransmitterUUID = LocalString;
				isFocusSetOnLocal = false;

				completeUsbDeviceInfoAndStatusList.Clear();

				registeredTransmitterAddressByUuid.Clear();

				useHotkeysToSwitchUsbFocus = false;
				useHotkeysToSwitchUsbFocusForceByUsbController = false;
				currentConnectivityParameters = null;
				// The current layout id is passed to ClearMouseLayout before it is zeroed.
				ClearMouseLayout(currentMouseLayoutId);
				currentMouseLayoutId = 0;
				lock (usbStateExclusionStateByUuidLock)
					usbStateExclusionStateByUuid.Clear();
				lock (usbStateTransmitterRegistryLock)
					usbStateTransmitterRegistry.Clear();
				// Assigns the fields directly, bypassing the cloning property setters, because
				// fresh instances need no copy.
				currentState = new UsbState();
				requiredState = new UsbState();

				linkedDisplayOutputByDigitizerId = null;
				isDigitizerCalibrationInProgress = false;

				// Interlocked.Exchange takes the timer out and nulls the field in one step, so
				// only one caller gets the instance; Change to infinite stops further callbacks
				// before Dispose.
				Timer myCommItem = Interlocked.Exchange(ref usbCallbackBootInactivityTimer, null);
				myCommItem?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				myCommItem?.Dispose();
			}

			// Raised after operationLock is released, so handlers that call back into this
			// controller do not run under the lock; focus is reported as local and the device list
			// as empty.
			UsbFocusChanged?.Invoke(this, new EventArgs<string>(LocalString));

			UsbDeviceChanged?.Invoke(this, new EventArgs<List<USBDeviceInfo>>(new List<USBDeviceInfo>()));

			return new Result(ResultValue.OK, operationTag);
		}

		/// <summary>
		/// Each of these operations only enqueues a ConformToStateAction with one state slice set,
		/// so any effect on the driver happens later on the processing side, not in the caller's
		/// thread.
		/// </summary>
		public void SetFocusToOsd()
		{
			AddAction(new ConformToStateAction(osdState: new UsbState.UsbOsdState(true)));
		}

		public void UnsetFocusFromOsd()
		{
			AddAction(new ConformToStateAction(osdState: new UsbState.UsbOsdState(false)));
		}

		public void ForceUsbToOSD(USBDeviceInfo usbDeviceInfo, bool forceToOSD)
		{
			AddAction(new ConformToStateAction(getLogUsbState: new UsbState.GetLogUsbState(usbDeviceInfo, forceToOSD)));
		}

		public void Connect(PhysicalMonitorsLayout physicalLayout, CompleteConnectionParameters completeConnectionParameters)
		{
			AddAction(new ConformToStateAction(connectivityState: new UsbState.UsbConnectivityState(physicalLayout, completeConnectionParameters)));
		}

		public void Disconnect()
		{
			AddAction(new ConformToStateAction(connectivityState: UsbState.UsbConnectivityState.Disconnected));
		}

		public void UpdateHotkeys(uint[] hotkeys, bool useHotkeysToSwitchUsbFocus)
		{
			// The hotkey array is copied into a new list, so later changes to the caller's array
			// do not reach the queued state; a null array throws from the List constructor.
			AddAction(new ConformToStateAction(hotkeysState: new UsbState.UsbHotkeysState(useHotkeysToSwitchUsbFocus, new List<uint>(hotkeys))));
		}

		public void UpdateWhitelist(bool permitAllHidDevices, bool permitAllNonHidDevices, List<USBDeviceInfoBase> usbDevicesWhiteList)
		{
			// The whitelist is copied for the same reason; a null list throws
			// ArgumentNullException here.
			AddAction(new ConformToStateAction(whiteListState: new UsbState.UsbWhiteListState(permitAllHidDevices, permitAllNonHidDevices, new List<USBDeviceInfoBase>(usbDevicesWhiteList))));
		}

		public void EnablePointToPoint()
		{
			AddAction(new ConformToStateAction(enablePointToPointState: UsbState.UsbEnablePointToPointState.PointToPointEnabled));
		}

		public void ExcludeUsbDevices(string transmitterUuid, bool exclude)
		{
			UsbState.UsbExcludeState usbExcludeState = null;
			lock (usbStateExclusionStateByUuidLock)
			{
				// The indexer adds a new UUID or overwrites an earlier value, so repeated calls
				// for one transmitter keep only the latest flag.
				usbStateExclusionStateByUuid[transmitterUuid] = exclude;
				usbExcludeState = new UsbState.UsbExcludeState(usbStateExclusionStateByUuid);
			}
			AddAction(new ConformToStateAction(excludeState: usbExcludeState));
		}

		public void ChangeUsbFocus(string uuid)
		{
			AddAction(new ConformToStateAction(focusState: new UsbState.UsbFocusState(uuid)));
		}

		public void EnableDigitizerCalibration(bool enableDigitizerCalibration)
		{
			AddAction(new ConformToStateAction(digitizerConfigurationState: new UsbState.UsbDigitizerConfigurationState(enableDigitizerCalibration)));
		}

		public event EventHandler<XMSLReceiveUsbHotkeyEventArgs> HotKeyPressed;

		public event EventHandler<EventArgs<string>> UsbFocusChanged;

		public event EventHandler<EventArgs<List<USBDeviceInfo>>> UsbDeviceChanged;

		public event EventHandler<EventArgs<(bool, USBDeviceInfo)>> UsbGetLogsReady;

		public event EventHandler<EventArgs<string>> UsbDigitizerTouched;

		public bool UseHotkeysToSwitchUsbFocus
		{
			get
			{
				// True when either the controller-forced flag or the requested flag is set.
				lock (operationLock)
					return useHotkeysToSwitchUsbFocusForceByUsbController || useHotkeysToSwitchUsbFocus;
			}
		}

		public event EventHandler UsbWhitelistChanged;
		public event EventHandler LinkedDisplayOutputByDigitizerIdChanged;

		/// <summary>
		/// Maps every saved digitizer link to its display output plus a flag that is true only when
		/// a digitizer with that id is in the current device list; for example, a saved link for
		/// "abc" with no matching digitizer yields (output, false).
		/// </summary>
		public Dictionary<string, (DigitizerSettings.LinkedDisplayOutput linkedDisplayOutput, bool isDigitizerDisplayEnabled)> LinkedDisplayOutputByDigitizerId
		{
			get
			{
				lock (operationLock)
				{
					var digitizerIdsPresent =
						completeUsbDeviceInfoAndStatusList.Where(i => i.Item1.Type == USBDeviceType.Digitizer)
							.Select(i => GetDigitizerGeneratedID(i.Item1)).ToList();

					return (linkedDisplayOutputByDigitizerId ?? new Dictionary<string, DigitizerSettings.LinkedDisplayOutput>()).ToDictionary(
						pair => pair.Key,
						pair => (pair.Value, digitizerIdsPresent.Contains(pair.Key))
					);
				}
			}
		}

		/// <summary>
		/// Keeps only links that are not None and whose digitizer is present, then maps each one
		/// through ToRxDisplayOutputId; links for absent digitizers are dropped instead of flagged.
		/// </summary>
		public List<RxDisplayOutputId> DisplayOutputIdsLinkedToDigitizer
		{
			get
			{
				lock (operationLock)
				{
					var digitizerIdsPresent =
						completeUsbDeviceInfoAndStatusList.Where(i => i.Item1.Type == USBDeviceType.Digitizer)
							.Select(i => GetDigitizerGeneratedID(i.Item1)).ToList();

					var visibleDigitizerLinks =
						(linkedDisplayOutputByDigitizerId ?? new Dictionary<string, DigitizerSettings.LinkedDisplayOutput>()).Where(i => i.Value != DigitizerSettings.LinkedDisplayOutput.None);

					return visibleDigitizerLinks.Where(i => digitizerIdsPresent.Contains(i.Key)).Select(i => ToRxDisplayOutputId(i.Value)).ToList();
				}
			}
		}

		public bool IsDigitizerCalibrationInProgress
		{
			get
			{
				lock (operationLock)
					return isDigitizerCalibrationInProgress;
			}
		}

		/// <summary>
		/// Checks if one or more keyboard device are connected
		/// </summary>
		/// <returns>
		/// True if at least one keyboard is connected, false otherwise.
		/// </returns>
		public bool IsKeyboardConnected()
		{
			// Devices of type KVMULCTRL count as keyboards as well.
			lock (operationLock)
				return completeUsbDeviceInfoAndStatusList.Any(device => device.Item1.Type == USBDeviceType.Keyboard || device.Item1.Type == USBDeviceType.KVMULCTRL);
		}

		/// <summary>
		/// Appends the bus id when the generated id is not unique; for example, GeneratedID "abc"
		/// with BusID 3 gives "abc_3", and a unique "abc" stays "abc".
		/// </summary>
		public string GetDigitizerGeneratedID(USBDeviceInfo usbDeviceInfo)
		{
			var digitizerId = usbDeviceInfo.GeneratedID;
			if (!usbDeviceInfo.IsGeneratedIDUnique)
				digitizerId += $"_{usbDeviceInfo.BusID}";

			return digitizerId;
		}

		/// <summary>
		/// Moves focus cyclically: for [A, B, C], B goes to C and C wraps to A; a current UUID not
		/// in the list, such as "local", gives IndexOf -1, so focus moves to A. A null or empty
		/// list does nothing, and a one-element list that already holds the current UUID queues no
		/// change.
		/// </summary>
		public void SelectNextFocus(List<string> uuidList)
		{
			int count = uuidList?.Count ?? 0;
			if (count > 0)
			{
				string oldUuid = CurrentlyFocusedTransmitterUUID;
				int index = uuidList.IndexOf(oldUuid);
				int newIndex = (index + 1) % count;
				string newUuid = uuidList[newIndex];
				if (newUuid != oldUuid)
					ChangeUsbFocus(newUuid);
			}
		}
		#endregion
	}
}
