/*
 * Pushes the receiver's current state into the GTK main window: stored receiver settings, the
 * selected transmitter's details and state, Ethernet status, hotkey feedback and which buttons and
 * tabs are shown or enabled. UpdateUIFromRxSettings is the broad refresh. It fills checkboxes,
 * combos and RS-232 labels from LatestRxSettings, picks which notebook pages to show, and then
 * calls UpdateSelectionControls. That call fans out to the selection button, details and settings
 * updaters. Several methods raise internalUpdate while they set widgets and lower it when done.
 * Most decisions branch on LatestCommonInformation.OperationalMode, with StandaloneRxWithDevice
 * enabling the point-to-point controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Gdk;
using Gtk;
using KVM.Types.Shared;
using KVMClient;
using KVMClient.Device.NetSerialPort;
using Mono.Posix;
using Utilities.Device;
using Utilities.Device.Solnerel;
using Utilities.Gtk;
using Utilities.Gtk.Generic;
using Utilities.Internal.Shared;
using TreeIterExtension = Utilities.Gtk.TreeIterExtension;
using UI = Gtk.Builder.ObjectAttribute;
using SharedResources = Solnerel.Device.SharedResources;
using Solnerel.Device;
using Solnerel.Interfaces.Device;
using Linux.KeepDisplayOn;

namespace Solnerel.Rx
{
    public partial class MainWindow : BaseWindow
    {
        private void UpdateUIFromRxSettings()
        {
            // Without settings there is nothing to show, so every widget keeps its previous value.
            if (LatestRxSettings == null)
            {
                return;
            }

            // internalUpdate stays raised while the widgets below are set from code.
            // UpdateSelectionButton, called further down, lowers it when it returns, so the hotkey
            // label writes after that call run with it already false.
            internalUpdate = true;
            MainWindow_Checkbutton_MaximizeVideoModeCompatibility.Active = LatestRxSettings.MaximizeMonitorCompatibility;
            // The point-to-point entry may be missing or null; in that case the latency checkbox
            // is left unchanged. When present, the checkbox is ticked only for the Digest
            // connection method.
            if (LatestRxSettings.ConnectionSettingsByTransmitters.TryGetValue(Receiver.PointToPointConnectionSettingsKey, out var p2pConectionsSettings) && p2pConectionsSettings != null)
            {
                MainWindow_Checkbutton_StabilizeLatency.Active = p2pConectionsSettings.ConnectionMethod == ConnectionMethod.Digest;
            }

            MainWindow_Checkbutton_EnableMonitorPowerSaving.Active = LatestRxSettings.EnableMonitorPowerSaving;
            // The delay row's sensitivity follows the checkbox value set just above, so the delay
            // can only be edited while power saving is on.
            MainWindow_HBox_MonitorPowerSavingDelay.Sensitive = MainWindow_Checkbutton_EnableMonitorPowerSaving.Active;
            MainWindow_SpinButton_MonitorPowerSavingDelay.Value = LatestRxSettings.MonitorPowerSavingDelay;
            // Each OSD checkbox is ticked when its display id is in the OSD set. An empty set
            // unticks all four.
            MainWindow_Checkbutton_OsdVisibilityDisplay1.Active = LatestRxSettings.RxDisplayOutputIdsWithOSD.Contains(RxDisplayOutputId.Display1);
            MainWindow_Checkbutton_OsdVisibilityDisplay2.Active = LatestRxSettings.RxDisplayOutputIdsWithOSD.Contains(RxDisplayOutputId.Display2);
            MainWindow_Checkbutton_OsdVisibilityDisplay3.Active = LatestRxSettings.RxDisplayOutputIdsWithOSD.Contains(RxDisplayOutputId.Display3);
            MainWindow_Checkbutton_OsdVisibilityDisplay4.Active = LatestRxSettings.RxDisplayOutputIdsWithOSD.Contains(RxDisplayOutputId.Display4);
            MainWindow_Combobox_RxHeadphoneAudioSource.Active = AudioOutputSourceComboBoxItems.FindComboboxActiveIndexFrom(LatestRxSettings.HeadphoneAudioSource);
            MainWindow_Combobox_RxLineOutAudioSource.Active = AudioOutputSourceComboBoxItems.FindComboboxActiveIndexFrom(LatestRxSettings.LineoutAudioSource);
            // Maps the back-channel source to a combo index by scanning the index table. There is
            // no break, so if two indexes hold the same source the last match wins. If none
            // matches, the combo keeps its previous selection.
            foreach (var kvp in BackChannelAudioSourcesByIndex)
            {
                if (LatestRxSettings.AudioBackChannel == kvp.Value)
                {
                    MainWindow_Combobox_BackChannelAudioSource.Active = kvp.Key;
                }
            }

            MainWindow_Checkbutton_SuppressNoKeyboardLedBlinking.Active = LatestRxSettings.SuppressNoKeyboardLedBlinking;
            // The RS-232 labels are read-only mirrors of the settings. Every caption and value
            // label is greyed out while the port is disabled, but the values are still filled in.
            MainWindow_Label_Rs232StateValue.LabelProp = LatestRxSettings.Rs232.Enable ? StringHelper.LoadString("Generic_Enabled") : StringHelper.LoadString("Generic_Disabled");
            // The casts to int show the underlying integer of each enum value (baud rate, data
            // bits, stop bits) rather than its name.
            MainWindow_Label_Rs232BaudRateValue.LabelProp = ((int)LatestRxSettings.Rs232.BaudRate).ToString();
            MainWindow_Label_Rs232BaudRate.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232BaudRateValue.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232DataBitsValue.LabelProp = ((int)LatestRxSettings.Rs232.DataBits).ToString();
            MainWindow_Label_Rs232DataBits.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232DataBitsValue.Sensitive = LatestRxSettings.Rs232.Enable;
            // Known parity values get localized text. Any other value falls back to the enum's own
            // name, so new members still display something.
            MainWindow_Label_Rs232ParityValue.LabelProp = LatestRxSettings.Rs232.Parity switch
            {
                RS232ParityCheck.None => StringHelper.LoadString("RS232_Parity_None"),
                RS232ParityCheck.Odd => StringHelper.LoadString("RS232_Parity_Odd"),
                RS232ParityCheck.Even => StringHelper.LoadString("RS232_Parity_Even"),
                _ => LatestRxSettings.Rs232.Parity.ToString()
            };
            MainWindow_Label_Rs232Parity.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232ParityValue.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232StopBitsValue.LabelProp = ((int)LatestRxSettings.Rs232.StopBits).ToString();
            MainWindow_Label_Rs232StopBits.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232StopBitsValue.Sensitive = LatestRxSettings.Rs232.Enable;
            // The flow-control label uses the same pattern: localized text for None and RTSCTS,
            // the enum name for anything else.
            MainWindow_Label_Rs232FlowControlValue.LabelProp = LatestRxSettings.Rs232.FlowControl switch
            {
                RS232FlowControl.None => StringHelper.LoadString("RS232_FlowControl_None"),
                RS232FlowControl.RTSCTS => StringHelper.LoadString("RS232_FlowControl_RTSCTS"),
                _ => LatestRxSettings.Rs232.FlowControl.ToString()
            };
            MainWindow_Label_Rs232FlowControl.Sensitive = LatestRxSettings.Rs232.Enable;
            MainWindow_Label_Rs232FlowControlValue.Sensitive = LatestRxSettings.Rs232.Enable;
            UpdateNetworkCongestionControlCombobox();
            UpdatePhysicalLayoutControlsVisibility();
            // In remote-transmitter-selection-only mode the tab strip and the Sources, Streams and
            // Connectables pages are hidden. minimizeMainWindowDetails is set from the flag, which
            // is true in this branch.
            if (LatestRxSettings.RemoteTransmitterSelectionOnly)
            {
                MainWindow_Notebook_Middle.ShowTabs = false;
                MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Sources).Hide();
                MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Streams).Hide();
                MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Connectables).Hide();
                minimizeMainWindowDetails = LatestRxSettings.RemoteTransmitterSelectionOnly;
            }
            else
            {
                // Only this branch shows pages, and only under its own conditions. Streams and
                // Connectables are never hidden here, so pages hidden by an earlier pass stay
                // hidden unless their condition below holds. The tab strip and Sources page are
                // not restored for the "ipsecvpnUser" login.
                if (loggedInUserName != "ipsecvpnUser")
                {
                    MainWindow_Notebook_Middle.ShowTabs = true;
                    MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Sources).Show();
                }

                if (LatestCommonInformation.OperationalMode == OperationalMode.Integration)
                {
                    MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Connectables).Show();
                }

                // The Streams page is shown only when the currently connected uuid has a row in
                // the connection list and that row's mapping reports a dynamic part. An unknown
                // uuid or a row without aggregation details leaves the page as it was.
                string connectUuid = latestConnectedUuid;
                ListStore sourceDB = MainWindow_Treeview_ConnectionList.Model.GetSubModel<ListStore>();
                if (sourceDB.TryGetIter(connectUuid, out TreeIter connectIter))
                {
                    if (sourceDB.GetValue(connectIter, (int)MainWindow_Treeview_ConnectionList.ColumnIndex.ItemDetailsAggregation) is ListStoreItemDetailsAggregation itemdetailsAggregation)
                    {
                        if (ConnectionMappingExtension.IsDynamicPresent(itemdetailsAggregation.Mapping))
                        {
                            MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Streams).Show();
                        }
                    }
                }

                // Outside selection-only mode the minimize flag follows the MinimizeOSDDetails
                // setting instead.
                this.minimizeMainWindowDetails = LatestRxSettings.MinimizeOSDDetails;
            }

            UpdateSelectionControls();
            // Only displays that have an entry in the hotkey dictionary get their label rewritten.
            // Labels for displays without an entry keep their old text.
            foreach (var kvp in LatestRxSettings.HotKeys.UsbFocusHotkeyPerDisplayOutput)
            {
                switch (kvp.Key)
                {
                    case RxDisplayOutputId.Display1:
                        MainWindow_Label_UsbHotkeyMonitor1.Text = KeyTranslator.BuildString(kvp.Value, KeyTranslator.KeyLength.LongVersion);
                        break;
                    case RxDisplayOutputId.Display2:
                        MainWindow_Label_UsbHotkeyMonitor2.Text = KeyTranslator.BuildString(kvp.Value, KeyTranslator.KeyLength.LongVersion);
                        break;
                    case RxDisplayOutputId.Display3:
                        MainWindow_Label_UsbHotkeyMonitor3.Text = KeyTranslator.BuildString(kvp.Value, KeyTranslator.KeyLength.LongVersion);
                        break;
                    case RxDisplayOutputId.Display4:
                        MainWindow_Label_UsbHotkeyMonitor4.Text = KeyTranslator.BuildString(kvp.Value, KeyTranslator.KeyLength.LongVersion);
                        break;
                }
            }

            internalUpdate = false;
        }

        private void UpdateDetailsTx(ListStoreItemDetails itemDetails)
        {
            // Items that are not transmitter details are ignored and every label keeps its
            // previous value.
            if (itemDetails is ListStoreItemDetailsTransmitter listStoreItemDetailsTransmitter)
            {
                // The safe minimum and maximum are read from the type, not the instance, so they
                // are the same for every transmitter. Only the most extreme reading comes from the
                // selected item. N1 gives one decimal place.
                MainWindow_Label_TxTemperatureMinCelsius.Text = $"{ListStoreItemDetailsTransmitter.MinSafeTemperature:N1}";
                MainWindow_Label_TxTemperatureCelsius.Text = $"{listStoreItemDetailsTransmitter.MostExtremeTemperature:N1}";
                MainWindow_Label_TxTemperatureMaxCelsius.Text = $"{ListStoreItemDetailsTransmitter.MaxSafeTemperature:N1}";
                MainWindow_Label_TxTemperatureMinFahrenheit.Text = $"{ToFahrenheit(ListStoreItemDetailsTransmitter.MinSafeTemperature):N1}";
                MainWindow_Label_TxTemperatureFahrenheit.Text = $"{ToFahrenheit(listStoreItemDetailsTransmitter.MostExtremeTemperature):N1}";
                MainWindow_Label_TxTemperatureMaxFahrenheit.Text = $"{ToFahrenheit(ListStoreItemDetailsTransmitter.MaxSafeTemperature):N1}";
                MainWindow_Label_AggregationInfoModelNumber.Text = listStoreItemDetailsTransmitter.ProductName;
                MainWindow_Label_AggregationInfoFirmwareVersion.Text = listStoreItemDetailsTransmitter.DecoratedFirmwareVersion;
                MainWindow_Label_AggregationInfoSerialNumber.Text = listStoreItemDetailsTransmitter.SerialNumber;
                // A warning icon with a tooltip is shown when the transmitter's firmware version
                // differs from this unit's firmware revision. Otherwise the tooltip is cleared and
                // the icon hidden.
                if (listStoreItemDetailsTransmitter.FirmwareVersion != LatestCommonInformation.FirmwareRevision)
                {
                    MainWindow_Image_AggregationInfoFirmwareVersionMismatch.TooltipText = CachedMainWindowStrings["FirmwareVersionMismatch"];
                    MainWindow_Image_AggregationInfoFirmwareVersionMismatch.Show();
                }
                else
                {
                    MainWindow_Image_AggregationInfoFirmwareVersionMismatch.TooltipText = string.Empty;
                    MainWindow_Image_AggregationInfoFirmwareVersionMismatch.Hide();
                }

                // Linear Celsius-to-Fahrenheit conversion, e.g. 85.0 becomes 85 × 1.8 + 32 =
                // 185.0. As a local function it can be declared after the lines that call it.
                double ToFahrenheit(double celcius) => (celcius * 1.8) + 32;
            }
        }

        /// <summary>
        /// Rebuilds the transmitter-state panel from scratch. Each property name in
        /// PropertiesNameUsedInTxState becomes a bold caption plus value, read by reflection from
        /// the info, details or settings object. The panel is filled only outside
        /// StandaloneRxWithDevice and only for transmitter items; in all other cases it stays empty
        /// and hidden.
        /// </summary>
        private void UpdateDetailsTxStateForAggregation(ListStoreItemInfo listStoreItemInfo, ListStoreItemDetails listStoreItemDetails, ListStoreItemSettings listStoreItemSettings)
        {
            // Old rows are destroyed and the box and separator hidden first, so the panel stays
            // hidden unless rows are rebuilt below.
            MainWindow_VBox_AggregationTxState.Children.ForEach(c => c.Destroy());
            MainWindow_VBox_AggregationState.Hide();
            MainWindow_VSeparator_TransmitterStateAggregateInfo.Hide();
            // The icon buffer is assigned to the image and the local wrapper is disposed at the
            // end of the using block.
            using (var pixbuf = SelectAvailabilityIcon(listStoreItemInfo))
            {
                MainWindow_Image_TransmitterState.Pixbuf = pixbuf;
            }

            if (LatestCommonInformation.OperationalMode != OperationalMode.StandaloneRxWithDevice)
            {
                var listStoreItemInfoTransmitter = listStoreItemInfo as ListStoreItemInfoTransmitter;
                if (listStoreItemInfoTransmitter != null)
                {
                    foreach (string itemName in PropertiesNameUsedInTxState)
                    {
                        // The connected user name is skipped while no receiver is connected to
                        // this transmitter.
                        if (!listStoreItemInfoTransmitter.IsAReceiverConnected && itemName == nameof(listStoreItemInfoTransmitter.ConnectedUsername))
                        {
                            continue;
                        }

                        // Connectable and non-connectable items show disjoint fields. A
                        // non-connectable item hides the guest constraint, key combination and
                        // encryption rows. A connectable item hides the address, product name and
                        // physical address rows.
                        if (!listStoreItemInfo.ConnectableState.IsConnectable() && (itemName == nameof(listStoreItemInfoTransmitter.GuestConstraint) || itemName == nameof(listStoreItemInfoTransmitter.KeyCombination) || itemName == nameof(listStoreItemInfoTransmitter.IsStreamEncrypted)))
                        {
                            continue;
                        }

                        if (listStoreItemInfo.ConnectableState.IsConnectable() && (itemName == nameof(listStoreItemInfoTransmitter.Uri) || itemName == nameof(listStoreItemInfoTransmitter.ProductName) || itemName == nameof(listStoreItemInfoTransmitter.PhysicalAddresses)))
                        {
                            continue;
                        }

                        object itemValue = null;
                        bool isWarning = false;
                        // Product name comes from the details object rather than the info object.
                        // It is only reached for non-connectable items, because of the filter
                        // above.
                        if (itemName == nameof(listStoreItemInfoTransmitter.ProductName))
                        {
                            itemValue = typeof(ListStoreItemDetailsTransmitter).GetProperty(itemName).GetValue(listStoreItemDetails as ListStoreItemDetailsTransmitter);
                        }
                        else if (itemName == nameof(listStoreItemInfoTransmitter.IsStreamEncrypted))
                        {
                            // Encryption state lives in the settings object. Without transmitter
                            // settings the row is skipped entirely. isWarning is set when the
                            // value converts to false, i.e. the stream is not encrypted.
                            ListStoreItemSettingsTransmitter listStoreItemSettingsTransmitter = listStoreItemSettings as ListStoreItemSettingsTransmitter;
                            if (listStoreItemSettingsTransmitter == null)
                            {
                                continue;
                            }

                            itemValue = typeof(ListStoreItemSettingsTransmitter).GetProperty(itemName).GetValue(listStoreItemSettingsTransmitter);
                            isWarning = !Convert.ToBoolean(itemValue);
                        }
                        else
                        {
                            // Every other name is read from the info object with the same name.
                            // This requires each listed name to exist as a public property there.
                            itemValue = typeof(ListStoreItemInfoTransmitter).GetProperty(itemName).GetValue(listStoreItemInfoTransmitter);
                        }

                        // The caption's resource key is built from the property name, e.g. Uri
                        // becomes "MainWindow_TxState_Uri".
                        string label = StringHelper.LoadString($"MainWindow_TxState_{itemName}");
                        // A null property value becomes an empty string before the type-specific
                        // formatting below.
                        string value = itemValue?.ToString() ?? string.Empty;
                        if (itemValue is KeyCombination keyCombination)
                        {
                            value = keyCombination.ToFriendlyString();
                        }
                        else
                        {
                            // The guest constraint is parsed back from its text and replaced by
                            // its localized name. The literal value "user" is swapped for the
                            // localized connected-user text.
                            if (itemName == nameof(listStoreItemInfoTransmitter.GuestConstraint) && Enum.TryParse(value, out GuestConnectionConstraint guestConnectionConstraint))
                            {
                                value = StringHelper.LoadString(guestConnectionConstraint);
                            }
                            else if (value == "user")
                            {
                                value = StringHelper.LoadString("ConnectedUser");
                            }
                            else if (itemValue is Uri uri)
                            {
                                // For a Uri only the host part is shown.
                                value = uri.Host;
                            }
                            else if (itemValue is HashSet<string> hashSetOfString)
                            {
                                // Each string in the set is passed to InsertCharAtInterval with
                                // ':' and an interval of 2, and the results are joined with ", ".
                                const int slot = 2;
                                value = string.Join(", ", hashSetOfString.Select(s => StringHelper.InsertCharAtInterval(s, ':', slot)));
                            }
                            else if (itemName == nameof(listStoreItemInfoTransmitter.IsStreamEncrypted))
                            {
                                // The encryption row reads Disabled when isWarning is set and
                                // Enabled otherwise.
                                value = isWarning ? StringHelper.LoadString("Generic_Disabled") : StringHelper.LoadString("Generic_Enabled");
                            }
                        }

                        // The default row is a single markup label with the bold caption on one
                        // line and the value on the next.
                        string markup = $"<b>{label}</b>{Environment.NewLine} {value}";
                        Box globalVBox = null;
                        Label labelValue = new Label { UseMarkup = true, Markup = markup, Xalign = 0F };
                        // For a warning, the label keeps only the bold caption. A vertical box
                        // stacks it above a horizontal row holding a warning icon and the plain
                        // value, and that box replaces the single label when packing.
                        if (isWarning)
                        {
                            Box securityInformations = new Box(Orientation.Horizontal, 4);
                            labelValue.Markup = $"<b>{label}</b>";
                            globalVBox = new Box(Orientation.Vertical, 0);
                            securityInformations.PackStart(new Image(Stock.DialogWarning, IconSize.Menu), false, false, 0);
                            securityInformations.PackStart(new Label(value), false, false, 0);
                            globalVBox.PackStart(labelValue, false, false, 0);
                            globalVBox.PackStart(securityInformations, false, false, 0);
                        }

                        MainWindow_VBox_AggregationTxState.PackStart(globalVBox ?? labelValue, false, false, 0);
                    }

                    // ShowAll is needed so the freshly created child widgets become visible along
                    // with the box.
                    MainWindow_VBox_AggregationState.ShowAll();
                    // The separator is shown only when the aggregation info box next to it is
                    // visible.
                    if (MainWindow_VBox_SelectedAggregationInfo.Visible)
                    {
                        MainWindow_VSeparator_TransmitterStateAggregateInfo.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without doing anything when the selection is not a transmitter. Otherwise
        /// it returns the result of AttemptToApplyMirrorSettings with the common settings, the
        /// refresh error texts, the transmitter's uuid and its primary host. The host may be null
        /// when the uri or its primary part is missing.
        /// </summary>
        private bool UpdateMirrorSettingsOnTx()
        {
            if (this.GetSelectedConnectableItemInfo() is ListStoreItemInfoTransmitter listStoreItemInfoTransmitter)
            {
                return AttemptToApplyMirrorSettings(LatestCommonSettings, StringHelper.LoadString("RefreshSettings_Title"), StringHelper.LoadString("RefreshSettingsFailed_Description"), listStoreItemInfoTransmitter.Uuid, listStoreItemInfoTransmitter.Uri?.Primary?.Host, true);
            }

            return false;
        }

        /// <summary>
        /// Shows only the button groups that belong to the active main notebook tab. Each group is
        /// shown for its tab and hidden for all others.
        /// </summary>
        private void UpdateControlsFromMainNotebookIndex(MainNotebookIndex notebookIndex)
        {
            if (notebookIndex == MainNotebookIndex.Sources)
            {
                MainWindow_HBox_SourcesControlButtons.Show();
                MainWindow_Button_AttemptWakeup.Show();
            }
            else
            {
                MainWindow_HBox_SourcesControlButtons.Hide();
                MainWindow_Button_AttemptWakeup.Hide();
            }

            if (notebookIndex == MainNotebookIndex.Streams)
            {
                MainWindow_HBox_StreamsControlButtons.Show();
            }
            else
            {
                MainWindow_HBox_StreamsControlButtons.Hide();
            }

            // The Get box is shown on the VPN and Receiver tabs only in standalone mode. In other
            // modes on those tabs its visibility is left unchanged.
            if (notebookIndex == MainNotebookIndex.VPN || notebookIndex == MainNotebookIndex.Receiver)
            {
                if (LatestCommonInformation.OperationalMode == OperationalMode.StandaloneRxWithDevice)
                {
                    MainWindow_HBox_Get.Show();
                }
            }
            else
            {
                MainWindow_HBox_Get.Hide();
            }

            // The VPN buttons also need IsVpnConfigurationDone; an unconfigured VPN tab shows no
            // buttons.
            if (notebookIndex == MainNotebookIndex.VPN && IsVpnConfigurationDone)
            {
                MainWindow_HBox_VPNControlButtons.Show();
            }
            else
            {
                MainWindow_HBox_VPNControlButtons.Hide();
            }
        }

        /// <summary>
        /// Builds four status strings from the first in-use interface and writes them to the
        /// receiver or the aggregation labels, depending on the unit URN. Any other URN updates
        /// nothing.
        /// </summary>
        private void UpdateEthernetInformations(EthernetInterfaceInformation[] ethernetInterfaceInformations, string unitURN)
        {
            // A null array or null entries yield no interface, which the checks below treat as
            // disconnected.
            EthernetInterfaceInformation etherneIinterfaceInformation = ethernetInterfaceInformations?.FirstOrDefault(eii => eii?.InUse ?? false);
            string networkStatus = "-";
            string activeConnector = "-";
            string ipAddress = "-";
            string physicalAddress = "-";
            // Only an Up interface fills in connector, address and MAC. Down or missing shows
            // Disconnected. Any other status leaves all four values as "-".
            if (etherneIinterfaceInformation != null && etherneIinterfaceInformation.OperationalStatus == OperationalStatus.Up)
            {
                networkStatus = CachedMainWindowStrings["NetworkInfo_Connected"];
                // Repeats the same in-use search, so the port comes from the same interface.
                // NotSupported is shown as "-".
                EthernetPort port = ethernetInterfaceInformations?.FirstOrDefault(i => i?.InUse ?? false)?.EthernetPort ?? EthernetPort.NotSupported;
                activeConnector = port == EthernetPort.NotSupported ? "-" : port.ToString();
                ipAddress = etherneIinterfaceInformation.GetIPAddressToUse();
                physicalAddress = GetReadablePhysicalAddress(etherneIinterfaceInformation.PhysicalAddress);
            }
            else if (etherneIinterfaceInformation == null || etherneIinterfaceInformation.OperationalStatus == OperationalStatus.Down)
            {
                networkStatus = CachedMainWindowStrings["NetworkInfo_Disconnected"];
            }

            if (unitURN == UnitURN.Extio3Rx)
            {
                MainWindow_Label_RxNetworkStatus.Text = networkStatus;
                MainWindow_Label_RxNetworkActiveConnector.Text = activeConnector;
                MainWindow_Label_RxNetworkIpAddress.Text = ipAddress;
                MainWindow_Label_RxNetworkPhysicalAddress.Text = physicalAddress;
            }
            if (unitURN == UnitURN.Extio3Tx)
            {
                MainWindow_Label_AggregationNetworkStatus.Text = networkStatus;
                MainWindow_Label_AggregationNetworkActiveConnector.Text = activeConnector;
                MainWindow_Label_AggregationNetworkIpAddress.Text = ipAddress;
                MainWindow_Label_AggregationNetworkPhysicalAddress.Text = physicalAddress;
            }
        }

        private string GetReadablePhysicalAddress(string physicalAddress)
        {
            const int slot = 2;
            // A null address is returned as null. An address that already contains ':' is returned
            // unchanged. Otherwise ':' is inserted with an interval of 2.
            return physicalAddress?.Contains(":") != false ? physicalAddress : StringHelper.InsertCharAtInterval(physicalAddress, ':', slot);
        }

        /// <summary>
        /// Gives feedback after the OSD hotkey is edited in the settings section. A valid
        /// combination is reported as saving and the save timer is restarted. An invalid one shows
        /// an error icon and the last saved OSDInvoke combination.
        /// </summary>
        private void UpdateMainWindowHotKeysControls()
        {
            KeyCombination keyCombination = this.GetMainWindowInvokeFromMainWindowSettingsSection();
            string settingsState;
            string lastKeyCombination;
            if (HotKeysHelper.IsValidKeyCombination(keyCombination))
            {
                // Change sets both the due time and the period to the save interval, so each valid
                // edit pushes the pending save back by one full interval. A null timer is skipped.
                saveHotKeysSettingsTimer?.Change(saveHotKeysSettingsTimerInterval, saveHotKeysSettingsTimerInterval);
                MainWindow_Image_MainWindowHotKey.SetFromIcon(new Pixbuf(SharedResources.Images.Hourglass.AsBytes), IconSize.SmallToolbar);
                settingsState = StringHelper.LoadString("KeyboardShortcuts_Saving");
                lastKeyCombination = KeyTranslator.BuildString(keyCombination, KeyTranslator.KeyLength.LongVersion);
            }
            else
            {
                settingsState = StringHelper.LoadString("KeyboardShortcuts_BadCombination");
                lastKeyCombination = StringHelper.LoadString("KeyboardShortcuts_LastKeySaved") + " " + KeyTranslator.BuildString(LatestRxSettings.HotKeys.OSDInvoke, KeyTranslator.KeyLength.LongVersion);
                MainWindow_Image_MainWindowHotKey.SetFromIconName("dialog-error", IconSize.SmallToolbar);
            }

            MainWindow_Label_SetSettingsState.Text = settingsState;
            MainWindow_Label_LastKeyCombination.Text = lastKeyCombination;
        }

        /// <summary>
        /// Shows or hides the top-right icon and the update-all-mirror-settings button together.
        /// The tooltip is cleared when they are hidden.
        /// </summary>
        private void UpdateTopRightControlsAndTooltip(bool showIcon, string tooltip)
        {
            if (showIcon)
            {
                MainWindow_Image_TopRightIcon.Show();
                MainWindow_Image_TopRightIcon.TooltipText = tooltip;
                MainWindow_Button_UpdateAllMirrorSettings.Show();
            }
            else
            {
                MainWindow_Image_TopRightIcon.Hide();
                MainWindow_Image_TopRightIcon.TooltipText = null;
                MainWindow_Button_UpdateAllMirrorSettings.Hide();
            }
        }

        /// <summary>
        /// Refresh order: buttons, then panel visibility, then details, then transmitter settings.
        /// The fixed-EDID controls are refreshed only in standalone mode.
        /// </summary>
        private void UpdateSelectionControls()
        {
            UpdateSelectionButton();
            UpdateSelectionDetailsVisibility();
            UpdateSelectionDetails();
            UpdateTxSettingsControls();
            if (LatestCommonInformation.OperationalMode == OperationalMode.StandaloneRxWithDevice)
            {
                UpdateFixedEdidSettingsControls();
            }
        }

        /// <summary>
        /// Sets button sensitivity and the P2P box from the selected connectable item and the
        /// connected uuid. With nothing selected, connect, disconnect and wake-up are disabled, and
        /// Close depends only on whether any connection exists.
        /// </summary>
        private void UpdateSelectionButton()
        {
            internalUpdate = true;
            string connectedUuid = latestConnectedUuid;
            ListStoreItemInfo listStoreItemInfo = GetSelectedConnectableItemInfo();
            if (listStoreItemInfo != null)
            {
                if (LatestCommonInformation.OperationalMode == OperationalMode.StandaloneRxWithDevice)
                {
                    // In standalone mode wake-up also needs an Ethernet interface in the common
                    // settings.
                    MainWindow_Button_AttemptWakeup.Sensitive = listStoreItemInfo.CanBeWakenUp && LatestCommonSettings.EthernetInterface != null;
                    (SecureUnitSnapshot remoteToLocalSecureUnitSnapshot, bool p2pEnabled) = SpecialSnapshot;
                    // The condition reduces to "p2p enabled or no snapshot". The P2P box is
                    // therefore shown only when a snapshot exists while P2P is still off. The
                    // no-selection branch further down applies the same rule.
                    if ((remoteToLocalSecureUnitSnapshot == null && !p2pEnabled) || p2pEnabled)
                    {
                        MainWindow_HBox_EnableP2P.Hide();
                    }
                    else
                    {
                        MainWindow_HBox_EnableP2P.Show();
                    }
                }
                else
                {
                    MainWindow_HBox_EnableP2P.Hide();
                    MainWindow_Button_AttemptWakeup.Sensitive = listStoreItemInfo.CanBeWakenUp;
                }

                // Connect is enabled only for a connectable item that is not the one already
                // connected.
                MainWindow_Button_Connect.Sensitive = listStoreItemInfo.Uuid != connectedUuid && listStoreItemInfo.ConnectableState.IsConnectable();
                if (LatestCommonInformation.OperationalMode != OperationalMode.StandaloneRxWithDevice)
                {
                    // Outside standalone mode, Close and Disconnect are enabled whenever any uuid
                    // is connected, whatever the selection.
                    MainWindow_Button_Close.Sensitive = !string.IsNullOrWhiteSpace(connectedUuid);
                    MainWindow_Button_Disconnect.Sensitive = !string.IsNullOrWhiteSpace(connectedUuid);
                }
                else
                {
                    // In standalone mode, refresh, reboot and mirror-update need the "connectable
                    // but stream presence ignored" state, while Close needs plain connectability.
                    // Disconnect is not touched in this branch.
                    bool isConnectable = listStoreItemInfo.ConnectableState.IsConnectable();
                    bool isConnectableButStreamPresenceIgnored = listStoreItemInfo.ConnectableState.IsConnectableButStreamPresenceIgnored();
                    MainWindow_Button_RefreshConnection.Sensitive = isConnectableButStreamPresenceIgnored;
                    MainWindow_Button_PointToPointTxReboot.Sensitive = isConnectableButStreamPresenceIgnored;
                    MainWindow_Button_Close.Sensitive = isConnectable;
                    MainWindow_Button_UpdateAllMirrorSettings.Sensitive = isConnectableButStreamPresenceIgnored;
                }
            }
            else
            {
                MainWindow_Button_AttemptWakeup.Sensitive = false;
                MainWindow_Button_Connect.Sensitive = false;
                MainWindow_Button_Disconnect.Sensitive = false;
                MainWindow_Button_Close.Sensitive = !string.IsNullOrWhiteSpace(connectedUuid);
                MainWindow_HBox_EnableP2P.Hide();
                if (LatestCommonInformation.OperationalMode == OperationalMode.StandaloneRxWithDevice)
                {
                    MainWindow_Button_PointToPointTxReboot.Sensitive = false;
                    MainWindow_Button_RefreshConnection.Sensitive = false;
                    MainWindow_Button_UpdateAllMirrorSettings.Sensitive = false;
                    MainWindow_Button_AttemptWakeup.Sensitive = false;
                    (SecureUnitSnapshot remoteToLocalSecureUnitSnapshot, bool p2pEnabled) = SpecialSnapshot;
                    // Same P2P rule as above: the box appears only when a snapshot exists and P2P
                    // is not yet enabled.
                    if (remoteToLocalSecureUnitSnapshot != null || p2pEnabled)
                    {
                        if (!p2pEnabled)
                        {
                            MainWindow_HBox_EnableP2P.Show();
                        }
                    }
                }
            }

            internalUpdate = false;
        }

        private void UpdateNetworkTab()
        {
            // The network settings page is shown only for over-internet modes. Missing common
            // information hides it.
            if (LatestCommonInformation == null || !LatestCommonInformation.OperationalMode.IsOverInternetMode())
            {
                MainWindow_Notebook_Settings.GetNthPage((int)MainSettingsNotebookTabs.Network).Hide();
            }
            else
            {
                MainWindow_Notebook_Settings.GetNthPage((int)MainSettingsNotebookTabs.Network).Show();
            }
        }
    }
}
