/*
 * Wraps another RecyclerView adapter and, when sections are on, reserves header rows between
 * groups of the list view model's items. Header rows use view type 0, and the base adapter's types
 * are shifted up by one so the two never collide. Positions are translated between the sectioned
 * list and the base adapter before each call is forwarded. A DataObserver relays the base
 * adapter's change, insert and remove notifications to this adapter. IsSectionsEnabled returns
 * false, so positions currently map one to one and the wrapper shows just the base items.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel;

namespace Android.Core
{
    class SectionedRecyclerViewAdapter<TModel, TViewModel, TListViewModel> : RecyclerView.Adapter 
        where TViewModel : IndexedViewModel<TModel>
        where TListViewModel : Mobile.Core.ViewModel.ListViewModel<TModel, TViewModel>
    {
        Context mContext;

        /// <summary>
        /// Header view type; base adapter types are stored as type + 1 to keep 0 free.
        /// </summary>
        static int SECTION_TYPE = 0;
        private bool mValid = true;
        private int mSectionResourceId = -1;
        private readonly int mTextResourceId;
        private LayoutInflater mLayoutInflater;
        private RecyclerView.Adapter mBaseAdapter;
        TListViewModel ViewModel;

        public SectionedRecyclerViewAdapter(Context context, int sectionResourceId, int textResourceId, RecyclerView.Adapter baseAdapter, TListViewModel viewModel)
        {
            mLayoutInflater = (LayoutInflater)context.GetSystemService("layout_inflater");
            mSectionResourceId = sectionResourceId;
            mTextResourceId = textResourceId;
            mBaseAdapter = baseAdapter;
            mContext = context;
            ViewModel = viewModel;
            // Without this observer, changes in the base adapter would not reach the RecyclerView
            // bound to this wrapper.
            mBaseAdapter.RegisterAdapterDataObserver(new DataObserver(this));
        }

        public override int ItemCount
        {
            // Counts the view models, plus the view model's section count when sections are on,
            // and returns 0 while ViewModels is null.
            get { return CalculateItemsCount(); }
        }

        /// <summary>
        /// Header rows get fixed title text; other rows are bound by the base adapter at the
        /// translated position.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (IsSectionHeaderPosition(position))
            {
                var sectionViewHolder = ((SectionViewHolder)holder);
                sectionViewHolder.title.Text = "Nice header text";
            }
            else
                mBaseAdapter.OnBindViewHolder(holder, SectionedPositionToPosition(position));
        }
                

        public override int GetItemViewType(int position)
        {
            // Example: base type 0 becomes 1 here, and OnCreateViewHolder subtracts 1 before
            // asking the base adapter.
            return IsSectionHeaderPosition(position)
                ? SECTION_TYPE
                : mBaseAdapter.GetItemViewType(SectionedPositionToPosition(position)) + 1;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == SECTION_TYPE)
                return new SectionViewHolder(LayoutInflater.From(mContext).Inflate(mSectionResourceId, parent, false), mTextResourceId);
            else
                return mBaseAdapter.OnCreateViewHolder(parent, viewType - 1);
        }

        /// <summary>
        /// Holds the title TextView found by the text resource id passed to the adapter.
        /// </summary>
        public class SectionViewHolder : RecyclerView.ViewHolder
        {
            public TextView title;

            public SectionViewHolder(View view, int mTextResourceid) : base(view)
            {
                title = (TextView)view.FindViewById(mTextResourceid);
            }
        }

        private int CalculateItemsCount()
        {
            var itemsCount = 0;

            if (ViewModel.ViewModels != null)
            {
                itemsCount = ViewModel.ViewModels.Count + (IsSectionsEnabled ? ViewModel.GetSectionsCount() : 0);
            }

            return itemsCount;
        }

        private bool IsSectionsEnabled
        {
            // Hard-wired to false, which makes every section branch in this class inactive.
            get { return false; }
        }

        /// <summary>
        /// Walks the view models with a running counter that restarts at 1 whenever the section
        /// number changes, and reports a header when that counter equals the position on a row-0
        /// item.
        /// </summary>
        private bool IsSectionHeaderPosition(int position)
        {
            if (IsSectionsEnabled)
            {
                int lastSectionNumber = 0;
                int itemsInSection = 0;

                for (int viewModelIterator = 0; viewModelIterator < ViewModel.ViewModels.Count; viewModelIterator++)
                {
                    var vm = ViewModel.ViewModels[viewModelIterator];
                    var sectionNumber = vm.IndexPath.Section;
                    if (sectionNumber != lastSectionNumber)
                    {
                        lastSectionNumber = sectionNumber;
                        itemsInSection = 1;
                    }

                    if (itemsInSection == position && vm.IndexPath.Row == 0)
                        return true;

                    itemsInSection++;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds one header slot per section up to and including this item's section: position 5 in
        /// section 2 maps to 5 + 2 + 1 = 8.
        /// </summary>
        public int PositionToSectionedPosition(int position)
        {
            if (IsSectionsEnabled)
            {
                var indexPath = ViewModel.ViewModels[position].IndexPath;
                return position + indexPath.Section + 1;
            }

            return position;
        }

        /// <summary>
        /// With sections off positions map one to one; otherwise it returns the index of the first
        /// row-0 item whose running count equals the position, otherwise 0.
        /// </summary>
        public int SectionedPositionToPosition(int sectionedPosition)
        {
            if (!IsSectionsEnabled)
                return sectionedPosition;

            int lastSectionNumber = 0;
            int itemsInSection = 0;

            for (int viewModelIterator = 0; viewModelIterator < ViewModel.ViewModels.Count; viewModelIterator++)
            {
                var vm = ViewModel.ViewModels[viewModelIterator];
                var sectionNumber = vm.IndexPath.Section;
                if (sectionNumber != lastSectionNumber)
                {
                    lastSectionNumber = sectionNumber;
                    itemsInSection = 1;
                }

                if (itemsInSection == sectionedPosition && vm.IndexPath.Row == 0)
                    return viewModelIterator;

                itemsInSection++;
            }

            return 0;
        }

        /// <summary>
        /// Forwards notifications with the base adapter's positions unchanged; these match this
        /// adapter's positions while sections are off.
        /// </summary>
        protected class DataObserver : RecyclerView.AdapterDataObserver
        {
            RecyclerView.Adapter mAdapter;

            public DataObserver(RecyclerView.Adapter adapter)
            {
                mAdapter = adapter;
            }
            public override void OnChanged()
            {
                // data set changed, redraw everything.
                mAdapter.NotifyDataSetChanged();
              
            }

            public override void OnItemRangeChanged(int positionStart, int itemCount)
            {
                mAdapter.NotifyItemRangeChanged(positionStart, itemCount);
            }

            public override void OnItemRangeInserted(int positionStart, int itemCount)
            {
                mAdapter.NotifyItemRangeInserted(positionStart, itemCount);
            }

            public override void OnItemRangeRemoved(int positionStart, int itemCount)
            {
                mAdapter.NotifyItemRangeRemoved(positionStart, itemCount);
            }
        }
    }
}
