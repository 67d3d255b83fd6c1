/*
 * Scans the configured IPv4 addresses, IPv6 addresses and IPv4 networks for transmitter units and
 * raises progress events during the scan. RxSettingsChangedHandler swaps the stored sets under
 * operationLock. When anything changed, it stops the running scan and starts a new one.
 * MonitoringActivationChangedHandler restarts scanning when monitoring is switched on and stops it
 * when it is switched off. StartNetworkScanAsync holds the same lock for the whole scan, so
 * settings updates and further starts wait behind it, while StopNetworkScan cancels the shared
 * token source without taking the lock.
 */
using AppAndDevice;
using KVMClient;
using Nito.AsyncEx;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnionResults;
using Utilities.Internal.Shared;
using VitalSignsWriter;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class NetworkScanner : INetworkScanner
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Wraps the NetworkScanProgressChanged event; Progress&lt;T&gt; posts each report to the
        /// synchronization context captured when the constructor ran, or to the thread pool if
        /// there was none.
        /// </summary>
        private readonly IProgress<UnitIPProgressInfo> networkScanProgress;
        /// <summary>
        /// Serialises scan starts and settings swaps; Nito's AsyncLock is not reentrant, so code
        /// holding it must not call StartNetworkScanAsync.
        /// </summary>
        private readonly AsyncLock operationLock = new AsyncLock();
        private readonly ITxMonitorClient txMonitorClient;

        private HashSet<string> ipv4AddressesToScan;
        private HashSet<string> ipv6AddressesToScan;
        private HashSet<IPV4Network> ipv4NetworksToScan;
        /// <summary>
        /// Created per scan and disposed when the scan ends but not cleared, so StopNetworkScan may
        /// find a disposed source here.
        /// </summary>
        private CancellationTokenSource networkScanCancellationSource;

        public NetworkScanner(ITxMonitorClient txMonitorClient, HashSet<string> ipv4Adresses, HashSet<string> ipv6Adresses, HashSet<IPV4Network> ipv4Networks)
        {
            this.txMonitorClient = txMonitorClient;

            ipv4AddressesToScan = ipv4Adresses;
            ipv6AddressesToScan = ipv6Adresses;
            ipv4NetworksToScan = ipv4Networks;

            networkScanProgress = new Progress<UnitIPProgressInfo>(
                ipp => NetworkScanProgressChanged?.Invoke(this, new EventArgs<UnitIPProgressInfo>(ipp)));
        }

        public event EventHandler<EventArgs<UnitIPProgressInfo>> NetworkScanProgressChanged;

        public void RxSettingsChangedHandler(object sender, EventArgs<RxSettings> e)
        {
            TaskExtensions.FireAndForgetSafeAsync(UpdateScanSettingsAsync(e.Value.IPV4AddressesToScan, e.Value.IPV6AddressesToScan, e.Value.IPV4NetworksToScan), Log);
        }

        public void MonitoringActivationChangedHandler(object sender, EventArgs<bool> e)
        {
            // True restarts scanning with the current settings; false only cancels the running
            // scan.
            if (e.Value)
            {
                TaskExtensions.FireAndForgetSafeAsync(RestartNetworkScanAsync(), Log);
            }
            else
            {
                StopNetworkScan();
            }
        }

        public async Task StartNetworkScanAsync()
        {
            using (await operationLock.LockAsync().ConfigureAwait(false))
            {
                // Settings are read into locals while the lock is held, so UpdateScanSettingsAsync
                // cannot swap them while the ranges are built.
                var ipv4Addresses = ipv4AddressesToScan;
                var ipv6Adresses = ipv6AddressesToScan;
                var ipv4Networks = ipv4NetworksToScan;

                var ipv4AddressRanges = new List<IPV4AddressRange>(ipv4Networks?.Count ?? 0);
                if (!ipv4Networks.IsNullOrEmpty())
                {
                    foreach (IPV4Network ipv4Network in ipv4Networks)
                    {
                        if (IPV4Address.TryParse(ipv4Network.IPAddress, out int ipv4AsInt32))
                        {
                            int hostMask = IPV4Address.CreateHostMask(32 - ipv4Network.NetmaskBitCount);
                            int networkMask = ~hostMask;
                            int ipAddressAtStart = ipv4AsInt32 & networkMask;
                            int ipAddressAtEnd = ipv4AsInt32 & networkMask | hostMask;

                            ipv4AddressRanges.Add(new IPV4AddressRange(new IPV4Address(ipAddressAtStart), new IPV4Address(ipAddressAtEnd), hostMask));
                        }
                        else
                        {
                            // Unparsable networks are logged and skipped; the other entries are
                            // still scanned.
                            Log.Warn("range scan network address invalid: " + ipv4Network.IPAddress);
                        }
                    }
                }
                IPAddressesEnumerableWrapper ipAddresses = new IPAddressesEnumerableWrapper(ipv4Addresses, ipv6Adresses, ipv4AddressRanges);
                if (ipAddresses.UsableAddressCount > 0)
                {
                    using (networkScanCancellationSource = new CancellationTokenSource())
                    {
                        try
                        {
                            // Awaited while operationLock is held, so the lock is released only
                            // when the scan completes, fails or is cancelled.
                            await UnitAccess.Instance.ScanAddressRangeAsync(new List<string>() {UnitURN.Extio3Tx},
                                    ipAddresses,
                                    networkScanCancellationSource.Token,
                                    TimeSpan.FromSeconds(15), 32,
                                    null, networkScanProgress);
                        }
                        catch (Exception exception) when (exception is OperationCanceledException || exception is ObjectDisposedException)
                        {
                            // Cancellation ends the scan quietly and reports (-1, -1) to
                            // listeners; any other exception propagates to the caller.
                            networkScanProgress.Report(new UnitIPProgressInfo(-1, -1));
                        }
                    }
                }
            }
        }

        public void StopNetworkScan()
        {
            try
            {
                // The field is null before the first scan, and once a scan has finished the
                // disposed source throws, which is swallowed because nothing is left to cancel.
                networkScanCancellationSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task UpdateScanSettingsAsync(HashSet<string> ipv4Adresses, HashSet<string> ipv6Adresses, HashSet<IPV4Network> ipv4Networks)
        {
            bool changed = false;
            using (await operationLock.LockAsync().ConfigureAwait(false))
            {
                if ((ipv4AddressesToScan != null || ipv4Adresses != null) && !(ipv4Adresses != null && (ipv4AddressesToScan?.SequenceEqual(ipv4Adresses) ?? false)))
                {
                    ipv4AddressesToScan = ipv4Adresses;
                    changed = true;
                }

                if ((ipv6AddressesToScan != null || ipv6Adresses != null) && !(ipv6Adresses != null && (ipv6AddressesToScan?.SequenceEqual(ipv6Adresses) ?? false)))
                {
                    ipv6AddressesToScan = ipv6Adresses;
                    changed = true;
                }

                if ((ipv4NetworksToScan != null || ipv4Networks != null) && !(ipv4Networks != null && (ipv4NetworksToScan?.SequenceEqual(ipv4Networks) ?? false)))
                {
                    ipv4NetworksToScan = ipv4Networks;
                    changed = true;
                }

                // The monitor client restart is requested only when something changed and at least
                // one of the three sets still has entries.
                if (changed && (!ipv4AddressesToScan.IsNullOrEmpty() || !ipv6AddressesToScan.IsNullOrEmpty() || !ipv4NetworksToScan.IsNullOrEmpty()))
                {
                    txMonitorClient.ImmediateRestart();
                }
            }

            // Runs after the lock is released, because StartNetworkScanAsync takes the same
            // non-reentrant lock.
            if (changed)
            {
                await RestartNetworkScanAsync().ConfigureAwait(false);
            }
        }

        private async Task RestartNetworkScanAsync()
        {
            // Cancelling first lets a running scan end and release operationLock, so the new start
            // can acquire it.
            StopNetworkScan();
            await StartNetworkScanAsync().ConfigureAwait(false);
        }
    }
}
