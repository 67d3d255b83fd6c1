/*
 * Supplies the shared parts of an ILogger2 and leaves every logging level abstract for subclasses.
 * The constructor reduces the declaring file path to its file name once and keeps it in
 * CallSiteFilename for subclasses, while Separator is read from LoggerManager on each access. The
 * level methods get the caller's member name and line number through optional parameters the
 * compiler fills in. The Format variants take only a format string and arguments.
 */
namespace KVMClient
{
  using System;
  using System.Runtime.CompilerServices;

  public abstract class Logger2Base : ILogger2
  {
    protected Logger2Base(string callSiteFilepath)
    {
      // Keeps the text after the last backslash, so C:\src\Foo.cs becomes Foo.cs. A path with no
      // backslash stays whole, because LastIndexOf gives -1. A null path gets the placeholder.
      this.CallSiteFilename = callSiteFilepath?.Substring(callSiteFilepath.LastIndexOf('\\') + 1) ?? "(filename not specified)";
    }

    /// <inheritdoc />
    public string Separator => LoggerManager.Separator;

    protected string CallSiteFilename { get; }

  /// <inheritdoc />
    public string GetCallSite([CallerMemberName] string callSite = "")
    {
      // When the argument is omitted, the compiler passes the calling member's name, which this
      // simply returns.
      return callSite;
    }

    /// <inheritdoc />
    public int GetCallLineNumber([CallerLineNumber] int lineNumber = 0)
    {
      // Likewise returns the caller's source line number, which the compiler supplies.
      return lineNumber;
    }

    /// <inheritdoc />
    public abstract void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <inheritdoc />
    public abstract void Trace(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <summary>
    /// The Format variants carry no caller information, so implementations get no call site or line
    /// number for them.
    /// </summary>
    public abstract void TraceFormat(string format, params object[] args);

    /// <inheritdoc />
    public abstract void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <inheritdoc />
    public abstract void Debug(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    public abstract void DebugFormat(string format, params object[] args);

    /// <inheritdoc />
    public abstract void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <inheritdoc />
    public abstract void Info(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    public abstract void InfoFormat(string format, params object[] args);

    /// <inheritdoc />
    public abstract void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <inheritdoc />
    public abstract void Warn(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    public abstract void WarnFormat(string format, params object[] args);

    /// <inheritdoc />
    public abstract void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);
    
    /// <inheritdoc />
    public abstract void Error(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    public abstract void ErrorFormat(string format, params object[] args);

    /// <inheritdoc />
    public abstract void Fatal(string message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    /// <inheritdoc />
    public abstract void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0);

    public abstract void FatalFormat(string format, params object[] args);
  }
}
