/*
 * Implements the unit commands behind the controller's public methods. Most commands build a
 * request and pass it through TrySendAsync. Their outcome falls back from the web error, to the
 * response's own Result, to an EmptyResponse result. Commands that return bare data give null
 * whenever the call failed. WebExceptionsHandler turns 401/403 and other web failures into Result
 * values and may raise ValidateCredentialsRequested. Log downloads first ask the unit to build
 * packages, then stream each package with HttpClient while reporting per-file and overall
 * progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KVMClient.Internal;
using ServiceStack;
using ServiceStack.Text;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using Result = Solnerel.Types.Result;
using SystemTime = Solnerel.Types.SystemTime;

namespace KVMClient
{
    /// <summary>
    /// Log category codes written in the unit-control log lines.
    /// </summary>
    internal enum LogCategory
    {
        ActionAttempted
    }

    /// <summary>
    /// The command implementations the public methods hand on to once their arguments are checked:
    /// each sends its request to the unit and turns a web failure into a Result.
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Helpers

        /// <summary>
        /// Asks the application to check the user's credentials again (the unit no longer accepts them).
        /// </summary>
        private void ValidateCredentials()
        {
            // Subscribers receive this controller as sender; with no subscribers, nothing happens.
            this.ValidateCredentialsRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Maps a WebServiceException or WebException to a Result: a 401/403 whose message is the
        /// LDAP invalid-credential code asks for the credentials again and gives AuthenticationFailed,
        /// any other 401/403 gives AuthorizationFailed, anything else WEB_SERVICE_CALL_FAILED.
        /// </summary>
        private Result WebExceptionsHandler(Exception ex, string source = nameof(SV2Controller))
        {
            // For other exception kinds, status and code stay null and fall through to
            // WEB_SERVICE_CALL_FAILED.
            int? statusCode = null;
            string code = null;
            if (ex is WebServiceException webServiceException)
            {
                statusCode = webServiceException.StatusCode;
                // For service exceptions, the error message is what gets compared with
                // InvalidCredentialLdapCode; for a plain WebException, the status description is
                // compared.
                code = webServiceException.ErrorMessage;
            }
            else if (ex is WebException webException && webException.Response is HttpWebResponse response)
            {
                statusCode = (int)response.StatusCode;
                code = response.StatusDescription;
            }

            if (statusCode == 401 || statusCode == 403)
            {
                if (code == InvalidCredentialLdapCode)
                {
                    Log.Warn($"{source}: user credentials are no longer valid.", source);
                    // The event is raised before the result is returned, so handlers run on the
                    // calling path.
                    this.ValidateCredentials();
                    return new Result(ResultValue.AuthenticationFailed, source, ex.Message);
                }

                Log.Warn($"{source}: user wasn't granted permission to do this operation.", source);
                return new Result(ResultValue.AuthorizationFailed, source, ex.Message);
            }

            Log.Error($"{source}: the web service call failed", ex, source);
            return new Result(ResultValue.WEB_SERVICE_CALL_FAILED, source, ex.Message);
        }

        private static Result EmptyResponse(string source, string uuid, UnitUri uri)
        {
            // The message is formatted with the uuid and the primary host, or with the UnknownUuid
            // or UnknownUri placeholders when they are null.
            return new Result(ResultValue.ResponseValueIsNull, source, string.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri));
        }

        /// <summary>
        /// Sends the request; a web failure comes back as the handler's Result and a null response.
        /// </summary>
        private async Task<Tuple<TResponse, Result>> TrySendAsync<TResponse>(IReturn<TResponse> request, string method, UnitUri uri, Credentials credentials, CancellationToken cancelToken, string source)
        {
            // Logs the host, HTTP method and request type name before each call.
            Log.Debug($"{Log.GetCallSite(source)}{Log.Separator}[Unit-control]{Log.Separator}{uri?.Primary?.Host ?? UnknownUri}{Log.Separator}Calling {method} {request.GetType().Name}", caller: source);
            try
            {
                var response = await SendRequestAsync(request, method, uri, credentials, cancelToken).ConfigureAwait(false);
                return Tuple.Create(response, (Result)null);
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // For reference response types the response is null here, so callers test both
                // parts of the tuple.
                return Tuple.Create(default(TResponse), WebExceptionsHandler(ex, source));
            }
        }

        /// <summary>
        /// Downloads a file the unit serves at the given path into localPath, reporting progress.
        /// </summary>
        private async Task<long> DownloadFileAsync(UnitUri uri, Credentials credentials, string remotePath, string localPath, CancellationToken cancelToken, IProgress<long> progress, TimeSpan transferChunkTimeout)
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => RestWebServiceClientBase.ValidateRemoteCertificate(message, certificate, chain, errors)
            };
            using (var client = new HttpClient(handler))
            {
                if (credentials != null && !string.IsNullOrEmpty(credentials.UserName))
                {
                    // The Basic header is added only when a user name is set; it is the base64 of
                    // the UTF-8 bytes of "user:password".
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.UserName}:{credentials.Password}")));
                }

                var fileUri = new Uri(uri.Primary, remotePath);
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                // rather than buffered whole.
                using (var response = await client.GetAsync(fileUri, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // A non-success status is thrown as a WebServiceException carrying the
                        // status code, so callers can map 401/403 through WebExceptionsHandler.
                        throw new WebServiceException(response.ReasonPhrase) { StatusCode = (int)response.StatusCode, StatusDescription = response.ReasonPhrase };
                    }

                    using (var source = await response.Content.ReadAsStreamAsync(cancelToken).ConfigureAwait(false))
                    using (var destination = File.Create(localPath))
                    {
                        await CopyStreamAsync(source, destination, cancelToken, progress, transferChunkTimeout).ConfigureAwait(false);
                        // Returns the written file's length, which the caller adds to its running
                        // total.
                        return destination.Length;
                    }
                }
            }
        }

        #endregion

        #region Logs and tests

        private async Task<Result> DeleteLogFilesNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            // Asks for deletion of all logs. The result falls back from the web error, to the
            // response's Result, to an EmptyResponse result.
            var (response, error) = await TrySendAsync(new DeleteLogFilesRequest { Criteria = LogDeletionCriteria.All }, "DELETE", uri, Credentials, cancelToken, nameof(DeleteLogFilesAsync)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(DeleteLogFilesAsync), uuid, uri);
        }

        /// <summary>
        /// Has the unit build its log packages, then downloads each into localFolder.
        /// </summary>
        private async Task<AggregateResult> DownloadLogFilesNoValidationAsync(string uuid, UnitUri uri, string packagePassword, string localFolder, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            // Credentials are read once, so the package request and every download use the same
            // values.
            var credentials = Credentials;
            var request = new CreateLogPackageRequest { PackageType = logType, PackagePassword = packagePassword };
            var (response, error) = await TrySendAsync(request, "POST", uri, credentials, cancelToken, nameof(DownloadLogFilesAsync)).ConfigureAwait(false);
            if (error != null)
            {
                return new AggregateResult(error);
            }
            if (response == null)
            {
                return new AggregateResult(EmptyResponse(nameof(DownloadLogFilesAsync), uuid, uri));
            }

            var results = new List<Result>();
            var packages = response.PackagesDetails ?? new List<PackageDetails>();
            // Counts only packages whose Result is null or successful, which are the ones the loop
            // downloads. For example, sizes 10, 20 and 30 with the second failed give 40.
            long totalBytes = packages.Where(p => p.Result?.IsSuccess != false).Sum(p => p.Size);
            long doneBytes = 0;
            Directory.CreateDirectory(localFolder);
            for (int index = 0; index < packages.Count; index++)
            {
                var package = packages[index];
                // A failed package contributes its own Result and is not downloaded.
                if (package.Result != null && !package.Result.IsSuccess)
                {
                    results.Add(package.Result);
                    continue;
                }

                // Only the file name of the package path is kept, so, for example, "/x/y/a.zip"
                // lands at localFolder/a.zip.
                var localPath = Path.Combine(localFolder, Path.GetFileName(package.FilePath));
                long before = doneBytes;
                // before and current are copies for the progress lambda, because doneBytes and
                // index change in later iterations.
                int current = index;
                // Example: a 200-byte package with 50 bytes received, 100 bytes done before it and
                // 400 bytes in total reports 25% for the file, 150 bytes and 37% overall. A zero
                // size reports 100%.
                var fileProgress = new Progress<long>(bytes => progress?.Report(new DownloadFileProgressInfo(localPath, package.FilePath, package.Size, bytes,
                    package.Size > 0 ? (int)(bytes * 100 / package.Size) : 100, totalBytes, before + bytes,
                    totalBytes > 0 ? (int)((before + bytes) * 100 / totalBytes) : 100, current, packages.Count)));
                try
                {
                    // doneBytes advances only after a whole file completes.
                    doneBytes += await DownloadFileAsync(uri, credentials, package.FilePath, localPath, cancelToken, fileProgress, transferChunkTimeout).ConfigureAwait(false);
                    results.Add(new Result(ResultValue.OK, nameof(DownloadLogFilesAsync), localPath));
                }
                catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is HttpRequestException || ex is IOException || ex is TimeoutException)
                {
                    // Service exceptions, including the non-success status thrown by
                    // DownloadFileAsync, go through WebExceptionsHandler so 401/403 map to the
                    // authentication and authorization results.
                    results.Add(ex is WebServiceException ? WebExceptionsHandler(ex, nameof(DownloadLogFilesAsync)) : new Result(ResultValue.WEB_SERVICE_CALL_FAILED, nameof(DownloadLogFilesAsync), ex.Message));
                }
            }

            // Holds one Result per package, in package order.
            return new AggregateResult(results);
        }

        /// <summary>
        /// Fetches the unit's last bandwidth test result and, when it is newer than lastTestRun,
        /// writes it into localFolder; the file path is returned (null when nothing newer).
        /// </summary>
        private async Task<Tuple<Result, string>> DownloadNetworkBandwidthTestResultsNoValidationAsync(string uuid, UnitUri uri, string localFolder, DateTime lastTestRun, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new NetworkBandwidthTestResultRequest(), "GET", uri, Credentials, cancelToken, nameof(DownloadNetworkBandwidthTestResultsAsync)).ConfigureAwait(false);
            if (error != null || response == null)
            {
                return Tuple.Create(error ?? EmptyResponse(nameof(DownloadNetworkBandwidthTestResultsAsync), uuid, uri), (string)null);
            }
            // A failed unit result, or a timestamp not later than lastTestRun, returns no path;
            // equal timestamps count as not newer.
            if (response.Result?.IsSuccess == false || response.TimeStamp <= lastTestRun)
            {
                // A response without a Result counts as OK.
                return Tuple.Create(response.Result ?? new Result(ResultValue.OK), (string)null);
            }

            Directory.CreateDirectory(localFolder);
            // The name combines the uuid and the timestamp formatted as yyyyMMdd_HHmmss; writing
            // the same test again overwrites the file.
            var path = Path.Combine(localFolder, $"NetworkBandwidthTest_{uuid}_{response.TimeStamp:yyyyMMdd_HHmmss}.json");
            // The whole response is serialized, not just the Result.
            File.WriteAllText(path, JsonSerializer.SerializeToString(response));
            return Tuple.Create(response.Result ?? new Result(ResultValue.OK), path);
        }

        private async Task<Result> StopNetworkBandwidthNoValidationTest(UnitUri uri, string uuid, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new NetworkBandwidthTestRequest(), "DELETE", uri, Credentials, cancelToken, nameof(StopNetworkBandwidthTest)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(StopNetworkBandwidthTest), uuid, uri);
        }

        private async Task<Result> ConfigureDebugOptionsNoValidationAsync(string uuid, UnitUri uri, string options)
        {
            // Sent with CancellationToken.None, so the caller cannot cancel this call.
            var (response, error) = await TrySendAsync(new ConfigureDebugControlRequest { ControlString = options }, "POST", uri, Credentials, CancellationToken.None, nameof(ConfigureDebugOptionsAsync)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(ConfigureDebugOptionsAsync), uuid, uri);
        }

        private async Task<Result> SetTimeNoValidationAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new TimeRequest(time), "PUT", uri, Credentials, cancelToken, nameof(SetTimeAsync)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(SetTimeAsync), uuid, uri);
        }

        #endregion

        #region Users

        /// <summary>
        /// Null when the unit couldn't be asked.
        /// </summary>
        private async Task<List<User>> GetUsersNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            // The error is discarded; a failed call and a response without a Users list both give
            // null.
            var (response, _) = await TrySendAsync(new RetrieveUsers(), "GET", uri, credentials, cancelToken, nameof(GetUsersAsync)).ConfigureAwait(false);
            return response?.Users;
        }

        private async Task<Tuple<AggregateResult, List<User>>> SetUsersNoValidationAsync(string uuid, UnitUri uri, Credentials credentials, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new UpdateUsersRequest { Users = userEdits }, "PUT", uri, credentials, cancelToken, nameof(SetUsersAsync)).ConfigureAwait(false);
            if (response == null)
            {
                // Without a response, the error or an empty-response result is wrapped into a
                // single-entry AggregateResult.
                return Tuple.Create(new AggregateResult(error ?? EmptyResponse(nameof(SetUsersAsync), uuid, uri)), (List<User>)null);
            }
            // With a response, the unit's own aggregate result and user list are returned as they
            // are.
            return Tuple.Create(response.Result, response.Users);
        }

        /// <summary>
        /// True while the unit still lists its default administrator (no first admin created yet).
        /// </summary>
        private async Task<bool> IsDefaultAdminAccountActiveNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var users = await GetUsersNoValidationAsync(uuid, uri, Credentials, cancelToken).ConfigureAwait(false);
            // A failed call, with null users, counts as false.
            return users?.Any(u => u.IsDefaultAdmin) == true;
        }

        private async Task<Result> CreateFirstAdminAsync(string uuid, UnitUri uri, string userName, string password, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new CreateFirstAdminUserRequest { UserName = userName, Password = password }, "PUT", uri, Credentials, cancelToken, nameof(CreateFirstAdminWithCurrentUserAsync)).ConfigureAwait(false);
            // The response itself is the Result here, so it is used directly.
            return error ?? response ?? EmptyResponse(nameof(CreateFirstAdminWithCurrentUserAsync), uuid, uri);
        }

        private async Task<Result> ChangeUserPasswordNoValidationAsync(string uuid, UnitUri uri, Credentials currentCredentials, string userName, string newPassword, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new UpdateUserPasswordRequest { UserName = userName, Password = newPassword }, "POST", uri, currentCredentials, cancelToken, nameof(ChangeUserPasswordAsync)).ConfigureAwait(false);
            var result = error ?? response ?? EmptyResponse(nameof(ChangeUserPasswordAsync), uuid, uri);
            // The stored password follows a successful change of the signed-in user's own password.
            if (result.IsSuccess && this.Credentials != null && this.Credentials.UserName == userName)
            {
                this.Password = newPassword;
            }
            return result;
        }

        private async Task<Tuple<Result, String>> SetAutomaticLoginUserNameNoValidationAsync(String uuid, UnitUri uri, Credentials credentials, String userNameForAutomaticLogin, CancellationToken cancelToken)
        {
            var request = new UpdateAutomaticLoginUserRequest
            {
                UserName = userNameForAutomaticLogin,
                Password = credentials?.UserName == userNameForAutomaticLogin ? credentials?.Password : null
            };
            var (response, error) = await TrySendAsync(request, "PUT", uri, credentials, cancelToken, nameof(SetAutomaticLoginUserNameAsync)).ConfigureAwait(false);
            if (response == null)
            {
                return Tuple.Create(error ?? EmptyResponse(nameof(SetAutomaticLoginUserNameAsync), uuid, uri), (String)null);
            }
            return Tuple.Create(response.Result, response.UserName);
        }

        #endregion

        #region Connection

        [Obsolete("ConnectToTxAsync is deprecated, please use ConnectAsync instead.")]
        private async Task<Result> ConnectToTxNoValidationAsync(string receiverUuid, UnitUri receiverUri, string transmitterUuid, UnitUri transmitterUri, CancellationToken cancelToken)
        {
            // The transmitter is identified by the host of its primary URI and by its uuid as
            // serial number.
            var request = new CreateConnectionToTx { Address = transmitterUri.Primary.Host, SerialNumber = transmitterUuid };
            var (response, error) = await TrySendAsync(request, "PUT", receiverUri, Credentials, cancelToken, nameof(ConnectToTxAsync)).ConfigureAwait(false);
            // A returned context is pushed to unitsMonitor before the result is returned.
            if (response?.Context != null)
            {
                await unitsMonitor.NotifyUnitChangedAsync(receiverUuid, receiverUri, response.Context).ConfigureAwait(false);
            }
            // Unlike other commands, the fallback is ACTION_FAILED, with the receiver's uuid and
            // host in the message.
            return error ?? (Result)response?.Result ?? new Result(ResultValue.ACTION_FAILED, nameof(ConnectToTxAsync), string.Format(RequestMessageWebResponseEmptyFormat, receiverUuid, receiverUri.Primary.Host));
        }

        #endregion

        #region Settings, EDID, languages

        private async Task<Dictionary<int, EdidSettings>> GetFixedEdidSettingsNoValidationAsync(String uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            var (response, _) = await TrySendAsync(new RetrieveFixedEdidSettingsRequest(), "GET", uri, credentials, cancelToken, nameof(GetFixedEdidSettingsAsync)).ConfigureAwait(false);
            // Keyed by display port index; null on any failure.
            return response?.EdidsByDisplayPortIndex;
        }

        private async Task<AggregateResult> SetFixedEdidSettingsNoValidationAsync(String uuid, UnitUri uri, Credentials credentials, Dictionary<Int32, EdidSettings> edidByDisplayPortIndex, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new UpdateFixedEdidSettingsRequest { EdidByDisplayPortIndex = edidByDisplayPortIndex }, "PUT", uri, credentials, cancelToken, nameof(SetFixedEdidSettingsAsync)).ConfigureAwait(false);
            // The precedence is reversed here: the response's aggregate comes first, and only
            // without it is the error or empty result wrapped.
            return response?.Result ?? new AggregateResult(error ?? EmptyResponse(nameof(SetFixedEdidSettingsAsync), uuid, uri));
        }

        private async Task<Tuple<List<LocaleDetails>, List<KeyboardLayoutDetails>>> GetAvailableLanguagesAndKeyboardsNoValidationAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var (response, _) = await TrySendAsync(new RetrieveAllLanguagesAndKeyboardsRequest(), "GET", uri, Credentials, cancelToken, nameof(GetAvailableLanguagesAndKeyboardsAsync)).ConfigureAwait(false);
            // Null on failure; otherwise both lists are returned as the unit sent them, and either
            // may be null.
            return response == null ? null : Tuple.Create(response.AvailableLanguages, response.AvailableKeyboardLayouts);
        }

        private async Task<Tuple<Result, List<DisplayOutputLayoutRegions>>> GetDisplayOutputLayoutRegionsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new RetrieveAllDisplayOutputLayoutRegionsRequest(), "GET", uri, Credentials, cancelToken, nameof(GetDisplayOutputLayoutRegionsAsync)).ConfigureAwait(false);
            if (response == null)
            {
                // Without a response, the error or an empty-response result comes back with a null
                // region list.
                return Tuple.Create(error ?? EmptyResponse(nameof(GetDisplayOutputLayoutRegionsAsync), uuid, uri), (List<DisplayOutputLayoutRegions>)null);
            }
            return Tuple.Create((Result)response.Result, response.AllDisplayOutputLayoutRegions);
        }

        private async Task<Result> SetDeviceSecretNoValidationAsync(string uuid, UnitUri uri, DeviceSecretType secretType, string secret, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new ModifyDeviceSecretRequest { DeviceSecretType = secretType, Secret = secret }, "PUT", uri, Credentials, cancelToken, nameof(SetDeviceSecretAsync)).ConfigureAwait(false);
            // The secret travels in the request body of a PUT.
            return error ?? response?.Result ?? EmptyResponse(nameof(SetDeviceSecretAsync), uuid, uri);
        }

        #endregion

        #region Aggregations

        private async Task<List<AggregationConfigDetails>> GetAggregationsListingNoValidationAsync(String uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var (response, _) = await TrySendAsync(new AggregationListingRequest(), "GET", uri, Credentials, cancelToken, nameof(GetAggregationsListingAsync)).ConfigureAwait(false);
            // Null on any failure.
            return response?.CompleteDetailsList;
        }

        private async Task<AggregationConfigDetails> GetAggregationNoValidationAsync(String uuid, UnitUri uri, String aggregationId, CancellationToken cancelToken)
        {
            var (response, _) = await TrySendAsync(new AggregationRequest { AggregationId = aggregationId }, "GET", uri, Credentials, cancelToken, nameof(GetAggregationAsync)).ConfigureAwait(false);
            // Null on any failure or when the response lacks details.
            return response?.AggregationDetails;
        }

        private async Task<Result> DeleteAggregationNovalidationAsync(String uuid, UnitUri uri, String aggregationId, CancellationToken cancelToken)
        {
            // Uses the same request type as the GET above, sent with DELETE.
            var (response, error) = await TrySendAsync(new AggregationRequest { AggregationId = aggregationId }, "DELETE", uri, Credentials, cancelToken, nameof(DeleteAggregationAsync)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(DeleteAggregationAsync), uuid, uri);
        }

        private async Task<Tuple<Result, Dictionary<string, List<AggregationConfigDetails>>>> GetLocalAggregationsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new RetrieveLocalAggregationsRequest(), "GET", uri, Credentials, cancelToken, nameof(GetLocalAggregationsAsync)).ConfigureAwait(false);
            if (response == null)
            {
                // Without a response, the error or an empty-response result comes back with a null
                // map.
                return Tuple.Create(error ?? EmptyResponse(nameof(GetLocalAggregationsAsync), uuid, uri), (Dictionary<string, List<AggregationConfigDetails>>)null);
            }
            // The map is keyed by user name string, as the unit returns it.
            return Tuple.Create(response.Result, response.LocalAggregationsPerUser);
        }

        private async Task<Result> MigrateLocalAggregationsNoValidationAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new MigrateAggregationsRequest(), "PUT", uri, Credentials, cancelToken, nameof(MigrateLocalAggregationsAsync)).ConfigureAwait(false);
            return error ?? response?.Result ?? EmptyResponse(nameof(MigrateLocalAggregationsAsync), uuid, uri);
        }

        private async Task<Result> SetAllAggregationNoValidationAsync(string uuid, UnitUri uri, List<AggregationConfigDetails> aggregationList, CancellationToken cancelToken)
        {
            var (response, error) = await TrySendAsync(new ReplaceAllAggregationsRequest { AggregationsList = aggregationList }, "PUT", uri, Credentials, cancelToken, nameof(SetAllAggregationAsync)).ConfigureAwait(false);
            // Sends the complete list in a single PUT, replacing the unit's aggregations.
            return error ?? response?.Result ?? EmptyResponse(nameof(SetAllAggregationAsync), uuid, uri);
        }

        #endregion
    }
}
