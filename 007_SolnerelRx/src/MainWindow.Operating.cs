/*
 * Holds the receiver main window's shared resources (images, cached strings, column widths, lookup
 * tables) and the helpers that refresh the operating view from the latest device data. The update
 * methods read LatestCommonInformation, LatestRxInformation and LatestRxSettings and write the
 * results into labels, buttons and tree models. Output and input labels are chosen by port index.
 * The source-list helpers refilter the connection tree model first and then size the panes and
 * title from its row count. UpdateDynamicStreamId edits the connected aggregation row's mapping
 * and sends it through aggregationControllerClient.
 */
using System;
using Gtk;
using Solnerel.Types;
using System.Collections.Generic;
using Utilities.Internal.Linux.Shared;
using System.Linq;
using Solnerel.Device.Shared;
using Pango;
using Solnerel.WebServiceModel;
using KVMWebService.WebServiceModel;
using Utilities.Internal.Shared;
using UI = Gtk.Builder.ObjectAttribute;
using MessageDialog = Gtk.MessageDialog;
using MessageType = Gtk.MessageType;
using ButtonsType = Gtk.ButtonsType;
using Utilities.Device;
using Solnerel.Utilities;
using Pixbuf = Gdk.Pixbuf;
using Solnerel.WebServiceModel.PostRequest;
using AppAndDevice;
using Utilities.Device.Interfaces;
using Solnerel.CommonResources;
using Solnerel.WebServiceClient.Interfaces;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using KVMWebService.Client.Interfaces;

namespace Solnerel.Rx
{
	public partial class MainWindow : BaseWindow
	{
		#region fields

		/// <summary>
		/// Loaded once, when the class is first used.
		/// </summary>
		internal static readonly string ConnectedStringFormat = StringHelper.LoadString( "ConnectedStringFormat" );

		internal static readonly int RowHeight = 48;

		static readonly TimeSpan SaveLocalSettingsTimerInterval = TimeSpan.FromSeconds( 3 );

		/// <summary>
		/// The images run Monitor1 to Monitor4, so index i holds the picture for monitor number i +
		/// 1. UnpluggedMonitorsPixbuf below keeps the same order.
		/// </summary>
		static readonly List<Pixbuf> PluggedMonitorsPixbuf = new List<Pixbuf>( 4 )
		{
			new Pixbuf( SharedResources.Images.Monitor1.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor2.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor3.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor4.AsSharedStream )
		};

		static readonly List<Pixbuf> UnpluggedMonitorsPixbuf = new List<Pixbuf>( 4 )
		{
			new Pixbuf( SharedResources.Images.Monitor1Off.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor2Off.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor3Off.AsSharedStream ),
			new Pixbuf( SharedResources.Images.Monitor4Off.AsSharedStream )
		};

		static readonly string MultipleStreamsOnTxNameFormat = StringHelper.LoadString( "DynamicSource_StreamId_Format" );

		/// <summary>
		/// Scaled to 32x32 once, when the class loads, so callers get the resized image with no
		/// per-draw cost.
		/// </summary>
		static readonly Pixbuf Audio = new Pixbuf( SharedResources.Images.Audio.AsSharedStream )
			.ScaleSimple( 32, 32, Gdk.InterpType.Bilinear );

		static readonly Pixbuf Appliance = new Pixbuf( SharedResources.Images.TransmitterAppliance.AsSharedStream )
			.ScaleSimple( 70, 32, Gdk.InterpType.Bilinear );

		static readonly Pixbuf Board = new Pixbuf( SharedResources.Images.TransmitterBoard.AsSharedStream )
			.ScaleSimple( 70, 32, Gdk.InterpType.Bilinear );

		static readonly Pixbuf ResetVolumeToDefaultImage = new Pixbuf( SharedResources.Images.Reset.AsSharedStream );

		static readonly Pixbuf MuteVolumeImage = new Pixbuf( SharedResources.Images.Mute.AsSharedStream );

