using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Video output information
    /// </summary>
    [DataContract]
    [Api(Description = "Information about a video output.")]
    public class VideoOutputInformation : CommonVideoInformation, System.IEquatable<VideoOutputInformation>
    {
        #region Construction
        /// <summary>
        /// Creates an instance of VideoOutputInformation.
        /// </summary>
        public VideoOutputInformation()
        {
        }
        #endregion

        #region Data member
        /// <summary>
        /// Gets or sets EDID data of monitor connected to output
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Edid", Description = "EDID data of the monitor.", AllowMultiple = true, IsRequired = true)]
        public byte[] Edid { get; set; } = new byte[0];

        /// <summary>
        /// Gets or sets whether the output has a monitor connected.
        /// </summary>
        [DataMember]
        [System.Obsolete("Use IsConnected in OutputInformation instead.")]
        [ApiMember(Name = "IsConnected", Description = "Indicates whether the output has a monitor connected. Set to True only when the DisplayPort link is established.", IsRequired = true)]
        public bool IsConnected { get; set; }

        /// <summary>
        /// Gets or sets the name of the monitor manufacturer.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MonitorManufacturer", Description = "Name of the monitor manufacturer.", IsRequired = true)]
        public string MonitorManufacturer { get; set; }

        /// <summary>
        /// Gets or sets the name of the monitor model.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MonitorModel", Description = "Name of the monitor model.", IsRequired = true)]
        public string MonitorModel { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MonitorSerialNumber", Description = "Serial number of the monitor.", IsRequired = true)]
        public string MonitorSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the recommended mode of the monitor.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "MonitorRecommendedMode", Description = "Recommended mode of the monitor.", IsRequired = true)]
        public VideoMode MonitorRecommendedMode { get; set; }

        /// <summary>
        /// Gets or sets whether the output signal is enabled.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDisplayEnabled", Description = "Indicates whether the output signal is enabled.", IsRequired = true)]
        public bool IsDisplayEnabled { get; set; }
        #endregion

        #region Operator
        /// <summary>
        /// Returns instance of left is equal to right.
        /// </summary>
        /// <param name="left">Instance of VideoOutputInformation</param>
        /// <param name="right">Instance of VideoOutputInformation</param>
        /// <returns>True if left is equal to right.</returns>
        public static bool operator ==(VideoOutputInformation left, VideoOutputInformation right)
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
        /// <param name="left">Instance of VideoOutputInformation</param>
        /// <param name="right">Instance of VideoOutputInformation</param>
        /// <returns>True if left is not equal to right.</returns>
        public static bool operator !=(VideoOutputInformation left, VideoOutputInformation right)
        {
            // Defined through == so the two operators always agree.
            return !(left == right);
        }
        #endregion

        #region Equality
        /// <summary>
        /// Checks whether that obj is of type VideoOutputInformation and is then equal to that instance.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>True if instances are the same.</returns>
        public override bool Equals(object obj)
        {
            // A null or a non-VideoOutputInformation argument becomes null and compares unequal.
            return Equals(obj as VideoOutputInformation);
        }

        /// <summary>
        /// Checks whether that instance is the same as this instance.
        /// </summary>
        /// <param name="other">Another instance of VideoOutputInformation.</param>
        /// <returns>True if instances are the same.</returns>
        public bool Equals(VideoOutputInformation other)
        {
            // This uses the overloaded == with a null right side, which returns false without
            // calling Equals again.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An instance of a derived type never equals a plain VideoOutputInformation.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // This first requires Edid to be null on both sides or non-null on both. The byte
            // contents are compared only afterwards, so SequenceEqual never receives a null.
            var result = base.Equals(other)
                         && IsConnected == other.IsConnected
                         && IsDisplayEnabled == other.IsDisplayEnabled
                         && ((Edid != null) == (other.Edid != null))
                         && MonitorRecommendedMode == other.MonitorRecommendedMode
                         && MonitorManufacturer == other.MonitorManufacturer
                         && MonitorModel == other.MonitorModel
                         && MonitorSerialNumber == other.MonitorSerialNumber;

            // When Edid is null on both sides, the member comparisons above decide the result
            // alone.
            if (result && Edid != null)
            {
                result = Edid.SequenceEqual(other.Edid);
            }

            return result;
        }

        /// <summary>
        /// Returns hash code of all data members of instance.
        /// </summary>
        /// <returns>Hash code of all data members of instance.</returns>
        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + IsConnected.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> 30) + (MonitorManufacturer?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (MonitorModel?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (MonitorSerialNumber?.GetHashCode() ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + (MonitorRecommendedMode?.GetHashCode() ?? 0);
            // This adds a hash of the array's contents, matching the byte comparison in Equals.
            hashCode = (hashCode << 2 | hashCode >> 30) + (Edid?.Aggregate(0, (h, b) => (h << 2 | h >> 30) + b) ?? 0);
            hashCode = (hashCode << 2 | hashCode >> 30) + IsDisplayEnabled.GetHashCode();
            return hashCode;
        }
        #endregion

        #region Copy
        /// <summary>
        /// Copies values of data members of instance to obj.
        /// </summary>
        /// <param name="obj">Target instance.</param>
        /// <returns>Instance of obj containing cloned values.</returns>
        public VideoOutputInformation DeepClone(VideoOutputInformation obj)
        {
            // The base members are copied first, and then the members declared here.
            base.DeepClone(obj);
            obj.IsConnected = IsConnected;
            obj.MonitorManufacturer = MonitorManufacturer;
            obj.MonitorModel = MonitorModel;
            obj.MonitorSerialNumber = MonitorSerialNumber;
            // The recommended mode is cloned rather than shared, and a null mode stays null.
            obj.MonitorRecommendedMode = MonitorRecommendedMode?.DeepClone() as VideoMode;
            obj.IsDisplayEnabled = IsDisplayEnabled;
            // A null Edid is copied as an empty array, so a clone always has a non-null Edid.
            obj.Edid = new byte[Edid?.Length ?? 0];
            Edid?.CopyTo(obj.Edid, 0);
            return obj;
        }

        /// <summary>
        /// Creates a new instance of VideoOutputInformation a copies values of data members of current instance.
        /// </summary>
        /// <returns>A copied instance of VideoOutputInformation.</returns>
        public override object DeepClone()
        {
            // A new instance is created as the target and then filled with this instance's values.
            return this.DeepClone(new VideoOutputInformation());
        }
        #endregion

        #region Unused
        /// <summary>
        /// Gets an unused instance.
        /// </summary>
        public static VideoOutputInformation Unused { get; } = new VideoOutputInformation()
        {
            VideoParameters = null,
            Edid = new byte[0],
            IsConnected = false,
            IsDisplayEnabled = false,
            MonitorManufacturer = null,
            MonitorModel = null,
            MonitorSerialNumber = null,
            MonitorRecommendedMode = null,
        };
        #endregion
    }
}
