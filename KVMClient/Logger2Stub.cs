/*
 * Provides a logger that accepts every ILogger2 call and discards it. Each level's overrides have
 * empty bodies, so messages, exceptions, format arguments and caller information are all ignored
 * and nothing is written. The base class still supplies Separator, GetCallSite, GetCallLineNumber
 * and CallSiteFilename, so those behave as for any Logger2Base. It can be passed wherever an
 * ILogger2 is required and no output is wanted.
 */
namespace KVMClient
{
  using System;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Declared internal, so only code in this assembly can create one directly.
  /// </summary>
  internal class Logger2Stub : Logger2Base
  {
    /// <summary>
    /// Passes the path to the base constructor, which reduces it to a file name or the placeholder
    /// for null, although no override here reads it.
    /// </summary>
    public Logger2Stub(string callSiteFilepath)
      : base(callSiteFilepath)
    {
    }

    /// <inheritdoc />
    public override void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void DebugFormat(string format, params object[] args)
    {
    }

    /// <inheritdoc />
    public override void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void ErrorFormat(string format, params object[] args)
    {
    }

    /// <inheritdoc />
    public override void Fatal(string message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void FatalFormat(string format, params object[] args)
    {
    }

    /// <inheritdoc />
    public override void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void InfoFormat(string format, params object[] args)
    {
    }

    /// <inheritdoc />
    public override void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Trace(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void TraceFormat(string format, params object[] args)
    {
    }

    /// <inheritdoc />
    public override void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
    }

    /// <inheritdoc />
    public override void WarnFormat(string format, params object[] args)
    {
    }
  }
}
