/*
 * Index range helpers: RangeSearch finds the inclusive index span of sorted list elements lying
 * between two values, Range is an inclusive span that compares equal to any span it overlaps, and
 * MultiSortedRange keeps Ranges sorted and non-overlapping by merging overlapping ones as they are
 * added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using SolvoVia.Common;

namespace MobileBackend.DictionaryApi
{
	class RangeSearch
	{
		public static Range BinarySearchByRange<TValue>(List<TValue> collection, TValue valueFrom, TValue valueTo) where TValue: IComparable<TValue>
		{
			// List.BinarySearch may land on any one of several equal elements, so the loops below
			// widen to the first valueFrom and the last valueTo.
			int iLeft = collection.BinarySearch(valueFrom);
			int iRight = collection.BinarySearch(valueTo);
			if (iLeft >= 0) while (iLeft > 0 && collection[iLeft-1].CompareTo(valueFrom) == 0) iLeft--;
			if (iRight >= 0) while (iRight < collection.Count-1 && collection[iRight+1].CompareTo(valueTo) == 0) iRight++;

			// Complements turn misses into the first element above valueFrom and the last below
			// valueTo: in [1,3,5], from 2 gives ~1 then 1, and to 4 gives ~2 then 1, so the result
			// is [1,1].
			if (iLeft < 0) iLeft = ~iLeft;
			if (iRight < 0) iRight= ~iRight - 1;

			var collectionRange = Range.FromCollection(collection);

			// Gives null for an empty list, when valueFrom exceeds every element (iLeft equals
			// Count), when valueTo is below all (iRight is -1), or when nothing lies between.
			if (collectionRange == null || !collectionRange.Contains(iLeft) || !collectionRange.Contains(iRight) || iLeft > iRight)
			{
				return null;
			}
			return new Range(iLeft, iRight);
		}
	}

	class MultiSortedRange
	{
		public IEnumerable<int> indicies {
			get {
				return ranges.SelectMany(r => r.indicies);
			}
		}
		List<Range> ranges = new List<Range>();

		public bool isEmpty {
			get {
				return ranges.Count == 0;
			}
		}

		public bool Contains (int index)
		{
			return ranges.Any(r => r.Contains(index));
		}

		/// <summary>
		/// Keeps ranges ordered by CompareTo; comp is zero for a range that intersects one already
		/// held, and the two are merged, with any later ones the merged range reaches.
		/// </summary>
		public void Add(Range range)
		{
			for (int i=0; i<ranges.Count; i++)
			{
				// A positive result means the held range lies wholly to the right, so the new one
				// goes before it.
				int comp = ranges[i].CompareTo(range);
				if (comp > 0)
				{
					ranges.Insert(i, range);
					return;
				}
				else if (comp == 0)
				{
					ranges[i] = ranges[i].MergeIntersectingRange(range);
					// The merged range can now reach following ranges; each one it overlaps is
					// folded in and removed, and i+1 is read again after each removal.
					for (var other = ranges.TryGetElementAt(i+1); other != null && other.CompareTo(ranges[i]) == 0; other = ranges.TryGetElementAt(i+1))
					{
						ranges[i] = ranges[i].MergeIntersectingRange(other);
						ranges.RemoveAt(i+1);
					}
					return;
				}
			}
			// Reached when the list is empty or every held range lies to the left of the new one.
			ranges.Add(range);
		}
	}

	class Range: IComparable<Range>
	{
		public readonly int left;
		public readonly int right;

		public Range(int left, int right)
		{
			// Both ends are inclusive, so left equal to right is a single index.
			AlpDebug.Verify(left <= right);
			this.left = left;
			this.right = right;
		}

		public IEnumerable<int> indicies
		{
			get {
				return System.Linq.Enumerable.Range(left, right-left+1);
			}
		}

		public bool Contains(int index)
		{
			return index >= left && index <= right;
		}

		public bool IntersectsWith(Range other)
		{
			// The last clause covers this range lying wholly inside other, which the first two
			// miss.
			return (other.left >= left && other.left <= right) || (other.right >= left && other.right <= right)
				|| (left >= other.left && left <= other.right);
		}

		public Range MergeIntersectingRange(Range other)
		{
			AlpDebug.Verify(IntersectsWith(other));
			return new Range(Math.Min(this.left, other.left), Math.Max(this.right, other.right));
		}

		/// <summary>
		/// Overlap counts as equal, so this is not a total order: [0,5] equals both [1,2] and
		/// [4,8], while those two differ.
		/// </summary>
		public int CompareTo(Range other)
		{
			if (IntersectsWith(other))
				return 0;

			// Ranges that don't intersect have different left ends, and sort by them.
			return left < other.left ? -1 : 1;
		}

		[CanBeNull]
		public static Range FromCollection(ICollection collection)
		{
			if (collection.Count == 0)
				return null;
			return new Range(0, collection.Count-1);
		}
	}
}
