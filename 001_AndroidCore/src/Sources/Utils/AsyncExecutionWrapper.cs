/*
 * Runs an action and then an optional callback on a thread-pool task, so callers can await both
 * together.
 */
using System;
using System.Threading.Tasks;

namespace Android.Core.Sources.Utils
{
    public static class AsyncExecutionWrapper
    {
        public static async Task Execute(Action action, Action callback = null)
        {
            await Task.Run(async () =>
            {
                action.Invoke();
                callback?.Invoke();
            });
        }
    }
}
