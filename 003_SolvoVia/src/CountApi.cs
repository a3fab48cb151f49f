/*
 * Answers count queries against the COUNT index file of a document type and indexed type in the
 * default database, where each record holds a numeric total for its key. Search streams the
 * matching key and total pairs. Count adds those totals up and memoizes the sum through a static
 * Cache keyed by the type names and the joined prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia
{
    public partial class TextDb
    {
        public static class CountApi
        {
            public static IEnumerable<KeyValuePair<string, long>> Search(Type documentType, Type indexedType, IEnumerable<string> prefixList, bool searchStartsWith = false)
            {
                var joinedPrefixList = JoinPrefixes(prefixList);
                using (var fileDb = TextDbFile.Acquire(documentType, indexedType, TextDbFile.FileType.COUNT))
                {
                    // Each record value is parsed with long.Parse, so a non-numeric value throws
                    // FormatException during enumeration.
                    foreach (var result in fileDb.instance.Search(joinedPrefixList, searchStartsWith))
                        yield return new KeyValuePair<string, long>(result.Key, long.Parse(result.Value));
                }
            }

            public static IEnumerable<KeyValuePair<string, long>> Search(Type documentType, Type indexedType, params IIndexable[] prefixList)
            {
                return Search(documentType, indexedType, JoinToIndexableString(prefixList).ToArray());
            }

            public static long Count(Type documentType, Type indexedType, IEnumerable<string> prefixList)
            {
                // Materialized once because the prefixes are used both in the cache key and in the
                // search.
                var prefix = prefixList.ToArray();
                // Example: types Order and Status with prefixes ["open","eu"] give the key
                // "Order_Status_open|eu"; the key has no database part because this class always
                // searches the default database.
                var queryCacheKey = (documentType.Name + "_" + indexedType.Name + "_" + JoinPrefixes(prefix));
                return countsCache.Get(queryCacheKey, () => Search(documentType, indexedType, prefix).Sum(r => r.Value));
            }

            public static long Count(Type documentType, Type indexedType, params IIndexable[] prefixList)
            {
                return Count(documentType, indexedType, JoinToIndexableString(prefixList));
            }

            private readonly static Cache<string, long> countsCache = new Cache<string, long>();
        }
    }
}
