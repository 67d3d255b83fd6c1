/*
 * Priority queue for RS-232 commands. StopStart and SetSettings each get a count of 1, and any
 * other RS232Priority value throws NotImplementedException at initialization.
 */
using System;

namespace Solnerel.Device
{
    internal sealed class RS232Queue<TEntry> : ReactiveQueueBase<RS232Priority, TEntry> where TEntry : class
    {
        public RS232Queue()
        {
        }

        protected override void InitializationOfValueTypes()
        {
            // A new RS232Priority value needs its own case here, or initialization throws.
            foreach (RS232Priority priority in Enum.GetValues(typeof(RS232Priority)))
            {
                switch (priority)
                {
                    case RS232Priority.StopStart:
                    case RS232Priority.SetSettings:
                        InitializePriorityLists(priority, 1);
                        break;
                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }
    }
}
