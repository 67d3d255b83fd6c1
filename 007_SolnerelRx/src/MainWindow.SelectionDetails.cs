/*
 * Refreshes the selection-details area of the main window from the item selected in the
 * aggregation icon view by showing or hiding panels, filling labels and combo boxes, and setting
 * button and checkbox sensitivity. Most methods start by calling GetSelectedConnectableItemData,
 * which returns the selection's info, details, settings, streams and network data, and many return
 * early depending on whether the operational mode is P2PAppReceiver. UpdateSelectionDetails drives
 * the details panel: it reads the selected uuid, sets visibility, then hands off to the audio view
 * or the video view. The video view passes its data on to the Ethernet, transmitter-detail, video
 * and analog-audio updaters. The methods share the internalUpdate flag, which is raised while
 * widgets are changed from code, and read the cached LatestCommonInformation,
 * LatestCommonSettings, LatestRxSettings and latestConnectedUuid values.
 */
#nullable enable

namespace Solnerel.Rx;

using AppAndDevice.Core;
using AppAndDevice.Core.Ui;
using AppAndDevice.Core.Ui.Widgets;
using Solnerel;
using Solnerel.AppDataDirectory;
using Solnerel.AppDataDirectory.Client;
using Solnerel.BootHook;
using Solnerel.Device;
using Solnerel.Device.Types;
using Solnerel.Renderers;
using Solnerel.Renderers.Backends;
using Solnerel.Routing;
using Solnerel.Services;
using Solnerel.Services.Types;
using Solnerel.Services.Utils;
using Solnerel.Services.WebServices.Clients;
using Solnerel.Types.Adapters;
using Solnerel.Utilities;
using Gdk;
using GLib;
using Gtk;
using KVM;
using Solnerel.Types;
using Solnerel.Utils;
using KVMClient;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using ServiceStack;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Action = System.Action;

using AudioOutputSource = Solnerel.Types.AudioOutputSource;
using DetailedDeviceType = Solnerel.Types.DetailedDeviceType;
using DisplayOutputLayout = Solnerel.Types.DisplayOutputLayout;
using DisplayOutputSplitLayout = Solnerel.Types.DisplayOutputSplitLayout;
using EthernetInterface = Solnerel.Types.EthernetInterface;
using FirmwareRevision = Solnerel.Device.Types.FirmwareRevision;
using OperationalMode = Solnerel.Types.OperationalMode;
using RxBackChannelAudioSource = Solnerel.Types.RxBackChannelAudioSource;
using RxSettings = Solnerel.Types.RxSettings;
using SecureUnitSnapshot = Solnerel.Device.SecureUnitSnapshot;
using StreamId = Solnerel.Types.StreamId;
using StringHelper = Solnerel.Utilities.StringHelper;
using UnitResponsiveness = KVMClient.UnitResponsiveness;
using Window = Gtk.Window;


