/*
 * Computes a reference value once on first request and gives every caller the result of the same
 * task. GetAsyncImpl starts the computation under a lock with a double check, so concurrent
 * callers share one task, and a faulted task is replaced on the next call so a failure is retried.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace SolvoVia.Common {
   public class AsyncLazyBase<TValue> where TValue : class {
      private readonly object syncRoot = new object();
      private volatile Task<TValue> taskCache;
      private volatile TValue computed;

      protected async Task<TValue> GetAsyncImpl(Func<Task<TValue>> compute) {
         if (computed == null) {
            if (taskCache == null || taskCache.IsFaulted) {
               lock (syncRoot) {
                  if (taskCache == null || taskCache.IsFaulted) {
                     taskCache = compute();
                  }
               }
            }
         }

         // Once computed is set, later calls skip the creation checks and await the already
         // finished cached task.
         return computed = await taskCache;
      }
   }

   public class AsyncLazy<TValue> : AsyncLazyBase<TValue> where TValue : class {
      private readonly Func<Task<TValue>> computationFunction;

      public AsyncLazy(Func<Task<TValue>> computationFunction) {
         this.computationFunction = computationFunction;
      }

      public Task<TValue> GetAsync() {
         return GetAsyncImpl(() => this.computationFunction());
      }
   }

   public class AsyncLazyT1<TParam, TValue> : AsyncLazyBase<TValue> where TValue : class {
      private readonly Func<TParam, Task<TValue>> computationFunction;

      public AsyncLazyT1(Func<TParam, Task<TValue>> computationFunction) {
         this.computationFunction = computationFunction;
      }

      /// <summary>
      /// param is used only for the computation that fills the cache; later calls with other values
      /// get the cached result.
      /// </summary>
      public Task<TValue> GetAsync(TParam param) {
         return GetAsyncImpl(() => this.computationFunction(param));
      }
   }
}
