// Stand-in for Xamarin.Android (Mono.Android): Android.Views.InputMethods. Plain: the soft keyboard is not drawn; the
// InputMethodManager records the view it is shown for; BaseInputConnection edits the target TextView's IEditable.
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        ImeNull = 0, Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7, ImeMaskAction = 255,
        ImeFlagNoFullscreen = 33554432, ImeFlagNavigatePrevious = 67108864, ImeFlagNavigateNext = 134217728, ImeFlagNoExtractUi = 268435456,
        ImeFlagNoAccessoryAction = 536870912, ImeFlagNoEnterAction = 1073741824, ImeFlagForceAscii = int.MinValue,
    }
    [Flags]
    public enum ImeFlags
    {
        NoPersonalizedLearning = 16777216, NoFullscreen = 33554432, NavigatePrevious = 67108864, NavigateNext = 134217728, NoExtractUi = 268435456,
        NoAccessoryAction = 536870912, NoEnterAction = 1073741824, ForceAscii = int.MinValue,
    }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum ShowSoftInputResult { UnchangedShown = 0, UnchangedHidden = 1, Shown = 2, Hidden = 3 }

    public class EditorInfo : Java.Lang.Object, IParcelable
    {
        public EditorInfo() { }
        public Android.Text.InputTypes InputType { get; set; }
        public ImeFlags ImeOptions { get; set; }
        public ICharSequence ActionLabel { get; set; }
        public ImeAction ActionId { get; set; }
        public int InitialSelStart { get; set; } = -1;
        public int InitialSelEnd { get; set; } = -1;
        public ICharSequence HintText { get; set; }
        public string PackageName { get; set; }
        public int FieldId { get; set; }
        public string FieldName { get; set; }
        public Bundle Extras { get; set; }
    }

    public interface IInputConnection : IJavaObject, IDisposable
    {
        bool BeginBatchEdit();
        bool EndBatchEdit();
        bool CommitText(ICharSequence text, int newCursorPosition);
        bool DeleteSurroundingText(int beforeLength, int afterLength);
        bool SendKeyEvent(KeyEvent e);
        bool SetSelection(int start, int end);
        bool PerformEditorAction(ImeAction editorAction);
        bool FinishComposingText();
        ICharSequence GetTextBeforeCursorFormatted(int n, GetTextFlags flags);
        ICharSequence GetTextAfterCursorFormatted(int n, GetTextFlags flags);
    }
    [Flags] public enum GetTextFlags { None = 0, WithStyles = 1 }

    // android.view.inputmethod.BaseInputConnection: edits the target's IEditable.
    public class BaseInputConnection : Java.Lang.Object, IInputConnection
    {
        readonly View target;
        public BaseInputConnection(View targetView, bool fullEditor) { target = targetView; }
        /// <summary>
        /// The fullEditor flag is ignored, and the target TextView's EditableText is edited
        /// directly. Android's BaseInputConnection keeps its own placeholder Editable unless a
        /// subclass overrides getEditable.
        /// </summary>
        public virtual Android.Text.IEditable Editable => (target as Android.Widget.TextView)?.EditableText;
        public virtual bool BeginBatchEdit() => false;
        public virtual bool EndBatchEdit() => false;
        public virtual bool CommitText(ICharSequence text, int newCursorPosition)
        {
            var e = Editable; if (e == null) return false;
            int a = Android.Text.Selection.GetSelectionStart(e), b = Android.Text.Selection.GetSelectionEnd(e);
            if (a < 0) a = b = e.Length();
            if (a > b) { var t = a; a = b; b = t; }
            e.Replace(a, b, text ?? new Java.Lang.String(""));
            int pos = newCursorPosition > 0 ? a + (text?.Length() ?? 0) + newCursorPosition - 1 : a + newCursorPosition;
            Android.Text.Selection.SetSelection(e, System.Math.Max(0, System.Math.Min(e.Length(), pos)));
            return true;
        }
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength)
        {
            var e = Editable; if (e == null) return false;
            int a = Android.Text.Selection.GetSelectionStart(e), b = Android.Text.Selection.GetSelectionEnd(e);
            if (a < 0) return false;
            if (a > b) { var t = a; a = b; b = t; }
            int end = System.Math.Min(e.Length(), b + afterLength);
            if (end > b) e.Delete(b, end);
            int start = System.Math.Max(0, a - beforeLength);
            if (start < a) e.Delete(start, a);
            return true;
        }
        public virtual bool SendKeyEvent(KeyEvent e) => target?.DispatchKeyEvent(e) ?? false;
        public virtual bool SetSelection(int start, int end) { var e = Editable; if (e == null) return false; Android.Text.Selection.SetSelection(e, start, end); return true; }
        /// <summary>
        /// This calls the TextView's OnEditorAction and returns true even when the target is not a
        /// TextView. Android's BaseInputConnection instead sends an Enter key down and up.
        /// </summary>
        public virtual bool PerformEditorAction(ImeAction editorAction) { (target as Android.Widget.TextView)?.OnEditorAction(editorAction); return true; }
        public virtual bool FinishComposingText() => true;
        public virtual ICharSequence GetTextBeforeCursorFormatted(int n, GetTextFlags flags)
        {
            var e = Editable; if (e == null) return null;
            int a = System.Math.Max(0, Android.Text.Selection.GetSelectionStart(e));
            return e.SubSequenceFormatted(System.Math.Max(0, a - n), a);
        }
        public virtual ICharSequence GetTextAfterCursorFormatted(int n, GetTextFlags flags)
        {
            var e = Editable; if (e == null) return null;
            int b = System.Math.Max(0, Android.Text.Selection.GetSelectionEnd(e));
            return e.SubSequenceFormatted(b, System.Math.Min(e.Length(), b + n));
        }
    }

    public class InputConnectionWrapper : Java.Lang.Object, IInputConnection
    {
        IInputConnection target;
        /// <summary>
        /// The mutable flag is ignored, so SetTarget always replaces the target. Android throws
        /// SecurityException when an immutable wrapper that already has a target is given a new
        /// one.
        /// </summary>
        public InputConnectionWrapper(IInputConnection target, bool mutable) { this.target = target; }
        public virtual void SetTarget(IInputConnection target) { this.target = target; }
        public virtual bool BeginBatchEdit() => target.BeginBatchEdit();
        public virtual bool EndBatchEdit() => target.EndBatchEdit();
        public virtual bool CommitText(ICharSequence text, int newCursorPosition) => target.CommitText(text, newCursorPosition);
        public virtual bool DeleteSurroundingText(int beforeLength, int afterLength) => target.DeleteSurroundingText(beforeLength, afterLength);
        public virtual bool SendKeyEvent(KeyEvent e) => target.SendKeyEvent(e);
        public virtual bool SetSelection(int start, int end) => target.SetSelection(start, end);
        public virtual bool PerformEditorAction(ImeAction editorAction) => target.PerformEditorAction(editorAction);
        public virtual bool FinishComposingText() => target.FinishComposingText();
        public virtual ICharSequence GetTextBeforeCursorFormatted(int n, GetTextFlags flags) => target.GetTextBeforeCursorFormatted(n, flags);
        public virtual ICharSequence GetTextAfterCursorFormatted(int n, GetTextFlags flags) => target.GetTextAfterCursorFormatted(n, flags);
    }

    // The soft keyboard is not drawn here; the manager records which view it is shown for.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        static InputMethodManager instance;
        internal static InputMethodManager Instance => instance ?? (instance = new InputMethodManager());
        public View ServedView { get; private set; }
        public bool IsAcceptingText => ServedView != null;
        public bool IsActive() => ServedView != null;
        public bool IsActive(View view) => ServedView == view;
        public bool ShowSoftInput(View view, ShowFlags flags) { if (view == null || !view.OnCheckIsTextEditor() && !(view is Android.Widget.TextView)) return false; ServedView = view; return true; }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            if (ServedView == null || (windowToken != null && ServedView.WindowToken != windowToken)) return false;
            ServedView = null; return true;
        }
        /// <summary>
        /// This does nothing, so ServedView stays as it was. Android shows or hides the keyboard
        /// here.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
        public void RestartInput(View view) { }
        public void HideSoftInputFromInputMethod(IBinder token, HideSoftInputFlags flags) => HideSoftInputFromWindow(token, flags);
    }
}
