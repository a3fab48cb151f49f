/*
 * Shows one dictionary sense (headword, transcription and audio, image, translations, definition,
 * collocations, synonyms, examples, origin and unit labels) and lets the user add it to or remove
 * it from practice. The fragment is created through getInstance, which stores only the sense id
 * and two flags in its arguments; OnCreate rebuilds the SenseViewModel from them, OnCreateView
 * looks up the views, and OnStart fetches the model and fills every section asynchronously.
 * Banner, trial-words text and the practice button are recomputed together through UpdateBanner
 * and UpdateAddPracticeButtonVisibiliity whenever purchase or practice state may have changed.
 * Tapping a synonym opens either its senses list or a dictionary search, and a tall-enough
 * definition image can be collapsed to 30% of its width and height with an animated layout change.
 */
using Android.App;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Onboarding;
using Android.Core.Sources.Practice;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using SolvoVia.Common;
using SolvoVia.Dictionary;
using static SolvoVia.Dictionaries;
using MobileBackend;
using MobileBackend.DictionaryApi;
using static MobileBackend.DictionaryApi.UiPattern;
using Mobile.Banners;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Onboarding;
using Mobile.Tools;
using static Mobile.Tools.FirebaseEventsLoggingHelper;
using System;
using System.Linq;
using System.Threading.Tasks;
using File = Mobile.Tools.File;
using Java.IO;
using Color = Android.Graphics.Color;
using Bitmap = Android.Graphics.Bitmap;
using JFile = Java.IO.File;
using OriginalColor = Mobile.Tools.Color;
using SColor = System.Drawing.Color;
using Application = Mobile.Tools.Application;

namespace Android.Core.Sources.Screens.Dictionary
{
	/// <summary>
	/// Subclasses can override the add-to-practice click and button refresh and set
	/// IsFlashcardActivation, which turns the practice button into a plain "continue" button and
	/// hides the banner.
	/// </summary>
	public class SenseFragment : FragmentDisp, IFragmentNavigation
	{
		private const int THREE_SECONDS = 3000;
		/// <summary>
		/// Argument keys shared by InitArgs, which writes them, and OnCreate, which reads them back
		/// when the fragment is created or recreated.
		/// </summary>
		protected const string MODEL_ID = "MODEL_ID";
		protected const string SHOW_PROGRESS_KEY = "mShowProgress";
		protected const string IS_EXERSISE = "IS_EXERCISE";

		public Action OnDismiss { get; set; }
		private SenseViewModel mSenseViewModel;
		private LinearLayout mTranslationsContainer;
		private LinearLayout mTranslationView;
		private TextView mPlural;
		private ExamplesViewModel mExamplesViewModel;
		private TranslationsViewModel mTranslationsViewModel;
		protected ShadowButton mAddToPractice;
		private View mAddToPracticeContainer;
		private TrialBannerView mBanner;
		private ScrollView mScroll;
		protected TextView mWordsRemainedText;
		private View mTransUnavailableView;
		private CustomFontTextView mNoConnectionTv;
		private TitledSectionsProgressBar mProgress;
		private ProgressDialogFrg progressBar;
		private ImageView mImageDefinition;
		private ImageView imageCollapsebutton;
		private FrameLayout imageContainer;
		private LinearLayout topView;
		private View senseContainer;
		private TextView translationTitle;

		/// <summary>
		/// Write-only; a value set here is used by OnCreate only when the fragment has no
		/// Arguments, otherwise OnCreate replaces it with one rebuilt from the serialized sense id.
		/// </summary>
		public SenseViewModel SenseViewModel
		{
			set { mSenseViewModel = value; }
		}

		public MainActivity MainActivity => Activity as MainActivity;

		/// <summary>
		/// Cleared by SetUpPartnerLogoImage when a partner logo is shown, so that ShowUnitSubject
		/// then leaves out the dictionary origin title and topics.
		/// </summary>
		private bool showDictionary = true;
		/// <summary>
		/// While true, banner taps open the purchase screen for the Essential dictionary; after the
		/// translation-unavailable section is tapped it stays false and later taps open the sense's
		/// own origin dictionary.
		/// </summary>
		private bool shouldReturnEssential = true;
		private LayoutInflater mInflater;
		private bool mBannerNeeded;
		private bool mShowProgress;
		protected AudioPlaybackBtn mAudioPlayback;
		private View rootView;
		/// <summary>
		/// Starts true, but the first OnImageTap, called right after a qualifying image loads,
		/// flips it, so such an image first shows collapsed.
		/// </summary>
		private bool expanded = true;
		private int expandedHeight;
		private int expandedWidth;
		/// <summary>
		/// Top and bottom margin of the definition image; FrameLayout.LayoutParams takes pixels, so
		/// this is 10 px, not dp.
		/// </summary>
		private int padding = 10;
		/// <summary>
		/// Collapsed size factor: an 800x600 expanded image becomes (int)(800*0.3) x (int)(600*0.3)
		/// = 240x180.
		/// </summary>
		private readonly double scaleValue = 0.3;
		private readonly long animDuration = 500;
		public bool ShowNavigationBar { get; set; } = true;

		public SenseFragment() : base()
		{
		}

