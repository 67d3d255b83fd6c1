/*
 * Keeps entries in per-priority lists keyed by AvpgPriority and adds rules that run when an entry
 * is dequeued. InitializationOfValueTypes registers a list for every enum value, and
 * GetPatternToMatchForEnqueue supplies a match value for some priorities at enqueue time. Each
 * dequeue runs under QueueLock. Depending on the priority taken, it flushes entries by sequence
 * number, discards NoInterest entries, or gathers every pending Failure into the returned entry.
 */
namespace Solnerel.Rx
{
    using System;
    using Solnerel.Device;

    internal sealed class AvpgQueue<TEntry> : ReactiveQueueBase<AvpgPriority, TEntry>
       where TEntry : class
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(
            NLog.LogManager.GetCurrentClassLogger());

        public AvpgQueue()
        {
        }

        protected override void InitializationOfValueTypes()
        {
            // Every enum value needs a case below, because a priority added without one makes
            // initialization throw NotImplementedException.
            foreach (AvpgPriority priority in Enum.GetValues(typeof(AvpgPriority)))
            {
                switch (priority)
                {
                    case AvpgPriority.Disconnect:
                    case AvpgPriority.SuspendConnect:
                    case AvpgPriority.ResumeConnect:
                    case AvpgPriority.Connect:
                    case AvpgPriority.UpdateConnection:
                    case AvpgPriority.UpdateSettings:
                    case AvpgPriority.UpdateDisplayOutputIdsLinkedToTouchscreen:
                    case AvpgPriority.PeriodicProcessing:
                    case AvpgPriority.NoInterest:
                        this.InitializePriorityLists(priority, 1);
                        break;
                    case AvpgPriority.AudioInputs:
                    case AvpgPriority.AudioOutputs:
                        this.InitializePriorityLists(priority, 2);
                        break;
                    case AvpgPriority.PartialSuspendConnect:
                    case AvpgPriority.DisplayOutputs:
                        this.InitializePriorityLists(priority, 8);
                        break;
                    case AvpgPriority.FirstFrameReady:
                    case AvpgPriority.Failure:
                        this.InitializePriorityLists(priority, 16);
                        break;
                    default:
                        throw new NotImplementedException(
                            $"{priority} is not correctly initialized.");
                }
            }
        }

        protected override object GetPatternToMatchForEnqueue(AvpgPriority priority, TEntry entry)
        {
            // Stays null for entries that don't implement IMatchProperty and for any other
            // priority, so only UpdateSettings (matched by string) and the two audio priorities
            // (matched by int) get a match value.
            object result = null;
            {
                if (entry is IMatchProperty matchProp)
                {
                    switch (priority)
                    {
                        case AvpgPriority.UpdateSettings:
                            result = matchProp.StringValue;
                            break;
                        case AvpgPriority.AudioInputs:
                        case AvpgPriority.AudioOutputs:
                            result = matchProp.IntValue;
                            break;
                    }
                }
            }

            return result;
        }

        protected override ReactiveQueueEntry<TEntry> DequeueItem((AvpgPriority, int) item)
        {
            // The lock spans the dequeue, the flushes and the Failure drain so they act as one
            // step; Monitor locks are reentrant, so any base call taking the same lock won't
            // block.
            lock (this.QueueLock)
            {
                ReactiveQueueEntry<TEntry> result = base.DequeueItem(item);
                bool doFlushNoInterest = true;

                // SuspendConnect flushes by the dequeued sequence number and still goes on to the
                // NoInterest flush below.
                if (item.Item1.Equals(AvpgPriority.SuspendConnect))
                {
                    base.FlushEntries(result.SequenceNumber);
                }
                else if (item.Item1.Equals(AvpgPriority.Disconnect) ||
                    item.Item1.Equals(AvpgPriority.Connect))
                {
                    // Disconnect and Connect flush the same way but clear doFlushNoInterest, so
                    // pending NoInterest entries are kept.
                    base.FlushEntries(result.SequenceNumber);
                    doFlushNoInterest = false;
                }

                // Every other priority except NoInterest itself flushes NoInterest entries by this
                // sequence number.
                if ((!item.Item1.Equals(AvpgPriority.NoInterest)) && doFlushNoInterest)
                {
                    base.FlushEntries(result.SequenceNumber, AvpgPriority.NoInterest);
                }

                if (item.Item1.Equals(AvpgPriority.Failure))
                {
                    // Failures are batched. For example, with three more Failure entries pending,
                    // Values gets a list of capacity 3, and the loop dequeues index 0 three times,
                    // adding each Value. With none pending, Values is left as the base returned
                    // it.
                    int cnt = this.Queue[AvpgPriority.Failure]?.Count ?? 0;
                    if (cnt > 0)
                    {
                        result.Values =
                            new System.Collections.Generic.List<TEntry>(cnt);
                    }

                    for (int i = 0; i < cnt; i++)
                    {
                        ReactiveQueueEntry<TEntry> fe =
                            base.DequeueItem((AvpgPriority.Failure, 0));
                        result.Values.Add(fe.Value);
                    }
                }

                return result;
            }
        }
    }
}
