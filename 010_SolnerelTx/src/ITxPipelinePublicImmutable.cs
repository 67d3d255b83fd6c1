using System.Collections.Generic;

using Solnerel.Device;

namespace Solnerel.Tx
{
    internal interface ITxPipelinePublicImmutable
    {
#if !LINUX
        int GetPortIndexOfAudioModuleHandle(ulong moduleHandle, out PortDirection portDirection);
#endif
        (int portIndex, StreamingClientDetails details) GetDetailsOfNetServerModuleHandle(ulong moduleHandle);

        HashSet<ulong> GetNetServerModuleHandles();
    }
}
