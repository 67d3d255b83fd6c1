using System;

namespace Solnerel.KeepAlive
{
    /// <summary>
    /// Interface for classes wrapping a keep-alive functionality.
    /// </summary>
    public interface IKeepAliveItem : IDisposable
    {
        /// <summary>Resets the timer.</summary>
        void ResetTimer();
    }
}
