using ServiceStack;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Utilities.Internal.Shared;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using SystemTime = Solnerel.Types.SystemTime;

namespace KVMClient
{
    /// <summary>
    /// Sends V2 requests to a KVM Server 3 unit
    /// </summary>
    public sealed partial class SV2Controller
    {
        #region Constants

        /// <summary>
        /// Compared for exact equality with the error text or status description of a 401 or 403
        /// reply, to tell bad credentials apart from a missing permission.
        /// </summary>
        private const string InvalidCredentialLdapCode = "49";
        private const string RequestMessageWebResponseEmptyFormat = "Request returned an empty response on device {0} at {1}.";
        private const string RequestMessageAuthenticationFailedFormat = "User credentials are no longer valid on device {0} at {1}.";
        private const string RequestMessageAuthenticationPermissionDeniedFormat = "User wasn't granted permission to do this operation on device {0} at {1}.";

        private const string RequestMessageWebServiceCallFailedFormat = "Unable to contact the device {0} at {1}.";

        /// <summary>
        /// Stands in for a missing uuid or host in log lines and result messages so that string
        /// formatting never receives null.
        /// </summary>
        private const string UnknownUuid = "Unknown UUID";
        private const string UnknownUri = "Unknown URI";

        #endregion

        #region Variables

        private readonly UnitsMonitor unitsMonitor;

        #endregion

        #region PublicEvents

        public event EventHandler ValidateCredentialsRequested;

        #endregion

        #region PublicProperties

        /// <summary>
        /// True only when the user name and the password are both non-blank. Whitespace-only values
        /// count as unset.
        /// </summary>
        public bool AreCredentialsSet
        {
            get
            {
                return this.Credentials != null &&
                    !string.IsNullOrWhiteSpace(this.Credentials.UserName) &&
                    !string.IsNullOrWhiteSpace(this.Credentials.Password);
            }
        }

