/*
 * Provides an abstract base for loggers, with trace, debug, info, warn, error and fatal entry
 * points in plain, with-exception and format-string forms. Subclasses supply the actual writing.
 * The compiler fills each callSite parameter with the calling member's name. Separator and
 * GetCallSite help callers build delimited messages.
 */
using System.Runtime.CompilerServices;

namespace KVMClient
{
    public abstract class LoggerBase : ILogger
    {
        #region Debugging
        public abstract void Trace(object message, [CallerMemberName] string callSite = "");
        public abstract void Trace(object message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void TraceFormat(string format, params object[] args);
        public abstract void Debug(object message, [CallerMemberName] string callSite = "");
        public abstract void Debug(object message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void DebugFormat(string format, params object[] args);
        public abstract void Info(object message, [CallerMemberName] string callSite = "");
        public abstract void Info(object message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void InfoFormat(string format, params object[] args);
        public abstract void Warn(object message, [CallerMemberName] string callSite = "");
        public abstract void Warn(object message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void WarnFormat(string format, params object[] args);
        public abstract void Error(object message, [CallerMemberName] string callSite = "");
        public abstract void Error(object message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void ErrorFormat(string format, params object[] args);
        /// <summary>
        /// Unlike the other levels, Fatal takes a string message rather than an object.
        /// </summary>
        public abstract void Fatal(string message, [CallerMemberName] string callSite = "");
        public abstract void Fatal(string message, System.Exception ex, [CallerMemberName] string callSite = "");
        public abstract void FatalFormat(string format, params object[] args);
        #endregion

        #region Utilities
        /// <summary>
        /// Reads the shared LoggerManager separator on each access, so every logger uses the same
        /// delimiter.
        /// </summary>
        public string Separator {
            get { return LoggerManager.Separator; }
        }

        /// <summary>
        /// Returns the name of the member that calls it, because the compiler substitutes that name
        /// for the default; passing a value explicitly returns that value instead.
        /// </summary>
        public string GetCallSite([CallerMemberName] string callSite = "")
        {
            return callSite;
        }
        #endregion
    }
}
