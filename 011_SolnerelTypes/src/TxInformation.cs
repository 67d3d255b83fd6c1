using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using FrameworkHelper;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about a transmitter.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about a transmitter.")]
    public class TxInformation : IEquatable<TxInformation>, IDeepCloneable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.TxInformation"/> class.
        /// </summary>
        public TxInformation() { }

        #endregion

        #region Public properties

        /// <summary>
        /// UUID (Universally Unique Identifier) of the connected master receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectedReceiverUuid", Description = "UUID (Universally Unique Identifier) of the connected master receiver.", IsRequired = true)]
        public string ConnectedReceiverUuid { get; set; }

        /// <summary>
        /// Constraints on the connection of a guest.
        /// </summary>
        [DataMember]
        [Obsolete("Guest constraints are now found directly in TxSettings")]
        public GuestConnectionConstraint ConnectedReceiverGuestConstraint { get; set; }

        /// <summary>
        /// List of the UUIDs (Universally Unique Identifier) of the receivers connected as guests.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectedGuestReceiverUuids", Description = "List of the UUIDs (Universally Unique Identifier) of the receivers connected as guests.", AllowMultiple = true, IsRequired = true)]
        public HashSet<string> ConnectedGuestReceiverUuids { get; set; }

        /// <summary>
        /// Collection holding the fixed EDID settings, indexed by input port number.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FixedEdidsByInput", Description = "Collection holding the fixed EDID settings, indexed by input port number.", AllowMultiple = true, IsRequired = false)]
        public Dictionary<int, TxEdidInformation> FixedEdidsByInput { get; set; } = new Dictionary<int, TxEdidInformation>(4);

        /// <summary>
        /// User name of the connected master.
        /// Null if <see cref="TxSettings.ShowConnectedUser"/> is false
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ConnectedUsername", Description = "User name of the connected master. Null if TxSettings.ShowConnectedUser is false", IsRequired = true)]
        public string ConnectedUsername { get; set; }

        /// <summary>
        /// Revision of the thumbnails currently available.
        /// </summary>
        [DataMember]
        [Obsolete("PreviewsRevision is deprecated, please use ThumbnailRevisionByInput instead.")]
        public ulong PreviewsRevision { get; set; }

        /// <summary>
        /// Revision of the thumbnails currently available, indexed by input port number.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ThumbnailRevisionByInput", Description = "Revision of the thumbnails currently available, indexed by input port number.", AllowMultiple = true, IsRequired = false)]
        public Dictionary<int, ulong> ThumbnailRevisionByInput { get; set; }

        /// <summary>
        /// Encryption mode.
        /// </summary>
        [DataMember]
        [Obsolete("EncryptionMode is deprecated, please use IsStreamEncrypted in TxSettings instead. USB is always encrypted now.")]
        public EncryptionMode EncryptionMode { get; set; }

        /// <summary>
        /// Flags providing additional information about the transmitter.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "InformationFlags", Description = "Flags providing additional information about the transmitter.", AllowMultiple = true, IsRequired = false)]
        [ApiAllowableValues("InformationFlags", typeof(TxInformationFlags))]
        public TxInformationFlags InformationFlags { get; set; }

        /// <summary>
        /// Information about the streams, ordered by input port number.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "StreamsInformation", Description = "Information about the streams, ordered by input port number.", AllowMultiple = true, IsRequired = false)]
        public StreamInformation[] StreamsInformation { get; set; } = new StreamInformation[0];

        #endregion

        #region IEquatable

        /// <summary> Implements operator == </summary>
        public static bool operator ==(TxInformation left, TxInformation right)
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

            // Both are non-null here, so this goes to the typed Equals and its null, type and
            // field checks.
            return left.Equals(right);
        }

        /// <summary> Implements operator != </summary>
        public static bool operator !=(TxInformation left, TxInformation right) { return !(left == right); }

        /// <summary> Implements Equals </summary>
        public override bool Equals(object obj) { return Equals(obj as TxInformation); }

        /// <summary> Implements Equals </summary>
        public bool Equals(TxInformation other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // An exact runtime type match is required, so an instance of a derived type is never
            // equal to a base instance holding the same values.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Fields
            var rVal = ConnectedReceiverUuid == other.ConnectedReceiverUuid
                && DictionaryHelper.CompareDictionaries(ThumbnailRevisionByInput, other.ThumbnailRevisionByInput)
                && InformationFlags == other.InformationFlags
                && ConnectedUsername == other.ConnectedUsername;

            // The obsolete properties ConnectedReceiverGuestConstraint, PreviewsRevision and
            // EncryptionMode are not compared here, so instances that differ only in them are
            // equal.
            if (rVal)
            {
                // A null set and an empty set count as different. Two non-null sets are compared
                // without regard to order.
                if ((ConnectedGuestReceiverUuids == null) != (other.ConnectedGuestReceiverUuids == null))
                {
                    rVal = false;
                }
                else if (ConnectedGuestReceiverUuids != null)
                {
                    rVal = ConnectedGuestReceiverUuids.SetEquals(other.ConnectedGuestReceiverUuids);
                }
            }

            if (rVal)
            {
                rVal = FrameworkHelper.DictionaryHelper.CompareDictionaries<int, TxEdidInformation>(FixedEdidsByInput, other.FixedEdidsByInput);
            }
            if (rVal)
            {
                rVal = FrameworkHelper.DictionaryHelper.CompareDictionaries(ThumbnailRevisionByInput, other.ThumbnailRevisionByInput);
            }
            if (rVal)
            {
                // A null array and an empty array count as different. Two non-null arrays must
                // hold equal streams in the same order.
                if ((StreamsInformation == null) != (other.StreamsInformation == null))
                {
                    rVal = false;
                }
                else if (StreamsInformation != null)
                {
                    rVal = StreamsInformation.SequenceEqual(other.StreamsInformation);
                }
            }

            return rVal;
        }

        /// <summary>
        /// Implements GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            // Each step shifts the running value left by 2, ORs in the value shifted right by 30,
            // then adds the next hash. For example, 1 becomes 4 plus the next hash.
            var rVal = ConnectedReceiverUuid?.GetHashCode() ?? 0;
            if (ConnectedGuestReceiverUuids != null)
            {
                // Entry hashes are summed, so the set's enumeration order does not matter. Null entries add nothing.
                foreach (var kvp in ConnectedGuestReceiverUuids)
                {
                    if (kvp != null)
                    {
                        rVal += kvp.GetHashCode();
                    }
                }
            }

            if (FixedEdidsByInput != null)
            {
                // Only the values are mixed in, summed so that enumeration order does not
                // matter.
                foreach (var kvp in FixedEdidsByInput)
                {
                    rVal += kvp.Value?.GetHashCode() ?? 0;
                }
            }
            if (ThumbnailRevisionByInput != null)
            {
                foreach (var kvp in ThumbnailRevisionByInput)
                {
                    // Each key/value pair's own hash is mixed in.
                    rVal += kvp.GetHashCode();
                }
            }
            
            // The obsolete properties are left out of the hash, as Equals does not compare
            // them.
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + InformationFlags.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + (ConnectedUsername?.GetHashCode() ?? 0);

            // Null elements add 0 but still take part in a shift step, so their position counts.
            if (StreamsInformation != null)
            {
                foreach (var info in StreamsInformation)
                {
                    rVal = ((rVal << 2) | (rVal >> 32 - 2)) + ((object)info != null ? info.GetHashCode() : 0);
                }
            }

            return rVal;
        }
        #endregion //IEquatable

        #region IDeepClonable

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public TxInformation DeepClone(TxInformation obj)
        {
            // Fills the supplied instance and returns it, which lets a caller reuse an existing
            // object.
            obj.ConnectedReceiverUuid = ConnectedReceiverUuid;
            if (ConnectedGuestReceiverUuids != null)
            {
                obj.ConnectedGuestReceiverUuids = new HashSet<string>(ConnectedGuestReceiverUuids);
            }
            else
            {
                obj.ConnectedGuestReceiverUuids = null;
            }
            if (FixedEdidsByInput != null)
            {
                obj.FixedEdidsByInput = new Dictionary<int, TxEdidInformation>(FixedEdidsByInput.Count);
                foreach (var kvp in FixedEdidsByInput)
                {
                    // Each EDID entry is cloned, so the copy shares no TxEdidInformation instances
                    // with the source. A null value here would throw.
                    obj.FixedEdidsByInput.Add(kvp.Key, kvp.Value.DeepClone() as TxEdidInformation);
                }
            }
            else
            {
                obj.FixedEdidsByInput = null;
            }
            obj.PreviewsRevision = PreviewsRevision;
            obj.ConnectedReceiverGuestConstraint = ConnectedReceiverGuestConstraint;
            obj.EncryptionMode = EncryptionMode;
            if (ThumbnailRevisionByInput != null)
            {
                // The values are ulong, so a shallow dictionary copy already makes an independent
                // copy.
                obj.ThumbnailRevisionByInput = new Dictionary<int, ulong>(ThumbnailRevisionByInput);
            }
            else
            {
                obj.ThumbnailRevisionByInput = null;
            }

            obj.InformationFlags = InformationFlags;
            obj.ConnectedUsername = ConnectedUsername;
            if (StreamsInformation != null)
            {
                obj.StreamsInformation = new StreamInformation[StreamsInformation.Length];
                for (int x = 0; x < StreamsInformation.Length; x++)
                {
                    // Null slots stay null in the copy, and the length is preserved.
                    obj.StreamsInformation[x] = StreamsInformation[x]?.DeepClone() as StreamInformation;
                }
            }
            else
            {
                obj.StreamsInformation = null;
            }

            return obj;
        }

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public virtual object DeepClone()
        {
            // A fresh instance starts with the property defaults, and every property is then
            // overwritten.
            return this.DeepClone(new TxInformation());
        }

        #endregion //IDeepCloneable
    }
}
