/*
 * Holds the set of stream identifiers for one DisplayPort output and gives it value semantics.
 * Equality ignores stream order: both lists are sorted and then compared item by item. The hash is
 * an order-independent sum, so it agrees with that equality. The clone builds a fresh list of
 * cloned streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;


namespace Solnerel.Rx
{
    public class DisplayPortOutputLayout : IEquatable<DisplayPortOutputLayout>, Solnerel.Types.IDeepCloneable
    {
        /// <summary>
        /// Starts empty; initial capacity 7 only pre-sizes the list and does not limit how many
        /// streams can be added.
        /// </summary>
        public List<StreamId> Streams { get; private set; } = new List<StreamId>(7);

        public DisplayPortOutputLayout()
        {
        }

        #region Comparison class functions

        public static bool operator ==(DisplayPortOutputLayout left, DisplayPortOutputLayout right)
        {
            if ((object)left == (object)right)
                return true;

            // If items are not null...
            if (((object)left != null) && ((object)right != null))
            {
                // ...check using Equals().
                return left.Equals(right);
            }

            return false;
        }

        public static bool operator !=(DisplayPortOutputLayout left, DisplayPortOutputLayout right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DisplayPortOutputLayout);
        }

        public bool Equals(DisplayPortOutputLayout other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (GetType() != other.GetType())
                return false;

            var equal = false;

            if ((Streams == null) != (other.Streams == null))
                equal = false;
            else if (Streams?.Count != other.Streams?.Count)
                equal = false;
            else if (Streams != null && other.Streams != null)
            {
                // Sorting both sides makes [A, B] equal [B, A]. Duplicates still count, so [A, A]
                // differs from [A, B]. OrderBy relies on the default comparer, so StreamId must be
                // orderable for this to work.
                var leftOrdered = Streams.OrderBy(s => s);
                var rightOrdered = other.Streams.OrderBy(s => s);

                equal = leftOrdered.SequenceEqual(rightOrdered);
            }

            return equal;
        }

        /// <summary>
        /// Returns the stream only when exactly one is present. With zero or two or more streams
        /// the result is null, so callers must check for null.
        /// </summary>
        public StreamId GetFullScreenStream()
        {
            if (Streams.Count == 1)
            {
                return Streams[0];
            }
            else
            {
                return null;
            }
        }

        public override int GetHashCode()
        {
            // Adds the element hashes in an unchecked context, so overflow wraps instead of
            // throwing. Addition ignores order, which keeps the hash equal for lists that Equals
            // treats as equal. Null items add 0.
            var hashCode = Streams?.Aggregate(0, (h, s) => unchecked(h + (s?.GetHashCode() ?? 0))) ?? 0;

            return hashCode;
        }

        #endregion

        #region Cloning

        virtual public object DeepClone()
        {
            return DeepClone(new DisplayPortOutputLayout());
        }

        /// <summary>
        /// Fills the given target and returns it. The target's Streams is replaced with a new list
        /// of cloned items, so the clone shares no StreamId instances with the source.
        /// </summary>
        public DisplayPortOutputLayout DeepClone(DisplayPortOutputLayout obj)
        {
            obj.Streams = new List<StreamId>(Streams.Count);

            foreach (var item in Streams)
            {
                obj.Streams.Add(item.DeepClone() as StreamId);
            }

            return obj;
        }

        #endregion

        /// <summary>
        /// Produces text like "Streams = a, b, " with a trailing separator; an empty list gives
        /// "Streams = ".
        /// </summary>
        public override string ToString()
        {
            string str = string.Format("{0} = ", nameof(Streams));

            foreach (var item in Streams)
            {
                str += string.Format("{0}, ", item);
            }

            return str;
        }
    }
}
