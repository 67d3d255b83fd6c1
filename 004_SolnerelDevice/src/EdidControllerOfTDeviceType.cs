/*
 * Keeps the EDID settings of each display port, writes changes to the hardware through the
 * low-level front-end action, and reports and stores them. Both Set overloads and the TX settings
 * handler run UpdateEdidSettings under the sync lock. That method merges the request into the
 * current map and refuses a result in which every port would be empty and fixed. It writes the
 * changed entries and restores the previous map if the hardware refuses. On success it queues one
 * deep-cloned snapshot twice, and ProcessConsumption turns those items into the two events and a
 * saved list of fixed port indexes, which the constructor reads back.
 */
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;

namespace Solnerel.Device
{
    public class EdidController<TDeviceType> : ControllerBase<IDeepCloneable, EdidPriority, object>, IEdidController
        where TDeviceType : class
    {
        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        private readonly FileManager fileManager = FileManager.Instance;
        /// <summary>
        /// Live per-port settings, keyed by display port index; this is the map sent to the
        /// hardware, and the constructor replaces it when a saved index list exists.
        /// </summary>
        private readonly Dictionary<int, EdidSettings> currentEdidSettingsByDisplayPortIndex = new Dictionary<int, EdidSettings>();
        private readonly DetailedDeviceType detailedDeviceType;
        private readonly ILowLevelFrontEndAction lowLevelFrontEndAction;
        /// <summary>
        /// Budget from the last Set call that supplied one, starting at 0; it is passed to the
        /// hardware on every write, including writes from the overload without a budget.
        /// </summary>
        private int decodeBudget;
        /// <summary>
        /// Starts false; only a change of this flag triggers a forced re-send of the current
        /// settings.
        /// </summary>
        private bool isAdvancedDisplayModeEnabled;

        public event EventHandler<EventArgs<Dictionary<int, EdidSettings>>> EdidSettingsChanged;

        public event EventHandler<EventArgs<Dictionary<int, TDeviceType>>> EdidInfoChanged;

        public EdidController(DetailedDeviceType detailedDeviceType, ILowLevelFrontEndAction lowLevelFrontEndAction)
            : base(new BasicImplementationQueue<EdidPriority, object>())
        {
            this.detailedDeviceType = detailedDeviceType;
            this.lowLevelFrontEndAction = lowLevelFrontEndAction;
            // Loads the saved list of fixed port indexes; null means nothing was saved, so the
            // defaults go through the normal update path instead.
            List<int> savedEdidIndexes = fileManager.Load<List<int>>(null, null, DetailedDeviceType.Unknown, false);
            Dictionary<int, EdidSettings> defaultSettings = this.lowLevelFrontEndAction.GetEdidSettings(detailedDeviceType.VideoIOCount());
            if (savedEdidIndexes == null)
            {
                // The current map is still empty here, so every default entry counts as changed
                // and is written to the hardware; the result is not checked.
                Set(defaultSettings);
            }
            else
            {
                foreach (KeyValuePair<int, EdidSettings> edidSettings in defaultSettings)
                {
                    // A port is marked fixed only if its index is in the saved list; saved indexes
                    // with no matching default port are ignored.
                    edidSettings.Value.IsFixed = savedEdidIndexes.Contains(edidSettings.Key);
                }
                // Defaults are adopted directly without a hardware write, but the signal and save
                // items are still queued so listeners and the stored list match the map.
                currentEdidSettingsByDisplayPortIndex = defaultSettings;
                Dictionary<int, EdidSettings> dict = GetEdidSettingsClone();
                Queue.EnqueueItem((dict, ActionCode.SignalEdidChanged), EdidPriority.SignalEdidChanged);
                Queue.EnqueueItem((dict, ActionCode.SaveEdid), EdidPriority.SaveEdid);
            }
        }

        #region Public methods

        /// <summary>
        /// With a budget, ports that are currently fixed keep their settings even if the request
        /// marks them not fixed, and the stored budget is replaced.
        /// </summary>
        public AggregateResult Set(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex, int decodeBudget)
        {
            lock (SyncLock)
            {
                return UpdateEdidSettings(edidSettingsByDisplayPortIndex, decodeBudget);
            }
        }

        /// <summary>
        /// Without a budget, fixed ports can be overwritten and the stored budget stays as it is.
        /// </summary>
        public AggregateResult Set(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex)
        {
            lock (SyncLock)
            {
                return UpdateEdidSettings(edidSettingsByDisplayPortIndex, null);
            }
        }

        /// <summary>
        /// Acts only when the advanced display mode flag actually changes; the returned result is
        /// discarded.
        /// </summary>
        public void TxSettingsControllerChangedHandler(object sender, EventArgs<TxSettings> e)
        {
            lock (SyncLock)
            {
                if (isAdvancedDisplayModeEnabled != e.Value.IsAdvancedDisplayModesEnabled)
                {
                    isAdvancedDisplayModeEnabled = e.Value.IsAdvancedDisplayModesEnabled;
                    Log.Debug($"Advanced display mode is {(isAdvancedDisplayModeEnabled ? "enabled" : "disabled")}");
                    // Re-sends the current map with the stored budget and the comparison skipped,
                    // so every port counts as changed and the hardware write always happens.
                    UpdateEdidSettings(currentEdidSettingsByDisplayPortIndex, decodeBudget, true);
                }
            }
        }

        #endregion

        #region Protected methods

        protected override string ControllerTag => "[EDID]";

        protected override void ProcessConsumption(object entry)
        {
            // Only the tuples queued by this class are handled; anything else is logged and
            // dropped.
            if (entry is ValueTuple<Dictionary<int, EdidSettings>, ActionCode> tuple)
            {
                Dictionary<int, EdidSettings> dict = tuple.Item1;
                switch (tuple.Item2)
                {
                    case ActionCode.SignalEdidChanged:
                        EdidSettingsChanged?.Invoke(this, new EventArgs<Dictionary<int, EdidSettings>>(dict));
                        SignalEdidInfoChanges(dict);
                        break;
                    case ActionCode.SaveEdid:
                        // Example: {0: fixed, 1: not fixed, 2: fixed} saves [0, 2]; with no fixed
                        // port an empty list is written, so an older saved list is cleared.
                        bool hasAtLeastOneIndexToSave = dict.Values.Any(e => e.IsFixed);
                        if (hasAtLeastOneIndexToSave)
                        {
                         var indexesToSave =  dict.Where(pairW => pairW.Value.IsFixed).Select(pairS => pairS.Key).ToList();  
                            fileManager.Save<List<int>>(indexesToSave, null, false);
                        }
                        else
                        {
                            fileManager.Save<List<int>>(new List<int>(), null, false);
                        }
                        break;
                }
            }
            else
            {
                // not expected !
                Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Merges, validates, writes to the hardware and queues the notifications; with
        /// skipEdidComparison every requested port is written even when unchanged.
        /// </summary>
        private AggregateResult UpdateEdidSettings(Dictionary<int, EdidSettings> edidSettingsByInputPort, int? decodeBudget, bool skipEdidComparison = false)
        {
            using IntervalWatch watch = new IntervalWatch();
            // Checked before the lock, so nothing is changed for a null or empty request.
            if (edidSettingsByInputPort == null || edidSettingsByInputPort.Count == 0)
            {
                return new AggregateResult(ResultValue.ParameterError, "EDID settings by input port can't null or empty");
            }
            bool edidChanged = false;
            lock (SyncLock)
            {
                if (decodeBudget.HasValue)
                {
                    // Update only non fixed EDID when decode budget parameter is specified
                    foreach (KeyValuePair<int, EdidSettings> currentEdidByPort in currentEdidSettingsByDisplayPortIndex)
                    {
                        // Example: port 1 is currently fixed and the request has port 1 not fixed,
                        // so the request entry is replaced by the current one; this changes the
                        // caller's dictionary.
                        if (currentEdidByPort.Value.IsFixed && edidSettingsByInputPort.TryGetValue(currentEdidByPort.Key, out EdidSettings currentSettings) && !currentSettings.IsFixed)
                        {
                            edidSettingsByInputPort[currentEdidByPort.Key] = currentEdidByPort.Value;
                        }
                    }

                    // The budget is stored before validation, so it stays updated even if the
                    // request is refused below.
                    if (this.decodeBudget != decodeBudget.Value)
                    {
                        this.decodeBudget = decodeBudget.Value;
                    }
                }

                // Update the dict
                Dictionary<int, EdidSettings> inputEdid = new Dictionary<int, EdidSettings>(currentEdidSettingsByDisplayPortIndex);
                // This merged copy is used only for the all-empty check; the request itself drives
                // the update.
                foreach (KeyValuePair<int, EdidSettings> p in edidSettingsByInputPort)
                {
                    inputEdid[p.Key] = p.Value;
                }
                // Check if not all EDIDs are empty
                if (inputEdid.All(edidSettings => edidSettings.Value == null ||
                                                  (edidSettings.Value.Information.Edid?.SequenceEqual(EdidInformation.EmptyEDID) ?? true) &&
                                                  edidSettings.Value.IsFixed))
                {
                    // Refused when every merged port is null, or has a null or empty EDID and is
                    // fixed; e.g. two fixed ports with empty EDIDs fail, while one port with real
                    // EDID data passes.
                    return new AggregateResult(ResultValue.GenericFailure, nameof(Set), "Cannot deactivate all monitors.");
                }
                // Dictionary with only those Edids that are to be updated
                Dictionary<int, EdidSettings> edidsToBeUpdated = edidSettingsByInputPort.ToDictionary(p => p.Key, p =>
                {
                    // A null request entry is turned into settings with the empty EDID.
                    return p.Value ?? new EdidSettings { Information = new EdidInformation(EdidInformation.EmptyEDID) };
                });

                // Shallow copy for rollback; the loop replaces entries instead of changing them,
                // so the old objects stay intact.
                Dictionary<int, EdidSettings> previousEdidSettings = new Dictionary<int, EdidSettings>(currentEdidSettingsByDisplayPortIndex);
                foreach (KeyValuePair<int, EdidSettings> edidEntry in edidsToBeUpdated)
                {
                    // The audio refresh is not operating atomically so update the audio first
                    //   then the video will update audio if there is an active update in the audio controller
                    lowLevelFrontEndAction.UpdateAudioEdidSettings(edidEntry.Value.Information);
                    // An entry is skipped when its fixed flag and EDID bytes match the stored
                    // ones, unless comparison is skipped; the audio update above still runs for
                    // skipped entries.
                    if (currentEdidSettingsByDisplayPortIndex.TryGetValue(edidEntry.Key, out EdidSettings current) &&
                        (current.IsFixed == edidEntry.Value.IsFixed) &&
                        !skipEdidComparison &&
                        current.Information.Edid.SequenceEqual(edidEntry.Value.Information.Edid))
                    {
                        continue;
                    }
                    // Stores a deep clone so later changes to the caller's objects don't reach the
                    // stored state.
                    currentEdidSettingsByDisplayPortIndex[edidEntry.Key] = edidEntry.Value.DeepClone() as EdidSettings;
                    edidChanged = true;
                }

                if (edidChanged)
                {
                    // Logs the parameter, which is null for the overload without a budget, while
                    // the hardware receives the stored budget.
                    Log.Info($"Decoding budget used for EDID filtering: {decodeBudget} EDID comparison was {(skipEdidComparison ? "skipped" : "made")}");
                    // If the hardware rejects the settings, the previous stored state is restored
                    // and a failure is returned.
                    if (lowLevelFrontEndAction.SetEdidSettings(currentEdidSettingsByDisplayPortIndex, this.decodeBudget))
                    {
                        // One snapshot is shared by both queue items, so the signalled and saved
                        // data are the same.
                        Dictionary<int, EdidSettings> dict = GetEdidSettingsClone();
                        Queue.EnqueueItem((dict, ActionCode.SignalEdidChanged), EdidPriority.SignalEdidChanged);
                        Queue.EnqueueItem((dict, ActionCode.SaveEdid), EdidPriority.SaveEdid);
                    }
                    else
                    {
                        // Restores the map to the copy taken before the loop; the result then
                        // reports the rejection.
                        currentEdidSettingsByDisplayPortIndex.Clear();
                        foreach (KeyValuePair<int, EdidSettings> p in previousEdidSettings)
                        {
                            currentEdidSettingsByDisplayPortIndex[p.Key] = p.Value;
                        }
                        return new AggregateResult(ResultValue.GenericFailure, nameof(Set), "EDID settings were rejected by the hardware.");
                    }
                }
                else
                {
                    Log.Info("EDIDs have not changed");
                }
            }
            // Also returned when no entry changed, in which case nothing is written or queued.
            return new AggregateResult(ResultValue.Successful);
        }

        private void SignalEdidInfoChanges(Dictionary<int, EdidSettings> dict)
        {
            // An empty snapshot raises no EdidInfoChanged event.
            if (dict?.Count == 0)
            {
                return;
            }
            Dictionary<int, TDeviceType> dicResult = new Dictionary<int, TDeviceType>(dict.Count);
            foreach (KeyValuePair<int, EdidSettings> s in dict)
            {
                // A monitor counts as present when the port's EDID bytes differ from the empty
                // EDID.
                TxEdidInformation txEdidInformation = new TxEdidInformation
                {
                    IsFixed = s.Value.IsFixed,
                    IsMonitorPresent = !s.Value.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID),
                    Manufacturer = s.Value.Information.Manufacturer,
                    Model = s.Value.Information.Model,
                    SerialNumber = s.Value.Information.SerialNumber,
                    RecommendedMode = s.Value.Information.RecommendedMode
                };

                // Each value is cast with as, so it is null when a TxEdidInformation is not a
                // TDeviceType.
                dicResult.Add(s.Key, txEdidInformation as TDeviceType);
            }
            EdidInfoChanged?.Invoke(this, new EventArgs<Dictionary<int, TDeviceType>>(dicResult));

        }
        /// <summary>
        /// Tags queued snapshots so ProcessConsumption knows whether to raise events or save.
        /// </summary>
        private enum ActionCode { SignalEdidChanged, SaveEdid }

        /// <summary>
        /// Deep copies every value under the lock so queued snapshots don't change when the current
        /// map is updated later.
        /// </summary>
        private Dictionary<int, EdidSettings> GetEdidSettingsClone()
        {
            lock (SyncLock)
            {
                Dictionary<int, EdidSettings> dict = new Dictionary<int, EdidSettings>(currentEdidSettingsByDisplayPortIndex.Count);
                foreach (KeyValuePair<int, EdidSettings> p in currentEdidSettingsByDisplayPortIndex)
                {
                    dict[p.Key] = p.Value.DeepClone() as EdidSettings;
                }
                return dict;
            }
        }

        #endregion
    }
}
