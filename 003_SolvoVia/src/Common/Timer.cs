/*
 * Provides two periodic schedulers. Static Start chains Task.Delay continuations that run a
 * synchronous callback with no stopping mechanism. A Timer instance instead loops an async
 * callback until cancelled; it is itself a CancellationTokenSource, and disposing it cancels the
 * loop.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace SolvoVia.Common
{
	public class Timer : CancellationTokenSource
	{
		private Task task;

		public delegate Task Callback();

		static Task StartImpl(Action callback, int periodMilliseconds)
		{
			// The callback runs before the next delay, so the period counts from the end of each
			// call; an exception thrown here ends the chain.
			callback();

			return Task.Delay(periodMilliseconds).ContinueWith(ignored => 
				StartImpl(callback, periodMilliseconds)
			);
		}

		public static Task Start(Action callback, int periodMilliseconds, int? initialDelayMilliseconds = null)
		{
			if(initialDelayMilliseconds == null) 
				initialDelayMilliseconds = periodMilliseconds;

			// The returned task completes once the first callback has run, not when the chain
			// ends.
			return Task.Delay(initialDelayMilliseconds.Value).ContinueWith(ignored => 
				StartImpl(callback, periodMilliseconds)
			);
		}

		public Timer(Callback callback, int periodMilliseconds)
		{
			task = Run(callback, periodMilliseconds);
		}

		private async Task Run(Callback callback, int periodMilliseconds)
		{
			try
			{
				// The delay comes before each call, so the first callback fires one period after
				// construction; a cancellation during the delay ends the loop through the catch
				// below.
				while (!IsCancellationRequested)
				{
					await Task.Delay(periodMilliseconds, Token).ConfigureAwait(false);
					await callback().ConfigureAwait(false);
				}
			}
			catch (TaskCanceledException) {}
		}

		protected override void Dispose (bool disposing)
		{
			if(disposing)
			{
				Cancel();
			}
			base.Dispose(disposing);
		}
	}
}
