/*
 * Specialises a priority-keyed reactive queue for the transmit pipeline. Every TxPipelinePriority
 * value has its lists initialized with a count of 1, 4 or 16. Dequeuing some priorities also
 * flushes related ones. The flushes run under QueueLock together with the base dequeue, and each
 * FlushEntries call gets the sequence number of the entry just taken.
 */
using System;

using AppAndDevice;

using Solnerel.Device;

namespace Solnerel.Tx.Pipeline
{
    internal sealed class TxPipelineQueue<TEntry> : ReactiveQueueBase<TxPipelinePriority, TEntry> where TEntry : class
    {
        private static readonly LoggerExt Log = new(NLog.LogManager.GetCurrentClassLogger());

        public TxPipelineQueue()
        {
        }

        protected override void InitializeValueTypes()
        {
            // Walks every enum member, so a member added to TxPipelinePriority without a case here
            // reaches the default branch and initialization throws.
            foreach (TxPipelinePriority priority in Enum.GetValues(typeof(TxPipelinePriority)))
            {
                switch (priority)
                {

                    case TxPipelinePriority.SuspendNetworkAccess:
                    case TxPipelinePriority.LocalPreview:
                        InitializePriorityLists(priority, 4);
                        break;

                    case TxPipelinePriority.DestroyClients:
                    case TxPipelinePriority.Capture:
                    case TxPipelinePriority.AudioOutputs:
                    case TxPipelinePriority.BackChannel:
                    case TxPipelinePriority.BackChannelUpdate:
                    case TxPipelinePriority.RemoveAllServers:
                    case TxPipelinePriority.CreateMulticastServers:
                    case TxPipelinePriority.PeriodicProcessing:
                        InitializePriorityLists(priority, 1);
                        break;

                    case TxPipelinePriority.RemoveSpecificServers:
                    case TxPipelinePriority.RemoveUnicastServer:
                    case TxPipelinePriority.CreateUnicastServer:
                    case TxPipelinePriority.NetClientConnectionState:
                    case TxPipelinePriority.Update:
                    case TxPipelinePriority.Failure:
                        InitializePriorityLists(priority, 16);
                        break;

                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }

        protected override ReactiveQueueEntry<TEntry> DequeueItem((TxPipelinePriority priority, int predecessorIndex) item)
        {
            // Holding QueueLock across the base dequeue and the flushes stops any other code that
            // locks QueueLock from touching the lists in between.
            lock (QueueLock)
            {
                ReactiveQueueEntry<TEntry> reactiveQueueEntry = base.DequeueItem(item);

                // Only a SuspendNetworkAccessAction value triggers this. Other entries at the same
                // priority are dequeued without flushing Failure or DestroyClients.
                if (item.priority.Equals(TxPipelinePriority.SuspendNetworkAccess) && reactiveQueueEntry.Value is AVController.SuspendNetworkAccessAction)
                {
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.Failure);
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.DestroyClients);
                }

                // This chain runs independently of the check above. RemoveAllServers flushes all
                // four server create and remove priorities.
                if (item.priority.Equals(TxPipelinePriority.RemoveAllServers))
                {
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.RemoveSpecificServers);
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.CreateMulticastServers);
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.RemoveUnicastServer);
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.CreateUnicastServer);
                }
                else if (item.priority.Equals(TxPipelinePriority.RemoveUnicastServer))
                {
                    // This overload also receives the dequeued entry itself, with
                    // CreateUnicastServer as a second priority to flush.
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.RemoveUnicastServer, reactiveQueueEntry, TxPipelinePriority.CreateUnicastServer);
                }
                else if (item.priority.Equals(TxPipelinePriority.BackChannel))
                {
                    // Taking a BackChannel entry flushes the BackChannelUpdate priority.
                    FlushEntries(reactiveQueueEntry.SequenceNumber, TxPipelinePriority.BackChannelUpdate);
                }

                return reactiveQueueEntry;
            }
        }
    }
}
