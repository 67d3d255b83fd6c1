/*
 * Read-only query returning the set of net server module handles.
 */
using System.Collections.Generic;

namespace Solnerel.Tx
{
    internal interface IAVControllerImmutable
    {
        HashSet<ulong> GetNetServerModuleHandles();
    }
}
