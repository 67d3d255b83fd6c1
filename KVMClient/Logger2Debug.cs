/*
 * Writes level-tagged log entries. Each public method, for the Trace, Debug, Info, Warn, Error and
 * Fatal levels, checks the global LoggerManager.LogLevel, reads LoggerManager.Separator and builds
 * a line from a level prefix, the call-site file name, the caller's line number and member, and
 * the message. The message overloads pass that line, with any exception, to the private Log
 * methods. The Format overloads pass it to LogFormat, prefixing the caller's format string. No
 * entry state is kept between calls, so every call depends only on LoggerManager's current
 * settings and its own arguments.
 */
namespace KVMClient
{
  using System;
  using System.Runtime.CompilerServices;
  using LogLevels = KVMClient.LogLevel;

  /// <summary>
  /// Level-filtered logger. Each method returns early unless LoggerManager.LogLevel is at or above
  /// that method's level, so higher enum values mean more detail.
  /// </summary>
  internal sealed class Logger2Debug : Logger2Base
  {
    /// <summary>
    /// These prefixes form the first field of every entry. WARN is the prefix for the
    /// LogLevels.Warning level, so the prefix text and the enum member name differ there.
    /// </summary>
    private const string TracePrefix = "TRACE";
    private const string DebugPrefix = "DEBUG";
    private const string InfoPrefix = "INFO";
    private const string WarnPrefix = "WARN";
    private const string ErrorPrefix = "ERROR";
    private const string FatalPrefix = "FATAL";

    /// <summary>
    /// The path is passed on to Logger2Base. Entries built here read the file name through the
    /// inherited CallSiteFilename property.
    /// </summary>
    public Logger2Debug(string callSiteFilepath) : base(callSiteFilepath)
    {
    }

    public override void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      // The level is read on every call, so a change in LoggerManager.LogLevel applies at once to
      // loggers that already exist.
      if (LoggerManager.LogLevel < LogLevels.Trace)
      {
        return;
      }

      // The separator is also read on every call, so a change to it affects the next entry of
      // every logger.
      var separator = LoggerManager.Separator;

      // Entry layout: level, separator, file(line), separator, member, separator, message.
      this.Log($"{TracePrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    /// <summary>
    /// Builds the same line as the one-argument overload. It hands the exception over separately,
    /// so the exception text is added after the message instead of inside it.
    /// </summary>
    public override void Trace(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Trace)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{TracePrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);
    }

    /// <summary>
    /// The prefix goes in front of format and is not part of args, so placeholders such as {0} in
    /// format still index args as the caller wrote them.
    /// </summary>
    public override void TraceFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Trace)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      // Format entries have no line number or member name, because the Format methods take no
      // caller-info parameters.
      this.LogFormat(TracePrefix + separator + CallSiteFilename + separator + format, args);
    }

    public override void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Debug)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{DebugPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    public override void Debug(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Debug)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{DebugPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);
    }

    public override void DebugFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Debug)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.LogFormat(DebugPrefix + separator + CallSiteFilename + separator + format, args);
    }

    public override void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Info)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{InfoPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    public override void Info(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Info)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{InfoPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);
    }

    public override void InfoFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Info)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.LogFormat(InfoPrefix + separator + CallSiteFilename + separator + format, args);
    }

    /// <summary>
    /// This level's threshold is LogLevels.Warning, paired with the shorter WARN prefix.
    /// </summary>
    public override void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Warning)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{WarnPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    public override void Warn(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Warning)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{WarnPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);
    }

    public override void WarnFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Warning)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.LogFormat(WarnPrefix + separator + CallSiteFilename + separator + format, args);
    }

    public override void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Error)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{ErrorPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    public override void Error(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Error)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{ErrorPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);

    }

    public override void ErrorFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Error)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.LogFormat(ErrorPrefix + separator + CallSiteFilename + separator + format, args);
    }

    /// <summary>
    /// Unlike the other levels, Fatal takes a string message, not an object.
    /// </summary>
    public override void Fatal(string message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      // Fatal is the least detailed level, so this check passes at every LogLevel from Fatal up.
      if (LoggerManager.LogLevel < LogLevels.Fatal)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{FatalPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}");
    }

    public override void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      if (LoggerManager.LogLevel < LogLevels.Fatal)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.Log($"{FatalPrefix}{separator}{CallSiteFilename}({lineNumber}){separator}{callSite}{separator}{message}", ex);
    }

    public override void FatalFormat(string format, params object[] args)
    {
      if (LoggerManager.LogLevel < LogLevels.Fatal)
      {
        return;
      }

      var separator = LoggerManager.Separator;

      this.LogFormat(FatalPrefix + separator + CallSiteFilename + separator + format, args);
    }

    /// <summary>
    /// Builds the entry text only; a null message becomes an empty string.
    /// </summary>
    private void Log(object message)
    {
      // The null-conditional call and the ?? fallback together cover both a null message and a
      // message whose ToString returns null.
      var log = message?.ToString() ?? string.Empty;
    }

    private void Log(object message, Exception ex)
    {
      var log = message?.ToString() ?? string.Empty;

      // With a null exception the text is the same as for the one-argument Log.
      if (ex != null)
      {
        // The exception text goes on a new line after the message.
        log += Environment.NewLine + " exception: " + ex.ToString();
      }
    }

    /// <summary>
    /// Receives the fully prefixed format string and the caller's args array unchanged.
    /// </summary>
    private void LogFormat(string format, params object[] args)
    {
    }
  }
}
