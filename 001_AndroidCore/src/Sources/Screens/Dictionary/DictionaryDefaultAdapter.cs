/*
 * Binds dictionary word rows for a `RecyclerView`, reading each row from a flat index in the
 * current `DictionaryViewModel`. Binding sets the flag icon and its background, and hides the
 * whole row when it has no word text. Replacing the data set optionally notifies the adapter.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Mobile.Core.Model;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Core.ViewModel;
using Mobile.Core.Tools;
using Mobile.Interface;
using static SolvoVia.Dictionaries;
using Android.Core.Sources.Utils;
using MobileBackend.DictionaryApi;

namespace Android.Core.Sources.Screens.Dictionary
{
    class DictionaryDefaultAdapter : DictionaryBaseAdapter
    {
        public DictionaryDefaultAdapter(Context c, Action<int> onClickWord, Action<View> onShowTooltip)
            : base(c, onClickWord, onShowTooltip)
        {
        }

        public override WordViewModel GetModel(int pos)
        {
            return DataSet.GetViewModel(IndexPath.CreateFlat(pos));
        }

        public override void OnBindViewHolder(DictBaseVH holder, int position, WordViewModel model)
        {
            // Google Translate rows get a transparent background and the global search icon. Other
            // rows get a bronze background behind a flag loaded from `FlagImageFile.Path`.
            Color flagColor = model.IsGoogleTranslate ? Color.Transparent : (holder as ViewHolder).Flag.Context.Resources.GetColor(Resource.Color.bronze_middle);
            (holder as ViewHolder).Flag.SetBackgroundColor(flagColor);
            Drawable flagImage = model.IsGoogleTranslate ? holder.ItemView.Context.Resources.GetDrawable(Resource.Drawable.global_search) : ImageUtils.GetFlagDrawableByFilePathName(model.FlagImageFile.Path, holder.ItemView.Context);
            (holder as ViewHolder).Flag.SetImageDrawable(flagImage);
            (holder as ViewHolder).Flag.Visibility = model.HideFlag ? ViewStates.Gone : ViewStates.Visible;
            // A null or empty `WordText` collapses the row to `Gone`, so it takes no space even
            // though it still counts in `ItemCount`.
            holder.ItemView.Visibility = string.IsNullOrEmpty(model.WordText) ? ViewStates.Gone : ViewStates.Visible;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View p = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.dictionary_row, null);
            return new ViewHolder(p, mOnClickWord);
        }

        /// <summary>
        /// Counts only section 0 of the data set, and returns 0 before any data set is assigned.
        /// </summary>
        public override int ItemCount => DataSet?.GetRowsCount(0) ?? 0;

        public override void SetNewDataSet(ListViewModel<UiPattern, WordViewModel> newDataSet, bool needAdapterToNotifyDataChanged = true)
        {
            // The incoming set must be a `DictionaryViewModel`. The cast throws
            // `InvalidCastException` for any other subtype.
            DataSet = (DictionaryViewModel)newDataSet;
            // Callers pass false when they refresh the adapter themselves, for example with
            // finer-grained notifications.
            if (needAdapterToNotifyDataChanged)
            {
                NotifyDataSetChanged();
            }
        }

        protected class ViewHolder : DictBaseVH
        {
            public readonly ImageView Flag;

            public ViewHolder(View itemView, Action<int> onClickWord) : base(itemView, onClickWord)
            {
                Flag = itemView.FindViewById<ImageView>(Resource.Id.flag);
            }
        }
    }
}
