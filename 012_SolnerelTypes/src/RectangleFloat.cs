namespace Solnerel.Types
{
    using System.Runtime.Serialization;
    using System;
    using ServiceStack;

    /// <summary>
    /// Stores a set of four floating-point numbers that represent the
    /// edges of a rectangle.
    /// </summary>
    [DataContract]
    [Api("Rectangle in 2-dimensional space using floating point numbers.")]
    public class RectangleFloat : IEquatable<RectangleFloat>, IDeepCloneable
    {
        /// <summary>
        /// Same 1/65536 tolerance as PositionFloat and SizeFloat, applied to each edge separately.
        /// </summary>
        public static float DefaultTolerance { get; } = 1.0f / 65536;

        /// <summary>
        /// Shared instance with all edges zero; it has public setters and is never copied, so
        /// calling MakeEmpty or setting an edge on it changes it for every user.
        /// </summary>
        public static RectangleFloat Empty { get; } = new RectangleFloat();

        #region Members

        [DataMember]
        [ApiMember(Name = "Left", Description = "The left edge.", IsRequired = true)]
        public float Left { get; set; }

        [DataMember]
        [ApiMember(Name = "Top", Description = "The top edge.", IsRequired = true)]
        public float Top { get; set; }

        [DataMember]
        [ApiMember(Name = "Right", Description = "The right edge. Typically excluded from the region.", IsRequired = true)]
        public float Right { get; set; }

        [DataMember]
        [ApiMember(Name = "Bottom", Description = "The bottom edge. Typically excluded from the region.", IsRequired = true)]
        public float Bottom { get; set; }

        #endregion
        #region IEquatable
        public static bool operator ==(RectangleFloat left, RectangleFloat right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(RectangleFloat left, RectangleFloat right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current
        /// object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare with the current object.
        /// </param>
        /// <returns>
        /// true if the specified object is equal to the current
        /// object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Check for null and compare run-time types.
            return this.Equals(obj as RectangleFloat);
        }

        public bool Equals(RectangleFloat other)
        {
            return Equals(other, DefaultTolerance);
        }

        /// <summary>
        /// Every edge must be within the tolerance, so one edge off by 0.001 makes the rectangles
        /// unequal.
        /// </summary>
        public bool Equals(RectangleFloat other, float tolerance)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (this.GetType() != other.GetType())
            {
                return false;
            }

            // No ordering of the edges is enforced, so Left greater than Right compares like any
            // other values.
            return System.Math.Abs(Left - other.Left) < tolerance &&
                System.Math.Abs(Top - other.Top) < tolerance &&
                System.Math.Abs(Right - other.Right) < tolerance &&
                System.Math.Abs(Bottom - other.Bottom) < tolerance;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a
        /// hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Equals compares every edge with a tolerance, so no edge is hashed: rectangles that
            // compare equal hash alike.
            return 0;
        }

        public override string ToString()
        {
            return System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1}) - ({2}, {3})", Left, Top, Right, Bottom);
        }
        #endregion

        #region IDeepCloneable
        public virtual object DeepClone()
        {
            return new RectangleFloat()
            {
                Left = this.Left,
                Top = this.Top,
                Right = this.Right,
                Bottom = this.Bottom,
            };
        }
        #endregion

        public PositionFloat GetTopLeft() =>
            new PositionFloat() { X = this.Left, Y = this.Top };

        /// <summary>
        /// Plain edge differences, e.g. (10, 20) - (110, 70) gives 100 x 50; reversed edges yield
        /// negative sizes.
        /// </summary>
        public SizeFloat GetSize() =>
            new SizeFloat() { Width = this.Right - this.Left, Height = this.Bottom - this.Top };

        public void MakeEmpty()
        {
            Left = Top = Right = Bottom = 0.0F;
        }
    }
}
