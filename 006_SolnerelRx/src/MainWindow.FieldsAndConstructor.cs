/*
 * Builds and wires the receiver's full-screen GTK settings window: the constructor keeps the
 * Receiver, creates IProgress callbacks that forward device updates to handler methods, sizes,
 * colours and positions the window, then calls Build() before touching any widget field. It then
 * fills the transmitter list view and the OSD active-key list, groups the four fixed EDID monitor
 * rows, and subscribes handlers to Receiver events and to widget signals. Several widgets share
 * one handler, so the handler must work out which control fired. Key releases map Escape to cancel
 * and a Control key combination to an OSD grab. Closing the window disposes the Receiver before
 * the GTK main loop ends.
 */
using AppAndDevice;
using Solnerel.Rx;
using Solnerel.Types;
using KVMClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Gtk;
using Gdk;
using Mono.Unix;
using ServiceStack;

public partial class MainWindow: Gtk.Window
{	
	/// <summary>
	/// Starts false when the window is created; nothing in this constructor sets it.
	/// </summary>
	bool initDone = false;
	Receiver receiver;
    /// <summary>
    /// A fresh CancellationTokenSource is created with each window; the setter is public, so other
    /// code can replace it, and it should do so before anyone takes its Token.
    /// </summary>
    public System.Threading.CancellationTokenSource QuitToken { get; set; } = new System.Threading.CancellationTokenSource();
	/// <summary>
	/// Together with lastClickUuid, holds state about the most recent click on the transmitter
	/// list; both are read and written only outside this constructor.
	/// </summary>
	uint lastClickTime = 0;

    /// <summary>
    /// Fixed height, in pixels, for transmitter screenshot previews in the list.
    /// </summary>
    const uint TransmitterScreenshotPreviewHeight = 48;
    /// <summary>
    /// Starts as the "&lt;None&gt;" entry's id, which matches the "&lt;None&gt;" row selected at
    /// the end of the constructor.
    /// </summary>
    string lastClickUuid = NoneTxUuid;
    int encryptionCallNumber = 2;
    /// <summary>
    /// Counts Control-key screenshot grabs; only its value modulo 10 is used in the grab name, so
    /// names cycle through ten slots.
    /// </summary>
    uint screenshotCount = 0;

    /// <summary>
    /// Each IProgress field below is assigned once in the constructor and posts reports to the
    /// matching handler method.
    /// </summary>
    IProgress<UnitSnapshotWithProgressTypeEventArg> unitSnapshotUpdateProgress;
	IProgress<AppAndDevice.EventArgs<CommonInformation>> commonInformationChangedProgress;
    IProgress<AppAndDevice.EventArgs<RxInformation>> receiverInformationChangedProgress;
    IProgress<AppAndDevice.EventArgs<RxSettings>> receiverSettingsChangedProgress;
    IProgress<AppAndDevice.EventArgs<CommonSettings>> commonSettingsChangedProgress;
    IProgress<AppAndDevice.EventArgs<StatisticSample>> statisticsCreatedProgress;
    /// <summary>
    /// Declared without an initializer, so it starts as false.
    /// </summary>
    bool remoteTransmitterSelectionOnly;
    IProgress<AppAndDevice.EventArgs<string>> updateCurrentlySelectedTxInformationProgress;

    /// <summary>
    /// Created with the window and filled in the constructor with one entry per fixed EDID monitor
    /// row, indices 0 to 3.
    /// </summary>
    OSDAllFixedEdidSettingsControlsHolder fixedEdidSettingsControlsHolder = new OSDAllFixedEdidSettingsControlsHolder();

    System.Threading.Timer saveHotKeysSettingsTimer;
    /// <summary>
    /// Interval of 1.5 seconds for saveHotKeysSettingsTimer, which is declared but not created in
    /// this constructor.
    /// </summary>
    TimeSpan saveHotKeysSettingsTimerInterval = TimeSpan.FromSeconds(1.5);

    bool internalUpdate;

