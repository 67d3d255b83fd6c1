namespace KVMClient
{
	/// <summary>
	/// Levels of logging detail to be used by all modules
	/// </summary>
	public enum LogLevel : int
	{
		/// <summary>
		/// No Logging
		/// </summary>
		None = 0,

		/// <summary>
		/// Log at the fatal level only
		/// </summary>
		Fatal = 1,

		/// <summary>
		/// Log at the error level and above
		/// </summary>
		Error = Fatal << 4,

		/// <summary>
		/// Log at the warning level and above
		/// </summary>
		Warning = Error << 4,

		/// <summary>
		/// Log at the info level and above
		/// </summary>
		Info = Warning << 4,

		/// <summary>
		/// Log at the debug level and above
		/// </summary>
		Debug = Info << 4,

		/// <summary>
		/// Log at the trace level and above
		/// </summary>
		Trace = Debug << 4,
	}
}
