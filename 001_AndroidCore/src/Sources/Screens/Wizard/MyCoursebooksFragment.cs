/*
 * A fragment that lists the user's activated coursebooks and ends the list with an add-coursebooks
 * footer. When the list is empty, it sends the user into the add flow. OnCreate builds the
 * BooksViewModel and starts fetching. OnCreateView then builds the layout, the footer and the
 * adapter from whatever data is loaded so far. OnResume and DidAppearFromBackStack refetch and
 * refresh the overlay, the adapter and the tabs. The list's ItemClick handler is detached on each
 * tap or navigation and re-attached on each return, so it is never subscribed twice.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Home;
using Mobile.Home;
using Mobile.Tools;
using static Mobile.Tools.FirebaseEventsLoggingHelper;

namespace Android.Core.Sources.Screens.Wizard
{
    public class MyCoursebooksFragment : FragmentDisp
    {
        private View rootView;

        protected ListView listView;

        private View footerView;

        private TextView footerTextView;
        private ImageView footerImageView;

        protected BooksViewModel viewModel;

        private MyCoursebooksAdapter adapter;
        private View overlayView;

        public MyCoursebooksFragment() : base()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            SetNavigationBarHidden(false);
            // OnCreate assigns viewModel before its first await, so it is non-null here, but the
            // fetch may still be running and Count may still be zero.
            SetNavigationBarTitle(viewModel.ViewModels.Count == 0 ? string.Empty : Mobile.Tools.Localized.Wizard.MyCoursebooks);

            rootView = inflater.Inflate(Resource.Layout.my_coursebooks_frg, container, false);
            listView = rootView.FindViewById<ListView>(Resource.Id.my_coursebooks_list);
            overlayView = rootView.FindViewById(Resource.Id.overlayView);
            
            // The overlay covers the screen while there are no coursebooks; each lifecycle refresh
            // below recomputes it after fetching.
            overlayView.Visibility = viewModel.ViewModels.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            // InitFooter must run before InitListView because the adapter's refresh callback reads
            // footerView.
            InitFooter();
            InitListView();
            
            return rootView;
        }

        public async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Only activated coursebooks are listed; covers are downloaded after the list is
            // fetched.
            viewModel = new BooksViewModel(Mobile.Core.ViewModel.Home.BooksViewModel.BooksListType.ActivatedOnly);
            await viewModel.FetchAsync();
            await viewModel.DownloadCovers();
        }

        public async override void OnResume()
        {
            base.OnResume();

            await viewModel.FetchAsync();

            // Removing before adding keeps exactly one subscription, however many times the page
            // resumes.
            listView.ItemClick -= OnListItemClick;
            listView.ItemClick += OnListItemClick;

            overlayView.Visibility = viewModel.ViewModels.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            if (viewModel.ViewModels.Count == 0)
            {
                // Yielding first lets OnResume return before the add flow is pushed. A null sender
                // also keeps AddCoursebookClicked from logging a user-tap event.
                await Task.Delay(1);
                AddCoursebookClicked(null, null);
            }
            else
            {
                // The adapter and tabs are only refreshed when there is something to show; an
                // empty list goes straight to the add flow instead.
                adapter.UpdateList(viewModel.ViewModels);
                (Activity as MainActivity).HideTabs(false);
            }
        }

        public async override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            listView.ItemClick -= OnListItemClick;
            listView.ItemClick += OnListItemClick; 
      
            // Refetched first, so coursebooks added in the add flow count.
            await viewModel.FetchAsync();
            overlayView.Visibility = viewModel.ViewModels.Count == 0 ? ViewStates.Visible : ViewStates.Gone;

            // Unlike OnResume, an empty list here only shows the overlay and does not reopen the
            // add flow.
            if(viewModel.ViewModels.Count > 0)
            {
                adapter.UpdateList(viewModel.ViewModels);
                (Activity as MainActivity).HideTabs(false);
            }
        }

        void InitFooter()
        {
            //### FOOTER #####
            footerView = ((Activity)Activity).LayoutInflater.Inflate(Resource.Layout.add_language_footer_view, null, false);
            footerView.Click += AddCoursebookClicked;

            footerTextView = footerView.FindViewById<TextView>(Resource.Id.add_textView);
            footerTextView.Text = Mobile.Tools.Localized.Wizard.AddCoursebooks;
            FontsUtil.applyCustomFont(footerTextView, FontsUtil.BaufraRegular);

            footerImageView = footerView.FindViewById<ImageView>(Resource.Id.image);
            footerImageView.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);

            listView.AddFooterView(footerView);

            // The add footer is hidden once every coursebook is already selected, since nothing is
            // left to add.
            footerView.Visibility = viewModel.AllCoursebooksSelected ? ViewStates.Gone : ViewStates.Visible;
        }

        void InitListView()
        {
            // The callback lets the adapter trigger a refetch, then pushes the new list back into
            // the adapter and recomputes the footer.
            adapter = new MyCoursebooksAdapter(NavigationActivity, viewModel.ViewModels, async () =>
            {
                await viewModel.FetchAsync();
                adapter.UpdateList(viewModel.ViewModels);
                footerView.Visibility = viewModel.AllCoursebooksSelected ? ViewStates.Gone : ViewStates.Visible;
            }, MyCoursebooksAdapter.Mode.MyCoursebooks);

            listView.Adapter = adapter;
            listView.SystemUiVisibilityChange += (object sender, View.SystemUiVisibilityChangeEventArgs e) =>
            {
                // The tabs are shown again whenever the status bar becomes visible.
                if (e.Visibility == StatusBarVisibility.Visible) (Activity as MainActivity).HideTabs(false);
            };

            adapter.NotifyDataSetChanged();
        }


        protected virtual async void AddCoursebookClicked(object sender, System.EventArgs eventArgs)
        {
            // Only a real tap (non-null sender) is logged; calls from OnResume pass null.
            if (sender != null) {
                FirebaseEventLogger.LogEvent(FirebaseEvent.WordListsAddClicked);
            }

            // This page shows again, refreshed, once the add flow is popped.
            NavigationActivity.SetRootFragment(this);
            // Taps on list items are ignored while the add flow opens; the handler is re-attached
            // when this page resumes or reappears.
            listView.ItemClick -= OnListItemClick;
            // A single group has no list of groups to choose from: its books show on one page.
            var groups = new GroupBooksViewModel(GroupBooksViewModel.State.Menu);
            await groups.FetchAsync();
            NavigationActivity.PushFragment(groups.GroupBookViewModels.Count == 1 ? new CoursebookGroupDetailsFrg(groups.GroupBookViewModels[0]) { SinglePage = true } : (Android.Support.V4.App.Fragment)new CoursebookGroupsFrg());
        }

        protected virtual void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The base handler only detaches itself, so one tap is handled per subscription;
            // subclasses override this to act on the item.
            listView.ItemClick -= OnListItemClick;
        }
    }
}
