/*
 * Shows a swipeable tutorial whose pages are read from the ChatTutorial.xml asset, with one button
 * that steps forward page by page. On the last page the button marks the tutorial as shown and
 * asks the parent fragment to switch to the topic screen, so this fragment must be hosted inside a
 * parent that implements IChatCallback. The nested adapter builds each page view from a page item,
 * with its title, description, image and a dots indicator.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Mobile.Chat;
using static Mobile.Tools.Localized;
using Microsoft.AppCenter.Crashes;

namespace Android.Core
{
    public class ChatTutorialFrg : Android.Support.V4.App.Fragment
    {
        private ViewPager mPager = null;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var lView = inflater.Inflate(Resource.Layout.lj_chat_tutorial_activity, container, false);
            mPager = lView.FindViewById<ViewPager>(Resource.Id.tutorial_view_pager);
            var startBtn = lView.FindViewById<TextView>(Resource.Id.tutorial_start_btn);

            var lPages = ChatTutorialXMLLoader.LoadTutorialItems(Activity.Assets.Open("ChatTutorial.xml"));

            startBtn.applyCustomFont(FontsUtil.BaufraDemibold);
            startBtn.Text = German.Button.Next;
            startBtn.Click += (a, b) => {
                // Compares the one-based page number with the page count: with 4 pages, index 3 is
                // the last page, so the tap finishes the tutorial instead of advancing.
                if (mPager.CurrentItem + 1 == mPager.Adapter.Count)
                {
                    // The flag is static on ChatTutorialViewModel, so other code can read it after
                    // this fragment is gone.
                    ChatTutorialViewModel.IsTutorialShown = true;
                    ((ParentFragment as Sources.Screens.Chat.IChatCallback)).ShowTopicScreen();
                }
                else
                {
                    mPager.CurrentItem++;
                }
            };

            mPager.Adapter = new PagerAdapter(lPages, Activity);
            // Keeps the button label in step with swipes as well as taps, showing Get started on
            // the last page and Next elsewhere.
            mPager.PageSelected += (sender, e) => {
                startBtn.Text = (mPager.CurrentItem + 1 == mPager.Adapter.Count) ? German.Button.GetStarted : German.Button.Next;
            };

            return lView;
        }

        private class PagerAdapter : Android.Support.V4.View.PagerAdapter
        {
            private readonly Activity outer = null;
            private readonly List<ChatTutorialPageViewItem> pages = null;

            public PagerAdapter(List<ChatTutorialPageViewItem> pages, Activity outer)
            {
                this.pages = pages;
                this.outer = outer;
            }

            /// <summary>
            /// Each page is inflated fresh and added to the container. The view itself is returned
            /// as the page key, which is why IsViewFromObject compares by equality and DestroyItem
            /// casts the key back to a View.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var view = LayoutInflater.From(outer).Inflate(Resource.Layout.lj_chat_tutorial_page, container, false);
                var image = view.FindViewById<ImageView>(Resource.Id.tutorial_image);
                var title = view.FindViewById<TextView>(Resource.Id.tutorial_title);
                var description = view.FindViewById<TextView>(Resource.Id.tutorial_description);
                var indicator = view.FindViewById<DotsPagerIndicator>(Resource.Id.dots_indicator);

                // A null or empty title hides the title view so no empty title line remains.
                if (string.IsNullOrEmpty(pages[position].Title))
                {
                    title.Visibility = ViewStates.Gone;
                }
                else
                {
                    title.Visibility = ViewStates.Visible;
                    title.Text = pages[position].Title;
                }
                
                description.Text = pages[position].Description;
                indicator.InactiveDotColor = Resource.Color.bronze_middle;
                // Every page carries its own dots indicator, sized to the full page count and
                // highlighting that page's position.
                indicator.InitDots(pages.Count, 0);
                indicator.SetCurrentPage(position);
                // Looks up the drawable by its name in this app's package at run time.
                image.SetImageResource(outer.Resources.GetIdentifier(pages[position].AndroidImageName, "drawable", outer.PackageName));
                container.AddView(view);
                return view;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }

            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                return view.Equals(objectValue);
            }

            public override int Count
            {
                get
                {
                    return pages.Count;
                }
            }
        }
    }
}
