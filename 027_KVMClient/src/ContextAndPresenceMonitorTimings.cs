/*
 * Holds two optional delays, one for after a successful context retrieval and one for after an
 * unsuccessful one, and gives the holder value semantics. Equality, hashing, text and copying all
 * depend on just these two values. A null delay is a valid state and compares equal only to
 * another null delay. DeepClone creates a fresh instance and passes it to the protected overload,
 * which copies both values into whatever instance it is given.
 */
using System;
using Solnerel.Types;

namespace KVMClient
{
    public class ContextAndPresenceMonitorTimings : IEquatable<ContextAndPresenceMonitorTimings>, IDeepCloneable
    {
        public TimeSpan? AfterSuccessfulContextRetrievalDelay { get; set; }
        public TimeSpan? AfterUnsuccessfulContextRetrievalDelay { get; set; }

        /// <summary>
        /// Two null references compare equal. A null left operand against a non-null right operand
        /// gives false without calling Equals.
        /// </summary>
        public static bool operator ==(ContextAndPresenceMonitorTimings left, ContextAndPresenceMonitorTimings right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ContextAndPresenceMonitorTimings left, ContextAndPresenceMonitorTimings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ContextAndPresenceMonitorTimings);
        }

        public bool Equals(ContextAndPresenceMonitorTimings other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Requires identical runtime types, so an instance of a derived type never equals a
            // base instance, even when both delays match.
            if (GetType() != other.GetType()) return false;
            return AfterSuccessfulContextRetrievalDelay == other.AfterSuccessfulContextRetrievalDelay
                && AfterUnsuccessfulContextRetrievalDelay == other.AfterUnsuccessfulContextRetrievalDelay;
        }

        public override int GetHashCode()
        {
            // A null delay contributes 0. The first hash is shifted left two bits and ORed with
            // itself shifted right 30, then the second hash is added, so swapping the two delays
            // usually changes the result.
            var hashCode = AfterSuccessfulContextRetrievalDelay?.GetHashCode() ?? 0;
            hashCode = (hashCode << 2) | (hashCode >> 30);
            return hashCode + (AfterUnsuccessfulContextRetrievalDelay?.GetHashCode() ?? 0);
        }

        public virtual object DeepClone()
        {
            return DeepClone(new ContextAndPresenceMonitorTimings());
        }

        public override String ToString()
        {
            return $"{nameof(AfterSuccessfulContextRetrievalDelay)}={AfterSuccessfulContextRetrievalDelay}, " +
                   $"{nameof(AfterUnsuccessfulContextRetrievalDelay)}={AfterUnsuccessfulContextRetrievalDelay}";
        }

        /// <summary>
        /// Copies both delays into obj and returns it. A derived type can pass its own instance
        /// here. Since TimeSpan? is a value type, the clone and the source share no state.
        /// </summary>
        protected ContextAndPresenceMonitorTimings DeepClone(ContextAndPresenceMonitorTimings obj)
        {
            obj.AfterSuccessfulContextRetrievalDelay = AfterSuccessfulContextRetrievalDelay;
            obj.AfterUnsuccessfulContextRetrievalDelay = AfterUnsuccessfulContextRetrievalDelay;
            return obj;
        }
    }
}
