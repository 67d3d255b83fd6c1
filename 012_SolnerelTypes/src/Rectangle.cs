/*
 * Represents an integer rectangle by its four edges, with the same value semantics as Position.
 * The operators handle nulls and same references, Equals needs the exact runtime type and all four
 * edges equal, and GetHashCode mixes the edges in the order Left, Top, Right, Bottom. GetTopLeft
 * and GetSize derive a Position and a Size from the edges, DeepClone copies them into a new
 * Rectangle, and MakeEmpty zeroes them in place. Empty exposes one shared instance built by the
 * parameterless constructor, so all of its edges start at zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [Api(Description = "Integer rectangle in 2-dimensional space.")]
    [DataContract]
    public class Rectangle : IEquatable<Rectangle>, IDeepCloneable
    {
        #region Private Static Fields

        [SuppressMessage(
            "Microsoft.Design",
            "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
            Justification = "Wish it could be library-general, but since it's API we can't change it now...")]
        private static Rectangle empty = new Rectangle();

        #endregion

        #region Public Static Properties

        public static Rectangle Empty => empty;

        #endregion

        #region Public Instance Properties

        [ApiMember(Name = "Left", Description = "The left edge.", IsRequired = true)]
        [DataMember]
        public int Left { get; set; }

        [ApiMember(Name = "Top", Description = "The top edge.", IsRequired = true)]
        [DataMember]
        public int Top { get; set; }

        [ApiMember(
            Name = "Right",
            Description = "The right edge. Typically excluded from the region.",
            IsRequired = true)]
        [DataMember]
        public int Right { get; set; }

        [ApiMember(
            Name = "Bottom",
            Description = "The bottom edge. Typically excluded from the region.",
            IsRequired = true)]
        [DataMember]
        public int Bottom { get; set; }

        #endregion

        #region Operators

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator ==(Rectangle left, Rectangle right)
        {
            // The same reference, including two nulls, counts as equal before any edge is read.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Only one side is null here, which makes the pair unequal without calling Equals.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        [SuppressMessage(
            "Microsoft.Usage",
            "CA2225:OperatorOverloadsHaveNamedAlternates",
            Justification = "Equality overrides named correctly")]
        public static bool operator !=(Rectangle left, Rectangle right)
        {
            return !(left == right);
        }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="Rectangle"/> class.</summary>
        public Rectangle()
        {
        }

        #endregion

        #region Public Instance Methods

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as Rectangle);
        }

        /// <inheritdoc />
        public bool Equals(Rectangle other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Derived types never compare equal to a base Rectangle that has the same edges.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Every edge must match; two rectangles covering the same area with edges given in a
            // different order are not equal.
            return Left == other.Left &&
                Top == other.Top &&
                Right == other.Right &&
                Bottom == other.Bottom;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override int GetHashCode()
        {
            int hash = Left.GetHashCode();

            // Each step shifts the running hash left two bits, ORs in its value shifted right 30
            // bits and adds the next edge. With Left = 1 and Top = 2 the hash after this step is 4
            // + 2 = 6.
            hash = (hash << 2 | hash >> 30) + Top.GetHashCode();
            hash = (hash << 2 | hash >> 30) + Right.GetHashCode();
            hash = (hash << 2 | hash >> 30) + Bottom.GetHashCode();

            return hash;
        }

        /// <inheritdoc />
        [SuppressMessage(
            "Microsoft.Usage",
            "CA2303:DoNotHardcodeLocaleSpecificStrings",
            MessageId = "1",
            Justification = "Solnerel.Types is supposed to be language agnostic")]
        public override string ToString()
        {
            // Prints the top-left and bottom-right corners; Left = 0, Top = 0, Right = 10, Bottom
            // = 5 gives "(0, 0) - (10, 5)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}) - ({2}, {3})", Left, Top, Right, Bottom);
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return new Rectangle
            {
                Left = Left,
                Top = Top,
                Right = Right,
                Bottom = Bottom,
            };
        }

        /// <summary>
        /// Returns a new Position on each call, so changing it does not move the rectangle.
        /// </summary>
        public Position GetTopLeft()
        {
            return new Position
            {
                X = Left,
                Y = Top,
            };
        }

        /// <summary>
        /// Width and height are plain differences with no check on edge order. Left = 2 and Right =
        /// 10 give Width 8, while a Right below Left gives a negative width.
        /// </summary>
        public Size GetSize()
        {
            return new Size
            {
                Width = Right - Left,
                Height = Bottom - Top,
            };
        }

        /// <summary>
        /// Zeroes the edges in place; afterwards this instance equals a newly constructed
        /// Rectangle.
        /// </summary>
        public void MakeEmpty()
        {
            Left = Top = Right = Bottom = 0;
        }

        #endregion
    }
}
