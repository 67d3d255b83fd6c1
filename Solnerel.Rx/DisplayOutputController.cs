using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using NLog;
using Utilities.Device;
using AppAndDevice;
using Utilities.Internal.Shared;
using static Solnerel.Device.NativeMethods;

namespace Solnerel.Rx
{
	/// <summary>
	/// Builds and controls the XDirect display chain corresponding to a display output, from compositing to audio playback.
	/// </summary>
	internal class DisplayOutputController : IAudioPlaybackOutput, IDisposable
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		// Those ids don't depend of the transmitter, indexes are used for ids
		internal static readonly uint NetClientCompositorIndexBase = 0;
		/// <summary>
		/// Network client inputs take compositor ports 0 to 3. Every fixed input index below is
		/// computed after them, so raising this count moves all of those ports.
		/// </summary>
		internal static readonly uint ConnectedNetClientCompositorMaxCount = 4;
		internal static readonly uint BackdropCompositorIndex = NetClientCompositorIndexBase + ConnectedNetClientCompositorMaxCount;
		internal static readonly uint OverlayCompositorIndex = BackdropCompositorIndex + 1;
		internal static readonly uint DisplayCenterMessageCompositorIndex = OverlayCompositorIndex + 1;
		internal static readonly uint DisplayNotificationCompositorIndex = DisplayCenterMessageCompositorIndex + 1;
		internal static readonly uint DisplayIdentificationCompositorIndex = DisplayNotificationCompositorIndex + 1;
		internal static readonly uint VirtualScreenCompositorIndex = DisplayIdentificationCompositorIndex + 1;
		internal static readonly uint QuadrantCenterMessageCompositorIndexBase = VirtualScreenCompositorIndex + 1;
		/// <summary>
		/// Each quadrant message family reserves eight consecutive compositor inputs, one per
		/// possible region index.
		/// </summary>
		internal static readonly uint BottomRightQuadrantNotificationCompositorIndexBase = QuadrantCenterMessageCompositorIndexBase + 8;
		internal static readonly uint BottomLeftQuadrantNotificationCompositorIndexBase = BottomRightQuadrantNotificationCompositorIndexBase + 8;

		internal static readonly uint BackdropCompositorZOrder = 0;
		/// <summary>
		/// The top z-orders are reserved from the top down: the virtual screen highest, then
		/// display notification and center message, then eight quadrant center messages, then
		/// display identification, the two quadrant notification bands, and the overlay below them.
		/// Changing any of the offsets can make layers swap places.
		/// </summary>
		internal static readonly uint OverlayCompositorZOrder = uint.MaxValue - 3 - 8 - 3;
		internal static readonly uint QuadrantCenterMessageCompositorTopZOrder = uint.MaxValue - 3;
		internal static readonly uint BottomRightQuadrantNotificationCompositorZOrder = uint.MaxValue - 3 - 8 - 1;
		internal static readonly uint BottomLeftQuadrantNotificationCompositorZOrder = uint.MaxValue - 3 - 8 - 2;
		internal static readonly uint DisplayCenterMessageCompositorZOrder = uint.MaxValue - 2;
		internal static readonly uint DisplayNotificationCompositorZOrder = uint.MaxValue - 1;
		internal static readonly uint DisplayIdentificationCompositorZOrder = uint.MaxValue - 3 - 8;
		internal static readonly uint VirtualScreenCompositorZOrder = uint.MaxValue;

		private static readonly uint SyncGroupIdAudioOffset = 24;

