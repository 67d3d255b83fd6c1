/*
 * Listens for UPnP device announcements and passes on those whose device type is in a fixed set of
 * URNs to a caller-supplied delegate. The client's event handler only enqueues entries into a
 * blocking queue, and one background thread drains that queue and invokes the delegate, so the
 * callback runs off the event thread. Activation creates the queue, then the thread, then the
 * client. Deactivation unsubscribes and disposes the client, completes the queue, and joins the
 * thread, which then disposes the queue itself. Dispose runs deactivation at most once.
 */
using Mono.Upnp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace KVMClient.Internal
{
    // NOTE: this implementation assumes that multiple consumers on single instance won't happen!

    internal sealed class UnitDiscoveryProviderNonWindows : IDisposable, IBackgroundUnitDiscoveryProvider
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(UnitDiscoveryProviderNonWindows));

        private Client upnpClient;
        private UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate;
        private BlockingCollection<UnitDiscoveryEntry> unitDiscoveryQueue;
        private Thread unitDiscoveryThread;
        private bool isDisposed;

        /// <summary>
        /// A null argument throws ArgumentException; the HashSet drops duplicates and matches
        /// device types exactly and case-sensitively.
        /// </summary>
        public UnitDiscoveryProviderNonWindows(IEnumerable<string> supportedUnitTypeUrns)
        {
            if (supportedUnitTypeUrns == null)
            {
                throw new ArgumentException("Valid unit type URN must be provided", "supportedUnitTypeUrn");
            }

            UnitTypeUrns = new HashSet<string>(supportedUnitTypeUrns);
        }

        /// <summary>
        /// Depends only on the client, so it is true from activation until deactivation.
        /// </summary>
        public bool BackgroundMonitoringActive { get { return upnpClient != null; } }
        public HashSet<string> UnitTypeUrns { get; private set; }

        /// <summary>
        /// Calling this again while monitoring is active reuses the queue and the thread, and
        /// because the client already exists, the new delegate is ignored.
        /// </summary>
        public void ActivateBackgroundMonitoring(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate)
        {
            if (unitDiscoveryEntryDelegate == null)
            {
                throw new ArgumentNullException(nameof(unitDiscoveryEntryDelegate));
            }

            // After deactivation the thread sets the queue to null before Join returns, so a later
            // activation builds a fresh queue.
            if (unitDiscoveryQueue == null)
            {
                unitDiscoveryQueue = new BlockingCollection<UnitDiscoveryEntry>();
            }

            if (unitDiscoveryThread == null)
            {
                unitDiscoveryThread = new Thread(new ThreadStart(() =>
                {
                    // The consuming enumerable blocks while the queue is empty and ends only after
                    // CompleteAdding once the remaining entries are drained.
                    foreach (var unitDiscoveryEntry in unitDiscoveryQueue.GetConsumingEnumerable())
                    {
                        this.unitDiscoveryEntryDelegate?.Invoke(unitDiscoveryEntry);
                    }

                    unitDiscoveryQueue.Dispose();
                    unitDiscoveryQueue = null;
                }))
                { IsBackground = true, Name = "UnitDiscovThrd" };

                unitDiscoveryThread.Start();
            }

            if (upnpClient == null)
            {
                // The delegate is stored before browsing starts, so the earliest announcements
                // already find it.
                this.unitDiscoveryEntryDelegate = unitDiscoveryEntryDelegate;
                upnpClient = new Client();
                upnpClient.DeviceAddedOrUpdated += UpnpUnitAddedOrUpdatedHandler;
                // Browsing covers all devices, and filtering by type happens in the handler.
                upnpClient.BrowseAll();
            }
        }

        public void DeactivateBackgroundMonitoring()
        {
            if (upnpClient != null)
            {
                upnpClient.DeviceAddedOrUpdated -= UpnpUnitAddedOrUpdatedHandler;
                upnpClient.Dispose();
                upnpClient = null;
            }

            // Completing the queue lets the thread deliver the entries already queued and then
            // exit.
            unitDiscoveryQueue?.CompleteAdding();

            // Join blocks the caller until those entries have been passed to the delegate.
            unitDiscoveryThread?.Join();
            unitDiscoveryThread = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// For example, "uuid:abc" or "UUID:abc" becomes "abc", while values without the prefix,
        /// including null, come back unchanged.
        /// </summary>
        private static string GetUUIDFromUDN(string uniqueDeviceName)
        {
            const string UUIDPrefix = "uuid:";

            if (!string.IsNullOrEmpty(uniqueDeviceName) &&
                uniqueDeviceName.StartsWith(UUIDPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return uniqueDeviceName.Remove(0, UUIDPrefix.Length);
            }

            return uniqueDeviceName;
        }

        private void Dispose(bool disposing)
        {
            // Guards against running deactivation twice when Dispose is called more than once.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                DeactivateBackgroundMonitoring();
            }

            isDisposed = true;
        }

        private bool TryParseUrn(string unitTypeUrn, out string unitUpnpType, out Version version)
        {
            const int UpnpUrnElementCount = 5;

            var result = false;
            unitUpnpType = string.Empty;
            version = new Version();

            if (!string.IsNullOrWhiteSpace(unitTypeUrn))
            {
                var splittedUrn = unitTypeUrn.Split(':');
                if (splittedUrn.Length == UpnpUrnElementCount)
                {
                    if (splittedUrn[0].Trim().ToLowerInvariant() == "urn" &&
                        splittedUrn[1].Trim().ToLowerInvariant() == "schemas-upnp-org" &&
                        splittedUrn[2].Trim().ToLowerInvariant() == "device")
                    {
                        unitUpnpType = splittedUrn[3].Trim();
                        if (!splittedUrn[4].Contains('.'))
                        {
                            splittedUrn[4] += ".0";
                        }

                        if (Version.TryParse(splittedUrn[4].Trim(), out version))
                        {
                            result = true;
                        }
                        else
                        {
                            Log.Warn(Log.GetCallSite(nameof(TryParseUrn)) + Log.Separator +
                                "Unable to extract version from UPnP URN \"" + unitTypeUrn + "\"");
                        }
                    }
                    else
                    {
                        Log.Warn(Log.GetCallSite(nameof(TryParseUrn)) + Log.Separator +
                            "UPnP URN doesn't begin with \"urn:schemas-upnp-org\" as expected: \"" + unitTypeUrn + "\"");
                    }
                }
            }
            else
            {
                Log.Warn(@"UPnP URN is null, empty, or filled with white spaces");
            }

            return result;
        }

        /// <summary>
        /// Uses the device's first advertised location. A device without a location is logged, a
        /// device without a UUID is dropped silently, and so is any device whose type string is not
        /// in the set.
        /// </summary>
        private void UpnpUnitAddedOrUpdatedHandler(object sender, DeviceEventArgs e)
        {
            var unitUid = GetUUIDFromUDN(e.Device.Udn);
            var unitLocation = e.Device.Locations.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(unitLocation))
            {
                if (!string.IsNullOrWhiteSpace(unitUid))
                {
                    var unitTypeUrn = e.Device.Type.ToString();
                    if (UnitTypeUrns.Contains(unitTypeUrn))
                    {
                        unitDiscoveryQueue?.Add(
                            new UnitDiscoveryEntry(unitTypeUrn, unitUid, new Uri(unitLocation)));
                    }
                }
            }
            else
            {
                Log.Warn("Unable to determine unit network location from UPNP discovery data");
            }
        }
    }
}
