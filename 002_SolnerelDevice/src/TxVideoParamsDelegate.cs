using System;
using System.Threading;
using Solnerel.Types;

namespace Solnerel.Device
{
    /// <summary>
    /// Asks the transmitter at <paramref name="serverHost"/> for the current video parameters of its
    /// input <paramref name="portIndex"/>; the result tells whether the answer holds them.
    /// </summary>
    public delegate Tuple<Result, VideoParameters> TxVideoParamsDelegate(string serverHost, int portIndex, CancellationToken cancelToken);
}
