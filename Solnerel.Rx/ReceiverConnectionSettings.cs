/*
 * Holds a receiver's connection settings: unmapped display output behaviour, audio routing and
 * back channel, RS-232, Ethernet interface and USB focus by hotkeys. Equality is by value.
 * Equals(object) and the operators compare all nine properties. The two-argument Equals always
 * compares six of them and adds the other three only when isAggregation is true. GetHashCode
 * covers all nine, so it agrees with the full comparison but not with the narrower one.
 */
using System;

using Solnerel.Types;

namespace Solnerel.Rx
{
	internal class ReceiverConnectionSettings :IEquatable<ReceiverConnectionSettings>
	{
		public ReceiverConnectionSettings(
											RxUnmappedDisplayOutputBehaviour unmappedDisplayOutputBehaviour
											, bool disableOSDAudioConfiguration
											, RxBackChannelAudioSource audioBackChannel
											, RxBackChannelAudioDestination audioBackChannelDestination
											, AudioOutputSource headphoneAudioSource
											, AudioOutputSource lineoutAudioSource
											, Rs232Settings rs232Settings
											, string ethernetInterfaceId
											, bool usbFocusChangingByHotkeys
										)
		{
			UnmappedDisplayOutputBehaviour = unmappedDisplayOutputBehaviour;
			DisableOSDAudioConfiguration = disableOSDAudioConfiguration;
			AudioBackChannel = audioBackChannel;
			AudioBackChannelDestination = audioBackChannelDestination;
			HeadphoneAudioSource = headphoneAudioSource;
			LineoutAudioSource = lineoutAudioSource;
			Rs232Settings = rs232Settings;
			EthernetInterfaceID = ethernetInterfaceId;
            USBFocusChangingByHotkeys = usbFocusChangingByHotkeys;
		}

		/// <summary>
		/// All properties are get-only and set only in the constructor, so their values are fixed
		/// once an instance exists.
		/// </summary>
		public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour { get; }
		public bool DisableOSDAudioConfiguration { get; }
		public RxBackChannelAudioSource AudioBackChannel { get; }
		public RxBackChannelAudioDestination AudioBackChannelDestination { get; }
		public AudioOutputSource HeadphoneAudioSource { get; }
		public AudioOutputSource LineoutAudioSource { get; }
		public Rs232Settings Rs232Settings { get; }
		public string EthernetInterfaceID { get; }
		public bool USBFocusChangingByHotkeys { get; }


        public static bool operator ==(ReceiverConnectionSettings left, ReceiverConnectionSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // Null equals only null; if exactly one side is null the result is false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ReceiverConnectionSettings left, ReceiverConnectionSettings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReceiverConnectionSettings);
        }

        public bool Equals(ReceiverConnectionSettings other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact type check: an instance of a derived type never equals an instance of this
            // type.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Rs232Settings is compared with ==, which uses that type's own operator if it
            // declares one, and otherwise reference identity.
            var eq =
				this.UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour
				&& this.DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration
				&& this.AudioBackChannel == other.AudioBackChannel
				&& this.AudioBackChannelDestination == other.AudioBackChannelDestination
				&& this.HeadphoneAudioSource == other.HeadphoneAudioSource
				&& this.LineoutAudioSource == other.LineoutAudioSource
				&& this.Rs232Settings == other.Rs232Settings
				&& this.EthernetInterfaceID == other.EthernetInterfaceID
                && this.USBFocusChangingByHotkeys == other.USBFocusChangingByHotkeys;

            return eq;
        }

        public bool Equals(ReceiverConnectionSettings other, bool isAggregation)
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

            var eq =
                this.HeadphoneAudioSource == other.HeadphoneAudioSource
                && this.LineoutAudioSource == other.LineoutAudioSource
                && this.AudioBackChannel == other.AudioBackChannel
                && this.Rs232Settings == other.Rs232Settings
                && this.EthernetInterfaceID == other.EthernetInterfaceID
                && this.USBFocusChangingByHotkeys == other.USBFocusChangingByHotkeys;
            // With isAggregation false, DisableOSDAudioConfiguration, AudioBackChannelDestination
            // and UnmappedDisplayOutputBehaviour are ignored. For example, two instances that
            // differ only in UnmappedDisplayOutputBehaviour are equal under false but not under
            // true.
            if (eq && isAggregation)
            {
                eq =
                    this.DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration
                    && this.AudioBackChannelDestination == other.AudioBackChannelDestination
                    && this.UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour;
            }

            return eq;
        }

        public override int GetHashCode()
        {
            var hash = this.UnmappedDisplayOutputBehaviour.GetHashCode();
            // Each step rotates the running hash left by 2 bits and adds the next property's hash,
            // so the order of the properties changes the result.
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.DisableOSDAudioConfiguration.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.AudioBackChannel.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.AudioBackChannelDestination.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.HeadphoneAudioSource.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.LineoutAudioSource.GetHashCode());
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.Rs232Settings?.GetHashCode() + 0 ?? 0);
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.EthernetInterfaceID?.GetHashCode() + 0 ?? 0);
            hash = (int)((((uint)hash << 2) | ((uint)hash >> 30)) + this.USBFocusChangingByHotkeys.GetHashCode());

            return hash;
        }
    }
}
