/*
 * Integer rectangle held as four edges, with value equality, a shift-and-add hash, a deep copy and
 * culture-invariant text. Helpers turn it into a top-left Position and a Size measured as edge
 * differences, and MakeEmpty zeroes it in place. Empty hands out one static instance built with
 * every edge at 0.
 */
namespace Solnerel.Types
{
    using System;
    using System.Globalization;
    using System.Runtime.Serialization;
    using ServiceStack;

    /// <summary>
    /// Integer rectangle in 2-dimensional space.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api("Integer rectangle in 2-dimensional space.")]
    public class Rectangle : IEquatable<Rectangle>, IDeepCloneable
    {
        #region Public properties

        /// <summary>
        /// The left edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Left", Description = "The left edge.", IsRequired = true)]
        public int Left { get; set; }

        /// <summary>
        /// The top edge.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Top", Description = "The top edge.", IsRequired = true)]
        public int Top { get; set; }

        /// <summary>
        /// The right edge. Typically excluded from the region.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Right", Description = "The right edge. Typically excluded from the region.", IsRequired = true)]
        public int Right { get; set; }

        /// <summary>
        /// The bottom edge. Typically excluded from the region.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Bottom", Description = "The bottom edge. Typically excluded from the region.", IsRequired = true)]
        public int Bottom { get; set; }

        #endregion

        #region Public static properties

        /// <summary>
        /// Returns the same shared instance on every access, not a new one; its edges start at 0
        /// through the default constructor.
        /// </summary>
        public static Rectangle Empty => empty;

        #endregion

        #region Public operators

        /// <summary>
        /// Same reference or two nulls are equal, one null is unequal, otherwise all four edges
        /// decide through Equals.
        /// </summary>
        public static bool operator ==(Rectangle left, Rectangle right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Rectangle left, Rectangle right)
        {
            return !(left == right);
        }

        #endregion

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Rectangle);
        }

        #endregion

        #region Implementation of IEquatable<Rectangle>

        public bool Equals(Rectangle other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact runtime types must match, so a derived instance never equals a plain
            // Rectangle.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return this.Left == other.Left && this.Top == other.Top && this.Right == other.Right && this.Bottom == other.Bottom;
        }

        /// <summary>
        /// Folds the edges in Left, Top, Right, Bottom order, each step shifting left by two, ORing
        /// in the value shifted right by 30 and adding the next edge; edges 1, 2, 3, 4 give 6, then
        /// 27, then 112.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.Left.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Top.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Right.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + this.Bottom.GetHashCode();
            return hash;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Shows the corners as "(Left, Top) - (Right, Bottom)", e.g. "(0, 0) - (640, 480)", the
        /// same in any locale.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}) - ({2}, {3})", this.Left, this.Top, this.Right, this.Bottom);
        }

        #endregion

        #region Implementation of IDeepCloneable

        public virtual object DeepClone()
        {
            return new Rectangle()
            {
                Left = this.Left,
                Top = this.Top,
                Right = this.Right,
                Bottom = this.Bottom,
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns a new Position, so changing it leaves the rectangle untouched.
        /// </summary>
        public Position GetTopLeft()
        {
            return new Position()
            {
                X = this.Left,
                Y = this.Top,
            };
        }

        /// <summary>
        /// With Right and Bottom excluded, width is plain Right minus Left with no plus one: edges
        /// 10, 20, 110, 70 give 100 by 50. Nothing is clamped, so Right below Left yields a
        /// negative width.
        /// </summary>
        public Size GetSize()
        {
            return new Size()
            {
                Width = this.Right - this.Left,
                Height = this.Bottom - this.Top,
            };
        }

        /// <summary>
        /// Chained assignment sets all four edges to 0 on this instance, making it equal to Empty.
        /// </summary>
        public void MakeEmpty()
        {
            this.Left = this.Top = this.Right = this.Bottom = 0;
        }

        #endregion

        #region Non-public static properties

        /// <summary>
        /// Static initializer creating the instance Empty returns; default int edges make it all
        /// zeros.
        /// </summary>
        private static Rectangle empty = new Rectangle();
        #endregion
    }
}
