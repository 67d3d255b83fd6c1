/*
 * Specializes a priority-keyed reactive queue for USB operations. Each priority gets its own list,
 * initialized with 24 as the size argument. Entries that implement IMatchProperty give their
 * StringValue as a match pattern: on enqueue only for Connection and Preconnection, and on dequeue
 * for UpdateConnectivity as well. Dequeuing any item that is not UpdateConnectivity then calls
 * FlushEntries aimed at UpdateConnectivity, under QueueLock.
 */
using System;

using Solnerel.Device;

namespace Solnerel.Tx
{
    /// <summary>
    /// Values run from 0 for RemoveDevice to 3 for UpdateConnectivity, in declared order.
    /// </summary>
    internal enum USBOperationPriority
    {
        RemoveDevice = 0,
        Connection,
        Preconnection,
        UpdateConnectivity,
    }

    internal sealed class USBOperationQueue<
        TEntry> : ReactiveQueueBase<USBOperationPriority, TEntry> where TEntry : class
    {
        public USBOperationQueue()
            : base()
        {
        }

        protected override void InitializationOfValueTypes()
        {
            // -- Create a queue for all possible values of TPriority.

            foreach( USBOperationPriority operation in Enum.GetValues( typeof( USBOperationPriority ) ) )
            {
                switch( operation )
                {
                case USBOperationPriority.RemoveDevice:
                    InitializePriorityLists( operation, 24 );
                    break;

                case USBOperationPriority.Connection:
                    InitializePriorityLists( operation, 24 );
                    break;

                case USBOperationPriority.Preconnection:
                    InitializePriorityLists( operation, 24 );
                    break;

                case USBOperationPriority.UpdateConnectivity:
                    InitializePriorityLists( operation, 24 );
                    break;

                // A new enum member without its own case makes initialization throw here.
                default:
                    throw new NotImplementedException( String.Format( "{0} is not correctly initialized.", operation ) );
                }
            }
        }


        protected override object GetPatternToMatchForEnqueue( USBOperationPriority priority, TEntry entry )
        {
            // Stays null for entries without IMatchProperty and for RemoveDevice or
            // UpdateConnectivity.
            object result = null;

            IMatchProperty matchEntry;

            if( null != ( matchEntry = entry as IMatchProperty ) )
            {
                switch( priority )
                {
                case USBOperationPriority.Connection:
                case USBOperationPriority.Preconnection:
                    result = matchEntry.StringValue;
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// Unlike the enqueue pattern, UpdateConnectivity entries also yield their StringValue
        /// here.
        /// </summary>
        protected override object GetPatternToMatchForDequeue( USBOperationPriority priority, TEntry entry )
        {
            object result = null;

            IMatchProperty matchEntry;

            if( null != ( matchEntry = entry as IMatchProperty ) )
            {
                switch( priority )
                {
                case USBOperationPriority.Connection:
                case USBOperationPriority.Preconnection:
                case USBOperationPriority.UpdateConnectivity:
                    result = matchEntry.StringValue;
                    break;
                }
            }

            return result;
        }


        protected override ReactiveQueueEntry<TEntry> DequeueItem( ( USBOperationPriority priority, int index ) item )
        {
            // Holding QueueLock across the base dequeue and the flush makes them one step for any
            // other code that takes QueueLock.
            lock( QueueLock )
            {
                ReactiveQueueEntry<TEntry> theEntry = base.DequeueItem( item );

                switch( item.priority )
                {
                case USBOperationPriority.UpdateConnectivity:
                    // An UpdateConnectivity dequeue triggers no flush.
                    break;

                default:
                    // Passes the dequeued entry's sequence number, its priority and the entry
                    // itself, with UpdateConnectivity as the priority to flush.
                    base.FlushEntries( theEntry.SequenceNumber, item.priority, theEntry, USBOperationPriority.UpdateConnectivity );
                    break;
                }

                return theEntry;
            }
        }
    }
}
