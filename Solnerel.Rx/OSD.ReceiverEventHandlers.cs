/*
 * Drives the receiver's on-screen display window: it fills the audio combo boxes, builds the
 * physical monitor layout preview, and keeps the aggregation selection icon view matched to the
 * transmitters of the selected item. It also runs the layout, aggregation and removal dialogs and
 * copies device logs to a USB drive. The handlers that take a sender store the new receiver state
 * in a field and pass it to a progress object. The ...ProgressHandler methods take the same
 * argument types and refresh the widgets. Work outside the GTK thread, such as the USB log copy,
 * touches widgets only through UIManager.ScheduleOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.KeepAlive;
using Gdk;
using Gtk;
using Utilities.Device;
using EventArgs = System.EventArgs;
using Key = Gdk.Key;
using GLib;
using Solnerel.Types;
using Utilities;
using Action = System.Action;
using System.Diagnostics;
using System.Xml.Linq;

namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        /// <summary>
        /// Each of the four combo box models must be a ListStore, because the as casts below are
        /// dereferenced without a check. Sorting every model ascending on column 0 makes the
        /// appended entries appear alphabetically rather than in insertion order.
        /// </summary>
        private void InitAudioAggregation()
        {
            var OSD_Combobox_HeadphoneModel = OSD_Combobox_Headphone.Model as ListStore;
            var OSD_Combobox_LineoutModel = OSD_Combobox_Lineout.Model as ListStore;
            var OSD_Combobox_BackchannelModel = OSD_Combobox_Backchannel.Model as ListStore;
            var OSD_Combobox_BackchannelDestinationModel = OSD_Combobox_BackchannelDestination.Model as ListStore;

            OSD_Combobox_HeadphoneModel.SetSortColumnId(0, SortType.Ascending);
            OSD_Combobox_LineoutModel.SetSortColumnId(0, SortType.Ascending);
            OSD_Combobox_BackchannelModel.SetSortColumnId(0, SortType.Ascending);
            OSD_Combobox_BackchannelDestinationModel.SetSortColumnId(0, SortType.Ascending);

            var audioOutputSourceTypes = new List<string>(3);

            audioOutputSourceTypes.Add(StringHelper.LoadString(AudioOutputSource.Enabled));
            audioOutputSourceTypes.Add(StringHelper.LoadString(AudioOutputSource.Backchannel));

            // Headphone and line-out offer the same two source choices, so one list feeds both.
            foreach (var audioOutputSource in audioOutputSourceTypes)
            {
                OSD_Combobox_Headphone.AppendText(audioOutputSource);
                OSD_Combobox_Lineout.AppendText(audioOutputSource);
            }

            OSD_Combobox_Backchannel.AppendText(StringHelper.LoadString(RxBackChannelAudioSource.Disabled));
            OSD_Combobox_Backchannel.AppendText(StringHelper.LoadString(RxBackChannelAudioSource.AllOnlineTxs));
            OSD_Combobox_Backchannel.AppendText(StringHelper.LoadString(RxBackChannelAudioSource.AllTxsInDisplayLayout));
            OSD_Combobox_Backchannel.AppendText(StringHelper.LoadString(RxBackChannelAudioSource.AllTxsInFullscreenActiveLayouts));

            // The destination controls only react to later selection changes; this method does not
            // set their starting sensitivity.
            OSD_Combobox_Backchannel.Changed += OnComboBoxBackchannelChanged;
        }

        /// <summary>
        /// The test compares the shown text with a cached localized string, so
        /// cachedOSDStrings["RxBackChannelAudioSource_Disabled"] must equal the text appended for
        /// RxBackChannelAudioSource.Disabled. With nothing selected, ActiveText is null, which
        /// differs from that string, so the destination controls become sensitive.
        /// </summary>
        private void OnComboBoxBackchannelChanged(object sender, EventArgs e)
        {
            // Ability to confgure the destination. In any other case it is an absolutly useless configuration
            bool sensitive = OSD_Combobox_Backchannel.ActiveText != cachedOSDStrings["RxBackChannelAudioSource_Disabled"];

            OSD_Label_AudioSendTo.Sensitive = sensitive;
            OSD_Combobox_BackchannelDestination.Sensitive = sensitive;
            
        }

        /// <summary>
        /// Builds a new two-column store (output id text, scaled monitor image) on every call and
        /// swaps it in. If the receiver has no physical layout, it returns before touching the view
        /// and leaves the current model in place. For ordered outputs [Out2, Undefined, Out1], the
        /// Undefined entry is skipped and two rows are added. When nothing was selected before, the
        /// Out2 row is selected.
        /// </summary>
        private void CreateAndPopulateIconviewPhysicalLayout(IconView iconView)
        {
            var physicalMonitorsLayout = Receiver.PhysicalMonitorsLayout;

            if (physicalMonitorsLayout == null)
            {
                return;
            }

            // The selection is captured before the model is replaced. An earlier selected path is
            // then reused by position in the new store.
            var selectedItems = iconView.SelectedItems;
            var iconviewItemsStore = new ListStore(typeof(string), typeof(Pixbuf));

            iconView.PixbufColumn = 1;
            iconView.ModifyBase(StateType.Normal, new Gdk.Color(237, 236, 235));
            iconView.Model = iconviewItemsStore;

            TreePath selectedPath = null;

            foreach (var rxDisplayOutputId in physicalMonitorsLayout.OrderedOutputs)
            {
                if (rxDisplayOutputId != RxDisplayOutputId.Undefined)
                {
                    var monitorPixbuf = DragDropLayout.GetMonitorPixbuf(rxDisplayOutputId.ToIndex());
                    // Monitor images are shrunk to 75% with integer truncation, so a 201x121 image
                    // becomes 150x90.
                    var iter = iconviewItemsStore.AppendValues(rxDisplayOutputId.ToString(), monitorPixbuf.ScaleSimple((int)(monitorPixbuf.Width * 0.75), (int)(monitorPixbuf.Height * 0.75), InterpType.Bilinear));

                    // Only the output at index 0 of OrderedOutputs can give the default selection.
                    // If that entry is Undefined and nothing was selected, selectedPath stays
                    // null.
                    if (physicalMonitorsLayout.OrderedOutputs.IndexOf(rxDisplayOutputId) == 0 && !selectedItems.Any())
                    {
                        selectedPath = iconView.Model.GetPath(iter);
                    }
                    else if (selectedItems.Any())
                    {
                        selectedPath = selectedItems[0];
                    }
                }
            }

            foreach (var cell in iconView.Cells)
            {
                cell.Xalign = 0.5f;
                cell.Yalign = 0.5f;
            }

            uint columns, rows;
            // The preview's column count follows the layout grid, so a 2x2 layout wraps its four
            // monitors into two rows.
            physicalMonitorsLayout.MonitorsLayout.GetColumnsAndRowsCount(out columns, out rows);
            iconView.Columns = (int)columns;

            iconView.SelectPath(selectedPath);
        }

        /// <summary>
        /// Reconciles the aggregation selection store with a set of transmitter ids. That set is
        /// the selected transmitter's uuid, or all transmitters in the selected aggregation's
        /// display layouts. Store columns are 0 image, 1 id, 2 description. CreateIconviewInfoItem
        /// must have installed the ListStore model first, because the cast on the next lines is not
        /// checked.
        /// </summary>
        private void UpdateIconviewInfoItem(ListStoreItemInfo selectedItemInfo, ListStoreItemDetails selectedItemDetails)
        {
            var transmitterInfo = selectedItemInfo as ListStoreItemInfoTransmitter;
            var aggregationDetails = selectedItemDetails as ListStoreItemDetailsAggregation;
            var iconviewItemsStore = OSD_IconView_AggregationSelection.Model as ListStore;
            var newStore = false;
            var dic = new Dictionary<string, TreeIter>(4); 
            TreeIter iter;

            // Maps each non-blank id to its row. The Audio row is only noted, not mapped, so the
            // removal pass below never deletes it.
            if (iconviewItemsStore.GetIterFirst(out iter))
            {
                do
                {
                    var text = iconviewItemsStore.GetValue(iter, 1) as string;

                    if (text == null || string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }

                    if (text == cachedOSDStrings["Audio"])
                    {
                        newStore = true;
                    }
                    else
                    {
                        dic[text] = iter;
                    }
                }
                while (iconviewItemsStore.IterNext(ref iter));
            }

            // The Audio row is added once, and only while audio is enabled. When audio is
            // disabled, an Audio row that already exists is not removed here.
            if (newStore == false && !LatestCommonSettings.DisableAudio)
            {
                // The Audio text goes into both text columns. This lets the walk above find it
                // through column 1 and lets the sort function pin it first through column 2.
                iconviewItemsStore.AppendValues(Audio, cachedOSDStrings["Audio"], cachedOSDStrings["Audio"]);
            }

            // When the selection is neither a transmitter nor an aggregation, the set stays empty,
            // so every transmitter row is removed and only Audio can remain.
            var idSet = new HashSet<string>();
            //Filling the set of id
            if (transmitterInfo != null)
            {
                idSet.Add(transmitterInfo.Uuid);
            }
            else if (aggregationDetails != null)
            {
                idSet.UnionWith(aggregationDetails.Mapping.RetrieveTransmittersInDisplayLayouts());    
            }

            //Find the name of the transmitter
            string textSelected = null;
            if (OSD_IconView_AggregationSelection.SelectedItems.ElementAtOrDefault(0) is TreePath selection)
            {
                if (iconviewItemsStore.GetIter(out iter, selection))
                {
                    textSelected = iconviewItemsStore.GetValue(iter, 1) as string;

                }
            }

            // For example, with store ids {A, B} and wanted ids {B, C}, B is refreshed, A is
            // removed and C is appended. The three sequences read only dic and idSet, which are
            // not changed below.
            var intersect = dic.Keys.Intersect(idSet);
            var leftRest = dic.Keys.Except(idSet);
            var rightRest = idSet.Except(dic.Keys);

            foreach (var id in intersect)
            {
                if (dic.TryGetValue(id, out var iter2))
                {
                    var oldPixbuf = iconviewItemsStore.GetValue(iter2, 0) as Pixbuf;
                    var oldDescriptionText = iconviewItemsStore.GetValue(iter2, 2) as string;

                    //Get the session info to set the right pixbuf
                    GetSessionInfo(id, out var detailedDeviceType, out var newDescriptionText);

                   

                    // An existing image is never replaced. When the device type is Undefined, the
                    // row stays without an image, so a later call can still fill it.
                    if (oldPixbuf == null)
                    {
                        Pixbuf newPixbuf = null;

                        if (detailedDeviceType != DetailedDeviceType.Undefined)
                        {
                            // Each row gets its own copy of the shared Appliance or Board image.
                            newPixbuf = detailedDeviceType.IsAppliance() ? Appliance.Copy() : Board.Copy();
                            iconviewItemsStore.SetValue(iter2, 0, newPixbuf);
                        }
                    }

                    // A blank or unchanged description leaves the old text, so missing session
                    // data never clears a known name.
                    if (string.IsNullOrWhiteSpace(newDescriptionText) == false && newDescriptionText != oldDescriptionText)
                    {
                        iconviewItemsStore.SetValue(iter2, 2, newDescriptionText);
                    }
                }
            }

            foreach (var id in leftRest)
            {
                if (dic.TryGetValue(id, out var iter2))
                {
                    iconviewItemsStore.Remove(ref iter2);
                }
            }

            foreach (var id in rightRest)
            {
                //Get the session info to set the right pixbuf
                GetSessionInfo(id, out var detailedDeviceType2, out var newDescriptionText2);
                Pixbuf newPixbuf2 = null;

                if (detailedDeviceType2 != DetailedDeviceType.Undefined)
                {
                    newPixbuf2 = detailedDeviceType2.IsAppliance() ? Appliance.Copy() : Board.Copy();
                }

                // New rows are appended even without an image or description. The store's sort on
                // column 2 then places them.
                iconviewItemsStore.AppendValues(newPixbuf2, id, newDescriptionText2);
            }

            // When nothing is selected, the default selection skips the Audio row, which sorts
            // first. With rows [Audio, TxA, TxB], TxA is selected. With Audio alone, IterNext
            // fails and Audio itself is selected.
            if (OSD_IconView_AggregationSelection.SelectedItems.Length == 0)
            {
                TreeIter iter2;

                if (OSD_IconView_AggregationSelection.Model.GetIterFirst(out iter2))
                {
                    var first = iter2;

                    var moveNext = false;

                    if (!LatestCommonSettings.DisableAudio)
                    {
                        moveNext = OSD_IconView_AggregationSelection.Model.IterNext(ref iter2);
                    }

                    OSD_IconView_AggregationSelection.SelectPath(OSD_IconView_AggregationSelection.Model.GetPath(moveNext ? iter2 : first));
                }
            }
        }

        /// <summary>
        /// Creates the aggregation selection store (image, id, description) and attaches it to the
        /// icon view. Rows are sorted by description, with the Audio row always on top and the rest
        /// compared case-insensitively. For example, "Bravo", Audio and "alpha" sort as Audio,
        /// "alpha", "Bravo".
        /// </summary>
        private void CreateIconviewInfoItem()
        {
            var store = new ListStore(typeof(Pixbuf), typeof(string), typeof(string));

            store.SetSortFunc(2, delegate(ITreeModel model, TreeIter a, TreeIter b)
            {
                var textA = model.GetValue(a, 2) as string;
                var textB = model.GetValue(b, 2) as string;

                if (textA == cachedOSDStrings["Audio"])
                {
                    return -1;
                }
                else if (textB == cachedOSDStrings["Audio"])
                {
                    return 1;
                }

                // string.Compare puts a null description before any text, so rows with no
                // description yet sort right after Audio.
                return string.Compare(textA, textB, true);
            });

            store.SetSortColumnId(2, SortType.Ascending);

            OSD_IconView_AggregationSelection.Model = store;
            OSD_IconView_AggregationSelection.PixbufColumn = 0;
            OSD_IconView_AggregationSelection.TextColumn = 2;
            // The icon view shows the description as the label and the id as the tooltip.
            OSD_IconView_AggregationSelection.TooltipColumn = 1;
            OSD_IconView_AggregationSelection.SelectionChanged += OnItemIconviewSelectionChanged;
        }

        private void OnEditLayoutClicked(object sender, EventArgs e)
        {
            StartPhysicalLayoutDialog();
        }

        /// <summary>
        /// Unlike CreateAndPopulateIconviewPhysicalLayout, this method needs
        /// Receiver.PhysicalMonitorsLayout to be non-null, because it is dereferenced when the
        /// dialog is built. Nothing changes unless the dialog ends with Ok.
        /// </summary>
        private void StartPhysicalLayoutDialog()
        {
            var dialog = new ConfigureLayoutDialog(this, StringHelper.LoadString("EditPhysicalLayout_Title"), latestCommonInformation.DetailedDeviceType.VideoIOCount(), Receiver.PhysicalMonitorsLayout.MonitorsLayout);

            dialog.Run(out var updatedLayout);

            if (dialog.ResponseType == ResponseType.Ok)
            {
                // The new layout is stored first, so the preview rebuild and the drop table both
                // read it.
                Receiver.PhysicalMonitorsLayout = updatedLayout;
                updatedLayout.MonitorsLayout.GetColumnsAndRowsCount(out var columns, out var rows);
                CreateAndPopulateIconviewPhysicalLayout(OSD_IconView_PhysicalLayoutPreview);

                if (dragDropMainWindowAggregation != null)
                {
                    //Update the aggregation layout table
                    dragDropMainWindowAggregation.UnregisterStreamedInputsChanged();
                    // The aggregation drop table is rebuilt to the new grid size, such as 2
                    // columns by 1 row for two side-by-side monitors.
                    dragDropMainWindowAggregation.BuildDropTable(columns, rows, Receiver.PhysicalMonitorsLayout);
                }
            }
        }

        private void OnEditAggregationClicked(object sender, EventArgs e)
        {
            // The mapping passed on is null when the selected item is not an aggregation.
            // SetAggregationTable then gets a null mapping together with a possibly null info.
            GetSelectedItem(out var symmetricTransceiver, out var selectedItemInfo, out var selectedItemDetails, out var selectedItemSettings, out var selectedItemStreams, out var selectedItemNetworkInformation);

            // Remembers which item is being edited, so later saving can refer to it.
            editingConnectableItem = symmetricTransceiver;

            var itemDetailsAggregation = selectedItemDetails as ListStoreItemDetailsAggregation;
            var itemInfoAggregation = selectedItemInfo as ListStoreItemInfoAggregation;

            SetAggregationTable(itemDetailsAggregation?.Mapping, itemInfoAggregation);
        }

        /// <summary>
        /// Acts only after a Yes answer and only if the tree view has a selected item.
        /// </summary>
        private void OnRemoveButtonClicked(object sender, EventArgs e)
        {
            var dialog = new MessageDialog(this, StringHelper.LoadString("RemoveLayout_Title"), StringHelper.LoadString("RemoveLayout_Prompt"), null, MessageType.Warning, ButtonsType.YesNo);

            dialog.Run();

            if (dialog.ResponseType == ResponseType.Yes)
            {
                var symmetricTransceiver = GetTreeviewSelectedItem();

                if (symmetricTransceiver != null)
                {
                    var lstore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();

                    if (lstore.GetIterFirst(out var iter))
                    {
                        // The cursor moves to the first row before removal, so the tree view no
                        // longer points at the item about to be removed.
                        OSD_Treeview_TxList.SetCursor(lstore.GetPath(iter), OSD_Treeview_TxList.GetColumn(0), false);
                    }

                    RemoveAggregation(symmetricTransceiver);
                    // The aggregation marks are refreshed after the controller has dropped the
                    // item.
                    Receiver.UpdateAggregationMarkInfo();
                }
            }
        }

        /// <summary>
        /// Only ConnectableItem instances are handled, and any other implementation is ignored. The
        /// saved user configuration is keyed by the item's name and the user name shown in the
        /// window.
        /// </summary>
        private void RemoveAggregation(IConnectableItem iConnectableItem)
        {
            if (iConnectableItem is ConnectableItem connectableItem)
            {
                SettingsFileManager.Instance.RemoveUserAggregationConfiguration(connectableItem.ItemInfo.Name, OSD_Label_UserName.Text);
                Receiver.ConnectionsController.Remove(connectableItem);
            }
        }

        /// <summary>
        /// Shows the streams section only when remote-only selection is off and the connected item
        /// is selected. That item must also be an aggregation with at least one full-screen display
        /// output layout. In every other case the section is hidden. The button and label refreshes
        /// at the end run on every call.
        /// </summary>
        private void ConnectedItemChangedProgressHandler(ConnectedItemChangedEventArgs e)
        {
            var staticTopologyIsEnabled = false;

            if (!latestReceiverSettings.RemoteTransmitterSelectionOnly)
            {
                if (e?.Item != null)
                {
                    SelectConnectableItem(e.Item);
                    var hasSelectedItem = GetSelectedItem(out var symmetricTransceiver, out var selectedItemInfo, out var selectedItemDetails, out var selectedItemSettings, out var selectedItemStreams, out var selectedItemNetworkInformation);

                    if (hasSelectedItem && selectedItemDetails is ListStoreItemDetailsAggregation aggregation)
                    {
                        // Null layout entries are skipped, so an aggregation with some unset
                        // outputs can still enable the streams section.
                        if (aggregation.Mapping.DisplayOutputLayoutById.Values.Any(o => o != null && o.Layout == DisplayOutputLayoutType.FullScreen))
                        {
                            var selectedGraphicLink = aggregation.Mapping.DisplayOutputLayoutById.Values.FirstOrDefault(o => o?.Layout == DisplayOutputLayoutType.FullScreen)?.GetFullScreenStream();
                            staticTopologyIsEnabled = true;

                            SelectConnectedDynamicStream();
                        }
                        else
                        {
                            staticTopologyIsEnabled = false;
                        }
                    }
                    else
                    {
                        staticTopologyIsEnabled = false;
                    }
                }
                else if (OSD_Notebook_Middle.CurrentPage == (int)NotebookIndex.Sources && selectionSave == null) //Page 0 is Transmitter selection
                {
                    // There's nothing to select, and we're on the transmitter page : force focus
                    OSD_Treeview_TxList.GrabFocus();
                }
            }

            if (staticTopologyIsEnabled)
            {
                OSD_Label_StreamsTitle_MU.Show();
                OSD_VBox_Streams.Show();
            }
            else
            {
                OSD_Label_StreamsTitle_MU.Hide();
                OSD_VBox_Streams.Hide();
            }

            UpdateSelectionButton();
            UpdateTxSettingsControls();
            UpdateStreamSelectionButton();

            UpdatePointToPointLabelInfoState();
        }

        /// <summary>
        /// This method and the similar ones below relay events through progress objects. If the
        /// progress object is null, the event is dropped.
        /// </summary>
        private void OnSourceControllerConnectedItemChanged(object sender, ConnectedItemChangedEventArgs e)
        {
            connectedItemChangedProgress?.Report(e);
        }

        /// <summary>
        /// Language changes may arrive off the GTK thread, so the control refresh is queued on the
        /// main thread.
        /// </summary>
        private void LanguageHelper_LanguageChanged(object sender, EventArgs e)
        {
            UIManager.ScheduleOnMainThread(UpdateControls);
        }

        private void OnListStoreItemChanged(object sender, ConnectableItemChangedEventArgs e)
        {
            connectableItemChangedProgress?.Report(e);
        }

        private void CommonInformationChangedHandler(object sender, EventArgs<CommonInformation> e)
        {
            // The value is cached before reporting, so other methods can read the latest
            // information.
            latestCommonInformation = e.Value;
            commonInformationChangedProgress?.Report(e);
        }

        /// <summary>
        /// Copies receiver and transmitter log packages to a USB drive and reports the outcome. A
        /// false first tuple item only re-enables the Logs button. Otherwise the steps run in
        /// order: show a copying notice, wait for transmitter logs, build the receiver package,
        /// then find, mount, fill and unmount the drive. Each failing step adds an error result.
        /// The calling thread blocks throughout, and widgets are touched only through scheduled
        /// callbacks.
        /// </summary>
        private void USBDeviceGetLogsReady(object sender, AppAndDevice.EventArgs<ValueTuple<bool, USBDeviceInfo>> arg)
        {
            if (arg.Value.Item1 == false)
            {
                UIManager.ScheduleOnMainThread(() =>
                {
                    OSD_Button_Logs.Sensitive = true;
                });
                return;
            }

            MessageType messageType = MessageType.Warning;
            string messageTitle = StringHelper.LoadString("GetLogs_DialogTitle");

            PackageDetails rxZipDetails = null;
            var exitCodeCopy = 0;

            List<Result> listResultsCopyStatus = new List<Result>();

            var txCopySuccess = false;
            var rxCopySuccess = false;

            messageType = MessageType.Info;
            string messageDescription = StringHelper.LoadString("GetLogs_Copying");
            // Marked shown here, before the copy can end and mark it hidden; the message takes its text anew, as
            // messageDescription may hold the result's by the time it shows.
            hideNotificationValueByHideNotificationWindow[HideNotificationWindow.LogsCopy] = false;

            UIManager.ScheduleOnMainThread(() =>
            {
                ShowMessage((messageType, ButtonsType.None, messageTitle, StringHelper.LoadString("GetLogs_Copying"), null, HideNotificationWindow.LogsCopy));
            });

            AggregateResult txZipDetails = null;

            // Wait blocks until the transmitter logs are gathered. A faulted task is rethrown here
            // as an AggregateException, outside any try block.
            using (var task = Receiver.GetTxLogsAsync())
            {
                task.Wait();
                txZipDetails = task.Result;
            }

            Log.Debug(txZipDetails, nameof(USBDeviceGetLogsReady));
            listResultsCopyStatus.Add(txZipDetails);

            try
            {
                // The cleanup script's delete_expired pass runs before the receiver package is
                // built.
                DeviceHelper.ExecuteProcess("/usr/local/bin/clean_logs.sh", "delete_expired", ProcessStartType.Sudo);

                rxZipDetails = Receiver.GeneratePackageLogsFile("logs");
                listResultsCopyStatus.Add(rxZipDetails.Result);
            }
            catch (Exception generationException)
            {
                Log.Debug($"Failed to copy logs to mass storage: {generationException}", nameof(USBDeviceGetLogsReady));
                // On failure rxZipDetails stays null, so the whole USB copy step below is skipped.
                listResultsCopyStatus.Add(new AggregateResult(ResultValue.ServerIOError, "Failed to generate receiver logs.", generationException.ToString()));
            }


            // The drive is used only when the receiver package succeeded; a transmitter success
            // alone does not start copying.
            var usbResponse = rxZipDetails?.Result;
            if (usbResponse != null && (bool)usbResponse)
            {
                try
                {
                    // The serial number is reduced to letters, digits, '-', '_' and '.' before it
                    // is passed to the script, and a null serial becomes empty. For example, "AB
                    // 12/x" becomes "AB12x".
                    var serialNumber = new string((arg.Value.Item2.SerialNumber ?? "").Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.').ToArray());
                    // The script prints the drive's device path on standard output, and a non-zero
                    // exit code aborts the copy.
                    exitCodeCopy = DeviceHelper.ExecuteProcess("/usr/local/bin/get-usb-drive-device.sh", serialNumber, ProcessStartType.Sudo, out var drivePath, true, out var stderr);

                    if (exitCodeCopy != 0)
                    {
                        Log.Error($"Impossible to retrieve USB drive. {stderr}", nameof(USBDeviceGetLogsReady));
                        throw new DriveNotFoundException("Impossible to retrieve USB drive.");
                    }

                    Log.Debug($"Drive path: {drivePath}", nameof(USBDeviceGetLogsReady));

                    // CreateDirectory does nothing if the mount point already exists.
                    Directory.CreateDirectory("/media/usb-drive-getlogs");

                    exitCodeCopy = DeviceHelper.ExecuteProcess("mount", $"{drivePath} /media/usb-drive-getlogs", ProcessStartType.Sudo, out var stdout, true, out stderr);

                    if (exitCodeCopy != 0)
                    {
                        Log.Error($"Failed to mount the USB drive {drivePath} {stderr}",
                            nameof(USBDeviceGetLogsReady));
                        throw new IOException($"Failed to mount the USB drive {drivePath}");
                    }

                    Log.Debug($"{drivePath} successfully mounted at /media/usb-drive-getlogs", nameof(USBDeviceGetLogsReady));


                    // Receiver logs are always copied once mounted. Transmitter logs are copied
                    // only when the transmitter result tests true.
                    rxCopySuccess = CopyLogs("/tmp/zip/logs/");
                    if (txZipDetails)
                    {
                        txCopySuccess = CopyLogs("/tmp/tx_zip/logs/");
                    }

                    exitCodeCopy = DeviceHelper.ExecuteProcess("umount", "/media/usb-drive-getlogs", ProcessStartType.Sudo, out var stdoutUmount, true, out var stderrUmount);

                    if (exitCodeCopy != 0)
                    {
                        Log.Error($"Failed to unmount the USB drive {drivePath} {stderrUmount}",
                            nameof(USBDeviceGetLogsReady));
                        throw new IOException($"Failed to unmount the USB drive {drivePath}");
                    }
                }
                catch (Exception e)
                {
                    listResultsCopyStatus.Add(new AggregateResult(ResultValue.ServerIOError,
                        "Failed to copy logs on the USB mass storage device.", e.ToString()));
                }
            }

            // The copying notice is marked hidden and the USB device is handed back before the
            // final message is shown.
            hideNotificationValueByHideNotificationWindow[HideNotificationWindow.LogsCopy] = true;
            Receiver.UsbController.ForceUsbToOSD(arg.Value.Item2, false);

            var aggregateResult = new AggregateResult(listResultsCopyStatus);

            // Full success needs every collected result to succeed. Otherwise any single
            // successful copy gives a two-line partial report. For example, transmitter copied and
            // receiver not gives the "TxCopySuccess" text, a newline, then the "RxCopyFail" text.
            if (aggregateResult)
            {
                messageDescription = StringHelper.LoadString("GetLogs_Success");
            }
            else if (txCopySuccess || rxCopySuccess)
            {
                var copyText = StringHelper.LoadString(txCopySuccess ? "GetLogs_TxCopySuccess" : "GetLogs_TxCopyFail");
                var copyTextRx = StringHelper.LoadString(rxCopySuccess ? "GetLogs_RxCopySuccess" : "GetLogs_RxCopyFail");
                messageDescription = copyText + Environment.NewLine + copyTextRx;
            }
            else
            {
                messageDescription = StringHelper.LoadString("GetLogs_OperationFail");
            }

            UIManager.ScheduleOnMainThread(() =>
            {
                // The closure runs after messageDescription has its final value, so it shows the
                // summary rather than the copying text.
                ShowMessage((messageType, ButtonsType.Close, messageTitle, messageDescription, aggregateResult, HideNotificationWindow.None));
            });

            // Copies every .zip file at the top level of sourcePath to the drive root, overwriting
            // files with the same name. It returns true even when there are no zip files. A
            // missing folder raises DirectoryNotFoundException, an IOException, and gives false.
            // Other exception types propagate to the caller's catch.
            bool CopyLogs(string sourcePath)
            {
                try
                {
                    var zipFiles = Directory.GetFiles(sourcePath, "*.zip");

                    foreach (var zipPath in zipFiles)
                    {
                        if (zipPath != null)
                        {
                            var filename = System.IO.Path.GetFileName(zipPath);
                            var destPath = System.IO.Path.Combine("/media/usb-drive-getlogs/", filename);

                            File.Copy(zipPath, destPath, true);
                            Log.Debug($"{filename} copied to USB drive root.", nameof(USBDeviceGetLogsReady));
                        }
                        else
                        {
                            Log.Warn("No zip to copy to USB drive root.", nameof(USBDeviceGetLogsReady));
                        }
                    }
                }
                catch (IOException ioException)
                {
                    Log.Error($"Failed to copy {sourcePath} to the USB drive: {ioException}",
                        nameof(USBDeviceGetLogsReady));
                   return false;
                }
                return true;

            }
        }

        /// <summary>
        /// Input/output and Ethernet controls refresh on every change. The monitor preview is
        /// rebuilt only when the outputs information differs, by !=, from the last value seen here.
        /// </summary>
        private void CommonInformationChangedProgressHandler(EventArgs<CommonInformation> e)
        {
            UpdateReceiverInputsAndOutputsControls();
            UpdateEthernetInformations(e.Value.EthernetInterfaces, KVMClient.UnitURN.Extio3Rx);

            if (e.Value.OutputsInformation != latestOutputInformation)
            {
                latestOutputInformation = e.Value.OutputsInformation;

                var monitorsOrientation = new[]
                {
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor1Orientation,
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor2Orientation,
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor3Orientation,
                    Receiver.OSDViewModel.LocalSettingsViewModel.Monitor4Orientation
                };

                // Only outputs carrying the AVOutput flag are passed on, with the four monitor
                // orientations in monitor order 1 to 4.
                DragDropLayout.OnMonitorsChanged(e.Value.OutputsInformation.Where(o => o.AVSupport.HasFlag(AVCombination.AVOutput)).ToList(), monitorsOrientation);
                CreateAndPopulateIconviewPhysicalLayout(OSD_IconView_PhysicalLayoutPreview);
            }
        }

        private void ReceiverInformationChangedHandler(object sender, EventArgs<RxInformation> e)
        {
            latestReceiverInformation = e.Value;
            receiverInformationChangedProgress?.Report(e);
        }

        private void ReceiverInformationChangedProgressHandler(EventArgs<RxInformation> e)
        {
            UpdateScanNetworkControls();
            // The field is read once into a local, so the null check and the updates below use the
            // same dialog.
            MessageAndWidgetDialog dialog = logRetrievalDialog;
            if (dialog != null)
            {
                // Refreshes the open log retrieval dialog's USB device list. The message below is
                // chosen from the value UpdateListStore returns.
                var usbDeviceFound = UpdateListStore((dialog.Widget as TreeView)?.Model as Gtk.ListStore);

                var message = string.Format(StringHelper.LoadString(usbDeviceFound ? "GetLogs_NoUsbFoundFormat" : "GetLogs_UsbSelectionFormat"), Environment.NewLine);
                dialog.UpdateMessage(message, false);
            }
        }
        /// <summary>
        /// Greys out or enables an audio port's control row from its connection state, choosing the
        /// row by port index. Any other info type, or an unmatched port, changes nothing. For
        /// example, a disconnected output whose PortIndex equals HeadphoneOutputPortIndex disables
        /// OSD_HBox_Headphone. If two port indices are equal, the first branch wins.
        /// </summary>
        private void SetAudioControlsSensitivity<T>(T info)
        {
            var connected = false;

            HBox controlSensitivityChanged = null;

            if (info is OutputInformation outputInformation)
            {
                if (outputInformation.PortIndex == Receiver.LowLevelFrontEndSessionData.HeadphoneOutputPortIndex)
                {
                    controlSensitivityChanged = OSD_HBox_Headphone;
                }
                else if (outputInformation.PortIndex == Receiver.LowLevelFrontEndSessionData.LineOutOutputPortIndex)
                {
                    controlSensitivityChanged = OSD_HBox_LineOut;
                }

                connected = outputInformation.IsConnected;
            }
            else if (info is InputInformation inputInformation)
            {
                if (inputInformation.PortIndex == Receiver.LowLevelFrontEndSessionData.MicrophoneInputPortIndex)
                {
                    controlSensitivityChanged = OSD_HBox_Microphone;
                }
                else if (inputInformation.PortIndex == Receiver.LowLevelFrontEndSessionData.LineInInputPortIndex)
                {
                    controlSensitivityChanged = OSD_HBox_LineIn;
                }

                connected = inputInformation.IsConnected;
            }

            if (controlSensitivityChanged != null)
            {
                controlSensitivityChanged.Sensitive = connected;
            }
        }

        private void CommonSettingsChangedHandler(object sender, EventArgs<CommonSettings> e)
        {
            LatestCommonSettings = e.Value;
            commonSettingsChangedProgress?.Report(e);
        }

        private void Receiver_ReceiverSettingsChangedHandler(object sender, EventArgs<RxSettings> e)
        {
            latestReceiverSettings = e.Value;
            receiverSettingsChangedProgress?.Report(e);
        }


        private void ReceiverSettingsChangedProgressHandler(EventArgs<RxSettings> e)
        {
            // Passes only the receiver settings; the null first argument leaves the other part of
            // the interface unchanged.
            UpdateMainWindowInterface(null, e.Value);
            UpdateScanNetworkControls();
            UpdateSourcesListVisibility();
        }


        private void Receiver_StatisticCreatedHandler(object sender, EventArgs<StatisticSample> e)
        {
            statisticsCreatedProgress?.Report(e);
        }

        /// <summary>
        /// Shows the hottest thermometer reading with one decimal, so readings 41.2 and 47.26 give
        /// "47.3°C". Because the maximum starts at 0, an empty list or all-negative readings show
        /// 0.0°C.
        /// </summary>
        private void Receiver_StatisticCreatedProgressHandler(EventArgs<StatisticSample> e)
        {
            double wTemp = 0;

            foreach (var item in e.Value.CommonStatistics.Thermometers)
            {
                if (wTemp < item.Temperature)
                {
                    wTemp = item.Temperature;
                }
            }

            OSD_LabelRxInfoTemperature.Text = String.Format("{0:N1}°C", wTemp);
        }
        /// <summary>
        /// Any running scan is cancelled before a new one starts. As async void, an exception from
        /// the scan is not returned to the event raiser.
        /// </summary>
        private async void Receiver_NetworkScanRequestedHandlerAsync(object sender, EventArgs e)
        {
            CancelNetworkScan();
           await StartNetworkScanAsync().ConfigureAwait(false);
        }
    }
}
