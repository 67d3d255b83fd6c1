/*
 * Builds receiver UI windows from a designer file and caches the latest common and receiver
 * information and settings. When a receiver is supplied, the constructor seeds that cache
 * directly, then wraps the same virtual handlers in Progress objects that later controller events
 * report through. Switching into VPN operational mode subscribes to the VPN client once and fills
 * a shared map of localized authentication-type strings for combo boxes. Key, button and motion
 * events wake monitors and raise an activity event shared by all windows. OnDestroyed removes what
 * the constructor and VPN setup attached.
 */
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Device.SharedResources.Resources.XmlData;
using Solnerel.Device.SharedResources.XmlElementModel.SettingsXml;
using Solnerel.Rx.Resources;
using Solnerel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;
using Utilities.Internal.Shared;
using Enum = System.Enum;

namespace Solnerel.Rx
{
	public abstract class BaseWindow : BaseOSD
	{
		protected static readonly LoggerExt Log =
			new LoggerExt(NLog.LogManager.GetCurrentClassLogger(), @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\Solnerel.Rx.Core\UI Modules\BaseWindow.cs");

		/// <summary>
		/// Static, so one map serves every window instance: each ResetLocalizedStringDictionary
		/// call replaces the contents for all of them. It maps authentication-type values to their
		/// localized text, and GetEnumValueFromAuthenticationComboboxEntry searches it in reverse.
		/// </summary>
		private static readonly Dictionary<Enum, string> LocalizedStringValueByEnumValue = new();

		/// <summary>
		/// A single event-args instance reused for every keyboard activity raise, paired with the
		/// pointer instance below.
		/// </summary>
		private static readonly EventArgs<UserActivitySource> EventArgsKeyboardActivity = new(UserActivitySource.Keyboard);

		private static readonly EventArgs<UserActivitySource> EventArgsFocusPointerActivity = new(UserActivitySource.Pointer);

		private const string UIFilesFolder = "UI files";

		private IController rxInformationController;

		/// <summary>
		/// The base window is built from the designer file before this body runs, so Builder
		/// already holds the loaded widgets when Autoconnect is called.
		/// </summary>
		protected BaseWindow(InitDataSet initDataSet) : base(LoadDesignerFile(
						 initDataSet.ClassName,
						 initDataSet.GtkBuilder))
		{
			Title = initDataSet.ClassName.SplitOnCamelCase();
			Builder = initDataSet.GtkBuilder;
			Builder.Autoconnect(this);
			AttachHandlersForAudit();
			// Children are made visible while the window itself is hidden, so a later Show of the
			// window displays the whole tree; Default relies on this by calling Show in its
			// constructor.
			Child?.ShowAll();
			Hide();
			IReceiverController receiver = initDataSet.Receiver;
			if (receiver != null)
			{
				// Fresh instances replace the cached ones so the handler calls below compare
				// against default values; for example, CommonInformationChangedProgressHandler
				// sees a change of operational mode if the initial information is in VPN mode.
				LatestCommonInformation = new CommonInformation();
				LatestRxInformation = new RxInformation();
				LatestCommonSettings = new CommonSettings();
				LatestRxSettings = new RxSettings();
				AutoLoginUsername = initDataSet.AutoLoginUsername;
				SpecialSnapshot = initDataSet.SpecialSnapshot;
				ReceiverController = receiver;
				SessionData = receiver as ISessionData;
				ControllersByTypeName = initDataSet.ControllersByTypeName;
				InitializeLanguageData();
				// These initial calls run synchronously on the constructing thread, before the
				// Progress objects exist, so the cache is filled before any controller event is
				// subscribed.
				CommonSettingsChangedProgressHandler(initDataSet.LatestCommonSettings);
				RxSettingsChangedProgressHandler(initDataSet.LatestRxSettings);
				CommonInformationChangedProgressHandler(initDataSet.LatestCommonInformation);
				RxInformationChangedProgressHandler(initDataSet.LatestRxInformation);

				// Progress<T> captures the synchronization context current at construction and
				// posts each Report to it, so controller events raised on other threads reach
				// these handlers in that context.
				CommonInformationChangedProgress = new Progress<CommonInformation>(CommonInformationChangedProgressHandler);
				RxInformationChangedProgress = new Progress<RxInformation>(RxInformationChangedProgressHandler);
				CommonSettingsChangedProgress = new Progress<CommonSettings>(CommonSettingsChangedProgressHandler);
				RxSettingsChangedProgress = new Progress<RxSettings>(RxSettingsChangedProgressHandler);

				// Controllers must be resolved before handlers are attached, because
				// AttachControllersHandlers dereferences the properties set here.
				InitializeControllers(initDataSet.ControllersByTypeName);
				AttachControllersHandlers(initDataSet.ControllersByTypeName);
			}
			// Subscribed even when no receiver is given, so every window reloads its strings on a
			// language change.
			LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;

			// Only windows styled with the custom class get this; Foreach visits the direct
			// children, and each combo box swaps between the custom and custom_popdown classes as
			// its popup opens and closes.
			if (StyleContext.HasClass("custom"))
			{
				Foreach(
					(w) =>
					{
						if (w is Gtk.ComboBox cb)
						{
							cb.AddNotification(
								"popup-shown",
								(o, e) =>
								{
									if (cb.PopupShown)
									{
										cb.StyleContext.AddClass("custom_popdown");
										cb.StyleContext.RemoveClass("custom");
									}
									else
									{
										cb.StyleContext.AddClass("custom");
										cb.StyleContext.RemoveClass("custom_popdown");
									}
								});
						}
					});
			}

			Shown += OnShown;
			KeyReleaseEvent += OnKeyReleaseEvent;
			ButtonReleaseEvent += OnButtonReleaseEvent;
			MotionNotifyEvent += OnMotionNotifyEvent;
			// Without the pointer motion mask, GTK does not deliver motion events unless a button
			// is held, so OnMotionNotifyEvent would not report pointer activity.
			AddEvents((int)Gdk.EventMask.PointerMotionMask);
		}

		/// <summary>
		/// Static, so subscribers receive activity from any window; the argument tells keyboard
		/// activity from pointer activity.
		/// </summary>
		public static event EventHandler<EventArgs<UserActivitySource>> UserActive;

		public enum AutoCloseDialog
		{
			None = 0,
			Logout = 1,
			UsbTreatment = 2,
			AutoDisconnection = 3,
			NetworkLost = 4,
			TxSwitchFailed = 5,
			AdminConnection = 6,
		}

		internal Gtk.Builder Builder { get; }

		internal IRxSettingsController SettingsController { get; private set; }

		protected (SecureUnitSnapshot, bool) SpecialSnapshot { get; private set; }

		protected CommonInformation LatestCommonInformation { get; private set; } = new CommonInformation();

		protected RxInformation LatestRxInformation { get; private set; } = new RxInformation();

		protected CommonSettings LatestCommonSettings { get; private set; } = new CommonSettings();

		protected RxSettings LatestRxSettings { get; private set; } = new RxSettings();

		protected IReceiverController ReceiverController { get; private set; }

		protected IAuthentication AuthenticationController { get; private set; }

		protected ICommonInformationController CommonInformationController { get; private set; }

		protected IVpnClient VpnClient { get; private set; }

		protected ILowLevelFrontEndClient LowLevelFrontEndAction { get; private set; }

		protected IAVControllerUIClient AVControllerUIClient { get; private set; }

		protected ISessionData SessionData { get; private set; }

		protected string ProductName { get; private set; }

		protected string FriendlyName { get; private set; }

		protected IProgress<CommonInformation> CommonInformationChangedProgress { get; }

		protected IProgress<RxInformation> RxInformationChangedProgress { get; }

		protected IProgress<CommonSettings> CommonSettingsChangedProgress { get; }

		protected IProgress<RxSettings> RxSettingsChangedProgress { get; }

		protected bool IsVpnConfigurationDone { get; private set; }

		protected bool IsVpnConnectionActive { get; private set; }

		protected string AutoLoginUsername { get; private set; } = string.Empty;

		/// <summary>
		/// Passed to MessageDialog along with the requested kind; ShowMessage sets every existing
		/// entry to true and then the requested kind to false, while RunMessage only sets its own
		/// kind to false.
		/// </summary>
		protected Dictionary<AutoCloseDialog, bool> ClosabilityStateByAutoCloseDialogItem { get; } = new();

		protected IReadOnlyDictionary<string, IController> ControllersByTypeName { get; }

		/// <summary>
		/// Stays null until the VPN client reports authentication-type persistences;
		/// InitializeVpnAuthenticationString checks for that before building strings.
		/// </summary>
		protected Dictionary<AuthenticationType, (bool isConfigured, bool isRequired)> LatestPersistenceByAuthenticationType { get; private set; }

		protected List<AuthenticationType> LatestVolatileAuthenticationTypes { get; private set; }

		protected override void OnDestroyed()
		{
			// Splash screen subclasses such as Default skip controller and VPN unsubscription;
			// other windows remove the handlers attached in the constructor and InitializeVpn.
			if (this.GetType().IsSubclassOf(typeof(SplashScreen)) == false)
			{
				DetachControllersHandlers(ControllersByTypeName);
				if (VpnClient != null)
				{
					VpnClient.VpnConnectionChanged -= OnVpnConnectionChangedHandler;
					VpnClient.VpnConfigurationDone -= OnVpnConfigurationDoneHandler;
					VpnClient.AuthenticationTypePersistencesChanged -= OnAuthenticationTypePersistencesChanged;
					VpnClient.VolatileAuthenticationTypesChanged -= OnVolatileAuthenticationTypesChanged;
				}
			}

			KeyReleaseEvent -= OnKeyReleaseEvent;
			ButtonReleaseEvent -= OnButtonReleaseEvent;
			MotionNotifyEvent -= OnMotionNotifyEvent;
			Shown -= OnShown;

			// The static LanguageChanged event holds a reference to this window until the handler
			// is removed, so this step keeps destroyed windows from being called on a language
			// change.
			LanguageHelper.LanguageChanged -= LanguageHelper_LanguageChanged;

			base.OnDestroyed();
		}

		/// <summary>
		/// Runs from the constructor when a receiver is given and again on every language change.
		/// The product name loads first, then the virtual combo box hook and the VPN strings, and
		/// the reload of all strings comes last.
		/// </summary>
		protected virtual void InitializeLanguageData()
		{
			ProductName = StringHelper.LoadString("ManufacturerAndProductName_MU");

			InitializeComboboxVpnAuthenticationString();
			InitializeVpnAuthenticationString();

			this.ReloadAllStrings();
		}

		protected virtual void LanguageHelper_LanguageChanged(object sender, EventArgs<LocaleDetails> e)
		{
			InitializeLanguageData();
		}

		protected virtual void OnShown(object sender, EventArgs e)
		{
			// Splash screen subclasses get a blank cursor. Monitor identification is shown only
			// when the runtime type is exactly MainWindow, since the comparison uses equality
			// rather than a subclass test.
			if (this.GetType().IsSubclassOf(typeof(SplashScreen)))
			{
				Window.Cursor = new Gdk.Cursor(Gdk.CursorType.BlankCursor);
			}

			AVControllerUIClient?.SetMonitorIdentificationVisibility(this.GetType() == typeof(MainWindow));
			AVControllerUIClient?.ShowOSD();
		}

		protected virtual void OnVpnConfigurationDoneHandler(object sender, EventArgs<bool> e)
		{
			IsVpnConfigurationDone = e.Value;
		}

		protected virtual void OnVpnConnectionChangedHandler(object sender, EventArgs<string> e)
		{
			// A null, empty or whitespace-only connection value, such as "  ", means no active VPN
			// connection.
			IsVpnConnectionActive = string.IsNullOrWhiteSpace(e.Value) == false;
		}

		protected virtual void OnAuthenticationTypePersistencesChanged(object sender, EventArgs<Dictionary<AuthenticationType, (bool isConfigured, bool isRequired)>> e)
		{
			LatestPersistenceByAuthenticationType = e.Value;
			InitializeVpnAuthenticationString();
		}

		protected virtual void OnVolatileAuthenticationTypesChanged(object sender, EventArgs<List<AuthenticationType>> e)
		{
			LatestVolatileAuthenticationTypes = e.Value;
		}

		protected virtual void CommonInformationChangedProgressHandler(CommonInformation e)
		{
			// The comparison must run before the cache is overwritten. For example, a change from
			// another mode to VPN sets fireEvent and then starts the VPN, while a repeated VPN
			// report does not.
			var fireEvent = LatestCommonInformation?.OperationalMode != e.OperationalMode;

			LatestCommonInformation = e;

			if (fireEvent && LatestCommonInformation.OperationalMode == OperationalMode.VPN)
			{
				InitializeVpn();
			}
		}

		protected virtual void RxInformationChangedProgressHandler(RxInformation e)
		{
			LatestRxInformation = e;
		}

		protected virtual void CommonSettingsChangedProgressHandler(CommonSettings e)
		{
			LatestCommonSettings = e;
			// No label is passed, so this only records the name; subclasses that pass a label also
			// update its markup.
			UpdateFriendlyName(e.FriendlyName);
		}

		protected virtual void RxSettingsChangedProgressHandler(RxSettings e)
		{
			LatestRxSettings = e;
		}

		protected virtual void AutoLoginChangedHandler(object sender, EventArgs<string> e)
		{
			AutoLoginUsername = e.Value;
		}

		protected virtual void TxSnapshotChangedHandler(object sender, EventArgs<(SecureUnitSnapshot snapshot, bool enabled)> e)
		{
			SpecialSnapshot = e.Value;
		}

		protected virtual void OnKeyReleaseEvent(object sender, Gtk.KeyReleaseEventArgs e)
		{
			// With no AV client the method returns early, so UserActive is not raised for keyboard
			// input in that case.
			if (AVControllerUIClient == null)
			{
				return;
			}

			Gdk.EventKey keyEvent = e.Event;
			// The Ctrl check comes first because plain Print would also match the next branch.
			// Ctrl+Print captures the compositors, with Shift passed as the flag, plain Print
			// captures the OSD and Escape hides it. Every handled key release then leaves monitor
			// power saving.
			if (keyEvent.Key == Gdk.Key.Print && keyEvent.State.HasFlag(Gdk.ModifierType.ControlMask))
			{
				AVControllerUIClient.CaptureDisplayOutputCompositors(keyEvent.State.HasFlag(Gdk.ModifierType.ShiftMask));
			}
			else if (keyEvent.Key == Gdk.Key.Print)
			{
				AVControllerUIClient.CaptureOSD();
			}
			else if (keyEvent.Key == Gdk.Key.Escape)
			{
				AVControllerUIClient.HideOSD();
			}
			AVControllerUIClient.LeaveMonitorsPowerSaving(false);
			UserActive?.Invoke(this, EventArgsKeyboardActivity);
		}

		protected virtual void OnButtonReleaseEvent(object sender, Gtk.ButtonReleaseEventArgs e)
		{
			// A button release wakes monitors but does not raise UserActive; pointer activity is
			// reported from motion events instead.
			AVControllerUIClient?.LeaveMonitorsPowerSaving(false);
		}

		protected virtual void OnMotionNotifyEvent(object sender, Gtk.MotionNotifyEventArgs e)
		{
			AVControllerUIClient?.LeaveMonitorsPowerSaving(false);
			UserActive?.Invoke(this, EventArgsFocusPointerActivity);
		}

		protected virtual void UpdateFriendlyName(string friendlyName, Gtk.Label label = null)
		{
			FriendlyName = friendlyName;
			if (label != null)
			{
				// The interpolated string turns the doubled braces into a literal {0} for
				// string.Format. A friendly name of "A&B" is escaped to "A&amp;B" inside the large
				// span. A blank name falls back to the session serial number.
				label.Markup = string.IsNullOrWhiteSpace(friendlyName) == false
								? string.Format($"<span size=\"x-large\">{{0}}</span>", System.Security.SecurityElement.Escape(friendlyName))
								: string.Format($"<span size=\"x-large\">{{0}}</span>", SessionData.CommonInformationSessionData.SerialNumber);
			}
		}

		protected AuthenticationType GetEnumValueFromAuthenticationComboboxEntry(string entryText)
		{
			var result = AuthenticationType.Password;

			if (string.IsNullOrWhiteSpace(entryText))
			{
				return result;
			}

			// FirstOrDefault on the dictionary yields a pair with a null key and null value when
			// nothing matches, which the comparison with default detects; an unknown or blank
			// entry text therefore gives Password.
			var item = LocalizedStringValueByEnumValue.FirstOrDefault(p => p.Value == entryText);
			if (item.Equals(default(KeyValuePair<Enum, string>)) == false)
			{
				result = (AuthenticationType)(object)item.Key;
			}
			return result;
		}

		protected void ResetLocalizedStringDictionary(Dictionary<AuthenticationType, string> dict)
		{
			// A null map is ignored and leaves the shared dictionary unchanged; otherwise its
			// contents are replaced in full rather than merged.
			if (dict == null || LocalizedStringValueByEnumValue == null)
			{
				return;
			}

			LocalizedStringValueByEnumValue.Clear();
			foreach (var localItem in dict)
			{
				LocalizedStringValueByEnumValue[localItem.Key] = localItem.Value;
			}
		}

		protected virtual void InitializeComboboxVpnAuthenticationString()
		{
			/// Dummy Implementation. It helps us to avoid InitializeComboboxVpnAuthenticationString
			/// implementations on few derived classes
		}

		protected void InitializeComboboxVpnAuthenticationString(Gtk.ComboBoxText comboBox, bool onlyVolatile)
		{
			// The combo box is refilled only in VPN mode. Its ListStore model is cleared, then one
			// localized entry is added per key, taken from the volatile list or from the
			// persistence map depending on onlyVolatile.
			if (LatestCommonInformation?.OperationalMode == OperationalMode.VPN && comboBox != null)
			{
				(((Gtk.ComboBox)comboBox).Model as Gtk.ListStore)?.Clear();

				IEnumerable<AuthenticationType> keys = onlyVolatile ? LatestVolatileAuthenticationTypes : LatestPersistenceByAuthenticationType.Keys;
				keys.ForEach(item => comboBox.AppendText(StringHelper.LoadString(item)));
			}
		}

		protected void ShowMessage(string title,
								   string description,
								   string details = null,
								   Gtk.MessageType messageType = Gtk.MessageType.Info,
								   Gtk.ButtonsType buttonType = Gtk.ButtonsType.Close,
								   AutoCloseDialog remoteHiding = AutoCloseDialog.None,
								   bool keepOnTop = false)
		{
			// Returns silently, without logging, when the window is hidden or the title or
			// description is blank.
			if (IsVisible == false || string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(description))
			{
				return;
			}

			var lbrk = Environment.NewLine;
			Log.Info($"{title}{lbrk}{description}{lbrk}{details}");
			Log.Info($"Keep on top status : {keepOnTop}");
			// ToList copies the keys first because the dictionary cannot be written to while its
			// own key collection is being enumerated.
			foreach (var item in ClosabilityStateByAutoCloseDialogItem.Keys.ToList())
			{
				ClosabilityStateByAutoCloseDialogItem[item] = true;
			}

			ClosabilityStateByAutoCloseDialogItem[remoteHiding] = false;
			// The OSD is shown before the dialog opens so the message appears on screen.
			AVControllerUIClient.ShowOSD();

			MessageDialog messageW = new(this, title, description, details, messageType, buttonType, null) { KeepOnTop = keepOnTop };

			if (remoteHiding != AutoCloseDialog.None)
			{
				messageW.Show(ClosabilityStateByAutoCloseDialogItem, remoteHiding);
			}
			else
			{
				messageW.Show();
			}
		}

		protected Gtk.ResponseType RunMessage(string title,
											  string description,
											  string details = null,
											  Gtk.MessageType messageType = Gtk.MessageType.Info,
											  Gtk.ButtonsType buttonType = Gtk.ButtonsType.Close,
											  AutoCloseDialog remoteHiding = AutoCloseDialog.None)
		{
			// Returns ResponseType.None when the dialog is not shown, so callers can tell it apart
			// from a user response.
			if (IsVisible == false || string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(description))
			{
				return Gtk.ResponseType.None;
			}

			var lbrk = Environment.NewLine;
			Log.Info($"{title}{lbrk}{description}{lbrk}{details}");
			ClosabilityStateByAutoCloseDialogItem[remoteHiding] = false;
			AVControllerUIClient.ShowOSD();

			MessageDialog messageW = new(this, title, description, details, messageType, buttonType);
			if (remoteHiding != AutoCloseDialog.None)
			{
				return messageW.Run(ClosabilityStateByAutoCloseDialogItem, remoteHiding);
			}
			return messageW.Run();
		}

		protected void ShowMessageOnUiThread(string title,
											 string description,
											 string details = null,
											 Gtk.MessageType messageType = Gtk.MessageType.Info,
											 Gtk.ButtonsType buttonType = Gtk.ButtonsType.Close,
											 AutoCloseDialog remoteHiding = AutoCloseDialog.None,
											 bool keepOnTop = false)
		{
			// Only schedules the call, so the visibility and text checks in ShowMessage run later
			// on the main thread.
			UIManager.ScheduleOnMainThread(() => ShowMessage(title, description, details, messageType, buttonType, remoteHiding, keepOnTop));
		}

		protected void RunMessageOnUiThread(string title,
											string description,
											string details = null,
											Gtk.MessageType messageType = Gtk.MessageType.Info,
											Gtk.ButtonsType buttonType = Gtk.ButtonsType.Close,
											AutoCloseDialog remoteHiding = AutoCloseDialog.None)
		{
			// The dialog response is discarded; callers that need it must use RunMessage on the
			// main thread.
			UIManager.ScheduleOnMainThread(() => RunMessage(title, description, details, messageType, buttonType, remoteHiding));
		}

		private void CommonInformationChangedHandler(object sender, EventArgs e)
		{
			// Receives the untyped event and unwraps the value before reporting it through
			// Progress, which moves it to the captured context.
			CommonInformationChangedProgress.Report((e as EventArgs<CommonInformation>).Value);
		}

		private void RxInformationChangedHandler(object sender, EventArgs e)
		{
			RxInformationChangedProgress.Report((e as EventArgs<RxInformation>).Value);
		}

		private void CommonSettingsChangedHandler(object sender, EventArgs e)
		{
			CommonSettingsChangedProgress.Report((e as EventArgs<CommonSettings>).Value);
		}

		private void RxSettingsChangedHandler(object sender, EventArgs<RxSettings> e)
		{
			RxSettingsChangedProgress.Report(e.Value);
		}

		private void InitializeVpn()
		{
			// Prevents a second set of subscriptions if the operational mode switches into VPN
			// again.
			if (VpnClient != null)
			{
				Log.Warn("VPN init called but already it's already initialized.");
				return;
			}
			// A receiver that does not implement ISolnerel throws here, since the null-conditional
			// applies only to the client and not to the cast.
			VpnClient = (ReceiverController as ISolnerel).Vpn;
			if (VpnClient != null)
			{
				// Handlers are attached before Initialization is called, so events the client
				// raises from that call onward reach this window.
				VpnClient.VpnConnectionChanged += OnVpnConnectionChangedHandler;
				VpnClient.VpnConfigurationDone += OnVpnConfigurationDoneHandler;
				VpnClient.AuthenticationTypePersistencesChanged += OnAuthenticationTypePersistencesChanged;
				VpnClient.VolatileAuthenticationTypesChanged += OnVolatileAuthenticationTypesChanged;
				VpnClient.Initialization();
				InitializeComboboxVpnAuthenticationString();
				InitializeVpnAuthenticationString();
			}
		}

		private void InitializeVpnAuthenticationString()
		{
			if (LatestCommonInformation?.OperationalMode == OperationalMode.VPN && LatestPersistenceByAuthenticationType != null)
			{
				// Builds a new map from each persisted authentication type to its localized text
				// and installs it in the shared dictionary, which the combo box reverse lookup
				// depends on.
				var temp = new Dictionary<AuthenticationType, string>();
				foreach (var item in LatestPersistenceByAuthenticationType.Keys)
				{
					temp[item] = StringHelper.LoadString(item);
				}

				ResetLocalizedStringDictionary(temp);
			}
		}

		private void InitializeControllers(Dictionary<string, IController> controllersByTypeName)
		{
			CommonInformationController = controllersByTypeName.GetCastValueOfType<ICommonInformationController>();
			// Stored as the untyped controller, unlike the other controllers, which are cast to
			// their interfaces.
			rxInformationController = controllersByTypeName.GetValueOfType<IRxInformationController>();
			SettingsController = controllersByTypeName.GetCastValueOfType<IRxSettingsController>();
			AuthenticationController = controllersByTypeName.GetCastValueOfType<IAuthentication>();
			AVControllerUIClient = controllersByTypeName.GetCastValueOfType<IAVControllerUIClient>();
		}

		private void AttachControllersHandlers(Dictionary<string, IController> controllersByTypeName)
		{
			SettingsController.Changed += CommonSettingsChangedHandler;
			SettingsController.DeviceSettingsChanged += RxSettingsChangedHandler;
			CommonInformationController.Changed += CommonInformationChangedHandler;
			rxInformationController.Changed += RxInformationChangedHandler;
			// The monitor-events controller is looked up again here rather than stored, and
			// DetachControllersHandlers repeats the same lookup.
			controllersByTypeName.GetCastValueOfType<ITxMonitorEvents>().TxSnapshotChanged += TxSnapshotChangedHandler;
			AuthenticationController.AutoLoginChanged += AutoLoginChangedHandler;
		}

		private void DetachControllersHandlers(IReadOnlyDictionary<string, IController> controllersByTypeName)
		{
			// Mirrors AttachControllersHandlers, so every handler added there is removed here.
			controllersByTypeName.GetCastValueOfType<ITxMonitorEvents>().TxSnapshotChanged -= TxSnapshotChangedHandler;
			AuthenticationController.AutoLoginChanged -= AutoLoginChangedHandler;
			SettingsController.Changed -= CommonSettingsChangedHandler;
			SettingsController.DeviceSettingsChanged -= RxSettingsChangedHandler;
			CommonInformationController.Changed -= CommonInformationChangedHandler;
			rxInformationController.Changed -= RxInformationChangedHandler;
		}
	}
}
