/*
 * Returns every declared value of enum type T except the excluded ones. Both methods are
 * iterators, so nothing is read or filtered until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities.Internal.Shared
{
   internal static class EnumHelper
   {
      public static IEnumerable<T> GetValuesExcept<T>(T exceptValue) where T : Enum
      {
         var values = (T[])Enum.GetValues(typeof(T));

         foreach (var t in values)
         {
            if (!t.Equals(exceptValue))
               yield return t;
         }
      }

      public static IEnumerable<T> GetValuesExcept<T>(IEnumerable<T> exceptValues) where T : Enum
      {
         var values = (T[])Enum.GetValues(typeof(T));

         foreach (var t in values)
         {
            // Contains runs once per enum value, so exceptValues is searched again for each value.
            if (!exceptValues.Contains(t))
               yield return t;
         }
      }
   }
}
