/*
 * Shows a web page with JavaScript enabled, loading the survey URL from SurveyViewModel unless a
 * subclass overrides GetUrl. A custom WebViewClient keeps navigation inside the view, hands mailto
 * links to an email helper and toggles a progress bar while pages load. A touch listener gives the
 * WebView focus on press and release. SurveyWebView adds keyboard flags for next-field navigation
 * and no suggestions.
 */
using System;
using Mobile.About;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;

using Android.Runtime;
using Android.Core.Sources.Base;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Screens
{
    public class SurveyFrg : FragmentDisp
    {
        /// <summary>
        /// Protected so subclasses can build their URL from it in GetUrl.
        /// </summary>
        protected SurveyViewModel ViewModel = new SurveyViewModel();

        ProgressBar Progress { get; set; }

        public SurveyFrg() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Clearing the menu removes any options items on this screen.
            menu.Clear();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.survey_fgr, container, false);
            WebView web = v.FindViewById<WebView>(Resource.Id.survey_webview);
            // Sets the host activity's window to resize when the keyboard appears.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
            web.ScrollBarStyle = ScrollbarStyles.InsideOverlay;
            web.RequestFocus(FocusSearchDirection.Down);
            web.SetOnTouchListener(new WebViewTouchListener());
            Progress = v.FindViewById<ProgressBar>(Resource.Id.survey_progressBar);
            web.Settings.JavaScriptEnabled = true;
            // The client is attached before LoadUrl so the first load already drives the progress
            // bar.
            web.SetWebViewClient(new SurveyWebViewClient(this));
            web.LoadUrl(GetUrl());

            return v;
        }

        protected virtual string GetUrl()
        {
            return ViewModel.GetSurveyURLString();
        }

        class WebViewTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            public bool OnTouch(View v, MotionEvent e)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                    case MotionEventActions.Up:
                        // Focus is requested only when missing, on press and on release.
                        if (!v.HasFocus)
                        {
                            v.RequestFocus();
                        }
                        break;
                }
                // Returning false leaves the event to the WebView's normal handling.
                return false;
            }
        }

        class SurveyWebViewClient : WebViewClient
        {
            SurveyFrg Outer;
            public SurveyWebViewClient(SurveyFrg frg)
            {
                Outer = frg;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                string emailUrl = "mailto:";
                // Only URLs that begin with the mailto scheme go to the email helper.
                if (url.StartsWith(emailUrl))
                {
                    if (Outer.Activity != null)
                    { 
                        // Replace removes every occurrence of "mailto:", leaving the rest of the
                        // link as the argument.
                        Utils.Utils.SendEmail(Outer.Activity, url.Replace(emailUrl, ""));
                    }
                } else
                {
                    // Other URLs are loaded explicitly in the same WebView.
                    view.LoadUrl(url);
                }
               
                // Always true, so every navigation is handled here rather than by the WebView
                // itself.
                return true;
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                // Progress is assigned in OnCreateView before the client exists, so it is set by
                // the time pages load.
                Outer.Progress.Visibility = ViewStates.Visible;
            }

            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                Outer.Progress.Visibility = ViewStates.Gone;
            }
        }
    }

    public class SurveyWebView : WebView
    {
        public SurveyWebView(Android.Content.Context context) : base(context) { }

        public SurveyWebView(Android.Content.Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SurveyWebView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public SurveyWebView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : base(context, attrs, defStyleAttr, privateBrowsing) { }

        public SurveyWebView(Android.Content.Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

        public override global::Android.Views.InputMethods.IInputConnection OnCreateInputConnection(global::Android.Views.InputMethods.EditorInfo outAttrs)
        {

            // The base call fills outAttrs first, and the flags below are then added to it.
            Android.Views.InputMethods.IInputConnection c = base.OnCreateInputConnection(outAttrs);

            // The bitwise OR keeps the flags the base set and adds next-field navigation and no
            // suggestions.
            outAttrs.ImeOptions = outAttrs.ImeOptions | Android.Views.InputMethods.ImeFlags.NavigateNext;
            outAttrs.InputType = outAttrs.InputType | Android.Text.InputTypes.TextFlagNoSuggestions;
            return c;
        }
    }
}
