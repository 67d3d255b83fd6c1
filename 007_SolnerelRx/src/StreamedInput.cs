/*
 * Abstract state of one transmitter input as seen by the receiver: connected, stream present and
 * audio detected. Update refreshes these from a transmitter snapshot and returns whether any of
 * them changed. Subclasses extend Update, equality and cloning, with DeepClone() creating the
 * concrete instance and the protected DeepClone(object) copying fields into it.
 */
namespace Solnerel.Rx {
	using System;
	using System.Linq;
	using Solnerel.Device;
	using Solnerel.Types;
	using KVMSharedTypes;

	public abstract class StreamedInput : IDeepCloneable, IEquatable<StreamedInput> {
		public bool IsConnected { get; private set; }

		public bool IsStreamPresent { get; private set; }

		public bool IsAudioDetected { get; private set; }

		public abstract object DeepClone();

		public static bool operator ==(StreamedInput left, StreamedInput right) {
			if (object.ReferenceEquals(left, right)) {
				return true;
			}

			if (left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(StreamedInput left, StreamedInput right) {
			return !(left == right);
		}

		public override bool Equals(object obj) => Equals(obj as StreamedInput);

		public bool Equals(StreamedInput other) {
			if (other is null) {
				return false;
			}

			if (object.ReferenceEquals(this, other)) {
				return true;
			}

			// Instances of different subclasses never compare equal, whatever their flags.
			if (this.GetType() != other.GetType()) {
				return false;
			}

			return this.IsStreamPresent == other.IsStreamPresent
				&& this.IsAudioDetected == other.IsAudioDetected
				&& this.IsConnected == other.IsConnected;
		}

		public override int GetHashCode() {
			var hashCode = this.IsConnected.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.IsAudioDetected.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.IsStreamPresent.GetHashCode();

			return hashCode;
		}

		public virtual bool Update(SecureUnitSnapshot transmitterSnapshot, ItemUpdateType snapshotUpdateType, InputInformation inputInformation) {
			var changed = false;

			// Updates carrying neither monitoring nor streaming info leave all three flags
			// untouched.
			if (snapshotUpdateType.HasFlag(ItemUpdateType.MonitoringInfo)
				|| snapshotUpdateType.HasFlag(ItemUpdateType.StreamingInfo)) {

				if (inputInformation != null) {
					if (this.IsConnected != inputInformation.IsConnected) {
						this.IsConnected = inputInformation.IsConnected;
						changed = true;
					}

					// Without audio information the audio flag keeps its previous value.
					if (inputInformation.Audio != null) {
						if (this.IsAudioDetected != inputInformation.Audio.IsAudioSignalPresent) {
							this.IsAudioDetected = inputInformation.Audio.IsAudioSignalPresent;
							changed = true;
						}
					}

					// The stream is matched on the input's port index and the first match wins;
					// with no match, or any missing link in the snapshot chain, IsStreamPresent
					// keeps its value.
					var stream = transmitterSnapshot?.Context?.TxInformation?.StreamsInformation?.FirstOrDefault(s => s.PortIndex == inputInformation.PortIndex);
					if (stream != null) {
						if (this.IsStreamPresent != stream.IsPresent) {
							this.IsStreamPresent = stream.IsPresent;
							changed = true;
						}
					}
				} else {
					// With no input information the flags are cleared only when the transmitter
					// settings disable audio; otherwise they keep their values.
					if (transmitterSnapshot?.Context?.CommonSettings?.DisableAudio == true) {
						if (this.IsConnected) {
							this.IsConnected = false;
							changed = true;
						}

						if (this.IsAudioDetected) {
							this.IsAudioDetected = false;
							changed = true;
						}

						if (this.IsStreamPresent) {
							this.IsStreamPresent = false;
							changed = true;
						}
					}
				}
			}

			return changed;
		}

		/// <summary>
		/// Returns null for null, and leaves an object that is not a StreamedInput unchanged.
		/// </summary>
		protected virtual object DeepClone(object obj) {
			if (obj == null) {
				return null;
			}

			if (obj is StreamedInput item) {
				item.IsAudioDetected = this.IsAudioDetected;
				item.IsConnected = this.IsConnected;
				item.IsStreamPresent = this.IsStreamPresent;
			}

			return obj;
		}
	}
}
