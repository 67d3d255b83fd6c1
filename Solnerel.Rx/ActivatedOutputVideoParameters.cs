/*
 * Plain settable holder for video parameters, a flag to use them, and a force-activation flag.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    public class ActivatedOutputVideoParameters
    {
        public bool UseVideoParameters { get; set; }
        public VideoParameters VideoParameters { get; set; } 

        public bool ForceActivation { get; set; }
    }
}
