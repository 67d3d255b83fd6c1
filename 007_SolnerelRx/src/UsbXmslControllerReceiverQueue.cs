/*
 * Defines the priority queue for USB controller actions, keyed by UsbXmslControllerActionPriority
 * with object entries. Initialization places each action either in a group registered with 1 or in
 * one registered with the base class's default. Dequeuing a Disconnect flushes pending
 * Connectivity entries while QueueLock is held.
 */
using System;
using AppAndDevice;
using Solnerel.Device;
using NLog;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Rx
{
    sealed class UsbXmslControllerReceiverQueue : ReactiveQueueBase<UsbXmslControllerActionPriority, object>
    {
        public UsbXmslControllerReceiverQueue()
        {
        }

        /// <summary>
        /// Any enum value missing from both groups throws, naming the unknown value.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            foreach (var st in Enum.GetValues(typeof(UsbXmslControllerActionPriority)))
            {
                switch ((UsbXmslControllerActionPriority)st)
                {
                    case UsbXmslControllerActionPriority.CleanUnusedDigitizerListAfterStart:
                    case UsbXmslControllerActionPriority.Osd:
                    case UsbXmslControllerActionPriority.RxFocusSelected:
                    case UsbXmslControllerActionPriority.FocusChanged:
                    case UsbXmslControllerActionPriority.RxSettingsUpdated:
                    case UsbXmslControllerActionPriority.Registering:
                    case UsbXmslControllerActionPriority.EnableUnidentifiedDigitizerDetection:
                    case UsbXmslControllerActionPriority.EnableDigitizerMatching:
                    case UsbXmslControllerActionPriority.UpdateLinkedDisplayOutputByDigitizerId:
                    case UsbXmslControllerActionPriority.EnablePointToPoint:
                    case UsbXmslControllerActionPriority.Disconnect:
                    case UsbXmslControllerActionPriority.Connectivity:
                    case UsbXmslControllerActionPriority.IdlePeriod:
                        InitializePriorityLists((UsbXmslControllerActionPriority)st, 1);
                        break;
                    case UsbXmslControllerActionPriority.DigitizerTouched:
                    case UsbXmslControllerActionPriority.UpdateUsbDevice:
                    case UsbXmslControllerActionPriority.Exclusion:
                    case UsbXmslControllerActionPriority.ForceDeviceToOsd:
                    case UsbXmslControllerActionPriority.ChangeFocus:
                        // These actions call the one-argument InitializePriorityLists overload, so
                        // they get the base class's default in place of an explicit 1.
                        InitializePriorityLists((UsbXmslControllerActionPriority)st);
                        break;
                    default:
                        throw new NotImplementedException($"The {st} enum value is unknown to the initialization code.");
                }
            }
        }

        /// <summary>
        /// The Connectivity flush uses the Disconnect entry's sequence number and happens under the
        /// same lock as the dequeue. Every other priority is returned with no flush.
        /// </summary>
        protected override ReactiveQueueEntry<object> DequeueItem((UsbXmslControllerActionPriority, int) item)
        {
            lock (QueueLock)
            {
                var result = base.DequeueItem(item);
                if (item.Item1.Equals(UsbXmslControllerActionPriority.Disconnect))
                {
                    FlushEntries(result.SequenceNumber, UsbXmslControllerActionPriority.Connectivity);
                }

                return result;
            }
        }
    }
}
