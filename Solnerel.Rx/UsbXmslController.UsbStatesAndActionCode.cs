/*
 * Defines the snapshot types UsbXmslController uses to describe USB-related states, each nested in
 * UsbState, plus two private enums. Each snapshot class gives value equality through IEquatable,
 * matching ==/!= operators, a hash built from the same fields, a readable ToString and a DeepClone
 * that returns a new instance. Constructors copy incoming collections. The register state also
 * clones each element, and the log state copies its device info, so these snapshots do not hold on
 * to element or device-info instances passed in by a caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    internal partial class UsbXmslController : IDisposable
    {
        #region Private Types

        /// <summary>
        /// None is the first member, so it is the value (0) of any FocusMode field that was never
        /// set.
        /// </summary>
        private enum FocusMode
        {
            None,
            Manual,
            Automatic,
        }

        private partial class UsbState:
            IEquatable<UsbState>,
            IDeepCloneable
        {
            public class UsbRegisterState :
                IEquatable<UsbRegisterState>,
                IDeepCloneable
            {
                public class UsbRegisterElement :
                    IEquatable<UsbRegisterElement>,
                    IDeepCloneable
                {
                    /// <summary>
                    /// Address is always wrapped in a new IPAddressEx here, so every element,
                    /// including each one made by DeepClone, gets its own wrapper.
                    /// </summary>
                    public UsbRegisterElement(string uuid, IPAddress address, bool needToBeRegistered)
                    {
                        UUID                = uuid;
                        Address             = new IPAddressEx(address);
                        NeedToBeRegistered  = needToBeRegistered;
                    }

                    public string UUID { get; private set; }
                    public IPAddressEx Address { get; private set; }
                    /// <summary>
                    /// This is the only member with a public setter, which is why UsbRegisterState
                    /// clones elements instead of keeping the caller's instances.
                    /// </summary>
                    public bool NeedToBeRegistered { get; set; }

                    /// <summary>
                    /// ReferenceEquals is checked first, so two nulls compare equal. A single null
                    /// compares unequal, and only when both are non-null is Equals called.
                    /// </summary>
                    public static bool operator ==(UsbRegisterElement left, UsbRegisterElement right)
                    {
                        if (ReferenceEquals(left, right)) return true;

                        if ((left is null) || (right is null)) return false;

                        return left.Equals(right);
                    }

                    public static bool operator !=(UsbRegisterElement left, UsbRegisterElement right) => !(left == right);

                    public override bool Equals(object obj) => Equals(obj as UsbRegisterElement);

                    public bool Equals(UsbRegisterElement other)
                    {
                        if (other is null) return false;
                        if (ReferenceEquals(this, other)) return true;
                        // The exact runtime types must match, so an instance of a derived type
                        // never equals a base instance, even when their fields agree.
                        if (GetType() != other.GetType()) return false;

                        return (
                            (UUID == other.UUID) && 
                            (Address == other.Address) && 
                            (NeedToBeRegistered == other.NeedToBeRegistered));
                    }

                    /// <summary>
                    /// Each step shifts the running value left by two bits, ORs in the bits pushed
                    /// out, then adds the next field's hash. With a UUID hash of 3, an Address hash
                    /// of 5 and true (hash 1), the value goes 3 -&gt; 12+5 = 17 -&gt; 68+1 = 69.
                    /// </summary>
                    public override int GetHashCode()
                    {
                        int hash = UUID?.GetHashCode() ?? 0;
                        hash = ((hash << 2) | (hash >> (32 - 2))) + (((object) Address)?.GetHashCode() ?? 0);
                        hash = ((hash << 2) | (hash >> (32 - 2))) + NeedToBeRegistered.GetHashCode();
                        return hash;
                    }

                    /// <summary>
                    /// Prints as "[UUID,Address:True]" using each field's own string form.
                    /// </summary>
                    public override string ToString() => string.Format("[{0},{1}:{2}]", UUID, Address, NeedToBeRegistered);

                    public virtual object DeepClone()
                    {
                        return new UsbRegisterElement(UUID, Address, NeedToBeRegistered);
                    }
                }

                /// <summary>
                /// Starts as an empty list, so the parameterless constructor yields an empty
                /// registry.
                /// </summary>
                public IReadOnlyList<UsbRegisterElement> TransmitterRegistry { get; private set; } = new List<UsbRegisterElement>();

                public UsbRegisterState()
                {
                }

                /// <summary>
                /// A null list gives an empty registry, null entries are dropped and each remaining
                /// element is deep cloned. For example, [a, null, b] becomes a two-entry list
                /// holding copies of a and b.
                /// </summary>
                public UsbRegisterState(IReadOnlyList<UsbRegisterElement> transmitterRegistryList)
                {
                    TransmitterRegistry = 
                        transmitterRegistryList == null ? 
                            new List<UsbRegisterElement>() : 
                            transmitterRegistryList
                            .Where(i => i != null)
                            .Select(i => i.DeepClone() as UsbRegisterElement)
                            .ToList();
                }

                public static bool operator ==(UsbRegisterState left, UsbRegisterState right)
                {
                    if (ReferenceEquals(left, right)) return true;
                    if ((left is null) || (right is null)) return false;

                    return left.Equals(right);
                }

                public static bool operator !=(UsbRegisterState left, UsbRegisterState right) => !(left == right);

                public override bool Equals(object obj) => Equals(obj as UsbRegisterState);

                /// <summary>
                /// Counts are compared first, with null counting as zero. Then SequenceEqual
                /// compares the lists pairwise through UsbRegisterElement.Equals, so order matters
                /// and [a, b] differs from [b, a].
                /// </summary>
                public bool Equals(UsbRegisterState other)
                {
                    if (other is null) return false;
                    if (ReferenceEquals(this, other)) return true;
                    if (GetType() != other.GetType()) return false;

                    if ((TransmitterRegistry?.Count ?? 0) != (other.TransmitterRegistry?.Count ?? 0))
                    {
                        return false;
                    }

                    return
                        (TransmitterRegistry == null) || 
                        TransmitterRegistry.SequenceEqual(other.TransmitterRegistry);
                }

                /// <summary>
                /// Uses the same shift-and-add as the element hash, folded in list order, so
                /// reordering the list changes the hash just as it changes equality.
                /// </summary>
                public override int GetHashCode()
                {
                    int hash = 0;
                    foreach (UsbRegisterElement i in TransmitterRegistry)
                    {
                        hash = ((hash << 2) | (hash >> (32 - 2))) + (i?.GetHashCode() ?? 0);
                    }
                    return hash;
                }

                public override string ToString() => "TransmitterRegistry = " + string.Join(",", TransmitterRegistry);

                /// <summary>
                /// Going through the constructor clones every element again, so the clone and its
                /// source share no elements.
                /// </summary>
                public virtual object DeepClone()
                {
                    return new UsbRegisterState(TransmitterRegistry);
                }
            }

            public partial class GetLogUsbState :
                IEquatable<GetLogUsbState>,
                IDeepCloneable
            {
                /// <summary>
                /// Rebuilds USBDeviceInfo from its fields so the clone holds its own instance. A
                /// null info stays null, and ForcedToOSD is passed through unchanged.
                /// </summary>
                public virtual object DeepClone()
                {
                    USBDeviceInfo usbDeviceInfoCloned = UsbDeviceInfo;

                    if (usbDeviceInfoCloned != null)
                    {
                        usbDeviceInfoCloned = new USBDeviceInfo(
                            UsbDeviceInfo.BusID,
                            UsbDeviceInfo.SerialNumber,
                            UsbDeviceInfo.VendorName,
                            UsbDeviceInfo.ProductName,
                            UsbDeviceInfo.DeviceID,
                            UsbDeviceInfo.Type,
                            UsbDeviceInfo.Class
                            );
                    }

                    return new GetLogUsbState(usbDeviceInfoCloned, ForcedToOSD);
                }
            }

            public class UsbFocusState :
                IEquatable<UsbFocusState>, 
                IDeepCloneable
            {
                public UsbFocusState()
                {
                }

                /// <summary>
                /// The parameterless constructor leaves FocusedUUID null. Two states that are both
                /// null compare equal.
                /// </summary>
                public UsbFocusState(string focusedUUID)
                {
                    FocusedUUID = focusedUUID;
                }

                public string FocusedUUID { get; private set; }

                public static bool operator ==(UsbFocusState left, UsbFocusState right)
                {
                    if (ReferenceEquals(left, right)) return true;
                    if ((left is null) || (right is null)) return false;

                    return left.Equals(right);
                }

                public static bool operator !=(UsbFocusState left, UsbFocusState right) => !(left == right);

                public override bool Equals(object obj) => Equals(obj as UsbFocusState);

                public bool Equals(UsbFocusState other)
                {
                    if (ReferenceEquals(other, null))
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

                    // object.Equals treats two nulls as equal and otherwise uses string equality,
                    // which is ordinal and case-sensitive, so "AB" and "ab" differ.
                    return object.Equals(FocusedUUID, other.FocusedUUID);
                }

                public override int GetHashCode() => FocusedUUID?.GetHashCode() ?? 0;

                public override string ToString() => "FocusedUUID=" + (FocusedUUID ?? "null");

                public virtual object DeepClone()
                {
                    return new UsbFocusState(FocusedUUID);
                }
            }

            public class UsbExcludeState :
                IEquatable<UsbExcludeState>,
                IDeepCloneable
            {
                public UsbExcludeState()
                {
                    ExclusionStateByUuid = null;
                }

                /// <summary>
                /// ToDictionary copies the entries into a new Dictionary, so later changes to the
                /// caller's map do not reach this state. A null map stays null.
                /// </summary>
                public UsbExcludeState(IReadOnlyDictionary<string, bool> exclusionStateByUuid)
                {
                    ExclusionStateByUuid = 
                        exclusionStateByUuid?.ToDictionary(i => i.Key, i => i.Value);
                }

                public IReadOnlyDictionary<string, bool> ExclusionStateByUuid { get; private set; }

                public static bool operator ==(UsbExcludeState left, UsbExcludeState right)
                {
                    if (ReferenceEquals(left, right)) return true;
                    if ((left is null) || (right is null)) return false;

                    return left.Equals(right);
                }

                public static bool operator !=(UsbExcludeState left, UsbExcludeState right) => !(left == right);

                public override bool Equals(object obj) => Equals(obj as UsbExcludeState);

                public bool Equals(UsbExcludeState other)
                {
                    if (other is null) return false;
                    if (ReferenceEquals(this, other)) return true;
                    if (GetType() != other.GetType()) return false;

                    // The stored value comes from ToDictionary and is a Dictionary, so both casts
                    // succeed. A null map is passed on as null.
                    return
                        FrameworkHelper.DictionaryHelper.CompareDictionaries(
                            ExclusionStateByUuid as IDictionary<string, bool>, 
                            other.ExclusionStateByUuid as IDictionary<string, bool>);
                }
                
                /// <summary>
                /// Folds in each key and then its value with the same shift-and-add, in the
                /// dictionary's enumeration order. A null map gives 0.
                /// </summary>
                public override int GetHashCode()
                {
                    int hash = 0;

                    if (ExclusionStateByUuid != null)
                    {
                        foreach (KeyValuePair<string, bool> i in ExclusionStateByUuid)
                        {
                            hash = ((hash << 2) | (hash >> (32 - 2))) + (i.Key?.GetHashCode() ?? 0);
                            hash = ((hash << 2) | (hash >> (32 - 2))) + i.Value.GetHashCode();
                        }
                    }

                    return hash;
                }

                /// <summary>
                /// For example, {"a": true, "b": false} prints "ExclusionStateByUuid=a:True;
                /// b:False", and a null map prints nothing after the equals sign.
                /// </summary>
                public override string ToString()
                {
                    string otherDevices = string.Empty;

                    if (ExclusionStateByUuid != null)
                    {
                        otherDevices = string.Join("; ", ExclusionStateByUuid?.Select(i => $"{i.Key}:{i.Value}"));
                    }

                    return "ExclusionStateByUuid=" + otherDevices;
                }

                public virtual object DeepClone()
                {
                    return new UsbExcludeState(ExclusionStateByUuid);
                }
            }

            public class UsbEnablePointToPointState :
                IEquatable<UsbEnablePointToPointState>,
                IDeepCloneable
            {
                /// <summary>
                /// The constructor taking a flag is private. Outside this class, an enabled state
                /// is therefore obtained only from this shared instance, and a newly constructed
                /// one holds false.
                /// </summary>
                public static UsbEnablePointToPointState PointToPointEnabled { get; } = new UsbEnablePointToPointState(true);

                public UsbEnablePointToPointState()
                {
                }

                private UsbEnablePointToPointState(bool enablePointToPoint)
                {
                    EnablePointToPoint = enablePointToPoint;
                }

                public bool EnablePointToPoint { get; private set; }

                public static bool operator ==(UsbEnablePointToPointState left, UsbEnablePointToPointState right)
                {
                    if (ReferenceEquals(left, right)) return true;
                    if ((left is null) || (right is null)) return false;

                    return left.Equals(right);
                }

                public static bool operator !=(UsbEnablePointToPointState left, UsbEnablePointToPointState right) => !(left == right);

                public override bool Equals(object obj) => Equals(obj as UsbEnablePointToPointState);

                /// <summary>
                /// Comparison is by value, so a clone of PointToPointEnabled equals it under ==
                /// even though it is a different instance.
                /// </summary>
                public bool Equals(UsbEnablePointToPointState other)
                {
                    if (other is null) return false;
                    if (ReferenceEquals(this, other)) return true;
                    if (GetType() != other.GetType()) return false;

                    return EnablePointToPoint == other.EnablePointToPoint;
                }

                public override int GetHashCode() => EnablePointToPoint.GetHashCode();

                public override string ToString() => $"{nameof(EnablePointToPoint)}={EnablePointToPoint}";

                /// <summary>
                /// Uses the private constructor so the flag, true or false, carries over to the
                /// copy.
                /// </summary>
                public virtual object DeepClone()
                {
                    return new UsbEnablePointToPointState(EnablePointToPoint);
                }
            }

            public class UsbDigitizerConfigurationState :
                IEquatable<UsbDigitizerConfigurationState>, 
                IDeepCloneable
            {
                public UsbDigitizerConfigurationState()
                {
                }

                /// <summary>
                /// Unlike the point-to-point state, this constructor is public, so either flag
                /// value can be built directly.
                /// </summary>
                public UsbDigitizerConfigurationState(bool enableDigitizerConfigurationMode)
                {
                    EnableDigitizerConfigurationMode = enableDigitizerConfigurationMode;
                }

                public bool EnableDigitizerConfigurationMode { get; private set; }

                public static bool operator ==(UsbDigitizerConfigurationState left, UsbDigitizerConfigurationState right)
                {
                    if (ReferenceEquals(left, right)) return true;
                    if ((left is null) || (right is null)) return false;

                    return left.Equals(right);
                }

                public static bool operator !=(UsbDigitizerConfigurationState left, UsbDigitizerConfigurationState right) => !(left == right);

                public override bool Equals(object obj) => Equals(obj as UsbDigitizerConfigurationState);

                public bool Equals(UsbDigitizerConfigurationState other)
                {
                    if (other is null) return false;
                    if (ReferenceEquals(this, other)) return true;
                    if (GetType() != other.GetType()) return false;

                    return EnableDigitizerConfigurationMode == other.EnableDigitizerConfigurationMode;
                }

                public override int GetHashCode() => EnableDigitizerConfigurationMode.GetHashCode();

                public override string ToString() => $"{nameof(EnableDigitizerConfigurationMode)}={EnableDigitizerConfigurationMode}";

                public virtual object DeepClone()
                {
                    return new UsbDigitizerConfigurationState(EnableDigitizerConfigurationMode);
                }
            }
        }

        /// <summary>
        /// Unknown is the first member, so it is the value (0) of any ActionCode field that was
        /// never set.
        /// </summary>
        private enum ActionCode
        {
            Unknown,
            ConformToState,
            UpdateUsbDevices,
            GetConfiguration,
        }

        #endregion
    }
}
