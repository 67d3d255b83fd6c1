/*
 * Refreshes the transmitter-details part of the OSD from the current selection, which each method
 * reads through GetSelectedItem. UpdateSelectionDetails picks the audio or video panel from the
 * uuid in the aggregation icon view, and the audio and video helpers fill labels from receiver
 * settings, aggregation mappings and streamed inputs. Several methods set internalUpdate while
 * they change widgets, then clear or restore it. In point-to-point mode, visibility, status text,
 * mirror settings and the advanced display mode checkbox depend on whether the selection is the
 * connected item and whether the transmitter responds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KVMClient;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using Solnerel.Types;
using System.Text;
using Gdk;
using Gtk;
using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Contains methods to update the OSD
    /// </summary>
    public partial class OSD : MainWindow
    {
        #region Methods

        /// <summary>
        /// Shows or hides the info scrolled window and the aggregation frame. In point-to-point
        /// mode it also sets the appliance-only controls and rebuilds the audio output combo boxes
        /// when their item visibility changes.
        /// </summary>
        private void UpdateSelectionDetailsVisibility()
        {
            GetSelectedItem(out var item, out var selectedTransmitter, out var details, out _, out var streams, out _);
            // When details are minimized the info window is hidden whatever is selected, but the
            // aggregation frame and point-to-point steps below still run.
            if (minimizeOSDDetails)
            {
                OSD_GtkScrolledWindow_TxInfo.Hide();
            }
            else if (item != null && (details != null || selectedTransmitter != null || streams != null))
            {
                OSD_GtkScrolledWindow_TxInfo.Show();
                OSD_GtkScrolledWindow_TxInfo.CanFocus = true;

                UpdateIconviewInfoItem(selectedTransmitter, details);
            }
            else
            {
                // When the icon view's model is a ListStore, clearing it makes the count check
                // below zero, so the aggregation frame is hidden as well.
                OSD_GtkScrolledWindow_TxInfo.CanFocus = false;
                OSD_GtkScrolledWindow_TxInfo.Hide();
                (OSD_IconView_AggregationSelection.Model as ListStore)?.Clear();
            }

            // The frame is hidden when there are no aggregation entries, or in point-to-point mode
            // while nothing is connected.
            if (OSD_IconView_AggregationSelection.Model.ItersCount() == 0 ||
                (Receiver.IsPointToPointModeEnabled && Receiver.ConnectionsController.ConnectedItem == null))
            {
                OSD_Frame_IconviewAggregationSelection.Hide();
            }
            else
            {
                OSD_Frame_IconviewAggregationSelection.Show();
            }

            if (Receiver.IsPointToPointModeEnabled)
            {
                // Without transmitter info both flags are false and responsiveness is Unknown, so
                // the appliance controls are hidden and the combo rebuild is skipped.
                var transmitter = selectedTransmitter as ListStoreItemInfoTransmitter;
                var isAppliance = transmitter?.DeviceType.IsAppliance() == true;
                var isQuad = transmitter?.DeviceType.IsQuad() == true;
                UnitResponsiveness responsiveness = transmitter?.Responsiveness ?? UnitResponsiveness.Unknown;
                // Chained assignment: bonding, back-channel label and back-channel combo are all
                // visible only for appliances.
                OSD_Checkbutton_EnableNetworkBonding.Visible = OSD_Label_BackChannelAudioSource.Visible = OSD_Combobox_BackChannelAudioSource.Visible = isAppliance;

                if (latestReceiverSettings != null && responsiveness == UnitResponsiveness.Responsive)
                {
                    // Saves the previous flag and restores it instead of clearing it, so a caller
                    // that is already inside an internal update keeps the flag set.
                    var previousInternalUpdateValue = internalUpdate;
                    internalUpdate = true;

                    // Analog input is offered only for appliances, and both display inputs only
                    // for quad devices. The combos are rebuilt only if at least one of these calls
                    // returns true.
                    var usbHeadphonesVisibilityUpdated = audioOutputSourceComboBoxItemCollection.SetVisibilityFrom(AudioOutputSource.AnalogIn, isAppliance);
                    var displayInVisibilityUpdated = audioOutputSourceComboBoxItemCollection.SetVisibilityFrom(AudioOutputSource.DisplayIn1, isQuad);
                    var displayIn2VisibilityUpdated = audioOutputSourceComboBoxItemCollection.SetVisibilityFrom(AudioOutputSource.DisplayIn2, isQuad);
                    var anyComboboxUpdated = usbHeadphonesVisibilityUpdated || displayInVisibilityUpdated || displayIn2VisibilityUpdated;
                    if (anyComboboxUpdated)
                    {
                        var audioOutputComboboxes = new List<ComboBoxText> { OSD_Combobox_RxHeadphoneAudioSource, OSD_Combobox_RxLineOutAudioSource };
                        foreach (var audioOutputComboBox in audioOutputComboboxes)
                        {
                            // The current choice is captured by its shown text before the list is
                            // cleared, so it can be selected again after the rebuild.
                            var selectedAudioOutput = audioOutputSourceComboBoxItemCollection.FindAudioOutputSourceFrom(audioOutputComboBox.ActiveText);

                            (audioOutputComboBox.Model as Gtk.ListStore)?.Clear();
                            // Only visible items are appended, so combo indices follow the visible
                            // order, and FindComboboxActiveIndexFrom maps the saved source back to
                            // its new index.
                            foreach (var sourceItem in audioOutputSourceComboBoxItemCollection.Items.Where(i => i.Visible))
                                audioOutputComboBox.AppendText(sourceItem.TextShown);

                            audioOutputComboBox.Active = audioOutputSourceComboBoxItemCollection.FindComboboxActiveIndexFrom(selectedAudioOutput);
                        }
                    }

                    internalUpdate = previousInternalUpdateValue;
                }

                UpdatePointToPointLabelInfoState();
            }
        }

        /// <summary>
        /// Sets whether the dynamic connect and disconnect buttons can be pressed; only an
        /// aggregation with a quadview output enables them. internalUpdate is cleared in the
        /// finally block, including on early returns.
        /// </summary>
        private void UpdateStreamSelectionButton()
        {
            try
            {
                internalUpdate = true;

                // Point-to-point mode leaves both buttons as they are.
                if (Receiver.IsPointToPointModeEnabled)
                {
                    return;
                }

                if (!GetSelectedItem(out var item, out var selectedTransmitter, out var details, out _, out _, out _) || details == null)
                {
                    OSD_Button_ConnectDynamic.Sensitive = false;
                    OSD_Button_DisconnectDynamic.Sensitive = false;
                    return;
                }

                //Multiscreen connect/disconnect
                if (details is ListStoreItemDetailsAggregation aggregated)
                {
                    // Takes the first non-null output with a quadview layout, in the dictionary's
                    // enumeration order.
                    var quadviewOutput = aggregated.Mapping.DisplayOutputLayoutById.Values.FirstOrDefault(o => o != null && o.Layout == DisplayOutputLayoutType.Quadview);
                    if (quadviewOutput != null)
                    {
                        OSD_Button_ConnectDynamic.Sensitive = true;

                        var quadviewStream = quadviewOutput.GetFullScreenStream();
                        if (quadviewStream?.IsValid() == true)
                        {
                            var selectedStreamId = GetStreamIdSelectedItemInIconView();
                            // Connect stays enabled only when the stream selected in the icon view
                            // differs from the one the quadview already shows full screen. For
                            // example, if both are the same stream, connect is disabled and only
                            // disconnect is enabled.
                            OSD_Button_ConnectDynamic.Sensitive = quadviewStream != selectedStreamId;
                            OSD_Button_DisconnectDynamic.Sensitive = true;
                        }
                        else
                        {
                            // No valid full-screen stream: connect remains enabled from above, but
                            // there is nothing to disconnect.
                            OSD_Button_DisconnectDynamic.Sensitive = false;
                        }
                    }
                    else
                    {
                        // An aggregation without a quadview output cannot use either button.
                        OSD_Button_ConnectDynamic.Sensitive = false;
                        OSD_Button_DisconnectDynamic.Sensitive = false;
                    }
                }
                else
                {
                    OSD_Button_ConnectDynamic.Sensitive = false;
                    OSD_Button_DisconnectDynamic.Sensitive = false;
                }
            }
            finally
            {
                // Cleared outright rather than restored to a previous value.
                internalUpdate = false;
            }
        }

        private void OnP2PSnapshotOfTXOutOfSubnetChanged(object sender, EventArgs e)
        {
           // The widget changes are queued through UIManager.ScheduleOnMainThread rather than run
           // on the thread that raised the event.
           UIManager.ScheduleOnMainThread(() =>
           {
               UpdateSelectionDetailsVisibility();
               UpdateSelectionButton();
           });
        }

        /// <summary>
        /// Chooses one point-to-point status message by priority and refreshes the aggregation
        /// table and the sources list; does nothing outside point-to-point mode.
        /// </summary>
        private void UpdatePointToPointLabelInfoState()
        {
            if (Receiver.IsPointToPointModeEnabled)
            {
                OSD_GtkScrolledWindow_TxInfo.Show();
                // Uses the snapshot of the first authorized transmitter, or null when the list is
                // empty.
                var txSnapshot = Receiver.TransmitterMonitor.AuthorizedTransmitters.ElementAtOrDefault(0)?.CurrentSnapshot;

                // Order decides the message: no Ethernet interface beats a transmitter outside the
                // subnet, which beats no transmitter, a firmware mismatch, and finally the
                // connection state.
                if (LatestCommonSettings.EthernetInterface == null)
                {
                    //No ethernet interface on rx
                    OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_NoNetwork");
                }
                else if (Receiver.TransmitterMonitor.P2PSnapshotfTXOutOfSubnet != null)
                {
                    //We have found a tx outside our subnetwork
                    OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_TxFound");
                }
                else if (txSnapshot?.IsPresent != true)
                {
                    //We have found no tx at all
                    OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_TxNotDetected");
                }
                else if (txSnapshot?.Context?.CommonInformation != null && txSnapshot.Context.CommonInformation.FirmwareRevision != latestCommonInformation.FirmwareRevision)
                {
                    //return info that the transmitter doen't have a compatible firmware revision to Rx version
                    OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_FirwmwareVersionMismatch");
                }
                else if (Receiver.ConnectionsController.ConnectedItem == null)
                {
                    // Not connected yet: the message depends on whether the selected item is
                    // connectable, and the label is cleared when nothing is selected.
                    if (GetSelectedItem(out var item, out var itemInfoClone, out _, out _, out var _, out var _))
                    {
                        // Checking for connection
                        if (itemInfoClone.IsConnectable)
                        {
                            OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_WaitAutoConnection");
                        }
                        else
                        {
                            OSD_Label_P2PInfoState.Text = StringHelper.LoadString("OSD_Label_P2PInfoState_NotConnectable");
                        }
                    }
                    else
                    {
                        OSD_Label_P2PInfoState.Text = string.Empty;
                    }
                }
                else
                {
                    OSD_Label_P2PInfoState.Text = string.Empty;
                }

                // Relies on the aggregation frame's visibility as set by
                // UpdateSelectionDetailsVisibility, so that method should run first. The table and
                // the status alignment are never shown together.
                if (OSD_Frame_IconviewAggregationSelection.Visible)
                {
                    OSD_Table_SelectedAggregationInfo.Show();
                    OSD_Alignment_P2PInfoState.Hide();
                }
                else
                {
                    OSD_Table_SelectedAggregationInfo.Hide();
                    OSD_Alignment_P2PInfoState.ShowAll();
                }

                UpdateSourcesListVisibility();
            }
        }

        /// <summary>
        /// In point-to-point mode, shows the info window only when the selected item is the
        /// connected, connectable transmitter, then flags any mirror-setting mismatch in the
        /// top-right controls.
        /// </summary>
        private void UpdateMirrorSettingsControls()
        {
            try
            {
                internalUpdate = true;

                if (!Receiver.IsPointToPointModeEnabled)
                {
                    return;
                }

                GetSelectedItem(out var item, out var selectedTransmitter, out _, out var selectedTransmitterClone, out _, out _);
                var connectedItem = Receiver.ConnectionsController.ConnectedItem;
                // A selection that is not the connected item, or that cannot be connected, hides
                // the info window and clears the mismatch indicator.
                if (item == null || connectedItem != item || !selectedTransmitter.IsConnectable)
                {
                    //Mirror settings should not be changed since there is no device connected
                    OSD_GtkScrolledWindow_TxInfo.CanFocus = false;
                    OSD_GtkScrolledWindow_TxInfo.Hide();
                    UpdateTopRightControlsAndTooltip(false);
                    return;
                }
                else
                {
                    OSD_GtkScrolledWindow_TxInfo.Show();
                    OSD_GtkScrolledWindow_TxInfo.CanFocus = true;
                }

                UpdateFixedEdidSettingsControls();
                // Compares the selected transmitter's settings clone with mirror settings taken
                // from LatestCommonSettings; the setting that differs is passed on for the
                // tooltip.
                if (AreMirrorSettingsInMismatch(selectedTransmitterClone as ListStoreItemSettingsTransmitter, Extio3Device.GetMirrorSettingsClone(LatestCommonSettings), out var mirrorSetting))
                {
                    UpdateTopRightControlsAndTooltip(true, mirrorSetting);
                }
                else
                {
                    UpdateTopRightControlsAndTooltip(false);
                }
            }
            finally
            {
                internalUpdate = false;
            }
        }

        /// <summary>
        /// Sets the advanced display modes checkbox from the selected transmitter's settings in
        /// point-to-point mode and disables it in every other mode.
        /// </summary>
        private void UpdateTxSettingsControls()
        {
            try
            {
                internalUpdate = true;

                if (!Receiver.IsPointToPointModeEnabled)
                {
                    OSD_Checkbutton_EnableAdvancedDisplayModes.Sensitive = false;
                    return;
                }

                GetSelectedItem(out var item, out var selectedTransmitter, out var transmitterDetails, out var transmitterSettings, out _, out _);
                var connectedItem = Receiver.ConnectionsController.ConnectedItem;
                var selectedTransmitterInfo = selectedTransmitter as ListStoreItemInfoTransmitter;
                var selectedTransmitterSettings = transmitterSettings as ListStoreItemSettingsTransmitter;

                // While an advanced display mode update is in progress the checkbox is left
                // untouched, so the pending change is not overwritten.
                if (!updateAdvancedDisplayModeInProgress)
                {
                    // Needs a connected item plus both info and settings of the selected
                    // transmitter; if any is missing the checkbox is disabled.
                    if (connectedItem == null || selectedTransmitterInfo == null || selectedTransmitterSettings == null)
                    {
                        OSD_Checkbutton_EnableAdvancedDisplayModes.Sensitive = false;
                    }
                    else
                    {
                        // Editable only when the selection is the connected item, present and
                        // responsive. Active still follows the settings even when the checkbox is
                        // disabled.
                        bool enableAdvancedDisplayMode = item == connectedItem && selectedTransmitterInfo.IsPresent && selectedTransmitterInfo.Responsiveness == UnitResponsiveness.Responsive;
                        OSD_Checkbutton_EnableAdvancedDisplayModes.Sensitive = enableAdvancedDisplayMode;
                        OSD_Checkbutton_EnableAdvancedDisplayModes.Active = selectedTransmitterSettings.IsAdvancedDisplayModesEnabled;
                    }
                }
            }
            finally
            {
                internalUpdate = false;
            }
        }

        /// <summary>
        /// Fills the selection details with either the audio or the video panel, based on the entry
        /// chosen in the aggregation icon view; skipped while the transmitter tab is hidden.
        /// </summary>
        private void UpdateSelectionDetails()
        {
            if (!OSD_VBox_TxTab.Visible)
            {
                return;
            }

            // Child notifications are frozen during the update and thawed after the redraw is
            // queued, so the two calls must stay paired.
            OSD_GtkScrolledWindow_TxInfo.FreezeChildNotify();

            // Column 1 of the icon view model holds the entry's uuid string. With no selection the
            // uuid stays null and the video path runs with null.
            TreePath path = OSD_IconView_AggregationSelection.SelectedItems.FirstOrDefault();
            string uuid = null;
            if (path != null)
            {
                OSD_IconView_AggregationSelection.Model.GetIter(out var iter, path);
                uuid = OSD_IconView_AggregationSelection.Model.GetValue(iter, 1) as string;
            }

            // The audio entry is recognised by its cached "Audio" string in the uuid column.
            if (uuid == cachedOSDStrings["Audio"])
            {
                OSD_Table_AggregationInfoAudio.Show();
                OSD_Table_AggregationInfoVideo.Hide();
                UpdateSelectionDetailsAudio();
            }
            else
            {
                OSD_Table_AggregationInfoAudio.Hide();
                OSD_Table_AggregationInfoVideo.Show();
                UpdateSelectionDetailsVideo(uuid);
            }

            OSD_GtkScrolledWindow_TxInfo.QueueDraw();
            OSD_GtkScrolledWindow_TxInfo.ThawChildNotify();
        }

        private void UpdateSelectionDetailsAudio()
        {
            // With audio disabled the audio table stays hidden and no label is updated.
            if (LatestCommonSettings.DisableAudio)
            {
                OSD_Table_AggregationInfoAudio.Hide();
                return;
            }

            var item = GetTreeviewSelectedItem();

            // 1st get options set in Rx
            var backchannelAudioSource = StringHelper.LoadString(latestReceiverSettings.AudioBackChannel);
            var backchannelAudioDestination = StringHelper.LoadString(latestReceiverSettings.AudioBackChannelDestination);
            var headphoneAudioSource = latestReceiverSettings.HeadphoneAudioSource == AudioOutputSource.AnalogIn && Receiver.IsPointToPointModeEnabled
                ? StringHelper.LoadString("AnalogAudioLineIn")
                : StringHelper.LoadString(latestReceiverSettings.HeadphoneAudioSource);

            var lineoutAudioSource = latestReceiverSettings.LineoutAudioSource == AudioOutputSource.AnalogIn && Receiver.IsPointToPointModeEnabled
                ? StringHelper.LoadString("AnalogAudioLineIn")
                : StringHelper.LoadString(latestReceiverSettings.LineoutAudioSource);

            // If the selected item is in the transmitter list and its details are an aggregation,
            // the backchannel label spans one column so the send-to labels fit. The aggregation
            // mapping replaces the receiver values unless OSD audio configuration is disabled.
            if (TryGetIterByConnectableItem(item, out var iter))
            {
                var multiscreeItem = TreeModelExtensions.GetSubModel<ListStore>(OSD_Treeview_TxList.Model).GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) as ListStoreItemDetailsAggregation;
                if (multiscreeItem != null)
                {
                    (OSD_Table_AggregationInfoAudio[OSD_Label_Backchannel] as Table.TableChild).RightAttach = 1;

                    if (!latestReceiverSettings.DisableOSDAudioConfiguration)
                    {
                        headphoneAudioSource = StringHelper.LoadString(multiscreeItem.Mapping.HeadphoneAudioSource);
                        lineoutAudioSource = StringHelper.LoadString(multiscreeItem.Mapping.LineoutAudioSource);
                        backchannelAudioSource = StringHelper.LoadString(multiscreeItem.Mapping.AudioBackChannelSource);
                        // The destination text is lowercased, unlike the other values.
                        backchannelAudioDestination = StringHelper.LoadString(multiscreeItem.Mapping.AudioBackChannelDestination).ToLower();
                    }
                    OSD_Label_SendTo.Show();
                    OSD_Label_BackchannelDestination.Show();
                }
            }

            // For a non-aggregation or a backchannel set to Off, the send-to and destination
            // labels are hidden and the backchannel label is widened to column 3.
            if (item.IsAggregation == false || backchannelAudioSource == StringHelper.LoadString(RxBackChannelAudioSource.Off))
            {
                OSD_Label_SendTo.Hide();
                OSD_Label_BackchannelDestination.Hide();
                (OSD_Table_AggregationInfoAudio[OSD_Label_Backchannel] as Table.TableChild).RightAttach = 3;
            }

            // update display
            OSD_Label_Headphone.Text = headphoneAudioSource;
            OSD_Label_Lineout.Text = lineoutAudioSource;
            OSD_Label_Backchannel.Text = backchannelAudioSource;
            OSD_Label_BackchannelDestination.Text = backchannelAudioDestination;
        }

        /// <summary>
        /// Resolves which transmitter to describe, hides or shows the detail sections, then passes
        /// the result to the network, details, state, video and analog audio helpers.
        /// </summary>
        private void UpdateSelectionDetailsVideo(string uuid)
        {
            GetSelectedItem(out var item, out var selectedTransmitter, out var details, out _, out var streams, out var networks);
            var audioStreams = streams?.AudioStreamedInputs;
            var videoStreams = streams?.VideoStreamedInputs;
            var detailsMulti = details as ListStoreItemDetailsAggregation;
            if (detailsMulti != null)
            {
                // For an aggregation the uuid selects one member transmitter, whose details,
                // network, info and streams replace the aggregation-level values. Its streams are
                // split by type into two dictionaries.
                if (!string.IsNullOrWhiteSpace(uuid) && detailsMulti.TransmittersItemByUuid.TryGetValue(uuid, out var tx))
                {
                    details = tx.Details;
                    networks = tx.Network;
                    selectedTransmitter = tx.Info;
                    audioStreams = tx.ItemStreamsByStreamId.Where(s => s.Value is StreamedAudioInput).ToDictionary(s => s.Key, s => s.Value as StreamedAudioInput);
                    videoStreams = tx.ItemStreamsByStreamId.Where(s => s.Value is StreamedVideoInput).ToDictionary(s => s.Key, s => s.Value as StreamedVideoInput);
                }
                else
                {
                    // An empty or unknown uuid clears everything, so the sections below are hidden
                    // and the helpers get null inputs.
                    details = null;
                    networks = null;
                    selectedTransmitter = null;
                    audioStreams = null;
                    videoStreams = null;
                }
            }

            // Update informations
            var selectedTransmitterInfo = selectedTransmitter as ListStoreItemInfoTransmitter;
            var deviceType = selectedTransmitterInfo?.DeviceType ?? DetailedDeviceType.None;

            // The detail sections are shown only for a connectable transmitter; missing info
            // counts as not connectable.
            if (selectedTransmitterInfo?.IsConnectable != true)
            {
                OSD_VSeparator_TransmitterStateAggregateInfo.Hide();
                OSD_VBox_SelectedAggregationInfo.Hide();
                OSD_HBox_AggregationDetails.Hide();
                OSD_Table_TxNetworkInfo.Hide();
            }
            else
            {
                OSD_VSeparator_TransmitterStateAggregateInfo.Show();
                OSD_VBox_SelectedAggregationInfo.Show();
                OSD_HBox_AggregationDetails.Show();
                OSD_Table_TxNetworkInfo.Show();
            }

            UpdateEthernetInformations((networks as ListStoreItemNetworkInformationTransmitter)?.EthernetInterfaces, UnitURN.Extio3Tx);
            UpdateDetailsTx(details);
            UpdateDetailsTxStateForAggregation(selectedTransmitterInfo);
            UpdateTxVideoControls(deviceType, item?.IsAggregation ?? false, videoStreams, detailsMulti?.Mapping);
            UpdateAnalogAudioControls(deviceType, audioStreams, selectedTransmitterInfo?.HasOutputConnected ?? false);
        }

        /// <summary>
        /// Fills the line-in and line-out status labels for appliances and hides the analog audio
        /// box for other device types.
        /// </summary>
        private void UpdateAnalogAudioControls(DetailedDeviceType deviceType, IDictionary<StreamId, StreamedAudioInput> audioStreams, bool hasOutputConnected)
        {
            if (deviceType.IsAppliance())
            {
                // Uses the first non-null audio stream. Without one, the line-in label keeps its
                // previous markup.
                var inputAnalogStreamPair = audioStreams?.Where(s => s.Value != null).FirstOrDefault();
                var streamAudio = inputAnalogStreamPair?.Value;

                if (streamAudio != null)
                {
                    var builder = new StringBuilder();
                    if (streamAudio.IsConnected)
                    {
                        builder.AppendLine(cachedOSDStrings["AudioConnected"]);
                        builder.AppendLine(streamAudio.IsStreamPresent ? cachedOSDStrings["StreamCapturedAudio"] : cachedOSDStrings["NoAudio"]);
                    }
                    else
                    {
                        builder.AppendLine(cachedOSDStrings["AudioNotConnected"]);
                    }
                    // Connected gives two lines, the connection state and then captured audio or
                    // no audio; not connected gives one line.
                    OSD_Label_AggregationInfoLineInStatus_MU.Markup = builder.ToString();
                }

                OSD_Label_AggregationInfoLineOutStatus_MU.Markup = hasOutputConnected ? cachedOSDStrings["AudioConnected"] : cachedOSDStrings["AudioNotConnected"];
                OSD_HBox_AggregationAnalogAudio.Show();
            }
            else
            {
                // Don't show Analog audio for noncompatible devices
                OSD_HBox_AggregationAnalogAudio.Hide();
            }
        }

        /// <summary>
        /// Builds one row per video input: EDID icon, EDID report, stream status and a title, taken
        /// from parallel control lists for the device type and indexed by i.
        /// </summary>
        private void UpdateTxVideoControls(DetailedDeviceType deviceType, bool isAggregation, IDictionary<StreamId, StreamedVideoInput> videoStreams, ConnectionMapping mapping)
        {
            var (roots, edidIcons, labelInTitles, labelInStatuses, labelInStreamStatuses) = InitializeVideoControlsCollection(deviceType);

            OSD_Label_AggregationInput_MU.Markup = deviceType.IsAppliance() ? cachedOSDStrings["InputsAndOutputsTitle"] : cachedOSDStrings["InputsTitle"];

            //Iterate through available outputs
            for (var i = 0; i < roots.Count; i++)
            {
                // IndexOf returns the first match, so portIndex equals i as long as no widget
                // appears twice in roots.
                var portIndex = roots.IndexOf(roots[i]);

                // Each row is hidden first and shown only at the end. Rows skipped by continue, or
                // all rows when videoStreams is null, stay hidden.
                roots[i].Hide();
                if (videoStreams != null)
                {
                    //Display Edid settings available on each input
                    var videoStreamPair = videoStreams.ElementAtOrDefault(portIndex);

                    // Defaults used when no stream is present; each starts on a new line after its
                    // heading.
                    var streamContent = Environment.NewLine + cachedOSDStrings["NoVideo"];
                    var streamAudioContent = Environment.NewLine + cachedOSDStrings["NoAudio"];

                    var edidContent = cachedOSDStrings["ReportedAs"];
                    if (videoStreamPair.Value != null)
                    {
                        var streamVideo = videoStreamPair.Value;

                        var edidBuilder = new StringBuilder();
                        if (streamVideo.IsEdidFixed)
                        {
                            edidIcons[i].Show();
                        }
                        else
                        {
                            edidIcons[i].Hide();
                        }

                        if (!string.IsNullOrWhiteSpace(streamVideo.Manufacturer))
                        {
                            edidBuilder.AppendLine(streamVideo.Manufacturer);
                        }

                        if (!string.IsNullOrWhiteSpace(streamVideo.Model))
                        {
                            edidBuilder.AppendLine(streamVideo.Model);
                        }

                        if (!string.IsNullOrWhiteSpace(streamVideo.SerialNumber))
                        {
                            edidBuilder.AppendLine(streamVideo.SerialNumber);
                        }

                        if (streamVideo.RecommendedMode?.FrameSize != null && streamVideo.RecommendedMode?.FrameRate != null)
                        {
                            edidBuilder.AppendLine(GenerateVideoModeText(streamVideo.RecommendedMode));
                        }

                        // With no manufacturer, model or serial, the report says NotDetected if
                        // video is detected and Disconnected if it is not.
                        if (string.IsNullOrWhiteSpace(streamVideo.Manufacturer) && string.IsNullOrWhiteSpace(streamVideo.Model) && string.IsNullOrWhiteSpace(streamVideo.SerialNumber))
                        {
                            if (streamVideo.IsVideoDetected)
                            {
                                edidBuilder.AppendLine(cachedOSDStrings["NotDetected"]);
                            }
                            else
                            {
                                edidBuilder.AppendLine(cachedOSDStrings["Disconnected"]);
                            }
                        }

                        // The EDID lines are added under the ReportedAs heading only when at least
                        // one line was built.
                        if (edidBuilder.Length > 0)
                        {
                            edidContent += $"{Environment.NewLine}{edidBuilder}";
                        }

                        // If the mode has been changed, display the new one
                        if (streamVideo.IsStreamPresent)
                        {
                            streamContent = Environment.NewLine + GenerateVideoModeText(streamVideo.CurrentMode);
                        }

                        if (streamVideo.IsAudioDetected)
                        {
                            streamAudioContent = Environment.NewLine + cachedOSDStrings["AudioDetected"];
                        }
                    }
                    else
                    {
                        // For an aggregation a row without a stream stays hidden; for a single
                        // transmitter it is shown as disconnected.
                        if (isAggregation == true)
                        {
                            continue;
                        }
                        else
                        {
                            edidContent += Environment.NewLine + cachedOSDStrings["Disconnected"];
                        }
                    }

                    labelInStatuses[i].Markup = edidContent;
                    labelInStreamStatuses[i].Markup = $"{cachedOSDStrings["StreamCaptured"]}{streamContent}{streamAudioContent}";

                    var title = string.Empty;
                    // With a mapping and a selected icon view entry, the title lists the monitors
                    // that carry this stream; if none do, the title is empty.
                    if (mapping != null && OSD_IconView_AggregationSelection.Model.GetIter(out var iter, OSD_IconView_AggregationSelection.SelectedItems.ElementAtOrDefault(0)))
                    {
                        var outputs = mapping.DisplayOutputLayoutById.Where(p => p.Value?.Streams.Contains(videoStreamPair.Key) == true);
                        if (outputs.Any())
                        {
                            // Both numbers are 1-based. For example, port index 0 on outputs with
                            // indexes 0 and 2 gives port 1 on monitors "1, 3".
                            title = string.Format(StringHelper.LoadString("OSD_Label_AggregationInfoVideoInOnMonitorTitle_MU"), videoStreamPair.Key.PortIndex + 1,
                                                  string.Join(", ", outputs.Select(p => p.Key.ToIndex() + 1)));
                        }
                    }
                    else
                    {
                        // Without a mapping or a selection, the title is just the 1-based row
                        // number.
                        title = string.Format(StringHelper.LoadString("OSD_Label_AggregationInfoVideoInTitle_MU"), portIndex + 1);
                    }


                    labelInTitles[i].Markup = title;

                    roots[i].Show();
                }
            }
        }
        #endregion
    }
}
