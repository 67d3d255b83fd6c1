using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
	/// <summary>
	/// General logging interface to be used by all modules
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Common message separator going into the log
		/// </summary>
		string Separator { get; }

		/// <summary>
		/// Gets the name of the call site.
		/// </summary>
		/// <param name="callSite">Name of the call site.</param>
		/// <returns></returns>
		string GetCallSite([CallerMemberName] string callSite = "");

		/// <summary>
		/// Output message to the Traces log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Trace(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Traces log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Trace(object message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Traces log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void TraceFormat(string format, params object[] args);

		/// <summary>
		/// Output a message to the Debug log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Debug(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Debug log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Debug(object message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Debug log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void DebugFormat(string format, params object[] args);

		/// <summary>
		/// Output a message to the Info log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Info(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Info log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Info(object message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Info log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void InfoFormat(string format, params object[] args);

		/// <summary>
		/// Output a message to the Warn log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Warn(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Warn log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Warn(object message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Warn log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void WarnFormat(string format, params object[] args);

		/// <summary>
		/// Output a message to the Error log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Error(object message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Error log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Error(object message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Error log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void ErrorFormat(string format, params object[] args);

		/// <summary>
		/// Output a message to the Fatal log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Fatal(string message, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output a message to the Fatal log
		/// </summary>
		/// <param name="message">Message to output, will be cast to a string, watch performance</param>
		/// <param name="ex"></param>
		/// <param name="callSite">Filled in by the compiler; the name of the member that is invoking the function</param>
		void Fatal(string message, Exception ex, [CallerMemberName] string callSite = "");

		/// <summary>
		/// Output formatted text to the Fatal log
		/// </summary>
		/// <param name="format">Format of the text to output</param>
		/// <param name="args">Arguments of the text to output</param>
		/// <remarks>Uses string.Format, so you need to make sure there are the same number of arguments and format slots</remarks>
		void FatalFormat(string format, params object[] args);
	}
}