		private static Xmsl_ArgbPixel backColorRxConnected = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 0, Blue = 0 };
		private static Xmsl_ArgbPixel backColorDebug1 = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 255, Blue = 255 };
		private static Xmsl_ArgbPixel backColorDebug2 = new Xmsl_ArgbPixel { Alpha = 255, Red = 255, Green = 140, Blue = 0 };
		private static Xmsl_ArgbPixel backColorDebug3 = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 250, Blue = 154 };
		private static Xmsl_ArgbPixel backColorUninitialized = new Xmsl_ArgbPixel { Alpha = 255, Red = 255, Green = 105, Blue = 180 };
		private static Xmsl_ArgbPixel overlayColor = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 0, Blue = 0 };
		private static Xmsl_ArgbPixel compositorColor = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 0, Blue = 0 };
		private static Xmsl_ArgbPixel backColorRxDisconnected = new Xmsl_ArgbPixel
		{
			Alpha = Receiver.OsdBackgroundColor.Alpha,
			Red = Receiver.OsdBackgroundColor.Red,
			Green = Receiver.OsdBackgroundColor.Green,
			Blue = Receiver.OsdBackgroundColor.Blue
		};

		private readonly uint normalMaxFpsDiffPpm = 5000; // +/- 0.5 %
		private readonly uint stabilizedLatencyMaxFpsDiffPpm;

		private XDisplay display;
		private XCompositor compositor;
		private XDrawing backdropDrawing;
		private XDrawing overlayDrawing;
		private XVideoLink backdropToCompositorLink;
		private XVideoLink overlayToCompositorLink;
		private XVideoLink virtualScreenToCompositorLink;
		private XVideoLink compositorToDisplayLink;
		private IVirtualXSurfaceConsumer virtualScreenSurface;
		private XSession session;
		private AudioPlayback audioPlayback;
		private BackdropColor backdropColor;
		private bool enableStabilizeLatency;
		private MessageOnDisplayController messagesOnDisplay;
		private uint currentNetClientCompositorZOrder;
		private bool isDisposed;
		private Xmsl_Pivot orientation;

		/// <summary>
		/// -1 never matches a real layout id, so the first SetLayoutDetails call after a reset
		/// always rebuilds the regions.
		/// </summary>
		private int clientLayoutId = -1;	// not initialized
		/// <summary>
		/// Key is the transmitter uuid; the value holds the sync group id and the number of links
		/// currently using it.
		/// </summary>
		private readonly Dictionary<string, (uint, int)> syncGroupIdByTransmitterUuid = new Dictionary<string, (uint, int)>((int)ConnectedNetClientCompositorMaxCount);
		/// <summary>
		/// Pool of sync group ids 1 to 8, handed out in order and returned when a transmitter's
		/// last link is released.
		/// </summary>
		private readonly Queue<int> availableGroupIdinLayout = new Queue<int>(Enumerable.Range(1, 8));
		private readonly Dictionary<int, Rectangle> clientRegionByIndex = new Dictionary<int, Rectangle>((int)ConnectedNetClientCompositorMaxCount);
		private readonly ConcurrentDictionary<int, ClientData> clientDataByIndex = new ConcurrentDictionary<int, ClientData>(2, (int)ConnectedNetClientCompositorMaxCount);

		private static readonly string EmptyResynchronizationTitle = " ";
		private string stabilizeLatencyMessage;
		private static string ResynchronizationTitle => StringHelper.LoadString("SynchronizationInProgress");

		#region Constructors

		public DisplayOutputController(int portIndex, RxDisplayOutputId outputId, XSession session, IVirtualXSurfaceConsumer osdSurface, uint maxFpsDiffPpm, bool keepOverlayMessageHidden)
		{
			PortIndex = portIndex;
			OutputId = outputId;
			this.session = session;
			virtualScreenSurface = osdSurface;
			stabilizeLatencyMessage = keepOverlayMessageHidden ? EmptyResynchronizationTitle : ResynchronizationTitle;
			this.stabilizedLatencyMaxFpsDiffPpm = maxFpsDiffPpm;

			audioPlayback = new AudioPlayback(session, portIndex, AVCombination.AudioVideo);
			backdropColor = BackdropColor.RxDisconnected;
			SetDefaultCurrentNetClientCompositorZOrder();
			messagesOnDisplay = new MessageOnDisplayController(this.session, this.PortIndex);
			this.messagesOnDisplay.ForceMessageAndNotificationHidden(keepOverlayMessageHidden);
			LanguageHelper.LanguageChanged += this.LanguageHelper_LanguageChanged;
		}

		#endregion

		#region Events

		/// <summary>
		/// Notifies the the video model that a display connection has changed.
		/// Listener: VideoModel.OnDisplayExistenceChanged (async).
		/// </summary>
		public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;

		/// <summary>
		/// Event Occurs when signalLostTimer specified of each client link is elapsed
		/// </summary>
		public event EventHandler NoSignalTimerElapsed;

		#endregion

		#region Variables
		private int displayPowerManagementDelay = 0;
		#endregion

		#region Properties

		/// <summary>
		/// Port index of the this output
		/// </summary>
		public int PortIndex { get; private set; }

		/// <summary>
		/// Id of the output
		/// </summary>
		public RxDisplayOutputId OutputId { get; private set; }

		/// <summary>
		/// Returns true if the output has been activated
		/// </summary>
		public bool IsActivated { get; private set; }

		/// <summary>
		/// Embed the display request properties dedicated to this port
		/// Used to avoid any simultaneous task on display input
		/// </summary>
		public bool DoConnect { get; private set; }

		/// <summary>
		/// Returns whether Power Saving Mode is enabled.
		/// </summary>
		public bool IsPowerManagementEnabled
		{
			// With no output link, IsPowerManagementEnabled reports true. Power saving is
			// represented only by whether the compositor-to-display link is connected.
			get { return !(this.compositorToDisplayLink?.IsConnected ?? false); }
		}

		/// <summary>
		/// Returns whether all client have expired one second without signal or not.
		/// </summary>
		public bool AllNoSignalTimerElapsed
		{
			// True on an empty collection, so an output with no client data counts as having timed
			// out.
			get { return this.clientDataByIndex.All(x => x.Value.IsNoSignalTimerElapsed); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the TOP RIGHT monitor identification is visible.
		/// </summary>
		public bool DoShowMonitorIdentificationVisible
		{
			get; set;
		}

		/// <summary>
		/// Uuid of the transmitter of the current stream from which reduction is setted
		/// </summary>
		public string Uuid { get; private set; }

		/// <summary>
		/// Gets the handle of the display (if exists) otherwise 0.
		/// </summary>
		public ulong DisplayHandle
		{
			get
			{
				// A missing display or one that no longer exists both give 0.
				if (!this.display?.Exists ?? true)
					return 0;

				return this.display.Handle;
			}
		}

		/// <summary>
		/// Gets the handle of audio playback module.
		/// </summary>
		public ulong AudioPlaybackHandle
		{
			get { return audioPlayback.AudioPlaybackHandle; }
		}

		#endregion

		#region Commands

		/// <summary>
		/// Disposes this object.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Create and start the graph of the XDirect display chain
		/// </summary>
		/// <param name="forcedVideoParameters">The video parameters that override previously specified and automatic video parameters (null for none)</param>
		/// <param name="stabilizeLatency">Whether affecting the operation of the display module so it can compensate the timing offset of incoming streams and exhibit stable latency</param>
		/// <param name="forcedCompositorVideoMode">Allow to set the geometry of the compositor according the video mode available of a external connected source, which could be undisplayed in favor of a forced video parameters</param>
		public void Activate(VideoParameters forcedVideoParameters, bool stabilizeLatency, VideoMode forcedCompositorVideoMode)
		{
			if (this.IsActivated)
			{
				return;
			}

			using (IntervalWatch watch = new IntervalWatch())
			{
				Log.Info($"Display{this.PortIndex}: Activating...");

				// 1 - Rx display
				LowLevelReturnCode status = LowLevelReturnCode.Ok;
				// On display failure, activation stops with nothing else built and IsActivated
				// left false, so a later call retries from the start.
				status = this.CreateDisplay(forcedVideoParameters);
				if (status != LowLevelReturnCode.Ok)
				{
					return;
				}

				Xmsl_Size compositorFrameSize;
				Xmsl_FrameRate compositorFrameRate;
				Xmsl_PixelFormat compositorPixelFormat;
				// A forced compositor mode takes priority over the display's detected frame info.
				// If reading that info fails, the display's effective mode is used. All three
				// fallbacks assume 8-bit YUV 4:2:2, matching the display input format.
				if (forcedCompositorVideoMode != null)
				{
					compositorFrameSize = Device.NativeConverters.ToNative(forcedCompositorVideoMode.FrameSize);
					compositorFrameRate = Device.NativeConverters.ToNative(forcedCompositorVideoMode.FrameRate);
					compositorPixelFormat = Xmsl_PixelFormat.Yuv422_8u;
				}
				else if (NativeMethods.Xmsl_GetVideoFrameInfo(this.display.Handle, out compositorFrameSize, out compositorFrameRate, out compositorPixelFormat) != LowLevelReturnCode.Ok)
				{
					compositorFrameSize = this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize;
					compositorFrameRate = this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate;
					compositorPixelFormat = Xmsl_PixelFormat.Yuv422_8u;
				}

				// 2 - Rx default drawings
				this.CreateCompositor(ref compositorFrameSize, ref compositorFrameRate, ref compositorPixelFormat);
				this.CreateBackdropDrawing(ref compositorFrameSize, ref compositorFrameRate);
				this.CreateOverlayDrawing(ref compositorFrameSize, ref compositorFrameRate);

				// 3 - Rx on screen messages
				messagesOnDisplay.Activate(compositor);

				// 4 - Rx Audio Playback
				audioPlayback.Create();

				// 5 - Rx links
				this.CreateCompositorToDisplayLink();
				this.CreateBackdropToCompositorLink();
				this.CreateOverlayToCompositorLink();
				// This link reads the backdrop frame size, so it must be created after the
				// drawings. It also reads the compositor frame rate, so it must be created after
				// the compositor.
				this.CreateVirtualXScreenToCompositorLink();

				// 6 - Operations specific to a output
				this.UpdateBackdropColor();
				if (!this.backdropDrawing.IsStarted)
				{
					this.backdropDrawing.Start(false);
				}

				if (!this.backdropToCompositorLink.IsConnected)
				{
					this.backdropToCompositorLink.Connect();
				}

				if (!this.overlayToCompositorLink.IsConnected)
				{
					this.overlayToCompositorLink.Connect();
				}

				if (!this.virtualScreenToCompositorLink.IsConnected)
				{
					this.virtualScreenToCompositorLink.Connect();
				}

				// Every public operation checks this flag, so it is only set once the whole chain
				// is built.
				this.IsActivated = true;

				// Called after the output link exists, because a state change disconnects and
				// reconnects that link.
				this.SetStabilizeLatencyState(stabilizeLatency);

				// 7 - Rx display power management & signal detection
				this.SetMonitorPowerSavingState(false);
				Log.Info($"Display{this.PortIndex}: Activated");
			}
		}

		/// <summary>
		/// Stop and destroy the graph of the XDirect display chain.
		/// </summary>
		public void Deactivate()
		{
			if (!this.IsActivated)
			{
				return;
			}

			using (IntervalWatch watch = new IntervalWatch())
			{
				Log.Info($"Display{this.PortIndex}: Deactivating ...");

				// 1 - display links
				foreach (ClientData clientData in this.clientDataByIndex.Values)
				{
					// The group reference is released only for connected links. Disconnected
					// entries were released when DisconnectClient disconnected their link.
					if (clientData.NetClientToCompositorLink?.IsConnected ?? false)
					{
						this.ReleaseGroupId(clientData.TransmitterUuid);
						clientData.NetClientToCompositorLink.Disconnect();
					}

					clientData.Dispose();
				}
				this.clientDataByIndex.Clear();

				if (this.virtualScreenToCompositorLink?.IsConnected ?? false)
				{
					this.virtualScreenToCompositorLink.Disconnect();
				}

				if (this.backdropToCompositorLink?.IsConnected ?? false)
				{
					this.backdropToCompositorLink.Disconnect();
				}

				if (this.overlayToCompositorLink?.IsConnected ?? false)
				{
					this.overlayToCompositorLink.Disconnect();
				}

				if (this.compositorToDisplayLink?.IsConnected ?? false)
				{
					this.compositorToDisplayLink.Disconnect();
				}

				messagesOnDisplay.Deactivate();

				this.virtualScreenToCompositorLink = null;
				this.backdropToCompositorLink = null;
				this.overlayToCompositorLink = null;
				this.compositorToDisplayLink = null;

				// Layout regions are pixel rectangles of this compositor, so they are cleared now.
				// A new compositor may have a different size.
				ResetLayout();

				// 2 - display audio playback
				this.audioPlayback.Destroy();

				// 3 - display drawings
				this.overlayDrawing?.Destroy();
				this.overlayDrawing = null;
				this.backdropDrawing?.Destroy();
				this.backdropDrawing = null;

				// 4 - display compositor
				this.compositor?.Destroy();
				this.compositor = null;

				// 5 - Rx streams
				this.display?.Destroy();
				this.display = null;
				// Handle 0 and null parameters tell listeners that the display no longer exists.
				this.SignalDisplayExistenceChangedEventOnThreadPool(0, null);

				// 6 - Rx display power management
				this.SetMonitorPowerSavingState(true);

				this.IsActivated = false;
				Log.Info($"Display{this.PortIndex}: Deactivated");
			}
		}

		/// <summary>
		/// Create client data for timer that monitors client connection status.
		/// This method should be called even it has no network clients connected.
		/// </summary>
		public void CreateClientData(int netClientRegionIndex, string transmitterUuid)
		{
			ClientData client = new ClientData() { TransmitterUuid = transmitterUuid };
			client.NoSignalTimerElapsed += (sender, args) => this.NoSignalTimerElapsed?.Invoke(this, new EventArgs());
			// Replaces any existing entry for the region without disposing it or releasing its
			// group.
			this.clientDataByIndex[netClientRegionIndex] = client;
		}

		/// <summary>
		/// Check if client timer is elapsed
		/// </summary>
		public bool IsClientDataTimerElapsed(int netClientRegionIndex)
		{
			return this.clientDataByIndex.TryGetValue(netClientRegionIndex, out ClientData client) ? client.IsNoSignalTimerElapsed : false;
		}

		/// <summary>
		/// Check whether a client is master or not
		/// </summary>
		/// <returns></returns>
		public bool IsClientDataMaster(int netClientRegionIndex)
		{
			return this.clientDataByIndex.TryGetValue(netClientRegionIndex, out ClientData client) ? client.IsMaster : false;
		}

		/// <summary>
		/// Show an OSD message level on display output
		/// </summary>
		public void SetDisplayMessage(DisplayOutputMessageType messageType)
		{
			messagesOnDisplay.SetDisplayMessage(messageType);
		}

		/// <summary>
		/// Show an OSD message level on a stream output
		/// </summary>
		/// <param name="index">Index of the region where the message belongs to</param>
		public void SetStreamMessage(int index, StreamMessageType messageType, string text)
		{
			messagesOnDisplay.SetQuadrantMessage(index, messageType, text);
		}

		/// <summary>
		/// Show Display Notification
		/// </summary>
		public void SetDisplayNotification(bool isUsbFocusChangedByHotkeys)
		{
			messagesOnDisplay.SetDisplayNotification(isUsbFocusChangedByHotkeys);
		}

		/// <summary>
		/// Clear stream information messages
		/// </summary>
		public void ClearStreamMessage()
		{
			messagesOnDisplay.ClearAllQuadrantsMessage();
		}

		/// <summary>
		/// Clear Display Notification
		/// </summary>
		public void ClearDisplayNotification()
		{
			messagesOnDisplay.ClearDisplayNotification();
		}

		/// <summary>
		/// Synchronously clears all visible notifications.
		/// </summary>
		public void ConformNotificationToExpirationTime()
		{
			messagesOnDisplay.ConformAllNotificationsToExpirationTime();
		}

		/// <summary>
		/// Mute audio playback
		/// </summary>
		public void MuteAudioPlayBack(bool mute)
		{
			audioPlayback.Mute(mute);
		}


		/// <summary>
		/// Reset the computed layout, slots region etc.
		/// </summary>
		public void ResetLayout()
		{
			this.clientLayoutId = -1;
			this.clientRegionByIndex.Clear();
			this.messagesOnDisplay.ResetLayout();
		}

		/// <summary>
		/// Assign each connected client (by index) to a dedicated rectangle in displayed area.
		/// </summary>
		public void SetLayoutDetails(DisplayOutputLayoutRegions layoutRegions)
		{
			if (!this.IsActivated)
			{
				return;
			}

			DisplayOutputLayoutRegions newLayout;
			// A null layout, or one with no regions, falls back to the full-screen default rather
			// than clearing all placement.
			if ((layoutRegions?.RegionsByIndex?.Count ?? 0) > 0)
			{
				newLayout = layoutRegions;
			}
			else
			{
				newLayout = DisplayOutputLayoutRegions.Default;
				Log.Warn("Layout empty or null, using fullscreen display output layout.");
			}

			// Only a change of layout id rebuilds the regions. A new layout that reuses an id is
			// ignored and its rectangles are not applied.
			if (this.clientLayoutId != newLayout.Id)
			{
				this.clientLayoutId = newLayout.Id;
				// Existing links were placed with the old rectangles, so all clients are dropped
				// before the new regions are computed.
				this.DisconnectAllClients();
				this.clientRegionByIndex.Clear();
				foreach (KeyValuePair<int, RectangleFloat> region in newLayout.RegionsByIndex)
				{
					// Region values are fractions of the compositor frame, truncated to pixels.
					// Example: 0.5 of a 1920 wide frame gives Left 960.
					this.clientRegionByIndex[region.Key] = new Rectangle
					{
						Left = (int)(this.compositor.Parameters.m_oFrameSize.m_uiWidth * region.Value.Left),
						Top = (int)(this.compositor.Parameters.m_oFrameSize.m_uiHeight * region.Value.Top),
						Right = (int)(this.compositor.Parameters.m_oFrameSize.m_uiWidth * region.Value.Right),
						Bottom = (int)(this.compositor.Parameters.m_oFrameSize.m_uiHeight * region.Value.Bottom),
					};
				}

				this.messagesOnDisplay.SetLayout(this.clientRegionByIndex);
			}
		}

		/// <summary>
		/// Create & start an XDirect graph which link a network client to a display,
		/// the connection is adjusted according to the selected layout.
		/// </summary>
		/// <param name="netClientRegionIndex">Indexes the rectangle area belongs with the XDirect compositor input</param>
		/// <param name="transmitterUuid">Transmitter name that group the XDirect links which share the same destination rectangle</param>
		/// <param name="netClient">Network client connected to the XDirect display</param>
		/// <param name="netClientVideoMode">Network input video mode</param>
		/// <param name="isAdvancedDisplayModeWithFrameRateDecimation">Will advanced display mode is support by RX?</param>
		/// <param name="connectNetClientAudio">Enable or disable audio playback library connection on the client running the rx</param>
		/// <param name="connectionInformation">The information about the connexion and its encryption</param>
		/// <param name="hasUSBFocus">Should the USB focus information be displayed</param>
		/// <param name="useUsbTouchscreen">Should the USB touchscreen be informed</param>
		public void ConnectClient(int netClientRegionIndex, string transmitterUuid, XNetClient netClient, Xmsl_VideoMode netClientVideoMode, bool isAdvancedDisplayModeWithFrameRateDecimation, bool connectNetClientAudio, ConnectionInformations connectionInformation, bool hasUSBFocus, bool useUsbTouchscreen)
		{
			if (!this.IsActivated)
			{
				return;
			}

			bool linkCreated = true;
			ClientData clientData;
			if (this.clientDataByIndex.TryGetValue(netClientRegionIndex, out clientData))
			{
				linkCreated = clientData.NetClientToCompositorLink == null
							|| clientData.NetClientToCompositorLink.Source != netClient
							|| !clientData.NetClientToCompositorLink.IsConnected;
			}
			else
			{
				clientData = new ClientData() { TransmitterUuid = transmitterUuid };
				clientData.NoSignalTimerElapsed += (sender, args) => this.NoSignalTimerElapsed?.Invoke(this, new EventArgs());
			}

			if (linkCreated)
			{
				// A new link always starts as non-master in the bookkeeping, even when master mode
				// is enabled on the link itself. The flag is only set to true by
				// FavorGroupLatency.
				clientData.IsMaster = false;
				// Regions missing from the layout are shown full-frame.
				if (!this.clientRegionByIndex.TryGetValue(netClientRegionIndex, out Rectangle netClientBoundaries))
				{
					netClientBoundaries = new Rectangle()
					{
						Left = 0,
						Top = 0,
						Right = (int)this.compositor.Parameters.m_oFrameSize.m_uiWidth,
						Bottom = (int)this.compositor.Parameters.m_oFrameSize.m_uiHeight
					};
				}

				// layout is full screen or empty so enable master mode by default
				XVideoLink existingLinkForThisRegion = clientData.NetClientToCompositorLink; // avoid master extracting
				string existingTransmitterUuid = clientData.TransmitterUuid;
				bool isExistingLinkConnected = existingLinkForThisRegion?.IsConnected ?? false;
				// Master mode is given when the layout has a single region, when no client exists
				// yet, when no client is currently master, or when this region is being replaced
				// while it is the only client. In every other case the new link joins as a
				// non-master.
				bool masterModeEnabled = this.clientRegionByIndex.Count == 1
										|| this.clientDataByIndex.Count == 0
										|| !this.clientDataByIndex.Any(x => x.Value.IsMaster)
										|| (this.clientDataByIndex.Count == 1 && existingLinkForThisRegion != null);
				XVideoLink netClientToCompositorLink = this.CreateNetClientToCompositorLink(netClient, ref netClientVideoMode.m_oFrameSize, netClientRegionIndex, netClientBoundaries, masterModeEnabled, transmitterUuid, connectNetClientAudio);
				LowLevelReturnCode result = netClientToCompositorLink.Connect();
				if (result == LowLevelReturnCode.Ok)
				{
					clientData.NetClientToCompositorLink = netClientToCompositorLink;
					clientData.TransmitterUuid = transmitterUuid;
					this.clientDataByIndex[netClientRegionIndex] = clientData;
					double fps = netClientVideoMode.m_oFrameRate.AsDouble();
					if (isAdvancedDisplayModeWithFrameRateDecimation)
					{
						// With frame rate decimation the stream arrives at half rate, so it is
						// doubled before being compared with the display rate.
						fps *= 2;
					}

					clientData.IsFrameRateMismatch = !this.MatchWithDisplayFrameRate(fps, this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(DisplayExActiveParams.ResynchronizeDisplay));
					clientData.IsFrameSizeScaled = netClientToCompositorLink.Parameters.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.EnableResizing) || this.compositorToDisplayLink.Parameters.m_uiActiveParams.HasFlag(ModLinkVideoActiveParams.EnableResizing);
				}
				else
				{
					// On failure the group reference taken while building the link is released and
					// the client entry is removed, so later lookups for this region find nothing.
					ReleaseGroupId(transmitterUuid);
					clientData.Dispose();
					this.clientDataByIndex.TryRemove(netClientRegionIndex, out ClientData oldClientData);
				}

				if (existingLinkForThisRegion != null)
				{
					if (isExistingLinkConnected)
					{
						ReleaseGroupId(existingTransmitterUuid);
					}

					existingLinkForThisRegion.Dispose();
				}
			}

			this.ConformToVirtualScreenState();
			if (connectNetClientAudio)
			{
				// Audio is tied to the output link's sync group, not to the client's group, so
				// playback stays aligned with the display timing.
				clientData.IsConnectedToAudioPlayback = (this.audioPlayback.Connect(netClient, true, this.compositorToDisplayLink.Parameters.m_uiSyncGroupId) == LowLevelReturnCode.Ok);
			}
			else
			{
				this.audioPlayback.Disconnect(netClient.Handle);
				clientData.IsConnectedToAudioPlayback = false;
			}

			// The backdrop is stopped once any client is connected, and restarted when the last
			// one disconnects.
			if (this.backdropDrawing.IsStarted)
			{
				this.backdropDrawing.Stop();
			}

			// Read again from the map because a failed connection removed the entry, in which case
			// no notifications are shown.
			if (this.clientDataByIndex.TryGetValue(netClientRegionIndex, out ClientData notificationClientData))
			{
				messagesOnDisplay.SetQuadrantBottomRightNotifications(netClientRegionIndex, notificationClientData.IsFrameSizeScaled, notificationClientData.IsFrameRateMismatch, useUsbTouchscreen, connectionInformation);
				messagesOnDisplay.SetQuadrantBottomLeftNotifications(netClientRegionIndex, hasUSBFocus);
			}
		}

		/// <summary>
		/// Stop & destroy the XDirect graph which link a network client to a display.
		/// </summary>
		/// <param name="regionIndex">Indexes the rectangle area belongs with the XDirect compositor input</param>
		public bool DisconnectClientRegion(int regionIndex)
		{
			if (!this.IsActivated)
			{
				return false;
			}

			if (this.clientDataByIndex.TryRemove(regionIndex, out ClientData clientData))
			{
				this.messagesOnDisplay.ClearQuadrantBottomRightNotifications(regionIndex);
				this.messagesOnDisplay.ClearQuadrantBottomLeftNotifications(regionIndex);
				if (clientData?.NetClientToCompositorLink?.IsConnected ?? false)
				{
					int connectedLinks = 0;
					foreach (var otherClientData in this.clientDataByIndex.Where(x => x.Key != regionIndex))
					{
						if (otherClientData.Value.NetClientToCompositorLink?.IsConnected ?? false)
						{
							connectedLinks++;
						}
					}

					// Only the other regions are counted. When none is still connected, the
					// backdrop comes back and the overlay stops.
					if (connectedLinks <= 0)
					{
						if (!this.backdropDrawing.IsStarted)
						{
							this.backdropDrawing.Start(false);
						}

						if (this.overlayDrawing.IsStarted)
						{
							this.overlayDrawing.Stop();
						}
					}

					if (clientData.IsConnectedToAudioPlayback)
					{
						this.audioPlayback?.Disconnect();
					}

					clientData.NetClientToCompositorLink.Disconnect();
					this.ReleaseGroupId(clientData.TransmitterUuid);
				}

				clientData.Dispose();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Stop & destroy the XDirect graph which link a network client to a display.
		/// </summary>
		/// <param name="moduleHandle">Indexes the rectangle area belongs with the XDirect compositor input</param>
		public void DisconnectClient(ulong moduleHandle)
		{
			if (!this.IsActivated)
			{
				return;
			}

			HashSet<int> clientRegionIndexesByHandle = new HashSet<int>();
			int otherConnectedLinks = 0;
			foreach (KeyValuePair<int, ClientData> clientData in this.clientDataByIndex)
			{
				if (clientData.Value.NetClientToCompositorLink?.IsConnected ?? false)
				{
					if (clientData.Value.NetClientToCompositorLink.Source?.Exists ?? false)
					{
						if (clientData.Value.NetClientToCompositorLink.Source.Handle == moduleHandle)
						{
							clientRegionIndexesByHandle.Add(clientData.Key);
						}
						else
						{
							otherConnectedLinks++;
						}
					}
				}
			}

			if (otherConnectedLinks <= 0)
			{
				if (!this.backdropDrawing.IsStarted)
				{
					this.backdropDrawing.Start(false);
				}

				if (this.overlayDrawing.IsStarted)
				{
					this.overlayDrawing.Stop();
				}
			}

			this.audioPlayback?.Disconnect(moduleHandle);
			foreach (int clientRegionIndex in clientRegionIndexesByHandle)
			{
				this.messagesOnDisplay.ClearQuadrantBottomRightNotifications(clientRegionIndex);
				this.messagesOnDisplay.ClearQuadrantBottomLeftNotifications(clientRegionIndex);
				// Indexer access is used because these keys were collected from the same map just
				// above. A concurrent removal in between would throw here.
				this.ReleaseGroupId(this.clientDataByIndex[clientRegionIndex].TransmitterUuid);
				// The link is disconnected but the entry stays in the map, so the region index
				// stays assigned.
				this.clientDataByIndex[clientRegionIndex].NetClientToCompositorLink.Disconnect();
			}
		}

		/// <summary>
		/// Stop & destroy XDirect graph which link all network clients to the display.
		/// </summary>
		public void DisconnectAllClients()
		{
			if (!this.IsActivated)
			{
				return;
			}

			if (!this.backdropDrawing.IsStarted)
			{
				this.backdropDrawing.Start(false);
			}

			this.audioPlayback?.Disconnect();
			this.messagesOnDisplay.ClearAllQuadrantsBottomRightNotifications();
			this.messagesOnDisplay.ClearAllQuadrantsBottomLeftNotifications();
			// Group references are released for connected entries only; a disconnected entry was
			// released when its link was disconnected.
			this.clientDataByIndex.Values.ForEach(x =>
			{
				if (x.NetClientToCompositorLink?.IsConnected ?? false)
				{
					this.ReleaseGroupId(x.TransmitterUuid);
				}
				x.NetClientToCompositorLink?.Disconnect();
				x.Dispose();
			});
			this.clientDataByIndex.Clear();

			if (this.overlayDrawing.IsStarted)
			{
				this.overlayDrawing.Stop();
			}

			this.SetDefaultCurrentNetClientCompositorZOrder();
		}

		/// <summary>
		/// Set XDirect state of the display module according to the OverlayManager state.
		/// </summary>
		public void ConformToVirtualScreenState()
		{
			if (!this.IsActivated)
			{
				return;
			}

			if (this.virtualScreenSurface.IsShown)
			{
				// start the overlay if one or more client connection found
				foreach (ClientData clientData in this.clientDataByIndex.Values)
				{
					if (clientData.NetClientToCompositorLink?.IsConnected ?? false)
					{
						if (!this.overlayDrawing.IsStarted)
						{
							this.overlayDrawing.Start(false);

							// Show the notifications without auto hide
							this.messagesOnDisplay.SetAllNotificationsVisibility(true);
							this.messagesOnDisplay.SetAllNotificationsAutoHide(false);
						}

						break;
					}
				}
			}
			else
			{
				if (this.overlayDrawing.IsStarted)
				{
					this.overlayDrawing.Stop();
				}

				this.messagesOnDisplay.SetAllNotificationsAutoHide(true);
			}

			this.ConformToMonitorIdentificationState();
		}

		/// <summary>
		/// Sets the monitor power saving state.
		/// </summary>
		/// <param name="enter">if set to <c>true</c> the monitor will enter into power saving state.</param>
		public void SetMonitorPowerSavingState(bool enter)
		{
			if (!this.IsActivated)
			{
				return;
			}

			if (enter)
			{
				if (this.compositorToDisplayLink?.IsConnected ?? false)
				{
					this.compositorToDisplayLink.Disconnect();
				}
			}
			else if(!this.compositorToDisplayLink?.IsConnected ?? false)
			{
				// Stop all timers to power on the output
				this.clientDataByIndex.Values.ForEach(x => x.StopTimer());
				this.compositorToDisplayLink.Connect();
			}
		}

		/// <summary>
		/// Sets TOP RIGHT monitor identification visibility.
		/// </summary>
		public void ConformToMonitorIdentificationState()
		{
			this.messagesOnDisplay.SetIdentificationVisibility(this.virtualScreenSurface.IsShown && this.DoShowMonitorIdentificationVisible);
		}

		/// <summary>
		/// Sets the signal lost timer state for all ClientData.
		/// </summary>
		/// <param name="isDisplayPowerManagementEnabled">is global PowerManagement should enabled</param>
		/// <param name="controlDisplayPowerManagement">if set to <c>true</c> [control display power management].</param>
		/// <param name="displayPowerManagementDelay">The display power management delay.</param>
		public void ConformToSignalLostTimerState(bool isDisplayPowerManagementEnabled, bool controlDisplayPowerManagement, int displayPowerManagementDelay)
		{
			if (!this.IsActivated)
			{
				return;
			}

			if (isDisplayPowerManagementEnabled)
			{
				if (controlDisplayPowerManagement)
				{
					foreach (ClientData clientData in this.clientDataByIndex.Values)
					{
						if (clientData.NetClientToCompositorLink?.IsConnected ?? false)
						{
							// One connected client is enough to wake the output and stop its
							// timer.
							this.SetMonitorPowerSavingState(false);
							clientData.StopTimer();
						}
						else if (!clientData.IsNoSignalTimerStarted || displayPowerManagementDelay != this.displayPowerManagementDelay)
						{
							clientData.StartTimer(displayPowerManagementDelay);
						}
					}

					this.displayPowerManagementDelay = displayPowerManagementDelay;
				}
				else
				{
					this.clientDataByIndex.Values.ForEach(x => x.StopTimer());
				}
			}
			else
			{
				this.SetMonitorPowerSavingState(false);
			}
		}

		/// <summary>
		/// Sets the state of the backdrop color.
		/// </summary>
		/// <param name="color">The color to use.</param>
		public void SetBackdropColor(BackdropColor color)
		{
			if (this.backdropColor != color)
			{
				this.backdropColor = color;
				if (this.IsActivated)
				{
					this.UpdateBackdropColor();
				}
			}
		}

		/// <summary>
		/// Returns whether the frame size matches the display and the frame rate is within the allowed ppm difference of the display frame rate
		/// </summary>
		public bool MatchWithDisplayMode(Xmsl_Size frameSize, double frameRate, bool stabilizeLatency)
		{
			uint maxFpsDiffPpm = stabilizeLatency ? this.stabilizedLatencyMaxFpsDiffPpm : this.normalMaxFpsDiffPpm;
			bool frameSizeMismatch = frameSize != this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize;
			// Computed but never used. The decision comes from MatchWithDisplayFrameRate.
			double fpsRatio = frameRate / this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate.AsDouble();
			bool frameRateMismatch = !this.MatchWithDisplayFrameRate(frameRate, stabilizeLatency);
			return !(frameSizeMismatch || frameRateMismatch);
		}

		/// <summary>
		/// Verify if the dimensions & the frame rate of the input match with the current compositor parameters
		/// </summary>
		/// <param name="frameSize">Frame size of RX compositor to be compared</param>
		/// <param name="frameRate">Frame rate of RX compositor to be compared</param>
		public bool MatchWithCompositor(Xmsl_Size frameSize, Xmsl_FrameRate frameRate)
		{
			// Without a compositor, the inputs are compared against default values.
			return frameSize == (this.compositor?.Parameters.m_oFrameSize ?? default(Xmsl_Size)) && frameRate == (this.compositor?.Parameters.m_oFrameRate ?? default(Xmsl_FrameRate));
		}

		/// <summary>
		/// Gets the nearest video parameters matching the video mode and perdefined configuration of the output
		/// </summary>
		public bool GetCompatibleVideoParameters(ref Xmsl_VideoMode videoMode, out Xmsl_VideoParameters videoParameters)
		{
			return XDisplay.GetNearestVideoParam(this.session, this.PortIndex, ref videoMode, out videoParameters) == LowLevelReturnCode.Ok;
		}

		/// <summary>
		/// Gets a value indicating whether video parameters are forced.
		/// </summary>
		public bool AreVideoParametersForced()
		{
			if (!this.IsActivated)
			{
				return false;
			}

			return this.display.Parameters.m_bForceVideoParams;
		}

		/// <summary>
		/// Retrieves actual running details on frame rate and resolution of output monitor.
		/// Returns null if not activated.
		/// </summary>
		public VideoParameters GetEffectiveVideoParameters()
		{
			if (!this.IsActivated)
			{
				return null;
			}

			return Device.NativeConverters.ToManaged(this.display.EffectiveVideoParameters);
		}

		/// <summary>
		/// Affecting the operation of the display module so it can compensate the timing offset of incoming streams and exhibit stable latency.
		/// Note: stabilize latency does cause the timing to be controlled by the processing module, therefore it also causes a few frames delay to compensate the signal latency.
		/// </summary>
		public void SetStabilizeLatencyState(bool enabled)
		{
			if (this.enableStabilizeLatency != enabled)
			{
				this.enableStabilizeLatency = enabled;
				this.ConformToStabilizeLatencyState();
			}
		}

		/// <summary>
		/// Update master boolean for a transmitter uuid then overwrite link link destructively
		/// </summary>
		public void FavorGroupLatency(string transmitterUuid)
		{
			// A single region has nothing to arbitrate, because ConnectClient already makes its
			// link master.
			if (!this.IsActivated || string.IsNullOrWhiteSpace(transmitterUuid) || this.clientRegionByIndex.Count == 1)
			{
				return;
			}

			int groupId = 0;
			int connectLinkIndex = -1;
			int masterLinkIndex = -1;
			if (syncGroupIdByTransmitterUuid.TryGetValue(transmitterUuid, out (uint, int) groupInformation))
			{
				groupId = (int)groupInformation.Item1;
			}

			// Group id 0 means the transmitter owns no sync group here. In that case the first
			// connected link of any group is promoted, unless some link is already master.
			if (groupId > 0)
			{
				// keep track of previous active link & connected link to the layout
				foreach (KeyValuePair<int, ClientData> clientData in this.clientDataByIndex)
				{
					XVideoLink pLink = clientData.Value.NetClientToCompositorLink;
					if ((pLink?.IsConnected ?? false) == true)
					{
						if (pLink.Parameters.m_uiSyncGroupId == groupId)
						{
							if (clientData.Value.IsMaster)
							{
								// already done, the link is an existing master in the layout ... "Master on screen n. other layout, this stream is also choosed to be master. ON choosed to be slave"
								connectLinkIndex = -1;
								break;
							}
							else if (connectLinkIndex < 0) // ensure to pick only one
							{
								connectLinkIndex = clientData.Key;
							}
						}
						else if (clientData.Value.IsMaster)
						{
							// keep track of active link to unmaster it
							masterLinkIndex = clientData.Key;
						}
					}
				}
			}
			else
			{
				// keep track of previous active link & connected link to the layout
				foreach (KeyValuePair<int, ClientData> clientData in this.clientDataByIndex)
				{
					XVideoLink netClientToCompositorLink = clientData.Value.NetClientToCompositorLink;
					if ((netClientToCompositorLink?.IsConnected ?? false) == true)
					{
						if (clientData.Value.IsMaster)
						{
							// already done, the link is an existing master in the layout ... "Master on screen n. other layout, this stream is also choosed to be master. ON choosed to be slave"
							connectLinkIndex = -1;
							break;
						}
						else if (connectLinkIndex < 0) // ensure to pick only one
						{
							connectLinkIndex = clientData.Key;
						}
					}
				}
			}

			// add master state on layout & remove on previous one
			if (connectLinkIndex >= 0 || masterLinkIndex >= 0)
			{
				Xmsl_InParamOverwrite[] paramToOverwrite;
				// Updates the managed IsMaster flag before the native overwrite, so the flag
				// changes even if the native call fails. The overwrite is addressed by compositor
				// input port index.
				void UpdateMasterState(int clientIndex, int arrayIndex, bool updatedMasterState)
				{
					this.clientDataByIndex[clientIndex].IsMaster = updatedMasterState;
					Log.Info($"Master mode is {(updatedMasterState ? "added to" : "remove from")} link {this.clientDataByIndex[clientIndex].NetClientToCompositorLink.ExtendedName}");
					paramToOverwrite[arrayIndex] = new Xmsl_InParamOverwrite
					{
						m_uiInputIndex = this.clientDataByIndex[clientIndex].NetClientToCompositorLink.DestinationPortIndex,
						m_uiMaster = updatedMasterState
					};
				}

				if (connectLinkIndex >= 0 && masterLinkIndex >= 0)
				{
					paramToOverwrite = new Xmsl_InParamOverwrite[2];
					UpdateMasterState(connectLinkIndex, 0, true);
					UpdateMasterState(masterLinkIndex, 1, false);
				}
				else if (connectLinkIndex >= 0)
				{
					paramToOverwrite = new Xmsl_InParamOverwrite[1];
					UpdateMasterState(connectLinkIndex, 0, true);
				}
				else
				{
					paramToOverwrite = new Xmsl_InParamOverwrite[1];
					UpdateMasterState(masterLinkIndex, 0, false);
				}

				LowLevelReturnCode result = NativeMethods.Xmsl_OverwriteInputParameter(this.compositor.Handle, paramToOverwrite, (uint)paramToOverwrite.Length);
				Log.Info($"Overwriting master of the compositor {this.compositor.ExtendedName} returned {result}");
			}
		}

		/// <summary>
		/// Sets the orientation.
		/// </summary>
		/// <param name="orientation">The new orientation.</param>
		public void SetOrientation(MonitorOrientation orientation)
		{
			Xmsl_Pivot xorientation = Xmsl_Pivot.RealLandscape;
			switch (orientation)
			{
				case MonitorOrientation.Normal:
					xorientation = Xmsl_Pivot.RealLandscape;
					break;
				case MonitorOrientation.Clockwise:
					xorientation = Xmsl_Pivot.Portrait90;
					break;
				case MonitorOrientation.Reverse:
					xorientation = Xmsl_Pivot.FlippedLandscape180;
					break;
				case MonitorOrientation.Counterclockwise:
					xorientation = Xmsl_Pivot.FlippedPortrait270;
					break;
				default:
					Log.Warn($"Orientation {orientation} is not supported");
					return;
			}

			Log.Debug($"Orientation changed from {this.orientation} to {xorientation}");
			// Only a real change tears the on-screen menu link down and rebuilds it with the new
			// pivot and scaling. When not activated, the old link is reconnected instead.
			if (xorientation != this.orientation)
			{
				this.orientation = xorientation;
				this.virtualScreenToCompositorLink?.Disconnect();
				if (this.IsActivated)
				{
					this.CreateVirtualXScreenToCompositorLink();
				}
				messagesOnDisplay.SetOrientation(this.orientation);
				this.virtualScreenToCompositorLink?.Connect();
			}
		}

		/// <summary>
		/// Should monitor identification & DisplayCenterMessage but not keep overlay message are hidden.
		/// </summary>
		/// <param name="keepOverlayMessageExceptMonitorIdentificationHidden">If true not keep overlay message but monitor identification & display notification & quadrant messages can be visible.</param>
		public void KeepOverlayMessageExceptMonitorIdentificationHidden(bool keepOverlayMessageExceptMonitorIdentificationHidden)
		{
			// A single space, not an empty string, stands for a hidden message. The language
			// handler tests for whitespace to tell hidden from shown.
			this.stabilizeLatencyMessage = keepOverlayMessageExceptMonitorIdentificationHidden ? EmptyResynchronizationTitle : ResynchronizationTitle;
			this.ConformToStabilizeLatencyState();
			this.messagesOnDisplay.ForceMessageAndNotificationHidden(keepOverlayMessageExceptMonitorIdentificationHidden);
		}

		/// <summary>
		/// Gets handle connected client by compositor handle and input index id.
		/// </summary>
		/// <returns></returns>
		public bool GetNetClientHandleConnectedToCompositor(ulong compositorModuleHandle, uint inputPortIndex, out ulong netClientHandle)
		{
			netClientHandle = 0;
			// Only compositor ports 0 to 3 belong to network clients. For those ports on this
			// compositor, the method returns true even when no client is mapped, with the handle
			// left at 0.
			if (!this.IsActivated || inputPortIndex < NetClientCompositorIndexBase || inputPortIndex >= NetClientCompositorIndexBase + ConnectedNetClientCompositorMaxCount)
			{
				return false;
			}

			if (this.compositor?.Handle == compositorModuleHandle)
			{
				int clientIndex = (int)(inputPortIndex - NetClientCompositorIndexBase);
				if (this.clientDataByIndex.TryGetValue(clientIndex, out ClientData clientData))
				{
					netClientHandle = clientData?.NetClientToCompositorLink?.Source?.Handle ?? 0;
				}

				return true;
			}

			return false;
		}
		#endregion

		#region XDirect Helpers

		internal LowLevelReturnCode CaptureCompositor(string captureFolder, bool hideVirtualScreen)
		{
			if (this.IsActivated)
			{
				string filePath = $"{captureFolder}{this.OutputId}.png";
				if (hideVirtualScreen)
				{
					// The on-screen menu link is dropped just for the capture so the written frame
					// holds only the video, then connected again.
					virtualScreenToCompositorLink.Disconnect();
				}

				LowLevelReturnCode returnCode = NativeMethods.Xmsl_WriteNextFrameToImageFile(this.compositor.Handle, filePath, Xmsl_ImageFileFormat.Png, false);

				if (hideVirtualScreen)
				{
					virtualScreenToCompositorLink.Connect();
				}

				return returnCode;
			}

			return LowLevelReturnCode.ModuleNotReady;
		}
		#endregion

		#region IDisposable

		protected virtual void Dispose(bool disposing)
		{
			if (this.isDisposed)
			{
				return;
			}

			this.isDisposed = true;
		}
		#endregion

		#region Private

		/// <summary>
		/// Create the display of this output
		/// </summary>
		/// <param name="forcedVideoParameters">Video parameters to force</param>
		private LowLevelReturnCode CreateDisplay(VideoParameters forcedVideoParameters)
		{
			this.display = new XDisplay(this.session, this.PortIndex)
			{
				Name = $"Display{this.PortIndex}.Display"
			};

			this.display.Parameters.m_uiPortIndex = (uint)this.PortIndex;
			this.display.Parameters.m_eInPixelFormat = Xmsl_PixelFormat.Yuv422_8u;
			this.display.Parameters.m_eOutPixelFormat = Xmsl_PixelFormat.NotSet;
			this.display.Parameters.m_bFullRgbYuvBt709 = true;
			if (forcedVideoParameters != null)
			{
				this.display.Parameters.m_bForceVideoParams = true;
				this.display.Parameters.m_oVideoParams = Device.NativeConverters.ToNative(forcedVideoParameters);
			}

			LowLevelReturnCode returnCode = this.display.Create();
			Log.Debug($"Display{this.PortIndex}: CreateDisplay " + (returnCode == LowLevelReturnCode.Ok ? $"succeeded - {this.display.ID} #{this.display.Handle}" : $"returned {returnCode}"));
			if (returnCode == LowLevelReturnCode.Ok)
			{
				// Extended parameters have to be pushed after creation and before the module
				// starts. ConformToStabilizeLatencyState also writes them before reconnecting.
				this.display.SetExtendedParametersBeforeStart();
				this.SignalDisplayExistenceChangedEventOnThreadPool(this.display.Handle, Device.NativeConverters.ToManaged(this.display.EffectiveVideoParameters));
			}

			return returnCode;
		}

		/// <summary>
		/// Create the backdrop drawing module of the display output.
		/// </summary>
		private LowLevelReturnCode CreateBackdropDrawing(ref Xmsl_Size drawingSize, ref Xmsl_FrameRate drawingFrameRate)
		{
			this.backdropDrawing = new XDrawing(this.session)
			{
				Name = $"Display{this.PortIndex}.BackdropDrawing"
			};

			this.backdropDrawing.Parameters.m_oFrameSize = drawingSize;
			this.backdropDrawing.Parameters.m_oFrameRate = drawingFrameRate;
			return this.backdropDrawing.Create();
		}

		/// <summary>
		/// Create the overlay drawing module of the display output.
		/// </summary>
		private LowLevelReturnCode CreateOverlayDrawing(ref Xmsl_Size drawingSize, ref Xmsl_FrameRate drawingFrameRate)
		{
			this.overlayDrawing = new XDrawing(this.session)
			{
				Name = $"Display{this.PortIndex}.OverlayDrawing"
			};

			this.overlayDrawing.Parameters.m_oFrameSize = drawingSize;
			this.overlayDrawing.Parameters.m_oFrameRate = drawingFrameRate;
			LowLevelReturnCode returnCode = this.overlayDrawing.Create();
			if (returnCode != LowLevelReturnCode.Ok)
			{
				return returnCode;
			}

			return this.UpdateDrawingColor(this.overlayDrawing, ref overlayColor);
		}

		/// <summary>
		/// Create the compositor of the display output.
		/// </summary>
		private LowLevelReturnCode CreateCompositor(ref Xmsl_Size compositorSize, ref Xmsl_FrameRate compositorFrameRate, ref Xmsl_PixelFormat compositorPixelFormat)
		{
			this.compositor = new XCompositor(this.session)
			{
				Name = $"Display{this.PortIndex}.Compositor"
			};

			this.compositor.Parameters.m_oBkColor = compositorColor;
			this.compositor.Parameters.m_oFrameSize = compositorSize;
			this.compositor.Parameters.m_oFrameRate = compositorFrameRate;
			this.compositor.Parameters.m_oPixFmt = compositorPixelFormat;
			LowLevelReturnCode returnCode = this.compositor.Create();
			if (returnCode != LowLevelReturnCode.Ok)
			{
				return returnCode;
			}

			Log.Debug($"Display{this.PortIndex}: Created compositor, frame size = {compositorSize}, frame rate = {compositorFrameRate}, pixel format = {compositorPixelFormat}");
			// Latency mode with sync groups lets the sync group ids set on each link take effect.
			// One slice per frame.
			this.compositor.ExtendedParameters.m_oCompositorParamEx.m_uiActiveParams = CompositorExActiveParams.EnableLatencyMode | CompositorExActiveParams.EnableSyncGroups;
			this.compositor.ExtendedParameters.m_oCompositorParamEx.m_oLowLatency.m_uiSliceCount = 1;
			return this.compositor.SetExtendedParametersBeforeStart();
		}

		/// <summary>
		/// Create the link between the backdrop drawing module and the compositor.
		/// </summary>
		private void CreateBackdropToCompositorLink()
		{
			this.backdropToCompositorLink = new XVideoLink
			{
				Name = $"Display{this.PortIndex}.BackdropVideoLink",
				Source = this.backdropDrawing,
				Destination = this.compositor,
				DestinationPortIndex = BackdropCompositorIndex
			};

			this.backdropToCompositorLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.EnableMasterMode | ModLinkVideoActiveParams.EnableZOrder;
			this.backdropToCompositorLink.Parameters.m_uiZOrder = BackdropCompositorZOrder;
		}

		/// <summary>
		/// Create the link between the overlay drawing module and the compositor.
		/// </summary>
		private void CreateOverlayToCompositorLink()
		{
			this.overlayToCompositorLink = new XVideoLink
			{
				Name = $"Display{this.PortIndex}.OverlayVideoLink",
				Source = this.overlayDrawing,
				Destination = this.compositor,
				DestinationPortIndex = OverlayCompositorIndex
			};

			this.overlayToCompositorLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.EnableTransparency | ModLinkVideoActiveParams.EnableZOrder;
			this.overlayToCompositorLink.Parameters.m_uiZOrder = OverlayCompositorZOrder;
			// The scale is in tenths of a percent: 500 gives 50 percent.
			this.overlayToCompositorLink.Parameters.m_uiTransparency = 500;     // 50% Transparency
		}

		/// <summary>
		/// Create the shared memory link of the video memory surface.
		/// </summary>
		private void CreateVirtualXScreenToCompositorLink()
		{
			this.virtualScreenToCompositorLink = new XVideoLink
			{
				Name = $"Display{this.PortIndex}.OSDToCompositorVideoLink",
				Source = virtualScreenSurface.Module,
				Destination = this.compositor,
				DestinationPortIndex = VirtualScreenCompositorIndex
			};

			// Compute scale
			Xmsl_Size osdActualSize = virtualScreenSurface.Size;
			Xmsl_Size backDropSize = this.backdropDrawing.Parameters.m_oFrameSize;
			Xmsl_Size backDropActualSize = this.backdropDrawing.Parameters.m_oFrameSize;
			if (this.orientation == Xmsl_Pivot.Portrait90 || this.orientation == Xmsl_Pivot.FlippedPortrait270)
			{
				osdActualSize.m_uiHeight = virtualScreenSurface.Size.m_uiWidth;
				osdActualSize.m_uiWidth = virtualScreenSurface.Size.m_uiHeight;
				backDropActualSize.m_uiHeight = backDropSize.m_uiWidth;
				backDropActualSize.m_uiWidth = backDropSize.m_uiHeight;
			}

			double scale = 1;
			// At 1920x1080 or more, the menu scales with the smaller ratio. Example: 3840x2160
			// gives a scale of 2.
			if (backDropSize.m_uiWidth >= 1920 && backDropSize.m_uiHeight >= 1080)
			{
				scale = Math.Min((double)backDropSize.m_uiWidth / 1920, (double)backDropSize.m_uiHeight / 1080);
			}
			else
			{
				// The OSD will be displayed at 5/18 as bigger than the net client as possible
				int logicalWorkstationHeight = (5 * (int)backDropSize.m_uiHeight) / 18;
				Xmsl_Size logicalWorkstationSize = new Xmsl_Size(0, (uint)logicalWorkstationHeight);

				Xmsl_Size actualWorkstationSize = logicalWorkstationSize;
				if (this.orientation == Xmsl_Pivot.Portrait90 || this.orientation == Xmsl_Pivot.FlippedPortrait270)
				{
					actualWorkstationSize.m_uiHeight = logicalWorkstationSize.m_uiWidth;
					actualWorkstationSize.m_uiWidth = logicalWorkstationSize.m_uiHeight;
				}

				uint totalWidth = osdActualSize.m_uiWidth + actualWorkstationSize.m_uiWidth;
				uint totalHeight = osdActualSize.m_uiHeight + actualWorkstationSize.m_uiHeight;

				// If the OSD won't be displayed at same size, shrink the OSD while keeping aspect ratio
				if ((backDropSize.m_uiWidth < totalWidth) || (backDropSize.m_uiHeight < totalHeight))
				{
					double xscale = (double)backDropSize.m_uiWidth / totalWidth;
					double yscale = (double)backDropSize.m_uiHeight / totalHeight;

					scale = Math.Min(xscale, yscale);
				}
			}

			// Set scaled & cropped dimensions
			this.virtualScreenToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect
			{
				m_oPos = new Xmsl_Pos
				{
					m_iX = (int)((backDropSize.m_uiWidth - (scale * osdActualSize.m_uiWidth)) / 2),
					m_iY = (int)((backDropSize.m_uiHeight - (scale * osdActualSize.m_uiHeight)) / 2)
				},
				m_oSize = new Xmsl_Size((uint)(osdActualSize.m_uiWidth * scale), (uint)(osdActualSize.m_uiHeight * scale))
			};

			// Resizing is enabled only when the scale is more than 1 percent away from 1. Small
			// differences are shown at native size.
			if (Math.Abs(scale - 1) > 0.01)
			{
				this.virtualScreenToCompositorLink.Parameters.m_eScaleType = Xmsl_ScaleType.Stretch;
				// Plain assignment rather than OR, because this is the first flag set on a freshly
				// built link.
				this.virtualScreenToCompositorLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.EnableResizing;
			}

			this.virtualScreenToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableMasterMode | ModLinkVideoActiveParams.EnableZOrder | ModLinkVideoActiveParams.EnableDisabling | ModLinkVideoActiveParams.EnableCropping;
			if (this.orientation != Xmsl_Pivot.RealLandscape)
			{
				this.virtualScreenToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnablePivoting;
				this.virtualScreenToCompositorLink.Parameters.m_ePivot = this.orientation;
				if (this.orientation == Xmsl_Pivot.Portrait90 || this.orientation == Xmsl_Pivot.FlippedPortrait270)
				{
					this.virtualScreenToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableFpsDivision;
					this.virtualScreenToCompositorLink.Parameters.m_uiFpsDivisor = 2;   // Pivotting require to divide by 2
				}
			}

			this.virtualScreenToCompositorLink.Parameters.m_uiZOrder = VirtualScreenCompositorZOrder;

			this.virtualScreenToCompositorLink.Transition.m_eStartVte = Xmsl_VideoTransitEffect.SlideLeftToRight | Xmsl_VideoTransitEffect.FadeIn;
			this.virtualScreenToCompositorLink.Transition.m_uiVteDurationMsec = 150;

			// The OSD frame rate is compared as a floating point value against the compositor frame rate,
			// an FPS divider is applied when the difference exceeds "normalMaxFpsDiffPpm".
			double osdFrameRate = 60.0f;
			// The menu runs at 60 fps. Example: with a 30 fps compositor the difference is 500000
			// ppm, above the 5000 ppm limit, so frames are halved.
			double pctFrameRateDifference = (Math.Abs((this.compositor?.Parameters.m_oFrameRate.AsDouble() ?? 0) - osdFrameRate)) / osdFrameRate;
			double frameRateDifferenceDiffPpm = (pctFrameRateDifference) * 1000000;
			if (frameRateDifferenceDiffPpm > this.normalMaxFpsDiffPpm)
			{
				this.virtualScreenToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableFpsDivision;
				this.virtualScreenToCompositorLink.Parameters.m_uiFpsDivisor = 2;   // Divide by 2 to match with current compositor settings
			}
		}

		/// <summary>
		/// Create the link between the compositor and the display output.
		/// </summary>
		private void CreateCompositorToDisplayLink()
		{
			this.compositorToDisplayLink = new XVideoLink
			{
				Name = $"Display{this.PortIndex}.CompositorToDisplayLink",
				Source = this.compositor,
				Destination = this.display,
				DestinationPortIndex = 0
			};

			this.compositorToDisplayLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.EnableDisabling | ModLinkVideoActiveParams.EnableSyncGroup;
			// Sync group ids 1 to 8 are handed out to network client groups, so the output link
			// uses 24 plus the port index to stay clear of them. The same id is passed to audio
			// playback so sound follows this output's timing.
			this.compositorToDisplayLink.Parameters.m_uiSyncGroupId = SyncGroupIdAudioOffset + (uint)this.PortIndex;
			// When sizes differ, the compositor frame is fitted into the display's effective frame
			// size.
			if (this.compositor.Parameters.m_oFrameSize != this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize)
			{
				this.compositorToDisplayLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableResizing | ModLinkVideoActiveParams.EnableCropping;
				this.compositorToDisplayLink.Parameters.m_eScaleType = Xmsl_ScaleType.Fit;
				this.compositorToDisplayLink.Parameters.m_oDstRect = new Xmsl_Rect()
				{
					m_oPos = new Xmsl_Pos()
					{
						m_iX = 0,
						m_iY = 0,
					},
					m_oSize = this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize
				};
			}
			else
			{
				this.compositorToDisplayLink.Parameters.m_uiActiveParams &= ~(ModLinkVideoActiveParams.EnableResizing | ModLinkVideoActiveParams.EnableCropping);
			}
		}

		/// <summary>
		/// Create the shared memory link dedicated to copy the network client surface to the display video memory
		/// </summary>
		/// <param name="netClient">Network client to connect</param>
		/// <param name="netClientFrameSize">The video signal frame size</param>
		/// <param name="netClientCompositorInputPortOffset">Related to the layout the client has been requested in (for instance: on layout CORNERS can be 0,1,2 or 3; on layout FULLSCREEN it is forced to 0)</param>
		/// <param name="netClientBoundaries">Tells where to position the video on the display</param>
		/// <param name="masterModeEnabled">Whether enabling master mode on the link</param>
		/// <param name="groupName">A unique identifier to associate link with the same latency group</param>
		/// <param name="synchronizeAudio">Whether enabling audio synchronization on the link</param>
		private XVideoLink CreateNetClientToCompositorLink(XNetClient netClient, ref Xmsl_Size netClientFrameSize, int netClientCompositorInputPortOffset, Rectangle netClientBoundaries, bool masterModeEnabled, string groupName, bool synchronizeAudio)
		{
			var link = new XVideoLink
			{
				Name = $"Display{this.PortIndex}-{netClientCompositorInputPortOffset}.NetClientToCompositorVideoLink",
				Source = netClient,
				Destination = this.compositor,
				DestinationPortIndex = NetClientCompositorIndexBase + (uint)netClientCompositorInputPortOffset
			};

			link.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.EnableZOrder | ModLinkVideoActiveParams.EnableDisabling;
			if (masterModeEnabled)
			{
				Log.Info($"Master mode enabled for {link.ExtendedName}");
				link.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableMasterMode;
			}

			link.Parameters.m_uiZOrder = this.currentNetClientCompositorZOrder;
			uint groupSyncId;
			if (syncGroupIdByTransmitterUuid.TryGetValue(groupName, out (uint, int) groupData))
			{
				groupSyncId = groupData.Item1;
				// The second tuple item counts the links sharing this transmitter's sync group.
				// Every increment here must be matched by exactly one ReleaseGroupId call, or the
				// id is never returned to the queue, or is returned while still in use.
				syncGroupIdByTransmitterUuid[groupName] = (groupSyncId, groupData.Item2 + 1);
			}
			else
			{
				// Throws if all eight group ids from the queue are already held by other
				// transmitters. Ids only return to the queue when the last link of a transmitter
				// is released.
				groupSyncId = (uint)availableGroupIdinLayout.Dequeue();
				syncGroupIdByTransmitterUuid[groupName] = (groupSyncId, 1);
			}

			link.Parameters.m_uiSyncGroupId = groupSyncId;
			Xmsl_Rect dstRect = Device.NativeConverters.ToNative(netClientBoundaries);

			if (netClientFrameSize == dstRect.m_oSize)
			{
				// Resizing is turned on only when the stream size differs from its destination
				// rectangle. Fit scaling keeps the aspect ratio.
				link.Parameters.m_uiActiveParams &= ~ModLinkVideoActiveParams.EnableResizing;
			}
			else
			{
				link.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableResizing;
				link.Parameters.m_eScaleType = Xmsl_ScaleType.Fit;
			}

			link.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableCropping;
			link.Parameters.m_oDstRect = dstRect;
			Log.Info($"Destination rectangle for {netClient.ExtendedName} h{netClient.Handle} is {link.Parameters.m_oDstRect}");

			if (synchronizeAudio)
			{
				link.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.EnableAudioResyncBuffer;
			}

			return link;
		}

		/// <summary>
		/// Notifies the the video model that a display connection has changed.
		/// Listener: VideoModel.OnDisplayExistenceChanged (async).
		/// </summary>
		private void SignalDisplayExistenceChangedEventOnThreadPool(ulong displayHandle, VideoParameters videoParameters)
		{
			DisplayExistenceEventArgs info = new DisplayExistenceEventArgs(this.PortIndex, displayHandle, videoParameters != null, videoParameters);
			// Raised on the thread pool so listeners cannot block activation or deactivation, and
			// may run after this method returns.
			ThreadPool.QueueUserWorkItem(obj => this.DisplayExistenceChanged?.Invoke(this, info));
		}

		/// <summary>
		/// Updates the backdrop color.
		/// </summary>
		private LowLevelReturnCode UpdateBackdropColor()
		{
			switch (this.backdropColor)
			{
				case BackdropColor.RxConnected:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorRxConnected);
				case BackdropColor.RxDisconnected:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorRxDisconnected);
				case BackdropColor.Debug1:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorDebug1);
				case BackdropColor.Debug2:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorDebug2);
				case BackdropColor.Debug3:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorDebug3);
				case BackdropColor.Uninitialized:
				default:
					return this.UpdateDrawingColor(this.backdropDrawing, ref backColorUninitialized);
			}
		}

		/// <summary>
		/// Updates the drawing color.
		/// </summary>
		private LowLevelReturnCode UpdateDrawingColor(XDrawing drawing, ref Xmsl_ArgbPixel backColor)
		{
			if (drawing == null || !drawing.Exists)
			{
				Log.Warn($"Display{this.PortIndex}: XDrawing module {drawing?.Name} is null or does not exists");
				return LowLevelReturnCode.ModuleNotPresent;
			}

			Xmsl_Rect rect = new Xmsl_Rect
			{
				m_oSize = drawing.Parameters.m_oFrameSize
			};

			LowLevelReturnCode returnCode = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref rect, ref backColor);
			Log.Debug($"Display{this.PortIndex}: Xmsl_DrawSolidRectangle in {drawing.Name} returned {returnCode}");
			if (returnCode != LowLevelReturnCode.Ok)
			{
				return returnCode;
			}

			returnCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
			Log.Debug($"Display{this.PortIndex}: Xmsl_FlushDrawing of {drawing.Name} returned {returnCode}");
			return returnCode;
		}

		private void SetDefaultCurrentNetClientCompositorZOrder()
		{
			// Network client links take the z-order just below the overlay's compositor index.
			// This value is an index, not one of the ZOrder constants.
			this.currentNetClientCompositorZOrder = OverlayCompositorIndex - 1;
		}

		private void ConformToStabilizeLatencyState()
		{
			if (!this.IsActivated)
			{
				return;
			}

			// The mode is read back from the display's active flags rather than from the cached
			// field, so the field and the hardware state are compared.
			int lastTimingResynchronizationMode = -1;
			string lastMessage = this.display.ExtendedParameters.m_oDisplayParamEx.m_oResyncDisplay.m_szMessage;
			bool isAnyStabilizationEnabled = this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(DisplayExActiveParams.ResynchronizeDisplay);
			lastTimingResynchronizationMode = isAnyStabilizationEnabled ? 1 : 0;
			bool hasStateChange = ((this.enableStabilizeLatency ? 1 : 0) != lastTimingResynchronizationMode);
			bool hasMessageChange = (lastMessage != this.stabilizeLatencyMessage);
			if (hasStateChange || hasMessageChange)
			{
				if (hasStateChange)
				{
					Log.Info($"Display{this.PortIndex}: Stabilized latency changed from is enabled = {isAnyStabilizationEnabled} to {this.enableStabilizeLatency}");
				}

				if (hasMessageChange)
				{
					Log.Info($"Display{this.PortIndex}: Stabilized latency changed from message = {lastMessage} to {this.stabilizeLatencyMessage}");
				}

				bool needToReconnectHdmi = false;
				// The display parameters can only be changed while the output link is down, so a
				// connected link is disconnected first and reconnected after.
				if (this.enableStabilizeLatency)
				{
					if (this.compositorToDisplayLink.IsConnected)
					{
						this.compositorToDisplayLink.Disconnect();
						needToReconnectHdmi = true;
					}

					this.display.ExtendedParameters.m_oDisplayParamEx.m_oResyncDisplay.m_szMessage = this.stabilizeLatencyMessage;
					this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams |= DisplayExActiveParams.ResynchronizeDisplay;
					this.display.SetExtendedParametersBeforeStart();
				}
				else if (isAnyStabilizationEnabled)
				{
					if (this.compositorToDisplayLink.IsConnected)
					{
						this.compositorToDisplayLink.Disconnect();
						needToReconnectHdmi = true;
					}

					this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams &= ~DisplayExActiveParams.ResynchronizeDisplay;
					this.display.SetExtendedParametersBeforeStart();
				}

				if (needToReconnectHdmi)
				{
					Log.Info($"Display{this.PortIndex}: Reconnecting compositor to apply change of stabilize latency");
					this.compositorToDisplayLink.Connect();
				}
			}
		}

		private void LanguageHelper_LanguageChanged(object sender, EventArgs e)
		{
			// A hidden message is a single space, so it stays hidden when the language changes.
			// Only a shown message is reloaded.
			if (!string.IsNullOrWhiteSpace(stabilizeLatencyMessage))
			{
				this.stabilizeLatencyMessage = ResynchronizationTitle;
				this.ConformToStabilizeLatencyState();
			}
		}


		private void ReleaseGroupId(string groupName)
		{
			if (syncGroupIdByTransmitterUuid.TryGetValue(groupName, out (uint, int) groupInformation))
			{
				// Decrements the link count of the group and returns the id to the free queue only
				// when the count reaches zero. An unknown name is ignored, so releasing twice for
				// one link can free an id still used by another link of the same transmitter.
				int remainingClient = groupInformation.Item2 - 1;
				if (remainingClient > 0)
				{
					syncGroupIdByTransmitterUuid[groupName] = (groupInformation.Item1, remainingClient);
				}
				else
				{
					syncGroupIdByTransmitterUuid.Remove(groupName);
					availableGroupIdinLayout.Enqueue((int)groupInformation.Item1);
				}
			}
		}

		private bool MatchWithDisplayFrameRate(double frameRate, bool stabilizeLatency)
		{
			uint maxFpsDiffPpm = stabilizeLatency ? this.stabilizedLatencyMaxFpsDiffPpm : this.normalMaxFpsDiffPpm;
			// Tolerance is relative to the display rate in parts per million. Example: 59.94 fps
			// against a 60 fps display gives |1 - 0.999| * 1e6 = 1000 ppm, which passes the
			// default 5000 ppm limit; 50 fps against 60 fps gives about 166667 ppm and fails.
			bool frameRateMismatch = !(Math.Abs((1 - (frameRate / this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate.AsDouble())) * 1e6) <= maxFpsDiffPpm);
			return !frameRateMismatch;
		}

		#endregion
	}
}
