using System;
using System.Collections.Generic;
using ServiceStack;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// Information specific to receivers.
    /// </summary>
    [Api(Description = "Information specific to receivers.")]
    [Serializable]
    [DataContract]
    public class RxInformation : IEquatable<RxInformation>, IDeepCloneable
    {
        /// <summary>
        /// UUID (Universally Unique Identifier) of the connected transmitter.
        /// </summary>
        /// <remarks>
        /// For connections to aggregations, this value will be equal to
        /// aggregation creator's UUID.
        /// </remarks>
        [DataMember]
        [Obsolete("ConnectedTransmitterUuid is deprecated, please use ConnectionId and ConnectionName instead.")]
        [ApiMember(Name = "ConnectedTransmitterUuid", Description = "UUID (Universally Unique Identifier) of the connected transmitter.", IsRequired = false)]
        public string ConnectedTransmitterUuid { get; set; }

        /// <summary>
        /// Gets or sets the connection identifier.
        /// </summary>
        /// <value>The connection identifier. Is either the UUID of the transmitter (for connection to a single transmitter) or the aggregation ID (for connection to an aggregation of transmitters).</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ConnectionId", Description = "UUID (Universally Unique Identifier) of the connection. Is either the UUID of the transmitter (for connection to a single transmitter) or the aggregation ID (for connection to an aggregation of transmitters).", IsRequired = false)]
        public string ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets the name of the connection.
        /// </summary>
        /// <value>The name of the connection. For connection to a single transmitter, this is its UUID. For aggregations, it is the name of the aggregation.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ConnectionName", Description = "The name of the connection. For connection to a single transmitter, this is its UUID. For aggregations, it is the name of the aggregation.", IsRequired = false)]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Indicates whether the receiver is connected as guest on the transmitter.
        /// </summary>
        /// <remarks>
        /// This flag is only relevant if the receiver is already connected. 
        /// Otherwise, the value in the property should be related to the last 
        /// connection state.
        /// </remarks>
        [DataMember]
        [ApiMember(Name = "IsConnectedAsGuest", Description = "Indicates whether the receiver is connected as guest on the transmitter. Relevant only if the receiver is connected. Otherwise, the value should be related to the last connection state.", IsRequired = true)]
        public bool IsConnectedAsGuest { get; set; }


        /// <summary>
        /// Indicates whether a user is logged in on the receiver.
        /// </summary>
        /// <value><c>true</c> if user is logged in; otherwise, <c>false</c>.</value>
        [DataMember]
        [ApiMember(Name = "IsUserLoggedIn", Description = "Indicates whether a user is logged in on the receiver.", IsRequired = true)]
        public bool IsUserLoggedIn { get; set; }

        /// <summary>
        /// Gets or sets the list of transmitters authorized to be connected to the receiver for the logged in user.
        /// </summary>
        /// <value>The transmitters authorized for logged in user.</value>
        [DataMember]
        [ApiMember(Name = "TransmittersAuthorizedForLoggedInUser", Description = "Collection holding the UUIDs of the transmitters available to the logged-in user.", AllowMultiple = true, IsRequired = true)]
        public HashSet<string> TransmittersAuthorizedForLoggedInUser { get; set; } = new HashSet<string>();

        /// <summary>
        /// List of USB devices present on the receiver.
        /// </summary>
        /// <value>The available usb devices.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "USBDevices", Description = "List of USB devices present on the receiver.", AllowMultiple = true, IsRequired = false)]
        public List<USBDeviceInfo> USBDevices { get; set; } = new List<USBDeviceInfo>();

        /// <summary>
        /// Gets or sets connection mapping currently applied on the current connection.
        /// </summary>
        /// <value>The applied connection mapping.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "AppliedConnectionMapping", Description = "The applied connection mapping.", IsRequired = false)]
        public ConnectionMapping AppliedConnectionMapping { get; set; }

        /// <summary>
        /// Gets or sets the current language on the receiver.
        /// </summary>
        /// <value>The language.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "CurrentLanguage", Description = "Language used on the receiver.", IsRequired = false)]
        public LocaleDetails CurrentLanguage { get; set; }

        /// <summary>
        /// Gets or sets the keyboard currently applied on the receiver.
        /// </summary>
        /// <value>The current keyboard.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "CurrentKeyboard", Description = "Keyboard used on the receiver.", IsRequired = false)]
        public KeyboardLayoutDetails CurrentKeyboard { get; set; }

        /// <summary>
        /// Collection holding the UUIDs of the transmitters detected by the receiver.
        /// </summary>
        /// <value>The transmitters detected.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "TransmittersDetected", Description = "Collection holding the UUIDs of the transmitters detected by the receiver.", AllowMultiple = true, IsRequired = false)]
        public HashSet<string> TransmittersDetected { get; set; } = new HashSet<string>();

        /// <summary>
        /// Gets or sets information about the receiver's network scan for transmitters.
        /// </summary>
        /// <value>The network scan information.</value>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IPScanInfo", Description = "Information about the receiver's network scan for transmitters.", IsRequired = false)]
        public IPScanInfo IPScanInfo { get; set; } = new IPScanInfo();

        /// <summary>
        /// Gets or sets the physical layout of the receiver's monitors.
        /// </summary>
        /// <value>The layout of the physical monitors.</value>
        [DataMember]
        [Obsolete("PhysicalMonitorsLayout is deprecated, please use PhysicalMonitorsLayout from RxSettings instead.")]
        [ApiMember(Name = "PhysicalMonitorsLayout", Description = "The physical layout of the receiver's monitors.", IsRequired = false)]
        public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; set; }

        /// <summary>
        /// Indicates whether a user has made changes to the language setting 
        /// through the OSD.
        /// </summary>
        /// <value><c>true</c> if the language was set by the user; otherwise, <c>false</c>.</value>
        [DataMember]
        [ApiMember(Name = "IsLanguageSetByRxUser", Description = "Indicates whether a user has made changes to the language setting through the OSD.", IsRequired = true)]
        public bool IsLanguageSetByRxUser { get; set; }

        /// <summary>
        /// Indicates whether a user has made changes to the keyboard setting 
        /// through the OSD.
        /// </summary>
        /// <value><c>true</c> if the keyboard was set by the user; otherwise, <c>false</c>.</value>
        [DataMember]
        [ApiMember(Name = "IsKeyboardSetByRxUser", Description = "Indicates whether a user has made changes to the keyboard setting through the OSD.", IsRequired = true)]
        public bool IsKeyboardSetByRxUser { get; set; }

        /// <summary>
        /// Mark for the list of aggregations.
        /// </summary>
        /// <remarks>
        /// This value is incremented each time the list of aggregations is modified.
        /// </remarks>
        /// <value>The aggregations mark.</value>
        [DataMember]
        [ApiMember(Name = "AggregationsMark", Description = "Mark for the list of aggregations. This value is incremented each time the list of aggregations is modified.", IsRequired = false)]
        public long AggregationsMark { get; set; } = 1;

        /// <summary>
        /// Gets or sets the connectable state of connectable items.
        /// </summary>
        /// <value>The connectable states by identifier.</value>
        [DataMember]
        [ApiMember(Name = "ConnectableStateById", Description = "The connectable state of connectable items.", IsRequired = false)]
        public Dictionary<string, ConnectableState> ConnectableStateById { get; set; } = new Dictionary<string, ConnectableState>();

        #region Comparison operators

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(RxInformation left, RxInformation right)
        {
            // The same reference, including both operands being null, is equal without calling
            // Equals.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // Exactly one null operand is unequal; reaching Equals below therefore always means
            // left is not null.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }


        /// <summary>
        /// Implements the != operator.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(RxInformation left, RxInformation right)
        {
            // Defined through == so that the two operators can never disagree.
            return !(left == right);
        }


        /// <summary>
        /// Tests for equality between the current object and another object.
        /// </summary>
        /// <param name="obj">The object to test for equality.</param>
        /// <returns><see langword="true" /> if the objects are equal, else <see langword="false" />.</returns>
        /// <include file='.\Documentation.xml' path='Documentation/TypeInherited[@id="Method" and @name="Equals"]/*' />
        public override bool Equals(object obj)
        {
            // Any object that is not an RxInformation becomes null here, and Equals(RxInformation)
            // returns false for null.
            return Equals(obj as RxInformation);
        }


        /// <summary>
        /// Tests for equality between the current object and another of the same type.
        /// </summary>
        /// <param name="other">The other object to test for equality.</param>
        /// <returns><see langword="true" /> if the objects are equal, else <see langword="false" />.</returns>
        /// <include file='.\Documentation.xml' path='Documentation/TypeInstanceComparison[@id="Method" and @name="Equals"]/*' />
        public bool Equals(RxInformation other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Requiring the exact same runtime type keeps a derived instance from comparing equal
            // to a base instance with the same fields.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // Scalar fields are compared first and short-circuit, so the more expensive collection
            // comparisons below only run once these already agree.
            bool equal = ConnectionId == other.ConnectionId && ConnectionName == other.ConnectionName &&
                   IsConnectedAsGuest == other.IsConnectedAsGuest &&
                   IsUserLoggedIn == other.IsUserLoggedIn &&
                   CurrentKeyboard == other.CurrentKeyboard &&
                   CurrentLanguage == other.CurrentLanguage &&
                   IPScanInfo == other.IPScanInfo &&
                   AggregationsMark == other.AggregationsMark &&
                   IsLanguageSetByRxUser == other.IsLanguageSetByRxUser &&
                   IsKeyboardSetByRxUser == other.IsKeyboardSetByRxUser;

            // Use deprecated ConnectedTransmitterUuid only if ConnectionId is not set - obsolete firmware
            if (equal && string.IsNullOrEmpty(ConnectionId))
            {
                equal = ConnectedTransmitterUuid == other.ConnectedTransmitterUuid;
            }

            // Use deprecated PhysicalMonitorsLayout only if it is set - old KVM apps
            if (equal && PhysicalMonitorsLayout != null)
            {
                equal = this.PhysicalMonitorsLayout == other.PhysicalMonitorsLayout;
            }

            if (equal)
            {
                // One side null and the other not counts as unequal, while an empty set and
                // another empty set are equal.
                if (TransmittersAuthorizedForLoggedInUser == null != (other.TransmittersAuthorizedForLoggedInUser == null))
                {
                    equal = false;
                }
                else if (TransmittersAuthorizedForLoggedInUser != null)
                {
                    // SetEquals ignores ordering, so the same UUIDs added in a different order
                    // still compare equal.
                    equal = this.TransmittersAuthorizedForLoggedInUser.SetEquals(other.TransmittersAuthorizedForLoggedInUser);
                }
            }

            if (equal)
            {
                if ((USBDevices == null) != (other.USBDevices == null))
                {
                    equal = false;
                }
                else if (USBDevices != null)
                {
                    // Unlike the hash sets, the device list is compared in order, so the same
                    // devices in a different sequence make the objects unequal. Passing null
                    // selects the default equality comparer for USBDeviceInfo.
                    equal = USBDevices.SequenceEqual(other.USBDevices, null);
                }
            }

            if (equal)
            {
                // The null checks on both sides come first so the == below only runs when both
                // mappings are present.
                if ((AppliedConnectionMapping is null) != (other.AppliedConnectionMapping is null))
                {
                    equal = false;
                }
                else if (AppliedConnectionMapping != null)
                {
                    equal = AppliedConnectionMapping == other.AppliedConnectionMapping;
                }
            }

            if (equal)
            {
                if ((TransmittersDetected == null) != (other.TransmittersDetected == null))
                {
                    equal = false;
                }
                else if (TransmittersDetected != null)
                {
                    equal = TransmittersDetected.SetEquals(other.TransmittersDetected);
                }
            }

            if (equal)
            {
                // The null arguments are passed through to the dictionary helper as they stand;
                // this is the last check and only runs when everything above matched.
                equal = FrameworkHelper.DictionaryHelper.CompareDictionaries(ConnectableStateById, other.ConnectableStateById, null, null);
            }

            return equal;
        }

        #endregion

        #region Object model

        /// <summary>
        /// Gets the hash code of the current object.
        /// </summary>
        /// <returns>A hash code.</returns>
        /// <include file='.\Documentation.xml' path='Documentation/TypeInherited[@id="Method" and @name="GetHashCode"]/*' />
        public override int GetHashCode()
        {
            // A null ConnectionId contributes 0, the same as a null ConnectionName further down.
            int result = ConnectionId?.GetHashCode() ?? 0;

            // Each step shifts the running value left by two bits, ORs in the value shifted right
            // by 30, and then adds the next field's hash, so field order affects the result. For
            // example, 1 becomes 4 before the next hash is added, and 0x40000000 becomes 1.
            result = ((result << 2) | (result >> 30)) + (ConnectionName?.GetHashCode() ?? 0);
            result = ((result << 2) | (result >> 30)) + IsConnectedAsGuest.GetHashCode();
            result = ((result << 2) | (result >> 30)) + IsUserLoggedIn.GetHashCode();
            result = ((result << 2) | (result >> 30)) + (CurrentKeyboard?.GetHashCode() ?? 0);
            result = ((result << 2) | (result >> 30)) + (CurrentLanguage?.GetHashCode() ?? 0);
            result = ((result << 2) | (result >> 30)) + (IPScanInfo?.GetHashCode() ?? 0);
            result = ((result << 2) | (result >> 30)) + AggregationsMark.GetHashCode();
            result = ((result << 2) | (result >> 30)) + IsLanguageSetByRxUser.GetHashCode();
            result = ((result << 2) | (result >> 30)) + IsKeyboardSetByRxUser.GetHashCode();

            // Use deprecated ConnectedTransmitterUuid only if ConnectionId is not set - obsolete firmware
            if (string.IsNullOrEmpty(this.ConnectionId))
            {
                result = ((result << 2) | (result >> 30)) + (ConnectedTransmitterUuid?.GetHashCode() ?? 0);
            }

            if (TransmittersAuthorizedForLoggedInUser != null)
            {
                // Elements are summed, so the set's enumeration order does not matter, and a null
                // element contributes 0.
                int setHash = 0;
                foreach (var value in TransmittersAuthorizedForLoggedInUser)
                {
                    setHash += (value != null ? value.GetHashCode() : 0);
                }
                result = ((result << 2) | (result >> 30)) + setHash;
            }

            if (USBDevices != null)
            {
                foreach (var value in USBDevices)
                {
                    result = ((result << 2) | (result >> 30)) + (value != null ? value.GetHashCode() : 0);
                }
            }

            if (AppliedConnectionMapping != null)
            {
                result = ((result << 2) | (result >> 30)) + AppliedConnectionMapping.GetHashCode();
            }

            if (TransmittersDetected != null)
            {
                int setHash = 0;
                foreach (var value in TransmittersDetected)
                {
                    setHash += (value != null ? value.GetHashCode() : 0);
                }
                result = ((result << 2) | (result >> 30)) + setHash;
            }

            // Use deprecated PhysicalMonitorsLayout only if it is set - old KVM apps
            if (this.PhysicalMonitorsLayout != null)
            {
                result = ((result << 2) | (result >> 30)) + this.PhysicalMonitorsLayout.GetHashCode();
            }

            if (ConnectableStateById != null)
            {
                // Only the values are mixed in; the keys do not contribute to the hash.
                foreach (var value in ConnectableStateById)
                {
                    result = ((result << 2) | (result >> 30)) + value.Value.GetHashCode();
                }
            }
            return result;
        }

        /// <summary>
        /// Deep-clones the current object into a specified object.
        /// </summary>
        /// <param name="obj">The object into which the current object has to be cloned.</param>
        /// <returns>The object representing a deep-clone of the current object.</returns>
        /// <remarks>
        /// This clone method is designed to be used (and be directly accessible) by the
        /// members of the class hierarchy.
        /// </remarks>
        public RxInformation DeepClone(RxInformation obj)
        {
            // The target passed in is overwritten field by field and returned, so a caller that
            // passes an existing instance gets that same instance back, not a new one.
            obj.ConnectedTransmitterUuid = ConnectedTransmitterUuid;
            obj.ConnectionId = ConnectionId;
            obj.ConnectionName = ConnectionName;
            obj.IsConnectedAsGuest = IsConnectedAsGuest;
            obj.IsUserLoggedIn = IsUserLoggedIn;
            obj.CurrentLanguage = CurrentLanguage;
            obj.CurrentKeyboard = CurrentKeyboard;
            // A null IPScanInfo stays null on the target. The cast yields null if DeepClone
            // returns a different type.
            obj.IPScanInfo = IPScanInfo?.DeepClone() as IPScanInfo;
            obj.AggregationsMark = AggregationsMark;
            obj.IsLanguageSetByRxUser = IsLanguageSetByRxUser;
            obj.IsKeyboardSetByRxUser = IsKeyboardSetByRxUser;
            // A null collection is cloned as null, not as an empty collection, so the
            // null-versus-empty distinction that Equals relies on survives cloning.
            if (TransmittersAuthorizedForLoggedInUser != null)
            {
                // A new set is created here, so later changes to either object's set do not affect
                // the other.
                obj.TransmittersAuthorizedForLoggedInUser = new HashSet<string>(TransmittersAuthorizedForLoggedInUser);
            }
            else
            {
                obj.TransmittersAuthorizedForLoggedInUser = null;
            }
            if (USBDevices != null)
            {
                // The list itself is new, but the USBDeviceInfo entries are the same instances as
                // in the source.
                obj.USBDevices = new List<USBDeviceInfo>(USBDevices);
            }
            else
            {
                obj.USBDevices = null;
            }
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
            if (ConnectableStateById != null)
            {
                // A new dictionary is created, but the ConnectableState values are copied as they
                // stand.
                obj.ConnectableStateById = new Dictionary<string, ConnectableState>(this.ConnectableStateById);
            }
            else
            {
                obj.ConnectableStateById = null;
            }
            return obj;
        }

        /// <summary>
        /// Deep-clones the current object.
        /// </summary>
        /// <returns>The object representing a deep-clone of the current object.</returns>
        /// <remarks>
        /// This clone method is intended to be called by the members external to
        /// the class hierarchy.
        /// </remarks>
        public virtual object DeepClone()
        {
            // The parameterless overload starts from a fresh instance, so the target begins with
            // the property defaults, such as AggregationsMark = 1, before every field is
            // overwritten.
            return DeepClone(new RxInformation());
        }

        #endregion
    }
}
