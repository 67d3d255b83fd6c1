using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using KVMClient;
using Exception = System.Exception;
using Uri = System.Uri;

namespace Solnerel.Rx
{
    public partial class Receiver : Extio3Device, IWebControllerReceiver, IDisposable
    {
        enum ActionCode
        {
            Unknown,
            AddTransmitter,
            RemoveTransmitter,
            UpdateTransmitter,
            UpdateAggregation,
            LogOff
        }

        public async Task<AggregateResult> SetRxPointToPointAsync(bool isTransmitterAppliance, bool isTransmitterQuad,
                                                                  IProgress<PointToPointProgressInfo> progress,
                                                                  CancellationToken cancellationToken)
        {
            Log.Debug("SetRxPointToPointAsync begins...");

            // Snapshots are taken before any change so that the cancellation path can restore
            // them. The common settings are read through a clone, so edits made in the try block
            // do not reach this copy.
            var oldCommonSettings = GetCommonSettingsClone();
            var oldRxSettings = GetRxSettings();

            // A failure here is logged and returned, so the method does not go on to log in and
            // wait for the transmitter when the settings were never applied.
            try
            {
                var commonSetting = ConfigureSettingsPointToPointMode();

                var rxSetting = GetRxSettings();

#if RX_AUDIO_SOURCE_PICKER
                // Picks at most one audio input per region and returns them in key order. A null
                // selector or input list gives an empty source.
                RxAudioSource ConfigureSourceAudioSelector(RxAudioSource inputAudioSelector)
                {
                    #region local methods

                    bool IsAudioInputMatchSourceDisplayColorPort(AudioInput audioInput, DisplayOutput displayOutput) =>
                        audioInput.IsOptional == displayOutput.RequirePortForAudio &&
                        audioInput.AssociatedDisplayOutputId == displayOutput.Id &&
                        audioInput.Id.Source == PortType.Color;

                    bool IsAudioInputMatchSourceAnalog(AudioInput audioInput) =>
                        audioInput.IsOptional == AudioOptional.IfAnalogVideo &&
                        audioInput.AssociatedDisplayOutputId == DisplayOutputId.None &&
                        audioInput.Id.Source == PortType.Analog;

                    bool IsAudioInputMatchSourceNotDisplayColorPort(AudioInput audioInput,
                                                                    RxDisplayOutputAttributes rxDisplayOutputAttributes) =>
                        audioInput.Id.Source != PortType.Color ||
                        (!rxDisplayOutputAttributes.IsDisplayDetected ||
                         rxDisplayOutputAttributes.DvmtStatus == DisplayStreamDetectionStatus.Unauthorized);

                    #endregion

                    // The parentheses do not change the value; this simply returns an empty audio
                    // source.
                    if (inputAudioSelector?.AudioInputs == null) return (new RxAudioSource());

                    var displayOutputs = this.CommonInformation.OutputsInformation
                                             .Where(o => o.AVSupport == AVCombination.Video ||
                                                         o.AsAObject<OutputInformation>().AVSupport ==
                                                         AVCombination.AudioVideo)
                                             .SelectMany(o => o.DisplayOutputs).ToArray();

                    // The comparer ignores the key type, so two keys that differ only by type
                    // count as one region. Without it, Add below could throw on a duplicate.
                    var regionKeys = inputAudioSelector.AudioInputs.Select(i => i.RegionKey)
                                                       .Distinct(RegionKey.EqualityComparerIgnoreType);

                    var receiverAudioInputsByRegion =
                        new Dictionary<RegionKey, AudioInput>(RegionKey.EqualityComparerIgnoreType);

                    foreach (var regionKey in regionKeys)
                    {
                        // This uses ==, not the type-ignoring comparer, so it can miss inputs
                        // whose key differs only by type.
                        var inputsPerRegion = inputAudioSelector.AudioInputs.Where(i => i.RegionKey == regionKey);

                        // Regions with no display attributes are skipped, and no input is chosen
                        // for them.
                        if (!this.RxDisplayOutputsAttributesByRegion.TryGetValue(regionKey,
                                                                                 out var rxDisplayOutputAttributes))
                            continue;

                        AudioInput selectAutoAudioInput = null;
                        var displayOutput =
                            displayOutputs.FirstOrDefault(o => o.Id.DisplayOutputIndex == regionKey.OutputIndex &&
                                                               o.Id.RegionIndex == regionKey.RegionIndex);

                        // Fallback order: first a colour-port input tied to this display output,
                        // then an optional analog input with no display, then any non-colour
                        // input. A colour input also passes the last test when no display is
                        // detected or the stream is unauthorized.
                        if (displayOutput != null)
                        {
                            selectAutoAudioInput =
                                inputsPerRegion.FirstOrDefault(i => IsAudioInputMatchSourceDisplayColorPort(i,
                                                                   displayOutput));
                        }

                        if (selectAutoAudioInput == null)
                        {
                            selectAutoAudioInput = inputsPerRegion.FirstOrDefault(IsAudioInputMatchSourceAnalog);
                        }

                        if (selectAutoAudioInput == null)
                        {
                            selectAutoAudioInput =
                                inputsPerRegion.FirstOrDefault(i => IsAudioInputMatchSourceNotDisplayColorPort(i,
                                                                   rxDisplayOutputAttributes));
                        }

                        if (selectAutoAudioInput != null)
                            receiverAudioInputsByRegion.Add(regionKey, selectAutoAudioInput);
                    }

                    return new RxAudioSource
                    {
                        AudioInputs = receiverAudioInputsByRegion.OrderBy(kvp => kvp.Key)
                                                                 .Select(kvp => kvp.Value).ToList()
                    };
                }

                rxSetting.HeadphoneAudioSource =
                    ConfigureSourceAudioSelector(rxSetting.HeadphoneAudioSource);

                rxSetting.LineoutAudioSource =
                    ConfigureSourceAudioSelector(rxSetting.LineoutAudioSource);
#endif

                // Keeps the audio back channel only when the transmitter is an appliance.
                // Otherwise it is reset to its default value.
                rxSetting.AudioBackChannel =
                    (isTransmitterAppliance) ? rxSetting.AudioBackChannel : default;

                // Clears the OSD quick-invoke hotkey and every per-output USB focus hotkey. ToList
                // copies the keys so the dictionary can be written while looping.
                rxSetting.HotKeys.OSDQuickInvoke = KeyCombination.None;
                foreach (var outputIndex in rxSetting.HotKeys.UsbFocusHotkeyPerDisplayOutput.Keys.ToList())
                    rxSetting.HotKeys.UsbFocusHotkeyPerDisplayOutput[outputIndex] = KeyCombination.None;

                // Forced reboot is allowed while in point-to-point mode.
                commonSetting.AllowForceReboot = true;

                // The flag is set before SetSettings. If the settings fail, it is reset below.
                IsPointToPointModeEnabled = true;
                // Counts outputs whose AV support includes the Video flag. This sizes the
                // connection settings stored under the point-to-point key.
                var combinableDisplayOutputCount = this.CommonInformation.OutputsInformation
                                                       .Where(c => c.AVSupport.HasFlag(AVCombination.Video)).Count();
                // A key left from an earlier run is replaced.
                rxSetting.ConnectionSettingsByTransmitters[PointToPointConnectionSettingsKey] =
                                                               new ConnectionSettings(combinableDisplayOutputCount);
                                                               
                SetSettings(commonSetting, rxSetting);
            }
            catch (Exception inError)
            {
                Log.Error($"Failed to set static IP on receiver", inError);
                IsPointToPointModeEnabled = false;
                return new AggregateResult(ResultValue.Failure, nameof(SetRxPointToPointAsync), inError.Message);
            }

            progress.Report(new PointToPointProgressInfo(2, CommonInformation.SerialNumber,
                                                         "10.0.0.101 and 10.0.0.99"));

            // Logs in as the point-to-point admin before creating the first admin on the local
            // unit at 127.0.0.1. This call is not cancellable.
            LoginUser("mtxp2pAdmin", "<P2P_ADMIN_PASSWORD>");

            var adminUser = await KVMClient.UnitAccess.Instance.SV2Controller
                                           .CreateFirstAdminWithCurrentUserAsync(CommonInformation.SerialNumber,
                                                                                 new Uri("https://127.0.0.1"),
                                                                                 CancellationToken.None)
                                           .ConfigureAwait(false);

            ITXObject transmitter = null;
            transmitter = TransmitterMonitor?.AuthorizedTransmitters?.ElementAtOrDefault(0);
            string transmitterUri = transmitter?.CurrentSnapshot?.Uri?.Host;

            Log.Debug($"Transmitters count {TransmitterMonitor?.AuthorizedTransmitters?.Count} at {transmitterUri}");

            // Wait for TX to appear here...
            while (!cancellationToken.IsCancellationRequested &&
                   transmitterUri != "10.0.0.102" &&
                   transmitterUri != "10.0.0.100")
            {
                // Polls every 250 ms. Cancellation is checked only at the loop head, so one
                // iteration finishes before the loop stops.
                await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);

                transmitter = TransmitterMonitor?.AuthorizedTransmitters?.ElementAtOrDefault(0);
                transmitterUri = transmitter?.CurrentSnapshot?.Uri?.Host;

                try
                {
                    // Both candidate transmitter addresses are probed on every pass. If the first
                    // call throws, the second is skipped for that pass.
                    await KVMClient.UnitAccess.Instance.Monitor.TryAddUnitAsync(KVMClient.UnitURN.Extio3Tx,
                                                                                new Uri("https://10.0.0.102"),
                                                                                cancellationToken)
                                   .ConfigureAwait(false);
                    await KVMClient.UnitAccess.Instance.Monitor.TryAddUnitAsync(KVMClient.UnitURN.Extio3Tx,
                                                                                new Uri("https://10.0.0.100"),
                                                                                cancellationToken)
                                   .ConfigureAwait(false);
                }
                catch (Exception inError)
                {
                    // Failures are logged and the loop keeps polling. Cancellation surfacing as an
                    // exception also lands here and ends the loop on the next check.
                    Log.Warn(
                        "Caught exception when trying to add unit at " +
                        "10.0.0.102 or 10.0.0.100",
                        inError);
                }
                finally
                {
                    Log.Debug($"Transmitters count {TransmitterMonitor?.AuthorizedTransmitters?.Count} at {transmitterUri}");
                }
            }

