/*
 * Holds the details shown for a transmitter item: identity and version fields from the device's
 * common information, plus one temperature figure taken from its statistics. Update takes a
 * snapshot and a set of update flags, refreshes only the flagged groups and returns whether any
 * value changed. Equality tolerates small temperature differences, and DeepClone copies every
 * field for event arguments.
 */
using System;
using System.Linq;
using Solnerel.Device;
using Solnerel.Rx;
using Solnerel.Types;
using FrameworkHelper;

namespace Solnerel.Rx
{
    internal class ListStoreItemDetailsTransmitter : ListStoreItemDetails, IEquatable<ListStoreItemDetailsTransmitter>
    {
        /// <summary>
        /// Bounds of the safe range; Update measures how close the coldest and hottest averages
        /// come to them.
        /// </summary>
        public static readonly double MinSafeTemperature = 0;
        public static readonly double MaxSafeTemperature = 100;
        public static readonly double OperationalTemperatureWarningMargin = 10.0;


        public string ProductName { get; private set; } = string.Empty;
        public string FirmwareVersion { get; private set; } = string.Empty;  
        public string DecoratedFirmwareVersion { get; private set; } = string.Empty;  

        /// <summary>
        /// NaN until a statistics update has produced a temperature.
        /// </summary>
        public double MostExtremeTemperature { get; private set; } = Double.NaN;

        /// <summary>
        /// Fills only the serial number, taken from the snapshot's UUID, and the product name. The
        /// other fields stay at their defaults until Update runs.
        /// </summary>
        public ListStoreItemDetailsTransmitter(SecureUnitSnapshot secureUnitSnapshot)
        {
            SerialNumber = secureUnitSnapshot.Uuid;
            ProductName = secureUnitSnapshot.ProductName;
        }

        /// <summary>
        /// Used only by DeepClone, which sets every property.
        /// </summary>
        private ListStoreItemDetailsTransmitter()
        { 
        }

        public string SerialNumber
        {
            get;  
            private set; 
        }

        public Version ApiVersion
        {
            get;  
            private set; 
        }

        public Version DeviceToDeviceApiVersion
        {
            get;  
            private set; 
        }

        public static bool operator ==(ListStoreItemDetailsTransmitter left, ListStoreItemDetailsTransmitter right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            else if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(ListStoreItemDetailsTransmitter left, ListStoreItemDetailsTransmitter right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListStoreItemDetailsTransmitter);
        }

        public bool Equals(ListStoreItemDetailsTransmitter other)
        {
            if (other == null)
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

            double thisMostExtremeTemperature = MostExtremeTemperature;
            double otherMostExtremeTemperature = other.MostExtremeTemperature;

            // A value is never equal to NaN, and two NaNs count as equal.
            if (Double.IsNaN(thisMostExtremeTemperature) != Double.IsNaN(otherMostExtremeTemperature))
            {
                return false;
            }

            // Temperatures within 0.005 of each other count as equal.
            if (!Double.IsNaN(thisMostExtremeTemperature) && Math.Abs(thisMostExtremeTemperature - otherMostExtremeTemperature) > 0.005)
            {
                return false;
            }

            return (SerialNumber == other.SerialNumber &&
                    ProductName == other.ProductName &&
                    FirmwareVersion == other.FirmwareVersion &&
                    DecoratedFirmwareVersion == other.DecoratedFirmwareVersion &&
                    ApiVersion == other.ApiVersion &&
                    DeviceToDeviceApiVersion == other.DeviceToDeviceApiVersion);
        }

        /// <summary>
        /// The temperature adds only whether it is NaN. Values that Equals treats as equal can
        /// differ slightly, so hashing the exact value would break the hash contract.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            hash = (((hash << 2) | (hash >> 30)) + SerialNumber?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + FirmwareVersion?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + DecoratedFirmwareVersion?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + (ApiVersion?.GetHashCode() ?? 0));
            hash = (((hash << 2) | (hash >> 30)) + (DeviceToDeviceApiVersion?.GetHashCode() ?? 0));
            hash = (((hash << 2) | (hash >> 30)) + ProductName?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + Double.IsNaN(MostExtremeTemperature).GetHashCode());

            return hash;
        }

