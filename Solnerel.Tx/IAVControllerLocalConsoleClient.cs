/*
 * Local console controls: enable or disable it, choose an input source, or step to the next input.
 */
using Solnerel.Types;

namespace Solnerel.Tx
{
    internal interface IAVControllerLocalConsoleClient
    {
        void SetLocalConsoleEnabledState(bool isEnabled);
        void SetLocalConsoleInputSource(LocalConsoleInputSourceId inputSource);
        void MoveToNextInputForLocalConsole();
    }
}
