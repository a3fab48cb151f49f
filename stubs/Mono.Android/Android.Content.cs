// Stand-in for Xamarin.Android (Mono.Android): Android.Content. Context is abstract as in Android; ContextWrapper hands
// every call to its base context (Android.App.ContextImpl when none was attached). Intent keeps its extras in a Bundle.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";
        public const string WifiService = "wifi";
        public const string WindowService = "window";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract Context ApplicationContext { get; }
        public abstract ApplicationInfo ApplicationInfo { get; }
        public abstract AssetManager Assets { get; }
        public abstract ContentResolver ContentResolver { get; }
        public abstract PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract Resources Resources { get; }
        public abstract Resources.Theme Theme { get; }
        public abstract Looper MainLooper { get; }
        public abstract Java.IO.File FilesDir { get; }
        public abstract Java.IO.File CacheDir { get; }
        public abstract Java.IO.File ExternalCacheDir { get; }

        public abstract Java.IO.File GetExternalFilesDir(string type);
        public abstract Java.IO.File GetDir(string name, FileCreationMode mode);
        public abstract Java.IO.File GetDatabasePath(string name);
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);
        public abstract void SetTheme(int resid);

        public abstract void StartActivity(Intent intent);
        public abstract void StartActivity(Intent intent, Bundle options);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public abstract ComponentName StartService(Intent service);
        public abstract bool StopService(Intent service);
        public abstract void SendBroadcast(Intent intent);
        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);
        public abstract void UnregisterReceiver(BroadcastReceiver receiver);
        public abstract Permission CheckSelfPermission(string permission);
        public abstract Permission CheckCallingOrSelfPermission(string permission);

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public ICharSequence GetTextFormatted(int resId) => Resources.GetTextFormatted(resId);
        public string GetText(int resId) => Resources.GetText(resId);
        public Drawable GetDrawable(int id) => Resources.GetDrawable(id, Theme);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id, Theme);
        public ColorStateList GetColorStateList(int id) => Resources.GetColorStateList(id, Theme);

        public TypedArray ObtainStyledAttributes(int[] attrs) => Theme.ObtainStyledAttributes(attrs);
        public TypedArray ObtainStyledAttributes(int resid, int[] attrs) => Theme.ObtainStyledAttributes(resid, attrs);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => Theme.ObtainStyledAttributes(set, attrs, 0, 0);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => Theme.ObtainStyledAttributes(set, attrs, defStyleAttr, defStyleRes);
    }

    public class ContextWrapper : Context
    {
        Context baseContext;

        public ContextWrapper(Context @base) { baseContext = @base; }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Android attaches the base context when the system creates the component; until the host does, a
        // process-wide ContextImpl stands in.
        public Context BaseContext => baseContext ?? ContextImpl.Default;

        protected virtual void AttachBaseContext(Context @base)
        {
            if (baseContext != null) throw new IllegalStateException("Base context already set");
            baseContext = @base;
        }

        // The host attaches the base context when it creates the component (Android.App.Host).
        internal void Attach(Context @base) => AttachBaseContext(@base);

        public override Context ApplicationContext => BaseContext.ApplicationContext;
        public override ApplicationInfo ApplicationInfo => BaseContext.ApplicationInfo;
        public override AssetManager Assets => BaseContext.Assets;
        public override ContentResolver ContentResolver => BaseContext.ContentResolver;
        public override PackageManager PackageManager => BaseContext.PackageManager;
        public override string PackageName => BaseContext.PackageName;
        public override Resources Resources => BaseContext.Resources;
        public override Resources.Theme Theme => BaseContext.Theme;
        public override Looper MainLooper => BaseContext.MainLooper;
        public override Java.IO.File FilesDir => BaseContext.FilesDir;
        public override Java.IO.File CacheDir => BaseContext.CacheDir;
        public override Java.IO.File ExternalCacheDir => BaseContext.ExternalCacheDir;

        public override Java.IO.File GetExternalFilesDir(string type) => BaseContext.GetExternalFilesDir(type);
        public override Java.IO.File GetDir(string name, FileCreationMode mode) => BaseContext.GetDir(name, mode);
        public override Java.IO.File GetDatabasePath(string name) => BaseContext.GetDatabasePath(name);
        public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => BaseContext.GetSharedPreferences(name, mode);
        public override void SetTheme(int resid) => BaseContext.SetTheme(resid);

        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);
        public override void StartActivity(Intent intent, Bundle options) => BaseContext.StartActivity(intent, options);
        public override ComponentName StartService(Intent service) => BaseContext.StartService(service);
        public override bool StopService(Intent service) => BaseContext.StopService(service);
        public override void SendBroadcast(Intent intent) => BaseContext.SendBroadcast(intent);
        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BaseContext.RegisterReceiver(receiver, filter);
        public override void UnregisterReceiver(BroadcastReceiver receiver) => BaseContext.UnregisterReceiver(receiver);
        public override Permission CheckSelfPermission(string permission) => BaseContext.CheckSelfPermission(permission);
        public override Permission CheckCallingOrSelfPermission(string permission) => BaseContext.CheckCallingOrSelfPermission(permission);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context pkg, string cls) : this(pkg?.PackageName, cls) { }
        public ComponentName(Context pkg, Class cls) : this(pkg?.PackageName, cls?.Name) { Type = cls?.Type; }
        public ComponentName(Context pkg, Type cls) : this(pkg?.PackageName, cls?.FullName) { Type = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
        public string ShortClassName => ClassName != null && PackageName != null && ClassName.StartsWith(PackageName + ".") ? ClassName.Substring(PackageName.Length) : ClassName;
        // The .NET type the component was named by, when known.
        public Type Type { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public override string ToString() => "ComponentInfo{" + FlattenToString() + "}";
        public override bool Equals(object obj) => obj is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => (PackageName + "/" + ClassName).GetHashCode();
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        FromBackground = 0x4,
        DebugLogResolution = 0x8,
        ExcludeStoppedPackages = 0x10,
        IncludeStoppedPackages = 0x20,
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x8000000,
        ClearTop = 0x4000000,
        ForwardResult = 0x2000000,
        PreviousIsTop = 0x1000000,
        ExcludeFromRecents = 0x800000,
        BroughtToFront = 0x400000,
        ResetTaskIfNeeded = 0x200000,
        LaunchedFromHistory = 0x100000,
        ClearWhenTaskReset = 0x80000,
        NewDocument = 0x80000,
        NoUserAction = 0x40000,
        ReorderToFront = 0x20000,
        NoAnimation = 0x10000,
        ClearTask = 0x8000,
        TaskOnHome = 0x4000,
        RetainInRecents = 0x2000,
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4,
        EnableWriteAheadLogging = 8,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionAnswer = "android.intent.action.ANSWER";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        Bundle extras;
        List<string> categories;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Context packageContext, Class cls) { Component = new ComponentName(packageContext, cls); }
        public Intent(string action, Android.Net.Uri uri, Context packageContext, Type type) : this(packageContext, type) { Action = action; Data = uri; }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component; Package = o.Package;
            if (o.categories != null) categories = new List<string>(o.categories);
            if (o.extras != null) extras = new Bundle(o.extras);
        }
        public Intent(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string Action { get; set; }
        public virtual Android.Net.Uri Data { get; private set; }
        public virtual string DataString => Data?.ToString();
        public virtual string Type { get; private set; }
        public virtual ActivityFlags Flags { get; private set; }
        public virtual ComponentName Component { get; private set; }
        public virtual string Package { get; private set; }
        public virtual ICollection<string> Categories => categories;
        public virtual Bundle Extras => extras == null ? null : new Bundle(extras);

        public virtual Intent SetAction(string action) { Action = action; return this; }
        public virtual Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public virtual Intent SetType(string type) { Type = type; Data = null; return this; }
        public virtual Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public virtual Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public virtual Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public virtual Intent SetComponent(ComponentName component) { Component = component; return this; }
        public virtual Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public virtual Intent SetClass(Context packageContext, Class cls) { Component = new ComponentName(packageContext, cls); return this; }
        public virtual Intent SetClassName(Context packageContext, string className) { Component = new ComponentName(packageContext, className); return this; }
        public virtual Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }
        public virtual Intent SetPackage(string packageName) { Package = packageName; return this; }
        public virtual Intent AddCategory(string category) { (categories ??= new List<string>()).Add(category); return this; }
        public virtual bool HasCategory(string category) => categories != null && categories.Contains(category);
        public virtual void RemoveCategory(string category) => categories?.Remove(category);

        Bundle Put() => extras ??= new Bundle();
        public virtual Intent PutExtra(string name, string value) { Put().PutString(name, value); return this; }
        public virtual Intent PutExtra(string name, string[] value) { Put().PutStringArray(name, value); return this; }
        public virtual Intent PutExtra(string name, bool value) { Put().PutBoolean(name, value); return this; }
        public virtual Intent PutExtra(string name, int value) { Put().PutInt(name, value); return this; }
        public virtual Intent PutExtra(string name, int[] value) { Put().PutIntArray(name, value); return this; }
        public virtual Intent PutExtra(string name, long value) { Put().PutLong(name, value); return this; }
        public virtual Intent PutExtra(string name, float value) { Put().PutFloat(name, value); return this; }
        public virtual Intent PutExtra(string name, double value) { Put().PutDouble(name, value); return this; }
        public virtual Intent PutExtra(string name, char value) { Put().PutChar(name, value); return this; }
        public virtual Intent PutExtra(string name, ICharSequence value) { Put().PutCharSequence(name, value); return this; }
        public virtual Intent PutExtra(string name, IParcelable value) { Put().PutParcelable(name, value); return this; }
        public virtual Intent PutExtra(string name, Bundle value) { Put().PutBundle(name, value); return this; }
        public virtual Intent PutExtras(Bundle extras) { Put().PutAll(extras); return this; }
        public virtual Intent PutExtras(Intent src) { if (src.extras != null) Put().PutAll(src.extras); return this; }
        public virtual Intent PutStringArrayListExtra(string name, IList<string> value) { Put().PutStringArrayList(name, value); return this; }
        public virtual Intent ReplaceExtras(Bundle extras) { this.extras = extras == null ? null : new Bundle(extras); return this; }
        public virtual void RemoveExtra(string name) => extras?.Remove(name);
        public virtual bool HasExtra(string name) => extras != null && extras.ContainsKey(name);

        public virtual string GetStringExtra(string name) => extras?.GetString(name);
        public virtual string[] GetStringArrayExtra(string name) => extras?.GetStringArray(name);
        public virtual IList<string> GetStringArrayListExtra(string name) => extras?.GetStringArrayList(name);
        public virtual ICharSequence GetCharSequenceExtra(string name) => extras?.GetCharSequence(name);
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public virtual int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public virtual int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);
        public virtual long GetLongExtra(string name, long defaultValue) => extras == null ? defaultValue : extras.GetLong(name, defaultValue);
        public virtual float GetFloatExtra(string name, float defaultValue) => extras == null ? defaultValue : extras.GetFloat(name, defaultValue);
        public virtual double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);
        public virtual char GetCharExtra(string name, char defaultValue) => extras == null ? defaultValue : extras.GetChar(name, defaultValue);
        public virtual Java.Lang.Object GetParcelableExtra(string name) => extras?.GetParcelable(name);
        public virtual Bundle GetBundleExtra(string name) => extras?.GetBundle(name);

        public static Intent CreateChooser(Intent target, ICharSequence title) => CreateChooser(target, title?.ToString());
        public static Intent CreateChooser(Intent target, string title)
        {
            var intent = new Intent("android.intent.action.CHOOSER");
            intent.PutExtra(ExtraIntent, target);
            if (title != null) intent.PutExtra(ExtraTitle, title);
            return intent;
        }

        public virtual Intent CloneFilter() => new Intent { Action = Action, Data = Data, Type = Type, Component = Component, Package = Package, categories = categories == null ? null : new List<string>(categories) };
        public override string ToString() => "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "") + (Component != null ? " cmp=" + Component.FlattenToString() : "") + " }";
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();
        readonly List<string> schemes = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public IntentFilter(string action, string dataType) { AddAction(action); AddDataType(dataType); }
        public IntentFilter(IntentFilter o) { actions.AddRange(o.actions); categories.AddRange(o.categories); schemes.AddRange(o.schemes); Priority = o.Priority; }

        public int Priority { get; set; }
        public void AddAction(string action) { if (!actions.Contains(action)) actions.Add(action); }
        public void AddCategory(string category) { if (!categories.Contains(category)) categories.Add(category); }
        public void AddDataScheme(string scheme) { if (!schemes.Contains(scheme)) schemes.Add(scheme); }
        /// <summary>
        /// Drops the type, so an IntentFilter built with a data type never records it. Android's
        /// IntentFilter.addDataType stores the MIME type for matching and throws
        /// MalformedMimeTypeException on a malformed one.
        /// </summary>
        public void AddDataType(string type) { }
        public int CountActions() => actions.Count;
        public string GetAction(int index) => actions[index];
        public bool HasAction(string action) => action != null && actions.Contains(action);
        public bool MatchAction(string action) => HasAction(action);
        public bool HasCategory(string category) => categories.Contains(category);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void OnReceive(Context context, Intent intent);

        public int ResultCode { get; set; }
        public string ResultData { get; set; }
        public bool IsInitialStickyBroadcast { get; internal set; }
        public bool IsOrderedBroadcast { get; internal set; }
        /// <summary>
        /// Does nothing in this stub. On Android, abortBroadcast sets the abort flag, which stops
        /// an ordered broadcast from reaching later receivers.
        /// </summary>
        public void AbortBroadcast() { }
        /// <summary>
        /// Hands out a new, unattached PendingResult on every call. Android returns the receiver's
        /// single pending result and detaches it from the receiver.
        /// </summary>
        public PendingResult GoAsync() => new PendingResult();

        public sealed class PendingResult : Java.Lang.Object
        {
            /// <summary>
            /// Empty in this stub. On Android, finish tells the system that the broadcast is
            /// handled, so the next receiver or the caller can proceed.
            /// </summary>
            public void Finish() { }
        }
    }

    public interface IDialogInterface : IJavaObject, IDisposable
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject, IDisposable
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnMultiChoiceClickListener : IJavaObject, IDisposable
    {
        void OnClick(IDialogInterface dialog, int which, bool isChecked);
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject, IDisposable
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject, IDisposable
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnShowListener : IJavaObject, IDisposable
    {
        void OnShow(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
        public int Which { get; }
        public bool IsChecked { get; }
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public enum DialogInterfaceButton
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public interface ISharedPreferences : IJavaObject, IDisposable
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ICollection<string> GetStringSet(string key, ICollection<string> defValues);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : IJavaObject, IDisposable
    {
        void Apply();
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutStringSet(string key, ICollection<string> values);
        ISharedPreferencesEditor Remove(string key);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : IJavaObject, IDisposable
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public class ClipData : Java.Lang.Object, IParcelable
    {
        readonly List<Item> items = new List<Item>();

        /// <summary>
        /// Adds the item even when it is null. Android's ClipData constructor throws
        /// NullPointerException for a null item.
        /// </summary>
        public ClipData(ICharSequence label, string[] mimeTypes, Item item) { Label = label?.ToString(); MimeTypes = mimeTypes; items.Add(item); }
        public ClipData(string label, string[] mimeTypes, Item item) { Label = label; MimeTypes = mimeTypes; items.Add(item); }

        public string Label { get; }
        public string[] MimeTypes { get; }
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new[] { "text/plain" }, new Item(text));
        public static ClipData NewPlainText(ICharSequence label, ICharSequence text) => NewPlainText(label?.ToString(), text?.ToString());

        public class Item : Java.Lang.Object
        {
            public Item(string text) { Text = text; }
            public Item(ICharSequence text) { Text = text?.ToString(); }
            public Item(Intent intent) { Intent = intent; }
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public string Text { get; }
            public Intent Intent { get; }
            public Android.Net.Uri Uri { get; }
            /// <summary>
            /// Falls back to Uri.ToString and Intent.ToString. Android's coerceToText tries to read
            /// text content from a Uri and writes an Intent out as an intent URI.
            /// </summary>
            public string CoerceToText(Context context) => Text ?? Uri?.ToString() ?? Intent?.ToString() ?? "";
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        ClipData primaryClip;

        public virtual ClipData PrimaryClip
        {
            get => primaryClip;
            // Accepts null and fires PrimaryClipChanged at once on the caller's thread. Android's
            // setPrimaryClip rejects a null clip and reaches listeners through the system
            // clipboard service.
            set { primaryClip = value; PrimaryClipChanged?.Invoke(this, EventArgs.Empty); }
        }
        public virtual bool HasPrimaryClip => primaryClip != null;
        public virtual string Text
        {
            // Returns only the first item's Text, so a clip whose first item holds a Uri or Intent
            // gives null. Android's getText coerces that item to text.
            get => primaryClip != null && primaryClip.ItemCount > 0 ? primaryClip.GetItemAt(0).Text : null;
            set => PrimaryClip = ClipData.NewPlainText(null, value);
        }
        public event EventHandler PrimaryClipChanged;
    }

    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";
        public const string SchemeAndroidResource = "android.resource";

        protected ContentResolver() { }
        /// <summary>
        /// The context argument is ignored.
        /// </summary>
        public ContentResolver(Context context) { }

        public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
        {
            // Only file URIs, or URIs with no scheme, open as local files. Anything else,
            // including content and android.resource URIs, throws. Android resolves those schemes
            // through content providers and resources.
            if (uri?.Scheme == SchemeFile || (uri != null && uri.Scheme == null))
                return System.IO.File.OpenRead(uri.Path);
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri)
        {
            if (uri?.Scheme == SchemeFile || (uri != null && uri.Scheme == null))
                return System.IO.File.Create(uri.Path);
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        /// <summary>
        /// Always returns null. Android asks the content provider for the URI's MIME type.
        /// </summary>
        public string GetType(Android.Net.Uri url) => null;
        /// <summary>
        /// Does nothing, so registered observers are never told of a change. Android notifies the
        /// observers registered for that URI.
        /// </summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer) { }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string name) : base(name) { }
    }

    public class ReceiverCallNotAllowedException : Java.Lang.RuntimeException
    {
        public ReceiverCallNotAllowedException() { }
        public ReceiverCallNotAllowedException(string message) : base(message) { }
    }

    // Xamarin.Android's component attributes (they feed AndroidManifest.xml).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool DirectBootAware { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
        public string DataHost { get; set; }
        public string[] DataHosts { get; set; }
        public string DataMimeType { get; set; }
        public string[] DataMimeTypes { get; set; }
        public string DataPath { get; set; }
        public string[] DataPaths { get; set; }
        public string DataPathPattern { get; set; }
        public string[] DataPathPatterns { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public string DataPort { get; set; }
        public string[] DataPorts { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public int Priority { get; set; }
    }
}

namespace Android.Views
{
    // Xamarin.Android declares ContextThemeWrapper in Android.Views (android.view.ContextThemeWrapper); Activity derives from it.
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        Android.Content.Res.Resources.Theme theme;
        int themeResource;

        public ContextThemeWrapper() : base(null) { }
        public ContextThemeWrapper(Android.Content.Context @base, int themeResId) : base(@base) { themeResource = themeResId; }
        public ContextThemeWrapper(Android.Content.Context @base, Android.Content.Res.Resources.Theme theme) : base(@base) { this.theme = theme; }
        protected ContextThemeWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override Android.Content.Res.Resources.Theme Theme
        {
            get
            {
                if (theme == null)
                {
                    // Builds a fresh theme from Resources and applies only themeResource, with no
                    // default theme when it is 0. Android's ContextThemeWrapper first copies the
                    // base context's theme into the new one and picks a default theme resource
                    // when none was set.
                    theme = Resources.NewTheme();
                    if (themeResource != 0) theme.ApplyStyle(themeResource, true);
                }
                return theme;
            }
        }

        public override void SetTheme(int resid)
        {
            themeResource = resid;
            // Discards the current theme, including one passed to the constructor, so the next
            // Theme read rebuilds it from resid alone. Android instead applies the new style to
            // the existing theme, and only when resid differs from the current one.
            theme = null;
        }

        public virtual int ThemeResId => themeResource;

        Android.Views.LayoutInflater inflater;

        // As on Android, a themed context has its own layout inflater, made for this context.
        public override Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return inflater ??= Android.Views.LayoutInflater.Create(this);
            return base.GetSystemService(name);
        }
        /// <summary>
        /// Empty in this stub, so the override configuration is never applied. Android stores it,
        /// throws IllegalStateException if it was already set or if resources were already created,
        /// and uses it when it builds this context's resources.
        /// </summary>
        public virtual void ApplyOverrideConfiguration(Android.Content.Res.Configuration overrideConfiguration) { }
    }
}
