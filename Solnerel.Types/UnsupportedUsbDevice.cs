/*
 * Holds one USB device as an address string and a bus identifier string, with value equality and
 * hashing based on those two strings alone. The optional timer is carried along by DeepClone and
 * released by Dispose, but it plays no part in equality. Either constructor may be used, and
 * nothing rejects null strings.
 */
namespace Solnerel.Types;

using System;
using System.Runtime.Serialization;
using System.Threading;
using ServiceStack;

/// <summary>
/// Represents USB device that cannot be connected because the number of devices has reached the maximum limit (Tx only).
/// </summary>
[DataContract]
[Api(Description = "USB device that cannot be connected because the number of devices has reached the maximum limit (Tx only).")]
[Serializable]
public class UnsupportedUsbDevice : IEquatable<UnsupportedUsbDevice>, IDeepCloneable, IDisposable
{
    public UnsupportedUsbDevice(string ipAddress, string busId)
    {
        this.IpAddress = ipAddress;
        this.BusId = busId;
    }

    public UnsupportedUsbDevice()
    {
    }

    /// <summary>
    /// Gets or sets ip address.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "IPAddress", Description = "IPv4 or IPv6 address in text form of the Rx where the device comes from.", IsRequired = true)]
    public string IpAddress { get; set; }

    /// <summary>
    /// Gets or sets bus id.
    /// </summary>
    [DataMember]
    [ApiMember(Name = "BusId", Description = "The  the bus identifier of the device, VK for virtual keyboard or VM for virtual mouse.", IsRequired = true)]
    public string BusId { get; set; }

    /// <summary>
    /// This property has no DataMember attribute, so data-contract serialization leaves it out;
    /// Equals and GetHashCode also ignore it.
    /// </summary>
    public Timer TimeoutTimer { get; set; }

    public static bool operator ==(UnsupportedUsbDevice left, UnsupportedUsbDevice right)
    {
        if (ReferenceEquals(left, right)) return true;
        if (left is null || right is null) return false;

        return left.Equals(right);
    }

    public static bool operator !=(UnsupportedUsbDevice left, UnsupportedUsbDevice right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        return this.Equals(obj as UnsupportedUsbDevice);
    }

    /// <inheritdoc />
    public bool Equals(UnsupportedUsbDevice other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Exact type match is required, so a derived instance never equals a base instance with
        // the same strings.
        if (this.GetType() != other.GetType()) return false;

        return this.IpAddress == other.IpAddress &&
               this.BusId == other.BusId;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // A null IpAddress contributes 0 to the hash.
        int hash = this.IpAddress?.GetHashCode() ?? 0;
        // If BusId is null, the lifted addition yields null and the whole hash becomes 0, dropping
        // the IpAddress part; two devices with equal strings still hash alike.
        hash = (((hash << 2) | (hash >> 30)) + this.BusId?.GetHashCode()) ?? 0;

        return hash;
    }

    /// <inheritdoc />
    public virtual object DeepClone()
    {
        return this.DeepClone(new UnsupportedUsbDevice());
    }

    /// <summary>
    ///     Copies the values of this instance into the given instance.
    /// </summary>
    /// <returns>The given instance.</returns>
    public UnsupportedUsbDevice DeepClone(UnsupportedUsbDevice obj)
    {
        obj.IpAddress = this.IpAddress;
        obj.BusId = this.BusId;
        // Only the reference is copied, so the clone and the source share one Timer, and disposing
        // either one disposes it for both.
        obj.TimeoutTimer = this.TimeoutTimer;
        return obj;
    }

    public void Dispose()
    {
        this.TimeoutTimer?.Dispose();
        // Clearing the reference makes a repeated Dispose call a no-op.
        this.TimeoutTimer = null;
    }
}
