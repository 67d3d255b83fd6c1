using System;
using System.Collections.Generic;

using Solnerel.Types;

namespace Solnerel.Rx
{
    /// <summary>
    /// The getters return values that callers only read.
    /// </summary>
    internal interface IRxPresentGroupPublicImmutable
    {
        /// <summary>
        /// Keyed by port index; the value is the display handle.
        /// </summary>
        Dictionary<int, ulong> GetImmutableDisplayHandleValues();

        /// <summary>
        /// Keyed by port index; the value is the playback handle.
        /// </summary>
        Dictionary<int, ulong> GetImmutableAudioPlaybackHandles();

        /// <summary>
        /// Keyed by handle; the value is the net client UUID.
        /// </summary>
        Dictionary<ulong, string> GetImmutableNetClientUuidByHandle();

        ValueTuple<ulong, int, string> GetAudioBackChannelValues();

        /// <summary>
        /// Given a statistics object, put global, immutable statistics to the 
        /// specific value in its global statistics member.
        /// </summary>
        RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats);
    } // IRxPresentGroupPublicImmutable
} // namespace Solnerel.Rx
