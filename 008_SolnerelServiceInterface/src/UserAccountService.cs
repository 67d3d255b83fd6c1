/*
 * Serves the user-account web API: listing accounts, reporting the caller's role flags, replacing
 * the default admin with a first real admin, syncing the whole account list, resetting passwords,
 * and reading or setting the auto-login user. The public handlers check the request and the
 * caller's roles, then go through the private AddUser, EditUser and DeleteUser helpers. Those
 * helpers read the caller's session, apply the admin-only and last-admin rules through
 * IsLastAdmin, write to the IUserAuthRepository or the UserAuth table, and write audit log lines
 * that name the caller through GetRequesterInfo. After a change, handlers call the shared
 * ServicesHelper.Instance to refresh the password cache, login screen and auto-login state, and
 * they increment its UserAccountMark counter. Every public handler catches all exceptions, logs a
 * warning with the request type and remote IP, and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AppAndDevice;
using NLog;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.Messaging;
using ServiceStack.OrmLite;
using Solnerel;
using Solnerel.WebServiceModel;
using Utilities.Device;
using Utilities.Internal.Shared;
using Solnerel.Types;

namespace Solnerel.ServiceInterface
{
    /// <summary>
    /// Responses from every handler in this service are compressed. Role checks rely on the nested
    /// RoleNames class and on the constants declared below.
    /// </summary>
    [CompressResponse]
    public class UserAccountService : Service
    {
        /// <summary>
        /// Each method that uses this factory opens its own connection in a using block, so no
        /// connection outlives a single call. The setter is internal, so only code in this assembly
        /// can assign the factory.
        /// </summary>
        public IDbConnectionFactory DbConnectionFactory { get; internal set; }

        /// <summary>
        /// Admin-only handler. It returns every stored account mapped to a User. The flags come
        /// from stored roles, not from the caller's session.
        /// </summary>
        [Authenticate]
        [RequiredRole(RoleNames.Admin)]
        public object Get(RetrieveUsers request)
        {
            try
            {
                var response = new RetrieveUsersResponse();
                using (var connection = DbConnectionFactory.OpenDbConnection())
                {
                    // Reads the whole UserAuth table, with no filter or paging, so the response
                    // holds one entry per stored account.
                    foreach (ServiceStack.Auth.UserAuth userAuth in connection.Select<ServiceStack.Auth.UserAuth>())
                    {
                        var user = new User
                        {
                            Name = userAuth.UserName,
                            IsAdmin = userAuth.Roles.Contains(RoleNames.Admin),
                            IsDefaultAdmin = userAuth.Roles.Contains(DefaultAdminRoleName)
                        };
                        response.Users.Add(user);
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                // Same failure pattern as every handler: the exception is logged with the request
                // type name and client IP, and the caller receives null rather than an error
                // object.
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }
       
        /// <summary>
        /// Needs only authentication. It reports what the current session may do, so the UI can
        /// decide which account features to show.
        /// </summary>
        [Authenticate]
        public object Get(RetrieveUserAccessRequest request)
        {
            try
            {
                var response = new RetrieveUserAccessResponse();
                AuthUserSession session = SessionAs<ServiceStack.AuthUserSession>();
                // IsAuthorized means the session holds the plain User role. A session holding only
                // the DefaultAdmin role therefore reports false here while IsDefaultAdmin is true.
                response.IsAuthorized = session.Roles.Contains(RoleNames.User);
                response.IsAdmin = session.Roles.Contains(RoleNames.Admin);
                response.IsDefaultAdmin = session.Roles.Contains(DefaultAdminRoleName);
                Log.Debug(string.Format("User {0} is authenticated = {1} with roles: {2}", 
                    session.UserName, session.IsAuthenticated, string.Join(",", session.Roles)));
                return response;
            }
            catch (Exception ex)
            {
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// These two values are passed to LogoutCurrentUserAndShowExplanationInMessage as the
        /// message-box title and description when an admin change logs out the current user.
        /// </summary>
        private const string LoggedOutByAdminMessageBoxTitle = "LoggedOutByAdminMessageBox_Title";
        private const string LoggedOutByAdminMessageBoxDescription = "LoggedOutByAdminMessageBox_Description";
        private const string DefaultAdminRoleName = "DefaultAdmin";
        /// <summary>
        /// Account names that UpdateUsersRequest refuses to create. The comparison lowercases both
        /// sides, so any casing of these names is rejected.
        /// </summary>
        private const string DefaultAdminUserName = "defaultAdmin";
        private const string SolvitraP2PAdminUserName = "mtxp2pAdmin";
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Inside this class, an unqualified RoleNames resolves to this nested class and not to
        /// ServiceStack.Configuration.RoleNames. DeleteUser is the one place that names the library
        /// class explicitly.
        /// </summary>
        private static class RoleNames
        {
            public const string Admin = "Admin";
            public const string User = "User";
            public const string DefaultAdmin = "DefaultAdmin";
        }

        /// <summary>
        /// Only a session with the DefaultAdmin role may call this. On success, the default admin
        /// account is removed and all sessions are cleared, so the caller must log in again as the
        /// new admin.
        /// </summary>
        [Authenticate]
        [RequiredRole(RoleNames.DefaultAdmin)]
        public object Put(CreateFirstAdminUserRequest request)
        {
            try
            {
                var session = SessionAs<ServiceStack.AuthUserSession>();
                // The audit line is written before any work, so the request is recorded even when
                // the creation later fails.
                Log.InfoRaw(string.Concat("[Audit] Creation of first actual admin '", request.UserName, "' was requested by ", GetRequesterInfo(), "."));
                var user = new User
                {
                    Name = request.UserName,
                    IsAdmin = true
                };
                var results = new List<Result>();
                var edited = false;

                // AddUser refuses an existing name, so "edited" below stays false when the name
                // already existed and nothing was added; the AggregateResult still reports that
                // refusal.
                var addResult = AddUser(user, request.Password);
                // Only this single result goes into the AggregateResult. The password cache, login
                // screen and cleanup steps below log their failures but never add to the returned
                // result.
                results.Add(addResult);
                // Success needs both the AddUser result and the account existing afterwards.
                edited = addResult.IsSuccess && TryResolve<IUserAuthRepository>().GetUserAuthByUserName(request.UserName) != null;

                // Update the users password cache.
                var userEdition = new UserEdition
                                    {
                                        User = user,
                                        OverwritePassword = true,
                                        Password = request.Password
                                    };
                try
                {
                    bool _;
                    // The cache is updated even when the account was not added. The out flag is
                    // discarded, so this path never triggers the logout-with-message used by the
                    // other handlers.
                    ServicesHelper.Instance.UpdateUsersPasswordCache(new List<UserEdition>(new[] {userEdition}), true, out _);
                }
                catch (Exception ex)
                {
                    Log.Error("Update users password cache failed", ex);
                }

                if (edited)
                {
                    //If the entered user name is a domain user,give the windows login screen auto login rights.
                    if (ADUtils.IsDomainUser(request?.UserName))
                    {
                        ServicesHelper.Instance.UpdateLoginScreen();
                    }

                    using (var connection = DbConnectionFactory.OpenDbConnection())
                    {
                        // Deletion is by exact user name. The follow-up select confirms that no
                        // row with that name is left before IsDefaultAdminPresent is cleared.
                        connection.Delete<ServiceStack.Auth.UserAuth>(u => u.UserName == DefaultAdminUserName);

                        var defaultAdmins = connection.Select<ServiceStack.Auth.UserAuth>(u => u.UserName == DefaultAdminUserName);
                        if (defaultAdmins?.Count == 0)
                        {
                            Log.InfoRaw("[Audit] Default admin account was deleted following first real admin creation.");
                            ServicesHelper.Instance.IsDefaultAdminPresent = false;
                        }
                    }

                    // Runs after the default admin is gone. It invalidates the caller's session
                    // and every cached session, so no one keeps a session that still holds the
                    // DefaultAdmin role.
                    ClearSessions();
                    ServicesHelper.Instance.UserAccountMark++;
                }

                return new AggregateResult(results);
            }
            catch (Exception ex)
            {
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Treats request.Users as the complete desired account list. Stored accounts missing from
        /// it are deleted. Listed accounts are edited when they exist and added when they don't.
        /// Each step's Result goes into one AggregateResult.
        /// </summary>
        [Authenticate]
        [RequiredRole(RoleNames.Admin)]
        public object Put(UpdateUsersRequest request)
        {
            try
            {
                var response = new UpdateUsersResponse();
                var results = new List<Result>();
                var removedUsers = new List<string>();

                List<UserEdition> usersToSet = request.Users;
                // The request must mark at least one entry as admin. An empty list fails this
                // check and returns ERR_NotSupported before anything is deleted. A null list
                // throws here, and the outer catch returns null.
                if (!usersToSet.Any(x => x.User.IsAdmin))
                {
                    response.Result = new AggregateResult(ResultValue.ERR_NotSupported,
                        "PUT_SetUsersRequest",
                        "At least one user need to be an Admin.");
                    return response;
                }

                // false if all the users that are edited are domain users.The login screen doesn't change in this case.
                var updateLoginScreen = false;
                using (var connection = DbConnectionFactory.OpenDbConnection())
                {
                    foreach (ServiceStack.Auth.UserAuth userAuth in connection.Select<ServiceStack.Auth.UserAuth>())
                    {
                        // Names are matched case-insensitively. For example, a stored "Operator"
                        // is kept when the request lists "operator", but a stored account absent
                        // from the list is passed to DeleteUser.
                        if (!usersToSet.Exists(u => string.Equals(u.User.Name, userAuth.UserName, StringComparison.OrdinalIgnoreCase)))
                        {
                            Result result = DeleteUser(userAuth);

                            if (result.IsSuccess)
                            {
                                // A deleted account changes who can log in, so the login screen is
                                // flagged for refresh. Deletions refused by DeleteUser, such as
                                // the last admin, leave the flag unchanged.
                                updateLoginScreen = true;
                                removedUsers.Add(userAuth.UserName);
                            }
                            results.Add(result);
                        }
                    }
                }

                IUserAuthRepository userAuthRepository = TryResolve<IUserAuthRepository>();
                // Entries that end as admins are processed first, so a demotion below is checked
                // against the admins this list adds or keeps.
                foreach (UserEdition userEdition in usersToSet.OrderBy(x => !x.User.IsAdmin))
                {
                    User user = userEdition.User;
                    // Lowercased only for the reserved-name comparison below. The repository
                    // lookup and AddUser still use the name as sent.
                    string userName = user.Name?.ToLowerInvariant();

                    // Edit or create user
                    if (userAuthRepository.GetUserAuthByUserName(user.Name) != null)
                    {
                        results.Add(EditUser(user, userEdition.Password, userEdition.OverwritePassword));
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(user?.Name))
                        {
                            results.Add(new Result(ResultValue.ERR_InputValue, "AddUser", "User name is null"));
                        }
                        else if (userName == DefaultAdminUserName.ToLowerInvariant() || userName == SolvitraP2PAdminUserName.ToLowerInvariant())
                        {
                            results.Add(new Result(ResultValue.ERR_InvalidOption, "AddUser", user.Name + " User name is reserved"));
                        }
                        else
                        {
                            updateLoginScreen = true;
                            results.Add(AddUser(userEdition.User, userEdition.Password));
                        }
                    }
                }

                // If an automatic login user was deleted, reset it.
                try
                {
                    var autoLoginUserName = ServicesHelper.Instance.GetAutoLoginUserName();
                    // List.Contains uses exact, case-sensitive string equality. The auto-login
                    // name is cleared only when it matches a deleted stored name character for
                    // character.
                    if (!string.IsNullOrWhiteSpace(autoLoginUserName) && removedUsers.Contains(autoLoginUserName))
                    {
                        ServicesHelper.Instance.SetAutoLoginUserName(null);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex);
                }

                // Update the users password cache.
                var currentUserLoggedOut = false;
                try
                {
                    // Given the full edited list. The out flag reports whether the current user
                    // must be logged out, and it stays false if this call throws.
                    ServicesHelper.Instance.UpdateUsersPasswordCache(usersToSet, true, out currentUserLoggedOut);
                }
                catch (Exception ex)
                {
                    Log.Error("Update users password cache failed", ex);
                }

                try
                {
                    // Runs only when the cache update did not already request a logout, so the
                    // current user is logged out at most once.
                    if(!currentUserLoggedOut)
                    {
                        //If UpdateUsersPasswordCache didn't logged out this user,check if his profile was deleted.
                        ServicesHelper.Instance.CheckIfUserWasDeleted(removedUsers, out currentUserLoggedOut);
                    }

                    if (currentUserLoggedOut)
                    {
                        //LoginScreen update is done on reconnection by the UI.
                        ServicesHelper.Instance.LogoutCurrentUserAndShowExplanationInMessage(LoggedOutByAdminMessageBoxTitle, LoggedOutByAdminMessageBoxDescription);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed in Check if user needs to be logged out", ex);
                }

                // Incremented even when every step in the list failed, because the deletions above
                // may still have changed the accounts.
                ServicesHelper.Instance.UserAccountMark++;
                if(updateLoginScreen)
                {
                    ServicesHelper.Instance.UpdateLoginScreen();
                }
                response.Result = new AggregateResult(results);
                try
                {
                    // Reuses the RetrieveUsers handler to return the list after the changes. If
                    // that handler fails it returns null, the pattern match fails, and
                    // response.Users keeps whatever the response already held.
                    if (Get(new RetrieveUsers()) is RetrieveUsersResponse r)
                        response.Users = r.Users;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to get an updated list of users", ex);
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
        /// Rejects, in this order: domain accounts, callers whose session holds DefaultAdmin,
        /// callers who are neither the named user nor an admin, invalid passwords, unknown users,
        /// non-admins targeting an admin, and the default admin account. Then it stores the new
        /// password.
        /// </summary>
        [Authenticate]
        [RequiredRole(RoleNames.Admin)]
        public object Post(UpdateUserPasswordRequest request)
        {
            try
            {
                //Domain user password is not handled by the server, the UI prevents from doing 
                //this also, since a UI that doesn't use this check can update it anyway, we must 
                //also forbid it here.
                if (ADUtils.IsDomainUser(request?.UserName))
                {
                    return new Result(ResultValue.ERR_NotSupported,
                        "Post_UpdateUserPasswordRequest",
                        "Cannot change the password of domain users.");
                }

                var session = SessionAs<ServiceStack.AuthUserSession>();
                // A session holding DefaultAdmin is refused even when it also holds Admin. This
                // check runs before the same-user-or-admin check.
                if (session.Roles.Contains(RoleNames.DefaultAdmin))
                {
                    return new Result(ResultValue.ERR_NotSupported,
                        "Post_UpdateUserPasswordRequest",
                        "Default admin cannot change users' password.");
                }

                if(string.Equals(session.UserName, request.UserName, StringComparison.OrdinalIgnoreCase) || 
                    session.Roles.Contains(RoleNames.Admin))
                {
                    // Checked before the account lookup, so an invalid password for an unknown
                    // user reports the password problem, not ERR_NotFound.
                    var validity = Sv2CredentialValidation.ValidatePassword(request.UserName, request.Password);
                    if (validity != CredentialValidity.Valid)
                    {
                        return new Result(ResultValue.ERR_NotSupported,
                            "Post_UpdateUserPasswordRequest",
                            "Password is not valid. " + validity);
                    }

                    var authRepository = TryResolve<IUserAuthRepository>();
                    ServiceStack.Auth.IUserAuth userAuth = authRepository.GetUserAuthByUserName(request.UserName);
                    if (userAuth != null)
                    {
                        //only admins can edit other admins
                        //the current conditions only occurs when the name entered as param is not the same as the session's name
                        if (!string.Equals(session.UserName, request.UserName, StringComparison.OrdinalIgnoreCase) &&
                            userAuth.Roles.Contains(RoleNames.Admin) && !session.Roles.Contains(RoleNames.Admin))
                        {
                            return new Result(ResultValue.ERR_NotSupported,
                                "Post_UpdateUserPasswordRequest",
                                "Non admin user tried to overwrite the password of an admin.");
                        }

                        if (userAuth.Roles.Contains(DefaultAdminRoleName))
                        {
                            return new Result(ResultValue.ERR_NotSupported,
                                "Post_UpdateUserPasswordRequest",
                                "Cannot change the password of the default Admin.");
                        }

                        // A second read of the same account is passed as the new values, together
                        // with the new password, so the call keeps the stored fields and sets the
                        // password.
                        var authToCopy = authRepository.GetUserAuthByUserName(request.UserName);
                        if (authToCopy != null)
                        {
                            Log.InfoRaw(string.Concat("[Audit] Password of user '", authToCopy.UserName, "' was reset by ", GetRequesterInfo(), "."));
                            authRepository.UpdateUserAuth(userAuth, authToCopy, request.Password);

                            //Check if logged out.
                            UserEdition userEdition;
                            try
                            {
                                userEdition = new UserEdition
                                {
                                    User = new User { Name = request.UserName },
                                    OverwritePassword = true,
                                    Password = request.Password
                                };
                                bool currentUserLoggedOut;
                                // The second argument is false here, unlike the other two callers,
                                // which pass true. If the caller's own password was changed and
                                // the cache reports a logout, the session is ended with the
                                // explanation message.
                                ServicesHelper.Instance.UpdateUsersPasswordCache(new List<UserEdition>(new[] { userEdition }), false, out currentUserLoggedOut);
                                if (currentUserLoggedOut)
                                {
                                    ServicesHelper.Instance.LogoutCurrentUserAndShowExplanationInMessage(LoggedOutByAdminMessageBoxTitle, LoggedOutByAdminMessageBoxDescription);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Failed in check if user needs to be logged out", ex);
                            }

                            // Incremented only when the password was written, not on any of the
                            // refusals above.
                            ServicesHelper.Instance.UserAccountMark++;
                        }
                    }
                    else
                    {
                        return new Result(ResultValue.ERR_NotFound,
                            "Post_UpdateUserPasswordRequest",
                            "User " + request.UserName + " not found.");
                    }
                }
                else
                {
                    return new Result(ResultValue.ERR_ResourceAccess,
                        "Post_UpdateUserPasswordRequest",
                        "User cannot change the password.");
                }
                return new Result(ResultValue.OK, "Post_UpdateUserPasswordRequest");
            }
            catch (Exception ex)
            {
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }

        // Auto Login

        [Authenticate]
        [RequiredRole(RoleNames.Admin)]
        public object Put(UpdateAutomaticLoginUserRequest request)
        {
            try
            {
                // Domain accounts are refused auto-login before ServicesHelper is touched, and the
                // refusal is written to the audit log.
                if (ADUtils.IsDomainUser(request?.UserName))
                {
                    Log.WarnRaw($"[Audit] Auto login for user '{request?.UserName}' was refused to {GetRequesterInfo()} becaused it is not allowed for domain users.");
                    return new Result(ResultValue.ERR_NotSupported,
                            "Put_UpdateAutomaticLoginUserRequest",
                            "Auto login not allowed for domain users.");
                }

                // The response carries both the Result of the set call and the name read back
                // afterward. If setting failed, UserName shows the auto-login user still in
                // effect.
                var _response = new UpdateAutomaticLoginUserResponse
                {
                    Result = ServicesHelper.Instance.SetAutoLoginUserName(request.UserName),
                    UserName = ServicesHelper.Instance.GetAutoLoginUserName()
                };
                ServicesHelper.Instance.UserAccountMark++;
                return _response;
            }
            catch (Exception ex)
            {
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }

        /// <summary>
        /// Admin-only read of the auto-login user name as ServicesHelper reports it. No account
        /// lookup is made.
        /// </summary>
        [Authenticate]
        [RequiredRole(RoleNames.Admin)]
        public object Get(RetrieveAutomaticLoginUserRequest request)
        {
            try
            {
                return new RetrieveAutomaticLoginUserResponse
                {
                    UserName = ServicesHelper.Instance.GetAutoLoginUserName()
                };
            }
            catch (Exception ex)
            {
                Log.Warn("[WebCallFailure] An unexpected exception occured during a " + request.GetType().Name + " from " + Request.RemoteIp, ex);
                return null;
            }
        }
        //--- Utility Functions ---------------------------

        private Result AddUser(User user, string password)
        {
            // The caller's session decides the roles. Only a session holding Admin or DefaultAdmin
            // may create accounts, and AddUser is reached only from handlers that already require
            // one of those roles.
            var session = SessionAs<AuthUserSession>();
            IUserAuthRepository authRepository = TryResolve<IUserAuthRepository>();
            IUserAuth userAuth = authRepository.GetUserAuthByUserName(user.Name);
            string userCreator = GetRequesterInfo();
            string email = null;

            // Check if new user is a domain user
            if (ADUtils.IsDomainUser(user.Name))
            {
                password = ".";
                email = user.Name; //this is for domain users that log with a UPN
            }

            // Check if new user has made for replacing an existing user or complying with UPN form of domain login
            if (userAuth==null)
            {
                var newUser = new UserAuth { UserName = user.Name };
                newUser.Email = email;
                newUser.Roles = new List<string>();
                if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains(DefaultAdminRoleName))
                { 
                    // Every created account gets the User role. An admin also gets the Admin role
                    // and the "CanUpdate" permission, which EditUser adds and removes together
                    // with the role.
                    newUser.Roles.Add(RoleNames.User);
                    if (user.IsAdmin)
                    {
                        newUser.Roles.Add(RoleNames.Admin);
                        newUser.Permissions.Add("CanUpdate");
                    }
                }
                else
                {
                    Log.ErrorRaw($"[Audit] Creation of user '{user.Name}' was refused to {userCreator} because the operation requires the caller to possess administrative rights.");
                    return new Result(ResultValue.ERR_ResourceAccess, "AddUser", "Non-admin user attempted to add admin user.");
                }

                try
                {
                    var rolesBuilder = new StringBuilder("The roles of the user are : ");
                    rolesBuilder.Append(string.Join(", ", newUser.Roles));
                    // A null return from CreateUserAuth is treated as a failed creation. The role
                    // list is logged only after success.
                    if (authRepository.CreateUserAuth(newUser, password) == null)
                    {
                        Log.ErrorRaw("[Audit] User '" + user.Name + "' creation requested by " + userCreator + " failed");
                        return new Result(ResultValue.ERR_ResourceAccess, "AddUser", "User couldn't be created.");
                    }
                    else
                    {
                        Log.InfoRaw("[Audit] User '" + user.Name + "' was successfully created by " + userCreator + ". " + rolesBuilder.ToString());
                        ++ServicesHelper.Instance.UserAccountMark;
                    }
                }
                catch (ArgumentNullException ex)
                {
                    Log.Error("Failed to adding user: User name or password is null", ex);
                    Log.ErrorRaw(string.Format("[Audit] User '{0}' creation requested by {1} failed: User name or password is null{2}{3}", user.Name, userCreator, Environment.NewLine, ex));
                    return new Result(ResultValue.ERR_InputValue, "AddUser", "User name or password is null");
                }
                catch (ArgumentException ex)
                {
                    Log.Error("Failed to add user", ex);
                    Log.Error("[Audit] User '" + user.Name + "' creation requested by " + userCreator + " failed", ex);
                    return new Result(ResultValue.ERR_NotFound, "AddUser", user.Name + ": " + ex);
                }
            }
            else
            {
                // The same text is used for the audit log and for the returned Result message.
                var rejectTheReplacementReason = "Creation of user '" + user.Name + "' was refused to " + userCreator + " because an entry with this name already exists in the user list.";
                Log.ErrorRaw("[Audit] " + rejectTheReplacementReason);
                return new Result(ResultValue.ERR_ResourceAccess, "AddUser", rejectTheReplacementReason);
            }
            return new Result(ResultValue.OK, "AddUser");
        }

        /// <summary>
        /// Deletes one stored account. Admin accounts need an Admin caller and must not be the last
        /// admin. Non-admin accounts are deleted with no further check.
        /// </summary>
        private Result DeleteUser(ServiceStack.Auth.UserAuth userToDelete)
        {
            string userEditorIdentity = GetRequesterInfo();
            if (userToDelete == null)
            {
                Log.ErrorRaw($"[Audit] DeleteUser of user requested by {userEditorIdentity} failed because no user account to delete was provided");
                return new Result(ResultValue.ERR_InputValue, "DeleteUser", "UserAuth to delete is null.");
            }

            var session = SessionAs<AuthUserSession>();
            if (userToDelete.Roles.Contains(RoleNames.Admin))
            {
                // Uses ServiceStack's own RoleNames.Admin constant. Its value is the same "Admin"
                // string as the nested constant.
                if (session.Roles.Contains(ServiceStack.Configuration.RoleNames.Admin))
                {
                    // IsLastAdmin counts admins fresh from the table. In a sync, earlier deletions
                    // in the same request are already committed, so this count reflects them.
                    if (IsLastAdmin(userToDelete.UserName))
                    {
                        Log.ErrorRaw($"[Audit] DeleteUser of user '{userToDelete.UserName}' was refused to {userEditorIdentity} because deletion of the last admin is forbidden.");
                        return new Result(ResultValue.ERR_NotSupported, "DeleteUser", "Try to delete the last admin.");
                    }
                }
                else
                {
                    Log.ErrorRaw($"[Audit] DeleteUser of user '{userToDelete.UserName}' was refused to '{userEditorIdentity} because the operation requires the caller to possess administrative rights.");
                    return new Result(ResultValue.ERR_NotSupported, "DeleteUser", "Non admin user try to remove admin user.");
                }
            }

            using (var connection = DbConnectionFactory.OpenDbConnection())
            {
                connection.Delete<ServiceStack.Auth.UserAuth>(userToDelete);
            }

            Log.InfoRaw($"[Audit] Deletion of user '{userToDelete.UserName}' was performed as requested by {userEditorIdentity}.");
            ServicesHelper.Instance.UserAccountMark++;
            return new Result(ResultValue.OK, "DeleteUser");
        }

        /// <summary>
        /// Compares the stored Admin role with the requested user.IsAdmin and adds or removes the
        /// role when they differ. When overwritePassword is set it saves roles and password
        /// together. With no change it returns ResultValue.Undefined.
        /// </summary>
        private Result EditUser(User user, string password, bool overwritePassword)
        {
            IUserAuthRepository authRepository = TryResolve<IUserAuthRepository>();
            AuthUserSession session = SessionAs<AuthUserSession>();
            IUserAuth userAuth = authRepository.GetUserAuthByUserName(user.Name);
            string userEditorIdentity = GetRequesterInfo();

            if (userAuth != null)
            {
                // tempAuth refers to the same object as userAuth, not a copy. Role edits made on
                // it are therefore also in the first argument passed to UpdateUserAuth.
                var tempAuth = userAuth;
                bool editRoleList = false;
                //the edited user has the Admin role in the saved information, but now not 
                //in the copy (user being edited with Admin role unchecked) 
                if (tempAuth.Roles.Contains(RoleNames.Admin) )
                {
                    //Therefore, there might be a removal of the admin role required.
                    if (!user.IsAdmin)
                    {
                        //if we are user.Roles.Contains(RoleNames.Admin) = true then we already have completed the 
                        //task to see if all admins are ok to edit other admins.
                        if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains(DefaultAdminRoleName))
                        {
                            // Demotion is refused when this account is the only Admin left. With
                            // two admins, adminCount is 2, so IsLastAdmin returns false and the
                            // role can be removed.
                            if (IsLastAdmin(tempAuth.UserName))
                            {
                                Log.ErrorRaw($"[Audit] EditUser of user '{tempAuth.UserName}' was refused to {userEditorIdentity} because removing the admin role of the last admin is forbidden.");
                                return new Result(ResultValue.ERR_NotSupported, "EditUser", "Try to remove the admin role of the last admin.");
                            }
                            tempAuth.Roles.Remove(RoleNames.Admin);
                            tempAuth.Permissions.Remove("CanUpdate");
                            Log.InfoRaw("[Audit] Admin role was removed from user '" + tempAuth.UserName + "' by " + userEditorIdentity);
                            editRoleList = true;
                        }
                        else
                        {
                            Log.ErrorRaw($"[Audit] EditUser of user '{tempAuth.UserName}' was refused to {userEditorIdentity} because the operation requires the caller to possess administrative rights.");
                            return new Result(ResultValue.ERR_NotSupported, "EditUser", "Non admin user tried to remove the admin role.");
                        }
                    }
                }
                else
                {
                    //opposite case from first branch: the edited user has not the admin role in the saved information
                    //but the Admin role is checked.
                    if (user.IsAdmin)
                    {
                        if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains(DefaultAdminRoleName))
                        {
                            tempAuth.Roles.Add(RoleNames.Admin);
                            tempAuth.Permissions.Add("CanUpdate");
                            Log.InfoRaw("[Audit] Admin role was added to user '" + tempAuth.UserName + "' by " + userEditorIdentity);
                            editRoleList = true;
                        }
                        else
                        {
                            Log.ErrorRaw($"[Audit] EditUser of user '{tempAuth.UserName}' was refused to {userEditorIdentity} because the operation requires the caller to possess administrative rights.");
                            return new Result(ResultValue.ERR_NotSupported, "EditUser", "Non admin user tried to add the admin role.");
                        }
                    }
                }

                if (overwritePassword)
                {
                    // user.IsAdmin is the requested state, so a non-admin caller is refused when
                    // the edited account will be an admin after this call, even if it was not one
                    // before.
                    if (!session.Roles.Contains(RoleNames.Admin) && user.IsAdmin)
                    {
                        Log.ErrorRaw($"[Audit] EditUser of user '{tempAuth.UserName}' was refused to {userEditorIdentity} because the operation requires the caller to possess administrative rights.");
                        return new Result(ResultValue.ERR_ResourceAccess, "EditUser", "Non admin user try to change the password of an admin user.");
                    }

                    // Writes the role changes and the password in one call, then returns. The
                    // roles-only SaveUserAuth path below is skipped in this case.
                    authRepository.UpdateUserAuth(userAuth, tempAuth, password);
                    Log.InfoRaw("[Audit] Password edition of user '" + tempAuth.UserName + "' was performed on behalf of " + userEditorIdentity + ".");
                    ServicesHelper.Instance.UserAccountMark++;
                    return new Result(ResultValue.OK, "EditUser");
                }

                // Edit fields
                if (editRoleList)
                {
                    // Reached only when the admin role changed and no password overwrite was
                    // requested.
                    authRepository.SaveUserAuth(tempAuth);
                    Log.InfoRaw("[Audit] Roles edition of user '" + tempAuth.UserName + "' was performed on behalf of " + userEditorIdentity + ".");
                    ServicesHelper.Instance.UserAccountMark++;
                    return new Result(ResultValue.OK, "EditUser");
                }
            }
            else
            {
                //UX and API-friendly result
                Log.ErrorRaw("[Audit] EditUser of user '" + user.Name + "' was refused to " + userEditorIdentity + " because the user account doesn't exist.");
                return new Result(ResultValue.ERR_NotFound, "EditUser", "User '" + user.Name + "' not found.");
            }
            // Reached when the account exists but there was neither a role change nor a password
            // overwrite. Undefined signals that nothing was written.
            return new Result(ResultValue.Undefined, "EditUser");
        }

        /// <summary>
        /// Returns true only when the given name holds Admin and no other account does. The name is
        /// matched case-insensitively, and accounts holding only DefaultAdmin are not counted.
        /// </summary>
        private bool IsLastAdmin(string username)
        {
            bool hasRole = false;
            int adminCount = 0;
            using (var connection = DbConnectionFactory.OpenDbConnection())
            {
                foreach(ServiceStack.Auth.UserAuth userAuth in connection.Select<ServiceStack.Auth.UserAuth>())
                {
                    //the default Admin does not count has an admin.
                    if (userAuth.Roles.Contains(RoleNames.Admin))
                    {
                        ++adminCount;
                        if (string.Equals(userAuth.UserName,
                            username,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            hasRole = true;
                        }
                    }
                }
            }
            // Example: admins "a" and "b" with username "a" gives hasRole true and adminCount 2,
            // so the result is false. Only "a" as admin gives true. A username that is not an
            // admin gives false whatever the count.
            return hasRole&&adminCount<2;
        }

        /// <summary>
        /// Builds the caller label used in audit lines, such as "'unknown user' from unknown host"
        /// when neither a session name nor a remote IP is available.
        /// </summary>
        private string GetRequesterInfo()
        {
            var session = SessionAs<AuthUserSession>();
            return "'" + (string.IsNullOrEmpty(session?.UserName) ? "unknown user" : session?.UserName) + "'" +
                " from " + (string.IsNullOrEmpty(Request?.RemoteIp) ? "unknown host" : Request?.RemoteIp);
        }

        private void ClearSessions()
        {
            Request.RemoveSession();
            // The "*" key pattern matches every cached session key, so all users' sessions are
            // dropped, not only the caller's, which was already removed from the request above.
            Cache.RemoveByPattern(SessionFeature.GetSessionKey("*"));
        }
    }
}
