/*
 * Immutable set of receiver connection settings compared by value. Equals(object) and the
 * operators use the full comparison, while Equals(other, isAggregation) compares a core of five
 * settings and adds three more only for aggregation. GetHashCode folds in the same eight values as
 * the full comparison. IsHdcpEnabled is carried but takes no part in any comparison or in the
 * hash, so settings that differ only there compare equal.
 */
namespace Solnerel.Rx {
	using System;
	using Solnerel.Types;

	internal class ReceiverConnectionSettings : IEquatable<ReceiverConnectionSettings> {
		public ReceiverConnectionSettings(RxUnmappedDisplayOutputBehaviour unmappedDisplayOutputBehaviour, bool disableOSDAudioConfiguration,
				RxBackChannelAudioSource audioBackChannel, RxBackChannelAudioDestination audioBackChannelDestination,
				AudioOutputSource headphoneAudioSource, AudioOutputSource lineoutAudioSource, Rs232Settings rs232Settings,
				bool usbFocusChangingByHotkeys, bool isHdcpEnabled) {

			this.UnmappedDisplayOutputBehaviour = unmappedDisplayOutputBehaviour;
			this.DisableOSDAudioConfiguration = disableOSDAudioConfiguration;
			this.AudioBackChannel = audioBackChannel;
			this.AudioBackChannelDestination = audioBackChannelDestination;
			this.HeadphoneAudioSource = headphoneAudioSource;
			this.LineoutAudioSource = lineoutAudioSource;
			this.Rs232Settings = rs232Settings;
			this.USBFocusChangingByHotkeys = usbFocusChangingByHotkeys;
			this.IsHdcpEnabled = isHdcpEnabled;
		}

		public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour { get; }
		public bool DisableOSDAudioConfiguration { get; }
		public RxBackChannelAudioSource AudioBackChannel { get; }
		public RxBackChannelAudioDestination AudioBackChannelDestination { get; }
		public AudioOutputSource HeadphoneAudioSource { get; }
		public AudioOutputSource LineoutAudioSource { get; }
		public Rs232Settings Rs232Settings { get; }
		public bool USBFocusChangingByHotkeys { get; }
		public bool IsHdcpEnabled { get; }

		/// <summary>
		/// The reference check also covers both sides being null.
		/// </summary>
		public static bool operator ==(ReceiverConnectionSettings left, ReceiverConnectionSettings right) {
			if (object.ReferenceEquals(left, right)) {
				return true;
			}

			if (left is null || right is null) {
				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(ReceiverConnectionSettings left, ReceiverConnectionSettings right) {
			return !(left == right);
		}

		public override bool Equals(object obj) => Equals(obj as ReceiverConnectionSettings);

		public bool Equals(ReceiverConnectionSettings other) {
			// This goes through the overloaded operator, which settles null and same-reference
			// cases before it would call Equals, so there is no recursion.
			if (other == null) {
				return false;
			}

			if (object.ReferenceEquals(this, other)) {
				return true;
			}

			// Different runtime types never compare equal.
			if (this.GetType() != other.GetType()) {
				return false;
			}

			var isEqual = this.UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour
				&& this.DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration
				&& this.AudioBackChannel == other.AudioBackChannel
				&& this.AudioBackChannelDestination == other.AudioBackChannelDestination
				&& this.HeadphoneAudioSource == other.HeadphoneAudioSource
				&& this.LineoutAudioSource == other.LineoutAudioSource
				&& this.Rs232Settings == other.Rs232Settings
				&& this.USBFocusChangingByHotkeys == other.USBFocusChangingByHotkeys;

			return isEqual;
		}

		/// <summary>
		/// With isAggregation false only the headphone and line-out sources, back-channel source,
		/// RS-232 settings and USB hotkey focus are compared; with true it also checks the OSD
		/// audio flag, back-channel destination and unmapped output behaviour, the same eight
		/// values as Equals(other).
		/// </summary>
		public bool Equals(ReceiverConnectionSettings other, bool isAggregation) {
			if (other == null) {
				return false;
			}

			if (object.ReferenceEquals(this, other)) {
				return true;
			}

			if (this.GetType() != other.GetType()) {
				return false;
			}

			var isEqual = this.HeadphoneAudioSource == other.HeadphoneAudioSource
				&& this.LineoutAudioSource == other.LineoutAudioSource
				&& this.AudioBackChannel == other.AudioBackChannel
				&& this.Rs232Settings == other.Rs232Settings
				&& this.USBFocusChangingByHotkeys == other.USBFocusChangingByHotkeys;

			// The three extra values are checked only after the five core values already match.
			if (isEqual && isAggregation) {
				isEqual = this.DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration
					&& this.AudioBackChannelDestination == other.AudioBackChannelDestination
					&& UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour;
			}

			return isEqual;
		}

		/// <summary>
		/// Folds in the eight values compared by Equals(other), each after mixing the running hash
		/// with a two-bit shift, so settings that compare equal also hash equally.
		/// </summary>
		public override int GetHashCode() {
			var hashCode = this.UnmappedDisplayOutputBehaviour.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.DisableOSDAudioConfiguration.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.AudioBackChannel.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.AudioBackChannelDestination.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.HeadphoneAudioSource.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.LineoutAudioSource.GetHashCode();
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode = (hashCode + this.Rs232Settings?.GetHashCode()) ?? 0;
			hashCode = (hashCode << 2) | (hashCode >> (32 - 2)); // `RotateLeft` is not available in .NET Framework 4.8
			hashCode += this.USBFocusChangingByHotkeys.GetHashCode();

			return hashCode;
		}
	}
}
