using System;
using System.Collections.Generic;

namespace FrameworkHelper
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// Two dictionaries are equal when both are null, or both hold the same keys with equal
        /// values. Values are compared with valueComparer, else valueEqualityComparer, else
        /// Equals.
        /// </summary>
        public static bool CompareDictionaries<TKey, TValue>(IDictionary<TKey, TValue> first, IDictionary<TKey, TValue> second,
            IEqualityComparer<TValue> valueEqualityComparer = null, Func<TValue, TValue, bool> valueComparer = null)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null || first.Count != second.Count)
                return false;

            var comparer = valueEqualityComparer ?? EqualityComparer<TValue>.Default;
            foreach (var pair in first)
            {
                if (!second.TryGetValue(pair.Key, out var otherValue))
                    return false;
                if (valueComparer != null
                    ? !valueComparer(pair.Value, otherValue)
                    : !comparer.Equals(pair.Value, otherValue))
                    return false;
            }
            return true;
        }
    }
}
