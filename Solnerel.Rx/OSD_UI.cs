/*
 * Holds the widget references and window state for OSD, a GTK# window class that derives from
 * MainWindow, as fields only, with no methods. By their names, the widget fields form a top bar
 * with user and language controls, and a middle notebook holding source-list, tiling, aggregation,
 * stream and receiver-settings areas. A bottom row of connection, scan, log and close buttons
 * completes the set. The remaining fields hold shared state: the IProgress<T> channels for device
 * and connection changes, the latest stored information objects, the previous click, a timer, a
 * scan cancellation source, drag-and-drop windows and boolean flags. Nothing here sets a value
 * beyond the shown initializers, so every reference field stays null until something assigns it.
 */
using System;
using Gtk;

namespace Solnerel.Rx {
	public partial class OSD : MainWindow {

        /// <summary>
        /// Every Gtk field from here down is a reference with no initializer, so each is null until
        /// a widget is created and assigned to it. Touching one before that throws a
        /// NullReferenceException.
        /// </summary>
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow;
        /// <summary>
        /// A Gtk.VBox stacks its children top to bottom and a Gtk.HBox places them left to right.
        /// The order in which children are packed, not the order of these declarations, decides
        /// what appears where.
        /// </summary>
        private Gtk.VBox OSD_VBox_Main;
        private Gtk.HBox OSD_HBox_Top;
        /// <summary>
        /// A Gtk.Label shows its Text literally. Pango markup in the string is parsed only when it
        /// is set through the Markup property or when UseMarkup is on.
        /// </summary>
        private Gtk.Label OSD_Label_MainTitle_MU;
        /// <summary>
        /// Separators draw a line and take no input. Hiding or showing one has no effect on the
        /// widgets on either side of it.
        /// </summary>
        private Gtk.VSeparator OSD_VSeparator_MainTitle;
        private Gtk.Label OSD_Label_BoxName_MU;
        private Gtk.HBox OSD_HBox_UserManagement;
        private Gtk.Label OSD_Label_UserName;
        /// <summary>
        /// A Gtk.Button raises Clicked on each press and release inside it. It keeps no pressed
        /// state between clicks.
        /// </summary>
        private Gtk.Button OSD_Button_Logout;
        private Gtk.Button OSD_Button_UpdateAllMirrorSettings;
        /// <summary>
        /// A Gtk.Image has no GDK window of its own, so it cannot receive pointer or button events
        /// unless it is placed inside an EventBox.
        /// </summary>
        private Gtk.Image OSD_Image_TopRightIcon;
        private Gtk.HBox OSD_HBox_LanguageKeyboard;
        private Gtk.Label OSD_Label_CurrentLanguage;
        private Gtk.Button OSD_Button_LanguageKeyboard;
        private Gtk.VSeparator OSD_VSeparator_KeyboardLanguage;
        private Gtk.HSeparator OSD_HSeparator_TopWindow;
        /// <summary>
        /// A Gtk.Notebook shows one page at a time. CurrentPage is zero-based and returns -1 while
        /// the notebook has no pages.
        /// </summary>
        private Gtk.Notebook OSD_Notebook_Middle;
        private Gtk.VBox OSD_VBox_TxTab;
        /// <summary>
        /// A Gtk.VPaned holds exactly two children, one above the other, with a divider the user
        /// can drag. Its Position is measured in pixels from the top.
        /// </summary>
        private Gtk.VPaned OSD_VPaned_MiddleWindow;
        private Gtk.VBox OSD_VBox_TxList;
        private Gtk.HBox OSD_HBox_AboveTreeviewAggregation;
        private Gtk.HBox OSD_HBox_TxSearch;
        private Gtk.Image OSD_Image_Search;
        /// <summary>
        /// Entry.Text returns an empty string, not null, when nothing has been typed. Setting Text
        /// from code raises Changed just as typing does.
        /// </summary>
        private Gtk.Entry OSD_Entry_Search;
        /// <summary>
        /// Wrapping an image in a Gtk.EventBox gives it a window, so clicks and pointer enter and
        /// leave on the image can be caught through the event box.
        /// </summary>
        private Gtk.EventBox OSD_Eventbox_ClearCrossTxSearch;
        /// <summary>
        /// A Gtk.Table attaches each child to a span of cells. Several children may be attached to
        /// the same span and are then drawn over one another.
        /// </summary>
        private Gtk.Table OSD_Table_TxSearchImageOverlap;
        private Gtk.Image OSD_Image_ClearCrossTxSearch;
        private Gtk.Image OSD_Image_ClearCrossTxSearch_Prelight;
        private Gtk.HBox OSD_HBox_AggregationControlsTopRight;
        private Gtk.Label OSD_Label_AggregatorModeTitle_MU;
        private Gtk.Button OSD_Button_ConfigureLayout;
        private Gtk.HBox OSD_HBox_AggregationDone;
        private Gtk.VSeparator OSD_VSeparator_ConfigureAggregationEdit;
        private Gtk.Button OSD_Button_EditAggregation;
        private Gtk.VSeparator OSD_VSeparator_EditRemove;
        private Gtk.Button OSD_Button_RemoveAggregation;
        private Gtk.HBox OSD_HBox_TreeviewAggregation;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_Treeview;
        /// <summary>
        /// A Gtk.TreeView shows nothing until a model such as a Gtk.ListStore is set on it. Its
        /// columns read model values by zero-based column index.
        /// </summary>
        private Gtk.TreeView OSD_Treeview_TxList;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_Tiling;
        /// <summary>
        /// A Gtk.Alignment places and scales its single child inside the space it is given. Xalign
        /// and Yalign run from 0 (left or top) to 1 (right or bottom).
        /// </summary>
        private Gtk.Alignment OSD_Alignment_Tiling;
        /// <summary>
        /// A Gtk.Table is created with a row and column count. Children are attached by left,
        /// right, top and bottom cell indices counted from 0.
        /// </summary>
        private Gtk.Table OSD_Table_Tiling;
        private Gtk.HBox OSD_Hbox_TooltipHelperTiling;
        private Gtk.Label OSD_Label_ConfigureTiling_MU;
        private Gtk.Image OSD_Image_TooltipHelperTiling;
        private Gtk.Table OSD_Table_ConfigurationTiling;
        private Gtk.Label OSD_Label_NoSeamlessMouseWarningTiling;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_Aggregation;
        private Gtk.Alignment OSD_Alignment_Aggregation;
        private Gtk.Table OSD_Table_Aggregation;
        private Gtk.HBox OSD_HBox_ConfigurationNameAggregation;
        private Gtk.Label OSD_Label_ConfigurationName;
        private Gtk.Entry OSD_Entry_ConfigurationName;
        private Gtk.HBox OSD_Hbox_TooltipHelperAggregation;
        private Gtk.Label OSD_Label_ConfigureAggregatorMode_MU;
        private Gtk.Image OSD_Image_TooltipHelperAggregation;
        private Gtk.Table OSD_Table_ConfigurationAudioAggregation;
        /// <summary>
        /// For each Gtk.ComboBoxText, Active is -1 and ActiveText is null while no entry is
        /// selected. Setting Active from code raises Changed just as a user choice does.
        /// </summary>
        private Gtk.ComboBoxText OSD_Combobox_Backchannel;
        private Gtk.ComboBoxText OSD_Combobox_BackchannelDestination;
        private Gtk.ComboBoxText OSD_Combobox_Headphone;
        private Gtk.ComboBoxText OSD_Combobox_Lineout;
        private Gtk.HBox OSD_HBox_TooltipBackChannel;
        private Gtk.Label OSD_Label_BackchannelTitle;
        private Gtk.Image OSD_Image_TooltipBackChannel;
        private Gtk.Label OSD_Label_AudioSendTo;
        private Gtk.Label OSD_Label_ConfigureAudioTitle_MU;
        private Gtk.Label OSD_Label_HeadphoneTitle;
        private Gtk.Label OSD_Label_LineoutTitle;
        private Gtk.Label spacing_label_backchannel;
        private Gtk.Label spacing_label_lineout;
        private Gtk.Table OSD_Table_ConfigurationVideoAggregation;
        private Gtk.Label OSD_Label_ConfigurationVideoAggregationTitle_MU;
        private Gtk.Label OSD_Label_NoSeamlessMouseWarningAggregation;
        private Gtk.Alignment OSD_Alignment_NoSourceAvailable;
        private Gtk.Label OSD_Label_NoSourceAvailable;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_TxInfo;
        private Gtk.Table OSD_Table_SelectedTx;
        private Gtk.Alignment OSD_Alignment_P2PInfoState;
        private Gtk.Label OSD_Label_P2PInfoState;
        private Gtk.Frame OSD_Frame_IconviewAggregationSelection;
        /// <summary>
        /// IconView.SelectedItems gives the tree paths of the selected items and yields no paths
        /// when nothing is selected. Code reading the first entry must check the count first.
        /// </summary>
        private Gtk.IconView OSD_IconView_AggregationSelection;
        /// <summary>
        /// This field is typed Gtk.HBox even though its name contains Table. Only box members, such
        /// as PackStart, are available through it, not Table.Attach.
        /// </summary>
        private Gtk.HBox OSD_Table_SelectedAggregationInfo;
        private Gtk.Table OSD_Table_AggregationInfoVideo;
        private Gtk.HBox hbox1;
        private Gtk.VBox OSD_VBox_AggregationState;
        private Gtk.HBox OSD_HBox_TransmitterState;
        private Gtk.Image OSD_Image_TransmitterState;
        private Gtk.Label OSD_Label_AggregationStateTitle_MU;
        private Gtk.VBox OSD_VBox_AggregationTxState;
        private Gtk.VSeparator OSD_VSeparator_TransmitterStateAggregateInfo;
        private Gtk.VBox OSD_VBox_SelectedAggregationInfo;
        private Gtk.Label OSD_Label_AggregationInput_MU;
        private Gtk.Table OSD_Table_AggregationInputsInfo;
        private Gtk.HBox OSD_HBox_AggregationAnalogAudio;
        private Gtk.VSeparator OSD_VSeparator_AggregationVideoIn4;
        private Gtk.VBox OSD_VBox_AggregationInfoAudioAnalog;
        private Gtk.Label OSD_Label_AggregationInfoLineInTitle_MU;
        private Gtk.Label OSD_Label_AggregationInfoLineInStatus_MU;
        private Gtk.HSeparator OSD_HSeparator_AggregationInfoAudioAnalog;
        private Gtk.Label OSD_Label_AggregationInfoLineOutStatus_MU;
        private Gtk.Label OSD_Label_AggregationInfoLineOutTitle_MU;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn2;
        private Gtk.VSeparator OSD_VSeparator_AggregationVideoIn1;
        private Gtk.VBox OSD_VBox_AggregationInfoVideoIn2;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn2TitleArea;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn2Title_MU;
        private Gtk.Image OSD_Image_AggregationInfoVideoIn2LockTooltip;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn2Status_MU;
        private Gtk.Label OSD_Label_AggregationInfoVideoStream2Status_MU;
        private Gtk.HBox OSD_HBox_AggregationQuad;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn3;
        private Gtk.VSeparator OSD_VSeparator_AggregationVideoIn2;
        private Gtk.VBox OSD_VBox_AggregationInfoVideoIn3;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn3TitleArea;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn3Title_MU;
        private Gtk.Image OSD_Image_AggregationInfoVideoIn3LockTooltip;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn3Status_MU;
        private Gtk.Label OSD_Label_AggregationInfoVideoStream3Status_MU;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn4;
        private Gtk.VSeparator OSD_VSeparator_AggregationVideoIn3;
        private Gtk.VBox OSD_VBox_AggregationInfoVideoIn4;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn4TitleArea;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn4Title_MU;
        private Gtk.Image OSD_Image_AggregationInfoVideoIn4LockTooltip;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn4Status_MU;
        private Gtk.Label OSD_Label_AggregationInfoVideoStream4Status_MU;
        private Gtk.VBox OSD_VBox_AggregationInfoVideoIn1;
        private Gtk.HBox OSD_HBox_AggregationInfoVideoIn1TitleArea;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn1Title_MU;
        private Gtk.Image OSD_Image_AggregationInfoVideoIn1LockTooltip;
        private Gtk.Label OSD_Label_AggregationInfoVideoIn1Status_MU;
        private Gtk.Label OSD_Label_AggregationInfoVideoStream1Status_MU;
        private Gtk.HBox OSD_HBox_AggregationDetails;
        /// <summary>
        /// A Gtk.Expander keeps its label visible and shows its child only while Expanded is true.
        /// Toggling it changes the space the widgets below it receive.
        /// </summary>
        private Gtk.Expander OSD_Expander_AggregationDetails;
        private Gtk.HBox hbox5;
        private Gtk.Table OSD_Table_AggregationDeviceInfo;
        private Gtk.HBox OSD_HBox_AggregationInfoFirmwareVersion;
        private Gtk.Label OSD_Label_AggregationInfoFirmwareVersion;
        private Gtk.Image OSD_Image_AggregationInfoFirmwareVersionMismatch;
        private Gtk.Label OSD_Label_AggregationInfoFirmwareVersionTitle;
        private Gtk.Label OSD_Label_AggregationInfoModelNumber;
        private Gtk.Label OSD_Label_AggregationInfoModelNumberTitle;
        private Gtk.Label OSD_Label_AggregationInfoSerialNumber;
        private Gtk.Label OSD_Label_AggregationInfoSerialNumberTitle;
        private Gtk.Label OSD_Label_AggregationInfoTemperature;
        private Gtk.Label OSD_Label_AggregationInfoTemperatureTitle;
        private Gtk.VSeparator OSD_VSeparator_AggregationDetails;
        private Gtk.Table OSD_Table_TxNetworkInfo;
        private Gtk.Label OSD_Label_TxNetworkInfo_MU;
        private Gtk.Label OSD_Label_TxNetworkInfoTitle_MU;
        private Gtk.Label OSD_Label_AggregationDetails_MU;
        private Gtk.Table OSD_Table_AggregationInfoAudio;
        private Gtk.Label OSD_Label_Backchannel;
        private Gtk.Label OSD_Label_BackchannelDestination;
        private Gtk.Label OSD_Label_BackchannelTitle_MU;
        private Gtk.Label OSD_Label_ConfigurationAudioTitle_MU;
        private Gtk.Label OSD_Label_Headphone;
        private Gtk.Label OSD_Label_HeadphoneTitle_MU;
        private Gtk.Label OSD_Label_Lineout;
        private Gtk.Label OSD_Label_LineoutTitle_MU;
        private Gtk.Label OSD_Label_SendTo;
        private Gtk.Label OSD_Label_TxTitle_MU;
        private Gtk.VBox OSD_VBox_Streams;
        private Gtk.HBox OSD_HBox_SearchStreams;
        private Gtk.Image OSD_Image_SearchStreams;
        private Gtk.Entry OSD_Entry_SearchStreams;
        private Gtk.EventBox OSD_Eventbox_ClearCrossSearchStreams;
        private Gtk.Table OSD_Table_SearchStreamsImageOverlap;
        private Gtk.Image OSD_Image_ClearCrossSearchStreams;
        private Gtk.Image OSD_Image_ClearCrossSearchStreams_Prelight;
        private Gtk.Frame OSD_Frame_Streams;
        private Gtk.IconView OSD_Iconview_Streams;
        private Gtk.Label OSD_Label_StreamsTitle_MU;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_RxTab;
        private Gtk.VBox OSD_VBox_Tab;
        private Gtk.Expander OSD_Expander_Settings;
        /// <summary>
        /// This second Gtk.Notebook keeps its own CurrentPage, independent of OSD_Notebook_Middle.
        /// Switching a page in one has no effect on the other.
        /// </summary>
        private Gtk.Notebook OSD_Notebook_Settings;
        private Gtk.Table OSD_Table_AudioSettings;
        private Gtk.HBox OSD_HBox_AudioSettings;
        private Gtk.Table OSD_Table_AnalogAudioVolumeSettings;
        private Gtk.HBox OSD_HBox_Headphone;
        private Gtk.Label OSD_Label_HeadphoneVolume;
        /// <summary>
        /// An HScale's Value is a double clamped to its adjustment's lower and upper bounds.
        /// Setting Value from code raises ValueChanged whenever the value actually changes, the
        /// same signal a drag raises.
        /// </summary>
        private Gtk.HScale OSD_HScale_HeadphoneVolume;
        private Gtk.Label OSD_Label_HeadPhoneDB;
        private Gtk.Button OSD_Button_ResetHeadphone;
        /// <summary>
        /// Each mute control is a plain Gtk.Button, not a ToggleButton, so the widget itself
        /// records no muted or unmuted state.
        /// </summary>
        private Gtk.Button OSD_Button_MuteHeadphone;
        private Gtk.HBox OSD_HBox_LineIn;
        private Gtk.Label OSD_Label_LineInGain;
        private Gtk.HScale OSD_HScale_LineInGain;
        private Gtk.Label OSD_Label_LineInDB;
        private Gtk.Button OSD_Button_ResetLineIn;
        private Gtk.Button OSD_Button_MuteLineIn;
        private Gtk.HBox OSD_HBox_LineOut;
        private Gtk.Label OSD_Label_LineOutVolume;
        private Gtk.HScale OSD_HScale_LineOutVolume;
        private Gtk.Label OSD_Label_LineOutDB;
        private Gtk.Button OSD_Button_ResetLineOut;
        private Gtk.Button OSD_Button_MuteLineOut;
        private Gtk.HBox OSD_HBox_Microphone;
        private Gtk.Label OSD_Label_MicrophoneGain;
        private Gtk.HScale OSD_HScale_MicrophoneGain;
        private Gtk.Label OSD_Label_MicrophoneDB;
        private Gtk.Button OSD_Button_ResetMicrophone;
        private Gtk.Button OSD_Button_MuteMicrophone;
        private Gtk.VSeparator OSD_VSeparator_Audio;
        private Gtk.Table OSD_Table_AudioSourceSelectionSettings;
        private Gtk.ComboBoxText OSD_Combobox_BackChannelAudioSource;
        private Gtk.ComboBoxText OSD_Combobox_RxHeadphoneAudioSource;
        private Gtk.ComboBoxText OSD_Combobox_RxLineOutAudioSource;
        private Gtk.Label OSD_Label_BackChannelAudioSource;
        private Gtk.Label OSD_Label_HeadphoneAudioSource;
        private Gtk.Label OSD_Label_LineOutAudioSource;
        private Gtk.HBox OSD_HBox_EnableAudio;
        /// <summary>
        /// A CheckButton raises Toggled whenever Active changes, including when code sets it.
        /// Handlers cannot tell a user click from a programmatic change by the signal alone.
        /// </summary>
        private Gtk.CheckButton OSD_Checkbutton_EnableAudio;
        private Gtk.HSeparator OSD_HSeparator_AudioSettings;
        private Gtk.Label OSD_Label_AudioSettings;
        private Gtk.Table OSD_Table_MonitorsSettings;
        private Gtk.Table OSD_Table_MonitorsCommonPart;
        private Gtk.Alignment OSD_Alignment_PhysicalLayoutPreview;
        private Gtk.Table OSD_Table_PhysicalLayoutPreview;
        private Gtk.Button OSD_Button_DigitizerIdentificationDialog;
        private Gtk.Button OSD_Button_EditLayout;
        private Gtk.IconView OSD_IconView_PhysicalLayoutPreview;
        private Gtk.Label OSD_Label_PhysicalLayoutTitle_MU;
        private Gtk.Label OSD_LabelSelectMonitorTitle_MU;
        private Gtk.Table OSD_Table_FixedEdidSettingsForP2PAllButtons;
        private Gtk.Button OSD_Button_FixedEdidClearLockedMonitor;
        private Gtk.Button OSD_Button_FixedEdidUpdateLockedMonitor;
        /// <summary>
        /// This lock control is a CheckButton and the two monitor actions beside it are plain
        /// Buttons. Only the check button keeps an on or off state.
        /// </summary>
        private Gtk.CheckButton OSD_CheckButton_FixedEdidLockMonitor;
        private Gtk.Label OSD_Label_FixedEdidTitle;
        private Gtk.Table OSD_Table_MonitorOrientation;
        private Gtk.HBox OSD_HBox_MonitorOrientation;
        /// <summary>
        /// The two rotation controls are separate Buttons with no shared state. Each click is a
        /// single event, with no count kept by the widgets.
        /// </summary>
        private Gtk.Button OSD_Button_ClockwiseRotation;
        private Gtk.Button OSD_Button_CounterclockwiseRotation;
        private Gtk.Label OSD_Label_OrientationTitle;
        private Gtk.VSeparator OSD_VSeparator_Monitors;
        private Gtk.VBox OSD_VBox_ConnectionSettingsForP2P;
        private Gtk.CheckButton OSD_Checkbutton_MaximizeVideoModeCompatibility;
        private Gtk.CheckButton OSD_Checkbutton_EnableAdvancedDisplayModes;
        private Gtk.CheckButton OSD_Checkbutton_StabilizeLatency;
        private Gtk.VBox OSD_VBox_MonitorPowerSavingSettings;
        private Gtk.CheckButton OSD_Checkbutton_EnableMonitorPowerSaving;
        private Gtk.HBox OSD_HBox_MonitorPowerSavingDelay;
        private Gtk.Label OSD_Label_TurnOffDisplay;
        /// <summary>
        /// A Gtk.SpinButton clamps its value to its adjustment's range. ValueAsInt rounds the
        /// double value to the nearest integer, so 2.6 reads as 3.
        /// </summary>
        private Gtk.SpinButton OSD_SpinButton_MonitorPowerSavingDelay;
        private Gtk.Label OSD_Label_Minutes;
        private Gtk.Label OSD_Label_MonitorsSettings;
        private Gtk.Table OSD_Table_EDIDManagementSettings;
        private Gtk.Label OSD_Label_EDIDSource1;
        /// <summary>
        /// Gtk.RadioButtons exclude one another only when they share a group. In a group, switching
        /// the choice raises Toggled twice, once on the button turned off and once on the one
        /// turned on.
        /// </summary>
        private Gtk.RadioButton OSD_Radiobutton_EDIDFile;
        private Gtk.RadioButton OSD_Radiobutton_EDIDList;
        private Gtk.RadioButton OSD_Radiobutton_EDIDMonitor;
        private Gtk.RadioButton OSD_Radiobutton_EDIDTx;
        private Gtk.Label OSD_Label_EDIDManagementSettings;
        private Gtk.VBox OSD_VBox_Security;
        private Gtk.Label OSD_Label_SecuritySettings;
        /// <summary>
        /// Each serial-port setting has a title label and a value label. The value labels show
        /// whatever text is assigned and do not check it against any range.
        /// </summary>
        private Gtk.Table OSD_Table_RS232Settings;
        private Gtk.Button OSD_Button_EditRs232Settings;
        private Gtk.Label OSD_Label_Rs232BaudRate;
        private Gtk.Label OSD_Label_Rs232BaudRateValue;
        private Gtk.Label OSD_Label_Rs232DataBits;
        private Gtk.Label OSD_Label_Rs232DataBitsValue;
        private Gtk.Label OSD_Label_Rs232FlowControl;
        private Gtk.Label OSD_Label_Rs232FlowControlValue;
        private Gtk.Label OSD_Label_Rs232Parity;
        private Gtk.Label OSD_Label_Rs232ParityValue;
        private Gtk.Label OSD_Label_Rs232State;
        private Gtk.Label OSD_Label_Rs232StateValue;
        private Gtk.Label OSD_Label_Rs232StopBits;
        private Gtk.Label OSD_Label_Rs232StopBitsValue;
        private Gtk.Label OSD_Label_RS232Settings;
        private Gtk.HBox OSD_HBox_Hotkeys;
        private Gtk.VBox OSD_VBox_UsbHotkeys;
        private Gtk.Label OSD_Label_UsbFocusHotkeysTitle_MU;
        private Gtk.Label OSD_Label_UsbFocusHotkeysInfo_MU;
        private Gtk.Table OSD_Table_UsbHotkeys;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor1;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor1Title;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor2;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor2Title;
        private Gtk.Table OSD_Table_UsbHotkeysComplete;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor3;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor3Title;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor4;
        private Gtk.Label OSD_Label_UsbHotkeyMonitor4Title;
        private Gtk.Table OSD_Table_OSDAccess;
        private Gtk.HBox OSD_HBox_OSDKeyCombination;
        private Gtk.HBox OSD_HBox_DeadKeys;
        private Gtk.VBox OSD_VBox_LeftDeadKeys;
        /// <summary>
        /// These eight CheckButtons are independent widgets. Any combination, from none of them to
        /// all eight, can be active at the same time, and nothing in their type forbids either
        /// extreme.
        /// </summary>
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyLeftCtrl;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyLeftShift;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyLeftAlt;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyLeftWin;
        private Gtk.VSeparator OSD_VSeparator_OSDAccess;
        private Gtk.VBox OSD_VBox_RightDeadKeys;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyRightCtrl;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyRightShift;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyRightAlt;
        private Gtk.CheckButton OSD_Checkbutton_OSDKeyRightWin;
        private Gtk.ScrolledWindow OSD_GtkScrolledWindow_OSDKeyCombination;
        /// <summary>
        /// This TreeView, like OSD_Treeview_TxList, needs its own model. Sharing a model between
        /// the two would make them show the same rows.
        /// </summary>
        private Gtk.TreeView OSD_Treeview_ActiveKey;
        private Gtk.HBox OSD_HBox_SavedKeyCombination;
        private Gtk.Image OSD_Image_OSDHotKey;
        private Gtk.Label OSD_Label_SetSettingsState;
        private Gtk.Label OSD_Label_LastKeyCombination;
        private Gtk.Label OSD_Label_Hotkeys;
        private Gtk.Table OSD_Table_MoreOptionsSettings;
        /// <summary>
        /// Each of these CheckButtons holds its own Active state and raises its own Toggled.
        /// Changing one does not change the others.
        /// </summary>
        private Gtk.CheckButton OSD_Checkbutton_DisablePowerButton;
        private Gtk.CheckButton OSD_Checkbutton_EnableHDCP;
        private Gtk.CheckButton OSD_Checkbutton_EnableNetworkBonding;
        private Gtk.HBox OSD_HBox_PowerRecoveryPolicy;
        private Gtk.Label OSD_Label_PowerRecoveryPolicy;
        /// <summary>
        /// Like the other ComboBoxText fields, this one reports -1 from Active until an entry is
        /// chosen or set.
        /// </summary>
        private Gtk.ComboBoxText OSD_Combobox_PowerRecoveryPolicy;
        private Gtk.HBox OSD_HBox_RebootButtons;
        private Gtk.Label OSD_Label_Reboot;
        /// <summary>
        /// Three separate Buttons, each with its own Clicked signal. A press on one is not seen by
        /// the other two.
        /// </summary>
        private Gtk.Button OSD_Button_PointToPointTxReboot;
        private Gtk.Button OSD_Button_PointToPointRxReboot;
        private Gtk.Button OSD_Button_PointToPointBothReboot;
        private Gtk.Label OSD_Label_OtherSettings;
        private Gtk.Label OSD_Label_RxSettings_MU;
        private Gtk.HBox OSD_HBox_RxInputOutputInfo;
        /// <summary>
        /// This Expander and OSD_Expander_RxDetails are separate, so each keeps its own Expanded
        /// state.
        /// </summary>
        private Gtk.Expander OSD_Expander_RxInputOutputInfo;
        private Gtk.HBox OSD_HBox_AllInputsAndOutputs;
        private Gtk.VBox OSD_VBox_OutputInfoMonitor1;
        private Gtk.Label OSD_Label_TitleOutputInfoMonitor1_MU;
        private Gtk.Label OSD_LabelOutputInfoMonitor1_MU;
        private Gtk.VSeparator OSD_VSeparator_OutputInfoMonitor1;
        private Gtk.VBox OSD_VBox_OutputInfoMonitor2;
        private Gtk.Label OSD_LabelTitleOutputInfoMonitor2_MU;
        private Gtk.Label OSD_LabelOutputInfoMonitor2_MU;
        private Gtk.HBox OSD_HBox_InputsOutputsMonitors3And4;
        private Gtk.VSeparator OSD_VSeparator_OutputInfoMonitor2;
        private Gtk.VBox OSD_VBox_OutputInfoMonitor3;
        private Gtk.Label OSD_LabelTitleOutputInfoMonitor3_MU;
        private Gtk.Label OSD_Label_OutputInfoMonitor3_MU;
        private Gtk.VSeparator OSD_VSeparator_OutputInfoMonitor3;
        private Gtk.VBox OSD_VBox_OutputInfoMonitor4;
        private Gtk.Label OSD_LabelTitleOutputInfoMonitor4_MU;
        private Gtk.Label OSD_Label_OutputInfoMonitor4_MU;
        private Gtk.HBox OSD_HBox_AudioInputsInfoMicrophoneLineIn;
        private Gtk.VSeparator OSD_VSeparator_OutputInfoMonitor4;
        private Gtk.VBox OSD_VBox_InfoAnalogAudioLeft;
        private Gtk.Label OSD_Label_TitleOutputInfoHeadphone_MU;
        private Gtk.Label OSD_Label_OutputInfoHeadphone_MU;
        private Gtk.Label OSD_Label_InputInfoMicrophone_MU;
        private Gtk.Label OSD_Label_TitleInputInfoMicrophone_MU;
        private Gtk.HSeparator OSD_HSeparator_InfoAnalogAudioLeft;
        private Gtk.VSeparator OSD_VSeparator_InputInfoMicrophone;
        private Gtk.VBox OSD_VBox_InfoAnalogAudioRight;
        private Gtk.Label OSD_Label_TitleInputInfoLineIn_MU;
        private Gtk.Label OSD_Label_InputInfoLineIn_MU;
        private Gtk.HSeparator OSD_HSeparator_InfoAnalogAudioRight;
        private Gtk.Label OSD_Label_TitleOutputInfoLineOut_MU;
        private Gtk.Label OSD_Label_OutputInfoLineOut_MU;
        private Gtk.Label OSD_LabelRxInputOutputInfo_MU;
        private Gtk.HBox OSD_HBox_RxDetails;
        private Gtk.Expander OSD_Expander_RxDetails;
        /// <summary>
        /// OSD_Table_RxDetails is a Table of its own, separate from OSD_Table_RxInfo and
        /// OSD_Table_RxNetworkInfo. The same device-info fields have their aggregation counterparts
        /// in OSD_Table_AggregationDeviceInfo.
        /// </summary>
        private Gtk.Table OSD_Table_RxDetails;
        private Gtk.Table OSD_Table_RxInfo;
        private Gtk.Label OSD_Label_RxFirmwareVersionTitle;
        private Gtk.Label OSD_Label_RxInfoFirmwareVersion;
        private Gtk.Label OSD_Label_RxInfoModelNumber;
        private Gtk.Label OSD_Label_RxSerialNumberTitle;
        private Gtk.Label OSD_Label_RxTemperatureTitle;
        private Gtk.Label OSD_LabelRxInfoSerialNumber;
        private Gtk.Label OSD_LabelRxInfoTemperature;
        private Gtk.Label OSD_LabelRxModelNumberTitle;
        private Gtk.Table OSD_Table_RxNetworkInfo;
        private Gtk.Label OSD_Label_RxNetworkInfo_MU;
        private Gtk.Label OSD_Label_RxNetworkInfoTitle_MU;
        private Gtk.VSeparator OSD_VSeparator_RxDetails;
        private Gtk.Label OSD_Label_RxDetails_MU;
        private Gtk.Label OSD_Label_RxTitle_MU;
        private Gtk.HSeparator OSD_HSeparator_BottomWindow;
        private Gtk.HBox OSD_HBox_BottomWindowControlButtons;
        /// <summary>
        /// The bottom-bar buttons are separate widgets. Sensitive and Visible must be set on each
        /// one, because a containing HBox's Sensitive turns off all its children together.
        /// </summary>
        private Gtk.Button OSD_Button_Close;
        private Gtk.VSeparator OSD_VSeparator_LogsVsClose;
        private Gtk.Button OSD_Button_Logs;
        private Gtk.HBox OSD_HBox_NetworkScan;
        private Gtk.Button OSD_Button_ScanNetwork;
        /// <summary>
        /// Scanning and cancelling are two distinct Buttons, so both can be sensitive at the same
        /// time unless code changes their Sensitive property.
        /// </summary>
        private Gtk.Button OSD_Button_CancelScanNetwork;
        private Gtk.VSeparator OSD_VSeparator_NetworkScanVsLogs;
        private Gtk.HBox OSD_HBox_StreamsControlButtons;
        private Gtk.Button OSD_Button_DisconnectDynamic;
        private Gtk.Button OSD_Button_ConnectDynamic;
        private Gtk.VSeparator OSD_VSeparator_StreamsConnectionVsNetworkScan;
        private Gtk.HBox OSD_HBox_SourcesControlButtons;
        private Gtk.Button OSD_Button_AttemptWakeup;
        private Gtk.HBox OSD_HBox_SourcesConnectionButtons;
        private Gtk.Button OSD_Button_RefreshConnection;
        private Gtk.Button OSD_Button_Disconnect;
        /// <summary>
        /// Connect, Disconnect and refresh are three independent Buttons in one HBox. Hiding
        /// OSD_HBox_SourcesConnectionButtons hides all three at once.
        /// </summary>
        private Gtk.Button OSD_Button_Connect;
        private Gtk.VSeparator OSD_VSeparator_SourcesConnectionVsStreamsConnection;
        private Gtk.HBox OSD_HBox_AggregationInProgress;
        /// <summary>
        /// Apply and Cancel sit in their own HBox. Showing or hiding OSD_HBox_AggregationInProgress
        /// affects both together.
        /// </summary>
        private Gtk.Button OSD_Button_Apply;
        private Gtk.Button OSD_Button_Cancel;
        /// <summary>
        /// The last widget field. The fields after it hold the window's state, not widgets.
        /// </summary>
        private Gtk.VSeparator OSD_VSeparator_AggregationVsSourcesConnection;
        /// <summary>
        /// A compile-time constant, so every use is fixed at build time; changing it shifts each
        /// list-store column index that is computed from it.
        /// </summary>
        private const int ListStoreColumnIndexOffsetRxDisplayOutputId = 1;
        /// <summary>
        /// Readonly, so it can be assigned only in a field initializer or a constructor of this
        /// class and keeps that value for the window's lifetime.
        /// </summary>
        private readonly bool hideNoSignalPreview;
        /// <summary>
        /// Starts at 0 through default(uint). Together with lastClickItem it keeps the time and
        /// item of the previous click. Resetting one without the other leaves a mismatched pair.
        /// </summary>
        private uint lastClickTime = default(uint);
        /// <summary>
        /// Starts as null through default(object), so code comparing against it must allow for no
        /// previous item.
        /// </summary>
        private object lastClickItem = default(object);

