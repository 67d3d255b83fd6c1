/*
 * Exposes user-account management as ServiceStack request handlers: listing users, reporting the
 * caller's own roles, creating the first real admin, replacing the whole user list, changing a
 * password and managing the automatic-login user. The bulk handlers route each entry through the
 * private AddUser, EditUser and DeleteUser helpers. These check roles against the caller's
 * session, write to the auth repository or database, and emit paired audit and user log lines.
 * After changes, handlers refresh shared state held by ServicesHelper.Instance: the password
 * cache, the domain list, the auto-login name and the UserAccountMark counter. Most public
 * handlers catch any exception, log it with the caller's IP and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using NLog;
using ServiceStack;
using ServiceStack.Auth;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.OrmLite;
using AppAndDevice;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using Utilities.Device;
using Utilities.Device.Core;
using Utilities.Internal.Shared;

namespace Solnerel.ServiceInterface
{
	public class UserAccountService : Service
	{
		/// <summary>
		/// Shared by all instances. Audit entries go through the Raw variants with the auditLog
		/// text, and user entries go through the plain variants with the log text;
		/// StringHelper.FormatTextWithUsername produces both texts.
		/// </summary>
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>
		/// Every database path here, including IsLastAdmin and DeleteUser, opens a fresh connection
		/// from this factory, so it has to be assigned before any handler runs.
		/// </summary>
		public IDbConnectionFactory DbConnectionFactory { get; internal set; }

		/// <summary>
		/// Reads the whole UserAuth table and maps each row to a User whose flags come only from
		/// role strings, so only names and flags are returned. Put(UpdateUsersRequest) reuses this
		/// handler to return the list after its changes.
		/// </summary>
		[Authenticate, RequiredRole("Admin")]
		public object Get(RetrieveUsers request)
		{
			try
			{
				RetrieveUsersResponse response = new();
				using IDbConnection db = DbConnectionFactory.OpenDbConnection();
				foreach (UserAuth user in db.Select<UserAuth>())
				{
					response.Users.Add(new User
					{
						Name = user.UserName,
						IsAdmin = user.Roles.Contains("Admin"),
						IsDefaultAdmin = user.Roles.Contains("DefaultAdmin")
					});
				}
				return response;
			}
			catch (Exception exc)
			{
				// On any failure the caller gets null instead of a partial list;
				// Put(UpdateUsersRequest) relies on its failed 'as' cast to leave its Users unset
				// in that case.
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", exc);
				return null;
			}
		}

		/// <summary>
		/// Answers from the caller's session alone, without a database read. IsAuthorized reflects
		/// the "User" role, which AddUser grants to every account it creates.
		/// </summary>
		[Authenticate]
		public object Get(RetrieveUserAccessRequest request)
		{
			try
			{
				RetrieveUserAccessResponse response = new();
				AuthUserSession session = this.SessionAs<AuthUserSession>();
				response.ExactUserName = session.UserName;
				response.IsAuthorized = session.Roles.Contains("User");
				response.IsAdmin = session.Roles.Contains(RoleNames.Admin);
				response.IsDefaultAdmin = session.Roles.Contains("DefaultAdmin");
				Log.Debug($"User {session.UserName} is authenticated = {session.IsAuthenticated} with roles: {string.Join(",", session.Roles)}");
				return response;
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// Only a session holding the DefaultAdmin role may call this. The steps are: add the
		/// requested account as an admin, confirm it in the repository, and push its password to
		/// the cache. Only if the account really exists does it then delete the defaultAdmin rows,
		/// clear cached sessions and bump UserAccountMark.
		/// </summary>
		[Authenticate, RequiredRole("DefaultAdmin")]
		public object Put(CreateFirstAdminUserRequest request)
		{
			try
			{
				_ = this.SessionAs<AuthUserSession>();
				(string auditLog, string log) = StringHelper.FormatTextWithUsername("Creation of first actual admin '", request.UserName, "' was requested by '",
															GetRequesterInfo(), "'.");
				Log.InfoRaw("[Audit] " + auditLog);
				Log.Info("[User] " + log);
				User newUser = new()
				{
					Name = request.UserName,
					IsAdmin = true,
				};
				List<Result> results = new();
				// AddUser refuses a name that already exists, and for domain names it forces the
				// "." password and uses the name as email.
				results.Add(AddUser(newUser, request.Password));
				// The add result is not trusted on its own: it and the repository lookup decide
				// whether the default admin may be removed, so a failed add keeps the default admin
				// in place.
				bool firstAdminCreated = results[0].IsSuccess && TryResolve<IUserAuthRepository>().GetUserAuthByUserName(request.UserName) != null;
				var users = new UserEdition
				{
					User = newUser,
					OverwritePassword = true,
					Password = request.Password
				};
				// The cache update runs whether or not the add succeeded. A failure there is only
				// logged, so it cannot stop the default admin removal below.
				try
				{
					ServicesHelper.Instance.UpdateUsersPasswordCache(new List<UserEdition> { users }, true, out _);
				}
				catch(Exception e)
				{
					Log.Error($"Update users password cache failed", e);
				}
				
				if (firstAdminCreated)
				{
					// Only domain accounts trigger a domain list refresh here.
					if (request?.UserName?.IsDomainUser() == true)
					{
						ServicesHelper.Instance.UpdateDomainList();
					}
					// Default admin account removed following first real admin creation
					using (IDbConnection db = DbConnectionFactory.OpenDbConnection())
					{
						// Deletes by name, then re-reads. The state flags change only when no
						// defaultAdmin row remains, so if the delete removed nothing,
						// IsDefaultAdminPresent stays true.
						db.Delete<UserAuth>(u => u.UserName == "defaultAdmin");
						if (db.Select<UserAuth>(u => u.UserName == "defaultAdmin").IsNullOrEmpty())
						{
							Log.InfoRaw("[Audit] Default admin account was deleted following first real admin creation.");
							ServicesHelper.Instance.IsDefaultAdminPresent = false;
							// Network mode is activated for every first admin except one named
							// with the reserved mtxp2pAdmin name.
							if (newUser.Name != "mtxp2pAdmin")
							{
								ServicesHelper.Instance.ActivateNetworkMode();
							}
						}
					}
					// Runs even if the defaultAdmin rows were not removed, as long as the new
					// admin exists.
					ClearSessions();
					++ServicesHelper.Instance.UserAccountMark;
				}

				// Only the add result is reported; the cache, deletion and session steps never
				// change it.
				return new AggregateResult(results);
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// Treats request.Users as the complete desired user list: entries are edited or added, and
		/// every stored account not named in the list is deleted.
		/// </summary>
		[Authenticate, RequiredRole("Admin")]
		public object Put(UpdateUsersRequest request)
		{
			try
			{
				UpdateUsersResponse response = new();
				List<Result> results = new();
				List<string> deletedUserList = new();
				List<UserEdition> userList = request.Users;
				// The check uses the requested flags only, and it returns before any change is
				// made, so a rejected request applies nothing.
				if (!userList.Any(x => x.User.IsAdmin))  // At least one user is supposed to be an Admin after the request
				{
					response.Result = new AggregateResult(ResultValue.INVALID_VALUE, "PUT_SetUsersRequest",
														"At least one user needs to be an Admin.");
					return response;
				}

				bool needToRefreshDomainList = false; //Process all users, then refresh names if needed

				IUserAuthRepository authRepo = TryResolve<IUserAuthRepository>();

				// Entries that end as admins are processed first, so a demotion below is checked
				// against the admins this list adds or keeps.
				foreach (UserEdition u in userList.OrderBy(x => !x.User.IsAdmin))
				{
					User user = u.User;
					var nameLowerInvariant = user?.Name?.ToLowerInvariant();

					// Existing accounts are only edited, so a reserved name that already exists in
					// the repository goes to EditUser instead of being rejected below.
					if (authRepo.GetUserAuthByUserName(user.Name) is { } userToEdit) // User exists in repo
					{
						results.Add(EditUser(user, u.Password, u.OverwritePassword));
					}

					else if(string.IsNullOrWhiteSpace(user?.Name))
					{
						results.Add(new Result(ResultValue.ERROR, "AddUser", "User name is null"));
					}

					//reject reserved names
					else if(nameLowerInvariant == "defaultAdmin".ToLowerInvariant() ||
							nameLowerInvariant == "mtxp2pAdmin".ToLowerInvariant())
					{
						results.Add(new Result(ResultValue.NOT_ALLOWED, "AddUser", user.Name + " User name is reserved"));
					}
					else
					{
						// Set before AddUser runs, so a failed add still triggers the domain list
						// refresh.
						needToRefreshDomainList = true;
						results.Add(AddUser(u.User, u.Password));
					}
				}

				using (IDbConnection db = DbConnectionFactory.OpenDbConnection())
				{
					// Runs after all adds and edits, so the last-admin checks in DeleteUser see
					// the admins this request created or kept.
					foreach (UserAuth userAuth in db.Select<UserAuth>()) // Users to delete
					{
						// Comparing target list to user list and delete missing users.
						if (!userList.Exists((u) => string.Equals(u.User.Name, userAuth.UserName, StringComparison.OrdinalIgnoreCase)))
						{
							Result deleteResult = DeleteUser(userAuth);
							// Refused deletions, such as the last admin, stay in the results but
							// are not counted as deleted for the auto-login and logout steps.
							if (deleteResult.IsSuccess)
							{
								needToRefreshDomainList = true;
								deletedUserList.Add(userAuth.UserName);
							}

							results.Add(deleteResult);
						}
					}
				}
				try
				{
					// If the auto-login account was removed, the setting is cleared so it no
					// longer names a missing user. The Contains match here is case-sensitive
					// against the stored names.
					string autoLoginUserName = ServicesHelper.Instance.GetAutoLoginUserName();
					if (!string.IsNullOrWhiteSpace(autoLoginUserName) && deletedUserList.Contains(autoLoginUserName))
					{
						ServicesHelper.Instance.SetAutoLoginUserName(null);
					}
				}
				catch (Exception e)
				{
					Log.Warn(e);
				}

				bool isCurrentUserDeleted = false;
				try
				{
					// Passes the full list with the flag set to true; the out value reports
					// whether the current user was removed. If the call throws, the fallback check
					// below can still detect the deletion.
					ServicesHelper.Instance.UpdateUsersPasswordCache(userList, true, out isCurrentUserDeleted);
				}
				catch (Exception e)
				{
					Log.Error($"Update users password cache failed", e);
				}

				try
				{
					// Fallback: compares the names actually deleted against the current user when
					// the cache step did not already report it.
					if (!isCurrentUserDeleted)
					{
						ServicesHelper.Instance.CheckIfUserWasDeleted(deletedUserList, out isCurrentUserDeleted);
					}

					if (isCurrentUserDeleted)
					{
						ServicesHelper.Instance.RemoteUserLogout();
					}
				}
				catch (Exception e)
				{
					Log.Error("Failed in Check if user needs to be logged out", e);
				}

				// Bumped once for the whole request, on top of the increments already done inside
				// AddUser, EditUser and DeleteUser.
				++ServicesHelper.Instance.UserAccountMark;
				if (needToRefreshDomainList)
				{
					ServicesHelper.Instance.UpdateDomainList();
				}
				response.Result = new AggregateResult(results);

				try
				{
					// Calls the list handler directly. It swallows its own errors and returns
					// null, which the 'as' cast turns into leaving Users untouched.
					RetrieveUsersResponse getUserResponse = Get(new RetrieveUsers()) as RetrieveUsersResponse;
					if (getUserResponse != null)
					{
						response.Users = getUserResponse.Users;
					}
				}
				catch(Exception e)
				{
					Log.Error($"Failed to get an updated list of users", e);
				}

				return response;
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// Refusal order: domain users, then any DefaultAdmin caller, then callers that are neither
		/// the target nor Admin, then invalid passwords, then missing accounts, then protected
		/// targets. Each refusal returns a Result instead of throwing.
		/// </summary>
		[Authenticate, RequiredRole("Admin")]
		public object Post(UpdateUserPasswordRequest request)
		{
			try
			{
				//Domain user password update is not allows (password is unused and will always stay ".")
				if(request?.UserName?.IsDomainUser() == true)
				{
					return new Result(ResultValue.INVALID_VALUE, "Post_UpdateUserPasswordRequest",
										$"Cannot change the password of domain users.");
				}


				var session = SessionAs<AuthUserSession>();
				if (session.Roles.Contains("DefaultAdmin"))
				{
					return new Result(ResultValue.INVALID_VALUE, "Post_UpdateUserPasswordRequest",
										"Default admin cannot change users' password.");
				}

				// The case-insensitive match lets a user change their own password whatever casing
				// of the name is sent.
				if (string.Equals(session.UserName, request.UserName, StringComparison.OrdinalIgnoreCase)
					|| session.Roles.Contains(RoleNames.Admin))
				{
					// Validation happens before any lookup, so a bad password is reported even for
					// an unknown user name.
					var credentialValidity = Sv2CredentialValidation.ValidatePassword(request.UserName, request.Password);
					if (credentialValidity != CredentialValidity.Ok)
					{
						return new Result(ResultValue.INVALID_VALUE, "Post_UpdateUserPasswordRequest",
										"Password is not valid. " + credentialValidity.ToString());
					}

					IUserAuthRepository authRepo = TryResolve<IUserAuthRepository>();
					IUserAuth userWithOldPassword = authRepo.GetUserAuthByUserName(request.UserName); // Get the user to update
					if (userWithOldPassword is { })
					{
						// Blocks a non-admin caller from resetting another account that holds
						// Admin; changes to one's own password skip this check.
						if (!string.Equals(session.UserName, request.UserName, StringComparison.OrdinalIgnoreCase)
							&& userWithOldPassword.Roles.Contains(RoleNames.Admin) && !session.Roles.Contains(RoleNames.Admin))
						{
							return new Result(ResultValue.INVALID_VALUE, "Post_UpdateUserPasswordRequest",
												"Non admin user tried to overwrite the password of an admin.");
						}
						if (userWithOldPassword.Roles.Contains("DefaultAdmin"))
						{
							return new Result(ResultValue.INVALID_VALUE, "Post_UpdateUserPasswordRequest",
												"Cannot change the password of the default Admin.");
						}
						// A second lookup of the same name supplies the object passed as the new
						// state to UpdateUserAuth, with the new password as the third argument.
						IUserAuth userWithNewPassword = authRepo.GetUserAuthByUserName(request.UserName);
						if (userWithNewPassword is { })
						{
							(string auditLog, string log) = StringHelper.FormatTextWithUsername("Password of user '", userWithNewPassword.UserName,
																"' was reset by '", GetRequesterInfo(), "'.");
							Log.InfoRaw("[Audit] " + auditLog);
							Log.Info("[User] " + log);
							authRepo.UpdateUserAuth(userWithOldPassword, userWithNewPassword, request.Password);

							try
							{
								var users = new UserEdition
								{
									User = new User { Name = request.UserName },
									OverwritePassword = true,
									Password = request.Password
								};
								// Here the flag is false, unlike in the list update, and only this
								// single account is passed.
								ServicesHelper.Instance.UpdateUsersPasswordCache(new List<UserEdition> { users }, false, out bool isCurrentUserDeleted);
								if (isCurrentUserDeleted)
								{
									ServicesHelper.Instance.RemoteUserLogout();
								}
							}
							catch (Exception e)
							{
								Log.Error("Failed in check if user needs to be logged out", e);
							}

							++ServicesHelper.Instance.UserAccountMark;
						}
					}
					else
					{
						return new Result(ResultValue.NOT_FOUND, "Post_UpdateUserPasswordRequest", "User " + request.UserName + " not found.");
					}
				}
				else
				{
					return new Result(ResultValue.INVALID_USER, "Post_UpdateUserPasswordRequest", "User cannot change the password.");
				}
				return new Result(ResultValue.SUCCESS, "Post_UpdateUserPasswordRequest");
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// A null or empty name skips the existence and domain checks and goes straight to
		/// SetAutoLoginUserName. A named user must exist and must not be a domain account.
		/// </summary>
		[Authenticate, RequiredRole("Admin")]
		public object Put(UpdateAutomaticLoginUserRequest request)
		{
			try
			{
				if (!string.IsNullOrEmpty(request?.UserName))
				{
					if (TryResolve<IUserAuthRepository>().GetUserAuthByUserName(request.UserName) == null)
					{
						return new Result(ResultValue.NOT_FOUND, "Put_UpdateAutomaticLoginUserRequest", "User " + request.UserName + " not found.");
					}

					if (request?.UserName?.IsDomainUser() == true)
					{
						(string auditLog, string log) = StringHelper.FormatTextWithUsername("Auto login for user '", request.UserName, "' was refused to '",
																									GetRequesterInfo(), "' because auto-login is not allowed for domain users.");
						Log.WarnRaw("[Audit] " + auditLog);
						Log.Warn("[User] " + log);
						return new Result(ResultValue.INVALID_VALUE, "Put_UpdateAutomaticLoginUserRequest",
											"Auto login not allowed for domain users.");
					}
				}
				// The mark is bumped before the setter runs, so it changes whatever Result
				// SetAutoLoginUserName returns.
				++ServicesHelper.Instance.UserAccountMark;
				// UserName is read back after setting, so the response shows the stored value
				// rather than the requested one.
				return new UpdateAutomaticLoginUserResponse
				{
					Result = ServicesHelper.Instance.SetAutoLoginUserName(request.UserName),
					UserName = ServicesHelper.Instance.GetAutoLoginUserName()
				};
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// Unlike the other handlers, these two have no try/catch, so exceptions from
		/// ServicesHelper reach the framework's own error handling.
		/// </summary>
		[Authenticate, RequiredRole("Admin")]
		public object Post(RemoteLoginRequest request) => new RemoteLoginResponse { Result = ServicesHelper.Instance.LoginAutomaticLoginUser() };

		[Authenticate, RequiredRole("Admin")]
		public object Delete(RemoteLoginRequest request) => new RemoteLoginResponse { Result = ServicesHelper.Instance.RemoteUserLogout() };

		[Authenticate, RequiredRole("Admin")]
		public object Get(RetrieveAutomaticLoginUserRequest request)
		{
			try
			{
				return new RetrieveAutomaticLoginUserResponse
				{
					UserName = ServicesHelper.Instance.GetAutoLoginUserName(),
				};
			}
			catch (Exception e)
			{
				Log.Warn($"[WebCallFailure] An unexpected exception occured during a {request.GetType().Name} from {Request.RemoteIp}", e);
				return null;
			}
		}

		/// <summary>
		/// Creates a repository account for a name that does not exist yet; an existing name is
		/// refused, never overwritten. Every created account gets the "User" role, and admins also
		/// get the Admin role and the CanUpdate permission. Only callers holding Admin or
		/// DefaultAdmin may create accounts.
		/// </summary>
		private Result AddUser(User user, string password)
		{
			AuthUserSession session = SessionAs<AuthUserSession>();
			IUserAuthRepository authRepo = TryResolve<IUserAuthRepository>();
			IUserAuth userToAdd = authRepo.GetUserAuthByUserName(user.Name);
			string requesterInfo = GetRequesterInfo();

			string email = null;

			// For domain accounts, the password argument from the request is ignored, and the
			// account name is also stored as the email.
			if (user.Name.IsDomainUser())
			{
				//make sure add user sends . password for domian users
				password = ".";
				email = user.Name;
			}

			if (userToAdd is null)
			{
				UserAuth u = new()
				{
					UserName = user.Name,
					Email = email
				};

				// Roles is replaced with a fresh list before any role is added.
				u.Roles = new List<string>();
				if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains("DefaultAdmin"))
				{
					u.Roles.Add("User");
					if (user.IsAdmin)
					{
						u.Roles.Add(RoleNames.Admin);
						u.Permissions.Add("CanUpdate");
					}
				}
				else
				{
					(string auditLog, string log) = StringHelper.FormatTextWithUsername("Creation of user '", user.Name, "' was refused to '",
																	requesterInfo, "' because the caller has no administrative rights.");
					Log.ErrorRaw("[Audit] " + auditLog);
					Log.Error("[User] " + log);
					return new Result(ResultValue.INVALID_USER, "AddUser", "Non-admin user attempted to add admin user.");
				}

				// The catch order matters: ArgumentNullException derives from ArgumentException,
				// so it must be listed first or C# rejects the later catch.
				try
				{
					StringBuilder roleInformation = new("The roles of the user are : ");
					roleInformation.Append(string.Join(", ", u.Roles));

					// A null return from CreateUserAuth is treated as a failure even though no
					// exception was thrown.
					if (authRepo.CreateUserAuth(u, password) is null)
					{
						(string auditLog, string log) = StringHelper.FormatTextWithUsername("User '", user.Name, "' creation requested by '", GetRequesterInfo(),
																					"' failed because no user account to create was provided.");
						Log.ErrorRaw("[Audit] " + auditLog);
						Log.Error("[User] " + log);
						return new Result(ResultValue.INVALID_USER, "AddUser", "User couldn't be created.");
					}
					(string auditLog2, string log2) = StringHelper.FormatTextWithUsername("User '", user.Name, "' was successfully created by '", GetRequesterInfo(),
																							"'. " + roleInformation.ToString());
					Log.InfoRaw("[Audit] " + auditLog2);
					Log.Info("[User] " + log2);
					++ServicesHelper.Instance.UserAccountMark;
				}
				catch (System.ArgumentNullException)
				{
					(string auditLog, string log) = StringHelper.FormatTextWithUsername("User '", user.Name, "' creation requested by '", requesterInfo,
																							"'  failed: User name or password is null");
					Log.ErrorRaw("[Audit] " + auditLog);
					Log.Error("[User]" + log);
					return new Result(ResultValue.ERROR, "AddUser", "User name or password is null");
				}
				catch (System.ArgumentException e)
				{
					(string auditLog, string log) = StringHelper.FormatTextWithUsername("User '", user.Name, "' creation requested by '", requesterInfo,
																							"' failed.");
					Log.ErrorRaw("[Audit] " + auditLog);
					Log.Error("[User] " + log, e);
					// An ArgumentException is reported as NOT_FOUND, with only the user name as
					// message.
					return new Result(ResultValue.NOT_FOUND, "AddUser", user.Name);
				}
			}
			else   // Username already exists in the repo
			{
				(string auditLog, string log) = StringHelper.FormatTextWithUsername("Creation of user '", user.Name, "' was refused to '",
																								requesterInfo, "' because an entry with this name already exists in the user list.");
				Log.ErrorRaw("[Audit] " + auditLog);
				Log.Error("[User] " + log);
				// The message returned here is the full audit text.
				return new Result(ResultValue.INVALID_USER, "AddUser", auditLog);
			}

			return new Result(ResultValue.SUCCESS, "AddUser");
		}

		/// <summary>
		/// Deletes one stored account. A null account is an error. An account holding "Admin" may
		/// only be removed by a caller holding the Admin role, and only while another admin
		/// remains. Non-admin accounts are deleted with no role check on the caller.
		/// </summary>
		private Result DeleteUser(UserAuth userToDelete)
		{
			string requesterInfo = GetRequesterInfo();

			if (userToDelete == null)
			{
				(string auditLog, string log) = StringHelper.FormatTextWithUsername("Deletion of user account requested by '", requesterInfo,
																						"' failed because no user account to delete was provided.");
				Log.ErrorRaw("[Audit] " + auditLog);
				Log.ErrorRaw("[User] " + log);
				return new Result(ResultValue.ERROR, "DeleteUser", "UserAuth to delete is null.");
			}
			AuthUserSession session = SessionAs<AuthUserSession>();
			if (userToDelete.Roles.Contains("Admin"))
			{
				if (session.Roles.Contains(RoleNames.Admin))
				{
					// IsLastAdmin reads the table again, so admins added earlier in the same
					// request count.
					if (IsLastAdmin(userToDelete.UserName))
					{
						(string auditLog, string log) = StringHelper.FormatTextWithUsername("Deletion of user account '", userToDelete.UserName, "' was refused to '",
																									requesterInfo, " because deletion of the last admin is forbidden.");
						Log.ErrorRaw("[Audit] " + auditLog);
						Log.Error("[User] " + log);
						return new Result(ResultValue.INVALID_VALUE, "DeleteUser", "Try to delete the last admin.");
					}
				}
				else
				{
					(string auditLog, string log) = StringHelper.FormatTextWithUsername("Deletion of user account '", userToDelete.UserName, "' was refused to '",
																								requesterInfo, "' because the the caller has no administrative rights.");
					Log.ErrorRaw("[Audit] " + auditLog);
					Log.Error("[User] " + log);
					return new Result(ResultValue.INVALID_VALUE, "DeleteUser", "Non admin user try to remove admin user.");
				}
			}

			using (IDbConnection db = DbConnectionFactory.OpenDbConnection())
			{
				db.Delete(userToDelete);
			}
			(string auditLog2, string log2) = StringHelper.FormatTextWithUsername("Deletion of user account '", userToDelete.UserName, "' was performed as requested by '",
																					requesterInfo, "'.");
			Log.InfoRaw("[Audit] " + auditLog2);
			Log.Info("[User] " + log2);
			// Counted only after an actual deletion; refused deletions return before this point.
			++ServicesHelper.Instance.UserAccountMark;
			return new Result(ResultValue.SUCCESS, "DeleteUser");
		}

		/// <summary>
		/// Applies a requested admin flag and an optional password to an existing account. The
		/// repository object is edited in place: u and userToEdit are the same reference, so
		/// UpdateUserAuth receives the changed roles as both old and new state. Returns UNKNOWN
		/// when nothing needs saving.
		/// </summary>
		private Result EditUser(User user, string password, bool overwritePassword)
		{
			IUserAuthRepository authRepo = TryResolve<IUserAuthRepository>();
			AuthUserSession session = SessionAs<AuthUserSession>();
			IUserAuth userToEdit = authRepo.GetUserAuthByUserName(user.Name);
			string requesterInfo = GetRequesterInfo();

			if (userToEdit != null)
			{
				IUserAuth u = userToEdit;
				bool rolesNeedToBeChanged = false;
				// Four cases: an admin staying admin changes nothing here; an admin losing the
				// flag needs Admin or DefaultAdmin and must not be the last admin. A non-admin
				// gaining the flag needs Admin or DefaultAdmin; a non-admin staying non-admin
				// changes nothing.
				if (u.Roles.Contains(RoleNames.Admin))
				{
					if (!user.IsAdmin)   // Admin can only be removed by another admin or defaultAdmin
					{
						if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains("DefaultAdmin"))
						{
							// Example: with two stored admins and this one demoted, count is 2, so
							// the demotion proceeds; with this as the only stored admin it is
							// refused.
							if (IsLastAdmin(u.UserName))
							{
								(string lastAdminAuditLog, string lastAdminLog) = StringHelper.FormatTextWithUsername("Edition of user account '", u.UserName, "' was refused to '",
																											requesterInfo, "' because removing the admin role of the last admin is forbidden.");
								Log.ErrorRaw("[Audit] " + lastAdminAuditLog);
								Log.Error("[User] " + lastAdminLog);
								return new Result(ResultValue.INVALID_VALUE, "EditUser", "Try to remove the admin role of the last admin.");
							}
							u.Roles.Remove(RoleNames.Admin);
							u.Permissions.Remove("CanUpdate");
							(string auditLog, string log) = StringHelper.FormatTextWithUsername("Admin role was removed from user '", u.UserName, "' by '",
																									requesterInfo, "'.");
							Log.InfoRaw("[Audit] " + auditLog);
							Log.Info("[User] " + log);
							rolesNeedToBeChanged = true;
						}
						else
						{
							(string auditLog, string log) = StringHelper.FormatTextWithUsername("Edition of user account '", u.UserName, "' was refused to '",
																										requesterInfo, "' because the caller has no administrative rights.");
							Log.ErrorRaw("[Audit] " + auditLog);
							Log.Error("[User] " + log);
							return new Result(ResultValue.INVALID_VALUE, "EditUser", "Non admin user tried to remove the admin role.");
						}
					}
				}
				else
				{
					if (user.IsAdmin) // Only user and respectively admin can be granted admin right
					{
						if (session.Roles.Contains(RoleNames.Admin) || session.Roles.Contains("DefaultAdmin"))
						{
							u.Roles.Add(RoleNames.Admin);
							u.Permissions.Add("CanUpdate");
							(string auditLog, string log) = StringHelper.FormatTextWithUsername("Admin role was added to user account '", u.UserName, "' by '",
																									requesterInfo, "' .");
							Log.InfoRaw("[Audit] " + auditLog);
							Log.Info("[User] " + log);
							rolesNeedToBeChanged = true;
						}
						else
						{
							(string auditLog, string log) = StringHelper.FormatTextWithUsername("Edition of user account '", u.UserName, "' was refused to '",
																										requesterInfo, "' because the caller has no administrative rights.");
							Log.ErrorRaw("[Audit] " + auditLog);
							Log.Error("[User] " + log);
							return new Result(ResultValue.INVALID_VALUE, "EditUser", "Non admin user tried to add the admin role.");
						}
					}
				}

				if (overwritePassword)
				{
					// This check uses the requested flag, not the stored role. A DefaultAdmin
					// caller therefore cannot set a password for an account being made or kept
					// admin, yet may set one for a plain user.
					if (!session.Roles.Contains(RoleNames.Admin) && user.IsAdmin) // Making sure only admin can change admin password
					{
						(string auditLog, string log) = StringHelper.FormatTextWithUsername("Edition of user '", u.UserName, "' was refused to '",
																									requesterInfo, "' because the caller has no administrative rights.");
						Log.ErrorRaw("[Audit] " + auditLog);
						Log.Error("[User] " + log);
						return new Result(ResultValue.INVALID_USER, "EditUser", "Non admin user try to change the password of an admin user.");
					}
					// One call saves both the role changes and the password, since u carries the
					// edited roles.
					authRepo.UpdateUserAuth(userToEdit, u, password);
					(string auditLog2, string log2) = StringHelper.FormatTextWithUsername("Password edition of user '", u.UserName, "' was performed on behalf of '",
																							requesterInfo, "'.");
					Log.InfoRaw("[Audit] " + auditLog2);
					Log.Info("[User] " + log2);
					++ServicesHelper.Instance.UserAccountMark;
					return new Result(ResultValue.SUCCESS, "EditUser");
				}
				else
				{
					if (rolesNeedToBeChanged)
					{
						authRepo.SaveUserAuth(u);       // Only role property has changed for this user
						(string auditLog, string log) = StringHelper.FormatTextWithUsername("Roles edition of user '", u.UserName, "' was performed on behalf of '",
																								requesterInfo, "'.");
						Log.InfoRaw("[Audit] " + auditLog);
						Log.Info("[User] " + log);
						++ServicesHelper.Instance.UserAccountMark;
						return new Result(ResultValue.SUCCESS, "EditUser");
					}
				}
				// Reached when no password overwrite was asked for and the roles stayed the same.
				return new Result(ResultValue.UNKNOWN, "EditUser");
			}
			else
			{
				(string auditLog, string log) = StringHelper.FormatTextWithUsername("Edition of user account '", user.Name, "' was refused to '",
																								requesterInfo, "' because the user accound doesn't exist.");
				Log.ErrorRaw("[Audit] " + auditLog);
				Log.Error("[User] " + log);
				return new Result(ResultValue.NOT_FOUND, "EditUser", "User '" + user.Name + "' not found.");
			}
		}

		/// <summary>
		/// Counts rows whose roles contain "Admin" and checks, ignoring case, that the given name
		/// is one of them. Example: with stored admins "ops" and "root" and name "ops", exists is
		/// true and count is 2, so the result is false. With only "ops" stored as admin, it is
		/// true. A name without the admin role always yields false.
		/// </summary>
		private bool IsLastAdmin(string username)
		{
			var exists = false;
			var count = 0;
			using (IDbConnection db = DbConnectionFactory.OpenDbConnection())
			{
				foreach (var user in db.Select<UserAuth>())
				{
					if (user.Roles.Contains("Admin"))
					{
						count++;
						if (string.Equals(user.UserName, username, StringComparison.OrdinalIgnoreCase))
						{
							exists = true;
						}
					}
				}
			}

			return exists && count < 2;
		}

		/// <summary>
		/// Builds the requester text used in audit lines, for example "'unknown user' from unknown
		/// host" when neither the session name nor the remote IP is available.
		/// </summary>
		private string GetRequesterInfo()
		{
			string username = SessionAs<AuthUserSession>()?.UserName;
			string IP = Request?.RemoteIp;
			return "'" + ((string.IsNullOrEmpty(username)) ? "unknown user" : username) + "' from "
					+ ((string.IsNullOrEmpty(IP)) ? "unknown host" : IP);
		}

		/*
		 * Called on Admin creation (first admin creation or new admin name).
		 * Used to avoid auto login with wrong info for HTTP or Ntlm components.
		 * Basic component recreate an authenticated session following previous sessions.
		 */
		private void ClearSessions()
		{
			// Drops the current request's session first, then every session key matching the
			// wildcard in the memory cache. Sessions stored there are removed for every user, not
			// just the caller.
			Request.RemoveSession();
			Request.GetMemoryCacheClient().RemoveByPattern(SessionFeature.GetSessionKey("*"));
		}
	}
}
