using System.Collections.Generic;
using Solnerel.Types;

namespace Solnerel.Rx
{
    /// <summary>
    /// Stores video and audio source information extracted from latest transmitter device snapshot.
    /// </summary>
    class ListStoreItemStreams
    {
        /// <summary>
        /// Keyed by stream id. The capacity of 4 only sizes the dictionary up front; more entries
        /// still fit.
        /// </summary>
        public IDictionary<StreamId, StreamedVideoInput> VideoStreamedInputs { get; } =
            new Dictionary<StreamId, StreamedVideoInput>(4);

        public IDictionary<StreamId, StreamedAudioInput> AudioStreamedInputs { get; } =
            new Dictionary<StreamId, StreamedAudioInput>(4);
    }
}
