/*
 * Specializes a reactive priority queue for connection work ordered by ConnectionQueuePriority.
 * Initialization gives the settings and disconnect priorities the InsertBehindFirst strategy and
 * the connection-related ones Append. On enqueue, the match pattern comes from the entry's string
 * or int property, chosen by priority. Dequeues run under QueueLock.
 */
using System;
using Utilities.Device;
using NLog;
using Solnerel.Device;

namespace Solnerel.Tx
{
  internal sealed class ConnectionQueue<TEntry> : ReactiveQueueBase<ConnectionQueuePriority,TEntry> where TEntry : class
  {
    public ConnectionQueue() { }

    protected override void InitializationOfValueTypes()
    {
      // Enum.GetValues yields the members in ascending value order, so lists are set up from
      // NetworkSettings through UpdateConnection.
      foreach (ConnectionQueuePriority priority in Enum.GetValues(typeof(ConnectionQueuePriority)))
      {
        switch (priority)
        {
        case ConnectionQueuePriority.NetworkSettings:
        case ConnectionQueuePriority.DisconnectAll:
        case ConnectionQueuePriority.TxSettings:
        case ConnectionQueuePriority.CommonSettings:
          InitializePriorityLists(priority, AddingStrategy.InsertBehindFirst);
          break;
        case ConnectionQueuePriority.Connection:
        case ConnectionQueuePriority.BackChannel:
        case ConnectionQueuePriority.UpdateConnection:
          InitializePriorityLists(priority, AddingStrategy.Append);
          break;
        default:
          // Every current member has a case, so this is reached only if the enum gains a value not
          // listed here.
          throw new NotImplementedException(string.Format("{0} is not correctly initialized.", priority));
        }
      }
    }

    protected override object GetPatternToMatchForEnqueue(ConnectionQueuePriority priority, TEntry entry)
    {
      object match_pattern = null;
      var entry_with_pattern = entry as IMatchProperty;
      if (entry_with_pattern != null)
      {
        switch (priority)
        {
        case ConnectionQueuePriority.Connection:
        case ConnectionQueuePriority.BackChannel:
        case ConnectionQueuePriority.UpdateConnection:
          // Entries at these priorities must implement IMatchStringProperty, or the cast throws
          // InvalidCastException.
          match_pattern = ((IMatchStringProperty)entry_with_pattern).StringValue;
          break;
        case ConnectionQueuePriority.NetworkSettings:
        case ConnectionQueuePriority.TxSettings:
          match_pattern = ((IMatchIntProperty)entry_with_pattern).IntValue;
          break;
        }
      }
      // Stays null for entries without IMatchProperty and for DisconnectAll or CommonSettings.
      return match_pattern;
    }

    protected override ReactiveQueueEntry<TEntry> DequeueItem((ConnectionQueuePriority,int) item)
    {
      lock (QueueLock)
      {
        return base.DequeueItem(item);
      }
    }

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
  }
}
