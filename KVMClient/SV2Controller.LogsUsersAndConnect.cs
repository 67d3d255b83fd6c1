using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using ServiceStack;

namespace KVMClient
{
    public sealed partial class SV2Controller
    {
        /// <summary>
        /// Returns the unit's syslog settings paired with a Result; the settings are default
        /// whenever the Result is not taken from the response. Only WebServiceException and
        /// WebException are caught, so other exceptions, including cancellation, reach the caller.
        /// </summary>
        public async Task<Tuple<Result, SyslogServerSettings>> GetSyslogServerSettingsAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            Log.Debug(Log.GetCallSite() + Log.Separator + "[Unit-control]" + Log.Separator + (uuid ?? UnknownUuid) +
                Log.Separator + "Getting the default settings");

            // Credentials is read once so the request uses one consistent value even if the
            // property changes during the await.
            var credentials = Credentials;

            Log.Debug(Log.GetCallSite() + Log.Separator + "[Unit-control]" + Log.Separator + (uuid ?? UnknownUuid) +
                Log.Separator + "Calling GetAsync");

            try
            {
                // ConfigureAwait(false) keeps the continuation off the caller's context; nothing
                // after the await needs it.
                var response = await SendRequestAsync(new GetSyslogServerSettingsRequest(), "GET", uri, credentials, cancelToken).ConfigureAwait(false);

                Log.Debug(Log.GetCallSite() + Log.Separator + "[Unit-control]" + Log.Separator + (uuid ?? UnknownUuid) +
                    Log.Separator + "GetAsync completed");

                // A null response is not an exception, so it is reported as StatusRequestFailed
                // with default settings rather than WebServiceCallFailed.
                return response != null
                    ? Tuple.Create(response.Result, response.Settings)
                    : Tuple.Create(new Result(ResultValue.StatusRequestFailed, nameof(GetSyslogServerSettingsAsync), string.Format(RequestMessageWebResponseEmptyFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), default(SyslogServerSettings));
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                // Both exception kinds get the same mapping: status 401 or 403 becomes a result
                // instead of a throw, and any other status falls through to the generic
                // WebServiceCallFailed result below.
                if (ex is WebServiceException webEx)
                {
                    if (webEx.StatusCode == 401 || webEx.StatusCode == 403)
                    {
                        // The LDAP invalid-credential code sets this case apart from a plain
                        // permission denial; ValidateCredentials runs before returning so the
                        // stored credentials are dealt with before the caller sees
                        // UserCredentialsNotValid.
                        if (webEx.ErrorMessage == InvalidCredentialLdapCode)
                        {
                            ValidateCredentials();
                            return Tuple.Create(new Result(ResultValue.UserCredentialsNotValid, nameof(GetSyslogServerSettingsAsync), string.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), default(SyslogServerSettings));
                        }

                        // A 401 or 403 without the LDAP code is treated as a permission problem,
                        // not a credential problem.
                        return Tuple.Create(new Result(ResultValue.UserPermissionDenied, nameof(GetSyslogServerSettingsAsync), string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), default(SyslogServerSettings));
                    }
                }
                else if (ex is WebException webException)
                {
                    // A WebException without an HTTP response, such as a connection failure, has
                    // no status to check and ends as WebServiceCallFailed.
                    if (webException.Response is HttpWebResponse httpWebResponse)
                    {
                        if (httpWebResponse.StatusCode == HttpStatusCode.Unauthorized || httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // StatusDescription carries the LDAP code here, where
                            // WebServiceException carries it in ErrorMessage.
                            if (httpWebResponse.StatusDescription == InvalidCredentialLdapCode)
                            {
                                ValidateCredentials();
                                return Tuple.Create(new Result(ResultValue.UserCredentialsNotValid, nameof(GetSyslogServerSettingsAsync), string.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), default(SyslogServerSettings));
                            }

                            return Tuple.Create(new Result(ResultValue.UserPermissionDenied, nameof(GetSyslogServerSettingsAsync), string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)), default(SyslogServerSettings));
                        }
                    }
                }

                Log.Error("Failed to get syslog settings", ex);

                // The message names the unit by uuid and host, falling back to UnknownUuid and
                // UnknownUri when either is missing.
                return Tuple.Create(new Result(ResultValue.WebServiceCallFailed, nameof(GetSyslogServerSettingsAsync), $"{string.Format(RequestMessageWebServiceCallFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)}"), default(SyslogServerSettings));
            }
        }

