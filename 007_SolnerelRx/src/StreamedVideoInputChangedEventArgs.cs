/*
 * Carries the payload of a streamed video input change: the input state, its stream id, an
 * optional thumbnail and whether the source is an appliance.
 */
using System;
using System.Linq.Expressions;
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class StreamedVideoInputChangedEventArgs : EventArgs
    {
        public StreamedVideoInput Input { set; get; }
        public StreamId StreamId { set; get; }
        public byte[] Thumbnail { set; get; }
        public bool IsAppliance { set; get; }
        /// <summary>
        /// Prints only whether a thumbnail exists, never its bytes; null or blank Input and
        /// StreamId text shows as "none".
        /// </summary>
        public override string ToString()
        {
            string valueAsString;
            valueAsString = Input?.ToString();
            string inputAsString = $"{nameof(Input)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            valueAsString = StreamId?.ToString();
            string streamIdAsString = $"{nameof(StreamId)} = {(String.IsNullOrWhiteSpace(valueAsString) ? "none" : valueAsString)}, ";
            string collectionAsString;
            collectionAsString = Thumbnail != null ? $"{nameof(Thumbnail)} = thumbnail present" : $"{nameof(Thumbnail)} = none";
            string thumbnailAsString = $"{collectionAsString}, ";
            valueAsString = IsAppliance.ToString();
            string IsApplianceAsString = $"{nameof(IsAppliance)} = {valueAsString}, ";

            return $"{inputAsString}{streamIdAsString}{thumbnailAsString}{IsApplianceAsString}";
        }
    }
}
