/*
 * Handles events for the receiver's main window: it refreshes controls when the base window
 * reports new device information or settings, and it turns button clicks into device, USB, VPN and
 * transmitter requests. Change handlers run the base handler first and then redraw. Work that may
 * arrive off the GTK thread, or that runs long, is passed back through
 * UIManager.ScheduleOnMainThread or started with FireAndForgetSafeAsync. Fields shared between
 * methods include documentRetrievalDialog and treeView, which exist only while a log or audit
 * dialog is open, and mainWindowViewModel, which is created by the first common-settings change
 * and read by the slider and monitor code after that. The internalUpdate flag makes check-button
 * handlers ignore changes made by code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using GLib;
using Gtk;
using KVM.Types;
using KVMClient;
using KVMClient.Device;
using Utilities.Device;
using AppAndDevice;
using Solnerel.KeepAlive.Interfaces;
using KVM.Device.TransmitterMatrixSwitchers.Types.ApplicationControl;
using KVM.Device.TransmitterMatrixSwitchers.Types.Network;
using VitalSignsWriter.ElasticSearch;

namespace Solnerel.Rx
{
	public partial class MainWindow : BaseWindow
	{
		#region Utils

		/// <summary>
		/// Open a dialog and asks for the user to select a specific USB device where the documents will be gathered.
		/// After the document retrieval process has completed, the USB device will be remounted in USB mass storage mode.
		/// </summary>
		/// <param name="forceUsbType">The type of document to retrieve.</param>
		private void PrepareToGetDocuments(ForceUsbType forceUsbType)
		{
			// None has nothing to fetch, and VPN import is sent by OnVpnImportClicked with a
			// device already chosen, so neither opens this dialog.
			if (forceUsbType == ForceUsbType.None || forceUsbType == ForceUsbType.ImportVpnConfiguration)
				return;

			ScrolledWindow scrolledWindow = new ScrolledWindow()
			{
				ShadowType = ShadowType.In,
				HscrollbarPolicy = PolicyType.Never
			};
			// Kept in a field so that USB changes and language changes can refill the list while
			// the modal dialog is running.
			treeView = new TreeView();
			InitializeTreeviewWithMassStorage(treeView);
			scrolledWindow.Add(treeView);

			// Both log types share one title; any other value gets an empty title.
			string dialogTitle = forceUsbType switch
			{
				ForceUsbType.GetPrivateLogs => StringHelper.LoadString("GetLogs_DialogTitle"),
				ForceUsbType.GetPublicLogs => StringHelper.LoadString("GetLogs_DialogTitle"),
				ForceUsbType.GetAudits => StringHelper.LoadString("GetAudits_DialogTitle"),
				_ => String.Empty,
			};

			// The last argument is the tree view added to the scrolled window just above.
			documentRetrievalDialog = new MessageAndWidgetDialog(this,
				dialogTitle,
				String.Empty,
				scrolledWindow,
				ButtonsType.OkCancel,
				scrolledWindow.Children.First());

			// The list is filled before Run, because Run blocks until the user closes the dialog.
			UpdateUsbListStoreAndMessage(treeView?.Model as ListStore, documentRetrievalDialog);
			// OK with no mass-storage device chosen sends nothing; massStorageSelection must
			// already hold the user's pick.
			if (documentRetrievalDialog.Run() == (int)ResponseType.Ok && massStorageSelection != null)
			{
				// Starts the busy animation on the Logs or Audits button; the matching call with
				// start set to false stops it.
				UpdateButtonAnimation(forceUsbType, true);
				// Copies every field of the selection into a new USBDeviceInfo and asks for the
				// device to be forced to the on-screen display for this document type.
				usbClient.RequestForceUsbToOSD(new USBDeviceInfo(
					massStorageSelection.BusID,
					massStorageSelection.SerialNumber,
					massStorageSelection.VendorName,
					massStorageSelection.ProductName,
					massStorageSelection.DeviceID,
					massStorageSelection.Type,
					massStorageSelection.Class), forceUsbType, true);
			}
			// A null dialog tells RxInformationChangedProgressHandler that no dialog is open, so
			// later USB changes go to the VPN list.
			documentRetrievalDialog = null;

			treeView?.Dispose();
		}

		/// <summary>
		/// Both log types map to the Logs button and GetAudits maps to the Audits button; any other
		/// type leaves both buttons alone.
		/// </summary>
		private void UpdateButtonAnimation(ForceUsbType forceUsbType, bool start = true)
		{
			if (forceUsbType == ForceUsbType.GetPrivateLogs || forceUsbType == ForceUsbType.GetPublicLogs)
			{
				if (start)
					GtkHelper.StartAnimation(MainWindow_Button_Logs);
				else
					GtkHelper.StopAnimation(MainWindow_Button_Logs);
			}
			else if (forceUsbType == ForceUsbType.GetAudits)
			{
				if (start)
					GtkHelper.StartAnimation(MainWindow_Button_Audits);
				else
					GtkHelper.StopAnimation(MainWindow_Button_Audits);
			}
		}

		/// <summary>
		/// Select the Streams tab along with the proper UI interactivity setup.
		/// </summary>
		private void SelectStreamTab()
		{
			// Marshalled to the GTK thread; the tab switch and the OSD are skipped while the
			// Streams box is hidden.
			UIManager.ScheduleOnMainThread(() =>
			{
				if (MainWindow_VBox_Streams.Visible)
				{
					GtkHelper.SelectTab(MainWindow_Notebook_Middle, (int)MainNotebookIndex.Streams);
					AVControllerUIClient.ShowOSD();
				}
			});
		}

		#endregion

		#region BaseWindow overrides

		protected override void OnShown(object sender, EventArgs e)
		{
			base.OnShown(sender, e);
			// Controls are built only once the window is shown; the language is signalled
			// afterwards so the new controls get their strings.
			InitializeControls();
			LanguageHelper.Instance.SignalCurrentLanguage();
		}

		protected override void OnDestroyed()
		{
			// Removes the subscriptions made for the controls, so no handler runs against a
			// destroyed window.
			DetachControllersHandlers(ControllersByTypeName);
			// The view model exists only if common settings have arrived, which is why it is
			// checked for null.
			if (mainWindowViewModel != null)
				mainWindowViewModel.LocalSettingsViewModel.PropertyChanged -= LocalSettingsPropertyChangedHandler;

			MainWindow_Notebook_Middle.SwitchPage -= OnMainNotebookSwitchPage;
			MainWindow_Notebook_Settings.SwitchPage -= OnSettingsNotebookSwitchPage;

			MainWindow_HScale_HeadphoneVolume.KeyReleaseEvent -= OnHScaleKeyReleaseEvent;
			MainWindow_HScale_LineOutVolume.KeyReleaseEvent -= OnHScaleKeyReleaseEvent;
			MainWindow_HScale_MicrophoneGain.KeyReleaseEvent -= OnHScaleKeyReleaseEvent;
			MainWindow_HScale_LineInGain.KeyReleaseEvent -= OnHScaleKeyReleaseEvent;

			MainWindow_HScale_LineInGain.MotionNotifyEvent -= HandleMotionNotifyEvent;
			MainWindow_HScale_LineOutVolume.MotionNotifyEvent -= HandleMotionNotifyEvent;
			MainWindow_HScale_MicrophoneGain.MotionNotifyEvent -= HandleMotionNotifyEvent;
			MainWindow_HScale_HeadphoneVolume.MotionNotifyEvent -= HandleMotionNotifyEvent;
			MainWindow_IconView_PhysicalLayoutPreview.MotionNotifyEvent -= HandleMotionNotifyEvent;
			MainWindow_HScale_HeadphoneVolume.ValueChanged -= OnHScaleValueChanged;
			MainWindow_HScale_LineOutVolume.ValueChanged -= OnHScaleValueChanged;
			MainWindow_HScale_LineInGain.ValueChanged -= OnHScaleValueChanged;
			MainWindow_HScale_MicrophoneGain.ValueChanged -= OnHScaleValueChanged;

			MainWindow_IconView_AggregationSelection.SelectionChanged -= OnItemIconviewSelectionChanged;
			MainWindow_IconView_AggregationSelection.MotionNotifyEvent -= HandleMotionNotifyEvent;

			base.OnDestroyed();
		}

		protected override void CommonInformationChangedProgressHandler(CommonInformation e)
		{
			// Both flags are taken before the base handler runs, because the code after it reads
			// LatestCommonInformation as the new state.
			bool isAVCapabilityChanged = (e.OutputsInformation != LatestCommonInformation.OutputsInformation);
			bool isOperationalModeChanged = e.OperationalMode != LatestCommonInformation.OperationalMode;
			base.CommonInformationChangedProgressHandler(e);

			UpdateReceiverInputsAndOutputsControls();

			UpdateEthernetInformations(e.EthernetInterfaces, UnitURN.Extio3Rx);
			if (isOperationalModeChanged)
			{
				// Any mode other than PointToPoint gets the network-mode controls.
				if (LatestCommonInformation.OperationalMode != OperationalMode.PointToPoint)
					InitializeControlsForNetworkMode();
				else
					InitializeControlsForPointToPointMode();
				UpdateTopRightControlsAndTooltip(false);
			}
			if (isAVCapabilityChanged)
			{
				// The orientations are in monitor order 1 to 4. This path reads
				// mainWindowViewModel, so it expects common settings to have arrived already.
				MonitorOrientation[] monitorOrientations =
				{
					mainWindowViewModel.LocalSettingsViewModel.Monitor1Orientation,
					mainWindowViewModel.LocalSettingsViewModel.Monitor2Orientation,
					mainWindowViewModel.LocalSettingsViewModel.Monitor3Orientation,
					mainWindowViewModel.LocalSettingsViewModel.Monitor4Orientation,
				};
				// HasFlag(AudioVideo) keeps only outputs that have every bit of AudioVideo, so
				// audio-only and video-only outputs get no monitor.
				UpdateMonitors(e.OutputsInformation.Where(
						o => o.AVSupport.HasFlag(AVCombination.AudioVideo))
						.ToList(),
					monitorOrientations);
				CreateAndPopulateIconviewPhysicalLayout();
			}
			UpdateHDCPSensitiveness();
			UpdatePhysicalLayoutControlsVisibility();
			UpdateAuthenticationControls();
		}

		protected override void AutoLoginChangedHandler(object sender, EventArgs<string> e)
		{
			base.AutoLoginChangedHandler(sender, e);

			UIManager.ScheduleOnMainThread(() =>
			{
				UpdateAuthenticationControls();
			});
		}

		protected override void RxInformationChangedProgressHandler(RxInformation e)
		{
			// Compares the mounted mass-storage devices before the base handler replaces
			// LatestRxInformation. SequenceEqual checks order as well as content, so the same
			// devices in a new order also count as a change.
			bool mustUpdateUsbList = !Enumerable.SequenceEqual(
					LatestRxInformation.USBDevices.Where(u =>
						u.Type == USBDeviceType.Mount
						&& u.Class.HasFlag(USBDeviceClass.MassStorage)),
					e.USBDevices.Where(u =>
						u.Type == USBDeviceType.Mount
						&& u.Class.HasFlag(USBDeviceClass.MassStorage))
					);

			base.RxInformationChangedProgressHandler(e);

			UpdateScanNetworkControls();
			// The Receiver page is shown on every Rx information update.
			MainWindow_Notebook_Middle.GetNthPage((int)MainNotebookIndex.Receiver).Show();

			// An open document dialog takes precedence; the VPN USB list and VPN controls refresh
			// only when no dialog is open and the mode is VirtualPrivateNetwork.
			if (documentRetrievalDialog != null)
			{
				if (mustUpdateUsbList)
					UpdateUsbListStoreAndMessage(treeView?.Model as ListStore, documentRetrievalDialog);
			}
			else if (LatestCommonInformation.OperationalMode == OperationalMode.VirtualPrivateNetwork)
			{
				if (mustUpdateUsbList)
					UpdateUsbListStoreAndMessage(MainWindow_Treeview_USBDevice?.Model as ListStore);

				UpdateVpnControls();
			}
		}

		protected override void CommonSettingsChangedProgressHandler(CommonSettings e)
		{
			base.CommonSettingsChangedProgressHandler(e);
			UpdateUIFromCommonSettings();

			if (mainWindowViewModel == null)
			{
				// Created once, on the first common-settings update; later updates reuse it, so
				// its PropertyChanged handler is attached only once.
				mainWindowViewModel = new MainWindowViewModel(SessionData);
				mainWindowViewModel.LocalSettingsViewModel.PropertyChanged += LocalSettingsPropertyChangedHandler;
			}
		}

		protected override void RxSettingsChangedProgressHandler(RxSettings e)
		{
			base.RxSettingsChangedProgressHandler(e);
			UpdateUIFromRxSettings();
			UpdateScanNetworkControls();
			UpdateSourcesListVisibility();
			UpdateSourceCount();
		}

		protected override void TxSnapshotChangedHandler(object sender, EventArgs<(SecureUnitSnapshot, bool)> e)
		{
			base.TxSnapshotChangedHandler(sender, e);

			UIManager.ScheduleOnMainThread(() =>
			{
				UpdateSelectionDetailsVisibility();
				UpdateSelectionButton();
				UpdatePointToPointControls();
				// Run without awaiting; exceptions go to Log.
				ValidatePointToPointFirmwareVersionAsync().FireAndForgetSafeAsync(Log);
			});
		}

		protected override void OnVpnConfigurationDoneHandler(object sender, EventArgs<bool> e)
		{
			base.OnVpnConfigurationDoneHandler(sender, e);

			UIManager.ScheduleOnMainThread(() =>
			{
				UpdateVpnControls();
			});
		}

		protected override void OnVpnConnectionChangedHandler(object sender, EventArgs<string> e)
		{
			// The new VPN source address is stored before the base handler runs and before the
			// controls refresh.
			latestVpnSourceAddress = e.Value;
			base.OnVpnConnectionChangedHandler(sender, e);

			UIManager.ScheduleOnMainThread(() =>
			{
				UpdateVpnControls();
			});
		}

		protected override void OnAuthenticationTypePersistencesChanged(object sender, EventArgs<Dictionary<AuthenticationType, (bool AlreadyPersisted, bool PersistenceAuthorized)>> e)
		{
			base.OnAuthenticationTypePersistencesChanged(sender, e);

			InitializeVpnTreeviewString();
		}

		protected override void LanguageHelper_LanguageChanged(object sender, EventArgs<LocaleDetails> e)
		{
			// Language events that come before initialization are ignored, because the controls
			// they would update do not exist yet.
			if (!initializationDone)
				return;
			UIManager.ScheduleOnMainThread(() =>
			{
				UpdateLanguageControls();
				// documentRetrievalDialog is null unless a document dialog is open.
				UpdateUsbListStoreAndMessage(treeView?.Model as ListStore, documentRetrievalDialog);
				UpdateVpnControls();
				UpdateVpnComboboxStrings();
				UpdateScanButtonLabel();
			});
		}

		#endregion

		#region onEvent Handlers

		private void OnCloseButtonClicked(object sender, EventArgs e)
		{
			AVControllerUIClient.HideOSD();
		}

		private void OnGetLogsClicked(object sender, EventArgs e)
		{
			// The current notebook page picks the log type: Receiver gives private logs, VPN gives
			// public logs, and any other page does nothing.
			MainNotebookIndex index = (MainNotebookIndex)MainWindow_Notebook_Middle.CurrentPage;

			if (index == MainNotebookIndex.Receiver)
				PrepareToGetDocuments(ForceUsbType.GetPrivateLogs);
			else if (index == MainNotebookIndex.VPN)
				PrepareToGetDocuments(ForceUsbType.GetPublicLogs);
		}

		private void OnGetAuditsClicked(object sender, EventArgs e)
		{
			PrepareToGetDocuments(ForceUsbType.GetAudits);
		}

		private void OnVpnChangeConfigurationClicked(object sender, EventArgs e)
		{
			MainWindow_VBox_ImportationUsb.Show();

			MainWindow_Button_ConfigureVPN.Hide();

			MainWindow_Button_Import_VPN_Configuration.GrabFocus();
		}

		private void OnVpnCancelClicked(object sender, EventArgs e)
		{
			ResetVpnConfigurationControls();
		}

		private void OnVpnChangeAuthenticationClicked(object sender, EventArgs e)
		{
			MainWindow_Button_ChangeAuthentication.Sensitive = false;
			MainWindow_VBox_AuthenticationEdit.Show();
			MainWindow_ComboBox_VPN_Authentication.GrabFocus();
		}

		private void OnVpnShowSecretClicked(object sender, EventArgs e)
		{
			// Toggles whether the secret entry shows its text, then updates the show/hide control
			// to match.
			MainWindow_Entry_VPN_Secret.Visibility = !MainWindow_Entry_VPN_Secret.Visibility;

			ChangeSecretView(MainWindow_Entry_VPN_Secret.Visibility);
		}

		private void OnVpnAuthenticationTypeChanged(object sender, EventArgs e)
		{
			// Changes while the authentication box is hidden are ignored, so filling the combo box
			// does not open the editing controls.
			if (!MainWindow_HBox_Authentication.Visible)
				return;

			string activeString = ((ComboBoxText)sender).ActiveText;

			AuthenticationType authenticationType = GetEnumValueFromAuthenticationComboboxEntry(activeString);

			switch (authenticationType)
			{
				// None and SSH use no secret id, so the field is hidden and cleared, and no stale
				// id is sent with them.
				case AuthenticationType.None:
				case AuthenticationType.SSH:
				{
					MainWindow_Label_VPN_SecretId.Hide();
					MainWindow_Entry_VPN_SecretId.Hide();
					MainWindow_Entry_VPN_SecretId.Text = String.Empty;
					break;
				}
				default:
				{
					MainWindow_Entry_VPN_SecretId.Show();
					MainWindow_Label_VPN_SecretId.Show();
					break;
				}
			}

			ResetVpnAuthenticationControls();

			MainWindow_Table_VPN_AuthenticationControls.Show();

			MainWindow_Button_VPNLogin.GrabDefault();
		}

		private void OnVpnDoneSecretsClicked(object sender, EventArgs e)
		{
			// Runs the login button's click handlers, then resets the authentication controls with
			// true.
			MainWindow_Button_VPNLogin.Click();
			ResetVpnAuthenticationControls(true);
		}

		private void OnVpnResetSecretsClicked(object sender, EventArgs e)
		{
			VpnClient.RemoveCredentials(out _, out _, true);
		}

		private void OnVpnSecretIdChanged(object sender, EventArgs e)
		{
			UpdateAuthenticationButtonState();
		}

		private void OnVpnSecretChanged(object sender, EventArgs e)
		{
			UpdateAuthenticationButtonState();
		}

		private void OnVpnAddSecretClicked(object sender, EventArgs e)
		{
			AuthenticationType authenticationType = GetEnumValueFromAuthenticationComboboxEntry(MainWindow_ComboBox_VPN_Authentication.ActiveText);

			bool isPersistenceEnabled = MainWindow_Checkbutton_Persistent.Active;
			string userId = MainWindow_Entry_VPN_SecretId.Text;
			string passphrase = MainWindow_Entry_VPN_Secret.Text;
			// An exit code of 0 means the credentials loaded; anything else shows the returned
			// error. The VPN controls refresh in both cases.
			int exitCode = VpnClient.LoadCredentials(authenticationType,
				passphrase,
				out _,
				out string error,
				userId,
				isPersistenceEnabled);

			if (exitCode == 0)
				ResetVpnAuthenticationControls();
			else
				new MessageDialog(this,
					StringHelper.LoadString("VPN_LoadSecret_Error_Title"),
					StringHelper.LoadString("VPN_LoadSecret_Error_Description"),
					error,
					MessageType.Error).Show();

			UpdateVpnControls();
		}

		private void OnVpnImportClicked(object sender, EventArgs e)
		{
			// Nothing is sent until a mass-storage device has been selected.
			if (massStorageSelection != null)
			{
				usbClient.RequestForceUsbToOSD(new USBDeviceInfo(
					massStorageSelection.BusID,
					massStorageSelection.SerialNumber,
					massStorageSelection.VendorName,
					massStorageSelection.ProductName,
					massStorageSelection.DeviceID,
					massStorageSelection.Type,
					massStorageSelection.Class), ForceUsbType.ImportVpnConfiguration, true);
			}
		}

		private void OnVpnConnectClicked(object sender, EventArgs e)
		{
			GtkHelper.StartAnimation(MainWindow_Button_VPN_Connect);
			// The label is cleared while the animation runs and is reloaded from the string table
			// on the main thread.
			MainWindow_Button_VPN_Connect.Label = String.Empty;
			// Connect runs on a thread-pool thread so the GTK loop keeps running; all widget
			// changes after it are scheduled back onto the main thread.
			ThreadPool.QueueUserWorkItem(_ =>
			{
				int exitCode = VpnClient.Connect(TimeSpan.Zero, out _, out var error);
				UIManager.ScheduleOnMainThread(() =>
				{
					MainWindow_Button_VPN_Connect.Label = StringHelper.LoadString(nameof(MainWindow_Button_VPN_Connect));
					if (exitCode != 0)
						new MessageDialog(this,
							StringHelper.LoadString("VPN_Connection_Error_Title"),
							StringHelper.LoadString("VPN_Connection_Error_Description"),
							error,
							MessageType.Error).Show();
					else
					{
						ResetVpnAuthenticationControls(true);
					}
					UpdateVpnControls();
					GtkHelper.StopAnimation(MainWindow_Button_VPN_Connect, !IsVpnConnectionActive);
				});
			});
		}

		private void OnVpnDisconnectClicked(object sender, EventArgs e)
		{
			// Disconnect runs on the calling thread; a dialog appears only for a non-zero exit
			// code.
			if (VpnClient.Disconnect(out _, out var error, false) != 0)
				new MessageDialog(this,
					StringHelper.LoadString("VPN_Disconnection_Error_Title"),
					StringHelper.LoadString("VPN_Disconnection_Error_Description"),
					error,
					MessageType.Error).Show();
		}

		/// <summary>
		/// Receiver settings _ audio gain sliders :
		/// Once the user has moved a slider's position, this method stores the new value in the local settings view model.
		/// </summary>
		private void OnHScaleValueChanged(object sender, EventArgs e)
		{
			// The cast truncates the slider value toward zero, so 37.8 is stored as 37.
			var hScale = sender as HScale;
			int gainValue = (int)hScale.Value;
			// The widget id is compared with the field names through nameof; a slider with any
			// other id changes nothing.
			switch (GtkHelper.GetId(hScale))
			{
				case nameof(MainWindow_HScale_HeadphoneVolume):
					mainWindowViewModel.LocalSettingsViewModel.HeadphoneVolume = gainValue;
					break;
				case nameof(MainWindow_HScale_LineOutVolume):
					mainWindowViewModel.LocalSettingsViewModel.LineOutVolume = gainValue;
					break;
				case nameof(MainWindow_HScale_LineInGain):
					mainWindowViewModel.LocalSettingsViewModel.LineInGain = gainValue;
					break;
				case nameof(MainWindow_HScale_MicrophoneGain):
					mainWindowViewModel.LocalSettingsViewModel.MicrophoneGain = gainValue;
					break;
			}
		}

		private void OnAttemptWakeupButtonClicked(object sender, EventArgs e)
		{
			// A selected transmitter gets one wake-on-LAN. For an aggregation, each of its
			// transmitters gets one. Any other selection does nothing.
			bool success = GetSelectedConnectableItemData(out ListStoreItemInfo item, out ListStoreItemDetails settings, out _, out _, out _);
			if (!success)
			{
				Log.Error("Selection is null.");
				return;
			}

			if (item is ListStoreItemInfoTransmitter transmitterItem)
				AttemptWakeOnLan(transmitterItem);
			else if (settings is ListStoreItemDetailsAggregation)
				foreach (ListStoreAggregationTransmitterItem transInfo in ((ListStoreItemDetailsAggregation)settings).TransmittersItemByUuid.Values)
					AttemptWakeOnLan(transInfo.Info);
		}

		private void OnScanNetworkButtonClicked(object sender, EventArgs e)
		{
			networkScanner.StartNetworkScanAsync().FireAndForgetSafeAsync(Log);
		}

		private void OnCancelScanNetworkButtonClicked(object sender, EventArgs e)
		{
			networkScanner.StopNetworkScan();
		}

		private void OnDisconnectButtonClicked(object sender, EventArgs e)
		{
			DisconnectAsync().FireAndForgetSafeAsync(Log);
		}

		private void OnDisconnectDynamicButtonClicked(object sender, EventArgs e)
		{
			// Called without a stream id, unlike the connect path, which passes the selected one;
			// focus goes back to the stream view.
			MainWindow_Iconview_Streams.GrabFocus();
			UpdateDynamicStreamId();
			UpdateStreamSelectionButton();
		}

		private void OnConnectButtonClicked(object sender, EventArgs e)
		{
			ConnectToSelectionAsync().FireAndForgetSafeAsync(Log);
		}

		private void OnConnectDynamicButtonClicked(object sender, EventArgs e)
		{
			// Only the first selected item is used; column 0 must hold a StreamId, and any other
			// value is ignored.
			if (MainWindow_Iconview_Streams.SelectedItems.Length != 0)
			{
				Gtk.TreePath treePath = MainWindow_Iconview_Streams.SelectedItems[0];
				ITreeModel treeModel = MainWindow_Iconview_Streams.Model;
				if (treeModel.GetIter(out TreeIter iter, treePath))
				{
					StreamId streamId = treeModel.GetValue(iter, 0) as StreamId;
					if (streamId != null)
					{
						UpdateDynamicStreamId(streamId);
						MainWindow_Iconview_Streams.GrabFocus();
						UpdateStreamSelectionButton();
					}
				}
			}
		}

		private void OnLogoutButtonClicked(object sender, EventArgs e)
		{
			// Connect, Disconnect and Close are disabled before logout, so they cannot be used
			// while the user is logged out and sent to the Login tab.
			MainWindow_Button_Connect.Sensitive = false;
			MainWindow_Button_Disconnect.Sensitive = false;
			MainWindow_Button_Close.Sensitive = false;
			AuthenticationController.LogoutUser();

			MainWindow_Label_UserName.Show();
			GtkHelper.SelectTab(MainWindow_Notebook_Middle, (int)MainNotebookIndex.Login);
		}

		private void OnPointToPointRebootTxButtonClicked(object sender, EventArgs e)
		{
			// Rebooting a transmitter is only offered in point-to-point mode.
			if (LatestCommonInformation.OperationalMode != OperationalMode.PointToPoint)
			{
				Log.Error("[MainWindow] Point to point mode is disabled, unable to reboot Tx");
				return;
			}

			// The pattern match also rejects null, so an empty or non-transmitter selection only
			// logs an error.
			if (GetSelectedConnectableItemInfo() is ListStoreItemInfoTransmitter containerItem)
			{
				MessageDialog confirmDialog = new MessageDialog(this,
						StringHelper.LoadString("RebootTransmitter_Title"),
						String.Format(StringHelper.LoadString("RebootPrompt_Format"), containerItem?.Name),
						null,
						MessageType.Question,
						ButtonsType.OkCancel);
				if (confirmDialog.Run() == (int)ResponseType.Ok)
				{
					// Sends the transmitter's Uuid and primary host; the host is null when no
					// primary URI is known.
					actionOnTxInPointToPointClient.Reboot(containerItem.Uuid, containerItem.Uri?.Primary?.Host);
				}
			}
			else
				Log.Error("[MainWindow] No transmitter information");
		}

		private void OnPointToPointRebootRxButtonClicked(object sender, EventArgs e)
		{
			string title = LatestCommonSettings.FriendlyName;
			// The prompt names the receiver by its friendly name, or by its serial number when the
			// name is null or empty.
			string confirmMessage = String.Format(StringHelper.LoadString("RebootPrompt_Format"), String.IsNullOrEmpty(title) ? LatestCommonInformation.SerialNumber : title);
			MessageDialog confirmDialog = new MessageDialog(this,
				StringHelper.LoadString("RebootReceiver_Title"),
				confirmMessage,
				null,
				MessageType.Question,
				ButtonsType.OkCancel);
			if (confirmDialog.Run() == (int)ResponseType.Ok)
			{
                // Runs the reboot program only after the user confirms.
                DeviceHelper.ExecuteProcess("/usr/local/bin/SolvitraReboot");
			}
		}

		private void OnRefreshConnectionButtonClicked(object sender, EventArgs e)
		{
			RefreshConnectionAsync().FireAndForgetSafeAsync(Log);
		}

		private void OnCheckButtonAllowTxLocalConsoleClicked(object sender, EventArgs e)
		{
			// internalUpdate is set while code changes the check button, and those changes must
			// not be sent to the transmitter.
			if (internalUpdate)
				return;

			bool allowLocalConsoleActive = MainWindow_Checkbutton_AllowTxLocalConsole.Active;
			bool success = GetSelectedConnectableItemData(out ListStoreItemInfo item, out _, out ListStoreItemSettings settings, out _, out _);
			if (success && item is ListStoreItemInfoTransmitter transmitterItem)
			{
				ListStoreItemSettingsTransmitter cachedSetting = settings as ListStoreItemSettingsTransmitter;
				// A request goes out only when the transmitter's cached setting differs from the
				// check button. With no cached transmitter settings, nothing is sent.
				if (cachedSetting != null && cachedSetting.AllowLocalConsole != allowLocalConsoleActive)
				{
					// The flag and the disabled advanced-display check button cover the
					// synchronous update call; both are restored whether it succeeds or fails.
					updateTxSettingsInProgress = true;
					MainWindow_Checkbutton_EnableAdvancedDisplayModes.Sensitive = false;
					AggregateResult result = actionOnTxInPointToPointClient.UpdateAllowLocalConsole(transmitterItem.Uuid, transmitterItem.Uri?.Primary?.Host, allowLocalConsoleActive);
					// Casting the AggregateResult to bool gives success; on failure its Details
					// appear in a modal error dialog.
					if (!(bool)result)
					{
						Log.Error(result);
						MessageDialog errorDialog = new MessageDialog(this,
							StringHelper.LoadString("TxLocalConsole_Update_Title"),
							StringHelper.LoadString("TxLocalConsole_Error_Text"),
							result.Details,
							MessageType.Error);
						errorDialog.Run();
					}
					updateTxSettingsInProgress = false;
				}
			}
			// Runs on every path, so the check button falls back to the real setting after a
			// failure, a skipped update or a non-transmitter selection.
			UpdateTxSettingsControls();
		}

		private void OnButtonChangeNetworkBondingClicked(object sender, EventArgs e)
		{
			if (internalUpdate)
				return;

			// The requested state is the opposite of the current common setting; it picks the
			// titles and details shown in the prompt.
			bool isBondingEnabled = !LatestCommonSettings.EnableNetworkBonding;
			MessageDialog confirmDialog = new MessageDialog(this,
				StringHelper.LoadString(isBondingEnabled ? "NetworkBonding_Enable_Title" : "NetworkBonding_Disable_Title"),
				StringHelper.LoadString("RebootIfApplied_Prompt"),
				StringHelper.LoadString(isBondingEnabled ? "NetworkBonding_EnableDetails" : "NetworkBonding_DisableDetails"),
				MessageType.Question,
				ButtonsType.YesNo);
			// Any answer other than Yes reloads the UI from the common settings, which undoes the
			// button's visible change.
			if (confirmDialog.Run() != (int)ResponseType.Yes)
			{
				UpdateUIFromCommonSettings();
				return;
			}

			// With Yes given but no selected transmitter that has transmitter settings, nothing is
			// applied.
			bool success = GetSelectedConnectableItemData(out ListStoreItemInfo containerItem, out _, out ListStoreItemSettings containerSettings, out _, out _);
			if (success && containerItem is ListStoreItemInfoTransmitter containerTransmitterItem)
			{
				if (containerSettings is ListStoreItemSettingsTransmitter containerTransmitterSettings)
				{
					// The deep clone lets the change be tried without altering
					// LatestCommonSettings.
					CommonSettings updatedSettings = LatestCommonSettings.DeepClone() as CommonSettings;
					updatedSettings.EnableNetworkBonding = isBondingEnabled;
					// A reboot is requested only when the transmitter's bonding state differs from
					// the new value.
					bool mustReboot = containerTransmitterSettings.IsBondingEnabled != isBondingEnabled;
					if (!AttemptToApplyMirrorSettings(updatedSettings,
						StringHelper.LoadString("NetworkBonding_Enable_Title"),
						StringHelper.LoadString("NetworkBonding_Error_Text_Format"),
						containerTransmitterItem.Uuid,
						containerTransmitterItem.Uri?.Primary?.Host,
						mustReboot))
					{
						// If applying fails, the whole UI is reloaded from the current settings.
						UpdateUIFromSettings();
					}
				}
			}
		}

		#endregion
	}
}
