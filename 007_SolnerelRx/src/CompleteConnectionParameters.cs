namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using AppAndDevice;
    using Solnerel.KeepAlive;
    using Solnerel.Types;

    /// <summary>
    /// A new immutable object, that is being compiled whenever something changes in the config that might affect it.
    /// </summary>
    public class CompleteConnectionParameters : IDeepCloneable
    {
        private static readonly LoggerExt? Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// The passed dictionaries are wrapped, not copied, into read-only views, so later changes
        /// to them by the caller show through here.
        /// </summary>
        public CompleteConnectionParameters(ConnectionMapping connectionMapping, Dictionary<string, string> transmitterAddressByUuid, Dictionary<StreamId, StreamInfo> availableStreamsById, Dictionary<string, StreamId> availableAudioOnlyStreamsByUuid, bool usbFocusChangingByHotkeys)
        {
            DisplayOutputLayoutById = new ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout>(connectionMapping.DisplayOutputLayoutById);
            AvailableStreamsById = new ReadOnlyDictionary<StreamId, StreamInfo>(availableStreamsById);
            AvailableAudioOnlyStreamsByUuid = new ReadOnlyDictionary<string, StreamId>(availableAudioOnlyStreamsByUuid);
            AudioBackChannelSource = connectionMapping.AudioBackChannelSource;
            TransmitterAddressByUuid = new ReadOnlyDictionary<string, string>(transmitterAddressByUuid);
            USBFocusChangingByHotkeys = usbFocusChangingByHotkeys;

            // Must run after DisplayOutputLayoutById is assigned, because the destination is
            // resolved by looking up a stream in that layout.
            InitializeBackChannelDestination(connectionMapping.AudioBackChannelDestination, connectionMapping.AudioBackChannelDestinationRegion);

            InitializeAudioSource(connectionMapping.HeadphoneAudioSource, connectionMapping.HeadphoneSourceRegion, connectionMapping.LineoutAudioSource, connectionMapping.LineoutSourceRegion);
        }

        /// <summary>
        /// Only used by DeepClone, which fills every property afterwards.
        /// </summary>
        private CompleteConnectionParameters() 
        {
        }

        /// <summary>
        /// Describes which streams are available in the system, and where the streams will be shown.
        /// </summary>
        public ReadOnlyDictionary<StreamId, StreamInfo> AvailableStreamsById { get; private set; }

        /// <summary>
        /// Describes which audio only streams are available in the system, and where the streams will be played.
        /// </summary>
        public ReadOnlyDictionary<string, StreamId> AvailableAudioOnlyStreamsByUuid { get; private set; }

        /// <summary>
        /// Describes which streams to show on which outputs, and in which layout.
        /// </summary>
        public ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout> DisplayOutputLayoutById { get; private set; }

        /// <summary>
        /// Describes which audio to be played on which outputs.
        /// </summary>
        public ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection> AudioOutputSourceRegionSelectionById { get; private set; }

        /// <summary>
        /// Describes the IP addresses to reach the transmitters in the system.
        /// </summary>
        public ReadOnlyDictionary<string, string> TransmitterAddressByUuid { get; private set; }

        /// <summary>
        /// Which mode to use for back-channel audio for KVM over IP devices.
        /// NB: this setting doesn't affect Dalmelor ExtIO-3 devices, which always use VoIP.
        /// </summary>
        public RxBackChannelAudioSource AudioBackChannelSource { get; private set; }

        /// <summary>
        /// When the <see cref="BackChannelDestinationUuid"/> returns a UUID of some stream not capable of back-channel audio,
        /// this property can tell us whether some other streams should have been used as back-channel destination.
        /// 
        /// The issue here is that this might change over time, without knowing the exact order of when all required data will
        /// become available.
        /// </summary>
        public bool BackChannelShouldBeStarted { get; internal set; }

        /// <summary>
        /// Where the USB keyboard/mouse should be routed. Should point to some stream, connected to a screen, that is showing
        /// a tab that uses USB focus, e.g. the RUI_${UUID} tab, where UUID points out the device in question in the system.
        /// </summary>
        public string? BackChannelDestinationUuid { get; private set; }

        /// <summary>
        /// Tells whether <see cref="IHotkeyFacade"/> should update <see cref="IFocusHandler"/>, to tell which UUID should have
        /// USB, whenever the displayed tabs change for a screen.
        /// </summary>
        public bool USBFocusChangingByHotkeys { get; private set; }

        public override string ToString()
        {
            string Separator = Environment.NewLine;
            StringBuilder text = new StringBuilder($@"{Separator}AvailableStreamsById:{Separator}");
            foreach(var streamInformation in AvailableStreamsById)
            {
                text.AppendLine($"{streamInformation.Key} => {streamInformation.Value}");
            }

            text.AppendLine($@"{Separator}{nameof(AvailableAudioOnlyStreamsByUuid)}:");
            foreach (var streamInformation in AvailableAudioOnlyStreamsByUuid)
            {
                text.AppendLine($"{streamInformation.Key} => {streamInformation.Value}");
            }

            text.AppendLine($@"{Separator}{nameof(DisplayOutputLayoutById)}:");
            foreach (var streamInformation in DisplayOutputLayoutById)
            {
                text.AppendLine($"{streamInformation.Key} => {streamInformation.Value}");
            }

            text.AppendLine($@"{Separator}{nameof(AudioOutputSourceRegionSelectionById)}:");
            foreach (var streamInformation in AudioOutputSourceRegionSelectionById)
            {
                text.AppendLine($"{streamInformation.Key} => {streamInformation.Value}");
            }

            text.AppendLine($@"{Separator}{nameof(TransmitterAddressByUuid)}:");
            foreach (var streamInformation in TransmitterAddressByUuid)
            {
                text.AppendLine($"{streamInformation.Key} => {streamInformation.Value}");
            }

            text.AppendLine($"{nameof(BackChannelShouldBeStarted)}: {BackChannelShouldBeStarted}");
            text.AppendLine($"{nameof(BackChannelDestinationUuid)}: {BackChannelDestinationUuid}");
            text.AppendLine($"{nameof(AudioBackChannelSource)}: {AudioBackChannelSource}");
            text.AppendLine($"{nameof(USBFocusChangingByHotkeys)}: {USBFocusChangingByHotkeys}");

            return text.ToString();
        }

        
        /// <summary>
        /// Derived types override the protected overload and pass their own new instance, so that
        /// every level copies its own properties into the same object.
        /// </summary>
        public virtual object DeepClone() => 
            DeepClone(new CompleteConnectionParameters());

        protected virtual object DeepClone(object obj)
        {
            if (obj is CompleteConnectionParameters ctor)
            {
                // Keys and values are cloned too; a clone that is not of the expected type falls
                // back to default rather than throwing.
                ctor.AvailableStreamsById = AvailableStreamsById == null ? null! : new ReadOnlyDictionary<StreamId, StreamInfo>(AvailableStreamsById.ToDictionary(i => i.Key?.DeepClone() as StreamId ?? default, i => i.Value?.DeepClone() as StreamInfo ?? default));
                ctor.AvailableAudioOnlyStreamsByUuid = AvailableAudioOnlyStreamsByUuid == null ? null! : new ReadOnlyDictionary<string, StreamId>(AvailableAudioOnlyStreamsByUuid.ToDictionary(i => i.Key, i => i.Value?.DeepClone() as StreamId ?? default));
                ctor.DisplayOutputLayoutById = DisplayOutputLayoutById == null ? null! : new ReadOnlyDictionary<RxDisplayOutputId, DisplayOutputLayout>(DisplayOutputLayoutById.ToDictionary(i => i.Key, i => i.Value?.DeepClone() as DisplayOutputLayout ?? default));
                // The playback selections are shared with the source object, not cloned.
                ctor.AudioOutputSourceRegionSelectionById = AudioOutputSourceRegionSelectionById == null ? null! : new ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(AudioOutputSourceRegionSelectionById.ToDictionary(i => i.Key, i => i.Value ?? default));
                ctor.AudioBackChannelSource = AudioBackChannelSource;
                ctor.TransmitterAddressByUuid = TransmitterAddressByUuid == null ? null! : new ReadOnlyDictionary<string, string>(TransmitterAddressByUuid.ToDictionary(i => i.Key, i => i.Value));
                ctor.BackChannelShouldBeStarted = BackChannelShouldBeStarted;
                ctor.BackChannelDestinationUuid = BackChannelDestinationUuid;
                ctor.USBFocusChangingByHotkeys = USBFocusChangingByHotkeys;
            }

            return obj;
        }

        /// <summary>
        /// Sets BackChannelDestinationUuid to the UUID of the stream shown at the chosen output and
        /// region, or null when no valid stream is found there.
        /// </summary>
        private void InitializeBackChannelDestination(RxBackChannelAudioDestination audioBackChannelDestination, RxRegionSelection? regionSelection)
        {
            // It's only to determine the stream id to look up that really matters:
            RxDisplayOutputId displayId = default;
            // HDMI destinations always use region 0, the first stream in the layout.
            int regionId = default;
            
            switch (audioBackChannelDestination)
            {
                case RxBackChannelAudioDestination.HdmiOut1:
                    displayId = RxDisplayOutputId.Hdmi1;
                    break;
                case RxBackChannelAudioDestination.HdmiOut2:
                    displayId = RxDisplayOutputId.Hdmi2;
                    break;
                case RxBackChannelAudioDestination.HdmiOut3:
                    displayId = RxDisplayOutputId.Hdmi3;
                    break;
                case RxBackChannelAudioDestination.HdmiOut4:
                    displayId = RxDisplayOutputId.Hdmi4;
                    break;
                case RxBackChannelAudioDestination.Region:
                    // A Region destination without a selection keeps the default display and
                    // region 0.
                    if (regionSelection != null)
                    {
                        displayId = regionSelection.DisplayOutputId;
                        regionId = regionSelection.RegionId;
                    }
                    break;
                case RxBackChannelAudioDestination.None:
                    // To generate a valid UUID from the pattern, the stream ID will be Unused in this case.
                    // NB: might not be the case for all system modes.
                    break;
            }

            StreamId streamId = StreamId.Unused;
            // A missing display, a null layout or stream list, or a region index beyond the list
            // all leave the stream Unused; for example region 2 on a layout with two streams gives
            // no destination.
            if (DisplayOutputLayoutById.TryGetValue(displayId, out var layout) && layout?.Streams?.ElementAtOrDefault(regionId) is { } localStreamId)
            {
                streamId = localStreamId;
            }

            if (streamId.IsValid())
            {
                BackChannelDestinationUuid = streamId.Uuid;
            }
            else
            {
                BackChannelDestinationUuid = null;
            }
        }

        /// <summary>
        /// Builds AudioOutputSourceRegionSelectionById with one entry per analog output whose
        /// source is not None.
        /// </summary>
        private void InitializeAudioSource(AudioOutputSource headphoneAudioSource, RxRegionAudioPlaybackSelection headphoneSourceRegion, AudioOutputSource lineoutAudioSource, RxRegionAudioPlaybackSelection lineoutSourceRegion)
        {
            // Simplify audio source handling (disconnecting Rx analog audio outputs won't work along other mode changes)
            RxRegionAudioPlaybackSelection CreateRegionFromAudioSource(AudioOutputSource audioSource, RxRegionAudioPlaybackSelection sourceRegion)
            {
                switch (audioSource)
                {
                    case AudioOutputSource.HdmiOut1Replica:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi1, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Replica };
                    case AudioOutputSource.HdmiOut2Replica:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi2, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Replica };
                    case AudioOutputSource.HdmiOut3Replica:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi3, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Replica };
                    case AudioOutputSource.HdmiOut4Replica:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi4, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Replica };
                    case AudioOutputSource.LineIn:
                        // Line-in is represented by the shared AutoDetectLineIn marker rather than
                        // by a real output and region.
                        return AutoDetectLineIn;
                    case AudioOutputSource.IndependentHdmiOut1:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi1, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Independent };
                    case AudioOutputSource.IndependentHdmiOut2:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi2, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Independent };
                    case AudioOutputSource.IndependentHdmiOut3:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi3, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Independent };
                    case AudioOutputSource.IndependentHdmiOut4:
                        return new RxRegionAudioPlaybackSelection { DisplayOutputId = RxDisplayOutputId.Hdmi4, RegionId = 0, AudioPlayback = RxRegionAudioPlayback.Independent };
                    case AudioOutputSource.Region:
                    case AudioOutputSource.AudioOnly:
                        // Region and audio-only sources take the caller's selection as is, so its
                        // content is not checked here.
                        return sourceRegion;
                    default:
                    case AudioOutputSource.None:
                        // An unknown enum value maps to null, the same as None, but unlike None it
                        // still creates a dictionary entry.
                        return null!;
                }
            }

            var analogOutputs = new Dictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(2);
            // It will declare an anaglog output for every selection that is not None. This will enable us to remove or add outputs on the fly:
            if (headphoneAudioSource != AudioOutputSource.None)
            {
                analogOutputs[RxAnalogAudioOutputId.Headphone] = CreateRegionFromAudioSource(headphoneAudioSource, headphoneSourceRegion);
            }

            if (lineoutAudioSource != AudioOutputSource.None)
            {
                analogOutputs[RxAnalogAudioOutputId.LineOut] = CreateRegionFromAudioSource(lineoutAudioSource, lineoutSourceRegion);
            }

            AudioOutputSourceRegionSelectionById = new ReadOnlyDictionary<RxAnalogAudioOutputId, RxRegionAudioPlaybackSelection>(analogOutputs);
        }

        /// <summary>
        /// Display -1 and region -1 are out of range for any real output, so this instance acts as
        /// a marker and is compared by reference wherever line-in is detected.
        /// </summary>
        internal static RxRegionAudioPlaybackSelection AutoDetectLineIn { get; } = new RxRegionAudioPlaybackSelection { DisplayOutputId = (RxDisplayOutputId)(-1), RegionId = -1, AudioPlayback = RxRegionAudioPlayback.Independent };
    }
}
