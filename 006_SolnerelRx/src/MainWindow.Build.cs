/*
 * Builds the main window's whole widget tree in one pass, then connects its click, toggle and
 * close events. Each widget is created and given its properties, then added to its parent. Its
 * packing is set only after that, through the child-properties object got by indexing the parent
 * with the widget. Containers are filled from the inside out, so each box is attached to its own
 * parent once its children are in place. The finished tree is shown before any handler is
 * subscribed, and the private fields keep a reference to every named widget so it can be reached
 * after Build returns.
 */
using System;

public partial class MainWindow : Gtk.Window
{
	/// <summary>
	/// UI manager whose accelerator group Build adds to the window; its one action group,
	/// "Default", goes in at index 0 and gets no actions, so its only effect is the accelerator
	/// group.
	/// </summary>
	private Gtk.UIManager UIManager;
	/// <summary>
	/// Outermost scroller and the window's single child; it holds an unnamed viewport that holds
	/// vboxMainWindow. The whole window content can therefore scroll when the window is smaller
	/// than the content's requested size.
	/// </summary>
	private Gtk.ScrolledWindow GtkScrolledWindow;
	/// <summary>
	/// Vertical stack of five children: header row, top separator, middle scroller, bottom
	/// separator and the button row, which is packed from the end so it stays at the bottom edge.
	/// </summary>
	private Gtk.VBox vboxMainWindow;
	private Gtk.HBox hboxTopMainWindow;
	private Gtk.Label labelMainTitle;
	private Gtk.VSeparator vseparatorMainTitle;
	private Gtk.Label labelBoxName;
	private Gtk.HBox hboxUserManagement;
	private Gtk.Image imageUserIcon;
	private Gtk.Label labelUserName;
	private Gtk.Button buttonLogout;
	private Gtk.HSeparator hseparatorTopWindow;
	/// <summary>
	/// Inner scroller for the middle section. It is the only child of vboxMainWindow left to
	/// expand, so it takes all spare height while the header and button rows keep their natural
	/// height.
	/// </summary>
	private Gtk.ScrolledWindow scrolledwindowMiddleMainWindow;
	private Gtk.VBox vboxMiddleMainWindow;
	private Gtk.Label labelBackChannelEncryption;
	private Gtk.Label labelTransmitterListTitle;
	private Gtk.HBox hboxTransmitterList;
	private Gtk.ScrolledWindow GtkScrolledWindowTransmitterList;
	/// <summary>
	/// Transmitter list view. Build gives it no model and no columns and hides its headers, so it
	/// stays blank until a model and columns are attached to it.
	/// </summary>
	private Gtk.TreeView treeviewTxList;
	/// <summary>
	/// Fields for the selected-transmitter panel. For each of four video inputs there is a title
	/// row (bold label plus lock image), a status label and a 6-pixel separator; a line-in block
	/// with title, status and separator follows.
	/// </summary>
	private Gtk.Expander expanderTransmitterInformation;
	private Gtk.HBox hboxTransmitterInformationExt;
	private Gtk.HBox hboxTransmitterInformationInt;
	private Gtk.HBox hboxTransmitterInformationVideoIn1;
	private Gtk.VBox vboxTransmitterInformationVideoIn1;
	private Gtk.HBox hboxTransmitterInformationVideoIn1TitleArea;
	private Gtk.Label labelTransmitterInformationVideoIn1Title;
	private Gtk.Image imageTransmitterInformationVideoIn1Lock;
	private Gtk.Label labelTransmitterInformationVideoIn1Status;
	private Gtk.VSeparator vseparatorTransmitterVideoIn1;
	private Gtk.HBox hboxTransmitterInformationVideoIn2;
	private Gtk.VBox vboxTransmitterInformationVideoIn2;
	private Gtk.HBox hboxTransmitterInformationVideoIn2TitleArea;
	private Gtk.Label labelTransmitterInformationVideoIn2Title;
	private Gtk.Image imageTransmitterInformationVideoIn2Lock;
	private Gtk.Label labelTransmitterInformationVideoIn2Status;
	private Gtk.VSeparator vseparatorTransmitterVideoIn2;
	private Gtk.HBox hboxTransmitterInformationVideoIn3;
	private Gtk.VBox vboxTransmitterInformationVideoIn3;
	private Gtk.HBox hboxTransmitterInformationVideoIn3TitleArea;
	private Gtk.Label labelTransmitterInformationVideoIn3Title;
	private Gtk.Image imageTransmitterInformationVideoIn3Lock;
	private Gtk.Label labelTransmitterInformationVideoIn3Status;
	private Gtk.VSeparator vseparatorTransmitterVideoIn3;
	private Gtk.HBox hboxTransmitterInformationVideoIn4;
	private Gtk.VBox vboxTransmitterInformationVideoIn4;
	private Gtk.HBox hboxTransmitterInformationVideoIn4TitleArea;
	private Gtk.Label labelTransmitterInformationVideoIn4Title;
	private Gtk.Image imageTransmitterInformationVideoIn4Lock;
	private Gtk.Label labelTransmitterInformationVideoIn4Status;
	private Gtk.VSeparator vseparatorTransmitterVideoIn4;
	private Gtk.HBox hboxTransmitterInformationLineIn;
	private Gtk.VBox vboxTransmitterInformationLineIn;
	private Gtk.Label labelTransmitterInformationLineInTitle;
	private Gtk.Label labelTransmitterInformationLineInStatus;
	private Gtk.VSeparator vseparatorTransmitterLineIn;
	private Gtk.Label GtkLabelExpanderTransmitterInformation;
	/// <summary>
	/// Settings expander and its notebook. notebookAudioVideoSettings is itself the first page of
	/// notebookSettings, and both put their tabs on the left, so the Audio/Video page shows a
	/// second column of tabs inside the first.
	/// </summary>
	private Gtk.Expander expanderSettings;
	private Gtk.Notebook notebookSettings;
	private Gtk.Notebook notebookAudioVideoSettings;
	private Gtk.VBox vboxAudioVideoVolumeSettingsExt;
	private Gtk.HBox hboxAudioVideoVolumeSettingsExt;
	private Gtk.VBox vboxAudioVideoVolumeSettingsInt;
	private Gtk.HBox hboxAudioVideoVolumeSettingsInt;
	/// <summary>
	/// Volume grid of four rows by three columns: name label in column 0, 0 to 100 slider in column
	/// 1 and a Mute check button in column 2, one row per audio path.
	/// </summary>
	private Gtk.Table tableAudioVideoVolumeSettings;
	private Gtk.CheckButton checkbuttonHeadphoneMute;
	private Gtk.CheckButton checkbuttonLineInMute;
	private Gtk.CheckButton checkbuttonLineOutMute;
	private Gtk.CheckButton checkbuttonMicrophoneMute;
	private Gtk.HScale hscaleHeadphoneVolume;
	private Gtk.HScale hscaleLineInGain;
	private Gtk.HScale hscaleLineOutVolume;
	private Gtk.HScale hscaleMicrophoneGain;
	private Gtk.Label labelHeadphoneVolume;
	private Gtk.Label labelLineInGain;
	private Gtk.Label labelLineOutVolume;
	private Gtk.Label labelMicrophoneGain;
	private Gtk.Label labelAudioVideoVolumeSettings;
	private Gtk.HBox hboxAudioVideoMonitorsSettingsExt;
	private Gtk.VBox vboxAudioVideoMonitorsSettingsExt;
	private Gtk.HBox hboxAudioVideoMonitorsSettingsInt;
	private Gtk.VBox vboxAudioVideoMonitorsSettingsInt;
	/// <summary>
	/// Widgets of the Monitors page: two option check buttons, a caption and the four-row
	/// fixed-EDID grid.
	/// </summary>
	private Gtk.CheckButton checkbuttonMaximizeVideoModeCompatibility;
	private Gtk.CheckButton checkbuttonStabilizeLatency;
	private Gtk.Label labelFixedEdidTitle;
	/// <summary>
	/// Fixed-EDID grid, one row per monitor: label, "Use fixed EDID" check, Update button and clear
	/// button. All four buttons of each kind are wired to one shared handler at the end of Build.
	/// </summary>
	private Gtk.Table tableFixedEdid;
	private Gtk.Button buttonFixedEdidClearLockedMonitor1;
	private Gtk.Button buttonFixedEdidClearLockedMonitor2;
	private Gtk.Button buttonFixedEdidClearLockedMonitor3;
	private Gtk.Button buttonFixedEdidClearLockedMonitor4;
	private Gtk.Button buttonFixedEdidUpdateLockedMonitor1;
	private Gtk.Button buttonFixedEdidUpdateLockedMonitor2;
	private Gtk.Button buttonFixedEdidUpdateLockedMonitor3;
	private Gtk.Button buttonFixedEdidUpdateLockedMonitor4;
	private Gtk.CheckButton checkButtonFixedEdidLockMonitor1;
	private Gtk.CheckButton checkButtonFixedEdidLockMonitor2;
	private Gtk.CheckButton checkButtonFixedEdidLockMonitor3;
	private Gtk.CheckButton checkButtonFixedEdidLockMonitor4;
	private Gtk.Label labelFixedEdidMonitor1;
	private Gtk.Label labelFixedEdidMonitor2;
	private Gtk.Label labelFixedEdidMonitor3;
	private Gtk.Label labelFixedEdidMonitor4;
	private Gtk.Label labelAudioVideoMonitorsSettings;
	private Gtk.HBox hboxAudioVideoAudioSourceSelectionExt;
	private Gtk.VBox vboxAudioVideoAudioSourceSelectionExt;
	private Gtk.HBox hboxAudioVideoAudioSourceSelectionInt;
	private Gtk.VBox vboxAudioVideoAudioSourceSelectionInt;
	/// <summary>
	/// Audio-source grid of three rows by two columns: right-aligned caption on the left, text
	/// combo box on the right.
	/// </summary>
	private Gtk.Table tableAudioVideoAudioSourceSelection;
	private Gtk.ComboBox comboboxBackChannelAudioSource;
	private Gtk.ComboBox comboboxRxHeadphoneAudioSource;
	private Gtk.ComboBox comboboxRxLineOutAudioSource;
	private Gtk.Label labelBackChannelAudioSource;
	private Gtk.Label labelHeadphoneAudioSource;
	private Gtk.Label labelLineOutAudioSource;
	private Gtk.Label labelAudioVideoAudioSourceSelectionSettings;
	private Gtk.VBox vboxAudioVideoOtherSettings;
	private Gtk.HBox hboxAudioVideoOtherSettingsButtons;
	/// <summary>
	/// Buttons and warning label of the "Other" audio/video page; the warning text says the device
	/// reboots when audio is switched on or off.
	/// </summary>
	private Gtk.Button disableAudioButton;
	private Gtk.Button enableAudioButton;
	private Gtk.Label labelAudioVideoDisableAudioWarning;
	private Gtk.Label labelAudioVideoOthersSettings;
	private Gtk.Label labelAudioVideoSettings;
	private Gtk.VBox vboxEDIDManagementSettingsExt;
	private Gtk.HBox hboxEDIDManagementSettingsExt;
	private Gtk.VBox vboxEDIDManagementSettingsInt;
	private Gtk.Label labelEDIDSource;
	/// <summary>
	/// Four radio buttons in one group, so choosing one EDID source clears the other three. The
	/// transmitter choice starts active.
	/// </summary>
	private Gtk.RadioButton radiobuttonEDIDTx;
	private Gtk.RadioButton radiobuttonEDIDMonitor;
	private Gtk.RadioButton radiobuttonEDIDFile;
	private Gtk.RadioButton radiobuttonEDIDList;
	private Gtk.Label labelEDIDManagementSettings;
	/// <summary>
	/// Security page. Build adds no children to it, so its tab opens an empty page.
	/// </summary>
	private Gtk.VBox vboxSecurity;
	private Gtk.Label labelSecuritySettings;
	private Gtk.HBox hboxRS232SettingsExt;
	private Gtk.VBox vboxRS232SettingsExt;
	private Gtk.HBox hboxRS232SettingsInt;
	private Gtk.VBox vboxRS232SettingsInt;
	private Gtk.Button buttonEditRs232Settings;
	/// <summary>
	/// RS232 read-out grid of six rows by two columns; the value labels start with no text.
	/// </summary>
	private Gtk.Table tableRS232Settings;
	private Gtk.Label labelRs232BaudRate;
	private Gtk.Label labelRs232BaudRateValue;
	private Gtk.Label labelRs232DataBits;
	private Gtk.Label labelRs232DataBitsValue;
	private Gtk.Label labelRs232FlowControl;
	private Gtk.Label labelRs232FlowControlValue;
	private Gtk.Label labelRs232Parity;
	private Gtk.Label labelRs232ParityValue;
	private Gtk.Label labelRs232State;
	private Gtk.Label labelRs232StateValue;
	private Gtk.Label labelRs232StopBits;
	private Gtk.Label labelRs232StopBitsValue;
	private Gtk.Label labelRS232Settings;
	private Gtk.HBox hboxOSDSettingsExt;
	private Gtk.VBox vboxOSDSettingsExt;
	private Gtk.VBox vboxOSDSettingsInt;
	private Gtk.Label labelOSDKeySelection;
	private Gtk.HBox hboxOSDKeyCombination;
	/// <summary>
	/// Modifier-key check buttons for the OSD shortcut: left-side keys in one column and right-side
	/// keys in another, with a separator between them.
	/// </summary>
	private Gtk.HBox hboxDeadKeys;
	private Gtk.VBox vboxLeftDeadKeys;
	private Gtk.CheckButton checkbuttonOSDKeyLeftCtrl;
	private Gtk.CheckButton checkbuttonOSDKeyLeftShift;
	private Gtk.CheckButton checkbuttonOSDKeyLeftAlt;
	private Gtk.CheckButton checkbuttonOSDKeyLeftWin;
	private Gtk.VSeparator vseparator1;
	private Gtk.VBox vboxRightDeadKeys;
	private Gtk.CheckButton checkbuttonOSDKeyRightCtrl;
	private Gtk.CheckButton checkbuttonOSDKeyRightShift;
	private Gtk.CheckButton checkbuttonOSDKeyRightAlt;
	private Gtk.CheckButton checkbuttonOSDKeyRightWin;
	private Gtk.ScrolledWindow GtkScrolledWindowOSDKeyCombination;
	/// <summary>
	/// Key list of the OSD shortcut; like the transmitter list it gets no model or columns here.
	/// </summary>
	private Gtk.TreeView treeviewActiveKey;
	private Gtk.HBox hboxSavedKeyCombination;
	private Gtk.Image imageOSDHotKey;
	private Gtk.Label labelSetSettingsState;
	private Gtk.Label labelLastKeyCombination;
	private Gtk.Label labelOSDSettings;
	private Gtk.HBox hboxPowerSettingsExt;
	private Gtk.VBox vboxPowerSettingsExt;
	private Gtk.HBox hboxPowerSettingsInt;
	private Gtk.VBox vboxPowerSettingsInt;
	private Gtk.CheckButton checkbuttonDisablePowerButton;
	private Gtk.HBox hboxPowerRecoveryPolicy;
	private Gtk.Label labelPowerRecoveryPolicy;
	/// <summary>
	/// Text combo box for the power recovery policy; Build appends no entries, so it starts empty.
	/// </summary>
	private Gtk.ComboBox comboboxPowerRecoveryPolicy;
	private Gtk.Label labelPowerSettings;
	private Gtk.Label GtkLabelSettings;
	/// <summary>
	/// Input/output panel: a row of 10-pixel separators alternating with a title-and-value column
	/// for each of four monitors, the microphone and line in.
	/// </summary>
	private Gtk.Expander expanderIoInfo;
	private Gtk.HBox hboxIoInfo;
	private Gtk.VSeparator vseparatorStart;
	private Gtk.VBox vboxOutputInfoMonitor1;
	private Gtk.Label labelTitleOutputInfoMonitor1;
	private Gtk.Label labelOutputInfoMonitor1;
	private Gtk.VSeparator vseparatorOutputInfoMonitor1;
	private Gtk.VBox vboxOutputInfoMonitor2;
	private Gtk.Label labelTitleOutputInfoMonitor2;
	private Gtk.Label labelOutputInfoMonitor2;
	private Gtk.VSeparator vseparatorOutputInfoMonitor2;
	private Gtk.VBox vboxOutputInfoMonitor3;
	private Gtk.Label labelTitleOutputInfoMonitor3;
	private Gtk.Label labelOutputInfoMonitor3;
	private Gtk.VSeparator vseparatorOutputInfoMonitor3;
	private Gtk.VBox vboxOutputInfoMonitor4;
	private Gtk.Label labelTitleOutputInfoMonitor4;
	private Gtk.Label labelOutputInfoMonitor4;
	private Gtk.VSeparator vseparatorOutputInfoMonitor4;
	private Gtk.VBox vboxInputInfoMicrophone;
	private Gtk.Label labelTitleInputInfoMicrophone;
	private Gtk.Label labelInputInfoMicrophone;
	private Gtk.VSeparator vseparatorInputInfoMicrophone;
	private Gtk.VBox vboxInputInfoLineIn;
	private Gtk.Label labelTitleInputInfoLineIn;
	private Gtk.Label labelInputInfoLineIn;
	private Gtk.VSeparator vseparatorInputInfoLineIn;
	private Gtk.Label GtkLabelIoInfo;
	private Gtk.Expander expanderDeviceInfo;
	/// <summary>
	/// Device information grid: one row each for model number, serial number, firmware version and
	/// temperature.
	/// </summary>
	private Gtk.Table tableDeviceInfo;
	private Gtk.Label labelDeviceInfoFirmwareVersion;
	private Gtk.Label labelDeviceInfoModelNumber;
	private Gtk.Label labelDeviceInfoSerialNumber;
	private Gtk.Label labelDeviceInfoTemperature;
	private Gtk.Label labelDeviceTemperatureTitle;
	private Gtk.Label labelFirmwareVersionTitle;
	private Gtk.Label labelModelNumberTitle;
	private Gtk.Label labelSerialNumberTitle;
	private Gtk.Label GtkLabelDeviceInfo;
	/// <summary>
	/// Network panel: one title-and-status column each for the RJ45 and SFP ports, set off by
	/// separators.
	/// </summary>
	private Gtk.Expander expanderNetworkInfo;
	private Gtk.HBox hboxNetworkInformation;
	private Gtk.VSeparator vseparatorNetworkInformationStart;
	private Gtk.VBox vboxFirstNetworkConnector;
	private Gtk.Label labelNetworlInfoRJ45Title;
	private Gtk.Label labelNetworlInfoRJ45;
	private Gtk.VSeparator vseparatorNetworkInformationSecond;
	private Gtk.VBox vboxSecondNetworkConnector;
	private Gtk.Label labelNetworkInfoSFPTitle;
	private Gtk.Label labelNetworkInfoSFP;
	private Gtk.Label GtkLabelNetworkInformation;
	private Gtk.HSeparator hseparatorBottomWindow;
	/// <summary>
	/// Bottom button row: import/export group, two reboot buttons and a wake button packed from the
	/// start, and the Refresh/Apply/Cancel/OK group packed from the end.
	/// </summary>
	private Gtk.HBox hboxBottomWindow;
	private Gtk.HBox hboxBottomWindowsImportExport;
	private Gtk.Button buttonImportConfigFile;
	private Gtk.Button buttonExportConfigFile;
	private Gtk.Button buttonPointToPointTxReboot;
	private Gtk.Button buttonPointToPointRxReboot;
	private Gtk.Button buttonAttemptWakeup;
	private Gtk.HBox hboxBottomWindowControlButton;
	private Gtk.Button buttonRefreshConnection;
	private Gtk.Button buttonApply;
	private Gtk.Button buttonCancel;
	private Gtk.Button buttonOK;

