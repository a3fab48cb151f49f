/*
 * A RecyclerView view holder that adds nothing to the base class and only wraps the given item
 * view.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Android.Core.Sources.Screens.Home.RecyclerViewUtils
{
    public class ParallaxViewHolder: RecyclerView.ViewHolder
    {

        public ParallaxViewHolder(View itemView): base(itemView)
        {
        }
            
    }
}
