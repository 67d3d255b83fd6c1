using System;

namespace Solnerel.KeepAlive
{
    /// <summary>
    /// Interface for classes wrapping a keep-alive functionality.
    /// </summary>
    /// <typeparam name="TKeepAliveId">
    /// Type of the keep-alive instance identifier.
    /// </typeparam>
    /// <typeparam name="TKeepAliveInfo">
    /// Type containing information about the client or the server of the keep-alive
    /// mechanism.
    /// </typeparam>
    public interface IKeepAliveController<TKeepAliveId, TKeepAliveInfo>
        where TKeepAliveInfo : class
    {
        /// <summary>
        /// Tries to get a keep alive instance by a specified identifier.
        /// </summary>
        /// <param name="id">
        /// Identifier of the keep alive instance.
        /// </param>
        /// <param name="keepAlive">
        /// The keep alive instance.
        /// </param>
        /// <returns>
        /// True if the keep alive instance is found and false otherwise.
        /// </returns>
        bool TryGetValue(TKeepAliveId id, out IKeepAliveItem keepAlive);

        /// <summary>
        /// Starts a keep-alive for the id, or only resets the existing one if the id is already
        /// known.
        /// </summary>
        void StartKeepAlive(TKeepAliveId id, TKeepAliveInfo keepAliveInfo, Action<TKeepAliveInfo> callback);

        /// <summary>
        /// Disposes and removes the keep-alive for the id; unknown ids are ignored.
        /// </summary>
        void StopKeepAlive(TKeepAliveId id);

        /// <summary>
        /// Disposes every keep-alive instance and clears all identifiers, leaving the controller
        /// empty but still usable.
        /// </summary>
        void StopAllKeepAliveInstances();
    }
}
