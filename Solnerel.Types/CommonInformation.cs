/*
 * Holds the identity, hardware, firmware, memory, security and input/output description of one
 * unit as a serializable data contract, with ServiceStack attributes that document each property
 * for the API. Beyond storing values, the class gives value semantics: Equals compares every
 * property, including the contents of the three arrays and the sibling set. GetHashCode folds
 * those same properties into one number in a fixed order, and the == and != operators route
 * through Equals. DeepClone produces a copy whose arrays and set are newly allocated, so replacing
 * array slots or set members on the copy leaves the source untouched. Collection properties start
 * out empty rather than null, yet every method here also accepts null for them and keeps null
 * distinct from empty.
 */
using ServiceStack;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Solnerel.Types
{
    /// <summary>
    /// Information common to a receiver and a transmitter.
    /// </summary>
    [DataContract]
    [Api("Information common to a receiver and a transmitter.")]
    [Serializable]
    public class CommonInformation : IEquatable<CommonInformation>, IDeepCloneable, IConstantCommonInformation
    {
        /// <summary>
        /// Serial number of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the unit.", IsRequired = true )]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Product name of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ProductName", Description = "Product name of the unit.", IsRequired = true)]
        public string ProductName { get; set; }

        /// <summary>
        /// Device type of the unit.
        /// For more information, see <see cref="DetailedDeviceType"/>.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DeviceType", Description = "Device type of the unit. For more information, see DetailedDeviceType.", IsRequired = true)]
        [ApiAllowableValues("DeviceType", typeof(DeviceType))]
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// The 0-based, board-local index of the unit.
        /// In the case of multiple boards, each with multiple devices,
        /// the device indexes on each board start at 0.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DeviceIndex", Description = "The 0-based, board-local index of the unit. In the case of multiple boards, each with multiple devices, the device indexes on each board start at 0.", IsRequired = true)]
        public int DeviceIndex { get; set; }

        /// <summary>
        /// PCI vendor ID of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VendorID", Description = "PCI vendor ID of the unit.", IsRequired = true)]
        public int VendorID { get; set; }

        /// <summary>
        /// PCI device ID of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DeviceID", Description = "PCI device ID of the unit.", IsRequired = true)]
        public int DeviceID { get; set; }

        /// <summary>
        /// PCI subsystem ID of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SubsystemID", Description = "PCI subsystem ID of the unit.", IsRequired = true)]
        public int SubsystemID { get; set; }

        /// <summary>
        /// Revision number of the audio/video processor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AVProcRevision", Description = "Revision number of the audio/video processor.", IsRequired = true)]
        public int AVProcRevision { get; set; }

        /// <summary>
        /// Identification number of the PCB.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PCBNumber", Description = "Identification number of the PCB.", IsRequired = true)]
        public string PCBNumber { get; set; }

        /// <summary>
        /// Revision number of the PCB.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PCBRevision", Description = "Revision number of the PCB.", IsRequired = true)]
        public string PCBRevision { get; set; }

        /// <summary>
        /// CPU configuration for the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CPUConfiguration", Description = "CPU configuration for the unit.", IsRequired = true)]
        [ApiAllowableValues("CPUConfiguration", typeof(CPUConfiguration))]
        public CPUConfiguration CPUConfiguration { get; set; }

        /// <summary>
        /// Amount of local video memory (in megabytes).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "LocalMemorySize", Description = "Amount of local video memory (in megabytes).", IsRequired = true)]
        public int LocalMemorySize { get; set; }

        /// <summary>
        /// <para>Size of the out-of-board system memory (in megabytes).
        ///  Zero when outside a PC.</para>
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SystemMemorySize", Description = "Size of the out-of-board system memory (in megabytes). Zero when outside a PC.", IsRequired = true)]
        public int SystemMemorySize { get; set; }

        /// <summary>
        ///  Amount of memory aperture (in megabytes).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MaximumApertureSize", Description = "Amount of memory aperture (in megabytes).", IsRequired = true)]
        public int MaximumApertureSize { get; set; }

        /// <summary>
        /// Number of audio/video processor count on the PCB.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "AVProcCount", Description = "Number of audio/video processor count on the PCB.", IsRequired = true)]
        public int AVProcCount { get; set; }

        /// <summary>
        /// Firmware revision of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FirmwareRevision", Description = "Firmware revision of the unit.", IsRequired = true)]
        public string FirmwareRevision { get; set; }

        /// <summary>
        /// Firmware revision of the unit decorated with OEM-proviced suffix.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "DecoratedFirmwareRevision", Description = "Firmware revision of the unit decorated with OEM-proviced suffix.", IsRequired = false)]
        public string DecoratedFirmwareRevision { get; set; }

        /// <summary>
        /// Version of the API supported by the unit.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "ApiVersion", Description = "Version of the API supported by the unit.", IsRequired = false)]
        public string ApiVersion { get; set; }

        /// <summary>
        /// Version of the API reserved for communication between units supported by this unit
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "DeviceToDeviceApiVersion", Description = "Version of the API reserved for communication between units supported by this unit", IsRequired = false)]
        public string DeviceToDeviceApiVersion { get; set; }

        /// <summary>
        /// Version of the device image.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ImageVersion", Description = "Version of the device image.", IsRequired = true)]
        public string ImageVersion { get; set; }

        /// <summary>
        /// Release date of the PINS structure.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PINSReleaseDate", Description = "Release date of the PINS structure.", IsRequired = true)]
        public string PINSReleaseDate { get; set; }

        /// <summary>
        /// Components of the unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Components", Description = "Components of the unit.", AllowMultiple =true, IsRequired = true)]
        [ApiAllowableValues("Components", typeof(UnitComponents))]
        public UnitComponents Components { get; set; }

        /// <summary>
        /// Encode budget in macro blocks per second.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EncodeBudget", Description = "Encode budget in macro blocks per second.", IsRequired = true)]
        public int EncodeBudget { get; set; }

        /// <summary>
        /// Decoder budget in macro blocks per second.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DecodeBudget", Description = "Decoder budget in macro blocks per second.", IsRequired = true)]
        public int DecodeBudget { get; set; }

        /// <summary>
        /// Indicates whether the unit is an appliance (a standalone device).
        /// This information is also present in <see cref="DetailedDeviceType"/>.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAppliance", Description = "Indicates whether the unit is an appliance (a standalone device). This information is also present in DetailedDeviceType.", IsRequired = true)]
        public bool IsAppliance { get; set; } = true;

        /// <summary>
        /// Specific network information about the unit Ethernet interface.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EthernetInterfaces", Description = "Specific network information about the unit Ethernet interface.", AllowMultiple = true, IsRequired = true)]
        public EthernetInterfaceInformation[] EthernetInterfaces { get; set; } = new EthernetInterfaceInformation[0];

        /// <summary>
        /// Indicates whether a LED should be set to ease physical identification of an Extio 3 Series card.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsIdentificationModeEnabled", Description = "Indicates whether a LED should be set to ease physical identification of an Extio 3 Series card.", IsRequired = true)]
        public bool IsIdentificationModeEnabled { get; set; } = false;

        /// <summary>
        /// Detailed device type of the unit.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "DetailedDeviceType", Description = "Detailed device type of the unit.", IsRequired = false)]
        [ApiAllowableValues("DetailedDeviceType", typeof(DetailedDeviceType))]
        public DetailedDeviceType DetailedDeviceType { get; set; }

        /// <summary>
        /// Information about the inputs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InputsInformation", Description = "Information about the inputs.", AllowMultiple = true, IsRequired = true)]
        public InputInformation[] InputsInformation { get; set; } = new InputInformation[0];

        /// <summary>
        /// Information about the outputs.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OutputsInformation", Description = "Information about the outputs.", AllowMultiple = true, IsRequired = true)]
        public OutputInformation[] OutputsInformation { get; set; } = new OutputInformation[0];

        /// <summary>
        /// The active operation mode of the device.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "OperationalMode", Description = "The active operation mode of the device.", IsRequired = false)]
        [ApiAllowableValues("OperationalMode", typeof(OperationalMode))]
        public OperationalMode OperationalMode { get; set; }

        /// <summary>
        /// The temporary operation mode of the device.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "TemporaryOperationalMode", Description = "The temporary operation mode of the device.", IsRequired = false)]
        [ApiAllowableValues("TemporaryOperationalMode", typeof(TemporaryOperationalMode))]
        public TemporaryOperationalMode TemporaryOperationalMode { get; set; }

        /// <summary>
        /// The time when the last completed network bandwidth test was executed.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "LastCompletedNetworkBandwidthTestDateTime", Description = "The time when the last completed network bandwidth test was executed.", IsRequired = false)]
        [ApiAllowableValues("LastCompletedNetworkBandwidthTestDateTime", typeof(DateTime))]
        public DateTime LastCompletedNetworkBandwidthTestDateTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The secrets stored and active on the device.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "DeviceSecretType", Description = "The secrets stored and active on the device.", IsRequired = false)]
        [ApiAllowableValues("DeviceSecretType", typeof(DeviceSecretType))]
        public DeviceSecretType DeviceSecretType { get; set; }

        /// <summary>
        /// The security-related files present on the device.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "SecurityRelatedFilesOnDevice", Description = "The security-related files present on the device.", IsRequired = false)]
        [ApiAllowableValues("SecurityRelatedFilesOnDevice", typeof(SecurityRelatedFiles))]
        public SecurityRelatedFiles SecurityRelatedFilesOnDevice { get; set; }

        /// <summary>
        /// List of UUIDs of units that are station cluster siblings to the current unit.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SiblingUnits", Description = "List of UUIDs of units that are station cluster siblings to the current unit.", AllowMultiple = true, IsRequired = false)]
        public System.Collections.Generic.HashSet<string> SiblingUnits { get; set; } = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Value equality operator. It checks identity and null with ReferenceEquals rather than
        /// ==, because == here would call this operator again and recurse without end. Two null
        /// references compare equal and one null compares unequal. Only two distinct non-null
        /// instances reach the property-by-property Equals.
        /// </summary>
        public static bool operator ==(CommonInformation left, CommonInformation right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // This is reached only when the references differ, so at most one side is null here.
            // For example, null == x with x non-null gives false without calling Equals on null.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }
            return left.Equals(right);
        }

        /// <summary>
        /// Defined as the negation of ==, so the null and identity rules above apply unchanged. C#
        /// requires != whenever == is overloaded.
        /// </summary>
        public static bool operator !=(CommonInformation left, CommonInformation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // Any argument that is not a CommonInformation, or is null, becomes null through the
            // as cast, and the typed Equals then returns false for it.
            return Equals(obj as CommonInformation);
        }

        /// <summary>
        /// Typed equality is true only when both objects have the exact same runtime type and every
        /// property matches. Scalars and strings are compared first, then the three arrays and the
        /// sibling set. Each collection check runs only while result is still true, so an early
        /// mismatch skips the remaining collection work.
        /// </summary>
        public bool Equals(CommonInformation other)
        {
            // ReferenceEquals is used instead of == so this does not call the overloaded operator,
            // which itself calls back into Equals.
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // For the same instance, the property-by-property comparison is skipped.
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // This compares exact runtime types rather than using an is test. A derived-type
            // instance therefore never equals a plain CommonInformation, even with identical base
            // properties, which keeps a.Equals(b) and b.Equals(a) in agreement.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Strings compare by ordinal content and may both be null, and enums compare by
            // underlying value. The DateTime comparison looks at ticks only, so two values with
            // equal ticks but a different DateTimeKind still count as equal. The && chain stops at
            // the first property that differs.
            var result = SerialNumber == other.SerialNumber &&
            ProductName == other.ProductName &&
            DeviceType == other.DeviceType &&
            DeviceIndex == other.DeviceIndex &&
            VendorID == other.VendorID &&
            DeviceID == other.DeviceID &&
            SubsystemID == other.SubsystemID &&
            AVProcRevision == other.AVProcRevision &&
            PCBNumber == other.PCBNumber &&
            PCBRevision == other.PCBRevision &&
            CPUConfiguration == other.CPUConfiguration &&
            LocalMemorySize == other.LocalMemorySize &&
            SystemMemorySize == other.SystemMemorySize &&
            MaximumApertureSize == other.MaximumApertureSize &&
            AVProcCount == other.AVProcCount &&
            FirmwareRevision == other.FirmwareRevision &&
            DecoratedFirmwareRevision == other.DecoratedFirmwareRevision &&
            ApiVersion == other.ApiVersion &&
            DeviceToDeviceApiVersion == other.DeviceToDeviceApiVersion &&
            ImageVersion == other.ImageVersion &&
            PINSReleaseDate == other.PINSReleaseDate &&
            Components == other.Components &&
            DecodeBudget == other.DecodeBudget &&
            EncodeBudget == other.EncodeBudget &&
            IsAppliance == other.IsAppliance &&
            IsIdentificationModeEnabled == other.IsIdentificationModeEnabled &&
            DetailedDeviceType == other.DetailedDeviceType &&
            OperationalMode == other.OperationalMode &&
            TemporaryOperationalMode == other.TemporaryOperationalMode &&
            LastCompletedNetworkBandwidthTestDateTime == other.LastCompletedNetworkBandwidthTestDateTime &&
            DeviceSecretType == other.DeviceSecretType &&
            SecurityRelatedFilesOnDevice == other.SecurityRelatedFilesOnDevice;

            if (result)
            {
                // A null array equals only another null array, so null versus an empty array is a
                // mismatch, even though neither adds anything to the hash code. When both arrays
                // are non-null, SequenceEqual requires equal length and pairwise equality in index
                // order, using the element type's default equality, where two null slots count as
                // equal. For example, [a, b] versus [b, a] is unequal.
                if ((EthernetInterfaces == null) != (other.EthernetInterfaces == null))
                {
                    result = false;
                }
                else
                {
                    result = EthernetInterfaces == null ||
                    System.Linq.Enumerable.SequenceEqual(EthernetInterfaces, other.EthernetInterfaces);
                }
            }
            if (result)
            {
                // The same null-versus-empty and ordered element rules apply to the outputs.
                if ((OutputsInformation == null) != (other.OutputsInformation == null))
                {
                    result = false;
                }
                else
                {
                    result = OutputsInformation == null ||
                    System.Linq.Enumerable.SequenceEqual(OutputsInformation, other.OutputsInformation);
                }
            }
            if (result)
            {
                // The same rules apply again to the inputs.
                if ((InputsInformation == null) != (other.InputsInformation == null))
                {
                    result = false;
                }
                else
                {
                    result = InputsInformation == null ||
                    System.Linq.Enumerable.SequenceEqual(InputsInformation, other.InputsInformation);
                }
            }

            if (result)
            {
                if ((SiblingUnits == null) != (other.SiblingUnits == null))
                {
                    result = false;
                }
                else
                {
                    // SequenceEqual walks both sets in their enumeration order. The sets therefore
                    // match only when the same strings come out in the same order, not merely when
                    // they hold the same members.
                    result = SiblingUnits == null ||
                    System.Linq.Enumerable.SequenceEqual(SiblingUnits, other.SiblingUnits);
                }
            }

            // This is true only if the scalar chain and all four collection checks passed.
            return result;
        }

        /// <summary>
        /// Combines every property that Equals looks at into one int, in a fixed order. Objects
        /// that Equals reports equal therefore get the same code, as long as the array element
        /// types keep their own Equals and GetHashCode consistent. Null strings and null collection
        /// elements contribute 0, and null collections contribute nothing.
        /// </summary>
        public override int GetHashCode()
        {
            // The chain is seeded with the first property's hash; a null serial number starts it
            // at 0.
            var hash = (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
            // Each step shifts the running value left by two bits, ORs in the same value shifted
            // right by 30, then adds the next property's hash, letting arithmetic wrap in the
            // default unchecked context. Example with small positive values: a running hash of 5
            // and a next hash of 3 give (20 | 0) + 3 = 23. Earlier values are shifted further at
            // every step, so the result depends on property order, and swapping two properties'
            // values usually changes it.
            hash = ((hash << 2) | (hash >> 30)) + (ProductName != null ? ProductName.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + DeviceType.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + DeviceIndex.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + VendorID.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + DeviceID.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + SubsystemID.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + AVProcRevision.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + (PCBNumber != null ? PCBNumber.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (PCBRevision != null ? PCBRevision.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + CPUConfiguration.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + LocalMemorySize.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + SystemMemorySize.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + MaximumApertureSize.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + AVProcCount.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + (FirmwareRevision != null ? FirmwareRevision.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (DecoratedFirmwareRevision != null ? DecoratedFirmwareRevision.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (ApiVersion != null ? ApiVersion.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (DeviceToDeviceApiVersion != null ? DeviceToDeviceApiVersion.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (ImageVersion != null ? ImageVersion.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + (PINSReleaseDate != null ? PINSReleaseDate.GetHashCode() : 0);
            hash = ((hash << 2) | (hash >> 30)) + Components.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + DecodeBudget.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + EncodeBudget.GetHashCode();
            // bool.GetHashCode gives 1 for true and 0 for false, so each flag adds at most 1 at
            // its step.
            hash = ((hash << 2) | (hash >> 30)) + IsAppliance.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + IsIdentificationModeEnabled.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + DetailedDeviceType.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + OperationalMode.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + TemporaryOperationalMode.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + LastCompletedNetworkBandwidthTestDateTime.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + DeviceSecretType.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + SecurityRelatedFilesOnDevice.GetHashCode();

            // Array contents are folded element by element in index order, matching the ordered
            // SequenceEqual in Equals. An empty array and a null array both leave the hash
            // unchanged here.
            if (EthernetInterfaces != null)
            {
                foreach (var v in EthernetInterfaces)
                {
                    hash = ((hash << 2) | (hash >> 30)) + (v != null ? v.GetHashCode() : 0);
                }
            }
            if (OutputsInformation != null)
            {
                foreach (var v in OutputsInformation)
                {
                    hash = ((hash << 2) | (hash >> 30)) + (v != null ? v.GetHashCode() : 0);
                }
            }
            if (InputsInformation != null)
            {
                foreach (var v in InputsInformation)
                {
                    hash = ((hash << 2) | (hash >> 30)) + (v != null ? v.GetHashCode() : 0);
                }
            }

            // Set members are folded in enumeration order, the same order SequenceEqual uses in
            // Equals.
            if (SiblingUnits != null)
            {
                foreach (var v in SiblingUnits)
                {
                    hash = ((hash << 2) | (hash >> 30)) + (v != null ? v.GetHashCode() : 0);
                }
            }

            return hash;
        }

        /// <summary>
        /// Copies every property of this object into the supplied instance and returns it. obj must
        /// not be null, or the first assignment throws NullReferenceException. Because this
        /// overload is public and typed, a derived type's DeepClone can pass in its own new
        /// instance and have the base properties filled the same way. Scalars, enums, strings and
        /// the DateTime are assigned directly; strings are immutable, so sharing them does not tie
        /// the two objects together.
        /// </summary>
        public CommonInformation DeepClone(CommonInformation obj)
        {
            obj.SerialNumber = SerialNumber;
            obj.ProductName = ProductName;
            obj.DeviceType = DeviceType;
            obj.DeviceIndex = DeviceIndex;
            obj.VendorID = VendorID;
            obj.DeviceID = DeviceID;
            obj.SubsystemID = SubsystemID;
            obj.AVProcRevision = AVProcRevision;
            obj.PCBNumber = PCBNumber;
            obj.PCBRevision = PCBRevision;
            obj.CPUConfiguration = CPUConfiguration;
            obj.LocalMemorySize = LocalMemorySize;
            obj.SystemMemorySize = SystemMemorySize;
            obj.MaximumApertureSize = MaximumApertureSize;
            obj.AVProcCount = AVProcCount;
            obj.FirmwareRevision = FirmwareRevision;
            obj.DecoratedFirmwareRevision = DecoratedFirmwareRevision;
            obj.ApiVersion = ApiVersion;
            obj.DeviceToDeviceApiVersion = DeviceToDeviceApiVersion;
            obj.ImageVersion = ImageVersion;
            obj.PINSReleaseDate = PINSReleaseDate;
            obj.Components = Components;
            obj.DecodeBudget = DecodeBudget;
            obj.EncodeBudget = EncodeBudget;
            obj.IsAppliance = IsAppliance;
            obj.IsIdentificationModeEnabled = IsIdentificationModeEnabled;
            obj.DetailedDeviceType = DetailedDeviceType;
            obj.OperationalMode = OperationalMode;
            obj.TemporaryOperationalMode = TemporaryOperationalMode;
            obj.LastCompletedNetworkBandwidthTestDateTime = LastCompletedNetworkBandwidthTestDateTime;
            obj.DeviceSecretType = DeviceSecretType;
            obj.SecurityRelatedFilesOnDevice = SecurityRelatedFilesOnDevice;

            // Each array is rebuilt at the same length rather than shared, so later changes to one
            // object's array slots don't show in the other.
            if (EthernetInterfaces != null)
            {
                obj.EthernetInterfaces = new EthernetInterfaceInformation[EthernetInterfaces.Length];
                for (int i = 0; i < EthernetInterfaces.Length; i++)
                {
                    // Non-null elements are cloned through their own parameterless DeepClone and
                    // cast with as. If that clone is not an EthernetInterfaceInformation, the slot
                    // becomes null. Null slots stay null.
                    obj.EthernetInterfaces[i] = (EthernetInterfaces[i] != null) ? EthernetInterfaces[i].DeepClone() as EthernetInterfaceInformation : null;
                }
            }
            else
            {
                // The explicit null is needed because obj may arrive with the empty array set by
                // its initializer. Leaving that array in place would make the clone unequal to its
                // source under Equals.
                obj.EthernetInterfaces = null;
            }
            if (OutputsInformation != null)
            {
                obj.OutputsInformation = new OutputInformation[OutputsInformation.Length];
                for (int i = 0; i < OutputsInformation.Length; i++)
                {
                    // Outputs use the same per-element cloning, where a clone of the wrong type or
                    // a null slot yields null.
                    obj.OutputsInformation[i] = (OutputsInformation[i] != null) ? OutputsInformation[i].DeepClone() as OutputInformation : null;
                }
            }
            else
            {
                obj.OutputsInformation = null;
            }
            if (InputsInformation != null)
            {
                obj.InputsInformation = new InputInformation[InputsInformation.Length];
                for (int i = 0; i < InputsInformation.Length; i++)
                {
                    // Inputs are cloned the same way, element by element.
                    obj.InputsInformation[i] = (InputsInformation[i] != null) ? InputsInformation[i].DeepClone() as InputInformation : null;
                }
            }
            else
            {
                obj.InputsInformation = null;
            }
            if (SiblingUnits != null)
            {
                // The new set holds the same strings, which are immutable and so not cloned, but
                // it is a separate HashSet. Adding or removing siblings on the clone therefore
                // does not affect this object.
                obj.SiblingUnits = new System.Collections.Generic.HashSet<string>(SiblingUnits);
            }
            else
            {
                // Without this, a new instance's initial empty set would stand in for a null
                // source value, and Equals would then report a mismatch.
                obj.SiblingUnits = null;
            }

            // Returns the same instance that was passed in, now populated.
            return obj;
        }

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>A deep copy of this object.</returns>
        public virtual object DeepClone()
        {
            // Starts from a newly constructed CommonInformation, whose initializers set empty
            // collections, IsAppliance true and DateTime.MinValue. The typed DeepClone then
            // overwrites every one of those values, including with null where the source holds
            // null. A derived class overriding this can call the typed DeepClone with an instance
            // of its own type, so the copy keeps that runtime type and passes the GetType check in
            // Equals.
            return DeepClone(new CommonInformation());
        }
    }
}
