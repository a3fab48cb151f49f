/*
 * Feeds a RecyclerView with one row per BookViewModel, showing each book's title and loading its
 * cover images asynchronously. The constructor keeps the caller's list and, depending on a
 * preference, appends a personal dictionary entry to it; ItemCount, binding and GetViewModel all
 * read that same list. Row taps go from the view holder's click handler through OnClick to the
 * ItemClick event, which carries the adapter position.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;
using Android.Support.V7.Widget;
using Mobile.Core.ViewModel.Home;

namespace Android.Core.Sources.Screens.Home
{
    public class BookArrayAdapter : RecyclerView.Adapter
    {
        private readonly List<BookViewModel> mViewModels;

        public BookArrayAdapter(List<BookViewModel> items)
        {
            // The list is kept by reference, so the append below also changes the caller's list,
            // and later changes the caller makes show up in ItemCount.
            mViewModels = items;
            if (Mobile.Tools.Preferences.ShowPersonalDictionaryOnTheFirstPage())
                mViewModels.Add(new Mobile.Home.PersonalDictionaryViewModel());
        }

        public int GetItemsTotal()
        {
            return mViewModels.Count;
        }

        public event EventHandler<int> ItemClick;

        private void OnClick(int position)
        {
            ItemClick?.Invoke(this, position);
        }

        /// <summary>
        /// A null list, or a position at or past Count, leaves the model null, and the row is then
        /// left as it was.
        /// </summary>
        private async void OnBindViewHolderImpl(RecyclerView.ViewHolder viewHolder, int position)
        {
            BookViewModel model = null;
            if (mViewModels != null && mViewModels.Count > position)
            {
                model = mViewModels[position];
            }

            BookViewHolder h = viewHolder as BookViewHolder;
            if (model != null && h != null)
            {
                h.BookTitle.Text = model.Name;
                // BoundModel records which model this holder shows, so the awaited cover load
                // below can tell whether the holder was reused in the meantime.
                h.BoundModel = model;
                try
                {
                    // Async void: if the holder is rebound while this is awaiting, the result is
                    // dropped. Any failure leaves the previous images in place.
                    var file = await model.CoverImageFile();
                    if (h.BoundModel != model)
                    {
                        return;
                    }
                    // Both lookups use the same file path and the same arguments, so both image
                    // views get the same drawable id.
                    int drawableCoverImageId = Utils.Utils.BookCoverImagePathToDrawableId(h.BookCoverImage.Context, file.Path, false, false);
                    ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(h.BookCoverImage, drawableCoverImageId, false);

                    var drawableCoverId = Utils.Utils.BookCoverImagePathToDrawableId(h.BookCoverImage.Context, file.Path, false, false);
                    ImageUtils.SetAdjustedBitmapFromResourcesOrFromCache(h.BookCover, drawableCoverId, false);

                }
                catch (Exception)
                {
                }
            }
        }

        private RecyclerView.ViewHolder OnCreateViewHolderImpl(ViewGroup parent, int i)
        {
            View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.booklist_row, parent, false);
            view.Clickable = true;
            return new BookViewHolder(view, OnClick);
        }

        public BookViewModel GetViewModel(int position)
        {
            return mViewModels[position];
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            OnBindViewHolderImpl(holder, position);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return OnCreateViewHolderImpl(parent, viewType);
        }

        /// <summary>
        /// The count includes the personal dictionary entry when the constructor appended it.
        /// </summary>
        public override int ItemCount => GetItemsTotal();

        private class BookViewHolder : RecyclerView.ViewHolder
        {
            public readonly ImageView BookCoverImage;
            public readonly ImageView BookCover;
            public readonly TextView BookTitle;
            public BookViewModel BoundModel;


            public BookViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                BookTitle = itemView.FindViewById<TextView>(Resource.Id.bookTitle);
                BookCoverImage = itemView.FindViewById<ImageView>(Resource.Id.bookCoverImage);
                BookCover = itemView.FindViewById<ImageView>(Resource.Id.bookCover);

                BookTitle.applyCustomFont(FontsUtil.BaufraDemibold);

                // AdapterPosition is read when the tap happens, not when the holder is created, so
                // the reported position follows the holder as it is rebound.
                itemView.Click += (sender, e) => listener(AdapterPosition);
            }
        }
    }
}
