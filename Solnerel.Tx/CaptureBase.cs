/*
 * Base for capture of one input port: holds the session and port index, the capture-enabled flag,
 * the audio and video signals currently detected with their audio parameters, and the live audio
 * capture module and its handle. Subclasses set up capture modules through ConformToState and
 * report signal changes through UpdateDetectedSignal; failures are matched against the audio
 * module's handle, and a match tears that module down.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

using Solnerel.Device.XDirect;
using Solnerel.Types;

using log4net;

using Utilities.Device;

namespace Solnerel.Tx
{
    abstract class CaptureBase
    {
        protected int PortIndex { get; private set; }

        protected XSession Session { get; private set; }

        public CaptureBase(XSession session, int inputPortIndex)
        {
            this.Session = session;
            this.PortIndex = inputPortIndex;
        }

        public bool DoCapture { get; set; }

        public abstract void UpdateDetectedSignal(AVCombination signalsDetected, AVCombination signalsChanged, 
            VideoParameters videoParameters, AudioParameters audioParameters);

        public AVCombination DetectedSignals { get; private set; }

        /// <summary>
        /// Stored as a long so Interlocked can read and write the handle in one step; the unchecked
        /// casts keep the bit pattern of the ulong value.
        /// </summary>
        private long audioCaptureHandle = 0;
        public ulong AudioCaptureHandle
        {
            get
            {
                return (UInt64)Interlocked.Read(ref audioCaptureHandle);
            }

            protected set
            {
                Interlocked.Exchange(ref audioCaptureHandle, (Int64)value);
            }
        }

        public XAudioCapture AudioCapture { get; protected set; }
        public AudioParameters DetectedAudioParameters { get; private set; }

        public abstract bool ConformToState(AVCombination signalChanged, out AVCombination captureModulesCreated, out AVCombination captureModulesDestroyed);

        public abstract bool IsConformToState();

        private static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(
    MethodInfo.GetCurrentMethod().DeclaringType));

        public virtual bool ProcessFailure(UInt64 moduleHandle)
        {
            // When AudioCapture is null the comparison is false, so a null module never matches a
            // handle.
            if (this.AudioCapture?.Handle == moduleHandle)
            {
                this.DestroyAudioCapture();
                return true;
            }
            
            return false;
        }

        protected void DestroyAudioCapture()
        {
            // The handle is cleared before the module is disposed, so readers stop matching it
            // first.
            this.AudioCaptureHandle = 0;
            this.AudioCapture?.Dispose();
            this.AudioCapture = null;
        }

        /// <summary>
        /// Only the kinds flagged in signalsChanged are updated; others keep their earlier state.
        /// For example, with Video detected and an Audio change reporting Audio, the result is
        /// Video|Audio and the given audio parameters are stored.
        /// </summary>
        protected void UpdateDetectedSignal(AVCombination signalsDetected, 
            AVCombination signalsChanged, AudioParameters audioParameters)
        {
            AVCombination previousSignals = this.DetectedSignals;
            if (signalsChanged.HasFlag(AVCombination.Video))
            {
                if (signalsDetected.HasFlag(AVCombination.Video))
                {
                    this.DetectedSignals = this.DetectedSignals | AVCombination.Video;
                }
                else
                {
                    this.DetectedSignals = this.DetectedSignals & ~AVCombination.Video;
                }
            }

            if (signalsChanged.HasFlag(AVCombination.Audio))
            {
                if (signalsDetected.HasFlag(AVCombination.Audio))
                {
                    this.DetectedSignals = this.DetectedSignals | AVCombination.Audio;

                    this.DetectedAudioParameters = audioParameters;
                }
                else
                {
                    this.DetectedSignals = this.DetectedSignals & ~AVCombination.Audio;

                    // Audio parameters are dropped whenever audio is lost, so they are non-null
                    // only while audio is detected.
                    this.DetectedAudioParameters = null;
                }

            }

            Log.Info($"Capture detected signal updated from {previousSignals} to {this.DetectedSignals}.");
        }
    }
}
