using Solnerel.Types;
using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
    internal static class HashSetExtensions
    {
        /// <summary>
        /// Returns a new set. Items are cloned when T is or implements IDeepCloneable; for any other
        /// T the new set holds the same item references.
        /// </summary>
        public static HashSet<T> DeepClone<T>(this HashSet<T> hashSet)
        {
            if (typeof(IDeepCloneable).IsAssignableFrom(typeof(T)))
            {
                var hashSetClone = new HashSet<T>();

                foreach (var obj in hashSet)
                {
                    var deepCloneObj = (IDeepCloneable)obj;

                    // A null item stays null in the copy.
                    hashSetClone.Add((T)deepCloneObj?.DeepClone());
                }

                return hashSetClone;
            }
            else
            {
                // Copies only the references, so the items are shared with the source set.
                return new HashSet<T>(hashSet);
            }
        }
    }
}
