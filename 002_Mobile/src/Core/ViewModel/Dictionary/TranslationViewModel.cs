/*
 * Translation pairs a language with its translation strings. TranslationViewModel exposes the flag
 * image for that language and a description that joins the strings with ", ", so "dog" and "hound"
 * become "dog, hound".
 */
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using Mobile.Core.Tools;

namespace Mobile.Core.ViewModel.Dictionary
{
	public class Translation
	{
		public Language Language { get; set; }

		public System.Collections.Generic.IEnumerable<TranslationString> Translations { get; set; }

		public Translation (Language language, System.Collections.Generic.IEnumerable<TranslationString> translations)
		{
			Language = language;
			Translations = translations;
		}
	}

	public class TranslationViewModel : IndexedViewModel<Translation>
	{
		public TranslationViewModel (Translation model, IndexPath indexPath) : base (model, indexPath)
		{
		}

		public Mobile.Tools.File FlagImageFile { 
			get { 
				return Mobile.Tools.File.FromPath (Mobile.Core.Model.Language.GetFlagImagePath (Model.Language));
			}
		}

		public string Description {
			get {
				// Each TranslationString is turned into text by its ToString.
				return string.Join (", ", Model.Translations);
			}
		}
	}
}
