/*
 * Holds a transmitter's streaming settings: routing scheme, per-input IPv4 and IPv6 multicast
 * addresses, encryption, encoding quality, guest constraint, and console and display options. It
 * gives them value equality, a hash and a deep copy. The sized constructor fills both address
 * lists with one generated entry per input port through MulticastHelper, while the default
 * constructor leaves them empty. Equals, GetHashCode and DeepClone all skip
 * NetworkCongestionControl, whose getter returns Off whatever was set. DeepClone() creates a fresh
 * instance and hands it to DeepClone(TxSettings), which sets the remaining properties and returns
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Utilities.Internal.Shared;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// Transmitter settings.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Transmitter settings.")]
    public class TxSettings : IEquatable<TxSettings>, IDeepCloneable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public TxSettings()
        {
        }

        /// <summary>
        /// Creates settings with one multicast address per input port.
        /// </summary>
        /// <param name="inputPortCount">Number of HDMI input ports of the transmitter. It depends of the model.</param>
        public TxSettings(int inputPortCount)
        {
            // Both buffers are allocated once and passed by reference to the helper on every pass.
            // Only the string outputs are kept in the lists.
            byte[] address = new byte[sizeof(uint)];
            UInt16[] addressIPv6 = new UInt16[8];
            // Index i produces the address for input port i, so a list position matches the port
            // number. A count of zero or less leaves both lists empty.
            for (int index = 0; index < inputPortCount; ++index)
            {
                string ipString;
                MulticastHelper.GenerateMultiCastAddressBytes((UInt32)index, ref address, out ipString);
                this.MulticastAddresses.Add(ipString);

                string ipStringIPv6;
                MulticastHelper.GenerateMultiCastAddressWordsIPv6((UInt32)index, ref addressIPv6, out ipStringIPv6);
                this.MulticastAddressesIPv6.Add(ipStringIPv6);
            }
        }

        /// <summary>
        /// Routing scheme to use for streaming.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(RoutingScheme), Description = "Routing scheme to use for streaming.", IsRequired = true)]
        [ApiAllowableValues(nameof(RoutingScheme), typeof(RoutingScheme))]
        public RoutingScheme RoutingScheme { get; set; } = RoutingScheme.Multicast;

        /// <summary>
        /// Multicast addresses, one for each stream, indexed by their source input port.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(MulticastAddresses), Description = "Multicast addresses, one for each stream, indexed by their source input port.", AllowMultiple = true, IsRequired = true)]
        public List<String> MulticastAddresses { get; set; } = new List<String>();

        /// <summary>
        /// Multicast IPv6 addresses, one for each stream, indexed by their source input port.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(MulticastAddressesIPv6), Description = "Multicast IPv6 addresses, one for each stream, indexed by their source input port.", AllowMultiple = true, IsRequired = false)]
        public List<String> MulticastAddressesIPv6 { get; set; } = new List<String>();

        /// <summary>
        /// Indicates whether the stream is encrypted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(IsStreamEncrypted), Description = "Indicates whether the stream is encrypted.", IsRequired = true)]
        public bool IsStreamEncrypted { get; set; } = true; // tx default is encrypted

        /// <summary>
        /// Level of network congestion control to apply on A/V streams. Used typically for streaming over internet.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Obsolete("Moved to RxSettings in the 3.03.00 release and is no longer supported.")]
        [ApiMember(Name = nameof(NetworkCongestionControl), Description = "Level of network congestion control to apply on A/V streams. Used typically for streaming over internet.", IsRequired = false)]
        [ApiAllowableValues(nameof(NetworkCongestionControl), typeof(NetworkCongestionControlLevel))]
        public NetworkCongestionControlLevel NetworkCongestionControl
        {
            // Reads always return Off, so this member never reflects any value that was assigned
            // to it.
            get
            {
                return NetworkCongestionControlLevel.Off;
            }
            set
            {
                //this never gets modified, ignore all sets
            }
        }

        /// <summary>
        /// Quality of the video encoding.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(EncodingQuality), Description = "Quality of the video encoding.", IsRequired = true)]
        [ApiAllowableValues(nameof(EncodingQuality), typeof(EncodingQualityLevel))]
        public EncodingQualityLevel EncodingQuality { get; set; } = EncodingQualityLevel.Mid; // good compromise for video quality / network issues.

        /// <summary>
        /// Constraints on a guest connection.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(GuestConstraint), Description = "Constraints on a guest connection.", IsRequired = false)]
        [ApiAllowableValues(nameof(GuestConstraint), typeof(GuestConnectionConstraint))]
        public GuestConnectionConstraint GuestConstraint { get; set; } = GuestConnectionConstraint.NoGuest;

        /// <summary>
        /// Indicates whether to show the name of the connected user in the receiver's OSD.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(ShowConnectedUser), Description = "Indicates whether to show the name of the connected user in the receiver's OSD.", IsRequired = false)]
        public bool ShowConnectedUser { get; set; }

        /// <summary>
        /// Indicates whether previews are generated when a user is connected.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(ShowPreviewsWhenUserConnected), Description = "Indicates whether previews are generated when a user is connected.", IsRequired = false)]
        public bool ShowPreviewsWhenUserConnected { get; set; }

        /// <summary>
        /// Indicates whether advanced display modes are enabled. Supported only on transmitter with four video inputs.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(IsAdvancedDisplayModesEnabled), Description = "Indicates whether advanced display modes are enabled. Supported only on transmitter with four video inputs.", IsRequired = false)]
        public bool IsAdvancedDisplayModesEnabled { get; set; }

        /// <summary>
        /// Indicates whether local console through attached monitor, mouse and keyboard is allowed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(AllowLocalConsole), Description = "Indicates whether local console through attached monitor, mouse and keyboard is allowed.", IsRequired = false)]
        public bool AllowLocalConsole { get; set; }


        /// <summary>
        /// The input source of the local console.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(LocalConsoleInputSource), Description = "The input source of the local console.", IsRequired = false)]
        public LocalConsoleInputSourceId LocalConsoleInputSource { get; set; }

        /// <summary>
        /// Two nulls or the same instance compare equal, a single null compares unequal, and every
        /// other case goes to Equals(TxSettings).
        /// </summary>
        public static bool operator ==(TxSettings left, TxSettings right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree.
        /// </summary>
        public static bool operator !=(TxSettings left, TxSettings right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A non-TxSettings argument turns into null through the as cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as TxSettings);
        }

        public bool Equals(TxSettings other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The runtime types must match exactly, so an instance of a derived type never equals
            // a plain TxSettings.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // The checks are nested: first the routing scheme, then each address list must be null
            // on both sides or hold the same strings in the same order. Any step that fails falls
            // through to the final false.
            if (this.RoutingScheme == other.RoutingScheme)
            {
                if (this.MulticastAddresses == null == (other.MulticastAddresses == null))
                {
                    // The ?? true covers the case where both lists are null, because the check
                    // above has already made the null state of the two lists match.
                    if (this.MulticastAddresses?.SequenceEqual(other.MulticastAddresses) ?? true)
                    {
                        if (this.MulticastAddressesIPv6 == null == (other.MulticastAddressesIPv6 == null))
                        {
                            if (this.MulticastAddressesIPv6?.SequenceEqual(other.MulticastAddressesIPv6) ?? true)
                            {
                                // The remaining properties are scalars compared directly.
                                // NetworkCongestionControl is not among them.
                                return this.IsStreamEncrypted == other.IsStreamEncrypted
                                    && this.EncodingQuality == other.EncodingQuality
                                    && this.GuestConstraint == other.GuestConstraint
                                    && this.ShowConnectedUser == other.ShowConnectedUser
                                    && this.ShowPreviewsWhenUserConnected == other.ShowPreviewsWhenUserConnected
                                    && this.IsAdvancedDisplayModesEnabled == other.IsAdvancedDisplayModesEnabled
                                    && this.AllowLocalConsole == other.AllowLocalConsole
                                    && this.LocalConsoleInputSource == other.LocalConsoleInputSource;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash begins with the encryption flag and mixes in each later field by
                // shifting left two bits, ORing in the top bits and adding. For a running value of
                // 1 this gives 4 plus the next field's hash.
                int hashCode = this.IsStreamEncrypted.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.RoutingScheme.GetHashCode();
                if (this.MulticastAddresses != null)
                {
                    // Addresses are mixed in list order to match the order-sensitive SequenceEqual
                    // in Equals, and a null entry adds 0.
                    foreach (string address in this.MulticastAddresses)
                    {
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + (address != null ? address.GetHashCode() : 0);
                    }
                }

                if (this.MulticastAddressesIPv6 != null)
                {
                    foreach (string address in this.MulticastAddressesIPv6)
                    {
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + (address != null ? address.GetHashCode() : 0);
                    }
                }

                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.EncodingQuality.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.GuestConstraint.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.ShowConnectedUser.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.ShowPreviewsWhenUserConnected.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.IsAdvancedDisplayModesEnabled.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.AllowLocalConsole.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.LocalConsoleInputSource.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Copies into the given target and returns it. A null address list becomes a new empty
        /// list in the copy rather than null, and a non-null list gets its own container holding
        /// the same strings.
        /// </summary>
        public TxSettings DeepClone(TxSettings obj)
        {
            {
                obj.RoutingScheme = this.RoutingScheme;
                obj.MulticastAddresses = MulticastAddresses == null ? new List<String>() : new List<String>(this.MulticastAddresses);
                obj.MulticastAddressesIPv6 = MulticastAddressesIPv6 == null ? new List<String>() : new List<String>(this.MulticastAddressesIPv6);
                obj.IsStreamEncrypted = this.IsStreamEncrypted;
                obj.EncodingQuality = this.EncodingQuality;
                obj.GuestConstraint = this.GuestConstraint;
                obj.ShowConnectedUser = this.ShowConnectedUser;
                (obj).ShowPreviewsWhenUserConnected = this.ShowPreviewsWhenUserConnected;
                obj.IsAdvancedDisplayModesEnabled = this.IsAdvancedDisplayModesEnabled;
                obj.AllowLocalConsole = this.AllowLocalConsole;
                obj.LocalConsoleInputSource = this.LocalConsoleInputSource;
            }
            return obj;
        }

        /// <summary>
        /// Virtual so that a derived type can supply its own instance type. The overload above sets
        /// only TxSettings properties.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new TxSettings());
        }
    }
}
