/*
 * Decides which thumbnail and encryption flag to show for one transmitter stream, from a snapshot
 * of the transmitter and flags the caller supplies. Update checks conditions in a fixed order: a
 * missing fetch callback, a transmitter that is not responsive, a white-list mismatch, and an
 * input that is disconnected or has no revision. Next comes the generic preview, and last a fetch
 * through the callback when the device's revision differs or the transmitter rebooted.
 * ThumbnailRevision records what is shown, either a device revision or one of the base class's
 * placeholder revisions. Repeated calls therefore only swap images when that value must change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    internal class ListStoreItemDisplayOutputThumbnailTransmitter : ListStoreItemDisplayOutputThumbnail
    {
        /// <summary>
        /// Given the transmitter host and a stream id, returns the thumbnail image; when null,
        /// Update only clears the thumbnail.
        /// </summary>
        private readonly Func<string, StreamId, ImageFileContent> getTxThumbnail = null;

        public ListStoreItemDisplayOutputThumbnailTransmitter(List<StreamId> id) : this(id, null) { }

        public ListStoreItemDisplayOutputThumbnailTransmitter(List<StreamId> id, Func<string, StreamId, ImageFileContent> getTxThumbnail) : base(id)
        {
            this.getTxThumbnail = getTxThumbnail;
        }

        // For deep cloning
        private ListStoreItemDisplayOutputThumbnailTransmitter()
        {
        }

        #region Deep cloning implementation

        public override object DeepClone()
        {
            return this.DeepClone(new ListStoreItemDisplayOutputThumbnailTransmitter());
        }

        protected new ListStoreItemDisplayOutputThumbnailTransmitter DeepClone(ListStoreItemDisplayOutputThumbnailTransmitter obj)
        {
            if (obj == null) return null;

            return base.DeepClone(obj) as ListStoreItemDisplayOutputThumbnailTransmitter;
        }
        #endregion

        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        public bool Update(TxUnitSnapshot transmitterSnapshot, bool isResponsive, bool isWhiteListMismatched, bool hasRebooted, bool useGenericPreview)
        {
            // Returns false even when it resets a shown thumbnail here.
            if (getTxThumbnail == null)
            {
                if (ThumbnailRevision != 0)
                {
                    Thumbnail = null;
                    IsStreamEncrypted = true;
                    ThumbnailRevision = 0;
                }
                return false;
            }
            bool hasChanged = false;
            // Paths that do not read the transmitter's setting leave this true, so a transmitter
            // that is not responsive, for example, ends up flagged as encrypted.
            bool isStreamEncrypted = true;
            if (isResponsive)
            {
                if (!isWhiteListMismatched)
                {
                    ulong revision = 0;
                    // Only the first stream id is used.
                    var id = Ids?.ElementAtOrDefault(0);
                    if (id != null)
                    {
                        // The input at PortIndex must report connected, and the device must hold a
                        // revision for that port. A PortIndex past the end of the inputs gives a
                        // null element and counts as not connected.
                        if ((transmitterSnapshot.Context?.CommonInformation?.InputsInformation?.ElementAtOrDefault(id.PortIndex)?.IsConnected).GetValueOrDefault() &&
                            (transmitterSnapshot.Context.TxInformation?.ThumbnailRevisionByInput?.TryGetValue(id.PortIndex, out revision)).GetValueOrDefault())
                        {
                            if (useGenericPreview)
                            {
                                if (ThumbnailRevision != ThumbnailRevisionGenericPreview)
                                {
                                    Thumbnail = ListStoreItemDisplayOutputThumbnail.GenericPreview;
                                    ThumbnailRevision = ThumbnailRevisionGenericPreview;
                                    hasChanged = true;
                                }
                                isStreamEncrypted = transmitterSnapshot.Context?.TxSettings?.IsStreamEncrypted ?? true;
                            }
                            else
                            {
                                // Fetches when the device revision differs or after a reboot. With
                                // device revision 7 and 7 stored, the fetch is skipped. If the
                                // fetched image is a known placeholder, its placeholder revision
                                // is stored instead of 7, so while the two differ each call
                                // fetches again.
                                if (ThumbnailRevision != revision || hasRebooted)
                                {
                                    var thumbnail = getTxThumbnail(transmitterSnapshot.Uri.Host, Ids?.ElementAtOrDefault(0))?.Content;
                                    if (thumbnail != null)
                                    {
                                        Thumbnail = thumbnail;
                                        var localRevision = GetLocalRevision(thumbnail);
                                        ThumbnailRevision = localRevision == 0 ? revision : localRevision;
                                        isStreamEncrypted = transmitterSnapshot.Context?.TxSettings?.IsStreamEncrypted ?? true;
                                        hasChanged = true;
                                    }
                                    else if (ThumbnailRevision != 0)
                                    {
                                        Thumbnail = null;
                                        ThumbnailRevision = 0;
                                        hasChanged = true;
                                    }
                                }
                                else if (ThumbnailRevision < ThumbnailRevisionNoSignal)
                                {
                                    isStreamEncrypted = transmitterSnapshot.Context?.TxSettings?.IsStreamEncrypted ?? true;
                                }
                            }
                        }
                        else if (ThumbnailRevision != 0)
                        {
                            Thumbnail = null;
                            ThumbnailRevision = 0;
                            hasChanged = true;
                        }
                    }
                    else if (ThumbnailRevision != 0)
                    {
                        Thumbnail = null;
                        ThumbnailRevision = 0;
                        hasChanged = true;
                    }
                }
                else if (ThumbnailRevision != ThumbnailRevisionWhiteListMismatch)
                {
                    Thumbnail = ContactAdminPreview;
                    ThumbnailRevision = ThumbnailRevisionWhiteListMismatch;
                    hasChanged = true;
                }
            }
            else if (ThumbnailRevision != ThumbnailRevisionNotResponsive)
            {
                Thumbnail = TxLostPreview;
                ThumbnailRevision = ThumbnailRevisionNotResponsive;
                hasChanged = true;
            }
            if (IsStreamEncrypted != isStreamEncrypted)
            {
                IsStreamEncrypted = isStreamEncrypted;
                hasChanged = true;
            }
            return hasChanged;
        }

        /// <summary>
        /// Compares the image byte for byte with the generic, no-signal and input-not-plugged
        /// previews and returns the matching revision. Any other image gives 0, which makes Update
        /// keep the device revision.
        /// </summary>
        private ulong GetLocalRevision(byte[] thumbnail)
        {
            ulong revision = 0;
            if (thumbnail.SequenceEqual(ListStoreItemDisplayOutputThumbnail.GenericPreview)) revision = ListStoreItemDisplayOutputThumbnail.ThumbnailRevisionGenericPreview;
            else if (thumbnail.SequenceEqual(ListStoreItemDisplayOutputThumbnail.NoSignalPreview)) revision = ListStoreItemDisplayOutputThumbnail.ThumbnailRevisionNoSignal;
            else if (thumbnail.SequenceEqual(ListStoreItemDisplayOutputThumbnail.VinNotPluggedPreview)) revision = ListStoreItemDisplayOutputThumbnail.ThumbnailRevisionNoCable;
            return revision;
        }
    }
}
