/*
 * Holds the OSD window's shared static resources (localized format strings, pre-scaled icons, row
 * and thumbnail sizes, and lookup tables from combobox row index to enum value) plus instance
 * helpers for the transmitter list, Wake-on-LAN, network scanning, the dynamic full-screen stream,
 * digitizer detection and control refresh. The static lookup dictionaries and
 * audioOutputSourceComboBoxItemCollection are shared by every OSD instance and are meant to track
 * the rows of their comboboxes. RefreshP2POSDControl clears them together with the combobox
 * models, calls BuildP2PDropLists, and then restores the earlier selections by value from them.
 * Change handlers are detached during that rebuild and reattached afterwards, so restoring a
 * selection does not raise them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using GLib;
using Gtk;
using KVMClient;
using NLog;
using Nito.AsyncEx;
using Utilities.Device;
using Utilities.Internal.Shared;
using Action = System.Action;
using Application = Gtk.Application;
using Key = Solnerel.Types.Key;
using Clipboard = Gtk.Clipboard;
using Color = Gdk.Color;
using Process = System.Diagnostics.Process;
using Timer = System.Timers.Timer;
using Pixbuf = Gdk.Pixbuf;

namespace Solnerel.Rx
{
	/// <summary>
    /// On Screen Display (OSD). Provides controls to connect to transmitters and OSD hotkey information.
    /// </summary>
    public partial class OSD : MainWindow
    {
        internal static readonly string ConnectedStringFormat = StringHelper.LoadString("ConnectedStringFormat");
        /// <summary>
        /// Row height in pixels for list rows; ThumbnailHeight reuses it as a double so a thumbnail
        /// is exactly one row tall.
        /// </summary>
        internal static readonly int RowHeight = 48;
        internal static readonly double ThumbnailHeight = RowHeight;
        internal static readonly double ThumbnailWidth = 90;
        private static readonly string MultipleStreamsOnTxNameFormat = StringHelper.LoadString("DynamicSource_StreamId_Format");
        /// <summary>
        /// Loaded and scaled to 32x32 with bilinear filtering once, at type initialization, and
        /// then shared by every OSD instance; Appliance and Board below are scaled the same way to
        /// 70x32.
        /// </summary>
        private static readonly Pixbuf Audio = new Pixbuf(SharedResources.Images.Audio.AsSharedStream)
            .ScaleSimple(32, 32, Gdk.InterpType.Bilinear);
        private static readonly Pixbuf Appliance = new Pixbuf(SharedResources.Images.TransmitterAppliance.AsSharedStream)
            .ScaleSimple(70, 32, Gdk.InterpType.Bilinear);
        private static readonly Pixbuf Board = new Pixbuf(SharedResources.Images.TransmitterBoard.AsSharedStream)
            .ScaleSimple(70, 32, Gdk.InterpType.Bilinear);
        /// <summary>
        /// These images are kept at their native size, with no ScaleSimple call.
        /// </summary>
        private static readonly Pixbuf ResetVolumeToDefaultImage = new Pixbuf(SharedResources.Images.Reset.AsSharedStream);
        private static readonly Pixbuf MuteVolumeImage = new Pixbuf(SharedResources.Images.Mute.AsSharedStream);
        private static readonly Pixbuf UnmuteVolumeImage = new Pixbuf(SharedResources.Images.Volume.AsSharedStream);
        private static readonly Pixbuf CounterclockwiseRotationImage = new Pixbuf(SharedResources.Images.ArrowRotateCounterClockwise.AsSharedStream);
        private static readonly Pixbuf ClockwiseRotationImage = new Pixbuf(SharedResources.Images.ArrowRotateClockwise.AsSharedStream);
        /// <summary>
        /// SelectAvailabilityIcon never returns these four instances directly; it returns a Copy,
        /// so each caller gets its own Pixbuf rather than the shared static one.
        /// </summary>
        private static readonly Pixbuf AccessibilityTransmitterResponsiveIcon = new Pixbuf(SharedResources.Images.AccessibilityTransmitterResponsive.AsSharedStream);
        private static readonly Pixbuf AccessibilityTransmitterUnresponsiveIcon = new Pixbuf(SharedResources.Images.AccessibilityTransmitterUnresponsive.AsSharedStream);
        private static readonly Pixbuf AccessibilityAggregateResponsiveIcon = new Pixbuf(SharedResources.Images.AccessibilityAggregateResponsive.AsSharedStream);
        private static readonly Pixbuf AccessibilityAggregateUnresponsiveIcon = new Pixbuf(SharedResources.Images.AccessibilityAggregateUnresponsive.AsSharedStream);
        private static readonly int OffSetColWidth = 3;
        private static readonly int IConnectableItemColumnWidth = 390;
        private static readonly List<string> PropertiesNameUsedInTxState = new List<string> { "Name", "GuestConstraint", "ConnectedUsername", "KeyCombination" };

        /// <summary>
        /// Maps a power-recovery combobox row index to its policy; the capacity is preset to the
        /// enum's member count. Because it is static it is shared across instances, and
        /// RefreshP2POSDControl clears it before rebuilding and reads it to restore a selection.
        /// </summary>
        private static Dictionary<int, PowerRecoveryPolicy>
            powerRecoveryPoliciesByIndex = new Dictionary<int, PowerRecoveryPolicy>(
                Enum.GetValues(typeof(PowerRecoveryPolicy))
                    .Length);
        /// <summary>
        /// Mirror of the headphone/line-out source comboboxes that tracks which AudioOutputSource
        /// items are visible, so combobox indexes can be converted to enum values and back.
        /// </summary>
        private static AudioOutputSourceComboBoxItemCollection audioOutputSourceComboBoxItemCollection =
            new AudioOutputSourceComboBoxItemCollection();
        /// <summary>
        /// Maps a back-channel combobox row index to its source; it is cleared and read back during
        /// RefreshP2POSDControl in the same way as powerRecoveryPoliciesByIndex.
        /// </summary>
        private static Dictionary<int, RxBackChannelAudioSource>
            backChannelAudioSourcesByIndex = new Dictionary<int, RxBackChannelAudioSource>(
                Enum.GetValues(typeof(RxBackChannelAudioSource))
                    .Length);
        private static Dictionary<string, string> cachedOSDStrings = new Dictionary<string, string>();

        /// <summary>
        /// Returns true when the first line of userName contains the search entry text, ignoring
        /// case under the current culture. Example: "alice\nadmin" with a search of "LI" tests only
        /// "alice" and matches. A null or blank name never matches, while an empty search text
        /// matches every non-blank name, because IndexOf of an empty string returns 0.
        /// </summary>
        private bool OnMouseEntryChanged(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName)) return false;
            var stringToMatch = userName.Contains('\n') ? userName.Split('\n')[0] : userName;
            return stringToMatch?.IndexOf(OSD_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Wakes a transmitter by sending Wake-on-LAN to each of its physical addresses. It returns
        /// quietly when the transmitter cannot be woken, and logs an error and returns when the
        /// address list is null or the URI has no host.
        /// </summary>
        private void AttemptWakeOnLan(ListStoreItemInfoTransmitter selectedTransmitterInfo)
        {
            if (!selectedTransmitterInfo.CanBeWakenUp)
                return;

            if (selectedTransmitterInfo.PhysicalAddresses == null)
            {
                Log.Error("Attempting to wake up TX " + selectedTransmitterInfo.Uuid + " with an empty physical address.");
                return;
            }

            if (string.IsNullOrEmpty(selectedTransmitterInfo.Uri?.Host))
            {
                Log.Error("Attempting to wake up TX " + selectedTransmitterInfo.Uuid + " with an empty Uri.");
                return;
            }

            // The sends run on a thread-pool callback so the calling thread does not wait on the
            // network. The null check is repeated inside because the callback runs later than the
            // guards above.
            ThreadPool.QueueUserWorkItem(async callback =>
            {
                if (selectedTransmitterInfo.PhysicalAddresses != null)
                {
                    // One send task is started per address so all addresses are tried at once;
                    // Task.WhenAll then waits for every one of them.
                    var tasks = new List<Task>();

                    foreach (var physicalAddress in selectedTransmitterInfo.PhysicalAddresses.DeepClone())
                    {
                        tasks.Add(UnitAccess.Instance.SV2Controller.SendWakeOnLanAsync(
                            physicalAddress,
                            selectedTransmitterInfo.Uri,
                            selectedTransmitterInfo.Uuid,
                            true));
                    }

                    await Task.WhenAll(tasks).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// The row is hidden in point-to-point mode, when no receiver settings are known, or when
        /// both the address list and the network list are empty (a null list counts as 0 entries).
        /// Because &amp;&amp; binds tighter than ||, the two count checks form a single clause.
        /// </summary>
        private void UpdateScanNetworkControls()
        {
            if (Receiver.IsPointToPointModeEnabled || latestReceiverSettings == null
                                                   || (latestReceiverSettings.IPV4AddressesToScan?.Count ?? 0) == 0 && (latestReceiverSettings.IPV4NetworksToScan?.Count ?? 0) == 0)
            {
                OSD_HBox_NetworkScan.Hide();
            }
            else
            {
                OSD_HBox_NetworkScan.Show();
                // Exactly one of Scan and Cancel is visible: Cancel while a scan is in progress,
                // Scan otherwise. With no scan info, Scan is shown by default.
                if (latestReceiverInformation?.IPScanInfo != null)
                {
                    bool scanNetworkInProgress = latestReceiverInformation.IPScanInfo.InProgress;
                    OSD_Button_ScanNetwork.Visible = !scanNetworkInProgress;
                    OSD_Button_CancelScanNetwork.Visible = scanNetworkInProgress;
                }
                else
                {
                    OSD_Button_ScanNetwork.Show();
                    OSD_Button_CancelScanNetwork.Hide();
                }
            }
        }

        private void CancelNetworkScan()
        {
            // Does nothing when no scan cancellation source exists.
            networkScanCancellationSource?.Cancel();
        }

        /// <summary>
        /// By default, <see cref="Gtk.ComboBox"/> gets rendered only when they need to, but that occurs mostly after
        /// the control is shown. This way the "enough" size to render all items will be retained. Otherwise, the combobox
        /// will be empty in the first render and render when the cursor enters its control visual area.
        /// </summary>
        private void ForcePowerRecoveryRendering()
        {
            OSD_Combobox_PowerRecoveryPolicy.Popup();
            OSD_Combobox_PowerRecoveryPolicy.Popdown();

            // Collects every PowerRecoveryPolicy value except the one whose underlying value is 0,
            // so that value's text is not used when measuring the width.
            var values = new List<PowerRecoveryPolicy>((
                Enum.GetValues(typeof(PowerRecoveryPolicy))
                    as PowerRecoveryPolicy[]));
            values.Remove(0);

            // Keeps the longest localized text by character count; on a tie the policy listed
            // first wins.
            var longestText = string.Empty;
            foreach (var policy in values)
            {
                var currentText = StringHelper.LoadString(policy);
                if (currentText.Length > longestText.Length)
                    longestText = currentText;
            }

            // A throwaway ComboBoxText holding only the longest text gives the size needed for it;
            // it is destroyed after measuring, and that size becomes the real combobox's fixed
            // size request.
            var comboBox = new ComboBoxText();
            comboBox.AppendText(longestText);
            comboBox.Active = 0;
            var size = comboBox.SizeRequest();
            comboBox.Destroy();

            OSD_Combobox_PowerRecoveryPolicy.SetSizeRequest(size.Width, size.Height);
        }

        /// <summary>
        /// Applies a new dynamic full-screen stream to the currently connected item, raises
        /// AggregationUpdated, and saves the aggregation. It acts only when that item's list row
        /// holds aggregation info and details. A null updatedStreamId reports
        /// IsDynamicFullScreenEnabled as false.
        /// </summary>
        private void UpdateDynamicStreamId(StreamId updatedStreamId = null)
        {
            IConnectableItem connectableItem = Receiver.ConnectionsController.ConnectedItem;

            if (TryGetIterByConnectableItem(connectableItem, out TreeIter iter))
            {
                ListStore listStore = OSD_Treeview_TxList.Model.GetSubModel<ListStore>();
                var itemInfo = listStore.GetValue(iter, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfoAggregation;
                var details = listStore.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) as ListStoreItemDetailsAggregation;

                if (itemInfo != null && details != null)
                {
                    ConnectionMapping mapping = details.Mapping;
                    string name = itemInfo.Name;

                    // Only the first layout flagged as dynamic full-screen is changed. If there is
                    // none, nothing is set, but the event is still raised and the mapping is still
                    // saved.
                    DisplayOutputLayout displayOutputLayout = mapping?.DisplayOutputLayoutById.Values.FirstOrDefault(dol => dol?.IsDynamicFullScreen == true);
                    displayOutputLayout?.SetDynamicFullScreenStream(updatedStreamId);

                    AggregationUpdated?.Invoke(this, new EventArgs<(string Uuid, string Name, ConnectionMapping Mapping, bool IsDynamicFullScreenEnabled)>(
                        (connectableItem.Uuid, name, mapping, updatedStreamId != null)));

                    if (mapping != null)
                    {
                        // A row with no UUID gets a new random GUID, so the saved configuration
                        // always carries a UUID.
                        var uuid = itemInfo?.Uuid;
                        if (string.IsNullOrEmpty(uuid))
                        {
                            uuid = System.Guid.NewGuid().ToString();
                        }

                        // In point-to-point mode the mapping is converted with ConvertToAutoUuid
                        // before saving; otherwise it is saved as is.
                        ConnectionMapping autoConnectionMapping = Receiver.IsPointToPointModeEnabled
                            ? mapping.ConvertToAutoUuid()
                            : mapping;
                        var savedConfig = new AggregationConfigurationSaved(name, autoConnectionMapping, uuid);

                        // The name match is an exact, case-sensitive comparison. A match saves
                        // with the last argument false (logged as the user folder); otherwise it
                        // saves with true (logged as the admin folder).
                        var localAggregations = Receiver.GetLocalAggregationsForLoggedInUser();
                        if (localAggregations.Any(c => c.Name == name))
                        {
                            Log.Debug("Migration not yet performed. Saving " + name + " to user folder.");
                            SettingsFileManager.Instance.Save(savedConfig, OSD_Label_UserName.Text, false);
                        }
                        else
                        {
                            Log.Debug("No such file exists in user folder. Saving " + name + " to admin folder.");
                            SettingsFileManager.Instance.Save(savedConfig, OSD_Label_UserName.Text, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks one of four icons from two checks: whether the item is connectable, and whether it
        /// is a transmitter or any other kind of item. A null item gives a null icon.
        /// </summary>
        private Pixbuf SelectAvailabilityIcon(ListStoreItemInfo itemTxInfo)
        {
            if (itemTxInfo == null)
            {
                return null;
            }

            if (itemTxInfo.IsConnectable)
            {
                return itemTxInfo is ListStoreItemInfoTransmitter
                    ? AccessibilityTransmitterResponsiveIcon.Copy()
                    : AccessibilityAggregateResponsiveIcon.Copy();
            }
            else
            {
                return itemTxInfo is ListStoreItemInfoTransmitter
                    ? AccessibilityTransmitterUnresponsiveIcon.Copy()
                    : AccessibilityAggregateUnresponsiveIcon.Copy();
            }
        }

        private void Receiver_NewUnidentifiedDigitizerDetected(object sender, EventArgs e)
        {
            // The atomic 0-to-1 swap lets only the first detection open the prompt. Later
            // detections, on any thread, see 1 and do nothing until the flag returns to 0.
            int wasIdentificationDialogAlreadyShown = Interlocked.CompareExchange(ref isDigitizerIdentificationDialogShown, 1, 0);
            if (wasIdentificationDialogAlreadyShown == 0)
            {
                // The dialog is scheduled on the main thread, and ShowOSD below runs right after
                // scheduling, so it may run before the dialog appears.
                UIManager.ScheduleOnMainThread(() =>
                {
                    MessageAndWidgetDialog dialog = new MessageAndWidgetDialog(
                        this,
                        StringHelper.LoadString("NewDigitizerDetectedDialog_Label_Title"),
                        StringHelper.LoadString("NewDigitizerDetectedDialog_Label_Description"),
                        null,
                        ButtonsType.YesNo
                    );
                    dialog.Run(null, HideNotificationWindow.None);

                    if (dialog.ResponseType == ResponseType.Yes)
                    {
                        // The user wants to identify new digitizers, open the 'Digitizer identification' dialog.
                        OnOSDButtonDigitizerIdentificationDialogClicked(this, EventArgs.Empty);
                    }
                    else
                    {
                        // The user does not care about the new digitizer, ignore it and mark the unknown digitizers
                        // as not linked to a display output.
                        MainWindow.Receiver.UsbController.UpdateLinkedDisplayOutputByDigitizerId(
                            MainWindow.Receiver.UsbController.LinkedDisplayOutputByDigitizerId.ToDictionary(
                                pair => pair.Key,
                                pair => pair.Value.Item1 == DigitizerSettings.LinkedDisplayOutput.NotConfigured
                                    ? DigitizerSettings.LinkedDisplayOutput.None
                                    : pair.Value.Item1
                            )
                        );

                        // The flag is reset only on this path. After a Yes answer it stays at 1
                        // here, so further detections produce no prompt until it is reset
                        // elsewhere.
                        Interlocked.Exchange(ref isDigitizerIdentificationDialogShown, 0);
                    }
                });

                Receiver.ShowOSD();
            }
        }

        /// <summary>
        /// Resolves the type and name of a device. Transmitter info, when present, wins and uuid is
        /// ignored. Otherwise uuid is looked up among the aggregation's transmitters. If neither
        /// yields info, the outputs stay at type 0 and an empty name.
        /// </summary>
        private static void SplitDeviceUuid(string uuid, out DetailedDeviceType deviceType, out string deviceName, ref TransmitterAggregationDetails itemTxInfoAndDetails)
        {
            deviceType = 0;
            deviceName = String.Empty;

            if (itemTxInfoAndDetails.transmitterInfo != null)
            {
                deviceType = itemTxInfoAndDetails.transmitterInfo.DeviceType;
                deviceName = itemTxInfoAndDetails.transmitterInfo.Name;
            }
            else if (itemTxInfoAndDetails.aggregationDetails != null
                && itemTxInfoAndDetails.aggregationDetails.TransmittersItemByUuid
                    .TryGetValue(uuid, out var txRowItem)
                && txRowItem.Info != null)
            {
                deviceType = txRowItem.Info.DeviceType;
                deviceName = txRowItem.Info.Name;
            }
        }

        /// <summary>
        /// Re-applies localized texts and rebuilds mode-specific controls. In point-to-point mode
        /// it rebuilds the audio and power-recovery drop lists while keeping the user's selections
        /// by value. In aggregation mode it rebuilds the audio comboboxes and, while a
        /// configuration is being edited, rebuilds the edited aggregation from the current zones.
        /// </summary>
        private void RefreshP2POSDControl()
        {
            UpdateControls();

            if (Receiver.IsPointToPointModeEnabled)
            {
                AudioOutputSource previousRxHeadphoneAudioSource = default;
                AudioOutputSource previousRxLineOutAudioSource = default;
                RxBackChannelAudioSource previousAudioBackChannelSource = default;
                // With audio disabled the audio comboboxes are neither read nor restored, and the
                // previous values keep their defaults.
                if (!LatestCommonSettings.DisableAudio)
                {
                    previousRxHeadphoneAudioSource = audioOutputSourceComboBoxItemCollection
                                                     .FindAudioOutputSourceFrom(OSD_Combobox_RxHeadphoneAudioSource.ActiveText);
                    previousRxLineOutAudioSource = audioOutputSourceComboBoxItemCollection
                                                   .FindAudioOutputSourceFrom(OSD_Combobox_RxLineOutAudioSource.ActiveText);
                    // The current Active index must be a key in the dictionary, or the indexer
                    // throws; the same holds for the power-recovery lookup below.
                    previousAudioBackChannelSource = backChannelAudioSourcesByIndex[OSD_Combobox_BackChannelAudioSource.Active];
                    OSD_Combobox_RxHeadphoneAudioSource.Changed -= this.OnComboboxRxHeadphoneAudioSourceChanged;
                    OSD_Combobox_RxLineOutAudioSource.Changed -= this.OnComboboxRxLineOutAudioSourceChanged;
                    OSD_Combobox_BackChannelAudioSource.Changed -= this.OnComboboxBackChannelAudioSourceChanged;
                }

                var previousPowerRecoveryPolicy = powerRecoveryPoliciesByIndex[OSD_Combobox_PowerRecoveryPolicy.Active];
                OSD_Combobox_PowerRecoveryPolicy.Changed
                    -= this.OnComboboxPowerRecoveryPolicyChanged;
                // Clears the fixed size set by an earlier ForcePowerRecoveryRendering, so the
                // width can be measured again for the newly loaded language.
                OSD_Combobox_PowerRecoveryPolicy.SetSizeRequest(-1, -1);
                OSD_Combobox_PowerRecoveryPolicy.Cells[1].Visible = true;

                (OSD_Combobox_RxHeadphoneAudioSource.Model as ListStore)?.Clear();
                (OSD_Combobox_RxLineOutAudioSource.Model as ListStore)?.Clear();
                (OSD_Combobox_BackChannelAudioSource.Model as ListStore)?.Clear();
                (OSD_Combobox_PowerRecoveryPolicy.Model as ListStore)?.Clear();
                // The mirrors are cleared together with the models so that row indexes and mirror
                // entries stay aligned after the rebuild.
                audioOutputSourceComboBoxItemCollection.Items.Clear();
                backChannelAudioSourcesByIndex.Clear();
                powerRecoveryPoliciesByIndex.Clear();

                BuildP2PDropLists();

                if (OSD_Treeview_ActiveKey.Columns?.Length > 0)
                {
                    OSD_Treeview_ActiveKey.Columns[0].Title = StringHelper.LoadString("ActiveKey");
                }

                UpdateOSDHotKeysControls();

                if (!LatestCommonSettings.DisableAudio)
                {
                    // A previous source no longer in the list falls back to the default value; if
                    // that value is hidden or missing too, the index is -1 and nothing is
                    // selected.
                    OSD_Combobox_RxHeadphoneAudioSource.Active =
                        audioOutputSourceComboBoxItemCollection.FindComboboxActiveIndexFrom(previousRxHeadphoneAudioSource);
                    OSD_Combobox_RxLineOutAudioSource.Active =
                        audioOutputSourceComboBoxItemCollection.FindComboboxActiveIndexFrom(previousRxLineOutAudioSource);

                    // Finds the new index holding the previous back-channel value. If none
                    // matches, Active stays as the rebuild left it.
                    foreach (var kvp in backChannelAudioSourcesByIndex)
                    {
                        if (previousAudioBackChannelSource == kvp.Value)
                        {
                            OSD_Combobox_BackChannelAudioSource.Active = kvp.Key;
                            break;
                        }
                    }

                    OSD_Combobox_RxHeadphoneAudioSource.Changed
                        += this.OnComboboxRxHeadphoneAudioSourceChanged;
                    OSD_Combobox_RxLineOutAudioSource.Changed
                        += this.OnComboboxRxLineOutAudioSourceChanged;
                    OSD_Combobox_BackChannelAudioSource.Changed
                        += this.OnComboboxBackChannelAudioSourceChanged;
                }

                foreach (var kvp in powerRecoveryPoliciesByIndex)
                {
                    if (previousPowerRecoveryPolicy == kvp.Value)
                    {
                        OSD_Combobox_PowerRecoveryPolicy.Active = kvp.Key;
                        break;
                    }
                }

                OSD_Combobox_PowerRecoveryPolicy.Changed
                    += this.OnComboboxPowerRecoveryPolicyChanged;
                // Measures the combobox again, now that the size request was reset and the items
                // hold the new texts.
                ForcePowerRecoveryRendering();

                OSD_Label_Hotkeys.Text = StringHelper.LoadString("OSD_Label_Hotkeys_OSDAccess");

                OSD_Button_AttemptWakeup.Label = StringHelper.LoadString("WakeUpTransmitter_ButtonLabel");
                // Returns early so the USB-hotkeys label set at the end does not replace the
                // OSD-access label.
                return;
            }
            else if (dragDropMainWindowAggregation != null)
            {
                // Save previous audio/backchannel selection
                var
                    previousAudioHeadphoneSelection =
                        dragDropMainWindowAggregation
                            .GetEnumValueFromAudioComboboxEntry<AudioOutputSource>(OSD_Combobox_Headphone.ActiveText);
                var
                    previousAudioLineOutSelection =
                        dragDropMainWindowAggregation
                            .GetEnumValueFromAudioComboboxEntry<AudioOutputSource>(OSD_Combobox_Lineout.ActiveText);
                var
                    previousAudioBackChannelSelection =
                        dragDropMainWindowAggregation
                            .GetEnumValueFromAudioComboboxEntry<RxBackChannelAudioSource>(OSD_Combobox_Backchannel.ActiveText);
                var
                    previousAudioBackChannelDestinationSelection =
                        dragDropMainWindowAggregation
                            .GetEnumValueFromAudioComboboxEntry<RxBackChannelAudioDestination>(
                                OSD_Combobox_BackchannelDestination.ActiveText);
                // Initialize audio configurations
                (OSD_Combobox_Headphone.Model as ListStore)?.Clear();
                (OSD_Combobox_Lineout.Model as ListStore)?.Clear();
                (OSD_Combobox_BackchannelDestination.Model as ListStore)?.Clear();
                (OSD_Combobox_Backchannel.Model as ListStore)?.Clear();
                // The four previous selections were read from ActiveText before the Clear calls
                // above, because the texts are gone once the models are emptied.
                InitAudioAggregation();

                // Update language strings
                dragDropMainWindowAggregation.ResetLocalizedStringDictonary();

                // Configuration mode: Reset the table with current zones
                if (aggregationConfigInProgress)
                {
                    // Remove any event listener on StreamedInputsChanged
                    dragDropMainWindowAggregation.UnregisterStreamedInputsChanged();
                    // Reset aggregation with current zones
                    List<DragDropMainWindow.StreamedVideoInputContext> zones = dragDropMainWindowAggregation.GetAggregation(out int aggregationSize);
                    // Each zone whose thumbnail transmitter has a first StreamId becomes display
                    // output (position + 1). Example: zones [A, no stream, C] produce outputs 1
                    // and 3, and output 2 is left out.
                    ConnectionMapping mapping = new ConnectionMapping();
                    foreach (var zone in zones)
                    {
                        DisplayOutputLayout currentDOL = new DisplayOutputLayout();
                        if (zone?.ThumbnailTransmitter?.Ids?.ElementAtOrDefault(0) is
                            StreamId streamId)
                        {
                            var dol = (RxDisplayOutputId) (zones.IndexOf(zone) + 1);
                            currentDOL.Streams.Add(streamId);
                            mapping.DisplayOutputLayoutById.Add(dol, currentDOL);
                        }
                    }

                    // Add audio configuration
                    mapping.HeadphoneAudioSource = previousAudioHeadphoneSelection;
                    mapping.LineoutAudioSource = previousAudioLineOutSelection;
                    mapping.AudioBackChannelSource = previousAudioBackChannelSelection;
                    mapping.AudioBackChannelDestination = previousAudioBackChannelDestinationSelection;
                    // Updating local table
                    bool isCurrentAggregationValidForSeamlessMouseOrMonoDevice = Receiver.ConnectionsController.IsCurrentAggregationValidForSeamlessMouseOrMonoDevice(mapping.DisplayOutputLayoutById);
                    // The aggregation being edited is rebuilt from the name entry and the new
                    // mapping, with its seamless-mouse/mono-device validity rechecked for that
                    // mapping.
                    editingConnectableItem = new ConnectableItemAggregation(OSD_Entry_ConfigurationName.Text, mapping, null, false, isCurrentAggregationValidForSeamlessMouseOrMonoDevice, null, false, Receiver.IsPointToPointModeEnabled);
                    SetAggregationTable(mapping, new ListStoreItemInfoAggregation(null, OSD_Entry_ConfigurationName.Text, null, isCurrentAggregationValidForSeamlessMouseOrMonoDevice, false));
                    // Update audio configuration if possible
                    string headphoneOutputSelectionString = StringHelper.LoadString(previousAudioHeadphoneSelection);
                    // GetIterPosition gives -1 when the localized text is not in the model. In
                    // that case the text is stored in audioTypeToSelectionString for that audio
                    // type instead of being selected.
                    int headphoneOutputSelectionIndex = OSD_Combobox_Headphone.Model.GetIterPosition(headphoneOutputSelectionString);
                    if (headphoneOutputSelectionIndex != -1)
                    {
                        OSD_Combobox_Headphone.Active = headphoneOutputSelectionIndex;
                    }
                    else
                    {
                        audioTypeToSelectionString[AggregateAudioType.Headphone] = headphoneOutputSelectionString;
                    }

                    string lineOutputSelectionString = StringHelper.LoadString(previousAudioLineOutSelection);
                    int lineoutOutputSelectionIndex = OSD_Combobox_Lineout.Model.GetIterPosition(lineOutputSelectionString);
                    if (lineoutOutputSelectionIndex != -1)
                    {
                        OSD_Combobox_Lineout.Active = lineoutOutputSelectionIndex;
                    }
                    else
                    {
                        audioTypeToSelectionString[AggregateAudioType.LineOut] = lineOutputSelectionString;
                    }

                    string audioChannelSelectionString = StringHelper.LoadString(previousAudioBackChannelSelection);
                    // Unlike the other three selections, a back-channel source text that is not
                    // found is not stored in audioTypeToSelectionString.
                    int backChannelSelectionIndex = OSD_Combobox_Backchannel.Model.GetIterPosition(audioChannelSelectionString);
                    if (backChannelSelectionIndex != -1)
                    {
                        OSD_Combobox_Backchannel.Active = backChannelSelectionIndex;
                    }

                    string backChannelDestinationSelectionString = StringHelper.LoadString(previousAudioBackChannelDestinationSelection);
                    int backChannelDestinationSelectionIndex = OSD_Combobox_BackchannelDestination.Model.GetIterPosition(backChannelDestinationSelectionString);
                    if (backChannelDestinationSelectionIndex != -1)
                    {
                        OSD_Combobox_BackchannelDestination.Active = backChannelDestinationSelectionIndex;
                    }
                    else
                    {
                        audioTypeToSelectionString[AggregateAudioType.BackChannelDestination] = backChannelDestinationSelectionString;
                    }
                }
            }

            // Reached in aggregation mode, including when no drag-and-drop aggregation window
            // exists.
            OSD_Label_Hotkeys.Text = StringHelper.LoadString("OSD_Label_Hotkeys_UsbHotkeys");
            return;
        }

        /// <summary>
        /// Sorts keys by their position in the dead-key list. Unlisted keys get index -1, so they
        /// sort before every listed key and compare equal to each other. Example: Dead_grave (0)
        /// comes before Dead_tilde (3), and any unlisted key comes before Dead_grave.
        /// </summary>
        private class KeyComparator : IComparer<Key>
        {
            private readonly List<Key> orderedDeadKeys = new List<Key>()
            {
                Key.Dead_grave,
                Key.Dead_diaeresis,
                Key.Dead_circumflex,
                Key.Dead_tilde,
                Key.Dead_acute,
                Key.Dead_abovering,
                Key.Dead_macron,
                Key.Dead_cedilla,
            };

            public int Compare(Key x, Key y)
            {
                return orderedDeadKeys.IndexOf(x).CompareTo(orderedDeadKeys.IndexOf(y));
            }
        }

        /// <summary>
        /// The audio output source combobox is generally filled by <see cref="AudioOutputSource"/>. When the software
        /// switch between P2P configuration and aggregation configuration, some options must be disabled, but we cannot
        /// remove the entire corresponding items from the model in order to re-add it once we come back to P2P. We also cannot
        /// filter it out in the <see cref="ListStore"/> rendering stage, because programmatic access uses some sort of raw
        /// index bypassing the modifications applied to the visual representation. Thus, we keep a collection that mirrors
        /// what is in the model, to help syncing the control.
        /// </summary>
        private class AudioOutputSourceComboBoxItemCollection
        {
            /// <summary>
            /// Items must stay in the same order as the combobox model rows, hidden ones included;
            /// the capacity is preset to the enum's member count.
            /// </summary>
            public List<Item> Items { get; } = new List<Item>(
                Enum.GetValues(typeof(AudioOutputSource)).Length);

            /// <summary>
            /// Converts an enum value to a ComboBox.Active index by counting only visible items.
            /// Example: with items [X visible, Y hidden, Z visible], Z gives 1. A source missing
            /// from Items is replaced by the default value, and a hidden or absent target gives -1.
            /// </summary>
            public int FindComboboxActiveIndexFrom(AudioOutputSource audioOutputSource)
            {
                // ComboBox.Active property returns index among the visible items only.
                return Items
                       .Where(i => i.Visible)
                       .Select(i => i.AudioOutputSource)
                       .ToList()
                       .IndexOf(
                           Items.Any(i => i.AudioOutputSource == audioOutputSource)
                               ? audioOutputSource
                               : default);
            }

            /// <summary>
            /// Matches the shown text against visible items only; when nothing matches, the enum's
            /// default value is returned.
            /// </summary>
            public AudioOutputSource FindAudioOutputSourceFrom(string activeText)
            {
                return Items.FirstOrDefault(
                               i => i.TextShown == activeText
                                    && i.Visible)
                           ?.AudioOutputSource // returns the enum value among all items
                       ?? default;
            }

            /// <summary>
            /// Returns true only when an existing item's visibility actually changes. An unknown
            /// source, or a value equal to the current one, returns false and changes nothing.
            /// </summary>
            public bool SetVisibilityFrom(AudioOutputSource audioOutputSource, bool visible)
            {
                var setHasChanged = false;
                var item = Items.FirstOrDefault(i => i.AudioOutputSource == audioOutputSource);
                if (item != null)
                {
                    // The assignment inside the condition records whether the value differs and
                    // also decides whether to write it.
                    if (setHasChanged = item.Visible != visible)
                    {
                        item.Visible = visible;
                    }
                }

                return setHasChanged;
            }

            /// <summary>
            /// One combobox row: its enum value, its displayed text, and whether it is currently
            /// visible.
            /// </summary>
            public class Item
            {
                public AudioOutputSource AudioOutputSource { get; set; }

                public string TextShown { get; set; }

                public bool Visible { get; set; }
            }
        }
    }
}