        /// <summary>
        /// The Uri overloads throughout wrap the address in a UnitUri and defer to the UnitUri
        /// overload, which does the checking.
        /// </summary>
        public Task<Tuple<Result, SyslogServerSettings>> GetSyslogServerSettingsAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return GetSyslogServerSettingsAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>
        /// Throws for a blank uuid or null uri before any request is made; other outcomes come back
        /// as a Result.
        /// </summary>
        public Task<Result> DeleteLogFilesAsync(string uuid, UnitUri uri, LogFileType logType, CancellationToken cancelToken, TimeSpan transferChunkTimeout)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(DeleteLogFilesAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }
            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(DeleteLogFilesAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            // Audit logs are never deleted; this is returned as AccessDenied rather than thrown,
            // after the argument checks.
            if (logType == LogFileType.AuditLog)
            {
                return Task.FromResult(new Result(ResultValue.AccessDenied, nameof(DeleteLogFilesAsync), "Audit deletion is not allowed"));
            }

            return DeleteLogFilesNoValidationAsync(uuid, uri, cancelToken);
        }

        public Task<Result> DeleteLogFilesAsync(string uuid, Uri uri, LogFileType logType, CancellationToken cancelToken, TimeSpan transferChunkTimeout)
        {
            return DeleteLogFilesAsync(uuid, new UnitUri(uri), logType, cancelToken, transferChunkTimeout);
        }
        /// <summary>
        /// Overloads without a password pass string.Empty as the package password.
        /// </summary>
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string localFolder, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            return DownloadLogFilesAsync(uuid, uri, string.Empty, localFolder, logType, cancelToken, progress,
                transferChunkTimeout);
        }

        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, Uri uri, string localFolder, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            return DownloadLogFilesAsync(uuid, new UnitUri(uri), localFolder, logType, cancelToken, progress,
                transferChunkTimeout);
        }

        /// <summary>
        /// Throws for a blank uuid or null uri; packagePassword and localFolder are passed through
        /// unchecked.
        /// </summary>
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string packagePassword, string localFolder, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(DownloadLogFilesAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }
            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(DownloadLogFilesAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return DownloadLogFilesNoValidationAsync(uuid, uri, packagePassword, localFolder, logType, cancelToken,
                progress, transferChunkTimeout);
        }

        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, Uri uri, string packagePassword, string localFolder, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress, TimeSpan transferChunkTimeout)
        {
            return DownloadLogFilesAsync(uuid, new UnitUri(uri), packagePassword, localFolder, logType, cancelToken,
                progress, transferChunkTimeout);
        }

        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string localPath, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress)
        {
            return DownloadLogFilesAsync(uuid, uri, string.Empty, localPath, logType, cancelToken, progress);
        }
        
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, Uri uri, string localPath, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress = null)
        {
            return DownloadLogFilesAsync(uuid, new UnitUri(uri), localPath, logType, cancelToken, progress);
        }

        /// <summary>
        /// Overloads without a transfer chunk timeout pass TimeSpan.Zero.
        /// </summary>
        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, UnitUri uri, string packagePassword, string localPath, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress)
        {
            return DownloadLogFilesAsync(uuid, uri, packagePassword, localPath, logType, cancelToken, progress, TimeSpan.Zero);
        }

        public Task<AggregateResult> DownloadLogFilesAsync(string uuid, Uri uri, string packagePassword, string localPath, LogFileType logType, CancellationToken cancelToken, IProgress<DownloadFileProgressInfo> progress)
        {
            return DownloadLogFilesAsync(uuid, new UnitUri(uri), packagePassword, localPath, logType, cancelToken, progress, TimeSpan.Zero);
        }

        /// <summary>
        /// The uri is checked before the uuid here, the reverse of the other methods, so with both
        /// bad the uri error is the one thrown.
        /// </summary>
        public Task<Tuple<Result, string>> DownloadNetworkBandwidthTestResultsAsync(string uuid, UnitUri uri, string localFolder, DateTime lastTestRun, CancellationToken cancelToken, TimeSpan transferChunkTimeout)
        {
            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(DownloadNetworkBandwidthTestResultsAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(DownloadNetworkBandwidthTestResultsAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            return DownloadNetworkBandwidthTestResultsNoValidationAsync(uuid, uri, localFolder, lastTestRun, cancelToken);
        }

        public Task<Tuple<Result, string>> DownloadNetworkBandwidthTestResultsAsync(string uuid, Uri uri, string localFolder, DateTime lastTestRun, CancellationToken cancelToken, TimeSpan transferChunkTimeout)
        {
            return DownloadNetworkBandwidthTestResultsAsync(uuid, new UnitUri(uri), localFolder, lastTestRun, cancelToken, transferChunkTimeout);
        }

        /// <summary>
        /// Overloads without credentials use the controller's current Credentials.
        /// </summary>
        public Task<List<User>> GetUsersAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            return GetUsersAsync(uuid, uri, Credentials, cancelToken);
        }

        public Task<List<User>> GetUsersAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return GetUsersAsync(uuid, new UnitUri(uri), Credentials, cancelToken);
        }

        /// <summary>
        /// Credentials are rejected only when null or when both user name and password are blank;
        /// one of them alone is enough to proceed.
        /// </summary>
        public Task<List<User>> GetUsersAsync(string uuid, UnitUri uri, Credentials credentials,
            CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(GetUsersAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(GetUsersAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            if (credentials == null || string.IsNullOrWhiteSpace(credentials.UserName) && string.IsNullOrWhiteSpace(credentials.Password))
            {
                const string msg = "credential can't be null or incomplete";
                Log.Error($"{nameof(GetUsersAsync)}: {msg}.");
                throw new ArgumentException(msg, nameof(credentials));
            }

            return GetUsersNoValidationAsync(uuid, uri, credentials, cancelToken);
        }

        public Task<List<User>> GetUsersAsync(string uuid, Uri uri, Credentials credentials, CancellationToken cancelToken)
        {
            return GetUsersAsync(uuid, new UnitUri(uri), credentials, cancelToken);
        }

        public Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, UnitUri uri, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            return SetUsersAsync(uuid, uri, Credentials, userEdits, cancelToken);
        }

        public Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, Uri uri, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            return SetUsersAsync(uuid, new UnitUri(uri), Credentials, userEdits, cancelToken);
        }

        /// <summary>
        /// Same argument rules as GetUsersAsync; userEdits is passed on without a check here.
        /// </summary>
        public Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, UnitUri uri, Credentials credentials, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(SetUsersAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(SetUsersAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            if (credentials == null || string.IsNullOrWhiteSpace(credentials.UserName) && string.IsNullOrWhiteSpace(credentials.Password))
            {
                const string msg = "credential can't be null or incomplete";
                Log.Error($"{nameof(SetUsersAsync)}: {msg}.");
                throw new ArgumentException(msg, nameof(credentials));
            }

            return SetUsersNoValidationAsync(uuid, uri, credentials, userEdits, cancelToken);
        }

        public Task<Tuple<AggregateResult, List<User>>> SetUsersAsync(string uuid, Uri uri, Credentials credentials, List<UserEdition> userEdits, CancellationToken cancelToken)
        {
            return SetUsersAsync(uuid, new UnitUri(uri), credentials, userEdits, cancelToken);
        }

        /// <summary>
        /// Only uuid and uri are checked; options is passed on as given, including null or empty.
        /// </summary>
        public Task<Result> ConfigureDebugOptionsAsync(string uuid, UnitUri uri, string options)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConfigureDebugOptionsAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(ConfigureDebugOptionsAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return ConfigureDebugOptionsNoValidationAsync(uuid, uri, options);
        }

        public Task<Result> ConfigureDebugOptionsAsync(string uuid, Uri uri, string options)
        {
            return ConfigureDebugOptionsAsync(uuid, new UnitUri(uri), options);
        }

        /// <summary>
        /// Throws for a blank uuid or null uri; otherwise the answer comes from the unit.
        /// </summary>
        public Task<bool> IsDefaultAdminAccountActiveAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(IsDefaultAdminAccountActiveAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(IsDefaultAdminAccountActiveAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            return IsDefaultAdminAccountActiveNoValidationAsync(uuid, uri, cancelToken);
        }

        public Task<bool> IsDefaultAdminAccountActiveAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return IsDefaultAdminAccountActiveAsync(uuid, new UnitUri(uri), cancelToken);
        }
        
        public Task<Result> CreateFirstAdminWithCurrentUserAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                const string msg = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(CreateFirstAdminWithCurrentUserAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(uuid));
            }

            if (uri == null)
            {
                const string msg = "uri is null";
                Log.Error($"{nameof(CreateFirstAdminWithCurrentUserAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(uri));
            }

            // With no current credentials there is nothing to create the admin from, so the call
            // returns UserCredentialsNotValid instead of throwing.
            if (Credentials == null)
            {
                return Task.FromResult(new Result(ResultValue.UserCredentialsNotValid));
            }
            
            // The current user's name and password become the first administrator's account.
            return CreateFirstAdminAsync(uuid, uri, Credentials.UserName, Credentials.Password, cancelToken);
        }
        
        public Task<Result> CreateFirstAdminWithCurrentUserAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return CreateFirstAdminWithCurrentUserAsync(uuid, new UnitUri(uri), cancelToken);
        }

