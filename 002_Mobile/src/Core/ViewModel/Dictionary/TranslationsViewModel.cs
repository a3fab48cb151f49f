/*
 * Lists the translations of one sense into the user's other purchased languages. The plain
 * constructor makes FetchModels compute them. The hint constructor takes a ready list, and
 * FetchModels then returns that list unchanged. To compute them, the fetch builds translation
 * origins from the sense's dictionary and the available translation-service languages, then
 * queries each purchased language except the filtered one. The work runs as a background task.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using SolvoVia.Common;
using System.Linq;
using SolvoVia.Dictionary;
using Mobile.Core.Tools;
using static SolvoVia.Dictionaries;
using MobileBackend.UserData;
using Mobile.Tools;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class TranslationsViewModel : ListViewModel<Translation, TranslationViewModel>
	{
		private MobileSense Sense { get; set; }

		public Language FilteredLanguage{ get; set; }

		private bool IsTranslationFromHint { get; set; }

		/// <summary>
		/// The default message comes from a localized resource. Callers can overwrite it because it
		/// is a public field.
		/// </summary>
		public string TranslationUnavailableMessage = Mobile.Tools.Localized.Dictionary.TranslationAvailable;
		public TranslationsViewModel (MobileSense sense, Language filteredLanguage)
		{
			Sense = sense;
			FilteredLanguage = filteredLanguage;
		}

		public TranslationsViewModel (MobileSense sense, Language filteredLanguage, List<Translation> translations)
		{
			Sense = sense;
			FilteredLanguage = filteredLanguage;
			// This flag makes FetchModels return the given list instead of querying languages.
			IsTranslationFromHint = true;

			Translations = new List<Translation> ();
			// A null list becomes an empty list, so the fetch yields no rows instead of null.
			if (translations != null) {
				Translations.AddRange (translations);
			}
		}

		private List<Translation> Translations;

		public bool IsTranslationAvailable {
			get {
				return UserProfile.publisherBranding.config.freemium.IsTranslationAvailable (Sense);
			}
		}

		protected override Task<List<Translation>> FetchModels ()
		{
			return Task.Factory.StartNew (() => {
				if (IsTranslationFromHint) {
					return Translations;
				}
				var uniqueLanguages = UserProfile.GetUserLanguages (UserProfile.LanguageType.ONLY_PURCHASED);

				var origins = MobileTranslation.TranslationsOrigins.Create (new[] { Sense.dictionary }, UserProfile.GetAvailableTranslationServiceLanguages ());

				var translations = new List<Translation> ();

				// Except also drops duplicate languages, so each language is queried at most once.
				foreach (var uniqueLanguage in uniqueLanguages.Except (new[] { FilteredLanguage })) {

					var translation = new Translation (uniqueLanguage, Sense.GetTranslations (origins, uniqueLanguage).Select (t => t.translationString));

					// A language whose lookup yields nothing, or only null strings, is left out of
					// the list.
					if (translation.Translations.Any (tranString => tranString != null)) {
						translations.Add (translation);
					}
				}

				return translations;
			}); 
		}
	}
}
