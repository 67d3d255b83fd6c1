/*
 * Wraps a device snapshot from KVMClient as a locally held, observable record, copying its
 * identity, connectivity and descriptive fields and, on request, a cloned context. Update compares
 * a newer snapshot with the stored values, gathers each kind of change as ItemUpdateType flags,
 * and raises ItemUpdated once per call with the combined flags. Calls that find no change still
 * raise an event with None after every fifth such call. Equals and Update both judge contexts
 * through AreContextEquivalent, which uses AreGeneralEquivalent and TemperatureChanged, so
 * equality and change detection share one idea of a context change.
 */
using Solnerel.KeepAlive;
using Solnerel.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device.Core.Shared.UrnTypeHandler;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    public sealed class SecureUnitSnapshot : IEquatable<SecureUnitSnapshot>, IDeepCloneable, IObservableItem

    {
        /// <summary>
        /// TemperatureChanged uses these two bounds to decide whether the coldest or the hottest
        /// thermometer average is nearer to its limit.
        /// </summary>
        public static readonly double MinSafeTemperature = 0;
        public static readonly double MaxSafeTemperature = 100;
        public static readonly double WarningOffset = 10;

        /// <summary>
        /// After this many Update calls in a row that find nothing changed, ItemUpdated still fires
        /// with None. Any raised event resets the counter.
        /// </summary>
        private const ulong MaxCountSinceLatestSignal = 5;
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Backing field for IsSecureLinkReady. No incoming snapshot carries this value, so Update
        /// never changes it.
        /// </summary>
        private bool isDedicatedNetModuleReady = false;
        private ulong countSinceLatestSignal = 0;

        /// <summary>
        /// A null snapshot leaves every property at its default. Without setContext, Context stays
        /// null, so SelectIpAddress returns at once and Uri keeps the value copied from the
        /// snapshot.
        /// </summary>
        internal SecureUnitSnapshot(KVMClient.UnitSnapshot snapshot, bool setContext = false)
        {
            if (snapshot == null)
            {
                return;
            }

            Urn = snapshot.Urn;
            Uuid = snapshot.Uuid;

            Uri = snapshot.UnitUri;
            IsPresent = snapshot.IsPresent;
            Responsiveness = snapshot.Responsiveness;
            UserPrivileges = snapshot.UserPrivileges;

            DeviceType = snapshot.DeviceType;
            DefaultSettings = snapshot.DefaultSettings;
            PhysicalAddress = snapshot.PhysicalAddress;
            PhysicalAddresses = snapshot.PhysicalAddresses;
            LastKnownFriendlyName = snapshot.LastKnownFriendlyName;
            DetailedDeviceType = snapshot.DetailedDeviceType;

            ProductName = snapshot.ProductName;

            if (setContext)
            {
                // The context is taken only on request, and then as a clone rather than the
                // snapshot's own instance.
                Context = snapshot.Context?.DeepClone() as Context;
            }

            // Must run after Context and Uri are assigned, because IPAddressToUse reads both. When
            // an in-use Ethernet interface yields an address, this replaces the Uri copied above.
            SelectIpAddress(Context);
        }

        /// <summary>
        /// Gives the parameterless DeepClone an empty target to fill.
        /// </summary>
        private SecureUnitSnapshot() { }

        public event EventHandler<EventArgs> ItemUpdated;

        /// <summary>
        /// The setter raises ItemUpdated with the SecureLink flag only when the value actually
        /// changes, so assigning the same value twice raises one event at most.
        /// </summary>
        public bool IsSecureLinkReady
        {
            get => isDedicatedNetModuleReady;
            set
            {
                if (value != isDedicatedNetModuleReady)
                {
                    isDedicatedNetModuleReady = value;
                    ItemUpdated?.Invoke(this, new AppAndDevice.EventArgs<ItemUpdateType>(ItemUpdateType.SecureLink));
                }
            }
        }

        /// <summary>
        /// Unique identifier
        /// </summary>
        public string Urn { get; private set; }

        public string Uuid { get; private set; }
        public bool IsPresent { get; private set; }
        public UnitUri Uri { get; private set; }
        public UnitResponsiveness Responsiveness { get; private set; }
        public UserPrivileges UserPrivileges { get; private set; }

        public DeviceType DeviceType { get; private set; }
        public Context Context { get; private set; }
        public object DefaultSettings { get; private set; }
        public string PhysicalAddress { get; private set; }
        public HashSet<string> PhysicalAddresses { get; private set; }
        public string LastKnownFriendlyName { get; private set; }
        public DetailedDeviceType DetailedDeviceType { get; private set; }

        public string ProductName { get; private set; }

        /// <summary>
        /// Takes only the first in-use Ethernet interface and falls back to the primary URI host.
        /// An IPv6 result is wrapped in brackets, so "fe80::1" becomes "[fe80::1]". Trimming first
        /// keeps a value that already has brackets from getting a second pair. When no address is
        /// found, the result is an empty string, not null.
        /// </summary>
        public string IPAddressToUse
        {
            get
            {
                string ipAddress = Context
                    ?.CommonInformation
                    ?.EthernetInterfaces
                    ?.Where(x => x?.InUse ?? false)
                    ?.FirstOrDefault()
                    ?.GetIPAddressToUse();

                if (string.IsNullOrWhiteSpace(ipAddress))
                {
                    ipAddress = Uri?.Primary?.Host;
                }

                if (IPV6Address.TryParse(ipAddress, out _))
                {
                    ipAddress = $"[{ipAddress.TrimStart('[').TrimEnd(']')}]";
                }

                return ipAddress ?? string.Empty;
            }
        }

        /// <summary>
        /// The reference check also makes two nulls equal. After it, a single null means the
        /// operands differ.
        /// </summary>
        public static bool operator ==(SecureUnitSnapshot left, SecureUnitSnapshot right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(SecureUnitSnapshot left, SecureUnitSnapshot right) => !(left == right);

        public override bool Equals(object obj) => Equals(obj as SecureUnitSnapshot);

        /// <summary>
        /// PhysicalAddresses is compared as a set, so the same addresses in another order count as
        /// equal. Contexts go through AreContextEquivalent with its flags thrown away, so contexts
        /// whose extreme temperatures differ by 0.005 or less still count as equal.
        /// </summary>
        public bool Equals(SecureUnitSnapshot other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            // Check for identical context to be sure
            return Urn == other.Urn &&
                   Uuid == other.Uuid &&
                   IsPresent == other.IsPresent &&
                   Uri == other.Uri &&
                   Responsiveness == other.Responsiveness &&
                   UserPrivileges == other.UserPrivileges &&

                   IsSecureLinkReady == other.IsSecureLinkReady &&

                   DefaultSettings == other.DefaultSettings &&
                   PhysicalAddress == other.PhysicalAddress &&
                   (PhysicalAddresses == other.PhysicalAddresses ||
                    (PhysicalAddresses != null && other.PhysicalAddresses != null && PhysicalAddresses.SetEquals(other.PhysicalAddresses))) &&
                   LastKnownFriendlyName == other.LastKnownFriendlyName &&
                   DetailedDeviceType == other.DetailedDeviceType &&
                   ProductName == other.ProductName &&

                   DeviceType == other.DeviceType &&
                   AreContextEquivalent(Context, other.Context, out _);
        }

        /// <summary>
        /// Each step shifts the running value left by two bits, folds its top two bits back in,
        /// then adds the next member's hash. For 5 the shift gives 20 before the addition.
        /// PhysicalAddresses adds only its count, so the order of its elements cannot change the
        /// hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = Urn?.GetHashCode() ?? 0;
            hashCode = (hashCode << 2 | hashCode >> 30) + IsSecureLinkReady.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (Uuid?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + IsPresent.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (Uri?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + Responsiveness.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (UserPrivileges?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (Context?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (DefaultSettings?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (PhysicalAddress?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (PhysicalAddresses?.Count ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (LastKnownFriendlyName?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + DeviceType.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + DetailedDeviceType.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (ProductName?.GetHashCode() ?? 0);

            return hashCode;
        }

        /// <summary>
        /// Returns the flags as a boxed ItemUpdateType, or null when the args are of any other
        /// type.
        /// </summary>
        public object ExtractDataFromItemUpdatedEvent(EventArgs args) => (args as AppAndDevice.EventArgs<ItemUpdateType>)?.Value;

        /// <summary>
        /// Fills the given object and returns it. Strings, flags, Uri and DefaultSettings are
        /// assigned as they are, while PhysicalAddresses, Context and UserPrivileges are
        /// deep-cloned. IsSecureLinkReady goes through its setter, so a target that already has
        /// subscribers may raise SecureLink.
        /// </summary>
        public SecureUnitSnapshot DeepClone(SecureUnitSnapshot obj)
        {
            obj.Urn = Urn;
            obj.Uuid = Uuid;
            obj.ProductName = ProductName;
            obj.DeviceType = DeviceType;
            obj.Uri = Uri;
            obj.DetailedDeviceType = DetailedDeviceType;
            obj.IsSecureLinkReady = IsSecureLinkReady;
            obj.IsPresent = IsPresent;
            obj.Responsiveness = Responsiveness;
            obj.LastKnownFriendlyName = LastKnownFriendlyName;
            obj.PhysicalAddress = PhysicalAddress;
            obj.DefaultSettings = DefaultSettings;
            obj.PhysicalAddresses = this.PhysicalAddresses?.DeepClone();
            obj.Context = Context?.DeepClone() as Context;
            obj.UserPrivileges = UserPrivileges?.DeepClone() as UserPrivileges;

            return obj;
        }

        public object DeepClone() => DeepClone(new SecureUnitSnapshot());

        /// <summary>
        /// Refreshes only the connectivity, address, privilege, type, physical-address and context
        /// fields. Urn, Uuid, ProductName, LastKnownFriendlyName, PhysicalAddress and
        /// DefaultSettings keep their constructor values. unitSnapshot must not be null.
        /// </summary>
        public void Update(KVMClient.UnitSnapshot unitSnapshot)
        {
            ItemUpdateType itemUpdateType = ItemUpdateType.None;

            // Presence and responsiveness are copied together under one Connectivity flag. A
            // change in responsiveness alone still copies both.
            if (unitSnapshot.IsPresent != IsPresent || unitSnapshot.Responsiveness != Responsiveness)
            {
                Responsiveness = unitSnapshot.Responsiveness;
                IsPresent = unitSnapshot.IsPresent;

                itemUpdateType |= ItemUpdateType.Connectivity;
            }

            if (unitSnapshot.UnitUri != Uri)
            {
                Uri = unitSnapshot.UnitUri;
                itemUpdateType |= ItemUpdateType.Address;
            }

            if (unitSnapshot.UserPrivileges != UserPrivileges)
            {
                UserPrivileges = unitSnapshot.UserPrivileges;
                itemUpdateType |= ItemUpdateType.UserPrivileges;
            }

            // DeviceType and DetailedDeviceType share the BasicInfo flag. Because the flags are
            // OR-ed, a change in both gives the same result as a change in one.
            if (DeviceType != unitSnapshot.DeviceType)
            {
                DeviceType = unitSnapshot.DeviceType;
                itemUpdateType |= ItemUpdateType.BasicInfo;
            }

            if (DetailedDeviceType != unitSnapshot.DetailedDeviceType)
            {
                DetailedDeviceType = unitSnapshot.DetailedDeviceType;
                itemUpdateType |= ItemUpdateType.BasicInfo;
            }

            // The set is replaced only when the incoming set is not null. An incoming null leaves
            // the stored set as it is, and a stored null is filled from the incoming set. The
            // stored copy is a clone of the incoming set.
            if ((PhysicalAddresses == null && unitSnapshot.PhysicalAddresses != null) ||
                (unitSnapshot.PhysicalAddresses != null && PhysicalAddresses != null && !PhysicalAddresses.SetEquals(unitSnapshot.PhysicalAddresses)))
            {
                PhysicalAddresses = unitSnapshot.PhysicalAddresses?.DeepClone();
                itemUpdateType |= ItemUpdateType.BasicInfo;
            }

            // The incoming context is passed first and its flags name only the parts that differ.
            // Unlike in the constructor, the new context is assigned without cloning, and Uri is
            // not chosen again from it.
            if (!AreContextEquivalent(unitSnapshot.Context, Context, out var outItemUpdateType))
            {
                Context = unitSnapshot.Context;
                itemUpdateType |= outItemUpdateType;
            }

            // Example: four calls with no change bring the counter to 4, and the fifth brings it
            // to 5. That fifth call then raises None and resets the counter.
            if (itemUpdateType == ItemUpdateType.None)
            {
                countSinceLatestSignal++;
            }

            // A call that finds a change raises its flags at once and also restarts the quiet-call
            // count.
            if (itemUpdateType != ItemUpdateType.None || countSinceLatestSignal == MaxCountSinceLatestSignal)
            {
                ItemUpdated?.Invoke(this, new AppAndDevice.EventArgs<ItemUpdateType>(itemUpdateType));
                countSinceLatestSignal = 0;
            }
        }

        /// <summary>
        /// Leaves Uri untouched unless some Ethernet interface is marked in use and IPAddressToUse
        /// gives a non-blank address. The rebuilt URI always uses https, and its preferred host
        /// type follows whether the chosen address parses as IPv6.
        /// </summary>
        private void SelectIpAddress(Context context)
        {
            if (context?.CommonInformation?.EthernetInterfaces?.Any(ei => ei.InUse) != true)
            {
                return;
            }

            string ipAddressToUse = IPAddressToUse;

            if (!string.IsNullOrWhiteSpace(ipAddressToUse))
            {
                bool isIpV6 = IPV6Address.TryParse(ipAddressToUse, out _);
                Uri = new UnitUri($"https://{ipAddressToUse.AddressAsHost()}")
                {
                    PreferredHostNameType = isIpV6 ? UriHostNameType.IPv6 : UriHostNameType.IPv4
                };
            }
        }

        /// <summary>
        /// Returns true only when no flag is set. When exactly one context is null, every bit of
        /// ContextMask is reported. Otherwise each section that differs adds its own flag, so
        /// several flags can appear together.
        /// </summary>
        private bool AreContextEquivalent(Context context1, Context context2, out ItemUpdateType itemUpdateType)
        {
            itemUpdateType = ItemUpdateType.None;
            if (ReferenceEquals(context1, context2))
            {
                return true;
            }

            if (context1 is null || context2 is null)
            {
                itemUpdateType = ItemUpdateType.ContextMask;
                return false;
            }

            if (context1.CommonInformation != context2.CommonInformation)
            {
                itemUpdateType |= ItemUpdateType.CommonInformation;
            }

            if (context1.TxInformation != context2.TxInformation)
            {
                itemUpdateType |= ItemUpdateType.DeviceInformation;
            }

            if (context1.CommonSettings != context2.CommonSettings)
            {
                itemUpdateType |= ItemUpdateType.CommonSettings;
            }

            if (context1.TxSettings != context2.TxSettings)
            {
                itemUpdateType |= ItemUpdateType.DeviceSettings;
            }

            if (context1.ConnectionDetails != context2.ConnectionDetails)
            {
                itemUpdateType |= ItemUpdateType.ConnectionDetails;
            }

            if (!AreGeneralEquivalent(context1.General, context2.General))
            {
                itemUpdateType |= ItemUpdateType.General;
            }

            if (TemperatureChanged(context1.Statistics, context2.Statistics))
            {
                itemUpdateType |= ItemUpdateType.Temperature;
            }

            return itemUpdateType == ItemUpdateType.None;
        }

        /// <summary>
        /// Two General objects match when all their mark values and the reboot, admin,
        /// daylight-saving and NTP flags agree. A null on only one side means they differ.
        /// </summary>
        private bool AreGeneralEquivalent(General general1, General general2)
        {
            if (ReferenceEquals(general1, general2))
            {
                return true;
            }

            if (general1 is null || general2 is null)
            {
                return false;
            }

            return general1.BootMark == general2.BootMark &&
                   general1.CommonInfoMark == general2.CommonInfoMark &&
                   general1.CommonSettingsMark == general2.CommonSettingsMark &&
                   general1.EdidSettingsMark == general2.EdidSettingsMark &&
                   general1.InfoMark == general2.InfoMark &&
                   general1.SettingsMark == general2.SettingsMark &&
                   general1.UserAccountMark == general2.UserAccountMark &&
                   general1.IsRebootPending == general2.IsRebootPending &&
                   general1.IsAdminPresent == general2.IsAdminPresent &&
                   general1.IsDaylightSavingTime == general2.IsDaylightSavingTime &&
                   general1.IsNtpSynchronized == general2.IsNtpSynchronized &&
                   general1.IsDaylightSavingTimeApplicable == general2.IsDaylightSavingTimeApplicable;
        }

        /// <summary>
        /// Returns true when the most extreme average thermometer temperature appeared, disappeared or changed.
        /// </summary>
        /// <param name="statisticSample1">The previous known statistics</param>
        /// <param name="statisticSample2">The newly obtained statistics</param>
        /// <returns>True if an update is needed or otherwise false</returns>
        private bool TemperatureChanged(StatisticSample[] statisticSample1, StatisticSample[] statisticSample2)
        {
            // Averages each thermometer by name across all samples, then returns whichever of the
            // lowest and highest averages is nearer to its safe bound. With averages 20 and 95,
            // the distances are 20 and 5, so 95 is returned. With 3 and 50, 3 is returned. On a
            // tie the highest average wins. The result is a temperature, not a distance.
            double? MostExtremeTemperature(StatisticSample[] statisticSamples)
            {
                if (statisticSamples == null || statisticSamples.Length == 0)
                {
                    return null;
                }

                // The capacity assumes about three thermometer names per sample. It only sizes the
                // dictionary in advance and does not limit it.
                var statisticsPerName = new Dictionary<string, List<double>>(statisticSamples.Length * 3);
                foreach (var sample in statisticSamples)
                {
                    // Samples without thermometer data are skipped. If no sample has any, the list
                    // below is empty and the result is null.
                    if (sample.CommonStatistics?.Thermometers == null)
                    {
                        continue;
                    }

                    foreach (var thermometer in sample.CommonStatistics.Thermometers)
                    {
                        if (!statisticsPerName.ContainsKey(thermometer.Name))
                        {
                            statisticsPerName.Add(thermometer.Name, new List<double>());
                        }

                        statisticsPerName[thermometer.Name].Add(thermometer.Temperature);
                    }
                }

                var averageMeasuresPerThermometer = statisticsPerName.Values.Select(i => i.Average()).ToList();
                if (averageMeasuresPerThermometer.Count == 0)
                {
                    return null;
                }

                double minMeasuredTemperature = averageMeasuresPerThermometer.Min();
                double maxMeasuredTemperature = averageMeasuresPerThermometer.Max();

                var minOffset = minMeasuredTemperature - MinSafeTemperature;
                var opt1 = MaxSafeTemperature - maxMeasuredTemperature;
                var maxOffset = opt1 <= minOffset ? maxMeasuredTemperature : minMeasuredTemperature;

                // A NaN here can only come from NaN readings. It is treated like having no
                // temperature at all.
                if (double.IsNaN(maxOffset))
                {
                    return null;
                }

                return maxOffset;
            }

            double? maxOffset1 = MostExtremeTemperature(statisticSample1);
            double? maxOffset2 = MostExtremeTemperature(statisticSample2);

            // A value that appears or disappears counts as a change. Otherwise two values must
            // differ by more than 0.005 to count: 40.000 and 40.004 match, while 40.000 and 40.010
            // trigger a Temperature update.
            if ((maxOffset1.HasValue && !maxOffset2.HasValue) || (!maxOffset1.HasValue && maxOffset2.HasValue))
            {
                return true;
            }

            // This is quite crude method but works on most situations
            return maxOffset1.HasValue && maxOffset2.HasValue && Math.Abs(maxOffset1.Value - maxOffset2.Value) > 0.005;
        }
    }
}
