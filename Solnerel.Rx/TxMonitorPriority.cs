namespace Solnerel.Rx
{
    /// <summary>
    /// <para>
    /// See the requirement MDVEX3-3880.
    /// The requirement must be satisfied independent from the userland state by inhibiting
    /// all activity that would otherwise be involved in priority processing.
    /// </para>
    /// <para>
    /// This is done by forcing blocking of processes that involve an unsatified requirement.
    /// <br></br>
    /// Involved processes:
    /// <br></br>
    /// <list type="bullet">
    ///     <item>Installing a TX snapshot.</item>
    ///     <item>Background polling.</item>
    ///     <item>Background monitoring.</item>
    ///     <item>Network scans.</item>
    /// </list>
    /// </para>
    /// <para>
    /// This also must be satisfied by enqueued tasks, involving network and interdependency events.
    /// </para>
    /// </summary>
    public enum TxMonitorPriority : int
    {
        /// <summary>
        /// Lowest value, so it is the most urgent priority.
        /// </summary>
        Blocking, // This can put the process to sleep
        /// <summary>
        /// Both this and ActivationDelayed drop a pending snapshot installation.
        /// </summary>
        SubnetFiltering, // Cancels a pending installation request, and permits sleeping
        ActivationDelayed, // Cancels a pending installation request, and permits sleeping
        Network,
        Authentication,
        CommonInfo,
        /// <summary>
        /// Applies to both CommonInfo and CommonSettings above.
        /// </summary>
        CommonSettings, // These two are used to take into account key vault updates
        UnitSnapshotUpdate,
        SecureLinkChanged,
        /// <summary>
        /// Least urgent priority.
        /// </summary>
        RxSettings
    }
}
