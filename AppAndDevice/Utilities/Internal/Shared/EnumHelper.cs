/*
 * Lazily lists the declared values of an enum type, leaving out one value or a set of values, in
 * the order Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.Internal.Shared
{
    internal static class EnumHelper
    {
        public static IEnumerable<T> GetValuesExcept<T>(T exceptValue)
            where T : Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            foreach (var value in values)
            {
                if (!value.Equals(exceptValue))
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// exceptValues is searched once for each enum value, so a lazy sequence is enumerated many
        /// times. Because the method is an iterator, a null set throws only once iteration starts.
        /// </summary>
        public static IEnumerable<T> GetValuesExcept<T>(IEnumerable<T> exceptValues)
            where T : Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            foreach (var value in values)
            {
                if (!exceptValues.Contains(value))
                {
                    yield return value;
                }
            }
        }
    }
}
