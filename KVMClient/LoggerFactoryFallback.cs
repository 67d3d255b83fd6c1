/*
 * Adapts an ILoggerFactory to ILogger2Factory by trimming the directory from the path and wrapping
 * the logger it returns in LoggerFallback.
 */
namespace KVMClient
{
  internal class LoggerFactoryFallback : ILogger2Factory
  {
    private ILoggerFactory loggerFactory;

    public LoggerFactoryFallback(ILoggerFactory loggerFactory)
    {
      this.loggerFactory = loggerFactory;
    }

    public ILogger2 GetLogger2(string declaringFilePath)
    {
      string previousFileName = declaringFilePath;
      // Only a path with a backslash is trimmed, so C:\a\B.cs becomes B.cs. A null path or a bare
      // name goes to GetLogger as given.
      if (declaringFilePath?.Contains("\\") == true)
      {
        previousFileName = declaringFilePath.Substring(declaringFilePath.LastIndexOf('\\') + 1);
      }

      return new LoggerFallback(this.loggerFactory.GetLogger(previousFileName));
    }
  }
}
