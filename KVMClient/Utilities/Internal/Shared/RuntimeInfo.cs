/*
 * Detects the Mono runtime by whether the type Mono.Runtime can be resolved.
 */
using System;

namespace Utilities.Internal.Shared
{
   internal static class RuntimeInfo
   {
      public static bool IsRunningOnMono()
      {
         return Type.GetType("Mono.Runtime") != null;
      }
   }
}