		/// <summary>
		/// Factory to use instead of the constructor, so the sense survives fragment recreation
		/// through the argument bundle.
		/// </summary>
		public static SenseFragment getInstance(SenseViewModel senseViewModel, bool showProgress = true)
		{
			var retval = new SenseFragment();
			retval.InitArgs(senseViewModel, showProgress);
			return retval;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			FirebaseEventLogger.LogEvent(FirebaseEvent.SenseScreenOpen);
			// Clears the onboarding flag so this screen may present its own tooltip, for example
			// the one on the add-to-practice button.
			OnboardingManager.PageDidPresentATooltip = false;
			if (Arguments != null)
			{
				mShowProgress = Arguments.GetBoolean(SHOW_PROGRESS_KEY);
				// On a missing or unreadable id the method returns before creating the examples
				// and translations view models, leaving them null.
				var sense = BundleJsonHelper.ExtractObjectOrHandleNull<MobileSenseId>(Arguments, MODEL_ID, this, false);

				if (sense == null)
				{
					return;
				}

				mSenseViewModel = new SenseViewModel(new UiSense(sense))
				{
					IsExercise = Arguments.GetBoolean(IS_EXERSISE)
				};
			}

			// Runs for both routes: a model rebuilt from Arguments above, or one set earlier
			// through the SenseViewModel property.
			if (mSenseViewModel != null)
			{
				mExamplesViewModel = new ExamplesViewModel(mSenseViewModel.Model.sense);
				mTranslationsViewModel = mSenseViewModel.translationsViewModel;
			}
		}

		/// <summary>
		/// Fetching and binding run on every start, so each section below clears or replaces its
		/// previous content instead of appending.
		/// </summary>
		public override async void OnStart()
		{
			base.OnStart();
			await InitDataAndViews();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			mInflater = inflater;
			rootView = inflater.Inflate(Resource.Layout.sense_fragment, container, false);
			// Without a model the layout is returned unbound; none of the view fields are assigned
			// in that case.
			if (mSenseViewModel == null)
			{
				return rootView;
			}

			InitViews();
			rootView.ConsumeAllClicks();
			FontsUtil.applyCustomFont(mWordsRemainedText, FontsUtil.BaufraRegular);
			// Body and button taps both go to OnBannerClick with fromTranslation left false; the
			// button handler is assigned, replacing any earlier one, while the body handler is
			// added.
			mBanner.onBodyClick += () => OnBannerClick();
			mBanner.onButtonClick = () => OnBannerClick();
			SetNavigationBarHidden(false);
			// An exercise, or a caller that asked to hide the navigation bar, gets an empty title.
			if (mSenseViewModel.IsExercise || !ShowNavigationBar)
			{
				SetNavigationBarTitle(string.Empty);
			}
			else {
				SetNavigationBarTitle(Localized.Dictionary.SenseScreenTitle);
			}

			return rootView;
		}

		/// <summary>
		/// Returning from a pushed screen such as the purchase screen may have changed what the
		/// user owns, so banner and translations are refreshed.
		/// </summary>
		public override async void DidAppearFromBackStack()
		{
			base.DidAppearFromBackStack();
			OnboardingManager.PageDidPresentATooltip = false;
			await RefreshPurchaseState();
		}

		public override void OnResume()
		{
			base.OnResume();
			if (mSenseViewModel == null)
			{
				return;
			}
			// Rechecked on each resume because practice status and limits can change while other
			// screens are shown.
			UpdateAddPracticeButtonVisibiliity();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			// Takes the bitmap from the view's background drawable, when it is a BitmapDrawable,
			// before clearing the image, then recycles it to free its native pixel memory.
			var bitmap = (mImageDefinition?.Background as BitmapDrawable)?.Bitmap;
			mImageDefinition?.SetImageBitmap(null);
			if (bitmap != null)
			{
				bitmap.Recycle();
			}
		}

		public override void OnBackButtonPressed()
		{
			base.OnBackButtonPressed();
			OnDismiss?.Invoke();
		}

		/// <summary>
		/// Only the sense id is serialized, not the whole view model; OnCreate wraps it in a new
		/// UiSense and SenseViewModel.
		/// </summary>
		protected void InitArgs(SenseViewModel senseViewModel, bool showProgress)
		{
			var arg = new Bundle();
			arg.PutString(MODEL_ID, Json.SerializeSimple(senseViewModel.Model.senseId));
			arg.PutBoolean(SHOW_PROGRESS_KEY, showProgress);
			arg.PutBoolean(IS_EXERSISE, senseViewModel.IsExercise);

			Arguments = arg;
		}

		public void InitViews()
		{
			mBanner = rootView.FindViewById<TrialBannerView>(Resource.Id.banner);
			mWordsRemainedText = rootView.FindViewById<TextView>(Resource.Id.trial_words_remained_text);
			mScroll = rootView.FindViewById<ScrollView>(Resource.Id.scroll);
			mAddToPractice = rootView.FindViewById<ShadowButton>(Resource.Id.add_to_practice);
			mAddToPractice.AddBrandingGradient();
			mAddToPracticeContainer = rootView.FindViewById(Resource.Id.add_to_practice_container);
			mNoConnectionTv = rootView.FindViewById<CustomFontTextView>(Resource.Id.no_connection_tv);
			mProgress = rootView.FindViewById<TitledSectionsProgressBar>(Resource.Id.senseProgress);
			mPlural = rootView.FindViewById<TextView>(Resource.Id.plural);
			mTranslationsContainer = rootView.FindViewById<LinearLayout>(Resource.Id.sense_translation_container);
			mTransUnavailableView = rootView.FindViewById(Resource.Id.translation_unavailable);
			mTranslationView = rootView.FindViewById<LinearLayout>(Resource.Id.translations_view);
			translationTitle = rootView.FindViewById<TextView>(Resource.Id.translations_title);
			// The audio button also sets the transcription text, so mSenseViewModel must be
			// non-null here, which OnCreateView ensures.
			InitAudioButton();
		}

