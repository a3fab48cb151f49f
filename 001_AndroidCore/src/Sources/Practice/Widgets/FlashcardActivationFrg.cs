/*
 * Shows a word card during practice by reusing SenseFragment in flashcard-activation mode. The
 * factory stores the serialized sense id and turns progress off in the arguments bundle.
 * OnCreateView sets the activation flag before the base builds the view, then registers this
 * fragment's removal dialog with the hosting PracticeActivity. The word either goes on to its
 * exercise through the add-to-practice button, or is removed after confirmation. In both cases the
 * fragment then removes itself with a fade. On resume, audio plays once after a short delay if the
 * settings allow it.
 */
using Android.App;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Views;
using Mobile.Core.ViewModel.Dictionary;
using SolvoVia.Common;
using System;
using System.Threading.Tasks;
using static MobileBackend.DictionaryApi.UiPattern;
using Mobile.Tools;

namespace Android.Core.Sources.Practice.Widgets
{
    public class FlashcardActivationFrg : SenseFragment
    {
        public const string FragmentTag = "FlashcardActivationFrg";

        /// <summary>
        /// The id travels in the arguments bundle, which Android keeps when it re-creates the
        /// fragment.
        /// </summary>
        public static FlashcardActivationFrg getInstance(SenseViewModel senseViewModel)
        {
            FlashcardActivationFrg newInstance = new FlashcardActivationFrg();
            Bundle args = new Bundle();
            args.PutString(MODEL_ID, Json.SerializeSimple(senseViewModel.Model.senseId));
            args.PutBoolean(SHOW_PROGRESS_KEY, false);
            newInstance.Arguments = args;

            return newInstance;
        }

        private PracticeActivity mPracticeAct;
        private bool soundWasPlayed = false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before base.OnCreateView runs, so it is already true while the base builds the
            // view.
            IsFlashcardActivation = true;

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            view.FindViewById(Resource.Id.word_container).SetBackgroundColor(Resources.GetColor(Resource.Color.white));

            mPracticeAct = Activity as PracticeActivity;
            // Points PracticeActivity's removal callback at this fragment's confirmation dialog.
            mPracticeAct.RemoveWordFromflashcardActivation = ShowRemovalConfirmDialog;

            SetNavigationBarHidden(true);

            return view;
        }

        public async override void OnResume()
        {
            base.OnResume();

            if (soundWasPlayed == false && Mobile.Core.ViewModel.Settings.SettingsViewModel.AllowAutomaticAudio)
            {
                // The flag is set before the await, so a resume during the delay cannot start a
                // second playback.
                soundWasPlayed = true;
                await PlayAudioWithDelay();
            }
        }

        protected override void OnAddToPracticeClick(object sender, EventArgs eventArgs)
        {
            // In activation mode, the add button submits the activation instead of adding
            // anything.
            ProceedNext((PracticeActivity)Activity, false);
        }

        private void ProceedNext(PracticeActivity practiceAct, bool removeWord)
        {
            // true removes the word from the session; false submits the activation. Either way
            // this fragment is then removed with a fade.
            if (removeWord)
            {
                practiceAct.RemoveWordFromPracticeSession();
            } else
            {
                practiceAct.SubmitExerciseActivationAsync();
            }
            practiceAct.SupportFragmentManager
                .BeginTransaction()
                .SetCustomAnimations(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out)
                .Remove(this)
                .Commit();
        }

        private async Task PlayAudioWithDelay()
        {
            await Task.Delay(500);
            // Audio plays only if the playback control is still visible after the 500 ms delay.
            if (mAudioPlayback.Visibility == ViewStates.Visible)
            {
                await PlayAudio();
            }
        }

        private void RemoveWord()
        {
            ProceedNext(mPracticeAct, true);
        }

        private void ShowRemovalConfirmDialog()
        {
            new AlertDialog.Builder(Activity)
                .SetTitle(FontsUtil.getFontStyledString(Mobile.Tools.Localized.Practice.RemoveFromPractice, FontsUtil.BaufraDemibold, Color.DarkGray, 0))
                .SetMessage(FontsUtil.getFontStyledString(Mobile.Tools.Localized.Practice.YouWillNotSeeThisWord, FontsUtil.BaufraRegular))
                .SetPositiveButton(Mobile.Tools.Localized.Practice.Remove, (sender, args) => RemoveWord())
                .SetNegativeButton(Mobile.Tools.Localized.Practice.Cancel, (sender, args) => { })
                .Create()
                .AdjustDialogStyleAndShow(Activity);
        }

        protected override bool UpdateAddPracticeButtonVisibiliity()
        {
            // Overrides the base check with a constant false.
            return false;
        }
    }
}
