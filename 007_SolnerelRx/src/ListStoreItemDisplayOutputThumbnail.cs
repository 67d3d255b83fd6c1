/*
 * Builds the list-store items that show display outputs and transmitters: thumbnail items hold a
 * scaled Pixbuf, a revision number and an encryption flag, and info items hold identity, name,
 * connection state and a key combination. Transmitter items take raw preview content through
 * Update, map negative widths onto shared placeholder images, dim captured content when the stream
 * is not encrypted, and scale the result to fit the 90 by 48 box. Aggregation items stand for a
 * display output layout, and InitLayouts must run first so that one tiled preview per layout id is
 * in the shared static map that the aggregation constructor and Update read. Each Update returns
 * true when something visible changed, so callers can decide whether to refresh the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solnerel.Device.SharedResources.Images;
using Solnerel.Types;
using Gdk;
using InterpType = Gdk.InterpType;

namespace Solnerel.Rx
{
    #region Abstract ListStoreItemDisplayOutputThumbnail

    /// <summary>
    /// Base for thumbnail items. Equality needs the same run-time type, the same encryption flag,
    /// Equals between the two Pixbufs, and the same Ids in any order. ThumbnailRevision is not part
    /// of equality.
    /// </summary>
    internal abstract class ListStoreItemDisplayOutputThumbnail : IEquatable<ListStoreItemDisplayOutputThumbnail>
    {
        // Keep in sync with TransmitterPreviewService.cs
        // Messages can only be sent with positive values to avoid Status Message status being passed as Content type
        public const ulong ThumbnailRevisionNotResponsive = 0xFFFFFFFFFFFFFFFE;
        /// <summary>
        /// These sentinel revisions sit at the top of the ulong range. UpdateThumbnail counts any
        /// change of revision as a change, so moving between two sentinels, or from a content
        /// revision to a sentinel, is reported.
        /// </summary>
        public const ulong ThumbnailRevisionWhiteListMismatch = 0xFFFFFFFFFFFFFFFD;
        public const ulong ThumbnailRevisionPrivacy = 0xFFFFFFFFFFFFFFFC;
        public const ulong ThumbnailRevisionGenericPreview = 0xFFFFFFFFFFFFFFFB;
        public const ulong ThumbnailRevisionDynamicPreview = 0xFFFFFFFFFFFFFFFA;
        public const ulong ThumbnailRevisionTiledPreview = 0xFFFFFFFFFFFFFFF9;
        // Keep in sync with TransmitterPreviewService.cs END

        public static readonly double ThumbnailHeight = 48;
        /// <summary>
        /// Kept as doubles so the ratio and normalized-region arithmetic runs in floating point.
        /// They are cast to int only where a pixel size is needed.
        /// </summary>
        public static readonly double ThumbnailWidth = 90;

        /// <summary>
        /// Each placeholder is decoded from embedded bytes and scaled to the thumbnail box once,
        /// during type initialization. Every instance shares these objects: aggregation items
        /// assign them by reference, and transmitter items avoid disposing them.
        /// </summary>
        public static readonly Pixbuf TiledThumbnail = new Pixbuf(TiledPreview.AsBytes).ScaleSimple(
            (int)ThumbnailWidth, (int)ThumbnailHeight,
            InterpType.Bilinear);

        public static readonly Pixbuf DynamicThumbnail = new Pixbuf(DynamicPreview.AsBytes).ScaleSimple(
            (int)ThumbnailWidth, (int)ThumbnailHeight,
            InterpType.Bilinear);

        public static readonly Pixbuf ContactAdminThumbnail =
            new Pixbuf(ContactAdmin.AsBytes).ScaleSimple((int)ThumbnailWidth, (int)ThumbnailHeight,
                InterpType.Bilinear);

        public static readonly Pixbuf VinNotPluggedThumbnail =
            new Pixbuf(VInNotPlugged.AsBytes).ScaleSimple((int)ThumbnailWidth, (int)ThumbnailHeight,
                InterpType.Bilinear);

        public static readonly Pixbuf NoSignalThumbnail = new Pixbuf(NoSignal.AsBytes).ScaleSimple(
            (int)ThumbnailWidth, (int)ThumbnailHeight,
            InterpType.Bilinear);

        public static readonly Pixbuf TxLostThumbnail =
            new Pixbuf(TransmitterLost.AsBytes).ScaleSimple((int)ThumbnailWidth, (int)ThumbnailHeight,
                InterpType.Bilinear);

        public static readonly Pixbuf PrivacyThumbnail = new Pixbuf(MonitorPreview.AsBytes).ScaleSimple(
            (int)ThumbnailWidth, (int)ThumbnailHeight, InterpType.Bilinear);

        public static readonly Pixbuf GenericThumbnail =
            new Pixbuf(GenericPreview.AsBytes).ScaleSimple((int)ThumbnailWidth, (int)ThumbnailHeight,
                InterpType.Bilinear);

        public static readonly Pixbuf ErrorThumbnail =
            new Pixbuf(MonitorPreviewGenerationError.AsBytes).ScaleSimple((int)ThumbnailWidth, (int)ThumbnailHeight,
                InterpType.Bilinear);

        /// <summary>
        /// Filled by InitLayouts with one pre-rendered tiled preview per layout id. Aggregation
        /// items fall back to TiledThumbnail for a layout id that is not in this map.
        /// </summary>
        public static Dictionary<int, Pixbuf> TiledPreviewByLayoutId { get; protected set;  } = new Dictionary<int, Pixbuf>();

        // 
        // Constructors
        //

        protected ListStoreItemDisplayOutputThumbnail(List<StreamId> ids)
        {
            // A null list is rejected here. The parameterless constructor instead keeps the empty
            // list from the property initializer.
            Ids = ids ?? throw new ArgumentNullException(nameof(ids), "The parameter can't be null.");
        }

        protected ListStoreItemDisplayOutputThumbnail()
        {
        }

        // 
        // Properties
        //

        public List<StreamId> Ids { get; protected set; } = new List<StreamId>();

        /// <summary>
        /// May be null: an aggregation item for a null or non-tiled layout has no thumbnail until
        /// Update gives it one.
        /// </summary>
        public Pixbuf Thumbnail { get; protected set; }

        public ulong ThumbnailRevision { get; protected set; }

        /// <summary>
        /// Starts as true, so a new item is treated as encrypted until an Update reports otherwise.
        /// </summary>
        public bool IsStreamEncrypted { get; protected set; } = true;

        //
        // Public methods
        //

        public static bool operator ==(ListStoreItemDisplayOutputThumbnail left, ListStoreItemDisplayOutputThumbnail right)
        {
            // Covers the same instance and the case where both sides are null.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // Exactly one side is null at this point, because the both-null case returned earlier.
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ListStoreItemDisplayOutputThumbnail left,
            ListStoreItemDisplayOutputThumbnail right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListStoreItemDisplayOutputThumbnail);
        }

        public bool Equals(ListStoreItemDisplayOutputThumbnail other)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // The Ids lists are compared only when the cheaper checks on the encryption flag and
            // the thumbnail have passed.
            var areEqual = IsStreamEncrypted == other.IsStreamEncrypted
                           && Equals(Thumbnail, other.Thumbnail);
            if (areEqual)
            {
                // One list null and the other not makes the items unequal. Two null lists count as
                // equal.
                if ((Ids == null) != (other.Ids == null))
                {
                    areEqual = false;
                }
                else if (Ids != null)
                {
                    // A difference in count rules out equality before any sorting is done.
                    if (Ids.Count != other.Ids.Count)
                    {
                        areEqual = false;
                    }
                    else
                    {
                        // Both lists are sorted before comparing, so [B, A] equals [A, B].
                        // Duplicates still matter: [A, A, B] is not equal to [A, B, B]. Sorting
                        // uses the default comparer for StreamId.
                        var a = Ids.OrderBy(s => s);
                        var b = other.Ids.OrderBy(s => s);
                        areEqual = a.SequenceEqual(b);
                    }
                }
            }

            return areEqual;
        }

        public override int GetHashCode()
        {
            // Each step shifts the running hash left by two, ORs in the value shifted right by 30,
            // and adds the next field's hash. A null field adds zero.
            var hash = Thumbnail?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + (Thumbnail?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + (Ids?.GetHashCode() ?? 0);
            return hash;
        }

        public ListStoreItemDisplayOutputThumbnail ShallowClone()
        {
            // MemberwiseClone copies only references, so the clone shares the Ids list and the
            // Pixbuf with this item. A later Ids.Add on either item shows up in both.
            return MemberwiseClone() as ListStoreItemDisplayOutputThumbnail;
        }
    }

    #endregion

    #region ListStoreItemDisplayOutputThumbnailAggregation

    /// <summary>
    /// Represents a display output layout. Its thumbnail is a placeholder, a shared per-layout
    /// tiled preview, or the Pixbuf of the transmitter that fills the screen. Its encryption flag
    /// combines the flags of its streams.
    /// </summary>
    internal class ListStoreItemDisplayOutputThumbnailAggregation : ListStoreItemDisplayOutputThumbnail
    {
        /// <summary>
        /// Set by InitLayouts and read by DrawTiledRegionPreview to find the regions of this item's
        /// layout.
        /// </summary>
        public static Dictionary<int, DisplayOutputLayoutRegions> LayoutRegionByLayoutId { get; set; }

        /// <summary>
        /// Makes InitLayouts run only once per process. A second call returns at once, even when it
        /// is given a different map.
        /// </summary>
        private static bool layoutsInitialized = false;

        /// <summary>
        /// For each layout, draws a blue-filled 90 by 48 image with a black outer border and a
        /// white outline for each region, then stores it in TiledPreviewByLayoutId.
        /// </summary>
        public static void InitLayouts(Dictionary<int, DisplayOutputLayoutRegions> layoutRegionByLayoutId)
        {
            if (layoutsInitialized)
            {
                return;
            }

            // The map is stored before rendering starts, so it is available even if rendering a
            // later layout throws.
            LayoutRegionByLayoutId = layoutRegionByLayoutId;
            foreach (var layoutAndRegionsKeyValue in layoutRegionByLayoutId)
            {
                var layoutId = layoutAndRegionsKeyValue.Key;
                var regions = layoutAndRegionsKeyValue.Value;
                // A fresh ARGB surface and context are made for each layout. Both are disposed at
                // the end of each loop pass through the using declarations.
                using var surface = new Cairo.ImageSurface(Cairo.Format.Argb32, (int)ThumbnailWidth, (int)ThumbnailHeight);
                using var context = new Cairo.Context(surface);

                //draw background
                var backgrundColor = new Cairo.Color(120 / 255.0, 150 / 255.0, 202 / 255.0);
                // The background colour is set at full opacity and fills the whole box before any
                // border is drawn.
                context.SetSourceRGBA(backgrundColor.R, backgrundColor.G, backgrundColor.B, 1);
                context.Rectangle(0, 0, ThumbnailWidth, ThumbnailHeight);
                context.Fill();
                //draw border
                context.Rectangle(0, 0, ThumbnailWidth, ThumbnailHeight);
                context.SetSourceRGBA(0, 0, 0, 1);
                context.LineWidth = 1;
                context.Stroke();

                // Region coordinates are normalized to 0..1 and multiplied by the box size. For
                // example, Left 0.5 and Width 0.5 give x 45 and width 45 pixels.
                foreach(var regionAndRegionsKeyValue in regions.RegionsByIndex)
                {
                    var regionIndex = regionAndRegionsKeyValue.Key;
                    var region = regionAndRegionsKeyValue.Value;
                    var cairoNormalizedCenter = new Cairo.Rectangle(region.Left * ThumbnailWidth, region.Top * ThumbnailHeight, region.GetSize().Width * ThumbnailWidth, region.GetSize().Height * ThumbnailHeight);

                    //draw background
                    context.SetSourceRGBA(backgrundColor.R, backgrundColor.G, backgrundColor.B, 1);
                    context.Fill();
                    //draw border
                    context.Rectangle(region.Left * ThumbnailWidth, region.Top * ThumbnailHeight, region.GetSize().Width * ThumbnailWidth, region.GetSize().Height * ThumbnailHeight);
                    // Each region gets a 1-pixel white outline so adjacent tiles stay visible
                    // against the shared blue background.
                    context.SetSourceRGBA(1, 1, 1, 1);
                    context.LineWidth = 1;
                    context.Stroke();

                    //main border
                    context.Rectangle(0, 0, ThumbnailWidth, ThumbnailHeight);
                    context.SetSourceRGBA(0, 0, 0, 1);
                    context.LineWidth = 1;
                    context.Stroke();
                }
                // Dictionary.Add throws if the layout id is already in the map.
                TiledPreviewByLayoutId.Add(layoutId, new Pixbuf(surface, 0, 0, surface.Width, surface.Height));
            }
            // The flag is set only after every layout has rendered. If an exception occurs partway
            // through, the flag stays false and a later call renders again.
            layoutsInitialized = true;
        }

        /// <summary>
        /// Gathers the valid streams of the layout and picks a starting thumbnail from the layout
        /// type. Single and other layouts keep a null thumbnail until Update supplies one.
        /// </summary>
        public ListStoreItemDisplayOutputThumbnailAggregation(DisplayOutputLayout layout)
        {
            this.layout = layout;
            Thumbnail = null;
            IsStreamEncrypted = true;

            // With a null layout the item keeps empty Ids and no thumbnail, and Update always
            // returns false.
            if (layout == null)
            {
                return;
            }

            foreach (var stream in layout.Streams)
            {
                // Invalid stream entries are skipped, so Ids and the encryption map cover only
                // real streams.
                if (stream.IsValid())
                {
                    Ids.Add(stream);

                    // Each transmitter starts out as encrypted. Two streams with the same Uuid
                    // share one entry.
                    encryptedStreamsByTransmitterUuid[stream.Uuid] = true;
                }
            }

            // A dynamic full-screen layout with no valid full-screen stream shows the dynamic
            // placeholder until a stream is assigned.
            if (this.layout.Layout == DisplayOutputLayoutType.DynamicFullscreen && !layout.GetFullScreenStream().IsValid())
            {
                UpdateThumbnail(ThumbnailRevisionDynamicPreview, DynamicThumbnail);
            }
            else if (this.layout.Layout == DisplayOutputLayoutType.Tiled)
            {
                // A tiled layout uses the preview rendered by InitLayouts when one exists for its
                // layout id, and the generic tiled placeholder otherwise.
                if(TiledPreviewByLayoutId.TryGetValue(this.layout.LayoutId, out var prefabLayoutthumbnail))
                {
                    UpdateThumbnail(ThumbnailRevisionTiledPreview, prefabLayoutthumbnail);
                }
                else
                {
                    UpdateThumbnail(ThumbnailRevisionTiledPreview, TiledThumbnail);
                }
            }
        }

        private ListStoreItemDisplayOutputThumbnailAggregation() : base()
        {
        }

        //
        // Public methods
        //

        public bool Update(IDictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter> transmitterThumbnailsByStreamId)
        {
            // An item without a layout never changes and returns false.
            if (layout == null)
            {
                return false;
            }

            var indetermintate = false;

            // Single and dynamic full-screen layouts copy the thumbnail of the one full-screen
            // stream, looked up by StreamId.
            if (layout.Layout == DisplayOutputLayoutType.Single || layout.Layout == DisplayOutputLayoutType.DynamicFullscreen)
            {
                var transmitter = layout.GetFullScreenStream();
                if (transmitterThumbnailsByStreamId.TryGetValue(transmitter, out var thumbnail))
                {
                    // The transmitter's Pixbuf is shared by reference, not copied. A new revision
                    // or a different Pixbuf instance counts as a change.
                    indetermintate = UpdateThumbnail(thumbnail.ThumbnailRevision, thumbnail.Thumbnail);

                    // A change in the encryption flag alone is also reported as a change.
                    if (thumbnail.IsStreamEncrypted != IsStreamEncrypted)
                    {
                        IsStreamEncrypted = thumbnail.IsStreamEncrypted;
                        indetermintate = true;
                    }
                }
                else if(layout.Layout == DisplayOutputLayoutType.DynamicFullscreen && !transmitter.IsValid())
                {
                    // The dynamic placeholder is restored when no stream is assigned.
                    // IsStreamEncrypted is reset to true, and the returned flag reflects only the
                    // thumbnail change.
                    indetermintate = UpdateThumbnail(ThumbnailRevisionDynamicPreview, DynamicThumbnail);
                    IsStreamEncrypted = true;
                }

            }
            else if (layout.Layout == DisplayOutputLayoutType.Tiled)
            {
                // The tiled preview is assigned directly. This neither changes the revision nor
                // counts toward the return value.
                if (TiledPreviewByLayoutId.TryGetValue(layout.LayoutId, out var layoutPrefab))
                {
                    Thumbnail = layoutPrefab;
                }

                // Only transmitters whose Uuid was registered in the constructor are updated.
                // Thumbnails of unrelated transmitters in the dictionary are ignored.
                foreach (var transmitter in transmitterThumbnailsByStreamId)
                {
                    if (encryptedStreamsByTransmitterUuid.ContainsKey(transmitter.Key.Uuid))
                    {
                        encryptedStreamsByTransmitterUuid[transmitter.Key.Uuid] = transmitter.Value.IsStreamEncrypted;
                    }
                }

                // The layout counts as encrypted only if every stream is. For example, {true,
                // false} gives false, and an empty map gives true because All holds on an empty
                // set.
                var newIsEncrypted = encryptedStreamsByTransmitterUuid.Values.All(v => v);

                if (IsStreamEncrypted != newIsEncrypted)
                {
                    IsStreamEncrypted = newIsEncrypted;
                    indetermintate = true;
                }
            }

            return indetermintate;
        }

        //
        // Private methods
        //

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Composes a tiled thumbnail by loading the layout preview back from a PNG file, painting
        /// each assigned transmitter's thumbnail into its region, and redrawing the borders. The
        /// round trip through a file is needed because the Cairo surfaces here are built from PNG
        /// files.
        /// </summary>
        private void DrawTiledRegionPreview(Pixbuf tiledLayoutBuffer)
        {
            // One fixed file path is reused, so each write replaces the previous contents.
            var filename = $"//tmp//TxPreviewThumbnail.png";

            try
            {
                // An IOException is logged and drawing continues.
                File.WriteAllBytes(filename, tiledLayoutBuffer.SaveToBuffer("png"));
            }
            catch (IOException ex)
            {
                Log.Error($"Failed to save contents of TX preview image file {filename}", ex);
            }

            // Nothing is drawn, and Thumbnail stays as it was, when the layout id has no region
            // data.
            if (LayoutRegionByLayoutId.TryGetValue(layout.LayoutId, out var regions))
            {
                using var surface = new Cairo.ImageSurface(filename);
                using var context = new Cairo.Context(surface);

                var backgrundColor = new Cairo.Color(120 / 255.0, 150 / 255.0, 202 / 255.0);
                //draw regions
                foreach (var region in regions.RegionsByIndex)
                {
                    var regionIndex = region.Key;
                    var regionValue = region.Value;
                    // The region index is used as a position in layout.Streams. ElementAtOrDefault
                    // returns null when the index is past the end.
                    var transmitterUuid = layout.Streams.ElementAtOrDefault(regionIndex);

                    // Normalized region bounds in pixels. For example, Top 0.5 and Height 0.5 give
                    // y 24 and height 24.
                    var bounds = new Cairo.Rectangle(regionValue.Left * ThumbnailWidth, regionValue.Top * ThumbnailHeight, regionValue.GetSize().Width * ThumbnailWidth, regionValue.GetSize().Height * ThumbnailHeight);

                    // A region is painted only when it has a stream that is not Unused and whose
                    // transmitter item is known.
                    if (transmitterUuid != null
                        && transmitterUuid != StreamId.Unused
                        && listStoreItemByStreamId.TryGetValue(transmitterUuid, out var listStoreItem))
                    {
                        // Save and Restore wrap the translate and scale, so the borders drawn
                        // afterwards use unscaled coordinates.
                        context.Save();
                        try
                        {
                            // Each region's image goes through the same file, which overwrites the
                            // layout preview written earlier. The base surface is already loaded
                            // by this point.
                            File.WriteAllBytes(filename, listStoreItem.Thumbnail.SaveToBuffer("png"));
                        }
                        catch (IOException ex)
                        {
                            Log.Error($"Failed to write thumbnail contents to file {filename}", ex);
                        }

                        using var image = new Cairo.ImageSurface(filename);
                        // Scale factors fit the transmitter image into the region. For example, a
                        // 90 by 48 image in a 45 by 24 region gives 0.5 and 0.5.
                        var matX = (float)bounds.Width / image.Width;
                        var matY = (float)bounds.Height / image.Height;
                        context.Translate(bounds.X, bounds.Y);
                        context.Scale(matX, matY);
                        context.SetSource(image);
                        context.Paint();
                        context.Restore();
                    }


                    // The white region outline is drawn after any painted image, so it stays
                    // visible on top.
                    context.Rectangle(regionValue.Left * ThumbnailWidth, regionValue.Top * ThumbnailHeight, regionValue.GetSize().Width * ThumbnailWidth, regionValue.GetSize().Height * ThumbnailHeight);
                    context.SetSourceRGBA(1, 1, 1, 1);
                    context.LineWidth = 1;
                    context.Stroke();

                    //main border
                    context.Rectangle(0, 0, ThumbnailWidth, ThumbnailHeight);
                    context.SetSourceRGBA(0, 0, 0, 1);
                    context.LineWidth = 1;
                    context.Stroke();
                }
                // The composed surface becomes the new Thumbnail. This does not change
                // ThumbnailRevision.
                Thumbnail = new Pixbuf(surface, 0, 0, surface.Width, surface.Height);
            }
        }


        private DisplayOutputLayout layout;

        /// <summary>
        /// A change of revision or a different picture instance counts as a change.
        /// </summary>
        private bool UpdateThumbnail(ulong revision, Pixbuf thumbnail)
        {
            // Pixbufs are compared by reference. Passing the same shared placeholder with the same
            // revision returns false, but a new Pixbuf with identical pixels returns true.
            if (ThumbnailRevision != revision || !ReferenceEquals(Thumbnail, thumbnail))
            {
                ThumbnailRevision = revision;
                Thumbnail = thumbnail;
                return true;
            }

            return false;
        }

        #region Private members

        /// <summary>
        /// Read by DrawTiledRegionPreview to find the transmitter item shown in each region.
        /// </summary>
        private readonly Dictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter> listStoreItemByStreamId =
            new Dictionary<StreamId, ListStoreItemDisplayOutputThumbnailTransmitter>();

        /// <summary>
        /// One encryption flag per transmitter Uuid, seeded as true in the constructor and
        /// refreshed in Update. The capacity of 1 is only a starting size.
        /// </summary>
        private Dictionary<string, bool> encryptedStreamsByTransmitterUuid = new Dictionary<string, bool>(1);

        #endregion
    }

    #endregion

    #region ListStoreItemDisplayOutputThumbnailTransmitter

    /// <summary>
    /// Holds one transmitter's preview. This item owns its scaled Thumbnail, and the raw image it
    /// was made from is kept so dimming can be applied again later.
    /// </summary>
    internal class ListStoreItemDisplayOutputThumbnailTransmitter : ListStoreItemDisplayOutputThumbnail
    {
        public ListStoreItemDisplayOutputThumbnailTransmitter(List<StreamId> id) : base(id)
        {
            // A private copy, because both Update overloads dispose the previous Thumbnail and the
            // shared placeholder must not be disposed.
            Thumbnail = TxLostThumbnail?.Copy();
            // NotResponsive is the starting revision, so the first Update with any other revision
            // replaces the lost placeholder.
            ThumbnailRevision = ThumbnailRevisionNotResponsive;
        }

        private ListStoreItemDisplayOutputThumbnailTransmitter() : base()
        {
        }

        //
        // Public members
        //

        public bool IsPrivacyThumbnail { get; private set; }

        /// <summary>
        /// Takes an already decoded Pixbuf. The item stores its own copy, so the caller keeps
        /// ownership of the argument.
        /// </summary>
        public bool Update(ulong revision, Pixbuf thumbnail, bool isStreamEncrypted)
        {
            var isUpdated = false;

            // The image is replaced only when the revision changes. A different Pixbuf sent with
            // the same revision is ignored.
            if (revision != ThumbnailRevision)
            {
                ThumbnailRevision = revision;
                var prevThumbnail = Thumbnail;
                Thumbnail = thumbnail?.Copy();
                // The old copy is disposed only after the new one is assigned, so Thumbnail never
                // points at a disposed buffer.
                prevThumbnail?.Dispose();
                isUpdated = true;
            }

            if (isStreamEncrypted != IsStreamEncrypted)
            {
                IsStreamEncrypted = isStreamEncrypted;
                isUpdated = true;
            }

            // Always clears the privacy flag. Clearing it does not count as an update.
            IsPrivacyThumbnail = false;

            return isUpdated;
        }

        /// <summary>
        /// Takes raw image content whose Size.Width carries meaning: a positive width is a captured
        /// PNG, a negative width names a ThumbnailType, and zero or a missing size means no image.
        /// </summary>
        public bool Update(ulong revision, ImageFileContent value, bool isStreamEncrypted, bool isPrivacyThumbnail)
        {
            var isUpdated = false;
            Pixbuf prevThumbnail = null;
            // Saves whether the image being replaced came from a capture, because only such images
            // are disposed here.
            var isOriginalTransmitterThumbnailFromCapturePrevious = false;

            // Here we store the original pixels also for thumbnails with zero content width (error, privacy etc. pictures)
            // to be able to dim it in 'isStreamEncrypted == false' case too in this usual scenario:
            // 1. TX A is paired to a RX. It's initial publish status is 'encrypted'
            // 2. Another TX X is not paired. Its publish status is 'unsaturated' because it doesn't have a wallpaper.
            // 3. A is hotplugged into one of the 4 monitor outputs. TX A is detected as already 'paired' and the publish status changes to 'unencrypted'.
            // All fine up to here!
            // 4. X is hotplugged into the same monitor output, TX X is paired, the publish status None -> Unsaturated.
            // --- start of the issue scenario ---
            // 5. A is disconnected. The previously shown 'unencrypted' publish status by A is turned on X. The default unpaired is used. Also publish status device events for A are not sent any more, because A is physically disconnected. (Not to be confused with the 'AllStreamsEncrypted' case which doesn't have the initial 'encrypted' publish status from the TX.)
            if (revision != ThumbnailRevision)
            {
                ThumbnailRevision = revision;
                // The previous original is kept aside until the new thumbnail is built, and then
                // disposed if it came from a capture.
                prevThumbnail = originalTransmitterThumbnail;
                isOriginalTransmitterThumbnailFromCapturePrevious = isOriginalTransmitterThumbnailFromCapture;

                if(value !=null && value.Size != null)
                {
                    if (value.Size.Width > 0)
                    {
                        // Captured content is decoded into a new Pixbuf owned by this item.
                        originalTransmitterThumbnail = new Pixbuf(value.Content);
                        isOriginalTransmitterThumbnailFromCapture = true;
                    }
                    else if (value.Size.Width < 0)
                    {
                        // The magnitude of a negative width is the ThumbnailType value. For
                        // example, a width of -N selects type N.
                        switch ((ThumbnailType)(value.Size.Width * -1))
                        {
                            case ThumbnailType.PreviewGenerationError:
                                originalTransmitterThumbnail = ErrorThumbnail;
                                break;
                            case ThumbnailType.TxNotPaired:
                                originalTransmitterThumbnail = PrivacyThumbnail;
                                break;
                            case ThumbnailType.VInCableBroken:
                                // When the marker file existed at construction, no-signal style
                                // previews are replaced with no image.
                                originalTransmitterThumbnail = hideNoSignalPreview ? null : VinNotPluggedThumbnail;
                                break;
                            case ThumbnailType.OsVideoLinkNotAvailable:
                                originalTransmitterThumbnail = hideNoSignalPreview ? null : NoSignalThumbnail;
                                break;
                            default:
                                // Unknown types show no image rather than an arbitrary
                                // placeholder.
                                originalTransmitterThumbnail = null;
                                break;
                        }

                        // Placeholders are marked as not captured, so they are never dimmed and
                        // never disposed here.
                        isOriginalTransmitterThumbnailFromCapture = false;
                    }
                    else
                    {
                        // A zero width carries no image.
                        originalTransmitterThumbnail = null;
                        isOriginalTransmitterThumbnailFromCapture = false;
                    }
                }
                else
                {
                    originalTransmitterThumbnail = null;
                    isOriginalTransmitterThumbnailFromCapture = false;
                }
                // A new revision always counts as an update, even when the new image is null, as
                // the old one was.
                isUpdated = true;
            }

            if (isStreamEncrypted != IsStreamEncrypted)
            {
                IsStreamEncrypted = isStreamEncrypted;
                isUpdated = true;
            }

            if (isPrivacyThumbnail != IsPrivacyThumbnail)
            {
                IsPrivacyThumbnail = isPrivacyThumbnail;
                isUpdated = true;
            }

            // The scaled thumbnail is rebuilt from the kept original whenever anything changed.
            // When only the encryption flag changes, this lets dimming be applied or removed
            // without new content.
            if (isUpdated)
            {
                // DisplayOutputPreviewGet can return 3 lik types of thumbnails atm
                // "NoSignal.png" thumbnails sent by FW:
                // 1) "NoSignal"        - OS video link is no longer / not yet detected
                // 2) "VInNotPlugged"   - Video input cable broken
                // 3) "Capture content" - Positive Width is captured content. Expected image format is PNG
                // 4) "Error thumbnails"- CaptureThumbnailError & TransmitterNotPaired tampering thumbnails
                //                        are send as off-screen-draw for the critical error message UI elements (for non-unenc screens).
                //                        Capture buffer preview is not available because the capture stops.

                // Create a new pix buffer not to have any issues with the ThumbnailCache.
                Pixbuf prev = originalTransmitterThumbnail?.Copy();
                // Copy pixel settings, so that new saturated buffer has the same setting as the original.
                originalTransmitterThumbnail?.CopyOptions(prev);

                // Only captured content is dimmed, and only when the stream is not encrypted. In
                // GDK, saturation 1.0 keeps the colours, and pixelate true fades pixels in a
                // checkerboard pattern.
                if (!IsStreamEncrypted && isOriginalTransmitterThumbnailFromCapture)
                {
                    // Just edits this new buffer in-place.
                    originalTransmitterThumbnail?.SaturateAndPixelate(prev, 1.0f, true);
                }

                // The old scaled thumbnail is held so it can be disposed after the new one
                // replaces it.
                var original = Thumbnail;
                // Maintain the aspect ratio
                var ratio = prev == null
                                ? 0
                                : Math.Min(ThumbnailHeight / prev.Height,
                                    ThumbnailWidth / prev.Width);
                // The ratio fits the image inside 90 by 48. For example, 1920 by 1080 gives
                // min(48/1080, 90/1920) ≈ 0.0444, which scales to 85 by 48. A null original leaves
                // Thumbnail null.
                Thumbnail = prev?.ScaleSimple((int)(prev.Width * ratio), (int)(prev.Height * ratio),
                    InterpType.Bilinear);

                // The flag was saved before the new content overwrote it, because it has to
                // describe the image being disposed, not the new one.
                if (isOriginalTransmitterThumbnailFromCapturePrevious)
                {
                    // Thumbnail cache only takes care of disposing images captured from the tx.
                    // The ones never downloaded over network, error, privacy etc. thumbnails should be disposed here.
                    prevThumbnail?.Dispose();
                }

                // prev was only an intermediate copy, because ScaleSimple returns a new Pixbuf.
                prev?.Dispose();
                original?.Dispose();
            }

            return isUpdated;
        }

        //
        // Public methods
        //

        public override string ToString()
        {
            // Ids are joined with " | ", for example "A | B". The text only says whether a
            // thumbnail is present and never shows the image data.
            var ids = "none";
            if (Ids != null)
            {
                ids = string.Join(" | ", Ids.Select(id => id.ToString()));
            }

            return $"{nameof(Ids)} = {ids}, {nameof(Thumbnail)} = {(Thumbnail == null ? "no thumbnail" : "thumbnail present")}, {nameof(IsStreamEncrypted)} = {IsStreamEncrypted}";
        }

        #region Private members

        /// <summary>
        /// Checked once, when the item is constructed. Creating or deleting the marker file later
        /// does not affect existing items.
        /// </summary>
        private readonly bool hideNoSignalPreview = File.Exists("/rw/config/HideNoSignal");

        /// <summary>
        /// The unscaled source image: a decoded capture owned by this item, a shared placeholder,
        /// or null.
        /// </summary>
        private Pixbuf originalTransmitterThumbnail;

        /// <summary>
        /// True only when originalTransmitterThumbnail was decoded from captured content. This
        /// controls both dimming and disposal.
        /// </summary>
        private bool isOriginalTransmitterThumbnailFromCapture;

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        #endregion
    }

    #endregion

    #region ListStoreItemInfo

    /// <summary>
    /// Base for list entries that describe a source by Uuid and name, with its connection state,
    /// wake-up ability, encryption and key combination. Equality and hashing cover all six of these
    /// values.
    /// </summary>
    internal abstract class ListStoreItemInfo : IEquatable<ListStoreItemInfo>, IDeepCloneable
    {
        //
        // Constructors
        //
        
        protected ListStoreItemInfo(string uuid, KeyCombination keyCombination)
        {
            Uuid = uuid;
            // A null key combination is stored as KeyCombination.None, so the property is never
            // null after construction.
            KeyCombination = keyCombination ?? KeyCombination.None;
        }

        //
        // Properties
        //
        
        public string Uuid { get; private set; }
        
        public string Name { get; protected set; }

        /// <summary>
        /// New items start as NoSignal until ConnectableState is set from inside the assembly.
        /// </summary>
        public ConnectableState ConnectableState { get; internal set; } = ConnectableState.NoSignal;

        public bool CanBeWakenUp { get; protected set; } = true;

        public bool AreAllStreamsEncrypted { get; protected set; } = true;

        public KeyCombination KeyCombination { get; protected set; } = KeyCombination.None;
        
        public abstract bool IsAggregation { get; }

        //
        // Public methods
        //

        public bool Update(KeyCombination keyCombination)
        {
            // Null is normalized to None before comparing, so passing null to an item that already
            // has None reports no change.
            var newKeyCombination = keyCombination ?? KeyCombination.None;

            if (KeyCombination != newKeyCombination)
            {
                KeyCombination = newKeyCombination;
                return true;
            }
            
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ListStoreItemInfo);
        }

        public bool Equals(ListStoreItemInfo other)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Uuid, name, state, wake-up flag, key combination and encryption must all match.
            // KeyCombination is compared with ==.
            return Uuid == other.Uuid
                   && Name == other.Name
                   && ConnectableState == other.ConnectableState
                   && CanBeWakenUp == other.CanBeWakenUp
                   && KeyCombination == other.KeyCombination
                   && AreAllStreamsEncrypted == other.AreAllStreamsEncrypted;
        }

        public override int GetHashCode()
        {
            // Same shift, OR and add mixing as the thumbnail hash, applied to all six fields. Null
            // strings and a null key combination add zero.
            var hash = Uuid?.GetHashCode() ?? 0;
            hash = ((hash << 2) | (hash >> 30)) + (Name?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + ConnectableState.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + CanBeWakenUp.GetHashCode();
            hash = ((hash << 2) | (hash >> 30)) + (KeyCombination?.GetHashCode() ?? 0);
            hash = ((hash << 2) | (hash >> 30)) + AreAllStreamsEncrypted.GetHashCode();
            return hash;
        }

        /// <summary>
        /// The protected overload copies the base fields onto an instance it is given.
        /// </summary>
        public abstract object DeepClone();

        //
        // Protected methods
        //

        protected virtual object DeepClone(object obj)
        {
            // A null target gives null back.
            if (obj == null)
            {
                return null;
            }

            // An object that is not a ListStoreItemInfo is returned unchanged without any field
            // copied.
            if (obj is ListStoreItemInfo newListStoreItemInfo)
            {
                newListStoreItemInfo.Uuid = Uuid;
                newListStoreItemInfo.Name = Name;
                newListStoreItemInfo.ConnectableState = ConnectableState;
                newListStoreItemInfo.CanBeWakenUp = CanBeWakenUp;

                if (KeyCombination != null)
                {
                    // A new KeyCombination is built from the active key and dead keys, so the
                    // clone does not share this item's instance.
                    newListStoreItemInfo.KeyCombination = new KeyCombination(KeyCombination.ActiveKey, KeyCombination.DeadKeys);
                }
                else
                {
                    newListStoreItemInfo.KeyCombination = KeyCombination.None;
                }

                // Fields of derived types are not touched here.
                newListStoreItemInfo.AreAllStreamsEncrypted = AreAllStreamsEncrypted;
            }

            return obj;
        }
    }

    #endregion
}