        /// <summary>
        /// The IProgress&lt;T&gt; fields below are declared only through the interface. Whatever
        /// instance is assigned decides on which thread reports reach their handler, so they hold
        /// no value until that assignment runs.
        /// </summary>
        private System.IProgress<ConnectableItemChangedEventArgs> connectableItemChangedProgress;
        /// <summary>
        /// IProgress&lt;T&gt;.Report returns void, so a caller learns nothing about when, or
        /// whether, the handler has run.
        /// </summary>
        private System.IProgress<ConnectedItemChangedEventArgs> connectedItemChangedProgress;
        /// <summary>
        /// Its type argument wraps the same CommonInformation type that latestCommonInformation
        /// holds.
        /// </summary>
        private System.IProgress<AppAndDevice.EventArgs<Solnerel.Types.CommonInformation>> commonInformationChangedProgress;
        /// <summary>
        /// Its type argument wraps the same RxInformation type that latestReceiverInformation
        /// holds.
        /// </summary>
        private System.IProgress<AppAndDevice.EventArgs<Solnerel.Types.RxInformation>> receiverInformationChangedProgress;
        /// <summary>
        /// Carries CommonSettings. No field in this declaration stores the latest CommonSettings,
        /// unlike the receiver settings.
        /// </summary>
        private System.IProgress<AppAndDevice.EventArgs<Solnerel.Types.CommonSettings>> commonSettingsChangedProgress;
        /// <summary>
        /// Its type argument wraps the same RxSettings type that latestReceiverSettings holds.
        /// </summary>
        private System.IProgress<AppAndDevice.EventArgs<Solnerel.Types.RxSettings>> receiverSettingsChangedProgress;
        /// <summary>
        /// Carries StatisticSample values. No latest* field here keeps one, so each report stands
        /// on its own.
        /// </summary>
        private System.IProgress<AppAndDevice.EventArgs<Solnerel.Types.StatisticSample>> statisticsCreatedProgress;
        /// <summary>
        /// Receives per-unit progress from a network scan. It is separate from
        /// networkScanCancellationSource, which stops the scan.
        /// </summary>
        private System.IProgress<KVMClient.UnitIPProgressInfo> networkScanProgress;
        /// <summary>
        /// A plain bool with no initializer, so it starts false.
        /// </summary>
        private bool minimizeOSDDetails;
        /// <summary>
        /// A System.Threading.Timer raises its callback on a thread-pool thread, not on the GTK
        /// main loop. It also holds a resource that is released only when Dispose is called on it.
        /// </summary>
        private System.Threading.Timer saveHotKeysSettingsTimer;
        /// <summary>
        /// Holds one connectable item and may be null. It is kept apart from streamSelectionSave,
        /// which has its own type.
        /// </summary>
        private IConnectableItem selectionSave;
        /// <summary>
        /// Its starting value is the default for Solnerel.Types.StreamId.
        /// </summary>
        private Solnerel.Types.StreamId streamSelectionSave;
        /// <summary>
        /// A bool flag with no synchronisation of its own. It starts false, so every path that sets
        /// it must also clear it, including paths that throw, or later updates see a stale true.
        /// </summary>
        private bool internalUpdate;
        /// <summary>
        /// Starts false, like updateAdvancedDisplayModeInProgress. Each has its own flag, so one
        /// update in progress does not block the other.
        /// </summary>
        private bool updateFixedEdidSettingsInProgress;

