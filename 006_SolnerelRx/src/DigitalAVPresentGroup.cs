/*
 * Drives one output port's video and audio presentation. A display module is fed by a compositor
 * whose numbered inputs carry a backdrop drawing, the network stream (net client), an overlay
 * drawing, the OSD window surface and two message drawings. ActivateInternal builds the modules
 * and their still-unconnected links, sized to the display's mode. ConnectInternal creates a net
 * client and compares its frame size and rate with the display; on a mismatch it rebuilds the
 * display chain through RecreateConnectingNetClientAndSurface, then waits for data and swaps the
 * backdrop for the stream. Disconnect, ProcessFailure and DeactivateInternal return to the
 * backdrop or tear everything down, updating the base class State.
 */
namespace Solnerel.Rx {
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using Solnerel.Device;
    using static Solnerel.Device.NativeMethods;
    using Solnerel.Device.XDirect;
    using Solnerel.Types;
    using log4net;
    using Mono.Unix;
    using Nito.AsyncEx;
    using System.Timers;

    /// <summary>
    /// Activation has to come first: ShowOSD, HideOSD, ConnectInternal and Disconnect dereference
    /// the drawings and links that ActivateInternal creates, and DeactivateInternal sets them back
    /// to null. PortIndex, Session, NetClient, State and NetClientStoreProducer come from
    /// AVPresentGroupBase. The fields holding the OSD link, the overlay link and the overlay
    /// drawing are read and replaced under their own locks.
    /// </summary>
    internal class DigitalAVPresentGroup
        : AVPresentGroupBase, IDisposable
    {
        #region Class Static Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(DigitalAVPresentGroup));

        /// <summary>
        /// Catalog.GetString runs once, during type initialization, so these texts keep the
        /// translation in effect when the class is first used. The three notification titles feed
        /// the bottom message drawing; ResynchronizationTitle becomes the display's resync message.
        /// </summary>
        private static readonly string ScalingTitle = Catalog.GetString("Scaling is in effect");

        private static readonly string GuestTitle = Catalog.GetString("Guest");

        private static readonly string GuestNoUsbTitle = Catalog.GetString("Guest without USB");

        private static readonly string ResynchronizationTitle = Catalog.GetString("Synchronization in progress");

        #endregion

        #region Class Static Fields - Definitions

        /// <summary>
        /// Divisor applied to the display height to get a message drawing's height. For a 1920x1080
        /// mode, Large (6) gives a 1920x180 drawing for the centre message and Small (12) gives
        /// 1920x90 for the bottom notification. The enum value is cast straight to uint, so each
        /// member's number is the divisor itself.
        /// </summary>
        private enum ScreenWidthFontRatio
        {
            XSmall = 18,
            Small = 12,
            Medium = 9,
            Large = 6,
            XLarge = 3
        }

        /// <summary>
        /// Compositor input port that each layer's link targets through DestinationPortIndex; the
        /// six layers use six distinct ports.
        /// </summary>
        private static readonly uint NetClientCompositorIndex = 0;

        private static readonly uint BackdropCompositorIndex = 1;

        private static readonly uint OverlayCompositorIndex = 2;

        private static readonly uint CenterMessageCompositorIndex = 3;

        private static readonly uint BottomMessageCompositorIndex = 4;

        private static readonly uint WindowOSDCompositorIndex = 5;

        /// <summary>
        /// Stacking rank written into each link's m_uiZOrder, from 0 for the backdrop up to 5 for
        /// the OSD window. Only the stream and the backdrop have a rank different from their port:
        /// the net client sits on port 0 with rank 1, and the backdrop on port 1 with rank 0.
        /// </summary>
        private static readonly uint NetClientCompositorZOrder = 1;

        private static readonly uint BackdropCompositorZOrder = 0;

        private static readonly uint OverlayCompositorZOrder = 2;

        private static readonly uint CenterMessageCompositorZOrder = 3;

        private static readonly uint BottomMessageCompositorZOrder = 4;

        private static readonly uint WindowOSDCompositorZOrder = 5;

        /// <summary>
        /// Copied field by field from Receiver.OsdBackgroundColor once, at type initialization, so
        /// later changes to that source are not seen here. It is the backdrop fill when activation
        /// carries ForceBackdropColor or when Disconnect gets forceOSDVisible.
        /// </summary>
        private static NativeMethods.Xmsl_ArgbPixel backColorOSDVisible = new NativeMethods.Xmsl_ArgbPixel {
            Alpha = Receiver.OsdBackgroundColor.Alpha,
            Red = Receiver.OsdBackgroundColor.Red,
            Green = Receiver.OsdBackgroundColor.Green,
            Blue = Receiver.OsdBackgroundColor.Blue
        };

        /// <summary>
        /// Opaque black backdrop fill used when no stream is shown: after activation without
        /// ForceBackdropColor, when the connection address is incomplete, after a processed
        /// failure, after Disconnect without forceOSDVisible, and when a rebuild restarts the
        /// backdrop.
        /// </summary>
        private static NativeMethods.Xmsl_ArgbPixel backColorNoInput = new NativeMethods.Xmsl_ArgbPixel {
            Alpha = 255,
            Red = 0,
            Green = 0,
            Blue = 0
        };

        /// <summary>
        /// Fill painted over the whole overlay drawing when it is created; the overlay link then
        /// blends it into the compositor at rank 2 with its transparency setting.
        /// </summary>
        private static NativeMethods.Xmsl_ArgbPixel overlayColor = new NativeMethods.Xmsl_ArgbPixel {
            Alpha = 255,
            Red = 0,
            Green = 0,
            Blue = 0
        };
        #endregion

        #region De/Activation Locking

        /// <summary>
        /// Guards windowOSDToCompositorLink. IsOSDVisible, ShowOSD, HideOSD, the connect path and
        /// the rebuild path read or replace that link inside this lock. No method here holds two of
        /// the three locks at once, so there is no lock order to keep.
        /// </summary>
        private readonly object osdLinkSyncLock = new object();

        /// <summary>
        /// Guards overlayToCompositorLink while it is created, connected, disconnected or disposed.
        /// </summary>
        private readonly object overlayLinkSyncLock = new object();

        /// <summary>
        /// Guards overlayDrawing around its creation, Start, Stop and disposal.
        /// </summary>
        private readonly object overlayDrawingSyncLock = new object();

        #endregion

        #region Property and Field Definitions

        /// <summary>
        /// Largest allowed frame-rate deviation in parts per million, computed as abs(1 - rateA /
        /// rateB) * 1e6. For example, a 59.94 Hz stream on a 60 Hz display gives a ratio of 0.999,
        /// which is 1000 ppm and within 5000. A 50 Hz stream on 60 Hz gives 0.8333, about 166667
        /// ppm, which counts as a mismatch.
        /// </summary>
        private readonly uint normalMaxFpsDiffPpm = 5000;
        /// <summary>
        /// Comes from the constructor's maxFpsDiffPpm and is applied only in
        /// RecreateConnectingNetClientAndSurface, and only for unicast connections on groups
        /// supporting stabilized latency. There, a deviation above it also counts as a mismatch, in
        /// addition to the normal 5000 ppm test.
        /// </summary>
        private readonly uint stabilizedLatencyMaxFpsDiffPpm;

        #region Colors for Message Drawing

        /// <summary>
        /// Opaque black fill laid under message text. It also covers the whole message drawing when
        /// the drawing is created and before every redraw.
        /// </summary>
        private NativeMethods.Xmsl_ArgbPixel messageBackColor = new NativeMethods.Xmsl_ArgbPixel {
            Alpha = 255,
            Red = 0,
            Green = 0,
            Blue = 0
        };

        /// <summary>
        /// Opaque white colour of both text lines drawn by UpdateMessageText.
        /// </summary>
        private NativeMethods.Xmsl_ArgbPixel messageTextColor = new NativeMethods.Xmsl_ArgbPixel {
            Alpha = 255,
            Red = 255,
            Green = 255,
            Blue = 255
        };

        #endregion

        /// <summary>
        /// Backdrop and overlay span the full display frame. The backdrop is started whenever no
        /// stream is shown and stopped once a stream plays; the overlay is started only together
        /// with the OSD.
        /// </summary>
        private XDrawing backdropDrawing;
        private XDrawing overlayDrawing;
        /// <summary>
        /// Message drawings are as wide as the display but only a fraction of its height. The
        /// centre one carries connection progress and Disconnect messages; the bottom one carries
        /// the guest and scaling notification.
        /// </summary>
        private XDrawing centerMessageDrawing;
        private XDrawing bottomMessageDrawing;

        /// <summary>
        /// Mixes all layers at the display's frame size and rate. It is destroyed and created again
        /// together with the display whenever the rebuild path runs.
        /// </summary>
        private XCompositor compositor;

        /// <summary>
        /// Created in ActivateInternal with a mode the display chooses itself, and in the rebuild
        /// with forced video parameters. Its EffectiveVideoParameters is the reference mode the
        /// stream is compared against.
        /// </summary>
        private XDisplay display;

        /// <summary>
        /// Links are created disconnected. Connecting or disconnecting one shows or hides its layer
        /// without destroying modules; the teardown code disposes links before the modules they
        /// join.
        /// </summary>
        private XVideoLink backdropToCompositorLink;
        private XVideoLink overlayToCompositorLink;
        private XVideoLink windowOSDToCompositorLink;
        private XVideoLink centerMessageToCompositorLink;
        private XVideoLink bottomMessageToCompositorLink;
        private XVideoLink compositorToDisplayLink;
        /// <summary>
        /// Created for each connection, after the net client exists. It is disposed on
        /// deactivation, cancellation and reported data-wait failure, and
        /// CreateNetClientToCompositorLink disposes any leftover one before making a new link.
        /// </summary>
        private XVideoLink netClientToCompositorLink;

        /// <summary>
        /// Supplied by the caller. StartWithRef is called wherever the OSD link is about to be
        /// connected; StopWithRef is called in HideOSD and in ConnectInternal's finally block when
        /// the connect closed the OSD.
        /// </summary>
        private IOsdSurfaceConsumer osdSurface;

        /// <summary>
        /// Invoked only in the rebuild path with the server address, the port and the cancel token.
        /// It returns a pair of a result and the transmitter's current VideoParameters.
        /// </summary>
        private TxVideoParamsDelegate transmitterVideoParamsRetriever;

        /// <summary>
        /// Exists only while a notification is set to hide itself. System.Timers.Timer raises
        /// Elapsed on a thread-pool thread and repeats by default, but the first Elapsed calls
        /// HideNotification, which disables and disposes it.
        /// </summary>
        private System.Timers.Timer notificationTimer;

        /// <summary>
        /// These controllers are acted on only when their Source equals this group's
        /// AudioOutputSource; otherwise this group leaves them alone.
        /// </summary>
        private AnalogAudioOutController headphoneController;
        private AnalogAudioOutController lineoutController;

        /// <summary>
        /// Current setting from the constructor or UpdateAVPresentGroup. It decides whether
        /// VerifyMonitorCompatibility asks the front end to validate a mode.
        /// </summary>
        private bool maximizeMonitorCompatibility;
        /// <summary>
        /// Value in force at the last rebuild, starting false. When it differs from
        /// maximizeMonitorCompatibility at connect time, ConnectInternal takes the rebuild path, so
        /// a group constructed with true rebuilds on its first connect.
        /// </summary>
        private bool wasMaximizeMonitorCompatibilitySet;

        /// <summary>
        /// Set by UpdateNotificationFlags on each successful connect and read by ShowNotification,
        /// including from ShowOSD.
        /// </summary>
        private DigitalAVPresentGroupNotification notificationFlags;

        #endregion
        #region Events

        /// <summary>
        /// Raised on a thread-pool thread with the display handle and effective parameters after a
        /// display is created, and with handle 0 and null parameters after it is destroyed.
        /// </summary>
        public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the collaborators and derives the audio source from the port; no device modules
        /// exist until ActivateInternal runs. Ports 0 to 3 map to VoutA to VoutD; any other index
        /// leaves AudioOutputSource as the base class set it.
        /// </summary>
        public DigitalAVPresentGroup(
            XSession session,
            INetClientStoreProducer netClientStoreProducer,
            IOsdSurfaceConsumer osdSurface,
            int portIndex,
            TxVideoParamsDelegate transmitterVideoParamsRetriever,
            bool maximizeMonitorCompatibility,
            AnalogAudioOutController headphoneController,
            AnalogAudioOutController lineoutController,
            string networkInterfaceId,
            uint maxFpsDiffPpm,
            bool supportsStabilizedLatency)
            : base(session, netClientStoreProducer, portIndex, networkInterfaceId, supportsStabilizedLatency)
        {
            this.transmitterVideoParamsRetriever = transmitterVideoParamsRetriever;
            this.maximizeMonitorCompatibility = maximizeMonitorCompatibility;
            this.headphoneController = headphoneController;
            this.lineoutController = lineoutController;
            this.stabilizedLatencyMaxFpsDiffPpm = maxFpsDiffPpm;

            this.osdSurface = osdSurface;
            switch (PortIndex) {
            case 0:
                this.AudioOutputSource = AudioOutputSource.VoutA;
                break;

            case 1:
                this.AudioOutputSource = AudioOutputSource.VoutB;
                break;

            case 2:
                this.AudioOutputSource = AudioOutputSource.VoutC;
                break;

            case 3:
                this.AudioOutputSource = AudioOutputSource.VoutD;
                break;
            }

            // Called after every field above is assigned.
            StartProcessRequestsThread();
        }

        #endregion
        #region Xmsl Module Object Properties

        /// <summary>
        /// Returns false when the link is null, which is the case before activation and after
        /// deactivation.
        /// </summary>
        public bool IsOSDVisible
        {
            get {
                lock (this.osdLinkSyncLock) {
                    return this.windowOSDToCompositorLink?.IsConnected ?? false;
                }
            }
        }

        /// <summary>
        /// Zero whenever no audio playback module exists, that is before activation and after
        /// deactivation.
        /// </summary>
        public ulong AudioPlaybackHandle
        {
            get {
                return this.AudioPlayback?.Handle ?? 0;
            }
        }

        protected XAudioPlayback AudioPlayback { get; set; }

        protected XAudioLink NetClientToAudioPlaybackLink { get; set; }

        #endregion

        //- Called to control independent control of the OSD layer. For now,  RX will figure this out on its own. If RX transmitted
        //- the OSD layer independently, we could forward this call to the appropriate MCU device.
        #region IAVPresentGroup

        public override void UpdateAVPresentGroup(RxSettings receiverSettings)
        {
            this.maximizeMonitorCompatibility = receiverSettings.MaximizeMonitorCompatibility;
        }

        /// <summary>
        /// Brings up the OSD window and the overlay behind it. The order is: start the OSD surface,
        /// start the overlay drawing, connect the OSD link, connect the overlay link, then redraw
        /// the bottom notification without a hide timer. The returned code reflects only the OSD
        /// link's Connect; the overlay link's result is not kept.
        /// </summary>
        public Result ShowOSD()
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(ShowOSD));
                sw.Start();
            }

            try {
                const string logSource = nameof(ShowOSD);

                // Fails without touching any module when the group is not activated, since the
                // links below would not exist.
                if (!this.State.IsActivated) {
                    var error = string.Format("Group {0} ShowOSD, DigitalAVPresentGroup not activated", PortIndex);
                    Log.DebugFormat(error);
                    return new Result(ResultValue.Failed, logSource, error);
                }

                // Returns InvalidRequest when the link was never created, and Failed with nothing
                // changed when the OSD is already shown. The lock is released afterwards, so
                // IsConnected is tested again before connecting.
                lock (this.osdLinkSyncLock) {
                    if(this.windowOSDToCompositorLink == null) {
                        return new Result(ResultValue.InvalidRequest, logSource, "OSD Compositor link not created");
                    }
                    else if(this.windowOSDToCompositorLink.IsConnected) {
                        return new Result(ResultValue.Failed, logSource);
                    }
                }

                LowLevelReturnCode returnCode = LowLevelReturnCode.Success;

                // Started before the link is connected, matching the order used in
                // ActivateInternal and Disconnect.
                osdSurface.StartWithRef();

                lock (this.overlayDrawingSyncLock) {
                    if (!this.overlayDrawing.IsStarted) {
                        this.overlayDrawing.Start();
                    }
                }

                lock(this.osdLinkSyncLock) {
                    if(!this.windowOSDToCompositorLink.IsConnected) {
                        returnCode = this.windowOSDToCompositorLink.Connect();
                    }
                }

                lock(this.overlayLinkSyncLock) {
                    if(!this.overlayToCompositorLink.IsConnected) {
                        this.overlayToCompositorLink.Connect();
                    }
                }

                // Shows the flags from the last connect. A notification already running with a
                // timer is replaced by one that stays until HideNotification.
                ShowNotification();

                return new LowLevelResult(returnCode, logSource);
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(ShowOSD), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Mirrors ShowOSD in reverse: disconnect the OSD link, disconnect the overlay link, hide
        /// the notification, stop the OSD surface, stop the overlay drawing. It returns Failed with
        /// no change when the OSD is not shown.
        /// </summary>
        public Result HideOSD()
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(HideOSD));
                sw.Start();
            }

            try {
                const string logSource = nameof(HideOSD);

                if (!this.State.IsActivated) {
                    var error = string.Format("Group {0} HideOSD, DigitalAVPresentGroup not activated", PortIndex);
                    Log.DebugFormat(error);
                    return new Result(ResultValue.Failed, logSource, error);
                }

                lock (this.osdLinkSyncLock) {
                    if(this.windowOSDToCompositorLink == null) {
                        return new Result(ResultValue.InvalidRequest, logSource, "Compositor link not created");
                    }
                    else if(!this.windowOSDToCompositorLink.IsConnected) {
                        return new Result(ResultValue.Failed, logSource);
                    }
                }

                LowLevelReturnCode returnCode = LowLevelReturnCode.Success;

                lock(this.osdLinkSyncLock) {
                    if(this.windowOSDToCompositorLink.IsConnected) {
                        returnCode = this.windowOSDToCompositorLink.Disconnect();
                    }
                }

                // When the overlay was connected, its Disconnect result replaces the OSD link's
                // result in returnCode.
                lock(this.overlayLinkSyncLock) {
                    if(this.overlayToCompositorLink.IsConnected) {
                        returnCode = this.overlayToCompositorLink.Disconnect();
                    }
                }

                HideNotification();
                osdSurface.StopWithRef();

                lock(this.overlayDrawingSyncLock) {
                    if(this.overlayDrawing.IsStarted) {
                        this.overlayDrawing.Stop();
                    }
                }

                return new LowLevelResult(returnCode, logSource);
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(HideOSD), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Attaches any analog output controller now pointing at this group's audio source to the
        /// current net client. It does nothing unless the group is both activated and connected.
        /// </summary>
        public override void UpdateAnalogAudioSource()
        {
            if (State.IsActivatedAndConnected) {
                if (this.headphoneController?.Source == this.AudioOutputSource) {
                    this.headphoneController.CreateLink(NetClient);
                    this.headphoneController.ConnectLink();
                    Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                }

                if (this.lineoutController?.Source == this.AudioOutputSource) {
                    this.lineoutController.CreateLink(NetClient);
                    this.lineoutController.ConnectLink();
                    Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                }
            }
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the whole layer chain at the display's own mode. The order is: display, then the
        /// drawings and compositor at its size and rate, then audio playback, then every link. Only
        /// backdrop, compositor-to-display and, on request, OSD are connected. If the display
        /// cannot be created it returns without building anything and leaves State unchanged.
        /// </summary>
        protected override void ActivateInternal(AVPresentGroupActivationOption activationOption)
        {
            const string logSource = nameof(ActivateInternal);
            Stopwatch sw = null;

            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(ActivateInternal));
                sw.Start();
            }

            try {
                Log.InfoFormat("Group {0}: Activating AVPresent Group...", PortIndex);

                NativeMethods.Xmsl_VideoParameters videoParams = new NativeMethods.Xmsl_VideoParameters();

                if (this.CreateDisplay(false, ref videoParams) != LowLevelReturnCode.Success) {
                    return;
                }

                // Announced before any layer exists; listeners receive the display handle and the
                // mode it settled on.
                SignalDisplayExistenceChangedEventOnThreadPool(this.display.Handle, this.display.EffectiveVideoParameters.ToManaged());

                // Every drawing and the compositor take this size, and the compositor also takes
                // this rate, so all layers match the display pixel for pixel.
                NativeMethods.Xmsl_Size drawingSize = this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize;
                NativeMethods.Xmsl_FrameRate drawingFrameRate = this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate;

                Log.DebugFormat("{0}: XDisplay created with frame size = {1}, frame rate = {2}", logSource, drawingSize, drawingFrameRate);

                // Backdrop comes first: CreateWindowOSDToCompositorLink reads backdropDrawing's
                // frame size to centre the OSD. Message drawings get fractions of the height,
                // Large for the centre and Small for the bottom.
                CreateAndPrepareBackdropDrawing(ref drawingSize);
                CreateAndPrepareOverlayDrawing(ref drawingSize);
                CreateAndPrepareMessageDrawing(ref this.centerMessageDrawing, ScreenWidthFontRatio.Large, ref drawingSize);
                CreateAndPrepareMessageDrawing(ref this.bottomMessageDrawing, ScreenWidthFontRatio.Small, ref drawingSize);
                CreateAndPrepareCompositor(ref drawingSize, ref drawingFrameRate);
                CreateAudioPlayback();

                // Links are created after both of their end modules exist, because each link
                // captures its Source and Destination when built.
                CreateBackdropToCompositorLink();
                CreateOverlayToCompositorLink();
                CreateWindowOSDToCompositorLink();
                CreateMessageToCompositorLink(ref this.centerMessageToCompositorLink, this.centerMessageDrawing, CenterMessageCompositorIndex, CenterMessageCompositorZOrder);
                CreateCompositorToDisplayLink();
                CreateMessageToCompositorLink(ref this.bottomMessageToCompositorLink, this.bottomMessageDrawing, BottomMessageCompositorIndex, BottomMessageCompositorZOrder);

                if (!this.backdropDrawing.IsStarted) {
                    this.backdropDrawing.Start();
                }

                // OSDVisible decides whether the OSD surface is started and its link connected.
                // ForceBackdropColor picks the OSD background colour over the black no-input fill.
                var showOSD = activationOption.HasFlag(AVPresentGroupActivationOption.OSDVisible);
                var forceColor = activationOption.HasFlag(AVPresentGroupActivationOption.ForceBackdropColor);

                if (forceColor) {
                    this.UpdateBackdropColor(ref backColorOSDVisible);
                }
                else {
                    this.UpdateBackdropColor(ref backColorNoInput);
                }

                if (showOSD) {
                    this.osdSurface.StartWithRef();
                }

                if (!this.backdropToCompositorLink.IsConnected) {
                    this.backdropToCompositorLink.Connect();
                }

                if (showOSD) {
                    lock(this.osdLinkSyncLock) {
                        if(!this.windowOSDToCompositorLink.IsConnected) {
                            this.windowOSDToCompositorLink.Connect();
                        }
                    }
                }

                if (!this.compositorToDisplayLink.IsConnected) {
                    this.compositorToDisplayLink.Connect();
                }

                var msg = string.Format("Group {0}: Initialized A/V subsystem - now in backdrop with OSD shown = {1} and default backdrop color = {2}", PortIndex, showOSD, forceColor);

                Log.Info(msg);

                // Group becomes Activated and Disconnected; ConnectInternal later moves the
                // connection state.
                this.State = new AVPresentGroupState(AVPresentGroupActivationState.Activated, AVPresentGroupConnectionState.Disconnected);
                Log.InfoFormat("Group {0}: AVPresent Group activated", PortIndex);
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(ActivateInternal), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Tears down in dependency order: the stream link and net client first, then the other
        /// links, the audio links of matching controllers, the drawings, the compositor, the
        /// display and audio playback. Each field is set to null so that null checks elsewhere see
        /// the group as empty. Listeners then get a display-gone event, and State returns to
        /// Preactivated.
        /// </summary>
        protected override void DeactivateInternal()
        {
            const string logSource = nameof(DeactivateInternal);
            Stopwatch sw = null;

            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(DeactivateInternal));
                sw.Start();
            }

            try {
                Log.InfoFormat("Group {0}: Deactivating AVPresent Group", PortIndex);

                // The link is disposed before its source net client is destroyed.
                if (this.netClientToCompositorLink != null) {
                    this.netClientToCompositorLink.Dispose();
                }
                this.netClientToCompositorLink = null;

                if (NetClient != null) {
                    NetClientStoreProducer.Destroy(NetClient);
                    NetClient = null;
                }

                if (this.backdropToCompositorLink != null) {
                    this.backdropToCompositorLink.Dispose();
                }
                this.backdropToCompositorLink = null;

                lock(this.overlayLinkSyncLock) {
                    if (this.overlayToCompositorLink != null) {
                        this.overlayToCompositorLink.Dispose();
                    }
                    this.overlayToCompositorLink = null;
                }

                lock(this.osdLinkSyncLock) {
                    if (this.windowOSDToCompositorLink != null) {
                        this.windowOSDToCompositorLink.Dispose();
                    }
                    this.windowOSDToCompositorLink = null;
                }

                if (this.centerMessageToCompositorLink != null) {
                    this.centerMessageToCompositorLink.Dispose();
                }
                this.centerMessageToCompositorLink = null;

                if (this.bottomMessageToCompositorLink != null) {
                    this.bottomMessageToCompositorLink.Dispose();
                }
                this.bottomMessageToCompositorLink = null;

                if (this.compositorToDisplayLink != null) {
                    this.compositorToDisplayLink.Dispose();
                }
                this.compositorToDisplayLink = null;

                if (this.NetClientToAudioPlaybackLink != null) {
                    this.NetClientToAudioPlaybackLink.Dispose();
                }
                this.NetClientToAudioPlaybackLink = null;

                // Controller links are destroyed only when the controller is routed to this
                // group's source.
                if (this.headphoneController?.Source == this.AudioOutputSource) {
                    this.headphoneController?.DisconnectLink(isDestroy: true);
                }

                if (this.lineoutController?.Source == this.AudioOutputSource) {
                    this.lineoutController?.DisconnectLink(isDestroy: true);
                }

                if (this.backdropDrawing != null) {
                    this.backdropDrawing.Dispose();
                }
                this.backdropDrawing = null;

                lock(this.overlayDrawingSyncLock) {
                    if (this.overlayDrawing != null) {
                        this.overlayDrawing.Dispose();
                    }
                    this.overlayDrawing = null;
                }

                if (this.centerMessageDrawing != null) {
                    this.centerMessageDrawing.Dispose();
                }
                this.centerMessageDrawing = null;

                if (this.bottomMessageDrawing != null) {
                    this.bottomMessageDrawing.Dispose();
                }
                this.bottomMessageDrawing = null;

                if (this.compositor != null) {
                    this.compositor.Dispose();
                }
                this.compositor = null;

                if (this.display != null) {
                    this.display.Dispose();
                }
                this.display = null;

                if (this.AudioPlayback != null) {
                    this.AudioPlayback.Dispose();
                }
                this.AudioPlayback = null;

                SignalDisplayExistenceChangedEventOnThreadPool(0, null);

                Log.InfoFormat("Group {0}: AVPresent Group Deactivated", PortIndex);

                State = new AVPresentGroupState(AVPresentGroupActivationState.Preactivated, AVPresentGroupConnectionState.Disconnected);
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(DeactivateInternal), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        #endregion
        #region Specialize AVPresentGroupBase Connection Functionality

        /// <summary>
        /// Runs the connect sequence. It closes the OSD if asked, shows a connecting message and
        /// creates the net client. It then checks the stream against the display and either starts
        /// the client or rebuilds the chain, waits for data, connects the stream layer and hides
        /// the message and backdrop. The finally block always hides the centre message and derives
        /// the connection state from whether the net client ended up started. Cancellation is
        /// rethrown after the stream link is disposed.
        /// </summary>
        protected override void ConnectInternal(ConnectionParameters connectionParameters, bool closeOSD, ConnectionMethod connectionMethod, CancellationToken cancelToken)
        {
            const string logSource = nameof(ConnectInternal);
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), logSource);
                sw.Start();
            }

            // Set only when closeOSD actually disconnected a connected OSD link. The finally block
            // then also stops the OSD surface and the overlay drawing.
            var hasLinkFailureOccurred = false;

            try {
                // Throws, but the finally block still runs and recomputes the connection state.
                if (connectionParameters == null) {
                    Log.ErrorFormat("Group {0} {1}, null {2}", PortIndex, logSource, nameof(connectionParameters));
                    throw new ArgumentNullException(nameof(connectionParameters));
                }

                // A non-null NetClient means a connection is already in place, so a second connect
                // leaves everything as it is.
                if (NetClient != null) {
                    Log.InfoFormat("Group {0}: Already connected", PortIndex);
                    return;
                }

                // Used only for the log line. Url is preferred, then StreamAddress; for example,
                // an empty Url with a set StreamAddress logs the stream address.
                var connectionInfo = !string.IsNullOrEmpty(connectionParameters.Url)
                    ? connectionParameters.Url
                    : !string.IsNullOrEmpty(connectionParameters.StreamAddress)
                        ? connectionParameters.StreamAddress
                        : "no address";

                Log.Info($"Group {PortIndex}: Connecting to [stream content] at {connectionInfo}");

                var handlingResult = LowLevelReturnCode.Success;

                // Checked before any layer is changed, so an early cancel leaves the screen
                // untouched.
                cancelToken.ThrowIfCancellationRequested();

                // Only the OSD link's disconnect sets the failure flag; the overlay link is
                // disconnected silently.
                if(closeOSD) {
                    lock(this.osdLinkSyncLock) {
                        if(this.windowOSDToCompositorLink.IsConnected) {
                            handlingResult = this.windowOSDToCompositorLink.Disconnect();
                            hasLinkFailureOccurred = true;
                        }
                    }

                    lock(this.overlayLinkSyncLock) {
                        if(this.overlayToCompositorLink.IsConnected) {
                            this.overlayToCompositorLink.Disconnect();
                        }
                    }
                }

                // Both Url and StreamAddress must be present to continue. If either is empty, the
                // black backdrop is shown and the method returns with NetClient null, so the
                // finally block reports Disconnected.
                if (string.IsNullOrEmpty(connectionParameters.Url) || string.IsNullOrEmpty(connectionParameters.StreamAddress)) {
                    Log.InfoFormat("Group {0}: Stream at {1} with URL = {2} not available.", PortIndex, connectionParameters.StreamAddress, connectionParameters.Url);

                    if(!this.backdropDrawing.IsStarted) {
                        this.backdropDrawing.Start();
                    }

                    this.UpdateBackdropColor(ref backColorNoInput);

                    return;
                }

                Log.InfoFormat("Group {0}: Tx input information video parameters = {1}", PortIndex, connectionParameters.VideoParameters?.ToString());

                //- connect to message layer
                string friendlyName = connectionParameters.FriendlyName;
                string connectionMessage = Receiver.ConnectionMessageExtension.GetMessage(ConnectionMessage.Connecting);
                string sourceName = !string.IsNullOrWhiteSpace(friendlyName)
                    ? friendlyName
                    : connectionParameters.Url;
                string message = connectionMessage + sourceName;
                Log.Debug("Message to display " + message);

                // The centre layer is detached and stopped before redrawing, then started and
                // reconnected so the new text appears in one step.
                if (this.centerMessageToCompositorLink?.IsConnected ?? false) {
                    this.centerMessageToCompositorLink.Disconnect();
                }

                if (this.centerMessageDrawing?.IsStarted ?? false) {
                    this.centerMessageDrawing.Stop();
                }

                this.UpdateMessageText(this.centerMessageDrawing, this.centerMessageToCompositorLink, connectionMessage, sourceName, Alignment.MiddleCenter);

                if (!this.centerMessageDrawing.IsStarted) {
                    handlingResult = this.centerMessageDrawing.Start();
                }
                if (!this.centerMessageToCompositorLink.IsConnected) {
                    handlingResult = this.centerMessageToCompositorLink.Connect();
                }

                // create net client, wait for handshake and determine video differences
                try {
                    // Blocks, retrying creation until it succeeds, a failure is reported for the
                    // module, or the token is cancelled.
                    NetClient = CreateNetClient(connectionParameters, cancelToken);
                }
                catch (OperationCanceledException) {
                    Log.DebugFormat("Group{0}: {2} at {1} canceled", PortIndex, connectionParameters.Url, nameof(CreateNetClient));
                    throw;
                }

                // A client that does not exist ends the attempt with NetClient null. The
                // connecting message is then removed in the finally block and the state becomes
                // Disconnected.
                if (!(NetClient?.Exists ?? false)) {
                    NetClient = null;
                    return;
                }

                // setup the net client to compositor link
                CreateNetClientToCompositorLink();

                //- indicate which info we are interested in
                var netClientContentInfo = new NativeMethods.Xmsl_VideoContentInfo {
                    m_uiActiveParams = NativeMethods.VideoContentInfoActiveParams.PictureCoding | NativeMethods.VideoContentInfoActiveParams.IsSoft10bit | NativeMethods.VideoContentInfoActiveParams.IsSoft8bit | NativeMethods.VideoContentInfoActiveParams.Is16bitTransport | NativeMethods.VideoContentInfoActiveParams.ExternalSdi
                };

                // Queries the stream's video and audio content descriptors. The m_uiActiveParams
                // masks select which fields the query fills; hasAVStreamInfo is true only when the
                // call succeeds.
                Debug.WriteLine("Detect if there is audio");
                var netClientAudioContentInfo = new NativeMethods.Xmsl_AudioContentInfo {
                    m_uiActiveParams = NativeMethods.AudioContentInfoActiveParams.ClockSource | NativeMethods.AudioContentInfoActiveParams.ClockSync | NativeMethods.AudioContentInfoActiveParams.IsPresent |  NativeMethods.AudioContentInfoActiveParams.IsLosslessPcm,
                };
                var hasAVStreamInfo = Solnerel.Device.NativeMethods.Xmsl_GetNetClientContentInfo(NetClient.Handle, ref netClientContentInfo,
                    ref netClientAudioContentInfo) == LowLevelReturnCode.Success;

                // Audio is wired only when the stream reports audio present: first to this group's
                // playback module, then to each analog controller routed to this group.
                if (hasAVStreamInfo && netClientAudioContentInfo.m_bAudioPresent) {
                    CreateNetClientToAudioPlaybackLink();
                    handlingResult = this.NetClientToAudioPlaybackLink.Connect();
                    Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);

                    if (this.headphoneController?.Source == this.AudioOutputSource) {
                        this.headphoneController.CreateLink(NetClient);
                        handlingResult = this.headphoneController.ConnectLink();
                        Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                    }

                    if (this.lineoutController?.Source == this.AudioOutputSource) {
                        this.lineoutController.CreateLink(NetClient);
                        handlingResult = this.lineoutController.ConnectLink();
                        Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                    }
                }

                // get the new frame mode from the net client received from the server and determine if there is a video mismatch

                //- set current tx video settings
                var txVideoSettings = connectionParameters.VideoParameters;
                var txVideoMode = txVideoSettings?.Mode;
                Log.DebugFormat("{0}: Tx mode on port {1}: {2}", logSource, PortIndex, txVideoMode == null ? "none" : txVideoMode.ToString());

                //- current rx video settings
                var rxDisplayMode = display.EffectiveVideoParameters.m_oMode.ToManaged();
                // The display's current mode is the reference; the stream's own frame info comes
                // from Xmsl_GetVideoFrameInfo just below.
                Log.DebugFormat("{0}: Rx display mode on port {1}: {2}", logSource, PortIndex, rxDisplayMode);

                //- detect the video mode mismatch
                var netClientFrameSize = new NativeMethods.Xmsl_Size();
                NativeMethods.Xmsl_FrameRate netClientFrameRate = new NativeMethods.Xmsl_FrameRate();
                var netClientPixelFormat = NativeMethods.Xmsl_PixelFormat.Unknown;
                handlingResult = NativeMethods.Xmsl_GetVideoFrameInfo(NetClient.Handle, ref netClientFrameSize, ref netClientFrameRate, ref netClientPixelFormat);
                // check tx frame size vs net client frame size
                var frameSizeMismatch = netClientFrameSize.ToManaged() != rxDisplayMode.FrameSize;

                // check frame rate
                var maxFpsDiffPpm = this.normalMaxFpsDiffPpm;
                // The ratio is stream rate over display rate. For example, a 30 Hz stream on a 60
                // Hz display gives 0.5, which is 500000 ppm and exceeds the 5000 ppm limit.
                double displayFramePeriodsPerNetClientFramePeriod = (netClientFrameRate.ToManaged().AsDouble()) / (rxDisplayMode.FrameRate.AsDouble());
                var exceedsNormalFpsCriterion = Math.Abs((1d - displayFramePeriodsPerNetClientFramePeriod) * 1000000) > maxFpsDiffPpm;
                // True for every unicast connection on a group that supports stabilized latency,
                // whatever the measured rates. Such connections therefore always take the rebuild
                // path.
                var mayExceedStabilizedLatencyFpsCriterion = connectionMethod == global::Solnerel.Types.ConnectionMethod.Unicast && this.SupportsStabilizedLatency;

                if (frameSizeMismatch) {
                    //- at this point we should use the new video mode in the display, but we need to use the mode from the transmitter
                    Log.Info(string.Format("Video frame size mismatch between display {0} and net client {1}", rxDisplayMode.FrameSize, netClientFrameSize));
                }

                if (exceedsNormalFpsCriterion) {
                    //- there is a difference between our output frame rate and the frame rate we're receiving okay, this is all right
                    Log.Info(string.Format("Video frame rate mismatch between display {0} and net client {1}", rxDisplayMode.FrameRate, netClientFrameRate));
                }

                if (mayExceedStabilizedLatencyFpsCriterion) {
                    Log.Info("Stabilize latency is enabled");
                }

                if (maximizeMonitorCompatibility != this.wasMaximizeMonitorCompatibilitySet) {
                    //- Receiver is configured to toggle monitor compatibility while receiving, recreate everything
                    Log.Info(string.Format("Change in maximize monitor compatibility from {0} to {1}",this.wasMaximizeMonitorCompatibilitySet, this.maximizeMonitorCompatibility));
                }

                // Fast path: size, rate and compatibility setting all match and the connection is
                // not a stabilized-latency unicast, so the existing chain is kept and the client
                // is only started.
                if (!(frameSizeMismatch || exceedsNormalFpsCriterion || mayExceedStabilizedLatencyFpsCriterion || maximizeMonitorCompatibility != wasMaximizeMonitorCompatibilitySet)) {
                    // no mismatch, just start the net client module
                    // everything is already in place, net client was valid and parameters match
                    if (!NetClient.IsStarted) {
                        handlingResult = NetClient.Start();
                    }
                }
                else {
                    // some kind of mismatch, recreate stuff
                    if (this.NetClientToAudioPlaybackLink?.IsConnected ?? false) {
                        // The audio link still points at the net client that the rebuild is about
                        // to destroy.
                        this.NetClientToAudioPlaybackLink.Disconnect();
                    }

                    // perform clean up and do the necessary recreation
                    try {
                        // Recorded before the rebuild, so the next connect sees the new setting as
                        // already applied even if this rebuild is cancelled.
                        wasMaximizeMonitorCompatibilitySet = maximizeMonitorCompatibility;
                        RecreateConnectingNetClientAndSurface(connectionParameters, connectionMethod, cancelToken);
                    }
                    catch (OperationCanceledException) {
                        // The stream link may still reference a destroyed client or compositor, so
                        // it is disposed before the cancellation propagates.
                        Log.DebugFormat("Group{0}: {2} at {1} canceled", PortIndex, connectionParameters.ServerAddress, nameof(RecreateConnectingNetClientAndSurface));
                        if (netClientToCompositorLink != null)
                            netClientToCompositorLink.Dispose();
                        netClientToCompositorLink = null;
                        throw;
                    }

                    if (!(NetClient?.Exists ?? false)) {
                        NetClient = null;
                        return;
                    }

                    // The rebuild replaced the net client, so the playback link is created again.
                    // Each matching controller's old link is destroyed and rebuilt against the new
                    // client.
                    if (hasAVStreamInfo && netClientAudioContentInfo.m_bAudioPresent) {
                        CreateNetClientToAudioPlaybackLink();
                        if (!this.NetClientToAudioPlaybackLink.IsConnected) {
                            handlingResult = this.NetClientToAudioPlaybackLink.Connect();
                            Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                        }

                        if (this.headphoneController?.Source == this.AudioOutputSource) {
                            this.headphoneController.DisconnectLink(isDestroy: true);
                            this.headphoneController.CreateLink(NetClient);
                            handlingResult = this.headphoneController.ConnectLink();
                            Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                        }

                        if (this.lineoutController?.Source == this.AudioOutputSource) {
                            this.lineoutController.DisconnectLink(isDestroy: true);
                            this.lineoutController.CreateLink(NetClient);
                            handlingResult = this.lineoutController.ConnectLink();
                            Log.DebugFormat("{0}: Connected audio playback to NetClient: Group {1}", "ConnectInternal", this.PortIndex);
                        }
                    }

                    if (!NetClient.IsStarted) {
                        // start it after reecreation of net client and surfaces
                        handlingResult = NetClient.Start();
                        Log.DebugFormat("Group{0}: netClient.Start after recreation of net client and surfaces returned " + handlingResult, PortIndex);
                    }
                }

                try {
                    // Polls for stream data every 25 ms. Each pass first checks the priority queue
                    // for a failure reported on this client, and a reported failure ends the wait
                    // with the stream link disposed. A cancel during the wait throws after the
                    // same disposal.
                    var wasCanceled = false;
                    // wait for data
                    while (!wasCanceled && !NetClient.CheckForData()) {
                        wasCanceled = CheckForFailureInPriorityQueue(NetClient.Handle, NetClient.Parameters.m_szUrl);
                        if (!wasCanceled) {
                            // wait and break a little quicker than the normal 100ms sleep
                            if (cancelToken.WaitHandle.WaitOne(25))
                                cancelToken.ThrowIfCancellationRequested();
                        }
                    }

                    if (wasCanceled) {
                        if (netClientToCompositorLink != null)
                            netClientToCompositorLink.Dispose();
                        netClientToCompositorLink = null;
                        return;
                    }
                }
                catch (OperationCanceledException) {
                    Log.DebugFormat("Group{0}: WaitForData at {1} canceled", PortIndex, connectionParameters.ServerAddress);
                    if (netClientToCompositorLink != null)
                        netClientToCompositorLink.Dispose();
                    netClientToCompositorLink = null;
                    throw;
                }

                // Runs only when the stream carries audio, in addition to the clock
                // synchronization done inside CreateNetClient; its result is only logged.
                var serverHost = connectionParameters.ServerAddress;
                if (hasAVStreamInfo && netClientAudioContentInfo.m_bAudioPresent) {
                    var ret = Solnerel.Device.NativeMethods.Xmsl_SyncDeviceClockClient(
                        this.Session.Handle,
                        (uint)this.PortIndex,
                        0,
                        serverHost,
                        0);
                    if (ret == Types.LowLevelReturnCode.Success) {
                        Log.DebugFormat("Group{0}: Synchronized device clock client with transmitter at {1} ", PortIndex, serverHost);
                    }
                    else {
                        Log.DebugFormat("Group{0}: Failed to synchronize device clock client with transmitter at {1} ", PortIndex, serverHost);
                    }
                }

                //- make input connections
                var wasOSDConnectedDuringInputSwitch = false;
                // Sampled before the stream layer is connected. When the OSD stayed open, the
                // overlay that belongs with it is restarted below.
                lock(this.osdLinkSyncLock) {
                    wasOSDConnectedDuringInputSwitch = this.windowOSDToCompositorLink.IsConnected;
                }

                // The stream layer is connected only after data arrived.
                if (!this.netClientToCompositorLink.IsConnected) {
                    handlingResult = this.netClientToCompositorLink.Connect();
                }

                if(wasOSDConnectedDuringInputSwitch) {
                    lock(this.overlayDrawingSyncLock) {
                        if(!this.overlayDrawing.IsStarted) {
                            this.overlayDrawing.Start();
                        }
                    }

                    lock(this.overlayLinkSyncLock) {
                        if(!this.overlayToCompositorLink.IsConnected) {
                            this.overlayToCompositorLink.Connect();
                        }
                    }
                }

                // possibly adjust the video mode in the client
                if (handlingResult == LowLevelReturnCode.Success) {
                    // update the net client frame information, it may have changed, when we recreated the display
                    NativeMethods.Xmsl_GetVideoFrameInfo(NetClient.Handle, ref netClientFrameSize, ref netClientFrameRate, ref netClientPixelFormat);
                }

                // Each value is numerator over denominator, or 0 when the denominator is 0; for
                // example 60000/1001 gives 59.940. They appear only in the log line written when
                // the monitor check fails.
                var displayMode = display.EffectiveVideoParameters.m_oMode;
                var displayRefreshPeriod = displayMode.m_oFrameRate.m_uiDenominator != 0 ? (double)displayMode.m_oFrameRate.m_uiNumerator / (double)displayMode.m_oFrameRate.m_uiDenominator : 0d;
                var streamRefreshPeriod = netClientFrameRate.m_uiDenominator != 0 ? (double)netClientFrameRate.m_uiNumerator / (double)netClientFrameRate.m_uiDenominator : 0d;

                // True when the transmitter's parameters are null, or when compatibility
                // maximization is on and the front end rejects the mode. It becomes the scaling
                // notification flag and blocks enabling display resync.
                var lastConnectionMessageWasShowMonitorProblemMessage = !this.VerifyMonitorCompatibility(connectionParameters.VideoParameters);

                // Once the stream layer is live, the connecting message and the backdrop layer are
                // removed.
                if (this.centerMessageToCompositorLink.IsConnected) {
                    //- disconnect message
                    handlingResult = this.centerMessageToCompositorLink.Disconnect();
                }

                if(this.backdropToCompositorLink.IsConnected) {
                    //- disconnect backdrop
                    handlingResult = this.backdropToCompositorLink.Disconnect();
                }

                // Display resync is turned on for stabilized-latency unicast when the monitor
                // check passed and the flag is not yet set. Otherwise an existing flag is cleared.
                // Either change disconnects the compositor link around
                // SetExtendedParametersBeforeStart and reconnects it afterwards; when resync is
                // wanted and already set, nothing changes.
                if (SupportsStabilizedLatency) {
                    if (mayExceedStabilizedLatencyFpsCriterion && !lastConnectionMessageWasShowMonitorProblemMessage && !display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(NativeMethods.DisplayExActiveParams.ResyncDisplay)) {
                        if (compositorToDisplayLink.IsConnected) {
                            compositorToDisplayLink.Disconnect();
                        }

                        display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams |= NativeMethods.DisplayExActiveParams.ResyncDisplay;
                        display.ExtendedParameters.m_oDisplayParamEx.m_oResyncDisplay.m_szMessage = ResynchronizationTitle;
                        display.SetExtendedParametersBeforeStart();

                        compositorToDisplayLink.Connect();
                    }
                    else if (display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(NativeMethods.DisplayExActiveParams.ResyncDisplay)) {
                        if (compositorToDisplayLink.IsConnected) {
                            compositorToDisplayLink.Disconnect();
                        }

                        display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams &= ~(NativeMethods.DisplayExActiveParams.ResyncDisplay);
                        display.SetExtendedParametersBeforeStart();

                        compositorToDisplayLink.Connect();
                    }
                }

                // The notification is recomputed for this connection and hides itself after the
                // default 10 seconds.
                this.UpdateNotificationFlags(lastConnectionMessageWasShowMonitorProblemMessage, connectionParameters.IsGuestConnection, connectionParameters.CanConnectUsb);
                this.ShowNotification(hideAfterDelay: true);

                if (lastConnectionMessageWasShowMonitorProblemMessage) {
                    Log.DebugFormat("Stream: {0}x{1}@{2:N3}Hz, Screen: {3}x{4}@{5:N3}Hz",
                        netClientFrameSize.m_uiWidth,
                        netClientFrameSize.m_uiHeight,
                        streamRefreshPeriod,
                        displayMode.m_oFrameSize.m_uiWidth,
                        displayMode.m_oFrameSize.m_uiHeight,
                        displayRefreshPeriod);
                }

                Log.InfoFormat("Group {0}: Connected to [{1}] ", PortIndex, serverHost);

                // disconnect the background now we are playing

                if (this.backdropDrawing.IsStarted) {
                    // The backdrop drawing is stopped here, after its link was disconnected above.
                    handlingResult = this.backdropDrawing.Stop();
                }

            }
            finally {
                // The centre message is always removed on exit, whether the connect succeeded,
                // returned early or threw.
                if (centerMessageToCompositorLink.IsConnected) {
                    centerMessageToCompositorLink.Disconnect();
                }

                if(hasLinkFailureOccurred) {
                    osdSurface.StopWithRef();

                    lock(this.overlayDrawingSyncLock) {
                        if(this.overlayDrawing.IsStarted) {
                            this.overlayDrawing.Stop();
                        }
                    }
                }
                
                if(this.centerMessageDrawing.IsStarted) {
                    this.centerMessageDrawing.Stop();
                }

                // Connected only if a net client exists and reports started; every early return
                // and exception path ends here.
                var connectionState = (NetClient?.IsStarted ?? false) ? AVPresentGroupConnectionState.Connected : AVPresentGroupConnectionState.Disconnected;
                State = new AVPresentGroupState(State, connectionState : connectionState);

                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), logSource, sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Returns the port to the backdrop. It clears display resync, shows and colours the
        /// backdrop, hides the notification, drops the controller links and destroys the net
        /// client. It then closes the overlay, shows or clears the centre message, and opens the
        /// OSD when forced. The connection state is derived from NetClient in the finally block.
        /// </summary>
        protected override void Disconnect(bool forceOSDVisible, bool showMessage = false, ConnectionMessage connectionMessage = ConnectionMessage.None, string message = null, Barrier disconnectedRendezVous = null)
        {
            const string logSource = nameof(Disconnect);
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), logSource);
                sw.Start();
            }

            try {
                Log.InfoFormat("Group{0}: Disconnect stream to [backdrop] with force OSD visible = {1}, show message = {2}, connection message {3} and message = {4}",
                    PortIndex, forceOSDVisible, showMessage, Receiver.ConnectionMessageExtension.GetMessage(connectionMessage), message);

                // The resync flag is cleared before the backdrop appears, with the same
                // disconnect, set and reconnect sequence that ConnectInternal uses to turn it on.
                if (SupportsStabilizedLatency && display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(NativeMethods.DisplayExActiveParams.ResyncDisplay)) {
                    if (compositorToDisplayLink.IsConnected) {
                        compositorToDisplayLink.Disconnect();
                    }

                    display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams &= ~(NativeMethods.DisplayExActiveParams.ResyncDisplay);
                    display.SetExtendedParametersBeforeStart();

                    compositorToDisplayLink.Connect();
                }

                if(!this.backdropDrawing.IsStarted) {
                    this.backdropDrawing.Start();
                }

                // forceOSDVisible selects the OSD background colour; otherwise the black no-input
                // fill is used.
                if (forceOSDVisible) {
                    this.UpdateBackdropColor(ref backColorOSDVisible);
                }
                else {
                    this.UpdateBackdropColor(ref backColorNoInput);
                }

                if(!this.backdropToCompositorLink.IsConnected) {
                    this.backdropToCompositorLink.Connect();
                }

                HideNotification();

                // Controller links are destroyed before the net client they read from.
                if (NetClient != null) {
                    if (this.headphoneController?.Source == this.AudioOutputSource) {
                        this.headphoneController?.DisconnectLink(isDestroy: true);
                    }

                    if (this.lineoutController?.Source == this.AudioOutputSource) {
                        this.lineoutController?.DisconnectLink(isDestroy: true);
                    }

                    NetClientStoreProducer.Destroy(NetClient);
                    NetClient = null;
                }

                // close overlay
                lock(this.overlayLinkSyncLock) {
                    // The overlay link is disconnected in all cases, whatever forceOSDVisible
                    // says.
                    if(this.overlayToCompositorLink.IsConnected) {
                        this.overlayToCompositorLink.Disconnect();
                    }
                }

                if (showMessage && !string.IsNullOrEmpty(message)) {
                    var connectionMsg = string.Empty;
                    var sourceInfo = string.Empty;

                    if (connectionMessage == ConnectionMessage.AuthenticationFailedFrom) {
                        connectionMsg = message;
                        sourceInfo = Receiver.ConnectionMessageExtension.GetMessage(connectionMessage);
                    }
                    else {
                        connectionMsg = Receiver.ConnectionMessageExtension.GetMessage(connectionMessage);
                        sourceInfo = message;
                    }
                    var displayMessage = connectionMsg + sourceInfo;
                    Log.Debug("Message to display " + displayMessage);
                    if (this.centerMessageToCompositorLink?.IsConnected ?? false) {
                        this.centerMessageToCompositorLink.Disconnect();
                    }

                    if (this.centerMessageDrawing?.IsStarted ?? false) {
                        this.centerMessageDrawing.Stop();
                    }

                    this.UpdateMessageText(this.centerMessageDrawing, this.centerMessageToCompositorLink, connectionMsg, sourceInfo, Alignment.MiddleCenter);

                    if (!this.centerMessageDrawing.IsStarted) {
                        this.centerMessageDrawing.Start();
                    }

                    if (!this.centerMessageToCompositorLink.IsConnected) {
                        this.centerMessageToCompositorLink.Connect();
                    }
                }
                else if (this.centerMessageToCompositorLink.IsConnected) {
                    // Without a message to show, a centre message left from an earlier call is
                    // taken down.
                    this.centerMessageToCompositorLink.Disconnect();
                    this.centerMessageDrawing.Stop();
                }

                // close the OSD if the flag is set
                if (forceOSDVisible) {
                    // With forceOSDVisible, the OSD is opened if it is not already shown; when the
                    // flag is false the OSD is left as it was.
                    lock(this.osdLinkSyncLock) {
                        if (!this.windowOSDToCompositorLink.IsConnected) {
                            this.osdSurface.StartWithRef();
                            this.windowOSDToCompositorLink.Connect();
                        }
                    }
                }

                // The overlay drawing is stopped even when the OSD was forced visible just above.
                lock(this.overlayDrawingSyncLock) {
                    if(this.overlayDrawing.IsStarted) {
                        this.overlayDrawing.Stop();
                    }
                }

                var msg = string.Format("Group {0}: Disconnected [stream content] to [backdrop]", PortIndex);

                Log.Info(msg);
            }
            finally {
                // Disconnected once NetClient was cleared above. It stays Connected only if the
                // method threw before reaching that point.
                var connectionState = (NetClient == null) ? AVPresentGroupConnectionState.Disconnected : AVPresentGroupConnectionState.Connected;
                State = new AVPresentGroupState(State, connectionState : connectionState);

                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), logSource, sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Handles a failure reported for a module. It acts when the current net client matches by
        /// handle, when anyModule is set, or when the non-blank address occurs as a substring of
        /// the client's URL. In that case it falls back to the black backdrop, detaches stream and
        /// audio, destroys the client and returns true. Without an existing net client, or without
        /// a match, it returns false and changes nothing.
        /// </summary>
        protected override bool ProcessFailure(ulong moduleHandle, string ipAddressInFailure, bool anyModule)
        {
            if (NetClient?.Exists ?? false) {
                if (moduleHandle == NetClient.Handle
                    || anyModule
                    || (!string.IsNullOrWhiteSpace(ipAddressInFailure) && (NetClient.Parameters.m_szUrl?.Contains(ipAddressInFailure) ?? false))) {
                    Log.InfoFormat("Group {0}: Processing failure for module {1}", PortIndex, moduleHandle);
                    // Reconnecting is published while the teardown runs. The final state below
                    // sets the stream-switch flag back to false and reports Disconnected.
                    State = new AVPresentGroupState(State, connectionState : AVPresentGroupConnectionState.Reconnecting, hasStreamSwitchedAtLeastOnce : true);

                    if(!this.backdropDrawing.IsStarted) {
                        this.backdropDrawing.Start();
                    }

                    this.UpdateBackdropColor(ref backColorNoInput);

                    if(!this.backdropToCompositorLink.IsConnected) {
                        this.backdropToCompositorLink.Connect();
                    }

                    // The stream link is only disconnected here, not disposed; the next connect's
                    // CreateNetClientToCompositorLink disposes it.
                    if(this.netClientToCompositorLink?.IsConnected ?? false) {
                        this.netClientToCompositorLink.Disconnect();
                    }

                    if (this.headphoneController?.Source == this.AudioOutputSource) {
                        this.headphoneController?.DisconnectLink(isDestroy: true);
                    }

                    if (this.lineoutController?.Source == this.AudioOutputSource) {
                        this.lineoutController?.DisconnectLink(isDestroy: true);
                    }

                    NetClientStoreProducer.Destroy(NetClient);
                    NetClient = null;
                    State = new AVPresentGroupState(State, connectionState : AVPresentGroupConnectionState.Disconnected, hasStreamSwitchedAtLeastOnce : false);

                    Log.InfoFormat("Group {0}: Failure processed for module {1}", PortIndex, moduleHandle);

                    return true;
                }
            }

            return false;
        }

        #endregion
        #region Compositor Creation and Updates

        /// <summary>
        /// The playback module is bound to this group's port index. ActivateInternal ignores the
        /// returned code.
        /// </summary>
        protected LowLevelReturnCode CreateAudioPlayback()
        {
            this.AudioPlayback = new XAudioPlayback(Session) { Name = string.Format("Group{0}.AudioPlayback", PortIndex) };
            this.AudioPlayback.Parameters.m_uiPortIndex = (uint)PortIndex;

            return this.AudioPlayback.Create();
        }

        /// <summary>
        /// Reads NetClient and AudioPlayback when called, so both must already exist. The link goes
        /// to the playback module's input 0 with this port's index in m_uiLowLatencyVout.
        /// </summary>
        protected void CreateNetClientToAudioPlaybackLink()
        {
            NetClientToAudioPlaybackLink = new XAudioLink {
                Name = string.Format("Group{0}.netClientToAudioPlaybackLink", PortIndex),
                Parameters = { m_uiActiveParams =	NativeMethods.ModLinkAudioActiveParams.DestPortIndex,
                               m_uiLowLatencyVout = (uint)PortIndex }, 
                Source = (IXModule)NetClient,
                Destination = (IXModule)this.AudioPlayback,
                DestinationPortIndex = 0
            };
        }

        #endregion
        #region Net Client Creation and Updates

        /// <summary>
        /// Rebuilds the net client and, when needed, the whole display chain. It destroys the
        /// current client and creates a new one, then checks the transmitter mode in the connection
        /// parameters against the client's frame size and rate. On a mismatch or missing mode it
        /// asks the transmitter and compares that answer with the display. If a new mode results,
        /// it tears down every layer, display and link, and creates them again at that mode.
        /// Finally it restores whichever backdrop, centre message and OSD states were active.
        /// </summary>
        private void RecreateConnectingNetClientAndSurface(ConnectionParameters connectionParameters, ConnectionMethod connectionMethod, CancellationToken cancelToken)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(RecreateConnectingNetClientAndSurface));
                sw.Start();
            }

            try {
                const string logSource = nameof(RecreateConnectingNetClientAndSurface);
                var hasModeChanged = false;
                var wasDrawingStarted = false;
                var wasBackdropConnected = false;
                var returnCode = LowLevelReturnCode.Success;
                var frameSize = new NativeMethods.Xmsl_Size();
                var frameRate = new NativeMethods.Xmsl_FrameRate();
                var newVideoSettings = new VideoParameters();
                var requestedFrameSize = new NativeMethods.Xmsl_Size();
                var requestedFrameRate = new NativeMethods.Xmsl_FrameRate();
                var requestedPixelFormat = NativeMethods.Xmsl_PixelFormat.Unknown;

                cancelToken.ThrowIfCancellationRequested();

                // destroy old net client first
                NetClientStoreProducer.Destroy(NetClient);
                // The old client is destroyed before a new one is created, so only one client per
                // port exists at a time.
                NetClient = null;

                try {
                    NetClient = CreateNetClient(connectionParameters, cancelToken);
                }
                catch (OperationCanceledException) {
                    Log.DebugFormat("Group{0}: {2} at {1} canceled", PortIndex, connectionParameters.Url, nameof(CreateNetClient));
                    throw;
                }

                // A client that does not exist ends the rebuild with NetClient null, leaving the
                // display chain untouched.
                if (!(NetClient?.Exists ?? false)) {
                    NetClient = null;
                    return;
                }

                // Created against the current compositor; the link's destination is repointed
                // after a rebuild further down.
                CreateNetClientToCompositorLink();

                // NOW we can get frame size
                returnCode = NativeMethods.Xmsl_GetVideoFrameInfo(NetClient.Handle, ref frameSize, ref frameRate, ref requestedPixelFormat);
                // Frame info is read from the new client; it is needed to compare against the
                // transmitter's reported mode.
                Log.DebugFormat("Get frame size of net client after re-create, Group {0}: Xmsl_GetVideoFrameInfo of netclient {1} returned {2}", PortIndex, NetClient.ID, returnCode);
                Log.DebugFormat("Frame size of Group {0} = {1} x {2}", PortIndex, frameSize.m_uiWidth, frameSize.m_uiHeight);

                // Becomes true when the transmitter's mode is absent or disagrees with the stream
                // on size or rate. The transmitter is then queried again.
                var isTransmitterInformationMissing = false;
                var videoSettings = connectionParameters.VideoParameters;
                var videoMode = videoSettings?.Mode;
                if (videoMode != null && videoSettings != null) {
                    Log.DebugFormat("Current tx mode of Group {0} = {1} x {2} @ {3} Hz", PortIndex, videoMode.FrameSize.Width, videoMode.FrameSize.Height, videoMode.FrameRate.ToString());
                }

                if (videoMode != null) {
                    if (videoMode.FrameSize != null) {
                        // check frame sizes
                        if (videoMode.FrameSize.Width != frameSize.ToManaged().Width || videoMode.FrameSize.Height != frameSize.ToManaged().Height) {
                            // A width or height mismatch, such as a reported 1920x1080 with a
                            // stream at 1280x720, counts as stale transmitter information.
                            Log.DebugFormat("{0}: Current tx mode on input {1} does not match with the net client's frame size. Need to contact Tx.",
                                logSource, PortIndex);
                            isTransmitterInformationMissing = true;
                        }
                    }

                    if (videoMode.FrameRate != null) {
                        // check frame rate
                        var maxFpsDiffPpm = this.normalMaxFpsDiffPpm;
                        // The stricter or looser stabilized-latency tolerance applies only to
                        // unicast connections on groups that support it.
                        var mayExceedStabilizedLatencyFpsDiffPpm = (connectionMethod == ConnectionMethod.Unicast) && this.SupportsStabilizedLatency;

                        // Here the ratio is the transmitter's rate over the stream's rate. For
                        // example, 50 over 60 gives 0.8333, about 166667 ppm, which fails the 5000
                        // ppm test.
                        double displayFramePeriodsPerNetClientFramePeriod = (videoMode.FrameRate.AsDouble()) / (frameRate.ToManaged().AsDouble());
                        var exceedsNormalFpsCriterion = Math.Abs((1d - displayFramePeriodsPerNetClientFramePeriod) * 1000000) > maxFpsDiffPpm;
                        var exceedsStabilizedLatencyFpsCriterion = (mayExceedStabilizedLatencyFpsDiffPpm) && ((Math.Abs((1d - displayFramePeriodsPerNetClientFramePeriod) * 1000000) > this.stabilizedLatencyMaxFpsDiffPpm));

                        if (exceedsNormalFpsCriterion || exceedsStabilizedLatencyFpsCriterion) {
                            Log.DebugFormat("{0}: Current tx frame rate of Group{1} does not match with the net client's frame rate. Need to contact Tx.", logSource, PortIndex);
                            isTransmitterInformationMissing = true;
                        }
                    }
                }
                else {
                    Log.DebugFormat("{0}: Current tx mode on Group{1} is not available. Need to contact Tx.", logSource, PortIndex);
                    isTransmitterInformationMissing = true;
                }

                var serverHost = connectionParameters.ServerAddress;

                // this is the old behavior: the Tx was not supporting new color spaces - update only if the videoSettings are not there
                if (isTransmitterInformationMissing) {
                    // A failed query leaves hasModeChanged false, so the existing display chain
                    // stays as it is and only the client was replaced.
                    var txQueryResult = this.transmitterVideoParamsRetriever(serverHost, PortIndex, cancelToken);
                    Log.DebugFormat("Retrieved latest video parameters from {0} Group{1} returned {2}", serverHost, PortIndex, txQueryResult.Item1);
                    if (txQueryResult.Item1.IsSuccess) {
                        newVideoSettings = txQueryResult.Item2;
                        requestedFrameSize = txQueryResult.Item2.Mode.FrameSize.ToNative();
                        requestedFrameRate = txQueryResult.Item2.Mode.FrameRate.ToNative();
                        Log.DebugFormat("Latest video mode from Group{0} Mode: {1} @ {2:0.00}", PortIndex, requestedFrameSize, requestedFrameRate);

                        // Notice:
                        //  ccFrameRate is belong to a frame so it has to be consistent in frame for two sides.
                        //		If use net client's frame rate to compare with the value retrieved from tx, their will be mismatch everytime changing resolution.
                        //																because of the net client's fram-rate corresponding the old frame.
                        //		=> using the display's frame-rate and resolution for comparison.

                        var originalMode = display.EffectiveVideoParameters.m_oMode;

                        // Compared with the display's current mode rather than the stream's,
                        // following the note above; a 60 Hz transmitter on a 60 Hz display gives 0
                        // ppm.
                        double displayFramePeriodsPerNetClientFramePeriod = (txQueryResult.Item2.Mode.FrameRate.AsDouble()) / (originalMode.m_oFrameRate.ToManaged().AsDouble());

                        var maxFpsDiffPpm = this.normalMaxFpsDiffPpm;
                        var mayExceedStabilizedLatencyFpsCriterion = (connectionMethod == ConnectionMethod.Unicast) && this.SupportsStabilizedLatency;
                        var exceedsNormalFpsCriterion = Math.Abs((1d - displayFramePeriodsPerNetClientFramePeriod) * 1000000) > maxFpsDiffPpm;

                        var exceedsStabilizedLatencyFpsCriterion = mayExceedStabilizedLatencyFpsCriterion && Math.Abs((1d - displayFramePeriodsPerNetClientFramePeriod) * 1000000) > this.stabilizedLatencyMaxFpsDiffPpm;

                        var fpsMissMatching = exceedsNormalFpsCriterion || exceedsStabilizedLatencyFpsCriterion;

                        // New mode when the transmitter's frame size differs from the display's,
                        // or when its rate deviates beyond either applicable tolerance.
                        hasModeChanged = (requestedFrameSize != originalMode.m_oFrameSize || fpsMissMatching);
                    }
                    else {
                        Log.DebugFormat("Failed to retrieve latest video parameters from {0} Group {1} returned {2}", connectionParameters.Url, PortIndex, txQueryResult.Item1);
                    }
                }
                else {
                    // When the transmitter's data agrees with the stream, the chain is always
                    // rebuilt, using the stream's size and rate together with the transmitter's
                    // settings.
                    hasModeChanged = true;
                    requestedFrameSize = frameSize;
                    requestedFrameRate = frameRate;
                    newVideoSettings = videoSettings;
                }

                // re-create compositor and display if a new mode is requested
                if (hasModeChanged && newVideoSettings != null) {
                    // remember the state in which the display and drawing are connected
                    // because we will also disconnect the display/compositor pair
                    //NOTE: we need to control the authentication surfaces because we destroying them during the recreation process (background is ok)
                    wasDrawingStarted = this.backdropDrawing.IsStarted;
                    // These states are recorded first because the teardown below destroys these
                    // drawings and links, and the rebuild restores the same visible state.
                    wasBackdropConnected = this.backdropToCompositorLink.IsConnected;
                    var restoreCenterMessageDrawingStarted = this.centerMessageDrawing.IsStarted;
                    var restoreCenterMessageConnected = this.centerMessageToCompositorLink.IsConnected;
                    bool isWindowOSDConnected = false;

                    lock(this.osdLinkSyncLock) {
                        isWindowOSDConnected = this.windowOSDToCompositorLink.IsConnected;
                    }

                    // destroy the link from backdrop drawing to compositor again
                    backdropToCompositorLink.Dispose();
                    // All links go before the drawings, compositor and display they join; the
                    // display goes last among the video modules, except the overlay drawing after
                    // it.
                    backdropToCompositorLink = null;

                    lock(this.overlayLinkSyncLock) {
                        overlayToCompositorLink.Dispose();
                        overlayToCompositorLink = null;
                    }

                    lock(this.osdLinkSyncLock) {
                        windowOSDToCompositorLink.Dispose();
                        windowOSDToCompositorLink = null;
                    }

                    centerMessageToCompositorLink.Dispose();
                    centerMessageToCompositorLink = null;

                    bottomMessageToCompositorLink.Dispose();
                    bottomMessageToCompositorLink = null;

                    // destroy the link from compositor to the display
                    compositorToDisplayLink.Dispose();
                    compositorToDisplayLink = null;

                    // then delete the drawing
                    backdropDrawing.Dispose();
                    backdropDrawing = null;

                    centerMessageDrawing.Dispose();
                    centerMessageDrawing = null;

                    bottomMessageDrawing.Dispose();
                    bottomMessageDrawing = null;

                    // destroy the compositor
                    compositor.Dispose();
                    compositor = null;

                    // destroy the display
                    display.Dispose();
                    display = null;

                    lock(this.overlayDrawingSyncLock) {
                        this.overlayDrawing.Dispose();
                        this.overlayDrawing = null;
                    }

                    // Listeners learn that the display is gone before the new one is announced
                    // below.
                    SignalDisplayExistenceChangedEventOnThreadPool(0, null);

                    var requestedVideoParameters = new NativeMethods.Xmsl_VideoParameters();
                    VideoParameters adjustedVideoParameters;
                    // When the monitor check passes, or compatibility maximization is off, the
                    // transmitter's settings are used directly. Otherwise the mode recommended by
                    // the front-end validation is used.
                    requestedVideoParameters = this.VerifyMonitorCompatibility(newVideoSettings, out adjustedVideoParameters)
                        ? newVideoSettings.ToNative()
                        : adjustedVideoParameters.ToNative();

                    // The size follows the chosen parameters, but the rate stays the
                    // transmitter's, so the compositor runs at the source rate.
                    requestedFrameSize = requestedVideoParameters.m_oMode.m_oFrameSize;
                    requestedFrameRate = newVideoSettings.Mode.FrameRate.ToNative(); // because the RetrieveLatestMode works only with frame rates

                    // re-create the backdrop drawing and the display with the new settings
                    // note that we need to make sure the size and the video mode is the same. We create the drawing with the same parameter as the first time
                    returnCode = this.CreateAndPrepareBackdropDrawing(ref requestedFrameSize);
                    // Modules are rebuilt in the same order as in ActivateInternal. Each result is
                    // only logged, and a failure does not stop the following steps.
                    Log.DebugFormat("Group {0}: CreateAndPrepareBackdropDrawing " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.backdropDrawing.ID} #{this.backdropDrawing.Handle}" : "returned " + returnCode), PortIndex);
                    returnCode = this.CreateAndPrepareOverlayDrawing(ref requestedFrameSize);
                    Log.DebugFormat("Group {0}: CreateAndPrepareOverlayDrawing " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.overlayDrawing.ID} #{this.overlayDrawing.Handle}" : "returned " + returnCode), PortIndex);
                    returnCode = this.CreateAndPrepareMessageDrawing(ref this.centerMessageDrawing, ScreenWidthFontRatio.Large, ref requestedFrameSize);
                    Log.DebugFormat("Group {0}: CreateAndPrepareCenterMessageDrawing " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.centerMessageDrawing.ID} #{this.centerMessageDrawing.Handle}" : "returned " + returnCode), PortIndex);
                    returnCode = this.CreateAndPrepareCompositor(ref requestedFrameSize, ref requestedFrameRate);
                    Log.DebugFormat("Group {0}: CreateAndPrepareCompositor " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.compositor.ID} #{this.compositor.Handle}" : "returned " + returnCode), PortIndex);
                    returnCode = this.CreateAndPrepareMessageDrawing(ref this.bottomMessageDrawing, ScreenWidthFontRatio.Small, ref requestedFrameSize);
                    Log.DebugFormat("Group {0}: CreateAndPrepareCenterMessageDrawing " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.bottomMessageDrawing.ID} #{this.bottomMessageDrawing.Handle}" : "returned " + returnCode), PortIndex);
                    // Unlike activation, the display is forced to the requested parameters instead
                    // of choosing its own mode.
                    returnCode = this.CreateDisplay(true, ref requestedVideoParameters);
                    Log.Debug($"Group {PortIndex}: CreateDisplay " + ((returnCode == LowLevelReturnCode.Success) ? $"succeeded - {this.display.ID} #{this.display.Handle}" : "returned " + returnCode));
                    SignalDisplayExistenceChangedEventOnThreadPool(this.display.Handle, this.display.EffectiveVideoParameters.ToManaged());

                    // Links are recreated disconnected, exactly as in ActivateInternal.
                    this.CreateBackdropToCompositorLink();
                    this.CreateOverlayToCompositorLink();
                    this.CreateWindowOSDToCompositorLink();
                    this.CreateMessageToCompositorLink(ref this.centerMessageToCompositorLink, this.centerMessageDrawing, CenterMessageCompositorIndex, CenterMessageCompositorZOrder);
                    this.CreateCompositorToDisplayLink();
                    CreateMessageToCompositorLink(ref this.bottomMessageToCompositorLink, this.bottomMessageDrawing, BottomMessageCompositorIndex, BottomMessageCompositorZOrder);

                    // The stream link built before the rebuild still pointed at the old
                    // compositor, so its destination is replaced by the new one.
                    netClientToCompositorLink.Destination = compositor;
                    // When the display mode differs from the stream size, the compositor scales
                    // the stream to fit the full frame. For example, a 3840x2160 stream on a
                    // 1920x1080 compositor is fitted into a destination rect at 0,0 sized
                    // 1920x1080. When the sizes match, both flags are cleared so no scaling is
                    // applied.
                    if (requestedFrameSize != frameSize) {
                        // we did the down scale previously, but now it seems we need to let the hardware scale
                        netClientToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.ScaleType | ModLinkVideoActiveParams.DestinationRect;
                        netClientToCompositorLink.Parameters.m_eScaleType = Xmsl_ScaleType.Fit;
                        netClientToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect { m_oPos = new Xmsl_Pos { m_iX = 0, m_iY = 0 }, m_oSize = requestedFrameSize };
                    }
                    else {
                        netClientToCompositorLink.Parameters.m_uiActiveParams &= ~(NativeMethods.ModLinkVideoActiveParams.ScaleType | NativeMethods.ModLinkVideoActiveParams.DestinationRect);
                    }

                    // The display is fed again before the earlier layers are restored.
                    if (!this.compositorToDisplayLink.IsConnected) {
                        returnCode = compositorToDisplayLink.Connect();
                        Log.DebugFormat("Group {2}: compositorToDisplayLink.Connect(port {0}) returned {1}", compositorToDisplayLink.DestinationPortIndex, returnCode, PortIndex);
                    }

                    // The cancel token is checked before each restore step, so a cancel leaves the
                    // remaining layers off.
                    if (wasDrawingStarted) {
                        //we need to restart background
                        // start it after reecreation of net client and surfaces
                        cancelToken.ThrowIfCancellationRequested();

                        if(!this.backdropDrawing.IsStarted) {
                            returnCode = this.backdropDrawing.Start();
                            Log.DebugFormat("Group {1}: backdropDrawing.Start returned {0}", returnCode, PortIndex);
                        }

                        // A restarted backdrop is always painted black, whatever colour it showed
                        // before the rebuild.
                        this.UpdateBackdropColor(ref backColorNoInput);
                    }

                    if (wasBackdropConnected) {
                        cancelToken.ThrowIfCancellationRequested();

                        if(!this.backdropToCompositorLink.IsConnected) {
                            returnCode = this.backdropToCompositorLink.Connect();
                            Log.DebugFormat("Group {2}: backdropToCompositorLink.Connect(port {0}) returned {1}", backdropToCompositorLink.DestinationPortIndex, returnCode, PortIndex);
                        }
                    }

                    if (restoreCenterMessageDrawingStarted) {
                        cancelToken.ThrowIfCancellationRequested();

                        if(!this.centerMessageDrawing.IsStarted) {
                            returnCode = this.centerMessageDrawing.Start();
                            Log.DebugFormat("Group {0}: centerMessageDrawing.Start returned {1}", PortIndex, returnCode);
                        }
                    }

                    if (restoreCenterMessageConnected) {
                        cancelToken.ThrowIfCancellationRequested();

                        if(!this.centerMessageToCompositorLink.IsConnected) {
                            returnCode = this.centerMessageToCompositorLink.Connect();
                            Log.DebugFormat("Group {2}: centerMessageToCompositorLink.Connect(port {0}) returned {1}", centerMessageToCompositorLink.DestinationPortIndex, returnCode, PortIndex);
                        }
                    }

                    // The OSD link is reconnected if it was shown. The overlay is restored by
                    // ConnectInternal, which checks the OSD state after this returns.
                    if (isWindowOSDConnected) {
                        // restore the connection to the OSD layer
                        lock(this.osdLinkSyncLock) {
                            if(!windowOSDToCompositorLink.IsConnected) {
                                returnCode = this.windowOSDToCompositorLink.Connect();
                                Log.DebugFormat("Group {2}: windowOSDToCompositorLink.Connect(port {0}) returned {1}", windowOSDToCompositorLink.DestinationPortIndex, returnCode, PortIndex);
                            }
                            return;
                        }
                    }
                }
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(RecreateConnectingNetClientAndSurface), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }
        #endregion
  
        #region Background Layer Creation and Updates

        /// <summary>
        /// The backdrop is sized to the caller's frame size at a fixed 60/1 drawing rate. The
        /// caller keeps the result code; it is not painted here.
        /// </summary>
        private LowLevelReturnCode CreateAndPrepareBackdropDrawing(ref NativeMethods.Xmsl_Size drawingSize)
        {
            backdropDrawing = new XDrawing(Session) { Name = string.Format("Group{0}.BackdropDrawing", PortIndex) };
            backdropDrawing.Parameters.m_oFrameSize = drawingSize;
            backdropDrawing.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(60, 1);

            return backdropDrawing.Create();
        }

        private LowLevelReturnCode UpdateBackdropColor(ref NativeMethods.Xmsl_ArgbPixel backColor)
        {
            return UpdateDrawingColor(this.backdropDrawing, ref backColor);
        }

        #endregion
        #region Overlay Layer Creation and Updates

        /// <summary>
        /// Creation and first paint both happen under the overlay lock. A failed Create returns its
        /// code without painting.
        /// </summary>
        private LowLevelReturnCode CreateAndPrepareOverlayDrawing(ref NativeMethods.Xmsl_Size drawingSize) {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.Debug("[Timing] DigitalAVPresentGroup.CreateAndPrepareOverlayDrawing | Begins...");
                sw.Start();
            }

            try {
                lock(this.overlayDrawingSyncLock) {
                    this.overlayDrawing = new XDrawing(this.Session) { Name = string.Format("Group{0}.OverlayDrawing", PortIndex) };
                    this.overlayDrawing.Parameters.m_oFrameSize = drawingSize;
                    this.overlayDrawing.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(60, 1);

                    var retVal = this.overlayDrawing.Create();
                    if (retVal != LowLevelReturnCode.Success) {
                        return retVal;
                    }

                    return UpdateDrawingColor(this.overlayDrawing, ref overlayColor);
                }
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(CreateAndPrepareOverlayDrawing), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Paints the whole drawing with one colour and flushes it. It returns Failed when the
        /// drawing is null or does not exist, the draw code when drawing fails, and otherwise the
        /// flush code.
        /// </summary>
        private LowLevelReturnCode UpdateDrawingColor(XDrawing drawing, ref NativeMethods.Xmsl_ArgbPixel backColor)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(UpdateBackdropColor));
                sw.Start();
            }

            try {
                if (drawing == null || !drawing.Exists) {
                    Log.Warn(string.Format("Group {0}: XDrawing module is null or does not exists", PortIndex));
                    return LowLevelReturnCode.Failed;
                }

                // Only the size is set, so the rectangle starts at the default position and covers
                // the full frame.
                var fullFrameRect = new NativeMethods.Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };

                var returnCode = NativeMethods.Xmsl_DrawSolidRectangle(
                    drawing.Handle,
                    ref fullFrameRect,
                    ref backColor);

                Log.Debug(string.Format("Group {0}: Xmsl_DrawSolidRectangle in {1} returned {2}", PortIndex, drawing.Name, returnCode));

                if (returnCode != LowLevelReturnCode.Success) {
                    return returnCode;
                }

                returnCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);

                Log.Debug(string.Format("Group {0}: Xmsl_FlushDrawing of {1} returned {2}", PortIndex, drawing.Name, returnCode));

                return returnCode;
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(UpdateBackdropColor), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        #endregion
        #region Message Layer Creation and Updates

        /// <summary>
        /// Creates a message drawing into the caller's field through the ref parameter. Its height
        /// is the display height divided by fontSizeRatio, for example 1080 / 6 = 180 for Large. It
        /// then selects the first font face with Normal style, paints the background and flushes. A
        /// failed Create or draw returns early with that code.
        /// </summary>
        private LowLevelReturnCode CreateAndPrepareMessageDrawing(ref XDrawing drawing, ScreenWidthFontRatio fontSizeRatio, ref NativeMethods.Xmsl_Size drawingSize)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(CreateAndPrepareMessageDrawing));
                sw.Start();
            }

            try {
                drawing = new XDrawing(Session) { Name = string.Format("Group{0}.MessageDrawing", PortIndex) };
                drawing.Parameters.m_oFrameSize = new NativeMethods.Xmsl_Size(drawingSize.m_uiWidth, drawingSize.m_uiHeight / (uint)fontSizeRatio);
                drawing.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(60, 1);

                var retVal = drawing.Create();
                if (retVal != LowLevelReturnCode.Success) {
                    return retVal;
                }

                NativeMethods.Xmsl_FontFace fontFace = new NativeMethods.Xmsl_FontFace();
                // Enumeration ends at the first non-success code. If no face has Normal style,
                // nothing is selected and the drawing keeps its default face.
                for (uint index_fonts = 0; NativeMethods.Xmsl_EnumerateFontFaces(drawing.Handle, index_fonts, ref fontFace) == LowLevelReturnCode.Success; index_fonts++) {
                    if (fontFace.m_eStyle == NativeMethods.Xmsl_FontStyle.Normal) {
                        NativeMethods.Xmsl_SelectFontFace(drawing.Handle, ref fontFace);
                        break;
                    }
                }

                var fullFrameRect = new NativeMethods.Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };

                retVal = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref fullFrameRect, ref messageBackColor);
                Log.DebugFormat("Group {0}: Xmsl_DrawSolidRectangle of MessageDrawing returned {1}", PortIndex, retVal);

                if (retVal != LowLevelReturnCode.Success) {
                    return retVal;
                }

                retVal = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
                Log.DebugFormat("Group {0}: Xmsl_FlushDrawing of MessageDrawing returned {1}", PortIndex, retVal);

                return retVal;
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(CreateAndPrepareMessageDrawing), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        private void UpdateMessageText(XDrawing drawing, XVideoLink videoLink, string line1Text, string line2Text, global::Solnerel.Types.Alignment messagePos)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(UpdateMessageText));
                sw.Start();
            }

            try {
                // The whole drawing is cleared to the background first, so text from the previous
                // message cannot show through.
                var fullFrameRect = new NativeMethods.Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };
                var returnCode = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref fullFrameRect, ref messageBackColor);

                var frameSize = drawing.Parameters.m_oFrameSize;
                var textleftRightMargins = new NativeMethods.Xmsl_Size {
                    m_uiWidth = (uint)(frameSize.m_uiHeight / 12),
                    m_uiHeight = (uint)(frameSize.m_uiHeight / 12)
                };
                var maxSingleLineTextSize = new NativeMethods.Xmsl_Size {
                    m_uiWidth = (uint)((frameSize.m_uiWidth - 2 * textleftRightMargins.m_uiWidth)),
                    m_uiHeight = (uint)((frameSize.m_uiHeight - (3 * textleftRightMargins.m_uiHeight)) / 2)
                };

                // Line 1
                var line1TextSize = new NativeMethods.Xmsl_Size();
                var line1TextOrigin = new NativeMethods.Xmsl_Pos();
                // Both lines start from the largest height that fits the line budget and shrink
                // until their width fits. A zero result means no size from the start value down to
                // 11 fitted.
                var line1FontHeight = this.ComputeTextLineLayout(drawing.Handle, line1Text, maxSingleLineTextSize, maxSingleLineTextSize.m_uiHeight, ref line1TextSize, ref line1TextOrigin);

                // Line 2
                var line2TextSize = new NativeMethods.Xmsl_Size();
                var line2TextOrigin = new NativeMethods.Xmsl_Pos();
                var line2FontHeight = this.ComputeTextLineLayout(drawing.Handle, line2Text, maxSingleLineTextSize, maxSingleLineTextSize.m_uiHeight, ref line2TextSize, ref line2TextOrigin);

                // The box is limited to the drawing's size; the margin is added on both sides and
                // between and around the lines.
                var totalTextSize = new NativeMethods.Xmsl_Rect {
                    m_oSize = new NativeMethods.Xmsl_Size {
                        m_uiWidth = Math.Min(frameSize.m_uiWidth, (Math.Max(line1TextSize.m_uiWidth, line2TextSize.m_uiWidth) + 2 * textleftRightMargins.m_uiWidth)),
                        m_uiHeight = Math.Min(frameSize.m_uiHeight, (line1TextSize.m_uiHeight + line2TextSize.m_uiHeight + (3 * textleftRightMargins.m_uiHeight)))
                    }
                };

                var line1Rect = new NativeMethods.Xmsl_Rect {
                    m_oPos = new NativeMethods.Xmsl_Pos {
                        m_iX = (int)(totalTextSize.m_oSize.m_uiWidth - line1TextSize.m_uiWidth) / 2,
                        m_iY = (int)textleftRightMargins.m_uiHeight
                    },
                    m_oSize = line1TextSize
                };

                var line2Rect = new NativeMethods.Xmsl_Rect {
                    m_oPos = new NativeMethods.Xmsl_Pos {
                        m_iX = (int)(totalTextSize.m_oSize.m_uiWidth - line2TextSize.m_uiWidth) / 2,
                        m_iY = (int)line1TextSize.m_uiHeight + (2 * (int)textleftRightMargins.m_uiHeight)
                    },
                    m_oSize = line2TextSize
                };

                // The measured origin offset from Xmsl_GetTextSize is added to each line's box
                // position to get the pen position for drawing.
                NativeMethods.Xmsl_Pos innerTextOrigin = line1Rect.m_oPos;
                innerTextOrigin.m_iX += line1TextOrigin.m_iX;
                innerTextOrigin.m_iY += line1TextOrigin.m_iY;

                returnCode = NativeMethods.Xmsl_DrawText(drawing.Handle, line1Text, line1FontHeight, ref innerTextOrigin, ref messageTextColor, ref fullFrameRect, true);
                Log.DebugFormat("Group {0}: Xmsl_DrawText (line 1) on MessageDrawing returned {1}", PortIndex, returnCode);

                innerTextOrigin = line2Rect.m_oPos;
                innerTextOrigin.m_iX += line2TextOrigin.m_iX;
                innerTextOrigin.m_iY += line2TextOrigin.m_iY;

                returnCode = NativeMethods.Xmsl_DrawText(drawing.Handle, line2Text, line2FontHeight, ref innerTextOrigin, ref messageTextColor, ref fullFrameRect, true);
                Log.DebugFormat("Group {0}: Xmsl_DrawText (line 2) on MessageDrawing returned {1}", PortIndex, returnCode);

                returnCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
                Log.DebugFormat("Group {0}: Xmsl_FlushDrawing on MessageDrawing returned {1}", PortIndex, returnCode);

                // Both rectangle flags are raised on the link so that it takes only the text box
                // and places it at the position computed below.
                videoLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.SourceRect | ModLinkVideoActiveParams.DestinationRect;
                videoLink.Parameters.m_oSrcRect = totalTextSize;

                int xPos = 0;
                int yPos = 0;

                if (messagePos.IsLeft()) {
                    xPos = 0;
                }
                else if (messagePos.IsCenter()) {
                    // Horizontal placement uses the compositor width. For example, a 930-wide box
                    // on a 1920 compositor is centred at x = 495, or right-aligned at x = 990.
                    xPos = (int)(this.compositor.Parameters.m_oFrameSize.m_uiWidth - totalTextSize.m_oSize.m_uiWidth) / 2;
                }
                else if (messagePos.IsRight()) {
                    xPos = (int)(this.compositor.Parameters.m_oFrameSize.m_uiWidth - totalTextSize.m_oSize.m_uiWidth);
                }
                if (messagePos.IsTop()) {
                    yPos = 0;
                }
                else if (messagePos.IsMiddle()) {
                    yPos = (int)(this.compositor.Parameters.m_oFrameSize.m_uiHeight - totalTextSize.m_oSize.m_uiHeight) / 2;
                }
                else if (messagePos.IsBottom()) {
                    yPos = (int)(this.compositor.Parameters.m_oFrameSize.m_uiHeight - totalTextSize.m_oSize.m_uiHeight);
                }
                videoLink.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect {
                    m_oPos = new NativeMethods.Xmsl_Pos {
                        m_iX = xPos,
                        m_iY = yPos
                    },
                    m_oSize = totalTextSize.m_oSize
                };
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(UpdateMessageText), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Returns the largest font height, from initialFontHeight downwards, whose measured line
        /// width fits maxSingleLineSize's width. Starting at 67, it tries 67, 66 and so on down to
        /// 11 and returns 0 if none fits. lineSize and lineOrigin keep the last measurement made.
        /// </summary>
        private uint ComputeTextLineLayout(ulong handle, string lineText, NativeMethods.Xmsl_Size maxSingleLineSize, uint initialFontHeight, ref NativeMethods.Xmsl_Size lineSize, ref NativeMethods.Xmsl_Pos lineOrigin)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(ComputeTextLineLayout));
                sw.Start();
            }

            try {
                uint fontHeight = 0;

                do {
                    NativeMethods.Xmsl_Pos textLineBaseline = new NativeMethods.Xmsl_Pos();
                    NativeMethods.Xmsl_GetTextSize(handle, lineText, initialFontHeight, ref lineSize, ref lineOrigin, ref textLineBaseline);

                    // Only the width is tested; the height budget comes in solely as the starting
                    // font height.
                    if (lineSize.m_uiWidth <= maxSingleLineSize.m_uiWidth) {
                        fontHeight = initialFontHeight;
                    }

                    if (fontHeight != 0) {
                        break;
                    }
                } while (--initialFontHeight > 10);

                return fontHeight;
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(ComputeTextLineLayout), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }
        #endregion
        #region Compositor Creation and Updates

        /// <summary>
        /// The compositor has a fully transparent black background, the caller's size and rate, and
        /// the same ProcAmp8 pixel format that CreateDisplay sets as the display's input. The
        /// low-latency slice setting is applied after Create and before the module starts.
        /// </summary>
        private LowLevelReturnCode CreateAndPrepareCompositor(ref NativeMethods.Xmsl_Size compositorSize, ref NativeMethods.Xmsl_FrameRate compositorFrameRate)
        {
            this.compositor = new XCompositor(this.Session) { Name = string.Format("Group{0}.Compositor", this.PortIndex) };
            this.compositor.Parameters.m_oBkColor = new NativeMethods.Xmsl_ArgbPixel {
                Alpha = 0,
                Red = 0,
                Green = 0,
                Blue = 0
            };
            this.compositor.Parameters.m_oFrameSize = compositorSize;
            this.compositor.Parameters.m_oFrameRate = compositorFrameRate;
            this.compositor.Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.ProcAmp8;

            var retVal = this.compositor.Create();

            if (retVal != LowLevelReturnCode.Success) {
                return retVal;
            }

            Log.DebugFormat("{0}: Created compositor, frame size = {1}, frame rate = {2}", "CreateAndPrepareCompositor", compositorSize, compositorFrameRate);

            // Slicing to minimal
            compositor.ExtendedParameters.m_oCompositorParamEx.m_uiActiveParams = NativeMethods.CompositorExActiveParams.LowLatency;
            compositor.ExtendedParameters.m_oCompositorParamEx.m_oLowLatency.m_uiSliceCount = 1;

            return compositor.SetExtendedParametersBeforeStart();
        }
        #endregion

        #region Display Creation and Updates

        /// <summary>
        /// With forceVideoParameters false, the display module picks the mode itself and
        /// videoParameters is ignored. With true, the given parameters are imposed, as the rebuild
        /// path does.
        /// </summary>
        private LowLevelReturnCode CreateDisplay(bool forceVideoParameters, ref NativeMethods.Xmsl_VideoParameters videoParameters)
        {
            if (forceVideoParameters) {
                Log.DebugFormat("{0}: Creating display with video mode {1}", "CreateDisplay", videoParameters.m_oMode);
            }
            else {
                Log.DebugFormat("{0}: Creating display with monitor's optimal mode", "CreateDisplay");
            }

            display = new XDisplay(Session, PortIndex) { Name = string.Format("Group{0}.Display", PortIndex) };
            display.Parameters.m_uiPortIndex = (uint)PortIndex;
            display.Parameters.m_eInPixelFormat = NativeMethods.Xmsl_PixelFormat.ProcAmp8;
            display.Parameters.m_eOutPixelFormat = (NativeMethods.Xmsl_PixelFormat)(-1); // let driver decide
            display.Parameters.m_bFullRgbYuvBt709 = true;
            display.Parameters.m_bForceVideoParams = forceVideoParameters;
            if (forceVideoParameters) {
                display.Parameters.m_oVideoParams = videoParameters;
            }

            return display.Create();
        }
        #endregion

        #region Link Creation and Updates

        /// <summary>
        /// The backdrop link goes to port 1 at rank 0 and is left disconnected for the caller to
        /// connect.
        /// </summary>
        private void CreateBackdropToCompositorLink()
        {
            backdropToCompositorLink = new XVideoLink { Name = string.Format("Group{0}.BackdropVideoLink", PortIndex) };
            backdropToCompositorLink.Source = backdropDrawing;
            backdropToCompositorLink.Destination = compositor;
            backdropToCompositorLink.DestinationPortIndex = BackdropCompositorIndex;
            backdropToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.Activate;
            backdropToCompositorLink.Parameters.m_uiZOrder = BackdropCompositorZOrder;
        }

        /// <summary>
        /// The overlay link is built under the overlay lock because ShowOSD, HideOSD and
        /// ConnectInternal connect and disconnect it under that lock.
        /// </summary>
        private void CreateOverlayToCompositorLink()
        {
            lock(this.overlayLinkSyncLock) {
                this.overlayToCompositorLink = new XVideoLink { Name = string.Format("Group{0}.OverlayVideoLink", this.PortIndex)
                };
                this.overlayToCompositorLink.Source = this.overlayDrawing;
                this.overlayToCompositorLink.Destination = this.compositor;
                this.overlayToCompositorLink.DestinationPortIndex = OverlayCompositorIndex;
                this.overlayToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.Activate | ModLinkVideoActiveParams.Transparency;
                this.overlayToCompositorLink.Parameters.m_uiZOrder = OverlayCompositorZOrder;
                this.overlayToCompositorLink.Parameters.m_uiTransparency = 333;
            }
        }

        /// <summary>
        /// Centres the OSD surface on the backdrop frame. Above 2560 pixels wide, the surface is
        /// drawn at twice its size with Stretch scaling: on 3840x2160 an 800x600 surface becomes
        /// 1600x1200 at (1120,480). Otherwise it is drawn at its own size: on 1920x1080 an 800x600
        /// surface sits at (560,240). The link fades in with a 150 ms cross-fade.
        /// </summary>
        private void CreateWindowOSDToCompositorLink()
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(CreateWindowOSDToCompositorLink));
                sw.Start();
            }

            try {
                lock(this.osdLinkSyncLock) {
                    this.windowOSDToCompositorLink = new XVideoLink { Name = string.Format("Group{0}.OSDToCompositorVideoLink", PortIndex) };
                    this.windowOSDToCompositorLink.Source = this.osdSurface.Module;
                    this.windowOSDToCompositorLink.Destination = this.compositor;
                    this.windowOSDToCompositorLink.DestinationPortIndex = WindowOSDCompositorIndex;

                    var surface = this.osdSurface.Size;
                    if (this.backdropDrawing.Parameters.m_oFrameSize.m_uiWidth > 2560) {
                        this.windowOSDToCompositorLink.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect {
                            m_oPos = new NativeMethods.Xmsl_Pos((int)(this.backdropDrawing.Parameters.m_oFrameSize.m_uiWidth - 2 * surface.m_uiWidth) / 2, (int)(this.backdropDrawing.Parameters.m_oFrameSize.m_uiHeight - 2 * surface.m_uiHeight) / 2),
                            m_oSize = new NativeMethods.Xmsl_Size(surface.m_uiWidth * 2, surface.m_uiHeight * 2)
                        };

                        this.windowOSDToCompositorLink.Parameters.m_eScaleType = NativeMethods.Xmsl_ScaleType.Stretch;
                        this.windowOSDToCompositorLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.ScaleType;
                    }
                    else {
                        this.windowOSDToCompositorLink.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect {
                            m_oPos = new NativeMethods.Xmsl_Pos((int)(this.backdropDrawing.Parameters.m_oFrameSize.m_uiWidth - surface.m_uiWidth) / 2, (int)(this.backdropDrawing.Parameters.m_oFrameSize.m_uiHeight - surface.m_uiHeight) / 2),
                            m_oSize = surface
                        };
                        this.windowOSDToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.None;
                    }

                    // These flags are OR-ed onto whichever base the branch above set, so ScaleType
                    // survives only on the wide path.
                    this.windowOSDToCompositorLink.Parameters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.Activate | ModLinkVideoActiveParams.DestinationRect | ModLinkVideoActiveParams.QualityLevel;
                    this.windowOSDToCompositorLink.Parameters.m_uiZOrder = WindowOSDCompositorZOrder;

                    this.windowOSDToCompositorLink.Transition.m_eStartVte = NativeMethods.Xmsl_VideoTransitEffect.CrossFade;
                    this.windowOSDToCompositorLink.Transition.m_uiVteDurationMsec = 150;
                }
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(CreateWindowOSDToCompositorLink), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Reads NetClient and compositor when called, so both must exist. A link left over from an
        /// earlier connection is logged and disposed before being replaced.
        /// </summary>
        private void CreateNetClientToCompositorLink()
        {
            if (this.netClientToCompositorLink != null) {
                Log.Warn("Link " + netClientToCompositorLink.Name + " was not destroyed.");
                this.netClientToCompositorLink.Dispose();
            }

            this.netClientToCompositorLink = new XVideoLink { Name = string.Format("Group{0}.NetClientToCompositorVideoLink", PortIndex) };
            this.netClientToCompositorLink.Source = NetClient;
            this.netClientToCompositorLink.Destination = compositor;
            this.netClientToCompositorLink.DestinationPortIndex = NetClientCompositorIndex;
            this.netClientToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.Activate | ModLinkVideoActiveParams.QualityLevel;
            this.netClientToCompositorLink.Parameters.m_uiZOrder = NetClientCompositorZOrder;
        }

        /// <summary>
        /// Builds the link into the caller's field through ref. It targets the given port and rank
        /// with a fixed transparency value and a 150 ms blur-fade when it starts.
        /// </summary>
        private void CreateMessageToCompositorLink(ref XVideoLink messageVideoLink, XDrawing drawing, uint destPort, uint zOrder)
        {
            messageVideoLink = new XVideoLink { Name = string.Format("Group{0}.MessageToCompositorLink", this.PortIndex) };
            messageVideoLink.Source = drawing;
            messageVideoLink.Destination = this.compositor;
            messageVideoLink.DestinationPortIndex = destPort;
            messageVideoLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.Activate | ModLinkVideoActiveParams.Transparency;
            messageVideoLink.Parameters.m_uiTransparency = 666;
            messageVideoLink.Parameters.m_uiZOrder = zOrder;

            messageVideoLink.Transition.m_eStartVte = NativeMethods.Xmsl_VideoTransitEffect.BlurFade;
            messageVideoLink.Transition.m_uiVteDurationMsec = 150;
        }

        /// <summary>
        /// Feeds the display's input 0 from the compositor's output.
        /// </summary>
        private void CreateCompositorToDisplayLink()
        {
            this.compositorToDisplayLink = new XVideoLink { Name = string.Format("Group{0}.CompositorToDisplayLink", this.PortIndex) };
            this.compositorToDisplayLink.Source = this.compositor;
            this.compositorToDisplayLink.Destination = this.display;
            this.compositorToDisplayLink.DestinationPortIndex = 0;
            this.compositorToDisplayLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.QualityLevel;
        }
        #endregion

        #region Net Client Creation and Updates

        /// <summary>
        /// Creates the net client for this port through NetClientStoreProducer, retrying every 100
        /// ms while creation fails. It stops retrying when the priority queue reports a failure for
        /// the returned module, and throws when the token is cancelled. On success it synchronizes
        /// the device clock with the URL's host and returns the client. After a reported failure it
        /// returns whatever the producer handed back, and callers check Exists before using it.
        /// </summary>
        private XNetClient CreateNetClient(ConnectionParameters connectionParameters, CancellationToken cancelToken)
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(CreateNetClient));
                sw.Start();
            }

            try {
                XNetClient netClient;

                // Each port gets its own local port, six apart. Port 0 uses 6720, port 1 uses 6726
                // and port 3 uses 6738; the channel port is the connection's base plus the port
                // index.
                var netClientPort = (ushort)(6720 + 6*PortIndex);
                var netChannelPort = (ushort)(connectionParameters.NetChannelBasePort + PortIndex);

                LowLevelReturnCode returnCode = 0;

                do {
                    Log.Debug(string.Format("Group{0}: Creating NetClient for stream {1}", PortIndex, connectionParameters.StreamAddress));

                    returnCode = NetClientStoreProducer.Create(
                        this.PortIndex,
                        Session,
                        netClientPort,
                        netChannelPort,
                        connectionParameters.Url,
                        connectionParameters.RoutingScheme,
                        connectionParameters.StreamAddress,
                        this.NetworkInterfaceId,
                        out netClient);

                    if (returnCode != LowLevelReturnCode.Success) {
                        Log.Debug($"Group{PortIndex}: NetClient creation failed with return code {returnCode} - will retry...");
                        // The failure check uses the handle and URL of the client returned by the
                        // failed attempt.
                        if (this.CheckForFailureInPriorityQueue(netClient.Handle, netClient.Parameters.m_szUrl)) {
                            Log.Warn($"Group{PortIndex}: NetClient creation failed and a failure is reported by XMSL on this module - exiting wait");
                            break;
                        }
                        else if (cancelToken.WaitHandle.WaitOne(100)) {
                            // WaitOne returns true only when the token is cancelled, so the
                            // following call throws OperationCanceledException.
                            Log.Debug($"Group{PortIndex}: Cancellation requested during WaitHandle");
                            cancelToken.ThrowIfCancellationRequested();
                        }
                    }
                } while (returnCode != LowLevelReturnCode.Success);


                // A URL that is not absolute-URI syntax leaves host null, and the raw Url string
                // is then used as the clock-sync address.
                Uri host = null;

                try {
                    host = new Uri(connectionParameters.Url);
                }
                catch (UriFormatException) {}

                if (returnCode == LowLevelReturnCode.Success) {
                    // A clock synchronization failure is only logged; the client is still
                    // returned.
                    if (SynchronizeDeviceClock(host?.Host ?? connectionParameters.Url, this.PortIndex) != LowLevelReturnCode.Success)
                        Log.ErrorFormat(
                            "Synchronization of device clock failed with server IP={0} on Vout={1}.",
                            connectionParameters.Url, this.PortIndex);
                }

                return netClient;
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(CreateNetClient), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }
        #endregion

        #region Notifications

        /// <summary>
        /// Replaces all notification flags at once, so a flag missing from this connect is cleared.
        /// </summary>
        private void UpdateNotificationFlags(bool scaling, bool isGuest, bool canConnectUsb) {
            var flags = DigitalAVPresentGroupNotification.None;

            if (scaling) {
                flags |= DigitalAVPresentGroupNotification.UsesScaling;
            }
            if (isGuest) {
                flags |= DigitalAVPresentGroupNotification.IsGuest;
            }
            if (canConnectUsb) {
                flags |= DigitalAVPresentGroupNotification.CanConnectUsb;
            }

            this.notificationFlags = flags;
        }

        private void ShowNotification(bool hideAfterDelay = false, int delayInSeconds = 10) {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(ShowNotification));
                sw.Start();
            }

            try {
                HideNotification();

                if (this.notificationFlags == DigitalAVPresentGroupNotification.None || this.notificationFlags == DigitalAVPresentGroupNotification.CanConnectUsb) {
                    return;
                }

                string guestNotification = null;
                string scalingNotification = null;

                // the is guest flag is added to graphics at any case
                if (this.notificationFlags.HasFlag(DigitalAVPresentGroupNotification.IsGuest)) {
                    // The guest text is chosen by CanConnectUsb; scaling is added independently
                    // below.
                    guestNotification = this.notificationFlags.HasFlag(DigitalAVPresentGroupNotification.CanConnectUsb) ? DigitalAVPresentGroup.GuestTitle : DigitalAVPresentGroup.GuestNoUsbTitle;
                }

                if (this.notificationFlags.HasFlag(DigitalAVPresentGroupNotification.UsesScaling)) {
                    scalingNotification = DigitalAVPresentGroup.ScalingTitle;
                }

                this.UpdateMessageText(this.bottomMessageDrawing, this.bottomMessageToCompositorLink, !string.IsNullOrWhiteSpace(guestNotification) ? guestNotification : scalingNotification,
                    !string.IsNullOrWhiteSpace(guestNotification) ? scalingNotification : string.Empty, Alignment.BottomLeft);

                if (!this.bottomMessageToCompositorLink.IsConnected) {
                    this.bottomMessageToCompositorLink.Connect();
                }

                if (!this.bottomMessageDrawing.IsStarted) {
                    this.bottomMessageDrawing.Start();
                }

                if(hideAfterDelay) {
                    // The interval is in milliseconds, so the default of 10 seconds becomes 10000.
                    this.notificationTimer = new System.Timers.Timer(TimeSpan.FromSeconds(delayInSeconds).TotalMilliseconds);
                    this.notificationTimer.Elapsed += NotificationTimerElapsedHandler;
                    this.notificationTimer.Enabled = true;
                }
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(ShowNotification), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Stops and disposes the hide timer, then disconnects the bottom message link and stops
        /// its drawing. The null-conditional checks let it run when the drawing or link has already
        /// been set to null.
        /// </summary>
        private void HideNotification()
        {
            Stopwatch sw = null;
            if (Extio3Device.EnableTimingLogging) {
                sw = new Stopwatch();
                Log.DebugFormat("[Timing] {0}.{1} | Begins...", nameof(DigitalAVPresentGroup), nameof(HideNotification));
                sw.Start();
            }

            try {
                if(this.notificationTimer != null) {
                    this.notificationTimer.Enabled = false;
                    // The handler is unhooked before disposal, so a pending Elapsed on the
                    // disposed timer does not reach this group.
                    this.notificationTimer.Elapsed -= NotificationTimerElapsedHandler; 
                    this.notificationTimer.Dispose();
                    this.notificationTimer = null;
                }

                if (this.bottomMessageToCompositorLink?.IsConnected ?? false) {
                    this.bottomMessageToCompositorLink.Disconnect();
                }

                if (this.bottomMessageDrawing?.IsStarted ?? false) {
                    this.bottomMessageDrawing.Stop();
                }
            }
            finally {
                if (sw != null) {
                    sw.Stop();
                    Log.DebugFormat("[Timing] {0}.{1} | Ends in {2:N3}ms", nameof(DigitalAVPresentGroup), nameof(HideNotification), sw.ElapsedTicks / (double)TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires, separately from the callers of
        /// ShowNotification.
        /// </summary>
        private void NotificationTimerElapsedHandler(object sender, ElapsedEventArgs e)
        {
            this.HideNotification();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// The event arguments are built at call time, and the event is raised later on a
        /// thread-pool thread. Callers therefore return without waiting for listeners. The third
        /// argument is true exactly when parameters are supplied, so (0, null) announces that the
        /// display is gone.
        /// </summary>
        private void SignalDisplayExistenceChangedEventOnThreadPool(ulong displayHandle, VideoParameters videoParameters)
        {
            var info = new DisplayExistenceEventArgs(PortIndex, displayHandle, videoParameters != null, videoParameters);

            ThreadPool.QueueUserWorkItem(obj => {
                if (DisplayExistenceChanged != null) {
                    DisplayExistenceChanged(this, info);
                }
            });
        }

        /// <summary>
        /// Same check as the overload below, but the recommended parameters are discarded.
        /// </summary>
        private bool VerifyMonitorCompatibility(VideoParameters netClientVideoParameters)
        {
            VideoParameters foo;
            return this.VerifyMonitorCompatibility(netClientVideoParameters, out foo);
        }

        /// <summary>
        /// Returns false for null parameters and true whenever compatibility maximization is off.
        /// Otherwise it returns the front end's verdict on the mode for this port, along with any
        /// recommended parameters it provides; recommendedVideoParameters stays null outside the
        /// validating path.
        /// </summary>
        private bool VerifyMonitorCompatibility(VideoParameters netClientVideoParameters, out VideoParameters recommendedVideoParameters)
        {
            recommendedVideoParameters = null;

            var didValidationSucceed = false;

            if (netClientVideoParameters != null) {
                if (this.maximizeMonitorCompatibility) {
                    didValidationSucceed = LowLevelFrontEnd.ValidateOutputMode(PortIndex, netClientVideoParameters, out recommendedVideoParameters).IsSuccess;
                } else {
                    didValidationSucceed = true;
                }
            }

            return didValidationSucceed;
        }

        #endregion
    }
}
