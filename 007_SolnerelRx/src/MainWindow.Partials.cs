/*
 * Builds the receiver main window and keeps its small helpers next to it. The constructor pulls
 * the receiver controller and the controllers dictionary from the init data set. It initializes
 * and wires those controllers, then creates the network scanner, an idle save timer and three
 * Progress reporters, and dresses the widgets with icons, tooltips and localized text. Audit
 * logging attaches a forwarding lambda to each listed widget event. Language data is rebuilt into
 * a string cache that is cleared first on each call, so the call can repeat. The remaining helpers
 * map tree view columns to list store columns and add a rotation offset to a monitor orientation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Rx.Interfaces;
using Solnerel.Types;
using Gdk;
using Gtk;
using Images;
using Utilities.Device;
using IWidget = Gtk.Widget;

namespace Solnerel.Rx
{
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Fixed interval of one and a half seconds, kept as a TimeSpan.
        /// </summary>
        private readonly TimeSpan saveHotKeysSettingsTimerInterval = TimeSpan.FromSeconds(1.5);
        /// <summary>
        /// Keyed by an integer, with each value pairing a Pixbuf with its PixbufRotation and
        /// Orientation. The dictionary starts with capacity for four entries and grows if more keys
        /// are added.
        /// </summary>
        private readonly Dictionary<int, (Pixbuf, PixbufRotation, Orientation Orientation)> monitorsPixbuf = new Dictionary<int, (Pixbuf, PixbufRotation, Orientation)>(4);
        /// <summary>
        /// Maps each network congestion control level to its display text. Nothing in this
        /// constructor fills it.
        /// </summary>
        private readonly Dictionary<NetworkCongestionControlLevel, string> networkCongestionToLocalizedString = new Dictionary<NetworkCongestionControlLevel, string>();
        /// <summary>
        /// Starts at Display1 until another output is chosen.
        /// </summary>
        private RxDisplayOutputId latestSelectedDisplayOutput = RxDisplayOutputId.Display1;
        /// <summary>
        /// Holds UUID strings in a set, so adding the same UUID twice keeps a single entry.
        /// </summary>
        private readonly HashSet<string> p2pFirmwareVersionValidatedUuids = new HashSet<string>();

        /// <summary>
        /// Maps a visible column index to its list store column by adding one: column 0 reads store
        /// column 1 and column 4 reads store column 5. Any other index, negative ones included,
        /// gives -1, so callers must check for -1 before using the result as a store column.
        /// </summary>
        internal static int ConvertTreeViewColumnIndexToListStoreIndex(int treeViewColumnIndex)
        {
            switch (treeViewColumnIndex)
            {
                case 0:
                    return 1;
                case 1:
                    return 2;
                case 2:
                    return 3;
                case 3:
                    return 4;
                case 4:
                    return 5;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Subscribes one anonymous lambda per listed widget event, and each lambda passes the
        /// sender, the event args and the event's name to PrintAuditHandler. Because the lambdas
        /// are anonymous, -= cannot detach them later. A newly added widget is audited only if a
        /// line for it is added here.
        /// </summary>
        protected override void AttachHandlersForAudit()
        {
            MainWindow_Button_Logout.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_UpdateAllMirrorSettings.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_LanguageKeyboard.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Notebook_Middle.SwitchPage += (o, e) => PrintAuditHandler(o, e, "SwitchPage");
            MainWindow_Entry_Search.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Entry_Search.FocusInEvent += (o, e) => PrintAuditHandler(o, e, "FocusInEvent");
            MainWindow_Entry_Search.KeyReleaseEvent += (o, e) => PrintAuditHandler(o, e, "KeyReleaseEvent");
            MainWindow_Eventbox_ClearCrossTxSearch.ButtonPressEvent += (o, e) => PrintAuditHandler(o, e, "ButtonPressEvent");
            MainWindow_Eventbox_ClearCrossTxSearch.ButtonReleaseEvent += (o, e) => PrintAuditHandler(o, e, "ButtonReleaseEvent");
            MainWindow_Entry_SearchStreams.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Entry_SearchStreams.FocusInEvent += (o, e) => PrintAuditHandler(o, e, "FocusInEvent");
            MainWindow_Entry_SearchStreams.KeyReleaseEvent += (o, e) => PrintAuditHandler(o, e, "KeyReleaseEvent");
            MainWindow_Eventbox_ClearCrossSearchStreams.ButtonPressEvent += (o, e) => PrintAuditHandler(o, e, "ButtonPressEvent");
            MainWindow_Eventbox_ClearCrossSearchStreams.ButtonReleaseEvent += (o, e) => PrintAuditHandler(o, e, "ButtonReleaseEvent");
            MainWindow_Iconview_Streams.ButtonReleaseEvent += (o, e) => PrintAuditHandler(o, e, "ButtonReleaseEvent");
            MainWindow_Iconview_Streams.KeyReleaseEvent += (o, e) => PrintAuditHandler(o, e, "KeyReleaseEvent");
            MainWindow_Iconview_Streams.SelectionChanged += (o, e) => PrintAuditHandler(o, e, "SelectionChanged");
            MainWindow_Notebook_Settings.SwitchPage += (o, e) => PrintAuditHandler(o, e, "SwitchPage");
            MainWindow_Button_ResetHeadphone.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_MuteHeadphone.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ResetLineIn.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_MuteLineIn.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ResetLineOut.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_MuteLineOut.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ResetMicrophone.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_MuteMicrophone.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_IconView_PhysicalLayoutPreview.SelectionChanged +=
                (o, e) => PrintAuditHandler(o, e, "SelectionChanged");
            MainWindow_Button_DigitizerIdentificationDialog.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_FixedEdidUpdateLockedMonitor.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_FixedEdidClearLockedMonitor.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_CheckButton_FixedEdidLockMonitor.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_CheckButton_FixedEdidAudioPresent.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ClockwiseRotation.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_CounterclockwiseRotation.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_MaximizeVideoModeCompatibility.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_EnableAdvancedDisplayModes.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_StabilizeLatency.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_EnableMonitorPowerSaving.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_SpinButton_MonitorPowerSavingDelay.KeyPressEvent += (o, e) => PrintAuditHandler(o, e, "KeyPressEvent");
            MainWindow_SpinButton_MonitorPowerSavingDelay.ValueChanged += (o, e) => PrintAuditHandler(o, e, "ValueChanged");
            MainWindow_Checkbutton_OsdVisibilityDisplay1.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_OsdVisibilityDisplay2.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_OsdVisibilityDisplay3.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_OsdVisibilityDisplay4.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_EnableHDCP.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_AllowTxLocalConsole.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ChangeLinkRedundancy.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_PointToPointRxReboot.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_PointToPointTxReboot.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_PointToPointBothReboot.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Checkbutton_SuppressNoKeyboardLedBlinking.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Entry_MTU.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Button_ApplyMTU.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_ComboBox_SRT.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_ComboBox_VPN_Authentication.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Button_VPNLogin.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Entry_VPN_Secret.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Entry_VPN_SecretId.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_ToggleButton_ShowSecret.Toggled += (o, e) => PrintAuditHandler(o, e, "Toggled");
            MainWindow_Button_Done_VPN_Authentication.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ChangeAuthentication.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_VpnResetSecrets.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Import_VPN_Configuration.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Cancel_VPN_Configuration.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ConfigureVPN.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Entry_MTU_VPN.Changed += (o, e) => PrintAuditHandler(o, e, "Changed");
            MainWindow_Button_ApplyMTU_VPN.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_AttemptWakeup.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_EnableTxP2P.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Close.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Logs.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Audits.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_VPN_Connect.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_VPN_Disconnect.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ScanNetwork.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_CancelScanNetwork.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_RefreshConnection.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Disconnect.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_Connect.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_DisconnectDynamic.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
            MainWindow_Button_ConnectDynamic.Clicked += (o, e) => PrintAuditHandler(o, e, "Clicked");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Solnerel.Rx.MainWindow"/> class.
        /// </summary>
        public MainWindow(InitDataSet initDataSet)
            : base(initDataSet)
        {
            // Kept in a local because it is needed only for the cast below.
            var receiverController = initDataSet.Receiver;
            // The as cast gives null when the receiver controller does not implement
            // IActionOnTxInPointToPointClient, so later users of this field must allow for null.
            actionOnTxInPointToPointClient = receiverController as IActionOnTxInPointToPointClient;
            // This assignment has to come before InitializeControllers and
            // AttachControllersHandlers, which both receive this dictionary.
            controllersByName = initDataSet.ControllersByTypeName;

            // Controllers are initialized before their handlers are attached further down.
            InitializeControllers(controllersByName);
            documentManager = new DocumentManager();

            // Fetches the TxMonitorController from the same dictionary and hands it to the scanner
            // together with the saved IPv4 and IPv6 address and network lists.
            var desiredTxMonitor = controllersByName.GetCastValueOfType<TxMonitorController>();
            var latestRxSettings = initDataSet.LatestRxSettings;
            networkScanner = new NetworkScanner(desiredTxMonitor, latestRxSettings.IPV4AddressesToScan,
                latestRxSettings.IPV6AddressesToScan, latestRxSettings.IPV4NetworksToScan);

            AttachControllersHandlers(controllersByName);
            // The due time and period are both infinite, so the timer is created stopped and never
            // runs SaveLocalSettingsTimerCallback until its Change method is called.
            saveLocalSettingsTimer = new System.Threading.Timer(SaveLocalSettingsTimerCallback, null,
                System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);

            // Progress<T> captures the SynchronizationContext that is current while it is
            // constructed and posts each report through it, or to the thread pool when there is
            // none. Creating these in the constructor is what ties report handling to the
            // constructing thread's context.
            connectableItemChangedProgress = new Progress<ListStoreItemChangedEventArgs>(ConnectableItemChangedProgressHandler);
            connectedItemChangedProgress = new Progress<EventArgs<ConnectionStateData>>(ConnectedItemChangedProgressHandler);
            statisticsCreatedProgress = new Progress<EventArgs<StatisticSample>>(StatisticCreatedProgressHandler);

            // One localized tooltip is shared by the plain MTU entry and the VPN MTU entry.
            var mtuEntryTooltip = StringHelper.LoadString("MainWindow_Entry_TooltipMTU");
            MainWindow_Entry_MTU.TooltipText = mtuEntryTooltip;
            MainWindow_Entry_MTU_VPN.TooltipText = mtuEntryTooltip;

            // Each clear cross gets a normal image and a prelight image, and its event box gets
            // the ClearContent tooltip.
            MainWindow_Image_ClearCrossTxSearch.Pixbuf = new Pixbuf(SharedResources.Images.Clear.AsSharedStream);
            MainWindow_Image_ClearCrossTxSearch_Prelight.Pixbuf = new Pixbuf(SharedResources.Images.ClearPreLight.AsSharedStream);
            MainWindow_Eventbox_ClearCrossTxSearch.TooltipText = StringHelper.LoadString("ClearContent");

            MainWindow_Image_ClearCrossSearchStreams.Pixbuf = new Pixbuf(SharedResources.Images.Clear.AsSharedStream);
            MainWindow_Image_ClearCrossSearchStreams_Prelight.Pixbuf = new Pixbuf(SharedResources.Images.ClearPreLight.AsSharedStream);
            MainWindow_Eventbox_ClearCrossSearchStreams.TooltipText = StringHelper.LoadString("ClearContent");

            // Both Apply buttons use the stock gtk-go-forward icon at button size.
            MainWindow_Button_ApplyMTU.Image = new Gtk.Image("gtk-go-forward", IconSize.Button);
            MainWindow_Button_ApplyMTU_VPN.Image = new Gtk.Image("gtk-go-forward", IconSize.Button);

            var toggleSecretVisibilityTooltip = StringHelper.LoadString("MainWindow_ToggleButton_TooltipToggleSecretVisibility");
            MainWindow_ToggleButton_ShowSecret.TooltipText = toggleSecretVisibilityTooltip;
            // HidePwd is scaled to 16 by 16 pixels with bilinear interpolation before it is
            // wrapped in an image.
            MainWindow_ToggleButton_ShowSecret.Image = new Gtk.Image(HidePwd.ScaleSimple(16, 16, InterpType.Bilinear));

            var replaceIconPixbuf = new Pixbuf(SharedResources.Images.Replace.AsSharedStream);
            // The replace icon is decoded once and scaled to 24 by 24 pixels for the VPN login
            // button.
            MainWindow_Button_VPNLogin.Image = new Gtk.Image(replaceIconPixbuf.ScaleSimple(24, 24, InterpType.Bilinear));
            var vpnLoginTooltip = StringHelper.LoadString("MainWindow_Button_TooltipVPNLogin");
            MainWindow_Button_VPNLogin.TooltipText = vpnLoginTooltip;

            MainWindow_Button_CounterclockwiseRotation.Image = new Gtk.Image(CounterclockwiseRotationImage);
            MainWindow_Button_ClockwiseRotation.Image = new Gtk.Image(ClockwiseRotationImage);

            MainWindow_Image_Info.Pixbuf = new Pixbuf(SharedResources.Images.InfoCircleInBlue.AsSharedStream);

            // With several languages available, the button shows a keyboard with a globe at 40 by
            // 18 pixels. Otherwise it shows a plain keyboard at 30 by 20 pixels and the current
            // language label is hidden.
            if (LanguageHelper.Instance.MultipleLanguageSupport)
            {
                var pixbuf = new Pixbuf(SharedResources.Images.KeyboardAndGlobeInBlack.AsSharedStream);
                MainWindow_Button_LanguageKeyboard.Image = new Gtk.Image(pixbuf.ScaleSimple(40, 18, InterpType.Bilinear));
            }
            else
            {
                var pixbuf = new Pixbuf(SharedResources.Images.KeyboardInBlack.AsSharedStream);
                MainWindow_Button_LanguageKeyboard.Image = new Gtk.Image(pixbuf.ScaleSimple(30, 20, InterpType.Bilinear));

                // remove Label, it's not used when there is only one language
                MainWindow_Label_CurrentLanguage.NoShowAll = true;
                // NoShowAll, set just above, stops a later ShowAll on a parent from making this
                // label visible again after Hide.
                MainWindow_Label_CurrentLanguage.Hide();
            }

            // The same byte array feeds four separate Pixbuf constructions, one for each video
            // input lock image.
            var edidTooltipBytes = SharedResources.Images.FixedEdid.AsBytes;
            MainWindow_Image_AggregationInfoVideoIn1LockTooltip.Pixbuf = new Pixbuf(edidTooltipBytes);
            MainWindow_Image_AggregationInfoVideoIn2LockTooltip.Pixbuf = new Pixbuf(edidTooltipBytes);
            MainWindow_Image_AggregationInfoVideoIn3LockTooltip.Pixbuf = new Pixbuf(edidTooltipBytes);
            MainWindow_Image_AggregationInfoVideoIn4LockTooltip.Pixbuf = new Pixbuf(edidTooltipBytes);

            // Subscribes OnContainerHidden to the Hidden event of each container that
            // GetAllContainers returns for this window.
            GetAllContainers(this).ForEach(c => c.Hidden += OnContainerHidden);

            // Sets the closability state to false for every AutoCloseDialog value except
            // WizardWindow, whose entry this loop leaves unchanged.
            foreach (var dialog in Enum.GetValues(typeof(AutoCloseDialog)).Cast<AutoCloseDialog>())
            {
                if (dialog != AutoCloseDialog.WizardWindow)
                {
                    ClosabilityStateByAutoCloseDialogItem[dialog] = false;
                }
            }

            // The Realized subscription is made before the HandleWindow check below.
            MainWindow_VPaned_MiddleWindow.Realized += OnVPanedMiddleWindowRealized;

            // HandleWindow is null until the paned is realized, so the double-arrow resize cursor
            // is set here only when the paned is already realized, and this step is skipped
            // otherwise.
            if (MainWindow_VPaned_MiddleWindow.HandleWindow != null)
            {
                MainWindow_VPaned_MiddleWindow.HandleWindow.Cursor = new Cursor(CursorType.SbVDoubleArrow);
            }

            // Sets up the dynamic streams icon view, the info item icon view and the connection
            // tree view, in that order.
            InitializeIconviewDynamicStreams();
            InitializeIconviewInfoItem();
            InitializeTreeviewConnection();

            // Selects the first tab of the middle notebook, then applies the theme to the whole
            // window as the last constructor step.
            GtkHelper.SelectTab(MainWindow_Notebook_Middle, 0);
            GtkHelper.ApplyTheme(this);
        }

        /// <summary>
        /// Calls the base setup first and then refills the window's localized string cache. Because
        /// the cache is cleared before the Add calls, the method can run again without meeting keys
        /// that are already present.
        /// </summary>
        protected override void InitializeLanguageData()
        {
            base.InitializeLanguageData();

            CachedMainWindowStrings.Clear();
            CachedMainWindowStrings.Add("NoVideo", StringHelper.LoadString("NoVideo"));
            CachedMainWindowStrings.Add("NoAudio", StringHelper.LoadString("NoAudio"));
            CachedMainWindowStrings.Add("AudioDisabled", StringHelper.LoadString("AudioDisabled"));
            CachedMainWindowStrings.Add("NotDetected", StringHelper.LoadString("NotDetected"));
            CachedMainWindowStrings.Add("Disconnected", StringHelper.LoadString("Disconnected"));
            // Several cache keys differ from their resource names. For example, ConnectButton
            // loads MainWindow_Button_Connect_Connect and SourceTitle_MU loads
            // MainWindow_Label_TxTitle_MU, so lookups must use the cache key.
            CachedMainWindowStrings.Add("ReportedAs_MU", StringHelper.LoadString("ReportedAs_MU"));
            CachedMainWindowStrings.Add("AudioDetected", StringHelper.LoadString("AudioDetected"));
            CachedMainWindowStrings.Add("StreamCaptured_MU", StringHelper.LoadString("StreamCaptured_MU"));
            CachedMainWindowStrings.Add("StreamCapturedAudio", StringHelper.LoadString("StreamCapturedAudio"));
            CachedMainWindowStrings.Add("AudioConnected", StringHelper.LoadString("AudioConnected"));
            CachedMainWindowStrings.Add("AudioNotConnected", StringHelper.LoadString("AudioNotConnected"));
            CachedMainWindowStrings.Add("ConnectedStringFormat", StringHelper.LoadString("ConnectedStringFormat"));
            CachedMainWindowStrings.Add("NetworkInfo_Connected", StringHelper.LoadString("NetworkInfo_Connected"));
            CachedMainWindowStrings.Add("NetworkInfo_Disconnected", StringHelper.LoadString("NetworkInfo_Disconnected"));
            CachedMainWindowStrings.Add("FixedEDID", StringHelper.LoadString("FixedEDID"));
            CachedMainWindowStrings.Add("DefaultValue", StringHelper.LoadString("DefaultValue"));
            CachedMainWindowStrings.Add("ClearContent", StringHelper.LoadString("ClearContent"));
            CachedMainWindowStrings.Add("Audio", StringHelper.LoadString("Audio"));
            // Loads the text through the enum overload of LoadString, with false as its second
            // argument, and stores it under a string key.
            CachedMainWindowStrings.Add("RxBackChannelAudioSource_Disabled", StringHelper.LoadString(RxBackChannelAudioSource.Disabled, false));
            // The format is filled in now with the decorated firmware revision, or with "unknown
            // version" when LatestCommonInformation or its revision is null. The cached text keeps
            // that value until this method runs again.
            CachedMainWindowStrings.Add("FirmwareVersionMismatch", string.Format(StringHelper.LoadString("FirmwareVersionMismatchFormat"), LatestCommonInformation?.DecoratedFirmwareRevision ?? "unknown version"));
            CachedMainWindowStrings.Add("NoSourceAvailable", StringHelper.LoadString("NoSourceAvailable"));
            CachedMainWindowStrings.Add("InputsAndOutputsTitle_MU", StringHelper.LoadString("InputsAndOutputsTitle_MU"));
            CachedMainWindowStrings.Add("InputsTitle_MU", StringHelper.LoadString("InputsTitle_MU"));
            CachedMainWindowStrings.Add("ConnectButton", StringHelper.LoadString("MainWindow_Button_Connect_Connect"));
            CachedMainWindowStrings.Add("NoSeamlessMouseWarning", StringHelper.LoadString("MainWindow_Label_NoSeamlessMouseWarning"));
            CachedMainWindowStrings.Add("SourceTitleFormat_MU", StringHelper.LoadString("MainWindow_Label_TxTitleFormat_MU"));
            CachedMainWindowStrings.Add("SourceTitle_MU", StringHelper.LoadString("MainWindow_Label_TxTitle_MU"));
            // Congestion control strings are built after the main cache is refilled.
            InitializeNetworkCongestionControlStrings();
        }

        /// <summary>
        /// Runs the base setup first, then fills this window's VPN authentication combo box through
        /// the overload, passing false.
        /// </summary>
        protected override void InitializeComboboxVpnAuthenticationString()
        {
            base.InitializeComboboxVpnAuthenticationString();
            InitializeComboboxVpnAuthenticationString(MainWindow_ComboBox_VPN_Authentication, false);
        }

        /// <summary>
        /// Adds the two orientations as integers and treats 360 as a full turn. For example, 270
        /// plus 180 gives 450, and one subtraction of 360 turns it into 90. A sum of 270 plus 90
        /// gives exactly 360, which becomes 0.
        /// </summary>
        private static Utilities.Device.MonitorOrientation ComputeNewOrientation(Utilities.Device.MonitorOrientation currentOrientation, Utilities.Device.MonitorOrientation orientationOffset)
        {
            var intCurrentOrientation = (int)currentOrientation;
            var intOrientationOffset = (int)orientationOffset;

            var sum = intCurrentOrientation + intOrientationOffset;
            if (sum >= 360)
            {
                sum -= 360;
            }

            // The adjusted sum is cast back to MonitorOrientation, which resolves to the
            // Utilities.Device type through the using directive.
            return (MonitorOrientation)sum;
        }
    }
}