        public string UserName
        {
            get
            {
                if (this.Credentials != null)
                {
                    // Domain user names are lower-cased so the same domain account always yields
                    // one form, whatever case was typed. Local user names keep their case.
                    return ADUtils.IsDomainUser(this.Credentials.UserName)
                        ? this.Credentials.UserName.ToLowerInvariant()
                        : this.Credentials.UserName;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The getter is private so the stored password can't be read outside this class. Callers
        /// can only replace the credentials or, through Password, overwrite the password.
        /// </summary>
        internal Credentials Credentials { private get; set; }

        internal string Password
        {
            set
            {
                // With no credentials object the new password is silently dropped rather than
                // creating one.
                if (this.Credentials != null)
                {
                    this.Credentials.Password = value;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SV2Controller"/> class 
        /// using the specified units monitor.
        /// </summary>
        /// <param name="unitsMonitor">The units monitor</param>
        internal SV2Controller(UnitsMonitor unitsMonitor)
        {
            this.unitsMonitor = unitsMonitor;

            // Starts with empty strings rather than null, so AreCredentialsSet is false and
            // DoCredentialsMatch accepts anything until real credentials are supplied.
            this.Credentials = new Credentials
            {
                Password = string.Empty,
                UserName = string.Empty
            };

            // This is a process-wide ServiceStack setting, not per instance. Creating any
            // controller makes every dictionary serialized in the process keep its null-valued
            // entries.
            JsConfig.IncludeNullValuesInDictionaries = true;
        }

        #endregion

        #region PublicMethods

        public bool DoCredentialsMatch(Credentials credentials)
        {
            if ((this.Credentials != null) &&
                !string.IsNullOrWhiteSpace(this.Credentials.UserName) &&
                !string.IsNullOrWhiteSpace(this.Credentials.Password))
            {
                return credentials.UserName == this.Credentials.UserName &&
                    credentials.Password == this.Credentials.Password;
            }

            // When no stored credentials are complete, any candidate counts as a match, so this
            // returns true even for a null argument. Once a user name and password are both
            // stored, both must be equal with case-sensitive ordinal comparison, and a null
            // argument then throws.
            return true;
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            return this.GetUserPrivilegesAsync(uuid, uri, this.Credentials, cancelToken);
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return this.GetUserPrivilegesAsync(uuid, new UnitUri(uri), this.Credentials, cancelToken);
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, string newPassword, CancellationToken cancelToken)
        {
            // Pairs the stored user name with a candidate password, so a new password can be
            // checked against the device before it is stored. If no credentials are stored the
            // user name is null, and with a blank password the request is skipped and null is
            // returned.
            Credentials credentials = new Credentials
            {
                Password = newPassword,
                UserName = this.Credentials?.UserName
            };

            return this.GetUserPrivilegesAsync(uuid, uri, credentials, cancelToken);
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, Uri uri, string newPassword, CancellationToken cancelToken)
        {
            return this.GetUserPrivilegesAsync(uuid, new UnitUri(uri), newPassword, cancelToken);
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, UnitUri uri, Credentials credentials, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.GetUserPrivilegesAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.GetUserPrivilegesAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.GetUserPrivilegesAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.GetUserPrivilegesAsync));
                throw new ArgumentNullException(nameof(uri));
            }
            else
            if (credentials == null ||
                (string.IsNullOrWhiteSpace(credentials.UserName) && string.IsNullOrWhiteSpace(credentials.Password)))
            {

                Log.Info($"{nameof(this.GetUserPrivilegesAsync)}: credentials cannot be null or incomplete.", nameof(this.GetUserPrivilegesAsync));
                // Incomplete credentials yield a completed task with a null result rather than an
                // exception, so callers must treat null as "not checked".
                return Task.FromResult<SV2UserPrivileges>(null);
            }

            return this.GetUserPrivilegesNoValidationAsync(uuid, uri, credentials, cancelToken);
        }

        public Task<SV2UserPrivileges> GetUserPrivilegesAsync(string uuid, Uri uri, Credentials credentials, CancellationToken cancelToken)
        {
            return this.GetUserPrivilegesAsync(uuid, new UnitUri(uri), credentials, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, string urn, CommonSettings commonSettings, RxSettings receiverSettings, CancellationToken cancelToken)
        {
            // Receiver-only overload; transmitterSettings is passed as null.
            return this.SetSettingsAsync(uuid, uri, urn, commonSettings, receiverSettings, null, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, Uri uri, string urn, CommonSettings commonSettings, RxSettings receiverSettings, CancellationToken cancelToken)
        {
            return this.SetSettingsAsync(uuid, new UnitUri(uri), urn, commonSettings, receiverSettings, null, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, string urn, CommonSettings commonSettings, TxSettings transmitterSettings, CancellationToken cancelToken)
        {
            // Transmitter-only overload; receiverSettings is passed as null.
            return this.SetSettingsAsync(uuid, uri, urn, commonSettings, null, transmitterSettings, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, Uri uri, string urn, CommonSettings commonSettings, TxSettings transmitterSettings, CancellationToken cancelToken)
        {
            return this.SetSettingsAsync(uuid, new UnitUri(uri), urn, commonSettings, null, transmitterSettings, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, UnitUri uri, string urn, CommonSettings commonSettings, RxSettings receiverSettings, TxSettings transmitterSettings, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.SetSettingsAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetSettingsAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.SetSettingsAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetSettingsAsync));
                throw new ArgumentNullException(nameof(uri));
            }
            else
            if (commonSettings == null && receiverSettings == null && transmitterSettings == null)
            {
                string errorMessage = "commonSettings, receiverSettings and transmitterSettings are all null";
                Log.Error($"{nameof(this.SetSettingsAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetSettingsAsync));
                // The exception names commonSettings even though all three arguments are null,
                // because it stands for the whole group.
                throw new ArgumentNullException(nameof(commonSettings), errorMessage);
            }

            return this.SetSettingsNoValidationAsync(uuid, uri, urn, commonSettings, receiverSettings, transmitterSettings, cancelToken);
        }

        public Task<Tuple<Result, UnitSnapshot>> SetSettingsAsync(string uuid, Uri uri, string urn, CommonSettings commonSettings, RxSettings receiverSettings, TxSettings transmitterSettings, CancellationToken cancelToken)
        {
            return this.SetSettingsAsync(uuid, new UnitUri(uri), urn, commonSettings, receiverSettings, transmitterSettings, cancelToken);
        }

        /// <summary>
        /// Null uri throws here; a null timeout is passed on unchanged for the inner call to
        /// handle.
        /// </summary>
        public Task<Dictionary<int, ImageFileContent>> GetThumbnailsAsync(UnitUri uri, CancellationToken cancelToken, TimeSpan? timeout = null)
        {
            if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.GetThumbnailsAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.GetThumbnailsAsync));
                throw new ArgumentNullException(nameof(uri));
            }

            return this.GetThumbnailsNoValidationAsync(uri, cancelToken, timeout);
        }

        public Task<Dictionary<int, ImageFileContent>> GetThumbnailsAsync(Uri uri, CancellationToken cancelToken, TimeSpan? timeout = null)
        {
            return this.GetThumbnailsAsync(new UnitUri(uri), cancelToken, timeout);
        }

        public Dictionary<int, ImageFileContent> GetThumbnails(UnitUri uri, TimeSpan? timeout = null)
        {
            if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.GetThumbnails)}: {errorMessage}; unable to proceed with requested operation", nameof(this.GetThumbnails));
                throw new ArgumentNullException(nameof(uri));
            }

            return this.GetThumbnailsNoValidation(uri, timeout);
        }

