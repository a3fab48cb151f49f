/*
 * Async mutual exclusion built on a WaitableValue<bool> flag that is true while free.
 */
using System;
using System.Threading.Tasks;

namespace SolvoVia.Common
{
	public class WaitableMutex
	{
		public async Task CriticalSection(Func<Task> criticalSection)
		{
			await CriticalSection(async () =>
			{
				await criticalSection().ConfigureAwait(false);
				return false;
			}).ConfigureAwait(false);
		}

		private readonly WaitableValue<bool> impl = new WaitableValue<bool>(true);

		public async Task<TResult> CriticalSection<TResult>(Func<Task<TResult>> criticalSection)
		{
			// The finally sets the flag back to true even when the section throws.
			await impl.Condition(v => v, v => false).ConfigureAwait(false);
			try
			{
				return await criticalSection().ConfigureAwait(false);
			}
			finally
			{
				impl.Update(v => true);
			}
		}
	}
}
