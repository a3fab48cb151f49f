// The local replacement for the app's servers: the resource server (IResourceServer) over the
// sample content.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Dictionary;
using SolvoVia.ServerApi;
using static SolvoVia.Dictionaries;

namespace Server
{
    public class ResourceService
    {
        private readonly Content content;

        public ResourceService(Content content)
        {
            this.content = content;
        }

        /// <summary>
        /// Sizes and hash of each queried file the content has; the others are left out.
        /// </summary>
        public RemoteResourceMetadata[] GetResourceMetadata(PublisherBranding branding, HashSet<ResourceName> queriedResourceNames)
        {
            return queriedResourceNames.Select(name => new {name, plain = content.Read(name)}).Where(f => f.plain != null)
                .Select(f => new RemoteResourceMetadata(f.name, Pack(f.plain).Length, f.plain.Length, AlpCrypto.Md5Hash(new MemoryStream(f.plain))))
                .ToArray();
        }

        /// <summary>
        /// The file compressed, then encrypted, as the app's download unpacks it.
        /// </summary>
        public byte[] GetResourceStream(ResourceName name)
        {
            return Pack(Existing(name));
        }

        public byte[] GetMediaStream(ResourceName name)
        {
            return Existing(name);
        }

        /// <summary>
        /// The sense's picture, named after its raw id; a culturally sensitive one ends in _camena
        /// where the content has it.
        /// </summary>
        public byte[] GetSensePictureStream(MobileSenseId mobileSenseId, bool culturalSensitive)
        {
            var sensitive = culturalSensitive ? content.Read(ResourceName.SenseImage(mobileSenseId.rawSenseId + "_camena.png")) : null;
            return sensitive ?? Existing(ResourceName.SenseImage(mobileSenseId.rawSenseId + ".png"));
        }

        /// <summary>
        /// Per language, the words the given dictionaries hold: English headwords and inflections,
        /// and the translations of every other language.
        /// </summary>
        public Dictionary<Language, int> GetLanguagesWordsCount(HashSet<DictionaryName> dictionaryOrigins)
        {
            var counts = new Dictionary<Language, int>();
            foreach (var dictionary in content.dictionaries.Where(d => dictionaryOrigins.Contains(d.id)))
                foreach (var language in dictionary.supportedLanguages)
                {
                    var words = language == Language.ENGLISH
                        ? content.Index<MobileSense>(TextDb.DatabaseName.Create(dictionary.id), "MobileTranslation.EnglishToSense")
                        : content.Index<MobileTranslation>(TextDb.DatabaseName.Create(dictionary.id, language), "MobileTranslation.TranslationToSense");
                    counts[language] = counts.GetValueOrDefault(language) + words.Select(r => r.Key.Split('|')[0].ToLowerInvariant()).Distinct().Count();
                }
            return counts;
        }

        private byte[] Existing(ResourceName name)
        {
            return content.Read(name) ?? throw new Refusal(HttpStatusCode.NotFound, "No such resource: " + name);
        }

        private static byte[] Pack(byte[] plain)
        {
            using (var packed = new MemoryStream())
            {
                new MemoryStream(plain).Compress().Encrypt().CopyTo(packed);
                return packed.ToArray();
            }
        }
    }
}
