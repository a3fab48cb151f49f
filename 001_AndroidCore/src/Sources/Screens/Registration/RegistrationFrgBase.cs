/*
 * Base for registration screens: it keeps the host, cast to RegistrationActivity, in mActivity
 * from OnAttach until OnDetach or OnDestroy clears it.
 */
using Android.Widget;
using Android.Views;
using Mobile.Tools;
using Android.Content;
using Android.Text.Style;
using Android.Text;

namespace Android.Core.Sources.Screens.Registration
{
    public class RegistrationFrgBase : Base.FragmentDisp
    {
        protected RegistrationActivity mActivity;

        public override void OnAttach(Android.App.Activity activity)
        {
            // Throws InvalidCastException if attached to any other activity type.
            mActivity = (RegistrationActivity)activity;
            base.OnAttach (activity);
        }

        public override void OnDetach()
        {
            this.mActivity = null;
            base.OnDetach ();
        }

        public override void OnDestroy()
        {
            this.mActivity = null;
            base.OnDestroy();
        }
    }
}
