/*
 * Returns a new Logger2Net for each requested file path.
 */
namespace KVMClient
{
  public sealed class Logger2FactoryNet : ILogger2Factory
  {
    public ILogger2 GetLogger2(string declaringFilePath)
    {
      return new Logger2Net(declaringFilePath);
    }
  }
}
