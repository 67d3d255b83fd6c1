using System;
using NLog;
using AppAndDevice;

namespace Solnerel.Device
{
  /// <summary>
  /// The 'priority' of the queue-item, where smaller value means higher priority.
  /// </summary>
  enum CriticalModulePriority : int
  {
    FailSecureSession,
    FailSecureLink,
    Failure,
    CheckFailSecureSession,
    CheckFailSecureLink,
    SessionFailure,
    LinkFailure
  }
}

namespace Solnerel.Device
{
  /// <summary>
  /// Failure queue; fail-secure entries flush older failure entries they already cover.
  /// </summary>
  internal sealed class CriticalModuleQueue<TEntry> : ReactiveQueueBase<CriticalModulePriority, TEntry> where TEntry : class, new()
  {
    #region Constants

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    #endregion Constants

    #region Instance methods/operations

    #region Initialization

    /// <inheritdoc cref="ReactiveQueueBase{TPriority, TEntry}.InitializeValueTypes"/>
    protected sealed override void InitializeValueTypes()
    {
      foreach (CriticalModulePriority prio in Enum.GetValues(typeof(CriticalModulePriority)))
      {
        switch (prio)
        {
          case CriticalModulePriority.FailSecureSession:
          case CriticalModulePriority.FailSecureLink:
          case CriticalModulePriority.Failure:
          case CriticalModulePriority.CheckFailSecureLink:
          case CriticalModulePriority.CheckFailSecureSession:
            InitializePriorityLists(prio, 1);
            break;
          case CriticalModulePriority.SessionFailure:
          case CriticalModulePriority.LinkFailure:
            // Session and link failures keep up to 32 entries each; all other kinds keep one.
            InitializePriorityLists(prio, 32);
            break;
          default:
            throw new NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    #endregion Initialization

      #region Dequeue-related

    protected override ReactiveQueueEntry<TEntry> DequeueItem((CriticalModulePriority prio, int key) item)
    {
      lock (QueueLock)
      {
        var entry = base.DequeueItem(item);

        // Dequeued fail-secure session? Failure entries intended for a not-existent fail-secure session should be
        // processed in the handling of the dequeued session failure - flush them.
        if (item.prio.Equals(CriticalModulePriority.FailSecureSession))
        {
          // A session failure covers older link failures and general failures, so both are flushed
          // by sequence number.
          FlushEntries(entry.SequenceNumber, CriticalModulePriority.FailSecureLink);
          FlushEntries(entry.SequenceNumber, CriticalModulePriority.Failure);
        }
        else if (item.prio.Equals(CriticalModulePriority.FailSecureLink))
        {
          // Dequeued fail-secure link? Failure entries intended for a not-existent fail-secure link should be
          // processed in the handling of the dequeued link failure - flush them.
          FlushEntries(entry.SequenceNumber, CriticalModulePriority.Failure);
        }

        return entry;
      }
    }
    #endregion Dequeue-related

    #endregion Instance methods/operations
  }
}
