/*
 * Serves RetrieveContext requests by passing the request's seven mark values, in a fixed order, to
 * the shared ServicesHelper.Instance.GenerateContext and wrapping the resulting context in a
 * RetrieveContextResponse.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

using Funq;

using ServiceStack;
using ServiceStack.Api.OpenApi;
using ServiceStack.FluentValidation;
using ServiceStack.DataAnnotations;

using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack.Logging;

using AppAndDevice;
using NLog;
using ILogger = NLog.ILogger;
namespace Solnerel.ServiceInterface
{
	public class ContextServices : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		#region .NET standard web service methods

		public object Get(RetrieveContext request)
		{
			try
			{
				return new RetrieveContextResponse
				{
					Context = ServicesHelper.Instance.GenerateContext(
						request.BootMark, request.CommonInfoMark, request.InfoMark,
						request.CommonSettingsMark, request.SettingsMark,
						request.StatisticsMark, request.EDIDsMark)
				};
			}
			catch (Exception ex)
			{
				// Any exception from building the context is caught here; the warning names the
				// concrete request type and the caller's IP, and the caller then receives a null
				// body.
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		#endregion .NET standard web service methods
	}
}
