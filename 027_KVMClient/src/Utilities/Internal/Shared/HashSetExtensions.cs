using System.Collections.Generic;
using IDeepCloneable = Solnerel.Types.IDeepCloneable;

namespace Utilities.Internal.Shared
{
    internal static class HashSetExtensions
    {
        public static HashSet<T> DeepClone<T>(this HashSet<T> hashSet)
        {
            // The cloning branch runs when T is IDeepCloneable or implements it. For any other T,
            // the method returns a shallow copy. A null item is
            // added as null.
            if (typeof(IDeepCloneable).IsAssignableFrom(typeof(T)))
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
