namespace Solnerel.Tx;

/// <summary>
/// The video capture parameters for the XDisplayOutputController.
/// </summary>
public class VideoCaptureParameters : IEquatable<VideoCaptureParameters>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoCaptureParameters"/> class.
    /// </summary>
    /// <param name="alwaysUseThumbnailFromCapture">
    /// A value indicating whether to signal the display to always use the thumbnail from the capture.
    /// </param>
    public VideoCaptureParameters(bool alwaysUseThumbnailFromCapture)
    {
        AlwaysUseThumbnailFromCapture = alwaysUseThumbnailFromCapture;
    }

    /// <summary>
    /// Gets a value indicating whether to signal the display to always use the thumbnail from the capture.
    /// </summary>
    public bool AlwaysUseThumbnailFromCapture { get; }

    /// <inheritdoc />
    public static bool operator ==(VideoCaptureParameters left, VideoCaptureParameters right)
    {
        // Also covers both operands being null, which counts as equal.
        if (ReferenceEquals(left, right))
        {
            return true;
        }

        // Exactly one operand is null here; returning early keeps Equals from being called on a
        // null left operand.
        if (left is null || right is null)
        {
            return false;
        }

        return left.Equals(right);
    }

    /// <inheritdoc />
    public static bool operator !=(VideoCaptureParameters left, VideoCaptureParameters right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as VideoCaptureParameters);
    }

    /// <inheritdoc />
    public bool Equals(VideoCaptureParameters? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Instances of different runtime types are never equal, even with the same flag.
        if (GetType() != other.GetType())
        {
            return false;
        }

        return AlwaysUseThumbnailFromCapture == other.AlwaysUseThumbnailFromCapture;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes only the flag Equals compares, so equal instances share a hash code.
        var hashCode = AlwaysUseThumbnailFromCapture.GetHashCode();

        return hashCode;
    }
}
