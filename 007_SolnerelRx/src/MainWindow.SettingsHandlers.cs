/*
 * Event handlers and helpers of the receiver's main window, mostly reacting to GTK widget signals
 * and settings changes. The fixed-EDID handlers share one flow: they skip programmatic changes,
 * raise updateFixedEdidSettingsInProgress, call UpdateEdidSettings for the selected monitor's
 * port, show an error dialog on failure, then clear the flag and refresh the EDID controls. The
 * mute and reset buttons change LocalSettingsViewModel. LocalSettingsPropertyChangedHandler
 * handles those same property names: it pushes each change to the AV controller, asks for an audio
 * value update and re-arms a one-shot timer whose callback saves local settings on the main
 * thread. The rest covers monitor rotation, OSD visibility, power saving, VPN and login controls,
 * and the point-to-point firmware check.
 */
using System.Threading;
using AppAndDevice.Log;
using Solnerel.CommonInformationControllerClient.Core.CommonInformationController;
using Solnerel.Device;
using Solnerel.Device.EventController.Core.EventController;
using Solnerel.Device.Extensions;
using Solnerel.Device.Interfaces;
using Solnerel.SecureUnitClient.CoreHelper;
using Solnerel.SettingsControllerClient.Core.SettingsController;
using Solnerel.Types;
using Utilities.Device;
using Utilities.Device.Base;
using Utilities.Device.Helper;
using Utilities.Device.Observable;
using Utilities.Internal.Shared;
using Extensions = Solnerel.Device.Extensions.Extensions;
using StringHelper = Utilities.Device.StringHelper;

