/*
 * Adds analog audio state to a streamed input: whether the transmitter offers an analog audio
 * input and whether it is enabled. Update first runs the base update and then adjusts these two
 * flags, reporting a change if either step changed anything. Equality, hashing and cloning extend
 * the base versions the same way.
 */
namespace Solnerel.Rx {
	using System;
	using Solnerel.Device;
	using Solnerel.Types;
	using KVMSharedTypes;

	internal class StreamedAudioInput : StreamedInput, IEquatable<StreamedAudioInput> {
		public bool HasAnalogAudioInput { get; private set; }

		public bool IsAnalogAudioInputEnabled { get; private set; }

		public static bool operator ==(StreamedAudioInput left, StreamedAudioInput right) {
			if (object.ReferenceEquals(left, right)) {
				return true;
			}

			if (left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(StreamedAudioInput left, StreamedAudioInput right) {
			return !(left == right);
		}

		public override bool Equals(object obj) => Equals(obj as StreamedAudioInput);

		public bool Equals(StreamedAudioInput other) {
			if (other is null) {
				return false;
			}

			if (object.ReferenceEquals(this, other)) {
				return true;
			}

			if (this.GetType() != other.GetType()) {
				return false;
			}

			var equals = base.Equals(other)
				&& this.HasAnalogAudioInput == other.HasAnalogAudioInput;

			// The enabled flag counts only when an analog input exists; GetHashCode mirrors this,
			// so inputs equal here also hash equally.
			if (equals && this.HasAnalogAudioInput) {
				equals = this.IsAnalogAudioInputEnabled == other.IsAnalogAudioInputEnabled;
			}

			return equals;
		}

		public override int GetHashCode() {
			var hashCode = base.GetHashCode();

			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.HasAnalogAudioInput.GetHashCode();

			if (this.HasAnalogAudioInput) {
				hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
				hashCode += this.IsAnalogAudioInputEnabled.GetHashCode();
			}

			return hashCode;
		}

		/// <summary>
		/// transmitterSnapshot must not be null, since Context is read on it directly below.
		/// </summary>
		public override bool Update(SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, InputInformation inputInformation) {
			var changed = base.Update(transmitterSnapshot, snapshotUpdateType, inputInformation);

			if (snapshotUpdateType.HasFlag(ItemUpdateType.MonitoringInfo)) {
				if (transmitterSnapshot.Context?.CommonInformation != null
					&& transmitterSnapshot.Context.CommonInformation.IsAppliance) {

					// HasAnalogAudioInput is only ever set here, never cleared, so once an
					// appliance has been seen it stays true.
					if (!this.HasAnalogAudioInput) {
						this.HasAnalogAudioInput = true;
						changed = true;
					}
				}
			}

			// Monitoring info with input information enables the analog input; in any other case
			// it is disabled only when the transmitter settings say DisableAudio. Example: a
			// StreamingInfo-only update with DisableAudio set clears an enabled input even when
			// input information is present.
			if (snapshotUpdateType.HasFlag(ItemUpdateType.MonitoringInfo)
				&& inputInformation != null) {

				if (!this.IsAnalogAudioInputEnabled) {
					this.IsAnalogAudioInputEnabled = true;
					changed = true;
				}
			} else if (transmitterSnapshot.Context?.CommonSettings != null
				&& transmitterSnapshot.Context.CommonSettings.DisableAudio
				&& this.IsAnalogAudioInputEnabled) {

				this.IsAnalogAudioInputEnabled = false;
				changed = true;
			}

			return changed;
		}

		public override object DeepClone() {
			return this.DeepClone(new StreamedAudioInput());
		}

		protected override object DeepClone(object obj) {
			if (obj == null) {
				return null;
			}

			// Base fields are copied first, then the two analog flags.
			base.DeepClone(obj);

			if (obj is StreamedAudioInput item) {
				item.HasAnalogAudioInput = this.HasAnalogAudioInput;
				item.IsAnalogAudioInputEnabled = this.IsAnalogAudioInputEnabled;
			}

			return obj;
		}
	}
}
