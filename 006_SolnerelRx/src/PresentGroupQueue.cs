/*
 * Queues present-group actions by priority on top of ReactiveQueueBase, with one list each for
 * TemporaryNotification, Notification and NoInterest. An entry's integer match value serves as its
 * enqueue pattern. Each dequeue removes the requested entry and then drains every other entry of
 * that priority into its Values, so the caller gets a whole batch at once. A temporary
 * notification also flushes or requeues Notification work, and all of this happens under
 * QueueLock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Solnerel.Device;
using log4net;
using Utilities.Device;
using ValueActionSequenceNumber = System.ValueTuple<Solnerel.PresentGroupPriority, int>;
using PresentGroupReactiveQueueEntry = Solnerel.Device.ReactiveQueueEntry<Solnerel.Device.BaseAction<Solnerel.RxPresentGroup.ActionCode,
    Solnerel.PresentGroupPriority>>;

namespace Solnerel.Rx
{
    internal sealed class PresentGroupQueue : ReactiveQueueBase<PresentGroupPriority,
        BaseAction<RxPresentGroup.ActionCode, PresentGroupPriority>>
    {
        public PresentGroupQueue()
        {
        }

        /// <summary>
        /// Every PresentGroupPriority member needs a case here; a member with no case throws
        /// NotImplementedException during initialization.
        /// </summary>
        protected override void InitializationOfValueTypes()
        {
            foreach (PresentGroupPriority priority in Enum.GetValues(typeof(PresentGroupPriority)))
            {
                switch (priority)
                {
                    case PresentGroupPriority.TemporaryNotification:
                    case PresentGroupPriority.Notification:
                    case PresentGroupPriority.NoInterest:
                        InitializePriorityList(priority, 6);
                        break;

                    default:
                        throw new NotImplementedException(String.Format("{0} is not correctly initialized.", priority));
                }
            }
        }

        /// <summary>
        /// Entries that implement IMatchProperty yield their IntValue, and all other entries yield
        /// null.
        /// </summary>
        protected override object GetPatternToMatchForEnqueue(PresentGroupPriority priority,
            BaseAction<RxPresentGroup.ActionCode, PresentGroupPriority> entry)
        {
            object pattern = null;

            if (entry is IMatchProperty matchPropertyEntry)
                pattern = matchPropertyEntry.IntValue;

            return pattern;
        }

        protected override PresentGroupReactiveQueueEntry DequeueItem(ValueActionSequenceNumber item)
        {
            lock (QueueLock)
            {
                var entry = base.DequeueItem(item);

                if (item.Item1.Equals(PresentGroupPriority.TemporaryNotification))
                {
                    // In case of a temporary notification, we need to remove all
                    // other entries in the notification priority queue.

                    if (entry.Value is RxPresentGroup.NotificationAction notificationAction)
                    {
                        // Only the ShowTemporaryNotification code flushes Notification entries,
                        // passing this entry's sequence number. Any other notification code
                        // instead queues a new ShowNotificationAction for the same display output
                        // at Notification priority.
                        if (notificationAction.Code == RxPresentGroup.ActionCode.ShowTemporaryNotification)
                        {
                            FlushEntries(entry.SequenceNumber, PresentGroupPriority.Notification);
                        }
                        else
                        {
                            // Rearrange the action code to ShowNotification so
                            // that it can be requeued in the Notification queue.

                            EnqueueItem(new RxPresentGroup.ShowNotificationAction(notificationAction.RxDisplayOutputId,
                                null, RxPresentGroup.ActionCode.ShowNotification), PresentGroupPriority.Notification);
                        }
                    }
                }

                // This count is taken after the first entry is removed, and a missing list counts
                // as zero.
                var remainingEntriesInQueue = Queue[item.Item1]?.Count ?? 0;

                // When nothing remains, Values is left unassigned and the entry goes back alone.
                if (remainingEntriesInQueue != 0)
                {
                    // As we have more items available in the queue in this priority,
                    // allocate Values for the retrieved entry.

                    entry.Values = new List<BaseAction<RxPresentGroup.ActionCode,
                        PresentGroupPriority>>(remainingEntriesInQueue);
                }

                for (var index = 0; index < remainingEntriesInQueue; index++)
                {
                    // Each pass takes the entry at index 0 of the same priority list. For example,
                    // with 2 entries remaining, the loop runs twice, Values ends up holding 2
                    // actions, and that list is empty afterwards.
                    var extraEntry = base.DequeueItem((item.Item1, 0));
                    entry.Values.Add(extraEntry.Value);
                }

                return entry;
            }
        }

        #region Fields

        private static readonly Log4NetExt Log = new Log4NetExt(
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        #endregion Fields
    }
}
