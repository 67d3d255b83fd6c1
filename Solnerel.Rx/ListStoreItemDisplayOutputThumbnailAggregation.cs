/*
 * Builds the thumbnail shown for a whole display output from the per-stream transmitter
 * thumbnails, according to the output's layout. The constructor records the layout's valid streams
 * and starts every transmitter as encrypted. Update then copies the full-screen stream's
 * thumbnail. For a 2x2 tiled layout it instead shows the tiled placeholder and combines the
 * encryption flags.
 */
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal class ListStoreItemDisplayOutputThumbnailAggregation : ListStoreItemDisplayOutputThumbnail
    {
        public ListStoreItemDisplayOutputThumbnailAggregation(DisplayOutputLayout layout)
        {
            this.layout = layout;
            this.Thumbnail = null;
            IsStreamEncrypted = true;

            if (layout != null)
            {
                foreach (var n in layout.Streams)
                {
                    if (n.IsValid())
                    {
                        Ids.Add(n);
                        // Keyed by transmitter uuid, so two streams from the same transmitter
                        // share one flag.
                        encryptedStreamsByTransmitterUuid[n.Uuid] = true; // Initial condition
                    }
                }
            }
        }

        // For deep cloning
        private ListStoreItemDisplayOutputThumbnailAggregation()
        {
        }

        private DisplayOutputLayout layout;
        private Dictionary<string, bool> encryptedStreamsByTransmitterUuid = new Dictionary<string, bool>(1);

        public bool Update(IDictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter> transmitterThumbnailsByStreamId)
        {
            // Without a layout, and for any layout other than full-screen, full-screen dynamic or
            // tiled 2x2, nothing is changed and false is returned.
            if (layout == null) return false;
            bool hasChanged = false;
            // Full-screen and full-screen dynamic layouts both show only the full-screen stream's
            // thumbnail.
            if (layout.Layout == DisplayOutputLayoutType.FullScreen || layout.Layout == DisplayOutputLayoutType.FullScreenDynamic)
            {
                var stream = layout.GetFullScreenStream();
                if (transmitterThumbnailsByStreamId.TryGetValue(stream, out var thumbnail))
                {
                    Thumbnail = thumbnail.Thumbnail;
                    IsStreamEncrypted = thumbnail.IsStreamEncrypted;
                    // Only uuids recorded by the constructor are updated, so a thumbnail from
                    // another transmitter never adds a flag.
                    if (encryptedStreamsByTransmitterUuid.ContainsKey(stream.Uuid)) encryptedStreamsByTransmitterUuid[stream.Uuid] = thumbnail.IsStreamEncrypted;
                    hasChanged = true;
                }
            }
            else if (layout.Layout == DisplayOutputLayoutType.Tiled2x2)
            {
                this.Thumbnail = TiledPreview;
                foreach (var kv in transmitterThumbnailsByStreamId)
                {
                    if (encryptedStreamsByTransmitterUuid.ContainsKey(kv.Key.Uuid)) encryptedStreamsByTransmitterUuid[kv.Key.Uuid] = kv.Value.IsStreamEncrypted;
                }
                // The output counts as encrypted only if every tracked transmitter is: flags true
                // and false give false. With no tracked streams, All returns true.
                var isStreamEncrypted = encryptedStreamsByTransmitterUuid.Values.All(v => v);
                if (IsStreamEncrypted != isStreamEncrypted) IsStreamEncrypted = isStreamEncrypted;
                // Reported as changed on every tiled call, even when nothing differs.
                hasChanged = true;
            }
            return hasChanged;
        }

        #region Deep cloning implementation

        public override object DeepClone()
        {
            return this.DeepClone(new ListStoreItemDisplayOutputThumbnailAggregation());
        }

        protected new ListStoreItemDisplayOutputThumbnailAggregation DeepClone(ListStoreItemDisplayOutputThumbnailAggregation obj)
        {
            if (obj == null) return null;

            // The layout reference is shared with the source; the flag dictionary is copied so the
            // clone's updates stay separate.
            obj.layout = layout;
            obj.encryptedStreamsByTransmitterUuid = new Dictionary<string, bool>(encryptedStreamsByTransmitterUuid);
            return base.DeepClone(obj) as ListStoreItemDisplayOutputThumbnailAggregation;
        }
        #endregion
    }
}