    /// <summary>
    /// Each widget field from here to the end of the list stays null until Build() runs; code that
    /// uses a widget must run after that call.
    /// </summary>
    Gtk.UIManager UIManager;
    Gtk.ScrolledWindow GtkScrolledWindow;
    Gtk.VBox vboxMainWindow;
    Gtk.HBox hboxTopMainWindow;
    Gtk.Label labelMainTitle;
    Gtk.VSeparator vseparatorMainTitle;
    Gtk.Label labelBoxName;
    Gtk.HBox hboxUserManagement;
    Gtk.Image imageUserIcon;
    Gtk.Label labelUserName;
    Gtk.Button buttonLogout;
    Gtk.HSeparator hseparatorTopWindow;
    Gtk.ScrolledWindow scrolledwindowMiddleMainWindow;
    Gtk.VBox vboxMiddleMainWindow;
    Gtk.Label labelBackChannelEncryption;
    Gtk.Label labelTransmitterListTitle;
    Gtk.HBox hboxTransmitterList;
    Gtk.ScrolledWindow GtkScrolledWindowTransmitterList;
    Gtk.TreeView treeviewTxList;
    Gtk.Expander expanderTransmitterInformation;
    Gtk.HBox hboxTransmitterInformationExt;
    Gtk.HBox hboxTransmitterInformationInt;
    Gtk.HBox hboxTransmitterInformationVideoIn1;
    Gtk.VBox vboxTransmitterInformationVideoIn1;
    Gtk.HBox hboxTransmitterInformationVideoIn1TitleArea;
    Gtk.Label labelTransmitterInformationVideoIn1Title;
    Gtk.Image imageTransmitterInformationVideoIn1Lock;
    Gtk.Label labelTransmitterInformationVideoIn1Status;
    Gtk.VSeparator vseparatorTransmitterVideoIn1;
    Gtk.HBox hboxTransmitterInformationVideoIn2;
    Gtk.VBox vboxTransmitterInformationVideoIn2;
    Gtk.HBox hboxTransmitterInformationVideoIn2TitleArea;
    Gtk.Label labelTransmitterInformationVideoIn2Title;
    Gtk.Image imageTransmitterInformationVideoIn2Lock;
    Gtk.Label labelTransmitterInformationVideoIn2Status;
    Gtk.VSeparator vseparatorTransmitterVideoIn2;
    Gtk.HBox hboxTransmitterInformationVideoIn3;
    Gtk.VBox vboxTransmitterInformationVideoIn3;
    Gtk.HBox hboxTransmitterInformationVideoIn3TitleArea;
    Gtk.Label labelTransmitterInformationVideoIn3Title;
    Gtk.Image imageTransmitterInformationVideoIn3Lock;
    Gtk.Label labelTransmitterInformationVideoIn3Status;
    Gtk.VSeparator vseparatorTransmitterVideoIn3;
    Gtk.HBox hboxTransmitterInformationVideoIn4;
    Gtk.VBox vboxTransmitterInformationVideoIn4;
    Gtk.HBox hboxTransmitterInformationVideoIn4TitleArea;
    Gtk.Label labelTransmitterInformationVideoIn4Title;
    Gtk.Image imageTransmitterInformationVideoIn4Lock;
    Gtk.Label labelTransmitterInformationVideoIn4Status;
    Gtk.VSeparator vseparatorTransmitterVideoIn4;
    Gtk.HBox hboxTransmitterInformationLineIn;
    Gtk.VBox vboxTransmitterInformationLineIn;
    Gtk.Label labelTransmitterInformationLineInTitle;
    Gtk.Label labelTransmitterInformationLineInStatus;
    Gtk.VSeparator vseparatorTransmitterLineIn;
    Gtk.Label GtkLabelExpanderTransmitterInformation;
    Gtk.Expander expanderSettings;
    Gtk.Notebook notebookSettings;
    Gtk.Notebook notebookAudioVideoSettings;
    Gtk.VBox vboxAudioVideoVolumeSettingsExt;
    Gtk.HBox hboxAudioVideoVolumeSettingsExt;
    Gtk.VBox vboxAudioVideoVolumeSettingsInt;
    Gtk.HBox hboxAudioVideoVolumeSettingsInt;
    Gtk.Table tableAudioVideoVolumeSettings;
    Gtk.CheckButton checkbuttonHeadphoneMute;
    Gtk.CheckButton checkbuttonLineInMute;
    Gtk.CheckButton checkbuttonLineOutMute;
    Gtk.CheckButton checkbuttonMicrophoneMute;
    Gtk.HScale hscaleHeadphoneVolume;
    Gtk.HScale hscaleLineInGain;
    Gtk.HScale hscaleLineOutVolume;
    Gtk.HScale hscaleMicrophoneGain;
    Gtk.Label labelHeadphoneVolume;
    Gtk.Label labelLineInGain;
    Gtk.Label labelLineOutVolume;
    Gtk.Label labelMicrophoneGain;
    Gtk.Label labelAudioVideoVolumeSettings;
    Gtk.HBox hboxAudioVideoMonitorsSettingsExt;
    Gtk.VBox vboxAudioVideoMonitorsSettingsExt;
    Gtk.HBox hboxAudioVideoMonitorsSettingsInt;
    Gtk.VBox vboxAudioVideoMonitorsSettingsInt;
    Gtk.CheckButton checkbuttonMaximizeVideoModeCompatibility;
    Gtk.CheckButton checkbuttonStabilizeLatency;
    Gtk.Label labelFixedEdidTitle;
    Gtk.Table tableFixedEdid;
    Gtk.Button buttonFixedEdidClearLockedMonitor1;
    Gtk.Button buttonFixedEdidClearLockedMonitor2;
    Gtk.Button buttonFixedEdidClearLockedMonitor3;
    Gtk.Button buttonFixedEdidClearLockedMonitor4;
    Gtk.Button buttonFixedEdidUpdateLockedMonitor1;
    Gtk.Button buttonFixedEdidUpdateLockedMonitor2;
    Gtk.Button buttonFixedEdidUpdateLockedMonitor3;
    Gtk.Button buttonFixedEdidUpdateLockedMonitor4;
    Gtk.CheckButton checkButtonFixedEdidLockMonitor1;
    Gtk.CheckButton checkButtonFixedEdidLockMonitor2;
    Gtk.CheckButton checkButtonFixedEdidLockMonitor3;
    Gtk.CheckButton checkButtonFixedEdidLockMonitor4;
    Gtk.Label labelFixedEdidMonitor1;
    Gtk.Label labelFixedEdidMonitor2;
    Gtk.Label labelFixedEdidMonitor3;
    Gtk.Label labelFixedEdidMonitor4;
    Gtk.Label labelAudioVideoMonitorsSettings;
    Gtk.HBox hboxAudioVideoAudioSourceSelectionExt;
    Gtk.VBox vboxAudioVideoAudioSourceSelectionExt;
    Gtk.HBox hboxAudioVideoAudioSourceSelectionInt;
    Gtk.VBox vboxAudioVideoAudioSourceSelectionInt;
    Gtk.Table tableAudioVideoAudioSourceSelection;
    Gtk.ComboBox comboboxBackChannelAudioSource;
    Gtk.ComboBox comboboxRxHeadphoneAudioSource;
    Gtk.ComboBox comboboxRxLineOutAudioSource;
    Gtk.Label labelBackChannelAudioSource;
    Gtk.Label labelHeadphoneAudioSource;
    Gtk.Label labelLineOutAudioSource;
    Gtk.Label labelAudioVideoAudioSourceSelectionSettings;
    Gtk.VBox vboxAudioVideoOtherSettings;
    Gtk.HBox hboxAudioVideoOtherSettingsButtons;
    Gtk.Button disableAudioButton;
    Gtk.Button enableAudioButton;
    Gtk.Label labelAudioVideoDisableAudioWarning;
    Gtk.Label labelAudioVideoOthersSettings;
    Gtk.Label labelAudioVideoSettings;
    Gtk.VBox vboxEDIDManagementSettingsExt;
    Gtk.HBox hboxEDIDManagementSettingsExt;
    Gtk.VBox vboxEDIDManagementSettingsInt;
    Gtk.Label labelEDIDSource;
    Gtk.RadioButton radiobuttonEDIDTx;
    Gtk.RadioButton radiobuttonEDIDMonitor;
    Gtk.RadioButton radiobuttonEDIDFile;
    Gtk.RadioButton radiobuttonEDIDList;
    Gtk.Label labelEDIDManagementSettings;
    Gtk.VBox vboxSecurity;
    Gtk.Label labelSecuritySettings;
    Gtk.HBox hboxRS232SettingsExt;
    Gtk.VBox vboxRS232SettingsExt;
    Gtk.HBox hboxRS232SettingsInt;
    Gtk.VBox vboxRS232SettingsInt;
    Gtk.Button buttonEditRs232Settings;
    Gtk.Table tableRS232Settings;
    Gtk.Label labelRs232BaudRate;
    Gtk.Label labelRs232BaudRateValue;
    Gtk.Label labelRs232DataBits;
    Gtk.Label labelRs232DataBitsValue;
    Gtk.Label labelRs232FlowControl;
    Gtk.Label labelRs232FlowControlValue;
    Gtk.Label labelRs232Parity;
    Gtk.Label labelRs232ParityValue;
    Gtk.Label labelRs232State;
    Gtk.Label labelRs232StateValue;
    Gtk.Label labelRs232StopBits;
    Gtk.Label labelRs232StopBitsValue;
    Gtk.Label labelRS232Settings;
    Gtk.HBox hboxOSDSettingsExt;
    Gtk.VBox vboxOSDSettingsExt;
    Gtk.VBox vboxOSDSettingsInt;
    Gtk.Label labelOSDKeySelection;
    Gtk.HBox hboxOSDKeyCombination;
    Gtk.HBox hboxDeadKeys;
    Gtk.VBox vboxLeftDeadKeys;
    Gtk.CheckButton checkbuttonOSDKeyLeftCtrl;
    Gtk.CheckButton checkbuttonOSDKeyLeftShift;
    Gtk.CheckButton checkbuttonOSDKeyLeftAlt;
    Gtk.CheckButton checkbuttonOSDKeyLeftWin;
    Gtk.VSeparator vseparator1;
    Gtk.VBox vboxRightDeadKeys;
    Gtk.CheckButton checkbuttonOSDKeyRightCtrl;
    Gtk.CheckButton checkbuttonOSDKeyRightShift;
    Gtk.CheckButton checkbuttonOSDKeyRightAlt;
    Gtk.CheckButton checkbuttonOSDKeyRightWin;
    Gtk.ScrolledWindow GtkScrolledWindowOSDKeyCombination;
    Gtk.TreeView treeviewActiveKey;
    Gtk.HBox hboxSavedKeyCombination;
    Gtk.Image imageOSDHotKey;
    Gtk.Label labelSetSettingsState;
    Gtk.Label labelLastKeyCombination;
    Gtk.Label labelOSDSettings;
    Gtk.HBox hboxPowerSettingsExt;
    Gtk.VBox vboxPowerSettingsExt;
    Gtk.HBox hboxPowerSettingsInt;
    Gtk.VBox vboxPowerSettingsInt;
    Gtk.CheckButton checkbuttonDisablePowerButton;
    Gtk.HBox hboxPowerRecoveryPolicy;
    Gtk.Label labelPowerRecoveryPolicy;
    Gtk.ComboBox comboboxPowerRecoveryPolicy;
    Gtk.Label labelPowerSettings;
    Gtk.Label GtkLabelSettings;
    Gtk.Expander expanderIoInfo;
    Gtk.HBox hboxIoInfo;
    Gtk.VSeparator vseparatorStart;
    Gtk.VBox vboxOutputInfoMonitor1;
    Gtk.Label labelTitleOutputInfoMonitor1;
    Gtk.Label labelOutputInfoMonitor1;
    Gtk.VSeparator vseparatorOutputInfoMonitor1;
    Gtk.VBox vboxOutputInfoMonitor2;
    Gtk.Label labelTitleOutputInfoMonitor2;
    Gtk.Label labelOutputInfoMonitor2;
    Gtk.VSeparator vseparatorOutputInfoMonitor2;
    Gtk.VBox vboxOutputInfoMonitor3;
    Gtk.Label labelTitleOutputInfoMonitor3;
    Gtk.Label labelOutputInfoMonitor3;
    Gtk.VSeparator vseparatorOutputInfoMonitor3;
    Gtk.VBox vboxOutputInfoMonitor4;
    Gtk.Label labelTitleOutputInfoMonitor4;
    Gtk.Label labelOutputInfoMonitor4;
    Gtk.VSeparator vseparatorOutputInfoMonitor4;
    Gtk.VBox vboxInputInfoMicrophone;
    Gtk.Label labelTitleInputInfoMicrophone;
    Gtk.Label labelInputInfoMicrophone;
    Gtk.VSeparator vseparatorInputInfoMicrophone;
    Gtk.VBox vboxInputInfoLineIn;
    Gtk.Label labelTitleInputInfoLineIn;
    Gtk.Label labelInputInfoLineIn;
    Gtk.VSeparator vseparatorInputInfoLineIn;
    Gtk.Label GtkLabelIoInfo;
    Gtk.Expander expanderDeviceInfo;
    Gtk.Table tableDeviceInfo;
    Gtk.Label labelDeviceInfoFirmwareVersion;
    Gtk.Label labelDeviceInfoModelNumber;
    Gtk.Label labelDeviceInfoSerialNumber;
    Gtk.Label labelDeviceInfoTemperature;
    Gtk.Label labelDeviceTemperatureTitle;
    Gtk.Label labelFirmwareVersionTitle;
    Gtk.Label labelModelNumberTitle;
    Gtk.Label labelSerialNumberTitle;
    Gtk.Label GtkLabelDeviceInfo;
    Gtk.Expander expanderNetworkInfo;
    Gtk.HBox hboxNetworkInformation;
    Gtk.VSeparator vseparatorNetworkInformationStart;
    Gtk.VBox vboxFirstNetworkConnector;
    Gtk.Label labelNetworlInfoRJ45Title;
    Gtk.Label labelNetworlInfoRJ45;
    Gtk.VSeparator vseparatorNetworkInformationSecond;
    Gtk.VBox vboxSecondNetworkConnector;
    Gtk.Label labelNetworkInfoSFPTitle;
    Gtk.Label labelNetworkInfoSFP;
    Gtk.Label GtkLabelNetworkInformation;
    Gtk.HSeparator hseparatorBottomWindow;
    Gtk.HBox hboxBottomWindow;
    Gtk.HBox hboxBottomWindowsImportExport;
    Gtk.Button buttonImportConfigFile;
    Gtk.Button buttonExportConfigFile;
    Gtk.Button buttonPointToPointTxReboot;
    Gtk.Button buttonPointToPointRxReboot;
    Gtk.Button buttonAttemptWakeup;
    Gtk.HBox hboxBottomWindowControlButton;
    Gtk.Button buttonRefreshConnection;
    Gtk.Button buttonApply;
    Gtk.Button buttonCancel;
    Gtk.Button buttonOK;