        public Dictionary<int, ImageFileContent> GetThumbnails(Uri uri, TimeSpan? timeout = null)
        {
            return this.GetThumbnails(new UnitUri(uri), timeout);
        }

        public Task<Result> RebootAsync(string uuid, UnitUri uri, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.RebootAsync)}: uuid is null, empty or contains only whitespaces; unable to proceed with requested operation", nameof(this.RebootAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.RebootAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.RebootAsync));
                throw new ArgumentNullException(nameof(uri));
            }

            return this.RebootNoValidationAsync(uuid, uri, cancelToken);
        }

        public Task<Result> RebootAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return this.RebootAsync(uuid, new UnitUri(uri), cancelToken);
        }

        /// <summary>
        /// Checks run in the order physicalAddress, uri, uuid, so with several bad arguments the
        /// first failing one is the one reported. broadcast is passed through untouched.
        /// </summary>
        public Task SendWakeOnLanAsync(string physicalAddress, UnitUri uri, string uuid, bool broadcast = false)
        {
            if (string.IsNullOrWhiteSpace(physicalAddress))
            {
                string errorMessage = "physicalAddress is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.SendWakeOnLanAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SendWakeOnLanAsync));
                throw new ArgumentException(errorMessage, nameof(physicalAddress));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.SendWakeOnLanAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SendWakeOnLanAsync));
                throw new ArgumentNullException(nameof(uri));
            }
            else if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.SendWakeOnLanAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SendWakeOnLanAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }

            return this.SendWakeOnLanNoValidationAsync(physicalAddress, uri, uuid, broadcast);
        }

        public Task SendWakeOnLanAsync(string physicalAddress, Uri uri, string uuid, bool broadcast = false)
        {
            return this.SendWakeOnLanAsync(physicalAddress, new UnitUri(uri), uuid, broadcast);
        }
        #endregion

        #region NetworkBandwidthTestPublicMethods

        /// <summary>
        /// Only uri and uuid are checked. serverAddress and maxBandwidthToTest, including null,
        /// empty, zero or negative values, are passed on as they are.
        /// </summary>
        public Task<Result> StartNetworkBandwidthTest(UnitUri uri, string uuid, bool isServer, string serverAddress, int maxBandwidthToTest, CancellationToken cancelToken)
        {
            if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.StartNetworkBandwidthTest)}: {errorMessage}; unable to proceed with requested operation", nameof(this.StartNetworkBandwidthTest));
                throw new ArgumentNullException(nameof(uri));
            }
            else if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.StartNetworkBandwidthTest)}: {errorMessage}; unable to proceed with requested operation", nameof(this.StartNetworkBandwidthTest));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }

            return this.StartNetworkBandwidthNoValidationTest(uri, uuid, isServer, serverAddress, maxBandwidthToTest, cancelToken);
        }

        public Task<Result> StartNetworkBandwidthTest(Uri uri, string uuid, bool isServer, string serverAddress, int maxBandwidthToTest, CancellationToken cancelToken)
        {
            return this.StartNetworkBandwidthTest(new UnitUri(uri), uuid, isServer, serverAddress, maxBandwidthToTest, cancelToken);
        }

        public Task<Result> StopNetworkBandwidthTest(UnitUri uri, string uuid, CancellationToken cancelToken)
        {
            if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.StopNetworkBandwidthTest)}: {errorMessage}; unable to proceed with requested operation", nameof(this.StopNetworkBandwidthTest));
                throw new ArgumentNullException(nameof(uri));
            }
            else if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.StopNetworkBandwidthTest)}: {errorMessage}; unable to proceed with requested operation", nameof(this.StopNetworkBandwidthTest));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            return this.StopNetworkBandwidthNoValidationTest(uri, uuid, cancelToken);
        }

        public Task<Result> StopNetworkBandwidthTest(Uri uri, string uuid, CancellationToken cancelToken)
        {
            return this.StopNetworkBandwidthTest(new UnitUri(uri), uuid, cancelToken);
        }
        #endregion
        #region PasswordPublicMethods

        public Task<Result> ChangeCurrentPasswordAsync(string uuid, UnitUri uri, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeCurrentPasswordAsync(uuid, uri, this.Credentials, newPassword, cancellationToken);
        }

        public Task<Result> ChangeCurrentPasswordAsync(string uuid, Uri uri, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeCurrentPasswordAsync(uuid, new UnitUri(uri), this.Credentials, newPassword, cancellationToken);
        }

        public Task<Result> ChangeCurrentPasswordAsync(string uuid, UnitUri uri, Credentials currentCredentials, string newPassword, CancellationToken cancellationToken)
        {
            // Reads the user name from the stored credentials, not from currentCredentials, so the
            // password changed is always the signed-in user's. This throws NullReferenceException
            // if Credentials was set to null.
            return this.ChangeUserPasswordAsync(uuid, uri, currentCredentials, this.Credentials.UserName, newPassword, cancellationToken);
        }

        public Task<Result> ChangeCurrentPasswordAsync(string uuid, Uri uri, Credentials currentCredentials, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeUserPasswordAsync(uuid, new UnitUri(uri), currentCredentials, this.Credentials.UserName, newPassword, cancellationToken);
        }

        public Task<Result> ChangeUserPasswordAsync(string uuid, UnitUri uri, string userName, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeUserPasswordAsync(uuid, uri, this.Credentials, userName, newPassword, cancellationToken);
        }

        public Task<Result> ChangeUserPasswordAsync(string uuid, Uri uri, string userName, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeUserPasswordAsync(uuid, new UnitUri(uri), this.Credentials, userName, newPassword, cancellationToken);
        }

        /// <summary>
        /// uuid and uri are checked before currentCredentials. Bad identifiers throw, while missing
        /// credentials become a ChangePasswordRequestContainsNullValue result without an exception.
        /// userName and newPassword are not checked here.
        /// </summary>
        public Task<Result> ChangeUserPasswordAsync(string uuid, UnitUri uri, Credentials currentCredentials, string userName, string newPassword, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.ChangeUserPasswordAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.ChangeUserPasswordAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.ChangeUserPasswordAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.ChangeUserPasswordAsync));
                throw new ArgumentNullException(nameof(uri));
            }
            else if (currentCredentials == null)
            {
                return Task.FromResult<Result>(new Result(ResultValue.ChangePasswordRequestContainsNullValue));
            }

            return this.ChangeUserPasswordNoValidationAsync(uuid, uri, currentCredentials, userName, newPassword, cancellationToken);
        }

        public Task<Result> ChangeUserPasswordAsync(string uuid, Uri uri, Credentials currentCredentials, string userName, string newPassword, CancellationToken cancellationToken)
        {
            return this.ChangeUserPasswordAsync(uuid, new UnitUri(uri), currentCredentials, userName, newPassword, cancellationToken);
        }
        #endregion

        #region Default Settings-Time-SyslogServer
