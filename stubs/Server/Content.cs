// The local replacement for the app's servers: the sample content folder, read as the resource
// server reads its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;

namespace Server
{
    public class Content
    {
        public readonly string folder;

        public Content(string folder)
        {
            this.folder = Path.GetFullPath(folder);
        }

        /// <summary>
        /// The file's bytes as the app stores them, or null when the content has no such file. A
        /// branding configuration comes merged with its Base.* parents and without its server part,
        /// as the app reads it.
        /// </summary>
        public byte[] Read(ResourceName name)
        {
            var path = PathOf(name);
            if (path == null || !File.Exists(path))
                return null;
            return name.isPublisherConfig ? Encoding.UTF8.GetBytes(MergedConfig(path).ToString()) : File.ReadAllBytes(path);
        }

        private JObject MergedConfig(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            var branding = (JObject) json["branding"];
            var baseName = branding["baseConfiguration"]?.Value<string>();
            branding.Remove("baseConfiguration");
            branding.Remove("server");
            if (baseName == null)
                return json;
            var merged = MergedConfig(Path.Combine(Path.GetDirectoryName(path), PublisherBranding.BASE_FILE_PREFIX + baseName + ".json"));
            merged.Merge(json, new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
            return merged;
        }

        /// <summary>
        /// The path under the content folder; null for a name that would leave it.
        /// </summary>
        public string PathOf(ResourceName name)
        {
            var path = Path.GetFullPath(Path.Combine(folder, name.value.Replace('\\', '/')));
            return path.StartsWith(folder + Path.DirectorySeparatorChar) ? path : null;
        }

        /// <summary>
        /// The records of a TextDb file as key and values; none when the file is missing.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string[]>> Records(ResourceName textDbFile)
        {
            var path = PathOf(textDbFile);
            if (path == null || !File.Exists(path))
                return Enumerable.Empty<KeyValuePair<string, string[]>>();
            return File.ReadLines(path).Where(l => l != "").Select(l => l.Split('\t')).Select(p => new KeyValuePair<string, string[]>(p[0], p.Skip(1).ToArray()));
        }

        /// <summary>
        /// The records of one of the files TextDb.GetIndexFileNames names, by its file name without
        /// ".text", e.g. "MobileTranslation.EnglishToSense" or "MobileTranslation.SenseToTranslation_key".
        /// </summary>
        public IEnumerable<KeyValuePair<string, string[]>> Index<TDocument>(TextDb.DatabaseName database, string indexName)
        {
            return Records(TextDb.GetIndexFileNames(typeof(TDocument), database).Single(n => Path.GetFileName(n.value) == indexName + ".text"));
        }

        public IEnumerable<KeyValuePair<string, string[]>> Documents<TDocument>(TextDb.DatabaseName database)
        {
            return Records(TextDb.GetDocumentFileNames(typeof(TDocument), database)[0]);
        }

        /// <summary>
        /// The dictionaries and their languages, from the MobileDictionary documents.
        /// </summary>
        public IEnumerable<MobileDictionary> dictionaries =>
            Documents<MobileDictionary>(TextDb.DatabaseName.Default()).Select(r => Json.Deserialize<MobileDictionary>(r.Value[0]));

        public MobileSense Sense(DictionaryName dictionary, string rawSenseId)
        {
            var record = Documents<MobileSense>(TextDb.DatabaseName.Create(dictionary)).FirstOrDefault(r => r.Key == rawSenseId);
            return record.Value == null ? null : Json.Deserialize<MobileSense>(record.Value[0]);
        }
    }
}
