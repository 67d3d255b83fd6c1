using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Information about USB devices.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about USB devices.")]
    public class USBDeviceInfo : USBDeviceInfoBase, IEquatable<USBDeviceInfo>
    {
        /// <summary>
        /// This is shared by all instances, and each construction increments it. Unsigned
        /// arithmetic in an unchecked context wraps from uint.MaxValue back to 0.
        /// </summary>
        private static uint counter;

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.USBDeviceInfo"/> class.
        /// It is deprecated since version v2.1.6 as it requires a IsShared bit that has no meaning.
        /// Please use the other constructor without parameter isShared.
        /// </summary>
        /// <param name="busId">BusId of the in general of the USBDevice et not of the USBDeviceInfo.</param>
        /// <param name="isShared">Always true, has no meaning.</param>
        /// <param name="serialNumber">Serial number of the device.</param>
        /// <param name="vendorName">Vendor name of the device.</param>
        /// <param name="productName">Product name of the device.</param>
        /// <param name="deviceId">Identifier of the device</param>
        /// <param name="type">Type of the device.</param>
        /// <param name="class">Class of the device.</param>
        [Obsolete("Use the other constructor")]
        public USBDeviceInfo(string busId, bool isShared, string serialNumber, string vendorName, string productName, uint deviceId, USBDeviceType type, USBDeviceClass @class)
            : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // Every construction gets a new InstanceID, so two infos built for the same device are
            // never equal.
            InstanceID = counter++;
            BusID = busId;
            IsShared = isShared;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Solnerel.Types.USBDeviceInfo"/> class.
        /// </summary>
        /// <param name="busId">BusId of the in general of the USBDevice et not of the USBDeviceInfo.</param>
        /// <param name="serialNumber">Serial number of the device.</param>
        /// <param name="vendorName">Vendor name of the device.</param>
        /// <param name="productName">Product name of the device.</param>
        /// <param name="deviceId">Identifier of the device</param>
        /// <param name="type">Type of the device.</param>
        /// <param name="class">Class of the device.</param>
        public USBDeviceInfo(string busId, string serialNumber, string vendorName, string productName, uint deviceId, USBDeviceType type, USBDeviceClass @class)
            : base(serialNumber, vendorName, productName, deviceId, type, @class)
        {
            // Every construction gets a new InstanceID, so two infos built for the same device are
            // never equal.
            InstanceID = counter++;
            BusID = busId;
        }

        /// <summary>
        /// Number identifying this specifc instance in time of USBDeviceInfo.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InstanceID", Description = "Number identifying this specifc instance in time of USBDeviceInfo.", IsRequired = true)]
        public uint InstanceID { get; private set; }

        /// <summary>
        /// USB bus ID.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BusID", Description = "USB bus ID.", IsRequired = true)]
        public string BusID { get; private set; }

        /// <summary>
        /// DEPRECATED. USB device sharing. This feature no longer exists since version v2.1.6 . USB devices ar now shared only among the paired Receivers via the GuestReceiver and the MasterButtonScenario connection.
        /// </summary>
        [DataMember(IsRequired = false)]
        [Obsolete]
        public bool IsShared { get; private set; }

        #region IEquatable

        /// <summary> Implements operator == </summary>
        public static bool operator ==(USBDeviceInfo left, USBDeviceInfo right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                // Covers both operands being null and the same instance being compared with
                // itself.
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary> Implements operator != </summary>
        public static bool operator !=(USBDeviceInfo left, USBDeviceInfo right) { return !(left == right); }

        /// <summary> Implements Equals </summary>
        public override bool Equals(object obj) { return Equals(obj as USBDeviceInfo); }

        /// <summary> Implements Equals </summary>
        public bool Equals(USBDeviceInfo other)
        {
            if ((object)other == null)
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

            // Fields
            return base.Equals((USBDeviceInfoBase)other) && InstanceID == other.InstanceID && BusID == other.BusID && IsShared == other.IsShared;
        }

        /// <summary>
        /// Implements GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            // Starts from the base hash, so any change to the base fields changes this hash too.
            var rVal = base.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + InstanceID.GetHashCode();
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + (BusID?.GetHashCode() ?? 0);
            rVal = ((rVal << 2) | (rVal >> 32 - 2)) + IsShared.GetHashCode();

            return rVal;
        }
        #endregion //IEquatable

        /// <summary>
        /// Returns a string that represents the USB device information.
        /// </summary>
        /// <returns>
        /// A string that represents the USB device information.
        /// </returns>
        public override string ToString()
        {
            // Lists this type's fields first and then appends the base description.
            return
                $"{nameof(this.InstanceID)}={this.InstanceID}, " +
                $"BusID={this.BusID}, " +
                $"{nameof(this.IsShared)}={this.IsShared}, " +
                $"{base.ToString()}";
        }
    }
}
