/*
 * A reactive queue whose priorities are the IpChangePriority values and whose entries must be
 * reference types. Its only override sets up the per-priority lists.
 */
using System;

namespace Solnerel.Device
{
    internal sealed class IpChangeQueue<TEntry> : ReactiveQueueBase<IpChangePriority, TEntry> where TEntry : class
    {
        public IpChangeQueue() : base()
        { }

        protected override void InitializationOfValueTypes()
        {
            // Every enum value needs a case below; adding an IpChangePriority member without one
            // makes initialization throw NotImplementedException.
            foreach (IpChangePriority priority in Enum.GetValues(typeof(IpChangePriority)))
            {
                switch (priority)
                {
                    case IpChangePriority.IpChanged:
                        // IpChanged lists get 16 and a zero time span; NoInterest below gets 0 and
                        // a zero span.
                        this.InitializePriorityLists(priority, 16, TimeSpan.FromHours(0));
                        break;
                    case IpChangePriority.NoInterest:
                        this.InitializePriorityLists(priority, 0, TimeSpan.FromHours(0));
                        break;
                    default:
                        throw new NotImplementedException(String.Format("{0} is not correctly initialized.", priority));
                }
            }
        }
    }
}
