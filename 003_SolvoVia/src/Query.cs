/*
 * Builds document queries as immutable lists of id streams, one per indexed-property lookup. And
 * and Or return a new AndQuery or OrQuery with one more stream and leave the original query
 * unchanged. The ids are combined only when Fetch or Count runs: AndQuery intersects the sorted
 * streams, OrQuery unions them, and the base query uses its first stream. Fetch then loads each
 * document by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using SolvoVia.Common;
using JetBrains.Annotations;

namespace SolvoVia
{
    partial class TextDb
    {
        public class Query<TDocument> where TDocument : IQueryable
        {
            /// <summary>
            /// Each entry is one sorted id stream; entries from property lookups are lazy file
            /// searches that run only when enumerated.
            /// </summary>
            protected readonly IImmutableList<IEnumerable<string>> allDocuments;
            private readonly DatabaseName databaseName;

            protected Query()
            {
                this.allDocuments = ImmutableList<IEnumerable<string>>.Empty;
                this.databaseName = DatabaseName.Default();
            }

            public Query(IImmutableList<IEnumerable<string>> allDocuments, DatabaseName databaseName = null)
            {
                // The database is never null after construction, so And(query) and Or(query)
                // always take the database of the query passed in.
                this.databaseName = databaseName ?? DatabaseName.Default();
                this.allDocuments = allDocuments;
            }

            public static Query<TDocument> With(DatabaseName databaseName, IIndexable property)
            {
                return new Query<TDocument>(new List<IEnumerable<string>>
                    {
                        DocumentApi.Search(databaseName, typeof(TDocument), property.GetType(), property.ToIndexedString())
                    }.ToImmutableList(), databaseName
                ); 
            }

            public static Query<TDocument> With(IIndexable property)
            {
                return Query<TDocument>.With(DatabaseName.Default(), property);
            }

            /// <summary>
            /// Wraps another query's combined ids as a single stream, so that result can be nested
            /// inside a new query.
            /// </summary>
            public static Query<TDocument> With(Query<TDocument> query)
            {
                return new Query<TDocument>(new List<IEnumerable<string>>
                    {
                        query.FetchIds()
                    }.ToImmutableList(), query.databaseName
                ); 
            }

            /// <summary>
            /// A null property adds no stream and only turns the query into an AndQuery.
            /// </summary>
            public AndQuery<TDocument> And([CanBeNull] IIndexable property)
            {
                if (property == null)
                    return new AndQuery<TDocument>(allDocuments, databaseName);
                return new AndQuery<TDocument>(allDocuments.Add(DocumentApi.Search(databaseName, typeof(TDocument), property.GetType(), property.ToIndexedString())), databaseName);
            }

            /// <summary>
            /// Ids gathered by a prefix arrive key by key and are not sorted as a whole, but
            /// intersection and union need sorted input. All ids are collected eagerly into chunks,
            /// and a new list starts when the current one reaches 49,999,999 entries. Each chunk is
            /// then sorted, the chunks are merged, and Uniq removes adjacent duplicates.
            /// </summary>
            static IEnumerable<string> SortPrefixQuery(string[] parts, IEnumerable<string> query)
            {
                var limiter = Rarely.OnceIn10Seconds();
                var sortedChunks = new List<List<string>> {new List<string>(5000)};

                var joinedParts = string.Join(", ", parts);
                long counter = 0;
                foreach (var id in query)
                {
                    // Called for every id; the limiter governs how often the progress line is
                    // actually logged.
                    limiter.LogInfo("Collecting the list of documents for the prefix {0}: {1} docs collected", joinedParts, counter);
                    sortedChunks[sortedChunks.Count - 1].Add(id);
                    if (sortedChunks[sortedChunks.Count - 1].Count == 49999999)
                        sortedChunks.Add(new List<string>(50000000));

                    ++counter;
                }
                foreach (var sortedChunk in sortedChunks)
                    sortedChunk.Sort();

                return Utils.UnionSortedDocuments(sortedChunks).Uniq();
            }

            public AndQuery<TDocument> And<TProperty>(string[] parts)
            {
                // The prefix search matches whole key segments rather than using startsWith, and
                // it runs in full when this method is called.
                return new AndQuery<TDocument>(allDocuments.Add(SortPrefixQuery(parts, DocumentApi.Search(databaseName, typeof(TDocument), typeof(TProperty), parts))), databaseName);
            }

            public AndQuery<TDocument> And(Query<TDocument> query)
            {
                return new AndQuery<TDocument>(allDocuments.Add(query.FetchIds()), query.databaseName ?? databaseName);
            }

            public OrQuery<TDocument> Or(IIndexable property)
            {
                return new OrQuery<TDocument>(allDocuments.Add(DocumentApi.Search(databaseName, typeof(TDocument), property.GetType(), property.ToIndexedString())), databaseName);
            }

            public OrQuery<TDocument> Or(Query<TDocument> query)
            {
                return new OrQuery<TDocument>(allDocuments.Add(query.FetchIds()), query.databaseName ?? databaseName);
            }

            public static IEnumerable<TDocument> GetAll()
            {
                return DocumentApi.ReadAll<TDocument>();
            }

            public static IEnumerable<Tuple<string, TDocument>> GetAll(DatabaseName databaseName)
            {
                return DocumentApi.ReadAll<TDocument>(databaseName);
            }

            public IEnumerable<TDocument> Fetch()
            {
                // With no streams, every document is read through GetAll, which uses the default
                // database rather than this query's database.
                if (allDocuments.Count == 0)
                    return Query<TDocument>.GetAll();

                // Each id becomes a cached GetDocument call, which by default verifies that the
                // document exists.
                return FetchIds().Select(i => DocumentApi.GetDocument<TDocument>(databaseName, i));
            }

            /// <summary>
            /// Counts the ids that Fetch reads: the intersection for AndQuery, the union for OrQuery.
            /// </summary>
            public long Count()
            {
                return FetchIds().Count();
            }

            protected virtual IEnumerable<string> FetchIds()
            {
                // A base query built by With has exactly one stream, and that stream is its
                // result.
                return allDocuments.FirstOrDefault();
            }
        }

        public class AndQuery<TDocument> : Query<TDocument> where TDocument : IQueryable
        {
            public AndQuery()
            {
            }

            public AndQuery(IImmutableList<IEnumerable<string>> allDocuments, DatabaseName databaseName) : base(allDocuments, databaseName)
            {
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            Query<TDocument> Or(IIndexable property)
            {
                throw new NotSupportedException("");
            }

            protected override IEnumerable<string> FetchIds()
            {
                // Every stream must be sorted; an id is kept only if it appears in all of them.
                return DocumentApi.IntersectSortedDocuments(allDocuments);
            }
        }

        public class OrQuery<TDocument> : Query<TDocument> where TDocument : IQueryable
        {
            public OrQuery()
            {
            }

            public OrQuery(IImmutableList<IEnumerable<string>> allDocuments, DatabaseName databaseName) : base(allDocuments, databaseName)
            {
            }

            // ReSharper disable once UnusedMember.Local
            [UsedImplicitly]
            Query<TDocument> And(IIndexable property)
            {
                throw new NotSupportedException("");
            }

            protected override IEnumerable<string> FetchIds()
            {
                // Merges the sorted streams and drops adjacent duplicates, so an id found by
                // several lookups appears once.
                return Utils.UnionSortedDocuments(allDocuments).Uniq();
            }
        }
    }
}
