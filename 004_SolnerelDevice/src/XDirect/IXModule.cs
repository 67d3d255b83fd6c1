/*
 * Describes a module belonging to an XSession, with its handle, identity and run state, and calls
 * to create, destroy and check it.
 */
using System.Runtime.CompilerServices;
using Solnerel.Types;

namespace Solnerel.Device.XDirect
{
    public interface IXModule
    {
        ulong Handle { get; }

        int ID { get; }

        string Name { get; set; }

        string ExtendedName { get; }

        bool IsStarted { get; }

        bool IsPaused { get; }

        XSession Session { get; }

        bool Exists { get; }

        LowLevelReturnCode Create();

        LowLevelReturnCode Destroy();

        void MarkAsDestroyed();

        /// <summary>
        /// CallerMemberName fills callSite with the calling member's name when the argument is
        /// omitted.
        /// </summary>
        void ThrowIfModuleNotCreated([CallerMemberName] string callSite = "");

        void LogOutcomeOfCreateModule(LowLevelReturnCode returnCode);

        void SetInternalActiveState(bool isStarted, bool isPaused);
    }
}
