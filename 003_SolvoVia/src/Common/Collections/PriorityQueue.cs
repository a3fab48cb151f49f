/*
 * The storage behind BlockingQueue, implementing IProducerConsumerCollection so BlockingCollection
 * can drive it. It keeps one ConcurrentQueue per priority level, indexed by the pair's key.
 * TryTake scans from level 0 upward, so lower numbers come out first and order within a level is
 * first-in first-out. An Interlocked counter tracks the total count across levels for Count and
 * ToArray.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;

namespace SolvoVia.Common.Collections
{
	public partial class PriorityQueue
	{
		private class SimplePriorityQueue<TPriority, TValue> : IProducerConsumerCollection<KeyValuePair<int, TValue>>
		{
			private ConcurrentQueue<KeyValuePair<int, TValue>>[] _queues;
			private int priorityCount = 0;
			private int m_count = 0;

			public SimplePriorityQueue(int priCount)
			{
				priorityCount = priCount;
				_queues = new ConcurrentQueue<KeyValuePair<int, TValue>>[priorityCount];
				for (int i = 0; i < priorityCount; i++)
				{
					_queues[i] = new ConcurrentQueue<KeyValuePair<int, TValue>>();
				}
			}

			public bool TryAdd(KeyValuePair<int, TValue> item)
			{
				// Assumes the key is already within 0 to priorityCount-1; an out-of-range key
				// throws IndexOutOfRangeException. BlockingQueue clamps priorities before they get
				// here.
				_queues[item.Key].Enqueue(item);
				Interlocked.Increment(ref m_count);
				return true;
			}

			public bool TryTake(out KeyValuePair<int, TValue> item)
			{
				// With items queued at levels 2 and 0, the level-0 item is returned first; the
				// lock is taken per level, not for the whole scan.
				for (int i = 0; i < priorityCount; i++)
				{
					lock (_queues)
					{
						if (_queues[i].TryDequeue(out item))
						{
							Interlocked.Decrement(ref m_count);
							return true;
						}
					}
				}

				// When every level is empty, the out value is a default pair, with key 0 and a
				// default value.
				item = new KeyValuePair<int, TValue>();
				return false;
			}

			public int Count
			{
				get { return m_count; }
			}

			void ICollection.CopyTo(Array array, int index)
			{
				// An array of another element type becomes null through the as cast, so the call
				// below throws ArgumentNullException.
				this.CopyTo(array as KeyValuePair<int, TValue>[], index);
			}

			public void CopyTo(KeyValuePair<int, TValue>[] destination, int destStartingIndex)
			{
				if (destination == null) throw new ArgumentNullException();
				if (destStartingIndex < 0) throw new ArgumentOutOfRangeException();

				var destLength = destination.Length;
				var data = ToArray();

				// Copying stops at the end of destination, so a short array gets only the leading
				// items and no exception is thrown.
				for (int j = 0; destStartingIndex + j < destination.Length && j < data.Length; j++)
					destination[destStartingIndex + j] = data[j];
			}

			public KeyValuePair<int, TValue>[] ToArray()
			{
				lock (_queues)
				{
					KeyValuePair<int, TValue>[] result = new KeyValuePair<int, TValue>[this.Count];
					int pos = 0;
					foreach (ConcurrentQueue<KeyValuePair<int, TValue>> queue in _queues)
					{
						if (queue.Count > 0)
						{
							queue.CopyTo(result, pos);
							// Levels are laid out one after another, so the result is in the same
							// priority order that TryTake uses.
							pos += queue.Count;
						}
					}
					return result;
				}
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			public IEnumerator<KeyValuePair<int, TValue>> GetEnumerator()
			{
				// Enumerates level by level in priority order without taking the lock; each
				// ConcurrentQueue enumerates a snapshot of itself.
				for (int i = 0; i < priorityCount; i++)
				{
					foreach (KeyValuePair<int, TValue> item in _queues[i])
						yield return item;
				}

				yield break;
			}

			public bool IsSynchronized
			{
				get { throw new NotSupportedException(); }
			}

			public object SyncRoot
			{
				get { throw new NotSupportedException(); }
			}
		}
	}
}
