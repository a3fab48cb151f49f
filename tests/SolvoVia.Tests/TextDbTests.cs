/*
 * Checks the text database's look-ups against files written straight into the test platform's data
 * folder. The look-ups covered are key search with whole-part and starts-with matching, bisection
 * over a large key file, documents found by id in numeric key order, the count of an OR query, and
 * the case- and diacritic-insensitive translation index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using Xunit;
using static SolvoVia.TextDb;

namespace SolvoVia.Tests
{
    /// <summary>
    /// Look-ups in the sorted key&lt;TAB&gt;value files that the dictionary content arrives in.
    /// Each test writes its own file under its own database name, so the process-wide caches of
    /// open files and documents never mix two tests.
    /// </summary>
    public class TextDbTests
    {
        public TextDbTests()
        {
            // Reading Root starts the shared platform before any test body runs, which matters for
            // tests such as the OR query that write no file of their own.
            _ = TestPlatform.Root;
        }

        // The key index that MobileTranslation uses for sense → translation look-ups.
        static readonly Type senseToTranslation = typeof(MobileTranslation).GetNestedType("SenseToTranslation", BindingFlags.NonPublic);

        /// <summary>
        /// Writes the sense-to-translation key file of a new database; the keys must already be in
        /// the file's sort order, one per line, with the last also ending in a newline.
        /// </summary>
        static DatabaseName WriteKeyFile(string dbName, IEnumerable<string> sortedKeys)
        {
            var db = DatabaseName.Create(dbName);
            var file = TextDbFile.GetFilename(db, typeof(MobileTranslation), senseToTranslation, TextDbFile.FileType.KEY);
            TestPlatform.WriteResource(file, string.Join("\n", sortedKeys) + "\n");
            return db;
        }

        [Theory]
        [InlineData(false, new[] { "s1" }, new[] { "s1|Haus", "s1|Heim" })]
        [InlineData(true, new[] { "s1" }, new[] { "s1|Haus", "s1|Heim", "s10|Baum", "s1a|Dach" })]
        [InlineData(false, new[] { "s1", "Heim" }, new[] { "s1|Heim" })]
        [InlineData(false, new[] { "s2" }, new string[0])]
        public void KeySearchMatchesWholeKeyPartsUnlessStartsWithIsAsked(bool searchStartsWith, string[] prefix, string[] expected)
        {
            // The name carries the arguments, so each case gets its own file. The file puts
            // s1|Haus and s1|Heim before s10 and s1a, so a whole key part sorts ahead of longer
            // ones that extend it, and the starts-with case returns the four s1 keys in that file
            // order.
            var db = WriteKeyFile("prefix" + searchStartsWith + string.Join("_", prefix),
                new[] { "s0|Tür", "s1|Haus", "s1|Heim", "s10|Baum", "s1a|Dach", "s3|Maus" });

            // Prefix holds whole key parts: { "s1", "Heim" } matches only s1|Heim, while "s1"
            // alone without starts-with skips s10 and s1a.
            Assert.Equal(expected, KeyApi.Search(db, typeof(MobileTranslation), senseToTranslation, prefix, searchStartsWith).ToArray());
        }

        [Fact]
        public void EveryKeyOfALargeFileIsFoundByBisection()
        {
            // Well over the 8 KB below which a search just scans, so look-ups bisect and seed the
            // position cache that later look-ups start from.
            var keys = Enumerable.Range(0, 3000).Select(i => "sense" + i.ToString("D5") + "|word" + i).ToArray();
            var db = WriteKeyFile("large", keys);

            // The ends, the middle and its neighbours come first, then every key in turn, so later
            // look-ups start from positions cached by earlier ones.
            foreach (var i in new[] { 0, 2999, 1500, 1499, 1501, 7 }.Concat(Enumerable.Range(0, 3000)))
                Assert.Equal(new[] { keys[i] }, KeyApi.Search(db, typeof(MobileTranslation), senseToTranslation, new[] { "sense" + i.ToString("D5") }).ToArray());
            // A prefix one character past a real key part must match nothing.
            Assert.Empty(KeyApi.Search(db, typeof(MobileTranslation), senseToTranslation, new[] { "sense01500x" }));
        }

        [Fact]
        public void DictionaryLanguagesAreReadFromTheDocumentFile()
        {
            var german = new MobileDictionary(new DictionaryName("TestDeEn"), new[] { Dictionaries.Language.GERMAN, Dictionaries.Language.ENGLISH });
            var french = new MobileDictionary(new DictionaryName("TestFr"), new[] { Dictionaries.Language.FRENCH });
            // The default database's document file maps each dictionary name to its serialized
            // dictionary, one tab-separated line each.
            TestPlatform.WriteResource(TextDbFile.GetFilename(DatabaseName.Default(), typeof(MobileDictionary), null, TextDbFile.FileType.DOCUMENT),
                "TestDeEn\t" + Json.Serialize(german) + "\nTestFr\t" + Json.Serialize(french) + "\n");

            Assert.Equal(german.supportedLanguages, new DictionaryName("TestDeEn").GetSupportedLanguages());
            Assert.Equal(french.supportedLanguages, new DictionaryName("TestFr").GetSupportedLanguages());
            // A name absent from the file yields an empty language list.
            Assert.Empty(new DictionaryName("TestAbsent").GetSupportedLanguages());
        }

        [Theory]
        [InlineData("2")]
        [InlineData("10")]
        [InlineData("123")]
        public void DocumentFileKeyedByNumbersIsSearchedInNumericOrder(string id)
        {
            // Sorted as numbers, which ordinal order would not find (ordinal "2" > "10").
            var db = DatabaseName.Create("numeric", id);
            // The lines run 2, 10, 123 in numeric order, and each id must find its own dictionary.
            TestPlatform.WriteResource(TextDbFile.GetFilename(db, typeof(MobileDictionary), null, TextDbFile.FileType.DOCUMENT),
                string.Concat(new[] { "2", "10", "123" }.Select(i => i + "\t" + Json.Serialize(new MobileDictionary(new DictionaryName("D" + i), new Dictionaries.Language[0])) + "\n")));

            Assert.Equal(new DictionaryName("D" + id), DocumentApi.GetDocument<MobileDictionary>(db, id).id);
        }

        [Fact]
        public void AnOrQueryCountsTheUnionOfItsLists()
        {
            var query = new OrQuery<MobileDictionary>(System.Collections.Immutable.ImmutableList.Create<IEnumerable<string>>(new[] { "1", "2" }, new[] { "2", "3" }), DatabaseName.Create("or"));

            // The lists share "2", which is counted once: the union {1, 2, 3} gives 3, not 4.
            Assert.Equal(3, query.Count());
        }

        [Theory]
        [InlineData("uber", new[] { "Über|adj=s6" })]
        [InlineData("ÜBER|ADJ", new[] { "Über|adj=s6" })]
        [InlineData("ecole|noun", new[] { "école|noun=s2,s3" })]
        [InlineData("haus", new[] { "Haus|noun=s4", "haus|verb=s5" })]
        public void TranslationIndexIgnoresCaseAndDiacritics(string prefix, string[] expected)
        {
            // The translation → sense index is case- and diacritic-insensitive ([Indexed(CASE_INSENSITIVE)]),
            // its file sorted in that order. Each value lists the sense ids for the key.
            var translationToSense = typeof(MobileTranslation).GetNestedType("TranslationToSense", BindingFlags.NonPublic);
            var db = DatabaseName.Create("insensitive", prefix);
            // The lines run Apfel, école, Haus, haus, Über, which is alphabetical once case and
            // accents are dropped; a value may hold several tab-separated sense ids.
            TestPlatform.WriteResource(TextDbFile.GetFilename(db, typeof(MobileTranslation), translationToSense, TextDbFile.FileType.INDEXED_PROPERTY),
                "Apfel|noun\ts1\nécole|noun\ts2\ts3\nHaus|noun\ts4\nhaus|verb\ts5\nÜber|adj\ts6\n");

            var found = DocumentApi.SearchExt(db, typeof(MobileTranslation), translationToSense, new[] { prefix }).ToArray();

            // Each hit pairs a key with its sense ids, joined here as key=ids; "haus" finds both
            // Haus|noun and haus|verb, which differ only in case.
            Assert.Equal(expected, found.Select(f => f.Item1 + "=" + string.Join(",", f.Item2)).ToArray());
        }
    }
}
