/*
 * Helpers for sequences that tolerate null: ForEach does nothing on null, IsNullOrEmpty counts
 * null as empty, and ToDelimitedString returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.Internal.Shared
{
    internal static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            if (enumerable == null)
            {
                return;
            }

            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }

        public static string ToDelimitedString<T>(this IEnumerable<T> enumerable, string delimiter = null)
        {
            // The default delimiter is ", " and null items print as "(null)", so {1, null} gives
            // "1, (null)".
            return enumerable == null ? null : string.Join(delimiter ?? ", ", enumerable.Select(e => e?.ToString() ?? "(null)"));
        }
    }
}
