/*
 * Keeps the receiver's on-screen display in step with device state and draws the rows of its
 * lists. UpdateMainWindowInterface applies new common or receiver settings to the widgets, taking
 * a different branch for point-to-point mode. The cell renderers turn list-store rows into icons,
 * thumbnails and text. The notification handlers move user messages onto the main thread and share
 * a dictionary of hide flags with the dialogs they open. UpdateSelectionControls refreshes the
 * buttons and detail panes for the selected row; the settings update and the selection handler
 * both call it, and it does nothing while an aggregation is being configured.
 */
using Solnerel.Device;
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Types;
using Gdk;
using Gtk;
using KVM.Types;
using KVMClient;
using Pango;

namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        /// <summary>
        /// Either argument may be null, and only the parts tied to a non-null argument are
        /// refreshed. In non-point-to-point mode the method returns early from inside the try, so
        /// UpdateSelectionDetailsVisibility at the end runs only in point-to-point mode.
        /// </summary>
        private void UpdateMainWindowInterface(CommonSettings updatedCommonSettings = null, Solnerel.Types.RxSettings updatedReceiverSettings = null)
        {
            // With both arguments null there is nothing to apply, so the internalUpdate flag is
            // never touched.
            if (updatedReceiverSettings == null && updatedCommonSettings == null)
            {
                return;
            }
            try
            {
                // The flag stays true for every widget change below, and the finally block clears
                // it on every exit, including the early return and any exception.
                internalUpdate = true;

                if (updatedCommonSettings != null)
                {
                    string boxName = updatedCommonSettings.FriendlyName;

                    // An empty or whitespace friendly name falls back to the serial number from
                    // the last common information. For example, a FriendlyName of "  " shows the
                    // serial number instead.
                    if (String.IsNullOrWhiteSpace(boxName))
                    {
                        boxName = latestCommonInformation.SerialNumber;
                    }

                    // The name is escaped because it is inserted into Pango markup.
                    this.OSD_Label_BoxName_MU.Markup = "<span size=\"x-large\">" + System.Security.SecurityElement.Escape(boxName ?? String.Empty) + "</span>";
                }

                // This check reads the stored latestReceiverSettings, not the argument, so it also
                // runs when only common settings were passed.
                if (Receiver.IsPointToPointModeEnabled || latestReceiverSettings.RemoteTransmitterSelectionOnly)
                {
                    this.OSD_Button_EditLayout.Hide();
                    this.OSD_Label_PhysicalLayoutTitle_MU.Hide();
                }
                else
                {
                    this.OSD_Button_EditLayout.Show();
                    this.OSD_Label_PhysicalLayoutTitle_MU.Show();
                }

                // Everything in this branch needs receiver settings. If only common settings
                // arrived, only the box name and layout controls above have changed before the
                // return.
                if (Receiver.IsPointToPointModeEnabled == false)
                {
                    if (updatedReceiverSettings != null)
                    {
                        // The audio aggregation table needs audio enabled both in the common
                        // settings and for OSD configuration on the receiver. If either one
                        // disables it, the table is hidden.
                        if (LatestCommonSettings.DisableAudio == false && updatedReceiverSettings.DisableOSDAudioConfiguration == false)
                        {
                            OSD_Table_ConfigurationAudioAggregation.Show();
                        }
                        else
                        {
                            OSD_Table_ConfigurationAudioAggregation.Hide();
                        }

                        // In remote-selection-only mode the notebook tabs, the transmitter tab and
                        // the streams box are hidden. The OSD is also forced into its
                        // minimized-details state, because minimizeOSDDetails takes the true value
                        // of this flag.
                        if (updatedReceiverSettings.RemoteTransmitterSelectionOnly)
                        {
                            // Only display the top table
                            // This is purposefully different from the top actions. The actions that are normally available when we hide the middle should
                            // still be there if the OSD is available.

                            if (this.aggregationConfigInProgress)
                            {
                                // A half-finished aggregation configuration is reset first,
                                // because its table can no longer be reached once the tabs are
                                // hidden.
                                this.ResetAggregationTable(); 
                            }

                            OSD_Notebook_Middle.ShowTabs = false;

                            this.OSD_VBox_TxTab.Hide();
                            this.OSD_VBox_Streams.Hide();
                            this.minimizeOSDDetails = updatedReceiverSettings.RemoteTransmitterSelectionOnly;
                        }
                        else
                        {
                            OSD_Notebook_Middle.ShowTabs = true;

                            this.OSD_VBox_TxTab.Show();

                            // The streams box is shown only when the connected item is found in
                            // the transmitter list as an aggregation, and at least one of its
                            // display outputs uses the dual-display layout. This branch only shows
                            // the box; it is hidden only at the remote-selection-only branch
                            // above.
                            var connectedItem = Receiver.ConnectionsController.ConnectedItem;
                            TreeIter subIter;

                            if (TryGetIterByConnectableItem(connectedItem, out subIter))
                            {
                                var model = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
                                object obj = model.GetValue(subIter, (int)ListStoreColumnIndex.ItemDetails);
                                if (obj is ListStoreItemDetailsAggregation aggregationInfo)
                                {
                                    if (aggregationInfo.Mapping.DisplayOutputLayoutById.Values.Any(o => o != null && o.Layout == DisplayOutputLayoutType.DualDisplay))
                                    {
                                        OSD_VBox_Streams.Show();
                                    }
                                }
                            }

                            // Outside remote-selection-only mode, the minimized state follows the
                            // receiver's own MinimizeOSDDetails setting.
                            this.minimizeOSDDetails = updatedReceiverSettings.MinimizeOSDDetails;
                        }

                        // This runs after minimizeOSDDetails is set, so the selection controls and
                        // thumbnails see the new state.
                        UpdateSelectionControls();

                        // USB
                        foreach (KeyValuePair<RxDisplayOutputId, KeyCombination> usbHotkeyByDisplayOutput in updatedReceiverSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput)
                        {
                            // Each Monitor1 to Monitor4 entry sets the matching label to the long
                            // form of its hotkey. Outputs missing from the dictionary keep their
                            // old label text.
                            switch (usbHotkeyByDisplayOutput.Key)
                            {
                                case RxDisplayOutputId.Monitor1:
                                    this.OSD_Label_UsbHotkeyMonitor1.Text = KeyTranslator.BuildString(usbHotkeyByDisplayOutput.Value, KeyTranslator.KeyLength.LongVersion);
                                    break;
                                case RxDisplayOutputId.Monitor2:
                                    this.OSD_Label_UsbHotkeyMonitor2.Text = KeyTranslator.BuildString(usbHotkeyByDisplayOutput.Value, KeyTranslator.KeyLength.LongVersion);
                                    break;
                                case RxDisplayOutputId.Monitor3:
                                    this.OSD_Label_UsbHotkeyMonitor3.Text = KeyTranslator.BuildString(usbHotkeyByDisplayOutput.Value, KeyTranslator.KeyLength.LongVersion);
                                    break;
                                case RxDisplayOutputId.Monitor4:
                                    this.OSD_Label_UsbHotkeyMonitor4.Text = KeyTranslator.BuildString(usbHotkeyByDisplayOutput.Value, KeyTranslator.KeyLength.LongVersion);
                                    break;
                                // The Default output has no label of its own, so its hotkey is not
                                // shown here.
                                case RxDisplayOutputId.Default:
                                    // Ignore
                                    break;
                            }
                        }

                        // The aggregation controls are refreshed last, after visibility and
                        // selection state are settled.
                        UpdateAggregationControls();
                    }

                    return;
                }
                else
                {
                    // P2P
                    if (updatedCommonSettings != null)
                    {
                        this.OSD_Checkbutton_DisablePowerButton.Active = updatedCommonSettings.DisablePowerButton;
                        // The combobox index comes from a reverse lookup over the index-to-policy
                        // map. If no entry matches the policy, the combobox keeps its previous
                        // selection.
                        foreach (KeyValuePair<int, PowerRecoveryPolicy> indexToPolicy in powerRecoveryPoliciesByIndex)
                        {
                            if (updatedCommonSettings.PowerRecoveryPolicy == indexToPolicy.Value)
                            {
                                this.OSD_Combobox_PowerRecoveryPolicy.Active = indexToPolicy.Key;
                            }
                        }
                        // The checkbox shows the inverse of the stored DisableAudio value.
                        this.OSD_Checkbutton_EnableAudio.Active = !updatedCommonSettings.DisableAudio;

                        this.OSD_Checkbutton_EnableNetworkBonding.Active = updatedCommonSettings.EnableNetworkBonding;
                    }

                    if (updatedReceiverSettings != null)
                    {
                        // Video
                        this.OSD_Checkbutton_MaximizeVideoModeCompatibility.Active = updatedReceiverSettings.MaximizeMonitorCompatibility;
                        // The stabilize-latency checkbox is on only when the point-to-point
                        // connection uses the IPv4HwVC method. Without a point-to-point entry, or
                        // when that entry is null, the checkbox is left as it was.
                        if (updatedReceiverSettings.ConnectionSettingsByTransmitters.TryGetValue(Solnerel.Rx.Receiver.PointToPointConnectionSettingsKey, out ConnectionSettings p2PConnectionSettings) && p2PConnectionSettings != null)
                        {
                            this.OSD_Checkbutton_StabilizeLatency.Active = p2PConnectionSettings.ConnectionMethod == ConnectionMethod.IPv4HwVC;
                        }

                        // Monitor Power Saving
                        OSD_Checkbutton_EnableMonitorPowerSaving.Active = updatedReceiverSettings.EnableMonitorPowerSaving;
                        // The delay controls are greyed out when power saving is off, following
                        // the checkbox that was just set.
                        this.OSD_HBox_MonitorPowerSavingDelay.Sensitive = this.OSD_Checkbutton_EnableMonitorPowerSaving.Active;
                        this.OSD_SpinButton_MonitorPowerSavingDelay.Value = updatedReceiverSettings.MonitorPowerSavingDelay;

                        // Audio
                        this.OSD_Combobox_RxHeadphoneAudioSource.Active = audioOutputSourceComboBoxItemCollection.FindComboboxActiveIndexFrom(updatedReceiverSettings.HeadphoneAudioSource);
                        // Both audio outputs look up their combobox index from the same item
                        // collection, so the headphone and line-out lists share one set of
                        // sources.
                        this.OSD_Combobox_RxLineOutAudioSource.Active = audioOutputSourceComboBoxItemCollection.FindComboboxActiveIndexFrom(updatedReceiverSettings.LineoutAudioSource);
                        // The back-channel combobox uses the same reverse lookup as the power
                        // policy. An unmatched source leaves the selection unchanged.
                        foreach (KeyValuePair<int, RxBackChannelAudioSource> indexToAudioSource in backChannelAudioSourcesByIndex)
                        {
                            if (updatedReceiverSettings.AudioBackChannel == indexToAudioSource.Value)
                            {
                                this.OSD_Combobox_BackChannelAudioSource.Active = indexToAudioSource.Key;
                            }
                        }

                        // RS232
                        OSD_Label_Rs232StateValue.LabelProp = updatedReceiverSettings.Rs232.Enable ? StringHelper.LoadString("Generic_Enabled") : StringHelper.LoadString("Generic_Disabled");
                        // Baud rate, data bits and stop bits are shown as the integer values of
                        // their enums. Each pair of label and value is greyed out whenever RS232
                        // is disabled.
                        OSD_Label_Rs232BaudRateValue.LabelProp = ((Int32)updatedReceiverSettings.Rs232.BaudRate).ToString();
                        OSD_Label_Rs232BaudRate.Sensitive = updatedReceiverSettings.Rs232.Enable;
                        OSD_Label_Rs232BaudRateValue.Sensitive = updatedReceiverSettings.Rs232.Enable;

                        OSD_Label_Rs232DataBitsValue.LabelProp = ((Int32)updatedReceiverSettings.Rs232.DataBits).ToString();
                        OSD_Label_Rs232DataBits.Sensitive = updatedReceiverSettings.Rs232.Enable;
                        OSD_Label_Rs232DataBitsValue.Sensitive = updatedReceiverSettings.Rs232.Enable;

                        string labelParity = String.Empty;
                        // Known parity values use localized strings. Any other value falls back to
                        // the enum name.
                        switch (updatedReceiverSettings.Rs232.Parity)
                        {
                            case RS232ParityCheck.None:
                                labelParity = StringHelper.LoadString("RS232_Parity_None");
                                break;
                            case RS232ParityCheck.Even:
                                labelParity = StringHelper.LoadString("RS232_Parity_Even");
                                break;
                            case RS232ParityCheck.Odd:
                                labelParity = StringHelper.LoadString("RS232_Parity_Odd");
                                break;
                            default:
                                labelParity = updatedReceiverSettings.Rs232.Parity.ToString();
                                break;
                        }
                        OSD_Label_Rs232ParityValue.LabelProp = labelParity;
                        OSD_Label_Rs232Parity.Sensitive = updatedReceiverSettings.Rs232.Enable;
                        OSD_Label_Rs232ParityValue.Sensitive = updatedReceiverSettings.Rs232.Enable;

                        OSD_Label_Rs232StopBitsValue.LabelProp = ((Int32)updatedReceiverSettings.Rs232.StopBits).ToString();
                        OSD_Label_Rs232StopBits.Sensitive = updatedReceiverSettings.Rs232.Enable;
                        OSD_Label_Rs232StopBitsValue.Sensitive = updatedReceiverSettings.Rs232.Enable;

                        string flowControlLabel = String.Empty;
                        // Only None and RTS/CTS have localized text. Any other flow control shows
                        // its enum name.
                        switch (updatedReceiverSettings.Rs232.FlowControl)
                        {
                            case RS232FlowControl.None:
                                flowControlLabel = StringHelper.LoadString("RS232_FlowControl_None");
                                break;
                            case RS232FlowControl.RTSCTS:
                                flowControlLabel = StringHelper.LoadString("RS232_FlowControl_RTSCTS");
                                break;
                            default:
                                flowControlLabel = updatedReceiverSettings.Rs232.FlowControl.ToString();
                                break;
                        }
                        OSD_Label_Rs232FlowControlValue.LabelProp = flowControlLabel;
                        OSD_Label_Rs232FlowControl.Sensitive = updatedReceiverSettings.Rs232.Enable;
                        OSD_Label_Rs232FlowControlValue.Sensitive = updatedReceiverSettings.Rs232.Enable;
                    }
                }

                this.UpdateSelectionDetailsVisibility();
            }
            finally
            {
                internalUpdate = false;
            }
        }

        /// <summary>
        /// Only the first interface marked in use is shown. A null array, or an array with no
        /// interface in use, leaves the labels untouched.
        /// </summary>
        private void UpdateEthernetInformations(EthernetInterfaceInformation[] ethernetInterfaceInformations, string unitURN)
        {
            EthernetInterfaceInformation interfaceInformations = ethernetInterfaceInformations?.FirstOrDefault(eii => eii?.InUse ?? false);

            if (interfaceInformations == null)
            {
                return;
            }

            string labelText = String.Empty;

            // Only Up and Down produce status text. Any other operational status leaves the text
            // empty, although a port line can still be appended below.
            if (interfaceInformations.OperationalStatus == OperationalStatus.Up)
            {
                labelText = cachedOSDStrings["NetworkInfo_Connected"] + Environment.NewLine +
                               cachedOSDStrings["NetworkInfo_IPv4Address"] + ": " + interfaceInformations.Ipv4Address?.ToString();
            }
            else if (interfaceInformations.OperationalStatus == OperationalStatus.Down)
            {
                labelText = cachedOSDStrings["NetworkInfo_Disconnected"];
            }

            // When a port is reported, RJ45 shows the RJ45 string and every other port value shows
            // the SFP string. For example, a Down RJ45 link gives the disconnected text, then a
            // newline, then the RJ45 text.
            if (interfaceInformations.EthernetPort != EthernetPort.None)
            {
                string ethernetPort = (ethernetInterfaceInformations.FirstOrDefault(eii => eii?.InUse ?? false)?.EthernetPort == EthernetPort.RJ45) ? cachedOSDStrings["NetworkInfo_RJ45Active"] : cachedOSDStrings["NetworkInfo_SFPActive"];
                labelText += Environment.NewLine + ethernetPort;
            }

            // The unit URN picks the receiver or transmitter label. Any other URN builds the text
            // but displays nothing.
            if (unitURN == UnitURN.Extio3Rx)
            {
                this.OSD_Label_RxNetworkInfo_MU.Text = labelText;
            }
            else if (unitURN == UnitURN.Extio3Tx)
            {
                this.OSD_Label_TxNetworkInfo_MU.Text = labelText;
            }
        }

        /// <summary>
        /// Clearing the hide flag for this window before the dialog is scheduled lets a dialog from
        /// a later notification run. The dialog itself is built on the main thread through
        /// UIManager.
        /// </summary>
        private void ReceiverNotifyUserHandler(object sender, UserMessageDialogEventArgs e)
        {
            this.hideNotificationValueByHideNotificationWindow[e.RemoteHiding] = false;
            UIManager.ScheduleOnMainThread(() =>
                                           ShowMessage((e.MessageType,
                                                        e.ButtonType,
                                                        e.Title,
                                                        e.Description,
                                                        e.AggregateResult,
                                                        e.RemoteHiding)));
        }

        /// <summary>
        /// Takes one tuple so that the notification handler can pass all message fields through a
        /// single scheduled lambda.
        /// </summary>
        private void ShowMessage((MessageType messageType,
                                 ButtonsType buttonType,
                                 string title,
                                 string description,
                                 AggregateResult aggregateResult,
                                 HideNotificationWindow hiding) messageInfo)
        {
            MessageDialog dialog;

            // A tuple where every field has its default value tells the method to show nothing.
            // Every field must be zero or null for this return to happen.
            if (messageInfo.messageType == 0 &&
                messageInfo.buttonType == 0 &&
                messageInfo.title == null &&
                messageInfo.description == null &&
                messageInfo.aggregateResult == null &&
                messageInfo.hiding == 0)
            {
                // We stop notification from happening. We can do that when the user needs to login and that we revert back to a state where notifications are not needed.
                return;
            }

            Log.Info($"{messageInfo}", nameof(ShowMessage));

            // Details come from the aggregate result when one is present, and are null otherwise.
            dialog = new MessageDialog(this, messageInfo.title, messageInfo.description, messageInfo.aggregateResult?.Details, messageInfo.messageType, messageInfo.buttonType);

            // When a hide target is given, the dialog receives the shared flag dictionary and its
            // key, so the flag can be changed from outside while the dialog runs. When no target
            // is given, the dialog gets no dictionary.
            if (messageInfo.hiding != HideNotificationWindow.None)
            {
                dialog.Run(this.hideNotificationValueByHideNotificationWindow, messageInfo.hiding);
            }
            else
            {
                dialog.Run(null, HideNotificationWindow.None);
            }
        }

        private void ReceiverStopNotifyUserHandler(object sender, EventArgs e)
        {
            // This sets the Logout flag in the same dictionary handed to running dialogs.
            // ReceiverNotifyUserHandler clears a flag again only for the window named in its
            // event.
            this.hideNotificationValueByHideNotificationWindow[HideNotificationWindow.Logout] = true;
        }

        /// <summary>
        /// Cell data function for the availability column. Rows without item info get no icon.
        /// </summary>
        private void RenderItemAvailability(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            var renderer = cell as CellRendererPixbuf;
            if (model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfo itemInfo)
            {
                // The icon chosen from the item's state is put on the renderer inside a using
                // block, so the local reference is disposed once the using block ends.
                using (Gdk.Pixbuf pixbuf = this.SelectAvailabilityIcon(itemInfo))
                {
                    renderer.Pixbuf = pixbuf;
                }
            }
            else
            {
                renderer.Pixbuf = null;
            }
        }

        /// <summary>
        /// Cell data function shared by the per-monitor thumbnail columns. The column the cell sits
        /// in decides which list-store column holds its thumbnail.
        /// </summary>
        private void RenderTxListThumbnail(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            CellRendererPixbuf renderer = cell as CellRendererPixbuf;
            TreeViewColumn column = cell_layout as TreeViewColumn;

            // Without it, the thumbnail selection would bug for the monitors since the index would be off by one.
            int columnIndex = OSD_Treeview_TxList.GetColumnIndex(column);
            // The tree view column index is translated to the list-store column, so each monitor
            // column reads its own thumbnail and not its neighbour's.
            int listStoreIndex = ConvertTreeViewColumnIndexToListStoreIndex(columnIndex);

            if (model.GetValue(iter, listStoreIndex) is ListStoreItemDisplayOutputThumbnail thumbnailItem)
            {
                byte[] data = thumbnailItem.Thumbnail;

                if (data != null && data.Length > 0)
                {
                    // The conditions below decide whether to draw the image: a real, non-dynamic
                    // thumbnail, or one of the OSD states that shows previews even without a
                    // signal. All the no-signal cases need hideNoSignalPreview to be false.
                    bool showPreviewInFullOSD = this.minimizeOSDDetails == false && this.hideNoSignalPreview == false;
                    bool isThumbnailAvailable = thumbnailItem.ThumbnailRevision != UInt64.MaxValue - 4; // By design we are using 0xFFFFFFFFFFFFFFFB to signal a thumbnail error 
                    bool isDynamic = thumbnailItem.ThumbnailRevision == UInt64.MaxValue - 3; // By design we are using 0xFFFFFFFFFFFFFFFC to signal a dynamic display output
                    bool showPreviewDuringAggregation = this.aggregationConfigInProgress && !this.hideNoSignalPreview;
                    bool showPreviewInMinimizedOSD = this.minimizeOSDDetails && !this.aggregationConfigInProgress && !this.hideNoSignalPreview;
                    // The no-signal image is drawn in the minimized OSD only when the revision
                    // marks a thumbnail error.
                    bool isNoSignal = showPreviewInMinimizedOSD && isThumbnailAvailable == false;

                    if ((isThumbnailAvailable == true &&
                         isDynamic == false) ||
                         showPreviewDuringAggregation ||
                         showPreviewInFullOSD ||
                         isNoSignal)
                    {
                        //render a the preview icon or no preview icon

                        try
                        {
                            using (Pixbuf pixbuf = new Pixbuf(data))
                            {
                                // The smaller of the two ratios fits the image inside the
                                // thumbnail box while keeping its aspect ratio. For example, a
                                // 160×90 box and a 320×240 image give ratios of 0.375 and 0.5, so
                                // the image is scaled to 120×90.
                                double scalingFactor = Math.Min(ThumbnailHeight / pixbuf.Height, ThumbnailWidth / pixbuf.Width);
                                using (Pixbuf resultBuffer = pixbuf.ScaleSimple((Int32)(pixbuf.Width * scalingFactor), (Int32)(pixbuf.Height * scalingFactor), InterpType.Bilinear))
                                {
                                    // Encrypted streams show the scaled image as it is.
                                    // Unencrypted ones get a dashed red-and-black border with a
                                    // no-encryption icon.
                                    if (thumbnailItem.IsStreamEncrypted)
                                    {
                                        renderer.Pixbuf = resultBuffer;
                                    }
                                    else
                                    {
                                        using (Gdk.Pixbuf finalResult = resultBuffer.AddDashedRedAndBlackBorderWithNoEncryptionIcon())
                                        {
                                            renderer.Pixbuf = finalResult;
                                        }
                                    }
                                }
                            }
                        }
                        catch (GLib.GException gEx)
                        {
                            // A thumbnail that GdkPixbuf cannot decode is logged and cleared
                            // instead of breaking the tree view.
                            Log.Warn("An unexpected exception occured while rendering a thumbnail.", gEx);

                            // Clear image
                            renderer.Pixbuf = null;
                        }
                    }
                    else
                    {
                        // Clear image
                        renderer.Pixbuf = null;
                        return;
                    }
                }
                else
                {
                    // With no thumbnail bytes, an aggregation row that has an unassigned dynamic
                    // output shows the built-in dynamic preview. That preview is stretched to the
                    // full thumbnail size without keeping its aspect ratio.
                    if (model.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) is ListStoreItemDetailsAggregation aggregationInfo)
                    {
                        if (aggregationInfo.IsDynamicPresentAndNotAffected == true)
                        {
                            renderer.Pixbuf = new Pixbuf(ListStoreItemDisplayOutputThumbnail.DynamicPreview).ScaleSimple((Int32)ThumbnailWidth, (Int32)ThumbnailHeight, InterpType.Bilinear);
                            return;
                        }
                    }

                    // Every other row without thumbnail data shows no image.
                    renderer.Pixbuf = null;
                }
            }
            else
            {
                renderer.Pixbuf = null;
            }
        }

        private void RenderUsbName(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            var renderer = cell as CellRendererText;
            // Column 0 of the USB model holds the device info. The text is the product name
            // followed by the vendor name.
            if (model.GetValue(iter, 0) is Solnerel.Types.USBDeviceInfo usbInfo)
            {
                renderer.Text = $"{ usbInfo.ProductName } { usbInfo.VendorName }";
                return;
            }

            renderer.Text = null;
        }

        private void RenderItemName(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            if (model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfo itemInfo)
            {
                var renderer = cell as CellRendererText;

                // The name is escaped because the result is set as Pango markup, not plain text.
                string markup = System.Security.SecurityElement.Escape(itemInfo.Name);

                if (itemInfo is ListStoreItemInfoTransmitter transmitterInfo)
                {
                    // The UUID is added on a second, smaller line only when it differs from the
                    // name, so unnamed transmitters do not show it twice.
                    if (transmitterInfo.Name != transmitterInfo.Uuid)
                    {
                        markup += $"{Environment.NewLine} <small>{System.Security.SecurityElement.Escape(transmitterInfo.Uuid)}</small>";
                    }

                    // The exclusive tag appears only outside aggregation configuration, and only
                    // for a connectable transmitter that already has a receiver connected with an
                    // exclusive guest constraint.
                    if (!aggregationConfigInProgress && transmitterInfo.IsConnectable && transmitterInfo.IsAReceiverConnected && transmitterInfo.GuestConstraint == GuestConnectionConstraint.Exclusive)
                    {
                        markup += $"{Environment.NewLine}<small>({System.Security.SecurityElement.Escape(StringHelper.LoadString("TxExclusive"))})</small>";
                    }
                }

                renderer.Markup = markup;
            }
        }

        private void RenderKeyCombination(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            if (model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfo itemInfo)
            {
                var renderer = cell as CellRendererText;
                // Null and KeyCombination.None both show an empty cell. Other combinations use the
                // short form of the key text.
                if (itemInfo.KeyCombination != null && itemInfo.KeyCombination != KeyCombination.None)
                {
                    string hotkey = KeyTranslator.BuildString(itemInfo.KeyCombination, KeyTranslator.KeyLength.ShortVersion);
                    renderer.Text = hotkey;
                    return;
                }

                renderer.Text = null;
            }
        }

        private void RenderConnectedUsername(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            var renderer = cell as CellRendererText;

            if (model.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) is ListStoreItemInfoTransmitter transmitterInfo)
            {
                if (transmitterInfo.IsConnectable)
                {
                    string connectedUsername = transmitterInfo.ConnectedUsername;
                    // The domain part runs from the first '@' up to the first newline, and it is
                    // shortened to "@..." only when both are found. For example, "A@B\nC" becomes
                    // "A@...\nC". Replace changes every occurrence of that substring, not only the
                    // first.
                    int domainNameBeginningIndex = connectedUsername?.IndexOf('@') ?? -1;
                    int domainNameEndIndex = connectedUsername?.IndexOf("\n") ?? -1;

                    if (domainNameBeginningIndex != -1 && domainNameEndIndex != -1)
                    {
                        renderer.Text = connectedUsername.Replace(connectedUsername.Substring(domainNameBeginningIndex, domainNameEndIndex - domainNameBeginningIndex), "@...");
                    }
                    else
                    {
                        renderer.Text = connectedUsername;
                    }

                    return;
                }

                // Transmitters that cannot be connected, and non-transmitter rows, show no user
                // name.
                renderer.Text = null;
            }
            else
            {
                renderer.Text = null;
            }
        }

        private void RenderOSDKey(ICellLayout cell_layout, CellRenderer cell, ITreeModel model, TreeIter iter)
        {
            object obj = model.GetValue(iter, 0);

            if (obj is Solnerel.Types.Key key)
            {
                // Keys missing from the translation table still get a label, their enum name, and
                // the gap is logged.
                if (KeyTranslator.StringFromExtioSettings.TryGetValue(key, out string stringKey))
                {
                    (cell as CellRendererText).Text = stringKey;
                }
                else
                {
                    (cell as CellRendererText).Text = key.ToString();
                    Log.Warn($"{key} not found in {nameof(KeyTranslator.StringFromExtioSettings)}");
                }
            }
        }

        /// <summary>
        /// A new selection in the transmitter list refreshes every selection-dependent control.
        /// </summary>
        private void OnTxListSelectionChangedHandler(object sender, EventArgs e)
        {
            this.UpdateSelectionControls(selectionChanged: true);
        }

        /// <summary>
        /// Returns true only if every apply step succeeded. The transmitter mirror settings are
        /// applied first, and the receiver's common settings follow only if that step worked.
        /// baseErrorText is a format string whose {0} and {1} receive "succeeded" or "failed" for
        /// the first and second results.
        /// </summary>
        private bool AttemptToApplyMirrorSettings(CommonSettings commonSettingsUpdated, string titleError, string baseErrorText, string transmitterUuid, bool updateTx)
        {
            List<Result> applyResults = new List<Result>();
            bool hadError = false;

            if (updateTx)
            {
                AggregateResult ar = null;

                // A missing UUID is treated the same as an invalid-argument result from the
                // receiver.
                if (!String.IsNullOrWhiteSpace(transmitterUuid))
                {
                    ar = Receiver.UpdateTxMirrorSettings(transmitterUuid, Extio3Device.GetMirrorSettingsClone(commonSettingsUpdated));
                }
                else
                {
                    ar = new AggregateResult(ResultValue.InvalidArgument);
                }

                // An invalid-argument result is swapped for a generic failure and marks hadError.
                // This adds the mirror-settings error text and makes the dialog a warning instead
                // of an error.
                if (ar.Value != ResultValue.InvalidArgument)
                {
                    applyResults.Add(ar);
                }
                else
                {
                    hadError = true;
                    baseErrorText += $"{Environment.NewLine}{Environment.NewLine}{StringHelper.LoadString("ApplyMirrorSettingsError")}";
                    applyResults.Add(new AggregateResult(ResultValue.Generic_Failure));
                }
            }
            else
            {
                // When the transmitter is not to be updated, the failure entry is added together
                // with the text saying the transmitter settings are correct.
                baseErrorText += $"{Environment.NewLine}{StringHelper.LoadString("ApplyMirrorSettings_TxSettingsCorrect")}";
                applyResults.Add(new AggregateResult(ResultValue.Generic_Failure));
            }

            // The receiver settings are written only when all earlier results succeeded. Only the
            // first item of the returned tuple is kept.
            if (applyResults.All(r => r.IsSuccess))
            {
                applyResults.Add(Receiver.SetSettings(commonSettingsUpdated, null).Item1);
            }

            // The mirror controls are refreshed before any error dialog, whatever the outcome.
            this.UpdateMirrorSettingsControls();

            var aggregateResult = new AggregateResult(applyResults);

            // When the receiver step never ran, there is no second result, so
            // ElementAtOrDefault(1) is null and {1} reads "failed".
            string errorText = String.Format(baseErrorText,
                                             aggregateResult.Results.ElementAtOrDefault(0)?.IsSuccess ?? false ? "succeeded" : "failed",
                                             aggregateResult.Results.ElementAtOrDefault(1)?.IsSuccess ?? false ? "succeeded" : "failed");

            if (aggregateResult.IsSuccess == false)
            {
                Log.Warn(aggregateResult);
                MessageDialog dialog = new MessageDialog(this, titleError, errorText, aggregateResult.Details, hadError ? MessageType.Warning : MessageType.Error, ButtonsType.Ok);
                dialog.Run(null, HideNotificationWindow.None);
            }

            return aggregateResult.IsSuccess;
        }

        /// <summary>
        /// The icon, the update-all-mirror-settings button and the separator are shown or hidden
        /// together. Hiding also clears the tooltip so that old text is not kept.
        /// </summary>
        private void UpdateTopRightControlsAndTooltip(bool showIcon, string tooltip = null)
        {
            //Top right corner
            if (showIcon)
            {
                this.OSD_Image_TopRightIcon.Show();
                this.OSD_Image_TopRightIcon.TooltipText = tooltip;
                this.OSD_Button_UpdateAllMirrorSettings.Show();
                this.OSD_VSeparator_KeyboardLanguage.Show();
            }
            else
            {
                this.OSD_Image_TopRightIcon.Hide();
                this.OSD_Image_TopRightIcon.TooltipText = null;
                this.OSD_Button_UpdateAllMirrorSettings.Hide();
                this.OSD_VSeparator_KeyboardLanguage.Hide();
            }
        }

        /// <summary>
        /// While an aggregation is being configured, selection changes leave every control alone.
        /// The steps run in order: buttons, detail visibility, details, transmitter settings, then
        /// fixed EDID settings in point-to-point mode only.
        /// </summary>
        private void UpdateSelectionControls(bool selectionChanged = false)
        {
            if (this.aggregationConfigInProgress)
            {
                return;
            }

            this.UpdateSelectionButton();
            this.UpdateSelectionDetailsVisibility();
            this.UpdateSelectionDetails();
            this.UpdateTxSettingsControls();
            if (Receiver.IsPointToPointModeEnabled)
            {
                this.UpdateFixedEdidSettingsControls();
            }
        }

        private void UpdateSelectionButton()
        {
            try
            {
                // Set for the whole method so the sensitivity changes below happen under the flag.
                // The finally block clears it on every path, including the early return.
                internalUpdate = true;

                IConnectableItem selectedItem;
                ListStoreItemInfo selectedItemInfo;
                IConnectableItem connectedItem;
                ListStoreItemDetails selectedItemDetails;
                ListStoreItemSettings selectedItemSettings;
                ListStoreItemStreams selectedItemStreams;
                ListStoreItemNetworkInformation selectedItemNetInformation;

                // When nothing usable is selected, the action buttons are disabled. In
                // point-to-point mode, refresh stays available only while an out-of-subnet
                // transmitter snapshot exists.
                if (!GetSelectedItem(out selectedItem, out selectedItemInfo, out selectedItemDetails, out selectedItemSettings, out selectedItemStreams, out selectedItemNetInformation)
                || selectedItem == null
                || selectedItemInfo == null)
                {
                    this.OSD_Button_AttemptWakeup.Sensitive = false;
                    this.OSD_Button_Connect.Sensitive = false;
                    this.OSD_Button_Disconnect.Sensitive = false;
                    this.OSD_Button_Close.Sensitive = false;

                    if (Receiver.IsPointToPointModeEnabled)
                    {
                        this.OSD_Button_PointToPointTxReboot.Sensitive = false;
                        this.OSD_Button_RefreshConnection.Sensitive = Receiver.TransmitterMonitor.P2PSnapshotfTXOutOfSubnet != null;
                        this.OSD_Button_UpdateAllMirrorSettings.Sensitive = false;
                        this.OSD_Button_AttemptWakeup.Sensitive = false;
                    }

                    return;
                }

                connectedItem = Receiver.ConnectionsController.ConnectedItem;

                // Functionnal buttons

                //Wake up
                if (Receiver.IsPointToPointModeEnabled)
                {
                    // In point-to-point mode, wake-up also needs an Ethernet interface in the
                    // common settings.
                    this.OSD_Button_AttemptWakeup.Sensitive = selectedItemInfo.CanBeWakenUp && (LatestCommonSettings.EthernetInterface != null);
                }
                else
                {
                    this.OSD_Button_AttemptWakeup.Sensitive = selectedItemInfo.CanBeWakenUp;
                }
                //Connect
                this.OSD_Button_Connect.Sensitive = !ReferenceEquals(selectedItem, connectedItem) && selectedItemInfo.IsConnectable;
                this.OSD_Button_RefreshConnection.Sensitive = ReferenceEquals(connectedItem, selectedItem);

                // In network mode, Close and Disconnect depend only on whether anything is
                // connected, not on the selection. In point-to-point mode, Reboot, Close and
                // Update-all follow whether the selected transmitter is connectable.
                if (Receiver.IsPointToPointModeEnabled == false)
                {
                    //Close
                    this.OSD_Button_Close.Sensitive = connectedItem != null;
                    this.OSD_Button_Disconnect.Sensitive = connectedItem != null;
                }
                else
                {
                    bool transmitterExistAsConnectableItem = selectedItemInfo.IsConnectable;
                    this.OSD_Button_PointToPointTxReboot.Sensitive = transmitterExistAsConnectableItem;
                    this.OSD_Button_Close.Sensitive = transmitterExistAsConnectableItem;
                    this.OSD_Button_UpdateAllMirrorSettings.Sensitive = transmitterExistAsConnectableItem;
                }

                // The aggregation-done box is shown only when the selection is an aggregation.
                if (selectedItem.IsAggregation)
                {
                    this.OSD_HBox_AggregationDone.Show();
                }
                else
                {
                    this.OSD_HBox_AggregationDone.Hide();
                }
            }
            finally
            {
                internalUpdate = false;
            }
        }
    }
}
