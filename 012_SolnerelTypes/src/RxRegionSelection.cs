namespace Solnerel.Types
{
    using System.Runtime.Serialization;
    using System;
    using ServiceStack;

    /// <summary>
    /// Names one region on one display output; the pair (output, region) is the full identity.
    /// </summary>
    [DataContract]
    [Api("Selection of a quadrant on a RxDisplayOutput.")]
    public  class RxRegionSelection : IEquatable<RxRegionSelection>, IDeepCloneable
    {
        public RxRegionSelection()
        {
        }

        /// <summary>
        /// Sentinel meaning no selection: Uninitialized output and region -1. It is a shared
        /// instance with public setters, so changing its fields changes it for every user.
        /// </summary>
        public static RxRegionSelection None { get; } = new RxRegionSelection()
        {
            DisplayOutputId = RxDisplayOutputId.Uninitialized,
            RegionId = -1,
        };

        [DataMember]
        [ApiMember(Name = "DisplayOutputId", Description = "The  rx display layout id.", IsRequired = true)]
        public RxDisplayOutputId DisplayOutputId { get; set; }

        [DataMember]
        [ApiMember(Name = "RegionId", Description = "The display output layout region id.", IsRequired = true)]
        public int RegionId { get; set; }

        #region IEquatable
        public static bool operator ==(RxRegionSelection left, RxRegionSelection right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((object)left == null || (object)right == null)
            {
                return false;
            }

            // The object overload is virtual, so a derived selection compares its own fields too.
            return left.Equals((object)right);
        }

        public static bool operator !=(RxRegionSelection left, RxRegionSelection right)
        {
            return !(left == right);
        }

        /// <summary>
        ///   Determines whether the specified object is equal to the current
        ///   object.
        /// </summary>
        /// <param name="obj">
        ///   The object to compare with the current object.
        /// </param>
        /// <returns>
        ///   true if the specified object is equal to the current
        ///   object; otherwise, false.
        /// </returns>
        public override bool Equals(System.Object obj)
        {
            // Check for null and compare run-time types.
            return this.Equals(obj as RxRegionSelection);
        }

        bool IEquatable<RxRegionSelection>.Equals(RxRegionSelection other)
        {
            return this.Equals((object)other);
        }

        public bool Equals(RxRegionSelection other)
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

            // Both fields compared exactly; there is no tolerance since both are integral.
            return DisplayOutputId == other.DisplayOutputId &&
                RegionId == other.RegionId;
        }

        /// <summary>
        ///   Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///   A hash code for this instance, suitable for use in hashing algorithms and data structures like a
        ///   hash table.
        /// </returns>
        public override int GetHashCode()
        {
            int hash = DisplayOutputId.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + RegionId.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            return $"({DisplayOutputId}, {RegionId})";
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Both fields are value types, so copying them gives a fully independent clone.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new RxRegionSelection());
        }

        /// <summary>
        /// Fills an instance supplied by the caller so a subclass can pass its own type and then
        /// copy its extra fields.
        /// </summary>
        protected RxRegionSelection DeepClone(RxRegionSelection obj)
        {
            obj.DisplayOutputId = DisplayOutputId;
            obj.RegionId = RegionId;

            return obj;
        }

        #endregion
    }
}
