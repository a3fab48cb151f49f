using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Widgets;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel.Dictionary;
using Mobile.Tools;

namespace Android.Core.Sources.Screens.Dictionary
{
    /// <summary>
    /// Dialog listing the dictionary languages not yet selected. Choosing an enabled row queues
    /// the language for download, adds it to the user's languages, reports it and closes the
    /// dialog.
    /// </summary>
    public class AvailableLanguageDialog : Android.Support.V4.App.DialogFragment
    {
        private readonly LanguagesViewModel mViewModel;
        private readonly Action<SolvoVia.Dictionaries.Language> mLanguageSelected;
        private ListView mListView;

        /// <summary>
        /// Constructor for recreation by the system; the view model stays null, so OnCreateDialog
        /// would throw.
        /// </summary>
        public AvailableLanguageDialog()
        {
        }

        /// <summary>
        /// The view model must be fetched already; its AllViewModels are the languages offered.
        /// </summary>
        public AvailableLanguageDialog(LanguagesViewModel viewModel, Action<SolvoVia.Dictionaries.Language> languageSelected)
        {
            mViewModel = viewModel;
            mLanguageSelected = languageSelected;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            View view = Activity.LayoutInflater.Inflate(Resource.Layout.lang_selection_dialog, null);
            view.FindViewById<CustomFontTextView>(Resource.Id.title).Text = Localized.Dictionary.AvailableLanguageScreenTitle;

            // Only a cancel button is shown, because tapping a row both chooses and closes.
            view.FindViewById<CustomFontTextView>(Resource.Id.ok_butt).Visibility = ViewStates.Gone;
            CustomFontTextView cancelButton = view.FindViewById<CustomFontTextView>(Resource.Id.cancel_butt);
            cancelButton.Text = Localized.Common.Button.Cancel.ToUpper();
            cancelButton.Click += (object a, EventArgs b) => { Dismiss(); };

            mListView = view.FindViewById<ListView>(Resource.Id.list_view);
            mListView.ChoiceMode = ChoiceMode.Single;
            mListView.Divider = null;
            mListView.Adapter = new LanguagesAdapter(Activity, mViewModel);
            mListView.ItemClick += async (sender, e) =>
            {
                var languageModel = mViewModel.GetViewModel(IndexPath.CreateFlat(e.Position));
                // Rows are disabled when the plan allows no further language.
                if (languageModel == null || !languageModel.Enabled)
                {
                    return;
                }

                await mViewModel.DownloadModel(languageModel);
                mLanguageSelected?.Invoke(languageModel.Model.Type);
                Dismiss();
            };

            builder.SetView(view);
            return builder.Create();
        }
    }
}
