/*
 * Manages who is logged in to the device and publishes every change through a prioritized queue
 * consumed in ProcessConsumption. The current session lives in BaseObject, guarded by SyncLock and
 * mirrored into UnitAccess.Instance.SV2Credentials. Logins are verified in two ways: domain
 * accounts through ADHelper on a pool thread, and local accounts through repeated web-service
 * requests in RetrieveUserAccess. Logout can raise NotifyUser. An auto-login account name and a
 * cache of local passwords are persisted through fileManager, and so are credentials saved when a
 * hardware malfunction occurs. At startup the constructor restores the auto-login name and queues
 * an initialization signal. ProcessAutoLoginWhenAppHostReady then waits for the host and tries the
 * saved volatile credentials before the cached auto-login password.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.ServiceInterface.WebServiceModel;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils;
using Solnerel.WebServiceModel;
using Images.Device;
using KVMClient;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Data;
using ServiceStack.OrmLite;
using Utilities.Device;
using Utilities.Device.Core;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    /// <summary>The authentication controller.</summary>
    /// <seealso cref="T:Solnerel.Device.Interfaces.IAuthenticationClient"/>
    /// <seealso cref="T:Solnerel.Device.Interfaces.IHardwareMalfunctionOccuredClient"/>
    public class AuthenticationController : ControllerBase<CredentialsExt, AuthenticationPriority, object>, IAuthenticationClient, IHardwareMalfunctionOccuredClient
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        private readonly FileManager fileManager = FileManager.Instance;

        /// <summary>
        /// Name of the account that is logged in automatically. It is restored in the constructor
        /// and replaced by SetAutoLoginUserName, which turns null into an empty string. It is
        /// compared case-insensitively with the session name to word audit messages and to suppress
        /// logout notifications.
        /// </summary>
        private string autoLoginUserName;

        /// <summary>Default constructor.</summary>
        public AuthenticationController()
            : base(new BasicImplementationQueue<AuthenticationPriority, object>())
        {
            // The session starts as empty credentials, so the rest of the class reads UserName and
            // Password without null checks. An empty UserName means nobody is logged in.
            BaseObject = new CredentialsExt();

            // Restored before the initialization entry is consumed, so that entry publishes the
            // persisted name through AutoLoginChanged.
            autoLoginUserName = fileManager.Load<string>(FileCode.AutoLoginFilename);

            // The sentinel is recognised by equality in ProcessConsumption, which publishes empty
            // credentials and the auto-login name. Listeners therefore start from a logged-out
            // state.
            EnqueueItem(InitializationString, AuthenticationPriority.SignalAuthenticatedUserChanged);
        }

        /// <summary>Occurs when automatic login user name set.</summary>
        public event EventHandler<EventArgs<string>> AutoLoginChanged;

        /// <summary>Event queue for all listeners interested in NotifyUser events.</summary>
        public event EventHandler<EventArgs> NotifyUser;

        /// <summary>Event queue for all listeners interested in DomainListChanged events.</summary>
        public event EventHandler DomainListChanged;

        /// <summary>Gets the controller tag.</summary>
        protected override string ControllerTag
        {
            get
            {
                // Prefix used in ProcessConsumption warnings.
                return "[Authentication]";
            }
        }

        /// <summary>Register interest for hardware malfunction occured event.</summary>
        /// <param name="s">Event sender.</param>
        /// <param name="e">Event information.</param>
        public void RegisterInterestHardwareMalfunctionOccured(object s, EventArgs e)
        {
            (e as HardwareMalfunctionEventArgs).CountdownEvent.TryAddCount();
        }

        /// <summary>Completes the hardware malfunction occured.</summary>
        /// <param name="s">Event sender.</param>
        /// <param name="e">Event information.</param>
        public void CompleteHardwareMalfunctionOccured(object s, EventArgs e)
        {
            // The countdown added in RegisterInterestHardwareMalfunctionOccured travels with the
            // snapshot. The queue consumer releases it only after the credentials have been saved.
            var e2 = e as HardwareMalfunctionEventArgs;
      
            lock (SyncLock)
            {
                // A separate Credentials copy is built instead of passing BaseObject.
                // InternalLogoutUser blanks BaseObject's fields in place, and that must not change
                // what gets saved later.
                var p = (new Credentials
                {
                    UserName = BaseObject?.UserName,
                    Password = BaseObject?.Password
                }, e2.CountdownEvent);
                // This tuple matches the ITuple case in ProcessConsumption, which calls
                // ProcessSaveVolatileCredentials.
                EnqueueItem(p, AuthenticationPriority.SaveCurrentCredentialsForVolatileAutoLogging);
            }
        }

        /// <summary>Logs a user into the system.</summary>
        /// <param name="domainName">AD domain name.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">The password.</param>
        /// <returns>True if successful (typically, username was valid the first time it is used).</returns>
        public bool LoginUser(string domainName, string userName, string password)
        {
            // CredentialsDetails.None lacks AlreadyAuthenticated, so interactive logins are always
            // verified before being accepted.
            return InternalLoginUser(domainName, userName, password, CredentialsDetails.None);
        }

        /// <summary>Log a user into the system.</summary>
        /// <param name="userName">Username.</param>
        /// <param name="password">The password.</param>
        public void MimicLogin(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                Log.Warn("Login attempt failed : invalid user name or password.", nameof(MimicLogin));
                return;
            }

            // A mimic login only fills an empty session. While an account holds both a name and a
            // password, the call is logged and ignored.
            if (!string.IsNullOrWhiteSpace(BaseObject.UserName) && !string.IsNullOrWhiteSpace(BaseObject.Password))
            {
                Log.Warn($"Login {BaseObject.UserName} already logged-in.", nameof(MimicLogin));
                return;
            }

            lock (SyncLock)
            {
                // No verification is done. The credentials are accepted as given and carry
                // TemporaryUserAccess in Details to every listener.
                var auth = new CredentialsExt { UserName = userName, Password = password, Details = CredentialsDetails.TemporaryUserAccess };
                BaseObject = auth;
                // Other components read the session through UnitAccess, so it receives the same
                // object that BaseObject now holds.
                UnitAccess.Instance.SV2Credentials = auth;

                var (auditMsg, userMsg) = StringHelper.FormatTextWithUsername("User '", userName, "' logged in superficially.");
                Log.InfoRaw("[Audit] " + auditMsg);
                Log.Info("[User] " + userMsg, nameof(MimicLogin));

                // Listeners get a separate copy, so in-place clearing by InternalLogoutUser cannot
                // alter an entry that is still waiting in the queue.
                EnqueueItem(new CredentialsExt {
                    UserName = userName,
                    Password = password,
                    Details = CredentialsDetails.TemporaryUserAccess }, 
                    AuthenticationPriority.SignalAuthenticatedUserChanged);
            }
        }

        /// <summary>Remote login user.</summary>
        /// <param name="domainName">AD domain name.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">The password.</param>
        /// <param name="credentialsDetails">The credentials details.</param>
        /// <returns>A Result.</returns>
        public Result RemoteLoginUser(string domainName, string userName, string password, CredentialsDetails credentialsDetails)
        {
            // A remote login can only take an empty session. If the session is occupied, identical
            // credentials yield NoChange and anything else yields UslFullAccessInUse.
            lock (SyncLock)
            {
                if (!string.IsNullOrEmpty(BaseObject.UserName))
                {
                    var effectiveUserName = userName;

                    if (!string.IsNullOrEmpty(domainName))
                    {
                        // Builds the same "user@domain" form that InternalLoginUser stores; for
                        // example "user1" with "dom" gives "user1@dom".
                        effectiveUserName = userName + "@" + domainName;
                    }

                    // The password is compared as well, so the same account with a different
                    // password is reported as in use rather than as NoChange.
                    if (BaseObject.UserName == effectiveUserName && BaseObject.Password == password)
                    {
                        return new Result(ResultValue.NoChange);
                    }
                    else
                    {
                        return new Result(ResultValue.UslFullAccessInUse);
                    }
                }
            }

            // Verification runs after the lock is released because it can wait on network calls;
            // InternalLoginUser takes the lock again to store the result.
            if (InternalLoginUser(domainName, userName, password, credentialsDetails))
            {
                return new Result(ResultValue.Ok, nameof(RemoteLoginUser)); 
            }
            else
            {
                return new Result(ResultValue.Nok, nameof(RemoteLoginUser), "Login failed");
            }
        }

        /// <summary>Logs out the user.</summary>
        /// <param name="domainName">Optional - AD domain name.</param>
        /// <param name="userName">Optional - Username.</param>
        /// <param name="credentialsDetails">Optional - The credentials details.</param>
        /// <returns>A Result.</returns>
        public Result LogoutUser(string domainName = null, string userName = null, CredentialsDetails credentialsDetails = CredentialsDetails.None)
        {
            // Set inside the lock before InternalLogoutUser clears BaseObject.UserName, because
            // after that the comparison would always be against an empty name.
            var wasAutoLogin = false;

            lock (SyncLock)
            {
                if (string.IsNullOrWhiteSpace(BaseObject.UserName) && string.IsNullOrWhiteSpace(BaseObject.Password))
                {
                    return new Result(ResultValue.NoChange, nameof(LogoutUser), "User was already logged out");
                }

                // Name arguments are optional. When given, they must match the logged-in account,
                // so a request for another user cannot end this session.
                if (!string.IsNullOrEmpty(domainName) || !string.IsNullOrEmpty(userName))
                {
                    if (!string.IsNullOrEmpty(domainName))
                    {
                        // For example, "user1" with "dom" must equal the stored "user1@dom". The
                        // comparison here is case-sensitive.
                        userName = userName + "@" + domainName;
                    }

                    if (BaseObject.UserName != userName)
                    {
                        return new Result(ResultValue.BadParameterValue, nameof(LogoutUser), "User isn't logged in");
                    }
                }

                // Check before disconnection if we have auto login on this account, 
                // if yes we should not display notification without active confirmation.
                wasAutoLogin = string.Compare(autoLoginUserName, BaseObject.UserName, StringComparison.InvariantCultureIgnoreCase) == 0;
                // InternalLogoutUser takes SyncLock again. C# lock is re-entrant on the same
                // thread, so the nested acquisition does not block.
                InternalLogoutUser(credentialsDetails);
            }

            // The notification is raised only when the session was not the auto-login account,
            // City is not set, and Timeout or Removed is set. For example, Timeout alone notifies,
            // but Timeout|City does not.
            if (!wasAutoLogin && 
                !credentialsDetails.HasFlag(CredentialsDetails.City) && 
                (credentialsDetails.HasFlag(CredentialsDetails.Timeout) || credentialsDetails.HasFlag(CredentialsDetails.Removed)))
            {
                // Unknown is only the starting value, because the guard above ensures Timeout or
                // Removed is set. Timeout wins when both are present because it is tested first.
                var logoutCause = LogoutCause.Unknown;

                // Get the main reason of disconnection.
                if (credentialsDetails.HasFlag(CredentialsDetails.Timeout))
                {
                    logoutCause = LogoutCause.Timeout;
                }
                else if (credentialsDetails.HasFlag(CredentialsDetails.Removed))
                {
                    logoutCause = LogoutCause.Delete;
                }   

                // Raised outside the lock, so handlers run without holding the controller state.
                NotifyUser?.Invoke(this, new EventArgs <LogoutCause>(logoutCause)); 
            }

            return new Result(ResultValue.Ok, nameof(LogoutUser), "User is disconnected");
        }

        /// <summary>Sets automatic login user name.</summary>
        /// <param name="userName">Username.</param>
        /// <returns>Result.</returns>
        public Result SetAutoLoginUserName(string userName)
        {
            // The whole update, including the nested LogoutUser and AutomaticLogin calls, runs
            // under SyncLock; those calls re-enter the same lock.
            lock (SyncLock)
            {
                Log.Debug($"Automatic login user set to {userName ?? "none"}, was {autoLoginUserName ?? "none"}", nameof(SetAutoLoginUserName));

                // Case-insensitive, so "USER1" replacing "user1" counts as no change.
                // string.Compare treats null and "" as different, so passing null while the name
                // is "" rewrites "" and saves it again.
                var isNotTheSame = string.Compare(autoLoginUserName, userName, StringComparison.InvariantCultureIgnoreCase) != 0;

                if (isNotTheSame)
                {
                    // Null is stored as an empty string, so the field and the persisted value
                    // never hold null after this point.
                    autoLoginUserName = userName ?? string.Empty;
                }

                if (isNotTheSame)
                {
                    // Persisted so that the constructor restores this name on the next start.
                    fileManager.Save(
                       (FileCode.AutoLoginFilename, (object)autoLoginUserName));

                    // A plain string entry reaches the generic string case in ProcessConsumption,
                    // which raises AutoLoginChanged with the new name.
                    EnqueueItem(autoLoginUserName, AuthenticationPriority.SignalAutoLoginUserChanged);

                    // This comparison is exact and case-sensitive, unlike the one above. If the
                    // session belongs to another account, it is ended and auto login is tried with
                    // the new name. Clearing the name logs out the current user, and
                    // AutomaticLogin then does nothing because the name is blank.
                    if (BaseObject.UserName != autoLoginUserName)
                    {
                        // Disconnect and automatic login.
                        LogoutUser();
                        // The outcome of this login attempt does not affect the Result returned
                        // below.
                        AutomaticLogin();
                    }

                    return new Result(ResultValue.Ok, nameof(SetAutoLoginUserName), "Automatic user for login changed");
                }
                else
                {
                    return new Result(ResultValue.NoChange, nameof(SetAutoLoginUserName), "Automatic user for login not changed");
                }
            }
        }

        /// <summary>Check if current user is in removed users.</summary>
        /// <param name="deletedUsers">List of deleted users.</param>
        /// <returns>true if current user was deleted.</returns>
        public bool CheckIfCurrentUserWasDeleted(IEnumerable<string> deletedUsers)
        {
            lock (SyncLock)
            {
                // With no session there is nobody to disconnect.
                if (string.IsNullOrWhiteSpace(BaseObject.UserName))
                {
                    return false;
                }

                if (deletedUsers == null)
                {
                    return false;
                }

                // Domain accounts are checked against the directory rather than the list. They
                // count as deleted unless they still authenticate with the Admin or User role, so
                // any authentication failure also leads to true.
                if (ADUtils.IsDomainUser(BaseObject.UserName))
                {
                    var response = ADHelper.Authenticate(BaseObject.UserName, BaseObject.Password, new LoginWindowRolesAndPermissionsVerifier());

                    if (response.IsAuthenticated && (response.Roles.Contains("Admin") || response.Roles.Contains("User")))
                    {
                        return false;
                    }
                }
                else if (!deletedUsers.Select(i => i?.ToUpperInvariant()).Contains(BaseObject.UserName?.ToUpperInvariant()))
                {
                    return false;
                }

                Log.Debug($"CheckIfCurrentUserWasDeleted: User {BaseObject.UserName} was removed from the authorized user, need to disconnect and show the login screen.", nameof(CheckIfCurrentUserWasDeleted));
            }

            return true;
        }

        /// <summary>Signal domain list changed.</summary>
        public void SignalDomainListChanged()
        {
            // Raised directly on the caller's thread, not through the queue.
            DomainListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Updates the users password cache.</summary>
        /// <param name="users">List of users.</param>
        /// <param name="removeNotFoundUsers">Should remove from cache if not found in list of users.</param>
        /// <param name="needToLogOutCurrentUser">When the method exit, tells if is necessary to log out the current user since his password was updated.</param>
        /// <returns>Result.</returns>
        public Result UpdateUsersPasswordCache(List<UserEdition> users, bool removeNotFoundUsers, out bool needToLogOutCurrentUser )
        {
            // Set to false first, so every return path leaves the out value defined.
            needToLogOutCurrentUser = false;

            // A missing cache starts as an empty dictionary. It is loaded before SyncLock is
            // taken.
            var cache = fileManager.Load<Dictionary<string, string>>(FileCode.UserPwdCacheFilename) ?? new Dictionary<string, string>(20);

            lock (SyncLock)
            {
                var isUpdated = false;

                // Domain accounts are skipped, so only local accounts ever get a cached password.
                foreach (var user in users.Where(u => !ADUtils.IsDomainUser(u.User.Name)))
                {
                    // Users without OverwritePassword keep their cached password but still count
                    // as present in the removal step below.
                    if (user.OverwritePassword)
                    {
                        // In the cache all users, even local, are kept in upper-case. The task of the caller was to specify
                        //  if the password should be updated by setting OverwritePassword to true.
                        cache[user.User.Name.ToUpperInvariant()] = user.Password;

                        isUpdated = true;

                        // A logout is requested only when the current user's new password differs
                        // from the session password; setting the same password again does not
                        // disconnect.
                        if (string.Compare(user.User.Name, BaseObject.UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // If the updated password impacts the current user, we need to force a disconnection.
                            // When the connection is done again, the cache will be evaluated with the new password.
                            needToLogOutCurrentUser = user.Password != BaseObject.Password;
                        }
                    }
                }

                // After that users in cache need to be cleaned based on the list sent.
                // We clean the cache in that use case to prevent the usage of an older password.

                var cachedUsernamesUppercase = cache.Keys.ToList(); // Necessary to allow removal inside foreach loop.

                if (removeNotFoundUsers)
                {
                    // Includes domain accounts as well, upper-cased to match the cache keys.
                    var usernamesUppercase = users.Select(u => u.User.Name.ToUpperInvariant()).ToList();

                    // For example, cache keys {A, B} and users [a] remove B. The loop iterates the
                    // key copy taken above, so removing from the dictionary is allowed.
                    foreach (var cachedUsername in cachedUsernamesUppercase.Where(p => !usernamesUppercase.Contains(p)))
                    {
                        if (cache.Remove(cachedUsername))
                        {
                            isUpdated = true;
                        }
                    }
                }

                // The file is rewritten only when an entry was set or removed.
                if (!isUpdated)
                {
                    return new Result(ResultValue.NoChange, nameof(UpdateUsersPasswordCache), "No change detected");
                }

                // The whole dictionary, including untouched entries, is written back.
                fileManager.Save(
                    (FileCode.UserPwdCacheFilename, (object)cache));
            }

            return new Result(ResultValue.Ok, nameof(UpdateUsersPasswordCache), "Password updated");
        }

        /// <summary>Process request of login while application host is ready.</summary>
        public void ProcessAutoLoginWhenAppHostReady()
        {
            // These locals are captured by the worker lambda. The method returns at once, and all
            // polling and login work runs on a thread-pool thread.
            var isAppHostReady = false;
            // Each round costs up to a 750 ms request timeout plus a 500 ms pause. Fifty rounds
            // therefore take roughly 25 s if requests fail immediately and up to about 62.5 s if
            // each one times out.
            var retryCountMax = 50;
            var retryCount = 0;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                do
                {
                    try
                    {
                        using (var client = new JsonHttpClient("http://127.0.0.1:8080/"))
                        {
                            client.AlwaysSendBasicAuthHeader = true;
                            client.GetHttpClient().Timeout = TimeSpan.FromMilliseconds(750);
                            // The host counts as ready only when the init request returns true.
                            // Connection failures and timeouts are swallowed and retried.
                            isAppHostReady = client.Get(new RetrieveAppHostInitRequest());
                        }
                    }
                    catch (Exception)
                    {
                        // No need to log.
                    }
                    
                    // The pause also runs after a successful probe, so even a ready host costs 500
                    // ms.
                    Thread.Sleep(TimeSpan.FromMilliseconds(500) );
                }
                while (!isAppHostReady && ++retryCount < retryCountMax);

                // Login proceeds either way; the flag only selects the log message. retryCount is
                // incremented only on failed rounds, so success on the first probe logs 0 retries.
                if (!isAppHostReady)
                {
                    Log.Warn("Trying automatic login without confirmation that the app host is initialized.", nameof(ProcessAutoLoginWhenAppHostReady));
                }
                else
                {
                    Log.Info($"Trying automatic login when app host is ready after {retryCount} retries.", nameof(ProcessAutoLoginWhenAppHostReady));
                }
                
                // Credentials saved at a hardware malfunction take precedence. The configured
                // auto-login account is used only when there are none or they fail to log in.
                if(!VolatileAutomaticLogin())
                {
                    AutomaticLogin();
                }
            });
        }

        /// <summary>Process an entry.</summary>
        /// <param name="entry"> The entry.</param>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            // The published queue size is refreshed before each dispatch as well as on every
            // enqueue.
            WriterAccess.Instance.AddOrUpdate("Controller.AuthenticationController.QueueCount", Queue.Count);

            // Case order matters. The sentinel must be tested before the general string case, or
            // initialization would be handled as an auto-login name change.
            switch (entry.Value)
            {
                case string str when str == InitializationString:
                    // Publishes fresh empty credentials rather than BaseObject, announcing a
                    // logged-out state.
                    SignalBaseChanges(new CredentialsExt());
                    AutoLoginChanged?.Invoke(this, new EventArgs<string>(autoLoginUserName));
                    break;
                case CredentialsExt credentialsExt:
                    // The entry is the copy made at enqueue time, not the live BaseObject.
                    SignalBaseChanges(credentialsExt);
                    break;
                case string eventName:
                    AutoLoginChanged?.Invoke(this, new EventArgs<string>(eventName));
                    break;
                // Only a two-element tuple of Credentials and CountdownEvent is accepted; other
                // tuples fall through to the default branch.
                case ITuple t when t.Length == 2 && t[0] is Credentials credentials && t[1] is CountdownEvent countdownEvent:
                    ProcessSaveVolatileCredentials(credentials, countdownEvent);
                    break;
                default:
                    // Unrecognised entries are logged and dropped.
                    Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !", nameof(ProcessConsumption));
                    break;
            }
        }

        /// <summary>Automatic login if necessary.</summary>
        private void AutomaticLogin()
        {
            // Auto login needs a non-blank name and a cached password under that name's upper-case
            // key; UpdateUsersPasswordCache fills the cache.
            lock (SyncLock)
            {
                // Auto login.
                if (!string.IsNullOrWhiteSpace(autoLoginUserName))
                {
                    var users = fileManager.Load<Dictionary<string, string>>(FileCode.UserPwdCacheFilename);

                    if (users != null)
                    {
                        // For example, the auto-login name "Operator" is looked up as "OPERATOR",
                        // matching how UpdateUsersPasswordCache writes its keys.
                        if (users.TryGetValue(autoLoginUserName.ToUpperInvariant(), out var password))
                        {
                            // No domain is passed, so the account is verified as local through
                            // RetrieveUserAccess. That runs while SyncLock is held, so its retries
                            // keep the lock taken.
                            LoginUser(null, autoLoginUserName, password);
                        }
                        else
                        {
                            Log.Debug($"Credentials for user {autoLoginUserName} not found.", nameof(AutomaticLogin));
                        }
                    }
                    else
                    {
                        Log.Warn("User database is null.", nameof(AutomaticLogin));
                    }
                }
            }
        }

        /// <summary>Volatile automatic login if necessary.</summary>
        private bool VolatileAutomaticLogin()
        {
            lock (SyncLock)
            {
                // The marker file's presence gates the load. It is removed only after a successful
                // login, so credentials that fail remain for a later attempt.
                if(System.IO.File.Exists("/rw/config/Solnerel.User.dat"))
                {
                    var (username, password) = fileManager.Load<(string, string)>(FileCode.VolatileUserWithAutoLogin);
                    if (!string.IsNullOrWhiteSpace(username))
                    {
                        // Domain sessions are stored as "user@domain", and splitting recovers the
                        // user at index 0 and the domain at index 1. A name without "@" yields a
                        // null domain and is verified as local.
                        var splitted = username.Split("@", StringSplitOptions.RemoveEmptyEntries);
                        if (LoginUser(splitted.ElementAtOrDefault(1), splitted.ElementAtOrDefault(0), password))
                        {
                            // Deleting after a successful login makes the saved volatile
                            // credentials usable once only.
                            fileManager.DeleteFile("/rw/config/Solnerel.User.dat");
                            return true;
                        }
                    }
                }
            }         

            return false;
        }

        /// <summary>Enqueue an item.</summary>
        /// <param name="o">Item to enqueue.</param>
        /// <param name="priority">Priority of item.</param>
        private void EnqueueItem(object o, AuthenticationPriority priority)
        {
            // Every enqueue also refreshes the published queue size.
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.AuthenticationController.QueueCount", Queue.Count);
        }

        /// <summary>Retrieve user access.</summary>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="exactUserName">(Out/optional)[Out] The exact user name of the retrieved user if provided in response (used as reference for domain user).</param>
        /// <returns>True if its confirmed than the user has some Roles.</returns>
        private bool RetrieveUserAccess(string userName, string password, out string exactUserName)
        {
            Log.Debug($"Checking ServiceStack authorization for user {userName}.", nameof(RetrieveUserAccess));

            // Twenty-five attempts are separated by 24 pauses of 500 ms, about 12 s. Each request
            // may also wait up to 1500 ms, so a fully failing check can last close to 50 s.
            var maxAttempts = 25; // We try at least 12.5 seconds.
            var count = 0;

            // Either flag ends the loop. A definite 401 sets notAuthorized, a successful response
            // sets authorized, and any other failure leads to another attempt.
            var notAuthorized = false;
            var authorized = false;

            var shouldTryAgain = true;

            // Stays empty unless a response supplies the exact name.
            exactUserName = string.Empty;

            do
            {
                try
                {
                    using (var client = new JsonHttpClient("http://127.0.0.1:8080/"))
                    {
                        client.UserName = userName;
                        client.Password = password;
                        // The Basic auth header is sent with the first request rather than only
                        // after a challenge.
                        client.AlwaysSendBasicAuthHeader = true;
                        client.GetHttpClient().Timeout = TimeSpan.FromMilliseconds(1500);

                        Log.Debug($"Trying to authenticate user {userName} - attempt #{count}.", nameof(RetrieveUserAccess));

                        var response = client.Get(new RetrieveUserAccessRequest());

                        // A successful response that identifies the default admin leaves
                        // authorized false while notAuthorized is also false. In that case the
                        // loop keeps retrying until the attempts run out, and the method returns
                        // false.
                        authorized = !response.IsDefaultAdmin;
                        exactUserName = response.ExactUserName;
                    }
                }
                catch (WebServiceException wse)
                {
                    Log.Debug($"RetrieveUserAccessRequest for user {userName}, ex.StatusCode = {wse.StatusCode}.", nameof(RetrieveUserAccess));
                    // Only HTTP 401 is treated as a definitive rejection; other status codes are
                    // retried.
                    notAuthorized = wse.StatusCode == (int)HttpStatusCode.Unauthorized;
                }
                catch (WebException we)
                {
                    // Failures without an HTTP response, such as connection errors, leave both
                    // flags unchanged and are retried.
                    if ((we.Response as HttpWebResponse) is HttpWebResponse httpResponse)
                    {
                        Log.Debug($"RetrieveUserAccessRequest for user {userName}, httpResponse.StatusCode = {httpResponse.StatusCode}.", nameof(RetrieveUserAccess));
                        notAuthorized = httpResponse.StatusCode == HttpStatusCode.Unauthorized;
                    }
                    else
                    {
                        Log.Debug($"RetrieveUserAccessRequest failed for user {userName}, ex.Status = {we.Status}.", nameof(RetrieveUserAccess));
                    }   
                }
                catch (Exception e)
                {
                    // Unexpected exceptions are logged as warnings and also retried.
                    Log.Warn($"Failed while checking ServiceStack authorization for user {userName}.", e, nameof(RetrieveUserAccess));
                }

                // For example, if the first request returns 401, count becomes 1 and notAuthorized
                // is true, so the loop ends without pausing.
                shouldTryAgain = ++count < maxAttempts && !notAuthorized && !authorized;

                if (shouldTryAgain)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(500));
                }
            }
            while (shouldTryAgain);

            if (notAuthorized || authorized)
            {
                Log.Debug($"User {userName} is {(notAuthorized ? "not " : string.Empty)}authorized in ServiceStack.", nameof(RetrieveUserAccess));
            }
            else
            {
                Log.Debug($"User {userName} authentication failed. Assuming unauthorized.", nameof(RetrieveUserAccess));
            }

            // Running out of attempts returns false, the same as an explicit rejection.
            return authorized;
        }

        /// <summary>Process save current volatile credentials.</summary>
        /// <param name="credentials">The credentials.</param>
        /// <param name="countdownEvent">Optional - Event tied to the countdown to utilize.</param>
        private void ProcessSaveVolatileCredentials(Credentials credentials, CountdownEvent countdownEvent)
        {
            // A blank user name saves nothing, but the event is still signalled below.
            if (!string.IsNullOrWhiteSpace(credentials?.UserName))
            {
                fileManager.Save((FileCode.VolatileUserWithAutoLogin, (credentials.UserName, credentials.Password)) );
            }

            // Signalled whether or not anything was saved, which releases the count added in
            // RegisterInterestHardwareMalfunctionOccured.
            countdownEvent?.Signal();
        }

        /// <summary>Logs a user into the system.</summary>
        /// <param name="domainName">AD domain name.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">The password.</param>
        /// <param name="credentialsDetails">The credentials details.</param>
        /// <returns>True if successful (typically, username was valid the first time it is used).</returns>
        private bool InternalLoginUser(string domainName, string userName, string password, CredentialsDetails credentialsDetails)
        {
            AuthenticationResponse response;

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                Log.Warn("Login attempt failed : invalid user name or password.", nameof(InternalLoginUser));
                return false;
            }

            // AlreadyAuthenticated skips all verification; the name is only domain-qualified in
            // the else branch below.
            var isAuthorized = credentialsDetails.HasFlag(CredentialsDetails.AlreadyAuthenticated);

            if (!isAuthorized)
            {
                try
                {
                    if (!string.IsNullOrEmpty(domainName))
                    {
                        // Domain logins are verified and stored under the "user@domain" form.
                        userName = userName + "@" + domainName;

                        response = null;

                        // Authentication runs on a pool thread while this thread blocks on the
                        // event until the lambda sets it; the wait has no timeout.
                        using (var authenticateCompleted = new ManualResetEvent(false))
                        {
                            ThreadPool.QueueUserWorkItem(_ => 
                            {
                                response = ADHelper.Authenticate(userName, password, new LoginWindowRolesAndPermissionsVerifier());
                                authenticateCompleted.Set();
                            });

                            authenticateCompleted.WaitOne();
                        }

                        // Authenticating is not enough; the response must also carry the Admin or
                        // User role.
                        if (response?.IsAuthenticated == true)
                        {
                            isAuthorized = response.Roles.Contains("Admin") || response.Roles.Contains("User");
                        }

                        // The directory's exact name, when supplied, replaces the typed one, so
                        // the stored session name can differ from "user@domain".
                        if (!string.IsNullOrWhiteSpace(response.ExactUserName))
                        {
                            // The effective username is the full name.
                            userName = response.ExactUserName;
                        }
                    }
                    else
                    {
                        // Local accounts are checked through the web service with
                        // RetrieveUserAccess's retry loop; its exact name likewise replaces the
                        // typed one.
                        isAuthorized = RetrieveUserAccess(userName, password, out var exactUserName);
                        if (!string.IsNullOrWhiteSpace(exactUserName))
                        {
                            userName = exactUserName;
                        }
                    }
                }  
                catch (SocketException e)
                {
                    // For each of these handlers, isAuthorized stays false, so the attempt is
                    // recorded below as unauthorized.
                    Log.Warn("An error was encountered when resolving the address.", e, nameof(InternalLoginUser));
                }
                catch (ArgumentException e)
                {
                    Log.Warn("Invalid IP address.", e, nameof(InternalLoginUser));
                }
                catch (Exception e)
                {
                    Log.Warn($"Exception occured while validating credentials for user {userName}.", e, nameof(InternalLoginUser));
                }
            }
            else if (!string.IsNullOrEmpty(domainName))
            {
                // Pre-authenticated domain logins still store the qualified name.
                userName = userName + "@" + domainName;
            }

            lock (SyncLock)
            {
                // Whether this is the auto-login account only changes the audit wording.
                var isAutomatic = string.Compare(autoLoginUserName, userName, StringComparison.InvariantCultureIgnoreCase) == 0;

                if (isAuthorized)
                {
                    // A successful login replaces any current session directly; no logout signal
                    // is queued for the previous user.
                    var auth = new CredentialsExt { UserName = userName, Password = password, Details = credentialsDetails};
                    BaseObject = auth;
                    UnitAccess.Instance.SV2Credentials = auth;

                    var (auditMsg, userMsg) = StringHelper.FormatTextWithUsername("User '", BaseObject.UserName, "'" + (isAutomatic ? " is automatically " : string.Empty) + " logged in.");
                    Log.InfoRaw("[Audit] " + auditMsg);
                    Log.Info("[User] " + userMsg, nameof(InternalLoginUser));

                    // Listeners receive a copy carrying the caller's details flags, kept apart
                    // from the live session object.
                    EnqueueItem(new CredentialsExt { UserName = userName, Password = password, Details = auth.Details }, 
                        AuthenticationPriority.SignalAuthenticatedUserChanged);
                }
                else
                {
                    // A failed login leaves the existing session untouched.
                    var (auditMsg, userMsg) = StringHelper.FormatTextWithUsername("User '", userName, "' tried to" + (isAutomatic ? " automatically" : string.Empty) + " log in but was not authorized.");
                    Log.InfoRaw("[Audit] " + auditMsg);
                    Log.Info("[User] " + userMsg, nameof(InternalLoginUser));
                }

                return isAuthorized;
            }
        }

        /// <summary>Logs out the user.</summary>
        /// <param name="credentialsDetails">The credentials details.</param>
        private void InternalLogoutUser(CredentialsDetails credentialsDetails)
        {
            lock (SyncLock)
            {
                // An empty session enqueues nothing, so repeated logouts signal listeners only
                // once.
                if (!string.IsNullOrEmpty(BaseObject.UserName))
                {
                    // Clears the live object's fields in place; copies queued earlier are separate
                    // objects and keep their values.
                    BaseObject.UserName = string.Empty;
                    BaseObject.Password = string.Empty;
                    BaseObject.Details = CredentialsDetails.None;
                    UnitAccess.Instance.SV2Credentials = BaseObject;

                    // Listeners get empty credentials carrying the logout flags passed in, such as
                    // Timeout or Removed, instead of the cleared Details.
                    EnqueueItem(new CredentialsExt { Details = credentialsDetails }, AuthenticationPriority.SignalAuthenticatedUserChanged);
                }
            }
        }

        /// <summary>Roles and permissions verifier used by the login window.</summary>
        private class LoginWindowRolesAndPermissionsVerifier : IRolesAndPermissionsVerifier
        {
            /// <summary>
            /// Looks up a domain account in the local user repository and returns its stored roles
            /// and permissions. The sets stay empty for a blank account, when no matching user is
            /// found, or after any exception.
            /// </summary>
            public (IEnumerable<string> Roles, IEnumerable<string> Permissions) GetUserRepoADRolesAndPermission(string account)
            {
                IEnumerable <string> roles = new HashSet<string>();
                IEnumerable<string> permissions = new HashSet<string>();

                if (!string.IsNullOrWhiteSpace(account))
                {
                    try
                    {
                        // As it is like a callback event we need to create a new connection.
                        using (var connection = UserDatabase.Container?.TryResolve<IDbConnectionFactory>()?.OpenDbConnection())
                        {
                            // All UserAuth rows are loaded and filtered in memory. Only
                            // domain-format names are kept, matched against the account in upper
                            // invariant case.
                            var existingUser = connection.Select<UserAuth>().Where(p => ADUtils.IsDomainUser(p.UserName)).FirstOrDefault(p => p.UserName.ToUpperInvariant() == account.ToUpperInvariant());

                            if (existingUser != null)
                            {
                                // Copying into HashSets collapses duplicate roles and permissions.
                                foreach (var permission in existingUser.Permissions)
                                {
                                    ((HashSet<string>)permissions).Add(permission);
                                }

                                foreach (var role in existingUser.Roles)
                                {
                                    ((HashSet<string>)roles).Add(role);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warn("Exception occured while getting roles.", e, nameof(GetUserRepoADRolesAndPermission));
                    }
                }

                return (roles, permissions);
            }

            /// <summary>
            /// Without a default admin, verification is still needed unless the User role was
            /// already found; for example, roles {"Admin"} give true. When a default admin exists,
            /// no further verification is needed.
            /// </summary>
            public bool IsVerificationStillNeeded(IEnumerable<string> rolesFound)
            {
                if (!UserDatabase.IsDefaultAdminPresent())
                {
                    return rolesFound == null || !rolesFound.Any(i => i == "User");
                }

                return false;
            }
        }
    }
}
