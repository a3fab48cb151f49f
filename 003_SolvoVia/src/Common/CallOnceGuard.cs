/*
 * ShouldCall returns true only to the first caller after construction or Reset, because
 * Interlocked.Exchange sets CALLED and returns the prior state atomically.
 */
using System.Threading;

namespace SolvoVia.Common {
   public class CallOnceGuard {
      const int NOT_CALLED = 0;
      const int CALLED = 1;
      int state;

      public bool ShouldCall() {
         return Interlocked.Exchange(ref state, CALLED) == NOT_CALLED;
      }

      public void Reset() {
         Interlocked.Exchange(ref state, NOT_CALLED);
      }
   }
}
