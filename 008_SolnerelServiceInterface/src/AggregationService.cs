/*
 * Serves aggregation configurations over HTTP as a ServiceStack service. Each handler first checks
 * that the device is a receiver, then passes the request to the shared `ServicesHelper.Instance`
 * and returns that helper's `Result` inside a response DTO. Non-receiver devices get a
 * ParameterError and the helper is never called. Handlers that change data require an
 * authenticated Admin and write an audit record after the helper call, whatever the returned
 * `Result` says. If any handler throws, it logs a warning with the caller's IP and returns null
 * instead of a response.
 */
using Solnerel.Types;
using Utilities.Device;
using Solnerel.WebServiceModel;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Text;


namespace Solnerel.ServiceInterface
{
   /// <summary>
   /// Asks ServiceStack to compress the responses of every handler in this service when the client
   /// accepts compression, which matters most for the full details listing.
   /// </summary>
   [CompressResponse]
   public class AggregationService : Service
   {
      /// <summary>
      /// One static logger for all requests, used for debug, warning and raw audit lines.
      /// </summary>
      private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

      /// <summary>
      /// Lists every aggregation in one of two shapes chosen by `AggregationContentType`. For
      /// `Details`, `CompleteDetailsList` gets the configs as the helper returned them. For
      /// `ListOfIds`, `SummarizedList` gets Id/Name pairs. For example, two configs produce two
      /// pairs, and `CompleteDetailsList` stays unset.
      /// </summary>
      public object Get(AggregationListingRequest request)
      {
         try
         {
            AggregationListingResponse response = new AggregationListingResponse();

            // This receiver-only gate appears in every handler, so the helper is only asked for
            // aggregations on a receiver.
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               // The content type also goes to the helper, so the helper is called before the type
               // is checked below, including for an unsupported type.
               List<AggregationConfigDetails> configDetailsList = ServicesHelper.Instance.GetAllAggregations(request.AggregationContentType);
               // Success is set before the content type is checked. Only the final else branch
               // replaces it.
               response.Result = new AggregateResult(ResultValue.Success);
               if (request.AggregationContentType == AggregationContentsRequestType.Details)
               {
                  response.CompleteDetailsList = configDetailsList;
               }
               else if (request.AggregationContentType == AggregationContentsRequestType.ListOfIds)
               {
                  // A list of pairs, not a dictionary, so entries keep the helper's order and
                  // duplicate Ids would not throw.
                  List<KeyValuePair<string, string>> aggregationList = new List<KeyValuePair<string, string>>();

                  foreach (AggregationConfigDetails aggregationInfo in configDetailsList)
                  {
                     aggregationList.Add(new KeyValuePair<string, string>(aggregationInfo.Id, aggregationInfo.Name));
                  }

                  response.SummarizedList = aggregationList;
               }
               else
               {
                  // An unsupported content type still returns a response object, with both list
                  // fields left unset.
                  response.Result = new AggregateResult(ResultValue.ParameterError, "Unsupported aggregation content type");
               }
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            // `Request.RemoteIp` records which client caused the failure. The null return gives
            // the caller no `Result`, so the details exist only in this log.
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Fetches a single aggregation by Id. The helper returns a `Result` and fills
      /// `aggregationDetails` through an out parameter.
      /// </summary>
      public object Get(AggregationRequest request)
      {
         try
         {
            AggregationResponse response = new AggregationResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               Result result = ServicesHelper.Instance.GetAggregation(request.AggregationId, out AggregationConfigDetails aggregationDetails);
               // Details are attached only on success. On failure `AggregationDetails` stays
               // unset, but the failing `Result` is still forwarded at the next step.
               if (result.IsSuccess)
               {
                  response.AggregationDetails = aggregationDetails;
               }
               else
               {
                  // Logged only at debug level, because the failure reason already reaches the
                  // client through `response.Result`.
                  Log.Debug($"Failed to retrieve aggregation details for ID={request.AggregationId}");
               }

               response.Result = result;
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Returns aggregations grouped per user. Each dictionary key maps to that key's list of
      /// configs.
      /// </summary>
      public object Get(RetrieveLocalAggregationsRequest request)
      {
         try
         {
            RetrieveLocalAggregationsResponse response = new RetrieveLocalAggregationsResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               Result result = ServicesHelper.Instance.GetLocalAggregations(
                  out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser);
               if (result.IsSuccess)
               {
                  response.LocalAggregationsPerUser = localAggregationsPerUser;
               }
               else
               {
                  // There is no Id here, so the request object itself is put into the message
                  // through its string form.
                  Log.Debug($"Failed to retrieve local aggregations for {Request}");
               }

               response.Result = result;
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// ServiceStack checks the session and the Admin role before the method body runs, so
      /// `adminUser` below belongs to an authenticated admin.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Put(UpdateAggregationRequest request)
      {
         try
         {
            // The session is read before the device check, so it is read even when the request is
            // then refused.
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               // The helper's `Result` is returned as-is. The audit block that follows runs
               // whether the update succeeded or not.
               response.Result = ServicesHelper.Instance.UpdateAggregation(request.AggregationId, request.Name, request.Mapping);

               StringBuilder sbAudit = new StringBuilder();
               // The audit record names the user and the client IP, then lists each submitted
               // field on its own line.
               sbAudit.AppendLine($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} updated an aggregation:");
               sbAudit.AppendLine("AggregationId=" + request.AggregationId);
               sbAudit.AppendLine("Name=" + request.Name);
               // The interpolated string constant simply produces the `Mapping=` label, and the
               // mapping is written through its string form.
               sbAudit.AppendLine($"{"Mapping"}={request.Mapping}");
               // `InfoRaw` is handed the builder, so the whole multi-line record goes out as one
               // log call.
               Log.InfoRaw(sbAudit);
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Replaces the whole set of aggregations with the submitted list. The list goes to the
      /// helper unchanged, even when it is null or empty.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Put(ReplaceAllAggregationsRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               response.Result = ServicesHelper.Instance.ReplaceAllAggregations(request.AggregationsList);

               StringBuilder sbAudit = new StringBuilder();
               // A null list counts as zero entries. Both null and empty are audited as "deleted
               // all", and the foreach below then never meets a null list.
               if ((request.AggregationsList?.Count ?? 0) == 0)
               {
                  sbAudit.AppendLine($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} deleted all aggregations.");
               }
               else
               {
                  sbAudit.AppendLine($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} replaced all aggregations with the following:");
                  // Each replacement entry is audited with its Name, Id and connection mapping.
                  foreach (AggregationConfigDetails aggregation in request.AggregationsList)
                  {
                     sbAudit.AppendLine("Name=" + aggregation.Name);
                     sbAudit.AppendLine("Id=" + aggregation.Id);
                     sbAudit.AppendLine($"{"ConnectionMapping"}={aggregation.ConnectionMapping}");
                     // A blank line between entries keeps the records apart in the log.
                     sbAudit.AppendLine();
                  }
               }
               Log.InfoRaw(sbAudit);
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Starts migration of aggregations. Nothing is read from the request, so the audit line
      /// records only who asked and from where.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Put(MigrateAggregationsRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               response.Result = ServicesHelper.Instance.MigrateAggregations();

               // This audit line is written after the migration call returns, whatever result it
               // gave.
               Log.InfoRaw($"[Audit] Migration of aggregations was requested by user \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp}.");
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Adds an aggregation built from the submitted Id, Name and mapping. The audit layout
      /// matches the update handler, so both kinds of change read the same in the log.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Post(AddAggregationRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               // The helper decides whether the add succeeds, for example what happens with an Id
               // that already exists. This handler only passes the values through.
               response.Result = ServicesHelper.Instance.AddAggregation(request.AggregationId, request.Name, request.Mapping);

               StringBuilder sbAudit = new StringBuilder();
               sbAudit.AppendLine($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} added the following aggregration:");
               sbAudit.AppendLine("AggregationId=" + request.AggregationId);
               sbAudit.AppendLine("Name=" + request.Name);
               sbAudit.AppendLine($"{"Mapping"}={request.Mapping}");
               Log.InfoRaw(sbAudit);
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Uses the same request DTO as the single-aggregation Get, told apart by HTTP verb. Its
      /// `AggregationResponse` carries only `Result`, and `AggregationDetails` is never set here.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public object Delete(AggregationRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            AggregationResponse response = new AggregationResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               response.Result = ServicesHelper.Instance.DeleteAggregation(request.AggregationId);

               // The audit line records the requested Id even when the helper reported a failure.
               Log.InfoRaw($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} deletion the aggregation with ID {request.AggregationId}.");
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Removes all aggregations in one call, with no list involved.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Delete(DeleteAllAggregationsRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               response.Result = ServicesHelper.Instance.DeleteAllAggregations();

               // This audit line has the same wording as the empty-list case of the replace
               // handler, so the log does not show which endpoint was used.
               Log.InfoRaw($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} deleted all aggregations.");
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }

      /// <summary>
      /// Clears the per-user aggregations that the local retrieval handler returns, separately from
      /// the shared set.
      /// </summary>
      [Authenticate]
      [RequiredRole("Admin")]
      public ResultResponse Delete(DeleteAllLocalAggregationsRequest request)
      {
         try
         {
            AuthUserSession adminUser = SessionAs<AuthUserSession>();
            ResultResponse response = new ResultResponse();
            if (ServicesHelper.Instance.DeviceType == DeviceType.Receiver)
            {
               // The helper takes no arguments, so every user's local aggregations are cleared
               // together.
               response.Result = ServicesHelper.Instance.DeleteAllLocalAggregations();

               Log.InfoRaw($"[Audit] User \"{adminUser.UserName}\" with a web request originating from {Request.RemoteIp} deleted all local per-user aggregations.");
            }
            else
            {
               response.Result = new AggregateResult(ResultValue.ParameterError, "Only supported on receiver devices");
            }

            return response;
         }
         catch (Exception exception)
         {
            Log.Warn(
               $"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}",
               exception);

            return null;
         }
      }
   }
}
