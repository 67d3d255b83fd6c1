/*
 * Identifies a region on a receiver display output by display id and region id. It provides value
 * equality, a combined hash and a cloning pattern that derived classes can extend.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Selection of a quadrant on a RxDisplayOutput.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = summary)]
    public class RxRegionSelection : IEquatable<RxRegionSelection>, IDeepCloneable
    {
        /// <summary>
        /// Shared sentinel for no selection: an Uninitialized display with RegionId -1.
        /// </summary>
        public static RxRegionSelection None { get; } = new RxRegionSelection { DisplayOutputId = RxDisplayOutputId.Uninitialized, RegionId = -1 };

        #region Constructor
        public RxRegionSelection()
        {}
        #endregion
        #region Properties
        /// <summary>
        /// The  rx display layout id.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DisplayOutputId", Description = "The  rx display layout id.", IsRequired = true)]
        public RxDisplayOutputId DisplayOutputId { get; set; }

        /// <summary>
        /// The display output layout region id.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "RegionId", Description = "The display output layout region id.", IsRequired = true)]
        public int RegionId { get; set; }
        #endregion
        #region Operators
        public static bool operator ==(RxRegionSelection left, RxRegionSelection right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            // The object overload is virtual, so a derived selection compares its own fields too.
            return left.Equals((object)right);
        }

        public static bool operator !=(RxRegionSelection left, RxRegionSelection right) => !(left == right);
        #endregion
        #region Inherited Overrides
        public override bool Equals(object obj) => Equals(obj as RxRegionSelection);

        /// <summary>
        /// Routes the interface call through the virtual object overload. A derived class that
        /// overrides Equals(object) is therefore honoured by collections that use IEquatable.
        /// </summary>
        bool IEquatable<RxRegionSelection>.Equals(RxRegionSelection other) => Equals((object)other);

        /// <summary>
        /// Matches only objects of exactly the same runtime type that have the same display id and
        /// region id.
        /// </summary>
        public bool Equals(RxRegionSelection other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;
            return DisplayOutputId.Equals(other.DisplayOutputId) && RegionId.Equals(other.RegionId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = DisplayOutputId.GetHashCode();
                // Shifts the display hash left by two bits, ORs in its top bits shifted down by
                // 30, then adds the region id hash.
                hash = (hash << 2 | hash >> 30) + RegionId.GetHashCode();
                return hash;
            }
        }

        public override string ToString()
        {
            return $"({DisplayOutputId}, {RegionId})";
        }
        #endregion
        #region IDeepCloneable<T>
        /// <summary>
        /// A derived class can override this to create its own type and pass it through the
        /// protected overload. That overload copies these two fields when the target is an
        /// RxRegionSelection and returns any other object unchanged.
        /// </summary>
        public virtual object DeepClone() => DeepClone(new RxRegionSelection());

        protected virtual object DeepClone(object obj)
        {
            if (obj is RxRegionSelection clone)
            {
                clone.DisplayOutputId = DisplayOutputId;
                clone.RegionId = RegionId;
            }

            return obj;
        }
        #endregion
        #region Constants
        /// <summary>
        /// Used by the class's Api attribute. It is a const because attribute arguments must be
        /// compile-time constants.
        /// </summary>
        const string summary = "Selection of a quadrant on a RxDisplayOutput.";
        #endregion
    }
}
