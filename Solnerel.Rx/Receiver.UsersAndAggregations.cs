/*
 * Implements the receiver's user and aggregation operations: checking account access, logging out
 * the current user with a warning, keeping the protected password cache and the auto-login user,
 * and adding, updating, deleting, replacing and migrating aggregations. Each aggregation change is
 * applied to two places: aggregationsController holds the stored configurations and
 * ConnectionsController holds the live connection entries. Successful adds, updates and deletes
 * increment AggregationsMark through UpdateAggregationMarkInfo, which then raises
 * SignalReceiverInfoChanged. The bulk methods reuse the single-item Add, Update and Delete methods
 * and merge their results into one AggregateResult. Shared state is guarded by separate locks:
 * protectedFileSyncLock, autoLoginUserNameSyncLock, aggregationsUpdateSyncLock and
 * receiverInformationSyncLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Security;
using NLog;
using Mono.Unix;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.ServiceInterface;
using KVM.Types;
using KVMClient;
using ServiceStack;
using Utilities.Device;
using Utilities.Internal.Shared;
using Device = Solnerel.Device;
using Solnerel.Types;

namespace Solnerel.Rx
{
    using static Utilities.Internal.Shared.ADUtils;

    partial class Receiver
    {
        /// <summary>
        /// Checks whether any of the given accounts is authorized.
        /// </summary>
        /// <param name="accounts">Accounts.</param>
        /// <returns>false when read fails.</returns>
        public bool RetrieveUserAccess(IEnumerable<string> accounts)
        {
            // The whole lookup sits inside the try, so a failure while reading roles or comparing
            // names is logged and ends in false rather than reaching the caller.
            try
            {
                // The keys of this map are account names, and they are the only part the check
                // below uses.
                var authorizedRoles = DeviceHelper.GetRolesByAuthorizedAccount();

                // Both sides are lowercased. A role key is kept only when IsDomainUser is true for
                // it; any other key becomes an empty string. Access is granted when the two sets
                // share any entry. Example: accounts ["Alice"] and a key "alice" for which
                // IsDomainUser is true give "alice" on both sides, so the result is true. If
                // IsDomainUser is false for that key, the right side holds only "" and the result
                // is false. Null accounts give false without enumerating anything.
                return accounts != null &&
                       accounts
                           .Select(a => a.ToLowerInvariant())
                           .Intersect(
                               authorizedRoles.Keys.Select(k => IsDomainUser(k) ? k.ToLowerInvariant() : string.Empty))
                           .Count() > 0;
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the final return false. A null element
                // in accounts throws in ToLowerInvariant and ends up here too.
                Log.Error("Exception occured while getting roles.", ex);
            }

            return false;
        }

        /// <summary>
        /// Logout the current user.
        /// </summary>
        /// <param name="messageTitle">Message to display in the dialog title.</param>
        /// <param name="messageDescription">Message to display in the dialog description.</param>
        /// <param name="messageDetail">Message to display in the dialog details.</param>
        /// <returns></returns>
        public Result LogoutCurrentUserAndShowWarning(string messageTitle, string messageDescription, string messageDetail = null)
        {
            Log.Debug($"LogoutCurrentUserAndShowWarning: User {loggedInUserCredentials.UserName} was logged out.");

            // When both the name and the password are blank, or there are no credentials at all,
            // the user counts as already logged out. The method then returns Failure without
            // touching the session or the UI.
            if (string.IsNullOrWhiteSpace(loggedInUserCredentials?.UserName) && string.IsNullOrWhiteSpace(loggedInUserCredentials?.Password))
            {
                return new Result(ResultValue.Failure, $"{nameof(LogoutCurrentUserAndShowWarning)}", "User was already disconnected");
            }

            // The comparison ignores case, so "Kiosk" and "kiosk" are the same user. The flag is
            // passed on to LogoutUser and also decides whether the warning dialog appears.
            var isAutologinUser = string.Compare(autoLoginUserName, loggedInUserCredentials.UserName, StringComparison.InvariantCultureIgnoreCase) == 0;

            LogoutUser(false, isAutologinUser);
            // The OSD is shown after every logout, whether or not the user was the auto-login
            // user.
            mediaController.ShowOSD();

            // The auto-login user is logged out without a dialog.
            if (isAutologinUser == false)
            {
                // Each text may be a resource key. The loaded string is used when LoadString
                // returns non-null; otherwise the text is shown as given.
                messageTitle = StringHelper.LoadString(messageTitle) ?? messageTitle;
                messageDescription = StringHelper.LoadString(messageDescription) ?? messageDescription;

                // The detail text is optional and is only looked up when one was supplied.
                if (messageDetail != null)
                {
                    messageDetail = StringHelper.LoadString(messageDetail) ?? messageDetail;
                }

                // The detail text is added to the result only when present. In both cases the
                // AggregateResult carries UserAccessDenied and is handed to the dialog along with
                // the description.
                var resultMessageDialog =
                    messageDetail == null
                        ? new AggregateResult(ResultValue.UserAccessDenied, messageTitle)
                        : new AggregateResult(ResultValue.UserAccessDenied, messageTitle, messageDetail);

                // The event is raised only when there is a subscriber. The dialog is a warning
                // with a single Close button and is tied to the Logout notification-hide option.
                ShowMessageToUser?.Invoke(this, new UserMessageDialogEventArgs(Gtk.MessageType.Warning, Gtk.ButtonsType.Close, resultMessageDialog.Source, messageDescription, resultMessageDialog, OSD.HideNotificationWindow.Logout));
            }

            // Success here means the session was ended. It is returned whether or not a dialog was
            // shown.
            return new Result(ResultValue.Success, $"{nameof(LogoutCurrentUserAndShowWarning)}", "User is disconnected");
        }


        /// <summary>
        /// Updates the users password cache
        /// </summary>
        public Result UpdateUsersPasswordCache(List<UserEdition> usersEdition, bool removeNotFoundUsers, out bool needToLogOutCurrentUser)
        {
            // The out flag is set first so that every return path, including the early Failure,
            // gives it a value. Only a password change for the logged-in user sets it to true.
            needToLogOutCurrentUser = false;
            
            Dictionary<string, string> usersPasswords = null;

            // The whole restore-modify-save sequence runs under protectedFileSyncLock, so two
            // concurrent updates cannot both read the old file and overwrite each other.
            lock (protectedFileSyncLock)
            {
                try
                {
                    // When there is no file, usersPasswords stays null and becomes an empty
                    // dictionary below.
                    if (File.Exists(UsersPasswordFile))
                    {
                        // Restore fills the out dictionary. Its boolean result is not checked
                        // here; a null dictionary is handled by the fallback on the next lines.
                        Utilities.Device.ProtectedFile.Restore(UsersPasswordFile, out usersPasswords);

                        // A file that cannot be restored leaves usersPasswords null: it counts as an empty cache.
                        var tmpUserPasswords = new Dictionary<string, string>();
                        // The cache is rebuilt without any key for which IsDomainUser is true, so
                        // only local accounts survive the round trip.
                        foreach (var userPassword in usersPasswords ?? tmpUserPasswords)
                        {
                            if (IsDomainUser(userPassword.Key))
                            {
                                continue;
                            }

                            tmpUserPasswords[userPassword.Key] = userPassword.Value;
                        }

                        usersPasswords = tmpUserPasswords;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SecurityException || ex is SerializationException)
                {
                    // Only these three exception types are absorbed. The method then goes on with
                    // whatever usersPasswords holds, or an empty dictionary if it is null. Any
                    // other exception propagates and releases the lock.
                    Log.Warn("Error accessing the user database.");
                }

                if (usersPasswords == null)
                {
                    // The 20 is only the initial capacity. The dictionary still grows as needed.
                    usersPasswords = new Dictionary<string, string>(20);
                }

                // This stays false unless an entry was written or removed. A false value skips the
                // save and returns Failure.
                var usersPasswordUpdated = false;

                // Domain users are skipped here as they were on read, so an edition can never add
                // a domain entry. usersEdition must not be null at this point.
                foreach (var userEdition in usersEdition.Where(u => !IsDomainUser(u.User.Name)))
                {
                    // Only editions asking to overwrite change the cache. The other editions still
                    // count as existing users for the removal step below.
                    if (userEdition.OverwritePassword == true)
                    {
                        // The indexer adds or replaces the entry. Keys use the dictionary's
                        // default ordinal comparer, so "Bob" and "bob" are distinct entries.
                        usersPasswords[userEdition.User.Name] = userEdition.Password;

                        // The cache is marked as changed even when the new password equals the
                        // stored one, so the file is still saved.
                        usersPasswordUpdated = true;

                        // The match with the logged-in user ignores case.
                        if (loggedInUserCredentials?.UserName != null && userEdition.User.Name.ToUpperInvariant() == loggedInUserCredentials.UserName.ToUpperInvariant())
                        {
                            // A logout is needed only when the password really changes. Logged in
                            // as "Bob"/"a" with an edition "BOB"/"b" gives true; "BOB"/"a" gives
                            // false. If several editions match, the last one decides.
                            needToLogOutCurrentUser = userEdition.Password != loggedInUserCredentials.Password;
                        }
                    }
                }

                // The keys are copied to a list so that the removal loop does not change the
                // dictionary while enumerating its own key collection.
                var usersPasswordsKeys = usersPasswords.Keys.ToList();

                if (removeNotFoundUsers)
                {
                    // Any cached name that no edition carries is selected, compared
                    // case-sensitively. Example: a cache {alice, bob} with editions [alice]
                    // removes bob.
                    var usersToRemove = usersPasswordsKeys.Where(p => usersEdition?.Select(u => u.User.Name).Contains(p) != true);
                    foreach (var userName in usersToRemove)
                    {
                        // Only an actual removal counts as a change.
                        if (usersPasswords.Remove(userName))
                        {
                            usersPasswordUpdated = true;
                        }
                    }
                }

                // With no change the file is left untouched and the caller gets Failure.
                if (!usersPasswordUpdated)
                {
                    return new Result(ResultValue.Failure, $"{nameof(UpdateUsersPasswordCache)}", $"No change detected");
                }

                // Saving.
                if (!Utilities.Device.ProtectedFile.Save(UsersPasswordFile, usersPasswords))
                {
                    // If the save fails, the in-memory changes are dropped with the dictionary and
                    // InternalError is returned. The out flag keeps the value computed above.
                    var reason = $"Error while saving protected file '{UsersPasswordFile}'.";
                    Log.Error(reason);
                    return new Result(ResultValue.InternalError, $"{nameof(UpdateUsersPasswordCache)}", reason);
                }
            }
            // This is reached only after a successful save, once the lock has been released.
            return new Result(ResultValue.Success, $"{nameof(UpdateUsersPasswordCache)}", $"Password updated");
        }

        /// <summary>
        /// Sets the user that will for automatically logged in. If the supplied string is empty, the the automatic login functionality is disabled.
        /// </summary>
        /// <param name="userName">The user name of the user that should be automatically logged in.</param>
        public Result SetAutoLoginUserName(string userName)
        {
            // A non-empty name must already exist in the password cache. A null or empty name
            // skips the check and disables auto-login.
            if (!string.IsNullOrEmpty(userName))
            {
                Dictionary<string, string> usersPasswords = null;
                // The conditions short-circuit: a missing file, a failed Restore, or no key
                // matching the name case-insensitively each give InternalError. Entries are not
                // filtered for domain users here.
                if (!File.Exists(UsersPasswordFile) || !Utilities.Device.ProtectedFile.Restore(UsersPasswordFile, out usersPasswords) || usersPasswords?.Keys.Any(x => x.ToUpperInvariant() == userName.ToUpperInvariant()) != true)
                {
                    return new Result(ResultValue.InternalError, $"{nameof(SetAutoLoginUserName)}", "Automatic login user could not be set, please recreate user privileges on the device");
                }
            }

            // Persisting settings, raising events and logging out happen only when the stored name
            // really changes.
            var userNameChanged = false;

            lock (autoLoginUserNameSyncLock)
            {
                // This is an ordinal comparison, so changing only the case ("Bob" to "bob") counts
                // as a change. Null and "" also count as different values.
                if (userName != autoLoginUserName)
                {
                    autoLoginUserName = userName;
                    userNameChanged = true;
                }
            }

            if (userNameChanged)
            {
                Log.Debug($"Automatic login user set to "
                          + (string.IsNullOrWhiteSpace(userName) ? "none" : userName));

                // Save the information
                var rxSavedSettings = new RxSavedSettings(this.GetCommonSettingsClone(), GetRxSettings(), IsPointToPointModeEnabled, autoLoginUserName);
                    // The saved settings bundle a clone of the common settings, the receiver
                    // settings, the point-to-point flag and the new auto-login name.
                    FileManager.Save(rxSavedSettings);

                // A non-blank name raises UserChanged and a blank one raises Disabled.
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    AutoLoginChanged?.Invoke(this, new AppAndDevice.EventArgs<AutoLoginChange>(AutoLoginChange.UserChanged));
                }
                else // empty
                {
                    AutoLoginChanged?.Invoke(this, new AppAndDevice.EventArgs<AutoLoginChange>(AutoLoginChange.Disabled));
                }
                // If someone other than the new auto-login user is logged in, the session is ended
                // and the OSD shown. For example, with "alice" logged in, setting "bob" or
                // clearing the name logs her out.
                if (loggedInUserCredentials.UserName != userName)
                {
                    LogoutUser(false, true);
                    mediaController.ShowOSD();
                }

                return new Result(ResultValue.Success, $"{nameof(SetAutoLoginUserName)}", "Automatic user for login changed");
            }

            // Setting the same name again is reported as Failure, with nothing saved or raised.
            return new Result(ResultValue.Failure, $"{nameof(SetAutoLoginUserName)}", "Automatic user for login not changed");
        }

        /// <summary>
        /// Gets the user name of the user that is currently set for automatic login. 
        /// </summary>
        /// <returns>The user information.</returns>
        public string GetAutoLoginUserName()
        {
            // The read takes the same lock as the writer in SetAutoLoginUserName.
            lock(autoLoginUserNameSyncLock)
            {
                return autoLoginUserName;
            }
        }

        /// <summary>
        /// Gets the available languages.
        /// </summary>
        /// <returns>The available languages.</returns>
        public List<LocaleDetails> GetAvailableLanguages()
        {
            // Returns a new list, so callers can add or remove items without changing
            // SupportedLocales. The elements themselves are shared.
            return new List<LocaleDetails>(LanguageHelper.SupportedLocales);
        }

        public List<KeyboardLayoutDetails> GetAvailableKeyboards()
        {
            // Returns a new list for the same reason as GetAvailableLanguages.
            return new List<KeyboardLayoutDetails>(KeyboardLayoutHelper.SupportedLayouts);
        }

        /// <summary>
        /// Gets the collection of aggregations based on type request
        /// </summary>
        /// <returns>The collection of aggregations</returns>
        public List<AggregationConfigDetails> GetAllAggregations(AggregationContentsRequestType requestType)
        {
            var tmpAggregations = new List<AggregationConfigDetails>();
            var user = loggedInUserCredentials.UserName;
            
            if (IsDomainUser(user))
                user = UserNameFragment(user) + "@...";

            // Null entries from the controller are skipped. Each remaining configuration becomes a
            // details object with its name, Uuid and mapping.
            foreach (var config in aggregationsController.GetList())
            {
                if (config != null)
                    tmpAggregations.Add(new AggregationConfigDetails(config.Name, config.Uuid, config.ConnectionMapping));
            }

            return tmpAggregations;
        }

        /// <summary>
        /// Gets saved aggregation for specified id.
        /// </summary>
        /// <returns>The result of aggregation get.</returns>
        /// <param name="aggregationId">Aggregation Id.</param>
        /// <param name="aggregationDetails">Aggregation details.</param>
        public Result GetAggregation(string aggregationId, out AggregationConfigDetails aggregationDetails)
        {
            // A null result means no aggregation has this id.
            var agg = aggregationsController.Get(aggregationId);
            if (agg != null)
            {
                aggregationDetails = new AggregationConfigDetails(agg.Name, agg.Uuid, agg.ConnectionMapping);

                Log.Debug($"Aggregation {aggregationId} found, retrieving details. " + aggregationDetails);

                return new Result(ResultValue.Success);
            }
            else
            {
                Log.Debug($"Aggregation {aggregationId} not found.");

                // The out value is an empty instance rather than null, so callers can read it
                // safely. The status is MissingFile.
                aggregationDetails = new AggregationConfigDetails();
                return new Result(ResultValue.MissingFile, $"Aggregation {aggregationId} not found.");
            }
        }

        /// <summary>
        /// Deletes saved aggregation.
        /// </summary>
        /// <returns>The result of aggregation deletion.</returns>
        /// <param name="aggregationId">Aggregation's Id.</param>
        public Result DeleteAggregation(string aggregationId)
        {
            Result deleteAggregationResult;

            // Presence is checked first, so an unknown id gives Failure without calling Remove.
            if (aggregationsController.IsPresent(aggregationId))
            {
                var agg = aggregationsController.Get(aggregationId);

                Log.Debug("Deleting aggregation: Name=" + agg.Name + " ID=" + aggregationId);

                // The controller's own result is what the caller receives, both on success and on
                // failure.
                deleteAggregationResult = aggregationsController.Remove(aggregationId);

                if (deleteAggregationResult.IsSuccess)
                {
                    // If it was the active aggregation, then disconnect the connection.
                    if (ConnectionsController.Remove(aggregationId))
                    {
                        // The OSD is shown only when the connections controller reports that it
                        // removed an entry.
                        ShowOSD();
                    }

                    // The mark is bumped whenever the stored configuration was removed, whether or
                    // not a connection entry existed.
                    UpdateAggregationMarkInfo();
                }
            }
            else
            {
                Log.Debug($"Unable to delete aggregation id={aggregationId}, configuration file not found");

                // An unknown id gives Failure rather than MissingFile, unlike the update path.
                deleteAggregationResult =
                  new Result(ResultValue.Failure, $"Unable to delete {aggregationId}, configuration file not found. ");
            }

            return deleteAggregationResult;
        }

        /// <summary>
        /// Updates aggregation identified by
        /// </summary>
        /// <returns>Result</returns>
        /// <param name="aggregationId">The aggregation identifier.</param>
        /// <param name="name">Name.</param>
        /// <param name="mapping">Config mapping to attach to aggregation.</param>
        public Result UpdateAggregation(string aggregationId, string name, ConnectionMapping mapping)
        {
            var aggregation = aggregationsController.Get(aggregationId);
            if (aggregation != null)
            {
                // The mapping is validated before anything changes. The Result is used as the
                // condition and is also returned unchanged on failure, so the caller sees the
                // validation reason.
                var result = ConnectionsController.IsConnectionMappingValidForConnection(mapping);

                if (result)
                {
                    Log.Debug("Updating aggregation: Name=" + aggregation.Name + " ID=" + aggregationId);

                    // The live connection entry is updated before the stored configuration. Both
                    // are keyed by the stored Uuid rather than the passed id.
                    ConnectionsController.AggregationUpdate(aggregation.Uuid, name, mapping);
                    aggregationsController.Update(name, mapping, aggregation.Uuid);
                    UpdateAggregationMarkInfo();

                    return new Result(ResultValue.Success);
                }
                else
                {
                    return result;
                }
            }
            else
            {
                Log.Debug($"Unable to update aggregation id={aggregationId}, configuration file not found");

                // An unknown id gives MissingFile and changes nothing.
                return new Result(ResultValue.MissingFile, $"Unable to edit {aggregationId}, configuration file not found. ");
            }
        }

        /// <summary>
        /// Adds aggregation
        /// </summary>
        /// <param name="aggregationId">Id of aggregation</param>
        /// <param name="name">Name of aggregation</param>
        /// <param name="mapping">Mapping of aggregation</param>
        /// <returns></returns>
        public Result AddAggregation(string aggregationId, string name, ConnectionMapping mapping)
        {
            Result result;

            // An aggregation is added only when its id is not known yet. Otherwise InternalError
            // is returned.
            var agg = aggregationsController.Get(aggregationId);
            if (agg == null)
            {
                // New aggregation, create file
                var connectionMappingResult = ConnectionsController.IsConnectionMappingValidForConnection(mapping);

                if (connectionMappingResult)
                {
                    Log.Debug("Adding aggregation: Name=" + name + " ID=" + aggregationId);

                    // The connection entry is registered before the stored configuration is
                    // created. Success is returned after both calls and the mark bump.
                    ConnectionsController.Add(name, mapping, aggregationId, false);
                    result = aggregationsController.Add(name, mapping, aggregationId);

                    UpdateAggregationMarkInfo();

                    return new Result(ResultValue.Success, $"{nameof(AddAggregation)}");
                }

                // An invalid mapping is returned as-is and nothing is added.
                return connectionMappingResult;
            }
            else
            {
                Log.Debug($"Unable to add aggregation id={aggregationId}, it already exists.");

                result = new Result(ResultValue.InternalError, $"Unable to add {aggregationId}, it already exists. ");
            }

            return result;
        }

        /// <summary>
        /// Migrates all aggregations to Rx.
        /// </summary>
        /// <returns>The result of migrating aggregations</returns>
        public Result MigrateAggregations()
        {
            Log.Debug("Mirgating all user aggregations.");
            // This set holds every name already in use, so migrated aggregations with clashing
            // names can be detected.
            var currentAggregationNames = new HashSet<string>();

            foreach (var config in aggregationsController.GetList())
            {
                currentAggregationNames.Add(config.Name);
            }

            var localAggregationsPerUser = new Dictionary<string, List<AggregationConfigDetails>>();
            // As shown, GetLocalAggregations always returns Success.
            var result = GetLocalAggregations(out localAggregationsPerUser);

            if (result.IsSuccess)
            {
                // find aggregation connected for local and reconnect once done
                var connectedItem = ConnectionsController.ConnectedItem;
                // An empty id means no reconnect at the end.
                string reconnectId = string.Empty;
                if (connectedItem != null)
                {
                    // Only the logged-in user's local list is searched. A connected item matches
                    // when its Uuid equals an entry's Id.
                    if (localAggregationsPerUser.TryGetValue(loggedInUserCredentials.UserName, out var userAggregationsList))
                    {
                        var match = userAggregationsList.FirstOrDefault(c => c.Id == connectedItem.Uuid);
                        if (match != null)
                        {
                            reconnectId = match.Id;
                            Log.Debug($"Aggregation connected {match.Name} {reconnectId}. Will reconnect.");
                        }
                    }
                }

                // All local configurations are deleted before they are re-added as shared
                // aggregations. The data was already collected into localAggregationsPerUser.
                DeleteAllLocalAggregations();
                // loop through all aggregations that was found for each user
                foreach (var userAggregationsList in localAggregationsPerUser)
                {
                    foreach (var aggregationDetails in userAggregationsList.Value)
                    {
                        Log.Debug($"Migrating all user aggregations. {userAggregationsList.Key} {aggregationDetails.Name} {aggregationDetails.Id}");

                        // rename aggregation (add username suffix) if the name already exists
                        if (currentAggregationNames.Contains(aggregationDetails.Name))
                        {
                            Log.Debug($"Name conflict...renaming {aggregationDetails.Name} to {aggregationDetails.Name} (from {userAggregationsList.Key})");
                            // Example: "Office" from user "alice" becomes "Office (from alice)".
                            aggregationDetails.Name = aggregationDetails.Name + " (from " + userAggregationsList.Key + ")";
                        }

                        // The final name is recorded so that later migrated entries with the same
                        // name are renamed as well.
                        currentAggregationNames.Add(aggregationDetails.Name);

                        // result is overwritten on each iteration, so the value returned is the
                        // outcome of the last add. The same Id is kept, which is what the
                        // reconnect step relies on.
                        result = aggregationsController.Add(aggregationDetails.Name, aggregationDetails.ConnectionMapping, aggregationDetails.Id);

                        Log.Debug($"Adding {aggregationDetails.Name} {aggregationDetails.Id} to connections controller");
                        // The connection entry is added with the same name, mapping and id as the
                        // stored one.
                        ConnectionsController.Add(aggregationDetails.Name, aggregationDetails.ConnectionMapping, aggregationDetails.Id, false);
                    }
                }

                // The mark is bumped when at least one user key was found, even if that user's
                // list was empty.
                if (localAggregationsPerUser.Count > 0)
                {
                    UpdateAggregationMarkInfo();
                }

                // Reconnect local user aggregation for current user
                if (string.IsNullOrWhiteSpace(reconnectId) == false)
                {
                    Log.Debug($"Reconnecting to {reconnectId}.");
                    // The reconnect happens after re-adding, so the id now refers to the migrated
                    // aggregation.
                    ConnectionsController.Connect(reconnectId);
                }
            }

            return result;
        }

        /// <summary>
        /// Replaces all aggregations with newAggregationsList.
        /// </summary>
        /// <returns>The result of aggregation replacement.</returns>
        /// <param name="newAggregationsList">Aggregations that will replace the older list.</param>
        public Result ReplaceAllAggregations(List<AggregationConfigDetails> newAggregationsList)
        {
            var results = new List<Result>();

            // The whole compare-and-apply sequence runs under aggregationsUpdateSyncLock, so two
            // replacements cannot interleave.
            lock (aggregationsUpdateSyncLock)
            {
                // aggregations to be deleted = aggregations currently saved that are not in newAggregationsList
                var currentAggregations = aggregationsController.GetList();
                // This Where query is lazy. It is evaluated when the delete loop runs, against the
                // currentAggregations captured above.
                var aggregationsToBeDeleted =
                    currentAggregations.Where(n => !newAggregationsList.Any(c => c.Id == n.Uuid));

                var aggregationsToBeAdded = new List<AggregationConfigDetails>();
                var aggregationsToBeEdited = new List<AggregationConfigDetails>();

                foreach (var aggregation in newAggregationsList)
                {
                    // Incoming entries are matched to stored ones by Id against Uuid.
                    var agg2 = currentAggregations.FirstOrDefault(c => c.Uuid == aggregation.Id);
                    if (agg2 != null)
                    {
                        // need to check that past aggregations do not match those that are already saved
                        // if any field doesn't match, call edit on the id
                        if (agg2.Name != aggregation.Name ||
                            agg2.ConnectionMapping != aggregation.ConnectionMapping)
                        {
                            Log.Debug("Update required for " + agg2.Name + " - " + agg2.Uuid);

                            // A differing name or mapping means the entry goes through
                            // UpdateAggregation.
                            aggregationsToBeEdited.Add(aggregation);
                        }
                        else
                        {
                            Log.Debug("No update necessary for " + agg2.Name + " - " + agg2.Uuid);
                        }
                    }
                    else
                    {
                        // Unknown ids go through AddAggregation.
                        aggregationsToBeAdded.Add(aggregation);
                    }
                }

                // Deletions run first, then additions, then edits. Each one uses the single-item
                // method, with its own checks and mark bump.
                foreach (var aggregation in aggregationsToBeDeleted)
                {
                    Log.Debug("Deleting " + aggregation.Name + " - " + aggregation.Uuid);
                    results.Add(DeleteAggregation(aggregation.Uuid));
                }

                foreach (var aggregation in aggregationsToBeAdded)
                {
                    Log.Debug("Adding " + aggregation.Name + " - " + aggregation.Id);
                    results.Add(AddAggregation(aggregation.Id, aggregation.Name, aggregation.ConnectionMapping));
                }

                foreach (var aggregation in aggregationsToBeEdited)
                {
                    Log.Debug("Updating " + aggregation.Name + " - " + aggregation.Id);
                    results.Add(UpdateAggregation(aggregation.Id, aggregation.Name, aggregation.ConnectionMapping));
                }
            }

            // This check runs outside the lock. If any new aggregation maps more display outputs
            // than the physical layout has, for example 3 keys against 2 ordered outputs, all
            // configurations are removed from the connections controller and refiltered against
            // the current layout.
            if (newAggregationsList.Any(agg => agg.ConnectionMapping.DisplayOutputLayoutById.Keys.Count > PhysicalMonitorsLayout.OrderedOutputs.Count))
            {
                this.ConnectionsController.GrabConnectedReference();
                this.ConnectionsController.RemoveAllAggregationConfigurations();
                this.FilterAllAggregation(this.PhysicalMonitorsLayout);
            }

            const string procName = "Receiver.ReplaceAllAggregations";

            // The overall status is Success only when every individual result succeeded. Each
            // individual result is attached to the AggregateResult.
            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(results) ? ResultValue.Success : ResultValue.Error, procName), results);
        }

        /// <summary>
        /// Deletes all stored aggregations
        /// </summary>
        /// <returns>Success if all aggregations were deleted, otherwise failure (including other aggregations deleted)</returns>
        public Result DeleteAllAggregations()
        {
            var results = new List<Result>();

            // Each deletion goes through DeleteAggregation, so each may disconnect the active
            // connection and bump the mark.
            foreach (var aggregation in aggregationsController.GetList())
            {
                results.Add(DeleteAggregation(aggregation.Uuid));
            }

            const string procName = "Receiver.DeleteAllAggregations";

            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(results) ? ResultValue.Success : ResultValue.Error, procName), results);
        }

        /// <summary>
        /// Retrieves all local (non-dALG users) aggregations
        /// </summary>
        /// <param name="localAggregationsPerUser">A dictionary of users and corresponding aggregations</param>
        /// <returns></returns>
        public Result GetLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser)
        {
            // The result is keyed by user name, each key holding that user's configurations.
            var aggregationsPerUser = aggregationsController.RetrievePerUserAggregations();

            var aggregationsToReturn = new Dictionary<string, List<AggregationConfigDetails>>();

            foreach (var userAggregationsList in aggregationsPerUser)
            {
                // Every user gets an entry, even one with no configurations.
                aggregationsToReturn.Add(userAggregationsList.Key, new List<AggregationConfigDetails>());

                foreach (var config in userAggregationsList.Value)
                {
                    var id = config.Uuid;
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        // Legacy aggregation are using an Id equals to null. Since it cannot be used, then convert it to new Id.
                        id = Guid.NewGuid().ToString();
                    }

                    aggregationsToReturn[userAggregationsList.Key].Add(new AggregationConfigDetails(config.Name, id, config.ConnectionMapping));
                }
            }
            // The out parameter is assigned only here, after all users have been processed.
            localAggregationsPerUser = aggregationsToReturn;

            return new Result(ResultValue.Success);
        }

        public List<AggregationConfigDetails> GetLocalAggregationsForLoggedInUser()
        {
            var aggregationsPerUser = aggregationsController.RetrievePerUserAggregations();

            var aggregationsToReturn = new List<AggregationConfigDetails>();

            if (aggregationsPerUser.TryGetValue(this.loggedInUserCredentials?.UserName, out var userAggregations))
            {
                foreach (var config in userAggregations)
                {
                    // These entries carry only the name and mapping, without an Id.
                    aggregationsToReturn.Add(new AggregationConfigDetails
                    {
                        Name = config.Name,
                        ConnectionMapping = config.ConnectionMapping,
                    });
                }
            }

            return aggregationsToReturn;
        }

        /// <summary>
        /// Deletes all local (non-dALG users) aggregations
        /// </summary>
        /// <returns></returns>
        public Result DeleteAllLocalAggregations()
        {
            Log.Debug("Deleting all local aggregations");

            var user = loggedInUserCredentials.UserName;
            // For domain users the comparison name is rewritten with UserNameFragment, the same
            // way GetAllAggregations does.
            if (IsDomainUser(user))
                user = UserNameFragment(user) + "@...";

            var results = new List<Result>();

            var aggregationsPerUser = aggregationsController.RetrievePerUserAggregations();
            foreach (var userAggregationsList in aggregationsPerUser)
            {
                foreach (var config in userAggregationsList.Value)
                {
                    // Each configuration is removed by name under its owning user, and the result
                    // is collected.
                    results.Add(aggregationsController.RemoveUserAggregationConfiguration(config.Name, userAggregationsList.Key));

                    // Only the logged-in user's configurations are also removed from the
                    // connections controller.
                    if (user == userAggregationsList.Key)
                    {
                        Log.Debug($"removing {config.Name} {config.Uuid} from connections controller");
                        ConnectionsController.Remove(config.Uuid);
                    }

                    // A folder-removal result is added for every configuration of the user.
                    results.Add(FileManager.RemoveAggregationFolderForUser(userAggregationsList.Key));
                }
            }

            const string procName = "Receiver.DeleteAllLocalAggregations";

            // Success only when every removal succeeded.
            return new AggregateResult(new Result(AggregateResult.AreAllSuccess(results) ? ResultValue.Success : ResultValue.Error, procName), results);
        }

        public void UpdateKeyboardLanguageInformation(LocaleDetails languageLocale, KeyboardLayoutDetails keyboardLayout)
        {
            // The change is flagged inside the lock, and the signal is raised after the lock is
            // released. Nothing is signalled when receiverInformation is null.
            bool changed = false;

            lock (receiverInformationSyncLock)
            {
                if (receiverInformation != null)
                {
                    receiverInformation.CurrentLanguage = languageLocale;
                    receiverInformation.CurrentKeyboard = keyboardLayout;
                    changed = true;
                }
            }

            if (changed)
            {
                SignalReceiverInfoChanged();
            }
        }

        public void UpdateAggregationMarkInfo()
        {
            bool changed = false;

            lock (receiverInformationSyncLock)
            {
                if (receiverInformation != null)
                {
                    // The counter only ever increases and serves as a change marker; for example 4
                    // becomes 5.
                    receiverInformation.AggregationsMark = receiverInformation.AggregationsMark + 1;
                    changed = true;
                }
            }

            if (changed)
            {
                SignalReceiverInfoChanged();
            }
        }

        public void UpdatePhysicalLayoutRxInfo(PhysicalMonitorsLayout layout)
        {
            bool changed = false;

            lock (receiverInformationSyncLock)
            {
                if (receiverInformation != null)
                {
                    // The layout object is stored as given.
                    receiverInformation.PhysicalMonitorsLayout = layout;
                    changed = true;
                }
            }

            if (changed)
            {
                SignalReceiverInfoChanged();
            }
        }

        public void SetMonitorIdentificationVisibility(bool isVisible)
        {
            // Nothing happens when there is no media controller.
            mediaController?.SetMonitorIdentificationVisibility(isVisible);
        }

        /// <summary>
        /// Gets a string that represents how to enable or disable network redundancy. This depends on the currently running operating system.
        /// </summary>
        /// <param name="enableRedundancy">Indicates whether to enable or disable the network redundancy.</param>
        /// <returns>A localized string.</returns>
        public string GetHowToEnableDisableNetworkRedundancyDetails(bool enableRedundancy)
        {
            // Both strings are loaded, and the flag picks which one is returned.
            string enable = StringHelper.LoadString("NetworkBonding_EnableDetails");
            string disable = StringHelper.LoadString("NetworkBonding_DisableDetails");

            return enableRedundancy ? enable : disable;
        }

        /// <summary>
        /// Requests that the remote OSD be show or hidden.
        /// </summary>
        /// <param name="show">Whether to show the OSD.</param>
        /// <param name="hide">Whether to hide the OSD.</param>
        /// <returns>The result.</returns>
        public Result RemoteInvokeOsd(bool show, bool hide)
        {
            // Exactly one of show and hide must be true: both give InvalidParameter and neither
            // gives Failure.
            if (show && hide)
            {
                return new Result(ResultValue.InvalidParameter, $"{nameof(RemoteInvokeOsd)}", "Cannot show and hide the OSD at the same time.");
            }
            else if (!show && !hide)
            {
                return new Result(ResultValue.Failure, $"{nameof(RemoteInvokeOsd)}");
            }

            if (show)
            {
                ShowOSD();
            }

            if (hide)
            {
                HideOSD();
            }

            return new Result(ResultValue.Success, $"{nameof(RemoteInvokeOsd)}");
        }

        /// <summary>
        /// Returns the dictionary containing the layout regions of each layout defined by its id.
        /// </summary>
        public Dictionary<int, DisplayOutputLayoutRegions> GetAllDisplayOutputLayoutRegions()
        {
            // The field itself is returned, not a copy, so changes a caller makes affect the
            // receiver's own dictionary.
            return layoutRegionsByLayoutId;
        }

    }
}
