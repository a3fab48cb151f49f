/*
 * Shows a single-choice list of languages in a dialog and reports the tapped language's type to
 * the `AutoDetectLanguageSelected` callback, then closes. The caller must assign
 * `LanguageViewModel` before the fragment is created, because `OnCreate` starts fetching through
 * it and `OnCreateDialog` builds the adapter from it. The adapter's row count comes from the view
 * model's `GoogleTranslateModels` list, while each row's content and the click result come from
 * `GetViewModel` with the flat row index. A private row view renders the language name or the
 * detect-language label with a flag.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using static SolvoVia.Dictionaries;
using Android.Core.Sources.Utils;
using Java.Lang;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Settings;
using System;
using System.Collections.Generic;
using Android.Gestures;
using Android.Core.Sources.Widgets;
using Mobile.Core.ViewModel;
using Mobile.Core.Tools;
using Mobile.Interface;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class AutoDetectLanguageSelectionDialog : Android.Support.V4.App.DialogFragment
    {
        private ListView mListView;
        private CustomFontTextView headerTextView;
        public LanguagesViewModel LanguageViewModel { get; set; }
        public bool IsShown { get; set; }
        /// <summary>
        /// Receives the `Model.Type` of the tapped row. It is invoked before `Dismiss`, and nothing
        /// is raised when the dialog is cancelled.
        /// </summary>
        public Action<SolvoVia.Dictionaries.Language> AutoDetectLanguageSelected;

        public AutoDetectLanguageSelectionDialog()
        {
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // This is an `async void` override, so the fetch finishes after `OnCreate` returns.
            // The dialog may be built before the data arrives. `LanguageViewModel` must not be
            // null here.
            await LanguageViewModel.FetchAsync();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            IsShown = false;
            // The adapter refresh is posted to the UI thread and runs only if the list and its
            // adapter exist. The null-conditional calls skip it when `OnCreateDialog` never ran.
            Activity.RunOnUiThread(() =>
            {
                (mListView?.Adapter as LanguagesAdapter)?.NotifyDataSetChanged();
            });
            base.OnDismiss(dialog);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.lang_selection_dialog, null);
            headerTextView = view.FindViewById<CustomFontTextView>(Resource.Id.title);
            headerTextView.Text = Localized.Dictionary.ChooseALanguage;

            mListView = view.FindViewById<ListView>(Resource.Id.list_view);

            // Only the cancel button stays visible, because tapping a row both selects and closes.
            view.FindViewById<CustomFontTextView>(Resource.Id.ok_butt).Visibility = ViewStates.Gone;
            CustomFontTextView cancelButton = view.FindViewById<CustomFontTextView>(Resource.Id.cancel_butt);
            cancelButton.Text = Mobile.Tools.Localized.Common.Button.Cancel.ToUpper();
            cancelButton.Click += (object a, EventArgs b) => { Dismiss(); };

            builder.SetView(view);

            mListView.ChoiceMode = ChoiceMode.Single;
            mListView.Divider = null;
            mListView.ItemsCanFocus = true;
            mListView.Adapter = new LanguagesAdapter(Activity, LanguageViewModel);
            mListView.ItemClick += (sender, e) =>
            {
                // The list position is wrapped as a flat index path so the view model can resolve
                // it the same way `GetView` does, which keeps the clicked item matched to the row
                // drawn.
                IndexPath selectedItem = IndexPath.CreateFlat(mListView.GetPositionForView(e.View as LanguageRowView));
                var dataSelectedItem = LanguageViewModel.GetViewModel(selectedItem, true);
                AutoDetectLanguageSelected?.Invoke(dataSelectedItem.Model.Type);
                Dismiss();
            };
            return builder.Create();
        }

        private class LanguagesAdapter : ArrayAdapter<LanguageViewModel>
        {
            private LanguagesViewModel mViewModel;
            private Context mContext;
            public bool IsAutoDetect { get; set; }

            /// <summary>
            /// `ArrayAdapter` takes its item count from `GoogleTranslateModels`, so that list must
            /// stay in step with what `GetViewModel` returns for each index.
            /// </summary>
            public LanguagesAdapter(Context context, LanguagesViewModel viewModel) : base(context, 0, viewModel.GoogleTranslateModels)
            {
                mViewModel = viewModel;
                mContext = context;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // Reuses a recycled row when one is given, otherwise creates a new one. The
                // recycled view is cast directly, so only `LanguageRowView` instances may be
                // passed in.
                var view = (LanguageRowView) convertView ?? new LanguageRowView(parent.Context);
                var languageModel = mViewModel.GetViewModel(IndexPath.CreateFlat(position), true);
                view?.Reload(languageModel);
                return view;
            }
        }

        /// <summary>
        /// Differs from the public `LanguageRowView`: it shows only the title and flag, hiding the
        /// subtitle and word count, and does no asynchronous loading.
        /// </summary>
        private class LanguageRowView : LinearLayout, IViewModelView<LanguageViewModel>
        {
            public static LanguageRowView Inflate(ViewGroup parent)
            {
                var itemView = (LanguageRowView) LayoutInflater.From(parent.Context).Inflate(Resource.Layout.multilang_option_row, parent, false);
                itemView.mContext = parent.Context;
                return itemView;
            }

            private TextView TitleTextView;
            private ImageView FlagImageView;
            private Context mContext { get; set; }
            public bool IsLoaded { get; set; }

            public LanguageRowView(Context context) : base(context)
            {
                Init(context);
            }

            private void Init(Context context)
            {
                mContext = context;
                LayoutInflater.From(context).Inflate(Resource.Layout.multilang_option_row, this, true);

                TitleTextView = FindViewById<TextView>(Resource.Id.checked_text);
                FlagImageView = FindViewById<ImageView>(Resource.Id.flag_icon);

                FindViewById<TextView>(Resource.Id.subtitle_textView).Visibility = ViewStates.Invisible;
                FindViewById<TextView>(Resource.Id.words_count_textView).Visibility = ViewStates.Gone;
            }

            public void Reload(LanguageViewModel viewModel)
            {
                IsLoaded = false;

                FontsUtil.applyCustomFont(TitleTextView, FontsUtil.BaufraMedium);
                TitleTextView.Text = viewModel.Model.Type == SolvoVia.Dictionaries.Language.NULL ? Localized.Dictionary.DetectLanguage : viewModel.Model.Name;
                // Auto-detect entries are black, and every other entry uses the bronze resource
                // colour.
                TitleTextView.SetTextColor(viewModel.IsAutoDetect ? Color.Black : Resources.GetColor(Resource.Color.bronze_middle));
                FlagImageView.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(viewModel.ImageName, Context));
                FlagImageView.Visibility = viewModel.Model.Type == SolvoVia.Dictionaries.Language.NULL ? ViewStates.Invisible : ViewStates.Visible;
            }
        }
    }
}
