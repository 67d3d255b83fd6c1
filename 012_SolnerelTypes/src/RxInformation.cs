/*
 * Holds a receiver's state: its current connection, login and guest flags, applied mapping,
 * language and keyboard, USB devices, detected and authorized transmitters, network-scan info, an
 * aggregations counter and its monitor layout. Equals first compares the scalar and object
 * members. It then checks the deprecated transmitter UUID only when ConnectionId is null or empty,
 * and then each collection, treating a null collection as equal only to another null one.
 * GetHashCode follows the same branches, so equal instances hash alike. Cloning fills a
 * caller-supplied instance through the public DeepClone overload, copying the collections into new
 * containers and cloning nested objects through their own DeepClone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Information specific to receivers.")]
    public class RxInformation : IEquatable<RxInformation>, IDeepCloneable
    {
        /// <summary>
        /// Still a data member, so it is still serialized. Equals and GetHashCode read it only when
        /// ConnectionId is null or empty.
        /// </summary>
        [DataMember]
        [System.Obsolete("ConnectedTransmitterUuid is deprecated, please use ConnectionId and ConnectionName instead.")]
        [ApiMember(Name = "ConnectedTransmitterUuid", Description = "UUID (Universally Unique Identifier) of the connected transmitter.", IsRequired = false)]
        public string ConnectedTransmitterUuid { get; set; }

        /// <summary>
        /// When this is null or empty, equality and hashing fall back to ConnectedTransmitterUuid.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ConnectionId", Description = "UUID (Universally Unique Identifier) of the connection. Is either the UUID of the transmitter (for connection to a single transmitter) or the aggregation ID (for connection to an aggregation of transmitters).", IsRequired = false)]
        public string ConnectionId { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ConnectionName", Description = "The name of the connection. For connection to a single transmitter, this is its UUID. For aggregations, it is the name of the aggregation.", IsRequired = false)]
        public string ConnectionName { get; set; }

        [DataMember]
        [ApiMember(Name = "IsConnectedAsGuest", Description = "Indicates whether the receiver is connected as guest on the transmitter. Relevant only if the receiver is connected. Otherwise, the value should be related to the last connection state.", IsRequired = true)]
        public bool IsConnectedAsGuest { get; set; }

        [DataMember]
        [ApiMember(Name = "IsUserLoggedIn", Description = "Indicates whether a user is logged in on the receiver.", IsRequired = true)]
        public bool IsUserLoggedIn { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AppliedConnectionMapping", Description = "The applied connection mapping.", IsRequired = false)]
        public ConnectionMapping AppliedConnectionMapping { get; set; }

        [DataMember]
        [ApiMember(Name = "TransmittersAuthorizedForLoggedInUser", Description = "Collection holding the UUIDs of the transmitters available to the logged-in user.", IsRequired = true, AllowMultiple = true)]
        public HashSet<string> TransmittersAuthorizedForLoggedInUser { get; set; } = new HashSet<string>();

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "CurrentLanguage", Description = "Language used on the receiver.", IsRequired = false)]
        public LocaleDetails CurrentLanguage { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "CurrentKeyboard", Description = "Keyboard used on the receiver.", IsRequired = false)]
        public KeyboardLayoutDetails CurrentKeyboard { get; set; }

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "USBDevices", Description = "List of USB devices present on the receiver.", IsRequired = false, AllowMultiple = true)]
        public List<USBDeviceInfo> USBDevices { get; set; } = new List<USBDeviceInfo>();

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "TransmittersDetected", Description = "Collection holding the UUIDs of the transmitters detected by the receiver.", IsRequired = false, AllowMultiple = true)]
        public HashSet<string> TransmittersDetected { get; set; } = new HashSet<string>();

        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IPScanInfo", Description = "Information about the receiver's network scan for transmitters.", IsRequired = false)]
        public IPScanInfo IPScanInfo { get; set; } = new IPScanInfo();

        [DataMember]
        [ApiMember(Name = "AggregationsMark", Description = "Mark for the list of aggregations. This value is incremented each time the list of aggregations is modified.", IsRequired = false)]
        public long AggregationsMark { get; set; } = 1;

        [DataMember]
        [ApiMember(Name = "PhysicalMonitorsLayout", Description = "The physical layout of the receiver's monitors.", IsRequired = false)]
        public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; set; }

        #region Operators

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator ==(RxInformation left, RxInformation right)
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

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator !=(RxInformation left, RxInformation right)
        {
            return !(left == right);
        }

        #endregion

        #region Public Instance Methods

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as RxInformation);
        }

        /// <inheritdoc />
        public bool Equals(RxInformation other)
        {
            // Uses the overloaded ==, which settles a null other through reference checks alone
            // and so does not re-enter this method.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An exact runtime type check, so a derived receiver type never equals a plain
            // RxInformation.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // The members here are compared with their own == operators. The collections and the
            // applied mapping follow below with null-aware checks.
            bool ret = (ConnectionId == other.ConnectionId) &&
                       (ConnectionName == other.ConnectionName) &&
                       (IsConnectedAsGuest == other.IsConnectedAsGuest) &&
                       (IsUserLoggedIn == other.IsUserLoggedIn) &&
                       (CurrentKeyboard == other.CurrentKeyboard) &&
                       (CurrentLanguage == other.CurrentLanguage) &&
                       (IPScanInfo == other.IPScanInfo) &&
                       (AggregationsMark == other.AggregationsMark) &&
                       (PhysicalMonitorsLayout == other.PhysicalMonitorsLayout);

            // When ConnectionId is missing, the older transmitter UUID decides. Because ret is
            // true here, assigning instead of AND-ing still requires every earlier check to have
            // passed. Two instances with null ConnectionId and differing UUIDs are unequal even if
            // everything else matches.
            if (ret && string.IsNullOrEmpty(ConnectionId))
            {
                // support backward compatability of sending device with only Con.Uuid and to device with only Con.ConnectionId
                ret = ConnectedTransmitterUuid == other.ConnectedTransmitterUuid;
            }

            if (ret)
            {
                // A null set equals only a null set. When both sets are present, SetEquals ignores
                // the order of the items.
                if ((TransmittersAuthorizedForLoggedInUser == null) != (other.TransmittersAuthorizedForLoggedInUser == null))
                {
                    ret = false;
                }
                else if (TransmittersAuthorizedForLoggedInUser != null)
                {
                    ret = TransmittersAuthorizedForLoggedInUser.SetEquals(other.TransmittersAuthorizedForLoggedInUser);
                }
            }

            if (ret)
            {
                if ((USBDevices == null) != (other.USBDevices == null))
                {
                    ret = false;
                }
                else if (USBDevices != null)
                {
                    // SequenceEqual is order-sensitive and uses each device's Equals, so the same
                    // devices in a different order make the instances unequal.
                    ret = USBDevices.SequenceEqual(other.USBDevices);
                }
            }

            if (ret)
            {
                // The mapping follows the same rule: null matches only null, and otherwise the two
                // mappings are compared with ==.
                if ((AppliedConnectionMapping == null) != (other.AppliedConnectionMapping == null))
                {
                    ret = false;
                }
                else if (AppliedConnectionMapping != null)
                {
                    ret = (AppliedConnectionMapping == other.AppliedConnectionMapping);
                }
            }

            if (ret)
            {
                if ((TransmittersDetected == null) != (other.TransmittersDetected == null))
                {
                    ret = false;
                }
                else if (TransmittersDetected != null)
                {
                    ret = TransmittersDetected.SetEquals(other.TransmittersDetected);
                }
            }

            return ret;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override int GetHashCode()
        {
            // Null strings contribute zero. Each later field is folded in by shifting the running
            // hash left two bits, OR-ing in its value shifted right 30 bits and adding that
            // field's hash.
            int hash = (ConnectionId?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (ConnectionName?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + IsConnectedAsGuest.GetHashCode();
            hash = (hash << 2 | hash >> 30) + IsUserLoggedIn.GetHashCode();
            // A null keyboard or language contributes zero, as Equals accepts null for them.
            hash = (hash << 2 | hash >> 30) + (CurrentKeyboard?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (CurrentLanguage?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + (IPScanInfo?.GetHashCode() ?? 0);
            hash = (hash << 2 | hash >> 30) + AggregationsMark.GetHashCode();

            // Mirrors the Equals branch, so the old UUID affects the hash only when it can affect
            // equality.
            if (string.IsNullOrEmpty(ConnectionId))
            {
                // support backward compatability of sending device with only Con.Uuid and to device with only Con.ConnectionId
                hash = (hash << 2 | hash >> 30) + (ConnectedTransmitterUuid?.GetHashCode() ?? 0);
            }

            if (TransmittersAuthorizedForLoggedInUser != null)
            {
                // HashSet enumeration order is not defined, so the items are combined in an
                // order-independent way before being mixed into the rotating hash.
                int setHash = 0;
                foreach (string item in TransmittersAuthorizedForLoggedInUser)
                {
                    // XOR gives the same value in any order; items hashing to 6 and 3 give 5
                    // either way.
                    setHash ^= (item?.GetHashCode() ?? 0);
                }

                hash = (hash << 2 | hash >> 30) + setHash;
            }

            if (USBDevices != null)
            {
                // Folded in one device at a time in list order, matching the order-sensitive
                // SequenceEqual in Equals.
                foreach (USBDeviceInfo item in USBDevices)
                {
                    hash = (hash << 2 | hash >> 30) + (item?.GetHashCode() ?? 0);
                }
            }

            // Skipped when null, so a null mapping leaves the hash unshifted rather than adding
            // zero.
            if (AppliedConnectionMapping != null)
            {
                hash = (hash << 2 | hash >> 30) + AppliedConnectionMapping.GetHashCode();
            }

            if (TransmittersDetected != null)
            {
                // Uses the same order-independent XOR combination as the authorized set.
                int detectedHash = 0;
                foreach (string item in TransmittersDetected)
                {
                    detectedHash ^= (item?.GetHashCode() ?? 0);
                }

                hash = (hash << 2 | hash >> 30) + detectedHash;
            }

            // Mixed in last and only when a layout is present.
            if (PhysicalMonitorsLayout != null)
            {
                hash = (hash << 2 | hash >> 30) + PhysicalMonitorsLayout.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Copies this instance into the given object and returns it. obj must not be null, because
        /// its members are assigned at once. Unlike the overload in Rs232Settings, this one is
        /// public.
        /// </summary>
        public RxInformation DeepClone(RxInformation obj)
        {
            obj.ConnectedTransmitterUuid = ConnectedTransmitterUuid;
            obj.ConnectionId = ConnectionId;
            obj.ConnectionName = ConnectionName;
            obj.IsConnectedAsGuest = IsConnectedAsGuest;
            obj.IsUserLoggedIn = IsUserLoggedIn;
            // Language and keyboard are assigned by reference, so the clone shares those two
            // objects with this instance.
            obj.CurrentLanguage = CurrentLanguage;
            obj.CurrentKeyboard = CurrentKeyboard;
            // Cloned through IPScanInfo's own DeepClone and cast with as, which gives null if the
            // clone is of an unrelated type; a null source stays null.
            obj.IPScanInfo = IPScanInfo?.DeepClone() as IPScanInfo;
            obj.AggregationsMark = AggregationsMark;

            if (TransmittersAuthorizedForLoggedInUser != null)
            {
                // A new set with the same strings, so adding to or removing from the clone's set
                // leaves this one unchanged.
                obj.TransmittersAuthorizedForLoggedInUser = new HashSet<string>(TransmittersAuthorizedForLoggedInUser);
            }
            else
            {
                obj.TransmittersAuthorizedForLoggedInUser = null;
            }

            if (USBDevices != null)
            {
                // A new list holding the same device references: the list is independent, but the
                // devices themselves are shared.
                obj.USBDevices = new List<USBDeviceInfo>(USBDevices);
            }
            else
            {
                obj.USBDevices = null;
            }

            // Cloned the same way as IPScanInfo: through the object's own DeepClone with an as
            // cast, and null stays null.
            obj.AppliedConnectionMapping = AppliedConnectionMapping?.DeepClone() as ConnectionMapping;

            if (TransmittersDetected != null)
            {
                obj.TransmittersDetected = new HashSet<string>(TransmittersDetected);
            }
            else
            {
                obj.TransmittersDetected = null;
            }

            obj.PhysicalMonitorsLayout = PhysicalMonitorsLayout?.DeepClone() as PhysicalMonitorsLayout;

            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            // A fresh RxInformation starts with its default collections and IPScanInfo, all of
            // which the overload then replaces.
            return DeepClone(new RxInformation());
        }
        #endregion
    }
}
