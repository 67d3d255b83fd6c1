using System;

namespace Solnerel.Rx;

/// <summary>
/// Represents the state of a given connection.
/// </summary>
public class ConnectionStateData : IEquatable<ConnectionStateData>
{
    /// <param name="id">Source name as it is in kvmOverIp.cfg.</param>
    /// <param name="name">Pretty name as it is in kvmOverIp.cfg.</param>
    /// <param name="isGuest">Current connection's access level. If true,
    /// this client cannot control the device via mouse or keyboard.</param>
    public ConnectionStateData(string id, string name, Types.ConnectionMapping mapping, bool isGuest)
    {
        Id = id;
        Name = name;
        Mapping = mapping;
        IsGuest = isGuest;
    }

    public string Id { get; }
    public string Name { get; }
    public Types.ConnectionMapping Mapping { get; }
    public bool IsGuest { get; }

    public static bool operator ==(ConnectionStateData left, ConnectionStateData right)
    {
        // Two nulls compare equal here. Only reference checks run before Equals, so this operator
        // never calls itself.
        if (ReferenceEquals(left, right))
            return true;
        if (left is null || right is null)
            return false;
        return left.Equals(right);
    }

    public static bool operator !=(ConnectionStateData left, ConnectionStateData right) =>
        !(left == right);

    /// <summary>
    /// Any object that is not a ConnectionStateData becomes null and compares unequal.
    /// </summary>
    public override bool Equals(object? obj) => Equals(obj as ConnectionStateData);

    public bool Equals(ConnectionStateData? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        // Instances of a derived type never equal a base instance, which keeps equality symmetric.
        if (GetType() != other.GetType())
            return false;
        return
            Id == other.Id &&
            IsGuest == other.IsGuest &&
            Name == other.Name &&
            Mapping == other.Mapping;
    }

    public override int GetHashCode()
    {
        // Each step shifts the running hash left by two, ORs back its top bits and adds the next
        // field, so field order affects the result. Null fields add zero.
        var hash = IsGuest.GetHashCode();
        hash = ((hash << 2) | (hash >> (32 - 2))) + (Id?.GetHashCode() ?? 0);
        hash = ((hash << 2) | (hash >> (32 - 2))) + (Name?.GetHashCode() ?? 0);
        hash = ((hash << 2) | (hash >> (32 - 2))) + (Mapping?.GetHashCode() ?? 0);
        return hash;
    }
}
