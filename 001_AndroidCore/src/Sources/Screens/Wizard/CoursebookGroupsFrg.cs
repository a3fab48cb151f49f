/*
 * A fragment that lists coursebook groups, either during onboarding or from the menu, lets the
 * user open a group's details, and saves the selection with an OK button. OnCreate builds the view
 * model in Intro or Menu state from FromStart, then fetches groups and covers asynchronously.
 * OnCreateView reads that view model when it wires the title, bottom bar and list. UpdateData
 * copies the count text and the OK button state from the view model and refreshes the adapter. The
 * list click handler is removed before leaving the screen and added again in
 * DidAppearFromBackStack, so it is never subscribed twice.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Home;
using static Mobile.Home.GroupBooksViewModel;
using Android.Core.Sources.Utils;
using Mobile.Tools;
using Mobile.Core.Tools;
using Android.Content;
using Android.Core.Sources.Base;
using Android.App;
using Mobile.Core.ViewModel.Home;

namespace Android.Core.Sources.Screens.Wizard
{
    public class CoursebookGroupsFrg : FragmentDisp
    {
        ListView listView;
        TextView bottomCountTextView;
        TextView okButton;
        CoursebookGroupAdapter adapter;
        const int cornerRadius = 4;

        /// <summary>
        /// Must be set before OnCreate runs, because OnCreate reads it once to choose the view
        /// model state.
        /// </summary>
        public bool FromStart { get; set; }
        public GroupBooksViewModel ViewModel { get; set; }

        public CoursebookGroupsFrg() : base()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.coursebooks_groups_frg, container, false);
            InitTopNavagationView(view);
            InitBottomView(view);
            InitList(view);
            UpdateData();

            return view;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetNavigationBarHidden(true);
            // Android calls OnCreate before OnCreateView, so the view model exists when
            // InitTopNavagationView and InitList read it. The Intro state hides the close button
            // and makes OK open the main activity.
            ViewModel = new GroupBooksViewModel(FromStart ? GroupBooksViewModel.State.Intro : GroupBooksViewModel.State.Menu);
            // async void: the view may be built before fetching ends, so UpdateData runs once
            // fetching finishes if the view already exists.
            await ViewModel.FetchAsync();
            if (View != null) UpdateData();
            // Cover download starts only after the fetched data has been shown.
            await ViewModel.DownloadCovers();
        }
        
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            if (!hidden)
            {
                // Refreshes as the screen is shown again, so counts and list are current when it
                // becomes visible.
                UpdateData();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            (Activity as MainActivity)?.HideTabs(true);
            UpdateData();
        }

        public override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            UpdateData();
            // Restores the handler that ShowDetailsFragment removed when the details screen was
            // pushed.
            listView.ItemClick += OnListItemClick;
        }

        protected virtual void ShowReadyFragment()
        {
            listView.ItemClick -= OnListItemClick;
            var intent = new Intent(Activity, Main.Instance.MainActivityType);
            // ClearTask with NewTask starts the main activity as a fresh task, removing this
            // wizard from the back stack.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(intent);
            FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingContentSelectorFinished);
        }

        protected virtual void ShowDetailsFragment(GroupBookViewModel model)
        {
            listView.ItemClick -= OnListItemClick;
            NavigationActivity.PushFragment(new CoursebookGroupDetailsFrg(model) { FromStart = FromStart });
        }

        void InitTopNavagationView(View rootView)
        {
            var textView = rootView.FindViewById<TextView>(Resource.Id.main_title_text_view);
            textView.Text = Localized.Wizard.SelectCoursebookSeries;
            FontsUtil.applyCustomFont(textView, FontsUtil.BaufraRegular);
            var closeButton = rootView.FindViewById<ImageView>(Resource.Id.close_button);
            // With no close button in the Intro state, the only way forward is the OK button.
            closeButton.Visibility = ViewModel.ViewState == GroupBooksViewModel.State.Intro ? ViewStates.Gone : ViewStates.Visible;
            closeButton.Click += (sender, e) =>
            {
                OnBackButtonPressed();
            };
        }

        void InitBottomView(View rootView)
        {
            bottomCountTextView = rootView.FindViewById<TextView>(Resource.Id.bottom_count_text_view);
            FontsUtil.applyCustomFont(bottomCountTextView, FontsUtil.BaufraRegular);
            okButton = rootView.FindViewById<TextView>(Resource.Id.ok_button);
            okButton.Text = Localized.Common.Button.Ok;
            okButton.Click += async (sender, e) =>
            {
                // The activation is saved before any event is logged or the screen is left.
                await ViewModel.SaveActivation();

                if (ViewModel.ViewState == GroupBooksViewModel.State.Intro)
                {
                    FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.OnboardingContentSelectorFinished);
                    ShowReadyFragment();
                }
                else
                {
                    // In Menu state, one event is logged per changed book: for example, 2
                    // deactivated and 1 activated books log two WordListsRemoved events and one
                    // WordListAdded event. The loop bounds are read again on every pass.
                    for (int i = 0; i < ViewModel.GetDeactivatedBooksCount(); i++)
                    {
                        FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.WordListsRemoved);
                    }
                    for(int i = 0; i < ViewModel.GetActivatedBooksCount(); i++)
                    {
                        FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.WordListAdded);
                    }
                    OnBackButtonPressed();
                }
            };
        }

        void InitList(View rootView)
        {
            listView = rootView.FindViewById<ListView>(Resource.Id.my_coursebooks_list);
            adapter = new CoursebookGroupAdapter(Activity, ViewModel.Models);
            listView.Adapter = adapter;
            listView.ItemClick += OnListItemClick;
        }

        void UpdateData()
        {
            bottomCountTextView.Text = ViewModel.SelectedBooksCountString;
            okButton.Enabled = ViewModel.NextStepEnabled;
            // When the button is disabled, the white_gray color resource replaces the wizard
            // button drawable.
            okButton.SetBackgroundResource(ViewModel.NextStepEnabled ? Resource.Drawable.wizard_button_background : Resource.Color.white_gray);
            adapter.NotifyDataSetChanged();
        }

        void OnListItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs args)
        {
            // The flat list position is wrapped in an IndexPath so the view model can look up the
            // group.
            var model = ViewModel.GetModel(IndexPath.CreateFlat(args.Position));
            ShowDetailsFragment(model);
        }
    }
}