	/// <summary>
	/// Setup order matters: progress callbacks first, then window geometry and colour, then
	/// Build(), then widget changes, then event subscriptions, so no handler can run before its
	/// widgets and callbacks exist.
	/// </summary>
	public MainWindow(Receiver receiver): 
			base (Gtk.WindowType.Toplevel)
	{		
		this.receiver = receiver;

		// Progress<T> captures the SynchronizationContext current at construction and posts each
		// Report to it, so reports made from background code reach the handlers through that
		// context. Without a context, the callbacks run on the thread pool.
		unitSnapshotUpdateProgress = new Progress<UnitSnapshotWithProgressTypeEventArg>(
			(UnitSnapshotWithProgressTypeEventArg progressInfo) => 
			{
                // A null report is dropped; otherwise the snapshot and its progress type are
                // unpacked and handed to TxSnapshotUpdatedHandlerRun as two arguments.
                if (progressInfo != null)
                {
                    var unitSnapshot = progressInfo.UnitSnapshot;
                    var progressType = progressInfo.ProgressType;
				    TxSnapshotUpdatedHandlerRun(unitSnapshot, progressType);                
                }
			});

		commonInformationChangedProgress = new Progress<AppAndDevice.EventArgs<CommonInformation>>(
            (AppAndDevice.EventArgs<CommonInformation> progressInfo) =>
            {
                Common_InformationChangedProgressHandler(progressInfo);
            });

        receiverInformationChangedProgress = new Progress<AppAndDevice.EventArgs<RxInformation>>(
            (AppAndDevice.EventArgs<RxInformation> progressInfo) =>
            {
                Receiver_InformationChangedProgressHandler(progressInfo);
            });

        receiverSettingsChangedProgress = new Progress<AppAndDevice.EventArgs<RxSettings>>(
            (AppAndDevice.EventArgs<RxSettings> progressInfo) =>
            {
                Receiver_ReceiverSettingsChangedProgressHandler(progressInfo);
            });

        commonSettingsChangedProgress = new Progress<AppAndDevice.EventArgs<CommonSettings>>(
            (AppAndDevice.EventArgs<CommonSettings> progressInfo) =>
            {
                Receiver_CommonSettingsChangedProgressHandler(progressInfo);
            });

        statisticsCreatedProgress = new Progress<AppAndDevice.EventArgs<StatisticSample>>(
            (AppAndDevice.EventArgs<StatisticSample> progressInfo) =>
            {
                Receiver_StatisticCreatedProgressHandler(progressInfo);
            });

        updateCurrentlySelectedTxInformationProgress = new Progress<AppAndDevice.EventArgs<string>>(
            (AppAndDevice.EventArgs<string> progressInfo) =>
            {
                // The null-conditional compares the selected transmitter's Uuid with the reported
                // value. If nothing is selected and the report or its value is null, both sides
                // are null and compare equal, so the update still runs. A mismatch, such as a
                // report for a transmitter that is not selected, is ignored.
                if (GetSelectedTxInfo()?.Uuid == progressInfo?.Value)
                {
                    UpdateSelectedTxHandler();
                }
            });

        Decorated = true;
        this.BorderWidth = 6;

        // Resizing to the screen's width and height and then moving to (0, 0) makes the window
        // cover the whole screen.
        Resize(Screen.Width, Screen.Height);

		// The background colour comes from Receiver.OsdBackgroundColor, and its red, green and
		// blue parts are passed straight to Gdk.Color for the Normal state.
		var osdBackgroundColor = Receiver.OsdBackgroundColor;
		ModifyBg(
			Gtk.StateType.Normal, 
			new Gdk.Color(
				osdBackgroundColor.Red,
				osdBackgroundColor.Green,
				osdBackgroundColor.Blue
			)
		);

		Move(0, 0);

		// Builds the widgets; every widget field used from here on is touched only after this
		// call, so moving any such line above it would dereference an unassigned field.
		this.Build();
		// The title joins manufacturer and model name with a space and passes the joined text to
		// Catalog.GetString as the lookup key.
		this.Title = Catalog.GetString(Receiver.PersistentInfo.Manufacturer + " " + Receiver.PersistentInfo.ModelName);
		
		// The same manufacturer and model text is wrapped in Pango markup, extra-large and bold,
		// for the heading label.
		this.labelMainTitle.LabelProp = Catalog.GetString("<span size=\"x-large\"><b>" + Receiver.PersistentInfo.Manufacturer + " " + Receiver.PersistentInfo.ModelName + "</b></span>");
				
		// If the embedded cursor image is missing, the null check leaves the default cursor in
		// place. Otherwise the image becomes the root window's cursor, with its hotspot at pixel
		// (0, 0), the top-left corner.
		var cursorImage = Solnerel.Rx.Program.GetImageResource("Images.cursor24.png");
		if (cursorImage != null)
		{
			this.RootWindow.Cursor = new Gdk.Cursor(Display, cursorImage, 0, 0);
		}
		// The user icon image is scaled to 20 by 20 pixels with bilinear filtering; a missing
		// resource leaves imageUserIcon unchanged.
		var neutralUserImage = Solnerel.Rx.Program.GetImageResource("Images.Gender Neutral User-40.png");
		if (neutralUserImage != null)
		{
            imageUserIcon.Pixbuf = neutralUserImage.ScaleSimple(20, 20, Gdk.InterpType.Bilinear);
		}

        // Apply, import and export are hidden right after Build(); they stay hidden unless other
        // code shows them.
        buttonApply.Hide();
        buttonImportConfigFile.Hide();
        buttonExportConfigFile.Hide();

        // build data for all fixed EDID controls
        fixedEdidSettingsControlsHolder.AddFixedEdidSettingsControl(0, labelFixedEdidMonitor1,
                                                                    checkButtonFixedEdidLockMonitor1,
                                                                    buttonFixedEdidUpdateLockedMonitor1,
                                                                    buttonFixedEdidClearLockedMonitor1);
        // Index n pairs with the widgets for monitor n + 1, so indices 0 to 3 cover monitors 1 to
        // 4. Each call passes one row's label, lock check box, update button and clear button.
        fixedEdidSettingsControlsHolder.AddFixedEdidSettingsControl(1, labelFixedEdidMonitor2,
                                                                    checkButtonFixedEdidLockMonitor2,
                                                                    buttonFixedEdidUpdateLockedMonitor2,
                                                                    buttonFixedEdidClearLockedMonitor2);
        fixedEdidSettingsControlsHolder.AddFixedEdidSettingsControl(2, labelFixedEdidMonitor3,
                                                                    checkButtonFixedEdidLockMonitor3,
                                                                    buttonFixedEdidUpdateLockedMonitor3,
                                                                    buttonFixedEdidClearLockedMonitor3);
        fixedEdidSettingsControlsHolder.AddFixedEdidSettingsControl(3, labelFixedEdidMonitor4,
                                                                    checkButtonFixedEdidLockMonitor4,
                                                                    buttonFixedEdidUpdateLockedMonitor4,
                                                                    buttonFixedEdidClearLockedMonitor4);

        // Build the TreeView for the TX List
        var txListStore = new ListStore(typeof(TransmitterInfo));

        // The list uses one column holding seven cell renderers packed left to right, none
        // expanding: availability icon, name, a general image, then screenshot slots 0 to 3. Each
        // row holds only a TransmitterInfo object, and each renderer's data function derives what
        // it draws from that object.
        var renderColumn = new TreeViewColumn();

        // Render type of transmitter

        var txTypeRenderer = new CellRendererPixbuf();
        renderColumn.PackStart(txTypeRenderer, false);
        renderColumn.SetCellDataFunc(txTypeRenderer, new CellLayoutDataFunc(RenderTxAvailability));

        // Render transmitter name
        var txNameRenderer = new CellRendererText();
        renderColumn.PackStart(txNameRenderer, false);
        renderColumn.SetCellDataFunc(txNameRenderer, new CellLayoutDataFunc(RenderTxName));
        
        // Render images (Special transmitter: Monitor; Transmitter with screenshot information: Monitor layout
        // one or more screenshots aligned common data.

        var txImagesRenderer = new CellRendererPixbuf();
        renderColumn.PackStart(txImagesRenderer, false);
        renderColumn.SetCellDataFunc(txImagesRenderer, new CellLayoutDataFunc(RenderPixBuf));

        var txImages0Renderer = new CellRendererPixbuf();
        renderColumn.PackStart(txImages0Renderer, false);
        renderColumn.SetCellDataFunc(txImages0Renderer, new CellLayoutDataFunc(RenderTxScreenshot0));

        var txImages1Renderer = new CellRendererPixbuf();
        renderColumn.PackStart(txImages1Renderer, false);
        renderColumn.SetCellDataFunc(txImages1Renderer, new CellLayoutDataFunc(RenderTxScreenshot1));

        var txImages2Renderer = new CellRendererPixbuf();
        renderColumn.PackStart(txImages2Renderer, false);
        renderColumn.SetCellDataFunc(txImages2Renderer, new CellLayoutDataFunc(RenderTxScreenshot2));

        var txImages3Renderer = new CellRendererPixbuf();
        renderColumn.PackStart(txImages3Renderer, false);
        renderColumn.SetCellDataFunc(txImages3Renderer, new CellLayoutDataFunc(RenderTxScreenshot3));

        // Finally append the render column

        renderColumn.Sizing = TreeViewColumnSizing.Autosize;
        // The column autosizes, so its width follows the widest rendered row.
        treeviewTxList.AppendColumn(renderColumn);

        // Rows are TransmitterInfo instances, and the first row added is the "<None>" entry built
        // from NoneTxName. Code that walks the store should expect that row at the top.
        treeviewTxList.Model = txListStore;

        // add initial "<None>" selection

        txListStore.AppendValues(new TransmitterInfo(NoneTxName));

        // Selection, key-release and button-release handlers are attached before the first row is
        // selected, so the initial selection of "<None>" also goes through
        // ChangedTxListSelectionHandler.
        treeviewTxList.Selection.Changed += ChangedTxListSelectionHandler;
        treeviewTxList.KeyReleaseEvent += OnTxListKeyReleased;
        treeviewTxList.ButtonReleaseEvent += OnTxListButtonReleased;

        // select the first entry ("<None>")

        TreeIter iter;

        // GetIterFirst succeeds here because the "<None>" row was just added; it is then selected
        // and keyboard focus is put on the list.
        if (txListStore.GetIterFirst(out iter))
        {
            treeviewTxList.Selection.SelectIter(iter);
            this.Focus = treeviewTxList;
        }

        // enables tooltips to particular transmitter
        treeviewTxList.HasTooltip = true;
        // HasTooltip must be true for GTK to raise QueryTooltip; QueryTooltips then builds the
        // text for the row under the pointer.
        treeviewTxList.QueryTooltip += QueryTooltips;

        // build OSD key table

        BuildTreeViewActiveKey();

        // Hook up event handlers

        EnterNotifyEvent += Handle_EnterNotifyEvent;

		// Receiver events are hooked last, after the widgets, stores and progress callbacks exist.
		// Both CommonSettingsChangedAutonomously and CommonSettingsChanged go to the same handler,
		// so that handler cannot tell which one fired.
		receiver.CommonInformationChanged += Common_InformationChangedHandler;
        receiver.ReceiverInformationChanged += Receiver_InformationChangedHandler;
        receiver.CommonSettingsChangedAutonomously += Receiver_CommonSettingsChangedHandler;
        receiver.CommonSettingsChanged += Receiver_CommonSettingsChangedHandler;
        receiver.ReceiverSettingsChanged += Receiver_ReceiverSettingsChangedHandler;
        receiver.AutoLoginUserChanged += Receiver_AutoLoginUserChangedHandler;

        receiver.NotifyUser += ReceiverNotifyUserHandler;
        receiver.ShowingOSD += ShowingOSDHandler;
        receiver.LoginWindowRequested += ReceiverLoginWindowRequestedHandler;

        receiver.StatisticsCreated += Receiver_StatisticCreatedHandler;

        // All four mute check boxes share OnMuteButtonClicked, so the handler has to tell them
        // apart by sender.
        checkbuttonHeadphoneMute.Clicked += OnMuteButtonClicked;
        checkbuttonLineInMute.Clicked += OnMuteButtonClicked;
        checkbuttonLineOutMute.Clicked += OnMuteButtonClicked;
        checkbuttonMicrophoneMute.Clicked += OnMuteButtonClicked;

        // The four level sliders for headphone, line out, line in and microphone share
        // OnHScaleValueChanged, which likewise has to use the sender.
        hscaleHeadphoneVolume.ValueChanged += OnHScaleValueChanged;
        hscaleLineOutVolume.ValueChanged += OnHScaleValueChanged;
        hscaleLineInGain.ValueChanged += OnHScaleValueChanged;
        hscaleMicrophoneGain.ValueChanged += OnHScaleValueChanged;

        // All eight modifier check boxes (left and right Ctrl, Shift, Alt and Win) share
        // OnOSDSettingsIntChanged with the active-key list's selection, so any change to the hot
        // key combination goes through one handler.
        checkbuttonOSDKeyLeftAlt.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyLeftShift.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyLeftCtrl.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyLeftWin.Clicked += OnOSDSettingsIntChanged;

        checkbuttonOSDKeyRightAlt.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyRightShift.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyRightCtrl.Clicked += OnOSDSettingsIntChanged;
        checkbuttonOSDKeyRightWin.Clicked += OnOSDSettingsIntChanged;
	}

