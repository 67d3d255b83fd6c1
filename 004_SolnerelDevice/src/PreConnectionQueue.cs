/*
 * Sets up the queue for events handled before a connection exists. InitializeValueTypes gives each
 * PreConnectionPriority its own list settings. GetPatternToMatchForEnqueue supplies a match value
 * for entries being enqueued. Only TxMonitor entries that implement IMatchStringProperty yield a
 * pattern, their StringValue; every other entry yields null. Dequeuing is left entirely to the
 * base class.
 */
using System;

using AppAndDevice;
using NLog;

namespace Solnerel.Device
{
    /// <summary>
    /// This queue class holds the events handled before a connection is established.
    /// </summary>
    // -----------------------------------------------------------------------------------------------
    internal sealed class PreConnectionQueue : ReactiveQueueBase<PreConnectionPriority, object>
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #region Constructor
        /// <summary>
        /// Constructs the <see cref="PreConnectionQueue"/> class.
        /// </summary>
        // --------------------------------------------------------------------------------------
        public PreConnectionQueue()
        {
        }
        #endregion


        #region Abstract method overrides
        #region InitializeValueTypes
        /// <summary>
        /// Any PreConnectionPriority member without a case throws NotImplementedException, so
        /// adding an enum member requires adding a case here.
        /// </summary>
        protected override void InitializeValueTypes()
        {
            foreach (PreConnectionPriority priority in Enum.GetValues(typeof(PreConnectionPriority)))
            {
                switch (priority)
                {
                    case PreConnectionPriority.AddRemove:
                        // AddRemove is the only priority whose InitializePriorityLists call passes
                        // just the priority.
                        InitializePriorityLists(priority);
                        break;
                    case PreConnectionPriority.UpdateCommonInformation:
                    case PreConnectionPriority.UpdateCommonSettings:
                    case PreConnectionPriority.UpdateDeviceSettings:
                    case PreConnectionPriority.VpnStatus:
                        InitializePriorityLists(priority, 1);
                        break;
                    case PreConnectionPriority.TxMonitor:
                        InitializePriorityLists(priority, 32);
                        break;

                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }
        #endregion

        #region GetPattern
        /// <summary>
        /// Example: a TxMonitor entry implementing IMatchStringProperty with StringValue "tx1"
        /// returns "tx1". The same entry under VpnStatus, or a TxMonitor entry without that
        /// interface, returns null.
        /// </summary>
        protected override object GetPatternToMatchForEnqueue(PreConnectionPriority priority, object entry)
        {
            object result = null;

            if (priority == PreConnectionPriority.TxMonitor && entry is IMatchStringProperty matchable)
            {
                result = matchable.StringValue;
            }

            return result;
        }
        #endregion
        #endregion
    }
}
