/*
 * Builds a link to a Wikipedia article in a given language, or an empty value. The language must
 * have a code in the map, and the Wikipedia dictionary must hold a translation that matches the
 * text. The map is the ISO-code table inverted, then adjusted in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using JetBrains.Annotations;

namespace SolvoVia.Dictionary
{
	public class WikipediaUrl : StringHungarianBase<WikipediaUrl>
	{
		/// <summary>
		/// Inverts the ISO code map from code to language into language to code.
		/// </summary>
		public static readonly Dictionary<Language, string> languagesToWikiCodesMap = new Dictionary<string, Language>(LanguageUnility.languageIsoCodesToJallatiaMap).ToDictionary(kp => kp.Value, kp => kp.Key);
		static WikipediaUrl()
		{
			// Add throws if a key is already present, while the indexer assignments below
			// overwrite.
			languagesToWikiCodesMap.Add(Language.SIMPLIFIED_CHINESE, "zh");
			languagesToWikiCodesMap.Add(Language.ORTHODOX_CHINESE, "zh");
			languagesToWikiCodesMap[Language.HEBREW] = "he";
			languagesToWikiCodesMap[Language.JAVANESE] = "jv";

			languagesToWikiCodesMap.Remove(Language.FRISIAN);
			languagesToWikiCodesMap.Remove(Language.HAITIAN_CREOLE);
			languagesToWikiCodesMap.Remove(Language.HEBREW);
			languagesToWikiCodesMap.Remove(Language.HMONG);
			languagesToWikiCodesMap.Remove(Language.KYRGYZ);
			languagesToWikiCodesMap.Remove(Language.MYANMAR_BURMESE);
			languagesToWikiCodesMap.Remove(Language.NYANJA_CHICHEWA);
			languagesToWikiCodesMap.Remove(Language.PUNJABI);
			languagesToWikiCodesMap.Remove(Language.SINHALA_SINHALESE);
		}

		[UsedImplicitly]
		public WikipediaUrl()
		{
		}

		WikipediaUrl(string url) : base(url)
		{
		}

		public bool isEmpty => value.IsNullOrEmpty();

		public static WikipediaUrl Get(TranslationString translation, Language language)
		{
			// Restricts the lookup to Wikipedia-origin translations in this one language.
			var translationOrigins = MobileTranslation.TranslationsOrigins.Create(new[] { DictionaryName.Wikipedia }, new[] { language });
			var translations = MobileTranslation.ByTranslation(translationOrigins, (string) translation, false, false).ToList();
			return new WikipediaUrl(languagesToWikiCodesMap.ContainsKey(language) && translations.Any(n => string.Equals(n.translation.value, translation.value, StringComparison.OrdinalIgnoreCase)) ? "https://" + languagesToWikiCodesMap[language] + ".wikipedia.org/wiki/" + Uri.EscapeUriString((string) translation) : "");
		}
	}

}
