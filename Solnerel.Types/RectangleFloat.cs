using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Rectangle in 2-dimensional space using floating point numbers.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Rectangle in 2-dimensional space using floating point numbers.")]
    public class RectangleFloat : IEquatable<RectangleFloat>, IDeepCloneable
    {
        #region Statics
        public static RectangleFloat Empty { get; } = new RectangleFloat();
        /// <summary>
        /// Two values differ only when a coordinate is off by at least this much; 1.5258789E-05 is
        /// 1/65536.
        /// </summary>
        public static float DefaultTolerance { get; } = 1.5258789E-05f;
        #endregion

        #region Constructor
        public RectangleFloat() { }
        #endregion

        /// <summary>
        /// The left edge.
        /// </summary>
        [ApiMember(Name = "Left", Description = "The left edge.", IsRequired = true)]
        [DataMember]
        public float Left { get; set; }

        /// <summary>
        /// The top edge.
        /// </summary>
        [ApiMember(Name = "Top", Description = "The top edge.", IsRequired = true)]
        [DataMember]
        public float Top { get; set; }

        /// <summary>
        /// The right edge. Typically excluded from the region. 
        /// </summary>
        [ApiMember(Name = "Right", Description = "The right edge. Typically excluded from the region.", IsRequired = true)]
        [DataMember]
        public float Right { get; set; }

        /// <summary>
        /// The bottom edge. Typically excluded from the region. 
        /// </summary>
        [ApiMember(Name = "Bottom", Description = "The bottom edge. Typically excluded from the region.", IsRequired = true)]
        [DataMember]
        public float Bottom { get; set; }

        #region Operators
        public static bool operator ==(RectangleFloat left, RectangleFloat right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            return left.Equals(right);
        }

        public static bool operator !=(RectangleFloat left, RectangleFloat right)
            => !(left == right);
        #endregion
        #region Inherited Overrides
        public override bool Equals(object obj) => Equals(obj as RectangleFloat);

        /// <summary>
        /// Uses a tolerance, so equality is not transitive: 0 equals 1e-5 and 1e-5 equals 2e-5, but
        /// 0 does not equal 2e-5.
        /// </summary>
        public bool Equals(RectangleFloat other) => Equals(other, DefaultTolerance);
        public bool Equals(RectangleFloat other, float tolerance)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // A derived type never equals its base type, even with the same edges.
            if (GetType() != other.GetType())
                return false;
            return  Math.Abs(Left - other.Left) < tolerance &&
                    Math.Abs(Top - other.Top) < tolerance &&
                    Math.Abs(Right - other.Right) < tolerance &&
                    Math.Abs(Bottom - other.Bottom) < tolerance;
        }

        /// <summary>
        /// Equals compares every edge with a tolerance, so no edge is hashed: rectangles that
        /// compare equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
        #endregion
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}) - ({2}, {3})", Left, Top, Right, Bottom);
        }
        #region IDeepCloneable<T>
        /// <summary>
        /// Copies every edge; a derived class must override this to copy its own fields.
        /// </summary>
        public virtual object DeepClone()
        {
            return new RectangleFloat
            {
                Left = Left,
                Top = Top,
                Right = Right,
                Bottom = Bottom,
            };
        }
        #endregion

        #region Inspectors
        /// <summary>
        /// Gets the position at the top-left corner of this rectangle.
        /// </summary>
        public PositionFloat GetTopLeft()
        {
            return new PositionFloat
            {
                X = Left,
                Y = Top,
            };
        }

        /// <summary>
        /// Gets the width and height of the rectangle.
        /// </summary>
        public SizeFloat GetSize()
        {
            // Width and height come out negative when Right is left of Left or Bottom above Top;
            // for example, edges 10 and 4 give -6.
            return new SizeFloat
            {
                Width = Right - Left,
                Height = Bottom - Top,
            };
        }
        #endregion
        #region Modifiers
        /// <summary>
        /// Sets this instance to all zeros, which then equals Empty. Empty is a shared instance, so
        /// it should not be changed.
        /// </summary>
        public void MakeEmpty()
        {
            Left = Top = Right = Bottom = 0.0f;
        }
        #endregion
    }
}
