/*
 * Holds the video-specific state of a streamed input: EDID details taken from the transmitter's
 * fixed EDID table, plus the live signal state and video mode. Update builds on the base update.
 * It copies values from a transmitter snapshot and input information according to the update-type
 * flags and reports whether any property changed. Equality, hashing, ToString and DeepClone each
 * cover the same properties on top of what the base class contributes, so a new property has to be
 * added to all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Solnerel.Device;
using Solnerel.Types;
using static KVMClient.RestClientExtensions;

namespace Solnerel.Rx
{
    public class StreamedVideoInput : StreamedInput, IEquatable<StreamedVideoInput>
    {
        /// <summary>
        /// Setters are private, so only Update and DeepClone change these values; the three strings
        /// start empty rather than null.
        /// </summary>
        public bool IsEdidFixed { get; private set; }
        public bool IsEdidPresent { get; private set; }
        public bool IsVideoDetected { get; private set; }
        public string Manufacturer { get; private set; } = string.Empty;
        public string Model { get; private set; } = string.Empty;
        public string SerialNumber { get; private set; } = string.Empty;
        public Solnerel.Types.VideoMode RecommendedMode { get; private set; }
        public Solnerel.Types.VideoMode CurrentMode { get; private set; }
        public bool IsEdidAudioPresent { get; private set; }

        /// <summary>
        /// The reference check comes first, so two nulls are equal and a single null side is
        /// unequal; otherwise Equals(StreamedVideoInput) decides.
        /// </summary>
        public static bool operator == (StreamedVideoInput left, StreamedVideoInput right)
        {
            if (ReferenceEquals (left, right)) return true;
            if (left is null || right is null) return false;
            return left.Equals(right);
        }

        public static bool operator != (StreamedVideoInput left, StreamedVideoInput right)
        {
            return !(left == right);
        }

        /// <summary>
        /// An argument that is not a StreamedVideoInput becomes null through as and compares
        /// unequal.
        /// </summary>
        public override bool Equals(Object obj) => Equals(obj as StreamedVideoInput);
        public bool Equals(StreamedVideoInput other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // The runtime types must match exactly, so a subclass instance never equals a plain
            // StreamedVideoInput even with identical values.
            if (GetType() != other.GetType()) return false;

            return base.Equals (other) &&
                IsVideoDetected == other.IsVideoDetected &&
                CurrentMode == other.CurrentMode &&
                IsEdidFixed == other.IsEdidFixed &&
                IsEdidPresent == other.IsEdidPresent &&
                Manufacturer == other.Manufacturer &&
                Model == other.Model &&
                SerialNumber == other.SerialNumber &&
                RecommendedMode == other.RecommendedMode &&
                IsEdidAudioPresent == other.IsEdidAudioPresent;
        }

        /// <summary>
        /// Must stay in step with Equals, since equal objects need equal hashes; any property
        /// compared there belongs here too.
        /// </summary>
        public override int GetHashCode()
        { 
            var hash = base.GetHashCode();
            // Each step shifts the running value left by two, ORs in the value shifted right by
            // thirty, then adds the next property's hash.
            hash = (hash << 2 | hash >> 30) + IsEdidFixed.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsEdidPresent.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsVideoDetected.GetHashCode();

            // Reference-typed properties go through ?. and GetValueOrDefault so a null value does
            // not throw.
            hash = ((hash << 2 | hash >> 30) + Manufacturer?.GetHashCode()).GetValueOrDefault();
            hash = ((hash << 2 | hash >> 30) + Model?.GetHashCode()).GetValueOrDefault();
            hash = ((hash << 2 | hash >> 30) + SerialNumber?.GetHashCode()).GetValueOrDefault();
            hash = ((hash << 2 | hash >> 30) + RecommendedMode?.GetHashCode()).GetValueOrDefault();
            hash = ((hash << 2 | hash >> 30) + CurrentMode?.GetHashCode()).GetValueOrDefault();
            hash = (hash << 2 | hash >> 30) + IsEdidAudioPresent.GetHashCode();

            return hash;
        }

        public override bool
        Update(SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, InputInformation inputInformation)
        {
            // Starts from the base result, so a base-level change is still reported when no video
            // property changes.
            var hasChanged = base.Update(transmitterSnapshot, snapshotUpdateType, inputInformation);

            // Streams updates refresh the EDID properties and Generic updates refresh the signal
            // state and mode; a value carrying both flags does both.
            if (snapshotUpdateType.HasFlag(ItemUpdateType.Generic) || snapshotUpdateType.HasFlag(ItemUpdateType.Streams))
            {
                if (inputInformation != null)
                {
                    if (snapshotUpdateType.HasFlag(ItemUpdateType.Streams))
                    {
                        TxEdidInformation fixedEdidInformation;
                        // A missing link anywhere in the snapshot chain, or no entry for this port
                        // index, leaves every EDID property as it was.
                        var fixedEdidsByInput = transmitterSnapshot?.Context?.TxInformation?.FixedEdidsByInput;
                        if (fixedEdidsByInput != null && fixedEdidsByInput.TryGetValue(inputInformation.PortIndex, out fixedEdidInformation))
                        {
                            if (IsEdidPresent != fixedEdidInformation.IsMonitorPresent)
                            {
                                IsEdidPresent = fixedEdidInformation.IsMonitorPresent;
                                hasChanged = true;
                            }

                            if (IsEdidFixed != fixedEdidInformation.IsFixed)
                            {
                                IsEdidFixed = fixedEdidInformation.IsFixed;
                                hasChanged = true;
                            }

                            // IsAudioPresent is nullable; null keeps the previous
                            // IsEdidAudioPresent instead of clearing it.
                            if (fixedEdidInformation.IsAudioPresent != null && IsEdidAudioPresent != fixedEdidInformation.IsAudioPresent)
                            {
                                IsEdidAudioPresent = (bool)fixedEdidInformation.IsAudioPresent;
                                hasChanged = true;
                            }

                            if (Manufacturer != fixedEdidInformation.Manufacturer)
                            {
                                Manufacturer = fixedEdidInformation.Manufacturer;
                                hasChanged = true;
                            }

                            if (Model != fixedEdidInformation.Model)
                            {
                                Model = fixedEdidInformation.Model;
                                hasChanged = true;
                            }

                            if (SerialNumber != fixedEdidInformation.SerialNumber)
                            {
                                SerialNumber = fixedEdidInformation.SerialNumber;
                                hasChanged = true;
                            }

                            if (SerialNumber != fixedEdidInformation.SerialNumber)
                            {
                                SerialNumber = fixedEdidInformation.SerialNumber;
                                hasChanged = true;
                            }

                            if (RecommendedMode != fixedEdidInformation.RecommendedMode)
                            {
                                RecommendedMode = fixedEdidInformation.RecommendedMode;
                                hasChanged = true;
                            }
                        }
                    }

                    // Without Video information nothing here changes; without VideoParameters only
                    // IsVideoDetected is refreshed.
                    if (snapshotUpdateType.HasFlag(ItemUpdateType.Generic) &&
                        inputInformation.Video != null)
                    {
                        if (IsVideoDetected != inputInformation.Video.IsVideoSignalPresent)
                        {
                            IsVideoDetected = inputInformation.Video.IsVideoSignalPresent;
                            hasChanged = true;
                        }

                        if (inputInformation.Video.VideoParameters != null &&
                            CurrentMode != inputInformation.Video.VideoParameters.Mode)
                        {
                            CurrentMode = inputInformation.Video.VideoParameters.Mode;
                            hasChanged = true;
                        }
                    }
                }
            }

            return hasChanged;
        }

        public override object DeepClone()
        {
            // A fresh instance goes to the protected overload, which fills in the base and video
            // properties.
            return DeepClone(new StreamedVideoInput());
        }

        public override string ToString()
        {
            // Empty or whitespace strings and null modes print as "none"; every part ends with ",
            // ", so the result has a trailing separator.
            string valueAsString;
            valueAsString = IsEdidFixed.ToString();
            string isEdidFixedAsString = $"{nameof(IsEdidFixed)} = {valueAsString}, ";
            valueAsString = IsEdidPresent.ToString();
            string isEdidPresentAsString = $"{nameof(IsEdidPresent)} = {valueAsString}, ";
            valueAsString = Manufacturer;
            string manufacturerAsString = $"{nameof(Manufacturer)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = Model;
            string modelAsString = $"{nameof(Model)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = SerialNumber;
            string serialNumberAsString = $"{nameof(SerialNumber)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = RecommendedMode?.ToString();
            string recommendedModeAsString = $"{nameof(RecommendedMode)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = CurrentMode?.ToString();
            string signalModeAsString = $"{nameof(CurrentMode)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = IsEdidAudioPresent.ToString();
            string isEdidAudioPresentAsString = $"{nameof(IsEdidAudioPresent)} = {valueAsString}, ";

            return $"{isEdidFixedAsString}{isEdidPresentAsString}{manufacturerAsString}{modelAsString}{serialNumberAsString}{recommendedModeAsString}{signalModeAsString}{isEdidAudioPresentAsString}";
        }

        /// <summary>
        /// Fills a caller-supplied object: base.DeepClone runs first for inherited state, and the
        /// video properties are copied only when obj is a StreamedVideoInput.
        /// </summary>
        protected override object DeepClone(object obj)
        {
            if (obj == null) return null;

            base.DeepClone(obj);

            if (obj is StreamedVideoInput evi)
            {
                evi.IsEdidFixed = IsEdidFixed;
                evi.IsEdidPresent = IsEdidPresent;
                evi.IsVideoDetected = IsVideoDetected;
                // Strings are immutable and can be shared, while each VideoMode gets its own copy
                // through DeepClone; a clone that is not a VideoMode turns into null through as.
                evi.Manufacturer = Manufacturer;
                evi.Model = Model;
                evi.SerialNumber = SerialNumber;
                evi.CurrentMode = CurrentMode?.DeepClone() as Solnerel.Types.VideoMode;
                evi.RecommendedMode = RecommendedMode?.DeepClone() as Solnerel.Types.VideoMode;
                evi.IsEdidAudioPresent = IsEdidAudioPresent;
            }

            return obj;
        }
    }
}
