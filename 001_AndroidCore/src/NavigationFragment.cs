/*
 * Base fragments that remember their own navigation bar visibility and title and apply them
 * through the hosting NavigationActivity. They reapply both whenever they become visible again,
 * either by being unhidden or by returning to the top of the stack. Both values are saved to and
 * restored from the instance state bundle. ToolbarFragment adds a layout that carries its own
 * toolbar, title, content frame and close image.
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

namespace Android.Core
{
    public abstract class NavigationFragment : Fragment, IFragmentBackPressed, IFragmentNavigation
    {
        public NavigationActivity NavigationActivity {
            get
            {
                // Null when the fragment is detached or is hosted by any other activity type.
                return Activity as NavigationActivity;
            }
        }

        bool isNavigationBarHidden { get; set; }
        string navigationBarTitle { get; set; }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // These keys must match the ones read back in OnCreate.
            outState.PutBoolean("isNavigationBarHidden", isNavigationBarHidden);
            outState.PutString("navigationBarTitle", navigationBarTitle);
            base.OnSaveInstanceState(outState);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                isNavigationBarHidden = savedInstanceState.GetBoolean("isNavigationBarHidden", false);
                navigationBarTitle = savedInstanceState.GetString("navigationBarTitle");
            }
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            // The stored bar state is pushed to the activity only when the fragment becomes
            // visible; hiding it changes nothing.
            if(!hidden)
            {
                if(isNavigationBarHidden)
                {
                    NavigationActivity.HideNavigationBar();
                }
                else
                {
                    NavigationActivity.ShowNavigationBar();
                }
                NavigationActivity.NavigationBarTitleTextView.Text = navigationBarTitle;
            }
        }

        public void SetNavigationBarHidden(bool hidden)
        {
            if (hidden)
            {
                NavigationActivity.HideNavigationBar();
            }
            else
            {
                NavigationActivity.ShowNavigationBar();
            }
            // Stored so that OnHiddenChanged and DidAppearFromBackStack can restore it later.
            isNavigationBarHidden = hidden;
        }

        public void SetNavigationBarTitle(string title)
        {
            NavigationActivity.NavigationBarTitleTextView.Text = title;
            navigationBarTitle = title;
        }

        public void SetNavigationBarTitleColor(Color color)
        {
            NavigationActivity.NavigationBarTitleTextView.SetTextColor(color);
        }

        public void SetNavigationBarBackgroundColor(Color color)
        {
        }

        /// <summary>
        /// Override to intercept back: NavigationActivity.OnBackPressed calls this for the top
        /// fragment instead of popping itself, so an override that does nothing blocks going back.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            NavigationActivity?.Pop();
        }

        public virtual void DidAppearFromBackStack()
        {
            // Can be called while detached, in which case nothing happens.
            if(NavigationActivity == null)
            {
                return;
            }
            if(isNavigationBarHidden)
            {
                NavigationActivity.HideNavigationBar();
            }
            else
            {
                NavigationActivity.ShowNavigationBar();
            }
            NavigationActivity.NavigationBarTitleTextView.Text = navigationBarTitle;
        }
    }

	public abstract class ToolbarFragment : NavigationFragment
	{
		public Android.Support.V7.Widget.Toolbar NavigationBar;
		public TextView NavigationBarTitleTextView;
		public FrameLayout RootView;
		public ImageView CloseImageView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager adds the returned view to the
			// container.
			var view = inflater.Inflate(Resource.Layout.toolbar_fragment, container, false);

			NavigationBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.fragmentToolbar);
			NavigationBarTitleTextView = view.FindViewById<TextView>(Resource.Id.fragmentTopBarTitle);
			RootView = view.FindViewById<FrameLayout>(Resource.Id.fragmentRootFrame);
			CloseImageView = view.FindViewById<ImageView>(Resource.Id.fragmentCloseImageView);
			return view;
		}
	}
}
