/*
 * Wraps a log4net ILog and forwards each call to the same level, passing the level checks and the
 * logger straight through. Each level has a Raw method that logs the message unchanged and two
 * prefixed overloads, one of which also passes an exception.
 */
using System.Runtime.CompilerServices;
using log4net;
using log4net.Core;

//// These logging extensions add the calling method name and
//// line number to the start of all log messages

namespace Utilities.Device
{
    public class Log4NetExt
    {
        private readonly ILog log;

        public Log4NetExt(ILog log)
        {
            // Every member calls through this logger, so it must not be null.
            this.log = log;
        }

        public bool IsDebugEnabled => this.log.IsDebugEnabled;

        public bool IsInfoEnabled => this.log.IsInfoEnabled;

        public bool IsWarnEnabled => this.log.IsWarnEnabled;

        public bool IsErrorEnabled => this.log.IsErrorEnabled;

        public bool IsFatalEnabled => this.log.IsFatalEnabled;

        public ILogger Logger => this.log.Logger;

        public void DebugRaw(object message)
        {
            // Passes the message object as is, without the caller prefix.
            this.log.Debug(message);
        }

        public void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The prefix is built before log4net checks the level, so callers can test
            // IsDebugEnabled first to skip that work; a null message adds nothing after the
            // prefix, because string concatenation treats null as empty.
            this.log.Debug($"{callSite} | line {lineNumber} | " + message);
        }

        /// <summary>
        /// Uses the same prefix as the overload above, and the exception goes to log4net separately
        /// rather than into the text.
        /// </summary>
        public void Debug(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Debug($"{callSite} | line {lineNumber} | " + message, exception);
        }

        public void ErrorRaw(object message)
        {
            this.log.Error(message);
        }

        public void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Error($"{callSite} | line {lineNumber} | " + message);
        }

        public void Error(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Error($"{callSite} | line {lineNumber} | " + message, exception);
        }

        public void FatalRaw(object message)
        {
            this.log.Fatal(message);
        }

        public void Fatal(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Fatal($"{callSite} | line {lineNumber} | " + message);
        }

        public void Fatal(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Fatal($"{callSite} | line {lineNumber} | " + message, exception);
        }

        public void InfoRaw(object message)
        {
            this.log.Info(message);
        }

        public void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Info($"{callSite} | line {lineNumber} | " + message);
        }

        public void Info(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Info($"{callSite} | line {lineNumber} | " + message, exception);
        }

        public void WarnRaw(object message)
        {
            this.log.Warn(message);
        }

        public void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Warn($"{callSite} | line {lineNumber} | " + message);
        }

        public void Warn(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            this.log.Warn($"{callSite} | line {lineNumber} | " + message, exception);
        }
    }
}
