/*
 * Keeps items in a growable array where only the first length slots count as content, and the
 * backing array only ever grows. Add, Contains, IndexOf, enumeration and CopyTo work over that
 * prefix, while the indexer and GetSegment reach the backing array directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SolvoVia.Common {
   public class ArrayBuffer<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable {
      /// <summary>
      /// Backing array; slots past length can still hold old items, because Clear only resets the
      /// count.
      /// </summary>
      T[] impl;
      int length;
      public ArrayBuffer(int capacity = 0) {
         impl = new T[capacity];
      }

      public IEnumerator<T> GetEnumerator() {
         for (int i = 0; i < length; i++) {
            yield return impl[i];
         }
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return GetEnumerator();
      }

      void EnsureOneMoreItemCapacity() {
         if (this.Capacity == this.length) {
            // Grows by 20% plus 8 so that an empty buffer gets room: 0 becomes 8, 8 becomes 17,
            // and 17 becomes 28.
            Capacity = (int)(Capacity * 1.2) + 8;
         }
      }

      public void Add(T item) {
         EnsureOneMoreItemCapacity();
         impl[length] = item;
         length++;
      }

      public void Clear() {
         length = 0;
      }

      public bool Contains(T item) {
         foreach (var elem in this) {
            if (object.Equals(elem, item))
               return true;
         }
         return false;
      }

      public void CopyTo(T[] array, int arrayIndex) {
         Array.Copy(impl, 0, array, arrayIndex, length);
      }

      public bool Remove(T item) {
         var i = this.IndexOf(item);
         if (i == -1)
            return false;
         
         RemoveAt(i);

         return true;
      }

      public int Count {
         get { return length; }
      }

      public int Length { get { return length; } }

      public bool IsReadOnly {
         get { return false; }
      }

      public ArraySegment<T> GetSegment() {
         // The segment wraps the live array without copying, so later writes show through it, and
         // growth to a new array leaves it on the old one.
         return new ArraySegment<T>(impl, 0, this.Length);
      }

      public int Capacity {
         get {
            return impl.Length;
         }
         set {
            // Requests at or below the current size are ignored, so Capacity never shrinks.
            if (impl.Length >= value)
               return;

            var newImpl = new T[value];
            this.impl.CopyTo(newImpl, 0);
            this.impl = newImpl;
         }
      }

      public int IndexOf(T item) {
         for (int i = 0; i < length; i++) {
            if (object.Equals(item, impl[i]))
               return i;
         }
         return -1;
      }

      public void Insert(int index, T item) {
         EnsureOneMoreItemCapacity();
         Array.Copy(impl, index, impl, index + 1, length - index);
         length++;
         impl[index] = item;

         throw new NotImplementedException("This needs to be tested");
      }

      public void RemoveAt(int index) {
         Array.Copy(impl, index + 1, impl, index, length - index - 1);
         length--;
         throw new NotImplementedException("This needs to be tested");
      }

      public T this[int index] {
         get {
            // Only the array bounds are checked, not length, so an index in the spare capacity
            // reads a stale or default slot.
            return this.impl[index];
         }
         set {
            this.impl[index] = value;
         }
      }
   }
}
