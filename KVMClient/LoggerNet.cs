/*
 * Adapts the program's logging abstraction to NLog. LoggerFactoryNet hands out a new LoggerNet for
 * each request, identified only by a type name string. Each LoggerNet builds one text line from
 * that name, the calling member's name where one is available, and the message. It then forwards
 * that line at the matching level.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// No instances are cached, so two requests for the same type get two separate LoggerNet
    /// objects that write identically.
    /// </summary>
    public sealed class LoggerFactoryNet : ILoggerFactory
    {
        public ILogger GetLogger(Type declaringType)
        {
            // FullName gives the namespace-qualified type name, and that name becomes the first
            // part of every line this logger writes.
            return new LoggerNet(declaringType.FullName);
        }

        public ILogger GetLogger(string declaringTypeName)
        {
            return new LoggerNet(declaringTypeName);
        }
    }

    internal sealed class LoggerNet : LoggerBase
    {
        /// <summary>
        /// Static and obtained for the LoggerNet class itself, so every instance writes through
        /// this one NLog logger. NLog rules that filter by logger name therefore see a single name,
        /// and the originating type appears only inside the message text.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private string declaringTypeName;

        public LoggerNet(string declaringTypeName)
        {
            this.declaringTypeName = declaringTypeName;
        }

        /// <summary>
        /// When omitted, callSite is filled by the language with the calling member's name. A call
        /// from Send gives the type name, Separator, "Send", Separator, then the message. A null
        /// message adds nothing to the concatenated string.
        /// </summary>
        public override void Trace(object message, [CallerMemberName]string callSite = "")
        {
            Log.Trace(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <summary>
        /// The exception goes to NLog as its own argument rather than into the text, so layouts can
        /// render it separately.
        /// </summary>
        public override void Trace(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Trace(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        /// <summary>
        /// Format variants carry no caller name because the params array must come last. Only the
        /// type name is prefixed, and NLog substitutes args into the combined string, so the prefix
        /// becomes part of the format template.
        /// </summary>
        public override void TraceFormat(string format, params object[] args)
        {
            Log.Trace(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Debug(object message, [CallerMemberName]string callSite = "")
        {
            Log.Debug(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Debug(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Debug(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void DebugFormat(string format, params object[] args)
        {
            Log.Debug(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Info(object message, [CallerMemberName]string callSite = "")
        {
            Log.Info(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Info(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Info(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void InfoFormat(string format, params object[] args)
        {
            Log.Info(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Warn(object message, [CallerMemberName]string callSite = "")
        {
            Log.Warn(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Warn(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Warn(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void WarnFormat(string format, params object[] args)
        {
            Log.Warn(declaringTypeName + LoggerManager.Separator + format, args);
        }

        public override void Error(object message, [CallerMemberName]string callSite = "")
        {
            Log.Error(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Error(object message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Error(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }        

        public override void ErrorFormat(string format, params object[] args)
        {
            Log.Error(declaringTypeName + LoggerManager.Separator + format, args);
        }

        /// <summary>
        /// Fatal overloads take a string message, whereas the other levels take object.
        /// </summary>
        public override void Fatal(string message, [CallerMemberName]string callSite = "")
        {
            Log.Fatal(declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void Fatal(string message, Exception ex, [CallerMemberName]string callSite = "")
        {
            Log.Fatal(ex, declaringTypeName + LoggerManager.Separator + callSite + LoggerManager.Separator + message);
        }

        public override void FatalFormat(string format, params object[] args)
        {
            Log.Fatal(declaringTypeName + LoggerManager.Separator + format, args);
        }
    }
}
