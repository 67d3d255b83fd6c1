using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Settings common to a receiver and a transmitter.
	/// </summary>
	[DataContract]
	[Api( Description = "Settings common to a receiver and a transmitter." )]
	public class CommonSettings : IEquatable<CommonSettings>, IDeepCloneable
	{
		/// <summary>
		/// Friendly name of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "FriendlyName", Description = "Friendly name of the unit.", IsRequired = true )]
		public string FriendlyName { get; set; }

		/// <summary>
		/// Network setting of the Ethernet interface used by the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "EthernetInterface", Description = "Specific network setting on the main Ethernet interface used by the unit.", IsRequired = true )]
		public EthernetInterface EthernetInterface { get; set; }

		/// <summary>
		/// Network setting of the Ethernet interface 1 used by the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "FirstEthernetInterface", Description = "Specific network setting on the unit's Ethernet interface 1.", IsRequired = true )]
		public EthernetInterface FirstEthernetInterface { get; set; }

		/// <summary>
		/// Network setting of the Ethernet interface 2 used by the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "SecondEthernetInterface", Description = "Specific network setting on the unit's Ethernet interface 2 (if present).", IsRequired = true )]
		public EthernetInterface SecondEthernetInterface { get; set; }

		/// <summary>
		/// Indicates whether the card can be forced to reboot.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "AllowForceReboot", Description = "Indicates whether the unit can be forced to reboot.", IsRequired = true )]
		public bool AllowForceReboot { get; set; }

		/// <summary>
		/// Indicates whether the power button is disabled on the card.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DisablePowerButton", Description = "Indicates whether the power button is disabled on the unit.", IsRequired = true )]
		public bool DisablePowerButton { get; set; }

		/// <summary>
		/// Indicates whether WoL (WakeOnLAN) is enabled on the card.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "EnableWakeOnLan", Description = "Indicates whether wake-on-LAN is enabled on the unit.", IsRequired = true )]
		public bool EnableWakeOnLan { get; set; }

		/// <summary>
		/// Power recovery policy of the device.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "PowerRecoveryPolicy", Description = "Indicates how the unit is to behave when power is restored after a power loss.", IsRequired = true )]
		[ApiAllowableValues( "PowerRecoveryPolicy", typeof( PowerRecoveryPolicy ) )]
		public PowerRecoveryPolicy PowerRecoveryPolicy { get; set; } = PowerRecoveryPolicy.LastState;

		/// <summary>
		/// Time settings of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "TimeSettings", Description = "Time settings of the unit.", IsRequired = true )]
		public TimeSettings TimeSettings { get; set; } = new TimeSettings();

		/// <summary>
		/// List of serial numbers of Extio 3 Series cards to which the current unit is allowed to connect.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "AllowedUnits", Description = "List of serial numbers of units to which the current unit is allowed to connect.", AllowMultiple = true, IsRequired = true )]
		public HashSet<string> AllowedUnits { get; set; } = new HashSet<string>();

		/// <summary>
		/// Indicates which type of inter-device connection is physically configured.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "PhysicalConnectivity", Description = "Indicates which type of inter-device connection is physically configured.", IsRequired = true )]
		[ApiAllowableValues( "PhysicalConnectivity", typeof( DeviceConnectivity ) )]
		public DeviceConnectivity PhysicalConnectivity { get; set; }

		/// <summary>
		/// Indicates whether all audio capabilities are disabled on a unit..
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DisableAudio", Description = "Indicates whether audio is disabled on the unit.", IsRequired = true )]
		public bool DisableAudio { get; set; }

		/// <summary>
		/// Indicates whether network bonding is enabled.
		/// </summary>
		[DataMember( IsRequired = false )]
		[ApiMember( Name = "EnableNetworkBonding", Description = "Indicates whether network bonding is enabled.", IsRequired = false )]
		public bool EnableNetworkBonding { get; set; }

		/// <summary>
		/// Indicates whether HDCP support is enabled on the unit.
		/// </summary>
		[DataMember( IsRequired = false )]
		[ApiMember( Name = "EnableHdcp", Description = "Indicates whether HDCP support is enabled on the unit.", IsRequired = false )]
		public bool EnableHdcp { get; set; }

		/// <summary>
		/// Two null references are equal, and one null against a non-null is unequal; otherwise the
		/// comparison is left to Equals.
		/// </summary>
		public static bool operator ==( CommonSettings left, CommonSettings right )
		{
			if ( ReferenceEquals( left, right ) )
			{
				return true;
			}

			if ( ReferenceEquals( left, null ) || ReferenceEquals( right, null ) )
			{
				return false;
			}

			return left.Equals( right );
		}

		public static bool operator !=( CommonSettings left, CommonSettings right )
		{
			return !( left == right );
		}

		public override bool Equals( object obj )
		{
			return this.Equals( obj as CommonSettings );
		}

		/// <summary>
		/// Only instances of the exact same runtime type can be equal. Scalar fields are checked
		/// first, and AllowedUnits only after they have all matched.
		/// </summary>
		public bool Equals( CommonSettings other )
		{
			if ( ReferenceEquals( other, null ) )
			{
				return false;
			}

			if ( ReferenceEquals( this, other ) )
			{
				return true;
			}

			if ( this.GetType() != other.GetType() )
			{
				return false;
			}

			// The nested EthernetInterface and TimeSettings values are compared with their own ==
			// operators. FriendlyName uses ordinal, case-sensitive string comparison.
			var result =
				( this.FriendlyName == other.FriendlyName ) &&
					( this.EthernetInterface == other.EthernetInterface ) &&
					( this.FirstEthernetInterface == other.FirstEthernetInterface ) &&
					( this.SecondEthernetInterface == other.SecondEthernetInterface ) &&
					( this.AllowForceReboot == other.AllowForceReboot ) &&
					( this.DisablePowerButton == other.DisablePowerButton ) &&
					( this.EnableWakeOnLan == other.EnableWakeOnLan ) &&
					( this.PowerRecoveryPolicy == other.PowerRecoveryPolicy ) &&
					( this.TimeSettings == other.TimeSettings ) &&
					( this.PhysicalConnectivity == other.PhysicalConnectivity ) &&
					( this.DisableAudio == other.DisableAudio ) &&
					( this.EnableNetworkBonding == other.EnableNetworkBonding ) &&
					( this.EnableHdcp == other.EnableHdcp );

			// A null set equals only a null set, so an empty set and a null set are unequal.
			if ( result )
			{
				if ( ( this.AllowedUnits == null ) != ( other.AllowedUnits == null ) )
				{
					result = false;
				}
				else if ( this.AllowedUnits != null )
				{
					// SetEquals ignores enumeration order, so this compares the sets' contents
					// only.
					result = this.AllowedUnits.SetEquals( other.AllowedUnits );
				}
			}

			return result;
		}

		public override int GetHashCode()
		{
			// unchecked lets the shifts and additions wrap on overflow instead of throwing when
			// the project is built with overflow checking.
			unchecked
			{
				int result = ( this.FriendlyName == null ? 0 : this.FriendlyName.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				// Null nested objects contribute 0. Otherwise they add their own hash codes, the
				// same objects whose == operators Equals uses.
				result += ( this.EthernetInterface == null ? 0 : this.EthernetInterface.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.FirstEthernetInterface == null ? 0 : this.FirstEthernetInterface.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.SecondEthernetInterface == null ? 0 : this.SecondEthernetInterface.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += this.AllowForceReboot.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DisablePowerButton.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.EnableWakeOnLan.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.PowerRecoveryPolicy.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.TimeSettings == null ? 0 : this.TimeSettings.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += this.PhysicalConnectivity.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DisableAudio.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.EnableNetworkBonding.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.EnableHdcp.GetHashCode();

				// Set members are summed, so their enumeration order does not matter. A null
				// member adds 0; a null set adds nothing.
				if ( this.AllowedUnits != null )
				{
					int units = 0;
					foreach ( var item in this.AllowedUnits )
					{
						units += ( item == null ? 0 : item.GetHashCode() );
					}
					result = ( result << 2 ) | ( result >> 30 );
					result += units;
				}

				return result;
			}
		}

		/// <summary>
		/// Fills the caller-supplied obj, which must not be null, and returns it. Nested objects
		/// are cloned, so the copy shares no mutable state with the source.
		/// </summary>
		public CommonSettings DeepClone( CommonSettings obj )
		{
			obj.FriendlyName = this.FriendlyName;
			// A null interface stays null. If DeepClone returns some other type, the as cast
			// stores null.
			obj.EthernetInterface = ( this.EthernetInterface == null ? null : this.EthernetInterface.DeepClone() as EthernetInterface );
			obj.FirstEthernetInterface = ( this.FirstEthernetInterface == null ? null : this.FirstEthernetInterface.DeepClone() as EthernetInterface );
			obj.SecondEthernetInterface = ( this.SecondEthernetInterface == null ? null : this.SecondEthernetInterface.DeepClone() as EthernetInterface );
			obj.AllowForceReboot = this.AllowForceReboot;
			obj.DisablePowerButton = this.DisablePowerButton;
			obj.EnableWakeOnLan = this.EnableWakeOnLan;
			obj.PowerRecoveryPolicy = this.PowerRecoveryPolicy;
			obj.TimeSettings = ( this.TimeSettings == null ? null : this.TimeSettings.DeepClone() as TimeSettings );
			obj.PhysicalConnectivity = this.PhysicalConnectivity;
			obj.DisableAudio = this.DisableAudio;
			obj.EnableNetworkBonding = this.EnableNetworkBonding;
			obj.EnableHdcp = this.EnableHdcp;

			// The new set is built with the default string comparer, not the source set's
			// comparer. It holds the same string instances, which is enough because strings are
			// immutable.
			if ( this.AllowedUnits != null )
			{
				obj.AllowedUnits = new HashSet<string>();

				foreach ( var i in this.AllowedUnits )
				{
					obj.AllowedUnits.Add( i );
				}
			}
			else
			{
				// The null is kept rather than replaced with an empty set, so the clone still
				// equals the source.
				obj.AllowedUnits = null;
			}

			return obj;
		}

		/// <summary>
		/// Subclasses override this method so the copy is created as their own type; the result is
		/// typed as object.
		/// </summary>
		public virtual object DeepClone()
		{
			return DeepClone( new CommonSettings() );
		}
	}
}
