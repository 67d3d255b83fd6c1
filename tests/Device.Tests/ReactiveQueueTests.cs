/*
 * Checks ReactiveQueueBase through small subclasses that declare one bounded list per priority.
 * Entries are consumed by priority and then in arrival order. A blocked priority drops its
 * entries, including those waiting on a timer. Consume reports the end once adding is complete and
 * the queue is drained.
 */
using System;
using Solnerel.Device;
using Xunit;

namespace Device.Tests
{
    public class ReactiveQueueTests
    {
        /// <summary>
        /// The entries come out in this declaration order: Urgent first, then Latest, then Normal.
        /// </summary>
        private enum Priority
        {
            Urgent,
            Latest,
            Normal,
        }

        /// <summary>A queue as the device declares its own: a list per priority, "Latest" keeping only its newest entry.</summary>
        private sealed class Queue : ReactiveQueueBase<Priority, string>
        {
            protected override void InitializationOfValueTypes()
            {
                InitializePriorityLists(Priority.Urgent, 8);
                // With a capacity of one, a newer Latest entry replaces the one already queued.
                InitializePriorityLists(Priority.Latest, 1);
                InitializePriorityLists(Priority.Normal, 8);
            }
        }

        /// <summary>
        /// Asserting that Consume succeeded makes an empty queue fail the test here instead of
        /// yielding no entry.
        /// </summary>
        private static string Next(Queue queue)
        {
            Assert.True(queue.Consume(out var entry));
            return entry.Value;
        }

        [Fact]
        public void EntriesComeOutByPriorityThenInOrder()
        {
            var queue = new Queue();
            queue.EnqueueItem("normal 1", Priority.Normal);
            queue.EnqueueItem("latest 1", Priority.Latest);
            queue.EnqueueItem("urgent 1", Priority.Urgent);
            queue.EnqueueItem("latest 2", Priority.Latest);
            queue.EnqueueItem("urgent 2", Priority.Urgent);

            // Five entries went in but four are counted, because "latest 2" replaced "latest 1".
            Assert.Equal(4u, queue.Count);
            Assert.Equal(new[] { "urgent 1", "urgent 2", "latest 2", "normal 1" },
                         new[] { Next(queue), Next(queue), Next(queue), Next(queue) });
            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void ABlockedPriorityDropsItsEntriesUntilUnblocked()
        {
            var queue = new Queue();
            queue.EnqueueItem("normal 1", Priority.Normal);

            // This removes "normal 1", already queued, and makes the next Normal entry be dropped.
            queue.ClearAndBlockPriority(Priority.Normal);
            queue.EnqueueItem("normal 2", Priority.Normal);
            Assert.True(queue.IsEmpty);

            // Unblocking lets later entries in; entries dropped while blocked don't return.
            queue.UnblockPriority(Priority.Normal);
            queue.EnqueueItem("normal 3", Priority.Normal);
            Assert.Equal("normal 3", Next(queue));
        }

        /// <summary>
        /// Implementing IEnqueueOnTimer routes this type's Normal entries through the priority's
        /// delay.
        /// </summary>
        private sealed class Debounced : IEnqueueOnTimer { }

        /// <summary>A queue whose "Normal" entries of a timer type wait out a short quiet period first.</summary>
        private sealed class DelayingQueue : ReactiveQueueBase<Priority, object>
        {
            protected override void InitializationOfValueTypes()
            {
                InitializePriorityLists(Priority.Urgent, 8);
                InitializePriorityLists(Priority.Latest, 1);
                // The third argument is the quiet period Normal timer entries wait before they are
                // queued.
                InitializePriorityLists(Priority.Normal, 8, TimeSpan.FromMilliseconds(50));
            }
        }

        [Fact]
        public void ABlockedPriorityDropsItsDelayedEntriesToo()
        {
            var queue = new DelayingQueue();
            queue.EnqueueItem(new Debounced(), Priority.Normal);

            queue.ClearAndBlockPriority(Priority.Normal);
            // Sleeping six times the 50 ms delay lets the timer fire; the queue must still be
            // empty.
            System.Threading.Thread.Sleep(300);

            Assert.True(queue.IsEmpty);
        }

        [Fact]
        public void ConsumingEndsOnceAddingIsCompleteAndTheQueueIsEmpty()
        {
            var queue = new Queue();
            queue.EnqueueItem("normal 1", Priority.Normal);
            queue.CompleteAdding = true;
            // Once CompleteAdding is set, this entry is not accepted; only "normal 1" comes out.
            queue.EnqueueItem("normal 2", Priority.Normal);

            Assert.Equal("normal 1", Next(queue));
            // With adding complete and nothing left, Consume returns false with a null entry
            // instead of waiting.
            Assert.False(queue.Consume(out var none));
            Assert.Null(none);
        }
    }
}
