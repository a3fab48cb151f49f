/*
 * Fragment that lists the units of one coursebook in a RecyclerView, under a header with the cover
 * image and book details, with a freemium banner at the bottom. The book is known only by the id
 * stored in Arguments, which lets a recreated fragment find it again. OnCreate rebuilds the
 * UnitsViewModel from that id, and OnViewCreated does nothing if that failed. OnViewCreated finds
 * the views, updates the banner, turns off view-pager paging and starts the async load, which
 * builds the adapter only after the fetch. Tapping a unit stores it and pushes a dictionary word
 * list fragment that targets this one.
 */
using System;
using Android.Content;
using Android.Support.Design.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using SolvoVia.Common;
using SolvoVia.Content;
using MobileBackend.UserData;
using Mobile.Banners;
using Mobile.Core.Model;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Home;
using Mobile.Onboarding;
using Android.Core.Sources.Screens.Dictionary;
using MobileBackend.ExerciseContent;
using static Mobile.Tools.FirebaseEventsLoggingHelper;

namespace Android.Core.Sources.Screens.Home
{
    /// <summary>
    /// Represents a UI component which displays the coursebook
    /// units list
    /// </summary>
    public class UnitsOverviewFrg : FragmentDisp
    {
        /// <summary>
        /// Arguments key holding the JSON-serialized book id.
        /// </summary>
        internal const string MODEL_ID = "MODEL_ID";
        public RecyclerView mRecyclerView;
        /// <summary>
        /// Null when no book id was passed; most members below assume it is set.
        /// </summary>
        protected UnitsViewModel UnitsViewModel;
        private UnitsAdapter mAdapter;
        private View mProgressBar;
        /// <summary>
        /// Set after a successful activation; the next ActivateSelectedUnits call starts practice
        /// instead of activating again.
        /// </summary>
        private bool mStartPracticeReady;
        private TrialBannerView mBanner;
        /// <summary>
        /// Unit last tapped in the list, returned by GetUnitViewModel.
        /// </summary>
        private UnitViewModel mSelectedModel;
        private ViewGroup mRootView;

        public virtual MainActivity MainActivity => Activity as MainActivity;

        /// <summary>
        /// Overridable so a subclass can push a different fragment when a unit is tapped.
        /// </summary>
        protected virtual Fragment GetDictWordsListFrg()
        {
            return new DictWordsListFrg();
        }


        public static UnitsOverviewFrg GetInstance(BookViewModel bookViewModel)
        {
            return new UnitsOverviewFrg(bookViewModel);
        }

        /// <summary>
        /// Parameterless constructor for fragment recreation; the book id then comes from the
        /// restored Arguments.
        /// </summary>
        public UnitsOverviewFrg()
        { }


        /// <summary>
        /// A null book leaves Arguments unset, so OnCreate builds no view model and OnViewCreated
        /// returns early.
        /// </summary>
        public UnitsOverviewFrg(BookViewModel bookViewModel)
        {
            if (bookViewModel != null)
            {
                var bundle = new Bundle();


                bundle.PutString(MODEL_ID, Json.SerializeSimple(bookViewModel.Id));

                Arguments = bundle;
            }
        }

        public virtual UnitsAdapter GetAdapter()
        {
            return new UnitsAdapter(this, UnitsViewModel);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The onboarding tooltip flag is cleared here and again whenever the fragment comes
            // back from the back stack.
            OnboardingManager.PageDidPresentATooltip = false;
            HasOptionsMenu = true;

            var arg = this.Arguments;
            // Missing Arguments or an empty id leaves UnitsViewModel null.
            var id = arg == null ? null : arg.ExtractObjectOrHandleNull<string>(MODEL_ID, this, false);
            if (!string.IsNullOrEmpty(id))
            {
                var subject = Subject.ById(new SubjectId(id));
                UnitsViewModel = new UnitsViewModel(subject);
            }
        }

        public override void DidAppearFromBackStack()
        {
            base.DidAppearFromBackStack();
            OnboardingManager.PageDidPresentATooltip = false;
            // Refreshes the banner and the rows so they match the current purchase state on
            // return.
            RefreshPurchaseState();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.coursebook_units_list, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Without a view model no views are bound and no load starts.
            if (UnitsViewModel == null)
            {
                return;
            }

            mRootView = view.FindViewById<FrameLayout>(Resource.Id.course_book_units_container);
            mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.units_list);
            mProgressBar = view.FindViewById(Resource.Id.progress);
            mBanner = view.FindViewById<TrialBannerView>(Resource.Id.banner);
            mBanner.onBodyClick = OnBannerClick;
            mBanner.onButtonClick = OnBannerClick;
            UpdateBanner();
            (Activity as MainActivity)?.SetViewPagerPaging(false);

