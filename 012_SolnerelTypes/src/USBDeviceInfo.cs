using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Indicates information about a USB device.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about USB devices.")]
    public class USBDeviceInfo : USBDeviceInfoBase, System.IEquatable<USBDeviceInfo>
    {
        /// <summary>
        /// This counter is shared by every instance and is not synchronized. It is a uint, so after
        /// its maximum value it wraps around to zero.
        /// </summary>
        private static uint counter;

        #region Construction
        /// <summary>
        /// Creates an instance of USBDeviceInfo.
        /// </summary>
        /// <param name="busId">ID of the bud the device is connected to.</param>
        /// <param name="isShared">Indicates whether the device is shared.</param>
        /// <param name="serialNumber">Serial number of the device.</param>
        /// <param name="vendorName">Name of the vendor.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="deviceId">Device ID of the USB device.</param>
        /// <param name="type">USB type of the device.</param>
        /// <param name="class">USB class of the device.</param>
        [System.Obsolete("Use the other constructor")]
        public USBDeviceInfo(
            string busId,
            bool isShared,
            string serialNumber,
            string vendorName,
            string productName,
            uint deviceId,
            USBDeviceType type,
            USBDeviceClass @class)
            : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // Each construction takes the next counter value, so two objects describing the same
            // device get different InstanceIDs.
            this.InstanceID = counter++;
            this.BusID = busId;
            this.IsShared = isShared;
        }

        /// <summary>
        /// Creates an instance of USBDeviceInfo.
        /// </summary>
        /// <param name="busId">ID of the bud the device is connected to.</param>
        /// <param name="serialNumber">Serial number of the device.</param>
        /// <param name="vendorName">Name of the vendor.</param>
        /// <param name="productName">Name of the product.</param>
        /// <param name="deviceId">Device ID of the USB device.</param>
        /// <param name="type">USB type of the device.</param>
        /// <param name="class">USB class of the device.</param>
        public USBDeviceInfo(
            string busId,
            string serialNumber,
            string vendorName,
            string productName,
            uint deviceId,
            USBDeviceType type,
            USBDeviceClass @class)
            : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // Unlike the obsolete constructor, this one leaves IsShared at its default of false.
            this.InstanceID = counter++;
            this.BusID = busId;
        }
        #endregion

        #region Data member
        /// <summary>
        /// Gets the instance ID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InstanceID", Description = "Number identifying this specifc instance in time of USBDeviceInfo.", IsRequired = true)]
        public uint InstanceID { get; private set; }

        /// <summary>
        /// Gets the USB bus ID
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BusID", Description = "USB bus ID.", IsRequired = true)]
        public string BusID { get; private set; }

        /// <summary>
        /// Gets whether the device is shared
        /// </summary>
        [DataMember(IsRequired = false)]
        [System.Obsolete]
        public bool IsShared { get; private set; }
        #endregion

        #region Operator
        /// <summary>
        /// Returns instance of left is equal to right.
        /// </summary>
        /// <param name="left">Instance of USBDeviceInfo</param>
        /// <param name="right">Instance of USBDeviceInfo</param>
        /// <returns>True if left is equal to right.</returns>
        public static bool operator ==(USBDeviceInfo left, USBDeviceInfo right)
        {
            // Two null references are reference-equal, so null == null yields true here.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // The casts to object keep this test from recursing into this operator.
            if (((object)left) == null || ((object)right) == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Returns instance of left is different from right.
        /// </summary>
        /// <param name="left">Instance of USBDeviceInfo</param>
        /// <param name="right">Instance of USBDeviceInfo</param>
        /// <returns>True if left is not equal to right.</returns>
        public static bool operator !=(USBDeviceInfo left, USBDeviceInfo right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Checks whether that obj is of type USBDeviceInfo and is then equal to that instance.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>True if instances are the same.</returns>
        public override bool Equals(object obj)
        {
            // A null or a non-USBDeviceInfo argument becomes null and compares unequal.
            return Equals(obj as USBDeviceInfo);
        }

        /// <summary>
        /// Checks whether that instance is the same as this instance.
        /// </summary>
        /// <param name="other">Another instance of USBDeviceInfo.</param>
        /// <returns>True if instances are the same.</returns>
        public bool Equals(USBDeviceInfo other)
        {
            // This uses the overloaded == with a null right side, which returns false without
            // calling Equals again.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // InstanceID is part of equality, so two objects built separately for the same device
            // never compare equal.
            return base.Equals(other) &&
                    InstanceID == other.InstanceID &&
                    BusID == other.BusID &&
                    IsShared == other.IsShared;
        }

        /// <summary>
        /// Returns hash code of all data members of instance.
        /// </summary>
        /// <returns>Hash code of all data members of instance.</returns>
        public override int GetHashCode()
        {
            // Each step rotates the running value left by two bits before adding the next member,
            // so the result depends on member order.
            var hashCode = base.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + InstanceID.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (BusID?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + IsShared.GetHashCode();
            return hashCode;
        }
        #endregion

        #region Convert
        /// <summary>
        /// Converts the value of this instance to its equivalent string representation. 
        /// </summary>
        /// <returns>A string representation of the value of this instance, consisting of a name followed by its value.</returns>
        public override string ToString()
        {
            // The subclass members are listed first and are followed by the base class text.
            return $"{nameof(InstanceID)}={InstanceID}, " + "BusID=" + BusID + ", " + string.Format("{0}={1}, ", "IsShared", IsShared) + base.ToString();
        }
        #endregion
    }
}
