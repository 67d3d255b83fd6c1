/*
 * Defines the action messages the USB controller queues and the value types that describe a wanted
 * USB configuration. UpdateUsbDevicesAction carries one device report, ConformToStateAction
 * exposes four UsbState sub-states, and USBDeviceStatus holds mutable per-device bookkeeping.
 * UsbState bundles ten sub-states behind properties whose getters and setters both go through
 * DeepClone, so a snapshot never hands out or keeps the caller's own sub-state instance. Its
 * Equals and IsEquivalent compare the sub-states one by one. The connectivity sub-state also
 * offers a content-based IsEquivalent that accepts separate but matching connection parameter
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using FrameworkHelper;
using Utilities.Device;

#pragma warning disable 1591

namespace Solnerel.Rx
{
    internal partial class UsbXmslController : IDisposable
    {
        private partial class ConformToStateAction : BaseAction<ActionCode, UsbXmslControllerActionPriority>
        {
            /// <summary>
            /// These four properties use UsbState's nested sub-state types. ExcludeState,
            /// RegisterState and DigitizerConfigurationState match UsbState properties of the same
            /// name, while GetLogUsbState corresponds to UsbState.GetLogsState.
            /// </summary>
            public UsbState.UsbExcludeState ExcludeState { get; }
            public UsbState.UsbRegisterState RegisterState { get; }
            public UsbState.GetLogUsbState GetLogUsbState { get; }
            public UsbState.UsbDigitizerConfigurationState DigitizerConfigurationState { get; }
        }

        /// <summary>
        /// Queued with ActionCode.UpdateUsbDevices at the UpdateUsbDevices priority. Every value is
        /// fixed at construction and exposed only through get-only properties.
        /// </summary>
        private class UpdateUsbDevicesAction : BaseAction<ActionCode, UsbXmslControllerActionPriority>
        {
            public UpdateUsbDevicesAction(string busId,
                USBDeviceState state, string attachedAddress, USBDeviceType type, USBDeviceClass @class,
                uint deviceId, string vendorName, string productName, string serialNumber)
                : base(ActionCode.UpdateUsbDevices, UsbXmslControllerActionPriority.UpdateUsbDevices)
            {
                BusId = busId;
                State = state;
                AttachedAddress = attachedAddress;
                Type = type;
                Class = @class;
                DeviceId = deviceId;
                VendorName = vendorName;
                ProductName = productName;
                SerialNumber = serialNumber;
            }

            /// <summary>
            /// Any of the string values may be null, because the constructor accepts them
            /// unchecked.
            /// </summary>
            public string BusId { get; }
            public USBDeviceState State { get; }
            public string AttachedAddress { get; }
            public USBDeviceType Type { get; }
            public USBDeviceClass Class { get; }
            public uint DeviceId { get; }
            public string VendorName { get; }
            public string ProductName { get; }
            public string SerialNumber { get; }
        }

        #region Nested type: USBDeviceStatus

        /// <summary>
        /// Mutable bookkeeping for one USB device. Unlike the UsbState types, it has public setters
        /// and no equality or cloning, so every holder of a reference sees changes made in place.
        /// </summary>
        private class USBDeviceStatus
        {
            /// <summary>
            /// The strings start as string.Empty rather than null, so they can be compared or
            /// logged without null checks.
            /// </summary>
            public USBDeviceState State { get; set; } = USBDeviceState.Disconnected;
            public string CurrentlyAttachedTransmitterUuid { get; set; } = string.Empty;
            /// <summary>
            /// Get-only, so the set is created once per status and then changed in place. It uses
            /// the default string comparer, so two UUIDs match only when their case is identical.
            /// </summary>
            public HashSet<string> ExcludedTransmitterUuid { get; } = new HashSet<string>();
            /// <summary>
            /// Starts true, so code that builds a status must clear the flag explicitly to get
            /// false.
            /// </summary>
            public bool GloballyExcluded { get; set; } = true;
            public string ForcedDestination { get; set; } = string.Empty;
            /// <summary>
            /// Has no initializer, so it starts as the default value of USBDeviceAttachRule.
            /// </summary>
            public USBDeviceAttachRule Rule { get; set; }
        }

        #endregion

        #region Nested type: UsbState

        private partial class UsbState : IEquatable<UsbState>, IDeepCloneable
        {
            /// <summary>
            /// Snapshot of a wanted USB configuration. The constructor relies on the field
            /// initializers at the end of the class, so each sub-state starts as a default instance
            /// rather than null.
            /// </summary>
            public UsbState()
            {
            }


            /// <summary>
            /// Both accessors copy. The getter returns a fresh DeepClone on every read, and the
            /// setter stores a clone of the value. The setter skips the copy when the value equals
            /// the stored one under the sub-state's == operator, and it stores null as null.
            /// Because every read allocates, Equals, IsEquivalent, GetHashCode, ToString and
            /// DeepClone make one copy for each sub-state property they read.
            /// </summary>
            public UsbHotkeysState HotkeysState
            {
                get => hotkeysState?.DeepClone() as UsbHotkeysState;
                set
                {
                    if (hotkeysState != value)
                    {
                        hotkeysState = value?.DeepClone() as UsbHotkeysState;
                    }
                }
            }

            /// <summary>
            /// Same copy pattern as HotkeysState. Here, equality covers both permit flags and the
            /// order of the device list.
            /// </summary>
            public UsbWhiteListState WhiteListState
            {
                get => whiteListState?.DeepClone() as UsbWhiteListState;
                set
                {
                    if (whiteListState != value)
                    {
                        whiteListState = value?.DeepClone() as UsbWhiteListState;
                    }
                }
            }

            /// <summary>
            /// Same copy pattern. The setter's != uses UsbConnectivityState's operator, which
            /// requires the same CompleteConnectionParameters instance. A value whose parameters
            /// are a different object is therefore stored even when its content matches.
            /// </summary>
            public UsbConnectivityState ConnectivityState
            {
                get => connectivityState?.DeepClone() as UsbConnectivityState;
                set
                {
                    if (connectivityState != value)
                    {
                        connectivityState = value?.DeepClone() as UsbConnectivityState;
                    }
                }
            }

            /// <summary>
            /// Same copy pattern. Equality here depends only on the SetFocusToOsd flag.
            /// </summary>
            public UsbOsdState OsdState
            {
                get => osdState?.DeepClone() as UsbOsdState;
                set
                {
                    if (osdState != value)
                    {
                        osdState = value?.DeepClone() as UsbOsdState;
                    }
                }
            }

            /// <summary>
            /// This property and the ones that follow repeat the same copy-on-read and
            /// copy-on-write pattern. Their equality comes from each sub-state type's own ==
            /// operator.
            /// </summary>
            public UsbEnablePointToPointState EnablePointToPointState
            {
                get => enablePointToPointState?.DeepClone() as UsbEnablePointToPointState;
                set
                {
                    if (enablePointToPointState != value)
                    {
                        enablePointToPointState = value?.DeepClone() as UsbEnablePointToPointState;
                    }
                }
            }

            public UsbFocusState FocusState
            {
                get => focusState?.DeepClone() as UsbFocusState;
                set
                {
                    if (focusState != value)
                    {
                        focusState = value?.DeepClone() as UsbFocusState;
                    }
                }
            }


            public UsbExcludeState ExcludeState
            {
                get => excludeState?.DeepClone() as UsbExcludeState;
                set
                {
                    if (excludeState != value)
                    {
                        excludeState = value?.DeepClone() as UsbExcludeState;
                    }
                }
            }

            public UsbRegisterState RegisterState
            {
                get => registerState?.DeepClone() as UsbRegisterState;
                set
                {
                    if (registerState != value)
                    {
                        registerState = value?.DeepClone() as UsbRegisterState;
                    }
                }
            }

            /// <summary>
            /// The property is named GetLogsState, while its field is getLogUsbState and its type
            /// is GetLogUsbState. Equals, IsEquivalent, GetHashCode, ToString and DeepClone all go
            /// through this property name.
            /// </summary>
            public GetLogUsbState GetLogsState
            {
                get => getLogUsbState?.DeepClone() as GetLogUsbState;
                set
                {
                    if (getLogUsbState != value)
                    {
                        getLogUsbState = value?.DeepClone() as GetLogUsbState;
                    }
                }
            }

            /// <summary>
            /// This is the last sub-state. It is also last in Equals, IsEquivalent, GetHashCode,
            /// ToString and DeepClone, so adding a sub-state means extending all five as well as
            /// the fields.
            /// </summary>
            public UsbDigitizerConfigurationState DigitizerConfigurationState
            {
                get => digitizerConfigurationState?.DeepClone() as UsbDigitizerConfigurationState;
                set
                {
                    if (digitizerConfigurationState != value)
                    {
                        digitizerConfigurationState = value?.DeepClone() as UsbDigitizerConfigurationState;
                    }
                }
            }

            /// <summary>
            /// Settles the null cases before calling Equals. The same reference, including two
            /// nulls, is equal, and exactly one null is unequal. Equals in turn calls this operator
            /// with a null right side, which returns at one of the first two checks, so the two do
            /// not recurse.
            /// </summary>
            public static bool operator ==(UsbState left, UsbState right)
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

            public static bool operator !=(UsbState left, UsbState right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Any object that is not a UsbState becomes null through the as cast and so compares
            /// unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as UsbState);

            /// <summary>
            /// The connectivity part reads the fields directly rather than the copying property, so
            /// it allocates nothing. When both connectivity fields are null, the == check succeeds
            /// before IsEquivalent is reached.
            /// </summary>
            public bool Equals(UsbState other)
            {
                if (other == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // The exact runtime types must match. An instance of a derived type therefore
                // never equals a plain UsbState, even when every sub-state matches.
                if (GetType() != other.GetType())
                {
                    return false;
                }
                // Every sub-state is compared with its own == operator, which compares by value,
                // except connectivity, which also accepts content that is equivalent.
                // This comparison is what lets the controller notice that the wanted state has
                // changed.
                return HotkeysState == other.HotkeysState &&
                       WhiteListState == other.WhiteListState &&
                       (connectivityState == other.connectivityState || connectivityState?.IsEquivalent(other.connectivityState) == true) &&
                       OsdState == other.OsdState &&
                       EnablePointToPointState == other.EnablePointToPointState &&
                       FocusState == other.FocusState &&
                       ExcludeState == other.ExcludeState &&
                       RegisterState == other.RegisterState &&
                       GetLogsState == other.GetLogsState &&
                       DigitizerConfigurationState == other.DigitizerConfigurationState;
            }


            /// <summary>
            /// Differs from Equals only in the connectivity check, which always goes through
            /// UsbConnectivityState.IsEquivalent via the copying property. Because of the ?. and ==
            /// true, a null connectivity sub-state on this side makes the result false, even when
            /// the other side is also null. Equals treats two nulls as equal.
            /// </summary>
            public bool IsEquivalent(UsbState other)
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
                return HotkeysState == other.HotkeysState &&
                       WhiteListState == other.WhiteListState &&
                       ConnectivityState?.IsEquivalent(other.ConnectivityState) == true &&
                       OsdState == other.OsdState &&
                       EnablePointToPointState == other.EnablePointToPointState &&
                       FocusState == other.FocusState &&
                       ExcludeState == other.ExcludeState &&
                       RegisterState == other.RegisterState &&
                       GetLogsState == other.GetLogsState &&
                       DigitizerConfigurationState == other.DigitizerConfigurationState;
            }

            /// <summary>
            /// Folds the ten sub-state hashes in the same order Equals checks them. Each step
            /// shifts the running value left by two, ORs in the value shifted right by 30, then
            /// adds the next hash, with null counting as 0. Example with small positive values: a
            /// HotkeysState hash of 3 and a WhiteListState hash of 5 give (3 &lt;&lt; 2 | 3
            /// &gt;&gt; 30) + 5 = 12 + 5 = 17 before ConnectivityState is added. unchecked keeps
            /// the arithmetic wrapping even in a checked build.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = HotkeysState?.GetHashCode() ?? 0;
                    hash = (hash << 2 | hash >> 30) + (WhiteListState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (ConnectivityState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (OsdState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (EnablePointToPointState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (FocusState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (ExcludeState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (RegisterState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (GetLogsState?.GetHashCode() ?? 0);
                    hash = (hash << 2 | hash >> 30) + (DigitizerConfigurationState?.GetHashCode() ?? 0);

                    return hash;
                }
            }

            /// <summary>
            /// Writes each sub-state as Name=value using that sub-state's own ToString. A null
            /// sub-state prints as nothing after the equals sign.
            /// </summary>
            public override string ToString()
            {
                return
                    $"{nameof(HotkeysState)}={HotkeysState}, " +
                    $"{nameof(WhiteListState)}={WhiteListState}, " +
                    $"{nameof(ConnectivityState)}={ConnectivityState}, " +
                    $"{nameof(OsdState)}={OsdState}, " +
                    $"{nameof(EnablePointToPointState)}={EnablePointToPointState}, " +
                    $"{nameof(FocusState)}={FocusState}, " +
                    $"{nameof(ExcludeState)}={ExcludeState}, " +
                    $"{nameof(RegisterState)}={RegisterState}, " +
                    $"{nameof(GetLogsState)}={GetLogsState}, " +
                    $"{nameof(DigitizerConfigurationState)}={DigitizerConfigurationState}";
            }

            /// <summary>
            /// Creates a plain UsbState and lets the protected overload fill it. A derived type can
            /// override this method and pass an instance of its own type to that overload.
            /// </summary>
            public virtual object DeepClone()
            {
                return DeepClone(new UsbState());
            }

            /// <summary>
            /// Fills obj from this instance and returns it. DeepClone runs up to three times per
            /// sub-state: the getter clones, the explicit call clones that copy, and the setter
            /// clones again. The setter skips its clone when the value equals obj's current default
            /// under ==, in which case obj keeps its existing default instance.
            /// </summary>
            protected UsbState DeepClone(UsbState obj)
            {
                obj.HotkeysState = HotkeysState?.DeepClone() as UsbHotkeysState;
                obj.WhiteListState = WhiteListState?.DeepClone() as UsbWhiteListState;
                obj.ConnectivityState = ConnectivityState?.DeepClone() as UsbConnectivityState;
                obj.OsdState = OsdState?.DeepClone() as UsbOsdState;
                obj.EnablePointToPointState = EnablePointToPointState?.DeepClone() as UsbEnablePointToPointState;
                obj.FocusState = FocusState?.DeepClone() as UsbFocusState;
                obj.ExcludeState = ExcludeState?.DeepClone() as UsbExcludeState;
                obj.RegisterState= RegisterState?.DeepClone() as UsbRegisterState;
                obj.GetLogsState = GetLogsState?.DeepClone() as GetLogUsbState;
                obj.DigitizerConfigurationState = DigitizerConfigurationState?.DeepClone() as UsbDigitizerConfigurationState;
                return obj;
            }

            #region Nested types

            /// <summary>
            /// Pairs a physical monitor layout with the connection parameters, both set only by the
            /// constructor. Equals needs the same parameters instance, while IsEquivalent compares
            /// their content.
            /// </summary>
            public class UsbConnectivityState : IEquatable<UsbConnectivityState>, IDeepCloneable
            {
                /// <summary>
                /// A shared instance with both values null. Callers cannot reassign its properties,
                /// because their setters are private.
                /// </summary>
                public static UsbConnectivityState Disconnected { get; }= new UsbConnectivityState();


                public UsbConnectivityState()
                {
                }

                /// <summary>
                /// Null arguments stay null. Otherwise each argument is replaced by its DeepClone,
                /// cast back to its own type.
                /// </summary>
                public UsbConnectivityState(PhysicalMonitorsLayout physicalLayout, CompleteConnectionParameters completeConnectionParameters)
                {
                    PhysicalLayout = physicalLayout?.DeepClone() as PhysicalMonitorsLayout;
                    CompleteConnectionParameters = completeConnectionParameters?.DeepClone() as CompleteConnectionParameters;
                }

                /// <summary>
                /// Provide layout of physical monitors for further update and initial layout
                /// setting.
                /// </summary>
                public PhysicalMonitorsLayout PhysicalLayout { get; private set; }
                /// <summary>
                /// Provide all necessary connection properties to initialize connection.
                /// </summary>
                public CompleteConnectionParameters CompleteConnectionParameters { get; private set; }

                public static bool operator ==(UsbConnectivityState left, UsbConnectivityState right)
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

                public static bool operator !=(UsbConnectivityState left, UsbConnectivityState right)
                {
                    return !(left == right);
                }

                public override bool Equals(object obj) => Equals(obj as UsbConnectivityState);

                public bool Equals(UsbConnectivityState other)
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
                    // A strict comparison. The layouts go through PhysicalMonitorsLayout's ==, and
                    // the connection parameters must be the very same instance. Two states that
                    // hold separately built parameters with identical content are therefore
                    // unequal here.
                    return PhysicalLayout == other.PhysicalLayout && ReferenceEquals(CompleteConnectionParameters,other.CompleteConnectionParameters);
                }

                /// <summary>
                /// Returns true when the layouts match under == and one of two things holds. Either
                /// the parameters are the same reference (two nulls included), or both are non-null
                /// and agree on focus-by-hotkeys, the display output layouts and the available
                /// streams. A null parameters object on only one side, or differing layouts, gives
                /// false.
                /// </summary>
                public bool IsEquivalent(UsbConnectivityState other)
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
                    // bothNotNull starts as the precondition for a content comparison and is then
                    // reused to hold that comparison's result.
                    var bothNotNull = PhysicalLayout == other.PhysicalLayout && CompleteConnectionParameters != null && other.CompleteConnectionParameters!=null;
                    // Also true when both parameters are null, a case the content comparison below
                    // cannot handle.
                    var sameReference = (PhysicalLayout == other.PhysicalLayout && ReferenceEquals(CompleteConnectionParameters, other.CompleteConnectionParameters));
                    // The content comparison runs only when the references differ and both objects
                    // exist.
                    if (!sameReference  && bothNotNull)
                    {
                        bothNotNull = CompleteConnectionParameters.USBFocusChangingByHotkeys == other.CompleteConnectionParameters.USBFocusChangingByHotkeys &&
                            DictionaryHelper.CompareDictionaries(CompleteConnectionParameters.DisplayOutputLayoutById, other.CompleteConnectionParameters.DisplayOutputLayoutById);
                        
                        // Stops early: the stream dictionaries are compared only when the hotkey
                        // flag and the display output layouts already match.
                        if (bothNotNull)
                        {
                            // Streams are matched by the predicate passed as the last argument.
                            // AtConnectionTime must be equal. For IsUnitPresent and
                            // IsVideoPresent, a null result counts as false, while for
                            // IsWhiteListMismatched any result other than false, including the
                            // null from a missing Variable, counts as true. Example: a stream
                            // whose Variable is null matches one whose Variable has IsUnitPresent
                            // false, IsWhiteListMismatched true and IsVideoPresent false, if the
                            // other fields also match.
                            bothNotNull = DictionaryHelper.CompareDictionaries(CompleteConnectionParameters.AvailableStreamsById, other.CompleteConnectionParameters.AvailableStreamsById,
                                null,
                                (first, second) => first.AtConnectionTime == second.AtConnectionTime
                                && (first.Variable?.IsUnitPresent ?? false) == (second.Variable?.IsUnitPresent ?? false)
                                && first.Variable?.IsWhiteListMismatched != false == (second.Variable?.IsWhiteListMismatched != false)
                                && (first.Variable?.IsVideoPresent ?? false) == (second.Variable?.IsVideoPresent ?? false)
                                && first.Variable?.NetworkInterfaceId == second.Variable?.NetworkInterfaceId
                                && first.Variable?.Url == second.Variable?.Url);
                        }

                    }
                    // Either path succeeding is enough. When the layouts differ, both flags are
                    // false.
                    return bothNotNull || sameReference;
                }

                /// <summary>
                /// Uses the same shift-or-add step as UsbState, with null counting as 0. The
                /// parameters contribute their own GetHashCode.
                /// </summary>
                public override int GetHashCode()
                {
                    unchecked
                    {
                        int hash = PhysicalLayout?.GetHashCode() ?? 0;
                        hash = (hash << 2 | hash >> 30) + (CompleteConnectionParameters?.GetHashCode() ?? 0);

                        return hash;
                    }
                }

                public override string ToString()
                {
                    return $"{nameof(PhysicalLayout)}={PhysicalLayout}, " +
                           $"{nameof(CompleteConnectionParameters)}={CompleteConnectionParameters}";
                }

                public virtual object DeepClone()
                {
                    // Goes through the constructor, which is what makes the DeepClone copies of
                    // both values.
                    return new UsbConnectivityState(PhysicalLayout, CompleteConnectionParameters);
                }
            }

            /// <summary>
            /// Records whether host hotkeys switch USB focus and which key codes they use. The list
            /// is copied on construction and compared in order.
            /// </summary>
            public class UsbHotkeysState : IEquatable<UsbHotkeysState>, IDeepCloneable
            {
                public UsbHotkeysState()
                {
                }

                public UsbHotkeysState(bool useHotkeysToSwitchUsbFocus, IReadOnlyList<uint> hotkeys)
                {
                    UseHotkeysToSwitchUsbFocus = useHotkeysToSwitchUsbFocus;
                    // Copies into a new List, so later changes to the caller's list do not reach
                    // this state. Null is kept as null, which Equals treats as different from an
                    // empty list.
                    Hotkeys = hotkeys == null ? null : new List<uint>(hotkeys);
                }

                /// <summary>
                /// Enable use of host hotkeys for switching usb focus.
                /// </summary>
                public bool UseHotkeysToSwitchUsbFocus { get; private set; }
                
                /// <summary>
                /// Host's hotkeys
                /// </summary>
                public IReadOnlyList<uint> Hotkeys { get; private set; }

                public static bool operator ==(UsbHotkeysState left, UsbHotkeysState right)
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

                public static bool operator !=(UsbHotkeysState left, UsbHotkeysState right)
                {
                    return !(left == right);
                }

                public override bool Equals(object obj) => Equals(obj as UsbHotkeysState);

                public bool Equals(UsbHotkeysState other)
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
                    // Compares the flag first; the lists are examined only when the flags agree.
                    var equal = UseHotkeysToSwitchUsbFocus == other.UseHotkeysToSwitchUsbFocus;
                    if (equal)
                    {
                        // Exactly one null list makes the states unequal. Two null lists leave
                        // equal true.
                        if (Hotkeys == null != (other.Hotkeys == null))
                        {
                            equal = false;
                        }
                        else if (Hotkeys != null)
                        {
                            // Compares element by element and in order. For example, [1, 2] and
                            // [2, 1] are unequal, and so are [1] and [1, 1].
                            equal = Hotkeys.SequenceEqual(other.Hotkeys);
                        }
                    }
                    return equal;
                }

                public override int GetHashCode()
                {
                    unchecked
                    {
                        // Starts from the flag's hash and folds in each key in list order,
                        // matching the order-sensitive Equals. A null list adds nothing.
                        int hash = UseHotkeysToSwitchUsbFocus.GetHashCode();
                        if (Hotkeys != null)
                        {
                            foreach(var i in Hotkeys)
                            {
                                hash = (hash << 2 | hash >> 30) + i.GetHashCode();
                            }
                        }

                        return hash;
                    }
                }

                public override string ToString()
                {
                    // A null list prints as none, and keys are separated by a vertical bar. The
                    // string ends with a trailing comma and space.
                    return $"{nameof(UseHotkeysToSwitchUsbFocus)}={UseHotkeysToSwitchUsbFocus}, " +
                           $"{nameof(Hotkeys)}={(Hotkeys == null ? "none" : string.Join(" | ", Hotkeys))}, ";
                }

                public virtual object DeepClone()
                {
                    // The constructor copies Hotkeys into a fresh list, so the clone shares no
                    // list object with this instance.
                    return new UsbHotkeysState(UseHotkeysToSwitchUsbFocus, Hotkeys);
                }
            }

            /// <summary>
            /// Holds the permit-all flags for HID and non-HID devices plus an explicit device list.
            /// The parameterless constructor gives both flags true and a null list.
            /// </summary>
            public class UsbWhiteListState : IEquatable<UsbWhiteListState>, IDeepCloneable
            {
                public UsbWhiteListState()
                {
                }

                public UsbWhiteListState(bool permitAllUsbHidDevices, bool permitAllUsbNonHidDevices, IReadOnlyList<USBDeviceInfoBase> usbDevicesWhiteList)
                {
                    PermitAllUsbHidDevices = permitAllUsbHidDevices;
                    PermitAllUsbNonHidDevices = permitAllUsbNonHidDevices;
                    // Null entries are dropped and the rest are replaced by DeepClone copies; a
                    // null argument leaves the list null. Example: [a, null, b] becomes a two-item
                    // list holding copies of a and b.
                    UsbDevicesWhiteList = usbDevicesWhiteList?.Where(i => i != null).Select(i => i.DeepClone() as USBDeviceInfoBase).ToList();
                }

                /// <summary>
                /// Permit all attached HID USB devices
                /// </summary>
                public bool PermitAllUsbHidDevices { get; private set; } = true;

                /// <summary>
                /// Permit all attached non-HID USB devices
                /// </summary>
                public bool PermitAllUsbNonHidDevices { get; private set; } = true;

                /// <summary>
                /// USB devices white list
                /// </summary>
                public IReadOnlyList<USBDeviceInfoBase> UsbDevicesWhiteList { get; private set; }

                public static bool operator ==(UsbWhiteListState left, UsbWhiteListState right)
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

                public static bool operator !=(UsbWhiteListState left, UsbWhiteListState right)
                {
                    return !(left == right);
                }

                public override bool Equals(object obj) => Equals(obj as UsbWhiteListState);

                public bool Equals(UsbWhiteListState other)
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
                    // Both flags must match before the lists are compared.
                    var equal = PermitAllUsbHidDevices == other.PermitAllUsbHidDevices && PermitAllUsbNonHidDevices == other.PermitAllUsbNonHidDevices;
                    if (equal)
                    {
                        if (UsbDevicesWhiteList == null != (other.UsbDevicesWhiteList == null))
                        {
                            equal = false;
                        }
                        else if (UsbDevicesWhiteList != null)
                        {
                            // SequenceEqual uses the default equality comparer for
                            // USBDeviceInfoBase, so entries are compared with that type's Equals,
                            // and order matters.
                            equal = UsbDevicesWhiteList.SequenceEqual(other.UsbDevicesWhiteList);
                        }
                    }
                    return equal;
                }

                public override int GetHashCode()
                {
                    unchecked
                    {
                        int hash = PermitAllUsbHidDevices.GetHashCode();
                        hash = (hash << 2 | hash >> 30) + PermitAllUsbNonHidDevices.GetHashCode();
                        if (UsbDevicesWhiteList != null)
                        {
                            foreach (var i in UsbDevicesWhiteList)
                            {
                                // Folds each entry in list order, with a null entry counting as 0.
                                hash = (hash << 2 | hash >> 30) + (i?.GetHashCode() ?? 0);
                            }
                        }

                        return hash;
                    }
                }

                public override string ToString()
                {
                    // A null list prints as none, and entries use their own ToString joined by a
                    // vertical bar.
                    return $"{nameof(PermitAllUsbHidDevices)}={PermitAllUsbHidDevices}, " +
                           $"{nameof(PermitAllUsbNonHidDevices)}={PermitAllUsbNonHidDevices}, " +
                           $"{nameof(UsbDevicesWhiteList)}={(UsbDevicesWhiteList == null ? "none" : string.Join(" | ", UsbDevicesWhiteList))}, ";
                }

                public virtual object DeepClone()
                {
                    // Cloning through the constructor copies each entry again and drops nulls.
                    return new UsbWhiteListState(PermitAllUsbHidDevices, PermitAllUsbNonHidDevices, UsbDevicesWhiteList);
                }
            }

            /// <summary>
            /// A single-flag sub-state: its equality, hash, text and clone all depend only on
            /// SetFocusToOsd.
            /// </summary>
            public class UsbOsdState : IEquatable<UsbOsdState>, IDeepCloneable
            {
                public UsbOsdState()
                {
                }

                public UsbOsdState(bool setFocusToOsd)
                {
                    SetFocusToOsd = setFocusToOsd;
                }

                /// <summary>
                /// Changing focus to OSD display.
                /// </summary>
                public bool SetFocusToOsd { get; private set; }

                public static bool operator ==(UsbOsdState left, UsbOsdState right)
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

                public static bool operator !=(UsbOsdState left, UsbOsdState right)
                {
                    return !(left == right);
                }

                public override bool Equals(object obj) => Equals(obj as UsbOsdState);

                public bool Equals(UsbOsdState other)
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
                    return SetFocusToOsd == other.SetFocusToOsd;
                }

                public override int GetHashCode()
                {
                    return SetFocusToOsd.GetHashCode();
                }

                public override string ToString()
                {
                    return $"{nameof(SetFocusToOsd)}={SetFocusToOsd}";
                }

                public virtual object DeepClone()
                {
                    return new UsbOsdState(SetFocusToOsd);
                }
            }

            public partial class GetLogUsbState : IEquatable<GetLogUsbState>, IDeepCloneable
            {
                /// <summary>
                /// Identifies the device whose logs are wanted and whether that device is forced to
                /// OSD. The parameterless form leaves UsbDeviceInfo null and ForcedToOSD false.
                /// </summary>
                public GetLogUsbState()
                {
                }

                public GetLogUsbState(USBDeviceInfo usbDeviceInfo, bool forceToOSD)
                {
                    // Stored as given, without DeepClone, so this state keeps the caller's
                    // USBDeviceInfo reference.
                    UsbDeviceInfo = usbDeviceInfo;
                    ForcedToOSD = forceToOSD;
                }

                /// <summary>
                /// Requested USB device
                /// </summary>
                public USBDeviceInfo UsbDeviceInfo { get; private set; }
                /// <summary>
                /// Whether the device is forced to OSD or not
                /// </summary>
                public bool ForcedToOSD { get; private set; }

                public static bool operator ==(GetLogUsbState left, GetLogUsbState right)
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

                public static bool operator !=(GetLogUsbState left, GetLogUsbState right)
                {
                    return !(left == right);
                }

                public override bool Equals(object obj) => Equals(obj as GetLogUsbState);

                public bool Equals(GetLogUsbState other)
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
                    // Equal only when three things hold: the device infos are equal under
                    // USBDeviceInfo's ==, their BusID values match, and the OSD flag matches. When
                    // both infos are null, both BusID reads give null and compare equal.
                    return UsbDeviceInfo == other.UsbDeviceInfo && UsbDeviceInfo?.BusID == other.UsbDeviceInfo?.BusID && ForcedToOSD == other.ForcedToOSD;
                }

                public override int GetHashCode()
                {
                    unchecked
                    {
                        // Starts from the flag and then adds the device info's hash. BusID is not
                        // hashed separately.
                        int hash = ForcedToOSD.GetHashCode();
                        hash = (hash << 2 | hash >> 30) + (UsbDeviceInfo?.GetHashCode() ?? 0);
                        
                        return hash;
                    }
                }

                public override string ToString()
                {
                    return $"{nameof(UsbDeviceInfo)}={UsbDeviceInfo}, {nameof(ForcedToOSD)}={ForcedToOSD}";
                }
            }

            #endregion

            #region Fields

            /// <summary>
            /// Every sub-state starts as a default instance, so a new UsbState returns no null
            /// sub-state until a setter is given null.
            /// </summary>
            private UsbHotkeysState hotkeysState = new UsbHotkeysState();
            private UsbWhiteListState whiteListState = new UsbWhiteListState();
            private UsbConnectivityState connectivityState = new UsbConnectivityState();
            private UsbOsdState osdState = new UsbOsdState();
            private UsbEnablePointToPointState enablePointToPointState = new UsbEnablePointToPointState();
            private UsbFocusState focusState = new UsbFocusState();
            private UsbExcludeState excludeState = new UsbExcludeState();
            private UsbRegisterState registerState = new UsbRegisterState();
            private GetLogUsbState getLogUsbState = new GetLogUsbState();
            private UsbDigitizerConfigurationState digitizerConfigurationState = new UsbDigitizerConfigurationState();
            #endregion
        }

        #endregion
    }
}
