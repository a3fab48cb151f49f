/*
 * Defers a value until first awaited or started, then runs the factory once on the thread pool and
 * hands the same task to every awaiter.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Mobile.Tools
{
    public sealed class AsyncLazy<T>
    {
        readonly Lazy<Task<T>> pv_instance;

        public AsyncLazy(Func<T> factory)
        {
            pv_instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            // Task.Run unwraps the factory's inner task, so awaiting yields T directly.
            pv_instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return pv_instance.Value.GetAwaiter();
        }

        public void Start()
        {
            var _ = pv_instance.Value;
        }
    }
}
