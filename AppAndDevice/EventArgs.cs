using System;

namespace AppAndDevice
{
    /// <summary>
    /// Provides a generic argument for any event the pass a single value
    /// on to subscribers.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the single value for the event handler to pass to its subscribers.
    /// </typeparam>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Value is set only here and cannot be changed afterwards.
        /// </summary>
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
