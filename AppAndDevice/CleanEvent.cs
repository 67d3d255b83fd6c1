using System;
using System.Collections.Generic;

namespace AppAndDevice
{
    /// <summary>
    /// Do NOT use in new code. Use standard C# events instead.
    ///
    /// A class that can register and unregister multiple handlers to an event, avoiding
    /// potential null reference exception that may be caused by register/unregister events
    /// by using regular event += syntax, and can be safer in multi-threading environments than
    /// using regular events.
    /// </summary>
    /// <typeparam name="T">the parameter type that the event handler uses</typeparam>
    public class CleanEvent<T>
    {
        /// <summary>
        /// Every add and remove of InternalEvent is paired with the delegates list under syncLock,
        /// so the list always shows what is subscribed.
        /// </summary>
        private event EventHandler<T> InternalEvent;

        public void Register(EventHandler<T> handler)
        {
            lock (syncLock)
            {
                // A handler that is already in the list is ignored, so it runs at most once per
                // Signal.
                if (!delegates.Contains(handler))
                {
                    InternalEvent += handler;
                    delegates.Add(handler);
                }
            }
        }

        public void Unregister(EventHandler<T> handler)
        {
            lock (syncLock)
            {
                if (delegates.Contains(handler))
                {
                    InternalEvent -= handler;
                    delegates.Remove(handler);
                }
            }
        }

        public void UnregisterAll()
        {
            lock (syncLock)
            {
                // Handlers are detached one by one before the list is cleared, so the event and
                // the list stay in step.
                foreach (var handler in delegates)
                {
                    InternalEvent -= handler;
                }

                delegates.Clear();
            }
        }

        public void Signal(object sender, T eventArgs)
        {
            // Signal takes no lock; the null-conditional call reads the delegate once, so an
            // unregister during the call does not cause a null dereference.
            this.InternalEvent?.Invoke(sender, eventArgs);
        }

        private object syncLock = new object();
        private List<EventHandler<T>> delegates = new List<EventHandler<T>>();
    }
}
