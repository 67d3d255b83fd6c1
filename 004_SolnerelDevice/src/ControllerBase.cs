using System;
using System.Collections.Generic;
using System.Threading;

using AppAndDevice;
using Utilities.Device;
using System.Runtime.CompilerServices;

namespace Solnerel.Device
{
    using Solnerel.Device.Interfaces;
    using NLog;

    /// <summary>
    /// Base class for all request processors. It holds a queue that is consumed by a background thread started on the first event (FireFirstEventToInitializeObserver).
    /// It also maintains the observers of the Changed event.
    /// The BaseObject property of type TTypeEvent can't be sent directly to the observers.
    /// </summary>
    public abstract class ControllerBase<TTypeEvent, TPriority, TEntry> : IController, IDisposable, IDeviceEvent
        where TTypeEvent : class
        where TPriority : struct, Enum
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
        protected const string InitializationString = "First event for observers";
        private bool isFirstEventFired = false;
        private bool isDisposed = false;
        private readonly object eventLock = new object();

        /// <remarks>Tag used as a prefix in the logs and in the name of the processing thread.</remarks>
        protected abstract string ControllerTag { get; }
        protected object SyncLock { get; } = new object();
        protected abstract void ProcessConsumption(ReactiveQueueEntry<TEntry> entry);

        /// <summary>
        /// Allows to specify a base object to send betwteen processing layers.
        /// </summary>
        protected TTypeEvent BaseObject { get; set; }
        protected ReactiveQueueBase<TPriority, TEntry> Queue { get; private set; }

        public event EventHandler<EventArgs> Changed
        {
            add
            {
                // The add and remove accessors share one lock, so subscription changes and their
                // logging stay consistent.
                lock (this.eventLock)
                {
                    this.ChangedInternal += value;

                    Log.Debug($"{this.ControllerTag} {this.GetType().Name}.Changed += {value.Target}.{value.Method.Name}");
                }
            }
            remove
            {
                lock (this.eventLock)
                {
                    this.ChangedInternal -= value;

                    Log.Debug($"{this.ControllerTag} {this.GetType().Name}.Changed -= {value.Target}.{value.Method.Name}");
                }
            }
        }
        private event EventHandler<EventArgs> ChangedInternal;

        protected ControllerBase(ReactiveQueueBase<TPriority, TEntry> queue)
        {
            this.Queue = queue;
        }

        /// <summary>
        /// Starts the processing of the queue on the first call.
        /// </summary>
        public virtual void FireFirstEventToInitializeObserver()
        {
            // This flag is not locked, so concurrent first calls could start two consumer threads;
            // callers are expected to call this from one thread.
            if (this.isFirstEventFired)
                return;

            this.StartProcessingThread();
            this.isFirstEventFired = true;

            WriterAccess.Instance.AddOrUpdate($"Controller.ControllerBase.{this.ControllerTag}", "Running");
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Signals the object for which the state just changed to the ChangedInternal invocation list.
        /// When the object is an EventArgs type, it's as is.
        /// Otherwise it's wrapped in an EventArgs generic type.
        /// </summary>
        protected void SignalBaseChanges(TTypeEvent typeEvent)
        {
            // An EventArgs payload goes out unchanged; any other payload is wrapped. Null or the
            // BaseObject instance itself makes this throw.
            if (typeEvent is EventArgs eventArgs)
                this.ChangedInternal?.Invoke(this, eventArgs);
            else if (typeEvent != null && typeEvent != this.BaseObject)
                this.ChangedInternal?.Invoke(this, new EventArgs<TTypeEvent>(typeEvent));
            else
                throw new InvalidOperationException("Condition not met to signal the event: it's null, it's not an EventArgs type or you are trying to send the BaseObject directly.");
        }

        protected virtual void Dispose(bool disposing)
        {
            // Dispose can be called more than once; later calls do nothing once the flag is set.
            if (this.isDisposed)
                return;

            if (disposing)
            {
                // Disposing the queue is what lets Consume return false and ends the processing
                // thread; the thread is not joined here.
                this.Queue?.Dispose();
                this.Queue = null;

                WriterAccess.Instance.AddOrUpdate($"Controller.ControllerBase.{this.ControllerTag}", "Stopped & disposed");
            }

            this.isDisposed = true;
        }

        private void StartProcessingThread()
        {
            // The thread is marked as background, so a pending queue never keeps the process alive
            // at shutdown.
            var queue = this.Queue;
            new Thread(() =>
            {
                // Entries are handled one at a time on this single thread, so ProcessConsumption
                // overrides never run concurrently with each other.
                while (queue.Consume(out var entry))
                {
                    try
                    {
                        // A failing entry is logged and skipped so one bad request does not stop
                        // the consumer loop for the rest.
                        this.ProcessConsumption(entry);
                    }
                    catch (Exception exc)
                    {
                        Log.Error($"{this.ControllerTag} Exception occurred in async action processing, current information update  = {entry.Value?.ToString() ?? "(unknown information)"}", exc);
                    }
                }
            })
            { Name = $"{this.ControllerTag}_ProcEvent", IsBackground = true }.Start();
        }

    }
}
