/*
 * A ListView adapter for BookViewModel rows, each drawn by a nested LinearLayout view holder, in
 * one of two modes. MyCoursebooks shows the title and a trash button. CoursebookDetails shows an
 * on/off switch instead. The adapter passes its mode, GroupBookViewModel and bookStateChanged
 * callback to each holder it creates; recycled holders are reloaded with another book. The switch
 * only flips the book's IsRecentlyAdded or IsRecentlyRemoved flags, while the trash button awaits
 * DeActivate. Both then invoke the callback so the owner can refresh.
 */
using System;
using Android.Widget;
using Mobile.Core.ViewModel.Home;
using System.Collections.Generic;
using Android.Content;
using Mobile.Tools;
using Mobile.Core.Tools;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Core.Sources.Utils;
using Android.Views;
using SolvoVia.UserData;
using static Mobile.Home.GroupBooksViewModel;

namespace Android.Core.Sources.Screens.Wizard
{
    public class MyCoursebooksAdapter : BaseAdapter<BookViewModel>
    {
        /// <summary>
        /// Read only when a new holder is created, so it should be set before the first GetView;
        /// holders made earlier keep the earlier value.
        /// </summary>
        public GroupBookViewModel GroupBookViewModel { get; set; }

        /// <summary>
        /// Held by reference and replaced as a whole by UpdateList.
        /// </summary>
        List<BookViewModel> viewModels;
        readonly Context context;
        readonly Action bookStateChanged;
        readonly Mode mode;

        public MyCoursebooksAdapter(Context context, List<BookViewModel> models, Action bookStateChanged, Mode mode)
        {
            viewModels = models;
            this.context = context;
            this.bookStateChanged = bookStateChanged;
            this.mode = mode;
        }

        public override BookViewModel this[int position]
        {
            get
            {
                return viewModels[position];
            }
        }

