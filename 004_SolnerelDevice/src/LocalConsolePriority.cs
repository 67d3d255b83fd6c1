using AppAndDevice;
using Solnerel.Types;

namespace Solnerel.Device
{
    /// <summary> Priority for filling Console.cs buffers where last is more high priority </summary>
    public enum LocalConsolePriority
    {
        Hotkeys = 0,
        UpdateTxInformation = 1,
        UpdateTxSettings = 2,
    }
}
