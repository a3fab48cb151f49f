/*
 * Turns hint models into view models and builds the image paths those view models use for their
 * icons. FromHint tests the model against each hint type in a fixed order and wraps the first
 * match with its index path. It returns null for unrecognised models and for translation hints
 * with no translation text. GetImagePath reads two static path parts that
 * ConfigureHintResourceNames can replace for every later call.
 */
using System;
using static SolvoVia.CoreFeedbackApi;
using Mobile.Core.Tools;

namespace Mobile.Core.ViewModel.Practice
{
    public static class HintViewModelFactory
    {
        /// <summary>
        /// Prefix and alert suffix are shared static state, so replacing them changes the path
        /// returned for every hint view model from then on.
        /// </summary>
        static string HintFolderPath = "Images/Controller/Practice/Hint/";
        static string HintAlertSuffix = "-alert";

        public static void ConfigureHintResourceNames(string prefix, string alertSuffix)
        {
            HintFolderPath = prefix;
            HintAlertSuffix = alertSuffix;
        }

        /// <summary>
        /// The first matching cast wins, so a model that fits more than one type gets the earlier
        /// branch. A null model matches none and returns null.
        /// </summary>
        public static IHintViewModel FromHint(BaseHint model, IndexPath indexPath = default(IndexPath))
        {
            var picture = model as PictureHint;
            if (picture != null)
            {
                return new ImageHintViewModel(picture, indexPath);
            }

            var wordLevelAudio = model as WordLevelAudioHint;
            if (wordLevelAudio != null)
            {
                return new AudioHintViewModel(wordLevelAudio, indexPath);
            }

            var multipleChoice = model as MultipleChoiceHint;
            if (multipleChoice != null)
            {
                return new MultipleChoiceHintViewModel(multipleChoice, indexPath);
            }

            var giveup = model as GiveUpHint;
            if (giveup != null)
            {
                return new GiveUpHintViewModel(giveup, indexPath);
            }

            var definition = model as DefinitionHint;
            if (definition != null)
            {
                return new DefinitionHintViewModel(definition, indexPath);
            }
            
            var translation = model as TranslationHint;
            if (translation != null)
            {
                // A translation hint whose first translation list joins to an empty string gets no
                // view model, so list builders that skip nulls leave it out.
                if (!translation.HasTranslationsDefinition())
                {
                    return null;
                }

                return new TranslationHintViewModel(translation, indexPath);
            }

            var externalTranslation = model as ExternalTranslationHint;
            if (externalTranslation != null)
            {
                return new ExternalTranslationHintViewModel(externalTranslation, indexPath);
            }

            var firstLetter = model as FirstLetterHint;
            if (firstLetter != null)
            {
                return new FirstLetterHintViewModel(firstLetter, indexPath);
            }

            var highlighletters = model as HighlightLettersHint;
            if (highlighletters != null)
            {
                return new HighlightHintViewModel(highlighletters, indexPath);
            }

            return null;
        }

		/// <summary>
		/// For example, icon "audio" with alert true gives
		/// "Images/Controller/Practice/Hint/audio-alert" under the default prefix and suffix.
		/// </summary>
		public static string GetImagePath(string iconName, bool alert)
		{
			return HintFolderPath + iconName + (alert ? HintAlertSuffix : String.Empty);
		}
	}
}
