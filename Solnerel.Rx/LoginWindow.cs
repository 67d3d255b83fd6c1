/*
 * Shows a fixed-size, undecorated login screen, built in code, and decides whether a user may log
 * in. Typed credentials and remote login requests both go through ValidateAndLogin. If the domain
 * box is checked and a domain is selected, it sends user@domain to ADHelper.Authenticate on a pool
 * thread. Otherwise RetrieveUserAccess queries the local web service with basic authentication,
 * retrying while it stays unreachable. Either way the calling thread blocks until a result is
 * known. Handlers for Receiver and LanguageHelper events reach widgets through
 * UIManager.ScheduleOnMainThread, and OnDestroyed removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.KeepAlive;
using Solnerel.ServiceInterface;
using Solnerel.WebServiceModel;
using Solnerel.WebServiceHost.Utils;
using Gdk;
using Gtk;
using Mono.Unix;
using ServiceStack;
using ServiceStack.OrmLite;
using Pango;
using Utilities.Internal.Shared;

namespace Solnerel.Rx
{
	/// <summary>
	/// All widgets are created in Build, which the constructor calls before touching any field
	/// below.
	/// </summary>
	public class LoginWindow : MainWindow
	{
		/// <summary>
		/// Written by the pool-thread worker in UpdateDomainList and read on the calling thread
		/// only after that worker signals its event. The LINQ query stored here is deferred, so
		/// each enumeration re-runs the filtering over rows already loaded in memory.
		/// </summary>
		private IEnumerable<string> domainList;

		private Gtk.Alignment LoginWindow_Alignment_Center;
		private VBox LoginWindow_VBox_Info;
		private Label LoginWindow_Label_ProductName;
		private Label LoginWindow_Label_FriendlyName;
		private Label LoginWindow_Label_InitAutoLogin;
		private Table LoginWindow_Table_Login;
		private Gtk.Alignment LoginWindow_Alignment_Image;
		private Gtk.Image LoginWindow_Image_User;
		private Button LoginWindow_Button_Login;
		private CheckButton LoginWindow_CheckBox_Domain;
		private ComboBoxText LoginWindow_Combobox_Domain;
		private Entry LoginWindow_Entry_Password;
		private Entry LoginWindow_Entry_UserName;
		private HBox LoginWindow_HBox_Localization;
		private Button LoginWindow_Button_KeyboardLanguageSettings;
		private HBox LoginWindow_HBox_LoginFailed;
		private Gtk.Image imageError;
		private Label LoginWindow_Label_AuthenticationErrorMessage;
		private Label LoginWindow_Label_Password;
		private Label LoginWindow_Label_Username;

		public LoginWindow()
		{
			// Build must run first: every widget field is null until it assigns them.
			Build();

			LoginWindow_Label_ProductName.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Label_FriendlyName.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Label_Username.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Label_Username.SetAlignment(0.07f, 0.5f);
			LoginWindow_Label_Password.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Label_Password.SetAlignment(0.07f, 0.5f);
			LoginWindow_Label_AuthenticationErrorMessage.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Label_InitAutoLogin.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			LoginWindow_Button_KeyboardLanguageSettings.ModifyFg(StateType.Normal, TextOnBackgroundColor);
			// Prelight is the pointer-hover state; the login button gets the same background
			// further down.
			LoginWindow_Button_KeyboardLanguageSettings.ModifyBg(StateType.Prelight, new Gdk.Color(0, 148, 255));

			// The icon with the globe is wider (60 px against 40 px) while both stay 30 px high,
			// so the button keeps one height in either mode.
			if (LanguageHelper.MultipleLanguageSupport)
			{
				Pixbuf keyboardAndLanguageIcon = new Pixbuf(SharedResources.Images.KeyboardAndGlobeInWhite.AsSharedStream);
				LoginWindow_Button_KeyboardLanguageSettings.Image = new Gtk.Image(keyboardAndLanguageIcon.ScaleSimple(60, 30, InterpType.Bilinear));
			}
			else
			{
				Pixbuf keyboardIcon = new Pixbuf(SharedResources.Images.KeyboardInWhite.AsSharedStream);
				LoginWindow_Button_KeyboardLanguageSettings.Image = new Gtk.Image(keyboardIcon.ScaleSimple(40, 30, InterpType.Bilinear));
			}

			LoginWindow_Button_KeyboardLanguageSettings.ImagePosition = PositionType.Left;
			// The button's caption label is found by walking its children and wrapped at 28
			// characters here. ConfigureButtons, reached through UpdateControls at the end of this
			// constructor, narrows it to 18 when only one language is supported.
			Label lbl = GtkHelper.FindFirstChild<Label>(LoginWindow_Button_KeyboardLanguageSettings);
			if (lbl != null)
			{
				lbl.LineWrapMode = Pango.WrapMode.Word;
				lbl.LineWrap = true;
				lbl.WidthChars = 28;
			}

			// Right-to-left direction places the check indicator on the right of the label text;
			// the alignment then pushes the whole widget to the left edge of its cell.
			LoginWindow_CheckBox_Domain.Direction = TextDirection.Rtl;
			LoginWindow_CheckBox_Domain.SetAlignment(0f, 0.5f);

			LoginWindow_Entry_Password.Visibility = false;

			Pixbuf genderNeutralUserIcon = new Pixbuf(SharedResources.Images.GenderNeutralUserBlackAndWhite.AsSharedStream);
			Pixbuf loginIcon = new Pixbuf(SharedResources.Images.LoginInWhite.AsSharedStream);
			if (genderNeutralUserIcon != null)
			{
				LoginWindow_Image_User.Pixbuf = genderNeutralUserIcon.ScaleSimple(50, 50, InterpType.Bilinear);
			}
			if (loginIcon != null)
			{
				LoginWindow_Button_Login.Image = new Gtk.Image(loginIcon.ScaleSimple(30, 30, InterpType.Bilinear));
			}
			LoginWindow_Button_Login.ModifyBg(StateType.Prelight, new Gdk.Color(0, 148, 255));

			LoginWindow_Button_Login.Clicked += OnButtonLoginClicked;
			LoginWindow_CheckBox_Domain.Toggled += OnCheckButtonDomainToggled;

			LoginWindow_Entry_UserName.Changed += OnEntryUserNameChanged;
			LoginWindow_Entry_Password.Changed += OnEntryPasswordChanged;

			// Both entries are empty at this point, so the login button starts insensitive until
			// text is typed into both.
			UpdateButtonLoginEnabledState();

			// These handlers only schedule work on the main thread. OnDestroyed removes each
			// subscription made here, so a destroyed window no longer receives them.
			Receiver.RemoteLoginRequested += ReceiverRemoteLoginRequestedHandler;
			Receiver.DomainListChanged += DomainListChangedHandler;
			Receiver.AutoLoginChanged += AutoLoginChangedHandler;
			LoginWindow_Combobox_Domain.Changed += OnComboBoxDomainChanged;

			LoginWindow_Button_KeyboardLanguageSettings.Clicked += OnButtonChangeLanguageClicked;
			LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;

			// Runs last so translated strings, the product name and colours are applied to widgets
			// that are already fully configured.
			UpdateControls();
		}

		/// <summary>
		/// Removes every Receiver and LanguageHelper subscription made in the constructor before
		/// the base teardown runs.
		/// </summary>
		protected override void OnDestroyed()
		{
			Receiver.RemoteLoginRequested -= ReceiverRemoteLoginRequestedHandler;
			Receiver.DomainListChanged -= DomainListChangedHandler;
			Receiver.AutoLoginChanged -= AutoLoginChangedHandler;
			LanguageHelper.LanguageChanged -= LanguageHelper_LanguageChanged;
			base.OnDestroyed();
		}

		/// <summary>
		/// UpdateDomainList sets Active, which reaches this handler when the value changes, so the
		/// combo is usable only while the domain box is checked.
		/// </summary>
		protected void OnCheckButtonDomainToggled(object sender, EventArgs e)
		{
			LoginWindow_Combobox_Domain.Sensitive = LoginWindow_CheckBox_Domain.Active;
		}

		protected void OnComboBoxDomainChanged(object sender, EventArgs e)
		{
			// 21 matches the WidthChars given to the cell renderer in UpdateDomainList; longer
			// names are ellipsized in the combo, so the tooltip shows the full text. With no item
			// selected, ActiveText is null and the tooltip is turned off.
			if (LoginWindow_Combobox_Domain.ActiveText?.Length > 21)
			{
				LoginWindow_Combobox_Domain.HasTooltip = true;
				LoginWindow_Combobox_Domain.TooltipText = LoginWindow_Combobox_Domain.ActiveText;
			}
			else
			{
				LoginWindow_Combobox_Domain.HasTooltip = false;
			}
		}

		/// <summary>
		/// Called on the main thread after a successful login, so the next user starts with blank
		/// fields and the cursor in the user name entry.
		/// </summary>
		private void ResetLoginControls()
		{
			LoginWindow_Entry_UserName.Text = string.Empty;
			LoginWindow_Entry_Password.Text = string.Empty;
			LoginWindow_Entry_UserName.GrabFocus();
		}

		/// <summary>
		/// UpdateControls touches widgets, so the work is queued on the main thread rather than run
		/// in the event's context.
		/// </summary>
		private void LanguageHelper_LanguageChanged(object sender, EventArgs e)
		{
			UIManager.ScheduleOnMainThread(() => UpdateControls());
		}


		/// <summary>
		/// Loads the distinct domain names from stored accounts and rebuilds the domain controls.
		/// With no names, the checkbox and combo are hidden. Otherwise the combo is filled, sorted
		/// and given a first selection. The calling thread blocks until the database read finishes.
		/// </summary>
		private void UpdateDomainList()
		{
			using (var mre = new ManualResetEvent(false))
			{
				// The database read runs on a pool thread while the caller waits on mre below.
				ThreadPool.QueueUserWorkItem(_ =>
					{
						try
						{
						using (var db = UserDatabase.Container?.TryResolve<ServiceStack.Data.IDbConnectionFactory>()?.OpenDbConnection())
						{
							// Domain names come from stored accounts whose user names pass
							// IsDomainUser, reduced by DomainNameFragment and de-duplicated. If no
							// connection factory is registered, db is null and this line throws;
							// the catch below then leaves the list empty.
							domainList = db.Select<ServiceStack.Auth.UserAuth>()
										   .Where(p => ADUtils.IsDomainUser(p.UserName))
										   ?.Select(x => ADUtils.DomainNameFragment(x.UserName))
										   ?.Distinct()
										   ?? new List<string>();
						}
						}
						catch (Exception ex)
						{
							Log.Warn("Exception occured while reading the domain list.", ex);
							domainList = new List<string>();
						}
						finally
						{
							// Set in finally so the wait ends on success and on failure alike;
							// without it a failed read would block the caller forever.
							mre.Set();
						}
					});
				// Blocks until the worker has assigned domainList, which the try or the catch
				// always does, so it is never null past this point.
				mre.WaitOne();

				// Count() enumerates the deferred query once; the foreach below enumerates it
				// again.
				if (domainList?.Count() == 0)
				{
					// Unchecking makes the Toggled handler desensitize the combo, so
					// ValidateAndLogin ignores any stale selection.
					LoginWindow_CheckBox_Domain.Active = false;
					LoginWindow_CheckBox_Domain.Hide();
					LoginWindow_Combobox_Domain.Hide();
					// Tab order skips the hidden domain widgets.
					LoginWindow_Table_Login.FocusChain = new Widget[]
					{
						LoginWindow_Entry_UserName,
						LoginWindow_Entry_Password,
						LoginWindow_Button_Login
					};
				}
				else
				{
					// Checking the box makes the combo sensitive through
					// OnCheckButtonDomainToggled.
					LoginWindow_CheckBox_Domain.Active = true;
					LoginWindow_CheckBox_Domain.Show();

					ListStore lstore = new ListStore(typeof(string));
					// WidthChars 21 here and the length test in OnComboBoxDomainChanged must stay
					// equal: names longer than the cell are ellipsized and then shown whole in a
					// tooltip.
					var _cell = LoginWindow_Combobox_Domain.Cells[0] as CellRendererText;
					_cell.WidthChars = 21;
					_cell.Ellipsize = EllipsizeMode.End;

					foreach (var item in domainList)
					{
						// Null or empty fragments are dropped, so the store can hold fewer rows
						// than the query yielded.
						if (!string.IsNullOrEmpty(item))
						{
							lstore.AppendValues(item);
						}
					}
					// Sorting ascending on the single text column means index 0 is the
					// alphabetically first domain. For example, with "lab" and "corp" the combo
					// starts on "corp".
					lstore.SetSortColumnId(0, SortType.Ascending);

					//Remove previous data from Combobox
					LoginWindow_Combobox_Domain.Model = lstore;
					LoginWindow_Combobox_Domain.Active = 0;

					// Setting Active may not raise Changed when the index is already 0, so the
					// tooltip is refreshed directly.
					OnComboBoxDomainChanged(this, new EventArgs());

					LoginWindow_Combobox_Domain.Show();
					LoginWindow_Table_Login.FocusChain = new Widget[]
					{
						LoginWindow_Entry_UserName,
						LoginWindow_Entry_Password,
						LoginWindow_CheckBox_Domain,
						LoginWindow_Combobox_Domain,
						LoginWindow_Button_Login
					};
				}
			}
		}

		/// <summary>
		/// Whitespace-only text counts as empty, so both fields need at least one visible character
		/// before the button is sensitive.
		/// </summary>
		private void UpdateButtonLoginEnabledState()
		{
			LoginWindow_Button_Login.Sensitive = !string.IsNullOrWhiteSpace(LoginWindow_Entry_UserName.Text) && !string.IsNullOrWhiteSpace(LoginWindow_Entry_Password.Text);
		}

		/// <summary>
		/// Reads the selected domain name from column 0 of the combo's model. GetActiveIter returns
		/// false when nothing is selected, leaving the domain null, and ValidateAndLogin then uses
		/// the local account path.
		/// </summary>
		private void OnButtonLoginClicked(object sender, EventArgs e)
		{
			string selectedDomain = null;
			TreeIter iter;
			if (LoginWindow_Combobox_Domain.GetActiveIter(out iter))
			{
				selectedDomain = LoginWindow_Combobox_Domain.Model.GetValue(iter, 0) as string;
			}

			ValidateAndLogin(selectedDomain, LoginWindow_Entry_UserName.Text, LoginWindow_Entry_Password.Text, false);
		}

		private void OnEntryUserNameChanged(object sender, EventArgs e)
		{
			UpdateButtonLoginEnabledState();
		}

		/// <summary>
		/// Typing into the password after a failed attempt hides the failure message.
		/// ValidateAndLogin relies on this when it clears the field.
		/// </summary>
		private void OnEntryPasswordChanged(object sender, EventArgs e)
		{
			UpdateButtonLoginEnabledState();
			if (LoginWindow_HBox_LoginFailed.Visible)
			{
				LoginWindow_HBox_LoginFailed.Hide();
			}
		}

		/// <summary>
		/// Rebuilding the list touches widgets, so it is scheduled on the main thread.
		/// </summary>
		private void DomainListChangedHandler(object sender, EventArgs e)
		{
			UIManager.ScheduleOnMainThread(() => UpdateDomainList());
		}

		/// <summary>
		/// Disabled and the enum's default value both bring back the manual form and make the login
		/// button the default. Enabled and UserChanged show the initializing label instead. Any
		/// other value leaves the screen unchanged.
		/// </summary>
		private void AutoLoginChangedHandler(object sender, AppAndDevice.EventArgs<AutoLoginChange> e)
		{
			UIManager.ScheduleOnMainThread(() =>
				{
					if (e.Value == AutoLoginChange.Disabled || e.Value == default(AutoLoginChange))
					{
						LoginWindow_Label_InitAutoLogin.Hide();
						LoginWindow_Table_Login.Show();
						LoginWindow_Button_Login.GrabDefault();
					}
					else if (e.Value == AutoLoginChange.Enabled || e.Value == AutoLoginChange.UserChanged)
					{
						LoginWindow_Label_InitAutoLogin.Show();
						LoginWindow_Table_Login.Hide();
					}
				});
		}

		/// <summary>
		/// Opens the language and keyboard dialog titled with the device's friendly name. Once Run
		/// returns, it reports the current locale and keyboard layout to Receiver.
		/// </summary>
		private void OnButtonChangeLanguageClicked(object sender, EventArgs e)
		{
			string friendlyName = LatestCommonSettings?.FriendlyName;
			// A null or empty friendly name falls back to the device serial number, so the dialog
			// always receives some identifier.
			if (string.IsNullOrEmpty(friendlyName))
			{
				friendlyName = Receiver.GetCommonInformationClone().SerialNumber;
			}

			LanguageKeyboardDialog languageKeyboardDialog = new LanguageKeyboardDialog(this, StringHelper.LoadString("LoginWindow_ConfigureLanguageSettings_Title"), friendlyName, true);
			languageKeyboardDialog.Run(null);

			Receiver.UpdateKeyboardLanguageInformation(LanguageHelper.GetCurrentLocale(), KeyboardLayoutHelper.GetCurrentLayout());
		}

		/// <summary>
		/// Reloads every translated string, applies colours, then replaces the placeholder product
		/// name markup that Build set.
		/// </summary>
		private void UpdateControls()
		{
			this.ReloadAllStrings();
			// In single-language mode the button's caption is replaced with the keyboard-only
			// translation, overriding what ReloadAllStrings loaded.
			if (!LanguageHelper.MultipleLanguageSupport)
			{
				string translation = StringHelper.LoadString("LoginWindow_Button_KeyboardSettings");
				LoginWindow_Button_KeyboardLanguageSettings.Label = translation;
			}
			ConfigureButtons();

			LoginWindow_Label_ProductName.LabelProp = ProductName;
		}

		/// <summary>
		/// Applies colours to the interactive widgets and resets the keyboard button's caption wrap
		/// width, because UpdateControls may run again after a language change.
		/// </summary>
		private void ConfigureButtons()
		{
			LoginWindow_Button_Login.SetColors();

			LoginWindow_Entry_UserName.SetColors();

			LoginWindow_CheckBox_Domain.SetColors();
			LoginWindow_Combobox_Domain.SetColors();

			LoginWindow_Entry_Password.SetColors();

			LoginWindow_Button_KeyboardLanguageSettings.SetColors();
			Label lbl = GtkHelper.FindFirstChild<Label>(LoginWindow_Button_KeyboardLanguageSettings);

			if (lbl != null)
			{
				lbl.LineWrapMode = Pango.WrapMode.Word;
				lbl.LineWrap = true;
				// The single-language caption is shorter and the keyboard-only icon narrower, so
				// the label wraps at 18 characters instead of 28.
				lbl.WidthChars = LanguageHelper.MultipleLanguageSupport ? 28 : 18;
			}
		}

		/// <summary>
		/// Remote requests pass no domain and are marked automatic, so they always go through
		/// RetrieveUserAccess and are logged as automatic logins.
		/// </summary>
		private void ReceiverRemoteLoginRequestedHandler(object sender, RemoteLoginRequestedEventArgs e)
		{
			ValidateAndLogin(null, e.UserName, e.Password, true);
		}

		/// <summary>
		/// Sets shouldLogIn from the domain or local check, treats any exception as a refusal, then
		/// either logs the user in through Receiver or shows the failure state. UI updates are
		/// queued on the main thread, so callers on other threads are also handled.
		/// </summary>
		private void ValidateAndLogin(string domainName, string userName, string password, bool isAutomatic)
		{
			bool shouldLogIn = false;
			try
			{
				// The domain path needs both a domain name and a checked box; otherwise the plain
				// user name goes to the local service.
				if (!string.IsNullOrEmpty(domainName) && LoginWindow_CheckBox_Domain.Active)
				{
					// From here on userName carries the domain suffix, so the audit lines and
					// Receiver.LoginUser receive the user@domain form.
					userName = userName + "@" + domainName;
					AuthenticationResponse authenticationResponse = null;
					using (var mre = new ManualResetEvent(false))
					{
						ThreadPool.QueueUserWorkItem(_ =>
							{
								try
								{
									// A throw here is logged and leaves authenticationResponse
									// null, which the check below treats as not authenticated.
									authenticationResponse = ADHelper.Authenticate(userName, password, new LoginWindowRolesAndPermissionsVerifier());
								}
								catch (Exception ex)
								{
									Log.Warn("Exception occured while authenticating user " + userName + ".", ex);
								}
								finally
								{
									mre.Set();
								}
							});
						// The calling thread waits for the pool thread; finally guarantees Set is
						// reached.
						mre.WaitOne();
					}

					if (authenticationResponse?.IsAuthenticated ?? false)
					{
						// Authentication alone is not enough: the response must also carry the
						// Admin or User role.
						shouldLogIn = authenticationResponse.Roles.Contains("Admin") || authenticationResponse.Roles.Contains("User");
					}
				}
				else
				{
					shouldLogIn = RetrieveUserAccess(userName, password);
				}
			}
			catch (SocketException ex)
			{
				// Each catch below only logs, leaving shouldLogIn false, so every failure goes
				// down the refusal branch.
				Log.Warn("An error was encountered when resolving the address.", ex);
			}
			catch (ArgumentException ex)
			{
				Log.Warn("Invalid IP address.", ex);
			}
			catch (Exception ex)
			{
				Log.Warn("Exception occured while validating credentials for user " + userName + ".", ex);
			}

			if (shouldLogIn)
			{
				Log.InfoRaw("[Audit] User " + userName + " " + (isAutomatic ? "is automatically " : string.Empty) + "logged in.");
				Receiver.LoginUser(userName, password);
				UIManager.ScheduleOnMainThread(
					() =>
						{
							ResetLoginControls();
						});
			}
			else
			{
				Log.InfoRaw("[Audit] User " + userName + " tried to " + (isAutomatic ? "automatically " : string.Empty) + "log in but was not authorized.");
				// The refusal branch also hides the auto-login label and shows the form, so a
				// failed automatic login leaves the manual form visible.
				UIManager.ScheduleOnMainThread(() =>
					{
						LoginWindow_Label_InitAutoLogin.Hide();
						LoginWindow_Table_Login.Show();
						// A name the user has already typed is kept; only an empty field is filled
						// with the attempted name.
						if (string.IsNullOrWhiteSpace(LoginWindow_Entry_UserName.Text))
						{
							LoginWindow_Entry_UserName.Text = userName;
						}

						LoginWindow_Entry_Password.HasFocus = true;
						// Clearing the password raises Changed, whose handler hides the failure
						// box. Showing the box afterwards keeps it visible, so this order must
						// stay.
						LoginWindow_Entry_Password.Text = string.Empty;

						LoginWindow_HBox_LoginFailed.Show();
					});
			}
		}

		/// <summary>
		/// Returns true only when the local service accepts the credentials and reports that the
		/// account is not the default admin. A 401 ends the loop at once with false. Other failures
		/// are retried.
		/// </summary>
		private bool RetrieveUserAccess(string userName, string password)
		{
			Log.Debug("Checking ServiceStack authorization for user " + userName + ".");
			// Let the the service start up completely. If the service is running fast to the point where the login screen appears, then
			// the service may be running, but it is possibly still not 100% finished initializing all of its internals (e.g. AuthenticationFeature).
			// The workaround is basically to retry up to a certain number of times. If the service responds with an authentication error, then it
			// means the service is up and the username/password is what is wrong, so just break out. Otherwise, wait a bit and retry.
			const int retryCountMax = 25;
			// Counts completed attempts; the loop condition pre-increments it, so attempt numbers
			// in the log start at 1.
			int retryCount = 0;
			bool authenticationFailed = false;
			bool isUserAuthorized = false;
			bool shouldRetry;
			do
			{
				try
				{
					Log.Debug(string.Format("Trying to authenticate user {0} - attempt #{1}.", userName, retryCount+1));
					using (var client = new JsonServiceClient("http://127.0.0.1:8080/"))
					{
						client.UserName = userName;
						client.Password = password;
						// Sends the basic authentication header with the first request rather than
						// waiting for a challenge.
						client.AlwaysSendBasicAuthHeader = true;
						// With 25 attempts of up to 1.5 s and 24 pauses of 0.5 s, a service that
						// never answers keeps the caller blocked for about 49.5 s before false is
						// returned.
						client.Timeout = TimeSpan.FromMilliseconds(1500.0);
						// Callbacks are not marshalled to a synchronization context, since this
						// call runs synchronously on the caller's thread.
						client.CaptureSynchronizationContext = false;
						client.HandleCallbackOnUiThread = false;

						RetrieveUserAccessResponse resp = client.Get(new RetrieveUserAccessRequest());
						// If the default admin password is not changed, block logins by all users - it is a security hazard.
						isUserAuthorized = !resp.IsDefaultAdmin;
					}
				}
				catch (WebServiceException ex)
				{
					Log.Debug(string.Format("RetrieveUserAccessRequest for user {0}, ex.StatusCode = {1}.", userName, ex.StatusCode));
					// Only 401 marks the credentials as wrong and stops the loop; any other status
					// leaves authenticationFailed false and the request is retried.
					authenticationFailed = ex.StatusCode == (int)HttpStatusCode.Unauthorized;
				}
				catch (WebException ex)
				{
					// A WebException without an HTTP response, such as a refused connection,
					// carries no status code and is retried.
					var httpResponse = ex.Response as HttpWebResponse;
					if (httpResponse != null)
					{
						Log.Debug(string.Format("RetrieveUserAccessRequest for user {0}, httpResponse.StatusCode = {1}.", userName, httpResponse.StatusCode));
						authenticationFailed = httpResponse.StatusCode == HttpStatusCode.Unauthorized;
					}
					else
					{
						Log.Debug(string.Format("RetrieveUserAccessRequest failed for user {0}, ex.Status = {1}.", userName, ex.Status));
					}
				}
				catch (Exception ex)
				{
					Log.Warn("Failed while checking ServiceStack authorization for user " + userName + ".", ex);
				}

				// The loop stops after 25 attempts, on a 401, or once authorized. A response with
				// IsDefaultAdmin true leaves isUserAuthorized false, so that case is retried until
				// the limit and then returns false.
				shouldRetry = ++retryCount < retryCountMax && !authenticationFailed && !isUserAuthorized;
				if (shouldRetry)
				{
					Thread.Sleep(TimeSpan.FromMilliseconds(500));
				}
			} while (shouldRetry);

			// At most one of the two flags is true here, so the message reads "not authorized"
			// after a 401 and "authorized" after success.
			if (authenticationFailed | isUserAuthorized)
			{
				Log.Debug("User " + userName + " is " + (authenticationFailed ? "not " : string.Empty) + "authorized in ServiceStack.");
			}
			else
			{
				Log.Debug("User " + userName + " authentication failed. Assuming unauthorized.");
			}

			return isUserAuthorized;
		}

		/// <summary>
		/// Creates the widget tree in code. Its table has 5 rows and 4 columns: the user image
		/// spans rows 0–3 in column 0 and the login button spans rows 0–3 in column 3. User name,
		/// password and domain sit in rows 0, 1 and 2 of columns 1–2. The failure box fills row 3
		/// and the language button row 4.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			WidthRequest = 1024;
			HeightRequest = 720;
			Name = "Solnerel.Rx.LoginWindow";
			Title = Catalog.GetString("LoginWindow");
			WindowPosition = WindowPosition.Center;
			Resizable = false;
			// Without decorations there is no title bar, and with a fixed 1024×720 size the window
			// fills a screen of that size.
			Decorated = false;

			// Scale values of 0 keep the content at its natural size, centred in the window.
			LoginWindow_Alignment_Center = new Gtk.Alignment(0.5f, 0.5f, 0f, 0f);
			LoginWindow_Alignment_Center.Name = "LoginWindow_Alignment_Center";

			LoginWindow_VBox_Info = new VBox();
			LoginWindow_VBox_Info.Name = "LoginWindow_VBox_Info";
			LoginWindow_VBox_Info.Spacing = 6;

			LoginWindow_Label_ProductName = new Label();
			LoginWindow_Label_ProductName.Name = "LoginWindow_Label_ProductName";
			LoginWindow_Label_ProductName.Xalign = 0f;
			LoginWindow_Label_ProductName.LabelProp = Catalog.GetString("<span size=\"x-large\"><b>labelProductName</b></span>");
			LoginWindow_Label_ProductName.UseMarkup = true;
			LoginWindow_Label_ProductName.Justify = Justification.Right;
			LoginWindow_VBox_Info.Add(LoginWindow_Label_ProductName);
			Box.BoxChild productNameChild = (Box.BoxChild)LoginWindow_VBox_Info[LoginWindow_Label_ProductName];
			productNameChild.Position = 0;
			productNameChild.Expand = false;
			productNameChild.Fill = false;

			LoginWindow_Label_FriendlyName = new Label();
			LoginWindow_Label_FriendlyName.Name = "LoginWindow_Label_FriendlyName";
			LoginWindow_Label_FriendlyName.Xalign = 0f;
			LoginWindow_Label_FriendlyName.LabelProp = Catalog.GetString("Friendly name");
			LoginWindow_Label_FriendlyName.UseMarkup = true;
			LoginWindow_VBox_Info.Add(LoginWindow_Label_FriendlyName);
			Box.BoxChild friendlyNameChild = (Box.BoxChild)LoginWindow_VBox_Info[LoginWindow_Label_FriendlyName];
			friendlyNameChild.Position = 1;
			friendlyNameChild.Expand = false;
			friendlyNameChild.Fill = false;

			LoginWindow_Label_InitAutoLogin = new Label();
			LoginWindow_Label_InitAutoLogin.Name = "LoginWindow_Label_InitAutoLogin";
			LoginWindow_Label_InitAutoLogin.Xalign = 0f;
			LoginWindow_Label_InitAutoLogin.LabelProp = Catalog.GetString("Initializing automatic login");
			LoginWindow_VBox_Info.Add(LoginWindow_Label_InitAutoLogin);
			Box.BoxChild initAutoLoginChild = (Box.BoxChild)LoginWindow_VBox_Info[LoginWindow_Label_InitAutoLogin];
			initAutoLoginChild.Position = 2;
			initAutoLoginChild.Expand = false;
			initAutoLoginChild.Fill = false;

			// Attach values left unset keep the table defaults, so a child without TopAttach
			// starts at row 0 and one without LeftAttach starts at column 0.
			LoginWindow_Table_Login = new Table(5u, 4u, false);
			LoginWindow_Table_Login.Name = "LoginWindow_Table_Login";
			LoginWindow_Table_Login.RowSpacing = 6u;
			LoginWindow_Table_Login.ColumnSpacing = 6u;

			LoginWindow_Alignment_Image = new Gtk.Alignment(0.5f, 0.5f, 1f, 1f);
			LoginWindow_Alignment_Image.Name = "LoginWindow_Alignment_Image";

			LoginWindow_Image_User = new Gtk.Image();
			LoginWindow_Image_User.Name = "LoginWindow_Image_User";
			LoginWindow_Alignment_Image.Add(LoginWindow_Image_User);
			LoginWindow_Table_Login.Add(LoginWindow_Alignment_Image);
			Table.TableChild imageChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Alignment_Image];
			imageChild.BottomAttach = 3u;
			imageChild.XOptions = AttachOptions.Fill;
			imageChild.YOptions = 0;

			LoginWindow_Button_Login = new Button();
			LoginWindow_Button_Login.CanDefault = true;
			LoginWindow_Button_Login.CanFocus = true;
			LoginWindow_Button_Login.Name = "LoginWindow_Button_Login";
			LoginWindow_Button_Login.FocusOnClick = false;
			LoginWindow_Button_Login.Relief = ReliefStyle.None;
			LoginWindow_Table_Login.Add(LoginWindow_Button_Login);
			Table.TableChild loginButtonChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Button_Login];
			loginButtonChild.BottomAttach = 3u;
			loginButtonChild.LeftAttach = 3u;
			loginButtonChild.RightAttach = 4u;
			loginButtonChild.YOptions = AttachOptions.Expand;

			LoginWindow_CheckBox_Domain = new CheckButton();
			LoginWindow_CheckBox_Domain.CanFocus = true;
			LoginWindow_CheckBox_Domain.Name = "LoginWindow_CheckBox_Domain";
			LoginWindow_CheckBox_Domain.Label = Catalog.GetString("Domain name");
			LoginWindow_CheckBox_Domain.DrawIndicator = true;
			LoginWindow_CheckBox_Domain.UseUnderline = true;
			LoginWindow_Table_Login.Add(LoginWindow_CheckBox_Domain);
			Table.TableChild domainCheckBoxChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_CheckBox_Domain];
			domainCheckBoxChild.TopAttach = 2u;
			domainCheckBoxChild.BottomAttach = 3u;
			domainCheckBoxChild.LeftAttach = 1u;
			domainCheckBoxChild.RightAttach = 2u;
			domainCheckBoxChild.XOptions = AttachOptions.Fill;
			domainCheckBoxChild.YOptions = AttachOptions.Fill;

			LoginWindow_Combobox_Domain = new ComboBoxText();
			LoginWindow_Combobox_Domain.Name = "LoginWindow_Combobox_Domain";
			LoginWindow_Table_Login.Add(LoginWindow_Combobox_Domain);
			Table.TableChild domainComboBoxChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Combobox_Domain];
			domainComboBoxChild.TopAttach = 2u;
			domainComboBoxChild.BottomAttach = 3u;
			domainComboBoxChild.LeftAttach = 2u;
			domainComboBoxChild.RightAttach = 3u;
			domainComboBoxChild.XOptions = AttachOptions.Fill;
			domainComboBoxChild.YOptions = AttachOptions.Fill;

			LoginWindow_Entry_Password = new Entry();
			LoginWindow_Entry_Password.CanFocus = true;
			LoginWindow_Entry_Password.Name = "LoginWindow_Entry_Password";
			LoginWindow_Entry_Password.IsEditable = true;
			LoginWindow_Entry_Password.ActivatesDefault = true;
			LoginWindow_Entry_Password.Visibility = false;
			// Visibility false makes the password entry show this character in place of each typed
			// one.
			LoginWindow_Entry_Password.InvisibleChar = '●';
			LoginWindow_Table_Login.Add(LoginWindow_Entry_Password);
			Table.TableChild passwordEntryChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Entry_Password];
			passwordEntryChild.TopAttach = 1u;
			passwordEntryChild.BottomAttach = 2u;
			passwordEntryChild.LeftAttach = 2u;
			passwordEntryChild.RightAttach = 3u;
			passwordEntryChild.XOptions = AttachOptions.Fill;
			passwordEntryChild.YOptions = AttachOptions.Fill;

			LoginWindow_Entry_UserName = new Entry();
			LoginWindow_Entry_UserName.CanFocus = true;
			LoginWindow_Entry_UserName.Name = "LoginWindow_Entry_UserName";
			LoginWindow_Entry_UserName.IsEditable = true;
			LoginWindow_Entry_UserName.InvisibleChar = '●';
			LoginWindow_Table_Login.Add(LoginWindow_Entry_UserName);
			Table.TableChild userNameEntryChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Entry_UserName];
			userNameEntryChild.LeftAttach = 2u;
			userNameEntryChild.RightAttach = 3u;
			userNameEntryChild.XOptions = AttachOptions.Fill;
			userNameEntryChild.YOptions = AttachOptions.Fill;

			LoginWindow_HBox_Localization = new HBox();
			LoginWindow_HBox_Localization.Name = "LoginWindow_HBox_Localization";
			LoginWindow_HBox_Localization.Spacing = 6;

			LoginWindow_Button_KeyboardLanguageSettings = new Button();
			LoginWindow_Button_KeyboardLanguageSettings.CanFocus = true;
			LoginWindow_Button_KeyboardLanguageSettings.Name = "LoginWindow_Button_KeyboardLanguageSettings";
			LoginWindow_Button_KeyboardLanguageSettings.UseUnderline = true;
			LoginWindow_Button_KeyboardLanguageSettings.Relief = ReliefStyle.None;
			LoginWindow_Button_KeyboardLanguageSettings.Label = Catalog.GetString("Language and keyboard settings");
			LoginWindow_HBox_Localization.Add(LoginWindow_Button_KeyboardLanguageSettings);
			Box.BoxChild keyboardLanguageButtonChild = (Box.BoxChild)LoginWindow_HBox_Localization[LoginWindow_Button_KeyboardLanguageSettings];
			keyboardLanguageButtonChild.PackType = PackType.End;
			keyboardLanguageButtonChild.Position = 0;
			keyboardLanguageButtonChild.Expand = false;
			keyboardLanguageButtonChild.Fill = false;
			LoginWindow_Table_Login.Add(LoginWindow_HBox_Localization);
			Table.TableChild localizationChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_HBox_Localization];
			localizationChild.TopAttach = 4u;
			localizationChild.BottomAttach = 5u;
			localizationChild.LeftAttach = 1u;
			localizationChild.RightAttach = 4u;
			localizationChild.YPadding = 10u;
			localizationChild.XOptions = AttachOptions.Fill;
			localizationChild.YOptions = AttachOptions.Fill;

			LoginWindow_HBox_LoginFailed = new HBox();
			LoginWindow_HBox_LoginFailed.Name = "LoginWindow_HBox_LoginFailed";

			imageError = new Gtk.Image();
			imageError.Name = "imageError";
			imageError.Xpad = 10;
			imageError.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-error", IconSize.Menu);
			LoginWindow_HBox_LoginFailed.Add(imageError);
			Box.BoxChild errorImageChild = (Box.BoxChild)LoginWindow_HBox_LoginFailed[imageError];
			errorImageChild.Position = 0;
			errorImageChild.Expand = false;

			LoginWindow_Label_AuthenticationErrorMessage = new Label();
			LoginWindow_Label_AuthenticationErrorMessage.WidthRequest = 260;
			LoginWindow_Label_AuthenticationErrorMessage.HeightRequest = 50;
			LoginWindow_Label_AuthenticationErrorMessage.Name = "LoginWindow_Label_AuthenticationErrorMessage";
			LoginWindow_Label_AuthenticationErrorMessage.Xalign = 0f;
			LoginWindow_Label_AuthenticationErrorMessage.LabelProp = Catalog.GetString("The user name or password is incorrect. For more information, contact your administrator.");
			LoginWindow_Label_AuthenticationErrorMessage.Wrap = true;
			LoginWindow_Label_AuthenticationErrorMessage.Justify = Justification.Fill;
			LoginWindow_HBox_LoginFailed.Add(LoginWindow_Label_AuthenticationErrorMessage);
			Box.BoxChild errorMessageChild = (Box.BoxChild)LoginWindow_HBox_LoginFailed[LoginWindow_Label_AuthenticationErrorMessage];
			errorMessageChild.Position = 1;
			errorMessageChild.Expand = false;
			errorMessageChild.Fill = false;
			LoginWindow_Table_Login.Add(LoginWindow_HBox_LoginFailed);
			Table.TableChild loginFailedChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_HBox_LoginFailed];
			loginFailedChild.TopAttach = 3u;
			loginFailedChild.BottomAttach = 4u;
			loginFailedChild.RightAttach = 4u;
			loginFailedChild.XOptions = AttachOptions.Fill;
			loginFailedChild.YOptions = AttachOptions.Fill;

			LoginWindow_Label_Password = new Label();
			LoginWindow_Label_Password.Name = "LoginWindow_Label_Password";
			LoginWindow_Label_Password.Xalign = 1f;
			LoginWindow_Label_Password.LabelProp = Catalog.GetString("Password:");
			LoginWindow_Table_Login.Add(LoginWindow_Label_Password);
			Table.TableChild passwordLabelChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Label_Password];
			passwordLabelChild.TopAttach = 1u;
			passwordLabelChild.BottomAttach = 2u;
			passwordLabelChild.LeftAttach = 1u;
			passwordLabelChild.RightAttach = 2u;
			passwordLabelChild.XOptions = AttachOptions.Fill;
			passwordLabelChild.YOptions = AttachOptions.Fill;

			LoginWindow_Label_Username = new Label();
			LoginWindow_Label_Username.Name = "LoginWindow_Label_Username";
			LoginWindow_Label_Username.Xalign = 1f;
			LoginWindow_Label_Username.LabelProp = Catalog.GetString("User name:");
			LoginWindow_Table_Login.Add(LoginWindow_Label_Username);
			Table.TableChild userNameLabelChild = (Table.TableChild)LoginWindow_Table_Login[LoginWindow_Label_Username];
			userNameLabelChild.LeftAttach = 1u;
			userNameLabelChild.RightAttach = 2u;
			userNameLabelChild.XOptions = AttachOptions.Fill;
			userNameLabelChild.YOptions = AttachOptions.Fill;

			LoginWindow_VBox_Info.Add(LoginWindow_Table_Login);
			Box.BoxChild tableChild = (Box.BoxChild)LoginWindow_VBox_Info[LoginWindow_Table_Login];
			tableChild.Position = 3;
			tableChild.Expand = false;
			tableChild.Fill = false;

			LoginWindow_Alignment_Center.Add(LoginWindow_VBox_Info);
			Add(LoginWindow_Alignment_Center);
			if (Child != null)
			{
				// ShowAll also shows the failure box, so it must be hidden after this call, as
				// done below.
				Child.ShowAll();
			}
			DefaultWidth = 1024;
			DefaultHeight = 720;
			LoginWindow_Button_Login.HasDefault = true;
			// The failure box stays hidden until ValidateAndLogin refuses a login.
			LoginWindow_HBox_LoginFailed.Hide();
			// The window is built hidden; showing it is left to its caller.
			Hide();
		}


		/// <summary>
		/// Passed to ADHelper.Authenticate. It looks up a domain account's stored roles and
		/// permissions in the user database and reports whether further verification is still
		/// needed.
		/// </summary>
		public class LoginWindowRolesAndPermissionsVerifier : IRolesAndPermissionsVerifier
		{
			/// <summary>
			/// Given an Active Directory account, get the roles and permissions assigned to that account.
			/// </summary>
			public (IEnumerable<string> roles, IEnumerable<string> permissions) GetUserRepoADRolesAndPermission(string account)
			{
				// Sets remove duplicates. On blank input, a missing account or any exception, both
				// sets are returned empty.
				var rolesFound = new HashSet<string>();
				var permissionsFound = new HashSet<string>();
				if (!string.IsNullOrWhiteSpace(account))
				{
					try
					{
						using (var db = UserDatabase.Container?.TryResolve<ServiceStack.Data.IDbConnectionFactory>()?.OpenDbConnection())
						{
							// Only domain-style user names are searched, and the comparison is
							// case-insensitive through ToUpperInvariant, so "Corp\Ann" matches
							// "CORP\ANN".
							var user = db.Select<ServiceStack.Auth.UserAuth>()
										   .Where(p => ADUtils.IsDomainUser(p.UserName))
										   .FirstOrDefault(p => p.UserName.ToUpperInvariant() == account.ToUpperInvariant());

							if (user != null)
							{
								foreach (var permission in user.Permissions)
								{
									permissionsFound.Add(permission);
								}
								foreach (var role in user.Roles)
								{
									rolesFound.Add(role);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Log.Warn("Exception occured while getting roles.", ex);
					}
				}
				// When no connection factory is registered, db is null, the Select throws and the
				// catch leaves both sets empty.
				return (rolesFound, permissionsFound);
			}

			/// <summary>
			/// Returns true only when the user database has no default admin and the roles found
			/// are null or lack "User". If a default admin is present, it returns false whatever
			/// the roles.
			/// </summary>
			public bool IsVerificationStillNeeded(IEnumerable<string> rolesFound)
			{
				return !UserDatabase.IsDefaultAdminPresent()
						&& (rolesFound == null
						|| !rolesFound.Any(i => i == "User"));
			}
		}
	}
}
