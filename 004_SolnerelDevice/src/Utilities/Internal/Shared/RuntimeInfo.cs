using System;

namespace Utilities.Internal.Shared
{
  internal static class RuntimeInfo
  {
    /// <summary>
    /// Detected only by the presence of the Mono.Runtime type.
    /// </summary>
    public static bool IsRunningOnMono() => Type.GetType("Mono.Runtime") != (Type) null;
  }
}
