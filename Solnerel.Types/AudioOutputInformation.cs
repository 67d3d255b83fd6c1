/*
 * Output audio information with no members of its own; DeepClone exists so that a copy keeps the
 * AudioOutputInformation type.
 */
using System;
using System.Runtime.Serialization;
using ServiceStack;

namespace Solnerel.Types
{
    [DataContract]
    [Api(Description = "Audio information of an output.")]
    [Serializable]
    public class AudioOutputInformation : CommonAudioInformation
    {
        public override object DeepClone()
        {
            var obj = new AudioOutputInformation();
            DeepClone(obj);
            return obj;
        }
    }
}