		static readonly Pixbuf UnmuteVolumeImage = new Pixbuf( SharedResources.Images.Volume.AsSharedStream );

		static readonly Pixbuf CounterclockwiseRotationImage = new Pixbuf( SharedResources.Images.ArrowRotateCounterClockwise.AsSharedStream ).ScaleSimple( 18, 18, Gdk.InterpType.Bilinear );

		static readonly Pixbuf ClockwiseRotationImage = new Pixbuf( SharedResources.Images.ArrowRotateClockwise.AsSharedStream ).ScaleSimple( 18, 18, Gdk.InterpType.Bilinear );

		static readonly Pixbuf ShowPwd = new Pixbuf( SharedResources.Images.ShowPasswd.AsSharedStream );

		static readonly Pixbuf HidePwd = new Pixbuf( SharedResources.Images.HidePasswd.AsSharedStream );

		static readonly Pixbuf CheckMark = new Pixbuf( SharedResources.Images.CheckMark.AsSharedStream );

		static readonly Pixbuf CrossMark = new Pixbuf( SharedResources.Images.CrossMark.AsSharedStream );

		static readonly Pixbuf AccessibilityTransmitterResponsiveIcon = new Pixbuf( SharedResources.Images.AccessibilityTransmitterResponsive.AsSharedStream );

		static readonly Pixbuf AccessibilityTransmitterUnresponsiveIcon = new Pixbuf( SharedResources.Images.AccessibilityTransmitterUnresponsive.AsSharedStream );

		static readonly Pixbuf AccessibilityAggregateResponsiveIcon = new Pixbuf( SharedResources.Images.AccessibilityAggregateResponsive.AsSharedStream );

		static readonly Pixbuf AccessibilityAggregateUnresponsiveIcon = new Pixbuf( SharedResources.Images.AccessibilityAggregateUnresponsive.AsSharedStream );

		static readonly Image ShowPwdImage = new Image( ShowPwd.ScaleSimple( 16, 16, Gdk.InterpType.Bilinear ) );

		static readonly Image HidePwdImage = new Image( HidePwd.ScaleSimple( 16, 16, Gdk.InterpType.Bilinear ) );

		static readonly int OffSetColWidth = 3;

		static readonly int IConnectableItemColumnWidth = 390;

		/// <summary>
		/// nameof yields only the member name, so the entries are plain strings such as "Name" and
		/// "Uri". "Uri" comes from ListStoreItemInfoConnectableKvmSenXtx rather than from
		/// ListStoreItemInfoTransmitter.
		/// </summary>
		static readonly string[] PropertiesNameUsedInTxState = new[]
		{
			nameof( ListStoreItemInfoTransmitter.Name ),
			nameof( ListStoreItemInfoTransmitter.ProductName ),
			nameof( ListStoreItemInfoConnectableKvmSenXtx.Uri ),
			nameof( ListStoreItemInfoTransmitter.PhysicalAddresses ),
			nameof( ListStoreItemInfoTransmitter.GuestConstraint ),
			nameof( ListStoreItemInfoTransmitter.ConnectedUsername ),
			nameof( ListStoreItemInfoTransmitter.KeyCombination ),
			nameof( ListStoreItemInfoTransmitter.IsStreamEncrypted )
		};

		/// <summary>
		/// Created empty, with its capacity set to the number of PowerRecoveryPolicy values. The
		/// capacity does not limit how many entries it can hold.
		/// </summary>
		static readonly Dictionary<int, PowerRecoveryPolicy> PowerRecoveryPoliciesByIndex = new Dictionary<int, PowerRecoveryPolicy>( Enum.GetValues( typeof( PowerRecoveryPolicy ) ).Length );

		static readonly AudioOutputSourceComboBoxItemCollection AudioOutputSourceComboBoxItems = new AudioOutputSourceComboBoxItemCollection();

