/*
 * Adds a ForEach extension that runs an action on each item of any sequence, in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