#if SV2_AUDIO_CONTROL
        /// <summary>
        /// These Uri overloads forward to UnitUri overloads, which do any checking of port index
        /// and values.
        /// </summary>
        public Task<Tuple<Result, int>> SetAudioInputGainAsync(string uuid, Uri uri, int portIndex, int gain, CancellationToken cancelToken)
        {
            return SetAudioInputGainAsync(uuid, new UnitUri(uri), portIndex, gain, cancelToken);
        }

        public Task<Result> SetAudioInputMuteAsync(string uuid, Uri uri, int portIndex, bool mute, CancellationToken cancelToken)
        {
            return SetAudioInputMuteAsync(uuid, new UnitUri(uri), portIndex, mute, cancelToken);
        }

        public Task<Tuple<Result, int>> SetAudioOutputVolumeAsync(string uuid, Uri uri, int portIndex, int volume, CancellationToken cancelToken)
        {
            return SetAudioOutputVolumeAsync(uuid, new UnitUri(uri), portIndex, volume, cancelToken);
        }

        public Task<Result> SetAudioOutputMuteAsync(string uuid, Uri uri, int portIndex, bool mute, CancellationToken cancelToken)
        {
            return SetAudioOutputMuteAsync(uuid, new UnitUri(uri), portIndex, mute, cancelToken);
        }