		static readonly Dictionary<int, RxBackChannelAudioSource> BackChannelAudioSourcesByIndex = new Dictionary<int, RxBackChannelAudioSource>( Enum.GetValues( typeof( RxBackChannelAudioSource ) ).Length );

		/// <summary>
		/// Lookups use the indexer, so reading a key that was never added throws
		/// KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<string, string> CachedMainWindowStrings = new Dictionary<string, string>();

		/// <summary>
		/// The file check runs once, when the class loads. Creating or deleting the file afterwards
		/// has no effect while the process keeps running.
		/// </summary>
		static readonly bool ShowAutoDisconnectionDetails = System.IO.File.Exists( "/rw/config/show_auto_disconnection_details" );

		/// <summary>
		/// Returns false for a null or blank name. Otherwise only the first line of the name is
		/// matched, as a case-insensitive substring, against the search entry. Example:
		/// "alice\nguest" with the search text "ALI" keeps the row. An empty search text matches at
		/// index 0, so every named row passes.
		/// </summary>
		bool FilterTransmitters( string userName )
		{
			if ( string.IsNullOrWhiteSpace( userName ) )
				return false;

			var itemsUserName = userName.Contains( '\n' ) ? userName.Split( '\n' )[0] : userName;
			return itemsUserName?.IndexOf( MainWindow_Entry_Search.Text, StringComparison.CurrentCultureIgnoreCase ) > -1;
		}

		class KeyComparator : IComparer<Key>
		{
			#region methods

			/// <summary>
			/// Orders keys by their position in orderedDeadKeys, so Grave (0) sorts before acute
			/// (5). A key missing from the list gets index -1, so it sorts before all listed keys,
			/// and two missing keys compare as equal.
			/// </summary>
			public Int32 Compare( Key x, Key y )
				=> orderedDeadKeys.IndexOf( x ).CompareTo( orderedDeadKeys.IndexOf( y ) );

			#endregion methods

			readonly List<Key> orderedDeadKeys = new List<Key>
			{
				Key.Grave,
				Key.grave,
				Key.AsciiCircum,
				Key.asciicircum,
				Key.Acute,
				Key.acute,
				Key.Asciitilde,
				Key.asciitilde,
			};
		}

		/// <summary>
		/// Hidden items stay in Items. Combo box indices therefore count only the visible items,
		/// and the lookups below filter on Visible to match.
		/// </summary>
		class AudioOutputSourceComboBoxItemCollection
		{
			#region properties

			public List<Item> Items { get; } = new List<Item>( Enum.GetValues( typeof( AudioOutputSource ) ).Length );

			#endregion properties

			#region methods

			/// <summary>
			/// Example: with Items Auto (visible), X (hidden) and Y (visible), Y maps to index 1. A
			/// source that is absent from Items falls back to Auto's index. A source that is
			/// present but hidden, or Auto when hidden, gives -1.
			/// </summary>
			public Int32 FindComboboxActiveIndexFrom( AudioOutputSource audioOutputSource )
				=> Items
					.Where( i => i.Visible )
					.Select( i => i.AudioOutputSource ).ToList().IndexOf( Items.Any( i => i.AudioOutputSource == audioOutputSource ) ? audioOutputSource : AudioOutputSource.Auto );

			/// <summary>
			/// Matches the shown text among visible items only. When nothing matches, the result
			/// falls back to Auto.
			/// </summary>
			public AudioOutputSource FindAudioOutputSourceFrom( String activeText )
				=> Items
					.FirstOrDefault( i => i.TextShown == activeText && i.Visible )?.AudioOutputSource
					?? AudioOutputSource.Auto;

			/// <summary>
			/// Returns the item's visibility from before the call, or false when no item has this
			/// source. The flag is written only when it actually changes.
			/// </summary>
			public Boolean SetVisibilityFrom( AudioOutputSource audioOutputSource, Boolean visible )
			{
				var wasVisible = false;
				var item = Items.FirstOrDefault( i => i.AudioOutputSource == audioOutputSource );
				if ( item != null )
				{
					wasVisible = item.Visible;
					if ( wasVisible != visible )
						item.Visible = visible;
				}

				return wasVisible;
			}

