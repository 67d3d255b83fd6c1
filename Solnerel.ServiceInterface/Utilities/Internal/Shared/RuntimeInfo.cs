/*
 * Detects Mono by checking whether the Mono.Runtime type can be loaded.
 */
using System;

namespace Utilities.Internal.Shared {
    internal static class RuntimeInfo {
        public static bool IsRunningOnMono () {
            return Type.GetType ("Mono.Runtime") != null;
        }
    }
}
