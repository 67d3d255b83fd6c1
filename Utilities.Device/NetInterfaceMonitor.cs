using AppAndDevice;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Utilities.Device
{
    /// <summary>
    /// Wrapper class to monitor event on IP changes
    /// </summary>
    public class NetInterfaceMonitor
    {
        /// <summary>
        /// Network interface name of any bonding (bond0) present on the system. Not typically used as the actual IP is not set on
        /// this interface, but rather the IP is set on the actual Ethernet link that is using the bonding.
        /// </summary>
        public static readonly string BondingInterfaceName = "bond0";

        /// <summary>
        /// Indexes of the two Ethernet ports in the list of interfaces ordered by name.
        /// </summary>
        public const int IndexOfFirstInterface = 0;
        public const int IndexOfSecondInterface = 1;

        /// <summary>
        /// Network interface name of the actual Ethernet link in the bond. This is the actual interface that has the IP address
        /// for the Ethernet connection.
        /// </summary>
        public static string SlaveNetworkInterfaceName { get; private set; } = string.Empty;

        /// <summary>
        /// When Ethernet bonding is in use, the Linux kernel will create a file with the name of the slave/Ethernet interface name
        /// in use for Ethernet. In our case, we only bond eth0 (non-ILR) or eth3 (ILR).
        /// </summary>
        private const string BondingActiveSlaveInterface = "/sys/class/net/bond0/bonding/active_slave";

        // Save mark for address change event order check at step Process IP changed event.
        private Dictionary<string, int> addressChangeEventMarkerByNetInterfaceName = new Dictionary<string, int>(2);

        /// <summary>
        /// IP change event
        /// </summary>
        public event EventHandler<IPChangedEventArgs> IPChanged;

        /// <summary>
        /// Handler wrapper to deal with marker for IP change notification.
        /// </summary>
        private NativeMethods.OnIPChange netInterfaceHandler;

        /// <summary>
        /// Tracks whether the bond0 DELETE has been sent, so that bonding changes alternate between
        /// DELETE bond0 and ADD, and repeated changes do not emit duplicates.
        /// </summary>
        private bool isDeleteProcessed = false;

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Instantiate Network IP change wrapper object
        /// </summary>
        /// <param name="isBondingEnabled">Flag engages the increased NIC monitoring to Active NIC, default is False</param>
        public NetInterfaceMonitor(bool isBondingEnabled)
        {
            // The delegate is kept in a field so it stays alive while native code holds the
            // callback; a temporary delegate could be garbage collected.
            this.netInterfaceHandler = new NativeMethods.OnIPChange(OnIPChange);

            if (isBondingEnabled)
            {
                try
                {
                    // This can block for up to 5 seconds while polling for the active slave file
                    // content.
                    SlaveNetworkInterfaceName = GetInterfaceNameFromFile();
                }
                catch (FileNotFoundException)
                {
                    // This isn't supposed to ever happen as the parameter isBondingEnabled is only true when the HAL management service
                    // is running and it would have already sent Auto Connect to the Native library with the auto bond setting.
                    Log.Error("The bonding driver file is not found, it's not supposed to happen.");
                }
            }
        }

        /// <summary>
        /// Check if there is any network address (IPv4 or IPv6) assigned to the active network interfaces.
        /// </summary>
        /// <returns>
        ///     True if network address assigned to the active network interfaces
        ///     False if not
        /// </returns>
        public static bool IsAtLeastOneAddressAssigned()
        {
            // If true, at least one address is assigned.
            bool isOneAddressAssigned = false;

            // Get Interface list from LocalNetwork configuration and also DHCP if needed.
            // It contains Interface type of Ethernet and also IPv6 if configured.
            List<DeviceNetworkInterface> interfaces = DeviceNetworkSettings.GetNetworkInterfaces();

            foreach (DeviceNetworkInterface eth in interfaces)
            {
                Log.Debug("NetInterface ID: " + (eth.Ethernet?.Interface ?? "None") + ", Interface="
                + eth.InterfaceName + ", Service=" + eth.ServiceName + ", Type=" + eth.InterfaceType + ", State="
                + eth.InterfaceState + ", Connection method = " + (eth.Ethernet?.Method ?? "None") + ", IPv4=" + (eth.IPV4?.Address ?? "None"));

                // Only a ready ethernet interface with a non-loopback IPv4 address counts.
                // IPv6-only interfaces never satisfy this check.
                if (eth.InterfaceType == "ethernet" && eth.InterfaceState == "ready" && null != eth.IPV4 &&
                   !string.IsNullOrWhiteSpace(eth.IPV4.Address) && eth.IPV4.Address.Trim() != "127.0.0.1")
                {
                    isOneAddressAssigned = true;
                    break;
                }
            }

            return isOneAddressAssigned;
        }

        /// <summary>
        /// Start the monitoring of Network changes
        /// </summary>
        public void Start()
        {
            // With no subscriber, monitoring is refused, so subscribe to IPChanged before calling
            // Start.
            if (this.IPChanged != null)
            {
                // Only Start listening if any listener is hooked to the callback
                NativeMethods.StartMonitoringIPChanges(this.netInterfaceHandler);
            }
            else
            {
                throw new Exception("Must instanciate at least one callback before Starting");
            }
        }

        /// <summary>
        /// Stop the monitoring of Network changes
        /// </summary>
        public void Stop()
        {
            NativeMethods.StopMonitoringIPChanges();
        }

        /// <summary>
        /// Internal wrapper function before calling the Callback
        /// </summary>
        /// <param name="returnData">Returned value from the native library</param>
        /// <remarks>Must always be named the same way as in Dependancies.Ccontract.Native.cs</remarks>
        internal void OnIPChange(ref NativeMethods.InterfaceChangeValue returnData)
        {
            // This method can be executed from a different thread than the main thread.

            Log.Debug(nameof(NetInterfaceMonitor) + ": Data received from native lib " + returnData);

            // The handler is copied once so that a subscriber detaching on another thread cannot
            // null it between the check and the invoke.
            EventHandler<IPChangedEventArgs> callback = IPChanged;

            string ifaceName = string.Empty;
            bool isBondingEnabled = false;
            bool addLinkToBondEvent = false;

            // On bonding settings change from native lib, we will call :
            // 1. DELETE BONDING IP EVENT
            // 2. ADD SLAVE IP EVENT
            if (returnData.Operation == OperationType.BONDINGCHANGE)
            {
                try
                {
                    // The active slave file is re-read on every bonding change, which can block
                    // this callback for up to 5 seconds.
                    SlaveNetworkInterfaceName = GetInterfaceNameFromFile();
                }
                catch (FileNotFoundException)
                {
                    Log.Error("The bonding driver file is not found, it's not supposed to happen.");
                    // Without the file no event is raised, and isDeleteProcessed is left
                    // unchanged.
                    return;
                }

                // Check if new Slave NIC is IP-WAN or IP-LAN
                bool isValidSlaveNIC = !string.IsNullOrWhiteSpace(SlaveNetworkInterfaceName);

                // Add Slave Event if the previous event was the deletion of bond0 event.
                addLinkToBondEvent = isValidSlaveNIC && this.isDeleteProcessed;

                // Delete bond0 if there is no valid Slave NIC and we did not process delete event before.
                isBondingEnabled = !isValidSlaveNIC && !this.isDeleteProcessed;

                // Set the NIC Name
                ifaceName = isBondingEnabled ? BondingInterfaceName : SlaveNetworkInterfaceName;
            }
            else
            {
                ifaceName = returnData.InterfaceName;
            }

            // Set operation type from received events:
            // OnBondingConfigurationChanged we add new ip on slave or we delete the bond0 nic
            OperationType operation = addLinkToBondEvent ? OperationType.ADD : (isBondingEnabled ? OperationType.DELETE : returnData.Operation);

            // For non-ADD operations the native address is replaced by the friendly text, e.g.
            // DELETE gives "None".
            string ipAddress = GetIpAddress(operation, returnData.IPAdress);

            // Flag to indicate if the bond0 delete event was processed
            if (isBondingEnabled)
            {
                // These flags make the bonding sequence alternate. With no valid slave and no
                // prior delete, DELETE bond0 is sent. A later valid slave then gives ADD and
                // resets the flag.
                this.isDeleteProcessed = true;
            }
            else if (addLinkToBondEvent)
            {
                this.isDeleteProcessed = false;
            }

            // Process IP changed event,
            // validate eventMark for each address change event request.
            // This order can be no respected if event comes from native lib in separated thread.
            int lastEventMark;
            // The marker is keyed on the native interface name, not ifaceName, so bonding events
            // are ordered by the name the native side reported.
            if (!this.addressChangeEventMarkerByNetInterfaceName.TryGetValue(returnData.InterfaceName, out lastEventMark))
            {
                lastEventMark = -1;
            }

            // Marks must strictly increase per interface. An equal or older mark is dropped, so a
            // replayed event is ignored.
            if (returnData.eventMark > lastEventMark)
            {
                this.addressChangeEventMarkerByNetInterfaceName[returnData.InterfaceName] = returnData.eventMark;

                Log.Info("IP change notification " + "#" + returnData.eventMark + " received: "
                + ifaceName + " changed to " + ipAddress);

                if (callback != null)
                {
                    callback.Invoke(this, new IPChangedEventArgs(operation, ifaceName, ipAddress));
                }
            }
            else
            {
                // Dropped events still update no state except isDeleteProcessed, which was already
                // changed above.
                Log.Debug("IP change notification received out-of-order: last processed was #" + lastEventMark + ", "
                    + "just received #" + returnData.eventMark + ": " + ifaceName + " changed to " + ipAddress + ". Notification ignored!");
            }
        }

        /// <summary>
        /// Format IP address according to operation type.
        /// </summary>
        /// <param name="operationType">Operation put in native library were IP changed.</param>
        /// <param name="ipAddressFromData">The local interface IPV4 IP address got from data native library.</param>
        /// <returns>Returns the String value with IP address associated if exists by interface name.</returns>
        private string GetIpAddress(OperationType operationType, string ipAddressFromData)
        {
            if (operationType != OperationType.ADD)
            {
                return operationType.ToFriendlyString();
            }

            return ipAddressFromData;
        }

        /// <summary>
        /// Get the interface name using the manager file bond
        /// </summary>
        private string GetInterfaceNameFromFile()
        {
            // Use a Timer as a poor's man watcher on the file: read content of the file every N milliseconds until it's not empty.
            // This way we should not miss any file saving operation.
            if (!File.Exists(BondingActiveSlaveInterface))
            {
                // The existence check is done before polling so a missing file fails at once
                // instead of waiting the full timeout.
                throw new FileNotFoundException();
            }

            using (var timer = new PollingTimer(TimeSpan.FromMilliseconds(100)))
            {
                // If no non-empty content arrives within 5 seconds, the wait times out and
                // FileContent may be empty. Callers treat empty as no valid slave.
                timer.ResetEventFileContent.WaitOne(TimeSpan.FromSeconds(5));
                return timer.FileContent;
            }
        }

        /// <summary>
        /// Polling Timer usded to delay the reading of the bonding configuration.
        /// </summary>
        private class PollingTimer : IDisposable
        {
            /// <summary>
            /// Timer mananging polling
            /// </summary>
            private readonly System.Threading.Timer timer;

            /// <summary>
            /// Flag for dispose status
            /// </summary>
            private bool isDisposed = false;

            /// <summary>
            /// Delay between every polling
            /// </summary>
            private readonly TimeSpan timerInterval = Timeout.InfiniteTimeSpan;

            /// <summary>
            /// Stores the Bonding content
            /// </summary>
            public string FileContent { get; private set; } = string.Empty;

            /// <summary>
            /// Event notification to dependent classes
            /// </summary>
            public ManualResetEvent ResetEventFileContent { get; private set; } = new ManualResetEvent(false);

            private readonly object syncLock = new object();

            /// <summary>
            /// Instantiate PollingTimer object
            /// </summary>
            /// <param name="interval">Polling interval</param>
            public PollingTimer(TimeSpan interval)
            {
                this.timerInterval = interval;
                // The first read runs immediately, and the timer is one-shot. Each empty read
                // re-arms it through Restart, every 100 ms here.
                this.timer = new System.Threading.Timer(TimerCallback, null, TimeSpan.Zero, Timeout.InfiniteTimeSpan);
            }

            /// <summary>
            /// Class desctructor
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Protected Dispatch pattern call
            /// </summary>
            /// <param name="disposing"></param>
            protected virtual void Dispose(bool disposing)
            {
                if (this.isDisposed)
                {
                    return;
                }

                // Taking the lock waits for any in-flight callback before the timer and event are
                // disposed.
                lock (this.syncLock)
                {
                    Stop();
                    this.timer.Dispose();
                    this.ResetEventFileContent.Dispose();
                }

                this.isDisposed = true;
            }

            /// <summary>
            /// Restart polling
            /// </summary>
            private void Restart()
            {
                lock (this.syncLock)
                {
                    this.timer.Change(this.timerInterval, Timeout.InfiniteTimeSpan);
                }
            }

            /// <summary>
            /// Stop polling
            /// </summary>
            private void Stop()
            {
                lock (this.syncLock)
                {
                    this.timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }
            }

            /// <summary>
            /// Polling finction handler
            /// </summary>
            /// <param name="state"></param>
            private void TimerCallback(object state)
            {
                var lockToken = false;

                try
                {
                    // TryEnter without waiting skips a tick if Dispose holds the lock, so the
                    // callback does not block disposal or run on disposed objects.
                    Monitor.TryEnter(this.syncLock, ref lockToken);

                    if (!lockToken)
                    {
                        return;
                    }

                    // Only Environment.NewLine is removed. On Linux that is "\n", so the value is
                    // the bare interface name.
                    this.FileContent = File.ReadAllText(BondingActiveSlaveInterface).Replace(Environment.NewLine, string.Empty);

                    if (!string.IsNullOrWhiteSpace(this.FileContent))
                    {
                        // Set is only signalled for non-blank content, so the waiter wakes on a
                        // usable name or on timeout.
                        this.ResetEventFileContent.Set();
                    }
                    else
                    {
                        Restart();
                    }
                }
                catch (Exception exception)
                {
                    // ignore all exceptions by design
                    Log.Warn(exception);
                }
                finally
                {
                    if (lockToken)
                    {
                        Monitor.Exit(this.syncLock);
                    }
                }
            }
        }
    }
}
