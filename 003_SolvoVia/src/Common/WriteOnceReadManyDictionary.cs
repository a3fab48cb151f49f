/*
 * Caches lazily. Lookups read the current dictionary without locking, and each add copies it under
 * a lock, inserts the entry and swaps the reference, so a published dictionary is never changed.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace SolvoVia.Common
{
	public class WriteOnceReadManyDictionary<TKey, TValue>
	{
		Dictionary<TKey, TValue> impl = new Dictionary<TKey, TValue>();
		[DebuggerHidden]
		public TValue GetOrAdd(TKey key, System.Func<TValue> valueFactory)
		{
			TValue res;
			if (impl.TryGetValue(key, out res))
			{
				return res;
			}

			lock (this)
			{
				// Rechecking under the lock means racing callers make valueFactory run at most
				// once per key.
				if (impl.TryGetValue(key, out res))
				{
					return res;
				}
				res = valueFactory();
				var newImpl = new Dictionary<TKey, TValue>(impl);
				newImpl.Add(key, res);
				impl = newImpl;
				return res;
			}
		}

		public int Count => impl.Count;
	}
}
