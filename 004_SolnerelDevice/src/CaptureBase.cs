/*
 * Keeps the capture state of one input port: whether a cable is present, which audio and video
 * signals were last detected with their parameters, and handles to the audio and video capture
 * modules. A cable or signal update logs the change and then rewrites this port's vital-signs
 * entry through WriterAccess.Instance. Subclasses create the capture objects and implement
 * ConformToState, while DestroyModule lets a caller tear down the audio capture by its handle. The
 * handles are read and replaced through Interlocked, so other threads see whole 64-bit values.
 */
using System.Threading;
using Utilities.Device;
using AppAndDevice;
using NLog;
using Solnerel.Device.XDirect;

namespace Solnerel.Device
{
  public abstract class CaptureBase : ICaptureClient
  {
    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    /// <summary>
    /// Stored as long because Interlocked works on long; the unchecked casts in the properties keep
    /// all 64 bits, so any ulong handle round-trips unchanged.
    /// </summary>
    private long audioCaptureHandle;

    private long videoCaptureHandle;

    public abstract void ConformToState();

    /// <summary>
    /// Starts as true, so a first report of true logs nothing, while a first report of false logs a
    /// change.
    /// </summary>
    public bool IsCableDetected { get; private set; } = true;

    public CaptureBase(XSession session, int inputPortIndex)
    {
      this.Session = session;
      this.PortIndex = inputPortIndex;
    }

    public bool DoCapture { get; set; }

    public Solnerel.Types.AVCombination DetectedSignals { get; private set; }

    public ulong AudioCaptureHandle
    {
      get => (ulong) Interlocked.Read(ref this.audioCaptureHandle);
      protected set => Interlocked.Exchange(ref this.audioCaptureHandle, (long) value);
    }

    public ulong VideoCaptureHandle
    {
      get => (ulong) Interlocked.Read(ref this.videoCaptureHandle);
      protected set => Interlocked.Exchange(ref this.videoCaptureHandle, (long) value);
    }

    public XAudioCapture AudioCapture { get; protected set; }

    public Solnerel.Types.AudioParameters CurrentAudioParameters { get; protected set; }

    public XCapture VideoCapture { get; protected set; }

    public Solnerel.Types.VideoParameters CurrentVideoParameters { get; protected set; }

    public int PortIndex { get; }

    public Solnerel.Types.AudioParameters DetectedAudioParameters { get; private set; }

    public Solnerel.Types.VideoParameters DetectedVideoParameters { get; private set; }

    public bool IsAudioSignalCompatible => true;

    protected XSession Session { get; }

    public void UpdateDetectedCable(bool isCableDetected)
    {
      if (this.IsCableDetected != isCableDetected)
      {
        this.IsCableDetected = isCableDetected;
        // Printing the old value as !isCableDetected is valid only because this branch runs when
        // the two bools differ.
        CaptureBase.Log.Info(string.Format("Input Port {0} Cable detected updated from {1} to {2}.", (object) this.PortIndex, (object) !isCableDetected, (object) isCableDetected));
      }
      // The vital signs are rewritten even when the cable state did not change.
      this.UpdateVitalSigns();
    }

    public void UpdateDetectedSignal(
      Solnerel.Types.AVCombination signalsDetected,
      Solnerel.Types.AVCombination detectionsAttempted,
      Solnerel.Types.VideoParameters videoParameters,
      Solnerel.Types.AudioParameters audioParameters)
    {
      // Snapshot taken before any change, used only as the "from" value in the log line.
      Solnerel.Types.AVCombination detectedSignals = this.DetectedSignals;
      // Only signals named in detectionsAttempted are touched; others keep their flag and
      // parameters. Example: attempted = Audio and detected = Video|Audio leaves the Video bit as
      // it was and sets Audio with audioParameters.
      if (detectionsAttempted.HasFlag((System.Enum) Solnerel.Types.AVCombination.Video))
      {
        if (signalsDetected.HasFlag((System.Enum) Solnerel.Types.AVCombination.Video))
        {
          this.DetectedSignals |= Solnerel.Types.AVCombination.Video;
          this.DetectedVideoParameters = videoParameters;
        }
        else
        {
          this.DetectedSignals &= ~Solnerel.Types.AVCombination.Video;
          // When a signal is not detected, its parameters are cleared to null, so a null value
          // goes with a cleared flag.
          this.DetectedVideoParameters = (Solnerel.Types.VideoParameters) null;
        }
      }
      if (detectionsAttempted.HasFlag((System.Enum) Solnerel.Types.AVCombination.Audio))
      {
        if (signalsDetected.HasFlag((System.Enum) Solnerel.Types.AVCombination.Audio))
        {
          this.DetectedSignals |= Solnerel.Types.AVCombination.Audio;
          this.DetectedAudioParameters = audioParameters;
        }
        else
        {
          this.DetectedSignals &= ~Solnerel.Types.AVCombination.Audio;
          this.DetectedAudioParameters = (Solnerel.Types.AudioParameters) null;
        }
      }
      CaptureBase.Log.Info(string.Format("[STORY] Input Port {0} Capture detected signal updated from {1} to {2}.", (object) this.PortIndex, (object) detectedSignals, (object) this.DetectedSignals));
      this.UpdateVitalSigns();
    }

    /// <summary>
    /// The key carries the port index, for example "Server.Capture.Stream2"; nothing is written
    /// when Instance is null.
    /// </summary>
    public void UpdateVitalSigns() => WriterAccess.Instance?.AddOrUpdate(string.Format("Server.Capture.Stream{0}", (object) this.PortIndex), string.Format("Cable detected: {0}\nCapture detected signal: {1}", (object) this.IsCableDetected, (object) this.DetectedSignals));

    public virtual bool DestroyModule(ulong moduleHandle)
    {
      XAudioCapture audioCapture = this.AudioCapture;
      // Returns false when there is no audio capture or its handle differs; the video capture is
      // not checked here, although subclasses may override this.
      if ((audioCapture != null ? (audioCapture.Handle == moduleHandle ? 1 : 0) : 0) == 0)
        return false;
      this.DestroyAudioCapture();
      return true;
    }

    protected void DestroyAudioCapture()
    {
      // The public handle is zeroed before the module is disposed, so readers stop seeing the old
      // handle before it goes away.
      this.AudioCaptureHandle = 0UL;
      this.CurrentAudioParameters = (Solnerel.Types.AudioParameters) null;
      this.AudioCapture?.Dispose();
      this.AudioCapture = (XAudioCapture) null;
    }
  }
}
