/*
 * Limits how many async operations run at once and logs a warning when a caller waited more than
 * five seconds for a slot.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoVia.Common
{
	public class LoggingSemaphore
	{
		private readonly string name;
		private readonly SemaphoreSlim impl;
		private readonly int maximumCount;

		private readonly AtomicLong queueSize = new AtomicLong(0);

		public LoggingSemaphore(string name_, int maximumCount)
		{
			this.maximumCount = maximumCount;
			this.impl = new SemaphoreSlim(maximumCount);
			this.name = name_;
		}

		[DebuggerHidden]
		public async Task<TResult> Execute<TResult>(Func<Task<TResult>> func)
		{
			var startTime = Stopwatch.StartNew();
			// Counted before waiting and undone in finally, so queueSize covers waiting and
			// running callers, and a throwing func still frees its slot.
			queueSize.Increment();
			await impl.WaitAsync().ConfigureAwait(false);
			try
			{
				if (startTime.ElapsedMilliseconds > 5000)
				{
					Logger.Warn("Semaphore {0} waited for {1}ms, there are {2} other clients in the queue", name, startTime.ElapsedMilliseconds, queueSize);
				}
				return await func().ConfigureAwait(false);
			}
			finally
			{
				queueSize.Decrement();
				impl.Release();
			}
		}

		/// <summary>
		/// With maximumCount 4, two running and none waiting, this is 2 + 4 - 2 = 4.
		/// </summary>
		public long currentContention => queueSize.value + maximumCount - impl.CurrentCount;
	}
}
