using System.Collections.Generic;
using Utilities.Internal.Shared;

namespace Solnerel.Device
{
    /// <inheritdoc cref="ReactiveQueue{TPriority,TValue}.ReactiveQueueEntry{T}"/>
    public class ReactiveQueueEntry<TEntry>
    {
        /// <summary>
        /// Gets the item stored in this entry.
        /// </summary>
        public TEntry Value { get; internal set; }

        /// <inheritdoc cref="ReactiveQueue{TPriority,TValue}.ReactiveQueueEntry{T}.AreEntriesPacked"/>
        public bool AreEntriesPacked => !Values.IsNullOrEmpty();
        /// <inheritdoc cref="ReactiveQueue{TPriority,TValue}.ReactiveQueueEntry{T}.Values"/>
        public IList<TEntry> Values { get; internal set; }

        /// <inheritdoc cref="ReactiveQueue{TPriority,TValue}.ReactiveQueueEntry{T}.SequenceNumber"/>
        public ulong SequenceNumber { get; internal set; }

        /// <summary>
        /// Gets all entries. That means the <see cref="Value"/> and, if any, all <see cref="Values"/>.
        /// </summary>
        public IList<TEntry> GetAllEntries()
        {
            // A null Value yields null rather than an empty list, so callers must handle null;
            // packed Values are ignored in that case.
            if (Value == null)
            {
                return null;
            }

            // Value always comes first, followed by any packed Values in their stored order.
            var entries = new List<TEntry> { Value };
            // AreEntriesPacked is false for a null or empty Values list, so AddRange is never
            // called on null.
            if (AreEntriesPacked)
            {
                entries.AddRange(Values);
            }

            return entries;
        }

        public override string ToString()
        {
            // The packed-count suffix is added only when entries are packed, so an unpacked
            // entry's text ends with the separator.
            var stringToUpperCamelCase =
                $"{nameof(ReactiveQueueEntry<TEntry>)}: {nameof(SequenceNumber)} = {SequenceNumber} | " +
                $"{nameof(Value)} = {Value} | " +
                $"{nameof(AreEntriesPacked)} = {AreEntriesPacked} | " +
                (AreEntriesPacked ? $"{nameof(Values)} has {Values.Count} items" : string.Empty);

            return stringToUpperCamelCase;
        }
    }
}