        /// <summary>
        /// A plain bool, so a read followed by a write on it is not atomic. Two threads could both
        /// see false before either sets it.
        /// </summary>
        private bool updateAdvancedDisplayModeInProgress;
        /// <summary>
        /// The four latest* fields start null until a first value is stored. Readers must handle
        /// that state.
        /// </summary>
        private Solnerel.Types.CommonInformation latestCommonInformation;
        /// <summary>
        /// Same type as the payload of receiverSettingsChangedProgress.
        /// </summary>
        private Solnerel.Types.RxSettings latestReceiverSettings;
        /// <summary>
        /// Same type as the payload of receiverInformationChangedProgress.
        /// </summary>
        private Solnerel.Types.RxInformation latestReceiverInformation;
        /// <summary>
        /// An array reference that may be null or empty. Its length is not fixed by this
        /// declaration.
        /// </summary>
        private Solnerel.Types.OutputInformation[] latestOutputInformation;
        /// <summary>
        /// default(DragDropMainWindow) is null for a reference type, so this field and
        /// dragDropMainWindowTiling hold no window until one is assigned.
        /// </summary>
        private DragDropMainWindow dragDropMainWindowAggregation = default(DragDropMainWindow);
        /// <summary>
        /// Independent of eventForDrapDropAttachedToTiling. Assigning a window here does not change
        /// that flag.
        /// </summary>
        private DragDropMainWindow dragDropMainWindowTiling = default(DragDropMainWindow);
        /// <summary>
        /// Starts false. It is declared alongside editingConnectableItem, which has its own null
        /// state.
        /// </summary>
        private bool aggregationConfigInProgress;

