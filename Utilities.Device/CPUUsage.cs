using System;
using System.IO;
using System.Reflection;
using System.Security;

namespace Utilities.Device
{
    /// <summary>
    /// Usage comes from the change in kernel tick counters between two Update calls, so the first
    /// Update after construction always reports 0.
    /// </summary>
    public class CPUUsage
    {
        /// <summary>
        /// Zero means no earlier successful sample, and the delta is skipped until one exists.
        /// </summary>
        private ulong lastBusyTicker = 0;
        private ulong lastTotalTicker = 0;

        /// <summary>
        /// Null means only system-wide usage is sampled.
        /// </summary>
        private int? processID = null;
        private ulong lastProcessTickerTotal = 0;

        static private readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        /// <summary>
        /// The total CPU usage of the system from last call to Update.
        /// </summary>
        public float TotalCPUUsage { get; private set; } = 0;

        /// <summary>
        /// The CPU usage of just this process in to total system CPU usage from last call to Update.  This
        /// will be set to 0 if a process ID wasn't specified.
        /// </summary>
        public float ProcessCPUUsage { get; private set; } = 0;

        public CPUUsage()
        {
        }

        /// <summary>
        /// Creates a <see cref="CPUUsage"/> instance that updates both total system and process specific CPU usage.
        /// </summary>
        /// <param name="processID">The process ID to monitor in to total system CPU usage.  If not specified no specific process info is calculated and 
        /// ProcessCPUUsage will always be zero.</param>
        public CPUUsage(int processID)
        {
            this.processID = processID;
        }

        /// <summary>
        /// Get the current CPU usage, the result will be stored in TotalCPUUsage and ProcessCPUUsage
        /// </summary>
        public void Update()
        {
            float cpuTotalUsage = 0.0f;
            float cpuProcessUsage = 0.0f;

            ulong busyTicker = 0;
            ulong totalTicker = 0;
            ulong processTickerTotal = 0;

            // Both files are read back to back so the process and system deltas cover nearly the
            // same interval.
            bool totalCalculatedOk = ReadCPUStatsFile(out busyTicker, out totalTicker);
            bool processCalculatedOk = false;
            if (processID != null)
            {
                processCalculatedOk = ReadProcessStatsFile(processID.Value, out processTickerTotal);
            }

            // Calculate the CPU usage over the delta time since the last read
            if (totalCalculatedOk && lastBusyTicker != 0 && lastTotalTicker != 0)
            {
                // Example: busy 1000 to 1250 and total 5000 to 6000 ticks gives 100 * 250 / 1000 =
                // 25%. A zero total delta makes this NaN or infinity in float, which is handled
                // below.
                cpuTotalUsage = 100.0f * (busyTicker - lastBusyTicker) / (totalTicker - lastTotalTicker);
                if (processCalculatedOk && lastProcessTickerTotal != 0)
                {
                    // This is measured against the all-CPU total, so on a four-core machine a
                    // process keeping one core fully busy shows about 25%.
                    cpuProcessUsage = 100.0f * (processTickerTotal - lastProcessTickerTotal) / (totalTicker - lastTotalTicker);
                }
            }

            // Two Updates within the same clock tick leave the total delta at zero; both results
            // then fall back to 0 rather than publishing NaN or infinity.
            if (float.IsInfinity(cpuTotalUsage) || float.IsInfinity(cpuProcessUsage) || float.IsNaN(cpuTotalUsage) || float.IsNaN(cpuProcessUsage))
            {
                cpuTotalUsage = 0;
                cpuProcessUsage = 0;
            }

            // Baselines advance only on a successful read, so after a failed read the next delta
            // spans the whole interval since the last good sample.
            if (totalCalculatedOk)
            {
                // Update last variables with current
                lastBusyTicker = busyTicker;
                lastTotalTicker = totalTicker;
            }
            if (processCalculatedOk)
            {
                lastProcessTickerTotal = processTickerTotal;
            }

            TotalCPUUsage = cpuTotalUsage;
            ProcessCPUUsage = cpuProcessUsage;
        }

