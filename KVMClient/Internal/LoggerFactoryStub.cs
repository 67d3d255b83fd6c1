/*
 * Hands out a new LoggerStub for each request, named by the type's full name or by the given name.
 */
using System;

namespace KVMClient.Internal
{
    internal sealed class LoggerFactoryStub : ILoggerFactory
    {
        public ILogger GetLogger(Type declaringType)
        {
            return new LoggerStub(declaringType.FullName);
        }

        public ILogger GetLogger(string declaringTypeName)
        {
            return new LoggerStub(declaringTypeName);
        }
    }
}
