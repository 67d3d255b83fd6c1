/*
 * Keeps the XMSL net channel modules that a receiver or transmitter needs in step with network,
 * VPN, transmitter-list and error events, and resets the device on a hardware malfunction. The
 * public handlers only push their event data onto the prioritized queue. The base class's consumer
 * thread then hands each entry to ProcessConsumption, which dispatches on its runtime type, so the
 * module dictionary, the network snapshot and the VPN address are only changed by the processing
 * methods it calls. Nothing is processed until FireFirstEventToInitializeObserver starts that
 * thread. Receivers hold one net channel client per transmitter uuid, transmitters a single server
 * under a fixed key, and each creation or removal can be reported to Changed observers as a (uuid,
 * address, added) tuple.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

using Solnerel.Device.XDirect;
using Solnerel.Device.Interfaces;
using Utilities.Device;
using AppAndDevice;
using Utilities.Internal.Shared;
using Solnerel.Types;
using NLog;
using ServiceStack;

namespace Solnerel.Device
{
    /// <summary>
    /// This class manages network channels used for low level communication between a receiver and transmitter.
    /// XMSL needs such channels for its internal mechanisms and low level synchronization.
    /// The receiver creates net channel clients, one for each transmitter; the transmitter creates a single net channel server.
    ///
    /// This controller also receives XMSL hardware malfunction events and notifies about them.
    /// This allows the classes subscribing to the event to manage the device in case of such event.
    /// This class also receives XMSL module errors and triggers the destruction and re-creation of the involved module.
    /// </summary>
    public class CriticalModuleController : ControllerBase<EventArgs<(string uuid, string address, bool added)>, CriticalModulePriority, object>, ICriticalModuleController, ICriticalModuleControllerEvents
    {
        /// <summary>
        /// Dictionary key for the transmitter's single net channel server; it is also passed to the
        /// Tx error module when that module must destroy its clients.
        /// </summary>
        const string ServerTxUuid = "ServerUuid";

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        private readonly DetailedDeviceType detailedDeviceType;
        private readonly XSession session;
        private readonly IErrorModule errorModule;
        private readonly ILowLevelFrontEndClient lowLevelFrontEndAction;
        /// <summary>
        /// Net modules created here, keyed by transmitter uuid on a receiver or by ServerTxUuid on
        /// a transmitter; an entry is only added for a module whose Create returned eXMSL_OK.
        /// </summary>
        private readonly Dictionary<string, IXModule> dedicatedNetModulesByUuid;
        /// <summary>
        /// Last network snapshot from NetworkChangedHandler; it is null until the first one has
        /// been processed, which the ?. checks below allow for.
        /// </summary>
        private CompleteEthernetInterface completeEthernetInterface;
        /// <summary>
        /// Last VPN source address seen; when it is not blank it replaces the Ethernet address as
        /// the local interface of new net clients.
        /// </summary>
        private string latestVpnSourceAddress;

        /// <summary>
        /// Raised just before CompleteHardwareMalfunctionOccured, with the same event args; see
        /// ProcessHardwareMalfunction.
        /// </summary>
        public event EventHandler<EventArgs> RegisterInterestHardwareMalfunctionOccured;
        public event EventHandler<EventArgs> CompleteHardwareMalfunctionOccured;

        public CriticalModuleController(DetailedDeviceType detailedDeviceType, XSession session, IErrorModule errorModule, ILowLevelFrontEndClient lowLevelFrontEndAction)
            : base(new CriticalModuleQueue<object>())
        {
            this.detailedDeviceType = detailedDeviceType;
            // This is only an initial size: 1 for the single transmitter server, 23 on a receiver,
            // 0 otherwise. The dictionary still grows beyond it.
            var capacity = this.detailedDeviceType.IsTransmitter() ? 1 : this.detailedDeviceType.IsReceiver() ? 23 : 0;
            this.dedicatedNetModulesByUuid = new Dictionary<string, IXModule>(capacity);
            this.session = session;
            this.errorModule = errorModule;
            this.lowLevelFrontEndAction = lowLevelFrontEndAction;
        }

        protected override string ControllerTag => "[CriticalModule]";

        /// <summary>
        /// The address is queued as a plain string, which ProcessConsumption routes to
        /// ProcessVpnChange; a null or blank value means the VPN is gone.
        /// </summary>
        public void VpnConnectionChangedHandler(object sender, EventArgs<string> e) => this.EnqueueItem(e.Value, CriticalModulePriority.VpnStatus);

        /// <summary>
        /// Only XMSLModuleReturnCodeEventArgs are queued and any other args are dropped. The two
        /// FailSecure codes get their own priorities; every other code gets Failure.
        /// </summary>
        public void StoppedOnFailureHandler(object sender, EventArgs e)
        {
            if (e is XMSLModuleReturnCodeEventArgs xMSLModuleReturnCodeEventArgs)
            {
                switch (xMSLModuleReturnCodeEventArgs.ReturnCode)
                {
                    case LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_ERROR:
                        this.EnqueueItem(xMSLModuleReturnCodeEventArgs, CriticalModulePriority.FailSecureLink);
                        break;
                    case LowLevelReturnCode.eXMSL_FAILSECURE_LINK_ERROR:
                        this.EnqueueItem(xMSLModuleReturnCodeEventArgs, CriticalModulePriority.FailSecureSession);
                        break;
                    default:
                        this.EnqueueItem(xMSLModuleReturnCodeEventArgs, CriticalModulePriority.Failure);
                        break;
                }
            }
        }

        /// <summary>
        /// Only the CompleteEthernetInterface inside the args is queued, so ProcessConsumption
        /// matches on the snapshot itself.
        /// </summary>
        public void NetworkChangedHandler(object sender, EventArgs e) => this.EnqueueItem((e as EventArgs<CompleteEthernetInterface>).Value, CriticalModulePriority.NetworkStatus);

        /// <summary>
        /// The args are queued unchanged. ProcessConsumption accepts a
        /// NotifyCollectionChangedEventArgs, or an item-changed EventArgs whose item is a
        /// SecureUnitSnapshot with an ItemUpdateType context; any other type only produces a
        /// warning.
        /// </summary>
        public void TransmittersCollectionChangedHandler(object sender, EventArgs e) => this.EnqueueItem(e, CriticalModulePriority.TxMonitor);

        public void HardwareMalfunctionOccuredHandler(object sender, EventArgs e) => this.EnqueueItem(e as XMSLHardwareMalfunctionEventArgs, CriticalModulePriority.HardwareMalfunction);

        /// <summary>
        /// Runs on the base class's consumer thread, which takes entries off the queue one at a
        /// time.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            // Publishes the queue length, measured after this entry was taken off, as a diagnostic
            // value.
            WriterAccess.Instance.AddOrUpdate("Controller.CriticalModuleController.QueueCount", this.Queue.Count);

            switch (entry.Value)
            {
                case string vpnAddress:
                    this.ProcessVpnChange(vpnAddress);
                    break;
                case XMSLModuleReturnCodeEventArgs returnCode:
                    this.ProcessReturnCode(returnCode);
                    break;
                case CompleteEthernetInterface complete:
                    this.ProcessNetworkChange(complete);
                    break;
                case NotifyCollectionChangedEventArgs notifyCollectionChanged:
                    this.ProcessTransmittersCollectionChange(notifyCollectionChanged);
                    break;
                // Both conditions must hold; an item-changed event for any other item or context
                // type falls through to the default warning.
                case EventArgs<(IObservableItem item, object context)> observableItemChanged
                    when observableItemChanged.Value.item is SecureUnitSnapshot secureUnitSnapshot && observableItemChanged.Value.context is ItemUpdateType itemUpdateContext:
                    this.ProcessTransmitterChange((secureUnitSnapshot, itemUpdateContext));
                    break;
                case XMSLHardwareMalfunctionEventArgs _:
                    this.ProcessHardwareMalfunction();
                    break;
                default:
                    Log.Warn($"{this.ControllerTag} Unknown action request {entry} - no processing done !");
                    break;
            }
        }

        /// <summary>
        /// Mirrors the queue count into the diagnostic store right after each enqueue.
        /// </summary>
        private void EnqueueItem(object o, CriticalModulePriority priority)
        {
            this.Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.CriticalModuleController.QueueCount", this.Queue.Count);
        }

        /// <summary>
        /// Adds a client for each new transmitter and drops the channel of each removed one,
        /// signalling observers each time. The foreach casts throw if the collection holds anything
        /// but SecureUnitSnapshot, and on a transmitter the create call only logs an error.
        /// </summary>
        private void ProcessTransmittersCollectionChange(NotifyCollectionChangedEventArgs arg)
        {
            if (arg.NewItems != null)
            {
                foreach (SecureUnitSnapshot addedSecureUnit in arg.NewItems)
                {
                    _ = this.CreateAddDedicatedNetChannelClient(addedSecureUnit.Uuid, addedSecureUnit.IPAddressToUse, true);
                }
            }

            if (arg.OldItems != null)
            {
                foreach (SecureUnitSnapshot removedSecureUnit in arg.OldItems)
                {
                    _ = this.DestroyRemoveDedicatedNetChannel(removedSecureUnit.Uuid, true);
                }
            }
        }

        /// <summary>
        /// Tears down every dedicated module; after that, only a transmitter rebuilds its server on
        /// the given address. A receiver gets its clients back later from ProcessTransmitterChange,
        /// which creates any missing client.
        /// </summary>
        private void NetworkStatusRestarted(string ipAddress)
        {
            this.DestroyAndClearAllDedicatedNetModules();

            if (this.detailedDeviceType.IsTransmitter())
                _ = this.CreateAddDedicatedNetChannelServer(ipAddress);
        }

        /// <summary>
        /// There are three cases: session failures destroy the affected client side, link failures
        /// rebuild every dedicated module, and any other code rebuilds only the module named by the
        /// handle.
        /// </summary>
        private void ProcessReturnCode(XMSLModuleReturnCodeEventArgs e)
        {
            Log.Debug($"{this.ControllerTag} Return code: {e.ReturnCode} for {e.ModuleHandle}");
            switch (e.ReturnCode)
            {
                case LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_ERROR:
                case LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_STOPPED:
                    if (e.ReturnCode == LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_ERROR)
                        // Method have to be called before DestroyClients because of XMSL design (already in secure state to destroy non null connections)
                        this.lowLevelFrontEndAction.IgnoreFailSecureErrors(true);

                    try
                    {
                        // Receiver receives error from errorModule
                        string uuidClientToDestroy = null;
                        // The Rx error module may not know the handle, so the fallback looks it up
                        // in the dictionary. FirstOrDefault yields a null key when no module has
                        // that handle, so the uuid can still be null.
                        if (this.errorModule is IRxErrorModule rxErrorModule)
                        {
                            uuidClientToDestroy = rxErrorModule.DetermineClientUUID(e.ModuleHandle);
                            uuidClientToDestroy ??= this.dedicatedNetModulesByUuid.FirstOrDefault(p => p.Value.Handle == e.ModuleHandle).Key;
                            rxErrorModule.DestroyClients(uuidClientToDestroy);
                        }
                        else if (this.errorModule is ITxErrorModule txErrorModule)
                        {
                            // A transmitter always addresses its clients under the fixed server
                            // key.
                            txErrorModule.RequestDestroyClients(ServerTxUuid);
                        }

                        // Only a session error on a receiver also drops the dedicated net client,
                        // and it does so without notifying observers; a stopped session leaves the
                        // dictionary entry in place.
                        if (e.ReturnCode == LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_ERROR && this.detailedDeviceType.IsReceiver())
                            _ = this.DestroyRemoveDedicatedNetChannel(uuidClientToDestroy, false);
                    }
                    finally
                    {
                        // Restores the error handling switched off above, even when destruction
                        // throws.
                        if (e.ReturnCode == LowLevelReturnCode.eXMSL_FAILSECURE_SESSION_ERROR)
                            this.lowLevelFrontEndAction.IgnoreFailSecureErrors(false);
                    }
                    break;
                case LowLevelReturnCode.eXMSL_FAILSECURE_LINK_ERROR:
                    // FailSecure errors stay ignored while everything is torn down, and the
                    // finally block switches them back on whatever happens.
                    this.lowLevelFrontEndAction.IgnoreFailSecureErrors(true);

                    try
                    {
                        // whatever the device, recreate all the dynamic xmsl netchannel clients / servers
                        // seems to work best in hot-plug
                        this.DestroyAndClearAllDedicatedNetModules();
                        this.errorModule.DestroyAll();

                        // Only a transmitter gets a module back here. On a receiver, or with no
                        // known address (an empty string), the server call returns null without
                        // creating anything.
                        _ = this.CreateAddDedicatedNetChannelServer(this.completeEthernetInterface?.CurrentEthernetInterface?.GetIPAddressToUse() ?? string.Empty);
                    }
                    finally
                    {
                        this.lowLevelFrontEndAction.IgnoreFailSecureErrors(false);
                    }
                    break;

                default:
                    // The error module destroys the failed module; then the matching dedicated net
                    // channel, if there is one, is rebuilt from its saved uuid and address.
                    this.errorModule.RequestDestroyModule(e.ModuleHandle);
                    this.RecreateDedicatedNetModule(e.ModuleHandle);
                    break;
            }
        }

        /// <summary>
        /// Acts only when the interface in use or its address differs from the stored snapshot;
        /// when nothing is stored yet, any non-null value on the new snapshot counts as a change.
        /// The new snapshot is saved first, so the methods called next read it.
        /// </summary>
        private void ProcessNetworkChange(CompleteEthernetInterface completeEthernetInterface)
        {
            var mustDestroy = this.completeEthernetInterface?.InterfaceIDInUse != completeEthernetInterface?.InterfaceIDInUse;
            var addressChange = this.completeEthernetInterface?.CurrentEthernetInterface?.GetIPAddressToUse() != completeEthernetInterface?.CurrentEthernetInterface?.GetIPAddressToUse();
            this.completeEthernetInterface = completeEthernetInterface;

            if (mustDestroy || addressChange)
            {
                this.errorModule.DestroyAll();

                // A null snapshot counts as no network and takes the else branch.
                if (this.completeEthernetInterface?.IsNetworkPresent == true)
                {
                    // Reconnect everything when eth change takes place, and exit when there is a network.
                    this.lowLevelFrontEndAction.IgnoreFailSecureErrors(false);
                    // The Ethernet address is used here even when a VPN address is stored.
                    var ipAdress = this.completeEthernetInterface.CurrentEthernetInterface.GetIPAddressToUse();
                    this.NetworkStatusRestarted(ipAdress);
                }
                else
                {
                    // When the network is down, net channel clients / servers are all destroyed and FailSecure errors are ignored
                    this.DestroyAndClearAllDedicatedNetModules();
                    this.lowLevelFrontEndAction.IgnoreFailSecureErrors(true);
                }
            }
        }

        /// <summary>
        /// A repeated address does nothing. A new one is stored even while the network is down, so
        /// later client creations use it. With a network present, the modules are rebuilt on the
        /// VPN address, or on the Ethernet address when the VPN was cleared.
        /// </summary>
        private void ProcessVpnChange(string vpnAddress)
        {
            if (this.latestVpnSourceAddress != vpnAddress)
            {
                this.latestVpnSourceAddress = vpnAddress;

                if (this.completeEthernetInterface?.IsNetworkPresent == true)
                {
                    if (string.IsNullOrWhiteSpace(vpnAddress))
                        this.NetworkStatusRestarted(this.completeEthernetInterface.CurrentEthernetInterface?.GetIPAddressToUse());
                    else
                        this.NetworkStatusRestarted(vpnAddress);
                }
            }
        }

        /// <summary>
        /// Receiver-only: keeps one transmitter's client in line with that transmitter's current
        /// address.
        /// </summary>
        private void ProcessTransmitterChange((SecureUnitSnapshot device, ItemUpdateType updateType) deviceUpdate)
        {
            if (!this.detailedDeviceType.IsReceiver())
                return;

            // Compared with false on purpose: before any network snapshot arrives the result is
            // null, and processing goes on.
            if (this.completeEthernetInterface?.IsNetworkPresent == false)
            {
                this.DestroyAndClearAllDedicatedNetModules();
                return;
            }

            var client = deviceUpdate.device.Uuid;
            var addressTypeChange = deviceUpdate.updateType.HasFlag(ItemUpdateType.Address);
            if (addressTypeChange || deviceUpdate.updateType.HasFlag(ItemUpdateType.CommonInformation))
            {
                var netClient = !addressTypeChange && this.dedicatedNetModulesByUuid.TryGetValue(client, out var nm) ? nm as XNetClient : null;
                if (addressTypeChange || (netClient != null && deviceUpdate.device?.IPAddressToUse != GetClientHost(netClient)))
                {
                    // Observers get the removal and then the new client as two separate signals.
                    this.DestroyRemoveDedicatedNetChannel(client, true);
                    // After dropping, the client is recreated in this same pass with the current
                    // transmitter address.
                    this.CreateAddDedicatedNetChannelClient(client, deviceUpdate.device?.IPAddressToUse);
                    return;
                }
            }

            // Any update for a transmitter that has no client creates one, for example after
            // NetworkStatusRestarted cleared them all.
            if (!this.dedicatedNetModulesByUuid.ContainsKey(client))
                this.CreateAddDedicatedNetChannelClient(client, deviceUpdate.device?.IPAddressToUse);
        }

        private void ProcessHardwareMalfunction()
        {
            Log.Fatal("Hardware malfunction occured. Resettings the device.");
            // The countdown starts at 1 for this method's own share, and the handlers of both
            // events get it through the same args.
            using (var countdownEvent = new CountdownEvent(1))
            {
                var e = new HardwareMalfunctionEventArgs(countdownEvent);
                this.RegisterInterestHardwareMalfunctionOccured?.Invoke(this, e);
                this.CompleteHardwareMalfunctionOccured?.Invoke(this, e);

                // Releasing this method's own count lets Wait return as soon as any counts added
                // by handlers are signalled too, or after five seconds. The Wait result is not
                // checked, so the reset runs either way, and the queue thread stays blocked
                // meanwhile.
                countdownEvent.Signal();
                countdownEvent.Wait(TimeSpan.FromSeconds(5));

                try
                {
                    // A failure to launch the reset is only logged; the method still returns
                    // normally.
                    DeviceHelper.ExecuteProcess(@"/usr/local/bin/SolvitraResetCtrl", @"-gtpc");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "[Reboot] Reset initialization failed. Reset command processing threw an exception");
                }
            }
        }

        private void DestroyAndClearAllDedicatedNetModules()
        {
            // The keys are copied first because DestroyRemoveDedicatedNetChannel removes entries,
            // and changing a Dictionary while enumerating its Keys throws. Each removal is
            // signalled.
            this.dedicatedNetModulesByUuid.Keys.ToList().ForEach(nc => this.DestroyRemoveDedicatedNetChannel(nc, true));
        }

        /// <summary>
        /// This method seeks a dedicated net module by module handle with the goal to recreate it.
        /// It's used for error recovery or reset recovery of the net channel.
        /// </summary>
        /// <param name="handle">The XMSL module handle</param>
        private void RecreateDedicatedNetModule(ulong handle)
        {
            // Destruction and rebuild are both silent, so observers get a single signal: the new
            // module's args if creation worked, otherwise the removal args. A handle that is not
            // in the dictionary does nothing.
            var destroyed = this.DestroyRemoveDedicatedNetModule(handle, false);
            if (destroyed != null)
            {
                // A receiver rebuilds the client with the host taken from its old URL. A
                // transmitter rebuilds the server on the address captured at destruction; that
                // address is empty when no interface was known, and then creation fails.
                var rebuilt = this.detailedDeviceType.IsReceiver() ? this.CreateAddDedicatedNetChannelClient(destroyed.Value.uuid, destroyed.Value.address, false)
                                                                : this.CreateAddDedicatedNetChannelServer(destroyed.Value.address, false);
                this.SignalBaseChanges(rebuilt ?? destroyed);
            }
        }

        private EventArgs<(string uuid, string address, bool added)> DestroyRemoveDedicatedNetModule(ulong handle, bool signal = true)
        {
            EventArgs<(string uuid, string address, bool added)> removed = null;
            // When several modules share a handle, only the first one found is removed.
            var item = this.dedicatedNetModulesByUuid.FirstOrDefault(m => m.Value.Handle == handle);
            // FirstOrDefault returns a default pair (null key and value) when nothing matches,
            // which is how the not-found case is detected.
            if (!item.Equals(default(KeyValuePair<string, IXModule>)))
                removed = this.DestroyRemoveDedicatedNetChannel(item.Key, signal);

            return removed;
        }

        /// <summary>
        /// Returns null for a blank or unknown uuid; otherwise it destroys the module, removes it
        /// and returns args with added set to false.
        /// </summary>
        private EventArgs<(string uuid, string address, bool added)> DestroyRemoveDedicatedNetChannel(string uuid, bool signal = true)
        {
            EventArgs<(string uuid, string address, bool added)> removed = null;
            if (!string.IsNullOrWhiteSpace(uuid) && this.dedicatedNetModulesByUuid.TryGetValue(uuid, out var netChannel))
            {
                var address = string.Empty;
                // A client reports the transmitter host from its URL and a server the current
                // interface address; with neither, the address stays empty.
                if(netChannel is XNetClient netClient)
                {
                    address = GetClientHost(netClient);
                }
                else if(this.completeEthernetInterface?.CurrentEthernetInterface != default)
                {
                    address = this.completeEthernetInterface.CurrentEthernetInterface.GetIPAddressToUse();
                }

                // The destroy result is only logged.
                var destructionResult = netChannel.Destroy();
                // Still removed in case of error
                this.dedicatedNetModulesByUuid.Remove(uuid);
                WriterAccess.Instance.Remove($"Controller.CriticalModuleController.dedicatedNetModulesByUuid.[{uuid}]");

                Log.Debug($"{this.ControllerTag}: NetServer destruction for {uuid} returned {destructionResult}");

                removed = new EventArgs<(string uuid, string address, bool added)>((uuid, address, false));
                
                if(signal)
                    this.SignalBaseChanges(removed);
            }

            return removed;
        }

        private static string GetClientHost(XNetClient netClient)
        {
            const string prefix = "rtsp://";
            const string suffix = ":3049/";
            var url = netClient.Parameters.m_szUrl ?? string.Empty;
            // The length check keeps Substring from getting a negative length.
            if (url.Length >= prefix.Length + suffix.Length && url.StartsWith(prefix, StringComparison.Ordinal) && url.EndsWith(suffix, StringComparison.Ordinal))
                return url.Substring(prefix.Length, url.Length - prefix.Length - suffix.Length);

            // Any other URL goes through Uri, and an empty or relative one makes the constructor
            // throw UriFormatException.
            return new Uri(url).Host;
        }

        /// <summary>
        /// Each failed precondition (not a receiver, blank uuid or address, client already present)
        /// logs an error and returns null. Null is also returned when Create fails; only success
        /// stores and publishes the client and, when asked, signals it.
        /// </summary>
        private EventArgs<(string uuid, string address, bool added)> CreateAddDedicatedNetChannelClient(string uuid, string address, bool signal = true)
        {
            EventArgs<(string uuid, string address, bool added)> added = null;

            if (!this.detailedDeviceType.IsReceiver())
            {
                Log.Error("NetClient is for Receivers only.");
                return added;
            }

            if (string.IsNullOrWhiteSpace(uuid))
            {
                Log.Error("Impossible to create a dedicated net client: uuid is null.");
                return added;
            }
            if (string.IsNullOrWhiteSpace(address))
            {
                Log.Error("Impossible to create a dedicated net client: address is null.");
                return added;
            }
            if (this.dedicatedNetModulesByUuid.ContainsKey(uuid))
            {
                Log.Error($"Impossible to create a dedicated net client because one already exists for {uuid}.");
                return added;
            }

            // The address family of the transmitter address decides between IPv6 and IPv4 for the
            // whole client, including which local address is used.
            var isIpv6Address = KVMClient.IPV6Address.TryParse(address, out _);
            // A stored VPN address always wins; otherwise the current interface address of the
            // same family is used.
            var rxIpAddress = string.IsNullOrWhiteSpace(this.latestVpnSourceAddress) ? isIpv6Address ? this.completeEthernetInterface?.CurrentEthernetInterface.Ipv6Address
                                                                                               : this.completeEthernetInterface?.CurrentEthernetInterface.Ipv4Address
                                                                               : this.latestVpnSourceAddress;
            // This is only logged: the client is still created with that blank interface.
            if (string.IsNullOrWhiteSpace(rxIpAddress))
                Log.Error($"Impossible to create a dedicated net client: rxIpAddress is null.");

            const int basePort = 6090;
            // The ports match those of CreateAddDedicatedNetChannelServer (base 6090, RTSP 3049,
            // net channel 8884), and GetClientHost relies on this exact URL shape.
            var netClient = new XNetClient(this.session)
            {
                Name = "NetChannel",
                Parameters =
                {
                    m_bUseIPv6 = isIpv6Address,
                    m_szUrl = "rtsp://" + address + ":3049/",
                    m_uiBasePort = basePort,
                    m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtspNetChannel,
                    m_szNetInterface = rxIpAddress,
                    m_uiNetChannelPort = 8884,
                    m_uiNetChannelOptions = NativeMethods.NetChannelClientOptions.m_bNoStreaming
                }
            };

            // The multicast address buffer is sized for the family: 8 16-bit words for IPv6, 4
            // bytes for IPv4.
            if (isIpv6Address)
                netClient.Parameters.m_auiMcastAddrIPv6 = new ushort[8];
            else
                netClient.Parameters.m_auiMcastAddr = new byte[4];

            var createResult = netClient.Create();
            Log.Debug($"{this.ControllerTag}: NetClient creation for {uuid}@{address}(rx:{rxIpAddress}) returned {createResult}");

            if (createResult == LowLevelReturnCode.eXMSL_OK)
            {
                this.dedicatedNetModulesByUuid[uuid] = netClient;
                added = new EventArgs<(string uuid, string address, bool added)>((uuid, address, true));
                WriterAccess.Instance.AddOrUpdate($"Controller.CriticalModuleController.dedicatedNetModulesByUuid.[{uuid}]", netClient.ToJson());

                if(signal)
                    this.SignalBaseChanges(added);
            }

            return added;
        }

        /// <summary>
        /// Creates a server type net channel for transmitters only.
        /// </summary>
        /// <param name="ipAddress">The tx address used as the net interface of the server</param>
        /// <returns>EventArgs if the created object was added, null otherwise</returns>
        private EventArgs<(string uuid, string address, bool added)> CreateAddDedicatedNetChannelServer(string ipAddress, bool signal = true)
        {
            // The guards below return null without logging when the device is not a transmitter, a
            // server is already stored, or the address is blank.
            EventArgs<(string uuid, string address, bool added)> added = null;

            // For transmitters only and only one net channel is simultaneously used (Server type = 1 to N allowed theoretically, but used for 1 to 1)
            if (!this.detailedDeviceType.IsTransmitter() || this.dedicatedNetModulesByUuid.ContainsKey(ServerTxUuid) || string.IsNullOrWhiteSpace(ipAddress))
                return added;

            var isIpv6Address = KVMClient.IPV6Address.TryParse(ipAddress, out _);

            const int netServerPort = 6090;
            var netServer = new XNetServer(this.session)
            {
                Name = "NetChannel",
                Parameters =
                {
                    m_eProtocol = NativeMethods.Xmsl_NetProtocol.XmslProtocol_RtspNetChannel,
                    m_uiBasePort = netServerPort,
                    m_uiRtspPort = 3049,
                    m_szPath = string.Empty,
                    m_bUseIPv6 = isIpv6Address,
                    m_uiMcastTTL = 16,
                    m_szNetInterface = ipAddress,
                    m_uiNetChannelPort = 8884,
                    m_uiNetChannelOptions = NativeMethods.NetChannelServerOptions.m_bEnableSecureNetwork |
                                            NativeMethods.NetChannelServerOptions.m_bNoStreaming
                }
            };

            if (isIpv6Address)
                netServer.Parameters.m_auiMcastAddrIPv6 = new ushort[8];
            else
                netServer.Parameters.m_auiMcastAddr = new byte[4];

            // Only eXMSL_OK stores the server; on any other code null is returned.
            var createResult = netServer.Create();
            Log.Debug($"{this.ControllerTag}: NetServer creation (tx:{ipAddress}) returned {createResult}");

            if (createResult == LowLevelReturnCode.eXMSL_OK)
            {
                this.dedicatedNetModulesByUuid[ServerTxUuid] = netServer;
                added = new EventArgs<(string uuid, string address, bool added)>((ServerTxUuid, ipAddress, true));

                if(signal)
                    this.SignalBaseChanges(added);

                WriterAccess.Instance.AddOrUpdate("Controller.CriticalModuleController.dedicatedNetModulesByUuid.[ServerUuid]", netServer);
            }

            return added;
        }
    }
}
