/*
 * Runs an async action, retrying at once after any exception, up to maxAttemptCount attempts in
 * total.
 */
using SolvoVia.Common;

namespace SolvoVia.Common
{
	public class Retry
	{
		public static async System.Threading.Tasks.Task<T> DoAsync<T>(System.Func<System.Threading.Tasks.Task<T>> action, int maxAttemptCount = 2)
		{
			var retry = 0;
			while (true)
			{
				try
				{
					return await action().ConfigureAwait(false);
				}
				catch (System.Exception)
				{
					// With the default of 2, the second failure is rethrown.
					if (++retry >= maxAttemptCount)
						throw;
				}
			}
		}

	}
}
