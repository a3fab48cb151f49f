/*
 * Contract for receiving a parallax scroll percentage, its offset and the parallax view.
 */
using Android.Views;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public interface OnParallaxScroll
    {
        void onParallaxScroll(float percentage, float offset, View parallax);
    }
}
