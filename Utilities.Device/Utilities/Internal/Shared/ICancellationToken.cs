using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utilities.Internal.Shared
{
    /// <summary>
    /// A cancellation token made on first use, for asynchronous methods.
    /// </summary>
    internal interface ICancellationToken : IDisposable
    {
        CancellationToken Token { get; }

        Task<CancellationToken> TokenAsync { get; }
    }
}
