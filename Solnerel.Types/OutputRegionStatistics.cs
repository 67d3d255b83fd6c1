/*
 * Pairs an output region's statistics with whether the region shows the master stream, and
 * compares instances by the value of both.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Audio/video statistics of one region of an output.")]
    [Serializable]
    public class OutputRegionStatistics : IEquatable<OutputRegionStatistics>
    {
        public OutputRegionStatistics()
        {
        }

        public OutputRegionStatistics(bool isMasterStream, OutputStatistics statistics)
        {
            IsMasterStream = isMasterStream;
            Statistics = statistics;
        }

        [DataMember]
        [ApiMember(Name = "IsMasterStream", Description = "Whether the region shows the master stream of the output.", IsRequired = true)]
        public bool IsMasterStream { get; set; }

        [DataMember]
        [ApiMember(Name = "Statistics", Description = "Statistics of the region.", IsRequired = true)]
        public OutputStatistics Statistics { get; set; }

        public override bool Equals(object obj) => Equals(obj as OutputRegionStatistics);

        public bool Equals(OutputRegionStatistics other)
        {
            // other is object rejects null. The static Equals treats two null Statistics as equal
            // and otherwise defers to OutputStatistics.Equals, which matches a hash built from the
            // same two members.
            return other is object && IsMasterStream == other.IsMasterStream && Equals(Statistics, other.Statistics);
        }

        public override int GetHashCode() => HashCode.Combine(IsMasterStream, Statistics);
    }
}
