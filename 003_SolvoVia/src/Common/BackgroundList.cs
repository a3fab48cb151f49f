using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace SolvoVia.Common {
   /// <summary>
   /// The first item is read synchronously and the rest on a background task. impl is then replaced
   /// by the output of finalConverter, so Count grows while loading. A failed load throws its error
   /// from Count and GetEnumerator.
   /// </summary>
   class BackgroundList<TValue> : IReadOnlyCollection<TValue> {
      IReadOnlyCollection<TValue> impl;
      readonly IEnumerator<TValue> enumerator;
      readonly Task loadingTask;

      public BackgroundList(IEnumerable<TValue> source, Func<IReadOnlyCollection<TValue>, IReadOnlyCollection<TValue>> finalConverter) {
         enumerator = source.GetEnumerator();
         // For an empty source impl is an empty array and no task starts.
         if (enumerator.MoveNext()) {
            var temp = new SynchronizedList<TValue>();
            impl = temp;
            temp.Add(enumerator.Current);
            loadingTask = Task.Run(() => {
               while (enumerator.MoveNext()) {
                  temp.Add(enumerator.Current);
               }
               impl = finalConverter.Invoke(impl);
            });
         } else {
            impl = new TValue[0];
         }
      }

      public IEnumerator<TValue> GetEnumerator() {
         if (loadingTask != null && loadingTask.IsFaulted) loadingTask.GetAwaiter().GetResult();
         return impl.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return GetEnumerator();
      }

      public int Count {
         get {
            if (loadingTask != null && loadingTask.IsFaulted) loadingTask.GetAwaiter().GetResult();
            return impl.Count;
         }
      }
   }
}
