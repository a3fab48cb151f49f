/*
 * Contract for a click on a view at a given list position.
 */
using Android.Views;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public interface OnClickEvent
    {
	    void onClick(View v, int position);
    }
}
