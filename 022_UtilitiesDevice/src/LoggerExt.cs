using System.Runtime.CompilerServices;

using NLog;

namespace Utilities.Device
{
    /// <summary>
    /// Wrapper logger to log caller line number
    /// </summary>
    public class LoggerExt
    {
        private readonly Logger log;

        /// <summary>
        /// Initializes a new <see cref="LoggerExt"/>.
        /// </summary>
        /// <param name="log">An instance of <see cref="Logger"/></param>
        public LoggerExt(Logger log)
        {
            this.log = log;
        }

        /// <summary>
        /// Property to check if logger for trace is enabled
        /// </summary>
        public bool IsTraceEnabled => log.IsTraceEnabled;

        /// <summary>
        /// Property to check if logger for Info is enabled
        /// </summary>
        public bool IsInfoEnabled => log.IsInfoEnabled;

        /// <summary>
        /// Property to check if logger for Warn is enabled
        /// </summary>
        public bool IsWarnEnabled => log.IsWarnEnabled;

        /// <summary>
        /// Property to check if logger for Error is enabled
        /// </summary>
        public bool IsErrorEnabled => log.IsErrorEnabled;

        /// <summary>
        /// Property to check if logger for Fatal is enabled
        /// </summary>
        public bool IsFatalEnabled => log.IsFatalEnabled;
        
        /// <summary>
        /// Logs a message with trace level without current class memeber and line number
        /// </summary>
        /// <param name="message">Trace message string or object to log</param>
        public void TraceRaw(object message)
        {
            // Raw variants pass the object straight to NLog without the caller prefix, so NLog
            // formats the message object itself.
            log.Trace(message);
        }

        /// <summary>
        /// Logs a message with trace level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Trace message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The caller member and line are filled in by the compiler only when the caller omits
            // these arguments, so passing them explicitly would forge the location. The output
            // reads, for example, "Start | line 42 | message".
            log.Trace(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with trace level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Trace message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Trace(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The exception goes through NLog's exception overload instead of being concatenated,
            // so its stack trace is logged by the layout.
            log.Trace(exception, callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with debug level without current class memeber and line number
        /// </summary>
        /// <param name="message">Debug message string or object to log</param>
        public void DebugRaw(object message)
        {
            log.Debug(message);
        }

        /// <summary>
        /// Logs a message with debug level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Debug message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            // The message is concatenated before the level check, so the string is built even when
            // Debug is disabled. Guard with an Is...Enabled property for expensive messages.
            log.Debug(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with debug level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Debug message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Debug(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Debug(exception, callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with error level without current class memeber and line number
        /// </summary>
        /// <param name="message">Error message string or object to log</param>
        public void ErrorRaw(object message)
        {
            log.Error(message);
        }

        /// <summary>
        /// Logs a message with error level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Error message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Error(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with error level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Error message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Error(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Error(exception, callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with Fatal level without current class memeber and line number
        /// </summary>
        /// <param name="message">Fatal message string or object to log</param>
        public void FatalRaw(object message)
        {
            log.Fatal(message);
        }

        /// <summary>
        /// Logs a message with Fatal level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Fatal message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Fatal(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Fatal(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with Fatal level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Fatal message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Fatal(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Fatal(exception, callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with Info level without current class memeber and line number
        /// </summary>
        /// <param name="message">Info message string or object to log</param>
        public void InfoRaw(object message)
        {
            log.Info(message);
        }

        /// <summary>
        /// Logs a message with Info level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Info message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Info(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with Info level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Info message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Info(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Info(exception, callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with warn level without current class memeber and line number
        /// </summary>
        /// <param name="message">Warn message string or object to log</param>
        public void WarnRaw(object message)
        {
            log.Warn(message);
        }

        /// <summary>
        /// Logs a message with warn level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Warn message string or object to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Warn(callSite + " | line " + lineNumber + " | " + message);
        }

        /// <summary>
        /// Logs a message with warn level, includes caller class member and line number
        /// </summary>
        /// <param name="message">Warn message string or object to log</param>
        /// <param name="exception">The exception to log</param>
        /// <param name="callSite">Should be blank</param>
        /// <param name="lineNumber">Should be blank</param>
        public void Warn(object message, System.Exception exception, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            log.Warn(exception, callSite + " | line " + lineNumber + " | " + message);
        }
    }
}
