using System;
using System.IO;
using System.Threading;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using log4net;
using Utilities.Device;
using static Solnerel.Device.NativeConverters;

namespace Solnerel.Tx
{
    /// <summary>
    /// Represents a single capture at a DisplayPort.
    /// </summary>
    internal class DisplayPortCapture : CaptureBase
    {        
        /// <summary>
        /// Initialize a new instance of the <see cref="DisplayPortCapture"/> class.
        /// </summary>
        /// <param name="session">Encoders XDirect session to be used.</param>
        /// <param name="inputPortIndex">DisplayPort index to be captured.</param>
        /// <param name="thumbnailRevisionUpdateDelegate">Thumbnail revision update delegate.</param>
        /// <param name="isPointToPointEnabled">States if point to point mode is enabled.</param>
        public DisplayPortCapture(XSession session, int inputPortIndex, string thumbnailFilePrefix, Transmitter.UpdatePreviewsRevisionCallBack thumbnailRevisionUpdateDelegate, bool isPointToPointEnabled)
            : base(session, inputPortIndex)
        {
            // The file name combines the prefix and the port index, so captures with the same
            // prefix on different ports never share a thumbnail file. For example, prefix "dp" on
            // port 2 gives "/tmp/previews/dp_2.png".
            this.ThumbnailFilePath = Path.Combine(ThumbnailFolderPath, thumbnailFilePrefix + "_" + inputPortIndex + ThumbnailExtensionFile);
            this.thumbnailRevisionUpdateDelegate = thumbnailRevisionUpdateDelegate;
            this.isPointToPointEnabled = isPointToPointEnabled;
        }

        /// <summary>
        /// Path to the thumbnail file.
        /// </summary>
        public string ThumbnailFilePath { get; private set; } = string.Empty;

        /// <summary>
        /// Video capture module identifier. Thread safe.
        /// </summary>
        public ulong VideoCaptureHandle
        {
            // The handle is stored as a long so Interlocked can read and write it atomically,
            // which lets other threads read it without a lock. The casts keep all 64 bits, so a
            // handle above long.MaxValue survives the round trip.
            get { return (ulong)Interlocked.Read(ref videoCaptureHandle); }
            private set { Interlocked.Exchange(ref videoCaptureHandle, (long)value); }
        }

        /// <summary>
        /// An XDirect object representing the video capture.
        /// </summary>
        public XCapture VideoCapture { get; private set; }

        /// <summary>
        /// This is null whenever video is not detected. It only changes when the video flag is in
        /// the changed set, so an audio-only change keeps the last video parameters.
        /// </summary>
        public VideoParameters DetectedVideoParameters { get; private set; }

        /// <summary>
        /// Updates the detected signal.
        /// </summary>
        /// <param name="signalsDetected">Combination of the detected A/V signals.</param>
        /// <param name="signalsChanged">Combination of the A/V signals which state has new combination.</param>
        /// <param name="videoParameters">Video parameters of the given A/V channel.</param>
        /// <param name="audioParameters">Audio parameters of the given A/V channel.</param>
        public override void UpdateDetectedSignal(AVCombination signalsDetected, AVCombination signalsChanged, VideoParameters videoParameters, AudioParameters audioParameters)
        {
            // The base overload records the detected signals and the audio parameters first. Only
            // the video parameters are handled here.
            UpdateDetectedSignal(signalsDetected, signalsChanged, audioParameters);
            if (signalsChanged.HasFlag(AVCombination.Video))
            {
                if (!signalsDetected.HasFlag(AVCombination.Video))
                {
                    DetectedVideoParameters = null;
                }
                else
                {
                    DetectedVideoParameters = videoParameters;
                }
            }
        }