        /// <summary>
        /// Each flag in snapshotUpdateType enables one group. A group whose data is missing from
        /// the snapshot leaves its fields unchanged.
        /// </summary>
        public bool Update(SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType)
        {
            bool isUpdated = false;

            CommonInformation info = transmitterSnapshot.Context?.CommonInformation;

            if (snapshotUpdateType.HasFlag(ItemUpdateType.CommonInformation) && info != null)
            {
                if (SerialNumber != info.SerialNumber)
                {
                    SerialNumber = info.SerialNumber;
                    isUpdated = true;
                }

                if (ProductName != info.ProductName)
                {
                    ProductName = info.ProductName;
                    isUpdated = true;
                }

                if (FirmwareVersion != info.FirmwareRevision)
                {
                    FirmwareVersion = info.FirmwareRevision;
                    isUpdated = true;
                }

                // With no decorated revision, the plain firmware revision is used, so this field
                // is never left behind the plain one.
                string decoratedFirmwareVersion = info.DecoratedFirmwareRevision ?? info.FirmwareRevision;
                if (DecoratedFirmwareVersion != decoratedFirmwareVersion)
                {
                    DecoratedFirmwareVersion = decoratedFirmwareVersion;
                    isUpdated = true;
                }

                // Version.TryParse yields null for text that is missing or cannot be parsed, so
                // such input clears the stored version and counts as a change if one was set.
                Version.TryParse(info.DeviceToDeviceApiVersion, out Version deviceToDeviceApiVersion);
                if (DeviceToDeviceApiVersion != deviceToDeviceApiVersion)
                {
                    DeviceToDeviceApiVersion = deviceToDeviceApiVersion;
                    isUpdated = true;
                }

                Version.TryParse(info.ApiVersion, out Version apiVersion);
                if (ApiVersion != apiVersion)
                {
                    ApiVersion = apiVersion;
                    isUpdated = true;
                }
            }

            if (snapshotUpdateType.HasFlag(ItemUpdateType.Statistics))
            {  
                StatisticSample[] samples = transmitterSnapshot?.Context?.Statistics;
                if (samples != null && samples.Length > 0)
                {
                    // Gathers every reading per thermometer name across all samples, so each name
                    // is averaged over the whole batch.
                    var temperaturesByName = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<double>>(samples.Length * 3);
                    foreach (StatisticSample sample in samples)
                    {
                        if (sample.CommonStatistics?.Thermometers != null)
                        {
                            foreach (Thermometer thermometer in sample.CommonStatistics.Thermometers)
                            {
                                if (!temperaturesByName.ContainsKey(thermometer.Name))
                                {
                                    temperaturesByName.Add(thermometer.Name, new System.Collections.Generic.List<double>());
                                }

                                temperaturesByName[thermometer.Name].Add(thermometer.Temperature);
                            }
                        }
                    }

                    if (temperaturesByName.Any())
                    {
                        var averagesByName = temperaturesByName.Values.Select(temperatures => temperatures.Average()).ToList();

                        double minAverage = averagesByName.Min();
                        double maxAverage = averagesByName.Max();

                        double minSafeMargin = minAverage - MinSafeTemperature;
                        double maxSafeMargin = MaxSafeTemperature - maxAverage;

                        // Reports whichever average lies nearer its bound. Example: averages 45
                        // and 90 give margins 45 − 0 = 45 and 100 − 90 = 10; 10 is not greater
                        // than 45, so 90 is kept. A tie also picks the hotter average.
                        double mostExtremeTemperature = (maxSafeMargin > minSafeMargin) ? minAverage : maxAverage;

                        // The first check covers a stored NaN, because any difference with NaN is
                        // NaN and fails the tolerance test. Otherwise a change under 0.005 is
                        // ignored, matching Equals.
                        if ((Double.IsNaN(MostExtremeTemperature) && !Double.IsNaN(mostExtremeTemperature)) ||
                                Math.Abs(MostExtremeTemperature - mostExtremeTemperature) > 0.005)
                        {
                            MostExtremeTemperature = mostExtremeTemperature;
                            isUpdated = true;
                        }
                    }
                }
            }

            return isUpdated;
        }

        public override object DeepClone()
        {
            return DeepClone(new ListStoreItemDetailsTransmitter());
        }

        protected virtual object DeepClone(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // All fields are strings, Version objects or a double; none is mutated in place by
            // this class, so copying the references is enough.
            if (obj is ListStoreItemDetailsTransmitter listStoreItem)
            {
                listStoreItem.ProductName = ProductName;
                listStoreItem.FirmwareVersion = FirmwareVersion;
                listStoreItem.DecoratedFirmwareVersion = DecoratedFirmwareVersion;
                listStoreItem.ApiVersion = ApiVersion;
                listStoreItem.DeviceToDeviceApiVersion = DeviceToDeviceApiVersion;
                listStoreItem.SerialNumber = SerialNumber;
                listStoreItem.MostExtremeTemperature = MostExtremeTemperature;
            }
            return obj;
        }
    }
}
