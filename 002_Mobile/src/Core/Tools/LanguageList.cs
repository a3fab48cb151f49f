/*
 * Builds language pick lists from the languages that the app configuration makes available. One
 * list drops English and OTHER and sorts by name. The other puts languages matching the device
 * culture's two-letter code first, then the rest by name, then OTHER last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries;
using Mobile.Core.Model;
using Mobile.Model;
using System.Globalization;
using Mobile.Dictionary;
using Mobile.Tools;
using Language = Mobile.Core.Model.Language;

namespace Mobile.Core.Tools
{
	public class LanguageList
	{
		private static string SortingStrategy(Language language) {
			return language.Name;
		}

		public static List<Language> GetOrderedAlphabeticalWithoutEnglish()
		{
			var languages = new List<Language>();

			foreach (var key in Mobile.Tools.Application.mobileConfig.availableLanguages)
			{
				if (key == SolvoVia.Dictionaries.Language.ENGLISH ||
				    key == SolvoVia.Dictionaries.Language.OTHER) {
					continue;
				}

				// Configured keys for which Language.Create returns null are left out.
				if(Language.Create (key) != null) {
					languages.Add (Language.Create (key));
				}
		
			}

			return languages.OrderBy(SortingStrategy).ToList();
		}

		public static List<Language> GetRelevantOrderedAlphabeticalWithoutEnglish ()
		{
			var relevantLanguages = CreateRelevantLanguages ();

			var otherLanguages = GetOrderedAlphabeticalWithoutEnglish().ToHashSet();
			// Removing the relevant languages here keeps each one from appearing twice in the
			// result.
			otherLanguages.RemoveRange(relevantLanguages);

			var restLanguage = otherLanguages.OrderBy (SortingStrategy);

			relevantLanguages.AddRange (restLanguage);
			relevantLanguages.Add (Language.Create (SolvoVia.Dictionaries.Language.OTHER));

			return relevantLanguages;
		}

		static bool IsRelevantLanguage()
		{
			return CreateRelevantLanguages ().Count > 0;
		}

		static List<Language> CreateRelevantLanguages()
		{
			// Two-letter ISO code of the current culture, e.g. "de", compared against each key's
			// ISO codes. This list does not exclude English or OTHER.
			var currentLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

			var languageList = new List<Language> ();

			foreach (var key in Mobile.Tools.Application.mobileConfig.availableLanguages)
			{
				var codes = key.IsoCodes ();
				if (codes.Contains(currentLanguage) && Language.Create(key) != null)
				{
					languageList.Add (Language.Create (key));
				}
			}

			return languageList.OrderBy (SortingStrategy).ToList();
		}
	}
}
