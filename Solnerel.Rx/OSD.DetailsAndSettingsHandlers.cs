/*
 * Gathers the receiver's on-screen display handlers for the selected device's details and for
 * settings edits. Tree view selection helpers read the model columns of the selected row, and in
 * point-to-point mode they first move the selection onto the second row. The details and state
 * routines rebuild widgets from what they find there. Settings handlers deep-clone the latest
 * receiver or common settings, change one field from the control, and push the clone through
 * Receiver or AttemptToApplyMirrorSettings. On failure they show an error, or redraw the window
 * from stored settings so the control shows the stored value again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using Solnerel.Device;
using KVMClient;
using Gtk;

namespace Solnerel.Rx
{
    public partial class OSD: MainWindow
    {
        #region Core Routines

        /// <summary>
        /// Builds five parallel widget lists, where index i in every list belongs to video input i
        /// + 1. Each list starts with inputs 1 and 2, and a quad device appends inputs 3 and 4. So
        /// callers get either two or four entries per list, and they can index all five lists with
        /// the same counter. The quad row is shown or hidden here too, so this must run before that
        /// row's visibility is relied on.
        /// </summary>
        private (List<Box> OSD_VBoxes_AggregationInfoVideoIn, List<Image> OSD_Images_AggregationInfoVideoInLockTooltips, List<Label> OSD_Labels_AggregationInfoVideoInTitles_MU, List<Label> OSD_Labels_AggregationInfoVideoInStatuses_MU, List<Label> OSD_Labels_AggregationInfoStreamStatuses_MU)
            InitializeVideoControlsCollection(DetailedDeviceType deviceType)
        {
            // Only the starting capacity of each list comes from this count. The number of entries
            // is still fixed by the quad branch below.
            int currentVideoIOsCount = deviceType.VideoIOCount();
            List<Box> ui_OSD_VBoxes_AggregationInfoVideoIn = new List<Box>(currentVideoIOsCount)
            {
                this.OSD_VBox_AggregationInfoVideoIn1,
                this.OSD_HBox_AggregationInfoVideoIn2
            };

            var ui_OSD_Images_AggregationInfoVideoInLockTooltips = new List<Image>(currentVideoIOsCount)
            {
                this.OSD_Image_AggregationInfoVideoIn1LockTooltip,
                this.OSD_Image_AggregationInfoVideoIn2LockTooltip
            };

            var ui_OSD_Labels_AggregationInfoVideoInTitles_MU = new List<Label>(currentVideoIOsCount)
            {
                this.OSD_Label_AggregationInfoVideoIn1Title_MU,
                this.OSD_Label_AggregationInfoVideoIn2Title_MU
            };

            var ui_OSD_Labels_AggregationInfoVideoInStatuses_MU = new List<Label>(currentVideoIOsCount)
            {
                this.OSD_Label_AggregationInfoVideoIn1Status_MU,
                this.OSD_Label_AggregationInfoVideoIn2Status_MU
            };

            var ui_OSD_Labels_AggregationInfoStreamStatuses_MU = new List<Label>(currentVideoIOsCount)
            {
                this.OSD_Label_AggregationInfoVideoStream1Status_MU,
                this.OSD_Label_AggregationInfoVideoStream2Status_MU
            };

            // A quad device gets four entries in each list (for example the titles for inputs 1 to
            // 4), and any other device gets two. The quad container is hidden in the non-quad
            // case, so its widgets for inputs 3 and 4 stay out of view.
            if (deviceType.IsQuad())
            {
                this.OSD_HBox_AggregationQuad.Show();
                ui_OSD_VBoxes_AggregationInfoVideoIn.Add(this.OSD_HBox_AggregationInfoVideoIn3);
                ui_OSD_VBoxes_AggregationInfoVideoIn.Add(this.OSD_HBox_AggregationInfoVideoIn4);
                ui_OSD_Images_AggregationInfoVideoInLockTooltips.Add(this.OSD_Image_AggregationInfoVideoIn3LockTooltip);
                ui_OSD_Images_AggregationInfoVideoInLockTooltips.Add(this.OSD_Image_AggregationInfoVideoIn4LockTooltip);
                ui_OSD_Labels_AggregationInfoVideoInTitles_MU.Add(this.OSD_Label_AggregationInfoVideoIn3Title_MU);
                ui_OSD_Labels_AggregationInfoVideoInTitles_MU.Add(this.OSD_Label_AggregationInfoVideoIn4Title_MU);
                ui_OSD_Labels_AggregationInfoVideoInStatuses_MU.Add(this.OSD_Label_AggregationInfoVideoIn3Status_MU);
                ui_OSD_Labels_AggregationInfoVideoInStatuses_MU.Add(this.OSD_Label_AggregationInfoVideoIn4Status_MU);
                ui_OSD_Labels_AggregationInfoStreamStatuses_MU.Add(this.OSD_Label_AggregationInfoVideoStream3Status_MU);
                ui_OSD_Labels_AggregationInfoStreamStatuses_MU.Add(this.OSD_Label_AggregationInfoVideoStream4Status_MU);
            }
            else this.OSD_HBox_AggregationQuad.Hide();

            // The tuple element names match the method's declared return names, so callers can
            // deconstruct them by position or by name.
            return (ui_OSD_VBoxes_AggregationInfoVideoIn,
                    ui_OSD_Images_AggregationInfoVideoInLockTooltips,
                    ui_OSD_Labels_AggregationInfoVideoInTitles_MU,
                    ui_OSD_Labels_AggregationInfoVideoInStatuses_MU,
                    ui_OSD_Labels_AggregationInfoStreamStatuses_MU);
        }

        /// <summary>
        /// Fills the aggregation details expander only when the details object is a transmitter's.
        /// Any other type, or null, fails the as-cast and hides the whole expander instead.
        /// </summary>
        private void UpdateDetailsTx(ListStoreItemDetails itemDetails) {
            ListStoreItemDetailsTransmitter itemDetailsTx = itemDetails as ListStoreItemDetailsTransmitter;
            if (itemDetailsTx != null) {
                // N1 gives one decimal digit with the current culture's separators, so 45.678 is
                // shown as "45.7°C".
                this.OSD_Label_AggregationInfoTemperature.Text  = $"{itemDetailsTx.HighestTemperature:N1}°C"; 
                this.OSD_Label_AggregationInfoModelNumber.Text      = itemDetailsTx.ProductName;
                this.OSD_Label_AggregationInfoFirmwareVersion.Text  = itemDetailsTx.FirmwareVersion;
                this.OSD_Label_AggregationInfoSerialNumber.Text     = itemDetailsTx.SerialNumber;
                // A plain string inequality against the firmware revision held in
                // latestCommonInformation. Any difference at all shows the warning icon with a
                // cached tooltip, including case or a null on one side.
                if (itemDetailsTx.FirmwareVersion != latestCommonInformation.FirmwareRevision) {
                    this.OSD_Image_AggregationInfoFirmwareVersionMismatch.TooltipText = cachedOSDStrings["FirmwareVersionMismatch"];
                    this.OSD_Image_AggregationInfoFirmwareVersionMismatch.Show();
                } else {
                    // The tooltip is cleared together with the hide, so a stale mismatch message
                    // cannot remain on the hidden icon.
                    this.OSD_Image_AggregationInfoFirmwareVersionMismatch.TooltipText = string.Empty;
                    this.OSD_Image_AggregationInfoFirmwareVersionMismatch.Hide();
                }
                this.OSD_Expander_AggregationDetails.Show();
            } else {
                this.OSD_Expander_AggregationDetails.Hide();
            }
        }

        /// <summary>
        /// Rebuilds the transmitter state panel from scratch on each call. Old rows are destroyed
        /// and the panel and separator are hidden first. They are shown again only when a
        /// transmitter is given outside point-to-point mode, so any other input leaves the panel
        /// empty and hidden while the availability icon is still updated.
        /// </summary>
        private void UpdateDetailsTxStateForAggregation(ListStoreItemInfo listStoreItemInfo)
        {
            foreach (Widget child in this.OSD_VBox_AggregationTxState.Children) child.Destroy();
            this.OSD_VBox_AggregationState.Hide();
            this.OSD_VSeparator_TransmitterStateAggregateInfo.Hide();
            // The using block releases only this wrapper's reference to the pixbuf after
            // assignment. The image widget keeps the pixbuf it was given.
            using (Gdk.Pixbuf availabilityIconPixbuf = SelectAvailabilityIcon(listStoreItemInfo))
                this.OSD_Image_TransmitterState.Pixbuf = availabilityIconPixbuf;

            // The pattern match both tests the type and binds the typed variable that the
            // reflection call below needs.
            if (listStoreItemInfo is ListStoreItemInfoTransmitter listStoreItemInfoTx && !Receiver.IsPointToPointModeEnabled)
            {
                foreach (string propertyName in PropertiesNameUsedInTxState)
                {
                    // Skip the output receiver row if there is no receiver connected
                    if (!listStoreItemInfoTx.IsAReceiverConnected && propertyName == "ConnectedUsername")
                        continue;

                    // Skip the guest connection privilege row if the TX is not connectable
                    if (!listStoreItemInfo.IsConnectable && propertyName == "GuestConstraint")
                        continue;

                    // Reads each listed property by name through reflection. Every entry in
                    // PropertiesNameUsedInTxState must therefore be a public property of
                    // ListStoreItemInfoTransmitter.
                    object propertyValue = typeof(ListStoreItemInfoTransmitter).GetProperty(propertyName).GetValue(listStoreItemInfoTx, null);
                    var rowLabelText = StringHelper.LoadString($"OSD_TxState_{propertyName}");
                    var rowValueText = propertyValue?.ToString() ?? string.Empty;
                    // Key combinations get a readable form. Otherwise the value's ToString result
                    // is used, with two substitutions below.
                    if (propertyValue is KeyCombination keyCombination)
                    {
                        rowValueText = keyCombination.ToFriendlyString();
                    }
                    else
                    {
                        // The guest constraint is parsed back from its ToString text into the
                        // enum, so its localized name can be shown. For example, a value whose
                        // text parses as a GuestConnectionConstraint member is replaced by that
                        // member's loaded string.
                        if (propertyName == nameof(listStoreItemInfoTx.GuestConstraint) && Enum.TryParse(rowValueText, out GuestConnectionConstraint guestConnectionConstraint))
                        {
                            rowValueText =
                                StringHelper.LoadString(guestConnectionConstraint);
                        }
                        else if (rowValueText == "user")
                        {
                            // The literal value "user" from any other property is swapped for the
                            // localized ConnectedUser text.
                            rowValueText = StringHelper.LoadString("ConnectedUser");
                        }
                    }

                    // Each row is Pango markup: a bold caption, a line break, then the value
                    // indented by one space.
                    var markupText = $"<b>{rowLabelText}</b>:{Environment.NewLine} {rowValueText}";
                    this.OSD_VBox_AggregationTxState.PackStart(new Label { UseMarkup = true, Markup = markupText, Xalign = 0 }, true, true, 0);
                }
                this.OSD_VBox_AggregationState.ShowAll();
                // The separator between the state panel and the aggregation info is shown only
                // when that info box is already visible. This way it never stands next to an empty
                // area.
                if (this.OSD_VBox_SelectedAggregationInfo.Visible) this.OSD_VSeparator_TransmitterStateAggregateInfo.Show();
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or when the column does not hold an
        /// IConnectableItem. Like the helper it uses, it can change the selection in point-to-point
        /// mode.
        /// </summary>
        private IConnectableItem GetTreeviewSelectedItem() => GetColumnOfCurrentSelection(ListStoreColumnIndex.IConnectableItem) as IConnectableItem;

        /// <summary>
        /// Reads one column of the selected row, returning null when there is no selection. In
        /// point-to-point mode with no aggregation rows, it first selects the second row. With rows
        /// A, B, C, B becomes selected. With fewer than two rows the selection is left as it was.
        /// </summary>
        private object GetColumnOfCurrentSelection(ListStoreColumnIndex index)
        {
            if (Receiver.IsPointToPointModeEnabled && this.OSD_Treeview_TxList.Model.AggregationItersCount() == 0)
                if (this.OSD_Treeview_TxList.Model.GetIterFirst(out var firstIter))
                    if (this.OSD_Treeview_TxList.Model.IterNext(ref firstIter))
                        this.OSD_Treeview_TxList.Selection.SelectIter(firstIter);

            // The model comes from the selection itself, so the value is read from the model that
            // owns the iterator.
            if (this.OSD_Treeview_TxList.Selection.GetSelected(out ITreeModel treeModel, out var selectedIter))
                return treeModel.GetValue(selectedIter, (int)index);

            return null;
        }

        /// <summary>
        /// Reads all six item columns of the selected row in one pass. Unlike
        /// GetColumnOfCurrentSelection, it never changes the selection. Returns false when nothing
        /// is selected.
        /// </summary>
        private bool GetSelectedItem(out IConnectableItem connectableItem, out ListStoreItemInfo info, out ListStoreItemDetails details, 
            out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation network)
        {
            // Every out value is cleared first, so on a false result, or for a column of another
            // type, callers see null rather than stale data.
            connectableItem     = null;
            info                = null;
            details             = null;
            settings            = null;
            streams             = null;
            network             = null;
            if (this.OSD_Treeview_TxList.Selection.GetSelected(out ITreeModel treeModel, out var selectedIter))
            {
                connectableItem = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.IConnectableItem) as IConnectableItem;
                info            = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfo;
                details         = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.ItemDetails) as ListStoreItemDetails;
                settings        = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.ItemSettings) as ListStoreItemSettings;
                streams         = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.ItemStreams) as ListStoreItemStreams;
                network         = treeModel.GetValue(selectedIter, (int)ListStoreColumnIndex.ItemNetwork) as ListStoreItemNetworkInformation;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the selected row's iterator, or TreeIter.Zero when there is none. Callers must
        /// test for Zero before using the result.
        /// </summary>
        private TreeIter GetTreeviewSelectedTreeIter()
        {
            // In point-to-point mode the second row is always selected before reading, whatever
            // the aggregation row count. GetColumnOfCurrentSelection also checks that count.
            if (Receiver.IsPointToPointModeEnabled)
                if (this.OSD_Treeview_TxList.Model.GetIterFirst(out var firstIter))
                    if (this.OSD_Treeview_TxList.Model.IterNext(ref firstIter))
                        this.OSD_Treeview_TxList.Selection.SelectIter(firstIter);

            if (this.OSD_Treeview_TxList.Selection.GetSelected(out ITreeModel _, out var selectedIter))
                return selectedIter;
            return TreeIter.Zero;
        }

        /// <summary>
        /// Maps the first selected icon view item to the StreamId stored in its row. Returns null
        /// when nothing is selected, when the path no longer resolves to a row, or when the column
        /// holds another type.
        /// </summary>
        private StreamId GetStreamIdSelectedItemInIconView()
        {
            // ElementAtOrDefault yields null for an empty selection, so no index check is needed.
            // Only the first selected item is considered.
            var selectedIterPath = this.OSD_Iconview_Streams.SelectedItems.ElementAtOrDefault(0);
            if (selectedIterPath != null)
            {
                var streamIdTreeModel = this.OSD_Iconview_Streams.Model;
                if (streamIdTreeModel.GetIter(out TreeIter iter, selectedIterPath))
                    return streamIdTreeModel.GetValue(iter, (int)StreamsListStoreColumnIndex.StreamId) as StreamId;
            }

            return null;
        }

        #endregion

        #region Other Events

        /// <summary>
        /// Run blocks until the RS232 dialog returns a response. Nothing is read from the dialog
        /// here.
        /// </summary>
        private void OnButtonEditRs232SettingsClicked(object sender, EventArgs e)
        {
            new Rs232Dialog(this, StringHelper.LoadString("RS232_Edit_Title")).Run();
        }
        
        /// <summary>
        /// Sends a mirror-settings copy of the latest common settings to the selected transmitter.
        /// Any path that does not end with a successful response shows one error dialog, with the
        /// collected reason as secondary text.
        /// </summary>
        private void OnButtonRefreshSettingsClicked(object sender, EventArgs e)
        {
            var success = false;
            string errorMessage = null;
            // The try/finally makes the early return below, and any exception, still reach the
            // error dialog. For an exception, errorMessage can still be null.
            try
            {
                // The result is discarded. The call is made for its side effect of selecting the
                // second row in point-to-point mode, before GetSelectedItem reads the selection.
                this.GetTreeviewSelectedItem();
                if (!this.GetSelectedItem(out var connectableItem, out var info, out var details, out var settings, out var streams, out var network))
                {
                    errorMessage = "Selection not found";
                    return;
                }
                if (info is ListStoreItemInfoTransmitter listStoreItemInfo)
                {
                    // Only a clone of the mirror settings is sent, so LatestCommonSettings itself
                    // is not changed by this request.
                    var clonedSettings = Extio3Device.GetMirrorSettingsClone(this.LatestCommonSettings);
                    var response = Receiver.UpdateTxMirrorSettings(listStoreItemInfo.Uuid, clonedSettings);
                    success = response.IsSuccess;
                    if (!success)
                    {
                        errorMessage = response.Details;
                        Log.Warn(response);
                    }
                }
                else
                {
                    errorMessage = "Selection is not a transmitter";
                }
            }
            finally
            {
                // success becomes true only when the receiver's response reports success. A
                // missing selection, a non-transmitter row, a failed response or an exception all
                // end up here.
                if (!success)
                {
                    var messageBox = new MessageDialog(this,
                        title: StringHelper.LoadString("RefreshSettings_Title"),
                        message: StringHelper.LoadString("RefreshSettingsFailed_Description"),
                        secondaryMessage: errorMessage,
                        type: MessageType.Error, 
                        buttons: ButtonsType.Ok);
                    messageBox.Run();
                }
            }
        }

        /// <summary>
        /// Opens the language and keyboard dialog titled with the receiver's name. Afterwards it
        /// pushes the current locale and keyboard layout to the receiver and raises this window
        /// again.
        /// </summary>
        private void OnButtonLanguageKeyboardSettingsClicked(object sender, EventArgs e)
        {
            var rxFriendlyName = Receiver.GetCommonSettingsClone().FriendlyName;
            // An empty or null friendly name falls back to the serial number, so the dialog always
            // has some identifier to show.
            if (string.IsNullOrEmpty(rxFriendlyName))
                rxFriendlyName = Receiver.GetCommonInformationClone().SerialNumber;
            var dialog = new LanguageKeyboardDialog(this, StringHelper.LoadString("ConfigureLanguageSettings"), rxFriendlyName, false);
            dialog.Run();
            // This runs after the modal dialog closes, whatever its response. It sends whatever
            // locale and layout are current at that moment.
            Receiver.UpdateKeyboardLanguageInformation(LanguageHelper.GetCurrentLocale(), KeyboardLayoutHelper.GetCurrentLayout());
            this.Present();
        }
        
        /// <summary>
        /// Reapplies every localized text and re-derives the dependent widget state, for use after
        /// a language change.
        /// </summary>
        private void UpdateControls()
        {
            // The cached strings must be refreshed first, because the tooltip update and the
            // Connect button label below read from cachedOSDStrings.
            InitializeCachedStrings();
            LanguageUpdateExtensions.ReloadAllStrings(this);
            UpdateTooltipWithNoRelationWithWidgetName();
            this.UpdateReceiverInputsAndOutputsControls();
            UpdateMainWindowInterface(LatestCommonSettings, latestReceiverSettings);
            this.UpdateEthernetInformations(latestCommonInformation?.EthernetInterfaces, UnitURN.Extio3Rx);
            OnIconviewPhysicalLayoutSelectionChanged(this, EventArgs.Empty);
            OSD_Label_MainTitle_MU.LabelProp = ProductName;
            OSD_Label_RxTitle_MU.LabelProp = StringHelper.LoadString("OSD_Label_RxTitle_MU");
            OSD_Label_BackchannelTitle.LabelProp = StringHelper.LoadString("OSD_Label_BackchannelTitle");
            OSD_Label_HeadphoneTitle.LabelProp = StringHelper.LoadString("OSD_Label_HeadphoneTitle");
            OSD_Label_LineoutTitle.LabelProp = StringHelper.LoadString("OSD_Label_LineoutTitle");
            OSD_Label_NoSeamlessMouseWarningAggregation.LabelProp = StringHelper.LoadString("OSD_Label_NoSeamlessMouseWarningAggregation");
            OSD_Label_NoSeamlessMouseWarningTiling.LabelProp = StringHelper.LoadString("OSD_Label_NoSeamlessMouseWarningTiling");
            OSD_Label_BackchannelTitle_MU.LabelProp = StringHelper.LoadString("OSD_Label_BackchannelTitle_MU");
            OSD_Label_HeadphoneTitle_MU.LabelProp = StringHelper.LoadString("OSD_Label_HeadphoneTitle_MU");
            OSD_Label_LineoutTitle_MU.LabelProp = StringHelper.LoadString("OSD_Label_LineoutTitle_MU");
            OSD_Label_BackChannelAudioSource.LabelProp = StringHelper.LoadString("OSD_Label_BackChannelAudioSource");
            OSD_Label_HeadphoneAudioSource.LabelProp = StringHelper.LoadString("OSD_Label_HeadphoneAudioSource");
            OSD_Label_LineOutAudioSource.LabelProp = StringHelper.LoadString("OSD_Label_LineOutAudioSource");
            OSD_Label_FixedEdidTitle.LabelProp = StringHelper.LoadString("OSD_Label_FixedEdidTitle");
            this.OSD_Radiobutton_EDIDMonitor.Label = StringHelper.LoadString("OSD_Radiobutton_EDIDMonitor");
            this.OSD_Label_AggregationStateTitle_MU.LabelProp = StringHelper.LoadString("OSD_Label_AggregationStateTitle_MU");
            this.OSD_Button_Connect.Label = cachedOSDStrings["ConnectButton"];
            this.UpdateScanNetworkControls();
            this.UpdateSelectionDetailsVisibility();
            UpdatePointToPointLabelInfoState();
            // The seamless mouse warnings are refreshed only while an aggregation configuration is
            // in progress. The null-conditional calls skip whichever helper does not exist.
            if (this.aggregationConfigInProgress)
            {
                this.dragDropMainWindowAggregation?.SetSeamlessMouseWarningMessage();
                this.dragDropMainWindowTiling?.SetSeamlessMouseWarningMessage();
            }
        }

        /// <summary>
        /// Sets tooltips whose string key does not follow a widget's name, so they must be assigned
        /// explicitly from the cached strings.
        /// </summary>
        private void UpdateTooltipWithNoRelationWithWidgetName()
        {
            var fixedEDIDTooltip = cachedOSDStrings["FixedEDID"];
            // All four lock tooltips are set even on a device with two inputs. The widgets for
            // inputs 3 and 4 simply stay hidden there.
            this.OSD_Image_AggregationInfoVideoIn1LockTooltip.TooltipText = fixedEDIDTooltip;
            this.OSD_Image_AggregationInfoVideoIn2LockTooltip.TooltipText = fixedEDIDTooltip;
            this.OSD_Image_AggregationInfoVideoIn3LockTooltip.TooltipText = fixedEDIDTooltip;
            this.OSD_Image_AggregationInfoVideoIn4LockTooltip.TooltipText = fixedEDIDTooltip;
            var resetButtonTooltip = cachedOSDStrings["DefaultValue"];
            this.OSD_Button_ResetHeadphone.TooltipText = resetButtonTooltip;
            this.OSD_Button_ResetMicrophone.TooltipText = resetButtonTooltip;
            this.OSD_Button_ResetLineIn.TooltipText = resetButtonTooltip;
            this.OSD_Button_ResetLineOut.TooltipText = resetButtonTooltip;
            this.OSD_Eventbox_ClearCrossTxSearch.TooltipText = cachedOSDStrings["ClearContent"];
        }

        /// <summary>
        /// Switches the point-to-point connection method between Stabilize and Low_latency to match
        /// the checkbox, then sends the receiver settings.
        /// </summary>
        private void OnStabilizeLatencyCheckBoxClicked(object sender, EventArgs e)
        {
            // While internalUpdate is set, the control is being changed by code, so the handler
            // returns and nothing is sent.
            if (this.internalUpdate) return;
            // The receiver settings are deep-cloned, so latestReceiverSettings is not modified by
            // this edit.
            var updatedRxSettings = this.latestReceiverSettings.DeepClone() as RxSettings;
            // When there is no point-to-point entry, or it is null, the clone is sent with no
            // change to the connection method.
            if (updatedRxSettings.ConnectionSettingsByTransmitters.TryGetValue(Receiver.PointToPointConnectionSettingsKey, out var connectionSettings) && connectionSettings != null)
                connectionSettings.ConnectionMethod = this.OSD_Checkbutton_StabilizeLatency.Active ? ConnectionMethod.Stabilize : ConnectionMethod.Low_latency;
            // Only receiver settings are supplied, and the first argument is null. The two updated
            // objects returned in the tuple are not used here.
            var (responseResult, updatedAcResponse, updatedRxResponse) = Receiver.SetSettings(null, updatedRxSettings);
            if (!responseResult.IsSuccess)
            {
                Log.Error(responseResult);
                var messageBox = new MessageDialog(this,
                    title   : StringHelper.LoadString("StabilizeDisplayOutput_Title"),
                    message : StringHelper.LoadString("StabilizeDisplayOutputFailed_Description"),
                    secondaryMessage: null,
                    type    : MessageType.Error, 
                    buttons : ButtonsType.Ok);
                messageBox.Run();
            }
        }

        /// <summary>
        /// Maps the combo box's visible text back to an audio output source and stores it as the
        /// headphone source in a cloned receiver settings object.
        /// </summary>
        private void OnComboboxRxHeadphoneAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            var updatedRxSettings = this.latestReceiverSettings.DeepClone() as RxSettings;
            // The lookup is by displayed text, so the combo entries must match the texts known to
            // audioOutputSourceComboBoxItemCollection.
            var audioOutputSource = audioOutputSourceComboBoxItemCollection.FindAudioOutputSourceFrom(this.OSD_Combobox_RxHeadphoneAudioSource.ActiveText);
            updatedRxSettings.HeadphoneAudioSource = audioOutputSource;
            var (responseResult, updatedAcResponse, updatedRxResponse) = Receiver.SetSettings(null, updatedRxSettings);
            if (!responseResult.IsSuccess)
            {
                Log.Error(responseResult);
                var messageBox = new MessageDialog(this,
                    title   : StringHelper.LoadString("HeadphoneAudioSource_Title"),
                    message : StringHelper.LoadString("HeadphoneAudioSourceFailed_Description"),
                    secondaryMessage: null,
                    type    : MessageType.Error, 
                    buttons : ButtonsType.Ok);
                messageBox.Run();
            }
        }

        /// <summary>
        /// Same flow as the headphone handler, but it writes the line-out source.
        /// </summary>
        private void OnComboboxRxLineOutAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            var updatedRxSettings = this.latestReceiverSettings.DeepClone() as RxSettings;
            var audioOutputSource = audioOutputSourceComboBoxItemCollection.FindAudioOutputSourceFrom(this.OSD_Combobox_RxLineOutAudioSource.ActiveText);
            updatedRxSettings.LineoutAudioSource = audioOutputSource;
            var (responseResult, updatedAcResponse, updatedRxResponse) = Receiver.SetSettings(null, updatedRxSettings);
            if (!responseResult.IsSuccess)
            {
                Log.Error(responseResult);
                var messageBox = new MessageDialog(this,
                    title: StringHelper.LoadString("LineOutAudioSource_Title"),
                    message: StringHelper.LoadString("LineOutAudioSourceFailed_Description"),
                    secondaryMessage: null,
                    type: MessageType.Error,
                    buttons: ButtonsType.Ok);
                messageBox.Run();
            }
        }

        /// <summary>
        /// Maps the combo's active index to a back-channel source through
        /// backChannelAudioSourcesByIndex. The combo order and that collection's order must
        /// therefore agree.
        /// </summary>
        private void OnComboboxBackChannelAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            var updatedRxSettings = this.latestReceiverSettings.DeepClone() as RxSettings;
            var selectedBackChannel = backChannelAudioSourcesByIndex[this.OSD_Combobox_BackChannelAudioSource.Active];
            updatedRxSettings.AudioBackChannel = selectedBackChannel;
            var (responseResult, updatedAcResponse, updatedRxResponse) = Receiver.SetSettings(null, updatedRxSettings);
            if (!responseResult.IsSuccess)
            {
                // The localized name of the source that was attempted is put into both the dialog
                // title and the description format strings.
                var selectedBackChannelText = StringHelper.LoadString(selectedBackChannel);
                Log.Error(responseResult);
                var messageBox = new MessageDialog(this, 
                    title: string.Format(StringHelper.LoadString("BackChannelApplyFailed_Title_Format"), selectedBackChannelText),
                    message: string.Format(StringHelper.LoadString("BackChannelApplyFailed_Description_Format"), selectedBackChannelText),
                    secondaryMessage: null,
                    type: MessageType.Error,
                    buttons: ButtonsType.Ok);
                messageBox.Run();
            }
        }

        /// <summary>
        /// Asks for confirmation, because applying HDCP can reboot, then mirrors the checkbox into
        /// a clone of the common settings. A cancel or a failed apply redraws the window from the
        /// clone's stored value, which puts the checkbox back.
        /// </summary>
        private void OnCheckButtonEnableHdcpClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            var messageBox = new MessageDialog(this,
                title: StringHelper.LoadString("HDCP_Update_Title"),
                message: StringHelper.LoadString("RebootIfApplied_Prompt"),
                secondaryMessage: null,
                type: MessageType.Question,
                buttons: ButtonsType.OkCancel);
            // The dialog is modal, so ResponseType is read only after the user has answered.
            messageBox.Run();
            var updatedCommonSettings = this.LatestCommonSettings.DeepClone() as CommonSettings;
            var currentValue          = updatedCommonSettings.EnableHdcp;
            // currentValue was read from the untouched clone. Reassigning it leaves the stored
            // value in place, and the redraw below puts the checkbox back to that value.
            if (messageBox.ResponseType != ResponseType.Ok)
            {
                updatedCommonSettings.EnableHdcp = currentValue;
                UpdateMainWindowInterface(updatedCommonSettings, null);
                return;
            }
            // The selection is read only after confirmation. A missing selection leaves the info
            // and settings null, and the transmitter Uuid passed below is then null too.
            this.GetSelectedItem(out var connectableItem, out var listStoreItemInfo, out var _, out var listStoreItemSettings, out var streams, out var network);
            updatedCommonSettings.EnableHdcp = this.OSD_Checkbutton_EnableHDCP.Active;
            var triggerPayloadCalculationByTx = false;
            // Payload recalculation by the transmitter is requested only when its current HDCP
            // state differs from the new checkbox state. A row that is not a transmitter leaves it
            // false.
            if (listStoreItemSettings is ListStoreItemSettingsTransmitter listStoreItemSettingsTx) 
                triggerPayloadCalculationByTx = listStoreItemSettingsTx.IsHdcpEnabled != this.OSD_Checkbutton_EnableHDCP.Active; 
            var failureMessage = StringHelper.LoadString("HDCP_Error_Text");
            var messageBoxTitleForAttemptToMirror = StringHelper.LoadString("HDCP_Update_Title");
            if (!this.AttemptToApplyMirrorSettings(updatedCommonSettings, messageBoxTitleForAttemptToMirror, failureMessage, (listStoreItemInfo as ListStoreItemInfoTransmitter)?.Uuid, triggerPayloadCalculationByTx))
            {
                updatedCommonSettings.EnableHdcp = currentValue;
                UpdateMainWindowInterface(updatedCommonSettings, null);
            }
        }

        /// <summary>
        /// Mirrors the disable power button checkbox into the common settings without asking first,
        /// and reverts the shown value if the apply fails.
        /// </summary>
        private void OnCheckbuttonDisablePowerButtonClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            this.GetSelectedItem(out var connectableItem, out var listStoreItemInfo, out var _, out var listStoreItemSettings, out var streams, out var network);
            var listStoreItemInfoTx = listStoreItemInfo as ListStoreItemInfoTransmitter;
            var listStoreItemSettingsTx = listStoreItemSettings as ListStoreItemSettingsTransmitter;
            var updatedCommonSettings = this.LatestCommonSettings.DeepClone() as CommonSettings;
            var currentValue = updatedCommonSettings.DisablePowerButton;
            updatedCommonSettings.DisablePowerButton = this.OSD_Checkbutton_DisablePowerButton.Active;
            var triggerPayloadCalculationByTx = false;
            // For example, if the transmitter has DisablePowerButton false and the box is now
            // checked, the values differ and recalculation is requested.
            if (listStoreItemSettingsTx != null) triggerPayloadCalculationByTx = listStoreItemSettingsTx.DisablePowerButton != updatedCommonSettings.DisablePowerButton;
            var failureMessage = StringHelper.LoadString("DisableShutdown_Error_Format");
            var messageBoxTitleForAttemptToMirror = StringHelper.LoadString("DisableShutdown_Title");
            if (!this.AttemptToApplyMirrorSettings(updatedCommonSettings, messageBoxTitleForAttemptToMirror, failureMessage, listStoreItemInfoTx?.Uuid, triggerPayloadCalculationByTx))
            {
                updatedCommonSettings.DisablePowerButton = currentValue;
                UpdateMainWindowInterface(updatedCommonSettings, null);
            }
        }

        /// <summary>
        /// Same flow as the power button handler, but it writes the power recovery policy that
        /// matches the combo's active index.
        /// </summary>
        private void OnComboboxPowerRecoveryPolicyChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate) return;
            this.GetSelectedItem(out var connectableItem, out var listStoreItemInfo, out var _, out var listStoreItemSettings, out var streams, out var network);
            var listStoreItemInfoTx = listStoreItemInfo as ListStoreItemInfoTransmitter;
            var listStoreItemSettingsTx = listStoreItemSettings as ListStoreItemSettingsTransmitter;
            var updatedCommonSettings = this.LatestCommonSettings.DeepClone() as CommonSettings;
            var currentValue = updatedCommonSettings.PowerRecoveryPolicy;
            // powerRecoveryPoliciesByIndex must follow the same order as the combo entries.
            updatedCommonSettings.PowerRecoveryPolicy = powerRecoveryPoliciesByIndex[this.OSD_Combobox_PowerRecoveryPolicy.Active];
            var triggerPayloadCalculationByTx = false;
            if (listStoreItemSettingsTx != null) triggerPayloadCalculationByTx = listStoreItemSettingsTx.PowerRecoveryPolicy != updatedCommonSettings.PowerRecoveryPolicy;
            var failureMessage = StringHelper.LoadString("PowerRecoverPolicy_Apply_Format");
            var messageBoxTitleForAttemptToMirror = StringHelper.LoadString("PowerRecoveryPolicy_Title");
            if (!this.AttemptToApplyMirrorSettings(updatedCommonSettings, messageBoxTitleForAttemptToMirror, failureMessage, listStoreItemInfoTx?.Uuid, triggerPayloadCalculationByTx))
            {
                updatedCommonSettings.PowerRecoveryPolicy = currentValue;
                UpdateMainWindowInterface(updatedCommonSettings, null);
            }
        }

        /// <summary>
        /// Asks for confirmation, then stores the inverse of the enable audio checkbox as
        /// DisableAudio and mirrors it.
        /// </summary>
        private void OnEnableAudioButtonClicked(object sender, EventArgs e)
        {
            // Returns at once outside point-to-point mode, as well as during internal updates.
            if (this.internalUpdate || !Receiver.IsPointToPointModeEnabled) return;

            var messageBoxAdvancedSubText = StringHelper.LoadString("RebootIfApplied_Prompt");
            var messageBoxAdvancedTitle = this.OSD_Checkbutton_EnableAudio.Active
                ? StringHelper.LoadString("EnableAudioSetting")
                : StringHelper.LoadString("DisableAudioSetting");
            this.GetSelectedItem(out var connectableItem, out var listStoreItemInfo, out var _, out var listStoreItemSettings, out var streams, out var network);
            var listStoreItemInfoTx = listStoreItemInfo as ListStoreItemInfoTransmitter;
            var listStoreItemSettingsTx = listStoreItemSettings as ListStoreItemSettingsTransmitter;
            // When there is no transmitter row, or it is absent or not responsive, the prompt
            // gains a note that the setting will apply later. The apply is still attempted after
            // confirmation.
            if (listStoreItemInfoTx == null || listStoreItemSettingsTx == null || !listStoreItemInfoTx.IsPresent || listStoreItemInfoTx.Responsiveness != UnitResponsiveness.Responsive)
                messageBoxAdvancedSubText = StringHelper.LoadString("RebootIfApplied_Prompt") + Environment.NewLine + Environment.NewLine + StringHelper.LoadString("TransmitterNotPresent_SettingApplyPending");
            
            var messageBoxAdvanced = new MessageDialog(this,
                title: messageBoxAdvancedTitle,
                message: messageBoxAdvancedSubText,
                secondaryMessage: null,
                type: MessageType.Question,
                buttons: ButtonsType.OkCancel);
            messageBoxAdvanced.Run();

            // On cancel, the window is redrawn from the unchanged LatestCommonSettings, which puts
            // the checkbox back.
            if (messageBoxAdvanced.ResponseType != ResponseType.Ok)
            {
                UpdateMainWindowInterface(this.LatestCommonSettings, null); // Revert UI changes 
                return;
            }

            var updatedSettings = this.LatestCommonSettings.DeepClone() as CommonSettings;
            var currentValue = updatedSettings.DisableAudio;
            // The checkbox states "enabled" while the setting stores "disabled", so the value is
            // inverted. Checked means DisableAudio false.
            updatedSettings.DisableAudio = !this.OSD_Checkbutton_EnableAudio.Active;
            var triggerPayloadCalculationByTx = false;
            // Equality here means a mismatch. For example, if the box is checked (enable) and the
            // transmitter has DisableAudio true, the transmitter still disables audio, so
            // recalculation is requested.
            if (listStoreItemSettingsTx != null) triggerPayloadCalculationByTx = listStoreItemSettingsTx.DisableAudio == this.OSD_Checkbutton_EnableAudio.Active;
            var failureMessage = this.OSD_Checkbutton_EnableAudio.Active
                ? StringHelper.LoadString("EnableAudioApplyFailed_Format")
                : StringHelper.LoadString("DisableAudioApplyFailed_Format");
            // The confirmation title is reused as the failure dialog title, and the failure text
            // depends on whether audio was being enabled or disabled.
            if (!this.AttemptToApplyMirrorSettings(updatedSettings, messageBoxAdvancedTitle, failureMessage, listStoreItemInfoTx?.Uuid, triggerPayloadCalculationByTx))
            {
                updatedSettings.DisableAudio = currentValue;
                UpdateMainWindowInterface(updatedSettings, null);
            }
        }

        #endregion
    }
}