namespace Solnerel.Rx
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using AppAndDevice;
    using global::Rx;
    using Gdk;
    using GLib;
    using Gtk;
    using Nito.AsyncEx;
    using NLog;
    using Timeout = System.Threading.Timeout;

    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Disarms the hot-key save timer, then queues the hot-key control refresh onto the main
        /// thread through UIManager rather than touching widgets directly.
        /// </summary>
        private void OnMainWindowSettingsIntChanged(object sender, EventArgs e)
        {
            // Timeout.Infinite for both due time and period stops the timer without disposing it,
            // so its callback does not run until something calls Change again.
            saveHotKeysSettingsTimer.Change(Timeout.Infinite, Timeout.Infinite);
            UIManager.ScheduleOnMainThread(
                () =>
                {
                    UpdateMainWindowHotKeysControls();
                });
        }

        /// <summary>
        /// Applies the lock-monitor checkbox to the selected monitor by passing the checkbox state
        /// as the second argument of UpdateEdidSettings.
        /// </summary>
        private void OnFixedEdidLockMonitorCheckBoxClicked(object sender, EventArgs e)
        {
            // internalUpdate is raised while the window sets widgets itself; returning here keeps
            // those programmatic changes from being sent back as user edits.
            if (this.internalUpdate)
            {
                return;
            }

            // The result starts as a failure, so a sender that is not a CheckButton goes down the
            // error path and shows the dialog.
            var aggregateResult = new AggregateResult(ResultValue.Failure, nameof(this.OnFixedEdidLockMonitorCheckBoxClicked), "Null checkbutton");
            if (sender is CheckButton checkButton)
            {
                // The in-progress flag stays raised only for the UpdateEdidSettings call; it is
                // lowered below on both the success and failure paths.
                this.updateFixedEdidSettingsInProgress = true;
                int monitorIndex = this.RetrievePortIndexFromSelectedMonitor();
                aggregateResult = this.UpdateEdidSettings(monitorIndex, checkButton.Active);
            }

            if (!aggregateResult.IsSuccess)
            {
                Log.Error(aggregateResult, nameof(this.OnFixedEdidLockMonitorCheckBoxClicked), GetLineNumber());

                MessageDialog message = new(
                    this,
                    StringHelper.LoadString("MonitorEDIDManagement_Title"),
                    StringHelper.LoadString("MonitorEDIDManagement_ApplyFailed_Description"),
                    type: MessageType.Error);
                message.Show();
            }

            // Cleared before UpdateFixedEdidSettingsControls so the controls are refreshed with
            // the flag down.
            this.updateFixedEdidSettingsInProgress = false;
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Same flow as the lock-monitor handler, but the second and third arguments are fixed at
        /// true and false and the checkbox state goes in the fourth.
        /// </summary>
        private void OnFixedEdidAudioPresentCheckBoxClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var aggregateResult = new AggregateResult(ResultValue.Failure, nameof(this.OnFixedEdidAudioPresentCheckBoxClicked), "Null checkbutton");
            if (sender is CheckButton checkButton)
            {
                this.updateFixedEdidSettingsInProgress = true;
                int monitorIndex = this.RetrievePortIndexFromSelectedMonitor();
                aggregateResult = this.UpdateEdidSettings(monitorIndex, true, false, checkButton.Active);
            }

            if (!aggregateResult.IsSuccess)
            {
                Log.Error(aggregateResult, nameof(this.OnFixedEdidAudioPresentCheckBoxClicked), GetLineNumber());

                MessageDialog message = new(
                    this,
                    StringHelper.LoadString("MonitorEDIDManagement_Title"),
                    StringHelper.LoadString("MonitorEDIDManagement_ApplyFailed_Description"),
                    type: MessageType.Error);
                message.Show();
            }

            this.updateFixedEdidSettingsInProgress = false;
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Re-applies the lock for the selected monitor with UpdateEdidSettings(index, true); a
        /// failure shows the "update failed" text rather than "apply failed".
        /// </summary>
        private void OnFixedEdidUpdateLockedMonitorButtonClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var aggregateResult = new AggregateResult(ResultValue.Failure, nameof(this.OnFixedEdidUpdateLockedMonitorButtonClicked), "Null button");
            if (sender is Button)
            {
                this.updateFixedEdidSettingsInProgress = true;
                int monitorIndex = this.RetrievePortIndexFromSelectedMonitor();
                aggregateResult = this.UpdateEdidSettings(monitorIndex, true);
            }

            if (!aggregateResult.IsSuccess)
            {
                Log.Error(aggregateResult, nameof(this.OnFixedEdidUpdateLockedMonitorButtonClicked), GetLineNumber());

                MessageDialog message = new(
                    this,
                    StringHelper.LoadString("MonitorEDIDManagement_Title"),
                    StringHelper.LoadString("MonitorEDIDManagement_UpdateFailed_Description"),
                    type: MessageType.Error);
                message.Show();
            }

            this.updateFixedEdidSettingsInProgress = false;
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Clears the locked monitor with UpdateEdidSettings(index, true, true).
        /// </summary>
        private void OnFixedEdidClearLockedMonitorButtonClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            var aggregateResult = new AggregateResult(ResultValue.Failure, nameof(this.OnFixedEdidClearLockedMonitorButtonClicked), "Null button");
            if (sender is Button)
            {
                this.updateFixedEdidSettingsInProgress = true;
                int monitorIndex = this.RetrievePortIndexFromSelectedMonitor();
                aggregateResult = this.UpdateEdidSettings(monitorIndex, true, true);
            }

            // Tested through AggregateResult's own negation rather than IsSuccess. On failure the
            // dialog also carries aggregateResult.Details as extra text.
            if (!aggregateResult)
            {
                Log.Error(aggregateResult, nameof(this.OnFixedEdidClearLockedMonitorButtonClicked), GetLineNumber());

                MessageDialog message = new(
                    this,
                    StringHelper.LoadString("MonitorEDIDManagement_Title"),
                    StringHelper.LoadString("MonitorEDIDManagement_NoMonitorFailed_Description"),
                    aggregateResult.Details,
                    MessageType.Error);
                message.Show();
            }

            this.updateFixedEdidSettingsInProgress = false;
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Flips the view model's mute flag that matches the button's id, then redraws that
        /// button's image from the new value.
        /// </summary>
        private void OnMuteButtonClicked(object sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            LocalSettingsViewModel viewModel = this.mainWindowViewModel.LocalSettingsViewModel;
            // Buttons are told apart by GtkHelper.GetId; an id not listed falls to default and
            // changes nothing.
            switch (GtkHelper.GetId(button))
            {
                case "MainWindow_Button_MuteHeadphone":
                    viewModel.HeadphoneMute = !viewModel.HeadphoneMute;
                    this.ChangeImageMuteButton(viewModel.HeadphoneMute, button);
                    break;

                case "MainWindow_Button_MuteLineOut":
                    viewModel.LineOutMute = !viewModel.LineOutMute;
                    this.ChangeImageMuteButton(viewModel.LineOutMute, button);
                    break;

                case "MainWindow_Button_MuteLineIn":
                    viewModel.LineInMute = !viewModel.LineInMute;
                    this.ChangeImageMuteButton(viewModel.LineInMute, button);
                    break;

                case "MainWindow_Button_MuteMicrophone":
                    viewModel.MicrophoneMute = !viewModel.MicrophoneMute;
                    this.ChangeImageMuteButton(viewModel.MicrophoneMute, button);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets one channel in the view model, then copies the resulting level into its slider
        /// and redraws its mute button from the view model's mute flag.
        /// </summary>
        private void OnResetButtonClicked(object sender, EventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            LocalSettingsViewModel viewModel = this.mainWindowViewModel.LocalSettingsViewModel;
            switch (GtkHelper.GetId(button))
            {
                case "MainWindow_Button_ResetHeadphone":
                    viewModel.ResetHeadphoneVolume();
                    // The slider is set from the view model after the reset, so it shows whatever
                    // level the reset produced.
                    this.MainWindow_HScale_HeadphoneVolume.Value = viewModel.HeadphoneVolume;
                    this.ChangeImageMuteButton(viewModel.HeadphoneMute, this.MainWindow_Button_MuteHeadphone);
                    break;

                case "MainWindow_Button_ResetLineOut":
                    viewModel.ResetLineOutVolume();
                    this.MainWindow_HScale_LineOutVolume.Value = viewModel.LineOutVolume;
                    this.ChangeImageMuteButton(viewModel.LineOutMute, this.MainWindow_Button_MuteLineOut);
                    break;

                case "MainWindow_Button_ResetLineIn":
                    viewModel.ResetLineInGain();
                    this.MainWindow_HScale_LineInGain.Value = viewModel.LineInGain;
                    this.ChangeImageMuteButton(viewModel.LineInMute, this.MainWindow_Button_MuteLineIn);
                    break;

                case "MainWindow_Button_ResetMicrophone":
                    viewModel.ResetMicrophoneGain();
                    this.MainWindow_HScale_MicrophoneGain.Value = viewModel.MicrophoneGain;
                    this.ChangeImageMuteButton(viewModel.MicrophoneMute, this.MainWindow_Button_MuteMicrophone);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the settings page at position 5 forces power-recovery rendering; the check is on
        /// the page position, so moving that page changes which tab triggers it.
        /// </summary>
        private void OnSettingsNotebookSwitchPage(object sender, SwitchPageArgs e)
        {
            if (e.PageNum == 5)
            {
                this.ForcePowerRecoveryRendering();
            }
        }

        private void OnMainNotebookSwitchPage(object sender, SwitchPageArgs e)
        {
            // The page number is cast straight to MainNotebookIndex, so the enum values must equal
            // the tab positions in the middle notebook.
            this.UpdateControlsFromMainNotebookIndex((MainNotebookIndex)e.PageNum);
        }

        /// <summary>
        /// ConnectBefore makes GTK# call this before the widget's default handler; the event is
        /// forwarded unchanged to OnMotionNotifyEvent.
        /// </summary>
        [ConnectBefore]
        private void HandleMotionNotifyEvent(object o, MotionNotifyEventArgs args)
        {
            this.OnMotionNotifyEvent(o, args);
        }

        private void OnCheckButtonMaximizeVideoModeCompatibilityClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            // Sets MaximizeMonitorCompatibility on the latest receiver settings from the checkbox
            // and sends them with SetSettings; only Item1 of the returned tuple is used.
            RxSettings rxSettings = this.LatestRxSettings;
            rxSettings.MaximizeMonitorCompatibility = this.MainWindow_Checkbutton_MaximizeVideoModeCompatibility.Active;
            AggregateResult aggregateResult = this.SettingsController.SetSettings(null, rxSettings).Item1;
            if (!aggregateResult)
            {
                Log.Error(aggregateResult, nameof(this.OnCheckButtonMaximizeVideoModeCompatibilityClicked), GetLineNumber());
                MessageDialog message = new(
                       this,
                       StringHelper.LoadString("MaximizeVideoModeCompatibility_Title"),
                       StringHelper.LoadString("MaximizeVideoModeCompatibility_ApplyFailed_Description"),
                       type: MessageType.Error);
                message.Show();
            }
        }

        /// <summary>
        /// The power-saving checkbox and the delay spin button both route to
        /// UpdateMonitorPowerSavingSettings, so either change goes through one update path.
        /// </summary>
        private void OnEnableMonitorPowerSavingCheckBoxClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            this.UpdateMonitorPowerSavingSettings();
        }

        private void OnMonitorPowerSavingDelayValueChanged(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            this.UpdateMonitorPowerSavingSettings();
        }

        /// <summary>
        /// ConnectBefore lets this run ahead of the spin button's own key handling, so marking the
        /// event handled keeps typed characters out of the field.
        /// </summary>
        [ConnectBefore]
        private void OnMonitorPowerSavingDelayKeyPress(object sender, KeyPressEventArgs e)
        {
            Key keyPressed = e.Event.Key;

            // All the input is filtered, we authorize just up/down arrows, page up/down and insert.
            e.RetVal = true;
            if (keyPressed == Key.Up || keyPressed == Key.Down || keyPressed == Key.Page_Up || keyPressed == Key.Page_Down || keyPressed == Key.Insert)
            {
                // For the allowed keys RetVal becomes the input-method filter's result, so when
                // that returns false the key goes on to the spin button's default handling.
                e.RetVal = this.MainWindow_SpinButton_MonitorPowerSavingDelay.ImContextFilterKeypress(e.Event);
            }
        }

        /// <summary>
        /// Shows the newly selected monitor's number in the title, 1-based: ToIndex() 0 gives "1",
        /// 3 gives "4".
        /// </summary>
        private void OnIconviewPhysicalLayoutSelectionChanged(object sender, EventArgs e)
        {
            RxDisplayOutputId rxDisplayOutputId = this.GetRxDisplayOutputIdFromPhysicalLayoutSelection();
            this.MainWindow_LabelSelectMonitorTitle_MU.Markup = string.Format(StringHelper.LoadString("IconViewPhysicalLayout_ConfigureMonitor_Format_MU"), (rxDisplayOutputId.ToIndex() + 1).ToString());

            // Retrieve EDID setting of the new selected monitor
            this.UpdateFixedEdidSettingsControls();
        }

        /// <summary>
        /// Turns the button id into a rotation step: counterclockwise is Degrees270, clockwise is
        /// Degrees90, and any other id, including a null sender, is Degrees0. ComputeNewOrientation
        /// combines that step with the selected monitor's current orientation.
        /// </summary>
        private void OnRotationButtonClicked(object sender, EventArgs e)
        {
            Button? button = sender as Button;

            MonitorOrientation orientationToApply = MonitorOrientation.Degrees0;
            switch (GtkHelper.GetId(button))
            {
                case "MainWindow_Button_CounterclockwiseRotation":
                    orientationToApply = MonitorOrientation.Degrees270;
                    break;
                case "MainWindow_Button_ClockwiseRotation":
                    orientationToApply = MonitorOrientation.Degrees90;
                    break;
            }

            // Only Output1 to Output4 change an orientation; any other selection leaves all four
            // as they were, but the monitors and icon view are still refreshed below.
            RxDisplayOutputId rxDisplayOutputId = this.GetRxDisplayOutputIdFromPhysicalLayoutSelection();
            if (rxDisplayOutputId == RxDisplayOutputId.Output1)
            {
                this.mainWindowViewModel.LocalSettingsViewModel.Monitor1Orientation = this.ComputeNewOrientation(this.mainWindowViewModel.LocalSettingsViewModel.Monitor1Orientation, orientationToApply);
            }
            else if (rxDisplayOutputId == RxDisplayOutputId.Output2)
            {
                this.mainWindowViewModel.LocalSettingsViewModel.Monitor2Orientation = this.ComputeNewOrientation(this.mainWindowViewModel.LocalSettingsViewModel.Monitor2Orientation, orientationToApply);
            }
            else if (rxDisplayOutputId == RxDisplayOutputId.Output3)
            {
                this.mainWindowViewModel.LocalSettingsViewModel.Monitor3Orientation = this.ComputeNewOrientation(this.mainWindowViewModel.LocalSettingsViewModel.Monitor3Orientation, orientationToApply);
            }
            else if (rxDisplayOutputId == RxDisplayOutputId.Output4)
            {
                this.mainWindowViewModel.LocalSettingsViewModel.Monitor4Orientation = this.ComputeNewOrientation(this.mainWindowViewModel.LocalSettingsViewModel.Monitor4Orientation, orientationToApply);
            }

            // Ordered monitor 1 to 4 so each entry lines up with its output.
            MonitorOrientation[] expectedOrientations = [this.mainWindowViewModel.LocalSettingsViewModel.Monitor1Orientation, this.mainWindowViewModel.LocalSettingsViewModel.Monitor2Orientation, this.mainWindowViewModel.LocalSettingsViewModel.Monitor3Orientation, this.mainWindowViewModel.LocalSettingsViewModel.Monitor4Orientation];
            // Only outputs whose AVSupport includes VideoHdmiA are passed to UpdateMonitors
            // together with the four expected orientations.
            this.UpdateMonitors(this.LatestCommonInformation.OutputsInformation.Where(o => o.AVSupport.HasFlag(AVCombination.VideoHdmiA)).ToList(), expectedOrientations);

            // Rebuild physical layout icon view to apply rotation
            this.CreateAndPopulateIconviewPhysicalLayout();
        }

        /// <summary>
        /// Stores the new VPN source address before queuing the refresh, so UpdateVpnControls on
        /// the main thread reads the new value.
        /// </summary>
        private void VpnConnectionChanged(object sender, EventArgs<string> e)
        {
            this.latestVpnSourceAddress = e.Value;
            UIManager.ScheduleOnMainThread(() => { this.UpdateVpnControls(); });
        }

        private void OnOsdVisibilityCheckBoxClicked(object sender, EventArgs e)
        {
            if (this.internalUpdate)
            {
                return;
            }

            // Maps the checkbox id to its display; an unknown id maps to RxDisplayOutputId.None,
            // which is still passed to UpdateOsdDisplaySettings.
            if (sender is CheckButton checkButton)
            {
                // Retrieve the type of the display modified by the user
                RxDisplayOutputId displayNumber = GtkHelper.GetId(checkButton) switch
                {
                    "MainWindow_Checkbutton_OsdVisibilityDisplay1" => RxDisplayOutputId.Output1,
                    "MainWindow_Checkbutton_OsdVisibilityDisplay2" => RxDisplayOutputId.Output2,
                    "MainWindow_Checkbutton_OsdVisibilityDisplay3" => RxDisplayOutputId.Output3,
                    "MainWindow_Checkbutton_OsdVisibilityDisplay4" => RxDisplayOutputId.Output4,
                    _ => RxDisplayOutputId.None,
                };

                var result = this.UpdateOsdDisplaySettings(displayNumber, checkButton.Active);
                if (!result)
                {
                    // On failure the box is set back to its old state. This happens while
                    // internalUpdate is true, so the handler does not run again.
                    this.internalUpdate = true;
                    checkButton.Active = !checkButton.Active;
                    this.internalUpdate = false;
                }
            }
        }

        /// <summary>
        /// The timer callback only queues work onto the main thread. There a fresh LocalSettings is
        /// filled from the view model and saved; the Save result is discarded.
        /// </summary>
        private void SaveLocalSettingsTimerCallback(object? state)
        {
            UIManager.ScheduleOnMainThread(() =>
            {
                LocalSettings localSettings = new();
                this.mainWindowViewModel.LocalSettingsViewModel.SetSettingsWithViewModel(localSettings);
                _ = FileManager.Instance.Save(localSettings);
            });
        }

        /// <summary>
        /// Each listed property is pushed to the AV controller. Volume, gain and mute cases also
        /// fill the tuple; the orientation cases leave it at default. Other property names change
        /// nothing on the device but still re-arm the save timer.
        /// </summary>
        private void LocalSettingsPropertyChangedHandler(object? sender, PropertyChangedEventArgs args)
        {
            var localSettingViewModel = sender as LocalSettingsViewModel;
            (IOType IoType, int Index, int Value, double VolumeForHardware, bool Mute) valuesToApply = default;
            switch (args.PropertyName)
            {
                case nameof(LocalSettingsViewModel.HeadphoneVolume):
                    base.AVControllerUIClient.SetAudioLevel(RxAnalogAudioOutputId.Headphone, localSettingViewModel.VolumeHeadphoneForHardware);
                    // The hardware volume goes to SetAudioLevel, while the tuple carries both the
                    // UI value and the hardware value together with the current mute state.
                    valuesToApply = (IOType.Output, localSettingViewModel.HeadphoneIndex, localSettingViewModel.HeadphoneVolume, localSettingViewModel.VolumeHeadphoneForHardware, localSettingViewModel.HeadphoneMute);
                    break;
                case nameof(LocalSettingsViewModel.LineOutVolume):
                    base.AVControllerUIClient.SetAudioLevel(RxAnalogAudioOutputId.LineOut, localSettingViewModel.VolumeLineOutForHardware);
                    valuesToApply = (IOType.Output, localSettingViewModel.LineOutIndex, localSettingViewModel.LineOutVolume, localSettingViewModel.VolumeLineOutForHardware, localSettingViewModel.LineOutMute);
                    break;
                case nameof(LocalSettingsViewModel.LineInGain):
                    base.AVControllerUIClient.SetAudioLevel(RxBackChannelAudioSource.LineIn, localSettingViewModel.GainLineInForHardware);
                    valuesToApply = (IOType.Input, localSettingViewModel.LineInIndex, localSettingViewModel.LineInGain, localSettingViewModel.GainLineInForHardware, localSettingViewModel.LineInMute);
                    break;
                case nameof(LocalSettingsViewModel.MicrophoneGain):
                    base.AVControllerUIClient.SetAudioLevel(RxBackChannelAudioSource.Microphone, localSettingViewModel.GainMicrophoneForHardware);
                    valuesToApply = (IOType.Input, localSettingViewModel.MicrophoneIndex, localSettingViewModel.MicrophoneGain, localSettingViewModel.GainMicrophoneForHardware, localSettingViewModel.MicrophoneMute);
                    break;
                case nameof(LocalSettingsViewModel.HeadphoneMute):
                    // A mute change resends the channel's index, level and hardware level with the
                    // new mute flag, so the audio update always carries the full channel state.
                    base.AVControllerUIClient.Mute(RxAnalogAudioOutputId.Headphone, localSettingViewModel.HeadphoneMute);
                    valuesToApply = (IOType.Output, localSettingViewModel.HeadphoneIndex, localSettingViewModel.HeadphoneVolume, localSettingViewModel.VolumeHeadphoneForHardware, localSettingViewModel.HeadphoneMute);
                    break;
                case nameof(LocalSettingsViewModel.LineOutMute):
                    base.AVControllerUIClient.Mute(RxAnalogAudioOutputId.LineOut, localSettingViewModel.LineOutMute);
                    valuesToApply = (IOType.Output, localSettingViewModel.LineOutIndex, localSettingViewModel.LineOutVolume, localSettingViewModel.VolumeLineOutForHardware, localSettingViewModel.LineOutMute);
                    break;
                case nameof(LocalSettingsViewModel.LineInMute):
                    base.AVControllerUIClient.Mute(RxBackChannelAudioSource.LineIn, localSettingViewModel.LineInMute);
                    valuesToApply = (IOType.Input, localSettingViewModel.LineInIndex, localSettingViewModel.LineInGain, localSettingViewModel.GainLineInForHardware, localSettingViewModel.LineInMute);
                    break;
                case nameof(LocalSettingsViewModel.MicrophoneMute):
                    base.AVControllerUIClient.Mute(RxBackChannelAudioSource.Microphone, localSettingViewModel.MicrophoneMute);
                    valuesToApply = (IOType.Input, localSettingViewModel.MicrophoneIndex, localSettingViewModel.MicrophoneGain, localSettingViewModel.GainMicrophoneForHardware, localSettingViewModel.MicrophoneMute);
                    break;
                case nameof(LocalSettingsViewModel.Monitor1Orientation):
                    base.AVControllerUIClient.SetOrientation(RxDisplayOutputId.Output1, localSettingViewModel.Monitor1Orientation);
                    break;
                case nameof(LocalSettingsViewModel.Monitor2Orientation):
                    base.AVControllerUIClient.SetOrientation(RxDisplayOutputId.Output2, localSettingViewModel.Monitor2Orientation);
                    break;
                case nameof(LocalSettingsViewModel.Monitor3Orientation):
                    base.AVControllerUIClient.SetOrientation(RxDisplayOutputId.Output3, localSettingViewModel.Monitor3Orientation);
                    break;
                case nameof(LocalSettingsViewModel.Monitor4Orientation):
                    base.AVControllerUIClient.SetOrientation(RxDisplayOutputId.Output4, localSettingViewModel.Monitor4Orientation);
                    break;
            }

            // A tuple still at its default counts as nothing to send; this is how the orientation
            // cases skip the audio update.
            if (valuesToApply.IoType != default(IOType) || valuesToApply.Index != 0 || valuesToApply.Value != 0 || valuesToApply.VolumeForHardware != 0 || valuesToApply.Mute)
            {
                this.CommonInformationController.RequestAudioValueUpdate((valuesToApply.IoType, valuesToApply.Index, valuesToApply.Value, valuesToApply.VolumeForHardware, valuesToApply.Mute));
            }

            // Each change restarts the one-shot delay, with no period. During a slider drag that
            // fires many changes, the save happens once, SaveLocalSettingsTimerInterval after the
            // last one.
            this.saveLocalSettingsTimer?.Change(SaveLocalSettingsTimerInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// On key release, Right or Up adds 1 to the scale value and Left or Down subtracts 1;
        /// other keys are ignored.
        /// </summary>
        private void OnHScaleKeyReleaseEvent(object sender, KeyReleaseEventArgs e)
        {
            Key keyPressed = e.Event.Key;

            HScale? hScale = sender as HScale;

            switch (keyPressed)
            {
                case Key.Right:
                case Key.Up:
                    hScale.Value += 1;
                    break;
                case Key.Left:
                case Key.Down:
                    hScale.Value -= 1;
                    break;
            }
        }

        /// <summary>
        /// HandleWindow exists only after the pane is realized, so the vertical double-arrow cursor
        /// for the divider is set here and guarded against null.
        /// </summary>
        private void OnVPanedMiddleWindowRealized(object sender, EventArgs e)
        {
            if (this.MainWindow_VPaned_MiddleWindow.HandleWindow != null)
            {
                this.MainWindow_VPaned_MiddleWindow.HandleWindow.Cursor = new Cursor(CursorType.SbVDoubleArrow);
            }
        }

        /// <summary>
        /// Runs only in ExtenderPointToPoint mode while the window is visible. It compares the
        /// transmitter's firmware revision from SpecialSnapshot.Item1 with this receiver's.
        /// </summary>
        private async Task ValidatePointToPointFirmwareVersionAsync()
        {
            // Request a firmware update if transmitter firmware version differs from TPM firmware version
            if (this.LatestCommonInformation.OperationalMode != OperationalMode.ExtenderPointToPoint || !this.IsVisible)
            {
                return;
            }

            // Check if transmitter firmware version matches TPM firmware version
            SecureUnitSnapshot? transmitter = this.SpecialSnapshot.Item1;
            // A snapshot, context or common information that is missing anywhere along the chain
            // is logged as an error and nothing else happens.
            if (transmitter?.Context?.CommonInformation != null)
            {
                if (transmitter.Context.CommonInformation.FirmwareRevision != this.LatestCommonInformation.FirmwareRevision)
                {
                    // Request a firmware update to avoid Rx with latest firmware to request content protection although TPM firmware version < latest firmware version
                    if (!this.p2pFirmwareVersionValidatedUuids.Contains(transmitter.Uuid))
                    {
                        // The UUID is recorded before awaiting, so a second call during the update
                        // sees it and does not request again for the same transmitter.
                        this.p2pFirmwareVersionValidatedUuids.Add(transmitter.Uuid);
                        await this.RequestFirmwareUpdateAsync();
                    }
                }
                else
                {
                    // Once the revisions match, the UUID is removed, so a later mismatch from that
                    // transmitter triggers a new request.
                    this.p2pFirmwareVersionValidatedUuids.Remove(transmitter.Uuid);
                }
            }
            else
            {
                Log.Error("[MainWindow] No transmitter information", nameof(this.ValidatePointToPointFirmwareVersionAsync), GetLineNumber());
            }
        }

        /// <summary>
        /// The user-name label is hidden first and shown again only at the end, for names other
        /// than the two service accounts. Domain users are shortened to their name fragment plus
        /// "@...", while the tooltip keeps the full name.
        /// </summary>
        internal void UpdateAuthenticationControls()
        {
            this.MainWindow_Label_UserName.Hide();
            var userName = this.loggedInUserName;
            this.MainWindow_Label_UserName.Text = userName.IsDomainUser() ? userName.UserNameFragment() + "@..." : userName;
            this.MainWindow_Label_UserName.TooltipText = userName;

            bool isAutoLogin = !this.LatestRxSettings.RemoteTransmitterSelectionOnly;
            // The condition reduces to isAutoLogin or AutoLoginUsername != userName, and is always
            // false for "ipsecvpnUser". Example: RemoteTransmitterSelectionOnly true and the user
            // equal to AutoLoginUsername gives false, so Logout is disabled.
            this.MainWindow_Button_Logout.Sensitive = (isAutoLogin || (!isAutoLogin && this.AutoLoginUsername != userName)) && userName != "ipsecvpnUser";

            // OperationalMode is VPN and username is "ipsecvpnUser"
            if (this.LatestCommonInformation.OperationalMode == OperationalMode.VPN && userName == "ipsecvpnUser")
            {
                // We are in login screen
                GtkHelper.SelectTab(this.MainWindow_Notebook_Middle, (int)MainNotebookIndex.Login);
                // With the tab strip hidden and the other pages hidden below, the login page is
                // the only page the user can reach.
                this.MainWindow_Notebook_Middle.ShowTabs = false;

                // Hide all other tabs
                this.MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Usb).Hide();
                this.MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Audio).Hide();
                this.MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Settings).Hide();

                // The logout button is relabelled as login, so in this VPN state the same button
                // serves for signing in.
                this.MainWindow_Button_Logout.Label = StringHelper.LoadString("VPN_Label_Login");
            }
            else if (userName != "ipsecvpnUser" && userName != "mtxp2pAdmin")
            {
                this.MainWindow_Label_UserName.Show();
            }
        }

        /// <summary>
        /// VPNLogin is enabled only with a non-blank secret and either a non-blank secret id or Crt
        /// or P12 authentication, which need no id. The show-secret toggle uses IsNullOrEmpty, so a
        /// secret of only spaces enables the toggle but not the login button.
        /// </summary>
        private void UpdateAuthenticationButtonState()
        {
            AuthenticationType currentAuthenticationType = GetEnumValueFromAuthenticationComboboxEntry(this.MainWindow_ComboBox_VPN_Authentication.ActiveText);
            this.MainWindow_Button_VPNLogin.Sensitive = !string.IsNullOrWhiteSpace(this.MainWindow_Entry_VPN_Secret.Text) &&
                                                   (!string.IsNullOrWhiteSpace(this.MainWindow_Entry_VPN_SecretId.Text) || currentAuthenticationType == AuthenticationType.Crt || currentAuthenticationType == AuthenticationType.P12);
            this.MainWindow_ToggleButton_ShowSecret.Sensitive = !string.IsNullOrEmpty(this.MainWindow_Entry_VPN_Secret.Text);
        }
    }
}
