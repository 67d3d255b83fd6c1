using System;
using System.Runtime.Serialization;
using ServiceStack;


namespace Solnerel.Types
{
    /// <summary>
    /// Information about USB devices.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Information about USB devices.")]
    public class USBDeviceInfo : USBDeviceInfoBase, IEquatable<USBDeviceInfo>
    {
        /// <summary>
        /// Number identifying this specific instance in time of USBDeviceInfo.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(InstanceID), Description = "Number identifying this specifc instance in time of USBDeviceInfo.", IsRequired = true)]
        public UInt32 InstanceID { get; private set; }

        /// <summary>
        /// USB bus ID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = nameof(BusID), Description = "USB bus ID.", IsRequired = true)]
        public String BusID { get; private set; }

        /// <summary>
        /// Indicates whether the USB device is shared on the network.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Obsolete]
        public bool IsShared { get; private set; }


        [Obsolete("Use the other constructor")]
        public USBDeviceInfo(string busId, bool isShared, string serialNumber, string vendorName, string productName, UInt32 deviceId, USBDeviceType type, USBDeviceClass @class) : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // counter is shared by every instance in the process and increments on each
            // construction. It wraps to 0 after UInt32.MaxValue.
            InstanceID = counter++;
            BusID = busId;
            IsShared = isShared;
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="busId">USB bus ID.</param>
        /// <param name="serialNumber">Serial number of a USB device. This parameter is optional and can be null or empty</param>
        /// <param name="vendorName">Vendor name of the USB device.</param>
        /// <param name="productName">Product name of the USB device.</param>
        /// <param name="deviceId">Device Id USB device.</param>
        /// <param name="type">Device type of a USB device.</param>
        /// <param name="class">Class of the USB device.</param>
        public USBDeviceInfo(string busId, string serialNumber, string vendorName, string productName, UInt32 deviceId, USBDeviceType type, USBDeviceClass @class) : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // Each construction gets a new InstanceID, even for the same physical device on the
            // same bus.
            InstanceID = counter++;
            BusID = busId;
        }

        public static bool operator ==(USBDeviceInfo left, USBDeviceInfo right)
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

        public static bool operator !=(USBDeviceInfo left, USBDeviceInfo right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as USBDeviceInfo);
        }

        public bool Equals(USBDeviceInfo other)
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

            // InstanceID is part of equality, so two separately constructed infos are never equal,
            // even with identical device data.
            return base.Equals(other)
                   && this.InstanceID == other.InstanceID
                   && this.BusID == other.BusID
                   && this.IsShared == other.IsShared
            ;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = base.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + InstanceID.GetHashCode();
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + (this.BusID?.GetHashCode() ?? 0);
                hashCode = ((hashCode << 2) | (hashCode >> 30)) + IsShared.GetHashCode();
                return hashCode;
            }
        }



        /// <summary>
        /// Source of InstanceID, used only by the constructors.
        /// </summary>
        private static UInt32 counter;

        public override string ToString()
        {
            return String.Format("{0}={1}, ", "InstanceID", InstanceID) +
                "BusID=" + BusID + ", " +
                String.Format("{0}={1}, ", "IsShared", IsShared) +
                base.ToString();
        }

    }
}