            // Orientation 1 is vertical; false means the list is not laid out in reverse.
            mRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity, 1, false));
            LoadUnitsOfBook();
        }

        private void OnBannerClick()
        {
            FirebaseEventLogger.LogEvent(FirebaseEvent.BannerUnitsViewTapped);
            OpenDictDetailsOrFullFeaturesFrg();
        }

        /// <summary>
        /// Shows the bottom freemium banner only when BannerNeeded agrees for this book; otherwise
        /// the banner is hidden.
        /// </summary>
        private void UpdateBanner()
        {
            if (Mobile.Banners.FreemiumBannerViewModel.BannerNeeded(
                BannerPosition.UnitsScreen_Bottom,
                UnitsViewModel.CoursebookViewModel.Model))
            {
                var bannerModel = Mobile.Banners.FreemiumBannerViewModel.Create(
                    BannerPosition.UnitsScreen_Bottom,
                    UnitsViewModel.CoursebookViewModel.Model);
                mBanner.SetFreemiumBannerModel(bannerModel);
            }
            else
            {
                mBanner.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// mAdapter is null until LoadUnitsOfBook finishes, so rows are redrawn only once they
        /// exist.
        /// </summary>
        public void RefreshPurchaseState()
        {
            UpdateBanner();
            mAdapter?.NotifyDataSetChanged();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Paging is turned back on when this screen pauses and off again in OnResume, matching
            // the call in OnViewCreated.
            MainActivityInstance?.SetViewPagerPaging(true);
        }

        public override void OnResume()
        {
            base.OnResume();

            MainActivityInstance?.SetViewPagerPaging(false);
        }

        private MainActivity MainActivityInstance => Activity as MainActivity;

        /// <summary>
        /// Works in two phases: the first call activates the selected units, broadcasts the change,
        /// refetches home data and marks practice ready; the next call clears that mark and starts
        /// practice.
        /// </summary>
        private async void ActivateSelectedUnits()
        {
            if (mStartPracticeReady)
            {
                mStartPracticeReady = false;
                StartPractice();
                return;
            }
            await UnitsViewModel.ActivateSelectedAsync();

            Log.Debug("UnitsOverviewFrg", "## ActivateSelected units");

            mAdapter.NotifyDataSetChanged();

            // The activity can be gone after the await; stopping here skips the broadcast and the
            // rest of the updates.
            if (Activity == null) return;
            Activity.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));

            var homeViewModel = new HomeViewModel();
            await homeViewModel.FetchAsync();

            mStartPracticeReady = true;
            mRecyclerView.RequestLayout();
            mProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Without a network connection a snackbar is shown and nothing else happens; otherwise the
        /// practice activity starts and this screen is popped.
        /// </summary>
        private void StartPractice()
        {
            if (!Utils.Utils.HasNetworkConnection(MainActivityInstance))
            {
                Snackbar.Make(View, CommonResources.Message.CantConnect, Snackbar.LengthLong).Show();
                return;
            }
            MainActivityInstance.StartPracticeActivity();
            NavigationActivity.Pop();
        }



        /// <summary>
        /// Stores the adapter's pending unit on the main app, then starts practice through the same
        /// network check.
        /// </summary>
        private void PrepareUnitForPracticeSession()
        {
            MainActivityInstance.mainApp.PendingUnit = mAdapter.PendingUnit;
            StartPractice();

        }

        /// <summary>
        /// The spinner shows during the fetch; the adapter is built afterwards and only while the
        /// fragment is still attached.
        /// </summary>
        private async void LoadUnitsOfBook()
        {
            mProgressBar.Visibility = ViewStates.Visible;
            await UnitsViewModel.FetchAsync();
            if (Activity == null) return;

            mAdapter = GetAdapter();
            mAdapter.ItemClick += OnItemClick;

            // The buy handler is set only for a book that is not enabled, so it opens the purchase
            // screen.
            if (!UnitsViewModel.IsEnabled)
            {
                mAdapter.BuyCoursebook = () => OpenDictDetailsOrFullFeaturesFrg();
            }
            mAdapter.StartPreparedUnitSession = PrepareUnitForPracticeSession;

            mAdapter.SetHeader(GetHeader());

            mRecyclerView.SetAdapter(mAdapter);

            mProgressBar.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Builds the list header: the details layout with the parallax cover header inserted as
        /// its first child.
        /// </summary>
        protected virtual View GetHeader()
        {
            var inflate = LayoutInflater.From(Activity);
            View mainHeader = inflate.Inflate(Resource.Layout.header_parallax, null, false);

            LinearLayout details = (LinearLayout)inflate.Inflate(Resource.Layout.dict_details_header, null, false);
            UpdateDetailsLayout(details);
            details.AddView(mainHeader, 0);

            LoadBookCover(mainHeader);

            return details;
        }

        /// <summary>
        /// Each view is set twice: first from a drawable id derived from the cover path (flag false
        /// for the background, true for the image), then from the cover path itself.
        /// </summary>
        protected virtual void LoadBookCover(View coverView)
        {
            var layout = coverView.FindViewById<FrameLayout>(Resource.Id.bookCoverLayout);
            var img = layout.FindViewById<ImageView>(Resource.Id.bookCoverImage);

            var coverImage = UnitsViewModel.CoverImageFile.Path;
            var resBg = Utils.Utils.BookCoverImagePathToDrawableId(Activity, coverImage, false);
            var resImg = Utils.Utils.BookCoverImagePathToDrawableId(Activity, coverImage, true);

            ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(layout, resBg, false);
            ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(img, resImg, false);
            ImageUtils.SetAdjustedBitmap(layout, coverImage, false);
            ImageUtils.SetAdjustedBitmap(img, coverImage, false);
        }

        private void OpenDictionary()
        {
            var fragment = GetDictWordsListFrg();
            // Makes this fragment the word list's target with request code 101; pending items are
            // cleared before the push.
            fragment.SetTargetFragment(this, 101);
            mAdapter.RemovePendingItems();

            NavigationActivity.PushFragment(fragment);
        }

        /// <summary>
        /// The purchase-screen event is logged either way; a description tap opens the single
        /// feature screen, any other call opens the purchase screen.
        /// </summary>
        protected void OpenDictDetailsOrFullFeaturesFrg(bool isDescriptionClicked = false)
        {
            FirebaseEventLogger.LogEvent(FirebaseEvent.PurchaseScreenOpenedAudioCoursesSingleBook);

            if (isDescriptionClicked)
            {
                FeatureScreenProvider.OpenSingleFeatureScreen(UnitsViewModel.CoursebookViewModel.Model, NavigationActivity);
                return;
            }

            FeatureScreenProvider.OpenPurchaseScreen(UnitsViewModel.CoursebookViewModel.Model, NavigationActivity);
        }



        private void UpdateDetailsLayout(View detailsRoot)
        {
            var desc = detailsRoot.FindViewById(Resource.Id.description_container);
            desc.Visibility = ViewStates.Visible;
            // Tapping the description calls OpenDictDetailsOrFullFeaturesFrg with true, which
            // opens the feature screen.
            desc.Click += (a, b) => OpenDictDetailsOrFullFeaturesFrg(true);
            TextView description = desc.FindViewById<TextView>(Resource.Id.coursebook_description);
            description.applyCustomFont(FontsUtil.BaufraRegular);
            description.Text = Mobile.Tools.Localized.Practice.Description;

            var title = detailsRoot.FindViewById<TextView>(Resource.Id.dict_details_title);
            title.applyCustomFont(FontsUtil.BaufraRegular);
            title.Text = UnitsViewModel.HeaderTitle;

            var levelView = detailsRoot.FindViewById<TextView>(Resource.Id.dict_details_level);
            var levelString = UnitsViewModel.DifficultyLevelDescription;
            // An empty level hides the level view's parent as well as the text.
            if (levelString.IsNullOrEmpty())
            {
                ((View)levelView.Parent).Visibility = ViewStates.Gone;
            }
            else
            {
                levelView.applyCustomFont(FontsUtil.BaufraRegular);
                levelView.Text = levelString;
            }

            var wordsCount = detailsRoot.FindViewById<TextView>(Resource.Id.dict_details_words_count);
            wordsCount.applyCustomFont(FontsUtil.BaufraRegular);
            wordsCount.Text = UnitsViewModel.UnitsAndWordsDescription;

            var descriptionDetailsContainer = detailsRoot.FindViewById(Resource.Id.description_details_container);
            // The extra description details section is always hidden on this screen.
            descriptionDetailsContainer.Visibility = ViewStates.Gone;
        }

        private void OnItemClick(object sender, int position)
        {
            // Only clicks from a UnitsAdapter at a non-negative position are handled; the position
            // becomes a flat index path.
            if (sender is UnitsAdapter && position >= 0)
            {
                mSelectedModel = UnitsViewModel.GetViewModel(IndexPath.CreateFlat(position));
                OpenDictionary();
            }
        }

        /// <summary>
        /// Null until a unit has been tapped.
        /// </summary>
        public UnitViewModel GetUnitViewModel()
        {
            return mSelectedModel;
        }
    }
}
