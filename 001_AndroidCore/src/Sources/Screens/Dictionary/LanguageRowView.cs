/*
 * Renders one language row with its name, flag, selection tick, word count and download status.
 * The name, flag and selection state are set synchronously in `Reload`. The word count and status
 * come from two awaited view model calls posted to the main looper, and a per-view version counter
 * keeps a recycled row from showing an older language's results. `IsLoaded` lets callers tell
 * whether those asynchronous fields are filled in.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Debug = SolvoVia.Common.AlpDebug;
using SolvoVia;
using static SolvoVia.Dictionaries;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Utils;
using System;
using Mobile.Settings;
using Mobile.Interface;
using Plugin.InAppBilling;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Downloads;
using Mobile.Core.Tools;
using Mobile.Core.Model;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class LanguageRowView : LinearLayout, IViewModelView<LanguageViewModel>
    {
        public static LanguageRowView Inflate(ViewGroup parent)
        {
            var itemView = (LanguageRowView)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.multilang_option_row, parent, false);
            // The inflated layout root must be a `LanguageRowView` for this cast to succeed. Its
            // context is stored here because this path does not run the constructor's `Init`.
            itemView.mContext = parent.Context;

            return itemView;
        }

        LinearLayout ContentView;
        TextView TitleTextView;
        TextView SubTitleTextView;
        TextView WordsCountTextView;
        ImageView FlagImageView;
        ImageView TickIcon;

        Context mContext { get; set; }

        public bool IsLoaded { get; set; }

        /// <summary>
        /// Incremented on every `Reload`. Each posted continuation compares its captured value with
        /// it before writing.
        /// </summary>
        int reloadVersion;

        public LanguageRowView(Context context) : base(context)
        {
            Init(context);
        }

        void Init(Context context)
        {
            mContext = context;

            LayoutInflater.From(context).Inflate(Resource.Layout.multilang_option_row, this, true);

            TitleTextView = FindViewById<TextView>(Resource.Id.checked_text);
            FlagImageView = FindViewById<ImageView>(Resource.Id.flag_icon);
            TickIcon = FindViewById<ImageView>(Resource.Id.tick_icon);
            SubTitleTextView = FindViewById<TextView>(Resource.Id.subtitle_textView);
            WordsCountTextView = FindViewById<TextView>(Resource.Id.words_count_textView);
            ContentView = FindViewById<LinearLayout>(Resource.Id.content_view);

            // Fonts are applied once at construction, not per reload, because the row's text views
            // are reused.
            FontsUtil.applyCustomFont(TitleTextView, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(SubTitleTextView, FontsUtil.BaufraMedium);
            FontsUtil.applyCustomFont(WordsCountTextView, FontsUtil.BaufraMedium);
        }

        public void Reload(LanguageViewModel viewModel)
        {
            IsLoaded = false;
            // For example, a row reloaded for language A gets version 1, then is recycled for B
            // and gets 2. When A's word count arrives, 1 ≠ 2, so A's text is dropped.
            var version = ++reloadVersion;
            // Cleared at once so a recycled row never shows the previous language's status while
            // the new one loads.
            SubTitleTextView.Text = string.Empty;
            // English rows hide the word count entirely, and the posted work still sets its text.
            WordsCountTextView.Visibility = viewModel.IsEnglish ? ViewStates.Gone : ViewStates.Visible;

            TitleTextView.Text = viewModel.Language;
            TitleTextView.SetTextColor(Color.Black);
            FlagImageView.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(viewModel.ImageName, Context));

            // A main-looper handler makes the text updates run on the UI thread.
            Handler handler = new Handler(Looper.MainLooper);
            TickIcon.Visibility = viewModel.Selected ? ViewStates.Visible : ViewStates.Gone;
            ContentView.SetBackgroundColor(viewModel.Selected ? Mobile.Tools.Colors.WhiteGray.ToAndroidColor() : Color.White);
            // IsLoaded stays false until both awaited values are set, and the result of an
            // earlier Reload that finishes later is ignored.
            handler.Post(async () =>
            {
                var wordsCountText = await viewModel.GetWordsCountText();
                if (version != reloadVersion) return;
                WordsCountTextView.Text = wordsCountText;
                var status = await viewModel.GetDownloadStatus();
                if (version != reloadVersion) return;
                SubTitleTextView.Text = status.Title;
                SubTitleTextView.SetTextColor(status.TextColor.ToAndroidColor());
                IsLoaded = true;
            });
        }
    }
}
