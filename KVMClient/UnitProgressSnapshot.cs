// ReSharper disable once CheckNamespace
namespace KVMClient;

/// <summary>
/// Device Snapshot progress notification
/// </summary>
public class UnitProgressSnapshot
{
    #region Constructors
    /// <summary>
    /// This constructor is internal, so only this library creates progress notifications. It pairs
    /// a snapshot with the kind of progress it reports.
    /// </summary>
    internal UnitProgressSnapshot(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
    {
        Snapshot = snapshot;
        ProgressType = progressType;
    }
    #endregion

    #region Properties
    /// <summary>
    ///  - Gets the snapshot of device
    /// </summary>
    public UnitSnapshot Snapshot { get; }

    /// <summary>
    /// - The snapshot progress type
    /// </summary>
    public UnitSnapshotProgressType ProgressType { get; }
    #endregion
}
