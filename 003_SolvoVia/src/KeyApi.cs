/*
 * Looks up keys in the KEY file of a document type and indexed type and yields only the matching
 * keys, not their values. The overloads accept raw prefix strings or IIndexable values flattened
 * through JoinToIndexableString, or fall back to the default database. Either way, the prefixes
 * are joined with the key separator into one search key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoVia
{
    public partial class TextDb
    {
        public static class KeyApi
        {
            public static IEnumerable<string> Search(DatabaseName databaseName, Type documentType, Type indexedType, IEnumerable<string> prefixList, bool searchStartsWith = false)
            {
                var joinedPrefixList = JoinPrefixes(prefixList);
                using (var fileDb = TextDbFile.Acquire(databaseName, documentType, indexedType, TextDbFile.FileType.KEY))
                {
                    // The file stays acquired until enumeration finishes or the enumerator is
                    // disposed.
                    foreach (var result in fileDb.instance.Search(joinedPrefixList, searchStartsWith))
                        yield return result.Key;
                }
            }

            public static IEnumerable<string> Search(DatabaseName databaseName, Type documentType, Type indexedType, params IIndexable[] prefixList)
            {
                return Search(databaseName, documentType, indexedType, JoinToIndexableString(prefixList).ToArray());
            }

            public static IEnumerable<string> Search(Type documentType, Type indexedType, IEnumerable<string> prefixList)
            {
                return KeyApi.Search(DatabaseName.Default(), documentType, indexedType, prefixList);
            }
        }
    }
}
