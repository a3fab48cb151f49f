/*
 * Multi-language selection dialog. It lists the chosen languages grouped under section headers,
 * with a footer that either opens a dialog to add a language or starts a purchase when adding is
 * locked. The view model is fetched synchronously in `OnCreate`. `OnCreateDialog` then builds the
 * header, the OK button and the list, and subscribes to download-progress updates from
 * `ResourceDownloadService`. Each update toggles the language's selection and refreshes the list.
 * Dismissing clears that subscription, and OK dismisses first and then hands the view model to
 * `OnOkClicked`.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Widget;
using Mobile.Core.ViewModel.Dictionary;
using System;
using System.Collections.Generic;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Utils;
using Java.Lang;
using Android.Support.V4.Content;
using Mobile.Tools;
using Mobile.Downloads;
using Mobile.Core.Model;
using Mobile.Interface;
using Mobile.Core.Tools;
using static SolvoVia.Dictionaries;
using Debug = SolvoVia.Common.AlpDebug;
using Language = Mobile.Core.Model.Language;
using Mobile.Settings;
using Android.Views.InputMethods;
using SolvoVia;
using static Mobile.Tools.FirebaseEventsLoggingHelper;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class LanguageSelectionDialog : Android.Support.V4.App.DialogFragment
    {
		/// <summary>
		/// Raised from the OK button after the dialog is dismissed, with the current view model as
		/// the argument.
		/// </summary>
		public event EventHandler<LanguagesViewModel> OnOkClicked;
        private System.Action PurchaseAction { get; }
        public bool IsShown { get; set; }

        public LanguageSelectionDialog()
        {
        }

        /// <summary>
        /// The view model, OK handler and purchase action are set only here. With the parameterless
        /// constructor they stay null.
        /// </summary>
        public LanguageSelectionDialog(LanguagesViewModel viewModel, EventHandler<LanguagesViewModel> okClicked, System.Action purchaseAction)
        {
            OnOkClicked = okClicked;
            PurchaseAction = purchaseAction;
            lViewModel = viewModel;
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The fetch runs on the thread pool and `Wait` blocks `OnCreate` until it finishes. As
            // a result, the selected languages are available before `OnCreateDialog` builds the
            // list. An exception inside the task surfaces here as an `AggregateException`.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await lViewModel.FetchAsync();
                startLanguages = new List<Language>();
                // Copies the first `SelectedCount` entries of `SelectedModels`, which records the
                // languages selected when the dialog opened.
                for (int i = 0; i < lViewModel.SelectedCount; i++)
                {
                    startLanguages.Add(lViewModel.SelectedModels[i]);
                }
            }).Wait();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // The download service holds a single callback slot, so this clears the handler set in
            // `OnCreateDialog`. It stops updates from reaching a dismissed dialog.
            ResourceDownloadService.Shared.DownloadTaskUpdated = null;
            IsShown = false;
        }

        private LanguagesViewModel lViewModel;
        private ListView mListView;
        private CustomFontTextView headerTextView;
        private TextView footerTextView;
        private ImageView addFooterImageView, lockFooterImageView;
        private SelectedLanguageAdapter adapter;
        private AlertDialog dialog;
        View footerView;
        List<Language> startLanguages;

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.lang_selection_dialog, null);

            headerTextView = view.FindViewById<CustomFontTextView>(Resource.Id.title);
            headerTextView.Text = Localized.Dictionary.DictionaryLanguageScreenTitle;
            InitBottomButtons(view, builder);

            InitListView(view);

            // Plain assignment, so this replaces any handler another screen had registered. Each
            // update is marshalled to the UI thread, toggles that language's selection, and
            // redraws the list.
            ResourceDownloadService.Shared.DownloadTaskUpdated = (Language language) =>
            {
                Activity.RunOnUiThread(async () =>
                {
                    IndexPath ip = lViewModel.GetIndexPath(language);
                    await lViewModel.SelectOrDeselect(ip);
                    mListView.Adapter.GetView(ip.Row, null, mListView);
                    adapter?.NotifyDataSetChanged();
                });
            };

            dialog = builder.Create();
            dialog.ShowEvent += OnDialogShow;
            return dialog;
        }

        private void InitBottomButtons(View view, AlertDialog.Builder builder)
        {
            CustomFontTextView cancelButton = view.FindViewById<CustomFontTextView>(Resource.Id.cancel_butt);
            cancelButton.Visibility = ViewStates.Gone;
            // `Dismiss` runs before the event is raised, so handlers see the dialog already
            // closing.
            System.Action clickOk = () =>
            {
                Dismiss();
                OnOkClicked?.Invoke(this, lViewModel);
            };

            CustomFontTextView okButton = view.FindViewById<CustomFontTextView>(Resource.Id.ok_butt);
            okButton.Text = Mobile.Tools.Localized.Common.Button.Ok.ToUpper();
            FontsUtil.applyCustomFont(okButton, FontsUtil.BaufraDemibold);
            okButton.Click += (object a, EventArgs b) => { clickOk(); };
            builder.SetView(view);
        }

        private void InitListView(View view)
        {
            mListView = view.FindViewById<ListView>(Resource.Id.list_view);
            // Multiple choice matches this list, where each row is a section header holding
            // several selected languages.
            mListView.ChoiceMode = ChoiceMode.Multiple;
            mListView.Divider = null;
            mListView.ItemsCanFocus = true;

            // The adapter's deselect callback ignores the language and only re-evaluates the
            // footer, whose text and visibility depend on how many languages are selected.
            adapter = new SelectedLanguageAdapter(Activity, lViewModel, (Language lang) => ReloadFooterView());
            mListView.Adapter = adapter;

             footerView = Activity.LayoutInflater.Inflate(Resource.Layout.add_language_footer_view, null, false);
            footerView.Click += (sender, e) => Replace();
            footerTextView = footerView.FindViewById<TextView>(Resource.Id.add_textView);
            FontsUtil.applyCustomFont(footerTextView, FontsUtil.BaufraRegular);
            addFooterImageView = footerView.FindViewById<ImageView>(Resource.Id.image);
            addFooterImageView.SetColorFilter(Mobile.Tools.Application.Current.Colors.PrimaryCorporate.ToAndroidColor(), PorterDuff.Mode.SrcIn);

            lockFooterImageView = footerView.FindViewById<ImageView>(Resource.Id.lock_image);
            // The footer is configured before it is attached, so it never appears with blank text
            // or both icons showing.
            ReloadFooterView();
            mListView.AddFooterView(footerView);
            adapter.NotifyDataSetChanged();
        }

        private void ReloadFooterView()
        {
            // Adding is unlocked when all languages are enabled or a language must be added.
            // Otherwise the footer becomes an upsell with a lock icon.
            if (lViewModel.AllLanguagesEnabled || lViewModel.MustAddLanguage)
            {
                footerTextView.Text = Localized.Dictionary.AddLanguage;
            }
            else
            {
                footerTextView.Text = string.Empty;
                string text = Localized.Dictionary.LanguageAvailableInFullVersion;
                SpannableString footerText = new SpannableString(text);
                // Example: if the full-version text is 40 characters and the `MoreInfo` phrase
                // starts at index 28, characters 0–27 are bronze and 28–39 are blue. When the
                // phrase is missing (-1) or starts the text (0), no spans are applied and the text
                // keeps the view's default colour.
                int moreInfo = text.IndexOf(Localized.Dictionary.MoreInfo, StringComparison.InvariantCulture);

                if (moreInfo > 0)
                {
                    footerText.SetSpan(new ForegroundColorSpan(footerTextView.Context.Resources.GetColor(Resource.Color.bronze_middle)), 0, moreInfo, SpanTypes.InclusiveExclusive);
                    footerText.SetSpan(new ForegroundColorSpan(footerTextView.Context.Resources.GetColor(Resource.Color.primary_blue)), moreInfo, text.Length, SpanTypes.InclusiveExclusive);
                }
                footerTextView.TextFormatted = footerText;
            }

            addFooterImageView.Visibility = lViewModel.AllLanguagesEnabled || lViewModel.MustAddLanguage ? ViewStates.Visible : ViewStates.Gone;
            lockFooterImageView.Visibility = lViewModel.AllLanguagesEnabled || lViewModel.MustAddLanguage ? ViewStates.Gone : ViewStates.Visible;
            // The whole footer is hidden when the view model disallows selection, whatever state
            // it is in.
            footerView.Visibility = lViewModel.IsSelectionEnabled ? ViewStates.Visible : ViewStates.Gone;
        }

        void OnDialogShow(object sender, EventArgs eventArgs)
        {
            // Styles the `AlertDialog`'s own negative and positive buttons when the dialog is
            // shown, since they only exist after the dialog is created.
            Button negativeButton = dialog.GetButton((int)DialogButtonType.Negative);
            negativeButton.SetTextColor(Activity.Resources.GetColor(Resource.Color.primary_blue));
            FontsUtil.applyCustomFont(negativeButton, FontsUtil.BaufraMedium);
            Button postiveButton = dialog.GetButton((int)DialogButtonType.Positive);
            postiveButton.SetTextColor(Activity.Resources.GetColor(Resource.Color.primary_blue));
            FontsUtil.applyCustomFont(postiveButton, FontsUtil.BaufraMedium);
        }

        void Replace()
        {
            if (lViewModel.AllLanguagesEnabled || lViewModel.MustAddLanguage)
            {
                // The chosen language reaches `LanguageSelected` only to trigger a refresh. The
                // selection itself is handled by `AvailableLanguageDialog` and the shared view
                // model.
                new AvailableLanguageDialog(lViewModel, (SolvoVia.Dictionaries.Language lang) => LanguageSelected(lang, true)).Show(this.FragmentManager, null);
            }
            else
            {
                PurchaseClick();
            }
        }

        void LanguageSelected(SolvoVia.Dictionaries.Language language, bool selected)
        {
            // Both arguments are unused. The callback may arrive off the UI thread, and nothing
            // runs if the fragment is already detached (`Activity` is null).
            Activity?.RunOnUiThread(() =>
            {
                adapter?.NotifyDataSetChanged();
                ReloadFooterView();
            });
        }

        void PurchaseClick()
        {
            // Dismisses before logging the tap and running the purchase action.
            Dismiss();
            FirebaseEventLogger.LogEvent(FirebaseEvent.BannerLanguageSelectionViewTapped);
            PurchaseAction();
        }
    }
}
