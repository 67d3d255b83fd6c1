/*
 * Builds and refreshes parts of the GTK receiver window: a list of VPN secrets per authentication
 * type, a list of active keys, an icon view of the physical monitor outputs and the network
 * congestion combo box. It also provides the filter callbacks that decide which transmitter and
 * aggregation rows, and which stream thumbnails, are visible. InitializeControls is the entry
 * point: it runs UpdateControls on every call, and does the rest only on the first call, guarded
 * by initializationDone. Row data is read by fixed column index. In the connection list, 1 holds
 * info, 6 details, 7 network, 8 streams and 9 settings. In the stream icon view, 2 holds the name,
 * 3 the thumbnail and 5 the mapped flag. These indices must match how those stores are built.
 * Visible text comes from StringHelper, and ReloadVpnString re-applies titles and rebuilds the
 * secrets rows from the current data.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Solnerel.Device.Core;
using Solnerel.Device.Interfaces.Core;
using Solnerel.KeepAlive.Core.DeviceStatus;
using Solnerel.Rx.Types;
using Solnerel.ServiceInterface.Core;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils.Core;
using Gtk;
using KVM.Types.Core;
using KVM.WebServiceModel.Core;
using KVMClient;
using KVMClient.Device.Core;
using KVMClient.Interfaces;
using Nito.AsyncEx;
using NLog;
using ServiceStack;
using ComboBox = Gtk.ComboBox;
using Window = Gtk.Window;
using Utilities.Device;
using CheckButton = Gtk.CheckButton;
using Utilities.Internal.Shared;
using ArchOperatingSystem.Journalling;
using Component = Utilities.Device.Component;
using Pango;
using DateLogger = Solnerel.Rx.Types.DateLogger;
#endregion

namespace Solnerel.Rx
{
    /// <summary>
    /// GTK gui of the Extio 3 Rx application.
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Fills the secrets list with one row per entry of LatestPersistenceByAuthenticationType,
        /// as authentication type, loaded flag and persisted flag. Display is left to the cell data
        /// functions rather than to attribute bindings. Columns are appended on every call, so the
        /// method relies on being reached only through the once-only part of InitializeControls, in
        /// MassStorage mode.
        /// </summary>
        private void InitializeTreeviewLoadedSecrets()
        {
            CellRendererText cellRendererAuthenticationType = new CellRendererText { Alignment = Pango.Alignment.Left };

            // The loaded and persisted columns show icons, centred horizontally with Xalign 0.5.
            var cellRendererSecretLoaded = new CellRendererPixbuf()
            {
                Xalign = 0.5f
            };
            var cellRendererSecretPersisted = new CellRendererPixbuf()
            {
                Xalign = 0.5f
            };

            // The store's column types fix the value order, so every AppendValues call must pass
            // type, loaded, persisted in that order.
            ListStore secretsStore = new ListStore(typeof(AuthenticationType), typeof(bool), typeof(bool));

            // Add each tuple to the store.
            LatestPersistenceByAuthenticationType.ForEach(pair => secretsStore.AppendValues(pair.Key, pair.Value.loaded, pair.Value.persisted));

            MainWindow_Treeview_Secrets.Model = secretsStore;
            // With SelectionMode.None the list is display-only and no row can be selected.
            MainWindow_Treeview_Secrets.Selection.Mode = SelectionMode.None;

            // Create a column for the authentication type
            var nameAuthenticationTypeColumn = new TreeViewColumn { Alignment = 0.5f, Title = StringHelper.LoadString("AuthenticationType_ColumnTitle") };

            // Create a column for the loaded state
            var titleSecretLoadedColumn = new TreeViewColumn { Alignment = 0.5f, Title = StringHelper.LoadString("IsLoaded_ColumnTitle") };

            // Create a column for the persisted state
            var titleSecretPersistedColumn = new TreeViewColumn { Alignment = 0.5f, Title = StringHelper.LoadString("IsPersisted_ColumnTitle") };

            // The text renderer is packed with expand true so it can take spare width; the icon
            // renderers use false and keep their natural size.
            nameAuthenticationTypeColumn.PackStart(cellRendererAuthenticationType, true);
            nameAuthenticationTypeColumn.SetCellDataFunc(cellRendererAuthenticationType, RenderAuthenticationType);
            titleSecretLoadedColumn.PackStart(cellRendererSecretLoaded, false);
            titleSecretLoadedColumn.SetCellDataFunc(cellRendererSecretLoaded, RenderSecretLoaded);
            titleSecretPersistedColumn.PackStart(cellRendererSecretPersisted, false);
            titleSecretPersistedColumn.SetCellDataFunc(cellRendererSecretPersisted, RenderSecretPersisted);

            // Append order fixes the column positions 0, 1 and 2, which ReloadVpnString uses when
            // it retitles these columns by index.
            MainWindow_Treeview_Secrets.AppendColumn(nameAuthenticationTypeColumn);
            MainWindow_Treeview_Secrets.AppendColumn(titleSecretLoadedColumn);
            MainWindow_Treeview_Secrets.AppendColumn(titleSecretPersistedColumn);
        }

        /// <summary>
        /// Determines whether the Tx settings coincide with the Rx settings.
        /// </summary>
        /// <param name="txCommonSettings">The Tx settings.</param>
        /// <param name="rxCommonSettings">The Rx settings.</param>
        /// <param name="settingsInMismatch">
        /// Generate a list of setting names when settings don't coincide.
        /// </param>
        /// <returns>
        /// True if Tx settings don't coincide with Rx settings; false otherwise or if
        /// <paramref name="txCommonSettings"/> is <see langword="null"/>.
        /// </returns>
        private bool AreMirrorSettingsInMismatch(
            ListStoreItemSettingsTransmitter txCommonSettings,
            CommonSettings rxCommonSettings,
            out string settingsInMismatch
        )
        {
            // Try to read settings from Tx. It is possible that Tx doesn't return a setting value or doesn't support an Solnerel setting (e.g. when it is switching in a mirror configuration)
            if (txCommonSettings == null)
            {
                // Missing Tx settings count as no mismatch, and the out text stays null, so
                // callers can test the result alone.
                settingsInMismatch = null;
                return false;
            }

            // Create a list of strings.
            List<string> settings = new List<string>(4);

            // Initially empty.
            settingsInMismatch = null;

            // Compare the Audio setting of both, add it to settings mismatch.
            if (txCommonSettings.DisableAudio != rxCommonSettings.DisableAudio)
            {
                // Each check adds a localized setting name. The Tx and Rx property names differ,
                // for example IsBondingEnabled against EnableNetworkBonding, so pairs are matched
                // by meaning and not by name.
                settings.Add(StringHelper.LoadString("DisableAudio"));
            }

            // Compare the NetworkBonding setting of both, add it to settings mismatch.
            if (txCommonSettings.IsBondingEnabled != rxCommonSettings.EnableNetworkBonding)
            {
                settings.Add(StringHelper.LoadString("NetworkBonding_Enable"));
            }

            // Compare the PowerRecovery setting of both, add it to settings mismatch.
            if (txCommonSettings.PowerRecoveryPolicy != rxCommonSettings.PowerRecoveryPolicy)
            {
                settings.Add(StringHelper.LoadString("PowerRecoveryPolicy"));
            }

            // Compare the DisablePowerButton setting of both, add it to settings mismatch.
            if (txCommonSettings.DisablePowerButton != rxCommonSettings.DisablePowerButton)
            {
                settings.Add(StringHelper.LoadString("DisablePowerButton"));
            }

            // Compare the EnableHDCP setting of both, add it to settings mismatch.
            if (txCommonSettings.IsHdcpEnabled != rxCommonSettings.EnableHdcp)
            {
                settings.Add(StringHelper.LoadString("EnableHDCP"));
            }

            // The message is built only when at least one name was collected, so on a match
            // settingsInMismatch stays null.
            bool hasMismatch = settings.Any();

            if (hasMismatch)
            {
                // Example: if audio and HDCP differ, the list holds the DisableAudio and
                // EnableHDCP texts, joined as "first, second" and inserted into the
                // MirrorSettingsMismatch format.
                var commaSeparatedList = string.Join(", ", settings);
                settingsInMismatch = string.Format(StringHelper.LoadString("MirrorSettingsMismatch"), commaSeparatedList);
            }

            return hasMismatch;
        }

        /// <summary>
        /// Generates string from <see cref="VideoMode"/>.
        /// </summary>
        /// <param name="videoMode">The video mode.</param>
        /// <returns></returns>
        private string GenerateVideoModeText(VideoMode videoMode)
        {
            if (videoMode == null)
            {
                // A null mode yields the localized NoMode text instead of a formatted mode.
                return StringHelper.LoadString("NoMode");
            }

            // Casting the numerator to double forces floating division, so a 60000/1001 rate gives
            // about 59.94 rather than a truncated 59. A zero denominator gives infinity or NaN
            // instead of an exception.
            double refreshRate = (double)videoMode.FrameRate.Numerator / videoMode.FrameRate.Denominator;

            // Arguments are width, height, "i" or "p" for interlaced or progressive, and the rate,
            // for example 1920, 1080, "p", 59.94 for a progressive mode.
            return string.Format(StringHelper.LoadString("StreamVideoMode_Format"), videoMode.FrameSize.Width, videoMode.FrameSize.Height, videoMode.IsInterlaced ? "i" : "p", refreshRate);
        }

        /// <summary>
        /// Reject the receivers based on filters.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="iter"></param>
        /// <returns></returns>
        private bool FilterTree(ITreeModel model, TreeIter iter)
        {
            // Visibility callback for the connection list filter. A row is shown only when the
            // sources filter mode accepts it and the search text matches its name, or a UUID, host
            // or connected username of its transmitters.
            var sourcesFilterMode = LatestRxSettings.FilterSourcesList;

            // Set initial sources filter flag.
            var sourcesFilter = (sourcesFilterMode == FilterSourcesList.ShowAll);

            // Reject parent item.
            if (!(model.GetValue(iter, 1) is ListStoreItemInfo aInfo)
                // Hiding unrelated senders from mirroring OM
                || (LatestCommonInformation.OperationalMode == OperationalMode.MirrorTx && model.GetValue(iter, 6) is ListStoreItemDetailsAggregation aDetails && aDetails.Mapping.ContainDefaultAutoUuid()))
            {
                // Rows without a ListStoreItemInfo in column 1 are always hidden. In MirrorTx
                // mode, aggregations whose mapping contains the default auto UUID are hidden as
                // well.
                return false;
            }

            // Determine if name filter is empty.
            if (string.IsNullOrWhiteSpace(MainWindow_Entry_Search.Text) && sourcesFilter)
            {
                // An empty search with ShowAll accepts the row at once, skipping the matching work
                // below.
                return true;
            }

            var name = aInfo.Name;
            bool valueUuidFound = false;
            bool valueIpFound = false;
            bool valueUsernameFound = false;
            // A null name makes the comparison false. An empty search text matches any non-null
            // string, because IndexOf of an empty string returns 0.
            bool nameFound = name?.IndexOf(MainWindow_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1;

            IEnumerable<ListStoreItemInfoTransmitter> calculatedMappingInformations = null;

            // Check at transmitters.
            if (aInfo is ListStoreItemInfoTransmitter item)
            {
                // The |= keeps an earlier ShowAll pass. ShowNotConnectable accepts any
                // transmitter. ShowConnected rejects a transmitter only when a receiver is
                // connected to it and it is not the latest connected one. ShowLastConnected
                // accepts only the latest connected UUID.
                sourcesFilter |= sourcesFilterMode switch
                {
                    FilterSourcesList.ShowNotConnectable => true,
                    FilterSourcesList.ShowConnected => !(item.IsAReceiverConnected && item.Uuid != latestConnectedUuid),
                    FilterSourcesList.ShowLastConnected => item.Uuid == latestConnectedUuid,
                    _ => false,
                };

                // Wrapping the transmitter in a one-item array lets the search code below treat
                // transmitters and aggregations alike.
                calculatedMappingInformations = new[] { item };
            }
            // Check aggregations.
            else if (aInfo is ListStoreItemInfoAggregation aggregation)
            {
                // Get the item details of the aggregation.
                if (model.GetValue(iter, 6) is ListStoreItemDetailsAggregation details)
                {
                    // Determine if aggregation has any transmitter connected or meets the connected filter.
                    var aggregationHasConnectedTransmittersOrShowConnected = sourcesFilterMode == FilterSourcesList.ShowConnected
                                                                            && (details.TransmittersItemByUuid.Values.All(x => !x.Info.IsAReceiverConnected) || aggregation.Uuid == latestConnectedUuid);

                    // Determine if show not connectable filter is checked, all transmitters are not connectable, and aggregation is not the one that is connected,
                    var aggregationHasAllTransmitterNotConnectableAndShowNotConnectable = sourcesFilterMode == FilterSourcesList.ShowNotConnectable
                                                                            && details.TransmittersItemByUuid.Values.All(x => x.Info.ConnectableState == ConnectableState.NotConnectable)
                                                                            && details.TransmittersItemByUuid.Values.All(x => x.Info.Responsiveness == UnitResponsiveness.NotResponding);

                    // Determine if Show Last Connected filter is checked.
                    var aggregationHasAllTransmitterShowLastConnected = sourcesFilterMode == FilterSourcesList.ShowLastConnected;

                    // Unlike the transmitter case, ShowLastConnected accepts every aggregation
                    // regardless of its UUID.
                    sourcesFilter |= aggregationHasConnectedTransmittersOrShowConnected || aggregationHasAllTransmitterNotConnectableAndShowNotConnectable || aggregationHasAllTransmitterShowLastConnected;

                    calculatedMappingInformations = details.TransmittersItemByUuid.Values.Select(v => v.Info);
                }
            }

            // If sources filter passed and we can calculate mapping informations.
            if (sourcesFilter && calculatedMappingInformations != null)
            {
                var allMappingsUuids = calculatedMappingInformations.Select(i => i.Uuid);
                var allMappingsHosts = calculatedMappingInformations.Select(i => i.Uri.Primary.Host);
                var allMappingsUsernames = calculatedMappingInformations.Select(i => i.ConnectedUsername);

                valueUuidFound = allMappingsUuids.Any(u => u.IndexOf(MainWindow_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1);
                valueIpFound = allMappingsHosts.Any(i => i?.IndexOf(MainWindow_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase) > -1);
                // Username matching goes through IsSearchTextInUsername, while UUIDs and hosts use
                // a culture-aware case-insensitive substring test.
                valueUsernameFound = allMappingsUsernames.Any(u => IsSearchTextInUsername(u));
            }

            return (nameFound || valueUuidFound || valueIpFound || valueUsernameFound) && sourcesFilter;
        }

        /// <summary>
        /// Visibility callback for the stream icon view. A row is shown only when its column 5 flag
        /// is true and, if the search text is non-blank, its column 2 name contains that text
        /// ignoring case. The cast unboxes column 5, so that column must hold a bool.
        /// </summary>
        private bool FilterIconview(ITreeModel model, TreeIter iter)
        {
            var connectionMapped = (bool)model.GetValue(iter, 5);
            var nameMatchFilter = connectionMapped;

            if (nameMatchFilter)
            {
                if (!string.IsNullOrWhiteSpace(MainWindow_Entry_SearchStreams?.Text))
                {
                    var name = model.GetValue(iter, 2) as string;

                    nameMatchFilter = name?.IndexOf(MainWindow_Entry_SearchStreams.Text, StringComparison.CurrentCultureIgnoreCase) > -1;
                }
            }

            return nameMatchFilter;
        }

        private void ChangeImageMuteButton(bool mute, Button button)
        {
            // A new Image is created on each call and replaces the button's current image.
            button.Image = mute ? new Image(MuteVolumeImage) : new Image(UnmuteVolumeImage);
        }

        private void ChangeSecretView(bool showSecret)
        {
            // Swaps between the two shared password visibility images instead of creating new
            // ones.
            MainWindow_ToggleButton_ShowSecret.Image = showSecret ? ShowPwdImage : HidePwdImage;
        }

        /// <summary>
        /// Builds a one-column list of Key values whose text comes from RenderMainWindowKey, then
        /// fills it from KeyTranslator's settings map.
        /// </summary>
        private void BuildTreeViewActiveKey()
        {
            var listStore = new Gtk.ListStore(typeof(Solnerel.Types.Key));
            var treeColumn = new TreeViewColumn();
            var keyCodeRenderer = new CellRendererText();
            treeColumn.Title = StringHelper.LoadString("ActiveKey");
            treeColumn.PackStart(keyCodeRenderer, false);
            treeColumn.SetCellDataFunc(keyCodeRenderer, RenderMainWindowKey);
            MainWindow_Treeview_ActiveKey.AppendColumn(treeColumn);
            MainWindow_Treeview_ActiveKey.Model = listStore;

            // GetRange(1, Count - 1) skips the first key. For example, five keys give the keys at
            // positions 1 to 4. The map must hold at least one entry, otherwise GetRange throws.
            var listKeys = KeyTranslator.StringFromExtioSettings.Keys.ToList().GetRange(1, KeyTranslator.StringFromExtioSettings.Count - 1);

            foreach (var key in listKeys)
            {
                listStore.AppendValues(key);
            }

            // The selection handler is attached after the model and rows are set up.
            MainWindow_Treeview_ActiveKey.Selection.Changed += OnMainWindowSettingsIntChanged;
        }

        /// <summary>
        /// Collects the container and all nested containers depth-first. Each container comes
        /// before its descendants, and widgets that are not containers are skipped.
        /// </summary>
        private List<Container> GetAllContainers(Container container)
        {
            var list = new List<Container>() { container };

            foreach (var child in container?.Children)
            {
                if (child is Container childContainer)
                {
                    list.AddRange(GetAllContainers(childContainer));
                }
            }

            return list;
        }

        private void RendererStreamNameForIconview(Gtk.ICellLayout cell_layout, Gtk.CellRenderer cell, ITreeModel tree_model, TreeIter iter)
        {
            // Cell data function that takes the stream name text from column 2 of the icon view
            // model.
            if (tree_model.GetValue(iter, 2) is string name)
            {
                (cell as CellRendererText).Text = name;
            }
        }

        private void RendererPixbufForIconview(Gtk.ICellLayout cell_layout, Gtk.CellRenderer cell, ITreeModel tree_model, TreeIter iter)
        {
            // Cell data function that shows the thumbnail from column 3.
            if (tree_model.GetValue(iter, 3) is Gdk.Pixbuf pixbuf)
            {
                var cellRenderPixbuf = cell as CellRendererPixbuf;
                try
                {
                    cellRenderPixbuf.Pixbuf = pixbuf;
                }
                catch (GLib.GException e)
                {
                    // A GException while assigning the thumbnail is logged and the image cleared,
                    // so one bad thumbnail does not abort rendering.
                    Log.Warn("An unexpected exception occured while rendering a thumbnail.", e);
                    cellRenderPixbuf.Pixbuf = null;
                }
            }
        }

        private bool GetSelectedConnectableItemData(out ListStoreItemInfo info, out ListStoreItemDetails details, out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation network)
        {
            // All outputs are cleared first, so every return path leaves them defined.
            info = null;
            details = null;
            settings = null;
            streams = null;
            network = null;
            // Returns false while the window is being destroyed, before the tree view is touched.
            if (InDestruction())
            {
                return false;
            }

            if (MainWindow_Treeview_ConnectionList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                // The `as` casts yield null for a missing or mismatched value, so a true result
                // still does not promise that every output is non-null.
                info = model.GetValue(iter, 1) as ListStoreItemInfo;
                details = model.GetValue(iter, 6) as ListStoreItemDetails;
                settings = model.GetValue(iter, 9) as ListStoreItemSettings;
                streams = model.GetValue(iter, 8) as ListStoreItemStreams;
                network = model.GetValue(iter, 7) as ListStoreItemNetworkInformation;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Select the dynamic stream that should be displayed.
        /// Should only be used when selecting an item in the Connection List
        /// and not when new streams are added to the iconview for the current
        /// selected item
        /// </summary>
        private void SelectConnectedDynamicStream()
        {
            ListStoreItemInfo info;
            ListStoreItemDetails details;
            ListStoreItemDetailsAggregation detailsAggregation;

            ListStoreItemSettings settings;
            ListStoreItemStreams streams;
            ListStoreItemNetworkInformation network;

            // Acts only when the selected row is the most recently connected item; otherwise
            // nothing changes.
            if (GetSelectedConnectableItemData(out info, out details, out settings, out streams, out network) && info?.Uuid == latestConnectedUuid)
            {
                detailsAggregation = details as ListStoreItemDetailsAggregation;

                if (detailsAggregation != null)
                {
                    var mapping = detailsAggregation.Mapping;

                    // Picks the first non-null display output whose layout is One and asks it for
                    // its full-screen stream. If none exists, null is passed on to
                    // SelectStreamIconviewInView.
                    var streamToSelect = mapping.DisplayOutputLayoutById.Values.FirstOrDefault(o =>
                        o != null && o.Layout == DisplayOutputLayoutType.One)?.GetFullScreenStream();

                    SelectStreamIconviewInView(streamToSelect);
                }
            }
        }

        /// <summary>
        /// Empties the VPN secret id and secret entries and clears the persistence check box. With
        /// hide set, it also clears the combo selection (-1), hides both authentication panels,
        /// enables the change button only when no VPN connection is active and gives that button
        /// focus.
        /// </summary>
        private void ResetVpnAuthenticationControls(bool hide = false)
        {
            MainWindow_Entry_VPN_SecretId.Text = string.Empty;
            MainWindow_Entry_VPN_Secret.Text = string.Empty;
            MainWindow_Checkbutton_Persistent.Active = false;

            if (hide)
            {
                MainWindow_ComboBox_VPN_Authentication.Active = -1;
                MainWindow_Table_VPN_AuthenticationControls.Hide();
                MainWindow_VBox_AuthenticationEdit.Hide();
                MainWindow_Button_ChangeAuthentication.Sensitive = !IsVpnConnectionActive;
                MainWindow_Button_ChangeAuthentication.GrabFocus();
            }
        }

        /// <summary>
        /// Returns the VPN page to its configured look: USB import hidden, configure button shown
        /// and focused.
        /// </summary>
        private void ResetVpnConfigurationControls()
        {
            MainWindow_VBox_ImportationUsb.Hide();
            MainWindow_Button_ConfigureVPN.Show();
            MainWindow_Button_ConfigureVPN.GrabFocus();
        }

        private void InitializeControls()
        {
            // Runs on every call, before the once-only guard.
            UpdateControls();

            // Initialize only once.
            if (initializationDone)
            {
                return;
            }

            // Set before the setup steps run, so a later call returns early even while this one is
            // still running.
            initializationDone = true;

            // The local settings view model is seeded with the current audio-disable setting.
            mainWindowViewModel.LocalSettingsViewModel.Initialize(LatestCommonSettings.DisableAudio);

            // Initially hide filter entry.
            ChangeImageClearCrossVisibility(MainWindow_Image_ClearCrossTxSearch, MainWindow_Image_ClearCrossTxSearch_Prelight, ImageClearCrossState.Hide);

            // The notebook tab is being initialized to 0
            // with the preview page hidden
            MainWindow_Notebook_Middle.GetNthPage(1).Hide();
            // After page 1 is hidden, the controls are matched to the current page, with its index
            // cast to MainNotebookIndex.
            UpdateControlsFromMainNotebookIndex((MainNotebookIndex)MainWindow_Notebook_Middle.CurrentPage);

            UpdateSelectionDetailsVisibility();

            // Initialize Point-to-Point labels.
            UpdatePointToPointControls();

            InitializeAudioControls();

            // This version string should be the same in about window.
            MainWindow_Label_RxInfoModelNumber.Text = LatestCommonInformation.ProductName;
            MainWindow_Label_RxInfoSerialNumber.Text = LatestCommonInformation.SerialNumber;
            // The decorated firmware text is preferred, falling back to the plain revision when it
            // is null.
            MainWindow_Label_RxInfoFirmwareVersion.Text = LatestCommonInformation.DecoratedFirmwareRevision ?? LatestCommonInformation.FirmwareRevision;

            // The HDCP option is hidden when the front end reports that it cannot do HDCP.
            if (!SessionData.LowLevelFrontEndSessionData.IsHdcpCapable)
            {
                MainWindow_Checkbutton_EnableHDCP.Hide();
            }

            // Dual device types hide the inputs and outputs for monitors 3 and 4.
            if (LatestCommonInformation.DetailedDeviceType.IsDual())
            {
                MainWindow_HBox_InputsOutputsMonitors3And4.Hide();
            }

            // The physical layout preview is built before UpdateUIFromSettings runs.
            CreateAndPopulateIconviewPhysicalLayout();


            // Setup all event handlers for receiver settings
            UpdateUIFromSettings();

            // Set the range rect of the Paned to the satisfaction of the engineers
            MainWindow_VPaned_MiddleWindow.Position = 310;

            #region Vpn initialization zone

            // The VPN and USB controls are set up only in MassStorage mode; in every other mode
            // the VPN title and table are hidden.
            if (LatestCommonInformation.OperationalMode == OperationalMode.MassStorage)
            {
                // Treeview list initiation
                var usbTreeView = MainWindow_Treeview_USBDevice;

                InitializeTreeviewWithMassStorage(usbTreeView);
                // A true result from UpdateUsbListStore selects the no-USB text. A false result
                // selects the instruction that names the import button. Both formats receive a
                // newline as their first argument.
                MainWindow_Label_VpnUsbInstruction.Text = UpdateUsbListStore(usbTreeView?.Model as ListStore) ?
                    string.Format(StringHelper.LoadString("MassStorage_NoUsbFoundFormat"), Environment.NewLine, string.Empty)
                    : string.Format(StringHelper.LoadString("MassStorage_UsbSelectionFormat"), Environment.NewLine, StringHelper.LoadString("MainWindow_Button_Import_VPN_Configuration"));

                // Fills the secrets list and hides the authentication editors until the user asks
                // for them.
                InitializeTreeviewLoadedSecrets();
                MainWindow_VBox_AuthenticationEdit.Hide();
                MainWindow_Table_VPN_AuthenticationControls.Hide();

                // Listing of the USB disk
                if (IsVpnConfigurationDone)
                {
                    // When VPN is already configured, the import panel is hidden and only the
                    // configure button stays. Otherwise the import panel is shown and the USB list
                    // gets focus.
                    MainWindow_VBox_ImportationUsb.Hide();
                    MainWindow_Button_ConfigureVPN.Show();
                    MainWindow_Label_VPN_ConfigurationStatus.Text = StringHelper.LoadString("VPN_Configured");
                }
                else
                {
                    MainWindow_Label_VPN_ConfigurationStatus.Text = StringHelper.LoadString("VPN_NotConfigured");
                    MainWindow_VBox_ImportationUsb.Show();
                    MainWindow_Button_ConfigureVPN.Hide();
                    MainWindow_Treeview_USBDevice.GrabFocus();
                }

                // Fixes the Tab order through the authentication table, from the change button
                // through the entries to the done button.
                MainWindow_Table_VPN_AuthenticationControls.FocusChain = new[]
                {
                    MainWindow_Button_ChangeAuthentication,
                    MainWindow_ComboBox_VPN_Authentication,
                    MainWindow_Entry_VPN_SecretId,
                    MainWindow_Entry_VPN_Secret,
                    MainWindow_ToggleButton_ShowSecret,
                    MainWindow_Checkbutton_Persistent,
                    MainWindow_Button_VPNLogin,
                    MainWindow_Button_Done_VPN_Authentication
                };

                // The MTU row is hidden in MassStorage mode.
                MainWindow_HBox_MTU.Hide();
            }
            else
            {
                // Hide the page 3 general vpn label and the vpn table
                MainWindow_Label_VPN_Title_MU.Hide();
                MainWindow_Table_Vpn.Hide();
            }

            #endregion

            // Check if case where HDCP has been disabled because multiple HDMI Tx has been detected.
            if (!SessionData.LowLevelFrontEndSessionData.IsHdcpEnabled && File.Exists("/rw/config/hdcp_auto_disabled"))
            {
                // The flag file is deleted before the warning is shown, so the warning appears
                // once each time the file is created.
                File.Delete("/rw/config/hdcp_auto_disabled");

                var title = StringHelper.LoadString("HDCP_Auto_Disabled_Title");
                var content = StringHelper.LoadString("HDCP_Auto_Disabled_Description");

                // The warning is sent to the UI thread with a Close button and no automatic close.
                ShowMessageOnUiThread(title, content, null, MessageType.Warning, ButtonsType.Close, AutoCloseDialog.None, false);
            }
        }

        /// <summary>
        /// Re-applies localized text to the VPN controls: the USB list title and instruction, the
        /// secrets column titles, and the secrets rows.
        /// </summary>
        private void ReloadVpnString()
        {
            // Update strings.
            TreeViewColumn column = MainWindow_Treeview_USBDevice.Columns.First();
            // Columns.First throws if the USB tree view has no column, so this needs the tree view
            // to be set up already.
            column.Title = StringHelper.LoadString("MassStorage_ListTitle");
            MainWindow_Label_VpnUsbInstruction.Text = UpdateUsbListStore(MainWindow_Treeview_USBDevice?.Model as ListStore) ?
               string.Format(StringHelper.LoadString("MassStorage_NoUsbFoundFormat"), Environment.NewLine, string.Empty)
               : string.Format(StringHelper.LoadString("MassStorage_UsbSelectionFormat"), Environment.NewLine, StringHelper.LoadString("MainWindow_Button_Import_VPN_Configuration"));

            int index = 0;

            // Post-increment gives the first column index 0. Titles follow the column order set in
            // InitializeTreeviewLoadedSecrets, and any column past the third gets an empty title.
            MainWindow_Treeview_Secrets.Columns.ForEach(c => c.Title = index++ switch
            {
                0 => StringHelper.LoadString("AuthenticationType_ColumnTitle"),
                1 => StringHelper.LoadString("IsLoaded_ColumnTitle"),
                2 => StringHelper.LoadString("IsPersisted_ColumnTitle"),
                _ => string.Empty
            });

            // The rows are rebuilt as well, because the authentication type cells are rendered as
            // text.
            InitializeVpnTreeviewString();
        }

        private void InitializeVpnTreeviewString()
        {
            // The rebuild is scheduled on the main thread. It does nothing unless the secrets
            // model is a ListStore, which is only true after InitializeTreeviewLoadedSecrets has
            // run.
            UIManager.ScheduleOnMainThread(() =>
            {
                // Refresh the treeview with new string.
                if (MainWindow_Treeview_Secrets.Model is ListStore secretsStore)
                {
                    // Clears and re-appends every entry, so the rows mirror
                    // LatestPersistenceByAuthenticationType exactly, without duplicates.
                    secretsStore.Clear();
                    foreach (var (Auth, (IsLoaded, IsPersisted)) in LatestPersistenceByAuthenticationType)
                    {
                        secretsStore.AppendValues(Auth, IsLoaded, IsPersisted);
                    }

                    // An empty store hides the whole list instead of showing bare headers.
                    if (secretsStore.ItersCount() == 0)
                    {
                        MainWindow_Treeview_Secrets.Hide();
                    }
                    else
                    {
                        MainWindow_Treeview_Secrets.Show();
                    }
                }
            });
        }

        /// <summary>
        /// Builds the icon view of monitor outputs in OrderedOutputs order, with scaled thumbnails,
        /// then selects and focuses one item. Without a layout in the settings it returns and
        /// leaves the current view unchanged.
        /// </summary>
        private void CreateAndPopulateIconviewPhysicalLayout()
        {
            PhysicalMonitorsLayout monitorsLayout = LatestRxSettings.PhysicalMonitorsLayout;

            if (monitorsLayout == null)
            {
                return;
            }

            // The previous selection is read before the model is replaced. Its first path is then
            // reused against the new model.
            var savedSelectedComponents = MainWindow_IconView_PhysicalLayoutPreview.SelectedItems;

            ListStore outputsListStore = new ListStore(typeof(RxDisplayOutputId), typeof(Gdk.Pixbuf));

            MainWindow_IconView_PhysicalLayoutPreview.Model = outputsListStore;
            // Column 1 of the new store holds the thumbnail that the icon view draws.
            MainWindow_IconView_PhysicalLayoutPreview.PixbufColumn = 1;

            /* Add all outputs to Iconview */

            TreePath selectTreePath = null;

            foreach (RxDisplayOutputId outputId in monitorsLayout.OrderedOutputs)
            {
                // Placeholder None outputs are skipped, so they take no position in the preview.
                if (outputId == RxDisplayOutputId.None)
                {
                    continue;
                }

                // we have to do this because display output ids are 1-based while monitors are 0-based
                uint monitorId = outputId.ToIndex();

                // Get thumbnail
                var pixbuf = GetMonitorPixbuf(monitorId);

                // Thumbnails are scaled to 75% with bilinear filtering, for example 320×180
                // becomes 240×135. A missing thumbnail is stored as null.
                TreeIter iterAddedOutputId = outputsListStore.AppendValues(outputId,
                                   pixbuf?.ScaleSimple((int)(pixbuf.Width * 0.75), (int)(pixbuf.Height * 0.75), Gdk.InterpType.Bilinear));

                // With no saved selection, the first output is chosen, but a later output equal to
                // latestSelectedDisplayOutput overrides it. For [A, B, C] with latest C, C is
                // selected. With a saved selection, its first path wins. If the first output is
                // None, the index-0 case never fires and selectTreePath can stay null.
                if (monitorsLayout.OrderedOutputs.IndexOf(outputId) == 0 && !savedSelectedComponents.Any())
                {
                    selectTreePath = MainWindow_IconView_PhysicalLayoutPreview.Model.GetPath(iterAddedOutputId);
                }
                else if (!savedSelectedComponents.Any() && outputId == latestSelectedDisplayOutput)
                {
                    selectTreePath = MainWindow_IconView_PhysicalLayoutPreview.Model.GetPath(iterAddedOutputId);
                }
                else if (savedSelectedComponents.Any())
                {
                    selectTreePath = savedSelectedComponents[0];
                }
            }

            MainWindow_IconView_PhysicalLayoutPreview.Cells.ForEach(r =>
            {
                r.Xalign = 0.5f;
                r.Yalign = 0.5f;
            });

            // The layout's column count sets the icon view's column count, so the grid follows the
            // physical arrangement. The row count is discarded.
            monitorsLayout.MonitorsLayout.GetColumnsAndRowsCount(out uint ncolumns, out _);

            MainWindow_IconView_PhysicalLayoutPreview.Columns = (int)ncolumns;

            // Selecting and putting the cursor on the same path makes the chosen output both
            // highlighted and focused.
            MainWindow_IconView_PhysicalLayoutPreview.SelectPath(selectTreePath);
            MainWindow_IconView_PhysicalLayoutPreview.SetCursor(selectTreePath, null, false);
        }

        private void UpdateNetworkCongestionControlCombobox()
        {
            RxSettings rxSettings = LatestRxSettings;

            // Rebuilds the entries from the current settings. Disabled shows a single entry and
            // makes the combo insensitive; any other level offers VoIP, Interactive and Live.
            ListStore networkCongestionControlStore = MainWindow_ComboBox_SRT.Model as ListStore;
            networkCongestionControlStore.Clear();

            if (rxSettings.NetworkCongestionControl == NetworkCongestionControlLevel.Disabled)
            {
                networkCongestionControlStore.AppendValues(networkCongestionToLocalizedString[NetworkCongestionControlLevel.Disabled]);
                MainWindow_ComboBox_SRT.Sensitive = false;
            }
            else
            {
                networkCongestionControlStore.AppendValues(networkCongestionToLocalizedString[NetworkCongestionControlLevel.VoIP]);
                networkCongestionControlStore.AppendValues(networkCongestionToLocalizedString[NetworkCongestionControlLevel.Interactive]);
                networkCongestionControlStore.AppendValues(networkCongestionToLocalizedString[NetworkCongestionControlLevel.Live]);
                MainWindow_ComboBox_SRT.Sensitive = true;
            }

            MainWindow_ComboBox_SRT.Model = networkCongestionControlStore;
            // The active index is the position of the current level's text in the store. The
            // indexer needs InitializeNetworkCongestionControlStrings to have filled the map,
            // otherwise it throws KeyNotFoundException.
            MainWindow_ComboBox_SRT.Active = MainWindow_ComboBox_SRT.Model.GetIterPosition(networkCongestionToLocalizedString[rxSettings.NetworkCongestionControl]);
        }

        /// <summary>
        /// based on the uuidItem specified detect the associated subitems(info,details ...) and return if is Succeeded detection
        /// </summary>
        /// <param name="uuidItem"></param>
        /// <returns></returns>
        private bool GetItemListStoreData(string uuidItem, out ListStoreItemInfo info, out ListStoreItemDetails details, out ListStoreItemSettings settings, out ListStoreItemStreams streams, out ListStoreItemNetworkInformation network)
        {
            // Looks the UUID up in the ListStore beneath the tree view's model, so rows hidden by
            // FilterTree are still found. It reads the same column indices as
            // GetSelectedConnectableItemData.
            var listStore = MainWindow_Treeview_ConnectionList.Model.GetSubModel<ListStore>();

            info = null;
            details = null;
            settings = null;
            streams = null;
            network = null;

            // On a miss all outputs stay null and the result is false; on a hit the `as` casts can
            // still give null for individual columns.
            if (listStore.TryGetIter(uuidItem, out TreeIter iter))
            {
                info = listStore.GetValue(iter, 1) as ListStoreItemInfo;
                details = listStore.GetValue(iter, 6) as ListStoreItemDetails;
                settings = listStore.GetValue(iter, 9) as ListStoreItemSettings;
                streams = listStore.GetValue(iter, 8) as ListStoreItemStreams;
                network = listStore.GetValue(iter, 7) as ListStoreItemNetworkInformation;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Initialize the strings for network congestion control modes.
        /// </summary>
        private void InitializeNetworkCongestionControlStrings()
        {
            // Clearing first and then writing each enum value means a rerun replaces every earlier
            // text, and the map holds exactly one entry per level.
            networkCongestionToLocalizedString.Clear();

            foreach (NetworkCongestionControlLevel networkCongestion in Enum.GetValues(typeof(NetworkCongestionControlLevel)))
            {
                networkCongestionToLocalizedString[networkCongestion] = StringHelper.LoadString(networkCongestion, false);
            }
        }
    }
}
