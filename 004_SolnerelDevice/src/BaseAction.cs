/*
 * Base for queued actions: gives each instance a unique increasing ID and a fixed queue priority,
 * and ToString shows both the ID and the concrete type name.
 */
using System;

namespace Solnerel.Device
{
  public abstract class BaseAction<TPriority> where TPriority : struct, Enum
  {
    /// <summary>
    /// Static fields in a generic class are per closed type, so each TPriority enum counts its own
    /// IDs from 1.
    /// </summary>
    private static ulong nextID = 1;

    protected BaseAction(TPriority priorityInQueue)
    {
      ulong num = BaseAction<TPriority>.nextID;
      BaseAction<TPriority>.nextID = num + 1UL;
      this.ID = num;
      this.PriorityInQueue = priorityInQueue;
    }

    public ulong ID { get; }

    public TPriority PriorityInQueue { get; }

    public override string ToString() => string.Format("#{0} {1}", (object) this.ID, (object) this.GetType().Name);
  }
}
