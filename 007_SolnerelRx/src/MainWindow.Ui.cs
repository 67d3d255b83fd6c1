/*
 * Refreshes the receiver main window's GTK widgets from the latest device state and sends the
 * user's edits back to the device. UpdateControls is the full-refresh entry point and runs a fixed
 * sequence of refreshers, VPN and tooltip updates among them. UpdateTxVideoControls fills the
 * per-port video panels from the stream dictionary and the connection mapping. UpdateEdidSettings
 * builds a port-to-EDID dictionary and passes it to actionOnTxInPointToPointClient. The monitor
 * power saving and OSD handlers deep-clone LatestRxSettings, edit the clone and apply it through
 * SettingsController. The internalUpdate flag is raised while widgets are set from code, and
 * UpdateMonitorPowerSavingSettings checks it so that those changes are not sent back as user
 * edits.
 */
#pragma warning disable 1591

namespace Solnerel.Rx
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using DryIoc;
    using Solnerel.CommandProcessor;
    using Solnerel.Device.Core;
    using Solnerel.Device.Core.Streaming;
    using Solnerel.Device.Core.TransmittingStreamControllers;
    using Solnerel.Utils.Core;
    using Gdk;
    using Gtk;
    using KVM.WebServiceModel.Core.EventNotifier;
    using Microsoft.Extensions.Primitives;
    using Solnerel.Types;
    using Utilities.Internal.Shared;

    public partial class MainWindow
    {
        /// <summary>
        /// Each video slot is hidden first and shown again only when videoStreams is non-null, and
        /// in aggregation mode only when a stream exists for that slot. In aggregation mode the
        /// n-th entry of the dictionary's enumeration feeds slot n. Otherwise the slot is matched
        /// to the stream whose Key.PortIndex equals the slot index, so slot 2 shows the stream on
        /// port 2.
        /// </summary>
        private void UpdateTxVideoControls(DetailedDeviceType deviceType, bool isAggregation, IDictionary<StreamId, StreamedVideoInput> videoStreams, ConnectionMapping mapping)
        {
            // The five lists are read by the same slot index, so each must hold at least as many
            // entries as videoWidgets.
            var (videoWidgets, videoLockIcons, overviewWidgets, videoModeLabels, videoStreamLabels) = this.InitializeVideoControlsCollection(deviceType);
            this.MainWindow_Label_AggregationInput_MU.Markup = deviceType.IsAppliance() ? this.CachedMainWindowStrings["InputsAndOutputsTitle_MU"] : this.CachedMainWindowStrings["InputsTitle_MU"];
            foreach (var videoWidget in videoWidgets)
            {
                // IndexOf recovers the slot position from the widget itself, which ties it to the
                // matching lock icon, overview label, mode label and stream label.
                var index = videoWidgets.IndexOf(videoWidget);
                videoWidget.Hide();
                if (videoStreams != null)
                {
                    // When there are fewer streams than slots, or no stream has this port, this
                    // yields the default pair with a null Value, which selects the disconnected
                    // branch below.
                    var videoStreamPair = isAggregation ? videoStreams.ElementAtOrDefault(index) : videoStreams.FirstOrDefault(i => i.Key.PortIndex == index);
                    // These default captions stay unless the stream reports video or audio further
                    // down.
                    var noVideoCaption = $"{Environment.NewLine}{this.CachedMainWindowStrings["NoVideo"]}";
                    var noAudioCaption = $"{Environment.NewLine}{this.CachedMainWindowStrings["NoAudio"]}";
                    var overviewCaption = this.CachedMainWindowStrings["ReportedAs_MU"];
                    if (videoStreamPair.Value != null)
                    {
                        var videoStream = videoStreamPair.Value;
                        var overviewText = new StringBuilder();
                        if (videoStream.IsEdidFixed)
                        {
                            videoLockIcons[index].Show();
                        }
                        else
                        {
                            videoLockIcons[index].Hide();
                        }

                        if (!string.IsNullOrWhiteSpace(videoStream.Manufacturer))
                        {
                            overviewText.AppendLine(videoStream.Manufacturer);
                        }

                        if (!string.IsNullOrWhiteSpace(videoStream.Model))
                        {
                            overviewText.AppendLine(videoStream.Model);
                        }

                        if (!string.IsNullOrWhiteSpace(videoStream.SerialNumber))
                        {
                            overviewText.AppendLine(videoStream.SerialNumber);
                        }

                        // A recommended-mode line is added only when both the frame size and the
                        // frame rate are known.
                        if (videoStream.RecommendedMode?.FrameSize != null)
                        {
                            if (videoStream.RecommendedMode?.FrameRate != null)
                            {
                                overviewText.AppendLine(this.GenerateVideoModeText(videoStream.RecommendedMode));
                            }
                        }

                        // The detection status line appears only when the stream reports none of
                        // manufacturer, model or serial number, so that the overview is never
                        // empty.
                        if (string.IsNullOrWhiteSpace(videoStream.Manufacturer)
                            && string.IsNullOrWhiteSpace(videoStream.Model)
                            && string.IsNullOrWhiteSpace(videoStream.SerialNumber))
                        {
                            if (videoStream.IsVideoDetected)
                            {
                                overviewText.AppendLine(this.CachedMainWindowStrings["NotDetected"]);
                            }
                            else
                            {
                                overviewText.AppendLine(this.CachedMainWindowStrings["Disconnected"]);
                            }
                        }

                        // AppendLine leaves a trailing newline, so the markup ends with a line
                        // break whenever any detail was collected.
                        if (overviewText.Length > 0)
                        {
                            overviewCaption += $"{Environment.NewLine}{overviewText}";
                        }

                        if (videoStream.IsStreamPresent)
                        {
                            // When a stream is present, the "no video" text is replaced by the
                            // current mode.
                            noVideoCaption = $"{Environment.NewLine}{this.GenerateVideoModeText(videoStream.CurrentMode)}";
                        }

                        if (videoStream.IsAudioDetected)
                        {
                            noAudioCaption = $"{Environment.NewLine}{this.CachedMainWindowStrings["AudioDetected"]}";
                        }
                    }
                    else
                    {
                        // In aggregation mode a missing stream leaves the slot hidden. In
                        // point-to-point mode the slot stays visible and is marked Disconnected.
                        if (isAggregation)
                        {
                            continue;
                        }

                        overviewCaption += $"{Environment.NewLine}{this.CachedMainWindowStrings["Disconnected"]}";
                    }

                    overviewWidgets[index].Markup = overviewCaption;
                    videoModeLabels[index].Markup = $"{this.CachedMainWindowStrings["StreamCaptured_MU"]}{noVideoCaption}{noAudioCaption}";

                    var infoLabel = string.Empty;
                    // This branch runs when a mapping exists and the first selected path of the
                    // aggregation icon view resolves to an iterator. The iterator itself is not
                    // used afterwards.
                    if (mapping != null
                        && this.MainWindow_IconView_AggregationSelection.Model.GetIter(out var iter, this.MainWindow_IconView_AggregationSelection.SelectedItems.ElementAtOrDefault(0)))
                    {
                        // Finds every display output whose layout streams this port. The pair key
                        // is compared against each layout's StreamId.
                        var monitors = mapping.DisplayOutputLayoutById.Where(p => videoStreamPair.Key.Equals(p.Value.StreamId));
                        // If no monitor shows the stream, the label stays empty. For a stream on
                        // port 0 shown on monitors with indices 0 and 2, the format receives 1 and
                        // "1, 3".
                        if (monitors.Any())
                        {
                            infoLabel = string.Format(StringHelper.LoadString("MainWindow_Label_AggregationInfoVideoInOnMonitorTitle_MU"), videoStreamPair.Key.PortIndex + 1, string.Join(", ", monitors.Select(p => p.Key.ToIndex() + 1)));
                        }
                    }
                    else
                    {
                        // With no mapping or no selection, the label shows only the one-based slot
                        // number, so slot 0 appears as input 1.
                        infoLabel = string.Format(StringHelper.LoadString("MainWindow_Label_AggregationInfoVideoInTitle_MU"), index + 1);
                    }

                    videoStreamLabels[index].Markup = infoLabel;
                    videoWidget.Show();
                }
            }
        }

        /// <summary>
        /// Does nothing unless the device is in IPSec VPN mode. Connect and change-authentication
        /// are enabled only while disconnected, and disconnect only while connected.
        /// </summary>
        private void UpdateVpnControls()
        {
            if (this.LatestCommonInformation.OperationalMode != OperationalMode.IPSecVpnActive)
            {
                return;
            }

            var vpnConfigurationId = this.IsVpnConfigurationDone ? "VPN_Configured" : "VPN_NotConfigured";
            this.MainWindow_Label_VPN_ConfigurationStatus.Text = StringHelper.LoadString(vpnConfigurationId);

            var vpnConnectionId = this.IsVpnConnectionActive ? "VPN_Connected" : "VPN_Disconnected";
            this.MainWindow_Label_VPN_ConnectionStatus.Text = StringHelper.LoadString(vpnConnectionId);

            // A blank or whitespace source address is shown as "-".
            if (!string.IsNullOrWhiteSpace(this.latestVpnSourceAddress))
            {
                this.MainWindow_Label_VPN_IPAddress.Text = this.latestVpnSourceAddress;
            }
            else
            {
                this.MainWindow_Label_VPN_IPAddress.Text = "-";
            }

            this.MainWindow_Button_ChangeAuthentication.Sensitive = !this.IsVpnConnectionActive;
            this.MainWindow_Button_VPN_Connect.Sensitive = !this.IsVpnConnectionActive;
            this.MainWindow_Button_VPN_Disconnect.Sensitive = this.IsVpnConnectionActive;

            // For the ipsecvpnUser account, logout is allowed only while connected, and the bottom
            // window controls are hidden.
            if (this.loggedInUserName == "ipsecvpnUser")
            {
                this.MainWindow_Button_Logout.Sensitive = this.IsVpnConnectionActive;
                this.MainWindow_HBox_BottomWindowControlButtons.Hide();
                this.MainWindow_HSeparator_BottomWindow.Hide();
            }

            // The controls hidden above come back once VPN configuration is done. Every other user
            // always gets them shown, so ipsecvpnUser sees them only after configuration.
            if (this.loggedInUserName != "ipsecvpnUser" || this.IsVpnConfigurationDone)
            {
                this.MainWindow_HBox_BottomWindowControlButtons.Show();
                this.MainWindow_HSeparator_BottomWindow.Show();
            }
        }

        /// <summary>
        /// Runs the refreshers in a fixed order. The selection-changed handler is called directly,
        /// with an empty EventArgs, so that views depending on the current selection are rebuilt as
        /// if the user had reselected.
        /// </summary>
        private void UpdateControls()
        {
            this.UpdateTooltipWithNoRelationWithWidgetName();
            this.UpdateReceiverInputsAndOutputsControls();
            this.UpdateUIFromSettings();
            this.UpdateEthernetInformations(this.LatestCommonInformation?.EthernetInterfaces, KVMClient.UnitURN.Extio3Rx);
            this.OnIconviewPhysicalLayoutSelectionChanged(this, EventArgs.Empty);
            this.MainWindow_Label_MainTitle_MU.LabelProp = this.ProductName;
            this.MainWindow_Label_CurrentLanguage.Text = LanguageHelper.Instance.GetCurrentLocale().LocalizedLanguageName;
            this.UpdateScanNetworkControls();
            this.UpdateSelectionDetailsVisibility();
            this.UpdateVpnControls();
            this.UpdateNetworkTab();
            this.UpdateNetworkCongestionControlCombobox();
            this.UpdateSourceCount();
        }

        /// <summary>
        /// Applies one shared fixed-EDID tooltip to all four lock images and one shared
        /// default-value tooltip to all four audio reset buttons.
        /// </summary>
        private void UpdateTooltipWithNoRelationWithWidgetName()
        {
            var lockedMonitorToolTip = this.CachedMainWindowStrings["FixedEDID"];
            this.MainWindow_Image_AggregationInfoVideoIn1LockTooltip.TooltipText = lockedMonitorToolTip;
            this.MainWindow_Image_AggregationInfoVideoIn2LockTooltip.TooltipText = lockedMonitorToolTip;
            this.MainWindow_Image_AggregationInfoVideoIn3LockTooltip.TooltipText = lockedMonitorToolTip;
            this.MainWindow_Image_AggregationInfoVideoIn4LockTooltip.TooltipText = lockedMonitorToolTip;

            var defaultValueToolTip = this.CachedMainWindowStrings["DefaultValue"];
            this.MainWindow_Button_ResetHeadphone.TooltipText = defaultValueToolTip;
            this.MainWindow_Button_ResetMicrophone.TooltipText = defaultValueToolTip;
            this.MainWindow_Button_ResetLineIn.TooltipText = defaultValueToolTip;
            this.MainWindow_Button_ResetLineOut.TooltipText = defaultValueToolTip;
            this.MainWindow_Eventbox_ClearCrossTxSearch.TooltipText = this.CachedMainWindowStrings["ClearContent"];
        }

        /// <summary>
        /// Returns BadArguments when no connectable item is selected. Otherwise it disables the
        /// EDID button table and returns either a refusal or the result of UpdateFixedEdid. The
        /// table is re-enabled by UpdateFixedEdidSettingsControls when streams are available.
        /// </summary>
        private AggregateResult UpdateEdidSettings(int portIndex, bool isFixed, bool isEmptyEdid, bool? audioPresent = null)
        {
            if (this.GetSelectedConnectableItemData(out var info, out var details, out _, out var streams, out _))
            {
                this.MainWindow_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = false;
                // The output is picked by list position, not by PortIndex, and is null when
                // portIndex is past the end of the list.
                var portInformation = this.LatestCommonInformation.OutputsInformation.ElementAtOrDefault(portIndex);
                var edidToSend = new Dictionary<int, EdidSettings>(5);
                string pcUnitUuid;
                ListStoreItemInfoTransmitter listStoreItemInfoTransmitter;

                if (info.IsAggregation)
                {
                    // Aggregation uses the first transmitter entry. First throws if the
                    // aggregation has no transmitters.
                    var item = ((ListStoreItemDetailsAggregation)details).TransmittersItemByUuid.First();
                    pcUnitUuid = item.Key;
                    listStoreItemInfoTransmitter = item.Value.Info;

                    // In aggregation mode, Monitor1's output is the reference for every port, and
                    // isEmptyEdid and audioPresent are not applied here.
                    portInformation = this.LatestCommonInformation.OutputsInformation.ElementAtOrDefault(RxDisplayOutputId.Monitor1.ToIndex());

                    var monitors = new Dictionary<int, OutputInformation>(4);

                    // Collects deep clones of video-capable outputs keyed by PortIndex. Add throws
                    // if two outputs share a PortIndex.
                    this.LatestCommonInformation.OutputsInformation.Where(o => o.AVSupport.HasFlag(AVCombination.Video)).ForEach(d => monitors.Add(d.PortIndex, d.DeepClone() as OutputInformation));
                    if (monitors.TryGetValue(RxDisplayOutputId.Monitor1.ToIndex(), out var refMonitor) && refMonitor.Video != null)
                    {
                        // Only the keys returned by ReplicateEdid are used. Every such port
                        // receives settings converted from Monitor1's output, carrying the
                        // requested IsFixed.
                        var monitorsEdid = LowLevelFrontEndAction.ReplicateEdid(refMonitor);
                        if (monitorsEdid != null)
                        {
                            monitorsEdid.ForEach(pair =>
                            {
                                var tmp = EdidMapping.ConvertOutputInformationToEdidSettings(portInformation);
                                tmp.IsFixed = isFixed;
                                edidToSend.Add(pair.Key, tmp);
                            });
                        }
                    }
                }
                else
                {
                    pcUnitUuid = info.Uuid;
                    listStoreItemInfoTransmitter = info as ListStoreItemInfoTransmitter;

                    // The empty EDID is written into the object returned by DeepClone rather than
                    // into the entry held by LatestCommonInformation.
                    if (isEmptyEdid)
                    {
                        portInformation = portInformation.DeepClone() as OutputInformation;
                        portInformation.Video.Edid = EdidInformation.EmptyEDID;
                    }

                    var value = EdidMapping.ConvertOutputInformationToEdidSettings(portInformation);
                    value.IsFixed = isFixed;
                    if (audioPresent != null)
                    {
                        value.Information.IsAudioPresent = (bool)audioPresent;
                    }

                    edidToSend.Add(portIndex, value);

                    // ToDictionary throws if two video streams share a PortIndex.
                    var videoStreamsByPort = streams?.VideoStreamedInputs?.ToDictionary(k => k.Key.PortIndex, v => v.Value);

                    // Refuses the change if every connected video output would end up both fixed
                    // and without a usable EDID. The edited port counts as locked when the new
                    // EDID is empty or null and fixed. Other ports count from their stream's
                    // EdidPresent and EdidFixed flags. A port with no stream counts as not locked.
                    // All returns true on an empty sequence, so the change is also refused when no
                    // video output is connected.
                    var allLockEnabled = this.LatestCommonInformation.OutputsInformation
                        .Where(oi => oi.AVSupport.HasFlag(AVCombination.Video) && oi.IsConnected)
                        .All(pvoi =>
                        {
                            // Example: monitors on ports 0 and 1, port 1 fixed with no EDID, and
                            // port 0 being set fixed with an empty EDID. Both ports evaluate to
                            // true, so allLockEnabled is true and BadArguments is returned.
                            var shouldLock = true;
                            var isFixedEdid = false;

                            if (!edidToSend.TryGetValue(pvoi.PortIndex, out var previousValue))
                            {
                                StreamedVideoInput streamedVideoInput = null;
                                videoStreamsByPort?.TryGetValue(pvoi.PortIndex, out streamedVideoInput);

                                if (streamedVideoInput != null)
                                {
                                    shouldLock = !streamedVideoInput.IsEdidPresent;
                                    isFixedEdid = streamedVideoInput.IsEdidFixed;
                                }
                            }
                            else if (previousValue != null)
                            {
                                shouldLock = value.Information.Edid?.SequenceEqual(EdidInformation.EmptyEDID) ?? true;
                                isFixedEdid = value.IsFixed;
                            }

                            return shouldLock && isFixedEdid;
                        });

                    if (allLockEnabled)
                    {
                        var message = StringHelper.LoadString("Details_CannotDeactivateAllMonitors");
                        return new AggregateResult(ResultValue.BadArguments, nameof(this.UpdateEdidSettings), message);
                    }
                }

                // The host of the transmitter's primary URI is passed alongside the unit UUID as
                // the second identifier.
                var uuidString = listStoreItemInfoTransmitter.Uri.Primary.Host;
                return this.actionOnTxInPointToPointClient.UpdateFixedEdid(pcUnitUuid, uuidString, edidToSend);
            }

            return new AggregateResult(ResultValue.BadArguments);
        }

        /// <summary>
        /// Skipped during programmatic widget updates. When the checkbox is cleared, the previous
        /// delay is kept unchanged in the clone. On failure the error is logged and a dialog is
        /// shown, but the widgets are not reverted.
        /// </summary>
        private void UpdateMonitorPowerSavingSettings()
        {
            if (this.internalUpdate)
            {
                return;
            }

            var value = this.LatestRxSettings.DeepClone() as RxSettings;
            value.EnableMonitorPowerSaving = this.MainWindow_Checkbutton_EnableMonitorPowerSaving.Active;

            if (this.MainWindow_Checkbutton_EnableMonitorPowerSaving.Active)
            {
                value.MonitorPowerSavingDelay = Convert.ToInt32(this.MainWindow_SpinButton_MonitorPowerSavingDelay.Value);
            }

            var result = this.SettingsController.SetSettings(null, value).Item1;
            if (!result)
            {
                BaseWindow.Log.Error(result);
                new MessageDialog(this,
                    StringHelper.LoadString("MonitorPowerSavingMode_Title"),
                    StringHelper.LoadString("MonitorPowerSavingMode_ApplyFailed_Description"),
                    icon: null,
                    messageType: MessageType.Error,
                    buttons: ButtonsType.Ok).Show();
            }
        }

        /// <summary>
        /// Returns false for None, for a refused removal, or when applying fails, and true once the
        /// change is applied.
        /// </summary>
        private bool UpdateOsdDisplaySettings(RxDisplayOutputId display, bool newState)
        {
            if (display.Equals(RxDisplayOutputId.None))
            {
                return false;
            }

            var value = this.LatestRxSettings.DeepClone() as RxSettings;

            // Blocks removing OSD from the last display that has it. With the list {Monitor1},
            // disabling Monitor1 gives a count of 1, which is below 2 and contains the display, so
            // the error box is shown.
            if (!newState && value.RxDisplayOutputIdsWithOSD.Count < 2 && value.RxDisplayOutputIdsWithOSD.Contains(display))
            {
                this.MainWindow_HBox_OsdVisibilityErrorMessage.Show();
                return false;
            }
            else
            {
                // Adding a display already present, or removing one that is absent, leaves the
                // list unchanged, but the settings are still sent.
                if (newState)
                {
                    if (!value.RxDisplayOutputIdsWithOSD.Contains(display))
                    {
                        value.RxDisplayOutputIdsWithOSD.Add(display);
                    }
                }
                else
                {
                    if (value.RxDisplayOutputIdsWithOSD.Contains(display))
                    {
                        value.RxDisplayOutputIdsWithOSD.Remove(display);
                    }
                }
            }

            var result = this.SettingsController.SetSettings(null, value).Item1;
            if (!result)
            {
                BaseWindow.Log.Error(result);
                return false;
            }

            // The error box is hidden only once more than one display keeps OSD after a successful
            // apply.
            if (value.RxDisplayOutputIdsWithOSD.Count > 1)
            {
                this.MainWindow_HBox_OsdVisibilityErrorMessage.Hide();
            }

            return true;
        }

        /// <summary>
        /// Runs only in P2P mode and not while updateFixedEdidSettingsInProgress is set.
        /// internalUpdate is raised around the widget changes so that their change handlers ignore
        /// them.
        /// </summary>
        private void UpdateFixedEdidSettingsControls()
        {
            if (this.LatestCommonInformation.OperationalMode != OperationalMode.P2P)
            {
                return;
            }

            if (!this.updateFixedEdidSettingsInProgress)
            {
                this.GetSelectedConnectableItemData(out var info, out var details, out _, out var streams, out _);
                var videoStreams = streams?.VideoStreamedInputs?.ToDictionary(k => k.Key, v => v.Value);
                var isAggregation = info?.IsAggregation ?? false;
                if (isAggregation)
                {
                    if (details is ListStoreItemDetailsAggregation detailsAggregation)
                    {
                        var aggregationTransmitter = detailsAggregation.TransmittersItemByUuid.FirstOrDefault().Value;
                        // For aggregation, the streams come from the first transmitter's video
                        // items instead of the selected item's stream list.
                        videoStreams = aggregationTransmitter?.ItemStreamsByStreamId.Where(pair => pair.Value is StreamedVideoInput).ToDictionary(k => k.Key, v => v.Value as StreamedVideoInput);
                    }
                }

                // With no streams available, the buttons are disabled and the lock is unchecked.
                if (videoStreams == null)
                {
                    this.internalUpdate = true;
                    this.MainWindow_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = false;
                    this.MainWindow_CheckButton_FixedEdidLockMonitor.Active = false;
                    this.internalUpdate = false;
                    return;
                }

                this.MainWindow_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = true;
                this.internalUpdate = true;

                if (isAggregation)
                {
                    // Title and behavior is different for TX aggregation.
                    this.MainWindow_CheckButton_FixedEdidLockMonitor.Label = StringHelper.LoadString("MainWindow_Checkbutton_Label_FixedEdidAggregation");
                    this.MainWindow_Button_FixedEdidClearLockedMonitor.Hide();

                    // The aggregation lock appears checked only when every stream is fixed. This
                    // is also the case for an empty dictionary, because All returns true on an
                    // empty sequence.
                    this.MainWindow_CheckButton_FixedEdidLockMonitor.Active = videoStreams.All(vs => vs.Value.IsEdidFixed);
                    this.MainWindow_Button_FixedEdidUpdateLockedMonitor.Sensitive = this.MainWindow_CheckButton_FixedEdidLockMonitor.Active;
                    this.MainWindow_CheckButton_FixedEdidAudioPresent.Visible = this.MainWindow_CheckButton_FixedEdidLockMonitor.Active;
                    this.MainWindow_CheckButton_FixedEdidAudioPresent.Active = videoStreams.All(vs => vs.Value.IsEdidAudioPresent);
                }
                else
                {
                    // Use the standard Tx labels and behavior.
                    this.MainWindow_CheckButton_FixedEdidLockMonitor.Label = StringHelper.LoadString("MainWindow_Checkbutton_Label_FixedEdidTx");
                    this.MainWindow_Button_FixedEdidClearLockedMonitor.Show();
                    // If the selected monitor's port has no stream, the widgets keep whatever
                    // state they had before.
                    var index = this.RetrievePortIndexFromSelectedMonitor();
                    var selectedPortStream = videoStreams.FirstOrDefault(p => p.Key.PortIndex == index).Value;

                    if (selectedPortStream != null)
                    {
                        this.MainWindow_CheckButton_FixedEdidLockMonitor.Active = selectedPortStream.IsEdidFixed;
                        this.MainWindow_Button_FixedEdidUpdateLockedMonitor.Sensitive = this.MainWindow_CheckButton_FixedEdidLockMonitor.Active;
                        // Audio-present and clear-lock are usable only when the port is locked and
                        // actually has an EDID.
                        this.MainWindow_CheckButton_FixedEdidAudioPresent.Sensitive = this.MainWindow_CheckButton_FixedEdidLockMonitor.Active && selectedPortStream.IsEdidPresent;
                        this.MainWindow_CheckButton_FixedEdidAudioPresent.Active = selectedPortStream.IsEdidAudioPresent && selectedPortStream.IsEdidPresent;
                        this.MainWindow_Button_FixedEdidClearLockedMonitor.Sensitive = this.MainWindow_CheckButton_FixedEdidLockMonitor.Active && selectedPortStream.IsEdidPresent;
                    }
                }

                this.internalUpdate = false;
            }
        }
    }
}
