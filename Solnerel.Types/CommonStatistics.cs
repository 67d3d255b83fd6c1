/*
 * Holds host-wide load figures (two CPU percentages), an optional array of thermometer readings
 * and two per-port dictionaries of cumulative audio glitch records, one for input and one for
 * output. Equality compares the floats exactly, the thermometers element by element in order, and
 * the dictionaries through DictionaryHelper.CompareDictionaries. DeepClone rebuilds the array and
 * both dictionaries in the target with cloned elements. ToString writes an indented report, while
 * the internal CSV pair emits a header and a row whose columns line up when both come from
 * instances with the same thermometer count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using FrameworkHelper;
using ServiceStack;
using Utilities.Internal.Shared;

namespace Solnerel.Types
{
    /// <summary>
    /// Statistics common to receivers and transmitters.
    /// </summary>
    [Serializable, DataContract, Api(Description = "Statistics common to receivers and transmitters.")]
    public class CommonStatistics : IEquatable<CommonStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Gets or sets the CPU usage.
        /// </summary>
        [DataMember, ApiMember(Name = "CpuUsage", Description = "Unit CPU usage.", IsRequired = true)]
        public float CpuUsage { get; set; }

        /// <summary>
        /// Gets or sets the CPU usage of the current process.
        /// </summary>
        [DataMember, ApiMember(Name = "ProcessUsage", Description = "Main process' CPU usage.", IsRequired = true)]
        public float ProcessUsage { get; set; }

        /// <summary>
        /// Gets or sets the temperature of the thermometers.
        /// </summary>
        [DataMember, ApiMember(Name = "Thermometers", Description = "Temperature reading of the thermometers.", IsRequired = true)]
        public Thermometer[] Thermometers { get; set; }

        /// <summary>
        /// Gets total audio input glitches statistics, indexed by display port.
        /// </summary>
        [DataMember, ApiMember(Name = "TotalAudioInputGlitchesStatisticsByPortIndex", Description = "Total audio input glitches statistics, indexed by display port.", IsRequired = true)]
        public Dictionary<int, AudioGlitchesStatistics> TotalAudioInputGlitchesStatisticsByPortIndex { get; private set; } = new Dictionary<int, AudioGlitchesStatistics>(7);

        /// <summary>
        /// Gets total audio output glitches statistics, indexed by display port.
        /// </summary>
        [DataMember, ApiMember(Name = "TotalAudioOutputGlitchesStatisticsByPortIndex", Description = "Total audio output glitches statistics, indexed by display port.", IsRequired = true)]
        public Dictionary<int, AudioGlitchesStatistics> TotalAudioOutputGlitchesStatisticsByPortIndex { get; private set; } = new Dictionary<int, AudioGlitchesStatistics>(7);

        public static bool operator ==(CommonStatistics left, CommonStatistics right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left is null || right is null)
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(CommonStatistics left, CommonStatistics right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals([AllowNull] object obj)
        {
            return Equals(obj as CommonStatistics);
        }

        /// <inheritdoc/>
        public bool Equals([AllowNull] CommonStatistics other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact runtime type must match, so a derived instance never equals a base one.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // The floats are compared with ==, so a NaN reading makes two distinct instances
            // unequal even when everything else matches; only the reference check above lets such
            // an instance equal itself.
            bool result =
                CpuUsage == other.CpuUsage &&
                ProcessUsage == other.ProcessUsage;

            if (result)
            {
                // The arrays must be both null or both present; two null arrays leave result
                // unchanged.
                if ((Thermometers == null) != (other.Thermometers == null))
                {
                    result = false;
                }
                else if (Thermometers != null)
                {
                    // Order matters: the same readings in a different order are unequal. Elements
                    // are compared with Thermometer's default equality.
                    result = Thermometers.SequenceEqual(other.Thermometers);
                }
            }

            // Skipped once result is false, so the dictionary comparison runs only when the
            // scalars and thermometers already match.
            result = result && DictionaryHelper.CompareDictionaries<int, AudioGlitchesStatistics>(TotalAudioInputGlitchesStatisticsByPortIndex, other.TotalAudioInputGlitchesStatisticsByPortIndex);
            result = result && DictionaryHelper.CompareDictionaries<int, AudioGlitchesStatistics>(TotalAudioOutputGlitchesStatisticsByPortIndex, other.TotalAudioOutputGlitchesStatisticsByPortIndex);

            return result;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hashCode;

            // Seeded from CpuUsage's hash rather than 0; each later member is mixed in with the
            // same two-bit shift-and-OR step used by the other statistics types.
            hashCode = CpuUsage.GetHashCode();
            hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + ProcessUsage.GetHashCode();

            if (Thermometers != null)
            {
                // Thermometers are chained in array order, matching the ordered SequenceEqual
                // comparison; a null element adds 0 but still shifts the running value.
                foreach (var thermometer in Thermometers)
                {
                    hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + (thermometer?.GetHashCode() ?? 0);
                }
            }

            if (TotalAudioInputGlitchesStatisticsByPortIndex != null)
            {
                // Only values are hashed, not port keys. They are summed, so dictionary
                // enumeration order does not matter; a null glitches value adds 0.
                int glitchesHash = 0;
                foreach (var glitches in TotalAudioInputGlitchesStatisticsByPortIndex.Values)
                {
                    glitchesHash += glitches?.GetHashCode() ?? 0;
                }
                hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + glitchesHash;
            }

            if (TotalAudioOutputGlitchesStatisticsByPortIndex != null)
            {
                int glitchesHash = 0;
                foreach (var glitches in TotalAudioOutputGlitchesStatisticsByPortIndex.Values)
                {
                    glitchesHash += glitches?.GetHashCode() ?? 0;
                }
                hashCode = (hashCode << 2 | hashCode >> (32 - 2)) + glitchesHash;
            }

            return hashCode;
        }

        /// <summary>
        /// Deep copies a <see cref="CommonStatistics"/>.
        /// </summary>
        /// <param name="obj">The object to be copied to.</param>
        /// <returns>A deep copy of the <see cref="CommonStatistics"/>.</returns>
        public CommonStatistics DeepClone(CommonStatistics obj)
        {
            obj.CpuUsage = CpuUsage;
            obj.ProcessUsage = ProcessUsage;
            // The target dictionaries are emptied first because the loops below use Add, which
            // throws on a key already present; without this, cloning into a previously used
            // instance would fail or keep ports the source lacks.
            obj.TotalAudioInputGlitchesStatisticsByPortIndex?.Clear();
            obj.TotalAudioOutputGlitchesStatisticsByPortIndex?.Clear();

            if (Thermometers != null)
            {
                // A new array of the same length, so the clone never shares the source array; each
                // element is cloned separately and null elements stay null.
                obj.Thermometers = new Thermometer[Thermometers.Length];
                for (int i = 0; i < Thermometers.Length; i++)
                {
                    obj.Thermometers[i] = Thermometers[i]?.DeepClone() as Thermometer;
                }
            }
            else
            {
                obj.Thermometers = null;
            }

            if (TotalAudioInputGlitchesStatisticsByPortIndex != null)
            {
                foreach (var kvp in TotalAudioInputGlitchesStatisticsByPortIndex)
                {
                    // Keys are copied as they are; each glitch record is cloned, and a null value
                    // is stored as null.
                    obj.TotalAudioInputGlitchesStatisticsByPortIndex.Add(kvp.Key, kvp.Value?.DeepClone() as AudioGlitchesStatistics);
                }
            }
            else
            {
                // A null source dictionary leaves a null dictionary on the target, replacing the
                // one just cleared.
                obj.TotalAudioInputGlitchesStatisticsByPortIndex = null;
            }

            if (TotalAudioOutputGlitchesStatisticsByPortIndex != null)
            {
                foreach (var kvp in TotalAudioOutputGlitchesStatisticsByPortIndex)
                {
                    obj.TotalAudioOutputGlitchesStatisticsByPortIndex.Add(kvp.Key, kvp.Value?.DeepClone() as AudioGlitchesStatistics);
                }
            }
            else
            {
                obj.TotalAudioOutputGlitchesStatisticsByPortIndex = null;
            }

            return obj;
        }

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            return DeepClone(new CommonStatistics());
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine("[CommonStatistics]");
            // N2 gives two decimals with the current culture's separators, so 7.5 prints as 7.50%
            // in a culture that uses a dot as decimal point.
            builder.AppendLine($"    CPU usage={CpuUsage:N2}%");
            builder.AppendLine($"    Process usage={ProcessUsage:N2}%");

            if (Thermometers != null)
            {
                builder.AppendLine("    [Thermometers]");
                foreach (var thermometer in Thermometers)
                {
                    builder.AppendLine($"        ID={thermometer.Id} Type={thermometer.Type} Name={thermometer.Name} Temperature={thermometer.Temperature:N1} C");
                }
            }

            // IsNullOrEmpty skips the section for both a null and an empty dictionary; a null
            // value prints nothing after the port key, and a nested report is indented four spaces
            // per line.
            if (!TotalAudioInputGlitchesStatisticsByPortIndex.IsNullOrEmpty())
            {
                foreach (var kvp in TotalAudioInputGlitchesStatisticsByPortIndex)
                {
                    builder.AppendLine($"    Input Port Index = {kvp.Key} {kvp.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            if (!TotalAudioOutputGlitchesStatisticsByPortIndex.IsNullOrEmpty())
            {
                foreach (var kvp in TotalAudioOutputGlitchesStatisticsByPortIndex)
                {
                    builder.AppendLine($"    Output Port Index = {kvp.Key} {kvp.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            return builder.ToString();
        }

        internal string ToCsvHeaderString(IOPortRanges ranges)
        {
            // A null ranges argument yields an empty header instead of throwing; ToCsvString
            // follows the same rule, so header and row are empty together.
            if (ranges is null)
            {
                return string.Empty;
            }

            var builder = new System.Text.StringBuilder();
            builder.Append("CPU Usage|Process usage");

            var thermometerNames = new List<string>();

            if (Thermometers != null)
            {
                // The Temperatures label takes one column whose row cell is the empty field left
                // by the double pipe in ToCsvString. With two thermometers the header reads CPU
                // Usage|Process usage|Temperatures|<label 1>|<label 2> and the row
                // 7.50|40.00||31.0|29.5, five fields each.
                builder.Append("|Temperatures|");

                foreach (var thermometer in Thermometers)
                {
                    // Each label is built as (Id) Type Name (C), in array order, matching the
                    // order of temperatures in the row.
                    thermometerNames.Add($"({thermometer.Id}) {thermometer.Type} {thermometer.Name} (C)");
                }

                builder.Append(string.Join("|", thermometerNames));
            }

            return builder.ToString();
        }

        internal string ToCsvString(IOPortRanges ranges)
        {
            if (ranges is null)
            {
                return string.Empty;
            }

            var builder = new System.Text.StringBuilder();
            // Same N2 formatting as ToString, without the percent sign.
            builder.Append($"{CpuUsage:N2}|{ProcessUsage:N2}");

            var thermometerTemperatures = new List<string>();

            if (Thermometers != null)
            {
                // The second pipe leaves an empty cell under the Temperatures label; with an empty
                // array both header and row end in an empty field, so the field counts still
                // match.
                builder.Append("||");
                foreach (var thermometer in Thermometers)
                {
                    thermometerTemperatures.Add($"{thermometer.Temperature:N1}");
                }

                builder.Append(string.Join("|", thermometerTemperatures));
            }

            return builder.ToString();
        }
    }
}
