/*
 * Sends unit-control requests that remove a device secret and set or clear a device's cluster
 * siblings, without validating the inputs first. Each method captures the controller's
 * Credentials, calls SendRequestAsync with a request object and an HTTP verb, and maps the outcome
 * to a Result. WebServiceException and WebException are turned into an AggregateResult through
 * WebExceptionsHandler, and other exceptions propagate. A missing response yields a GenericFail
 * result that names the method, the UUID and the primary host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack;
using Nito.AsyncEx;
using Result = Solnerel.Types.Result;
using Utilities.Internal.Shared;

namespace KVMClient
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public sealed partial class SV2Controller
    {
        #region Private Static Fields
        // ReSharper disable once InconsistentNaming
        private static readonly ILogger2 Log = LoggerManager.GetLogger2();
        #endregion

        #region Operations
        #region Not in production yet
        /// <summary>
        /// Removes a secret.
        /// </summary>
        /// <param name="uuid">The target UUID.</param>
        /// <param name="uri">The target URI.</param>
        /// <param name="secretType">The secret to remove.</param>
        /// <param name="cancelToken">The operation cancellation token.</param>
        /// <returns></returns>
        private async Task<Result> RemoveDeviceSecretNoValidationAsync(string uuid, UnitUri uri, DeviceSecretType secretType, CancellationToken cancelToken)
        {
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{2}{Log.Separator}Removing device secret {secretType} on {uuid} at {uri.Primary.Host}.");

            var credentials = Credentials;
            Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}Calling SendRequestAsync with Delete");

            var request = new ModifyDeviceSecretRequest { DeviceSecretType = secretType };
            // The local function captures request, uri, credentials and cancelToken;
            // ConfigureAwait(false) lets the continuation run off the caller's context.
            async Task<ResultResponse> TryResponseAsync() => await SendRequestAsync<ResultResponse>(request, "DELETE", uri, credentials, cancelToken).ConfigureAwait(false);

            // response starts as null so that the check after the try can detect a missing
            // response; the catch returns early, so that check runs only when the call returned
            // normally.
            ResultResponse response = null;
            Result result;
            try {
                response = await TryResponseAsync();
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException) {
                // Only web-service and transport errors are converted here; any other exception
                // passes to the caller.
                return new AggregateResult(WebExceptionsHandler(ex));
            }
            finally {
                // The finally block logs completion on every path, including the early return from
                // the catch and any exception that propagates.
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Delete completed");
            }

            // A non-null response passes its Result through unchanged, even when that Result is
            // itself null.
            if (response is not null) {
                result = response.Result;
            }
            else {
                Log.Debug($"{Log.GetCallSite()}{Log.Separator}[Unit-control]{Log.Separator}{uuid}{Log.Separator}SendRequestAsync with Delete completed with a null response");
                result = new Result(ResultValue.GenericFail, nameof(RemoveDeviceSecretNoValidationAsync), String.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            }

            return result;
        }

        /// <summary>
        /// Assign cluster siblings for a device including itself.
        /// </summary>
        /// <param name="uuid">The target UUID.</param>
        /// <param name="uri">The target URI.</param>
        /// <param name="siblingUuids">The siblings to be assigned for cluster.</param>
        /// <param name="cancelToken">The operation cancellation token.</param>
        /// <returns></returns>
        private async Task<Result> AssignClusterSiblingsNoValidationAsync(string uuid, UnitUri uri, IEnumerable<string> siblingUuids, CancellationToken cancelToken)
        {
            var credentials = Credentials;
            Result result = null;
            try {
                // Siblings are collected into a hash set, so duplicate UUIDs collapse; for
                // example, a, b, a is sent as a and b.
                var request = new UpdateSiblingsRequest { SiblingsType = DeviceType.Cluster, Siblings = siblingUuids.ToHashSet() };
                // POST assigns the sibling list as given; uuid is not added to it, so the caller
                // must include the device itself.
                var response = await SendRequestAsync<ResultResponse>(request, "POST", uri, credentials, cancelToken).ConfigureAwait(false);
                // The null-conditional covers both a null response and a null Result, and either
                // one falls through to the GenericFail below.
                result = response?.Result;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException) {
                return new AggregateResult(WebExceptionsHandler(ex));
            }

            // ??= builds the failure only when no Result arrived; a Result from the device,
            // whether success or failure, is returned as is.
            result ??= new Result(ResultValue.GenericFail, nameof(AssignClusterSiblingsNoValidationAsync), String.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            return result;
        }

        /// <summary>
        /// Delete cluster siblings for a device including itself.
        /// </summary>
        /// <param name="uuid">The target UUID.</param>
        /// <param name="uri">The target URI.</param>
        /// <param name="cancelToken">The operation cancellation token.</param>
        /// <returns></returns>
        private async Task<Result> DeleteClusterSiblingsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var credentials = Credentials;
            Result result = null;
            try {
                // The request carries only the sibling type with no Siblings set, and it is sent
                // with DELETE instead of POST.
                var request = new UpdateSiblingsRequest { SiblingsType = DeviceType.Cluster };
                var response = await SendRequestAsync<ResultResponse>(request, "DELETE", uri, credentials, cancelToken).ConfigureAwait(false);
                result = response?.Result;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException) {
                return new AggregateResult(WebExceptionsHandler(ex));
            }

            result ??= new Result(ResultValue.GenericFail, nameof(DeleteClusterSiblingsNoValidationAsync), String.Format(RequestMessageWebResponseEmptyFormat, uuid, uri.Primary.Host));
            return result;
        }
        #endregion
        #endregion

    }
}
