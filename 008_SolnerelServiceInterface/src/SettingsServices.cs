/*
 * Serves device settings, time and friendly name over ServiceStack, with GET handlers for reads
 * and PUT handlers for changes, all going through the shared ServicesHelper.Instance singleton.
 * Receiver settings are read only when the device type is Receiver. Each PUT handler reads the
 * current settings before writing, then passes the before and after snapshots, the session user
 * name and the caller's IP to an audit method, so the read has to come before the write. Every
 * handler catches any exception, logs a warning with the request type name and remote IP, and
 * returns null instead of a response.
 */
using ServiceStack;
using NLog;
using Utilities.Device;
using KVM.WebServiceModel;
using System;
using System.Linq;
using Solnerel.WebServiceModel;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Solnerel.ServiceInterface;

namespace Solnerel.ServiceInterface
{
	[CompressResponse()]
	public class SettingsServices : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public object Get(RetrieveSettings request)
		{
			try
			{
				var response = new RetrieveSettingsResponse();
				// The version out-values here and below are never read; only the returned settings
				// objects are used.
				long commonVersion = 0L;
				long rxVersion = 0L;
				response.CommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out commonVersion);
				// On any other device type RxSettings is not assigned, so the response carries
				// only common settings.
				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					response.RxSettings = ServicesHelper.Instance.GetRxSettings(0L, 0L, out rxVersion);
				}


