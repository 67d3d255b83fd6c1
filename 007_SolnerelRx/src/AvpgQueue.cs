/*
 * Defines the priority queue for Avpg entries. InitializeValueTypes registers every AvpgPriority
 * value in one of four groups. GetPatternToMatchForEnqueue gives ConnectionState entries a string
 * pattern for the base class to match on. DequeueItem removes an entry and, while still holding
 * QueueLock, flushes priorities that the dequeued action makes obsolete. The flushes always happen
 * in the same locked step as the dequeue that triggered them.
 */
using System;
using AppAndDevice;
using Solnerel.Device;
using NLog;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Rx
{
    sealed class AvpgQueue<TEntry> : ReactiveQueueBase<AvpgPriority, TEntry> where TEntry : class
    {
        private static readonly Logger Log = new Logger(LogManager.GetCurrentClassLogger(), @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\Solnerel.Rx.Core\Queues\AvpgQueue.cs");

        public AvpgQueue()
        {
        }

        /// <summary>
        /// Passes each AvpgPriority value to InitializePriorityLists with a group value of 1, 2, 8
        /// or 16. Any enum value without a case reaches the default branch and throws, so adding a
        /// priority fails at initialization until it is placed in a group here.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            foreach (var st in Enum.GetValues(typeof(AvpgPriority)))
            {
                switch ((AvpgPriority)st)
                {
                    case AvpgPriority.ConnectionState:
                    case AvpgPriority.Disconnect:
                    case AvpgPriority.Connect:
                    case AvpgPriority.UpdateConnection:
                    case AvpgPriority.UpdateSettings:
                    case AvpgPriority.UpdateDisplayOutputIdsLinkedToTouchscreen:
                    case AvpgPriority.PeriodicProcessing:
                    case AvpgPriority.NoInterest:
                        InitializePriorityLists((AvpgPriority)st, 1);
                        break;
                    case AvpgPriority.AudioInputs:
                    case AvpgPriority.AudioOutputs:
                        InitializePriorityLists((AvpgPriority)st, 2);
                        break;
                    case AvpgPriority.PartialSuspendConnect:
                    case AvpgPriority.DisplayOutputs:
                        InitializePriorityLists((AvpgPriority)st, 8);
                        break;
                    case AvpgPriority.FirstFrameReady:
                    case AvpgPriority.Failure:
                        InitializePriorityLists((AvpgPriority)st, 16);
                        break;
                    default:
                        throw new NotImplementedException($"{st} is not correctly initialized."); // force update the initialization
                }
            }
        }

        /// <summary>
        /// Only ConnectionState entries get a pattern; every other priority, and any entry not
        /// implementing IMatchProperty, gets null. At this priority an IMatchProperty entry must
        /// also be an IMatchStringProperty, or the cast throws InvalidCastException.
        /// </summary>
        protected override object? GetPatternToMatchForEnqueue(AvpgPriority priority, TEntry entry)
        {
            object? pattern = null;
            if (entry is IMatchProperty preventDuplicateProvider && priority == AvpgPriority.ConnectionState)
            {
                pattern = ((IMatchStringProperty)preventDuplicateProvider).StringValue;
            }
            return pattern;
        }

        /// <summary>
        /// QueueLock is held across the base dequeue and the flushes that follow. This keeps them
        /// one step for any other code that takes the same lock.
        /// </summary>
        protected override ReactiveQueueEntry<TEntry> DequeueItem((AvpgPriority, int) item)
        {
            lock (QueueLock)
            {
                var entryDequeued = base.DequeueItem(item);
                var triggerNoInterest = true;
                // When disconnected, the next entry is connectionState and to avoid unnecessary processing, it is better not trigger 'noInterest'
                if (item.Item1.Equals(AvpgPriority.Disconnect))
                {
                    // A Disconnect flushes pending Connect, UpdateConnection, Failure and
                    // FirstFrameReady entries. Each flush is given the dequeued entry's sequence
                    // number.
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.Connect);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.UpdateConnection);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.Failure);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.FirstFrameReady);
                    triggerNoInterest = false;
                }
                else if (item.Item1.Equals(AvpgPriority.Connect))
                {
                    // Connect mirrors the Disconnect case, flushing Disconnect instead of Connect.
                    // It also skips the NoInterest flush.
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.Disconnect);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.UpdateConnection);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.Failure);
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.FirstFrameReady);
                    triggerNoInterest = false;
                }

                // Every other priority except NoInterest itself flushes NoInterest entries.
                // Dequeuing a NoInterest entry never flushes its own priority.
                if (!item.Item1.Equals(AvpgPriority.NoInterest) && triggerNoInterest)
                {
                    FlushEntries(entryDequeued.SequenceNumber, AvpgPriority.NoInterest);
                }
                return entryDequeued;

            }
        }
    }
}
