// The local replacement for the app's servers: the generator of the sample content in content/,
// written from SampleContent.txt in the formats the app's readers expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Common.Reflection;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Dictionary;
using SolvoVia.Nlp;
using SolvoVia.UserData;
using static SolvoVia.Dictionaries;
using static SolvoVia.TextDb;

namespace Server
{
    /// <summary>
    /// Writes the TextDb files (documents as the project's Json writes them, escaped to ASCII, and
    /// the sorted index files its [Indexed] members name), blank pictures and sounds, the imprint,
    /// a company and Notifications.data. The branding configuration is written by hand and checked
    /// here with the app's own strict loader.
    /// </summary>
    public static class ContentGenerator
    {
        public const string BRANDING = "Sample";
        private static readonly Language[] translationLanguages = {Language.GERMAN, Language.FRENCH};
        private static readonly string[] generatedFolders =
            {TEXT_DB_DIR, "SenseImages_960.zip", "Oald8_Word_Audio.zip", "CoursebooksImages.zip", "Companies", PublisherBranding.PUBLISHER_BRANDINGS_PATH, "TranslationServices"};

        private static readonly ResourceName ConfigPath = PublisherBranding.PUBLISHER_CONFIGURATIONS_PATH + BRANDING + ".json";

        private class Sense
        {
            public MobileSense sense;
            public string headword;
            public string[] inflections;
            public Dictionary<Language, string[]> translations;
        }

        public static void Run(string contentFolder)
        {
            foreach (var folder in generatedFolders.Select(f => Path.Combine(contentFolder, f)).Where(Directory.Exists))
                Directory.Delete(folder, true);
            var branding = PublisherBranding.Get(BRANDING);
            var source = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "SampleContent.txt"))
                .Where(l => l.Trim() != "" && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();

            var senses = source.Where(f => f[0] == "sense").Select(f => ReadSense(f)).ToList();
            WriteDb(contentFolder, DatabaseName.Create(DictionaryName.Essential), senses.Select(s => s.sense));
            WriteDb(contentFolder, DatabaseName.Default(), new[] {new MobileDictionary(DictionaryName.Essential, new[] {Language.ENGLISH}.Concat(translationLanguages).ToArray())});
            foreach (var language in translationLanguages)
                WriteDb(contentFolder, DatabaseName.Create(DictionaryName.Essential, language),
                    senses.SelectMany(s => s.translations[language].SelectMany(t => s.sense.pos.Select(p => new MobileTranslation(new TranslationString(t), p, s.sense.id)))));

            // Touching MobileWordForm starts its loader thread on the documents, which must exist by then.
            WriteFile(contentFolder, GetDocumentFileNames(typeof(MobileWordForm))[0], "");
            MobileWordForm.WhaitTillLoaded();
            WriteDb(contentFolder, DatabaseName.Default(), senses.GroupBy(s => s.headword)
                .Select(g => new MobileWordForm(new Word(g.Key), g.SelectMany(s => s.inflections).Distinct().Select(i => new Word(i)))));

            var subjects = ReadSubjects(source, branding);
            WriteDb(contentFolder, DatabaseName.Create(BRANDING), subjects);
            var group = source.Single(f => f[0] == "group");
            WriteDb(contentFolder, DatabaseName.Create(BRANDING), new[] {new SubjectGroup(new SubjectGroupId(group[1]), group[2], group[3], group[1], subjects.Select(s => s.id).ToList(), 1)});

            var png = BlankPng();
            foreach (var sense in senses.Where(s => s.sense.hasImage))
                WriteFile(contentFolder, ResourceName.SenseImage(sense.sense.id.rawSenseId + ".png"), png);
            foreach (var audio in senses.Select(s => s.sense.britishPhonetic.audioFileId).Distinct())
                WriteFile(contentFolder, ResourceName.WordAudio(audio), SilentMp3());
            foreach (var cover in subjects.Select(s => s.image).Concat(new[] {group[1]}))
            {
                WriteFile(contentFolder, ResourceName.CoursebookCover(cover), png);
                WriteFile(contentFolder, ResourceName.CoursebookCoverBackground(cover), png);
            }
            WriteFile(contentFolder, ResourceName.TranslationServiceLogo(TranslationsServiceName.ExtraTranslation), png);

            var company = Company.Create(source.Single(f => f[0] == "company")[1]);
            WriteFile(contentFolder, company.GetCompanyConfigResource(),
                "{\"practiceButton\": {\"topColor\": \"#4CAF50\", \"bottomColor\": \"#388E3C\"}, \"supportUrl\": \"\", \"surveyUrl\": \"\", \"dictionary\": \"Essential\"}");
            foreach (var image in company.GetResources().Skip(1).Concat(ImageResolutionExt.GetAndroidResolutions().Select(company.GetLogoResource)).Distinct())
                WriteFile(contentFolder, image, png);

            WriteFile(contentFolder, branding.GetCopyrightResourceName(), string.Join("\n", source.Where(f => f[0] == "imprint").Select(f => f[1])) + "\n");
            WriteFile(contentFolder, "Notifications.data", string.Concat(source.Where(f => f[0] == "reminder").Select((f, i) =>
                Json.Serialize(new PushNotificationData(i + 1, f[3], TimeSpan.FromDays(int.Parse(f[2])), (PushNotificationData.Type) Enum.Parse(typeof(PushNotificationData.Type), f[1]), branding)) + "\n")));

            CheckBranding(contentFolder, branding, subjects);
            Console.WriteLine($"Wrote the sample content to {contentFolder}: {senses.Count} senses, {subjects.Count} coursebooks");
        }

