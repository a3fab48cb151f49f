/*
 * Reads documents and document ids from the per-type text files. SearchExt and Search look up keys
 * in the INDEXED_PROPERTY file, whose values are tab-joined id lists. GetDocument fetches one JSON
 * document by id from the DOCUMENT file and memoizes it per database, type and id, while ReadAll
 * streams every document. IntersectSortedDocuments merges several sorted id streams into their
 * common ids, which is how AndQuery combines lookups. The file methods are iterators, so the
 * pooled file stays acquired until enumeration ends or the enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;

namespace SolvoVia
{
    public partial class TextDb
    {
        public static class DocumentApi
        {
            private readonly static Cache<Tuple<DatabaseName, Type, string>, object> documentsCache = new Cache<Tuple<DatabaseName, Type, string>, object>();

            public static IEnumerable<Tuple<string, string[]>> SearchExt(DatabaseName databaseName, Type documentType, Type indexedType, IEnumerable<string> prefixList, bool searchStartsWith = false)
            {
                var joinedPrefixList = JoinPrefixes(prefixList);

                // Each value is split on tab, so one key maps to many document ids.
                using (var fileDb = TextDbFile.Acquire(databaseName, documentType, indexedType, TextDbFile.FileType.INDEXED_PROPERTY))
                    foreach (var result in fileDb.instance.Search(joinedPrefixList, searchStartsWith))
                        yield return Tuple.Create(result.Key, result.Value.Split(TextDbRecord.VALUE_SEPARATOR));
            }

            public static IEnumerable<string> Search(DatabaseName databaseName, Type documentType, Type indexedType, IEnumerable<string> prefixList, bool searchStartsWith = false)
            {
                // The id lists of all matching keys are concatenated key by key in file order, not
                // merged into one sorted sequence.
                return SearchExt(databaseName, documentType, indexedType, prefixList, searchStartsWith).SelectMany(l => l.Item2);
            }

            public static IEnumerable<string> Search(Type documentType, Type indexedType, IEnumerable<string> prefixList)
            {
                return DocumentApi.Search(DatabaseName.Default(), documentType, indexedType, prefixList);
            }

            public static TDocument GetDocument<TDocument>(string documentId)
            {
                return GetDocument<TDocument>(DatabaseName.Default(), documentId);
            }

            public static TDocument GetDocument<TDocument>(DatabaseName databaseName, string documentId, bool ensureDocumentExist = true)
            {
                return (TDocument) documentsCache.Get(Tuple.Create(databaseName, typeof(TDocument), documentId), () =>
                {
                    using (var instance = TextDbFile.Acquire(databaseName, typeof(TDocument), null, TextDbFile.FileType.DOCUMENT))
                    {
                        // The document file is searched by exact id, and the first matching line's
                        // value is deserialized as JSON; with no match FirstOrDefault gives the
                        // default value.
                        var result = instance.instance.Search(documentId).Select(r => Json.Deserialize<TDocument>(r.Value)).FirstOrDefault();
                        if (result != null)
                            return result;
                        // A miss fails the verification when ensureDocumentExist is true, except
                        // for database paths that begin with the literal shown; the lambda then
                        // returns null.
                        if (!databaseName.path.StartsWith("American"))
                            AlpDebug.Verify(!ensureDocumentExist, "Cannot find document " + typeof(TDocument).Name + " by id " + documentId);
                        return null;
                    }
                });
            }

            public static IEnumerable<Tuple<string, object>> ReadAll(DatabaseName databaseName, Type documentType)
            {
                using (var fileDb = TextDbFile.Acquire(databaseName, documentType, null, TextDbFile.FileType.DOCUMENT))
                    foreach (var result in fileDb.instance.Search(""))
                        yield return Tuple.Create(result.Key, Json.Deserialize(result.Value, documentType));
            }

            public static IEnumerable<Tuple<string, TDocument>> ReadAll<TDocument>(DatabaseName databaseName)
            {
                return ReadAll(databaseName, typeof(TDocument)).Select(v => Tuple.Create(v.Item1, (TDocument) v.Item2));
            }

            public static IEnumerable<TDocument> ReadAll<TDocument>()
            {
                return ReadAll<TDocument>(DatabaseName.Default()).Select(n => n.Item2);
            }

            /// <summary>
            /// Every input must be sorted ascending in the order MinBy compares. Each step advances
            /// the input holding the smallest current id until all inputs agree, then emits that id
            /// and advances them all. Example: [1,3,5] and [3,5,7] emit 3 and then 5, and the loop
            /// stops when the first input runs out after 5.
            /// </summary>
            public static IEnumerable<string> IntersectSortedDocuments(IEnumerable<IEnumerable<string>> documents)
            {
                List<IEnumerator<string>> enumerators = documents.Select(d => d.GetEnumerator()).ToList();
                try
                {
                    // If any input is empty, there is no common id.
                    if (!enumerators.All(e => e.MoveNext()))
                        yield break;

                    string last = null;
                    while (true)
                    {
                        IEnumerator<string> smallestEnumerator = enumerators.MinBy(e => e.Current);
                        if (!enumerators.All(e => e.Current.Equals(smallestEnumerator.Current)))
                        {
                            if (smallestEnumerator.MoveNext())
                                continue;
                            else
                                break;
                        }

                        // Suppresses an id repeated within the inputs, so each common id is
                        // emitted once.
                        if (smallestEnumerator.Current != last) 
                            yield return smallestEnumerator.Current;
                        last = smallestEnumerator.Current;

                        if (!enumerators.All(e => e.MoveNext()))
                            break;
                    }
                }
                finally
                {
                    // Disposes every enumerator even when the caller stops early, which runs the
                    // cleanup of iterator inputs such as the file acquisition in SearchExt.
                    enumerators.DisposeAll();
                }
            }
        }
    }
}
