/*
 * Fills a ListView with coursebook groups, one reusable row per group. Each row is a
 * GroupCoursebookViewHolder, a LinearLayout that inflates its own layout and is reused as
 * convertView. Reload writes the texts at once and loads the cover asynchronously, fetching the
 * cover file when no path is cached. The row remembers the model it was last given, so a late
 * cover load for an earlier model is dropped. Draw paints a shadow for the cover after the normal
 * drawing.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using static Mobile.Home.GroupBooksViewModel;
using System.Collections.Generic;
using Android.Core.Sources.Utils;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Wizard
{
    public class CoursebookGroupAdapter: BaseAdapter<GroupBookViewModel>
    {
        private List<GroupBookViewModel> viewModels;
        private readonly Context context;

        public CoursebookGroupAdapter(Context context, List<GroupBookViewModel> models)
        {
            // Keeps the caller's list reference, so changes to that list show after
            // NotifyDataSetChanged.
            viewModels = models;
            this.context = context;
        }

        public override GroupBookViewModel this[int position] => viewModels[position];

        public override int Count => viewModels.Count;

        public override long GetItemId(int position)
        {
            // Every row reports id 0, so ids cannot tell items apart.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled view is reused only when it is already a holder row; otherwise a new row
            // is inflated.
            var cell = convertView as GroupCoursebookViewHolder ?? new GroupCoursebookViewHolder(context);

            var group = viewModels[position];
            cell?.Reload(group);

            return cell;
        }

        public class GroupCoursebookViewHolder : LinearLayout
        {
            public ImageView CoverImageView;

            private TextView TitleTextView;
            private TextView DescriptionTextView;

            private TextView CountTextView;
            private ProgressBar ProgressView;

            private GroupBookViewModel viewModel;
            private Context context;
            private const int cornerRadius = 4;

            public GroupCoursebookViewHolder(Context context) : base(context)
            {
                Init(context);
                // Layouts skip their own drawing by default; this makes the Draw override and its
                // shadow run.
                SetWillNotDraw(false);
            }

            private void Init(Context context)
            {
                this.context = context;
                // Attaching to this view makes the row layout's children direct content of the
                // holder.
                LayoutInflater.From(context).Inflate(Resource.Layout.group_coursebook_row, this, true);
                CoverImageView = FindViewById<ImageView>(Resource.Id.coursebook_image_view);
                TitleTextView = FindViewById<TextView>(Resource.Id.title_text_view);
                DescriptionTextView = FindViewById<TextView>(Resource.Id.description_text_view);
                CountTextView = FindViewById<TextView>(Resource.Id.count_text_view);
                ProgressView = FindViewById<ProgressBar>(Resource.Id.progressBar);

                FontsUtil.applyCustomFont(TitleTextView, FontsUtil.BaufraDemibold);
                FontsUtil.applyCustomFont(DescriptionTextView, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(CountTextView, FontsUtil.BaufraRegular);

                //Need this to done loading actual cover
                CoverImageView.SetImageBitmap(null);

                FindViewById<ImageView>(Resource.Id.count_ic).SetColorFilter(Colors.BronzeDark.ToAndroidColor(), PorterDuff.Mode.SrcIn);
            }

            public override void Draw(Canvas canvas)
            {
                base.Draw(canvas);

                // Drawn after the base pass so the shadow is painted over the row.
                Shadow.Draw(CoverImageView, canvas);
            }

            /// <summary>
            /// async void: callers cannot await it; an earlier Reload whose cover load finishes
            /// after the row was refilled leaves the row untouched.
            /// </summary>
            public async void Reload(GroupBookViewModel viewModel)
            {
                this.viewModel = viewModel;
                TitleTextView.Text = viewModel.Title;
                DescriptionTextView.Text = viewModel.Description;
                CountTextView.Text = viewModel.BooksCountString;

                try
                {
                    var cover = viewModel.Cover;
                    // Without a cached path the file is fetched; after the await the row is left
                    // alone if it was rebound meanwhile.
                    if (string.IsNullOrEmpty(cover.Path))
                    {
                        cover = await viewModel.CoverImageFile();
                        if (this.viewModel != viewModel)
                            return;
                    }
                    
                    //Need this to done loading actual cover
                    CoverImageView.SetImageBitmap(null);
                    // The completion callback hides the progress bar once the bitmap is set.
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(CoverImageView, cover.Path, false, false, () =>
                    {
                        ProgressView.Visibility = ViewStates.Gone;
                    });
                }
                catch (System.Exception)
                {
                    // On failure the image is cleared only if the row still shows this model; the
                    // progress bar stays visible.
                    if (this.viewModel == viewModel)
                        CoverImageView.SetImageBitmap(null);
                }
            }
        }
    }
}
