/*
 * Exposes aggregation configuration through ServiceStack handlers: three Get handlers list all
 * aggregations, fetch one by ID or fetch the per-user local sets, and Admin-only handlers add,
 * update, replace, migrate and delete them. Every handler first checks that
 * ServicesHelper.Instance reports a Receiver device and otherwise answers NotSupportedOnDevice
 * without reading or changing any aggregation. The work itself is delegated to ServicesHelper,
 * whose Result is passed back to the caller unchanged. Each write handler then records an audit
 * entry built by StringHelper.FormatTextWithUsername from the session user name and the caller's
 * IP. Any exception is logged as a warning and the handler returns null instead of a response.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Solnerel.WebServiceModel;
using ServiceStack;

using NLog;
using AppAndDevice;
using Utilities.Device.Core;
using Solnerel.Types;

namespace Solnerel.ServiceInterface
{
    public class AggregationService : Service
    {
        /// <summary>
        /// Static, so every instance of this service shares it for debug, audit and failure
        /// messages.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Get the list of all aggregations.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(AggregationListingRequest request)
        {
            try
            {
                AggregationListingResponse response = new AggregationListingResponse();

                // This device-role gate appears in every handler: anything other than Receiver
                // goes to the else branch, and no aggregation data is read.
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // Get the requested list
                    List<AggregationConfigDetails> aggregationList =
                            ServicesHelper.Instance.GetAllAggregations(request.AggregationContentType);

                    // Depend on the type of package we're supposed to create what data gets added to the response
                    if (request.AggregationContentType == AggregationContentsRequestType.CompleteDetails)
                    {
                        // The content type was already passed to GetAllAggregations above, so the
                        // helper has been told which form to prepare before this branch picks
                        // which response list to fill.
                        response.CompleteDetailsList = aggregationList;
                    }
                    else if (request.AggregationContentType == AggregationContentsRequestType.Summarized)
                    {
                        // convert to a summarized list (remove the mapping)
                        List<KeyValuePair<string, string>> summarizedList = new List<KeyValuePair<string, string>>();
                        // The Id and Name of each aggregation become one pair, in list order. For
                        // example, entries {Id "a1", Name "Hall"} and {Id "a2", Name "Yard"}
                        // become ("a1","Hall") and ("a2","Yard"). An empty list gives an empty
                        // SummarizedList, and the result is still OK.
                        foreach (AggregationConfigDetails aggregationDetails in aggregationList)
                        {
                            summarizedList.Add(new KeyValuePair<string, string>(aggregationDetails.Id, aggregationDetails.Name));
                        }

                        response.SummarizedList = summarizedList;
                    }
                    else
                    {
                        // Any other content type returns early, so the OK result below is never
                        // set. The list fetched above is then discarded.
                        response.Result =
                            new AggregateResult(ResultValue.NotSupportedOnDevice, $"Unsupported aggregation content type");
                        return response;
                    }

                    // This is reached only for CompleteDetails or Summarized. Just one of
                    // CompleteDetailsList and SummarizedList is filled, and the other keeps its
                    // default.
                    response.Result = new AggregateResult(ResultValue.OK);
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                // All handlers in this class share this message text, so the request type name is
                // what identifies the handler that failed.
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                // The exception is swallowed here. The caller gets null rather than a response
                // carrying a failing Result.
                return null;
            }
        }


        /// <summary>
        /// Get details for an aggregation.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(AggregationRequest request)
        {
            try
            {
                AggregationResponse response = new AggregationResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // GetAggregation reports success through its Result and hands the details back
                    // as an out value.
                    Result retrieveAggregationResult =
                        ServicesHelper.Instance.GetAggregation(request.AggregationId, out AggregationConfigDetails aggregationDetails);


                    if (retrieveAggregationResult.IsSuccess)
                    {
                        // The details are copied into the response only when IsSuccess is true.
                        response.AggregationDetails = aggregationDetails;
                    }
                    else
                    {
                        // On failure AggregationDetails stays unset. The helper's failing Result
                        // is still returned below.
                        Log.Debug($"Failed to retrieve aggregation details for ID={request.AggregationId}");
                    }

                    // The helper's Result is forwarded as is, so any success or failure detail
                    // comes from ServicesHelper and not from this handler.
                    response.Result = retrieveAggregationResult;
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from "+
                         Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieve the configured local aggregations, i.e. the aggregations available to individual users rather than globally.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RetrieveLocalAggregationsRequest request)
        {
            try
            {
                RetrieveLocalAggregationsResponse response = new RetrieveLocalAggregationsResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // The out dictionary maps each string key to its list of aggregations. It
                    // reaches the client only when the lookup succeeds.
                    Result retrieveLocalAggregations =
                        ServicesHelper.Instance.GetLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser);


                    if (retrieveLocalAggregations.IsSuccess)
                    {
                        response.LocalAggregationsPerUser = localAggregationsPerUser;
                    }
                    else
                    {
                        // base.Request is the ServiceStack request object, not the typed request
                        // DTO, and it is interpolated through its string form.
                        Log.Debug($"Failed to retrieve local aggregations for {base.Request}");
                    }

                    response.Result = retrieveLocalAggregations;
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Every write handler needs an authenticated session with the Admin role, so SessionAs
        /// below has a user name to put into the audit entry.
        /// </summary>
        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Put(UpdateAggregationRequest request)
        {
            try
            {
                // The session is read before the device check. On non-receiver devices it is
                // fetched but never used.
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // The ID, new name and mapping go straight to the helper with no checks here.
                    // The audit entry below is written after the call, whatever Result it
                    // returned.
                    response.Result =
                        ServicesHelper.Instance.UpdateAggregation(request.AggregationId, request.Name, request.Mapping);

                    // Audit logging
                    StringBuilder sb = new StringBuilder();
                    // This text starts with a closing quote because FormatTextWithUsername
                    // receives the "User '" prefix and the user name separately, and this text
                    // follows them.
                    sb.AppendLine(
                        $"' with a web request originating from {Request.RemoteIp} updated an aggregation:");
                    sb.AppendLine($"AggregationId={request.AggregationId}");
                    sb.AppendLine($"Name={request.Name}");
                    // nameof gives the literal label "Mapping", and the value is written in its
                    // interpolated string form.
                    sb.AppendLine($"{nameof(request.Mapping)}={request.Mapping}");


                    // FormatTextWithUsername returns two strings: logText goes to the raw audit
                    // log and debugText to the ordinary info log.
                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "User '",
                                        sessionInfoInUse.UserName,
                                        sb.ToString());
                    // The same event is logged twice, once with InfoRaw and an [Audit] tag and
                    // once with Info and a [User] tag.
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User]{debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Put(ReplaceAllAggregationsRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // The list is passed on even when it is null or empty. The branch below only
                    // decides how the event is worded in the audit log.
                    response.Result =
                        ServicesHelper.Instance.ReplaceAllAggregations(request.AggregationsList);

                    // Audit logging
                    if (request.AggregationsList.IsNullOrEmpty())
                    {
                        // A null or empty list is recorded as deleting all aggregations, the same
                        // wording the DeleteAllAggregationsRequest handler uses.
                        var (logText, debugText) =
                                StringHelper.FormatTextWithUsername(
                                            "User '",
                                            sessionInfoInUse.UserName,
                                            $"' with a web request originating from {Request.RemoteIp} deleted all aggregations.");
                        Log.InfoRaw($"[Audit] {logText}");
                        Log.Info($"[User] {debugText}");
                    }
                    else
                    {
                        var (logText, debugText) =
                                StringHelper.FormatTextWithUsername(
                                            "User '",
                                            sessionInfoInUse.UserName,
                                            $"' with a web request originating from {Request.RemoteIp} replaced all aggregations with the following:");
                        StringBuilder sb = new StringBuilder();
                        // Each replacement aggregation adds lines for Name, Id and
                        // ConnectionMapping followed by a blank line. For example, two
                        // aggregations add eight lines.
                        foreach (var aggr in request.AggregationsList)
                        {
                            sb.AppendLine($"Name={aggr.Name}");
                            sb.AppendLine($"Id={aggr.Id}");
                            sb.AppendLine($"{nameof(aggr.ConnectionMapping)}={aggr.ConnectionMapping}");
                            sb.AppendLine();
                        }

                        // The per-aggregation block is appended after the header text in both log
                        // variants, so the full replacement list appears in the audit and user
                        // entries alike.
                        Log.InfoRaw($"[Audit] {logText}{sb}");
                        Log.Info($"[User] {debugText}{sb}");
                    }
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Put(MigrateAggregationsRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // Migration reads nothing from the request, so only the user and IP are
                    // recorded.
                    response.Result =
                        ServicesHelper.Instance.MigrateAggregations();

                    // Here the prefix itself names the action, so the text after the user name
                    // only adds where the request came from.
                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "Migration of aggregations was requested by user '",
                                        sessionInfoInUse.UserName,
                                        $"' with a web request originating from {Request.RemoteIp}.");
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User] {debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }


        /// <summary>
        /// Add an aggregation.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Post(AddAggregationRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // ID, name and mapping are taken from the request and passed on without any
                    // check in this handler. The helper's Result decides whether the add
                    // succeeded.
                    response.Result =
                        ServicesHelper.Instance.AddAggregation(request.AggregationId, request.Name, request.Mapping);

                    // Audit logging
                    StringBuilder sb = new StringBuilder();
                    // This has the same layout as the update audit: a line starting with a quote,
                    // then one line each for ID, name and mapping.
                    sb.AppendLine(
                        $"' with a web request originating from {Request.RemoteIp} added the following aggregration:");
                    sb.AppendLine($"AggregationId={request.AggregationId}");
                    sb.AppendLine($"Name={request.Name}");
                    sb.AppendLine($"{nameof(request.Mapping)}={request.Mapping}");


                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "User '",
                                        sessionInfoInUse.UserName,
                                        sb.ToString());
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User] {debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Delete an aggregation.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate, RequiredRole("Admin")]
        public object Delete(AggregationRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                // Delete reuses AggregationRequest and answers with an AggregationResponse, but
                // only Result is set, so AggregationDetails stays empty.
                AggregationResponse response = new AggregationResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    response.Result = ServicesHelper.Instance.DeleteAggregation(request.AggregationId);

                    // The audit entry names the requested ID even when DeleteAggregation reported
                    // a failure.
                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "User '",
                                        sessionInfoInUse.UserName,
                                        $"' with a web request originating from {Request.RemoteIp} deleted the aggregation with ID {request.AggregationId}.");
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User] {debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Delete all aggregations.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Delete(DeleteAllAggregationsRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // No request field is read. The Result of DeleteAllAggregations is returned
                    // unchanged.
                    response.Result = ServicesHelper.Instance.DeleteAllAggregations();

                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "User '",
                                        sessionInfoInUse.UserName,
                                        $"' with a web request originating from {Request.RemoteIp} deleted all aggregations.");
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User] {debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Delete only the list of local, per-user, aggregations.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [Authenticate, RequiredRole("Admin")]
        public ResultResponse Delete(DeleteAllLocalAggregationsRequest request)
        {
            try
            {
                AuthUserSession sessionInfoInUse = base.SessionAs<AuthUserSession>();
                ResultResponse response = new ResultResponse();
                if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
                {
                    // This targets the per-user local lists, the same set that the
                    // RetrieveLocalAggregationsRequest handler returns.
                    response.Result = ServicesHelper.Instance.DeleteAllLocalAggregations();

                    // The audit wording says "local per-user" so that this entry can be told apart
                    // from the delete-all-aggregations entry.
                    var (logText, debugText) =
                            StringHelper.FormatTextWithUsername(
                                        "User '",
                                        sessionInfoInUse.UserName,
                                        $"' with a web request originating from {Request.RemoteIp} deleted all local per-user aggregations.");
                    Log.InfoRaw($"[Audit] {logText}");
                    Log.Info($"[User] {debugText}");
                }
                else
                {
                    response.Result =
                        new AggregateResult(ResultValue.NotSupportedOnDevice, $"Only supported on receiver devices");
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from " +
                         Request.RemoteIp, ex);
                return null;
            }
        }
    }
}
