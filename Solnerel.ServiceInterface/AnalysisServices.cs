/*
 * Starts and stops a network bandwidth test at the request of an Admin user, writing an audit
 * entry with the user name and caller IP before handing off to ServicesHelper. The PUT handler
 * takes the server or client role from the request, and the DELETE handler stops the test. Neither
 * handler catches exceptions, so a failure in logging or in the helper leaves the method.
 */
using Solnerel.WebServiceModel;
using ServiceStack;

using NLog;
using AppAndDevice;
using Utilities.Device.Core;
using Solnerel.Types;

namespace Solnerel.ServiceInterface
{
    public class AnalysisServices : Service
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Put(NetworkBandwidthTestRequest request)
        {
            AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();

            // The server role logs no address. The client branch puts ServerAddress into the audit
            // text, so the entry shows which server the test connects to.
            if (request.IsServer)
            {
                var (logText, debugText) = StringHelper.FormatTextWithUsername(
                            "Start network bandwidth test in server role requested by '", sessionInfoInUse.UserName,
                            $"' from a web request originating from {Request.RemoteIp}.");
                Log.InfoRaw($"[Audit] {logText}");
                Log.Info($"[User] {debugText}");
            }
            else
            {
                var (logText, debugText) = StringHelper.FormatTextWithUsername(
                            "Start network bandwidth test in client mode, connecting to server " +
                            request.ServerAddress + ", requested by '", sessionInfoInUse.UserName,
                            $"' from a web request originating from {Request.RemoteIp}:");
                Log.InfoRaw($"[Audit] {logText}");
                Log.InfoRaw($"[User] {debugText}");
            }

            // Logging happens before the test starts, so the audit entry exists even if
            // StartNetworkBandwidthTest fails. IsServer, ServerAddress and MaximumBandwidth are
            // passed through without any check here.
            return new ResultResponse
            {
                Result =
                    ServicesHelper.Instance.StartNetworkBandwidthTest(
                        request.IsServer, request.ServerAddress, request.MaximumBandwidth)
            };
        }

        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Delete(NetworkBandwidthTestRequest request)
        {
            AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
            // Stopping uses nothing from the request body, so only the user and IP are logged.
            var (logText, debugText) = StringHelper.FormatTextWithUsername(
                        "Stop network bandwidth test requested by user '", sessionInfoInUse.UserName,
                        $"' from a web request originating from {Request.RemoteIp}.");
            Log.InfoRaw($"[Audit] {logText}");
            Log.Info($"[User] {debugText}");

            // The Result of StopNetworkBandwidthTest is returned as the whole response.
            return new ResultResponse
            {
                Result = ServicesHelper.Instance.StopNetworkBandwidthTest()
            };
        }
    }
}
