/*
 * Shows the screen where the user picks how the receiver operates: point-to-point, network access,
 * WAN or VPN, with a language and keyboard dialog as well. The constructor loads the two images,
 * collects every Button in the window and calls UpdateControls, which runs
 * UpdateP2PControlsVisibility. That visibility method runs again on the main thread whenever the
 * transmitter snapshot or the language changes. The point-to-point handler either activates
 * point-to-point directly or first runs a firmware update, showing progress in a child window it
 * creates on demand and disposes at the end. Showing and hiding the window flips the
 * AdminConnection entry in the closability map that the confirmation dialogs receive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Device.SharedResources;
using Solnerel.Types;
using Gdk;
using Gtk;
using Utilities.Internal.Shared;

namespace Solnerel.Rx;

public class ChooseOperationalMode : BaseWindow
{
	[Builder.Object]
	private Box box1;

	[Builder.Object]
	private Box box7;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_ProductNameConfigChoice;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_FirmwareVersionNumber;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_FriendlyNameConfigChoice;

	[Builder.Object]
	private Box box6;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_TitleFirstConfig_MU;

	[Builder.Object]
	private Box box2;

	[Builder.Object]
	private Box box4;

	[Builder.Object]
	private Box box9;

	[Builder.Object]
	private Separator separator1;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_PointToPointTitle_MU;

	[Builder.Object]
	private Separator separator2;

	[Builder.Object]
	private Image ChooseOperationalMode_Image_P2P;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_PointToPoint;

	[Builder.Object]
	private Button ChooseOperationalMode_Button_PointToPoint;

	[Builder.Object]
	private Box box3;

	[Builder.Object]
	private Box box5;

	[Builder.Object]
	private Separator separator3;

	[Builder.Object]
	private Label ChooseOperationalMode_Label_NetworkTitle_MU;

	[Builder.Object]
	private Separator separator4;

	[Builder.Object]
	private Image ChooseOperationalMode_Image_Networked;

	[Builder.Object]
	private Box box8;

	[Builder.Object]
	private Button ChooseOperationalMode_Button_Network;

	[Builder.Object]
	private Button ChooseOperationalMode_Button_WAN;

	[Builder.Object]
	private Button ChooseOperationalMode_Button_VPN;

	[Builder.Object]
	private Button ChooseOperationalMode_Button_LanguageKeyboardSettings;

	/// <summary>
	/// Controllers keyed by type name, taken from the init data and passed unchanged into the
	/// InitDataSet of each child window this screen creates.
	/// </summary>
	private readonly Dictionary<string, IController> controllers;

	/// <summary>
	/// Every Button found under this window when the constructor ran. Handlers first set Sensitive
	/// across the whole list and then change single buttons, so those single-button lines must come
	/// after the list-wide loop.
	/// </summary>
	private readonly IReadOnlyList<Button> buttons;

	/// <summary>
	/// Created on demand by the point-to-point handler, then disposed and set back to null by its
	/// final cleanup. The progress callback reads it with ?., so a report handled after cleanup is
	/// dropped.
	/// </summary>
	internal P2PActivation P2PActivationWindow { get; private set; }

	internal FirmwareUpdateWindow P2PFirmwareUpdateWindow { get; private set; }

	/// <summary>
	/// Adds a second Clicked handler to each of the five action buttons that passes the event to
	/// PrintAuditHandler tagged "Clicked". They are added with +=, so other Clicked handlers on the
	/// same buttons still run.
	/// </summary>
	protected override void AttachHandlersForAudit()
	{
		ChooseOperationalMode_Button_PointToPoint.Clicked += delegate(object o, EventArgs e)
		{
			PrintAuditHandler(o, e, "Clicked");
		};
		ChooseOperationalMode_Button_Network.Clicked += delegate(object o, EventArgs e)
		{
			PrintAuditHandler(o, e, "Clicked");
		};
		ChooseOperationalMode_Button_WAN.Clicked += delegate(object o, EventArgs e)
		{
			PrintAuditHandler(o, e, "Clicked");
		};
		ChooseOperationalMode_Button_VPN.Clicked += delegate(object o, EventArgs e)
		{
			PrintAuditHandler(o, e, "Clicked");
		};
		ChooseOperationalMode_Button_LanguageKeyboardSettings.Clicked += delegate(object o, EventArgs e)
		{
			PrintAuditHandler(o, e, "Clicked");
		};
	}

	public ChooseOperationalMode(InitDataSet initDataSet)
		: base(initDataSet)
	{
		controllers = initDataSet.ControllersByTypeName;
		// Each image is decoded from its shared stream and scaled with bilinear interpolation to a
		// fixed size: 124x48 for the network image and 80x20 for the point-to-point image.
		ChooseOperationalMode_Image_Networked.Pixbuf = new Pixbuf(Images.Networked.AsSharedStream).ScaleSimple(124, 48, InterpType.Bilinear);
		ChooseOperationalMode_Image_P2P.Pixbuf = new Pixbuf(Images.PointToPoint.AsSharedStream).ScaleSimple(80, 20, InterpType.Bilinear);
		// The button list must be filled before UpdateControls, because
		// UpdateP2PControlsVisibility walks it.
		buttons = GtkHelper.FindChildrenOfType<Button>(this);
		UpdateControls();
		GtkHelper.ApplyTheme(this);
		base.Shown += OnShown;
		base.Hidden += OnHidden;
	}

	protected override void UpdateFriendlyName(string friendlyName, Label label = null)
	{
		// The label argument is ignored, so the friendly name always lands in this window's
		// friendly-name label.
		base.UpdateFriendlyName(friendlyName, ChooseOperationalMode_Label_FriendlyNameConfigChoice);
	}

	protected override void TxSnapshotChangedHandler(object sender, EventArgs<(SecureUnitSnapshot, bool)> e)
	{
		// The base handling and the visibility refresh are queued to the main thread as one
		// action, in that order, because both touch widgets.
		UIManager.ScheduleOnMainThread(delegate
		{
			base.TxSnapshotChangedHandler(sender, e);
			UpdateP2PControlsVisibility();
		});
	}

	protected override void LanguageHelper_LanguageChanged(object sender, EventArgs<LocaleDetails> e)
	{
		UIManager.ScheduleOnMainThread(delegate
		{
			base.LanguageHelper_LanguageChanged(sender, e);
			// After the base switches language, UpdateControls reloads the localized texts,
			// including the point-to-point button text that depends on the transmitter state.
			UpdateControls();
		});
	}

	protected void OnHidden(object sender, EventArgs e)
	{
		// While the window is hidden, the AdminConnection entry is marked closable; OnShown marks
		// it not closable again. The same map is passed to the confirmation dialogs' Run.
		ClosabilityStateByAutoCloseDialogItem[BaseWindow.AutoCloseDialog.AdminConnection] = true;
	}

	protected override void OnShown(object sender, EventArgs e)
	{
		ClosabilityStateByAutoCloseDialogItem[BaseWindow.AutoCloseDialog.AdminConnection] = false;
	}

	/// <summary>
	/// Chooses one of four outcomes from SpecialSnapshot. With no snapshot and alsoBackups false, a
	/// label replaces the point-to-point button and every other button is enabled. Otherwise the
	/// button is shown and everything except language is disabled. If CommonInformation reports
	/// PointToPoint or DeviceClaim, the point-to-point button is enabled. Any other mode gets the
	/// wrong-state text and enables all buttons except point-to-point. Missing information enables
	/// every button.
	/// </summary>
	private void UpdateP2PControlsVisibility()
	{
		var (snapshot, alsoBackups) = SpecialSnapshot;
		if (snapshot == null && !alsoBackups)
		{
			ChooseOperationalMode_Button_PointToPoint.Hide();
			ChooseOperationalMode_Label_PointToPoint.Show();
			buttons.ForEach(delegate(Button b)
			{
				b.Sensitive = true;
			});
			ChooseOperationalMode_Button_PointToPoint.Sensitive = false;
			return;
		}
		ChooseOperationalMode_Label_PointToPoint.Hide();
		ChooseOperationalMode_Button_PointToPoint.Show();
		buttons.ForEach(delegate(Button b)
		{
			b.Sensitive = false;
		});
		// The language and keyboard button stays usable whichever branch follows.
		ChooseOperationalMode_Button_LanguageKeyboardSettings.Sensitive = true;
		// The same snapshot is read; when it is null while alsoBackups is true, the information is
		// treated as missing.
		CommonInformation commonInformation = snapshot?.Context?.CommonInformation;
		if (commonInformation != null)
		{
			OperationalMode operationalMode = commonInformation.OperationalMode;
			if (operationalMode == OperationalMode.PointToPoint || operationalMode == OperationalMode.DeviceClaim)
			{
				ChooseOperationalMode_Button_PointToPoint.Label = StringHelper.LoadString("ChooseOperationalMode_Button_PointToPoint");
				ChooseOperationalMode_Button_PointToPoint.Sensitive = true;
			}
			else
			{
				ChooseOperationalMode_Button_PointToPoint.Label = StringHelper.LoadString("ChooseOperationalMode_P2P_TxWrongState");
				buttons.ForEach(delegate(Button b)
				{
					b.Sensitive = true;
				});
				ChooseOperationalMode_Button_PointToPoint.Sensitive = false;
			}
			// The theme is applied again only on this path, after the label text and sensitivity
			// have changed.
			GtkHelper.ApplyTheme(this);
		}
		else
		{
			Log.Warn("Device has an IPv4 link-local address (IPv6 only network or P2P mode), but CommonInformation is null.");
			buttons.ForEach(delegate(Button b)
			{
				b.Sensitive = true;
			});
		}
	}

	/// <summary>
	/// Compares the firmware revision in LatestCommonInformation with the one in the snapshot's
	/// CommonInformation. If they match, the user confirms and activation runs with a 40-second
	/// limit. Otherwise a firmware update is offered with a 10-minute limit. Every path, declines
	/// included, ends with the scheduled cleanup at the bottom.
	/// </summary>
	private async void OnButtonPointToPointClickedAsync(object sender, EventArgs e)
	{
		// If both revisions are null, for example when both objects are missing, the comparison is
		// true and the activation path is taken.
		if (LatestCommonInformation?.FirmwareRevision == SpecialSnapshot.Item1?.Context?.CommonInformation?.FirmwareRevision)
		{
			MessageDialog mdEnableP2P = new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_Title"), StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_Description"), null, MessageType.Warning, ButtonsType.OkCancel, null);
			// -5 is GTK's Ok response. Cancel or closing the dialog skips activation, but the
			// cleanup at the end still runs.
			if ((int)mdEnableP2P.Run(ClosabilityStateByAutoCloseDialogItem, BaseWindow.AutoCloseDialog.AdminConnection) == -5)
			{
				buttons.ForEach(delegate(Button b)
				{
					b.Sensitive = false;
				});
				GtkHelper.StartAnimation(ChooseOperationalMode_Button_PointToPoint, withScaleOnly: false);
				// An existing activation window is reused, and InitDataSet is built only when none
				// exists.
				if (P2PActivationWindow == null)
				{
					InitDataSet initDataSet = new InitDataSet("P2PActivation", ReceiverController, Builder, LatestCommonInformation, LatestRxInformation, LatestCommonSettings, LatestRxSettings, AutoLoginUsername, SpecialSnapshot, controllers);
					P2PActivationWindow = new P2PActivation(initDataSet);
				}
				// Progress<T> posts each report to the synchronization context that was current
				// when it was created, which here is the click handler's.
				Progress<object> progress = new Progress<object>(delegate(object message)
				{
					PointToPointProgressInfo<PointToPointProgressMessageId> pointToPointProgressInfo = message as PointToPointProgressInfo<PointToPointProgressMessageId>;
					P2PActivationWindow?.ActivatePointToPointProgressHandler(pointToPointProgressInfo.MessageId, pointToPointProgressInfo.FormatParameter1, pointToPointProgressInfo.FormatParameter2);
				});
				using CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(40.0));
				IReceiverController receiverController = ReceiverController;
				var (snapshot, alsoBackups) = SpecialSnapshot;
				// The token passed in is cancelled by the source's 40-second timer, and the source
				// is disposed when the method ends.
				using (Task<AggregateResult> p2pTask = receiverController.ActivatePointToPointAsync((snapshot, alsoBackups), cancellationTokenSource.Token, progress, false))
				{
					// With ConfigureAwait(false) the rest of the method may run off the main
					// thread, so the dialog and the cleanup are scheduled back onto it.
					AggregateResult result = await p2pTask.ConfigureAwait(continueOnCapturedContext: false);
					// AggregateResult is tested through its conversion to bool, and a false result
					// shows an error dialog carrying result.Details.
					if (!result)
					{
						UIManager.ScheduleOnMainThread(delegate
						{
							new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_P2P_Error_Title"), StringHelper.LoadString("ChooseOperationalMode_P2P_Timeout_Description"), result.Details, MessageType.Error, ButtonsType.Close, null).Run();
						});
					}
				}
			}
		}
		else
		{
			MessageDialog mdFirmwareUpdate = new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_Title"), StringHelper.LoadString("ChooseOperationalMode_Enabling_P2P_FirmwareDescription"), null, MessageType.Warning, ButtonsType.YesNo, null);
			// -8 is GTK's Yes response. Any other answer only logs the decline before the cleanup.
			if ((int)mdFirmwareUpdate.Run() == -8)
			{
				Log.Info("[STORY] User has agreed to firmware update.");
				buttons.ForEach(delegate(Button b)
				{
					b.Sensitive = false;
				});
				GtkHelper.StartAnimation(ChooseOperationalMode_Button_PointToPoint, withScaleOnly: false);
				if (P2PFirmwareUpdateWindow == null)
				{
					InitDataSet initDataSet2 = new InitDataSet("FirmwareUpdateWindow", ReceiverController, Builder, LatestCommonInformation, LatestRxInformation, LatestCommonSettings, LatestRxSettings, AutoLoginUsername, SpecialSnapshot, controllers);
					P2PFirmwareUpdateWindow = new FirmwareUpdateWindow(initDataSet2, calledForPointToPoint: true);
				}
				Progress<object> progress2 = new Progress<object>(delegate(object message)
				{
					PointToPointProgressInfo<FirmwareUpdateProgressMessageId> pointToPointProgressInfo = message as PointToPointProgressInfo<FirmwareUpdateProgressMessageId>;
					P2PFirmwareUpdateWindow?.UpdateFirmwareProgressHandler(pointToPointProgressInfo.MessageId, pointToPointProgressInfo.FormatParameter1, pointToPointProgressInfo.FormatParameter2);
				});
				using CancellationTokenSource cancellationTokenSource2 = new CancellationTokenSource(TimeSpan.FromMinutes(10.0));
				IReceiverController receiverController2 = ReceiverController;
				var (snapshot2, alsoBackups2) = SpecialSnapshot;
				using (Task<AggregateResult> p2pFirmwareTask = receiverController2.UpdateFirmwareWhenRequiredAsync((snapshot2, alsoBackups2), cancellationTokenSource2.Token, progress2))
				{
					// Awaiting Task.WhenAny on one task waits for it to finish without rethrowing
					// its fault or cancellation, so IsCanceled can be checked before Result is
					// read.
					await Task.WhenAny(p2pFirmwareTask).ConfigureAwait(continueOnCapturedContext: false);
					// Reading Result on a cancelled task would throw, so a default result is used
					// in that case.
					AggregateResult result2 = p2pFirmwareTask.IsCanceled ? default(AggregateResult) : p2pFirmwareTask.Result;
					if (p2pFirmwareTask.IsCanceled || !result2)
					{
						UIManager.ScheduleOnMainThread(delegate
						{
							// On cancellation the dialog shows the timeout text with no details.
							// On failure it shows the failure text with result2.Details.
							new MessageDialog(this, StringHelper.LoadString("ChooseOperationalMode_P2P_Error_Title"), StringHelper.LoadString(p2pFirmwareTask.IsCanceled ? "ChooseOperationalMode_P2P_Timeout_Description" : "ChooseOperationalMode_P2P_Failure"), p2pFirmwareTask.IsCanceled ? null : result2.Details, MessageType.Error, ButtonsType.Close, null).Run();
						});
					}
				}
			}
			else
			{
				Log.Warn("[STORY] User has declined firmware update.");
			}
		}
		// Only the language button is re-enabled here. The other buttons keep whatever sensitivity
		// they had until UpdateP2PControlsVisibility runs again.
		UIManager.ScheduleOnMainThread(delegate
		{
			((GLib.Object)P2PActivationWindow)?.Dispose();
			P2PActivationWindow = null;
			((GLib.Object)P2PFirmwareUpdateWindow)?.Dispose();
			P2PFirmwareUpdateWindow = null;
			GtkHelper.StopAnimation(ChooseOperationalMode_Button_PointToPoint, restoreOriginalSize: true);
			ChooseOperationalMode_Button_LanguageKeyboardSettings.Sensitive = true;
		});
	}

	private void OnButtonWANClicked(object sender, EventArgs e)
	{
		string primaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_WAN_Title");
		string secondaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_WAN_Description");
		MessageDialog md = new MessageDialog(this, primaryText, secondaryText, null, MessageType.Warning, ButtonsType.YesNo, null);
		// No gets default focus, so pressing Enter declines.
		md.DefaultFocusWidget = md.NoButton;
		// -8 is Yes. The buttons are then disabled and the animation started, and nothing in this
		// class re-enables them afterwards.
		if ((int)md.Run(ClosabilityStateByAutoCloseDialogItem, BaseWindow.AutoCloseDialog.AdminConnection) == -8)
		{
			buttons.ForEach(delegate(Button b)
			{
				b.Sensitive = false;
			});
			GtkHelper.StartAnimation(ChooseOperationalMode_Button_WAN, withScaleOnly: false);
			CommonInformationController.RequestOperationModeUpdate(OperationalMode.WAN);
		}
	}

	private void OnButtonVPNClicked(object sender, EventArgs e)
	{
		string primaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_VPN_Title");
		string secondaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_VPN_Description");
		MessageDialog md = new MessageDialog(this, primaryText, secondaryText, null, MessageType.Warning, ButtonsType.YesNo, null);
		md.DefaultFocusWidget = md.NoButton;
		if ((int)md.Run(ClosabilityStateByAutoCloseDialogItem, BaseWindow.AutoCloseDialog.AdminConnection) == -8)
		{
			buttons.ForEach(delegate(Button b)
			{
				b.Sensitive = false;
			});
			GtkHelper.StartAnimation(ChooseOperationalMode_Button_VPN, withScaleOnly: false);
			ReceiverController.ActivateVpnMode("ipsecvpnUser", "ipsecvpnPassword");
		}
	}

	private void OnButtonNetworkClicked(object sender, EventArgs e)
	{
		string primaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_Network_Title");
		string secondaryText = StringHelper.LoadString("ChooseOperationalMode_Enabling_Network_Description");
		MessageDialog md = new MessageDialog(this, primaryText, secondaryText, null, MessageType.Warning, ButtonsType.YesNo, null);
		md.DefaultFocusWidget = md.NoButton;
		if ((int)md.Run(ClosabilityStateByAutoCloseDialogItem, BaseWindow.AutoCloseDialog.AdminConnection) == -8)
		{
			// Unlike WAN and VPN, this path neither disables the buttons nor starts an animation
			// before requesting the mode.
			CommonInformationController.RequestOperationModeUpdate(OperationalMode.NetworkAccess);
		}
	}

	private void UpdateControls()
	{
		// With only one language available, the button is relabelled with the keyboard-settings
		// text.
		if (!LanguageHelper.Instance.MultipleLanguageSupport)
		{
			string text = StringHelper.LoadString("LoginWindow_Button_KeyboardSettings");
			ChooseOperationalMode_Button_LanguageKeyboardSettings.Label = text;
		}
		UpdateP2PControlsVisibility();
		ChooseOperationalMode_Label_ProductNameConfigChoice.LabelProp = ProductName;
		// The firmware revision is inserted into a localized format string.
		ChooseOperationalMode_Label_FirmwareVersionNumber.Text = string.Format(StringHelper.LoadString("ChooseOperationalMode_Label_FirmwareVersionNumber_Format"), LatestCommonInformation.DecoratedFirmwareRevision);
	}

	private void OnButtonChangeLanguageClicked(object sender, EventArgs e)
	{
		// Falls back to the serial number from session data when the friendly name is null or
		// empty.
		string friendlyName = LatestCommonSettings?.FriendlyName;
		if (string.IsNullOrEmpty(friendlyName))
		{
			friendlyName = base.SessionData.CommonInformationSessionData.SerialNumber;
		}
		new LanguageKeyboardDialog(this, StringHelper.LoadString("LoginWindow_ConfigureLanguageSettings_Title"), friendlyName, true).Run();
	}
}
