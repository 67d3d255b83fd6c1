using System;

namespace Solnerel.Types
{
    /// <summary>
    /// Bit flags, so one value can select several log kinds; Uninitialized is zero and selects
    /// none.
    /// </summary>
    [Flags]
    public enum LogFileType
    {
        Uninitialized,
        Log = 0x01,
        Audit = 0x02,
        PublicLog = 0x04
    }

    /// <summary>
    /// Unknown is zero, so an unset value never reads as a real language.
    /// </summary>
    public enum Language
    {
        Unknown,
        English,
        French,
        Italian,
        Spanish,
        German
    }

    public enum LogDeletionCriteria
    {
        Uninitialized,
        DeleteAllPackagesAndLogs,
        DeleteExpiredPackages
    }
}
