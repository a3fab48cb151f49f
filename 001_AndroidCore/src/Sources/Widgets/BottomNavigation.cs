/*
 * A horizontal tab bar that inflates one nav_item view per Tab and tracks the current item.
 * Clicking an item highlights it and calls back into the bar, which restores the previous item's
 * look, updates CurrentTab and raises TabSelected, even when the same tab is clicked again.
 * Programmatic selection through SelectTab or an active AddTab goes through PerformClick with
 * simulateClick set, so it runs the same click path but LogTabSelection skips the analytics event
 * for it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Models;
using Android.Core.Sources.Utils;
using Orientation = Android.Widget.Orientation;

namespace Android.Core.Sources.Widgets
{
    public class BottomNavigation : LinearLayout
    {
        public delegate void OnTabSelected(Tab selectedTab);

        public OnTabSelected TabSelected; //delegate is called also if there was no actual selection.

        /// <summary>
        /// Set just before a programmatic PerformClick and consumed by the next LogTabSelection
        /// call, which then logs nothing.
        /// </summary>
        bool simulateClick;

        public BottomNavigation.NavItem CurrentTab { get; private set; }

        public BottomNavigation(Context context) : this(context, null)
        {
        }

        public BottomNavigation(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public BottomNavigation(Context context, IAttributeSet attrs, int defStyleAttr) : base(
            context, attrs, defStyleAttr)
        {
            Orientation = Orientation.Horizontal;
        }

        public void SelectTab(Tab tab)
        {
            // Tab.Position is used directly as the child index; positions at or beyond ChildCount
            // are ignored without error.
            if (tab.Position < ChildCount)
            {
                simulateClick = true;
                GetChildAt(tab.Position).PerformClick();
            }
        }

        public void AddTab(Tab tab, bool isActive)
        {
            // Inflated with attachToRoot false so the layout params come from this bar, then added
            // explicitly.
            var navItem = LayoutInflater.From(Context).Inflate(Resource.Layout.nav_item, this, false);
            AddView(navItem);

            var btn = new BottomNavigation.NavItem(navItem, isActive, tab);

            btn.tabClick += () =>
            {
                // Re-clicking the current tab raises TabSelected again without resetting any
                // visuals.
                if (CurrentTab == btn)
                {
                    //the user pressed "home, "dict", "stats", "settings"
                    TabSelected?.Invoke(tab);
                }
                else
                {
                    // CurrentTab is null before the first selection, so there is no previous item
                    // to restore.
                    if (CurrentTab != null)
                    {
                        // Hides the old item's dot and puts its icon back in the deselected color;
                        // the clicked item has already highlighted itself in its own click
                        // handler.
                        CurrentTab.dot.Visibility = Android.Views.ViewStates.Invisible;
                        CurrentTab.icon.SetImageResource(CurrentTab.TabModel.IconResId);
                        CurrentTab.icon.SetColorFilter(Mobile.Tools.Colors.DeselectedHomeIcon.ToAndroidColor(),
                            PorterDuff.Mode.SrcIn);
                    }

                    CurrentTab = btn;
                    TabSelected?.Invoke(tab);
                }

                LogTabSelection();
            };

            // The active tab is selected at once through the normal click path; its dot is already
            // visible from the NavItem constructor.
            if (isActive)
            {
                simulateClick = true;
                navItem.PerformClick();
            }
        }

        void LogTabSelection()
        {
            if (simulateClick)
            {
                simulateClick = false; //not really selected. Procedural change
            }
            else
            {
                // Only these five tabs map to analytics events; any other tab logs nothing.
                if (CurrentTab.TabModel == Tab.HOME_SCREEN)
                    FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.HomeMenuSelected);

                if (CurrentTab.TabModel == Tab.DICTIONARY)
                    FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.DictionaryMenuSelected);

                if (CurrentTab.TabModel == Tab.STATISTICS)
                    FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.StatisticsMenuSelected);

                if (CurrentTab.TabModel == Tab.SETTINGS)
                    FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.SettingsMenuSelected);
                
                if (CurrentTab.TabModel == Tab.CONTENT)
                    FirebaseEventLogger.LogEvent(Mobile.Tools.FirebaseEventsLoggingHelper.FirebaseEvent.ContentSelectorMenuSelected);
            }
        }


        /// <summary>
        /// Wraps one inflated item view: on click it shows the dot, tints the icon in the primary
        /// color and then raises tabClick so the bar can update its state.
        /// </summary>
        public class NavItem
        {
            public readonly ImageView dot;
            public readonly ImageView icon;
            public readonly bool isActive;
            public readonly Tab TabModel;

            public Action tabClick;

            public NavItem(View navItem, bool isActive, Tab tabModel)
            {
                this.isActive = isActive;
                TabModel = tabModel;
                this.icon = navItem.FindViewById<ImageView>(Resource.Id.nav_item_icon);
                this.dot = navItem.FindViewById<ImageView>(Resource.Id.nav_item_dot);
                this.icon.SetImageResource(tabModel.IconResId);
                this.icon.SetColorFilter(Mobile.Tools.Colors.DeselectedHomeIcon.ToAndroidColor(),
                    PorterDuff.Mode.SrcIn);

                navItem.Click += (a, b) =>
                {
                    dot.Visibility = Android.Views.ViewStates.Visible;
                    icon.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(),
                        PorterDuff.Mode.SrcIn);

                    tabClick();
                };

                // Only the dot is shown here; the icon keeps the deselected tint until the click
                // handler runs.
                if (isActive)
                    dot.Visibility = Android.Views.ViewStates.Visible;
            }
        }
    }
}