        /// <summary>
        /// sense, raw id, headword, part of speech, inflections, definition, examples, German,
        /// French, flags (key, image); lists are separated by ";".
        /// </summary>
        private static Sense ReadSense(string[] f)
        {
            Func<int, string[]> list = i => f[i].Split(';').Select(s => s.Trim()).Where(s => s != "").ToArray();
            var flags = list(9);
            var id = new MobileSenseId(DictionaryName.Essential, f[1]);
            var sense = new MobileSense(id, new HashSet<Phrase> {new Phrase(f[2])}, new HashSet<Pos> {Pos.Get(f[3])}, new Phrase(f[5]), list(4).Select(i => new Phrase(i)),
                flags.Contains("key"), new HashSet<Phrase>(list(6).Select(e => new Phrase(e))), new MobilePhonetic(f[2]), null, flags.Contains("image"), null, null, null, null);
            return new Sense {sense = sense, headword = f[2], inflections = list(4), translations = new Dictionary<Language, string[]> {{Language.GERMAN, list(7)}, {Language.FRENCH, list(8)}}};
        }

        /// <summary>
        /// book, id, title, subtitle, CEFR level, description; then its units: unit, title, raw
        /// sense ids.
        /// </summary>
        private static List<SubjectContent> ReadSubjects(List<string[]> source, PublisherBranding branding)
        {
            var subjects = new List<SubjectContent>();
            for (var i = 0; i < source.Count; i++)
            {
                var book = source[i];
                if (book[0] != "book")
                    continue;
                var units = new Dictionary<string, Tuple<LearningItemId[], LearningItemId[]>>();
                foreach (var unit in source.Skip(i + 1).TakeWhile(f => f[0] == "unit"))
                    units.Add(unit[1], Tuple.Create(unit[2].Split(' ').Select(s => new LearningItemId(new MobileSenseId(DictionaryName.Essential, s))).ToArray(), new LearningItemId[0]));
                subjects.Add(SubjectContent.CreateCoursebookSubject(new SubjectId(book[1]), branding, book[2], book[3], book[5], units, CulturalRegions.RestOfTheWorld | CulturalRegions.CAMENA,
                    false, new[] {(CefrLevel) Enum.Parse(typeof(CefrLevel), book[4])}, EnglishDialect.British, subjects.Count + 1));
            }
            return subjects;
        }

