/*
 * Deep-copies a list element by element through each item's DeepCopy and returns a new List.
 */
using System.Collections.Generic;
using System.Linq;

using Mobile.Tools;

namespace Mobile.Extentions
{
    static class Extensions
    {
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : IDeepCopy<T>
        {
            return listToClone.Select(item => item.DeepCopy()).ToList();
        }
    }
}
