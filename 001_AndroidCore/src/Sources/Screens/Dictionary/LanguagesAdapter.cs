/*
 * Lists languages for a `ListView`, one `LanguageRowView` per row, each filled from the view model
 * by flat index. The row count depends on the view model's mode: `RegistrationCount` for any
 * non-default mode and `AllCount` for the default. The indexer and item IDs are not used for row
 * content.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using System.Collections.Generic;
using Android.Views;
using Android.OS;
using Java.Lang;
using Android.Views.InputMethods;
using Android.Content.Res;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Style;
using Android.App;
using Mobile.Core.ViewModel.Dictionary;
using Android.Core.Sources.Widgets;
using Android.Core.Sources.Utils;
using Mobile.Settings;
using Mobile.Interface;
using Debug = SolvoVia.Common.AlpDebug;
using Mobile.Core.Tools;

namespace Android.Core.Sources.Screens.Dictionary
{
    public class LanguagesAdapter : BaseAdapter<LanguageViewModel>
    {
        private LanguagesViewModel mViewModel;
        private Context mContext;
        public LanguagesAdapter(Context context, LanguagesViewModel viewModel)
        {
            mViewModel = viewModel;
            mContext = context;
        }
        public override LanguageViewModel this[int position]
        {
            get
            {
                // Rows are not read through the indexer. `GetView` asks the view model directly.
                return null;
            }
        }

        public override int Count
        {
            // Example: in the default mode the list shows all languages (`AllCount`). Any other
            // mode limits it to `RegistrationCount`.
            get { return mViewModel.Mode != default(LanguagesViewModelMode) ? mViewModel.RegistrationCount : mViewModel.AllCount; }
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled view only when it is a `LanguageRowView`. Anything else,
            // including null, gets a new row, whose version counter keeps late asynchronous
            // results off reused rows.
            LanguageRowView view = convertView is LanguageRowView ? convertView as LanguageRowView : new LanguageRowView(parent.Context);
            LanguageViewModel languageModel = mViewModel.GetViewModel(IndexPath.CreateFlat(position));
            view?.Reload(languageModel);
            return view;
        }
    }
}
