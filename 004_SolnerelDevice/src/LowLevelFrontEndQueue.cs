using System;
using System.Collections.Generic;

using AppAndDevice;
using NLog;

using Utilities.Device;

using ServiceStack;

using Solnerel.Types;

namespace Solnerel.Device
{
    /// <summary>
    /// This queue class is used inside the <see cref="IDevice.LowLevelFrontEndQueue"/>.
    /// </summary>
    /// <typeparam name="TEntry">The type of the object queued in this queue.</typeparam>
    /// <remarks>
    /// Not thread safe class instance. All public methods with the exception of the constructor
    /// can be called from any thread. The constructor must be called from the same thread as
    /// <see cref="LowLevelFrontEnd.StateMachineOfLowLevelFrontEnd"/> is running on.</remarks>
    // -----------------------------------------------------------------------------------------------
    internal sealed class LowLevelFrontEndQueue<TEntry> : ReactiveQueueBase<LowLevelFrontEndPriority, TEntry>
        where TEntry : class
    {
        // A semi-patch to the rule that only the front end thread may be running the FSM.
        // To avoid that BS events like "half pairs" and "frame sizes detected" reach the state machine
        // we stores them here during EnqueueItem.
        // Note that this function may be called erroneously from the piU thread but we still dare to
        // say we are thread safe in EnqueueItem.
        // This dictionary is only manipulated in the constructor and inside EnqueueItem.
        private readonly Dictionary<int, InputSignalChangedEventArgs> lastInputSignalEventEnqueuedByInputs =
            new Dictionary<int, InputSignalChangedEventArgs>(7);

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #region Constructor
        /// <summary>
        /// Constructs the <see cref="LowLevelFrontEndQueue{TEntry}"/> class. Warning! Run from outer constructor.
        /// </summary>
        // --------------------------------------------------------------------------------------
        public LowLevelFrontEndQueue()
        {
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Enqueues one item into the queue.
        /// </summary>
        /// <param name="item">The entry that should be queued.</param>
        /// <param name="priority">The priority of the queue entry.</param>
        /// <remarks>
        /// Note that the <param name="priority"></param> is mandatory because we cannot
        /// guess it from the specific type of the item.
        /// </remarks>
        // -----------------------------------------------------------------------------------------------
        public void EnqueueItem(TEntry item, LowLevelFrontEndPriority priority)
        {
            // A null item, or one whose Equals reports equality with null, is dropped silently and
            // never reaches the queue or the queue-count value.
            if (item?.Equals(null) ?? true)
                return;

            // Remove all pairs. Two event calls are merged back to one event call since the BS events are
            // nonsense anyway.
            // We push through the up to date information in either audio or video.
            lock (lastInputSignalEventEnqueuedByInputs)
            if (item is InputSignalChangedEventArgs inputSignalChangeMessage &&
                inputSignalChangeMessage.CurrentPairStatus.Has(PairStatus.IsAPair))
            {
                // A pair is merged only when the stored event for the same input port is also a
                // pair half; otherwise the new half replaces whatever was stored for that port.
                if (lastInputSignalEventEnqueuedByInputs.TryGetValue(inputSignalChangeMessage.InputPortIndex,
                        out InputSignalChangedEventArgs oldSignalChangeDetected) &&
                    oldSignalChangeDetected.CurrentPairStatus.Has(PairStatus.IsAPair))
                {
                    // Push the audio and/or video information that are most up to date.
                    var newVideoSignalChangeDetected = inputSignalChangeMessage.CurrentPairStatus.HasFlag(PairStatus.VideoIsPresent)
                        ? inputSignalChangeMessage : oldSignalChangeDetected;
                    // Each half takes the audio or video data from whichever event flags it as
                    // present, preferring the newer event. If neither event flags audio, the audio
                    // values come from the stored event.
                    var newAudioSignalChangeDetected = inputSignalChangeMessage.CurrentPairStatus.HasFlag(PairStatus.AudioIsPresent)
                        ? inputSignalChangeMessage : oldSignalChangeDetected;

                    // The incoming event is updated in place to a full AV event, so the merged
                    // result keeps the reference and priority of the second half.
                    inputSignalChangeMessage.Update(
                        new InputSignalChangedEventArgs(inputSignalChangeMessage.InputPortIndex,
                        AVCombination.AV,
                        newVideoSignalChangeDetected.IsVideoSignalPresent,
                        newVideoSignalChangeDetected.VideoParameters,
                        newAudioSignalChangeDetected.IsAudioSignalPresent,
                        newAudioSignalChangeDetected.AudioParameters));

                    // We can forget about this input now when we have made pair.
                    lastInputSignalEventEnqueuedByInputs.Remove(inputSignalChangeMessage.InputPortIndex);
                    Log.Debug($"[QUEUE] pair creation {inputSignalChangeMessage}");
                }
                else
                {
                    // We could handle pairs using an AND (in stead of the OR) for the PairStatus.
                    // No matter how hard we try to get the pair handled in the same batch of low-level events,
                    // we still cannot guarantee it.
                    lastInputSignalEventEnqueuedByInputs[inputSignalChangeMessage.InputPortIndex] = inputSignalChangeMessage;
                    Log.Debug($"[QUEUE] half pair stored for index {inputSignalChangeMessage.InputPortIndex}");
                    // The first half never enters the queue. Nothing shown here releases a stored
                    // half that never gets a partner.
                    return; // Avoid queueing this half pair event
                }
            }

            // The published queue count is taken after the base enqueue, so it reflects the size
            // after any limit the base applies for this priority.
            base.EnqueueItem(item, priority);
            WriterAccess.Instance.AddOrUpdate("LowLevelFrontEnd.QueueCount", Queue.Count);
        }
        #endregion


        #region Abstract method overrides
        #region InitializeValueTypes
        protected override void InitializeValueTypes()
        {
            // Every enum value needs a case here. An added priority without one throws at
            // initialization, so a new value cannot silently get default limits.
            foreach (LowLevelFrontEndPriority priority in Enum.GetValues(typeof(LowLevelFrontEndPriority)))
            {
                switch (priority)
                {
                    // Failure events on the session and link, and hardware malfunction, keep a
                    // single entry each.
                    case LowLevelFrontEndPriority.HardwareMalfunction:
                    case LowLevelFrontEndPriority.FailSecureSession:
                    case LowLevelFrontEndPriority.FailSecureLink:
                        InitializePriorityLists(priority, 1);
                        break;

                    case LowLevelFrontEndPriority.USB:
                    case LowLevelFrontEndPriority.LocalUsbDevice:
                        InitializePriorityLists(priority, 8);
                        break;

                    // Cable and source detection keep up to 8 entries with a 250 ms time setting,
                    // so a burst of hot-plug changes is limited by both count and time.
                    case LowLevelFrontEndPriority.SourceChanged:
                    case LowLevelFrontEndPriority.MonitorHotPlug:
                    case LowLevelFrontEndPriority.VinCableDetect:
                    case LowLevelFrontEndPriority.AudioOutCableDetect:
                        InitializePriorityLists(priority, 8, TimeSpan.FromMilliseconds(250));
                        break;

                    case LowLevelFrontEndPriority.ContentKey:
                    case LowLevelFrontEndPriority.NetClientConnection:
                    case LowLevelFrontEndPriority.NetServerReady:
                        InitializePriorityLists(priority, 16);
                        break;

                    case LowLevelFrontEndPriority.Failure:
                    case LowLevelFrontEndPriority.FirstFrameReady:
                    case LowLevelFrontEndPriority.LatencyStats:
                        InitializePriorityLists(priority, 32);
                        break;

                    // No limit arguments are passed, so this priority gets the base defaults.
                    case LowLevelFrontEndPriority.NoInterest:
                        InitializePriorityLists(priority);
                        break;

                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }
        #endregion


        #region DequeueItem
        protected override ReactiveQueueEntry<TEntry> DequeueItem((LowLevelFrontEndPriority Priority, int EntryIndex) item)
        {
            lock (QueueLock)
            {
                ReactiveQueueEntry<TEntry> queueEntryToReturn = base.DequeueItem(item);

                // After a failed secure session is dequeued, Failure entries with lower sequence
                // numbers are flushed. The critical event supersedes them, so they are not handled
                // afterwards.
                if (item.Priority.Equals(LowLevelFrontEndPriority.FailSecureSession))
                {
                    // This runs under QueueLock together with the base dequeue, so no enqueue can
                    // slip in between the dequeue and the flush.
                    FlushEntries(queueEntryToReturn.SequenceNumber, LowLevelFrontEndPriority.Failure);
                }

                return queueEntryToReturn;
            }
        }
        #endregion
        #endregion
    }
}
