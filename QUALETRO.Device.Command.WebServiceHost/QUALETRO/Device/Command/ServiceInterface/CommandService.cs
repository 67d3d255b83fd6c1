/*
 * Handles the device's administrative commands as ServiceStack endpoints: reboot, per-process
 * local and remote syslog configuration, syslog server settings, listing downloadable files,
 * deleting logs, building log packages and applying debug options. Most handlers require an
 * authenticated session with the Admin role. Reboot, syslog server changes, log deletion, package
 * creation and debug control each write a message pair from StringHelper.FormatTextWithUsername:
 * one goes raw to the audit log and the other through normal logging. Syslog configuration goes to
 * SyslogAppender, while syslog server settings travel through a loopback HTTP call on port 8080.
 * Shell scripts under /usr/local/bin do the deletion, debug setup and reboot.
 */
namespace QUALETRO.Device.Command.ServiceInterface
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using AppAndDevice;
    using Solnerel.Types;
    using Solnerel.WebServiceModel;
    using global::Utilities.Device;
    using global::Utilities.Device.Core;
    using ServiceStack;
    using ServiceStack.Host;
    using ServiceStack.Web;


    /// <summary>
    /// ServiceStack routes each request DTO to the method whose name matches the HTTP verb and
    /// whose parameter type matches the DTO.
    /// </summary>
    public class CommandService : Service
    {
        /// <summary>
        /// A single static logger, shared by every handler and by Reboot.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger(), SourceFilePath.Path());

        /// <summary>
        /// Matches runs of characters other than letters, digits, underscore, space and hyphen, so
        /// Replace removes them. Example: "wifi:on, eth=1" becomes "wifion eth1".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex AllowedDebugOptionCharsRegex
            = new System.Text.RegularExpressions.Regex("[^A-Za-z0-9_ -]+");

        [Authenticate]
        [RequiredRole("Admin")]
        public object Post(RebootRequest request)
        {
            string remoteIP = this.Request.RemoteIp;

            AuthUserSession session = this.SessionAs<AuthUserSession>();
            ResultResponse reply = new ResultResponse();

            // Returns two texts built from the same prefix, user name and suffix; the first is
            // written raw to the audit log, the second through normal logging.
            var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Reboot requested by user '", session.UserName, $"' from {remoteIP}.");

            Log.InfoRaw("[Audit] " + auditMessage);
            Log.Info("[Reboot][User] " + userMessage);

            // Reboot only schedules the reboot one second later. OK here therefore means the
            // reboot was scheduled, and this reply is returned before the reboot command runs.
            reply.Result = Reboot();

            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(LocalSyslogConfigurationRequest request)
        {
            return new ResultResponse
            {
                Result = SyslogAppender.SetLocal(request.Configuration)
            };
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(LocalSyslogConfigurationsRequest request)
        {
            var aggregateResult = new AggregateResultResponse();
            List<Result> results = new List<Result>();

            // Produces one Result per configuration, in request order. An empty list gives an
            // AggregateResult over no results, and a null list throws in the foreach.
            foreach (LocalSyslogConfiguration configuration in request.Configurations)
            {
                results.Add(SyslogAppender.SetLocal(configuration));
            }

            aggregateResult.AggregateResult = new AggregateResult(results);

            return aggregateResult;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(RemoteSyslogConfigurationRequest request)
        {
            return new ResultResponse { Result = SyslogAppender.SetRemote(request.Configuration) };
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Put(RemoteSyslogConfigurationsRequest request)
        {
            var aggregateResult = new AggregateResultResponse();
            List<Result> results = new List<Result>();

            // Same aggregation as the local variant, but through SetRemote.
            foreach (RemoteSyslogConfiguration configuration in request.Configurations)
            {
                results.Add(SyslogAppender.SetRemote(configuration));
            }

            aggregateResult.AggregateResult = new AggregateResult(results);

            return aggregateResult;
        }

        public object Get(GetSyslogServerSettingsRequest request)
        {
            GetSyslogServerSettingsResponse reply = new GetSyslogServerSettingsResponse();

            try
            {
                // Parses Basic credentials from the Authorization header. The result is null when
                // the header is absent, and then a bare Result is returned instead of the response
                // DTO.
                KeyValuePair<string, string>? basicCredentials = HttpRequestAuthentication.GetBasicAuthUserAndPassword(this.Request);
                if (!basicCredentials.HasValue)
                {
                    return new Result(ResultValue.UnableToProcess, nameof(this.Post), $"Unable to retieve the credentails from the Authorization header.");
                }

                // AlwaysSendBasicAuthHeader sends the credentials with the first request instead
                // of waiting for a 401 challenge.
                using (JsonHttpClient client = new JsonHttpClient("http://127.0.0.1:8080/")
                {
                    HttpMessageHandler = new HttpClientHandler
                    {
                        Proxy = null, AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip, PreAuthenticate = true
                    },
                    UserName = basicCredentials.Value.Key,
                    Password = basicCredentials.Value.Value,
                    AlwaysSendBasicAuthHeader = true
                })
                {
                    var context = new RetrieveContext();
                    // A null anywhere along response.Context.CommonSettings throws on the next
                    // line, and the catch below turns that into UnableToProcess.
                    var response = client.Get(context);

                    reply.Settings = response.Context.CommonSettings.SyslogServerSettings;
                    reply.Result = new Result(ResultValue.OK);
                }
            }
            catch (Exception e)
            {
                // Every failure, including HTTP errors from the loopback call, is logged as a
                // warning and reported as UnableToProcess without settings.
                Log.Warn(e);
                reply.Result = new Result(ResultValue.UnableToProcess, nameof(this.Get), "Unable to get syslog server settings");
            }

            return reply;
        }

        /// <summary>
        /// Works as read-modify-write: it fetches the full CommonSettings, replaces only
        /// SyslogServerSettings, and PUTs the whole object back so the other common settings keep
        /// their current values.
        /// </summary>
        [Authenticate]
        [RequiredRole("Admin")]
        public object Post(SetSyslogServerSettingsRequest request)
        {
            SetSyslogServerSettingsResponse reply = new SetSyslogServerSettingsResponse();

            AuthUserSession session = this.SessionAs<AuthUserSession>();
            string remoteIP = this.Request.RemoteIp;

            // The audit entry is written before any work, so it is logged even when credentials
            // are missing or the update fails.
            var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Syslog settings change requested by user '", session.UserName, $"' from {remoteIP}.");

            Log.InfoRaw("[Audit] " + auditMessage);
            Log.Info("[User] " + userMessage);

            try
            {
                KeyValuePair<string, string>? basicCredentials = HttpRequestAuthentication.GetBasicAuthUserAndPassword(this.Request);
                if (!basicCredentials.HasValue)
                {
                    return new Result(ResultValue.UnableToProcess, nameof(this.Post),
                        $"Unable to retieve the credentails from the Authorization header.");
                }

                using (JsonHttpClient client = new JsonHttpClient("http://127.0.0.1:8080/")
                {
                    HttpMessageHandler = new HttpClientHandler
                    {
                        Proxy = null, AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip, PreAuthenticate = true
                    },
                    UserName = basicCredentials.Value.Key,
                    Password = basicCredentials.Value.Value,
                    AlwaysSendBasicAuthHeader = true
                })
                {
                    var context = new RetrieveContext();
                    var contextResponse = client.Get(context);
                    // If the context or its settings are missing, nothing is sent and
                    // UnableToProcess is returned.
                    if (contextResponse?.Context?.CommonSettings != null)
                    {
                        // Get the existing settings and replace the settings we just received.
                        CommonSettings commonSettings = contextResponse.Context.CommonSettings;
                        commonSettings.SyslogServerSettings = request.Settings;

                        UpdateSettings updateSettings = new UpdateSettings
                        {
                            CommonSettings = commonSettings
                        };

                        UpdateSettingsResponse updateResponse = client.Put(updateSettings);
                        // The downstream Result is passed through unchanged.
                        reply.Result = updateResponse.Result;
                    }
                    else
                    {
                        reply.Result = new Result(ResultValue.UnableToProcess, nameof(this.Post), "Unable to set syslog server settings");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn(e);
                reply.Result = new Result(ResultValue.UnableToProcess, nameof(this.Post));
            }

            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Get(GetLocalSyslogConfigurationRequest request)
        {
            // Returns the configuration object itself rather than a wrapping response DTO.
            return SyslogAppender.GetLocal(request.Process);
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Get(GetAllLocalSyslogConfigurationsRequest request)
        {
            var reply = new GetAllLocalSyslogConfigurationsResponse();
            List<LocalSyslogConfiguration> configurations = new List<LocalSyslogConfiguration>();
            // A fixed list of six processes; the reply lists them in this order. The same list
            // appears in the remote handler below, so a new process must be added to both.
            DeviceProcess[] allProcesses =
            {
                DeviceProcess.Streamer, DeviceProcess.Servicer, DeviceProcess.Monitor, DeviceProcess.Broker, DeviceProcess.Queuer, DeviceProcess.SMTP
            };

            foreach (DeviceProcess process in allProcesses)
            {
                configurations.Add(SyslogAppender.GetLocal(process));
            }

            reply.Configurations = configurations;

            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Get(GetRemoteSyslogConfigurationRequest request)
        {
            return SyslogAppender.GetRemote(request.Process);
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Get(GetAllRemoteSyslogConfigurationsRequest request)
        {
            var reply = new GetAllRemoteSyslogConfigurationsResponse();
            var configurations = new List<RemoteSyslogConfiguration>();

            DeviceProcess[] allProcesses =
            {
                DeviceProcess.Streamer, DeviceProcess.Servicer, DeviceProcess.Monitor, DeviceProcess.Broker, DeviceProcess.Queuer, DeviceProcess.SMTP
            };

            foreach (DeviceProcess process in allProcesses)
            {
                configurations.Add(SyslogAppender.GetRemote(process));
            }

            reply.Configurations = configurations;

            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Get(GetFileListRequest request)
        {
            // Path.Combine returns SubPath alone when it is rooted, and GetFullPath below resolves
            // any .. segments, so the check sees the real target.
            var filesPath = Path.Combine("/usr/share/nginx/htdocs/files/", request.SubPath);
            // Example: SubPath ../../etc resolves to /usr/share/nginx/etc, which does not start
            // with the files root, so the request fails with 401 Unauthorized.
            if (!Path.GetFullPath(filesPath).StartsWith("/usr/share/nginx/htdocs/files/", StringComparison.InvariantCulture))
            {
                throw HttpError.Unauthorized(filesPath);
            }

            // The SubPath echoed back is relative to the web root, for example files/logs.
            GetFileListResponse reply = new GetFileListResponse { SubPath = Path.Combine("files", request.SubPath) };

            // Lists files in every subdirectory. A missing directory throws
            // DirectoryNotFoundException, which propagates out of the handler.
            var absolutePaths = Directory.GetFiles(filesPath, "*", SearchOption.AllDirectories);
            foreach (string absolutePath in absolutePaths)
            {
                // Strips the directory prefix. With SubPath logs,
                // /usr/share/nginx/htdocs/files/logs/a/b.txt becomes /a/b.txt; the leading slash
                // stays because Path.Combine added none after logs.
                var relativePath = absolutePath.Remove(0, filesPath.Length);
                var file = new FileInfo(absolutePath);
                // Each entry is (relative path, last write time in local time, size in bytes).
                reply.Files.Add(new Tuple<string, DateTime, long>(relativePath, file.LastWriteTime, file.Length));
            }

            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Delete(DeleteLogFilesRequest request)
        {
            var reply = new ResultResponse();
            string script = "/usr/local/bin/clean_logs.sh";
            string scriptArgument;

            string remoteIP = this.Request.RemoteIp;

            AuthUserSession session = this.SessionAs<AuthUserSession>();

            // Each accepted criterion is audited and mapped to the argument clean_logs.sh
            // receives. Any other value is audited as a warning and rejected with InvalidArgument
            // before the script runs.
            if (request.Criteria == LogDeletionCriteria.All)
            {
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Logs Deletion requested by '", session.UserName, $"' from {remoteIP}.");

                Log.InfoRaw("[Audit] " + auditMessage);
                Log.Info("[User] " + userMessage);

                scriptArgument = "delete_all";
            }
            else if (request.Criteria == LogDeletionCriteria.Expired)
            {
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Expired Logs Deletion requested by '", session.UserName, $"' from {remoteIP}.");

                Log.InfoRaw("[Audit] " + auditMessage);
                Log.Info("[User] " + userMessage);

                scriptArgument = "delete_expired";
            }
            else
            {
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Expired Logs Deletion requested by '", session.UserName, $"' from {remoteIP} but the deletion type was invalid.");

                Log.WarnRaw("[Audit] " + auditMessage);
                Log.Warn("[User] " + userMessage);

                reply.Result = new Result(ResultValue.InvalidArgument, "DeleteLogFiles", "Invalid deletion type");
                return reply;
            }

            // Blocks until the script exits; a nonzero exit code is reported as UnableToProcess.
            int processReturnValue = DeviceHelper.ExecuteProcess(script, scriptArgument, ProcessStartType.WaitForCompletion, null);

            if (processReturnValue != 0)
            {
                reply.Result = new Result(ResultValue.UnableToProcess, "DeleteLogFiles", "Unable to delete log files and packages.");
                return reply;
            }

            reply.Result = new Result(ResultValue.OK, "DeleteLogFiles");
            return reply;
        }

        /// <summary>
        /// Carries no authentication attributes, so it answers any caller with a default Result as
        /// a liveness check.
        /// </summary>
        public object Get(AliveRequest request)
        {
            return new ResultResponse
            {
                Result = new Result()
            };
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Post(CreateLogPackageRequest request)
        {
            var remoteIp = this.Request.RemoteIp;

            AuthUserSession session = this.SessionAs<AuthUserSession>();

            CreateLogPackageResponse reply = new CreateLogPackageResponse();

            // PackageType is a flags value, so one request can ask for both a Log or Sensitive
            // package and an Audit package. Each block adds its own entry to PackagesDetails.
            if (request.PackageType.HasFlag(LogFileType.Log) || request.PackageType.HasFlag(LogFileType.Sensitive))
            {
                // Log and Sensitive packages take no custom password, so a non-blank one rejects
                // the whole request before anything is generated.
                if (!string.IsNullOrWhiteSpace(request.PackagePassword))
                {
                    var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Logs Package Creation requested by '", session.UserName, $"' from {remoteIp}, but {request.PackageType} does not accept package passwords - no package was generated.");

                    Log.WarnRaw("[Audit] " + auditMessage);
                    Log.Warn("[User] " + userMessage);
                    return new Result(ResultValue.InvalidArgument, "Package creation", $"Custom password not supported for : {request.PackageType}");
                }

                var (auditMessage1, userMessage1) = StringHelper.FormatTextWithUsername("Logs Package Creation requested by '", session.UserName, $"' from {remoteIp}.");

                Log.InfoRaw("[Audit] " + auditMessage1);
                Log.Info("[User] " + userMessage1);

                // Passes a null password, since only the Audit path supplies one.
                reply.PackagesDetails.Add(LogGenerator.GeneratePackageFile(request.PackageType, null));
            }

            if (request.PackageType.HasFlag(LogFileType.Audit))
            {

                // Audit packages need a password; a blank or whitespace-only one is rejected.
                if (string.IsNullOrWhiteSpace(request.PackagePassword))
                {
                    string errorMessage = $"Empty custom password is not accepted for {request.PackageType} packages";
                    var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Audits Package Creation requested by user '", session.UserName, $"' from {remoteIp}: {errorMessage}");

                    Log.WarnRaw("[Audit] " + auditMessage);
                    Log.Warn("[User] " + userMessage);
                    return new Result(ResultValue.InvalidArgument, "Package creation", errorMessage);
                }

                var (auditMessage1, userMessage1) = StringHelper.FormatTextWithUsername("Audits Package Creation requested by user '", session.UserName, $"' from {remoteIp}.");

                Log.InfoRaw("[Audit] " + auditMessage1);
                Log.Info("[User] " + userMessage1);

                // request.PackagePassword cannot be null, see the test in the above block.
                reply.PackagesDetails.Add(LogGenerator.GeneratePackageFile(request.PackageType, request.PackagePassword));
            }

            // The request is not a valid combination of Log | Sensitive | Audit
            if (((int)request.PackageType & 0x7) == 0)
            {
                // Reached when none of the three low bits of PackageType is set; the request is
                // audited as a warning and rejected with InvalidArgument.
                var errorMessage = $"invalid log type specified: {request.PackageType}";
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Package Creation requested by user '", session.UserName, $"' from {remoteIp} - {errorMessage}.");

                Log.WarnRaw("[Audit] " + auditMessage);
                Log.WarnRaw("[User] " + userMessage);
                return new Result(ResultValue.InvalidArgument, "Package creation", errorMessage);
            }
            
            return reply;
        }

        [Authenticate]
        [RequiredRole("Admin")]
        public object Post(ConfigureDebugControlRequest request)
        {
            string remoteIP = this.Request.RemoteIp;
            string username = this.SessionAs<AuthUserSession>().UserName;

            try
            {
                // Only the filtered text becomes the script argument. A null ControlString throws
                // here and ends in the catch.
                string debugOptions = AllowedDebugOptionCharsRegex.Replace(request.ControlString, string.Empty);

                // Waits for configdebug.sh to finish; only an exception from filtering or from
                // starting the script leads to the failure reply.
                DeviceHelper.ExecuteProcess("/usr/local/bin/configdebug.sh", debugOptions, ProcessStartType.WaitForCompletion, null);

                // The audit records ControlString as received, not the filtered text.
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("Following debug options applied by user '", username, $"' from {remoteIP}:{Environment.NewLine}{request.ControlString}");
                Log.InfoRaw("[Audit] " + auditMessage);
                Log.Info("[User] " + userMessage);

                // The OK result carries ControlString as its message when it is not blank.
                return new ConfigureDebugControlResponse
                {
                    Result = string.IsNullOrWhiteSpace(request?.ControlString)
                        ? new Result(ResultValue.OK, nameof(this.Post))
                        : new Result(ResultValue.OK, nameof(this.Post), request.ControlString)
                };
            }

            catch (Exception e)
            {
                var (auditMessage, userMessage) = StringHelper.FormatTextWithUsername("User '", username, $"' from {remoteIP} requested the following debug option but execution failed:{Environment.NewLine}{request.ControlString}");
                Log.WarnRaw("[Audit] " + auditMessage);
                Log.Warn("[User] " + userMessage + $"{Environment.NewLine}{e}");

                const string textMessage = @"Failed processing ConfigureDebugControlRequest with ControlString = ";
                string logMessage = textMessage + request.ControlString;
                return new ConfigureDebugControlResponse
                {
                    Result = new Result(ResultValue.UnableToProcess, nameof(this.Post), logMessage)
                };
            }
        }

        /// <summary>
        /// Queues the reboot on a thread-pool task and returns at once; the one-second delay lets
        /// the calling handler send its reply first.
        /// </summary>
        private static Result Reboot()
        {
            try
            {
                Task.Run(async () =>
                {
                    await Task.Delay(1000).ConfigureAwait(false);

                    // ReturnImmediately starts MtxReboot without waiting. An exception inside this
                    // task is not observed by Reboot.
                    DeviceHelper.ExecuteProcess("/usr/local/bin/MtxReboot", string.Empty, ProcessStartType.ReturnImmediately, null);
                });
            }

            catch (Exception e)
            {
                // Only a failure to queue the task lands here.
                Log.Error(e, "[Reboot] reboot initialization failed. Reboot command processing threw an exception");
                return new Result(ResultValue.UnableToProcess, nameof(Reboot));
            }

            return new Result(ResultValue.OK, nameof(Reboot));
        }
    }
}
