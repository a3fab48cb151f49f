/*
 * Rarely throttles calls to Logger.Info. Each message that passes restarts a stopwatch under a
 * lock, and messages that arrive before the interval has elapsed are dropped, not queued.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace SolvoVia.Common
{
    /// <summary>
    /// Lets a message through at most once per interval, for logging from tight loops.
    /// </summary>
    public class Rarely
    {
        private readonly long intervalMilliseconds;
        private readonly Stopwatch sinceLast = new Stopwatch();

        private Rarely(TimeSpan interval)
        {
            intervalMilliseconds = (long) interval.TotalMilliseconds;
        }

        public static Rarely OnceIn10Seconds()
        {
            return new Rarely(TimeSpan.FromSeconds(10));
        }

        [StringFormatMethod("format")]
        public void LogInfo(string format, params object[] args)
        {
            lock (sinceLast)
            {
                // The first call finds the stopwatch not yet started and passes; with 10 seconds,
                // a call 4000 ms after the last is dropped.
                if (sinceLast.IsRunning && sinceLast.ElapsedMilliseconds < intervalMilliseconds)
                    return;
                sinceLast.Restart();
            }
            // Logging runs after the lock is released, so only the check and restart are
            // serialized.
            Logger.Info(format, args);
        }
    }
}
