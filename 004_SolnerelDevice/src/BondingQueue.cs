/*
 * Priority queue for bonding actions whose entries pair BondingData with an ActionCode.
 * BondingDown outranks AddRemove and is set up with count 1, AddRemove with count 4. Dequeuing a
 * BondingDown entry also flushes AddRemove entries through FlushEntries using its sequence number,
 * inside QueueLock so that the dequeue and the flush happen as one step.
 */
using AppAndDevice;
using NLog;
using static Solnerel.Device.BondingController;

namespace Solnerel.Device
{
  #region Command priorities

  /// <summary>
  /// The 'priority' of the queue-item, where smaller value means higher priority.
  /// </summary>
  enum BondingPriority : int
  {
    /// <summary>
    /// Value 0, so it is served before AddRemove.
    /// </summary>
    BondingDown,
    AddRemove
  }

  #endregion  Command priorities

  internal sealed class BondingQueue : ReactiveQueueBase<BondingPriority, (BondingData data, ActionCode code)>
  {
    #region Constants

    private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

    #endregion Constants

    #region Instance methods/operations

    #region Initialization

    /// <inheritdoc cref="ReactiveQueueBase{TPriority, TEntry}.InitializeValueTypes"/>
    protected sealed override void InitializeValueTypes()
    {
      foreach (BondingPriority prio in System.Enum.GetValues(typeof(BondingPriority)))
      {
        // Every BondingPriority value needs a case; a new value without one throws during
        // initialization.
        switch (prio)
        {
          case BondingPriority.BondingDown:
            InitializePriorityLists(prio, 1);
            break;
          case BondingPriority.AddRemove:
            InitializePriorityLists(prio, 4);
            break;
          default:
            throw new System.NotImplementedException($"{prio} is not correctly initialized.");
        }
      }
    }

    #endregion Initialization

    #region Dequeue-related

    protected override ReactiveQueueEntry<(BondingData data, ActionCode code)> DequeueItem((BondingPriority enumId, int key) item)
    {
      // The base dequeue and the flush run under the same lock, so no other queue operation using
      // QueueLock can fall between them.
      lock (QueueLock)
      {
        var ret = base.DequeueItem(item);

        // Dequeued bonding down.. Flush obsolete entries intended for an obsolete bonding according to
        // sequence number.
        if (item.enumId.Equals(BondingPriority.BondingDown))
        {
          // The flush uses the sequence number of the entry just dequeued.
          this.FlushEntries(ret.SequenceNumber, BondingPriority.AddRemove);
        }

        return ret;
      }
    }
    #endregion Dequeue-related

    #endregion Instance methods/operations
  }
}
