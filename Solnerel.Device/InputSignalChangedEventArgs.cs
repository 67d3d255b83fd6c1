/*
 * Describes a signal change on one input port: whether video and/or audio is present, their
 * parameters, which kinds were checked (DetectionPerformed) and a pair status. Three constructors
 * fill it for video alone or as part of a pair, audio alone or as part of a pair, and a combined
 * detection. Update copies a newer event's signal state into an existing instance. ToString prints
 * only the kinds named in DetectionPerformed.
 */
using System;
using Solnerel.Types;

namespace Solnerel.Device
{
    public class InputSignalChangedEventArgs : EventArgs, IMatchProperty, IEnqueueOnTimer
    {
        /// <summary>
        /// Video constructor. Audio is always absent here, with null parameters. With isVideoOnly
        /// false the status becomes VideoAndAudio | VideoIsPresent and DetectionPerformed becomes
        /// AudioAndVideo, although only video data is carried.
        /// </summary>
        public InputSignalChangedEventArgs(Int32 inputPortIndex, bool isVideoSignalPresent, VideoParameters videoParameters, bool isVideoOnly)
        {
            this.InputPortIndex = inputPortIndex;
            this.IsVideoSignalPresent = isVideoSignalPresent;
            this.VideoParameters = videoParameters;
            this.IsAudioSignalPresent = false;
            this.AudioParameters = null;
            this.CurrentPairStatus = isVideoOnly ? PairStatus.VideoOnly : (PairStatus.VideoAndAudio | PairStatus.VideoIsPresent);
            this.DetectionPerformed = isVideoOnly ? AVCombination.Video : AVCombination.AudioAndVideo;
        }

        /// <summary>
        /// Audio counterpart of the video constructor. Video is forced absent with null parameters,
        /// and a paired port gets VideoAndAudio | AudioIsPresent.
        /// </summary>
        public InputSignalChangedEventArgs(Int32 inputPortIndex, bool isAudioSignalPresent, AudioParameters audioParameters, bool isAudioOnly)
        {
            this.InputPortIndex = inputPortIndex;
            this.IsVideoSignalPresent = false;
            this.VideoParameters = null;
            this.IsAudioSignalPresent = isAudioSignalPresent;
            this.AudioParameters = audioParameters;
            this.CurrentPairStatus = isAudioOnly ? PairStatus.AudioOnly : (PairStatus.VideoAndAudio | PairStatus.AudioIsPresent);
            this.DetectionPerformed = isAudioOnly ? AVCombination.Audio : AVCombination.AudioAndVideo;
        }

        /// <summary>
        /// CurrentPairStatus is always VideoIsPresent | AudioIsPresent here, whatever presence
        /// flags are passed. Actual presence is read from IsVideoSignalPresent and
        /// IsAudioSignalPresent.
        /// </summary>
        public InputSignalChangedEventArgs(Int32 inputPortIndex, AVCombination detectionPerformed,
            bool isVideoSignalPresent, VideoParameters videoParameters,
            bool isAudioSignalPresent, AudioParameters audioParameters)
        {
            this.InputPortIndex = inputPortIndex;
            this.DetectionPerformed = detectionPerformed;
            this.IsVideoSignalPresent = isVideoSignalPresent;
            this.VideoParameters = videoParameters;
            this.IsAudioSignalPresent = isAudioSignalPresent;
            this.AudioParameters = audioParameters;
            this.CurrentPairStatus = (PairStatus.VideoIsPresent | PairStatus.AudioIsPresent);
        }

        public Int32 InputPortIndex
        {
            get;
            private set;
        }
        public AVCombination DetectionPerformed
        {
            get;
            private set;
        }
        public Boolean IsVideoSignalPresent
        {
            get;
            private set;
        }
        public VideoParameters VideoParameters
        {
            get;
            private set;
        }
        public Boolean IsAudioSignalPresent
        {
            get;
            private set;
        }
        public AudioParameters AudioParameters
        {
            get;
            private set;
        }
        public PairStatus CurrentPairStatus
        {
            get;
            private set;
        }
        public string StringValue
        {
            get { throw new NotImplementedException(); }
        }
        /// <summary>
        /// Exposes the input port index as the integer value required by IMatchProperty.
        /// </summary>
        public int IntValue
        {
            get { return this.InputPortIndex; }
        }

        public Boolean KeepSpecificReferenceAfterMatch
        {
            get { return false; }
            set { throw new NotImplementedException(); }
        }
        public Object SpecificReference
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Copies presence, parameters and pair status from eventArgs. InputPortIndex and
        /// DetectionPerformed stay unchanged, so the instance keeps its port and detection kind. A
        /// null eventArgs throws NullReferenceException.
        /// </summary>
        public void Update(InputSignalChangedEventArgs eventArgs)
        {
            this.IsAudioSignalPresent = eventArgs.IsAudioSignalPresent;
            this.IsVideoSignalPresent = eventArgs.IsVideoSignalPresent;
            this.VideoParameters = eventArgs.VideoParameters;
            this.AudioParameters = eventArgs.AudioParameters;
            this.CurrentPairStatus = eventArgs.CurrentPairStatus;
        }

        public override String ToString()
        {
            // Example: port 2, video-only detection, no signal gives "Input 2: detected Video
            // CurrentPairStatus = VideoOnly, No video ".
            String returnValue = string.Format("Input {0}: detected {1} {2} = {3}, ", this.InputPortIndex, this.DetectionPerformed, "CurrentPairStatus", this.CurrentPairStatus);
            // Only the kinds that were detected are printed; AudioAndVideo is taken to include the
            // Video and Audio bits.
            if (DetectionPerformed.HasFlag(AVCombination.Video))
            {
                // A present flag with null parameters still prints "No video", so both conditions
                // must hold to show the parameters.
                if (this.IsVideoSignalPresent && this.VideoParameters != null)
                    returnValue += "Video: [" + this.VideoParameters.ToString() + "] ";
                else
                    returnValue += "No video ";
            }
            if (DetectionPerformed.HasFlag(AVCombination.Audio))
            {
                if (this.IsAudioSignalPresent && this.AudioParameters != null)
                    returnValue += "Audio: [" + this.AudioParameters.ToString() + "]";
                else
                    returnValue += "No audio";
            }

            return returnValue;
        }
    }
}
