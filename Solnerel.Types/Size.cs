/*
 * Represents a two-dimensional integer size with value equality over Width and Height. It also
 * provides ordering operators based on area, an invariant-culture text form, and a DeepClone that
 * copies both dimensions.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Integer size in 2-dimensional space.
    /// </summary>
    [DataContract,
        Api(Description = "Integer size in 2-dimensional space.")]
    public class Size : IEquatable<Size>, IDeepCloneable
    {
        /// <summary>
        /// Width of the area.
        /// </summary>
        [DataMember, 
            ApiMember(
                Name = "Width",
                Description = "Width of the area.",
                IsRequired = true)]
        public int Width { get; set; }

        /// <summary>
        /// Height of the area.
        /// </summary>
        [DataMember, 
            ApiMember(
                Name = "Height",
                Description = "Height of the area.",
                IsRequired = true)]
        public int Height { get; set; }

        public Size()
        {

        }

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        #region == Operators ==
        public static bool operator ==(Size left, Size right)
        {
            if (ReferenceEquals(left, right)) { return true; }
            if (((object)left == null) || ((object)right == null)) { return false; }

            return left.Equals(right);
        }

        public static bool operator !=(Size left, Size right)
        {
            return !(left == right);
        }

        public static bool operator <(Size left, Size right)
        {
            // Orders by area only. Sizes of equal area, such as 2 x 6 and 3 x 4, are therefore
            // neither less nor greater than each other, yet still unequal under ==. The products
            // are computed in int, so very large dimensions can wrap in an unchecked context.
            return (left.Width * left.Height) < (right.Width * right.Height);
        }

        public static bool operator >(Size left, Size right)
        {
            return (left.Width * left.Height) > (right.Width * right.Height);
        }
        #endregion

        #region == Methods ==
        public override bool Equals(object obj)
        {
            return Equals(obj as Size);
        }

        public bool Equals(Size other)
        {
            if ((other as object) == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            if (GetType() != other.GetType()) { return false; }

            // Equality needs both dimensions to match, so 4 x 3 and 3 x 4 are different sizes
            // despite having the same area.
            return this.Height == other.Height && this.Width == other.Width;
        }

        public override int GetHashCode()
        {
            // Example: Height 3 and Width 5 give 3 shifted to 12, then 12 + 5 = 17. Swapping them
            // gives 20 + 3 = 23, so a size and its transpose hash differently here.
            int hash = Height.GetHashCode();
            hash = (hash << 2) | (hash >> 30);
            hash += Width.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // InvariantCulture keeps the output identical across locales, with the width first, as
            // in 1920 x 1080.
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", Width, Height);
        }
        #endregion

        public virtual object DeepClone()
        {
            // Both members are ints, so copying them member by member gives a full deep copy.
            return new Size()
            {
                Width = this.Width,
                Height = this.Height,
            };
        }
    }
}
