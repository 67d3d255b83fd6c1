/*
 * Supplies a LoggerBase whose every method does nothing, so code holding this logger can log
 * unconditionally and produce no output. Its signatures match LoggerNet level for level, which
 * lets either be used wherever a LoggerBase is expected.
 */
using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    internal class LoggerStub : LoggerBase
    {
        /// <summary>
        /// The type name is accepted but discarded; no member ever reads it.
        /// </summary>
        public LoggerStub(string declaringTypeName) { }

        /// <summary>
        /// Callers still evaluate their arguments, including message strings and the
        /// CallerMemberName value, before these empty bodies run.
        /// </summary>
        public override void Trace(object message, [CallerMemberName]string callSite = "") { }
        public override void Trace(object message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void TraceFormat(string format, params object[] args) { }
        public override void Debug(object message, [CallerMemberName]string callSite = "") { }
        public override void Debug(object message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void DebugFormat(string format, params object[] args) { }
        public override void Info(object message, [CallerMemberName]string callSite = "") { }
        public override void Info(object message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void InfoFormat(string format, params object[] args) { }
        public override void Warn(object message, [CallerMemberName]string callSite = "") { }
        public override void Warn(object message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void WarnFormat(string format, params object[] args) { }
        public override void Error(object message, [CallerMemberName]string callSite = "") { }
        public override void Error(object message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void ErrorFormat(string format, params object[] args) { }
        public override void Fatal(string message, [CallerMemberName]string callSite = "") { }
        public override void Fatal(string message, Exception ex, [CallerMemberName]string callSite = "") { }
        public override void FatalFormat(string format, params object[] args) { }
    }
}
