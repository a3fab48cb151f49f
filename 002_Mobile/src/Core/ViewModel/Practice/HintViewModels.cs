/*
 * Provides view models for each kind of practice hint on top of a shared generic base that wraps a
 * BaseHint model and its index path. Each subclass sets IconName in its constructor, and the base
 * turns it into an image path through HintViewModelFactory. Equality and hash codes come from the
 * wrapped model, so two view model instances for the same hint count as the same entry in list
 * lookups. Several subclasses load content asynchronously (picture, audio, translations), and
 * ExternalTranslationHintViewModel only has text after GetTranslation has been awaited.
 * TranslationHint extension helpers build the text and the Translation lists that the translation
 * view models use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static SolvoVia.CoreFeedbackApi;
using static SolvoVia.Dictionary.MobileSense;
using SolvoVia.UserData;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Dictionary;
using MobileBackend.Common;
using MobileBackend.DictionaryApi;
using SolvoVia.Common;

namespace Mobile.Core.ViewModel.Practice
{
    public class HintViewModelBase<TModel> : IndexedViewModel<TModel>, IHintViewModel
        where TModel : BaseHint
    {
        public HintViewModelBase(TModel model, IndexPath indexPath) : base(model, indexPath)
        {
        }

        /// <summary>
        /// Explicit interface member that exposes the typed model as a BaseHint so callers holding
        /// only IHintViewModel can reach it.
        /// </summary>
        BaseHint IHintViewModel.Model
        {
            get
            {
                return Model;
            }
        }

        /// <summary>
        /// Stays null until a subclass constructor assigns it, and both image methods pass it
        /// straight into the path.
        /// </summary>
        public string IconName { get; protected set; }

        public string Name
        {
            get
            {
                return Model?.name ?? "";
            }
        }

        /// <summary>
        /// Virtual, so the versions in the subclasses override it and a call through this type or
        /// IHintViewModel gets their answer.
        /// </summary>
        public virtual bool RequiresUserInput
        {
            // Subclasses that return true here (multiple choice and first letter) are the hints
            // that need the learner to act.
            get
            {
                return false;
            }
        }

        public string Description
        {
            get
            {
                return Model?.description ?? "";
            }
        }

        public float Cost
        {
            get
            {
                // A missing model costs nothing, which also makes IsFree true.
                if (Model == null)
                {
                    return 0;
                }

                // The model cost is halved, so a cost of 3 gives 1.5 and a cost of 1 gives 0.5.
                return Model.cost / 2f;
            }
        }

        public bool IsFree
        {
            get
            {
                // Tolerance comparison on the float: only a cost below 0.00001 after halving
                // counts as free, so any positive model cost is paid.
                return Cost < 1e-05f;
            }
        }

        /// <summary>
        /// Both flags are plain state written by HintsViewModel from its activated and used lists,
        /// not computed here.
        /// </summary>
        public bool IsActivated { get; set; }

        public bool IsUsed { get; set; }

        public virtual bool IsDestructive
        {
            get
            {
                return false;
            }
        }

        public bool Confirmed
        {
            get
            {
                // The "cost dialog shown" flag is stored per model in the user profile, so it
                // persists beyond this view model instance.
                return MobileBackend.UserData.UserProfile.IsShownCostHintDialog(Model);
            }
            set
            {
				MobileBackend.UserData.UserProfile.SetShownCostHintDialog(Model);
            }
        }

        public Mobile.Tools.File GetImage(bool alert = false)
        {
            return Mobile.Tools.File.FromPath(HintViewModelFactory.GetImagePath(IconName, alert));
        }

        public string GetImagePath(bool alert = false)
        {
            return HintViewModelFactory.GetImagePath(IconName, alert);
        }
    }

    public class HintViewModel<TModel> : HintViewModelBase<TModel>
        where TModel : BaseHint
    {
        public HintViewModel(TModel model, IndexPath indexPath) : base(model, indexPath)
        {
        }

        /// <summary>
        /// Any IHintViewModel whose model equals this one counts as equal, whatever its concrete
        /// type or index path. This is what lets rebuilt view models still match entries in
        /// HintsViewModel's used and activated lists.
        /// </summary>
        public override bool Equals(object obj)
        {
            var vm = obj as IHintViewModel;
            return (vm != null) && vm.Model.Equals(Model);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only the model.
            return Model.GetHashCode();
        }
    }

    public class ImageHintViewModel : HintViewModel<PictureHint>
    {
        public ImageHintViewModel(PictureHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "image";
        }

        public Task<Mobile.Tools.File> LoadImageAsync()
        {
            // Reading t.Result rethrows a failed download inside the continuation, so the returned
            // task faults instead of yielding a file.
            return MobileResourceDownload.LoadPicture(this.Model).ContinueWith(t => Mobile.Tools.File.FromPath(t.Result));
        }
    }

    public class GiveUpHintViewModel : HintViewModel<GiveUpHint>
    {
        public GiveUpHintViewModel(GiveUpHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "give_up";
        }

        /// <summary>
        /// The give-up hint is the only destructive one here.
        /// </summary>
        public override bool IsDestructive
        {
            get
            {
                return true;
            }
        }

        public string Answer
        {
            get
            {
                return Model.correctAnswer;
            }
        }
    }

    public class MultipleChoiceHintViewModel : HintViewModel<MultipleChoiceHint>
    {
        public MultipleChoiceHintViewModel(MultipleChoiceHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "four_options";

            // The options are copied once at construction, so later changes to the model's list do
            // not show up in this view model.
            if (model != null)
            {
                Options = new string[model.options.Count];
                model.options.CopyTo(Options, 0);
            }
        }

        public override bool RequiresUserInput
        {
            get
            {
                return true;
            }
        }

        string[] Options { get; }

        public int OptionsCount
        {
            get
            {
                return Options.Length;
            }
        }

        public string SelectedOption { get; private set; }

        public string GetOption(int index)
        {
            // Indexes past the end give null, so SelectOption with such an index clears the
            // selection.
            if (index >= Options.Length)
            {
                return null;
            }

            return Options[index];
        }

        public void SelectOption(int index)
        {
            SelectedOption = GetOption(index);
        }
    }

    public class AudioHintViewModel : HintViewModel<WordLevelAudioHint>
    {
        public AudioHintViewModel(WordLevelAudioHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "audio";
        }

        public async Task PlayAudio(Action<Mobile.Tools.File> player, Mobile.Tools.ITextToSpeech textToSpeech, Action onFinish = null)
        {
            // With an audio file, the download is tried first. An exception from the download, the
            // player or onFinish falls back to text-to-speech, which gets onFinish to call itself.
            if (Model.audioFile != null)
            {
                try
                {
                    var file = await MobileResourceDownload.LoadAudio(this.Model).ContinueWith(t => Mobile.Tools.File.FromPath(t.Result));
                    player?.Invoke(file);
                    onFinish?.Invoke();
                }
                catch
                {
                    textToSpeech.Speak(Model.textToSpeach, onFinish);
                }
            }
            else
            {
                textToSpeech.Speak(Model.textToSpeach, onFinish);
            }
        }
    }

    public class FirstLetterHintViewModel : HintViewModel<FirstLetterHint>
    {
        public FirstLetterHintViewModel(FirstLetterHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "first_letter";
            // Read once at construction; a null model leaves it null.
            FirstLetter = Model?.firstLetters;
        }

        public string FirstLetter { get; private set; }

        public override bool RequiresUserInput
        {
            get
            {
                return true;
            }
        }
    }

    public class DefinitionHintViewModel : HintViewModel<DefinitionHint>, IDefinitionHintViewModel
    {
        public DefinitionHintViewModel(DefinitionHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "definition";
        }

        public string Title
        {
            get
            {
                // Both titles go through Localization.Translate with English keys, so the shown
                // text depends on the current localization.
                return Localization.Translate("DEFINITION");
            }
        }

        public string ActivationTitle
        {
            get
            {
                return Localization.Translate("Tap the word that matches this definition:");
            }
        }

        public string Definition
        {
            get
            {
                return Model?.definition;
            }
        }
    }

    public class TranslationHintViewModel : HintViewModel<TranslationHint>, IDefinitionHintViewModel
    {
        public TranslationHintViewModel(TranslationHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "translation";
        }

        public string Title
        {
            get
            {
                return Localization.Translate("TRANSLATION (BASE FORM)");
            }
        }

        public string ActivationTitle
        {
            get
            {
                return Localization.Translate("Tap the word that matches this translation:");
            }
        }

        public string Definition
        {
            get
            {
                // Comma-joined text of the first translation list, the same text the factory
                // checks before creating this view model.
                return Model?.GetTranslationsDefinition();
            }
        }

        public async Task<TranslationsViewModel> GetTranslationsViewModel()
        {
            // Keeps only the languages the profile lists as purchased that also have an entry in
            // the hint, in the profile's order. Profile languages with no entry are skipped.
            var hintTranslations = Model.translations;
            var translations = new List<Translation>();
            var myLanguages = MobileBackend.UserData.UserProfile.GetUserLanguages(MobileBackend.UserData.UserProfile.LanguageType.ONLY_PURCHASED).ToList();
            for (int i = 0; i < myLanguages.Count; i++)
            {
                if (!hintTranslations.ContainsKey(myLanguages[i]))
                {
                    continue;
                }

                var translation = new Translation(myLanguages[i], hintTranslations[myLanguages[i]]);
                translations.Add(translation);
            }

            // The collected translations go into a TranslationsViewModel for English, and its
            // FetchAsync is awaited before the view model is returned.
            var translatoinsVM = new TranslationsViewModel(null, SolvoVia.Dictionaries.Language.ENGLISH, translations);
            await translatoinsVM.FetchAsync();

            return translatoinsVM;
        }
    }

    public class ExternalTranslationHintViewModel : HintViewModel<ExternalTranslationHint>, IDefinitionHintViewModel
    {
        /// <summary>
        /// All four values stay at their initial state until GetTranslation finishes: title, image
        /// and flag null, definition empty.
        /// </summary>
        string translationServiceImage;
        string flag;
        string title;
        string definition = string.Empty;

        public ExternalTranslationHintViewModel(ExternalTranslationHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "globe";
        }

        public string Title
        {
            get
            {
                return title;
            }
        }

        public string ActivationTitle
        {
            get
            {
                return Localization.Translate("Tap the word that matches this translation:");
            }
        }

        public string Definition
        {
            get
            {
                return definition;
            }
        }

        public string TranslationServiceImage
        {
            get
            {
                return translationServiceImage;
            }
        }

        public string Flag
        {
            get
            {
                return flag;
            }
        }

        public async Task GetTranslation(SolvoVia.Common.ImageResolution resolution)
        {
            try
            {
                // A null result and any thrown exception both end in HandleError, so this task
                // does not fault on a failed lookup.
                var res = await this.Model.GetTranslations();
                if (res != null)
                {
                    definition = res.translatedText;
                    translationServiceImage = await DictionaryApi.GetTranslationServiceLogo(res.serviceName, resolution);
                    // The flag image comes from the language reported in the result, not from the
                    // user's settings.
                    flag = Mobile.Core.Model.Language.Create(res.translationLanguage).ImageName;
                    title = Localization.Translate("TRANSLATION");
                }
                else
                {
                    HandleError();
                }
            }
            catch (Exception)
            {
                HandleError();
            }
        }

        void HandleError()
        {
            // Leaves flag untouched, so a value from an earlier successful call stays.
            title = string.Empty;
            translationServiceImage = string.Empty;
            definition = "Sorry, there was a problem getting the translation hint.";
        }
    }

    public static class TranslationHintExtentions
    {
        /// <summary>
        /// False when the dictionary is empty or the first list joins to an empty string.
        /// </summary>
        public static bool HasTranslationsDefinition(this TranslationHint hint)
        {
            return hint.GetTranslationsDefinition().Length > 0;
        }

        public static string GetTranslationsDefinition(this TranslationHint hint)
        {
            // Only the first value in dictionary enumeration order is used. For example, a list
            // "casa", "hogar" becomes "casa, hogar".
            var translations = hint.translations.Values.FirstOrDefault();

            if (translations != null)
            {
                return string.Join(", ", translations);
            }

            return string.Empty;
        }

        public static System.Collections.Generic.List<Mobile.Core.ViewModel.Dictionary.Translation> GetTranslations(this TranslationHint hint)
        {
            return hint.translations.Select(x => new Mobile.Core.ViewModel.Dictionary.Translation(x.Key, x.Value)).ToList();
        }

        public static Mobile.Core.ViewModel.Dictionary.Translation FirstTranslation(this TranslationHint hint)
        {
            // First() throws when the hint has no translations.
            return hint.GetTranslations().First();
        }

        public static Mobile.Core.ViewModel.Dictionary.Translation SecondTranslation(this TranslationHint hint)
        {
            // With more than one entry, returns the last entry in enumeration order; otherwise
            // null.
            if (hint.translations.Count > 1)
            {
                return hint.GetTranslations().Last();
            }

            return null;
        }
    }

    public class HighlightHintViewModel : HintViewModel<HighlightLettersHint>
    {
        public HighlightHintViewModel(HighlightLettersHint model, IndexPath indexPath) : base(model, indexPath)
        {
            IconName = "keyboard";
        }

        public System.Collections.Generic.IEnumerable<char> Keys
        {
            get
            {
                // A null model gives no keys rather than failing on letters.
                if (Model == null)
                {
                    return new char[] { };
                }

                return Model.letters.ToCharArray();
            }
        }
    }
}
