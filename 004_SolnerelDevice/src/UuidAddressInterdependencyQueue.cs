/*
 * Sets up a priority queue keyed by UuidAddressInterdependancyPriority, whose values pair a
 * UuidAddressInterdependencyStatus with an ActionCode. Criterias holds a single entry and the
 * other three priorities hold 32 each. Dequeuing an AddRemove or RemoveAll entry triggers a flush
 * based on that entry's sequence number, and all of it happens within QueueLock.
 */
using System;
using AppAndDevice;
using JetBrains.Annotations;
using NLog;

namespace Solnerel.Device
{
    /// <summary>
    /// Receiver specific queue using <see cref="UuidAddressInterdependancyPriority"/> and <see cref="UuidAddressInterdependencyStatus"/>.
    /// </summary>
    [UsedImplicitly]
    internal sealed class UuidAddressInterdependencyQueue : ReactiveQueueBase<UuidAddressInterdependancyPriority, (UuidAddressInterdependencyStatus, UuidAddressInterdependencyController.ActionCode)>
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        protected override void InitializeValueTypes()
        {
            var queuesByValueEnumTypeElement = Enum.GetValues(typeof(UuidAddressInterdependancyPriority));
            // Initialize the queue value categories with a queue length
            foreach (UuidAddressInterdependancyPriority value in queuesByValueEnumTypeElement)
            {
                switch (value)
                {
                    case UuidAddressInterdependancyPriority.Criterias:
                        InitializePriorityLists(value, 1); // Queue length is 1.
                        break;
                    case UuidAddressInterdependancyPriority.Update:
                    case UuidAddressInterdependancyPriority.AddRemove:
                    case UuidAddressInterdependancyPriority.RemoveAll:
                        // Update, AddRemove and RemoveAll each keep up to 32 waiting entries.
                        InitializePriorityLists(value, 32);
                        break;
                    default:
                        // Any other member is not initialized here and makes
                        // initialization throw.
                        throw new NotImplementedException($"{value} is not correctly initialized.");
                }
            }
        }

        protected override ReactiveQueueEntry<(UuidAddressInterdependencyStatus, UuidAddressInterdependencyController.ActionCode)> DequeueItem((UuidAddressInterdependancyPriority id, int index) item)
        {
            // Holding QueueLock across base.DequeueItem and FlushEntries keeps the two steps
            // together for any other code that locks QueueLock.
            lock (QueueLock)
            {
                var reactiveQueueEntry = base.DequeueItem(item);
                // Dequeuing an AddRemove entry flushes only the Update priority, passing the
                // sequence number of the dequeued entry.
                if (item.id.Equals(UuidAddressInterdependancyPriority.AddRemove))
                {
                    FlushEntries(reactiveQueueEntry.SequenceNumber, UuidAddressInterdependancyPriority.Update);
                }
                else if (item.id.Equals(UuidAddressInterdependancyPriority.RemoveAll))
                {
                    // RemoveAll calls FlushEntries with only the sequence number and no priority
                    // argument, unlike the AddRemove branch, which names Update.
                    FlushEntries(reactiveQueueEntry.SequenceNumber);
                }

                return reactiveQueueEntry;

            }
        }
    }
}
