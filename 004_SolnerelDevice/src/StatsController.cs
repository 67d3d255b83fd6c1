/*
 * Gathers device statistics from native events and a one-shot timer, merges them into one sample
 * per tick, and publishes that sample to a key/value writer, a CSV log, the base change signal and
 * a temperature state. Event handlers and the timer only enqueue work with a priority.
 * ProcessConsumption dispatches each item to a handler that updates shared state: the cached
 * device-specific stats and the per-port glitch, latency and frame-skip maps. The timer is
 * re-armed only after its sample has been processed, so samples are about one second apart plus
 * queue and processing time. Ethernet bandwidth is sampled each tick and summarised every 60
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Solnerel.Types.NativeBindings;
using NLog;
using Utilities.Device;
using Utilities.Internal.Shared;
using CommonStatistics = Solnerel.Types.CommonStatistics;
using DeviceStatistics = Solnerel.Types.DeviceStatistics;
using IDeepCloneable = Solnerel.Types.IDeepCloneable;
using RxStatistics = Solnerel.Types.RxStatistics;
using Thermometer = Solnerel.Types.Thermometer;
using TxStatistics = Solnerel.Types.TxStatistics;

namespace Solnerel.Device
{
    /// <summary>
    /// TStats is the type the cached device stats are cast to with "as"; if it is neither the built
    /// TxStatistics nor RxStatistics, the cast yields null and every sample carries no
    /// device-specific stats.
    /// </summary>
    public sealed class StatsController<TStats> : ControllerBase<Solnerel.Types.StatisticSample, StatsPriority, object>, IStatsController where TStats : class, Solnerel.Types.IDeepCloneable
    {
        #region Private fields

        /// <summary>
        /// Passed to the native temperature query for each thermometer.
        /// </summary>
        private readonly uint deviceIndex;
        private readonly Types.DetailedDeviceType detailedDeviceType;
        /// <summary>
        /// Only the first thermometerCount entries are read, so the array must hold at least that
        /// many.
        /// </summary>
        private readonly NativeMethods.Xmsl_ThermometerInfo[] thermometerInfos;
        private readonly uint thermometerCount;
        /// <summary>
        /// Items 1 and 2 are extra input audio ports and items 3 and 4 extra output audio ports for
        /// the CSV port ranges; -1 means the slot is unused.
        /// </summary>
        private readonly (int, int, int, int) audioPortIndices;
        /// <summary>
        /// Updated once at construction and again at the start of every tick before its totals are
        /// read.
        /// </summary>
        private readonly CPUUsage cpuUsage;
        /// <summary>
        /// Per input port: Item1 accumulates glitches and audio time for as long as the controller
        /// lives, while Item2 follows the current stream and is zeroed whenever the port reports no
        /// audio statistics.
        /// </summary>
        private readonly Dictionary<int,(AudioGlitchesStatistics, AudioGlitchesStatistics)> inputsAudioGlitchesStatisticsByPortIndex = new Dictionary<int, (AudioGlitchesStatistics, AudioGlitchesStatistics)>(4);
        /// <summary>
        /// Same pair layout as the input map, keyed by output index rather than region.
        /// </summary>
        private readonly Dictionary<int,(AudioGlitchesStatistics, AudioGlitchesStatistics)> outputsAudioGlitchesStatisticsByPortIndex = new Dictionary<int, (AudioGlitchesStatistics, AudioGlitchesStatistics)>(4);
        /// <summary>
        /// Highest latency seen per port since the previous sample; emptied each time it is copied
        /// into a receiver sample.
        /// </summary>
        private readonly Dictionary<int, ulong> worstLatencyByPortIndex = new Dictionary<int, ulong>(4);
        /// <summary>
        /// Frame skips counted per port since the previous sample; emptied after each receiver
        /// sample.
        /// </summary>
        private readonly Dictionary<int, ulong> frameSkipCountByPortIndex = new Dictionary<int, ulong>(4);

        /// <summary>
        /// One list per tracked Ethernet interface, so at most three interfaces are sampled; each
        /// tick adds one (received, transmitted) pair, and the capacity of 60 matches the 60-tick
        /// summary window.
        /// </summary>
        private List<(uint, uint)>[] networkBandwidthStats = new List<(uint, uint)>[]
        {
            new List<(uint, uint)>(60),
            new List<(uint, uint)>(60),
            new List<(uint, uint)>(60)
        };

        /// <summary>
        /// Its Handle is passed to the native network statistics call.
        /// </summary>
        private XSession currentXMSLSession;

        // latest known stats which we cache to combine with common stats from the XMSL_Timer thread reporting
        private TStats specificDeviceStats;

        /// <summary>
        /// Created with no period, so it fires once per arming; ProcessUpdateAndSignalStats re-arms
        /// it after every sample.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Built lazily on the first LogStats call and reused for every CSV header and row
        /// afterwards.
        /// </summary>
        private Types.IOPortRanges portRanges;

        private bool isDisposed;

        /// <summary>
        /// Ticks since the last bandwidth summary or interface change; a summary runs when it
        /// reaches 60.
        /// </summary>
        private int bandwidthTimeCounter;

        /// <summary>
        /// Ethernet interface names from the previous tick, compared in order to detect a change.
        /// </summary>
        private List<string> lastNetworkInterfaces = new List<string>();

        #endregion Private fields

        #region Construction & destruction

        /// <summary>
        /// The process handle is needed only to give CPUUsage this process's id and name and is
        /// disposed straight after; the first tick comes 500 ms after construction.
        /// </summary>
        public StatsController(int deviceIndex, XSession currentXMSLSession, Types.DetailedDeviceType detailedDeviceType, NativeMethods.Xmsl_ThermometerInfo[] thermometerInfos, uint thermometerCount, (int, int, int, int ) audioPortIndices)
            : base(new BasicImplementationQueue<StatsPriority, object>())
        {
            using (Process p = Process.GetCurrentProcess())
            {
                this.deviceIndex = (uint)deviceIndex;
                this.currentXMSLSession = currentXMSLSession;
                this.detailedDeviceType = detailedDeviceType;
                this.thermometerInfos = thermometerInfos;
                this.thermometerCount = thermometerCount;
                this.audioPortIndices = audioPortIndices;

                cpuUsage = new CPUUsage(p.Id, p.ProcessName);
                cpuUsage.Update();

                timer = new Timer(TimerHandler, null, TimeSpan.FromMilliseconds(500), Timeout.InfiniteTimeSpan);
            }
        }

        #endregion Construction & destruction

        #region Protected and private properties & methods

        protected override string ControllerTag => "[Stats]";

        #region Event handlers

        /// <summary>
        /// The event args object itself is queued, not a wrapped value, because ProcessConsumption
        /// matches on IOStatisticsCreatedEventArgs.
        /// </summary>
        public void DeviceSpecificStatsChangedHandler(object s, System.EventArgs e)
        {
            EnqueueItem(e as IOStatisticsCreatedEventArgs, StatsPriority.DeviceSpecific);
        }

        /// <summary>
        /// Glitches, latency and frame skips are queued as their unwrapped payloads, each with its
        /// own priority.
        /// </summary>
        public void AudioGlitchStatsChangedHandler(object s, System.EventArgs e)
        {
            EnqueueItem((e as EventArgs<AudioGlitchOccurrence>).Value, StatsPriority.AudioGlitch);
        }

        public void LatencyStatsChangedHandler(object s, System.EventArgs e)
        {
            EnqueueItem((e as EventArgs<LatencyStatistic>).Value, StatsPriority.Latency);
        }

        public void FrameSkippedChangedHandler(object s, System.EventArgs e)
        {
            EnqueueItem((e as EventArgs<FrameSkippedOccurence>).Value, StatsPriority.FrameSkipped);
        }

        /// <summary>
        /// Repeated calls return early. The timer is disposed only on an explicit dispose and set
        /// to null, and the base class is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                timer?.Dispose();
                timer = null;
            }

            isDisposed = true;

            base.Dispose(disposing);
        }

        #endregion Event handlers-

        /// <summary>
        /// The queue length is published before every dispatch. Each payload type goes to the
        /// handler that updates its part of the shared state. Anything unmatched, including a null
        /// payload, is only logged as a warning.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            WriterAccess.Instance.AddOrUpdate("Controller.StatsController.QueueCount", Queue.Count);

            switch (entry.Value)
            {
                case IOStatisticsCreatedEventArgs deviceStats:
                    ProcessDeviceStatsUpdate(deviceStats);
                    break;

                case AudioGlitchOccurrence audioGlitch:
                    ProcessAudioGlitchStatsUpdate(audioGlitch);
                    break;

                case LatencyStatistic latencyStat:
                    ProcessLatencyStatsUpdate(latencyStat);
                    break;

                case FrameSkippedOccurence frameSkippedOccurence:
                    ProcessFrameSkippedStatsUpdate(frameSkippedOccurence);
                    break;

                case StatisticSample stat:
                    ProcessUpdateAndSignalStats(stat);
                    break;

                default:
                    Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                    break;
            }
        }

        /// <summary>
        /// Publishes the queue length right after each enqueue so the writer reflects the backlog.
        /// </summary>
        private void EnqueueItem(object o, StatsPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.StatsController.QueueCount", Queue.Count);
        }

        /// <summary>
        /// Merges the glitch maps into a sample and reports totals. Rx statistics are used when
        /// present, otherwise Tx statistics; the cast is needed so both operands of ?? have one
        /// type. Newly seen ports are first given fresh pairs so they are tracked from then on. For
        /// each tracked port, the audio duration delta since the last report is added to Item1,
        /// Item2 takes the new duration, and a clone of Item2 becomes the stream's glitch record. A
        /// clone of Item1 goes into the totals.
        /// </summary>
        private void UpdateCommonStats(StatisticSample statisticSample)
        {
            if (statisticSample == null)
            {
                return;
            }

            var commonStats = statisticSample.CommonStatistics;

            // A sample with neither Rx nor Tx stats leaves the maps untouched and adds no glitch
            // totals.
            Types.DeviceStatistics deviceStats = (Types.DeviceStatistics)statisticSample.RxStatistics ?? statisticSample.TxStatistics;

            if (deviceStats == null)
            {
                return;
            }

            foreach (var inputStat in deviceStats.InputsStatisticsByPortIndex)
            {
                if (!inputsAudioGlitchesStatisticsByPortIndex.ContainsKey(inputStat.Key))
                {
                    // This input is unknown, new so we keep this one
                    inputsAudioGlitchesStatisticsByPortIndex[inputStat.Key] = (new AudioGlitchesStatistics(), new AudioGlitchesStatistics());
                }
            }

            // Do the same for output
            foreach (var outputStat in deviceStats.OutputsStatisticsByRegion)
            {
                if (!outputsAudioGlitchesStatisticsByPortIndex.ContainsKey((int)outputStat.Key.OutputIndex))
                {
                    // This output is unknown, new so we keep this one
                    outputsAudioGlitchesStatisticsByPortIndex[(int)outputStat.Key.OutputIndex] = (new AudioGlitchesStatistics(), new AudioGlitchesStatistics());
                }
            }

            foreach (var currentInputAudioGlitchStat in inputsAudioGlitchesStatisticsByPortIndex)
            {
                // Reached for every tracked port, so a port absent from this sample falls into the
                // reset branch.
                if (deviceStats.InputsStatisticsByPortIndex.TryGetValue(currentInputAudioGlitchStat.Key, out InputStatistics inputStat) && inputStat?.Audio != null)
                {
                    // determine the number of seconds of Audio we have had
                    var durationDelta = inputStat.Audio.Duration >= currentInputAudioGlitchStat.Value.Item2.TimeRunningAudio ? inputStat.Audio.Duration - currentInputAudioGlitchStat.Value.Item2.TimeRunningAudio : inputStat.Audio.Duration;

                    currentInputAudioGlitchStat.Value.Item1.TimeRunningAudio = currentInputAudioGlitchStat.Value.Item1.TimeRunningAudio + durationDelta;
                    currentInputAudioGlitchStat.Value.Item2.TimeRunningAudio = inputStat.Audio.Duration;

                    // A clone is attached so later glitch increments do not change a sample
                    // already handed on.
                    inputStat.Audio.AudioGlitches = currentInputAudioGlitchStat.Value.Item2.DeepClone() as AudioGlitchesStatistics;
                }
                else
                {
                    // The port has no audio this sample, so the per-stream record restarts from
                    // zero while the Item1 total is kept.
                    currentInputAudioGlitchStat.Value.Item2.TimeRunningAudio = 0;
                    currentInputAudioGlitchStat.Value.Item2.XrunGlitchCount = 0;
                    currentInputAudioGlitchStat.Value.Item2.SamplesDroppedGlitchCount = 0;
                    currentInputAudioGlitchStat.Value.Item2.TotalSamplesDroppedCount = 0;
                }

                // Add the total of Audio Glitch to the statistics for returning to the application
                commonStats.TotalAudioInputGlitchesStatisticsByPortIndex.Add(currentInputAudioGlitchStat.Key, currentInputAudioGlitchStat.Value.Item1.DeepClone() as AudioGlitchesStatistics);
            }

            foreach (var currentOutputAudioGlitchStat in outputsAudioGlitchesStatisticsByPortIndex)
            {
                (deviceStats?.OutputsStatisticsByRegion)?.ForEach(x =>
                {
                    // A region counts for an output if it is that output's master stream, or the
                    // output's only region, and it has audio. Example: output 1 with regions (1,0)
                    // and (1,1) uses only the master; with (1,0) alone, that region counts.
                    if (x.Key.OutputIndex == currentOutputAudioGlitchStat.Key
                        && (x.Value.IsMasterStream || deviceStats.OutputsStatisticsByRegion.Keys.Count(k => k.OutputIndex == currentOutputAudioGlitchStat.Key) == 1)
                        && x.Value.Statistics?.Audio != null)
                    {
                        // determine the number of seconds of Audio we have had
                        ulong durationDelta = 0;

                        // The same restart rule as for inputs applies here: a duration that
                        // shrank means the stream began again, so the full duration counts as
                        // new; an unchanged duration adds nothing.
                        if (x.Value.Statistics.Audio.Duration >= currentOutputAudioGlitchStat.Value.Item2.TimeRunningAudio)
                        {
                            durationDelta = x.Value.Statistics.Audio.Duration - currentOutputAudioGlitchStat.Value.Item2.TimeRunningAudio;
                        }
                        else
                        {
                            durationDelta = x.Value.Statistics.Audio.Duration;
                        }

                        currentOutputAudioGlitchStat.Value.Item1.TimeRunningAudio = currentOutputAudioGlitchStat.Value.Item1.TimeRunningAudio + durationDelta;
                        currentOutputAudioGlitchStat.Value.Item2.TimeRunningAudio = x.Value.Statistics.Audio.Duration;

                        x.Value.Statistics.Audio.AudioGlitches = currentOutputAudioGlitchStat.Value.Item2.DeepClone() as AudioGlitchesStatistics;
                    }
                    else if (!deviceStats.OutputsStatisticsByRegion.Any(r => r.Key.OutputIndex == currentOutputAudioGlitchStat.Key
                        && (r.Value.IsMasterStream || deviceStats.OutputsStatisticsByRegion.Keys.Count(k => k.OutputIndex == currentOutputAudioGlitchStat.Key) == 1)
                        && r.Value.Statistics?.Audio != null))
                    {
                        currentOutputAudioGlitchStat.Value.Item2.TimeRunningAudio = 0;
                        currentOutputAudioGlitchStat.Value.Item2.XrunGlitchCount = 0;
                        currentOutputAudioGlitchStat.Value.Item2.SamplesDroppedGlitchCount = 0;
                        currentOutputAudioGlitchStat.Value.Item2.TotalSamplesDroppedCount = 0;
                    }

                    // Add the total of Audio Glitch to the statistics for returning to the application
                    if (commonStats.TotalAudioOutputGlitchesStatisticsByPortIndex != null)
                    {
                        // The indexer is used because this line runs once per region and may write
                        // the same key several times.
                        commonStats.TotalAudioOutputGlitchesStatisticsByPortIndex[currentOutputAudioGlitchStat.Key] = currentOutputAudioGlitchStat.Value.Item1.DeepClone() as AudioGlitchesStatistics;
                    }
                });
            }
        }

        /// <summary>
        /// Copies each port's worst latency into the receiver sample and then clears the map. A
        /// port with no latency event since the last sample is absent from the next one.
        /// </summary>
        private void UpdateStatsWithLatency(RxStatistics rxStatistics)
        {
            if (rxStatistics == null)
            {
                return;
            }

            foreach (var currentLatencyByPortIndex in worstLatencyByPortIndex)
            {
                rxStatistics.LatencyByPortIndex[currentLatencyByPortIndex.Key] = currentLatencyByPortIndex.Value;
            }

            // The worst latency for each port is computed from the 1 second slices and reset here
            worstLatencyByPortIndex.Clear();
        }

        /// <summary>
        /// Same copy-then-clear scheme as latency, so each sample carries only the skips counted
        /// since the previous sample.
        /// </summary>
        private void UpdateStatsWithFrameSkips(RxStatistics rxStatistics)
        {
            if (rxStatistics == null)
            {
                return;
            }

            foreach (var currentFrameSkipByPortIndex in frameSkipCountByPortIndex)
            {
                rxStatistics.FrameSkipsByPortIndex[currentFrameSkipByPortIndex.Key] = currentFrameSkipByPortIndex.Value;
            }

            frameSkipCountByPortIndex.Clear();
        }

        /// <summary>
        /// Rebuilds the event's data as new statistics objects and caches them wholesale, replacing
        /// the previous cache. Tx streaming entries become per-port inputs; Tx playback entries
        /// become outputs keyed by RegionKey(port, 0) with no master stream. Rx entries keep their
        /// region key and master flag. Null entries are skipped, and an event type matching neither
        /// case leaves the cache unchanged.
        /// </summary>
        private void ProcessDeviceStatsUpdate(IOStatisticsCreatedEventArgs ioStats)
        {
            switch (ioStats)
            {
                case TxStatisticsCreatedEventArgs txStatsArgs:
                {
                    Types.TxStatistics txStats = new Types.TxStatistics();

                    foreach (var currentStreamingStat in txStatsArgs.StreamingStatisticsByPortIndex)
                    {
                        if (currentStreamingStat.Value == null)
                        {
                            continue;
                        }

                        InputStatistics stats = new InputStatistics
                        {
                            Video = new VideoInputStatistics
                            {
                                BytesEncoded = currentStreamingStat.Value.VideoBytesEncoded,
                                Duration = currentStreamingStat.Value.VideoDuration,
                                FramesEncoded = currentStreamingStat.Value.VideoFramesEncoded
                            },
                            Audio = new AudioInputStatistics
                            {
                                BytesEncoded = currentStreamingStat.Value.AudioBytesEncoded,
                                Duration = currentStreamingStat.Value.AudioDuration,
                                SamplesEncoded = currentStreamingStat.Value.AudioSamplesEncoded
                            },
                        };

                        // A duplicate port key overwrites the earlier entry.
                        txStats.InputsStatisticsByPortIndex[currentStreamingStat.Key] = stats;
                    }

                    foreach (var currentPlaybackStat in txStatsArgs.PlaybackStatisticsByPortIndex)
                    {
                        if (currentPlaybackStat.Value == null)
                        {
                            continue;
                        }

                        OutputStatistics stats = new OutputStatistics
                        {
                            Video = new VideoOutputStatistics
                            {
                                BytesDecoded = currentPlaybackStat.Value.VideoBytesDecoded,
                                Duration = currentPlaybackStat.Value.VideoDuration,
                                FramesDecoded = currentPlaybackStat.Value.VideoSamplesDecoded
                            },
                            Audio = new AudioOutputStatistics
                            {
                                BytesDecoded = currentPlaybackStat.Value.AudioBytesDecoded,
                                Duration = currentPlaybackStat.Value.AudioDuration,
                                SamplesDecoded = currentPlaybackStat.Value.AudioSamplesDecoded
                            },
                        };

                        // Region index 0 and master false are fixed here, so in UpdateCommonStats
                        // each Tx output port counts only because it is its port's only region.
                        txStats.OutputsStatisticsByRegion[new RegionKey(currentPlaybackStat.Key, 0)] = new OutputRegionStatistics(false, stats);
                    }

                    // retain so we can combine with common stats when they arrive on another thread
                    specificDeviceStats = txStats as TStats;
                    break;
                }

                case RxStatisticsCreatedEventArgs rxStatsArgs:
                {
                    var rxStats = new Types.RxStatistics();

                    foreach (var currentOutputDecoderStat in rxStatsArgs.RegionToOutputStatistics)
                    {
                        var (masterStream, outputStats) = currentOutputDecoderStat.Value;
                        if (outputStats == null)
                        {
                            continue;
                        }

                        var outputRegionStats = new OutputStatistics
                        {
                            Video = new VideoOutputStatistics
                            {
                                BytesDecoded = outputStats.Video.BytesDecoded,
                                Duration = outputStats.Video.Duration,
                                FramesDecoded = outputStats.Video.FramesDecoded
                            },
                            Audio = new AudioOutputStatistics
                            {
                                BytesDecoded = outputStats.Audio.BytesDecoded,
                                Duration = outputStats.Audio.Duration,
                                SamplesDecoded = outputStats.Audio.SamplesDecoded
                            },
                        };

                        // The master flag feeds the region choice in UpdateCommonStats.
                        rxStats.OutputsStatisticsByRegion[currentOutputDecoderStat.Key] = new OutputRegionStatistics(masterStream, outputRegionStats);
                    }

                    // retain so we can combine with common stats when they arrive on another thread
                    specificDeviceStats = rxStats as TStats;
                    break;
                }
            }
        }

        /// <summary>
        /// Adds one glitch to both the lifetime total and the per-stream record of the port. A
        /// direction other than input or output is only logged at debug level. A port seen for the
        /// first time gets a fresh pair, and glitch types other than xrun and dropped samples
        /// change nothing.
        /// </summary>
        private void ProcessAudioGlitchStatsUpdate(AudioGlitchOccurrence audioGlitchContext)
        {
            Dictionary<int, (AudioGlitchesStatistics, AudioGlitchesStatistics)> concernedAudioGlitchStats = null;

            if (audioGlitchContext.PortDirection == PortDirection.Input)
            {
                concernedAudioGlitchStats = inputsAudioGlitchesStatisticsByPortIndex;
            }
            else if (audioGlitchContext.PortDirection == PortDirection.Output)
            {
                concernedAudioGlitchStats = outputsAudioGlitchesStatisticsByPortIndex;
            }
            else
            {
                Log.Debug($"Audio glitch from MODULE={audioGlitchContext.AudioGlitchedEventArgs.ModuleHandle} from PORT={audioGlitchContext.PortIndex} " + $"from TYPE={audioGlitchContext.AudioGlitchedEventArgs.Type} (DROPPED={audioGlitchContext.AudioGlitchedEventArgs.SampleDropped})");
                return;
            }

            if (!concernedAudioGlitchStats.ContainsKey(audioGlitchContext.PortIndex))
            {
                concernedAudioGlitchStats[audioGlitchContext.PortIndex] = (new AudioGlitchesStatistics(), new AudioGlitchesStatistics());
            }

            // AudioGlitchesStatistics is a reference type (it is used with "as"), so the
            // increments below change the objects stored in the map.
            var (audioGlitchesStats, audioGlitchesStatsLastReported) = concernedAudioGlitchStats[audioGlitchContext.PortIndex];

            switch (audioGlitchContext.AudioGlitchedEventArgs.Type)
            {
                case NativeMethods.Xmsl_AudioGlitchType.XmslAudioGlitch_Xrun:
                    audioGlitchesStats.XrunGlitchCount++;
                    audioGlitchesStatsLastReported.XrunGlitchCount++;
                    break;
                case NativeMethods.Xmsl_AudioGlitchType.XmslAudioGlitch_SamplesDropped:
                    audioGlitchesStats.SamplesDroppedGlitchCount++;
                    // Each dropped-samples event counts once and adds its dropped sample count to
                    // the running sample total.
                    audioGlitchesStats.TotalSamplesDroppedCount += audioGlitchContext.AudioGlitchedEventArgs.SampleDropped;

                    audioGlitchesStatsLastReported.SamplesDroppedGlitchCount++;
                    audioGlitchesStatsLastReported.TotalSamplesDroppedCount += audioGlitchContext.AudioGlitchedEventArgs.SampleDropped;
                    break;
            }
        }

        /// <summary>
        /// Keeps the highest latency per port until the next sample. A missing port counts as 0, so
        /// events of 12, 30 and 18 leave 30.
        /// </summary>
        private void ProcessLatencyStatsUpdate(LatencyStatistic latencyStat)
        {
            if (!worstLatencyByPortIndex.TryGetValue(latencyStat.PortIndex, out ulong currentValue))
            {
                currentValue = 0;
            }

            worstLatencyByPortIndex[latencyStat.PortIndex] = Math.Max(latencyStat.LatencyStatisticEventArgs.Latency, currentValue);
        }

        private void ProcessFrameSkippedStatsUpdate(FrameSkippedOccurence frameSkippedOccurence)
        {
            // Get or add the corresponding value based on the key
            int key = frameSkippedOccurence.PortIndex;
            // The first skip on a port starts its count at 1; later skips increment it until the
            // next sample clears the map.
            if (frameSkipCountByPortIndex.ContainsKey(key))
            {
                frameSkipCountByPortIndex[key]++;
            }
            else
            {
                frameSkipCountByPortIndex.Add(key, 1);
            }
        }

        /// <summary>
        /// Runs on each one-shot timer fire and builds the sample for this tick. CPU figures are
        /// refreshed first, the cached device stats are deep-cloned so per-sample edits do not
        /// reach the cache, and thermometers are read. The bandwidth window is then handled, and
        /// the sample is queued. The timer is not re-armed here, so no further tick happens until
        /// this sample has been processed.
        /// </summary>
        private void TimerHandler(object state)
        {
            cpuUsage.Update();

            // combine the common stats we are sending with the device specific stats we've cached
            var specificStats = (Types.DeviceStatistics)(specificDeviceStats?.DeepClone() as Types.DeviceStatistics);

            var statisticSample = new StatisticSample
            {
                CommonStatistics = new CommonStatistics
                {
                    CpuUsage = cpuUsage.TotalCPUUsage,
                    ProcessUsage = cpuUsage.ProcessCPUUsage,
                    Thermometers = RetrieveThermometers().Item2.ToArray()
                },
                RxStatistics = detailedDeviceType.IsReceiver() ? specificStats as RxStatistics : null,
                TxStatistics = detailedDeviceType.IsTransmitter() ? specificStats as TxStatistics : null
            };

            // Names of Ethernet interfaces only, in enumeration order; their position selects
            // which bandwidth list each one fills.
            List<string> networkInterfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .Select(x => x.Name)
                .ToList();

            // Any change in names or order clears every list and restarts the 60-tick window, so
            // one list never mixes samples from different interfaces.
            if (!networkInterfaces.SequenceEqual(lastNetworkInterfaces))
            {
                foreach (var bandwidthStats in networkBandwidthStats)
                {
                    bandwidthStats.Clear();
                }

                bandwidthTimeCounter = 0;
                lastNetworkInterfaces = networkInterfaces;
            }

            LogsBandwidthStats(networkInterfaces);

            // By the 60th tick each tracked interface's list holds 60 pairs, which the indexing
            // from 0 to 59 below relies on.
            if (++bandwidthTimeCounter == 60)
            {
                int interfaceIndex = 0;
                foreach (string networkInterface in networkInterfaces)
                {
                    if (interfaceIndex >= networkBandwidthStats.Length)
                    {
                        break;
                    }

                    // By the code, minMaxRec and minMaxTra track the maximum, avgMinRec and
                    // avgMinTra the minimum, and avgRec and avgTra the running sum.
                    var minMaxRec = networkBandwidthStats[interfaceIndex][0].Item1;
                    var minMaxTra = networkBandwidthStats[interfaceIndex][0].Item2;

                    var avgMinRec = networkBandwidthStats[interfaceIndex][0].Item1;
                    var avgMinTra = networkBandwidthStats[interfaceIndex][0].Item2;

                    var avgRec = networkBandwidthStats[interfaceIndex][0].Item1;
                    var avgTra = networkBandwidthStats[interfaceIndex][0].Item2;

                    for (int bandwidthValueIndex = 1; bandwidthValueIndex < 60; bandwidthValueIndex++)
                    {
                        minMaxRec = Math.Max(minMaxRec, networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item1);
                        minMaxTra = Math.Max(minMaxTra, networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item2);

                        avgMinRec = Math.Min(avgMinRec, networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item1);
                        avgMinTra = Math.Min(avgMinTra, networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item2);

                        avgRec += networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item1;
                        avgTra += networkBandwidthStats[interfaceIndex][bandwidthValueIndex].Item2;
                    }

                    // Integer division truncates: 60 samples alternating 100 and 101 sum to 6030
                    // and average 100.
                    avgRec /= 60;
                    avgTra /= 60;

                    Log.DebugRaw($"[BandwidthStats] | Interface: {networkInterface} | Receiving: Max = {minMaxRec}, Min = {avgMinRec}, Avg = {avgRec} | Transmitting: Max = {minMaxTra}, Min = {avgMinTra}, Avg = {avgTra}");

                    // Restarts the window and empties this interface's list so the next 60 ticks
                    // fill it afresh.
                    bandwidthTimeCounter = 0;
                    networkBandwidthStats[interfaceIndex].Clear();
                    interfaceIndex++;
                }
            }

            // UpdateAndSignal priority routes the sample to ProcessUpdateAndSignalStats.
            EnqueueItem(statisticSample, StatsPriority.UpdateAndSignal);
        }

        /// <summary>
        /// Takes one bandwidth sample per tracked interface rather than logging. The native call is
        /// given the session handle and the interface name, and its received and transmitted values
        /// are appended to the list at the interface's position. Interfaces beyond the third are
        /// ignored.
        /// </summary>
        private void LogsBandwidthStats(IEnumerable<string> networkInterfaces)
        {
            int networkInterfaceIndex = 0;
            foreach (string networkInterface in networkInterfaces)
            {
                if (networkInterfaceIndex >= networkBandwidthStats.Length)
                {
                    break;
                }

                NativeMethods.Xmsl_GetNetworkStats(currentXMSLSession.Handle, networkInterface, out var bandwidthReceived, out var bandwidthTransmitted);
                networkBandwidthStats[networkInterfaceIndex].Add((bandwidthReceived, bandwidthTransmitted));
                networkInterfaceIndex++;
            }
        }

        /// <summary>
        /// The order matters. Glitch totals, latency and frame skips must be in the sample before
        /// it is written, logged and signalled. Latency and frame skips are added only for
        /// receivers. Re-arming the timer last makes the next tick start one second after this
        /// sample finished.
        /// </summary>
        private void ProcessUpdateAndSignalStats(StatisticSample statisticSample)
        {
            UpdateCommonStats(statisticSample);

            if (detailedDeviceType.IsReceiver())
            {
                UpdateStatsWithLatency(statisticSample.RxStatistics);
                UpdateStatsWithFrameSkips(statisticSample.RxStatistics);
            }

            VitalSignLogStats(statisticSample);
            LogStats(statisticSample);
            SignalBaseChanges(statisticSample);
            UpdateAndLogTemperatureStoryEvent(statisticSample);
            timer.Change(TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Writes the sample as a CSV row, with a header when the sample has device stats and
        /// neither header log file exists. Port ranges are built once: dual devices use ports 0 to
        /// 1 and others 0 to 3, receivers for outputs and transmitters for inputs, plus the extra
        /// audio ports. Example: a non-dual receiver with audio indices (-1, -1, 5, -1) gets an
        /// audio output maximum of 5, a video output maximum of 3 and input maxima of 0.
        /// </summary>
        private void LogStats(StatisticSample statisticSample)
        {
            if (portRanges == null)
            {
                var inputAudioPorts = new HashSet<int>();
                var inputVideoPorts = new HashSet<int>();
                var outputAudioPorts = new HashSet<int>();
                var outputVideoPorts = new HashSet<int>();

                int[] ports;

                if (detailedDeviceType.IsDual())
                {
                    ports = new[] { 0, 1 };
                }
                else
                {
                    ports = new[] { 0, 1, 2, 3 };
                }

                if (detailedDeviceType.IsReceiver())
                {
                    outputAudioPorts.UnionWith(ports);
                    outputVideoPorts.UnionWith(ports);
                }
                else if (detailedDeviceType.IsTransmitter())
                {
                    inputAudioPorts.UnionWith(ports);
                    inputVideoPorts.UnionWith(ports);
                }

                if (audioPortIndices.Item1 != -1)
                    inputAudioPorts.Add(audioPortIndices.Item1);
                if (audioPortIndices.Item2 != -1)
                    inputAudioPorts.Add(audioPortIndices.Item2);
                if (audioPortIndices.Item3 != -1)
                    outputAudioPorts.Add(audioPortIndices.Item3);
                if (audioPortIndices.Item4 != -1)
                    outputAudioPorts.Add(audioPortIndices.Item4);

                portRanges = new IOPortRanges
                {
                    AudioInputPortIndexMin = 0,
                    AudioInputPortIndexMax = inputAudioPorts.Count > 0 ? inputAudioPorts.Max() : 0,
                    VideoInputPortIndexMin = 0,
                    VideoInputPortIndexMax = inputVideoPorts.Count > 0 ? inputVideoPorts.Max() : 0,
                    AudioOutputPortIndexMin = 0,
                    AudioOutputPortIndexMax = outputAudioPorts.Count > 0 ? outputAudioPorts.Max() : 0,
                    VideoOutputPortIndexMin = 0,
                    VideoOutputPortIndexMax = outputVideoPorts.Count >0 ? outputVideoPorts.Max() : 0
                };
            }

            if (statisticSample.RxStatistics != null || statisticSample.TxStatistics != null)
            {
                // The header is written on every qualifying sample until one of these files
                // exists.
                if (!System.IO.File.Exists("/tmp/logs/Solnerel.Rx.StatsHeader.log") && !System.IO.File.Exists("/tmp/logs/Solnerel.Tx.StatsHeader.log"))
                {
                    Log.InfoRaw(statisticSample.ToCsvHeaderString(portRanges));
                }
            }

            Log.InfoRaw(statisticSample.ToCsvString(portRanges));
        }

        /// <summary>
        /// Reads each configured thermometer from the native layer. The raw value is in tenths of a
        /// degree, so 452 becomes 45.2. Failed readings are left out of the list, but every return
        /// code, good or bad, goes into the aggregate result.
        /// </summary>
        private (Result, List<Thermometer>) RetrieveThermometers()
        {
            var thermometerResults = new Stack<Result>();
            var thermometers = new List<Thermometer>();

            for (var index = 0; index < thermometerCount; ++index)
            {
                var thermometerInfo = thermometerInfos[index];

                // get the temperature from the XLL
                var lowLevelReturnCode = (LowLevelReturnCode) NativeMethods.Xmsl_GetDeviceTemperature(deviceIndex,
                    thermometerInfo.m_uiThermometerId, out var uiTemperature);

                if (lowLevelReturnCode == LowLevelReturnCode.XMSL_XLL_OK)
                {
                    var thermometer = new Thermometer
                    {
                        Id = (int) thermometerInfo.m_uiThermometerId,
                        Name = thermometerInfo.m_szName,
                        Type = NativeConverters.ToManaged(thermometerInfo.m_eSubDeviceType),
                        Temperature = uiTemperature / 10.0
                    };
                    thermometers.Add(thermometer);
                }

                thermometerResults.Push(new LowLevelResult(lowLevelReturnCode));
            }

            var capturedThermometers = thermometerResults;
            var aggregateResult = new AggregateResult(capturedThermometers);

            return (aggregateResult, thermometers);
        }

        /// <summary>
        /// Publishes the sample to the key/value writer: thermometers, CPU, time, glitch totals,
        /// then Rx values for receivers and Tx values for all other device types. When the expected
        /// Rx or Tx stats are missing, every key under that prefix is removed so stale values do
        /// not remain.
        /// </summary>
        private void VitalSignLogStats(StatisticSample statisticSample)
        {
            foreach (var thermometer in statisticSample.CommonStatistics.Thermometers)
            {
                WriterAccess.Instance.AddOrUpdate("Controller.StatsController.Thermometer." + thermometer.Name, thermometer.Temperature);
            }

            WriterAccess.Instance.AddOrUpdate("Controller.StatsController.CPU Usage", statisticSample.CommonStatistics.CpuUsage);
            WriterAccess.Instance.AddOrUpdate("Controller.StatsController.Process Usage", statisticSample.CommonStatistics.ProcessUsage);
            WriterAccess.Instance.AddOrUpdate("Controller.StatsController.Time", statisticSample.Time);

            // Log the total audio glitches occurred since start
            foreach (var audioInputGlitchStat in statisticSample.CommonStatistics.TotalAudioInputGlitchesStatisticsByPortIndex)
            {
                WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.Total Audio Glitches.Input-{audioInputGlitchStat.Key}", audioInputGlitchStat.Value);
            }

            foreach (var audioOutputGlitchStat in statisticSample.CommonStatistics.TotalAudioOutputGlitchesStatisticsByPortIndex)
            {
                WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.Total Audio Glitches.Output-{audioOutputGlitchStat.Key}", audioOutputGlitchStat.Value);
            }

            if (detailedDeviceType.IsReceiver())
            {
                // If it is a receiver, there should be something in Rx otherwise skip (no synchronous input)
                if (statisticSample.RxStatistics != null)
                {
                    foreach (var latencyStat in statisticSample.RxStatistics.LatencyByPortIndex)
                    {
                        WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Latency.Output-{latencyStat.Key}", latencyStat.Value);
                    }

                    foreach (var frameSkipsStat in statisticSample.RxStatistics.FrameSkipsByPortIndex)
                    {
                        WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Frame Skips.Output-{frameSkipsStat.Key}", frameSkipsStat.Value);
                    }

                    // No glitch for rx, simply the counts
                    foreach (var inputStat in statisticSample.RxStatistics.InputsStatisticsByPortIndex)
                    {
                        if (inputStat.Value.Audio != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Input-{inputStat.Key}.Audio", inputStat.Value.Audio);
                        }

                        if (inputStat.Value.Video != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Input-{inputStat.Key}.Video", inputStat.Value.Video);
                        }
                    }

                    // No glitch for rx, simply the counts
                    foreach (var outputStat in statisticSample.RxStatistics.OutputsStatisticsByRegion)
                    {
                        if (outputStat.Value.Statistics.Audio != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Output Region-{outputStat.Key}.Audio", outputStat.Value.Statistics.Audio);
                        }

                        if (outputStat.Value.Statistics.Video != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.RX.Output Region-{outputStat.Key}.Video", outputStat.Value.Statistics.Video);
                        }
                    }
                }
                else
                {
                    WriterAccess.Instance.RemoveAllBeginningWith("Controller.StatsController.RX");
                }
            }
            else // its a transmitter, so there should be Tx data
            {
                if (statisticSample.TxStatistics != null)
                {
                    foreach (var inputStat in statisticSample.TxStatistics.InputsStatisticsByPortIndex)
                    {
                        if (inputStat.Value.Audio != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.TX.Input-{inputStat.Key}.Audio", inputStat.Value.Audio);
                        }

                        if (inputStat.Value.Video != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.TX.Input-{inputStat.Key}.Video", inputStat.Value.Video);
                        }
                    }

                    foreach (var outputStat in statisticSample.TxStatistics.OutputsStatisticsByRegion)
                    {
                        if (outputStat.Value.Statistics.Audio != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.TX.Output Region-{outputStat.Key}.Audio", outputStat.Value.Statistics.Audio);
                        }

                        if (outputStat.Value.Statistics.Video != null)
                        {
                            WriterAccess.Instance.AddOrUpdate($"Controller.StatsController.TX.Output Region-{outputStat.Key}.Video", outputStat.Value.Statistics.Video);
                        }
                    }
                }
                else
                {
                    WriterAccess.Instance.RemoveAllBeginningWith("Controller.StatsController.TX");
                }
            }
        }

        /// <summary>
        /// Classifies the readings against the secure unit's limits and logs only when the state
        /// changes. Each delta measures how far a reading lies beyond a limit, so the larger one
        /// decides. Example with an upper limit of 85 and an offset of 5: 86 gives CRITICAL, 82
        /// gives -3 and WARNING, 79 gives -6 and SAFE. With no thermometers the state is left as it
        /// was.
        /// </summary>
        private void UpdateAndLogTemperatureStoryEvent(Solnerel.Types.StatisticSample statisticSample)
        {
            TemperatureState newTemperatureState;

            if (statisticSample.CommonStatistics.Thermometers.Length == 0)
            {
                return;
            }

            var maxTemperature = statisticSample.CommonStatistics.Thermometers.Max(t => t.Temperature);
            var minTemperature = statisticSample.CommonStatistics.Thermometers.Min(t => t.Temperature);

            var maxTemperatureDelta = maxTemperature - SecureUnitSnapshot.MaxSafeTemperature;
            var minTemperatureDelta = SecureUnitSnapshot.MinSafeTemperature - minTemperature;

            var maxDelta = Math.Max(maxTemperatureDelta, minTemperatureDelta);

            if (maxDelta > 0)
            {
                newTemperatureState = TemperatureState.CRITICAL;
            }
            else if (maxDelta > -SecureUnitSnapshot.WarningOffset)
            {
                newTemperatureState = TemperatureState.WARNING;
            }
            else
            {
                newTemperatureState = TemperatureState.SAFE;
            }

            if (newTemperatureState != currentTemperatureState)
            {
                Log.Warn($"[STORY] Device temperature state changed from {currentTemperatureState} to {newTemperatureState} because temp readings are in the range [{minTemperature}, {maxTemperature}] °C");
            }

            currentTemperatureState = newTemperatureState;
        }

        #endregion Protected and private properties & methods

        #region Fields

        /// <summary>
        /// Starts SAFE, so a first sample that is also SAFE logs nothing.
        /// </summary>
        private TemperatureState currentTemperatureState = TemperatureState.SAFE;
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        #endregion Fields
    }
}
