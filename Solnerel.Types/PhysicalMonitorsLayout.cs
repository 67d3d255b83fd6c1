/*
 * Pairs a MonitorsLayout grid shape with an ordered list of display output ids that fills the
 * grid's positions. Equality first requires the same grid shape and then the same ids in the same
 * order. GetHashCode mixes the ids in list order to match. DeepClone gives a new list with the
 * same entries, so adding or removing outputs on the copy does not touch the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [Serializable]
    [DataContract(Name = "Layout")]
    [Api("Physical layout of monitors in a specific sequence.")]
    public class PhysicalMonitorsLayout : IEquatable<PhysicalMonitorsLayout>, IDeepCloneable
    {
        /// <summary>
        /// The list is stored as given, not copied. Nothing checks that its length matches the
        /// grid's monitor count.
        /// </summary>
        public PhysicalMonitorsLayout(MonitorsLayout monitorsLayout, List<RxDisplayOutputId> orderedOuputs)
        {
            MonitorsLayout = monitorsLayout;
            OrderedOutputs = orderedOuputs;
        }

        /// <summary>
        /// This property and the contract are both serialized under the name "Layout", not under
        /// the property's own name.
        /// </summary>
        [DataMember(Name = "Layout")]
        [ApiMember(Name = "Layout", Description = "How monitor positions are defined relative to one another.", IsRequired = true)]
        public MonitorsLayout MonitorsLayout { get; private set; }

        [DataMember]
        [ApiMember(Name = "OrderedOutputs",
                Description = "Indices of the outputs as positioned in the monitor layout in left-to-right, top-to-bottom sequence.",
                IsRequired = true)]
        public List<RxDisplayOutputId> OrderedOutputs { get; private set; }

        public static bool operator ==(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(PhysicalMonitorsLayout left, PhysicalMonitorsLayout right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as PhysicalMonitorsLayout);
        }

        public bool Equals(PhysicalMonitorsLayout? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            bool isEqual = MonitorsLayout == other.MonitorsLayout;

            if (isEqual)
            {
                // The two is-null tests are evaluated before the !=, so a null list never equals a
                // non-null one and two null lists are equal.
                if (OrderedOutputs is null != other.OrderedOutputs is null)
                    isEqual = false;
                else if (OrderedOutputs is not null)
                    isEqual = OrderedOutputs.SequenceEqual(other.OrderedOutputs!);
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            int hash = MonitorsLayout.GetHashCode();

            // Each id shifts the running hash left two bits before it is added, so the same ids in
            // another order usually hash differently.
            if (OrderedOutputs is not null)
            {
                foreach (var rxDisplayOutputId in OrderedOutputs)
                {
                    hash = (hash << 2) | (hash >> (32 - 2));
                    hash += rxDisplayOutputId.GetHashCode();
                }
            }

            return hash;
        }

        public override string ToString()
        {
            // For example "MonitorsLayout=L2x1, OrderedOutputs=a | b, ", with a trailing comma and
            // space.
            return $"{nameof(MonitorsLayout)}={MonitorsLayout}, " +
                $"OrderedOutputs=" + (OrderedOutputs is null ? "null" : string.Join(" | ", OrderedOutputs)) + ", ";
        }

        public virtual object DeepClone()
        {
            // Expects OrderedOutputs to be non-null, because the List constructor throws on a null
            // collection.
            return new PhysicalMonitorsLayout(MonitorsLayout, new List<RxDisplayOutputId>(OrderedOutputs));
        }
    }
}
