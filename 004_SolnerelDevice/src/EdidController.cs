/*
 * Keeps the per-port EDID settings of a device's display ports, applies changes to the low-level
 * front end, and announces and stores them through a prioritized queue. Public Set calls and
 * transmitter-setting changes all pass into UpdateEdidSettings under SyncLock. That method merges
 * the request into the current map and applies it to the front end; on success it enqueues a
 * signal entry and a save entry that share one snapshot. ProcessConsumption later handles those
 * entries, raising the change event or writing the indexes of fixed ports to a file that the
 * constructor reads back at start-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using AppAndDevice;
using NLog;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Utilities.Device;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    public class EdidController : ControllerBase<EventArgs<Dictionary<int, EdidSettings>>, EdidPriority, object>,
                                  IEdidController
    {
        #region private static

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #endregion

        #region private members

        private readonly FileManager fileManager = FileManager.Instance;
        private readonly DetailedDeviceType detailedDeviceType;
        private readonly ILowLevelFrontEndClient lowLevelFrontEndAction;
        /// <summary>
        /// Maps display port index to the settings last applied; it is changed only under SyncLock.
        /// Values stored by the update path are deep clones, never the caller's objects.
        /// </summary>
        private readonly Dictionary<int, EdidSettings> currentEdidSettingsByDisplayPortIndex = new Dictionary<int, EdidSettings>();

        /// <summary>
        /// Last budget passed to the Set overload that takes one; it starts at 0. The overload
        /// without a budget and TxSettingsChangedHandler reuse it when pushing settings to the
        /// front end.
        /// </summary>
        private int decodeBudget;
        /// <summary>
        /// Last advanced-display-modes flag seen from TxSettings; it starts as false.
        /// </summary>
        private bool isAdvancedDisplayModeEnabled;

        #endregion

        #region construction

        public EdidController(DetailedDeviceType detailedDeviceType, ILowLevelFrontEndClient lowLevelFrontEndAction)
            : base(new BasicImplementationQueue<EdidPriority, object>())
        {
            this.detailedDeviceType = detailedDeviceType;
            this.lowLevelFrontEndAction = lowLevelFrontEndAction;

            // Indexes of fixed ports as written by the SaveEdid entry. Null means nothing was
            // saved, while an empty list means no port was fixed.
            var fixedDisplayPorts = fileManager.Load<List<int>>();
            var edidSettingsByDisplayPortIndex = this.lowLevelFrontEndAction.GetEdidSettings(detailedDeviceType.VideoIOCount());

            // With no saved list, the settings read from the front end go through the full update
            // path. That path pushes them back, and queues signal and save entries only if
            // something counts as changed and the front end accepts it.
            if (fixedDisplayPorts == null)
            {
                Set(edidSettingsByDisplayPortIndex);
                return;
            }

            foreach (var item in edidSettingsByDisplayPortIndex) //Always false default value on Edid settings item IsFixed property
            {
                // Example: a saved list [1, 3] marks ports 1 and 3 fixed and every other port read
                // from the front end as not fixed.
                item.Value.IsFixed = fixedDisplayPorts.Contains(item.Key);
            }

            // Here the read settings are adopted directly, without a SetEdidSettings call, and the
            // change event and the save are queued from one snapshot.
            currentEdidSettingsByDisplayPortIndex = edidSettingsByDisplayPortIndex;
            var edidSettingsCopy = GetEdidSettingsClone();
            EnqueueItem((edidSettingsCopy, ActionCode.SignalEdidChanged), EdidPriority.SignalEdidChanged);
            EnqueueItem((edidSettingsCopy, ActionCode.SaveEdid), EdidPriority.SaveEdid);
        }

        #endregion

        #region IEdidController

        /// <summary>
        /// C# lock is reentrant on one thread, so taking SyncLock here and again inside
        /// UpdateEdidSettings does not block.
        /// </summary>
        public AggregateResult Set(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex, int decodeBudget)
        {
            lock (SyncLock)
            {
                return UpdateEdidSettings(edidSettingsByDisplayPortIndex, decodeBudget);
            }
        }

        /// <summary>
        /// Keeps the stored decode budget and skips the step that preserves currently fixed ports.
        /// </summary>
        public AggregateResult Set(Dictionary<int, EdidSettings> edidSettingsByDisplayPortIndex)
        {
            lock (SyncLock)
            {
                return UpdateEdidSettings(edidSettingsByDisplayPortIndex, null);
            }
        }

        #endregion

        #region public

        public void TxSettingsChangedHandler(object sender, EventArgs<TxSettings> e)
        {
            lock (SyncLock)
            {
                // Only a change of the flag causes work; repeated notifications with the same
                // value return at once.
                if (isAdvancedDisplayModeEnabled == e.Value.IsAdvancedDisplayModesEnabled)
                {
                    return;
                }

                isAdvancedDisplayModeEnabled = e.Value.IsAdvancedDisplayModesEnabled;

                Log.Debug($"Advanced display mode is {(isAdvancedDisplayModeEnabled ? "enabled" : "disabled")}");

                // Re-applies the whole current map with the comparison skipped. Every port is
                // re-cloned, and the full map is pushed to the front end with the stored budget.
                UpdateEdidSettings(currentEdidSettingsByDisplayPortIndex, decodeBudget, skipEdidComparison: true);
            }
        }

        protected override string ControllerTag => "[EDID]";

        #endregion

        #region protected

        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            // The count is published both on consumption and on enqueue, so it follows the queue
            // from both ends.
            WriterAccess.Instance.AddOrUpdate("Controller.EdidController.QueueCount", Queue.Count);
            // Entries are tuples of a settings snapshot and an action; anything else is only
            // logged.
            if (entry.Value is (Dictionary<int, EdidSettings> edidSettings, ActionCode code))
            {
                switch (code)
                {
                    case ActionCode.SignalEdidChanged:
                        SignalBaseChanges(new EventArgs<Dictionary<int, EdidSettings>>(edidSettings));
                        break;
                    case ActionCode.SaveEdid:

                        if (edidSettings.Values.Any(edidSettingW => edidSettingW.IsFixed))
                        {
                            // Example: with ports 0 and 2 fixed, the saved list is [0, 2]. With no
                            // port fixed, an empty list is saved, which the constructor reads as
                            // "no fixed ports" rather than as missing.
                            var fixedDisplayPorts = (from pairW in edidSettings where pairW.Value.IsFixed select pairW.Key)
                                .ToList();
                            fileManager.Save(fixedDisplayPorts);
                            break;
                        }

                        fileManager.Save(new List<int>());
                        break;
                }
            }
            else
            {
                Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
            }
        }

        #endregion

        #region private

        private void EnqueueItem(object o, EdidPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.EdidController.QueueCount", Queue.Count);
        }

        /// <summary>
        /// Returns ArgumentNullOrEmpty for a null or empty request. Otherwise it returns NoError,
        /// even when the front end rejects the new settings, and in that case nothing is queued.
        /// When a budget is given, the caller's dictionary may be written to.
        /// </summary>
        private AggregateResult UpdateEdidSettings(Dictionary<int, EdidSettings> edidSettingsByInputPort, int? decodeBudget, bool skipEdidComparison = false)
        {
            using var _ = new IntervalWatch();
            if (edidSettingsByInputPort.IsNullOrEmpty())
            {
                return new AggregateResult(ResultValue.ArgumentNullOrEmpty, "EDID settings by input port can't null or empty");
            }

            var reloadAggregatorAsNeeded = false;

            lock (SyncLock)
            {
                // Only the budget overload preserves fixed ports: a port that is fixed now keeps
                // its current settings when the request names it as not fixed. Example: current
                // port 2 is fixed and request port 2 is unfixed, so request port 2 is overwritten
                // with the current settings of port 2.
                if (decodeBudget.HasValue)
                {
                    //Apply current Edid for fixed edid Display ports when the moded modifed
                    foreach (var currentEdidSettings in
                        currentEdidSettingsByDisplayPortIndex.Where(
                            edidSettingsByPortIndex => edidSettingsByPortIndex.Value.IsFixed))
                    {
                        if (edidSettingsByInputPort.TryGetValue(currentEdidSettings.Key, out var edidSettings) &&
                            edidSettings.IsFixed == false)
                        {
                            edidSettingsByInputPort[currentEdidSettings.Key] = currentEdidSettings.Value;
                        }
                    }

                    if (this.decodeBudget != decodeBudget.Value)
                    {
                        this.decodeBudget = decodeBudget.Value;
                    }
                }

                // The merge fills in ports missing from the request, so the check below judges the
                // state the device would end in, not just the request.
                var mergedEdidSettingsByDisplayPort =
                    new Dictionary<int, EdidSettings>(currentEdidSettingsByDisplayPortIndex);

                foreach (var item in edidSettingsByInputPort)
                {
                    mergedEdidSettingsByDisplayPort[item.Key] = item.Value;
                }

                // The request is refused when every merged port is either null or fixed with a
                // missing or empty EDID. A single port in any other state lets it pass.
                if (mergedEdidSettingsByDisplayPort.All(edidSettings =>
                                                        (edidSettings.Value == null || (edidSettings.Value.Information.Edid == null || edidSettings.Value.Information.Edid.SequenceEqual(EdidInformation.EmptyEDID)) && edidSettings.Value.IsFixed)))  
                    // 6530, 6438 - Do not remember (fixed) EDIDs until they've been updated manually by the user from the GUI
                {
                    return new AggregateResult(ResultValue.InvalidArgument, nameof(Set), "Cannot deactivate all monitors.");
                }

                //Check whether changes in the edid settings were made or not.
                foreach (var edidSettings in edidSettingsByInputPort.ToDictionary(p => p.Key, p => p.Value ?? new EdidSettings 
                                                                                                                     {
                                                                                                                         Information = new EdidInformation(EdidInformation.EmptyEDID)
                                                                                                                     }))
                {
                    // A port counts as changed when the comparison is skipped, when it has no
                    // current entry, or when its current value differs by the != operator of
                    // EdidSettings.
                    if (skipEdidComparison ||
                        !currentEdidSettingsByDisplayPortIndex.TryGetValue(edidSettings.Key, out var currentEdid) ||
                        currentEdid != edidSettings.Value)
                    {
                        //Apply changes
                        var edidSettingsClone = edidSettings.Value.DeepClone() as EdidSettings;

                        //Apply changes only for Fixed EDIDs. Other changes are result of changes for the other displayports.
                        if (edidSettingsClone.IsFixed)
                        {
                            lowLevelFrontEndAction.UpdateAudioEdidSettings(edidSettingsClone.Information);
                        }

                        // Storing the clone keeps later changes to the caller's objects out of the
                        // current map.
                        currentEdidSettingsByDisplayPortIndex[edidSettings.Key] = edidSettingsClone;
                        reloadAggregatorAsNeeded = true;

                        WriterAccess.Instance.AddOrUpdate($"Controller.{"BondingController"}.Edid.[{edidSettings.Key}]", edidSettingsClone);
                    }
                }

                if (reloadAggregatorAsNeeded)
                {
                    Log.Info($"Decoding budget used for EDID filtering: {decodeBudget} EDID comparison was {(skipEdidComparison ? "skipped" : "made")}");

                    // The front end receives the full current map and the stored budget, which is
                    // the previous budget when this call passed none. Signal and save entries are
                    // queued only when it reports success.
                    if (lowLevelFrontEndAction.SetEdidSettings(currentEdidSettingsByDisplayPortIndex, this.decodeBudget))
                    {
                        // Both entries share one snapshot, so they see the same state even if the
                        // map changes before they are consumed.
                        var edidSettingsCopy = GetEdidSettingsClone();
                        EnqueueItem((edidSettingsCopy, ActionCode.SignalEdidChanged), EdidPriority.SignalEdidChanged);
                        EnqueueItem((edidSettingsCopy, ActionCode.SaveEdid), EdidPriority.SaveEdid);
                    }

                    return new AggregateResult(ResultValue.NoError);
                }

                Log.Info("EDIDs have not changed");
                return new AggregateResult(ResultValue.NoError);
            }
        }

        private enum ActionCode
        {
            SignalEdidChanged,
            SaveEdid
        }

        private Dictionary<int, EdidSettings> GetEdidSettingsClone()
        {
            lock (SyncLock)
            {
                // Deep-cloning each value means queued snapshots and the live map share no
                // EdidSettings objects.
                return currentEdidSettingsByDisplayPortIndex.ToDictionary(k => k.Key, v => v.Value.DeepClone() as EdidSettings);
            }
        }

        #endregion
    }
}
