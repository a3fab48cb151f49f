/*
 * Shows a portrait, swipeable tutorial built from pages read from the Tutorial.xml asset, with one
 * button that either closes the screen or moves the user on. OnCreate waits for app
 * initialization, reads whether the screen was opened from About, and wires the button and the
 * pager adapter. The nested adapter inflates one page view per position from the shared page list.
 * When the screen was not opened from About, finishing logs an event, and the startup view model's
 * sign-in, registration and native-language flags pick the next activity, which replaces the whole
 * task.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Core.Sources.Screens.Home;
using Android.Core.Sources.Screens.Registration;
using Android.Core.Sources.Screens.Wizard;
using Mobile.Tools;
using Android.Core.Sources.Expansion;
using Mobile.ViewModel;
using static Mobile.Tools.Localized;
using Mobile.Core.ViewModel.Intro;
using static Android.Core.Sources.Utils.FirebaseEventLogger;
using static Android.Core.Sources.Utils.FontsUtil;
using Android.Core.Sources.Widgets;

namespace Android.Core.Sources.Tutorial
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, Theme = "@style/MainActTheme")]
    public class TutorialAct : NavigationActivity
    {
        /// <summary>
        /// Page views are created and destroyed on demand, and each inflated view is also the key
        /// object the pager tracks, which is why IsViewFromObject compares the two directly.
        /// </summary>
        private class PagerAdapter : Android.Support.V4.View.PagerAdapter
        {
            readonly TutorialAct outer;
            readonly List<PageViewItem> pages;

            public PagerAdapter(List<PageViewItem> pages, TutorialAct outer)
            {
                this.pages = pages;
                this.outer = outer;
            }

            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var layout = LayoutInflater.From(outer).Inflate(Resource.Layout.tutorial_page, container, false);

                var imageView = layout.FindViewById<ImageView>(Resource.Id.tutorial_image);
                var titleView = layout.FindViewById<TextView>(Resource.Id.tutorial_title);
                var descriptionView = layout.FindViewById<TextView>(Resource.Id.tutorial_description);
                var dotsIndicator = layout.FindViewById<DotsPagerIndicator>(Resource.Id.dots_indicator);

                // The title is optional: a null or empty title collapses the view instead of
                // leaving blank space.
                if (string.IsNullOrEmpty(pages[position].Title))
                {
                    titleView.Visibility = ViewStates.Gone;
                }
                else
                {
                    titleView.Visibility = ViewStates.Visible;
                    titleView.Text = pages[position].Title;                    
                }

                SetPracticeHeaderFontSize(titleView);

                descriptionView.Text = pages[position].Description;

                descriptionView.SetDefinitionSenseValueFontSize();

                dotsIndicator.InactiveDotColor = Resource.Color.bronze_middle;
                // Each page carries its own dot indicator, so every page builds the full row of
                // dots with its own index highlighted.
                dotsIndicator.InitDots(pages.Count, position);
                dotsIndicator.SetCurrentPage(position);

                imageView.SetImageResource(outer.GetImageResource(pages[position].AndroidImageName));

                // The adapter must attach the view itself; returning it without adding it would
                // leave the page empty.
                container.AddView(layout);

                return layout;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }

            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                return view.Equals(objectValue);
            }

            public override int Count => pages.Count;
        }

        public const string StartedFromAbout = "StartedFromAbout";

        private ViewPager mPager;

        public bool IsStartedFromAbout;

        private TextView startBtn;

        private StartUpViewModel StartUpViewModel;

        /// <summary>
        /// The launched class is whatever type Main.Instance.TutorialActivityType holds, not
        /// necessarily this one.
        /// </summary>
        public static Intent GetIntent(bool startedFromAbout, Context context)
        {
            var tutorialActivity = new Intent(context, Main.Instance.TutorialActivityType);
            tutorialActivity.PutExtra(StartedFromAbout, startedFromAbout);
            return tutorialActivity;
        }
        
        protected override async void OnCreate(Bundle savedInstanceState)
        {   
            savedInstanceState = null;//fix bad process restore if app is killed
            
            base.OnCreate(savedInstanceState);

            HideNavigationBar();

            SetContentView(Resource.Layout.tutorial_activity);

            // The async void OnCreate hands control back to Android here, so the rest of the setup
            // runs after the layout is already shown.
            await Main.InitializeIfNeeded();

            // Reads Intent.Extras without a null check, so the activity expects the extra bundle
            // that GetIntent supplies.
            IsStartedFromAbout = Intent.Extras.GetBoolean(StartedFromAbout);

            StartUpViewModel = new StartUpViewModel();

            mPager = FindViewById<ViewPager>(Resource.Id.tutorial_view_pager);
            startBtn = FindViewById<TextView>(Resource.Id.tutorial_start_btn);

            var tutorialItems = TutorialXMLLoader.LoadTutorialItems(Assets.Open("Tutorial.xml"));

            startBtn.applyCustomFont(BaufraDemibold);
            // From About, the button reads OK and only goes back; otherwise its label comes from
            // stored preferences.
            startBtn.Text = IsStartedFromAbout ? Mobile.Tools.Localized.Common.Button.Ok : Mobile.Tools.Preferences.GetTutorialButtonText();
            startBtn.Click += OnTutorialCompleted;

            mPager.Adapter = new PagerAdapter(tutorialItems, this);
        }

        private void OnTutorialCompleted(object sender, EventArgs args)
        {
            if (!startBtn.Clickable)
            {
                return;
            }
            if (IsStartedFromAbout)
            {
                // Opened from About: go back with no logging and no further navigation.
                OnBackPressed();
            }
            else
            {
                LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.TutorialFinished);
                StartNextActivity();
            }
        }

        private void StartNextActivity()
        {
            // A signed-out user goes to registration when it is needed and to language selection
            // otherwise; a signed-in user goes to the resource download with a native language and
            // to language selection without one.
            if (!StartUpViewModel.IsSignedIn)
            {
                if(StartUpViewModel.IsRegistrationNeeded)
                {
                    ShowRegistration();
                }
                else
                {
                    ShowLanguageSelection();
                }
            }
            else 
            {
                if(StartUpViewModel.HasNativeLanguage)
                {
                    DownloadResources();
                }
                else 
                {
                    ShowLanguageSelection();
                }
            }
        }
        
        /// <summary>
        /// Virtual so a subclass can resolve images another way; GetIdentifier returns 0 for a name
        /// with no matching drawable.
        /// </summary>
        protected virtual int GetImageResource(string imageName)
        {
            return Resources.GetIdentifier(imageName, "drawable", PackageName);
        }

        private void ShowLanguageSelection()
        {
            StartNextActivity(typeof(IntroActivity));
        }

        private void ShowRegistration()
        {
            StartNextActivity(typeof(RegistrationActivity));
        }

        private void DownloadResources()
        {
            StartNextActivity(typeof(ExpansionDeliveryActivity));
        }

        private void StartNextActivity(Type type)
        {
            var intent = new Intent(this, type);

            // ClearTask with NewTask empties the back stack, so Back on the next screen does not
            // come here; Finish then ends this instance.
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }
    }
}
