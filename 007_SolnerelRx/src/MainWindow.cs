/*
 * Declares the widget fields and window-wide state of the Rx main window, a partial class derived
 * from BaseWindow. Each field marked Gtk.Builder.ObjectAttribute without an argument is filled by
 * Gtk# builder autoconnection with the object whose id equals the field name. Each such name
 * therefore has to match an id in the UI definition, and each declared type has to fit that
 * object. The other fields hold readonly service references, nullable controller clients that may
 * be absent, two System.Threading.Timer instances, and flags and selections kept between GTK event
 * handlers. Widgets should only be read or changed on the GTK main loop thread, so work coming
 * from timers or other threads has to be marshalled there first.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Solnerel.Device.Interfaces;
using Solnerel.Rx.Interfaces;
using Solnerel.Rx.MediaPlayer;
using KVM.Types;
using Utilities.ErrorCodes;

namespace Solnerel.Rx
{
    /// <summary>
    /// Main window of the Rx application.
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Widgets that cannot scroll by themselves, such as a Box or Table, scroll only when
        /// wrapped in a Viewport inside a ScrolledWindow. The ScrolledWindow supplies the
        /// scrollbars, and the Viewport turns their positions into offsets of its child.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow;
        /// <summary>
        /// The generic id GtkViewport still works as a binding key. The builder object must carry
        /// exactly this id for the field to be filled, so renaming only one side breaks the link.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport GtkViewport;
        /// <summary>
        /// This field is declared as Gtk.Box whatever HBox or VBox in the name says. A Box's
        /// direction comes from its Orientation property in the UI definition, so changing the
        /// layout direction means editing that property, not this declaration.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_Main;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Top;
        /// <summary>
        /// A Label shows either plain Text or Pango markup. Assigning Markup parses tags such as
        /// &lt;b&gt;, so a string that may contain '&lt;' or '&amp;' has to be escaped first, for
        /// example with GLib.Markup.EscapeText, or assigned through Text instead.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MainTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_MainTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_BoxName_MU;
        /// <summary>
        /// Box children are laid out in packing order. Hiding a child removes the space it takes
        /// without removing it from the box, so it can be shown again later without repacking.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_UserManagement;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UserName;
        /// <summary>
        /// Button actions attach through the Clicked event. Setting Sensitive to false greys the
        /// button out and stops Clicked from firing, which disables an action without hiding the
        /// button.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Logout;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_UpdateAllMirrorSettings;
        /// <summary>
        /// An Image can be changed at runtime by assigning a new Pixbuf, icon name or file. It has
        /// no window of its own, so it cannot receive button clicks directly.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_TopRightIcon;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_LanguageKeyboard;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_CurrentLanguage;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_LanguageKeyboard;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_KeyboardLanguage;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_TopWindow;
        /// <summary>
        /// Notebook pages are numbered from 0 in the order the UI definition adds them. CurrentPage
        /// returns that index, or -1 when there are no pages, so any code that relies on page
        /// numbers gets a different page if the pages are reordered.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Notebook MainWindow_Notebook_Middle;
        /// <summary>
        /// Position is the size in pixels of the top pane. Setting it fixes the split; leaving it
        /// unset lets GTK derive the split from the children's size requests.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VPaned MainWindow_VPaned_MiddleWindow;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_TxList;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AboveTreeviewAggregation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_TxSearch;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_Search;
        /// <summary>
        /// Entry.Changed fires on every keystroke and also when Text is set from code. A filter
        /// tied to it therefore reruns on each typed character and again when the text is cleared
        /// programmatically.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_Search;
        /// <summary>
        /// An EventBox gives windowless children, such as an Image, a window of their own. Through
        /// that window, ButtonPressEvent, EnterNotifyEvent and LeaveNotifyEvent can be caught,
        /// provided the matching event mask is set on the EventBox.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.EventBox MainWindow_Eventbox_ClearCrossTxSearch;
        /// <summary>
        /// A Gtk.Table allows two children to be attached to the same cell, where they are drawn on
        /// top of each other. Showing one and hiding the other swaps what appears in that spot
        /// without moving the surrounding layout.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_TxSearchImageOverlap;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_ClearCrossTxSearch;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_ClearCrossTxSearch_Prelight;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_TreeviewAggregation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow_Treeview;
        /// <summary>
        /// A TreeView shows nothing until it has a Model and at least one column with a cell
        /// renderer. Selection.GetSelected returns false when no row is chosen, and the iter it
        /// hands back is then unusable. An iter also becomes invalid after model changes unless the
        /// model keeps iters persistent.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.TreeView MainWindow_Treeview_ConnectionList;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_NoSourceAvailable;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow_TxInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport GtkViewport1;
        /// <summary>
        /// A Table sizes each row and column to its largest child. Making a label longer can
        /// therefore widen the whole column it sits in, not just its own cell.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_SelectedAggregationInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_SelectedAggregationInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationPanel;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_TransmitterState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_TransmitterState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationStateTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationTxState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_TransmitterStateAggregateInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AvAggregationInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInput_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AggregationInputsInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationAnalogAudio;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_AggregationVideoIn4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationInfoAudioAnalog;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoLineInTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoLineInStatus_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_AggregationInfoAudioAnalog;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoLineOutTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoLineOutStatus_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_AggregationVideoIn1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationInfoVideoIn2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn2TitleArea;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn2Title_MU;
        /// <summary>
        /// Tooltips set through TooltipText or TooltipMarkup work on windowless widgets such as
        /// this Image without an EventBox, because GTK looks up tooltips by pointer position over
        /// the widget's allocation.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_AggregationInfoVideoIn2LockTooltip;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn2Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoStream2Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationQuad;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_AggregationVideoIn2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationInfoVideoIn3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn3TitleArea;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn3Title_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_AggregationInfoVideoIn3LockTooltip;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn3Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoStream3Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_AggregationVideoIn3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationInfoVideoIn4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn4TitleArea;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn4Title_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_AggregationInfoVideoIn4LockTooltip;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn4Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoStream4Status_MU;
        /// <summary>
        /// The four video input blocks repeat the same shape of title box, lock image and two
        /// status labels, numbered 1 to 4 in their names. Block 1 is declared after blocks 2 to 4,
        /// so the declaration order here says nothing about on-screen order, which comes from the
        /// UI definition.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AggregationInfoVideoIn1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoVideoIn1TitleArea;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn1Title_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_AggregationInfoVideoIn1LockTooltip;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoIn1Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoVideoStream1Status_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationDetails;
        /// <summary>
        /// Expander.Expanded reports whether the child is shown. A collapsed expander keeps its
        /// child's widgets alive, so labels inside it can still be updated while hidden and show
        /// the latest values when expanded.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Expander MainWindow_Expander_AggregationDetails;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AggregationDeviceInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AggregationInfoFirmwareVersion;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoFirmwareVersion;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_AggregationInfoFirmwareVersionMismatch;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoModelNumber;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoModelNumberTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoSerialNumber;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoSerialNumberTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_AggregationDetails;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkStatusTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkIpAddressTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoFirmwareVersionTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkPhysicalAddressTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkActiveConnectorTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkStatus;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkIpAddress;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkPhysicalAddress;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationNetworkActiveConnector;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoInternalTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoMinSafeTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationInfoMaxSafeTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_TxTemperature;
        /// <summary>
        /// The Celsius and Fahrenheit grids each hold separate current, minimum and maximum labels.
        /// A value written into one grid does not appear in the other, so a reading shown in both
        /// units needs both labels set. With F = C × 9 / 5 + 32, a reading of 40 °C becomes 104 °F
        /// and −10 °C becomes 14 °F.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Grid_TxTemperatureCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMinUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMaxUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMinCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMaxCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Grid_TxTemperatureFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMinUnitFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureUnitFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMaxUnitFahrenheit;
        /// <summary>
        /// In the Fahrenheit grid the current-value label is declared before the minimum label,
        /// unlike the Celsius grid. Field order has no effect on binding or layout, since both go
        /// by id.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMinFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTemperatureMaxFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AggregationDetails_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AggregationInfoAudio;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Backchannel;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_BackchannelDestination;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_BackchannelTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_ConfigurationAudioTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Headphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_HeadphoneTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Lineout;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineoutTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_SendTo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_P2PInfoState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow_InfoIconview;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport MainWindow_GtkViewPort_InfoIconview;
        /// <summary>
        /// An IconView lays out items in a grid from a TreeModel, using its text and pixbuf columns
        /// or cell renderers. SelectedItems returns TreePaths, which must be turned into iters
        /// through the same model before any values can be read.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.IconView MainWindow_IconView_AggregationSelection;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TxTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_Streams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_SearchStreams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_SearchStreams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_SearchStreams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.EventBox MainWindow_Eventbox_ClearCrossSearchStreams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_SearchStreamsImageOverlap;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_ClearCrossSearchStreams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_ClearCrossSearchStreams_Prelight;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_ScrolledWindow_Streams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport MainWindow_ViewPort_Streams;
        /// <summary>
        /// SelectionMode decides how many paths SelectedItems can hold: at most one with Single,
        /// any number with Multiple, and possibly none in either. Code that takes the first
        /// selected path has to handle an empty array.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.IconView MainWindow_Iconview_Streams;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_StreamsTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow_RxTab;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport GtkViewport2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_Tab;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Expander MainWindow_Expander_Settings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Notebook MainWindow_Notebook_Settings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AudioVolumesSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AudioVolumesSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AnalogAudioVolumeSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Headphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_HeadphoneVolume;
        /// <summary>
        /// Scale.Value is a double held within its Adjustment, from Lower up to Upper minus
        /// PageSize. On a 0 to 100 range with a PageSize of 10, the highest reachable value is
        /// therefore 90. ValueChanged fires both for user drags and for assignments from code.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HScale MainWindow_HScale_HeadphoneVolume;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_HeadPhoneDB;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ResetHeadphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_MuteHeadphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_LineIn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineInGain;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HScale MainWindow_HScale_LineInGain;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineInDB;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ResetLineIn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_MuteLineIn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_LineOut;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineOutVolume;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HScale MainWindow_HScale_LineOutVolume;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineOutDB;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ResetLineOut;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_MuteLineOut;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Microphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MicrophoneGain;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HScale MainWindow_HScale_MicrophoneGain;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MicrophoneDB;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ResetMicrophone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_MuteMicrophone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_AudioVolumesSettings;
        /// <summary>
        /// CheckButton.Toggled fires both on user clicks and when Active is assigned from code.
        /// Refreshing the box from stored state therefore runs the same handler as a user change,
        /// unless that handler tells the two apart.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_EnableAudio;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AudioVolumesSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_AudioSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AudioSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Grid_P2PAudio;
        /// <summary>
        /// ComboBoxText stores plain strings. Active is the 0-based index of the chosen entry, or
        /// -1 for none, in which case ActiveText is null, so both cases need handling. Appending
        /// the same string twice creates two distinct entries.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_Combobox_RxLineOutAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LineOutAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_Combobox_BackChannelAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_BackChannelAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_HeadphoneAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_Combobox_RxHeadphoneAudioSource;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AudioSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_MonitorsSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_MonitorsCommonPart;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_PhysicalLayoutPreview;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_ScrolledWindow_PhysicalLayoutPreview;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport MainWindow_ViewPort_PhysicalLayoutPreview;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.IconView MainWindow_IconView_PhysicalLayoutPreview;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_PhysicalLayoutTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_DigitizerIdentificationDialog;
        /// <summary>
        /// This field is declared as Gtk.Grid despite the Table in its name. The builder object
        /// with this id must be a Grid, and children are placed with Attach(child, left, top,
        /// width, height), not with Table's attach ranges.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Table_MonitorConfiguration;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_FixedEdidSettingsForP2PAllButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_FixedEdidTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_FixedEdidUpdateLockedMonitor;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_FixedEdidClearLockedMonitor;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_Box_FixedEdidCheckboxes;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_CheckButton_FixedEdidLockMonitor;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_CheckButton_FixedEdidAudioPresent;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_MonitorOrientation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OrientationTitle;
        /// <summary>
        /// A ButtonBox arranges its buttons according to its LayoutStyle and gives them equal size
        /// unless a child is marked non-homogeneous.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ButtonBox MainWindow_HButtonBox_MonitorOrientation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ClockwiseRotation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_CounterclockwiseRotation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelSelectMonitorTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_Monitors;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_ConnectionSettingsForP2P;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_MaximizeVideoModeCompatibility;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_EnableAdvancedDisplayModes;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_MonitorPowerSavingSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_StabilizeLatency;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_EnableMonitorPowerSaving;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_MonitorPowerSavingDelay;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TurnOffDisplay;
        /// <summary>
        /// SpinButton.Value is a double held within its Adjustment. ValueAsInt rounds to the nearer
        /// whole number, so 2.4 gives 2 and 2.5 gives 3. Typed text is only committed to Value on
        /// Enter, on focus loss, or when Update is called.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.SpinButton MainWindow_SpinButton_MonitorPowerSavingDelay;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Minutes;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MonitorsSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_RS232Settings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_EditRs232Settings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232BaudRate;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232BaudRateValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232DataBits;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232DataBitsValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232FlowControl;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232FlowControlValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232Parity;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232ParityValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232State;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232StateValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232StopBits;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Rs232StopBitsValue;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RS232Settings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Hotkeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OSDAccess;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_UsbHotkeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbFocusHotkeysTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbFocusHotkeysInfo_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_UsbHotkeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor1Title;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor2Title;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_UsbHotkeysComplete;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor3Title;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_UsbHotkeyMonitor4Title;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_MainWindowAccess;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OsdAccessTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_MainWindowKeyCombination;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_DeadKeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_LeftDeadKeys;
        /// <summary>
        /// The eight OSDKey check buttons toggle independently. Any combination of them, including
        /// none at all, can be active at once, so code reading them has to handle the all-cleared
        /// case.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyLeftCtrl;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyLeftShift;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyLeftAlt;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyLeftWin;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_MainWindowAccess;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_RightDeadKeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyRightCtrl;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyRightShift;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyRightAlt;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OSDKeyRightWin;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow MainWindow_GtkScrolledWindow_MainWindowKeyCombination;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.TreeView MainWindow_Treeview_ActiveKey;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_SavedKeyCombination;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_MainWindowHotKey;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_SetSettingsState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LastKeyCombination;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_OsdDisplay;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OsdDisplayCheckboxes;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OsdVisibilityTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OsdVisibilityInfo_MU;
        /// <summary>
        /// The four display check buttons are also independent toggles. All of them can be cleared
        /// at the same time unless a handler restores one.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OsdVisibilityDisplay1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OsdVisibilityDisplay2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OsdVisibilityDisplay3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_OsdVisibilityDisplay4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_OsdVisibilityErrorMessage;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OsdVisibilityErrorMessage;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Hotkeys;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_MoreOptionsSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_CheckbuttonsMoreOptionsTab;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AdditionalOptionsTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_InfoContrainer;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Image MainWindow_Image_Info;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AdditionalOptionsInfo_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_DisablePowerButton;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_EnableHDCP;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_AllowTxLocalConsole;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_LinkRedundancy;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_LinkRedundancyState;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ChangeLinkRedundancy;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_CheckbuttonsMoreOptionsAdvancedOptions;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AdditionalOptionsTitleRebootOptions;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_PowerRecoveryPolicy1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_PowerRecoveryPolicy;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_Combobox_PowerRecoveryPolicy;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_RebootButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AdditionalOptionsRebootSubtitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_PointToPointRxReboot;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_PointToPointTxReboot;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_PointToPointBothReboot;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_CheckbuttonsMoreOptionsAdvancedOptions1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_AdditionalOptionsTitleLedOptions;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_SuppressNoKeyboardLedBlinking;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OtherSettings;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_Network;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_MTU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MTU;
        /// <summary>
        /// Entry.Text is always a string, and an Entry does not limit input to digits. Using it as
        /// a number needs a parse such as int.TryParse that handles empty, non-numeric and
        /// out-of-range text: "1500" parses, while "" and "15x0" do not.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_MTU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ApplyMTU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_NetworkCongestionControl;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_SRT;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_ComboBox_SRT;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_Network;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxSettings_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Expander MainWindow_Expander_RxInputOutputInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AllInputsAndOutputs;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OutputInfoMonitor1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TitleOutputInfoMonitor1_MU;
        /// <summary>
        /// Field names here mix underscore styles, for example MainWindow_LabelOutputInfoMonitor1
        /// beside MainWindow_Label_OutputInfoMonitor3. Binding matches names exactly, so each
        /// spelling must stay identical to its id in the UI definition.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelOutputInfoMonitor1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_OutputInfoMonitor1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OutputInfoMonitor2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelTitleOutputInfoMonitor2_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelOutputInfoMonitor2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_InputsOutputsMonitors3And4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_OutputInfoMonitor2;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OutputInfoMonitor3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelTitleOutputInfoMonitor3_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OutputInfoMonitor3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_OutputInfoMonitor3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_OutputInfoMonitor4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelTitleOutputInfoMonitor4_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OutputInfoMonitor4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_AudioInputsInfoMicrophoneLineIn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_OutputInfoMonitor4;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_InfoAnalogAudioLeft;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TitleOutputInfoHeadphone_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OutputInfoHeadphone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_InfoAnalogAudioLeft;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TitleInputInfoMicrophone_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_InputInfoMicrophone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_InputInfoMicrophone;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_InfoAnalogAudioRight;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TitleInputInfoLineIn_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_InputInfoLineIn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_InfoAnalogAudioRight;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_TitleOutputInfoLineOut_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_OutputInfoLineOut;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_LabelRxInputOutputInfo_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Expander MainWindow_Expander_RxDetails;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_RxDeviceInfo;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoModelNumber;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoModelNumberTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoSerialNumber;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoSerialNumberTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_RxDetails;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkStatusTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkIpAddressTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoFirmwareVersionTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkPhysicalAddressTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkActiveConnectorTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkStatus;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkIpAddress;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkPhysicalAddress;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxNetworkActiveConnector;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoFirmwareVersion;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoMinSafeTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoMaxSafeTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_RxTemperature;
        /// <summary>
        /// The Rx temperature grids mirror the Tx temperature grids field for field, with their own
        /// labels. Updating one set leaves the other unchanged.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Grid_RxTemperatureCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMinUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMaxUnitCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMinCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMaxCelsius;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Grid MainWindow_Grid_RxTemperatureFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMinUnitFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureUnitFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMaxUnitFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMinFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTemperatureMaxFahrenheit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxInfoInternalTemperatureTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxDetails_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_RxTitle_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_Vpn;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_Configuration_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VpnAuthentication_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VpnImportation_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_VPN_Authentication;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_AuthenticationEdit;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Authentication;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_AuthenticationType;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ComboBoxText MainWindow_ComboBox_VPN_Authentication;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_VPN_AuthenticationControls;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_VPNLogin;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.CheckButton MainWindow_Checkbutton_Persistent;
        /// <summary>
        /// With Visibility set to false, an Entry draws each character as its InvisibleChar, but
        /// Text still returns the real characters. Masking changes only what is drawn.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_VPN_Secret;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_VPN_SecretId;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_Secret;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_SecretId;
        /// <summary>
        /// A ToggleButton, unlike a plain Button, stays pressed or released between clicks. Active
        /// reports that state, and Toggled fires on each change, whether it comes from the user or
        /// from code.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ToggleButton MainWindow_ToggleButton_ShowSecret;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Done_VPN_Authentication;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Viewport MainWindow_Viewport_Secrets;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.TreeView MainWindow_Treeview_Secrets;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ButtonBox MainWindow_HButtonBox_AuthenticationVPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ChangeAuthentication;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_VpnResetSecrets;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Table MainWindow_Table_VPN_Details;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_ConfigurationStatus;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_ConfigurationStatusTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_ConnectionStatus;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_ConnectionStatusTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_Details_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_IPAddress;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_IPAddressTitle;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_Importation;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_VBox_ImportationUsb;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VpnUsbInstruction;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.ScrolledWindow GtkScrolledWindow;
        /// <summary>
        /// Rows of a TreeView are only readable through the model it is bound to. A TreePath or
        /// TreeIter taken before the model is replaced or cleared must not be reused afterwards.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.TreeView MainWindow_Treeview_USBDevice;
        /// <summary>
        /// hbuttonbox1, vseparator3 and GtkScrolledWindow keep generic ids. Like every field here
        /// they bind by exact name, so renaming them to match the other fields also means changing
        /// the UI definition.
        /// </summary>
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HButtonBox hbuttonbox1;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Import_VPN_Configuration;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Cancel_VPN_Configuration;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ConfigureVPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator vseparator3;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_MTU_VPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_MTU_VPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Entry MainWindow_Entry_MTU_VPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ApplyMTU_VPN;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Label MainWindow_Label_VPN_Title_MU;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_BottomWindowControlButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_AttemptWakeup;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_EnableP2P;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Separator MainWindow_Separator_EnableP2P;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_EnableTxP2P;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Close;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_Get;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Logs;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Audits;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_LogsVsClose;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_VPNControlButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_VPN_Connect;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_VPN_Disconnect;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_VPN_Connection;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_NetworkScan;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_NetworkScanVsLogs;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ScanNetwork;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_CancelScanNetwork;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_SourcesControlButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_SourcesConnectionButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_RefreshConnection;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Disconnect;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_Connect;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_SourcesConnectionVsStreamsConnection;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Box MainWindow_HBox_StreamsControlButtons;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_DisconnectDynamic;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.Button MainWindow_Button_ConnectDynamic;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.VSeparator MainWindow_VSeparator_StreamsConnectionVsNetworkScan;
        [Gtk.Builder.ObjectAttribute] private global::Gtk.HSeparator MainWindow_HSeparator_BottomWindow;

        /// <summary>
        /// Path at which USB mass storage devices are mounted.
        /// </summary>
        private const string UsbMediaPath = "/media/usb-drive-get-logs";
        
        /// <summary>
        /// Readonly fields can only be assigned in a constructor or initializer, so these
        /// references stay fixed for the window's lifetime. The objects they point to can still
        /// change their own state.
        /// </summary>
        private readonly Interfaces.IActionOnTxInPointToPointClient actionOnTxInPointToPointClient;
        private readonly Utilities.Device.IDocumentManager documentManager;
        private readonly INetworkScanner networkScanner;
        /// <summary>
        /// Values arrive through IProgress&lt;T&gt;.Report. If the instance is a Progress&lt;T&gt;
        /// created where a SynchronizationContext is current, the handler is posted to that context
        /// and runs later, not inside the Report call. Reports can therefore be handled after the
        /// reporting code has moved on.
        /// </summary>
        private readonly IProgress<ListStoreItemChangedEventArgs> connectableItemChangedProgress;
        private readonly IProgress<AppAndDevice.EventArgs<ConnectionStateData>> connectedItemChangedProgress;
        private readonly IProgress<AppAndDevice.EventArgs<Types.StatisticSample>> statisticsCreatedProgress;
        /// <summary>
        /// A System.Threading.Timer runs its callback on a thread-pool thread, never on the GTK
        /// main loop, and with a period shorter than the work it can start a new callback while an
        /// earlier one is still running. Change(due, Timeout.Infinite) makes it one-shot and can
        /// re-arm it, which works even though the field is readonly. Holding it in a field keeps it
        /// from being collected.
        /// </summary>
        private readonly Timer saveLocalSettingsTimer;
        /// <summary>
        /// Dictionary&lt;string, T&gt; compares keys ordinally and case-sensitively by default, so
        /// "Abc" and "abc" are different keys. Add throws ArgumentException on a duplicate key and
        /// the indexer throws KeyNotFoundException for a missing one, while TryGetValue avoids
        /// both. The readonly modifier fixes only the reference, not the contents.
        /// </summary>
        private readonly Dictionary<string, IController> controllersByName;
        private string? autoDisconnectionName;
        /// <summary>
        /// These client fields start as null and are not readonly, so they can be set or cleared
        /// after construction. Every use has to handle the null case.
        /// </summary>
        private IAggregationControllerClient? aggregationControllerClient;
        private IConnectionControllerLocalClient? connectionControllerLocalClient;
        private IUsbController? usbClient;
        /// <summary>
        /// Holding the value as a uint allows unchecked subtraction to give the right difference
        /// across wraparound. For example, 200 − 4294967000 in unchecked uint arithmetic is 496. A
        /// 32-bit millisecond count wraps after about 49.7 days.
        /// </summary>
        private uint lastClickTime = 0;
        /// <summary>
        /// Because the field is typed object, == compares references. Two boxed ints of equal value
        /// are not ==, and neither are two equal strings that are separate instances. Equals or
        /// object.Equals(a, b) compares by value and also handles null on either side.
        /// </summary>
        private object? lastClickItemID;
        private bool minimizeMainWindowDetails;
        /// <summary>
        /// Unlike saveLocalSettingsTimer, this timer is nullable and can be reassigned. Replacing
        /// it without calling Dispose leaves the old instance scheduled, so it can still fire until
        /// it is disposed or collected.
        /// </summary>
        private Timer? saveHotKeysSettingsTimer;
        /// <summary>
        /// Starting as string.Empty rather than null keeps the field non-nullable under nullable
        /// annotations, so string members can be called on it without a null check.
        /// </summary>
        private string originallySelectedItemUuid = string.Empty;
        /// <summary>
        /// This field holds a value from the start, Types.StreamId.Stream1. Code that reads it
        /// before anything else is stored gets Stream1 rather than an absent value.
        /// </summary>
        private Types.StreamId streamSelectionSave = Types.StreamId.Stream1;
        private bool internalUpdate;
        private bool updateFixedEdidSettingsInProgress;
        private bool updateTxSettingsInProgress;
        /// <summary>
        /// A cell renderer draws every row of its column in turn and keeps no value per row. Its
        /// properties are set for each row through column attributes or a cell data function, and
        /// setting one directly affects whichever row is drawn next.
        /// </summary>
        private Gtk.CellRendererPixbuf availabilityRenderer;
        private Gtk.CellRendererText keyCombinationRenderer;
        private Gtk.CellRendererText usernameRenderer;
        private bool initializationDone;
        private MessageAndWidgetDialog? documentRetrievalDialog;
        /// <summary>
        /// This TreeView field has no Gtk.Builder.ObjectAttribute, so autoconnection never fills
        /// it. It stays null until code in this class assigns it.
        /// </summary>
        private Gtk.TreeView? treeView;
        /// <summary>
        /// If the declared type is a struct, the ? makes it a Nullable&lt;T&gt; whose Value throws
        /// when empty, so HasValue must be checked first. If it is a class, the ? is only a
        /// nullable annotation and the field may hold null.
        /// </summary>
        private Types.USBDeviceInfo? massStorageSelection;
        private UsbXmslInformation? latestUsbInformation;

        /// <summary>
        /// Indicates whether digitizator identification dialog is already shown.
        /// </summary>
        private int isDigitizerIdentificationDialogShown;
        private MainWindowViewModel? mainWindowViewModel;
        private string? loggedInUserName;
        private string? latestConnectedUuid;
        private string? latestVpnSourceAddress;

        /// <summary>
        /// Being a const, its value is compiled into every expression that uses it, so changing it
        /// changes each of those results together.
        /// </summary>
        private const int ListStoreColumnIndexOffsetRxDisplayOutputId = 1;
    }
}
