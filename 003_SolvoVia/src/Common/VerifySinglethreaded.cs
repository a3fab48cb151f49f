/*
 * Runs a callback while counting how many threads are inside it, failing a debug check if any
 * other entry overlaps. Off mobile, the first overlap an instance sees logs the counts and waits
 * up to 60 seconds for the count to change, so the other thread reaches its own check.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SolvoVia.Common
{
	public class VerifySinglethreaded
	{
		private int failedOnce = 0;
		private int isLocked = 0;

		public void Verify(Action criticalSection)
		{
			var lockedValue = Interlocked.Increment(ref isLocked);
			try
			{
				AlpDebug.Verify(lockedValue == 1, "Singlethreaded check failed");
				criticalSection();
			}
			finally
			{
				AlpDebug.Verify(isLocked == 1, "Singlethreaded check failed");
				// CompareExchange lets only one overlap per instance do the logging and waiting.
				if (lockedValue > 1 && Interlocked.CompareExchange(ref failedOnce, 1, 0) == 0 && !Platform.isMobile)
				{
					var sw = Stopwatch.StartNew();
					Logger.Info("SingleThreaded restriction failed! There were {0} concurrent accessses, {1} at the moment. Waiting for the other thread to also detect the problem", lockedValue, isLocked);
					while (isLocked == lockedValue && sw.ElapsedMilliseconds < 60000)
						Task.Delay(100).Wait();
					Logger.Info("Done waiting, there are {0} concurrent accesses now", isLocked);
				}
				Interlocked.Decrement(ref isLocked);
			}
		}
	}
}
