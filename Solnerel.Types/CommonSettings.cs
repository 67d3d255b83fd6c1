using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

using ServiceStack;


namespace Solnerel.Types
{
	// =============================
	/// <summary>
	/// Settings common to a receiver and a transmitter.
	/// </summary>
	[DataContract]
	[Api(Description = "Settings common to a receiver and a transmitter.")]
	[Serializable]
	public partial class CommonSettings : IEquatable<CommonSettings>, IDeepCloneable
	{
		/// <summary>
		/// Gets or sets the friendly name of the unit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "FriendlyName", Description = "Friendly name of the unit.", IsRequired = true)]
		public string FriendlyName { get; set; }

		/// <summary>
		/// Gets or sets the network settings of the main Ethernet interface used by the unit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "EthernetInterface", Description = "Specific network setting on the main Ethernet interface used by the unit.", IsRequired = true)]
		public EthernetInterface EthernetInterface { get; set; }

		/// <summary>
		/// Gets or sets the network settings of the unit's Ethernet interface 1.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "FirstEthernetInterface", Description = "Specific network setting on the unit's Ethernet interface 1.", IsRequired = true)]
		public EthernetInterface FirstEthernetInterface { get; set; }

		/// <summary>
		/// Gets or sets the network settings of the unit's Ethernet interface 2 (if present).
		/// </summary>
		[DataMember]
		[ApiMember(Name = "SecondEthernetInterface", Description = "Specific network setting on the unit's Ethernet interface 2 (if present).", IsRequired = true)]
		public EthernetInterface SecondEthernetInterface { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the unit can be forced to reboot.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "AllowForceReboot", Description = "Indicates whether the unit can be forced to reboot.", IsRequired = true)]
		public bool AllowForceReboot { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the power button is disabled on the unit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DisablePowerButton", Description = "Indicates whether the power button is disabled on the unit.", IsRequired = true)]
		public bool DisablePowerButton { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether wake-on-LAN is enabled on the unit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "EnableWakeOnLan", Description = "Indicates whether wake-on-LAN is enabled on the unit.", IsRequired = true)]
		public bool EnableWakeOnLan { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether audio is disabled on the unit.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "DisableAudio", Description = "Indicates whether audio is disabled on the unit.", IsRequired = true)]
		public bool DisableAudio { get; set; }

		/// <inheritdoc />
		[DataMember]
		[System.Obsolete("Setting is read-only.")]
		[ApiMember(Name = "PhysicalConnectivity", Description = "Indicates which type of inter-device connection is physically configured.", IsRequired = true)]
		[ApiAllowableValues("PhysicalConnectivity", typeof(DeviceConnectivity))]
		public DeviceConnectivity PhysicalConnectivity { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether network bonding is enabled.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "EnableNetworkBonding", Description = "Indicates whether network bonding is enabled.", IsRequired = false)]
		public bool EnableNetworkBonding { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether HDCP support is enabled.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "EnableHdcp", Description = "Indicates whether HDCP support is enabled on the unit.", IsRequired = false)]
		public bool EnableHdcp { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether 802.1x EAP-TLS is enabled.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "EnableEapTls", Description = "Indicates whether 802.1x EAP-TLS is enabled on the unit.", IsRequired = false)]
		public bool EnableEapTls { get; set; }

		/// <inheritdoc />
		public static bool operator ==(CommonSettings left, CommonSettings right)
		{
			// Same reference, including both null, counts as equal before any member is compared.
			if (ReferenceEquals(left, right)) { return true; }
			// Exactly one side is null here, so the pair cannot be equal and Equals is never
			// called on a null left operand.
			if (left is null || right is null) { return false; }
			return left.Equals(right);
		}

		/// <inheritdoc />
		public static bool operator !=(CommonSettings left, CommonSettings right) => !(left == right);

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as CommonSettings);

		/// <inheritdoc />
		public bool Equals(CommonSettings other)
		{
			// A null argument is never equal to an instance, which also keeps the object overload
			// safe when the cast with "as" fails.
			if (other is null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// An exact type check keeps a derived settings class from comparing equal to a base
			// instance that lacks its extra state.
			if (GetType() != other.GetType()) { return false; }
			// Nested settings are compared with their own == operators, so equality here depends
			// on each nested type's value equality.
			bool result = (
				(this.FriendlyName == other.FriendlyName) &&
				(this.EthernetInterface == other.EthernetInterface) &&
				(this.FirstEthernetInterface == other.FirstEthernetInterface) &&
				(this.SecondEthernetInterface == other.SecondEthernetInterface) &&
				(this.AllowForceReboot == other.AllowForceReboot) &&
				(this.DisablePowerButton == other.DisablePowerButton) &&
				(this.EnableWakeOnLan == other.EnableWakeOnLan) &&
				(this.PowerRecoveryPolicy == other.PowerRecoveryPolicy) &&
				(this.TimeSettings == other.TimeSettings) &&
				(this.PhysicalConnectivity == other.PhysicalConnectivity) &&
				(this.DisableAudio == other.DisableAudio) &&
				(this.EnableNetworkBonding == other.EnableNetworkBonding) &&
				(this.EnableHdcp == other.EnableHdcp) &&
				(this.EnableEapTls == other.EnableEapTls) &&
				(this.SyslogServerSettings == other.SyslogServerSettings)
			);
			// EapolVersion only takes part in equality when EAP-TLS is enabled, so two units with
			// EAP-TLS off are equal whatever their stored EAPOL version. This condition must match
			// the one in GetHashCode.
			if (result && EnableEapTls)
			{
				result = (this.EapolVersion == other.EapolVersion);
			}
			if (result)
			{
				// A null set and an empty set are treated as different, so clearing the set is not
				// the same as setting it to null.
				if (this.AllowedUnits == null != (other.AllowedUnits == null))
				{
					result = false;
				}
				else if (this.AllowedUnits != null)
				{
					// SetEquals ignores enumeration order, so this compares the sets' contents
					// only.
					result = this.AllowedUnits.SetEquals(other.AllowedUnits);
				}
			}
			return result;
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Each step rotates the running hash left by 2 bits and adds the next member's hash,
			// so member order changes the result. For example, 1 becomes 4 after one rotation, and
			// the top two bits wrap into the low bits.
			int hc = (FriendlyName?.GetHashCode() ?? 0);
			// On a signed int, >> is an arithmetic shift, so for a negative hash the sign bits
			// fill the high end and the OR is not a pure rotation. The value is still
			// deterministic.
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (EthernetInterface?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (FirstEthernetInterface?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (SecondEthernetInterface?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + AllowForceReboot.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + DisablePowerButton.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + EnableWakeOnLan.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + PowerRecoveryPolicy.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (TimeSettings?.GetHashCode() ?? 0));
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + PhysicalConnectivity.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + DisableAudio.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + EnableNetworkBonding.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + EnableHdcp.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + EnableEapTls.GetHashCode());
			hc = (((hc << (2)) | (hc >> (32 - (2)))) + (SyslogServerSettings?.GetHashCode() ?? 0));
			// This mirrors Equals: EapolVersion is hashed only when EAP-TLS is on, so objects that
			// are equal while EAP-TLS is off still get the same hash.
			if (EnableEapTls)
			{
				hc = ((hc << 2) | (hc >> (32 - 2))) + EapolVersion.GetHashCode();
			}
			else
			{
				// The rotation still runs without adding a value, so the set hash below starts
				// from the same shift position in both branches.
				hc = ((hc << 2) | (hc >> (32 - 2)));
			}
			// Set elements are summed, so their enumeration order does not matter, matching the
			// order-free SetEquals in Equals. A null set and an empty set produce the same hash,
			// which is allowed because only equal objects must share a hash.
			if (AllowedUnits != null)
			{
				int units = 0;
				foreach (string txt in AllowedUnits)
				{
					// A null serial number adds 0 to the hash.
					units += (txt != null ? txt.GetHashCode() : 0);
				}
				hc = (((hc << (2)) | (hc >> (32 - (2)))) + units);
			}
			return hc;
		}

		/// <summary>
		/// Deep-copy and populate the provided object with the current instance of <see cref="CommonSettings"/>.
		/// </summary>
		/// <param name="obj">The object to populate as a clone.</param>
		/// <returns>An object of the same type as the original.</returns>
		public CommonSettings DeepClone(CommonSettings obj)
		{
			// Strings are immutable, so sharing the reference is enough for a deep copy.
			obj.FriendlyName = this.FriendlyName;
			// Nested objects are cloned so that editing the copy's network settings cannot change
			// the source; a null source stays null.
			obj.EthernetInterface = this.EthernetInterface?.DeepClone() as EthernetInterface;
			obj.FirstEthernetInterface = this.FirstEthernetInterface?.DeepClone() as EthernetInterface;
			obj.SecondEthernetInterface = this.SecondEthernetInterface?.DeepClone() as EthernetInterface;
			obj.AllowForceReboot = this.AllowForceReboot;
			obj.DisablePowerButton = this.DisablePowerButton;
			obj.EnableWakeOnLan = this.EnableWakeOnLan;
			obj.PowerRecoveryPolicy = this.PowerRecoveryPolicy;
			obj.TimeSettings = this.TimeSettings?.DeepClone() as TimeSettings;
			obj.PhysicalConnectivity = this.PhysicalConnectivity;
			obj.DisableAudio = this.DisableAudio;
			obj.EnableNetworkBonding = this.EnableNetworkBonding;
			obj.EnableHdcp = this.EnableHdcp;
			obj.EnableEapTls = this.EnableEapTls;
			obj.EapolVersion = this.EapolVersion;
			obj.SyslogServerSettings = this.SyslogServerSettings?.DeepClone() as SyslogServerSettings;
			// A new set is built so the clone never shares the source's collection, and a null
			// source set stays null instead of taking the property's empty default.
			if (this.AllowedUnits != null)
			{
				obj.AllowedUnits = new HashSet<string>();
				foreach (var sn in this.AllowedUnits)
				{
					obj.AllowedUnits.Add(sn);
				}
			}
			else
			{
				obj.AllowedUnits = null;
			}
			return obj;
		}

		/// <inheritdoc/>
		public virtual object DeepClone()
		{
			// A fresh instance starts with the property defaults, and every member is then
			// overwritten by the copy.
			return this.DeepClone(new CommonSettings());
		}

		/// <summary>Gets or sets the list of serial numbers of units to which the current unit is allowed to connect.</summary>
		[DataMember]
		[ApiMember(Name = "AllowedUnits", Description = "List of serial numbers of units to which the current unit is allowed to connect.", AllowMultiple = true, IsRequired = true)]
		public HashSet<string> AllowedUnits { get; set; } = new HashSet<string>();

		/// <inheritdoc />
		[DataMember]
		[ApiMember(Name = "PowerRecoveryPolicy", Description = "Indicates how the unit is to behave when power is restored after a power loss.", IsRequired = true)]
		[ApiAllowableValues("PowerRecoveryPolicy", typeof(PowerRecoveryPolicy))]
		public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; } = PowerRecoveryPolicy.LastState;

		/// <inheritdoc />
		[DataMember]
		[ApiMember(Name = "TimeSettings", Description = "Time settings of the unit.", IsRequired = true)]
		public TimeSettings TimeSettings { get; set; } = new TimeSettings();

		/// <summary>
		/// Gets or sets the EAPOL version to use with 802.1x EAP-TLS.
		/// </summary>
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "EapolVersion", Description = "EAPOL version to use with 802.1x EAP-TLS.", IsRequired = false)]
		[ApiAllowableValues("EapolVersion", typeof(EapolVersion))]
		public EapolVersion EapolVersion { get; set; } = EapolVersion.Version2;

		/// <inheritdoc />
		[DataMember(IsRequired = false)]
		[ApiMember(Name = "SyslogServerSettings", Description = "Settings to configure the syslog server.", IsRequired = false)]
		public SyslogServerSettings SyslogServerSettings { get; set; } = new SyslogServerSettings();
	}
}
