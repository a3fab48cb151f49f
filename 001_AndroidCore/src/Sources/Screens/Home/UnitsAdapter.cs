/*
 * Drives a RecyclerView of coursebook unit rows, with an optional header view. GetItemViewType
 * always treats position 0 as the header, and GetRealPosition subtracts one to turn adapter
 * positions into flat IndexPath indexes into the UnitsViewModel. View holders send row taps to
 * OnClick, which either raises ItemClick for enabled units or invokes BuyCoursebook. The
 * activation switch calls ActivateModel or DeactivateModel, which await the dataset, refresh the
 * row and send an ACTIVATION_CHANGED_TAG broadcast. The adapter and its holders share the mBinding
 * flag, so that setting the switch in code during binding does not start an activation.
 */
using Android.App;
using Android.Content;
using Android.Core.Sources.Onboarding;
using Android.Core.Sources.Screens.Dictionary;
using Android.Core.Sources.Utils;
using Android.Core.Sources.Widgets;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Home;
using Mobile.Onboarding;
using Mobile.Tools;
using System;
using System.Collections.Generic;
using Mobile.Core.ViewModel;
using MobileBackend.UserData;

namespace Android.Core.Sources.Screens.Home
{
    public class UnitsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The value is in dp; UpdateRow converts it to pixels and adds it to the measured text
        /// heights.
        /// </summary>
        private const int TextMarginTopBottom = 20;

        private readonly Activity context;
        private readonly UnitsOverviewFrg mOuterFrg;
        /// <summary>
        /// Holds dataset indexes. ActivateModel and DeactivateModel remove an index once their
        /// await finishes, and RemovePendingItems clears the whole set.
        /// </summary>
        private readonly HashSet<int> pendingPositionsSet;
        protected UnitsViewModel mDataSet;
        private View mHeader;
        /// <summary>
        /// This is true only while BindViewHolderImpl assigns BtnActivate.Checked.
        /// </summary>
        private bool mBinding;

        public Action BuyCoursebook { private get; set; }

        public Action StartPreparedUnitSession { get; set; }

        public override int ItemCount
        {
            // The count is the rows in section 0 of the dataset, plus one when a header is set.
            // For example, 5 units with a header give 6.
            get { return (mDataSet == null ? 0 : mDataSet.GetRowsCount(0)) + (mHeader == null ? 0 : 1); }
        }

        /// <summary>
        /// Skips the header slot: adapter position 3 maps to dataset index 2, and position 0 maps
        /// to -1. The method is virtual, so subclasses can change the mapping.
        /// </summary>
        public virtual int GetRealPosition(int pos)
        {
            return pos - 1;
        }

        public Unit PendingUnit { get; set; }

