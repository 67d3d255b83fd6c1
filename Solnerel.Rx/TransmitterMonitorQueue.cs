/*
 * Queue of transmitter-monitor entries built on ReactiveQueueBase, with one list for each
 * TransmitterMonitorPriority value. Entries that implement IMatchProperty are keyed by their
 * StringValue on both enqueue and dequeue, and other entries get a null pattern. Each dequeue runs
 * under the base QueueLock. Dequeuing a Remove or LogOff entry also asks the base to flush other
 * pending entries, using the dequeued entry's sequence number.
 */
namespace Solnerel.Rx
{
    using System;

    using Solnerel.Device;

    internal sealed class TransmitterMonitorQueue<TEntry> : ReactiveQueueBase<TransmitterMonitorPriority, TEntry>
        where TEntry : class
    {
        public TransmitterMonitorQueue()
        {
        }

        /// <summary>
        /// Sets up one list for every enum value, each with the same argument of 23. Any value not
        /// named in the switch throws NotImplementedException, so a new enum member must also be
        /// added here.
        /// </summary>
        protected override void InitializationOfValueTypes()
        {
            //Order is critical here.
            foreach (TransmitterMonitorPriority priority in Enum.GetValues(typeof(TransmitterMonitorPriority)))
            {
                switch (priority)
                {
                    case TransmitterMonitorPriority.AggregationUpdate:
                    case TransmitterMonitorPriority.Add:
                    case TransmitterMonitorPriority.TxUpdate:
                    case TransmitterMonitorPriority.Remove:
                    case TransmitterMonitorPriority.LogOff:
                        base.InitializePriorityLists(priority, 23);
                        break;
                    default:
                        throw new NotImplementedException(String.Format("{0} is not correctly initialized.", priority));
                }
            }
        }

        protected override Object GetPatternToMatchForEnqueue(TransmitterMonitorPriority priority, TEntry entry)
        {
            Object patternToMatch = null;

            // An entry that does not implement IMatchProperty yields null; every priority listed
            // below yields the same StringValue.
            IMatchProperty matcher = entry as IMatchProperty;

            //Not matcher related prohibits remove only matching
            if (null != matcher)
            {
                switch (priority)
                {
                    case TransmitterMonitorPriority.Add:
                    case TransmitterMonitorPriority.TxUpdate:
                    case TransmitterMonitorPriority.Remove:
                    case TransmitterMonitorPriority.LogOff:
                    case TransmitterMonitorPriority.AggregationUpdate:
                        patternToMatch = matcher.StringValue;
                        break;
                }
            }

            return patternToMatch;
        }

        protected override Object GetPatternToMatchForDequeue(TransmitterMonitorPriority priority, TEntry entry)
        {
            // Dequeue uses the same key as enqueue, so an entry is looked up under the pattern it
            // was stored with.
            return this.GetPatternToMatchForEnqueue(priority, entry);
        }

        protected override ReactiveQueueEntry<TEntry> DequeueItem((TransmitterMonitorPriority priority, Int32 index) item)
        {
            // The base dequeue and the flushes share one lock, so no other queue operation can run
            // between them.
            lock (QueueLock)
            {
                ReactiveQueueEntry<TEntry> entry = base.DequeueItem(item);

                // A Remove entry flushes pending TxUpdate and Add entries relative to its sequence
                // number and passes itself along; a LogOff entry calls the overload that takes
                // only the sequence number.
                if (item.priority.Equals(TransmitterMonitorPriority.Remove))
                {
                    base.FlushEntries(entry.SequenceNumber, TransmitterMonitorPriority.Remove, entry, TransmitterMonitorPriority.TxUpdate);
                    base.FlushEntries(entry.SequenceNumber, TransmitterMonitorPriority.Remove, entry, TransmitterMonitorPriority.Add);
                }
                else if (item.priority.Equals(TransmitterMonitorPriority.LogOff))
                {
                    base.FlushEntries(entry.SequenceNumber);
                }

                return entry;
            }
        }
    }
}
