/*
 * Supplies the supported chat countries from the user profile's branding config to the country
 * popup. Each row is a single text item showing the country name in a custom font.
 */
using SolvoVia.TeacherSupportApi;
using Android.Content;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens.Chat
{
    public class CountryAdapter : ArrayAdapter<CountryInfo>
    {
        private readonly CountryInfo[] models;
        readonly int mItemViewId;

        public CountryAdapter(Context context) :
            base(context, global::Android.Resource.Layout.SimpleListItem1,
            MobileBackend.UserData.UserProfile.publisherBranding.config.mobile.chatFeature.supportedCountries)
        {
            // GetView reads this array by position. It comes from the same config list given to
            // the base adapter, so the two stay aligned as long as that list is unchanged.
            models = MobileBackend.UserData.UserProfile.publisherBranding.config.mobile.chatFeature.supportedCountries.ToArray();
            mItemViewId = global::Android.Resource.Layout.SimpleListItem1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses the recycled row when given one and inflates a new row only otherwise.
            View layoutView = convertView ?? LayoutInflater.From(Context).Inflate(mItemViewId, parent, false);

            CountryInfo model = models[position];
            var textView = layoutView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            FontsUtil.applyCustomFont(textView, FontsUtil.BaufraMedium);
            textView.Text = model.countryName;

            return layoutView;
        }
    }
}
