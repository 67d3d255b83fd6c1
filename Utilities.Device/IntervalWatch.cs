using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using AppAndDevice;
using NLog;

namespace Utilities.Device
{
    /// <summary>
    /// Times a block (using): on dispose, logs its duration when enabled, and warns when it took
    /// longer than the given limit.
    /// </summary>
    public sealed class IntervalWatch : IDisposable
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private readonly string name;
        private readonly bool enabled;
        private readonly TimeSpan? warningLimit;
        private readonly string callSite;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public IntervalWatch(string name = "", bool enabled = false, TimeSpan? warningLimit = null, [CallerMemberName] string callSite = "")
        {
            this.name = name;
            this.enabled = enabled;
            this.warningLimit = warningLimit;
            this.callSite = callSite;
        }

        public TimeSpan Elapsed => stopwatch.Elapsed;

        /// <summary>Process-wide: when set, every watch logs its duration; WatchOutput (if set) receives the text.</summary>
        public static bool Enable { get; set; }

        public static Action<object> WatchOutput { get; set; }

        public void Dispose()
        {
            stopwatch.Stop();
            if (warningLimit.HasValue && stopwatch.Elapsed > warningLimit.Value)
                Log.Warn($"{callSite} {name} took {stopwatch.Elapsed.TotalMilliseconds:0} ms (limit {warningLimit.Value.TotalMilliseconds:0} ms)");
            else if ((enabled || Enable) && WatchOutput != null)
                WatchOutput($"{callSite} {name} took {stopwatch.Elapsed.TotalMilliseconds:0} ms");
            else if (enabled || Enable)
                Log.Debug($"{callSite} {name} took {stopwatch.Elapsed.TotalMilliseconds:0} ms");
        }
    }
}
