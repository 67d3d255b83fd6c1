/*
 * Holds the serializable data types that describe a unit's context revision marks, its input
 * ports, the audio/video counters of its inputs and outputs, and attached USB devices; the
 * attributes expose them to DataContract serialization and ServiceStack API metadata. Every type
 * follows the same pattern: == and != route through a typed Equals that compares members one by
 * one, and GetHashCode folds the same members with a shift-and-add step so that equal instances
 * hash alike. Cloning is split in two: the parameterless DeepClone creates a fresh instance and
 * the typed DeepClone(T) fills it, cloning nested objects. The statistics containers render
 * indented text and pipe-separated rows by asking their Video and Audio parts for theirs.
 */
namespace Solnerel.Types
{
    /// <summary>
    /// Information about the device context and the revision mark of each part of the context.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Information about the device context and the revision mark of each part of the context.")]
    public class General : System.IEquatable<General>, IDeepCloneable
    {
        /// <summary>
        /// Gives a new instance a non-null UtcTime and a zero offset; every mark counter starts at
        /// 0 and every flag at false.
        /// </summary>
        public General()
        {
            UtcTime = Solnerel.Types.SystemTime.Default;

            UtcOffset = System.TimeSpan.Zero;

        }

        /// <summary>
        /// Mark for the boot of the unit. This value is incremented each time the device boots.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "BootMark", Description = @"Mark for the boot of the unit. This value is incremented each time the device boots.", IsRequired = true)]
        public long BootMark
        {
            // The mark counters are plain storage. Nothing in these types increments them, so they
            // hold whatever value the producer of the context assigns.
            get;

            set;
        }

