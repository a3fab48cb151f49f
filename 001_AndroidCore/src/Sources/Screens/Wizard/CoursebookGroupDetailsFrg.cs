/*
 * Shows one coursebook group as a screen: a header built from the group row view, the group's
 * books in a list, a selected-count label and an OK button. OnCreate fetches the group and
 * downloads covers; OnCreateView builds views in a fixed order and then calls UpdateData, which
 * needs the header, list adapter, label and button that the init methods create. The list adapter
 * refetches and refreshes the screen through a callback. OK saves the activation, then either
 * starts the main activity during onboarding or logs one event per changed book and navigates
 * back.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using static Mobile.Home.GroupBooksViewModel;
using System;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Mobile.Core.ViewModel.Home;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Wizard
{
    public class CoursebookGroupDetailsFrg : FragmentDisp
    {
        protected readonly GroupBookViewModel viewModel;
        private View rootView;
        private ListView listView;
        private TextView bottomCountTextView;
        private TextView okButton;
        private MyCoursebooksAdapter adapter;
        CoursebookGroupAdapter.GroupCoursebookViewHolder bookDescriptionView;
        private const int imageWidth = 88;
        private const int imageHeight = 124;
        private const int cornerRadius = 4;

        public bool FromStart { get; set; }

        public bool SinglePage { get; set; }

        public CoursebookGroupDetailsFrg(GroupBookViewModel viewModel)
        {
            this.viewModel = viewModel;
        }
        public CoursebookGroupDetailsFrg()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            rootView = inflater.Inflate(Resource.Layout.coursebooks_groups_frg, container, false);

            InitTopNavigationView();
            InitHeaderView();
            InitListView();
            InitBottomView();

            UpdateData();
            return rootView;
        }

        /// <summary>
        /// async void: the framework continues after the first await, so OnCreateView can run
        /// before the fetch or cover download finishes, and nothing here calls UpdateData when they
        /// do.
        /// </summary>
        public async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetNavigationBarHidden(true);
            SetNavigationBarTitle(String.Empty);

            await viewModel.FetchAsync();
            await viewModel.DownloadCovers();
        }

        public override void OnResume()
        {
            base.OnResume();

            (Activity as MainActivity)?.HideTabs(true);
        }

        private void InitHeaderView()
        {
            var topHeaderView = rootView.FindViewById<LinearLayout>(Resource.Id.top_header_view);
            topHeaderView.Visibility = ViewStates.Visible;
            // Reuses the list row view as the header; Reload fills it from the same group model.
            bookDescriptionView = new CoursebookGroupAdapter.GroupCoursebookViewHolder(Activity);
            topHeaderView.AddView(bookDescriptionView, 0);

            var headerParams = bookDescriptionView.LayoutParameters as LinearLayout.LayoutParams;
            // These margins are in pixels, unlike the cover size, which is converted from dp.
            headerParams.LeftMargin = 20;
            headerParams.RightMargin = 20;
            bookDescriptionView.LayoutParameters = headerParams;

            var coverParams = bookDescriptionView.CoverImageView.LayoutParameters;
            // The cover is set to 88 by 124 dp.
            coverParams.Width = Utils.Utils.DpToPx(Activity, imageWidth);
            coverParams.Height = Utils.Utils.DpToPx(Activity, imageHeight);
            bookDescriptionView.CoverImageView.LayoutParameters = coverParams;
            bookDescriptionView.Reload(viewModel);
        }

        private void InitBottomView()
        {
            bottomCountTextView = rootView.FindViewById<TextView>(Resource.Id.bottom_count_text_view);
            FontsUtil.applyCustomFont(bottomCountTextView, FontsUtil.BaufraRegular);
            bottomCountTextView.Text = viewModel.AllSelectedBooksCountString;

            okButton = rootView.FindViewById<TextView>(Resource.Id.ok_button);
            okButton.Text = Localized.Common.Button.Ok;
            okButton.Click += async (sender, e) =>
            {
                // Activation is saved before any navigation or event logging.
                await viewModel.SaveActivation();

                if (FromStart)
                {
                    FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingContentSelectorFinished);
                    ShowReadyFragment();
                }
                else
                {
                    // One event per changed book; two added and one removed books log three
                    // events.
                    for(int i = 0; i < viewModel.DeactivatedBooksCount; i++)
                    {
                        FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.WordListsRemoved);
                    }
                    for (int i = 0; i < viewModel.ActivatedBooksCount; i++)
                    {
                        FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.WordListAdded);
                    }

                    // Goes back twice when the group is not single and once otherwise.
                    OnBackButtonPressed();
                    if (viewModel.IsSingle == false)
                    {
                        OnBackButtonPressed();
                    }
                }
            };
        }

        private void InitTopNavigationView()
        {
            var titleLabel = rootView.FindViewById<TextView>(Resource.Id.main_title_text_view);
            titleLabel.Text = Localized.Wizard.SelectCoursebook;
            FontsUtil.applyCustomFont(titleLabel, FontsUtil.BaufraRegular);

            var backButton = rootView.FindViewById<ImageView>(Resource.Id.close_button);
            backButton.Click += (sender, e) => OnBackButtonPressed();
            backButton.SetImageResource(Resource.Drawable.back);
            // SinglePage must be set before the view is created to hide the back button.
            backButton.Visibility = SinglePage ? ViewStates.Gone : ViewStates.Visible;
        }

        private void InitListView()
        {
            listView = rootView.FindViewById<ListView>(Resource.Id.my_coursebooks_list);
            // The adapter's callback refetches the group and then refreshes the count, button and
            // header.
            adapter = new MyCoursebooksAdapter(NavigationActivity, viewModel.Books,
            async () => 
            {
                await viewModel.FetchAsync();
                UpdateData(); 
            }, 
            MyCoursebooksAdapter.Mode.CoursebookDetails)
            {
                GroupBookViewModel = viewModel
            };

            listView.Adapter = adapter;
            listView.ItemClick += OnListItemClick;
        }

        private void UpdateData()
        {
            bottomCountTextView.Text = viewModel.AllSelectedBooksCountString;
            okButton.Enabled = viewModel.NextStepEnabled;
            // A disabled button uses a plain colour resource as its background.
            okButton.SetBackgroundResource(viewModel.NextStepEnabled ? Resource.Drawable.wizard_button_background : Resource.Color.white_gray);
            bookDescriptionView.Reload(viewModel);
            adapter.NotifyDataSetChanged();
        }

        public virtual void ShowReadyFragment()
        {
            var intent = new Intent(this.Activity, Main.Instance.MainActivityType);
            // ClearTop with NewTask starts the main activity fresh, on top of a cleared stack.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            StartActivity(intent);
            FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingContentSelectorFinished);
        }

        /// <summary>
        /// Empty hook for subclasses to handle book taps.
        /// </summary>
        protected virtual void OnListItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {

        }
    }
}
