/*
 * Runs the action on each item in enumeration order; an exception from the action stops the loop.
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