		private void InitAudioButton()
		{
			mAudioPlayback = rootView.FindViewById<AudioPlaybackBtn>(Resource.Id.audio_btn);
			mAudioPlayback.SetSoundHelper((this.Activity as InitializerActivity)?.GetSoundHelper());
			mAudioPlayback.Click += AudioPlaybackOnClick;
			mAudioPlayback.Visibility = ViewStates.Visible;
			mAudioPlayback.SetColorFilter(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			mAudioPlayback.SetStopColorFilter(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			var audioTranscriptionView = rootView.FindViewById<TextView>(Resource.Id.transcription_value);
			audioTranscriptionView.Text = mSenseViewModel.Transcriptions;
			audioTranscriptionView.SetTypeface(FontsUtil.TimesNewRomanItalic, TypefaceStyle.Italic);
		}

		private void AudioPlaybackOnClick(object sender, EventArgs eventArgs)
		{
			PlayAudio();
		}

		/// <summary>
		/// Audio taps inside a practice session are not logged as sense-screen events.
		/// </summary>
		protected async Task PlayAudio()
		{
			if (!IsPracticeSessionNow)
			{
				FirebaseEventLogger.LogEvent(FirebaseEvent.SenseAudioTapped);
			}
			// Activity is captured before awaiting because the fragment may be detached when the
			// callback or error handler runs.
			var context = Activity;
			try
			{
				// With ConfigureAwait(false) the callback and the catch block may run off the UI
				// thread, so playback and error display are posted back with RunOnUiThread.
				await mSenseViewModel.PlayAudio(audioFile =>
				{
					mAudioPlayback.setSoundUri(global::Android.Net.Uri.FromFile(new JFile(audioFile.Path)));
					context.RunOnUiThread(() => { mAudioPlayback?.playSound(); });
				}, new TextToSpeeh(context)).ConfigureAwait(false);
			}
			catch (Exception exp)
			{
				context?.RunOnUiThread(() =>
				{
					Utils.Utils.ShowExceptionHandledDlg(exp, Activity);
					mAudioPlayback?.HandleError();
				});
			}
		}

		/// <summary>
		/// Order matters: the model must be fetched before banner and buttons read it, and
		/// ShowUnitSubject runs last because SetUpPartnerLogoImage inside InitAsyncData decides
		/// showDictionary. Errors are reported only while the activity is still alive, so failures
		/// during teardown stay silent.
		/// </summary>
		public async Task InitDataAndViews()
		{
			try
			{
				await mSenseViewModel.FetchAsync();
				UpdateBanner();
				InitBottomPracticeButtons();
				await InitAsyncData();
				await ShowUnitSubject(rootView.FindViewById<TextView>(Resource.Id.in_practice_unit_name));
			}
			catch (Exception e)
			{
				if (Activity != null && !Activity.IsFinishing && !Activity.IsDestroyed)
				{
					e.Report();
				}
			}
		}

		/// <summary>
		/// Called after returning from another screen; failures while refetching translations are
		/// swallowed and the current list stays as it was.
		/// </summary>
		public async Task RefreshPurchaseState()
		{
			UpdateBanner();
			try
			{
				await UpdateTranslationsList();
			}
			catch
			{ }
		}

		/// <summary>
		/// Builds one styled line from up to four parts: origin title in a fixed gray, topics in
		/// black, an optional technical-term tag, and an "available from" line with subject and
		/// unit titles in primary blue.
		/// </summary>
		private async Task ShowUnitSubject(TextView tv)
		{
			FontsUtil.applyCustomFont(tv, FontsUtil.BaufraRegular);
			var first = new SpannableString(showDictionary ? mSenseViewModel.DictionaryOriginTitle : string.Empty);
			first.SetSpan(new ForegroundColorSpan(OriginalColor.FromRGB(155, 150, 133, 255).ToAndroidColor()), 0, first.Length(), SpanTypes.ExclusiveExclusive);
			var fullText = (Java.Lang.ICharSequence)first;
			var second = new SpannableString(showDictionary ? mSenseViewModel.TopicsString : string.Empty);
			second.SetSpan(new ForegroundColorSpan(Colors.Black.ToAndroidColor()), 0, second.Length(), SpanTypes.ExclusiveExclusive);
			fullText = TextUtils.ConcatFormatted(fullText, second);
			if (mSenseViewModel.ShowTechnicalTermLabel)
			{
				string technicalTerm = " " + Localized.Dictionary.TechnicalTerm;
				var tagLine = new SpannableString(technicalTerm);
				tagLine.SetSpan(new ForegroundColorSpan(Colors.White.ToAndroidColor()), 0, tagLine.Length(), SpanTypes.ExclusiveExclusive);
				// The tag text starts with a space; its background span starts at index 1 so the
				// space separating it from the topics is not highlighted.
				tagLine.SetSpan(new BackgroundColorSpan(OriginalColor.FromRGB(116, 206, 234, 255).ToAndroidColor()), 1, tagLine.Length(), SpanTypes.ExclusiveExclusive);
				fullText = TextUtils.ConcatFormatted(fullText, tagLine);
			}
			var subjAndUnitsText = await mSenseViewModel.GetSubjectUnitsTitles();
			if (!SolvoVia.Common.ExtensionMethods.IsNullOrEmpty(subjAndUnitsText))
			{
				string sensePrefix = Localized.Dictionary.SenseAvailableFrom;
				var beforeSubjects = new SpannableString(sensePrefix + subjAndUnitsText);
				// Only the subject and unit titles are colored; the span starts after the
				// localized prefix, e.g. a 15-character prefix colors from index 15 to the end.
				beforeSubjects.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.primary_blue)), sensePrefix.Length, beforeSubjects.Length(), SpanTypes.ExclusiveExclusive);
				// The line break is added only when something precedes it, so a lone subject line
				// does not start with an empty line.
				var newLine = new SpannableString(fullText.Length() == 0 ? string.Empty : "\n");
				fullText = TextUtils.ConcatFormatted(fullText, newLine);
				fullText = TextUtils.ConcatFormatted(fullText, beforeSubjects);
			}
			((View)tv.Parent).Visibility = fullText.Length() > 0 ? ViewStates.Visible : ViewStates.Gone;
			tv.TextFormatted = fullText;
		}

