/*
 * Builds the home screen, with a header for the avatar, last badge, last earned points, nickname
 * and notification count, a book list, and an app bar that code can collapse or expand.
 * OnCreateView binds the views and click handlers, then hands off to SetupViewCreated.
 * UpdateDashboardUI later fills the header from mModel, awaiting the badge list and the
 * notifications along the way. InitBooksAdapter and OnCourseBookClick both build adapters from
 * MainActivityInstance's books model. Two flags link the list and the app bar: the list's touch
 * handler sets bCoordinatorPressed, and ScrollCoordinator both sets and clears
 * isCoordinatorScrolledOnSearchFocus.
 */
using System;
using System.Threading.Tasks;
using Android.Animation;
using Android.Content;
using Android.Core.Sources.Onboarding;
using Android.Core.Sources.Screens.Statistics;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Screens.Home.RecyclerViewUtils;
using Android.Core.Sources.Screens.Home.Widgets;
using Android.Core.Sources.Utils;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;
using Mobile.Core.ViewModel.Home;
using Mobile.Core.ViewModel.Statistics;
using Mobile.Onboarding;
using Mobile.Tools;
using MobileBackend.UserData;
using Debug = System.Diagnostics.Debug;
using Math = System.Math;

namespace Android.Core.Sources.Screens
{
    public class HomeFrg : HomeFrgBase
    {
		RecyclerView mListBooks;
		AvatarWidget mUserAvatar;
		TextView home_badge_label;
		ImageView home_badge;
		LinearLayout llHomeBadge;
		LinearLayout llEarnedPracticeHolder;
		EarnedPointsBadge mEarnedPointsBadge;
		TextView mUserName;
		TextView mNotificationsCount;

		DialogFragment badgeDialog;

		UserProfile userProfile;

		AppBarLayout mAppBarLayout;

		/// <summary>
		/// True while the app bar stands moved by code; the expanding branch of ScrollCoordinator
		/// only animates while it is true, and it clears the flag once it has done so.
		/// </summary>
		bool isCoordinatorScrolledOnSearchFocus = false;
		/// <summary>
		/// Tracks whether a finger is down or moving on the book list, so that an automatic
		/// expansion does not start while the user drags.
		/// </summary>
		bool bCoordinatorPressed = false;
		LinearLayoutManager mBookListLayoutManager;

		TextView mHintTextView;
		protected global::Android.Support.V7.Widget.SearchView mSearchView;

		/// <summary>
		/// Scroll callback given to ParallaxOnScrollListener. It returns true only when it
		/// scheduled an expansion, which needs the list to be at its top and no touch in progress.
		/// The flag is set before the call so that the expanding branch of ScrollCoordinator will
		/// act.
		/// </summary>
		bool OnScrollCoordinatorDown()
		{
			//move coordinator layout down only when first item is visible
			if (!mListBooks.CanScrollVertically(-1) && !bCoordinatorPressed)
			{
				isCoordinatorScrolledOnSearchFocus = true;
				ScrollCoordinator(false);
				return true;
			}
			return false;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.home_fragment, container, false);

			mAppBarLayout = rootView.FindViewById<AppBarLayout>(Resource.Id.home_appBar);

			mListBooks = rootView.FindViewById<RecyclerView>(Resource.Id.listViewBooks);
			mListBooks.HasFixedSize = true;
			mListBooks.Touch += (sender, args) =>
			{
				if (args.Event.Action == MotionEventActions.Up)
				{
					bCoordinatorPressed = false;
				}
				else if (args.Event.Action == MotionEventActions.Down || args.Event.Action == MotionEventActions.Move)
				{
					bCoordinatorPressed = true;
				}
				// Leaving Handled false lets the RecyclerView still process the event and scroll;
				// the handler only records press state.
				args.Handled = false;
			};
			mListBooks.AddOnScrollListener(new ParallaxOnScrollListener(OnScrollCoordinatorDown));
			mBookListLayoutManager = new LinearLayoutManager(Activity, LinearLayoutManager.Vertical, false);
			mListBooks.SetLayoutManager(mBookListLayoutManager);

			mUserAvatar = rootView.FindViewById<AvatarWidget>(Resource.Id.user_avatar);
			home_badge_label = rootView.FindViewById<TextView>(Resource.Id.home_badge_label);
			home_badge_label.Text = Localized.Profile.BadgeName;
			var home_earned_point_label = rootView.FindViewById<TextView>(Resource.Id.home_earned_point_label);
			home_earned_point_label.Text = Localized.Home.EarnedLastPractice;
			home_badge = rootView.FindViewById<ImageView>(Resource.Id.home_badge);
			llHomeBadge = rootView.FindViewById<LinearLayout>(Resource.Id.llHomeBadge);
			mUserName = rootView.FindViewById<TextView>(Resource.Id.home_user_name);
			mUserName.Text = Localized.Profile.Username;
			llEarnedPracticeHolder = rootView.FindViewById<LinearLayout>(Resource.Id.llEarnedPracticeHolder);
			mEarnedPointsBadge = rootView.FindViewById<EarnedPointsBadge>(Resource.Id.home_earned_point);
			mNotificationsCount = rootView.FindViewById<TextView>(Resource.Id.home_notifications_count);
			// The null-conditional Activity makes a click that arrives after the fragment is
			// detached do nothing.
			mNotificationsCount.Click += (a, b) => Activity?.StartActivity(typeof(HomeNotificationActivity));

