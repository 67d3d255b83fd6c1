/*
 * Defines the priority queue for the Tx monitor controller, keyed by TxMonitorPriority with plain
 * object entries. InitializeValueTypes registers each priority with a group value of 1, 4 or 64
 * and throws for any value left out. Only UnitSnapshotUpdate entries supply a match pattern on
 * enqueue, taken from their string property.
 */
using System;
using AppAndDevice;
using Solnerel.Device;
using NLog;
using Logger = AppAndDevice.LoggerExt;

namespace Solnerel.Rx
{
    sealed class TxMonitorControllerQueue : ReactiveQueueBase<TxMonitorPriority, object>
    {
        private static readonly Logger Log = new Logger(LogManager.GetCurrentClassLogger(), @"C:\Jenkins\jenkinssv2\workspace\QUALETRO-4.12.00\QUALETRO_Build-W_Solnerel_AppLayer\Solnerel.Rx.Core\Queues\TxMonitorControllerQueue.cs");

        public TxMonitorControllerQueue()
        {
        }
        /// <summary>
        /// Network is the only priority given 4. UnitSnapshotUpdate and SecureLinkChanged get 64,
        /// and the rest get 1. A TxMonitorPriority value added without a case throws here.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            foreach (var st in Enum.GetValues(typeof(TxMonitorPriority)))
            {
                switch ((TxMonitorPriority)st)
                {
                    case TxMonitorPriority.Blocking:
                    case TxMonitorPriority.SubnetFiltering:
                    case TxMonitorPriority.ActivationDelayed:
                    case TxMonitorPriority.Authentication:
                    case TxMonitorPriority.CommonInfo:
                    case TxMonitorPriority.CommonSettings:
                    case TxMonitorPriority.RxSettings:
                        InitializePriorityLists((TxMonitorPriority)st, 1);
                        break;
                    case TxMonitorPriority.Network:
                        InitializePriorityLists((TxMonitorPriority)st, 4);
                        break;
                    case TxMonitorPriority.UnitSnapshotUpdate:
                    case TxMonitorPriority.SecureLinkChanged:
                        InitializePriorityLists((TxMonitorPriority)st, 64);
                        break;
                    default:
                        throw new NotImplementedException($"{st} is not correctly initialized."); // force update the initialization
                }
            }
        }

        /// <summary>
        /// Returns null for every priority except UnitSnapshotUpdate. It also returns null for a
        /// UnitSnapshotUpdate entry that is not an IMatchStringProperty, so such entries carry no
        /// pattern to the base enqueue logic.
        /// </summary>
        protected override object? GetPatternToMatchForEnqueue(TxMonitorPriority priority, object entry)
        {
            object? pattern = null;
            if (priority == TxMonitorPriority.UnitSnapshotUpdate)
            {
                if (entry is IMatchStringProperty patternProvider)
                {
                    pattern = patternProvider.StringValue;
                }
            }

            return pattern;
        }
    }
}
