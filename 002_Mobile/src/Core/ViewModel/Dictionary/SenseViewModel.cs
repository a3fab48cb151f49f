/*
 * Presents one dictionary sense to the UI: its headword, definition, part of speech,
 * transcription, topics, picture, audio and practice state. Static text comes straight from the
 * wrapped UiSense. Practice status, learning progress, translations and subject-unit titles are
 * loaded by FetchAsync into private fields, and several properties read those fields later. Adding
 * to or removing from practice goes through the LearningItemId, or through the practice session
 * when one was supplied. The cached status is then re-fetched so that IsPracticing and the button
 * title and color follow the change. Freemium settings from the user profile decide whether the
 * practice button is enabled and which banners are shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Tools;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.ViewModel.Practice;
using Mobile.Core.Model;
using Mobile.Banners;
using Mobile.Tools;
using SolvoVia;
using SolvoVia.Common;
using static SolvoVia.Dictionaries;
using SolvoVia.Dictionary;
using MobileBackend.Common;
using MobileBackend.DictionaryApi;
using static MobileBackend.MobileFeedbackApi;
using MobileBackend.UserData;
using SolvoVia.Configuration;
using SolvoVia.Content;
using SolvoVia.Nlp;
using System.Collections.Generic;
using UiSense = MobileBackend.DictionaryApi.UiPattern.UiSense;
using Language = SolvoVia.Dictionaries.Language;

namespace Mobile.Core.ViewModel.Dictionary
{
    public class SenseViewModel : IndexedViewModel<UiSense>
    {
        public enum SenseViewType
        {
            Dictionary,
            RemoveWord
        }

        /// <summary>
        /// Filled by FetchLearningProgress and null until then, so LearnProgress, ReviewProgress
        /// and their titles need that fetch to have completed first.
        /// </summary>
        LearningItemProgress _LearningItemProgress;
        /// <summary>
        /// Set by FetchProgressStatus and re-read after every add or remove; IsPracticing,
        /// IsLearning and IsInReview all derive from it.
        /// </summary>
        UiProgressStatus _ProgressStatus;
        /// <summary>
        /// Cache for GetSubjectUnitsTitles; once it is non-null, later calls return it without
        /// querying the units again.
        /// </summary>
        string _SubjectUnitTitle;

        public int FreeWordsRemained
        {
            get
            {
                return UserProfile.GetFreeWordsRemaining();
            }
        }

        /// <summary>
        /// Shows the remaining-count message only when the essential add-to-practice feature is
        /// unavailable; otherwise it returns an empty string.
        /// </summary>
        public String TrialWordsRemainedText
        {
            get
            {
                if (!essentialAddToPractice.IsAvailable())
                {
                    return SolvoVia.Common.Localization.Translate("You can add {0} more words to your Personal Dictionary", FreeWordsRemained);
                }

                return "";
            }
        }

        public bool IsAddToPracticeAvailable
        {
            get
            {
                return Model.sense.canAddToPractice;
            }
        }

        /// <summary>
        /// Needs both the freemium/practice enablement and the sense's own canAddToPractice flag,
        /// so either one alone disables the switch.
        /// </summary>
        public bool IsAddToPracticeSwitchEnabled
        {
            get
            {
                return PracticeButtonEnabled && Model.sense.canAddToPractice;
            }
        }

        static PublisherBrandingConfiguration.Freemium freemium
        {
            get
            {
                return UserProfile.publisherBranding.config.freemium;
            }
        }

        static PublisherBrandingConfiguration.Freemium.EssentialAddToPractice essentialAddToPractice
        {
            get
            {
                return freemium.essentialAddToPractice;
            }
        }

        /// <summary>
        /// Set only by the session constructor; when present, RemoveFromPractice goes through the
        /// session instead of the learning item directly.
        /// </summary>
        PracticeSession Session { get; set; }
        /// <summary>
        /// Set by the session and translations constructors; while it is true, BannerNeeded returns
        /// false for every position.
        /// </summary>
        public bool IsExercise { get; set; }

        public TranslationsViewModel translationsViewModel;

        private SenseViewModel()
        {
        }

        /// <summary>
        /// Every other constructor chains here, so each instance gets an English
        /// TranslationsViewModel and an Origin built from the sense's dictionary.
        /// </summary>
        public SenseViewModel(UiSense sense, IndexPath indexPath)
            : base(sense, indexPath)
        {
            translationsViewModel = new TranslationsViewModel(Model.sense, Language.ENGLISH);
            Origin = new DictionaryForUISensesFeature(sense.senseId.dictionary);
        }

        public SenseViewModel(UiSense sense)
            : this(sense, IndexPath.Zero)
        {

        }

        public SenseViewModel(UiSense sense, PracticeSession session)
            : this(sense, IndexPath.Zero)
        {
            Session = session;
            IsExercise = true;
        }

        /// <summary>
        /// Replaces the TranslationsViewModel built by the chained constructor with one seeded from
        /// the supplied translations.
        /// </summary>
        public SenseViewModel(UiSense sense, List<Translation> translations)
            : this(sense, IndexPath.Zero)
        {
            IsExercise = true;
            translationsViewModel = new TranslationsViewModel(Model.sense, Language.ENGLISH, translations);
        }

        public DictionaryForUISensesFeature Origin { get; set; }

        public string FetchedSubjectUnitTitle
        {
            get
            {
                return _SubjectUnitTitle;
            }
        }

        public LearningItemId LearningItemId
        {
            get
            {
                return Model.learningItemId;
            }
        }

        public float LearnProgress
        {
            get
            {
                return (float)_LearningItemProgress.GetLearnProgress();
            }
        }

        public float ReviewProgress
        {
            get
            {
                return (float)_LearningItemProgress.GetReviewProgress();
            }
        }

        public string LearnProgressTitle
        {
            get
            {
                // The "P" specifier multiplies the fraction by 100 and uses the en-US number
                // format returned by PercentZeroDigits; for example, 0.5 is shown as 50 percent
                // after the localized title and a space.
                return Localized.Dictionary.LearnProgressTitle + " " + LearnProgress.ToString("P", new System.Globalization.CultureInfo("en-US").PercentZeroDigits().NumberFormat);
            }
        }

        public string ReviewProgressTitle
        {
            get
            {
                return Localized.Dictionary.ReviewProgressTitle + " " + ReviewProgress.ToString("P", new System.Globalization.CultureInfo("en-US").PercentZeroDigits().NumberFormat);
            }
        }


        public string[] Synonyms
        {
            get
            {
                return Model.sense.synonyms.Select(x => x.value).ToArray();
            }
        }

        public string[] Collocations
        {
            get
            {
                return new string[] { };
            }
        }

        public string Transcriptions
        {
            get
            {
                var transcription = Model.sense.GetTranscription(UserProfile.Retrieve().GetEnglishDialect());
                // Wraps a non-empty transcription in brackets, so "abc" becomes "[abc]"; a null or
                // empty value is passed through unchanged.
                return transcription.IsNullOrEmpty() ? transcription : String.Format("[{0}]", transcription);
            }
        }

        /// <summary>
        /// Runs the four loads one after another, each awaited before the next starts, so status
        /// and progress are ready before translations and unit titles are fetched.
        /// </summary>
        public async Task FetchAsync()
        {
            await FetchProgressStatus();
            await FetchLearningProgress();
            await translationsViewModel?.FetchAsync();
			await GetSubjectUnitsTitles();
        }

		public async Task<string> LoadImageAsync()
		{
			return await MobileResourceDownload.GetSensePicture(Model.sense);
		}

        /// <summary>
        /// Any exception from the logo lookup is swallowed and an empty string is returned, so
        /// callers must treat "" as no logo.
        /// </summary>
        public async Task<string> GetPartnerLogoImageFile(ImageResolution resolution)
        {
            string res = string.Empty;
            try
            {
                res = await Model.sense.GetDictionaryPartnerLogo(resolution);
            }
            catch (Exception)
            {

            }
            return res;
        }

        public string IndexPathDescription
        {
            get
            {
                // Turns the zero-based row into a one-based label: row 0 gives "1".
                return String.Format("{0}", IndexPath.Row + 1);
            }
        }

        public bool ShowTechnicalTermLabel
        {
            get
            {
                // Only senses whose origin is the Iate dictionary show the technical-term label.
                return Origin.Origin == DictionaryName.Iate;
            }
        }

        public String Definition
        {
            get
            {
                return Model.sense.GetDefinition(UserProfile.Retrieve().GetEnglishDialect());
            }
        }

        public String WordSingular
        {
            get
            {
                // Lists the headwords for the user's English dialect, one per line.
                return string.Join(Environment.NewLine, Model.sense.GetHeadwords(UserProfile.Retrieve().GetEnglishDialect()).Select(ph => ph.value));
            }
        }

        public String WordInflections
        {
            get
            {
                return string.Join(", ", Model.sense.GetWordInflections(UserProfile.Retrieve().GetEnglishDialect()));
            }
        }

        public String WordPOS
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                // Skips null or empty parts of speech, and the trim removes the trailing
                // separator: ["noun", "", "verb"] gives "noun, verb".
                foreach (var pp in Model.sense.paperPos.Where(pp => !pp.IsNullOrEmpty()))
                    sb.Append(pp + ", ");

                return sb.ToString().TrimEnd(new[] {',', ' '});
            }
        }

        /// <summary>
        /// Plays recorded audio for the user's dialect when the model has any. If there is no
        /// audio, or loading it fails, the headword text is spoken through text-to-speech instead.
        /// </summary>
        public async Task PlayAudio(Action<File> player, ITextToSpeech textToSpeech)
        {
            if (Model.HasAudio())
            {
                try
                {
                    // Reading t.Result inside the continuation rethrows a failed download, which
                    // faults the awaited task and sends control to the text-to-speech fallback
                    // below.
                    var file = await Model.GetAudioFile(UserProfile.Retrieve().GetEnglishDialect()).ContinueWith(t => File.FromPath(t.Result));
                    player?.Invoke(file);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                    textToSpeech.Speak(WordSingular, null);
                }
            }
            else
            {
                textToSpeech.Speak(WordSingular, null);
            }
        }

        public String TopicsString
        {
            get
            {
                // subjectDomains may be null; the null-conditional then leaves topicDomains null,
                // which the next check handles.
                var topicDomains = Model.sense.subjectDomains?.Select(domain => DictionaryTopic.Create(domain).Name);
                if (topicDomains == null || topicDomains.Count() == 0)
                {
                    return "";
                }

                // Two topics "A" and "B" give " (A, B)"; the leading space lets the result be
                // appended directly after other text.
                return " (" + string.Join(", ", topicDomains) + ")";
            }


        }

        public bool IsPracticing
        {
            get
            {
                // Every status except NOT_IN_PRACTICE counts as practicing, both learning and
                // review.
                return _ProgressStatus != UiProgressStatus.NOT_IN_PRACTICE;
            }
        }

        public bool IsLearning
        {
            get
            {
                return _ProgressStatus == UiProgressStatus.IN_LEARNING;
            }
        }

        public bool IsInReview
        {
            get
            {
                return _ProgressStatus == UiProgressStatus.IN_REVIEW;
            }
        }

        public bool IsEssential
        {
            get
            {
                return Model.sense.isEssential;
            }
        }

        public File BulletImageFile
        {
            get
            {
                // Uses the blue bullet while the sense is in practice and the bronze bullet
                // otherwise.
                return File.FromPath(IsPracticing ? WordViewModel.BulletImagePathBlue : WordViewModel.BulletImagePathBronze);
            }
        }

        public string PracticeButtonTitle
        {
            get
            {
                return GetPracticeButtonTitleByStatus(IsPracticing);
            }
        }

        public string GetPracticeButtonTitleByStatus(bool statusPracticing)
        {
            return statusPracticing ? Localized.Practice.RemoveFromPractice : Localized.Practice.AddToPractice;
        }

        public bool PracticeButtonEnabled
        {
            get
            {
                // An item already in practice can always be removed, so the button stays enabled
                // for it; otherwise the freemium rule for this item decides.
                return IsPracticing || UserProfile.IsAddToPraticeAllowedByFreemium(LearningItemId);
            }
        }

        public String FlagName
        {
            get
            {
                // Returns "american" only when the user's dialect is American and the sense has an
                // American sense; every other combination gives "us".
                return UserProfile.Retrieve().GetEnglishDialect() != EnglishDialect.American || !Model.sense.hasAmericanSense ? "us" : "american";
            }
        }

        /// <summary>
        /// Same priority as PracticeButtonColorer: gray when disabled, then green (RGB 142, 198,
        /// 66) to add, then red to remove.
        /// </summary>
        public Color PracticeButtonColor
        {
            get
            {
                if (!PracticeButtonEnabled)
                {
                    return Colors.GrayLightSuper;
                }
                else if (!IsPracticing)
                {
                    return Color.FromRGB(142, 198, 66, 255);
                }
                else
                {
                    return Colors.RedDeactivatedUnit;
                }
            }
        }

        /// <summary>
        /// Callback form of PracticeButtonColor; it picks the same branch so the platform code can
        /// apply its own styling.
        /// </summary>
        public void PracticeButtonColorer(Action onGray, Action onRed, Action onGreen)
        {
            if (!PracticeButtonEnabled)
            {
                onGray?.Invoke();
            }
            else if (IsPracticing)
            {
                onRed?.Invoke();
            }
            else
            {
                onGreen?.Invoke();
            }
        }

        public bool CanAddToPractice()
        {
            return Model.sense.canAddToPractice;
        }

        /// <summary>
        /// Status is re-fetched after adding so IsPracticing and the button title and color reflect
        /// the change.
        /// </summary>
        public async Task AddToPractice()
        {
            await LearningItemId.AddToPractice();
            await FetchProgressStatus();
        }

        /// <summary>
        /// Uses the practice session when this view model was built for one, then refreshes the
        /// status as AddToPractice does.
        /// </summary>
        public async Task RemoveFromPractice()
        {
            if (Session == null)
            {
                await LearningItemId.RemoveFromPractice();
            }
            else
            {
                await Session.RemoveFromPractice(LearningItemId);
            }
            await FetchProgressStatus();
        }

         /// <summary>
         /// Runs on a thread-pool task and joins "subject - unit" pairs with ", ", e.g. two units
         /// give "S1 - U1, S2 - U2", then trims the trailing separator.
         /// </summary>
         public Task<String> GetSubjectUnitsTitles()
        {
            return Task.Run(() =>
            {
                if (_SubjectUnitTitle != null)
                {
                    return _SubjectUnitTitle;
                }

                var sbSubjectUnit = new System.Text.StringBuilder();
                foreach (var unit in Model.sense.learningItemId.GetUiWordAppearsInUnits())
                {
                    sbSubjectUnit.Append(unit.subject.title + " - " + unit.title).Append(", ");
                }

                _SubjectUnitTitle = sbSubjectUnit.ToString().TrimEnd(" ").TrimEnd(",");
                return _SubjectUnitTitle;
            });
        }

        public async Task FetchProgressStatus()
        {
            _ProgressStatus = await Model.GetUiProgressStatus();
        }

        public async Task FetchLearningProgress()
        {
            _LearningItemProgress =  await LearningItemProgress.Retrieve(LearningItemId);
        }

		/// <summary>
		/// Exercise view models never show banners. The translation position uses the multilingual
		/// description, and the bottom position uses the add-to-practice description.
		/// </summary>
		public bool BannerNeeded(BannerPosition position)
		{
            if(IsExercise)
            {
                return false;
            }

			switch (position)
			{
				case BannerPosition.SenseScreen_Translation:
					return FreemiumBannerViewModel.BannerNeeded(position, new MultilingualDescription());
				case BannerPosition.SenseScreen_Bottom:
                    
					// Hides the bottom banner when it would be the words-limit banner but the
					// freemium rule still allows adding this particular item.
					if (FreemiumBannerViewModel.Create(BannerPosition.SenseScreen_Bottom, new AddToPracticeDescription(), "", "").BannerType == Banner.WordsLimitExceeded && UserProfile.IsAddToPraticeAllowedByFreemium(LearningItemId))
					{
						return false;
					}
					return FreemiumBannerViewModel.BannerNeeded(position, new AddToPracticeDescription());
				default:
					break;
			}
			// Any other banner position gets no banner.
			return false;
		}

        public DictionaryName DictionaryOrigin
        {
            get
            {
                return this.Model.senseId.dictionary;
            }
        }

        public bool IsDictionarySenseAvailable
        {
            get
            {
                return this.Model.IsAvailable();
            }
        }

        public String DictionaryOriginTitle
        {
            get
            {
                return String.Format("{0}", Origin.FullName);
            }
        }

        /// <summary>
        /// Trims the word and builds a pattern for the given language; returns true only when a
        /// pattern was built and has at least one sense. It does not change this view model.
        /// </summary>
        public bool TryGetSense(string word, Language language, out UiPattern uiPattern)
        {
            var searchword = word.Trim();
            uiPattern = DictionaryApi.CreateUiPattern(searchword, language);
            return uiPattern != null && uiPattern.uiSenses.Count > 0;
        }
    }
}
