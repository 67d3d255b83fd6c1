/*
 * Wraps one input port's capture side and streaming server behind a single controller. Updates
 * about cable, signal, streaming state or servers are forwarded to the capture object or the
 * streaming server, and most are followed by ConformToState so both parts reconcile with the new
 * state. Capture and StreamingServer are protected properties this class never assigns, so a
 * derived class has to set both before any public method is used. Cable and signal updates also
 * raise StreamingInputChanged with a snapshot of what the capture detected, and a server that is
 * refused at creation is reported through ServerAutomaticallyDestroyed.
 */
using System.Collections.Generic;
using AppAndDevice;
using KVMClient.Device;

namespace Solnerel.Device {
  public abstract class StreamingInputController {
    static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    protected StreamingInputController(int inputPortIndex) {
      PortIndex = inputPortIndex;
    }

    public event System.EventHandler<StreamingInputChangedEventArgs> StreamingInputChanged;
    public event System.EventHandler<ServerAutomaticallyDestroyedEventArgs> ServerAutomaticallyDestroyed;

    /// <summary>
    /// Gets the port index [0-based].
    /// </summary>
    public int PortIndex { get; }

    /// <summary>
    /// Both handles are read from Capture on each access, so they follow whatever capture object is
    /// current.
    /// </summary>
    public ulong AudioCaptureHandle => Capture.AudioCaptureHandle;

    public ulong VideoCaptureHandle => Capture.VideoCaptureHandle;

    /// <summary>
    /// Exposes the same capture object through ICaptureClient rather than as the protected
    /// CaptureBase type.
    /// </summary>
    public ICaptureClient CaptureClient => Capture;

    protected CaptureBase Capture { get; set; }

    protected StreamingServer StreamingServer { get; set; }

    /// <summary>
    /// The capture state is updated first, then both parts reconcile, and only then are subscribers
    /// notified, so the event carries the post-update values.
    /// </summary>
    public void UpdateCableDetected(bool isCableDetected) {
      Capture.UpdateDetectedCable(isCableDetected);
      ConformToState();
      SignalChanged();
    }

    public void UpdateCapture(Types.AVCombination signalPresent, Types.AVCombination signalChanged,
                              Types.VideoParameters videoParameters, Types.AudioParameters audioParameters) {
      Capture.UpdateDetectedSignal(signalPresent, signalChanged, videoParameters, audioParameters);
      ConformToState();
      SignalChanged();
    }

    /// <summary>
    /// Starting and stopping only mark the server and reconcile; no StreamingInputChanged is raised
    /// for them.
    /// </summary>
    public void StopStreaming() {
      StreamingServer.MarkAsStopped();
      ConformToState();
    }

    public void StartStreaming(string address) {
      StreamingServer.MarkAsStarted(address);
      ConformToState();
    }

    public void UpdateStreamingParameters(StreamingParameters streamingParameters) {
      StreamingServer.UpdateParameters(streamingParameters);
      ConformToState();
    }

    /// <summary>
    /// Server removals go straight to the streaming server without a ConformToState call.
    /// </summary>
    public void RemoveServer(string targetIpAddress, int basePort) {
      StreamingServer.RemoveServer(targetIpAddress, basePort);
    }
    public void RemoveSpecificServers(IEnumerable<string> serverAddresses) {
      StreamingServer.RemoveSpecificServers(serverAddresses);
    }

    public void RemoveServers() {
      StreamingServer.RemoveServers();
    }

    public void AddServer(string targetIpAddress, int basePort, int netChannelPort,
                          bool autoDestroyServer, StreamingParameters streamingParametersToOverwrite,
                          Types.NetworkCongestionControlLevel networkCongestionControl) {
      // When auto-destroy is requested and no signal is detected, the server is never created:
      // listeners get ServerAutomaticallyDestroyed with the target address and both ports, and no
      // reconciliation runs. For example, autoDestroyServer true with DetectedSignals None skips
      // StreamingServer.AddServer entirely.
      if (autoDestroyServer && Capture.DetectedSignals == Types.AVCombination.None) {
        SignalServerAutomaticallyDestroyed(this,
                                           new ServerAutomaticallyDestroyedEventArgs(targetIpAddress, basePort,
                                                                                     netChannelPort));
      } else {
        StreamingServer.AddServer(targetIpAddress, basePort, netChannelPort, autoDestroyServer,
                                  streamingParametersToOverwrite, networkCongestionControl);
        ConformToState();
      }
    }

    /// <summary>
    /// The same handle is offered to both capture and server, since it may belong to either.
    /// </summary>
    public void DestroyModule(ulong moduleHandle) {
      Capture.DestroyModule(moduleHandle);
      StreamingServer.DestroyModule(moduleHandle);
    }

    /// <summary>
    /// Capture is reconciled before the streaming server; overrides can extend this sequence.
    /// </summary>
    public virtual void ConformToState() {
      Capture.ConformToState();
      StreamingServer.ConformToState();
    }

    public StreamingStatistics CreateStatistics() {
      return StreamingServer.CreateStatistics();
    }

    public Dictionary<ulong, StreamingClientDetails> GetStreamingDetailsByNetServerHandle() {
      return StreamingServer.GetStreamingDetailsByNetServerHandle();
    }

    public bool UpdateNetClientConnectionState(ulong moduleHandle, NetClientConnectionState clientConnectionState,
                                               string clientIPaddress) {
      return StreamingServer.UpdateNetClientConnectionState(moduleHandle, clientConnectionState, clientIPaddress);
    }

    public void DestroyExpiredClient() {
      StreamingServer.DestroyExpiredClient();
    }

    /// <summary>
    /// Handler-shaped forwarder that re-raises with the original sender rather than this
    /// controller, so subscribers see the object that first reported the destruction.
    /// </summary>
    protected void OnServerAutomaticallyDestroyed(object sender, ServerAutomaticallyDestroyedEventArgs e) {
      SignalServerAutomaticallyDestroyed(sender, e);
    }

    protected void SignalServerAutomaticallyDestroyed(object sender, ServerAutomaticallyDestroyedEventArgs e) {
      ServerAutomaticallyDestroyed?.Invoke(sender, e);
    }

    /// <summary>
    /// isStreaming is always false for events raised here.
    /// </summary>
    void SignalChanged() {
      StreamingInputChanged?.Invoke(this,
                                    new StreamingInputChangedEventArgs(Capture.IsCableDetected,
                                                                       Capture.DetectedSignals,
                                                                       Capture.IsAudioSignalCompatible,
                                                                       Capture.DetectedAudioParameters,
                                                                       Capture.DetectedVideoParameters,
                                                                       isStreaming: false));
    }
  }
}
