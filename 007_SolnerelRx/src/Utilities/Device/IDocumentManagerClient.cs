using System.Threading.Tasks;

using Solnerel.Types;

namespace Utilities.Device
{
    /// <summary>
    /// The local getters return Results synchronously, while the remote getters return Tasks.
    /// </summary>
    public interface IDocumentManagerClient
    {
        /// <param name="localPath">Null if the operation fails</param>
        Task<AggregateResult> GetRemoteLogsAsync(out string localPath);

        /// <param name="localPath">Null if the operation fails</param>
        Task<AggregateResult> GetRemoteAuditsAsync(out string localPath);

        /// <summary>
        /// The path to the collected file is set through the out parameter.
        /// </summary>
        Result GetLocalLogs(out string localPath);

        Result GetLocalAudits(out string localPath);

        Result GetLocalPublicLogs(out string localPath);
    } // interface IDocumentManagerClient
} // namespace Utilities.Device