public partial class MainWindow : BaseWindow
{
    #region UI public
    /// <summary>
    /// Parameterless overload that decides whether the TxInfo pane, the source connection buttons
    /// and the info icon view are shown. In P2P receiver mode it also toggles the appliance-only
    /// controls and can rebuild the audio source combo boxes.
    /// </summary>
    private void UpdateSelectionDetailsVisibility()
    {
        // With details minimized, the whole pane is hidden and every later step is skipped,
        // including the combo box rebuild.
        if (minimizeMainWindowDetails)
        {
            MainWindow_GtkScrolledWindow_TxInfo.Hide();
            return;
        }

        // Get selected Aggregation details
        GetSelectedConnectableItemData(
            out var itemInfo,
            out var itemDetails,
            out _,
            out var itemStreams,
            out var itemNetwork);

        // Selected stream empty or user view?
        if (itemDetails == null &&
            itemInfo == null &&
            itemStreams == null &&
            itemNetwork == null)
        {
            // No selection data at all: the pane loses focusability, and the icon view is emptied
            // so the row-count checks below see zero rows.
            MainWindow_GtkScrolledWindow_TxInfo.CanFocus = false;

            // In P2P receiver mode the pane stays visible even with nothing selected;
            // UpdatePointToPointControls also shows it and uses it for the status label.
            if (LatestCommonInformation.OperationalMode != OperationalMode.P2PAppReceiver)
            {
                MainWindow_GtkScrolledWindow_TxInfo.Hide();
            }

            // Empty rx iconview
            (MainWindow_IconView_AggregationSelection.Model as ListStore)?.Clear();
        }
        else
        {
            MainWindow_GtkScrolledWindow_TxInfo.Show();
            MainWindow_GtkScrolledWindow_TxInfo.CanFocus = true;

            // Fills the icon view from the selection; the row-count checks that follow read the
            // model this call produces.
            UpdateIconviewInfoItem(itemInfo, itemDetails);
        }

        // Show source buttons
        if (MainWindow_IconView_AggregationSelection.Model.ItersCount() == 0)
        {
            // Source connection buttons are offered only when the icon view has at least one row.
            MainWindow_HBox_SourcesConnectionButtons.Hide();
        }
        else
        {
            MainWindow_HBox_SourcesConnectionButtons.Show();
        }

        // Rx or device selected stream can't be connected show only info basic Icon and text
        if (MainWindow_IconView_AggregationSelection.Model.ItersCount() == 0
            || LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver &&
            itemInfo is ListStoreItemInfoTransmitter selectedTransmitter &&
            !selectedTransmitter.ConnectableState.IsPresent())
        {
            // Because && binds tighter than ||, the condition reads "no rows, or (P2P receiver and
            // a transmitter whose ConnectableState is not present)". A P2P transmitter that is not
            // present therefore hides the icon view even when it has rows.
            MainWindow_GtkScrolledWindow_InfoIconview.Hide();
        }
        else
        {
            MainWindow_GtkScrolledWindow_InfoIconview.Show();
        }

        if (LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver)
        {
            // Show/Hide dropdowns
            var transmitterInfo = itemInfo as ListStoreItemInfoTransmitter;
            // A selection that is not a transmitter counts as non-appliance, non-quad and Offline,
            // so the combo box rebuild below is skipped for it.
            var isAppliance = transmitterInfo != null && transmitterInfo.DeviceType.IsAppliance();
            var isQuad = transmitterInfo != null && transmitterInfo.DeviceType.IsQuad();
            var responsiveness = transmitterInfo?.Responsiveness ?? UnitResponsiveness.Offline;

            // A chained assignment gives four widgets the same visibility: the link redundancy
            // box, the back-channel label and combo box, and the local-console checkbox all follow
            // isAppliance.
            MainWindow_HBox_LinkRedundancy.Visible = MainWindow_Label_BackChannelAudioSource.Visible = MainWindow_Combobox_BackChannelAudioSource.Visible = MainWindow_Checkbutton_AllowTxLocalConsole.Visible = isAppliance;

            // The rebuild runs only when Rx settings have been received and the transmitter is
            // Responsive.
            if (LatestRxSettings != null && responsiveness == UnitResponsiveness.Responsive)
            {
                // The previous flag value is saved and restored afterwards, not forced back to
                // false, so a caller that had already raised internalUpdate keeps it raised.
                var originalInternalUpdate = internalUpdate;
                internalUpdate = true;

                var appIn = AudioOutputSourceComboBoxItems.SetVisibilityFrom(AudioOutputSource.LineIn, isAppliance);
                var quadDisplay1In = AudioOutputSourceComboBoxItems.SetVisibilityFrom(AudioOutputSource.DisplayOutput1, isQuad);
                var quadDisplay2In = AudioOutputSourceComboBoxItems.SetVisibilityFrom(AudioOutputSource.DisplayOutput2, isQuad);
                // The results of the three visibility calls are OR-ed, so a change reported for
                // any one source (LineIn, DisplayOutput1 or DisplayOutput2) rebuilds both combo
                // boxes.
                var refreshItems = appIn || quadDisplay1In || quadDisplay2In;
                if (refreshItems)
                {
                    // Refresh comboboxes only if a visibility changes was detected, restore previous selection
                    List<ComboBoxText> comboboxes = new()
                    {
                        MainWindow_Combobox_RxHeadphoneAudioSource,
                        MainWindow_Combobox_RxLineOutAudioSource,
                    };
                    foreach (var combobox in comboboxes)
                    {
                        // The current choice is read back as an AudioOutputSource before Clear,
                        // because clearing the model discards ActiveText.
                        var latestAudioOutputSource = AudioOutputSourceComboBoxItems.FindAudioOutputSourceFrom(combobox.ActiveText);

                        (combobox.Model as ListStore)?.Clear();

                        // Only visible items are appended, in the order of Items.
                        foreach (var item in AudioOutputSourceComboBoxItems.Items.Where(i => i.Visible))
                        {
                            combobox.AppendText(item.TextShown);
                        }

                        // The saved source is mapped back to a position with
                        // FindComboboxActiveIndexFrom instead of reusing the old index, because
                        // the list of visible items may have changed.
                        combobox.Active = AudioOutputSourceComboBoxItems.FindComboboxActiveIndexFrom(latestAudioOutputSource);
                    }
                }

                internalUpdate = originalInternalUpdate;
            }
        }
    }

