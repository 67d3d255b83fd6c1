using System;

namespace Solnerel.Device
{
    /// <summary>
    /// Base for queued actions, identified by a code and ordered by a priority; both type
    /// parameters must be enum types.
    /// </summary>
    internal abstract class BaseAction<TActionCode, TPriority>
        where TActionCode : struct, Enum
        where TPriority : struct, Enum
    {
        /// <summary>
        /// IDs start at 1 rather than 0 so traces read naturally when counting actions by hand.
        /// </summary>
        static BaseAction()
        {
            // On commence l'ID du premier action à 1 pour un usage à la main facile lors des traces...
            nextID = 1;
        }
      
        public UInt64 ID { get; private set; }
        public TPriority PriorityInQueue { get; private set; }
        public TActionCode Code { get; private set; }

        public override string ToString()
        {
            return string.Format(string.Format("{0} #{1}", Code, ID));
        }

        /// <summary>
        /// Shared by every action with the same pair of type arguments, since each closed generic
        /// type has its own static field.
        /// </summary>
        private static UInt64 nextID;
    }
}