    /// <summary>
    /// Fills the "Active Key" list from KeyTranslator.StringFromExtioSettings, skipping its first
    /// value. For example, a map with 5 entries gives 4 rows. The map needs at least one entry,
    /// because with zero entries GetRange(1, -1) throws ArgumentOutOfRangeException. Row order
    /// follows the order in which the map's Values collection is enumerated.
    /// </summary>
    void BuildTreeViewActiveKey()
    {
        // Build class for table
        var activeKeyStore = new ListStore(typeof(string));

        // Finally append the render column
        TreeViewColumn renderTreeViewColumn = new TreeViewColumn();
        CellRendererText keyNameRenderer = new CellRendererText();

        renderTreeViewColumn.Title = Catalog.GetString("Active Key");
        renderTreeViewColumn.PackStart(keyNameRenderer, false);
        // The store holds plain strings; RenderOSDKey decides how each string is shown.
        renderTreeViewColumn.SetCellDataFunc(keyNameRenderer, new CellLayoutDataFunc(RenderOSDKey));

        treeviewActiveKey.AppendColumn(renderTreeViewColumn);

        treeviewActiveKey.Model = activeKeyStore;

        foreach (var keyNameInGUI in Solnerel.Rx.KeyTranslator.StringFromExtioSettings.Values.ToList().GetRange(1, (Solnerel.Rx.KeyTranslator.StringFromExtioSettings.Count - 1)))
        {
            activeKeyStore.AppendValues(keyNameInGUI);
        }

        // Selection changes in this list go to the same handler as the modifier check boxes, so
        // picking a key and ticking a modifier are handled alike.
        treeviewActiveKey.Selection.Changed += OnOSDSettingsIntChanged;
    }

