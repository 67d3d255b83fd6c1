/*
 * Sets up and synchronises the main window's mode-specific controls. Separate initialisers prepare
 * the layout for network mode, point-to-point mode, the audio sliders and a mass-storage list;
 * point-to-point setup fills the drop lists before applying settings and attaches its change
 * handlers afterwards. Two helpers move the on-screen hotkey between a KeyCombination and the key
 * list plus eight modifier checkbuttons, in opposite directions. Other helpers select a device row
 * or stream icon by id and toggle the two clear-cross images. The index dictionaries filled while
 * building the drop lists are what later map a combobox position back to an enum value.
 */
using AppAndDevice.Core.Extensions;
using Solnerel.Device.Core;
using Solnerel.Device.Interfaces.Core;
using Solnerel.Device.SharedResources;
using Solnerel.Device.SharedResources.Core;
using Solnerel.KeepAlive.Core;
using Solnerel.Rx.Models.Settings;
using Solnerel.Rx.Resources;
using Solnerel.Rx.ViewModels;
using Solnerel.Rx.Views.Helper;
using Solnerel.Rx.WebServiceHost.Models;
using Solnerel.ServiceInterface.Core;
using Solnerel.ServiceInterface.Core.DetailedDeviceInformation;
using Solnerel.Types;
using Gdk;
using Gtk;
using KVM.WebServiceModel.Core;
using KVMClient.Device.Core;
using KVMClient.Interfaces;
using NLog;
using ServiceStack;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using Key = Solnerel.Types.Key;
using Timer = System.Threading.Timer;
using UI = Gtk.Builder.ObjectAttribute;

