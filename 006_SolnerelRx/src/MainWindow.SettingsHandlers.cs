/*
 * Handles the receiver's settings page in the main window and pushes each user change to the
 * device. Most handlers follow one pattern: skip while internalUpdate is set, read the receiver's
 * common and Rx settings, change one field, apply both through SetSettings, and on failure log,
 * show a message box and re-read the stored value into the widget. Point-to-point mode decides
 * which notebook pages and buttons are visible and whether the OSD hotkey editor is live. Hotkey
 * edits are debounced through saveHotKeysSettingsTimer, whose callback saves on the GTK thread.
 * Fixed-EDID controls are matched back to their display port index before the selected
 * transmitter's EDID settings are saved.
 */
namespace Solnerel.Rx
{
    using System;
    using System.Threading;
    using Solnerel.Device;
    using Solnerel.Types;
    using Solnerel.WebServiceModel;
    using Gdk;
    using Gtk;
    using KVMClient;
    using Mono.Unix;
    using Utilities.Device;
    using Key = Gdk.Key;
    using Thread = System.Threading.Thread;

    public partial class MainWindow
    {
        /// <summary>
        /// Returns true when this receiver's serial number, read from the device info label, is not
        /// in the snapshot's allowed-units list. In point-to-point mode the check is skipped and
        /// the result is false.
        /// </summary>
        private bool IsWhiteListMismatched(UnitSnapshot snapshot)
        {
            if (this.receiver.IsPointToPointModeEnabled)
            {
                return false;
            }
            // The comparison with true turns a null result into a mismatch. A snapshot with no
            // Context yields null, so null != true gives true. A list that lacks the serial gives
            // false != true, also true. Only a list that holds the serial gives false.
            return snapshot.Context?.CommonSettings.AllowedUnits.Contains(this.labelDeviceInfoSerialNumber.Text) != true;
        }

        private void OnButtonEditRs232SettingsClicked(object sender, EventArgs e)
        {
            // Runs the dialog modally, then destroys it so its widgets are released once Run
            // returns.
            var rs232Dialog = new Rs232Dialog(this, this.receiver);
            rs232Dialog.Run();
            rs232Dialog.Destroy();
        }

        private void OnCheckbuttonMaximizeVideoModeCompatibilityClicked(object sender, EventArgs e)
        {
            // internalUpdate is set while the UI is filled from device state, so changes made by
            // code are not written back to the receiver.
            if (this.internalUpdate)
            {
                return;
            }

            // Both settings objects are fetched even though only the Rx side changes, because
            // SetSettings takes the common and Rx settings together.
            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            rxSettings.MaximizeMonitorCompatibility = this.checkbuttonMaximizeVideoModeCompatibility.Active;

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);
                
                MessageBox(
                    Catalog.GetString(
                        "Applying maximize video mode compatibility setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                // Re-reads the stored value so the checkbox matches the receiver again after a
                // failed apply.
                this.checkbuttonMaximizeVideoModeCompatibility.Active =
                    this.receiver.GetRxSettings().MaximizeMonitorCompatibility;
            }
        }

        private void OnCheckbuttonStabilizeLatencyClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();

            // Connection settings are kept per transmitter, so the selected transmitter's Uuid is
            // the lookup key.
            string transmitterKey = this.GetSelectedTxInfo()?.Uuid;

            // Nothing is applied when no transmitter is selected, when the selection is the "none"
            // entry, or when the receiver returned no Rx settings.
            if (string.IsNullOrWhiteSpace(transmitterKey) ||
                transmitterKey == NoneTxUuid ||
                rxSettings == null)
            {
                return;
            }

            // In point-to-point mode one shared entry under PointToPointConnectionSettingsKey is
            // used instead of the per-transmitter entry. When no entry exists for the key, the
            // settings are applied unchanged.
            if (rxSettings.ConnectionSettingsByTransmitters.TryGetValue(
                    this.receiver.IsPointToPointModeEnabled ? Receiver.PointToPointConnectionSettingsKey : transmitterKey,
                    out var connectionSettings) &&
                connectionSettings != null)
            {
                // Checked selects LowLatency and unchecked selects Direct.
                connectionSettings.ConnectionMethod = this.checkbuttonStabilizeLatency.Active
                    ? ConnectionMethod.LowLatency
                    : ConnectionMethod.Direct;
            }

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);
                
