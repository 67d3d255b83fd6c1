/*
 * Copies a hash set, deep-cloning each element when T implements IDeepCloneable and otherwise
 * putting the same elements into a new set. Both branches use the default comparer.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Utilities.Internal.Shared
{
    internal static class HashSetExtensions
    {
        public static HashSet<T> DeepClone<T>(this HashSet<T> hashSet)
        {
            if (typeof(IDeepCloneable).IsAssignableFrom(typeof(T)))
            {
                var set = new HashSet<T>();
                foreach (var value in hashSet)
                {
                    // A null element stays null in the copy.
                    set.Add((T)((value as IDeepCloneable)?.DeepClone()));
                }

                return set;
            }

            return new HashSet<T>(hashSet);
        }
    }
}
