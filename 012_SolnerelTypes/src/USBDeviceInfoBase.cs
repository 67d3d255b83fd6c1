using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about a USB device.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about a USB device.")]
    public class USBDeviceInfoBase : IEquatable<USBDeviceInfoBase>, IDeepCloneable
    {
        /// <summary>
        /// The labels come from nameof, so ToString keys and allowable-value names follow any
        /// property rename.
        /// </summary>
        private const string DEVICE_ID = nameof(DeviceID);
        private const string VENDOR_ID = nameof(VendorID);
        private const string PRODUCT_ID = nameof(ProductID);
        private const string DEVICE_TYPE = nameof(Type);
        private const string DEVICE_CLASS = nameof(Class);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serialNumber">Serial number</param>
        /// <param name="vendorName">Vendor name</param>
        /// <param name="productName">Product name</param>
        /// <param name="deviceId">Device id</param>
        /// <param name="type">Device type</param>
        /// <param name="class">Device class</param>
        public USBDeviceInfoBase(string serialNumber, string vendorName, string productName, uint deviceId,
            USBDeviceType type, USBDeviceClass @class)
        {
            // Setters are private, so the constructor is the only place in this class that sets
            // these values. Instances cannot be changed afterwards.
            SerialNumber = serialNumber;
            VendorName = vendorName;
            ProductName = productName;
            DeviceID = deviceId;
            Type = type;
            Class = @class;
        }

        /// <summary>
        /// Serial number of the USB device. Not all devices have a serial number.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SerialNumber", Description = "Serial number of the USB device. Not all devices have a serial number.", IsRequired = true)]
        public string SerialNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the USB device vendor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "VendorName", Description = "Name of the USB device vendor.", IsRequired = true)]
        public string VendorName
        {
            get;
            private set;
        }

        /// <summary>
        /// Name of the USB device product.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ProductName", Description = "Name of the USB device product.", IsRequired = true)]
        public string ProductName
        {
            get;
            private set;
        }

        /// <summary>
        /// Device ID of the USB device. This value is a merge of the vendor ID and the product ID: [31..16] = VendorID, [15..0] = ProductID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DeviceID", Description = "Device ID of the USB device. This value is a merge of the vendor ID and the product ID: [31..16] = VendorID, [15..0] = ProductID.", IsRequired = true)]
        public uint DeviceID
        {
            get;
            private set;
        }

        /// <summary>
        /// USB device type.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Type", Description = "USB device type.", IsRequired = true)]
        [ApiAllowableValues(DEVICE_TYPE, typeof(USBDeviceType))]
        public USBDeviceType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// USB device class.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Class", Description = "USB device class.", IsRequired = true)]
        [ApiAllowableValues(DEVICE_CLASS, typeof(USBDeviceClass))]
        public USBDeviceClass Class
        {
            get;
            private set;
        }

        /// <summary>
        /// Vendor ID of the USB device.
        /// </summary>
        public uint VendorID
        {
            // The high 16 bits hold the vendor ID. For example, DeviceID 0x046DC52B gives 0x046D.
            get { return DeviceID >> 16 & 0xFFFF; }
        }

        /// <summary>
        /// Product ID of the USB device.
        /// </summary>
        public uint ProductID
        {
            // The low 16 bits hold the product ID. For example, DeviceID 0x046DC52B gives 0xC52B.
            get { return DeviceID & 0xFFFF; }
        }

        /// <summary>
        /// A previously generated, unique identifier for referencing this device.
        /// </summary>
        public string GeneratedID
        {
            // Many devices do not have a serial number (or the serial number isn't fully unique), therefore the VendorId, ProductId and SerialNumber
            // are required to generate a unique ID for referencing the device.

            // If the device has no serial number, only the VendorId and ProductId are returned.
            get
            {
                if (IsGeneratedIDUnique)
                {
                    // X4 pads to four uppercase hex digits. Serial "ABC", vendor 0x46D and product
                    // 0xC52B give "ABC_046D_C52B".
                    return (SerialNumber + "_" + VendorID.ToString("X4") + "_" + ProductID.ToString("X4"));
                }
                else
                {
                    // Without a serial number, two devices of the same model produce the same ID,
                    // which is why IsGeneratedIDUnique is false here.
                    return (VendorID.ToString("X4") + "_" + ProductID.ToString("X4"));
                }
            }
        }

        /// <summary>
        /// Determines whether the GeneratedID is unique or not.
        /// </summary>
        public bool IsGeneratedIDUnique
        {
            // A null, empty or whitespace-only serial number counts as absent.
            get { return !String.IsNullOrWhiteSpace(SerialNumber); }
        }

        /// <summary>
        /// Operator ==.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator ==(USBDeviceInfoBase left, USBDeviceInfoBase right)
        {
            // The same reference, including both sides null, is equal without reading fields.
            if (ReferenceEquals(left, right))
                return true;

            // The casts to object keep this check from calling this operator again.
            if (((object)left == null) || ((object)right == null))
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Operator !=.
        /// </summary>
        /// <param name="left">left operand</param>
        /// <param name="right">right operand</param>
        /// <returns></returns>
        public static bool operator !=(USBDeviceInfoBase left, USBDeviceInfoBase right)
        {
            // Defined through == so both operators stay consistent.
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified Object, is equal to this instance.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as USBDeviceInfoBase);
        }

        /// <summary>
        /// Equals.
        /// </summary>
        /// <param name="other">other object</param>
        /// <returns></returns>
        public bool Equals(USBDeviceInfoBase other)
        {
            if ((object)other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact runtime type must match, so a subclass never equals a base instance.
            if (GetType() != other.GetType())
                return false;

            // Strings are compared by value, ordinally and case-sensitively. Two null names count
            // as equal.
            return SerialNumber == other.SerialNumber
                && VendorName == other.VendorName
                && ProductName == other.ProductName
                && DeviceID == other.DeviceID
                && Type == other.Type
                && Class == other.Class;
        }

        /// <summary>
        /// GetHashCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A null serial number contributes 0. Each later field is mixed in by a 2-bit left
            // rotation, so order matters.
            int result = SerialNumber?.GetHashCode() ?? 0;
            result = ((result << 2) | (result >> (32 - 2))) + (VendorName?.GetHashCode() ?? 0);
            result = ((result << 2) | (result >> (32 - 2))) + (ProductName?.GetHashCode() ?? 0);
            result = (result << 2) | (result >> (32 - 2)); result += DeviceID.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += Type.GetHashCode();
            result = (result << 2) | (result >> (32 - 2)); result += Class.GetHashCode();

            return result;
        }

        /// <summary>
        /// Converts this instance to a printable string.
        /// </summary>
        /// <returns>A printable string</returns>
        public override string ToString()
        {
            return "SerialNumber=" + SerialNumber + ", " + "VendorName=" + VendorName + ", " + "ProductName=" + ProductName + ", "
                + $"{DEVICE_ID}={DeviceID}, " + $"{VENDOR_ID}={VendorID}, " + $"{PRODUCT_ID}={ProductID}, " + $"{DEVICE_TYPE}={Type}, " + $"{DEVICE_CLASS}=[{Class}]";
        }

        /// <summary>
        /// DeepClone.
        /// </summary>
        /// <returns></returns>
        public virtual object DeepClone()
        {
            // Strings are immutable and the other fields are values, so passing the same
            // references still gives an independent copy.
            return new USBDeviceInfoBase(
                SerialNumber,
                VendorName,
                ProductName,
                DeviceID,
                Type,
                Class
            );
        }
    }
}
