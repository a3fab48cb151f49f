/*
 * A blocking priority queue. It wraps SimplePriorityQueue in a BlockingCollection, so Take waits
 * until an item exists and returns items with lower priority numbers first. Each item is stored as
 * a pair whose key is its priority. Priorities are clamped into range before storage because the
 * inner queue uses the key as an array index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace SolvoVia.Common.Collections
{
	public partial class PriorityQueue
	{
		public class BlockingQueue<T>
		{
			private readonly int prioritiesCount;
			private readonly BlockingCollection<KeyValuePair<int, T>> blockingQueue;
			public readonly int BoundedCapacity;

			public BlockingQueue(int prioritiesCount, int boundedCapacity = -1)
			{
				if (prioritiesCount == 0) throw new ArgumentException();
				this.prioritiesCount = prioritiesCount;

				var simpleQueue = new SimplePriorityQueue<int, T>(prioritiesCount);

				BoundedCapacity = boundedCapacity;
				// Zero or a negative capacity means no bound, so Add never blocks; a positive
				// value makes Add wait while that many items are queued.
				blockingQueue = boundedCapacity <= 0 ? new BlockingCollection<KeyValuePair<int, T>>(simpleQueue) : new BlockingCollection<KeyValuePair<int, T>>(simpleQueue, boundedCapacity);
			}

			public int Count
			{
				get { return blockingQueue.Count; }
			}

			public T Take()
			{
				return blockingQueue.Take().Value;
			}

			/// <summary>
			/// Unlike Take, this hands back the whole pair, including the clamped priority.
			/// </summary>
			public bool TryTake(out KeyValuePair<int, T> item, TimeSpan timeout)
			{
				return blockingQueue.TryTake(out item, timeout);
			}

			public void Add(T item, int priority)
			{
				CorrectPriority(ref priority);
				blockingQueue.Add(new KeyValuePair<int, T>(priority, item));
			}

			public bool TryAdd(T item, int priority, TimeSpan timeout)
			{
				CorrectPriority(ref priority);
				return blockingQueue.TryAdd(new KeyValuePair<int, T>(priority, item), timeout);
			}

			public void Add(T item, int priority, CancellationToken cancellationToken)
			{
				CorrectPriority(ref priority);
				blockingQueue.Add(new KeyValuePair<int, T>(priority, item), cancellationToken);
			}

			private void CorrectPriority(ref int priority)
			{
				// With prioritiesCount 3, priority -2 becomes 0 and 7 becomes 2, so callers never
				// get an error for an out-of-range priority.
				if (priority < 0) priority = 0;
				if (priority >= prioritiesCount) priority = prioritiesCount - 1;
			}
		}
	}
}
