/*
 * Drives one receiver DisplayPort output through a chain of native video modules: a display fed by
 * a compositor, which combines a backdrop drawing, an overlay drawing, a window OSD surface and,
 * when attached, a network client. Audio playback and an on-screen message helper sit beside this
 * chain. Activate creates the modules and links in dependency order. Deactivate disconnects every
 * link before destroying any module. Many public methods return early unless IsActivated is set.
 * Notification and no-signal state live in flags and two one-shot thread-pool timers whose
 * callbacks call back into this class.
 */
using System;
using System.Threading;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;
using Mono.Unix;


namespace Solnerel.Rx
{
    // Interface that let the outside world communicate with (part of) the video processing on the DisplayPort.
    internal class DisplayPortOutputController : IAudioPlaybackOutput, IDisposable
    {
        /// <summary>
        /// Input port numbers on the compositor. Links built in this class put the net client on
        /// port 0, the backdrop on 1, the overlay on 2 and the window OSD on 5. Ports 3 and 4 are
        /// not used by any link created here.
        /// </summary>
        internal static readonly uint NetClientCompositorIndex = 0;
        internal static readonly uint BackdropCompositorIndex = 1;
        internal static readonly uint OverlayCompositorIndex = 2;
        internal static readonly uint CenterMessageCompositorIndex = 3;
        internal static readonly uint BottomMessageCompositorIndex = 4;
        internal static readonly uint WindowOSDCompositorIndex = 5;

        /// <summary>
        /// The static constructor assigns these z-orders. The backdrop gets 0, so it is the bottom
        /// layer. Overlay, center message, bottom message and window OSD get the four highest uint
        /// values, in that ascending order.
        /// </summary>
        internal static readonly uint BackdropCompositorZOrder;

        internal static readonly uint OverlayCompositorZOrder;
        internal static readonly uint CenterMessageCompositorZOrder;
        internal static readonly uint BottomMessageCompositorZOrder;
        internal static readonly uint WindowOSDCompositorZOrder;

        private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(typeof(DisplayPortOutputController)));

        /// <summary>
        /// Localized through Catalog when the type is initialized. UpdateStabilizeLatency writes it
        /// into the display's resync message each time stabilized latency is enabled.
        /// </summary>
        private static readonly string ResynchronizationTitle = Catalog.GetString("Synchronization in progress");
        /// <summary>
        /// Delay before a notification timer fires. It is used for every auto-hide and for the
        /// switch from temporary to regular notification lines.
        /// </summary>
        private static TimeSpan timerInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Only XSmall is read in this class. It is the divisor that sizes the watermark band in
        /// CreateWindowOSDToCompositorLink.
        /// </summary>
        private enum ScreenWidthFontRatio : int { XSmall = 18, Small = 12, Medium = 9, Large = 6, XLarge = 3 };

