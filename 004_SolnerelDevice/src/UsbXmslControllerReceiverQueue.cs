/*
 * Sets up a priority queue for receiver actions, keyed by UsbXmslControllerActionPriority and
 * holding untyped object values, and gives each enum member a queue size. InitializeValueTypes
 * walks through every enum member and must find a case for each one. DequeueItem wraps the base
 * dequeue in QueueLock and adds a follow-up flush after a Disconnect entry.
 */
using System;

namespace Solnerel.Device
{
    /// <summary>
    /// Receiver specific queue using <see cref="UsbXmslControllerActionPriority"/> and <see cref="object"/>.
    /// </summary>
    internal sealed class UsbXmslControllerReceiverQueue : ReactiveQueueBase<UsbXmslControllerActionPriority, object>
    {
        protected override void InitializeValueTypes()
        {
            var queuesByValueEnumTypeElement = Enum.GetValues(typeof(UsbXmslControllerActionPriority));

            // Initialize the queue value categories with a queue length
            foreach (UsbXmslControllerActionPriority value in queuesByValueEnumTypeElement)
            {
                // Members in the first group get a queue length of 1; the second group is set up
                // without a length argument, which leaves their size to the default of
                // InitializePriorityLists.
                switch (value)
                {
                    case UsbXmslControllerActionPriority.CleanUnusedDigitizerListAfterStart:
                    case UsbXmslControllerActionPriority.Osd:
                    case UsbXmslControllerActionPriority.FocusChanged:
                    case UsbXmslControllerActionPriority.RxSettingsUpdated:
                    case UsbXmslControllerActionPriority.Registering:
                    case UsbXmslControllerActionPriority.EnableUnidentifiedDigitizerDetection:
                    case UsbXmslControllerActionPriority.EnableDigitizerMatching:
                    case UsbXmslControllerActionPriority.UpdateLinkedDisplayOutputByDigitizerId:
                    case UsbXmslControllerActionPriority.EnablePointToPoint:
                    case UsbXmslControllerActionPriority.Disconnect:
                    case UsbXmslControllerActionPriority.Connectivity:
                        InitializePriorityLists(value, 1); // Queue length is 1.
                        break;

                    case UsbXmslControllerActionPriority.DigitizerTouched:
                    case UsbXmslControllerActionPriority.UpdateUsbDevice:
                    case UsbXmslControllerActionPriority.Exclusion:
                    case UsbXmslControllerActionPriority.ForceDeviceToOsd:
                    case UsbXmslControllerActionPriority.ChangeFocus:
                        InitializePriorityLists(value);
                        break;

                    // A new enum member with no case here makes initialization throw, so every
                    // added action priority needs its own case.
                    default:
                        throw new NotImplementedException($"The {value} enum value is unknown to the initialization code.");
                }
            }
        }

        protected override ReactiveQueueEntry<object> DequeueItem((UsbXmslControllerActionPriority id, int index) item)
        {
            // The dequeue and the flush happen inside one QueueLock section, so no other code that
            // locks QueueLock can run between them; Monitor locks are reentrant, so base methods
            // can also lock QueueLock.
            lock (QueueLock)
            {
                var reactiveQueueEntry = base.DequeueItem(item);

                // After a Disconnect entry is taken out, FlushEntries is called with that entry's
                // SequenceNumber and the Connectivity priority.
                if (item.id.Equals(UsbXmslControllerActionPriority.Disconnect))
                {
                    FlushEntries(reactiveQueueEntry.SequenceNumber, UsbXmslControllerActionPriority.Connectivity);
                }

                return reactiveQueueEntry;
            }
        }
    }
}
