/*
 * Logs through a level-filtered logger for one declaring type. Each public method first compares
 * LoggerManager.LogLevel with its own level and returns early if the message is filtered out.
 * Otherwise it joins a level prefix, the type name, the call site and the message with
 * LoggerManager.Separator, then passes the text to the private Log or LogFormat helper. Overloads
 * that take an exception pass it separately so that Log can append it, and the Format overloads
 * pass their arguments on without formatting them.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// LoggerDebug. Fly me to the moon.
    /// </summary>
    internal sealed class LoggerDebug : LoggerBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public LoggerDebug(string declaringTypeName)
        {
            // The name is used in every message line and in the Trace, Debug and Info format
            // lines, so a null name simply leaves an empty field between two separators.
            this.declaringTypeName = declaringTypeName;
        }

        #region ILogger Members
        /// <inheritdoc />
        public override void Trace(object message, [CallerMemberName] string callSite = "")
        {
            // LogLevel is read on every call, so changing it at runtime takes effect at once. A
            // message is kept only when the configured level is at or above Trace.
            if (LoggerManager.LogLevel < LogLevel.Trace)
            {
                // Returning before any concatenation means a filtered-out message costs only the
                // level comparison, with no string building.
                return;
            }

            // Example: with the default separator " | ", type name "Foo", call site "Connect" and
            // message "ok", the line is "TRACE | Foo | Connect | ok". A null message becomes empty
            // text in the concatenation, so Log never receives null from these callers.
            Log(TracePrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Trace(object message, Exception ex, [CallerMemberName] string callSite = "")
        {
            // This is the same level check as the overload above, so a logger gives the same
            // answer for a message whether or not it has an exception.
            if (LoggerManager.LogLevel < LogLevel.Trace)
            {
                return;
            }

            // The exception stays out of the concatenated text and goes to Log as its own
            // argument, where it is added after a line break.
            Log(TracePrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void TraceFormat(string format, params object[] args)
        {
            // Format calls go through the same level gate as the matching non-format calls.
            if (LoggerManager.LogLevel < LogLevel.Trace)
            {
                return;
            }

            // Format lines put the type name in place of a call site, because Format overloads
            // have no call-site parameter.
            LogFormat(TracePrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + format, args);
        }

        /// <inheritdoc />
        public override void Debug(object message, [CallerMemberName] string callSite = "")
        {
            // Debug messages use the same filter with LogLevel.Debug as the threshold.
            if (LoggerManager.LogLevel < LogLevel.Debug)
            {
                return;
            }

            Log(DebugPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevel.Debug)
            {
                return;
            }

            // The line matches the one-argument Debug overload, with the exception appended inside
            // Log.
            Log(DebugPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void DebugFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevel.Debug)
            {
                return;
            }

            // Only the format text gets the prefix; the args array is passed on as given, and null
            // or empty arrays are not checked.
            LogFormat(DebugPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + format, args);
        }

        /// <inheritdoc />
        public override void Info(object message, [CallerMemberName] string callSite = "")
        {
            // Info messages use the same filter with LogLevel.Info as the threshold.
            if (LoggerManager.LogLevel < LogLevel.Info)
            {
                return;
            }

            Log(InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevel.Info)
            {
                return;
            }

            Log(InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void InfoFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevel.Info)
            {
                return;
            }

            LogFormat(InfoPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + format, args);
        }

        /// <inheritdoc />
        public override void Warn(object message, [CallerMemberName] string callSite = "")
        {
            // The Warn overloads compare against LogLevel.Warning, not against a member named
            // Warn.
            if (LoggerManager.LogLevel < LogLevel.Warning)
            {
                return;
            }

            Log(WarnPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevel.Warning)
            {
                return;
            }

            Log(WarnPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void WarnFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevel.Warning)
            {
                return;
            }

            // Unlike the Trace, Debug and Info formats, this line carries no type name.
            LogFormat(WarnPrefix + LoggerManager.Separator + format, args);
        }

        /// <inheritdoc />
        public override void Error(object message, [CallerMemberName] string callSite = "")
        {
            // Error messages use the same filter with LogLevel.Error as the threshold.
            if (LoggerManager.LogLevel < LogLevel.Error)
            {
                return;
            }

            Log(ErrorPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevel.Error)
            {
                return;
            }

            Log(ErrorPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void ErrorFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevel.Error)
            {
                return;
            }

            // Like WarnFormat, this omits the type name.
            LogFormat(ErrorPrefix + LoggerManager.Separator + format, args);
        }

        /// <inheritdoc />
        public override void Fatal(string message, [CallerMemberName] string callSite = "")
        {
            // Unlike the other levels, Fatal takes a string message rather than an object, but it
            // builds its line the same way.
            if (LoggerManager.LogLevel < LogLevel.Fatal)
            {
                return;
            }

            Log(FatalPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <inheritdoc />
        public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "")
        {
            if (LoggerManager.LogLevel < LogLevel.Fatal)
            {
                return;
            }

            Log(FatalPrefix + LoggerManager.Separator + declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message, ex);
        }

        /// <inheritdoc />
        public override void FatalFormat(string format, params object[] args)
        {
            if (LoggerManager.LogLevel < LogLevel.Fatal)
            {
                return;
            }

            // Like WarnFormat, this omits the type name.
            LogFormat(FatalPrefix + LoggerManager.Separator + format, args);
        }

        #endregion // ILogger Members

        /// <summary>
        /// Both Log overloads take the finished text as an object and make their own null checks.
        /// </summary>
        private void Log(object message)
        {
            // A null message is dropped. Otherwise the text is built and then discarded.
            if (message != null)
            {
                // Calling ToString runs any custom conversion on the message object, so an
                // exception thrown by that conversion reaches the caller of the public method.
                message.ToString();
            }
        }

        /// <summary>
        /// Even when the message is null, the exception can still be appended to the empty text.
        /// </summary>
        private void Log(object message, Exception ex)
        {
            // Builds the same text as the other Log overload with the exception appended. The
            // result is not written anywhere.
            string errorMessage = (message != null) ? message.ToString() : string.Empty;
            // With a null exception, the result is only the message text.
            if (ex != null)
            {
                // Example: message "boom" with an exception gives "boom", a newline, then "
                // exception: " followed by the exception's ToString output, which includes its
                // type, message and stack trace.
                errorMessage += Environment.NewLine + " exception: " + ex.ToString();
            }
        }

        /// <summary>
        /// The prefixed format and its arguments are accepted but not used, so no formatting
        /// happens and a format that does not match its arguments raises no FormatException here.
        /// </summary>
        private void LogFormat(String format, params Object[] args)
        {
        }

        #region Fields
        /// <summary>
        /// Each prefix is the first field of a line and names the level that let the message
        /// through.
        /// </summary>
        private const string TracePrefix = "TRACE";
        private const string DebugPrefix = "DEBUG";
        private const string InfoPrefix  = "INFO";
        private const string WarnPrefix  = "WARN";
        private const string ErrorPrefix = "ERROR";
        private const string FatalPrefix = "FATAL";

        /// <summary>
        /// Stores the name given to the factory as is; it may be null when a string name is passed.
        /// </summary>
        private string declaringTypeName;
        #endregion // Fields

    }
}
