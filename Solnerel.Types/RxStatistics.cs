/*
 * Extends the device statistics base class with per-port video latency and frame-skip counts, each
 * kept in a dictionary keyed by display port index. Equality, hashing and cloning first defer to
 * the base class and then add the two dictionaries. ToString and the CSV hooks render the same
 * data as readable text and as pipe-separated columns. The dictionaries have private setters, so
 * cloning refills the target's existing dictionaries instead of replacing them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System;
using System.Text;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics from a receiver.
    /// </summary>
    [DataContract,
        Api(Description = "Statistics from a receiver.")]
    public class RxStatistics : DeviceStatistics, IEquatable<RxStatistics>
    {
        /// <summary>
        /// Video latency indexed by display port.
        /// </summary>
        [DataMember,
            ApiMember(
                Name = "LatencyByPortIndex",
                Description = "Video latency indexed by display port.",
                IsRequired = true)]
        public Dictionary<int, ulong> LatencyByPortIndex { get; private set; } = new Dictionary<int, ulong>(7);

        /// <summary>
        /// Number of frames skipped for each display port.
        /// </summary>
        [DataMember(IsRequired = false),
            ApiMember(
                Name = "FrameSkipsByPortIndex",
                Description = "Number of frames skipped for each display port.",
                IsRequired = false)]
        public Dictionary<int, ulong> FrameSkipsByPortIndex { get; private set; } = new Dictionary<int, ulong>(7);

        public RxStatistics() : base()
        {

        }

        #region == Operators ==

        /// <summary>
        /// Compare two instances of RxStatistics using == operator.
        /// </summary>
        /// <param name="left">Instance on the left of the == operator.</param>
        /// <param name="right">Instance on the right of the == operator.</param>
        /// <returns>Return true only if the two RxStatistics objects are equal.</returns>
        public static bool operator ==(RxStatistics left, RxStatistics right)
        {
            // Two nulls or one instance are equal, and a single null is unequal. The object casts
            // keep the null checks from calling this operator recursively.
            if (ReferenceEquals(left, right)) return true;
            if (((object)left == null) || ((object)right == null)) { return false; }

            return left.Equals(right);
        }

        /// <summary>
        /// Compare two instances of RxStatistics using != operator.
        /// </summary>
        /// <param name="left">Instance on the left of the != operator.</param>
        /// <param name="right">Instance on the right of the != operator.</param>
        /// <returns>Return false only if the two RxStatistics objects are equal.</returns>
        public static bool operator !=(RxStatistics left, RxStatistics right)
        {
            return !(left == right);
        }
        #endregion

        #region == Methods ==
        public override bool Equals(object obj)
        {
            return Equals(obj as RxStatistics);
        }

        public bool Equals(RxStatistics other)
        {
            if ((other as object) == null) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            // Instances of different runtime types are never equal, which keeps the comparison
            // symmetric when subclasses are involved.
            if (GetType() != other.GetType()) { return false; }

            // Equality needs the base statistics and both per-port dictionaries to match.
            return base.Equals(other) &&
                FrameworkHelper.DictionaryHelper.CompareDictionaries(LatencyByPortIndex, other.LatencyByPortIndex) &&
                FrameworkHelper.DictionaryHelper.CompareDictionaries(FrameSkipsByPortIndex, other.FrameSkipsByPortIndex);
        }

        /// <summary>
        /// Starts from the base hash and mixes in each dictionary's values in enumeration order,
        /// using the shift-then-add step. The port indices themselves are not hashed.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();

            if (LatencyByPortIndex != null)
            {
                foreach (var item in LatencyByPortIndex.Values)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += item.GetHashCode();
                }
            }

            if (FrameSkipsByPortIndex != null)
            {
                foreach (var item in FrameSkipsByPortIndex.Values)
                {
                    hash = (hash << 2) | (hash >> 30);
                    hash += item.GetHashCode();
                }
            }
            return hash;
        }

        public RxStatistics DeepClone(RxStatistics obj)
        {
            // The target's dictionaries cannot be replaced because their setters are private, so
            // they are emptied first. Dictionary.Add throws on a duplicate key, so any port index
            // already in obj would make the copy below fail.
            obj.LatencyByPortIndex.Clear();
            obj.FrameSkipsByPortIndex.Clear();
            
            // The base copy's result is cast back to RxStatistics and becomes the target for the
            // per-port entries.
            obj = base.DeepClone(obj) as RxStatistics;

            // Integer keys and ulong values are copied by value, so the clone's dictionaries share
            // nothing with the source.
            foreach (var item in LatencyByPortIndex)
            {
                obj.LatencyByPortIndex.Add(item.Key, item.Value);
            }

            foreach (var item in FrameSkipsByPortIndex)
            {
                obj.FrameSkipsByPortIndex.Add(item.Key, item.Value);
            }            
            return obj;
        }

        public override object DeepClone()
        {
            return DeepClone(new RxStatistics());
        }
        #endregion

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[RxStatistics]");
            sb.AppendLine(base.ToString());

            // Each section is printed only when it has entries, so empty statistics produce just
            // the header and the base text. A latency entry renders as, for example, PortIndex = 0
            // : 120 us.
            if (LatencyByPortIndex.Count > 0)
            {
                sb.AppendLine("    [Latency]");
                
                foreach (var item in LatencyByPortIndex)
                {
                    sb.AppendLine(string.Format("        PortIndex = {0} : {1} us", item.Key, item.Value));
                }
            }
            if (FrameSkipsByPortIndex.Count > 0)
            {
                sb.AppendLine("    [FrameSkips]");

                foreach (var item in FrameSkipsByPortIndex)
                {
                    sb.AppendLine(string.Format("        PortIndex = {0} : {1}", item.Key, item.Value));
                }
            }
            return sb.ToString();
        }

        #region == Protected Methods Overrides ==
        protected override string GetCsvHeaderChildSpecificString()
        {
            // Names, in order, the two pipe-separated columns that GetCsvChildSpecificString fills
            // for each port.
            return "Latency (us)|Frame skips";
        }

        protected override string GetCsvChildSpecificString(int i)
        {
            // TryGetValue sets the out value to 0 when the port is missing, so a port with no
            // entry reports 0. Example: no latency and 5 skips for port 3 gives 0|5.
            LatencyByPortIndex.TryGetValue(i, out ulong latency);
            FrameSkipsByPortIndex.TryGetValue(i, out ulong skipped);

            return string.Format("{0}|{1}", latency, skipped);
        }
        #endregion
    }
}
