/*
 * Drives the USB transmit side of a native driver session: the constructor checks once whether the
 * driver is available, Start and Stop enable and disable it, and receivers are registered with it
 * by IP address. Callers report receivers as preconnected or connected, each tagged with a network
 * interface name. These two sets hold what is wanted, and UpdateRegisteredReceivers matches them
 * against a dictionary of what the driver has actually been told, registering and unregistering
 * through RegisterRx. Addresses come from the UUID-to-address service, whose change event drops
 * stale registrations before the same matching runs again. Every method takes one lock object, and
 * nested locking works because a C# lock can be taken again by the thread that holds it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;

#endregion

// ReSharper disable once CheckNamespace
namespace Solnerel.Tx
{
    /// <summary>
    ///     Controls USB interface of XDirect board
    /// </summary>
    internal class UsbXmslController : IDisposable
    {
        /// <summary>
        /// Prefix and message texts used to build log lines and Result messages, so every USB log
        /// entry starts with the same tag.
        /// </summary>
        private const string USBPrefix = "[USB]";
        private const string DriverNotAvailableMessage = "The driver is not available";
        private const string DriverAlreadyStartedMessage = "The driver is already started";
        private const string DriverNotStartedMessage = "The driver is not started";
        private const string DriverOperationFailedMessageFormat = "The driver operation failed with result={0}";
        private const string InstanceDisposedMessage = "This instance was disposed";
        private const string ArgumentNullOrEmptyMessageFormat = "Argument \"{0}\" is null or empty";
        private const string UuidAddressLookUpFailedMessageFormat = "Cannot find an address associated with UUID \"{0}\"";

        /// <summary>
        /// Logger named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly Log4NetExt Log =
            new Log4NetExt(log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// Records what the driver has actually been told: each key is a registered receiver and
        /// its interface, and each value is the address passed to the native register call. It
        /// changes only after a successful native call, and Stop clears it wholesale.
        /// </summary>
        private readonly Dictionary<UUIDWithNetInterfaceName, IPAddressEx> registeredReceiverAddressByUuid =
            new Dictionary<UUIDWithNetInterfaceName, IPAddressEx>();

        /// <summary>
        /// Set once in the constructor from the native availability check. When false, every
        /// checked operation returns NotAvailable instead of calling the driver.
        /// </summary>
        private readonly bool isDriverAvailable;
        private readonly XSession session;
        private readonly UuidAddressInterdependencyController uuidAddressInterdependencyController;
        private readonly LowLevelFrontEnd lowLevelFrontEnd;
        private bool isDisposed;
        private bool isStarted;

        /// <summary>
        /// Receivers the caller wants registered because they are preconnected. Together with the
        /// connected set, this is the wanted state that UpdateRegisteredReceivers applies.
        /// </summary>
        private readonly HashSet<UUIDWithNetInterfaceName> preconnectedReceiverUuids =
            new HashSet<UUIDWithNetInterfaceName>();

        /// <summary>
        /// Receivers the caller wants registered because they are connected. A UUID can appear here
        /// and in the preconnected set at once; the union still yields one registration per
        /// distinct pair.
        /// </summary>
        private readonly HashSet<UUIDWithNetInterfaceName> connectedReceiverUuids = new HashSet<UUIDWithNetInterfaceName>();

        /// <summary>
        /// Guards all state and every native call. The finalizer and both Dispose overloads take it
        /// too.
        /// </summary>
        private readonly object operationLock = new object();

        /// <summary>
        ///     Initializes a new instance of the <see cref="UsbXmslController" /> class.
        /// </summary>
        /// <param name="session">Driver session.</param>
        /// <param name="uuidAddressInterdependencyController">UUID-to-address look up service for USB command recipients.</param>
        /// <param name="lowLevelFrontEnd">Low level service.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="session" /> is null or empty
        ///     or
        ///     <paramref name="uuidAddressInterdependencyController" /> is <c>null</c>
        ///     or
        ///     <paramref name="lowLevelFrontEnd" /> is <c>null</c>
        /// </exception>
        public UsbXmslController(XSession session, UuidAddressInterdependencyController uuidAddressInterdependencyController,
                                 LowLevelFrontEnd lowLevelFrontEnd)
        {
            // Validation runs before any field is set or any event is subscribed, so a rejected
            // argument leaves no handler attached to the other services.
            lock (this.operationLock)
            {
                // A session whose handle is zero is rejected the same way as a null session,
                // because every native call passes this handle.
                if ((session?.Handle ?? IntPtr.Zero) == IntPtr.Zero)
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrEmptyMessageFormat, nameof(session))}.");
                    throw new ArgumentNullException(nameof(session));
                }
                if (uuidAddressInterdependencyController == null)
                {
                    Log.Error($"{USBPrefix} " +
                              $"{string.Format(ArgumentNullOrEmptyMessageFormat, nameof(uuidAddressInterdependencyController))}.");
                    throw new ArgumentNullException(nameof(uuidAddressInterdependencyController));
                }
                if (lowLevelFrontEnd == null)
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrEmptyMessageFormat, nameof(lowLevelFrontEnd))}.");
                    throw new ArgumentNullException(nameof(lowLevelFrontEnd));
                }

                this.session = session;
                this.uuidAddressInterdependencyController = uuidAddressInterdependencyController;
                this.lowLevelFrontEnd = lowLevelFrontEnd;
                // Both subscriptions are undone only by Dispose(true). Until then, the services
                // hold a reference to this instance through these handlers.
                this.lowLevelFrontEnd.HostConnectivityChanged += this.LowLevelFrontEnd_HostConnectivityChanged;
                this.uuidAddressInterdependencyController.InterdependencyChanged +=
                    this.UuidAddressInterdependencyController_InterdependencyChanged;

                // IntervalWatch times the native call and uses a one-second warning limit. The
                // same wrapper is used around every native call in this class.
                using (var intervalWatch = new IntervalWatch($"{USBPrefix} Xmsl_TxUsb_IsAvailable",
                                                             warningLimit: TimeSpan.FromSeconds(1)))
                {
                    this.isDriverAvailable = NativeMethods.Xmsl_TxUsb_IsAvailable();
                }
                // An unavailable driver does not stop construction; it only makes later operations
                // return NotAvailable.
                if (!this.isDriverAvailable)
                {
                    Log.Warn($"{USBPrefix} {DriverNotAvailableMessage}.");
                }
            }
        }

        /// <summary>
        ///     Finalizes an instance of the <see cref="UsbXmslController" /> class.
        /// </summary>
        ~UsbXmslController()
        {
            // Runs Dispose(false): the event handlers are left attached, but Stop is still
            // attempted.
            lock (this.operationLock)
            {
                Log.Debug($"{USBPrefix} Finalizing {nameof(UsbXmslController)}.");
                this.Dispose(false);
            }
        }

        /// <summary>
        ///     Occurs when host connectivity was changed
        /// </summary>
        public event EventHandler<XMSLUsbHostConnectedEventArgs> HostConnectivityChanged;

        /// <summary>
        ///     Starts USB communication.
        /// </summary>
        /// <returns>
        ///     Returns <see cref="ResultValue.OK" /> if the processing was successful
        ///     or error result if otherwise.
        /// </returns>
        public Result Start()
        {
            // Start requires the driver to be available and not yet started, which is why the
            // condition check is called with its start-state flag set to false.
            lock (this.operationLock)
            {
                const string location = "UsbXmslController.Start";
                var checkedResult = this.CheckDriverCondition(location, false);
                if (!checkedResult)
                {
                    return checkedResult;
                }
                LowLevelReturnCode result;
                using (var intervalWatch = new IntervalWatch($"{USBPrefix} Xmsl_TxUsb_Enable",
                                                             warningLimit: TimeSpan.FromSeconds(1)))
                {
                    result = NativeMethods.Xmsl_TxUsb_Enable(this.session.Handle);
                }
                // isStarted is set only on an OK native result, so a failed enable can be retried
                // with another Start call.
                if (result == LowLevelReturnCode.OK)
                {
                    this.isStarted = true;
                    return new Result(ResultValue.OK, location);
                }
                Log.Error($"{USBPrefix} {string.Format(DriverOperationFailedMessageFormat, result)}.");
                return new Result(ResultValue.OperationFailed, location, string.Format(DriverOperationFailedMessageFormat, result));
            }
        }

        /// <summary>
        ///     Stops USB communication (but does not release resources: recipients list is cleared).
        ///     In order to release resources call <see cref="Dispose" />.
        /// </summary>
        /// <returns>
        ///     Returns <see cref="ResultValue.OK" /> if the processing was successful
        ///     or error result if otherwise.
        /// </returns>
        public Result Stop()
        {
            // Stop requires a started driver. Called on a stopped instance, it returns
            // InvalidOperation and clears nothing.
            lock (this.operationLock)
            {
                const string location = "UsbXmslController.Stop";
                var checkedResult = this.CheckDriverCondition(location);
                if (!checkedResult)
                {
                    return checkedResult;
                }
                using (var intervalWatch = new IntervalWatch($"{USBPrefix} Xmsl_TxUsb_Disable",
                                                             warningLimit: TimeSpan.FromSeconds(1)))
                {
                    // The native disable result is not checked; the instance is marked stopped
                    // regardless.
                    NativeMethods.Xmsl_TxUsb_Disable(this.session.Handle);
                }
                this.isStarted = false;
                // Clearing all three collections drops every registration record without sending a
                // per-receiver unregister. After a later Start, receivers must be accepted again
                // before anything is registered.
                this.preconnectedReceiverUuids.Clear();
                this.connectedReceiverUuids.Clear();
                this.registeredReceiverAddressByUuid.Clear();
                return new Result(ResultValue.OK, location);
            }
        }

        /// <summary>
        /// Records a receiver as preconnected on the given interface, moving any earlier interface
        /// for the same UUID onto the new one. For example, if connected holds (A, eth0) and this
        /// is called with (A, eth1), connected becomes (A, eth1), any preconnected (A, x) with x
        /// not eth1 is removed, and (A, eth1) is added to preconnected.
        /// </summary>
        public void AcceptPreconnectionToRx(string uuid, string netInterfaceName)
        {
            lock (this.operationLock)
            {
                var item = new UUIDWithNetInterfaceName(uuid, netInterfaceName);
                // Only an entry with the same UUID on another interface is replaced. An exact
                // match is already the wanted pair and is left as is.
                var older = this.connectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid && i.NetworkInterfaceName != netInterfaceName);
                if (older != null)
                {
                    Log.Debug($"{USBPrefix} AcceptPreconnectionToRx " +
                              $"connectedReceiverUuids Removing {older} Adding {item}");
                    this.connectedReceiverUuids.Remove(older);
                    this.connectedReceiverUuids.Add(item);
                }
                // Removing the old preconnected pair before adding the new one keeps a single
                // preconnected entry per UUID, since the HashSet compares both UUID and interface.
                older = this.preconnectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid && i.NetworkInterfaceName != netInterfaceName);
                if (older != null)
                {
                    Log.Debug($"{USBPrefix} AcceptPreconnectionToRx " +
                              $"preconnectedReceiverUuids Removing {older}");
                    this.preconnectedReceiverUuids.Remove(older);
                }
                Log.Debug($"{USBPrefix} AcceptPreconnectionToRx " +
                          $"preconnectedReceiverUuids Adding {item}");
                this.preconnectedReceiverUuids.Add(item);

                // Registration is deferred to the reconciliation step, so a driver that is not
                // started leaves the sets updated and the registrations pending.
                this.UpdateRegisteredReceivers();
            }
        }

        /// <summary>
        /// Mirror of AcceptPreconnectionToRx with the roles of the two sets swapped: a preconnected
        /// pair for the same UUID on another interface is moved to the new interface, and the
        /// connected set ends up with exactly the new pair for that UUID.
        /// </summary>
        public void AcceptConnectionToRx(string uuid, string netInterfaceName)
        {
            lock (this.operationLock)
            {
                var item = new UUIDWithNetInterfaceName(uuid, netInterfaceName);
                var older = this.preconnectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid && i.NetworkInterfaceName != netInterfaceName);
                if (older != null)
                {
                    Log.Debug($"{USBPrefix} AcceptConnectionToRx " +
                              $"preconnectedReceiverUuids Removing {older} Adding {item}");
                    this.preconnectedReceiverUuids.Remove(older);
                    this.preconnectedReceiverUuids.Add(item);
                }
                older = this.connectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid && i.NetworkInterfaceName != netInterfaceName);
                if (older != null)
                {
                    Log.Debug($"{USBPrefix} AcceptConnectionToRx " +
                              $"connectedReceiverUuids Removing {older}");
                    this.connectedReceiverUuids.Remove(older);
                }
                Log.Debug($"{USBPrefix} AcceptConnectionToRx " +
                          $"connectedReceiverUuids Adding {item}");
                this.connectedReceiverUuids.Add(item);

                this.UpdateRegisteredReceivers();
            }
        }

        /// <summary>
        /// Removes the first preconnected entry with this UUID, whatever its interface. If the UUID
        /// is still in the connected set, it stays registered after the reconciliation.
        /// </summary>
        public void TearDownPreconnectionFromRx(string uuid)
        {
            lock (this.operationLock)
            {
                var item = this.preconnectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid);
                if (item != null)
                {
                    Log.Debug($"{USBPrefix} TearDownPreconnectionFromRx " +
                              $"preconnectedReceiverUuids Removing {item}");
                    this.preconnectedReceiverUuids.Remove(item);
                }

                this.UpdateRegisteredReceivers();
            }
        }

        /// <summary>
        /// Removes the first connected entry with this UUID, whatever its interface, and then
        /// reconciles, which unregisters the UUID only if it is not also preconnected.
        /// </summary>
        public void TearDownConnectionFromRx(string uuid)
        {
            lock (this.operationLock)
            {
                var item = this.connectedReceiverUuids.FirstOrDefault(i => i.UUID == uuid);
                if (item != null)
                {
                    Log.Debug($"{USBPrefix} TearDownConnectionFromRx " +
                              $"connectedReceiverUuids Removing {item}");
                    this.connectedReceiverUuids.Remove(item);
                }

                this.UpdateRegisteredReceivers();
            }
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed only after Dispose(true) returns, so if disposing throws,
            // the finalizer still runs later.
            lock (this.operationLock)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources;
        ///     <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Stop must run before isDisposed is set. Otherwise its condition check would see the
            // disposed flag and throw ObjectDisposedException.
            lock (this.operationLock)
            {
                // A second call does nothing, so Dispose and the finalizer may both reach this
                // point safely.
                if (!this.isDisposed)
                {
                    if (disposing)
                    {
                        // Release the managed resources you added in this class or derived class here.
                        this.lowLevelFrontEnd.HostConnectivityChanged -= this.LowLevelFrontEnd_HostConnectivityChanged;
                        this.uuidAddressInterdependencyController.InterdependencyChanged -=
                            this.UuidAddressInterdependencyController_InterdependencyChanged;
                    }

                    // Release the native unmanaged resources you added in this class or derived class here.
                    this.Stop();
                    // After this flag is set, any method that reaches CheckDriverCondition throws
                    // ObjectDisposedException. That includes the Accept and TearDown methods
                    // whenever reconciliation has something to register or unregister.
                    this.isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Brings the driver's registrations in line with the union of both wanted sets. Pairs that
        /// are both wanted and registered are left alone, registered pairs no longer wanted are
        /// unregistered, and wanted pairs not yet registered are registered. Results of RegisterRx
        /// are ignored, so a failed or refused call leaves the dictionary unchanged and is retried
        /// on the next reconciliation.
        /// </summary>
        private void UpdateRegisteredReceivers()
        {
            lock (this.operationLock)
            {
                // Distinct pairs from both sets: (A, eth0) in both sets counts once.
                var union = this.connectedReceiverUuids.Union(this.preconnectedReceiverUuids).Distinct().ToList();
                var registered = this.registeredReceiverAddressByUuid.Keys.ToList();

                // The intersection is copied with ToList because the loop removes items from the
                // two lists it was computed from.
                foreach (var item in union.Intersect(registered).ToList())
                {
                    Log.Debug($"{USBPrefix} UpdateRegisteredReceivers Nothing to change {item}");
                    union.Remove(item);
                    registered.Remove(item);
                }
                // Unregistering runs before registering, and this order matters. If A moves from
                // eth0 to eth1, registered holds (A, eth0) and union holds (A, eth1). The disable
                // call finds the first key with UUID A, so it must run while (A, eth0) is the only
                // such key. Registering first would leave two keys for A, and the disable could
                // remove the new one.
                foreach (var item in registered)
                {
                    Log.Debug($"{USBPrefix} UpdateRegisteredReceivers Unregistering {item}");
                    // Disabling looks up the stored entry by UUID alone, so no interface name is
                    // needed here.
                    this.RegisterRx(item.UUID, string.Empty, false);
                }
                foreach (var item in union)
                {
                    Log.Debug($"{USBPrefix} UpdateRegisteredReceivers Registering {item}");
                    this.RegisterRx(item.UUID, item.NetworkInterfaceName, true);
                }
            }
        }

        /// <summary>
        /// Handles a change in the UUID-to-address mapping. It first unregisters whatever the
        /// change made stale, then reconciles, so receivers that are still wanted get registered
        /// again with their current address.
        /// </summary>
        private void UuidAddressInterdependencyController_InterdependencyChanged(
            object sender, UuidAddressInterdependencyChangedEventArgs e)
        {
            lock (this.operationLock)
            {
                Log.Debug($"{USBPrefix} " +
                          nameof(this.UuidAddressInterdependencyController_InterdependencyChanged) +
                          $"{Environment.NewLine}" +
                          $"DiscardedUUID={e.DiscardedUUID ?? "(null)"}{Environment.NewLine}" +
                          $"DiscardedAddress={e.DiscardedAddress?.ToString() ?? "(null)"}{Environment.NewLine}" +
                          $"NewPair={(e.NewPair.Item1 == null && e.NewPair.Item2 == null ? "(default)" : $"[{e.NewPair.Item1}, {e.NewPair.Item2}]")}");

                // A discarded UUID has lost its address. Disabling it uses the address stored at
                // registration, because the look-up would now fail.
                if (!string.IsNullOrWhiteSpace(e.DiscardedUUID))
                {
                    this.RegisterRx(e.DiscardedUUID, string.Empty, false);
                }
                if (e.DiscardedAddress != null)
                {
                    // The matching keys are copied with ToList before the loop, because each
                    // successful RegisterRx call removes an entry from the dictionary being
                    // queried.
                    foreach (var uuid in this.registeredReceiverAddressByUuid.Where(i => i.Value == e.DiscardedAddress)
                                             .Select(i => i.Key).ToList())
                    {
                        this.RegisterRx(uuid.UUID, string.Empty, false);
                    }
                }

                // Re-registers wanted receivers that were dropped above. The enable path looks up
                // the address again, so a UUID whose address merely changed is registered with the
                // new one.
                this.UpdateRegisteredReceivers();
            }
        }

        /// <summary>
        /// Forwards the low-level event with this instance as sender. It takes no lock, and the
        /// null-conditional invoke skips the call when nobody is subscribed.
        /// </summary>
        private void LowLevelFrontEnd_HostConnectivityChanged(object sender, XMSLUsbHostConnectedEventArgs eventArgs)
        {
            this.HostConnectivityChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Checks run in a fixed order: a disposed instance throws, an unavailable driver returns
        /// NotAvailable, and then the start state is checked. With the default flag the driver must
        /// be started; with false it must not be, which only Start uses. Callers return the result
        /// unchanged when it tests false.
        /// </summary>
        private Result CheckDriverCondition(string location, bool checkIfNotStarted = true)
        {
            lock (this.operationLock)
            {
                if (this.isDisposed)
                {
                    Log.Error($"{USBPrefix} {location} {InstanceDisposedMessage}.");
                    throw new ObjectDisposedException(nameof(UsbXmslController));
                }
                if (!this.isDriverAvailable)
                {
                    Log.Error($"{USBPrefix} {location} {DriverNotAvailableMessage}.");
                    return new Result(ResultValue.NotAvailable, location, DriverNotAvailableMessage);
                }
                if (checkIfNotStarted)
                {
                    if (!this.isStarted)
                    {
                        Log.Error($"{USBPrefix} {location} {DriverNotStartedMessage}.");
                        return new Result(ResultValue.InvalidOperation, location, DriverNotStartedMessage);
                    }
                }
                else if (this.isStarted)
                {
                    Log.Error($"{USBPrefix} {location} {DriverAlreadyStartedMessage}.");
                    return new Result(ResultValue.InvalidOperation, location, DriverAlreadyStartedMessage);
                }
                return new Result(ResultValue.OK, location);
            }
        }

        /// <summary>
        /// Sends one register or unregister command to the driver and keeps the dictionary in step
        /// with it. Enabling registers the exact (UUID, interface) pair with the looked-up address.
        /// Disabling finds the first registered entry with the UUID and sends its stored address.
        /// Redundant calls return StatusOnly without reaching the driver.
        /// </summary>
        private Result RegisterRx(string receiverUuid, string netInterfaceName, bool enable)
        {
            lock (this.operationLock)
            {
                const string location = "UsbXmslController.RegisterRx";
                // Called from reconciliation before Start, this returns InvalidOperation, so
                // nothing reaches the driver until the instance is started.
                var checkedResult = this.CheckDriverCondition(location);
                if (!checkedResult)
                {
                    return checkedResult;
                }
                if (string.IsNullOrWhiteSpace(receiverUuid))
                {
                    Log.Error($"{USBPrefix} {string.Format(ArgumentNullOrEmptyMessageFormat, nameof(receiverUuid))}.");
                    throw new ArgumentNullException(nameof(receiverUuid));
                }
                // A blank interface name only logs a warning on enable and is still passed to the
                // driver.
                if (enable && string.IsNullOrWhiteSpace(netInterfaceName))
                {
                    Log.Warn($"{USBPrefix} {string.Format(ArgumentNullOrEmptyMessageFormat, nameof(netInterfaceName))}.");
                }
                // Enabling without a known address sends nothing and leaves the dictionary
                // unchanged. Disabling needs only the stored address, so it goes ahead.
                if (!this.uuidAddressInterdependencyController.TryGetAddress(receiverUuid, out var receiverAddress) && enable)
                {
                    var message = string.Format(UuidAddressLookUpFailedMessageFormat, receiverUuid);
                    Log.Error($"{USBPrefix} {message}.");
                    return new Result(ResultValue.NotFound, location, message);
                }
                var alreadyUsed = false;
                var wasPresent = false;
                var ri = new UUIDWithNetInterfaceName(receiverUuid, netInterfaceName);
                IPAddressEx ipAddress;
                // Enable looks up the exact pair. Disable searches by UUID alone, because callers
                // pass an empty interface name when unregistering.
                if (enable)
                {
                    wasPresent = this.registeredReceiverAddressByUuid.TryGetValue(ri, out ipAddress);
                }
                else
                {
                    // With no matching entry, FirstOrDefault yields a default pair whose Key is
                    // null, which makes alreadyUsed false.
                    var kvp = this.registeredReceiverAddressByUuid.FirstOrDefault(i => i.Key.UUID == receiverUuid);
                    ri = kvp.Key;
                    alreadyUsed = ri != null;
                    ipAddress = kvp.Value;
                }
                // Enabling is skipped only when the same pair is stored with the same address. If
                // the address differs, the pair is registered again and its stored address is
                // overwritten. Disabling is skipped when no entry has the UUID.
                if ((enable && wasPresent && ipAddress == receiverAddress) || (!enable && !alreadyUsed))
                {
                    // On disable ri may be null here, so the log uses the raw UUID instead of
                    // calling ToString on it.
                    Log.Debug($"{USBPrefix} {(enable ? ri.ToString() : receiverUuid)} " +
                              $"{(enable ? "already added." : "already removed.")}");
                    return new Result(ResultValue.StatusOnly, location);
                }

                LowLevelReturnCode result;
                using (var intervalWatch = new IntervalWatch($"{USBPrefix} " +
                                                             $"{nameof(NativeMethods.Xmsl_TxUsb_RegisterRx)}" +
                                                             $"(pszRxIpAddr={(enable ? receiverAddress : ipAddress)}, " +
                                                             $"pszNetInterface={netInterfaceName}, bEnable={enable})",
                                                             warningLimit: TimeSpan.FromSeconds(1)))
                {
                    // On enable the freshly looked-up address is sent; on disable the address
                    // stored at registration is sent. Either address is turned into text by the
                    // interpolation.
                    result = NativeMethods.Xmsl_TxUsb_RegisterRx(this.session.Handle,
                                                                 $"{(enable ? receiverAddress : ipAddress)}",
                                                                 netInterfaceName,
                                                                 enable);
                }
                // The dictionary changes only on an OK result. A failed call leaves it as it was,
                // so the next reconciliation tries again.
                if (result == LowLevelReturnCode.OK)
                {
                    if (enable)
                    {
                        this.registeredReceiverAddressByUuid[ri] = receiverAddress;
                    }
                    else
                    {
                        this.registeredReceiverAddressByUuid.Remove(ri);
                    }

                    return new Result(ResultValue.OK, location);
                }

                {
                    var message = string.Format(DriverOperationFailedMessageFormat, result);
                    Log.Error($"{USBPrefix} {message}.");
                    return new Result(ResultValue.OperationFailed, location, message);
                }
            }
        }

        /// <summary>
        /// Key type that pairs a receiver UUID with a network interface name. Its equality and hash
        /// use both strings, so the same UUID on two interfaces gives two distinct keys in the sets
        /// and the dictionary.
        /// </summary>
        private class UUIDWithNetInterfaceName : IEquatable<UUIDWithNetInterfaceName>
        {
            public UUIDWithNetInterfaceName(string uuid, string networkInterfaceName)
            {
                this.UUID = uuid;
                this.NetworkInterfaceName = networkInterfaceName;
            }

            public string UUID { get; private set; }

            public string NetworkInterfaceName { get; private set; }

            /// <summary>
            /// Overloaded so that the null checks elsewhere in this class, such as comparing a
            /// found item with null, work on references and never call Equals on null.
            /// </summary>
            public static bool operator ==(UUIDWithNetInterfaceName left, UUIDWithNetInterfaceName right)
            {
                if (ReferenceEquals(left, right))
                {
                    return true;
                }
                if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                {
                    return false;
                }
                return left.Equals(right);
            }

            public static bool operator !=(UUIDWithNetInterfaceName left, UUIDWithNetInterfaceName right)
            {
                return !(left == right);
            }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as UUIDWithNetInterfaceName);
            }

            /// <summary>
            /// Equality compares both strings with ordinal string equality. Two null interface
            /// names count as equal.
            /// </summary>
            public bool Equals(UUIDWithNetInterfaceName other)
            {
                if (ReferenceEquals(other, null))
                {
                    return false;
                }

                // Optimization for a common success case.
                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // If run-time types are not exactly the same, return false.
                if (this.GetType() != other.GetType())
                {
                    return false;
                }

                return this.UUID == other.UUID && this.NetworkInterfaceName == other.NetworkInterfaceName;
            }

            /// <summary>
            /// Combines the two string hashes after shifting the UUID hash, so swapping the UUID
            /// and interface values usually changes the result. A null part counts as 0. For
            /// example, a UUID hash of 1 and a null interface give (1 &lt;&lt; 2) | (1 &gt;&gt; 30)
            /// + 0 = 4. Equal pairs always produce equal hashes, as HashSet and Dictionary require.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = this.UUID?.GetHashCode() ?? 0;
                hashCode = ((hashCode << 2) | (hashCode >> 30)) +
                           (this.NetworkInterfaceName?.GetHashCode() ?? 0);
                return hashCode;
            }

            public override string ToString()
            {
                // Compose the string.
                return $"UUID:{this.UUID} NetworkInterfaceName:{this.NetworkInterfaceName}";
            }
        }
    }
}
