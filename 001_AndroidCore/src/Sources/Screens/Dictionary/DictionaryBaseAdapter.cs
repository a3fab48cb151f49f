/*
 * Provides the shared base for dictionary word-list adapters: subclasses supply models, view
 * holders and data-set replacement, and this class performs the common bind. That bind fills the
 * word text, status icon and coursebook marker, then calls the subclass's typed OnBindViewHolder.
 * Filtering and cancelling searches go through a DictionarySearchHelper built around this adapter.
 * Because binding awaits the model fetch, a per-holder token discards binds that a recycled holder
 * has outgrown.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Core.Sources.Utils;
using SolvoVia.Common;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel.Home;
using Color = Android.Graphics.Color;

namespace Android.Core.Sources.Screens.Dictionary
{
	public abstract class DictionaryBaseAdapter : RecyclerView.Adapter, IDictionarySearchResultsHolder
    {
        /// <summary>
        /// Called with the clicked row's adapter position by DictBaseVH.
        /// </summary>
        protected readonly Action<int> mOnClickWord;
        private readonly Action<View> mOnShowTooltip;

        private readonly DictionarySearchHelper mSearchHelper;

        /// <summary>
        /// Latest bind token per view holder; entries are overwritten on rebind and never removed,
        /// so there is one per holder instance.
        /// </summary>
        private readonly Dictionary<RecyclerView.ViewHolder, int> mBindTokens = new Dictionary<RecyclerView.ViewHolder, int>();
        private int mNextBindToken;

        public abstract Mobile.Core.ViewModel.Dictionary.WordViewModel GetModel(int pos);
        public abstract void OnBindViewHolder(DictBaseVH holder, int position, Mobile.Core.ViewModel.Dictionary.WordViewModel model);
        public abstract override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
        public abstract void SetNewDataSet(Mobile.Core.ViewModel.ListViewModel<MobileBackend.DictionaryApi.UiPattern, Mobile.Core.ViewModel.Dictionary.WordViewModel> newDataSet, bool needAdapterToNotifyDataChanged = true);

        public Mobile.Core.ViewModel.Home.CardListViewModel.DictionaryListMode CurrentMode { get; set; }

        protected DictionaryBaseAdapter(Context c, Action<int> onClickWord, Action<View> onShowTooltip)
        {
            this.mOnClickWord = onClickWord;
            this.mOnShowTooltip = onShowTooltip;
            // The helper gets this adapter as its IDictionarySearchResultsHolder, so it can call
            // back into it.
            mSearchHelper = new DictionarySearchHelper(this);
        }


        public Mobile.Core.ViewModel.Dictionary.DictionaryViewModel DataSet { get; set; }


        /// <summary>
        /// These `new` wrappers hide the base methods; calls made through a RecyclerView.Adapter
        /// reference go to the base versions directly.
        /// </summary>
        public new void NotifyDataSetChanged()
        {
            base.NotifyDataSetChanged();
        }

        public new void NotifyItemChanged(int pos)
        {
            base.NotifyItemChanged(pos);
        }

        public void NotifyItemRangeInserted(int newWordsCount)
        {
            // The insert range starts at the current ItemCount, e.g. 20 items plus 5 new gives
            // start 20 and count 5. The full NotifyDataSetChanged that follows redraws everything
            // anyway.
            base.NotifyItemRangeInserted(ItemCount, newWordsCount);
            NotifyDataSetChanged();
        }


        public EventHandler OnSearchPortionLoadingComplete { get; set; }
        
        /// <summary>
        /// Binding is async void. The view holder may be recycled for another position before
        /// FetchAsync returns, so a bind that is no longer the holder's latest one is dropped.
        /// </summary>
        public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var model = GetModel(position);
            // Example: a holder bound for position 3 gets token 7. If it is recycled for position
            // 9 it gets token 8, and when position 3's fetch finishes, 7 ≠ 8, so that stale bind
            // returns.
            var token = ++mNextBindToken;
            mBindTokens[holder] = token;

            await model.FetchAsync();
            if (mBindTokens[holder] != token)
            {
                return;
            }
            var h = (DictBaseVH)holder;

            var colorGray = holder.ItemView.Resources.GetColor(Resource.Color.primary_dark_grey);
            var colorBronze = holder.ItemView.Resources.GetColor(Resource.Color.bronze_dark);

            // Machine-translated rows get plain gray text, an invisible status icon that keeps its
            // space, and no coursebook marker.
            if (model.IsGoogleTranslate)
            {
                FontsUtil.applyCustomFont(h.Word, FontsUtil.BaufraRegular);
                h.Word.Text = model.WordText;
                h.Word.SetTextColor(colorGray);
            }
            else
            {
                var titleString = new SpannableStringBuilder();
                // GetDimension returns pixels, so dividing by density gives a density-independent
                // size; e.g. 24 px at density 2 gives 12.
                var wordSize = h.Word.Context.Resources.GetDimension(Resource.Dimension.definition_practice_value_font) / h.Word.Context.Resources.DisplayMetrics.Density;
                var posSize = h.Word.Context.Resources.GetDimension(Resource.Dimension.definition_title_font) / h.Word.Context.Resources.DisplayMetrics.Density;

                titleString.Append(FontsUtil.getFontStyledString(model.WordText, FontsUtil.BaufraMedium, colorGray, (int)wordSize));
                titleString.Append(" ");
                titleString.Append(FontsUtil.getFontStyledString(model.POSText, FontsUtil.BaufraRegular, colorBronze, (int)posSize));

                h.Word.TextFormatted = titleString;
            }
            ReloadStatusIcon(h.Status, model);

            // The tooltip is anchored to the first row's status icon and fires every time position
            // 0 is bound.
            if (position == 0)
            {
                mOnShowTooltip?.Invoke(h.Status);
            }
            h.Status.Visibility = model.IsGoogleTranslate ? ViewStates.Invisible :  ViewStates.Visible;

            h.IsInCoursebook.Visibility = model.IsInCoursebook && !model.IsGoogleTranslate ? ViewStates.Visible : ViewStates.Gone;
            // The subclass bind runs last, so it can override anything set above.
            OnBindViewHolder(h, position, model);
        }

        public void CancelSearch(bool needClearList = true)
        {
            mSearchHelper.CancelSearch(needClearList);
        }

        public Task Filter(string query)
        {
            return mSearchHelper.Filter(query);
        }

        /// <summary>
        /// The icon is reset first so a recycled holder never keeps the previous row's icon;
        /// IsLearning takes priority over IsInReview.
        /// </summary>
        private void ReloadStatusIcon(ImageView imageView, WordViewModel viewModel)
        {
            imageView.SetImageResource(Resource.Drawable.non_practice);
            if (viewModel.IsLearning)
            {
                imageView.SetImageResource(Resource.Drawable.in_practice);
            }
            else if (viewModel.IsInReview)
            {
                imageView.SetImageResource(Resource.Drawable.review);
            }
        }

        public class DictBaseVH : RecyclerView.ViewHolder
        {
            public readonly ImageView Status;
            public readonly TextView Word;
            public readonly ImageView IsInCoursebook;

            public DictBaseVH(View itemView, Action<int> onClickWord) : base(itemView)
            {
                Word = itemView.FindViewById<TextView>(Resource.Id.word);
                Status = itemView.FindViewById<ImageView>(Resource.Id.status);
                IsInCoursebook = itemView.FindViewById<ImageView>(Resource.Id.word_coursebook);

                FontsUtil.SetPracticeHeaderFontSize(Word);

                // AdapterPosition is read at click time, so it reflects the row's current
                // position; RecyclerView reports -1 while the position is unknown.
                itemView.Click += (sender, args) => { onClickWord.Invoke(AdapterPosition); };

                itemView.Clickable = true;
                TapWordController.MarkAsTapIgnored(Word);
            }
        }
    }
}
