// Stand-in for the Xamarin.Android support libraries: Android.Support.V7.Widget.Helper. 001 only names the namespace;
// ItemTouchHelper (reduced to attaching) keeps it present.
namespace Android.Support.V7.Widget.Helper
{
    public class ItemTouchHelper : Android.Support.V7.Widget.RecyclerView.ItemDecoration
    {
        public Android.Support.V7.Widget.RecyclerView RecyclerView { get; private set; }
        public void AttachToRecyclerView(Android.Support.V7.Widget.RecyclerView recyclerView) => RecyclerView = recyclerView;
    }
}