        public override int Count
        {
            get
            {
                return viewModels.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // Every row reports id 0.
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused only if it is a holder; mode, callback and group are fixed
            // when the holder is constructed.
            MyCoursebookViewHolder view = convertView as MyCoursebookViewHolder ?? new MyCoursebookViewHolder(context, bookStateChanged, this, mode, GroupBookViewModel);

            var viewModel = viewModels[position];
            // Reload is not awaited, so the row is returned before its cover loads; Reload itself
            // drops stale results.
            view?.Reload(viewModel);

            return view;
        }

        public void UpdateList(List<BookViewModel> viewModels)
        {
            this.viewModels = viewModels;
            NotifyDataSetChanged();
        }

        public class MyCoursebookViewHolder : LinearLayout
        {
            BookViewModel viewModel;
            readonly Action bookStateChanged;
            readonly Mode mode;
            readonly Context context;
            readonly MyCoursebooksAdapter adapter;
            readonly GroupBookViewModel groupBooksViewModel;

            ImageView CoverImageView;
            TextView TitleTextView;
            TextView LevelTextView;
            LinearLayout LevelView;
            TextView UnitTextView;
            TextView EditionTextView;
            LinearLayout EditionView;
            Android.Support.V7.Widget.SwitchCompat ToggleButton;
            ProgressBar ProgressView;
            TextView PurchasedTextView;
            ImageView PurchasedImageView;
            ImageView TrashButton;
            const int cornerRadius = 4;


            public MyCoursebookViewHolder(Context context, Action bookStateChanged, MyCoursebooksAdapter adapter, Mode mode, GroupBookViewModel groupBooksViewModel) : base(context, null)
            {
                this.mode = mode;
                this.bookStateChanged = bookStateChanged;
                this.context = context;
                this.adapter = adapter;
                this.groupBooksViewModel = groupBooksViewModel;
                Init();
                // A LinearLayout skips Draw by default; this makes it run so the cover shadow is
                // painted.
                SetWillNotDraw(false);
            }

            public override void Draw(Android.Graphics.Canvas canvas)
            {
                base.Draw(canvas);
                // The shadow is painted after the children, on top of the drawn row.
                Shadow.Draw(CoverImageView, canvas);
            }

            public async System.Threading.Tasks.Task Reload(BookViewModel viewModel)
            {
                this.viewModel = viewModel;
                // Clears the previous book's cover so a recycled row shows no stale image while
                // the new one loads.
                CoverImageView.SetImageBitmap(null);
                TitleTextView.Text = viewModel.ShortName;
                // The title is hidden in CoursebookDetails mode (see Init), so an empty level
                // falls back to ShortName there.
                LevelTextView.Text = string.IsNullOrEmpty(viewModel.LevelDescription) && mode == Mode.CoursebookDetails ? viewModel.ShortName : viewModel.LevelDescription;
                LevelView.Visibility = string.IsNullOrEmpty(LevelTextView.Text) ? ViewStates.Gone : ViewStates.Visible;
                UnitTextView.Text = viewModel.UnitsAndWordsDescr;
                EditionTextView.Text = "Edition";
                EditionView.Visibility = ViewStates.Gone;
                // The trash button appears only when more than one row exists, so the last
                // remaining book cannot be removed from this list.
                TrashButton.Visibility = mode == Mode.MyCoursebooks && adapter.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
                // Removing before adding keeps exactly one handler on a reused holder.
                TrashButton.Click -= TrashButtonClick;
                TrashButton.Click += TrashButtonClick;
                // The handler is detached while Checked is set from data, so this change opens no
                // dialog. In details mode, an active book marked removed shows off, and an
                // inactive book marked added shows on.
                ToggleButton.CheckedChange -= ToggleClicked;
                ToggleButton.Checked = mode == Mode.CoursebookDetails ? (viewModel.Model.isActive  && !viewModel.IsRecentlyRemoved) || viewModel.IsRecentlyAdded : viewModel.Model.isActive;
                ToggleButton.CheckedChange += ToggleClicked;
                var isPurchased = viewModel.IsPurchased;
                PurchasedImageView.SetImageResource(isPurchased ? Resource.Drawable.check : Resource.Drawable.lock_screen);
                // Dst leaves the lock icon's own colors untouched; SrcIn tints the check green.
                PurchasedImageView.SetColorFilter(Mobile.Tools.Color.DorlezoGeenColor().ToAndroidColor(), isPurchased ? PorterDuff.Mode.SrcIn : PorterDuff.Mode.Dst);
                PurchasedTextView.SetTextColor(isPurchased ? Mobile.Tools.Color.DorlezoGeenColor().ToAndroidColor() : Colors.Gray.ToAndroidColor());
                PurchasedTextView.Text = viewModel.PurchasedOrDemo;
                try
                {
                    var file = viewModel.Cover;
                    // An empty cached path means the cover file must be fetched first.
                    if (string.IsNullOrEmpty(file.Path))
                    {
                        file = await viewModel.CoverImageFile();
                        // While awaiting, this holder may have been rebound to another book;
                        // returning leaves that newer book's content in place.
                        if (this.viewModel != viewModel)
                        {
                            return;
                        }
                    }
                    ImageUtils.SetAdjustedBitmapFromFileOrFromCache(CoverImageView, file.Path, false, false, () =>
                    {
                        ProgressView.Visibility = ViewStates.Gone;
                    });
                }
                catch(Exception)
                {
                    // On failure, the cover is cleared only if the row still shows the same book.
                    if (this.viewModel == viewModel)
                        CoverImageView.SetImageBitmap(null);
                }
            }

            void Init()
            {
                // attachToRoot is true, so the row layout's views become children of this holder
                // and FindViewById below finds them.
                LayoutInflater.From(context).Inflate(Resource.Layout.my_coursebook_row, this, true);

                CoverImageView = FindViewById<ImageView>(Resource.Id.coursebook_image_view);
                TitleTextView = FindViewById<TextView>(Resource.Id.title_text_view);
                LevelTextView = FindViewById<TextView>(Resource.Id.level_text_view);
                LevelView = FindViewById<LinearLayout>(Resource.Id.level_view);
                UnitTextView = FindViewById<TextView>(Resource.Id.unit_text_view);
                EditionTextView = FindViewById<TextView>(Resource.Id.edition_text_view);
                PurchasedTextView = FindViewById<TextView>(Resource.Id.purchased_text_view);
                PurchasedImageView = FindViewById<ImageView>(Resource.Id.purchased_ic);
                EditionView = FindViewById<LinearLayout>(Resource.Id.edition_view);
                ToggleButton = FindViewById<Android.Support.V7.Widget.SwitchCompat>(Resource.Id.toggle_button);
                ProgressView = FindViewById<ProgressBar>(Resource.Id.progressBar);
                TrashButton = FindViewById<ImageView>(Resource.Id.trash_button);
                FontsUtil.applyCustomFont(TitleTextView, FontsUtil.BaufraDemibold);
                FontsUtil.applyCustomFont(LevelTextView, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(UnitTextView, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(EditionTextView, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont(PurchasedTextView, FontsUtil.BaufraMedium);

                CoverImageView.SetImageBitmap(null);
                // These visibilities depend only on the mode and are set once per holder.
                ToggleButton.Visibility = mode == Mode.MyCoursebooks ? ViewStates.Gone : ViewStates.Visible;
                TrashButton.Visibility = mode == Mode.MyCoursebooks ? ViewStates.Visible : ViewStates.Gone;
                TitleTextView.Visibility = mode == Mode.MyCoursebooks ? ViewStates.Visible : ViewStates.Gone;
                if(mode == Mode.CoursebookDetails)
                {
                    // In details mode the level text stands in for the title, so it is restyled
                    // demibold at size 12 with the black_lighter color.
                    FontsUtil.applyCustomFont(LevelTextView, FontsUtil.BaufraDemibold, Resources.GetColor(Resource.Color.black_lighter), 12);
                }
            }

            /// <summary>
            /// Asks for confirmation. Yes is placed on the negative button and awaits DeActivate
            /// before notifying the owner and logging.
            /// </summary>
            void TrashButtonClick(object sender, EventArgs e)
            {
                var dlg = new Widgets.CustomFontDialog(context);
                dlg.SetTitle(Localized.Wizard.DeactivateTitle);
                dlg.SetDialogMessage(Localized.Wizard.DeactivateMessage);
                dlg.SetNegativeButton(CommonResources.ButtonText.Yes, async (a, b) =>
                {
                    await viewModel.DeActivate();
                    bookStateChanged?.Invoke();
                    FirebaseEventLogger.LogEvent(FirebaseEventsLoggingHelper.FirebaseEvent.WordListsRemoved);
                });
                dlg.SetPositiveButton(CommonResources.ButtonText.No, (a, b) => { });
                dlg.Show();
            }

            /// <summary>
            /// Runs after the user changes the switch. Every path updates the flags and notifies
            /// the owner, or puts the switch back, or waits for a dialog choice that does one of
            /// these.
            /// </summary>
            void ToggleClicked(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs eventArgs)
            {
                var dlg = new Widgets.CustomFontDialog(context);
                dlg.SetDialogTitle(Localized.Common.Alert.Info);
                if (viewModel.Model.isActive)
                {
                    // For an active book already marked for removal, switching it back on flips
                    // IsRecentlyAdded instead. Checked then reads true through the IsRecentlyAdded
                    // term in Reload.
                    if (viewModel.IsRecentlyRemoved)
                    {
                        viewModel.IsRecentlyAdded = !viewModel.IsRecentlyAdded;
                        bookStateChanged?.Invoke();
                        return;
                    }
                    dlg.SetTitle(Localized.Wizard.DeactivateTitle);
                    dlg.SetDialogMessage(Localized.Wizard.DeactivateMessage);
                    dlg.SetNegativeButton(CommonResources.ButtonText.Yes, (a, b) =>
                    {
                        viewModel.IsRecentlyRemoved = !viewModel.IsRecentlyRemoved;
                        bookStateChanged?.Invoke();
                    });
                    dlg.SetPositiveButton(CommonResources.ButtonText.No, (a, b) =>
                    {
                        // Cancelling puts the switch back on without firing this handler again.
                        UpdateToggle(true);
                    });
                    dlg.Show();
                }
                else
                {
                    // At the selection limit, only a book already marked added may be switched;
                    // any other book shows the limit message, and its switch is reset to off.
                    if(!groupBooksViewModel.AnotherSelectionEnabled && !viewModel.IsRecentlyAdded)
                    {
                        dlg.SetDialogMessage(Localized.Wizard.MaxBooksMessage);
                        dlg.SetPositiveButton(CommonResources.ButtonText.Ok, (a, b) =>
                        {
                            UpdateToggle(false);
                        });
                        dlg.Show();
                    }
                    else
                    {
                        viewModel.IsRecentlyAdded = !viewModel.IsRecentlyAdded;
                        bookStateChanged?.Invoke();
                    }
                }
            }

            /// <summary>
            /// Sets the switch from code with the handler detached, so no dialog opens.
            /// </summary>
            void UpdateToggle(bool on)
            {
                ToggleButton.CheckedChange -= ToggleClicked;
                ToggleButton.Checked = on;
                ToggleButton.CheckedChange += ToggleClicked;
            }
        }

        /// <summary>
        /// Chosen per adapter; it decides which controls each row shows and how the switch state is
        /// derived.
        /// </summary>
        public enum Mode
        {
            MyCoursebooks,
            CoursebookDetails,
        }
    }
}
