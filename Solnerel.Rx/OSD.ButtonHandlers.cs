/*
 * Event handlers and helpers for the on-screen display window. Button, slider and check-box
 * handlers read the current selection through GetSelectedItem, push changes into Receiver and its
 * view models, and confirm risky actions with modal dialogs whose Run blocks until the user
 * answers. The tiling and aggregation editors share one transmitter tree view, so
 * AttachEventsForDragDrop switches its drag handlers according to which editor is visible, using
 * two flags to avoid double subscription. The internalUpdate flag lets programmatic check-box
 * changes pass without prompting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using AppAndDevice;
using Solnerel.Types;
using Gtk;
using Pango;
using Utilities.Device;
using Window = Gtk.Window;

namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        #region Instance methods

        /// <summary>
        /// Runs on the main thread through UIManager because it changes combo box models. Blank
        /// names are skipped. Output names are removed from both the headphone and line-out boxes,
        /// and input names from the backchannel destination box. Any box left with blank active
        /// text, including the backchannel box that this method does not edit, falls back to index
        /// 0.
        /// </summary>
        internal void UnpopulateAudioCombobox(List<string> outputEntries, List<string> inputEntries)
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                foreach (var s in outputEntries.Where(e => !string.IsNullOrWhiteSpace(e)))
                {
                    if (OSD_Combobox_Headphone.Model.DoesIterExist(s))
                    {
                        OSD_Combobox_Headphone.Remove(OSD_Combobox_Headphone.Model.GetIterPosition(s));
                    }

                    if (OSD_Combobox_Lineout.Model.DoesIterExist(s))
                    {
                        OSD_Combobox_Lineout.Remove(OSD_Combobox_Lineout.Model.GetIterPosition(s));
                    }
                }

                foreach (var s in inputEntries.Where(e => !string.IsNullOrWhiteSpace(e)))
                {
                    if (OSD_Combobox_BackchannelDestination.Model.DoesIterExist(s))
                    {
                        OSD_Combobox_BackchannelDestination.Remove(OSD_Combobox_BackchannelDestination.Model.GetIterPosition(s));
                    }
                }

                if (string.IsNullOrWhiteSpace(OSD_Combobox_Headphone.ActiveText))
                {
                    OSD_Combobox_Headphone.Active = 0;
                }

                if (string.IsNullOrWhiteSpace(OSD_Combobox_Lineout.ActiveText))
                {
                    OSD_Combobox_Lineout.Active = 0;
                }

                if (string.IsNullOrWhiteSpace(OSD_Combobox_BackchannelDestination.ActiveText))
                {
                    OSD_Combobox_BackchannelDestination.Active = 0;
                }

                if (string.IsNullOrWhiteSpace(OSD_Combobox_Backchannel.ActiveText))
                {
                    OSD_Combobox_Backchannel.Active = 0;
                }
            });
        }

        /// <summary>
        /// Hiding is delegated to Receiver; the window itself is not destroyed here.
        /// </summary>
        internal void OnCloseButtonClicked(object sender, EventArgs e)
        {
            Receiver.HideOSD();
        }

        /// <summary>
        /// Builds a single-selection list of USB devices inside a modal dialog. The OK button
        /// starts insensitive, and OnTreeViewUsbSelectionChanged is wired to the selection to
        /// record the user's choice in logRetrievalSelection.
        /// </summary>
        protected void OnGetLogsClicked(object sender, EventArgs e)
        {
            var cellRenderer = new CellRendererText
            {
                Alignment = Pango.Alignment.Left,
                Ellipsize = EllipsizeMode.End,
                WidthChars = 40 + OffSetColWidth,
            };

            var listStore = new ListStore(typeof(USBDeviceInfo));
            var treeView = new TreeView(listStore);
            treeView.Selection.Changed += OnTreeViewUsbSelectionChanged;
            treeView.Selection.Mode = SelectionMode.Single;
            treeView.AppendColumn(StringHelper.LoadString("GetLogs_ListTitle"), cellRenderer, new CellLayoutDataFunc(RenderUsbName));

            // When UpdateListStore returns true, the "no USB found" text is shown; otherwise the
            // user is asked to pick a device.
            string text = UpdateListStore(listStore)
                              ? string.Format(StringHelper.LoadString("GetLogs_NoUsbFoundFormat"), Environment.NewLine)
                              : string.Format(StringHelper.LoadString("GetLogs_UsbSelectionFormat"), Environment.NewLine);

            logRetrievalDialog = new MessageAndWidgetDialog(this, StringHelper.LoadString("GetLogs_DialogTitle"), text, treeView, ButtonsType.OkCancel);
            logRetrievalDialog.OkButton.Sensitive = false;
            logRetrievalDialog.Run();

            // Continues only when OK was pressed and a device was chosen. The logs button is
            // disabled and a fresh USBDeviceInfo is built from the selection's fields before it is
            // handed to the USB controller.
            if (logRetrievalDialog.ResponseType == ResponseType.Ok && logRetrievalSelection != null)
            {
                OSD_Button_Logs.Sensitive = false;
                Receiver.UsbController.ForceUsbToOSD(new USBDeviceInfo(logRetrievalSelection.BusID, logRetrievalSelection.SerialNumber, logRetrievalSelection.VendorName, logRetrievalSelection.ProductName, logRetrievalSelection.DeviceID, logRetrievalSelection.Type, logRetrievalSelection.Class), true);
            }

            // Both dialog fields are cleared on every exit path, so the next click starts with no
            // leftover selection.
            logRetrievalSelection = null;
            logRetrievalDialog = null;
        }

        /// <summary>
        /// The visible scrolled window decides which editor the Apply button acts on: tiling when
        /// the tiling view is shown, aggregation otherwise.
        /// </summary>
        protected void OnApplyButtonClicked(object sender, EventArgs e)
        {
            if (OSD_GtkScrolledWindow_Tiling.Visible)
            {
                ApplyTiling();
            }
            else
            {
                ApplyAggregation();
            }
        }

        /// <summary>
        /// Asks for confirmation with a stronger warning when an item is being edited. On Yes, only
        /// the table for the visible editor is reset, and the drag handlers are reattached to match
        /// that editor.
        /// </summary>
        protected void OnCancelButtonClicked(object sender, EventArgs e)
        {
            string cancelDescription = StringHelper.LoadString("Aggregation_Cancel_Description");
            if (editingConnectableItem != null)
            {
                cancelDescription = StringHelper.LoadString("Aggregation_Cancel_DescriptionDuringEdition");
            }

            MessageDialog message = new MessageDialog(this, StringHelper.LoadString("Aggregation_Cancel_Title"), cancelDescription, null, MessageType.Warning, ButtonsType.YesNo);

            message.Run();
            if (message.ResponseType == ResponseType.Yes)
            {
                if (OSD_GtkScrolledWindow_Tiling.Visible)
                {
                    ResetTilingTable();
                }
                else
                {
                    ResetAggregationTable();
                }

                AttachEventsForDragDrop();
            }
        }

        /// <summary>
        /// Maps the slider by its widget name to one view-model property. The double value is
        /// truncated by the cast (for example, 42.7 becomes 42), and names not listed are ignored.
        /// The sender is expected to be an HScale.
        /// </summary>
        protected void OnHScaleValueChanged(object sender, EventArgs e)
        {
            var widget = sender as HScale;
            int sliderValue = (int)widget.Value;

            switch (widget.Name)
            {
                case "OSD_HScale_HeadphoneVolume":
                    Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneVolume = sliderValue;
                    break;

                case "OSD_HScale_LineOutVolume":
                    Receiver.OSDViewModel.LocalSettingsViewModel.LineOutVolume = sliderValue;
                    break;

                case "OSD_HScale_LineInGain":
                    Receiver.OSDViewModel.LocalSettingsViewModel.LineInGain = sliderValue;
                    break;

                case "OSD_HScale_MicrophoneGain":
                    Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneGain = sliderValue;
                    break;
            }
        }

        /// <summary>
        /// Each case flips the stored mute flag and then redraws the button image from the new
        /// value, so the icon always follows the view model rather than the previous icon.
        /// </summary>
        protected void OnMuteButtonClicked(object sender, EventArgs e)
        {
            var widget = sender as Button;

            switch (widget.Name)
            {
                case "OSD_Button_MuteHeadphone":
                    Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneMute = !Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneMute;
                    ChangeImageMuteButton(Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneMute, widget);
                    break;

                case "OSD_Button_MuteLineOut":
                    Receiver.OSDViewModel.LocalSettingsViewModel.LineOutMute = !Receiver.OSDViewModel.LocalSettingsViewModel.LineOutMute;
                    ChangeImageMuteButton(Receiver.OSDViewModel.LocalSettingsViewModel.LineOutMute, widget);
                    break;

                case "OSD_Button_MuteLineIn":
                    Receiver.OSDViewModel.LocalSettingsViewModel.LineInMute = !Receiver.OSDViewModel.LocalSettingsViewModel.LineInMute;
                    ChangeImageMuteButton(Receiver.OSDViewModel.LocalSettingsViewModel.LineInMute, widget);
                    break;

                case "OSD_Button_MuteMicrophone":
                    Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneMute = !Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneMute;
                    ChangeImageMuteButton(Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneMute, widget);
                    break;
            }
        }

        /// <summary>
        /// Chooses which transmitters to wake, checked in this order: a single selected
        /// transmitter, then every transmitter of a selected aggregation, then a null identifier
        /// when point-to-point mode is on. Each identifier is looked up among known units. Only
        /// units found there are woken; the others are logged as having no known MAC address.
        /// </summary>
        protected void OnAttemptWakeupButtonClicked(object sender, EventArgs e)
        {
            GetSelectedItem(out IConnectableItem _, out ListStoreItemInfo infoItem, out ListStoreItemDetails detailsItem, out ListStoreItemSettings _, out ListStoreItemStreams _, out ListStoreItemNetworkInformation _);

            List<string> transmittersToWakeUp = new List<string>();
            if (infoItem is ListStoreItemInfoTransmitter txInfoItem)
            {
                transmittersToWakeUp.Add(txInfoItem.Uuid);
            }
            else if (detailsItem is ListStoreItemDetailsAggregation aggregationDetailsItem)
            {
                transmittersToWakeUp.AddRange(aggregationDetailsItem.TransmittersItemByUuid.Values.Select(i => i.Info.Uuid));
            }
            else if (Receiver.IsPointToPointModeEnabled)
            {
                transmittersToWakeUp.Add(null);
            }

            foreach (var uuid in transmittersToWakeUp)
            {
                if (Receiver.TransmitterMonitor.TryGetKnownUnit(uuid, out var info))
                {
                    var item = new ListStoreItemInfoTransmitter(info);
                    AttemptWakeOnLan(item);
                }
                else
                {
                    MainWindow.Log.Error($"Impossible to wake transmitter {uuid} - its MAC address is unknown.");
                }
            }
        }

        /// <summary>
        /// The handler is async void because Gtk event signatures return void.
        /// ConfigureAwait(false) lets the continuation resume off the UI thread, and no UI work
        /// follows the await.
        /// </summary>
        protected async void OnScanNetworkButtonClicked(object sender, EventArgs e)
        {
            await StartNetworkScanAsync().ConfigureAwait(false);
        }

        protected void OnCancelScanNetworkButtonClicked(object sender, EventArgs e)
        {
            CancelNetworkScan();
        }

        /// <summary>
        /// Focus moves to the transmitter list before disconnecting, and the selection buttons are
        /// refreshed afterwards to match the new connection state.
        /// </summary>
        protected void OnDisconnectButtonClicked(object sender, EventArgs e)
        {
            OSD_Treeview_TxList.GrabFocus();
            Receiver.ConnectionsController.Disconnect(false);
            UpdateSelectionButton();
        }

        /// <summary>
        /// Calling UpdateDynamicStreamId with no argument is the disconnect path for dynamic
        /// streams, mirroring the connect handler below, which passes a stream id.
        /// </summary>
        protected void OnDisconnectDynamicButtonClicked(object sender, EventArgs e)
        {
            OSD_Iconview_Streams.GrabFocus();
            UpdateDynamicStreamId();
            UpdateStreamSelectionButton();
        }

        /// <summary>
        /// Only the first selected icon is used. The stream id is read from its StreamId column,
        /// and nothing happens when the iterator is invalid or the cell holds no StreamId.
        /// </summary>
        protected void OnConnectDynamicButtonClicked(object sender, EventArgs e)
        {
            if (OSD_Iconview_Streams.SelectedItems.Length != 0)
            {
                var path = OSD_Iconview_Streams.SelectedItems[0];
                var model = OSD_Iconview_Streams.Model;
                if (model.GetIter(out var iter, path))
                {
                    if (model.GetValue(iter, (int)StreamsListStoreColumnIndex.StreamId) is StreamId streamId)
                    {
                        UpdateDynamicStreamId(streamId);
                        OSD_Iconview_Streams.GrabFocus();
                        UpdateStreamSelectionButton();
                    }
                }
            }
        }

        /// <summary>
        /// Connect, disconnect and close are disabled, and the authentication and language controls
        /// are updated before Receiver logs the user out.
        /// </summary>
        protected void OnLogoutButtonClicked(object sender, EventArgs e)
        {
            OSD_Button_Connect.Sensitive = false;
            OSD_Button_Disconnect.Sensitive = false;
            OSD_Button_Close.Sensitive = false;

            UpdateAuthenticationControls();
            UpdateLanguageControls();

            Receiver.LogoutUser(true);
        }

        /// <summary>
        /// Reads the selected transmitter for the prompt text and reboot target. The
        /// null-conditional accesses keep the prompt and reboot call from throwing when no
        /// transmitter is selected.
        /// </summary>
        protected void OnPointToPointRebootTxButtonClicked(object sender, EventArgs e)
        {
            GetSelectedItem(out IConnectableItem _, out ListStoreItemInfo infoItem, out ListStoreItemDetails _, out ListStoreItemSettings _, out ListStoreItemStreams _, out ListStoreItemNetworkInformation _);
            var txInfo = infoItem as ListStoreItemInfoTransmitter;

            if (!Receiver.IsPointToPointModeEnabled)
            {
                MainWindow.Log.Error("[MainWindow] Point to point mode is disabled, unable to reboot Tx");
            }

            if (txInfo == null)
            {
                MainWindow.Log.Error("[MainWindow] No transmitter information");
            }

            var text = string.Format(StringHelper.LoadString("RebootPrompt_Format"), txInfo?.Name);
            MessageDialog confirm = new MessageDialog(this, StringHelper.LoadString("RebootTransmitter_Title"), text, null, MessageType.Question, ButtonsType.OkCancel);
            confirm.Run();
            if (confirm.ResponseType == ResponseType.Ok)
            {
                // Reboot transmitter
                Receiver.RebootConnectedTxInPointToPoint(txInfo?.Uuid);
            }
        }

        /// <summary>
        /// The prompt names the receiver by its friendly name when one is set; otherwise it uses
        /// the serial number from the latest common information. On OK, an external reboot
        /// executable is run with no arguments.
        /// </summary>
        protected void OnPointToPointRebootRxButtonClicked(object sender, EventArgs e)
        {
            var serialNumber = LatestCommonSettings.FriendlyName;

            var text = string.Format(StringHelper.LoadString("RebootPrompt_Format"), string.IsNullOrEmpty(serialNumber) ? latestCommonInformation.SerialNumber : serialNumber);
            MessageDialog confirm = new MessageDialog(this, StringHelper.LoadString("RebootReceiver_Title"), text, null, MessageType.Question, ButtonsType.OkCancel);
            confirm.Run();
            if (confirm.ResponseType == ResponseType.Ok)
            {
                // Reboot receiver
                DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty);
            }
        }

        protected override void OnDestroyed()
        {
            base.OnDestroyed();
        }

        /// <summary>
        /// Programmatic check-box updates set internalUpdate, and the handler returns early so they
        /// do not trigger the confirmation. The confirmation dialog is shown before anything is
        /// applied.
        /// </summary>
        protected void OnCheckButtonEnableNetworkBondingClicked(object sender, EventArgs e)
        {
            if (internalUpdate)
            {
                return;
            }

            var extendedText = StringHelper.LoadString("RebootIfApplied_Prompt");
            MessageDialog confirm = new MessageDialog(this, StringHelper.LoadString("NetworkBonding_Enable_Title"), extendedText, Receiver.GetHowToEnableDisableNetworkRedundancyDetails(OSD_Checkbutton_EnableNetworkBonding.Active), MessageType.Question, ButtonsType.OkCancel);
            confirm.Run();
            // Works on a deep clone so the latest settings are untouched until the change is
            // applied. The old bonding value is captured before any edit.
            var clone = LatestCommonSettings.DeepClone() as CommonSettings;
            var previousValueForRxBonding = clone.EnableNetworkBonding;
            // On cancel, the clone still holds the old value, and passing it to
            // UpdateMainWindowInterface puts the check box back to its previous state.
            if (confirm.ResponseType != ResponseType.Ok)
            {
                // Restore the previous state
                clone.EnableNetworkBonding = previousValueForRxBonding;
                UpdateMainWindowInterface(clone);
                return;
            }

            GetSelectedItem(out IConnectableItem _, out ListStoreItemInfo infoItem, out var detailsItem, out var settingsItem, out _, out var networkInfoItem);
            var txInfo = infoItem as ListStoreItemInfoTransmitter;
            var txSettings = settingsItem as ListStoreItemSettingsTransmitter;

            clone.EnableNetworkBonding = OSD_Checkbutton_EnableNetworkBonding.Active;
            // The transmitter side counts as changed only when transmitter settings are selected
            // and their bonding state differs from the check box. With no transmitter selected,
            // the flag stays false.
            var mirrorSettingsChanged = false;
            if (txSettings != null)
            {
                mirrorSettingsChanged = txSettings.IsBondingEnabled != OSD_Checkbutton_EnableNetworkBonding.Active;
            }

            var errorText = StringHelper.LoadString("NetworkBonding_Error_Text");
            var text = StringHelper.LoadString("NetworkBonding_Enable_Title");
            // When applying fails, the UI is refreshed from the clone with the old value, which
            // undoes the user's click.
            if (!AttemptToApplyMirrorSettings(clone, text, errorText, txInfo?.Uuid, mirrorSettingsChanged))
            {
                // Restore the previous state
                clone.EnableNetworkBonding = previousValueForRxBonding;
                UpdateMainWindowInterface(clone);
            }
        }
        /// <summary>
        /// Like the bonding handler, this returns early for programmatic updates. Without a
        /// selected transmitter and its settings, the controls are refreshed from stored state,
        /// which reverts the click.
        /// </summary>
        protected void OnCheckButtonEnableAdvancedDisplayModesClicked(object sender, EventArgs e)
        {
            if (internalUpdate)
            {
                return;
            }

            GetSelectedItem(out IConnectableItem _, out ListStoreItemInfo infoItem, out ListStoreItemDetails _, out ListStoreItemSettings settingsItem, out ListStoreItemStreams _, out ListStoreItemNetworkInformation _);
            var txInfo = infoItem as ListStoreItemInfoTransmitter;
            var txSettings = settingsItem as ListStoreItemSettingsTransmitter;

            if (txInfo == null || txSettings == null)
            {
                UpdateTxSettingsControls();
                return;
            }

            // Acts only when the check box differs from the transmitter's current setting.
            // updateAdvancedDisplayModeInProgress is raised around the update call and cleared
            // afterwards on both success and failure.
            if (txSettings.IsAdvancedDisplayModesEnabled != OSD_Checkbutton_EnableAdvancedDisplayModes.Active)
            {
                updateAdvancedDisplayModeInProgress = true;
                var extendedText = StringHelper.LoadString("RebootIfApplied_Prompt");
                AggregateResult result = Receiver.UpdateAdvancedDisplayModesState(txInfo.Uuid, OSD_Checkbutton_EnableAdvancedDisplayModes.Active);
                // On failure, the error is logged, the details are shown in a modal dialog, and
                // the controls are refreshed so the check box matches the unchanged transmitter
                // setting.
                if (!result.IsSuccess)
                {
                    var text = StringHelper.LoadString("AdvancedDisplayModes_Error_Text");

                    MainWindow.Log.Error(result);
                    MessageDialog message = new MessageDialog(this, StringHelper.LoadString("AdvancedDisplayModes_Update_Title"), text, result.Details, MessageType.Error, ButtonsType.Ok);
                    message.Run();

                    // Restore the previous state
                    UpdateTxSettingsControls();
                }

                updateAdvancedDisplayModeInProgress = false;
            }
        }

        /// <summary>
        /// Every common-settings progress event redraws the window from the settings it carries.
        /// </summary>
        protected override void CommonSettingsChangedProgressHandler(EventArgs<CommonSettings> e)
        {
            UpdateMainWindowInterface(e.Value);
        }

        /// <summary>
        /// isDigitizerIdentificationDialogShown is set to 1 for the whole handler through
        /// Interlocked, so other threads can read it atomically. It is set back to 0 after the
        /// blocking Run returns or when there is nothing to show.
        /// </summary>
        protected void OnOSDButtonDigitizerIdentificationDialogClicked(object sender, EventArgs e)
        {
            Interlocked.Exchange(ref isDigitizerIdentificationDialogShown, 1);
            // Only outputs that are connected and have display enabled are offered. With none, no
            // dialog opens.
            var outputPorts = latestCommonInformation.OutputsInformation.Where(i => i.IsConnected && i.Video.IsDisplayEnabled).Select(i => i.PortIndex).ToList();
            if (outputPorts.Any())
            {
                new DigitizerIdentificationDialog(this, outputPorts).Run();
            }
            Interlocked.Exchange(ref isDigitizerIdentificationDialogShown, 0);
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Adds two orientations in degrees and subtracts 360 once. When both inputs are below 360,
        /// the sum stays below 720, so one subtraction keeps the result in 0 to 359. Example: 270 +
        /// 180 = 450, which becomes 90.
        /// </summary>
        private static MonitorOrientation ComputeNewOrientation(MonitorOrientation currentOrientation, MonitorOrientation orientationOffset)
        {
            var orientation = (int)currentOrientation + (int)orientationOffset;
            if (orientation >= 360)
            {
                orientation -= 360;
            }
            
            return (MonitorOrientation)orientation;
        }

        /// <summary>
        /// DispOut1 to DispOut4 map to columns 1 to 4. Any other value returns -1, which callers
        /// must treat as "no column".
        /// </summary>
        private static int RxDisplayOutputIdToColumnIndex(RxDisplayOutputId outputId)
        {
            switch (outputId)
            {
                case RxDisplayOutputId.DispOut1:
                    return 1;
                case RxDisplayOutputId.DispOut2:
                    return 2;
                case RxDisplayOutputId.DispOut3:
                    return 3;
                case RxDisplayOutputId.DispOut4:
                    return 4;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Shows at most one of the two cross images. Prelight shows only the highlighted cross and
        /// Normal only the plain one. Hide, and any value not listed, hides both because both flags
        /// stay false.
        /// </summary>
        private static void ChangeImageClearCrossVisibility(Image crossImage, Image prelightCrossImage, ImageClearCrossState imageClearCrossState)
        {
            bool showCross = false, showPrelightCross = false;
            switch (imageClearCrossState)
            {
                case ImageClearCrossState.Prelight:
                    showCross = false;
                    showPrelightCross = true;
                    break;

                case ImageClearCrossState.Normal:
                    showCross = true;
                    showPrelightCross = false;
                    break;

                case ImageClearCrossState.Hide:
                    break;
            }

            if (showCross)
            {
                crossImage.Show();
            }
            else
            {
                crossImage.Hide();
            }

            if (showPrelightCross)
            {
                prelightCrossImage.Show();
            }
            else
            {
                prelightCrossImage.Hide();
            }
        }

        /// <summary>
        /// The hit test uses strict inequalities, so the image's edge pixels count as outside. With
        /// X = 10 and width 16, only positions 11 to 25 match horizontally. A release on the cross
        /// clears the search text; anywhere else, the highlighted cross is shown.
        /// </summary>
        private static void OnClearCrossReleased(int positionX, int positionY, Entry searchEntry, Image crossImage, Image prelightCrossImage)
        {
            int crossImageX = crossImage.Allocation.X;
            int crossImageY = crossImage.Allocation.Y;
            int crossImageWidth = crossImage.Allocation.Width;
            int crossImageHeight = crossImage.Allocation.Height;

            bool userClickOnCrossImage = (crossImageX < positionX) && (positionX < crossImageX + crossImageWidth) && (crossImageY < positionY) && (positionY < crossImageY + crossImageHeight);

            if (userClickOnCrossImage)
            {
                searchEntry.Text = string.Empty;
            }
            else
            {
                ChangeImageClearCrossVisibility(crossImage, prelightCrossImage, ImageClearCrossState.Prelight);
            }
        }

        /// <summary>
        /// Checks before applying: an empty aggregation is rejected first, then any layout with
        /// fewer than two non-null streamed inputs. Each rejection shows an error dialog and
        /// returns without changing anything.
        /// </summary>
        private void ApplyTiling()
        {
            int dispIdToBreak;
            List<DragDropMainWindow.StreamedVideoInputContext> aggregation;

            if (dragDropMainWindowTiling.IsAggregationEmpty)
            {
                string extendedText = Environment.NewLine + Environment.NewLine + StringHelper.LoadString("Aggregation_InvalidConfiguration_NoStreams");
                var message = new MessageDialog(this, StringHelper.LoadString("Tiling_ApplyConfiguration_Title"), StringHelper.LoadString("Tiling_UnableToApplyConfiguration_Description") + extendedText, null, MessageType.Error, ButtonsType.Ok);
                message.Run();
                return;
            }

            var tiledAggregation = dragDropMainWindowTiling.GetAggregation(out dispIdToBreak);
            var streamedVideosInputs = tiledAggregation.Count(c => c != null);
            if (streamedVideosInputs < 2)
            {
                string extendedText = Environment.NewLine + Environment.NewLine + StringHelper.LoadString("Tiling_InvalidConfiguration_NotEnoughStreams");
                var message = new MessageDialog(this, StringHelper.LoadString("Tiling_ApplyConfiguration_Title"), StringHelper.LoadString("Tiling_UnableToApplyConfiguration_Description") + extendedText, null, MessageType.Error, ButtonsType.Ok);
                message.Run();
                return;
            }

            // The streamed-inputs notification is unregistered before the aggregation is read
            // again, so the list passed on cannot be changed by that notification. Null slots
            // become StreamId.Unused so the tiled monitor keeps its slot positions.
            dragDropMainWindowTiling.UnregisterStreamedInputsChanged();
            aggregation = dragDropMainWindowTiling.GetAggregation(out dispIdToBreak);
            dragDropMainWindowAggregation.SetTiledMonitor(dispIdToBreak, aggregation.Select(c => c?.StreamId ?? StreamId.Unused));
            // After the tiling is handed to the aggregation editor, the tiling table is reset and
            // the drag handlers are rebound for whichever view is visible.
            ResetTilingTable();
            AttachEventsForDragDrop();
        }

        /// <summary>
        /// Keeps the transmitter list's drag handlers bound to the visible editor. Each flag
        /// records whether that editor's three handlers are currently subscribed, so repeated calls
        /// neither add duplicates nor remove handlers that were never added.
        /// </summary>
        private void AttachEventsForDragDrop()
        {
            if (OSD_GtkScrolledWindow_Tiling.Visible)
            {
                // In point-to-point mode, aggregation handlers are neither detached here nor
                // attached below, so that mode never gains them through this method.
                if (eventForDrapDropAttachedToAggregation && !Receiver.IsPointToPointModeEnabled)
                {
                    OSD_Treeview_TxList.DragBegin -= dragDropMainWindowAggregation.OnDragBegin;
                    OSD_Treeview_TxList.DragDataGet -= dragDropMainWindowAggregation.OnDragDataGet;
                    OSD_Treeview_TxList.DragFailed -= dragDropMainWindowAggregation.OnDragFailed;
                    eventForDrapDropAttachedToAggregation = false;
                }

                if (!eventForDrapDropAttachedToTiling)
                {
                    OSD_Treeview_TxList.DragBegin += dragDropMainWindowTiling.OnDragBegin;
                    OSD_Treeview_TxList.DragDataGet += dragDropMainWindowTiling.OnDragDataGet;
                    OSD_Treeview_TxList.DragFailed += dragDropMainWindowTiling.OnDragFailed;
                    eventForDrapDropAttachedToTiling = true;
                }
                return;
            }

            // The aggregation view is visible, so the tiling handlers are removed first. This
            // keeps the tiling and aggregation handlers from being subscribed at the same time.
            if (eventForDrapDropAttachedToTiling)
            {
                OSD_Treeview_TxList.DragBegin -= dragDropMainWindowTiling.OnDragBegin;
                OSD_Treeview_TxList.DragDataGet -= dragDropMainWindowTiling.OnDragDataGet;
                OSD_Treeview_TxList.DragFailed -= dragDropMainWindowTiling.OnDragFailed;
                eventForDrapDropAttachedToTiling = false;
            }

            if (!eventForDrapDropAttachedToAggregation && !Receiver.IsPointToPointModeEnabled)
            {
                OSD_Treeview_TxList.DragBegin += dragDropMainWindowAggregation.OnDragBegin;
                OSD_Treeview_TxList.DragDataGet += dragDropMainWindowAggregation.OnDragDataGet;
                OSD_Treeview_TxList.DragFailed += dragDropMainWindowAggregation.OnDragFailed;
                eventForDrapDropAttachedToAggregation = true;
            }
        }

        #endregion
    }
}
