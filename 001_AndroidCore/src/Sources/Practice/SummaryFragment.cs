/*
 * Shows the results screen after a practice session. It fills a read-only petal chart and score
 * labels from SummaryViewModel, and hides the knowledge-points group. OnCreateView must run first,
 * because OnStart later styles the buttons it looked up. OnStart asks the view model whether
 * another session may follow, then sets up either "next practice" plus "finish", or a single
 * "finish" button. Click handlers go through SetButtonClick, so repeated OnStart calls replace
 * handlers rather than adding to them. Finishing goes back to the main activity, while continuing
 * hands a fresh view model to the hosting PracticeActivity. Without a view model, no view is built
 * and OnStart returns early.
 */
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Practice.Widgets;
using Android.Core.Sources.Statistics;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Practice;
using System;
using System.Collections.Generic;
using static Android.Widget.ScrollView;
using SolvoVia.Common;
using System.Threading.Tasks;

namespace Android.Core.Sources.Practice
{
    public class SummaryFragment : FragmentDisp
    {
        /// <summary>
        /// Tag used for every breadcrumb this fragment leaves.
        /// </summary>
        private const string BreadcrumbTag = "PracticeSummaryFrg";
        private const string BreadcrumbFile = "/Users/developer/Projects/App/sources/mobile-android/Android.Core/Sources/Practice/SummaryFragment.cs";

        private SummaryViewModel mViewModel;

        private FibuView mFibuView;
        private Button practiceButton;
        private Button nextButton;

        private ScrollableView scrollableView;
        private ImageButton scrollButton;
        /// <summary>
        /// Last scroll-button state applied, compared in UpdateScrollButton to skip repeated
        /// updates.
        /// </summary>
        private PracticeViewModel.ScrollButtonState currentScrollState;
        /// <summary>
        /// Lets StartNextPractice run only once, so fast repeated taps cannot start several
        /// sessions.
        /// </summary>
        private CallOnceGuard callOnce = new CallOnceGuard();
        /// <summary>
        /// Stores the handler attached to each button, because a lambda can only be detached
        /// through its original reference.
        /// </summary>
        private readonly Dictionary<Button, EventHandler> buttonClickHandlers = new Dictionary<Button, EventHandler>();

        /// <summary>
        /// Android re-creates fragments through the parameterless constructor. In that case
        /// mViewModel stays null and OnCreateView builds nothing.
        /// </summary>
        public SummaryFragment() { }

