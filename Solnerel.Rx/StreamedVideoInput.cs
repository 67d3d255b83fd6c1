/*
 * Holds a streamed input's video and EDID state, taken from transmitter snapshots. Update merges
 * the EDID entry for the input's port and the live video signal data into the properties, and
 * reports whether any value actually changed. Equality, hashing and deep cloning each combine the
 * base class's result with the eight video properties. Two instances are equal only when they have
 * the same runtime type, the base parts are equal and all eight properties match.
 */
using System;
using Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class StreamedVideoInput : StreamedInput, IEquatable<StreamedVideoInput>
    {
        #region Properties

        #region VideoInformation

        /// <summary>
        /// Flag indicating, whether EDID is fixed on the input.
        /// </summary>
        public bool IsEdidFixed { get; private set; }

        /// <summary>
        /// Flag indicating, whether EDID is present on the input.
        /// </summary>
        public bool IsEdidPresent { get; private set; }

        /// <summary>
        /// Input information
        /// </summary>
        /// <remarks>Determines, whether video signal is detected.</remarks>
        public bool IsVideoDetected { get; private set; }

        /// <summary>
        /// Monitor manufacturer, retrieved from EDID.
        /// </summary>
        public string Manufacturer { get; private set; } = string.Empty;

        /// <summary>
        /// Monitor model, retrieved from EDID.
        /// </summary>
        public string Model { get; private set; } = string.Empty;

        /// <summary>
        /// Monitor serial number, retrieved from EDID.
        /// </summary>
        public string SerialNumber { get; private set; } = string.Empty;

        /// <summary>
        /// Monitor recommended mode, retrieved from EDID.
        /// </summary>
        public VideoMode RecommendedMode { get; private set; }

        /// <summary>
        /// Current video mode of the monitor, determined from active video signal.
        /// </summary>
        public VideoMode CurrentMode { get; private set; }

        #endregion

        #endregion

        #region Overrides

        #region Overloaded operators

        /// <inheritdoc/>
        public static bool operator ==(StreamedVideoInput left, StreamedVideoInput right)
        {
            // The reference check makes two nulls equal; exactly one null makes them unequal.
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;

            return left.Equals(right);
        }

        /// <inheritdoc/>
        public static bool operator !=(StreamedVideoInput left, StreamedVideoInput right)
        {
            return !(left == right);
        }

        #endregion

        #region Overloaded methods

        public override bool Equals(object obj)
        {
            // Any object that is not a StreamedVideoInput becomes null through the as cast, and
            // the typed overload returns false for it.
            return Equals(obj as StreamedVideoInput);
        }

        public bool Equals(StreamedVideoInput other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            // The exact type check keeps a derived instance from ever equalling a plain
            // StreamedVideoInput, so equality stays symmetric.
            if (this.GetType() != other.GetType()) return false;

            return base.Equals(other) &&
                   this.IsVideoDetected == other.IsVideoDetected &&
                   this.CurrentMode == other.CurrentMode &&
                   this.IsEdidFixed == other.IsEdidFixed &&
                   this.IsEdidPresent == other.IsEdidPresent &&
                   this.Manufacturer == other.Manufacturer &&
                   this.Model == other.Model &&
                   this.SerialNumber == other.SerialNumber &&
                   this.RecommendedMode == other.RecommendedMode;
        }

        /// <summary>
        /// Each step shifts the running hash left by two bits, ORs in the top two bits shifted down
        /// (an arithmetic shift, so a negative hash fills with ones), and adds one property's hash;
        /// null strings and modes add 0. For example, with a base hash of 1 and IsEdidFixed true, 4
        /// | 0 = 4, plus 1 gives 5. Overflow wraps.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            hash = ((hash << 2) | (hash >> 30)) + this.IsEdidFixed.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.IsEdidPresent.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.IsVideoDetected.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + (this.Manufacturer?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.Model?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.SerialNumber?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.RecommendedMode?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (this.CurrentMode?.GetHashCode() ?? 0);

            return hash;
        }

        /// <inheritdoc/>
        public override bool Update(TxUnitSnapshot transmitterSnapshot, InputInformation inputInformation)
        {
            // The base result seeds isModified, and each changed property below can only set it to
            // true, never back to false.
            bool isModified = base.Update(transmitterSnapshot, inputInformation);

            // With null input information, none of the video properties are touched.
            if (inputInformation is not null) // Otherwise default values are in use
            {
                // The EDID entry is looked up by the input's port index; a missing snapshot part
                // or a missing port leaves all EDID-derived properties as they were.
                if (transmitterSnapshot?.Context?.TxInformation?.FixedEdidsByInput is not null &&
                    transmitterSnapshot.Context.TxInformation.FixedEdidsByInput.TryGetValue(inputInformation.PortIndex, out TxEdidInformation txEdidInformation))
                {
                    if (this.IsEdidPresent != txEdidInformation.IsMonitorPresent)
                    {
                        this.IsEdidPresent = txEdidInformation.IsMonitorPresent;
                        isModified = true;
                    }

                    if (this.IsEdidFixed != txEdidInformation.IsFixed)
                    {
                        this.IsEdidFixed = txEdidInformation.IsFixed;
                        isModified = true;
                    }

                    if (this.Manufacturer != txEdidInformation.Manufacturer)
                    {
                        this.Manufacturer = txEdidInformation.Manufacturer;
                        isModified = true;
                    }

                    if (this.Model != txEdidInformation.Model)
                    {
                        this.Model = txEdidInformation.Model;
                        isModified = true;
                    }

                    if (this.SerialNumber != txEdidInformation.SerialNumber)
                    {
                        this.SerialNumber = txEdidInformation.SerialNumber;
                        isModified = true;
                    }

                    if (this.SerialNumber != txEdidInformation.SerialNumber)
                    {
                        this.SerialNumber = txEdidInformation.SerialNumber;
                        isModified = true;
                    }

                    if (this.RecommendedMode != txEdidInformation.RecommendedMode)
                    {
                        this.RecommendedMode = txEdidInformation.RecommendedMode;
                        isModified = true;
                    }
                }

                // Missing video data keeps the previous detection flag and mode. Missing video
                // parameters keep the previous CurrentMode even when the signal flag changes.
                if (inputInformation.Video is not null)
                {
                    if (this.IsVideoDetected != inputInformation.Video.IsVideoSignalPresent)
                    {
                        this.IsVideoDetected = inputInformation.Video.IsVideoSignalPresent;
                        isModified = true;
                    }

                    if (inputInformation.Video.VideoParameters is not null &&
                        this.CurrentMode != inputInformation.Video.VideoParameters.Mode)
                    {
                        this.CurrentMode = inputInformation.Video.VideoParameters.Mode;
                        isModified = true;
                    }
                }
            }

            return isModified;
        }

        /// <inheritdoc/>
        public override object DeepClone()
        {
            // Creates a blank instance and fills it through the protected overload, so the base
            // and video parts are both copied.
            return this.DeepClone(new StreamedVideoInput());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Null, empty or whitespace values print as none. IsVideoDetected is not included, and
            // the text ends with a trailing separator.
            string recommendedModeAsString = this.RecommendedMode?.ToString();
            string currentModeAsString = this.CurrentMode?.ToString();

            return $"{nameof(this.IsEdidFixed)} = {this.IsEdidFixed}, " +
                   $"{nameof(this.IsEdidPresent)} = {this.IsEdidPresent}, " +
                   $"Manufacturer = {(string.IsNullOrWhiteSpace(this.Manufacturer) ? "none" : this.Manufacturer)}, " +
                   $"Model = {(string.IsNullOrWhiteSpace(this.Model) ? "none" : this.Model)}, " +
                   $"SerialNumber = {(string.IsNullOrWhiteSpace(this.SerialNumber) ? "none" : this.SerialNumber)}, " +
                   $"RecommendedMode = {(string.IsNullOrWhiteSpace(recommendedModeAsString) ? "none" : recommendedModeAsString)}, " +
                   $"CurrentMode = {(string.IsNullOrWhiteSpace(currentModeAsString) ? "none" : currentModeAsString)}, ";
        }

        #endregion

        #endregion

        #region Additional methods

        protected StreamedVideoInput DeepClone(StreamedVideoInput obj)
        {
            if (obj is null) return null;

            // The base class fills its own part into obj and returns it. Strings are assigned
            // directly, while VideoMode values are deep-cloned and a null stays null. A subclass
            // can pass its own instance here to reuse this copying.
            obj = base.DeepClone(obj) as StreamedVideoInput;
            obj.IsEdidFixed = this.IsEdidFixed;
            obj.IsEdidPresent = this.IsEdidPresent;
            obj.IsVideoDetected = this.IsVideoDetected;
            obj.Manufacturer = this.Manufacturer;
            obj.Model = this.Model;
            obj.SerialNumber = this.SerialNumber;
            obj.CurrentMode = this.CurrentMode?.DeepClone() as VideoMode;
            obj.RecommendedMode = this.RecommendedMode?.DeepClone() as VideoMode;

            return obj;
        }

        #endregion
    }
}
