/*
 * Deep-clones each element of a list of IDeepCloneable items into a new list. Null elements are
 * dropped, so the copy can be shorter than the source.
 */
using System.Collections.Generic;
using Solnerel.Types;

namespace Utilities.Internal.Shared
{
   internal static class ListExtensions
   {
      public static List<T> DeepClone<T>(this List<T> list) where T : IDeepCloneable
      {
         var listClone = new List<T>();

         foreach(var element in list)
         {
            if (element != null)
               listClone.Add((T)element.DeepClone());
         }

         return listClone;
      }
   }
}
