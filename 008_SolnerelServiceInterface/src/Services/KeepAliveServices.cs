/*
 * Answers keep-alive posts by passing the request's Uuid to the shared ServicesHelper instance and
 * returning whatever action it gives back in the response.
 */
using System;
using System.Reflection;
using System.Net.NetworkInformation;
using ServiceStack;
using ServiceStack.OrmLite;
using log4net;
using AppAndDevice.Sys;
using Utilities.Device;
using QUALETRO.WebServiceHost.Utils;
using Solnerel.WebServiceModel;
using Solnerel.ServiceInterface.WebServiceModel;

namespace Solnerel.ServiceInterface.Services
{
	public class KeepAliveServices : Service
	{
        private static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        public RxKeepAliveResponse Post(RxKeepAliveRequest request)
        {
            try
            {
                return new RxKeepAliveResponse
                {
                    ActionRequested = ServicesHelper.Instance.HandleRxKeepAlive(request.Uuid)
                };
            }
            catch (Exception ex)
            {
                // Any exception is logged as a WebCallFailure warning naming the request type and
                // caller IP, and the caller gets a null response instead.
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", ex);
                return null;
            }
        }
	}
}
