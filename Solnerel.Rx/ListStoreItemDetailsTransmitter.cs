/*
 * Keeps a transmitter's product name, firmware version, serial number and highest measured
 * temperature. Update refreshes these from a TxUnitSnapshot and returns whether any value moved.
 * Equality tolerates a small temperature difference. DeepClone copies the four values into a new
 * instance.
 */
using System;

namespace Solnerel.Rx
{
    internal class ListStoreItemDetailsTransmitter : ListStoreItemDetails, System.IEquatable<ListStoreItemDetailsTransmitter>
    {
        public string ProductName { get; private set; } = string.Empty;
        public string FirmwareVersion { get; private set; } = string.Empty;
        /// <summary>
        /// Starts null, unlike the two strings above, which start empty, so it differs from an
        /// empty serial in Equals and Update.
        /// </summary>
        public string SerialNumber { get; private set; }
        public double HighestTemperature { get; private set; }

        #region IEquatable<> implementation

        public static bool operator ==(ListStoreItemDetailsTransmitter left, ListStoreItemDetailsTransmitter right)
        {
            if (ReferenceEquals(left, right)) return true;
            if ((object)left == null || (object)right == null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(ListStoreItemDetailsTransmitter left, ListStoreItemDetailsTransmitter right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ListStoreItemDetailsTransmitter);
        }

        public bool Equals(ListStoreItemDetailsTransmitter other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (this.GetType() != other.GetType()) return false;

            // Temperatures within 0.005 count as equal: 41.003 and 41.006 match, 41.000 and 41.010
            // do not.
            return Math.Abs(HighestTemperature - other.HighestTemperature) < 0.005 &&
                SerialNumber == other.SerialNumber &&
                ProductName == other.ProductName &&
                FirmwareVersion == other.FirmwareVersion;
        }

        public override int GetHashCode()
        {
            // Seeds with the type hash. The temperature is left out, since Equals allows a
            // tolerance on it.
            int hash = GetType().GetHashCode();
            unchecked
            {
                // When the string is null the sum is null and the ?? resets hash to 0, dropping
                // what was accumulated before it.
                hash = ((hash << 2 | hash >> 30) + SerialNumber?.GetHashCode()) ?? 0;
                hash = ((hash << 2 | hash >> 30) + FirmwareVersion?.GetHashCode()) ?? 0;
                hash = ((hash << 2 | hash >> 30) + ProductName?.GetHashCode()) ?? 0;
            }
            return hash;
        }
        #endregion

        public bool Update(TxUnitSnapshot transmitterSnapshot)
        {
            bool hasChanged = false;
            // Text fields are only touched when the snapshot carries common information; the
            // snapshot itself must be non-null, since Context is read directly here.
            if (transmitterSnapshot.Context?.CommonInformation != null)
            {
                if (SerialNumber != transmitterSnapshot.Context.CommonInformation.SerialNumber)
                {
                    SerialNumber = transmitterSnapshot.Context.CommonInformation.SerialNumber;
                    hasChanged = true;
                }
                if (ProductName != transmitterSnapshot.Context.CommonInformation.ProductName)
                {
                    ProductName = transmitterSnapshot.Context.CommonInformation.ProductName;
                    hasChanged = true;
                }
                if (FirmwareVersion != transmitterSnapshot.Context.CommonInformation.FirmwareRevision)
                {
                    FirmwareVersion = transmitterSnapshot.Context.CommonInformation.FirmwareRevision;
                    hasChanged = true;
                }
            }
            var statistics = transmitterSnapshot?.Context?.Statistics;
            if (statistics?.Length > 0)
            {
                double temperature = 0;
                // Takes the maximum over every thermometer of every statistics sample, starting
                // from 0. Readings of 38.2, 41.7 and 40.0 give 41.7, and only negative readings
                // give 0.
                foreach (var statsSample in statistics)
                {
                    if (statsSample.CommonStatistics?.Thermometers != null)
                    {
                        foreach (var therm in statsSample.CommonStatistics.Thermometers)
                        {
                            if (temperature < therm.Temperature) temperature = therm.Temperature;
                        }
                    }
                }
                // Stored only when the maximum moves by more than 0.005: with 41.703 stored, a new
                // 41.7 leaves it and reports no change. Null or empty statistics leave the
                // temperature as it was.
                if (Math.Abs(HighestTemperature - temperature) > 0.005)
                {
                    HighestTemperature = temperature;
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        #region Deep cloning implementation

        public override object DeepClone()
        {
            return this.DeepClone(new ListStoreItemDetailsTransmitter());
        }

        /// <summary>
        /// All four values are strings or a double, so copying them leaves the clone no mutable
        /// state shared with the source.
        /// </summary>
        protected ListStoreItemDetailsTransmitter DeepClone(ListStoreItemDetailsTransmitter obj)
        {
            if (obj == null) return null;

            obj.ProductName = ProductName;
            obj.FirmwareVersion = FirmwareVersion;
            obj.SerialNumber = SerialNumber;
            obj.HighestTemperature = HighestTemperature;
            return obj;
        }
        #endregion
    }
}