			// The stored nickname replaces the localized placeholder only when a profile exists.
			userProfile = UserProfile.Retrieve();
			if (userProfile != null)
			{
				mUserName.Text = userProfile.registrationData.nickname;
			}

			mUserName.Click += (a, b) =>
			{
				// Clicks are blocked for 1000 ms so that a double tap cannot start IntroActivity
				// twice.
				mUserName.Clickable = false;
				UserNameOnClick();
				mUserName.PostDelayed(() => mUserName.Clickable = true, 1000);
			};

			// Stays disabled until UpdateDashboardUI has set the earned points, so the dialog
			// cannot open before the data is there.
			llEarnedPracticeHolder.Enabled = false;
			llEarnedPracticeHolder.Click += (a, b) =>
			{
				new EarnedPointsDialog().Show(ChildFragmentManager, null);
			};

			llHomeBadge.Click += (a, b) =>
			{
				// badgeDialog is only set once a last badge with a valid image index has been
				// loaded; the added check keeps a second tap from showing the same dialog
				// twice.
				if (badgeDialog != null && !badgeDialog.IsAdded)
				{
					badgeDialog?.Show(ChildFragmentManager, null);
					ChildFragmentManager.ExecutePendingTransactions();
				}
			};

			SetupViewCreated(rootView);

			return rootView;
		}

		protected override void InitSearchView(View root)
		{
			// When the flag is off, the search layout is left as inflated and mSearchView stays
			// null.
			if (!HomeViewModel.ShowDictionarySearchBar)
			{
				return;
			}
			root.FindViewById<FrameLayout>(Resource.Id.search_layout).Visibility = ViewStates.Visible;
			mSearchView = root.FindViewById<global::Android.Support.V7.Widget.SearchView>(Resource.Id.search_view);
			mHintTextView = root.FindViewById<TextView>(Resource.Id.search_hint_text);
			mHintTextView.Text = Localized.Dictionary.SearchWordHome;

			var searchClick = new OnSearchClick(MainActivityInstance);
			mSearchView.SetOnSearchClickListener(searchClick);
			mSearchView.SetOnClickListener(searchClick);
			global::Android.Core.Sources.Utils.Utils.AdjustSearchViewTextSize(mSearchView);
		}

		/// <summary>
		/// After a 100 ms delay, this reads the AppBarLayout.Behavior from the layout params and
		/// does nothing if there is none. Going up, it flings the bar closed only if |offset| ≤
		/// searchViewHeight; with the default of 0 that means only when the bar is fully expanded.
		/// Going down, it animates the offset back to 0, but only when code moved the bar and the
		/// offset is not already 0.
		/// </summary>
		void ScrollCoordinator(bool up, int searchViewHeight = 0)
		{
			mAppBarLayout.PostDelayed(() =>
			{
				if ((mAppBarLayout.LayoutParameters as CoordinatorLayout.LayoutParams)?.Behavior is AppBarLayout.Behavior behaviorParams)
				{
					if (up)
					{
						if (Math.Abs(behaviorParams.TopAndBottomOffset) <= searchViewHeight)
						{
							behaviorParams.OnNestedFling(mAppBarLayout.Parent as CoordinatorLayout, mAppBarLayout, null, 0f, 10000f, true);
							isCoordinatorScrolledOnSearchFocus = true;
						}
					}
					else
					{
						if (!isCoordinatorScrolledOnSearchFocus || behaviorParams.TopAndBottomOffset == 0) return;
						AnimateCorrdinatorScrolling(behaviorParams, behaviorParams.TopAndBottomOffset);
						isCoordinatorScrolledOnSearchFocus = false;
					}
				}
			}, 100);
		}

		/// <summary>
		/// Runs a 400 ms decelerating animation from the current offset to 0. Each frame sets the
		/// offset and requests a layout so the bar redraws. For example, an offset of -120 runs
		/// -120 → 0.
		/// </summary>
		void AnimateCorrdinatorScrolling(AppBarLayout.Behavior behavior, int offset)
		{
			if (behavior != null)
			{
				var animation = ValueAnimator.OfInt();
				animation.SetInterpolator(new DecelerateInterpolator());
				animation.Update += (sender, args) =>
				{
					behavior.SetTopAndBottomOffset((int)args.Animation.AnimatedValue);
					mAppBarLayout.RequestLayout();
				};
				animation.SetIntValues(offset, 0);
				animation.SetDuration(400);
				animation.Start();
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// Existing menu items are removed before delegating to the base class.
			menu.Clear();
			base.OnCreateOptionsMenu(menu, inflater);
		}

		void UserNameOnClick()
		{
			Activity?.StartActivity(typeof(IntroActivity));
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
			// A profile-update callback is registered only when the host is MainActivity;
			// assigning it replaces any earlier handler.
			if (context is MainActivity activity)
			{
				activity.OnUpdateUserProfile = OnUpdateUserProfile;
			}
		}

		void OnUpdateUserProfile(object sender, EventArgs eventArgs)
		{
			// Before OnCreateView the views are unset, so an early update is ignored.
			if (mUserName != null)
			{
				var profile = UserProfile.Retrieve();
				mUserName.Text = profile.registrationData.nickname;
			}
		}

		/// <summary>
		/// Because this is async void, the caller cannot await it or see its exceptions. The header
		/// is filled in order: tooltip, review prompt, avatar, points, badge, then notifications
		/// after awaited fetches.
		/// </summary>
		protected override async void UpdateDashboardUI()
		{
			if (MainActivityInstance.IsHomeFragmentVisible() && canShowTooltip)
			{
				OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Home.DueCardsCountBadge,
					mPracticeButtonBage));
			}

