/*
 * Defines the tree-model column indexes and interface enums for the on-screen display, along with
 * its connect, refresh and network-scan logic. The connect and refresh handlers share one test. It
 * passes in point-to-point mode when the monitor found a transmitter outside the subnet, at an
 * address starting with "169.", whose snapshot reports an error. When it passes, both handlers
 * show an info dialog and await point-to-point activation instead of doing their usual work.
 * Otherwise connect passes the selected tree row to the connections controller, and refresh
 * disconnects the current connection. StartNetworkScanAsync merges the configured addresses and
 * networks into one address list, scans it, and reports the start, end or cancellation to the
 * receiver.
 */
using Solnerel.Types;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Utilities.Device;

namespace Solnerel.Rx
{
    public partial class OSD : MainWindow
    {
        /// <summary>
        /// Pairs a transmitter's list-store info with its aggregation details so both can be
        /// carried as one value.
        /// </summary>
        private struct TransmitterAggregationDetails
        {
            public ListStoreItemInfoTransmitter transmitterInfo;
            public ListStoreItemDetailsAggregation aggregationDetails;
        }

        internal enum AggregateAudioType
        {
            Headphone,
            LineOut,
            BackChannelSource,
            BackChannelDestination,
        }

        public enum DragDropWMainWindowType
        {
            None,
            Aggregation,
            Tiling,
        }

        public enum HideNotificationWindow
        {
            None,
            Logout,
            LogsCopy,
        }

        private enum ImageClearCrossState
        {
            Unknown,
            Hide,
            Prelight,
            Normal,
        }

        private enum ItemInfoRendererIndex
        {
            Availability,
            Name,
            KeyCombination,
            UserName,
            Encryption,
        }

        /// <summary>
        /// Column numbers of the transmitter list store. Handlers cast these to int for GetValue,
        /// so the member order fixes each column: IConnectableItem is 0, the four previews are 2 to
        /// 5, ItemSettings is 9, and Count (10) equals the number of real columns.
        /// </summary>
        internal enum ListStoreColumnIndex
        {
            IConnectableItem,
            ItemInfo,
            ItemDisplayOutputPreview0,
            ItemDisplayOutputPreview1,
            ItemDisplayOutputPreview2,
            ItemDisplayOutputPreview3,
            ItemDetails,
            ItemNetwork,
            ItemStreams,
            ItemSettings,
            Count,
        }

        internal enum ListStoreItemInfoColumnIndex
        {
            Thumbnail,
            Uuid,
            Name,
        }

        private enum NotebookIndex
        {
            Sources,
            Streams,
            Receiver,
        }

        /// <summary>
        /// Column numbers of the streams list store, positional in the same way as
        /// ListStoreColumnIndex.
        /// </summary>
        internal enum StreamsListStoreColumnIndex
        {
            StreamId,
            TransmitterName,
            StreamName,
            Thumbnail,
            TransmitterIsConnectable,
            StreamIsConnectable,
        }

        private async void OnConnectButtonClicked(object sender, EventArgs e)
        {
            // Ignores clicks while an aggregation configuration is running, before any dialog or
            // connection attempt.
            if (aggregationConfigInProgress)
                return;

            TXMonitor monitor = Receiver.TransmitterMonitor;
            // All five conditions must hold. The null-conditional on the snapshot makes a missing
            // snapshot fail the last comparison rather than throw.
            if (Receiver.IsPointToPointModeEnabled && monitor.P2PTXFoundOutOfSubnet && !monitor.P2PAddressOfTXOutOfSubnet.IsNullOrEmpty() && monitor.P2PAddressOfTXOutOfSubnet.StartsWith("169.") && monitor.P2PSnapshotfTXOutOfSubnet?.Responsiveness == KVMClient.UnitResponsiveness.InError)
            {
                MessageDialog messageDialog = new MessageDialog(this, StringHelper.LoadString("RefreshConnection_Title"), StringHelper.LoadString("RefreshConnection_Description"), null, Gtk.MessageType.Info, Gtk.ButtonsType.Ok);
                // Run blocks until the dialog is closed, so activation starts only after the user
                // dismisses the message.
                messageDialog.Run();
                await Receiver.ActivateTxPointToPointAsync();
            }
            else
            {
                OSD_Treeview_TxList.Selection.GetSelected(out Gtk.ITreeModel model, out Gtk.TreeIter iter);
                // With a null model the item is null and is still handed to Connect, whose result
                // decides what follows.
                IConnectableItem selectedItem = model?.GetValue(iter, (int)ListStoreColumnIndex.IConnectableItem) as IConnectableItem;
                // Read before Connect runs, so the failure text can tell a first connection (no
                // old item) from a switch.
                IConnectableItem oldItem = Receiver.ConnectionsController.ConnectedItem;

                AggregateResult result = Receiver.ConnectionsController.Connect(selectedItem, false, false);
                ListStoreItemInfo info = model?.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfo;
                if (result.IsSuccess)
                {
                    Receiver.HideOSD();
                    OSD_Treeview_TxList.GrabFocus();
                    UpdateSelectionButton();
                }
                else
                {
                    // The OSD is shown again so the error dialog appears over it. A null info
                    // leaves the name blank in the formatted message.
                    Receiver.ShowOSD();
                    string sMessage = oldItem == null ? string.Format(StringHelper.LoadString("ConnectionFailed_Format"), info?.Name) : string.Format(StringHelper.LoadString("SwitchFailed_Format"), info?.Name);
                    string sTitle = oldItem == null ? StringHelper.LoadString("ConnectionToTransmitter") : StringHelper.LoadString("SwitchToTransmitter");
                    Log.Warn(result.ToString(), nameof(OnConnectButtonClicked));
                    MessageDialog messageDialog = new MessageDialog(this, sTitle, sMessage, result.Details, Gtk.MessageType.Error, Gtk.ButtonsType.Ok);
                    messageDialog.Run();
                }
            }
        }

