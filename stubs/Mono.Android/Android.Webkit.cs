// Stand-in for Xamarin.Android (Mono.Android): Android.Webkit. Plain: a WebView keeps what it was asked to load (URL or
// data) and its settings; pages are not fetched or rendered here, so a load runs the client's OnPageStarted and
// OnPageFinished on the main looper, as Android reports a load; link taps go through ShouldOverrideUrlLoading.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }
    public enum ClientError { Unknown = -1, HostLookup = -2, UnsupportedAuthScheme = -3, Authentication = -4, ProxyAuthentication = -5, Connect = -6, Io = -7, Timeout = -8, RedirectLoop = -9, UnsupportedScheme = -10, FailedSslHandshake = -11, BadUrl = -12, File = -13, FileNotFound = -14, TooManyRequests = -15 }

    public abstract class WebSettings : Java.Lang.Object
    {
        public virtual bool JavaScriptEnabled { get; set; }
        public virtual bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public virtual bool DomStorageEnabled { get; set; }
        public virtual bool DatabaseEnabled { get; set; }
        public virtual bool AllowFileAccess { get; set; } = true;
        public virtual bool AllowContentAccess { get; set; } = true;
        public virtual bool BuiltInZoomControls { get; set; }
        public virtual bool DisplayZoomControls { get; set; } = true;
        public virtual bool LoadWithOverviewMode { get; set; }
        public virtual bool UseWideViewPort { get; set; }
        public virtual bool LoadsImagesAutomatically { get; set; } = true;
        public virtual bool BlockNetworkImage { get; set; }
        public virtual bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public virtual CacheModes CacheMode { get; set; } = CacheModes.Default;
        public virtual string DefaultTextEncodingName { get; set; } = "UTF-8";
        /// <summary>
        /// This is a fixed string here. On Android the default comes from the installed WebView and
        /// the device.
        /// </summary>
        public virtual string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/100.0 Mobile Safari/537.36";
        public virtual int TextZoom { get; set; } = 100;
        public virtual int DefaultFontSize { get; set; } = 16;
        public virtual bool SupportZoom { get; private set; } = true;
        public virtual void SetSupportZoom(bool support) { SupportZoom = support; }
        public virtual void SetAppCacheEnabled(bool flag) { }
        public virtual void SetRenderPriority(RenderPriority priority) { }
        public enum RenderPriority { Normal = 0, High = 1, Low = 2 }
    }

    internal sealed class WebSettingsImpl : WebSettings { }

    public interface IWebResourceRequest : IJavaObject, IDisposable
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
        bool HasGesture { get; }
        string Method { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient() { }
        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request?.Url?.ToString());
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnLoadResource(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient() { }
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
        public virtual void OnReceivedTitle(WebView view, string title) { }
    }

    public class WebView : AbsoluteLayout
    {
        readonly WebSettings settings = new WebSettingsImpl();
        readonly List<string> history = new List<string>();
        WebViewClient client;
        WebChromeClient chromeClient;
        public WebView(Context context) : base(context) { Init(); }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr, bool privateBrowsing) : base(context, attrs, defStyleAttr) { Init(); }
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr) { Init(); }
        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }
        void Init() { Focusable = true; FocusableInTouchMode = true; SetWillNotDraw(false); }
        public virtual WebSettings Settings => settings;
        public virtual string Url { get; private set; }
        public virtual string OriginalUrl { get; private set; }
        public virtual string Title { get; private set; }
        public virtual int Progress { get; private set; }
        // What the view was last asked to show: the data given to LoadData/LoadDataWithBaseURL (null for a URL).
        public string LoadedData { get; private set; }
        public string LoadedMimeType { get; private set; }
        public virtual void SetWebViewClient(WebViewClient client) { this.client = client; }
        public virtual WebViewClient WebViewClient => client;
        public virtual void SetWebChromeClient(WebChromeClient client) { chromeClient = client; }
        public virtual WebChromeClient WebChromeClient => chromeClient;
        public virtual void LoadUrl(string url) => LoadUrl(url, null);
        public virtual void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders) { LoadedData = null; LoadedMimeType = null; Load(url); }
        public virtual void LoadData(string data, string mimeType, string encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);
        public virtual void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            LoadedData = data; LoadedMimeType = mimeType ?? "text/html";
            Load(baseUrl ?? "about:blank");
        }
        void Load(string url)
        {
            Url = url; OriginalUrl = OriginalUrl ?? url; Progress = 0;
            if (history.Count == 0 || history[history.Count - 1] != url) history.Add(url);
            var c = client;
            Post(() =>
            {
                if (Url != url) return;
                c?.OnPageStarted(this, url, null);
                Progress = 100;
                chromeClient?.OnProgressChanged(this, 100);
                c?.OnPageFinished(this, url);
            });
        }
        // A link followed in the page: the client may take it over, else the view loads it (WebView's navigation).
        public void FollowLink(string url) { if (client == null || !client.ShouldOverrideUrlLoading(this, url)) LoadUrl(url); }
        public virtual bool CanGoBack() => history.Count > 1;
        public virtual void GoBack() { if (history.Count > 1) { history.RemoveAt(history.Count - 1); Load(history[history.Count - 1]); } }
        /// <summary>
        /// Forward navigation is absent here: CanGoForward is always false, GoForward does nothing,
        /// and GoBack drops the last history entry. Android's WebView keeps the pages left by going
        /// back, so they can be visited forward again.
        /// </summary>
        public virtual bool CanGoForward() => false;
        public virtual void GoForward() { }
        public virtual void Reload() { if (Url != null) Load(Url); }
        public virtual void StopLoading() { }
        public virtual void ClearCache(bool includeDiskFiles) { }
        public virtual void ClearHistory() { if (history.Count > 1) history.RemoveRange(0, history.Count - 1); }
        public virtual void ClearFormData() { }
        /// <summary>
        /// The object is ignored here and no script runs, so nothing is exposed to pages. Android's
        /// WebView makes the object's annotated methods callable from page scripts under the given
        /// name.
        /// </summary>
        public virtual void AddJavascriptInterface(Java.Lang.Object @object, string name) { }
        /// <summary>
        /// The callback gets null at once, whatever the script. Android's WebView runs the script
        /// in the page and later passes its result to the callback on the UI thread.
        /// </summary>
        public virtual void EvaluateJavascript(string script, IValueCallback resultCallback) { resultCallback?.OnReceiveValue(null); }
        public virtual void Destroy() { client = null; chromeClient = null; }
        public virtual void OnPause() { }
        public virtual void OnResume() { }
        public override bool OnCheckIsTextEditor() => true;
        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));
        }
    }

    public interface IValueCallback : IJavaObject, IDisposable { void OnReceiveValue(Java.Lang.Object value); }
}