        /// <summary>
        /// Modifies the state of modules to the state of signals detected.
        /// </summary>
        /// <param name="signalChanged">Combination of the A/V signals which state has new combination.</param>
        /// <param name="captureModulesCreated">Receives the combination of the created modules during this method.
        /// This argument is in/out at the same time. If the combination already contains flags they will be left intact.</param>
        /// <param name="captureModulesDestroyed">Receives the combination of the destroyed modules during this method.
        /// This argument is in/out at the same time. If the combination already contains flags they will be left intact.</param>
        /// <returns>Returns whether the modification of the state was successful.</returns>
        public override bool ConformToState(AVCombination signalChanged, out AVCombination captureModulesCreated, out AVCombination captureModulesDestroyed)
        {
            // Both outputs are reset to None here, so any flags the caller had in them are
            // dropped.
            captureModulesCreated = captureModulesDestroyed = AVCombination.None;

            if (DoCapture)
            {
                // Destroy the capture modules whose signal state was lost and do not recreate them until the state is gained again.
                if (signalChanged.HasFlag(AVCombination.Video))
                {
                    // A change in video destroys both modules, audio included, because audio is
                    // only captured together with video. They are recreated below only if the new
                    // detected state still calls for them.
                    if (VideoCapture?.Exists == true)
                    {
                        DestroyVideoCapture();
                        captureModulesDestroyed |= AVCombination.Video;
                    }

                    if (AudioCapture?.Exists == true)
                    {
                        DestroyAudioCapture();
                        captureModulesDestroyed |= AVCombination.Audio;
                    }
                }
                else if (signalChanged.HasFlag(AVCombination.Audio))
                {
                    // Audio that is still present but whose parameters no longer match the running
                    // capture is torn down. It is then recreated with the new parameters further
                    // down.
                    if (DetectedSignals.HasFlag(AVCombination.Audio))
                    {
                        if (!IsAudioParametersSupportedByAudioCapture())
                        {
                            if (AudioCapture?.Exists == true)
                            {
                                DestroyAudioCapture();
                                captureModulesDestroyed |= AVCombination.Audio;
                            }
                        }
                    }
                }

                // Recreate missing modules for existing signals.
                bool returnValue = false;
                try
                {
                    // The capture modules are only built for AudioVideo or Video alone. Audio
                    // without video, or no signal at all, falls into the else branch and tears
                    // everything down.
                    if (DetectedSignals == AVCombination.AudioVideo)
                    {
                        if (VideoCapture == null)
                        {
                            // The handle is published only after Start succeeds. A module that was
                            // created but failed to start is cleaned up in the finally block.
                            if (CreateVideoCaptureModule() == LowLevelReturnCode.Ok && VideoCapture.Start() == LowLevelReturnCode.Ok)
                            {
                                NativeMethods.Xmsl_GetVideoFrameInfo(VideoCapture.Handle, out NativeMethods.Xmsl_Size frameSize, out NativeMethods.Xmsl_FrameRate frameRate, out NativeMethods.Xmsl_PixelFormat pixelFormat);
                                Log.Info($"Capture{PortIndex}: Video information of the capture: Frame size = {frameSize}, " +
                                        $"Frame rate = {frameRate}, Pixel format = {pixelFormat}");
                                VideoCaptureHandle = VideoCapture.Handle;
                                captureModulesCreated |= AVCombination.Video;
                            }
                        }

                        if (AudioCapture == null)
                        {
                            if (CreateAudioCaptureModule() == LowLevelReturnCode.Ok && AudioCapture.Start() == LowLevelReturnCode.Ok)
                            {
                                NativeMethods.Xmsl_GetAudioParameters(AudioCapture.Handle, out NativeMethods.Xmsl_AudioParameters
                                                                        audioParameters);
                                Log.Info($"Capture{PortIndex}: Audio information of the capture: {audioParameters}");
                                AudioCaptureHandle = AudioCapture.Handle;
                                captureModulesCreated |= AVCombination.Audio;
                            }
                        }
                        // This is true only if both modules are running, whether they were started
                        // just now or already existed.
                        returnValue =  VideoCapture?.IsStarted == true && AudioCapture?.IsStarted == true;
                    }
                    else if (DetectedSignals == AVCombination.Video)
                    {
                        if (VideoCapture == null)
                        {
                            if (CreateVideoCaptureModule() == LowLevelReturnCode.Ok && VideoCapture.Start() == LowLevelReturnCode.Ok)
                            {
                                VideoCaptureHandle = VideoCapture.Handle;
                                captureModulesCreated |= AVCombination.Video;
                            }
                        }
                        returnValue = VideoCapture?.IsStarted == true;
                    }
                    else
                    {
                        DestroyAudioCapture();
                        DestroyVideoCapture();
                        DestroyThumbnail();

                        returnValue = false;
                    }
                    // The thumbnail is created last, because CreateThumbnail checks
                    // IsConformToState and needs the modules already started.
                    if (returnValue)
                    {
                        CreateThumbnail();
                    }
                    return returnValue;
                }
                finally
                {
                    // If it fails destroy the modules so client can check them by existence only.
                    if (!returnValue)
                    {
                        // On failure nothing is reported as created, because everything is
                        // destroyed below. Flags in captureModulesDestroyed are left as they are.
                        captureModulesCreated = AVCombination.None;
                        DestroyVideoCapture();
                        DestroyAudioCapture();
                        DestroyThumbnail();
                    }
                }
            }
            else
            {
                DestroyAudioCapture();
                DestroyVideoCapture();
                DestroyThumbnail();
                // With capture off, success means both modules are gone.
                return AudioCapture == null && VideoCapture == null;
            }
        }

