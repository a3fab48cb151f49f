/*
 * Array-backed list meant for readers running alongside Add. Add stores the item before raising
 * length with Interlocked, so Count covers only written slots, and each enumerator fixes Count
 * when created, so it misses later additions. Add itself takes no lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading;

namespace SolvoVia.Common
{
	internal class SynchronizedList<TValue> : IReadOnlyList<TValue>
	{
		private class SynchronizedListEnumerator : IEnumerator<TValue>
		{
			private IEnumerator<TValue> impl;

			public SynchronizedListEnumerator(SynchronizedList<TValue> source)
			{
				impl = source.impl.Take(source.Count).GetEnumerator();
			}

			public bool MoveNext() { return impl.MoveNext(); }

			public void Reset() { impl.Reset(); }

			public TValue Current
			{
				get { return impl.Current; }
			}

			object IEnumerator.Current
			{
				get { return impl.Current; }
			}

			public void Dispose() { }
		}

		public SynchronizedList(IList<TValue> source = null)
		{
			impl = source?.ToArray() ?? new TValue[0];
			length = impl.Length;
		}

		public IEnumerator<TValue> GetEnumerator()
		{
			return new SynchronizedListEnumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private TValue[] impl;
		private int length;

		public void Add(TValue item)
		{
			if (length == impl.Length)
			{
				// Capacity grows to 1.2 times plus 10: 0 becomes 10, 10 becomes 22, 22 becomes 36.
				var more = new TValue[(int)(impl.Length*1.2) + 10];
				Array.Copy(impl, more, length);
				impl = more;
			}
			impl[length] = item;
			Interlocked.Increment(ref length);
		}

		public int Count
		{
			get { return length; }
		}

		public TValue this[int index]
		{
			get { return impl[index]; }
			set { impl[index] = value; }
		}
	}
}
