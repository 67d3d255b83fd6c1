/*
 * Handles events for the receiver's main GTK window. Audio sliders and mute check buttons write
 * into the receiver's local settings view model. OK, Cancel, double-click and Enter connect to,
 * switch to or disconnect from the transmitter chosen in the list. Transmitter monitor events are
 * turned into Add, Update and Remove reports, and TxSnapshotUpdatedHandlerRun applies such reports
 * to the list rows. Setup runs once, on the first pointer entry: it subscribes to the monitor,
 * fills the labels and combo boxes, and only then attaches the settings change handlers. The OSD
 * hot key converts both ways between a KeyCombination and the key list plus eight modifier check
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using AppAndDevice;
using Solnerel.Configuration;
using Solnerel.DebugHelpers;
using Solnerel.Device.Services;
using Solnerel.Rx;
using Solnerel.ServiceInterface.Tasks;
using Solnerel.Types;
using Solnerel.WebServiceModel.Authentication;
using Gtk;
using KVMClient;
using Nito.AsyncEx;
using ServiceStack;
using Utilities.Device.IpAddressHelpers;
using Utilities.Device.NetworkInterfaceHelpers;
using Utilities.Device.X509CertificateHelpers;
using log4net;
using Mono.Unix;
using Timer = System.Timers.Timer;

public partial class MainWindow : Gtk.Window
{
    /// <summary>
    /// One handler serves four scales and picks the setting by the widget's Name. A scale with any
    /// other name changes nothing.
    /// </summary>
    protected void OnHScaleValueChanged(
        object sender,
        EventArgs e
        ) {
            HScale scale = sender as HScale;
            // The cast truncates toward zero, so a scale at 37.8 stores 37.
            int scaleValue = (int)scale.Value;
            string name = scale.Name;

            // These names must match the widget names exactly; a renamed widget would fall through
            // silently.
            if (name == "hscaleHeadphoneVolume") {
                receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneVolume = scaleValue;
                return;
            } else if (name == "hscaleLineOutVolume") {
                receiver.OSDViewModel.LocalSettingsViewModel.LineOutVolume = scaleValue;
                return;
            } else if (name == "hscaleLineInGain") {
                receiver.OSDViewModel.LocalSettingsViewModel.LineInGain = scaleValue;
                return;
            } else if (name == "hscaleMicrophoneGain") {
                receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneGain = scaleValue;
                return;
            }

        }

    /// <summary>
    /// Same dispatch-by-Name scheme as the scales. The button's Active state becomes the matching
    /// mute flag, and unknown names are ignored.
    /// </summary>
    protected void OnMuteButtonClicked(
        object sender,
        EventArgs e
        )
    {
        CheckButton mute = sender as CheckButton;
        string name = mute.Name;

        if (name == "checkbuttonHeadphoneMute")
        {
            receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneMute = mute.Active;
            return;
        }
        else if (name == "checkbuttonLineOutMute")
        {
            receiver.OSDViewModel.LocalSettingsViewModel.LineOutMute = mute.Active;
            return;
        }
        else if (name == "checkbuttonLineInMute")
        {
            receiver.OSDViewModel.LocalSettingsViewModel.LineInMute = mute.Active;
            return;
        }
        else if (name == "checkbuttonMicrophoneMute")
        {
            receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneMute = mute.Active;
            return;
        }
    }

    /// <summary>
    /// The wake-on-LAN send runs on a thread-pool thread, so the click handler returns at once.
    /// </summary>
    protected void OnAttemptWakeupClicked(object sender, EventArgs e) {
        ThreadPool.QueueUserWorkItem(async callback => {
            TransmitterInfo txInfo = GetSelectedTxInfo();
            if (txInfo == null) {
                return;
            }
            // A magic packet needs both the hardware address and a host. If either is missing, an
            // error is logged and nothing is sent.
            if (string.IsNullOrEmpty(txInfo.PhysicalAddress)) {
                Log.Error("Attempting to wake up TX " + txInfo.Uuid + " with an empty physical address.");
            }
            else if (txInfo.Uri == null || string.IsNullOrEmpty(txInfo.Uri.Host)) {
                Log.Error("Attempting to wake up TX " + txInfo.Uuid + " with an empty Uri.");
            }
            else {
                await KVMClient.UnitAccess.Instance.SV2Controller.SendWakeOnLanAsync(txInfo.PhysicalAddress, txInfo.Uri, txInfo.Uuid, true);
            }
        });
    }

    /// <summary>
    /// Escape reaches this handler through OnTxListKeyReleased without checking sensitivity, so the
    /// guard here also blocks keyboard cancels while the button is disabled.
    /// </summary>
    protected void OnCancelButton(object sender, EventArgs e) {
        if (!buttonCancel.Sensitive) {
            return;
        }
        ListStore textTreeModel = treeviewTxList.Model as ListStore;
        TreeIter currentTxRow;
        // The rows are walked only up to the connected transmitter's row. The OSD is hidden only
        // when the list has at least one row and a transmitter is connected.
        if (textTreeModel.GetIterFirst(out currentTxRow) && receiver.ConnectedTransmitter != null) {
            do {
                if (textTreeModel.GetValue(currentTxRow, 0) is TransmitterInfo && (textTreeModel.GetValue(currentTxRow, 0) as TransmitterInfo).Uuid == receiver.ConnectedTransmitter.Uuid)
                {
                    break;
                }
            } while (textTreeModel.IterNext(ref currentTxRow));

            receiver.HideOSD();
        }
    }

    /// <summary>
    /// Three outcomes follow. The "none" row disconnects, if something is connected. A present
    /// transmitter is connected to or switched to. Anything else shows the unresponsive message.
    /// With no selection, selectedTx?.Uuid is null, so unless NoneTxUuid is null the last branch
    /// runs.
    /// </summary>
    protected void OnOKButton(object sender, EventArgs e) {
        TransmitterInfo selectedTx = GetSelectedTxInfo();
        string connectedUuid = GetConnectedTxUuid();
        if ((selectedTx?.Uuid) == NoneTxUuid) {
            // Choosing "none" while nothing is connected does nothing at all.
            if (connectedUuid != NoneTxUuid) {
                AggregateResult result = receiver.DisconnectFromTx();
                if (result.IsSuccess) {
                    // Both buttons stay disabled after a successful disconnect until other code
                    // enables them again.
                    buttonOK.Sensitive = false;
                    buttonCancel.Sensitive = false;
                }
                else {
                    Log.Error(result.ToString());
                    MessageBox(Catalog.GetString("Disconnecting from " + connectedUuid + " failed"), MessageType.Error, ButtonsType.Ok);
                }
            }
        }
        // local check. In case transmitter is no more reachable.
        else if (selectedTx != null && selectedTx.Responsiveness == UnitResponsiveness.PRESENT) {

            // The OSD is hidden before the attempt. If the attempt fails, it is shown again before
            // the error dialog appears.
            receiver.HideOSD();

            // Nothing connected means a plain connect; an existing connection means a switch to
            // the new transmitter.
            AggregateResult result = connectedUuid == NoneTxUuid ? receiver.ConnectToTx(selectedTx.Uuid) : receiver.SwitchToTx(selectedTx.Uuid);
            if (result.IsSuccess) {
                buttonOK.Sensitive = false;
            }
            else {
                receiver.ShowOSD();
                string errorMessage = connectedUuid == NoneTxUuid ? Catalog.GetString("Connecting to " + selectedTx.Uuid + " failed") : Catalog.GetString("Switching to " + selectedTx.Uuid + " failed");
                Log.Error(result.ToString());
                MessageBox(errorMessage, MessageType.Error, ButtonsType.Ok);
            }
        }
        else {
            receiver.ShowOSD();
            MessageBox(Catalog.GetString("Transmitter is unresponsive. Unable to connect."), MessageType.Info, ButtonsType.Close);
        }
    }

    /// <summary>
    /// OK and Cancel are disabled before logout, so neither can act while the login window is up.
    /// </summary>
    protected void OnLogoutButton(object sender, EventArgs e) {
        buttonOK.Sensitive = false;
        buttonCancel.Sensitive = false;
        receiver.LogoutUser();
        UpdateAuthenticationControls();
        ShowLoginWindow();
    }

    /// <summary>
    /// Shows a tooltip when the TX cell is hovered containing the encryption mode
    /// </summary>
    private void QueryTooltips(object o, QueryTooltipArgs args) {
        TreePath path;
        TreeIter iter;
        // The pointer position is hit-tested to a row. Only rows whose column 0 holds a
        // TransmitterInfo get a tooltip.
        if (treeviewTxList.GetPathAtPos(args.X, args.Y, out path) && treeviewTxList.Model.GetIter(out iter, path) && treeviewTxList.Model.GetValue(iter, 0) is TransmitterInfo) {
            TreeViewColumn column = treeviewTxList.GetColumn(0);
            TransmitterInfo info = treeviewTxList.Model.GetValue(iter, 0) as TransmitterInfo;
            // The renderer is chosen by the index encryptionCallNumber among the column's
            // renderers. ElementAtOrDefault gives null when that index is out of range.
            var renderer = column.CellRenderers.ElementAtOrDefault(encryptionCallNumber);
            if (info.Uuid != NoneTxUuid && info.EncryptionMode != EncryptionMode.Unknown) {
                // NoEncryption shows "No encryption"; any other known mode M shows "M encryption
                // only".
                args.Tooltip.Text = info.EncryptionMode == EncryptionMode.NoEncryption ? "No encryption" : string.Format("{0} encryption only", info.EncryptionMode.ToString());

                treeviewTxList.SetTooltipCell(args.Tooltip, path, column, renderer);
                // Setting RetVal to true tells GTK to show the tooltip. Rows for "none" or an
                // unknown mode leave it unset, so no tooltip appears.
                args.RetVal = true;
            }
        }
    }

    private void OnTxListButtonReleased(object o, ButtonReleaseEventArgs args)
    {
        // Two left-button releases form a double-click when they are less than 500 event-time
        // units apart on the same transmitter and OK is enabled. For example, releases at 1000 and
        // 1350 on one row call OnOKButton.
        if (args.Event.Button == 1u) {
	        TransmitterInfo info = GetSelectedTxInfo();
	        if (args.Event.Time - lastClickTime < 500) {
	            if (lastClickUuid == (info?.Uuid) && buttonOK.Sensitive) {
	                OnOKButton(this, new EventArgs());
	            }
	        }
	        lastClickTime = args.Event.Time;
	        // An empty selection stores an empty string rather than null. A later release with no
	        // selection yields a null Uuid, so it never matches and never triggers OK.
	        lastClickUuid = info?.Uuid ?? String.Empty;
        }
    }

    /// <summary>
    /// When hitting enter or OK button, or if tx list selected using arrow keys then hitting enter.
    /// </summary>
    private void OnTxListKeyReleased(object o, KeyReleaseEventArgs args)
    {
        // Return and keypad Enter act the same, and only while OK is enabled.
        if ((Gdk.Key) args.Event.KeyValue == Gdk.Key.Return || (Gdk.Key) args.Event.KeyValue == Gdk.Key.KP_Enter ){
            if (buttonOK.Sensitive) {
                OnOKButton(this, new EventArgs());
            }
        }
        else if ((Gdk.Key)args.Event.KeyValue == Gdk.Key.Escape) {
            // OnCancelButton checks its own sensitivity, so none is checked here.
            OnCancelButton(this, new EventArgs()); 
        }
    }

    private void TxSnapshotUpdatedHandlerRun(UnitSnapshot snapshot, UnitSnapshotProgressType progressType) {
        // Receiver snapshots never reach the list; a null snapshot or a receiver snapshot is
        // dropped before the model is touched.
        if (snapshot == null || snapshot.DeviceType == Solnerel.Types.DeviceType.KvmReceiver) {
            return;
        }

        // A linear scan looks for the row with the snapshot's Uuid. If one is found, older is true
        // and currentTxRow stays on that row for the switch below.
        ListStore textTreeModel = treeviewTxList.Model as ListStore;
        TreeIter currentTxRow;
        bool older = false;
        TransmitterInfo currentTxInfo = null;
        TransmitterInfo updatedTxInfo = null;
        if (textTreeModel.GetIterFirst(out currentTxRow)) {
            do {
                if (textTreeModel.GetValue(currentTxRow, 0) is TransmitterInfo) {
                    var info = textTreeModel.GetValue(currentTxRow, 0) as TransmitterInfo;
                    if (info.Uuid == snapshot.Uuid) {
                        currentTxInfo = info;
                        older = true;
                        break;
                    }
                }
            } while (textTreeModel.IterNext(ref currentTxRow));
        }

        switch (progressType) {
            case UnitSnapshotProgressType.Add:
                // Add only appends when no row exists, so a repeated Add for the same Uuid is
                // ignored.
                if (older == false) {
                    bool whiteListMismatch = IsWhiteListMismatched(snapshot);
                    updatedTxInfo = new TransmitterInfo(snapshot?.Uuid, snapshot?.PhysicalAddress,
                        IsTransmitterPreConnectable(snapshot?.Uuid), whiteListMismatch, updateCurrentlySelectedTxInformationProgress);
                    // The text of the serial-number label is passed in. The label is set in
                    // Handle_EnterNotifyEvent from the receiver's common information.
                    updatedTxInfo.UpdateInformations(labelDeviceInfoSerialNumber.Text, snapshot, whiteListMismatch);
                    textTreeModel.AppendValues(updatedTxInfo);
                }
                break;
            case UnitSnapshotProgressType.Update:
                // Updates and removals for Uuids with no row are ignored.
                if (older) {
                    currentTxInfo.UpdateInformations(labelDeviceInfoSerialNumber.Text, snapshot, IsWhiteListMismatched(snapshot));
                    // Writing the same object back makes the model report a row change, so the
                    // view redraws the updated fields.
                    textTreeModel.SetValue(currentTxRow, 0, currentTxInfo);
                }
                break;
            case UnitSnapshotProgressType.Remove:
                if (older) {
                    // The row is removed from the model before the TransmitterInfo is disposed.
                    textTreeModel.Remove(ref currentTxRow);
                    currentTxInfo.Dispose();
                    currentTxInfo = null;
                }
                break;
        }
    }

    /// <summary>
    /// Shows a modal dialog and blocks in Run until the user answers, then returns the response.
    /// The Run and Destroy calls are wrapped in Gdk.Threads.Enter and Leave.
    /// </summary>
    private ResponseType MessageBox(string message, MessageType type = MessageType.Info, ButtonsType buttons = ButtonsType.Close) {
        MessageDialog md = new MessageDialog(this,
              DialogFlags.Modal, type, buttons, false, message);
        Gdk.Threads.Enter();
        ResponseType result = (ResponseType)md.Run();
        md.Destroy();
        Gdk.Threads.Leave();

        return result;
    }
    
    private void ReceiverTxMonitor_TransmittersCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs arg) {
        // Reset events carry no item lists, so they change nothing here. A Replace reports Add for
        // the new items before Remove for the old ones.
        if (arg.NewItems != null) {
            foreach (ITXObject info in arg.NewItems) {
                // While the progress object is null, reports are dropped, but the snapshot
                // subscription below still happens.
                if (unitSnapshotUpdateProgress != null) {
                    unitSnapshotUpdateProgress.Report(new UnitSnapshotWithProgressTypeEventArg(info.CurrentSnapshot, UnitSnapshotProgressType.Add));
                }

                info.CurrentSnapshotUpdated += ReceiverTxMonitor_TransmittersCurrentSnapshotUpdated;
            }
        }
        if (arg.OldItems != null) {
            foreach (ITXObject info in arg.OldItems) {
                if (unitSnapshotUpdateProgress != null) {
                    unitSnapshotUpdateProgress.Report(new UnitSnapshotWithProgressTypeEventArg(info.CurrentSnapshot, UnitSnapshotProgressType.Remove));
                }

                // Unsubscribing stops updates from a removed transmitter from reaching the update
                // handler.
                info.CurrentSnapshotUpdated -= ReceiverTxMonitor_TransmittersCurrentSnapshotUpdated;
            }
        }
    }

    private void ReceiverTxMonitor_TransmittersCurrentSnapshotUpdated(object sender, EventArgs e) {
        ITXObject info = sender as ITXObject;

        if (unitSnapshotUpdateProgress != null) {
            unitSnapshotUpdateProgress.Report(new UnitSnapshotWithProgressTypeEventArg(info.CurrentSnapshot, UnitSnapshotProgressType.Update));
        }

        // In point-to-point mode, only updates for the connected transmitter change the buttons.
        // Reboot, Cancel and Refresh are enabled only while it is present and responsive.
        if (receiver.IsPointToPointModeEnabled) {
            if (receiver.ConnectedTransmitter?.Uuid == info.CurrentSnapshot.Uuid) {
                // The flag is computed before Application.Invoke, so the queued lambda uses the
                // state seen when the event fired. The widget changes themselves run on the GTK
                // main loop.
                bool isSensitive = info.CurrentSnapshot.IsPresent && info.CurrentSnapshot.Responsiveness == UnitResponsiveness.PRESENT;
                Application.Invoke((a, b) => {
                    buttonPointToPointTxReboot.Sensitive = isSensitive;
                    buttonCancel.Sensitive = isSensitive;
                    buttonRefreshConnection.Sensitive = isSensitive;
                });
            }
        }
    }

    private void Handle_EnterNotifyEvent(object o, EnterNotifyEventArgs args) {
        // initDone makes the block below run only on the first pointer entry. Later entries do
        // nothing.
        if (!initDone) {
            initDone = true;

            // We can do it now since the mainwindow is shown and the main Gtk loop is running. As a consequence it can show user prompts.
            Program.CompleteInit();

            // Outside point-to-point mode the login window appears first. In point-to-point mode
            // the authentication controls and mode view are refreshed instead.
            if (!receiver.IsPointToPointModeEnabled) {
                ShowLoginWindow();
            }
            else {
                UpdateAuthenticationControls();
                UpdateFromPointToPointMode();
            }

            this.ModifyBg(StateType.Normal);

            if (receiver.TransmitterMonitor != null) {
                // This could happen if there's only a direct tx connection, where there's no throughput
                receiver.TransmitterMonitor.Transmitters.CollectionChanged += ReceiverTxMonitor_TransmittersCollectionChanged;
                // Looping over a copy keeps the loop valid even if the monitor's collection
                // changes meanwhile. Transmitters already present are reported as Add and
                // subscribed just as new ones are.
                List<ITXObject> localTransmitters = new List<ITXObject>(receiver.TransmitterMonitor.Transmitters);
                foreach (ITXObject info in localTransmitters) {
                    if (unitSnapshotUpdateProgress != null) {
                        unitSnapshotUpdateProgress.Report(new UnitSnapshotWithProgressTypeEventArg(info.CurrentSnapshot, UnitSnapshotProgressType.Add));
                    }

                    info.CurrentSnapshotUpdated += ReceiverTxMonitor_TransmittersCurrentSnapshotUpdated;
                }
            }

            CommonInformation common = receiver.GetCommonInformation();
            if (common != null) {
                labelDeviceInfoModelNumber.Text = common.ProductName;
                labelDeviceInfoSerialNumber.Text = common.SerialNumber;
                labelDeviceInfoFirmwareVersion.Text = common.FirmwareRevision;
                // Temperature always starts as "Unavailable" here, whatever the common information
                // holds.
                labelDeviceInfoTemperature.Text = Catalog.GetString("Unavailable");
            }

            UpdateEthernetInformations(common);

            // Audio counts as available only when common settings exist and DisableAudio is false.
            // Null settings count as unavailable, and the audio tables are hidden.
            bool areAudioSettingsAvailable = receiver.GetCommonSettings()?.DisableAudio == false;
            if (areAudioSettingsAvailable) {
                LocalSettings settings = new LocalSettings() {
                    AnalogAudioInSettings = new AnalogAudioInSettings(),
                    AnalogAudioOutSettings = new AnalogAudioOutSettings()
                };
                // Each slider and mute box is then set from the settings object passed to
                // SetSettingsWithViewModel.
                receiver.OSDViewModel.LocalSettingsViewModel.SetSettingsWithViewModel(settings, true);

                hscaleHeadphoneVolume.Value = (double)settings.AnalogAudioOutSettings.HeadphoneVolume;
                checkbuttonHeadphoneMute.Active = settings.AnalogAudioOutSettings.HeadphoneMute;

                hscaleLineOutVolume.Value = (double)settings.AnalogAudioOutSettings.LineOutVolume;
                checkbuttonLineOutMute.Active = settings.AnalogAudioOutSettings.LineOutMute;

                hscaleMicrophoneGain.Value = (double)settings.AnalogAudioInSettings.MicrophoneGain;
                checkbuttonMicrophoneMute.Active = settings.AnalogAudioInSettings.MicrophoneMute;

                hscaleLineInGain.Value = (double)settings.AnalogAudioInSettings.LineInGain;
                checkbuttonLineInMute.Active = settings.AnalogAudioInSettings.LineInMute;
            }
            else {
                tableAudioVideoVolumeSettings.Hide();
                tableAudioVideoAudioSourceSelection.Hide();
            }

            receiver.GetRxSettings();

            // Combo rows follow enum declaration order. The index-to-value dictionary records
            // which enum value sits in each row, so a selected row number can be turned back into
            // a value. BACKCHANNEL is removed before the rows are built.
            List<AudioOutputSource> audioOutputSources = new List<AudioOutputSource>((AudioOutputSource[])Enum.GetValues(typeof(AudioOutputSource)));
            // We are not expecting to pass incorrect info...so we will skip the back channel audio device
            audioOutputSources.Remove(AudioOutputSource.BACKCHANNEL);

            List<RxBackChannelAudioSource> backChannelAudioSources = new List<RxBackChannelAudioSource>((RxBackChannelAudioSource[])Enum.GetValues(typeof(RxBackChannelAudioSource)));

            int sourceIndex = 0;
            foreach (AudioOutputSource source in audioOutputSources) {
                // Enum values without a case keep a fallback label. The fourth row, for example,
                // becomes "Unknown_AudioOutputSource_3".
                string selectValue = string.Format("Unknown_{0}_{1}", nameof(AudioOutputSource), sourceIndex);
                switch (source) {
                    case AudioOutputSource.DISABLED:
                        selectValue = Catalog.GetString("Disabled");
                        break;
                    case AudioOutputSource.VIDEO_IN_1:
                        selectValue = Catalog.GetString("Video In 1");
                        break;
                    case AudioOutputSource.VIDEO_IN_2:
                        selectValue = Catalog.GetString("Video In 2");
                        break;
                    case AudioOutputSource.VIDEO_IN_3:
                        selectValue = Catalog.GetString("Video In 3");
                        break;
                    case AudioOutputSource.VIDEO_IN_4:
                        selectValue = Catalog.GetString("Video In 4");
                        break;
                    case AudioOutputSource.ANALOG_AUDIO:
                        selectValue = Catalog.GetString("Line In");
                        break;
                    case AudioOutputSource.BACKCHANNEL:
                        selectValue = Catalog.GetString("Back channel");
                        break;
                }
                // The headphone and line-out combos get identical rows, so one dictionary serves
                // both.
                comboboxRxHeadphoneAudioSource.AppendText(selectValue);
                comboboxRxLineOutAudioSource.AppendText(selectValue);
                // Dictionary.Add throws on a repeated index. This block fills the maps only on the
                // single pass that initDone allows.
                audioOutputSourcesByIndex.Add(sourceIndex, source);
                sourceIndex++;
            }

            int backChannelSourceIndex = 0;
            foreach (RxBackChannelAudioSource source in backChannelAudioSources) {
                string selectValue = string.Format("Unknown_{0}_{1}", nameof(RxBackChannelAudioSource), backChannelSourceIndex);
                switch (source) {
                    case RxBackChannelAudioSource.DISABLED:
                        selectValue = Catalog.GetString("Disabled");
                        break;
                    case RxBackChannelAudioSource.MICROPHONE:
                        selectValue = Catalog.GetString("Microphone");
                        break;
                    case RxBackChannelAudioSource.LINE_IN:
                        selectValue = Catalog.GetString("Line In");
                        break;
                    case RxBackChannelAudioSource.AUTO:
                        selectValue = Catalog.GetString("Automatic detection");
                        break;
                }
                comboboxBackChannelAudioSource.AppendText(selectValue);
                backChannelAudioSourcesByIndex.Add(backChannelSourceIndex, source);
                backChannelSourceIndex++;
            }

            List<PowerRecoveryPolicy> powerRecoveryPolicies = new List<PowerRecoveryPolicy>((PowerRecoveryPolicy[])Enum.GetValues(typeof(PowerRecoveryPolicy)));
            // UNKNOWN is removed before the loop, so it is never offered as a row.
            powerRecoveryPolicies.Remove(PowerRecoveryPolicy.UNKNOWN);

            int powerPolicyIndex = 0;
            foreach (PowerRecoveryPolicy policy in powerRecoveryPolicies) {
                string selectValue = string.Format("Unknown_{0}_{1}", nameof(PowerRecoveryPolicy), powerPolicyIndex);
                switch (policy) {
                    case PowerRecoveryPolicy.UNKNOWN:
                        selectValue = Catalog.GetString("Unknown");
                        break;
                    case PowerRecoveryPolicy.NEVER:
                        selectValue = Catalog.GetString("Never start");
                        break;
                    case PowerRecoveryPolicy.ALWAYS:
                        selectValue = Catalog.GetString("Always start");
                        break;
                    case PowerRecoveryPolicy.RESTORE_LAST_STATE:
                        selectValue = Catalog.GetString("Restore last state");
                        break;
                }
                powerRecoveryPoliciesByIndex.Add(powerPolicyIndex, policy);
                powerPolicyIndex++;
                comboboxPowerRecoveryPolicy.AppendText(selectValue);
            }

            // Pages 1 and 2 of the settings notebook start hidden.
            notebookSettings.GetNthPage(1).Hide();
            notebookSettings.GetNthPage(2).Hide();

            UpdateMainWindowInterface(receiver.GetCommonSettings(), receiver.GetRxSettings());

            UpdateEdidSettingsInformationOnOSD();

            labelBackChannelEncryption.Hide();

            // Only one of the two audio buttons is visible at a time, and both share one click
            // handler.
            if (receiver.GetCommonSettings().DisableAudio) {
                disableAudioButton.Hide();
                enableAudioButton.Show();
            }
            else {
                disableAudioButton.Show();
                enableAudioButton.Hide();
            }

            disableAudioButton.Clicked += OnEnableDisableAudioButtonClicked;
            enableAudioButton.Clicked += OnEnableDisableAudioButtonClicked;

            // The change handlers are attached only after the combos are filled and the window is
            // updated. Values set during setup therefore do not reach them.
            buttonEditRs232Settings.Clicked += OnButtonEditRs232SettingsClicked;
            checkbuttonMaximizeVideoModeCompatibility.Clicked += OnCheckbuttonMaximizeVideoModeCompatibilityClicked;
            comboboxRxHeadphoneAudioSource.Changed += OnComboboxRxHeadphoneAudioSourceChanged;
            comboboxRxLineOutAudioSource.Changed += OnComboboxRxLineOutAudioSourceChanged;
            comboboxBackChannelAudioSource.Changed += OnComboboxBackChannelAudioSourceChanged;

            checkbuttonDisablePowerButton.Clicked += OnCheckbuttonDisablePowerButtonClicked;
            comboboxPowerRecoveryPolicy.Changed += OnComboboxPowerRecoveryPolicyChanged;
        }
    }

    public void SetOSDSettingsSectionFromHotKeys(KeyCombination keyCombination) {
        TreeIter currentTxRow;

        ListStore textTreeModel = treeviewActiveKey.Model as ListStore;
        // The row whose text equals the OSD name of the active key is found. The loop stops on it,
        // and the row is then selected and scrolled into view.
        if (textTreeModel.GetIterFirst(out currentTxRow)) {
            do {
                if (textTreeModel.GetValue(currentTxRow, 0) is string && textTreeModel.GetValue(currentTxRow, 0) as string == KeyTranslator.ToOSD(keyCombination.ActiveKey)) {
                    break;
                }
            } while (textTreeModel.IterNext(ref currentTxRow));
        }
        treeviewActiveKey.Selection.SelectIter(currentTxRow);
        treeviewActiveKey.ScrollToCell(textTreeModel.GetPath(currentTxRow), null, false, 0, 0);

        bool leftCtrl = false;
        bool leftAlt = false;
        bool leftShift = false;
        bool leftWin = false;
        bool rightCtrl = false;
        bool rightAlt = false;
        bool rightShift = false;
        bool rightWin = false;

        // Each modifier in DeadKeys sets its flag. Any modifier missing from the set leaves its
        // check button cleared below.
        foreach (Key key in keyCombination.DeadKeys) {
            switch (key) {
                case (Key.CONTROL_LEFT):
                    leftCtrl = true;
                    break;
                case (Key.CONTROL_RIGHT):
                    rightCtrl = true;
                    break;
                case (Key.ALTERNATE_LEFT):
                    leftAlt = true;
                    break;
                case (Key.ALTERNATE_RIGHT):
                    rightAlt = true;
                    break;
                case (Key.SHIFT_LEFT):
                    leftShift = true;
                    break;
                case (Key.SHIFT_RIGHT):
                    rightShift = true;
                    break;
                case (Key.WINDOWS_LEFT):
                    leftWin = true;
                    break;
                case (Key.WINDOWS_RIGHT):
                    rightWin = true;
                    break;
            }
        }

        checkbuttonOSDKeyLeftCtrl.Active = leftCtrl;
        checkbuttonOSDKeyLeftAlt.Active = leftAlt;
        checkbuttonOSDKeyLeftShift.Active = leftShift;
        checkbuttonOSDKeyLeftWin.Active = leftWin;

        checkbuttonOSDKeyRightCtrl.Active = rightCtrl;
        checkbuttonOSDKeyRightAlt.Active = rightAlt;
        checkbuttonOSDKeyRightShift.Active = rightShift;
        checkbuttonOSDKeyRightWin.Active = rightWin;
    }

    /// <summary>
    /// This is the reverse of SetOSDSettingsSectionFromHotKeys. Each checked modifier box adds its
    /// key, so Left Ctrl and Right Shift checked give {CONTROL_LEFT, SHIFT_RIGHT}.
    /// </summary>
    public KeyCombination GetOSDInvokeFromOSDSettingsSection() {
        // KeyComparator orders the set, and the result is handed over as a HashSet.
        SortedSet<Key> deadKeys = new SortedSet<Key>(new KeyComparator());

        if (checkbuttonOSDKeyLeftCtrl.Active) {
            deadKeys.Add(Key.CONTROL_LEFT);
        }
        if (checkbuttonOSDKeyLeftAlt.Active) {
            deadKeys.Add(Key.ALTERNATE_LEFT);
        }
        if (checkbuttonOSDKeyLeftShift.Active) {
            deadKeys.Add(Key.SHIFT_LEFT);
        }
        if (checkbuttonOSDKeyLeftWin.Active) {
            deadKeys.Add(Key.WINDOWS_LEFT);
        }
        if (checkbuttonOSDKeyRightCtrl.Active) {
            deadKeys.Add(Key.CONTROL_RIGHT);
        }
        if (checkbuttonOSDKeyRightAlt.Active) {
            deadKeys.Add(Key.ALTERNATE_RIGHT);
        }
        if (checkbuttonOSDKeyRightShift.Active) {
            deadKeys.Add(Key.SHIFT_RIGHT);
        }
        if (checkbuttonOSDKeyRightWin.Active) {
            deadKeys.Add(Key.WINDOWS_RIGHT);
        }

        TreeIter iter;
        TreeModel model;
        Key key = Key.None;
        bool selected = treeviewActiveKey.Selection.GetSelected(out model, out iter);
        // If no row is selected, the active key stays Key.None, and the modifiers are still
        // returned.
        if (selected && model.GetValue(iter, 0) is string) {
            // The selected row's text is turned back into a settings key by
            // KeyTranslator.ToSettings.
            key = KeyTranslator.ToSettings(model.GetValue(iter, 0) as string);
        }

        return new KeyCombination(key, deadKeys.ToHashSet());
    }
    
    private void Common_InformationChangedHandler(object sender, EventArgs<CommonInformation> e) {
        // The event is forwarded through the progress object. While that object is null, the
        // change is dropped.
        commonInformationChangedProgress?.Report(e);
    }
}
