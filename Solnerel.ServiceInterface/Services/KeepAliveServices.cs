using System;

using AppAndDevice;
using Solnerel.WebServiceModel;

using NLog;

using ServiceStack;

namespace Solnerel.ServiceInterface.Services
{
    /// <summary>
    /// A service pattern used for keeping tx and rx in sync.
    /// </summary>
    public class KeepAliveServices : Service
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// keep alive from rx
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate]
        public RxKeepAliveResponse Post(RxKeepAliveRequest request)
        {
            try
            {
                // The action requested from the receiver is decided entirely by the shared helper;
                // this service only wraps it, so keep-alive behaviour changes belong there.
                return new RxKeepAliveResponse()
                {
                    ActionRequested = ServicesHelper.Instance.HandleRxKeepAlive(request.RxUuid),
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged with the caller's address and answered with null instead
                // of an exception, so a receiver never sees error details.
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);

                return null;
            }
        }
    }
}
