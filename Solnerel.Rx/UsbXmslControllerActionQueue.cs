/*
 * Specializes the reactive priority queue for USB controller actions by setting up a priority list
 * for each UsbXmslControllerActionPriority value.
 */
using System;
using Solnerel.Device;
using NLog;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
    // ReSharper disable once InconsistentNaming
    internal sealed class UsbXmslControllerActionQueue<TEntry> : ReactiveQueueBase<UsbXmslControllerActionPriority, TEntry> where TEntry : class
    {
        public UsbXmslControllerActionQueue()
        {
        }

        /// <summary>
        /// Visits every enum value. Six priorities are initialized with 1, and UpdateUsbDevices and
        /// Connectivity with 0. A value with no case throws NotImplementedException, so adding an
        /// enum member without adding a case here makes this initialization fail.
        /// </summary>
        protected override void InitializationOfValueTypes()
        {
            foreach (UsbXmslControllerActionPriority priority in Enum.GetValues(typeof(UsbXmslControllerActionPriority)))
            {
                switch (priority)
                {
                    case UsbXmslControllerActionPriority.Osd:
                    case UsbXmslControllerActionPriority.HotkeyPressed:
                    case UsbXmslControllerActionPriority.UpdateHotkeys:
                    case UsbXmslControllerActionPriority.UpdateWhitelist:
                    case UsbXmslControllerActionPriority.PointToPoint:
                    case UsbXmslControllerActionPriority.ExcludeUsbDevices:
                    {
                        InitializePriorityLists(priority, 1);
                        break;
                    }
                    case UsbXmslControllerActionPriority.UpdateUsbDevices:
                    case UsbXmslControllerActionPriority.Connectivity:
                    {
                        InitializePriorityLists(priority, 0);
                        break;
                    }
                    default:
                        throw new NotImplementedException($"The {priority} enum value is unknown to the initialization code.");
                }
            }
        }

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
    }
}
