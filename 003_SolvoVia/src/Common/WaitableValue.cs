/*
 * Holds a value guarded by its own monitor and lets callers await a condition on it. Condition
 * checks once immediately; otherwise it registers an Awaiter and makes sure one background task is
 * running. That task re-checks all pending awaiters each time Update or Condition pulses the
 * monitor, or when the nearest timeout runs out. A satisfied awaiter can apply its updater under
 * the same lock and resolves true; an expired one resolves false.
 */
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;

namespace SolvoVia.Common
{
	public class WaitableValue<TValue>
	{
		private TValue _value;
		private Task waitTask;

		private readonly List<Awaiter> awaiters = new List<Awaiter>();

		public WaitableValue(TValue initialValue = default(TValue))
		{
			this._value = initialValue;
		}

		public TValue value
		{
			get
			{
				lock(this) return this._value;
			}
		}

		/// <summary>
		/// Returns the previous value; PulseAll wakes the background loop so pending conditions are
		/// re-tested against the new value.
		/// </summary>
		public TValue Update(Func<TValue, TValue> updater)
		{
			lock(this)
			{
				var old = this._value;
				this._value = updater(this._value);
				Monitor.PulseAll(this);
				return old;
			}
		}

		public override string ToString ()
		{
			return value.ToString ();
		}

		public Task<bool> Condition(Func<TValue, bool> condition, TimeSpan timeout)
		{
			return Condition(condition, null, timeout);
		}

		public async Task<bool> Condition(Func<TValue, bool> condition, Func<TValue, TValue> updater = null)
		{
			// TimeSpan.MaxValue means no timeout: timeoutLeft then stays at MaxValue and the loop
			// waits without a limit.
			return await Condition(condition, updater, TimeSpan.MaxValue).ConfigureAwait(false);
		}

		public Task<bool> EqualTo(TValue valueToWaitFor, Func<TValue, TValue> updater = null)
		{
			// Calls Equals on the current value, so a null current value throws
			// NullReferenceException.
			return Condition(x => x.Equals(valueToWaitFor), updater);
		}

		public Task<bool> Condition(Func<TValue, bool> condition, Func<TValue, TValue> updater, TimeSpan timeout)
		{
			var awaiter = new Awaiter(this, condition, updater, timeout);
			lock(this)
			{
				// Runs under the lock; an updater calls Update, which re-enters the monitor
				// already held.
				if(awaiter.Complete ())
					return awaiter.task;
				awaiters.Add(awaiter);
				// Wakes a running loop so it recomputes the nearest timeout including this new
				// awaiter.
				Monitor.PulseAll(this);

				// running a task here is thread-safe because no 2 tasks change waitTask simultaneously
				// also no 2 tasks work over awaiters simultaneously
				// because waitTask cannot be assigned null outside of the task

				if(waitTask == null)
					waitTask = Task.Run(() =>
					{
						lock(this) 
						{
							while(awaiters.Any())
							{
								// Walking backwards keeps RemoveAt from shifting entries not yet
								// checked.
								for(int i = awaiters.Count - 1; i >= 0; i--)
									if(awaiters[i].Complete())
										awaiters.RemoveAt(i);
								
								if (awaiters.Any()) {
									var closestTimeout = awaiters.Min(aw => aw.timeoutLeft);

									// Monitor.Wait releases the lock while waiting, so Update and
									// Condition can proceed; an awaiter already 5 ms overdue is
									// given a zero wait.
									if(closestTimeout == TimeSpan.MaxValue)
										Monitor.Wait(this);	// wait without timeout
									else
										Monitor.Wait(this, closestTimeout < TimeSpan.Zero ? TimeSpan.Zero : closestTimeout);
								}
							}

							// Cleared under the lock, so the next Condition call that needs
							// waiting starts a new task.
							waitTask = null;
						}
					});
			}
			return awaiter.task;
		}

		class Awaiter
		{
			private readonly WaitableValue<TValue> parent;
			private readonly Func<TValue, bool> condition;
			private readonly TaskCompletionSource<bool> completion;
			private readonly Func<TValue, TValue> updater;
			private readonly TimeSpan timeout;
			private readonly Stopwatch elapsedTime;

			private readonly string stacktrace;

			public Task<bool> task
			{
				get{return completion.Task;}
			}

			public TimeSpan timeoutLeft
			{
				// With a 2 s timeout and 500 ms elapsed, this gives 1.5 s; once the timeout has
				// passed, the value is negative.
				get{return timeout == TimeSpan.MaxValue ? TimeSpan.MaxValue : timeout - elapsedTime.Elapsed;}
			}

			public Awaiter(WaitableValue<TValue> parent, Func<TValue, bool> condition, Func<TValue, TValue> updater, TimeSpan timeout)
			{
				if((Platform.isUnitTest || AlpDebug.IsDebuggerAttached) && !Platform.isMobile)
				{
					stacktrace = Platform.GetStackTrace();
				}

				this.parent = parent;
				this.condition = condition;
				this.completion = new TaskCompletionSource<bool>();
				this.updater = updater;
				this.timeout = timeout;
				this.elapsedTime = Stopwatch.StartNew();
			}

			void PostResult(bool result)
			{
				// Setting the result on another thread keeps continuations of the awaiting code
				// from running while this monitor is held.
				Task.Run(() => completion.SetResult(result));
			}

			public bool Complete()
			{
				if (condition(parent._value)) {
					if(updater != null) parent.Update(updater);
					PostResult(true);
					return true;
				}

				// The condition is tested first, so a value that matches just as the timeout
				// passes still resolves true.
				if(elapsedTime.Elapsed > timeout)
				{
					PostResult(false);
					return true;
				}

				return false;
			}
		}
	}
}
