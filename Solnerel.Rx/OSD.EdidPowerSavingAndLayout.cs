/*
 * Implements the OSD window's handlers for point-to-point fixed EDID, resetting line-in,
 * headphone, line-out and microphone levels, the receiver's compatibility and monitor power-saving
 * settings, and rotating monitors in the physical layout preview, plus helpers that select rows in
 * the transmitter list and streams icon view and fill the input/output status labels. The monitor
 * selected in the physical layout icon view supplies the port index that the fixed-EDID helpers
 * send and display. The internalUpdate flag makes every settings and EDID handler return early
 * while the code itself sets controls. The updateFixedEdidSettingsInProgress flag turns
 * UpdateFixedEdidSettingsControls into a no-op while an EDID change is being applied, so each EDID
 * handler clears it before its final refresh. Settings changes work on a deep clone of
 * latestReceiverSettings, while EDID and status labels read latestCommonInformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GLib;
using Gtk;

using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        #region Handlers for fixed EDID

        /// <summary>
        /// Locks or unlocks the fixed EDID of the selected monitor's port, following the checkbox's
        /// new state; any failure, including a sender that is not a CheckButton, is logged and
        /// shown in a modal error dialog.
        /// </summary>
        protected void OnFixedEdidLockMonitorCheckBoxClicked(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            // Prepare a value in case we cannot enter the sender conditional
            AggregateResult result = new AggregateResult(ResultValue.ERROR, "OnFixedEdidLockMonitorCheckBoxClicked", "Null checkbutton");

            // Only a CheckButton sender replaces the prepared error result, so any other sender
            // goes straight to the error dialog.
            if (sender is CheckButton checkButton)
            {
                // While this flag is set, UpdateFixedEdidSettingsControls does nothing, so the
                // controls are not refreshed in the middle of the apply or while the error dialog
                // is open.
                updateFixedEdidSettingsInProgress = true;

                int portIndex = RetrievePortIndexFromSelectedMonitor();
                // isEmptyEdid is false, so UpdateEdidSettings sends the EDID of the currently
                // known output; checked means fixed, unchecked means not fixed.
                result = UpdateEdidSettings(portIndex, checkButton.Active, false);
            }

            // The dialog runs modally before the flag is cleared, so the refresh below happens
            // only after the user closes it.
            if (!result.IsSuccess)
            {
                // Creation of error dialog box
                Log.Warn(result);
                MessageDialog messageDialog = new MessageDialog(this,
                                                           StringHelper.LoadString("MonitorEDIDManagement_Title"),
                                                           StringHelper.LoadString("MonitorEDIDManagement_ApplyFailed_Description"),
                                                           null,
                                                           MessageType.Error,
                                                           ButtonsType.Ok);
                messageDialog.Run(hideNotificationWindow: HideNotificationWindow.None);
            }

            // The flag has to be cleared first, because the refresh below returns without doing
            // anything while it is set.
            updateFixedEdidSettingsInProgress = false;

            // Updating the controls contents
            UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Re-locks the selected monitor's port with the EDID of the output as it is currently
        /// known, keeping it fixed; otherwise it follows the same flag, error and refresh sequence
        /// as the checkbox handler.
        /// </summary>
        protected void OnFixedEdidUpdateLockedMonitorButtonClicked(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            // Prepare a value in case we cannot enter the sender conditional
            AggregateResult result = new AggregateResult(ResultValue.ERROR, "OnFixedEdidUpdateLockedMonitorButtonClicked", "Null button");

            if(sender is Button)
            {
                updateFixedEdidSettingsInProgress = true;

                int portIndex = RetrievePortIndexFromSelectedMonitor();
                // isFixed is always true here, so the update button never unlocks; it only sends
                // the current EDID again.
                result = UpdateEdidSettings(portIndex, true, false);
            }

            if (!result.IsSuccess)
            {
                // Creation of error dialog box
                Log.Warn(result);
                MessageDialog messageDialog = new MessageDialog(this,
                                                           StringHelper.LoadString("MonitorEDIDManagement_Title"),
                                                           StringHelper.LoadString("MonitorEDIDManagement_UpdateFailed_Description"),
                                                           null,
                                                           MessageType.Error,
                                                           ButtonsType.Ok);
                messageDialog.Run(hideNotificationWindow: HideNotificationWindow.None);
            }

            updateFixedEdidSettingsInProgress = false;

            // Updating the controls contents
            UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Keeps the port fixed but with the empty EDID instead of the monitor's own; the clear
        /// button is hidden for aggregations, and UpdateEdidSettings ignores isEmptyEdid for them
        /// anyway.
        /// </summary>
        protected void OnFixedEdidClearLockedMonitorButtonClicked(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            // Prepare a value in case we cannot enter the sender conditional
            AggregateResult result = new AggregateResult(ResultValue.ERROR, "OnFixedEdidClearLockedMonitorButtonClicked", "Null button");

            if (sender is Button)
            {
                updateFixedEdidSettingsInProgress = true;

                int portIndex = RetrievePortIndexFromSelectedMonitor();
                // isFixed true with isEmptyEdid true makes UpdateEdidSettings replace the output's
                // EDID with EdidInformation.EmptyEDID before sending.
                result = UpdateEdidSettings(portIndex, true, true);
            }

            if (!result.IsSuccess)
            {
                // Creation of error dialog box
                Log.Warn(result);
                MessageDialog messageDialog = new MessageDialog(this,
                                                           StringHelper.LoadString("MonitorEDIDManagement_Title"),
                                                           StringHelper.LoadString("MonitorEDIDManagement_NoMonitorFailed_Description"),
                                                           null,
                                                           MessageType.Error,
                                                           ButtonsType.Ok);
                messageDialog.Run(hideNotificationWindow: HideNotificationWindow.None);
            }

            updateFixedEdidSettingsInProgress = false;

            // Updating the controls contents
            UpdateFixedEdidSettingsControls();
        }

        #endregion

        // Handler for GTK+3 reset button in menubar
        protected void ResetLineInHandler(object sender, EventArgs e)
        {
            // Each reset handler restores one level in the view model and then copies the reset
            // value back into its slider and mute button image, so the widgets match the model.
            LocalSettingsViewModel settingsViewModel = Receiver.OSDViewModel.LocalSettingsViewModel;
            settingsViewModel.ResetLineInGain();
            OSD_HScale_LineInGain.Value = settingsViewModel.LineInGain;
            this.ChangeImageMuteButton(settingsViewModel.LineInMute, OSD_Button_MuteLineIn);
        }

        // Handler for GTK+3 reset button in menubar
        protected void ResetHeadphoneHandler(object sender, EventArgs e)
        {
            LocalSettingsViewModel settingsViewModel = Receiver.OSDViewModel.LocalSettingsViewModel;
            settingsViewModel.ResetHeadphoneVolume();
            OSD_HScale_HeadphoneVolume.Value = settingsViewModel.HeadphoneVolume;
            this.ChangeImageMuteButton(settingsViewModel.HeadphoneMute, OSD_Button_MuteHeadphone);
        }

        // Handler for GTK+3 reset button in menubar
        protected void ResetLineOutHandler(object sender, EventArgs e)
        {
            LocalSettingsViewModel settingsViewModel = Receiver.OSDViewModel.LocalSettingsViewModel;
            settingsViewModel.ResetLineOutVolume();
            OSD_HScale_LineOutVolume.Value = settingsViewModel.LineOutVolume;
            this.ChangeImageMuteButton(settingsViewModel.LineOutMute, OSD_Button_MuteLineOut);
        }

        // Handler for GTK+3 reset button in menubar
        protected void ResetMicrophoneHandler(object sender, EventArgs e)
        {
            LocalSettingsViewModel settingsViewModel = Receiver.OSDViewModel.LocalSettingsViewModel;
            settingsViewModel.ResetMicrophoneGain();
            OSD_HScale_MicrophoneGain.Value = settingsViewModel.MicrophoneGain;
            this.ChangeImageMuteButton(settingsViewModel.MicrophoneMute, OSD_Button_MuteMicrophone);
        }

        #region Helpers methods for "fixed EDID" regarding point-to-point video switch

        private AggregateResult UpdateEdidSettings(int portIndex, bool isFixed, bool isEmptyEdid)
        {
            // Returns NOT_FOUND when nothing is selected in the transmitter list; the other out
            // values are not used here.
            if (this.GetSelectedItem(out IConnectableItem selectedItemUnix, out ListStoreItemInfo info, out ListStoreItemDetails details, out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation networkInformation))
            {
                // To prevent refresh Fixed EDID icons
                this.OSD_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = false;

                // When there is no common information, no output list or no output at this index,
                // a video-only output carrying the empty EDID is sent instead.
                OutputInformation output = latestCommonInformation?.OutputsInformation?.ElementAtOrDefault(portIndex) ?? new OutputInformation() { AVSupport = AVCombination.VIDEO, Video = new VideoOutputInformation() { Edid = EdidInformation.EmptyEDID } };

                string uuidTx;
                // For an aggregation, the first transmitter key in the aggregation details is the
                // target; First() throws if that dictionary is empty.
                if (selectedItemUnix.IsAggregation)
                {
                    uuidTx = (details as ListStoreItemDetailsAggregation).TransmittersItemByUuid.Keys.First();
                    // An aggregation always sends the information of output OUT4, whatever monitor
                    // is selected. When fewer outputs are known, the same kind of empty fallback
                    // as above is used.
                    output = latestCommonInformation?.OutputsInformation?.ElementAtOrDefault(RxDisplayOutputId.OUT4.ToIndex()) ?? new OutputInformation() { AVSupport = AVCombination.VIDEO, Video = new VideoOutputInformation() { Edid = EdidInformation.EmptyEDID } };
                    // A port index of -1 is what SetEdidSettingsOnTx receives for an aggregation,
                    // in place of the selected monitor's port.
                    portIndex = -1;
                }
                else
                {
                    uuidTx = selectedItemUnix.Uuid;

                    // Only a single transmitter takes the clear request; output.Video.Edid is
                    // overwritten on the object obtained above before it is sent.
                    if (isEmptyEdid)
                        output.Video.Edid = EdidInformation.EmptyEDID;
                }

                // The result goes back to the calling handler, which logs it and shows the dialog
                // when IsSuccess is false.
                return Receiver.SetEdidSettingsOnTx(uuidTx, output, isFixed, portIndex);
            }

            // The button table stays as it was on this path, because it is disabled only after a
            // selected item is found.
            return new AggregateResult(ResultValue.NOT_FOUND);
        }

        // Handler for mouse change (to reset save power mode)
        [ConnectBefore]
        private void HandleMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            // ConnectBefore makes this handler run before the widget's default motion handling, so
            // every pointer move resets monitor power saving; the null-conditional call skips it
            // while Receiver is null.
            Receiver?.ResetMonitorsPowerSaving();
        }

        #endregion

        #region Handlers for settings

        protected void OnCheckButtonMaximizeVideoModeCompatibilityClicked(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            // The change goes onto a deep clone, so latestReceiverSettings stays as it was if
            // SetSettings fails; the checkbox keeps its new state in that case.
            RxSettings newSettings = latestReceiverSettings.DeepClone() as RxSettings;
            newSettings.MaximizeMonitorCompatibility = this.OSD_Checkbutton_MaximizeVideoModeCompatibility.Active;
            // Only receiver settings are passed; the common-settings argument is null, and Item1
            // carries the outcome.
            Tuple<AggregateResult, CommonSettings, RxSettings> result = Receiver.SetSettings(null, newSettings);
            if (!result.Item1.IsSuccess)
            {
                // Creation of error dialog box
                Log.Error(result.Item1);
                MessageDialog messageDialog = new MessageDialog(this,
                                                           StringHelper.LoadString("MaximizeVideoModeCompatibility_Title"),
                                                           StringHelper.LoadString("MaximizeVideoModeCompatibility_ApplyFailed_Description"),
                                                           null,
                                                           MessageType.Error,
                                                           ButtonsType.Ok);
                messageDialog.Run(hideNotificationWindow: HideNotificationWindow.None);
            }
        }

        #endregion

        #region Handlers for monitor power saving

        protected void OnEnableMonitorPowerSavingCheckBoxClicked(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            this.UpdateMonitorPowerSavingSettings();
        }

        protected void OnMonitorPowerSavingDelayValueChanged(object sender, EventArgs e)
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            this.UpdateMonitorPowerSavingSettings();
        }

        /// <summary>
        /// Shared by the checkbox and the delay spin button, so a change in either sends both
        /// values together in one settings update.
        /// </summary>
        private void UpdateMonitorPowerSavingSettings()
        {
            // Prevent entering handler in internal update
            if (internalUpdate)
                return;

            RxSettings newSettings = latestReceiverSettings.DeepClone() as RxSettings;
            newSettings.EnableMonitorPowerSaving = OSD_Checkbutton_EnableMonitorPowerSaving.Active;
            // When power saving is disabled, the delay keeps the value cloned from
            // latestReceiverSettings; Convert.ToInt32 rounds the spin value to the nearest
            // integer, with halves going to the even one (2.5 gives 2).
            if (OSD_Checkbutton_EnableMonitorPowerSaving.Active)
                newSettings.MonitorPowerSavingDelay = Convert.ToInt32(OSD_SpinButton_MonitorPowerSavingDelay.Value);
            
            // Failures are logged as errors and shown in a modal dialog; the controls are not
            // reverted here.
            Tuple<AggregateResult, CommonSettings, RxSettings> result = Receiver.SetSettings(null, newSettings);
            if (!result.Item1.IsSuccess)
            {
                // Creation of error dialog box
                Log.Error(result.Item1);
                MessageDialog messageDialog = new MessageDialog(this,
                                                           StringHelper.LoadString("MonitorPowerSavingMode_Title"),
                                                           StringHelper.LoadString("MonitorPowerSavingMode_ApplyFailed_Description"),
                                                           null,
                                                           MessageType.Error,
                                                           ButtonsType.Ok);
                messageDialog.Run(hideNotificationWindow: HideNotificationWindow.None);
            }
        }

        #endregion

        #region Update controls

        /// <summary>
        /// Refreshes the fixed-EDID label, checkbox and buttons from the selected list item's
        /// streamed video inputs; it returns without changes when point-to-point mode is off or
        /// while an EDID apply is in progress.
        /// </summary>
        private void UpdateFixedEdidSettingsControls()
        {
            // No Fixed EDID settings if not point to point mode enable
            if (!Receiver.IsPointToPointModeEnabled)
                return;

            // UpdateEdidSettings disables the button table during an apply, and this method is
            // what enables it again afterwards.
            if (!updateFixedEdidSettingsInProgress)
            {
                // Don't need all information from Receiver because we're using GTK+3 ListStore informations
                this.GetSelectedItem(out IConnectableItem selectedItemUnix, out ListStoreItemInfo info, out ListStoreItemDetails details, out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation networkInformation);
                
                // The dictionary copy is null when there are no streams or no video inputs, which
                // leads to the disabled state below.
                Dictionary<StreamId, StreamedVideoInput> streamedVideoInputs = streams?.VideoStreamedInputs?.ToDictionary(k => k.Key, v => v.Value);

                if (selectedItemUnix != null && selectedItemUnix.IsAggregation)
                {
                    if(details is ListStoreItemDetailsAggregation aggregation)
                    {
                        // An aggregation uses the first transmitter's streams, keeping only
                        // StreamedVideoInput entries; with no transmitters, FirstOrDefault gives a
                        // null Value and the result is null.
                        ListStoreAggregationTransmitterItem aggregationTransmitterItem = aggregation.TransmittersItemByUuid.FirstOrDefault().Value;
                        streamedVideoInputs = aggregationTransmitterItem?.ItemStreamsByStreamId.Where(pair => pair.Value is StreamedVideoInput).ToDictionary(k => k.Key, v => v.Value as StreamedVideoInput);
                    }
                }

                // With nothing to show, the buttons are disabled and the checkbox unchecked under
                // internalUpdate, so its Clicked handler returns early instead of sending a
                // change.
                if (streamedVideoInputs == null)
                {
                    internalUpdate = true;
                    OSD_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = false;
                    OSD_CheckButton_FixedEdidLockMonitor.Active = false;
                    internalUpdate = false;
                    return;
                }

                // To prevent refresh Fixed EDID icons
                OSD_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = true;

                // Updating the GUI
                internalUpdate = true;
                // internalUpdate stays set until the end of this block, so the Active changes
                // below do not re-enter the checkbox handler.
                if (selectedItemUnix.IsAggregation)
                {
                    OSD_CheckButton_FixedEdidLockMonitor.Label = StringHelper.LoadString("OSD_Checkbutton_Label_FixedEdidAggregation");
                    OSD_Button_FixedEdidClearLockedMonitor.Hide();

                    // All ports must to have Fixed EDID to enable checkbutton
                    this.OSD_CheckButton_FixedEdidLockMonitor.Active = streamedVideoInputs.All(vs => vs.Value.IsEdidFixed);

                    // Update is offered only while the lock is on; All() over an empty set is
                    // true, so an aggregation with no video inputs shows as locked.
                    OSD_Button_FixedEdidUpdateLockedMonitor.Sensitive = this.OSD_CheckButton_FixedEdidLockMonitor.Active;
                }
                else
                {
                    OSD_CheckButton_FixedEdidLockMonitor.Label = StringHelper.LoadString("OSD_Checkbutton_Label_FixedEdidTx");
                    OSD_Button_FixedEdidClearLockedMonitor.Show();

                    // The port comes from the physical layout selection, so selecting another
                    // monitor makes the checkbox show that monitor's lock state.
                    int portIndex = this.RetrievePortIndexFromSelectedMonitor();
                    // Inputs are matched on StreamId.PortIndex; when none matches, the checkbox
                    // and buttons keep their previous states and only the label and the clear
                    // button's visibility change.
                    StreamedVideoInput videoStreamedInput = streamedVideoInputs.FirstOrDefault(p => p.Key.PortIndex == portIndex).Value; // Can be null if disconnected
                    if (videoStreamedInput != null)
                    {
                        this.OSD_CheckButton_FixedEdidLockMonitor.Active = videoStreamedInput.IsEdidFixed;
                        this.OSD_Button_FixedEdidUpdateLockedMonitor.Sensitive = this.OSD_CheckButton_FixedEdidLockMonitor.Active;
                        // Clearing is possible only when the port is locked and an EDID is
                        // present; for example, a locked port with no EDID leaves Update enabled
                        // and Clear disabled.
                        this.OSD_Button_FixedEdidClearLockedMonitor.Sensitive = this.OSD_CheckButton_FixedEdidLockMonitor.Active && videoStreamedInput.IsEdidPresent;
                    }
                }
                // Cleared only on the path that set it; the early return above resets it on its
                // own.
                internalUpdate = false;
            }
        }

        #endregion

        #region DragnDrop physical layout handlers

        /// <summary>
        /// A valid monitor selection enables the orientation and fixed-EDID tables and shows a
        /// per-monitor title; any other selection disables both tables and shows the instructions.
        /// </summary>
        protected void OnIconviewPhysicalLayoutSelectionChanged(object sender, EventArgs e)
        {
            var selectedItem = OSD_IconView_PhysicalLayoutPreview.SelectedItems.FirstOrDefault();

            string labelMarkup = StringHelper.LoadString("IconViewPhysicalLayout_Instructions");
            if (TryGetRxDisplayOutputIdFromPhysicalLayoutSelection(out RxDisplayOutputId rxDisplayOutputId))
            {
                // The shown monitor number is ToIndex() + 1, so an index of 0 is displayed as
                // monitor 1 in the format string.
                labelMarkup = string.Format(StringHelper.LoadString("IconViewPhysicalLayout_ConfigureMonitor_Format"), (rxDisplayOutputId.ToIndex() + 1).ToString());
                this.OSD_Table_MonitorOrientation.Sensitive = true;
                this.OSD_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = true;
            }
            else
            {
                this.OSD_Table_MonitorOrientation.Sensitive = false;
                this.OSD_Table_FixedEdidSettingsForP2PAllButtons.Sensitive = false;
            }

            OSD_LabelSelectMonitorTitle_MU.Markup = labelMarkup;

            // The selected monitor decides the port index, so the EDID controls are refreshed for
            // the new selection.
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Applies a counterclockwise or clockwise turn to the selected monitor's stored
        /// orientation, then rebuilds the layout model and the preview icon view; nothing happens
        /// when no monitor is selected.
        /// </summary>
        protected void OnRotationButtonClicked(object sender, EventArgs e)
        {
            Button senderButton = sender as Button;

            // Buttons in monitor physical layout
            MonitorOrientation newOrientation = MonitorOrientation.Normal;
            // Any button other than the two rotation buttons gives Normal, which leaves the
            // orientation unchanged. A sender that is not a Button throws here.
            switch (senderButton.Name)
            {
                case "OSD_Button_CounterclockwiseRotation": newOrientation = MonitorOrientation.Counterclockwise; break;
                case "OSD_Button_ClockwiseRotation": newOrientation = MonitorOrientation.Clockwise; break;
            }

            // ComputeNewOrientation gets the monitor's current orientation and the requested
            // rotation; only the property of the selected output changes.
            if (TryGetRxDisplayOutputIdFromPhysicalLayoutSelection(out RxDisplayOutputId rxDisplayOutputId))
            {
                // Get the existing orientation for selected monitor and add new rotation
                if (rxDisplayOutputId == RxDisplayOutputId.OUT1)
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor1Orientation = ComputeNewOrientation(Receiver.OSDViewModel.LocalSettingsViewModel.Monitor1Orientation, newOrientation);
                else if (rxDisplayOutputId == RxDisplayOutputId.OUT2)
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor2Orientation = ComputeNewOrientation(Receiver.OSDViewModel.LocalSettingsViewModel.Monitor2Orientation, newOrientation);
                else if (rxDisplayOutputId == RxDisplayOutputId.OUT3)
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor3Orientation = ComputeNewOrientation(Receiver.OSDViewModel.LocalSettingsViewModel.Monitor3Orientation, newOrientation);
                else if (rxDisplayOutputId == RxDisplayOutputId.OUT4)
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor4Orientation = ComputeNewOrientation(Receiver.OSDViewModel.LocalSettingsViewModel.Monitor4Orientation, newOrientation);

                // The array order OUT1 to OUT4 is the order in which DragDropLayout receives the
                // orientations.
                var monitorOrientations = new[] { Receiver.OSDViewModel.LocalSettingsViewModel.Monitor1Orientation, Receiver.OSDViewModel.LocalSettingsViewModel.Monitor2Orientation, Receiver.OSDViewModel.LocalSettingsViewModel.Monitor3Orientation, Receiver.OSDViewModel.LocalSettingsViewModel.Monitor4Orientation };
                // Only outputs whose AVSupport includes the VIDEO flag are passed to the layout,
                // so audio-only outputs take no place in it.
                DragDropLayout.OnMonitorsChanged(latestOutputInformation.Where(o => o.AVSupport.HasFlag(AVCombination.VIDEO)).ToList(), monitorOrientations);
                // The preview is rebuilt from the updated layout so the rotated monitor is drawn
                // with its new orientation.
                CreateAndPopulateIconviewPhysicalLayout(OSD_IconView_PhysicalLayoutPreview);
            }
        }

        /// <summary>
        /// Maps tree view columns 1 to 4 to OUT1 to OUT4; column 0 and any other value give ALL.
        /// </summary>
        private RxDisplayOutputId ConvertTreeViewColumnIndexToRxDisplayOutputId(int treeViewColumnIndex)
        {
            switch (treeViewColumnIndex)
            {
                case 1: return RxDisplayOutputId.OUT1;
                case 2: return RxDisplayOutputId.OUT2;
                case 3: return RxDisplayOutputId.OUT3;
                case 4: return RxDisplayOutputId.OUT4;
            }

            return RxDisplayOutputId.ALL;
        }

        /// <summary>
        /// The TryGet result is ignored, so with no valid selection the index comes from whatever
        /// output id was written back, such as ALL.
        /// </summary>
        private int RetrievePortIndexFromSelectedMonitor()
        {
            this.TryGetRxDisplayOutputIdFromPhysicalLayoutSelection(out RxDisplayOutputId rxDisplayOutputId);
            // This index is what UpdateEdidSettings sends and what UpdateFixedEdidSettingsControls
            // matches against StreamId.PortIndex.
            return rxDisplayOutputId.ToIndex();
        }
        #endregion

        #region Mouse and keyboard control

        /// <summary>
        /// Moves the transmitter list cursor to the row holding the given item, or to the first row
        /// when the item is null; with an empty list it gives focus to the search entry instead.
        /// </summary>
        private void SelectConnectableItem(IConnectableItem connectableItemToSelect)
        {
            // The empty-list case is taken first so the focus workaround below can run without
            // walking the model.
            bool isEmptyList = OSD_Treeview_TxList.Model.ItersCount() == 0;

            bool foundIter = false;
            TreeIter treeIter = TreeIter.Zero;

            // The loop compares the stored object with == on the interface type, which is a
            // reference comparison, so only the same instance matches.
            if (!isEmptyList && OSD_Treeview_TxList.Model.GetIterFirst(out treeIter))
            {
                if (connectableItemToSelect != null)
                {
                    // When no row matches, the loop ends with foundIter false and the selection is
                    // left as it was.
                    do
                    {
                        // Converting untyped object to specific one allows to access additional properties
                        if (OSD_Treeview_TxList.Model.GetValue(treeIter, (int)ListStoreColumnIndex.IConnectableItem) is IConnectableItem connectableItemInTreeView && connectableItemInTreeView == connectableItemToSelect)
                        {
                            foundIter = true;
                            break;
                        }
                    }
                    while (OSD_Treeview_TxList.Model.IterNext(ref treeIter));
                }
                else
                {
                    // A null item means the first row, which GetIterFirst has already placed in
                    // treeIter.
                    foundIter = true;
                }
            }

            // Workaround to ensure that list is initialized selection done in some case in OnSearchBoxChangedProcessing & InitWindow
            if (isEmptyList && !OSD_Entry_Search.IsFocus)
            {
                OSD_Entry_Search.GrabFocus();
                return;
            }

            // Ignore if a field already selected.
            if (foundIter && !treeIter.Equals(TreeIter.Zero))
            {
                // A TreeIter.Zero iterator is skipped even when marked found, so no path is looked
                // up for it.
                TreePath treePath = OSD_Treeview_TxList.Model.GetPath(treeIter);

                // The cursor is set only when the row is not already selected, so calling this
                // repeatedly does not move the cursor again.
                if (treePath != null && !OSD_Treeview_TxList.Selection.PathIsSelected(treePath))
                {
                    OSD_Treeview_TxList.SetCursor(treePath, OSD_Treeview_TxList.GetColumn(0), false);
                }
            }
        }

        /// <summary>
        /// Selects the stream icon whose StreamId column equals the given id, or the first icon
        /// when the id is null; otherwise it may only move focus to the streams search entry.
        /// </summary>
        private void SelectStreamIconviewInView(StreamId idToSelect)
        {
            ListStore streamsIconViewListStore = OSD_Iconview_Streams.Model.GetSubModel<ListStore>();

            bool foundIter = false;
            TreeIter treeIterToDetermine;

            // Rows are read from the underlying ListStore given by GetSubModel, and the path found
            // is then selected in the icon view.
            if (streamsIconViewListStore.GetIterFirst(out treeIterToDetermine))
            {
                // A null id matches the first row at once; otherwise rows are compared until one
                // holds an equal StreamId.
                do
                {
                    // Listing related stream
                    if (idToSelect == null || (streamsIconViewListStore.GetValue(treeIterToDetermine, (int)StreamsListStoreColumnIndex.StreamId) is StreamId streamId && streamId == idToSelect))
                    {
                        foundIter = true;
                        break;
                    }
                }
                while (streamsIconViewListStore.IterNext(ref treeIterToDetermine));
            }

            // Workaround to ensure that streams iconview is initialized selection done in some case (e.g. clear search box and select all devices)
            if ((idToSelect == null || !foundIter) && OSD_Iconview_Streams.SelectedItems.Any() == false && !OSD_Entry_SearchStreams.IsFocus)
            {
                OSD_Entry_SearchStreams.GrabFocus();
                return;
            }

            // A null id can still end at the focus workaround above when nothing is selected and
            // the search entry has no focus; in that case no icon is selected.
            if (foundIter)
            {
                var treePath = streamsIconViewListStore.GetPath(treeIterToDetermine);
                OSD_Iconview_Streams.SelectPath(treePath);
            }
        }

        #endregion

        #region Control update

        /// <summary>
        /// Writes a connection or video mode summary into each output and input label and sets the
        /// audio controls' sensitivity from latestCommonInformation, then gives the audio level
        /// labels a common width.
        /// </summary>
        private void UpdateReceiverInputsAndOutputsControls()
        {
            // The received informations can not be initialized 
            if (latestCommonInformation == null)
                return;

            // Preparing the UI depending on the model type
            List<Label> labelOutputInfos = new List<Label>()
            {
                OSD_LabelOutputInfoMonitor1_MU,
                OSD_LabelOutputInfoMonitor2_MU,
            };

            // Label positions must match output PortIndex values: monitors 1 and 2 at 0 and 1,
            // monitors 3 and 4 at 2 and 3 on quad devices, then headphone and line out; for
            // example, a quad appliance puts headphone at 4 and line out at 5.
            if (latestCommonInformation.DetailedDeviceType.IsQuad())
            {
                labelOutputInfos.Add(OSD_Label_OutputInfoMonitor3_MU);
                labelOutputInfos.Add(OSD_Label_OutputInfoMonitor4_MU);
            }

            // On a non-quad appliance the headphone and line out labels land at positions 2 and 3
            // instead.
            if (latestCommonInformation.DetailedDeviceType.IsAppliance())
            {
                labelOutputInfos.Add(OSD_Label_OutputInfoHeadphone_MU);
                labelOutputInfos.Add(OSD_Label_OutputInfoLineOut_MU);
            }

            if (latestCommonInformation.OutputsInformation != null)
            {
                foreach (var output in latestCommonInformation.OutputsInformation)
                {
                    string value = StringHelper.LoadString("Disconnected");
                    // Outputs with the VIDEO flag show monitor details only when connected; a
                    // disconnected one keeps the Disconnected text.
                    if (output.AVSupport.HasFlag(AVCombination.VIDEO) && output.IsConnected)
                    {
                        value = String.Empty;
                        string valueEnd = StringHelper.LoadString("MonitorDisabled");

                        // A connected but disabled display keeps the MonitorDisabled text as its
                        // last line.
                        if (output.Video.IsDisplayEnabled)
                        {
                            valueEnd = this.GenerateVideoModeText(output.Video.VideoParameters.Mode);
                        }

                        // Manufacturer, model and serial number each take their own line when not
                        // blank, followed by the mode or disabled text, so a monitor with only a
                        // model shows two lines.
                        value += string.IsNullOrWhiteSpace(output.Video.MonitorManufacturer) ? string.Empty : output.Video.MonitorManufacturer + "\n";
                        value += string.IsNullOrWhiteSpace(output.Video.MonitorModel) ? string.Empty : output.Video.MonitorModel + "\n";
                        value += string.IsNullOrWhiteSpace(output.Video.MonitorSerialNumber) ? string.Empty : output.Video.MonitorSerialNumber + "\n";
                        value += valueEnd;
                    }
                    else if (output.AVSupport == AVCombination.AUDIO)
                    {
                        // Only outputs whose AVSupport equals AUDIO exactly come here; an output
                        // with both flags goes through the video branch.
                        if (output.IsConnected)
                            value = StringHelper.LoadString("AudioConnected");

                        // Audio control sensitivity is set for every audio output, connected or
                        // not.
                        this.SetAudioControlsSensitivity(output);
                    }

                    // PortIndex is used directly as the list position, so it has to fall inside
                    // the labels built above for this device type.
                    labelOutputInfos[output.PortIndex].Text = value;
                }
            }

            Label[] inputInfoLabels = new Label[]
            {
                OSD_Label_InputInfoMicrophone_MU,
                OSD_Label_InputInfoLineIn_MU,
            };

            if (latestCommonInformation.InputsInformation != null)
            {
                // Only pure audio inputs are shown; their PortIndex selects microphone at 0 and
                // line in at 1.
                foreach (var input in latestCommonInformation.InputsInformation.Where(c => c.AVSupport == AVCombination.AUDIO))
                {
                    string value = StringHelper.LoadString("Disconnected");

                    // No VIDEO AVCombination yet on receiver input
                    if (input.IsConnected)
                    {
                        value = StringHelper.LoadString("AudioConnected");
                    }

                    // As with outputs, the input's PortIndex is the array position, so only values
                    // 0 and 1 have a label.
                    inputInfoLabels[input.PortIndex].Text = value;

                    this.SetAudioControlsSensitivity(input);
                }
            }

            var audioControlInformationLabels = new List<Label>() { OSD_Label_MicrophoneGain, OSD_Label_LineInGain, OSD_Label_HeadphoneVolume, OSD_Label_LineOutVolume };
            // All four audio level labels get the width request of the widest one.
            var maxWidth = GtkHelper.GetMaxWidth(audioControlInformationLabels);

            foreach (var audioControlInformationLabel in audioControlInformationLabels)
            {
                audioControlInformationLabel.WidthRequest = maxWidth;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Reads the output id name stored in column 0 of the first selected physical layout icon
        /// and parses it into RxDisplayOutputId; returns false when no icon can be read.
        /// </summary>
        private bool TryGetRxDisplayOutputIdFromPhysicalLayoutSelection(out RxDisplayOutputId rxDisplayOutputId)
        {
            var selectedItem = OSD_IconView_PhysicalLayoutPreview.SelectedItems.FirstOrDefault();
            rxDisplayOutputId = RxDisplayOutputId.ALL;

            TreeIter treeIter = default(TreeIter);
            // A null model counts as no selection, and rxDisplayOutputId keeps ALL on that path.
            if (OSD_IconView_PhysicalLayoutPreview.Model?.GetIter(out treeIter, selectedItem) ?? false)
            {
                // Only a string value in column 0 is parsed; any other value leaves the result
                // false and the id ALL.
                if ((OSD_IconView_PhysicalLayoutPreview.Model?.GetValue(treeIter, 0) ?? null) is string str)
                {
                    // Enum.TryParse accepts member names and numeric strings, and on failure it
                    // writes the enum's default value into rxDisplayOutputId in place of ALL.
                    return Enum.TryParse<RxDisplayOutputId>(str, out rxDisplayOutputId);
                }
            }

            return false;
        }
        #endregion
    }
}
