/*
 * Marshals callbacks onto the GLib main loop. The constructor makes this the current context and
 * registers an idle handler; on each idle pass the handler waits up to 5 ms for one queued action
 * and runs it. Post queues work and returns at once, while Send queues work and blocks until the
 * idle handler has run it. Dispose puts the earlier context back and closes the queue. The idle
 * handler then drains what is left, disposes the queue and unregisters itself.
 */
namespace Solnerel.Rx
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    using GLib;

    public class UISynchronizationContext : SynchronizationContext, IDisposable
    {
        #region Fields
        /// <summary>
        /// The context that was current at construction, which Dispose restores.
        /// </summary>
        private readonly SynchronizationContext previousSyncContext;

        /// <summary>
        /// Set to null by the idle handler once the queue is completed; Post checks for that.
        /// </summary>
        private BlockingCollection<Action> syncQueue = new BlockingCollection<Action>();

        private bool isDisposed;
        #endregion

        #region Constructors

        public UISynchronizationContext()
        {
            this.previousSyncContext = SynchronizationContext.Current;

            SynchronizationContext.SetSynchronizationContext(this);

            Idle.Add(
                () =>
                    {
                        Action a;

                        if (this.syncQueue.TryTake(out a, 5) &&
                            a != null)
                        {
                            a();
                        }

                        bool isCompleted = this.syncQueue.IsCompleted;
                        if (isCompleted)
                        {
                            this.syncQueue.Dispose();
                            this.syncQueue = null;
                        }

                        // Returning false removes the handler from the GLib loop. IsCompleted
                        // turns true only after CompleteAdding and once the queue is empty, so
                        // actions queued before Dispose still run.
                        return !isCompleted;
                    });
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Overrides

        public override void Post(SendOrPostCallback d, object state)
        {
            // Posts made after Dispose, or after the idle handler has released the queue, are
            // dropped without error.
            if (!(this.syncQueue?.IsAddingCompleted ?? true))
            {
                this.syncQueue.Add(() =>
                                       {
                                           d(state);
                                           return;
                                       });
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Set inside the queued action and read after the wait, so an exception from the
            // callback is rethrown on the thread that called Send.
            Exception error = null;

            using (ManualResetEvent mre = new ManualResetEvent(false))
            {
                this.syncQueue.Add(() =>
                                       {
                                           try
                                           {
                                               d(state);
                                           }
                                           catch (Exception ex)
                                           {
                                               error = ex;
                                           }
                                           finally
                                           {
                                               mre.Set();
                                           }
                                       });
                mre.WaitOne();
            }

            if (error != null)
            {
                throw error;
            }
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing.
            if (this.isDisposed)
            {
                return;
            }
            if (disposing)
            {
                SynchronizationContext.SetSynchronizationContext(this.previousSyncContext);
                this.syncQueue.CompleteAdding();
            }

            this.isDisposed = true;
        }
    }
}	 
