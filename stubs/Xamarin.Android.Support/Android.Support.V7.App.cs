// Stand-in for the Xamarin.Android support libraries: Android.Support.V7.App (AppCompatActivity, ActionBar, AlertDialog).
// The action bar and dialogs keep their state; showing them on a screen is the running host's work.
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

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
            => SupportActionBar = toolbar == null ? null : new ToolbarActionBar(toolbar);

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

    // AlertDialog: keeps title, message, view, items and buttons. Once it is shown, GetButton gives the button for a
    // DialogButtonType value; clicking it calls the handler given for it and dismisses the dialog, as Android does.
    public class AlertDialog : AppCompatDialog
    {
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        protected AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

        public string Message { get; private set; }
        public View CustomView { get; private set; }
        public int IconId { get; private set; }
        public Drawable Icon { get; private set; }
        public IList<string> Items { get; private set; }
        public EventHandler<DialogClickEventArgs> ItemsHandler { get; private set; }
        public ListView ListView { get; internal set; }

        public Button GetButton(int whichButton) => IsShowing && buttons.TryGetValue(whichButton, out var button) ? button : null;

        public void SetMessage(string message) => Message = message;
        public void SetMessage(Java.Lang.ICharSequence message) => Message = message?.ToString();
        public void SetView(View view) => CustomView = view;
        public void SetIcon(int resId) { IconId = resId; Icon = null; }
        public void SetIcon(Drawable icon) { Icon = icon; IconId = 0; }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (sender, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            buttons[whichButton] = button;
        }

        public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener)
            => SetButton(whichButton, text, listener == null ? null : (EventHandler<DialogClickEventArgs>)((sender, e) => listener.OnClick(this, e.Which)));

        internal void SetItems(IList<string> items, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            ItemsHandler = handler;
        }

        // Selecting list item `which`, as a tap on it would.
        public void SelectItem(int which)
        {
            ItemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();
            readonly int themeResId;
            bool cancelable = true;
            IDialogInterfaceOnDismissListener dismissListener;
            IDialogInterfaceOnCancelListener cancelListener;
            EventHandler dismissHandler;
            EventHandler cancelHandler;

            public Builder(Context context) : this(context, 0) { }
            public Builder(Context context, int themeResId)
            {
                Context = context;
                this.themeResId = themeResId;
            }

            public Context Context { get; }

            Builder Step(Action<AlertDialog> step) { steps.Add(step); return this; }
            string GetText(int resId) => Context.GetString(resId);

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(Java.Lang.ICharSequence title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(int titleId) => Step(d => d.SetTitle(titleId));
            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
            public Builder SetMessage(Java.Lang.ICharSequence message) => Step(d => d.SetMessage(message));
            public Builder SetMessage(int messageId) => Step(d => d.SetMessage(GetText(messageId)));
            public Builder SetIcon(int iconId) => Step(d => d.SetIcon(iconId));
            public Builder SetIcon(Drawable icon) => Step(d => d.SetIcon(icon));
            public Builder SetView(View view) => Step(d => d.SetView(view));
            public Builder SetView(int layoutResId) => Step(d => d.SetView(d.LayoutInflater.Inflate(layoutResId, null)));
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items, handler));
            public Builder SetItems(Java.Lang.ICharSequence[] items, EventHandler<DialogClickEventArgs> handler)
                => Step(d => d.SetItems(items == null ? null : Array.ConvertAll(items, i => i?.ToString()), handler));
            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(Context.Resources.GetStringArray(itemsId), handler));

            Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)which, text, handler));
            Builder SetButton(DialogButtonType which, string text, IDialogInterfaceOnClickListener listener) => Step(d => d.SetButton((int)which, text, listener));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);
            public Builder SetPositiveButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text?.ToString(), handler);
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, GetText(textId), handler);
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetButton(DialogButtonType.Positive, text, listener);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);
            public Builder SetNegativeButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text?.ToString(), handler);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, GetText(textId), handler);
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetButton(DialogButtonType.Negative, text, listener);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);
            public Builder SetNeutralButton(Java.Lang.ICharSequence text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text?.ToString(), handler);
            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, GetText(textId), handler);
            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetButton(DialogButtonType.Neutral, text, listener);

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { dismissListener = listener; return this; }
            public Builder SetOnDismissListener(EventHandler handler) { dismissHandler = handler; return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener listener) { cancelListener = listener; return this; }
            public Builder SetOnCancelListener(EventHandler handler) { cancelHandler = handler; return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(Context, themeResId);
                foreach (var step in steps)
                    step(dialog);
                dialog.SetCancelable(cancelable);
                if (cancelable)
                    dialog.SetCanceledOnTouchOutside(true);
                if (dismissListener != null)
                    dialog.SetOnDismissListener(dismissListener);
                if (dismissHandler != null)
                    dialog.DismissEvent += dismissHandler;
                if (cancelListener != null)
                    dialog.SetOnCancelListener(cancelListener);
                if (cancelHandler != null)
                    dialog.CancelEvent += cancelHandler;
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
