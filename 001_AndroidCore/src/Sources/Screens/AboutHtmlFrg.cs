/*
 * Shows an about page made of a header icon chosen from the item's type and a WebView that
 * displays either a bundled asset page or an HTML string passed in. The item reaches the fragment
 * as JSON in its arguments and is read back in OnCreate. The HTML string is set only on the
 * instance the factory returns and is not put in the arguments. OnCreateView then sets the icon
 * and hands off to LoadWebView, which picks the content source.
 */
using System;
using Mobile.Core.ViewModel.Settings;
using SolvoVia.Common;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Core.Sources.Utils;
using static Mobile.Core.ViewModel.Settings.SettingsViewModel;
using Fragment = Android.Support.V4.App.Fragment;
using Console = System.Console;

namespace Android.Core.Sources.Screens
{
    public class AboutHtmlFrg : Fragment
    {
        /// <summary>
        /// Bundle key under which the item's JSON is stored and later read back in OnCreate.
        /// </summary>
        static readonly string MODEL_ID = "MODEL_ID";

        AboutTableItem aboutTableItem;
        /// <summary>
        /// When non-null, LoadWebView shows this markup instead of the asset named by the item.
        /// </summary>
        string htmlSting;

        public AboutHtmlFrg()
        {
        }

        public static AboutHtmlFrg getInstance(AboutTableItem aboutTableItem)
        {
            AboutHtmlFrg frag = new AboutHtmlFrg();

            //Bundle arguments
            Bundle b = new Bundle();
            // The item is serialized to JSON so it can travel in the arguments bundle as a plain
            // string.
            b.PutString(MODEL_ID, Json.SerializeSimple(aboutTableItem));

            frag.Arguments = b;
            return frag;
        }

        public static AboutHtmlFrg getInstance(AboutTableItem aboutTableItem, string htmlString)
        {
            AboutHtmlFrg frag = getInstance(aboutTableItem);

            // Assigned straight to the field after the base factory has filled in the arguments.
            frag.htmlSting = htmlString;

            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments != null)
            {
                aboutTableItem = BundleJsonHelper.ExtractObjectOrHandleNull<AboutTableItem>(Arguments, MODEL_ID, this, false);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.about_html_page, container, false);

            // Without an item the bare layout is returned: no icon is set and nothing is loaded
            // into the WebView.
            if (aboutTableItem == null)
            {
                return v;
            }

            ImageView pageIconView = v.FindViewById<ImageView>(Resource.Id.pageIcon);
            pageIconView.SetImageResource(GetDrawableByItemType(aboutTableItem.Type));

            LoadWebView(v);

            return v;
        }

        private void LoadWebView(View view)
        {
            WebView webView = view.FindViewById<WebView>(Resource.Id.webView);

            if (htmlSting == null)
            {
                var url = "file:///android_asset/About/" + aboutTableItem.HtmlName;
                webView.LoadUrl(url);
            }

            else
            {
                // The MIME type carries the charset, so the string is rendered as UTF-8 HTML.
                webView.LoadData(htmlSting, "text/html; charset=UTF-8", null);
            }
        }

        private int GetDrawableByItemType(AboutTableType type)
        {
            switch (type)
            {
                case AboutTableType.Undefined:
                    return Resource.Drawable.logo;
                case AboutTableType.WhatsNewItem:
                    return Resource.Drawable.whats_new_large;
                case AboutTableType.ImpressumItem:
                    return Resource.Drawable.copyright_large;
                default:
                    // Any type without a case throws, so a new AboutTableType value needs its own
                    // drawable here.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
