/*
 * Handles events from the low-level front end, the transmitter monitor, the content key controller
 * and the OSD, and keeps a dedicated TCP net channel client per transmitter UUID in
 * netChannelByUuid. Front-end events update CommonInformation under CommonInformationSyncLock. The
 * matching media controller call and ReportCommonInfoChanged run after that lock is released.
 * Transmitter collection and snapshot changes become queued Add, Remove and TxUpdate actions and
 * updates to receiverInformation under receiverInformationSyncLock. Stream failures are traced
 * back to a transmitter UUID through either a dedicated channel's handle or the media controller's
 * net clients. That transmitter's pre-connection is then torn down before the monitor is asked for
 * a fresh snapshot.
 */
using AppAndDevice;
using Solnerel.Device;
using static Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using KVMClient;
using KVM.Types;
using NativeP = Solnerel.Device.NativeMethods;
using Utilities.Device;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver
    {
        /// <summary>
        /// Builds a net client over TCP to the given transmitter address, using the dedicated base
        /// and channel ports, and records it under the UUID only when Create succeeds. It returns
        /// false on blank input or on any other return code. The method takes no lock on
        /// netChannelByUuid, while the failure handler reads that map under
        /// dedicatedNetChannelSyncLock.
        /// </summary>
        private bool CreateDedicatedNetChannelInternal(string transmitterUuid, string transmitterAddress)
        {
            // Both values are needed: the UUID is the map key and the address is what the channel
            // URL is generated from.
            if (string.IsNullOrWhiteSpace(transmitterUuid) || string.IsNullOrWhiteSpace(transmitterAddress))
            {
                Log.Error("Snapshot null, impossible to created dedicated net client.");
                return false;
            }

            // An existing channel for the same UUID is disposed before the new client is built, so
            // two clients for one transmitter never sit side by side in the map. Setting
            // netChannel to null only clears the local variable; the map entry is removed right
            // after disposal.
            if (netChannelByUuid.TryGetValue(transmitterUuid, out var netChannel))
            {
                // Implicitly destroys it if Open was not called
                netChannel?.Dispose();
                netChannel = null;
                netChannelByUuid.Remove(transmitterUuid);
            }

            // The new client is tied to the front end's existing session, so it is created inside
            // that session rather than standing alone.
            XNetClient netChannelClient = new XNetClient(LowLevelFrontEndSessionData.Session)
            {
                Name = "NetChannel"
            };

            netChannelClient.Parameters.m_szUrl = ConnectionParameters.GenerateUrl(AVCombination.None, transmitterAddress);
            netChannelClient.Parameters.m_uiBasePort = Extio3Device.BasePortDedicatedNetChannel;
            // A fresh four-byte array is the size of an IPv4 address, which matches m_bUseIPv6
            // being false below.
            netChannelClient.Parameters.m_auiMcastAddr = new byte[4];
            netChannelClient.Parameters.m_bUseIPv6 = false;
            netChannelClient.Parameters.m_eProtocol = NativeP.Xmsl_NetProtocol.XNP_TCP;
            // If the settings or the Ethernet interface are missing, an empty interface name is
            // passed instead of null.
            netChannelClient.Parameters.m_szNetInterface = CommonSettings?.EthernetInterface?.InterfaceID ?? String.Empty;
            netChannelClient.Parameters.m_uiNetChannelPort = Extio3Device.ChannelPortDedicatedNetChannel;
            netChannelClient.Parameters.m_uiNetChannelOptions = NetChannelClientOptions.XNCOPT_FAILSECURE;

            // Only a result of XMSL_NO_ERROR stores the client. By this point any earlier entry
            // for the UUID has already been removed, so a failed create leaves the UUID with no
            // channel at all.
            var result = netChannelClient.Create();
            if (result == LowLevelReturnCode.XMSL_NO_ERROR)
            {
                netChannelByUuid[transmitterUuid] = netChannelClient;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An unknown UUID is a no-op. Once the entry is removed, the failure handler's lookup by
        /// module handle can no longer match this client. Like the create method, this takes no
        /// lock itself.
        /// </summary>
        private void DestroyDedicatedNetChannelInternal(string uuid)
        {
            if (netChannelByUuid.TryGetValue(uuid, out var netChannel))
            {
                netChannel.Destroy();
                netChannelByUuid.Remove(uuid);
            }
        }

        // Just contains the check (without lock) to not confuse with the teardown code itself.
        private bool IsPreConnectUnitAllowed(string uuid)
        {
            // Membership in the receiver settings' FastSwitchUnits is the whole rule, so a unit
            // missing from that collection is never allowed to pre-connect.
            return receiverSettings.FastSwitchUnits.Contains(uuid);
        }

        // returns true if there has been some modification.
        private bool PreApplyWhiteListChanges(HashSet<string> updatedAllowedUnits)
        {
            // Null means no new list was supplied, which is reported as no modification.
            if (updatedAllowedUnits == null)
            {
                return false;
            }

            // The comparison walks both collections in enumeration order, and only a difference
            // found that way counts as a change.
            bool changes = !CommonSettings.AllowedUnits.SequenceEqual(updatedAllowedUnits);

            if (!changes)
            {
                return false;
            }

            // Only units dropped from the list need action, so units that are newly added are not
            // looked at here. For example, current {A, B} and updated {B, C}: A is torn down if it
            // is pre-connected and its address is known, and C is left alone.
            // CommonSettings.AllowedUnits itself is not reassigned here.
            foreach (var unitUuid in CommonSettings.AllowedUnits)
            {
                if (!updatedAllowedUnits.Contains(unitUuid))
                {
                    // The lock is held across both the membership check and the teardown, so the
                    // established pre-connected set cannot change between the two.
                    lock(establishedPreConnectedUuidsSyncLock)
                    {
                        if (establishedPreConnectedUuids.Contains(unitUuid) && presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(unitUuid, out var value))
                        {
                            // Item1 of the stored tuple is the transmitter's IP address, which the
                            // teardown needs.
                            TearDownTxPreConnection(unitUuid, value.Item1);
                        }
                    }
                }
            }

            return changes;
        }

        /// <summary>
        /// Return codes are split into two paths. Secure-session failures, transmitter identity
        /// errors and watchdog expirations are handled only while a network is detected. Every
        /// other code goes either to the owning
        /// dedicated net channel or to the media controller.
        /// </summary>
        private void LowLevelFrontEnd_StoppedOnFailureHandler(object sender, XMSLModuleReturnCodeEventArgs e)
        {
            // Any other return code lands here, whether or not a network is detected.
            if (e.ReturnCode != LowLevelReturnCode.XMSL_DHCP_SECURE_SESSION_FAILURE
                && e.ReturnCode != LowLevelReturnCode.XMSL_TRANSMITTER_IDENTITY_ERROR
                && e.ReturnCode != LowLevelReturnCode.XMSL_STREAM_FAILURE_WATCHDOG_EXPIRATION)
            {
                bool isHandledByDedicatedNetChannel = false;

                string involvedUuid;

                // The lookup by module handle happens under dedicatedNetChannelSyncLock, because
                // the map may change from other threads.
                lock (dedicatedNetChannelSyncLock)
                {
                    // In case of an involved net channel client (module handle correspond to a net channel).
                    involvedUuid = netChannelByUuid.FirstOrDefault(i => i.Value.Handle == e.ModuleHandle).Key;
                }

                // When no dedicated channel owns the handle, FirstOrDefault yields a default pair
                // whose Key is null, so the failure falls through to the media controller.
                if (!string.IsNullOrWhiteSpace(involvedUuid))
                {
                    Log.Debug($"Handling dedicated net client {involvedUuid} error {e.ReturnCode}.");

                    // The teardown needs the transmitter's address; without a known address, only
                    // the snapshot request follows.
                    if (presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(involvedUuid, out var value))
                    {
                        TearDownTxPreConnection(involvedUuid, value.Item1, true);
                    }

                    // This will trigger network inconsistency detection that will check all dedicated net client status.
                    TransmitterMonitor.RequestImmediateSnapshot(involvedUuid);
                    // This flag keeps a dedicated-channel failure away from the media controller,
                    // which handles only decoding streams.
                    isHandledByDedicatedNetChannel = true;
                }

                if (!isHandledByDedicatedNetChannel)
                {
                    // Presently used by the normal decoding, as before
                    Log.Debug($">>> Processing {nameof(LowLevelFrontEnd_StoppedOnFailureHandler)} with return code {e.ReturnCode} In connected transmitters validation...");

                    mediaController.ProcessFailure(e.ModuleHandle);
                }
            }
            else if (IsNetworkDetected)
            {
                // The banner only makes the return code stand out in the log; the recovery work
                // follows.
                Log.Debug(
                    Environment.NewLine +
                    "********************************" + Environment.NewLine +
                    $"******** {e.ReturnCode} ********{Environment.NewLine}" +
                    "********************************");

                if (e.ReturnCode == LowLevelReturnCode.XMSL_TRANSMITTER_IDENTITY_ERROR
                    || e.ReturnCode == LowLevelReturnCode.XMSL_DHCP_SECURE_SESSION_FAILURE)
                {
                    if (e.ReturnCode == LowLevelReturnCode.XMSL_DHCP_SECURE_SESSION_FAILURE)
                    {
                        // Fail-secure errors are ignored only for a DHCP secure-session failure
                        // during this recovery. They are turned back on after both inner branches
                        // finish.
                        LowLevelFrontEnd.IgnoreFailSecureErrors(true);
                    }
                    
                    // This gives a map from module handle to transmitter UUID for the media
                    // controller's net clients, which is used as the fallback below.
                    var netclientsUuid = mediaController.GetUuidOfNetClients();

                    string uuidBroken;

                    lock (dedicatedNetChannelSyncLock)
                    {
                        // Dedicated channels are checked first; if none owns the handle, the media
                        // controller's net clients are searched next.
                        uuidBroken = netChannelByUuid.FirstOrDefault(p => p.Value.Handle == e.ModuleHandle).Key;
                    }

                    if (string.IsNullOrWhiteSpace(uuidBroken))
                    {
                        // If netclientsUuid is null, or no pair matches, uuidBroken ends up null
                        // or the default pair's null Value, and the warning branch is taken.
                        uuidBroken = netclientsUuid?.FirstOrDefault(p => p.Key == e.ModuleHandle).Value;
                    }
                    
                    if (!string.IsNullOrWhiteSpace(uuidBroken))
                    {
                        // The UUID is kept in uuidInvolvedFailSecureLink only while teardown and
                        // suspension run, and is removed again before the snapshot request.
                        uuidInvolvedFailSecureLink.Add(uuidBroken);

                        // Search for any netChannelClient streaming associated with this moduleHandle.
                        var sessionsInvolved = netclientsUuid?.Where(p => p.Value == uuidBroken);

                        if (presentTransmitterIpAddressAndIPv4ModeByUuids.TryGetValue(uuidBroken, out var value))
                        {
                            // The teardown runs before the media sessions for the same transmitter
                            // are suspended.
                            TearDownTxPreConnection(uuidBroken, value.Item1, true);
                        }

                        if (sessionsInvolved != null)
                        {
                            mediaController.SuspendConnectionForSecureLinkFailure(sessionsInvolved.Select(p => p.Key));
                        }

                        uuidInvolvedFailSecureLink.Remove(uuidBroken);

                        // A fresh snapshot for the broken transmitter lets the monitor re-evaluate
                        // it once recovery is done.
                        TransmitterMonitor.RequestImmediateSnapshot(uuidBroken);
                    }
                    else
                    {
                        Log.Warn($"Transmitter linked to the module handle {e.ModuleHandle} not found.");
                    }
                }
                else
                {
                    // The remaining code here is the watchdog expiration. It is handled by
                    // suspending every connection, restarting the failing modules and reactivating
                    // the monitor, instead of acting on one transmitter.
                    LowLevelFrontEnd.IgnoreFailSecureErrors(true);

                    // Session lost in dynamic IP mode.
                    mediaController.SuspendConnectionForSecureSessionFailure(IsNetworkDetected);

                    // restart modules that where failing
                    RestartModulesIP(false, true);

                    // Wait blocks this handler until the transmitter monitor has finished
                    // activating, so fail-secure errors are only re-enabled afterwards.
                    TransmitterMonitor.ActivateAsync().Wait();
                }

                // This runs after both recovery paths, so fail-secure errors are honoured again
                // once recovery has finished.
                LowLevelFrontEnd.IgnoreFailSecureErrors(false);

            }
        }

        void TransmitterMonitor_AllTransmittersChanged(object sender, HashSet<string> e)
        {
            lock (receiverInformationSyncLock)
            {
                // The set is copied, so later changes to the monitor's set do not reach
                // receiverInformation. The change is signalled while the lock is still held.
                receiverInformation.TransmittersDetected = new HashSet<string>(e);
                SignalReceiverInfoChanged();
            }
        }

        private void LowLevelFrontEnd_FirstFrameReadyHandler(object sender, XMSLFirstFrameReadyEventArgs e)
        {
            // The module handle and input index are passed unchanged; the media controller decides
            // what the first frame means.
            mediaController.SetFirstFrameIsReady(e.ModuleHandle, e.InputIndex);
        }

        private void LowLevelFrontEnd_AnalogAoutCableDetectedHandler(object sender, XMSLAnalogAoutCableDetectedEventArgs e)
        {
            bool outputInformationHasBeenUpdated = false;

            // Only the cable state in CommonInformation is changed under the lock. The media
            // controller call and the report happen after release, and only when the port was
            // valid.
            lock (CommonInformationSyncLock)
            {
                // The bound is the array length; for example, with two outputs, index 2 fails this
                // test and reaches the out-of-range error below.
                if (e.AudioOutPortIndex < CommonInformation.OutputsInformation.Length
                    && CommonInformation.OutputsInformation?[e.AudioOutPortIndex] != null)
                {
                    // The port index is cast to int here for indexing; the same cast is used for
                    // the media controller call.
                    CommonInformation.OutputsInformation[(int)e.AudioOutPortIndex].IsConnected = e.IsPlugged;
                    outputInformationHasBeenUpdated = true;
                }
                else if (CommonInformation.OutputsInformation == null)
                {
                    Log.Warn("OutputsInformation is null - unable to update output cable presence.");
                }
                else if (e.AudioOutPortIndex >= CommonInformation.OutputsInformation.Length)
                {
                    Log.Error($"Port index value '{e.AudioOutPortIndex}' outside OutputsInformation " +
                        $"array size of '{CommonInformation.OutputsInformation.Length}' - " +
                        $"unable to update output cable presence.");
                }
                else if (CommonInformation.OutputsInformation[e.AudioOutPortIndex] == null)
                {
                    Log.Warn($"OutputsInformation[{e.AudioOutPortIndex}] is null - unable to update output cable presence.");
                }
            }

            if (outputInformationHasBeenUpdated)
            {
                mediaController.ProcessAnalogAoutCableDetected((int)e.AudioOutPortIndex,e.IsPlugged);
                ReportCommonInfoChanged();
            }
        }

        private void LowLevelFrontEnd_InputSignalChangedHandler(object sender, InputSignalChangedEventArgs e)
        {
            bool inputInformationHasBeenUpdated = false;

            // Only a detection that includes the IO flag carries audio data worth storing; other
            // detections leave the audio fields untouched.
            bool detectionPerformedHasIO = e.DetectionPerformed.HasFlag(AVCombination.IO);

            lock (CommonInformationSyncLock)
            {
                if (e.InputPortIndex < CommonInformation.InputsInformation.Length
                    && CommonInformation.InputsInformation?[e.InputPortIndex] != null)
                {
                    if (detectionPerformedHasIO)
                    {
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.IsAudioSignalPresent
                            = e.IsAudioSignalPresent;
                        // Any reported audio is marked compatible; nothing here checks the
                        // parameters.
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.IsAudioSignalCompatible = true;
                        CommonInformation.InputsInformation[e.InputPortIndex].Audio.AudioParameters
                            = e.AudioParameters;

                        // IsConnected follows audio presence only for ports whose support is
                        // exactly IO. Ports with any other support keep their connection state.
                        if (CommonInformation.InputsInformation[e.InputPortIndex].AVSupport == AVCombination.IO)
                        {
                            CommonInformation.InputsInformation[e.InputPortIndex].IsConnected = e.IsAudioSignalPresent;
                        }
                    }

                    // This is set for every valid port, even without IO detection, so the media
                    // controller and the report still receive the event.
                    inputInformationHasBeenUpdated = true;
                }
                else if (CommonInformation.InputsInformation == null)
                {
                    Log.Error("InputsInformation is null - unable to update input signal presence.");
                }
                else if (e.InputPortIndex >= CommonInformation.InputsInformation.Length)
                {
                    Log.Error($"Port index value '{e.InputPortIndex}' outside InputsInformation array size of " +
                        $"'{CommonInformation.InputsInformation.Length}' - unable to update input signal presence.");
                }
                else if (CommonInformation.InputsInformation[e.InputPortIndex] == null)
                {
                    Log.Error($"InputsInformation[{e.InputPortIndex}] is null - unable to update input signal presence.");
                }
            }

            if (inputInformationHasBeenUpdated)
            {
                mediaController.ProcessInputSignalChangedDetected(e.InputPortIndex,e.IsAudioSignalPresent);
                ReportCommonInfoChanged();
            }
        }

        private void LowLevelFrontEnd_MonitorHotPlugDetectedHandler(object sender, XMSLMonitorHotPlugDetectedEventArgs e)
        {
            byte[] lEDID = default;
            
            Log.Debug($"Low level HOT PLUG event on output {e.VideoOutPortIndex}, plugged = {e.IsPlugged}");
            
            bool outputInformationHasBeenUpdated = false;
            
            lock (CommonInformationSyncLock)
            {
                // These are the video-capable outputs only. The bound below is their count, while
                // the update indexes the full OutputsInformation array with the same port index.
                var outputsInformation = CommonInformation.OutputsInformation
                    .Where(c => c.AVSupport.HasFlag(AVCombination.Video))
                    .ToArray();

                if (e.VideoOutPortIndex < outputsInformation.Length
                    && CommonInformation.OutputsInformation?[e.VideoOutPortIndex] != null)
                {
                    // These defaults are what an unplugged output is left with: empty monitor
                    // strings, a zero-size mode and no HDMI.
                    string lMonitorModel = string.Empty;
                    string lMonitorManufacturer = string.Empty;
                    string lMonitorSerial = string.Empty;
                    VideoMode lRecommendedMode = new VideoMode
                    {
                        FrameRate = new FrameRate(),
                        FrameSize = new Size(),
                        IsInterlaced = false
                    };
                    bool lIsHdmi = false;
                    uint lEdidSize = 0;

                    CommonInformation.OutputsInformation[e.VideoOutPortIndex].IsConnected = e.IsPlugged;
                    CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.IsConnected = e.IsPlugged;

                    if (e.IsPlugged)
                    {
                        // Only a plugged output is queried by its VideoOutId for its monitor
                        // identity, preferred mode, HDMI flag and EDID.
                        LowLevelFrontEnd.GetVideoOutputInformation(e.VideoOutId,
                            out lMonitorModel,
                            out lMonitorManufacturer, out lMonitorSerial,
                            out lRecommendedMode, out lIsHdmi, out lEdidSize,
                            out lEDID);

                        Log.Debug($"Preferred mode of output port {e.VideoOutPortIndex}: " +
                            $"{lRecommendedMode.FrameSize.Width} x {lRecommendedMode.FrameSize.Height} " +
                            $"@ {lRecommendedMode.FrameRate}");
                        
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorManufacturer = lMonitorManufacturer;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorModel = lMonitorModel;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorSerialNumber = lMonitorSerial;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorRecommendedMode = lRecommendedMode;

                        // A zero EDID size stores EmptyEDID rather than whatever array came back,
                        // so consumers see one consistent empty value.
                        if (lEdidSize == 0)
                        {
                            CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.Edid =
                                EdidInformation.EmptyEDID;
                        }
                        else
                        {
                            CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.Edid = lEDID;
                        }
                    }
                    else
                    {
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorManufacturer = lMonitorManufacturer;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorModel = lMonitorModel;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorSerialNumber = lMonitorSerial;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.MonitorRecommendedMode = lRecommendedMode;
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Video.Edid = EdidInformation.EmptyEDID;
                    }

                    // lIsHdmi stays false on unplug, so both an unplug and a plugged non-HDMI
                    // monitor clear the output's audio information.
                    if (!lIsHdmi)
                    {
                        CommonInformation.OutputsInformation[e.VideoOutPortIndex].Audio = null;
                    }

                    outputInformationHasBeenUpdated = true;
                }
                else if (CommonInformation.OutputsInformation == null)
                {
                    Log.Error("OutputsInformation is null - unable to update output information.");
                }
                else if (e.VideoOutPortIndex >= outputsInformation.Length)
                {
                    Log.Error($"Port index value '{e.VideoOutPortIndex}' outside VideoOutputsInformation " +
                        $"array size of '{outputsInformation.Length}' - unable to update output information.");
                }
                else if (CommonInformation.OutputsInformation[e.VideoOutPortIndex] == null)
                {
                    Log.Error($"OutputsInformation[{e.VideoOutPortIndex}] is null " +
                        $"- unable to update output information.");
                }
            }

            // The dictionary is created lazily with a capacity equal to the device's video IO
            // count. It records every hotplug event, even one whose port update failed above.
            if (monitors == null)
            {
                monitors = new Dictionary<int, bool>(
                    CommonInformation.DetailedDeviceType.VideoIOCount());
            }
            // Writing by port index means repeated events for one port replace its entry instead
            // of adding to the count.
            monitors[(int)e.VideoOutPortIndex] = e.IsPlugged;

            if (outputInformationHasBeenUpdated)
            {
                ReportCommonInfoChanged();

                // Before initialisation, events only fill the dictionary. For example, with two
                // video IOs: port 0, then port 0 again, keeps the count at 1; then port 1 makes it
                // 2, and a copy of the dictionary goes to ProcessMonitorsInit. After that, each
                // event is forwarded on its own.
                if (monitorsInitDone)
                {
                    mediaController.ProcessMonitorHotPlugDetected((int)e.VideoOutPortIndex, e.IsPlugged);
                }
                else
                if (monitors.Count == CommonInformation.DetailedDeviceType.VideoIOCount())
                {
                    // Every monitors (outputs) have been initialized
                    // or received a hotplug event
                    mediaController.ProcessMonitorsInit(new Dictionary<int, bool>(monitors));
                    monitorsInitDone = true;
                }
            }
        }

        #region Content Key

        private void ContentKeyController_ContentKeyStatusChangedHandler(object sender, ContentKeyStatusChangedEventArgs e)
        {
            // The address and UUID are only used to build log text; a blank UUID is shown as
            // "Unknown UUID".
            string address = e.Address.ToString();
            string uuidDescription = string.IsNullOrWhiteSpace(e.UUID) ? "Unknown UUID" : e.UUID;

            // The count picks singular or plural: 1 gives "key", and 2 gives "keys".
            string messageRest =
            $"Content key controller holds {e.ContentKeyCount} content {(e.ContentKeyCount > 1 ? "keys" : "key")}.";

            switch (e.EventType)
            {
                case ContentKeyStatusChangedEventType.NewContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.NewContentKeyWithoutUUID:
                case ContentKeyStatusChangedEventType.UpdatedContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.UpdatedContentKeyWithoutUUID:

                    // New keys, with or without a UUID, are logged at Info level, while updates to
                    // existing keys go only to Debug.
                    var isAdded = e.EventType == ContentKeyStatusChangedEventType.NewContentKeyWithUUID || e.EventType == ContentKeyStatusChangedEventType.NewContentKeyWithoutUUID;
                    var beginMessage = $"Content key from \"{uuidDescription}\"({address}) " +
                        $"has been {(isAdded ? "added" : "updated")} " +
                        $"with a content key of {e.ContentKey?.Length ?? 0} B. " +
                        $"{messageRest}";
                    if (isAdded)
                    {
                        Log.Info($"[ContentKey] {beginMessage}");
                        Log.Info($"{beginMessage}");
                    }
                    else
                    {
                        Log.Debug($"[ContentKey] {beginMessage}");
                    }
                    break;

                case ContentKeyStatusChangedEventType.InvalidatedContentKeyWithUUID:
                case ContentKeyStatusChangedEventType.InvalidatedContentKeyWithoutUUID:
                    // A blank additional message leaves the reason out of the text, so the
                    // invalidation line then moves straight on to the last update time.
                    var reason = string.IsNullOrWhiteSpace(e.AdditionalMessage) ? string.Empty : $"The reason is: {e.AdditionalMessage}. ";
                    var message =
                        $"Content key from \"{uuidDescription}\"({address}) was invalidated. {reason}" +
                        $"Last update time was: {e.LastUpdateTime}. " +
                        $"{messageRest}";
                    Log.Info($"[ContentKey] {message}");
                    Log.Info($"{message}");
                    break;

                case ContentKeyStatusChangedEventType.SwitchedFromAddressToUUID:
                    var newUuidMessage =
                        $"Content key from {address} is now associated to {uuidDescription}. " +
                        $"{messageRest}";
                    Log.Info($"[ContentKey] {newUuidMessage}");
                    Log.Info($"{newUuidMessage}");
                    break;

                default:
                    // Any event type not listed above is logged as a warning along with the whole
                    // event argument.
                    var defaultMessage = $"An unknown situation occured: {e}.";
                    Log.Warn($"[ContentKey] {defaultMessage}");
                    Log.Warn(defaultMessage);
                    break;
            }
        }
        #endregion

        private void OSDVisibilityChangedHandler(object sender, EventArgs<bool> args)
        {
            // When the OSD is shown, USB focus moves to the OSD and the inactivity timer starts.
            // Hiding it reverses both; the null-conditional calls skip whichever object is absent.
            if (args.Value)
            {
                UsbController?.SetFocusToOsd();
                inactivityTimer?.Start();
            }
            else
            {
                UsbController?.UnsetFocusFromOsd();
                inactivityTimer?.Stop();
            }

            // The property is updated before the event is raised, so subscribers reading
            // IsOsdVisible see the new value.
            IsOsdVisible = args.Value;
            OSDVisibilityChanged?.Invoke(this, new EventArgs<bool>(IsOsdVisible));
        }

        private void PrepareAutoConnectOnBoot()
        {
            CreateVolativeAutomaticConnect();
        }

        private void CreateVolativeAutomaticConnect()
        {
            // The credentials are saved to the volatile automatic login file only when both the
            // user name and the password are non-blank.
            if (!String.IsNullOrWhiteSpace(loggedInUserCredentials?.UserName))
            {
                if (!String.IsNullOrWhiteSpace(loggedInUserCredentials?.Password))
                {
                    ProtectedFile.Save(VolatileAutomaticLoginFile, loggedInUserCredentials);
                }
            }
        }

        private void UpdateSpecificDisplayInformation(DisplayExistenceEventArgs info)
        {
            lock (CommonInformationSyncLock)
            {
                // Only the first video-capable output whose PortIndex matches is updated; display
                // info for any other port is ignored.
                var portInformation = CommonInformation.OutputsInformation.FirstOrDefault(c => c.AVSupport.HasFlag(AVCombination.Video) && c.PortIndex == info.PortIndex);
                if (portInformation != null)
                {
                    bool lasInstanceIdKnown = displayLastKnownInstanceIdByPortIndex.TryGetValue(info.PortIndex, out long lastKnownInstanceId);

                    // Stale notifications are dropped by instance ID. For example, if the last
                    // known ID is 5, an incoming 5 or 4 is ignored, while 6 is applied and becomes
                    // the new last known ID. A port seen for the first time always applies.
                    if (!lasInstanceIdKnown || info.InstanceID > lastKnownInstanceId)
                    {
                        portInformation.Video.IsDisplayEnabled = info.IsDisplayEnabled;

                        if (portInformation.Video.IsDisplayEnabled)
                        {
                            portInformation.Video.VideoParameters = info.DisplayVideoParameters;
                        }
                        else
                        {
                            // A disabled display clears its video parameters, so no old parameters
                            // remain after a disable.
                            portInformation.Video.VideoParameters = null;
                        }
                        displayLastKnownInstanceIdByPortIndex[info.PortIndex] = info.InstanceID;
                    }
                }
            }
        }

        private void TransmitterMonitor_TransmittersCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs arg)
        {
            bool notificationNeeded = false;

            // Each arriving transmitter is queued as an AddAction and subscribed to snapshot
            // updates. Its UUID is also added to the set authorised for the logged-in user.
            if (arg.NewItems != null)
            {
                // Transmitter arrived
                foreach (var newItem in arg.NewItems)
                {
                    ITXObject transmitter = newItem as ITXObject;
                    TxUnitSnapshot snapshot = transmitter.CurrentSnapshot;

                    Log.Debug($"Transmitter added in the collection {snapshot?.Uuid ?? "(unknown UUID)"}" + 
                        $"@{snapshot.Uri?.Host ?? "(unknown host)"}");

                    AddActionInQueue(new AddAction(snapshot));

                    transmitter.CurrentSnapshotUpdated += TransmitterMonitor_TransmittersCurrentSnapshotUpdatedHandler;

                    // The UUID-to-address mapping is updated only when the host parses as an IP
                    // address; a host name leaves the mapping untouched.
                    if (IPAddressEx.TryParse(snapshot.Uri.Host, out var ip))
                    {
                        UuidAddressInterdependencyController.Update(snapshot.Uuid, ip);
                    }

                    lock (receiverInformationSyncLock)
                    {
                        // Shouldn't matter where we put this call as long as the collection is getting populated before any
                        // Transmitter logged in
                        receiverInformation.TransmittersAuthorizedForLoggedInUser.Add(snapshot.Uuid);
                        notificationNeeded = true;
                    }
                }
            }

            // A leaving transmitter is unsubscribed and removed from the address mapping before
            // its RemoveAction is queued, so no further snapshot updates come from it.
            if (arg.OldItems != null)
            {
                // Transmitter left
                foreach (var oldItem in arg.OldItems)
                {
                    ITXObject transmitter = oldItem as ITXObject;
                    TxUnitSnapshot snapshot = transmitter.CurrentSnapshot;

                    Log.Debug($"Transmitter removed from the collection {snapshot?.Uuid ?? "(unknown UUID)"}" +
                        $"@{snapshot.Uri?.Host ?? "(unknown host)"}");

                    transmitter.CurrentSnapshotUpdated -= TransmitterMonitor_TransmittersCurrentSnapshotUpdatedHandler;
                    UuidAddressInterdependencyController.Remove(snapshot.Uuid);

                    AddActionInQueue(new RemoveAction(snapshot));

                    lock (receiverInformationSyncLock)
                    {
                        receiverInformation.TransmittersAuthorizedForLoggedInUser.Remove(snapshot.Uuid);
                        notificationNeeded = true;
                    }
                }
            }

            // The receiver information change is signalled once, after both loops and outside the
            // lock, however many transmitters changed.
            if (notificationNeeded)
            {
                SignalReceiverInfoChanged();
            }
        }

        private void TransmitterMonitor_TransmittersCurrentSnapshotUpdatedHandler(object sender, EventArgs e)
        {
            var transmitter = sender as ITXObject;
            var snapshot = transmitter.CurrentSnapshot;
            var availableTransmitters = presentTransmitterIpAddressAndIPv4ModeByUuids;

            // The address mapping is refreshed only for a UUID already present in
            // presentTransmitterIpAddressAndIPv4ModeByUuids whose host parses as an IP address.
            if (availableTransmitters.TryGetValue(snapshot.Uuid, out var value)
                && IPAddressEx.TryParse(snapshot.Uri.Host, out var ip))
            {
                UuidAddressInterdependencyController.Update(snapshot.Uuid, ip);
            }

            // The update action is queued for every snapshot change, carrying the stored address
            // in Item1 and the IPv4 mode in Item2.
            AddActionInQueue(new TxUpdateAction(snapshot, value.Item1, value.Item2));
        }
    }
}
