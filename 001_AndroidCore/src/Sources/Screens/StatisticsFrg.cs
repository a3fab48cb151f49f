/*
 * Statistics screen with a bottom tab bar and a view pager, with one page per value of
 * StatisticsBottomTab.TabId: experience, valmetra and badges. Selecting a tab scrolls the pager,
 * leaves a breadcrumb and logs a Firebase event. Swiping the pager moves the tab highlight through
 * TabLayoutOnPageChangeListener, so the two controls stay in step either way. The adapter
 * remembers the page fragments that are currently instantiated.
 */
using System;
using Android.Core.Sources.Base;
using Android.Core.Sources.Models;
using Android.Core.Sources.Screens.Statistics;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using Mobile.Core;
using Mobile.Tools;
using static Mobile.Tools.FirebaseEventsLoggingHelper;

namespace Android.Core.Sources.Screens
{
    public class StatisticsFrg : FragmentDisp
    {
        private class PagerAdapter : FragmentPagerAdapter
        {
            /// <summary>
            /// Indexed by position: filled in GetItem and cleared in DestroyItem, so
            /// GetFragmentAtPosition returns null for pages not currently instantiated.
            /// </summary>
            private readonly Fragment[] registeredFragments;

            public PagerAdapter(FragmentManager fm, Android.Content.Context context) : base(fm)
            {
                // Sized from Count, which is the number of TabId names.
                registeredFragments = new Fragment[Count];
            }

            /// <summary>
            /// Adding a TabId value adds a tab and a page slot, and GetItem needs a matching case.
            /// </summary>
            public override sealed int Count => Enum.GetNames(typeof(StatisticsBottomTab.TabId)).Length;

            public override Fragment GetItem(int position)
            {
                Fragment fragment = null;

                switch (position)
                {
                    case StatisticsBottomTab.EXPERIENCE_TAB_INDEX:
                        fragment = new ExperienceFrg();
                        break;

                    case StatisticsBottomTab.VALMETRA_TAB_INDEX:
                        fragment = new ValmetraFrg();
                        break;

                    case StatisticsBottomTab.BADGES_TAB_INDEX:
                        fragment = new BagesFrg();
                        break;
                }


                // The created page is recorded so GetFragmentAtPosition can return it later.
                registeredFragments[position] = fragment;
                return fragment;
            }

            public Fragment GetFragmentAtPosition(int pos)
            {
                return registeredFragments[pos];
            }

            public override void DestroyItem(View container, int position, Java.Lang.Object objectValue)
            {
                registeredFragments[position] = null;
                base.DestroyItem(container, position, objectValue);
            }
        }

        class OnTabSelectedListener : JavaInnerClasss<StatisticsFrg>, TabLayout.IOnTabSelectedListener
        {
            StatisticsFrg outer;

            public OnTabSelectedListener(StatisticsFrg outer) : base(outer)
            {
                this.outer = outer;
            }

            public void OnTabReselected(TabLayout.Tab tab)
            {
            }

            public void OnTabSelected(TabLayout.Tab tab)
            {
                // The breadcrumb names the tab by the enum name whose value equals the tab
                // position, which matches because tabs are added in enum value order.
                BreadcrumbsCollector
                    .GetInstance()
                    .LeaveBreadcrumb(
                    BreadcrumbsCollector.BreadcrumbAction.Tab_Selected, 
                    Enum.GetName(typeof(StatisticsBottomTab.TabId), tab.Position));
                
                // Moves the pager to the chosen page with a smooth scroll.
                Outer.ViewPager.SetCurrentItem(tab.Position, true);
                LogSelection(tab.Position);
            }

            public void OnTabUnselected(TabLayout.Tab tab)
            {
            }

            /// <summary>
            /// Positions with no matching constant log nothing.
            /// </summary>
            void LogSelection(int position)
            {
                switch (position)
                {
                    case StatisticsBottomTab.EXPERIENCE_TAB_INDEX:
                        FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsExperienceSelected);
                        break;
                    case StatisticsBottomTab.VALMETRA_TAB_INDEX:
                        FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsValmetraSelected);
                        break;
                    case StatisticsBottomTab.BADGES_TAB_INDEX:
                        FirebaseEventLogger.LogEvent(FirebaseEvent.StatisticsBadgesSelected);
                        break;
                }
            }
        }

        PagerAdapter mPagerAdapter;
        TabLayout mTabLayout;

        /// <summary>
        /// Public so the tab listener can drive the pager.
        /// </summary>
        public CustomViewPager ViewPager;

        protected MainActivity mActivity;

        public StatisticsFrg()
        {
        }

        public override void OnStop()
        {
            base.OnStop();

            BreadcrumbsCollector.GetInstance().LeaveBreadcrumb(BreadcrumbsCollector.BreadcrumbAction.Fragment_Stopped,
                nameof(StatisticsFrg));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Android.OS.Bundle savedInstanceState)
        {
            // The navigation bar is shown and titled before the layout is inflated.
            SetNavigationBarHidden(false);
            SetNavigationBarTitle(Localized.Statistics.ScreenTitle);
            return inflater.Inflate(Resource.Layout.statistics_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // ChildFragmentManager is used because the pages are nested inside this fragment.
            mPagerAdapter = new PagerAdapter(ChildFragmentManager, Activity);

            mTabLayout = view.FindViewById<TabLayout>(Resource.Id.bottom_tabs);

            // One tab per enum value in ascending value order, so tab i lines up with pager page
            // i.
            foreach (StatisticsBottomTab.TabId tabId in Enum.GetValues(typeof(StatisticsBottomTab.TabId)))
            {
                var tab = mTabLayout.NewTab().SetText(StatisticsBottomTab.GetTitleString(tabId));
                mTabLayout.AddTab(tab);
            }

            mTabLayout.SetOnTabSelectedListener(new OnTabSelectedListener(this));

            // On 480x800 screens the tabs scroll horizontally instead of using fixed widths.
            if (Utils.Utils.Is480_800(view.Context))
            {
                mTabLayout.TabMode = TabLayout.ModeScrollable;
            }

            ViewPager = view.FindViewById<CustomViewPager>(Resource.Id.bottom_pager);
            ViewPager.Adapter = mPagerAdapter;
            // Clearing first keeps repeated OnViewCreated calls from stacking page-change
            // listeners on the pager.
            ViewPager.ClearOnPageChangeListeners();
            ViewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(mTabLayout));
        }
    }
}