        /// <summary>
        /// Checks the state of modules.
        /// </summary>
        /// <returns>Whether the state is kept conformant to the state of detected signals.</returns>
        public override bool IsConformToState()
        {
            if (DoCapture)
            {
                if (DetectedSignals == AVCombination.AudioVideo)
                {
                    return VideoCapture?.IsStarted == true && AudioCapture?.IsStarted == true;
                }
                else if (DetectedSignals == AVCombination.Video)
                {
                    return VideoCapture?.IsStarted == true;
                }
                else
                {
                    // With no usable signal, having no modules counts as conformant.
                    return true;
                }
            }
            else
            {
                return VideoCapture == null && AudioCapture == null;
            }
        }

        /// <summary>
        /// Process the failure of module.
        /// </summary>
        /// <param name="moduleHandle">Handle of the module on which failure occured.</param>
        /// <returns>States whether the signal state is changed due to the failure.</returns>
        public override bool ProcessFailure(ulong moduleHandle)
        {
            // The base class handles failures of the modules it owns, such as audio. Only the
            // video module is handled here.
            if (base.ProcessFailure(moduleHandle))
            {
                return true;
            }
            else if (VideoCapture?.Handle == moduleHandle)
            {
                DestroyVideoCapture();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prepares to update the capture preview as soon as it is possible.
        /// </summary>
        /// <seealso cref="CreateThumbnailIfRequired"/>
        public void ShowPrivacyThumbnail()
        {
            useDefaultImage = true;
            // This only sets a flag. The image is produced later, on the thread that calls
            // CreateThumbnailIfRequired.
            Interlocked.Exchange(ref updateThumbnailASAP, 1);
        }

        /// <summary>
        /// Prepares to update the capture preview as soon as it is possible.
        /// </summary>
        /// <seealso cref="CreateThumbnailIfRequired"/>
        public void ShowCaptureThumbnail()
        {
            useDefaultImage = false;
            Interlocked.Exchange(ref updateThumbnailASAP, 1);
        }

        /// <summary>
        /// Creates capture preview immediately if requested by <see cref="ShowCaptureThumbnail"/> or <see cref="ShowPrivacyThumbnail"/>.
        /// </summary>
        public void CreateThumbnailIfRequired()
        {
            // The flag is read and cleared in one atomic Exchange, so two requests made before the
            // next poll produce only one update.
            if (Interlocked.Exchange(ref updateThumbnailASAP, 0) != 0)
            {
                CreateThumbnail();
            }
        }

        /// <summary>
        /// Destroys the thumbnail image.
        /// </summary>
        private void DestroyThumbnail()
        {
            // Snapshots are stopped before the file is deleted, so the file is not written again
            // right after removal.
            periodicSnapshot.Stop();

            // remove file
            if (File.Exists(ThumbnailFilePath))
            {
                File.Delete(ThumbnailFilePath);
                // Listeners are notified only when a file was actually removed.
                thumbnailRevisionUpdateDelegate(PortIndex);
            }
        }

        /// <summary>
        /// Creates the thumbnail image.
        /// </summary>
        private void CreateThumbnail()
        {
            // Point-to-point mode, capture being off, a non-conformant state or missing video all
            // mean no preview is shown.
            if (isPointToPointEnabled || !DoCapture || !IsConformToState() || !DetectedSignals.HasFlag(AVCombination.Video))
            {
                DestroyThumbnail();
                return;
            }

            // Any running periodic snapshot is stopped before a new mode is chosen, so at most one
            // is writing the file.
            periodicSnapshot.Stop();

            // if privacy mode is on or the flag for forcing the default image is defined, copy the monitor preview image to the preview folder
            if (useDefaultImage || File.Exists("/rw/config/forcedefaultpreview"))
            {
                // A static image replaces the live snapshots, so no periodic snapshot is started
                // in this case.
                SaveImageAndUpdateRevision(MonitorPreviewPath);
                return;
            }


            var errorRaised = false;
            try
            {
                // start taking snapshots periodically
                var result = periodicSnapshot.Start(Session.Handle, VideoCapture.Handle, ThumbnailFilePath,
                                                     NativeMethods.Xmsl_ImageFileFormat.IMG_PNG, ThumbnailSize,
                                                     thumbnailInterval, NewThumbnailCallback);
                // A non-Ok result is only logged. The error image is used only when an exception
                // is thrown.
                if (result != ResultValue.Ok)
                {
                    Log.Warn($"Capture{PortIndex}: Cannot start periodic snapshot for thumbnail {result}");
                }
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(PeriodicSnapshot.Start)}: Exception occured {e}");
                errorRaised = true;
            }

            if(errorRaised)
                SaveImageAndUpdateRevision(ErrorGeneratePreviewPath);
        }

        /// <summary>
        /// Destroys the video capture module.
        /// </summary>
        private void DestroyVideoCapture()
        {
            // The handle is cleared before disposal, so other threads stop seeing a handle that is
            // being torn down.
            VideoCaptureHandle = 0;
            VideoCapture?.Dispose();
            VideoCapture = null;
        }

        /// <summary>
        /// Saves the image to the thumbnail path and updates the thumbnail revision.
        /// </summary>
        private void SaveImageAndUpdateRevision(string pathToOriginalImage)
        {
            try
            {
                // The existing thumbnail is overwritten. If the copy fails, the revision is still
                // bumped below.
                File.Copy(pathToOriginalImage, ThumbnailFilePath, true);
            }
            catch (Exception e)
            {
                Log.Warn($"Capture{PortIndex}: An error occured while saving thumbnail image.", e);
            }
            thumbnailRevisionUpdateDelegate(PortIndex);
        }

        /// <summary>
        /// Determines, whether the current set AES67 parameters are supported by the audio capture. The function checks
        /// whether audio capture with captures the system expects exists and started. If it is, it compares whether the settings match.
        /// </summary>
        /// <returns>Returns whether the current audio parameters are supported.</returns>
        private bool IsAudioParametersSupportedByAudioCapture()
        {
            if(AudioCapture == null || !AudioCapture.Exists || !AudioCapture.IsStarted)
                return false;

            // With no detected audio parameters there is nothing to compare, so the running
            // capture is kept.
            if(DetectedAudioParameters == null) // audio is not detected
                return true;

            NativeMethods.Xmsl_GetAudioParameters(AudioCapture.Handle, out var parameters);
            var normalizedAudioParameters = parameters;
            return (normalizedAudioParameters == DetectedAudioParameters.ToNative());
        }
        private LowLevelReturnCode CreateVideoCaptureModule()
        {
            // An existing module is reused and reported as Ok without being recreated.
            if (VideoCapture?.Exists == true)
                return LowLevelReturnCode.Ok;

            var videoCapture = new XCapture(Session);
            videoCapture.Name = $"Capture{PortIndex}.VideoCapture";
            videoCapture.Parameters.m_uiPortIndex = (uint)PortIndex;
            videoCapture.Parameters.m_oPixFmt = NativeMethods.Xmsl_PixelFormat.PXL_FMT_ORIGINAL;

            // The field is assigned before Create, so a module whose creation failed can still be
            // disposed by DestroyVideoCapture.
            VideoCapture = videoCapture;
            return VideoCapture.Create();
        }

        private LowLevelReturnCode CreateAudioCaptureModule()
        {
            if (AudioCapture?.Exists == true)
                return LowLevelReturnCode.Ok;

            var audioCapture = new XAudioCapture(Session);
            audioCapture.Name = $"Capture{PortIndex}.AudioCapture";
            audioCapture.Parameters.m_uiPortIndex = (uint)PortIndex;
            audioCapture.Parameters.m_bLowLatency = true;
            audioCapture.Parameters.m_bEnableSilenceFailsafe = true;

            // The field is assigned before Create for the same reason as the video module: a
            // failed module can still be destroyed.
            AudioCapture = audioCapture;
            return AudioCapture.Create();
        }
        /// <summary>
        /// The function for signalizing that the thumbnail revision has changed.
        /// </summary>
        private void NewThumbnailCallback()
        {
            thumbnailRevisionUpdateDelegate(PortIndex);
        }

        private const string ThumbnailExtensionFile = ".png";
        private const string ThumbnailFolderPath = "/tmp/previews/";
        private const string MonitorPreviewPath = "/usr/local/QUALETRO/MonitorPreview.png";
        private const string ErrorGeneratePreviewPath = "/usr/local/QUALETRO/ErrorGeneratePreview.png";
        private readonly PeriodicSnapshot periodicSnapshot = new PeriodicSnapshot();

        static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
        /// <summary>
        /// A width of 0 combined with a height of 48 is passed to the snapshot as the thumbnail
        /// size.
        /// </summary>
        static readonly NativeMethods.Xmsl_Size ThumbnailSize = new NativeMethods.Xmsl_Size(0, 48); // 48 pixels high
        static TimeSpan thumbnailInterval = TimeSpan.FromSeconds(5);
        private long videoCaptureHandle;
        private bool useDefaultImage = false;
        private int updateThumbnailASAP = 0;
        private Transmitter.UpdatePreviewsRevisionCallBack thumbnailRevisionUpdateDelegate;
        private bool isPointToPointEnabled;

        /// <summary>
        /// The preview folder is created once per process. If this fails it is only logged, and
        /// later thumbnail writes fail instead.
        /// </summary>
        static DisplayPortCapture()
        {
            if (!Directory.Exists(ThumbnailFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(ThumbnailFolderPath);
                }
                catch (Exception e) when (e is IOException || e is System.Security.SecurityException || e is UnauthorizedAccessException)
                {
                    Log.Error("'/tmp/previews/' doesn't exist and folder creation failed - preview thumbnail creation will fail!", e);
                }
            }
        }
    }
}