	/// <summary>
	/// Creates every widget, lays out the tree and attaches handlers. Every widget field is null
	/// until its line here runs, so Build must run before any of them is used. A Gtk.Window holds
	/// only one child, so a second call would build a second tree and try to add it to a window
	/// that already has a child.
	/// </summary>
	protected virtual void Build()
	{
		// Runs first, ahead of every widget creation and every icon load through Stetic.IconLoader
		// below.
		Stetic.Gui.Initialize (this);
		this.UIManager = new Gtk.UIManager ();
		// Empty action group inserted at index 0; adding the manager's accelerator group to the
		// window lets keyboard accelerators defined through the UI manager reach this window.
		Gtk.ActionGroup w1 = new Gtk.ActionGroup ("Default");
		this.UIManager.InsertActionGroup (w1, 0);
		this.AddAccelGroup (this.UIManager.AccelGroup);
		this.Name = "MainWindow";
		// Catalog.GetString returns the translation of its argument for the current locale, or the
		// argument itself when no translation exists, so the title is the key text unless a
		// catalog supplies one.
		this.Title = Mono.Unix.Catalog.GetString ("MainWindowTitle");
		// Window icon taken from the "gtk-about" stock icon at menu size.
		this.Icon = Stetic.IconLoader.LoadIcon (this, "gtk-about", Gtk.IconSize.Menu);
		// Dialog type hint and centering on the parent window; the window manager applies these
		// hints when the window is mapped.
		this.TypeHint = Gdk.WindowTypeHint.Dialog;
		this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
		// 800 by 640 is only the starting size; because the content sits in a scroller, the window
		// can be made smaller than the widgets' requests without clipping them.
		this.DefaultWidth = 800;
		this.DefaultHeight = 640;
		// Container child MainWindow.Gtk.Container+ContainerChild
		this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
		this.GtkScrolledWindow.Name = "GtkScrolledWindow";
		// Inset frame around the outer scroller; the viewport inside draws none, so only one frame
		// shows.
		this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
		// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
		Gtk.Viewport w2 = new Gtk.Viewport ();
		// A box cannot scroll by itself; the viewport gives vboxMainWindow scrolling support
		// inside the scroller.
		w2.ShadowType = Gtk.ShadowType.None;
		// Container child GtkViewport.Gtk.Container+ContainerChild
		this.vboxMainWindow = new Gtk.VBox ();
		this.vboxMainWindow.Name = "vboxMainWindow";
		// 6 pixels between the five rows and a 6-pixel border around them all.
		this.vboxMainWindow.Spacing = 6;
		this.vboxMainWindow.BorderWidth = ((uint)(6));
		// Container child vboxMainWindow.Gtk.Box+BoxChild
		this.hboxTopMainWindow = new Gtk.HBox ();
		this.hboxTopMainWindow.Name = "hboxTopMainWindow";
		this.hboxTopMainWindow.Spacing = 6;
		// Container child hboxTopMainWindow.Gtk.Box+BoxChild
		this.labelMainTitle = new Gtk.Label ();
		this.labelMainTitle.Name = "labelMainTitle";
		// The title label text is markup (extra-large, bold) passed through the catalog, so a
		// translation must keep the span and bold tags intact or the markup fails to parse.
		this.labelMainTitle.LabelProp = Mono.Unix.Catalog.GetString ("<span size=\"x-large\"><b>labelMainTitle</b></span>");
		this.labelMainTitle.UseMarkup = true;
		this.hboxTopMainWindow.Add (this.labelMainTitle);
		// Packing can only be changed after Add, since the child-properties object comes from
		// indexing the parent with the child. Position 0 puts the title first; Expand and Fill
		// false keep it at its natural width.
		Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hboxTopMainWindow [this.labelMainTitle]));
		w3.Position = 0;
		w3.Expand = false;
		w3.Fill = false;
		// Container child hboxTopMainWindow.Gtk.Box+BoxChild
		this.vseparatorMainTitle = new Gtk.VSeparator ();
		this.vseparatorMainTitle.Name = "vseparatorMainTitle";
		this.hboxTopMainWindow.Add (this.vseparatorMainTitle);
		Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hboxTopMainWindow [this.vseparatorMainTitle]));
		w4.Position = 1;
		w4.Expand = false;
		w4.Fill = false;
		// Padding 4 adds 4 pixels on each side of the separator, on top of the row's 6-pixel
		// spacing.
		w4.Padding = ((uint)(4));
		// Container child hboxTopMainWindow.Gtk.Box+BoxChild
		this.labelBoxName = new Gtk.Label ();
		this.labelBoxName.Name = "labelBoxName";
		// Xalign 0 pushes the box name to the left edge of whatever width the label receives.
		this.labelBoxName.Xalign = 0F;
		this.labelBoxName.LabelProp = Mono.Unix.Catalog.GetString ("<span size=\"x-large\">Box name</span>");
		this.labelBoxName.UseMarkup = true;
		this.hboxTopMainWindow.Add (this.labelBoxName);
		Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hboxTopMainWindow [this.labelBoxName]));
		w5.Position = 2;
		w5.Expand = false;
		w5.Fill = false;
		// Container child hboxTopMainWindow.Gtk.Box+BoxChild
		this.hboxUserManagement = new Gtk.HBox ();
		this.hboxUserManagement.Name = "hboxUserManagement";
		this.hboxUserManagement.Spacing = 6;
		// Container child hboxUserManagement.Gtk.Box+BoxChild
		this.imageUserIcon = new Gtk.Image ();
		this.imageUserIcon.Name = "imageUserIcon";
		// The user icon uses the "gtk-home" stock image at menu size.
		this.imageUserIcon.Pixbuf = Stetic.IconLoader.LoadIcon (this, "gtk-home", Gtk.IconSize.Menu);
		this.hboxUserManagement.Add (this.imageUserIcon);
		Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hboxUserManagement [this.imageUserIcon]));
		w6.Position = 0;
		w6.Expand = false;
		w6.Fill = false;
		// Container child hboxUserManagement.Gtk.Box+BoxChild
		this.labelUserName = new Gtk.Label ();
		this.labelUserName.Name = "labelUserName";
		this.labelUserName.LabelProp = Mono.Unix.Catalog.GetString ("User name");
		this.hboxUserManagement.Add (this.labelUserName);
		Gtk.Box.BoxChild w7 = ((Gtk.Box.BoxChild)(this.hboxUserManagement [this.labelUserName]));
		w7.Position = 1;
		w7.Expand = false;
		w7.Fill = false;
		// Container child hboxUserManagement.Gtk.Box+BoxChild
		this.buttonLogout = new Gtk.Button ();
		this.buttonLogout.CanFocus = true;
		this.buttonLogout.Name = "buttonLogout";
		// With UseUnderline on, "_Logout" shows as Logout with L underlined, and Alt+L activates
		// the button.
		this.buttonLogout.UseUnderline = true;
		this.buttonLogout.Label = Mono.Unix.Catalog.GetString ("_Logout");
		this.hboxUserManagement.Add (this.buttonLogout);
		Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.hboxUserManagement [this.buttonLogout]));
		w8.Position = 2;
		w8.Expand = false;
		w8.Fill = false;
		this.hboxTopMainWindow.Add (this.hboxUserManagement);
		Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.hboxTopMainWindow [this.hboxUserManagement]));
		// Packed from the end, so the user name and logout button sit at the right edge. Position
		// still counts across both pack directions, making this the fourth child, after the three
		// start-packed ones.
		w9.PackType = Gtk.PackType.End;
		w9.Position = 3;
		w9.Expand = false;
		w9.Fill = false;
		this.vboxMainWindow.Add (this.hboxTopMainWindow);
		Gtk.Box.BoxChild w10 = ((Gtk.Box.BoxChild)(this.vboxMainWindow [this.hboxTopMainWindow]));
		// Header row at the top, not expanding, so spare height never goes to it.
		w10.Position = 0;
		w10.Expand = false;
		w10.Fill = false;
		// Container child vboxMainWindow.Gtk.Box+BoxChild
		this.hseparatorTopWindow = new Gtk.HSeparator ();
		this.hseparatorTopWindow.Name = "hseparatorTopWindow";
		this.vboxMainWindow.Add (this.hseparatorTopWindow);
		Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(this.vboxMainWindow [this.hseparatorTopWindow]));
		w11.Position = 1;
		w11.Expand = false;
		w11.Fill = false;
		// 2 pixels of padding above and below the separator under the header row.
		w11.Padding = ((uint)(2));
		// Container child vboxMainWindow.Gtk.Box+BoxChild
		this.scrolledwindowMiddleMainWindow = new Gtk.ScrolledWindow ();
		// CanFocus lets the middle scroller take keyboard focus for scrolling with the keys.
		this.scrolledwindowMiddleMainWindow.CanFocus = true;
		this.scrolledwindowMiddleMainWindow.Name = "scrolledwindowMiddleMainWindow";
		// Container child scrolledwindowMiddleMainWindow.Gtk.Container+ContainerChild
		Gtk.Viewport w12 = new Gtk.Viewport ();
		// Second viewport, the same arrangement as the outer one, so vboxMiddleMainWindow can
		// scroll.
		w12.ShadowType = Gtk.ShadowType.None;
		// Container child GtkViewport1.Gtk.Container+ContainerChild
		this.vboxMiddleMainWindow = new Gtk.VBox ();
		this.vboxMiddleMainWindow.Name = "vboxMiddleMainWindow";
		this.vboxMiddleMainWindow.Spacing = 6;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.labelBackChannelEncryption = new Gtk.Label ();
		this.labelBackChannelEncryption.Name = "labelBackChannelEncryption";
		// Ypad 4 adds 4 pixels above and below the heading; Xalign 0 left-aligns it.
		this.labelBackChannelEncryption.Ypad = 4;
		this.labelBackChannelEncryption.Xalign = 0F;
		this.labelBackChannelEncryption.LabelProp = Mono.Unix.Catalog.GetString ("<big>Back channel encryption</big>");
		this.labelBackChannelEncryption.UseMarkup = true;
		this.vboxMiddleMainWindow.Add (this.labelBackChannelEncryption);
		Gtk.Box.BoxChild w13 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.labelBackChannelEncryption]));
		w13.Position = 0;
		w13.Expand = false;
		w13.Fill = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.labelTransmitterListTitle = new Gtk.Label ();
		this.labelTransmitterListTitle.Name = "labelTransmitterListTitle";
		this.labelTransmitterListTitle.Ypad = 4;
		this.labelTransmitterListTitle.Xalign = 0F;
		this.labelTransmitterListTitle.LabelProp = Mono.Unix.Catalog.GetString ("<big>Transmitters</big>");
		this.labelTransmitterListTitle.UseMarkup = true;
		this.vboxMiddleMainWindow.Add (this.labelTransmitterListTitle);
		Gtk.Box.BoxChild w14 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.labelTransmitterListTitle]));
		w14.Position = 1;
		w14.Expand = false;
		w14.Fill = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.hboxTransmitterList = new Gtk.HBox ();
		this.hboxTransmitterList.Name = "hboxTransmitterList";
		this.hboxTransmitterList.Spacing = 6;
		// Container child hboxTransmitterList.Gtk.Box+BoxChild
		this.GtkScrolledWindowTransmitterList = new Gtk.ScrolledWindow ();
		// Minimum size of 392 by 200 pixels for the list. Its box child keeps default Expand and
		// Fill, so it can grow beyond that when space allows.
		this.GtkScrolledWindowTransmitterList.WidthRequest = 392;
		this.GtkScrolledWindowTransmitterList.HeightRequest = 200;
		this.GtkScrolledWindowTransmitterList.Name = "GtkScrolledWindowTransmitterList";
		this.GtkScrolledWindowTransmitterList.ShadowType = Gtk.ShadowType.In;
		// Container child GtkScrolledWindowTransmitterList.Gtk.Container+ContainerChild
		this.treeviewTxList = new Gtk.TreeView ();
		this.treeviewTxList.CanFocus = true;
		this.treeviewTxList.Name = "treeviewTxList";
		// Headers hidden, so any columns added later show without titles.
		this.treeviewTxList.HeadersVisible = false;
		this.GtkScrolledWindowTransmitterList.Add (this.treeviewTxList);
		this.hboxTransmitterList.Add (this.GtkScrolledWindowTransmitterList);
		Gtk.Box.BoxChild w15 = ((Gtk.Box.BoxChild)(this.hboxTransmitterList [this.GtkScrolledWindowTransmitterList]));
		// Only Position is set; Expand and Fill stay at their default true, so the list scroller
		// takes the row's spare width.
		w15.Position = 0;
		this.vboxMiddleMainWindow.Add (this.hboxTransmitterList);
		Gtk.Box.BoxChild w16 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.hboxTransmitterList]));
		// Position 2 with default Expand. Every later sibling in vboxMiddleMainWindow sets Expand
		// false, so extra height in the middle area goes to the transmitter list.
		w16.Position = 2;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.expanderTransmitterInformation = new Gtk.Expander (null);
		// Created with a null label; a bold "big" label widget is set as its title further down.
		this.expanderTransmitterInformation.CanFocus = true;
		this.expanderTransmitterInformation.Name = "expanderTransmitterInformation";
		// 4 pixels between the expander's title and its content.
		this.expanderTransmitterInformation.Spacing = 4;
		// Container child expanderTransmitterInformation.Gtk.Container+ContainerChild
		this.hboxTransmitterInformationExt = new Gtk.HBox ();
		this.hboxTransmitterInformationExt.Name = "hboxTransmitterInformationExt";
		this.hboxTransmitterInformationExt.Spacing = 6;
		// Container child hboxTransmitterInformationExt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationInt = new Gtk.HBox ();
		this.hboxTransmitterInformationInt.Name = "hboxTransmitterInformationInt";
		this.hboxTransmitterInformationInt.Spacing = 6;
		// Container child hboxTransmitterInformationInt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn1 = new Gtk.HBox ();
		this.hboxTransmitterInformationVideoIn1.Name = "hboxTransmitterInformationVideoIn1";
		// Each input block nests three boxes: an outer row holding the column and the separator,
		// the column with title row and status, and the title row with label and lock image.
		this.hboxTransmitterInformationVideoIn1.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn1.Gtk.Box+BoxChild
		this.vboxTransmitterInformationVideoIn1 = new Gtk.VBox ();
		this.vboxTransmitterInformationVideoIn1.Name = "vboxTransmitterInformationVideoIn1";
		this.vboxTransmitterInformationVideoIn1.Spacing = 6;
		// Container child vboxTransmitterInformationVideoIn1.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn1TitleArea = new Gtk.HBox ();
		this.hboxTransmitterInformationVideoIn1TitleArea.Name = "hboxTransmitterInformationVideoIn1TitleArea";
		this.hboxTransmitterInformationVideoIn1TitleArea.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn1TitleArea.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn1Title = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn1Title.Name = "labelTransmitterInformationVideoIn1Title";
		// Bold title for the first video input; markup is parsed because UseMarkup is set next.
		this.labelTransmitterInformationVideoIn1Title.LabelProp = Mono.Unix.Catalog.GetString ("<b>Video In 1</b>");
		this.labelTransmitterInformationVideoIn1Title.UseMarkup = true;
		this.hboxTransmitterInformationVideoIn1TitleArea.Add (this.labelTransmitterInformationVideoIn1Title);
		Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn1TitleArea [this.labelTransmitterInformationVideoIn1Title]));
		w17.Position = 0;
		w17.Expand = false;
		w17.Fill = false;
		// Container child hboxTransmitterInformationVideoIn1TitleArea.Gtk.Box+BoxChild
		this.imageTransmitterInformationVideoIn1Lock = new Gtk.Image ();
		this.imageTransmitterInformationVideoIn1Lock.Name = "imageTransmitterInformationVideoIn1Lock";
		// The pixbuf is loaded from an embedded resource by exact name. If no resource of that
		// name is in the assembly, Gtk# throws, and construction stops at this point. Each of the
		// four lock images loads its own pixbuf.
		this.imageTransmitterInformationVideoIn1Lock.Pixbuf = Gdk.Pixbuf.LoadFromResource ("Solnerel.Rx.Images.lock.16x16.png");
		this.hboxTransmitterInformationVideoIn1TitleArea.Add (this.imageTransmitterInformationVideoIn1Lock);
		Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn1TitleArea [this.imageTransmitterInformationVideoIn1Lock]));
		w18.Position = 1;
		w18.Expand = false;
		w18.Fill = false;
		this.vboxTransmitterInformationVideoIn1.Add (this.hboxTransmitterInformationVideoIn1TitleArea);
		Gtk.Box.BoxChild w19 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn1 [this.hboxTransmitterInformationVideoIn1TitleArea]));
		w19.Position = 0;
		w19.Expand = false;
		w19.Fill = false;
		// Container child vboxTransmitterInformationVideoIn1.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn1Status = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn1Status.Name = "labelTransmitterInformationVideoIn1Status";
		// The "\n" splits the status into two lines, video state above and audio state below.
		this.labelTransmitterInformationVideoIn1Status.LabelProp = Mono.Unix.Catalog.GetString ("No video\nNo audio");
		// With UseMarkup set, any text placed in this label later is parsed as Pango markup, so a
		// literal '&' or '<' in it must be escaped.
		this.labelTransmitterInformationVideoIn1Status.UseMarkup = true;
		this.vboxTransmitterInformationVideoIn1.Add (this.labelTransmitterInformationVideoIn1Status);
		Gtk.Box.BoxChild w20 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn1 [this.labelTransmitterInformationVideoIn1Status]));
		w20.Position = 1;
		w20.Expand = false;
		w20.Fill = false;
		this.hboxTransmitterInformationVideoIn1.Add (this.vboxTransmitterInformationVideoIn1);
		Gtk.Box.BoxChild w21 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn1 [this.vboxTransmitterInformationVideoIn1]));
		w21.Position = 0;
		w21.Expand = false;
		w21.Fill = false;
		// Container child hboxTransmitterInformationVideoIn1.Gtk.Box+BoxChild
		this.vseparatorTransmitterVideoIn1 = new Gtk.VSeparator ();
		// A 6-pixel width request for the separator that closes this input block.
		this.vseparatorTransmitterVideoIn1.WidthRequest = 6;
		this.vseparatorTransmitterVideoIn1.Name = "vseparatorTransmitterVideoIn1";
		this.hboxTransmitterInformationVideoIn1.Add (this.vseparatorTransmitterVideoIn1);
		Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn1 [this.vseparatorTransmitterVideoIn1]));
		w22.Position = 1;
		w22.Expand = false;
		w22.Fill = false;
		// The video blocks go into hboxTransmitterInformationInt at Positions 0 to 3; the line-in
		// block takes Position 4.
		this.hboxTransmitterInformationInt.Add (this.hboxTransmitterInformationVideoIn1);
		Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationInt [this.hboxTransmitterInformationVideoIn1]));
		w23.Position = 0;
		w23.Expand = false;
		w23.Fill = false;
		// Container child hboxTransmitterInformationInt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn2 = new Gtk.HBox ();
		// Second video-input block, built like the first and placed at Position 1 of the input
		// row.
		this.hboxTransmitterInformationVideoIn2.Name = "hboxTransmitterInformationVideoIn2";
		this.hboxTransmitterInformationVideoIn2.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn2.Gtk.Box+BoxChild
		this.vboxTransmitterInformationVideoIn2 = new Gtk.VBox ();
		this.vboxTransmitterInformationVideoIn2.Name = "vboxTransmitterInformationVideoIn2";
		this.vboxTransmitterInformationVideoIn2.Spacing = 6;
		// Container child vboxTransmitterInformationVideoIn2.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn2TitleArea = new Gtk.HBox ();
		this.hboxTransmitterInformationVideoIn2TitleArea.Name = "hboxTransmitterInformationVideoIn2TitleArea";
		this.hboxTransmitterInformationVideoIn2TitleArea.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn2TitleArea.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn2Title = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn2Title.Name = "labelTransmitterInformationVideoIn2Title";
		// Title for the second input; the status label below starts with the same two-line text as
		// the first.
		this.labelTransmitterInformationVideoIn2Title.LabelProp = Mono.Unix.Catalog.GetString ("<b>Video In 2</b>");
		this.labelTransmitterInformationVideoIn2Title.UseMarkup = true;
		this.hboxTransmitterInformationVideoIn2TitleArea.Add (this.labelTransmitterInformationVideoIn2Title);
		Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn2TitleArea [this.labelTransmitterInformationVideoIn2Title]));
		w24.Position = 0;
		w24.Expand = false;
		w24.Fill = false;
		// Container child hboxTransmitterInformationVideoIn2TitleArea.Gtk.Box+BoxChild
		this.imageTransmitterInformationVideoIn2Lock = new Gtk.Image ();
		this.imageTransmitterInformationVideoIn2Lock.Name = "imageTransmitterInformationVideoIn2Lock";
		// Same lock resource as the first block, loaded into a separate pixbuf.
		this.imageTransmitterInformationVideoIn2Lock.Pixbuf = Gdk.Pixbuf.LoadFromResource ("Solnerel.Rx.Images.lock.16x16.png");
		this.hboxTransmitterInformationVideoIn2TitleArea.Add (this.imageTransmitterInformationVideoIn2Lock);
		Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn2TitleArea [this.imageTransmitterInformationVideoIn2Lock]));
		w25.Position = 1;
		w25.Expand = false;
		w25.Fill = false;
		this.vboxTransmitterInformationVideoIn2.Add (this.hboxTransmitterInformationVideoIn2TitleArea);
		Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn2 [this.hboxTransmitterInformationVideoIn2TitleArea]));
		w26.Position = 0;
		w26.Expand = false;
		w26.Fill = false;
		// Container child vboxTransmitterInformationVideoIn2.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn2Status = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn2Status.Name = "labelTransmitterInformationVideoIn2Status";
		this.labelTransmitterInformationVideoIn2Status.LabelProp = Mono.Unix.Catalog.GetString ("No video\nNo audio");
		this.labelTransmitterInformationVideoIn2Status.UseMarkup = true;
		this.vboxTransmitterInformationVideoIn2.Add (this.labelTransmitterInformationVideoIn2Status);
		Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn2 [this.labelTransmitterInformationVideoIn2Status]));
		w27.Position = 1;
		w27.Expand = false;
		w27.Fill = false;
		this.hboxTransmitterInformationVideoIn2.Add (this.vboxTransmitterInformationVideoIn2);
		Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn2 [this.vboxTransmitterInformationVideoIn2]));
		w28.Position = 0;
		w28.Expand = false;
		w28.Fill = false;
		// Container child hboxTransmitterInformationVideoIn2.Gtk.Box+BoxChild
		this.vseparatorTransmitterVideoIn2 = new Gtk.VSeparator ();
		this.vseparatorTransmitterVideoIn2.WidthRequest = 6;
		this.vseparatorTransmitterVideoIn2.Name = "vseparatorTransmitterVideoIn2";
		this.hboxTransmitterInformationVideoIn2.Add (this.vseparatorTransmitterVideoIn2);
		Gtk.Box.BoxChild w29 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn2 [this.vseparatorTransmitterVideoIn2]));
		w29.Position = 1;
		w29.Expand = false;
		w29.Fill = false;
		this.hboxTransmitterInformationInt.Add (this.hboxTransmitterInformationVideoIn2);
		Gtk.Box.BoxChild w30 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationInt [this.hboxTransmitterInformationVideoIn2]));
		w30.Position = 1;
		w30.Expand = false;
		w30.Fill = false;
		// Container child hboxTransmitterInformationInt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn3 = new Gtk.HBox ();
		// Third video-input block, the same structure at Position 2.
		this.hboxTransmitterInformationVideoIn3.Name = "hboxTransmitterInformationVideoIn3";
		this.hboxTransmitterInformationVideoIn3.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn3.Gtk.Box+BoxChild
		this.vboxTransmitterInformationVideoIn3 = new Gtk.VBox ();
		this.vboxTransmitterInformationVideoIn3.Name = "vboxTransmitterInformationVideoIn3";
		this.vboxTransmitterInformationVideoIn3.Spacing = 6;
		// Container child vboxTransmitterInformationVideoIn3.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn3TitleArea = new Gtk.HBox ();
		this.hboxTransmitterInformationVideoIn3TitleArea.Name = "hboxTransmitterInformationVideoIn3TitleArea";
		this.hboxTransmitterInformationVideoIn3TitleArea.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn3TitleArea.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn3Title = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn3Title.Name = "labelTransmitterInformationVideoIn3Title";
		this.labelTransmitterInformationVideoIn3Title.LabelProp = Mono.Unix.Catalog.GetString ("<b>Video In 3</b>");
		this.labelTransmitterInformationVideoIn3Title.UseMarkup = true;
		this.hboxTransmitterInformationVideoIn3TitleArea.Add (this.labelTransmitterInformationVideoIn3Title);
		Gtk.Box.BoxChild w31 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn3TitleArea [this.labelTransmitterInformationVideoIn3Title]));
		w31.Position = 0;
		w31.Expand = false;
		w31.Fill = false;
		// Container child hboxTransmitterInformationVideoIn3TitleArea.Gtk.Box+BoxChild
		this.imageTransmitterInformationVideoIn3Lock = new Gtk.Image ();
		this.imageTransmitterInformationVideoIn3Lock.Name = "imageTransmitterInformationVideoIn3Lock";
		this.imageTransmitterInformationVideoIn3Lock.Pixbuf = Gdk.Pixbuf.LoadFromResource ("Solnerel.Rx.Images.lock.16x16.png");
		this.hboxTransmitterInformationVideoIn3TitleArea.Add (this.imageTransmitterInformationVideoIn3Lock);
		Gtk.Box.BoxChild w32 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn3TitleArea [this.imageTransmitterInformationVideoIn3Lock]));
		w32.Position = 1;
		w32.Expand = false;
		w32.Fill = false;
		this.vboxTransmitterInformationVideoIn3.Add (this.hboxTransmitterInformationVideoIn3TitleArea);
		Gtk.Box.BoxChild w33 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn3 [this.hboxTransmitterInformationVideoIn3TitleArea]));
		w33.Position = 0;
		w33.Expand = false;
		w33.Fill = false;
		// Container child vboxTransmitterInformationVideoIn3.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn3Status = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn3Status.Name = "labelTransmitterInformationVideoIn3Status";
		this.labelTransmitterInformationVideoIn3Status.LabelProp = Mono.Unix.Catalog.GetString ("No video\nNo audio");
		this.labelTransmitterInformationVideoIn3Status.UseMarkup = true;
		this.vboxTransmitterInformationVideoIn3.Add (this.labelTransmitterInformationVideoIn3Status);
		Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn3 [this.labelTransmitterInformationVideoIn3Status]));
		w34.Position = 1;
		w34.Expand = false;
		w34.Fill = false;
		this.hboxTransmitterInformationVideoIn3.Add (this.vboxTransmitterInformationVideoIn3);
		Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn3 [this.vboxTransmitterInformationVideoIn3]));
		w35.Position = 0;
		w35.Expand = false;
		w35.Fill = false;
		// Container child hboxTransmitterInformationVideoIn3.Gtk.Box+BoxChild
		this.vseparatorTransmitterVideoIn3 = new Gtk.VSeparator ();
		this.vseparatorTransmitterVideoIn3.WidthRequest = 6;
		this.vseparatorTransmitterVideoIn3.Name = "vseparatorTransmitterVideoIn3";
		this.hboxTransmitterInformationVideoIn3.Add (this.vseparatorTransmitterVideoIn3);
		Gtk.Box.BoxChild w36 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn3 [this.vseparatorTransmitterVideoIn3]));
		w36.Position = 1;
		w36.Expand = false;
		w36.Fill = false;
		this.hboxTransmitterInformationInt.Add (this.hboxTransmitterInformationVideoIn3);
		Gtk.Box.BoxChild w37 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationInt [this.hboxTransmitterInformationVideoIn3]));
		w37.Position = 2;
		w37.Expand = false;
		w37.Fill = false;
		// Container child hboxTransmitterInformationInt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn4 = new Gtk.HBox ();
		// Fourth video-input block, the same structure at Position 3.
		this.hboxTransmitterInformationVideoIn4.Name = "hboxTransmitterInformationVideoIn4";
		this.hboxTransmitterInformationVideoIn4.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn4.Gtk.Box+BoxChild
		this.vboxTransmitterInformationVideoIn4 = new Gtk.VBox ();
		this.vboxTransmitterInformationVideoIn4.Name = "vboxTransmitterInformationVideoIn4";
		this.vboxTransmitterInformationVideoIn4.Spacing = 6;
		// Container child vboxTransmitterInformationVideoIn4.Gtk.Box+BoxChild
		this.hboxTransmitterInformationVideoIn4TitleArea = new Gtk.HBox ();
		this.hboxTransmitterInformationVideoIn4TitleArea.Name = "hboxTransmitterInformationVideoIn4TitleArea";
		this.hboxTransmitterInformationVideoIn4TitleArea.Spacing = 6;
		// Container child hboxTransmitterInformationVideoIn4TitleArea.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn4Title = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn4Title.Name = "labelTransmitterInformationVideoIn4Title";
		this.labelTransmitterInformationVideoIn4Title.LabelProp = Mono.Unix.Catalog.GetString ("<b>Video In 4</b>");
		this.labelTransmitterInformationVideoIn4Title.UseMarkup = true;
		this.hboxTransmitterInformationVideoIn4TitleArea.Add (this.labelTransmitterInformationVideoIn4Title);
		Gtk.Box.BoxChild w38 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn4TitleArea [this.labelTransmitterInformationVideoIn4Title]));
		w38.Position = 0;
		w38.Expand = false;
		w38.Fill = false;
		// Container child hboxTransmitterInformationVideoIn4TitleArea.Gtk.Box+BoxChild
		this.imageTransmitterInformationVideoIn4Lock = new Gtk.Image ();
		this.imageTransmitterInformationVideoIn4Lock.Name = "imageTransmitterInformationVideoIn4Lock";
		this.imageTransmitterInformationVideoIn4Lock.Pixbuf = Gdk.Pixbuf.LoadFromResource ("Solnerel.Rx.Images.lock.16x16.png");
		this.hboxTransmitterInformationVideoIn4TitleArea.Add (this.imageTransmitterInformationVideoIn4Lock);
		Gtk.Box.BoxChild w39 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn4TitleArea [this.imageTransmitterInformationVideoIn4Lock]));
		w39.Position = 1;
		w39.Expand = false;
		w39.Fill = false;
		this.vboxTransmitterInformationVideoIn4.Add (this.hboxTransmitterInformationVideoIn4TitleArea);
		Gtk.Box.BoxChild w40 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn4 [this.hboxTransmitterInformationVideoIn4TitleArea]));
		w40.Position = 0;
		w40.Expand = false;
		w40.Fill = false;
		// Container child vboxTransmitterInformationVideoIn4.Gtk.Box+BoxChild
		this.labelTransmitterInformationVideoIn4Status = new Gtk.Label ();
		this.labelTransmitterInformationVideoIn4Status.Name = "labelTransmitterInformationVideoIn4Status";
		this.labelTransmitterInformationVideoIn4Status.LabelProp = Mono.Unix.Catalog.GetString ("No video\nNo audio");
		this.labelTransmitterInformationVideoIn4Status.UseMarkup = true;
		this.vboxTransmitterInformationVideoIn4.Add (this.labelTransmitterInformationVideoIn4Status);
		Gtk.Box.BoxChild w41 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationVideoIn4 [this.labelTransmitterInformationVideoIn4Status]));
		w41.Position = 1;
		w41.Expand = false;
		w41.Fill = false;
		this.hboxTransmitterInformationVideoIn4.Add (this.vboxTransmitterInformationVideoIn4);
		Gtk.Box.BoxChild w42 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn4 [this.vboxTransmitterInformationVideoIn4]));
		w42.Position = 0;
		w42.Expand = false;
		w42.Fill = false;
		// Container child hboxTransmitterInformationVideoIn4.Gtk.Box+BoxChild
		this.vseparatorTransmitterVideoIn4 = new Gtk.VSeparator ();
		this.vseparatorTransmitterVideoIn4.WidthRequest = 6;
		this.vseparatorTransmitterVideoIn4.Name = "vseparatorTransmitterVideoIn4";
		this.hboxTransmitterInformationVideoIn4.Add (this.vseparatorTransmitterVideoIn4);
		Gtk.Box.BoxChild w43 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationVideoIn4 [this.vseparatorTransmitterVideoIn4]));
		w43.Position = 1;
		w43.Expand = false;
		w43.Fill = false;
		this.hboxTransmitterInformationInt.Add (this.hboxTransmitterInformationVideoIn4);
		Gtk.Box.BoxChild w44 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationInt [this.hboxTransmitterInformationVideoIn4]));
		w44.Position = 3;
		w44.Expand = false;
		w44.Fill = false;
		// Container child hboxTransmitterInformationInt.Gtk.Box+BoxChild
		this.hboxTransmitterInformationLineIn = new Gtk.HBox ();
		// Line-in block: unlike the video blocks it has no title row and no lock image, only a
		// title label and a status label.
		this.hboxTransmitterInformationLineIn.Name = "hboxTransmitterInformationLineIn";
		this.hboxTransmitterInformationLineIn.Spacing = 6;
		// Container child hboxTransmitterInformationLineIn.Gtk.Box+BoxChild
		this.vboxTransmitterInformationLineIn = new Gtk.VBox ();
		this.vboxTransmitterInformationLineIn.Name = "vboxTransmitterInformationLineIn";
		this.vboxTransmitterInformationLineIn.Spacing = 6;
		// Container child vboxTransmitterInformationLineIn.Gtk.Box+BoxChild
		this.labelTransmitterInformationLineInTitle = new Gtk.Label ();
		this.labelTransmitterInformationLineInTitle.Name = "labelTransmitterInformationLineInTitle";
		// Left-aligned title; the video titles have no alignment set because they sit in a
		// non-expanding title row next to their lock image.
		this.labelTransmitterInformationLineInTitle.Xalign = 0F;
		this.labelTransmitterInformationLineInTitle.LabelProp = Mono.Unix.Catalog.GetString ("<b>Line In</b>");
		this.labelTransmitterInformationLineInTitle.UseMarkup = true;
		this.vboxTransmitterInformationLineIn.Add (this.labelTransmitterInformationLineInTitle);
		Gtk.Box.BoxChild w45 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationLineIn [this.labelTransmitterInformationLineInTitle]));
		w45.Position = 0;
		w45.Expand = false;
		w45.Fill = false;
		// Container child vboxTransmitterInformationLineIn.Gtk.Box+BoxChild
		this.labelTransmitterInformationLineInStatus = new Gtk.Label ();
		this.labelTransmitterInformationLineInStatus.Name = "labelTransmitterInformationLineInStatus";
		// A single-line status, since this input carries audio only.
		this.labelTransmitterInformationLineInStatus.LabelProp = Mono.Unix.Catalog.GetString ("No audio");
		this.labelTransmitterInformationLineInStatus.UseMarkup = true;
		this.vboxTransmitterInformationLineIn.Add (this.labelTransmitterInformationLineInStatus);
		Gtk.Box.BoxChild w46 = ((Gtk.Box.BoxChild)(this.vboxTransmitterInformationLineIn [this.labelTransmitterInformationLineInStatus]));
		w46.Position = 1;
		w46.Expand = false;
		w46.Fill = false;
		this.hboxTransmitterInformationLineIn.Add (this.vboxTransmitterInformationLineIn);
		Gtk.Box.BoxChild w47 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationLineIn [this.vboxTransmitterInformationLineIn]));
		w47.Position = 0;
		w47.Expand = false;
		w47.Fill = false;
		// Container child hboxTransmitterInformationLineIn.Gtk.Box+BoxChild
		this.vseparatorTransmitterLineIn = new Gtk.VSeparator ();
		this.vseparatorTransmitterLineIn.WidthRequest = 6;
		this.vseparatorTransmitterLineIn.Name = "vseparatorTransmitterLineIn";
		this.hboxTransmitterInformationLineIn.Add (this.vseparatorTransmitterLineIn);
		Gtk.Box.BoxChild w48 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationLineIn [this.vseparatorTransmitterLineIn]));
		w48.Position = 1;
		w48.Expand = false;
		w48.Fill = false;
		this.hboxTransmitterInformationInt.Add (this.hboxTransmitterInformationLineIn);
		Gtk.Box.BoxChild w49 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationInt [this.hboxTransmitterInformationLineIn]));
		// Position 4, after the four video blocks.
		w49.Position = 4;
		w49.Expand = false;
		w49.Fill = false;
		this.hboxTransmitterInformationExt.Add (this.hboxTransmitterInformationInt);
		Gtk.Box.BoxChild w50 = ((Gtk.Box.BoxChild)(this.hboxTransmitterInformationExt [this.hboxTransmitterInformationInt]));
		w50.Position = 0;
		w50.Expand = false;
		w50.Fill = false;
		// 15 pixels of padding on both sides of the whole row of inputs inside the expander.
		w50.Padding = ((uint)(15));
		// An Expander holds one child; this row of input blocks is its entire content.
		this.expanderTransmitterInformation.Add (this.hboxTransmitterInformationExt);
		this.GtkLabelExpanderTransmitterInformation = new Gtk.Label ();
		this.GtkLabelExpanderTransmitterInformation.Name = "GtkLabelExpanderTransmitterInformation";
		this.GtkLabelExpanderTransmitterInformation.Ypad = 2;
		// Title label that replaces the null label given at construction; it uses "big" markup and
		// 2 pixels of vertical padding.
		this.GtkLabelExpanderTransmitterInformation.LabelProp = Mono.Unix.Catalog.GetString ("<big>Selected transmitter information</big>");
		this.GtkLabelExpanderTransmitterInformation.UseMarkup = true;
		this.GtkLabelExpanderTransmitterInformation.UseUnderline = true;
		this.expanderTransmitterInformation.LabelWidget = this.GtkLabelExpanderTransmitterInformation;
		this.vboxMiddleMainWindow.Add (this.expanderTransmitterInformation);
		Gtk.Box.BoxChild w51 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.expanderTransmitterInformation]));
		// Position 3 in the middle stack: after the encryption heading (0), the list heading (1)
		// and the list (2).
		w51.Position = 3;
		w51.Expand = false;
		w51.Fill = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.expanderSettings = new Gtk.Expander (null);
		this.expanderSettings.CanFocus = true;
		this.expanderSettings.Name = "expanderSettings";
		this.expanderSettings.Spacing = 4;
		// Container child expanderSettings.Gtk.Container+ContainerChild
		this.notebookSettings = new Gtk.Notebook ();
		this.notebookSettings.CanFocus = true;
		this.notebookSettings.Name = "notebookSettings";
		// Both notebooks put their tabs on the left side, so the inner audio/video tabs show as a
		// second vertical strip inside the outer page.
		this.notebookSettings.CurrentPage = 0;
		this.notebookSettings.TabPos = Gtk.PositionType.Left;
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.notebookAudioVideoSettings = new Gtk.Notebook ();
		this.notebookAudioVideoSettings.CanFocus = true;
		this.notebookAudioVideoSettings.Name = "notebookAudioVideoSettings";
		this.notebookAudioVideoSettings.CurrentPage = 0;
		this.notebookAudioVideoSettings.TabPos = Gtk.PositionType.Left;
		// Container child notebookAudioVideoSettings.Gtk.Notebook+NotebookChild
		this.vboxAudioVideoVolumeSettingsExt = new Gtk.VBox ();
		this.vboxAudioVideoVolumeSettingsExt.Name = "vboxAudioVideoVolumeSettingsExt";
		this.vboxAudioVideoVolumeSettingsExt.Spacing = 6;
		// Container child vboxAudioVideoVolumeSettingsExt.Gtk.Box+BoxChild
		this.hboxAudioVideoVolumeSettingsExt = new Gtk.HBox ();
		this.hboxAudioVideoVolumeSettingsExt.Name = "hboxAudioVideoVolumeSettingsExt";
		this.hboxAudioVideoVolumeSettingsExt.Spacing = 6;
		// Container child hboxAudioVideoVolumeSettingsExt.Gtk.Box+BoxChild
		this.vboxAudioVideoVolumeSettingsInt = new Gtk.VBox ();
		this.vboxAudioVideoVolumeSettingsInt.Name = "vboxAudioVideoVolumeSettingsInt";
		this.vboxAudioVideoVolumeSettingsInt.Spacing = 6;
		// Container child vboxAudioVideoVolumeSettingsInt.Gtk.Box+BoxChild
		this.hboxAudioVideoVolumeSettingsInt = new Gtk.HBox ();
		this.hboxAudioVideoVolumeSettingsInt.Name = "hboxAudioVideoVolumeSettingsInt";
		this.hboxAudioVideoVolumeSettingsInt.Spacing = 6;
		// Container child hboxAudioVideoVolumeSettingsInt.Gtk.Box+BoxChild
		this.tableAudioVideoVolumeSettings = new Gtk.Table (((uint)(4)), ((uint)(3)), false);
		// Table of 4 rows by 3 columns, not homogeneous, so each column takes the width of its
		// widest child plus any share of spare width.
		this.tableAudioVideoVolumeSettings.Name = "tableAudioVideoVolumeSettings";
		this.tableAudioVideoVolumeSettings.RowSpacing = ((uint)(6));
		this.tableAudioVideoVolumeSettings.ColumnSpacing = ((uint)(6));
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.checkbuttonHeadphoneMute = new Gtk.CheckButton ();
		this.checkbuttonHeadphoneMute.CanFocus = true;
		this.checkbuttonHeadphoneMute.Name = "checkbuttonHeadphoneMute";
		this.checkbuttonHeadphoneMute.Label = Mono.Unix.Catalog.GetString ("Mute");
		this.checkbuttonHeadphoneMute.DrawIndicator = true;
		this.checkbuttonHeadphoneMute.UseUnderline = true;
		this.tableAudioVideoVolumeSettings.Add (this.checkbuttonHeadphoneMute);
		Gtk.Table.TableChild w52 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.checkbuttonHeadphoneMute]));
		// Attach values are cell edges: rows 3 to 4 and columns 2 to 3 put this check in the
		// bottom row, third column. Rows follow the labels below: 0 Line In, 1 Microphone, 2 Line
		// Out, 3 Headphone.
		w52.TopAttach = ((uint)(3));
		w52.BottomAttach = ((uint)(4));
		w52.LeftAttach = ((uint)(2));
		w52.RightAttach = ((uint)(3));
		// Only YOptions is changed; XOptions keeps Expand plus Fill. Because any child with Expand
		// makes its column expand, the Mute column takes a share of spare width.
		w52.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.checkbuttonLineInMute = new Gtk.CheckButton ();
		this.checkbuttonLineInMute.CanFocus = true;
		this.checkbuttonLineInMute.Name = "checkbuttonLineInMute";
		this.checkbuttonLineInMute.Label = Mono.Unix.Catalog.GetString ("Mute");
		this.checkbuttonLineInMute.DrawIndicator = true;
		this.checkbuttonLineInMute.UseUnderline = true;
		this.tableAudioVideoVolumeSettings.Add (this.checkbuttonLineInMute);
		Gtk.Table.TableChild w53 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.checkbuttonLineInMute]));
		// No Top or Bottom attach is set, so this check keeps the default rows 0 to 1, the Line In
		// row.
		w53.LeftAttach = ((uint)(2));
		w53.RightAttach = ((uint)(3));
		w53.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.checkbuttonLineOutMute = new Gtk.CheckButton ();
		this.checkbuttonLineOutMute.CanFocus = true;
		this.checkbuttonLineOutMute.Name = "checkbuttonLineOutMute";
		this.checkbuttonLineOutMute.Label = Mono.Unix.Catalog.GetString ("Mute");
		this.checkbuttonLineOutMute.DrawIndicator = true;
		this.checkbuttonLineOutMute.UseUnderline = true;
		this.tableAudioVideoVolumeSettings.Add (this.checkbuttonLineOutMute);
		Gtk.Table.TableChild w54 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.checkbuttonLineOutMute]));
		w54.TopAttach = ((uint)(2));
		w54.BottomAttach = ((uint)(3));
		w54.LeftAttach = ((uint)(2));
		w54.RightAttach = ((uint)(3));
		w54.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.checkbuttonMicrophoneMute = new Gtk.CheckButton ();
		this.checkbuttonMicrophoneMute.CanFocus = true;
		this.checkbuttonMicrophoneMute.Name = "checkbuttonMicrophoneMute";
		this.checkbuttonMicrophoneMute.Label = Mono.Unix.Catalog.GetString ("Mute");
		this.checkbuttonMicrophoneMute.DrawIndicator = true;
		this.checkbuttonMicrophoneMute.UseUnderline = true;
		this.tableAudioVideoVolumeSettings.Add (this.checkbuttonMicrophoneMute);
		Gtk.Table.TableChild w55 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.checkbuttonMicrophoneMute]));
		w55.TopAttach = ((uint)(1));
		w55.BottomAttach = ((uint)(2));
		w55.LeftAttach = ((uint)(2));
		w55.RightAttach = ((uint)(3));
		w55.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.hscaleHeadphoneVolume = new Gtk.HScale (null);
		this.hscaleHeadphoneVolume.CanFocus = true;
		this.hscaleHeadphoneVolume.Name = "hscaleHeadphoneVolume";
		// Order matters here: HScale(null) makes a 0 to 0 adjustment, and setting Value clamps it
		// to the current bounds. Raising Upper to 100 first lets Value 50 stick; setting Value
		// first would leave it clamped at 0.
		this.hscaleHeadphoneVolume.Adjustment.Upper = 100;
		// Arrow keys move by 1 and Page Up/Down by 10 across the 0 to 100 range.
		this.hscaleHeadphoneVolume.Adjustment.PageIncrement = 10;
		this.hscaleHeadphoneVolume.Adjustment.StepIncrement = 1;
		this.hscaleHeadphoneVolume.Adjustment.Value = 50;
		// The current value is drawn above the slider with no decimal places, so 50 shows as "50".
		this.hscaleHeadphoneVolume.DrawValue = true;
		this.hscaleHeadphoneVolume.Digits = 0;
		this.hscaleHeadphoneVolume.ValuePos = Gtk.PositionType.Top;
		this.tableAudioVideoVolumeSettings.Add (this.hscaleHeadphoneVolume);
		Gtk.Table.TableChild w56 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.hscaleHeadphoneVolume]));
		w56.TopAttach = ((uint)(3));
		w56.BottomAttach = ((uint)(4));
		w56.LeftAttach = ((uint)(1));
		w56.RightAttach = ((uint)(2));
		// Fill without Expand: this slider stretches to its column's width but does not make the
		// column grow.
		w56.XOptions = Gtk.AttachOptions.Fill;
		w56.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.hscaleLineInGain = new Gtk.HScale (null);
		this.hscaleLineInGain.CanFocus = true;
		this.hscaleLineInGain.Name = "hscaleLineInGain";
		this.hscaleLineInGain.Adjustment.Upper = 100;
		this.hscaleLineInGain.Adjustment.PageIncrement = 10;
		this.hscaleLineInGain.Adjustment.StepIncrement = 1;
		this.hscaleLineInGain.Adjustment.Value = 50;
		this.hscaleLineInGain.DrawValue = true;
		this.hscaleLineInGain.Digits = 0;
		this.hscaleLineInGain.ValuePos = Gtk.PositionType.Top;
		this.tableAudioVideoVolumeSettings.Add (this.hscaleLineInGain);
		Gtk.Table.TableChild w57 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.hscaleLineInGain]));
		// The Line In slider sits at rows 0 to 1 and keeps default XOptions of Expand plus Fill.
		// That makes column 1 expand, so all four sliders, which each Fill, widen together when
		// the table gets extra width.
		w57.LeftAttach = ((uint)(1));
		w57.RightAttach = ((uint)(2));
		w57.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.hscaleLineOutVolume = new Gtk.HScale (null);
		this.hscaleLineOutVolume.CanFocus = true;
		this.hscaleLineOutVolume.Name = "hscaleLineOutVolume";
		this.hscaleLineOutVolume.Adjustment.Upper = 100;
		this.hscaleLineOutVolume.Adjustment.PageIncrement = 10;
		this.hscaleLineOutVolume.Adjustment.StepIncrement = 1;
		this.hscaleLineOutVolume.Adjustment.Value = 50;
		this.hscaleLineOutVolume.DrawValue = true;
		this.hscaleLineOutVolume.Digits = 0;
		this.hscaleLineOutVolume.ValuePos = Gtk.PositionType.Top;
		this.tableAudioVideoVolumeSettings.Add (this.hscaleLineOutVolume);
		Gtk.Table.TableChild w58 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.hscaleLineOutVolume]));
		w58.TopAttach = ((uint)(2));
		w58.BottomAttach = ((uint)(3));
		w58.LeftAttach = ((uint)(1));
		w58.RightAttach = ((uint)(2));
		w58.XOptions = Gtk.AttachOptions.Fill;
		w58.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.hscaleMicrophoneGain = new Gtk.HScale (null);
		this.hscaleMicrophoneGain.CanFocus = true;
		this.hscaleMicrophoneGain.Name = "hscaleMicrophoneGain";
		this.hscaleMicrophoneGain.Adjustment.Upper = 100;
		this.hscaleMicrophoneGain.Adjustment.PageIncrement = 10;
		this.hscaleMicrophoneGain.Adjustment.StepIncrement = 1;
		this.hscaleMicrophoneGain.Adjustment.Value = 50;
		this.hscaleMicrophoneGain.DrawValue = true;
		this.hscaleMicrophoneGain.Digits = 0;
		this.hscaleMicrophoneGain.ValuePos = Gtk.PositionType.Top;
		this.tableAudioVideoVolumeSettings.Add (this.hscaleMicrophoneGain);
		Gtk.Table.TableChild w59 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.hscaleMicrophoneGain]));
		w59.TopAttach = ((uint)(1));
		w59.BottomAttach = ((uint)(2));
		w59.LeftAttach = ((uint)(1));
		w59.RightAttach = ((uint)(2));
		w59.XOptions = Gtk.AttachOptions.Fill;
		w59.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.labelHeadphoneVolume = new Gtk.Label ();
		this.labelHeadphoneVolume.Name = "labelHeadphoneVolume";
		// 8 pixels of horizontal padding around the left-aligned name in column 0.
		this.labelHeadphoneVolume.Xpad = 8;
		this.labelHeadphoneVolume.Xalign = 0F;
		this.labelHeadphoneVolume.LabelProp = Mono.Unix.Catalog.GetString ("Headphone");
		this.tableAudioVideoVolumeSettings.Add (this.labelHeadphoneVolume);
		Gtk.Table.TableChild w60 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.labelHeadphoneVolume]));
		w60.TopAttach = ((uint)(3));
		w60.BottomAttach = ((uint)(4));
		w60.XOptions = Gtk.AttachOptions.Fill;
		w60.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.labelLineInGain = new Gtk.Label ();
		this.labelLineInGain.Name = "labelLineInGain";
		this.labelLineInGain.Xpad = 8;
		this.labelLineInGain.Xalign = 0F;
		this.labelLineInGain.LabelProp = Mono.Unix.Catalog.GetString ("Line In");
		this.tableAudioVideoVolumeSettings.Add (this.labelLineInGain);
		Gtk.Table.TableChild w61 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.labelLineInGain]));
		// No attach values are set, so this label stays in the default cell at row 0, column 0,
		// the first cell of the grid.
		w61.XOptions = Gtk.AttachOptions.Fill;
		w61.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.labelLineOutVolume = new Gtk.Label ();
		this.labelLineOutVolume.Name = "labelLineOutVolume";
		this.labelLineOutVolume.Xpad = 8;
		this.labelLineOutVolume.Xalign = 0F;
		this.labelLineOutVolume.LabelProp = Mono.Unix.Catalog.GetString ("Line Out");
		this.tableAudioVideoVolumeSettings.Add (this.labelLineOutVolume);
		Gtk.Table.TableChild w62 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.labelLineOutVolume]));
		w62.TopAttach = ((uint)(2));
		w62.BottomAttach = ((uint)(3));
		w62.XOptions = Gtk.AttachOptions.Fill;
		w62.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoVolumeSettings.Gtk.Table+TableChild
		this.labelMicrophoneGain = new Gtk.Label ();
		this.labelMicrophoneGain.Name = "labelMicrophoneGain";
		this.labelMicrophoneGain.Xpad = 8;
		this.labelMicrophoneGain.Xalign = 0F;
		this.labelMicrophoneGain.LabelProp = Mono.Unix.Catalog.GetString ("Microphone");
		this.tableAudioVideoVolumeSettings.Add (this.labelMicrophoneGain);
		Gtk.Table.TableChild w63 = ((Gtk.Table.TableChild)(this.tableAudioVideoVolumeSettings [this.labelMicrophoneGain]));
		w63.TopAttach = ((uint)(1));
		w63.BottomAttach = ((uint)(2));
		w63.XOptions = Gtk.AttachOptions.Fill;
		w63.YOptions = Gtk.AttachOptions.Fill;
		// w64 leaves Expand and Fill at their defaults, so the table fills the inner row.
		this.hboxAudioVideoVolumeSettingsInt.Add (this.tableAudioVideoVolumeSettings);
		Gtk.Box.BoxChild w64 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoVolumeSettingsInt [this.tableAudioVideoVolumeSettings]));
		w64.Position = 0;
		this.vboxAudioVideoVolumeSettingsInt.Add (this.hboxAudioVideoVolumeSettingsInt);
		Gtk.Box.BoxChild w65 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoVolumeSettingsInt [this.hboxAudioVideoVolumeSettingsInt]));
		w65.Position = 0;
		w65.Expand = false;
		w65.Fill = false;
		// Two levels of 15-pixel padding: vertical from this vertical box and horizontal from the
		// next one, indenting the grid from the page edges.
		w65.Padding = ((uint)(15));
		this.hboxAudioVideoVolumeSettingsExt.Add (this.vboxAudioVideoVolumeSettingsInt);
		Gtk.Box.BoxChild w66 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoVolumeSettingsExt [this.vboxAudioVideoVolumeSettingsInt]));
		w66.Position = 0;
		w66.Padding = ((uint)(15));
		this.vboxAudioVideoVolumeSettingsExt.Add (this.hboxAudioVideoVolumeSettingsExt);
		Gtk.Box.BoxChild w67 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoVolumeSettingsExt [this.hboxAudioVideoVolumeSettingsExt]));
		w67.Position = 0;
		// Added as the first page; no Position is set because it is appended to an empty notebook
		// and lands at index 0.
		this.notebookAudioVideoSettings.Add (this.vboxAudioVideoVolumeSettingsExt);
		this.labelAudioVideoVolumeSettings = new Gtk.Label ();
		this.labelAudioVideoVolumeSettings.Name = "labelAudioVideoVolumeSettings";
		this.labelAudioVideoVolumeSettings.LabelProp = Mono.Unix.Catalog.GetString ("Analog volume");
		// Tab title of the first audio/video page; the page is identified by its child widget.
		this.notebookAudioVideoSettings.SetTabLabel (this.vboxAudioVideoVolumeSettingsExt, this.labelAudioVideoVolumeSettings);
		// The tab label is shown at once so its tab is not blank.
		this.labelAudioVideoVolumeSettings.ShowAll ();
		// Container child notebookAudioVideoSettings.Gtk.Notebook+NotebookChild
		this.hboxAudioVideoMonitorsSettingsExt = new Gtk.HBox ();
		this.hboxAudioVideoMonitorsSettingsExt.Name = "hboxAudioVideoMonitorsSettingsExt";
		this.hboxAudioVideoMonitorsSettingsExt.Spacing = 6;
		// Container child hboxAudioVideoMonitorsSettingsExt.Gtk.Box+BoxChild
		this.vboxAudioVideoMonitorsSettingsExt = new Gtk.VBox ();
		this.vboxAudioVideoMonitorsSettingsExt.Name = "vboxAudioVideoMonitorsSettingsExt";
		this.vboxAudioVideoMonitorsSettingsExt.Spacing = 6;
		// Container child vboxAudioVideoMonitorsSettingsExt.Gtk.Box+BoxChild
		this.hboxAudioVideoMonitorsSettingsInt = new Gtk.HBox ();
		this.hboxAudioVideoMonitorsSettingsInt.Name = "hboxAudioVideoMonitorsSettingsInt";
		this.hboxAudioVideoMonitorsSettingsInt.Spacing = 6;
		// Container child hboxAudioVideoMonitorsSettingsInt.Gtk.Box+BoxChild
		this.vboxAudioVideoMonitorsSettingsInt = new Gtk.VBox ();
		this.vboxAudioVideoMonitorsSettingsInt.Name = "vboxAudioVideoMonitorsSettingsInt";
		this.vboxAudioVideoMonitorsSettingsInt.Spacing = 6;
		// Container child vboxAudioVideoMonitorsSettingsInt.Gtk.Box+BoxChild
		this.checkbuttonMaximizeVideoModeCompatibility = new Gtk.CheckButton ();
		this.checkbuttonMaximizeVideoModeCompatibility.Name = "checkbuttonMaximizeVideoModeCompatibility";
		// Caption passed through the catalog; no handler is attached to this check at the end of
		// Build.
		this.checkbuttonMaximizeVideoModeCompatibility.Label = Mono.Unix.Catalog.GetString ("Optimize video mode compatibility with monitors");
		this.checkbuttonMaximizeVideoModeCompatibility.DrawIndicator = true;
		this.vboxAudioVideoMonitorsSettingsInt.Add (this.checkbuttonMaximizeVideoModeCompatibility);
		Gtk.Box.BoxChild w68 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoMonitorsSettingsInt [this.checkbuttonMaximizeVideoModeCompatibility]));
		w68.Position = 0;
		w68.Expand = false;
		w68.Fill = false;
		// Container child vboxAudioVideoMonitorsSettingsInt.Gtk.Box+BoxChild
		this.checkbuttonStabilizeLatency = new Gtk.CheckButton ();
		this.checkbuttonStabilizeLatency.CanFocus = true;
		this.checkbuttonStabilizeLatency.Name = "checkbuttonStabilizeLatency";
		// Its Toggled event is connected at the end of Build, after its initial state has been
		// set, so building the window fires no toggle.
		this.checkbuttonStabilizeLatency.Label = Mono.Unix.Catalog.GetString ("Stabilize display output");
		this.checkbuttonStabilizeLatency.DrawIndicator = true;
		this.checkbuttonStabilizeLatency.UseUnderline = true;
		this.vboxAudioVideoMonitorsSettingsInt.Add (this.checkbuttonStabilizeLatency);
		Gtk.Box.BoxChild w69 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoMonitorsSettingsInt [this.checkbuttonStabilizeLatency]));
		w69.Position = 1;
		w69.Expand = false;
		w69.Fill = false;
		// Container child vboxAudioVideoMonitorsSettingsInt.Gtk.Box+BoxChild
		this.labelFixedEdidTitle = new Gtk.Label ();
		this.labelFixedEdidTitle.Name = "labelFixedEdidTitle";
		this.labelFixedEdidTitle.Xalign = 0F;
		// Left-aligned caption above the fixed-EDID grid.
		this.labelFixedEdidTitle.LabelProp = Mono.Unix.Catalog.GetString ("Configure monitor behavior on transmitter inputs:");
		this.vboxAudioVideoMonitorsSettingsInt.Add (this.labelFixedEdidTitle);
		Gtk.Box.BoxChild w70 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoMonitorsSettingsInt [this.labelFixedEdidTitle]));
		w70.Position = 2;
		w70.Expand = false;
		w70.Fill = false;
		// Container child vboxAudioVideoMonitorsSettingsInt.Gtk.Box+BoxChild
		this.tableFixedEdid = new Gtk.Table (((uint)(4)), ((uint)(4)), false);
		// Grid of 4 rows by 4 columns. Row n holds monitor n+1: label in column 0, lock check in
		// column 1, Update in column 2 and the clear button in column 3. For example, Monitor 3
		// uses row 2, with attach edges 2 to 3.
		this.tableFixedEdid.Name = "tableFixedEdid";
		this.tableFixedEdid.RowSpacing = ((uint)(6));
		this.tableFixedEdid.ColumnSpacing = ((uint)(6));
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidClearLockedMonitor1 = new Gtk.Button ();
		// The clear and Update buttons all start insensitive; nothing in Build turns them on.
		this.buttonFixedEdidClearLockedMonitor1.Sensitive = false;
		this.buttonFixedEdidClearLockedMonitor1.CanFocus = true;
		this.buttonFixedEdidClearLockedMonitor1.Name = "buttonFixedEdidClearLockedMonitor1";
		this.buttonFixedEdidClearLockedMonitor1.UseUnderline = true;
		// The clear buttons start with the text "No monitor".
		this.buttonFixedEdidClearLockedMonitor1.Label = Mono.Unix.Catalog.GetString ("No monitor");
		this.tableFixedEdid.Add (this.buttonFixedEdidClearLockedMonitor1);
		Gtk.Table.TableChild w71 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidClearLockedMonitor1]));
		// Column 3 at the default rows 0 to 1, the Monitor 1 row.
		w71.LeftAttach = ((uint)(3));
		w71.RightAttach = ((uint)(4));
		w71.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidClearLockedMonitor2 = new Gtk.Button ();
		this.buttonFixedEdidClearLockedMonitor2.Sensitive = false;
		this.buttonFixedEdidClearLockedMonitor2.CanFocus = true;
		this.buttonFixedEdidClearLockedMonitor2.Name = "buttonFixedEdidClearLockedMonitor2";
		this.buttonFixedEdidClearLockedMonitor2.UseUnderline = true;
		this.buttonFixedEdidClearLockedMonitor2.Label = Mono.Unix.Catalog.GetString ("No monitor");
		this.tableFixedEdid.Add (this.buttonFixedEdidClearLockedMonitor2);
		Gtk.Table.TableChild w72 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidClearLockedMonitor2]));
		w72.TopAttach = ((uint)(1));
		w72.BottomAttach = ((uint)(2));
		w72.LeftAttach = ((uint)(3));
		w72.RightAttach = ((uint)(4));
		w72.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidClearLockedMonitor3 = new Gtk.Button ();
		this.buttonFixedEdidClearLockedMonitor3.Sensitive = false;
		this.buttonFixedEdidClearLockedMonitor3.CanFocus = true;
		this.buttonFixedEdidClearLockedMonitor3.Name = "buttonFixedEdidClearLockedMonitor3";
		this.buttonFixedEdidClearLockedMonitor3.UseUnderline = true;
		this.buttonFixedEdidClearLockedMonitor3.Label = Mono.Unix.Catalog.GetString ("No monitor");
		this.tableFixedEdid.Add (this.buttonFixedEdidClearLockedMonitor3);
		Gtk.Table.TableChild w73 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidClearLockedMonitor3]));
		w73.TopAttach = ((uint)(2));
		w73.BottomAttach = ((uint)(3));
		w73.LeftAttach = ((uint)(3));
		w73.RightAttach = ((uint)(4));
		w73.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidClearLockedMonitor4 = new Gtk.Button ();
		this.buttonFixedEdidClearLockedMonitor4.Sensitive = false;
		this.buttonFixedEdidClearLockedMonitor4.CanFocus = true;
		this.buttonFixedEdidClearLockedMonitor4.Name = "buttonFixedEdidClearLockedMonitor4";
		this.buttonFixedEdidClearLockedMonitor4.UseUnderline = true;
		this.buttonFixedEdidClearLockedMonitor4.Label = Mono.Unix.Catalog.GetString ("No monitor");
		this.tableFixedEdid.Add (this.buttonFixedEdidClearLockedMonitor4);
		Gtk.Table.TableChild w74 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidClearLockedMonitor4]));
		w74.TopAttach = ((uint)(3));
		w74.BottomAttach = ((uint)(4));
		w74.LeftAttach = ((uint)(3));
		w74.RightAttach = ((uint)(4));
		w74.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidUpdateLockedMonitor1 = new Gtk.Button ();
		this.buttonFixedEdidUpdateLockedMonitor1.Sensitive = false;
		this.buttonFixedEdidUpdateLockedMonitor1.CanFocus = true;
		this.buttonFixedEdidUpdateLockedMonitor1.Name = "buttonFixedEdidUpdateLockedMonitor1";
		this.buttonFixedEdidUpdateLockedMonitor1.UseUnderline = true;
		// Update buttons go in column 2; like the clear buttons they keep default XOptions of
		// Expand plus Fill, so columns 2 and 3 share spare width.
		this.buttonFixedEdidUpdateLockedMonitor1.Label = Mono.Unix.Catalog.GetString ("Update");
		this.tableFixedEdid.Add (this.buttonFixedEdidUpdateLockedMonitor1);
		Gtk.Table.TableChild w75 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidUpdateLockedMonitor1]));
		w75.LeftAttach = ((uint)(2));
		w75.RightAttach = ((uint)(3));
		w75.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidUpdateLockedMonitor2 = new Gtk.Button ();
		this.buttonFixedEdidUpdateLockedMonitor2.Sensitive = false;
		this.buttonFixedEdidUpdateLockedMonitor2.CanFocus = true;
		this.buttonFixedEdidUpdateLockedMonitor2.Name = "buttonFixedEdidUpdateLockedMonitor2";
		this.buttonFixedEdidUpdateLockedMonitor2.UseUnderline = true;
		this.buttonFixedEdidUpdateLockedMonitor2.Label = Mono.Unix.Catalog.GetString ("Update");
		this.tableFixedEdid.Add (this.buttonFixedEdidUpdateLockedMonitor2);
		Gtk.Table.TableChild w76 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidUpdateLockedMonitor2]));
		w76.TopAttach = ((uint)(1));
		w76.BottomAttach = ((uint)(2));
		w76.LeftAttach = ((uint)(2));
		w76.RightAttach = ((uint)(3));
		w76.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidUpdateLockedMonitor3 = new Gtk.Button ();
		this.buttonFixedEdidUpdateLockedMonitor3.Sensitive = false;
		this.buttonFixedEdidUpdateLockedMonitor3.CanFocus = true;
		this.buttonFixedEdidUpdateLockedMonitor3.Name = "buttonFixedEdidUpdateLockedMonitor3";
		this.buttonFixedEdidUpdateLockedMonitor3.UseUnderline = true;
		this.buttonFixedEdidUpdateLockedMonitor3.Label = Mono.Unix.Catalog.GetString ("Update");
		this.tableFixedEdid.Add (this.buttonFixedEdidUpdateLockedMonitor3);
		Gtk.Table.TableChild w77 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidUpdateLockedMonitor3]));
		w77.TopAttach = ((uint)(2));
		w77.BottomAttach = ((uint)(3));
		w77.LeftAttach = ((uint)(2));
		w77.RightAttach = ((uint)(3));
		w77.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.buttonFixedEdidUpdateLockedMonitor4 = new Gtk.Button ();
		this.buttonFixedEdidUpdateLockedMonitor4.Sensitive = false;
		this.buttonFixedEdidUpdateLockedMonitor4.CanFocus = true;
		this.buttonFixedEdidUpdateLockedMonitor4.Name = "buttonFixedEdidUpdateLockedMonitor4";
		this.buttonFixedEdidUpdateLockedMonitor4.UseUnderline = true;
		this.buttonFixedEdidUpdateLockedMonitor4.Label = Mono.Unix.Catalog.GetString ("Update");
		this.tableFixedEdid.Add (this.buttonFixedEdidUpdateLockedMonitor4);
		Gtk.Table.TableChild w78 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.buttonFixedEdidUpdateLockedMonitor4]));
		w78.TopAttach = ((uint)(3));
		w78.BottomAttach = ((uint)(4));
		w78.LeftAttach = ((uint)(2));
		w78.RightAttach = ((uint)(3));
		w78.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.checkButtonFixedEdidLockMonitor1 = new Gtk.CheckButton ();
		this.checkButtonFixedEdidLockMonitor1.CanFocus = true;
		this.checkButtonFixedEdidLockMonitor1.Name = "checkButtonFixedEdidLockMonitor1";
		this.checkButtonFixedEdidLockMonitor1.Label = Mono.Unix.Catalog.GetString ("Use fixed EDID");
		this.checkButtonFixedEdidLockMonitor1.DrawIndicator = true;
		this.checkButtonFixedEdidLockMonitor1.UseUnderline = true;
		this.tableFixedEdid.Add (this.checkButtonFixedEdidLockMonitor1);
		Gtk.Table.TableChild w79 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.checkButtonFixedEdidLockMonitor1]));
		w79.LeftAttach = ((uint)(1));
		w79.RightAttach = ((uint)(2));
		// XOptions and YOptions of 0 mean neither expand nor fill, so the check keeps its natural
		// size, centered in its cell.
		w79.XOptions = 0;
		w79.YOptions = 0;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.checkButtonFixedEdidLockMonitor2 = new Gtk.CheckButton ();
		this.checkButtonFixedEdidLockMonitor2.CanFocus = true;
		this.checkButtonFixedEdidLockMonitor2.Name = "checkButtonFixedEdidLockMonitor2";
		this.checkButtonFixedEdidLockMonitor2.Label = Mono.Unix.Catalog.GetString ("Use fixed EDID");
		this.checkButtonFixedEdidLockMonitor2.DrawIndicator = true;
		this.checkButtonFixedEdidLockMonitor2.UseUnderline = true;
		this.tableFixedEdid.Add (this.checkButtonFixedEdidLockMonitor2);
		Gtk.Table.TableChild w80 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.checkButtonFixedEdidLockMonitor2]));
		w80.TopAttach = ((uint)(1));
		w80.BottomAttach = ((uint)(2));
		w80.LeftAttach = ((uint)(1));
		w80.RightAttach = ((uint)(2));
		w80.XOptions = 0;
		w80.YOptions = 0;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.checkButtonFixedEdidLockMonitor3 = new Gtk.CheckButton ();
		this.checkButtonFixedEdidLockMonitor3.CanFocus = true;
		this.checkButtonFixedEdidLockMonitor3.Name = "checkButtonFixedEdidLockMonitor3";
		this.checkButtonFixedEdidLockMonitor3.Label = Mono.Unix.Catalog.GetString ("Use fixed EDID");
		this.checkButtonFixedEdidLockMonitor3.DrawIndicator = true;
		this.checkButtonFixedEdidLockMonitor3.UseUnderline = true;
		this.tableFixedEdid.Add (this.checkButtonFixedEdidLockMonitor3);
		Gtk.Table.TableChild w81 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.checkButtonFixedEdidLockMonitor3]));
		w81.TopAttach = ((uint)(2));
		w81.BottomAttach = ((uint)(3));
		w81.LeftAttach = ((uint)(1));
		w81.RightAttach = ((uint)(2));
		w81.XOptions = 0;
		w81.YOptions = 0;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.checkButtonFixedEdidLockMonitor4 = new Gtk.CheckButton ();
		this.checkButtonFixedEdidLockMonitor4.CanFocus = true;
		this.checkButtonFixedEdidLockMonitor4.Name = "checkButtonFixedEdidLockMonitor4";
		this.checkButtonFixedEdidLockMonitor4.Label = Mono.Unix.Catalog.GetString ("Use fixed EDID");
		this.checkButtonFixedEdidLockMonitor4.DrawIndicator = true;
		this.checkButtonFixedEdidLockMonitor4.UseUnderline = true;
		this.tableFixedEdid.Add (this.checkButtonFixedEdidLockMonitor4);
		Gtk.Table.TableChild w82 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.checkButtonFixedEdidLockMonitor4]));
		w82.TopAttach = ((uint)(3));
		w82.BottomAttach = ((uint)(4));
		w82.LeftAttach = ((uint)(1));
		w82.RightAttach = ((uint)(2));
		// Only the Monitor 4 check sets Expand. Since expansion is per column, column 1 then grows
		// for every row, and the other three checks, which do not fill, sit centered in the wider
		// column.
		w82.XOptions = Gtk.AttachOptions.Expand;
		w82.YOptions = 0;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.labelFixedEdidMonitor1 = new Gtk.Label ();
		this.labelFixedEdidMonitor1.Name = "labelFixedEdidMonitor1";
		this.labelFixedEdidMonitor1.LabelProp = Mono.Unix.Catalog.GetString ("Monitor 1");
		this.tableFixedEdid.Add (this.labelFixedEdidMonitor1);
		Gtk.Table.TableChild w83 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.labelFixedEdidMonitor1]));
		// Labels fill column 0 but do not expand it, so that column stays as wide as the longest
		// "Monitor n" text.
		w83.XOptions = Gtk.AttachOptions.Fill;
		w83.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.labelFixedEdidMonitor2 = new Gtk.Label ();
		this.labelFixedEdidMonitor2.Name = "labelFixedEdidMonitor2";
		this.labelFixedEdidMonitor2.LabelProp = Mono.Unix.Catalog.GetString ("Monitor 2");
		this.tableFixedEdid.Add (this.labelFixedEdidMonitor2);
		Gtk.Table.TableChild w84 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.labelFixedEdidMonitor2]));
		w84.TopAttach = ((uint)(1));
		w84.BottomAttach = ((uint)(2));
		w84.XOptions = Gtk.AttachOptions.Fill;
		w84.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.labelFixedEdidMonitor3 = new Gtk.Label ();
		this.labelFixedEdidMonitor3.Name = "labelFixedEdidMonitor3";
		this.labelFixedEdidMonitor3.LabelProp = Mono.Unix.Catalog.GetString ("Monitor 3");
		this.tableFixedEdid.Add (this.labelFixedEdidMonitor3);
		Gtk.Table.TableChild w85 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.labelFixedEdidMonitor3]));
		w85.TopAttach = ((uint)(2));
		w85.BottomAttach = ((uint)(3));
		w85.XOptions = Gtk.AttachOptions.Fill;
		w85.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableFixedEdid.Gtk.Table+TableChild
		this.labelFixedEdidMonitor4 = new Gtk.Label ();
		this.labelFixedEdidMonitor4.Name = "labelFixedEdidMonitor4";
		this.labelFixedEdidMonitor4.LabelProp = Mono.Unix.Catalog.GetString ("Monitor 4");
		this.tableFixedEdid.Add (this.labelFixedEdidMonitor4);
		Gtk.Table.TableChild w86 = ((Gtk.Table.TableChild)(this.tableFixedEdid [this.labelFixedEdidMonitor4]));
		w86.TopAttach = ((uint)(3));
		w86.BottomAttach = ((uint)(4));
		w86.XOptions = Gtk.AttachOptions.Fill;
		w86.YOptions = Gtk.AttachOptions.Fill;
		this.vboxAudioVideoMonitorsSettingsInt.Add (this.tableFixedEdid);
		Gtk.Box.BoxChild w87 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoMonitorsSettingsInt [this.tableFixedEdid]));
		// The grid is fourth in the page column, after the two check buttons and the caption.
		w87.Position = 3;
		w87.Expand = false;
		w87.Fill = false;
		this.hboxAudioVideoMonitorsSettingsInt.Add (this.vboxAudioVideoMonitorsSettingsInt);
		Gtk.Box.BoxChild w88 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoMonitorsSettingsInt [this.vboxAudioVideoMonitorsSettingsInt]));
		w88.Position = 0;
		this.vboxAudioVideoMonitorsSettingsExt.Add (this.hboxAudioVideoMonitorsSettingsInt);
		Gtk.Box.BoxChild w89 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoMonitorsSettingsExt [this.hboxAudioVideoMonitorsSettingsInt]));
		w89.Position = 0;
		// Padding of 15 on both axes, the same indent as the other settings pages.
		w89.Padding = ((uint)(15));
		this.hboxAudioVideoMonitorsSettingsExt.Add (this.vboxAudioVideoMonitorsSettingsExt);
		Gtk.Box.BoxChild w90 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoMonitorsSettingsExt [this.vboxAudioVideoMonitorsSettingsExt]));
		w90.Position = 0;
		w90.Padding = ((uint)(15));
		this.notebookAudioVideoSettings.Add (this.hboxAudioVideoMonitorsSettingsExt);
		Gtk.Notebook.NotebookChild w91 = ((Gtk.Notebook.NotebookChild)(this.notebookAudioVideoSettings [this.hboxAudioVideoMonitorsSettingsExt]));
		// Page index 1 of the inner notebook, after "Analog volume".
		w91.Position = 1;
		this.labelAudioVideoMonitorsSettings = new Gtk.Label ();
		this.labelAudioVideoMonitorsSettings.Name = "labelAudioVideoMonitorsSettings";
		this.labelAudioVideoMonitorsSettings.LabelProp = Mono.Unix.Catalog.GetString ("Monitors");
		this.notebookAudioVideoSettings.SetTabLabel (this.hboxAudioVideoMonitorsSettingsExt, this.labelAudioVideoMonitorsSettings);
		this.labelAudioVideoMonitorsSettings.ShowAll ();
		// Container child notebookAudioVideoSettings.Gtk.Notebook+NotebookChild
		this.hboxAudioVideoAudioSourceSelectionExt = new Gtk.HBox ();
		this.hboxAudioVideoAudioSourceSelectionExt.Name = "hboxAudioVideoAudioSourceSelectionExt";
		this.hboxAudioVideoAudioSourceSelectionExt.Spacing = 6;
		// Container child hboxAudioVideoAudioSourceSelectionExt.Gtk.Box+BoxChild
		this.vboxAudioVideoAudioSourceSelectionExt = new Gtk.VBox ();
		this.vboxAudioVideoAudioSourceSelectionExt.Name = "vboxAudioVideoAudioSourceSelectionExt";
		this.vboxAudioVideoAudioSourceSelectionExt.Spacing = 6;
		// Container child vboxAudioVideoAudioSourceSelectionExt.Gtk.Box+BoxChild
		this.hboxAudioVideoAudioSourceSelectionInt = new Gtk.HBox ();
		this.hboxAudioVideoAudioSourceSelectionInt.Name = "hboxAudioVideoAudioSourceSelectionInt";
		this.hboxAudioVideoAudioSourceSelectionInt.Spacing = 6;
		// Container child hboxAudioVideoAudioSourceSelectionInt.Gtk.Box+BoxChild
		this.vboxAudioVideoAudioSourceSelectionInt = new Gtk.VBox ();
		this.vboxAudioVideoAudioSourceSelectionInt.Name = "vboxAudioVideoAudioSourceSelectionInt";
		this.vboxAudioVideoAudioSourceSelectionInt.Spacing = 6;
		// Container child vboxAudioVideoAudioSourceSelectionInt.Gtk.Box+BoxChild
		this.tableAudioVideoAudioSourceSelection = new Gtk.Table (((uint)(3)), ((uint)(2)), false);
		// Table of 3 rows by 2 columns. Row 0 is the headphone source, row 1 the line-out source
		// and row 2 the back-channel source.
		this.tableAudioVideoAudioSourceSelection.Name = "tableAudioVideoAudioSourceSelection";
		this.tableAudioVideoAudioSourceSelection.RowSpacing = ((uint)(6));
		this.tableAudioVideoAudioSourceSelection.ColumnSpacing = ((uint)(6));
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.comboboxBackChannelAudioSource = Gtk.ComboBox.NewText ();
		// NewText builds a combo that holds plain strings; none are appended here, so all three
		// combos start empty with nothing selected.
		this.comboboxBackChannelAudioSource.Name = "comboboxBackChannelAudioSource";
		this.tableAudioVideoAudioSourceSelection.Add (this.comboboxBackChannelAudioSource);
		Gtk.Table.TableChild w92 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.comboboxBackChannelAudioSource]));
		w92.TopAttach = ((uint)(2));
		w92.BottomAttach = ((uint)(3));
		w92.LeftAttach = ((uint)(1));
		w92.RightAttach = ((uint)(2));
		w92.XOptions = Gtk.AttachOptions.Fill;
		w92.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.comboboxRxHeadphoneAudioSource = Gtk.ComboBox.NewText ();
		this.comboboxRxHeadphoneAudioSource.Name = "comboboxRxHeadphoneAudioSource";
		this.tableAudioVideoAudioSourceSelection.Add (this.comboboxRxHeadphoneAudioSource);
		Gtk.Table.TableChild w93 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.comboboxRxHeadphoneAudioSource]));
		w93.LeftAttach = ((uint)(1));
		w93.RightAttach = ((uint)(2));
		w93.XOptions = Gtk.AttachOptions.Fill;
		w93.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.comboboxRxLineOutAudioSource = Gtk.ComboBox.NewText ();
		this.comboboxRxLineOutAudioSource.Name = "comboboxRxLineOutAudioSource";
		this.tableAudioVideoAudioSourceSelection.Add (this.comboboxRxLineOutAudioSource);
		Gtk.Table.TableChild w94 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.comboboxRxLineOutAudioSource]));
		w94.TopAttach = ((uint)(1));
		w94.BottomAttach = ((uint)(2));
		w94.LeftAttach = ((uint)(1));
		w94.RightAttach = ((uint)(2));
		w94.XOptions = Gtk.AttachOptions.Fill;
		w94.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.labelBackChannelAudioSource = new Gtk.Label ();
		this.labelBackChannelAudioSource.Name = "labelBackChannelAudioSource";
		// Right-aligned captions line up against the combos in column 1.
		this.labelBackChannelAudioSource.Xalign = 1F;
		this.labelBackChannelAudioSource.LabelProp = Mono.Unix.Catalog.GetString ("Microphone or Line In audio (from receiver)");
		this.tableAudioVideoAudioSourceSelection.Add (this.labelBackChannelAudioSource);
		Gtk.Table.TableChild w95 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.labelBackChannelAudioSource]));
		w95.TopAttach = ((uint)(2));
		w95.BottomAttach = ((uint)(3));
		w95.XOptions = Gtk.AttachOptions.Fill;
		w95.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.labelHeadphoneAudioSource = new Gtk.Label ();
		this.labelHeadphoneAudioSource.Name = "labelHeadphoneAudioSource";
		this.labelHeadphoneAudioSource.Xalign = 1F;
		// No attach values are set, so the headphone caption sits in the default cell at row 0,
		// column 0.
		this.labelHeadphoneAudioSource.LabelProp = Mono.Unix.Catalog.GetString ("Headphone audio source (from transmitter)");
		this.tableAudioVideoAudioSourceSelection.Add (this.labelHeadphoneAudioSource);
		Gtk.Table.TableChild w96 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.labelHeadphoneAudioSource]));
		w96.XOptions = Gtk.AttachOptions.Fill;
		w96.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableAudioVideoAudioSourceSelection.Gtk.Table+TableChild
		this.labelLineOutAudioSource = new Gtk.Label ();
		this.labelLineOutAudioSource.Name = "labelLineOutAudioSource";
		this.labelLineOutAudioSource.Xalign = 1F;
		this.labelLineOutAudioSource.LabelProp = Mono.Unix.Catalog.GetString ("Line Out audio source (from transmitter)");
		this.tableAudioVideoAudioSourceSelection.Add (this.labelLineOutAudioSource);
		Gtk.Table.TableChild w97 = ((Gtk.Table.TableChild)(this.tableAudioVideoAudioSourceSelection [this.labelLineOutAudioSource]));
		w97.TopAttach = ((uint)(1));
		w97.BottomAttach = ((uint)(2));
		w97.XOptions = Gtk.AttachOptions.Fill;
		w97.YOptions = Gtk.AttachOptions.Fill;
		this.vboxAudioVideoAudioSourceSelectionInt.Add (this.tableAudioVideoAudioSourceSelection);
		Gtk.Box.BoxChild w98 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoAudioSourceSelectionInt [this.tableAudioVideoAudioSourceSelection]));
		w98.Position = 0;
		this.hboxAudioVideoAudioSourceSelectionInt.Add (this.vboxAudioVideoAudioSourceSelectionInt);
		Gtk.Box.BoxChild w99 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoAudioSourceSelectionInt [this.vboxAudioVideoAudioSourceSelectionInt]));
		w99.Position = 0;
		this.vboxAudioVideoAudioSourceSelectionExt.Add (this.hboxAudioVideoAudioSourceSelectionInt);
		Gtk.Box.BoxChild w100 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoAudioSourceSelectionExt [this.hboxAudioVideoAudioSourceSelectionInt]));
		w100.Position = 0;
		// Neither this box nor its parent expands, so the grid keeps its natural size in the
		// page's top-left corner, indented by 15 pixels on each axis.
		w100.Expand = false;
		w100.Fill = false;
		w100.Padding = ((uint)(15));
		this.hboxAudioVideoAudioSourceSelectionExt.Add (this.vboxAudioVideoAudioSourceSelectionExt);
		Gtk.Box.BoxChild w101 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoAudioSourceSelectionExt [this.vboxAudioVideoAudioSourceSelectionExt]));
		w101.Position = 0;
		w101.Expand = false;
		w101.Fill = false;
		w101.Padding = ((uint)(15));
		this.notebookAudioVideoSettings.Add (this.hboxAudioVideoAudioSourceSelectionExt);
		Gtk.Notebook.NotebookChild w102 = ((Gtk.Notebook.NotebookChild)(this.notebookAudioVideoSettings [this.hboxAudioVideoAudioSourceSelectionExt]));
		// Page index 2 of the inner notebook.
		w102.Position = 2;
		this.labelAudioVideoAudioSourceSelectionSettings = new Gtk.Label ();
		this.labelAudioVideoAudioSourceSelectionSettings.Name = "labelAudioVideoAudioSourceSelectionSettings";
		this.labelAudioVideoAudioSourceSelectionSettings.LabelProp = Mono.Unix.Catalog.GetString ("Audio source selection");
		this.notebookAudioVideoSettings.SetTabLabel (this.hboxAudioVideoAudioSourceSelectionExt, this.labelAudioVideoAudioSourceSelectionSettings);
		this.labelAudioVideoAudioSourceSelectionSettings.ShowAll ();
		// Container child notebookAudioVideoSettings.Gtk.Notebook+NotebookChild
		this.vboxAudioVideoOtherSettings = new Gtk.VBox ();
		this.vboxAudioVideoOtherSettings.Name = "vboxAudioVideoOtherSettings";
		this.vboxAudioVideoOtherSettings.Spacing = 6;
		// Container child vboxAudioVideoOtherSettings.Gtk.Box+BoxChild
		this.hboxAudioVideoOtherSettingsButtons = new Gtk.HBox ();
		this.hboxAudioVideoOtherSettingsButtons.Name = "hboxAudioVideoOtherSettingsButtons";
		this.hboxAudioVideoOtherSettingsButtons.Spacing = 6;
		// Container child hboxAudioVideoOtherSettingsButtons.Gtk.Box+BoxChild
		this.disableAudioButton = new Gtk.Button ();
		this.disableAudioButton.Name = "disableAudioButton";
		this.disableAudioButton.Label = Mono.Unix.Catalog.GetString ("Disable audio");
		this.hboxAudioVideoOtherSettingsButtons.Add (this.disableAudioButton);
		Gtk.Box.BoxChild w103 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoOtherSettingsButtons [this.disableAudioButton]));
		w103.Position = 0;
		w103.Expand = false;
		w103.Fill = false;
		// 15 pixels on both sides of each button and of the warning label, spacing the three items
		// apart along the row.
		w103.Padding = ((uint)(15));
		// Container child hboxAudioVideoOtherSettingsButtons.Gtk.Box+BoxChild
		this.enableAudioButton = new Gtk.Button ();
		this.enableAudioButton.Name = "enableAudioButton";
		this.enableAudioButton.Label = Mono.Unix.Catalog.GetString ("Enable audio");
		this.hboxAudioVideoOtherSettingsButtons.Add (this.enableAudioButton);
		Gtk.Box.BoxChild w104 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoOtherSettingsButtons [this.enableAudioButton]));
		w104.Position = 1;
		w104.Expand = false;
		w104.Fill = false;
		w104.Padding = ((uint)(15));
		// Container child hboxAudioVideoOtherSettingsButtons.Gtk.Box+BoxChild
		this.labelAudioVideoDisableAudioWarning = new Gtk.Label ();
		this.labelAudioVideoDisableAudioWarning.Name = "labelAudioVideoDisableAudioWarning";
		this.labelAudioVideoDisableAudioWarning.LabelProp = Mono.Unix.Catalog.GetString ("Device will reboot if audio is enabled or disabled.");
		this.hboxAudioVideoOtherSettingsButtons.Add (this.labelAudioVideoDisableAudioWarning);
		Gtk.Box.BoxChild w105 = ((Gtk.Box.BoxChild)(this.hboxAudioVideoOtherSettingsButtons [this.labelAudioVideoDisableAudioWarning]));
		w105.Position = 2;
		w105.Expand = false;
		w105.Fill = false;
		w105.Padding = ((uint)(15));
		this.vboxAudioVideoOtherSettings.Add (this.hboxAudioVideoOtherSettingsButtons);
		Gtk.Box.BoxChild w106 = ((Gtk.Box.BoxChild)(this.vboxAudioVideoOtherSettings [this.hboxAudioVideoOtherSettingsButtons]));
		w106.Position = 0;
		w106.Expand = false;
		w106.Fill = false;
		w106.Padding = ((uint)(15));
		this.notebookAudioVideoSettings.Add (this.vboxAudioVideoOtherSettings);
		Gtk.Notebook.NotebookChild w107 = ((Gtk.Notebook.NotebookChild)(this.notebookAudioVideoSettings [this.vboxAudioVideoOtherSettings]));
		// Page index 3, the last page of the inner notebook.
		w107.Position = 3;
		this.labelAudioVideoOthersSettings = new Gtk.Label ();
		this.labelAudioVideoOthersSettings.Name = "labelAudioVideoOthersSettings";
		this.labelAudioVideoOthersSettings.LabelProp = Mono.Unix.Catalog.GetString ("Other");
		this.notebookAudioVideoSettings.SetTabLabel (this.vboxAudioVideoOtherSettings, this.labelAudioVideoOthersSettings);
		this.labelAudioVideoOthersSettings.ShowAll ();
		this.notebookSettings.Add (this.notebookAudioVideoSettings);
		Gtk.Notebook.NotebookChild w108 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.notebookAudioVideoSettings]));
		// TabFill false keeps the Audio/Video tab at its natural size instead of stretching it
		// across its share of the tab strip.
		w108.TabFill = false;
		this.labelAudioVideoSettings = new Gtk.Label ();
		this.labelAudioVideoSettings.Name = "labelAudioVideoSettings";
		this.labelAudioVideoSettings.LabelProp = Mono.Unix.Catalog.GetString ("Audio/Video");
		// Outer page 0 is the whole inner notebook, so choosing "Audio/Video" shows the four inner
		// tabs.
		this.notebookSettings.SetTabLabel (this.notebookAudioVideoSettings, this.labelAudioVideoSettings);
		this.labelAudioVideoSettings.ShowAll ();
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.vboxEDIDManagementSettingsExt = new Gtk.VBox ();
		this.vboxEDIDManagementSettingsExt.Name = "vboxEDIDManagementSettingsExt";
		this.vboxEDIDManagementSettingsExt.Spacing = 6;
		// Container child vboxEDIDManagementSettingsExt.Gtk.Box+BoxChild
		this.hboxEDIDManagementSettingsExt = new Gtk.HBox ();
		this.hboxEDIDManagementSettingsExt.Name = "hboxEDIDManagementSettingsExt";
		this.hboxEDIDManagementSettingsExt.Spacing = 6;
		// Container child hboxEDIDManagementSettingsExt.Gtk.Box+BoxChild
		this.vboxEDIDManagementSettingsInt = new Gtk.VBox ();
		this.vboxEDIDManagementSettingsInt.Name = "vboxEDIDManagementSettingsInt";
		this.vboxEDIDManagementSettingsInt.Spacing = 6;
		// Container child vboxEDIDManagementSettingsInt.Gtk.Box+BoxChild
		this.labelEDIDSource = new Gtk.Label ();
		this.labelEDIDSource.Name = "labelEDIDSource";
		this.labelEDIDSource.Xpad = 8;
		// 8 pixels of horizontal and 5 pixels of vertical padding around the left-aligned caption.
		this.labelEDIDSource.Ypad = 5;
		this.labelEDIDSource.Xalign = 0F;
		this.labelEDIDSource.LabelProp = Mono.Unix.Catalog.GetString ("EDID source");
		this.vboxEDIDManagementSettingsInt.Add (this.labelEDIDSource);
		Gtk.Box.BoxChild w109 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsInt [this.labelEDIDSource]));
		w109.Position = 0;
		w109.Expand = false;
		w109.Fill = false;
		// Container child vboxEDIDManagementSettingsInt.Gtk.Box+BoxChild
		this.radiobuttonEDIDTx = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Transmitter"));
		this.radiobuttonEDIDTx.CanFocus = true;
		this.radiobuttonEDIDTx.Name = "radiobuttonEDIDTx";
		// Starts selected; it is set before any handler is connected, so this produces no event.
		this.radiobuttonEDIDTx.Active = true;
		this.radiobuttonEDIDTx.DrawIndicator = true;
		this.radiobuttonEDIDTx.UseUnderline = true;
		this.radiobuttonEDIDTx.Xalign = 0F;
		// 4-pixel border around each radio button, spacing the four choices apart.
		this.radiobuttonEDIDTx.BorderWidth = ((uint)(4));
		// An empty list, a null pointer, puts this button in a new group of its own. The other
		// three copy its Group, so all four share one group and only one can be active.
		this.radiobuttonEDIDTx.Group = new GLib.SList (System.IntPtr.Zero);
		this.vboxEDIDManagementSettingsInt.Add (this.radiobuttonEDIDTx);
		Gtk.Box.BoxChild w110 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsInt [this.radiobuttonEDIDTx]));
		w110.Position = 1;
		w110.Expand = false;
		w110.Fill = false;
		// Container child vboxEDIDManagementSettingsInt.Gtk.Box+BoxChild
		this.radiobuttonEDIDMonitor = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("Monitors attached to receiver"));
		this.radiobuttonEDIDMonitor.CanFocus = true;
		this.radiobuttonEDIDMonitor.Name = "radiobuttonEDIDMonitor";
		this.radiobuttonEDIDMonitor.DrawIndicator = true;
		this.radiobuttonEDIDMonitor.UseUnderline = true;
		this.radiobuttonEDIDMonitor.Xalign = 0F;
		this.radiobuttonEDIDMonitor.BorderWidth = ((uint)(4));
		// Joins the group created by the transmitter button.
		this.radiobuttonEDIDMonitor.Group = this.radiobuttonEDIDTx.Group;
		this.vboxEDIDManagementSettingsInt.Add (this.radiobuttonEDIDMonitor);
		Gtk.Box.BoxChild w111 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsInt [this.radiobuttonEDIDMonitor]));
		w111.Position = 2;
		w111.Expand = false;
		w111.Fill = false;
		// Container child vboxEDIDManagementSettingsInt.Gtk.Box+BoxChild
		this.radiobuttonEDIDFile = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("File ..."));
		this.radiobuttonEDIDFile.CanFocus = true;
		this.radiobuttonEDIDFile.Name = "radiobuttonEDIDFile";
		this.radiobuttonEDIDFile.DrawIndicator = true;
		this.radiobuttonEDIDFile.UseUnderline = true;
		this.radiobuttonEDIDFile.Xalign = 0F;
		this.radiobuttonEDIDFile.BorderWidth = ((uint)(4));
		this.radiobuttonEDIDFile.Group = this.radiobuttonEDIDTx.Group;
		this.vboxEDIDManagementSettingsInt.Add (this.radiobuttonEDIDFile);
		Gtk.Box.BoxChild w112 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsInt [this.radiobuttonEDIDFile]));
		w112.Position = 3;
		w112.Expand = false;
		w112.Fill = false;
		// Container child vboxEDIDManagementSettingsInt.Gtk.Box+BoxChild
		this.radiobuttonEDIDList = new Gtk.RadioButton (Mono.Unix.Catalog.GetString ("List ..."));
		this.radiobuttonEDIDList.CanFocus = true;
		this.radiobuttonEDIDList.Name = "radiobuttonEDIDList";
		this.radiobuttonEDIDList.DrawIndicator = true;
		this.radiobuttonEDIDList.UseUnderline = true;
		this.radiobuttonEDIDList.Xalign = 0F;
		this.radiobuttonEDIDList.BorderWidth = ((uint)(4));
		this.radiobuttonEDIDList.Group = this.radiobuttonEDIDTx.Group;
		this.vboxEDIDManagementSettingsInt.Add (this.radiobuttonEDIDList);
		Gtk.Box.BoxChild w113 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsInt [this.radiobuttonEDIDList]));
		w113.Position = 4;
		w113.Expand = false;
		w113.Fill = false;
		this.hboxEDIDManagementSettingsExt.Add (this.vboxEDIDManagementSettingsInt);
		Gtk.Box.BoxChild w114 = ((Gtk.Box.BoxChild)(this.hboxEDIDManagementSettingsExt [this.vboxEDIDManagementSettingsInt]));
		w114.Position = 0;
		w114.Expand = false;
		w114.Fill = false;
		this.vboxEDIDManagementSettingsExt.Add (this.hboxEDIDManagementSettingsExt);
		Gtk.Box.BoxChild w115 = ((Gtk.Box.BoxChild)(this.vboxEDIDManagementSettingsExt [this.hboxEDIDManagementSettingsExt]));
		w115.Position = 0;
		w115.Expand = false;
		w115.Fill = false;
		this.notebookSettings.Add (this.vboxEDIDManagementSettingsExt);
		Gtk.Notebook.NotebookChild w116 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.vboxEDIDManagementSettingsExt]));
		// Outer page index 1, after Audio/Video.
		w116.Position = 1;
		this.labelEDIDManagementSettings = new Gtk.Label ();
		this.labelEDIDManagementSettings.Name = "labelEDIDManagementSettings";
		this.labelEDIDManagementSettings.LabelProp = Mono.Unix.Catalog.GetString ("EDID management");
		this.notebookSettings.SetTabLabel (this.vboxEDIDManagementSettingsExt, this.labelEDIDManagementSettings);
		this.labelEDIDManagementSettings.ShowAll ();
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.vboxSecurity = new Gtk.VBox ();
		this.vboxSecurity.Name = "vboxSecurity";
		this.vboxSecurity.Spacing = 6;
		// The empty security box is added directly as page 2, with no padding boxes around it.
		this.notebookSettings.Add (this.vboxSecurity);
		Gtk.Notebook.NotebookChild w117 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.vboxSecurity]));
		w117.Position = 2;
		this.labelSecuritySettings = new Gtk.Label ();
		this.labelSecuritySettings.Name = "labelSecuritySettings";
		this.labelSecuritySettings.LabelProp = Mono.Unix.Catalog.GetString ("Security");
		this.notebookSettings.SetTabLabel (this.vboxSecurity, this.labelSecuritySettings);
		this.labelSecuritySettings.ShowAll ();
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.hboxRS232SettingsExt = new Gtk.HBox ();
		this.hboxRS232SettingsExt.Name = "hboxRS232SettingsExt";
		this.hboxRS232SettingsExt.Spacing = 6;
		// Container child hboxRS232SettingsExt.Gtk.Box+BoxChild
		this.vboxRS232SettingsExt = new Gtk.VBox ();
		this.vboxRS232SettingsExt.Name = "vboxRS232SettingsExt";
		this.vboxRS232SettingsExt.Spacing = 6;
		// Container child vboxRS232SettingsExt.Gtk.Box+BoxChild
		this.hboxRS232SettingsInt = new Gtk.HBox ();
		this.hboxRS232SettingsInt.Name = "hboxRS232SettingsInt";
		this.hboxRS232SettingsInt.Spacing = 6;
		// Container child hboxRS232SettingsInt.Gtk.Box+BoxChild
		this.vboxRS232SettingsInt = new Gtk.VBox ();
		this.vboxRS232SettingsInt.Name = "vboxRS232SettingsInt";
		this.vboxRS232SettingsInt.Spacing = 6;
		// Container child vboxRS232SettingsInt.Gtk.Box+BoxChild
		this.buttonEditRs232Settings = new Gtk.Button ();
		this.buttonEditRs232Settings.Name = "buttonEditRs232Settings";
		// Button above the RS232 read-out; it gets no handler in Build.
		this.buttonEditRs232Settings.Label = Mono.Unix.Catalog.GetString ("Edit RS232 settings");
		this.vboxRS232SettingsInt.Add (this.buttonEditRs232Settings);
		Gtk.Box.BoxChild w118 = ((Gtk.Box.BoxChild)(this.vboxRS232SettingsInt [this.buttonEditRs232Settings]));
		w118.Position = 0;
		w118.Expand = false;
		w118.Fill = false;
		// Container child vboxRS232SettingsInt.Gtk.Box+BoxChild
		this.tableRS232Settings = new Gtk.Table (((uint)(6)), ((uint)(2)), false);
		// Rows are State (0), Baud rate (1), Data bits (2), Parity (3), Stop bits (4) and Flow
		// control (5), with the caption in column 0 and the value in column 1.
		this.tableRS232Settings.Name = "tableRS232Settings";
		this.tableRS232Settings.RowSpacing = ((uint)(6));
		this.tableRS232Settings.ColumnSpacing = ((uint)(6));
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232BaudRate = new Gtk.Label ();
		this.labelRs232BaudRate.Name = "labelRs232BaudRate";
		this.labelRs232BaudRate.Xalign = 1F;
		this.labelRs232BaudRate.LabelProp = Mono.Unix.Catalog.GetString ("Baud rate: ");
		this.tableRS232Settings.Add (this.labelRs232BaudRate);
		Gtk.Table.TableChild w119 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232BaudRate]));
		w119.TopAttach = ((uint)(1));
		w119.BottomAttach = ((uint)(2));
		w119.XOptions = Gtk.AttachOptions.Fill;
		w119.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232BaudRateValue = new Gtk.Label ();
		this.labelRs232BaudRateValue.Name = "labelRs232BaudRateValue";
		// Value labels start with no text and are left-aligned so they read on from the
		// right-aligned captions.
		this.labelRs232BaudRateValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232BaudRateValue);
		Gtk.Table.TableChild w120 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232BaudRateValue]));
		w120.TopAttach = ((uint)(1));
		w120.BottomAttach = ((uint)(2));
		w120.LeftAttach = ((uint)(1));
		w120.RightAttach = ((uint)(2));
		w120.XOptions = Gtk.AttachOptions.Fill;
		w120.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232DataBits = new Gtk.Label ();
		this.labelRs232DataBits.Name = "labelRs232DataBits";
		this.labelRs232DataBits.Xalign = 1F;
		this.labelRs232DataBits.LabelProp = Mono.Unix.Catalog.GetString ("Data bits: ");
		this.tableRS232Settings.Add (this.labelRs232DataBits);
		Gtk.Table.TableChild w121 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232DataBits]));
		w121.TopAttach = ((uint)(2));
		w121.BottomAttach = ((uint)(3));
		w121.XOptions = Gtk.AttachOptions.Fill;
		w121.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232DataBitsValue = new Gtk.Label ();
		this.labelRs232DataBitsValue.Name = "labelRs232DataBitsValue";
		this.labelRs232DataBitsValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232DataBitsValue);
		Gtk.Table.TableChild w122 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232DataBitsValue]));
		w122.TopAttach = ((uint)(2));
		w122.BottomAttach = ((uint)(3));
		w122.LeftAttach = ((uint)(1));
		w122.RightAttach = ((uint)(2));
		w122.XOptions = Gtk.AttachOptions.Fill;
		w122.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232FlowControl = new Gtk.Label ();
		this.labelRs232FlowControl.Name = "labelRs232FlowControl";
		this.labelRs232FlowControl.Xalign = 1F;
		this.labelRs232FlowControl.LabelProp = Mono.Unix.Catalog.GetString ("Flow control: ");
		this.tableRS232Settings.Add (this.labelRs232FlowControl);
		Gtk.Table.TableChild w123 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232FlowControl]));
		w123.TopAttach = ((uint)(5));
		w123.BottomAttach = ((uint)(6));
		w123.XOptions = Gtk.AttachOptions.Fill;
		w123.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232FlowControlValue = new Gtk.Label ();
		this.labelRs232FlowControlValue.Name = "labelRs232FlowControlValue";
		this.labelRs232FlowControlValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232FlowControlValue);
		Gtk.Table.TableChild w124 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232FlowControlValue]));
		w124.TopAttach = ((uint)(5));
		w124.BottomAttach = ((uint)(6));
		w124.LeftAttach = ((uint)(1));
		w124.RightAttach = ((uint)(2));
		w124.XOptions = Gtk.AttachOptions.Fill;
		w124.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232Parity = new Gtk.Label ();
		this.labelRs232Parity.Name = "labelRs232Parity";
		this.labelRs232Parity.Xalign = 1F;
		this.labelRs232Parity.LabelProp = Mono.Unix.Catalog.GetString ("Parity: ");
		this.tableRS232Settings.Add (this.labelRs232Parity);
		Gtk.Table.TableChild w125 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232Parity]));
		w125.TopAttach = ((uint)(3));
		w125.BottomAttach = ((uint)(4));
		w125.XOptions = Gtk.AttachOptions.Fill;
		w125.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232ParityValue = new Gtk.Label ();
		this.labelRs232ParityValue.Name = "labelRs232ParityValue";
		this.labelRs232ParityValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232ParityValue);
		Gtk.Table.TableChild w126 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232ParityValue]));
		w126.TopAttach = ((uint)(3));
		w126.BottomAttach = ((uint)(4));
		w126.LeftAttach = ((uint)(1));
		w126.RightAttach = ((uint)(2));
		w126.XOptions = Gtk.AttachOptions.Fill;
		w126.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232State = new Gtk.Label ();
		this.labelRs232State.Name = "labelRs232State";
		this.labelRs232State.Xalign = 1F;
		this.labelRs232State.LabelProp = Mono.Unix.Catalog.GetString ("State: ");
		this.tableRS232Settings.Add (this.labelRs232State);
		Gtk.Table.TableChild w127 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232State]));
		// The State row sets no attach values, so it uses row 0; YPadding 10 adds 10 pixels above
		// and below it, setting it apart from the serial parameters.
		w127.YPadding = ((uint)(10));
		w127.XOptions = Gtk.AttachOptions.Fill;
		w127.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232StateValue = new Gtk.Label ();
		this.labelRs232StateValue.Name = "labelRs232StateValue";
		this.labelRs232StateValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232StateValue);
		Gtk.Table.TableChild w128 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232StateValue]));
		w128.LeftAttach = ((uint)(1));
		w128.RightAttach = ((uint)(2));
		w128.YPadding = ((uint)(10));
		w128.XOptions = Gtk.AttachOptions.Fill;
		w128.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232StopBits = new Gtk.Label ();
		this.labelRs232StopBits.Name = "labelRs232StopBits";
		this.labelRs232StopBits.Xalign = 1F;
		this.labelRs232StopBits.LabelProp = Mono.Unix.Catalog.GetString ("Stop bits: ");
		this.tableRS232Settings.Add (this.labelRs232StopBits);
		Gtk.Table.TableChild w129 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232StopBits]));
		w129.TopAttach = ((uint)(4));
		w129.BottomAttach = ((uint)(5));
		w129.XOptions = Gtk.AttachOptions.Fill;
		w129.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableRS232Settings.Gtk.Table+TableChild
		this.labelRs232StopBitsValue = new Gtk.Label ();
		this.labelRs232StopBitsValue.Name = "labelRs232StopBitsValue";
		this.labelRs232StopBitsValue.Xalign = 0F;
		this.tableRS232Settings.Add (this.labelRs232StopBitsValue);
		Gtk.Table.TableChild w130 = ((Gtk.Table.TableChild)(this.tableRS232Settings [this.labelRs232StopBitsValue]));
		w130.TopAttach = ((uint)(4));
		w130.BottomAttach = ((uint)(5));
		w130.LeftAttach = ((uint)(1));
		w130.RightAttach = ((uint)(2));
		w130.XOptions = Gtk.AttachOptions.Fill;
		w130.YOptions = Gtk.AttachOptions.Fill;
		this.vboxRS232SettingsInt.Add (this.tableRS232Settings);
		Gtk.Box.BoxChild w131 = ((Gtk.Box.BoxChild)(this.vboxRS232SettingsInt [this.tableRS232Settings]));
		// The read-out table sits under the edit button and keeps default Expand and Fill in the
		// column.
		w131.Position = 1;
		this.hboxRS232SettingsInt.Add (this.vboxRS232SettingsInt);
		Gtk.Box.BoxChild w132 = ((Gtk.Box.BoxChild)(this.hboxRS232SettingsInt [this.vboxRS232SettingsInt]));
		w132.Position = 0;
		w132.Expand = false;
		w132.Fill = false;
		this.vboxRS232SettingsExt.Add (this.hboxRS232SettingsInt);
		Gtk.Box.BoxChild w133 = ((Gtk.Box.BoxChild)(this.vboxRS232SettingsExt [this.hboxRS232SettingsInt]));
		w133.Position = 0;
		w133.Padding = ((uint)(15));
		this.hboxRS232SettingsExt.Add (this.vboxRS232SettingsExt);
		Gtk.Box.BoxChild w134 = ((Gtk.Box.BoxChild)(this.hboxRS232SettingsExt [this.vboxRS232SettingsExt]));
		w134.Position = 0;
		w134.Padding = ((uint)(15));
		this.notebookSettings.Add (this.hboxRS232SettingsExt);
		Gtk.Notebook.NotebookChild w135 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.hboxRS232SettingsExt]));
		// Outer page index 3.
		w135.Position = 3;
		this.labelRS232Settings = new Gtk.Label ();
		this.labelRS232Settings.Name = "labelRS232Settings";
		this.labelRS232Settings.LabelProp = Mono.Unix.Catalog.GetString ("RS232");
		this.notebookSettings.SetTabLabel (this.hboxRS232SettingsExt, this.labelRS232Settings);
		this.labelRS232Settings.ShowAll ();
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.hboxOSDSettingsExt = new Gtk.HBox ();
		this.hboxOSDSettingsExt.Name = "hboxOSDSettingsExt";
		this.hboxOSDSettingsExt.Spacing = 6;
		// Container child hboxOSDSettingsExt.Gtk.Box+BoxChild
		this.vboxOSDSettingsExt = new Gtk.VBox ();
		this.vboxOSDSettingsExt.Name = "vboxOSDSettingsExt";
		this.vboxOSDSettingsExt.Spacing = 6;
		// Container child vboxOSDSettingsExt.Gtk.Box+BoxChild
		this.vboxOSDSettingsInt = new Gtk.VBox ();
		this.vboxOSDSettingsInt.Name = "vboxOSDSettingsInt";
		// Spacing of 10 pixels between the OSD caption, the key-selection row, the status row and
		// the last-combination label.
		this.vboxOSDSettingsInt.Spacing = 10;
		// Container child vboxOSDSettingsInt.Gtk.Box+BoxChild
		this.labelOSDKeySelection = new Gtk.Label ();
		this.labelOSDKeySelection.Name = "labelOSDKeySelection";
		this.labelOSDKeySelection.LabelProp = Mono.Unix.Catalog.GetString ("Keyboard shortcut to access OSD");
		this.vboxOSDSettingsInt.Add (this.labelOSDKeySelection);
		Gtk.Box.BoxChild w136 = ((Gtk.Box.BoxChild)(this.vboxOSDSettingsInt [this.labelOSDKeySelection]));
		w136.Position = 0;
		w136.Expand = false;
		w136.Fill = false;
		// Container child vboxOSDSettingsInt.Gtk.Box+BoxChild
		this.hboxOSDKeyCombination = new Gtk.HBox ();
		this.hboxOSDKeyCombination.Name = "hboxOSDKeyCombination";
		this.hboxOSDKeyCombination.Spacing = 6;
		// Container child hboxOSDKeyCombination.Gtk.Box+BoxChild
		this.hboxDeadKeys = new Gtk.HBox ();
		this.hboxDeadKeys.Name = "hboxDeadKeys";
		this.hboxDeadKeys.Spacing = 6;
		// Container child hboxDeadKeys.Gtk.Box+BoxChild
		this.vboxLeftDeadKeys = new Gtk.VBox ();
		this.vboxLeftDeadKeys.Name = "vboxLeftDeadKeys";
		this.vboxLeftDeadKeys.Spacing = 6;
		// Container child vboxLeftDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyLeftCtrl = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyLeftCtrl.Name = "checkbuttonOSDKeyLeftCtrl";
		// Left modifier checks are stacked top to bottom: Ctrl, Shift, Alt, Win.
		this.checkbuttonOSDKeyLeftCtrl.Label = Mono.Unix.Catalog.GetString ("Left Ctrl");
		this.checkbuttonOSDKeyLeftCtrl.DrawIndicator = true;
		this.vboxLeftDeadKeys.Add (this.checkbuttonOSDKeyLeftCtrl);
		Gtk.Box.BoxChild w137 = ((Gtk.Box.BoxChild)(this.vboxLeftDeadKeys [this.checkbuttonOSDKeyLeftCtrl]));
		w137.Position = 0;
		w137.Expand = false;
		w137.Fill = false;
		// Container child vboxLeftDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyLeftShift = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyLeftShift.Name = "checkbuttonOSDKeyLeftShift";
		this.checkbuttonOSDKeyLeftShift.Label = Mono.Unix.Catalog.GetString ("Left Shift");
		this.checkbuttonOSDKeyLeftShift.DrawIndicator = true;
		this.vboxLeftDeadKeys.Add (this.checkbuttonOSDKeyLeftShift);
		Gtk.Box.BoxChild w138 = ((Gtk.Box.BoxChild)(this.vboxLeftDeadKeys [this.checkbuttonOSDKeyLeftShift]));
		w138.Position = 1;
		w138.Expand = false;
		w138.Fill = false;
		// Container child vboxLeftDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyLeftAlt = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyLeftAlt.Name = "checkbuttonOSDKeyLeftAlt";
		this.checkbuttonOSDKeyLeftAlt.Label = Mono.Unix.Catalog.GetString ("Left Alt");
		this.checkbuttonOSDKeyLeftAlt.DrawIndicator = true;
		this.vboxLeftDeadKeys.Add (this.checkbuttonOSDKeyLeftAlt);
		Gtk.Box.BoxChild w139 = ((Gtk.Box.BoxChild)(this.vboxLeftDeadKeys [this.checkbuttonOSDKeyLeftAlt]));
		w139.Position = 2;
		w139.Expand = false;
		w139.Fill = false;
		// Container child vboxLeftDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyLeftWin = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyLeftWin.CanFocus = true;
		this.checkbuttonOSDKeyLeftWin.Name = "checkbuttonOSDKeyLeftWin";
		this.checkbuttonOSDKeyLeftWin.Label = Mono.Unix.Catalog.GetString ("Left Win");
		this.checkbuttonOSDKeyLeftWin.DrawIndicator = true;
		this.checkbuttonOSDKeyLeftWin.UseUnderline = true;
		this.vboxLeftDeadKeys.Add (this.checkbuttonOSDKeyLeftWin);
		Gtk.Box.BoxChild w140 = ((Gtk.Box.BoxChild)(this.vboxLeftDeadKeys [this.checkbuttonOSDKeyLeftWin]));
		w140.Position = 3;
		w140.Expand = false;
		w140.Fill = false;
		this.hboxDeadKeys.Add (this.vboxLeftDeadKeys);
		Gtk.Box.BoxChild w141 = ((Gtk.Box.BoxChild)(this.hboxDeadKeys [this.vboxLeftDeadKeys]));
		// Only Position is set, so the left column expands and fills; the right column does the
		// same, and the two split the width with the separator between them.
		w141.Position = 0;
		// Container child hboxDeadKeys.Gtk.Box+BoxChild
		this.vseparator1 = new Gtk.VSeparator ();
		this.vseparator1.Name = "vseparator1";
		this.hboxDeadKeys.Add (this.vseparator1);
		Gtk.Box.BoxChild w142 = ((Gtk.Box.BoxChild)(this.hboxDeadKeys [this.vseparator1]));
		w142.Position = 1;
		w142.Expand = false;
		w142.Fill = false;
		// Container child hboxDeadKeys.Gtk.Box+BoxChild
		this.vboxRightDeadKeys = new Gtk.VBox ();
		this.vboxRightDeadKeys.Name = "vboxRightDeadKeys";
		this.vboxRightDeadKeys.Spacing = 6;
		// Container child vboxRightDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyRightCtrl = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyRightCtrl.Name = "checkbuttonOSDKeyRightCtrl";
		// Right modifier checks use the same order as the left ones: Ctrl, Shift, Alt, Win.
		this.checkbuttonOSDKeyRightCtrl.Label = Mono.Unix.Catalog.GetString ("Right Ctrl");
		this.checkbuttonOSDKeyRightCtrl.DrawIndicator = true;
		this.vboxRightDeadKeys.Add (this.checkbuttonOSDKeyRightCtrl);
		Gtk.Box.BoxChild w143 = ((Gtk.Box.BoxChild)(this.vboxRightDeadKeys [this.checkbuttonOSDKeyRightCtrl]));
		w143.Position = 0;
		w143.Expand = false;
		w143.Fill = false;
		// Container child vboxRightDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyRightShift = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyRightShift.Name = "checkbuttonOSDKeyRightShift";
		this.checkbuttonOSDKeyRightShift.Label = Mono.Unix.Catalog.GetString ("Right Shift");
		this.checkbuttonOSDKeyRightShift.DrawIndicator = true;
		this.vboxRightDeadKeys.Add (this.checkbuttonOSDKeyRightShift);
		Gtk.Box.BoxChild w144 = ((Gtk.Box.BoxChild)(this.vboxRightDeadKeys [this.checkbuttonOSDKeyRightShift]));
		w144.Position = 1;
		w144.Expand = false;
		w144.Fill = false;
		// Container child vboxRightDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyRightAlt = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyRightAlt.Name = "checkbuttonOSDKeyRightAlt";
		this.checkbuttonOSDKeyRightAlt.Label = Mono.Unix.Catalog.GetString ("Right Alt");
		this.checkbuttonOSDKeyRightAlt.DrawIndicator = true;
		this.vboxRightDeadKeys.Add (this.checkbuttonOSDKeyRightAlt);
		Gtk.Box.BoxChild w145 = ((Gtk.Box.BoxChild)(this.vboxRightDeadKeys [this.checkbuttonOSDKeyRightAlt]));
		w145.Position = 2;
		w145.Expand = false;
		w145.Fill = false;
		// Container child vboxRightDeadKeys.Gtk.Box+BoxChild
		this.checkbuttonOSDKeyRightWin = new Gtk.CheckButton ();
		this.checkbuttonOSDKeyRightWin.Name = "checkbuttonOSDKeyRightWin";
		this.checkbuttonOSDKeyRightWin.Label = Mono.Unix.Catalog.GetString ("Right Win");
		this.checkbuttonOSDKeyRightWin.DrawIndicator = true;
		this.vboxRightDeadKeys.Add (this.checkbuttonOSDKeyRightWin);
		Gtk.Box.BoxChild w146 = ((Gtk.Box.BoxChild)(this.vboxRightDeadKeys [this.checkbuttonOSDKeyRightWin]));
		w146.Position = 3;
		w146.Expand = false;
		w146.Fill = false;
		this.hboxDeadKeys.Add (this.vboxRightDeadKeys);
		Gtk.Box.BoxChild w147 = ((Gtk.Box.BoxChild)(this.hboxDeadKeys [this.vboxRightDeadKeys]));
		w147.Position = 2;
		this.hboxOSDKeyCombination.Add (this.hboxDeadKeys);
		Gtk.Box.BoxChild w148 = ((Gtk.Box.BoxChild)(this.hboxOSDKeyCombination [this.hboxDeadKeys]));
		w148.Position = 0;
		// Container child hboxOSDKeyCombination.Gtk.Box+BoxChild
		this.GtkScrolledWindowOSDKeyCombination = new Gtk.ScrolledWindow ();
		this.GtkScrolledWindowOSDKeyCombination.Name = "GtkScrolledWindowOSDKeyCombination";
		// No horizontal scrollbar, so the scroller takes the key list's full width; the vertical
		// scrollbar keeps its default policy.
		this.GtkScrolledWindowOSDKeyCombination.HscrollbarPolicy = Gtk.PolicyType.Never;
		this.GtkScrolledWindowOSDKeyCombination.ShadowType = Gtk.ShadowType.In;
		// Container child GtkScrolledWindowOSDKeyCombination.Gtk.Container+ContainerChild
		this.treeviewActiveKey = new Gtk.TreeView ();
		// Minimum size of 120 by 100 pixels for the key list.
		this.treeviewActiveKey.WidthRequest = 120;
		this.treeviewActiveKey.HeightRequest = 100;
		this.treeviewActiveKey.CanFocus = true;
		this.treeviewActiveKey.Name = "treeviewActiveKey";
		this.GtkScrolledWindowOSDKeyCombination.Add (this.treeviewActiveKey);
		this.hboxOSDKeyCombination.Add (this.GtkScrolledWindowOSDKeyCombination);
		Gtk.Box.BoxChild w149 = ((Gtk.Box.BoxChild)(this.hboxOSDKeyCombination [this.GtkScrolledWindowOSDKeyCombination]));
		w149.Position = 1;
		// 12 pixels of padding on each side of the key list within the key row.
		w149.Padding = ((uint)(12));
		this.vboxOSDSettingsInt.Add (this.hboxOSDKeyCombination);
		Gtk.Box.BoxChild w150 = ((Gtk.Box.BoxChild)(this.vboxOSDSettingsInt [this.hboxOSDKeyCombination]));
		w150.Position = 1;
		w150.Expand = false;
		w150.Fill = false;
		// Container child vboxOSDSettingsInt.Gtk.Box+BoxChild
		this.hboxSavedKeyCombination = new Gtk.HBox ();
		// No spacing is set, so the image and the status label touch.
		this.hboxSavedKeyCombination.Name = "hboxSavedKeyCombination";
		// Container child hboxSavedKeyCombination.Gtk.Box+BoxChild
		this.imageOSDHotKey = new Gtk.Image ();
		// Image gets a 100-pixel-wide slot; Xalign 0.98 places the picture near the slot's right
		// edge, next to the status label.
		this.imageOSDHotKey.WidthRequest = 100;
		this.imageOSDHotKey.Name = "imageOSDHotKey";
		this.imageOSDHotKey.Xalign = 0.98F;
		// Hourglass picture from an embedded resource; an unknown name throws here, as with the
		// lock images.
		this.imageOSDHotKey.Pixbuf = Gdk.Pixbuf.LoadFromResource ("Solnerel.Rx.Images.hourglass.png");
		this.hboxSavedKeyCombination.Add (this.imageOSDHotKey);
		Gtk.Box.BoxChild w151 = ((Gtk.Box.BoxChild)(this.hboxSavedKeyCombination [this.imageOSDHotKey]));
		w151.Position = 0;
		w151.Expand = false;
		w151.Fill = false;
		// Container child hboxSavedKeyCombination.Gtk.Box+BoxChild
		this.labelSetSettingsState = new Gtk.Label ();
		// 150 by 20 pixel slot with centered text; it starts empty.
		this.labelSetSettingsState.WidthRequest = 150;
		this.labelSetSettingsState.HeightRequest = 20;
		this.labelSetSettingsState.Name = "labelSetSettingsState";
		this.labelSetSettingsState.Justify = Gtk.Justification.Center;
		this.hboxSavedKeyCombination.Add (this.labelSetSettingsState);
		Gtk.Box.BoxChild w152 = ((Gtk.Box.BoxChild)(this.hboxSavedKeyCombination [this.labelSetSettingsState]));
		w152.Position = 1;
		w152.Expand = false;
		w152.Fill = false;
		this.vboxOSDSettingsInt.Add (this.hboxSavedKeyCombination);
		Gtk.Box.BoxChild w153 = ((Gtk.Box.BoxChild)(this.vboxOSDSettingsInt [this.hboxSavedKeyCombination]));
		w153.Position = 2;
		w153.Expand = false;
		w153.Fill = false;
		// Container child vboxOSDSettingsInt.Gtk.Box+BoxChild
		this.labelLastKeyCombination = new Gtk.Label ();
		this.labelLastKeyCombination.Name = "labelLastKeyCombination";
		// Wrapping lets a long combination break over several lines, and the label is packed from
		// the end of the column.
		this.labelLastKeyCombination.Wrap = true;
		this.labelLastKeyCombination.Justify = Gtk.Justification.Center;
		this.vboxOSDSettingsInt.Add (this.labelLastKeyCombination);
		Gtk.Box.BoxChild w154 = ((Gtk.Box.BoxChild)(this.vboxOSDSettingsInt [this.labelLastKeyCombination]));
		w154.PackType = Gtk.PackType.End;
		w154.Position = 3;
		w154.Expand = false;
		w154.Fill = false;
		this.vboxOSDSettingsExt.Add (this.vboxOSDSettingsInt);
		Gtk.Box.BoxChild w155 = ((Gtk.Box.BoxChild)(this.vboxOSDSettingsExt [this.vboxOSDSettingsInt]));
		w155.Position = 0;
		w155.Expand = false;
		w155.Fill = false;
		// 18 pixels of vertical padding around the OSD column and 15 pixels of horizontal padding
		// from the outer row.
		w155.Padding = ((uint)(18));
		this.hboxOSDSettingsExt.Add (this.vboxOSDSettingsExt);
		Gtk.Box.BoxChild w156 = ((Gtk.Box.BoxChild)(this.hboxOSDSettingsExt [this.vboxOSDSettingsExt]));
		w156.Position = 0;
		w156.Expand = false;
		w156.Fill = false;
		w156.Padding = ((uint)(15));
		this.notebookSettings.Add (this.hboxOSDSettingsExt);
		Gtk.Notebook.NotebookChild w157 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.hboxOSDSettingsExt]));
		// Outer page index 4.
		w157.Position = 4;
		this.labelOSDSettings = new Gtk.Label ();
		this.labelOSDSettings.Name = "labelOSDSettings";
		this.labelOSDSettings.LabelProp = Mono.Unix.Catalog.GetString ("OSD settings");
		this.notebookSettings.SetTabLabel (this.hboxOSDSettingsExt, this.labelOSDSettings);
		this.labelOSDSettings.ShowAll ();
		// Container child notebookSettings.Gtk.Notebook+NotebookChild
		this.hboxPowerSettingsExt = new Gtk.HBox ();
		this.hboxPowerSettingsExt.Name = "hboxPowerSettingsExt";
		this.hboxPowerSettingsExt.Spacing = 6;
		// Container child hboxPowerSettingsExt.Gtk.Box+BoxChild
		this.vboxPowerSettingsExt = new Gtk.VBox ();
		this.vboxPowerSettingsExt.Name = "vboxPowerSettingsExt";
		this.vboxPowerSettingsExt.Spacing = 6;
		// Container child vboxPowerSettingsExt.Gtk.Box+BoxChild
		this.hboxPowerSettingsInt = new Gtk.HBox ();
		this.hboxPowerSettingsInt.Name = "hboxPowerSettingsInt";
		this.hboxPowerSettingsInt.Spacing = 6;
		// Container child hboxPowerSettingsInt.Gtk.Box+BoxChild
		this.vboxPowerSettingsInt = new Gtk.VBox ();
		this.vboxPowerSettingsInt.Name = "vboxPowerSettingsInt";
		this.vboxPowerSettingsInt.Spacing = 6;
		// Container child vboxPowerSettingsInt.Gtk.Box+BoxChild
		this.checkbuttonDisablePowerButton = new Gtk.CheckButton ();
		this.checkbuttonDisablePowerButton.Name = "checkbuttonDisablePowerButton";
		this.checkbuttonDisablePowerButton.Label = Mono.Unix.Catalog.GetString ("Disable shutdown using power button");
		this.checkbuttonDisablePowerButton.DrawIndicator = true;
		this.vboxPowerSettingsInt.Add (this.checkbuttonDisablePowerButton);
		Gtk.Box.BoxChild w158 = ((Gtk.Box.BoxChild)(this.vboxPowerSettingsInt [this.checkbuttonDisablePowerButton]));
		w158.Position = 0;
		w158.Expand = false;
		w158.Fill = false;
		// Container child vboxPowerSettingsInt.Gtk.Box+BoxChild
		this.hboxPowerRecoveryPolicy = new Gtk.HBox ();
		this.hboxPowerRecoveryPolicy.Name = "hboxPowerRecoveryPolicy";
		// 12 pixels between the policy caption and its combo.
		this.hboxPowerRecoveryPolicy.Spacing = 12;
		// Container child hboxPowerRecoveryPolicy.Gtk.Box+BoxChild
		this.labelPowerRecoveryPolicy = new Gtk.Label ();
		this.labelPowerRecoveryPolicy.Name = "labelPowerRecoveryPolicy";
		this.labelPowerRecoveryPolicy.LabelProp = Mono.Unix.Catalog.GetString ("Power recovery policy");
		this.hboxPowerRecoveryPolicy.Add (this.labelPowerRecoveryPolicy);
		Gtk.Box.BoxChild w159 = ((Gtk.Box.BoxChild)(this.hboxPowerRecoveryPolicy [this.labelPowerRecoveryPolicy]));
		w159.Position = 0;
		w159.Expand = false;
		w159.Fill = false;
		// Container child hboxPowerRecoveryPolicy.Gtk.Box+BoxChild
		this.comboboxPowerRecoveryPolicy = Gtk.ComboBox.NewText ();
		this.comboboxPowerRecoveryPolicy.Name = "comboboxPowerRecoveryPolicy";
		this.hboxPowerRecoveryPolicy.Add (this.comboboxPowerRecoveryPolicy);
		Gtk.Box.BoxChild w160 = ((Gtk.Box.BoxChild)(this.hboxPowerRecoveryPolicy [this.comboboxPowerRecoveryPolicy]));
		w160.Position = 1;
		w160.Expand = false;
		w160.Fill = false;
		this.vboxPowerSettingsInt.Add (this.hboxPowerRecoveryPolicy);
		Gtk.Box.BoxChild w161 = ((Gtk.Box.BoxChild)(this.vboxPowerSettingsInt [this.hboxPowerRecoveryPolicy]));
		w161.Position = 1;
		w161.Expand = false;
		w161.Fill = false;
		this.hboxPowerSettingsInt.Add (this.vboxPowerSettingsInt);
		Gtk.Box.BoxChild w162 = ((Gtk.Box.BoxChild)(this.hboxPowerSettingsInt [this.vboxPowerSettingsInt]));
		w162.Position = 0;
		this.vboxPowerSettingsExt.Add (this.hboxPowerSettingsInt);
		Gtk.Box.BoxChild w163 = ((Gtk.Box.BoxChild)(this.vboxPowerSettingsExt [this.hboxPowerSettingsInt]));
		w163.Position = 0;
		w163.Padding = ((uint)(15));
		this.hboxPowerSettingsExt.Add (this.vboxPowerSettingsExt);
		Gtk.Box.BoxChild w164 = ((Gtk.Box.BoxChild)(this.hboxPowerSettingsExt [this.vboxPowerSettingsExt]));
		w164.Position = 0;
		w164.Padding = ((uint)(15));
		this.notebookSettings.Add (this.hboxPowerSettingsExt);
		Gtk.Notebook.NotebookChild w165 = ((Gtk.Notebook.NotebookChild)(this.notebookSettings [this.hboxPowerSettingsExt]));
		// Outer page index 5, the last of six pages numbered 0 to 5.
		w165.Position = 5;
		this.labelPowerSettings = new Gtk.Label ();
		this.labelPowerSettings.Name = "labelPowerSettings";
		this.labelPowerSettings.LabelProp = Mono.Unix.Catalog.GetString ("Power");
		this.notebookSettings.SetTabLabel (this.hboxPowerSettingsExt, this.labelPowerSettings);
		this.labelPowerSettings.ShowAll ();
		// The whole settings notebook is the expander's one child.
		this.expanderSettings.Add (this.notebookSettings);
		this.GtkLabelSettings = new Gtk.Label ();
		this.GtkLabelSettings.Name = "GtkLabelSettings";
		this.GtkLabelSettings.LabelProp = Mono.Unix.Catalog.GetString ("<big>Settings</big>");
		this.GtkLabelSettings.UseMarkup = true;
		this.GtkLabelSettings.UseUnderline = true;
		this.expanderSettings.LabelWidget = this.GtkLabelSettings;
		this.vboxMiddleMainWindow.Add (this.expanderSettings);
		Gtk.Box.BoxChild w166 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.expanderSettings]));
		w166.Position = 4;
		// Expand false; Fill is left at its default, but without Expand a box gives the child no
		// spare space to fill.
		w166.Expand = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.expanderIoInfo = new Gtk.Expander (null);
		this.expanderIoInfo.CanFocus = true;
		this.expanderIoInfo.Name = "expanderIoInfo";
		this.expanderIoInfo.Spacing = 4;
		// Container child expanderIoInfo.Gtk.Container+ContainerChild
		this.hboxIoInfo = new Gtk.HBox ();
		this.hboxIoInfo.Name = "hboxIoInfo";
		this.hboxIoInfo.Spacing = 6;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorStart = new Gtk.VSeparator ();
		// A 10-pixel separator also opens the row, so every block sits between two separators.
		this.vseparatorStart.WidthRequest = 10;
		this.vseparatorStart.Name = "vseparatorStart";
		this.hboxIoInfo.Add (this.vseparatorStart);
		Gtk.Box.BoxChild w167 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorStart]));
		w167.Position = 0;
		w167.Expand = false;
		w167.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxOutputInfoMonitor1 = new Gtk.VBox ();
		// hboxIoInfo gets 13 children: separators at even Positions 0 to 12 and information
		// columns at odd Positions 1 to 11, in the order Monitor 1 to 4, Microphone, Line In.
		this.vboxOutputInfoMonitor1.Name = "vboxOutputInfoMonitor1";
		this.vboxOutputInfoMonitor1.Spacing = 6;
		// Container child vboxOutputInfoMonitor1.Gtk.Box+BoxChild
		this.labelTitleOutputInfoMonitor1 = new Gtk.Label ();
		this.labelTitleOutputInfoMonitor1.Name = "labelTitleOutputInfoMonitor1";
		this.labelTitleOutputInfoMonitor1.Xalign = 0F;
		this.labelTitleOutputInfoMonitor1.LabelProp = Mono.Unix.Catalog.GetString ("<b>Monitor 1</b>");
		this.labelTitleOutputInfoMonitor1.UseMarkup = true;
		this.vboxOutputInfoMonitor1.Add (this.labelTitleOutputInfoMonitor1);
		Gtk.Box.BoxChild w168 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor1 [this.labelTitleOutputInfoMonitor1]));
		w168.Position = 0;
		w168.Expand = false;
		w168.Fill = false;
		// Container child vboxOutputInfoMonitor1.Gtk.Box+BoxChild
		this.labelOutputInfoMonitor1 = new Gtk.Label ();
		this.labelOutputInfoMonitor1.Name = "labelOutputInfoMonitor1";
		this.labelOutputInfoMonitor1.Xalign = 0F;
		// Top-left alignment keeps multi-line text starting at the top of the column; the initial
		// text is "None".
		this.labelOutputInfoMonitor1.Yalign = 0F;
		this.labelOutputInfoMonitor1.LabelProp = Mono.Unix.Catalog.GetString ("None");
		// Markup is parsed here too, so later text must be valid Pango markup.
		this.labelOutputInfoMonitor1.UseMarkup = true;
		this.vboxOutputInfoMonitor1.Add (this.labelOutputInfoMonitor1);
		Gtk.Box.BoxChild w169 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor1 [this.labelOutputInfoMonitor1]));
		w169.Position = 1;
		w169.Expand = false;
		w169.Fill = false;
		this.hboxIoInfo.Add (this.vboxOutputInfoMonitor1);
		Gtk.Box.BoxChild w170 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxOutputInfoMonitor1]));
		w170.Position = 1;
		w170.Expand = false;
		w170.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorOutputInfoMonitor1 = new Gtk.VSeparator ();
		this.vseparatorOutputInfoMonitor1.WidthRequest = 10;
		this.vseparatorOutputInfoMonitor1.Name = "vseparatorOutputInfoMonitor1";
		this.hboxIoInfo.Add (this.vseparatorOutputInfoMonitor1);
		Gtk.Box.BoxChild w171 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorOutputInfoMonitor1]));
		w171.Position = 2;
		w171.Expand = false;
		w171.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxOutputInfoMonitor2 = new Gtk.VBox ();
		// Monitor 2 column, the same layout as Monitor 1, at Position 3.
		this.vboxOutputInfoMonitor2.Name = "vboxOutputInfoMonitor2";
		this.vboxOutputInfoMonitor2.Spacing = 6;
		// Container child vboxOutputInfoMonitor2.Gtk.Box+BoxChild
		this.labelTitleOutputInfoMonitor2 = new Gtk.Label ();
		this.labelTitleOutputInfoMonitor2.Name = "labelTitleOutputInfoMonitor2";
		this.labelTitleOutputInfoMonitor2.Xalign = 0F;
		this.labelTitleOutputInfoMonitor2.LabelProp = Mono.Unix.Catalog.GetString ("<b>Monitor 2</b>");
		this.labelTitleOutputInfoMonitor2.UseMarkup = true;
		this.vboxOutputInfoMonitor2.Add (this.labelTitleOutputInfoMonitor2);
		Gtk.Box.BoxChild w172 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor2 [this.labelTitleOutputInfoMonitor2]));
		w172.Position = 0;
		w172.Expand = false;
		w172.Fill = false;
		// Container child vboxOutputInfoMonitor2.Gtk.Box+BoxChild
		this.labelOutputInfoMonitor2 = new Gtk.Label ();
		this.labelOutputInfoMonitor2.Name = "labelOutputInfoMonitor2";
		this.labelOutputInfoMonitor2.Xalign = 0F;
		this.labelOutputInfoMonitor2.Yalign = 0F;
		this.labelOutputInfoMonitor2.LabelProp = Mono.Unix.Catalog.GetString ("None");
		this.labelOutputInfoMonitor2.UseMarkup = true;
		this.vboxOutputInfoMonitor2.Add (this.labelOutputInfoMonitor2);
		Gtk.Box.BoxChild w173 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor2 [this.labelOutputInfoMonitor2]));
		w173.Position = 1;
		w173.Expand = false;
		w173.Fill = false;
		this.hboxIoInfo.Add (this.vboxOutputInfoMonitor2);
		Gtk.Box.BoxChild w174 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxOutputInfoMonitor2]));
		w174.Position = 3;
		w174.Expand = false;
		w174.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorOutputInfoMonitor2 = new Gtk.VSeparator ();
		this.vseparatorOutputInfoMonitor2.WidthRequest = 10;
		this.vseparatorOutputInfoMonitor2.Name = "vseparatorOutputInfoMonitor2";
		this.hboxIoInfo.Add (this.vseparatorOutputInfoMonitor2);
		Gtk.Box.BoxChild w175 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorOutputInfoMonitor2]));
		w175.Position = 4;
		w175.Expand = false;
		w175.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxOutputInfoMonitor3 = new Gtk.VBox ();
		// Monitor 3 column at Position 5.
		this.vboxOutputInfoMonitor3.Name = "vboxOutputInfoMonitor3";
		this.vboxOutputInfoMonitor3.Spacing = 6;
		// Container child vboxOutputInfoMonitor3.Gtk.Box+BoxChild
		this.labelTitleOutputInfoMonitor3 = new Gtk.Label ();
		this.labelTitleOutputInfoMonitor3.Name = "labelTitleOutputInfoMonitor3";
		this.labelTitleOutputInfoMonitor3.Xalign = 0F;
		this.labelTitleOutputInfoMonitor3.LabelProp = Mono.Unix.Catalog.GetString ("<b>Monitor 3</b>");
		this.labelTitleOutputInfoMonitor3.UseMarkup = true;
		this.vboxOutputInfoMonitor3.Add (this.labelTitleOutputInfoMonitor3);
		Gtk.Box.BoxChild w176 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor3 [this.labelTitleOutputInfoMonitor3]));
		w176.Position = 0;
		w176.Expand = false;
		w176.Fill = false;
		// Container child vboxOutputInfoMonitor3.Gtk.Box+BoxChild
		this.labelOutputInfoMonitor3 = new Gtk.Label ();
		this.labelOutputInfoMonitor3.Name = "labelOutputInfoMonitor3";
		this.labelOutputInfoMonitor3.Xalign = 0F;
		this.labelOutputInfoMonitor3.Yalign = 0F;
		this.labelOutputInfoMonitor3.LabelProp = Mono.Unix.Catalog.GetString ("None");
		this.labelOutputInfoMonitor3.UseMarkup = true;
		this.vboxOutputInfoMonitor3.Add (this.labelOutputInfoMonitor3);
		Gtk.Box.BoxChild w177 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor3 [this.labelOutputInfoMonitor3]));
		w177.Position = 1;
		w177.Expand = false;
		w177.Fill = false;
		this.hboxIoInfo.Add (this.vboxOutputInfoMonitor3);
		Gtk.Box.BoxChild w178 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxOutputInfoMonitor3]));
		w178.Position = 5;
		w178.Expand = false;
		w178.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorOutputInfoMonitor3 = new Gtk.VSeparator ();
		this.vseparatorOutputInfoMonitor3.WidthRequest = 10;
		this.vseparatorOutputInfoMonitor3.Name = "vseparatorOutputInfoMonitor3";
		this.hboxIoInfo.Add (this.vseparatorOutputInfoMonitor3);
		Gtk.Box.BoxChild w179 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorOutputInfoMonitor3]));
		w179.Position = 6;
		w179.Expand = false;
		w179.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxOutputInfoMonitor4 = new Gtk.VBox ();
		// Monitor 4 column at Position 7.
		this.vboxOutputInfoMonitor4.Name = "vboxOutputInfoMonitor4";
		this.vboxOutputInfoMonitor4.Spacing = 6;
		// Container child vboxOutputInfoMonitor4.Gtk.Box+BoxChild
		this.labelTitleOutputInfoMonitor4 = new Gtk.Label ();
		this.labelTitleOutputInfoMonitor4.Name = "labelTitleOutputInfoMonitor4";
		this.labelTitleOutputInfoMonitor4.Xalign = 0F;
		this.labelTitleOutputInfoMonitor4.LabelProp = Mono.Unix.Catalog.GetString ("<b>Monitor 4</b>");
		this.labelTitleOutputInfoMonitor4.UseMarkup = true;
		this.vboxOutputInfoMonitor4.Add (this.labelTitleOutputInfoMonitor4);
		Gtk.Box.BoxChild w180 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor4 [this.labelTitleOutputInfoMonitor4]));
		w180.Position = 0;
		w180.Expand = false;
		w180.Fill = false;
		// Container child vboxOutputInfoMonitor4.Gtk.Box+BoxChild
		this.labelOutputInfoMonitor4 = new Gtk.Label ();
		this.labelOutputInfoMonitor4.Name = "labelOutputInfoMonitor4";
		this.labelOutputInfoMonitor4.Xalign = 0F;
		this.labelOutputInfoMonitor4.Yalign = 0F;
		this.labelOutputInfoMonitor4.LabelProp = Mono.Unix.Catalog.GetString ("None");
		this.labelOutputInfoMonitor4.UseMarkup = true;
		this.vboxOutputInfoMonitor4.Add (this.labelOutputInfoMonitor4);
		Gtk.Box.BoxChild w181 = ((Gtk.Box.BoxChild)(this.vboxOutputInfoMonitor4 [this.labelOutputInfoMonitor4]));
		w181.Position = 1;
		w181.Expand = false;
		w181.Fill = false;
		this.hboxIoInfo.Add (this.vboxOutputInfoMonitor4);
		Gtk.Box.BoxChild w182 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxOutputInfoMonitor4]));
		w182.Position = 7;
		w182.Expand = false;
		w182.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorOutputInfoMonitor4 = new Gtk.VSeparator ();
		this.vseparatorOutputInfoMonitor4.WidthRequest = 10;
		this.vseparatorOutputInfoMonitor4.Name = "vseparatorOutputInfoMonitor4";
		this.hboxIoInfo.Add (this.vseparatorOutputInfoMonitor4);
		Gtk.Box.BoxChild w183 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorOutputInfoMonitor4]));
		w183.Position = 8;
		w183.Expand = false;
		w183.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxInputInfoMicrophone = new Gtk.VBox ();
		// Microphone column at Position 9.
		this.vboxInputInfoMicrophone.Name = "vboxInputInfoMicrophone";
		this.vboxInputInfoMicrophone.Spacing = 6;
		// Container child vboxInputInfoMicrophone.Gtk.Box+BoxChild
		this.labelTitleInputInfoMicrophone = new Gtk.Label ();
		this.labelTitleInputInfoMicrophone.Name = "labelTitleInputInfoMicrophone";
		this.labelTitleInputInfoMicrophone.Xalign = 0F;
		this.labelTitleInputInfoMicrophone.LabelProp = Mono.Unix.Catalog.GetString ("<b>Microphone</b>");
		this.labelTitleInputInfoMicrophone.UseMarkup = true;
		this.vboxInputInfoMicrophone.Add (this.labelTitleInputInfoMicrophone);
		Gtk.Box.BoxChild w184 = ((Gtk.Box.BoxChild)(this.vboxInputInfoMicrophone [this.labelTitleInputInfoMicrophone]));
		w184.Position = 0;
		w184.Expand = false;
		w184.Fill = false;
		// Container child vboxInputInfoMicrophone.Gtk.Box+BoxChild
		this.labelInputInfoMicrophone = new Gtk.Label ();
		this.labelInputInfoMicrophone.Name = "labelInputInfoMicrophone";
		this.labelInputInfoMicrophone.Xalign = 0F;
		this.labelInputInfoMicrophone.Yalign = 0F;
		this.labelInputInfoMicrophone.LabelProp = Mono.Unix.Catalog.GetString ("None");
		this.labelInputInfoMicrophone.UseMarkup = true;
		this.vboxInputInfoMicrophone.Add (this.labelInputInfoMicrophone);
		Gtk.Box.BoxChild w185 = ((Gtk.Box.BoxChild)(this.vboxInputInfoMicrophone [this.labelInputInfoMicrophone]));
		w185.Position = 1;
		w185.Expand = false;
		w185.Fill = false;
		this.hboxIoInfo.Add (this.vboxInputInfoMicrophone);
		Gtk.Box.BoxChild w186 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxInputInfoMicrophone]));
		w186.Position = 9;
		w186.Expand = false;
		w186.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorInputInfoMicrophone = new Gtk.VSeparator ();
		this.vseparatorInputInfoMicrophone.WidthRequest = 10;
		this.vseparatorInputInfoMicrophone.Name = "vseparatorInputInfoMicrophone";
		this.hboxIoInfo.Add (this.vseparatorInputInfoMicrophone);
		Gtk.Box.BoxChild w187 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorInputInfoMicrophone]));
		w187.Position = 10;
		w187.Expand = false;
		w187.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vboxInputInfoLineIn = new Gtk.VBox ();
		// Line In column at Position 11; its separator at Position 12 closes the row.
		this.vboxInputInfoLineIn.Name = "vboxInputInfoLineIn";
		this.vboxInputInfoLineIn.Spacing = 6;
		// Container child vboxInputInfoLineIn.Gtk.Box+BoxChild
		this.labelTitleInputInfoLineIn = new Gtk.Label ();
		this.labelTitleInputInfoLineIn.Name = "labelTitleInputInfoLineIn";
		this.labelTitleInputInfoLineIn.Xalign = 0F;
		this.labelTitleInputInfoLineIn.LabelProp = Mono.Unix.Catalog.GetString ("<b>Line In</b>");
		this.labelTitleInputInfoLineIn.UseMarkup = true;
		this.vboxInputInfoLineIn.Add (this.labelTitleInputInfoLineIn);
		Gtk.Box.BoxChild w188 = ((Gtk.Box.BoxChild)(this.vboxInputInfoLineIn [this.labelTitleInputInfoLineIn]));
		w188.Position = 0;
		w188.Expand = false;
		w188.Fill = false;
		// Container child vboxInputInfoLineIn.Gtk.Box+BoxChild
		this.labelInputInfoLineIn = new Gtk.Label ();
		this.labelInputInfoLineIn.Name = "labelInputInfoLineIn";
		this.labelInputInfoLineIn.Xalign = 0F;
		this.labelInputInfoLineIn.Yalign = 0F;
		this.labelInputInfoLineIn.LabelProp = Mono.Unix.Catalog.GetString ("None");
		this.labelInputInfoLineIn.UseMarkup = true;
		this.vboxInputInfoLineIn.Add (this.labelInputInfoLineIn);
		Gtk.Box.BoxChild w189 = ((Gtk.Box.BoxChild)(this.vboxInputInfoLineIn [this.labelInputInfoLineIn]));
		w189.Position = 1;
		w189.Expand = false;
		w189.Fill = false;
		this.hboxIoInfo.Add (this.vboxInputInfoLineIn);
		Gtk.Box.BoxChild w190 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vboxInputInfoLineIn]));
		w190.Position = 11;
		w190.Expand = false;
		w190.Fill = false;
		// Container child hboxIoInfo.Gtk.Box+BoxChild
		this.vseparatorInputInfoLineIn = new Gtk.VSeparator ();
		this.vseparatorInputInfoLineIn.WidthRequest = 10;
		this.vseparatorInputInfoLineIn.Name = "vseparatorInputInfoLineIn";
		this.hboxIoInfo.Add (this.vseparatorInputInfoLineIn);
		Gtk.Box.BoxChild w191 = ((Gtk.Box.BoxChild)(this.hboxIoInfo [this.vseparatorInputInfoLineIn]));
		w191.Position = 12;
		w191.Expand = false;
		w191.Fill = false;
		// The row of columns is the expander's content.
		this.expanderIoInfo.Add (this.hboxIoInfo);
		this.GtkLabelIoInfo = new Gtk.Label ();
		this.GtkLabelIoInfo.Name = "GtkLabelIoInfo";
		this.GtkLabelIoInfo.Ypad = 2;
		this.GtkLabelIoInfo.LabelProp = Mono.Unix.Catalog.GetString ("<big>Input and output information</big>");
		this.GtkLabelIoInfo.UseMarkup = true;
		this.GtkLabelIoInfo.UseUnderline = true;
		this.expanderIoInfo.LabelWidget = this.GtkLabelIoInfo;
		this.vboxMiddleMainWindow.Add (this.expanderIoInfo);
		Gtk.Box.BoxChild w192 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.expanderIoInfo]));
		// Position 5 in the middle stack.
		w192.Position = 5;
		w192.Expand = false;
		w192.Fill = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.expanderDeviceInfo = new Gtk.Expander (null);
		this.expanderDeviceInfo.CanFocus = true;
		this.expanderDeviceInfo.Name = "expanderDeviceInfo";
		// Container child expanderDeviceInfo.Gtk.Container+ContainerChild
		this.tableDeviceInfo = new Gtk.Table (((uint)(4)), ((uint)(3)), false);
		// Table of 4 rows by 3 columns. Titles are in column 0 and values in column 1: Model
		// number at row 0, Serial number at row 1, Firmware version at row 2 and Temperature at
		// row 3.
		this.tableDeviceInfo.Name = "tableDeviceInfo";
		this.tableDeviceInfo.RowSpacing = ((uint)(6));
		this.tableDeviceInfo.ColumnSpacing = ((uint)(6));
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelDeviceInfoFirmwareVersion = new Gtk.Label ();
		this.labelDeviceInfoFirmwareVersion.Name = "labelDeviceInfoFirmwareVersion";
		this.labelDeviceInfoFirmwareVersion.Xalign = 0F;
		this.labelDeviceInfoFirmwareVersion.LabelProp = Mono.Unix.Catalog.GetString ("0.00.000");
		this.tableDeviceInfo.Add (this.labelDeviceInfoFirmwareVersion);
		Gtk.Table.TableChild w193 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelDeviceInfoFirmwareVersion]));
		w193.TopAttach = ((uint)(2));
		w193.BottomAttach = ((uint)(3));
		w193.LeftAttach = ((uint)(1));
		w193.RightAttach = ((uint)(2));
		w193.XOptions = Gtk.AttachOptions.Fill;
		w193.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelDeviceInfoModelNumber = new Gtk.Label ();
		this.labelDeviceInfoModelNumber.Name = "labelDeviceInfoModelNumber";
		this.labelDeviceInfoModelNumber.Xalign = 0F;
		// Value labels other than firmware start as "-".
		this.labelDeviceInfoModelNumber.LabelProp = Mono.Unix.Catalog.GetString ("-");
		this.tableDeviceInfo.Add (this.labelDeviceInfoModelNumber);
		Gtk.Table.TableChild w194 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelDeviceInfoModelNumber]));
		w194.LeftAttach = ((uint)(1));
		w194.RightAttach = ((uint)(2));
		w194.XOptions = Gtk.AttachOptions.Fill;
		w194.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelDeviceInfoSerialNumber = new Gtk.Label ();
		this.labelDeviceInfoSerialNumber.Name = "labelDeviceInfoSerialNumber";
		this.labelDeviceInfoSerialNumber.Xalign = 0F;
		this.labelDeviceInfoSerialNumber.LabelProp = Mono.Unix.Catalog.GetString ("-");
		this.tableDeviceInfo.Add (this.labelDeviceInfoSerialNumber);
		Gtk.Table.TableChild w195 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelDeviceInfoSerialNumber]));
		w195.TopAttach = ((uint)(1));
		w195.BottomAttach = ((uint)(2));
		w195.LeftAttach = ((uint)(1));
		w195.RightAttach = ((uint)(2));
		w195.XOptions = Gtk.AttachOptions.Fill;
		w195.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelDeviceInfoTemperature = new Gtk.Label ();
		this.labelDeviceInfoTemperature.Name = "labelDeviceInfoTemperature";
		this.labelDeviceInfoTemperature.Xalign = 0F;
		this.labelDeviceInfoTemperature.LabelProp = Mono.Unix.Catalog.GetString ("-");
		this.tableDeviceInfo.Add (this.labelDeviceInfoTemperature);
		Gtk.Table.TableChild w196 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelDeviceInfoTemperature]));
		w196.TopAttach = ((uint)(3));
		w196.BottomAttach = ((uint)(4));
		w196.LeftAttach = ((uint)(1));
		w196.RightAttach = ((uint)(2));
		w196.XOptions = Gtk.AttachOptions.Fill;
		w196.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelDeviceTemperatureTitle = new Gtk.Label ();
		this.labelDeviceTemperatureTitle.Name = "labelDeviceTemperatureTitle";
		// 18 pixels of horizontal padding indent every title from the expander edge.
		this.labelDeviceTemperatureTitle.Xpad = 18;
		this.labelDeviceTemperatureTitle.Xalign = 0F;
		this.labelDeviceTemperatureTitle.LabelProp = Mono.Unix.Catalog.GetString ("Temperature");
		this.tableDeviceInfo.Add (this.labelDeviceTemperatureTitle);
		Gtk.Table.TableChild w197 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelDeviceTemperatureTitle]));
		w197.TopAttach = ((uint)(3));
		w197.BottomAttach = ((uint)(4));
		w197.XOptions = Gtk.AttachOptions.Fill;
		w197.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelFirmwareVersionTitle = new Gtk.Label ();
		this.labelFirmwareVersionTitle.Name = "labelFirmwareVersionTitle";
		this.labelFirmwareVersionTitle.Xpad = 18;
		this.labelFirmwareVersionTitle.Xalign = 0F;
		this.labelFirmwareVersionTitle.LabelProp = Mono.Unix.Catalog.GetString ("Firmware version");
		this.tableDeviceInfo.Add (this.labelFirmwareVersionTitle);
		Gtk.Table.TableChild w198 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelFirmwareVersionTitle]));
		w198.TopAttach = ((uint)(2));
		w198.BottomAttach = ((uint)(3));
		w198.XOptions = Gtk.AttachOptions.Fill;
		w198.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelModelNumberTitle = new Gtk.Label ();
		this.labelModelNumberTitle.Name = "labelModelNumberTitle";
		this.labelModelNumberTitle.Xpad = 18;
		this.labelModelNumberTitle.Xalign = 0F;
		this.labelModelNumberTitle.LabelProp = Mono.Unix.Catalog.GetString ("Model number");
		this.tableDeviceInfo.Add (this.labelModelNumberTitle);
		Gtk.Table.TableChild w199 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelModelNumberTitle]));
		// No attach values are set, so the model-number title uses the default cell at row 0,
		// column 0.
		w199.XOptions = Gtk.AttachOptions.Fill;
		w199.YOptions = Gtk.AttachOptions.Fill;
		// Container child tableDeviceInfo.Gtk.Table+TableChild
		this.labelSerialNumberTitle = new Gtk.Label ();
		this.labelSerialNumberTitle.Name = "labelSerialNumberTitle";
		this.labelSerialNumberTitle.Xpad = 18;
		this.labelSerialNumberTitle.Xalign = 0F;
		this.labelSerialNumberTitle.LabelProp = Mono.Unix.Catalog.GetString ("Serial number");
		this.tableDeviceInfo.Add (this.labelSerialNumberTitle);
		Gtk.Table.TableChild w200 = ((Gtk.Table.TableChild)(this.tableDeviceInfo [this.labelSerialNumberTitle]));
		w200.TopAttach = ((uint)(1));
		w200.BottomAttach = ((uint)(2));
		w200.XOptions = Gtk.AttachOptions.Fill;
		w200.YOptions = Gtk.AttachOptions.Fill;
		this.expanderDeviceInfo.Add (this.tableDeviceInfo);
		this.GtkLabelDeviceInfo = new Gtk.Label ();
		this.GtkLabelDeviceInfo.Name = "GtkLabelDeviceInfo";
		// Expander titles carry 2 pixels of vertical padding and "big" markup.
		this.GtkLabelDeviceInfo.Ypad = 2;
		this.GtkLabelDeviceInfo.LabelProp = Mono.Unix.Catalog.GetString ("<big>Device information</big>");
		this.GtkLabelDeviceInfo.UseMarkup = true;
		this.GtkLabelDeviceInfo.UseUnderline = true;
		this.expanderDeviceInfo.LabelWidget = this.GtkLabelDeviceInfo;
		this.vboxMiddleMainWindow.Add (this.expanderDeviceInfo);
		Gtk.Box.BoxChild w201 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.expanderDeviceInfo]));
		// Position 6 in the middle stack.
		w201.Position = 6;
		w201.Expand = false;
		w201.Fill = false;
		// Container child vboxMiddleMainWindow.Gtk.Box+BoxChild
		this.expanderNetworkInfo = new Gtk.Expander (null);
		this.expanderNetworkInfo.CanFocus = true;
		this.expanderNetworkInfo.Name = "expanderNetworkInfo";
		// Container child expanderNetworkInfo.Gtk.Container+ContainerChild
		this.hboxNetworkInformation = new Gtk.HBox ();
		this.hboxNetworkInformation.Name = "hboxNetworkInformation";
		this.hboxNetworkInformation.Spacing = 6;
		// Container child hboxNetworkInformation.Gtk.Box+BoxChild
		this.vseparatorNetworkInformationStart = new Gtk.VSeparator ();
		// Opening 10-pixel separator, the same bracketing as in the input/output row.
		this.vseparatorNetworkInformationStart.WidthRequest = 10;
		this.vseparatorNetworkInformationStart.Name = "vseparatorNetworkInformationStart";
		this.hboxNetworkInformation.Add (this.vseparatorNetworkInformationStart);
		Gtk.Box.BoxChild w202 = ((Gtk.Box.BoxChild)(this.hboxNetworkInformation [this.vseparatorNetworkInformationStart]));
		w202.Position = 0;
		w202.Expand = false;
		w202.Fill = false;
		// Container child hboxNetworkInformation.Gtk.Box+BoxChild
		this.vboxFirstNetworkConnector = new Gtk.VBox ();
		this.vboxFirstNetworkConnector.Name = "vboxFirstNetworkConnector";
		this.vboxFirstNetworkConnector.Spacing = 6;
		// Container child vboxFirstNetworkConnector.Gtk.Box+BoxChild
		this.labelNetworlInfoRJ45Title = new Gtk.Label ();
		this.labelNetworlInfoRJ45Title.Name = "labelNetworlInfoRJ45Title";
		this.labelNetworlInfoRJ45Title.Xalign = 0F;
		this.labelNetworlInfoRJ45Title.LabelProp = Mono.Unix.Catalog.GetString ("<b>LAN1 (RJ45)</b>");
		this.labelNetworlInfoRJ45Title.UseMarkup = true;
		this.vboxFirstNetworkConnector.Add (this.labelNetworlInfoRJ45Title);
		Gtk.Box.BoxChild w203 = ((Gtk.Box.BoxChild)(this.vboxFirstNetworkConnector [this.labelNetworlInfoRJ45Title]));
		w203.Position = 0;
		w203.Expand = false;
		w203.Fill = false;
		// Container child vboxFirstNetworkConnector.Gtk.Box+BoxChild
		this.labelNetworlInfoRJ45 = new Gtk.Label ();
		this.labelNetworlInfoRJ45.Name = "labelNetworlInfoRJ45";
		this.labelNetworlInfoRJ45.Xalign = 0F;
		this.labelNetworlInfoRJ45.Yalign = 0F;
		// Both port status labels start as "Not connected" and parse markup.
		this.labelNetworlInfoRJ45.LabelProp = Mono.Unix.Catalog.GetString ("Not connected");
		this.labelNetworlInfoRJ45.UseMarkup = true;
		this.vboxFirstNetworkConnector.Add (this.labelNetworlInfoRJ45);
		Gtk.Box.BoxChild w204 = ((Gtk.Box.BoxChild)(this.vboxFirstNetworkConnector [this.labelNetworlInfoRJ45]));
		w204.Position = 1;
		w204.Expand = false;
		w204.Fill = false;
		this.hboxNetworkInformation.Add (this.vboxFirstNetworkConnector);
		Gtk.Box.BoxChild w205 = ((Gtk.Box.BoxChild)(this.hboxNetworkInformation [this.vboxFirstNetworkConnector]));
		w205.Position = 1;
		w205.Expand = false;
		w205.Fill = false;
		// Container child hboxNetworkInformation.Gtk.Box+BoxChild
		this.vseparatorNetworkInformationSecond = new Gtk.VSeparator ();
		this.vseparatorNetworkInformationSecond.WidthRequest = 10;
		this.vseparatorNetworkInformationSecond.Name = "vseparatorNetworkInformationSecond";
		this.hboxNetworkInformation.Add (this.vseparatorNetworkInformationSecond);
		Gtk.Box.BoxChild w206 = ((Gtk.Box.BoxChild)(this.hboxNetworkInformation [this.vseparatorNetworkInformationSecond]));
		w206.Position = 2;
		w206.Expand = false;
		w206.Fill = false;
		// Container child hboxNetworkInformation.Gtk.Box+BoxChild
		this.vboxSecondNetworkConnector = new Gtk.VBox ();
		this.vboxSecondNetworkConnector.Name = "vboxSecondNetworkConnector";
		this.vboxSecondNetworkConnector.Spacing = 6;
		// Container child vboxSecondNetworkConnector.Gtk.Box+BoxChild
		this.labelNetworkInfoSFPTitle = new Gtk.Label ();
		this.labelNetworkInfoSFPTitle.Name = "labelNetworkInfoSFPTitle";
		this.labelNetworkInfoSFPTitle.Xalign = 0F;
		this.labelNetworkInfoSFPTitle.LabelProp = Mono.Unix.Catalog.GetString ("<b>LAN2 (SFP)</b>");
		this.labelNetworkInfoSFPTitle.UseMarkup = true;
		this.vboxSecondNetworkConnector.Add (this.labelNetworkInfoSFPTitle);
		Gtk.Box.BoxChild w207 = ((Gtk.Box.BoxChild)(this.vboxSecondNetworkConnector [this.labelNetworkInfoSFPTitle]));
		w207.Position = 0;
		w207.Expand = false;
		w207.Fill = false;
		// Container child vboxSecondNetworkConnector.Gtk.Box+BoxChild
		this.labelNetworkInfoSFP = new Gtk.Label ();
		this.labelNetworkInfoSFP.Name = "labelNetworkInfoSFP";
		this.labelNetworkInfoSFP.Xalign = 0F;
		this.labelNetworkInfoSFP.Yalign = 0F;
		this.labelNetworkInfoSFP.LabelProp = Mono.Unix.Catalog.GetString ("Not connected");
		this.labelNetworkInfoSFP.UseMarkup = true;
		this.vboxSecondNetworkConnector.Add (this.labelNetworkInfoSFP);
		Gtk.Box.BoxChild w208 = ((Gtk.Box.BoxChild)(this.vboxSecondNetworkConnector [this.labelNetworkInfoSFP]));
		w208.Position = 1;
		w208.Expand = false;
		w208.Fill = false;
		this.hboxNetworkInformation.Add (this.vboxSecondNetworkConnector);
		Gtk.Box.BoxChild w209 = ((Gtk.Box.BoxChild)(this.hboxNetworkInformation [this.vboxSecondNetworkConnector]));
		w209.Position = 3;
		w209.Expand = false;
		w209.Fill = false;
		this.expanderNetworkInfo.Add (this.hboxNetworkInformation);
		this.GtkLabelNetworkInformation = new Gtk.Label ();
		this.GtkLabelNetworkInformation.Name = "GtkLabelNetworkInformation";
		this.GtkLabelNetworkInformation.Ypad = 2;
		this.GtkLabelNetworkInformation.LabelProp = Mono.Unix.Catalog.GetString ("<big>Network information</big>");
		this.GtkLabelNetworkInformation.UseMarkup = true;
		this.GtkLabelNetworkInformation.UseUnderline = true;
		this.expanderNetworkInfo.LabelWidget = this.GtkLabelNetworkInformation;
		this.vboxMiddleMainWindow.Add (this.expanderNetworkInfo);
		Gtk.Box.BoxChild w210 = ((Gtk.Box.BoxChild)(this.vboxMiddleMainWindow [this.expanderNetworkInfo]));
		// Position 7, the last of the eight middle children numbered 0 to 7.
		w210.Position = 7;
		w210.Expand = false;
		w210.Fill = false;
		// The middle stack goes into its viewport and the viewport into the inner scroller,
		// completing the scrollable middle section.
		w12.Add (this.vboxMiddleMainWindow);
		this.scrolledwindowMiddleMainWindow.Add (w12);
		this.vboxMainWindow.Add (this.scrolledwindowMiddleMainWindow);
		Gtk.Box.BoxChild w211 = ((Gtk.Box.BoxChild)(this.vboxMainWindow [this.scrolledwindowMiddleMainWindow]));
		// Only Position is set, so the middle scroller expands and fills, taking all spare height
		// in the window.
		w211.Position = 2;
		// Container child vboxMainWindow.Gtk.Box+BoxChild
		this.hseparatorBottomWindow = new Gtk.HSeparator ();
		this.hseparatorBottomWindow.Name = "hseparatorBottomWindow";
		this.vboxMainWindow.Add (this.hseparatorBottomWindow);
		Gtk.Box.BoxChild w212 = ((Gtk.Box.BoxChild)(this.vboxMainWindow [this.hseparatorBottomWindow]));
		// Separator above the button row.
		w212.Position = 3;
		w212.Expand = false;
		w212.Fill = false;
		// Container child vboxMainWindow.Gtk.Box+BoxChild
		this.hboxBottomWindow = new Gtk.HBox ();
		this.hboxBottomWindow.Name = "hboxBottomWindow";
		this.hboxBottomWindow.Spacing = 6;
		// Container child hboxBottomWindow.Gtk.Box+BoxChild
		this.hboxBottomWindowsImportExport = new Gtk.HBox ();
		this.hboxBottomWindowsImportExport.Name = "hboxBottomWindowsImportExport";
		this.hboxBottomWindowsImportExport.Spacing = 6;
		// Container child hboxBottomWindowsImportExport.Gtk.Box+BoxChild
		this.buttonImportConfigFile = new Gtk.Button ();
		this.buttonImportConfigFile.CanFocus = true;
		this.buttonImportConfigFile.Name = "buttonImportConfigFile";
		this.buttonImportConfigFile.UseUnderline = true;
		// Import and export share a nested box, so they stay together at the left of the button
		// row.
		this.buttonImportConfigFile.Label = Mono.Unix.Catalog.GetString ("Import config file...");
		this.hboxBottomWindowsImportExport.Add (this.buttonImportConfigFile);
		Gtk.Box.BoxChild w213 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowsImportExport [this.buttonImportConfigFile]));
		w213.Position = 0;
		w213.Expand = false;
		w213.Fill = false;
		// Container child hboxBottomWindowsImportExport.Gtk.Box+BoxChild
		this.buttonExportConfigFile = new Gtk.Button ();
		this.buttonExportConfigFile.CanFocus = true;
		this.buttonExportConfigFile.Name = "buttonExportConfigFile";
		this.buttonExportConfigFile.UseUnderline = true;
		this.buttonExportConfigFile.Label = Mono.Unix.Catalog.GetString ("Export config file...");
		this.hboxBottomWindowsImportExport.Add (this.buttonExportConfigFile);
		Gtk.Box.BoxChild w214 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowsImportExport [this.buttonExportConfigFile]));
		w214.Position = 1;
		w214.Expand = false;
		w214.Fill = false;
		this.hboxBottomWindow.Add (this.hboxBottomWindowsImportExport);
		Gtk.Box.BoxChild w215 = ((Gtk.Box.BoxChild)(this.hboxBottomWindow [this.hboxBottomWindowsImportExport]));
		w215.Position = 0;
		w215.Expand = false;
		w215.Fill = false;
		// Container child hboxBottomWindow.Gtk.Box+BoxChild
		this.buttonPointToPointTxReboot = new Gtk.Button ();
		this.buttonPointToPointTxReboot.CanFocus = true;
		this.buttonPointToPointTxReboot.Name = "buttonPointToPointTxReboot";
		this.buttonPointToPointTxReboot.UseUnderline = true;
		// Mnemonic: the underscore makes Alt+T activate this button; Alt+R and Alt+W do the same
		// for the next two.
		this.buttonPointToPointTxReboot.Label = Mono.Unix.Catalog.GetString ("Reboot _transmitter");
		this.hboxBottomWindow.Add (this.buttonPointToPointTxReboot);
		Gtk.Box.BoxChild w216 = ((Gtk.Box.BoxChild)(this.hboxBottomWindow [this.buttonPointToPointTxReboot]));
		w216.Position = 1;
		w216.Expand = false;
		w216.Fill = false;
		// Container child hboxBottomWindow.Gtk.Box+BoxChild
		this.buttonPointToPointRxReboot = new Gtk.Button ();
		this.buttonPointToPointRxReboot.CanFocus = true;
		this.buttonPointToPointRxReboot.Name = "buttonPointToPointRxReboot";
		this.buttonPointToPointRxReboot.UseUnderline = true;
		this.buttonPointToPointRxReboot.Label = Mono.Unix.Catalog.GetString ("Reboot _receiver");
		this.hboxBottomWindow.Add (this.buttonPointToPointRxReboot);
		Gtk.Box.BoxChild w217 = ((Gtk.Box.BoxChild)(this.hboxBottomWindow [this.buttonPointToPointRxReboot]));
		w217.Position = 2;
		w217.Expand = false;
		w217.Fill = false;
		// Container child hboxBottomWindow.Gtk.Box+BoxChild
		this.buttonAttemptWakeup = new Gtk.Button ();
		this.buttonAttemptWakeup.CanFocus = true;
		this.buttonAttemptWakeup.Name = "buttonAttemptWakeup";
		this.buttonAttemptWakeup.UseUnderline = true;
		this.buttonAttemptWakeup.Label = Mono.Unix.Catalog.GetString ("_Wake-on-LAN");
		this.hboxBottomWindow.Add (this.buttonAttemptWakeup);
		Gtk.Box.BoxChild w218 = ((Gtk.Box.BoxChild)(this.hboxBottomWindow [this.buttonAttemptWakeup]));
		w218.Position = 3;
		w218.Expand = false;
		w218.Fill = false;
		// Container child hboxBottomWindow.Gtk.Box+BoxChild
		this.hboxBottomWindowControlButton = new Gtk.HBox ();
		this.hboxBottomWindowControlButton.Name = "hboxBottomWindowControlButton";
		this.hboxBottomWindowControlButton.Spacing = 6;
		// Container child hboxBottomWindowControlButton.Gtk.Box+BoxChild
		this.buttonRefreshConnection = new Gtk.Button ();
		this.buttonRefreshConnection.CanFocus = true;
		this.buttonRefreshConnection.Name = "buttonRefreshConnection";
		this.buttonRefreshConnection.UseUnderline = true;
		this.buttonRefreshConnection.Label = Mono.Unix.Catalog.GetString ("Refresh connection");
		this.hboxBottomWindowControlButton.Add (this.buttonRefreshConnection);
		Gtk.Box.BoxChild w219 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowControlButton [this.buttonRefreshConnection]));
		w219.Position = 0;
		w219.Expand = false;
		w219.Fill = false;
		// Container child hboxBottomWindowControlButton.Gtk.Box+BoxChild
		this.buttonApply = new Gtk.Button ();
		this.buttonApply.CanFocus = true;
		this.buttonApply.Name = "buttonApply";
		// With UseStock on, the label is a stock ID, so GTK supplies the translated text and icon.
		// That is why these three labels skip the catalog.
		this.buttonApply.UseStock = true;
		this.buttonApply.UseUnderline = true;
		this.buttonApply.Label = "gtk-apply";
		this.hboxBottomWindowControlButton.Add (this.buttonApply);
		Gtk.Box.BoxChild w220 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowControlButton [this.buttonApply]));
		w220.Position = 1;
		w220.Expand = false;
		w220.Fill = false;
		// Container child hboxBottomWindowControlButton.Gtk.Box+BoxChild
		this.buttonCancel = new Gtk.Button ();
		this.buttonCancel.CanFocus = true;
		this.buttonCancel.Name = "buttonCancel";
		this.buttonCancel.UseStock = true;
		this.buttonCancel.UseUnderline = true;
		this.buttonCancel.Label = "gtk-cancel";
		this.hboxBottomWindowControlButton.Add (this.buttonCancel);
		Gtk.Box.BoxChild w221 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowControlButton [this.buttonCancel]));
		w221.Position = 2;
		w221.Expand = false;
		w221.Fill = false;
		// Container child hboxBottomWindowControlButton.Gtk.Box+BoxChild
		this.buttonOK = new Gtk.Button ();
		this.buttonOK.CanFocus = true;
		this.buttonOK.Name = "buttonOK";
		this.buttonOK.UseStock = true;
		this.buttonOK.UseUnderline = true;
		this.buttonOK.Label = "gtk-ok";
		this.hboxBottomWindowControlButton.Add (this.buttonOK);
		Gtk.Box.BoxChild w222 = ((Gtk.Box.BoxChild)(this.hboxBottomWindowControlButton [this.buttonOK]));
		w222.Position = 3;
		w222.Expand = false;
		w222.Fill = false;
		this.hboxBottomWindow.Add (this.hboxBottomWindowControlButton);
		Gtk.Box.BoxChild w223 = ((Gtk.Box.BoxChild)(this.hboxBottomWindow [this.hboxBottomWindowControlButton]));
		// Packed from the end, so Refresh, Apply, Cancel and OK sit at the right edge while the
		// other buttons stay at the left.
		w223.PackType = Gtk.PackType.End;
		w223.Position = 4;
		w223.Expand = false;
		w223.Fill = false;
		this.vboxMainWindow.Add (this.hboxBottomWindow);
		Gtk.Box.BoxChild w224 = ((Gtk.Box.BoxChild)(this.vboxMainWindow [this.hboxBottomWindow]));
		// Also packed from the end, keeping the button row at the bottom of the window content.
		w224.PackType = Gtk.PackType.End;
		w224.Position = 4;
		w224.Expand = false;
		w224.Fill = false;
		// The main stack goes into the outer viewport, the viewport into the outer scroller, and
		// the scroller becomes the window's child.
		w2.Add (this.vboxMainWindow);
		this.GtkScrolledWindow.Add (w2);
		this.Add (this.GtkScrolledWindow);
		// ShowAll on the child shows every widget created above in one call, so any widget that
		// should start hidden has to be hidden after Build returns.
		if ((this.Child != null)) {
			this.Child.ShowAll ();
		}
		// The window is shown before any handler is attached, so nothing set or shown during Build
		// reaches a handler.
		this.Show ();
		// Closing the window goes through OnDeleteEvent.
		this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
		this.buttonLogout.Clicked += new System.EventHandler (this.OnLogoutButton);
		// Toggled fires on every change of Active, whether it comes from a click or from code,
		// once this subscription exists.
		this.checkbuttonStabilizeLatency.Toggled += new System.EventHandler (this.OnCheckbuttonStabilizeLatencyClicked);
		// All four lock checks feed one handler, so the sender argument is the only thing that
		// tells which monitor row changed.
		this.checkButtonFixedEdidLockMonitor4.Toggled += new System.EventHandler (this.OnCheckButtonFixedEdidLockMonitorToggled);
		this.checkButtonFixedEdidLockMonitor3.Toggled += new System.EventHandler (this.OnCheckButtonFixedEdidLockMonitorToggled);
		this.checkButtonFixedEdidLockMonitor2.Toggled += new System.EventHandler (this.OnCheckButtonFixedEdidLockMonitorToggled);
		this.checkButtonFixedEdidLockMonitor1.Toggled += new System.EventHandler (this.OnCheckButtonFixedEdidLockMonitorToggled);
		// The four Update buttons share one handler in the same way, told apart by sender.
		this.buttonFixedEdidUpdateLockedMonitor4.Clicked += new System.EventHandler (this.OnButtonFixedEdidUpdateLockedMonitorClicked);
		this.buttonFixedEdidUpdateLockedMonitor3.Clicked += new System.EventHandler (this.OnButtonFixedEdidUpdateLockedMonitorClicked);
		this.buttonFixedEdidUpdateLockedMonitor2.Clicked += new System.EventHandler (this.OnButtonFixedEdidUpdateLockedMonitorClicked);
		this.buttonFixedEdidUpdateLockedMonitor1.Clicked += new System.EventHandler (this.OnButtonFixedEdidUpdateLockedMonitorClicked);
		// The four clear buttons likewise share a handler.
		this.buttonFixedEdidClearLockedMonitor4.Clicked += new System.EventHandler (this.OnButtonFixedEdidClearLockedMonitorClicked);
		this.buttonFixedEdidClearLockedMonitor3.Clicked += new System.EventHandler (this.OnButtonFixedEdidClearLockedMonitorClicked);
		this.buttonFixedEdidClearLockedMonitor2.Clicked += new System.EventHandler (this.OnButtonFixedEdidClearLockedMonitorClicked);
		this.buttonFixedEdidClearLockedMonitor1.Clicked += new System.EventHandler (this.OnButtonFixedEdidClearLockedMonitorClicked);
		// The reboot, wake and refresh buttons each get a handler of their own.
		this.buttonPointToPointTxReboot.Clicked += new System.EventHandler (this.OnPointToPointRebootTxButtonClicked);
		this.buttonPointToPointRxReboot.Clicked += new System.EventHandler (this.OnPointToPointRebootRxButtonClicked);
		this.buttonAttemptWakeup.Clicked += new System.EventHandler (this.OnAttemptWakeupClicked);
		this.buttonRefreshConnection.Clicked += new System.EventHandler (this.OnButtonRefreshConnectionClicked);
		// Apply, Cancel and OK are connected last.
		this.buttonApply.Clicked += new System.EventHandler (this.OnApplyButton);
		this.buttonCancel.Clicked += new System.EventHandler (this.OnCancelButton);
		this.buttonOK.Clicked += new System.EventHandler (this.OnOKButton);
	}
}
