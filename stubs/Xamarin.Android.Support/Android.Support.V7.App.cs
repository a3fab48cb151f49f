// Stand-in for the Xamarin.Android support libraries: Android.Support.V7.App (AppCompatActivity, ActionBar, AlertDialog).
// The action bar keeps its state (and shows/hides its toolbar); AlertDialog builds its content as the framework's does.
namespace Android.Support.V7.App
{
    using System;
    using System.Collections.Generic;
    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.Views;
    using Android.Widget;
    using Android.Support.V4.App;

    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity() { }

        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// Only wraps the toolbar. AppCompat also puts the activity's title on it, sends its menu
        /// clicks to the activity, and throws if the window already has its own action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
            => SupportActionBar = toolbar == null ? null : new ToolbarActionBar(toolbar);

        /// <summary>
        /// Always returns true and records nothing. AppCompat hands the feature to its delegate and
        /// returns whether the window accepted it.
        /// </summary>
        public bool SupportRequestWindowFeature(int featureId) => true;
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        public const int DisplayUseLogo = 1;
        public const int DisplayShowHome = 2;
        public const int DisplayHomeAsUp = 4;
        public const int DisplayShowTitle = 8;
        public const int DisplayShowCustom = 16;

        protected ActionBar() { }

        public bool IsShowing { get; private set; } = true;
        public int DisplayOptions { get; set; } = DisplayShowHome | DisplayShowTitle;
        /// <summary>
        /// Title and Subtitle are only stored, also on a ToolbarActionBar. Android's toolbar action
        /// bar writes them through to the toolbar's own title and subtitle.
        /// </summary>
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Drawable HomeAsUpIndicator { get; private set; }
        public int HomeAsUpIndicatorRes { get; private set; }
        public bool ShowHideAnimationEnabled { get; private set; }

        public virtual void Show() => IsShowing = true;
        public virtual void Hide() => IsShowing = false;

        void SetDisplayOption(int option, bool enabled) => DisplayOptions = enabled ? DisplayOptions | option : DisplayOptions & ~option;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => SetDisplayOption(DisplayHomeAsUp, showHomeAsUp);
        public void SetDisplayShowHomeEnabled(bool showHome) => SetDisplayOption(DisplayShowHome, showHome);
        public void SetDisplayShowTitleEnabled(bool showTitle) => SetDisplayOption(DisplayShowTitle, showTitle);
        public void SetDisplayShowCustomEnabled(bool showCustom) => SetDisplayOption(DisplayShowCustom, showCustom);
        public void SetHomeAsUpIndicator(Drawable indicator) { HomeAsUpIndicator = indicator; HomeAsUpIndicatorRes = 0; }
        public void SetHomeAsUpIndicator(int resId) { HomeAsUpIndicatorRes = resId; HomeAsUpIndicator = null; }
        public void SetShowHideAnimationEnabled(bool enabled) => ShowHideAnimationEnabled = enabled;
    }

    // The action bar SetSupportActionBar makes: it shows and hides its toolbar.
    sealed class ToolbarActionBar : ActionBar
    {
        public ToolbarActionBar(Android.Support.V7.Widget.Toolbar toolbar) { Toolbar = toolbar; }

        public Android.Support.V7.Widget.Toolbar Toolbar { get; }

        public override void Show()
        {
            base.Show();
            Toolbar.Visibility = ViewStates.Visible;
        }

        public override void Hide()
        {
            base.Hide();
            Toolbar.Visibility = ViewStates.Gone;
        }
    }

    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    // AlertDialog (support): as the framework's, its content (title, message, items, custom view, buttons with the
    // framework ids) is built when it is created; a button's click runs its handler and dismisses the dialog.
    public class AlertDialog : AppCompatDialog
    {
        internal readonly Android.App.AlertController Alert;

        protected AlertDialog(Context context) : this(context, 0) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { Alert = new Android.App.AlertController(this); }

        public ListView ListView => Alert.ListView;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Alert.InstallContent();
        }

        internal override void OnTitleChanged(string title) => Alert.SetTitle(title);

        public Button GetButton(int whichButton) => Alert.GetButton(whichButton);

        public void SetMessage(string message) => Alert.SetMessage(message);
        public void SetMessage(Java.Lang.ICharSequence message) => Alert.SetMessage(message?.ToString());
        public void SetView(View view) => Alert.SetView(view);
        public void SetIcon(int resId) => Alert.IconId = resId;
        public void SetIcon(Drawable icon) => Alert.Icon = icon;
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Alert.SetButton(whichButton, text, handler);
        public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener) => Alert.SetButton(whichButton, text, Android.App.AlertParams.Handler(listener));

        public class Builder : Java.Lang.Object
        {
            readonly Android.App.AlertParams p;
            readonly int themeResId;

            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId)
            {
                p = new Android.App.AlertParams(context);
                this.themeResId = themeResId;
            }

            public Context Context => p.Context;

            Builder Step(Action<Android.App.AlertController> step) { p.Add(step); return this; }
            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => Step(a => a.SetButton((int)which, text, handler));

            public Builder SetTitle(string title) => Step(a => a.Dialog.SetTitle(title));
            public Builder SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
            public Builder SetTitle(int titleId) => SetTitle(p.Text(titleId));
            public Builder SetMessage(string message) => Step(a => a.SetMessage(message));
            public Builder SetMessage(Java.Lang.ICharSequence message) => SetMessage(message?.ToString());
            public Builder SetMessage(int messageId) => SetMessage(p.Text(messageId));
            public Builder SetIcon(int iconId) => Step(a => a.IconId = iconId);
            public Builder SetIcon(Drawable icon) => Step(a => a.Icon = icon);
            public Builder SetView(View view) => Step(a => a.SetView(view));
            public Builder SetView(int layoutResId) => Step(a => a.SetView(layoutResId));
            public Builder SetCancelable(bool cancelable) { p.Cancelable = cancelable; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { p.SetItems(items, handler); return this; }
            public Builder SetItems(Java.Lang.ICharSequence[] items, EventHandler<DialogClickEventArgs> handler) => SetItems(items == null ? null : Array.ConvertAll(items, i => i?.ToString()), handler);
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => SetItems(Context.Resources.GetStringArray(itemsId), handler);
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { p.SetSingleChoiceItems(items, checkedItem, handler); return this; }
            public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler) { p.SetMultiChoiceItems(items, checkedItems, handler); return this; }
            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { p.SetAdapter(adapter, handler); return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetPositiveButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(text?.ToString(), handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(p.Text(textId), handler);
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Android.App.AlertParams.Handler(listener));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNegativeButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(text?.ToString(), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(p.Text(textId), handler);
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Android.App.AlertParams.Handler(listener));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);
            public Builder SetNeutralButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(text?.ToString(), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNeutralButton(p.Text(textId), handler);
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, Android.App.AlertParams.Handler(listener));

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { p.DismissListener = listener; return this; }
            public Builder SetOnDismissListener(EventHandler handler) { p.DismissHandler = handler; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { p.CancelListener = listener; return this; }
            public Builder SetOnCancelListener(EventHandler handler) { p.CancelHandler = handler; return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, themeResId);
                p.Apply(dialog.Alert);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
