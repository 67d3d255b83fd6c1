using System;

namespace Solnerel.Device
{
    /// <summary>
    /// Represents a base class for actions.
    /// </summary>
    /// <typeparam name="TActionCode">The type that represents the action code.</typeparam>
    /// <typeparam name="TPriority">The type that represents priority in queue.</typeparam>
    public abstract class BaseAction<TActionCode, TPriority> where TActionCode : struct, Enum where TPriority : struct, Enum
    {
        /// <summary>
        /// The counter is shared by every closed generic type built from this class, so IDs are
        /// unique only within one TActionCode/TPriority pairing, and they start at 1.
        /// </summary>
        private static ulong nextID = 1;

        /// <summary>
        /// Gets the unique identifier for the action.
        /// </summary>
        public ulong ID { get; }

        /// <summary>
        /// Gets the priority of the action in the queue.
        /// </summary>
        public TPriority PriorityInQueue { get; }

        /// <summary>
        /// Gets the code representing the action.
        /// </summary>
        public TActionCode Code { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseAction{TActionCode, TPriority}"/> class with the specified action code.
        /// </summary>
        /// <param name="code">The action code.</param>
        /// <param name="priorityInQueue">Priority in queue.</param>
        protected BaseAction(TActionCode code, TPriority priorityInQueue)
        {
            // The increment is not atomic, so actions constructed concurrently on different
            // threads can receive the same ID.
            ID = nextID++;
            Code = code;
            PriorityInQueue = priorityInQueue;
        }

        /// <summary>
        /// Converts the action code to its string representation.
        /// </summary>
        /// <returns>The string representation of the action code.</returns>
        public override string ToString()
        {
            // For example, code Refresh with ID 7 gives "Refresh #7".
            return string.Format("{0} #{1}", Code, ID);
        }
    }
}
