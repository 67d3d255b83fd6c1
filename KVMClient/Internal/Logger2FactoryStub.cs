
namespace KVMClient.Internal
{
    /// <summary>
    /// Stubbed Logger2Factory that returns Logger2Stubs
    /// </summary>
    internal sealed class Logger2FactoryStub : ILogger2Factory
    {
        /// <inheritdoc />
        public ILogger2 GetLogger2(string declaringFilePath)
        {
            // Each call returns a new stub carrying the given path; no instance is cached or
            // shared.
            return new Logger2Stub(declaringFilePath);
        }
    }
}
