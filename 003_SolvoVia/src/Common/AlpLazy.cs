using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace SolvoVia.Common
{
    /// <summary>
    /// Per-instance memo: each value is computed on first use and kept under the name of the member
    /// that asked for it, until Reset.
    /// </summary>
    public class AlpLazy
    {
        private readonly ConcurrentDictionary<string, Lazy<object>> values = new ConcurrentDictionary<string, Lazy<object>>();

        public TValue Get<TValue>(Func<TValue> factory, [CallerMemberName] string key = "")
        {
            return (TValue) values.GetOrAdd(key, _ => new Lazy<object>(() => factory())).Value;
        }

        public void Reset()
        {
            values.Clear();
        }
    }
}
