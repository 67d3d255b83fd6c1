/*
 * Looks up values in string-keyed dictionaries by using the simple name of a type argument as the
 * key. There is an object version that casts the value and an IController version that converts it
 * with as.
 */
using System.Collections.Generic;
using Solnerel.Device.Interfaces;
using JetBrains.Annotations;

namespace Solnerel.Device
{
    [UsedImplicitly]
    public static class ReadOnlyDictionaryExtensions
    {
        /// <summary>
        /// This is a direct cast, so a stored value of some other type throws InvalidCastException
        /// instead of returning null.
        /// </summary>
        public static T GetCastValueOfType<T>([NotNull] this IReadOnlyDictionary<string, object> dictionary) => (T)dictionary.GetValueOfType<T>();

        /// <summary>
        /// The as conversion returns null when the stored controller is not a T, which is why the
        /// result can be null.
        /// </summary>
        [CanBeNull]
        public static T GetCastValueOfType<T>([NotNull] this IReadOnlyDictionary<string, IController> dictionary) where T : class =>
            dictionary.GetValueOfType<T>() as T;

        [NotNull]
        public static object GetValueOfType<T>([NotNull] this IReadOnlyDictionary<string, object> dictionary)
        {
            // typeof(T).Name has no namespace, so two types with the same simple name share one
            // key; for List<int> the key is "List`1".
            if (!dictionary.TryGetValue(typeof(T).Name, out var value))
            {
                throw new KeyNotFoundException("The key 'T' is not found in the dictionary");
            }

            return value;
        }

        [NotNull]
        public static IController GetValueOfType<T>([NotNull] this IReadOnlyDictionary<string, IController> dictionary)
            where T : class
        {
            // A missing key throws KeyNotFoundException instead of returning null, so callers that
            // can't rely on the key must check for it first.
            if (!dictionary.TryGetValue(typeof(T).Name, out var value))
            {
                throw new KeyNotFoundException("The key 'T' is not found in the dictionary");
            }

            return value;
        }
    }
}
