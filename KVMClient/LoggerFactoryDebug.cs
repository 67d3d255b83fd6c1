using System;

namespace KVMClient
{
    /// <summary>
    /// LoggerFactoryDebug. Fly me to the moon.
    /// </summary>
    public sealed class LoggerFactoryDebug : ILoggerFactory
    {
        /// <inheritdoc />
        public ILogger GetLogger(Type declaringType)
        {
            // Throws NullReferenceException when declaringType is null.
            return new LoggerDebug(declaringType.FullName);
        }

        /// <inheritdoc />
        public ILogger GetLogger(string declaringTypeName)
        {
            return new LoggerDebug(declaringTypeName);
        }
    }
}
