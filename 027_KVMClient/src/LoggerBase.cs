/*
 * Serves as a shared base for logger implementations, with the message separator read from
 * LoggerManager. The ILogger level methods are left abstract: six levels from Trace to Fatal, each
 * with a plain message, a message-with-exception and a format overload. Fatal takes a String where
 * the other levels take an object. The non-format overloads pick up the caller's member name
 * through CallerMemberName, so call sites need not pass it.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// Abstract proxy base class for Highlander and consumers.
    /// </summary>
    public abstract class LoggerBase : ILogger
    {
        /// <summary>
        /// Gets the Separator.
        /// </summary>
        public string Separator
        {
            // Nothing is cached. Each read returns LoggerManager.Separator as it stands at that
            // moment, so a change made there after this logger was built still shows up. The
            // default is " | ".
            get
            {
                return LoggerManager.Separator;
            }
        }

        /// <summary>
        /// This method helps the caching aspect of our delegate methods
        /// </summary>
        public string GetCallSite([CallerMemberName] string callSite = "")
        {
            // When the argument is left out, the compiler fills callSite with the name of the
            // calling member, so a call from a method named Connect returns "Connect". An
            // explicitly passed value replaces that name.
            return callSite;
        }

        #region ILogger Members
        /// <inheritdoc />
        public abstract void Trace(object message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Trace(object message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void TraceFormat(String format, params Object[] args);

        /// <inheritdoc />
        public abstract void Debug(object message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Debug(object message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void DebugFormat(String format, params Object[] args);

        /// <inheritdoc />
        public abstract void Info(object message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Info(object message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void InfoFormat(String format, params Object[] args);

        /// <inheritdoc />
        public abstract void Warn(object message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Warn(object message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void WarnFormat(String format, params Object[] args);

        /// <inheritdoc />
        public abstract void Error(object message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Error(object message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void ErrorFormat(String format, params Object[] args);

        /// <inheritdoc />
        public abstract void Fatal(String message, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void Fatal(String message, Exception ex, [CallerMemberName] string callSite = "");

        /// <inheritdoc />
        public abstract void FatalFormat(String format, params Object[] args);
        #endregion //ILogger Members

    }
}
