/*
 * Answers read-only GET requests about the device: general, receiver or transmitter information,
 * receiver languages and keyboard layouts, initialization state, display output layout regions and
 * the latest network bandwidth measurement. Every handler reads from the shared
 * ServicesHelper.Instance. Several branch on its DeviceType, so receiver-only or transmitter-only
 * data is filled in only on a matching device and is otherwise left unset. The handlers other than
 * the init and bandwidth ones catch any exception, log a warning with the request type and caller
 * IP, and return null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;

using Funq;

using ServiceStack;
using ServiceStack.Api.OpenApi;
using ServiceStack.DataAnnotations;

using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack.Logging;

using System.Threading.Tasks;
using TaskStatus = System.Threading.Tasks.TaskStatus;

using NLog;
using ILogger = NLog.ILogger;

using AppAndDevice;
using Solnerel.ServiceInterface.WebServiceModel;

namespace Solnerel.ServiceInterface
{
	public class InformationServices : Service
	{
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		public object Get(RetrieveInfo request)
		{
			try
			{
				RetrieveInfoResponse response = new RetrieveInfoResponse();

				// The information getters report a mark through this out parameter; these handlers
				// need only the data, so each call overwrites the mark and it is never read.
				long tmpInformationMark;
				response.CommonInformation = ServicesHelper.Instance.GetCommonInformation(0, 0, out tmpInformationMark);
				// A device that is neither Receiver nor Transmitter gets a response that holds
				// only the common information.
				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					response.RxInformation = ServicesHelper.Instance.GetRxInformation(0, 0, out tmpInformationMark);
				}
				else if (ServicesHelper.Instance.DeviceType == DeviceType.Transmitter)
				{
					response.TxInformation = ServicesHelper.Instance.GetTxInformation(0, 0, out tmpInformationMark);
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveCommonInfo request)
		{
			try
			{
				RetrieveCommonInfoResponse response = new RetrieveCommonInfoResponse();

				long tmpInformationMark;
				response.CommonInformation = ServicesHelper.Instance.GetCommonInformation(0, 0, out tmpInformationMark);

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveReceiverInfo request)
		{
			try
			{
				RetrieveReceiverInfoResponse response = new RetrieveReceiverInfoResponse();

				long tmpInformationMark;
				// On a transmitter this returns an empty response with RxInformation unset rather
				// than an error.
				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					response.RxInformation = ServicesHelper.Instance.GetRxInformation(0, 0, out tmpInformationMark);
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveTransmitterInfo request)
		{
			try
			{
				RetrieveTransmitterInfoResponse response = new RetrieveTransmitterInfoResponse();

				long tmpInformationMark;
				if (ServicesHelper.Instance.DeviceType == DeviceType.Transmitter)
				{
					response.TxInformation = ServicesHelper.Instance.GetTxInformation(0, 0, out tmpInformationMark);
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveAllLanguagesAndKeyboardsRequest request)
		{
			try
			{
				RetrieveAllLanguagesAndKeyboardsResponse response = new RetrieveAllLanguagesAndKeyboardsResponse();

				// Both lists come from the receiver; on any other device type they stay unset in
				// the response.
				if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
				{
					response.AvailableLanguages = ServicesHelper.Instance.GetRxLanguages();
					response.AvailableKeyboardLayouts = ServicesHelper.Instance.GetRxKeyboards();
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveAppHostInitRequest request)
		{
			// InitDone is returned as it is, with no response wrapper and no exception handling.
			return ServicesHelper.Instance.InitDone;
		}

		public object Get(RetrieveDisplayOutputLayoutRegionsRequest request)
		{
			try
			{
				RetrieveDisplayOutputLayoutRegionsResponse response = new RetrieveDisplayOutputLayoutRegionsResponse();

				// All regions are fetched as a dictionary looked up by layout id, and then the
				// single entry the request names is picked out.
				Result res = ServicesHelper.Instance.GetAllDisplayOutputLayoutRegions(out var regions);
				// When the fetch fails, Result and the regions are left at their defaults and res
				// is not copied into the response.
				if (res.IsSuccess)
				{
					if (regions.TryGetValue(request.LayoutId, out DisplayOutputLayoutRegions fetchedRegions))
					{
						response.DisplayOutputLayoutRegions = fetchedRegions;
						response.Result = new AggregateResult(res);
					}
					else
					{
						// An id that is not among the keys yields ItemDoesNotExist, tagged with
						// the request type name.
						response.Result = new AggregateResult(ResultValue.ItemDoesNotExist, request.GetType().Name, $"Display output layout with id {request.LayoutId} does not exist.");
					}
				}

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		public object Get(RetrieveAllDisplayOutputLayoutRegionsRequest request)
		{
			try
			{
				RetrieveAllDisplayOutputLayoutRegionsResponse response = new RetrieveAllDisplayOutputLayoutRegionsResponse
				{
					Result = new AggregateResult(ServicesHelper.Instance.GetAllDisplayOutputLayoutRegions(out var regions))
				};
				// The fetch result is copied even on failure; a null dictionary or value
				// collection yields an empty list, so this list is never null.
				response.AllDisplayOutputLayoutRegions = regions?.Values?.ToList() ?? new List<DisplayOutputLayoutRegions>();

				return response;
			}
			catch (Exception ex)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {this.Request.RemoteIp}", ex);
				return null;
			}
		}

		/// <summary>
		/// Get the measured network bandwidth.
		/// </summary>
		public NetworkBandwidthTestResultResponse Get(NetworkBandwidthTestResultRequest request)
		{
			// This handler has no catch, so an exception from the bandwidth query leaves the
			// method instead of producing a null response.
			Console.WriteLine($"GET LatestNetworkBandwidthTestResultRequest from " + this.Request.RemoteIp);
			var res = ServicesHelper.Instance.GetNetworkBandwidthTestResults(out int measuredPing, out double measuredBandwidth);
			// The bandwidth is cast to int, which truncates toward zero, so 93.7 becomes 93; the
			// timestamp is the server's local time at the moment the response is built.
			return new NetworkBandwidthTestResultResponse
			{
				Result = res,
				TimeStamp = DateTime.Now,
				MeasuredPing = measuredPing,
				MaximumMeasuredBandwidth = (int)measuredBandwidth
			};
		}
	}
}
