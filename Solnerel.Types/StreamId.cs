/*
 * Identifies a stream by transmitter Uuid and input port index, and offers two orderings.
 * IComparable sorts by port and then by Uuid. The Comparer override sorts by Uuid and then by
 * port, with nulls first. Unused and Dynamic are sentinels with port -1, which IsValid rejects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Unique identifier of a stream.
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "Unique identifier of a stream.")]
    public class StreamId : Comparer<StreamId>, IEquatable<StreamId>, IComparable<StreamId>, IDeepCloneable
    {
        public static StreamId Unused { get; } = new StreamId("unused", -1);
        public static StreamId Dynamic { get; } = new StreamId("dynamic", -1);

        public StreamId(string uuid, int portIndex)
        {
            Uuid = uuid;
            PortIndex = portIndex;
        }

        /// <summary>
        /// Universally Unique Identifier of the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Uuid", Description = "Universally Unique Identifier of the transmitter.", IsRequired = true)]
        public string Uuid { get; private set; }

        /// <summary>
        /// Index (0-based) of the input port on the transmitter.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PortIndex", Description = "Index (0-based) of the input port on the transmitter.", IsRequired = true)]
        public int PortIndex { get; private set; } = int.MinValue;

        #region Operators
        public static bool operator ==(StreamId left, StreamId right)
        {
            if (object.ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            return left.Equals(right);
        }

        public static bool operator !=(StreamId left, StreamId right) => !(left == right);
        #endregion
        #region Inherited Overrides
        public override bool Equals(object obj) => Equals(obj as StreamId);

        public bool Equals(StreamId other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;
            // Uuid is compared with the string == operator, which is ordinal and treats two nulls
            // as equal.
            return PortIndex == other.PortIndex && Uuid == other.Uuid;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = Uuid?.GetHashCode() ?? 0;
                hash = (hash << 2 | hash >> 30) + PortIndex.GetHashCode();
                return hash;
            }
        }
        #endregion
        #region IComparable<T>

        /// <summary>
        /// Port index decides first, and Uuid breaks ties using culture-sensitive string
        /// comparison. A null Uuid on this side makes the tie compare as 0. other must be non-null.
        /// Example: ('b', 0) sorts before ('a', 1) here, while Compare puts ('a', 1) first.
        /// </summary>
        public int CompareTo(StreamId other)
        {
            var result = PortIndex.CompareTo(other.PortIndex);

            if (result == 0)
                result = Uuid?.CompareTo(other.Uuid) ?? 0;

            return result;
        }
        #endregion
        #region IComparer<T>

        public override int Compare(StreamId first, StreamId second)
        {
            // These != checks go through the overloaded operator, which handles null operands
            // without calling Equals on null.
            if ((first != null) && (second != null))
            {
                if ((first.Uuid != null) && (second.Uuid != null))
                {
                    var result = first.Uuid.CompareTo(second.Uuid);
                    if (result != 0)
                        return result;

                    return first.PortIndex.CompareTo(second.PortIndex);
                }

                // When neither side has a Uuid, the port index is not consulted and the result is
                // 0. When exactly one side has a Uuid, the side without one sorts first.
                if ((first.Uuid == null) && (second.Uuid == null))
                    return 0;

                if (first.Uuid == null)
                    return -1;
                else
                    return 1;
            }

            if ((first == null) && (second == null))
                return 0;

            if (first == null)
                return -1;
            else
                return 1;
        }
        #endregion
        #region IDeepCloneable<T>
        /// <summary>
        /// The constructor already copies both values. DeepClone(StreamId) then writes them onto
        /// the new instance again and returns it.
        /// </summary>
        public virtual object DeepClone() => DeepClone(new StreamId(Uuid, PortIndex));

        /// <summary>
        /// Overwrites obj's Uuid and PortIndex with this instance's values. The private setters can
        /// be used because this code is inside StreamId.
        /// </summary>
        public StreamId DeepClone(StreamId obj)
        {
            obj.PortIndex = PortIndex;
            obj.Uuid = Uuid;

            return obj;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return $"Uuid = {(string.IsNullOrWhiteSpace(Uuid) ? "none" : Uuid)}, {nameof(PortIndex)}" +
                  $" = {PortIndex}";
        }
        #endregion

        /// <summary>
        /// Requires a non-negative port and a Uuid that is not null, empty or whitespace. The
        /// Unused and Dynamic sentinels both fail on port -1.
        /// </summary>
        public bool IsValid() { return PortIndex >= 0 && !string.IsNullOrWhiteSpace(Uuid); }
    }
}
