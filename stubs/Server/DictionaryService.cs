// The local replacement for the app's servers: the dictionary service (IDictionaryService), which
// translates through the content's dictionaries.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using SolvoVia;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using static SolvoVia.Dictionaries;

namespace Server
{
    public class DictionaryService
    {
        private static readonly Regex wordPattern = new Regex(@"\p{L}+(?:['-]\p{L}+)*");

        private readonly ServerData data;
        private readonly Content content;

        public DictionaryService(ServerData data, Content content)
        {
            this.data = data;
            this.content = content;
        }

        public void SendSearchInput(List<Tuple<DateTime, string>> words, UserId caller)
        {
            data.Append("search-inputs.txt", caller, words);
        }

        public bool SendRequestedWords(List<string> words, UserProfileData userProfile)
        {
            data.Append("requested-words.txt", userProfile.registrationData.userId, words);
            return true;
        }

        /// <summary>
        /// Word by word: each word the content knows in the source language becomes the first
        /// translation of its first sense; other words stay. Without a source language, the
        /// language that knows most of the words is taken, English on a tie.
        /// </summary>
        public TextTranslationResult TranslateText(string inputText, Language textLanguage, Language targetLanguage)
        {
            var words = wordPattern.Matches(inputText).Select(m => m.Value).ToList();
            var source = textLanguage != Language.NULL ? textLanguage
                : new[] {Language.ENGLISH}.Concat(content.dictionaries.SelectMany(d => d.supportedLanguages)).Distinct()
                    .OrderByDescending(l => words.Count(w => Senses(l, w).Any())).First();
            var target = targetLanguage != Language.NULL && targetLanguage != source ? targetLanguage : source == Language.ENGLISH ? source : Language.ENGLISH;
            var translated = wordPattern.Replace(inputText, m =>
            {
                var translation = Senses(source, m.Value).Select(s => Translation(s, target)).FirstOrDefault(t => t != null) ?? m.Value;
                return char.IsUpper(m.Value[0]) ? char.ToUpper(translation[0]) + translation.Substring(1) : translation;
            });
            return new TextTranslationResult(translated, source, target, TranslationsServiceName.ExtraTranslation);
        }

        public byte[] GetTranslationServiceLogo(TranslationsServiceName serviceName, ImageResolution resolution)
        {
            return content.Read(ResourceName.TranslationServiceLogo(serviceName, resolution)) ?? content.Read(ResourceName.TranslationServiceLogo(serviceName))
                   ?? throw new Refusal(HttpStatusCode.NotFound, "No logo for " + serviceName);
        }

        public byte[] GetDictionaryPartnerLogo(DictionaryPartner dictionaryPartner, ImageResolution resolution)
        {
            return content.Read(ResourceName.DictionaryPartnerLogo(dictionaryPartner, resolution)) ?? content.Read(ResourceName.DictionaryPartnerLogo(dictionaryPartner))
                   ?? throw new Refusal(HttpStatusCode.NotFound, "No logo for " + dictionaryPartner);
        }

        /// <summary>
        /// The senses a word names: English through the headwords and inflections of the senses,
        /// other languages through their translations.
        /// </summary>
        private IEnumerable<MobileSenseId> Senses(Language language, string word)
        {
            foreach (var dictionary in content.dictionaries.Where(d => d.supportedLanguages.Contains(language)))
            {
                var index = language == Language.ENGLISH
                    ? content.Index<MobileSense>(TextDb.DatabaseName.Create(dictionary.id), "MobileTranslation.EnglishToSense")
                    : content.Index<MobileTranslation>(TextDb.DatabaseName.Create(dictionary.id, language), "MobileTranslation.TranslationToSense");
                foreach (var record in index.Where(r => string.Equals(r.Key.Split('|')[0], word, StringComparison.OrdinalIgnoreCase)))
                    foreach (var rawId in record.Value)
                        yield return new MobileSenseId(dictionary.id, rawId);
            }
        }

        private string Translation(MobileSenseId sense, Language language)
        {
            if (language == Language.ENGLISH)
                return content.Sense(sense.dictionary, sense.rawSenseId)?.GetHeadwords(EnglishDialect.British).FirstOrDefault()?.value;
            return content.Index<MobileTranslation>(TextDb.DatabaseName.Create(sense.dictionary, language), "MobileTranslation.SenseToTranslation_key")
                .Select(r => r.Key.Split('|')).Where(p => p[0] == sense.rawSenseId).Select(p => p[1]).FirstOrDefault();
        }
    }
}