            // Cancellation wins even if a transmitter appeared in the same pass.
            if (cancellationToken.IsCancellationRequested)
            {
                IsPointToPointModeEnabled = false;
                LoginUser("defaultAdmin", "<DEFAULT_ADMIN_PASSWORD>");

                // The restored settings are not put back exactly as they were: both Ethernet
                // interfaces are forced to static addresses before saving.
                oldCommonSettings.FirstEthernetInterface.Ipv4Address = "10.0.0.200";
                oldCommonSettings.FirstEthernetInterface.IPv4Mode = IPv4Mode.Static;
                oldCommonSettings.SecondEthernetInterface.Ipv4Address = "10.0.0.202";
                oldCommonSettings.SecondEthernetInterface.IPv4Mode = IPv4Mode.Static;
                SetSettings(oldCommonSettings, oldRxSettings);
                // Disconnects and restarts the app host so the restored settings take effect.
                Disconnect(false, false, false);
                Program.RestartAppHostForPointToPoint();

                // The result names ActivateTxRxPointToPointAsync, while the success result names
                // this method.
                return (new AggregateResult(ResultValue.AbortedByUser,
                                            nameof(ActivateTxRxPointToPointAsync)));
            }

            progress.Report(new PointToPointProgressInfo(3, null, null));
            Log.Debug("Completed SetRxPointToPointAsync");

            return (new AggregateResult(ResultValue.OK, nameof(SetRxPointToPointAsync), "RX point-to-point activated"));
        }
    }
}
