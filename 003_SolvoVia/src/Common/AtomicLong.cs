/*
 * Wraps a long so that reads, writes and arithmetic go through Interlocked operations and the
 * value can be shared between threads. It converts implicitly to and from long, and it compares
 * and hashes by its current value.
 */
using System;
using System.Threading;

namespace SolvoVia.Common {
   public class AtomicLong : IEquatable<AtomicLong>, IComparable<AtomicLong> {
      long _value;

      public AtomicLong(long value = 0) {
         _value = value;
      }

      public long value {
         get {
            return Interlocked.Read(ref _value);
         }
         set {
            Interlocked.Exchange(ref _value, value);
         }
      }

      /// <summary>
      /// Converting from long builds a new instance, so assigning a number to a variable replaces
      /// the object instead of updating the shared one.
      /// </summary>
      public static implicit operator AtomicLong(long v) {
         return new AtomicLong(v);
      }

      /// <summary>
      /// Increment, Decrement and Add return the value after the change.
      /// </summary>
      public long Increment() {
         return Interlocked.Increment(ref _value);
      }

      public long Decrement() {
         return Interlocked.Decrement(ref _value);
      }

      public long Add(long operand) {
         return Interlocked.Add(ref _value, operand);
      }

      /// <summary>
      /// Returns true only when the stored value equalled comparand and was replaced by value_.
      /// </summary>
      public bool CompareExhange(long value_, long comparand) {
         return Interlocked.CompareExchange(ref _value, value_, comparand) == comparand;
      }

      public static implicit operator long(AtomicLong al) {
         return al.value;
      }

      public override string ToString() {
         return this.value.ToString();
      }

      public int CompareTo(AtomicLong other) {
         return this.value.CompareTo(other.value);
      }

      public override bool Equals(object obj) {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         if (obj.GetType() != this.GetType()) return false;
         return Equals((AtomicLong)obj);
      }

      public bool Equals(AtomicLong other) {
         if (ReferenceEquals(other, null)) return false;
         if (ReferenceEquals(this, other)) return true;
         return this._value == other._value;
      }

      public override int GetHashCode() {
         return this._value.GetHashCode();
      }

      public static bool operator ==(AtomicLong left, AtomicLong right) {
         return Object.Equals(left, right);
      }

      public static bool operator !=(AtomicLong left, AtomicLong right) {
         return !Object.Equals(left, right);
      }

      /// <summary>
      /// Raises the value to maximumCandidate when it is smaller, retrying if another thread
      /// changes it between the read and the swap. From 5 with candidate 7 it stores 7; if a thread
      /// sets 6 first, the swap fails, 6 is reread and 7 is still stored; from 9 it returns false.
      /// </summary>
      public bool SetMaximum(long maximumCandidate) {
         while (true) {
            var current = this.value;
            if (current < maximumCandidate) {
               if (!this.CompareExhange(maximumCandidate, current)) {
                  continue;
               }
               return true;
            }
            return false;
         }
      }
   }
}
