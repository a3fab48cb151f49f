/*
 * Shows the selected languages grouped by section, with one `ListView` row per section header.
 * Each header row holds a stack of small language rows rebuilt on every bind.
 * `SelectedLanguageAdapter` supplies header rows from `SectionHeaders`. `LanguageHeaderRowView`
 * clears and repopulates its child container from the header view model and hides itself when the
 * section is empty. `SelectedLanguageRowView` shows a language's short code, name and flag, and
 * invokes its click function with the language model.
 */
using Android.Content;
using Android.Widget;
using Android.Text;
using Android.App;
using Mobile.Core.ViewModel.Dictionary;
using Android.Views;
using static SolvoVia.Dictionaries;
using Android.Views.InputMethods;
using Android.Content.Res;
using Android.Support.V4.Content;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Utils;
using Mobile.Settings;
using Mobile.Interface;
using Android.Gestures;
using Debug = SolvoVia.Common.AlpDebug;
using Language = Mobile.Core.Model.Language;
using Java.Lang;
using Mobile.Core.Model;
using System;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class SelectedLanguageAdapter : BaseAdapter<LanguageViewModel>
    {
        private LanguagesViewModel mViewModel;
        private Context mContext;
		/// <summary>
		/// Passed down through each header row to its child rows. The dialog uses it to refresh its
		/// footer.
		/// </summary>
		private System.Action<Language> onDeselected;

        public SelectedLanguageAdapter(Context context, LanguagesViewModel viewModel, System.Action<Language> onDeselected)
        {
            mViewModel = viewModel;
            mContext = context;
            this.onDeselected = onDeselected;
        }

        public override LanguageViewModel this[int position]
        {
            get
            {
                return null;
            }
        }

        public override int Count
        {
            get
            {
                // One list row per section header, not per language. The languages appear as
                // children inside each header row.
                return mViewModel.SectionHeadersCount;
            }
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Recycled views are reused only when they are header rows. New ones take the deselect
            // callback at construction, so a recycled row keeps the callback it was built with.
            LanguageHeaderRowView view = convertView is LanguageHeaderRowView ? convertView as LanguageHeaderRowView : new LanguageHeaderRowView(parent.Context, this, onDeselected);
            var vm = mViewModel.SectionHeaders[position];
            view?.Reload(vm);
            return view;
        }
    }

    public class LanguageHeaderRowView : LinearLayout
    {
        TextView HeaderTextView;
        LinearLayout ModelsView;
        Context context;
        private System.Action<Language> onDeselected;

        public LanguageHeaderRowView(Context context, SelectedLanguageAdapter parent, System.Action<Language> onDeSelected)
            : base(context)
        {
            Init(context);
            context = context;
            this.onDeselected = onDeSelected;
        }

        void Init(Context context)
        {
            LayoutInflater.From(context).Inflate(Resource.Layout.multilang_row, this, true);
            ModelsView = FindViewById<LinearLayout>(Resource.Id.models_layout);

            HeaderTextView = FindViewById<TextView>(Resource.Id.multilang_header_textview);
            FontsUtil.applyCustomFont(HeaderTextView, FontsUtil.BaufraDemibold);
        }

        public void Reload(LanguagesViewModel.SelectedLanguageHeaderViewModel viewModel)
        {
            HeaderTextView.Text = viewModel.HeaderText;

            // All children are removed first, so a recycled header row never keeps languages from
            // the section it showed before.
            ModelsView.RemoveAllViews();
            for (int i = 0; i < viewModel.RowsCount; i++)
            {
                // A new child view is created for each language on every reload, so the number of
                // children always equals `RowsCount`.
                SelectedLanguageRowView lv = new SelectedLanguageRowView(viewModel.GetViewModel(i), (Language lang) => onDeselected);
                ModelsView.AddView(lv);
            }

            // A section with no languages collapses completely, header included.
            this.Visibility = viewModel.RowsCount > 0 ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    public class SelectedLanguageRowView : LinearLayout
    {
        TextView HeaderTextView;
        TextView ModelTextView;
        ImageView FlagImageView;
        private Language selectedLanguage;

        public static SelectedLanguageRowView Inflate(ViewGroup parent, LanguageViewModel viewModel)
        {
            return (SelectedLanguageRowView)LayoutInflater.From(parent.Context).Inflate(Resource.Layout.multilang_header_subview, parent, false);
        }

        Context context { get; set; }

        /// <summary>
        /// Built with the application context rather than the list's context, so resources and
        /// fonts are resolved against the application.
        /// </summary>
        public SelectedLanguageRowView(LanguageViewModel viewModel, Func<Language, System.Action<Language>> onDeselected): base(Application.Context)
        {
            Init(Context, viewModel, onDeselected);
        }

        void Init(Context context, LanguageViewModel viewModel, Func<Language, System.Action<Language>> onDeselected)
        {
            this.context = context;
            LayoutInflater.From(context).Inflate(Resource.Layout.multilang_header_subview, this, true);
            HeaderTextView = FindViewById<TextView>(Resource.Id.multilang_header_textview);
            FontsUtil.applyCustomFont(HeaderTextView, FontsUtil.BaufraDemibold);
            ModelTextView = FindViewById<TextView>(Resource.Id.multilang_model_textview);
            FontsUtil.applyCustomFont(ModelTextView, FontsUtil.BaufraMedium);
            FlagImageView = FindViewById<ImageView>(Resource.Id.flag_icon);

            // Kept so the row still refers to its language after construction. The click handler
            // uses the captured view model's model.
            this.selectedLanguage = viewModel.Model;
            Reload(viewModel);

            this.Click += (object sender, EventArgs e) =>
            {
                onDeselected(viewModel.Model);
            };
        }

        public void Reload(LanguageViewModel viewModel)
        {
            // The header shows the language type's short form from `ToShortString`, and the line
            // below shows the full name.
            HeaderTextView.Text = SolvoVia.LanguageUnility.ToShortString(viewModel.Model.Type);
            ModelTextView.Text = viewModel.Language;
            FlagImageView.SetImageDrawable(ImageUtils.GetFlagDrawableByFilePathName(viewModel.ImageName, Context));
        }
    }
}
