/*
 * Closed range of comparable values: InRange accepts both ends, so Interval(1, 5) contains 1 and
 * 5. The parameterless constructor leaves start and end at default.
 */
using System;
using JetBrains.Annotations;

namespace SolvoVia.Common {
    public class Interval<T> where T : IComparable<T> {
        public readonly T start;

        public readonly T end;

        [UsedImplicitly]
        public Interval() {
        }

        public Interval(T start, T end) {
            this.start = start;
            this.end = end;
        }

        public bool InRange(T value) {
            return value.CompareTo(this.start) >= 0 && value.CompareTo(this.end) <= 0;
        }
    }
}
