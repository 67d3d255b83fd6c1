namespace Solnerel.Rx
{
    /// <summary>
    /// Lower values are more urgent; a queue ordered by this value runs ConnectionState first.
    /// </summary>
    internal enum AvpgPriority : int
    {
        ConnectionState = 0, // Always top priority so that suspend can be honored
        PartialSuspendConnect = 1,
        DisplayOutputs = 2,
        AudioInputs = 3,
        AudioOutputs = 4,
        Disconnect = 5,
        Connect = 6,
        FirstFrameReady = 7,
        UpdateConnection = 8,
        UpdateSettings = 9,
        UpdateDisplayOutputIdsLinkedToTouchscreen = 10,
        Failure = 11,
        PeriodicProcessing = 12,
        /// <summary>
        /// Lowest urgency; reordering members changes which queued process runs first.
        /// </summary>
        NoInterest = 13, // Only apply processes of this priority if no other processes are queued
    }
} // namespace Solnerel.Rx
