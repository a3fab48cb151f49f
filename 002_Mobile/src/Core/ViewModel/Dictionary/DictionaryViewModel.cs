/*
 * Holds the dictionary screen's state: the search string, the chosen languages, the flags that
 * mark them as changed, and the results of word search and text translation. FetchModels creates
 * the DictionaryApi once on a background task. FetchModelsPartialy then streams search batches
 * into the list through Reload. The Set methods raise change flags that IsFilteringNeeded reads
 * and FetchModelsPartialy clears. TranslateByGoogle updates the language properties and records
 * the service whose logo GetServiceImageFile fetches. ExamplesViewModel loads a sense's examples
 * in the user's English dialect.
 */
using System;
using System.Threading.Tasks;
using Mobile.Model;
using MobileBackend.UserData;
using Mobile.Core.Model;
using Mobile.Core.ViewModel.Dictionary;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Tools;
using static SolvoVia.Dictionaries;
using MobileBackend.DictionaryApi;
using Mobile.Tools;
using Language = SolvoVia.Dictionaries.Language;

namespace Mobile.Core.ViewModel.Dictionary
{
    public class DictionaryViewModel : ListViewModel<UiPattern, WordViewModel>
    {
        /// <summary>
        /// Keeps its default enum value until a translation returns a result.
        /// </summary>
        private SolvoVia.Dictionary.TranslationsServiceName translationService;

        private bool FetchOnlyActive { get; set; }

        private IEnumerable<Mobile.Core.Model.Language> Languages { get; set; }

		private DictionaryApi Dictionary { get; set; }

		public string FilterString { get; private set; } = string.Empty;

        public string GTFilterString { get; private set; } = string.Empty;

      	/// <summary>
      	/// The three flags are raised by the Set methods only when a value really differs.
      	/// IsFilteringNeeded reads them together.
      	/// </summary>
      	bool IsFilterChanged { get; set; }

		public bool IsLanguagesChanged { get; set; }

		private bool IsSearchWordChanged { get; set; }

        public WordViewModel BilingualWordViewModel { get; set; }

        /// <summary>
        /// Copies the sequence into a new list, so the lazy Select passed by the public
        /// constructors runs once and later changes to the caller's sequence are not seen.
        /// </summary>
        private DictionaryViewModel(IEnumerable<Mobile.Core.Model.Language> languages)
        {
            this.Languages = new List<Mobile.Core.Model.Language>(languages);

            if (LanguagesViewModel == null)
            {
                LanguagesViewModel = new LanguagesViewModel(LanguagesViewModelMode.Regular);
            }
        }

        public LanguagesViewModel LanguagesViewModel;

        public Language UserInputLanguage { get; set; }

        public Language TargetLanguage { get; set; }

        public Language SecondTargetLanguage { get; set; }

        public string TranslatedText { get; set; }

        public bool ForcedSourceLanguage { get; set; }

        /// <summary>
        /// Filters by the languages stored in the user profile.
        /// </summary>
        public DictionaryViewModel() : this(UserProfile.GetUserLanguages().Select(x => Mobile.Core.Model.Language.Create(x)))
        {
		}

		/// <summary>
		/// Limits the languages to English and builds the bilingual word view at the first index
		/// path.
		/// </summary>
		public DictionaryViewModel(UiPattern pattern) : this(new[] { Language.ENGLISH }.Select(x => Mobile.Core.Model.Language.Create(x))) 
        {
            BilingualWordViewModel = new WordViewModel(pattern, IndexPath.Zero);
        }

        protected override async Task<List<UiPattern>> FetchModels()
        {
			// The API is built once and reused. FetchModelsPartialy and CancelSearch use this
			// instance.
			if (Dictionary == null)
			{
				var dictionary = await Task.Factory.StartNew(() => new DictionaryApi());
				Dictionary = dictionary;
			}

            // Search results come in through FetchModelsPartialy, not from this fetch.
            return new List<UiPattern>();
        }

        public enum FilterMode
        {
            None,
            Topics,
            Filters
        }

        /// <summary>
        /// Topics needs both the preference and at least one topic; with the preference on and no
        /// topics the mode is None; with it off the mode is Filters.
        /// </summary>
        public FilterMode GetFilterMode
        {
            get
            {
                if (Preferences.ShowDictionaryTopics())
                {
                    if (DictionaryApi.GetTopics().Any())
                    {
                        return FilterMode.Topics;
                    }
                    else
                        return FilterMode.None;
                } else
                return FilterMode.Filters;
            }
        }

        public bool WordsNotFound()
        {
            // An empty result for an empty query does not count as not found.
            return Models.Count == 0 && !String.IsNullOrEmpty(FilterString);
        }

        public async Task InitializeModels()
        {
			await FetchAsync();
        }

		public void CancelSearch()
		{
			Dictionary?.CancelSearch();
		}

		public async Task FetchModelsPartialy(Action<List<UiPattern>> completion)
		{
            // Clearing the flags first means IsFilteringNeeded stays false until a Set method
            // changes something again.
            ClearChangesFlags();

            var allPatterns = new List<UiPattern>();

            // The callback can run once per batch. For batches of 5 and then 3 patterns, Reload
            // gets 5 and then all 8, while completion gets only the 5 and then the 3.
            await Dictionary?.Search(FilterString, (patterns) =>
            {
                System.Diagnostics.Debug.WriteLine($"GOT LIST WITH {patterns.Count} for query '{FilterString}'");
                allPatterns.AddRange(patterns);

                Reload(allPatterns);
                completion?.Invoke(patterns);

            }, null);
		}