    /// <summary>
    /// Enables the Connect/Disconnect Dynamic buttons for an aggregation selection, based on the
    /// mapping layout whose LayoutIndex is 0. In P2P receiver mode it does nothing.
    /// </summary>
    private void UpdateStreamSelectionButton()
    {
        if (LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver)
        {
            return;
        }

        // Unlike the combo box rebuild above, this method sets the flag to true and then resets it
        // to false unconditionally at the end.
        internalUpdate = true;

        // Get selected Aggregation details
        if (GetSelectedConnectableItemData(out _, out var itemDetails, out _, out _, out _) &&
            itemDetails is ListStoreItemDetailsAggregation itemDetailsAggregation)
        {
            // Connect/Disconnect Dynamic to a device
            var deviceLayout = itemDetailsAggregation.Mapping.DisplayOutputLayoutById.Values.FirstOrDefault(i => i?.LayoutIndex == 0);
            // deviceLayout is null when no layout has index 0; null entries are skipped by the ?.
            // in the lambda. In that case both buttons are disabled.
            if (deviceLayout != null)
            {
                MainWindow_Button_ConnectDynamic.Sensitive = true;

                // A null full-screen stream makes ?.IsValid() == true evaluate to false, so it is
                // treated the same as no running stream.
                var deviceLayoutFullScreen = deviceLayout.GetFullScreenStream();

                // Device has a stream running, can use disconnect button
                if (deviceLayoutFullScreen?.IsValid() == true)
                {
                    // Connection a device with selected stream is active?
                    var selectedStreamId = GetStreamIdSelectedItemInIconView();

                    // Connect stays enabled only when the selected icon-view stream differs from
                    // the one already running full screen. If both are the same StreamId, Connect
                    // is greyed out while Disconnect remains available.
                    MainWindow_Button_ConnectDynamic.Sensitive = deviceLayoutFullScreen != selectedStreamId;
                    MainWindow_Button_DisconnectDynamic.Sensitive = true;
                }
                else
                {
                    // With no valid running stream there is nothing to disconnect; Connect keeps
                    // the enabled state set above.
                    MainWindow_Button_DisconnectDynamic.Sensitive = false;
                }
            }
            else
            {
                MainWindow_Button_ConnectDynamic.Sensitive = false;
                MainWindow_Button_DisconnectDynamic.Sensitive = false;
            }
        }
        else
        {
            MainWindow_Button_ConnectDynamic.Sensitive = false;
            MainWindow_Button_DisconnectDynamic.Sensitive = false;
        }

        internalUpdate = false;
    }

