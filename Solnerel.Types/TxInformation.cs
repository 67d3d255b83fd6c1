/*
 * Holds the state a transmitter reports: its connected master and guest receivers, per-input
 * thumbnail revisions and fixed EDID settings, per-stream information, flags and unsupported USB
 * devices. It gives this state value equality, a hash and a deep copy. Equals and GetHashCode look
 * at the same non-obsolete properties, while the three obsolete ones take part only in copying.
 * DeepClone() allocates a fresh instance and passes it to DeepClone(TxInformation), which
 * overwrites every property of that target and returns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FrameworkHelper;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// Information about a transmitter.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Information about a transmitter.")]
    public class TxInformation : IEquatable<TxInformation>, IDeepCloneable
    {
        /// <summary>
        /// UUID (Universally Unique Identifier) of the connected master receiver.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedReceiverUuid), Description = "UUID (Universally Unique Identifier) of the connected master receiver.", IsRequired = true)]
        public String ConnectedReceiverUuid
        {
            get;
            set;
        }

        /// <summary>
        /// List of the UUIDs (Universally Unique Identifier) of the receivers connected as guests.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedGuestReceiverUuids), Description = "List of the UUIDs (Universally Unique Identifier) of the receivers connected as guests.", AllowMultiple = true, IsRequired = true)]
        public HashSet<String> ConnectedGuestReceiverUuids { get; set; } = new HashSet<String>();


        /// <summary>
        /// Revision of the thumbnails currently available, indexed by input port number.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(ThumbnailRevisionByInput), Description = "Revision of the thumbnails currently available, indexed by input port number.", AllowMultiple = true, IsRequired = false)]
        public Dictionary<int, ulong> ThumbnailRevisionByInput { get; set; } = new Dictionary<int, ulong>(4);

        /// <summary>
        /// PreviewsRevision has no part in Equals or GetHashCode and is only carried across by
        /// DeepClone, so two instances that differ only here still compare equal.
        /// </summary>
        [DataMember]
        [Obsolete("PreviewsRevision is deprecated, please use ThumbnailRevisionByInput instead.")]
        public ulong PreviewsRevision
        {
            get;
            set;
        }

        /// <summary>
        /// Guest connection constraint for the connected receiver.
        /// </summary>
        [DataMember]
        [Obsolete("Guest constraints are now found directly in TxSettings")]
        public GuestConnectionConstraint ConnectedReceiverGuestConstraint
        {
            get;
            set;
        }

        /// <summary>
        /// Collection holding the fixed EDID settings, indexed by input port number.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(FixedEdidsByInput), Description = "Collection holding the fixed EDID settings, indexed by input port number.", AllowMultiple = true, IsRequired = false)]
        public Dictionary<int, TxEdidInformation> FixedEdidsByInput
        {
            // The initial capacity of 4 is only a sizing hint; any number of input ports can be
            // added.
            get;
            set;
        } = new Dictionary<int, TxEdidInformation>(4);

        /// <summary>
        /// Encryption mode of the stream.
        /// </summary>
        [DataMember]
        [Obsolete("EncryptionMode is deprecated, please use IsStreamEncrypted in TxSettings instead. USB is always encrypted now.")]
        public EncryptionMode EncryptionMode
        {
            get;
            set;
        }

        /// <summary>
        /// Information about the streams, ordered by input port number.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(StreamsInformation), Description = "Information about the streams, ordered by input port number.", AllowMultiple = true, IsRequired = false)]
        public StreamInformation[] StreamsInformation
        {
            // A new instance starts with an empty array. Equals matches position i against
            // position i of the other instance, so the order of the streams is part of the value.
            get;
            set;
        } = new StreamInformation[0];

        /// <summary>
        /// Flags providing additional information about the transmitter.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(InformationFlags), Description = "Flags providing additional information about the transmitter.", AllowMultiple = true, IsRequired = false)]
        [ApiAllowableValues(nameof(InformationFlags), typeof(TxInformationFlags))]
        public TxInformationFlags InformationFlags
        {
            get;
            set;
        }

        /// <summary>
        /// User name of the connected master. Null if TxSettings.ShowConnectedUser is false
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(ConnectedUsername), Description = "User name of the connected master. Null if TxSettings.ShowConnectedUser is false", IsRequired = true)]
        public String ConnectedUsername
        {
            get;
            set;
        }

        /// <summary>
        /// Unsupported USB devices
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(UnsupportedUsbDevices), Description = "Unsupported USB devices.", IsRequired = false)]
        public HashSet<UnsupportedUsbDevice> UnsupportedUsbDevices { get; set; } = new HashSet<UnsupportedUsbDevice>();

        /// <summary>
        /// Friendly name of the connected master receiver.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(ConnectedReceiverFriendlyName), Description = "Friendly name of the connected master receiver.", IsRequired = false)]
        public String ConnectedReceiverFriendlyName
        {
            get;
            set;
        }

        /// <summary>
        /// List of the friendly name of the receivers connected as guests.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = nameof(ConnectedGuestReceiverFriendlyNamesByUuid), Description = "List of the friendly name of the receivers connected as guests.", AllowMultiple = true, IsRequired = false)]
        public Dictionary<String, String> ConnectedGuestReceiverFriendlyNamesByUuid { get; set; } = new Dictionary<String, String>();

        /// <summary>
        /// The reference check makes two nulls equal and short-cuts identical instances. If exactly
        /// one side is null the result is false; otherwise the comparison is done by
        /// Equals(TxInformation).
        /// </summary>
        public static bool operator ==(TxInformation left, TxInformation right)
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
        /// Defined through == so the two operators can never disagree.
        /// </summary>
        public static bool operator !=(TxInformation left, TxInformation right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Any object that is not a TxInformation becomes null through the as cast, and
        /// Equals(TxInformation) returns false for null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as TxInformation);
        }

        public bool Equals(TxInformation other)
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
            // a plain TxInformation, even when all shared properties match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Scalar properties, the thumbnail dictionary and the USB device set are checked
            // first. The device set is compared with SetEquals, so order is ignored, and a null
            // set equals only another null set.
            bool isEqual = ConnectedReceiverUuid == other.ConnectedReceiverUuid
                        && DictionaryHelper.CompareDictionaries(ThumbnailRevisionByInput, other.ThumbnailRevisionByInput)
                        && InformationFlags == other.InformationFlags
                        && ConnectedUsername == other.ConnectedUsername
                        && ConnectedReceiverFriendlyName == other.ConnectedReceiverFriendlyName
                        && (UnsupportedUsbDevices == null ? other.UnsupportedUsbDevices == null : other.UnsupportedUsbDevices != null && UnsupportedUsbDevices.SetEquals(other.UnsupportedUsbDevices));

            if (isEqual)
            {
                // A null set on exactly one side means the instances differ. Two null sets count
                // as equal, and two non-null sets are compared by membership regardless of order.
                if (ConnectedGuestReceiverUuids == null != (other.ConnectedGuestReceiverUuids == null))
                {
                    isEqual = false;
                }
                else if (ConnectedGuestReceiverUuids != null)
                {
                    isEqual = ConnectedGuestReceiverUuids.SetEquals(other.ConnectedGuestReceiverUuids);
                }
            }

            if (isEqual)
            {
                // EDID settings are compared per input port key through DictionaryHelper.
                isEqual = DictionaryHelper.CompareDictionaries(FixedEdidsByInput, other.FixedEdidsByInput);
            }

            if (isEqual)
            {
                isEqual = DictionaryHelper.CompareDictionaries(ThumbnailRevisionByInput, other.ThumbnailRevisionByInput);
            }

            if (isEqual)
            {
                // Stream arrays are compared element by element in order, so the same streams at
                // different positions are unequal. A null array equals only another null array.
                if (StreamsInformation == null != (other.StreamsInformation == null))
                {
                    isEqual = false;
                }
                else if (StreamsInformation != null)
                {
                    isEqual = StreamsInformation.SequenceEqual(other.StreamsInformation);
                }
            }

            if (isEqual)
            {
                // Guest friendly names are compared by UUID key as the last step, and only if
                // every earlier step matched.
                isEqual = DictionaryHelper.CompareDictionaries(ConnectedGuestReceiverFriendlyNamesByUuid, other.ConnectedGuestReceiverFriendlyNamesByUuid);
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash starts from the master receiver UUID, with 0 for a missing one so that
                // null still hashes.
                int hashCode = ConnectedReceiverUuid?.GetHashCode() ?? 0;

                // The set and the dictionaries are summed, so their enumeration order does not
                // matter, as Equals compares them by content.
                if (ConnectedGuestReceiverUuids != null)
                {
                    foreach (string guestReceiverUuid in ConnectedGuestReceiverUuids)
                    {
                        if (!ReferenceEquals(guestReceiverUuid, null))
                        {
                            hashCode += guestReceiverUuid.GetHashCode();
                        }
                    }
                }

                if (FixedEdidsByInput != null)
                {
                    // Only the EDID values are summed and the keys add nothing, so moving a value
                    // to another input port leaves this part of the hash unchanged.
                    foreach (KeyValuePair<int, TxEdidInformation> input in FixedEdidsByInput)
                    {
                        hashCode += input.Value?.GetHashCode() ?? 0;
                    }
                }

                if (ThumbnailRevisionByInput != null)
                {
                    foreach (KeyValuePair<int, ulong> input in ThumbnailRevisionByInput)
                    {
                        hashCode += input.GetHashCode();
                    }
                }

                // The obsolete properties are left out, as Equals does not compare them.

                hashCode = ((hashCode << 2) | (hashCode >> 30)) + this.InformationFlags.GetHashCode();
                // Each mixing step shifts the running hash left by two bits, ORs in the bits moved
                // down from the top, then adds the next field, which makes field order matter. For
                // example, a running value of 1 becomes (1 << 2) | (1 >> 30) = 4 before the
                // username hash is added.
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ConnectedUsername?.GetHashCode() ?? 0);


                if (UnsupportedUsbDevices != null)
                {
                    // Device hashes are summed before they are mixed in, so the order-free
                    // SetEquals and the hash agree. A null set skips this step entirely.
                    int devicesHash = 0;
                    foreach (UnsupportedUsbDevice unsupportedUsbDevice in UnsupportedUsbDevices)
                    {
                        devicesHash += unsupportedUsbDevice?.GetHashCode() ?? 0;
                    }
                    hashCode = ((hashCode << 2) | (hashCode >> 30)) + devicesHash;
                }

                if (StreamsInformation != null)
                {
                    // Streams are mixed in one after another, so their order counts, as it does in
                    // SequenceEqual. A null entry adds 0.
                    foreach (StreamInformation streamInformation in StreamsInformation)
                    {
                        hashCode = ((hashCode << 2) | (hashCode >> 30)) + (streamInformation != null ? streamInformation.GetHashCode() : 0);
                    }
                }

                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ConnectedReceiverFriendlyName?.GetHashCode() ?? 0);
                if (ConnectedGuestReceiverFriendlyNamesByUuid != null)
                {
                    // Only the friendly names are summed, not their UUID keys.
                    foreach (KeyValuePair<String, String> input in ConnectedGuestReceiverFriendlyNamesByUuid)
                    {
                        hashCode += input.Value?.GetHashCode() ?? 0;
                    }
                }

                return hashCode;
            }
        }

        /// <summary>
        /// Fills the given target and returns it, as DeepClone() does with a fresh instance. Each
        /// non-null collection gets a new container, so adding or removing entries on one instance
        /// leaves the other unchanged. A null collection stays null in the copy.
        /// </summary>
        public TxInformation DeepClone(TxInformation obj)
        {
            obj.ConnectedReceiverUuid = this.ConnectedReceiverUuid;
            if (this.ConnectedGuestReceiverUuids != null)
            {
                obj.ConnectedGuestReceiverUuids = new HashSet<String>(this.ConnectedGuestReceiverUuids);
            }
            else
            {
                obj.ConnectedGuestReceiverUuids = null;
            }
            if (this.FixedEdidsByInput != null)
            {
                obj.FixedEdidsByInput = new Dictionary<int, TxEdidInformation>(this.FixedEdidsByInput.Count);
                // EDID entries are cloned one by one through their own DeepClone and keep their
                // input port keys.
                foreach (KeyValuePair<int, TxEdidInformation> input in this.FixedEdidsByInput)
                {
                    obj.FixedEdidsByInput.Add(input.Key, input.Value.DeepClone() as TxEdidInformation);
                }
            }
            else
            {
                obj.FixedEdidsByInput = null;
            }
            // The obsolete values are still copied, so the clone keeps them even though equality
            // ignores them.
            obj.PreviewsRevision = this.PreviewsRevision;
            obj.ConnectedReceiverGuestConstraint = this.ConnectedReceiverGuestConstraint;
            obj.EncryptionMode = this.EncryptionMode;
            if (this.ThumbnailRevisionByInput != null)
            {
                obj.ThumbnailRevisionByInput = new Dictionary<int, ulong>(this.ThumbnailRevisionByInput);
            }
            else
            {
                obj.ThumbnailRevisionByInput = null;
            }
            obj.InformationFlags = this.InformationFlags;
            obj.ConnectedUsername = this.ConnectedUsername;
            // The copy gets its own set holding the same device entries.
            obj.UnsupportedUsbDevices = this.UnsupportedUsbDevices == null ? null : new HashSet<UnsupportedUsbDevice>(this.UnsupportedUsbDevices);
            if (this.StreamsInformation != null)
            {
                obj.StreamsInformation = new StreamInformation[this.StreamsInformation.Length];
                // The copy keeps the length and the positions of the original array, and a null
                // slot stays null.
                for (int i = 0; i < this.StreamsInformation.Length; i++)
                {
                    obj.StreamsInformation[i] = this.StreamsInformation[i]?.DeepClone() as StreamInformation;
                }
            }
            else
            {
                obj.StreamsInformation = null;
            }
            obj.ConnectedReceiverFriendlyName = this.ConnectedReceiverFriendlyName;
            if (this.ConnectedGuestReceiverFriendlyNamesByUuid != null)
            {
                obj.ConnectedGuestReceiverFriendlyNamesByUuid = new Dictionary<String, String>(this.ConnectedGuestReceiverFriendlyNamesByUuid);
            }
            else
            {
                obj.ConnectedGuestReceiverFriendlyNamesByUuid = null;
            }
            return obj;
        }

        /// <summary>
        /// Virtual so that a derived type can clone into an instance of its own type. The overload
        /// above sets only TxInformation properties.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new TxInformation());
        }
    }
}
