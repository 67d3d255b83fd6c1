/*
 * Client interface with a single command that asks for an input change.
 */
namespace Solnerel.Device
{
    public interface ILocalConsoleControllerClient
    {
        void ChangeInput();
    }
}