    /// <summary>
    /// P2P receiver only: chooses one status message for the P2P info label from checks in priority
    /// order, then shows either that label or the aggregation info box. The choice depends on the
    /// info icon view visibility set by UpdateSelectionDetailsVisibility().
    /// </summary>
    private void UpdatePointToPointControls()
    {
        if (LatestCommonInformation.OperationalMode != OperationalMode.P2PAppReceiver)
        {
            return;
        }

        MainWindow_GtkScrolledWindow_TxInfo.Show();

        // SpecialSnapshot is a pair: Item1 holds the snapshot and Item2 a flag. Both are tested
        // below.
        var latestSnapshot = SpecialSnapshot.Item1;
        if (LatestCommonSettings.EthernetInterface == null)
        {
            // Having no Ethernet interface configured outranks every other state.
            MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_NoNetwork");
        }
        else if (SpecialSnapshot is { Item1: not null } or { Item2: true } && !SpecialSnapshot.Item2)
        {
            // Combined with && !SpecialSnapshot.Item2, this branch is taken only when Item1 is
            // non-null and Item2 is false. In that case TxFound wins over the presence, firmware
            // and connection checks that follow.
            MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_TxFound");
        }
        else if (latestSnapshot?.IsPresent != true)
        {
            // latestSnapshot?.IsPresent != true also catches a null snapshot, so a missing
            // snapshot reads as "not detected".
            MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_TxNotDetected");
        }
        else if (latestSnapshot?.Context?.CommonInformation != null &&
                 latestSnapshot.Context.CommonInformation.FirmwareRevision != LatestCommonInformation.FirmwareRevision)
        {
            // The transmitter's firmware is compared with this unit's own FirmwareRevision, and
            // only when the snapshot carries common information.
            MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_FirwmwareVersionMismatch");
        }
        else if (latestConnectedUuid == null)
        {
            // Not connected yet: the message depends on whether the selected item is connectable,
            // and a null selection counts as not connectable.
            if (GetSelectedConnectableItemInfo()?.ConnectableState.IsConnectable() == true)
            {
                MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_WaitAutoConnection");
            }
            else
            {
                MainWindow_Label_P2PInfoState.Text = StringHelper.LoadString("MainWindow_Label_P2PInfoState_NotConnectable");
            }
        }
        else
        {
            // Once connected, no status text is shown.
            MainWindow_Label_P2PInfoState.Text = string.Empty;
        }

        // The status label and the aggregation info box are mutually exclusive, keyed on whether
        // the info icon view is visible.
        if (!MainWindow_GtkScrolledWindow_InfoIconview.Visible)
        {
            MainWindow_VBox_SelectedAggregationInfo.Hide();
            MainWindow_Label_P2PInfoState.Show();
        }
        else
        {
            MainWindow_VBox_SelectedAggregationInfo.Show();
            MainWindow_Label_P2PInfoState.Hide();
        }

        UpdateSourcesListVisibility();

    }

    /// <summary>
    /// P2P receiver only: for a selected transmitter that is not the connected one, shows the pane,
    /// updates the fixed-EDID controls and flags any mirror-settings mismatch. Every other case
    /// hides the pane and clears the indicator.
    /// </summary>
    private void UpdateMirrorSettingsControls()
    {
        if (LatestCommonInformation.OperationalMode != OperationalMode.P2PAppReceiver)
        {
            return;
        }

        // Get selected Aggregation details
        if (GetSelectedConnectableItemData(
                out var itemInfo,
                out _,
                out var itemSettings,
                out _,
                out _) &&
            itemSettings is ListStoreItemSettingsTransmitter itemSettingsTransmitter)
        {
            // Selecting the transmitter that is already connected falls through to the hide path;
            // the same happens when both uuids are null.
            if (latestConnectedUuid != itemInfo?.Uuid)
            {
                internalUpdate = true;

                MainWindow_GtkScrolledWindow_TxInfo.Show();
                MainWindow_GtkScrolledWindow_TxInfo.CanFocus = true;

                UpdateFixedEdidSettingsControls();

                // The transmitter's settings are compared with the local LatestCommonSettings;
                // mirrorInfo reaches the tooltip only when they differ.
                if (AreMirrorSettingsInMismatch(itemSettingsTransmitter, LatestCommonSettings, out var mirrorInfo))
                {
                    UpdateTopRightControlsAndTooltip(true, mirrorInfo);
                }
                else
                {
                    UpdateTopRightControlsAndTooltip(false, null);
                }

                internalUpdate = false;

                // Returning here skips the hide-and-clear path below.
                return;
            }
        }

        MainWindow_GtkScrolledWindow_TxInfo.CanFocus = false;
        MainWindow_GtkScrolledWindow_TxInfo.Hide();

        UpdateTopRightControlsAndTooltip(false, null);
    }