        /// <summary>
        /// One database of a document type, as the server-side indexer wrote it: documents keyed by
        /// the primary key (or id), and for each [Indexed] member its index (key, then the sorted ids
        /// of the documents with that key), count and key files, each sorted as the reader compares.
        /// </summary>
        private static void WriteDb<TDocument>(string contentFolder, DatabaseName database, IEnumerable<TDocument> documents)
        {
            var type = typeof(TDocument);
            var members = type.GetFastType().GetAllInstanceFieldsAndProperties();
            var primaryKey = members.FirstOrDefault(m => m.GetCustomAttribute<PrimaryKey>() != null) ?? members.Single(m => m.Name == "id");
            var docs = documents.Select(d => new {id = primaryKey.GetValue(d).ToString(), doc = (object) d}).ToList();
            var written = new List<ResourceName>();

            foreach (var member in GetIndexedMembers(type))
            {
                var comparer = Comparers.GetComparer(type, TextDbFile.GetIndexedType(member.MemberType));
                var entries = docs.SelectMany(d => Indexables(member.GetValue(d.doc)).Select(v => new {key = JoinPrefixes(v.ToIndexedString()), d.id}))
                    .GroupBy(e => e.key).Select(g => new {g.Key, ids = g.Select(e => e.id).Distinct().OrderBy(id => id, System.StringComparer.Ordinal).ToList()})
                    .OrderBy(e => e.Key, comparer).ThenBy(e => e.Key, System.StringComparer.Ordinal).ToList();
                foreach (var fileType in GetIndexedFileTypes(member).Where(t => t != TextDbFile.FileType.DOCUMENT))
                {
                    var name = TextDbFile.GetFilename(database, type, member.MemberType, fileType);
                    WriteFile(contentFolder, name, string.Concat(entries.Select(e => e.Key
                        + (fileType == TextDbFile.FileType.INDEXED_PROPERTY ? "\t" + string.Join("\t", e.ids) : fileType == TextDbFile.FileType.COUNT ? "\t" + e.ids.Count : "") + "\n")));
                    written.Add(name);
                }
            }
            if (IsDocumentFileUsed(type))
            {
                var name = GetDocumentFileNames(type, database)[0];
                WriteFile(contentFolder, name, string.Concat(docs.OrderBy(d => d.id, System.StringComparer.Ordinal)
                    .Select(d => d.id + "\t" + Json.Serialize(d.doc, s => s.StringEscapeHandling = StringEscapeHandling.EscapeNonAscii) + "\n")));
                written.Add(name);
            }
            if (!new HashSet<ResourceName>(written).SetEquals(GetIndexFileNames(type, database)))
                throw new InvalidOperationException($"The files of {type.Name} differ from what TextDb.GetIndexFileNames names");
        }

        private static IEnumerable<IIndexable> Indexables(object value)
        {
            return value is IIndexable single ? new[] {single} : ((IEnumerable) value).Cast<IIndexable>();
        }

        /// <summary>
        /// Loads the configuration with the app's loader in its strict, unit-test mode, which throws
        /// on a missing required field or an inconsistent SKU, and checks that every coursebook it
        /// lists is in the content.
        /// </summary>
        private static void CheckBranding(string contentFolder, PublisherBranding branding, List<SubjectContent> subjects)
        {
            var merged = Path.Combine(Path.GetTempPath(), "solvovia-" + BRANDING + ".json");
            File.WriteAllBytes(merged, new Content(contentFolder).Read(ConfigPath));
            Platform.isUnitTest = true;
            try
            {
                if (!PublisherBranding.IsEncryptedConfigValid(merged))
                    throw new InvalidOperationException("The branding configuration " + BRANDING + " does not load; see the log");
            }
            finally
            {
                Platform.isUnitTest = false;
                File.Delete(merged);
            }
            var json = File.ReadAllText(Path.Combine(contentFolder, ConfigPath));
            var missing = subjects.Where(s => !json.Contains("\"" + s.id.value + "\"")).ToList();
            if (missing.Any())
                throw new InvalidOperationException("The branding configuration lacks the coursebooks " + string.Join(", ", missing));
        }

        private static void WriteFile(string contentFolder, ResourceName name, string text)
        {
            WriteFile(contentFolder, name, new UTF8Encoding(false).GetBytes(text));
        }

        /// <summary>
        /// Written beside the target and moved over it, so a reader holding the old file keeps it.
        /// </summary>
        private static void WriteFile(string contentFolder, ResourceName name, byte[] bytes)
        {
            var path = Path.Combine(contentFolder, name.value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path + ".part", bytes);
            File.Move(path + ".part", path, true);
        }

        /// <summary>
        /// A 1×1 white PNG.
        /// </summary>
        private static byte[] BlankPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] {0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A});
            Action<string, byte[]> chunk = (kind, data) =>
            {
                var typed = Encoding.ASCII.GetBytes(kind).Concat(data).ToArray();
                png.Write(BigEndian((uint) data.Length));
                png.Write(typed);
                png.Write(BigEndian(AlpCrypto.Crc32.ComputeChecksum(typed)));
            };
            chunk("IHDR", BigEndian(1).Concat(BigEndian(1)).Concat(new byte[] {8, 2, 0, 0, 0}).ToArray());
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[] {0, 255, 255, 255});
            chunk("IDAT", pixels.ToArray());
            chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(uint value) => BitConverter.GetBytes(value).Reverse().ToArray();

        /// <summary>
        /// One silent MPEG-1 layer III frame (128 kbit/s, 44.1 kHz, mono).
        /// </summary>
        private static byte[] SilentMp3()
        {
            var frame = new byte[417];
            new byte[] {0xFF, 0xFB, 0x90, 0xC0}.CopyTo(frame, 0);
            return frame;
        }
    }
}
