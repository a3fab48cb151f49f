/*
 * Forwards every touch on the view to the supplied delegate, whose bool result tells Android
 * whether the touch was consumed.
 */
using System;

using Android.Content;
using Android.Views;

using Mobile.Core.Tools;

using Java.Lang;

namespace Android.Core.Sources.Screens.Settings
{
    class TouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        //reacting on touch on main screen part
        Func<bool> OnRootTouch;

        public TouchListener(
            Func<bool> onTouch
        )
        {
            OnRootTouch = onTouch;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            return OnRootTouch();
        }
    }
}
