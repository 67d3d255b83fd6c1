using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using Utilities.Internal.Shared;

namespace Solnerel.Types
{
    /// <summary>
    /// Indicates transmitter settings.
    /// </summary>
    [DataContract]
    [Api(Description = "Transmitter settings.")]
    public class TxSettings : System.IEquatable<TxSettings>, IDeepCloneable
    {
        #region Construction

        /// <summary>
        /// Creates an instance of TxSettings.
        /// </summary>
        public TxSettings()
        {
        }

        /// <summary>
        /// Creates an instance of TxSettings.
        /// </summary>
        /// <param name="inputPortCount">Number of input ports.</param>
        public TxSettings(int inputPortCount)
        {
            // One four-byte buffer is reused for every port; each iteration overwrites it before
            // the address is formatted, so no bytes carry over from the previous port.
            byte[] multicastBytes = new byte[4];
            // One multicast address is added per input port, in port order, so the list index
            // matches the source input port. A count of zero or less leaves the list empty.
            for (int i = 0; i < inputPortCount; i++)
            {
                MulticastHelper.GenerateMultiCastAddressBytes((uint)i, ref multicastBytes);
                // The bytes are written highest index first, so multicastBytes[3] becomes the
                // first dotted group of the address.
                MulticastAddresses.Add(string.Format("{0}.{1}.{2}.{3}", multicastBytes[3], multicastBytes[2], multicastBytes[1], multicastBytes[0]));
            }
        }
        #endregion

        #region Data member
        /// <summary>
        /// Gets or sets the routing scheme.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RoutingScheme", Description = "Routing scheme to use for streaming.", IsRequired = true)]
        [ApiAllowableValues("RoutingScheme", typeof(RoutingScheme))]
        public RoutingScheme RoutingScheme { get; set; } = RoutingScheme.Multicast;

