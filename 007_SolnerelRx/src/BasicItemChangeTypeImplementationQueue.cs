/*
 * Defines a generic reactive queue whose TPriority may be ConnectableItemPriority,
 * RxConnectionPriority or ListStoreItemPriority. InitializeValueTypes inspects the boxed default
 * of TPriority to pick which enum's lists to register. When two entries match, the ItemChangeType
 * flags of the new entry are OR-ed into the old one. A ConnectionAction entry that gets replaced
 * has its waiter released with a failure result. On dequeue, a collection-changed entry flushes
 * the per-item update priority that belongs to the same enum. Priority comparisons use boxed
 * Enum.Equals, so a constant from another enum type never matches the current TPriority.
 */
using System;
using System.Runtime.CompilerServices;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Types;
using Nito.AsyncEx;
using NLog;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Rx
{
    sealed partial class BasicItemChangeTypeImplementationQueue<TPriority, TEntry> : ReactiveQueueBase<TPriority, TEntry>
        where TPriority : struct, Enum
    {
        private static readonly Logger Log = new Logger(LogManager.GetCurrentClassLogger(), @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\Solnerel.Rx.Core\Queues\BasicItemChangeTypeImplementationQueue.cs");

        public BasicItemChangeTypeImplementationQueue()
        {
        }

        
        /// <summary>
        /// Both SpecificReference values must unbox to ItemChangeType, and the new entry must
        /// implement IMatchProperty whenever the old one does, or the casts throw. For example, an
        /// old value of A and a new value of B leave the old entry holding A | B. The merged flags
        /// therefore keep every change kind reported so far.
        /// </summary>
        protected override void ProcessSpecificActionBeforeExchangeReference(TEntry newEntry, TEntry oldEntry)
        {
            if (oldEntry is IMatchProperty oldMatchCriteria)
            {
                var newMatchProperty = (IMatchProperty)newEntry!;
                var existingValueObject = oldMatchCriteria.SpecificReference;
                var itemChangeType = (ItemChangeType)existingValueObject!;
                var newItemChangeType = (ItemChangeType)newMatchProperty.SpecificReference!;
                itemChangeType |= newItemChangeType;
                oldMatchCriteria.SpecificReference = itemChangeType;
            }
        }

        /// <summary>
        /// Only ConnectionAction entries are handled; this check is false whenever TPriority is not
        /// RxConnectionPriority. Tuples of any other shape or action code are left untouched.
        /// </summary>
        protected override void ProcessSpecificActionOnReplacedEntry(TPriority priority, TEntry entry)
        {
            if (priority.Equals(RxConnectionPriority.ConnectionAction))
            {
                switch (entry)
                {
                    // Matches a four-element connect request (hostname, RemoteConnect or
                    // LocalConnect, reset event, aggregate result). A replaced request has its
                    // earlier results cleared. A single failure result is pushed in their place.
                    case ITuple t when t.Length == 4 && t[0] is string hostname && t[1] is RxConnectionActionCode connectionActionCode && (connectionActionCode == RxConnectionActionCode.RemoteConnect || connectionActionCode == RxConnectionActionCode.LocalConnect) && t[2] is AsyncManualResetEvent resetEvent && t[3] is AggregateResult aggregateResult:
                        aggregateResult.Results.Clear();
                        aggregateResult.Results.Push(new Result(ResultValue.FailResult, "ProcessSpecificActionOnReplacedEntry", $"Connection to {hostname} was superseded by a newer request."));
                        // Setting the event wakes whoever awaits this request, so a superseded
                        // request finishes with the failure result instead of waiting forever.
                        resetEvent?.Set();
                        break;
                    // Matches the three-element disconnect form (RemoteDisconnect or
                    // LocalDisconnect, reset event, aggregate result). It is handled the same way,
                    // with a message that names no host.
                    case ITuple t when t.Length == 3 && t[0] is RxConnectionActionCode connectionActionCode && (connectionActionCode == RxConnectionActionCode.RemoteDisconnect || connectionActionCode == RxConnectionActionCode.LocalDisconnect) && t[1] is AsyncManualResetEvent resetEvent && t[2] is AggregateResult aggregateResult:
                        aggregateResult.Results.Clear();
                        aggregateResult.Results.Push(new Result(ResultValue.FailResult, "ProcessSpecificActionOnReplacedEntry", $"Disconnection was superseded by a newer request."));
                        resetEvent?.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// The base dequeue and any flush run under QueueLock together. The four-argument
        /// FlushEntries receives the sequence number, the dequeued priority and entry, and the
        /// related update priority.
        /// </summary>
        protected override ReactiveQueueEntry<TEntry> DequeueItem((TPriority, int) item)
        {
            lock (QueueLock)
            {
                var replaceForConnectableItemUpdate = base.DequeueItem(item);
                // Only one of these three branches can match for a given TPriority. Once it
                // matches, the double cast through object to that enum type is valid.
                if (item.Item1.Equals(ConnectableItemPriority.TxMonitorTransmittersCollection))
                {
                    FlushEntries(replaceForConnectableItemUpdate.SequenceNumber, item.Item1, replaceForConnectableItemUpdate, (TPriority)(object)ConnectableItemPriority.TxMonitorTransmitterUpdate);
                }
                else if (item.Item1.Equals(RxConnectionPriority.ConnectableItemCollectionChanged))
                {
                    FlushEntries(replaceForConnectableItemUpdate.SequenceNumber, item.Item1, replaceForConnectableItemUpdate, (TPriority)(object)RxConnectionPriority.ConnectableItemUpdate);
                }
                else if (item.Item1.Equals(ListStoreItemPriority.ConnectableItemCollectionChanged))
                {
                    FlushEntries(replaceForConnectableItemUpdate.SequenceNumber, item.Item1, replaceForConnectableItemUpdate, (TPriority)(object)ListStoreItemPriority.ConnectableItemUpdate);
                }
                return replaceForConnectableItemUpdate;
            }
        }

        /// <summary>
        /// default(TPriority) is boxed, so the type pattern selects a branch by enum type and not
        /// by value. An unexpected enum type is only logged. In that case no priority lists are
        /// registered.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            var priority = default(TPriority);
            switch (priority)
            {
                case ConnectableItemPriority _:
                    InitializeConnectableItemPriority();
                    break;
                case RxConnectionPriority _:
                    InitializeRxConnection();
                    break;
                case ListStoreItemPriority _:
                    InitializeListStore();
                    break;
                default:
                    Log.Error($"Unknown type of priority enum: '{typeof(TPriority)}' - initialization failed!");
                    break;
            }
        }

        /// <summary>
        /// Every RxConnectionPriority value must have a case, or initialization throws. AutoConnect
        /// and SignalConnectionChanged are the only values registered with an extra TimeSpan
        /// argument, of 1 second and 300 milliseconds.
        /// </summary>
        private void InitializeRxConnection()
        {
            foreach (var st in Enum.GetValues(typeof(RxConnectionPriority)))
            {
                switch ((RxConnectionPriority)st)
                {
                    case RxConnectionPriority.SaveConnectionOnHardwareMalfunction:
                    case RxConnectionPriority.NetworkStatus:
                    case RxConnectionPriority.ConnectionAction:
                    case RxConnectionPriority.RxSettings:
                    case RxConnectionPriority.CommonSettings:
                    case RxConnectionPriority.CommonInformation:
                    case RxConnectionPriority.UsbInformation:
                    case RxConnectionPriority.VpnStatus:
                    case RxConnectionPriority.User:
                    case RxConnectionPriority.PeriodicProcessing:
                        InitializePriorityLists((TPriority)st, 1);
                        break;
                    case RxConnectionPriority.AutoConnect:
                        InitializePriorityLists((TPriority)st, 1, TimeSpan.FromSeconds(1));
                        break;
                    case RxConnectionPriority.SignalConnectionChanged:
                        InitializePriorityLists((TPriority)st, 1, TimeSpan.FromMilliseconds(300));
                        break;
                    case RxConnectionPriority.ConnectableItemCollectionChanged:
                    case RxConnectionPriority.ConnectableItemUpdate:
                        InitializePriorityLists((TPriority)st, 32);
                        break;
                    default:
                        throw new NotImplementedException($"{st} is not correctly initialized."); // force update the initialization
                }
            }
        }
        /// <summary>
        /// Applies the same rule to ListStoreItemPriority, using a group value of 1 or 32. Any
        /// unlisted value throws.
        /// </summary>
        private void InitializeListStore()
        {
            foreach (var st in Enum.GetValues(typeof(ListStoreItemPriority)))
            {
                switch ((ListStoreItemPriority)st)
                {
                    case ListStoreItemPriority.RxSettings:
                    case ListStoreItemPriority.CommonInformation:
                    case ListStoreItemPriority.Network:
                        InitializePriorityLists((TPriority)st, 1);
                        break;
                    case ListStoreItemPriority.ConnectableItemCollectionChanged:
                    case ListStoreItemPriority.ConnectableItemUpdate:
                        InitializePriorityLists((TPriority)st, 32);
                        break;
                    default:
                        throw new NotImplementedException($"{st} is not correctly initialized."); // force update the initialization
                }
            }
        }
    }
    
}
