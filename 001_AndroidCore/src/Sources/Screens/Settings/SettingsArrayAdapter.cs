/*
 * Shows a string list using the base ArrayAdapter rows, and applies the regular custom font to
 * each row whose base view is a TextView; other views are returned unchanged.
 */
using System.Collections.Generic;

using Android.Widget;
using Android.Views;
using Android.Content;

using Static = Android.Core.Sources.Utils.FontsUtil;

namespace Android.Core.Sources.Screens.Settings
{
    class SettingsArrayAdapter: ArrayAdapter
    {
        public SettingsArrayAdapter(Context context, int resource, List<string> list) : base(context, resource, list)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = base.GetView(position, convertView, parent);
            if (v is TextView)
            {
                // This view was of type TextView - so we can apply our font
                Static.applyCustomFont((TextView)v, Static.BaufraRegular);
            }
                 
            return v;
        }
    }
}
