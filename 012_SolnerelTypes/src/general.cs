using System;
using System.Runtime.Serialization;

using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// General information about the device and the context.
    /// </summary>
    [DataContract]
    [Api(Description = "Information about the device context and the revision mark of each part of the context.")]
    public class General: IEquatable<General>, IDeepCloneable
    {
        /// <summary>
        /// Default instance constructuor.
        /// </summary>
        public General()
        {
            // UtcTime starts from SystemTime.Default, and the offset starts at zero.
            UtcTime = SystemTime.Default;
            UtcOffset = TimeSpan.Zero;
        }

        /// <summary>
        /// Gets/Sets the mark for the boot of the unit. This value is incremented each time the device boots.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "BootMark",
                   Description = "Mark for the boot of the unit. This value is incremented each time the device boots.",
                   IsRequired = true)]
        public long BootMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the information which is common to both the transmitters and the receivers.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonInfoMark",
                   Description =
                       "Mark for the information common to both transmitters and receivers. This value is incremented each time the corresponding information changes.",
                   IsRequired = true)]
        public long CommonInfoMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the information specific to this device (it is either receiver or transmitter).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InfoMark",
                   Description =
                       "Mark for the information specific to transmitters or receivers. This value is incremented each time the corresponding information changes.",
                   IsRequired = true)]
        public long InfoMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the settings which are common to both the transmitters and the receivers.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CommonSettingsMark",
                   Description =
                       "Mark for the settings common to both transmitter and receiver units. This value is incremented each time the corresponding settings change.",
                   IsRequired = true)]
        public long CommonSettingsMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the settings specific to this device (it is either receiver or transmitter).
        /// </summary>
        [DataMember]
        [ApiMember(Name = "SettingsMark",
                   Description =
                       "Mark for the settings specific to transmitters or receivers. This value is incremented each time the corresponding settings change.",
                   IsRequired = true)]
        public long SettingsMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the statistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "StatisticsMark",
                   Description =
                       "Mark for the statistics specific to transmitter or receiver units. This value is incremented each time the corresponding information changes.",
                   IsRequired = true)]
        public long StatisticsMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the user accounts.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UserAccountMark",
                   Description = "Mark for the user accounts. This value is incremented each time the corresponding data changes.",
                   IsRequired = true)]
        public long UserAccountMark { get; set; }

        /// <summary>
        /// Gets/Sets the mark for the EDID settings.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "EdidSettingsMark",
                   Description =
                       "Mark for the EDID settings. This value is incremented each time the corresponding settings change.",
                   IsRequired = true)]
        public long EdidSettingsMark { get; set; }

        /// <summary>
        /// Gets/Sets the UTC time of the unit when it created the context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UtcTime",
                   Description = "Time of the unit when it created the current context.",
                   IsRequired = true)]
        public SystemTime UtcTime { get; set; }
        
        /// <summary>
        /// Gets/Sets the time zone information of the unit when it created the context.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "UtcOffset",
                   Description = "Time zone information of the unit when it created the current context.",
                   IsRequired = true)]
        public TimeSpan UtcOffset { get; set; }

        /// <summary>
        /// Gets/Sets the UTC daylight saving time flag.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsDaylightSavingTime",
                   Description = "Indicates whether daylight saving time was used when the current context was created.",
                   IsRequired = true)]
        public bool IsDaylightSavingTime { get; set; }

        /// <summary>
        /// Gets/Sets the admin flag.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "IsAdminPresent",
                   Description = "Indicates whether at least one non-default user (admin) is configured.",
                   IsRequired = true)]
        public bool IsAdminPresent { get; set; }

        /// <summary>
        /// Gets/Sets a mark for a pending reboot.
        /// </summary>
        [DataMember(IsRequired = false)]
        [ApiMember(Name = "IsRebootPending",
                   Description = "Indicates whether a reboot is pending.",
                   IsRequired = true)]
        public bool IsRebootPending { get; set; }

        #region Operators and methods

        /// <summary>
        /// Equality operator override.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>True if the objects are the same, else false.</returns>
        public static bool operator ==(General left, General right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (left is null || right is null)
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Not Equal operator override.
        /// </summary>
        /// <param name="left">Left operand.</param>
        /// <param name="right">Right operand.</param>
        /// <returns>False if the objects are the same, else true.</returns>
        public static bool operator !=(General left, General right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Equals override.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as General);
        }

        /// <summary>
        /// Determines if both objects are equal.
        /// </summary>
        /// <param name="other">Object to compare.</param>
        /// <returns>True if the object is equal, else false.</returns>
        public bool Equals(General other)
        {
            if (other is null)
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
            // Every mark takes part in equality. Two contexts with the same content but any
            // different mark, including BootMark after a reboot, therefore compare unequal.
            return
                (BootMark == other.BootMark) && (CommonInfoMark == other.CommonInfoMark) &&
                (InfoMark == other.InfoMark) && (CommonSettingsMark == other.CommonSettingsMark) &&
                (SettingsMark == other.SettingsMark) && (StatisticsMark == other.StatisticsMark) &&
                (UserAccountMark == other.UserAccountMark) && (EdidSettingsMark == other.EdidSettingsMark) &&
                (UtcTime == other.UtcTime) && (UtcOffset == other.UtcOffset) &&
                (IsDaylightSavingTime == other.IsDaylightSavingTime) &&
                (IsAdminPresent == other.IsAdminPresent) && (IsRebootPending == other.IsRebootPending);
        }

        /// <summary>
        /// Returns a hash code of the object.
        /// </summary>
        /// <returns>Returns a hash code of the object.</returns>
        public override int GetHashCode()
        {
            // Overflow is fine, just wrap
            // ReSharper disable NonReadonlyMemberInGetHashCode
            var hash = BootMark.GetHashCode();
            // Each long mark is folded into an int by its own GetHashCode before the two-bit
            // rotation and the addition. Overflow wraps.
            hash = ((hash << 2) | (hash >> (32 - 2))) + CommonInfoMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + InfoMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + CommonSettingsMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + SettingsMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + StatisticsMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + UserAccountMark.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + EdidSettingsMark.GetHashCode();
            // A null UtcTime contributes 0, which matches Equals treating two nulls as equal.
            hash = ((hash << 2) | (hash >> (32 - 2))) + (UtcTime?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> (32 - 2))) + UtcOffset.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + IsDaylightSavingTime.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + IsAdminPresent.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + IsRebootPending.GetHashCode();
            return hash;
        }

        #endregion Operators and methods

        #region ICloneable Members
        /// <summary>
        /// Explicit deep copy obj to the supplied ref General object
        /// </summary>
        /// <param name="obj">Supplied General object reference to be copied to.</param>
        /// <returns>Returns a deep copied General object.</returns>
        public General DeepClone(General obj)
        {
            // The marks are value types, so copying them is enough. Every member that Equals
            // compares is copied, so the clone equals the source.
            obj.BootMark = BootMark;
            obj.CommonInfoMark = CommonInfoMark;
            obj.InfoMark = InfoMark;
            obj.CommonSettingsMark = CommonSettingsMark;
            obj.SettingsMark = SettingsMark;
            obj.StatisticsMark = StatisticsMark;
            obj.EdidSettingsMark = EdidSettingsMark;
            obj.UserAccountMark = UserAccountMark;
            // SystemTime is cloned and not shared, so changing the copy's time does not change the
            // source. A null time stays null.
            obj.UtcTime = (UtcTime?.DeepClone() as SystemTime);
            obj.UtcOffset = UtcOffset;
            obj.IsDaylightSavingTime = IsDaylightSavingTime;
            obj.IsAdminPresent = IsAdminPresent;
            obj.IsRebootPending = IsRebootPending;
            return obj;
        }

        /// <summary>
        /// Creates and returns a deep copy of the object.
        /// </summary>
        /// <returns>Returns a deep copy of the object.</returns>
        public virtual Object DeepClone()
        {
            // The new General already holds a default UtcTime, which is replaced by a clone of
            // this time or by null.
            return DeepClone(new General());
        }

        #endregion ICloneable Members
    }
}
