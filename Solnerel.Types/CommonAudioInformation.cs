namespace Solnerel.Types;

using System;
using System.Runtime.Serialization;
using ServiceStack;

/// <summary>
/// Contains audio information common to a receiver and a transmitter.
/// </summary>
[DataContract]
[Api(Description = "Audio information common to a receiver and a transmitter.")]
[Serializable]
public abstract class CommonAudioInformation : IEquatable<CommonAudioInformation>, IDeepCloneable
{
    /// <summary>
    /// Gets or sets audio signal type.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "AudioSignalType", Description = "Type of audio output at this port - either digital or analog.", IsRequired = true)]
    [ApiAllowableValues("AudioSignalType", typeof(AudioSignalType))]
    public AudioSignalType AudioSignalType { get; set; } = AudioSignalType.Digital;

    /// <summary>
    /// Gets or sets the minimum audio gain.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "MinGain", Description = "Minimum audio gain.", IsRequired = true)]
    public int MinGain { get; set; }

    /// <summary>
    /// Gets or sets the maximum audio gain.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "MaxGain", Description = "Maximum audio gain.", IsRequired = true)]
    public int MaxGain { get; set; }

    /// <summary>
    /// Gets or sets the current audio gain.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "CurrentGain", Description = "Current audio gain.", IsRequired = true)]
    public int CurrentGain { get; set; }

    /// <summary>
    /// Gets or sets the minimum audio gain in Db.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "MinGainInDb", Description = "Minimum audio gain in Db.", IsRequired = true)]
    public double MinGainInDb { get; set; }

    /// <summary>
    /// Gets or sets the maximum audio gain in Db.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "MaxGainInDb", Description = "Maximum audio gain in Db.", IsRequired = true)]
    public double MaxGainInDb { get; set; }

    /// <summary>
    /// Gets or sets the current audio gain in Db.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "CurrentGainInDb", Description = "Current audio gain in Db.", IsRequired = true)]
    public double CurrentGainInDb { get; set; }

    /// <summary>
    /// Gets or sets whether the audio is muted.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "Mute", Description = "Indicates whether audio is muted.", IsRequired = true)]
    public bool Mute { get; set; }

    /// <summary>
    /// Gets or sets whether the audio gain is adjustable.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IsGainAdjustable", Description = "Indicates whether the audio gain is adjustable.", IsRequired = true)]
    public bool IsGainAdjustable { get; set; }

    /// <summary>
    /// Subclasses create their own concrete instance and can pass it to
    /// DeepClone(CommonAudioInformation) to copy these shared members.
    /// </summary>
    public abstract object DeepClone();

    /// <summary>
    /// Null handling lives here, so Equals is only reached with a non-null left operand.
    /// </summary>
    public static bool operator == (CommonAudioInformation left, CommonAudioInformation right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left is null || right is null) return false;

        return left.Equals(right);
    }

    public static bool operator != (CommonAudioInformation left, CommonAudioInformation right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        return this.Equals(obj as CommonAudioInformation);
    }

    /// <inheritdoc />
    public bool Equals(CommonAudioInformation other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Derived types compare only with their own type, so a receiver and a transmitter with
        // identical audio settings are never equal.
        if (this.GetType() != other.GetType()) return false;

        // The signal type and adjustability are always compared, and the gain fields are compared
        // only when these match.
        bool equals = this.AudioSignalType == other.AudioSignalType;
        if (equals)
        {
            equals = this.IsGainAdjustable == other.IsGainAdjustable;
        }

        // When the gain is not adjustable, gains, dB values and Mute are ignored. Two fixed-gain
        // objects that differ only in CurrentGain or Mute are therefore equal.
        if (equals && this.IsGainAdjustable)
        {
            equals = this.MinGain == other.MinGain &&
                     this.MaxGain == other.MaxGain &&
                     this.CurrentGain == other.CurrentGain &&
                     Math.Abs(this.MinGainInDb - other.MinGainInDb) <= 0.00001d &&
                     Math.Abs(this.MaxGainInDb - other.MaxGainInDb) <= 0.00001d &&
                     Math.Abs(this.CurrentGainInDb - other.CurrentGainInDb) <= 0.00001d &&
                     this.Mute == other.Mute;
        }

        return equals;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Each field is mixed in by shifting the running hash 2 bits left, ORing in the value
        // shifted 30 bits right, and adding the field's hash.
        int hash = this.AudioSignalType.GetHashCode();
        hash = ((hash << 2) | (hash >> 30)) + this.IsGainAdjustable.GetHashCode();

        // The same condition as in Equals keeps hashing in line with equality: fields skipped
        // there are skipped here, and so are the dB values, which Equals compares with a tolerance.
        if (this.IsGainAdjustable)
        {
            hash = ((hash << 2) | (hash >> 30)) + this.MinGain.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.MaxGain.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.CurrentGain.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Mute.GetHashCode();
        }

        return hash;
    }

    /// <summary>
    /// Copies the values of this instance into the given instance.
    /// </summary>
    /// <returns>The given instance.</returns>
    public CommonAudioInformation DeepClone(CommonAudioInformation obj)
    {
        // Every member is copied, including the ones Equals ignores when the gain is fixed, so the
        // copy keeps its full state.
        obj.AudioSignalType = this.AudioSignalType;
        obj.IsGainAdjustable = this.IsGainAdjustable;
        obj.MinGain = this.MinGain;
        obj.MaxGain = this.MaxGain;
        obj.CurrentGain = this.CurrentGain;
        obj.MinGainInDb = this.MinGainInDb;
        obj.MaxGainInDb = this.MaxGainInDb;
        obj.CurrentGainInDb = this.CurrentGainInDb;
        obj.Mute = this.Mute;
        return obj;
    }
}
