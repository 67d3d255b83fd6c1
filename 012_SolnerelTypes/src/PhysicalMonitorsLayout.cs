/*
 * Pairs a monitor grid shape with the display outputs placed in it, serialized under the contract
 * name "Layout". Equality compares the shape and then the output list in order, and GetHashCode
 * folds the same values in the same order. DeepClone copies the list, so the clone can change
 * independently.
 */
namespace Solnerel.Types
{
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System;
    using ServiceStack;

    [DataContract(Name = "Layout")]
    [Api("Physical layout of monitors in a specific sequence.")]
    public class PhysicalMonitorsLayout : IEquatable<PhysicalMonitorsLayout>, IDeepCloneable
    {
        /// <summary>
        /// Keeps the list reference as passed rather than a copy, so later changes to the caller's
        /// list show up here and alter Equals and GetHashCode. The list's length is not checked
        /// against the layout's monitor count.
        /// </summary>
        public PhysicalMonitorsLayout(MonitorsLayout monitorsLayout, List<RxDisplayOutputId> orderedOuputs)
        {
            MonitorsLayout = monitorsLayout;
            OrderedOutputs = orderedOuputs;
        }

        /// <summary>
        /// Serialized under the member name "Layout" instead of the property name; changing that
        /// Name changes the serialized form.
        /// </summary>
        [DataMember(Name = "Layout")]
        [ApiMember(Name = "Layout", Description = "How monitor positions are defined relative to one another.", IsRequired = true)]
        public MonitorsLayout MonitorsLayout { get; private set; }

        [DataMember]
        [ApiMember(Name = "OrderedOutputs", Description = "Indices of the outputs as positioned in the monitor layout in left-to-right, top-to-bottom sequence.", IsRequired = true)]
        public List<RxDisplayOutputId> OrderedOutputs { get; private set; }

        #region IEquatable
        public static bool operator ==(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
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

        public static bool operator !=(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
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
            return this.Equals(obj as PhysicalMonitorsLayout);
        }

        public bool Equals(PhysicalMonitorsLayout other)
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

            // Output order matters: [Display0, Display1] and [Display1, Display0] under the same
            // layout are not equal.
            bool equal = this.MonitorsLayout == other.MonitorsLayout;
            if (equal)
            {
                // Both lists must be null or both non-null, so a null list never equals an empty
                // one.
                if (this.OrderedOutputs == null != (other.OrderedOutputs == null))
                { equal = false; }
                else if (this.OrderedOutputs != null)
                { equal = this.OrderedOutputs.SequenceEqual(other.OrderedOutputs); }
            }

            return equal;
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
            int hash = this.MonitorsLayout.GetHashCode();
            // A null list hashes as the layout alone, and so does an empty list, even though
            // Equals tells the two apart.
            if (OrderedOutputs != null)
            {
                foreach (var rxDisplayOutputId in OrderedOutputs)
                {
                    // Shifts the running hash left two bits, ORs in the same hash shifted right
                    // 30, then adds the next output's hash. The result therefore depends on output
                    // order.
                    hash = ((hash << 2) | (hash >> 30)) + rxDisplayOutputId.GetHashCode();
                }
            }

            return hash;
        }

        public override string ToString()
        {
            // Outputs are joined with " | ", or printed as "null" when the list is missing; the
            // text ends with a comma and a space.
            return $"{nameof(MonitorsLayout)}={this.MonitorsLayout}, " +
                $"{nameof(OrderedOutputs)}={(OrderedOutputs == null ? "null" : string.Join(" | ", OrderedOutputs))}, ";
        }

        #endregion

        #region IDeepCloneable
        public virtual object DeepClone()
        {
            // Copying the list is enough, because its elements are enum values.
            return new PhysicalMonitorsLayout(this.MonitorsLayout, OrderedOutputs == null ? null : new List<RxDisplayOutputId>(OrderedOutputs));
        }
        #endregion
    }
}
