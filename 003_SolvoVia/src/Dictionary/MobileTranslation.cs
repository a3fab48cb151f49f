/*
 * Flattens dictionary senses into one record per translation and part of speech, defines the index
 * keys those records are stored under, and runs the searches that read them back. Create and the
 * indexed properties produce the translation|pos, sense|translation and English headword keys, and
 * the nested index classes parse returned keys back into records. ByTranslation sends one query to
 * each enabled dictionary, language, translation-service database and spelling variant;
 * DeduplicateSearchResults merges the sorted streams and SearchResultsComparer orders them. Search
 * stacks several ByTranslation passes under a suggestion limit, and SenseIdsByTranslation and
 * BySenseId move between translations and sense ids. The lazily filled essential-word set is the
 * only shared mutable state.
 */
namespace SolvoVia.Dictionary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Common;
    using JetBrains.Annotations;
    using Nlp;
    using static SolvoVia.TextDb;

    // Represents a flat view of a sense or a translation in the dictionary. This is to be contrasted with
    // the dictionary data structure, where a sense represents multiple translations and part-of-speeches, 
    // and hence multiple MobileTranslations.
    public class MobileTranslation : TextDb.IQueryable
    {
        /// <summary>
        /// The public constructor does not set this; records parsed from search keys take it from
        /// the language of the database searched, or English for EnglishToSense keys.
        /// </summary>
        [Transient]
        public readonly Dictionaries.Language language;
        public readonly Pos pos;
        public readonly TranslationString translation;
        /// <summary>
        /// textId, senseToTranslation and englishToSense all dereference this id, so they need it
        /// non-null. Records from EnglishToSense.Parse and the end-of-matches marker yielded by
        /// Search carry none.
        /// </summary>
        [Transient]
        internal readonly MobileSenseId senseId;

        /// <summary>
        /// Separates several values packed into one stored field; JoinSubfields and SplitSubfields
        /// round-trip a list only if no item itself contains this character.
        /// </summary>
        private const char SUBFIELD_SEPARATOR = '~';

        /// <summary>
        /// Filled once by GetAllEssentialWords and then returned to every caller.
        /// </summary>
        private static HashSet<string> _essentialWords;

        /// <summary>
        /// Leaves every field at its default. It is marked as used implicitly, so it is reached
        /// without a direct call from this code.
        /// </summary>
        [UsedImplicitly]
        private MobileTranslation()
        {
        }

        /// <summary>
        /// Expands each sense into one record per part of speech it lists, all with the same
        /// translation; two senses listing {noun, verb} and {noun} yield three records. The
        /// sequence is lazy, so senses is read only as the result is enumerated.
        /// </summary>
        public static IEnumerable<MobileTranslation> Create(
            TranslationString translation, IEnumerable<MobileSense> senses)
        {
            foreach (var sense in senses)
            {
                foreach (var pos in sense.pos)
                {
                    yield return new MobileTranslation(translation, pos, sense.id);
                }
            }
        }

        /// <summary>
        /// Leaves language at its default; the internal overload below sets it.
        /// </summary>
        public MobileTranslation(TranslationString translation, Pos pos, MobileSenseId senseId)
        {
            this.senseId = senseId;
            this.pos = pos;
            this.translation = translation;
        }

        internal MobileTranslation(Dictionaries.Language language, TranslationString translation, Pos pos, MobileSenseId senseId = null)
        {
            this.language = language;
            this.senseId = senseId;
            this.pos = pos;
            this.translation = translation;
        }

        /// <summary>
        /// The key is the raw sense id, so all records that Create derives from one sense share the
        /// same primary key.
        /// </summary>
        [PrimaryKey]
        private string textId
        {
            get { return rawSenseId; }
        }

        private string rawSenseId
        {
            get { return senseId.rawSenseId; }
        }

        private MobileSense sense
        {
            get { return senseId.sense; }
        }
        
        /// <summary>
        /// String.Join turns null items into empty text, and an empty list gives an empty string.
        /// </summary>
        internal static string JoinSubfields<TValue>(IEnumerable<TValue> items)
        {
            return String.Join(SUBFIELD_SEPARATOR.ToString(), items);
        }

        /// <summary>
        /// Splitting never yields zero parts: an empty string still gives one empty element, which
        /// is passed to converter. ToArray runs converter right away on each part.
        /// </summary>
        internal static TValue[] SplitSubfields<TValue>(string s, Func<string, TValue> converter)
        {
            return s.Split(SUBFIELD_SEPARATOR).Select(converter).ToArray();
        }

        /// <summary>
        /// Indexes the record under its translation and part of speech, compared
        /// case-insensitively; TranslationToSense.Parse reads these keys back.
        /// </summary>
        [Indexed(Indexed.ComparerType.CASE_INSENSITIVE, TextDbFile.FileType.INDEXED_PROPERTY)]
        private TranslationToSense translationToSense
        {
            get { return new TranslationToSense(translation, pos); }
        }

        /// <summary>
        /// Keys each record by raw sense id and then translation, compared case-sensitively.
        /// BySenseId looks these up, and SenseToTranslation.Parse keeps only the translation.
        /// </summary>
        [Indexed(Indexed.ComparerType.CASE_SENSITIVE, TextDbFile.FileType.KEY)]
        private IEnumerable<SenseToTranslation> senseToTranslation
        {
            get
            {
                yield return new SenseToTranslation(rawSenseId, translation);
            }
        }

        /// <summary>
        /// Emits an English lookup key for each headword of the sense across all dialects, paired
        /// with each of its parts of speech. Each such key is followed by one key per word
        /// inflection with the same part of speech. Two headwords, two parts of speech and three
        /// inflections give 2 × 2 × (1 + 3) = 16 keys. The casts put headwords and inflections into
        /// the TranslationToSense key layout.
        /// </summary>
        [Indexed(Indexed.ComparerType.CASE_INSENSITIVE, TextDbFile.FileType.INDEXED_PROPERTY)]
        internal IEnumerable<EnglishToSense> englishToSense
        {
            get
            {
                if (!sense.isEmpty)
                    yield break;
                foreach (var headword in
                         sense.GetHeadwords(EnglishDialect.AllDialects))
                {
                    foreach (var pos in sense.pos)
                    {
                        yield return new EnglishToSense((TranslationString)headword, pos);
                        foreach (var inflection in sense.GetWordInflections(EnglishDialect.AllDialects))
                        {
                            yield return new EnglishToSense((TranslationString)inflection, pos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index entry whose parts are the translation and then the part of speech. The order
        /// matters because Parse reads the translation from the first '|' segment and the part of
        /// speech from the second.
        /// </summary>
        internal class TranslationToSense : IIndexable
        {
            public TranslationToSense(TranslationString translation, Pos pos)
            {
                this.translation = translation;
                this.pos = pos;
            }

            internal readonly TranslationString translation;
            internal readonly Pos pos;

            public string[] ToIndexedString()
            {
                return new[]
                {
                    translation.value, pos.value
                };
            }

            /// <summary>
            /// Pairs one stored 'translation|pos' key with the raw sense ids filed under it. Each
            /// id becomes its own record, so a key with three ids yields three tuples with the same
            /// key text, which DeduplicateSearchResults later sorts on. Segments are taken by
            /// position, so the translation must not itself contain '|'.
            /// </summary>
            public static IEnumerable<Tuple<string, MobileTranslation>> Parse(
                DictionaryName dictionary, Dictionaries.Language language, Tuple<string, string[]> key)
            {
                var parts = key.Item1.Split('|');
                foreach (var senseId in key.Item2)
                {
                    yield return
                        Tuple.Create(
                            key.Item1,
                            new MobileTranslation(
                                language, new TranslationString(parts[0]), Pos.Get(parts[1]),
                                new MobileSenseId(dictionary, senseId)));
                }
            }
        }

        /// <summary>
        /// Index entry that maps a raw sense id to one translation.
        /// </summary>
        private class SenseToTranslation : IIndexable
        {
            private readonly string rawSenseId;
            private readonly TranslationString translation;

            public SenseToTranslation(string rawSenseId, TranslationString translation)
            {
                this.rawSenseId = rawSenseId;
                this.translation = translation;
            }

            public string[] ToIndexedString()
            {
                return new[]
                {
                    rawSenseId,
                    translation.ToString()
                };
            }

            /// <summary>
            /// Returns the second '|' segment, the translation, and drops the sense id; a key
            /// without '|' makes the index fall out of range.
            /// </summary>
            public static TranslationString Parse(string key)
            {
                return new TranslationString(key.Split('|')[1]);
            }
        }

        /// <summary>
        /// Uses the same key layout as TranslationToSense but is stored under its own index type,
        /// which GetEnglishPatterns and GetAllEssentialWords query.
        /// </summary>
        internal class EnglishToSense : TranslationToSense
        {
            public EnglishToSense(TranslationString headword, Pos pos):base(headword,pos)
            {
            }

            /// <summary>
            /// Builds an English record with no sense id, whatever the dictionary. Callers that
            /// need senses take them from the result's value list, as
            /// ConvertEnglishToSenseSearchResults does.
            /// </summary>
            public static MobileTranslation Parse(DictionaryName dictionary, string s)
            {
                var parts = s.Split('|');
                return new MobileTranslation(Dictionaries.Language.ENGLISH, new TranslationString(parts[0]), Pos.Get(parts[1]));
            }
        }

        internal class EnglishToKeySense : EnglishToSense
        {
            public EnglishToKeySense(TranslationString headword, Pos pos):base(headword,pos)
            {
            }
        }

        /// <summary>
        /// Built once from the TranslationToSense index definition and reused by
        /// SearchResultsComparer and TextDbExtendedComparer, so merging streams and final ordering
        /// use the same key comparison.
        /// </summary>
        private static readonly KeyComparer textDbComparer = Comparers.GetComparer(
            typeof(MobileTranslation), typeof(TranslationToSense));

        private static string ExtractPattern(string dbKey)
        {
            var parts = dbKey.Split('|');
            return parts[0] + "|" + parts[1];
        }

        /// <summary>
        /// Bundles the dictionaries, languages and translation services a search may use. Instances
        /// come only from the Create overloads, which use an empty language array or an empty
        /// service map for whatever the caller leaves out.
        /// </summary>
        public class TranslationsOrigins
        {
            public readonly ICollection<Dictionaries.Language> languages;
            public readonly ICollection<DictionaryName> dictionaries;
            /// <summary>
            /// Maps each translation service to the languages it covers;
            /// GetAvailabeTranslationServices reads it only for Oxford dictionaries.
            /// </summary>
            public readonly Dictionary<TranslationsServiceName, Dictionaries.Language[]> translationsServiceLanguages;

            public static TranslationsOrigins Create(ICollection<DictionaryName> dictionaries, ICollection<Dictionaries.Language> languages, Dictionary<TranslationsServiceName, Dictionaries.Language[]> translationsServiceLanguages)
            {
                return new TranslationsOrigins(dictionaries, languages, translationsServiceLanguages);
            }
            public static TranslationsOrigins Create(ICollection<DictionaryName> dictionaries, ICollection<Dictionaries.Language> languages)
            {
                return Create(dictionaries, languages, new Dictionary<TranslationsServiceName, Dictionaries.Language[]>());
            }
            public static TranslationsOrigins Create(ICollection<DictionaryName> dictionaries, Dictionary<TranslationsServiceName, Dictionaries.Language[]> translationsServiceLanguages)
            {
                return Create(dictionaries, new Dictionaries.Language[] { }, translationsServiceLanguages);
            }
            public static TranslationsOrigins Create(ICollection<DictionaryName> dictionaries)
            {
                return Create(dictionaries, new Dictionaries.Language[] { }, new Dictionary<TranslationsServiceName, Dictionaries.Language[]>());
            }
            private TranslationsOrigins(ICollection<DictionaryName> dictionaries, ICollection<Dictionaries.Language> languages, Dictionary<TranslationsServiceName, Dictionaries.Language[]> translationsServiceLanguages)
            {
                this.dictionaries = dictionaries;
                this.languages = languages;
                this.translationsServiceLanguages = translationsServiceLanguages;
            }

            /// <summary>
            /// Returns a new instance with the given languages that shares this one's dictionary
            /// collection and service map; this instance is unchanged.
            /// </summary>
            public TranslationsOrigins SetLaguages(ICollection<Dictionaries.Language> newlanguages)
            {
                return Create(dictionaries, newlanguages, translationsServiceLanguages);
            }
        }

        // The same word (in the original form or variants) may be translated differently in the same
        // dictionary based on the word's language. (Ex: "US English: airplane, British English: aeroplane")
        // Unfortunately there is no way to restrict translation search by a specific language when searching
        // by the same dictionary name, so we have to search multiple times and match results of each search
        // to the languages supported by the dictionary. Since we show exact matches first, the relevant
        // variant should appear first, but the appropriate warning must be displayed anyways.
        // This method returns a sequence of word variations that can be potentially translated by the 
        // dictionary, EXCEPT the original translation.
        public static IEnumerable<string> SpellingVariantsExceptOriginal(Dictionaries.Language language, string translation)
        {
            // The comparison is ordinal and case-sensitive, so a variant that differs from the
            // input only by case is still yielded.
            foreach (var word in Diacritics.SpellingVariants(language, translation))
            {
                if (word != translation)
                {
                    yield return word;
                }
            }
        }

        /// <summary>
        /// Collects one result stream per database query, then merges and orders them. English is
        /// queried only through GetEnglishPatterns. Each other enabled language that a dictionary
        /// supports is queried in every database for it: the plain one and any translation-service
        /// ones. With searchVariants set, only spelling variants that differ from the input are
        /// searched, not the input itself.
        /// </summary>
        public static IEnumerable<MobileTranslation> ByTranslation(
            MobileTranslation.TranslationsOrigins origins, string translation, bool prefixSearch, bool searchVariants)
        {
            var results = new List<IEnumerable<Tuple<string, MobileTranslation>>>();
            if (origins.languages.Contains(Dictionaries.Language.ENGLISH))
            {
                // Search by key
                foreach (var variant in searchVariants ? SpellingVariantsExceptOriginal(Dictionaries.Language.ENGLISH, translation) : new[] { translation })
                {
                    var queriedResultsIterator = GetEnglishPatterns<EnglishToSense>(origins.dictionaries, origins.languages, variant, null, prefixSearch);
                    // Drops the sense-id lists so the English streams have the same tuple shape as
                    // the others.
                    var queryResults = queriedResultsIterator.Select(r => r.Select(sr => Tuple.Create(sr.Item1, sr.Item2)));
                    results.AddRange(queryResults);
                }
            }

            foreach (var dictionary in origins.dictionaries)
            {
                // Search languages/translation services other than english (since english is searched above with 1 more pattern):
                foreach (var language in origins.languages.Intersect(dictionary.GetSupportedLanguages()).Except(new[] { Dictionaries.Language.ENGLISH }))
                {
                    foreach (var variant in searchVariants ? SpellingVariantsExceptOriginal(language, translation) : new[] { translation })
                    {
                        // For an Oxford dictionary and a language covered by two services, this
                        // queries three databases: the plain one and one per service.
                        foreach (var databaseSourceName in GetDatabaseSourcesNames(dictionary, language, origins))
                        {
                            var queriedResultsIterator = DocumentApi.SearchExt(
                                databaseSourceName, typeof(MobileTranslation), typeof(TranslationToSense), new[] { variant }, prefixSearch);
                            results.Add(queriedResultsIterator.SelectMany(p => TranslationToSense.Parse(dictionary, language, p)));
                        }
                    }
                }
            }
            // Merging collapses records whose keys fall in one case-insensitive group into a
            // single record.
            var aggregatedResults = DeduplicateSearchResults(results);
            var resultsComparer = SearchResultsComparer(translation);
            // OrderBy is stable and sorts only when enumerated, buffering all merged records
            // first.
            return aggregatedResults.OrderBy(t => t, resultsComparer);
        }

        private static IEnumerable<DatabaseName> GetDatabaseSourcesNames(
            DictionaryName dictionary, Dictionaries.Language language, TranslationsOrigins translationsOrigins)
        {
            return from translationsService in GetAvailabeTranslationServices(dictionary, language, translationsOrigins)
                   select GetDatabaseName(translationsService, dictionary, language);
        }

        /// <summary>
        /// None selects the dictionary's own language database; any other service gets a database
        /// named after that service as well.
        /// </summary>
        private static DatabaseName GetDatabaseName(
            TranslationsServiceName translationsService, DictionaryName dictionary, Dictionaries.Language language)
        {
            return translationsService == TranslationsServiceName.None
                       ? DatabaseName.Create(dictionary, language)
                       : DatabaseName.Create(translationsService, dictionary, language);
        }

        /// <summary>
        /// Always yields None first, so the plain database is searched before service databases.
        /// Services are added only for Oxford dictionaries whose service map lists the language, in
        /// the map's enumeration order.
        /// </summary>
        private static IEnumerable<TranslationsServiceName> GetAvailabeTranslationServices(
            DictionaryName dictionary, Dictionaries.Language language, TranslationsOrigins translationsOrigins)
        {
            yield return TranslationsServiceName.None;

            if (dictionary.IsOxford())
            {
                foreach (var serviceLanguage in translationsOrigins.translationsServiceLanguages)
                {
                    if (serviceLanguage.Value.Contains(language))
                    {
                        yield return serviceLanguage.Key;
                    }
                }
            }
        }

        /// <summary>
        /// For English, searches EnglishToSense keys by exact match on the translation, plus the
        /// part of speech when given, and flattens the sense-id lists of every matching key. For
        /// other languages, each dictionary that supports the language is queried in every database
        /// GetDatabaseSourcesNames returns. Ids are not deduplicated, so a sense found in several
        /// databases comes back once per hit.
        /// </summary>
        public static IEnumerable<MobileSenseId> SenseIdsByTranslation(
            TranslationsOrigins origins, Dictionaries.Language language, TranslationString translation, [CanBeNull] Pos pos = null)
        {
            // Search by key
            if (language == Dictionaries.Language.ENGLISH)
            {
                var senseIds = GetEnglishPatterns<EnglishToSense>(
                        origins.dictionaries, origins.languages, (string)translation, pos, false).SelectMany(r => r).SelectMany(t => t.Item3);
                foreach (var senseId in senseIds)
                {
                    yield return senseId;
                }
                yield break;
            }

            // The pattern holds the translation and adds the part of speech as a second part only
            // when one is given, in the same order as TranslationToSense keys.
            var prefix = new List<string>() { (string)translation };
            if (pos != null)
            {
                prefix.Add(pos.value);
            }
            foreach (var dictionary in origins.dictionaries)
            {
                if (dictionary.GetSupportedLanguages().Contains(language))
                {
                    foreach (var databaseSourceName in GetDatabaseSourcesNames(dictionary, language, origins))
                    {
                        var searchTuples = DocumentApi.SearchExt(databaseSourceName, typeof(MobileTranslation), typeof(TranslationToSense), prefix, false);
                        foreach (var searchTuple in searchTuples.SelectMany(p => TranslationToSense.Parse(dictionary, language, p)))
                        {
                            yield return searchTuple.Item2.senseId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// English headwords come straight from the sense, British dialect only, with no database
        /// query, and that branch is lazy. Otherwise only the sense's own dictionary is consulted:
        /// each available database is searched by sense id, and each translation is tagged with the
        /// service it came from, None for the plain database. A dictionary that does not support
        /// the language gives an empty list.
        /// </summary>
        public static IEnumerable<ServiceTranslation> BySenseId(
            TranslationsOrigins origins, Dictionaries.Language language, MobileSenseId senseId)
        {
            if (language == Dictionaries.Language.ENGLISH)
            {
                return from s in senseId.sense.GetHeadwords(EnglishDialect.British) select new ServiceTranslation((TranslationString)s);
            }

            var results = new List<ServiceTranslation>();
            var dictionary = senseId.dictionary;
            // If dictionary supports both languages
            if (dictionary.GetSupportedLanguages().Contains(language))
            {
                foreach (var translationsService in GetAvailabeTranslationServices(dictionary, language, origins))
                {
                    var translations = from s in
                                           KeyApi.Search(
                                               GetDatabaseName(translationsService, dictionary, language),
                                               typeof(MobileTranslation), typeof(SenseToTranslation), senseId)
                                       select SenseToTranslation.Parse(s);
                    results.AddRange(from t in translations select new ServiceTranslation(t, translationsService));
                }
            }
            return results;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", language, translation, pos);
        }

        /// <summary>
        /// Returns one lazily evaluated stream per database queried. For each enabled dictionary it
        /// first queries the language-neutral database through the MobileSense index, then each
        /// enabled non-English language the dictionary supports through the MobileTranslation
        /// index. Two dictionaries, each with one extra enabled language, give four streams. The
        /// type parameter chooses the index type searched.
        /// </summary>
        private static IEnumerable<IEnumerable<Tuple<string, MobileTranslation, IEnumerable<MobileSenseId>>>>
            GetEnglishPatterns<TEnglishToSense>(
            ICollection<DictionaryName> enabledDictionaries, ICollection<Dictionaries.Language> enabledLanguages, string translation, [CanBeNull] Pos pos, bool prefixSearch) where TEnglishToSense : EnglishToSense
        {
            var patterns = new List<string>(2) { translation };
            if (pos != null)
            {
                patterns.Add(pos.value);
            }

            var results = new List<IEnumerable<Tuple<string, MobileTranslation, IEnumerable<MobileSenseId>>>>();

            // Do not take languages and origins into account. They affect loaded dictionaries.
            foreach (var dictionary in enabledDictionaries)
            {
                results.Add(ConvertEnglishToSenseSearchResults(
                    dictionary, DocumentApi.SearchExt(
                        DatabaseName.Create(dictionary), typeof(MobileSense), typeof(TEnglishToSense), patterns, prefixSearch)));

                foreach (var language in enabledLanguages.Intersect(dictionary.GetSupportedLanguages()).Except(new[] { Dictionaries.Language.ENGLISH }))
                {
                    var databaseSourcesIterator = ConvertEnglishToSenseSearchResults(
                                dictionary, DocumentApi.SearchExt(
                                    DatabaseName.Create(dictionary, language), typeof(MobileTranslation), typeof(TEnglishToSense),
                                    patterns, prefixSearch));
                    results.Add(databaseSourcesIterator);
                }
            }

            return results;
        }

        private static IEnumerable<Tuple<string, MobileTranslation, IEnumerable<MobileSenseId>>>
            ConvertEnglishToSenseSearchResults(
            DictionaryName dictionary, IEnumerable<Tuple<string, string[]>> results)
        {
            foreach (var result in results)
            {
                // Each stored value is a '~'-joined list of raw sense ids, so values 'a~b' and 'c'
                // flatten into three ids. The query is deferred and is re-run each time senses is
                // enumerated.
                var senses = from i in result.Item2 from rawId in SplitSubfields(i, rawId => new MobileSenseId(dictionary, rawId)) select rawId;
                // The key text is kept so callers can sort and merge on it.
                yield return Tuple.Create(result.Item1, EnglishToSense.Parse(dictionary, result.Item1), senses);
            }
        }

        private static Comparer<Tuple<string, MobileTranslation>> GetTextDbComparer()
        {
            var indexComparer = Comparers.GetComparer(
                typeof(MobileTranslation), typeof(TranslationToSense));
            return Comparer<Tuple<string, MobileTranslation>>.Create(
                (t1, t2) => indexComparer.Compare(t1.Item1, t2.Item1));
        }

        /// <summary>
        /// Orders tuples by their stored key text using the index comparer.
        /// DeduplicateSearchResults uses it both to merge streams and to split the merged stream
        /// into groups.
        /// </summary>
        private static Comparer<Tuple<string, MobileTranslation>> TextDbExtendedComparer()
        {
            return
                Comparer<Tuple<string, MobileTranslation>>.Create(
                    (t1, t2) => textDbComparer.Compare(t1.Item1, t2.Item1));
        }

        /// <summary>
        /// Case-insensitive ordinal order on the key text, used to sort and fold items within one
        /// group.
        /// </summary>
        private static Comparer<Tuple<string, MobileTranslation>> DeduplicateComparer()
        {
            return
                Comparer<Tuple<string, MobileTranslation>>.Create(
                    (t1, t2) => string.Compare(t1.Item1, t2.Item1, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Breaks ties in steps: the index comparer on translations, then ordinal text with the
        /// translation that starts with the input placed first, then language, then part of speech
        /// ignoring case. The input step runs only when the index comparer calls two translations
        /// equal but they differ ordinally. For input 'bar' with 'Bar' and 'bar' tied that way,
        /// ordinal order alone puts 'Bar' first, yet 'bar' starts with the input and goes first.
        /// </summary>
        private static Comparer<MobileTranslation> SearchResultsComparer(string inputText)
        {
            return Comparer<MobileTranslation>.Create(
                (t1, t2) =>
                    {
                        var indexOrder = textDbComparer.Compare((string)t1.translation, (string)t2.translation);

                        if (indexOrder != 0)
                        {
                            return indexOrder;
                        }

                        // First translation starts with the searched string then goes first
                        var compareResult = string.Compare((string)t1.translation, (string)t2.translation, StringComparison.Ordinal);
                        if (compareResult != 0)
                        {
                            var firstStartsWithInput = t1.translation.value.StartsWith(inputText, StringComparison.Ordinal);
                            var secondStartsWithInput = t2.translation.value.StartsWith(inputText, StringComparison.Ordinal);
                            if (firstStartsWithInput && !secondStartsWithInput)
                                return -1;
                            if (!firstStartsWithInput && secondStartsWithInput)
                                return 1;
                            return compareResult;
                        }

                        // English first, so it goes first in the context menu
                        compareResult = t1.language.CompareTo(t2.language);
                        if (compareResult != 0)
                        {
                            return compareResult;
                        }

                        // Two records that also match here compare as 0 and keep their merged
                        // order, since OrderBy is stable.
                        compareResult = string.Compare(t1.pos.value, t2.pos.value, StringComparison.OrdinalIgnoreCase);

                        return compareResult;
                    }
                );
        }

        // Search results are sorted in char lexicographical way. Since data is stored in a sorted manner, we can
        // join and aggregate it in a linear way by comparing next word in all search tasks and taking the smallest one,
        // then moving to the next indexes in corresponding search tasks. 
        private static IEnumerable<MobileTranslation> DeduplicateSearchResults(
            IEnumerable<IEnumerable<Tuple<string, MobileTranslation>>> searchResults)
        {
            // The merged stream must follow this comparer's order, or the grouping below could
            // split items with equal keys into separate groups.
            var textDbComparer = TextDbExtendedComparer();
            var searchResultSequences = searchResults.UnionSortedDocuments(textDbComparer).AssertSorted(textDbComparer);

            // Holds the current run of items whose keys the index comparer treats as equal.
            var equalItems = new List<Tuple<string, MobileTranslation>>();
            var caseInsensitiveComparer = DeduplicateComparer();

            using (var enumarator = searchResultSequences.GetEnumerator())
            {
                while (true)
                {
                    bool hasMoreElements = enumarator.MoveNext();

                    // Flushes the group when input ends or the next key differs from the group's
                    // first. The short-circuit keeps Current from being read after MoveNext
                    // returns false. On the first pass the group is empty, so nothing is flushed.
                    if (!hasMoreElements || equalItems.Count > 0 && textDbComparer.Compare(enumarator.Current, equalItems.FirstOrDefault()) != 0)
                    {
                        // Group by only language and translation string
                        // Take the smallest word first
                        var aggregatedEqualItems =
                            equalItems.OrderBy(i => i, caseInsensitiveComparer)
                                      .AggregateSortedEqual<Tuple<string, MobileTranslation>, MobileTranslation>(
                                          (a, b) => caseInsensitiveComparer.Compare(a, b) == 0,
                                          // Keep an English word starting with a lowercase letter, otherwise take the next one.
                                          (a, b) =>
                                              a != null && a.language == Dictionaries.Language.ENGLISH
                                              && !a.translation.value.IsNullOrEmpty()
                                              && char.IsLower(a.translation.value[0])
                                                  ? a
                                                  : b.Item2);
                        // The fold returns the held record when it is English and starts with a
                        // lowercase letter, otherwise the next item's record. So a held English
                        // 'apple' ignores a later 'Apple', while a held 'Apple' is replaced by a
                        // later 'apple'.
                        foreach (var item in aggregatedEqualItems)
                        {
                            yield return item;
                        }
                        // Cleared after the flush so the item read in this pass starts the next
                        // group.
                        equalItems.Clear();
                    }


                    if (!hasMoreElements)
                    {
                        break;
                    }

                    equalItems.Add(enumarator.Current);
                }
            }
        }

        /// <summary>
        /// Lazy: logging and every query run only as the caller enumerates, and the caller may stop
        /// early. results counts distinct translation and part-of-speech pairs against
        /// suggestionsResultLimit. The limit only decides whether a later pass runs; results
        /// already found are still yielded past it. Only the spell-check pass skips pairs that were
        /// already returned.
        /// </summary>
        public static IEnumerable<MobileTranslation> Search(
            string userInput, TranslationsOrigins translationsOrigins, int suggestionsResultLimit, CancellationToken cancel)
        {
            Logger.Info("Searching for {0} in dictionaries {1} for languages {2}", userInput, string.Join(", ", translationsOrigins.dictionaries), string.Join(", ", translationsOrigins.languages));
            
            var results = new HashSet<Tuple<TranslationString, Pos>>();
            // try exact translation first
            foreach (var result in ByTranslation(translationsOrigins, userInput, true, false))
            {
                if (results.Count < suggestionsResultLimit) results.Add(Tuple.Create(result.translation, result.pos));
                yield return result;
            }

            if (results.Count < suggestionsResultLimit)
            {
                // try without extra whitespaces
                if (userInput.EndsWith(" ") || userInput.StartsWith(" "))
                {
                    // The trimmed input is matched exactly, not as a prefix.
                    foreach (var result in ByTranslation(translationsOrigins, userInput.Trim(), false, false))
                    {
                        results.Add(Tuple.Create(result.translation, result.pos));
                        yield return result;
                    }
                }
            }

            // This pass searches only spelling variants that differ from the input, because
            // ByTranslation drops the original when searchVariants is set.
            if (results.Count < suggestionsResultLimit)
            {
                // try accent insensitive
                foreach (var result in ByTranslation(translationsOrigins, userInput, true, true))
                {
                    if (results.Count < suggestionsResultLimit)
                        results.Add(Tuple.Create(result.translation, result.pos));
                    yield return result;
                }
            }

            // add additional info for end of user language matches boundary
            yield return new MobileTranslation((TranslationString)"", Pos.UNKNOWN, null);

            // Runs after the boundary record above, so every spell-check result follows it. It
            // needs word-form data loaded and English enabled. The cancellation token reaches only
            // the spell checker.
            if (results.Count < suggestionsResultLimit && MobileWordForm.IsLoaded() && translationsOrigins.languages.Contains(Dictionaries.Language.ENGLISH))
            {
                // now do desperate searches only of English to English since spelling correction can not correct other languages
                // remove unrelevant languages
                var englishSearchSources =
                    translationsOrigins.SetLaguages(new HashSet<Dictionaries.Language>() { Dictionaries.Language.ENGLISH });
                // With languages set to English only, ByTranslation's per-language loop has
                // nothing left to search, so only GetEnglishPatterns runs; dictionaries and the
                // service map are unchanged.
                foreach (
                    var suggestion in
                        CoreFeedbackApi.SpellChecker.AllWordSuggestions((Word)userInput, cancel))
                {
                    foreach (var result in ByTranslation(englishSearchSources, suggestion.value, false, false))
                    {
                        var translationAndPos = Tuple.Create(result.translation, result.pos);
                        // Unlike earlier passes, this loop adds pairs without checking the limit,
                        // so once it starts it returns every new pair across all suggestions.
                        if (results.Contains(translationAndPos))
                            continue;
                        results.Add(translationAndPos);

                        yield return result;
                    }
                }
            }
        }

        /// <summary>
        /// Guards the first fill of _essentialWords.
        /// </summary>
        private static readonly object essentialWordsLock = new object();

        /// <summary>
        /// Double-checked: the unlocked read returns the cached set once it is filled, and the
        /// second check inside the lock stops a thread that waited from loading it again. An empty
        /// pattern with prefix search lists every EnglishToSense key of the Essential dictionary.
        /// Keeping the text before '|' in a set turns a word listed under several parts of speech
        /// into one entry. Every caller gets the same set instance.
        /// </summary>
        public static HashSet<string> GetAllEssentialWords()
        {
            // No need to lock optimization
            if (_essentialWords != null)
            {
                return _essentialWords;
            }
            lock (essentialWordsLock)
            {
                // Another thread may fill the variable, need to check
                if (_essentialWords == null)
                {
                    _essentialWords =
                        DocumentApi.SearchExt(DatabaseName.Create(DictionaryName.Essential), typeof(MobileSense), typeof(EnglishToSense), new string[] { "" }, true)
                                   .Select(n => n.Item1.Split('|')[0]).ToHashSet();
                }
                return _essentialWords;
            }
        }

        /// <summary>
        /// An empty pattern with prefix search returns every TranslationToSense key in the
        /// dictionary's language database, and each key expands to one record per sense id.
        /// </summary>
        public static IEnumerable<MobileTranslation> ReadAllTranslations(DictionaryName dictionary, Dictionaries.Language language)
        {
            return DocumentApi.SearchExt(DatabaseName.Create(dictionary, language), typeof (MobileTranslation), typeof (TranslationToSense), new string[] { "" }, true).SelectMany(p => TranslationToSense.Parse(dictionary, language, p)).Select(t => t.Item2);
        }
    }
}
