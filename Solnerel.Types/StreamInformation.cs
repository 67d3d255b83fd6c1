namespace Solnerel.Types;

using System;
using System.Runtime.Serialization;
using ServiceStack;

/// <summary>
/// Contains information about a stream of a transmitter.
/// </summary>
[DataContract]
[Api(Description = "Information about a stream of a transmitter.")]
[Serializable]
public class StreamInformation : IEquatable<StreamInformation>, IDeepCloneable
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StreamInformation"/> class.
    /// </summary>
    public StreamInformation()
    {
    }

    /// <summary>
    /// Gets or sets port index.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "PortIndex", Description = "Index (0-based) of the input port used to create the stream.", IsRequired = true)]
    public int PortIndex { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this object is present.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IsPresent", Description = "Indicates whether the stream is present (true) or missing (false).", IsRequired = true)]
    public bool IsPresent { get; set; }

    /// <summary>
    /// Gets or sets multicast url.
    /// </summary>
    [DataMember(IsRequired = false)]
    [ApiMember(Name = "MulticastUrl", Description = "Multicast url.", IsRequired = false)]
    public string MulticastUrl { get; set; }

    /// <summary>
    /// Null operands are handled here, so Equals only ever runs on a non-null left side.
    /// </summary>
    public static bool operator ==(StreamInformation left, StreamInformation right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left is null || right is null) return false;

        return left.Equals(right);
    }

    public static bool operator !=(StreamInformation left, StreamInformation right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        return this.Equals(obj as StreamInformation);
    }

    /// <inheritdoc />
    public bool Equals(StreamInformation other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Instances of different runtime types are never equal, even when every field matches.
        if (this.GetType() != other.GetType()) return false;

        // All three members take part, so a missing stream and a present stream on the same port
        // are distinct. Two null MulticastUrl values compare equal.
        return this.PortIndex == other.PortIndex &&
               this.IsPresent == other.IsPresent &&
               this.MulticastUrl == other.MulticastUrl;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Each step shifts the running hash two bits left, ORs in the value shifted 30 right, and
        // adds the next field. For PortIndex 1 with IsPresent true, the result is (1 << 2) + 1 = 5
        // before the URL is mixed in.
        int hash = this.PortIndex.GetHashCode();

        hash = ((hash << 2) | (hash >> 30)) + this.IsPresent.GetHashCode();
        // A null MulticastUrl makes the lifted sum null, so the hash becomes 0 whatever the port
        // and presence are.
        hash = (((hash << 2) | (hash >> 30)) + this.MulticastUrl?.GetHashCode()) ?? 0;

        return hash;
    }

    /// <inheritdoc />
    public virtual object DeepClone()
    {
        // The fresh instance is filled by the overload below, which copies every member, including
        // the URL reference.
        return this.DeepClone(new StreamInformation());
    }

    /// <summary>
    ///     Copies the values of this instance into the given instance.
    /// </summary>
    /// <returns>The given instance.</returns>
    public StreamInformation DeepClone(StreamInformation obj)
    {
        obj.PortIndex = this.PortIndex;
        obj.IsPresent = this.IsPresent;
        obj.MulticastUrl = this.MulticastUrl;
        return obj;
    }
}
