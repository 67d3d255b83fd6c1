/*
 * Holds a transmitter's audio/video statistics in two dictionaries keyed by port index, one for
 * outputs and one for inputs, and gives them value equality, deep cloning, readable text and
 * pipe-separated CSV. The CSV header and row methods are meant to be used with the same
 * IOPortRanges: both walk the input range and then the output range, inclusive at both ends. Where
 * a port has no entry, the row uses the Idle statistics, so every port in the range fills the same
 * columns as its header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using FrameworkHelper;
using ServiceStack;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics for a transmitter.
    /// </summary>
    [DataContract]
    [Api(Description = "TxStatistics")]
    public class TxStatistics : IEquatable<TxStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Used only as the starting capacity of the dictionaries and CSV item lists. It does not
        /// limit how many ports can be stored.
        /// </summary>
        private const int MaxPortCount = 7;

        /// <summary>
        /// Audio/video statistics for an output. Statistics are indexed by display port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OutputsStatisticsByPortIndex", Description = "Audio/video statistics for an output. Statistics are indexed by display port.", IsRequired = true)]
        public Dictionary<int, OutputStatistics> OutputsStatisticsByPortIndex { get; private set; } = new Dictionary<int, OutputStatistics>(MaxPortCount);

        /// <summary>
        /// Audio/video statistics for an input. Statistics are indexed by display port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InputsStatisticsByPortIndex", Description = "Audio/video statistics for an input. Statistics are indexed by display port.", IsRequired = true)]
        public Dictionary<int, InputStatistics> InputsStatisticsByPortIndex { get; private set; } = new Dictionary<int, InputStatistics>(MaxPortCount);

        #region IEquatable

        /// <summary> Implements operator == </summary>
        public static bool operator ==(TxStatistics left, TxStatistics right)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            return left.Equals(right);
        }

        /// <summary> Implements operator != </summary>
        public static bool operator !=(TxStatistics left, TxStatistics right) { return !(left == right); }

        /// <summary> Implements Equals </summary>
        public override bool Equals(object obj) { return Equals(obj as TxStatistics); }

        /// <summary> Implements Equals </summary>
        public bool Equals(TxStatistics other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Fields
            var rVal = DictionaryHelper.CompareDictionaries(OutputsStatisticsByPortIndex, other.OutputsStatisticsByPortIndex);
            // `&=` does not short-circuit, so the input dictionaries are still compared when the
            // outputs already differ.
            rVal &= DictionaryHelper.CompareDictionaries(InputsStatisticsByPortIndex, other.InputsStatisticsByPortIndex);

            return rVal;
        }

        /// <summary>
        /// Implements GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            var rVal = 0;
            if (OutputsStatisticsByPortIndex != null)
            {
                foreach (var statistics in OutputsStatisticsByPortIndex.Values)
                {
                    // Each value rotates the running hash left by two bits before it is added, so
                    // the result depends on the order in which the dictionary enumerates its
                    // values. Keys are not mixed in, and null values add zero.
                    rVal = ((rVal << 2) | (rVal >> 32 - 2)) + (statistics?.GetHashCode() ?? 0);
                }
            }
            if (InputsStatisticsByPortIndex != null)
            {
                foreach (var statistics in InputsStatisticsByPortIndex.Values)
                {
                    rVal = ((rVal << 2) | (rVal >> 32 - 2)) + (statistics?.GetHashCode() ?? 0);
                }
            }

            return rVal;
        }
        #endregion //IEquatable

        #region IDeepClonable

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public TxStatistics DeepClone(TxStatistics obj)
        {
            // The target's dictionaries have private setters, so they are emptied and refilled
            // rather than replaced. Clearing first also keeps a reused target from holding stale
            // ports and stops Add from throwing on a duplicate key.
            obj.OutputsStatisticsByPortIndex.Clear();
            obj.InputsStatisticsByPortIndex.Clear();
            foreach (var kvp in OutputsStatisticsByPortIndex)
            {
                // Keys are copied as they are; a null statistics value stays null in the clone.
                obj.OutputsStatisticsByPortIndex.Add(kvp.Key, kvp.Value?.DeepClone() as OutputStatistics);
            }
            foreach (var kvp in InputsStatisticsByPortIndex)
            {
                obj.InputsStatisticsByPortIndex.Add(kvp.Key, kvp.Value?.DeepClone() as InputStatistics);
            }

            return obj;
        }

        /// <summary>
        /// <see cref="Solnerel.Types.IDeepCloneable.DeepClone"/>
        /// </summary>
        public virtual object DeepClone()
        {
            // Passes a new, empty instance to the overload, which fills it.
            return this.DeepClone(new TxStatistics());
        }

        #endregion //IDeepCloneable

        /// <summary>
        /// Converts the statistics to a formatted string.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine("[Transmitter statistics]");
            if (OutputsStatisticsByPortIndex.Count > 0)
            {
                foreach (var kvp in OutputsStatisticsByPortIndex)
                {
                    // Replacing each newline with a newline plus four spaces indents the lines of
                    // a multi-line statistics text under its port line. A null value leaves only
                    // the port index.
                    text.AppendLine(
                        $"    Port Index = {kvp.Key} {kvp.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            if (InputsStatisticsByPortIndex.Count > 0)
            {
                foreach (var kvp in InputsStatisticsByPortIndex)
                {
                    text.AppendLine(
                        $"    Port Index = {kvp.Key} {kvp.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Builds the header row; ToCsvString must use the same ranges so its cells line up with
        /// these labels.
        /// </summary>
        internal string ToCsvHeaderString(IOPortRanges ranges)
        {
            if (ranges == null)
            {
                return string.Empty;
            }

            StringBuilder text = new StringBuilder();
            List<string> items = new List<string>(MaxPortCount);
            if (ranges.HasInputPorts)
            {
                for (int x = ranges.InputPortIndexMin; x <= ranges.InputPortIndexMax; x++)
                {
                    // Each port contributes a label cell such as "In #2" followed by the column
                    // names of the Idle statistics.
                    items.Add($"In #{x}|{InputStatistics.Idle.ToCsvHeaderString()}");
                }
                text.Append(String.Join("|", items));
                // A separator between the input and output sections is added only when output
                // ports follow, so the row never ends with a trailing pipe.
                if (ranges.HasOutputPorts)
                {
                    text.Append("|");
                }
            }
            if (ranges.HasOutputPorts)
            {
                items.Clear();
                for (int x = ranges.OutputPortIndexMin; x <= ranges.OutputPortIndexMax; x++)
                {
                    items.Add($"Out #{x}|{OutputStatistics.Idle.ToCsvHeaderString()}");
                }
                text.Append(String.Join("|", items));
            }

            // With no ports in either range, the empty string is returned.
            return (ranges.HasInputPorts || ranges.HasOutputPorts) ? text.ToString() : string.Empty;
        }

        internal string ToCsvString(IOPortRanges ranges)
        {
            if (ranges == null)
            {
                return string.Empty;
            }

            StringBuilder text = new StringBuilder();
            List<string> items = new List<string>(MaxPortCount);
            if (ranges.HasInputPorts)
            {
                for (int x = ranges.InputPortIndexMin; x <= ranges.InputPortIndexMax; x++)
                {
                    InputStatistics statistics;
                    // A port in the range with no recorded statistics is written as Idle, so it
                    // still fills its columns.
                    if (!InputsStatisticsByPortIndex.TryGetValue(x, out statistics))
                    {
                        statistics = InputStatistics.Idle;
                    }
                    // The leading pipe leaves an empty cell where the header has the port label.
                    // For example, two inputs with values a and b join to "|a||b", which splits
                    // into "", a, "", b and matches "In #0", header, "In #1", header.
                    items.Add("|" + statistics.ToCsvString());
                }
                text.Append(String.Join("|", items));
                if (ranges.HasOutputPorts)
                {
                    // Closes the input section, so the leading pipe of the first output item again
                    // gives an empty cell under its "Out #x" label.
                    text.Append("|");
                }
            }
            if (ranges.HasOutputPorts)
            {
                items.Clear();
                for (int x = ranges.OutputPortIndexMin; x <= ranges.OutputPortIndexMax; x++)
                {
                    OutputStatistics statistics;
                    if (!OutputsStatisticsByPortIndex.TryGetValue(x, out statistics))
                    {
                        statistics = OutputStatistics.Idle;
                    }
                    items.Add("|" + statistics.ToCsvString());
                }
                text.Append(String.Join("|", items));
            }

            // A leading pipe is added to the whole row. It is added only when at least one range
            // has ports; otherwise the result is empty.
            return (ranges.HasInputPorts || ranges.HasOutputPorts) ? "|" + text.ToString() : string.Empty;
        }
    }
}
