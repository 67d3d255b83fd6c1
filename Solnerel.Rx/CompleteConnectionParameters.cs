/*
 * Turns a connection mapping and the caller's stream, audio-only stream and transmitter
 * dictionaries into one settings object whose properties can only be set from within the class,
 * apart from BackChannelShouldBeStarted with its internal setter. The constructor first wraps the
 * dictionaries and copies the plain values, then derives two results from the display layouts: the
 * UUID of the stream that receives back-channel audio, and a map from each analog output to a
 * display, region and playback mode. ToString writes every dictionary and flag as a text block,
 * and DeepClone builds new dictionaries so a copy does not share them with the original.
 */
namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using Solnerel.Types;

    /// <summary>
    /// Snapshot of the connection settings: streams, display layouts, audio output sources and
    /// back-channel target. The dictionaries are wrapped read-only, and DeepClone copies them.
    /// </summary>
    public class CompleteConnectionParameters : IDeepCloneable
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(
            NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Used for the line-in source. Display -1 and region -1 name no real output or region.
        /// Callers can compare against this shared instance.
        /// </summary>
        internal static RxRegionAudioPlaybackSelection AutoDetectLineIn { get; } =
            new RxRegionAudioPlaybackSelection
            {
                DisplayOutputId = (RxDisplayOutputId)(-1),
                RegionId = -1,
                AudioPlayback = RxRegionAudioPlayback.Foreground
            };

        /// <summary>
        /// The mapping is dereferenced at once, so a null connectionMapping throws
        /// NullReferenceException. A null dictionary argument, or a null DisplayOutputLayoutById in
        /// the mapping, makes the ReadOnlyDictionary constructor throw ArgumentNullException.
        /// </summary>
        public CompleteConnectionParameters(
            ConnectionMapping connectionMapping,
            Dictionary<string, string> transmitterAddressByUuid,
            Dictionary<StreamId, StreamInfo> availableStreamsById,
            Dictionary<string, StreamId> availableAudioOnlyStreamsByUuid,
            bool usbFocusChangingByHotkeys)
        {
            // The read-only wrappers hold the caller's dictionaries without copying them, so later
            // changes by the caller will show through here.
            this.DisplayOutputLayoutById =
                new ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout>(
                    connectionMapping.DisplayOutputLayoutById);
            this.AvailableStreamsById =
                new ReadOnlyDictionary<StreamId, StreamInfo>(availableStreamsById);
            this.AvailableAudioOnlyStreamsByUuid =
                new ReadOnlyDictionary<string, StreamId>(availableAudioOnlyStreamsByUuid);
            this.AudioBackChannelSource = connectionMapping.AudioBackChannelSource;
            this.TransmitterAddressByUuid =
                new ReadOnlyDictionary<string, string>(transmitterAddressByUuid);
            this.USBFocusChangingByHotkeys = usbFocusChangingByHotkeys;

            // Both helpers read DisplayOutputLayoutById, so they must run after it is assigned
            // above.
            this.InitBackChannelDestination(
                connectionMapping.AudioBackChannelDestination,
                connectionMapping.AudioBackChannelDestinationRegion);

            // Fills AudioOutputSourceRegionSelectionById, the one dictionary built here rather
            // than taken from an argument.
            this.InitAudioSource(
                connectionMapping.HeadphoneAudioSource,
                connectionMapping.HeadphoneSourceRegion,
                connectionMapping.LineoutAudioSource,
                connectionMapping.LineoutSourceRegion);
        }

        /// <summary>
        /// Leaves every dictionary null and every flag false. It is called only by the public
        /// DeepClone, which then overwrites all properties through the protected overload.
        /// </summary>
        private CompleteConnectionParameters()
        {
        }

        public ReadOnlyDictionary<StreamId, StreamInfo> AvailableStreamsById { get; private set; }

        public ReadOnlyDictionary<string, StreamId> AvailableAudioOnlyStreamsByUuid { get; private set; }

        public ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById
        {
            get;
            private set;
        }

        /// <summary>
        /// Key FrontLeftRight holds the headphone selection and RearLeftRight the line-out
        /// selection. A value can be null when a region source came with a null selection, or when
        /// the source value has no case in CreateRegionFromAudioSource.
        /// </summary>
        public ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>
            AudioOutputSourceRegionSelectionById
        { get; private set; }

        public ReadOnlyDictionary<string, string> TransmitterAddressByUuid { get; private set; }

        public RxBackChannelAudioSource AudioBackChannelSource { get; private set; }

        /// <summary>
        /// The only property with an internal setter; the constructor does not set it, so it starts
        /// false.
        /// </summary>
        public bool BackChannelShouldBeStarted { get; internal set; }

        public string BackChannelDestinationUuid { get; private set; }

        public bool USBFocusChangingByHotkeys { get; private set; }

        /// <summary>
        /// Writes one "key =&gt; value" line per entry under a header for each dictionary, using
        /// each key's and value's own ToString. The four plain values follow as "Name: value"
        /// lines.
        /// </summary>
        public override string ToString()
        {
            string nl = Environment.NewLine;
            StringBuilder sb = new
                StringBuilder($"{nl}AvailableStreamsById:{nl}");

            foreach (var kvp in this.AvailableStreamsById)
            {
                sb.AppendLine($"{kvp.Key} => {kvp.Value}");
            }

            // The leading newline plus AppendLine's own line end puts one empty line before each
            // header. Example: after the last stream line comes an empty line, then
            // "AvailableAudioOnlyStreamsByUuid:".
            sb.AppendLine($"{nl}AvailableAudioOnlyStreamsByUuid:");

            foreach (var kvp in this.AvailableAudioOnlyStreamsByUuid)
            {
                sb.AppendLine($"{kvp.Key} => {kvp.Value}");
            }

            sb.AppendLine($"{nl}DisplayOutputLayoutById:");

            foreach (var kvp in this.DisplayOutputLayoutById)
            {
                sb.AppendLine($"{kvp.Key} => {kvp.Value}");
            }

            sb.AppendLine($"{nl}AudioOutputSourceRegionSelectionById:");

            foreach (var kvp in this.AudioOutputSourceRegionSelectionById)
            {
                sb.AppendLine($"{kvp.Key} => {kvp.Value}");
            }

            sb.AppendLine($"{nl}TransmitterAddressByUuid:");

            foreach (var kvp in this.TransmitterAddressByUuid)
            {
                sb.AppendLine($"{kvp.Key} => {kvp.Value}");
            }

            sb.AppendLine($"{nameof(this.BackChannelShouldBeStarted)}: {this.BackChannelShouldBeStarted}");
            // A null UUID interpolates as an empty string, so this line ends right after the
            // colon.
            sb.AppendLine($"BackChannelDestinationUuid: {this.BackChannelDestinationUuid}");
            sb.AppendLine($"{nameof(this.AudioBackChannelSource)}: {this.AudioBackChannelSource}");
            sb.AppendLine($"{nameof(this.USBFocusChangingByHotkeys)}: {this.USBFocusChangingByHotkeys}");

            return sb.ToString();
        }

        /// <summary>
        /// The private constructor gives an empty instance that the protected overload fills, so
        /// derived classes can pass their own instance.
        /// </summary>
        public virtual object DeepClone() => this.DeepClone(new CompleteConnectionParameters());

        /// <summary>
        /// Sets every property of obj from this instance and returns the same obj, so a derived
        /// DeepClone can pass a new instance of its own type and then copy its extra members. A
        /// null dictionary stays null in the copy.
        /// </summary>
        protected CompleteConnectionParameters DeepClone(CompleteConnectionParameters obj)
        {
            // StreamId keys are cloned too. A key whose clone is null, or two keys whose clones
            // are equal, would make ToDictionary throw.
            obj.AvailableStreamsById = this.AvailableStreamsById == null ?
                null :
                new ReadOnlyDictionary<StreamId, StreamInfo>(
                    this.AvailableStreamsById.ToDictionary(
                        i => i.Key?.DeepClone() as StreamId,
                        i => i.Value?.DeepClone() as StreamInfo));
            // String keys are kept as they are; only the StreamId values are cloned, and a null
            // value stays null.
            obj.AvailableAudioOnlyStreamsByUuid =
                this.AvailableAudioOnlyStreamsByUuid == null ?
                null :
                new ReadOnlyDictionary<string, StreamId>(
                    this.AvailableAudioOnlyStreamsByUuid.ToDictionary(
                        i => i.Key,
                        i => i.Value?.DeepClone() as StreamId));
            // Enum keys are kept, while each layout is cloned one by one.
            obj.DisplayOutputLayoutById = this.DisplayOutputLayoutById == null ?
                null :
                new ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout>(
                    this.DisplayOutputLayoutById.ToDictionary(
                        i => i.Key,
                        i => i.Value?.DeepClone() as DisplayOutputLayout));
            // The selections are not cloned. The copy's entries refer to the same selection
            // objects as this instance, including the shared AutoDetectLineIn.
            obj.AudioOutputSourceRegionSelectionById =
                this.AudioOutputSourceRegionSelectionById == null ?
                null :
                new ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(
                    this.AudioOutputSourceRegionSelectionById.ToDictionary(i => i.Key, i => i.Value));
            obj.AudioBackChannelSource = this.AudioBackChannelSource;
            // Keys and values are strings, which are immutable, so copying the entries into a new
            // dictionary is enough.
            obj.TransmitterAddressByUuid = this.TransmitterAddressByUuid == null ?
                null :
                new ReadOnlyDictionary<string, string>(
                    this.TransmitterAddressByUuid.ToDictionary(i => i.Key, i => i.Value));
            obj.BackChannelShouldBeStarted = this.BackChannelShouldBeStarted;
            obj.BackChannelDestinationUuid = this.BackChannelDestinationUuid;
            obj.USBFocusChangingByHotkeys = this.USBFocusChangingByHotkeys;

            return obj;
        }

        /// <summary>
        /// Resolves the back-channel destination to the UUID of the stream shown there, or null if
        /// no valid stream is mapped.
        /// </summary>
        private void InitBackChannelDestination(
            RxBackChannelAudioDestination audioBackChannelDestination,
            RxRegionSelection regionSelection)
        {
            // Destination values that have no case below also leave the display as None.
            RxDisplayOutputId displayId = RxDisplayOutputId.None;
            // Fixed displays use region 0. A Region destination with a null selection keeps
            // display None.
            int regionId = 0;

            switch (audioBackChannelDestination)
            {
                case RxBackChannelAudioDestination.First:
                    displayId = RxDisplayOutputId.First;
                    break;
                case RxBackChannelAudioDestination.Second:
                    displayId = RxDisplayOutputId.Second;
                    break;
                case RxBackChannelAudioDestination.Third:
                    displayId = RxDisplayOutputId.Third;
                    break;
                case RxBackChannelAudioDestination.Fourth:
                    displayId = RxDisplayOutputId.Fourth;
                    break;
                case RxBackChannelAudioDestination.Region:
                    if (regionSelection != null)
                    {
                        displayId = regionSelection.DisplayOutputId;
                        regionId = regionSelection.RegionId;
                    }
                    break;
            }

            StreamId streamId = StreamId.Unused;

            // With display None, this lookup finds a layout only if the layouts hold a None key; a
            // miss leaves streamId as Unused. A negative region, such as -1, also gives Unused,
            // because ElementAtOrDefault returns the default for an index below zero.
            if (this.DisplayOutputLayoutById.TryGetValue(displayId, out DisplayOutputLayout d))
            {
                // The region is an index into the display's stream list. An index past the end, or
                // a null list, gives Unused. Example: region 2 with two streams gives Unused.
                streamId = d?.Streams?.ElementAtOrDefault(regionId) ?? StreamId.Unused;
            }

            // streamId cannot be null here, since the ?? above turns a null element into Unused,
            // so IsValid is always called on an instance.
            if (streamId.IsValid())
            {
                this.BackChannelDestinationUuid = streamId.Uuid;
            }
            else
            {
                this.BackChannelDestinationUuid = null;
            }
        }

        /// <summary>
        /// Example: headphone Display2Foreground with line-out None gives one entry, FrontLeftRight
        /// =&gt; display Second, region 0, Foreground, and no RearLeftRight key.
        /// </summary>
        private void InitAudioSource(
            AudioOutputSource headphoneAudioSource,
            RxRegionAudioPlaybackSelection headphoneSourceRegion,
            AudioOutputSource lineoutAudioSource,
            RxRegionAudioPlaybackSelection lineoutSourceRegion)
        {
            // Outputs whose source is None get no key, so the map can be empty.
            Dictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>
                audioOutSrcRegSelById =
                new Dictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(2);

            // Only None is skipped. Any other value, even one that CreateRegionFromAudioSource
            // does not know, adds a key, possibly with a null value.
            if (headphoneAudioSource != AudioOutputSource.None)
            {
                audioOutSrcRegSelById[RxAnalogAudioOutputId.FrontLeftRight] =
                    CreateRegionFromAudioSource(
                        headphoneAudioSource, headphoneSourceRegion);
            }

            if (lineoutAudioSource != AudioOutputSource.None)
            {
                audioOutSrcRegSelById[RxAnalogAudioOutputId.RearLeftRight] =
                    CreateRegionFromAudioSource(lineoutAudioSource, lineoutSourceRegion);
            }

            this.AudioOutputSourceRegionSelectionById =
                new ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(
                    audioOutSrcRegSelById);
        }

        /// <summary>
        /// Maps a source to a display and region selection. Fixed display sources always use region
        /// 0. Region sources return the caller's selection, which may be null. Unknown values give
        /// null.
        /// </summary>
        private RxRegionAudioPlaybackSelection CreateRegionFromAudioSource(
            AudioOutputSource audioSource,
            RxRegionAudioPlaybackSelection sourceRegion)
        {
            switch (audioSource)
            {
                case AudioOutputSource.Display1Background:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.First,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Background
                    };
                case AudioOutputSource.Display2Background:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Second,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Background
                    };
                case AudioOutputSource.Display3Background:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Third,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Background
                    };
                case AudioOutputSource.Display4Background:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Fourth,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Background
                    };
                case AudioOutputSource.Linein:
                    // Every Linein source returns this one object. When both outputs use line-in
                    // they hold the same instance, which is also the one any code reading
                    // AutoDetectLineIn sees.
                    return AutoDetectLineIn;
                case AudioOutputSource.Display1Foreground:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.First,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Foreground
                    };
                case AudioOutputSource.Display2Foreground:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Second,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Foreground
                    };
                case AudioOutputSource.Display3Foreground:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Third,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Foreground
                    };
                case AudioOutputSource.Display4Foreground:
                    return new RxRegionAudioPlaybackSelection
                    {
                        DisplayOutputId = RxDisplayOutputId.Fourth,
                        RegionId = 0,
                        AudioPlayback = RxRegionAudioPlayback.Foreground
                    };
                // The caller's selection is returned without a copy, so later changes to that
                // object show in the output map.
                case AudioOutputSource.RegionBackground:
                case AudioOutputSource.RegionForeground:
                    return sourceRegion;
                default:
                    // InitAudioSource never passes None, so this case covers only source values
                    // with no case above.
                    return null;
            }
        }
    }
}