        public SummaryFragment(SummaryViewModel viewModel)
        {
            mViewModel = viewModel;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Returning null means the fragment has no view. The fields below stay null, which is
            // why OnResume uses a null-conditional call.
            if (mViewModel == null)
            {
                return null;
            }
            View view = inflater.Inflate(Resource.Layout.practice_summary, container, false);

            mFibuView = view.FindViewById<FibuView>(Resource.Id.fibuControl);
            // The chart only displays the four petal values copied from the view model; ReloadData
            // then redraws it.
            mFibuView.UserInteractionEnabled = false;
            mFibuView.FluencyPetals = mViewModel.FluencyPetals;
            mFibuView.SemanticsPetals = mViewModel.SemanticsPetals;
            mFibuView.GrammarPetals = mViewModel.GrammarPetals;
            mFibuView.SpellingPetals = mViewModel.SpellingPetals;
            mFibuView.ReloadData(null);

            nextButton = view.FindViewById<Button>(Resource.Id.finish_practice);
            practiceButton = view.FindViewById<Button>(Resource.Id.start_practice_button);

            TextView labelDone = view.FindViewById<TextView>(Resource.Id.labelDone);
            labelDone.applyCustomFont(FontsUtil.BaufraDemibold);
            labelDone.Text = CommonResources.Title.Done;

            TextView labelPracticedItems = view.FindViewById<TextView>(Resource.Id.labelPracticedItems);
            labelPracticedItems.applyCustomFont(FontsUtil.BaufraMedium);
            labelPracticedItems.Text = mViewModel.SummaryMessage;

            TextView labelBadgeUnlocked = view.FindViewById<TextView>(Resource.Id.labelBadgeUnlocked);
            labelBadgeUnlocked.applyCustomFont(FontsUtil.BaufraDemibold);
            labelBadgeUnlocked.Text = mViewModel.BadgesNames;

            TextView labelTotalScore = view.FindViewById<TextView>(Resource.Id.labelTotalScore);
            labelTotalScore.applyCustomFont(FontsUtil.BaufraMedium);
            labelTotalScore.Text = CommonResources.Title.TotalScore;

            //Account Level
            TextView accountLevel = view.FindViewById<TextView>(Resource.Id.accountLevel);
            accountLevel.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            accountLevel.applyCustomFont(FontsUtil.BaufraDemibold);
            accountLevel.Text = mViewModel.UserLevelText;

            TextView labelAccountLevel = view.FindViewById<TextView>(Resource.Id.labelAccount);
            labelAccountLevel.applyCustomFont(FontsUtil.BaufraDemibold);
            labelAccountLevel.Text = mViewModel.UserLevelSubText;

            TextView levelIncrement = view.FindViewById<TextView>(Resource.Id.levelIncrement);
            levelIncrement.applyCustomFont(FontsUtil.BaufraDemibold);
            levelIncrement.Text = mViewModel.EarnedLevelPercentsText;

            //Knowledge Points
            TextView knowledgeTotalPoints = view.FindViewById<TextView>(Resource.Id.knowledgePoints);
            // All three knowledge-point views are hidden; only level and experience are shown.
            knowledgeTotalPoints.Visibility = ViewStates.Gone;

            TextView labelKnowledge = view.FindViewById<TextView>(Resource.Id.labelKnowledge);
            labelKnowledge.Visibility = ViewStates.Gone;

            TextView knowledgeIncrement = view.FindViewById<TextView>(Resource.Id.knowledgeIncrement);
            knowledgeIncrement.Visibility = ViewStates.Gone;

            //Experience Points
            TextView experiencePoints = view.FindViewById<TextView>(Resource.Id.experiencePoints);
            experiencePoints.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
            experiencePoints.applyCustomFont(FontsUtil.BaufraDemibold);
            experiencePoints.Text = mViewModel.TotalExperiencePointsText;
            
            TextView labelExperience = view.FindViewById<TextView>(Resource.Id.labelExperience);
            labelExperience.applyCustomFont(FontsUtil.BaufraDemibold);
            labelExperience.Text = mViewModel.EarnedExperienceSubText;

            TextView experienceIncrement = view.FindViewById<TextView>(Resource.Id.experienceIncrement);
            experienceIncrement.applyCustomFont(FontsUtil.BaufraDemibold);
            experienceIncrement.Text = mViewModel.EarnedExperiencePointsText;

            scrollableView = view.FindViewById<ScrollableView>(Resource.Id.scrollable_view);
            scrollButton = view.FindViewById<ImageButton>(Resource.Id.scroll_button);
            // Needs both scrollableView and scrollButton, so it must follow the two lookups above.
            InitScroll();

            SetNavigationBarHidden(true);

            return view;
        }

        public async override void OnStart()
        {
            base.OnStart();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Fragment_Started, BreadcrumbTag, BreadcrumbFile, "OnStart", 117);
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Tab_Selected, BreadcrumbTag, BreadcrumbFile, "OnStart", 119);
            if (mViewModel == null)
            {
                return;
            }