        private async void OnRefreshConnectionButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                TXMonitor monitor = Receiver.TransmitterMonitor;
                if (Receiver.IsPointToPointModeEnabled && monitor.P2PTXFoundOutOfSubnet && !monitor.P2PAddressOfTXOutOfSubnet.IsNullOrEmpty() && monitor.P2PAddressOfTXOutOfSubnet.StartsWith("169.") && monitor.P2PSnapshotfTXOutOfSubnet?.Responsiveness == KVMClient.UnitResponsiveness.InError)
                {
                    MessageDialog messageDialog = new MessageDialog(this, StringHelper.LoadString("RefreshConnection_Title"), StringHelper.LoadString("RefreshConnection_Description"), null, Gtk.MessageType.Info, Gtk.ButtonsType.Ok);
                    messageDialog.Run();
                    // Makes the refresh button insensitive before awaiting activation, so it
                    // cannot be clicked during that wait.
                    this.OSD_Button_RefreshConnection.Sensitive = false;
                    await Receiver.ActivateTxPointToPointAsync();
                }
                else
                {
                    GetSelectedItem(out IConnectableItem connectableItem, out ListStoreItemInfo info, out ListStoreItemDetails details, out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation network);

                    // The controller takes its connected reference first, and then Disconnect
                    // runs. This branch does not connect the selected row.
                    Receiver.ConnectionsController.GrabConnectedReference();
                    Receiver.ConnectionsController.Disconnect(true, false, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the awaited activation, is logged here,
                // because an async void handler has no caller to receive it.
                Log.Error(ex, nameof(OnRefreshConnectionButtonClicked));
            }
        }

        private async Task StartNetworkScanAsync()
        {
            HashSet<string> addressesToScan = latestReceiverSettings.IPV4AddressesToScan;
            HashSet<IPV4Network> networksToScan = latestReceiverSettings.IPV4NetworksToScan;
            // networksToScan may be null; the initial capacity is then zero.
            List<KVMClient.IPV4AddressRange> ranges = new List<KVMClient.IPV4AddressRange>(networksToScan?.Count ?? 0);
            if ((networksToScan?.Count ?? 0) > 0)
            {
                foreach (IPV4Network network in networksToScan)
                {
                    int networkAddress = 0;
                    if (KVMClient.IPV4Address.TryParse(network.IPAddress, out networkAddress))
                    {
                        // Example: a /24 network asks for a host mask over 32 - 24 = 8 bits. If
                        // that mask is 0x000000FF, the network mask becomes 0xFFFFFF00.
                        int hostMask = KVMClient.IPV4Address.CreateHostMask(32 - network.NetmaskBitCount);
                        int networkMask = ~hostMask;
                        int firstAddress = networkAddress & networkMask;
                        // Because & binds tighter than |, this is (address & networkMask) |
                        // hostMask. Continuing the example, 0xC0A8014D yields 0xC0A80100 as the
                        // first address and 0xC0A801FF as the last, so the range covers the whole
                        // block including both ends.
                        int lastAddress = networkAddress & networkMask | hostMask;
                        ranges.Add(new KVMClient.IPV4AddressRange(new KVMClient.IPV4Address(firstAddress), new KVMClient.IPV4Address(lastAddress), hostMask));
                    }
                    else
                    {
                        // An unparsable network is logged and skipped, and the remaining networks
                        // are still added.
                        Log.Warn("range scan network address invalid: " + network.IPAddress, nameof(StartNetworkScanAsync));
                    }
                }
            }

            KVMClient.IPV4AddressesEnumerableWrapper addresses = new KVMClient.IPV4AddressesEnumerableWrapper(addressesToScan, ranges);
            // With nothing to scan, returns before a token source is created or any scan state is
            // reported.
            if (addresses.UsableAddressCount <= 0)
                return;

            // Kept in a field rather than a local, so the token source can be reached outside this
            // method while the scan runs.
            networkScanCancellationSource = new CancellationTokenSource();
            try
            {
                // Reports that scanning started, at 0 of the usable address count. Both exits
                // below pass -1 for these two counts.
                Receiver.SetNetworkScanStateInformation(true, false, 0, addresses.UsableAddressCount);
                // Looks for Solnerel transmitters only, with a 15-second timeout and up to 32
                // concurrent probes.
                await KVMClient.UnitAccess.Instance.ScanAddressRangeAsync(new List<string> { KVMClient.UnitURN.Extio3Tx }, addresses, networkScanCancellationSource.Token, TimeSpan.FromSeconds(15d), 32, null, networkScanProgress);
                Receiver.SetNetworkScanStateInformation(false, false, -1, -1);
            }
            catch (OperationCanceledException)
            {
                // A cancelled scan differs from normal completion only by the second flag being
                // true.
                Receiver.SetNetworkScanStateInformation(false, true, -1, -1);
            }
            networkScanCancellationSource?.Dispose();
            // Cleared after disposal, which leaves the field null between scans.
            networkScanCancellationSource = null;
        }
    }
}