        /// <summary>
        /// Mark for the information common to both transmitters and receivers. This value is incremented each time the corresponding information changes.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "CommonInfoMark", Description = @"Mark for the information common to both transmitters and receivers. This value is incremented each time the corresponding information changes.", IsRequired = true)]
        public long CommonInfoMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the information specific to transmitters or receivers. This value is incremented each time the corresponding information changes.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "InfoMark", Description = @"Mark for the information specific to transmitters or receivers. This value is incremented each time the corresponding information changes.", IsRequired = true)]
        public long InfoMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the settings common to both transmitter and receiver units. This value is incremented each time the corresponding settings change.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "CommonSettingsMark", Description = @"Mark for the settings common to both transmitter and receiver units. This value is incremented each time the corresponding settings change.", IsRequired = true)]
        public long CommonSettingsMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the settings specific to transmitters or receivers. This value is incremented each time the corresponding settings change.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "SettingsMark", Description = @"Mark for the settings specific to transmitters or receivers. This value is incremented each time the corresponding settings change.", IsRequired = true)]
        public long SettingsMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the statistics specific to transmitter or receiver units. This value is incremented each time the corresponding information changes.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "StatisticsMark", Description = @"Mark for the statistics specific to transmitter or receiver units. This value is incremented each time the corresponding information changes.", IsRequired = true)]
        public long StatisticsMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the user accounts. This value is incremented each time the corresponding data changes.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "UserAccountMark", Description = @"Mark for the user accounts. This value is incremented each time the corresponding data changes.", IsRequired = true)]
        public long UserAccountMark
        {
            get;

            set;
        }

        /// <summary>
        /// Mark for the EDID settings. This value is incremented each time the corresponding settings change.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "EdidSettingsMark", Description = @"Mark for the EDID settings. This value is incremented each time the corresponding settings change.", IsRequired = true)]
        public long EdidSettingsMark
        {
            get;

            set;
        }

        /// <summary>
        /// Time of the unit when it created the current context.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "UtcTime", Description = @"Time of the unit when it created the current context.", IsRequired = true)]
        public Solnerel.Types.SystemTime UtcTime
        {
            // Reference-typed and settable to null; Equals, GetHashCode and DeepClone below each
            // handle a null UtcTime without throwing.
            get;

            set;
        }

        /// <summary>
        /// Time zone information of the unit when it created the current context.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "UtcOffset", Description = @"Time zone information of the unit when it created the current context.", IsRequired = true)]
        public System.TimeSpan UtcOffset
        {
            get;

            set;
        }

        /// <summary>
        /// Indicates whether daylight saving time was used when the current context was created.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "IsDaylightSavingTime", Description = @"Indicates whether daylight saving time was used when the current context was created.", IsRequired = true)]
        public bool IsDaylightSavingTime
        {
            get;

            set;
        }

        /// <summary>
        /// Indicates whether at least one non-default user (admin) is configured.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "IsAdminPresent", Description = @"Indicates whether at least one non-default user (admin) is configured.", IsRequired = true)]
        public bool IsAdminPresent
        {
            get;

            set;
        }

        /// <summary>
        /// Indicates whether a reboot is pending.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        [ServiceStack.ApiMember(Name = "IsRebootPending", Description = @"Indicates whether a reboot is pending.", IsRequired = true)]
        public bool IsRebootPending
        {
            get;

            set;
        }

        /// <summary>
        /// Indicates whether time is synchronizeded with an NTP server.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        [ServiceStack.ApiMember(Name = "IsNTPSynchronized", Description = @"Indicates whether time is synchronizeded with an NTP server.", IsRequired = false)]
        public bool IsNtpSynchronized
        {
            get;

            set;
        }

        /// <summary>
        /// Indicates whether daylight saving time is applicable at one time of the year in the current time zone.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        [ServiceStack.ApiMember(Name = "IsDaylightSavingTimeApplicable", Description = @"Indicates whether daylight saving time is applicable at one time of the year in the current time zone.", IsRequired = true)]
        public bool IsDaylightSavingTimeApplicable
        {
            get;

            set;
        }

        /// <summary>
        /// The reference check comes first, so two nulls or the same instance give true without a
        /// call. Exactly one null gives false, and only then is the member-by-member Equals
        /// reached.
        /// </summary>
        public static bool operator == (General left, General right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (General left, General right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The 'as' cast yields null for any object that is not a General, and the typed overload
        /// turns that null into false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as General);
        }

        public bool Equals(General other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Exact type match is required, so a subclass instance never equals a base instance
            // even when all fifteen members match; this keeps a.Equals(b) and b.Equals(a) in
            // agreement.
            if (GetType() != other.GetType())
                return false;

            // Compares the same fifteen members that GetHashCode folds in. UtcTime is compared
            // with == and every other member is a value type. The && chain stops at the first
            // difference.
            return BootMark == other.BootMark
                && CommonInfoMark == other.CommonInfoMark
                && InfoMark == other.InfoMark
                && CommonSettingsMark == other.CommonSettingsMark
                && SettingsMark == other.SettingsMark
                && StatisticsMark == other.StatisticsMark
                && UserAccountMark == other.UserAccountMark
                && EdidSettingsMark == other.EdidSettingsMark
                && UtcTime == other.UtcTime
                && UtcOffset == other.UtcOffset
                && IsDaylightSavingTime == other.IsDaylightSavingTime
                && IsNtpSynchronized == other.IsNtpSynchronized
                && IsAdminPresent == other.IsAdminPresent
                && IsRebootPending == other.IsRebootPending
                && IsDaylightSavingTimeApplicable == other.IsDaylightSavingTimeApplicable;
        }

        public override int GetHashCode()
        {
            // The hash is seeded with BootMark's hash; for a long such as 1 that is 1.
            int hash = BootMark.GetHashCode();
            const int bitsToRotateBy = 2;
            // Each step shifts the running hash left by two, ORs in its top two bits moved down by
            // 30, and then adds the next member's hash, so member order matters. With BootMark 1
            // and CommonInfoMark 2: 1 becomes 4, and 4 + 2 = 6. Swapping the two values gives 8 +
            // 1 = 9. Additions that overflow wrap around in an unchecked context.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + CommonInfoMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + InfoMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + CommonSettingsMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + SettingsMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + StatisticsMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + UserAccountMark.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + EdidSettingsMark.GetHashCode();
            // A null UtcTime adds 0 here, which matches Equals treating two null times as equal.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + (UtcTime?.GetHashCode() ?? 0);
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + UtcOffset.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsDaylightSavingTime.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsNtpSynchronized.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsAdminPresent.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsRebootPending.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsDaylightSavingTimeApplicable.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Copies every member into the supplied instance and returns that same instance, so obj
        /// must not be null. All of obj's previous values are overwritten, and the order of the
        /// assignments does not matter.
        /// </summary>
        public General DeepClone(General obj)
        {
            obj.BootMark = BootMark;

            obj.CommonInfoMark = CommonInfoMark;

            obj.InfoMark = InfoMark;

            obj.CommonSettingsMark = CommonSettingsMark;

            obj.SettingsMark = SettingsMark;

            obj.StatisticsMark = StatisticsMark;

            obj.EdidSettingsMark = EdidSettingsMark;

            obj.UserAccountMark = UserAccountMark;

            // The time is cloned rather than shared, so later changes to the copy's UtcTime do not
            // reach this instance. A null UtcTime stays null.
            obj.UtcTime = UtcTime?.DeepClone() as Solnerel.Types.SystemTime;

            obj.UtcOffset = UtcOffset;

            obj.IsDaylightSavingTime = IsDaylightSavingTime;

            obj.IsNtpSynchronized = IsNtpSynchronized;

            obj.IsAdminPresent = IsAdminPresent;

            obj.IsRebootPending = IsRebootPending;

            obj.IsDaylightSavingTimeApplicable = IsDaylightSavingTimeApplicable;
            return obj;
        }

        /// <summary>
        /// The constructor's default UtcTime is created and then immediately replaced by the clone
        /// made in the typed overload.
        /// </summary>
        public virtual object DeepClone()
        {
            var result = new Solnerel.Types.General();
            DeepClone( result);
            return result;
        }
    }

    /// <summary>
    /// Information about an input port.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Information about an input port.")]
    public class InputInformation : System.IEquatable<InputInformation>, IDeepCloneable
    {
        /// <summary>
        /// Types of signals this input supports.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "AVSupport", Description = @"Types of signals this input supports.", IsRequired = true)]
        [ServiceStack.ApiAllowableValues("AVSupport", typeof(Solnerel.Types.AVCombination))]
        public Solnerel.Types.AVCombination AVSupport
        {
            // Defaults to audio and video. This flag set also decides which of the Audio and Video
            // members take part in equality and hashing below.
            get;

            set;
        } = Solnerel.Types.AVCombination.AudioAndVideo;

        /// <summary>
        /// Indicates whether a cable is connected at the input.
        /// </summary>
        [System.Runtime.Serialization.DataMember(IsRequired=false)]
        [ServiceStack.ApiMember(Name = "IsConnected", Description = @"Indicates whether a cable is connected at the input.", IsRequired = false)]
        public bool IsConnected
        {
            // A freshly constructed instance reports a connected cable until the flag is set
            // otherwise.
            get;

            set;
        } = true;
        /// <summary>
        /// The property initializers supply the defaults; Audio and Video start out null.
        /// </summary>
        public InputInformation()
        {
        }

        /// <summary>
        /// Index (0-based) of the input port.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Index (0-based) of the input port.", Description = "PortIndex", IsRequired = true)]
        public int PortIndex
        {
            get;

            set;
        }

        /// <summary>
        /// Information about the audio signal of this input port.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Audio", Description = @"Information about the audio signal of this input port.", IsRequired = true)]
        public AudioInputInformation Audio
        {
            // May be null. It is consulted in Equals and GetHashCode only while AVSupport carries
            // the Audio flag.
            get;

            set;
        }


        /// <summary>
        /// Information about the video signal of this input port.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Video", Description = @"Information about the video signal of this input port.", IsRequired = true)]
        public VideoInputInformation Video
        {
            get;

            set;
        }

        public static bool operator == (InputInformation left, InputInformation right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (InputInformation left, InputInformation right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InputInformation);
        }

        public bool Equals(InputInformation other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // The three scalar members are checked first; a mismatch there ends the comparison
            // without touching the nested objects.
            var equals = PortIndex == other.PortIndex
                && AVSupport == other.AVSupport
                && IsConnected == other.IsConnected;
            // Video is compared only when AVSupport has the Video flag. For a port whose flags
            // include Audio but not Video, two instances with different Video objects are still
            // equal.
            if (equals && AVSupport.HasFlag(Solnerel.Types.AVCombination.Video))
            {
                equals = Video == other.Video;
            }
            // Runs only if every earlier check passed, so a false result from the Video comparison
            // is never overwritten here.
            if (equals && AVSupport.HasFlag(Solnerel.Types.AVCombination.Audio))
            {
                equals = Audio == other.Audio;
            }
            return equals;
        }

        public override int GetHashCode()
        {
            int hash = PortIndex.GetHashCode();
            const int bitsToRotateBy = 2;
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + AVSupport.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + IsConnected.GetHashCode();
            // Mirrors Equals: Audio and Video add their hash only when their flag is set, and a
            // null part adds 0. Data that Equals ignores therefore cannot make two equal instances
            // hash differently.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + (AVSupport.HasFlag(Solnerel.Types.AVCombination.Audio) ? (Audio?.GetHashCode() ?? 0) : 0);
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + (AVSupport.HasFlag(Solnerel.Types.AVCombination.Video) ? (Video?.GetHashCode() ?? 0) : 0);
            return hash;
        }

        public virtual object DeepClone()
        {
            
            var result = new Solnerel.Types.InputInformation();

            DeepClone(result);
            return result;
        
        }

        /// <summary>
        /// Copies Audio and Video whatever AVSupport says, so data that Equals ignores is still
        /// carried into the clone. obj must not be null, and the same instance is returned.
        /// </summary>
        public InputInformation DeepClone(InputInformation obj)
        {
            obj.PortIndex = PortIndex;

            obj.AVSupport = AVSupport;

            obj.IsConnected = IsConnected;

            obj.Audio = Audio?.DeepClone() as Solnerel.Types.AudioInputInformation;

            obj.Video = Video?.DeepClone() as Solnerel.Types.VideoInputInformation;
            return obj;
            
        }
    }

    /// <summary>
    /// Audio/video statistics for an input.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Audio/video statistics for an input.")]
    public class InputStatistics : System.IEquatable<InputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Video statistics for this input.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Video", Description = @"Video statistics for this input.", IsRequired = true)]
        public VideoInputStatistics Video
        {
            // Starts as a fresh idle counter set rather than null, so a new container always has
            // both parts.
            get;

            set;
        } = VideoInputStatistics.Idle;

        /// <summary>
        /// Audio statistics for this input.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Audio", Description = @"Audio statistics for this input.", IsRequired = true)]
        public AudioInputStatistics Audio
        {
            get;

            set;
        } = AudioInputStatistics.Idle;
        public InputStatistics()
        {
        }

        /// <summary>
        /// Each read builds a new instance, so a caller may change the returned counters without
        /// affecting any other Idle value. Two Idle values are equal under Equals but are not the
        /// same reference.
        /// </summary>
        public static InputStatistics Idle
        {
            get
            {
                return new InputStatistics();
            }
        }

        public static bool operator == (InputStatistics left, InputStatistics right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (InputStatistics left, InputStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as InputStatistics);
        }

        public bool Equals(InputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Each part is compared with its own ==, which returns true for two nulls and false
            // when only one side is null.
            return Video == other.Video
                && Audio == other.Audio;
        }

        public override int GetHashCode()
        {
            // The hash starts at 0, so the first step contributes just Video's hash.
            int hash = 0;
            const int bitsToRotateBy = 2;
            // Video?.GetHashCode() is an int?. When Video is null the whole sum is null and ??
            // turns it into 0. Otherwise the rotated running hash plus Video's hash is kept.
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Video?.GetHashCode()) ?? 0;
            // The same lifted sum is used for Audio: a null Audio sets the result to 0 whatever
            // Video contributed.
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Audio?.GetHashCode()) ?? 0;
            return hash;
        }

        /// <summary>
        /// Each part is cloned through its own DeepClone, and a null part stays null in the copy.
        /// This differs from the CSV methods, which substitute Idle values.
        /// </summary>
        public InputStatistics DeepClone(InputStatistics obj)
        {
            obj.Video = Video?.DeepClone() as Solnerel.Types.VideoInputStatistics;

            obj.Audio = Audio?.DeepClone() as Solnerel.Types.AudioInputStatistics;
            return obj;
        }

        public virtual object DeepClone()
        {
            var result = new Solnerel.Types.InputStatistics();
            DeepClone( result);
            return result;
        }


        /// <summary>
        /// Writes a bracketed title and then each non-null part indented by four spaces. Replacing
        /// every newline with a newline plus four spaces keeps nested multi-line text aligned.
        /// Because the nested text ends in a newline, each part's last line holds only the indent.
        /// For example "[VideoInputStatistics]\n    Duration = 5 us\n" becomes "
        /// [VideoInputStatistics]\n        Duration = 5 us\n    ".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("[InputStatistics]");
            if (Video != null)
                sb.AppendLine("    " + Video.ToString().Replace("\n", "\n    "));
            if (Audio != null)
                sb.AppendLine("    " + Audio.ToString().Replace("\n", "\n    "));

            return sb.ToString();
        }

        /// <summary>
        /// A null part is replaced by an Idle instance, so the header always has the video columns,
        /// one separator, then the audio columns, whatever is null.
        /// </summary>
        internal string ToCsvHeaderString()
        {
            return (Video ?? VideoInputStatistics.Idle).ToCsvHeaderString() + "|" + (Audio ?? AudioInputStatistics.Idle).ToCsvHeaderString();
        }

        /// <summary>
        /// The same substitution applies to the data row, so a null part yields zero counters and
        /// the row keeps the header's column count.
        /// </summary>
        internal string ToCsvString()
        {
            return (Video ?? VideoInputStatistics.Idle).ToCsvString() + "|" + (Audio ?? AudioInputStatistics.Idle).ToCsvString();
        }
    }

    /// <summary>
    /// Audio/video statistics for an output.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Audio/video statistics for an output.")]
    public class OutputStatistics : System.IEquatable<OutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Video statistics for this output.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Video", Description = @"Video statistics for this output.", IsRequired = true)]
        public VideoOutputStatistics Video
        {
            get;

            // Like the input side, each part defaults to a new idle instance instead of null.
            set;
        } = VideoOutputStatistics.Idle;

        /// <summary>
        /// Audio statistics for this output.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Audio", Description = @"Audio statistics for this output.", IsRequired = true)]
        public AudioOutputStatistics Audio
        {
            get;

            set;
        } = AudioOutputStatistics.Idle;
        public OutputStatistics()
        {
        }

        /// <summary>
        /// Returns a new zeroed instance on every read; callers own what they get.
        /// </summary>
        public static OutputStatistics Idle
        {
            get
            {
                return new OutputStatistics();
            }
        }

        /// <summary>
        /// Both null or the same reference gives true, and exactly one null gives false, before the
        /// member comparison runs.
        /// </summary>
        public static bool operator == (OutputStatistics left, OutputStatistics right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (OutputStatistics left, OutputStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OutputStatistics);
        }

        public bool Equals(OutputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Equality rests only on the two parts, each compared with its own == so that null
            // pairs match.
            return Video == other.Video
                && Audio == other.Audio;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            const int bitsToRotateBy = 2;
            // As on the input side, a null Video makes the lifted sum null and the hash 0 at this
            // step.
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Video?.GetHashCode()) ?? 0;
            // A null Audio sets the final hash to 0 regardless of the Video step.
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Audio?.GetHashCode()) ?? 0;
            return hash;
        }

        public OutputStatistics DeepClone(OutputStatistics obj)
        {
            // Nested parts are cloned independently; nulls are copied as null.
            obj.Video = Video?.DeepClone() as Solnerel.Types.VideoOutputStatistics;

            obj.Audio = Audio?.DeepClone() as Solnerel.Types.AudioOutputStatistics;
            return obj;
        }

        public virtual object DeepClone()
        {
            var result = new Solnerel.Types.OutputStatistics();
            DeepClone( result);
            return result;
        }


        /// <summary>
        /// Uses the same four-space indentation scheme as the input container, so the two can be
        /// printed side by side in one report.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("[OutputStatistics]");
            if (Video != null)
                sb.AppendLine("    " + Video.ToString().Replace("\n", "\n    "));
            if (Audio != null)
                sb.AppendLine("    " + Audio.ToString().Replace("\n", "\n    "));

            return sb.ToString();
        }

        internal string ToCsvHeaderString()
        {
            return (Video ?? VideoOutputStatistics.Idle).ToCsvHeaderString() + "|" + (Audio ?? AudioOutputStatistics.Idle).ToCsvHeaderString();
        }

        internal string ToCsvString()
        {
            // Mirrors the header: video columns, a separator, then audio columns, with zeros for a
            // null part.
            return (Video ?? VideoOutputStatistics.Idle).ToCsvString() + "|" + (Audio ?? AudioOutputStatistics.Idle).ToCsvString();
        }
    }

    /// <summary>
    /// Statistics from a video input.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Statistics from a video input.")]
    public class VideoInputStatistics : System.IEquatable<VideoInputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// A new instance with all three counters at 0 on every read.
        /// </summary>
        public static VideoInputStatistics Idle
        {
            get
            {
                return new VideoInputStatistics();
            }
        }

        /// <summary>
        /// Total time in microseconds since the video encoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Duration", Description = @"Total time in microseconds since the video encoding was started.", IsRequired = true)]
        public ulong Duration
        {
            // Unsigned, so a negative duration cannot be stored; the unit is microseconds, as the
            // text and CSV header state.
            get;

            set;
        }

        /// <summary>
        /// Total number of frame encoded since the video encoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "FramesEncoded", Description = @"Total number of frame encoded since the video encoding was started.", IsRequired = true)]
        public ulong FramesEncoded
        {
            get;

            set;
        }

        /// <summary>
        /// Total number of bytes encoded since the video encoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "BytesEncoded", Description = @"Total number of bytes encoded since the video encoding was started.", IsRequired = true)]
        public ulong BytesEncoded
        {
            get;

            set;
        }

        public static bool operator == (VideoInputStatistics left, VideoInputStatistics right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (VideoInputStatistics left, VideoInputStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoInputStatistics);
        }

        public bool Equals(VideoInputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // All three counters must match; the type has no other state.
            return Duration == other.Duration
                && FramesEncoded == other.FramesEncoded
                && BytesEncoded == other.BytesEncoded;
        }

        public override int GetHashCode()
        {
            // Starting from 0 means the first rotation has no effect, and the hash after this step
            // is just Duration's folded 32-bit hash.
            int hash = 0;
            const int bitsToRotateBy = 2;
            // The ulong hash is folded to an int before the rotate-and-add step, so the hash is
            // not unique: different counters can collide.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Duration.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + FramesEncoded.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + BytesEncoded.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Only value members exist, so plain assignment gives an independent copy. obj must not be
        /// null and is returned.
        /// </summary>
        public VideoInputStatistics DeepClone(VideoInputStatistics obj)
        {
            obj.Duration = Duration;

            obj.FramesEncoded = FramesEncoded;

            obj.BytesEncoded = BytesEncoded;
            return obj;
        }

        public virtual object DeepClone()
        {
            var result = new Solnerel.Types.VideoInputStatistics();
            DeepClone( result);
            return result;
        }


        /// <summary>
        /// Each counter goes on its own indented line with its unit. A Duration of 1500000 prints
        /// as "    Duration = 1500000 us".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("[VideoInputStatistics]");
            
            sb.AppendLine(string.Format("    {0} = {1} us", "Duration", Duration));
            sb.AppendLine(string.Format("    {0} = {1} frames", "FramesEncoded", FramesEncoded));
            sb.AppendLine(string.Format("    {0} = {1} bytes", "BytesEncoded", BytesEncoded));
            return sb.ToString();
        }

        /// <summary>
        /// Four columns, the first being the label "Video", which the data row leaves empty.
        /// </summary>
        internal string ToCsvHeaderString()
        {
            return "Video|Duration (us)|FramesEncoded|BytesEncoded";
        }

        internal string ToCsvString()
        {
            // The leading separator leaves the first column blank so the values sit under their
            // headers. Duration 10, FramesEncoded 2 and BytesEncoded 300 give "|10|2|300" beneath
            // "Video|Duration (us)|FramesEncoded|BytesEncoded".
            return string.Format("|{0}|{1}|{2}", Duration, FramesEncoded, BytesEncoded);
        }
    }

    /// <summary>
    /// Statistics from a video output.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Statistics from a video output.")]
    public class VideoOutputStatistics : System.IEquatable<VideoOutputStatistics>, IDeepCloneable
    {
        /// <summary>
        /// A fresh instance with zeroed counters each time it is read.
        /// </summary>
        public static VideoOutputStatistics Idle
        {
            get
            {
                return new VideoOutputStatistics();
            }
        }

        /// <summary>
        /// Total time in microseconds since the video decoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Duration", Description = @"Total time in microseconds since the video decoding was started.", IsRequired = true)]
        public ulong Duration
        {
            // Microseconds since decoding started, held as an unsigned value.
            get;

            set;
        }

        /// <summary>
        /// Total number of frame decoded since the video decoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "FramesDecoded", Description = @"Total number of frame decoded since the video decoding was started.", IsRequired = true)]
        public ulong FramesDecoded
        {
            get;

            set;
        }

        /// <summary>
        /// Total number of bytes decoded since the video decoding was started.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "BytesDecoded", Description = @"Total number of bytes decoded since the video decoding was started.", IsRequired = true)]
        public ulong BytesDecoded
        {
            get;

            set;
        }

        public static bool operator == (VideoOutputStatistics left, VideoOutputStatistics right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (VideoOutputStatistics left, VideoOutputStatistics right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VideoOutputStatistics);
        }

        public bool Equals(VideoOutputStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // Compares the three decoding counters; any difference makes the instances unequal.
            return Duration == other.Duration
                && FramesDecoded == other.FramesDecoded
                && BytesDecoded == other.BytesDecoded;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            const int bitsToRotateBy = 2;
            // Seeded from 0, so after this line the hash equals Duration's folded hash.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Duration.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + FramesDecoded.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + BytesDecoded.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Three value assignments give a full copy into obj, which is also the return value.
        /// </summary>
        public VideoOutputStatistics DeepClone(VideoOutputStatistics obj)
        {
            obj.Duration = Duration;

            obj.FramesDecoded = FramesDecoded;

            obj.BytesDecoded = BytesDecoded;
            return obj;
        }

        public virtual object DeepClone()
        {
            var result = new Solnerel.Types.VideoOutputStatistics();
            DeepClone( result);
            return result;
        }


        /// <summary>
        /// Same layout as the input counters, but with the decoding names on the lines.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("[VideoOutputStatistics]");
            
            sb.AppendLine(string.Format("    {0} = {1} us", "Duration", Duration));
            sb.AppendLine(string.Format("    {0} = {1} frames", "FramesDecoded", FramesDecoded));
            sb.AppendLine(string.Format("    {0} = {1} bytes", "BytesDecoded", BytesDecoded));
            return sb.ToString();
        }

        internal string ToCsvHeaderString()
        {
            // The leading "Video" column has no value in the data row, matching the input-side
            // layout.
            return "Video|Duration (us)|FramesDecoded|BytesDecoded";
        }

        internal string ToCsvString()
        {
            // A blank first field, then the three counters. Duration 40, FramesDecoded 1 and
            // BytesDecoded 512 give "|40|1|512".
            return string.Format("|{0}|{1}|{2}", Duration, FramesDecoded, BytesDecoded);
        }
    }

    /// <summary>
    /// Information about a USB device.
    /// </summary>
    [System.Serializable()]
    [System.Runtime.Serialization.DataContract()]
    [ServiceStack.Api(@"Information about a USB device.")]
    [System.Runtime.Serialization.KnownType(typeof(Solnerel.Types.USBDeviceInfo))]
    public class USBDeviceInfoBase : System.IEquatable<USBDeviceInfoBase>, IDeepCloneable
    {
        /// <summary>
        /// The only way to set the members, since every setter is private and there is no
        /// parameterless constructor. Nothing is validated, so any of the three strings may be null
        /// or empty.
        /// </summary>
        public USBDeviceInfoBase(string serialNumber, string vendorName, string productName, uint deviceId, Solnerel.Types.USBDeviceType type, Solnerel.Types.USBDeviceClass @class)
        {
            this.SerialNumber = serialNumber;
    
            this.VendorName = vendorName;
    
            this.ProductName = productName;
    
            this.DeviceID = deviceId;
    
            this.Type = type;
    
            this.Class = @class;
    
        }
        /// <summary>
        /// Serial number of the USB device. Not all devices have a serial number.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "SerialNumber", Description = @"Serial number of the USB device. Not all devices have a serial number.", IsRequired = true)]
        public string SerialNumber
        {
            get;

            // A private setter keeps the value fixed for code outside the class once the
            // constructor has run.
            private set;
        }

        /// <summary>
        /// Name of the USB device vendor.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "VendorName", Description = @"Name of the USB device vendor.", IsRequired = true)]
        public string VendorName
        {
            get;

            private set;
        }

        /// <summary>
        /// Name of the USB device product.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "ProductName", Description = @"Name of the USB device product.", IsRequired = true)]
        public string ProductName
        {
            get;

            private set;
        }

        /// <summary>
        /// Device ID of the USB device. This value is a merge of the vendor ID and the product ID: [31..16] = VendorID, [15..0] = ProductID.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "DeviceID", Description = @"Device ID of the USB device. This value is a merge of the vendor ID and the product ID: [31..16] = VendorID, [15..0] = ProductID.", IsRequired = true)]
        public uint DeviceID
        {
            // Packs both IDs into one number: the vendor in bits 31..16 and the product in bits
            // 15..0. VendorID and ProductID below split it again.
            get;

            private set;
        }

        /// <summary>
        /// USB device type.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Type", Description = @"USB device type.", IsRequired = true)]
        [ServiceStack.ApiAllowableValues("Type", typeof(Solnerel.Types.USBDeviceType))]
        public Solnerel.Types.USBDeviceType Type
        {
            get;

            private set;
        }

        /// <summary>
        /// USB device class.
        /// </summary>
        [System.Runtime.Serialization.DataMember()]
        [ServiceStack.ApiMember(Name = "Class", Description = @"USB device class.", IsRequired = true)]
        [ServiceStack.ApiAllowableValues("Class", typeof(Solnerel.Types.USBDeviceClass))]
        public Solnerel.Types.USBDeviceClass Class
        {
            get;

            private set;
        }

        public static bool operator == (USBDeviceInfoBase left, USBDeviceInfoBase right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator != (USBDeviceInfoBase left, USBDeviceInfoBase right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as USBDeviceInfoBase);
        }

        public bool Equals(USBDeviceInfoBase other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            // String == compares contents ordinally, so two null serial numbers match, while a
            // null and an empty serial number do not.
            return SerialNumber == other.SerialNumber
                && VendorName == other.VendorName
                && ProductName == other.ProductName
                && DeviceID == other.DeviceID
                && Type == other.Type
                && Class == other.Class;
        }

        public override int GetHashCode()
        {
            // A null serial number seeds the hash with 0.
            int hash = SerialNumber?.GetHashCode() ?? 0;
            const int bitsToRotateBy = 2;
            // A null VendorName makes this lifted sum null and the ?? sets the running hash to 0;
            // the ProductName step behaves the same way.
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + VendorName?.GetHashCode()) ?? 0;
            hash = (((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + ProductName?.GetHashCode()) ?? 0;
            // The value-typed members always contribute through the normal rotate-and-add step.
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + DeviceID.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Type.GetHashCode();
            hash = ((hash << bitsToRotateBy) | (hash >> (32 - bitsToRotateBy))) + Class.GetHashCode();
            return hash;
        }



        public override string ToString()
        {
            // Null strings print as empty text. The IDs are printed in decimal and Class is
            // wrapped in brackets. For DeviceID 0x12340056 the text shows DeviceID=305397846,
            // VendorID=4660 and ProductID=86.
            return "SerialNumber=" + SerialNumber + ", VendorName=" + VendorName + ", ProductName=" + ProductName
                 + ", " + string.Format("{0}={1}, ", "DeviceID", DeviceID)
                 + string.Format("{0}={1}, ", "VendorID", VendorID)
                 + string.Format("{0}={1}, ", "ProductID", ProductID)
                 + string.Format("{0}={1}, ", "Type", Type)
                 + string.Format("{0}=[{1}]", "Class", Class)
;
        }


        public virtual object DeepClone()
        {
            // Goes through the constructor because the setters are private. The strings are reused
            // rather than copied, which is harmless because .NET strings are immutable.
            return new Solnerel.Types.USBDeviceInfoBase(SerialNumber, VendorName, ProductName, DeviceID, Type, Class);
            
        }
        public uint VendorID
        {
            get
            {
                // Takes the upper half of DeviceID: 0x12340056 shifted right by 16 is 0x1234.
                return (DeviceID >> 16) & 0xFFFFU;
            }
        }
        
        public uint ProductID
        {
            get
            {
                // Keeps the lower 16 bits: 0x12340056 masked gives 0x0056.
                return DeviceID & 0xFFFFU;
            }
        }
        public string GeneratedID
        {
            // Both IDs are written as four uppercase hex digits, padded with zeros. With serial
            // "A1" and DeviceID 0x12340056 the result is "A1_1234_0056"; without a usable serial
            // it is "1234_0056".
            get
            {
                if (IsGeneratedIDUnique)
                {
                    // Serial Number is part of ID because there could 
                    // be more that one USB device for every combination
                    // of Vendor ID and Product ID.
                    return string.Format("{0}_{1}_{2:X4}",
                        SerialNumber, VendorID.ToString("X4"), ProductID);
                }

                return string.Format("{0}_{1:X4}",
                    VendorID.ToString("X4"), ProductID);
            }
        }
        public bool IsGeneratedIDUnique
        {
            get
            {
                // Returns false for null, empty or whitespace-only serial numbers. Such devices
                // fall back to the vendor/product form, so two identical models without serials
                // get the same GeneratedID.
                return !string.IsNullOrWhiteSpace(SerialNumber);
            }
        }
    }
}