#if SV2_DEFAULT_SETTINGS
        public Task<CommonSettings> GetDefaultSettingsAsync(string uuid, Uri uri, CancellationToken cancelToken)
        {
            return this.GetDefaultSettingsAsync(uuid, new UnitUri(uri), cancelToken);
        }
#endif

        /// <summary>
        /// time is not checked for null here; only uuid and uri are checked.
        /// </summary>
        public Task<Result> SetTimeAsync(string uuid, UnitUri uri, SystemTime time, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.SetTimeAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetTimeAsync));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }
            else if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.SetTimeAsync)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetTimeAsync));
                throw new ArgumentNullException(nameof(uri));
            }
            return this.SetTimeNoValidationAsync(uuid, uri, time, cancellationToken);
        }

        public Task<Result> SetTimeAsync(string uuid, Uri uri, SystemTime time, CancellationToken cancellationToken)
        {
            return this.SetTimeAsync(uuid, new UnitUri(uri), time, cancellationToken);
        }

        /// <summary>
        /// Unlike the other public methods, this one does the request inline instead of passing it
        /// to a NoValidation helper. Web failures become Result values, and other exceptions,
        /// including cancellation, propagate to the caller.
        /// </summary>
        public async Task<Result> SetSyslogServerSettings(string uuid, UnitUri uri, SyslogServerSettings settings, CancellationToken cancelToken)
        {
            if (string.IsNullOrWhiteSpace(uuid))
            {
                string errorMessage = "uuid is null, empty or contains only whitespaces";
                Log.Error($"{nameof(this.SetSyslogServerSettings)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetSyslogServerSettings));
                throw new ArgumentException(errorMessage, nameof(uuid));
            }

            if (uri == null)
            {
                string errorMessage = "uri is null";
                Log.Error($"{nameof(this.SetSyslogServerSettings)}: {errorMessage}; unable to proceed with requested operation", nameof(this.SetSyslogServerSettings));
                throw new ArgumentNullException(nameof(uri));
            }

            Log.Debug($"{Log.GetCallSite(nameof(this.SetSyslogServerSettings))}{Log.Separator}"
                    + $"[Unit-control]{Log.Separator}"
                    + $"{uuid ?? UnknownUuid}{Log.Separator}"
                    + $"Setting syslog server settings", nameof(this.SetSyslogServerSettings));
            // Takes the credentials once, so the request and any error handling below use the same
            // object even if Credentials is replaced meanwhile.
            var credentials = this.Credentials;

            Log.Debug($"{Log.GetCallSite(nameof(this.SetSyslogServerSettings))}{Log.Separator}"
                 + $"[Unit-control]{Log.Separator}"
                 + $"{uuid ?? UnknownUuid}{Log.Separator}"
                 + $"Calling PostAsync", nameof(this.SetSyslogServerSettings));
            try
            {
                var request = new SetSyslogServerSettingsRequest
                {
                    Settings = settings
                };

                SetSyslogServerSettingsResponse result =
                    await this.SendRequestAsync<SetSyslogServerSettingsResponse>(request, 
                    "POST", 
                    uri, 
                    credentials, 
                    cancelToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

                Log.Debug($"{Log.GetCallSite(nameof(this.SetSyslogServerSettings))}{Log.Separator}"
                    + $"[Unit-control]{Log.Separator}"
                    + $"{uuid ?? UnknownUuid}{Log.Separator}"
                    + $"PostAsync completed", nameof(this.SetSyslogServerSettings));

                // A null response object becomes ResponseValueIsNull, so callers always receive a
                // non-null Result when the call succeeds.
                return result?.Result ?? new Result(
                    ResultValue.ResponseValueIsNull,
                    nameof(this.SetSyslogServerSettings),
                    string.Format(
                        RequestMessageWebResponseEmptyFormat,
                        uuid ?? UnknownUuid,
                        uri?.Primary?.Host ?? UnknownUri)
                    );
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException)
            {
                if (ex is WebServiceException webServiceException &&
                    (webServiceException.StatusCode == 401 || webServiceException.StatusCode == 403))
                {
                    // A 401 or 403 whose error message is exactly "49" is treated as bad
                    // credentials and raises ValidateCredentialsRequested; any other 401 or 403 is
                    // reported as a permission failure without asking for credentials again.
                    if (webServiceException.ErrorMessage == InvalidCredentialLdapCode)
                    {
                        this.ValidateCredentials();

                        return new Result(ResultValue.AuthenticationFailed,
                            nameof(this.SetSyslogServerSettings),
                            string.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)
                        );
                    }

                    return new Result(ResultValue.AuthorizationFailed,
                        nameof(this.SetSyslogServerSettings),
                        string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)
                    );
                }
                else if (ex is WebException webException && webException.Response is HttpWebResponse response)
                {
                    // A WebException only carries an HttpWebResponse when the server answered;
                    // connection failures skip this branch and fall through to the generic
                    // ResponseContainsErrors result below.
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // Same rule as the WebServiceException branch, but here the code "49" is
                        // read from the HTTP status description, so both exception types map to
                        // the same results.
                        if (response.StatusDescription == InvalidCredentialLdapCode)
                        {
                            this.ValidateCredentials();

                            return new Result(ResultValue.AuthenticationFailed,
                                nameof(this.SetSyslogServerSettings),
                                string.Format(RequestMessageAuthenticationFailedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)
                            );
                        }

                        return new Result(ResultValue.AuthorizationFailed,
                            nameof(this.SetSyslogServerSettings),
                            string.Format(RequestMessageAuthenticationPermissionDeniedFormat, uuid ?? UnknownUuid, uri?.Primary?.Host ?? UnknownUri)
                        );
                    }
                }

                // Reached for non-auth HTTP errors and for web failures that carried no HTTP
                // response.
                Log.Error("Failed to set syslog settings", ex, nameof(this.SetSyslogServerSettings));
                return new Result(
                    ResultValue.ResponseContainsErrors,
                    nameof(this.SetSyslogServerSettings),
                    string.Format(
                        RequestMessageWebServiceCallFailedFormat,
                        uuid ?? UnknownUuid,
                        uri?.Primary?.Host ?? UnknownUri) ?? ""
                );
            }
        }

        public Task<Result> SetSyslogServerSettings(string uuid, Uri uri, SyslogServerSettings settings, CancellationToken cancelToken)
        {
            return this.SetSyslogServerSettings(uuid, new UnitUri(uri), settings, cancelToken);
        }

        #endregion
    }
}
