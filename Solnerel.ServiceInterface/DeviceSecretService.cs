/*
 * Lets authenticated users in the Admin role set or remove a device secret of a given type,
 * through PUT and DELETE on the same ModifyDeviceSecretRequest. Each handler first writes an audit
 * line and a user line naming the session's user and the remote IP. It then hands the change to
 * the shared ServicesHelper.Instance and returns that call's result in a ResultResponse.
 */
using System.Linq;

using Funq;
using ServiceStack;
using ServiceStack.Api.OpenApi;
using ServiceStack.FluentValidation;
using ServiceStack.DataAnnotations;

using Solnerel.Types;
using Solnerel.WebServiceModel;

using System.Threading.Tasks;
using TaskStatus = System.Threading.Tasks.TaskStatus;
using ServiceStack.Logging;
using NLog;
using AppAndDevice;
using ILogger = NLog.ILogger;
using Utilities.Device.Core;

namespace Solnerel.ServiceInterface
{
	public class DeviceSecretService : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		#region .NET standard web service methods

		[Authenticate, RequiredRole("Admin")]
		public ResultResponse Put(ModifyDeviceSecretRequest request)
		{
			AuthUserSession session = base.SessionAs<AuthUserSession>();
			// FormatTextWithUsername builds two texts from the same prefix, user name and suffix;
			// only the secret type goes into them, never the secret value itself.
			var (auditText, userText) = StringHelper.FormatTextWithUsername($"Set secret {request.DeviceSecretType} as requested by '", session.UserName, $"' from a web request originating from {this.Request.RemoteIp}.");
			Log.InfoRaw("[Audit] " + auditText);
			Log.InfoRaw("[User] " + userText);

			return new ResultResponse
			{
				Result = ServicesHelper.Instance.SetDeviceSecret(request.DeviceSecretType, request.Secret)
			};
		}

		[Authenticate, RequiredRole("Admin")]
		public ResultResponse Delete(ModifyDeviceSecretRequest request)
		{
			AuthUserSession session = base.SessionAs<AuthUserSession>();
			var (auditText, userText) = StringHelper.FormatTextWithUsername($"Remove secret for {request.DeviceSecretType} requested by '", session.UserName, $"' from a web request originating from {this.Request.RemoteIp}.");
			Log.InfoRaw("[Audit] " + auditText);
			Log.Info("[User] " + userText);

			// Removal needs only the secret type, so any Secret carried on the request is not used
			// here.
			return new ResultResponse
			{
				Result = ServicesHelper.Instance.RemoveDeviceSecret(request.DeviceSecretType)
			};
		}

		#endregion .NET standard web service methods
	}
}