        /// <summary>
        /// The static constructor fills this from Receiver.OsdBackgroundColor, so the disconnected
        /// backdrop matches the OSD background.
        /// </summary>
        private static NativeMethods.Xmsl_ArgbPixel backColorRxDisconnected;
        private static NativeMethods.Xmsl_ArgbPixel backColorRxConnected = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0xFF, Red = 0x00, Green = 0x00, Blue = 0x00 }; // RGBA Black color
        private static NativeMethods.Xmsl_ArgbPixel backColorDebug1 = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0xFF, Red = 0x00, Green = 0xFF, Blue = 0xFF }; // RGBA BEDSIDE color (0x00FFFF)
        private static NativeMethods.Xmsl_ArgbPixel backColorDebug2 = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0xFF, Red = 0xEB, Green = 0xB7, Blue = 0x3F }; // RGBA TABLE color (0xEBB73F)
        private static NativeMethods.Xmsl_ArgbPixel backColorUninitialized = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0xFF, Red = 0xFF, Green = 0x69, Blue = 0xB4 }; // RGBA HOTPINK color (FF69B4)
        private static NativeMethods.Xmsl_ArgbPixel overlayColor = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0xFF, Red = 0x00, Green = 0x00, Blue = 0x00 }; // RGBA Black color

        /// <summary>
        /// Allowed frame rate deviation, in parts per million, when stabilized latency is off. 5000
        /// ppm is a 0.5 % difference: 59.94 Hz against a 60 Hz display gives 1000 ppm and still
        /// matches.
        /// </summary>
        private readonly uint normalMaxFpsDiffPpm = 5000;
        /// <summary>
        /// Tolerance used instead when stabilized latency is on. It comes from the constructor's
        /// maxFpsDiffPpm argument.
        /// </summary>
        private readonly uint stabilizedLatencyMaxFpsDiffPpm;

        /// <summary>
        /// Native modules and links owned by this controller. Activate and ConnectClient create
        /// them; Deactivate destroys or drops them and sets them back to null.
        /// </summary>
        private XDisplay display;
        private XCompositor compositor;
        private XDrawing backdropDrawing;
        private XDrawing overlayDrawing;
        private XVideoLink backdropToCompositorLink;
        private XVideoLink overlayToCompositorLink;
        private XVideoLink windowOSDToCompositorLink;
        private XVideoLink compositorToDisplayLink;
        /// <summary>
        /// Present only while a net client is attached. ConnectClient creates it; DisconnectClient,
        /// DisconnectAllClients and Deactivate clear it.
        /// </summary>
        private XVideoLink netClientToCompositorLink;
        /// <summary>
        /// Supplies the window OSD module and its frame size. The controller links it into the
        /// compositor but never creates or destroys it.
        /// </summary>
        private IOsdSurfaceConsumer osdSurface;
        private XSession session;
        private AudioPlayback audioPlayback;
        private BackdropColor backdropColor;
        /// <summary>
        /// Draws center and bottom-right text on the compositor. It is activated after the
        /// compositor exists in Activate and deactivated before the compositor is destroyed in
        /// Deactivate.
        /// </summary>
        private MessageOnDisplay message;
        /// <summary>
        /// Z-order given to the next net client link. SetDefaultCurrentNetClientCompositorZOrder
        /// resets it to 1, which places the client above the backdrop (0) and below the overlay.
        /// </summary>
        private uint currentNetClientCompositorZOrder;
        /// <summary>
        /// One-shot timer that either hides the bottom-right notification or swaps temporary lines
        /// for regular ones. Every show or hide path disposes the previous timer first.
        /// </summary>
        private Timer notificationsMessageTimer;

        private bool isDisposed;

        /// <summary>
        /// One-shot timer for display power management. ConformToSignalLostTimerState creates it
        /// lazily, and its callback raises NoSignalTimerElapsed.
        /// </summary>
        private Timer noSignalTimer;

        /// <summary>
        /// noSignalTimerStarted records that the timer is armed. noSignalTimerElapsed records that
        /// it fired, and it blocks re-arming until a connected client, a stop or Deactivate clears
        /// it.
        /// </summary>
        private bool noSignalTimerStarted;
        private bool noSignalTimerElapsed;
        
        /// <summary>
        /// Last delay seen by ConformToSignalLostTimerState, in minutes. A change re-arms an
        /// already started timer with the new value.
        /// </summary>
        private int displayPowerManagementDelay;
        

        /// <summary>
        /// Only stores configuration and creates the managed audio and message helpers; no native
        /// display module exists until Activate. The backdrop starts as RxDisconnected and the net
        /// client z-order starts at its default.
        /// </summary>
        public DisplayPortOutputController(int portIndex, RxOutputId outputId, XSession session, IOsdSurfaceConsumer osdSurface, uint maxFpsDiffPpm, bool supportsStabilizedLatency)
        {
            PortIndex = portIndex;
            OutputId = outputId;
            this.session = session;
            this.osdSurface = osdSurface;
            this.stabilizedLatencyMaxFpsDiffPpm = maxFpsDiffPpm;
            this.audioPlayback = new AudioPlayback(session, portIndex, AVCombination.VideoAndCompositeAudio);
            this.backdropColor = BackdropColor.RxDisconnected;
            this.SetDefaultCurrentNetClientCompositorZOrder();
            this.message = new MessageOnDisplay(this.session, this.PortIndex);
        }

        /// <summary>
        /// Runs once, before the type is first used. Z-orders are derived from the top down: OSD is
        /// UInt32.MaxValue (4294967295), bottom message 4294967294, center message 4294967293,
        /// overlay 4294967292, and the backdrop is fixed at 0.
        /// </summary>
        static DisplayPortOutputController()
        {
            DisplayPortOutputController.backColorRxDisconnected = new NativeMethods.Xmsl_ArgbPixel
            {
                Alpha = Receiver.OsdBackgroundColor.Alpha,
                Red = Receiver.OsdBackgroundColor.Red,
                Green = Receiver.OsdBackgroundColor.Green,
                Blue = Receiver.OsdBackgroundColor.Blue
            };

            WindowOSDCompositorZOrder = UInt32.MaxValue;
            BottomMessageCompositorZOrder = WindowOSDCompositorZOrder - 1;
            CenterMessageCompositorZOrder = BottomMessageCompositorZOrder - 1;
            OverlayCompositorZOrder = CenterMessageCompositorZOrder - 1;
            BackdropCompositorZOrder = 0;

        }

        /// <summary>
        /// DisplayExistenceChanged is raised on a thread-pool thread, after CreateDisplay succeeds
        /// and again at the end of Deactivate. NoSignalTimerElapsed is raised from the no-signal
        /// timer's callback.
        /// </summary>
        public event EventHandler<DisplayExistenceEventArgs> DisplayExistenceChanged;
        public event EventHandler<Boolean> OSDVisibilityChanged;
        public event EventHandler NoSignalTimerElapsed;

        public Int32 PortIndex { get; private set; }
        public RxOutputId OutputId { get; private set; }
        public Boolean IsActivated { get; private set; }
        public Boolean DoConnect { get; private set; }
        /// <summary>
        /// When true, ConformToPowerManagementState disconnects the compositor from the display.
        /// ConformToSignalLostTimerState sets it back to false when a client link is connected or
        /// power management is disabled.
        /// </summary>
        public Boolean DoMonitorPowerManagement { get; set; } // used for display power management

        /// <summary>
        /// Setting this has no effect by itself. It is read by ConformToOverlayState, by the
        /// notification auto-hide logic and by the no-signal timer logic, the next time one of them
        /// runs.
        /// </summary>
        public Boolean DoShowOverlay { get; set; }
        
        public DisplayPortOutputMessageType MessageType { get; private set; }
        
        public String Uuid { get; private set; }
        /// <summary>
        /// Bit set that combines connection role bits from UpdateConnectionNotification with video
        /// mismatch bits from UpdateStateNotification. GetNotificationsMessages turns it into text.
        /// </summary>
        public DisplayPortOutputNotification NotificationsFlags { get; private set; }
        public MasterConnectionInformations MasterConnectionInformations { get; private set; }
        /// <summary>
        /// Returns 0 instead of throwing when no display module exists or the module no longer
        /// exists natively.
        /// </summary>
        public UInt64 DisplayHandle
        {
            get
            {
                if (this.display?.Exists ?? false)
                    return this.display.Handle;

                return 0;
            }
        }

        public UInt64 AudioPlaybackHandle { get { return audioPlayback.AudioPlaybackHandle; } }

        /// <summary>
        /// Releases only the notification timer. Native modules are released by Deactivate, which
        /// this method does not call.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Builds the native chain in dependency order: display first, then a compositor and two
        /// drawings sharing one frame size and rate, then audio playback and the links, and finally
        /// the stabilized-latency and power settings. A call while already active does nothing.
        /// </summary>
        public void Activate(VideoParameters forcedVideoParameters, Boolean stabilizeLatency, Boolean isAdvancedDisplayModeEnabled = false, VideoMode netClientVideoMode = null)
        {

            if (this.IsActivated == true)
                return;

            using (new IntervalWatch())
            {
                Log.Info($"DisplayPort{this.PortIndex}: Activating...");

                LowLevelReturnCode returnCode = LowLevelReturnCode.NoError;

                // A failed display creation returns before IsActivated is set, so a later Activate
                // call tries again from the start.
                returnCode = CreateDisplay(forcedVideoParameters);

                if (returnCode != LowLevelReturnCode.NoError)
                    return;

                NativeMethods.Xmsl_Size drawingSize;
                NativeMethods.Xmsl_FrameRate drawingFrameRate;
                NativeMethods.Xmsl_PixelFormat compositorPixelFormat;

                // Frame size, rate and pixel format for the compositor and both drawings come from
                // one of three sources. In advanced display mode they come from the net client's
                // video mode; otherwise from the display's current frame info; if that query
                // fails, from the display's effective video parameters with RGB24.
                if (isAdvancedDisplayModeEnabled && netClientVideoMode != null)
                {
                    drawingSize = netClientVideoMode.FrameSize.ToNative();
                    drawingFrameRate = netClientVideoMode.FrameRate.ToNative();
                    compositorPixelFormat = NativeMethods.Xmsl_PixelFormat.eXmslPixFmt_RGB24;
                }
                else
                    if ((returnCode = NativeMethods.Xmsl_GetVideoFrameInfo(this.display.Handle, out drawingSize, out drawingFrameRate, out compositorPixelFormat)) != LowLevelReturnCode.NoError)
                {
                    drawingSize = this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize;
                    drawingFrameRate = this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate;
                    compositorPixelFormat = NativeMethods.Xmsl_PixelFormat.eXmslPixFmt_RGB24;
                }

                // The compositor must exist before the drawings' links and the message helper are
                // set up, since all of them use it.
                returnCode = CreateCompositor(ref drawingSize, ref drawingFrameRate, ref compositorPixelFormat);

                returnCode = CreateBackdropDrawing(ref drawingSize, ref drawingFrameRate);
                returnCode = CreateOverlayDrawing(ref drawingSize, ref drawingFrameRate);

                // Receives the compositor by reference, once the compositor exists.
                message.Activate(ref compositor);

                this.audioPlayback.Create();

                // These calls only configure links. The compositor-to-display link is connected
                // later by ConformToPowerManagementState, and the net client link is added by
                // ConnectClient.
                CreateCompositorToDisplayLink();
                CreateBackdropToCompositorLink();
                CreateOverlayToCompositorLink();
                CreateWindowOSDToCompositorLink();

                // SetBackdropColor repaints only while active, so a color chosen before activation
                // is painted here.
                UpdateBackdropColor();

                // The overlay drawing is linked but not started here. ConformToOverlayState starts
                // it only when a net client link is connected.
                if (!backdropDrawing.IsStarted)
                    backdropDrawing.Start();

                if (!backdropToCompositorLink.IsConnected)
                    backdropToCompositorLink.Connect();

                if (!overlayToCompositorLink.IsConnected)
                    overlayToCompositorLink.Connect();

                if (!windowOSDToCompositorLink.IsConnected)
                    windowOSDToCompositorLink.Connect();

                // UpdateStabilizeLatency returns early until the controller is activated.
                this.IsActivated = true;

                // The compositor-to-display link is still disconnected here.
                // UpdateStabilizeLatency therefore only writes the display's extended parameters
                // and reconnects nothing.
                UpdateStabilizeLatency(stabilizeLatency);

                // Connects the compositor to the display unless DoMonitorPowerManagement is set;
                // in that case the link stays down.
                ConformToPowerManagementState();

                // A receiver already marked as connected before activation shows the ConnectingTo
                // center message right away.
                if (backdropColor == BackdropColor.RxConnected)
                    SetAndShowStateMessage(DisplayPortOutputMessageType.ConnectingTo);

                Log.Info($"DisplayPort{this.PortIndex}: Activated");
            }
        }

        /// <summary>
        /// Tears down in reverse: every connected link is disconnected before any module is
        /// destroyed. Links and modules are then dropped, so a later Activate rebuilds them from
        /// scratch. Listeners get an existence event with handle 0, and the no-signal timer is
        /// discarded.
        /// </summary>
        public void Deactivate()
        {
            if (this.IsActivated == false)
                return;

            using (new IntervalWatch())
            {
                Log.Info($"DisplayPort{this.PortIndex}: Deactivating ...");

                // Each disconnect is guarded, because a link may be null (for example when no
                // client was attached) or already disconnected.
                if (this.netClientToCompositorLink?.IsConnected ?? false)
                    this.netClientToCompositorLink.Disconnect();

                if (this.windowOSDToCompositorLink?.IsConnected ?? false)
                    this.windowOSDToCompositorLink.Disconnect();

                if (this.backdropToCompositorLink?.IsConnected ?? false)
                    this.backdropToCompositorLink.Disconnect();

                if (this.overlayToCompositorLink?.IsConnected ?? false)
                    this.overlayToCompositorLink.Disconnect();

                if (this.compositorToDisplayLink?.IsConnected ?? false)
                    this.compositorToDisplayLink.Disconnect();

                this.notificationsMessageTimer?.Dispose();
                this.notificationsMessageTimer = null;

                // The message helper is deactivated while the compositor it draws on still exists.
                this.message.Deactivate();

                this.netClientToCompositorLink = null;
                this.windowOSDToCompositorLink = null;

                this.backdropToCompositorLink = null;
                this.overlayToCompositorLink = null;
                this.compositorToDisplayLink = null;

                this.audioPlayback.Destroy();

                this.overlayDrawing?.Destroy();
                this.overlayDrawing = null;

                this.backdropDrawing?.Destroy();
                this.backdropDrawing = null;

                this.compositor?.Destroy();
                this.compositor = null;

                this.display?.Destroy();
                this.display = null;

                // Handle 0 with null parameters makes the event's third argument false, which
                // reports that the display is gone.
                this.SignalDisplayExistenceChangedEventOnThreadPool(0, null);

                if (this.noSignalTimer != null)
                {
                    this.noSignalTimer.Dispose();
                    this.noSignalTimer = null;
                }

                // The elapsed flag is cleared so that, after reactivation, the no-signal timer can
                // be armed again.
                this.noSignalTimerElapsed = false;

                this.IsActivated = false;

                Log.Info($"DisplayPort{this.PortIndex}: Deactivated");
            }
        }

        /// <summary>
        /// The bottom-right notification is hidden even when the state message is unchanged and
        /// therefore not redrawn.
        /// </summary>
        public void SetAndShowStateMessage(DisplayPortOutputMessageType messageType, String uuid = null)
        {
            HideNotificationMessage();

            if (this.SetStateMessage(messageType, uuid))
                this.message.ShowCenterMessage(this.ComposeStateMessageText());
        }

        /// <summary>
        /// Returns false and changes nothing when both type and uuid equal the current ones;
        /// callers use the result to decide whether to redraw. For example, two calls with
        /// SignalLost and the same uuid redraw only on the first.
        /// </summary>
        public Boolean SetStateMessage(DisplayPortOutputMessageType messageType, String uuid = null)
        {
            if ((messageType == this.MessageType) && (uuid == this.Uuid))
                return false;

            Log.Debug($"DisplayPort{this.PortIndex}: Message type is {messageType} with uuid {(!String.IsNullOrWhiteSpace(uuid) ? uuid : "null")}");

            this.MessageType = messageType;
            this.Uuid = uuid;

            return true;
        }

        /// <summary>
        /// Uuid becomes String.Empty rather than null, so a later SetStateMessage(NoMessage) with a
        /// null uuid still counts as a change. The return value is whatever the message helper
        /// reports for hiding the center text.
        /// </summary>
        public Boolean HideStateMessages()
        {
            this.MessageType = DisplayPortOutputMessageType.NoMessage;
            this.Uuid = String.Empty;

            return this.message.HideCenterMessage();
        }

        /// <summary>
        /// Keeps only the current bits selected by UpdateStateMask, then adds the mismatch bits
        /// this call requests. Any other bit survives only if this call sets it again.
        /// </summary>
        public void UpdateStateNotification(Boolean frameSizeMismatch, Boolean frameRateMismatch)
        {
            DisplayPortOutputNotification flags = this.NotificationsFlags & DisplayPortOutputNotification.UpdateStateMask;
            if (frameSizeMismatch)
                flags = flags | DisplayPortOutputNotification.UsesFrameSizeMismatch;
            if (frameRateMismatch)
                flags = flags | DisplayPortOutputNotification.UsesFrameRateMismatch;
            this.NotificationsFlags = flags;
        }

        /// <summary>
        /// Same pattern, using UpdateNotificationMask. A guest connection adds IsGuest, plus
        /// CanConnectUsb when allowed; otherwise a master connection adds IsMaster, so the guest
        /// check wins. The master details are stored for GetNotificationsMessages.
        /// </summary>
        public void UpdateConnectionNotification(ConnectionInformations connectionInformations)
        {
            DisplayPortOutputNotification flags = this.NotificationsFlags & DisplayPortOutputNotification.UpdateNotificationMask;
            if (connectionInformations.IsGuestConnection)
            {
                flags = flags | DisplayPortOutputNotification.IsGuest;

                if (connectionInformations.GuestInformations.CanConnectUsb)
                    flags = flags | DisplayPortOutputNotification.CanConnectUsb;
            }
            else
                if (connectionInformations.IsMasterConnection)
                flags = flags | DisplayPortOutputNotification.IsMaster;
            this.NotificationsFlags = flags;

            this.MasterConnectionInformations = connectionInformations?.MasterInformations;
        }

        /// <summary>
        /// Only a connected receiver shows notifications. With the overlay off, a timer with null
        /// state hides the lines after timerInterval; with the overlay on, they stay until hidden
        /// explicitly.
        /// </summary>
        public void ShowNotificationMessage(ConnectionInformations connectionInformations = null)
        {
            if (this.backdropColor != BackdropColor.RxConnected)
                return;

            // Disposes any pending timer before a new one can be created, so only one notification
            // timer is live at a time.
            HideNotificationMessage();

            if (connectionInformations != null)
                UpdateConnectionNotification(connectionInformations);

            String[] notifications = GetNotificationsMessages(this.NotificationsFlags, this.MasterConnectionInformations);

            this.message.ShowBottomRightMessage(notifications);

            // Auto hide confirmation message if the overlay is not there
            if (!this.DoShowOverlay)
                this.notificationsMessageTimer = new Timer(this.NotificationsMessageTimerElapsedHandler, null, DisplayPortOutputController.timerInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Shows the temporary guest-change lines now and hands the regular lines to the timer.
        /// After timerInterval the handler swaps in the regular lines. If the overlay is off, it
        /// then schedules one more timer that hides them.
        /// </summary>
        public void ShowTempNotificationMessage(ConnectionInformations connectionInformations)
        {
            if (this.backdropColor != BackdropColor.RxConnected)
                return;

            HideNotificationMessage();
            UpdateConnectionNotification(connectionInformations);

            String[] tempNotifications = GetNotificationsMessages(this.NotificationsFlags, this.MasterConnectionInformations, true);
            String[] notifications = GetNotificationsMessages(this.NotificationsFlags, this.MasterConnectionInformations, false);
            this.message.ShowBottomRightMessage(tempNotifications);
            this.notificationsMessageTimer = new Timer(this.NotificationsMessageTimerElapsedHandler, notifications, DisplayPortOutputController.timerInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Always clears the timer and the bottom-right text. With resetNotificationMessage, the
        /// flags and master details are also forgotten, so a later ShowNotificationMessage without
        /// arguments shows two empty lines.
        /// </summary>
        public void HideNotificationMessage(Boolean resetNotificationMessage = false)
        {
            this.notificationsMessageTimer?.Dispose();
            this.notificationsMessageTimer = null;
            if (resetNotificationMessage)
            {
                this.NotificationsFlags = DisplayPortOutputNotification.None;
                this.MasterConnectionInformations = null;
            }
            this.message.HideBottomRightMessage();
        }

        /// <summary>
        /// At most one net client link exists. If one is already present, even one marked
        /// disconnected, it is kept, and only overlay, audio and backdrop state are updated. A link
        /// whose Connect fails is dropped, so the next call tries again.
        /// </summary>
        public void ConnectClient(XNetClient netClient, NativeMethods.Xmsl_Size netClientFrameSize, Boolean audioPresent)
        {
            if (this.IsActivated == false)
                return;

            if (this.netClientToCompositorLink == null)
            {
                this.netClientToCompositorLink = CreateNetClientToCompositorLink(netClient, ref netClientFrameSize);

                if (this.netClientToCompositorLink.Connect() != LowLevelReturnCode.NoError)
                    this.netClientToCompositorLink = null;
            }

            this.ConformToOverlayState();

            if (audioPresent)
                audioPlayback.Connect(netClient);

            // The backdrop stops once the client is handled here. DisconnectClient and
            // DisconnectAllClients restart it.
            if (this.backdropDrawing.IsStarted)
                this.backdropDrawing.Stop();
        }

        /// <summary>
        /// Acts only when the connected link's source is the module with the given handle; any
        /// other handle leaves everything unchanged. If the source module no longer exists, the
        /// backdrop restarts and the link is only marked disconnected. The link object then stays
        /// until DisconnectAllClients or Deactivate clears it.
        /// </summary>
        public void DisconnectClient(UInt64 moduleHandle)
        {
            if (this.IsActivated == false)
                return;

            if (this.netClientToCompositorLink?.IsConnected ?? false)
            {
                if (this.netClientToCompositorLink.Source?.Exists ?? false)
                {
                    if (this.netClientToCompositorLink.Source.Handle == moduleHandle)
                    {
                        // The backdrop is restarted before the client link goes down, so the
                        // compositor already has the backdrop input running when the client input
                        // disappears.
                        if (!this.backdropDrawing.IsStarted)
                            this.backdropDrawing.Start();

                        this.netClientToCompositorLink.Disconnect();
                        this.netClientToCompositorLink = null;

                        this.audioPlayback?.Disconnect();

                        if (this.overlayDrawing.IsStarted)
                            this.overlayDrawing.Stop();

                        // Restores the default z-order for the next client link.
                        this.SetDefaultCurrentNetClientCompositorZOrder();
                    }
                }
                else // The device has disappeared.
                {
                    if (!this.backdropDrawing.IsStarted)
                        this.backdropDrawing.Start();

                    this.netClientToCompositorLink.MarkAsDisconnected();
                }
            }
        }

        /// <summary>
        /// Unlike DisconnectClient, this ignores which module is attached. It always forgets the
        /// link, disconnects audio, stops the overlay and resets the z-order.
        /// </summary>
        public void DisconnectAllClients()
        {
            if (this.IsActivated == false)
                return;

            if (!this.backdropDrawing.IsStarted)
                this.backdropDrawing.Start();

            if (this.netClientToCompositorLink?.IsConnected ?? false)
            {
                if (this.netClientToCompositorLink.Source?.Exists ?? false)
                    this.netClientToCompositorLink.Disconnect();
            }

            // Always do that (Netclient is the new owner now, osd surface must disconnect)
            // No matter if still connected or not
            this.netClientToCompositorLink = null;

            this.audioPlayback?.Disconnect();

            if (this.overlayDrawing.IsStarted)
                this.overlayDrawing.Stop();

            this.SetDefaultCurrentNetClientCompositorZOrder();
        }

        /// <summary>
        /// The overlay drawing runs only when DoShowOverlay is set and a net client link is
        /// connected; in every other case it is stopped.
        /// </summary>
        public void ConformToOverlayState()
        {
            if (this.IsActivated == false)
                return;

            if (this.DoShowOverlay && (this.netClientToCompositorLink?.IsConnected ?? false))
            {
                if (!this.overlayDrawing.IsStarted)
                    this.overlayDrawing.Start();
            }
            else
            {
                if (this.overlayDrawing.IsStarted)
                    this.overlayDrawing.Stop();
            }
        }

        /// <summary>
        /// Does not check IsActivated; with a null link both branches do nothing. With power
        /// management off, the expression !link?.IsConnected ?? false is true only for an existing
        /// link that is not connected: a null link yields null, which becomes false.
        /// </summary>
        public void ConformToPowerManagementState()
        {
            if (this.DoMonitorPowerManagement)
            {
                if (this.compositorToDisplayLink?.IsConnected ?? false)
                    this.compositorToDisplayLink.Disconnect();
            }
            else
            {
                if (!this.compositorToDisplayLink?.IsConnected ?? false)
                    this.compositorToDisplayLink.Connect();
            }
            
        }

        /// <summary>
        /// Decides whether the no-signal timer runs. With power management enabled and
        /// shouldBeConnected, the timer is stopped while the overlay shows or a client link is
        /// connected; otherwise it is armed once. With shouldBeConnected false it is stopped. With
        /// power management disabled it is disposed. Example: delay 5 with no client arms a
        /// 5-minute timer, and later calls leave it running.
        /// </summary>
        public void ConformToSignalLostTimerState(Boolean shouldBeConnected, Boolean enableDisplayPowerManagement, Int32 displayPowerManagementDelay)
        {
            if (this.IsActivated == false)
                return;

            if (enableDisplayPowerManagement)
            {
                // This constructor overload creates the timer with no due time, so it does nothing
                // until Change arms it.
                if (this.noSignalTimer == null)
                    this.noSignalTimer = new Timer(this.OnNoSignalTimerElapsed);

                if (shouldBeConnected)
                {
                    // Restart a running timer when the power management delay changes
                    if (this.displayPowerManagementDelay != displayPowerManagementDelay)
                    {
                        // The stored delay is updated even when the timer is not running, so the
                        // next arming uses the new value.
                        this.displayPowerManagementDelay = displayPowerManagementDelay;

                        if (this.noSignalTimerStarted)
                            this.noSignalTimer.Change(TimeSpan.FromMinutes(displayPowerManagementDelay), Timeout.InfiniteTimeSpan);
                    }
                    
                    if (this.DoShowOverlay)
                    {
                        // Change(-1, -1) disables the timer without disposing it, so it can be
                        // re-armed later.
                        this.noSignalTimer.Change(-1, -1);
                        this.noSignalTimerStarted = false;
                        this.noSignalTimerElapsed = false;

                        return;
                    }
                    
                    if (this.netClientToCompositorLink?.IsConnected ?? false)
                    {
                        this.noSignalTimer.Change(-1, -1);

                        this.noSignalTimerStarted = false;
                        this.noSignalTimerElapsed = false;

                        // A connected client also clears DoMonitorPowerManagement, so the next
                        // ConformToPowerManagementState reconnects the display link.
                        this.DoMonitorPowerManagement = false;

                        return;
                    }
                    else
                    {
                        // After receiving the loss signal message.
                        // Start timer again if it never started.
                        // Or if it elapsed and the signal was connected and is now again lost 
                        if (!this.noSignalTimerStarted && !this.noSignalTimerElapsed)
                        {
                            // Due in displayPowerManagementDelay minutes with no period, so it
                            // fires once; a delay of 10 gives a single callback after 10 minutes.
                            this.noSignalTimer.Change(TimeSpan.FromMinutes(displayPowerManagementDelay), Timeout.InfiniteTimeSpan);
                            this.noSignalTimerStarted = true;
                        }                      
                       
                        return;
                    }
               
                }
                else
                    if (this.noSignalTimer != null)
                {
                    this.noSignalTimer.Change(-1, -1);

                    this.noSignalTimerStarted = false;
                    this.noSignalTimerElapsed = false;
                    return;
                }
            }
            else
                if (this.noSignalTimer != null)
            {
                // power management disabled
                this.noSignalTimer.Dispose();
                this.noSignalTimer = null;

                this.noSignalTimerStarted = false;
                this.noSignalTimerElapsed = false;

                this.DoMonitorPowerManagement = false;
            }
        }

        /// <summary>
        /// Repaints only when the color actually changes and the controller is active; otherwise
        /// the next Activate paints the stored value.
        /// </summary>
        public void SetBackdropColor(BackdropColor color)
        {
            if (this.backdropColor == color)
                return;

            this.backdropColor = color;

            if (this.IsActivated)
                this.UpdateBackdropColor();
        }

        /// <summary>
        /// Compares a source mode with the display's effective mode. Sizes must be equal, and rates
        /// may differ up to the ppm tolerance chosen by stabilizeLatency. Example: 30 fps against a
        /// 60 fps display gives a ratio of 0.5, i.e. 500000 ppm, so a rate mismatch is reported.
        /// There is no IsActivated check, so the display must exist.
        /// </summary>
        public Boolean MatchWithDisplayMode(NativeMethods.Xmsl_Size frameSize, Double frameRate, Boolean stabilizeLatency, out Boolean videoModeFrameSizeMismatch, out Boolean videoModeFrameRateMismatch)
        {
            UInt32 maxFpsDiffPpm = stabilizeLatency ? this.stabilizedLatencyMaxFpsDiffPpm : this.normalMaxFpsDiffPpm;

            videoModeFrameSizeMismatch = frameSize != this.display.EffectiveVideoParameters.m_oMode.m_oFrameSize;

            Double fpsRatio = frameRate / this.display.EffectiveVideoParameters.m_oMode.m_oFrameRate.AsDouble();
            // The deviation is |1 - ratio| scaled to ppm: 59.94 / 60 = 0.999 gives 1000 ppm,
            // within the 5000 ppm normal tolerance.
            videoModeFrameRateMismatch = (Math.Abs((1.0 - fpsRatio) * 1000000) > maxFpsDiffPpm);

            // The non-short-circuit | is harmless here, because both out values are already set.
            return !(videoModeFrameSizeMismatch | videoModeFrameRateMismatch);
        }

        /// <summary>
        /// Without a compositor, both sides are compared against default structs, so only a default
        /// size and rate match.
        /// </summary>
        public Boolean MatchWithCompositor(NativeMethods.Xmsl_Size frameSize, NativeMethods.Xmsl_FrameRate frameRate)
        {
            return (frameSize == (this.compositor?.Parameters.m_oFrameSize ?? default(NativeMethods.Xmsl_Size))) &&
                   (frameRate == (this.compositor?.Parameters.m_oFrameRate ?? default(NativeMethods.Xmsl_FrameRate)));
        }

        /// <summary>
        /// Asks the display for the parameters nearest to videoMode. When inactive, it returns
        /// false with default parameters.
        /// </summary>
        public Boolean GetCompatibleVideoParameters(NativeMethods.Xmsl_VideoMode videoMode, out NativeMethods.Xmsl_VideoParameters videoParameters)
        {
            if (!this.IsActivated)
            {
                videoParameters = new NativeMethods.Xmsl_VideoParameters();

                return false;
            }

            return this.display.GetNearestVideoParam(ref videoMode, out videoParameters) == LowLevelReturnCode.NoError;
        }

        /// <summary>
        /// Returns null when inactive. Otherwise it also reports whether Activate was given forced
        /// parameters.
        /// </summary>
        public VideoParameters GetEffectiveVideoParameters(out Boolean areVideoParametersForced)
        {
            if (!this.IsActivated)
            {
                areVideoParametersForced = false;

                return null;
            }

            areVideoParametersForced = this.display.Parameters.m_bForceVideoParams;

            return this.display.EffectiveVideoParameters.ToManaged();
        }

        /// <summary>
        /// Toggles the ResyncDisplay flag in the display's extended parameters only when the
        /// requested state differs from the current flag. The compositor-to-display link is
        /// disconnected around the change and reconnected only if it was connected before, so a
        /// link left down by power management stays down.
        /// </summary>
        public void UpdateStabilizeLatency(Boolean enable)
        {
            if (!this.IsActivated)
                return;

            Boolean wasCompositorToDisplayLinkConnected = false;

            // The current state is read from the display's own flags, not from a field here, so
            // repeating the same value logs nothing and touches no link.
            Boolean stabilizeLatencyWasEnabled = this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams.HasFlag(NativeMethods.DisplayExActiveParams.ResyncDisplay);

            if (enable && !stabilizeLatencyWasEnabled)
            {
                Log.Info($"DisplayPort{this.PortIndex}: Stabilized latency changed from is enabled = {stabilizeLatencyWasEnabled} to {enable}");

                if (this.compositorToDisplayLink.IsConnected)
                {
                    this.compositorToDisplayLink.Disconnect();
                    wasCompositorToDisplayLinkConnected = true;
                }

                // The localized title is written as the resync message every time the mode is
                // enabled.
                this.display.ExtendedParameters.m_oDisplayParamEx.m_oResyncDisplay.m_szMessage = ResynchronizationTitle;
                this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams |= NativeMethods.DisplayExActiveParams.ResyncDisplay;
                this.display.SetExtendedParametersBeforeStart();

            }
            else
            if (!enable & stabilizeLatencyWasEnabled)
            {
                Log.Info($"DisplayPort{this.PortIndex}: Stabilized latency changed from is enabled = {stabilizeLatencyWasEnabled} to {enable}");

                if (this.compositorToDisplayLink.IsConnected)
                {
                    this.compositorToDisplayLink.Disconnect();
                    wasCompositorToDisplayLinkConnected = true;
                }

                this.display.ExtendedParameters.m_oDisplayParamEx.m_uiActiveParams &= ~NativeMethods.DisplayExActiveParams.ResyncDisplay;
                this.display.SetExtendedParametersBeforeStart();
            }

            if (wasCompositorToDisplayLinkConnected)
            {
                Log.Info($"DisplayPort{this.PortIndex}: Reconnecting compositor to apply change of stabilize latency");
                this.compositorToDisplayLink.Connect();
            }
        }

        /// <summary>
        /// isDisposed makes repeated calls no-ops. Cleanup happens only when disposing is true.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    this.notificationsMessageTimer?.Dispose();
                    this.notificationsMessageTimer = null;
                }

                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Always returns exactly two lines, either of which may be empty. Temporary lines exist
        /// only for masters: guests who just left on the first line, guests who just joined on the
        /// second. Regular lines show the role first and any size or rate mismatch second. Example:
        /// IsGuest, CanConnectUsb and both mismatch bits give GuestTitle and FrameSizeAndRateTitle.
        /// </summary>
        private static String[] GetNotificationsMessages(DisplayPortOutputNotification notification, MasterConnectionInformations masterConnectionInformations, Boolean isTemporary = false)
        {
            String connectionMessage = String.Empty;
            String secondLineMessage = String.Empty;

            if (isTemporary)
            {
                if (notification.HasFlag(DisplayPortOutputNotification.IsMaster))
                {
                    // masterConnectionInformations is dereferenced whenever IsMaster is set, so it
                    // must be non-null in that case.
                    if (!String.IsNullOrEmpty(masterConnectionInformations.NewDisconnectedGuests))
                        connectionMessage = String.Format(DisplayMessageExtensions.NewDisconnectedGuestsMessageFormat, masterConnectionInformations.NewDisconnectedGuests);
                    if (!String.IsNullOrEmpty(masterConnectionInformations.NewConnectedGuests))
                        secondLineMessage = String.Format(DisplayMessageExtensions.NewConnectedGuestsMessageFormat, masterConnectionInformations.NewConnectedGuests);
                }
            }
            else
            {
                if (notification.HasFlag(DisplayPortOutputNotification.IsGuest))
                {
                    if (notification.HasFlag(DisplayPortOutputNotification.CanConnectUsb))
                        connectionMessage = DisplayMessageExtensions.GuestTitle;
                    else
                        connectionMessage = DisplayMessageExtensions.GuestNoUsbTitle;
                }
                else
                    if (notification.HasFlag(DisplayPortOutputNotification.IsMaster))
                {
                    connectionMessage = String.Format(DisplayMessageExtensions.GuestsCountMessageFormat, masterConnectionInformations.GuestsCount);
                }
                // Both mismatch bits together take precedence over either bit alone.
                if (notification.HasFlag(DisplayPortOutputNotification.UsesFrameSizeMismatch) && notification.HasFlag(DisplayPortOutputNotification.UsesFrameRateMismatch))
                    secondLineMessage = DisplayMessageExtensions.FrameSizeAndRateTitle;
                else if (notification.HasFlag(DisplayPortOutputNotification.UsesFrameSizeMismatch))
                    secondLineMessage = DisplayMessageExtensions.FrameSizeTitle;
                else if (notification.HasFlag(DisplayPortOutputNotification.UsesFrameRateMismatch))
                    secondLineMessage = DisplayMessageExtensions.FrameRateTitle;
            }
            return new String[] { connectionMessage, secondLineMessage };
        }

        /// <summary>
        /// Sets RGB24 input and the m_bFullRgbYuvBt709 flag. When forced parameters are given they
        /// are flagged, so GetEffectiveVideoParameters can report them. Extended parameters are
        /// pushed and listeners notified only when creation succeeds.
        /// </summary>
        private LowLevelReturnCode CreateDisplay(VideoParameters forcedVideoParameters)
        {
            this.display = new XDisplay(this.session, this.PortIndex) { Name = $"DisplayPort{this.PortIndex}.Display" };

            this.display.Parameters.m_uiPortIndex = (UInt32)this.PortIndex;
            this.display.Parameters.m_eInPixelFormat = NativeMethods.Xmsl_PixelFormat.eXmslPixFmt_RGB24;

            this.display.Parameters.m_eOutPixelFormat = NativeMethods.Xmsl_PixelFormat.eXmslPixFmt_Invalid;

            this.display.Parameters.m_bFullRgbYuvBt709 = true;

            if (forcedVideoParameters != null)
            {
                this.display.Parameters.m_bForceVideoParams = true;
                this.display.Parameters.m_oVideoParams = forcedVideoParameters.ToNative();
            }

            LowLevelReturnCode returnCode = this.display.Create();
            Log.Debug($"DisplayPort{this.PortIndex}: CreateDisplay " +
                (returnCode == LowLevelReturnCode.NoError ? $"succeeded - {this.display.ID} #{this.display.Handle}" : "returned " + returnCode));

            if (returnCode == LowLevelReturnCode.NoError)
            {
                // Pushes the display's extended parameters right after creation;
                // UpdateStabilizeLatency later changes them through the same call.
                this.display.SetExtendedParametersBeforeStart();
                this.SignalDisplayExistenceChangedEventOnThreadPool(this.display.Handle, this.display.EffectiveVideoParameters.ToManaged());
            }

            return returnCode;
        }


        /// <summary>
        /// Uses the compositor's size and rate. The backdrop is left unpainted here;
        /// UpdateBackdropColor colors it later in Activate.
        /// </summary>
        private LowLevelReturnCode CreateBackdropDrawing(ref NativeMethods.Xmsl_Size drawingSize, ref NativeMethods.Xmsl_FrameRate drawingFrameRate)
        {
            this.backdropDrawing = new XDrawing(this.session) { Name = $"DisplayPort{this.PortIndex}.BackdropDrawing" };

            this.backdropDrawing.Parameters.m_oFrameSize = drawingSize;
            this.backdropDrawing.Parameters.m_oFrameRate = drawingFrameRate;

            return this.backdropDrawing.Create();
        }

        /// <summary>
        /// Unlike the backdrop, the overlay is painted once at creation with overlayColor, and this
        /// class never repaints it.
        /// </summary>
        private LowLevelReturnCode CreateOverlayDrawing(ref NativeMethods.Xmsl_Size drawingSize, ref NativeMethods.Xmsl_FrameRate drawingFrameRate)
        {
            this.overlayDrawing = new XDrawing(this.session) { Name = $"DisplayPort{this.PortIndex}.OverlayDrawing" };

            this.overlayDrawing.Parameters.m_oFrameSize = drawingSize;
            this.overlayDrawing.Parameters.m_oFrameRate = drawingFrameRate;

            LowLevelReturnCode returnCode = this.overlayDrawing.Create();
            if (returnCode != LowLevelReturnCode.NoError)
                return returnCode;

            return this.UpdateDrawingColor(this.overlayDrawing, ref overlayColor);
        }

        /// <summary>
        /// Creates the compositor with a fully transparent background (alpha 0), then enables low
        /// latency with a slice count of 1. If Create fails, the extended parameters are skipped
        /// and the failing code is returned.
        /// </summary>
        private LowLevelReturnCode CreateCompositor(ref NativeMethods.Xmsl_Size compositorSize, ref NativeMethods.Xmsl_FrameRate compositorFrameRate, ref NativeMethods.Xmsl_PixelFormat compositorPixelFormat)
        {
            this.compositor = new XCompositor(this.session) { Name = $"DisplayPort{this.PortIndex}.Compositor" };

            this.compositor.Parameters.m_oBkColor = new NativeMethods.Xmsl_ArgbPixel { Alpha = 0x00, Red = 0x00, Green = 0x00, Blue = 0x00 };
            this.compositor.Parameters.m_oFrameSize = compositorSize;
            this.compositor.Parameters.m_oFrameRate = compositorFrameRate;
            this.compositor.Parameters.m_oPixFmt = compositorPixelFormat;

            LowLevelReturnCode returnCode = this.compositor.Create();
            if (returnCode != LowLevelReturnCode.NoError)
                return returnCode;

            Log.Debug($"DisplayPort{this.PortIndex}: Created compositor, frame size = {compositorSize}, frame rate = {compositorFrameRate}, pixel format = {compositorPixelFormat}");

            this.compositor.ExtendedParameters.m_oCompositorParamEx.m_uiActiveParams =
                NativeMethods.CompositorExActiveParams.LowLatencyLevel | NativeMethods.CompositorExActiveParams.LowLatencyEnabled;
            this.compositor.ExtendedParameters.m_oCompositorParamEx.m_oLowLatency.m_uiSliceCount = 1;

            return this.compositor.SetExtendedParametersBeforeStart();
        }

        /// <summary>
        /// The backdrop is the bottom layer: port 1, z-order 0.
        /// </summary>
        private void CreateBackdropToCompositorLink()
        {
            this.backdropToCompositorLink = new XVideoLink() { Name = $"DisplayPort{this.PortIndex}.BackdropVideoLink" };

            this.backdropToCompositorLink.Source = this.backdropDrawing;
            this.backdropToCompositorLink.Destination = this.compositor;

            this.backdropToCompositorLink.DestinationPortIndex = DisplayPortOutputController.BackdropCompositorIndex;
            this.backdropToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.MaxUpFps |
                                                                        NativeMethods.ModLinkVideoActiveParams.ZOrder;
            this.backdropToCompositorLink.Parameters.m_uiZOrder = DisplayPortOutputController.BackdropCompositorZOrder;
        }

        /// <summary>
        /// The overlay uses port 2, just below the message and OSD z-orders. Its link also enables
        /// clipping and sets a transparency value of 500.
        /// </summary>
        private void CreateOverlayToCompositorLink()
        {
            this.overlayToCompositorLink = new XVideoLink() { Name = $"DisplayPort{this.PortIndex}.OverlayVideoLink" };

            this.overlayToCompositorLink.Source = this.overlayDrawing;
            this.overlayToCompositorLink.Destination = this.compositor;

            this.overlayToCompositorLink.DestinationPortIndex = DisplayPortOutputController.OverlayCompositorIndex;
            this.overlayToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.Clip |
                                                                       NativeMethods.ModLinkVideoActiveParams.ZOrder;
            this.overlayToCompositorLink.Parameters.m_uiZOrder = DisplayPortOutputController.OverlayCompositorZOrder;
            this.overlayToCompositorLink.Parameters.m_uiTransparency = 500;
        }

        /// <summary>
        /// Links the OSD surface to port 5 at the top z-order. The surface is centered and scaled
        /// to fit the drawing frame, and fades in over 150 ms.
        /// </summary>
        private void CreateWindowOSDToCompositorLink()
        {
            this.windowOSDToCompositorLink = new XVideoLink() { Name = $"DisplayPort{this.PortIndex}.OSDToCompositorVideoLink" };

            this.windowOSDToCompositorLink.Source = this.osdSurface.Module;
            this.windowOSDToCompositorLink.Destination = this.compositor;

            this.windowOSDToCompositorLink.DestinationPortIndex = DisplayPortOutputController.WindowOSDCompositorIndex;
            NativeMethods.Xmsl_Size osdSurfaceSize = osdSurface.Size;
            NativeMethods.Xmsl_Size drawingSize = this.backdropDrawing.Parameters.m_oFrameSize;

            var scale = 1.0;

            // When a frame exceeds 1920x1080 in both dimensions, the OSD scales up by the smaller
            // of the two ratios. For example, 3840x2160 gives min(2, 2) = 2, and 2560x1440 gives
            // about 1.33.
            if (drawingSize.m_uiWidth > 1920 && drawingSize.m_uiHeight > 1080)
            {
                scale = Math.Min(drawingSize.m_uiWidth / 1920.0, drawingSize.m_uiHeight / 1080.0);
            }
            else
            {
                // Otherwise room is reserved for a watermark band 5 × frame height / 18 pixels
                // high, and the OSD shrinks only if surface plus band does not fit. Example: a
                // 1280x720 frame gives a 200-pixel band; a 1024x600 surface then needs 1024x800,
                // so fx = 1.25, fy = 0.9 and scale = 0.9.
                var wattermarkSize = (int)(5.0 * drawingSize.m_uiHeight / (double)ScreenWidthFontRatio.XSmall);
                var watermarkSize = new NativeMethods.Xmsl_Size(0, (uint)wattermarkSize);
                var targetWidth = osdSurfaceSize.m_uiWidth + watermarkSize.m_uiWidth;
                var targetHeight = osdSurfaceSize.m_uiHeight + watermarkSize.m_uiHeight;

                if (drawingSize.m_uiWidth < targetWidth ||
                    drawingSize.m_uiHeight < targetHeight)
                {
                    var fx = drawingSize.m_uiWidth / (double)targetWidth;
                    var fy = drawingSize.m_uiHeight / (double)targetHeight;

                    scale = Math.Min(fx, fy);
                }
            }



            // Centers the scaled surface; the cast to int happens before the division by 2. With
            // the example above, x = (int)(1280 - 921.6) / 2 = 179, y = (720 - 540) / 2 = 90, and
            // the size is 921x540.
            this.windowOSDToCompositorLink.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect
            {
                m_oPos = new NativeMethods.Xmsl_Pos(
                    (int)(drawingSize.m_uiWidth - scale * osdSurfaceSize.m_uiWidth) / 2,
                    (int)(drawingSize.m_uiHeight - scale * osdSurfaceSize.m_uiHeight) / 2),
                m_oSize = new NativeMethods.Xmsl_Size(
                    (uint)(osdSurfaceSize.m_uiWidth * scale),
                    (uint)(osdSurfaceSize.m_uiHeight * scale))
            };

            // Bilinear scaling is enabled only when the scale differs from 1 by more than 1 %;
            // otherwise the active flags start empty.
            if (Math.Abs(1 - scale) > 0.01)
            {
                this.windowOSDToCompositorLink.Parameters.m_eScaleType = NativeMethods.Xmsl_ScaleType.eXmslScaleType_Bilinear;
                this.windowOSDToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.ScaleType;
            }
            else
                this.windowOSDToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.None;

            this.windowOSDToCompositorLink.Parameters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.MaxUpFps |
                                                                          NativeMethods.ModLinkVideoActiveParams.ForceStreaming |
                                                                          NativeMethods.ModLinkVideoActiveParams.ZOrder |
                                                                          NativeMethods.ModLinkVideoActiveParams.DstRect;
            this.windowOSDToCompositorLink.Parameters.m_uiZOrder = DisplayPortOutputController.WindowOSDCompositorZOrder;
            this.windowOSDToCompositorLink.Transition.m_eStartVte = NativeMethods.Xmsl_VideoTransitEffect.eXmslVideoTransitEffect_FadeIn;
            this.windowOSDToCompositorLink.Transition.m_uiVteDurationMsec = 150;
        }

        /// <summary>
        /// Targets display port 0 with forced streaming. ConformToPowerManagementState connects it,
        /// and UpdateStabilizeLatency may disconnect and reconnect it.
        /// </summary>
        private void CreateCompositorToDisplayLink()
        {
            this.compositorToDisplayLink = new XVideoLink() { Name = $"DisplayPort{this.PortIndex}.CompositorToDisplayLink" };

            this.compositorToDisplayLink.Source = this.compositor;
            this.compositorToDisplayLink.Destination = this.display;

            this.compositorToDisplayLink.DestinationPortIndex = 0;
            this.compositorToDisplayLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.ForceStreaming;
        }

        /// <summary>
        /// Builds, but does not connect, the link from the net client to port 0 at the current net
        /// client z-order. If the client's frame size differs from the compositor's, the source is
        /// scaled with the Merge type into a rectangle covering the whole compositor frame; equal
        /// sizes clear those flags.
        /// </summary>
        private XVideoLink CreateNetClientToCompositorLink(XNetClient netClient, ref NativeMethods.Xmsl_Size netClientFrameSize)
        {
            var netClientToCompositorLink = new XVideoLink() { Name = $"DisplayPort{this.PortIndex}.NetClientToCompositorVideoLink" };

            netClientToCompositorLink.Source = netClient;
            netClientToCompositorLink.Destination = compositor;

            netClientToCompositorLink.DestinationPortIndex = DisplayPortOutputController.NetClientCompositorIndex;
            netClientToCompositorLink.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.MaxUpFps |
                                                                    NativeMethods.ModLinkVideoActiveParams.ForceStreaming |
                                                                    NativeMethods.ModLinkVideoActiveParams.ZOrder;

            netClientToCompositorLink.Parameters.m_uiZOrder = this.currentNetClientCompositorZOrder;

            if (this.compositor.Parameters.m_oFrameSize != netClientFrameSize)
            {
                // Scale the source to match compositor
                netClientToCompositorLink.Parameters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.ScaleType |
                                                                         NativeMethods.ModLinkVideoActiveParams.DstRect;
                netClientToCompositorLink.Parameters.m_eScaleType = NativeMethods.Xmsl_ScaleType.eXmslScaleType_Merge;
                netClientToCompositorLink.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect
                {
                    m_oPos = { m_iX = 0, m_iY = 0, },
                    m_oSize = this.compositor.Parameters.m_oFrameSize
                };
            }
            else
                netClientToCompositorLink.Parameters.m_uiActiveParams &= ~(NativeMethods.ModLinkVideoActiveParams.ScaleType |
                                                                           NativeMethods.ModLinkVideoActiveParams.DstRect);

            return netClientToCompositorLink;
        }

        /// <summary>
        /// The event arguments are built on the calling thread, and the handlers run later on a
        /// thread-pool thread. Activate and Deactivate therefore do not wait for them, and a
        /// handler may run after the controller has changed state again.
        /// </summary>
        private void SignalDisplayExistenceChangedEventOnThreadPool(UInt64 displayHandle, VideoParameters videoParameters)
        {
            var info = new DisplayExistenceEventArgs(this.PortIndex, displayHandle, videoParameters != null, videoParameters);
            ThreadPool.QueueUserWorkItem((obj) => { this.DisplayExistenceChanged?.Invoke(this, info); });
        }

        /// <summary>
        /// Maps the current backdropColor to one of the static colors. Uninitialized and any
        /// unlisted value both paint the Uninitialized color.
        /// </summary>
        private LowLevelReturnCode UpdateBackdropColor()
        {
            switch (this.backdropColor)
            {
                case BackdropColor.RxConnected:
                    return this.UpdateDrawingColor(this.backdropDrawing, ref DisplayPortOutputController.backColorRxConnected);

                case BackdropColor.RxDisconnected:
                    return this.UpdateDrawingColor(this.backdropDrawing, ref DisplayPortOutputController.backColorRxDisconnected);

                case BackdropColor.Debug1:
                    return this.UpdateDrawingColor(this.backdropDrawing, ref DisplayPortOutputController.backColorDebug1);

                case BackdropColor.Debug2:
                    return this.UpdateDrawingColor(this.backdropDrawing, ref DisplayPortOutputController.backColorDebug2);

                case BackdropColor.Uninitialized:
                default:
                    return this.UpdateDrawingColor(this.backdropDrawing, ref DisplayPortOutputController.backColorUninitialized);
            }
        }

        /// <summary>
        /// Fills a rectangle the size of the drawing's frame at the default position with the
        /// color, then flushes the drawing. If the fill fails, its code is returned and the flush
        /// is skipped.
        /// </summary>
        private LowLevelReturnCode UpdateDrawingColor(XDrawing drawing, ref NativeMethods.Xmsl_ArgbPixel backColor)
        {
            if ((drawing == null) || !drawing.Exists)
            {
                Log.Warn($"DisplayPort{this.PortIndex}: XDrawing module {drawing.Name} is null or does not exists");

                return LowLevelReturnCode.InvalidPointer;
            }

            var rect = new NativeMethods.Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };
            LowLevelReturnCode returnCode = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref rect, ref backColor);

            Log.Debug($"DisplayPort{this.PortIndex}: Xmsl_DrawSolidRectangle in {drawing.Name} returned {returnCode}");

            if (returnCode != LowLevelReturnCode.NoError)
                return returnCode;

            returnCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);

            Log.Debug($"DisplayPort{this.PortIndex}: Xmsl_FlushDrawing of {drawing.Name} returned {returnCode}");

            return returnCode;
        }

        /// <summary>
        /// Uses OverlayCompositorIndex - 1, i.e. 2 - 1 = 1, as the z-order: above the backdrop's 0
        /// and far below the overlay's UInt32.MaxValue - 3.
        /// </summary>
        private void SetDefaultCurrentNetClientCompositorZOrder()
        {
            this.currentNetClientCompositorZOrder = DisplayPortOutputController.OverlayCompositorIndex - 1;
        }

        /// <summary>
        /// Runs on a thread-pool thread. The elapsed flag is set after the handlers return, and it
        /// stops ConformToSignalLostTimerState from re-arming the timer until a reset clears it.
        /// </summary>
        private void OnNoSignalTimerElapsed(Object state)
        {
            NoSignalTimerElapsed?.Invoke(this, new EventArgs());

            this.noSignalTimerElapsed = true;
        }

        /// <summary>
        /// Handles both timer kinds. A null state hides the notification. A string array shows
        /// those regular lines and, if the overlay is off, starts one more timer with null state
        /// that hides them later.
        /// </summary>
        private void NotificationsMessageTimerElapsedHandler(Object state)
        {
            if (state == null)
                this.HideNotificationMessage();
            else
            {
                if (state is String[] notifications)
                {
                    this.notificationsMessageTimer?.Dispose();
                    this.notificationsMessageTimer = null;

                    this.message.ShowBottomRightMessage(notifications);

                    // Auto hide confirmation message if the overlay is not there
                    if (!this.DoShowOverlay)
                        this.notificationsMessageTimer = new Timer(this.NotificationsMessageTimerElapsedHandler, null, DisplayPortOutputController.timerInterval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Returns one string per displayed line. ConnectingTo, NotPresent and SignalLost texts use
        /// the uuid and are split on Environment.NewLine. FailSecure and UnavailableNetwork give a
        /// single line. NoMessage and unknown types log and return one empty line.
        /// </summary>
        private String[] ComposeStateMessageText()
        {
            var messageTexts = new[] {String.Empty};

            switch (this.MessageType)
            {
                case DisplayPortOutputMessageType.ConnectingTo:
                case DisplayPortOutputMessageType.NotPresent:
                case DisplayPortOutputMessageType.SignalLost:
                    messageTexts = DisplayMessageExtensions.GetText(this.MessageType, this.Uuid).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    break;

                case DisplayPortOutputMessageType.FailSecure:
                case DisplayPortOutputMessageType.UnavailableNetwork:
                    // SetValue puts the text into the only slot of the default one-element array.
                    messageTexts.SetValue(DisplayMessageExtensions.GetText(this.MessageType), 0);
                    break;

                case DisplayPortOutputMessageType.NoMessage:
                    DisplayPortOutputController.Log.Info("No message to show.");
                    break;

                default:
                    DisplayPortOutputController.Log.Warn($"Unknown message type {this.MessageType}.");
                    break;
            }

            return messageTexts;
        }
    }
}