				return response;
			}
			catch (Exception ex)
			{
				// Returning null from the catch gives the caller no error details; the details go
				// only to the log.
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		public object Get(RetrieveCommonSettings request)
		{
			try
			{
				var response = new RetrieveCommonSettingsResponse();
				long version = 0L;
				response.CommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		public object Get(RetrieveReceiverSettings request)
		{
			try
			{
				var response = new RetrieveReceiverSettingsResponse();
				long version = 0L;
				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					response.RxSettings = ServicesHelper.Instance.GetRxSettings(0L, 0L, out version);
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		/// <summary>
		/// ServiceStack rejects unauthenticated callers and callers without the Admin role before
		/// this method runs.
		/// </summary>
		[Authenticate]
		[RequiredRole("Admin")]
		public UpdateSettingsResponse Put(UpdateSettings request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();
				var response = new UpdateSettingsResponse();
				long version;

				// Taken before SetRxSettings so the audit can compare the prior common settings
				// with what was stored.
				var oldCommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);

				RxSettings oldReceiverSettings = null;
				// No code in this method assigns the transmitter values, so the audit always
				// receives null for both transmitter snapshots.
				TxSettings oldTransmitterSettings = null;
				RxSettings newReceiverSettings = null;
				TxSettings newTransmitterSettings = null;


				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					oldReceiverSettings = ServicesHelper.Instance.GetRxSettings(0L, 0L, out version);
					// The request's common and receiver settings go to the helper together; from
					// the returned tuple, Item1 becomes the response result and Item3 is taken as
					// the stored receiver settings.
					var result = ServicesHelper.Instance.SetRxSettings(request.CommonSettings, request.RxSettings);
					response.Result = result.Item1;
					newReceiverSettings = result.Item3;
				}

				// Common settings are read again here, rather than taken from the set call, so the
				// audit's after snapshot shows whatever the store holds after the update,
				// including on a non-receiver where nothing was written.
				var newCommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);

				ServicesHelper.Instance.GenerateAuditForUpdateSettings(session.UserName, Request.RemoteIp, oldCommonSettings, oldReceiverSettings, oldTransmitterSettings, newCommonSettings, newReceiverSettings, newTransmitterSettings, request.CommonSettings);

				// Runs the context service's GET in-process, so the response also carries the
				// device context as it stands after the update.
				var contextResponse = (RetrieveContextResponse)ResolveService<ContextServices>().Get(new RetrieveContext());
				response.Context = contextResponse.Context;

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		[Authenticate]
		[RequiredRole("Admin")]
		public UpdateCommonSettingsResponse Put(UpdateCommonSettings request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();
				var response = new UpdateCommonSettingsResponse();
				long version;

				var oldCommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);
				// Item1 of the tuple becomes the result, and Item2 is treated as the common
				// settings as stored, which is what the audit records as the new state.
				var result = ServicesHelper.Instance.SetCommonSettings(request.CommonSettings);
				response.Result = result.Item1;
				var newCommonSettings = result.Item2;

				ServicesHelper.Instance.GenerateAuditForUpdateSettings(session.UserName, Request.RemoteIp, oldCommonSettings, null, null, newCommonSettings, null, null, request.CommonSettings);
				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		[Authenticate]
		[RequiredRole("Admin")]
		public UpdateReceiverSettingsResponse Put(UpdateReceiverSettings request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();
				var response = new UpdateReceiverSettingsResponse();
				long version;

				var oldReceiverSettings = ServicesHelper.Instance.GetRxSettings(0L, 0L, out version);
				// Null is passed in the common-settings slot, so only the receiver settings from
				// the request are submitted, and the audit below likewise gets null for every
				// common-settings argument.
				var result = ServicesHelper.Instance.SetRxSettings(null, request.RxSettings);
				response.Result = result.Item1;
				var newReceiverSettings = result.Item3;

				ServicesHelper.Instance.GenerateAuditForUpdateSettings(session.UserName, Request.RemoteIp, null, oldReceiverSettings, null, null, newReceiverSettings, null, null);
				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		[Authenticate]
		[RequiredRole("Admin")]
		public UpdateFriendlyNameResponse Put(UpdateFriendlyName request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();
				var response = new UpdateFriendlyNameResponse();
				long version;

				var oldCommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);
				// Works on a deep copy of the current settings so that only FriendlyName differs
				// from the stored values, and oldCommonSettings is left unchanged for the audit.
				var newCommonSettings = oldCommonSettings?.DeepClone() as CommonSettings;
				newCommonSettings.FriendlyName = request.FriendlyName;

				var result = ServicesHelper.Instance.SetCommonSettings(newCommonSettings);
				response.Result = (Result)result.Item1;
				var storedCommonSettings = result.Item2;

				// Both the stored result and the requested copy go to the audit, so any difference
				// between what was asked for and what was kept is recorded.
				ServicesHelper.Instance.GenerateAuditForUpdateSettings(session.UserName, Request.RemoteIp, oldCommonSettings, null, null, storedCommonSettings, null, null, newCommonSettings);
				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		[Authenticate]
		[RequiredRole("Admin")]
		public object Put(TimeRequest request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();
				var response = new ResultResponse();
				response.Result = ServicesHelper.Instance.SetTime(request.Time);

				// The audit is written whatever SetTime returned, so a failed time change is still
				// logged with the requested time.
				ServicesHelper.Instance.GenerateAuditForUpdateTime(session.UserName, Request.RemoteIp, request.Time);
				return response;
			}
			catch (Exception ex)
			{
				Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
				return null;
			}

		}

		[Authenticate]
		[RequiredRole("mtxp2pAdmin")]
		public object Put(MirrorSettingsPointToPointRequest request)
		{
			try
			{
				var session = SessionAs<AuthUserSession>();

				long version;

				var oldCommonSettings = ServicesHelper.Instance.GetCommonSettings(0L, 0L, out version);
				var newCommonSettings = oldCommonSettings.DeepClone() as CommonSettings;

				var response = new AggregateResultResponse();

				// Only these five fields are copied from the mirror request; every other common
				// setting keeps its current value from the clone.
				newCommonSettings.DisableAudio = request.MirrorSettings.DisableAudio;
				newCommonSettings.DisablePowerButton = request.MirrorSettings.DisablePowerButton;
				newCommonSettings.PowerRecoveryPolicy = request.MirrorSettings.PowerRecoveryPolicy;
				newCommonSettings.EnableNetworkBonding = request.MirrorSettings.EnableNetworkBonding;
				newCommonSettings.EnableHdcp = request.MirrorSettings.EnableHdcp;

				var result = ServicesHelper.Instance.SetCommonSettings(newCommonSettings);
				response.AggregateResult = result.Item1;
				var storedCommonSettings = result.Item2;

				ServicesHelper.Instance.GenerateAuditForUpdateSettings(session.UserName, Request.RemoteIp, oldCommonSettings, null, null, storedCommonSettings, null, null, newCommonSettings);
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