namespace Solnerel.Rx
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Shows a KeyCombination in the widgets: selects and scrolls to its active key in the key
        /// list, then sets each of the eight modifier checkbuttons from its dead keys. It is the
        /// counterpart of GetMainWindowInvokeFromMainWindowSettingsSection.
        /// </summary>
        private void SetMainWindowSettingsSectionFromHotKeys(KeyCombination keyCombination)
        {
            // search the combobox list for the key which is displayed and enabled in combobox
            var keys = MainWindow_Treeview_ActiveKey.Model as ListStore;

            var valid = keys.GetIterFirst(out var iter);

            // The loop stops at the first row whose column 0 holds the active key, leaving iter on
            // that row for the selection below.
            for (; valid; valid = keys.IterNext(ref iter))
            {
                // Values that are not a Key become null and never match.
                var list = keys.GetValue(iter, 0) as Key?;

                if (list is Key key && key == keyCombination.ActiveKey)
                {
                    break;
                }
            }

            this.MainWindow_Treeview_ActiveKey.Selection.SelectIter(iter);
            MainWindow_Treeview_ActiveKey.ScrollToCell(keys.GetPath(iter), null, false, 0.0f, 0.0f);

            // set selection display to dead keys in hotkeys checkbuttons
            var leftControl = false;
            // Every flag starts false, so a checkbutton whose key is absent from DeadKeys is
            // cleared rather than left in its previous state.
            var leftAlt = false;
            var leftShift = false;
            var leftWindow = false;
            var rightControl = false;
            var rightAlt = false;
            var rightShift = false;
            var rightWindow = false;

            foreach (var deadKey in keyCombination.DeadKeys)
            {
                // Keys other than these eight modifiers are ignored and leave no checkbutton set.
                switch (deadKey)
                {
                    case Key.ControlLeft: leftControl = true; break;
                    case Key.ControlRight: rightControl = true; break;
                    case Key.AltLeft: leftAlt = true; break;
                    case Key.AltRight: rightAlt = true; break;
                    case Key.ShiftLeft: leftShift = true; break;
                    case Key.ShiftRight: rightShift = true; break;
                    case Key.WindowLeft: leftWindow = true; break;
                    case Key.WindowRight: rightWindow = true; break;
                }
            }

            this.MainWindow_Checkbutton_OSDKeyLeftCtrl.Active = leftControl;
            this.MainWindow_Checkbutton_OSDKeyLeftAlt.Active = leftAlt;
            this.MainWindow_Checkbutton_OSDKeyLeftShift.Active = leftShift;
            this.MainWindow_Checkbutton_OSDKeyLeftWin.Active = leftWindow;
            this.MainWindow_Checkbutton_OSDKeyRightCtrl.Active = rightControl;
            this.MainWindow_Checkbutton_OSDKeyRightAlt.Active = rightAlt;
            this.MainWindow_Checkbutton_OSDKeyRightShift.Active = rightShift;
            this.MainWindow_Checkbutton_OSDKeyRightWin.Active = rightWindow;
        }

        /// <summary>
        /// Reads the eight modifier checkbuttons and the selected key-list row back into a
        /// KeyCombination. For example, with left Ctrl and right Alt checked and key X selected, it
        /// returns KeyCombination(X, {ControlLeft, AltRight}).
        /// </summary>
        private KeyCombination GetMainWindowInvokeFromMainWindowSettingsSection()
        {
            // The set cannot hold a key twice, and each checkbutton adds at most one distinct key.
            var keys = new SortedSet<Key>(new KeyComparator());

            // Get dead keys for MainWindow settings
            if (this.MainWindow_Checkbutton_OSDKeyLeftCtrl.Active)
            {
                keys.Add(Key.ControlLeft);
            }

            if (this.MainWindow_Checkbutton_OSDKeyLeftAlt.Active)
            {
                keys.Add(Key.AltLeft);
            }

            if (this.MainWindow_Checkbutton_OSDKeyLeftShift.Active)
            {
                keys.Add(Key.ShiftLeft);
            }

            if (this.MainWindow_Checkbutton_OSDKeyLeftWin.Active)
            {
                keys.Add(Key.WindowLeft);
            }

            if (this.MainWindow_Checkbutton_OSDKeyRightCtrl.Active)
            {
                keys.Add(Key.ControlRight);
            }

            if (this.MainWindow_Checkbutton_OSDKeyRightAlt.Active)
            {
                keys.Add(Key.AltRight);
            }

            if (this.MainWindow_Checkbutton_OSDKeyRightShift.Active)
            {
                keys.Add(Key.ShiftRight);
            }

            if (this.MainWindow_Checkbutton_OSDKeyRightWin.Active)
            {
                keys.Add(Key.WindowRight);
            }

            // Stays 0 when no row is selected or the selected row's column 0 is not a Key.
            Key activeKey = 0;

            if (this.MainWindow_Treeview_ActiveKey.Selection.GetSelected(out var model, out var iter))
            {
                if (model.GetValue(iter, 0) is Key key)
                {
                    activeKey = key;
                }
            }

            // ToHashSet builds a plain HashSet, so the comparator's ordering is not carried into
            // the result.
            return new KeyCombination(activeKey, keys.ToHashSet());
        }

        /// <summary>
        /// Shows at most one of the two cross images: Prelight shows only the prelight image,
        /// Normal shows only the plain one, and Hide, like any other value, hides both.
        /// </summary>
        private void ChangeImageClearCrossVisibility(Image crossImage, Image prelightCrossImage, ImageClearCrossState imageClearCrossState)
        {
            var crossImageVisible = false;
            var prelightCrossImageVisible = false;

            switch (imageClearCrossState)
            {
                case ImageClearCrossState.Prelight:
                    crossImageVisible = false;
                    prelightCrossImageVisible = true;
                    break;

                case ImageClearCrossState.Normal:
                    crossImageVisible = true;
                    prelightCrossImageVisible = false;
                    break;

                case ImageClearCrossState.Hide:
                    break;
            }

            if (crossImageVisible)
            {
                crossImage.Show();
            }
            else
            {
                crossImage.Hide();
            }

            if (prelightCrossImageVisible)
            {
                prelightCrossImage.Show();
            }
            else
            {
                prelightCrossImage.Hide();
            }
        }

        /// <summary>
        /// Forces the power recovery combobox to redraw its current entry. It opens and closes the
        /// popup, then moves the active index to a different policy and back, so the same selection
        /// is assigned again.
        /// </summary>
        private void ForcePowerRecoveryRendering()
        {
            this.MainWindow_Combobox_PowerRecoveryPolicy.Popup();
            this.MainWindow_Combobox_PowerRecoveryPolicy.Popdown();
            // The flag is raised while the active index is changed by code and is cleared once the
            // original index is restored.
            this.internalUpdate = true;
            var showActive = this.MainWindow_Combobox_PowerRecoveryPolicy.Active;
            // Takes the first dictionary entry whose key differs from the current index. For
            // example, if policy 0 is active it switches to another key such as 1, then back to 0.
            // This needs at least two policies; with fewer, First throws.
            this.MainWindow_Combobox_PowerRecoveryPolicy.Active = this.PowerRecoveryPoliciesByIndex.First(prp => prp.Key != showActive).Key;
            this.MainWindow_Combobox_PowerRecoveryPolicy.Active = showActive;
            this.internalUpdate = false;
        }

        /// <summary>
        /// Moves the connection list's cursor to the row whose column 0 equals uuid. A blank uuid
        /// means the first row. An empty list sends focus to the search entry instead, and an
        /// unmatched uuid changes nothing.
        /// </summary>
        private void SelectConnectableItem(string uuid)
        {
            var model = this.MainWindow_Treeview_ConnectionList.Model;

            var treeModelIsEmpty = model.ItersCount() == 0;
            var treeModelContainsDevice = false;
            var iter = TreeIter.Zero;

            // treemodel is not empty?
            if (!treeModelIsEmpty)
            {
                // When uuid is blank, the first row found here is used directly and the walk below
                // is skipped.
                var valid = model.GetIterFirst(out iter);

                if (string.IsNullOrWhiteSpace(uuid))
                {
                    // no uuid provided: take the first item of the tree model
                    treeModelContainsDevice = true;
                    valid = false;
                }
                else
                {
                    do
                    {
                        if (model.GetValue(iter, 0) is string deviceInfo)
                        {
                            // Rows whose column 0 is not a string are skipped. The flag is still
                            // false for them, because the loop ends as soon as it becomes true.
                            treeModelContainsDevice = deviceInfo is not null && deviceInfo == uuid;
                        }
                        else
                        {
                            // Ignore impossible state
                        }

                        // Stops on a match, leaving iter on that row, or when IterNext runs past
                        // the last row. In the second case the flag stays false and nothing is
                        // selected.
                        valid = !treeModelContainsDevice && this.MainWindow_Treeview_ConnectionList.Model.IterNext(ref iter);
                    } while (valid);
                }
            }

            // no device in the list?
            if (treeModelIsEmpty && !this.MainWindow_Entry_Search.IsFocus)
            {
                // grab focus to search
                this.MainWindow_Entry_Search.GrabFocus();
            }
            else if (treeModelContainsDevice && !iter.Equals(TreeIter.Zero))
            {
                // select found item
                var path = model.GetPath(iter);

                // Moves the cursor to the row without choosing a column and without starting
                // editing.
                if (path is not null)
                {
                    this.MainWindow_Treeview_ConnectionList.SetCursor(path, null, false);
                }
            }
        }

        /// <summary>
        /// Selects the stream icon whose column 0 equals idToSelect in the filtered model, so paths
        /// match what the icon view shows. StreamId.Unused acts as a wildcard that picks the first
        /// visible item.
        /// </summary>
        private void SelectStreamIconviewInView(StreamId idToSelect)
        {
            // Do nothing if no stream id is given
            if (idToSelect == null)
            {
                // A null id leaves the selection and focus unchanged.
                return;
            }

            var model = this.MainWindow_Iconview_Streams.Model as TreeModelFilter;

            var valid = model.GetIterFirst(out var iter);
            var treeModelContainsStream = false;

            while (valid)
            {
                // With Unused the first visible item counts as a match; an empty filtered model
                // means no match at all.
                treeModelContainsStream = idToSelect == StreamId.Unused || (model.GetValue(iter, 0) is StreamId streamId && streamId == idToSelect);
                valid = !treeModelContainsStream && model.IterNext(ref iter);
            }

            // Focus goes to the stream search entry only when no stream was found and nothing is
            // selected. An item that was found is always selected.
            if (!treeModelContainsStream && !this.MainWindow_Iconview_Streams.SelectedItems.Any() && !this.MainWindow_Entry_SearchStreams.IsFocus)
            {
                // An existing selection is kept when the id is not found, and focus stays where it
                // is.
                this.MainWindow_Entry_SearchStreams.GrabFocus();
            }
            else if (treeModelContainsStream)
            {
                var path = model.GetPath(iter);
                this.MainWindow_Iconview_Streams.SelectPath(path);
                this.MainWindow_Iconview_Streams.SetCursor(path, null, false);
            }
        }

        /// <summary>
        /// Lays out the window for network mode. It shows connect, disconnect and user management,
        /// hides the point-to-point-only controls and several settings pages, and switches the
        /// hotkey section to USB hotkeys.
        /// </summary>
        private void InitializeControlsForNetworkMode()
        {
            // Try set pixbuf for top right icon; ignore if not available
            var icon = new Pixbuf(Images.GenderNeutralUser.AsSharedStream);

            if (icon is not null)
            {
                // Scales the icon to 20 by 20 pixels with bilinear interpolation.
                MainWindow_Image_TopRightIcon.Pixbuf = icon.ScaleSimple(20, 20, InterpType.Bilinear);
            }

            MainWindow_Label_P2PInfoState.Hide();

            // With audio enabled only the point-to-point audio widgets are hidden. With audio
            // disabled the whole first settings page is hidden instead.
            if (!LatestCommonSettings.DisableAudio)
            {
                MainWindow_Checkbutton_EnableAudio.Hide();
                MainWindow_HSeparator_AudioVolumesSettings.Hide();
                MainWindow_Grid_P2PAudio.Hide();
            }
            else
            {
                // Audio Configuration
                MainWindow_Notebook_Settings.GetNthPage(0).Hide();
            }

            // KbdMapping Configuration
            MainWindow_Notebook_Settings.GetNthPage(3).Hide();
            // USB2uC configuration
            MainWindow_Notebook_Settings.GetNthPage(5).Hide();
            // RF Remote Settings
            MainWindow_Notebook_Settings.GetNthPage(1).Hide();

            MainWindow_VSeparator_Monitors.Hide();
            MainWindow_VBox_ConnectionSettingsForP2P.Hide();
            MainWindow_Table_FixedEdidSettingsForP2PAllButtons.Hide();
            MainWindow_Button_PointToPointTxReboot.Hide();
            MainWindow_Button_PointToPointRxReboot.Hide();

            MainWindow_Button_Connect.Show();
            MainWindow_Button_Disconnect.Show();

            MainWindow_HBox_UserManagement.Show();
            // The label comes from the cached string table under the key ConnectButton.
            MainWindow_Button_Connect.Label = this.CachedMainWindowStrings["ConnectButton"];
            MainWindow_Label_Hotkeys.Text = StringHelper.LoadString("MainWindow_Label_Hotkeys_UsbHotkeys");
            MainWindow_Table_MainWindowAccess.Hide();
            MainWindow_HBox_OsdDisplay.Hide();
            MainWindow_VBox_UsbHotkeys.Show();

            MainWindow_Button_RefreshConnection.Hide();

            // Quad devices have four displays and thus profit from a separate complete ID assignment of the hotkeys...
            if (LatestCommonInformation.DetailedDeviceType.IsQuad())
            {
                // The complete hotkey table is shown only for quad devices and hidden otherwise,
                // so the result does not depend on its earlier state.
                MainWindow_Table_UsbHotkeysComplete.Show();
            }
            else
            {
                MainWindow_Table_UsbHotkeysComplete.Hide();
            }
        }

        /// <summary>
        /// Fills the point-to-point drop lists. When audio is enabled it fills the headphone,
        /// line-out and back-channel source comboboxes and records their entries. It always fills
        /// the power recovery policy model, skipping Invalid.
        /// </summary>
        private void BuildP2PDropLists()
        {
            // overall audio selection list
            if (!LatestCommonSettings.DisableAudio)
            {
                // We don't expose all the variants of the model slots yet
                List<AudioOutputSource> audioOutputSources = new(((AudioOutputSource[])Enum.GetValues(typeof(AudioOutputSource))).Where(s => s != AudioOutputSource.AudioModelSlot1 && s != AudioOutputSource.AudioModelSlot2 && s != AudioOutputSource.AudioModelSlot3 && s != AudioOutputSource.AudioModelSlot4 && s != AudioOutputSource.AudioModelSlot5 && s != AudioOutputSource.AudioModelSlot6 && s != AudioOutputSource.BackChannel));

                // Dual variants way of working does not provide audio on outputs three and four at all
                if (LatestCommonInformation.DetailedDeviceType.IsDual())
                {
                    // Remove returns false if the value is absent; the result is discarded.
                    _ = audioOutputSources.Remove(AudioOutputSource.MainVideoIn3);
                    _ = audioOutputSources.Remove(AudioOutputSource.MainVideoIn4);
                }

                var audioSourceIndex = 0;

                foreach (var source in audioOutputSources)
                {
                    // The fallback text uses the position in the filtered list, not the enum
                    // value. For example, an unnamed third entry would read
                    // Unknown_AudioOutputSource_2.
                    var text = $"Unknown_{nameof(AudioOutputSource)}_{audioSourceIndex}";

                    switch (source)
                    {
                        case AudioOutputSource.Disabled:
                            text = StringHelper.LoadString("AudioOutputSource_Disabled");
                            break;
                        case AudioOutputSource.MainVideoIn1:
                            text = StringHelper.LoadString("VideoIn1");
                            break;
                        case AudioOutputSource.MainVideoIn2:
                            text = StringHelper.LoadString("VideoIn2");
                            break;
                        case AudioOutputSource.MainVideoIn3:
                            text = StringHelper.LoadString("VideoIn3");
                            break;
                        case AudioOutputSource.MainVideoIn4:
                            text = StringHelper.LoadString("VideoIn4");
                            break;
                        case AudioOutputSource.LineIn:
                            text = StringHelper.LoadString("LineIn");
                            break;
                        case AudioOutputSource.BackChannel:
                            text = StringHelper.LoadString("BackChannel");
                            break;
                    }

                    // Both comboboxes and the item collection receive each source in the same
                    // order, so one position refers to the same source in all three.
                    this.MainWindow_Combobox_RxHeadphoneAudioSource.AppendText(text);
                    this.MainWindow_Combobox_RxLineOutAudioSource.AppendText(text);

                    this.AudioOutputSourceComboBoxItems.Items.Add(new AudioOutputSourceComboBoxItemCollection.Item()
                    {
                        AudioOutputSource = source,
                        TextShown = text,
                        Visible = true
                    });

                    audioSourceIndex++;
                }

                var rxBackChannelAudioSourceIndex = 0;

                foreach (var source in (RxBackChannelAudioSource[])Enum.GetValues(typeof(RxBackChannelAudioSource)))
                {
                    // Unlike the list above, the fallback text here shows the enum value itself.
                    var text = source switch
                    {
                        RxBackChannelAudioSource.Disabled => StringHelper.LoadString("RxBackChannelAudioSource_Disabled"),
                        RxBackChannelAudioSource.Microphone => StringHelper.LoadString("RxBackChannelAudioSource_Microphone"),
                        RxBackChannelAudioSource.LineIn => StringHelper.LoadString("RxBackChannelAudioSource_LineIn"),
                        RxBackChannelAudioSource.AutoDetect => StringHelper.LoadString("RxBackChannelAudioSource_AutoDetect"),
                        _ => $"Unknown_{nameof(RxBackChannelAudioSource)}_{source}",
                    };

                    this.MainWindow_Combobox_BackChannelAudioSource.AppendText(text);

                    // Maps each combobox position to its enum value. Every value is added, so
                    // positions run from 0 with no gaps.
                    this.BackChannelAudioSourcesByIndex.Add(rxBackChannelAudioSourceIndex, source);
                    rxBackChannelAudioSourceIndex++;
                }
            }

            // power recovery policies list
            var ccIndex = 0;
            var liststore = new ListStore(typeof(string), typeof(string));

            foreach (var pp in (PowerRecoveryPolicy[])Enum.GetValues(typeof(PowerRecoveryPolicy)))
            {
                // Invalid is never offered. ccIndex counts only the added entries, so dictionary
                // keys run 0, 1, 2 and match the list store rows.
                if (pp != PowerRecoveryPolicy.Invalid)
                {
                    var compactPowerPolicyDescription = StringHelper.LoadString(pp);
                    var fullPowerPolicyDescription = StringHelper.LoadString(pp, true);
                    this.PowerRecoveryPoliciesByIndex.Add(ccIndex, pp);
                    // Column 0 holds the compact text. Column 1 holds the compact text, a newline,
                    // a space and the full text, and the combobox renders column 1 as markup.
                    _ = liststore.AppendValues(compactPowerPolicyDescription, compactPowerPolicyDescription + Environment.NewLine + " " + fullPowerPolicyDescription);
                    ccIndex++;
                }
            }

            this.MainWindow_Combobox_PowerRecoveryPolicy.Model = liststore;
        }

        /// <summary>
        /// Initialize the controls for the point to point mode
        /// </summary>
        private void InitializeControlsForPointToPointMode()
        {
            // Lists and the active-key view are built first so the combobox models exist before
            // settings are applied.
            this.BuildP2PDropLists();
            this.BuildTreeViewActiveKey();

            var cell = new CellRendererText();
            this.MainWindow_Combobox_PowerRecoveryPolicy.PackStart(cell, false);
            // Renders column 1 of the power recovery model as Pango markup, giving the two-line
            // text built in BuildP2PDropLists.
            this.MainWindow_Combobox_PowerRecoveryPolicy.AddAttribute(cell, "markup", 1);
            this.MainWindow_Combobox_PowerRecoveryPolicy.AddNotification("popup-shown", OnComboboxPowerRecoveryPolicyPopupShownChanged);

            // Settings are applied before the Changed and Clicked handlers below are attached, so
            // values set here cannot reach those handlers.
            this.UpdateUIFromSettings();

            this.MainWindow_Checkbutton_EnableAudio.Clicked += this.OnEnableAudioButtonClicked;
            this.MainWindow_Button_EditRs232Settings.Clicked += this.OnButtonEditRs232SettingsClicked;
            this.MainWindow_Checkbutton_DisablePowerButton.Clicked += this.OnCheckbuttonDisablePowerButtonClicked;

            this.MainWindow_Combobox_PowerRecoveryPolicy.Changed += this.OnComboboxPowerRecoveryPolicyChanged;

            // Audio handlers are attached only when audio is enabled, the same condition under
            // which BuildP2PDropLists filled these comboboxes.
            if (!LatestCommonSettings.DisableAudio)
            {
                this.MainWindow_Combobox_RxHeadphoneAudioSource.Changed += this.OnComboboxRxHeadphoneAudioSourceChanged;
                this.MainWindow_Combobox_RxLineOutAudioSource.Changed += this.OnComboboxRxLineOutAudioSourceChanged;
                this.MainWindow_Combobox_BackChannelAudioSource.Changed += this.OnComboboxBackChannelAudioSourceChanged;
            }

            // All eight modifier checkbuttons share one handler.
            this.MainWindow_Checkbutton_OSDKeyLeftAlt.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyLeftShift.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyLeftCtrl.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyLeftWin.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyRightAlt.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyRightShift.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyRightCtrl.Clicked += this.OnMainWindowSettingsIntChanged;
            this.MainWindow_Checkbutton_OSDKeyRightWin.Clicked += this.OnMainWindowSettingsIntChanged;

            // Created stopped: infinite due time and period mean the callback runs only after the
            // timer is changed.
            this.saveHotKeysSettingsTimer = new Timer(this.SaveHotKeysSettingsTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

            // Runs after the timer exists and the handlers are attached. In GTK, changing a toggle
            // button's Active state emits Clicked, so this can run the shared handler.
            this.SetMainWindowSettingsSectionFromHotKeys(this.LatestRxSettings.HotKeys.OSDInvoke);

            MainWindow_Button_AttemptWakeup.Label = StringHelper.LoadString("WakeUpTransmitter_ButtonLabel");

            MainWindow_HBox_UserManagement.Hide();
            MainWindow_Image_TopRightIcon.Hide();
            MainWindow_HBox_TxSearch.Hide();
            MainWindow_HBox_OsdDisplay.Show();
            MainWindow_Label_Hotkeys.Text = StringHelper.LoadString("MainWindow_Label_Hotkeys_OSDAccess");
            MainWindow_Table_MainWindowAccess.Show();
            MainWindow_VBox_UsbHotkeys.Hide();

            MainWindow_HBox_OsdVisibilityErrorMessage.Hide();
            MainWindow_Button_Disconnect.Hide();
            MainWindow_VBox_TxList.Hide();
            MainWindow_Button_Logout.Hide();
            MainWindow_Button_Connect.Hide();

            // Hide some options for dual devices
            if (LatestCommonInformation.DetailedDeviceType.IsDual())
            {
                MainWindow_Checkbutton_OsdVisibilityDisplay3.Hide();
                MainWindow_Checkbutton_OsdVisibilityDisplay4.Hide();
            }
        }

        /// <summary>
        /// When audio is enabled, prepares the four audio sliders: reset button images, ranges,
        /// current values, mute images and event handlers. When audio is disabled, hides the audio
        /// boxes instead.
        /// </summary>
        private void InitializeAudioControls()
        {
            if (!LatestCommonSettings.DisableAudio)
            {
                // Each button gets its own Image widget, because one GTK widget cannot have two
                // parents.
                this.MainWindow_Button_ResetHeadphone.Image = new Image(this.ResetVolumeToDefaultImage);
                this.MainWindow_Button_ResetMicrophone.Image = new Image(this.ResetVolumeToDefaultImage);
                this.MainWindow_Button_ResetLineIn.Image = new Image(this.ResetVolumeToDefaultImage);
                this.MainWindow_Button_ResetLineOut.Image = new Image(this.ResetVolumeToDefaultImage);

                // set limits for gtk scales
                this.MainWindow_HScale_HeadphoneVolume.Adjustment.Lower = this.mainWindowViewModel.LocalSettingsViewModel.HeadphoneVolumeLowerHScaleLimit;
                this.MainWindow_HScale_HeadphoneVolume.Adjustment.Upper = this.mainWindowViewModel.LocalSettingsViewModel.HeadphoneVolumeUpperHScaleLimit;
                this.MainWindow_HScale_HeadphoneVolume.Value = this.mainWindowViewModel.LocalSettingsViewModel.HeadphoneVolume;
                this.ChangeImageMuteButton(this.mainWindowViewModel.LocalSettingsViewModel.HeadphoneMute, this.MainWindow_Button_MuteHeadphone);

                this.MainWindow_HScale_LineOutVolume.Adjustment.Lower = this.mainWindowViewModel.LocalSettingsViewModel.LineOutVolumeLowerHScaleLimit;
                this.MainWindow_HScale_LineOutVolume.Adjustment.Upper = this.mainWindowViewModel.LocalSettingsViewModel.LineOutVolumeUpperHScaleLimit;
                this.MainWindow_HScale_LineOutVolume.Value = this.mainWindowViewModel.LocalSettingsViewModel.LineOutVolume;
                this.ChangeImageMuteButton(this.mainWindowViewModel.LocalSettingsViewModel.LineOutMute, this.MainWindow_Button_MuteLineOut);

                this.MainWindow_HScale_MicrophoneGain.Adjustment.Lower = this.mainWindowViewModel.LocalSettingsViewModel.MicrophoneGainLowerHScaleLimit;
                this.MainWindow_HScale_MicrophoneGain.Adjustment.Upper = this.mainWindowViewModel.LocalSettingsViewModel.MicrophoneGainUpperHScaleLimit;
                this.MainWindow_HScale_MicrophoneGain.Value = this.mainWindowViewModel.LocalSettingsViewModel.MicrophoneGain;
                this.ChangeImageMuteButton(this.mainWindowViewModel.LocalSettingsViewModel.MicrophoneMute, this.MainWindow_Button_MuteMicrophone);

                this.MainWindow_HScale_LineInGain.Adjustment.Lower = this.mainWindowViewModel.LocalSettingsViewModel.LineInGainLowerHScaleLimit;
                this.MainWindow_HScale_LineInGain.Adjustment.Upper = this.mainWindowViewModel.LocalSettingsViewModel.LineInGainUpperHScaleLimit;
                this.MainWindow_HScale_LineInGain.Value = this.mainWindowViewModel.LocalSettingsViewModel.LineInGain;
                this.ChangeImageMuteButton(this.mainWindowViewModel.LocalSettingsViewModel.LineInMute, this.MainWindow_Button_MuteLineIn);

                // The motion handler is shared by the four sliders and the layout preview icon
                // view.
                this.MainWindow_HScale_LineInGain.MotionNotifyEvent += this.HandleMotionNotifyEvent;
                this.MainWindow_HScale_LineOutVolume.MotionNotifyEvent += this.HandleMotionNotifyEvent;
                this.MainWindow_HScale_MicrophoneGain.MotionNotifyEvent += this.HandleMotionNotifyEvent;
                this.MainWindow_HScale_HeadphoneVolume.MotionNotifyEvent += this.HandleMotionNotifyEvent;
                this.MainWindow_IconView_PhysicalLayoutPreview.MotionNotifyEvent += this.HandleMotionNotifyEvent;

                // ValueChanged is attached after the initial values are set, so setting them does
                // not run this handler.
                this.MainWindow_HScale_HeadphoneVolume.ValueChanged += this.OnHScaleValueChanged;
                this.MainWindow_HScale_LineOutVolume.ValueChanged += this.OnHScaleValueChanged;
                this.MainWindow_HScale_LineInGain.ValueChanged += this.OnHScaleValueChanged;
                this.MainWindow_HScale_MicrophoneGain.ValueChanged += this.OnHScaleValueChanged;

                this.MainWindow_HScale_HeadphoneVolume.KeyReleaseEvent += this.OnHScaleKeyReleaseEvent;
                this.MainWindow_HScale_LineOutVolume.KeyReleaseEvent += this.OnHScaleKeyReleaseEvent;
                this.MainWindow_HScale_MicrophoneGain.KeyReleaseEvent += this.OnHScaleKeyReleaseEvent;
                this.MainWindow_HScale_LineInGain.KeyReleaseEvent += this.OnHScaleKeyReleaseEvent;
            }
            else
            {
                this.MainWindow_HBox_AudioVolumesSettings.Hide();
                this.MainWindow_HBox_AudioInputsInfoMicrophoneLineIn.Hide();
                this.MainWindow_HSeparator_AudioVolumesSettings.Hide();
            }
        }

        /// <summary>
        /// Sets up a tree view as a single-selection list of USB devices. A null view is ignored.
        /// </summary>
        private void InitializeTreeviewWithMassStorage(TreeView treeView)
        {
            if (treeView is null)
            {
                return;
            }

            // Text is left aligned and cut with an ellipsis at the end; the width is 40 characters
            // plus OffSetColWidth.
            var renderer = new CellRendererText()
            {
                Alignment = Pango.Alignment.Left,
                Ellipsize = Pango.EllipsizeMode.End,
                WidthChars = 40 + OffSetColWidth
            };

            // The single model column holds the device object itself, and RenderUsbName turns it
            // into the text shown.
            var model = new ListStore(typeof(Solnerel.Types.USBDeviceInfo));
            treeView.Model = model;
            treeView.Selection.Changed += this.OnTreeViewUsbSelectionChanged;
            treeView.Selection.Mode = SelectionMode.Single;

            var col = new TreeViewColumn()
            {
                Alignment = 0.5f,
                Title = StringHelper.LoadString("MassStorage_ListTitle")
            };

            col.PackStart(renderer, false);
            col.SetCellDataFunc(renderer, this.RenderUsbName);
            _ = treeView.AppendColumn(col);
        }
    }
}
