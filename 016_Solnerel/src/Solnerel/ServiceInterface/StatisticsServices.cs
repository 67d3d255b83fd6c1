using System;
using AppAndDevice;
using Solnerel.WebServiceModel;
using ServiceStack;
using Log = AppAndDevice.LoggerExt;

namespace Solnerel.ServiceInterface
{
    public class StatisticsServices : Service
    {
        private static readonly Log Log = new Log(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Retrieves the system statistics.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        /// <returns>The retrieve statistics reply to the caller</returns>
        public object Get(RetrieveStatistics request)
        {
            try
            {
                var response =
                    new RetrieveStatisticsResponse
                    {
                        Statistics =
                            ServicesHelper.Instance.GetStatistics(0, 0, out _)
                    };

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }
    }
}
