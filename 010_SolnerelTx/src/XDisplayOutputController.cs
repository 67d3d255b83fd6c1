using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.XDirect;

using Utilities.Device;

using static Solnerel.Device.NativeImports;
using static Solnerel.Device.NativeMacros;
using static Solnerel.Device.NativeMethods;

using LabelType = KVM.Types.LabelType;
using PimProtocolType = KVM.Types.PimProtocolType;

namespace Solnerel.Tx;

/// <summary>
/// XDisplayController that manages the local console output.
/// </summary>
public sealed class XDisplayOutputController : IDisposable
{
    /// <summary>
    /// The class logger.
    /// </summary>
    private static readonly LoggerExt Log = new(NLog.LogManager.GetCurrentClassLogger());

    /// <summary>
    /// Number used as sync group for video modules.
    /// </summary>
    private static readonly uint SyncGroupId = 93;

    /// <summary>
    /// Background color of the selected layout.
    /// </summary>
    private static Xmsl_ArgbPixel compositorColor = new() { Alpha = 0xFF, Red = 0x00, Green = 0x00, Blue = 0x00 };

    /// <summary>
    /// The file extension of the capture.
    /// </summary>
    private const string CompositorCaptureExtensionFile = ".png";

    /// <summary>
    /// The folder path of the captures.
    /// </summary>
    private const string CaptureFolderDir = "/tmp/previews";

    /// <summary>
    /// The video port index.
    /// </summary>
    /// <value>
    /// The video port index.
    /// </value>
    private readonly int videoPortIndex;

    /// <summary>
    /// The session.
    /// </summary>
    private readonly XSession session;

    /// <summary>
    /// The audio playback.
    /// </summary>
    private readonly AudioPlayback audioPlayback;

    /// <summary>
    /// The capture client by port index.
    /// </summary>
    private readonly Dictionary<int, ICaptureClient> captureClientByPortIndex;

    /// <summary>
    /// The capture file path.
    /// </summary>
    /// <value>
    /// The capture file path.
    /// </value>
    private readonly string captureFilePath;

    /// <summary>
    /// A value indicating whether this instance is present.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is present; otherwise, <c>false</c>.
    /// </value>
    private bool isPresent;

    /// <summary>
    /// A value indicating whether this instance is enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
    /// </value>
    private bool isEnabled;

    /// <summary>
    /// The display.
    /// </summary>
    private XWindowDisplay? display;

    /// <summary>
    /// The compositor.
    /// </summary>
    private XCompositor? compositor;

    /// <summary>
    /// The compositor to display link.
    /// </summary>
    private XVideoLink? compositorToDisplayLink;

    /// <summary>
    /// The capture to compositor link.
    /// </summary>
    private XVideoLink? captureToCompositorLink;

    /// <summary>
    /// The no signal image drawing module.
    /// </summary>
    private XDrawing? noSignalDrawing;

    /// <summary>
    /// The no signal drawing to compositor link.
    /// </summary>
    private XVideoLink? noSignalDrawingToCompositorLink;

    /// <summary>
    /// Track whether Dispose has been called.
    /// </summary>
    private int disposedValue;

    /// <summary>
    /// The input source identifier, other than 'PimScan Main'.
    /// </summary>
    private LocalConsoleInputSourceId inputSourceId;

    /// <summary>
    /// Initializes a new instance of the <see cref="XDisplayOutputController"/> class.
    /// </summary>
    /// <param name="videoPortIndex">The video port index.</param>
    /// <param name="audioPortIndex">The audio port index.</param>
    /// <param name="session">The session.</param>
    /// <param name="captureClientByPortIndex">The capture client by port index.</param>
    /// <param name="fileNamePrefix">The file name prefix.</param>
    public XDisplayOutputController(
        int videoPortIndex,
        int audioPortIndex,
        XSession session,
        Dictionary<int, ICaptureClient> captureClientByPortIndex,
        string fileNamePrefix)
    {
        this.videoPortIndex = videoPortIndex;
        this.session = session;
        this.captureClientByPortIndex = captureClientByPortIndex;

        this.audioPlayback = new AudioPlayback(session, audioPortIndex, AVCombination.LocalConsole);

        // For prefix "Tx1" this gives "/tmp/previews/Tx1_LO.png".
        this.captureFilePath = Path.Combine(CaptureFolderDir, fileNamePrefix + "_LO" + CompositorCaptureExtensionFile);
    }

