/*
 * Pairs a UnitSnapshot with the kind of progress it reports. Both are set once by the internal
 * constructor and are read-only afterwards.
 */
using System.Net.NetworkInformation;

namespace KVMClient
{
    public class UnitProgressSnapshot
    {
        internal UnitProgressSnapshot(UnitSnapshot snapshot, UnitSnapshotProgressType progressType)
        {
            Snapshot = snapshot;
            ProgressType = progressType;
        }

        public UnitSnapshot Snapshot { get; }
        public UnitSnapshotProgressType ProgressType { get; }
    }
}
