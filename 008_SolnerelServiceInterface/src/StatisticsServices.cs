/*
 * Serves device statistics through ServiceStack with a compressed GET response, read from the
 * shared ServicesHelper singleton; any exception is logged along with the caller's IP, and the
 * handler then returns null.
 */
using ServiceStack;
using NLog;
using Utilities.Device;
using KVM.WebServiceModel;
using System;
using System.Linq;
using Solnerel.WebServiceModel;
using Solnerel.Types;

namespace Solnerel.ServiceInterface
{
	[CompressResponse()]
	public class StatisticsServices : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public object Get(RetrieveStatistics request)
		{
			try
			{
				var response = new RetrieveStatisticsResponse();
				long version = 0L;

				// The out version is discarded, so clients get the statistics but no version
				// value.
				response.Statistics = ServicesHelper.Instance.GetStatistics(0L, 0L, out version);
				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}
	}
}
