/*
 * Describes an input's audio on top of the shared audio information: whether a signal is present
 * and can be captured, its parameters, and the sampling formats the input accepts.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Audio information of an input.")]
    [Serializable]
    public class AudioInputInformation : CommonAudioInformation
    {
        [DataMember]
        [ApiMember(Name = "IsAudioSignalPresent", Description = "Whether an audio signal is present on the input.", IsRequired = false)]
        public bool IsAudioSignalPresent { get; set; }

        [DataMember]
        [ApiMember(Name = "IsAudioSignalCompatible", Description = "Whether the audio signal on the input can be captured.", IsRequired = false)]
        public bool IsAudioSignalCompatible { get; set; }

        [DataMember]
        [ApiMember(Name = "AudioParameters", Description = "Parameters of the audio signal on the input.", IsRequired = false)]
        public AudioParameters AudioParameters { get; set; }

        [DataMember]
        [ApiMember(Name = "SupportedAudioSamplingFormats", Description = "Sampling formats the input can capture.", IsRequired = false)]
        public AudioSamplingFormat[] SupportedAudioSamplingFormats { get; set; }

        /// <summary>
        /// The new object first goes through the inherited DeepClone(obj), then gets this class's
        /// members. The parameters are deep-copied, while the formats array becomes a new array
        /// holding the same elements. A null parameter object or array stays null.
        /// </summary>
        public override object DeepClone()
        {
            var obj = new AudioInputInformation();
            DeepClone(obj);
            obj.IsAudioSignalPresent = IsAudioSignalPresent;
            obj.IsAudioSignalCompatible = IsAudioSignalCompatible;
            obj.AudioParameters = AudioParameters?.DeepClone() as AudioParameters;
            obj.SupportedAudioSamplingFormats = SupportedAudioSamplingFormats?.Clone() as AudioSamplingFormat[];
            return obj;
        }
    }
}