        /// <summary>
        /// Builds the concrete UnitViewHolder from the coursebook row layout. With a null adapter
        /// the holder gets no row tap handlers and no switch handler.
        /// </summary>
        public static UnitViewHolderBase CreateViewHolder(ViewGroup parent, UnitsAdapter adapter)
        {
            return new UnitViewHolder(LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.coursebook_units_row, parent, false), adapter);
        }

        public UnitsAdapter(UnitsOverviewFrg frg, UnitsViewModel dataset)
        {
            mOuterFrg = frg;
            context = mOuterFrg.Activity;
            mDataSet = dataset;
            pendingPositionsSet = new HashSet<int>();
        }

        /// <summary>
        /// Gives the dataset index for a holder, so the header row yields -1.
        /// </summary>
        public int GetItemPositionFromViewHandler(RecyclerView.ViewHolder holder)
        {
            return GetRealPosition(holder.AdapterPosition);
        }

        public event EventHandler<int> ItemClick;

        public void SetHeader(View header)
        {
            mHeader = header;
        }

        public void RemovePendingItems()
        {
            pendingPositionsSet.Clear();
        }

        public override int GetItemViewType(int position)
        {
            return position == 0 ? RecyclerViewUtils.ViewTypes.HEADER : RecyclerViewUtils.ViewTypes.NORMAL;
        }

        /// <summary>
        /// The second argument is the adapter position, despite its name. It is checked for the
        /// header and then shifted before binding.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder parent, int viewType)
        {
            if (GetItemViewType(viewType) != RecyclerViewUtils.ViewTypes.HEADER)
            {
                BindViewHolderImpl(parent, GetRealPosition(viewType));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // A HeaderViewHolder is made only when a header view has been set. Otherwise position
            // 0 gets an ordinary row holder.
            if (viewType == RecyclerViewUtils.ViewTypes.HEADER && mHeader != null)
            {
                return new HeaderViewHolder(mHeader);
            }
            else
            {
                return CreateViewHolder(parent);
            }
        }

        /// <summary>
        /// The position here is a dataset index, because callers pass it through GetRealPosition. A
        /// disabled unit invokes BuyCoursebook instead of raising ItemClick.
        /// </summary>
        private void OnClick(int position)
        {
            if (GetViewModel(position).IsEnabled)
            {
                ItemClick?.Invoke(this, position);
            }
            else
            {
                BuyCoursebook?.Invoke();
            }
        }

        /// <summary>
        /// Replaces the whole dataset and redraws every row, without per-item change notices.
        /// </summary>
        public void SetNewDataSet(UnitsViewModel newDataSet)
        {
            mDataSet = newDataSet;
            NotifyDataSetChanged();
        }

        public void ToogleModel(int position)
        {
            // Expects a dataset index here; NotifyItemChanged receives it shifted past the
            // header.
            mDataSet.Toggle(IndexPath.CreateFlat(position));
            NotifyItemChanged(position + 1);
        }

        protected virtual UnitViewHolderBase CreateViewHolder(ViewGroup parent)
        {
            return CreateViewHolder(parent, this);
        }

        /// <summary>
        /// The position is a dataset index. Binding is skipped when there is no dataset or the
        /// position is not below ItemCount.
        /// </summary>
        protected void BindViewHolderImpl(RecyclerView.ViewHolder holder, int position)
        {
            UnitViewModel model = null;
            if (mDataSet != null && ItemCount > position)
            {
                model = GetViewModel(position);
            }

            UnitViewHolderBase viewHolder = holder as UnitViewHolderBase;
            if (model != null && viewHolder != null)
            {
                viewHolder.UpdateRow(model, position);
                // The lock shows for disabled units and the switch for enabled ones, so only one
                // of the two is visible at a time.
                viewHolder.UnitLock.Visibility = model.IsEnabled ? ViewStates.Gone : ViewStates.Visible;
                // Setting Checked fires CheckedChange; ButtonClick ignores it while mBinding is set.
                mBinding = true;
                viewHolder.BtnActivate.Checked = model.IsActive;
                mBinding = false;
                viewHolder.BtnActivate.Visibility = model.IsEnabled ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// The width is the screen width minus the rounded left text margin. For example, a 1080 px
        /// screen and a 48.4 px margin give 1032.
        /// </summary>
        private int GetAvailableWidth(TextView textView)
        {
            var screenWidth = Utils.Utils.GetScreenWidth(context);
            float textMarginLeft = textView.Context.Resources.GetDimension(Resource.Dimension.unit_row_text_margin_left);
            return screenWidth - (int) Math.Round(textMarginLeft);
        }

        /// <summary>
        /// AtMost lets the text wrap within the width, and Unspecified lets it report its full
        /// wrapped height. The call also leaves the view's measured size changed.
        /// </summary>
        private static int GetTextViewHeight(TextView textView, int width){
            int widthMeasure = View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost);
            int heightMeasure = View.MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            textView.Measure(widthMeasure, heightMeasure);
            return textView.MeasuredHeight;
        }

        private UnitViewModel GetViewModel(int position)
        {
            return mDataSet.GetViewModel(IndexPath.CreateFlat(position));
        }

        /// <summary>
        /// Takes an adapter position. It is shifted for the dataset and the pending set, but passed
        /// unshifted to NotifyItemChanged. Any exception from NotifyItemChanged is swallowed, and
        /// the broadcast is still sent.
        /// </summary>
        private async void ActivateModel(int position)
        {
            IndexPath pos = IndexPath.CreateFlat(GetRealPosition(position));
            await mDataSet.ActivateAsync(pos);
            pendingPositionsSet.Remove(GetRealPosition(position));
            try
            {
                NotifyItemChanged(position);
            }
            catch (Exception)
            {
            }
            // Lets any receiver registered for ACTIVATION_CHANGED_TAG react once the dataset
            // change has finished.
            context.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));

        }

        /// <summary>
        /// Works the same way as ActivateModel, but deactivates the unit through DeactivateAsync.
        /// </summary>
        private async void DeactivateModel(int position)
        {
            await mDataSet.DeactivateAsync(IndexPath.CreateFlat(GetRealPosition(position)));
            pendingPositionsSet.Remove(GetRealPosition(position));
            try
            {
                NotifyItemChanged(position);
            }
            catch (Exception)
            {
            }
            context.SendBroadcast(new Intent(HomeFrgBase.ACTIVATION_CHANGED_TAG));

        }

        public class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public HeaderViewHolder(View itemView) : base(itemView)
            {
                // The header is stretched to the parent's width and wraps its content height.
                // Clickable makes the header take taps on itself.
                var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                itemView.LayoutParameters = layoutParams;
                itemView.Clickable = true;
            }
        }

        public abstract class UnitViewHolderBase : RecyclerView.ViewHolder
        {
            protected readonly UnitsAdapter mAdapter;
            public readonly ImageView UnitIcon;
            public readonly TextView UnitItemCount;
            public readonly ImageView UnitLock;
            public readonly ViewGroup UnitRect;
            public readonly LinearLayout UnitTextRect;
            public readonly TextView UnitTitle;
            public readonly SwitchCompat BtnActivate;
            public readonly ShadowButton PracticeButton;

            protected abstract ViewStates ProgressVisibility { get; set; }
            public abstract void UpdateProgress(UnitViewModel model);

            /// <summary>
            /// The adapter may be null, as the log message in SetActivateButtonClickListeners
            /// shows. Such holders still load their views and styling, but the adapter-dependent
            /// handlers are skipped.
            /// </summary>
            protected UnitViewHolderBase(View itemView, UnitsAdapter adapter) : base(itemView)
            {
                mAdapter = adapter;
                UnitTitle = itemView.FindViewById<TextView>(Resource.Id.unitTitle);
                UnitIcon = itemView.FindViewById<ImageView>(Resource.Id.unitIcon);
                UnitItemCount = itemView.FindViewById<TextView>(Resource.Id.unitCount);
                UnitRect = itemView.FindViewById<ViewGroup>(Resource.Id.unitRect);
                UnitTextRect = itemView.FindViewById<LinearLayout>(Resource.Id.unitTextRect);
                UnitLock = itemView.FindViewById<ImageView>(Resource.Id.unit_lock);
                BtnActivate = itemView.FindViewById<SwitchCompat>(Resource.Id.activate_word);
                PracticeButton = itemView.FindViewById<ShadowButton>(Resource.Id.practice_button);

                PracticeButton.AddBrandingGradient(-1);
                PracticeButton.Text = Localized.Practice.Units.Learn;

                UnitTitle.applyCustomFont(FontsUtil.BaufraMedium);
                UnitItemCount.applyCustomFont(FontsUtil.BaufraMedium);

                UnitLock.Click += delegate (object sender, EventArgs args)
                {
                    // This handler is attached even when adapter is null, in which case the tap
                    // does nothing.
                    mAdapter?.BuyCoursebook?.Invoke();
                };

                // Both the whole row and its text area report the dataset index for the current
                // AdapterPosition, read when the tap happens.
                if (adapter != null)
                {
                    itemView.Click += (sender, e) =>
                    {
                        mAdapter.OnClick(mAdapter.GetRealPosition(AdapterPosition));
                    };
                    UnitTextRect.Click += (sender, e) =>
                    {
                        mAdapter.OnClick(mAdapter.GetRealPosition(AdapterPosition));
                    };
                }

                TapWordController.MarkAsTapIgnored(UnitItemCount);
                TapWordController.MarkAsTapIgnored(UnitTitle);

                SetActivateButtonClickListeners();
            }

            /// <summary>
            /// Looks up the model at the holder's current position on every read, so it follows
            /// rebinding. On the header position it asks for index -1.
            /// </summary>
            protected UnitViewModel CurrentModel
            {
                get
                {
                    var adapterPosition = mAdapter.GetRealPosition(AdapterPosition);
                    return mAdapter.GetViewModel(adapterPosition);
                }
            }


            /// <summary>
            /// AdapterPosition is passed unshifted, because ActivateModel and DeactivateModel apply
            /// GetRealPosition themselves.
            /// </summary>
            protected void ButtonClick(bool isChecked)
            {
                if (mAdapter.mBinding)
                {
                    return;
                }
                if (!isChecked)
                {
                    mAdapter.DeactivateModel(AdapterPosition);
                }
                else
                {
                    mAdapter.ActivateModel(AdapterPosition);
                }
            }

            /// <summary>
            /// Async void: the title is set at once, but the description and everything after it in
            /// this method are applied only after GetDescription completes.
            /// </summary>
            public async void UpdateModelDependentInRow(UnitViewModel model, bool isHeader = false)
            {
                UnitTitle.Text = model.Title;
                UnitItemCount.Text = await model.GetDescription();
                var textColorId = Resource.Color.white;
                var backgroundColorId = Resource.Color.white_gray;
                // The tutorial popup is considered only for adapter position 0, when the unit is
                // active and this is not a header card.
                if(AdapterPosition == 0 && model.IsActive && !isHeader)
                {
                    OnboardingManager.NeedToShowTutorialPopup(new AndroidOnboardingItem(BaseOnboardingItem.Coursebook.UnitItemImage, UnitIcon));
                }
                // Header cards always show the progress bar. Inactive rows hide it.
                if (model.IsActive || isHeader)
                {
                    // A Repeat practice status picks the review icon, and any other status picks
                    // the practice icon.
                    UnitIcon.SetImageResource(model.PracticeStatus == Unit.PracticeStatus.Repeat ? Resource.Drawable.unitreview : Resource.Drawable.unitpractice);
                    UnitRect.SetBackgroundResource(textColorId);

                    ProgressVisibility = ViewStates.Visible;
                    UpdateProgress(model);
                }
                else if (model.IsSelected)
                {
                    UnitIcon.SetImageResource(Resource.Drawable.check);
                    UnitRect.SetBackgroundResource(textColorId);
                    ProgressVisibility = ViewStates.Gone;
                }
                else
                {
                    UnitIcon.SetImageResource(Resource.Drawable.unit);
                    UnitRect.SetBackgroundResource(backgroundColorId);
                    ProgressVisibility = ViewStates.Gone;
                }
                // The switch is hidden for header cards and for disabled units.
                BtnActivate.Visibility = isHeader || !model.IsEnabled ? ViewStates.Gone : ViewStates.Visible;
            }

            /// <summary>
            /// The minimum height is the title height plus the description height plus the dp
            /// margin in pixels. For example, 60 px and 40 px of text plus 20 dp at density 2 (40
            /// px) give 140 px.
            /// </summary>
            public void UpdateRow(UnitViewModel model, int position)
            {
                var textMarginTopBottom = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, TextMarginTopBottom,
                    ItemView.Context.Resources.DisplayMetrics);

                var textViewWidth = mAdapter.GetAvailableWidth(UnitTitle);
                var titleHeight = GetTextViewHeight(UnitTitle, textViewWidth);
                var height = GetTextViewHeight(UnitItemCount, textViewWidth) + titleHeight + textMarginTopBottom;

                ItemView.SetMinimumHeight(height);

                UpdateModelDependentInRow(model);
            }

            /// <summary>
            /// Header variant of the update: the progress bar stays visible and the activation
            /// switch stays hidden.
            /// </summary>
            public virtual void UpdateCardListHeader(UnitViewModel model, Action actionClick)
            {
                UpdateModelDependentInRow(model, true);
            }

            /// <summary>
            /// CheckedChange fires for taps by the user and for assignments in code. ButtonClick
            /// uses mBinding to drop the assignments made during binding.
            /// </summary>
            private void SetActivateButtonClickListeners()
            {
                if (mAdapter == null)
                {
                    Log.Debug("UnitViewHolder", "Initializing UnitView from the Dictionary");
                    return;
                }
                BtnActivate.CheckedChange += (sender, e) => ButtonClick(e.IsChecked);
            }
        }

        protected class UnitViewHolder : UnitViewHolderBase
        {
            /// <summary>
            /// Backs ProgressVisibility, and receives the learn and review values in
            /// UpdateProgress.
            /// </summary>
            public readonly TitledSectionsProgressBar SectionedProgress;


            public UnitViewHolder(View itemView, UnitsAdapter adapter) : base(itemView, adapter)
            {
                SectionedProgress = itemView.FindViewById<TitledSectionsProgressBar>(Resource.Id.unitProgress);
            }

            public override void UpdateCardListHeader(UnitViewModel model, Action actionClick)
            {
                // Header cards show the section titles on the progress bar before the shared
                // header update runs.
                SectionedProgress.SetTitlesVisibility(true);
                base.UpdateCardListHeader(model, actionClick);
            }

            protected override ViewStates ProgressVisibility
            {
                get { return SectionedProgress.Visibility; }
                set { SectionedProgress.Visibility = value; }
            }

            /// <summary>
            /// Learn progress and then review progress are awaited one after the other, and both
            /// are applied together in a single SetProgress call.
            /// </summary>
            public async override void UpdateProgress(UnitViewModel model)
            {
                double learnProgress = await model.Model.GetLearnProgress();
                double reviewProgress = await model.Model.GetReviewProgress();

                SectionedProgress.SetProgress(learnProgress, reviewProgress);
            }
        }
    }
}