            // The && short-circuits, so a cancelled session never calls NextSessionEnabled. Until
            // this await completes, the buttons keep their layout text and have no click handlers.
            bool nextSessionEnabled = mViewModel.PracticeSessionWasCancelled == false && await mViewModel.NextSessionEnabled();
            if (nextSessionEnabled)
            {
                // When a next session is possible, practiceButton takes the primary style and
                // starts it, and nextButton becomes the secondary "finish" action. Otherwise
                // practiceButton itself finishes, and nextButton is hidden below.
                SetDefaultButton(practiceButton, Mobile.Tools.Localized.Practice.NextPractice, StartNextPractice);
                SetNonDefaulButton(nextButton, Mobile.Tools.Localized.Practice.FinishPractice, FinishPractice);
            }
            else
            {
                SetDefaultButton(practiceButton, Mobile.Tools.Localized.Practice.FinishPractice, FinishPractice);
            }
            // Click handlers are replaced on each OnStart call, so each button keeps one handler;
            // StartNextPractice is additionally protected by callOnce.
            nextButton.Visibility = nextSessionEnabled ? ViewStates.Visible : ViewStates.Gone;
        }

        public async override void OnResume()
        {
            base.OnResume();
            // Waits half a second before initialising the scroll view. scrollableView is null when
            // OnCreateView returned early.
            await Task.Delay(500);
            scrollableView?.InitScroll();
        }

        public void InitScroll()
        {
            scrollButton.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);
            // Removing the handler before adding it leaves exactly one subscription, even if
            // InitScroll runs again.
            scrollButton.Click -= ScrollButtonClick;
            scrollButton.Click += ScrollButtonClick;
            scrollButton.Visibility = ViewStates.Gone;
            // From here on, scroll-state changes reported by the scroll view drive the button.
            scrollableView.Scrolled += UpdateScrollButton;
            // Because the state is set to None first, the following call returns at its equality
            // check; the button stays hidden from the line above.
            currentScrollState = PracticeViewModel.ScrollButtonState.None;
            UpdateScrollButton(currentScrollState);
        }

        private void ScrollButtonClick(object sender, EventArgs e)
        {
            scrollableView?.Scroll();
        }

        private void UpdateScrollButton(PracticeViewModel.ScrollButtonState state)
        {
            if (scrollButton == null)
                return;
            // Repeated reports of the same state do nothing, so the show animation does not
            // restart while scrolling.
            if (currentScrollState == state)
                return;

            if (state == PracticeViewModel.ScrollButtonState.None)
            {
                scrollButton.Visibility = ViewStates.Gone;
                // Hiding records the Hidden state so a later show in any direction is applied.
                currentScrollState = state;
                return;
            }

            // Down points the arrow downward with a 180° rotation; any other visible state leaves
            // it at 0°.
            scrollButton.Rotation = state == PracticeViewModel.ScrollButtonState.Down ? 180 : 0;
            // None has already returned above, so this always passes true and shows the button
            // with animation.
            scrollButton.SetVisibilityWithAnimation(state != PracticeViewModel.ScrollButtonState.None, null);
            scrollButton.Invalidate();
            currentScrollState = state;
        }

        public override void OnStop()
        {
            base.OnStop();
            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Fragment_Stopped, BreadcrumbTag, BreadcrumbFile, "OnStop", 179);
        }

        public override void OnBackButtonPressed()
        {
            // The back button leaves the same way as the finish button.
            FinishPractice();
        }

        /// <summary>
        /// Primary style: wizard background with white text. SetNonDefaulButton uses the framed
        /// background with the brand-coloured text.
        /// </summary>
        private void SetDefaultButton(Button button, string title, Action onClick)
        {
            button.applyCustomFont(FontsUtil.BaufraDemibold);
            button.Text = title;
            SetButtonClick(button, onClick);
            button.SetBackgroundResource(Resource.Drawable.wizard_button_background);
            button.SetTextColor(Color.White);
        }

        private void SetNonDefaulButton(Button button, string title, Action onClick)
        {
            button.applyCustomFont(FontsUtil.BaufraDemibold);
            button.Text = title;
            SetButtonClick(button, onClick);
            button.SetBackgroundResource(Resource.Drawable.blue_filled_frame);
            button.SetTextColor(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
        }

        private void SetButtonClick(Button button, Action onClick)
        {
            // Detaches the handler stored for this button, if any. For example, a second OnStart
            // removes the first lambda before attaching the new one.
            if (buttonClickHandlers.TryGetValue(button, out EventHandler previous))
            {
                button.Click -= previous;
            }
            EventHandler handler = (s, a) => onClick();
            buttonClickHandlers[button] = handler;
            button.Click += handler;
        }

        private void FinishPractice()
        {
            // Returns to the main activity by starting its type again with clear flags, then
            // finishing this activity.
            Intent intent = new Intent(Activity, Main.Instance.MainActivityType);
            
            if(mViewModel.ShouldNavigateHome)
            {
                // A static flag set before the intent starts, so the main activity can read it
                // when it comes up.
                MainActivity.ShowHome = true;
            }

            // ClearTop removes activities above an existing main activity. When heading home,
            // ClearTask is added so the current task is cleared as well.
            intent.AddFlags(mViewModel.ShouldNavigateHome ? ActivityFlags.ClearTop | ActivityFlags.ClearTask : ActivityFlags.ClearTop);
            StartActivity(intent);
            Activity.Finish();
        }

        private void StartNextPractice()
        {
            // Only the first call passes the guard; later taps return here.
            if (!callOnce.ShouldCall())
            {
                return;
            }
            // pop pracitce workout
            (Activity as PracticeActivity).Pop();
            // start next practice session
            (Activity as PracticeActivity).Model = mViewModel.GetNextPracticeViewModel();
            (Activity as PracticeActivity).InitializeExercisesAsync(true);
        }
    }
}