    /// <summary>
    /// Sets the state of the advanced-display-modes and local-console checkboxes from the selected
    /// transmitter's settings. internalUpdate is held true for the whole method, including the
    /// branches that change nothing.
    /// </summary>
    private void UpdateTxSettingsControls()
    {
        internalUpdate = true;

        if (LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver)
        {
            // While updateTxSettingsInProgress is set, both checkboxes are left exactly as they
            // are.
            if (!updateTxSettingsInProgress)
            {
                // Get selected Aggregation details
                if (GetSelectedConnectableItemData(
                        out var itemInfo,
                        out _,
                        out var itemSettings,
                        out _,
                        out _) &&

                    itemInfo is ListStoreItemInfoTransmitter infoTransmitter &&
                    itemSettings is ListStoreItemSettingsTransmitter settingsTransmitter)
                {
                    // The checkboxes are editable only for the connected transmitter (ordinal uuid
                    // match) when it is Responsive. Their Active state still mirrors the settings
                    // when they are insensitive.
                    var activeEnabled = string.Equals(itemInfo.Uuid, latestConnectedUuid, StringComparison.Ordinal) &&
                                        infoTransmitter.Responsiveness == UnitResponsiveness.Responsive;

                    MainWindow_Checkbutton_EnableAdvancedDisplayModes.Sensitive = activeEnabled;
                    MainWindow_Checkbutton_AllowTxLocalConsole.Sensitive = activeEnabled;

                    MainWindow_Checkbutton_EnableAdvancedDisplayModes.Active = settingsTransmitter.IsAdvancedDisplayModesEnabled;
                    MainWindow_Checkbutton_AllowTxLocalConsole.Active = settingsTransmitter.AllowLocalConsole;
                }
                else
                {
                    MainWindow_Checkbutton_EnableAdvancedDisplayModes.Sensitive = false;
                    MainWindow_Checkbutton_AllowTxLocalConsole.Sensitive = false;
                }
            }
        }
        else
        {
            MainWindow_Checkbutton_EnableAdvancedDisplayModes.Sensitive = false;
            MainWindow_Checkbutton_AllowTxLocalConsole.Sensitive = false;
        }

        internalUpdate = false;
    }
    #endregion

    /// <summary>
    /// Drives the details panel: it reads the selected uuid, sets the visibility of the aggregation
    /// info, then fills either the audio table or the video panel.
    /// </summary>
    private void UpdateSelectionDetails()
    {
        // Returning before FreezeChildNotify keeps the freeze/thaw pair balanced.
        if (!MainWindow_VPaned_MiddleWindow.Visible)
        {
            return;
        }

        MainWindow_GtkScrolledWindow_TxInfo.FreezeChildNotify();

        // Get selected Aggregation uuid before calling asynchronous function, getting an extreme corner case where remove and selection changed happen in parallel, assert that MainWindow_IconView_AggregationSelection.SelectedItems.First() is the valid
        var selectedAggregationItemPath = MainWindow_IconView_AggregationSelection.SelectedItems.FirstOrDefault();
        string? selectedAggregationUuid = null;

        // The uuid is read straight from column 1 of the icon-view model; a value that is not a
        // string leaves it null.
        if (selectedAggregationItemPath != null)
        {
            MainWindow_IconView_AggregationSelection.Model.GetIter(out var iter, selectedAggregationItemPath);
            selectedAggregationUuid = MainWindow_IconView_AggregationSelection.Model.GetValue(iter, 1) as string;
        }

        // The item data is fetched after the uuid, and success decides between filling a panel and
        // hiding both.
        var success = GetSelectedConnectableItemData(
            out var itemInfo,
            out var itemDetails,
            out var itemSettings,
            out var itemStreams,
            out var itemNetwork);

        // Calls the three-parameter overload, not the parameterless one above.
        UpdateSelectionDetailsVisibility(selectedAggregationUuid, itemInfo, itemDetails);

        if (success)
        {
            // An icon-view entry whose uuid column equals the cached "Audio" string selects the
            // audio table instead of the aggregation panel.
            if (selectedAggregationUuid == CachedMainWindowStrings["Audio"])
            {
                MainWindow_Table_AggregationInfoAudio.Show();
                MainWindow_VBox_AggregationPanel.Hide();

                UpdateSelectionDetailsAudio(itemInfo, itemDetails);
            }
            else
            {
                MainWindow_Table_AggregationInfoAudio.Hide();
                MainWindow_VBox_AggregationPanel.Show();

                UpdateSelectionDetailsVideo(
                    selectedAggregationUuid,
                    itemInfo,
                    itemDetails,
                    itemSettings,
                    itemStreams,
                    itemNetwork);
            }
        }
        else
        {
            // Without selection data both the audio table and the aggregation panel are hidden.
            MainWindow_Table_AggregationInfoAudio.Hide();
            MainWindow_VBox_AggregationPanel.Hide();
        }

        // The redraw is queued before thawing, so the batched child changes are painted together.
        MainWindow_GtkScrolledWindow_TxInfo.QueueDraw();
        MainWindow_GtkScrolledWindow_TxInfo.ThawChildNotify();
    }

