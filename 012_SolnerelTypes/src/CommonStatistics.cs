/*
 * Carries a snapshot of unit CPU load, process load, thermometer readings and per-port audio
 * glitch totals, and gives it value equality, a matching hash, deep copying, and both
 * readable-text and pipe-separated CSV rendering. Equals and GetHashCode walk the same members in
 * the same order: two floats, the thermometer array, then the two port-indexed dictionaries. A
 * member added to one must be added to the other. DeepClone(obj) fills a caller-supplied instance,
 * and the parameterless overload feeds it a fresh one. The CSV header and row methods form a pair
 * whose columns line up when both are called on data with the same thermometer array.
 */
using System;
using System.Collections.Generic;
using ProAV.Fision.FrameworkHelper;
using ServiceStack;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Solnerel.Types
{
    /// <summary>
    /// Hold statistics common to receivers and transmitters.
    /// </summary>
    [DataContract]
    [Api(Description = "Statistics common to receivers and transmitters.")]
    public class CommonStatistics : IEquatable<CommonStatistics>, IDeepCloneable
    {
        /// <summary>
        /// Unit CPU usage.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "CpuUsage", Description = "Unit CPU usage.", IsRequired = true)]
        public float CpuUsage { get; set; }

        /// <summary>
        /// Main process' CPU usage.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ProcessUsage", Description = "Main process' CPU usage.", IsRequired = true)]
        public float ProcessUsage { get; set; }

        /// <summary>
        /// Temperatures.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "Thermometers", Description = "Temperature reading of the thermometers.", IsRequired = true)]
        public Thermometer[] Thermometers { get; set; }

        /// <summary>
        /// Total audio input glitches statistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TotalAudioInputGlitchesStatisticsByPortIndex", Description = "Total audio input glitches statistics, indexed by display port.", IsRequired = true)]
        public Dictionary<int, AudioGlitchesStatistics> TotalAudioInputGlitchesStatisticsByPortIndex { get; private set; } = new Dictionary<int, AudioGlitchesStatistics>(7);

        /// <summary>
        /// Total audio output glitches statistics.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "TotalAudioOutputGlitchesStatisticsByPortIndex", Description = "Total audio output glitches statistics, indexed by display port.", IsRequired = true)]
        public Dictionary<int, AudioGlitchesStatistics> TotalAudioOutputGlitchesStatisticsByPortIndex { get; private set; } = new Dictionary<int, AudioGlitchesStatistics>(7);

        #region IEquatable<CommonStatistics>
        /// <summary>
        /// Equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if equal</returns>
        public static bool operator ==(CommonStatistics left, CommonStatistics right)
        {
            // The same reference, including both sides being null, counts as equal before any null
            // test.
            if (ReferenceEquals(left, right))
                return true;

            // Reaching here means at most one side is null, so a single null side means unequal.
            if (left is null || right is null)
                return false;

            return left.Equals(right);
        }

        /// <summary>
        /// Not equal to operator.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns>True if not equal</returns>
        public static bool operator !=(CommonStatistics left, CommonStatistics right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Test for equality with another <see cref="CommonStatistics" /> object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public override bool Equals(object obj)
        {
            // A non-CommonStatistics argument becomes null through as, which the typed overload
            // then rejects.
            return Equals(obj as CommonStatistics);
        }

        /// <summary>
        /// Test for equality with another <see cref="CommonStatistics" /> object.
        /// </summary>
        /// <param name="other"></param>
        /// <returns>True if both objects are logically equal.</returns>
        public bool Equals(CommonStatistics other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // An exact runtime-type check keeps a derived instance from matching a base instance,
            // so equality stays symmetric.
            if (this.GetType() != other.GetType())
                return false;

            // Floats are compared with exact ==, so readings differing by any amount are unequal
            // between two distinct instances, and a NaN reading never matches.
            bool same = (this.CpuUsage == other.CpuUsage) &&
                        (this.ProcessUsage == other.ProcessUsage);

            // Check thermometers.
            if (same)
            {
                // XOR is true when exactly one array is null; when both are null neither branch
                // runs and same stays true.
                if ((this.Thermometers is null) ^ (other.Thermometers is null))
                {
                    same = false;
                }
                else if (!(this.Thermometers is null))
                {
                    // SequenceEqual is order-sensitive and uses Thermometer's own equality, so the
                    // same readings in a different order compare unequal.
                    same = this.Thermometers.SequenceEqual(other.Thermometers);
                }
            }

            // Check audio glitch.
            same = same && DictionaryHelper.CompareDictionaries(
                this.TotalAudioInputGlitchesStatisticsByPortIndex,
                other.TotalAudioInputGlitchesStatisticsByPortIndex);

            // The short-circuit && skips each dictionary comparison once an earlier member already
            // differs.
            same = same && DictionaryHelper.CompareDictionaries(
                this.TotalAudioOutputGlitchesStatisticsByPortIndex,
                other.TotalAudioOutputGlitchesStatisticsByPortIndex);

            return same;
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            int hashCode = 0;
            // Each step shifts the running value left two bits, ORs in its bits shifted right 30,
            // then adds the next member's hash. With a running value of 5, 5<<2 is 20 and 5>>30 is
            // 0, so the next hash is added to 20.
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.CpuUsage.GetHashCode());
            hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + this.ProcessUsage.GetHashCode());
            // A null array adds nothing and a null element adds 0, in line with Equals treating
            // two null arrays as equal.
            if (this.Thermometers != null)
            {
                foreach (var thermometer in this.Thermometers)
                {
                    hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + (thermometer?.GetHashCode() ?? 0));
                }
            }
            if (this.TotalAudioInputGlitchesStatisticsByPortIndex != null)
            {
                // Values are summed rather than shifted, so the result does not depend on
                // enumeration order; the port keys are not hashed, so dictionaries that differ
                // only in their keys hash alike.
                var glitchesHash = 0;
                foreach (var totalGlitch in this.TotalAudioInputGlitchesStatisticsByPortIndex.Values)
                {
                    glitchesHash = unchecked(glitchesHash + (totalGlitch?.GetHashCode() ?? 0));
                }
                hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + glitchesHash);
            }
            if (this.TotalAudioOutputGlitchesStatisticsByPortIndex != null)
            {
                var glitchesHash = 0;
                foreach (var totalGlitch in this.TotalAudioOutputGlitchesStatisticsByPortIndex.Values)
                {
                    glitchesHash = unchecked(glitchesHash + (totalGlitch?.GetHashCode() ?? 0));
                }
                hashCode = unchecked(((hashCode << 2) | (hashCode >> 30)) + glitchesHash);
            }
            return hashCode;
        }

        public CommonStatistics DeepClone(CommonStatistics obj)
        {
            obj.CpuUsage = CpuUsage;
            obj.ProcessUsage = ProcessUsage;

            // The target's dictionaries are emptied first so that entries already in a reused obj
            // do not survive the copy.
            obj.TotalAudioInputGlitchesStatisticsByPortIndex?.Clear();
            obj.TotalAudioOutputGlitchesStatisticsByPortIndex?.Clear();

            if (Thermometers != null)
            {
                // A new array is allocated so the clone never shares the source's array; each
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
                foreach (var kVP in TotalAudioInputGlitchesStatisticsByPortIndex)
                {
                    // Values are deep-cloned so later changes to the source's glitch statistics do
                    // not show in the clone; keys are copied as they are.
                    obj.TotalAudioInputGlitchesStatisticsByPortIndex.Add(
                        kVP.Key, kVP.Value?.DeepClone() as AudioGlitchesStatistics);
                }
            }
            else
            {
                // Inside the class the private setter lets the clone mirror a null source
                // dictionary.
                obj.TotalAudioInputGlitchesStatisticsByPortIndex = null;
            }

            if (TotalAudioOutputGlitchesStatisticsByPortIndex != null)
            {
                foreach (var kVP in TotalAudioOutputGlitchesStatisticsByPortIndex)
                {
                    obj.TotalAudioOutputGlitchesStatisticsByPortIndex.Add(
                        kVP.Key, kVP.Value?.DeepClone() as AudioGlitchesStatistics);
                }
            }
            else
            {
                obj.TotalAudioOutputGlitchesStatisticsByPortIndex = null;
            }

            return obj;
        }

        public virtual object DeepClone()
        {
            // A fresh instance starts with empty dictionaries, which gives the Add calls in the
            // overload a target.
            return DeepClone(new CommonStatistics());
        }
        #endregion

        #region Framework Methods

        /// <summary>
        /// Convert this object into displayable text.
        /// </summary>
        /// <returns>Displayable text.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"[{nameof(CommonStatistics)}]");
            // N2 formats with two decimal places, so a usage of 7.5 prints as 7.50%.
            sb.AppendLine($"    CPU usage={CpuUsage:N2}%");
            sb.AppendLine($"    Process usage={ProcessUsage:N2}%");

            if (Thermometers != null)
            {
                sb.AppendLine("    [Thermometers]");
                foreach (Thermometer thermometer in Thermometers)
                {
                    // The temperature is printed with one decimal place, so 41 prints as 41.0 C.
                    sb.AppendLine($"        ID={thermometer.Id} Type={thermometer.Type} Name={thermometer.Name} Temperature={thermometer.Temperature:N1} C");
                }
            }

            // The ?? 0 treats a null dictionary like an empty one, so neither case prints any port
            // lines.
            if ((TotalAudioInputGlitchesStatisticsByPortIndex?.Count ?? 0) > 0)
            {
                foreach (var kVP in TotalAudioInputGlitchesStatisticsByPortIndex)
                {
                    // Replacing each newline indents every later line of the nested glitch text by
                    // four spaces, placing it under its port line.
                    sb.AppendLine($"    Input Port Index = {kVP.Key} {kVP.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            if ((TotalAudioOutputGlitchesStatisticsByPortIndex?.Count ?? 0) > 0)
            {
                foreach (var kVP in TotalAudioOutputGlitchesStatisticsByPortIndex)
                {
                    sb.AppendLine($"    Output Port Index = {kVP.Key} {kVP.Value?.ToString().Replace("\n", "\n    ")}");
                }
            }

            return sb.ToString();
        }

        internal string ToCsvHeaderString(IOPortRanges ranges)
        {
            // With no ranges both CSV methods return an empty string, so header and row stay
            // consistent with each other.
            if (ranges is null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append("CPU Usage|Process usage");

            List<string> temperatures = new List<string>();
            if (Thermometers != null)
            {
                // The Temperatures label takes a column of its own, and each thermometer then adds
                // one more column.
                sb.Append("|Temperatures|");
                foreach (var targetThermometer in Thermometers)
                {
                    // A label reads, for example, "(2) Cpu Main (C)", built from the thermometer's
                    // Id, Type and Name.
                    temperatures.Add($"({targetThermometer.Id}) {targetThermometer.Type} {targetThermometer.Name} (C)");
                }
                sb.Append(string.Join("|", temperatures));
            }

            return sb.ToString();
        }

        internal string ToCsvString(IOPortRanges ranges)
        {
            if (ranges is null)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.Append($"{CpuUsage:N2}|{ProcessUsage:N2}");

            List<string> temperatures = new List<string>();
            if (Thermometers != null)
            {
                // The double pipe leaves an empty cell under the Temperatures label. With two
                // thermometers at 41.5 and 39 and usages 12.5 and 3, the row is
                // "12.50|3.00||41.5|39.0", five cells that match the five header columns.
                sb.Append("||");
                foreach (var targetThermometer in Thermometers)
                {
                    // Values are written in array order, so they line up with the labels only if
                    // the header came from the same thermometer order.
                    temperatures.Add($"{targetThermometer.Temperature:N1}");
                }
                sb.Append(string.Join("|", temperatures));
            }

            return sb.ToString();
        }

        #endregion
    }
}
