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
    /// and the connection to show. Called on AVController's worker thread only.
    /// </summary>
    internal class RxPresentGroup : IRxPresentGroupPublic, IRxPresentGroupPseudoPrivate
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private readonly XSession session;
        private readonly VirtualXSurface virtualScreen = new VirtualXSurface();
        private readonly Dictionary<int, DisplayOutputController> displayOutputControllers = new Dictionary<int, DisplayOutputController>();
        private readonly Dictionary<int, bool> displayPresenceByPortIndex = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> inputAudioPresenceByPortIndex = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> outputAudioPresenceByPortIndex = new Dictionary<int, bool>();
        private readonly Dictionary<string, int> audioLevels = new Dictionary<string, int>();
        private readonly HashSet<string> mutedAudio = new HashSet<string>();
        private readonly Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId;
        private readonly bool supportsStabilizedLatency;
        private readonly bool keepOverlayMessagesHidden;
        private bool enableMonitorPowerManagement;
        private int monitorPowerManagementDelay;
        private List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen;
        private CompleteConnectionParameters connectionParameters;
        private ConnectionState connectionState = ConnectionState.Uninitialized;
        private string focusedTransmitterUuid;

        public RxPresentGroup(ILowLevelFrontEndSessionData lowLevelFrontEndSessionData, int decodeBudget,
            Dictionary<int, DisplayOutputLayoutRegions> layoutRegionsByLayoutId, bool supportsStabilizedLatency, bool maximizeMonitorCompatibility, bool enableMonitorPowerManagement, int monitorPowerManagementDelay,
            bool keepOverlayMessagesHidden, bool muteDigitalAudioOutputWithConnectedHeadphone, List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen)
        {
            this.session = lowLevelFrontEndSessionData.Session;
            this.layoutRegionsByLayoutId = layoutRegionsByLayoutId ?? new Dictionary<int, DisplayOutputLayoutRegions>();
            this.supportsStabilizedLatency = supportsStabilizedLatency;
            this.enableMonitorPowerManagement = enableMonitorPowerManagement;
            this.monitorPowerManagementDelay = monitorPowerManagementDelay;
            this.keepOverlayMessagesHidden = keepOverlayMessagesHidden;
            this.displayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;
            this.virtualScreen.Create(this.session);
        }

        public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;

        public event EventHandler<EventArgs<bool>> OSDVisibilityChanged;

        public bool IsAtLeastOneDisplayPresent => this.displayPresenceByPortIndex.Values.Any(p => p);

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

        public void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum => this.audioLevels[$"{typeof(T).Name}.{audioEnumValue}"] = value;

        public void Mute<T>(T audioEnumValue, bool mute) where T : Enum
        {
            var key = $"{typeof(T).Name}.{audioEnumValue}";
            if (mute)
            {
                this.mutedAudio.Add(key);
            }
            else
            {
                this.mutedAudio.Remove(key);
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

        public Dictionary<int, ulong> GetImmutableDisplayHandleValues() => this.displayOutputControllers.ToDictionary(c => c.Key, c => c.Value.DisplayHandle);

        public Dictionary<int, ulong> GetImmutableAudioPlaybackHandles() => this.displayOutputControllers.ToDictionary(c => c.Key, c => c.Value.AudioPlaybackHandle);

        public Dictionary<ulong, string> GetImmutableNetClientUuidByHandle() => new Dictionary<ulong, string>();

        public Dictionary<RegionKey, (bool isShown, OutputStatistics stats)> GetImmutableOutputStatistics() => new Dictionary<RegionKey, (bool isShown, OutputStatistics stats)>();

        public (ulong handle, int portIndex) GetAudioBackChannelCaptureHandleAndPortIndex() => (0UL, -1);

        public RxStatistics GetAudioBackChannelStatistics(RxStatistics receiverStats) => receiverStats;

        #endregion

        #region IRxPresentGroupPseudoPrivate

        public void InitDisplayPresences(Dictionary<int, bool> presenceByPortIndex)
        {
            foreach (var presence in presenceByPortIndex)
            {
                UpdateDisplayPresence(presence.Key, presence.Value);
            }
        }

        public void UpdateDisplayPresence(int portIndex, bool isPresent)
        {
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
        }

        public void UpdateInputAudioPresence(int portIndex, bool isPresent) => this.inputAudioPresenceByPortIndex[portIndex] = isPresent;

        public void UpdateOutputAudioPresence(int portIndex, bool isPresent) => this.outputAudioPresenceByPortIndex[portIndex] = isPresent;

        public void ProcessImpatientAction()
        {
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformNotificationToExpirationTime();
            }
        }

        public void ExecutePeriodicProcessing(bool periodExpired)
        {
            if (!periodExpired)
            {
                return;
            }

            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformNotificationToExpirationTime();
                controller.ConformToSignalLostTimerState(this.enableMonitorPowerManagement, this.enableMonitorPowerManagement, this.monitorPowerManagementDelay);
            }
        }

        public void Connect(CompleteConnectionParameters parameters)
        {
            Log.Info($"Connect {parameters}");
            this.connectionParameters = parameters;
            this.connectionState = ConnectionState.CanConnect;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.SetBackdropColor(BackdropColor.RxConnected);
            }
        }

        public void Disconnect(bool simulateConnected)
        {
            Log.Info($"Disconnect (simulate connected: {simulateConnected})");
            this.connectionParameters = null;
            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.DisconnectAllClients();
                controller.ClearStreamMessage();
                controller.SetBackdropColor(simulateConnected ? BackdropColor.RxConnected : BackdropColor.RxDisconnected);
            }
        }

        public void UpdateConnectionParameters(CompleteConnectionParameters updatedConnectionParameters) => this.connectionParameters = updatedConnectionParameters;

        public void HandleFailure(HashSet<ulong> moduleHandles)
        {
            foreach (var controller in this.displayOutputControllers.Values)
            {
                foreach (var handle in moduleHandles ?? new HashSet<ulong>())
                {
                    controller.DisconnectClient(handle);
                }
            }
        }

        public void SetConnectionState(ConnectionState state) => this.connectionState = state;

        public void SelectOutputOrientation(RxDisplayOutputId outputId, MonitorOrientation orientation)
        {
            if (this.displayOutputControllers.TryGetValue(outputId.ToIndex(), out var controller))
            {
                controller.SetOrientation(orientation);
            }
        }

        public void UpdateSettings(RxPresentGroupSettings updatedSettings)
        {
            Log.Debug($"Settings {updatedSettings}");
        }

        public void UpdateDisplayOutputIdsLinkedToTouchscreen(List<RxDisplayOutputId> displayOutputIdsLinkedToTouchscreen) =>
            this.displayOutputIdsLinkedToTouchscreen = displayOutputIdsLinkedToTouchscreen;

        public void SetFirstFrameReady(ulong moduleHandle, uint inputPortIndex) => Log.Debug($"First frame ready on {moduleHandle} input {inputPortIndex}");

        #endregion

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

            foreach (var controller in this.displayOutputControllers.Values)
            {
                controller.ConformToVirtualScreenState();
            }

            this.OSDVisibilityChanged?.Invoke(this, new EventArgs<bool>(isVisible));
        }

        private static string CaptureFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "rx-captures") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
