/*
 * Builds and drives the receiver's on-screen display window. The constructor creates Progress
 * reporters for receiver events and builds the sorted, filtered sources tree and streams icon
 * view. It also wires widget and receiver event handlers and opens on the Sources page.
 * InitControls runs the mode-dependent, one-time setup later; it reads the latest common
 * information and subscribes to more receiver events. The hot-key methods convert a KeyCombination
 * to and from the OSD settings widgets. PopulateAudioCombobox schedules its work on the main
 * thread and then restores the aggregation's audio selections.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Gtk;
using Gdk;
using Pango;
using NLog;
using NLog.Layouts;

using KVM.Types;
using KVMClient;



using Solnerel.Rx;
using Utilities.Internal.Shared;
using Solnerel.Types;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Json;
using Nito.AsyncEx;
using Solnerel.Device;
using System.ComponentModel;
using static Solnerel.Rx.OSD;
using Gdk;
using ServiceStack;
using ServiceStack.Text;
using ServiceStack.Model;
using AppAndDevice;
using Application = Gtk.Application;
using Key = Solnerel.Types.Key;
using Utilities.Device;

namespace Solnerel.Rx
{
  public partial class OSD : MainWindow
  {
    private TimeSpan saveHotKeysSettingsTimerInterval = TimeSpan.FromSeconds(1.5);

    /// <summary>
    ///   List of audio settings for point to point connections
    /// </summary>
    private readonly Dictionary<AggregateAudioType, string> audioTypeToSelectionString = new();

    /// <summary>
    /// Filled in the constructor with false for every HideNotificationWindow value except None, so
    /// lookups by any real window key find an entry.
    /// </summary>
    private readonly Dictionary<HideNotificationWindow, bool> hideNotificationValueByHideNotificationWindow = new();

    public OSD()
    {
      // Progress<T> runs its handler on the SynchronizationContext captured when it is
      // constructed, if there is one, so these reporters should be built on the UI thread, as here
      // in the constructor.
      connectableItemChangedProgress = new Progress<ConnectableItemChangedEventArgs>(progressInfo => ConnectableItemChangedProgressHandler(progressInfo));
      connectedItemChangedProgress = new Progress<ConnectedItemChangedEventArgs>(progressInfo => ConnectedItemChangedProgressHandler(progressInfo));
      commonInformationChangedProgress = new Progress<EventArgs<CommonInformation>>(progressInfo => CommonInformationChangedProgressHandler(progressInfo));
      receiverInformationChangedProgress = new Progress<EventArgs<RxInformation>>(progressInfo => ReceiverInformationChangedProgressHandler(progressInfo));
      receiverSettingsChangedProgress = new Progress<EventArgs<RxSettings>>(progressInfo => ReceiverSettingsChangedProgressHandler(progressInfo));
      commonSettingsChangedProgress = new Progress<EventArgs<CommonSettings>>(progressInfo => CommonSettingsChangedProgressHandler(progressInfo));
      statisticsCreatedProgress = new Progress<EventArgs<StatisticSample>>(progressInfo => Receiver_StatisticCreatedProgressHandler(progressInfo));
      // Network scan progress is not handled by this window; the scanned and total counts are
      // passed straight back to the receiver.
      networkScanProgress = new Progress<KVMClient.UnitIPProgressInfo>(ipp => MainWindow.Receiver.SetNetworkScanProgressInformation(ipp.CurrentScannedCount, ipp.TotalScanCount));

      InitializeCachedStrings();
      Build();

      // Only the presence of this file matters, not its content, and it is checked once at
      // construction, so later changes to it are not seen.
      hideNoSignalPreview = File.Exists("/rw/config/HideNoSignal");
      OSD_Treeview_TxList.MotionNotifyEvent += HandleMotionNotifyEvent;

      OSD_Image_ClearCrossTxSearch.Pixbuf = new Pixbuf(Solnerel.Device.SharedResources.Images.Clear.AsSharedStream);
      OSD_Image_ClearCrossTxSearch_Prelight.Pixbuf = new Pixbuf(Solnerel.Device.SharedResources.Images.ClearPreLight.AsSharedStream);
      OSD_Eventbox_ClearCrossTxSearch.TooltipText = StringHelper.LoadString("ClearContent");
      OSD_Expander_AggregationDetails.Activated += AutoScrollHandler;

      OSD_Image_ClearCrossSearchStreams.Pixbuf = new Pixbuf(Solnerel.Device.SharedResources.Images.Clear.AsSharedStream);
      OSD_Image_ClearCrossSearchStreams_Prelight.Pixbuf = new Pixbuf(Solnerel.Device.SharedResources.Images.ClearPreLight.AsSharedStream);
      OSD_Eventbox_ClearCrossSearchStreams.TooltipText = StringHelper.LoadString("ClearContent");

      OSD_Button_CounterclockwiseRotation.Image = new Gtk.Image(CounterclockwiseRotationImage);
      OSD_Button_ClockwiseRotation.Image = new Gtk.Image(ClockwiseRotationImage);

      // With multiple languages the keyboard-and-globe icon is scaled to 40x20; otherwise the
      // plain keyboard icon is scaled to 30x25 and the language label is hidden.
      if (LanguageHelper.MultipleLanguageSupport)
      {
        Pixbuf keyboardAndGlobe = new Pixbuf(Solnerel.Device.SharedResources.Images.KeyboardAndGlobeInBlack.AsSharedStream);
        OSD_Button_LanguageKeyboard.Image = new Gtk.Image(keyboardAndGlobe.ScaleSimple(40, 20, InterpType.Bilinear));
      }
      else
      {
        Pixbuf keyboard = new Pixbuf(Solnerel.Device.SharedResources.Images.KeyboardInBlack.AsSharedStream);
        OSD_Button_LanguageKeyboard.Image = new Gtk.Image(keyboard.ScaleSimple(30, 25, InterpType.Bilinear));
        // NoShowAll keeps a later ShowAll on a parent container from showing the hidden label
        // again.
        OSD_Label_CurrentLanguage.NoShowAll = true;
        OSD_Label_CurrentLanguage.Hide();
      }
      OSD_Button_LanguageKeyboard.ImagePosition = PositionType.Left;

      #region - sources list -

      // Ten columns: the item, its info, four thumbnails, details, network information, streams
      // and settings. Reads elsewhere use ListStoreColumnIndex, so that enum and this order must
      // stay aligned.
      ListStore txListStore = new(
        typeof(IConnectableItem),
        typeof(ListStoreItemInfo),
        typeof(ListStoreItemDisplayOutputThumbnail),
        typeof(ListStoreItemDisplayOutputThumbnail),
        typeof(ListStoreItemDisplayOutputThumbnail),
        typeof(ListStoreItemDisplayOutputThumbnail),
        typeof(ListStoreItemDetails),
        typeof(ListStoreItemNetworkInformation),
        typeof(ListStoreItemStreams),
        typeof(ListStoreItemSettings));

      TreeViewColumn mainColumn = new();

      // These renderers are kept in fields; the name renderer is local because it is only reached
      // through RenderItemName. Text widths are in characters, 17 plus OffSetColWidth.
      availabilityRenderer = new CellRendererPixbuf { Width = 40, Height = RowHeight };
      CellRendererText nameRenderer = new() { Alignment = Pango.Alignment.Left, Ellipsize = EllipsizeMode.End, WidthChars = 17 + OffSetColWidth, Height = RowHeight };
      keyCombinationRenderer = new CellRendererText { Alignment = Pango.Alignment.Center, Ellipsize = EllipsizeMode.End, WidthChars = 17 + OffSetColWidth, Height = RowHeight };
      usernameRenderer = new CellRendererText { Alignment = Pango.Alignment.Center, Ellipsize = EllipsizeMode.End, WidthChars = ConnectedStringFormat.Length + OffSetColWidth, Height = RowHeight };

      mainColumn.PackStart(availabilityRenderer, false);
      mainColumn.SetCellDataFunc(availabilityRenderer, new CellLayoutDataFunc(RenderItemAvailability));
      mainColumn.PackStart(nameRenderer, false);
      mainColumn.SetCellDataFunc(nameRenderer, new CellLayoutDataFunc(RenderItemName));
      mainColumn.PackStart(keyCombinationRenderer, false);
      mainColumn.SetCellDataFunc(keyCombinationRenderer, new CellLayoutDataFunc(RenderKeyCombination));
      mainColumn.PackStart(usernameRenderer, false);
      mainColumn.SetCellDataFunc(usernameRenderer, new CellLayoutDataFunc(RenderConnectedUsername));
      mainColumn.Sizing = TreeViewColumnSizing.Fixed;
      mainColumn.FixedWidth = IConnectableItemColumnWidth;
      mainColumn.SortColumnId = 0;

      // Aggregations first, then items of the same kind by name
      txListStore.SetSortFunc(mainColumn.SortColumnId, (ITreeModel model, TreeIter a, TreeIter b) =>
      {
        // Both rows are read as IConnectableItem and their runtime types are compared directly, so
        // each row needs a non-null item.
        IConnectableItem first = model.GetValue(a, (int)ListStoreColumnIndex.IConnectableItem) as IConnectableItem;
        IConnectableItem second = model.GetValue(b, (int)ListStoreColumnIndex.IConnectableItem) as IConnectableItem;
        if (first.GetType() == second.GetType())
        {
          string firstName = (model.GetValue(a, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfo)?.Name;
          string secondName = (model.GetValue(b, (int)ListStoreColumnIndex.ItemInfo) as ListStoreItemInfo)?.Name;
          // Items of the same type sort by name, case-insensitively; a null name sorts before any
          // other name.
          return string.Compare(firstName, secondName, true);
        }
        // For rows of different types, an aggregation on the left returns -1, so aggregations end
        // up above other items.
        return first.IsAggregation ? -1 : 1;
      });
      txListStore.SetSortColumnId(mainColumn.SortColumnId, SortType.Ascending);

      // The tree view's model is this filter over the sorted store, so code that needs the store
      // itself unwraps it, as PopulateAudioCombobox does with GetSubModel.
      TreeModelFilter txListFilter = new(txListStore, null) { VisibleFunc = FilterTree };
      OSD_Treeview_TxList.AppendColumn(mainColumn);

      // Four fixed-size thumbnail columns follow the main column; each uses RenderTxListThumbnail,
      // and the view column index selects the matching store column.
      for (int column = 0; column < 4; column++)
      {
        CellRendererPixbuf thumbnailRenderer = new();
        thumbnailRenderer.SetFixedSize((int)ThumbnailWidth, (int)ThumbnailHeight);
        TreeViewColumn thumbnailColumn = new();
        thumbnailColumn.PackStart(thumbnailRenderer, false);
        thumbnailColumn.SetCellDataFunc(thumbnailRenderer, new CellLayoutDataFunc(RenderTxListThumbnail));
        OSD_Treeview_TxList.AppendColumn(thumbnailColumn);
      }
      OSD_Treeview_TxList.Model = txListFilter;

      #endregion - sources list -

      CreateIconviewInfoItem();

      OSD_Treeview_TxList.Selection.Changed += OnTxListSelectionChangedHandler;
      OSD_Treeview_TxList.KeyReleaseEvent += OnTxListKeyReleased;
      OSD_Treeview_TxList.ButtonReleaseEvent += OnTxListButtonReleased;
      OSD_Treeview_TxList.HasTooltip = true;
      OSD_Treeview_TxList.QueryTooltip += QueryTooltips;

      OSD_Iconview_Streams.SelectionChanged += OnStreamsIconview_SelectionChanged;
      OSD_Iconview_Streams.KeyReleaseEvent += OnStreamsIconViewKeyReleased;
      OSD_Iconview_Streams.ButtonReleaseEvent += OnStreamsIconViewButtonReleased;

      // Each container from GetAllContainers gets the hidden handler attached once, here at
      // construction.
      foreach (Gtk.Container container in GetAllContainers(this))
      {
        container.Hidden += OnContainerHidden;
      }

      // Page 0 shows the sources buttons, page 1 the streams buttons, and page 2 the logs button
      // with its separator. Every other page hides all of them.
      OSD_Notebook_Middle.SwitchPage += (o, e) =>
      {
        if (e.PageNum == 0) { OSD_HBox_SourcesControlButtons.Show(); } else { OSD_HBox_SourcesControlButtons.Hide(); }
        if (e.PageNum == 1) { OSD_HBox_StreamsControlButtons.Show(); } else { OSD_HBox_StreamsControlButtons.Hide(); }
        if (e.PageNum == 2)
        {
          OSD_Button_Logs.Show();
          OSD_VSeparator_LogsVsClose.Show();
        }
        else
        {
          OSD_Button_Logs.Hide();
          OSD_VSeparator_LogsVsClose.Hide();
        }

        // While an aggregation is being configured, any page switch is undone by forcing the
        // Sources page back.
        if (aggregationConfigInProgress)
        {
          OSD_Notebook_Middle.CurrentPage = (int)NotebookIndex.Sources;
        }
      };

      foreach (HideNotificationWindow window in Enum.GetValues(typeof(HideNotificationWindow)))
      {
        if (window != HideNotificationWindow.None)
        {
          hideNotificationValueByHideNotificationWindow[window] = false;
        }
      }

      // CommonSettingsChangedHandler is attached to both the autonomous and the normal
      // settings-changed events, so both kinds of change are handled the same way.
      MainWindow.Receiver.CommonInformationChanged += CommonInformationChangedHandler;
      MainWindow.Receiver.ReceiverInformationChanged += ReceiverInformationChangedHandler;
      MainWindow.Receiver.CommonSettingsChangedAutonomously += CommonSettingsChangedHandler;
      MainWindow.Receiver.CommonSettingsChanged += CommonSettingsChangedHandler;
      MainWindow.Receiver.ReceiverSettingsChanged += Receiver_ReceiverSettingsChangedHandler;
      MainWindow.Receiver.NetworkScanRequested += Receiver_NetworkScanRequestedHandlerAsync;
      MainWindow.Receiver.ShowMessageToUser += ReceiverNotifyUserHandler;
      MainWindow.Receiver.HideMessageToUser += ReceiverStopNotifyUserHandler;
      MainWindow.Receiver.StatisticsCreated += Receiver_StatisticCreatedHandler;
      ConnectionsController.ListStoreItemChanged += OnListStoreItemChanged;
      MainWindow.Receiver.ConnectionsController.ConnectedItemChanged += OnSourceControllerConnectedItemChanged;

      // UpdateControls runs here with whatever state exists at construction; InitControls runs it
      // again later.
      UpdateControls();
      OSD_Treeview_TxList.HasTooltip = true;

      OSD_Notebook_Settings.SwitchPage += (o, e) =>
      {
        // Selecting settings page 6 forces the power recovery section to render again.
        if (e.PageNum == 6)
        {
          ForcePowerRecoveryRendering();
        }
      };

      #region - streams -

      CellRendererPixbuf streamPixbufRenderer = new() { Xalign = 0.5f, Yalign = 0.5f };
      CellRendererText streamNameRenderer = new() { Alignment = Pango.Alignment.Center, Ellipsize = EllipsizeMode.End };
      OSD_Iconview_Streams.PackStart(streamPixbufRenderer, false);
      OSD_Iconview_Streams.SetCellDataFunc(streamPixbufRenderer, new CellLayoutDataFunc(RendererPixbufForIconview));
      OSD_Iconview_Streams.PackStart(streamNameRenderer, false);
      OSD_Iconview_Streams.SetCellDataFunc(streamNameRenderer, new CellLayoutDataFunc(RendererStreamNameForIconview));

      // Six stream columns; sorting is registered on sort id 0 but compares the StreamName column
      // case-insensitively.
      ListStore streamsListStore = new(typeof(StreamId), typeof(string), typeof(string), typeof(byte[]), typeof(bool), typeof(bool));
      streamsListStore.SetSortFunc(0, (ITreeModel model, TreeIter a, TreeIter b) =>
        string.Compare(model.GetValue(a, (int)StreamsListStoreColumnIndex.StreamName) as string, model.GetValue(b, (int)StreamsListStoreColumnIndex.StreamName) as string, true));
      streamsListStore.SetSortColumnId(0, SortType.Ascending);

      // The icon view, like the sources tree, sees a filter over the sorted store, with visibility
      // decided by FilterIconview.
      TreeModelFilter streamsFilter = new(streamsListStore, null) { VisibleFunc = FilterIconview };
      OSD_Iconview_Streams.Model = streamsFilter;

      #endregion - streams -

      // Aggregation edits raised by this window are queued on the receiver through
      // EnqueueAggregationUpdate.
      AggregationUpdated += MainWindow.Receiver.EnqueueAggregationUpdate;
      OSD_Notebook_Middle.CurrentPage = (int)NotebookIndex.Sources;
    }

    #region - Events -

    internal event EventHandler<EventArgs<(string name, string description, ConnectionMapping connectionMapping, bool removed)>> AggregationUpdated;

    #endregion - Events -

    /// <summary>
    /// UpdateControls runs on every call, and everything after the initDone guard runs only on the
    /// first call. That first call needs latestCommonInformation to be set, because its properties
    /// are read directly.
    /// </summary>
    public void InitControls()
    {
      UpdateControls();
      if (initDone) { return; }
      initDone = true;

      // The receiver's mode picks one of two setups: network mode unless point-to-point mode is
      // enabled.
      if (!MainWindow.Receiver.IsPointToPointModeEnabled)
      {
        InitControlsForNetworkMode();
      }
      else
      {
        InitControlsForPointToPointMode();
      }

      UpdateSelectionDetailsVisibility();
      OSD_GtkScrolledWindow.Show();
      base.ModifyBg(StateType.Normal);
      InitAudioControls();

      OSD_Label_RxInfoModelNumber.Text = latestCommonInformation.ProductName;
      OSD_LabelRxInfoSerialNumber.Text = latestCommonInformation.SerialNumber;
      OSD_Label_RxInfoFirmwareVersion.Text = latestCommonInformation.FirmwareRevision;

      if (!MainWindow.Receiver.LowLevelFrontEndSessionData.IsHdcpCapable)
      {
        OSD_Checkbutton_EnableHDCP.Hide();
      }
      if (latestCommonInformation.DetailedDeviceType.IsDual())
      {
        OSD_HBox_InputsOutputsMonitors3And4.Hide();
      }

      CreateAndPopulateIconviewPhysicalLayout(OSD_IconView_PhysicalLayoutPreview);
      OSD_LabelRxInfoTemperature.Text = StringHelper.LoadString("Unavailable");
      // Settings pages 2 and 3 are hidden on every first initialisation, whatever the mode.
      OSD_Notebook_Settings.GetNthPage(2).Hide();
      OSD_Notebook_Settings.GetNthPage(3).Hide();
      UpdateMainWindowInterface(LatestCommonSettings, latestReceiverSettings);

      OSD_VPaned_MiddleWindow.Position = 310;

      // These subscriptions sit behind the initDone guard, so calling InitControls again never
      // attaches the handlers twice.
      LanguageHelper.LanguageChanged += LanguageHelper_LanguageChanged;
      MainWindow.Receiver.OSDVisibilityChanged += OSDVisibilityChangedHandler;
      MainWindow.Receiver.QuickViewRequested += Receiver_QuickViewRequested;
      MainWindow.Receiver.UsbController.UsbGetLogsReady += USBDeviceGetLogsReady;
      MainWindow.Receiver.NewUnidentifiedDigitizerDetected += Receiver_NewUnidentifiedDigitizerDetected;
      MainWindow.Receiver.VerifyIfUsbDigitizerCalibrationIsNeeded();
    }

    /// <summary>
    /// Maps a tree view column to its store column. View 0, the main column, gives store 1 (item
    /// info), and views 1 to 4, the thumbnails, give stores 2 to 5. For example, view column 3
    /// gives store column 4. Any other index gives -1.
    /// </summary>
    internal static int ConvertTreeViewColumnIndexToListStoreIndex(int treeViewColumnIndex)
    {
      return
        treeViewColumnIndex switch
        {
          0 => 1,
          1 => 2,
          2 => 3,
          3 => 4,
          4 => 5,
          _ => -1,
        };
    }

    #region - input outputs -

    /// <summary>
    /// Looks for the nearest ScrolledWindow among at most ten ancestors of the expander and returns
    /// if none is found. It then moves the vertical adjustment toward the end of the content.
    /// </summary>
    public static void AutoScrollHandler(object sender, EventArgs args)
    {
      if (sender is Expander expander)
      {
        ScrolledWindow parenScrolledWindow = null;
        Widget w = expander.Parent;
        {
          for (int cnt = 10; cnt != 0 && w != null; --cnt, w = w.Parent)
          {
            if (w is ScrolledWindow window) { parenScrolledWindow = window; break; }
          }
        }
        if (parenScrolledWindow == null) { return; }
        Adjustment adjustment = parenScrolledWindow.Vadjustment;
        // A GTK adjustment clamps its value to Upper minus PageSize. With Upper 1000 and PageSize
        // 300, the expanded case asks for 1300 but lands on 700, the bottom of the content.
        parenScrolledWindow.Vadjustment.Value = expander.Expanded ? adjustment.Upper + adjustment.PageSize : adjustment.Upper - adjustment.PageSize;
      }
    }

    #endregion - input outputs -

    #region - hot keys -

    /// <summary>
    ///   Sets the various controls related to the local OSD hotkey settings according to the those specified by the users.
    /// </summary>
    public void SetOSDSettingsSectionFromHotKeys(KeyCombination keyCombination)
    {
      // The key list holds the Key in column 0. The loop walks the rows and stops on the first row
      // whose key equals the combination's active key.
      ListStore listStore = (ListStore)OSD_Treeview_ActiveKey.Model;
      TreeIter iterForKey;
      #region - active key -
      {
        // Find active key and active it
        if (listStore.GetIterFirst(out iterForKey))
        {
          do
          {
            object value = listStore.GetValue(iterForKey, 0);
            if (value is Key k)
            {
              if (k == keyCombination.ActiveKey) { break; }
            }
          } while (listStore.IterNext(ref iterForKey));
        }
      }
      OSD_Treeview_ActiveKey.Selection.SelectIter(iterForKey);
      OSD_Treeview_ActiveKey.ScrollToCell(listStore.GetPath(iterForKey), null, false, 0, 0);
      #endregion - active key -

      // dead keys
      bool leftControl = false, leftAlt = false, leftShift = false, leftWin = false, rightControl = false, rightAlt = false, rightShift = false, rightWin = false;
      foreach (Key key in keyCombination.DeadKeys)
      {
        switch (key)
        {
          case Key.LeftControl: leftControl = true; break;
          case Key.RightControl: rightControl = true; break;
          case Key.LeftAlt: leftAlt = true; break;
          case Key.RightAlt: rightAlt = true; break;
          case Key.LeftShift: leftShift = true; break;
          case Key.RightShift: rightShift = true; break;
          case Key.LeftMeta: leftWin = true; break;
          case Key.RightMeta: rightWin = true; break;
          default: break;
        }
      }
      // All eight check buttons are written, so this fully replaces the previous modifier state
      // shown.
      OSD_Checkbutton_OSDKeyLeftCtrl.Active = leftControl;
      OSD_Checkbutton_OSDKeyLeftAlt.Active = leftAlt;
      OSD_Checkbutton_OSDKeyLeftShift.Active = leftShift;
      OSD_Checkbutton_OSDKeyLeftWin.Active = leftWin;
      OSD_Checkbutton_OSDKeyRightCtrl.Active = rightControl;
      OSD_Checkbutton_OSDKeyRightAlt.Active = rightAlt;
      OSD_Checkbutton_OSDKeyRightShift.Active = rightShift;
      OSD_Checkbutton_OSDKeyRightWin.Active = rightWin;
    }

    /// <summary>
    ///   Builds the OSD invocation key combination from the dead key check buttons and the selected active key.
    /// </summary>
    public KeyCombination GetOSDInvokeFromOSDSettingsSection()
    {
      // dead keys
      SortedSet<Key> deadKeys = new(new KeyComparator());
      if (OSD_Checkbutton_OSDKeyLeftCtrl.Active) { _ = deadKeys.Add(Key.LeftControl); }
      if (OSD_Checkbutton_OSDKeyLeftAlt.Active) { _ = deadKeys.Add(Key.LeftAlt); }
      if (OSD_Checkbutton_OSDKeyLeftShift.Active) { _ = deadKeys.Add(Key.LeftShift); }
      if (OSD_Checkbutton_OSDKeyLeftWin.Active) { _ = deadKeys.Add(Key.LeftMeta); }
      if (OSD_Checkbutton_OSDKeyRightCtrl.Active) { _ = deadKeys.Add(Key.RightControl); }
      if (OSD_Checkbutton_OSDKeyRightAlt.Active) { _ = deadKeys.Add(Key.RightAlt); }
      if (OSD_Checkbutton_OSDKeyRightShift.Active) { _ = deadKeys.Add(Key.RightShift); }
      if (OSD_Checkbutton_OSDKeyRightWin.Active) { _ = deadKeys.Add(Key.RightMeta); }

      // active key
      Key activeKey = default;
      if (OSD_Treeview_ActiveKey.Selection.GetSelected(out ITreeModel model, out TreeIter iter)
          && model.GetValue(iter, 0) is Key k)
      {
        activeKey = k;
      }

      return new KeyCombination(activeKey, deadKeys.ToHashSet());
    }

    #endregion - hot keys -

    internal void PopulateAudioCombobox(List<string> outputEntries, string inputEntry)
    {
      // The whole body is scheduled on the main thread, so callers may invoke this from any thread
      // and the combo boxes change later.
      UIManager.ScheduleOnMainThread(() =>
      {
        TreeIter iter;
        // Blank or whitespace-only output names are dropped. Each name is added to a combo box
        // only if that box does not already list it, so repeated calls add no duplicates.
        List<string> filteredList = outputEntries.Where(e => !String.IsNullOrWhiteSpace(e)).ToList();

        foreach (string entry in filteredList)
        {
          if (!OSD_Combobox_Headphone.Model.DoesIterExist(entry))
          {
            OSD_Combobox_Headphone.AppendText(entry);
          }
          if (!OSD_Combobox_Lineout.Model.DoesIterExist(entry))
          {
            OSD_Combobox_Lineout.AppendText(entry);
          }
        }

        // The input entry goes only to the back-channel destination box, and only when it is not
        // blank and not already present.
        if (!String.IsNullOrWhiteSpace(inputEntry) && !OSD_Combobox_BackchannelDestination.Model.DoesIterExist(inputEntry))
        {
          OSD_Combobox_BackchannelDestination.AppendText(inputEntry);
        }

        // After the lists are filled, and only if the item being edited has a row, its aggregation
        // mapping sets the headphone, line-out and back-channel selections.
        if (TryGetIterByConnectableItem(editingConnectableItem, out iter))
        {
          ListStore list = TreeModelExtensions.GetSubModel<ListStore>(OSD_Treeview_TxList.Model);
          ListStoreItemDetailsAggregation details = list.GetValue(iter, (int)ListStoreColumnIndex.ItemDetails) as ListStoreItemDetailsAggregation;
          SetAudioCombobox(OSD_Combobox_Headphone, details.Mapping.HeadphoneAudioSource, AggregateAudioType.Headphone);
          SetAudioCombobox(OSD_Combobox_Lineout, details.Mapping.LineoutAudioSource, AggregateAudioType.LineOut);
          SetAudioCombobox(OSD_Combobox_BackchannelDestination, details.Mapping.AudioBackChannelDestination, AggregateAudioType.BackChannelDestination);
        }
      });
    }

    internal void UpdateLanguageControls()
    {
      // The current user counts as the auto-login user only when credentials are set and the user
      // name equals the receiver's auto-login name.
      bool isAutologinUser = KVMClient.UnitAccess.Instance.SV2Controller.AreCredentialsSet && MainWindow.Receiver.GetAutoLoginUserName() == KVMClient.UnitAccess.Instance.SV2Controller.UserName;
      // Language controls are shown for the auto-login user or in point-to-point mode, with the
      // label set to the current locale's localized language name.
      if (isAutologinUser || MainWindow.Receiver.IsPointToPointModeEnabled)
      {
        OSD_HBox_LanguageKeyboard.Show();
        OSD_Label_CurrentLanguage.LabelProp = LanguageHelper.GetCurrentLocale().LocalizedLanguageName;
      }
      else
      {
        OSD_HBox_LanguageKeyboard.Hide();
      }
    }

    internal void UpdateAuthenticationControls()
    {
      // A domain user name is shortened to ADUtils.UserNameFragment followed by "@..."; the
      // tooltip always carries the full name.
      OSD_Label_UserName.Text = Utilities.Internal.Shared.ADUtils.IsDomainUser(KVMClient.UnitAccess.Instance.SV2Controller.UserName) ? Utilities.Internal.Shared.ADUtils.UserNameFragment(KVMClient.UnitAccess.Instance.SV2Controller.UserName) + "@..." : KVMClient.UnitAccess.Instance.SV2Controller.UserName;
      OSD_Label_UserName.TooltipText = KVMClient.UnitAccess.Instance.SV2Controller.UserName;
      // Logout is enabled only when credentials are set and the logged-in user is not the
      // auto-login user.
      OSD_Button_Logout.Sensitive = KVMClient.UnitAccess.Instance.SV2Controller.AreCredentialsSet && MainWindow.Receiver.GetAutoLoginUserName() != KVMClient.UnitAccess.Instance.SV2Controller.UserName;
    }
  }
}
