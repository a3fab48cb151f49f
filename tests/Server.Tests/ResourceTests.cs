/*
 * Checks the resource server's files and the sample content the app downloaded from it. The first
 * test compares a content file on disk with the server's metadata and stream: the MD5 of the plain
 * bytes, the plain and packed sizes, and that decrypting then decompressing the stream restores
 * the file. The other tests read the branding's coursebooks and look words up through
 * DictionaryApi. For a language other than English, the lookup test downloads its resources first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MobileBackend.Common;
using MobileBackend.DictionaryApi;
using MobileBackend.UserData;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.ServerApi;
using SolvoVia.UserData;
using Xunit;
using static SolvoVia.Dictionaries;

namespace Server.Tests
{
    /// <summary>
    /// The resource server's files, and the sample content read back through the app's own readers
    /// after the app downloaded it.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public async Task Resource_HasItsHashAndSizes_AndStreamsPackedAsTheDownloadUnpacksIt()
        {
            await TestServer.Started();
            var name = new ResourceName("TextDb/MobileWordForm/documents.text");
            var plain = File.ReadAllBytes(Path.Combine(TestServer.contentFolder, name.value));

            // Two names are asked for, but metadata.Single() later requires exactly one entry
            // back, so the "None" name must get no metadata.
            var metadata = await IResourceServer.instance.GetResourceMetadata(TestServer.branding, new HashSet<ResourceName> {name, new ResourceName("TextDb/None/documents.text")});
            // The stream is copied into memory so that its length can be compared with the
            // archived size.
            var packed = new MemoryStream();
            (await IResourceServer.instance.GetResourceStream(name)).CopyTo(packed);

            Assert.Equal(name, metadata.Single().resourceName);
            Assert.Equal(AlpCrypto.Md5Hash(new MemoryStream(plain)), metadata.Single().GetHashSum());
            Assert.Equal(plain.Length, metadata.Single().plainSize);
            Assert.Equal(packed.Length, metadata.Single().archivedSize);
            // Packing is undone by decrypting first and then decompressing, which must give back
            // the file's exact bytes.
            Assert.Equal(plain, new MemoryStream(packed.ToArray()).Decrypt().Decompress().ReadAllBytes());
        }

        [Fact]
        public async Task DownloadedCoursebooks_ReadBackWithTheirUnitsAndSenses()
        {
            await TestServer.Started();

            // Expects two books with 3 and 2 units, a sense on every card, and book ids equal to
            // the subject ids of the single branding record that ReadAll returns.
            var coursebooks = TestServer.branding.CoursebookSubjects(CulturalRegions.None);

            Assert.Equal(new[] {"Book 1", "Book 2"}, coursebooks.Select(c => c.subTitle));
            Assert.Equal(new[] {3, 2}, coursebooks.Select(c => c.units.Count));
            Assert.All(coursebooks.SelectMany(c => c.units).SelectMany(u => u.cards), card => Assert.NotNull(card.sense));
            Assert.Equal(coursebooks.Select(c => c.id), TestServer.branding.ReadAll().Single().subjectIds);
        }

        [Theory]
        [InlineData(Language.ENGLISH, "houses", "houses", "a building for people to live in, usually for one family")]
        [InlineData(Language.GERMAN, "Haus", "Haus", "a building for people to live in, usually for one family")]
        [InlineData(Language.FRENCH, "livre", "livre", "a set of printed pages fastened together inside a cover")]
        public async Task LookUp_FindsTheWordAndItsSenseInEachLanguage(Language language, string input, string word, string definition)
        {
            await TestServer.Started();
            // The progress callback ignores the counts, and any error is rethrown, so a failed
            // download fails the test.
            if (language != Language.ENGLISH)
                await MobileResourceDownload.DictionaryLanguage.DownloadResources(TestServer.branding, language, (done, total) => { }, e => throw e);

            // Searches English together with the tested language and keeps the result pattern for
            // the tested language; its senses must come down to exactly one.
            var pattern = new DictionaryApi().Search(input, new HashSet<Language> {Language.ENGLISH, language}, null).First(p => p.language == language);
            var sense = pattern.GetUiSensesGroup().SelectMany(g => g.uiSenses).Single().sense;

            Assert.Equal(word, pattern.translation.value);
            Assert.Equal(definition, sense.GetDefinition(EnglishDialect.British));
            Assert.NotEmpty(sense.GetExamples(EnglishDialect.British));
            // For German and French, the word must also be among the sense's translations into
            // that language.
            if (language != Language.ENGLISH)
                Assert.Contains(word, sense.GetTranslationsExceptExtraServices(language).Select(t => t.value));
        }
    }
}
