/*
 * Holds a receiver's configuration as a serializable data contract and gives it value semantics:
 * equality, a hash code built from the same members, and deep copying. Equals compares the scalar
 * and nested settings first. It then compares a few values that matter only when their enabling
 * flag is on, then each collection, stopping at the first mismatch. GetHashCode folds in the same
 * members under the same conditions, summing sets so their order drops out and mixing the USB list
 * per item so its order counts. DeepClone(RxSettings) copies every member onto a given or fresh
 * instance with new collections, and the parameterless DeepClone routes through it.
 */
using ServiceStack;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
	/// <summary>
	/// Every member is optional on the wire. The property initializers give a new instance its
	/// starting values, and members without one start at their type's default.
	/// </summary>
	[Serializable]
	[DataContract]
	[Api(Description = ("Receiver settings."))]
	public class RxSettings : IEquatable<RxSettings>, IDeepCloneable
	{
		/// <summary>
		/// Compared as a set in Equals and summed in GetHashCode, so the order in which units were
		/// added never affects either result.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("FastSwitchUnits"), Description = ("List of UUIDs (Universally Unique Identifier) to pre-connect to a transmitter."), IsRequired = (false), AllowMultiple = (true))]
		public HashSet<string> FastSwitchUnits { get; set; } = new HashSet<string>();

		/// <summary>
		/// Starts with room for 50 entries. DeepClone sizes its copy to the current count instead,
		/// keeping the keys and deep-cloning each value.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("ConnectionSettingsByTransmitters"), Description = ("Collection holding the connection settings indexed by transmitter UUIDs."), IsRequired = (false), AllowMultiple = (true))]
		public Dictionary<string, ConnectionSettings> ConnectionSettingsByTransmitters { get; set; } = new Dictionary<string, ConnectionSettings>(50);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("AudioBackChannel"), Description = ("Source of the audio back channel of the receiver."), IsRequired = (false))]
		[ApiAllowableValues("AudioBackChannel", typeof(RxBackChannelAudioSource))]
		public RxBackChannelAudioSource AudioBackChannel { get; set; } = (RxBackChannelAudioSource.AutoDetect);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("AudioBackChannelDestination"), Description = ("Destination of the audio back channel of the receiver."), IsRequired = (false))]
		[ApiAllowableValues("AudioBackChannelDestination", typeof(RxBackChannelAudioDestination))]
		public RxBackChannelAudioDestination AudioBackChannelDestination { get; set; } = (RxBackChannelAudioDestination.TxOnMonitor1);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("HeadphoneAudioSource"), Description = ("Source of the headphone output of the receiver."), IsRequired = (false))]
		[ApiAllowableValues("HeadphoneAudioSource", typeof(AudioOutputSource))]
		public AudioOutputSource HeadphoneAudioSource { get; set; } = (AudioOutputSource.TxLineIn);

		/// <summary>
		/// Has no initializer, so a new instance starts at the enum's zero value rather than a
		/// named default like the headphone source.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("LineoutAudioSource"), Description = ("Source of the line-out output of the receiver."), IsRequired = (false))]
		[ApiAllowableValues("LineoutAudioSource", typeof(AudioOutputSource))]
		public AudioOutputSource LineoutAudioSource { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("MaximizeMonitorCompatibility"), Description = ("Indicates whether compatibility with the monitor is maximized in the choice of video mode."), IsRequired = (false))]
		public bool MaximizeMonitorCompatibility { get; set; } = (true);

		/// <summary>
		/// Copied through its own DeepClone and compared with its type's == operator in Equals, so
		/// what counts as equal depends on how Rs232Settings defines that operator.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("Rs232"), Description = ("RS232 settings for the receiver."), IsRequired = (false))]
		public Rs232Settings Rs232 { get; set; } = (new Rs232Settings());

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("RemoteTransmitterSelectionOnly"), Description = ("Indicates whether the transmitter selection is done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD)."), IsRequired = (false))]
		public bool RemoteTransmitterSelectionOnly { get; set; }

		/// <summary>
		/// Like Rs232, this is copied through its own DeepClone and compared with its type's ==
		/// operator.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("HotKeys"), Description = ("Hot keys usable on the receiver"), IsRequired = (true))]
		public HotKeysSettings HotKeys { get; set; } = (new HotKeysSettings());

		/// <summary>
		/// Both permit flags default to true and are compared and hashed as plain flags,
		/// independent of the contents of UsbDevicesWhiteList.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("PermitAllUsbHidDevices"), Description = ("Indicates whether all HID USB devices are permitted."), IsRequired = (false))]
		public bool PermitAllUsbHidDevices { get; set; } = (true);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("PermitAllUsbNonHidDevices"), Description = ("Indicates whether all non-HID USB devices are permitted."), IsRequired = (false))]
		public bool PermitAllUsbNonHidDevices { get; set; } = (true);

		/// <summary>
		/// A list rather than a set: Equals uses SequenceEqual and GetHashCode mixes each item in
		/// turn, so the same devices in another order make two settings unequal. DeepClone copies
		/// the list but not its items.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("UsbDevicesWhiteList"), Description = ("List holding all the USB devices allowed when USB white listing is enabled."), IsRequired = (false), AllowMultiple = (true))]
		public List<USBDeviceInfoBase> UsbDevicesWhiteList { get; set; } = new List<USBDeviceInfoBase>();

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("EnableMonitorPowerSaving"), Description = ("Indicates whether a display enters in power management when a display is unused."), IsRequired = (false))]
		public bool EnableMonitorPowerSaving { get; set; } = (true);

		/// <summary>
		/// In minutes. It takes part in Equals and GetHashCode only while EnableMonitorPowerSaving
		/// is true, so with saving off, delays of 15 and 30 count as equal.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("MonitorPowerSavingDelay"), Description = ("Delay in minutes before the displays enter in power management when enabled."), IsRequired = (false))]
		public int MonitorPowerSavingDelay { get; set; } = (15);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("UnmappedDisplayOutputBehaviour"), Description = ("The behavior of the display outputs not in the connection mapping."), IsRequired = (false))]
		[ApiAllowableValues("UnmappedDisplayOutputBehaviour", typeof(RxUnmappedDisplayOutputBehaviour))]
		public RxUnmappedDisplayOutputBehaviour UnmappedDisplayOutputBehaviour { get; set; } = (RxUnmappedDisplayOutputBehaviour.Deactivate);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("DisableOSDAudioConfiguration"), Description = ("Indicates whether the audio connection configurations are done only from the remote administration software (such as Extio Central Manager) or can be done using the local software (the OSD)."), IsRequired = (false))]
		public bool DisableOSDAudioConfiguration { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("MinimizeOSDDetails"), Description = ("Indicates whether the technical details should be hidden from the OSD."), IsRequired = (false))]
		public bool MinimizeOSDDetails { get; set; }

		/// <summary>
		/// Starts from the shared LocaleDetails.DefaultLocale value, and DeepClone assigns it
		/// directly rather than cloning it.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("DefaultOSDLanguage"), Description = ("Language settings to use for the OSD unless the receiver is configured to use specific language settings for the user currently logged in."), IsRequired = (false))]
		public LocaleDetails DefaultOSDLanguage { get; set; } = (LocaleDetails.DefaultLocale);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("DefaultOSDKeyboard"), Description = ("Indicates the keyboard to use with the OSD unless the receiver is configuredto use a specific keyboard for the user logged."), IsRequired = (false))]
		public KeyboardLayoutDetails DefaultOSDKeyboard { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("RS232Destination"), Description = ("Indicates the RS232 destination to use when using streams from multiple transmitters on the same receiver (i.e.: aggregator mode)."), IsRequired = (false))]
		[ApiAllowableValues("RS232Destination", typeof(RxRS232Destination))]
		public RxRS232Destination RS232Destination { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("KeepOverlayMessagesHidden"), Description = ("Indicates whether messages sometimes overlaid on top of the video stream are never shown (except the monitor identifier number in the upper-left corner)"), IsRequired = (false))]
		public bool KeepOverlayMessagesHidden { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("FilterSourcesList"), Description = ("Indicates whether the transmitter list in OSD should be filtered and how"), IsRequired = (false))]
		public FilterSourcesList FilterSourcesList { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("MuteDigitalAudioOutWhenHeadphoneConnected"), Description = ("Indicates whether the digital audio sent to the monitors is muted when headphones are connected."), IsRequired = (false))]
		public bool MuteDigitalAudioOutWhenHeadphoneConnected { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("AutoReconnect"), Description = ("Indicates whether user`s connection at last logout should be restored at the next login"), IsRequired = (false))]
		public bool AutoReconnect { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("PhysicalMonitorsLayout"), Description = ("Specifies the receiver's physical monitors layout"), IsRequired = (false))]
		public PhysicalMonitorsLayout PhysicalMonitorsLayout { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("UseGenericPreview"), Description = ("Indicates whether a generic preview is used instead of the actual preview in the OSD."), IsRequired = (false))]
		public bool UseGenericPreview { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("NetworkCongestionControl."), Description = ("Level of network congestion control to apply on A/V streams. Used typically for streaming over internet."), IsRequired = (false))]
		[ApiAllowableValues("NetworkCongestionControl", typeof(NetworkCongestionControlLevel))]
		public NetworkCongestionControlLevel NetworkCongestionControl { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("IsInternetLinkHighBandwidth."), Description = ("Indicates whether the internet links has a high bandwidth capacity. Relevant only when the operational mode is WAN or VPN"), IsRequired = (false))]
		public bool IsInternetLinkHighBandwidth { get; set; }

		/// <summary>
		/// The only collection without an initializer, so it stays null until set. Equals treats
		/// null and an empty set as different.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("RxDisplayOutputIdsWithOSD"), Description = ("The Rx outputs where to display the OSD."), AllowMultiple = (true), IsRequired = (false))]
		public HashSet<RxDisplayOutputId> RxDisplayOutputIdsWithOSD { get; set; }

		/// <summary>
		/// Like the other scan sets, null and empty are unequal in Equals. DeepClone copies the
		/// strings into a new set.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("IPV4AddressesToScan"), Description = ("The list of IPv4 addresses to scan."), AllowMultiple = (true), IsRequired = (false))]
		public HashSet<string> IPV4AddressesToScan { get; set; } = new HashSet<string>();

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("IPV46ddressesToScan"), Description = ("The list of IPv6 addresses to scan."), AllowMultiple = (true), IsRequired = (false))]
		public HashSet<string> IPV6AddressesToScan { get; set; } = new HashSet<string>();

		/// <summary>
		/// Unlike the address sets, DeepClone copies each network through its own DeepClone rather
		/// than reusing the element.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("IPV4NetworksToScan"), Description = ("The list of IPv4 networks to scan."), AllowMultiple = (true), IsRequired = (false))]
		public HashSet<IPV4Network> IPV4NetworksToScan { get; set; } = new HashSet<IPV4Network>();

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("IGMPv3"), Description = ("Whether IGMP v3 is to be used for multicast streaming."), IsRequired = (false))]
		public IGMPv3 IGMPv3 { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("ShowUsbFocusBorderIndicator"), Description = ("Indicates whether the USB focus border indicator is visible."), IsRequired = (false))]
		public bool ShowUsbFocusBorderIndicator { get; set; }

		/// <summary>
		/// Defaults to red 100, green 149, blue 237, with any other channel left at its default.
		/// Equals and GetHashCode look at it only when ShowUsbFocusBorderIndicator is true, and
		/// DeepClone assigns the same instance to the copy.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("UsbFocusBorderIndicatorColor"), Description = ("Gets or sets the USB input focus border color. Default is 'corn flowerblue'."), IsRequired = (false))]
		public ArgbPixel UsbFocusBorderIndicatorColor { get; set; } = (new ArgbPixel { Red = 100, Green = 149, Blue = 237 });

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("SuppressNoKeyboardLedBlinking"), Description = ("Indicates whether to suppress the LED blinking when no keyboard is attached."), IsRequired = (false))]
		public bool SuppressNoKeyboardLedBlinking { get; set; }

		/// <summary>
		/// In minutes, defaulting to 100. Like MonitorPowerSavingDelay, it takes part in Equals and
		/// GetHashCode only while EnableAutoLogOutWhenIdle is true.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("AutoLogOutWhenIdleDuration"), Description = ("User inactivity duration, in minutes, after which the user will be logged out. Relevant only when EnableAutoLogOutWhenIdle is true."), IsRequired = (false))]
		public int AutoLogOutWhenIdleDuration { get; set; } = (100);

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("EnableAutoLogOutWhenIdle"), Description = ("Indicates whether a device should automatically log out its user after a specific inactivity duration."), IsRequired = (false))]
		public bool EnableAutoLogOutWhenIdle { get; set; }

		[DataMember(IsRequired = false)]
		[ApiMember(Name = ("ShowConnectedVideoSourceMessage"), Description = ("Indicates whether the name of the connected video source is visible."), IsRequired = (false))]
		public bool ShowConnectedVideoSourceName { get; set; }

		/// <summary>
		/// Handles nulls before delegating. The same reference, including two nulls, is equal, and
		/// exactly one null is unequal, so Equals is never reached with a null left operand.
		/// </summary>
		public static bool operator ==(RxSettings left, RxSettings right)
		{
			if (ReferenceEquals(left, right))
				return true;
			else if (left is null || right is null)
				return false;
			else
				return left.Equals(right);
		}

		public static bool operator !=(RxSettings left, RxSettings right)
		{
			// Defined through == so the two operators can never disagree.
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			// The as cast yields null for any object that is not an RxSettings, which the typed
			// overload turns into false.
			return Equals(obj as RxSettings);
		}

		public bool Equals(RxSettings other)
		{
			// After the null and reference checks, the exact runtime types must match. An instance
			// of a derived class therefore never equals a plain RxSettings, even with identical
			// values.
			if (other is null)
				return false;

			else if (ReferenceEquals(this, other))
				return true;

			else if (GetType() != other.GetType())
				return false;

			// Scalars and nested settings come first, with reference members such as Rs232,
			// HotKeys and PhysicalMonitorsLayout using their types' == operators. The
			// flag-dependent values MonitorPowerSavingDelay, AutoLogOutWhenIdleDuration and
			// UsbFocusBorderIndicatorColor are deliberately left out of this chain.
			bool retVal = (AudioBackChannel == other.AudioBackChannel)
				&& (AudioBackChannelDestination == other.AudioBackChannelDestination)
				&& (HeadphoneAudioSource == other.HeadphoneAudioSource)
				&& (LineoutAudioSource == other.LineoutAudioSource)
				&& (MaximizeMonitorCompatibility == other.MaximizeMonitorCompatibility)
				&& (AutoReconnect == other.AutoReconnect)
				&& (RemoteTransmitterSelectionOnly == other.RemoteTransmitterSelectionOnly)
				&& (PermitAllUsbHidDevices == other.PermitAllUsbHidDevices)
				&& (PermitAllUsbNonHidDevices == other.PermitAllUsbNonHidDevices)
				&& (EnableMonitorPowerSaving == other.EnableMonitorPowerSaving)
				&& (DisableOSDAudioConfiguration == other.DisableOSDAudioConfiguration)
				&& (UnmappedDisplayOutputBehaviour == other.UnmappedDisplayOutputBehaviour)
				&& (MinimizeOSDDetails == other.MinimizeOSDDetails)
				&& (KeepOverlayMessagesHidden == other.KeepOverlayMessagesHidden)
				&& (Rs232 == other.Rs232)
				&& (HotKeys == other.HotKeys)
				&& (DefaultOSDLanguage == other.DefaultOSDLanguage)
				&& (DefaultOSDKeyboard == other.DefaultOSDKeyboard)
				&& (RS232Destination == other.RS232Destination)
				&& (FilterSourcesList == other.FilterSourcesList)
				&& (MuteDigitalAudioOutWhenHeadphoneConnected == other.MuteDigitalAudioOutWhenHeadphoneConnected)
				&& (PhysicalMonitorsLayout == other.PhysicalMonitorsLayout)
				&& (UseGenericPreview == other.UseGenericPreview)
				&& (NetworkCongestionControl == other.NetworkCongestionControl)
				&& (IsInternetLinkHighBandwidth == other.IsInternetLinkHighBandwidth)
				&& (IGMPv3 == other.IGMPv3)
				&& (ShowUsbFocusBorderIndicator == other.ShowUsbFocusBorderIndicator)
				&& (SuppressNoKeyboardLedBlinking == other.SuppressNoKeyboardLedBlinking)
				&& (EnableAutoLogOutWhenIdle == other.EnableAutoLogOutWhenIdle)
				&& (ShowConnectedVideoSourceName == other.ShowConnectedVideoSourceName);

			// Both flags have already matched at this point, so checking this side's flag is
			// enough. When the indicator is hidden, two different colours still compare equal.
			if (retVal && ShowUsbFocusBorderIndicator)
				retVal = UsbFocusBorderIndicatorColor == other.UsbFocusBorderIndicatorColor;

			// Example: both sides enable saving with delays 15 and 20, so retVal becomes false.
			// With saving disabled, the same pair stays equal.
			if (retVal && EnableMonitorPowerSaving)
				retVal = MonitorPowerSavingDelay == other.MonitorPowerSavingDelay;

			// Each collection check runs only while retVal is still true, so the first mismatch
			// skips every later and more costly comparison.
			if (retVal)
			{
				// Null on only one side is a mismatch. When both are null, retVal is left as it
				// is; otherwise SetEquals compares contents regardless of order.
				if ((FastSwitchUnits is null) != (other.FastSwitchUnits is null))
					retVal = false;
				else if (FastSwitchUnits != null)
					retVal = FastSwitchUnits.SetEquals(other.FastSwitchUnits);
			}

			// No null test is made here; both dictionaries are handed straight to
			// CompareDictionaries, which decides the result.
			if (retVal)
				retVal = FrameworkHelper.DictionaryHelper.CompareDictionaries(ConnectionSettingsByTransmitters, other.ConnectionSettingsByTransmitters);

			if (retVal)
			{
				// Order matters here: a list of devices A, B against B, A fails SequenceEqual,
				// whereas the sets below would match.
				if ((UsbDevicesWhiteList is null) != (other.UsbDevicesWhiteList is null))
					retVal = false;
				else if (UsbDevicesWhiteList != null)
					retVal = UsbDevicesWhiteList.SequenceEqual(other.UsbDevicesWhiteList);
			}

			if (retVal)
			{
				if ((IPV4AddressesToScan is null) != (other.IPV4AddressesToScan is null))
					retVal = false;
				else if (IPV4AddressesToScan != null)
					retVal = IPV4AddressesToScan.SetEquals(other.IPV4AddressesToScan);
			}

			if (retVal)
			{
				if ((IPV6AddressesToScan is null) != (other.IPV6AddressesToScan is null))
					retVal = false;
				else if (IPV6AddressesToScan != null)
					retVal = IPV6AddressesToScan.SetEquals(other.IPV6AddressesToScan);
			}

			if (retVal)
			{
				if ((IPV4NetworksToScan is null) != (other.IPV4NetworksToScan is null))
					retVal = false;
				else if (IPV4NetworksToScan != null)
					retVal = IPV4NetworksToScan.SetEquals(other.IPV4NetworksToScan);
			}

			if (retVal)
			{
				if ((RxDisplayOutputIdsWithOSD is null) != (other.RxDisplayOutputIdsWithOSD is null))
					retVal = false;
				else if (RxDisplayOutputIdsWithOSD != null)
					retVal = RxDisplayOutputIdsWithOSD.SetEquals(other.RxDisplayOutputIdsWithOSD);
			}

			// Same rule as the power-saving delay: the idle timeout counts only while automatic
			// log-out is enabled on both sides.
			if (retVal && EnableAutoLogOutWhenIdle)
				retVal = AutoLogOutWhenIdleDuration == other.AutoLogOutWhenIdleDuration;

			return retVal;
		}

		public override int GetHashCode()
		{
			// Starts from the first enum. For each later member, the running value is shifted left
			// by two bits, ORed with itself shifted right by 30, and then gets the member's hash
			// added. Overflow wraps in C#'s default unchecked context.
			int hashCode = AudioBackChannel.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + AudioBackChannelDestination.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + HeadphoneAudioSource.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + LineoutAudioSource.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + MaximizeMonitorCompatibility.GetHashCode();
			// A nullable reference member contributes 0 when null, so the number of mixing steps
			// stays the same whether it is set or not.
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + (Rs232?.GetHashCode() ?? 0);
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + RemoteTransmitterSelectionOnly.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + HotKeys.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + PermitAllUsbHidDevices.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + PermitAllUsbNonHidDevices.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + EnableMonitorPowerSaving.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + DisableOSDAudioConfiguration.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + UnmappedDisplayOutputBehaviour.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + MinimizeOSDDetails.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + DefaultOSDLanguage.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + DefaultOSDKeyboard.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + RS232Destination.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + KeepOverlayMessagesHidden.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + FilterSourcesList.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + MuteDigitalAudioOutWhenHeadphoneConnected.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + (PhysicalMonitorsLayout?.GetHashCode() ?? 0);
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + AutoReconnect.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + UseGenericPreview.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + NetworkCongestionControl.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + IsInternetLinkHighBandwidth.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + IGMPv3.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + ShowUsbFocusBorderIndicator.GetHashCode();
			// The colour follows the same condition as in Equals, so settings that differ only in
			// a hidden indicator colour still produce the same hash.
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + (ShowUsbFocusBorderIndicator ? (UsbFocusBorderIndicatorColor?.GetHashCode() ?? 0) : 0);
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + SuppressNoKeyboardLedBlinking.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + EnableAutoLogOutWhenIdle.GetHashCode();
			hashCode = ((hashCode << 2) | (hashCode >> 30)) + ShowConnectedVideoSourceName.GetHashCode();

			// Null collections add nothing. Set and dictionary members are summed, so their
			// enumeration order does not matter.
			if (FastSwitchUnits != null)
			{
				// Example: units {a, b} and {b, a} give the same sum, so two sets that SetEquals
				// accepts add the same term.
				int setHash = 0;
				foreach (var fastSwitchUnit in FastSwitchUnits)
					setHash += fastSwitchUnit?.GetHashCode() ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + setHash;
			}

			if (ConnectionSettingsByTransmitters != null)
			{
				// Only the values are summed in, so entries that differ only by transmitter key
				// add the same terms.
				int mapHash = 0;
				foreach (var item in ConnectionSettingsByTransmitters)
					mapHash += item.Value?.GetHashCode() ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + mapHash;
			}

			if (UsbDevicesWhiteList != null)
			{
				// Each item gets its own shift-and-add step, so the result depends on order,
				// matching the SequenceEqual check in Equals.
				foreach (var item in UsbDevicesWhiteList)
					hashCode = ((hashCode << 2) | (hashCode >> 30)) + (item?.GetHashCode() ?? 0);
			}

			// Mirrors Equals: the delay is hashed only when saving is on, so a delay that Equals
			// ignores cannot split two equal objects into different hashes.
			if (EnableMonitorPowerSaving)
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + MonitorPowerSavingDelay.GetHashCode();

			// A null set skips the step entirely, while an empty set still applies one shift with
			// a zero sum, so null and empty usually hash differently, just as they compare
			// unequal.
			if (IPV4AddressesToScan != null)
			{
				int setHash = 0;
				foreach (var item in IPV4AddressesToScan)
					setHash += item?.GetHashCode() ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + setHash;
			}

			if (IPV6AddressesToScan != null)
			{
				int setHash = 0;
				foreach (var item in IPV6AddressesToScan)
					setHash += item?.GetHashCode() ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + setHash;
			}

			if (IPV4NetworksToScan != null)
			{
				int setHash = 0;
				foreach (var item in IPV4NetworksToScan)
					setHash += item?.GetHashCode() ?? 0;
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + setHash;
			}

			if (RxDisplayOutputIdsWithOSD != null)
			{
				int setHash = 0;
				foreach (var item in RxDisplayOutputIdsWithOSD)
					setHash += item.GetHashCode();
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + setHash;
			}

			// The last conditional term, mirroring the idle-duration check at the end of Equals.
			if (EnableAutoLogOutWhenIdle)
				hashCode = ((hashCode << 2) | (hashCode >> 30)) + AutoLogOutWhenIdleDuration.GetHashCode();

			return hashCode;
		}

		/// <summary>
		/// Copies this instance onto obj when one is passed, otherwise onto a new instance, and
		/// returns that target. Every property is overwritten, so none of obj's earlier state
		/// survives. Enums, flags and numbers are copied by value; Rs232, HotKeys and
		/// PhysicalMonitorsLayout go through their own DeepClone; the other object members are
		/// assigned directly.
		/// </summary>
		public RxSettings DeepClone(RxSettings obj)
		{
			var theClone = obj ?? new RxSettings();

			theClone.AudioBackChannel = AudioBackChannel;
			theClone.AudioBackChannelDestination = AudioBackChannelDestination;
			theClone.HeadphoneAudioSource = HeadphoneAudioSource;
			theClone.LineoutAudioSource = LineoutAudioSource;
			theClone.MaximizeMonitorCompatibility = MaximizeMonitorCompatibility;
			theClone.Rs232 = Rs232.DeepClone() as Rs232Settings;
			theClone.RemoteTransmitterSelectionOnly = RemoteTransmitterSelectionOnly;
			theClone.HotKeys = HotKeys.DeepClone() as HotKeysSettings;
			theClone.PermitAllUsbHidDevices = PermitAllUsbHidDevices;
			theClone.PermitAllUsbNonHidDevices = PermitAllUsbNonHidDevices;
			theClone.EnableMonitorPowerSaving = EnableMonitorPowerSaving;
			theClone.MonitorPowerSavingDelay = MonitorPowerSavingDelay;
			theClone.DisableOSDAudioConfiguration = DisableOSDAudioConfiguration;
			theClone.UnmappedDisplayOutputBehaviour = UnmappedDisplayOutputBehaviour;
			theClone.MinimizeOSDDetails = MinimizeOSDDetails;
			// Assigned directly, as are the keyboard, filter, IGMPv3 and colour members, so where
			// these are classes the copy and the source share the same instances.
			theClone.DefaultOSDLanguage = DefaultOSDLanguage;
			theClone.DefaultOSDKeyboard = DefaultOSDKeyboard;
			theClone.RS232Destination = RS232Destination;
			theClone.KeepOverlayMessagesHidden = KeepOverlayMessagesHidden;
			theClone.FilterSourcesList = FilterSourcesList;
			theClone.MuteDigitalAudioOutWhenHeadphoneConnected = MuteDigitalAudioOutWhenHeadphoneConnected;
			theClone.AutoReconnect = AutoReconnect;
			theClone.PhysicalMonitorsLayout = PhysicalMonitorsLayout?.DeepClone() as PhysicalMonitorsLayout;
			theClone.UseGenericPreview = UseGenericPreview;
			theClone.NetworkCongestionControl = NetworkCongestionControl;
			theClone.IsInternetLinkHighBandwidth = IsInternetLinkHighBandwidth;
			theClone.IGMPv3 = IGMPv3;
			theClone.ShowUsbFocusBorderIndicator = ShowUsbFocusBorderIndicator;
			theClone.UsbFocusBorderIndicatorColor = UsbFocusBorderIndicatorColor;
			theClone.SuppressNoKeyboardLedBlinking = SuppressNoKeyboardLedBlinking;
			theClone.AutoLogOutWhenIdleDuration = AutoLogOutWhenIdleDuration;
			theClone.EnableAutoLogOutWhenIdle = EnableAutoLogOutWhenIdle;
			theClone.ShowConnectedVideoSourceName = ShowConnectedVideoSourceName;

			// Each collection is either rebuilt or set to null to match the source, so a null
			// source collection replaces whatever obj held before.
			if (FastSwitchUnits != null)
			{
				theClone.FastSwitchUnits = new HashSet<string>();

				foreach (var str in FastSwitchUnits)
					theClone.FastSwitchUnits.Add(str);
			}
			else
				theClone.FastSwitchUnits = null;

			if (ConnectionSettingsByTransmitters != null)
			{
				// Sized to the source's count. Keys are copied as they are and each value is
				// deep-cloned, so editing a copied value leaves the source untouched.
				theClone.ConnectionSettingsByTransmitters = new Dictionary<string, ConnectionSettings>(ConnectionSettingsByTransmitters.Count);

				foreach (var pair in ConnectionSettingsByTransmitters)
					theClone.ConnectionSettingsByTransmitters.Add(pair.Key, pair.Value.DeepClone() as ConnectionSettings);
			}
			else
				theClone.ConnectionSettingsByTransmitters = null;

			// A new list holding the same elements; the items themselves are not cloned.
			if (UsbDevicesWhiteList != null)
				theClone.UsbDevicesWhiteList = new List<USBDeviceInfoBase>(UsbDevicesWhiteList);
			else
				theClone.UsbDevicesWhiteList = null;

			// Strings are immutable, so copying them into a new set is enough to make the copy
			// independent.
			if (IPV4AddressesToScan != null)
				theClone.IPV4AddressesToScan = new HashSet<string>(IPV4AddressesToScan);
			else
				theClone.IPV4AddressesToScan = null;

			if (IPV6AddressesToScan != null)
				theClone.IPV6AddressesToScan = new HashSet<string>(IPV6AddressesToScan);
			else
				theClone.IPV6AddressesToScan = null;

			if (IPV4NetworksToScan != null)
			{
				theClone.IPV4NetworksToScan = new HashSet<IPV4Network>();

				// Each network is cloned before insertion, so the new set holds its own instances.
				foreach (var network in IPV4NetworksToScan)
					theClone.IPV4NetworksToScan.Add(network.DeepClone() as IPV4Network);
			}
			else
				theClone.IPV4NetworksToScan = null;

			// The elements go into a new set without being cloned.
			if (RxDisplayOutputIdsWithOSD != null)
				theClone.RxDisplayOutputIdsWithOSD = new HashSet<RxDisplayOutputId>(RxDisplayOutputIdsWithOSD);
			else
				theClone.RxDisplayOutputIdsWithOSD = null;

			return theClone;
		}

		public virtual object DeepClone()
		{
			// Satisfies IDeepCloneable by cloning onto a fresh instance. All of that instance's
			// initial defaults are overwritten by the typed overload.
			return DeepClone(new RxSettings());
		}
	}
}
