/*
 * Holds a unit's identity, hardware, firmware and per-port details for serialization, and gives
 * them value equality, a matching hash and a deep copy. Equals checks the runtime type, then every
 * scalar property, then the Ethernet, output and input arrays element by element in order.
 * GetHashCode walks the same properties in the same order, mixing each one into a running int, and
 * adds one step per array element. DeepClone() creates a fresh instance and passes it to
 * DeepClone(obj), which copies the scalars and rebuilds each array from cloned elements, so the
 * copy shares no array with its source.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
	/// <summary>
	/// Information common to a receiver and a transmitter.
	/// </summary>
	[DataContract]
	[Api( Description = "Information common to a receiver and a transmitter." )]
	public class CommonInformation : IEquatable<CommonInformation>,
		IDeepCloneable, IConstantCommonInformation
	{
		/// <summary>
		/// Serial number of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "SerialNumber", Description = "Serial number of the unit.", IsRequired = true )]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Product name of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "ProductName", Description = "Product name of the unit.", IsRequired = true )]
		public string ProductName { get; set; }

		/// <summary>
		/// Device type of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DeviceType", Description = "Device type of the unit. For more information, see DetailedDeviceType.", IsRequired = true )]
		[ApiAllowableValues( "DeviceType", typeof( DeviceType ) )]
		public DeviceType DeviceType { get; set; }

		/// <summary>
		/// Device index of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DeviceIndex", Description = "The 0-based, board-local index of the unit. In the case of multiple boards, each with multiple devices, the device indexes on each board start at 0.", IsRequired = true )]
		public int DeviceIndex { get; set; }

		/// <summary>
		/// PCI vendor ID of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "VendorID", Description = "PCI vendor ID of the unit.", IsRequired = true )]
		public int VendorID { get; set; }

		/// <summary>
		/// PCI device ID of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DeviceID", Description = "PCI device ID of the unit.", IsRequired = true )]
		public int DeviceID { get; set; }

		/// <summary>
		/// PCI subsystem ID of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "SubsystemID", Description = "PCI subsystem ID of the unit.", IsRequired = true )]
		public int SubsystemID { get; set; }

		/// <summary>
		/// Audio/video processor revision number.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "AVProcRevision", Description = "Revision number of the audio/video processor.", IsRequired = true )]
		public int AVProcRevision { get; set; }

		/// <summary>
		/// PCB identification number of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "PCBNumber", Description = "Identification number of the PCB.", IsRequired = true )]
		public string PCBNumber { get; set; }

		/// <summary>
		/// PCB revision number of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "PCBRevision", Description = "Revision number of the PCB.", IsRequired = true )]
		public string PCBRevision { get; set; }

		/// <summary>
		/// CPU configuration for the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "CPUConfiguration", Description = "CPU configuration for the unit.", IsRequired = true )]
		[ApiAllowableValues( "CPUConfiguration", typeof( CPUConfiguration ) )]
		public CPUConfiguration CPUConfiguration { get; set; }

		/// <summary>
		/// Local memory size (in megabytes) on the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "LocalMemorySize", Description = "Amount of local video memory (in megabytes).", IsRequired = true )]
		public int LocalMemorySize { get; set; }

		/// <summary>
		/// System memory size (in megabytes) on the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "SystemMemorySize", Description = "Size of the out-of-board system memory (in megabytes). Zero when outside a PC.", IsRequired = true )]
		public int SystemMemorySize { get; set; }

		/// <summary>
		/// Memory aperture size (in megabytes) on the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "MaximumApertureSize", Description = "Amount of memory aperture (in megabytes).", IsRequired = true )]
		public int MaximumApertureSize { get; set; }

		/// <summary>
		/// Number of audio/video processors on the PCB.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "AVProcCount", Description = "Number of audio/video processor count on the PCB.", IsRequired = true )]
		public int AVProcCount { get; set; }

		/// <summary>
		/// Firmware revision of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "FirmwareRevision", Description = "Firmware revision of the unit.", IsRequired = true )]
		public string FirmwareRevision { get; set; }

		/// <summary>
		/// Device image version of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "ImageVersion", Description = "Version of the device image.", IsRequired = true )]
		public string ImageVersion { get; set; }

		/// <summary>
		/// PINS structure release date of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "PINSReleaseDate", Description = "Release date of the PINS structure.", IsRequired = true )]
		public string PINSReleaseDate { get; set; }

		/// <summary>
		/// Components of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "Components", Description = "Components of the unit.", AllowMultiple = true, IsRequired = true )]
		[ApiAllowableValues( "Components", typeof( UnitComponents ) )]
		public UnitComponents Components { get; set; }

		/// <summary>
		/// Encode budget of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "EncodeBudget", Description = "Encode budget in macro blocks per second.", IsRequired = true )]
		public int EncodeBudget { get; set; }

		/// <summary>
		/// Decoder budget of the unit.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "DecodeBudget", Description = "Decoder budget in macro blocks per second.", IsRequired = true )]
		public int DecodeBudget { get; set; }

		/// <summary>
		/// Indicates whether the unit is an appliance or a card.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "IsAppliance", Description = "Indicates whether the unit is an appliance (a standalone device). This information is also present in DetailedDeviceType.", IsRequired = true )]
		public bool IsAppliance { get; set; } = true;

		/// <summary>
		/// Indicates whether an LED on the card should be set to ease physical identification of an Extio 3 Series card.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "IsIdentificationModeEnabled", Description = "Indicates whether a LED should be set to ease physical identification of an Extio 3 Series card.", IsRequired = true )]
		public bool IsIdentificationModeEnabled { get; set; }

		/// <summary>
		/// Network information specific to each unit Ethernet interface.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "EthernetInterfaces", Description = "Specific network information about the unit Ethernet interface.", AllowMultiple = true, IsRequired = true )]
		public EthernetInterfaceInformation[] EthernetInterfaces { get; set; } = new EthernetInterfaceInformation[ 0 ];

		/// <summary>
		/// Information specific to each input.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "InputsInformation", Description = "Information about the inputs.", AllowMultiple = true, IsRequired = true )]
		public InputInformation[] InputsInformation { get; set; } = new InputInformation[ 0 ];

		/// <summary>
		/// Information specific to each output.
		/// </summary>
		[DataMember]
		[ApiMember( Name = "OutputsInformation", Description = "Information about the outputs.", AllowMultiple = true, IsRequired = true )]
		public OutputInformation[] OutputsInformation { get; set; } = new OutputInformation[ 0 ];

		/// <summary>
		/// Detailed device type of the unit.
		/// </summary>
		[DataMember( IsRequired = false )]
		[ApiMember( Name = "DetailedDeviceType", Description = "Detailed device type of the unit.", IsRequired = false )]
		[ApiAllowableValues( "DetailedDeviceType", typeof( DetailedDeviceType ) )]
		public DetailedDeviceType DetailedDeviceType { get; set; }

		/// <summary>
		/// Both null, or the same instance, counts as equal, and exactly one null counts as
		/// unequal. Equals runs only after both checks, so it never gets a null receiver from here.
		/// </summary>
		public static bool operator ==( CommonInformation left, CommonInformation right )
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

		/// <summary>
		/// This is defined as the negation of ==, so the two operators always agree.
		/// </summary>
		public static bool operator !=( CommonInformation left, CommonInformation right )
		{
			return !( left == right );
		}

		/// <summary>
		/// Anything that is not a CommonInformation, including null, becomes null through as and so
		/// compares unequal.
		/// </summary>
		public override bool Equals( object obj )
		{
			return this.Equals( obj as CommonInformation );
		}

		/// <summary>
		/// Comparison runs in a fixed order: null and reference checks, runtime type, scalar
		/// properties, then the three arrays. Once result is false, every later array step is
		/// skipped.
		/// </summary>
		public bool Equals( CommonInformation other )
		{
			if ( ReferenceEquals( other, null ) )
			{
				return false;
			}

			if ( ReferenceEquals( this, other ) )
			{
				return true;
			}

			// The runtime types must match exactly, so a subclass instance never equals a plain
			// CommonInformation even when every property agrees.
			if ( this.GetType() != other.GetType() )
			{
				return false;
			}

			// The scalars are compared in one && chain that stops at the first mismatch. Strings
			// compare by value with string ==, so two null strings match but a null never matches
			// an empty string. Numbers, enums and bools compare by value.
			var result =
				( this.SerialNumber == other.SerialNumber ) &&
					( this.ProductName == other.ProductName ) &&
					( this.DeviceType == other.DeviceType ) &&
					( this.DeviceIndex == other.DeviceIndex ) &&
					( this.VendorID == other.VendorID ) &&
					( this.DeviceID == other.DeviceID ) &&
					( this.SubsystemID == other.SubsystemID ) &&
					( this.AVProcRevision == other.AVProcRevision ) &&
					( this.PCBNumber == other.PCBNumber ) &&
					( this.PCBRevision == other.PCBRevision ) &&
					( this.CPUConfiguration == other.CPUConfiguration ) &&
					( this.LocalMemorySize == other.LocalMemorySize ) &&
					( this.SystemMemorySize == other.SystemMemorySize ) &&
					( this.MaximumApertureSize == other.MaximumApertureSize ) &&
					( this.AVProcCount == other.AVProcCount ) &&
					( this.FirmwareRevision == other.FirmwareRevision ) &&
					( this.ImageVersion == other.ImageVersion ) &&
					( this.PINSReleaseDate == other.PINSReleaseDate ) &&
					( this.Components == other.Components ) &&
					( this.DecodeBudget == other.DecodeBudget ) &&
					( this.EncodeBudget == other.EncodeBudget ) &&
					( this.IsAppliance == other.IsAppliance ) &&
					( this.IsIdentificationModeEnabled == other.IsIdentificationModeEnabled ) &&
					( this.DetailedDeviceType == other.DetailedDeviceType );

			if ( result )
			{
				// An array matches only if both sides are null or both are non-null, so a null
				// array and an empty one are unequal. Two non-null arrays must have the same
				// length and equal elements at each index under the elements' own equality, so the
				// same interfaces in a different order make the objects unequal.
				if ( ( this.EthernetInterfaces == null ) != ( other.EthernetInterfaces == null ) )
				{
					result = false;
				}
				else if ( this.EthernetInterfaces != null )
				{
					result = this.EthernetInterfaces.SequenceEqual( other.EthernetInterfaces );
				}
			}

			if ( result )
			{
				// Outputs are checked before inputs, each with the same null-then-sequence rule.
				// The order only decides which comparisons are skipped once result is false.
				if ( ( this.OutputsInformation == null ) != ( other.OutputsInformation == null ) )
				{
					result = false;
				}
				else if ( this.OutputsInformation != null )
				{
					result = this.OutputsInformation.SequenceEqual( other.OutputsInformation );
				}
			}

			if ( result )
			{
				if ( ( this.InputsInformation == null ) != ( other.InputsInformation == null ) )
				{
					result = false;
				}
				else if ( this.InputsInformation != null )
				{
					result = this.InputsInformation.SequenceEqual( other.InputsInformation );
				}
			}

			return result;
		}

		/// <summary>
		/// The block runs unchecked so that additions wrap on overflow instead of throwing when the
		/// build turns overflow checking on.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				// Null strings contribute 0. The mixing step keeps earlier fields in the value.
				// For a non-negative running value it rotates left by two, so 0x40000001 becomes
				// 0x00000005. For a negative value the arithmetic >> 30 fills the high bits with
				// ones, so -4 becomes -1.
				int result = ( this.SerialNumber == null ? 0 : this.SerialNumber.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.ProductName == null ? 0 : this.ProductName.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DeviceType.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DeviceIndex.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.VendorID.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DeviceID.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.SubsystemID.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.AVProcRevision.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.PCBNumber == null ? 0 : this.PCBNumber.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.PCBRevision == null ? 0 : this.PCBRevision.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += this.CPUConfiguration.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.LocalMemorySize.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.SystemMemorySize.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.MaximumApertureSize.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.AVProcCount.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.FirmwareRevision == null ? 0 : this.FirmwareRevision.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.ImageVersion == null ? 0 : this.ImageVersion.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += ( this.PINSReleaseDate == null ? 0 : this.PINSReleaseDate.GetHashCode() );
				result = ( result << 2 ) | ( result >> 30 );
				result += this.Components.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DecodeBudget.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.EncodeBudget.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.IsAppliance.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.IsIdentificationModeEnabled.GetHashCode();
				result = ( result << 2 ) | ( result >> 30 );
				result += this.DetailedDeviceType.GetHashCode();

				// Each array element adds one mixing step, so both the order and the length of an
				// array change the hash. A null element adds 0 after its shift. A null array adds
				// no steps, which gives a null array and an empty one the same hash even though
				// Equals tells them apart.
				if ( this.EthernetInterfaces != null )
				{
					foreach ( var item in this.EthernetInterfaces )
					{
						result = ( result << 2 ) | ( result >> 30 );
						result += ( item == null ? 0 : item.GetHashCode() );
					}
				}

				// Outputs are mixed before inputs. Moving a loop changes the resulting numbers,
				// but equal objects still hash alike as long as every instance uses the same
				// order.
				if ( this.OutputsInformation != null )
				{
					foreach ( var item in this.OutputsInformation )
					{
						result = ( result << 2 ) | ( result >> 30 );
						result += ( item == null ? 0 : item.GetHashCode() );
					}
				}

				if ( this.InputsInformation != null )
				{
					foreach ( var item in this.InputsInformation )
					{
						result = ( result << 2 ) | ( result >> 30 );
						result += ( item == null ? 0 : item.GetHashCode() );
					}
				}

				// Every property that Equals compares feeds this value, and no other property
				// does.
				return result;
			}
		}

		/// <summary>
		/// Fills a caller-supplied instance and returns it, so a subclass's DeepClone() can pass in
		/// its own new object; obj must not be null. Strings are assigned by reference, which is
		/// enough because strings are immutable. All other scalars are value copies, and they
		/// overwrite the target's initial values, such as IsAppliance being true.
		/// </summary>
		public CommonInformation DeepClone( CommonInformation obj )
		{
			obj.SerialNumber = this.SerialNumber;
			obj.ProductName = this.ProductName;
			obj.DeviceType = this.DeviceType;
			obj.DeviceIndex = this.DeviceIndex;
			obj.VendorID = this.VendorID;
			obj.DeviceID = this.DeviceID;
			obj.SubsystemID = this.SubsystemID;
			obj.AVProcRevision = this.AVProcRevision;
			obj.PCBNumber = this.PCBNumber;
			obj.PCBRevision = this.PCBRevision;
			obj.CPUConfiguration = this.CPUConfiguration;
			obj.LocalMemorySize = this.LocalMemorySize;
			obj.SystemMemorySize = this.SystemMemorySize;
			obj.MaximumApertureSize = this.MaximumApertureSize;
			obj.AVProcCount = this.AVProcCount;
			obj.FirmwareRevision = this.FirmwareRevision;
			obj.ImageVersion = this.ImageVersion;
			obj.PINSReleaseDate = this.PINSReleaseDate;
			obj.Components = this.Components;
			obj.DecodeBudget = this.DecodeBudget;
			obj.EncodeBudget = this.EncodeBudget;
			obj.IsAppliance = this.IsAppliance;
			obj.IsIdentificationModeEnabled = this.IsIdentificationModeEnabled;
			obj.DetailedDeviceType = this.DetailedDeviceType;

			// Each array is rebuilt at the source's length. Each non-null element is replaced by
			// its DeepClone() result cast with as, so a clone of another type would land as null.
			// A null element, or a null array, stays null. For a source of two interfaces [a,
			// null], the copy is a new two-slot array holding a clone of a and then null.
			if ( this.EthernetInterfaces != null )
			{
				obj.EthernetInterfaces = new EthernetInterfaceInformation[this.EthernetInterfaces.Length];

				for ( int iItem = 0; iItem < this.EthernetInterfaces.Length; ++iItem )
				{
					obj.EthernetInterfaces[ iItem ] = this.EthernetInterfaces[ iItem ] == null ? null : this.EthernetInterfaces[ iItem ].DeepClone() as EthernetInterfaceInformation;
				}
			}
			else
			{
				obj.EthernetInterfaces = null;
			}

			// Outputs and inputs follow the same pattern. The copy gets its own arrays, so later
			// writes to its slots never reach the source.
			if ( this.OutputsInformation != null )
			{
				obj.OutputsInformation = new OutputInformation[this.OutputsInformation.Length];

				for ( int iOutput = 0; iOutput < this.OutputsInformation.Length; ++iOutput )
				{
					obj.OutputsInformation[ iOutput ] = this.OutputsInformation[ iOutput ] == null ? null : this.OutputsInformation[ iOutput ].DeepClone() as OutputInformation;
				}
			}
			else
			{
				obj.OutputsInformation = null;
			}

			if ( this.InputsInformation != null )
			{
				obj.InputsInformation = new InputInformation[this.InputsInformation.Length];

				for ( int iInput = 0; iInput < this.InputsInformation.Length; ++iInput )
				{
					obj.InputsInformation[ iInput ] = this.InputsInformation[ iInput ] == null ? null : this.InputsInformation[ iInput ].DeepClone() as InputInformation;
				}
			}
			else
			{
				obj.InputsInformation = null;
			}

			return obj;
		}

		/// <summary>
		/// The method is virtual so a subclass can override it to return its own type. This base
		/// version produces a plain CommonInformation, with every property copied over the defaults
		/// it was created with.
		/// </summary>
		public virtual object DeepClone()
		{
			return DeepClone( new CommonInformation() );
		}
	}
}