#endif

        [Obsolete("ConnectToTxAsync is deprecated, please use ConnectAsync instead.")]
        public Task<Result> ConnectToTxAsync(string receiverUuid, Uri receiverUri, string transmitterUuid, Uri transmitterUri, CancellationToken cancelToken)
        {
            // Every receiver and transmitter argument is checked, receiver first, before both
            // addresses are wrapped as UnitUri.
            if (string.IsNullOrWhiteSpace(receiverUuid))
            {
                const string msg = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConnectToTxAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(receiverUuid));
            }

            if (receiverUri == null)
            {
                const string msg = "receiverUri is null";
                Log.Error($"{nameof(ConnectToTxAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }

            if (string.IsNullOrWhiteSpace(transmitterUuid))
            {
                const string msg = "transmitterUuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConnectToTxAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(transmitterUuid));
            }

            if (transmitterUri == null)
            {
                const string msg = "transmitterUri is null";
                Log.Error($"{nameof(ConnectToTxAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(transmitterUri));
            }

            return ConnectToTxNoValidationAsync(receiverUuid, new UnitUri(receiverUri), transmitterUuid,
                new UnitUri(transmitterUri), cancelToken);
        }

        /// <summary>
        /// Connects a receiver by connection id; a blank id throws before any request is made.
        /// </summary>
        public Task<Result> ConnectAsync(string receiverUuid, UnitUri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(receiverUuid))
            {
                const string msg = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(receiverUuid));
            }

            if (receiverUri == null)
            {
                const string msg = "receiverUri is null";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }

            if (string.IsNullOrWhiteSpace(connectionId))
            {
                const string msg = "connectionId is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(connectionId));
            }

            return ConnectNoValidationAsync(receiverUuid, receiverUri, connectionId, cancelToken);
        }

        public Task<Result> ConnectAsync(string receiverUuid, Uri receiverUri, string connectionId, CancellationToken cancelToken)
        {
            return ConnectAsync(receiverUuid, new UnitUri(receiverUri), connectionId, cancelToken);
        }

        /// <summary>
        /// Besides the null checks, the mapping must hold at least one usable stream on a real
        /// display output, otherwise InvalidOperationException is thrown.
        /// </summary>
        public Task<Result> ConnectAsync(string receiverUuid, UnitUri receiverUri, ConnectionMapping connectionMapping, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(receiverUuid))
            {
                const string msg = "receiverUuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentException(msg, nameof(receiverUuid));
            }

            if (receiverUri == null)
            {
                const string msg = "receiverUri is null";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(receiverUri));
            }

            if (connectionMapping == null)
            {
                const string msg = "connectionMapping is null";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new ArgumentNullException(nameof(connectionMapping));
            }

            // A null DisplayOutputLayoutById is reported as MemberAccessException rather than
            // ArgumentException, so callers catching only argument exceptions will not see it.
            if (connectionMapping.DisplayOutputLayoutById == null)
            {
                const string msg = "DisplayOutputLayoutById is null";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new MemberAccessException(msg);
            }

            //ensures there's at least one stream to be connected
            var atLeastOneValidStream = false;
            // A stream counts if it reports itself valid or equals StreamId.Dynamic; entries keyed
            // NoDisplay and outputs with no Streams list are skipped, so a mapping that only
            // targets NoDisplay still fails with InvalidOperationException.
            foreach (var item in connectionMapping.DisplayOutputLayoutById)
            {
                if (item.Key == RxDisplayOutputId.NoDisplay)
                {
                    continue;
                }

                if (item.Value?.Streams == null)
                {
                    continue;
                }

                foreach (var streamId in item.Value.Streams)
                {
                    // The null-conditional compare makes a null stream id count as not valid
                    // without throwing; an id that is not valid can still pass here by being
                    // StreamId.Dynamic.
                    if (streamId?.IsValid() == true || streamId == StreamId.Dynamic)
                    {
                        atLeastOneValidStream = true;
                    }
                }
            }

            if (!atLeastOneValidStream)
            {
                const string msg = "Connection mapping doesn't have valid stream to connect.";
                Log.Error($"{nameof(ConnectAsync)}: {msg}; unable to proceed with requested operation");
                throw new InvalidOperationException(msg);
            }

            return ConnectNoValidationAsync(receiverUuid, receiverUri, connectionMapping, cancelToken);
        }

        public Task<Result> ConnectAsync(string receiverUuid, Uri receiverUri, ConnectionMapping connectionMapping, CancellationToken cancelToken)
        {
            return ConnectAsync(receiverUuid, new UnitUri(receiverUri), connectionMapping, cancelToken);
        }
    }
}
