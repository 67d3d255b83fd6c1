/*
 * Runs posted callbacks on the GLib main loop and installs itself as the current
 * SynchronizationContext. A GLib timeout fires every 5 ms at default-idle priority and drains a
 * blocking queue. Post enqueues a callback and returns. Send enqueues a callback, waits until it
 * has run, then rethrows any exception it raised. Dispose restores the earlier context and closes
 * the queue, after which the timer drains what is left, frees the queue and removes itself.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using GLib;

namespace Solnerel.Rx
{

    public class UISynchronizationContext : SynchronizationContext, IDisposable {

        /// <summary>
        /// Dispose reinstalls this context so the one current before construction becomes current
        /// again.
        /// </summary>
        readonly SynchronizationContext previousSyncContext;

        BlockingCollection<Action> syncQueue = new BlockingCollection<Action>();
        bool isDisposed = false;

        public UISynchronizationContext() {
            previousSyncContext = Current;
            SetSynchronizationContext(this);
            GLib.Timeout.Add(5, () => {
                while (syncQueue.TryTake(out var f))
                    f?.Invoke();

                var isTerminating = syncQueue.IsCompleted;
                if (isTerminating) {
                    syncQueue.Dispose();
                    syncQueue = null;
                }
                // Returning false removes the GLib timeout, so polling stops once the queue is
                // completed and empty.
                return !isTerminating;
            }, Priority.DefaultIdle);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override void Post(SendOrPostCallback d, object state) {
            // After adding is completed or the queue is released, callbacks are dropped without
            // running.
            if (!(syncQueue?.IsAddingCompleted ?? true))
                syncQueue.Add(new Action(() => d(state)));
        }

        public override void Send(SendOrPostCallback d, object state) {
            Exception error = null;

            using (var mre = new ManualResetEvent(false)) {
                // If the queue is closed, Send returns without running d and without waiting.
                if (!(syncQueue?.IsAddingCompleted ?? true)) {
                    syncQueue.Add(new Action(() => {
                        try {
                            d(state);
                        }
                        catch (Exception exc) {
                            error = exc;
                        }
                        finally {
                            mre.Set();
                        }
                    }));
                    mre.WaitOne();
                }
            }

            if (error != null)
                throw error;
        }

        protected virtual void Dispose(bool disposing) {
            if (isDisposed)
                return;

            if (disposing) {
                SetSynchronizationContext(previousSyncContext);
                syncQueue.CompleteAdding();
            }

            isDisposed = true;
        }
    }
}
