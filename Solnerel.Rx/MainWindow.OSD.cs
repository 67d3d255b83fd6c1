/*
 * Keeps the on-screen display's source list and stream icon view in step with connectable-item
 * change events, and switches the window into and out of aggregation and tiling configuration.
 * Each change event updates the transmitter list store first, then the per-port stream rows, then
 * recomputes which panels are visible. Rows are located by linear scans that match on item
 * reference, transmitter UUID or stream id. The aggregationConfigInProgress and
 * editingConnectableItem fields are shared across these paths: SetAggregationTable sets the flag,
 * ResetAggregationTable clears both, and the visibility and selection refreshes check the flag.
 * Tiling configuration runs only while aggregation configuration is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using AppAndDevice;

using Gdk;

using GLib;

using Gtk;
using Drag = Gtk.Drag;

using KVMClient;

using Solnerel.KeepAlive;
using Solnerel.ServiceInterface;
using Solnerel.Types;


namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        /// <summary>
        /// Walks the widget tree depth first and returns the given container followed by every
        /// nested container in pre-order. For example, a root holding a box that holds a label
        /// gives [root, box], because the label is not a Gtk.Container.
        /// </summary>
        private List<Gtk.Container> GetAllContainers(Gtk.Container container)
        {
            List<Gtk.Container> childrenList = new List<Gtk.Container>();
            childrenList.Add(container);
            var children = container?.Children;
            foreach (var child in children)
            {
                if (child is Gtk.Container childContainer)
                {
                    // Recursion appends each subtree right after its parent, which keeps the
                    // pre-order.
                    childrenList.AddRange(GetAllContainers(childContainer));
                }
            }
            return childrenList;
        }

        /// <summary>
        /// Scans the unfiltered ListStore behind the transmitter tree view, so the returned iter is
        /// valid for that store's SetValue and Remove calls. Items are compared by reference. On a
        /// false result the out iter must not be used.
        /// </summary>
        private bool TryGetIterByConnectableItem(IConnectableItem referenceConnectableItem, out TreeIter treeIter)
        {
            if (referenceConnectableItem == null)
            {
                treeIter = default(TreeIter); //We return a default TreeIter so the compiler is happy :)
                return false;
            }
            // GetSubModel strips any filter wrapper, so rows hidden by the search filter are still
            // found.
            ListStore liststore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
            bool returnValue = false;
            if (liststore.GetIterFirst(out treeIter)) //We put the found TreeIter in the correct out variable.
            {
                do
                {
                    IConnectableItem connectableItem;
                    object obj = liststore.GetValue(treeIter, (int)ListStoreColumnIndex.IConnectableItem);
                    if ((connectableItem = obj as IConnectableItem) != null)
                    {
                        if (referenceConnectableItem == connectableItem)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                } while (liststore.IterNext(ref treeIter));
            }
            return returnValue;
        }

        /// <summary>
        /// Collects every stream row for one transmitter, one row per video port, and returns true
        /// if at least one matched. The array is empty, not null, when nothing matched.
        /// </summary>
        private bool TryGetItersByTxUuid(string txUuid, out TreeIter[] treeIters)
        {
            const bool FOUNDSOMETHING = true;
            ListStore liststore = OSD_Iconview_Streams.Model.GetSubModel<ListStore>();
            List<TreeIter> _treeIters = new List<TreeIter>();
            bool returnValue = false;
            if (liststore.GetIterFirst(out TreeIter treeIter))
            {
                do
                {
                    StreamId streamId;
                    object obj = liststore.GetValue(treeIter, (int)StreamsListStoreColumnIndex.StreamId);
                    if ((streamId = obj as StreamId) != null)
                    {
                        if (txUuid == streamId.Uuid)
                        {
                            _treeIters.Add(treeIter);
                            // Once a match sets the flag it stays true for the rest of the scan,
                            // so later non-matching rows cannot clear it.
                            returnValue |= FOUNDSOMETHING;
                        }
                    }
                } while (liststore.IterNext(ref treeIter));
            }
            treeIters = _treeIters.ToArray();
            return returnValue;
        }

        /// <summary>
        /// Unlike the other lookups, this one scans the icon view's own model without unwrapping
        /// it, so the iter belongs to that model. Stream ids are compared with StreamId's ==
        /// operator.
        /// </summary>
        private bool TryGetIterByStreamId(StreamId streamIdToFind, out TreeIter treeIter)
        {
            ITreeModel liststore = OSD_Iconview_Streams.Model;
            bool returnValue = false;
            if (liststore.GetIterFirst(out treeIter)) //We put the found TreeIter in the correct out variable.
            {
                do
                {
                    StreamId streamId;
                    object obj = liststore.GetValue(treeIter, (int)StreamsListStoreColumnIndex.StreamId);
                    if ((streamId = obj as StreamId) != null)
                    {
                        if (streamIdToFind == streamId)
                        {
                            returnValue = true;
                            break;
                        }
                    }
                } while (liststore.IterNext(ref treeIter));
            }
            return returnValue;
        }

        /// <summary>
        /// Null events are ignored. Both list stores are updated before visibility is recomputed,
        /// so the row counts used there already include this change.
        /// </summary>
        private void ConnectableItemChangedProgressHandler(ConnectableItemChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            UpdateTreeviewListStoreItem(e);
            UpdateStreamIconviewListStoreItem(e);
            UpdateSourcesListVisibility();
        }

        /// <summary>
        /// Shows or hides the "no source" message, the transmitter list and the paned split based
        /// on the filtered row count, P2P mode and aggregation state.
        /// </summary>
        private void UpdateSourcesListVisibility()
        {
            // Refilter must run before ItersCount so the count reflects the current filter and the
            // rows just changed.
            OSD_Treeview_TxList.Model.Refilter();
            int itersCount = OSD_Treeview_TxList.Model.ItersCount();
            // In point-to-point mode a visible P2P info panel counts as content, so the "no
            // source" message stays hidden even when the list is empty.
            if (itersCount > 0 || (Receiver.IsPointToPointModeEnabled && OSD_Alignment_P2PInfoState.Visible))
            {
                OSD_Alignment_NoSourceAvailable.Hide();
                OSD_Label_NoSourceAvailable.Text = string.Empty;
            }
            else
            {
                OSD_Alignment_NoSourceAvailable.Show();
                OSD_Label_NoSourceAvailable.Text = cachedOSDStrings["NoSourceAvailable"];
            }
            // During aggregation configuration the list stays visible even with zero rows, so it
            // remains available as a drag source.
            if (!aggregationConfigInProgress && itersCount <= 0)
            {
                OSD_GtkScrolledWindow_Treeview.Hide();
            }
            else
            {
                OSD_GtkScrolledWindow_Treeview.Show();
            }
            if (Receiver.IsPointToPointModeEnabled)
            {
                OSD_VBox_TxList.Hide();
            }
            else
            {
                OSD_VBox_TxList.Show();
            }
            // When both the message and the list are hidden, position 0 collapses the upper pane.
            // Otherwise the split is fixed at 310.
            if (!OSD_Alignment_NoSourceAvailable.Visible && !OSD_GtkScrolledWindow_Treeview.Visible)
            {
                OSD_VPaned_MiddleWindow.Position = 0;
            }
            else
            {
                OSD_VPaned_MiddleWindow.Position = 310;
            }
            UpdateAggregationControls();
        }

        /// <summary>
        /// The top-right aggregation box is always hidden here. The connect buttons are shown only
        /// outside aggregation configuration.
        /// </summary>
        private void UpdateAggregationControls()
        {
            OSD_HBox_AggregationControlsTopRight.Hide();
            if (aggregationConfigInProgress)
            {
                OSD_HBox_SourcesConnectionButtons.Hide();
            }
            else
            {
                OSD_HBox_SourcesConnectionButtons.Show();
            }
        }

        /// <summary>
        /// Applies an Added, Updated or Removed event to the transmitter list store. An Updated or
        /// Removed event for an unknown item is ignored, and so is an Added event for an item
        /// already present, so a duplicate Added never creates a second row. Afterwards, if no row
        /// is selected, the selection is reset.
        /// </summary>
        private void UpdateTreeviewListStoreItem(ConnectableItemChangedEventArgs e)
        {
            ListStore liststore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
            bool treeIterFound = TryGetIterByConnectableItem(e.Item, out TreeIter treeIter);
            if (e.Type == ConnectableItemChangeType.Updated)
            {
                if (treeIterFound)
                {
                    // These flags record which parts of the row changed. When the changed item is
                    // the current selection, they decide which detail panels to refresh below.
                    bool infoChanged = false, availabilityChanged = false, aggregationSpecificChanged = false, dynamicRoutingSettingsChanged = false, fixedEdidSettingsChanged = false, audioRoutingChanged = false;
                    if (e.Info != null)
                    {
                        liststore.SetValue(treeIter, (int)ListStoreColumnIndex.ItemInfo, e.Info);
                        infoChanged = true;
                        availabilityChanged = true;
                        audioRoutingChanged = Receiver.IsPointToPointModeEnabled;
                    }
                    if (e.Details != null)
                    {
                        liststore.SetValue(treeIter, (int)ListStoreColumnIndex.ItemDetails, e.Details);
                        aggregationSpecificChanged = true;
                        availabilityChanged = true;
                    }
                    if (e.Network != null)
                    {
                        liststore.SetValue(treeIter, (int)ListStoreColumnIndex.ItemNetwork, e.Network);
                        aggregationSpecificChanged = true;
                        availabilityChanged = true;
                    }
                    // An existing streams collection is merged key by key, so ports absent from
                    // this event keep their previous entries. The event's collection is stored
                    // directly only when the row has none yet.
                    if (e.Streams != null)
                    {
                        ListStoreItemStreams storedStreamsCollection = liststore.GetValue(treeIter, (int)ListStoreColumnIndex.ItemStreams) as ListStoreItemStreams;
                        if (storedStreamsCollection != null)
                        {
                            foreach (KeyValuePair<StreamId, StreamedAudioInput> element in e.Streams.AudioStreamedInputs)
                            {
                                storedStreamsCollection.AudioStreamedInputs[element.Key] = element.Value;
                            }
                            foreach (KeyValuePair<StreamId, StreamedVideoInput> element in e.Streams.VideoStreamedInputs)
                            {
                                storedStreamsCollection.VideoStreamedInputs[element.Key] = element.Value;
                            }
                        }
                        else
                        {
                            liststore.SetValue(treeIter, (int)ListStoreColumnIndex.ItemStreams, e.Streams);
                        }
                        aggregationSpecificChanged = true;
                        availabilityChanged = true;
                        dynamicRoutingSettingsChanged = Receiver.IsPointToPointModeEnabled;
                    }
                    if (e.Settings != null)
                    {
                        liststore.SetValue(treeIter, (int)ListStoreColumnIndex.ItemSettings, e.Settings);
                        fixedEdidSettingsChanged = true;
                        audioRoutingChanged = true;
                    }
                    if (e.OutputPreviewByIds != null)
                    {
                        // Thumbnail columns are addressed by the output id's enum value plus one;
                        // an id whose value is 2 writes column 3. NONE and null thumbnails are
                        // skipped, so existing thumbnails are kept.
                        foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> element in e.OutputPreviewByIds.Where(i => i.Value != null))
                        {
                            RxDisplayOutputId outputId = element.Key;
                            if (outputId != RxDisplayOutputId.NONE)
                            {
                                liststore.SetValue(treeIter, (int)outputId + 1, element.Value);
                            }
                        }
                    }

                    // Panel refreshes apply only to the selected item. They are skipped during
                    // aggregation configuration, when the detail panels are hidden.
                    if (!aggregationConfigInProgress && GetTreeviewSelectedItem() == e.Item)
                    {
                        if (infoChanged)
                        {
                            UpdateSelectionButton();
                        }
                        if (availabilityChanged)
                        {
                            UpdateSelectionDetailsVisibility();
                        }
                        if (aggregationSpecificChanged)
                        {
                            UpdateSelectionDetails();
                        }
                        if (fixedEdidSettingsChanged)
                        {
                            UpdateMirrorSettingsControls();
                        }
                        if (audioRoutingChanged)
                        {
                            UpdateTxSettingsControls();
                        }
                        if (dynamicRoutingSettingsChanged)
                        {
                            UpdateFixedEdidSettingsControls();
                        }
                    }
                }
            }
            else if (e.Type == ConnectableItemChangeType.Added)
            {
                if (!treeIterFound)
                {
                    // The new row is built positionally: item, info, details, network, streams and
                    // settings go to their fixed slots, and per-output thumbnails fill slots
                    // (int)outputId + 1. Any slot without data stays null.
                    object[] values = new object[10];
                    values[0] = e.Item;
                    values[1] = e.Info;
                    values[6] = e.Details;
                    values[8] = e.Streams;
                    values[7] = e.Network;
                    values[9] = e.Settings;
                    if (e.OutputPreviewByIds != null)
                    {
                        foreach (KeyValuePair<RxDisplayOutputId, ListStoreItemDisplayOutputThumbnail> element in e.OutputPreviewByIds.Where(i => i.Value != null))
                        {
                            RxDisplayOutputId outputId = element.Key;
                            if (outputId != RxDisplayOutputId.NONE)
                            {
                                values[(int)outputId + 1] = element.Value;
                            }
                        }
                    }
                    liststore.AppendValues(values);
                    // When the aggregation being edited reappears under the same UUID, the editing
                    // reference moves to the new item and the table is reloaded from its mapping
                    // and info.
                    if (editingConnectableItem != null && e.Info.Uuid == editingConnectableItem.Uuid)
                    {
                        editingConnectableItem = e.Item;
                        ListStoreItemDetailsAggregation details = e.Details as ListStoreItemDetailsAggregation;
                        ListStoreItemInfoAggregation config = e.Info as ListStoreItemInfoAggregation;
                        SetAggregationTable(details?.Mapping, config);
                    }
                }
            }
            else if (e.Type == ConnectableItemChangeType.Removed)
            {
                if (treeIterFound)
                {
                    // The selection is read before the row is removed, because removing the row
                    // changes what the tree view reports as selected.
                    IConnectableItem previousSelectedItem = GetTreeviewSelectedItem();
                    liststore.Remove(ref treeIter);
                    if (previousSelectedItem == e.Item)
                    {
                        // Current item selected in OSD was removed
                        UpdateSelectionControls(true);
                    }
                    OSD_Treeview_TxList.Model.Refilter();
                }
            }
            // Runs after every event type. With no selection, focus moves to the list only on the
            // Sources page when no saved selection is pending, and the selection-dependent
            // controls are cleared.
            if (OSD_Treeview_TxList.Selection.CountSelectedRows() == 0)
            {
                // Grab the focus on the treeview if no item is already selected
                if (OSD_Notebook_Middle.CurrentPage == (int)NotebookIndex.Sources && selectionSave == null)
                {
                    OSD_Treeview_TxList.GrabFocus();
                }
                SelectConnectableItem(null);
            }
        }

        /// <summary>
        /// Tracks which USB device is chosen in the log retrieval dialog. Column 0 holds the
        /// USBDeviceInfo appended by UpdateListStore. The dialog's OK button is enabled only while
        /// a device row is selected.
        /// </summary>
        private void OnTreeViewUsbSelectionChanged(object sender, EventArgs args)
        {
            if (sender is TreeSelection selection)
            {
                if (selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    object obj = model.GetValue(iter, 0);
                    if (obj is USBDeviceInfo device)
                    {
                        logRetrievalSelection = device;
                    }
                    else
                    {
                        logRetrievalSelection = null;
                    }
                }
                else
                {
                    logRetrievalSelection = null;
                }
                logRetrievalDialog.OkButton.Sensitive = logRetrievalSelection != null;
            }
        }

        /// <summary>
        /// Keeps one icon-view row per video port of each transmitter. Point-to-point mode and
        /// aggregation items are left out of this view.
        /// </summary>
        private void UpdateStreamIconviewListStoreItem(ConnectableItemChangedEventArgs e)
        {
            if (!Receiver.IsPointToPointModeEnabled && !e.Item.IsAggregation)
            {
                IConnectableItem tx = e.Item;
                bool txIterFound = TryGetItersByTxUuid(tx.Uuid, out TreeIter[] txIters);
                ListStore liststore = OSD_Iconview_Streams.Model.GetSubModel<ListStore>();
                if (e.Type == ConnectableItemChangeType.Updated || e.Type == ConnectableItemChangeType.Added)
                {
                    ListStoreItemInfoTransmitter info = e.Info as ListStoreItemInfoTransmitter;
                    // Rows for a transmitter are created the first time its info arrives, one per
                    // video IO. The search is then run again to get iters for the new rows.
                    if (!txIterFound && info != null)
                    {
                        int txVideoIOCount = info.DeviceType.VideoIOCount();
                        if (txVideoIOCount > 0)
                        {
                            for (int i = 0; i < txVideoIOCount; i++)
                            {
                                liststore.AppendValues(new StreamId(info.Uuid, i), string.Empty, string.Empty, new byte[0], false, false);
                            }
                            txIterFound = TryGetItersByTxUuid(tx.Uuid, out txIters);
                        }
                    }
                    if (txIterFound && (info != null || e.Streams != null || e.OutputPreviewByIds != null))
                    {
                        // For each port row this holds its transmitter name, whether it can be
                        // connected, and its iter. The names are fixed in a second pass, once the
                        // number of connectable ports is known.
                        Dictionary<StreamId, (string, bool, TreeIter)> streamStatuses = new Dictionary<StreamId, (string, bool, TreeIter)>(4);
                        int availableStreamCounter = 0;
                        foreach (TreeIter txTreeIter in txIters)
                        {
                            string textValue = liststore.GetValue(txTreeIter, (int)StreamsListStoreColumnIndex.TransmitterName) as string;
                            bool availableValue = ((bool)liststore.GetValue(txTreeIter, (int)StreamsListStoreColumnIndex.TransmitterIsConnectable));
                            bool activeValue = ((bool)liststore.GetValue(txTreeIter, (int)StreamsListStoreColumnIndex.StreamIsConnectable));
                            if (liststore.GetValue(txTreeIter, (int)StreamsListStoreColumnIndex.StreamId) is StreamId streamId)
                            {
                                if (info != null)
                                {
                                    // A transmitter counts as available when it is present and
                                    // either responsive or slow to respond. Any other
                                    // responsiveness marks its rows unavailable.
                                    bool availableStatusValue = info.IsPresent && (info.Responsiveness == UnitResponsiveness.Responsive || info.Responsiveness == UnitResponsiveness.SlowToRespond);
                                    if (info.Name != textValue)
                                    {
                                        liststore.SetValue(txTreeIter, (int)StreamsListStoreColumnIndex.TransmitterName, info.Name);
                                        textValue = info.Name;
                                    }
                                    if (availableStatusValue != availableValue)
                                    {
                                        liststore.SetValue(txTreeIter, (int)StreamsListStoreColumnIndex.TransmitterIsConnectable, availableStatusValue);
                                        availableValue = availableStatusValue;
                                    }
                                }
                                // A port is active when its video link is connected and, if its
                                // EDID is fixed, an EDID is present.
                                if (e.Streams != null && e.Streams.VideoStreamedInputs.TryGetValue(streamId, out StreamedVideoInput videoStream))
                                {
                                    bool videoLinkStatusValue = videoStream.IsConnected && (!videoStream.IsEdidFixed || videoStream.IsEdidPresent);
                                    if (videoLinkStatusValue != activeValue)
                                    {
                                        liststore.SetValue(txTreeIter, (int)StreamsListStoreColumnIndex.StreamIsConnectable, videoLinkStatusValue);
                                        activeValue = videoLinkStatusValue;
                                    }
                                }
                                streamStatuses[streamId] = (textValue, availableValue && activeValue, txTreeIter);
                                if (availableValue && activeValue)
                                {
                                    availableStreamCounter++;
                                }
                                // The thumbnail is copied only when the port maps to a real
                                // display output and the event carries a non-null preview image
                                // for that output.
                                if (e.OutputPreviewByIds != null
                                    && streamId.PortIndex.ToRxDisplayOutputId() != RxDisplayOutputId.NONE
                                    && e.OutputPreviewByIds.TryGetValue(streamId.PortIndex.ToRxDisplayOutputId(), out var outputPreview)
                                    && outputPreview.Thumbnail != null)
                                {
                                    liststore.SetValue(txTreeIter, (int)StreamsListStoreColumnIndex.Thumbnail, outputPreview.Thumbnail);
                                }
                            }
                        }
                        foreach (var streamStatus in streamStatuses)
                        {
                            string textValue = liststore.GetValue(streamStatus.Value.Item3, (int)StreamsListStoreColumnIndex.StreamName) as string;
                            string desiredTextValue;
                            // With exactly one connectable port, that port's row shows the plain
                            // transmitter name. Every other case uses the multi-stream format with
                            // a 1-based port number: on a two-port transmitter where only port 0
                            // is live, port 0 shows the bare name and port 1 is formatted with
                            // number 2. A row is written only when its text differs.
                            if (availableStreamCounter == 1 && streamStatus.Value.Item2)
                            {
                                desiredTextValue = streamStatus.Value.Item1;
                            }
                            else
                            {
                                desiredTextValue = string.Format(MultipleStreamsOnTxNameFormat, streamStatus.Value.Item1, streamStatus.Key.PortIndex + 1);
                            }
                            if (textValue != desiredTextValue)
                            {
                                liststore.SetValue(streamStatus.Value.Item3, (int)StreamsListStoreColumnIndex.StreamName, desiredTextValue);
                            }
                        }
                    }
                }
                else if (e.Type == ConnectableItemChangeType.Removed)
                {
                    if (txIterFound)
                    {
                        for (int i = 0; i < txIters.Length; i++)
                        {
                            // Each iter is passed by reference to Remove, so every row of the
                            // transmitter is deleted.
                            liststore.Remove(ref txIters[i]);
                        }
                    }
                }
                if (!OSD_Iconview_Streams.SelectedItems.Any())
                {
                    // Grab the focus on the iconview if no item is already selected
                    SelectConnectedDynamicStream();
                }
            }
        }

        /// <summary>
        /// On first use outside point-to-point mode, before the physical layout file exists, the
        /// user is asked about the layout. A "No" answer opens the layout dialog, and if the file
        /// is still absent the current layout is saved through the settings manager. Aggregation
        /// editing then starts. A how-to dialog appears when the user's aggregation configuration
        /// folder does not exist yet.
        /// </summary>
        private void OnStartAggregationConfigurationClicked(object sender, EventArgs e)
        {
            if (!Receiver.IsPointToPointModeEnabled && !File.Exists("/rw/config/PhysicalLayout.json"))
            {
                // The icon view is for display only: selection is disabled and cleared, so it just
                // shows the layouts inside the question dialog.
                IconView iconViewCombobox = new IconView { SelectionMode = SelectionMode.None };

                CreateAndPopulateIconviewPhysicalLayout(iconViewCombobox);
                iconViewCombobox.UnselectAll();
                MessageAndWidgetDialog messageAndWidgetDialog = new MessageAndWidgetDialog(this,
                    StringHelper.LoadString("FirstBoot"),
                    StringHelper.LoadString("FirstBoot_InvitationToChangePhysicalLayout"),
                    iconViewCombobox,
                    ButtonsType.YesNo);
                messageAndWidgetDialog.Run(null, HideNotificationWindow.None);
                if (messageAndWidgetDialog.ResponseType == ResponseType.No)
                {
                    StartPhysicalLayoutDialog();
                }

                if (!File.Exists("/rw/config/PhysicalLayout.json"))
                {
                    Utilities.Device.SettingsFileManager.Instance.Save(Receiver.PhysicalMonitorsLayout, null, false);
                }
            }
            SetAggregationTable();
            AttachEventsForDragDrop();

            // The folder path is built from the user name label text, so each user has a separate
            // configuration folder.
            string directorypath = string.Format("/rw/config/Users/{0}/AggregationConfigurations", OSD_Label_UserName.Text);
            if (!Directory.Exists(directorypath))
            {
                MessageDialog messageDialog = new MessageDialog(this,
                    StringHelper.LoadString("FirstAggregation"),
                    StringHelper.LoadString("FirstAggregation_HowTo"),
                    StringHelper.LoadString("FirstAggregation_Procedure"),
                    MessageType.Info,
                    ButtonsType.Close);
                messageDialog.Run(null, HideNotificationWindow.None);
            }
        }

        /// <summary>
        /// Refills the store with USB audio-class devices that have output capability. It returns
        /// true when there is nothing to list, either because the store is null or because no such
        /// device is found.
        /// </summary>
        private bool UpdateListStore(ListStore listStore)
        {
            if (listStore == null)
            {
                return true;
            }
            listStore.Clear();

            IEnumerable<USBDeviceInfo> usbAudioDevices = latestReceiverInformation.USBDevices
                .Where(u => u.Type == USBDeviceType.AudioClass && u.Class.HasFlag(USBDeviceClass.Out));
            foreach (USBDeviceInfo info in usbAudioDevices)
            {
                listStore.AppendValues(info);
            }
            return usbAudioDevices.Any() == false;
        }

        /// <summary>
        /// Cell data function for the stream name. A non-string value leaves the renderer's text
        /// unchanged.
        /// </summary>
        private void RendererStreamNameForIconview(ICellLayout cell_layout, CellRenderer cell, ITreeModel tree_model, TreeIter iter)
        {
            object obj = tree_model.GetValue(iter, (int)StreamsListStoreColumnIndex.StreamName);
            if (obj is string text)
            {
                (cell as CellRendererText).Text = text;
            }
        }

        /// <summary>
        /// Cell data function for the thumbnail: decodes the stored image bytes and scales them to
        /// fit the thumbnail box.
        /// </summary>
        private void RendererPixbufForIconview(ICellLayout cell_layout, CellRenderer cell, ITreeModel tree_model, TreeIter iter)
        {
            object obj = tree_model.GetValue(iter, (int)StreamsListStoreColumnIndex.Thumbnail);
            if (obj is byte[] bytes)
            {
                CellRendererPixbuf cellRendererPixbuf = cell as CellRendererPixbuf;
                try
                {
                    // An empty byte array is the placeholder written for new stream rows. It
                    // clears the renderer's pixbuf.
                    if (bytes.Length != 0)
                    {
                        using (Pixbuf pixbuf = new Pixbuf(bytes))
                        {
                            // The smaller of the height and width ratios is used, so the scaled
                            // image fits inside both thumbnail limits and keeps its aspect ratio.
                            double scaleRatio = Math.Min(ThumbnailHeight / pixbuf.Height, ThumbnailWidth / pixbuf.Width);
                            cellRendererPixbuf.Pixbuf = pixbuf.ScaleSimple((int)(pixbuf.Width * scaleRatio), (int)(pixbuf.Height * scaleRatio), InterpType.Bilinear);
                        }
                    }
                    else
                    {
                        cellRendererPixbuf.Pixbuf = null;
                    }
                }
                catch (GException exception)
                {
                    Log.Warn("An unexpected exception occured while rendering a thumbnail.", exception);
                    cellRendererPixbuf.Pixbuf = null;
                }
            }
        }

        /// <summary>
        /// The event may come from outside the GTK thread, so the widget work is scheduled onto the
        /// main thread. Only the "shown" transition acts: it selects the connected item and its
        /// full-screen stream, and focuses the list on the Sources page.
        /// </summary>
        private void OSDVisibilityChangedHandler(object sender, EventArgs<bool> e)
        {

            UIManager.ScheduleOnMainThread(() =>
            {
                if (e.Value)
                {
                    SelectConnectableItem(Receiver.ConnectionsController?.ConnectedItem);
                    SelectConnectedDynamicStream();
                    if (OSD_Notebook_Middle.CurrentPage == (int)NotebookIndex.Sources)
                    {
                        OSD_Treeview_TxList.GrabFocus();
                    }
                }
            });
        }



        /// <summary>
        /// Only when the selected item is the connected aggregation does this select the stream
        /// shown full screen on the first full-screen output layout. If no layout is full screen,
        /// null is passed to the selection call.
        /// </summary>
        private void SelectConnectedDynamicStream()
        {
            GetSelectedItem(out IConnectableItem selectedItem, out ListStoreItemInfo _, out ListStoreItemDetails details, out ListStoreItemSettings _, out ListStoreItemStreams _, out ListStoreItemNetworkInformation _);
            if (selectedItem == Receiver.ConnectionsController?.ConnectedItem)
            {
                if (details is ListStoreItemDetailsAggregation aggregationDetails)
                {
                    ConnectionMapping connectionMapping = aggregationDetails.Mapping;
                    // The null-conditional checks skip missing layouts and yield null when no
                    // layout is full screen.
                    StreamId streamToFullScreen = connectionMapping.DisplayOutputLayoutById.Values.FirstOrDefault(i => i?.IsFullScreen() == true)
                        ?.GetFullScreenStream();
                    SelectStreamIconviewInView(streamToFullScreen);
                }
            }
        }

        /// <summary>
        /// Switches to the Streams page on the main thread, and only when the streams box is
        /// visible.
        /// </summary>
        private void Receiver_QuickViewRequested(object sender, EventArgs e)
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                if (OSD_VBox_Streams.Visible)
                {
                    OSD_Notebook_Middle.CurrentPage = (int)NotebookIndex.Streams;
                }
            });
        }
        /// <summary>
        /// Leaves aggregation configuration and reverts the changes made by SetAggregationTable. It
        /// clears the editing state, restores the fixed column width and the hidden renderers,
        /// re-enables the other tabs, and returns focus to the list.
        /// </summary>
        private void ResetAggregationTable()
        {
            aggregationConfigInProgress = false;
            editingConnectableItem = null;
            // In point-to-point mode the drag source belongs to tiling and is removed by
            // ResetTilingTable, so it is left alone here.
            if (!Receiver.IsPointToPointModeEnabled)
            {
                Drag.SourceUnset(OSD_Treeview_TxList);
            }
            TreeViewColumn txColumn = OSD_Treeview_TxList.GetColumn(0);
            txColumn.Sizing = TreeViewColumnSizing.Fixed;
            txColumn.FixedWidth = IConnectableItemColumnWidth;

            (List<string> audioListings, List<string> fourTetradsAudioListings) = dragDropMainWindowAggregation.GetAllComboboxAudioEntries();
            UnpopulateAudioCombobox(audioListings, fourTetradsAudioListings);
            OSD_Entry_ConfigurationName.Text = string.Empty;
            OSD_HBox_AggregationInProgress.Hide();
            UpdateAggregationControls();
            // The transmitter info panel comes back only when OSD details are not minimized.
            if (!minimizeOSDDetails)
            {
                OSD_GtkScrolledWindow_TxInfo.Show();
            }
            OSD_GtkScrolledWindow_Aggregation.Hide();
            availabilityRenderer.Visible = true;
            keyCombinationRenderer.Visible = true;
            usernameRenderer.Visible = true;
            OSD_Label_RxTitle_MU.Sensitive = true;
            OSD_GtkScrolledWindow_RxTab.Sensitive = true;
            OSD_Label_StreamsTitle_MU.Sensitive = true;
            OSD_VBox_Streams.Sensitive = true;

            // A blank search box is refiltered here. Otherwise the search text is cleared instead.
            if (string.IsNullOrWhiteSpace(OSD_Entry_Search.Text))
            {
                OSD_Treeview_TxList.Model.Refilter();
            }
            else
            {
                OSD_Entry_Search.Text = string.Empty;
            }
            ListStore liststore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
            // The cursor goes to the first row when one exists. An empty list sends focus to the
            // search entry.
            if (liststore.GetIterFirst(out TreeIter treeIter))
            {
                OSD_Treeview_TxList.SetCursor(liststore.GetPath(treeIter), OSD_Treeview_TxList.GetColumn(0), false);
                OSD_Treeview_TxList.GrabFocus();
            }
            else
            {
                OSD_Entry_Search.GrabFocus();
            }
            dragDropMainWindowAggregation.CleanUp();
            UpdateSelectionButton();
        }

        /// <summary>
        /// Enters aggregation configuration and builds the drop grid from the physical monitor
        /// layout. Without a layout, nothing changes and the flag stays false. Passing both a
        /// mapping and item info loads an existing aggregation for editing; otherwise the audio
        /// combo boxes get default choices.
        /// </summary>
        private void SetAggregationTable(ConnectionMapping mapping = null, ListStoreItemInfo itemInfo = null)
        {
            PhysicalMonitorsLayout physicalMonitorsLayout = Receiver.PhysicalMonitorsLayout;
            if (physicalMonitorsLayout == null)
            {
                return;
            }
            // The flag is set before UpdateSourcesListVisibility, so the list stays visible even
            // when empty and the connect buttons are hidden.
            aggregationConfigInProgress = true;
            if (!Receiver.IsPointToPointModeEnabled)
            {
                // Outside point-to-point mode the transmitter list becomes a drag source with
                // button 1 and copy action, feeding the aggregation drop table.
                Drag.SourceSet(OSD_Treeview_TxList, ModifierType.Button1Mask, dragDropMainWindowAggregation.Targets, DragAction.Copy);
            }
            TreeViewColumn txColumn = OSD_Treeview_TxList.GetColumn(0);
            // Autosize replaces the fixed column width, which ResetAggregationTable restores.
            txColumn.Sizing = TreeViewColumnSizing.Autosize;
            uint columnsCount, rowsCount;
            physicalMonitorsLayout.MonitorsLayout.GetColumnsAndRowsCount(out columnsCount, out rowsCount);
            dragDropMainWindowAggregation.BuildDropTable(columnsCount, rowsCount, physicalMonitorsLayout);
            OSD_HBox_AggregationInProgress.Show();

            UpdateSourcesListVisibility();
            UpdateAggregationControls();
            OSD_GtkScrolledWindow_TxInfo.Hide();
            availabilityRenderer.Visible = false;
            keyCombinationRenderer.Visible = false;
            usernameRenderer.Visible = false;
            OSD_Label_RxTitle_MU.Sensitive = false;
            OSD_GtkScrolledWindow_RxTab.Sensitive = false;
            OSD_Label_StreamsTitle_MU.Sensitive = false;
            OSD_VBox_Streams.Sensitive = false;
            OSD_Treeview_TxList.Model.Refilter();

            ListStore liststore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
            if (liststore.GetIterFirst(out TreeIter treeIter))
            {
                OSD_Treeview_TxList.SetCursor(liststore.GetPath(treeIter), OSD_Treeview_TxList.GetColumn(0), false);
            }
            OSD_Entry_ConfigurationName.GrabFocus();

            OSD_GtkScrolledWindow_Aggregation.Show();
            // When editing, the audio combos are first cleared to -1. The backchannel source is
            // selected only if its localized string is found in the combo model; otherwise the
            // cleared value is kept.
            if (mapping != null && itemInfo != null)
            {
                OSD_Combobox_Headphone.Active = -1;
                OSD_Combobox_Lineout.Active = -1;
                OSD_Combobox_BackchannelDestination.Active = -1;

                dragDropMainWindowAggregation.PopulateDropTargetWithExistingAggregation(mapping);
                int comboboxIterPosition = OSD_Combobox_Backchannel.Model.GetIterPosition(StringHelper.LoadString(mapping.AudioBackChannelSource));
                if (comboboxIterPosition != -1)
                {
                    OSD_Combobox_Backchannel.Active = comboboxIterPosition;
                }
                OSD_Entry_ConfigurationName.Text = itemInfo.Name;
            }
            else
            {
                // For a new aggregation, headphone and line-out default to the analog primary
                // stream, the backchannel source to the built-in microphone, and the backchannel
                // destination to the first entry.
                int headphonesComboboxIterPosition = OSD_Combobox_Headphone.Model.GetIterPosition(StringHelper.LoadString(AudioOutputSource.AnalogPrimaryAudioStream));
                int linesOutComboboxIterPosition = OSD_Combobox_Lineout.Model.GetIterPosition(StringHelper.LoadString(AudioOutputSource.AnalogPrimaryAudioStream));
                int backchannelComboboxIterPosition = OSD_Combobox_Backchannel.Model.GetIterPosition(StringHelper.LoadString(RxBackChannelAudioSource.BUILTIN_MICROPHONE));

                OSD_Combobox_Headphone.Active = headphonesComboboxIterPosition;
                OSD_Combobox_Lineout.Active = linesOutComboboxIterPosition;
                OSD_Combobox_BackchannelDestination.Active = 0;
                OSD_Combobox_Backchannel.Active = backchannelComboboxIterPosition;
            }
            dragDropMainWindowAggregation.SetSeamlessMouseWarningMessage();
        }

        /// <summary>
        /// Opens the tiling editor for one output. It does nothing unless aggregation configuration
        /// is active. The label shows a 1-based output number, so outputIndex 0 displays as 1.
        /// </summary>
        private void SetTilingTable(int outputIndex, DragDropMainWindow.StreamedVideoInputContext context)
        {
            if (!aggregationConfigInProgress)
            {
                return;
            }
            // In point-to-point mode the aggregation table does not set the list as a drag source,
            // so tiling sets it here. ResetTilingTable removes it again.
            if (Receiver.IsPointToPointModeEnabled)
            {
                Drag.SourceSet(OSD_Treeview_TxList, ModifierType.Button1Mask, dragDropMainWindowAggregation.Targets, DragAction.Copy);
            }
            OSD_GtkScrolledWindow_Tiling.Show();
            OSD_GtkScrolledWindow_Aggregation.Hide();
            OSD_Label_ConfigureTiling_MU.Markup = string.Format(StringHelper.LoadString("OSD_Label_ConfigureTiling_MU"), outputIndex + 1);

            List<RxDisplayOutputId> outputIds = new List<RxDisplayOutputId>()
            {
                RxDisplayOutputId.A,
                RxDisplayOutputId.B,
                RxDisplayOutputId.C,
                RxDisplayOutputId.D
            };
            // Tiling always uses a fixed 2×2 grid with outputs A to D in a horizontal quad layout,
            // independent of the physical monitor layout.
            PhysicalMonitorsLayout tilingSpecificMonitorsLayout = new PhysicalMonitorsLayout(MonitorsLayout.Quad_Monitors_Horizontal, outputIds);
            dragDropMainWindowTiling.BuildDropTable(2, 2, tilingSpecificMonitorsLayout);
            dragDropMainWindowTiling.PopulateDropTargetWithExistingAggregation(context, outputIndex);
            dragDropMainWindowTiling.SetSeamlessMouseWarningMessage();

            AttachEventsForDragDrop();
        }

        /// <summary>
        /// Closes the tiling editor. The aggregation panel is shown again only if aggregation
        /// configuration is still active. The tiling drop table is cleaned up last.
        /// </summary>
        private void ResetTilingTable()
        {
            if (Receiver.IsPointToPointModeEnabled)
            {
                Drag.SourceUnset(OSD_Treeview_TxList);
            }
            OSD_GtkScrolledWindow_Tiling.Hide();
            if (aggregationConfigInProgress)
            {
                OSD_GtkScrolledWindow_Aggregation.Show();
            }
            OSD_Entry_ConfigurationName.GrabFocus();
            dragDropMainWindowTiling.CleanUp();
        }
    }
}
