#region Using Statements

using System;
using AppAndDevice;
using Solnerel.Types;
using NLog;

#endregion

namespace Solnerel.Device
{
    /// <summary>
    /// Class used to keep the streaming parameters related to a device type (client device and uCDevice).
    /// </summary>
    public class StreamingParameters : IEquatable<StreamingParameters>
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Any argument left null means unset, so GetValueToUse falls through to the next source
        /// for it.
        /// </summary>
        public StreamingParameters(
                EncodingQualityLevel? encodingQuality = null,
                bool? encryptStream = null,
                bool? isAdvancedDisplayModeEnabled = null,
                bool? isMaxBitRateReduced = null)
        {
            EncodingQuality = encodingQuality;
            EncryptStream = encryptStream;
            IsAdvancedDisplayModeEnabled = isAdvancedDisplayModeEnabled;
            IsMaxBitRateReduced = isMaxBitRateReduced;
        }

        #region Properties

        /// <summary>
        /// Encoding quality.
        /// </summary>
        public EncodingQualityLevel? EncodingQuality
        {
            get;
        }

        /// <summary>
        /// True to encrypt the stream.
        /// </summary>
        public bool? EncryptStream
        {
            get;
        }

        /// <summary>
        /// True if the advanced display mode (decimation) is enabled.
        /// </summary>
        public bool? IsAdvancedDisplayModeEnabled
        {
            get;
        }

        /// <summary>
        /// True if the max bit rate has been reduced by the uCDevice.
        /// </summary>
        public bool? IsMaxBitRateReduced
        {
            get;
        }

        #endregion

        #region ==/!=/Equals/GetHashCode/ToString implementations

        public static bool operator ==(StreamingParameters left, StreamingParameters right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(StreamingParameters left, StreamingParameters right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as StreamingParameters);
        }

        /// <summary>
        /// A null property equals only another null; null against a value counts as a difference.
        /// </summary>
        public bool Equals(StreamingParameters other)
        {
            // If parameter is null return false:
            if ((object)other == null)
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

            // Return true if the fields match.
            // Note that the base class is not invoked because it is
            // System.Object, which defines Equals as reference equality.
            return
                    (EncodingQuality == other.EncodingQuality) &&
                    (EncryptStream == other.EncryptStream) &&
                    (IsAdvancedDisplayModeEnabled == other.IsAdvancedDisplayModeEnabled) &&
                    (IsMaxBitRateReduced == other.IsMaxBitRateReduced);
        }

        public bool Equals(StreamingParameters other, out PropertyChange differences)
        {
            // Set first so the out value is always assigned. Null, different-type and
            // same-instance cases all return with None, so only the return value tells a null
            // other apart from an equal one.
            differences = PropertyChange.None;
            // If parameter is null return false:
            if ((object)other == null)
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

            // Return true if the fields match.
            // Note that the base class is not invoked because it is
            // System.Object, which defines Equals as reference equality.
            if (EncodingQuality != other.EncodingQuality)
            {
                differences = differences | PropertyChange.EncodingQuality;
            }

            if (EncryptStream != other.EncryptStream)
            {
                differences = differences | PropertyChange.EncryptStream;
            }

            if (IsAdvancedDisplayModeEnabled != other.IsAdvancedDisplayModeEnabled)
            {
                differences = differences | PropertyChange.IsAdvancedDisplayModeEnabled;
            }

            if (IsMaxBitRateReduced != other.IsMaxBitRateReduced)
            {
                differences = differences | PropertyChange.IsMaxBitRateReduced;
            }

            // True only when no difference flag was set.
            return differences == PropertyChange.None;
        }

        public override int GetHashCode()
        {
            var hash = EncodingQuality?.GetHashCode() ?? 0;
            // The running hash is shifted left two bits with its top bits folded back in before
            // the next property is added. The ?? 0 covers the whole sum, so a null property resets
            // the hash to 0 and drops earlier contributions. For example, with EncryptStream null
            // and the other two true, the hash goes 0, then 0 + 1 = 1, then (1 << 2) + 1 = 5.
            hash = (((hash << 2) | (hash >> 30)) + EncryptStream?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + IsAdvancedDisplayModeEnabled?.GetHashCode()) ?? 0;
            hash = (((hash << 2) | (hash >> 30)) + IsMaxBitRateReduced?.GetHashCode()) ?? 0;
            return hash;
        }

        public override string ToString()
        {
            return $"Is encrypted = {EncryptStream}, Quality = {EncodingQuality}, " +
                   $"Decimation = {IsAdvancedDisplayModeEnabled}, Is max bit rate reduced = {IsMaxBitRateReduced}";
        }

        #endregion ==/!=/Equals/GetHashCode/ToString implementations

        #region Helper methods

        /// <summary>
        /// Picks the effective value of one setting. A null override, or a null property in it,
        /// falls through to this instance's value, then to the default.
        /// </summary>
        public T GetValueToUse<T>(StreamingParameters streamingParametersToOverwrite, string propertyName = null)
        {
            // Enums are not primitive, so EncodingQualityLevel needs no name. A bool, or any other
            // primitive T, must name the property to read.
            if (typeof(T).IsPrimitive && string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentException("propertyName is required if the generic type T is primitive.");
            }

            // Stays default(T) when T is neither EncodingQualityLevel nor bool, including their
            // nullable forms, because typeof compares exact types.
            T valueToUse = default(T);
            if (typeof(T) == typeof(EncodingQualityLevel))
            {
                // The override wins, then this instance's value, then Level1.
                valueToUse = (T)(object)(streamingParametersToOverwrite?.EncodingQuality ?? EncodingQuality ?? EncodingQualityLevel.Level1);
            }
            else if (typeof(T) == typeof(bool))
            {
                switch (propertyName)
                {
                    case nameof(EncryptStream):
                        valueToUse = (T)(object)(streamingParametersToOverwrite?.EncryptStream ?? EncryptStream ?? false);
                        break;
                    case nameof(IsAdvancedDisplayModeEnabled):
                        valueToUse = (T)(object)(streamingParametersToOverwrite?.IsAdvancedDisplayModeEnabled ?? IsAdvancedDisplayModeEnabled ?? false);
                        break;
                    case nameof(IsMaxBitRateReduced):
                        valueToUse = (T)(object)(streamingParametersToOverwrite?.IsMaxBitRateReduced ?? IsMaxBitRateReduced ?? false);
                        break;
                    default:
                        // An unknown name is only logged, and false is returned instead of an
                        // exception.
                        Log.Debug(propertyName + " is unknown.", "GetValueToUse");
                        break;
                }
            }

            return valueToUse;
        }

        #endregion Helper methods
    }
}
