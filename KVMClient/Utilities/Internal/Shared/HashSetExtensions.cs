/*
 * Copies a HashSet into a new set, deep-cloning each element when T implements IDeepCloneable and
 * otherwise copying only the references.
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
            var hashSetClone = new HashSet<T>();

            foreach (var element in hashSet)
            {
               var cloneable = (IDeepCloneable)element;
               // A null element is added as null, and a clone equal to one already added is
               // dropped by Add.
               hashSetClone.Add((T)cloneable?.DeepClone());
            }

            return hashSetClone;
         }

         return new HashSet<T>(hashSet);
      }
   }
}
