using System;

namespace KVMClient
{
	/// <summary>
	/// Interface for the factory that spits out these loggers
	/// </summary>
	public interface ILoggerFactory
	{
		/// <summary>
		/// Logger output ILogger Interface
		/// </summary>
		/// <param name="declaringType">Gets/sets the log declaring type (usually the utilizing class).</param>
		/// <returns></returns>
		ILogger GetLogger(Type declaringType);

		/// <summary>
		/// Logger output ILogger Interface
		/// </summary>
		/// <param name="declaringTypeName">Gets/sets the log declaring type (usually the utilizing class) name.</param>
		ILogger GetLogger(string declaringTypeName);
	}
}
