/*
 * Keeps the receiver's aggregations (named connection mappings from display outputs to streams) in
 * a shared list, validates and changes them on request, and filters them for the logged-in user
 * and current monitor layout. Public calls change state under SyncLock, then enqueue a payload
 * paired with an ActionCode on a priority queue. ProcessConsumption later dispatches each entry to
 * save or delete files, refilter, or raise events. Credentials, physical layout and authorized
 * transmitters arrive through change handlers and the same queue, and each change triggers a
 * refilter. Per-user aggregations loaded from files are merged in for the logged-in user, and
 * MigrateAggregations moves them into the shared list.
 */
using AppAndDevice;
using Solnerel.Types;
using NLog;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities.Device;
using Utilities.Internal.Shared;
using Credentials = KVMClient.Credentials;

namespace Solnerel.Rx
{
    /// <summary>
    /// The base is built around a priority queue whose entries carry plain objects, so every piece
    /// of queued work is a boxed value or tuple that ProcessConsumption recognises by its runtime
    /// type.
    /// </summary>
    public sealed class AggregationsController : Solnerel.Device.ControllerBase<
        EventArgs<List<AggregationConfigDetails>>,
        Solnerel.Device.AggregationPriority,
        object>
        , Solnerel.Device.Interfaces.IAggregationController
        , Solnerel.Device.Interfaces.IAggregationControllerClient
        , Solnerel.Device.Interfaces.IAggregationControllerEvents
    {

        /// <summary>
        /// Second element of the tuples put on the queue; it tells ProcessConsumption what to do
        /// with the first element. Unknown is the zero default and is never enqueued by this class.
        /// </summary>
        public enum ActionCode
        {
            Unknown = 0,
            SignalFilteredAggregationsChanged,
            SignalAggregationsChanged,
            SignalUserAggregationsChanged,
            Filter,
            Save,
            Delete,
            DeleteUserAggregations
        }

        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Fixed at construction and used only to validate mappings, so the dual-unit rule in
        /// IsConnectionMappingValidForConnection never changes for an instance.
        /// </summary>
        private readonly Solnerel.Types.DetailedDeviceType detailedDeviceType;
        /// <summary>
        /// Null until the first authentication entry is consumed; while null, FilterAggregations
        /// does nothing and SaveToFile writes to the shared location.
        /// </summary>
        private Credentials currentLoggedInUserCredentials;
        /// <summary>
        /// Last layout taken from RxSettings; FilterAggregations keeps only outputs listed here,
        /// and does nothing while it is null.
        /// </summary>
        private PhysicalMonitorsLayout latestPhysicalMonitorsLayout;
        /// <summary>
        /// Read by Add and Update to decide whether mappings are converted, and by the filter,
        /// where manual mode keeps every stream regardless of authorization.
        /// </summary>
        private OperationalMode operationalMode;
        /// <summary>
        /// Shared (non-user) aggregations, looked up by Uuid; GetList turns them into
        /// AggregationConfigDetails for every snapshot that is signalled or filtered.
        /// </summary>
        private readonly List<AggregationConfigurationSaved> savedAggregations = new List<AggregationConfigurationSaved>(11);
        /// <summary>
        /// Per-user aggregations keyed by user name, filled from files in Load;
        /// RetrieveAllAggregations appends the logged-in user's list to the shared ones.
        /// </summary>
        private Dictionary<string, List<AggregationConfigDetails>> aggregationsPerUser = new Dictionary<string, List<AggregationConfigDetails>>(11);

        private HashSet<string> latestAllowedUnits = new HashSet<string>();
        /// <summary>
        /// Transmitter ids the logged-in user may view; a stream survives filtering only if its
        /// Uuid is in this set, unless the mode is manual.
        /// </summary>
        private HashSet<string> latestTransmitterAuthorizedForLoggedInUser = new HashSet<string>();

        public AggregationsController(OperationalMode operationalMode, Solnerel.Types.DetailedDeviceType detailedDeviceType)
            : base(new Solnerel.Device.BasicImplementationQueue<Solnerel.Device.AggregationPriority, object>())
        {
            this.operationalMode = operationalMode;
            this.detailedDeviceType = detailedDeviceType;

            // Load runs during construction, so its queued signals are in the queue before any
            // caller can subscribe to the events.
            Load();
        }

        public event EventHandler<EventArgs<List<AggregationConfigDetails>>> FilteredAggregationsChanged;

        public event EventHandler<EventArgs<Dictionary<string, List<AggregationConfigDetails>>>> UserAggregationsChanged;

        protected override string ControllerTag => "[Aggregation]";

        private Utilities.Device.FileManager FileManager => Utilities.Device.FileManager.Instance;

        /// <summary>
        /// Checks a mapping before Add or Update stores it. A null mapping, a null layout
        /// dictionary or any null layout is InvalidArgument. On a dual unit any DoublePane output
        /// is NotSupported. Otherwise DoublePane is rejected only on Dvi2 and Hdmi2; for example
        /// {Dvi1: DoublePane, Hdmi2: SinglePane} succeeds, while {Hdmi2: DoublePane} fails.
        /// </summary>
        public static Result IsConnectionMappingValidForConnection(Solnerel.Types.DetailedDeviceType detailedDeviceType, Solnerel.Types.ConnectionMapping connectionMapping)
        {
            if (connectionMapping?.DisplayOutputLayoutById == null)
            {
                return new Result(ResultValue.InvalidArgument, nameof(IsConnectionMappingValidForConnection), nameof(connectionMapping));
            }

            if (connectionMapping.DisplayOutputLayoutById.Any(dl => dl.Value == null))
            {
                return new Result(ResultValue.InvalidArgument, nameof(IsConnectionMappingValidForConnection), "Connection mapping has null layout.");
            }

            // Lazy query; it is enumerated again by Any and by the loop below, each time over the
            // same dictionary.
            IEnumerable<KeyValuePair<RxDisplayOutputId, DisplayOutputLayout>> doublePane = connectionMapping.DisplayOutputLayoutById.Where(dl => dl.Value?.Layout == DisplayOutputLayoutType.DoublePane);
            if (detailedDeviceType.IsDual())
            {
                if (doublePane.Any())
                {
                    return new Result(ResultValue.NotSupported, nameof(IsConnectionMappingValidForConnection), $"DisplayOutputLayoutType {DisplayOutputLayoutType.DoublePane} not allowed on dual unit.");
                }
                return new Result(ResultValue.Success);
            }

            foreach (KeyValuePair<RxDisplayOutputId, DisplayOutputLayout> kv in doublePane)
            {
                // The Layout test repeats the filter above, so any DoublePane entry on Dvi2 or
                // Hdmi2 ends the check with the first such output found.
                if ((kv.Key == RxDisplayOutputId.RxDisplayOutputIdDvi2 && kv.Value.Layout == DisplayOutputLayoutType.DoublePane)
                    || (kv.Key == RxDisplayOutputId.RxDisplayOutputIdHdmi2 && kv.Value.Layout == DisplayOutputLayoutType.DoublePane))
                {
                    return new Result(ResultValue.NotSupported, nameof(IsConnectionMappingValidForConnection), $"DisplayOutputLayoutType {DisplayOutputLayoutType.DoublePane} allowed only on {RxDisplayOutputId.RxDisplayOutputIdDvi1} and {RxDisplayOutputId.RxDisplayOutputIdHdmi}.");
                }
            }

            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Adds a new shared aggregation under aggregationId. A duplicate id returns
        /// FileAlreadyExists and an invalid mapping returns the validation result, with nothing
        /// stored in either case. On success the list and its diagnostic text are updated at once,
        /// while the file save, the refilter and the change event are only queued.
        /// </summary>
        public Result AddAggregation(string aggregationId, string name, ConnectionMapping mapping)
        {
            Result result = null;
            lock (SyncLock)
            {
                AggregationConfigurationSaved config = this.savedAggregations.FirstOrDefault(c => c.Uuid == aggregationId);
                if (config == null)
                {

                    Result connectionMappingResult = IsConnectionMappingValidForConnection(this.detailedDeviceType, mapping);
                    // Result is tested directly as a condition here, so success of the validation
                    // decides the branch.
                    if (connectionMappingResult)
                    {
                        Log.Debug($"Adding aggregation: Name={name} ID={aggregationId}");
                        // In manual mode the mapping is stored after ConvertToAutoUuid; in other
                        // modes it is stored as given.
                        var convertedMapping = this.operationalMode == OperationalMode.OperationalModeManual
                            ? mapping.ConvertToAutoUuid()
                            : mapping;
                        var newConfig = new AggregationConfigurationSaved(name, convertedMapping, aggregationId);
                        this.savedAggregations.Add(newConfig);
                        // Publishes a numbered text rendering of the whole list (see ListToString)
                        // under a fixed key each time the list changes.
                        WriterAccess.Instance.AddOrUpdate(@"Controller.AggregationsController.savedAggregations", ListToString(this.savedAggregations));
                        EnqueueItem((newConfig, ActionCode.Save), Solnerel.Device.AggregationPriority.AggregationPriorityLow);
                        // One snapshot is shared by the Filter and SignalAggregationsChanged
                        // entries; Filter ignores it and rebuilds its own list when consumed.
                        List<AggregationConfigDetails> baseChanges = GetList();
                        EnqueueItem((baseChanges, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityMedium);
                        EnqueueItem((baseChanges, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);

                        result = new Result(ResultValue.Success);
                    }
                    else
                    {
                        Log.Warn($"Add aggregation id={aggregationId} failed with result {connectionMappingResult}.");
                        result = connectionMappingResult;
                    }
                }
                else
                {
                    Log.Debug($"Unable to add aggregation id={aggregationId}, it already exists.");
                    result = new Result(ResultValue.FileAlreadyExists, "Unable to add " + aggregationId + ", it already exists.");
                }
            }
            return result;
        }

        public Result DeleteAggregation(string aggregationId)
        {
            return DeleteAggregationInternal(aggregationId);
        }

        /// <summary>
        /// Replaces the name and mapping of an existing aggregation while keeping its id. A missing
        /// id returns FileNotFound and an invalid mapping returns the validation result. The new
        /// entry takes the old one's position, then the same save, filter and signal entries as
        /// AddAggregation are queued.
        /// </summary>
        public Result UpdateAggregation(string aggregationId, string name, ConnectionMapping mapping)
        {
            Result result = null;
            lock (SyncLock)
            {
                AggregationConfigurationSaved config = this.savedAggregations.FirstOrDefault(c => c.Uuid == aggregationId);
                if (config != null)
                {

                    Result connectionMappingResult = IsConnectionMappingValidForConnection(this.detailedDeviceType, mapping);
                    if (connectionMappingResult)
                    {
                        // Logs the name held before the update, not the new one.
                        Log.Debug($"Updating aggregation: Name={config.Name} ID={aggregationId}");
                        var convertedMapping = this.operationalMode == OperationalMode.OperationalModeManual
                            ? mapping.ConvertToAutoUuid()
                            : mapping;
                        var newConfig = new AggregationConfigurationSaved(name, convertedMapping, aggregationId);
                        // The entry was just found under the same lock, so the index search finds
                        // it again; the else branch returns FileAlreadyExists.
                        int index = this.savedAggregations.FindIndex(m => m.Uuid == aggregationId);
                        if (index >= 0)
                        {
                            this.savedAggregations[index] = newConfig;
                            WriterAccess.Instance.AddOrUpdate(@"Controller.AggregationsController.savedAggregations", ListToString(this.savedAggregations));
                            result = new Result(ResultValue.Success);
                            EnqueueItem((newConfig, ActionCode.Save), Solnerel.Device.AggregationPriority.AggregationPriorityLow);
                            List<AggregationConfigDetails> baseChanges = GetList();
                            EnqueueItem((baseChanges, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityMedium);
                            EnqueueItem((baseChanges, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
                        }
                        else
                        {
                            Log.Debug($"Failed to update aggregation id={aggregationId}, index {index} out of range.");
                            result = new Result(ResultValue.FileAlreadyExists);
                        }
                    }
                    else
                    {
                        Log.Warn($"Add aggregation id={aggregationId} failed with result {connectionMappingResult}.");
                        result = connectionMappingResult;
                    }
                }
                else
                {
                    Log.Debug($"Unable to update aggregation id={aggregationId}, configuration file not found");
                    result = new Result(ResultValue.FileNotFound, "Unable to edit " + aggregationId + ", configuration file not found. ");
                }
            }
            return result;
        }

        /// <summary>
        /// Drops every per-user aggregation from memory at once and leaves the file removal to the
        /// consumer. A deep clone of each user's list is taken before the dictionary is cleared, so
        /// the queued DeleteUserAggregations entry still knows which names and folders to remove.
        /// Always returns Success.
        /// </summary>
        public Result DeleteAllLocalAggregations()
        {
            Log.Debug("Deleting all local aggregations");
            lock (SyncLock)
            {
                var userAggregations = new Dictionary<string, List<AggregationConfigDetails>>();
                foreach (var user in this.aggregationsPerUser)
                {
                    userAggregations.Add(user.Key, user.Value.DeepClone());
                }
                this.aggregationsPerUser.Clear();
                // Removes every diagnostic key written per user in Load, since they all share this
                // prefix.
                WriterAccess.Instance.RemoveAllBeginningWith("Controller.AggregationsController.aggregationsPerUser");
                EnqueueItem((userAggregations, ActionCode.DeleteUserAggregations), Solnerel.Device.AggregationPriority.AggregationPriorityHighest);
                EnqueueItem((userAggregations, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
            }

            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// Makes the shared list match aggregationsList by id: ids missing from the input are
        /// deleted, new ids are added, and ids whose Name or ConnectionMapping differ (compared
        /// with !=) are updated. For example, existing {A, B} and input {B with a new name, C} give
        /// delete A, add C, update B. The calls re-enter SyncLock on the same thread, which lock
        /// allows, and every sub-result goes into the returned AggregateResult.
        /// </summary>
        public Result ReplaceAllAggregations(List<AggregationConfigDetails> aggregationsList)
        {
            List<Result> result = new List<Result>();
            lock (SyncLock)
            {
                var existingList = GetList();
                var toDeleteList = existingList.Where(n => !aggregationsList.Any(c => c.Id == n.Id)).ToList();

                var toAddList = new List<AggregationConfigDetails>();
                var toUpdateList = new List<AggregationConfigDetails>();

                foreach (var config in aggregationsList)
                {
                    var localFile = existingList.FirstOrDefault(c => c.Id == config.Id);
                    if (localFile != null)
                    {
                        if (localFile.Name != config.Name || localFile.ConnectionMapping != config.ConnectionMapping)
                        {
                            Log.Debug($"Update required for {localFile.Name} - {localFile.Id}");
                            toUpdateList.Add(config);
                        }
                        else
                        {
                            Log.Debug($"No update necessary for {localFile.Name} - {localFile.Id}");
                        }
                    }
                    else
                    {
                        toAddList.Add(config);
                    }
                }

                // Deletes run before adds, so an id cannot be both removed and added in one pass;
                // the three lists are disjoint by construction.
                foreach (var toDelete in toDeleteList)
                {
                    Log.Debug($"Deleting {toDelete.Name} - {toDelete.Id}");
                    result.Add(DeleteAggregation(toDelete.Id));
                }

                foreach (var toAdd in toAddList)
                {
                    Log.Debug($"Adding {toAdd.Name} - {toAdd.Id}");
                    result.Add(AddAggregation(toAdd.Id, toAdd.Name, toAdd.ConnectionMapping));
                }

                foreach (var toUpdate in toUpdateList)
                {
                    Log.Debug($"Updating {toUpdate.Name} - {toUpdate.Id}");
                    result.Add(UpdateAggregation(toUpdate.Id, toUpdate.Name, toUpdate.ConnectionMapping));
                }

                // Each Delete, Add and Update call above has already queued its own refilter and
                // signal; this queues one more pair built from the final list.
                if (toDeleteList.Count > 0 || toAddList.Count > 0 || toUpdateList.Count > 0)
                {
                    List<AggregationConfigDetails> baseChanges = GetList();
                    EnqueueItem((baseChanges, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityMedium);
                    EnqueueItem((baseChanges, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
                    // With no shared aggregations left, the empty list is also sent to the
                    // filtered listeners directly, which reaches them even when FilterAggregations
                    // returns early for lack of layout or credentials.
                    if (this.savedAggregations.Count == 0)
                    {
                        EnqueueItem((baseChanges, ActionCode.SignalFilteredAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityNormal);
                    }
                }
            }

            string className = $"Receiver.{nameof(ReplaceAllAggregations)}";
            return new AggregateResult(
                        new Result(
                            AggregateResult.AreAllSuccess(result) ? ResultValue.Success : ResultValue.Failure,
                            className),
                        result
                    );
        }

        /// <summary>
        /// Removes every shared aggregation. Each delete is done with signalChange false, so only
        /// one refilter and one change signal are queued at the end instead of one pair per
        /// aggregation. The snapshot of ids is taken under the lock, and each delete takes the lock
        /// again.
        /// </summary>
        public Result DeleteAllAggregations()
        {
            List<Result> result = new List<Result>();
            List<AggregationConfigDetails> localAggregations = null;
            lock (SyncLock)
            {
                localAggregations = GetList();
            }
            foreach (var config in localAggregations)
            {
                result.Add(DeleteAggregationInternal(config.Id, signalChange: false));
            }

            bool allSuccesses = AggregateResult.AreAllSuccess(result);
            // Built after all deletes, so this list holds whatever the individual deletes left
            // behind.
            List<AggregationConfigDetails> baseChanges = GetList();
            EnqueueItem((baseChanges, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
            EnqueueItem((baseChanges, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityMedium);

            string className = $"Receiver.{nameof(DeleteAllAggregations)}";
            return new AggregateResult(
                        new Result(
                            allSuccesses ? ResultValue.Success : ResultValue.Failure,
                            className),
                        result
                    );
        }

        /// <summary>
        /// Copies each user's aggregations into the shared list with AddAggregation, keeping their
        /// ids. A name already used in the shared list, or by an earlier migrated entry, gets the
        /// owner appended; with "Desk" shared and user "bob" also owning "Desk", bob's becomes
        /// "Desk (from bob)". The per-user data is cleared by DeleteAllLocalAggregations only when
        /// every add succeeded.
        /// </summary>
        public Result MigrateAggregations()
        {
            Log.Debug("Migrating all user aggregations.");

            HashSet<string> localNamesList = new HashSet<string>();

            List<AggregationConfigDetails> baseAggregations;
            lock (SyncLock)
            {
                baseAggregations = GetList();
            }

            foreach (var localAgg in baseAggregations)
            {
                localNamesList.Add(localAgg.Name);
            }

            // The per-user lists are deep-cloned so that renaming below changes only the clones
            // and not the lists held in aggregationsPerUser.
            var userAggregations = new Dictionary<string, List<AggregationConfigDetails>>(this.aggregationsPerUser.Count);
            foreach (var user in this.aggregationsPerUser)
            {
                userAggregations.Add(user.Key, user.Value.DeepClone());
            }

            var result = new List<Result>();

            foreach (var userAggregation in userAggregations)
            {
                foreach (var aggregation in userAggregation.Value)
                {
                    Log.Debug($"Migrating user aggregation: {userAggregation.Key} {aggregation.Name} {aggregation.Id}");
                    if (localNamesList.Contains(aggregation.Name))
                    {
                        string oldName = aggregation.Name;
                        aggregation.Name = aggregation.Name + " (from " + userAggregation.Key + ")";
                        Log.Debug("Name conflict...renaming " + oldName + " to " + aggregation.Name);
                    }
                    // The final name is recorded so later users' aggregations are checked against
                    // it as well.
                    localNamesList.Add(aggregation.Name);
                    result.Add(AddAggregation(aggregation.Id, aggregation.Name, aggregation.ConnectionMapping));
                }
            }

            if (AggregateResult.AreAllSuccess(result))
            {
                DeleteAllLocalAggregations();
            }

            // The result label uses the ReplaceAllAggregations name, as the code stands.
            string className = $"Receiver.{nameof(ReplaceAllAggregations)}";
            return new AggregateResult(
                        new Result(
                            AggregateResult.AreAllSuccess(result) ? ResultValue.Success : ResultValue.Failure,
                            className),
                        result
                    );
        }

        /// <summary>
        /// Reacts to a change of operational mode in CommonInformation and ignores any other event
        /// argument type. Switching into manual mode deletes every shared aggregation
        /// synchronously, inside the lock, before the new mode is stored; a change to any other
        /// mode only stores it.
        /// </summary>
        public void CommonInformationChangedHandler(object sender, EventArgs e) // <Types.CommonInformation>
        {
            if (e is EventArgs<Solnerel.Types.CommonInformation> args)
            {
                lock (this.SyncLock)
                {
                    var newOperationalMode = args.Value.OperationalMode;
                    if (this.operationalMode != newOperationalMode)
                    {
                        if (newOperationalMode == OperationalMode.OperationalModeManual)
                        {
                            DeleteAllAggregations();
                        }
                        this.operationalMode = newOperationalMode;
                    }
                }
            }
        }

        /// <summary>
        /// The handlers below do no work on the caller's thread: they queue the payload, and the
        /// matching Update method runs when ProcessConsumption handles the entry.
        /// </summary>
        public void RxInfoChangedHandler(object sender, EventArgs e)
        {
            EnqueueItem((e as EventArgs<Solnerel.Types.RxInformation>).Value, Solnerel.Device.AggregationPriority.AggregationPriorityLowNormal);
        }

        public void RxSettingsChangedHandler(object sender, EventArgs e)
        {
            EnqueueItem((e as EventArgs<Solnerel.Types.RxSettings>).Value, Solnerel.Device.AggregationPriority.AggregationPriorityLowest);
        }

        public void AuthenticationChangedHandler(object s, EventArgs e) // <Utilities.Device.CredentialsExt>
        {
            EnqueueItem((e as EventArgs<Utilities.Device.CredentialsExt>).Value, Solnerel.Device.AggregationPriority.AggregationPriorityLower);
        }

        /// <summary>
        /// Runs one queued entry, choosing the branch by the runtime type of its value: settings,
        /// information and credentials objects update cached state, and tuples are split on their
        /// payload type and then on the ActionCode. Any combination not listed is only logged as a
        /// warning. The queue length is published first so diagnostics show the backlog.
        /// </summary>
        protected override void ProcessConsumption(Solnerel.Device.ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.AggregationsController.QueueCount", Queue.Count);

            switch (entry.Value)
            {
                case Types.CommonSettings commonSettings: UpdateFromCommonSettings(commonSettings); break;
                case Types.RxSettings rxSettings: UpdateFromRxSettings(rxSettings); break;
                case Types.RxInformation rxInformation: UpdateFromRxInformation(rxInformation); break;
                // Tuple patterns match on the element types, so a List of AggregationConfigDetails
                // and a List of AggregationConfigurationSaved go to different branches even with
                // the same ActionCode.
                case (List<AggregationConfigDetails> list, ActionCode actionCode):
                    switch (actionCode)
                    {
                        case ActionCode.SignalAggregationsChanged:
                            SignalBaseChanges(new EventArgs<List<AggregationConfigDetails>>(list));
                            break;
                        case ActionCode.SignalFilteredAggregationsChanged:
                            SignalFilteredAggregationsChanged(list);
                            break;
                        case ActionCode.Filter:
                            // The list carried with a Filter entry is not used; the filter
                            // rebuilds the list from the state current at consumption time.
                            FilterAllAggregations();
                            break;
                        default:
                            Log.Warn($"{ControllerTag} Unknown action request {entry} with {actionCode} - no processing done !");
                            break;
                    }
                    break;
                case (AggregationConfigurationSaved con, ActionCode actionCode):
                    switch (actionCode)
                    {
                        case ActionCode.Save:
                            SaveToFile(con);
                            break;
                        case ActionCode.Delete:
                            DeleteFile(con);
                            break;
                        default:
                            Log.Warn($"{ControllerTag} Unknown action request {entry} with {actionCode} - no processing done !");
                            break;
                    }
                    break;
                case (List<AggregationConfigurationSaved> list, ActionCode actionCode):
                    switch (actionCode)
                    {
                        case ActionCode.Save:
                            SaveAllToFiles(list);
                            break;
                        case ActionCode.Delete:
                            DeleteAllFiles(list);
                            break;
                        default:
                            Log.Warn($"{ControllerTag} Unknown action request {entry} with {actionCode} - no processing done !");
                            break;
                    }
                    break;
                // Per-user dictionaries reach this branch both for the user-changed signal and for
                // deleting users' files.
                case (Dictionary<string, List<AggregationConfigDetails>> users, ActionCode actionCode):
                    switch (actionCode)
                    {
                        case ActionCode.SignalUserAggregationsChanged:
                            SignalUserAggregationsChanged(users);
                            break;
                        case ActionCode.DeleteUserAggregations:
                            RemoveUserAggregations(users);
                            break;
                        default:
                            Log.Warn($"{ControllerTag} Unknown action request {entry} with {actionCode} - no processing done !");
                            break;
                    }
                    break;
                case Utilities.Device.CredentialsExt newCreds: UpdateCredentials(newCreds); break;
                default: Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !"); break;
            }
        }

        /// <summary>
        /// Every enqueue goes through here so the published queue count stays in step with the
        /// queue.
        /// </summary>
        private void EnqueueItem(object o, Solnerel.Device.AggregationPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.AggregationsController.QueueCount", Queue.Count);
        }

        /// <summary>
        /// Renders one item per line with a 1-based index, for example "1: a" and "2: b" for a list
        /// of two, using each item's ToString. An empty list gives an empty string.
        /// </summary>
        private string ListToString<T>(List<T> list)
        {

            var stringBuilder = new StringBuilder();
            var i = 1;

            foreach (var item in list)
            {
                stringBuilder.AppendLine($"{i}: {item}");
                i++;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Fills the shared list from the saved file, queues the initial aggregations-changed and
        /// filtered signals with that unfiltered list, then reads the per-user files. The per-user
        /// dictionary is replaced only if RetrieveLocalAggregations reports success, and a
        /// deep-cloned copy is queued for the user-changed signal.
        /// </summary>
        private void Load()
        {
            Log.Debug("Loading aggregations from file");
            var aggregations = FileManager.Load<List<AggregationConfigurationSaved>>();
            lock (this.SyncLock)
            {
                this.savedAggregations.AddRange(aggregations);
                WriterAccess.Instance.AddOrUpdate("Controller.AggregationsController.savedAggregations", ListToString(this.savedAggregations));

                List<AggregationConfigDetails> baseAggregations = GetList();
                EnqueueItem((baseAggregations, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
                EnqueueItem((baseAggregations, ActionCode.SignalFilteredAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityNormal);

                Dictionary<string, List<AggregationConfigDetails>> localAggregationsList;
                var resultCode = RetrieveLocalAggregations(out localAggregationsList);
                if (resultCode.IsSuccess)
                {
                    this.aggregationsPerUser = localAggregationsList;

                    var userAggregations = new Dictionary<string, List<AggregationConfigDetails>>(this.aggregationsPerUser.Count);
                    foreach (var user in this.aggregationsPerUser)
                    {
                        userAggregations.Add(user.Key, user.Value.DeepClone());
                        // One diagnostic key per user, built from the class and field names;
                        // DeleteAllLocalAggregations and RemoveUserAggregations remove these keys.
                        Utilities.Device.WriterAccess.Instance.AddOrUpdate($@"Controller.{nameof(AggregationsController)}.{nameof(this.aggregationsPerUser)}.[{user.Key}]", user.Value);
                    }
                    EnqueueItem((userAggregations, ActionCode.SignalUserAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityMediumHigh);
                }
            }
        }
        /// <summary>
        /// Builds a new list of AggregationConfigDetails from the shared aggregations, passing each
        /// mapping through DeepClone and skipping null entries. Callers hold SyncLock where they
        /// can, since the shared list can change on other threads.
        /// </summary>
        private List<AggregationConfigDetails> GetList()
        {
            var list = new List<AggregationConfigDetails>(this.savedAggregations.Count);
            foreach (var config in this.savedAggregations)
            {
                if (config != null)
                {
                    list.Add(new AggregationConfigDetails(config.Name, config.Uuid, config.ConnectionMapping.DeepClone() as ConnectionMapping));
                }
            }
            return list;
        }

        /// <summary>
        /// Saves under the logged-in user's name only when that user's per-user list already holds
        /// an aggregation with the same id; in every other case, including no user logged in, the
        /// shared location is used.
        /// </summary>
        private void SaveToFile(AggregationConfigurationSaved config)
        {
            Log.Debug($"Saving aggregation {config.Name}-{config.Uuid} to file");
            if (!string.IsNullOrWhiteSpace(this.currentLoggedInUserCredentials?.UserName) && this.aggregationsPerUser.TryGetValue(this.currentLoggedInUserCredentials.UserName, out var aggregations) && aggregations.Any(c => c.Id == config.Uuid))
            {
                FileManager.Save(config, this.currentLoggedInUserCredentials.UserName);
            }
            else
            {
                FileManager.Save(config, string.Empty, true);
            }
        }

        private void SaveAllToFiles(List<AggregationConfigurationSaved> configsList)
        {
            configsList.ForEach(c => SaveToFile(c));
        }

        /// <summary>
        /// Removal is by Uuid from the admin configuration store, which holds the shared
        /// aggregations written by SaveToFile.
        /// </summary>
        private void DeleteFile(AggregationConfigurationSaved config)
        {
            Log.Debug($"Deleting aggregation {config.Name}-{config.Uuid} file");
            FileManager.RemoveAdminAggregationConfiguration(config.Uuid);
        }

        private void DeleteAllFiles(List<AggregationConfigurationSaved> configsList)
        {
            configsList.ForEach(c => DeleteFile(c));
        }

        private Dictionary<string, List<AggregationConfigurationSaved>> RetrievePerUserAggregations()
        {
            return Utilities.Device.FileManager.Instance.RetrievePerUserAggregations();
        }

        /// <summary>
        /// Deletes the files of each listed user's aggregations by name, then that user's folder,
        /// and drops the user's diagnostic key. The parameter is the snapshot queued by
        /// DeleteAllLocalAggregations, not the field with the same name. It is cleared only when
        /// every removal succeeded, so listeners get an empty dictionary on full success and the
        /// remaining snapshot otherwise.
        /// </summary>
        private void RemoveUserAggregations(Dictionary<string, List<AggregationConfigDetails>> aggregationsPerUser)
        {
            var results = new List<Result>();
            foreach (var user in aggregationsPerUser)
            {
                foreach (var aggregation in user.Value)
                {
                    results.Add(FileManager.RemoveUserAggregationConfiguration(aggregation.Name, user.Key));
                }
                results.Add(FileManager.RemoveAggregationFolderForUser(user.Key));
                WriterAccess.Instance.Remove($@"Controller.{nameof(AggregationsController)}.{nameof(this.aggregationsPerUser)}.[{user.Key}]");
            }

            // With no users there are no results, and neither a refilter nor a signal happens.
            if (results.Count > 0)
            {
                FilterAllAggregations();
                if (AggregateResult.AreAllSuccess(results))
                {
                    aggregationsPerUser.Clear();
                }
                SignalUserAggregationsChanged(aggregationsPerUser);
            }
        }

        private void UpdateFromCommonSettings(Types.CommonSettings commonSettings)
        {
            // The set is replaced only when its contents differ; unlike the other updates this
            // does not refilter.
            if (!commonSettings.AllowedUnits.SetEquals(this.latestAllowedUnits))
            {
                this.latestAllowedUnits = commonSettings.AllowedUnits;
            }
        }

        private void UpdateFromRxSettings(Types.RxSettings rxSettings)
        {
            // A refilter happens only when the layout differs from the stored one by the !=
            // operator of PhysicalMonitorsLayout.
            if (this.latestPhysicalMonitorsLayout != rxSettings.PhysicalMonitorsLayout)
            {
                this.latestPhysicalMonitorsLayout = rxSettings.PhysicalMonitorsLayout;
                FilterAllAggregations();
            }
        }

        private void UpdateFromRxInformation(Types.RxInformation rxInformation)
        {
            // Compared by set contents, so a new set with the same transmitter ids does not cause
            // a refilter.
            if (!rxInformation.TransmittersAuthorizedForLoggedInUser.SetEquals(this.latestTransmitterAuthorizedForLoggedInUser))
            {
                this.latestTransmitterAuthorizedForLoggedInUser = rxInformation.TransmittersAuthorizedForLoggedInUser;
                FilterAllAggregations();
            }
        }

        /// <summary>
        /// Receives the CredentialsExt payload from the queue; storing it makes FilterAggregations
        /// and SaveToFile use this user from now on.
        /// </summary>
        private void UpdateCredentials(Credentials credentials)
        {
            Log.Debug("The current username: " + credentials.UserName);

            // A user has logged in.
            this.currentLoggedInUserCredentials = credentials;

            FilterAllAggregations();
        }

        /// <summary>
        /// Filters the current shared list plus the logged-in user's list; the result is delivered
        /// through SignalFilteredAggregationsChanged.
        /// </summary>
        private void FilterAllAggregations()
        {
            List<AggregationConfigDetails> aggregationsList = RetrieveAllAggregations();

            FilterAggregations(aggregationsList);
        }

        /// <summary>
        /// Returns the shared aggregations followed by the logged-in user's own, or just the shared
        /// ones when no user is logged in or the user has no entry.
        /// </summary>
        private List<AggregationConfigDetails> RetrieveAllAggregations()
        {
            string loggedInUserName = this.currentLoggedInUserCredentials?.UserName;
            // For domain users the lookup key is the name fragment followed by "@...", so per-user
            // lists of domain users are keyed that way.
            if (loggedInUserName.IsDomainUser())
            {
                loggedInUserName = loggedInUserName.UserNameFragment() + "@...";
            }

            List<AggregationConfigDetails> baseChanges = GetList();

            List<AggregationConfigDetails> localChanges;
            if (!string.IsNullOrWhiteSpace(loggedInUserName) && this.aggregationsPerUser.TryGetValue(loggedInUserName, out localChanges))
            {
                baseChanges.AddRange(localChanges);
            }

            return baseChanges;
        }

        /// <summary>
        /// Turns the per-user saved configurations into AggregationConfigDetails, one dictionary
        /// entry per user, with the mappings passed through as they are. A config with a blank Uuid
        /// gets a new Guid, so its id differs on every load. Always reports Success.
        /// </summary>
        private Result RetrieveLocalAggregations(out Dictionary<string, List<AggregationConfigDetails>> localAggregationsPerUser)
        {
            Dictionary<string, List<AggregationConfigurationSaved>> localConfigsList = RetrievePerUserAggregations();

            Dictionary<string, List<AggregationConfigDetails>> localList = new Dictionary<string, List<AggregationConfigDetails>>();
            foreach (var kv in localConfigsList)
            {
                localList.Add(kv.Key, new List<AggregationConfigDetails>());
                foreach (var config in kv.Value)
                {
                    var uuid = config.Uuid;
                    if (string.IsNullOrWhiteSpace(uuid))
                    {
                        uuid = Guid.NewGuid().ToString();
                    }
                    localList[kv.Key].Add(new AggregationConfigDetails(config.Name, uuid, config.ConnectionMapping));
                }
            }

            localAggregationsPerUser = localList;

            return new Result(ResultValue.Success);
        }

        /// <summary>
        /// A null list raises nothing; otherwise subscribers get the list and its text form is
        /// published for diagnostics.
        /// </summary>
        private void SignalFilteredAggregationsChanged(List<AggregationConfigDetails> aggregationsList)
        {
            if (aggregationsList == null)
            {
                return;
            }
            this.FilteredAggregationsChanged?.Invoke(this, new EventArgs<List<AggregationConfigDetails>>(aggregationsList));
            WriterAccess.Instance.AddOrUpdate("Controller.AggregationsController.FilteredAggregationsChanged", ListToString(aggregationsList));
        }

        private void SignalUserAggregationsChanged(Dictionary<string, List<AggregationConfigDetails>> aggregationsPerUser)
        {
            if (aggregationsPerUser == null)
            {
                return;
            }
            this.UserAggregationsChanged?.Invoke(this, new EventArgs<Dictionary<string, List<AggregationConfigDetails>>>(aggregationsPerUser));
        }

        /// <summary>
        /// Builds the view of aggregations for the current user and monitor layout, and does
        /// nothing while the list, the layout or the credentials are missing. Each aggregation is
        /// filtered on a deep clone of its mapping so the stored mapping stays unchanged. Outputs
        /// absent from the layout are removed; on present outputs, streams from transmitters the
        /// user may not view become Unused. An aggregation is kept only if some output remains.
        /// </summary>
        private void FilterAggregations(List<AggregationConfigDetails> aggregations)
        {
            if (aggregations == null || this.latestPhysicalMonitorsLayout == null || this.currentLoggedInUserCredentials == null)
            {
                return;
            }

            List<AggregationConfigDetails> result = new List<AggregationConfigDetails>();
            // Lazy and unsorted; Contains re-runs the Where over OrderedOutputs for each output
            // checked, skipping the None placeholder.
            IEnumerable<RxDisplayOutputId> currentRowLayoutCache = this.latestPhysicalMonitorsLayout.OrderedOutputs.Where(o => o != RxDisplayOutputId.RxDisplayOutputIdNone);
            HashSet<string> allowedTransmitters = this.latestTransmitterAuthorizedForLoggedInUser;
            foreach (var aggregationConfig in aggregations)
            {
                var configuration = aggregationConfig.ConnectionMapping;
                var clonedConfiguration = aggregationConfig.ConnectionMapping.DeepClone() as ConnectionMapping;

                var displayMap = configuration.DisplayOutputLayoutById;
                // Loops over the original mapping while removing entries only from the clone.
                foreach (var displayMapKVP in displayMap)
                {
                    if (currentRowLayoutCache.Contains(displayMapKVP.Key))
                    {
                        if (displayMap.TryGetValue(displayMapKVP.Key, out DisplayOutputLayout layout))
                        {
                            // Found this output in layout
                            bool anyRemaining = false;
                            // An empty single-pane output is kept as long as the user may view at
                            // least one transmitter, even though no stream in it passes the check.
                            if (layout.Layout == DisplayOutputLayoutType.SinglePane && layout.Streams.Count == 0 && allowedTransmitters.Count > 0)
                            {
                                // always add single pane frame.
                                anyRemaining = true;
                                Log.Debug($"AddOrUpdate {displayMapKVP.Key}=>{layout} from {aggregationConfig.Name}");
                                // The clone's entry is set to the layout object taken from the
                                // unfiltered mapping.
                                clonedConfiguration.DisplayOutputLayoutById[displayMapKVP.Key] = layout;
                            }

                            // Unused slots are skipped, and ToList fixes the set of streams before
                            // the clone's list is edited.
                            foreach (var stream in layout.Streams.Where(s => s != StreamId.Unused).ToList())
                            {
                                string uuid = stream.Uuid;
                                // Manual mode keeps every stream; otherwise the stream's Uuid must
                                // be in the authorized transmitter set.
                                if (allowedTransmitters.Contains(uuid)
                                    || this.operationalMode == OperationalMode.OperationalModeManual)
                                {
                                    anyRemaining = true;
                                    Log.Debug($"AddOrUpdate {displayMapKVP.Key}=>{layout} from {aggregationConfig.Name}");
                                    clonedConfiguration.DisplayOutputLayoutById[displayMapKVP.Key].Streams.AddIfNotExists(stream);
                                }
                                else
                                {
                                    Log.Debug($"Remove stream {stream} from {displayMapKVP.Key} of {aggregationConfig.Name}");
                                    int index = clonedConfiguration.DisplayOutputLayoutById[displayMapKVP.Key].Streams.IndexOf(stream);
                                    // The slot is set to Unused rather than removed, so the
                                    // remaining streams keep their positions in the pane. For
                                    // example, streams [t1, t2] with only t1 allowed become [t1,
                                    // Unused].
                                    clonedConfiguration.DisplayOutputLayoutById[displayMapKVP.Key].Streams[index] = StreamId.Unused;
                                }
                            }

                            // When no stream passed and the empty single-pane rule did not apply,
                            // the whole output is dropped from the clone.
                            if (!anyRemaining)
                            {
                                Log.Debug($"Remove {displayMapKVP.Key} from {aggregationConfig.Name}");
                                clonedConfiguration.DisplayOutputLayoutById.Remove(displayMapKVP.Key);
                            }
                        }
                        else
                        {
                            // output wasn't found in the layout - no streams assigned
                            Log.Debug($"AddOrUpdate {displayMapKVP.Key}=>none from {aggregationConfig.Name}");
                            clonedConfiguration.DisplayOutputLayoutById[displayMapKVP.Key] = null;
                        }
                    }
                    else
                    {
                        Log.Debug($"Remove {displayMapKVP.Key} from {aggregationConfig.Name}");
                        clonedConfiguration.DisplayOutputLayoutById.Remove(displayMapKVP.Key);
                    }
                }

                // For example, a mapping with outputs Dvi1 and Dvi2 under a layout listing only
                // Dvi1 keeps just Dvi1; if Dvi1 then loses all streams too, the aggregation is
                // left out of the result.
                if (clonedConfiguration.DisplayOutputLayoutById.Count > 0)
                {
                    result.Add(new AggregationConfigDetails(aggregationConfig.Name, aggregationConfig.Id, clonedConfiguration));
                }

            }

            SignalFilteredAggregationsChanged(result);
        }

        /// <summary>
        /// Shared body of DeleteAggregation and DeleteAllAggregations. The entry is removed from
        /// memory at once and its file deletion is queued. With signalChange true a refilter and
        /// change signal are queued as well; DeleteAllAggregations passes false and queues them
        /// once itself. A missing id returns Unknown, and a failed removal returns
        /// FileAlreadyExists.
        /// </summary>
        private Result DeleteAggregationInternal(string aggregationId, bool signalChange = true)
                {
                    Result result = null;
                    lock (SyncLock)
                    {
                        AggregationConfigurationSaved config = this.savedAggregations.FirstOrDefault(c => c.Uuid == aggregationId);
                        if (config != null)
                        {
                            Log.Debug($"Deleting aggregation: Name={config.Name} ID={config.Uuid}");
                            bool deleted = this.savedAggregations.Remove(config);
                            if (deleted)
                            {
                                WriterAccess.Instance.AddOrUpdate(@"Controller.AggregationsController.savedAggregations", ListToString(this.savedAggregations));
                                Log.Debug("Successfully removed aggregation " + config.Uuid + " from the list");
                                result = new Result(ResultValue.Success);
                                EnqueueItem((config, ActionCode.Delete), Solnerel.Device.AggregationPriority.AggregationPriorityLowHigh);

                                if (signalChange)
                                {
                                    List<AggregationConfigDetails> baseChanges = GetList();
                                    EnqueueItem((baseChanges, ActionCode.Filter), Solnerel.Device.AggregationPriority.AggregationPriorityMedium);
                                    EnqueueItem((baseChanges, ActionCode.SignalAggregationsChanged), Solnerel.Device.AggregationPriority.AggregationPriorityHigh);
                                }
                            }
                            else
                            {
                                Log.Debug("Failed to remove aggreagtion " + config.Uuid + " from the list");
                                result = new Result(ResultValue.FileAlreadyExists);
                            }
                        }
                        else
                        {
                            Log.Debug($"Unable to delete aggregation id={aggregationId}, configuration file not found");
                            return new Result(ResultValue.Unknown, "Unable to delete " + aggregationId + ", configuration file not found. ");
                        }
                    }

                    return result;
                }

    }


}
