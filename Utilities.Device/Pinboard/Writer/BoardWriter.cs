/*
 * Collects named status texts in a concurrent dictionary that any thread can update or prune, and
 * writes them as "name: value" lines sorted by name, replacing the whole file each time.
 * BoardWriter exports when Export is called or, if given a Unix signal, when the process receives
 * that signal; VitalSignsWriter also exports on a timer at a fixed interval. Dispose stops the
 * timer and the signal registration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Pinboard.Writer
{
    /// <summary>
    /// A board of named status values, exported as "name: value" lines to a file on request, or
    /// when the process gets the given Unix signal.
    /// </summary>
    public class BoardWriter : IDisposable
    {
        private readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();
        private readonly object exportLock = new object();
        private PosixSignalRegistration signalRegistration;

        public BoardWriter(string filename, Mono.Unix.Native.Signum? unixSignal = null)
        {
            Filename = filename;
            if (unixSignal.HasValue)
                signalRegistration = PosixSignalRegistration.Create((PosixSignal)(int)unixSignal.Value, context =>
                {
                    // Cancels the signal's default handling, so the signal only triggers an
                    // export.
                    context.Cancel = true;
                    Export();
                });
        }

        public string Filename { get; }

        public void AddOrUpdate(string name, object value, string details = null)
        {
            // Sequences other than strings are joined: a value of new[] { 1, 2 } with details
            // "eth0" is stored as "1, 2 (eth0)", and a null value is stored as "null".
            string text = value is System.Collections.IEnumerable list && !(value is string)
                ? string.Join(", ", list.Cast<object>())
                : value?.ToString() ?? "null";
            values[name] = details == null ? text : $"{text} ({details})";
        }

        public void Remove(string name)
        {
            values.TryRemove(name, out _);
        }

        public void RemoveAllBeginningWith(string prefix)
        {
            foreach (var name in values.Keys.Where(k => k.StartsWith(prefix)))
                values.TryRemove(name, out _);
        }

        public void Export()
        {
            var content = new StringBuilder();
            // The ordinal sort keeps the line order stable between exports; the text is built from
            // the values as read at this moment, while other threads may still change them.
            foreach (KeyValuePair<string, string> pair in values.OrderBy(p => p.Key, StringComparer.Ordinal))
                content.Append(pair.Key).Append(": ").AppendLine(pair.Value);

            // The lock keeps exports from the signal handler, the timer or other callers from
            // writing the file at the same time.
            lock (exportLock)
            {
                File.WriteAllText(Filename, content.ToString());
            }
        }

        public virtual void Dispose()
        {
            signalRegistration?.Dispose();
            signalRegistration = null;
        }
    }
}

namespace Matrox.VitalSigns
{
    using System.Threading;
    using Pinboard.Writer;

    /// <summary>
    /// A board writer that exports its values to its file at a fixed interval.
    /// </summary>
    public class VitalSignsWriter : BoardWriter
    {
        private readonly Timer exportTimer;

        public VitalSignsWriter(string filename, TimeSpan exportInterval) : base(filename)
        {
            exportTimer = new Timer(_ =>
            {
                // File errors are dropped so that the next tick tries again; other exceptions are
                // not caught here.
                try { Export(); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }, null, exportInterval, exportInterval);
        }

        public override void Dispose()
        {
            exportTimer.Dispose();
            base.Dispose();
        }
    }
}