        public void SetFilterLanguages(IEnumerable<Mobile.Core.Model.Language> languages)
        {
            // SequenceEqual depends on order, so the same languages in a new order still count as
            // a change.
            if (!Languages.SequenceEqual(languages))
            {
                Languages = new List<Mobile.Core.Model.Language>(languages);
                IsLanguagesChanged = true;
            }
        }

        public void SetFilterString(string filterString)
        {
            if (FilterString != filterString)
            {
                FilterString = filterString;
                IsSearchWordChanged = true;
            }
        }

		public bool IsFilteringNeeded()
		{
			return IsFilterChanged || IsSearchWordChanged || IsLanguagesChanged;
		}

        public Task RequestWord(string word)
        {
            return DictionaryApi.RequestWord(word);
        }

        private void ClearChangesFlags()
        {
            IsFilterChanged = false;
            IsSearchWordChanged = false;
            IsLanguagesChanged = false;
        }

        public void SetGTFilterString(string filterString)
        {
            if (GTFilterString != filterString)
            {
                GTFilterString = filterString;
                // Shares the search-word flag with SetFilterString, so either string change makes
                // IsFilteringNeeded true.
                IsSearchWordChanged = true;
            }
        }

        public async Task TranslateByGoogle(Action completion, bool forceInpulLanguage, bool forceTargetLanguage)
        {
            // A language that is not forced goes as Language.NULL, so the service picks it itself.
            var result = await DictionaryApi.TranslateText(FilterString, forceInpulLanguage ? UserInputLanguage : Language.NULL, forceTargetLanguage ? TargetLanguage : Language.NULL);

            TranslatedText = result != null ? result.translatedText : String.Empty;
            // True only when the caller forced the source and a source language is set.
            ForcedSourceLanguage = forceInpulLanguage && UserInputLanguage != Language.NULL;

            // With no result, the languages and the service stay as they were and TranslatedText
            // is empty; completion runs either way.
            if (result != null)
            {
                translationService = result.serviceName;
                LanguagesViewModel.AutoDetectLanguage = forceInpulLanguage ? UserInputLanguage : Language.NULL;
                TargetLanguage = result.translationLanguage;
                SecondTargetLanguage = DictionaryApi.GetSecondTranslationLanguage(result);
                // The detected source language replaces the user's input language.
                UserInputLanguage = result.detectedSourceLanguage;
            }
            completion?.Invoke();
        }

        public void SwitchGTTargetLanguages()
        {
            // With fewer than three selected languages this does nothing. It assigns the second
            // target and leaves SecondTargetLanguage as it is.
            if (LanguagesViewModel.SelectedModels.Count < 3)
                return;

            TargetLanguage = SecondTargetLanguage;
        }

        public enum WordTranslateResult
        {
            Success,
            RequestWord,
            NotSupported,
            AddToDictionary
        }

        public WordViewModel GetGTWordViewModel(UiPattern pattern)
        {
            return new WordViewModel(pattern, IndexPath.Zero);
        }

        public async Task<string> GetServiceImageFile(SolvoVia.Common.ImageResolution resolution)
        {
            string res = string.Empty;
            try
            {
                // Any failure gives an empty string instead of a logo path.
                res = await DictionaryApi.GetTranslationServiceLogo(translationService, resolution);
            }
            catch (Exception)
            {
            }
            return res;
        }

        public bool IsSupportedLanguage(Language language)
        {
            // Checks every known language, not only the selected ones.
            var result = LanguagesViewModel.Models.FirstOrDefault(x => x.Type == language);

            return result != null;
        }

        public WordTranslateResult TryGetSense(string word, Language language, out UiPattern uiPattern)
        {
            uiPattern = DictionaryApi.CreateUiPattern(word, language);

            // uiPattern is set even when the result is not Success.
            if (uiPattern != null && uiPattern.uiSenses.Count > 0)
            {
                return WordTranslateResult.Success;
            }
            else
            {
                // A selected language gives RequestWord, a known but unselected one gives
                // AddToDictionary, and anything else gives NotSupported.
                var result = LanguagesViewModel.Models.FirstOrDefault(x => x.Type == language);
                var langResult = LanguagesViewModel.SelectedModels.FirstOrDefault(x => x.Type == language);
                if (langResult != null)
                    return WordTranslateResult.RequestWord;
                else if (result != null)
                    return WordTranslateResult.AddToDictionary;

                return WordTranslateResult.NotSupported;
            }
        }
    }

    #region Examples

    public class Example
	{
		public string Name { get; set; }
		public string Description { get; set; }
    }

    public class ExampleViewModel : IndexedViewModel<Example>
    {
        public ExampleViewModel(Example model, IndexPath indexPath) : base(model, indexPath)
        {
            
        }
    }

    public class ExamplesViewModel : ListViewModel<Example, ExampleViewModel>
    {
        public SolvoVia.Dictionary.MobileSense Sense { get; private set; }

        public ExamplesViewModel(SolvoVia.Dictionary.MobileSense sense)
        {
            this.Sense = sense;
        }

        protected override System.Threading.Tasks.Task<List<Example>> FetchModels()
        {
            return Task.Factory.StartNew(() =>
            {
                // Runs on a background task; each example's value becomes the Description, with an
                // empty Name.
                return Sense.GetExamples(UserProfile.Retrieve().GetEnglishDialect()).Select(x => new Example { Name = "", Description = x.value }).ToList();
            });
        }

    }  

    #endregion


}