			if (MainActivityInstance.IsHomeFragmentVisible() && UserProfile.ShowReviewPrompt())
				new Home.RateDialog(Activity).Show();

			mUserAvatar.StartAnimation(mModel.PercentInCurrentLevel, mModel.UserLevel);
			mEarnedPointsBadge.setPointsEarned(mModel.LastEarnedExperiencePoints);

			llEarnedPracticeHolder.Enabled = true;

			// TextUtils.IsEmpty treats both null and "" as empty, so the label never receives
			// null.
			home_badge_label.Text = TextUtils.IsEmpty(mModel.LastBadgeTitle) ? "" : mModel.LastBadgeTitle;

			var lastBadge = mModel.LastBadge;
			if (lastBadge != null)
			{
				// The badge level is 1-based and is turned into a column index; for example, level
				// 3 selects AllBadgesSmall[imageIndex][2]. An imageIndex of -1 or past the end
				// skips the image and the dialog.
				var badgeLevel = lastBadge.level - 1;
				var imageIndex = BagesFrg.GetAndroidImageResourceIndex(lastBadge.defaultImageName);
				if (imageIndex > -1 && imageIndex < BagesFrg.AllBadgesSmall.Length)
				{
					home_badge.SetImageResource(BagesFrg.AllBadgesSmall[imageIndex][badgeLevel]);

					// badgeDialog is assigned only after this fetch completes, so a badge tap
					// before then finds whatever dialog was set earlier, or none.
					var blvm = new BadgesListViewModel();
					await blvm.FetchAsync();

					badgeDialog = new BadgeInfoDialog(blvm.ViewModels[imageIndex], BagesFrg.AllBadges[imageIndex][badgeLevel]);
				}
			}

			var notifications = new UserNotificationsViewModel();
			await notifications.FetchAsync();
			mNotificationsCount.Text = notifications.NotificationsCount;
			// The count is hidden entirely when the view model says there are no notifications to
			// show.
			mNotificationsCount.Visibility = notifications.ShowNotifications ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// A mobile sync reloads books first; otherwise the cached model is used. Any failure is
		/// written to the console and rethrown to the awaiting caller.
		/// </summary>
		protected override async Task InitBooksAdapter(bool isForMobileSync = false)
		{
			try
			{
				if (isForMobileSync)
					await MainActivityInstance.LoadBooks();

				// Take cached response
				var bookArrayAdapter = new BookArrayAdapter(MainActivityInstance?.GetBooksModel().ViewModels);
				// Detach event subscription in case there is already one
				bookArrayAdapter.ItemClick -= OnCourseBookClick;
				// Attach event subscription
				bookArrayAdapter.ItemClick += OnCourseBookClick;
				mListBooks.SetAdapter(bookArrayAdapter);

				if (isForMobileSync)
				{
					// After a sync, the list returns to its first item with a 20 px offset, 500 ms
					// after the new adapter is set.
					new Handler().PostDelayed(() =>
					{
						mBookListLayoutManager?.ScrollToPositionWithOffset(0, 20);
					}, 500);
				}
			}
			catch (System.Exception e)
			{
				System.Console.WriteLine(e);
				throw;
			}
		}

		/// <summary>
		/// Reloads books and builds a fresh adapter only to resolve the tapped position; positions
		/// out of range are ignored. A personal dictionary opens its word list, and any other item
		/// opens the units overview.
		/// </summary>
		protected async void OnCourseBookClick(object sender, int position)
		{
			// Take cached response
			await MainActivityInstance.LoadBooks();

			var adapter = new BookArrayAdapter(MainActivityInstance?.GetBooksModel().ViewModels);

			if (adapter.ItemCount > position && position >= 0)
			{
				if (adapter.GetViewModel(position) is Mobile.Home.PersonalDictionaryViewModel personalDictionary)
				{
					ReplaceFragment(DictWordsListFrg.GetInstance(await personalDictionary.GetCardListViewModel()));
					return;
				}
				Fragment overviewFrg = UnitsOverviewFrg.GetInstance(adapter.GetViewModel(position));
				ReplaceFragment(overviewFrg);
			}
		}

		void ScrollToTop()
		{
			mBookListLayoutManager?.ScrollToPositionWithOffset(0, 20);
		}
	}
}