        /// <summary>
        /// The three cell renderers start null, so columns using them can be set up only after they
        /// are created.
        /// </summary>
        private Gtk.CellRendererPixbuf availabilityRenderer;
        /// <summary>
        /// Two text renderers draw strings from their Text property, while availabilityRenderer
        /// above draws a Gdk.Pixbuf image instead.
        /// </summary>
        private Gtk.CellRendererText keyCombinationRenderer;
        private Gtk.CellRendererText usernameRenderer;
        /// <summary>
        /// Null when no item is held for editing.
        /// </summary>
        private IConnectableItem editingConnectableItem;
        /// <summary>
        /// Starts false. It is a plain bool, so reads from other threads get no ordering guarantee
        /// from this declaration.
        /// </summary>
        private bool initDone;
        /// <summary>
        /// A CancellationTokenSource is disposable and can be cancelled only once. Scans that need
        /// cancelling after that require a new instance.
        /// </summary>
        private System.Threading.CancellationTokenSource networkScanCancellationSource;
        /// <summary>
        /// Starts null. It pairs with logRetrievalSelection, which also starts null, so both must
        /// be checked independently.
        /// </summary>
        private MessageAndWidgetDialog logRetrievalDialog;
        /// <summary>
        /// Its type is Solnerel.Types.USBDeviceInfo, separate from the dialog reference above it.
        /// </summary>
        private Solnerel.Types.USBDeviceInfo logRetrievalSelection;
        /// <summary>
        /// Declared as an int that starts at 0 through default(int), not as a bool. The int type
        /// lets it be used with System.Threading.Interlocked operations, which have no bool
        /// overloads.
        /// </summary>
        private int isDigitizerIdentificationDialogShown = default(int);

        /// <summary>
        /// This flag and eventForDrapDropAttachedToTiling each start false and are separate, so one
        /// window's attach state says nothing about the other's.
        /// </summary>
        private bool eventForDrapDropAttachedToAggregation;
        /// <summary>
        /// Unlike isDigitizerIdentificationDialogShown, these two flags are bools, so
        /// System.Threading.Interlocked cannot be used on them directly.
        /// </summary>
        private bool eventForDrapDropAttachedToTiling;

    }
}
