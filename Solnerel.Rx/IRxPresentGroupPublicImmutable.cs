using Solnerel.Types;
using System.Collections.Generic;

namespace Solnerel.Rx
{
    /// <summary>
    /// Defines the public immutable interface on the RxPresentGroup.
    /// </summary>
    internal interface IRxPresentGroupPublicImmutable
    {
        /// <summary>
        /// Gets the immutable display handle dictionary, indexed by port index.
        /// </summary>
        Dictionary<int, ulong> GetImmutableDisplayHandleValues();
        /// <summary>
        /// Gets the immutable audio playback handles dictionary, indexed by port index
        /// </summary>
        Dictionary<int, ulong> GetImmutableAudioPlaybackHandles();
        /// <summary>
        /// Gets the immutable NET client UUID by handle dictionary, indexed by handle.
        /// </summary>
        Dictionary<ulong, string> GetImmutableNetClientUuidByHandle();
        /// <summary>
        /// Gets the immutable output statistics per port
        /// </summary>
        Dictionary<RegionKey, (bool isShown, OutputStatistics stats)> GetImmutableOutputStatistics();
        /// <summary>
        /// Gets the audio back channel capture handle and port index.
        /// </summary>
        /// <returns>Audio back channel capture handle and port index</returns>
        (ulong handle, int portIndex) GetAudioBackChannelCaptureHandleAndPortIndex();
        /// <summary>
        /// Gets the audio back channel statistics.
        /// </summary>
        /// <param name="receiverStats">The receiver stats.</param>
        /// <returns>The audio back channel statistics</returns>
        RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats);
    }
}
