/*
 * Wraps an ISet<T> and offers counting, enumeration, membership, set comparisons and copying, with
 * no method that adds items. Every call is forwarded to the wrapped set. It is a view rather than
 * a copy, so changes made through the original set reference show up in Count, Contains and
 * enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utilities.Internal.Shared
{
   internal class ReadOnlySet<T> : IReadOnlyCollection<T>
   {
      private readonly ISet<T> set;

      public ReadOnlySet(ISet<T> set)
      {
         // The set is stored as given, with no null check.
         this.set = set;
      }

      public bool IsReadOnly => true;
      public int Count => set.Count;

      public IEnumerator<T> GetEnumerator()
      {
         return set.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return ((IEnumerable)set).GetEnumerator();
      }

      public bool IsSubsetOf(IEnumerable<T> other)
      {
         return set.IsSubsetOf(other);
      }

      public bool IsSupersetOf(IEnumerable<T> other)
      {
         return set.IsSupersetOf(other);
      }

      public bool IsProperSupersetOf(IEnumerable<T> other)
      {
         return set.IsProperSupersetOf(other);
      }

      public bool IsProperSubsetOf(IEnumerable<T> other)
      {
         return set.IsProperSubsetOf(other);
      }

      public bool Overlaps(IEnumerable<T> other)
      {
         return set.Overlaps(other);
      }

      public bool SetEquals(IEnumerable<T> other)
      {
         return set.SetEquals(other);
      }

      public bool Contains(T item)
      {
         return set.Contains(item);
      }

      public void CopyTo(T[] array, int arrayIndex)
      {
         set.CopyTo(array, arrayIndex);
      }

      /// <summary>
      /// Always throws NotSupportedException, so the set cannot be changed through this wrapper.
      /// </summary>
      public bool Remove(T item)
      {
         throw new NotSupportedException("this class is a read only set.");
      }
   }
}
