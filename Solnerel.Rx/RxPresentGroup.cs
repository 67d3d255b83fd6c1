/*
 * Drives the receiver's display outputs, stream net clients and audio back channel from presence,
 * connection and settings updates. Each presence or connection change ends in ConformToConnection.
 * That method first makes or reuses one net client per stream of every active output's layout,
 * then rehands the streams to each output whose list changed. Finally it releases the clients no
 * output uses and republishes the handle maps read by the getters. Failed or not-yet-creatable
 * clients are retried on each expired period. Only the CanConnect state lets the stored connection
 * parameters take effect, for both video and back channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// The receiver's outputs as AVController drives them: one DisplayOutputController per digital
    /// output (made when the presences are first given), the virtual screen (OSD) shown over them,
    /// one net client per stream of the connection, handed to the regions of the outputs showing it,
    /// and the audio back channel. Called on AVController's worker thread, but the getters, audio
    /// levels and mutes, which read published snapshots or the ports.
    /// </summary>
    internal class RxPresentGroup : IRxPresentGroupPublic, IRxPresentGroupPseudoPrivate
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private readonly ILowLevelFrontEndSessionData sessionData;
        private readonly XSession session;
        private readonly NetClientStore netClientStore = new NetClientStore();
        /// <summary>
        /// Keyed by stream. The at-connection-time parameters kept alongside let CreateNetClient
        /// notice they changed and remake the client.
        /// </summary>
        private readonly Dictionary<StreamId, (XNetClient netClient, ParametersEtablishedAtConnectionTime atConnectionTime)> netClientByStreamId = new Dictionary<StreamId, (XNetClient, ParametersEtablishedAtConnectionTime)>();
        /// <summary>
        /// The stream connected to each region of an output (null for a region that shows none), as
        /// last handed to its controller.
        /// </summary>
        private readonly Dictionary<int, List<StreamId>> shownStreamIdsByPortIndex = new Dictionary<int, List<StreamId>>();
        private readonly AudioBackChannelPipeline audioBackChannelPipeline;
        /// <summary>
        /// Replaced wholesale by PublishNetClients and never edited, so a dictionary already handed
        /// out by the getter does not change afterwards. SetFirstFrameReady also reads it.
        /// </summary>
        private Dictionary<ulong, string> netClientUuidByHandle = new Dictionary<ulong, string>();
        /// <summary>
        /// One entry per region of each shown output. Handle 0 marks a region with no net client,
        /// which GetImmutableOutputStatistics reports as idle.
        /// </summary>
        private Dictionary<RegionKey, ulong> netClientHandleByRegion = new Dictionary<RegionKey, ulong>();
        private readonly VirtualXSurface virtualScreen = new VirtualXSurface();
        private readonly Dictionary<int, DisplayOutputController> displayOutputControllers = new Dictionary<int, DisplayOutputController>();
        /// <summary>
        /// A port missing from any of these presence maps counts as not present.
        /// </summary>
        private readonly Dictionary<int, bool> displayPresenceByPortIndex = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> inputAudioPresenceByPortIndex = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> outputAudioPresenceByPortIndex = new Dictionary<int, bool>();
        /// <summary>
        /// Never null after construction; a layout id it lacks gives SetLayoutDetails null regions.
        /// </summary>
        private readonly Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId;
        private readonly bool supportsStabilizedLatency;
        private bool keepOverlayMessagesHidden;
        private bool muteDigitalAudioOutputWithConnectedHeadphone;
        private bool enableMonitorPowerManagement;
        private int monitorPowerManagementDelay;
        private List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen;
        private CompleteConnectionParameters connectionParameters;
        /// <summary>
        /// Anything but CanConnect makes the conform methods act as if no connection parameters
        /// were set, so every client and the back channel get released.
        /// </summary>
        private ConnectionState connectionState = ConnectionState.Uninitialized;
        /// <summary>
        /// Only read when ConformToConnection connects a region, so a new focus reaches an output
        /// the next time it is handed its streams.
        /// </summary>
        private string focusedTransmitterUuid;

        public RxPresentGroup(ILowLevelFrontEndSessionData lowLevelFrontEndSessionData, int decodeBudget,
            Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId, bool supportsStabilizedLatency, bool maximizeMonitorCompatibility, bool enableMonitorPowerManagement, int monitorPowerManagementDelay,
            bool keepOverlayMessagesHidden, bool muteDigitalAudioOutputWithConnectedHeadphone, List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
        {
            this.sessionData = lowLevelFrontEndSessionData;
            this.session = lowLevelFrontEndSessionData.Session;
            this.audioBackChannelPipeline = new AudioBackChannelPipeline(this.session);
            // A null map becomes empty so lookups in ConformToConnection need no null check.
            this.layoutRegionsByLayoutId = layoutRegionsByLayoutId ?? new Dictionary<int, DisplayOutputLayoutRegions>();
            this.supportsStabilizedLatency = supportsStabilizedLatency;
            this.enableMonitorPowerManagement = enableMonitorPowerManagement;
            this.monitorPowerManagementDelay = monitorPowerManagementDelay;
            this.keepOverlayMessagesHidden = keepOverlayMessagesHidden;
            this.muteDigitalAudioOutputWithConnectedHeadphone = muteDigitalAudioOutputWithConnectedHeadphone;
            this.displayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;
            // The virtual screen is made once here; later it is only started, stopped and shown by
            // SetVirtualScreenVisibility.
            this.virtualScreen.Create(this.session);
        }

        public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;

        public event EventHandler<EventArgs<bool>> OSDVisibilityChanged;

        public bool IsAtLeastOneDisplayPresent => this.displayPresenceByPortIndex.Values.Any(p => p);

        /// <summary>
        /// True for inputs from NetClientCompositorIndexBase up to, but not including, that base
        /// plus ConnectedNetClientCompositorMaxCount.
        /// </summary>
        public static bool IsWhithinNetClientCompositorInputRange(uint inputIndex) =>
            inputIndex >= DisplayOutputController.NetClientCompositorIndexBase &&
            inputIndex < DisplayOutputController.NetClientCompositorIndexBase + DisplayOutputController.ConnectedNetClientCompositorMaxCount;

        #region IRxPresentGroupPublic

        public void ShowVirtualScreen() => SetVirtualScreenVisibility(true);

        public void HideVirtualScreen() => SetVirtualScreenVisibility(false);

        public void CaptureVirtualScreen() => this.virtualScreen.CaptureScreen(CaptureFolder());

        public void CaptureDisplayOutputCompositors(bool hideVirtualScreen)
        {
            var folder = CaptureFolder();
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.CaptureCompositor(folder, hideVirtualScreen);
            }
        }

        public void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum
        {
            // Any other enum type is ignored. Back channel sources go to the pipeline's gain,
            // analog outputs to the port volume.
            if (audioEnumValue is RxBackChannelAudioSource source)
            {
                this.audioBackChannelPipeline.SetGain(source, value);
            }
            else if (audioEnumValue is RxAnalogAudioOutputId output)
            {
                // Analog output ids other than Headphone resolve to the line-out port.
                NativeMethods.Xmsl_SetAudioVolume(this.session.Handle, false, (uint)this.AnalogOutputPortIndex(output), (uint)value);
            }
        }

        public void Mute<T>(T audioEnumValue, bool mute) where T : Enum
        {
            if (audioEnumValue is RxBackChannelAudioSource source)
            {
                this.audioBackChannelPipeline.Mute(source, mute);
            }
            else if (audioEnumValue is RxAnalogAudioOutputId output)
            {
                NativeMethods.Xmsl_MuteAudio(this.session.Handle, false, (uint)this.AnalogOutputPortIndex(output), mute);
            }
        }

        public void SetAllMonitorsPowerSavingState(bool isActive)
        {
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.SetMonitorPowerSavingState(isActive);
            }
        }

        public void SetMonitorIdentificationVisibility(bool isVisible)
        {
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.DoShowMonitorIdentificationVisible = isVisible;
                controller.ConformToMonitorIdentificationState();
            }
        }

        public void SetFocus(string transmitterUuid)
        {
            this.focusedTransmitterUuid = transmitterUuid;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.SetDisplayNotification(false);
            }
        }

        /// <summary>
        /// Builds a new dictionary per call, keyed by port index, from every controller, active or
        /// not.
        /// </summary>
        public Dictionary<int, ulong> GetImmutableDisplayHandleValues() => this.displayOutputControllers.ToDictionary(c => c.Key, c => c.Value.DisplayHandle);

        public Dictionary<int, ulong> GetImmutableAudioPlaybackHandles() => this.displayOutputControllers.ToDictionary(c => c.Key, c => c.Value.AudioPlaybackHandle);

        /// <summary>
        /// Hands out the current published map itself; PublishNetClients later swaps in a new one
        /// instead of changing this one.
        /// </summary>
        public Dictionary<ulong, string> GetImmutableNetClientUuidByHandle() => this.netClientUuidByHandle;

        /// <summary>
        /// One entry per region of each output showing a connection: shown when a stream is
        /// connected there, with the statistics of its net client.
        /// </summary>
        public Dictionary<RegionKey, (bool isShown, OutputStatistics stats)> GetImmutableOutputStatistics()
        {
            var statistics = new Dictionary<RegionKey, (bool isShown, OutputStatistics stats)>();
            foreach (var region in this.netClientHandleByRegion)
            {
                // Regions without a client (handle 0) and regions whose native stats call fails
                // are both reported as not shown, with Idle statistics.
                if (region.Value != 0 && NativeMethods.Xmsl_GetModuleStatsEx(region.Value, out var video, out var audio) == LowLevelReturnCode.Ok)
                {
                    statistics[region.Key] = (true, new OutputStatistics
                    {
                        Video = new VideoOutputStatistics { Duration = video.m_uiTimeUsec, FramesDecoded = video.m_uiBufferCount, BytesDecoded = video.m_uiByteCount },
                        Audio = new AudioOutputStatistics { Duration = audio.m_uiTimeUsec, SamplesDecoded = audio.m_uiBufferCount, BytesDecoded = audio.m_uiByteCount }
                    });
                }
                else
                {
                    statistics[region.Key] = (false, OutputStatistics.Idle);
                }
            }

            return statistics;
        }

        /// <summary>
        /// (0, -1) means the back channel is not capturing.
        /// </summary>
        public (ulong handle, int portIndex) GetAudioBackChannelCaptureHandleAndPortIndex() =>
            this.audioBackChannelPipeline.AudioCaptureHandle != 0 ? (this.audioBackChannelPipeline.AudioCaptureHandle, this.audioBackChannelPipeline.PortIndex) : (0UL, -1);

        public RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats)
        {
            // Adds an entry only when the pipeline has statistics, and returns the same object it
            // was given.
            if (this.audioBackChannelPipeline.GetAudioBackChannelStatistics(out _, out var audio))
            {
                receiverStats.InputsStatisticsByPortIndex[this.audioBackChannelPipeline.PortIndex] = new InputStatistics
                {
                    Audio = new AudioInputStatistics { Duration = audio.m_uiTimeUsec, SamplesEncoded = audio.m_uiBufferCount, BytesEncoded = audio.m_uiByteCount }
                };
            }

            return receiverStats;
        }

        #endregion

        #region IRxPresentGroupPseudoPrivate

        public void InitDisplayPresences(Dictionary<int, bool> presenceByPortIndex)
        {
            foreach (var presence in presenceByPortIndex)
            {
                // Each port runs a full UpdateDisplayPresence, including its own
                // ConformToConnection pass.
                UpdateDisplayPresence(presence.Key, presence.Value);
            }
        }

        public void UpdateDisplayPresence(int portIndex, bool isPresent)
        {
            // A controller is made the first time a port is mentioned, present or not, and kept
            // for later updates. Its event is forwarded with the controller as sender.
            if (!this.displayOutputControllers.TryGetValue(portIndex, out var controller))
            {
                controller = new DisplayOutputController(portIndex, portIndex.ToRxDisplayOutputId(), this.session, this.virtualScreen, 0, this.keepOverlayMessagesHidden);
                controller.DisplayExistenceChanged += (sender, e) => this.DisplayExistenceChanged?.Invoke(sender, e);
                this.displayOutputControllers[portIndex] = controller;
            }

            this.displayPresenceByPortIndex[portIndex] = isPresent;
            if (isPresent)
            {
                controller.Activate(null, this.supportsStabilizedLatency, default);
                controller.ConformToVirtualScreenState();
            }
            else
            {
                controller.Deactivate();
            }

            // An output activated again has no client: its regions are handed their streams anew.
            this.shownStreamIdsByPortIndex.Remove(portIndex);
            // Newly made controllers must also get the current headphone mute.
            this.ConformDigitalAudioMute();
            // With this port's shown entry removed, the conform hands an active output all its
            // regions again, or releases the clients that only this output used.
            this.ConformToConnection();
        }

        public void UpdateInputAudioPresence(int portIndex, bool isPresent)
        {
            this.inputAudioPresenceByPortIndex[portIndex] = isPresent;
            // With AutoDetect, line-in presence decides which input the back channel captures.
            this.ConformToBackChannel();
        }

        public void UpdateOutputAudioPresence(int portIndex, bool isPresent)
        {
            this.outputAudioPresenceByPortIndex[portIndex] = isPresent;
            this.ConformDigitalAudioMute();
        }

        public void ProcessImpatientAction()
        {
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformNotificationToExpirationTime();
            }
        }

        public void ExecutePeriodicProcessing(bool periodExpired)
        {
            // Calls whose period has not expired do nothing here; notification expiry is also
            // checked in ProcessImpatientAction.
            if (!periodExpired)
            {
                return;
            }

            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformNotificationToExpirationTime();
                // Power management values read here are the ones UpdateSettings last stored, so
                // setting changes apply on the next expired period.
                controller.ConformToSignalLostTimerState(this.enableMonitorPowerManagement, this.enableMonitorPowerManagement, this.monitorPowerManagementDelay);
            }

            // Streams whose net client failed, or could not be made yet, are tried again.
            this.ConformToConnection();
        }

        public void Connect(CompleteConnectionParameters parameters)
        {
            Log.Info($"Connect {parameters}");
            this.connectionParameters = parameters;
            // Connecting clears any earlier suspension, since the state is forced to CanConnect.
            this.connectionState = ConnectionState.CanConnect;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.SetBackdropColor(BackdropColor.RxConnected);
            }

            this.ConformToConnection();
        }

        public void Disconnect(bool simulateConnected)
        {
            Log.Info($"Disconnect (simulate connected: {simulateConnected})");
            // With no parameters, no active output has streams, so the conform releases every net
            // client and stops the back channel. The backdrop is set only afterwards.
            this.connectionParameters = null;
            this.ConformToConnection();
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ClearStreamMessage();
                controller.SetBackdropColor(simulateConnected ? BackdropColor.RxConnected : BackdropColor.RxDisconnected);
            }
        }

        public void UpdateConnectionParameters(CompleteConnectionParameters updatedConnectionParameters)
        {
            this.connectionParameters = updatedConnectionParameters;
            this.ConformToConnection();
        }

        /// <summary>
        /// Releases the net clients of the failed modules; their streams are made again by the
        /// next periodic processing.
        /// </summary>
        public void HandleFailure(HashSet<ulong> moduleHandles)
        {
            // A null set releases nothing. The matches are listed first because ReleaseNetClient
            // removes entries from the dictionary being scanned.
            foreach (var streamId in this.netClientByStreamId.Where(n => moduleHandles?.Contains(n.Value.netClient.Handle) ?? false).Select(n => n.Key).ToList())
            {
                this.ReleaseNetClient(streamId);
            }

            // Republishing drops the destroyed clients' handles from the maps the getters return.
            this.PublishNetClients();
        }

        /// <summary>
        /// A suspended connection releases its streams and tells why on the outputs; it is shown
        /// again when it can connect.
        /// </summary>
        public void SetConnectionState(ConnectionState state)
        {
            this.connectionState = state;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                // SuspendedConnection and SuspendedUnavailableNetwork each show their message;
                // every other state clears it.
                controller.SetDisplayMessage(state == ConnectionState.SuspendedConnection ? DisplayOutputMessageType.RestoreConnection :
                    state == ConnectionState.SuspendedUnavailableNetwork ? DisplayOutputMessageType.UnavailableNetwork : DisplayOutputMessageType.NoMessage);
            }

            // In any state but CanConnect, this releases every stream.
            this.ConformToConnection();
        }

        public void SelectOutputOrientation(RxDisplayOutputId outputId, MonitorOrientation orientation)
        {
            // An output with no controller yet is ignored.
            if (this.displayOutputControllers.TryGetValue(outputId.ToIndex(), out var controller))
            {
                controller.SetOrientation(orientation);
            }
        }

        public void UpdateSettings(RxPresentGroupSettings updatedSettings)
        {
            Log.Debug($"Settings {updatedSettings}");
            this.enableMonitorPowerManagement = updatedSettings.EnableMonitorPowerManagement;
            this.monitorPowerManagementDelay = updatedSettings.MonitorPowerManagementDelay;
            this.keepOverlayMessagesHidden = updatedSettings.KeepOverlayMessagesHidden;
            this.muteDigitalAudioOutputWithConnectedHeadphone = updatedSettings.MuteDigitalAudioOutWhenHeadphoneConnected;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                // Only the overlay setting is pushed to the controllers at once; the headphone
                // mute follows through ConformDigitalAudioMute.
                controller.KeepOverlayMessageExceptMonitorIdentificationHidden(this.keepOverlayMessagesHidden);
            }

            this.ConformDigitalAudioMute();
        }

        public void UpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen) =>
            this.displayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;

        /// <summary>
        /// The first frame of a stream reached a compositor input: its region drops the connecting
        /// message, and the output follows the timing of that stream's transmitter.
        /// </summary>
        public void SetFirstFrameReady(ulong moduleHandle, uint inputPortIndex)
        {
            Log.Debug($"First frame ready on {moduleHandle} input {inputPortIndex}");
            foreach (var controller in this.displayOutputControllers.Values)
            {
                // Only the controller whose compositor has a net client on this input answers.
                // Every controller is asked, since the module handle alone does not name the
                // output.
                if (controller.GetNetClientHandleConnectedToCompositor(moduleHandle, inputPortIndex, out ulong netClientHandle))
                {
                    // Input base + 2, for example, clears the message of region 2.
                    controller.SetStreamMessage((int)(inputPortIndex - DisplayOutputController.NetClientCompositorIndexBase), StreamMessageType.NoMessage, null);
                    if (this.netClientUuidByHandle.TryGetValue(netClientHandle, out var transmitterUuid))
                    {
                        controller.FavorGroupLatency(transmitterUuid);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes the outputs show what the connection maps to them: each stream of a layout gets one
        /// net client, shared by the outputs showing it, connected to the region it belongs to. An
        /// output whose streams changed is handed them all anew; net clients no output shows any
        /// more are released.
        /// </summary>
        private void ConformToConnection()
        {
            // Outside CanConnect, parameters stay null, so every active output gets no layout and
            // no streams.
            var parameters = this.connectionState == ConnectionState.CanConnect ? this.connectionParameters : null;
            var layoutByPortIndex = new Dictionary<int, DisplayOutputLayout>();
            var streamIdsByPortIndex = new Dictionary<int, List<StreamId>>();
            // First pass: every stream of every active output gets its client before any output is
            // reconnected or any client released. A stream moving between outputs therefore keeps
            // its client.
            foreach (var controller in this.displayOutputControllers.Values.Where(c => c.IsActivated))
            {
                DisplayOutputLayout layout = null;
                // Layout stays null when there are no parameters or no layout for this output.
                parameters?.DisplayOutputLayoutById.TryGetValue(controller.OutputId, out layout);
                layoutByPortIndex[controller.PortIndex] = layout;
                // Regions without a client get null, so positions stay aligned with
                // layout.Streams. For example, streams [A, B, null] with A's transmitter absent
                // give [null, B, null].
                streamIdsByPortIndex[controller.PortIndex] = (layout?.Streams ?? new List<StreamId>()).Select(s => this.CreateNetClient(s, parameters) != null ? s : null).ToList();
            }

            foreach (var controller in this.displayOutputControllers.Values.Where(c => c.IsActivated))
            {
                var layout = layoutByPortIndex[controller.PortIndex];
                var streamIds = streamIdsByPortIndex[controller.PortIndex];
                // An output whose list matches what it was last handed is left alone, so its
                // running regions are not interrupted.
                if (this.shownStreamIdsByPortIndex.TryGetValue(controller.PortIndex, out var shownStreamIds) && shownStreamIds.SequenceEqual(streamIds))
                {
                    continue;
                }

                controller.DisconnectAllClients();
                controller.ClearStreamMessage();
                if (layout != null)
                {
                    this.layoutRegionsByLayoutId.TryGetValue(layout.LayoutId, out var layoutRegions);
                    controller.SetLayoutDetails(layoutRegions);
                }

                // With a null layout, streamIds is empty, so the loop never reads layout;
                // otherwise both lists have the same length.
                for (int regionIndex = 0; regionIndex < streamIds.Count; regionIndex++)
                {
                    var requestedStreamId = layout.Streams[regionIndex];
                    if (requestedStreamId == null || !requestedStreamId.IsValid())
                    {
                        continue;
                    }

                    parameters.AvailableStreamsById.TryGetValue(requestedStreamId, out var streamInfo);
                    string friendlyName = streamInfo?.Variable?.FriendlyName;
                    if (streamIds[regionIndex] == null)
                    {
                        // Watched for its lost signal, with the reason it shows nothing.
                        controller.CreateClientData(regionIndex, requestedStreamId.Uuid);
                        controller.SetStreamMessage(regionIndex, (streamInfo?.AtConnectionTime?.ConnectionRefused ?? false) ? StreamMessageType.ConnectionNotAllowed : StreamMessageType.TransmitterNotPresent, friendlyName);
                        continue;
                    }

                    // Present because the first pass stored this stream's client, and nothing has
                    // been released since.
                    var netClient = this.netClientByStreamId[requestedStreamId].netClient;
                    // The video mode handed to the region is the frame size and rate currently
                    // reported by the net client.
                    NativeMethods.Xmsl_GetVideoFrameInfo(netClient.Handle, out var frameSize, out var frameRate, out _);
                    // FrameNotReady stays until SetFirstFrameReady clears it for this region.
                    controller.SetStreamMessage(regionIndex, StreamMessageType.FrameNotReady, friendlyName);
                    controller.ConnectClient(regionIndex, requestedStreamId.Uuid, netClient, new NativeMethods.Xmsl_VideoMode { m_oFrameSize = frameSize, m_oFrameRate = frameRate },
                        false, regionIndex == layout.AudioSourceIndex, streamInfo.ConnectionInformation, requestedStreamId.Uuid == this.focusedTransmitterUuid,
                        this.displayOutputIdsLinkedToTouchscreen?.Contains(controller.OutputId) ?? false);
                }

                // Recorded only after every region is handed, so a later pass compares against
                // what this output really received.
                this.shownStreamIdsByPortIndex[controller.PortIndex] = streamIds;
            }

            // Clients of streams no active output lists are released, including those last shown
            // only on outputs now inactive. The keys are listed first because ReleaseNetClient
            // edits the dictionary.
            foreach (var streamId in this.netClientByStreamId.Keys.Where(s => !streamIdsByPortIndex.Values.Any(l => l.Contains(s))).ToList())
            {
                this.ReleaseNetClient(streamId);
            }

            this.PublishNetClients();
            this.ConformToBackChannel();
        }

        /// <summary>
        /// Gives the net client of a stream the connection lets the receiver show, made as the
        /// transmitter was told at connection time: its address, the base port and net channel port
        /// of the stream. Null when the stream can't be shown or its net client can't be made.
        /// </summary>
        private XNetClient CreateNetClient(StreamId streamId, CompleteConnectionParameters parameters)
        {
            // Null when the stream is invalid, unknown to the parameters, refused or lacking
            // connection-time data, or when its transmitter unit is absent.
            if (streamId == null || !streamId.IsValid() || !parameters.AvailableStreamsById.TryGetValue(streamId, out var streamInfo)
                || streamInfo.AtConnectionTime == null || streamInfo.AtConnectionTime.ConnectionRefused || !(streamInfo.Variable?.IsUnitPresent ?? false))
            {
                return null;
            }

            if (this.netClientByStreamId.TryGetValue(streamId, out var known))
            {
                // Same connection-time parameters keep the running client; different ones release
                // it so it is made again with the new ports.
                if (known.atConnectionTime == streamInfo.AtConnectionTime)
                {
                    return known.netClient;
                }

                this.ReleaseNetClient(streamId);
            }

            // Address may stay null; it is used only to generate a URL when the stream gives none.
            parameters.TransmitterAddressByUuid.TryGetValue(streamId.Uuid, out var address);
            string url = string.IsNullOrEmpty(streamInfo.Variable.Url) ? FixedStreamInfo.GenerateUrl(streamInfo.Fixed.StreamType, address, streamId.PortIndex) : streamInfo.Variable.Url;
            // Ports come from the connection-time bases. For example, BasePort 5000,
            // NetChannelBasePort 6000 and stream port index 2 give 5012 and 6002.
            var result = this.netClientStore.Create(streamId.PortIndex, this.session, (ushort)(streamInfo.AtConnectionTime.BasePort + 6 * streamId.PortIndex),
                (ushort)(streamInfo.AtConnectionTime.NetChannelBasePort + streamId.PortIndex), url, default, streamInfo.Variable.StreamAddress, streamInfo.Variable.NetworkInterfaceId, out var netClient);
            if (result != LowLevelReturnCode.Ok)
            {
                Log.Warn($"Net client of stream {streamId} at {url} not created: {result}");
                return null;
            }

            // Started before being stored, so only started clients are ever recorded.
            netClient.Start();
            this.netClientByStreamId[streamId] = (netClient, streamInfo.AtConnectionTime);
            return netClient;
        }

        /// <summary>
        /// Disconnects the outputs showing the stream (they are handed their streams anew), then
        /// stops and destroys its net client.
        /// </summary>
        private void ReleaseNetClient(StreamId streamId)
        {
            // Callers pass only streams that are in the dictionary.
            var netClient = this.netClientByStreamId[streamId].netClient;
            // Every output showing the stream is fully disconnected and its shown entry dropped.
            // Its next ConformToConnection then hands it all its regions again.
            foreach (var portIndex in this.shownStreamIdsByPortIndex.Where(p => p.Value.Contains(streamId)).Select(p => p.Key).ToList())
            {
                this.displayOutputControllers[portIndex].DisconnectAllClients();
                this.shownStreamIdsByPortIndex.Remove(portIndex);
            }

            Log.Info($"Releasing net client h{netClient.Handle} of stream {streamId}");
            netClient.Stop();
            this.netClientStore.Destroy(netClient);
            this.netClientByStreamId.Remove(streamId);
        }

        private void PublishNetClients()
        {
            this.netClientUuidByHandle = this.netClientByStreamId.ToDictionary(n => n.Value.netClient.Handle, n => n.Key.Uuid);
            // Example: port 1 shown [A, null] gives (1,0) to A's client handle and (1,1) to 0. A
            // stream whose client is gone also maps to 0.
            this.netClientHandleByRegion = this.shownStreamIdsByPortIndex.SelectMany(p => p.Value.Select((s, regionIndex) =>
                (key: new RegionKey(p.Key, regionIndex), handle: s != null && this.netClientByStreamId.TryGetValue(s, out var n) ? n.netClient.Handle : 0UL))).ToDictionary(r => r.key, r => r.handle);
        }

        /// <summary>
        /// Runs the back channel when the connection asks for it: the chosen input (line-in when
        /// detected, for auto detection) sent to the transmitter of its destination.
        /// </summary>
        private void ConformToBackChannel()
        {
            var parameters = this.connectionState == ConnectionState.CanConnect ? this.connectionParameters : null;
            string address = null;
            // Runs only when the back channel is requested, has a destination, and that
            // destination's address is known. Otherwise a running capture is stopped.
            if (parameters?.BackChannelShouldBeStarted == true && parameters.BackChannelDestinationUuid != null
                && parameters.TransmitterAddressByUuid.TryGetValue(parameters.BackChannelDestinationUuid, out address))
            {
                // Line-in is used when chosen outright, or with AutoDetect while its port reports
                // presence. Every other case uses the microphone.
                bool useLineIn = parameters.AudioBackChannelSource == RxBackChannelAudioSource.LineIn ||
                    (parameters.AudioBackChannelSource == RxBackChannelAudioSource.AutoDetect && this.inputAudioPresenceByPortIndex.TryGetValue(this.sessionData.LineInInputPortIndex, out var lineInPresent) && lineInPresent);
                // The network interface comes from the destination's audio-only stream and stays
                // null when that stream or its info is missing.
                parameters.AvailableAudioOnlyStreamsByUuid.TryGetValue(parameters.BackChannelDestinationUuid, out var streamId);
                StreamInfo streamInfo = null;
                if (streamId != null)
                {
                    parameters.AvailableStreamsById.TryGetValue(streamId, out streamInfo);
                }

                this.audioBackChannelPipeline.Start((uint)(useLineIn ? this.sessionData.LineInInputPortIndex : this.sessionData.MicrophoneInputPortIndex), address, streamInfo?.Variable?.NetworkInterfaceId);
            }
            else if (this.audioBackChannelPipeline.AudioCaptureHandle != 0)
            {
                this.audioBackChannelPipeline.Stop();
            }
        }

        /// <summary>
        /// The outputs' digital audio is muted while headphones are plugged in, when the settings ask
        /// for it.
        /// </summary>
        private void ConformDigitalAudioMute()
        {
            // Example: with the setting on and the headphone port present, every output is muted;
            // if either is false, all are unmuted. An unknown headphone port counts as absent.
            bool mute = this.muteDigitalAudioOutputWithConnectedHeadphone &&
                this.outputAudioPresenceByPortIndex.TryGetValue(this.sessionData.HeadphoneOutputPortIndex, out var headphonePresent) && headphonePresent;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.MuteAudioPlayBack(mute);
            }
        }

        private int AnalogOutputPortIndex(RxAnalogAudioOutputId output) =>
            output == RxAnalogAudioOutputId.Headphone ? this.sessionData.HeadphoneOutputPortIndex : this.sessionData.LineOutOutputPortIndex;

        private void SetVirtualScreenVisibility(bool isVisible)
        {
            this.virtualScreen.DoShow = isVisible;
            if (isVisible)
            {
                this.virtualScreen.Start();
            }
            else
            {
                this.virtualScreen.Stop();
            }

            // Each controller conforms after the screen has started or stopped; the event is
            // raised last.
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformToVirtualScreenState();
            }

            this.OSDVisibilityChanged?.Invoke(this, new EventArgs<bool>(isVisible));
        }

        private static string CaptureFolder()
        {
            // Ends with a directory separator, so capture calls can append file names directly.
            // CreateDirectory does nothing when the folder already exists.
            var folder = Path.Combine(Path.GetTempPath(), "rx-captures") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