        /// <summary>
        /// Reads the processor stats file to get total CPU usage.  
        /// </summary>
        private bool ReadCPUStatsFile(out ulong busyTicker, out ulong totalTicker)
        {
            busyTicker = 0;
            totalTicker = 0;

            try
            {
                string[] lines = System.IO.File.ReadAllLines("/proc/stat");
                if (lines.Length > 0)
                {
                    // Calculate CPU Usage
                    // First line of /proc/stat shows total CPU usage since last reboot
                    // We need to read the contents of this file at 2 different intervals in order to 
                    // determine the CPU usage over that time interval.
                    // See this site for more info, particuarly the 2nd comment:  http://stackoverflow.com/questions/1420426/how-to-calculate-the-cpu-usage-of-a-process-by-pid-in-linux-from-c
                    string[] tokens = lines[0].Split(' ');
                    // The kernel writes two spaces after "cpu", so Split(' ') leaves an empty
                    // tokens[1] and user lands at tokens[2]; reading steal at tokens[9] needs at
                    // least 10 tokens.
                    if (tokens.Length >= 10 && tokens[0] == "cpu")
                    {
                        // cpu  user nice system idle iowait irq softirq steal
                        // "cpu 161521214 8861677 55461153 886221566 51738341 0 3068278 0 0"
                        // 
                        // Field 0 is "cpu", which we just checked
                        // Then follows a list of values of how much time the cpu spent, in USER_HZ units (typically centeseconds), in a particular mode.  
                        // INTR = interrupt.
                        // The sum of all these values is the amount of time that has passed since boot.
                        // The difference between this number and the previous reading tells us how much time has passed in this interval.

                        // We want the sum of all fields except idle to get the amount of cpu time spent in "busy" states
                        ulong user;
                        ulong nice;
                        ulong system;
                        ulong idle;
                        ulong iowait;
                        ulong irq;
                        ulong softirq;
                        ulong steal;
                        if (ulong.TryParse(tokens[2], out user) && ulong.TryParse(tokens[3], out nice) &&
                            ulong.TryParse(tokens[4], out system) && ulong.TryParse(tokens[5], out idle) &&
                            ulong.TryParse(tokens[6], out iowait) && ulong.TryParse(tokens[7], out irq) &&
                            ulong.TryParse(tokens[8], out softirq) && ulong.TryParse(tokens[9], out steal))
                        {
                            // Fields after steal are not read. iowait counts as busy here, so time
                            // spent waiting on disk raises TotalCPUUsage.
                            busyTicker = user + nice + system + iowait + irq + softirq + steal;
                            totalTicker = busyTicker + idle;
                            return true;
                        }
                        else
                        {
                            Log.Warn($"Unable to parse cpu line in /proc/stat - at least one element after 'cpu' isn't a ulong:{Environment.NewLine}{lines[0]}");
                        }
                    }
                    else
                    {
                        Log.Warn($"Unable to parse cpu line in /proc/stat - not enough elements to split:{Environment.NewLine}{lines[0]}");
                    }
                }
                else
                {
                    Log.Warn("/proc/stats is empty!");
                }
            }
            catch (IOException ex)
            {
                Log.Warn("Unable to access /proc/stats to get CPU usage", ex);
            }
            catch (SecurityException ex)
            {
                Log.Warn("Unable to access /proc/stats to get CPU usage", ex);
            }
            catch (OverflowException ex)
            {
                Log.Warn("CPU usage calculation overflowed", ex);
            }

            return false;
        }

        /// <summary>
        /// Reads the processor stats file *for this process* file to get total CPU usage.  
        /// </summary>
        private bool ReadProcessStatsFile(int processID, out ulong processTickerTotal)
        {
            processTickerTotal = 0;

            try
            {
                // If the process has exited the read throws an IOException, which is caught below,
                // so ProcessCPUUsage reports 0 from then on.
                string[] lines = System.IO.File.ReadAllLines(string.Format("/proc/{0}/stat", processID));
                if (lines.Length > 0)
                {
                    // Calculate CPU usage for this process over time
                    // We need to read the contents of this file at 2 different intervals in order to 
                    // determine the CPU usage over that time interval.
                    // See this site for more info, particuarly the 2nd comment:  
                    //      http://stackoverflow.com/questions/1420426/how-to-calculate-the-cpu-usage-of-a-process-by-pid-in-linux-from-c
                    //      https://rosettacode.org/wiki/Linux_CPU_utilization
                    //      http://linux.die.net/man/5/proc
                    string[] tokens = lines[0].Split(' ');
                    // The second field is the command name in parentheses; one with a space in it
                    // would shift the fields, and is logged as too few elements.
                    if (tokens.Length >= 15 && tokens[1].EndsWith(")"))
                    {
                        // utime - the amount of time the process has been scheduled in user mode, measured in clock ticks.  Will be 14th element if splitting line by a space
                        // stime - the amount of time the process has been scheduled in kernel mode, measured in clock ticks.  Will be 15th element if splitting line by a space

                        ulong utime;
                        ulong stime;
                        
                        if (ulong.TryParse(tokens[13], out utime) && ulong.TryParse(tokens[14], out stime))
                        {
                            // Only the process's own user and kernel ticks are summed; time of
                            // waited-for children is not included. These counters use the same
                            // clock ticks as /proc/stat, so the ratio in Update has no unit.
                            processTickerTotal = utime + stime;

                            return true;
                        }
                        else
                        {
                            Log.Warn($"Unable to parse /proc/{processID}/stat - either element 13 or 14 (0-based) isn't a ulong:{Environment.NewLine}{lines[0]}");
                        }
                    }
                    else
                    {
                        Log.Warn($"Unable to parse /proc/{processID}/stat - not enough elements to split:{Environment.NewLine}{lines[0]}");
                    }
                }
                else
                {
                    Log.Warn($"/proc/{processID}/stats is empty!");
                }
            }
            catch (IOException ex)
            {
                Log.Warn($"Unable to access /proc/{processID}/stats to get CPU usage", ex);
            }
            catch (SecurityException ex)
            {
                Log.Warn($"Unable to access /proc/{processID}/stats to get CPU usage", ex);
            }
            catch (OverflowException ex)
            {
                Log.Warn($"Process {processID} CPU usage calculation overflowed", ex);
            }

            return false;
        }
    }
}
