/*
 * Adds tap-a-word dictionary lookup to an activity by letting a TapWordController intercept
 * touches on a root view. It also lazily creates a main-looper Handler and a SoundHelper, and
 * records when the activity is destroyed. InitTapWordMechanism creates the controller once and
 * picks the root, either from a fragment's view or from the subclass. When no root exists yet, it
 * retries through the Handler. After a back press, the visible fragment is looked up and
 * initialization runs again 500 ms later.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Support.V4.App;
using System;
using Android.Core.Sources.Screens.Dictionary;
using Android.Support.V4.View;
using Android.Graphics;
using Dialog = Android.App.Dialog;
using Android.Content;
using Android.Support.V7.Widget.Helper;
using Android.Core.Sources.Screens;
using Java.Lang;
using Android.Media;
using Fragment = Android.Support.V4.App.Fragment;
using Android.Core.Sources.Utils;
using Android.Text;
using Mobile.Tools;
using Android.Core.Sources.Utils.Extension;
using Exception = System.Exception;
using String = System.String;

namespace Android.Core.Sources
{
    [Activity(Label = "")]
    public abstract class InitializerActivity : NavigationActivity
    {
        /// <summary>
        /// Supplies the root when no fragment is given; returning null makes InitTapWordMechanism
        /// retry after 1000 ms.
        /// </summary>
        protected abstract ViewGroup GetRootViewGroup(Fragment currFrg = null);
        // Views.
        protected ViewGroup mRoot;

        //helper fields.
        protected bool InitializationStarted { get; set; }
        /// <summary>
        /// Created on the first InitTapWordMechanism call and reused afterwards; it is always set
        /// before mRoot is, which DispatchTouchEvent relies on.
        /// </summary>
        protected Screens.Dictionary.TapWordController mTapController;
        /// <summary>
        /// Passed to the TapWordController constructor as the dictionary container id.
        /// </summary>
        protected abstract int GetContainerForDictionaryId();

        // Handlers.
        private Handler mHandler;
        private SoundHelper mSoundHelper;

        protected Handler Handler
        {
            get
            {
                // Recreates the handler if its wrapper was disposed, always on the main looper, so
                // posted retries run on the UI thread.
                if (mHandler == null || mHandler.IsDisposed())
                    mHandler = new Handler(MainLooper);

                return mHandler;
            }
        }

        // Instances.
        public Main mainApp { get; set; }

        public bool WasDestroyed { get; set; }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // The controller sees each touch first, but only when a root exists and the preference
            // is on; returning true consumes the event and skips normal dispatch.
            if (mRoot != null && Mobile.Tools.Preferences.IsTapAWordEnabled()
                && mTapController.DispatchTouchEvent(e, mRoot))
            {
                return true;
            }

            return base.DispatchTouchEvent(e);
        }

        public void InitTapWordMechanism(Fragment currFrg = null, long delay = 0)
        {
            // Guards delayed callbacks that fire after the activity or fragment wrapper was
            // disposed.
            if (this.IsDisposed() || (currFrg != null && currFrg.IsDisposed()))
                return;

            if (delay != 0)
            {
                // The posted callback passes a delay of 0, so that later pass runs the code below
                // without scheduling again.
                InitTapWordMechanismWithDelay(delay, currFrg);
            }

            if (mTapController == null)
                mTapController = new Screens.Dictionary.TapWordController(this, GetContainerForDictionaryId());

            if (currFrg != null)
            {
                // A fragment's own view takes precedence over the subclass root.
                mRoot = (ViewGroup)currFrg.View;
            }
            else
            {
                mRoot = GetRootViewGroup();

                if (mRoot == null)
                {
                    // Repeats every 1000 ms for as long as the subclass returns no root.
                    InitTapWordMechanismWithDelay(1000, currFrg);
                }
            }
        }

        public SoundHelper GetSoundHelper()
        {
            // Uses the same recreate-on-dispose pattern as Handler.
            if (mSoundHelper == null || mSoundHelper.IsDisposed())
                mSoundHelper = new SoundHelper(this);

            return mSoundHelper;
        }

        private void InitTapWordMechanismWithDelay(long millis, Fragment frg = null)
        {
            Handler.PostDelayed(() => { InitTapWordMechanism(frg, 0); }, millis);
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            // Captures the shared Main instance before base setup.
            mainApp = Main.Instance;
            base.OnCreate(savedInstanceState);
        }

        protected override void OnDestroy()
        {
            WasDestroyed = true;

            base.OnDestroy();
        }

        /// <summary>
        /// Fix a bug when the app is closed If the user press back from a split activity, we need to re init the mechanism on the current activity, for example practice or question list.
        /// </summary>
        protected void ResetTapWordMechanismAfterBackPressed(global::Android.Support.V4.App.FragmentManager fm, Fragment currFrg)
        {
            // Falls back to currFrg when no fragment in fm is visible.
            var frg = GetVisibleFragment(fm);
            InitTapWordMechanism(frg ?? currFrg, 500);
        }

        Fragment GetVisibleFragment(global::Android.Support.V4.App.FragmentManager fm)
        {
            // A null manager or null fragment list yields null.
            var list = fm?.Fragments;

            if (list != null)
                foreach (var frg in list)
                {
                    if (frg != null)
                    {
                        var innerFm = frg.ChildFragmentManager;

                        // Child managers are walked, but the result returned is the first visible
                        // fragment at this level.
                        if (innerFm.Fragments?.Count > 0)
                            GetVisibleFragment(innerFm);

                        if (frg.IsVisible)
                            return frg;
                    }
                }

            return null;
        }
    }
}
