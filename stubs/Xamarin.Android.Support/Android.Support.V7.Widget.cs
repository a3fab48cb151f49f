// Stand-in for the Xamarin.Android support libraries: Android.Support.V7.Widget (RecyclerView and its parts, SearchView,
// ListPopupWindow, SwitchCompat, CardView, Toolbar). Views keep their state. RecyclerView has one child per adapter
// item, made through the adapter (OnCreateViewHolder + OnBindViewHolder) as its layout pass does: after the adapter,
// the layout manager or the data changed, on the UI thread's next turn or when its children are read.
namespace Android.Support.V7.Widget
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;

    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const long NoId = -1;
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        /// <summary>
        /// Decorations are only kept in order here: nothing reads their offsets or draws them, and
        /// adding or removing one requests no layout. Android's RecyclerView applies GetItemOffsets
        /// to each child and calls OnDraw and OnDrawOver.
        /// </summary>
        readonly List<ItemDecoration> itemDecorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly RecyclerViewDataObserver observer;
        Adapter adapter;
        LayoutManager layoutManager;
        bool dirty, fillPosted, filling;

        public RecyclerView(Context context) : this(context, null) { }
        public RecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            observer = new RecyclerViewDataObserver(this);
            CurrentState = new State(this);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// Children are placed by PlainLayout, and the layout manager plays no part. On Android the
        /// layout manager positions every child.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Android.Support.V4.View.PlainLayout.LayoutChildren(this);

        internal State CurrentState { get; }
        public bool HasFixedSize { get; set; }
        public int ScrollState { get; private set; }
        public int ItemDecorationCount => itemDecorations.Count;

        public void SetHasFixedSize(bool hasFixedSize) => HasFixedSize = hasFixedSize;

        public Adapter GetAdapter() => adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
            {
                this.adapter.UnregisterAdapterDataObserver(observer);
                this.adapter.OnDetachedFromRecyclerView(this);
            }
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.RegisterAdapterDataObserver(observer);
                adapter.OnAttachedToRecyclerView(this);
            }
            MarkDirty();
        }

        internal void MarkDirty()
        {
            dirty = true;
            RequestLayout();
            if (fillPosted)
                return;
            fillPosted = true;
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                fillPosted = false;
                SyncChildren();
            });
        }

        // The layout pass, plain: every adapter position gets a holder (one of the same view type is bound again, as
        // the recycler does; a new one is created otherwise) whose item view is a child, in adapter order. Without a
        // layout manager there is no layout, as on Android.
        internal override void SyncChildren()
        {
            if (!dirty || filling)
                return;
            filling = true;
            dirty = false;
            try
            {
                var scrap = new Dictionary<int, Queue<ViewHolder>>();
                foreach (var child in RawChildren.ToArray())
                {
                    RemoveViewInLayout(child);
                    var holder = GetChildViewHolderInt(child);
                    if (holder == null)
                        continue;
                    if (!scrap.TryGetValue(holder.ItemViewType, out var queue))
                        scrap[holder.ItemViewType] = queue = new Queue<ViewHolder>();
                    queue.Enqueue(holder);
                }
                // Every position becomes a child at once, however many fit. Android's layout
                // manager creates only the items it can show and recycles the rest while
                // scrolling.
                int count = layoutManager == null ? 0 : adapter?.ItemCount ?? 0;
                for (int position = 0; position < count; position++)
                {
                    int type = adapter.GetItemViewType(position);
                    // Reuse matches on view type alone, and stable ids are not used to find an
                    // item's old holder. Android's recycler does use them for adapters with stable
                    // ids.
                    var holder = scrap.TryGetValue(type, out var queue) && queue.Count > 0 ? queue.Dequeue() : adapter.CreateViewHolder(this, type);
                    holder.OldPosition = holder.Position;
                    adapter.BindViewHolder(holder, position);
                    var layoutParams = holder.ItemView.LayoutParameters as LayoutParams;
                    if (layoutParams == null)
                        layoutParams = holder.ItemView.LayoutParameters != null ? new LayoutParams(holder.ItemView.LayoutParameters) : (LayoutParams)GenerateDefaultLayoutParams();
                    layoutParams.ViewHolder = holder;
                    if (holder.ItemView.Parent is ViewGroup parent && parent != this)
                        parent.RemoveView(holder.ItemView);
                    AddViewInLayout(holder.ItemView, -1, layoutParams);
                }
                foreach (var queue in scrap.Values)
                    foreach (var holder in queue)
                    {
                        holder.Bound = false;
                        adapter?.OnViewRecycled(holder);
                    }
            }
            finally
            {
                filling = false;
            }
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
            => layoutManager?.GenerateDefaultLayoutParams() ?? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);
        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        public LayoutManager GetLayoutManager() => layoutManager;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            if (layout == layoutManager)
                return;
            if (layoutManager != null)
                layoutManager.RecyclerView = null;
            layoutManager = layout;
            if (layout != null)
            {
                if (layout.RecyclerView != null)
                    throw new Java.Lang.IllegalArgumentException("LayoutManager " + layout + " is already attached to a RecyclerView: " + layout.RecyclerView);
                layout.RecyclerView = this;
            }
            MarkDirty();
        }

        public void AddItemDecoration(ItemDecoration decor) => itemDecorations.Add(decor);
        public void AddItemDecoration(ItemDecoration decor, int index)
        {
            if (index < 0)
                itemDecorations.Add(decor);
            else
                itemDecorations.Insert(index, decor);
        }
        public ItemDecoration GetItemDecorationAt(int index) => itemDecorations[index];
        public void RemoveItemDecoration(ItemDecoration decor) => itemDecorations.Remove(decor);

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public void RemoveOnScrollListener(OnScrollListener listener) => scrollListeners.Remove(listener);
        public void ClearOnScrollListeners() => scrollListeners.Clear();

        public void ScrollToPosition(int position) => layoutManager?.ScrollToPosition(position);
        public void SmoothScrollToPosition(int position) => layoutManager?.SmoothScrollToPosition(this, CurrentState, position);

        // Android's dispatchOnScrolled: the scroll listeners hear of every scroll by (dx, dy).
        internal void DispatchOnScrolled(int dx, int dy)
        {
            OnScrolled(dx, dy);
            foreach (var listener in scrollListeners.ToArray())
                listener.OnScrolled(this, dx, dy);
        }

        internal void SetScrollState(int state)
        {
            if (state == ScrollState)
                return;
            ScrollState = state;
            OnScrollStateChanged(state);
            foreach (var listener in scrollListeners.ToArray())
                listener.OnScrollStateChanged(this, state);
        }

        public virtual void OnScrolled(int dx, int dy) { }
        public virtual void OnScrollStateChanged(int state) { }

        public static ViewHolder GetChildViewHolderInt(View child) => (child?.LayoutParameters as LayoutParams)?.ViewHolder;

        public ViewHolder GetChildViewHolder(View child)
        {
            // A view with no parent throws here too. Android's RecyclerView throws only when the
            // parent is some other view, and otherwise returns the view's holder.
            if (child != null && child.Parent != this)
                throw new Java.Lang.IllegalArgumentException("View " + child + " is not a direct child of " + this);
            return GetChildViewHolderInt(child);
        }

        public int GetChildAdapterPosition(View child) => GetChildViewHolderInt(child)?.AdapterPosition ?? NoPosition;
        public int GetChildLayoutPosition(View child) => GetChildViewHolderInt(child)?.LayoutPosition ?? NoPosition;

        public ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                var holder = GetChildViewHolderInt(GetChildAt(i));
                if (holder != null && holder.AdapterPosition == position)
                    return holder;
            }
            return null;
        }

        sealed class RecyclerViewDataObserver : AdapterDataObserver
        {
            readonly RecyclerView recyclerView;
            public RecyclerViewDataObserver(RecyclerView recyclerView) { this.recyclerView = recyclerView; }
            /// <summary>
            /// Every change, whole or ranged, leads to the same full rebuild through MarkDirty.
            /// Android's observer queues just the given range and animates inserted, removed and
            /// moved items.
            /// </summary>
            public override void OnChanged() => recyclerView.MarkDirty();
            public override void OnItemRangeChanged(int positionStart, int itemCount) => recyclerView.MarkDirty();
            public override void OnItemRangeInserted(int positionStart, int itemCount) => recyclerView.MarkDirty();
            public override void OnItemRangeRemoved(int positionStart, int itemCount) => recyclerView.MarkDirty();
            public override void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) => recyclerView.MarkDirty();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            readonly List<AdapterDataObserver> observers = new List<AdapterDataObserver>();
            bool hasStableIds;

            protected Adapter() { }

            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);

            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => NoId;

            public bool HasStableIds
            {
                get => hasStableIds;
                set
                {
                    if (HasObservers)
                        throw new Java.Lang.IllegalStateException("Cannot change whether this adapter has stable IDs while the adapter has registered observers.");
                    hasStableIds = value;
                }
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView) { }
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            /// <summary>
            /// This stub never calls OnViewAttachedToWindow or OnViewDetachedFromWindow. Android
            /// calls them as item views enter and leave the window.
            /// </summary>
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }
            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

            // Android's createViewHolder/bindViewHolder: the steps the recycler takes around OnCreate/OnBindViewHolder.
            public ViewHolder CreateViewHolder(ViewGroup parent, int viewType)
            {
                var holder = OnCreateViewHolder(parent, viewType);
                if (holder.ItemView.Parent != null)
                    throw new Java.Lang.IllegalStateException("ViewHolder views must not be attached when created.");
                holder.ItemViewType = viewType;
                return holder;
            }

            public void BindViewHolder(ViewHolder holder, int position)
            {
                holder.Position = position;
                if (HasStableIds)
                    holder.ItemId = GetItemId(position);
                holder.Bound = true;
                OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            public bool HasObservers => observers.Count > 0;

            public void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                if (observer == null)
                    throw new Java.Lang.IllegalArgumentException("The observer is null.");
                if (observers.Contains(observer))
                    throw new Java.Lang.IllegalStateException("Observer " + observer + " is already registered.");
                observers.Add(observer);
            }

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer)
            {
                if (observer == null)
                    throw new Java.Lang.IllegalArgumentException("The observer is null.");
                if (!observers.Remove(observer))
                    throw new Java.Lang.IllegalStateException("Observer " + observer + " was not registered.");
            }

            // Android notifies the observers newest first.
            void Notify(Action<AdapterDataObserver> action)
            {
                var current = observers.ToArray();
                for (int i = current.Length - 1; i >= 0; i--)
                    action(current[i]);
            }

            public void NotifyDataSetChanged() => Notify(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Notify(o => o.OnItemRangeChanged(position, 1));
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Notify(o => o.OnItemRangeChanged(position, 1, payload));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Notify(o => o.OnItemRangeChanged(positionStart, itemCount));
            public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload) => Notify(o => o.OnItemRangeChanged(positionStart, itemCount, payload));
            public void NotifyItemInserted(int position) => Notify(o => o.OnItemRangeInserted(position, 1));
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Notify(o => o.OnItemRangeInserted(positionStart, itemCount));
            public void NotifyItemRemoved(int position) => Notify(o => o.OnItemRangeRemoved(position, 1));
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify(o => o.OnItemRangeRemoved(positionStart, itemCount));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Notify(o => o.OnItemRangeMoved(fromPosition, toPosition, 1));
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            protected AdapterDataObserver() { }

            public virtual void OnChanged() { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount) { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload) => OnItemRangeChanged(positionStart, itemCount);
            public virtual void OnItemRangeInserted(int positionStart, int itemCount) { }
            public virtual void OnItemRangeRemoved(int positionStart, int itemCount) { }
            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) { }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public View ItemView { get; set; }
            public int ItemViewType { get; internal set; }
            public long ItemId { get; internal set; } = NoId;
            public int OldPosition { get; internal set; } = NoPosition;
            /// <summary>
            /// A plain flag here, and SyncChildren never reads it. Android counts
            /// SetIsRecyclable(false) calls, so each one needs a matching SetIsRecyclable(true)
            /// before the holder can be recycled again.
            /// </summary>
            public bool IsRecyclable { get; private set; } = true;
            internal int Position { get; set; } = NoPosition;
            internal bool Bound { get; set; }

            public int AdapterPosition => Bound ? Position : NoPosition;
            public int LayoutPosition => Position;

            public void SetIsRecyclable(bool recyclable) => IsRecyclable = recyclable;

            public override string ToString() => "ViewHolder{position=" + Position + " id=" + ItemId + "}";
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager() { }

            internal RecyclerView RecyclerView { get; set; }

            public int ChildCount => RecyclerView?.ChildCount ?? 0;
            public View GetChildAt(int index) => RecyclerView?.GetChildAt(index);
            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;
            public int Width => RecyclerView?.Width ?? 0;
            public int Height => RecyclerView?.Height ?? 0;
            public int GetPosition(View view) => GetChildViewHolderInt(view)?.LayoutPosition ?? NoPosition;

            public abstract LayoutParams GenerateDefaultLayoutParams();

            /// <summary>
            /// Never called by this stub, so an override does not shape the children. Android's
            /// RecyclerView runs it on each layout pass.
            /// </summary>
            public virtual void OnLayoutChildren(Recycler recycler, State state) { }
            public virtual bool CanScrollHorizontally() => false;
            public virtual bool CanScrollVertically() => false;
            public virtual void ScrollToPosition(int position) { }
            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position) { }

            public virtual View FindViewByPosition(int position)
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    var child = GetChildAt(i);
                    if (GetChildViewHolderInt(child)?.LayoutPosition == position)
                        return child;
                }
                return null;
            }

            public void RequestLayout() => RecyclerView?.RequestLayout();
        }

        // The recycler hands out views for adapter positions: created by the adapter and bound to the position.
        public sealed class Recycler : Java.Lang.Object
        {
            readonly RecyclerView recyclerView;

            internal Recycler(RecyclerView recyclerView) { this.recyclerView = recyclerView; }

            public View GetViewForPosition(int position)
            {
                var adapter = recyclerView.GetAdapter();
                if (adapter == null || position < 0 || position >= adapter.ItemCount)
                    throw new Java.Lang.IndexOutOfBoundsException("Invalid item position " + position + ". Item count:" + (adapter?.ItemCount ?? 0));
                // Each call creates a new holder. Android's recycler first looks in its scrap,
                // cache and shared pool for a holder of the same type.
                var holder = adapter.CreateViewHolder(recyclerView, adapter.GetItemViewType(position));
                adapter.BindViewHolder(holder, position);
                var layoutParams = holder.ItemView.LayoutParameters as LayoutParams;
                if (layoutParams == null)
                {
                    layoutParams = recyclerView.GetLayoutManager()?.GenerateDefaultLayoutParams() ?? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    holder.ItemView.LayoutParameters = layoutParams;
                }
                layoutParams.ViewHolder = holder;
                return holder.ItemView;
            }
        }

        public class State : Java.Lang.Object
        {
            readonly RecyclerView recyclerView;

            public State() { }
            internal State(RecyclerView recyclerView) { this.recyclerView = recyclerView; }

            public int ItemCount => recyclerView?.GetAdapter()?.ItemCount ?? 0;
            public bool IsPreLayout { get; internal set; }
            public bool IsMeasuring { get; internal set; }
            public int TargetScrollPosition { get; internal set; } = NoPosition;
            public bool HasTargetScrollPosition => TargetScrollPosition != NoPosition;
            /// <summary>
            /// Both are always false here. Android's report whether the item animator runs on this
            /// layout pass.
            /// </summary>
            public bool WillRunPredictiveAnimations() => false;
            public bool WillRunSimpleAnimations() => false;
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(LayoutParams source) : base((ViewGroup.LayoutParams)source) { }

            internal ViewHolder ViewHolder { get; set; }
            public int ViewAdapterPosition => ViewHolder?.AdapterPosition ?? NoPosition;
            public int ViewLayoutPosition => ViewHolder?.LayoutPosition ?? NoPosition;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            protected ItemDecoration() { }

            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener() { }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;
        public const int InvalidOffset = int.MinValue;

        int orientation;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation
        {
            get => orientation;
            set
            {
                if (value != Horizontal && value != Vertical)
                    throw new Java.Lang.IllegalArgumentException("invalid orientation:" + value);
                orientation = value;
                RequestLayout();
            }
        }

        /// <summary>
        /// Plain properties: setting either one requests no layout, and SyncChildren ignores them,
        /// so item order never flips. Android's LinearLayoutManager requests a layout and lays out
        /// from the other end.
        /// </summary>
        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }
        internal int PendingScrollPosition { get; private set; } = RecyclerView.NoPosition;
        internal int PendingScrollPositionOffset { get; private set; } = InvalidOffset;

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
            => new RecyclerView.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        public override bool CanScrollHorizontally() => orientation == Horizontal;
        public override bool CanScrollVertically() => orientation == Vertical;

        public override void ScrollToPosition(int position) => ScrollToPositionWithOffset(position, InvalidOffset);

        public void ScrollToPositionWithOffset(int position, int offset)
        {
            // Only stored, along with a layout request. SyncChildren never reads the pending
            // position, so nothing scrolls. Android's LinearLayoutManager lays out with that item
            // in view, or at the given offset from the start.
            PendingScrollPosition = position;
            PendingScrollPositionOffset = offset;
            RequestLayout();
        }

        /// <summary>
        /// Same as ScrollToPosition, with no animation. Android's LinearLayoutManager starts a
        /// LinearSmoothScroller toward the item.
        /// </summary>
        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position) => ScrollToPosition(position);

        // With no geometry yet, the laid-out children count as the visible ones, in adapter order.
        public int FindFirstVisibleItemPosition() => ChildCount > 0 ? GetPosition(GetChildAt(0)) : RecyclerView.NoPosition;
        public int FindLastVisibleItemPosition() => ChildCount > 0 ? GetPosition(GetChildAt(ChildCount - 1)) : RecyclerView.NoPosition;
        /// <summary>
        /// Without geometry, completely visible means the same as visible. Android checks each
        /// child's edges against the RecyclerView's padded bounds.
        /// </summary>
        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
        public int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        int spanCount;

        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            SpanCount = spanCount;
        }

        /// <summary>
        /// Spans never shape the children here, since the layout manager does no layout. Android's
        /// GridLayoutManager places this many items in each row or column.
        /// </summary>
        public int SpanCount
        {
            get => spanCount;
            set
            {
                if (value < 1)
                    throw new Java.Lang.IllegalArgumentException("Span count should be at least 1. Provided " + value);
                spanCount = value;
                RequestLayout();
            }
        }
    }

    /// <summary>
    /// There is no orientation, weight or divider support here. Children go to PlainLayout instead
    /// of being stacked in a row or column, as LinearLayoutCompat does.
    /// </summary>
    public class LinearLayoutCompat : ViewGroup
    {
        public LinearLayoutCompat(Context context) : base(context) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayoutCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Android.Support.V4.View.PlainLayout.LayoutChildren(this);
    }

    public class AppCompatAutoCompleteTextView : AutoCompleteTextView
    {
        public AppCompatAutoCompleteTextView(Context context) : base(context) { }
        public AppCompatAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AppCompatAutoCompleteTextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    // SearchView: as on Android, the query lives in its query field (a SearchAutoComplete child, given the app's
    // search_src_text id, single-line with the search action); changes of that text reach the query listener, and the
    // field's action (the keyboard's Enter) or SetQuery can submit the query.
    public class SearchView : LinearLayoutCompat
    {
        readonly SearchAutoComplete queryField;
        IOnQueryTextListener queryTextListener;
        IOnCloseListener closeListener;
        View.IOnClickListener searchClickListener;
        View.IOnFocusChangeListener queryTextFocusChangeListener;
        string oldQuery = "";
        bool iconified = true;

        public SearchView(Context context) : this(context, null) { }
        public SearchView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public SearchView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            // The query field is the only child. Android's SearchView also holds search, close,
            // submit and voice buttons, so those views are not found here.
            queryField = new SearchAutoComplete(context) { FocusableInTouchMode = true, Focusable = true, ImeOptions = Android.Views.InputMethods.ImeAction.Search };
            queryField.SetSingleLine();
            queryField.EditorAction += (sender, e) => OnSubmitQuery();
            int id = context?.Resources?.GetIdentifier("search_src_text", "id", null) ?? 0;
            if (id != 0)
                queryField.Id = id;
            queryField.TextChanged += (sender, e) => OnTextChanged(queryField.Text ?? "");
            queryField.FocusChange += (sender, e) => OnQueryTextFocusChanged(e.HasFocus);
            AddView(queryField);
        }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<CloseEventArgs> Close;
        public event EventHandler SearchClick;
        public event EventHandler<View.FocusChangeEventArgs> QueryTextFocusChange;

        public string Query => queryField.Text ?? "";
        public string QueryHint { get => queryField.Hint; set => queryField.Hint = value; }
        public bool IconifiedByDefault { get; private set; } = true;
        /// <summary>
        /// SubmitButtonEnabled and MaxWidth are only stored. Android shows a submit button and caps
        /// the measured width with them.
        /// </summary>
        public bool SubmitButtonEnabled { get; set; }
        public int MaxWidth { get; set; }

        public void SetIconifiedByDefault(bool iconified)
        {
            IconifiedByDefault = iconified;
            this.iconified = iconified;
        }

        public bool Iconified
        {
            get => iconified;
            set
            {
                if (value)
                    OnCloseClicked();
                else
                    OnSearchClicked();
            }
        }

        public void SetOnQueryTextListener(IOnQueryTextListener listener) => queryTextListener = listener;
        public void SetOnCloseListener(IOnCloseListener listener) => closeListener = listener;
        public void SetOnSearchClickListener(View.IOnClickListener listener) => searchClickListener = listener;
        public void SetOnQueryTextFocusChangeListener(View.IOnFocusChangeListener listener) => queryTextFocusChangeListener = listener;

        public void SetQuery(Java.Lang.ICharSequence query, bool submit) => SetQuery(query?.ToString(), submit);

        public void SetQuery(string query, bool submit)
        {
            queryField.Text = query ?? "";
            if (submit)
                OnSubmitQuery();
        }

        void OnQueryTextFocusChanged(bool hasFocus)
        {
            queryTextFocusChangeListener?.OnFocusChange(this, hasFocus);
            QueryTextFocusChange?.Invoke(this, new View.FocusChangeEventArgs(false, hasFocus));
        }

        void OnTextChanged(string newText)
        {
            if (newText != oldQuery)
            {
                bool handled = queryTextListener?.OnQueryTextChange(newText) ?? false;
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(handled, newText));
            }
            oldQuery = newText;
        }

        /// <summary>
        /// Only the listener and the event hear of a submit. Android's SearchView also hides the
        /// keyboard, dismisses suggestions and, when the listener does not handle the submit,
        /// starts a search where a searchable is set.
        /// </summary>
        void OnSubmitQuery()
        {
            if (Query.Trim().Length == 0)
                return;
            bool handled = queryTextListener?.OnQueryTextSubmit(Query) ?? false;
            QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(handled, Query));
        }

        void OnSearchClicked()
        {
            iconified = false;
            queryField.RequestFocus();
            searchClickListener?.OnClick(this);
            SearchClick?.Invoke(this, EventArgs.Empty);
        }

        // Android's onCloseClicked: a query is cleared first; an empty one closes the view unless the close listener
        // takes the close over.
        void OnCloseClicked()
        {
            if (Query.Length > 0)
            {
                queryField.Text = "";
                queryField.RequestFocus();
                return;
            }
            if (!IconifiedByDefault)
                return;
            bool handled = closeListener?.OnClose() ?? false;
            var args = new CloseEventArgs(handled);
            Close?.Invoke(this, args);
            if (!args.Handled)
            {
                ClearFocus();
                iconified = true;
            }
        }

        public interface IOnQueryTextListener : IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public interface IOnCloseListener : IJavaObject
        {
            bool OnClose();
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        public class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class SearchAutoComplete : AppCompatAutoCompleteTextView
        {
            public SearchAutoComplete(Context context) : base(context) { }
            public SearchAutoComplete(Context context, IAttributeSet attrs) : base(context, attrs) { }
            public SearchAutoComplete(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        }
    }

    // ListPopupWindow: Show puts a ListView of its adapter's items in a PopupWindow under the anchor (so it is among the
    // showing popups); a click on an item reaches the item click listener, as Android's drop-down list hands it on.
    public class ListPopupWindow : Java.Lang.Object
    {
        public const int MatchParent = -1;
        public const int WrapContent = -2;

        AdapterView.IOnItemClickListener itemClickListener;
        PopupWindow popup;
        IListAdapter adapter;

        public ListPopupWindow(Context context) { Context = context; }
        /// <summary>
        /// attrs are ignored. Android's ListPopupWindow reads its drop-down horizontal and vertical
        /// offsets from the style attributes.
        /// </summary>
        public ListPopupWindow(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public View AnchorView { get; set; }
        public int Width { get; set; } = WrapContent;
        public int Height { get; set; } = WrapContent;
        public bool Modal { get; set; }
        public int HorizontalOffset { get; set; }
        public int VerticalOffset { get; set; }
        public int DropDownGravity { get; set; }
        public bool IsShowing => popup != null && popup.IsShowing;
        public IListAdapter Adapter => adapter;
        public ListView ListView { get; private set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        public event EventHandler DismissEvent;

        public void SetAdapter(IListAdapter adapter)
        {
            this.adapter = adapter;
            if (ListView != null)
                ListView.Adapter = adapter;
        }

        public void SetOnItemClickListener(AdapterView.IOnItemClickListener listener)
        {
            itemClickListener = listener;
            if (ListView != null)
                ListView.OnItemClickListener = listener;
        }

        public void Show()
        {
            if (popup == null)
            {
                ListView = new ListView(Context) { Adapter = adapter, OnItemClickListener = itemClickListener };
                ListView.ItemClick += (sender, e) => ItemClick?.Invoke(this, e);
                popup = new PopupWindow(ListView, Width, Height, Modal);
                popup.DismissEvent += (sender, e) => DismissEvent?.Invoke(this, EventArgs.Empty);
            }
            if (popup.IsShowing)
            {
                popup.Update(AnchorView, Width, Height);
                return;
            }
            popup.Width = Width;
            popup.Height = Height;
            if (AnchorView != null)
                popup.ShowAsDropDown(AnchorView, HorizontalOffset, VerticalOffset);
            else
                popup.ShowAtLocation(null, GravityFlags.NoGravity, HorizontalOffset, VerticalOffset);
        }

        public void Dismiss() => popup?.Dismiss();

        // The tap on row `position` of the shown list.
        public bool PerformItemClick(int position)
        {
            if (!IsShowing || adapter == null || position < 0 || position >= adapter.Count)
                return false;
            return ListView.PerformItemClick(ListView.GetChildAt(position - ListView.FirstVisiblePosition), position, adapter.GetItemId(position));
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SwitchCompat(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
        /// <summary>
        /// TextOn, TextOff and ShowText are only stored. SwitchCompat draws the on or off text on
        /// its thumb when ShowText is true.
        /// </summary>
        public bool ShowText { get; set; }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        /// <summary>
        /// These four properties are only stored. CardView uses them to round its corners, cast its
        /// shadow and pad its content.
        /// </summary>
        public float Radius { get; set; }
        public float CardElevation { get; set; }
        public bool UseCompatPadding { get; set; }
        public bool PreventCornerOverlap { get; set; } = true;
        /// <summary>
        /// Replaces the whole background with a flat color. CardView instead recolors its rounded
        /// card background.
        /// </summary>
        public void SetCardBackgroundColor(Color color) => SetBackgroundColor(color);
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasureChildren(widthMeasureSpec, heightMeasureSpec);
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => Android.Support.V4.View.PlainLayout.LayoutChildren(this);

        /// <summary>
        /// Title, Subtitle and NavigationIcon are only stored. Android's Toolbar adds a text view
        /// for a non-empty title or subtitle and an image button for the icon, so no such children
        /// appear here.
        /// </summary>
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Drawable NavigationIcon { get; set; }

        public event EventHandler<NavigationClickEventArgs> NavigationClick;

        // The tap on the navigation (up) button.
        public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));

        public class NavigationClickEventArgs : EventArgs
        {
            public NavigationClickEventArgs(View view) { View = view; }
            public View View { get; }
        }
    }
}