		/// <summary>
		/// The banner is never shown during flashcard activation or inside a practice session.
		/// Otherwise it shows when the model asks for one at the sense-screen bottom position; its
		/// purchase offer is the Essential dictionary unless the banner type is the word-limit one,
		/// which keeps the add-to-practice offer.
		/// </summary>
		private void UpdateBanner()
		{
			mBannerNeeded = mSenseViewModel.BannerNeeded(BannerPosition.SenseScreen_Bottom);
			UpdateTrialWordsRemainedState();
			if (IsFlashcardActivation || IsPracticeSessionNow)
			{
				mBanner.Visibility = ViewStates.Gone;
			}
			else if (mBannerNeeded)
			{
				var freemiumBannerViewModel = FreemiumBannerViewModel.Create(BannerPosition.SenseScreen_Bottom, new AddToPracticeDescription());
				freemiumBannerViewModel.PurchaseDescription = freemiumBannerViewModel.BannerType != Banner.WordsLimitExceeded
					? (PurchaseDescription)new DictionaryDescription(DictionaryName.Essential)
					: new AddToPracticeDescription();
				mBanner.SetFreemiumBannerModel(freemiumBannerViewModel);
			}
			else
			{
				mBanner.Visibility = ViewStates.Gone;
			}
		}

		private void UpdateTrialWordsRemainedState()
		{
			mWordsRemainedText.Text = mSenseViewModel.TrialWordsRemainedText;
			// The remaining-words hint is hidden whenever the banner already locks practice, the
			// banner reports practice as available, or the screen is a flashcard activation.
			mWordsRemainedText.Visibility = ShouldBannerLock || mBanner.IsPracticeAvailable || IsFlashcardActivation ? ViewStates.Gone : ViewStates.Visible;
		}

        private void ScrollScreenToBottom()
        {
            // Posted so the scroll runs after pending layout passes, when the content height is
            // final.
            mScroll.Post(() => mScroll.FullScroll(FocusSearchDirection.Down));
		}


		/// <summary>
		/// fromTranslation only selects which analytics event is logged; both routes open the same
		/// purchase screen.
		/// </summary>
		private void OnBannerClick(bool fromTranslation = false)
        {    
            FirebaseEventLogger.LogEvent(fromTranslation ? FirebaseEvent.BannerSenseViewTranslationAvailableTapped : FirebaseEvent.BannerSenseViewTapped);
			OpenDictDetailsOrFullFeaturesFrg();
        }

		private void OpenDictDetailsOrFullFeaturesFrg()
		{
			FeatureScreenProvider.OpenPurchaseScreen(new DictionaryDescription(shouldReturnEssential ? DictionaryName.Essential : mSenseViewModel.DictionaryOrigin), NavigationActivity);
		}

		/// <summary>
		/// Called on each OnStart; the handler is removed before it is added so repeated runs keep
		/// a single subscription.
		/// </summary>
		private void InitBottomPracticeButtons()
		{
			mNoConnectionTv.Text = Localized.Common.Error.NoConnection;
			UpdateAddToPracticeTextFromModel();
			mProgress.SetTitlesVisibility(true);
			mAddToPractice.Click -= OnAddToPracticeClick;
			mAddToPractice.Click += OnAddToPracticeClick;
		}

		/// <summary>
		/// Flashcard activation ignores taps, and without a network a snackbar is shown and nothing
		/// changes. Otherwise the progress dialog is shown, the sense is toggled between practicing
		/// and not practicing, and a target words list or senses list is asked to refresh.
		/// </summary>
		protected virtual void OnAddToPracticeClick(object sender, EventArgs eventArgs)
		{
			if (IsFlashcardActivation)
			{
				return;
			}
			if (!Utils.Utils.HasNetworkConnection(Activity))
			{
				Snackbar.Make(View, CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
				return;
			}
			ReactAddToPracticeClick(true);
			try
			{
				if (mSenseViewModel.IsPracticing)
				{
					RemoveFromPractice();
				}
				else
				{
					AddToPractice();
				}
				(TargetFragment as DictWordsListFrg)?.RefreshAdapter(false);
				(TargetFragment as SensesListFragment)?.RefreshAdapterForCardList();
			}
			catch (Exception e)
			{
				// Only exceptions recognized as Jallatia server errors are logged and rethrown;
				// others are dropped here.
				bool isJallatiaServerException;
				var exceptionMessage = JallatiaServerExceptionHandler.GetMessage(e, out isJallatiaServerException);
				if (isJallatiaServerException)
				{
					Android.Util.Log.Error("", exceptionMessage);
					throw;
				}
			}
		}

		/// <summary>
		/// True only when a banner view exists, the model asked for a banner, and that banner
		/// reports the word limit as exceeded.
		/// </summary>
		private bool ShouldBannerLock => mBanner != null && mBannerNeeded && mBanner.IsWordLimitExceeded;

		/// <summary>
		/// Returns false when the button is left disabled or when reading the model failed, true
		/// when the button is usable. A sense already in practice stays clickable even when locked
		/// or disabled, so it can still be removed.
		/// </summary>
		protected virtual bool UpdateAddPracticeButtonVisibiliity()
		{
			try
			{
				mNoConnectionTv.Visibility = ViewStates.Gone;
				mAddToPractice.Visibility = ViewStates.Gone;
				UpdateAddToPracticeTextFromModel();

				// Inside a PracticeActivity the button is always treated as enabled, whatever the
				// model says.
				bool refreshEnabled = Activity is PracticeActivity || mSenseViewModel.PracticeButtonEnabled;
				var canAdd = mSenseViewModel.CanAddToPractice();
				// Invisible, not Gone, keeps the button's space in the layout when it cannot be
				// added.
				mAddToPractice.Visibility = canAdd ? ViewStates.Visible : ViewStates.Invisible;
				var isPracticing = mSenseViewModel.IsPracticing;
				if (!refreshEnabled || ShouldBannerLock)
				{
					if (!isPracticing)
					{
						mAddToPractice.AddLightGrayColor();
						mAddToPractice.Enabled = mAddToPractice.Clickable = false;
						mProgress.Visibility = ViewStates.Gone;
						return false;
					}
				}

				mAddToPractice.Enabled = mAddToPractice.Clickable = true;
				mAddToPracticeContainer.Visibility = ViewStates.Visible;
				if (isPracticing)
				{
					// Learning and review progress appear only for practicing senses and only when
					// the caller asked for progress.
					mProgress.Visibility = mShowProgress ? ViewStates.Visible : ViewStates.Gone;
					mProgress.SetProgress(mSenseViewModel.LearnProgress, mSenseViewModel.ReviewProgress);
				}
				else
				{
					mProgress.Visibility = ViewStates.Gone;
				}

				if (mAddToPractice.Visibility == ViewStates.Visible && !isPracticing)
				{
					// The add-to-practice tooltip is offered only while the button is visible and
					// the sense is not yet practicing.
					OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Dictionary.AddToPracticeButton, mAddToPractice));
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e);
				// Any failure swaps the practice area for the no-connection message and a
				// snackbar.
				mAddToPracticeContainer.Visibility = ViewStates.Gone;
				mNoConnectionTv.Visibility = ViewStates.Visible;
				Snackbar.Make(mNoConnectionTv, CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
				return false;
			}

			return true;
		}

