/*
 * Wraps a queued item together with its sequence number and, after a merging dequeue, the values
 * of the entries combined into it.
 */
using System.Collections.Generic;

namespace Solnerel.Device
{
    public class ReactiveQueueEntry<TEntry>
        where TEntry : class
    {
        public TEntry Value { get; internal set; }

        /// <summary>
        /// False when Values is null or empty, so an allocated but empty list does not count as
        /// packed.
        /// </summary>
        public bool AreEntriesPacked => this.Values?.Count > 0;

        public IList<TEntry> Values { get; internal set; }
        public ulong SequenceNumber { get; internal set; }

        /// <summary>
        /// Returns Value followed by any merged Values, or null when Value is null.
        /// </summary>
        public IList<TEntry> GetAllEntries()
        {
            if(this.Value == null)
            {
                return null;
            }

            List<TEntry> entries = new List<TEntry>() {this.Value};
            if(this.AreEntriesPacked)
            {
                entries.AddRange(this.Values);
            }

            return entries;
        }

        public override string ToString()
        {
            string valuesToStr = this.AreEntriesPacked ? $"{nameof(this.Values)} has {this.Values.Count} items" : string.Empty;

            return $"{nameof(ReactiveQueueEntry<TEntry>)}: {nameof(this.SequenceNumber)} = {this.SequenceNumber} | " +
                   $"Value = {this.Value.ToString()} | {nameof(this.AreEntriesPacked)} = {this.AreEntriesPacked} | " +
                   valuesToStr;
        }
    }
}
