/*
 * Declares an empty class with no fields or methods.
 */
using JetBrains.Annotations;

namespace SolvoVia.Common {
   public class AsyncLock {

   }
}