    /// <summary>
    /// The aggregation info is visible for the Audio entry, or for a transmitter whose
    /// ConnectableState passes IsConnectableButStreamPresenceIgnored. A null or blank uuid keeps it
    /// hidden.
    /// </summary>
    private void UpdateSelectionDetailsVisibility(
        string? uuid,
        ListStoreItemInfo? itemInfo,
        ListStoreItemDetails? itemDetails)
    {
        var visible = uuid == CachedMainWindowStrings["Audio"];

        if (!visible && !string.IsNullOrWhiteSpace(uuid))
        {
            var concrete = itemInfo as ListStoreItemInfoTransmitter;
            // Inside an aggregation, the transmitter matching the uuid takes precedence over
            // itemInfo itself.
            if (itemDetails is ListStoreItemDetailsAggregation aggregation &&
                aggregation.TransmittersItemByUuid.TryGetValue(uuid, out var transmitter))
            {
                concrete = transmitter.Info;
            }

            visible = concrete != null && concrete.ConnectableState.IsConnectableButStreamPresenceIgnored();
        }

        if (visible)
        {
            MainWindow_VSeparator_TransmitterStateAggregateInfo.Show();
            MainWindow_VBox_SelectedAggregationInfo.Show();
            MainWindow_HBox_AggregationDetails.Show();
        }
        else
        {
            MainWindow_VSeparator_TransmitterStateAggregateInfo.Hide();
            MainWindow_VBox_SelectedAggregationInfo.Hide();
            MainWindow_HBox_AggregationDetails.Hide();
        }
    }