                this.MessageBox(
                    Catalog.GetString("Applying stabilize display output setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                // After a failed apply the checkbox is hidden. It is shown again only when a
                // connection entry exists for the key, with Active set from that entry's method.
                this.checkbuttonStabilizeLatency.Hide();

                if (string.IsNullOrWhiteSpace(transmitterKey) ||
                    transmitterKey == NoneTxUuid ||
                    rxSettings == null)
                {
                    return;
                }

                if (rxSettings.ConnectionSettingsByTransmitters.TryGetValue(
                        this.receiver.IsPointToPointModeEnabled ? Receiver.PointToPointConnectionSettingsKey : transmitterKey,
                        out connectionSettings) &&
                    connectionSettings != null)
                {
                    this.checkbuttonStabilizeLatency.Active = connectionSettings.ConnectionMethod == ConnectionMethod.LowLatency;
                    this.checkbuttonStabilizeLatency.Show();
                }
            }
        }

        #region Audio 

        private void OnComboboxRxHeadphoneAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            // The combo's active index is mapped to an audio source through
            // audioOutputSourcesByIndex. The line-out handler uses the same table, so both combos
            // must list the sources in the same order.
            rxSettings.HeadphoneAudioSource = audioOutputSourcesByIndex[this.comboboxRxHeadphoneAudioSource.Active];

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);

                this.MessageBox(
                    Catalog.GetString("Applying headphone audio source setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                // Re-reads the settings after the failure and selects the combo index whose mapped
                // source equals the stored one. If no entry matches, the combo keeps the user's
                // choice. If several match, the last one wins.
                rxSettings = this.receiver.GetRxSettings();
                foreach (var kv in audioOutputSourcesByIndex)
                {
                    if (rxSettings.HeadphoneAudioSource == kv.Value)
                    {
                        this.comboboxRxHeadphoneAudioSource.Active = kv.Key;
                    }
                }
            }
        }

        private void OnComboboxRxLineOutAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            // Same pattern as the headphone source, writing LineoutAudioSource instead.
            rxSettings.LineoutAudioSource = audioOutputSourcesByIndex[this.comboboxRxLineOutAudioSource.Active];

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);
                
                this.MessageBox(
                    Catalog.GetString(
                        "Applying line out audio source setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                rxSettings = this.receiver.GetRxSettings();
                foreach (var kv in audioOutputSourcesByIndex)
                {
                    if (rxSettings.LineoutAudioSource == kv.Value)
                    {
                        this.comboboxRxLineOutAudioSource.Active = kv.Key;
                    }
                }
            }
        }

        private void OnComboboxBackChannelAudioSourceChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            // The back channel has its own index table, backChannelAudioSourcesByIndex, and is not
            // mapped through the output-source table.
            rxSettings.AudioBackChannel = backChannelAudioSourcesByIndex[this.comboboxBackChannelAudioSource.Active];

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);
                
                this.MessageBox(
                    Catalog.GetString(
                        "Applying back channel audio source setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                // Restores the combo to the stored back channel source by reverse lookup in the
                // same table.
                rxSettings = this.receiver.GetRxSettings();
                foreach (var kv in backChannelAudioSourcesByIndex)
                {
                    if (rxSettings.AudioBackChannel == kv.Value)
                    {
                        this.comboboxBackChannelAudioSource.Active = kv.Key;
                    }
                }
            }
        }

        #endregion Audio 

        #region Common Settings

        private void OnCheckbuttonDisablePowerButtonClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            // The power button flag is part of the common settings, not the Rx settings.
            commonSettings.DisablePowerButton = this.checkbuttonDisablePowerButton.Active;

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (applyResult.Item1.IsSuccess)
            {
                // The change is passed on to the transmitter only after the receiver accepted it.
                // A failed apply never reaches this call.
                this.receiver.UpdateTxPowerButtonInPointToPoint();
            }
            else
            {
                Log.Error(applyResult.Item1);
                MessageBox(
                    Catalog.GetString("Applying disable power button setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                this.checkbuttonDisablePowerButton.Active =
                    this.receiver.GetCommonSettings().DisablePowerButton;
            }
        }

        private void OnComboboxPowerRecoveryPolicyChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
            // Maps the combo index to a policy through powerRecoveryPoliciesByIndex.
            commonSettings.PowerRecoveryPolicy = powerRecoveryPoliciesByIndex[this.comboboxPowerRecoveryPolicy.Active];

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (applyResult.Item1.IsSuccess)
            {
                // As with the power button, the policy is forwarded to the transmitter only after
                // a successful apply.
                this.receiver.UpdateTxPowerRecoveryPolicyInPointToPoint();
            }
            else
            {
                Log.Error(applyResult.Item1);
                
                this.MessageBox(
                    Catalog.GetString(
                        "Applying power recovery policy setting failed"),
                    MessageType.Error,
                    ButtonsType.Ok);

                // Restores the combo by finding the index whose policy equals the re-read stored
                // policy.
                commonSettings = this.receiver.GetCommonSettings();
                foreach (var kv in powerRecoveryPoliciesByIndex)
                {
                    if (commonSettings.PowerRecoveryPolicy == kv.Value)
                    {
                        this.comboboxPowerRecoveryPolicy.Active = kv.Key;
                    }
                }
            }
        }

        #endregion Common Settings

        #region Disable Audio

        private void OnEnableDisableAudioButtonClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var commonSettings = this.receiver.GetCommonSettings();
            var rxSettings = this.receiver.GetRxSettings();
           
            // The button toggles the stored DisableAudio value instead of reading a widget state,
            // so each click flips whatever the receiver currently holds.
            commonSettings.DisableAudio = !commonSettings.DisableAudio;

            // The transmitter is updated with the new value before SetSettings runs on the
            // receiver.
            this.receiver.UpdateTxDisableAudioInPointToPoint(commonSettings.DisableAudio);

            var applyResult = this.receiver.SetSettings(commonSettings, rxSettings);
            if (!applyResult.Item1.IsSuccess)
            {
                Log.Error(applyResult.Item1);
                // The caption follows the value that was being applied. If DisableAudio is now
                // true, the failed step was disabling audio.
                var captionItem1Caption = commonSettings.DisableAudio ?
                        Catalog.GetString("Applying disable audio setting failed") :
                        Catalog.GetString("Applying enable audio setting failed");

                this.MessageBox(
                    captionItem1Caption,
                    MessageType.Error,
                    ButtonsType.Ok);
            }
        }
        #endregion

        private void UpdateAuthenticationControls()
        {
            this.labelUserName.Text = UnitAccess.Instance.SV2Controller.UserName;
            // Logout is offered only when credentials are set and the logged-in user is not the
            // receiver's auto-login user.
            this.buttonLogout.Sensitive = UnitAccess.Instance.SV2Controller.AreCredentialsSet && this.receiver.GetAutoLoginUserName() != UnitAccess.Instance.SV2Controller.UserName;
        }

        private void UpdateFromPointToPointMode()
        {
            if (!this.receiver.IsPointToPointModeEnabled)
            {
                // Disable the audio video vlue and audio titles if not in point to point 
                this.labelAudioVideoVolumeSettings.LabelProp = string.Empty;

                // Outside point-to-point mode, pages 1 to 3 of the audio/video notebook and pages
                // 3 to 5 of the settings notebook are hidden.
                this.notebookAudioVideoSettings.GetNthPage(1).Hide();
                this.notebookAudioVideoSettings.GetNthPage(2).Hide();
                this.notebookAudioVideoSettings.GetNthPage(3).Hide();
                this.notebookSettings.GetNthPage(3).Hide();
                this.notebookSettings.GetNthPage(4).Hide();
                this.notebookSettings.GetNthPage(5).Hide();
            }
            else
            {
                // The timer is created with both due time and period set to Infinite, so it stays
                // idle until OnOSDSettingsIntChanged arms it after a valid key combination is
                // entered.
                this.saveHotKeysSettingsTimer =
                    new Timer(this.SaveHotKeysSettingsTimerCallback, null, Timeout.Infinite, Timeout.Infinite); // Wait for valid key combination

                var rxSettings = this.receiver.GetRxSettings();

                // Fills the OSD hotkey editor from the stored OSDInvoke combination.
                this.SetOSDSettingsSectionFromHotKeys(rxSettings.HotKeys.OSDInvoke);
            }

            // The mode is checked again so the visibility of the shared buttons is set in both
            // branches. Point-to-point mode shows the reboot and refresh buttons and hides the
            // transmitter list, OK button and user management.
            if (this.receiver.IsPointToPointModeEnabled)
            {
                this.buttonPointToPointTxReboot.Show();
                this.buttonPointToPointRxReboot.Show();
                this.hboxTransmitterList.Hide();
                this.buttonOK.Hide();
                this.buttonCancel.Label = "Close";
                this.buttonAttemptWakeup.Label = Catalog.GetString("_Wake up transmitter");
                this.labelTransmitterListTitle.Hide();
                this.hboxUserManagement.Hide();
                this.buttonRefreshConnection.Show();
                GtkLabelExpanderTransmitterInformation.LabelProp = Catalog.GetString("<big>Transmitter information</big>");
            }
            else
            {
                this.buttonPointToPointTxReboot.Hide();
                this.buttonPointToPointRxReboot.Hide();
                this.hboxTransmitterList.Show();
                this.buttonOK.Show();
                this.labelTransmitterListTitle.Show();
                this.hboxUserManagement.Show();
                this.buttonRefreshConnection.Hide();
            }

            this.buttonEditRs232Settings.Sensitive = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the debounce interval has passed since the last valid
        /// hotkey edit.
        /// </summary>
        private void SaveHotKeysSettingsTimerCallback(object state)
        {
            if (this.internalUpdate)
            {
                return;
            }

            // Disarms the timer right away, so each armed interval saves at most once even though
            // the timer was started with a period.
            this.saveHotKeysSettingsTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // Widget reads and the device apply are queued onto the GTK main loop. The combination
            // is read again there, so a later edit wins, and it is saved only if it is still
            // valid.
            Gtk.Application.Invoke(delegate
            {
                KeyCombination newKeyCombination = this.GetOSDInvokeFromOSDSettingsSection();
                if (HotKeysHelper.IsValidKeyCombination(newKeyCombination))
                {
                    var rxSettings = this.receiver.GetRxSettings();
                    rxSettings.HotKeys.OSDInvoke = newKeyCombination;

                    // Only the Rx settings are passed. The common settings argument is null.
                    Tuple<AggregateResult, CommonSettings, RxSettings> applyResult = this.receiver.SetSettings(null, rxSettings);
                    if (!applyResult.Item1.IsSuccess)
                    {
                        Log.Error(applyResult.Item1);
                        this.MessageBox(
                            Catalog.GetString("Changing hotkey failed"),
                            MessageType.Error,
                            ButtonsType.Ok);
                    }

                    // The status label and info icon are reset once a valid combination has been
                    // applied, whether or not the apply succeeded.
                    this.labelSetSettingsState.Text = Catalog.GetString("Current key combination:");
                    this.imageOSDHotKey.Pixbuf = Stetic.IconLoader.LoadIcon(
                        this,
                        "gtk-dialog-info",
                        Gtk.IconSize.Menu);
                }
            });
        }

        private void ShowLoginWindow()
        {
            // The Destroyed handler refreshes the window state once the login window closes.
            var loginWindow = new LoginWindow(this.receiver);
            loginWindow.Destroyed += this.OnLoginWindowDestroyed;
            loginWindow.Show();
            // Both login attempts run on a thread-pool thread, so the GTK thread is not blocked
            // while the receiver logs in.
            ThreadPool.QueueUserWorkItem(
                _ =>
                    {
                        this.receiver.AutomaticLogin();
                        this.receiver.VolatileAutomaticLogin();
                    });
        }

        private void OnLoginWindowDestroyed(object sender, EventArgs e)
        {
            // After a login the user name and logout state can change, and so can the
            // point-to-point layout, so both are refreshed.
            this.UpdateAuthenticationControls();
            this.UpdateFromPointToPointMode();
            var login = sender as Gtk.Window;
            if (login != null)
            {
                // Detaches the handler so the closed window no longer references this window's
                // method.
                login.Destroyed -= this.OnLoginWindowDestroyed;
            }
        }

        private void Receiver_AutoLoginUserChangedHandler(object sender, EventArgs e)
        {
            // Invoke queues the refresh onto the GTK main loop, so this handler can be raised from
            // any thread.
            Gtk.Application.Invoke(
                (a, b) =>
                {
                    this.UpdateAuthenticationControls();
                });
        }

        /// <summary>
        /// Update UI if OSDSettings Integer Changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnOSDSettingsIntChanged(object sender, EventArgs e)
        {
            // Each edit disarms any pending save first. A save fires only after the interval
            // passes with no further edit, and only for a valid combination.
            this.saveHotKeysSettingsTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // Check if the entry combination is valid
            var newKeyCombination = this.GetOSDInvokeFromOSDSettingsSection();

            string labelSSText = string.Empty;
            string lastKeyLText = string.Empty;
            Pixbuf imageOSDSettings = null;

            if (HotKeysHelper.IsValidKeyCombination(newKeyCombination))
            {
                // For a valid combination the timer is armed with the same value as due time and
                // period. The callback then disarms it on its first tick.
                this.saveHotKeysSettingsTimer?.Change(this.saveHotKeysSettingsTimerInterval, this.saveHotKeysSettingsTimerInterval);
                imageOSDSettings = Pixbuf.LoadFromResource("Solnerel.Rx.Images.hourglass.png");
                labelSSText = Catalog.GetString("Saving key combination...");
                lastKeyLText = KeyTranslator.BuildString(newKeyCombination);
            }
            else
            {
                labelSSText = Catalog.GetString("Bad key combination !");
                // For an invalid combination nothing is armed, and the label shows the stored
                // combination so the user can see what is still in effect.
                lastKeyLText = Catalog.GetString("Last key saved:\n") + KeyTranslator.BuildString(this.receiver.GetRxSettings().HotKeys.OSDInvoke);
                imageOSDSettings = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-error", Gtk.IconSize.Menu);
            }           

            // The computed texts and image are captured in locals and applied on the GTK main loop
            // in one step.
            Gtk.Application.Invoke(
                (a, b) =>
                {
                    this.labelSetSettingsState.Text = labelSSText;
                    this.labelLastKeyCombination.Text = lastKeyLText;
                    this.imageOSDHotKey.Pixbuf = imageOSDSettings;
                });
            
        }
        protected void OnPointToPointRebootTxButtonClicked(object sender, EventArgs e)
        {
            // Logs when point-to-point mode is off or no transmitter is connected. The
            // confirmation below still runs.
            if (!this.receiver.IsPointToPointModeEnabled || this.receiver.ConnectedTransmitter == null)
            {
                Log.ErrorFormat("{0} [MainWindow] Point to point mode is disabled, unable to reboot Tx", nameof(this.OnPointToPointRebootTxButtonClicked));
            }

            var friendlyName = this.receiver.ConnectedTransmitter?.Context?.CommonSettings?.FriendlyName;
            // The prompt names the transmitter by its friendly name, or by its Uuid when the name
            // is null or empty.
            var body = string.Format(Catalog.GetString("Are you sure you want to reboot {0}?"), string.IsNullOrEmpty(friendlyName) ? this.receiver.ConnectedTransmitter?.Uuid : friendlyName);
            if (this.MessageBox(body, MessageType.Question, ButtonsType.OkCancel) == ResponseType.Ok)
            {
                this.receiver.RebootConnectedTxInPointToPoint();
            }
        }

        protected void OnPointToPointRebootRxButtonClicked(object sender, EventArgs e)
        {
            var friendlyName = this.receiver.GetCommonSettings().FriendlyName;
            // Names this receiver by its friendly name, falling back to its serial number.
            var body = string.Format(Catalog.GetString("Are you sure you want to reboot {0}?"), string.IsNullOrEmpty(friendlyName) ? this.receiver.GetCommonInformation().SerialNumber : friendlyName);
            if (this.MessageBox(body, MessageType.Question, ButtonsType.OkCancel) == ResponseType.Ok)
            {
                // Reboots the receiver itself by running an external program. The transmitter
                // reboot goes through the receiver object instead.
                DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot", string.Empty);
            }
        }

        #region Fixed EDID

        private void OnCheckButtonFixedEdidLockMonitorToggled(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            // The result starts as an error, so a sender that is not a CheckButton is reported as
            // a failure.
            var updateEdidSettingResult = new AggregateResult(ResultValue.ERROR, nameof(this.OnCheckButtonFixedEdidLockMonitorToggled), "Null checkbutton");
            if (sender is CheckButton checkbutton)
            {
                int portIndex = -1;
                // Finds the port by reference equality between the sender and each port's
                // checkbox. If none matches, portIndex stays -1.
                foreach (var kv in this.fixedEdidSettingsControlsHolder.FixedEdidSettingsControlByPortIndex)
                {
                    if (kv.Value.FixEdidCheckButton == checkbutton)
                    {
                        portIndex = kv.Key;
                        break;
                    }
                }

                // Toggling only sets the fixed flag. Both EDID options are false, so the stored
                // EDID information is not changed.
                updateEdidSettingResult = this.UpdateEdidSettings(portIndex, checkbutton.Active, false, false);
            }

            if (updateEdidSettingResult.IsSuccess)
            {
                return;
            }

            Log.Error(updateEdidSettingResult);

            this.MessageBox(
                Catalog.GetString("Changing fixed status on monitor failed"),
                MessageType.Error,
                ButtonsType.Ok);
        }

        private void OnButtonFixedEdidUpdateLockedMonitorClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var updateEdidSettingResult = new AggregateResult(ResultValue.ERROR, nameof(this.OnButtonFixedEdidUpdateLockedMonitorClicked), "Null button");
            if (sender is Gtk.Button button)
            {
                int portIndex = -1;
                foreach (var kv in this.fixedEdidSettingsControlsHolder.FixedEdidSettingsControlByPortIndex)
                {
                    if (kv.Value.UpdateEdidButton == button)
                    {
                        portIndex = kv.Key;
                        break;
                    }
                }

                // Locks the port and replaces its stored EDID with the receiver's current output
                // EDID for that port.
                updateEdidSettingResult = this.UpdateEdidSettings(portIndex, true, false, true);
            }

            if (updateEdidSettingResult.IsSuccess)
            {
                return;
            }

            Log.Error(updateEdidSettingResult);

            this.MessageBox(
                Catalog.GetString("Updating current monitor failed"),
                MessageType.Error,
                ButtonsType.Ok);
        }

        private void OnButtonFixedEdidClearLockedMonitorClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var updateEdidSettingResult = new AggregateResult(ResultValue.ERROR, nameof(this.OnButtonFixedEdidClearLockedMonitorClicked), "Null button");
            if (sender is Gtk.Button button)
            {
                int portIndex = -1;
                foreach (var kv in this.fixedEdidSettingsControlsHolder.FixedEdidSettingsControlByPortIndex)
                {
                    if (kv.Value.ClearEdidButton == button)
                    {
                        portIndex = kv.Key;
                        break;
                    }
                }

                // Locks the port with an empty EDID, which the message text calls forcing no
                // monitor.
                updateEdidSettingResult = this.UpdateEdidSettings(portIndex, true, true, false);
            }

            if (updateEdidSettingResult.IsSuccess)
            {
                return;
            }

            Log.Error(updateEdidSettingResult);

            this.MessageBox(
                Catalog.GetString("Force no monitor failed"),
                MessageType.Error,
                ButtonsType.Ok);
        }

        private void DesensitizeAllEDIDButtonsAndCheckBoxes()
        {
            foreach (var settingsControlsHolder in this.fixedEdidSettingsControlsHolder.FixedEdidSettingsControlByPortIndex.Values)
            {
                // Controls are desensitized while a save is in progress. Null holders are skipped.
                settingsControlsHolder?.DesensitiveButtonsAndCheckBox();
            }
        }

        /// <summary>
        /// Returns the result of saving the selected transmitter's EDID settings. The entry for
        /// portIndex is changed only when the transmitter is present and has an entry for that
        /// port. isEmptyEdid takes precedence over refreshEdid. With both false, only IsFixed
        /// changes.
        /// </summary>
        private AggregateResult UpdateEdidSettings(int portIndex, bool isFixed, bool isEmptyEdid, bool refreshEdid)
        {
            var transmitterInfo = this.GetSelectedTxInfo();
            if (transmitterInfo.EdidSettingsByDisplayPortIndex != null && transmitterInfo.IsPresent && transmitterInfo.EdidSettingsByDisplayPortIndex.TryGetValue(portIndex, out EdidSettings edidSettings))
            {
                edidSettings.IsFixed = isFixed;

                if (isEmptyEdid)
                {
                    edidSettings.Information = new EdidInformation(EdidInformation.EmptyEDID);
                }
                else if (refreshEdid)
                {
                    // Any null along the chain, such as no information or no output for the index,
                    // falls back to the empty EDID.
                    edidSettings.Information = new EdidInformation(this.receiver?.GetCommonInformation()?.OutputsInformation?[portIndex]?.Video?.Edid ?? EdidInformation.EmptyEDID);
                }
            }

            // Save runs even when no entry was changed, for example when portIndex is -1, so the
            // caller still gets a result and the controls are still desensitized.
            this.DesensitizeAllEDIDButtonsAndCheckBoxes();
            return transmitterInfo.SetEdidSettingsByDisplayPortIndex();
        }

        private void UpdateEdidSettingsInformationOnOSD()
        {
            var transmitterInfo = this.GetSelectedTxInfo();
            var isFirstTime = false;

            // The title starts hidden and is shown if at least one port's controls report true
            // from their update.
            this.labelFixedEdidTitle.Hide();
            foreach (var kv in this.fixedEdidSettingsControlsHolder.FixedEdidSettingsControlByPortIndex)
            {
                // The loop does not stop at the first true result, so every port's controls are
                // refreshed from the transmitter information.
                if (kv.Value.UpdateDisplayFromTransmitterInformation(kv.Key, transmitterInfo))
                {
                    isFirstTime = true;
                }
            }

            if (isFirstTime)
            {
                this.labelFixedEdidTitle.Show();
            }
        }

        #endregion Fixed EDID

        protected void OnButtonRefreshConnectionClicked(object sender, EventArgs e)
        {  
            // The selection is read before disconnecting, so it can be used for the reconnect
            // afterwards.
            var transmitterInfo = this.GetSelectedTxInfo();
            this.GetConnectedTxUuid();

            var aggregateResult = this.receiver.DisconnectFromTx();

            if (!aggregateResult.IsSuccess)
            {
                // A failed disconnect is logged at info level only, and the reconnect is still
                // attempted.
                Log.Info(aggregateResult.ToString());
            }

            // Reconnects only to an online transmitter. Otherwise the OSD is shown and the user is
            // told the transmitter is unresponsive.
            if (transmitterInfo != null && transmitterInfo.Responsiveness == UnitResponsiveness.Online)
            {
                aggregateResult = this.receiver.ConnectToTx(transmitterInfo.Uuid);
                if (!aggregateResult.IsSuccess)
                {
                    // On a failed reconnect the OSD is shown before the error message.
                    this.receiver.ShowOSD();
                    Log.Error(aggregateResult.ToString());

                    this.MessageBox(
                        Catalog.GetString("Refresh connection failed."),
                        MessageType.Error,
                        ButtonsType.Ok);
                }
            }
            else
            {
                this.receiver.ShowOSD();
                this.MessageBox(
                        Catalog.GetString("Transmitter is unresponsive. Unable to connect."),
                        MessageType.Info,
                        ButtonsType.Close);
            }
        }
    }
}
