/*
 * Reports device statistics from the shared ServicesHelper: one handler returns the whole
 * statistics collection, while three others return the common, receiver or transmitter part of its
 * last sample. Those three have no try/catch, so a failure in GetStatistics goes to ServiceStack's
 * error handling, and an empty collection gives a response with that part set to null.
 */
using System;
using System.Linq;
using AppAndDevice;
using Solnerel.WebServiceModel;
using ServiceStack;
using Solnerel.Types;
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
                // The full collection is returned as the helper supplies it, inside the usual
                // log-and-return-null guard.
                return new RetrieveStatisticsResponse
                {
                    Statistics =
                        ServicesHelper.Instance.GetStatistics(0, 0, out _)
                };
            }
            catch (Exception ex)
            {
                Log.Warn(
                    $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Retrieves the parts of the device's latest statistics sample.
        /// </summary>
        public object Get(RetrieveCommonStatistics request) => new RetrieveCommonStatisticsResponse { CommonStatistics = LatestSample()?.CommonStatistics };

        /// <summary>
        /// Same latest-sample lookup; RxStatistics is null when no sample exists.
        /// </summary>
        public object Get(RetrieveReceiverStatistics request) => new RetrieveReceiverStatisticsResponse { RxStatistics = LatestSample()?.RxStatistics };

        public object Get(RetrieveTransmitterStatistics request) => new RetrieveTransmitterStatisticsResponse { TxStatistics = LatestSample()?.TxStatistics };

        /// <summary>
        /// LastOrDefault returns null on an empty collection, which the callers' null-conditional
        /// access turns into a null field.
        /// </summary>
        private static StatisticSample LatestSample() => ServicesHelper.Instance.GetStatistics(0, 0, out _).LastOrDefault();
    }
}
