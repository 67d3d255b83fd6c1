/*
 * Sets up the on-screen display's configuration controls for two setups: point-to-point and
 * network. It fills a cache of localized strings, builds drag-and-drop editors for the aggregation
 * and tiling tables, loads audio scales and drop lists from the local settings view model, and
 * connects signal handlers. Edits to the OSD invoke key combination are debounced: each checkbox
 * click stops a timer and refreshes the status controls on the main thread, and a valid
 * combination restarts the timer. The timer callback then clones the receiver settings and saves
 * the new combination on the main thread. InitializeCachedStrings must run before
 * InitControlsForNetworkMode, which reads its "ConnectButton" entry.
 */
using Solnerel.Types;
using Gtk;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solnerel.Rx
{
	/// <summary>
	/// OSD aggregation methods
	/// </summary>
	public partial class OSD : MainWindow
	{
		#region cached string initialization

		private void InitializeCachedStrings()
		{
			// The cache is emptied first so the method can run again without the Add calls meeting
			// keys that are already present.
			cachedOSDStrings.Clear();
			cachedOSDStrings.Add("NoVideo", StringHelper.LoadString("NoVideo"));
			cachedOSDStrings.Add("NoAudio", StringHelper.LoadString("NoAudio"));
			cachedOSDStrings.Add("AudioDisabled", StringHelper.LoadString("AudioDisabled"));
			cachedOSDStrings.Add("NotDetected", StringHelper.LoadString("NotDetected"));
			cachedOSDStrings.Add("Disconnected", StringHelper.LoadString("Disconnected"));
			cachedOSDStrings.Add("ReportedAs", StringHelper.LoadString("ReportedAs"));
			cachedOSDStrings.Add("AudioDetected", StringHelper.LoadString("AudioDetected"));
			cachedOSDStrings.Add("StreamCaptured", StringHelper.LoadString("StreamCaptured"));
			cachedOSDStrings.Add("StreamCapturedAudio", StringHelper.LoadString("StreamCapturedAudio"));
			cachedOSDStrings.Add("AudioConnected", StringHelper.LoadString("AudioConnected"));
			cachedOSDStrings.Add("AudioNotConnected", StringHelper.LoadString("AudioNotConnected"));

			cachedOSDStrings.Add("ConnectedStringFormat", StringHelper.LoadString("ConnectedStringFormat"));
			cachedOSDStrings.Add("NetworkInfo_Connected", StringHelper.LoadString("NetworkInfo_Connected"));
			cachedOSDStrings.Add("NetworkInfo_IPv4Address", StringHelper.LoadString("NetworkInfo_IPv4Address"));
			cachedOSDStrings.Add("NetworkInfo_Disconnected", StringHelper.LoadString("NetworkInfo_Disconnected"));
			cachedOSDStrings.Add("NetworkInfo_RJ45Active", StringHelper.LoadString("NetworkInfo_RJ45Active"));
			cachedOSDStrings.Add("NetworkInfo_SFPActive", StringHelper.LoadString("NetworkInfo_SFPActive"));
			cachedOSDStrings.Add("FixedEDID", StringHelper.LoadString("FixedEDID"));
			cachedOSDStrings.Add("DefaultValue", StringHelper.LoadString("DefaultValue"));
			cachedOSDStrings.Add("ClearContent", StringHelper.LoadString("ClearContent"));

			cachedOSDStrings.Add("Audio", StringHelper.LoadString("Audio"));
			// The key is a plain string, but the value comes from the enum overload of LoadString.
			cachedOSDStrings.Add("RxBackChannelAudioSource_Disabled", StringHelper.LoadString(RxBackChannelAudioSource.Disabled));

			// The firmware message is formatted once, here, so it shows the revision known at
			// cache time; when latestCommonInformation or its revision is null, the literal
			// "unknown version" is inserted.
			cachedOSDStrings.Add("FirmwareVersionMismatch", string.Format(StringHelper.LoadString("FirmwareVersionMismatchFormat"),
				latestCommonInformation?.FirmwareRevision ?? "unknown version"));
			cachedOSDStrings.Add("NoSourceAvailable", StringHelper.LoadString("NoSourceAvailable"));

			cachedOSDStrings.Add("InputsAndOutputsTitle", StringHelper.LoadString("InputsAndOutputsTitle"));
			cachedOSDStrings.Add("InputsTitle", StringHelper.LoadString("InputsTitle"));

			// The button label is chosen once, from the point-to-point flag as it stands at cache
			// time, and is later applied by InitControlsForNetworkMode.
			cachedOSDStrings.Add("ConnectButton", MainWindow.Receiver.IsPointToPointModeEnabled ? StringHelper.LoadString("OSD_Button_Connect_Switch") : StringHelper.LoadString("OSD_Button_Connect_Connect"));
            cachedOSDStrings.Add("NoSeamlessMouseWarning", StringHelper.LoadString("OSD_Label_NoSeamlessMouseWarning"));
        }

		#endregion

		/// <summary>
		/// Initialize the drag and drop settings
		/// </summary>
		private void InitAggregationDragDropMainWindow()
		{
			// The aggregation editor receives callbacks to fill and empty the audio drop lists and
			// a handler for clicks on a monitor button, which opens the tiling controls for that
			// port.
			dragDropMainWindowAggregation = new DragDropMainWindow(
				DragDropWMainWindowType.Aggregation,
				MainWindow.Receiver.ConnectionsController,
				OSD_Table_ConfigurationVideoAggregation,
				latestCommonInformation.DetailedDeviceType.VideoIOCount(),
				PopulateAudioCombobox,
				UnpopulateAudioCombobox,
				OSD_Label_NoSeamlessMouseWarningAggregation,
				OnButtonAggregationMonitorClicked);

			// The reset runs after the field is assigned, so it works on the editor just built.
			ResetAggregationTable();

			OSD_Button_ConfigureLayout.Show();
			OSD_Button_Apply.Show();
			OSD_Button_Cancel.Show();
		}

		/// <summary>
		/// Initialize the drag and drop settings
		/// </summary>
		private void InitTilingDragDropMainWindow()
		{
			// The tiling editor takes the same controller and port count as the aggregation one
			// but passes null for both audio callbacks and the monitor click handler.
			dragDropMainWindowTiling = new DragDropMainWindow(
				DragDropWMainWindowType.Tiling,
				MainWindow.Receiver.ConnectionsController,
				OSD_Table_ConfigurationTiling,
				latestCommonInformation.DetailedDeviceType.VideoIOCount(),
				null,
				null,
				OSD_Label_NoSeamlessMouseWarningTiling,
				null);

			ResetTilingTable();
		}

		/// <summary>
		/// Aggregation main monitor was clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void OnButtonAggregationMonitorClicked(object sender, EventArgs args)
		{
			var buttonMonitor = sender as Button;

			// The port index is the last character of the button name, so only single-digit ports
			// work: a name ending in "3" opens port 3. A null sender or a name ending in a
			// non-digit makes TryParse fail, and nothing happens.
			if (int.TryParse(buttonMonitor?.Name.Last().ToString(), out int portIndex))
            {
				ShowTilingControls(portIndex);
			}
		}

		/// <summary>
		/// Display a tiling section that has all the controls to configure the tiling of the input
		/// </summary>
		private void ShowTilingControls(int portIndex)
        {
			var streamedVideoInputContext = dragDropMainWindowAggregation.GetStreamedVideoInputContext(portIndex);

			// Tiling may be configured only when no aggregation exists yet or the stream is
			// already tiled; otherwise a warning asks the user to reset the aggregation first.
			if (dragDropMainWindowAggregation.IsAggregationEmpty || streamedVideoInputContext.IsTiled)
			{
				SetTilingTable(portIndex, streamedVideoInputContext);
			}
			else
			{
				// Cannot define that stream as tiled (1 input, many outputs), ask to reset the aggregation
				ShowMessage((MessageType.Warning, ButtonsType.Close,
							 StringHelper.LoadString("Tiling_Configuration_Title"),
							 StringHelper.LoadString("Tiling_Configuration_Description"),
							 null, HideNotificationWindow.None));
			}
		}

		private void OnItemIconviewSelectionChanged(object sender, EventArgs e)
		{
			UpdateSelectionDetails();
		}

		private void InitAudioControls()
		{
			if (!LatestCommonSettings.DisableAudio)
			{
				var comboboxes = OSD_Table_ConfigurationAudioAggregation.Children.Where(c => c is ComboBox);

				foreach (ComboBox comboBox in comboboxes)
				{
					var cell = comboBox.Cells.FirstOrDefault(c => c is CellRendererText) as CellRendererText;
					// Middle ellipsizing keeps both ends of long source names visible in the
					// narrow drop lists.
					cell.Ellipsize = Pango.EllipsizeMode.Middle;
				}

				OSD_Button_ResetHeadphone.Image = new Image(ResetVolumeToDefaultImage);
				OSD_Button_ResetMicrophone.Image = new Image(ResetVolumeToDefaultImage);
				OSD_Button_ResetLineIn.Image = new Image(ResetVolumeToDefaultImage);
				OSD_Button_ResetLineOut.Image = new Image(ResetVolumeToDefaultImage);

				// Headphone volume
				OSD_HScale_HeadphoneVolume.Adjustment.Lower = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneVolumeLowerHScaleLimit;
				OSD_HScale_HeadphoneVolume.Adjustment.Upper = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneVolumeUpperHScaleLimit;
				// The value is set after Lower and Upper so that GTK clamps it against the view
				// model's range rather than the scale's previous one; the same order is kept for
				// the three scales below.
				OSD_HScale_HeadphoneVolume.Value = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneVolume;
				// The mute button image is set from the stored mute flag, separately from the
				// scale value.
				ChangeImageMuteButton(MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.HeadphoneMute, OSD_Button_MuteHeadphone);

				// LineOut volume
				OSD_HScale_LineOutVolume.Adjustment.Lower = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineOutVolumeLowerHScaleLimit;
				OSD_HScale_LineOutVolume.Adjustment.Upper = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineOutVolumeUpperHScaleLimit;
				OSD_HScale_LineOutVolume.Value = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineOutVolume;
				ChangeImageMuteButton(MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineOutMute, OSD_Button_MuteLineOut);

				// Mic gain
				OSD_HScale_MicrophoneGain.Adjustment.Lower = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneGainLowerHScaleLimit;
				OSD_HScale_MicrophoneGain.Adjustment.Upper = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneGainUpperHScaleLimit;
				OSD_HScale_MicrophoneGain.Value = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneGain;
				ChangeImageMuteButton(MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.MicrophoneMute, OSD_Button_MuteMicrophone);

				// LineIn gain
				OSD_HScale_LineInGain.Adjustment.Lower = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineInGainLowerHScaleLimit;
				OSD_HScale_LineInGain.Adjustment.Upper = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineInGainUpperHScaleLimit;
				OSD_HScale_LineInGain.Value = MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineInGain;
				ChangeImageMuteButton(MainWindow.Receiver.OSDViewModel.LocalSettingsViewModel.LineInMute, OSD_Button_MuteLineIn);

				// connecting signals
				OSD_HScale_LineInGain.MotionNotifyEvent += HandleMotionNotifyEvent;
				// All four scales share one motion handler and, below, one value-changed handler,
				// which must tell the scales apart by sender.
				OSD_HScale_LineOutVolume.MotionNotifyEvent += HandleMotionNotifyEvent;
				OSD_HScale_MicrophoneGain.MotionNotifyEvent += HandleMotionNotifyEvent;
				OSD_HScale_HeadphoneVolume.MotionNotifyEvent += HandleMotionNotifyEvent;

				// Value handlers are connected only after the initial values are assigned, so
				// loading the stored settings does not trigger OnHScaleValueChanged.
				OSD_HScale_HeadphoneVolume.ValueChanged += OnHScaleValueChanged;
				OSD_HScale_LineOutVolume.ValueChanged += OnHScaleValueChanged;
				OSD_HScale_LineInGain.ValueChanged += OnHScaleValueChanged;
				OSD_HScale_MicrophoneGain.ValueChanged += OnHScaleValueChanged;
			}
			else
			{
				// With audio disabled, no audio signals are connected, and the whole audio
				// settings area is hidden.
				OSD_HBox_AudioSettings.Hide();
				OSD_HBox_AudioInputsInfoMicrophoneLineIn.Hide();
				OSD_HSeparator_AudioSettings.Hide();
			}
		}

		#region P2P mode & network mode

		/// <summary>
		/// Initialize controls in P2P mode
		/// </summary>
		private void InitControlsForPointToPointMode()
		{
			MainWindow.Receiver.TransmitterMonitor.P2PSnapshotOfTXOutOfSubnetChanged += OnP2PSnapshotOfTXOutOfSubnetChanged;

			// The drop lists are built before the handlers below are connected.
			BuildP2PDropLists();
			BuildTreeViewActiveKey();

			// setup markup to colorize the different options of the power recovery drop list
			var cell = new CellRendererText();
			// The added cell renders column 1 of the model built in BuildP2PDropLists as Pango
			// markup, that is, the label followed by the description.
			OSD_Combobox_PowerRecoveryPolicy.PackStart(cell, expand: true);
			OSD_Combobox_PowerRecoveryPolicy.AddAttribute(cell, "markup", 1);
			// Reacting to "popup-shown" lets OnComboboxPowerRecoveryPolicyPopupShownChanged switch
			// which cell is visible when the list opens and closes.
			OSD_Combobox_PowerRecoveryPolicy.AddNotification("popup-shown", OnComboboxPowerRecoveryPolicyPopupShownChanged);

			OSD_Checkbutton_EnableAudio.Clicked += OnEnableAudioButtonClicked;
			OSD_Button_EditRs232Settings.Clicked += OnButtonEditRs232SettingsClicked;
			OSD_Checkbutton_DisablePowerButton.Clicked += OnCheckbuttonDisablePowerButtonClicked;
			OSD_Combobox_PowerRecoveryPolicy.Changed += OnComboboxPowerRecoveryPolicyChanged;

			if (!LatestCommonSettings.DisableAudio)
			{
				// Audio source handlers are connected only when audio is enabled, matching the
				// drop lists that BuildP2PDropLists fills only in that case.
				OSD_Combobox_RxHeadphoneAudioSource.Changed += OnComboboxRxHeadphoneAudioSourceChanged;
				OSD_Combobox_RxLineOutAudioSource.Changed += OnComboboxRxLineOutAudioSourceChanged;
				OSD_Combobox_BackChannelAudioSource.Changed += OnComboboxBackChannelAudioSourceChanged;
			}

			OSD_Checkbutton_OSDKeyLeftAlt.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyLeftShift.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyLeftCtrl.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyLeftWin.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyRightAlt.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyRightShift.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyRightCtrl.Clicked += OnOSDSettingsIntChanged;
			OSD_Checkbutton_OSDKeyRightWin.Clicked += OnOSDSettingsIntChanged;
			// The timer is created stopped, with an infinite due time and period; only
			// UpdateOSDHotKeysControls starts it, once a valid combination is selected.
			saveHotKeysSettingsTimer = new System.Threading.Timer(SaveHotKeysSettingsTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			// The checkboxes start from the saved OSD invoke combination.
			SetOSDSettingsSectionFromHotKeys(latestReceiverSettings.HotKeys.OSDInvoke);
			OSD_Button_AttemptWakeup.Label = StringHelper.LoadString("WakeUpTransmitter_ButtonLabel");

			OSD_HBox_UserManagement.Hide();

			OSD_Image_TopRightIcon.Hide();
			OSD_HBox_TxSearch.Hide();
			OSD_Table_ConfigurationAudioAggregation.Hide();

			OSD_Label_Hotkeys.Text = StringHelper.LoadString("OSD_Label_Hotkeys_OSDAccess");
			OSD_Table_OSDAccess.Show();
			OSD_VBox_UsbHotkeys.Hide();

			OSD_Button_Disconnect.Hide();
			OSD_VBox_TxList.Hide();
			OSD_Button_Connect.Hide();
		}

		/// <summary>
		/// Build the different drop lists, based on the model for P2P setups.
		/// </summary>
		private void BuildP2PDropLists()
		{
			if (!LatestCommonSettings.DisableAudio)
			{
				var validAudioOutputSources = new List<AudioOutputSource>(Enum.GetValues(typeof(AudioOutputSource)) as AudioOutputSource[]);
				// Back-channel and transmitter line/S/PDIF sources are removed, so headphone and
				// line-out can choose only Disabled, the video inputs and the transmitter analog
				// input.
				validAudioOutputSources.RemoveAll(s => s == AudioOutputSource.RxAnalog || s == AudioOutputSource.TxInSoundIn || s == AudioOutputSource.TxInSoundInAEC || s == AudioOutputSource.TxInSPDIFIn || s == AudioOutputSource.TxInSPDIFSynchronisedIn || s == AudioOutputSource.TxInSPDIFAEC || s == AudioOutputSource.TxInSPDIFSynchronisedInAEC);

				// if only two outputs carry audio, the third and fourth video inputs are not offered in the drop lists
				if (latestCommonInformation?.OutputsInformation?.Where(c => c.AVSupport.HasFlag(AVCombination.Audio))?.Count() == 2)
				{
					// Remove returns false without error when the value is absent, so these calls
					// are harmless if the sources were already filtered.
					validAudioOutputSources.Remove(AudioOutputSource.TxInVideoInput3);
					validAudioOutputSources.Remove(AudioOutputSource.TxInVideoInput4);
				}

				var validRxBackChannelAudioSources = new List<RxBackChannelAudioSource>(Enum.GetValues(typeof(RxBackChannelAudioSource)) as RxBackChannelAudioSource[]);

				int optionIndex = 0;
				foreach (var audioOutputSource in validAudioOutputSources)
				{
					// The fallback text carries the position, so an unmapped source at position 5
					// would read "Unknown_AudioOutputSource_5".
					string controlText = $"Unknown_{nameof(AudioOutputSource)}_{optionIndex}";

					switch (audioOutputSource)
					{
						case AudioOutputSource.Disabled:
							controlText = StringHelper.LoadString("AudioOutputSource_Disabled");
							break;
						case AudioOutputSource.TxInVideoInput1:
							controlText = StringHelper.LoadString("VideoIn1");
							break;
						case AudioOutputSource.TxInVideoInput2:
							controlText = StringHelper.LoadString("VideoIn2");
							break;
						case AudioOutputSource.TxInVideoInput3:
							controlText = StringHelper.LoadString("VideoIn3");
							break;
						case AudioOutputSource.TxInVideoInput4:
							controlText = StringHelper.LoadString("VideoIn4");
							break;
						case AudioOutputSource.TxInAnalog:
							controlText = StringHelper.LoadString("LineIn");
							break;
						case AudioOutputSource.RxAnalog:
							controlText = StringHelper.LoadString("BackChannel");
							break;
					}

					// Both output drop lists receive the same entries in the same order, so one
					// position means the same source in either list.
					OSD_Combobox_RxHeadphoneAudioSource.AppendText(controlText);
					OSD_Combobox_RxLineOutAudioSource.AppendText(controlText);

					// The collection records the source behind each shown text, kept in drop-list
					// order.
					audioOutputSourceComboBoxItemCollection.Items.Add(
						new AudioOutputSourceComboBoxItemCollection.Item
						{
							AudioOutputSource = audioOutputSource,
							TextShown = controlText,
							Visible = true
						});

					++optionIndex;
				}

				optionIndex = 0;
				foreach (var backChannelAudioSource in validRxBackChannelAudioSources)
				{
					string controlText = $"Unknown_{nameof(RxBackChannelAudioSource)}_{optionIndex}";

					switch (backChannelAudioSource)
					{
						case RxBackChannelAudioSource.Disabled:
							controlText = StringHelper.LoadString("RxBackChannelAudioSource_Disabled");
							break;
						case RxBackChannelAudioSource.Microphone:
							controlText = StringHelper.LoadString("RxBackChannelAudioSource_Microphone");
							break;
						case RxBackChannelAudioSource.LineIn:
							controlText = StringHelper.LoadString("RxBackChannelAudioSource_LineIn");
							break;
						case RxBackChannelAudioSource.AutoDetect:
							controlText = StringHelper.LoadString("RxBackChannelAudioSource_AutoDetect");
							break;
					}

					OSD_Combobox_BackChannelAudioSource.AppendText(controlText);

					// Entries are appended in loop order, so optionIndex equals the row in the
					// back-channel drop list, and the dictionary maps a selected row back to its
					// source.
					backChannelAudioSourcesByIndex.Add(optionIndex, backChannelAudioSource);

					++optionIndex;
				}
			}

			var powerRecoveryPolicies = new List<PowerRecoveryPolicy>(Enum.GetValues(typeof(PowerRecoveryPolicy)) as PowerRecoveryPolicy[]);
			// Unknown is never offered to the user.
			powerRecoveryPolicies.RemoveAll(policy => policy == PowerRecoveryPolicy.Unknown);

			int index = 0;

			// Combobox's Model must be a ListStore, so I had to do the following trick
			var pprListStore = new ListStore(typeof(string), typeof(string));
			foreach (var powerRecoveryPolicy in powerRecoveryPolicies)
			{
				var labelPolicyText = StringHelper.LoadString(powerRecoveryPolicy);
				var descriptionPolicyText = StringHelper.LoadString(powerRecoveryPolicy, true);

				// The index follows the order of rows appended to the store, so a selected row
				// maps straight back to its policy.
				powerRecoveryPoliciesByIndex.Add(index, powerRecoveryPolicy);
				index++;
				
				// Column 0 holds the bare label for the closed drop list; column 1 holds the
				// label, a line break and the description for the open popup.
				pprListStore.AppendValues(labelPolicyText, $"{labelPolicyText}{Environment.NewLine} {descriptionPolicyText}");
			}

			// Assigning the model here, after all rows are appended, gives the drop list its full
			// set of entries at once.
			OSD_Combobox_PowerRecoveryPolicy.Model = pprListStore;	
		}

		private void OnComboboxPowerRecoveryPolicyPopupShownChanged(object sender, GLib.NotifyArgs e)
		{
			if (OSD_Combobox_PowerRecoveryPolicy.PopupShown)
			{
				// While the popup is open, only the cell with the description is shown; when it
				// closes, only the short label cell is shown, so the closed drop list stays one
				// line high.
				OSD_Combobox_PowerRecoveryPolicy.Cells[0].Visible = false;
				OSD_Combobox_PowerRecoveryPolicy.Cells[1].Visible = true;
			}
			else
			{
				OSD_Combobox_PowerRecoveryPolicy.Cells[0].Visible = true;
				OSD_Combobox_PowerRecoveryPolicy.Cells[1].Visible = false;
			}
		}

		/// <summary>
		/// Select the entry of an audio combobox: a pending selection for the audio type wins over the given value
		/// </summary>
		private void SetAudioCombobox(ComboBoxText comboBox, Enum enumValueToLoad, AggregateAudioType audioType)
		{
			// A pending selection is text queued for this audio type, and it takes priority over
			// the given enum value.
			bool hasPendingSelection = audioTypeToSelectionString.TryGetValue(audioType, out string pendingSelection);

			// An entry already chosen in the drop list is kept unless a pending selection exists.
			if (string.IsNullOrWhiteSpace(comboBox.ActiveText) || hasPendingSelection)
			{
				string textToSelect = hasPendingSelection ? pendingSelection : StringHelper.LoadString(enumValueToLoad, false);
				int position = TreeModelExtensions.GetIterPosition(comboBox.Model, textToSelect);

				// A position of -1 means the text is not in the model; nothing is selected, and
				// any pending selection stays queued for a later call.
				if (position != -1)
				{
					comboBox.Active = position;

					if (hasPendingSelection)
					{
						// The pending entry is removed only after it has been applied, so it is
						// used exactly once.
						audioTypeToSelectionString.Remove(audioType);
					}
				}
			}
		}

		private void InitControlsForNetworkMode()
		{
			MainWindow.Receiver.AutoLoginChanged += Receiver_AutoLoginChangedHandler;

			var genderNeutralUser = new Gdk.Pixbuf(Solnerel.Device.SharedResources.Images.GenderNeutralUser.AsSharedStream);
			if (genderNeutralUser != null)
			{
				// The user icon is scaled to 20 by 20 pixels with bilinear filtering.
				OSD_Image_TopRightIcon.Pixbuf = genderNeutralUser.ScaleSimple(20, 20, Gdk.InterpType.Bilinear);
			}

			OSD_Alignment_P2PInfoState.Hide();

            if (!LatestCommonSettings.DisableAudio)
			{
				OSD_Checkbutton_EnableAudio.Hide();

				OSD_HSeparator_AudioSettings.Hide();
				OSD_VSeparator_Audio.Hide();
				OSD_Table_AudioSourceSelectionSettings.Hide();

				InitAudioAggregation();
			}
			else
			{
				// Settings notebook pages are hidden by index; page 0 is dropped only when audio
				// is disabled.
				OSD_Notebook_Settings.GetNthPage(0).Hide();
			}

			OSD_Notebook_Settings.GetNthPage(4).Hide();
			OSD_Notebook_Settings.GetNthPage(6).Hide();

			OSD_VSeparator_Monitors.Hide();
			OSD_VBox_ConnectionSettingsForP2P.Hide();
			OSD_Table_FixedEdidSettingsForP2PAllButtons.Hide();
			OSD_Button_PointToPointTxReboot.Hide();
			OSD_Button_PointToPointRxReboot.Hide();

			OSD_Button_Connect.Show();
			OSD_Button_Disconnect.Show();
			OSD_HBox_UserManagement.Show();

			OSD_Button_Connect.Label = cachedOSDStrings["ConnectButton"];
			OSD_Label_Hotkeys.Text = StringHelper.LoadString("OSD_Label_Hotkeys_UsbHotkeys");
			OSD_Table_OSDAccess.Hide();
			OSD_VBox_UsbHotkeys.Show();
			OSD_Button_RefreshConnection.Hide();

			// Only quad device types show the complete USB hotkey table.
			if (latestCommonInformation.DetailedDeviceType.IsQuad())
			{
				OSD_Table_UsbHotkeysComplete.Show();
			}
			else
			{
				OSD_Table_UsbHotkeysComplete.Hide();
			}
		}

		private void SaveHotKeysSettingsTimerCallback(object state)
		{
			// During an internal update the callback returns without stopping the timer, so its
			// period fires it again after another interval.
			if (internalUpdate) return;

			// Stopping the timer first makes each debounced edit save once, even though the timer
			// was started with a repeating period.
			saveHotKeysSettingsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			// A System.Threading.Timer callback runs on a thread-pool thread, so reading the
			// checkboxes and updating widgets must be scheduled on the GTK main thread.
			UIManager.ScheduleOnMainThread(() =>
		{
			KeyCombination keyCombination = GetOSDInvokeFromOSDSettingsSection();

			// The combination is checked again because the checkboxes may have changed since the
			// timer was started.
			if (HotKeysHelper.IsValidKeyCombination(keyCombination))
			{
				// Changes go to a deep clone, so latestReceiverSettings is not altered when the
				// receiver rejects the new settings.
				var newSettings = latestReceiverSettings.DeepClone() as RxSettings;
				newSettings.HotKeys.OSDInvoke = keyCombination;

				var updateResult = MainWindow.Receiver.SetSettings(null, newSettings);
				if (!updateResult.Item1.IsSuccess)
				{
					MainWindow.Log.Error(updateResult.Item1, nameof(SaveHotKeysSettingsTimerCallback));
					var dialog = new MessageDialog(this, StringHelper.LoadString("KeyboardShortcuts_Title"), StringHelper.LoadString("KeyboardShortcuts_ApplyFailed_Description"), null, MessageType.Error, ButtonsType.Ok);
					dialog.Run(null, HideNotificationWindow.None);
				}

				// The status label and icon are reset whether the save succeeded or failed; a
				// failure is reported by the dialog above.
				OSD_Label_SetSettingsState.Text = StringHelper.LoadString("OSD_Label_SetSettingsState");
				OSD_Image_OSDHotKey.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-info", Gtk.IconSize.Menu);
			}
		});
		}

		private void Receiver_AutoLoginChangedHandler(object sender, AppAndDevice.EventArgs<AutoLoginChange> e)
		{
			UIManager.ScheduleOnMainThread(() =>
			{
				// Only a user change refreshes the authentication and language controls; other
				// auto-login changes are ignored.
				if (e.Value == AutoLoginChange.UserChanged)
				{
					UpdateAuthenticationControls();
					UpdateLanguageControls();
				}
			});
		}

		private void OnOSDSettingsIntChanged(object sender, EventArgs e)
		{
			// Each click stops the pending save, and UpdateOSDHotKeysControls restarts it when the
			// result is valid; three quick clicks therefore lead to a single save one interval
			// after the last valid one.
			saveHotKeysSettingsTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

			UIManager.ScheduleOnMainThread(() => { UpdateOSDHotKeysControls(); });
		}

		private void UpdateOSDHotKeysControls()
		{
			KeyCombination keyCombination = GetOSDInvokeFromOSDSettingsSection();
			string labelSetSettingsState = string.Empty;
			string labelLastKeyCombination = string.Empty;
			Gdk.Pixbuf pixbuf = null;

			if (HotKeysHelper.IsValidKeyCombination(keyCombination))
			{
				// The null-conditional call allows for the timer being absent, since it is created
				// only in InitControlsForPointToPointMode.
				saveHotKeysSettingsTimer?.Change(saveHotKeysSettingsTimerInterval, saveHotKeysSettingsTimerInterval);

				pixbuf = Gdk.Pixbuf.LoadFromResource("Solnerel.Rx.Images.embed_hourglass.png");
				labelSetSettingsState = StringHelper.LoadString("KeyboardShortcuts_Saving");
				labelLastKeyCombination = KeyTranslator.BuildString(keyCombination, KeyTranslator.KeyLength.LongVersion);
			}
			else
			{
				labelSetSettingsState = StringHelper.LoadString("KeyboardShortcuts_BadCombination");
				// For an invalid combination the saved one from latestReceiverSettings is shown,
				// and the timer stays stopped, so nothing is saved.
				labelLastKeyCombination = StringHelper.LoadString("KeyboardShortcuts_LastKeySaved") + Environment.NewLine
						+ KeyTranslator.BuildString(latestReceiverSettings.HotKeys.OSDInvoke, KeyTranslator.KeyLength.LongVersion);
				pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-error", Gtk.IconSize.Menu);
			}

			OSD_Label_SetSettingsState.Text = labelSetSettingsState;
			OSD_Label_LastKeyCombination.Text = labelLastKeyCombination;
			OSD_Image_OSDHotKey.Pixbuf = pixbuf;
		}
		#endregion
	}
}
