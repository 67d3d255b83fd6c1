/*
 * Identifies a region by output index and region type, with equality, hashing and a text form
 * built from both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// A region of an output: the output's index and the type of the region on it.
    /// </summary>
    [DataContract]
    [Serializable]
    public struct RegionKey : IEquatable<RegionKey>
    {
        /// <summary>
        /// Compares the output index alone.
        /// </summary>
        public static IEqualityComparer<RegionKey> EqualityComparerIgnoreType { get; } = new IgnoreTypeComparer();

        public RegionKey(int outputIndex, int type)
        {
            OutputIndex = outputIndex;
            Type = type;
        }

        [DataMember]
        public int OutputIndex { get; set; }

        [DataMember]
        public int Type { get; set; }

        public static bool operator ==(RegionKey left, RegionKey right) => left.Equals(right);

        public static bool operator !=(RegionKey left, RegionKey right) => !left.Equals(right);

        public bool Equals(RegionKey other) => OutputIndex == other.OutputIndex && Type == other.Type;

        public override bool Equals(object obj) => obj is RegionKey other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(OutputIndex, Type);

        /// <summary>
        /// Output 2, type 5 prints as "2:5".
        /// </summary>
        public override string ToString() => $"{OutputIndex}:{Type}";

        /// <summary>
        /// Here keys (2, 0) and (2, 5) are equal. The hash uses OutputIndex alone, so equal keys
        /// always hash alike, and a set using this comparer keeps one key per output.
        /// </summary>
        private sealed class IgnoreTypeComparer : IEqualityComparer<RegionKey>
        {
            public bool Equals(RegionKey x, RegionKey y) => x.OutputIndex == y.OutputIndex;

            public int GetHashCode(RegionKey obj) => obj.OutputIndex.GetHashCode();
        }
    }
}
