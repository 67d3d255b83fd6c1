/*
 * Wraps an NLog Logger and adds a prefix to each message at Trace, Debug, Info, Warn, Error and
 * Fatal level. The prefix holds the calling file name, line number and member name, which the
 * compiler fills in through caller-info attributes. The file name is fixed per instance by the
 * place that calls the constructor, while the member and line come from each log call. The Raw
 * methods pass the message through unchanged, and the Is...Enabled properties let callers skip
 * building costly messages.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace AppAndDevice
{
    public class LoggerExt
    {
        private readonly Logger log;
        private readonly string callerFilename;

        /// <summary>
        /// callSiteFilepath defaults to the file that constructs the object. Only the part after
        /// the last backslash is kept, so C:\src\Foo.cs gives Foo.cs. A path with no backslash is
        /// kept whole because LastIndexOf returns -1. A null path throws inside the try and leaves
        /// an empty name.
        /// </summary>
        public LoggerExt(Logger log, [CallerFilePath] string callSiteFilepath = "")
        {
            this.log = log;
            try
            {
                this.callerFilename = callSiteFilepath.Substring(callSiteFilepath.LastIndexOf('\\') + 1);
            }
            catch
            {
                this.callerFilename = string.Empty;
            }
        }

        public bool IsTraceEnabled => this.log.IsTraceEnabled;

        public bool IsInfoEnabled => this.log.IsInfoEnabled;

        public bool IsWarnEnabled => this.log.IsWarnEnabled;

        public bool IsErrorEnabled => this.log.IsErrorEnabled;

        public bool IsFatalEnabled => this.log.IsFatalEnabled;

        /// <summary>
        /// The Raw variants skip the prefix and hand the object to NLog as it is.
        /// </summary>
        public void TraceRaw(object message)
        {
            this.log.Trace(message);
        }

        /// <summary>
        /// callSite and lineNumber are meant to be left to the compiler, and passing them overrides
        /// the caller info. A string given as the second argument binds to callSite, not to an
        /// exception. The message becomes "Foo.cs(42) | Run | text".
        /// </summary>
        public void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Trace($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        /// <summary>
        /// The exception goes to NLog as its separate exception argument rather than being
        /// formatted into the prefixed text.
        /// </summary>
        public void Trace(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Trace(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void DebugRaw(object message)
        {
            this.log.Debug(message);
        }

        public void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Debug($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Debug(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Debug(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void ErrorRaw(object message)
        {
            this.log.Error(message);
        }

        public void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Error($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Error(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Error(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void FatalRaw(object message)
        {
            this.log.Fatal(message);
        }

        public void Fatal(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Fatal($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Fatal(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Fatal(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void InfoRaw(object message)
        {
            this.log.Info(message);
        }

        public void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Info($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Info(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Info(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void WarnRaw(object message)
        {
            this.log.Warn(message);
        }

        public void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Warn($"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }

        public void Warn(object message, Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Warn(exception, $"{this.callerFilename}({lineNumber}) | {callSite} | {message}");
        }
    }
}
