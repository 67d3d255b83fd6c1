using System;
using Solnerel.Types;

namespace KVMClient
{
    /// <summary>
    /// Options relating to ContextAndPresence monitoring and control
    /// </summary>
    public class ContextAndPresenceMonitorTimings : IEquatable<ContextAndPresenceMonitorTimings>, IDeepCloneable
    {
        /// <summary>
        /// Duration after each successful context retrieval before the next request is triggered
        /// </summary>
        public TimeSpan? AfterSuccessfulContextRetrievalDelay { get; set; }

        /// <summary>
        /// Duration after each unsuccessful context retrieval before the next request is triggered
        /// </summary>
        public TimeSpan? AfterUnsuccessfulContextRetrievalDelay { get; set; }

        /// <summary>
        /// Equality comparison operator
        /// </summary>
        /// <param name="left">ContextAndPresenceMonitorTimings object on left side of operator</param>
        /// <param name="right">ContextAndPresenceMonitorTimings object on right side of operator</param>
        /// <returns>true if equal else false</returns>
        public static bool operator ==(ContextAndPresenceMonitorTimings left, ContextAndPresenceMonitorTimings right)
        {
            // Checking for the same reference first makes null == null true without calling
            // Equals.
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;
            return left.Equals(right);
        }

        /// <summary>
        /// Inequality comparison operator
        /// </summary>
        /// <param name="left">ContextAndPresenceMonitorTimings object on left side of operator</param>
        /// <param name="right">ContextAndPresenceMonitorTimings object on right side of operator</param>
        /// <returns>true if not equal else false</returns>
        public static bool operator !=(ContextAndPresenceMonitorTimings left, ContextAndPresenceMonitorTimings right)
        {
            // Defined through == so both operators follow the same null rules.
            return !(left == right);
        }

        /// <summary>
        /// Equality comparer
        /// </summary>
        /// <param name="obj">Object to compare to this object</param>
        /// <returns>True if equal else false</returns>
        public override bool Equals(object obj)
        {
            // Null or a different type returns false; the same-type check is made in the typed
            // Equals.
            var other = obj as ContextAndPresenceMonitorTimings;

            return (other != null)
                ? Equals(other)
                : false;
        }

        /// <summary>
        /// Equality comparer
        /// </summary>
        /// <param name="other">ContextAndPresenceMonitorTimings object to compare to this object</param>
        /// <returns>True if equal, else false</returns>
        public bool Equals(ContextAndPresenceMonitorTimings other)
        {
            //Check whether the compared object is null.
            if (Object.ReferenceEquals(other, null)) return false;

            //Check whether the compared object references the same data.
            if (Object.ReferenceEquals(this, other)) return true;

            // Check whether other is the same type
            if (GetType() != other.GetType())
                return false;

            //Check whether the objects properties are equal.
            return AfterSuccessfulContextRetrievalDelay == other.AfterSuccessfulContextRetrievalDelay && AfterUnsuccessfulContextRetrievalDelay == other.AfterUnsuccessfulContextRetrievalDelay;
        }

        /// <summary>
        /// Hash code implementation
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Rotates the first hash left by 2 bits so swapping the two delays usually gives a
            // different hash.
            int hash = AfterSuccessfulContextRetrievalDelay.GetHashCode();
            hash = (hash << 2) | (hash >> (32 - 2));
            // If the second delay is null the lifted addition is null and the hash becomes 0,
            // whatever the first delay was. This agrees with Equals but groups many values into
            // one hash.
            hash = (hash + AfterUnsuccessfulContextRetrievalDelay?.GetHashCode()) ?? 0;

            return hash;
        }

        /// <summary>
        /// Clone the object 
        /// </summary>
        /// <returns>The clone</returns>
        public virtual object DeepClone()
        {
            // Subclasses can override this and pass their own instance to the protected overload
            // to copy the base fields.
            return DeepClone(new ContextAndPresenceMonitorTimings());
        }

        /// <summary>
        /// Convert the options to a string respresentation
        /// </summary>
        /// <returns>ContextAndPresenceMonitorTimings options as a string</returns>
        public override string ToString()
        {
            return $"{nameof(AfterSuccessfulContextRetrievalDelay)}={AfterSuccessfulContextRetrievalDelay}, " +
                   $"{nameof(AfterUnsuccessfulContextRetrievalDelay)}={AfterUnsuccessfulContextRetrievalDelay}";
        }

        /// <summary>
        /// Clone the object 
        /// </summary>
        /// <param name="obj">Source object</param>
        /// <returns>The clone</returns>
        protected ContextAndPresenceMonitorTimings DeepClone(ContextAndPresenceMonitorTimings obj)
        {
            // TimeSpan? is a value type, so plain assignment already gives an independent copy.
            obj.AfterSuccessfulContextRetrievalDelay = AfterSuccessfulContextRetrievalDelay;
            obj.AfterUnsuccessfulContextRetrievalDelay = AfterUnsuccessfulContextRetrievalDelay;

            return obj;
        }
    }
}