    /// <summary>
    /// Fills the audio table labels. Defaults come from the Rx settings; for an aggregation with
    /// OSD audio configuration enabled, they are replaced by the aggregation mapping. Disabled
    /// audio hides the table and stops.
    /// </summary>
    private void UpdateSelectionDetailsAudio(
        ListStoreItemInfo? itemInfo,
        ListStoreItemDetails? itemDetails)
    {
        if (LatestCommonSettings.DisableAudio)
        {
            MainWindow_Table_AggregationInfoAudio.Hide();
            return;
        }

        var latestRxSettings = LatestRxSettings;

        var backChannel = StringHelper.LoadString(latestRxSettings.AudioBackChannel, false);
        var backChannelDestination = StringHelper.LoadString(latestRxSettings.AudioBackChannelDestination, false);

        // In P2P receiver mode a LineIn source is shown with the AnalogAudioLineIn text instead of
        // the generic source name; the line-out value below follows the same rule.
        var headphoneAudioSource = latestRxSettings.HeadphoneAudioSource == AudioOutputSource.LineIn &&
                                   LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver
            ? StringHelper.LoadString("AnalogAudioLineIn")
            : StringHelper.LoadString(latestRxSettings.HeadphoneAudioSource, false);

        var lineoutAudioSource = latestRxSettings.LineoutAudioSource == AudioOutputSource.LineIn &&
                                 LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver
            ? StringHelper.LoadString("AnalogAudioLineIn")
            : StringHelper.LoadString(latestRxSettings.LineoutAudioSource, false);


        if (itemDetails is ListStoreItemDetailsAggregation aggregationDetails)
        {
            // In an aggregation the back-channel label spans only up to column 1, leaving room for
            // the "send to" label and the destination.
            Table.TableChild childBackchannel = (MainWindow_Table_AggregationInfoAudio[MainWindow_Label_Backchannel] as Table.TableChild)!;
            childBackchannel.RightAttach = 1;

            // When showing configuration is enabled show a more concrete information basing it on dynamic configurations
            if (!latestRxSettings.DisableOSDAudioConfiguration)
            {
                headphoneAudioSource = StringHelper.LoadString(aggregationDetails.Mapping.HeadphoneAudioSource, false);
                lineoutAudioSource = StringHelper.LoadString(aggregationDetails.Mapping.LineoutAudioSource, false);
                backChannel = StringHelper.LoadString(aggregationDetails.Mapping.AudioBackChannelSource, false);
                backChannelDestination = StringHelper.LoadString(
                    aggregationDetails.Mapping.AudioBackChannelDestination,
                    false);
            }

            MainWindow_Label_SendTo.Show();
            MainWindow_Label_BackchannelDestination.Show();
        }

        // For non aggregated point to point connection and for Rx in aggregate don't show back channel destination
        if (!itemInfo!.IsAggregation ||
            backChannel == StringHelper.LoadString(RxBackChannelAudioSource.Disabled, false))
        {
            // The "Disabled" test compares localized strings, so both sides go through LoadString
            // with the same arguments. A non-aggregated item, or a disabled back channel, hides
            // the destination.
            MainWindow_Label_SendTo.Hide();
            MainWindow_Label_BackchannelDestination.Hide();

            // Realign back channel with audio controls
            Table.TableChild childBackchannel = (MainWindow_Table_AggregationInfoAudio[MainWindow_Label_Backchannel] as Table.TableChild)!;
            // With the destination hidden, the back-channel label is stretched to column 3, in
            // line with the other audio rows.
            childBackchannel.RightAttach = 3;
        }

        if (LatestCommonInformation.OperationalMode == OperationalMode.P2PAppReceiver && itemInfo is ListStoreItemInfoTransmitter
            {
                Responsiveness: UnitResponsiveness.Responsive
            } transmitterConnected)
        {
            // For a responsive P2P transmitter, only an appliance keeps the back-channel row;
            // other device types hide it together with the destination, overriding the earlier
            // Show calls.
            if (transmitterConnected.DeviceType.IsAppliance())
            {
                MainWindow_Label_Backchannel.Show();
                MainWindow_Label_BackchannelTitle_MU.Show();
            }
            else
            {
                MainWindow_Label_Backchannel.Hide();
                MainWindow_Label_BackchannelTitle_MU.Hide();
                MainWindow_Label_SendTo.Hide();
                MainWindow_Label_BackchannelDestination.Hide();
            }
        }

        // Texts are assigned last and regardless of visibility, so hidden labels still carry
        // current values.
        MainWindow_Label_Headphone.Text = headphoneAudioSource;
        MainWindow_Label_Lineout.Text = lineoutAudioSource;
        MainWindow_Label_Backchannel.Text = backChannel;
        MainWindow_Label_BackchannelDestination.Text = backChannelDestination;
    }