			#endregion methods

			public class Item
			{
				#region properties

				public AudioOutputSource AudioOutputSource
				{
					get;
					set;
				}

				public string TextShown
				{
					get;
					set;
				}

				public Boolean Visible
				{
					get;
					set;
				}

				#endregion properties
			}
		}

		#endregion fields

		#region methods

		[System.Diagnostics.DebuggerHidden]
		void LanguageHelper_LanguageChanged( object sender, EventArgs<LocaleDetails> e )
			=> base.LanguageHelper_LanguageChanged( sender, e );

		/// <summary>
		/// Prefers the direct transmitterInfo. Otherwise it looks the uuid up among the
		/// aggregation's transmitters. If neither source yields info, the outputs stay Invalid and
		/// empty. The ref parameter is only read here.
		/// </summary>
		static void GetTransmitterTypeAndName( String uuid, out DetailedDeviceType deviceType, out String deviceName, ref GetStreamedHtmlCanvasForRxParams getStreamedHtmlCanvasForRxParams )
		{
			deviceType = DetailedDeviceType.Invalid;
			deviceName = String.Empty;

			if ( getStreamedHtmlCanvasForRxParams.transmitterInfo != null )
			{
				deviceType = getStreamedHtmlCanvasForRxParams.transmitterInfo.DeviceType;
				deviceName = getStreamedHtmlCanvasForRxParams.transmitterInfo.Name;
				return;
			}

			if ( getStreamedHtmlCanvasForRxParams.aggregationDetails != null
				&& getStreamedHtmlCanvasForRxParams.aggregationDetails.TransmittersItemByUuid.TryGetValue( uuid, out var aggregationTransmitterItem )
				&& aggregationTransmitterItem.Info != null )
			{
				deviceType = aggregationTransmitterItem.Info.DeviceType;
				deviceName = aggregationTransmitterItem.Info.Name;
			}
		}

