using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using Utilities.Internal.Shared;

namespace Solnerel.Types
{
    /// <summary>
    /// Transmitter settings.
    /// </summary>
    [DataContract]
    [Api(Description = "Transmitter settings.")]
    public class TxSettings : IEquatable<TxSettings>, IDeepCloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.TxSettings"/> class.
        /// </summary>
        public TxSettings() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.TxSettings"/> class.
        /// <param name="inputPortCount">Number of input ports.</param>
        /// </summary>
        public TxSettings(int inputPortCount)
        {
            // A single 4-byte buffer is reused for every port. It is refilled by ref on each pass.
            byte[] address = new byte[4];
            // Adds one address per input port, so MulticastAddresses[x] belongs to input x. A
            // count of zero or less leaves the list empty.
            for (int x = 0; x < inputPortCount; x++)
            {
                MulticastHelper.GenerateMultiCastAddressBytes((uint)x, ref address);
                // The dotted string is written from address[3] down to address[0], which is the
                // reverse of the buffer's index order.
                MulticastAddresses.Add(
                    string.Format(
                        "{0}.{1}.{2}.{3}",
                        address[3],
                        address[2],
                        address[1],
                        address[0]));
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Routing scheme to use for streaming.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RoutingScheme", Description = "Routing scheme to use for streaming.", IsRequired = true)]
        [ApiAllowableValues("RoutingScheme", typeof(RoutingScheme))]
        public RoutingScheme RoutingScheme { get; set; } = RoutingScheme.Multicast;

        /// <summary>
        /// Multicast addresses, one for each stream, indexed by their source input port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MulticastAddresses", Description = "Multicast addresses, one for each stream, indexed by their source input port.", AllowMultiple = true, IsRequired = true)]
        public List<string> MulticastAddresses { get; set; } = new List<string>();

        /// <summary>
        /// Determines whether the stream is encrypted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsStreamEncrypted", Description = "Indicates whether the stream is encrypted.", IsRequired = true)]
        public bool IsStreamEncrypted { get; set; } = true;

        /// <summary>
        /// Quality of the encoding.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EncodingQuality", Description = "Quality of the video encoding.", IsRequired = true)]
        [ApiAllowableValues("EncodingQuality", typeof(EncodingQualityLevel))]
        public EncodingQualityLevel EncodingQuality { get; set; } = EncodingQualityLevel.Mid;

        /// <summary>
        /// Level of network congestion control to apply on A/V streams.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "NetworkCongestionControl", Description = "Level of network congestion control to apply on A/V streams. Used typically for streaming over internet.", IsRequired = false)]
        [ApiAllowableValues("NetworkCongestionControl", typeof(NetworkCongestionControlLevel))]
        public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

        /// <summary>
        /// Constraints on a guest connection.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "GuestConstraint", Description = "Constraints on a guest connection.", IsRequired = false)]
        [ApiAllowableValues("GuestConstraint", typeof(GuestConnectionConstraint))]
        public GuestConnectionConstraint GuestConstraint { get; set; } = GuestConnectionConstraint.NoGuest;

        /// <summary>
        /// Determines whether to show the name of the connected user in the receiver's OSD.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ShowConnectedUser", Description = "Indicates whether to show the name of the connected user in the receiver's OSD.", IsRequired = false)]
        public bool ShowConnectedUser { get; set; }

        /// <summary>
        /// Determines whether previews are generated when a user is connected.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ShowPreviewsWhenUserConnected", Description = "Indicates whether previews are generated when a user is connected.", IsRequired = false)]
        public bool ShowPreviewsWhenUserConnected { get; set; }

        /// <summary>
        /// Determines whether advanced display modes are enabled.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsAdvancedDisplayModesEnabled", Description = "Indicates whether advanced display modes are enabled. Supported only on transmitter with four video inputs.", IsRequired = false)]
        public bool IsAdvancedDisplayModesEnabled { get; set; }

        #endregion
        #region IEquatable

        /// <summary> Implements operator == </summary>
        public static bool operator ==(TxSettings left, TxSettings right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                // Covers both operands being null and the same instance being compared with
                // itself.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary> Implements operator != </summary>
        public static bool operator !=(TxSettings left, TxSettings right) { return !(left == right); }

        /// <summary> Implements Equals </summary>
        public override bool Equals(object obj) { return Equals(obj as TxSettings); }

        /// <summary> Implements Equals </summary>
        public bool Equals(TxSettings other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // An exact runtime type match is required.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Fields
            return RoutingScheme == other.RoutingScheme
                && MulticastAddresses.SequenceEqual(other.MulticastAddresses)
                && IsStreamEncrypted == other.IsStreamEncrypted
                && EncodingQuality == other.EncodingQuality
                && NetworkCongestionControl == other.NetworkCongestionControl
                && GuestConstraint == other.GuestConstraint
                && ShowConnectedUser == other.ShowConnectedUser
                && ShowPreviewsWhenUserConnected == other.ShowPreviewsWhenUserConnected
                && IsAdvancedDisplayModesEnabled == other.IsAdvancedDisplayModesEnabled;
        }

        /// <summary>
        /// Implements GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same shift-by-2, OR-with-shift-by-30, add-next-hash mixing as the other
            // types. Address order affects the result.
            var rVal = IsStreamEncrypted.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + RoutingScheme.GetHashCode();
            if (MulticastAddresses != null)
            {
                foreach (string address in MulticastAddresses)
                {
                    // Null addresses add 0 but still take part in a shift step.
                    rVal = ((rVal << 2) | (rVal >> 32 - 2)) + (address != null ? address.GetHashCode() : 0);
                }
            }
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + EncodingQuality.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + NetworkCongestionControl.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + GuestConstraint.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + ShowConnectedUser.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + ShowPreviewsWhenUserConnected.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + IsAdvancedDisplayModesEnabled.GetHashCode();

            return rVal;
        }
        #endregion //IEquatable

        #region IDeepClonable

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public TxSettings DeepClone(TxSettings obj)
        {
            obj.RoutingScheme = RoutingScheme;
            // The addresses are strings, so a new list holding the same strings is enough to keep
            // the copy independent.
            obj.MulticastAddresses = new List<string>(MulticastAddresses);
            obj.IsStreamEncrypted = IsStreamEncrypted;
            obj.EncodingQuality = EncodingQuality;
            obj.NetworkCongestionControl = NetworkCongestionControl;
            obj.GuestConstraint = GuestConstraint;
            obj.ShowConnectedUser = ShowConnectedUser;
            obj.ShowPreviewsWhenUserConnected = ShowPreviewsWhenUserConnected;
            obj.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;

            return obj;
        }

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public virtual object DeepClone()
        {
            // The constructor first generates Count addresses. Line 512 then replaces that list
            // with a copy of this instance's addresses.
            return this.DeepClone(new TxSettings(MulticastAddresses.Count));
        }

        #endregion //IDeepCloneable
    }
}
