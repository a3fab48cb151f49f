/*
 * Hosts a stack of fragments inside one activity, with a toolbar whose visibility and up arrow
 * follow the stack depth. PushFragment, PresentFragment and FadeInFragment each add a fragment
 * over the root frame, record one back stack entry and append to StackFragments. Pop and the back
 * button undo one level and notify the fragment that becomes visible. SetRootFragment clears the
 * stack and sets the fragment shown when it is empty. StackFragments is kept in step with the
 * FragmentManager back stack by hand, so navigating outside these methods leaves the two out of
 * step.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Mobile.Tools;
using Fragment = Android.Support.V4.App.Fragment;

namespace Android.Core
{
    [Activity(Label = "NavigationActivity")]
    public class NavigationActivity : AppCompatActivity
    {
        /// <summary>
        /// Fragments added through the push methods, oldest first; the last entry is treated as the
        /// visible top, and the root fragment is never in it.
        /// </summary>
        List<Fragment> StackFragments = new List<Fragment>();
        List<Fragment> TabBarFragments = new List<Fragment>();
        /// <summary>
        /// Shown when StackFragments is empty; it is notified through DidAppearFromBackStack when
        /// Pop empties the stack.
        /// </summary>
        Fragment RootFragment;
        protected BottomNavigation TabBar;
        protected Android.Support.V7.Widget.Toolbar NavigationBar;
        public TextView NavigationBarTitleTextView;
        protected FrameLayout RootView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Calls the base version directly, because this class's SetContentView override adds
            // into RootView, which is only found after the shell layout is set.
            base.SetContentView(Resource.Layout.navigation_activity);

            NavigationBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            NavigationBarTitleTextView = FindViewById<TextView>(Resource.Id.navigationBarTitle);
            NavigationBarTitleTextView.Text = string.Empty;

            TabBar = FindViewById<BottomNavigation>(Resource.Id.bottomTabBar);
            RootView = FindViewById<FrameLayout>(Resource.Id.rootFrame);

            SetSupportActionBar(NavigationBar);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            SupportActionBar.SetShowHideAnimationEnabled(true);

            SetNavigationArrowIcon();
            NavigationBarTitleTextView.applyCustomFont(FontsUtil.BaufraMedium);
        }

        /// <summary>
        /// Subclass layouts are inflated and added as children of the root frame instead of
        /// replacing the activity's shell, so the toolbar and tab bar stay in place; RootView must
        /// already be set by OnCreate.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            View root = LayoutInflater.Inflate(layoutResID, null);
            RootView.AddView(root);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow arrives as the Home item and goes through the same back
            // handling as the hardware button.
            if(item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // A NavigationFragment on top may handle back itself, and its default implementation
            // calls Pop; other fragment types, or an empty stack, go straight to Pop.
            NavigationFragment fragment = StackFragments.LastOrDefault() as NavigationFragment;
            if (fragment != null)
            {
                fragment.OnBackButtonPressed();
                return;
            }
            Pop();
        }

        void SetLeftNavigationBarButtonIcon(Drawable icon)
        {
            SupportActionBar.SetHomeAsUpIndicator(icon);
        }

        void DidAppearFromBackStack(Fragment backStackFragment)
        {
            // A non-null fragment is told it is visible again and passed to InitTapWordMechanism
            // with 500; with no fragment the mechanism gets null and 0.
            if (backStackFragment != null)
            {
                (backStackFragment as IFragmentNavigation)?.DidAppearFromBackStack();
                (this as InitializerActivity)?.InitTapWordMechanism(backStackFragment, 500);
            }
            else
            {
                (this as InitializerActivity)?.InitTapWordMechanism(null, 0);
            }
        }

        void ReloadNavigationBar()
        {
            if(StackFragments.Count == 0)
            {
                HideNavigationBar();
            }
            else
            {
                ShowNavigationBar();
            }
        }

        void SetNavigationArrowIcon()
        {
            Drawable drawable = ImageUtils.GetBackNavigationImage(this.Resources);
            // Mutate gives this drawable its own state, so the color filter does not tint other
            // users of the same resource.
            drawable.Mutate().SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcAtop);
            SetLeftNavigationBarButtonIcon(drawable);
        }

        void SetNavigationCloseIcon()
        {
            SetLeftNavigationBarButtonIcon(ImageUtils.GetDrawableById(Resource.Drawable.close, this));
        }

        public void PushFragment(Fragment fragment)
        {
            var transaction = this.SupportFragmentManager.BeginTransaction();
            // The four animations are, in order, enter, exit, pop-enter and pop-exit, so popping
            // this fragment plays the last two.
            transaction.SetCustomAnimations(Resource.Animation.enter_from_left, Resource.Animation.exit_to_left, Resource.Animation.enter_from_right, Resource.Animation.abc_fade_out);
            // Add rather than Replace keeps the previous fragment's view alive underneath the new
            // one.
            transaction.Add(Resource.Id.rootFrame, fragment);
            // Each push records exactly one back stack entry, matching the one StackFragments
            // entry that Pop removes.
            transaction.AddToBackStack(null);
            transaction.Commit();

            StackFragments.Add(fragment);
            ReloadNavigationBar();
            (this as InitializerActivity)?.InitTapWordMechanism(fragment, 500);
        }

        public void PresentFragment(Fragment fragment)
        {
            var transaction = this.SupportFragmentManager.BeginTransaction();
            transaction.SetCustomAnimations(Resource.Animation.enter_from_bottom, Resource.Animation.exit_to_bottom,  Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            transaction.Add(Resource.Id.rootFrame, fragment);
            transaction.AddToBackStack(null);
            transaction.Commit();

            StackFragments.Add(fragment);
            (this as InitializerActivity)?.InitTapWordMechanism(fragment, 500);
        }

        public void FadeInFragment(Fragment fragment)
        {
            var transaction = this.SupportFragmentManager.BeginTransaction();
            transaction.SetCustomAnimations(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out, Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
            transaction.Add(Resource.Id.rootFrame, fragment);
            transaction.AddToBackStack(null);
            transaction.Commit();

            StackFragments.Add(fragment);
            ReloadNavigationBar();
            (this as InitializerActivity)?.InitTapWordMechanism(fragment, 500);
        }

        public void Pop()
        {
            // Example: with [A, B], B is removed, the bar stays shown and A is notified. With [A],
            // A is removed, the bar hides, then DidAppearFromBackStack runs with null and again
            // with RootFragment.
            Fragment fragment = StackFragments.LastOrDefault();
            if(fragment != null)
            {
                StackFragments.Remove(fragment);
            }

            ReloadNavigationBar();

            DidAppearFromBackStack(StackFragments.LastOrDefault());
            if (StackFragments.Count == 0)
            {
                DidAppearFromBackStack(RootFragment);
            }

            this.SupportFragmentManager.PopBackStack();
            // Nothing was on this class's stack, so the default back behaviour handles the press.
            if(fragment == null)
            {
                base.OnBackPressed();
            }
        }

        public void PopToRoot()
        {
            // Pops back to the entry with id 0, inclusive, synchronously, then empties
            // StackFragments to match.
            this.SupportFragmentManager.PopBackStackImmediate(0, Android.Support.V4.App.FragmentManager.PopBackStackInclusive);
            StackFragments.Clear();
        }

        public void SetRootFragment(Fragment rootFragment)
        {
            // The root fragment is not added to the FragmentManager here; this only records it and
            // notifies it that it is showing.
            PopToRoot();
            RootFragment = rootFragment;
            DidAppearFromBackStack(RootFragment);
        }

        public void HideNavigationBar()
        {
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.Hide();
        }

        public void ShowNavigationBar()
        {
            if(!SupportActionBar.IsShowing)
            {
                SupportActionBar.Show();
            }
            // The up arrow is shown only while something is on the stack.
            SupportActionBar.SetDisplayHomeAsUpEnabled(StackFragments.Count > 0);
        }
    }
}