		void UpdateReceiverInputsAndOutputsControls()
		{
			if ( LatestCommonInformation == null )
				return;

			// List position equals output port index: positions 0 and 1 hold monitors 1 and 2, and
			// a quad device adds monitors 3 and 4. An appliance then appends headphone and
			// line-out, so on a non-quad appliance the headphone sits at index 2. A port index
			// beyond the list throws.
			var monitorLabels = new List<Label>
			{
				MainWindow_LabelOutputInfoMonitor1,
				MainWindow_LabelOutputInfoMonitor2,
			};

			if ( LatestCommonInformation.DetailedDeviceType.IsQuad() )
			{
				monitorLabels.Add( MainWindow_Label_OutputInfoMonitor3 );
				monitorLabels.Add( MainWindow_Label_OutputInfoMonitor4 );
			}

			if ( LatestCommonInformation.DetailedDeviceType.IsAppliance() )
			{
				monitorLabels.Add( MainWindow_Label_OutputInfoHeadphone );
				monitorLabels.Add( MainWindow_Label_OutputInfoLineOut );
			}

			if ( LatestCommonInformation.OutputsInformation != null )
			{
				foreach ( var output in LatestCommonInformation.OutputsInformation )
				{
					var infoString = StringHelper.LoadString( "Disconnected" );
					// The video mode is shown only when the display is enabled and either HDCP is
					// off or the monitor is HDCP capable. If HDCP alone blocks the mode, a
					// not-capable note is appended after a line break. Non-blank manufacturer,
					// model and serial each get their own line above the mode.
					if ( output.AVSupport.HasFlag( AVCombination.Video ) && output.IsConnected )
					{
						infoString = String.Empty;
						var monitorModeString = StringHelper.LoadString( "MonitorDisabled" );
						var isHdcpEnabled = SessionData.LowLevelFrontEndSessionData.IsHdcpEnabled;
						if ( output.Video.IsDisplayEnabled
							&& ( !isHdcpEnabled || output.Video.IsHdcpCapable ) )
						{
							monitorModeString = GenerateVideoModeText( output.Video.VideoParameters.Mode );
						}
						else
						{
							if ( isHdcpEnabled && !output.Video.IsHdcpCapable )
								monitorModeString += ":" + Environment.NewLine + " " + StringHelper.LoadString( "MonitorNotHdcpCapable" );
						}

						infoString += String.IsNullOrWhiteSpace( output.Video.MonitorManufacturer ) ? String.Empty : output.Video.MonitorManufacturer + "\n";
						infoString += String.IsNullOrWhiteSpace( output.Video.MonitorModel ) ? String.Empty : output.Video.MonitorModel + "\n";
						infoString += String.IsNullOrWhiteSpace( output.Video.MonitorSerialNumber ) ? String.Empty : output.Video.MonitorSerialNumber + "\n";
						infoString += monitorModeString;
					}
					else if ( output.AVSupport == AVCombination.Audio )
					{
						if ( output.IsConnected )
							infoString = StringHelper.LoadString( "AudioConnected" );

						SetAudioControlsSensitivity( output );
					}

					monitorLabels[( Int32 ) output.PortIndex].Text = infoString;
				}
			}

			// Index 0 is the microphone and 1 is line-in, matching input port indices. Only audio
			// inputs are applied.
			var audioInputLabels = new Label[]
			{
				MainWindow_Label_InputInfoMicrophone,
				MainWindow_Label_InputInfoLineIn,
			};

			if ( LatestCommonInformation.InputsInformation != null )
			{
				foreach ( var input in LatestCommonInformation.InputsInformation.Where( c => c.AVSupport == AVCombination.Audio ) )
				{
					var infoString = StringHelper.LoadString( "Disconnected" );
					if ( input.IsConnected )
						infoString = StringHelper.LoadString( "AudioConnected" );

					audioInputLabels[( Int32 ) input.PortIndex].Text = infoString;

					SetAudioControlsSensitivity( input );
				}
			}
		}

		void UpdateScanNetworkControls()
		{
			// The whole scan box is hidden in P2P mode, when there are no settings, or when none
			// of the three scan lists has entries.
			if ( LatestCommonInformation.OperationalMode == OperationalMode.P2P
				|| LatestRxSettings == null
				|| ( LatestRxSettings.IPV4AddressesToScan.IsNullOrEmpty()
					&& LatestRxSettings.IPV6AddressesToScan.IsNullOrEmpty()
					&& LatestRxSettings.IPV4NetworksToScan.IsNullOrEmpty() ) )
			{
				MainWindow_HBox_NetworkScan.Hide();
				return;
			}

			MainWindow_HBox_NetworkScan.Show();

			// The scan and cancel buttons are mutually exclusive. With no scan info, the scan
			// button shows.
			if ( LatestRxInformation?.IPScanInfo != null )
			{
				var isScanOnGoing = LatestRxInformation.IPScanInfo.InProgress;
				MainWindow_Button_ScanNetwork.Visible = !isScanOnGoing;
				MainWindow_Button_CancelScanNetwork.Visible = isScanOnGoing;
			}
			else
			{
				MainWindow_Button_ScanNetwork.Show();
				MainWindow_Button_CancelScanNetwork.Hide();
			}
		}

