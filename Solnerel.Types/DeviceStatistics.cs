/*
 * Holds per-device audio/video statistics as dictionaries keyed by output region and by input
 * port. It gives them value equality, an order-independent hash, deep copying into a derived
 * instance, indented text and pipe-separated CSV. IOPortRanges supplies the port spans that the
 * CSV methods walk. Its setters take separate audio and video index bounds for each direction, and
 * its getters merge them through Update into one input span and one output span. The CSV header
 * and data methods walk the same spans in the same order, inputs first and then outputs. Derived
 * classes add columns to each output through a pair of virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using FrameworkHelper;
using ServiceStack;
using Utilities.Internal.Shared;

namespace Solnerel.Types
{
    /// <summary>
    /// DeviceStatistics
    /// </summary>
    [Serializable]
    [DataContract]
    [Api(Description = "DeviceStatistics")]
    public abstract class DeviceStatistics : IEquatable<DeviceStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Used only as the initial capacity of the dictionaries and CSV entry lists. It does not
        /// limit how many ports or regions can be stored.
        /// </summary>
        protected const int MaxPortCount = 7;

        #region constructor

        public DeviceStatistics()
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Audio/video statistics for an output. Statistics are indexed by display port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OutputsStatisticsByPortIndex",
            Description = "Audio/video statistics for an output. Statistics are indexed by display port.",
            IsRequired = true)]
        [Obsolete("Audio/video statistics in this property fail to represent outputs with multiple streams composited as regions of the output. Use the OutputsStatisticsByRegion property instead.")]
        public Dictionary<int, OutputStatistics> OutputsStatisticsByPortIndex { get; private set; } = new Dictionary<int, OutputStatistics>(MaxPortCount);

        /// <summary>
        /// Output statistics keyed by RegionKey, so one output index can hold several region
        /// entries. Equals, GetHashCode, DeepClone, ToString and the CSV row all read outputs from
        /// this dictionary, not from OutputsStatisticsByPortIndex.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "OutputsStatisticsByRegion",
            Description = "Audio/video statistics for a region. Statistics are indexed by region key.",
            IsRequired = false,
            AllowMultiple = true)]
        public Dictionary<RegionKey, OutputRegionStatistics> OutputsStatisticsByRegion { get; private set; } =
            new Dictionary<RegionKey, OutputRegionStatistics>(MaxPortCount);

        /// <summary>
        /// Audio/video statistics for an input. Statistics are indexed by display port.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "InputsStatisticsByPortIndex",
            Description = "Audio/video statistics for an input. Statistics are indexed by display port.",
            IsRequired = true)]
        public Dictionary<int, InputStatistics> InputsStatisticsByPortIndex { get; private set; } = new Dictionary<int, InputStatistics>(MaxPortCount);

        #endregion

        #region Operators
        /// <summary>
        /// Identical references, including two nulls, are equal and a single null is unequal. Every
        /// other case goes to Equals(DeviceStatistics).
        /// </summary>
        public static bool operator ==(DeviceStatistics left, DeviceStatistics right)
        {
            if (object.ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            return left.Equals(right);
        }

        public static bool operator !=(DeviceStatistics left, DeviceStatistics right)
            => !(left == right);
        #endregion
        #region Inherited Overrides
        public override bool Equals(object obj) => Equals(obj as DeviceStatistics);

        /// <summary>
        /// Requires the same runtime type, then compares only OutputsStatisticsByRegion and
        /// InputsStatisticsByPortIndex through DictionaryHelper.CompareDictionaries.
        /// OutputsStatisticsByPortIndex plays no part, so two instances that differ only there are
        /// equal. Two different derived types holding identical dictionaries are unequal.
        /// </summary>
        public bool Equals(DeviceStatistics other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;

            var result = DictionaryHelper.CompareDictionaries
                (OutputsStatisticsByRegion, other.OutputsStatisticsByRegion);

            result &= DictionaryHelper.CompareDictionaries
                (InputsStatisticsByPortIndex, other.InputsStatisticsByPortIndex);

            return result;
        }

        /// <summary>
        /// Hashes the same two dictionaries that Equals compares, using only their values. Keys add
        /// nothing, so the same values under different keys hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                if (OutputsStatisticsByRegion != null)
                {
                    // Sums the value hashes, so dictionary enumeration order does not matter. A
                    // null entry adds 0.
                    foreach (var rs in OutputsStatisticsByRegion.Values)
                    {
                        hash += rs?.GetHashCode() ?? 0;
                    }
                }

                if (InputsStatisticsByPortIndex != null)
                {
                    foreach (var ss in InputsStatisticsByPortIndex.Values)
                    {
                        hash += ss?.GetHashCode() ?? 0;
                    }
                }
                return hash;
            }
        }
        #endregion
        #region IDeepCloneable<T>
        /// <summary>
        /// Copies this instance's region and input dictionaries into a target that the caller has
        /// already created, and returns that target. The target's two dictionaries are cleared
        /// first, so Add cannot meet a duplicate key. The target's OutputsStatisticsByPortIndex is
        /// neither cleared nor copied.
        /// </summary>
        public DeviceStatistics DeepClone(DeviceStatistics obj)
        {
            obj.OutputsStatisticsByRegion.Clear();
            obj.InputsStatisticsByPortIndex.Clear();
            foreach (var kvp in OutputsStatisticsByRegion)
            {
                // Each region value is rebuilt from its IsMasterStream flag and a deep clone of
                // its Statistics. Both the value and its Statistics are read without a null check,
                // so they must be non-null here.
                obj.OutputsStatisticsByRegion.Add(kvp.Key, new OutputRegionStatistics(kvp.Value.IsMasterStream, kvp.Value.Statistics.DeepClone() as OutputStatistics));
            }

            foreach (var kvp in InputsStatisticsByPortIndex)
            {
                // Input values may be null. A null entry is copied as a null entry under the same
                // key.
                obj.InputsStatisticsByPortIndex.Add(kvp.Key, kvp.Value?.DeepClone() as InputStatistics);
            }

            return obj;
        }

        /// <summary>
        /// Each derived class supplies this. The overload above can fill the base dictionaries of a
        /// target instance passed to it.
        /// </summary>
        public abstract object DeepClone();
        #endregion

        #region Overrides

        /// <summary>
        /// Writes one line per region, then one per input, each indented four spaces. Every newline
        /// inside a statistics string gets four spaces after it, so multi-line output stays nested.
        /// Region lines are labelled with the region's OutputIndex, so two regions on one output
        /// print two lines with the same Port Index. A null value prints only the label.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            if (OutputsStatisticsByRegion.Count > 0)
            {
                foreach (var kvp in OutputsStatisticsByRegion)
                {
                    sb.AppendLine($"    Port Index = {kvp.Key.OutputIndex} {kvp.Value?.Statistics?.ToString().Replace("\n", "\n    ")}");
                }
            }

            if (InputsStatisticsByPortIndex.Count > 0)
            {
                foreach (var kvp in InputsStatisticsByPortIndex)
                {
                    sb.AppendLine($"    Port Index = {kvp.Key} {kvp.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            return sb.ToString();
        }

        #endregion

        #region CSV
        /// <summary>
        /// Builds the CSV header row for the port spans in ranges. It returns an empty string when
        /// ranges is null or has no ports. Each input adds an 'In #n' label field followed by the
        /// input header fields. Each output adds an 'Out #n' label, then the derived-class fields,
        /// then the output header fields. Example: inputs 0..1 and output 2 give 'In #0|H|In
        /// #1|H|Out #2|C|O', where H, C and O are the input, child and output header strings.
        /// </summary>
        public string ToCsvHeaderString(IOPortRanges ranges)
        {
            if (ranges is null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder();
            var portEntries = new List<string>(MaxPortCount);

            if (ranges.HasInputPorts)
            {
                // Every index from InputPortIndexMin to InputPortIndexMax gets a column group,
                // including indexes that fall in a gap between the audio and video spans.
                for (var inputIdx = ranges.InputPortIndexMin; inputIdx <= ranges.InputPortIndexMax; ++inputIdx)
                {
                    portEntries.Add($"In #{inputIdx}|{InputStatistics.Idle.ToCsvHeaderString()}");
                }
                sb.Append(string.Join("|", portEntries));
                // The separator between the input and output groups is added only when an output
                // group follows.
                if(ranges.HasOutputPorts)
                {
                    sb.Append("|");
                }
            }

            if (ranges.HasOutputPorts)
            {
                portEntries.Clear();
                for(var outputIdx = ranges.OutputPortIndexMin; outputIdx <= ranges.OutputPortIndexMax; ++outputIdx)
                {
                    // With the default hook returning an empty string, this yields an empty field,
                    // as in 'Out #0||...'. The data row yields the same empty field, so the
                    // columns stay aligned.
                    portEntries.Add($"Out #{outputIdx}|{GetCsvHeaderChildSpecificString()}|{OutputStatistics.Idle.ToCsvHeaderString()}");
                }
                sb.Append(string.Join("|", portEntries));
            }

            return ranges.HasInputPorts || ranges.HasOutputPorts ? sb.ToString() : string.Empty;
        }

        public string ToCsvString(IOPortRanges ranges)
        {
            if (ranges is null)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            var portEntries = new List<string>(MaxPortCount);

            if (ranges.HasInputPorts)
            {
                for (var inputIdx = ranges.InputPortIndexMin; inputIdx <= ranges.InputPortIndexMax; ++inputIdx)
                {
                    // A port with no entry, or with a null entry, is written as
                    // InputStatistics.Idle, so the row keeps a column group for every header
                    // group.
                    if (!InputsStatisticsByPortIndex.TryGetValue(inputIdx, out var inputStats) || inputStats is null)
                    {
                        inputStats = InputStatistics.Idle;
                    }

                    portEntries.Add("|" + inputStats.ToCsvString());
                }
                sb.Append(string.Join("|", portEntries));
                if (ranges.HasOutputPorts)
                {
                    sb.Append("|");
                }
            }

            if (ranges.HasOutputPorts)
            {
                portEntries.Clear();
                for (var outputIdx = ranges.OutputPortIndexMin; outputIdx <= ranges.OutputPortIndexMax; ++outputIdx)
                {
                    var childSpecific = GetCsvChildSpecificString(outputIdx);

                    var entry = $"|{childSpecific}";
                    var outputStats = OutputStatistics.Idle;
                    // Scans every region for this output index. When several regions share the
                    // index, the one visited last wins. When none match, OutputStatistics.Idle is
                    // written.
                    OutputsStatisticsByRegion.ForEach(x =>
                   {
                       if (x.Key.OutputIndex == outputIdx && x.Value != null)
                       {
                           // A matching region whose Statistics is null sets outputStats to null.
                           // The ?. below then writes an empty string where the statistics fields
                           // would go.
                           outputStats = x.Value.Statistics;
                       }
                   });
                    entry += "|" + outputStats?.ToCsvString();
                    portEntries.Add(entry);
                }
                sb.Append(string.Join("|", portEntries));
            }

            return ranges.HasInputPorts || ranges.HasOutputPorts ? sb.ToString() : string.Empty;
        }

        /// <summary>
        /// Hook for extra header fields between the 'Out #n' label and the output statistics. An
        /// override should emit as many pipe-separated fields as GetCsvChildSpecificString does for
        /// each output, so that data rows stay aligned.
        /// </summary>
        protected virtual string GetCsvHeaderChildSpecificString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Hook for the extra data fields of output i. They are written where
        /// GetCsvHeaderChildSpecificString placed its header fields.
        /// </summary>
        protected virtual string GetCsvChildSpecificString(int i)
        {
            return string.Empty;
        }
        #endregion
    }

    /// <summary>
    /// Holds separate audio and video index bounds for inputs and for outputs. A span whose max is
    /// below its min means that kind has no ports. The derived getters merge each direction's two
    /// spans into one bounding span by calling Update whenever needsRecompute is set. Each setter
    /// sets needsRecompute only when the value actually changes.
    /// </summary>
    public class IOPortRanges
    {
        public int AudioInputPortIndexMin
        {
            get => audioInputPortIndexMin;
            set
            {
                if (audioInputPortIndexMin != value)
                {
                    audioInputPortIndexMin = value;
                    needsRecompute = true;
                }
            }
        }
        public int AudioInputPortIndexMax
        {
            get => audioInputPortIndexMax;
            set
            {
                if (audioInputPortIndexMax != value)
                {
                    audioInputPortIndexMax = value;
                    needsRecompute = true;
                }
            }
        }

        public int VideoInputPortIndexMin
        {
            get => videoInputPortIndexMin;
            set
            {
                if (videoInputPortIndexMin != value)
                {
                    videoInputPortIndexMin = value;
                    needsRecompute = true;
                }
            }
        }

        public int VideoInputPortIndexMax
        {
            get => videoInputPortIndexMax;
            set
            {
                if (videoInputPortIndexMax != value)
                {
                    videoInputPortIndexMax = value;
                    needsRecompute = true;
                }
            }
        }

        public int AudioOutputPortIndexMin
        {
            get => audioOutputPortIndexMin;
            set
            {
                if (audioOutputPortIndexMin != value)
                {
                    audioOutputPortIndexMin = value;
                    needsRecompute = true;
                }
            }
        }
        public int AudioOutputPortIndexMax
        {
            get => audioOutputPortIndexMax;
            set
            {
                if (audioOutputPortIndexMax != value)
                {
                    audioOutputPortIndexMax = value;
                    needsRecompute = true;
                }
            }
        }

        public int VideoOutputPortIndexMin
        {
            get => videoOutputPortIndexMin;
            set
            {
                if (videoOutputPortIndexMin != value)
                {
                    videoOutputPortIndexMin = value;
                    needsRecompute = true;
                }
            }
        }
        public int VideoOutputPortIndexMax
        {
            get => videoOutputPortIndexMax;
            set
            {
                if (videoOutputPortIndexMax != value)
                {
                    videoOutputPortIndexMax = value;
                    needsRecompute = true;
                }
            }
        }

        /// <summary>
        /// True when either the audio or the video input span is non-empty.
        /// </summary>
        public bool HasInputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasInputPorts;
            }
        }

        public bool HasAudioInputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasAudioInputPorts;
            }
        }

        public bool HasVideoInputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasVideoInputPorts;
            }
        }

        /// <summary>
        /// Lowest index across the present input spans, or 0 when there are none. InputPortIndexMax
        /// is -1 in that case, so a loop from min to max runs zero times.
        /// </summary>
        public int InputPortIndexMin
        {
            get
            {
                if (needsRecompute)
                    Update();

                return inputPortIndexMin;
            }
        }

        public int InputPortIndexMax
        {
            get
            {
                if (needsRecompute)
                    Update();

                return inputPortIndexMax;
            }
        }

        public bool HasOutputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasOutputPorts;
            }
        }

        public bool HasAudioOutputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasAudioOutputPorts;
            }
        }

        public bool HasVideoOutputPorts
        {
            get
            {
                if (needsRecompute)
                    Update();

                return hasVideoOutputPorts;
            }
        }

        public int OutputPortIndexMin
        {
            get
            {
                if (needsRecompute)
                    Update();

                return outputPortIndexMin;
            }
        }

        public int OutputPortIndexMax
        {
            get
            {
                if (needsRecompute)
                    Update();

                return outputPortIndexMax;
            }
        }

        /// <summary>
        /// Recomputes every derived flag and bound from the eight raw bounds. Example: audio inputs
        /// 0..1 and video inputs 2..3 give HasInputPorts true, InputPortIndexMin 0 and
        /// InputPortIndexMax 3. Audio outputs 0..0 with video outputs left at 0..-1 give
        /// HasVideoOutputPorts false and an output span of 0..0.
        /// </summary>
        void Update()
        {
            if (!needsRecompute)
                return;

            hasAudioInputPorts = audioInputPortIndexMax >= audioInputPortIndexMin;
            hasVideoInputPorts = videoInputPortIndexMax >= videoInputPortIndexMin;
            hasAudioOutputPorts = audioOutputPortIndexMax >= audioOutputPortIndexMin;
            hasVideoOutputPorts = videoOutputPortIndexMax >= videoOutputPortIndexMin;

            hasInputPorts = hasAudioInputPorts || hasVideoInputPorts;
            hasOutputPorts = hasAudioOutputPorts || hasVideoOutputPorts;

            int computed = 0;
            if (hasAudioInputPorts)
                computed = audioInputPortIndexMin;
            if (hasVideoInputPorts)
                computed = hasAudioInputPorts ? Math.Min(computed, videoInputPortIndexMin) : videoInputPortIndexMin;
            inputPortIndexMin = computed;

            computed = 0;
            if (hasAudioOutputPorts)
                computed = audioOutputPortIndexMin;
            if (hasVideoOutputPorts)
                computed = hasAudioOutputPorts ? Math.Min(computed, videoOutputPortIndexMin) : videoOutputPortIndexMin;
            outputPortIndexMin = computed;

            // Maxima start at -1, so a direction with no ports ends with max -1, below its min of
            // 0.
            computed = -1;
            if (hasAudioInputPorts)
                computed = audioInputPortIndexMax;
            if (hasVideoInputPorts)
                computed = Math.Max(computed, videoInputPortIndexMax);
            inputPortIndexMax = computed;

            computed = -1;
            if (hasAudioOutputPorts)
                computed = audioOutputPortIndexMax;
            if (hasVideoOutputPorts)
                computed = Math.Max(computed, videoOutputPortIndexMax);
            outputPortIndexMax = computed;
        }

        /// <summary>
        /// Starts true so that the first getter call computes the derived values.
        /// </summary>
        bool needsRecompute = true;
        bool hasInputPorts;
        bool hasOutputPorts;
        bool hasAudioInputPorts;
        bool hasVideoInputPorts;
        bool hasAudioOutputPorts;
        bool hasVideoOutputPorts;
        int inputPortIndexMin;
        /// <summary>
        /// Each max defaults to -1 against a min of 0, so every span starts empty. A new instance
        /// reports no ports until its bounds are set.
        /// </summary>
        int inputPortIndexMax = -1;
        int outputPortIndexMin;
        int outputPortIndexMax = -1;
        int audioInputPortIndexMin;
        int audioInputPortIndexMax = -1;
        int videoInputPortIndexMin;
        int videoInputPortIndexMax = -1;
        int audioOutputPortIndexMin;
        int audioOutputPortIndexMax = -1;
        int videoOutputPortIndexMin;
        int videoOutputPortIndexMax = -1;
    }
}
