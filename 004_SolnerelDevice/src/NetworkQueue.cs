/*
 * Sets up a priority queue for network events on top of ReactiveQueueBase. The
 * InitializeValueTypes override gives each NetworkPriority value its own list settings.
 * DequeueItem is extended so that taking a SwitchEthernetInterface entry also calls FlushEntries
 * with that entry's sequence number. The dequeue and the flush run inside one QueueLock block, so
 * no other code that takes that lock can run between them.
 */
using System;

using KVM.WebServiceModel;

namespace Solnerel.Device
{
    /// <summary>
    /// Thread safe queue class for the network events.
    /// </summary>
    // -----------------------------------------------------------------------------------------------
    internal sealed class NetworkQueue : ReactiveQueueBase<NetworkPriority, object>
    {
        #region Constructor
        /// <summary>
        /// Constructor for the NetworkQueue class.
        /// </summary>
        // --------------------------------------------------------------------------------------
        public NetworkQueue()
        {
        }
        #endregion


        #region Abstract method overrides
        #region InitializeQueues
        /// <summary>
        /// Every NetworkPriority member must match a case here. A value with no case throws
        /// NotImplementedException, so a new enum member needs its own case.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            foreach (NetworkPriority priority in Enum.GetValues(typeof(NetworkPriority)))
            {
                switch (priority)
                {
                    case NetworkPriority.NetworkReset:
                    case NetworkPriority.SwitchEthernetInterface:
                        InitializePriorityLists(priority, 1);
                        break;

                    case NetworkPriority.NetworkChange:
                        // NetworkChange is the only priority here that gets a time span (1000 ms)
                        // as a third argument.
                        InitializePriorityLists(priority, 2, TimeSpan.FromMilliseconds(1000));
                        break;

                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }
#endregion


#region DequeueItem
        protected override ReactiveQueueEntry<object> DequeueItem((NetworkPriority Priority, int EntryIndex) item)
        {
            lock (QueueLock)
            {
                ReactiveQueueEntry<object> queueEntryToReturn = base.DequeueItem(item);

                if (item.Priority.Equals(NetworkPriority.SwitchEthernetInterface))
                {
                    // Unlike the front-end queue, no priority is passed, only the sequence number.
                    FlushEntries(queueEntryToReturn.SequenceNumber);
                }

                return queueEntryToReturn;
            }
        }
        #endregion
        #endregion
    }

}
