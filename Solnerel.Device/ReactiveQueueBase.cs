/*
 * Keeps items in per-priority lists that consumers drain under one monitor, with optional
 * debounced buffers for timer-based items. EnqueueItem gives each item a rising sequence number.
 * It then stores the item in the priority's normal list, where it may replace an entry with the
 * same match pattern or the lone entry of a single-slot list. Timer-based items go instead to the
 * priority's delayed buffer, whose timer later moves them into the normal list. Consume blocks on
 * QueueLock until an entry exists or CompleteAdding is set, then takes the front entry of the
 * first non-empty list and folds following combinable entries into it. Every priority's list
 * starts as null and must be created through InitializePriorityLists before entries reach it.
 */
using NLog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// The values of TPriority are the queue's priorities. Interface checks on TEntry
    /// (IEnqueueOnTimer, ICombinableEntry, IMatchProperty) select delayed storage, merging and
    /// pattern matching.
    /// </summary>
    public abstract class ReactiveQueueBase<TPriority, TEntry>
        where TPriority : struct, Enum
        where TEntry : class
    {
        #region Constructors
        /// <summary>
        /// Registers every enum value as a key with a null list, so lookups by priority never miss
        /// a key, but each list still has to be created through InitializePriorityLists.
        /// </summary>
        protected ReactiveQueueBase()
        {
            int capacity = MathHelper.FindNextPrimeNumber(Enum.GetValues(typeof(TPriority)).Length);
            this.reactiveQueueByPriority = new Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>>(capacity);

            foreach(TPriority priority in Enum.GetValues(typeof(TPriority)))
            {
                this.reactiveQueueByPriority.Add(priority, null);
            }

            // The abstract hook runs from the base constructor, so an override executes before the
            // derived constructor body and sees only the derived class's field initializers, not
            // values that body assigns.
            this.InitializationOfValueTypes();
        }

        protected abstract void InitializationOfValueTypes();
        #endregion

        #region Public info
        /// <summary>
        /// Counts the entries in the normal lists only. Entries waiting in delayed buffers are not
        /// counted until TimerHandler moves them.
        /// </summary>
        public uint Count
        {
            get
            {
                lock (this.QueueLock)
                {
                    return this.count;
                }
            }

            private set
            {
                lock(this.QueueLock)
                {
                    this.count = value;
                }
            }
        }

        public bool CompleteAdding
        {
            get
            {
                lock(this.QueueLock)
                {
                    return this.completeAdding;
                }
            }
            set
            {
                lock(this.QueueLock)
                {
                    this.completeAdding = value;
                    // PulseAll wakes every consumer blocked in Consume, so each re-checks and, if
                    // the queue is empty, stops waiting instead of sleeping forever.
                    System.Threading.Monitor.PulseAll(this.QueueLock);
                }
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock(this.QueueLock)
                {
                    // Count takes the same lock again, which works because a Monitor lock is
                    // reentrant for the thread that owns it.
                    return this.Count == 0;
                }
            }
        }

        public List<TPriority> BlockedPriorities
        {
            get
            {
                lock(this.QueueLock)
                {
                    // Returns a copy, so callers such as UnblockAllPriorities can iterate it while
                    // the real list is changed.
                    return new List<TPriority>(this.blockedPriorities);
                }
            }
        }
        #endregion

        #region Protected functions
        /// <summary>
        /// Only the dictionary is read-only here; the lists themselves stay mutable, and every base
        /// method touches them under QueueLock.
        /// </summary>
        protected IReadOnlyDictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> Queue => this.reactiveQueueByPriority;

        /// <summary>
        /// One monitor guards the lists, Count, CompleteAdding and the blocked priorities; Consume
        /// also waits on it and is pulsed through it.
        /// </summary>
        protected object QueueLock { get; } = new object();
        #endregion

        #region Public functions
        /// <summary>
        /// Returns true with an entry, or false with item null once CompleteAdding is set and the
        /// queue is empty. While adding is still open it blocks rather than returning empty-handed.
        /// </summary>
        public bool Consume(out ReactiveQueueEntry<TEntry> item)
        {
            item = null;

            while (item == null)
            {
                lock(this.QueueLock)
                {
                    // Wait while queue is empty until it isn't anymore
                    if(this.IsEmpty)
                    {
                        /* Well, if the queue is empty while adding is completed,
                            we just terminate the loop here */
                        if(this.CompleteAdding)
                        {
                            Log.Debug("[QUEUE] Consume: Queue consumption terminated.");

                            break;
                        }

                        /* If the queue is empty while more stuff may still be
                            added in it, then we wait */
                        Log.Debug("[QUEUE] Consume: Queue is empty. Waiting...");

                        // Wait releases QueueLock while blocked so producers can enqueue. It
                        // returns after AddEntry or the CompleteAdding setter pulses, and the loop
                        // re-checks from the top because another consumer may have taken the entry
                        // first.
                        System.Threading.Monitor.Wait(this.QueueLock);

                        Log.Debug("[QUEUE] Consume: Restart dequeuing.");

                        continue;
                    }

                    (TPriority priority, int index) = this.SelectItemToDequeue();
                    // DefaultIndex means no list yielded an entry although Count was non-zero; the
                    // loop then simply tries again.
                    if(index != DefaultIndex)
                    {
                        // Dequeuing may also merge following combinable entries of the same
                        // priority into the returned one.
                        item = this.DequeueItem((priority, index));
                    }
                }
            }

            // Example: after the break with CompleteAdding true and an empty queue, item is null
            // and the result is false, which tells the caller to stop consuming.
            return (item != null) || (!this.CompleteAdding) || !this.IsEmpty;
        }

        /// <summary>
        /// Items are dropped without notice when null, after CompleteAdding, or when their priority
        /// is blocked.
        /// </summary>
        public void EnqueueItem(TEntry item, TPriority priority)
        {
            /* Don't store a null item, because we would need to store the
                corresponding priority too. This logic only operate with
                existing objects. */
            if((item == null) || this.CompleteAdding || this.blockedPriorities.Contains(priority))
            {
                return;
            }

            // The sequence number is assigned before storage, so an entry that replaces another
            // always carries a newer number than the one it overwrites.
            ReactiveQueueEntry<TEntry> entry = this.CreateEntry(item);
            string queueType = string.Empty;

            // If the priority was initialized without a quiet duration, it has no delayed buffer
            // and a timer-based item is not stored anywhere.
            if (item is IEnqueueOnTimer)
            {
                this.AddOrUpdateEntryDelayedQueue(entry, priority);

                queueType = "delayed";
            }
            else
            {
                this.AddOrUpdateEntryToNormalQueue(entry, priority);

                queueType = "normal";
            }

            Log.Debug($"{QueueTag} {nameof(this.EnqueueItem)} {item} at {priority} in {queueType} queue.");
        }

        /// <summary>
        /// Empties the priority's normal list and delayed buffer, then marks the priority blocked
        /// so EnqueueItem and TimerHandler discard further entries for it. A priority that is
        /// already blocked is left unchanged.
        /// </summary>
        public void ClearAndBlockPriority(TPriority priority)
        {
            lock(this.QueueLock)
            {
                // Just blocks if it is not blocked yet
                if(!this.blockedPriorities.Contains(priority))
                {
                    // Index 0 with the default count removes the whole list and lowers Count by
                    // its size.
                    this.RemoveRangeWithCountUpdate(priority, 0);
                    DelayedEntries delayedEntries = null;
                    // Lock order here is QueueLock then SyncLock; TimerHandler releases SyncLock
                    // before it takes QueueLock, so the two are never nested the other way round.
                    if (this.delayedEntryByPriority?.TryGetValue(priority, out delayedEntries) ?? false)
                    {
                        lock (delayedEntries.SyncLock)
                        {
                            delayedEntries.Entries.Clear();
                        }
                    }
                    this.blockedPriorities.Add(priority);
                }
            }
        }

        public void ClearAndBlockAllPriorities()
        {
            lock(this.QueueLock)
            {
                // Iterates a snapshot of the keys; the nested calls re-enter QueueLock, which this
                // thread already owns.
                foreach(TPriority priority in this.reactiveQueueByPriority.Keys.ToList())
                {
                    this.ClearAndBlockPriority(priority);
                }
            }
        }

        /// <summary>
        /// Entries dropped while the priority was blocked are not restored; only new enqueues are
        /// accepted again.
        /// </summary>
        public void UnblockPriority(TPriority priority)
        {
            lock(this.QueueLock)
            {
                /* Well, here we just unblock priorities, but /don't/ reset the
                   respective queue, so they will be considered again. */
                if(this.blockedPriorities.Contains(priority))
                {
                    this.blockedPriorities.Remove(priority);
                }
            }
        }

        public void UnblockAllPriorities()
        {
            lock(this.QueueLock)
            {
                // BlockedPriorities yields a copy, so removing from the real list inside the loop
                // does not disturb the enumeration.
                foreach(TPriority priority in this.BlockedPriorities)
                {
                    this.UnblockPriority(priority);
                }
            }
        }
        #endregion

        #region Protected functions
        /// <summary>
        /// The base version removes the chosen entry and then merges combinable successors from the
        /// same priority into it.
        /// </summary>
        protected virtual ReactiveQueueEntry<TEntry> DequeueItem((TPriority priority, int index) item)
        {
            ReactiveQueueEntry<TEntry> entry = this.DequeueItemInternal(item);
            this.MergeOtherEntriesFromSamePriority(item.priority, entry);
            return entry;
        }

        /// <summary>
        /// The base selection takes index 0 of the first non-empty list in the dictionary's
        /// enumeration order, and it expects every priority's list to have been created.
        /// </summary>
        protected virtual (TPriority priority, int index) SelectItemToDequeue()
        {
            lock(this.QueueLock)
            {
                return this.SelectItemToDequeue(null);
            }
        }

        /// <summary>
        /// Return a string or an int so that an enqueue overwrites an existing entry with the same
        /// pattern value. Null disables matching, and any other type makes the lookup throw
        /// NotImplementedException.
        /// </summary>
        protected virtual object GetPatternToMatchForEnqueue(TPriority priority, TEntry entry)
        {
            return null;
        }

        /// <summary>
        /// Supplies the pattern that the four-argument FlushEntries uses to find older entries to
        /// remove. The same string, int or null rules apply as for the enqueue pattern.
        /// </summary>
        protected virtual object GetPatternToMatchForDequeue(TPriority priority, TEntry entry)
        {
            return null;
        }

        /// <summary>
        /// Removes entries older than the given sequence number from every priority.
        /// </summary>
        protected void FlushEntries(ulong sequenceNumber)
        {
            lock(this.QueueLock)
            {
                foreach(KeyValuePair<TPriority, List<ReactiveQueueEntry<TEntry>>> kvp in this.reactiveQueueByPriority)
                {
                    this.FlushEntries(sequenceNumber, kvp.Key);
                }
            }
        }

        /// <summary>
        /// Removes the entries of one priority that are older than sequenceNumber. Example: entries
        /// numbered 3, 5 and 8 with sequenceNumber 6 leave only 8.
        /// </summary>
        protected void FlushEntries(ulong sequenceNumber, TPriority priority)
        {
            lock (this.QueueLock)
            {
                List<ReactiveQueueEntry<TEntry>> queue = this.reactiveQueueByPriority[priority];

                Log.Debug($"{QueueTag} {nameof(this.FlushEntries)}: SequenceNumber {sequenceNumber} | Priority {priority}");

                // Capacity 1 marks a single-slot priority, whose list is only ever replaced in
                // place and so never grows; all other lists take the general path.
                if (queue.Capacity > 1)
                {
                    IEnumerable<ReactiveQueueEntry<TEntry>> entriesToFilter = from i in queue
                                                                              where i.SequenceNumber < sequenceNumber
                                                                              select i;
                    var entriesToFlush = entriesToFilter.ToList();
                    if (entriesToFlush.Count() > 0)
                    {
                        foreach (ReactiveQueueEntry<TEntry> entryToFlush in entriesToFlush)
                        {
                            // The index is looked up again for each entry because every removal
                            // shifts the later entries down.
                            int index = queue.IndexOf(entryToFlush);
                            this.RemoveEntry(priority, index);
                        }
                    }
                }
                else if (queue.Capacity == 1 && queue.Count > 0 && queue[0].SequenceNumber < sequenceNumber)
                {
                    Log.Debug($"{QueueTag} {nameof(this.FlushEntries)}: item {queue[0]} | " +
                        $"SequenceNumber {queue[0].SequenceNumber} flushed.");

                    // In the single-slot case, the lone entry is removed only if it is older than
                    // sequenceNumber.
                    this.RemoveEntry(priority, 0);
                }
            }
        }

        /// <summary>
        /// Removes the entries of priorityToFlush that share entryToInspect's dequeue pattern and
        /// are older than entryToInspect; sequenceNumber is used only for the log line.
        /// </summary>
        protected void FlushEntries(ulong sequenceNumber, TPriority priorityToInspect, ReactiveQueueEntry<TEntry> entryToInspect, TPriority priorityToFlush)
        {
            lock (this.QueueLock)
            {
                List<ReactiveQueueEntry<TEntry>> queue = this.reactiveQueueByPriority[priorityToFlush];

                Log.Debug($"{QueueTag} {nameof(this.FlushEntries)}: SequenceNumber {sequenceNumber} | Priority {priorityToFlush}");

                // Indexes arrive in descending order, so each removal leaves the remaining indexes
                // valid. For example, [4, 1] removes 4 first, and 1 still points at the right
                // entry.
                var indexesToRemove = this.GetIndexesIfMatch(priorityToInspect, entryToInspect, priorityToFlush)?.ToList();
                if ((indexesToRemove?.Count ?? 0) > 0)
                {
                    foreach (int index in indexesToRemove)
                    {
                        this.RemoveEntry(priorityToFlush, index);
                    }
                }
            }
        }




        /// <summary>
        /// Call this once per priority; a second call throws. Capacity 1 makes a single-slot
        /// priority in which each enqueue replaces the held entry, and a non-zero quietDuration
        /// also creates a debounced delayed buffer.
        /// </summary>
        protected void InitializePriorityLists(TPriority priority, int capacity = 0, TimeSpan quietDuration = default)
        {
            if(this.reactiveQueueByPriority[priority] != null)
            {
                throw new InvalidOperationException($"The values for {priority} is already initialized.");
            }

            Log.Debug($"{QueueTag} {nameof(this.InitializePriorityLists)}: priority {priority} capacity {capacity}");

            this.reactiveQueueByPriority[priority] = new List<ReactiveQueueEntry<TEntry>>(capacity);

            this.InitializeDelayedPriorityList(priority, capacity, quietDuration);
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Acts only when the dequeued value is combinable. It then pulls entries from the front of
        /// the same list while they are combinable and stores their values in entry.Values.
        /// </summary>
        private void MergeOtherEntriesFromSamePriority(TPriority priority, ReactiveQueueEntry<TEntry> entry)
        {
            if (entry.Value is ICombinableEntry)
            {
                lock (this.QueueLock)
                {
                    int numberOfEntries = this.Queue[priority]?.Count ?? 0;

                    if (numberOfEntries != 0)
                    {
                        // Values is allocated whenever other entries exist, even if none end up
                        // merged, so AreEntriesPacked is what tells whether any were merged.
                        entry.Values = new List<TEntry>(numberOfEntries);
                    }

                    for (int i = 0; i < numberOfEntries; i++)
                    {
                        // DefaultIndex + 1 is 0, and the front is re-read on each pass because
                        // every dequeue shifts the list. Example: for [B, C, X] with B and C
                        // combinable, B and C are merged, and the pass that sees X at the front
                        // merges nothing, so only the leading run is taken.
                        if (this.reactiveQueueByPriority[priority][DefaultIndex + 1].Value is ICombinableEntry)
                        {
                            // Merged entries lower Count through RemoveEntry, just as a normal
                            // dequeue does.
                            ReactiveQueueEntry<TEntry> currentEntry = this.DequeueItemInternal((priority, DefaultIndex + 1));

                            entry.Values.Add(currentEntry.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without a validator, returns index 0 of the first non-empty list. With one, returns the
        /// first entry the validator accepts, scanning lists in enumeration order. DefaultIndex
        /// means nothing qualified.
        /// </summary>
        private (TPriority priority, int index) SelectItemToDequeue(Func<TPriority, ReactiveQueueEntry<TEntry>, bool> extraValidationMethod)
        {
            lock (this.QueueLock)
            {
                foreach (KeyValuePair<TPriority, List<ReactiveQueueEntry<TEntry>>> kvp in this.reactiveQueueByPriority)
                {
                    if (kvp.Value.Count > 0)
                    {
                        foreach (ReactiveQueueEntry<TEntry> entry in kvp.Value)
                        {
                            if (extraValidationMethod == null)
                            {
                                Log.Debug($"{QueueTag} {nameof(SelectItemToDequeue)}: priority {kvp.Key}");

                                return (kvp.Key, DefaultIndex + 1);
                            }
                            else if (extraValidationMethod(kvp.Key, entry))
                            {
                                int index = kvp.Value.IndexOf(entry);

                                Log.Debug($"{QueueTag} {nameof(SelectItemToDequeue)}: priority {entry} | index {index}");

                                return (kvp.Key, kvp.Value.IndexOf(entry));
                            }
                        }
                    }
                }
            }

            return (default(TPriority), DefaultIndex);
        }

        private void AddOrUpdateEntryToNormalQueue(ReactiveQueueEntry<TEntry> entry, TPriority priority)
        {
            lock (this.QueueLock)
            {
                // A pattern match gives the index of an entry to overwrite. Without a match, a
                // single-slot list that already holds an entry forces index 0.
                int entryIndex = this.GetIndexIfMatch(this.reactiveQueueByPriority, priority, entry.Value, priority);

                if (entryIndex != DefaultIndex || this.IsListOfUniqueNotEmpty(this.reactiveQueueByPriority, priority, ref entryIndex))
                {
                    // Replacing keeps the old position and leaves Count unchanged, so no consumer
                    // is pulsed.
                    this.UpdateEntry(this.reactiveQueueByPriority, priority, entry, entryIndex);
                }
                else
                {
                    this.AddEntry(this.reactiveQueueByPriority, priority, entry);
                }
            }
        }

        /// <summary>
        /// Buffers a timer-based entry under the same replace-or-append rules as the normal list,
        /// without touching Count, then restarts the priority's quiet-period timer.
        /// </summary>
        private void AddOrUpdateEntryDelayedQueue(ReactiveQueueEntry<TEntry> entry, TPriority priority)
        {
            DelayedEntries delayedEntries = null;
            if (this.delayedEntryByPriority?.TryGetValue(priority, out delayedEntries) ?? false)
            {
                lock (delayedEntries.SyncLock)
                {
                    // The new dictionary holds the same Entries list objects, so AddEntry and
                    // UpdateEntry change the real buffers while the shared helpers keep their
                    // dictionary signature.
                    Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> searchBuffer =
                        this.delayedEntryByPriority.ToDictionary(pair => pair.Key, pair => pair.Value.Entries);

                    int entryIndex = this.GetIndexIfMatch(searchBuffer, priority, entry.Value, priority);

                    if (entryIndex != DefaultIndex || this.IsListOfUniqueNotEmpty(searchBuffer, priority, ref entryIndex))
                    {
                        this.UpdateEntry(searchBuffer, priority, entry, entryIndex);
                    }
                    else
                    {
                        // Passing false skips the Count increase and the pulse; Count rises only
                        // when TimerHandler moves the entry into the normal list.
                        this.AddEntry(searchBuffer, priority, entry, false);
                    }

                    // Each enqueue pushes the timer out again, so the buffer is flushed one quiet
                    // duration after the last enqueue.
                    delayedEntries.ResetTimer();
                }
            }
        }

        /// <summary>
        /// A default (zero) quiet duration means no buffer for this priority. The map is created on
        /// first need, so it stays null when no priority uses a delay.
        /// </summary>
        private void InitializeDelayedPriorityList(TPriority priority, int capacity = 0, TimeSpan quietDuration = default)
        {
            if (quietDuration == default)
            {
                Log.Debug($"{QueueTag} {nameof(this.InitializeDelayedPriorityList)}: priority {priority} doesn't use any delay for enqueuing.");

                return;
            }
            Log.Debug($"{QueueTag} {nameof(this.InitializeDelayedPriorityList)}: priority {priority} quiet duration {quietDuration}");

            if (this.delayedEntryByPriority == null)
            {
                this.delayedEntryByPriority = new Dictionary<TPriority, DelayedEntries>();
            }

            // The priority is passed as the timer state, so one handler serves all priorities.
            this.delayedEntryByPriority[priority] = new DelayedEntries(
                priority,
                capacity,
                this.TimerHandler,
                quietDuration);
        }

        private ReactiveQueueEntry<TEntry> DequeueItemInternal((TPriority priority, int index) item)
        {
            lock (this.QueueLock)
            {
                ReactiveQueueEntry<TEntry> entry = this.RemoveEntry(item.priority, item.index);

                Log.Debug($"{QueueTag} {nameof(this.DequeueItem)}: value {entry.Value}");

                return entry;
            }
        }

        /// <summary>
        /// A count of DefaultIndex means everything from index onward. A negative index, or a count
        /// not greater than index, does nothing.
        /// </summary>
        private void RemoveRangeWithCountUpdate(TPriority priority, int index, int count = DefaultIndex)
        {
            if (index < 0 || (count != DefaultIndex && count <= index))
            {
                return;
            }

            lock (this.QueueLock)
            {
                List<ReactiveQueueEntry<TEntry>> queue = this.reactiveQueueByPriority[priority];

                // A count larger than the list is clamped to the list size.
                int countToRemove = count == DefaultIndex || count > queue.Count ? queue.Count : count;

                queue.RemoveRange(index, countToRemove);
                this.Count = Math.Max(0, this.Count - (uint)countToRemove);
            }
        }

        /// <summary>
        /// Appends to the given dictionary's list. For normal lists, shouldConsiderToPulse stays
        /// true, so Count is raised and waiting consumers are woken.
        /// </summary>
        private void AddEntry(Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> dict, TPriority priority, ReactiveQueueEntry<TEntry> entry,
            bool shouldConsiderToPulse = true)
        {
            Log.Debug($"{QueueTag} {nameof(this.AddEntry)} add part: item " + entry.ToString());

            dict[priority].Add(entry);

            if (shouldConsiderToPulse)
            {
                bool wasQueueEmpty = this.IsEmpty;
                this.Count++;

                // Consumers wait only while the queue is empty, so pulsing on the
                // empty-to-non-empty transition is enough to wake them.
                if (wasQueueEmpty)
                {
                    Log.Debug($"{QueueTag} {nameof(this.AddEntry)}: The queue has at least one element to be dequeued. Let's pulse...");

                    System.Threading.Monitor.PulseAll(this.QueueLock);
                }
            }
        }

        /// <summary>
        /// Sequence numbers start at 1 and rise by one per entry under their own lock, recording
        /// creation order across all priorities. Flushing and pattern matching compare against
        /// them.
        /// </summary>
        private ReactiveQueueEntry<TEntry> CreateEntry(TEntry entry)
        {
            lock(this.sequenceNumberLock)
            {
                return new ReactiveQueueEntry<TEntry>()
                {
                    SequenceNumber = this.nextSequenceNumber++,
                    Value = entry,
                };
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once a priority's quiet duration has passed; the state
        /// argument carries that priority.
        /// </summary>
        private void TimerHandler(object state)
        {
            TPriority priority = (TPriority)state;
            List<ReactiveQueueEntry<TEntry>> newEntries = null;

            Log.Debug($"{QueueTag} Timer elapsed for priority {priority}");

            DelayedEntries delayedEntries = null;
            if (this.delayedEntryByPriority?.TryGetValue(priority, out delayedEntries) ?? false)
            {
                lock(delayedEntries.SyncLock)
                {
                    // Drains the buffer under SyncLock into a local copy, so new enqueues for the
                    // next quiet period can proceed while the copy is merged.
                    newEntries = delayedEntries.Entries.ToList();
                    delayedEntries.Entries.Clear();
                }

                lock (this.QueueLock)
                {
                    // Drained entries of a blocked priority are discarded.
                    if (this.blockedPriorities.Contains(priority))
                    {
                        return;
                    }

                    foreach(ReactiveQueueEntry<TEntry> entry in newEntries)
                    {
                        // Each entry goes through normal matching, so it can overwrite an entry
                        // already in the normal list. Appended entries raise Count and pulse
                        // consumers.
                        this.AddOrUpdateEntryToNormalQueue(entry, priority);
                    }
                }
            }
        }

        /// <summary>
        /// The replacing entry carries a newer sequence number than the one it overwrites, and
        /// Count stays as it is.
        /// </summary>
        private void UpdateEntry(Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> dict, TPriority priority, ReactiveQueueEntry<TEntry> entry,
            int indexToUpdate)
        {
            Log.Debug($"{QueueTag} {nameof(this.UpdateEntry)}: item erased " +
                dict[priority][indexToUpdate].ToString() + " by " + entry.ToString());

            // This will overrite the current entry Value reference 
            dict[priority][indexToUpdate] = entry;
        }

        private ReactiveQueueEntry<TEntry> RemoveEntry(TPriority priority, int index = 0)
        {
            lock (this.QueueLock)
            {
                // ElementAtOrDefault yields null for an index outside the list; in that case
                // nothing is removed and null is returned.
                ReactiveQueueEntry<TEntry> entry = this.reactiveQueueByPriority[priority].ElementAtOrDefault(index);
                if (entry != null)
                {
                    // Count is decremented only while above zero, so it cannot wrap below zero
                    // here.
                    if(this.Count != 0)
                    {
                        this.Count--;
                    }

                    this.reactiveQueueByPriority[priority].RemoveAt(index);

                    Log.Debug($"{QueueTag} {nameof(this.RemoveEntry)}: item " + entry.ToString());
                }

                return entry;
            }
        }

        /// <summary>
        /// Returns DefaultIndex when there is no entry or the derived class gives no enqueue
        /// pattern, which makes the caller append instead of replace.
        /// </summary>
        private int GetIndexIfMatch(Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> dict, TPriority priorityToInspect, TEntry entryToInspect,
            TPriority priorityIfMatch)
        {
            if(entryToInspect == null)
            {
                return DefaultIndex;
            }

            object patternEntryToInspect = this.GetPatternToMatchForEnqueue(priorityToInspect, entryToInspect);
            if (patternEntryToInspect == null)
            {
                return DefaultIndex;
            }

            return this.FindIndexOfPatternAndTryReplaceReference(dict, patternEntryToInspect, priorityIfMatch, entryToInspect);
        }

        /// <summary>
        /// Returns null when there is no match, and the four-argument FlushEntries then removes
        /// nothing.
        /// </summary>
        private IEnumerable<int> GetIndexesIfMatch(TPriority priorityToInspect, ReactiveQueueEntry<TEntry> entryToInspect,
            TPriority priorityIfMatch)
        {
            if (entryToInspect == null)
            {
                return null;
            }

            object patternEntryToInspect = this.GetPatternToMatchForDequeue(priorityToInspect, entryToInspect.Value);
            if (patternEntryToInspect == null)
            {
                return null;
            }

            return this.FindIndexesOfPattern(patternEntryToInspect, entryToInspect.SequenceNumber, priorityIfMatch);
        }

        /// <summary>
        /// Finds the first entry in priorityIfMatch whose IMatchProperty StringValue or IntValue
        /// equals the pattern, and returns its index, or DefaultIndex if none matches.
        /// </summary>
        private int FindIndexOfPatternAndTryReplaceReference(Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> dict, object patternToMatch,
            TPriority priorityIfMatch, TEntry entryToInspect)
        {
            ReactiveQueueEntry<TEntry> entryIfMatch = null;

            if (patternToMatch is string sEntryToMatch)
            {
                entryIfMatch = dict[priorityIfMatch].Find(i => (i.Value as IMatchProperty)?.StringValue == sEntryToMatch);
            }
            else if (patternToMatch is int iEntryToMatch)
            {
                entryIfMatch = dict[priorityIfMatch].Find(i =>
                {
                    var property = i.Value as IMatchProperty;
                    if (property == null)
                    {
                        return false;
                    }

                    return property.IntValue == iEntryToMatch;
                });
            }
            else
            {
                throw new NotImplementedException();
            }

            if(entryIfMatch != null)
            {
                Log.Debug($"{QueueTag} {nameof(this.GetIndexIfMatch)}: item to erase found.");

                try
                {
                    IMatchProperty entryIfMatchProperty = ((IMatchProperty)entryIfMatch.Value);
                    // When the matched entry asks to keep its SpecificReference, the reference is
                    // copied onto the incoming item before that item overwrites it.
                    if (entryIfMatchProperty.KeepSpecificReferenceAfterMatch)
                    {
                        ((IMatchProperty)(object)entryToInspect).SpecificReference = entryIfMatchProperty.SpecificReference;
                    }
                }
                catch (NotImplementedException)
                {
                    // A property that throws NotImplementedException only produces this log
                    // message; the matched index is still returned.
                    Log.Info("Your are using matching pattern. Put KeepSpecificReferenceAfterMatch to false, if you don't want to exchange a reference before to override an item.");
                }

                return dict[priorityIfMatch].IndexOf(entryIfMatch);
            }

            return DefaultIndex;
        }

        /// <summary>
        /// Collects the indexes of entries older than sequenceOrder whose StringValue or IntValue
        /// equals the pattern, sorted in descending order; returns null when there are none.
        /// </summary>
        private IEnumerable<int> FindIndexesOfPattern(object patternToMatch, ulong sequenceOrder, TPriority priorityIfMatch)
        {
            IEnumerable<ReactiveQueueEntry<TEntry>> entriesToRemove = null;
            if (patternToMatch is string sEntryToMatch)
            {
                entriesToRemove = from i in this.reactiveQueueByPriority[priorityIfMatch]
                                      where i.SequenceNumber < sequenceOrder && (i.Value as IMatchProperty)?.StringValue == sEntryToMatch
                                      select i;
            }
            else if (patternToMatch is int iEntryToMatch)
            {
                entriesToRemove =
                    from i in this.reactiveQueueByPriority[priorityIfMatch]
                    where i.SequenceNumber < sequenceOrder
                    && ((i.Value as IMatchProperty)?.IntValue == iEntryToMatch)
                    select i;
            }
            else
            {
                throw new NotImplementedException();
            }

            int sequenceCount;

            // The query is deferred, so Count() and the foreach each run it over the list again.
            if ((sequenceCount = entriesToRemove.Count()) > 0)
            {
                Log.Debug($"{QueueTag} {nameof(this.GetIndexIfMatch)}: item(s) to erase found.");

                List<int> indexesToRemove = new List<int>(sequenceCount);
                foreach (ReactiveQueueEntry<TEntry> entry in entriesToRemove)
                {
                    indexesToRemove.Add(this.reactiveQueueByPriority[priorityIfMatch].IndexOf(entry));
                }

                return indexesToRemove.OrderByDescending(i => i);
            }

            return null;
        }

        /// <summary>
        /// Detects a single-slot list (capacity 1) that already holds an entry, and in that case
        /// sets the update index to 0.
        /// </summary>
        private bool IsListOfUniqueNotEmpty(Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> dict, TPriority priority,
            ref int indexToUpdate)
        {
            var queue = dict[priority];
            bool result = queue.Capacity == 1 && queue.Count > 0;

            if (result)
            {
                indexToUpdate = 0;
            }

            return result;
        }
        #endregion

        #region Local types
        /// <summary>
        /// Holds one priority's buffer of timer-based entries together with a one-shot timer;
        /// SyncLock guards the entries and timer changes.
        /// </summary>
        private class DelayedEntries : IDisposable
        {
            private readonly TPriority priority;

            private readonly TimeSpan interval = Timeout.InfiniteTimeSpan;

            public object SyncLock { get; } = new object();

            private Timer timer;

            private bool isDisposed;

            public DelayedEntries(TPriority priority, int capacity, TimerCallback timerCallback, TimeSpan quietDuration)
            {
                this.interval = quietDuration;

                // An infinite due time creates the timer stopped, so it first fires only after
                // ResetTimer.
                this.timer = new Timer(timerCallback, priority, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

                this.priority = priority;
                this.Entries = new List<ReactiveQueueEntry<TEntry>>(capacity);
            }

            public List<ReactiveQueueEntry<TEntry>> Entries { get; }

            public void Dispose()
            {
                this.Dispose(true);
                 GC.SuppressFinalize(this);
            }

            internal void ResetTimer()
            {
                lock(this.SyncLock)
                {
                    // A due time of interval with an infinite period gives one callback per reset,
                    // and each call replaces the pending one.
                    this.timer?.Change(this.interval, Timeout.InfiniteTimeSpan);

                    Log.Debug($"{QueueTag} Timer reset for {priority} for 'debouncing' purposes");
                }
            }

            /// <summary>
            /// isDisposed makes repeated calls do nothing. The timer is disposed under SyncLock and
            /// set to null, after which ResetTimer does nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if(this.isDisposed)
                {
                    return;
                }

                if(disposing)
                {
                    lock(this.SyncLock)
                    {
                        this.timer?.Dispose();
                        this.timer = null;
                    }
                }

                this.isDisposed = true;
            }
        }
        #endregion

        #region Attributes
        protected const string QueueTag = "[QUEUE]";

        /// <summary>
        /// DefaultIndex (-1) means no index or no count limit, and DefaultIndex + 1 is 0, the front
        /// of a list.
        /// </summary>
        private const int DefaultIndex = -1;

        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private readonly Dictionary<TPriority, List<ReactiveQueueEntry<TEntry>>> reactiveQueueByPriority;

        private readonly List<TPriority> blockedPriorities = new List<TPriority>();

        /// <summary>
        /// Stays null until a priority is initialized with a quiet duration, and only such
        /// priorities get an entry.
        /// </summary>
        private Dictionary<TPriority, DelayedEntries> delayedEntryByPriority;

        private bool completeAdding;

        private ulong nextSequenceNumber = 1;

        /// <summary>
        /// Holds the number of entries in the normal lists only.
        /// </summary>
        private uint count;
        private object sequenceNumberLock = new object();
        #endregion
    }
}
