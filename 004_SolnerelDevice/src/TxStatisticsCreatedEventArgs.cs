using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Solnerel.Device
{
    /// <summary>
    /// The event data of a Tx statistic creation
    /// </summary>
    public class TxStatisticsCreatedEventArgs : IOStatisticsCreatedEventArgs
    {
        public TxStatisticsCreatedEventArgs(IDictionary<int, StreamingStatistics> streamingStatisticsByPortIndex,
                                            IDictionary<int, PlaybackStatistics> playbackStatisticsByPortIndex)
        {
            // Wraps the given dictionaries without copying them, so later changes by the caller
            // show through. A null argument throws.
            StreamingStatisticsByPortIndex = new ReadOnlyDictionary<int, StreamingStatistics>(streamingStatisticsByPortIndex);
            PlaybackStatisticsByPortIndex = new ReadOnlyDictionary<int, PlaybackStatistics>(playbackStatisticsByPortIndex);
        }

        /// <summary>
        /// The streaming statistics by module input port index or an empty dictionary if there is none
        /// </summary>
        public ReadOnlyDictionary<int, StreamingStatistics> StreamingStatisticsByPortIndex { get; }

        /// <summary>
        /// The playback statistics by module input port index or an empty dictionary if there is none
        /// </summary>
        public ReadOnlyDictionary<int, PlaybackStatistics> PlaybackStatisticsByPortIndex { get; }
    }
}