    /// <summary>
    /// Use IDisposable pattern described at
    /// http://msdn.microsoft.com/en-us/library/b1yfkh5e%28VS.100%29.aspx for additional information.
    /// </summary>
    ~XDisplayOutputController()
    {
        // Finalizer path only sets the disposed flag; it does not deactivate.
        Dispose(false);
    }

    /// <summary>
    /// Occurs when the side bar, multi-view or reconfigure window displays are created or closed.
    /// </summary>
    /// <remarks>
    /// If the window display is created, in the event the Video Parameters of the created window display are passed as well.
    /// </remarks>
    public event EventHandler<EventArgs<(int, bool, Types.VideoParameters?)>>? DisplayExistenceChanged;

    /// <summary>
    /// Gets a value indicating whether this instance is activated.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is activated; otherwise, <c>false</c>.
    /// </value>
    public bool IsActivated { get; private set; }

    /// <summary>
    /// Gets or sets the index of the selected capture port.
    /// </summary>
    /// <value>
    /// The index of the selected capture port.
    /// </value>
    public int SelectedCapturePortIndex { get; private set; }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);

        // Native modules are already released by Dispose(true), so finalization is not needed.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Update the presence of the display output.
    /// </summary>
    /// <param name="isPresent">A value indicating whether this instance is present.</param>
    internal void UpdatePresence(bool isPresent)
    {
        this.isPresent = isPresent;
        ConformToState();
    }

    /// <summary>
    /// Sets the state of the enable.
    /// </summary>
    /// <param name="isEnabled">A value indicating whether this instance is enabled.</param>
    internal void SetEnableState(bool isEnabled)
    {
        this.isEnabled = isEnabled;
        ConformToState();
    }

    /// <summary>
    /// Go to the appropriate state based on the preferred configuration.
    /// </summary>
    internal void ConformToState()
    {
        // Both flags must be true to show anything. Activate returns early when already active, so
        // repeated calls are harmless. ConformToCaptureState returns early if activation failed.
        if (this.isPresent && this.isEnabled)
        {
            Activate();

            ConformToCaptureState();
        }
        else
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Go to the next capture in the list.
    /// </summary>
    internal void MoveNextCapture()
    {
        if (IsActivated == false)
        {
            return;
        }

        // Wraps around, e.g. with 4 clients index 3 goes to 0. Requires at least one capture
        // client; with none the modulo throws DivideByZeroException.
        var selectedIndex = ComputeNextCaptureIndex(SelectedCapturePortIndex);

        MoveToCapture(selectedIndex);
    }

    /// <summary>
    /// Sets the capture to be displayed.
    /// </summary>
    /// <param name="portIndex">The index of capture.</param>
    internal void MoveToCapture(int portIndex)
    {
        if (IsActivated == false)
        {
            return;
        }

        // While following a fixed source, the requested index is ignored and the current selection
        // is redisplayed.
        if (this.inputSourceId != LocalConsoleInputSourceId.PimScanMain)
        {
            ConformToCaptureState();
            return;
        }

        // Treats the dictionary keys as 0..Count-1.
        if (portIndex >= 0 && portIndex < this.captureClientByPortIndex.Count)
        {
            Log.Debug($"Changing from capture {SelectedCapturePortIndex} to {portIndex}");
            SelectedCapturePortIndex = portIndex;

            ConformToCaptureState();
        }
        else
        {
            Log.Error($"The selected port index {portIndex} is out of range");
        }
    }

    /// <summary>
    /// Sets the input source to be displayed.
    /// </summary>
    /// <param name="inputSourceId">The local console input source identifier.</param>
    internal void SetInputSource(LocalConsoleInputSourceId inputSourceId)
    {
        // Same source again is a no-op, so the links are not rebuilt.
        if (this.inputSourceId == inputSourceId)
        {
            return;
        }

        this.inputSourceId = inputSourceId;

        if (this.inputSourceId != LocalConsoleInputSourceId.PimScanMain)
        {
            // Values with no mapping fall back to input 0. Switching back to PimScanMain keeps the
            // last selection.
            this.SelectedCapturePortIndex = this.inputSourceId switch
            {
                LocalConsoleInputSourceId.ExpansionWhiteBox1 => 0,
                LocalConsoleInputSourceId.ExpansionWhiteBox2 => 1,
                LocalConsoleInputSourceId.ExpansionWhiteBox3 => 2,
                LocalConsoleInputSourceId.ExpansionWhiteBox4 => 3,
                _ => 0,
            };
        }

        ConformToCaptureState();
    }

    /// <summary>
    /// Go to the appropriate capture state.
    /// </summary>
    internal void ConformToCaptureState()
    {
        // Builds the no-signal picture only when it is not already running, which includes when it
        // is null. The link is connected before the flush so the picture reaches the compositor.
        void ShowNoSignalOnDisplay()
        {
            if (this.noSignalDrawing?.IsStarted != true)
            {
                if (CreateNoSignalDrawing() == LowLevelReturnCode.Success)
                {
                    this.noSignalDrawing!.Start();

                    CreateNoSignalDrawingToCompositorLink();

                    this.noSignalDrawingToCompositorLink!.Connect();

                    this.noSignalDrawing.Flush();
                }
            }
        }

        if (IsActivated == false)
        {
            return;
        }

        // The do-while runs up to Count + 1 times. With 3 clients it makes 4 lookups. If none is
        // started, the selection ends one input past where it began and capture is left not
        // started.
        var retries = this.captureClientByPortIndex.Count;

        ICaptureClient? capture;
        // Scan mode skips inputs whose capture is not running. A fixed source gets no fallback and
        // shows no signal instead.
        if (this.inputSourceId == LocalConsoleInputSourceId.PimScanMain)
        {
            do
            {
                this.captureClientByPortIndex.TryGetValue(SelectedCapturePortIndex, out capture);

                if (capture?.VideoCapture?.IsStarted == true)
                {
                    break;
                }

                var oldIndex = SelectedCapturePortIndex;
                SelectedCapturePortIndex = ComputeNextCaptureIndex(SelectedCapturePortIndex);
                Log.Debug($"Capture not found on input {oldIndex} switching to input {SelectedCapturePortIndex}");
            }
            while (--retries >= 0);
        }
        else
        {
            this.captureClientByPortIndex.TryGetValue(SelectedCapturePortIndex, out capture);
        }

        if (capture?.VideoCapture?.IsStarted == true)
        {
            // Rebuilds the link when it is missing, its source module is gone, it feeds from
            // another capture, or it is disconnected. Otherwise the existing link is kept.
            if (this.captureToCompositorLink?.Source?.Exists != true || this.captureToCompositorLink.Source != capture.VideoCapture || this.captureToCompositorLink.IsConnected == false)
            {
                var newCaptureToCompositorLink = CreateVideoCaptureToCompositorLink(0, capture);
                if (newCaptureToCompositorLink != null)
                {
                    Log.Info("Created video link " + newCaptureToCompositorLink.ExtendedName + ".");
                }
                else
                {
                    Log.Error("Create link between the capture and the compositor is null.");
                    return;
                }

                // The new link is connected before the old one is released, so the old one is kept
                // if the connect fails. Capture and no-signal links both use compositor port 0, so
                // the no-signal link and drawing are dropped once capture is live.
                if (newCaptureToCompositorLink.Connect() == LowLevelReturnCode.Success)
                {
                    var oldCaptureToCompositorLink = this.captureToCompositorLink;

                    this.captureToCompositorLink = newCaptureToCompositorLink;

                    if (oldCaptureToCompositorLink != null)
                    {
                        oldCaptureToCompositorLink.MarkAsDisconnected();
                        oldCaptureToCompositorLink.Dispose();
                    }

                    if (this.noSignalDrawingToCompositorLink != null)
                    {
                        this.noSignalDrawingToCompositorLink.MarkAsDisconnected();
                        this.noSignalDrawingToCompositorLink.Dispose();
                        this.noSignalDrawingToCompositorLink = null;
                    }

                    if (this.noSignalDrawing != null)
                    {
                        this.noSignalDrawing.Stop();

                        this.noSignalDrawing.Dispose();
                        this.noSignalDrawing = null;
                    }
                }
                else
                {
                    Log.Error("Failed to connect the capture and the compositor.");

                    // The no-signal picture replaces the failed capture, and any previous capture
                    // link is dropped.
                    ShowNoSignalOnDisplay();

                    if (this.captureToCompositorLink != null)
                    {
                        this.captureToCompositorLink.MarkAsDisconnected();
                        this.captureToCompositorLink.Dispose();
                        this.captureToCompositorLink = null;
                    }
                }
            }

            // Audio follows video: it is routed only while the capture link is connected. It uses
            // the same sync group as the compositor-to-display link.
            if (this.captureToCompositorLink?.IsConnected == true)
            {
                if (capture.AudioCapture?.IsStarted == true)
                {
                    this.audioPlayback.Connect(capture.AudioCapture, true, SyncGroupId);
                }
                else
                {
                    this.audioPlayback.Disconnect();
                }
            }
            else
            {
                this.audioPlayback.Disconnect();
            }
        }
        else
        {
            // No running capture: show no signal, drop the capture link and mute audio.
            ShowNoSignalOnDisplay();

            if (this.captureToCompositorLink != null)
            {
                this.captureToCompositorLink.MarkAsDisconnected();
                this.captureToCompositorLink.Dispose();
                this.captureToCompositorLink = null;
                Log.Info("Set the capture to compositor link to null");
            }

            this.audioPlayback.Disconnect();
        }
    }

    /// <summary>
    /// Captures the screenshot of compositor.
    /// </summary>
    internal void CaptureCompositor()
    {
        if (IsActivated == false)
        {
            // Removes any earlier snapshot so none remains while the output is inactive.
            if (File.Exists(this.captureFilePath))
            {
                File.Delete(this.captureFilePath);
            }

            return;
        }

        // The compositor is non-null whenever IsActivated is true. The return code is discarded,
        // so a failed snapshot is silent.
        _ = Xmsl_WriteNextFrameToImageFile(this.compositor!.Handle, this.captureFilePath, Xmsl_ImageFileFormat.Png, false);
    }

    /// <summary>
    /// Activates this instance.
    /// </summary>
    private void Activate()
    {
        if (IsActivated)
        {
            return;
        }

        using var watch = new IntervalWatch();

        Log.Info($"XWindowDisplay{videoPortIndex}: Activating...");

        // Create the Display module.
        if (CreateDisplay() != LowLevelReturnCode.Success)
        {
            return;
        }

        // Create the Compositor module.
        if (CreateCompositor() != LowLevelReturnCode.Success)
        {
            // Activation is all or nothing: the display is destroyed and IsActivated stays false,
            // so the next ConformToState tries again.
            this.display!.Destroy();
            this.display = null;

            return;
        }

        // Audio playback is created only once both video modules exist.
        this.audioPlayback.Create();

        CreateCompositorToDisplayLink();

        if (this.compositorToDisplayLink != null && this.compositorToDisplayLink.IsConnected == false)
        {
            this.compositorToDisplayLink.Connect();
        }

        // Set last: the create helpers check IsActivated and do nothing before this point.
        IsActivated = true;

        Log.Info($"XWindowDisplay{videoPortIndex}: Activated");
    }

    /// <summary>
    /// Deactivates this instance.
    /// </summary>
    private void Deactivate()
    {
        if (IsActivated == false)
        {
            return;
        }

        // Teardown releases each link before the modules at its ends, and the display goes last,
        // the reverse of Activate.
        Log.Info($"XWindowDisplay{videoPortIndex}: Deactivating...");

        using var requestWatch = new IntervalWatch();

        // Dispose the CompositorToDisplay link.
        this.compositorToDisplayLink?.Dispose();
        this.compositorToDisplayLink = null;

        // Dispose the CaptureToCompositor link.
        this.captureToCompositorLink?.Dispose();
        this.captureToCompositorLink = null;

        // Dispose the NoSignalDrawingToCompositor link.
        this.noSignalDrawingToCompositorLink?.Dispose();
        this.noSignalDrawingToCompositorLink = null;

        // Dispose the XDrawing_
        this.noSignalDrawing?.Dispose();
        this.noSignalDrawing = null;

        this.audioPlayback.Destroy();

        // Dispose the compositor.
        this.compositor?.Dispose();
        this.compositor = null;

        // Dispose the X window.
        this.display?.Dispose();
        this.display = null;

        IsActivated = false;

        // Reactivation starts from input 0. The input source is kept.
        SelectedCapturePortIndex = 0;

        Log.Info($"XWindowDisplay{videoPortIndex}: Deactivated");

        // Null parameters tell listeners the display is gone.
        SignalDisplayExistenceChangedEvent(null);
    }

    /// <summary>
    /// Compute the next capture index.
    /// </summary>
    /// <returns>the new index.</returns>
    private int ComputeNextCaptureIndex(int initalIndex) => (initalIndex + 1) % this.captureClientByPortIndex.Count;

    /// <summary>
    /// Creates the window display if not already created.
    /// </summary>
    /// <returns>A successful return code if the the display is created.</returns>
    private LowLevelReturnCode CreateDisplay()
    {
        var result = LowLevelReturnCode.Success;

        // Recreated when the native module no longer exists, not only when null.
        if (this.display == null || this.display.Exists == false)
        {
            this.display = new XWindowDisplay(this.session)
            {
                Name = $"XWindowDisplay{videoPortIndex}.Display",
            };

            result = this.display.Create();

            Log.Debug($"XWindowDisplay{videoPortIndex}: CreateDisplay " +
                (result == LowLevelReturnCode.Success ? $"succeeded - {this.display.ID} #{this.display.Handle}" : "returned " + result));

            if (result == LowLevelReturnCode.Success)
            {
                // Raised only on a fresh creation, with the display's effective parameters.
                SignalDisplayExistenceChangedEvent(this.display.EffectiveVideoParameters.ToManaged());
            }
            else
            {
                // A failed display is not kept, so a later call retries.
                this.display = null;
            }
        }

        return result;
    }

    /// <summary>
    /// Creates the compositor if not already created.
    /// </summary>
    /// <returns>A successful return code if the compositor is created.</returns>
    private LowLevelReturnCode CreateCompositor()
    {
        var result = LowLevelReturnCode.Success;

        if (this.compositor == null || this.compositor.Exists == false)
        {
            this.compositor = new XCompositor(this.session)
            {
                Name = $"XWindowDisplay{videoPortIndex}.Compositor",
            };

            this.compositor.Parameters.m_oBkColor = compositorColor;
            // Requires the display first; the compositor frame size always matches the display.
            this.compositor.Parameters.m_oFrameSize = this.display!.EffectiveVideoParameters.m_oMode.m_oFrameSize;

            var frameSize = this.display!.EffectiveVideoParameters.m_oMode.m_oFrameSize;
            // Only the numerator is set. For example, 2560x1440 gets 15 and 1920x1080 gets 60,
            // since the bound is inclusive.
            if ((frameSize.m_uiWidth > 1920) || (frameSize.m_uiHeight > 1080))
            {
                compositor.Parameters.m_oFrameRate.m_uiNumerator = 15;
            }
            else
            {
                compositor.Parameters.m_oFrameRate.m_uiNumerator = 60;
            }

            compositor.Parameters.m_oPixFmt = Xmsl_PixelFormat.Xmsl_PixelFormat_BGRA32;

            result = this.compositor.Create();

            if (result == LowLevelReturnCode.Success)
            {
                Log.Debug($"XWindowDisplay{videoPortIndex}: Created compositor, frame size = {this.compositor.Parameters.m_oFrameSize}," +
                    $" frame rate = {this.compositor.Parameters.m_oFrameRate}, pixel format = {this.compositor.Parameters.m_oPixFmt}");
            }
            else
            {
                // Cleared so a later call retries.
                this.compositor = null;
            }
        }

        return result;
    }

    /// <summary>
    /// Creates the compositor to display link.
    /// </summary>
    private void CreateCompositorToDisplayLink()
    {
        // Built once per activation; Deactivate clears it.
        if (this.compositorToDisplayLink != null)
        {
            return;
        }

        this.compositorToDisplayLink = new XVideoLink
        {
            Name = $"XWindowDisplay{videoPortIndex}.CompositorToDisplayLink",
            Source = this.compositor,
            Destination = this.display,
            DestinationPortIndex = 0,
        };

        // Only frame rate is active. The sync group is shared with audio playback.
        this.compositorToDisplayLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.FrameRate;
        this.compositorToDisplayLink.Parameters.m_uiSyncGroupId = SyncGroupId;
    }

    /// <summary>
    /// Creates the video capture to compositor link.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="capture">The capture.</param>
    /// <returns>
    /// A link between the capture and the compositor; null, if there was an issue.
    /// </returns>
    private XVideoLink? CreateVideoCaptureToCompositorLink(int index, ICaptureClient capture)
    {
        if (IsActivated == false)
        {
            return null;
        }

        var newLink = new XVideoLink()
        {
            Name = $"XWindowDisplay{videoPortIndex}-{SelectedCapturePortIndex}.CaptureToCompositorLink",
            Source = capture.VideoCapture,
            Destination = this.compositor,
            DestinationPortIndex = (uint)index,
        };

        // The caller has already checked that VideoCapture is started, so it is non-null here.
        capture.VideoCapture!.GetVideoFrameInfo(out var captureFrameSize, out _, out _);

        var compositorFrameSize = this.compositor!.Parameters.m_oFrameSize;

        // Equal sizes pass through unscaled; other sizes use Focus scaling.
        if (captureFrameSize == compositorFrameSize)
        {
            newLink.Parameters.m_uiActiveParams &= ~ModLinkVideoActiveParams.ScaleType;
        }
        else
        {
            newLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.ScaleType;
            newLink.Parameters.m_eScaleType = Xmsl_ScaleType.Focus;
        }

        // Interlaced input takes priority and keeps every 4th frame. Otherwise input above
        // 1920x1080 keeps every 2nd frame, e.g. 60 fps becomes 30. With no current parameters,
        // both tests are false and no divisor is set.
        if (capture.CurrentVideoParameters?.Mode.IsInterlaced == true)
        {
            newLink.Parameters.m_uiFpsDivisor = 4;
            newLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.FpsDivisor;
        }
        else if ((capture.CurrentVideoParameters?.Mode.FrameSize.Width > 1920) || (capture.CurrentVideoParameters?.Mode.FrameSize.Height > 1080))
        {
            newLink.Parameters.m_uiFpsDivisor = 2;
            newLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.FpsDivisor;
        }

        return newLink;
    }

    /// <summary>
    /// Handles the placeholder drawing creation.
    /// </summary>
    private LowLevelReturnCode CreateNoSignalDrawing()
    {
        if (IsActivated == false)
        {
            return LowLevelReturnCode.ModuleIsNotCreated;
        }

        this.noSignalDrawing = new XDrawing(this.session)
        {
            Name = $"XWindowDisplay{videoPortIndex}.NoSignalDrawing",
        };

        // Matches the compositor rate, which is 15 or 60 depending on frame size.
        this.noSignalDrawing.Parameters.m_oFrameRate = this.compositor!.Parameters.m_oFrameRate;

        var compositorFrameSize = this.compositor.Parameters.m_oFrameSize;
        // Above 1920x1080 the picture doubles from 300x168 to 600x336.
        if ((compositorFrameSize.m_uiWidth > 1920) || (compositorFrameSize.m_uiHeight > 1080))
        {
            this.noSignalDrawing.Parameters.m_oFrameSize = new Xmsl_Size(600, 336);
        }
        else
        {
            this.noSignalDrawing.Parameters.m_oFrameSize = new Xmsl_Size(300, 168);
        }

        var result = this.noSignalDrawing.Create();
        if (result != LowLevelReturnCode.Success)
        {
            return result;
        }

        // A failed image load is only logged. The method still returns the Create result, so the
        // drawing is started and linked anyway.
        var drawResult = this.noSignalDrawing.DrawImageFromFile(Device.SharedResources.Images.NoSignal.Path, null, null, null, Xmsl_ScaleType.Focus, true);
        if (drawResult == LowLevelReturnCode.Success)
        {
            this.noSignalDrawing.Flush();
        }
        else
        {
            Log.Error($"DrawImageFromFile returned {drawResult} for file {nameof(Device.SharedResources.Images.NoSignal)}");
        }

        return result;
    }

    /// <summary>
    /// Creates the No Signal Drawing to compositor link.
    /// </summary>
    private void CreateNoSignalDrawingToCompositorLink()
    {
        if (IsActivated == false)
        {
            return;
        }

        this.noSignalDrawingToCompositorLink = new XVideoLink
        {
            Name = $"XWindowDisplay{videoPortIndex}.NoSignalDrawingToCompositorLink",
            Source = this.noSignalDrawing,
            Destination = this.compositor,
            DestinationPortIndex = 0,
        };

        // Letterbox scaling keeps the picture's aspect on the compositor. Port 0 is shared with
        // the capture link.
        this.noSignalDrawingToCompositorLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.ScaleType;
        this.noSignalDrawingToCompositorLink.Parameters.m_eScaleType = Xmsl_ScaleType.Letterbox;
    }

    /// <summary>
    /// Signals the display existence changed event.
    /// </summary>
    private void SignalDisplayExistenceChangedEvent(Types.VideoParameters? videoParameters)
    {
        // The payload is (video port index, current presence, parameters or null).
        DisplayExistenceChanged?.Invoke(this, new((this.videoPortIndex, this.isPresent, videoParameters)));
    }

    /// <summary>
    /// Disposes all xmsl modules owned by this controller.
    /// </summary>
    /// <param name="disposing">The flag indicates whether the disposing should be done.</param>
    private void Dispose(bool disposing)
    {
        // Atomic exchange makes disposal run once, even if called concurrently or again.
        if (Interlocked.Exchange(ref this.disposedValue, 1 /* true */) == 1 /* true */)
        {
            return;
        }

        // The finalizer path skips Deactivate, which touches other managed objects.
        if (disposing)
        {
            Deactivate();
        }
    }
}
