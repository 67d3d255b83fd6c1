/*
 * Holds a layout shape with its outputs in order, and gives it value equality, hashing, text and
 * deep copying. Two instances are equal only when they have the same runtime type, the same Layout
 * and the same outputs compared element by element in order; two null lists count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// Describes the physical layout of an object.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PhysicalLayout : IEquatable<PhysicalLayout>, IDeepCloneable
    {
        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so later changes the caller makes to
        /// it show through.
        /// </summary>
        public PhysicalLayout(Layout layout, List<RxDisplayOutputId> orderedOuputs)
        {
            this.Layout = layout;
            this.OrderedOutputs = orderedOuputs;
        }

        /// <summary>
        /// Layout shape of an object.
        /// </summary>
        [DataMember]
        public Layout Layout { get; private set; }

        /// <summary>
        /// Outputs in their order of importance.
        /// </summary>
        [DataMember]
        public List<RxDisplayOutputId> OrderedOutputs { get; private set; }

        public static bool operator ==(PhysicalLayout left, PhysicalLayout right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Casting to object compares references, so this check does not call back into this
            // operator.
            if (((object)left == null) || (object)right == null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(PhysicalLayout left, PhysicalLayout right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PhysicalLayout);
        }

        public bool Equals(PhysicalLayout other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // A subclass instance never equals a base instance, even when their data match.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            bool result = (this.Layout == other.Layout);
            if (result)
            {
                if ((this.OrderedOutputs == null) != (other.OrderedOutputs == null))
                {
                    result = false;
                }
                else if (this.OrderedOutputs != null)
                {
                    result = this.OrderedOutputs.SequenceEqual(other.OrderedOutputs);
                }
            }

            return result;
        }

        public override int GetHashCode()
        {
            int result = this.Layout.GetHashCode();

            if (this.OrderedOutputs != null)
            {
                foreach (RxDisplayOutputId elem in this.OrderedOutputs)
                {
                    // Shifts the running value two bits left before adding the next hash, so the
                    // same outputs in another order usually hash differently. For L2x1, whose hash
                    // is 4, the first step gives 16 plus the first output's hash.
                    result = (result << 2) | (result >> 30);
                    result += elem.GetHashCode();
                }
            }

            return result;
        }

        public override string ToString()
        {
            string result = string.Empty;
            result += string.Format("{0}={1}, ", "Layout", this.Layout);
            // Produces text like "Layout=L2x1, OrderedOutputs=a | b, ", with each output shown
            // through its ToString.
            result += "OrderedOutputs=" + (this.OrderedOutputs == null ? "null" : string.Join<RxDisplayOutputId>(" | ", this.OrderedOutputs)) + ", ";
            return result;
        }

        public virtual object DeepClone()
        {
            // Needs OrderedOutputs to be set; the clone gets its own list, so adding or removing
            // outputs on one leaves the other unchanged.
            return new PhysicalLayout(this.Layout, new List<RxDisplayOutputId>(this.OrderedOutputs));
        }
    }
}
