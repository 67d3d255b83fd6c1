/*
 * Specializes a priority-keyed reactive queue for low-level front-end events. It sets up each
 * priority's lists, flushes Failure entries when a FailSecureSession entry is dequeued, and merges
 * or drops input-signal events. Enqueue and dequeue share lastInputSignalEventEnqueuedByInputs, a
 * per-port record of the last partial input-signal event. Enqueue stores the event there and may
 * fold the port's earlier partial event into the new one; dequeue of an unpaired SourceChanged
 * event clears the port's record. GetPatternToMatchForEnqueue hands the base class a match key (a
 * port index, an IMatchProperty value or null), and dequeue runs under the base QueueLock.
 */
using System;
using System.Collections.Generic;
using Utilities.Device;
using Solnerel.Types;
using NLog;

namespace Solnerel.Device
{
    using static DeviceHelper;

    internal sealed class LowLevelFrontEndQueue<TEntry> : ReactiveQueueBase<LowLevelFrontEndPriority, TEntry> where TEntry : class
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Keyed by InputPortIndex; each value is the last partial input-signal event enqueued for
        /// that port. The 7 is only an initial capacity.
        /// </summary>
        private readonly Dictionary<int, InputSignalChangedEventArgs> lastInputSignalEventEnqueuedByInputs = new Dictionary<int, InputSignalChangedEventArgs>(7);

        public LowLevelFrontEndQueue()
        {
        }

        protected override void InitializationOfValueTypes()
        {
            // Every LowLevelFrontEndPriority value must have a case here. A value added to the
            // enum without one throws NotImplementedException when the lists are initialized. The
            // four detection priorities also receive a 250 ms TimeSpan, and NoInterest receives 0.
            foreach (LowLevelFrontEndPriority priority in Enum.GetValues(typeof(LowLevelFrontEndPriority)))
            {
                switch (priority)
                {
                    case LowLevelFrontEndPriority.FailSecureSession:
                    case LowLevelFrontEndPriority.FailSecureLink:
                        InitializePriorityLists(priority, 1);
                        break;
                    case LowLevelFrontEndPriority.USB:
                        InitializePriorityLists(priority, 8);
                        break;
                    case LowLevelFrontEndPriority.MonitorHotPlug:
                    case LowLevelFrontEndPriority.VinCableDetect:
                    case LowLevelFrontEndPriority.AudioOutCableDetect:
                    case LowLevelFrontEndPriority.SourceChanged:
                        InitializePriorityLists(priority, 8, TimeSpan.FromMilliseconds(250));
                        break;
                    case LowLevelFrontEndPriority.ContentKey:
                    case LowLevelFrontEndPriority.NetServerReady:
                        InitializePriorityLists(priority, 16);
                        break;
                    case LowLevelFrontEndPriority.Failure:
                    case LowLevelFrontEndPriority.LatencyStats:
                    case LowLevelFrontEndPriority.FirstFrameReady:
                        InitializePriorityLists(priority, 32);
                        break;
                    case LowLevelFrontEndPriority.NoInterest:
                        InitializePriorityLists(priority, 0);
                        break;
                    default:
                        throw new NotImplementedException($"{priority} is not correctly initialized.");
                }
            }
        }

        /// <summary>
        /// Takes QueueLock itself so the base dequeue, the flush and the per-port record change
        /// happen as one step relative to enqueues.
        /// </summary>
        protected override ReactiveQueueEntry<TEntry> DequeueItem((LowLevelFrontEndPriority priority, int index) item)
        {
            lock (QueueLock)
            {
                var reactiveQueueEntry = base.DequeueItem(item);

                // The dequeued FailSecureSession entry's sequence number is passed to FlushEntries
                // for the Failure priority.
                if (item.priority.Equals(LowLevelFrontEndPriority.FailSecureSession))
                    FlushEntries(reactiveQueueEntry.SequenceNumber, LowLevelFrontEndPriority.Failure);

                else if (item.priority.Equals(LowLevelFrontEndPriority.SourceChanged) 
                         && reactiveQueueEntry.Value is InputSignalChangedEventArgs inputSignalEvent)
                {
                    // A SourceChanged event is returned as null when its status is None or carries
                    // IsAPair. Any other event removes the port's record, so a later partial event
                    // from that port finds nothing to merge with.
                    if (inputSignalEvent.CurrentPairStatus == PairStatus.None || inputSignalEvent.CurrentPairStatus.HasFlag(PairStatus.IsAPair))
                        reactiveQueueEntry = null; // Ignored
                    else
                        lastInputSignalEventEnqueuedByInputs.Remove(inputSignalEvent.InputPortIndex);
                }
                
                return reactiveQueueEntry;
            }
        }

        protected override object GetPatternToMatchForEnqueue(LowLevelFrontEndPriority priority, TEntry entry)
        {
            // A partial audio or video event is merged with the previous one from the same port
            // when both together cover audio and video. Example: a video-only event followed by an
            // audio-only event becomes one event with AVCombination.AudioAndVideo.
            if (entry is InputSignalChangedEventArgs inputSignalEvent && inputSignalEvent.CurrentPairStatus != PairStatus.None && inputSignalEvent.CurrentPairStatus != PairStatus.IsAPair)
            {
                // A merge needs three things: the new event lacks at least one of video or audio,
                // the port has a recorded event, and the union of both statuses covers both. For
                // example, a recorded VideoIsPresent and a new AudioIsPresent give videoEvent =
                // recorded and audioEvent = new.
                if (!inputSignalEvent.CurrentPairStatus.HasFlag(PairStatus.VideoIsPresent | PairStatus.AudioIsPresent) &&
                    lastInputSignalEventEnqueuedByInputs.TryGetValue(inputSignalEvent.InputPortIndex, out var formerInputSignalEvent) &&
                    (formerInputSignalEvent.CurrentPairStatus | inputSignalEvent.CurrentPairStatus).HasFlag(PairStatus.VideoIsPresent | PairStatus.AudioIsPresent))
                {
                    var videoEvent = inputSignalEvent.CurrentPairStatus.HasFlag(PairStatus.VideoIsPresent) ? inputSignalEvent : formerInputSignalEvent;
                    var audioEvent = inputSignalEvent.CurrentPairStatus.HasFlag(PairStatus.AudioIsPresent) ? inputSignalEvent : formerInputSignalEvent;
                    // Update changes the incoming entry in place, so the merged data is what gets
                    // enqueued.
                    inputSignalEvent.Update(new InputSignalChangedEventArgs(inputSignalEvent.InputPortIndex,
                                                                                AVCombination.AudioAndVideo,
                                                                                videoEvent.IsVideoSignalPresent,
                                                                                videoEvent.VideoParameters,
                                                                                audioEvent.IsAudioSignalPresent,
                                                                                audioEvent.AudioParameters));
                    Log.Debug($"[QUEUE] pair creation {inputSignalEvent}");
                }

                // Recorded even after a merge, so the merged event is what a following partial
                // event would be combined with.
                lastInputSignalEventEnqueuedByInputs[inputSignalEvent.InputPortIndex] = inputSignalEvent;

                return inputSignalEvent.InputPortIndex;

            }
            // For these two priorities the entry's IntValue is the match key; every other case
            // returns null.
            if (priority == LowLevelFrontEndPriority.MonitorHotPlug || priority == LowLevelFrontEndPriority.VinCableDetect)
            {
                if (entry is IMatchProperty matchProperty)
                    return matchProperty.IntValue;
            }

            return null;
        }
    }
}
