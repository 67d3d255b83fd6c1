using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Receiver-side USB controller. Devices live in exactly one of three lists: usbDevices (bound
    /// and available), unboundUsbDevices (unbound from the host and waiting to be shared) or
    /// blockedUsbDevices (not permitted by the allow list). All driver events are funnelled through
    /// receiverEventQueue and handled on one background thread, so list changes made by that thread
    /// are serialized.
    /// </summary>
    public class USBController : IDisposable
    {
        public const string USBPrefix = "[USB]";
        private static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(typeof(USBController)));
        /// <summary>
        /// Pseudo address used by OsdState. It is never a real transmitter IP, so an unshare event
        /// carrying a real address never matches it.
        /// </summary>
        private const string OSDAddress = "local";
        /// <summary>
        /// Value returned by the driver when a device has no serial number. It is stored as a null
        /// serial number in USBDeviceInfo.
        /// </summary>
        private const string NoSerialNumberString = "noserial";

        /// <summary>
        /// The state used while the OSD is active
        /// </summary>
        internal static readonly USBConnectionState OsdState = new USBConnectionState(true, OSDAddress);

        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Guards the three device lists and the allow list. When both locks are needed, the code
        /// takes usbDevicesSync first and selectedTransmitterSync second (see
        /// UpdateUnsharedKeyboardMouseConnectivity and AddDevice). Keep that order in new code.
        /// </summary>
        object usbDevicesSync = new object();
        /// <summary>
        /// Guards states and currentState.
        /// </summary>
        object selectedTransmitterSync = new object();

        /// <summary>
        /// Held in a field so the delegate passed to rx_Init stays reachable while native code can
        /// still call it. A delegate that only lived in a local could be garbage collected while
        /// the driver still holds the function pointer.
        /// </summary>
        private NativeMethods.rx_EventCallback receiverEventCallbackDelegate;

        private bool disposed = false;

        private USBQueue<EventArgs> receiverEventQueue;

        private NotifyCollectionChangedEventHandler usbDevicesCollectionChangedHandler;
        private bool useRealUSBDevices;
        private KeyCombination osdKeyCombination;
        /// <summary>
        /// Non-null only while Start waits for the initial burst of events to end. The event thread
        /// uses it as a debounce and re-arms it after every event.
        /// </summary>
        private Timer initialInactivityTimer;
        private USBConnectionState currentState;
        private object initialInactivityTimerSyncLock = new object();
        /// <summary>
        /// Start returns only after this much time passes with no event being processed. For
        /// example, events arriving at 0 s, 1 s and 2 s release Start at about 7 s.
        /// </summary>
        private TimeSpan initialInactivityTimeSpan = TimeSpan.FromSeconds(5d);

        /// <summary>
        /// Bound devices available for forwarding. This includes built-in and unknown-type devices,
        /// which always stay here.
        /// </summary>
        private ObservableCollection<USBDeviceInfo> usbDevices = new ObservableCollection<USBDeviceInfo>();
        /// <summary>
        /// List of devices that are already unbound from the host and ready to be shared
        /// on demand
        /// </summary>
        private ObservableCollection<USBDeviceInfo> unboundUsbDevices = new ObservableCollection<USBDeviceInfo>();
        /// <summary>
        /// List of the devices that are blocked to be shared on demand
        /// </summary>
        private ObservableCollection<USBDeviceInfo> blockedUsbDevices = new ObservableCollection<USBDeviceInfo>();
        /// <summary>
        /// Defines the state of an object
        /// </summary>
        internal class USBConnectionState
        {
            /// <summary>
            /// The ip address on which to forward shared devices to
            /// </summary>
            public string SelectedTransmitterIpAddress { get; private set; }
            /// <summary>
            /// Can keyboard and mouse be connected to the transmitter
            /// </summary>
            public bool SelectedTransmitterCanConnect { get; private set; }

            /// <summary>
            /// Keyboard and mouse connectivity to a transmitter Constructor
            /// </summary>
            /// <param name="canConnect">Defines if devices can be forwarded to the transmitter</param>
            /// <param name="address">The address on which to forward the shared devices to</param>
            public USBConnectionState(bool canConnect, string address)
            {
                // Immutable once built; a state change replaces the whole object in the states
                // list.
                SelectedTransmitterCanConnect = canConnect;
                SelectedTransmitterIpAddress = address;
            }
        }

        /// <summary>
        /// Defines a priority on states. The higher the priority, the more the state will be processed
        /// </summary>
        private enum StatePriority
        {
            /// <summary>
            /// The OSD state priority
            /// </summary>
            OSDState = 0,
            /// <summary>
            /// The transmitter state priority
            /// </summary>
            TransmitterState = 1,
        }

        /// <summary>
        /// The only way to clear the state list is by using Locks
        /// </summary>
        private List<USBConnectionState> states = new List<USBConnectionState>(2) { null, null };
        /// <summary>
        /// Gets a value that indicates whether all HID devices are permitted.
        /// If true no restrictions are applied.
        /// </summary>
        public bool PermitAllHidDevices { get; private set; } = true;
        /// <summary>
        /// Gets a value that indicates whether all non HID devices are permitted. 
        /// If true no restrictions are applied. 
        /// </summary>
        public bool PermitAllNonHidDevices { get; private set; } = true;
        /// <summary>
        /// Gets the list of USB devices that are allowed to be shared
        /// </summary>
        private List<USBDeviceInfoBase> usbDevicesWhiteList = new List<USBDeviceInfoBase>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="usbDevicesCollectionChangedHandler">Event handler to call when the collections are modified</param>
        public USBController(NotifyCollectionChangedEventHandler usbDevicesCollectionChangedHandler)
        {
            // Nothing is started here; the native handle only exists after Start succeeds.
            Log.Info($"{USBPrefix} {nameof(USBController)} Created!");

            //Initialize the read only collections
            UsbDevices = new ReadOnlyObservableCollection<USBDeviceInfo>(usbDevices);
            // Read-only wrappers expose the live lists without letting callers modify them.
            UnboundUsbDevices = new ReadOnlyObservableCollection<USBDeviceInfo>(unboundUsbDevices);
            BlockedDevices = new ReadOnlyObservableCollection<USBDeviceInfo>(blockedUsbDevices);
            //Store the handler
            this.usbDevicesCollectionChangedHandler = usbDevicesCollectionChangedHandler;
            //Subscribe to the change event of the USB devices list
            lock (usbDevicesSync)
            {
                // One handler serves all three lists; IsSenderUsbDeviceList tells the main list
                // apart from the others.
                usbDevices.CollectionChanged += this.usbDevicesCollectionChangedHandler;
                unboundUsbDevices.CollectionChanged += this.usbDevicesCollectionChangedHandler;
                blockedUsbDevices.CollectionChanged += this.usbDevicesCollectionChangedHandler;
            }
        }

        /// <summary>
        /// Raised when a hotkey is pressed
        /// </summary>
        internal event EventHandler<EventArgs<KeyCombination>> HotKeyPressed;

        /// <summary>
        /// Gets the list of the available USB devices
        /// </summary>
        public ReadOnlyObservableCollection<USBDeviceInfo> UsbDevices { get; }
        /// <summary>
        /// Gets the list of devices that are already unbound from the host and ready to be shared
        /// on demand
        /// </summary>
        public ReadOnlyObservableCollection<USBDeviceInfo> UnboundUsbDevices { get; }
        /// <summary>
        /// Gets the list of devices that are blocked to be shared on demand
        /// </summary>
        public ReadOnlyObservableCollection<USBDeviceInfo> BlockedDevices { get; }
        /// <summary>
        /// Gets the list of the USB devices that are allowed to be shared
        /// </summary>
        public List<USBDeviceInfoBase> UsbDevicesWhiteListCopy
        {
            get
            {
                lock (usbDevicesSync)
                {
                    // Returns a snapshot, so callers can enumerate it while the allow list is
                    // being replaced.
                    return usbDevicesWhiteList.ToList();
                }
            }
        }
        /// <summary>
        /// Gets the state of the transmitter
        /// </summary>
        internal USBConnectionState TransmitterState
        {
            get
            {
                lock (selectedTransmitterSync)
                {
                    // May be null when no transmitter state exists.
                    return states[(int)StatePriority.TransmitterState];
                }
            }
        }
        /// <summary>
        /// Gets the state of the current state
        /// </summary>
        internal USBConnectionState CurrentState
        {
            get
            {
                lock (selectedTransmitterSync)
                {
                    // The state last chosen by ConnectToTx. It can differ from the states list
                    // until ConnectToTx runs again.
                    return currentState;
                }
            }
        }

        /// <summary>
        /// Call to start the USB Controller
        /// </summary>
        /// <param name="useRealUsb">Flag indicating to user real USB lib or not</param>
        /// <param name="contentKeysByAddress">An optional list of content keys by ip address to send to the driver after initialization</param>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public Result Start(bool useRealUsb, IEnumerable<KeyValuePair<IPAddress, byte[]>> contentKeysByAddress = null)
        {
            var sig = $"{nameof(USBController)}.{nameof(Start)}";

            using (new IntervalWatch())
            {
                Log.Info($"{USBPrefix} {sig} : {NativeMethods.EntryPoint_Create} starting...");

                // The second argument is passed as the constant 1; the third selects real USB (1)
                // or not (0).
                var err = NativeMethods.rx_Create(out handle, 1, useRealUsb ? 1 : 0);
                // On failure the handle is not usable and no event thread has been started yet.
                if (err != NativeMethods.ErrCode.ErrCode_Success)
                {
                    var errMsg = $"{NativeMethods.EntryPoint_Create} failed with error code {err}";
                    Log.Error($"{USBPrefix} {errMsg}");
                    return new Result(ResultValue.GenericInternalError, sig, errMsg);
                }
                Log.Info($"{USBPrefix} {sig} : {NativeMethods.EntryPoint_Create} completed successfully");

                useRealUSBDevices = useRealUsb;
                // The queue and its consumer thread must exist before rx_Init. Once initialized,
                // the driver may invoke RxEventCallback at once, and that callback enqueues into
                // this queue.
                receiverEventQueue = new USBQueue<EventArgs>();
                //mime-sdk sends us events from within it's own threads.
                //Use a separate thread to minimize blocking of the driver.
                var eventThread = new Thread(RxEventThreadProc)
                {
                    IsBackground = true,
                    Name = $"USB_RxEvent",
                };
                // Background thread, so it never keeps the process alive. It exits when the queue
                // completes adding (Stop, or the driver's Stop event).
                eventThread.Start();

                receiverEventCallbackDelegate = RxEventCallback;

                Log.Info($"{USBPrefix} {sig} : {NativeMethods.EntryPoint_Init} starting...");
                // If this fails, the event thread is left running, blocked on the queue.
                err = NativeMethods.rx_Init(handle, receiverEventCallbackDelegate, IntPtr.Zero);
                if (err != NativeMethods.ErrCode.ErrCode_Success)
                {
                    var errMsg = $"{NativeMethods.EntryPoint_Init} failed with error code {err}";
                    Log.Error($"{USBPrefix} {errMsg}");
                    return new Result(ResultValue.GenericInternalError, sig, errMsg);
                }
                Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_Init} completed successfully");

                // Content keys can only be set once the driver is initialized, which is why this
                // runs after rx_Init.
                if (contentKeysByAddress != null)
                {
                    foreach (var entry in contentKeysByAddress)
                    {
                        // The per-key result is ignored; a failure is only logged by
                        // UpdateContentKey.
                        UpdateContentKey(entry.Value, entry.Key.ToString());
                    }
                }

                Log.Info($"{USBPrefix} Waiting for initial rush of USB events to pass...");

                // Blocks the caller until no event has been processed for
                // initialInactivityTimeSpan. The event thread pauses the timer while handling an
                // event and re-arms it afterwards. If no events arrive at all, Start returns after
                // about 5 s.
                using (var mres = new ManualResetEventSlim())
                {
                    // Created under the same lock the event thread uses, so the thread sees either
                    // no timer or a fully built one.
                    lock (initialInactivityTimerSyncLock)
                    {
                        initialInactivityTimer = new Timer((_) =>
                        {
                            mres.Set();
                        }, null, initialInactivityTimeSpan, Timeout.InfiniteTimeSpan);
                    }

                    mres.Wait();
                    lock (initialInactivityTimerSyncLock)
                    {
                        // Cleared under the lock so the event thread stops re-arming it. Later
                        // events then no longer touch any timer.
                        initialInactivityTimer.Dispose();
                        initialInactivityTimer = null;
                    }
                }

                return new Result(ResultValue.Ok, sig);
            }
        }
        /// <summary>
        /// Call to stop the USB Controller
        /// </summary>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public Result Stop()
        {
            var sig = $"{nameof(USBController)}.{nameof(Stop)}";

            using (new IntervalWatch())
            {
                // Calling Stop on a controller that was never started, or that is already stopped,
                // throws InvalidOperationException.
                if (handle != IntPtr.Zero)
                {
                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_Destroy} starting");

                    NativeMethods.rx_Destroy(handle);

                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_Destroy} completed");

                    handle = IntPtr.Zero;
                    // Ends the consumer loop in RxEventThreadProc. After this, callbacks that try
                    // to enqueue throw InvalidOperationException, which RxEventCallback swallows.
                    receiverEventQueue.CompleteAdding = true;
                    receiverEventQueue = null;
                    receiverEventCallbackDelegate = null;

                    lock (selectedTransmitterSync)
                    {
                        // Clears both slots but keeps the list length of two that the
                        // StatePriority indexing depends on.
                        for (int i = 0; i < states.Count; ++i)
                        {
                            states[i] = null;
                        }
                    }
                    lock (usbDevicesSync)
                    {
                        // Clearing raises CollectionChanged on each list to the handler given in
                        // the constructor.
                        usbDevices.Clear();
                        unboundUsbDevices.Clear();
                        blockedUsbDevices.Clear();
                    }
                    return new Result(ResultValue.Ok, sig);
                }
                throw new InvalidOperationException();
            }
        }
        /// <summary>
        /// Call to connect the USB controller to the transmitter of the selected room
        /// </summary>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public Result ConnectToTx()
        {
            var sig = $"{nameof(USBController)}.{nameof(ConnectToTx)}";

            using (new IntervalWatch())
            {
                // Placeholder only; every path below replaces it.
                Result result = new Result(ResultValue.GenericFatalError, sig);
                var now = DateTime.Now;
                USBConnectionState stateToProcess = null;
                lock (selectedTransmitterSync)
                {
                    // Picks the highest-priority active state: the OSD state if present, otherwise
                    // the transmitter state.
                    stateToProcess = states.FirstOrDefault(s => s != null);
                    if (stateToProcess == null)
                    {
                        Log.Info($"{USBPrefix} Failed. Null reference for the state to process.");
                        return new Result(ResultValue.ParameterStateNotValid, sig, nameof(stateToProcess));
                    }
                    // Recorded before forwarding so an unshare event from the driver can be
                    // matched against it.
                    currentState = stateToProcess;
                }

                // The driver call is made outside selectedTransmitterSync; ForwardSharedDeviceTo
                // takes usbDevicesSync itself.
                if (stateToProcess.SelectedTransmitterCanConnect)
                {
                    //ForwardSharedDeviceTo() internally lock
                    Log.Info($"{USBPrefix} Need to attach device to {stateToProcess.SelectedTransmitterIpAddress ?? "null"}");
                    result = ForwardSharedDeviceTo(stateToProcess.SelectedTransmitterIpAddress);
                }
                else
                {
                    //Disconnect
                    //ForwardSharedDeviceTo() internally lock
                    Log.Info($"{USBPrefix} Need to attach device to null");
                    // Selecting a null transmitter detaches the shared devices from every
                    // transmitter.
                    result = ForwardSharedDeviceTo(null);
                }

                var nowAfter = DateTime.Now;
                Log.Info($"{USBPrefix} {sig} took = {(nowAfter - now).TotalMilliseconds} ms");
                return result;
            }
            
        }
        /// <summary>
        /// Call to disconnect the USB controller from the transmitter of the selected room
        /// </summary>
        /// <param name="eraseCurrentState">Flag indicating to erase the current state or not</param>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public Result DisconnectFromTX(bool eraseCurrentState = false)
        {
            var sig = $"{nameof(USBController)}.{nameof(DisconnectFromTX)}";

            using (new IntervalWatch())
            {
                Result result = new Result(ResultValue.GenericFatalError, sig);

                // Without eraseCurrentState the states are kept, so a later ConnectToTx can
                // reconnect to the same target.
                if (eraseCurrentState)
                {
                    USBConnectionState state = null;

                    lock (selectedTransmitterSync)
                    {
                        state = currentState;
                        if (state == null)
                        {
                            // Nothing is disconnected in this case; the driver selection is left
                            // untouched.
                            return new Result(ResultValue.GenericError, sig, "Not connected to a transmitter");
                        }
                        currentState = null;
                    }
                    // Removing the transmitter state also moves devices between the bound and
                    // unbound lists through the event queue.
                    DestroyTransmitterState();
                    Log.Info($"{USBPrefix} {state.SelectedTransmitterIpAddress} cleared");
                    Log.Info($"{USBPrefix} Need to disconnect devices");
                }
                //ForwardSharedDeviceTo() internally lock
                result = ForwardSharedDeviceTo(null);
                return result;
            }
        }
        /// <summary>
        /// Call to set content key for an IP address
        /// </summary>
        /// <param name="contentKey">The content key to set</param>
        /// <param name="ipAddress">The IP address concerned by the content key</param>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public Result UpdateContentKey(byte[] contentKey, string ipAddress)
        {
            var sig = $"{nameof(USBController)}.{nameof(UpdateContentKey)}";

            // contentKey must not be null, since its Length is read first. The handle must come
            // from a successful Start.
            var err = NativeMethods.rx_SetContentKey(handle, contentKey, contentKey.Length, ipAddress);
            if (err == NativeMethods.ErrCode.ErrCode_Success)
            {
                return new Result(ResultValue.Ok,  sig, err.ToString());
            }

            Log.Error($"{USBPrefix} {sig} : {NativeMethods.EntryPoint_SetContentKey} failed with return code {err.ToString()}.");

            return new Result(ResultValue.GenericInternalError, sig, err.ToString());
        }
        /// <summary>
        /// Call to update the list of hotkeys
        /// </summary>
        /// <param name="hotKeys">An array of combinaison of keys. OSD Hot key should come last</param>
        /// <returns>A <see cref="Result"/> indicating the status of the call</returns>
        public AggregateResult UpdateHotKeys(uint[] hotKeys)
        {
            var sig = $"{nameof(USBController)}.{nameof(UpdateHotKeys)}";

            Log.Info($"{USBPrefix} {nameof(NativeMethods.rx_SetHotkeys)} starting...");
            // The last entry is taken as the OSD hotkey, so the array must not be empty (Last()
            // throws on an empty array). The OSD combination is stored even if the driver call
            // below fails.
            osdKeyCombination = hotKeys.Last().ToManaged();
            var err = NativeMethods.rx_SetHotkeys(handle, hotKeys, hotKeys.Length);
            if (err == NativeMethods.ErrCode.ErrCode_Success)
            {
                Log.Info($"{USBPrefix} {nameof(NativeMethods.rx_SetHotkeys)} completed successfully");
                return new AggregateResult(ResultValue.Ok);
            }
            Log.Error($"{USBPrefix} {nameof(NativeMethods.rx_SetHotkeys)} failed");

            return new AggregateResult(ResultValue.GenericInternalError, sig, $"{nameof(NativeMethods.rx_SetHotkeys)} failed");
        }
        /// <summary>
        /// Call to set the assigned transmitter IP address
        /// </summary>
        /// <param name="transmitterAddress">The transmitter IP address</param>
        public void UpdateAllowedTransmitterAddress(string transmitterAddress)
        { 
            lock (selectedTransmitterSync)
            {
                // An empty or whitespace address counts as "no allowed transmitter" and is passed
                // to the driver as a null pointer.
                if (string.IsNullOrWhiteSpace(transmitterAddress))
                {
                    Log.Info($"{USBPrefix} {nameof(NativeMethods.rx_AllowedTxIP)}(null) starting...");
                    NativeMethods.rx_AllowedTxIP(handle, IntPtr.Zero);
                    Log.Info($"{USBPrefix} Allowed transmitter address is set to null.");
                    return;
                }

                Log.Info($"{USBPrefix} {nameof(NativeMethods.rx_AllowedTxIP)}({transmitterAddress}) starting...");
                NativeMethods.rx_AllowedTxIP(handle, transmitterAddress);

                Log.Info($"{USBPrefix} Allowed transmitter address is set to {transmitterAddress}.");
            }
            
        }
        /// <summary>
        /// Updates the list of USB devices that are permitted
        /// </summary>
        /// <param name="permitAllHid">True to permit all devices</param>
        /// <param name="permitAllNonHid">True to permit all non Hid devices</param>
        /// <param name="usbDevicesWhiteList">The list of Hid devices that are allowed to be shared (only if permitAllHid and permitAllNonHid equal to false)</param>
        public Result UpdateRestrictUsbAccess(bool? permitAllHid = null, bool? permitAllNonHid = null, List<USBDeviceInfoBase> usbDevicesWhiteList = null)
        {
            // Any exception is logged and swallowed, and the method still reports Ok. Only the
            // call with all three arguments null returns GenericError.
            try
            {
                var result = new Result(ResultValue.GenericInternalError, nameof(USBController.UpdateRestrictUsbAccess));
                // A null argument means "keep the current value".
                if (!permitAllHid.HasValue && !permitAllNonHid.HasValue && usbDevicesWhiteList == null)
                {
                    return new Result(ResultValue.GenericError, nameof(USBController.UpdateRestrictUsbAccess));
                }
                lock (usbDevicesSync)
                {
                    if (permitAllHid.HasValue)
                        PermitAllHidDevices = permitAllHid.Value;

                    if (permitAllNonHid.HasValue)
                        PermitAllNonHidDevices = permitAllNonHid.Value;

                    // Copied so later changes to the caller's list do not affect the filtering.
                    if (usbDevicesWhiteList != null)
                        this.usbDevicesWhiteList = usbDevicesWhiteList.ToList();

                    //Creates an IEnumerable with all devices in both observable lists
                    var devices = usbDevices.Union(unboundUsbDevices).Union(blockedUsbDevices).Distinct();

                    //Gets the devices that are Not permitted to share - internally lock
                    var devicesNotPermitted = devices.Where((device) => { return !IsUsbDevicePermitted(device); });
                    //Gets the devices that are permitted to share - internally lock
                    var devicesPermitted = devices.Where((device) => { return IsUsbDevicePermitted(device); });

                    //Gets the devices that are not permitted to share and are not already blocked
                    var devicesForBlockedList = devicesNotPermitted.Where((device) => { return !blockedUsbDevices.Any((blockedDevice) => { return blockedDevice == device; }); }).ToList();
                    //Gets the devices that are permitted to share and are already blocked
                    var blockedDevicesToRemove = devicesPermitted.Where((device) => { return blockedUsbDevices.Any((blockedDevice) => { return blockedDevice == device; }); }).ToList();

                    // Moves newly forbidden devices into the blocked list and out of whichever
                    // list held them.
                    foreach (var device in devicesForBlockedList)
                    {
                        blockedUsbDevices.Add(device);
                        usbDevices.Remove(device);
                        unboundUsbDevices.Remove(device);
                    }

                    lock (selectedTransmitterSync)
                    {
                        foreach (var device in blockedDevicesToRemove)
                        {
                            // Same placement rule as AddDevice. A device returns to the available
                            // list if it is shared, of unknown type, or if the OSD and transmitter
                            // states are not both active. Otherwise it goes to the unbound list.
                            if (device.IsShared || device.Type == USBDeviceType.Unknown || states[(int)StatePriority.OSDState] == null || states[(int)StatePriority.TransmitterState] == null)
                            {
                                usbDevices.Add(device);
                            }
                            else
                            {
                                unboundUsbDevices.Add(device);
                            }
                            blockedUsbDevices.Remove(device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return new Result(ResultValue.Ok, nameof(USBController.UpdateRestrictUsbAccess));
        }
        /// <summary>
        /// Method to check if the keyboard is connected
        /// </summary>
        /// <returns>True if the keyboard is connected, false otherwise</returns>
        public bool IsKeyboardConnected()
        {
            lock (usbDevicesSync)
            {
                // Counts a keyboard in any of the three lists, including blocked and unbound ones,
                // as connected.
                USBDeviceInfo currentDeviceInfo =
                       usbDevices.Union(unboundUsbDevices).Union(blockedUsbDevices).FirstOrDefault(
                           device => device.Type == USBDeviceType.Keyboard ||
                                     device.Type == USBDeviceType.KeyboardMouse);
                return currentDeviceInfo != null;
            }
        }
        /// <summary>
        /// Gets whether the specified object is the USB device list
        /// </summary>
        /// <param name="sender">The object to check</param>
        /// <returns>True if the USB device list, false otherwise</returns>
        public bool IsSenderUsbDeviceList(object sender)
        {
            // True only for the main device list, not the unbound or blocked lists.
            return sender is ObservableCollection<USBDeviceInfo> && sender == usbDevices;
        }
        /// <summary>
        /// Creates the OSD state in the device
        /// </summary>
        public void CreateOSDState()
        {
            lock (selectedTransmitterSync)
            {
                // The shared OsdState instance is reused, so ConnectToTx with only this slot set
                // forwards to the "local" pseudo address.
                states[(int)StatePriority.OSDState] = OsdState;
            }
            // Unbinds or rebinds devices depending on whether both states are now active.
            UpdateUnsharedKeyboardMouseConnectivity();
        }
        /// <summary>
        /// Creates the transmitter state in the device
        /// </summary>
        /// <param name="canConnect">The value concerning the device forwarding</param>
        /// <param name="address">The address on which to forward the devices</param>
        public void CreateTransmitterState(bool canConnect, string address)
        {
            lock (selectedTransmitterSync)
            {
                states[(int)StatePriority.TransmitterState] = new USBConnectionState(canConnect, address);
            }
            UpdateUnsharedKeyboardMouseConnectivity();
        }
        /// <summary>
        /// Destroys the OSD state in the device
        /// </summary>
        public void DestroyOSDState()
        {
            lock (selectedTransmitterSync)
            {
                // Clearing the OSD state right away also takes keyboard and mouse off the OSD on
                // the next ConnectToTx.
                states[(int)StatePriority.OSDState] = null; //Cut the keyboard and mouse now to avoid OSD driving the TX->selection changed again!!
            }
            UpdateUnsharedKeyboardMouseConnectivity();
        }
        /// <summary>
        /// Destroys the Transmitter state in the device
        /// </summary>
        public void DestroyTransmitterState()
        {
            lock (selectedTransmitterSync)
            {
                states[(int)StatePriority.TransmitterState] = null;
            }
            UpdateUnsharedKeyboardMouseConnectivity();
        }
        /// <summary>
        /// Called to dispose the device
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Called to dispose the device
        /// </summary>
        /// <param name="disposing">True if called to actually dispose of the object</param>
        protected virtual void Dispose(bool disposing)
        {
            // Safe to call more than once; only the first call does any work.
            if (!disposed)
            {
                if (disposing)
                {
                    if (handle != IntPtr.Zero)
                    {
                        // Stop is only called while started, because Stop throws when the handle
                        // is already zero.
                        Stop();
                    }
                    usbDevices.CollectionChanged -= usbDevicesCollectionChangedHandler;
                    unboundUsbDevices.CollectionChanged -= usbDevicesCollectionChangedHandler;
                    blockedUsbDevices.CollectionChanged -= usbDevicesCollectionChangedHandler;
                }
                disposed = true;
            }
        }

        #region Private Methods
        /// <summary>
        /// Method to check if a USB device is permitted or not
        /// </summary>
        /// <param name="device">The USB device to check</param>
        /// <returns>True if it is permitted, false otherwise</returns>
        private bool IsUsbDevicePermitted(USBDeviceInfo device)
        {
            // Both flags true means no restriction and every device is permitted. Otherwise a
            // device passes if its class matches a flag that is still true, or if its GeneratedID
            // is in the allow list. Example: PermitAllHid=true and PermitAllNonHid=false let every
            // HID device through, but a non-HID device only if it is on the allow list.
            if (!PermitAllHidDevices || !PermitAllNonHidDevices)
            {
                if (PermitAllHidDevices)
                {
                    // HasFlag means a composite class that includes Hid counts as HID.
                    if (device.Class.HasFlag(USBDeviceClass.Hid))
                    {
                        return true;
                    }
                }
                if (PermitAllNonHidDevices)
                {
                    if (!device.Class.HasFlag(USBDeviceClass.Hid))
                    {
                        return true;
                    }
                }
                // Monitor locks are re-entrant, so this also works when the caller already holds
                // usbDevicesSync (UpdateRestrictUsbAccess, AddDevice, ShareDevice).
                lock (usbDevicesSync)
                {
                    return usbDevicesWhiteList.Any((whiteListedDevice) => { return whiteListedDevice.GeneratedID == device.GeneratedID; });
                }
            }
            return true;
        }
        /// <summary>
        /// Method to update the unshared keyboard and mouse connectivity
        /// </summary>
        private void UpdateUnsharedKeyboardMouseConnectivity()
        {
            // This does not move devices directly; it queues bind or unbind events so the event
            // thread applies them in order with the driver's own events.
            lock (usbDevicesSync)
            {
                lock (selectedTransmitterSync)
                {
                    bool osdStateActive = states[(int)StatePriority.OSDState] != null;
                    bool transmitterStateActive = states[(int)StatePriority.TransmitterState] != null;
                    // With OSD and transmitter both active, non-shared devices of known type are
                    // unbound. Otherwise every unbound device is bound back.
                    if (osdStateActive && transmitterStateActive)
                    {
                        var nonSharedDevices = usbDevices.Where((device) => {
                            return !device.IsShared && device.Type != USBDeviceType.Unknown;
                        }).ToList();
                        foreach (var device in nonSharedDevices)
                        {
                            AddManualUnbindAction(device.BusID);
                        }
                    }
                    else
                    {
                        var nonSharedDevices = unboundUsbDevices.ToList();
                        foreach (var device in nonSharedDevices)
                        {
                            AddManualBindAction(device.BusID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Call to add artificially a remove action to the queue
        /// </summary>
        /// <param name="busId">The Id of the device to remove</param>
        private void AddManualUnbindAction(string busId)
        {
            // The flag pattern Add=true with IsBound=false is what RxEventThreadProc treats as
            // "move to the unbound list".
            UsbAddRemoveDeviceEventArgs args = new UsbAddRemoveDeviceEventArgs()
            {
                Add = true,
                IsBound = false,
                BusId = busId
            };
            // receiverEventQueue must not be null here, so this must only run between Start and
            // Stop.
            receiverEventQueue.EnqueueItem(args, USBPriority.AddRemove);
        }
        /// <summary>
        /// Call to add artificially a bind action to the queue
        /// </summary>
        /// <param name="busId">The Id of the device to bind</param>
        private void AddManualBindAction(string busId)
        {
            // The flag pattern IsBound=true is what RxEventThreadProc treats as "add to the
            // available list and drop from the unbound list".
            UsbAddRemoveDeviceEventArgs args = new UsbAddRemoveDeviceEventArgs()
            {
                Add = false,
                IsBound = true,
                BusId = busId
            };
            receiverEventQueue.EnqueueItem(args, USBPriority.AddRemove);
        }
        /// <summary>
        /// Method called by the driver for driver's event
        /// </summary>
        /// <param name="hRx">The handle to this class</param>
        /// <param name="privatePtr">An optional IntPtr that hast to be sent back to the caller</param>
        /// <param name="receiverEvent">The rx event</param>
        /// <param name="eventData">Some data details linked to the event</param>
        /// <returns></returns>
        private NativeMethods.ErrCode RxEventCallback(IntPtr hRx, IntPtr privatePtr, NativeMethods.RxEvents receiverEvent, IntPtr eventData)
        {
            var sig = $"{nameof(USBController)}.{nameof(RxEventCallback)}";

            // StillAlive is frequent and carries no work, so it is not logged and nothing is
            // enqueued for it.
            if (receiverEvent != NativeMethods.RxEvents.RxEvent_StillAlive)
            {
                Log.Info($"{USBPrefix} RxEvent = {receiverEvent}");
            }

            if (hRx == IntPtr.Zero)
            {
                Log.Error($"{USBPrefix} hRx == IntPtr.Zero");
                return NativeMethods.ErrCode.ErrCode_Fail;
            }

            EventArgs args = null;
            USBPriority priority = USBPriority.NoInterest;
            try
            {
                switch (receiverEvent)
                {
                    case NativeMethods.RxEvents.RxEvent_Start:
                        {
                            args = new UsbStartStopErrorEventArgs()
                            {
                                Start = true,
                                Error = false
                            };
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_StartError:
                        {
                            args = new UsbStartStopErrorEventArgs()
                            {
                                Start = true,
                                Error = true
                            };
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_Stop:
                        {
                            args = new UsbStartStopErrorEventArgs()
                            {
                                Start = false,
                                Error = false
                            };
                            // After the driver reports Stop, the queue accepts no more items. The
                            // Stop args built here are then rejected and the resulting
                            // InvalidOperationException is swallowed below.
                            receiverEventQueue.CompleteAdding = true;
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_AddDevice:
                    // Both add events are treated as a bound add; the unbound variant is not
                    // distinguished here.
                    case NativeMethods.RxEvents.RxEvent_AddDeviceUnbinded:
                        string busId = Marshal.PtrToStringAnsi(eventData);
                        args = new UsbAddRemoveDeviceEventArgs()
                        {
                            Add = true,
                            IsBound = true,
                            BusId = busId
                        };
                        // Start/stop/error events keep the NoInterest priority and are dequeued
                        // but otherwise ignored by the event thread.
                        priority = USBPriority.AddRemove;
                        break;
                    case NativeMethods.RxEvents.RxEvent_RemoveDevice:
                        {
                            string removedBudId = Marshal.PtrToStringAnsi(eventData);
                            args = new UsbAddRemoveDeviceEventArgs()
                            {
                                Add = false,
                                IsBound = false,
                                BusId = removedBudId
                            };
                            priority = USBPriority.AddRemove;
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_HotkeyEvent:
                        {
                            // Reads a pointer-sized value and keeps its low 32 bits as the key
                            // code.
                            uint key = (uint)Marshal.ReadIntPtr(eventData).ToInt32();
                            KeyCombination osdHotKey = key.ToManaged();
                            // Matching the OSD combination set by UpdateHotKeys gives the event
                            // OSD priority instead of SwitchHK.
                            if (osdHotKey == osdKeyCombination)
                            {
                                priority = USBPriority.OSD;
                            }
                            else
                            {
                                priority = USBPriority.SwitchHK;
                            }
                            args = new EventArgs<KeyCombination>(osdHotKey);
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_TxUnshareMouse:
                    case NativeMethods.RxEvents.RxEvent_TxUnshareKeyboard:
                        {
                            var ipaddress = Marshal.PtrToStringAnsi(eventData);
                            args = new UsbShareUnshareToTxEventArgs
                            {
                                IsShared = false,
                                IpAddress = ipaddress
                            };
                            priority = USBPriority.ShareUnshare;
                            Log.Debug($"{USBPrefix} RxEvent {receiverEvent} => {ipaddress}");
                            break;
                        }
                    case NativeMethods.RxEvents.RxEvent_StillAlive:
                        {
                            break;
                        }
                    default:
                        {
                            var text = Marshal.PtrToStringAnsi(eventData);
                            Log.Warn($"{USBPrefix} RxEvent = {receiverEvent} not handled. eventData={text ?? "null"}");
                            break;
                        }
                }

                // Null for StillAlive and for events that are not handled.
                if (args != null)
                {
                    receiverEventQueue.EnqueueItem(args, priority);
                }
            }
            catch (InvalidOperationException)
            {
                //Queue was closed.  Eat exception to prevent xvirtual from crashing.
            }
            catch (Exception e)
            {
                Log.Error(USBPrefix, e);
                // Rethrown to the native caller after logging.
                throw;
            }
            return NativeMethods.ErrCode.ErrCode_Success;
        }
        /// <summary>
        /// Call to add a device to the list of available devices
        /// </summary>
        /// <param name="busId">The ID of the device to add</param>
        private void AddDevice(string busId)
        {
            var sig = $"{nameof(USBController)}.{nameof(AddDevice)}";
            if (string.IsNullOrWhiteSpace(busId))
            {
                Log.Warn($"{USBPrefix} Null device bus Id");
                return;
            }

            lock (usbDevicesSync)
            {
                // The duplicate check covers the available and blocked lists but not the unbound
                // list. The device is normally removed from the unbound list right after this
                // call. SingleOrDefault throws if two entries share the bus id.
                var existingDevice = usbDevices.Union(blockedUsbDevices).Where((d) => d.BusID == busId).SingleOrDefault();
                if (existingDevice != null)
                {
                    Log.Info($"{USBPrefix} Device {busId} already added");
                    return;
                }

                // Fixed 256-character buffers; their capacity is passed to the driver as the
                // maximum length.
                var serialNumberBuilder = new StringBuilder(256);
                var vendorNameBuilder = new StringBuilder(256);
                var productNameBuilder = new StringBuilder(256);

                NativeMethods.rx_GetSerialNumber(handle, busId, (uint)serialNumberBuilder.Capacity, serialNumberBuilder);
                NativeMethods.rx_GetVendorName(handle, busId, (uint)vendorNameBuilder.Capacity, vendorNameBuilder);
                NativeMethods.rx_GetProductName(handle, busId, (uint)productNameBuilder.Capacity, productNameBuilder);

                var usbId = NativeMethods.rx_GetDeviceID(handle, busId);
                var deviceType = NativeMethods.rx_GetDeviceType(handle, busId);
                var deviceClass = NativeMethods.rx_GetClass(handle, busId);

                var shared = false;
                // Explicit sharing of keyboards and mice happens only when not using real USB. A
                // failed share leaves the device unshared; it is still listed.
                if (!useRealUSBDevices)
                {
                    //External devices have to be shared explicitly. Built-in USB/OffchipHub device will be shared automatically by the driver.
                    if (deviceType == USBDeviceType.KeyboardMouse || deviceType == USBDeviceType.Mouse || deviceType == USBDeviceType.Keyboard)
                    {
                        Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_ShareDevice}...");
                        NativeMethods.ErrCode err = NativeMethods.rx_ShareDevice(handle, busId);
                        Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_ShareDevice} return {err} for device {busId}");
                        if (err == NativeMethods.ErrCode.ErrCode_Success)
                        {
                            shared = true;
                        }
                    }
                }

                var usbdi = new USBDeviceInfo(busId,
                                                shared,
                                                serialNumberBuilder.ToString() == NoSerialNumberString ? null : serialNumberBuilder.ToString(),
                                                vendorNameBuilder.ToString(),
                                                productNameBuilder.ToString(),
                                                usbId,
                                                deviceType,
                                                deviceClass);


                Log.Info($"{USBPrefix} Device -> {usbdi}");

                USBConnectionState stateToProcess = null;
                lock (selectedTransmitterSync)
                {
                    // Read under the lock, then used outside it; the value is a snapshot.
                    stateToProcess = states.FirstOrDefault(s => s != null);
                }

                // Selects the current target again so the new device is forwarded along with the
                // others.
                if (stateToProcess?.SelectedTransmitterCanConnect == true)
                {
                    //ForwardSharedDeviceTo() internally lock
                    ForwardSharedDeviceTo(stateToProcess.SelectedTransmitterIpAddress);
                }

                //The device is added to the available device list only if it is permitted
                //If not it is added to the blocked list, so that we can permit it later
                if (IsUsbDevicePermitted(usbdi))
                {
                    lock (selectedTransmitterSync)
                    {
                        //The device is added to the available device list only if someone has explicitly called Share for it.
                        //Otherwise it is put to unbound device list and not forwarded to anywhere.
                        //Built-in USB/OffchipHub device will be in the available device list always.
                        if (usbdi.IsShared
                            || usbdi.Type == USBDeviceType.Unknown
                            || states[(int)StatePriority.OSDState] == null
                            || states[(int)StatePriority.TransmitterState] == null)
                        {
                            // Shared, unknown-type devices, or devices added while OSD and
                            // transmitter are not both active, are listed as available.
                            usbDevices.Add(usbdi);
                        }
                        else
                        {
                            // A device that should be unbound is not listed yet. The queued unbind
                            // event later puts it in the unbound list.
                            AddManualUnbindAction(usbdi.BusID);
                        }
                    }
                }
                else
                {
                    blockedUsbDevices.Add(usbdi);
                }
            }
        }
        /// <summary>
        /// Call to add a device to the list of unbounded devices
        /// </summary>
        /// <param name="busId">The ID of the device to add</param>
        private void AddUnboundDevice(string busId)
        {
            var sig = $"{nameof(USBController)}.{nameof(AddUnboundDevice)}";
            if (string.IsNullOrWhiteSpace(busId))
            {
                Log.Warn($"{USBPrefix} bus id is null");
                return;
            }

            lock (usbDevicesSync)
            {
                // Only the unbound list is checked; the caller removes the device from the
                // available list afterwards.
                var existingDevice = unboundUsbDevices.Where((d) => d.BusID == busId).SingleOrDefault();
                if (existingDevice != null)
                {
                    Log.Info($"{USBPrefix} Device {busId} already added");
                    return;
                }

                var serialNumberBuilder = new StringBuilder(256);
                var vendorNameBuilder = new StringBuilder(256);
                var productNameBuilder = new StringBuilder(256);

                NativeMethods.rx_GetSerialNumber(handle, busId, (uint)serialNumberBuilder.Capacity, serialNumberBuilder);
                NativeMethods.rx_GetVendorName(handle, busId, (uint)vendorNameBuilder.Capacity, vendorNameBuilder);
                NativeMethods.rx_GetProductName(handle, busId, (uint)productNameBuilder.Capacity, productNameBuilder);

                var usbId = NativeMethods.rx_GetDeviceID(handle, busId);
                var deviceType = NativeMethods.rx_GetDeviceType(handle, busId);
                var deviceClass = NativeMethods.rx_GetClass(handle, busId);

                // Unbound devices are always recorded as not shared.
                var usbdi = new USBDeviceInfo(busId,
                                                false,
                                                serialNumberBuilder.ToString() == NoSerialNumberString ? null : serialNumberBuilder.ToString(),
                                                vendorNameBuilder.ToString(),
                                                productNameBuilder.ToString(),
                                                usbId,
                                                deviceType,
                                                deviceClass);


                Log.Info($"{USBPrefix} Device -> {usbdi}");

                USBConnectionState currentState = null;
                lock (selectedTransmitterSync)
                {
                    currentState = states.FirstOrDefault(s => s != null);
                }

                if (currentState?.SelectedTransmitterCanConnect == true)
                {
                    //ForwardSharedDeviceTo() internally lock
                    ForwardSharedDeviceTo(currentState.SelectedTransmitterIpAddress);
                }

                //The device is added to the available device list only if it is permitted
                //If not it is added to the blocked list, so that we can permit it later
                if (IsUsbDevicePermitted(usbdi))
                {
                    // Placement rule mirrors AddDevice. Devices that should be bound are not
                    // listed here; a bind event is queued instead, and that event adds them to the
                    // available list.
                    lock (selectedTransmitterSync)
                    {
                        //The device is added to the available device list only if someone has explicitly called Share for it.
                        //Otherwise it is put to unbound device list and not forwarded to anywhere.
                        //Built-in USB/OffchipHub device will be in the available device list always.
                        if (usbdi.IsShared
                            || usbdi.Type == USBDeviceType.Unknown
                            || states[(int)StatePriority.OSDState] == null
                            || states[(int)StatePriority.TransmitterState] == null)
                        {
                            AddManualBindAction(usbdi.BusID);
                        }
                        else
                        {
                            unboundUsbDevices.Add(usbdi);
                        }
                    }
                }
                else
                {
                    blockedUsbDevices.Add(usbdi);
                }
            }
        }
        /// <summary>
        /// Call to switch and share to the next device available
        /// </summary>
        /// <param name="deviceType">The device type to look for</param>
        private void SwitchToNextDevice(USBDeviceType deviceType)
        {
            USBDeviceInfo deviceToShareTo = null;
            lock (usbDevicesSync)
            {
                // Takes the first device of the requested type from any list, including blocked
                // ones.
                deviceToShareTo = usbDevices.Union(blockedUsbDevices).Union(unboundUsbDevices).FirstOrDefault((d) => d.Type == deviceType);
            }
            if (deviceToShareTo != null)
            {
                Log.Info($"{USBPrefix} Device of type {deviceType} found = {deviceToShareTo}");
                ShareDevice(deviceToShareTo);
            }
            else
            {
                Log.Info($"{USBPrefix} No device of type {deviceType} found");
                // When no combined keyboard-mouse device remains, a separate keyboard and a
                // separate mouse are shared instead, if present.
                if (deviceType == USBDeviceType.KeyboardMouse)
                {
                    USBDeviceInfo keyboardDevice = null;
                    USBDeviceInfo mouseDevice = null;
                    lock (usbDevicesSync)
                    {
                        keyboardDevice = usbDevices.Union(blockedUsbDevices).Union(unboundUsbDevices).FirstOrDefault((d) => d.Type == USBDeviceType.Keyboard);
                        mouseDevice = usbDevices.Union(blockedUsbDevices).Union(unboundUsbDevices).FirstOrDefault((d) => d.Type == USBDeviceType.Mouse);
                    }
                    if (keyboardDevice != null)
                    {
                        Log.Info($"{USBPrefix} Device of type {USBDeviceType.Keyboard} found = {keyboardDevice}");
                        ShareDevice(keyboardDevice);
                    }
                    if (mouseDevice != null)
                    {
                        Log.Info($"{USBPrefix} Device of type {USBDeviceType.Mouse} found = {mouseDevice}");
                        ShareDevice(mouseDevice);
                    }
                }
            }
        }
        /// <summary>
        /// Call to share the specified device
        /// </summary>
        /// <param name="device">The device to share</param>
        private void ShareDevice(USBDeviceInfo device)
        {
            lock (usbDevicesSync)
            {
                // The device is removed from the first list that holds it; the || stops at the
                // first successful removal. If it is in no list, nothing is shared.
                if (usbDevices.Remove(device) || unboundUsbDevices.Remove(device) || blockedUsbDevices.Remove(device))
                {
                    Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_ShareDevice}...");
                    NativeMethods.ErrCode err = NativeMethods.rx_ShareDevice(handle, device.BusID);
                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_ShareDevice} return {err} for device {device.BusID}");
                    if (err == NativeMethods.ErrCode.ErrCode_Success)
                    {
                        device.IsShared = true;
                    }
                    // The device is re-placed after the share attempt: blocked if not permitted,
                    // available if now shared, otherwise unbound.
                    if (IsUsbDevicePermitted(device))
                    {
                        if (device.IsShared)
                        {
                            usbDevices.Add(device);
                        }
                        else
                        {
                            unboundUsbDevices.Add(device);
                        }
                    }
                    else
                    {
                        blockedUsbDevices.Add(device);
                    }

                }
            }
        }
        /// <summary>
        /// Call to remove a device from the list of available devices
        /// </summary>
        /// <param name="busId">The ID of the device to remove</param>
        private void RemoveDevice(string busId)
        {
            var sig = $"{nameof(USBController)}.{nameof(RemoveDevice)}";
            if (string.IsNullOrWhiteSpace(busId))
            {
                Log.Warn($"{USBPrefix} Bus id is null");
                return;
            }

            lock (usbDevicesSync)
            {
                // Only the available list is searched; a bus id that is not there is a no-op.
                var deviceInfo = usbDevices.Where(d => d.BusID == busId).SingleOrDefault();
                if (deviceInfo == null)
                {
                    Log.Info($"{USBPrefix} Bus id {busId} not found");
                    return;
                }

                Log.Info($"{USBPrefix} Device found = {deviceInfo}");

                if (deviceInfo.IsShared)
                {
                    Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_UnshareDevice}...");
                    // The result of unsharing is not checked; the device is removed from the list
                    // regardless.
                    NativeMethods.rx_UnshareDevice(handle, deviceInfo.BusID);
                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_UnshareDevice} completed!");
                }

                USBConnectionState currentState = null;
                lock (selectedTransmitterSync)
                {
                    currentState = states.FirstOrDefault(s => s != null);
                }

                // Selects the current target again so the driver's forwarding reflects the device
                // change.
                if (currentState?.SelectedTransmitterCanConnect == true)
                {
                    // ForwardSharedDeviceTo() internally lock
                    ForwardSharedDeviceTo(currentState.SelectedTransmitterIpAddress);
                }

                usbDevices.Remove(deviceInfo);
                Log.Info($"{USBPrefix} Bus id {busId} removed and unshared");
            }
        }
        /// <summary>
        /// Call to remove a device from the list of available unbound devices
        /// </summary>
        /// <param name="busId">The ID of the device to remove</param>
        private void RemoveUnboundDevice(string busId)
        {
            var sig = $"{nameof(USBController)}.{nameof(RemoveUnboundDevice)}";
            if (string.IsNullOrWhiteSpace(busId))
            {
                Log.Warn($"{USBPrefix} Bus id is null");
                return;
            }

            lock (usbDevicesSync)
            {
                // Only the unbound list is searched.
                var removedDeviceInfo = unboundUsbDevices.Where(d => d.BusID == busId).SingleOrDefault();
                if (removedDeviceInfo == null)
                {
                    Log.Info($"{USBPrefix} Bus id {busId} not found");
                    return;
                }

                Log.Info($"{USBPrefix} Device found = {removedDeviceInfo}");

                if (removedDeviceInfo.IsShared)
                {
                    Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_UnshareDevice}...");
                    NativeMethods.rx_UnshareDevice(handle, removedDeviceInfo.BusID);
                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_UnshareDevice} completed!");
                }

                USBConnectionState currentState = null;
                lock (selectedTransmitterSync)
                {
                    currentState = states.FirstOrDefault(s => s != null);
                }

                if (currentState?.SelectedTransmitterCanConnect == true)
                {
                    //ForwardSharedDeviceTo() internally lock
                    ForwardSharedDeviceTo(currentState.SelectedTransmitterIpAddress);
                }

                unboundUsbDevices.Remove(removedDeviceInfo);
                Log.Info($"{USBPrefix} Bus id {busId} removed and unshared");
            }
        }
        /// <summary>
        /// Call to remove a device from the list of blocked devices
        /// </summary>
        /// <param name="busId">The ID of the device to remove</param>
        private void RemoveBlockedDevice(string busId)
        {
            var sig = $"{nameof(USBController)}.{nameof(RemoveBlockedDevice)}";
            if (string.IsNullOrWhiteSpace(busId))
            {
                Log.Warn($"{USBPrefix} Bus id is null");
                return;
            }

            lock (usbDevicesSync)
            {
                // Only the blocked list is searched.
                var removedDeviceInfo = blockedUsbDevices.Where(d => d.BusID == busId).SingleOrDefault();
                if (removedDeviceInfo == null)
                {
                    Log.Info($"{USBPrefix} Bus id {busId} not found in the blocked list - nothing to remove");
                    return;
                }

                Log.Info($"{USBPrefix} Device found = {removedDeviceInfo}");

                if (removedDeviceInfo.IsShared)
                {
                    Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_UnshareDevice}...");
                    NativeMethods.rx_UnshareDevice(handle, removedDeviceInfo.BusID);
                    Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_UnshareDevice} completed!");
                }

                USBConnectionState currentState = null;
                lock (selectedTransmitterSync)
                {
                    currentState = states.FirstOrDefault(s => s != null);
                }

                if (currentState?.SelectedTransmitterCanConnect == true)
                {
                    //ForwardSharedDeviceTo() internally lock
                    ForwardSharedDeviceTo(currentState.SelectedTransmitterIpAddress);
                }

                blockedUsbDevices.Remove(removedDeviceInfo);
                Log.Info($"{USBPrefix} Bus id {busId} removed and unshared");
            }
        }
        /// <summary>
        /// Call to forward the shared device to a specific transmitter IP address
        /// </summary>
        /// <param name="ipAddress"></param>
        private Result ForwardSharedDeviceTo(string ipAddress)
        {
            var sig = $"{nameof(USBController)}.{nameof(ForwardSharedDeviceTo)}";

            using (new IntervalWatch())
            {
                Result result = new Result(ResultValue.GenericInternalError, sig);

                // Holds usbDevicesSync around the driver call so the selection does not interleave
                // with list updates, which take the same lock.
                lock (usbDevicesSync)
                {
                    Log.Info($"{USBPrefix} Entering {NativeMethods.EntryPoint_SelectTx}");
                    // A null ipAddress detaches from all transmitters.
                    NativeMethods.ErrCode err = NativeMethods.rx_SelectTx(handle, ipAddress);
                    if (err == NativeMethods.ErrCode.ErrCode_Success)
                    {
                        Log.Info($"{USBPrefix} {NativeMethods.EntryPoint_SelectTx} return {err} ipaddress {ipAddress}");
                        result = new Result(ResultValue.Ok, sig);
                    }
                    else
                    {
                        var errorStr = $"{NativeMethods.EntryPoint_SelectTx} with handle={handle} and ipAddress={ipAddress} returned {err}";
                        Log.Error($"{USBPrefix} {NativeMethods.EntryPoint_SelectTx} return {err}");
                        result = new Result(ResultValue.GenericInternalError, nameof(ForwardSharedDeviceTo), errorStr);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Method that proccesses all events coming from the driver
        /// </summary>
        private void RxEventThreadProc()
        {
            var sig = $"{nameof(USBController)}.{nameof(RxEventThreadProc)}";
            Log.Info($"{USBPrefix} {sig} started");
            ReactiveQueueEntry<EventArgs> entry;
            var queue = receiverEventQueue;
            // Consume returns false once adding is complete and the queue is drained, which ends
            // the thread.
            while (queue.Consume(out entry))
            {
                lock (initialInactivityTimerSyncLock)
                {
                    // Pauses the inactivity timer so a long event does not count as idle time
                    // while Start is waiting.
                    initialInactivityTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
               
                var args = entry.Value;
                Log.Info($"{USBPrefix} processing event {args.GetType()}");

                if (args is UsbAddRemoveDeviceEventArgs addRemoveDeviceArgs)
                {
                    Log.Info($"{USBPrefix} Add={ addRemoveDeviceArgs.Add} IsBound={addRemoveDeviceArgs.IsBound} BusId={addRemoveDeviceArgs.BusId}");
                    
                    // Bound events (driver adds and manual binds) move the device to the available
                    // list. The add runs first, so the device is never missing from both lists at
                    // once.
                    if (addRemoveDeviceArgs.IsBound)
                    {
                        AddDevice(addRemoveDeviceArgs.BusId);
                        RemoveUnboundDevice(addRemoveDeviceArgs.BusId);
                    }
                    else if (addRemoveDeviceArgs.Add && !addRemoveDeviceArgs.IsBound)
                    {
                        AddUnboundDevice(addRemoveDeviceArgs.BusId);
                        RemoveDevice(addRemoveDeviceArgs.BusId);
                    }
                    else
                    {
                        // Removal from the driver. The shared device is captured before the lists
                        // are cleared so a replacement of the same type can be shared afterwards.
                        USBDeviceInfo removedDevice = null;
                        lock (usbDevicesSync)
                        {
                           removedDevice = usbDevices.Union(blockedUsbDevices).Where((d) => d.IsShared && d.BusID == addRemoveDeviceArgs.BusId).FirstOrDefault();
                        }

                        // The device may be in any list, so all three removals run; each one
                        // ignores a bus id it does not hold.
                        RemoveBlockedDevice(addRemoveDeviceArgs.BusId);
                        RemoveUnboundDevice(addRemoveDeviceArgs.BusId);
                        RemoveDevice(addRemoveDeviceArgs.BusId);

                        if (removedDevice != null && removedDevice.Type != USBDeviceType.Unknown)
                        {
                            SwitchToNextDevice(removedDevice.Type);
                        }
                    }
                }
                else if (args is UsbShareUnshareToTxEventArgs usbShareUnshareToTxEventArgs)
                {
                    Log.Info($"{USBPrefix} IsShared={usbShareUnshareToTxEventArgs.IsShared} IpAddress={usbShareUnshareToTxEventArgs.IpAddress}");
                    if (!usbShareUnshareToTxEventArgs.IsShared)
                    {
                        USBConnectionState state;
                        lock (selectedTransmitterSync)
                        {
                            state = currentState;
                        }

                        // Reselect only when the unshared address is the transmitter currently
                        // targeted and connection is allowed. Unshare events for other
                        // transmitters, or for the OSD state, are ignored.
                        bool attachedToTarget = (state != null && state.SelectedTransmitterCanConnect && (usbShareUnshareToTxEventArgs.IpAddress == state.SelectedTransmitterIpAddress));
                        if (attachedToTarget)
                        {
                            //Tx or its controller unshared at packetizer level. Notify driver so it can reshare.
                            //ForwardSharedDeviceTo() internally lock
                            ForwardSharedDeviceTo(usbShareUnshareToTxEventArgs.IpAddress);
                        }
                    }                  
                }
                else
                {
                    if (args is EventArgs<KeyCombination> keyCombination)
                    {
                        Log.Info($"{USBPrefix} HotKey pressed: {keyCombination.Value}");
                        // Raised on the event thread, so handlers must not block it for long.
                        HotKeyPressed?.Invoke(this, new EventArgs<KeyCombination>(keyCombination.Value));
                    }
                }
                lock (initialInactivityTimerSyncLock)
                {
                    // Re-arms the idle countdown after each event; this is a no-op once Start has
                    // disposed the timer.
                    initialInactivityTimer?.Change(initialInactivityTimeSpan, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private class UsbStartStopErrorEventArgs : EventArgs
        {
            public bool Start { get; set; }
            public bool Error { get; set; }
        }

        /// <summary>
        /// Flag meaning as read by RxEventThreadProc: IsBound=true binds the device; Add=true with
        /// IsBound=false unbinds it; both false removes it.
        /// </summary>
        private class UsbAddRemoveDeviceEventArgs : EventArgs
        {
            public bool Add { get; set; }
            public bool IsBound { get; set; }
            public string BusId { get; set; }
        }

        private class UsbShareUnshareToTxEventArgs : EventArgs
        {
            public bool IsShared { get; set; }
            public string IpAddress { get; set; }
        }

        #endregion
    }
}
