/*
 * Holds one statistics sample, split into a common part and a receiver or transmitter part. It can
 * deep-copy itself, or write itself as a CSV line with a matching header.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// One sample of the unit's statistics: the common part, and the receiver's or the
    /// transmitter's part.
    /// </summary>
    [DataContract]
    [Api(Description = "One sample of the unit's statistics.")]
    [Serializable]
    public class StatisticSample : IDeepCloneable
    {
        [DataMember]
        [ApiMember(Name = "CommonStatistics", Description = "Statistics common to a receiver and a transmitter.", IsRequired = true)]
        public CommonStatistics CommonStatistics { get; set; }

        [DataMember]
        [ApiMember(Name = "RxStatistics", Description = "Receiver statistics.", IsRequired = false)]
        public RxStatistics RxStatistics { get; set; }

        [DataMember]
        [ApiMember(Name = "TxStatistics", Description = "Transmitter statistics.", IsRequired = false)]
        public TxStatistics TxStatistics { get; set; }

        /// <summary>
        /// Each part that is present is cloned through its own DeepClone; a missing part stays
        /// null.
        /// </summary>
        public object DeepClone()
        {
            return new StatisticSample
            {
                CommonStatistics = CommonStatistics?.DeepClone() as CommonStatistics,
                RxStatistics = RxStatistics?.DeepClone() as RxStatistics,
                TxStatistics = TxStatistics?.DeepClone() as TxStatistics,
            };
        }

        /// <summary>
        /// The columns of ToCsvString: the common part, then the receiver's or the transmitter's.
        /// </summary>
        public string ToCsvHeaderString(IOPortRanges portRanges)
        {
            return JoinCsv(CommonStatistics?.ToCsvHeaderString(portRanges), RxStatistics?.ToCsvHeaderString(portRanges), TxStatistics?.ToCsvHeaderString(portRanges));
        }

        public string ToCsvString(IOPortRanges portRanges)
        {
            return JoinCsv(CommonStatistics?.ToCsvString(portRanges), RxStatistics?.ToCsvString(portRanges), TxStatistics?.ToCsvString(portRanges));
        }

        /// <summary>
        /// Drops null and empty parts and joins the rest with "|": common "a,b", no receiver part
        /// and transmitter "c" give "a,b|c". Header and row skip parts the same way, so they line
        /// up when each part gives both texts or neither.
        /// </summary>
        private static string JoinCsv(params string[] parts)
        {
            return string.Join("|", parts.Where(part => !string.IsNullOrEmpty(part)));
        }
    }
}
