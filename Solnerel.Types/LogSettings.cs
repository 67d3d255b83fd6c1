/*
 * Defines log file kinds as combinable bits, languages and log deletion criteria, each with alias
 * names sharing values.
 */
using System;

namespace Solnerel.Types
{
    [Flags]
    public enum LogFileType
    {
        Uninitialized,
        Log = 0x01,
        Audit = 0x02,
        PublicLog = 0x04,
        Sensitive = 0x08,
        QUALETRO = 0x10,
        /// <summary>
        /// Aliases reuse existing bits, so DebugLogs equals Log and adds no new kind.
        /// </summary>
        DebugLogs = Log,
        Audits = Audit,
        AuditLog = Audit,
        PublicLogs = PublicLog,
    }

    public enum Language
    {
        Unknown,
        English,
        French,
        Italian,
        Spanish,
        German,
        Russian_Russia,
        /// <summary>
        /// Aliases equal their base members, so ENGLISH_US == English and NOT_DETERMINED ==
        /// Unknown.
        /// </summary>
        NOT_DETERMINED = Unknown,
        ENGLISH_US = English,
        English_United_States = English,
        French_France = French,
        Italian_Italy = Italian,
        Spanish_Spain = Spanish,
        German_Germany = German,
    }

    public enum LogDeletionCriteria
    {
        Uninitialized,
        DeleteAllPackagesAndLogs,
        DeleteExpiredPackages,
        All = DeleteAllPackagesAndLogs,
        Expired = DeleteExpiredPackages,
    }
}
