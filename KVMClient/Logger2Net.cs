/*
 * Routes log calls from the project's logger abstraction to NLog, prefixing each message with the
 * calling file, line and member so that entries from different source files can be told apart in
 * one output. Every instance writes through one shared NLog logger, and the per-file identity
 * lives only in the message text built from the base class's CallSiteFilename. Each level has
 * three methods: a plain one, one that also hands an exception to NLog, and a Format one that
 * forwards arguments for NLog to substitute.
 */
using System;
using System.Runtime.CompilerServices;
using NLog;

namespace KVMClient
{
    internal sealed class Logger2Net : Logger2Base
    {
        /// <summary>
        /// Static and shared by all instances, so NLog rules that filter by logger name see output
        /// from every file under the single name Logger2Net rather than per source file.
        /// </summary>
        private static readonly Logger Log = LogManager.GetLogger("Logger2Net");

        /// <summary>
        /// The declaring file path goes to the base class, which supplies the CallSiteFilename used
        /// as the prefix of every message.
        /// </summary>
        public Logger2Net(string declaringFilePath) : base(declaringFilePath) { }

        /// <summary>
        /// The compiler fills callSite and lineNumber from the caller, so callers should leave them
        /// out. Unlike the other levels, this method joins member and message with a literal " | "
        /// instead of a second separator, e.g. file(12)&lt;sep&gt;Connect | text.
        /// </summary>
        public override void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Trace(string.Format("{0}({1}){2}{3} | {4}", CallSiteFilename, lineNumber, s, callSite, message));
        }
        public override void Trace(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            // Passing ex as NLog's first argument lets layouts render the exception apart from the
            // text, which here uses the same separator-joined layout as the other levels.
            Log.Trace(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        /// <summary>
        /// Format methods carry no caller member or line number; the file name and separator become
        /// literal text at the start of the format string, and NLog substitutes args into the
        /// caller's own placeholders.
        /// </summary>
        public override void TraceFormat(string format, params object[] args)
        {
            Log.Trace(CallSiteFilename + LoggerManager.Separator + format, args);
        }

        public override void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Debug(string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Debug(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void DebugFormat(string format, params object[] args)
        {
            Log.Debug(CallSiteFilename + LoggerManager.Separator + format, args);
        }

        public override void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Info(string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Info(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void InfoFormat(string format, params object[] args)
        {
            Log.Info(CallSiteFilename + LoggerManager.Separator + format, args);
        }

        public override void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Warn(string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Warn(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void WarnFormat(string format, params object[] args)
        {
            Log.Warn(CallSiteFilename + LoggerManager.Separator + format, args);
        }

        public override void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Error(string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Error(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void ErrorFormat(string format, params object[] args)
        {
            Log.Error(CallSiteFilename + LoggerManager.Separator + format, args);
        }

        /// <summary>
        /// Fatal takes a string rather than an object, so callers must convert other message types
        /// themselves; the layout matches the other levels.
        /// </summary>
        public override void Fatal(string message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Fatal(string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
        {
            string s = LoggerManager.Separator;
            Log.Fatal(ex, string.Format("{0}({1}){2}{3}{4}{5}", CallSiteFilename, lineNumber, s, callSite, s, message));
        }
        public override void FatalFormat(string format, params object[] args)
        {
            Log.Fatal(CallSiteFilename + LoggerManager.Separator + format, args);
        }
    }
}
