/*
 * Orders fifteen members by implicit value from zero in declaration order, so SuspendConnect is 0
 * and NoInterest, the last, is 14.
 */
using System.Collections.Concurrent;

namespace Solnerel.Rx {
    internal enum AvpgPriority {
        SuspendConnect,
        PartialSuspendConnect,
        DisplayOutputs,
        AudioInputs,
        AudioOutputs,
        ResumeConnect,
        Disconnect,
        Connect,
        FirstFrameReady,
        UpdateConnection,
        UpdateSettings,
        UpdateDisplayOutputIdsLinkedToTouchscreen,
        Failure,
        PeriodicProcessing,
        NoInterest,
    }
}