        /// <summary>
        /// Gets or sets multicast addresses to use.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MulticastAddresses", Description = "Multicast addresses, one for each stream, indexed by their source input port.", AllowMultiple = true, IsRequired = true)]
        public List<string> MulticastAddresses { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets whether the stream is encrypted.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsStreamEncrypted", Description = "Indicates whether the stream is encrypted.", IsRequired = true)]
        public bool IsStreamEncrypted { get; set; } = true;

        /// <summary>
        /// Gets or sets stream encoding quality at the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Quality of the video encoding.", Description = "EncodingQuality", IsRequired = true)]
        [ApiAllowableValues("EncodingQuality", typeof(EncodingQualityLevel))]
        public EncodingQualityLevel EncodingQuality { get; set; } = EncodingQualityLevel.Mid;

        /// <summary>
        /// Gets or sets the guest constraint.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "GuestConstraint", Description = "Constraints on a guest connection.", IsRequired = false)]
        [ApiAllowableValues("GuestConstraint", typeof(GuestConnectionConstraint))]
        public GuestConnectionConstraint GuestConstraint { get; set; } = GuestConnectionConstraint.NoGuest;

        /// <summary>
        /// Gets or sets whether to show connected user name in receiver's OSD.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ShowConnectedUser", Description = "Indicates whether to show the name of the connected user in the receiver's OSD.", IsRequired = false)]
        public bool ShowConnectedUser { get; set; }

        /// <summary>
        /// Gets or sets whether to show previews when a user is connected.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ShowPreviewsWhenUserConnected", Description = "Indicates whether previews are generated when a user is connected.", IsRequired = false)]
        public bool ShowPreviewsWhenUserConnected { get; set; }

        /// <summary>
        /// Gets or sets whether to enable advanced display modes not in DMT.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsAdvancedDisplayModesEnabled", Description = "Indicates whether advanced display modes are enabled. Supported only on transmitter with four video inputs.", IsRequired = false)]
        public bool IsAdvancedDisplayModesEnabled { get; set; }
        #endregion

        #region Operator
        /// <summary>
        /// Returns instance of left is equal to right.
        /// </summary>
        /// <param name="left">Instance of TxSettings</param>
        /// <param name="right">Instance of TxSettings</param>
        /// <returns>True if left is equal to right.</returns>
        public static bool operator ==(TxSettings left, TxSettings right)
        {
            // Two null references are reference-equal, so null == null yields true here before any
            // member is touched.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object keep this test from calling this operator again, which would
            // recurse without end.
            if (((object)left) == null || ((object)right) == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Returns instance of left is different from right.
        /// </summary>
        /// <param name="left">Instance of TxSettings</param>
        /// <param name="right">Instance of TxSettings</param>
        /// <returns>True if left is not equal to right.</returns>
        public static bool operator !=(TxSettings left, TxSettings right)
        {
            // Defined through == so the two operators can never disagree.
            return !(left == right);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Checks whether that obj is of type TxSettings and is then equal to that instance.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>True if instances are the same.</returns>
        public override bool Equals(object obj)
        {
            // A null or a non-TxSettings argument becomes null and so compares unequal.
            return Equals(obj as TxSettings);
        }

        /// <summary>
        /// Checks whether that instance is the same as this instance.
        /// </summary>
        /// <param name="other">Another instance of TxSettings.</param>
        /// <returns>True if instances are the same.</returns>
        public bool Equals(TxSettings other)
        {
            // This calls the overloaded == with a null right side, which returns false through the
            // null branch without recursing back into Equals.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An instance of a derived type never equals a plain TxSettings, even when all shared
            // members match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // MulticastAddresses is compared element by element and in order, so the same
            // addresses in a different order count as different settings.
            return RoutingScheme == other.RoutingScheme &&
                    Enumerable.SequenceEqual(MulticastAddresses, other.MulticastAddresses) &&
                    IsStreamEncrypted == other.IsStreamEncrypted &&
                    EncodingQuality == other.EncodingQuality &&
                    GuestConstraint == other.GuestConstraint &&
                    ShowConnectedUser == other.ShowConnectedUser &&
                    ShowPreviewsWhenUserConnected == other.ShowPreviewsWhenUserConnected &&
                    IsAdvancedDisplayModesEnabled == other.IsAdvancedDisplayModesEnabled;
        }

        /// <summary>
        /// Returns hash code of all data members of instance.
        /// </summary>
        /// <returns>Hash code of all data members of instance.</returns>
        public override int GetHashCode()
        {
            // Each step rotates the running value left by two bits before adding the next member,
            // so the result depends on member order. For example, a value of 1 becomes 4 before
            // the next member is added.
            var hashCode = IsStreamEncrypted.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + RoutingScheme.GetHashCode();
            // A null list adds nothing, while a null entry inside the list adds zero.
            if (MulticastAddresses != null)
            {
                foreach (var item in MulticastAddresses)
                {
                    hashCode = (hashCode << 2 | hashCode >> 30) + (item?.GetHashCode() ?? 0);
                }
            }

            hashCode = (hashCode << 2 | hashCode >> 30) + EncodingQuality.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + GuestConstraint.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + ShowConnectedUser.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + ShowPreviewsWhenUserConnected.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + IsAdvancedDisplayModesEnabled.GetHashCode();
            return hashCode;
        }
        #endregion

        #region Copy
        /// <summary>
        /// Copies values of data members of instance to obj.
        /// </summary>
        /// <param name="obj">Target instance.</param>
        /// <returns>Instance of obj containing cloned values.</returns>
        public TxSettings DeepClone(TxSettings obj)
        {
            // The target's list is replaced by a new list, so later edits to either instance's
            // addresses do not affect the other. The strings themselves are immutable.
            obj.RoutingScheme = RoutingScheme;
            obj.MulticastAddresses = new List<string>(MulticastAddresses);
            obj.IsStreamEncrypted = IsStreamEncrypted;
            obj.EncodingQuality = EncodingQuality;
            obj.GuestConstraint = GuestConstraint;
            obj.ShowConnectedUser = ShowConnectedUser;
            obj.ShowPreviewsWhenUserConnected = ShowPreviewsWhenUserConnected;
            obj.IsAdvancedDisplayModesEnabled = IsAdvancedDisplayModesEnabled;
            return obj;
        }

        /// <summary>
        /// Creates a new instance of TxSettings a copies values of data members of current instance.
        /// </summary>
        /// <returns>A copied instance of TxSettings.</returns>
        public virtual object DeepClone()
        {
            // The target is built from the current address count, and DeepClone then overwrites
            // its generated list with a copy of this instance's list.
            return DeepClone(new TxSettings(this.MulticastAddresses.Count));
        }
        #endregion
    }
}
