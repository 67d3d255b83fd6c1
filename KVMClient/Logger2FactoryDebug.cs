/*
 * Returns a new Logger2Debug for each requested file path.
 */
namespace KVMClient
{
  public sealed class Logger2FactoryDebug : ILogger2Factory
  {
    public ILogger2 GetLogger2(string declaringFilePath)
    {
      return new Logger2Debug(declaringFilePath);
    }
  }
}
