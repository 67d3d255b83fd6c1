/*
 * Carries one changed video input together with its stream id, an optional thumbnail and an
 * appliance flag to event subscribers. ToString shows none for a missing input, stream id or
 * thumbnail, and reports only whether thumbnail bytes exist, never their content.
 */
using System;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class StreamedVideoInputChangedEventArgs : EventArgs
    {
        #region Properties

        public StreamedVideoInput Input { get; set; }

        public StreamId StreamId { get; set; }

        public byte[] Thumbnail { get; set; }

        public bool IsAppliance { get; set; }

        #endregion

        #region Overrides

        public override string ToString()
        {
            string inputAsString = this.Input?.ToString();
            string streamIdAsString = this.StreamId?.ToString();

            return $"Input = {(string.IsNullOrWhiteSpace(inputAsString) ? "none" : inputAsString)}, " +
                   $"StreamId = {(string.IsNullOrWhiteSpace(streamIdAsString) ? "none" : streamIdAsString)}, " +
                   $"Thumbnail = {(this.Thumbnail == null ? "none" : "thumbnail present")}, " +
                   $"{nameof(IsAppliance)} = {IsAppliance}, ";
        }

        #endregion
    }
}