    /// <summary>
    /// Runs on every key release in the window, and the base handler is always called afterwards,
    /// so default key handling still happens after either special case.
    /// </summary>
    protected override bool OnKeyReleaseEvent(Gdk.EventKey eventKey)
	{
		if ((int)eventKey.Key == 65307) // ESC
		{
			// Escape goes through the same path as the Cancel button, with a new EventArgs
			// standing in for the button's arguments.
			OnCancelButton(this, new EventArgs());
		}
        else if((int)eventKey.Key == 65377 && eventKey.State == Gdk.ModifierType.ControlMask )
        {
            // The exact comparison with ControlMask means this branch runs only when Control is
            // the sole modifier held. The grab name uses the count modulo 10; for example, when
            // screenshotCount is 11 the name is "osd-screenshot-1", and the count then becomes 12,
            // so the eleventh grab overwrites the first slot's name.
            receiver.GrabOSD("osd-screenshot-" + (screenshotCount%10));
            ++screenshotCount;
        }
		return base.OnKeyReleaseEvent(eventKey);
	}

	/// <summary>
	/// The Receiver is disposed before the main loop is told to quit. Setting RetVal to true marks
	/// the delete event handled, so GTK skips its default destroy of the window and the application
	/// exits through Application.Quit.
	/// </summary>
	protected void OnDeleteEvent (object sender, DeleteEventArgs a)
	{
		receiver.Dispose();
		Application.Quit ();
		a.RetVal = true;
	}

	protected void OnApplyButton(object sender, System.EventArgs e)
	{
	}
}