		/// <summary>
		/// Finds the row of latestConnectedUuid. Column 1 holds the item info and column 6 the
		/// details, and both casts succeed only for aggregation rows. The first full-screen layout
		/// gets the new stream, but the mapping is sent even when no such layout exists.
		/// </summary>
		void UpdateDynamicStreamId( StreamId? updatedStreamId )
		{
			var uuid = latestConnectedUuid;
			var listStore = MainWindow_Treeview_ConnectionList.Model.GetSubModel<ListStore>();
			if ( listStore.TryGetIter( uuid, out TreeIter iter ) )
			{
				ListStoreItemInfoAggregation aggregationItem = listStore.GetValue( iter, 1 ) as ListStoreItemInfoAggregation;
				ListStoreItemDetailsAggregation aggregationDetails = listStore.GetValue( iter, 6 ) as ListStoreItemDetailsAggregation;
				if ( aggregationItem != null && aggregationDetails != null )
				{
					var mapping = aggregationDetails.Mapping;
					var name = aggregationItem.Name;
					var outputLayout = mapping?.DisplayOutputLayoutById.Values.FirstOrDefault( o => o?.Layout == DisplayOutputLayoutType.FullScreen );
					outputLayout?.SetDynamicFullScreenStream( updatedStreamId );

					aggregationControllerClient.UpdateAggregation( uuid, name, mapping );
				}
			}
		}

		void UpdateSourcesListVisibility()
		{
			// Refiltering first makes the count below reflect the current search filter.
			MainWindow_Treeview_ConnectionList.Model.Refilter();

			var itersCount = MainWindow_Treeview_ConnectionList.Model.ItersCount();

			// The "no source" text is also suppressed in P2P mode while the P2P state label is
			// visible.
			if ( itersCount > 0
				|| ( LatestCommonInformation.OperationalMode == OperationalMode.P2P && MainWindow_Label_P2PInfoState.Visible ) )
			{
				MainWindow_Label_NoSourceAvailable.Hide();
				MainWindow_Label_NoSourceAvailable.Text = String.Empty;
			}
			else
			{
				MainWindow_Label_NoSourceAvailable.Show();
				MainWindow_Label_NoSourceAvailable.Text = CachedMainWindowStrings[ "NoSourceAvailable" ];
			}

			if ( itersCount == 0 )
			{
				MainWindow_GtkScrolledWindow_Treeview.Hide();
			}
			else
			{
				MainWindow_GtkScrolledWindow_Treeview.Show();
			}

			if ( LatestCommonInformation.OperationalMode == OperationalMode.P2P )
			{
				MainWindow_VBox_TxList.Hide();
			}
			else
			{
				MainWindow_VBox_TxList.Show();
			}

			// Collapses the pane when both the label and the list are hidden. It restores 310 only
			// from a collapsed state, so a position the user dragged to is kept.
			if ( !MainWindow_Label_NoSourceAvailable.Visible && !MainWindow_GtkScrolledWindow_Treeview.Visible )
			{
				MainWindow_VPaned_MiddleWindow.Position = 0;
			}
			else
			{
				if ( MainWindow_VPaned_MiddleWindow.Position == 0 )
					MainWindow_VPaned_MiddleWindow.Position = 310;
			}
		}

		void UpdateSourceCount()
		{
			if ( LatestCommonInformation.OperationalMode != OperationalMode.P2P )
			{
				var itersCount = MainWindow_Treeview_ConnectionList.Model.ItersCount();
				// The count comes from the filtered model, so the title shows how many sources
				// currently match the search.
				MainWindow_Label_TxTitle_MU.Markup = string.Format( CachedMainWindowStrings[ "SourceTitleFormat_MU" ], itersCount );
			}
			else
			{
				MainWindow_Label_TxTitle_MU.Markup = CachedMainWindowStrings[ "SourceTitle_MU" ];
			}
		}

		/// <summary>
		/// Returns true when there is no store or no USB hub was found, so true means the list is
		/// empty. usbDevices is a lazy query: Any re-runs the filter after the loop.
		/// </summary>
		bool UpdateListStore( ListStore listStore )
		{
			if ( listStore == null )
				return true;

			listStore.Clear();
			var usbDevices = LatestRxInformation.USBDevices.Where( u => u.Type == USBDeviceType.Bus && u.Class.HasFlag( USBDeviceClass.Hub ) );
			foreach ( var device in usbDevices )
			{
				listStore.AppendValues( device );
			}

			return !usbDevices.Any();
		}
		#endregion methods
	}
}
