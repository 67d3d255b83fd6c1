/*
 * Holds the configuration of one receiver as a serializable data contract and gives it value
 * semantics. The equality operators route to Equals, GetHashCode mixes the same members that
 * Equals compares, and DeepClone copies one instance into another. Scalar and enum settings are
 * compared directly, while the collections are compared by content: sets ignore order, and the USB
 * white list respects it. MonitorPowerSavingDelay takes part in equality and hashing only while
 * EnableMonitorPowerSaving is true, so a delay that is switched off counts for nothing. Cloning
 * allocates new collections and deep-clones the nested settings objects that offer DeepClone, so
 * adding to or removing from a clone's collections leaves the source's collections untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// Receiver settings
    /// </summary>
    [DataContract,
        Api(Description = "Receiver settings.")]
    public class RxSettings : IEquatable<RxSettings>, IDeepCloneable
    {
        /// <summary>
        /// List of UUIDs (Universally Unique Identifier) to pre-connect to a transmitter.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(Name = "FastSwitchUnits",
                Description = "List of UUIDs (Universally Unique Identifier) to pre-connect to a transmitter.",
                AllowMultiple = true,
                IsRequired = false)]
        public HashSet<string> FastSwitchUnits { get; set; } = new HashSet<string>();        

        /// <summary>
        /// Collection holding the connection settings indexed by transmitter UUIDs.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(Name = "ConnectionSettingsByTransmitters",
                Description = "Collection holding the connection settings indexed by transmitter UUIDs.",
                AllowMultiple = true,
                IsRequired = false)]
        public Dictionary<string, ConnectionSettings> ConnectionSettingsByTransmitters { get; set; } = new Dictionary<string, ConnectionSettings>(50);

        /// <summary>
        /// Source of the audio back channel of the receiver
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "AudioBackChannel",
                Description = "Source of the audio back channel of the receiver.",
                IsRequired = false),
            ApiAllowableValues("AudioBackChannel", typeof(RxBackChannelAudioSource))]
        public RxBackChannelAudioSource AudioBackChannel { get; set; } = RxBackChannelAudioSource.AutoDetect;

        /// <summary>
        /// Destination of the audio back channel of the receiver
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "AudioBackChannelDestination",
                Description = "Destination of the audio back channel of the receiver.",
                IsRequired = false),
            ApiAllowableValues("AudioBackChannelDestination", typeof(RxBackChannelAudioDestination))]
        public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; } = RxBackChannelAudioDestination.TxOnMonitor1;

        /// <summary>
        /// Source of the headphone output of the receiver
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "HeadphoneAudioSource",
                Description = "Source of the headphone output of the receiver.",
                IsRequired = false),
            ApiAllowableValues("HeadphoneAudioSource", typeof(AudioOutputSource))]
        public AudioOutputSource HeadphoneAudioSource { get; set; } = AudioOutputSource.TxLineIn;

        /// <summary>
        /// Source of the line-out output of the receiver
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "LineoutAudioSource",
                Description = "Source of the line-out output of the receiver.",
                IsRequired = false),
            ApiAllowableValues("LineoutAudioSource", typeof(AudioOutputSource))]
        public AudioOutputSource LineoutAudioSource { get; set; }

        /// <summary>
        /// Indicates whether compatibility with the monitor is maximized in the choice of video mode.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "MaximizeMonitorCompatibility",
                Description = "Indicates whether compatibility with the monitor is maximized in the choice of video mode.",
                IsRequired = false)]
        public bool MaximizeMonitorCompatibility { get; set; } = true;


        /// <summary>
        /// Indicates whether the transmitter selection is done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD).
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "RemoteTransmitterSelectionOnly",
                Description = "Indicates whether the transmitter selection is done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD).",
                IsRequired = false)]
        public bool RemoteTransmitterSelectionOnly { get; set; }

        /// <summary>
        /// Indicates whether the audio connection configurations are done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD).
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "DisableOSDAudioConfiguration",
                Description = "Indicates whether the audio connection configurations are done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD).",
                IsRequired = false)]
        public bool DisableOSDAudioConfiguration { get; set; }

        /// <summary>
        /// RS232 settings for the receiver.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
            Name = "Rs232",
            Description = "RS232 settings for the receiver.",
            IsRequired = false)]
        public Rs232Settings Rs232 { get; set; } = new Rs232Settings();

        /// <summary>
        /// Hot keys usable on the receiver
        /// </summary>
        [DataMember,
            ApiMember(
                Name = "HotKeys",
                Description = "Hot keys usable on the receiver",
                IsRequired = true)]
        public HotKeysSettings HotKeys { get; set; } = new HotKeysSettings();

        /// <summary>
        /// Indicates whether all HID USB devices are permitted.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "PermitAllUsbHidDevices",
                Description = "Indicates whether all HID USB devices are permitted.",
                IsRequired = false)]
        public bool PermitAllUsbHidDevices { get; set; } = true;

        /// <summary>
        /// Indicates whether all non-HID USB devices are permitted.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "PermitAllUsbNonHidDevices",
                Description = "Indicates whether all non-HID USB devices are permitted.",
                IsRequired = false)]
        public bool PermitAllUsbNonHidDevices { get; set; } = true;

        /// <summary>
        /// List holding all the USB devices allowed when USB white listing is enabled.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "UsbDevicesWhiteList",
                Description = "List holding all the USB devices allowed when USB white listing is enabled.",
                AllowMultiple = true,
                IsRequired = false)]
        public List<USBDeviceInfoBase> UsbDevicesWhiteList { get; set; } = new List<USBDeviceInfoBase>();

        /// <summary>
        /// Indicates whether a display enters in power management when a display is unused.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "EnableMonitorPowerSaving",
                Description = "Indicates whether a display enters in power management when a display is unused.",
                IsRequired = false)]
        public bool EnableMonitorPowerSaving { get; set; } = true;

        /// <summary>
        /// Delay in minutes before the displays enter in power management when enabled.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "MonitorPowerSavingDelay",
                Description = "Delay in minutes before the displays enter in power management when enabled.",
                IsRequired = false)]
        public int MonitorPowerSavingDelay { get; set; } = 15;

        /// <summary>
        /// The behavior of the display outputs not in the connection mapping. 
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "UnmappedDisplayOutputBehaviour",
                Description = "The behavior of the display outputs not in the connection mapping.",
                IsRequired = false),
            ApiAllowableValues("UnmappedDisplayOutputBehaviour", typeof(RxUnmappedDisplayOutputBehaviour))]
        public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour { get; set; } = RxUnmappedDisplayOutputBehaviour.Deactivate;

        /// <summary>
        /// Indicates whether the technical details should be hidden from the OSD.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "MinimizeOSDDetails",
                Description = "Indicates whether the technical details should be hidden from the OSD.",
                IsRequired = false)]
        public bool MinimizeOSDDetails { get; set; }

        /// <summary>
        /// Language settings to use for the OSD unless the receiver is configured to use specific language settings for the user currently logged in.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "DefaultOSDLanguage",
                Description = "Language settings to use for the OSD unless the receiver is configured to use specific language settings for the user currently logged in.",
                IsRequired = false)]
        public LocaleDetails DefaultOSDLanguage { get; set; } = LocaleDetails.DefaultLocale;

        
        /// <summary>
        /// Indicates the keyboard to use with the OSD unless the receiver is configured
        /// to use a specific keyboard for the user logged.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "DefaultOSDKeyboard",
                Description = "Indicates the keyboard to use with the OSD unless the receiver is configured" +
                "to use a specific keyboard for the user logged.",
                IsRequired = false)]
        public KeyboardLayoutDetails DefaultOSDKeyboard { get; set; }

        /// <summary>
        /// Indicates the RS232 destination to use when using streams from multiple transmitters on the same receiver (i.e.: aggregator mode).
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "RS232Destination",
                Description = "Indicates the RS232 destination to use when using streams from multiple transmitters " +
                "on the same receiver (i.e.: aggregator mode).",
                IsRequired = false),
            ApiAllowableValues("RS232Destination", typeof(RxRS232Destination))]
        public RxRS232Destination RS232Destination { get; set; }

        /// <summary>
        /// The list of IP v4 addresses to scan.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "IPV4AddressesToScan",
                Description = "The list of IP v4 addresses to scan.",
                AllowMultiple = true,
                IsRequired = false)]
        public HashSet<string> IPV4AddressesToScan { get; set; } = new HashSet<string>();

        /// <summary>
        /// The list of IP v4 networks to scan.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "IPV4NetworksToScan",
                Description = "The list of IP v4 networks to scan.",
                AllowMultiple = true,
                IsRequired = false)]
        public HashSet<IPV4Network> IPV4NetworksToScan { get; set; } = new HashSet<IPV4Network>();

        /// <summary>
        /// Indicates whether messages sometimes overlaid on top of the video stream are never shown (except the monitor identifier number in the upper-left corner)
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "KeepOverlayMessagesHidden",
                Description = "Indicates whether messages sometimes overlaid on top of the video stream are never shown (except the monitor identifier number in the upper-left corner)",
                IsRequired = false)]
        public bool KeepOverlayMessagesHidden { get; set; }

        /// <summary>
        /// Indicates whether the transmitter list in OSD should be filtered and how
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "FilterSourcesList",
                Description = "Indicates whether the transmitter list in OSD should be filtered and how",
                IsRequired = false)]
        public FilterSourcesList FilterSourcesList { get; set; }

        /// <summary>
        /// Indicates whether the digital audio sent to the monitors is muted when headphones are connected.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "MuteDigitalAudioOutWhenHeadphoneConnected",
                Description = "Indicates whether the digital audio sent to the monitors is muted when headphones are connected.",
                IsRequired = false)]
        public bool MuteDigitalAudioOutWhenHeadphoneConnected { get; set; }

        /// <summary>
        /// Indicates whether user's connection at last logout should be restored at the next login
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "AutoReconnect",
                Description = "Indicates whether user`s connection at last logout should be restored at the next login",
                IsRequired = false)]
        public bool AutoReconnect { get; set; }

        /// <summary>
        /// Specifies the receiver's physical monitors layout
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "PhysicalMonitorsLayout",
                Description = "Specifies the receiver's physical monitors layout",
                IsRequired = false)]
        public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; set; }

        /// <summary>
        /// Indicates whether a generic preview is used instead of the actual preview in the OSD.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "UseGenericPreview",
                Description = "Indicates whether a generic preview is used instead of the actual preview in the OSD.",
                IsRequired = false)]
        public bool UseGenericPreview { get; set; }

        #region == Operators ==

        /// <summary>
        /// Two nulls or the same instance count as equal, and a single null counts as unequal. The
        /// casts to object make the null tests compare references instead of calling this operator
        /// again, which would recurse without end.
        /// </summary>
        public static bool operator ==(RxSettings left, RxSettings right)
        {
            if (ReferenceEquals(left, right)) { return true; }
            if (((object)left == null) || ((object)right == null)) { return false; }

            // Both sides are non-null here, so the value comparison is delegated to
            // Equals(RxSettings).
            return left.Equals(right);
        }

        public static bool operator !=(RxSettings left, RxSettings right)
        {
            // Defined as the negation of ==, so the two operators cannot disagree.
            return !(left == right);
        }
        #endregion

        #region == Methods ==

        public override bool Equals(object obj)
        {
            // The as cast yields null for any object that is not an RxSettings, and
            // Equals(RxSettings) returns false for null. Comparing with a string or another type
            // therefore gives false rather than throwing.
            return Equals(obj as RxSettings);
        }

        public bool Equals(RxSettings other)
        {
            // The cast to object keeps this null check from invoking the overloaded == operator.
            if ((object)other == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // Requiring the exact same runtime type means an instance of a class derived from
            // RxSettings never equals a plain RxSettings, even when every compared member matches.
            // This keeps a.Equals(b) and b.Equals(a) in agreement.
            if (GetType() != other.GetType()) { return false; }

            // Compares the scalar and enum settings and the single nested objects in one
            // short-circuit chain. The nested members use whatever == their types define, which
            // for a class without an overload means the same reference. MonitorPowerSavingDelay
            // and the collections are left out here and checked in the steps below, and each later
            // step runs only while isEqual is still true.
            bool isEqual = 
                AudioBackChannel == other.AudioBackChannel &&
                AudioBackChannelDestination == other.AudioBackChannelDestination &&
                HeadphoneAudioSource == other.HeadphoneAudioSource &&
                LineoutAudioSource == other.LineoutAudioSource &&
                MaximizeMonitorCompatibility == other.MaximizeMonitorCompatibility &&
                AutoReconnect == other.AutoReconnect &&
                RemoteTransmitterSelectionOnly == other.RemoteTransmitterSelectionOnly &&
                PermitAllUsbHidDevices == other.PermitAllUsbHidDevices &&
                PermitAllUsbNonHidDevices == other.PermitAllUsbNonHidDevices &&
                EnableMonitorPowerSaving == other.EnableMonitorPowerSaving &&
                DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration &&
                UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour &&
                MinimizeOSDDetails == other.MinimizeOSDDetails &&
                KeepOverlayMessagesHidden == other.KeepOverlayMessagesHidden &&
                Rs232 == other.Rs232 && 
                HotKeys == other.HotKeys &&
                DefaultOSDLanguage == other.DefaultOSDLanguage &&
                DefaultOSDKeyboard == other.DefaultOSDKeyboard &&
                RS232Destination == other.RS232Destination &&
                FilterSourcesList == other.FilterSourcesList &&
                MuteDigitalAudioOutWhenHeadphoneConnected == other.MuteDigitalAudioOutWhenHeadphoneConnected &&
                PhysicalMonitorsLayout == other.PhysicalMonitorsLayout &&
                UseGenericPreview == other.UseGenericPreview;

            // The delay matters only when power saving is on, and EnableMonitorPowerSaving already
            // matched in the chain above, so both sides agree on it. Example: two instances with
            // power saving off and delays of 15 and 30 are equal, while with it on they are not.
            // GetHashCode applies the same rule, so equal instances hash alike.
            if ((isEqual) && (EnableMonitorPowerSaving))
            {
                isEqual = MonitorPowerSavingDelay == other.MonitorPowerSavingDelay;
            }

            if (isEqual)
            {
                // A null set on one side and a non-null set on the other is a mismatch, even when
                // the non-null set is empty. When both are null, the result stays true.
                if ((FastSwitchUnits == null) != (other.FastSwitchUnits == null))
                {
                    isEqual = false;
                }
                else if (FastSwitchUnits != null)
                {
                    // SetEquals ignores order, so {a, b} matches {b, a}. Membership is decided by
                    // the comparer of this instance's set.
                    isEqual = FastSwitchUnits.SetEquals(other.FastSwitchUnits);
                }
            }

            if (isEqual)
            {
                // Matching of keys and ConnectionSettings values, including how nulls are treated,
                // is left to the shared dictionary helper.
                isEqual = FrameworkHelper.DictionaryHelper.CompareDictionaries(ConnectionSettingsByTransmitters, other.ConnectionSettingsByTransmitters);
            }

            if (isEqual)
            {
                // Same null rule as the other collections: exactly one null list is a mismatch,
                // and two null lists are equal.
                if ((UsbDevicesWhiteList == null) !=
                        (other.UsbDevicesWhiteList == null))
                {
                    isEqual = false;
                }
                else if (UsbDevicesWhiteList != null)
                {
                    // SequenceEqual makes the white list order-sensitive. The same devices in a
                    // different order, or a device listed twice on one side only, make the
                    // settings unequal. Items are compared with the equality USBDeviceInfoBase
                    // defines.
                    isEqual = UsbDevicesWhiteList.SequenceEqual(other.UsbDevicesWhiteList);
                }
            }
            if (isEqual)
            {
                if ((IPV4AddressesToScan == null) !=
                        (other.IPV4AddressesToScan == null))
                {
                    isEqual = false;
                }
                else if (IPV4AddressesToScan != null)
                {
                    // Address strings are compared as a set, ignoring order. Matching depends on
                    // the set's string comparer, so two different spellings of what is meant as
                    // one address count as different entries under the default comparer.
                    isEqual = IPV4AddressesToScan.SetEquals(other.IPV4AddressesToScan);
                }
            }
            if (isEqual)
            {
                if ((IPV4NetworksToScan == null) !=
                        (other.IPV4NetworksToScan == null))
                {
                    isEqual = false;
                }
                else if (IPV4NetworksToScan != null)
                {
                    // Networks are matched as a set through IPV4Network's own equality and hash
                    // code.
                    isEqual = IPV4NetworksToScan.SetEquals(other.IPV4NetworksToScan);
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Builds the hash from the members Equals uses, so equal instances produce equal hashes.
        /// Each step shifts the running value left by two bits, ORs in the value shifted right by
        /// 30, then adds the next member. Example: starting from 1, the step gives 4, and adding a
        /// member hashing to 3 gives 7. The additions are not in a checked block, so in an
        /// unchecked context they wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            // Enum settings enter the mix through their underlying integer values.
            int hash = (int)this.AudioBackChannel;
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.AudioBackChannelDestination;
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.HeadphoneAudioSource;
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.LineoutAudioSource;
            hash = (hash << 2) | (hash >> 30);
            hash += this.MaximizeMonitorCompatibility.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash = (this.Rs232 == null) ? (0) : (hash + this.Rs232.GetHashCode());
            hash = (hash << 2) | (hash >> 30);
            hash += this.RemoteTransmitterSelectionOnly.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.HotKeys.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.PermitAllUsbHidDevices.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.PermitAllUsbNonHidDevices.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.EnableMonitorPowerSaving.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.DisableOSDAudioConfiguration.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.UnmappedDisplayOutputBehaviour;
            hash = (hash << 2) | (hash >> 30);
            hash += this.MinimizeOSDDetails.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.DefaultOSDLanguage.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += this.DefaultOSDKeyboard.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.RS232Destination;
            hash = (hash << 2) | (hash >> 30);
            hash += this.KeepOverlayMessagesHidden.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += (int)this.FilterSourcesList;
            hash = (hash << 2) | (hash >> 30);
            hash += this.MuteDigitalAudioOutWhenHeadphoneConnected.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash = (this.PhysicalMonitorsLayout == null) ? (0) : (hash + this.PhysicalMonitorsLayout.GetHashCode());
            hash = (hash << 2) | (hash >> 30);
            hash += this.AutoReconnect.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            // The scalar part ends here. Each collection that follows is mixed in only when it is
            // non-null, matching the null handling in Equals.
            hash += this.UseGenericPreview.GetHashCode();

            // Items are summed into itemsHash before being added, so the result does not depend on
            // the set's iteration order, as SetEquals does not. The running hash is still shifted
            // once per item, so sets of different sizes diverge. Null entries contribute 0.
            if (FastSwitchUnits != null)
            {
                int itemsHash = 0;
                foreach (var fastSwitchUnitsItem in FastSwitchUnits)
                {
                    hash = (hash << 2) | (hash >> 30);
                    itemsHash += (fastSwitchUnitsItem != null) ? (fastSwitchUnitsItem.GetHashCode()) : (0);
                }
                hash += itemsHash;
            }

            // Only the values are mixed in, with one shift per entry in the dictionary's
            // enumeration order. Keys do not contribute to the hash.
            if (ConnectionSettingsByTransmitters != null)
            {
                foreach (var connectionSettingsByTransmittersItem in ConnectionSettingsByTransmitters)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += (connectionSettingsByTransmittersItem.Value == null) ? (0) : (connectionSettingsByTransmittersItem.Value.GetHashCode());
                }
            }

            // Each device is mixed in turn, so the hash depends on list order, in step with the
            // SequenceEqual comparison in Equals.
            if (UsbDevicesWhiteList != null)
            {
                foreach (var usbDevicesWhiteListItem in UsbDevicesWhiteList)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += (usbDevicesWhiteListItem == null) ? (0) : (usbDevicesWhiteListItem.GetHashCode());
                }
            }

            // Mirrors Equals: the delay is hashed only while power saving is on. Instances that
            // differ only in a delay that is switched off still hash the same.
            if (EnableMonitorPowerSaving)
            {
                hash = (hash << 2) | (hash >> 30);
                hash += this.MonitorPowerSavingDelay;
            }

            // Uses the same order-independent sum as FastSwitchUnits, consistent with the
            // SetEquals comparison of the addresses.
            if (IPV4AddressesToScan != null)
            {
                int itemsHash = 0;
                foreach (var ipv4AddressesToScanItem in IPV4AddressesToScan)
                {
                    hash = (hash << 2) | (hash >> 30);
                    itemsHash += (ipv4AddressesToScanItem != null) ? (ipv4AddressesToScanItem.GetHashCode()) : (0);
                }
                hash += itemsHash;
            }

            // Relies on IPV4Network.GetHashCode for each network. Summing keeps the result
            // independent of the set's order.
            if (IPV4NetworksToScan != null)
            {
                int itemsHash = 0;
                foreach (var ipv4NetworksToScanItem in IPV4NetworksToScan)
                {
                    hash = (hash << 2) | (hash >> 30);
                    itemsHash += (ipv4NetworksToScanItem != null) ? (ipv4NetworksToScanItem.GetHashCode()) : (0);
                }
                hash += itemsHash;
            }
            return hash;
        }

        /// <summary>
        /// Copies this instance's settings into obj and returns obj, so DeepClone() and any caller
        /// with an existing target share one copying routine. Every property is written, so none of
        /// obj's earlier values survive. obj itself must be non-null, or the first assignment
        /// throws.
        /// </summary>
        public RxSettings DeepClone(RxSettings obj)
        {
            obj.AudioBackChannel = this.AudioBackChannel;
            obj.AudioBackChannelDestination = this.AudioBackChannelDestination;
            obj.HeadphoneAudioSource = this.HeadphoneAudioSource;
            obj.LineoutAudioSource = this.LineoutAudioSource;
            obj.MaximizeMonitorCompatibility = this.MaximizeMonitorCompatibility;
            // Nested settings are cloned through their own DeepClone, so the copy does not share
            // them with the source. The as cast turns a result of an unexpected type into null
            // rather than throwing.
            obj.Rs232 = this.Rs232.DeepClone() as Rs232Settings;
            obj.RemoteTransmitterSelectionOnly = this.RemoteTransmitterSelectionOnly;
            obj.HotKeys = this.HotKeys.DeepClone() as HotKeysSettings;
            obj.PermitAllUsbHidDevices = this.PermitAllUsbHidDevices;
            obj.PermitAllUsbNonHidDevices = this.PermitAllUsbNonHidDevices;
            obj.EnableMonitorPowerSaving = this.EnableMonitorPowerSaving;
            obj.MonitorPowerSavingDelay = this.MonitorPowerSavingDelay;
            obj.DisableOSDAudioConfiguration = this.DisableOSDAudioConfiguration;
            obj.UnmappedDisplayOutputBehaviour = this.UnmappedDisplayOutputBehaviour;
            obj.MinimizeOSDDetails = this.MinimizeOSDDetails;
            // DefaultOSDLanguage and DefaultOSDKeyboard are assigned without cloning. If their
            // types are classes, the clone refers to the same instances as the source.
            obj.DefaultOSDLanguage = this.DefaultOSDLanguage;
            obj.DefaultOSDKeyboard = this.DefaultOSDKeyboard;
            obj.RS232Destination = this.RS232Destination;
            obj.KeepOverlayMessagesHidden = this.KeepOverlayMessagesHidden;
            obj.FilterSourcesList = this.FilterSourcesList;
            obj.MuteDigitalAudioOutWhenHeadphoneConnected = this.MuteDigitalAudioOutWhenHeadphoneConnected;
            obj.AutoReconnect = this.AutoReconnect;
            // The null-conditional call leaves the clone's layout null when the source has none.
            obj.PhysicalMonitorsLayout = this.PhysicalMonitorsLayout?.DeepClone() as PhysicalMonitorsLayout;
            obj.UseGenericPreview = this.UseGenericPreview;


            // Each collection is rebuilt as a new instance when present and set to null when
            // absent. A null in the source therefore stays null in the clone instead of keeping
            // obj's initializer-created empty collection.
            if (FastSwitchUnits != null)
            {
                obj.FastSwitchUnits = new HashSet<string>();
                foreach (var creoFastSwitchUnitsItem in FastSwitchUnits)
                {
                    obj.FastSwitchUnits.Add(creoFastSwitchUnitsItem);
                }
            }
            else
            {
                obj.FastSwitchUnits = null;
            }
            if (ConnectionSettingsByTransmitters != null)
            {
                // The new dictionary is sized to the source count. Keys are reused, and each
                // ConnectionSettings value is deep-cloned, so editing a cloned entry leaves the
                // source's entry untouched.
                obj.ConnectionSettingsByTransmitters = new Dictionary<string, ConnectionSettings>(this.ConnectionSettingsByTransmitters.Count);
                foreach (var creoConnectionSettingsByTransmittersItem in ConnectionSettingsByTransmitters)
                {
                    obj.ConnectionSettingsByTransmitters.Add(creoConnectionSettingsByTransmittersItem.Key, creoConnectionSettingsByTransmittersItem.Value.DeepClone() as ConnectionSettings);
                }
            }
            else
            {
                obj.ConnectionSettingsByTransmitters = null;
            }
            if (UsbDevicesWhiteList != null)
            {
                // The list copy constructor creates a new list holding the same USBDeviceInfoBase
                // instances. Adding or removing devices is independent, but the device objects
                // themselves are shared.
                obj.UsbDevicesWhiteList = new List<USBDeviceInfoBase>(UsbDevicesWhiteList);
            }
            else
            {
                obj.UsbDevicesWhiteList = null;
            }
            if (IPV4AddressesToScan != null)
            {
                // Strings are immutable, so copying the set of addresses yields a fully
                // independent copy.
                obj.IPV4AddressesToScan = new HashSet<string>(IPV4AddressesToScan);
            }
            else
            {
                obj.IPV4AddressesToScan = null;
            }
            if (IPV4NetworksToScan != null)
            {
                // Unlike the address strings, each IPV4Network is deep-cloned before being added
                // to the new set.
                obj.IPV4NetworksToScan = new HashSet<IPV4Network>();
                foreach (var creoIPV4NetworksToScanItem in IPV4NetworksToScan)
                {
                    obj.IPV4NetworksToScan.Add(creoIPV4NetworksToScanItem.DeepClone() as IPV4Network);
                }
            }
            else
            {
                obj.IPV4NetworksToScan = null;
            }
            return obj;
        }

        /// <summary>
        /// Clones into a fresh RxSettings, whose initializer defaults are all overwritten by
        /// DeepClone(RxSettings). Because this method is virtual, a derived class can override it
        /// to produce its own type.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new RxSettings());
        }
        #endregion
    }
}
