/*
 * Adapts an ILogger to the ILogger2 interface by forwarding each call to the logger given to the
 * constructor. Message and exception calls pass the caller's member name along. The line number
 * each ILogger2 method receives is dropped, because the forwarded calls take only the call site.
 * Format calls pass through unchanged, and Separator comes from LoggerManager, as in Logger2Base.
 */
namespace KVMClient
{
  using System;
  using System.Runtime.CompilerServices;

  internal class LoggerFallback : ILogger2
  {
    /// <summary>
    /// Set once in the constructor and never replaced. It is not checked for null, so a null logger
    /// fails on the first logging call.
    /// </summary>
    private readonly ILogger logger;

    public LoggerFallback(ILogger logger)
    {
      this.logger = logger;
    }
    
    /// <inheritdoc />
    public string Separator => LoggerManager.Separator;

    /// <inheritdoc />
    public string GetCallSite([CallerMemberName] string callSite = "")
    {
      // Returns the caller's member name, which the compiler supplies when the argument is
      // omitted.
      return callSite;
    }

    /// <inheritdoc />
    public int GetCallLineNumber([CallerLineNumber] int lineNumber = 0)
    {
      // Returns the caller's line number, which the compiler supplies.
      return lineNumber;
    }

    /// <inheritdoc />
    public void Trace(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      // callSite is forwarded as the second argument, and lineNumber is not used.
      this.logger.Trace(message, callSite);
    }

    /// <inheritdoc />
    public void Trace(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      // The exception goes between the message and the call site in the wrapped call.
      this.logger.Trace(message, ex, callSite);
    }

    /// <inheritdoc />
    public void TraceFormat(string format, params object[] args)
    {
      // Leaves the formatting to the wrapped logger.
      this.logger.TraceFormat(format, args);
    }

    /// <inheritdoc />
    public void Debug(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Debug(message, callSite);
    }

    /// <inheritdoc />
    public void Debug(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Debug(message, ex, callSite);
    }

    /// <inheritdoc />
    public void DebugFormat(string format, params object[] args)
    {
      this.logger.DebugFormat(format, args);
    }

    /// <inheritdoc />
    public void Info(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Info(message, callSite);
    }

    /// <inheritdoc />
    public void Info(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Info(message, ex, callSite);
    }

    /// <inheritdoc />
    public void InfoFormat(string format, params object[] args)
    {
      this.logger.InfoFormat(format, args);
    }

    /// <inheritdoc />
    public void Warn(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Warn(message, callSite);
    }

    /// <inheritdoc />
    public void Warn(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Warn(message, ex, callSite);
    }

    /// <inheritdoc />
    public void WarnFormat(string format, params object[] args)
    {
      this.logger.WarnFormat(format, args);
    }

    /// <inheritdoc />
    public void Error(object message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Error(message, callSite);
    }

    /// <inheritdoc />    
    public void Error(object message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Error(message, ex, callSite);
    }

    /// <inheritdoc />
    public void ErrorFormat(string format, params object[] args)
    {
      this.logger.ErrorFormat(format, args);
    }

    /// <inheritdoc />
    public void Fatal(string message, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      // Fatal accepts only string messages, while the other levels take object messages.
      this.logger.Fatal(message, callSite);
    }

    /// <inheritdoc />
    public void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "", [CallerLineNumber] int lineNumber = 0)
    {
      this.logger.Fatal(message, ex, callSite);
    }

    /// <inheritdoc />
    public void FatalFormat(string format, params object[] args)
    {
      this.logger.FatalFormat(format, args);
    }
  }
}