		/// <summary>
		/// Flashcard activation shows "continue" with the branding gradient; otherwise the title
		/// comes from the practice status, red for remove and green for add.
		/// </summary>
		private void UpdateAddToPracticeTextFromModel()
		{
			var isPracticing = mSenseViewModel.IsPracticing;
			mAddToPractice.Text = IsFlashcardActivation ?  Localized.Practice.Continue : mSenseViewModel.GetPracticeButtonTitleByStatus(isPracticing);
			if (IsFlashcardActivation)
			{
				mAddToPractice.AddBrandingGradient();
			}
			else if (isPracticing)
			{
				mAddToPractice.AddRedColor();
			}
			else
			{
				mAddToPractice.AddGreenColor();
			}
		}

		/// <summary>
		/// After the await the fragment may be detached; with no Activity the UI and broadcast
		/// steps are skipped. needReact lets a caller skip dismissing the progress dialog.
		/// </summary>
		protected async void RemoveFromPractice(bool needReact = true)
		{
			await mSenseViewModel.RemoveFromPractice();
			Android.Util.Log.Debug("DictConcreateSenseFrg", "## REMOVED FROM PRACTICE!");
			if (Activity == null)
			{
				return;
			}
			ResetBottomPracticeButtons();
			// The broadcast tells listeners registered for the activation-changed tag that
			// practice content changed.
			Context.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));
			if (needReact)
			{
				ReactAddToPracticeClick(false);
			}
		}

		private bool pressed;

        /// <summary>
        /// Acts as a toggle: true while not pressed shows the dialog, any other call dismisses it
        /// and clears pressed, so a second true while shown also dismisses it. Each call scrolls to
        /// the bottom where the practice button is.
        /// </summary>
        private void ReactAddToPracticeClick(bool clickOrRelease)
        {
            if (progressBar == null)
            {
                progressBar = new ProgressDialogFrg();
            }

            if (clickOrRelease && !pressed)
            {
                progressBar.Show(FragmentManager, null);
                pressed = true;
            }
            else
            {
                progressBar.Dismiss();
                pressed = false;
            }
            ScrollScreenToBottom();
        }

		private bool IsPracticeSessionNow => Activity is PracticeActivity;

		/// <summary>
		/// Mirrors RemoveFromPractice: log, call the model, then, if still attached, refresh the
		/// buttons, broadcast the change and dismiss the dialog.
		/// </summary>
		private async void AddToPractice()
		{
			FirebaseEventLogger.LogEvent(FirebaseEvent.SenseAddToPractice);
			await mSenseViewModel.AddToPractice();
			Android.Util.Log.Debug("DictConcreateSenseFrg", "## ADDED TO PRACTICE!");
			if (Activity == null)
			{
				return;
			}
			ResetBottomPracticeButtons();
			Context.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));
			ReactAddToPracticeClick(false);
		}

		/// <summary>
		/// Readable only inside this class; subclasses can set it but not read it.
		/// </summary>
		protected bool IsFlashcardActivation { private get; set; }

		/// <summary>
		/// Refreshes the banner first because adding a word can use up the trial limit, then the
		/// button; the title refresh is skipped when the button was left disabled.
		/// </summary>
		private async void ResetBottomPracticeButtons()
		{
			UpdateBanner();
			if (IsFlashcardActivation)
			{
				return;
			}
			if (!UpdateAddPracticeButtonVisibiliity())
			{
				return;
			}
			UpdateAddToPracticeTextFromModel();
		}

		private void OnTransUnavailableClick(object sender, EventArgs args)
		{
			shouldReturnEssential = false;
			OnBannerClick(true);
		}

		/// <summary>
		/// Sections are filled in screen order; the image is loaded first so its size and collapse
		/// state are set before the rest fills in.
		/// </summary>
		private async Task InitAsyncData()
		{
			await SetupImageDefinition();

			// Removing before adding keeps a single handler when InitAsyncData runs again, for
			// example on each OnStart.
			mTransUnavailableView.Click -= OnTransUnavailableClick;
			mTransUnavailableView.Click += OnTransUnavailableClick;
			SetUpHeadword();
			if (string.IsNullOrEmpty(mSenseViewModel.WordInflections))
			{
				mPlural.Visibility = ViewStates.Gone;
			}
			else
			{
				mPlural.Text = mSenseViewModel.WordInflections;
			}
			FontsUtil.applyCustomFont(mPlural, FontsUtil.BaufraMedium);
			// The inflections line is styled even when hidden, so it is ready if a later start
			// shows it.
			mPlural.SetDefinitionSenseValueFontSize();

			await UpdateTranslationsList();
			SetUpWiki();
			await SetUpPartnerLogoImage();
			UpdateTitleValueView("definition_view", "definition_title", "definition_value", Localized.Dictionary.DefinitionTableHeader, new string[] { mSenseViewModel.Definition });
			UpdateTitleValueView("collocations_view", "collocations_title", "collocations_value", Localized.Dictionary.CollocationHeader, mSenseViewModel.Collocations);
			UpdateTitleValueView("synonyms_view", "synonyms_title", "synonyms_value", Localized.Dictionary.SynonymsHeader, mSenseViewModel.Synonyms);
			var synonymsTextView = rootView.FindViewById(Resource.Id.synonyms_value);
			// Synonyms handle their own taps through TopTextOnTouch, so the general tap-word
			// handling is told to ignore this view.
			TapWordController.MarkAsTapIgnored(synonymsTextView);
			synonymsTextView.Touch -= TopTextOnTouch;
			synonymsTextView.Touch += TopTextOnTouch;
			await SetUpExamples();
		}

		private void SetUpHeadword()
		{
			var leftFlag = rootView.FindViewById<ImageView>(Resource.Id.left_flag);
			// The flag is read from a bundled image path built from the model's flag name.
			leftFlag.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName("Images/Controller/Dictionary/Flags/" + mSenseViewModel.FlagName, Context));
			rootView.FindViewById<ImageView>(Resource.Id.key_image).Visibility =
				mSenseViewModel.Model.sense.isKeySense ? ViewStates.Visible : ViewStates.Gone;
			var headwordView = rootView.FindViewById<TextView>(Resource.Id.primary_language);
			FontsUtil.applyCustomFont(headwordView, FontsUtil.BaufraDemibold);
			var itemColor = Application.Current.Colors.PrimaryCorporate.ToAndroidColor();
			// Converts the corporate color to an RRGGBB hex string for the HTML font tag, e.g.
			// R=255, G=128, B=0 gives "FF8000".
			string color = itemColor.R.ToString("X2") + itemColor.G.ToString("X2") + itemColor.B.ToString("X2");
			// HTML collapses raw newlines, so they become <br> to keep multi-line headwords on
			// separate lines.
			string wordSingular = mSenseViewModel.WordSingular.Replace("\n", "<br>");
			// Headword in big bold text followed, after three tabs, by the part of speech in small
			// corporate-colored text.
			headwordView.TextFormatted = (Html.FromHtml("<big><b>" + wordSingular + "</b></big>" + "<small><font color=\"#" + color + "\">\t\t\t" + mSenseViewModel.WordPOS + " </font></small>"));
		}

		private async Task SetUpExamples()
		{
			await mExamplesViewModel.FetchAsync();
			var exampleLabel = rootView.FindViewById<TextView>(Resource.Id.exampleSentencesTextView);
			exampleLabel.SetTextColor(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			// Examples are read from section 0 only; with no rows the header is hidden and the
			// list is left as it was.
			if (mExamplesViewModel == null || mExamplesViewModel.GetRowsCount(0) == 0)
			{
				exampleLabel.Visibility = ViewStates.Gone;
				return;
			}
			var examplesView = rootView.FindViewById<LinearLayout>(Resource.Id.usages_list);
			// Old rows are removed because this runs on every OnStart.
			examplesView.RemoveAllViews();
			for (int i = 0; i < mExamplesViewModel.GetRowsCount(0); i++)
			{
				var model = mExamplesViewModel.GetModel(IndexPath.CreateFlat(i));
				// Null models and rows that failed to inflate are skipped rather than stopping the
				// loop.
				if (model != null)
				{
					var itemView = CreateExampleItemView(model);
					if (itemView != null)
					{
						examplesView.AddView(itemView);
					}
				}
			}
			exampleLabel.Text = Localized.Dictionary.ExamplesTableHeader;
			exampleLabel.SetTextColor(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			FontsUtil.applyCustomFont(exampleLabel, FontsUtil.BaufraDemibold);
			exampleLabel.SetDefinitionTitleFontSize();
		}

		/// <summary>
		/// The wiki section is always hidden.
		/// </summary>
		private void SetUpWiki()
		{
			rootView.FindViewById<LinearLayout>(Resource.Id.wiki_view).Visibility = ViewStates.Gone;
		}

		private async Task SetUpPartnerLogoImage()
		{
			// The logo file is requested for the device's screen resolution; an empty path means
			// there is no logo to show.
			var path = await mSenseViewModel.GetPartnerLogoImageFile(Utils.Utils.GetDeviceScreenResulotion(Activity));
			var imageView = rootView.FindViewById<ImageView>(Resource.Id.partner_logo_image);
			imageView.Visibility = string.IsNullOrEmpty(path) ? ViewStates.Gone : ViewStates.Visible;
			if (!string.IsNullOrEmpty(path))
			{
				ImageUtils.SetAdjustedBitmapFromFileOrFromCache(imageView, path, false, true);
			}
			showDictionary = string.IsNullOrEmpty(path);
		}

		/// <summary>
		/// Views are found by resource name at run time, so the three names must match ids in the
		/// sense layout. Hides the whole container when the list is null or empty or its first
		/// value is empty; otherwise joins values with ", " and ends with a space, e.g. ["big",
		/// "large"] gives "big, large ".
		/// </summary>
		private void UpdateTitleValueView(string containeResName, string titleResName, string valueResName, string title,
		string[] values)
		{
			if (rootView == null || Activity == null)
				return;

			if (values == null || values.Length == 0 || string.IsNullOrEmpty(values[0]))
			{
				rootView.FindViewById<LinearLayout>(Activity.Resources.GetIdentifier(containeResName, "id",
				Activity.PackageName)).Visibility = ViewStates.Gone;
				return;
			}

			var titleView = rootView.FindViewById<TextView>(Activity.Resources.GetIdentifier(titleResName, "id",
			Activity.PackageName));
			titleView.Text = title;
			titleView.SetTextColor(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
			FontsUtil.applyCustomFont(titleView, FontsUtil.BaufraDemibold);
			titleView.SetDefinitionTitleFontSize();

			var valueView = rootView.FindViewById<TextView>(Activity.Resources.GetIdentifier(valueResName, "id",
			Activity.PackageName));
			valueView.Text = string.Empty;
			var added = string.Empty;
			for (int i = 0; i < values.Length; i++)
			{
				added += values[i] + (i == values.Length - 1 ? " " : ", ");
			}
			valueView.Text = added;
			FontsUtil.applyCustomFont(valueView, FontsUtil.BaufraMedium);
			valueView.SetDefinitionSenseValueFontSize();
		}

		private async Task UpdateTranslationsList()
		{
			await mTranslationsViewModel.FetchAsync();
			// Translations are always listed during flashcard activation or a practice session,
			// even if the model says they are unavailable; otherwise the unavailable section is
			// shown, and tapping it leads to the purchase screen.
			var shouldShowTranslations = mTranslationsViewModel.IsTranslationAvailable || IsFlashcardActivation || IsPracticeSessionNow;
			if (shouldShowTranslations)
			{
				translationTitle.Text = Localized.Dictionary.TranslationTableHeader;
				translationTitle.SetTextColor(Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
				FontsUtil.applyCustomFont(translationTitle, FontsUtil.BaufraDemibold);
				translationTitle.SetDefinitionTitleFontSize();
				mTransUnavailableView.Visibility = ViewStates.Gone;
				mTranslationsContainer.RemoveAllViews();
				foreach (var translation in mTranslationsViewModel.ViewModels)
				{
					// Translations with an empty description get no row.
					if (!string.IsNullOrEmpty(translation.Description))
					{
						var translationItemView = mInflater.Inflate(Resource.Layout.sense_translation_item, mTranslationsContainer, false);
						var description = translationItemView.FindViewById<TextView>(Resource.Id.language);
						var flag = translationItemView.FindViewById<ImageView>(Resource.Id.language_flag);
						description.Text = translation.Description;
						TapWordController.MarkAsTapIgnored(description);
						FontsUtil.applyCustomFont(description, FontsUtil.BaufraMedium);
						description.SetDefinitionSenseValueFontSize();
						flag.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(translation.FlagImageFile.Path, Activity));
						mTranslationsContainer.AddView(translationItemView);
					}
				}
			}
			else
			{
				ShowTransUnavailableSection(mTransUnavailableView);
			}
			// The section stays visible when the model has entries even if every description was
			// empty, since it checks the count, not the rows added.
			mTranslationView.Visibility = shouldShowTranslations && mTranslationsViewModel.ViewModels != null && mTranslationsViewModel.ViewModels.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// The image and container stay Invisible while decoding so they keep their measured size,
		/// which is used for sampling and for the expanded size. A missing path or any failure
		/// hides both.
		/// </summary>
		private async Task SetupImageDefinition()
		{
			topView = rootView.FindViewById<LinearLayout>(Resource.Id.values_container);
			senseContainer = rootView.FindViewById<View>(Resource.Id.concrete_sense_container);
			mImageDefinition = rootView.FindViewById<ImageView>(Resource.Id.definition_image);
			imageContainer = rootView.FindViewById<FrameLayout>(Resource.Id.image_view);
			try
			{
				var path = await mSenseViewModel.LoadImageAsync();
				if (string.IsNullOrEmpty(path))
				{
					mImageDefinition.Visibility = ViewStates.Gone;
					imageContainer.Visibility = ViewStates.Gone;
					return;
				}
				imageContainer.Visibility = ViewStates.Invisible;
				mImageDefinition.Visibility = ViewStates.Invisible;
				imageCollapsebutton = rootView.FindViewById<ImageView>(Resource.Id.collapse_button);
				imageCollapsebutton.SetColorFilter(Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);
				var bitmap = await ImageUtils.DecodeSampledBitmapFromFile(mImageDefinition.Context, path, mImageDefinition.Width, mImageDefinition.Height);
				mImageDefinition.SetImageBitmap(bitmap);
				mImageDefinition.Invalidate();
				int originalWidth = bitmap.Width;
				int originalHeight = bitmap.Height;
				var newWidth = mImageDefinition.Width;
				// Expanded height keeps the aspect ratio at the view's width: a 400x300 bitmap in
				// an 800-pixel-wide view gives 300*800/400 = 600.
				expandedHeight = bitmap.Height * mImageDefinition.Width / bitmap.Width;
				expandedWidth = newWidth;
				// Integer division: 400x300 gives 1, so the image becomes tappable and starts
				// collapsed; 1200x300 gives 4, so the collapse button is hidden and the image
				// stays at full size.
				if ((originalWidth / originalHeight) < 3)
				{
					imageContainer.Click -= OnImageTap;
					imageContainer.Click += OnImageTap;
					OnImageTap(null, null);
				}
				else
				{
					imageCollapsebutton.Visibility = ViewStates.Gone;
				}
				imageContainer.Visibility = ViewStates.Visible;
				mImageDefinition.Visibility = ViewStates.Visible;
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e);
				mImageDefinition.Visibility = ViewStates.Gone;
				imageContainer.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Turns the shared banner layout into a green "available in the full dictionary" notice
		/// with its icon shown.
		/// </summary>
		private void ShowTransUnavailableSection(View root)
		{
			var view = root.FindViewById<TextView>(Resource.Id.banner_body);
			view.Text = Localized.Dictionary.TranslationAvailableInFullDictionary;
			view.Gravity = GravityFlags.Center;
			FontsUtil.applyCustomFont(view, FontsUtil.BaufraMedium);
			root.FindViewById<ImageView>(Resource.Id.banner_body_icon).Visibility = ViewStates.Visible;
			root.SetBackgroundColor(Resources.GetColor(Resource.Color.green_frame));
			root.Visibility = ViewStates.Visible;
		}

		private View CreateExampleItemView(Example model)
		{
			try
			{
				// Rows are inflated with the application context's inflater and no parent, so the
				// row's own layout params are not applied until it is added to the list.
				var li = (LayoutInflater)Activity.ApplicationContext.GetSystemService(Service.LayoutInflaterService);
				var view = li.Inflate(Resource.Layout.dictionary_sense_usage_row, null);
				var exampleView = view.FindViewById<TextView>(Resource.Id.example);

				FontsUtil.applyCustomFont(exampleView, FontsUtil.BaufraRegular);
				exampleView.SetExamplesFontSize();

				exampleView.Text = model.Description;
				return view;
			}
			catch (Exception e)
			{
				// A row that fails to build is logged and returned as null, which SetUpExamples
				// skips.
				System.Console.WriteLine(e.Message + "\n" + e.StackTrace);
				return null;
			}
		}

		/// <summary>
		/// Only the finger-up event selects a word, and only that event is marked handled; the
		/// offset must fall inside the text.
		/// </summary>
		private void TopTextOnTouch(object sender, View.TouchEventArgs args)
		{
			if (args.Event.Action == MotionEventActions.Up)
			{
				var textView = sender as TextView;
				var index = TextViewUtil.GetOffsetForPosition(textView, args.Event.GetX(), args.Event.GetY());
				if (index >= 0 && !string.IsNullOrEmpty(textView.Text) && index < textView.Text.Length)
				{
					TapWord(index, textView);
				}
				args.Handled = true;
			}
		}

		/// <summary>
		/// The tapped piece is picked by counting commas before the offset: in "big, large, huge "
		/// an offset inside "large" has one comma before it, so piece 1, " large", is looked up
		/// with its surrounding spaces as split.
		/// </summary>
		private void TapWord(int index, TextView sender)
		{
			char dividerChar = ',';
			var i = sender.Text.Substring(0, index).ToCharArray().Where(s => s == dividerChar).Count();
			var word = sender.Text.Split(dividerChar)[i];
			if (string.IsNullOrEmpty(word))
			{
				return;
			}
			UiPattern pattern = null;
			// A word with an English sense opens its senses list; anything else opens a dictionary
			// search for it.
			if (mSenseViewModel.TryGetSense(word, SolvoVia.Dictionaries.Language.ENGLISH, out pattern))
			{
				OpenSensesScreen(pattern);
			}
			else
			{
				OpenDictionaryScreen(word);
			}
		}

		private void OpenSensesScreen(UiPattern uiPattern)
		{
			// Posted to the UI thread before pushing the senses list, built at index path (0, 0).
			Activity.RunOnUiThread(() =>
				{
					var path = IndexPath.Create(0, 0);
					var senseListFrg = SensesListFragment.GetInstance(new WordViewModel(uiPattern, path));
					this.NavigationActivity.PushFragment(senseListFrg);
				});
		}

		private void OpenDictionaryScreen(string word)
		{
			var inf = new Bundle();
			// The words list reads its search text from this argument key.
			inf.PutString("DictWordsListFrg.SearchArgTag", word);

			var dictFrg = DictWordsListFrg.GetInstance(inf);
			this.NavigationActivity.PushFragment(dictFrg);
		}

		/// <summary>
		/// Toggles between full size and 30% size; enabling Changing transitions on the top
		/// container with the 500 ms duration makes the surrounding layout animate to the new size
		/// instead of jumping.
		/// </summary>
		private void OnImageTap(object sender, EventArgs eventArgs)
		{
			expanded = !expanded;
			imageCollapsebutton.SetImageResource(expanded ? Resource.Drawable.decrease : Resource.Drawable.increase);
			topView.LayoutTransition.EnableTransitionType(Android.Animation.LayoutTransitionType.Changing);
			topView.LayoutTransition.SetDuration(animDuration);
			mImageDefinition.LayoutParameters = new FrameLayout.LayoutParams(expanded ? expandedWidth : (int)(expandedWidth * scaleValue),
				expanded ? expandedHeight : (int)(expandedHeight * scaleValue))
			{
				BottomMargin = padding,
				TopMargin = padding,
				Gravity = GravityFlags.Center
			};
			mImageDefinition.Invalidate();
			imageContainer.Invalidate();
			topView.Invalidate();
			senseContainer.Invalidate();
		}
	}
}