    /// <summary>
    /// Fills the video panel from the item-level data. When the uuid names a transmitter inside an
    /// aggregation, that transmitter's details, network, info, settings and streams are used
    /// instead. DetailedDeviceType.Pentium is the fallback when no transmitter info exists.
    /// </summary>
    private void UpdateSelectionDetailsVideo(
        string? uuid,
        ListStoreItemInfo? itemInfo,
        ListStoreItemDetails? itemDetails,
        ListStoreItemSettings? itemSettings,
        ListStoreItemStreams? itemStreams,
        ListStoreItemNetworkInformation? itemNetwork)
    {
        IDictionary<StreamId, StreamedAudioInput>? audioStreams = itemStreams?.AudioStreamedInputs;
        var videoStreams = itemStreams?.VideoStreamedInputs;
        var settings = itemSettings as ListStoreItemSettingsTransmitter;
        var aggregationDetails = itemDetails as ListStoreItemDetailsAggregation;
        var infoTx = itemInfo as ListStoreItemInfoTransmitter;
        var deviceType = infoTx?.DeviceType ?? DetailedDeviceType.Pentium;

        // When the item is an aggregation, its details are expected to be
        // ListStoreItemDetailsAggregation; the ! operators rely on that.
        if (!string.IsNullOrWhiteSpace(uuid) && itemInfo!.IsAggregation &&
            aggregationDetails!.TransmittersItemByUuid.TryGetValue(uuid, out var transmitter))
        {
            // Update items based on the selected Tx
            itemDetails = transmitter.Details;
            itemNetwork = transmitter.Network;
            infoTx = transmitter.Info;
            deviceType = infoTx?.DeviceType ?? DetailedDeviceType.Pentium;
            settings = transmitter.Settings;

            // The transmitter's mixed per-stream dictionary is split by type into separate audio
            // and video dictionaries keyed by StreamId.
            audioStreams = transmitter.ItemStreamsByStreamId.Where(s => s.Value is StreamedAudioInput)
                .ToDictionary(s => s.Key, s => (s.Value as StreamedAudioInput)!);
            videoStreams = transmitter.ItemStreamsByStreamId.Where(s => s.Value is StreamedVideoInput)
                .ToDictionary(s => s.Key, s => (s.Value as StreamedVideoInput)!);
        }

        // The Extio3Tx URN is passed whatever the device type.
        UpdateEthernetInformations(
            (itemNetwork as ListStoreItemNetworkInformationTransmitter)?.EthernetInterfaces,
            KVMClient.UnitURN.Extio3Tx);
        UpdateDetailsTx(itemDetails);
        UpdateDetailsTxStateForAggregation(infoTx, itemDetails, settings);
        // The aggregation flag and mapping come from the original aggregation details, not from
        // the per-transmitter substitution above.
        UpdateTxVideoControls(
            deviceType,
            aggregationDetails != null,
            videoStreams,
            aggregationDetails?.Mapping);
        // With no transmitter info the output counts as not connected.
        UpdateAnalogAudioControls(deviceType, audioStreams, infoTx?.HasOutputConnected ?? false);
    }

    /// <summary>
    /// Only appliances show the analog audio row: line-in status from the first non-null audio
    /// stream, line-out status from hasOutputConnected.
    /// </summary>
    private void UpdateAnalogAudioControls(
        DetailedDeviceType deviceType,
        IDictionary<StreamId, StreamedAudioInput>? audioStreams,
        bool hasOutputConnected)
    {
        if (deviceType.IsAppliance())
        {
            // With no stream, or only null values, the line-in label keeps whatever markup it
            // showed before.
            var source = audioStreams?.FirstOrDefault(s => s.Value != null).Value;

            if (source != null)
            {
                var sb = new StringBuilder();

                // Markup lines: "AudioDetected" plus "StreamCapturedAudio" when the stream is
                // present, or "NoAudio" alone; AppendLine adds a newline after each.
                if (source.IsAudioDetected)
                {
                    sb.AppendLine(CachedMainWindowStrings["AudioDetected"]);

                    if (source.IsStreamPresent)
                    {
                        sb.AppendLine(CachedMainWindowStrings["StreamCapturedAudio"]);
                    }
                }
                else
                {
                    sb.AppendLine(CachedMainWindowStrings["NoAudio"]);
                }

                MainWindow_Label_AggregationInfoLineInStatus_MU.Markup = sb.ToString();
            }

            if (hasOutputConnected)
            {
                MainWindow_Label_AggregationInfoLineOutStatus_MU.Markup = CachedMainWindowStrings["AudioConnected"];
            }
            else
            {
                MainWindow_Label_AggregationInfoLineOutStatus_MU.Markup = CachedMainWindowStrings["AudioNotConnected"];
            }

            MainWindow_HBox_AggregationAnalogAudio.Show();
        }
        else
        {
            MainWindow_HBox_AggregationAnalogAudio.Hide();
        }
    }
}
