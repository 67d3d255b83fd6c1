using System.Collections.Generic;
using IDeepCloneable = Solnerel.Types.IDeepCloneable;

namespace Utilities.Internal.Shared
{
    internal static class HashSetExtensions
    {
        public static HashSet<T> DeepClone<T>(this HashSet<T> hashSet)
        {
            // The cloning branch runs only when T is exactly IDeepCloneable. For any other T,
            // including types that implement it, the method returns a shallow copy. A null item is
            // added as null.
            if (typeof(T) == typeof(IDeepCloneable))
            {
                var hashSetClone = new HashSet<T>();

                foreach (var item in hashSet)
                {
                    hashSetClone.Add((T)(item as IDeepCloneable)?.DeepClone());
                }

                return hashSetClone;
            }

            return new HashSet<T>(hashSet);
        }
    }
}
