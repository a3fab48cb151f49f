// Stand-in for Xamarin.Android (Mono.Android): Android.Text.Method. Plain: LinkMovementMethod finds the ClickableSpan
// under the touch with the TextView's Layout and clicks it as Android does; key listeners filter the characters they accept.
using System;
using System.Linq;
using Android.Runtime;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject, IDisposable
    {
        void Initialize(TextView widget, ISpannable text);
        bool OnKeyDown(TextView widget, ISpannable text, Keycode keyCode, KeyEvent e);
        bool OnKeyUp(TextView widget, ISpannable text, Keycode keyCode, KeyEvent e);
        bool OnTouchEvent(TextView widget, ISpannable text, MotionEvent e);
        void OnTakeFocus(TextView widget, ISpannable text, FocusSearchDirection direction);
        bool CanSelectArbitrarily();
    }

    public class BaseMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public BaseMovementMethod() { }
        protected BaseMovementMethod(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void Initialize(TextView widget, ISpannable text) { }
        public virtual bool OnKeyDown(TextView widget, ISpannable text, Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(TextView widget, ISpannable text, Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnTouchEvent(TextView widget, ISpannable text, MotionEvent e) => false;
        public virtual void OnTakeFocus(TextView widget, ISpannable text, FocusSearchDirection direction) { }
        public virtual bool CanSelectArbitrarily() => false;
    }

    /// <summary>
    /// Nothing scrolls here. Keys and touches reach the base, which returns false, unlike Android,
    /// where this method scrolls the text.
    /// </summary>
    public class ScrollingMovementMethod : BaseMovementMethod
    {
        static ScrollingMovementMethod instance;
        public ScrollingMovementMethod() { }
        protected ScrollingMovementMethod(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static IMovementMethod Instance => instance ?? (instance = new ScrollingMovementMethod());
    }

    public class ArrowKeyMovementMethod : BaseMovementMethod
    {
        static ArrowKeyMovementMethod instance;
        public static IMovementMethod Instance => instance ?? (instance = new ArrowKeyMovementMethod());
        public override void Initialize(TextView widget, ISpannable text) { Selection.SetSelection(text, 0); }
        public override bool CanSelectArbitrarily() => true;
        /// <summary>
        /// Only a finger lift places the cursor, and arrow keys go unhandled, unlike Android, where
        /// they move it.
        /// </summary>
        public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            if (e.ActionMasked != MotionEventActions.Up || widget.Layout == null) return false;
            int off = widget.GetOffsetForPosition(e.GetX(), e.GetY());
            if (off >= 0) Selection.SetSelection(buffer, off);
            return true;
        }
    }

    public class LinkMovementMethod : ScrollingMovementMethod
    {
        static LinkMovementMethod instance;
        public LinkMovementMethod() { }
        protected LinkMovementMethod(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public static new IMovementMethod Instance => instance ?? (instance = new LinkMovementMethod());
        public override bool CanSelectArbitrarily() => true;
        public override void Initialize(TextView widget, ISpannable text) { Selection.RemoveSelection(text); }
        /// <summary>
        /// Keys are left unhandled, unlike Android, where arrow keys move between links and Enter
        /// clicks the selected one.
        /// </summary>
        public override bool OnTouchEvent(TextView widget, ISpannable buffer, MotionEvent e)
        {
            var action = e.ActionMasked;
            if (action == MotionEventActions.Up || action == MotionEventActions.Down)
            {
                int x = (int)e.GetX() - widget.TotalPaddingLeft + widget.ScrollX;
                int y = (int)e.GetY() - widget.TotalPaddingTop + widget.ScrollY;
                var layout = widget.Layout;
                if (layout != null)
                {
                    int line = layout.GetLineForVertical(y);
                    int off = layout.GetOffsetForHorizontal(line, x);
                    var links = buffer.GetSpans(off, off, Class.FromType(typeof(ClickableSpan)));
                    if (links.Length != 0)
                    {
                        var link = (ClickableSpan)links[0];
                        if (action == MotionEventActions.Up) link.OnClick(widget);
                        else Selection.SetSelection(buffer, buffer.GetSpanStart(link), buffer.GetSpanEnd(link));
                        return true;
                    }
                }
                Selection.RemoveSelection(buffer);
            }
            return base.OnTouchEvent(widget, buffer, e);
        }
    }

    public interface IKeyListener : IJavaObject, IDisposable
    {
        InputTypes InputType { get; }
        bool OnKeyDown(View view, IEditable text, Keycode keyCode, KeyEvent e);
        bool OnKeyUp(View view, IEditable text, Keycode keyCode, KeyEvent e);
        void ClearMetaKeyState(View view, IEditable content, MetaKeyStates states);
    }

    public abstract class BaseKeyListener : Java.Lang.Object, IKeyListener
    {
        public abstract InputTypes InputType { get; }
        public virtual bool OnKeyDown(View view, IEditable content, Keycode keyCode, KeyEvent e)
        {
            int a = Selection.GetSelectionStart(content), b = Selection.GetSelectionEnd(content);
            if (a < 0) a = b = content.Length();
            if (a > b) { var t = a; a = b; b = t; }
            // Backspace removes a single UTF-16 char, unlike Android, which removes a whole code
            // point or emoji and deletes more with Alt or Ctrl.
            if (keyCode == Keycode.Del) { if (a != b) content.Delete(a, b); else if (a > 0) content.Delete(a - 1, a); return true; }
            if (keyCode == Keycode.ForwardDel) { if (a != b) content.Delete(a, b); else if (b < content.Length()) content.Delete(b, b + 1); return true; }
            int c = e.GetUnicodeChar(e.MetaState);
            if (c == 0 || !Accepts((char)c)) return false;
            content.Replace(a, b, (ICharSequence)new Java.Lang.String(((char)c).ToString()));
            return true;
        }
        internal virtual bool Accepts(char c) => true;
        public virtual bool OnKeyUp(View view, IEditable content, Keycode keyCode, KeyEvent e) => false;
        public virtual void ClearMetaKeyState(View view, IEditable content, MetaKeyStates states) { }
    }

    public class TextKeyListener : BaseKeyListener
    {
        static TextKeyListener instance;
        public static TextKeyListener Instance => instance ?? (instance = new TextKeyListener());
        public override InputTypes InputType => InputTypes.ClassText;
    }

    public abstract class NumberKeyListener : BaseKeyListener, IInputFilter
    {
        protected abstract char[] GetAcceptedChars();
        internal override bool Accepts(char c) => GetAcceptedChars().Contains(c);
        public virtual ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var accepted = GetAcceptedChars();
            var s = source.ToString().Substring(start, end - start);
            var kept = new string(s.Where(c => accepted.Contains(c)).ToArray());
            // Kept characters come back as a plain string and lose the source's spans, unlike
            // Android, which copies them over.
            return kept.Length == s.Length ? null : new Java.Lang.String(kept);
        }
    }

    public class DigitsKeyListener : NumberKeyListener
    {
        readonly char[] accepted;
        readonly InputTypes inputType;
        public DigitsKeyListener() : this(false, false) { }
        /// <summary>
        /// Only the character set is enforced, so a second '.' or a sign after the first position
        /// still passes, unlike Android, which strips those.
        /// </summary>
        public DigitsKeyListener(bool sign, bool @decimal)
        {
            accepted = ("0123456789" + (sign ? "-+" : "") + (@decimal ? "." : "")).ToCharArray();
            inputType = InputTypes.ClassNumber | (sign ? InputTypes.NumberFlagSigned : 0) | (@decimal ? InputTypes.NumberFlagDecimal : 0);
        }
        DigitsKeyListener(string accepted) { this.accepted = accepted.ToCharArray(); inputType = InputTypes.ClassText; }
        public static DigitsKeyListener GetInstance() => new DigitsKeyListener();
        public static DigitsKeyListener GetInstance(bool sign, bool @decimal) => new DigitsKeyListener(sign, @decimal);
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted ?? "");
        protected override char[] GetAcceptedChars() => accepted;
        public override InputTypes InputType => inputType;
    }

    public interface ITransformationMethod : IJavaObject, IDisposable
    {
        ICharSequence GetTransformationFormatted(ICharSequence source, View view);
        void OnFocusChanged(View view, ICharSequence sourceText, bool focused, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect);
    }

    public class ReplacementTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        readonly char[] original, replacement;
        protected ReplacementTransformationMethod(char[] original, char[] replacement) { this.original = original; this.replacement = replacement; }
        public virtual ICharSequence GetTransformationFormatted(ICharSequence source, View view)
        {
            if (source == null) return null;
            var chars = source.ToString().ToCharArray();
            for (int i = 0; i < chars.Length; i++) { int k = Array.IndexOf(original, chars[i]); if (k >= 0) chars[i] = replacement[k]; }
            // Returns a plain copy without spans even when nothing is replaced, unlike Android,
            // which then returns the source and otherwise a live view.
            return new Java.Lang.String(new string(chars));
        }
        public virtual void OnFocusChanged(View view, ICharSequence sourceText, bool focused, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect) { }
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        static PasswordTransformationMethod instance;
        public static PasswordTransformationMethod Instance => instance ?? (instance = new PasswordTransformationMethod());
        /// <summary>
        /// Returns a fixed copy of dots, unlike Android, which returns a live view that briefly
        /// shows the last typed character.
        /// </summary>
        public virtual ICharSequence GetTransformationFormatted(ICharSequence source, View view) => source == null ? null : new Java.Lang.String(new string('\u2022', source.Length()));
        public virtual void OnFocusChanged(View view, ICharSequence sourceText, bool focused, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect) { }
    }

    public class HideReturnsTransformationMethod : ReplacementTransformationMethod
    {
        static HideReturnsTransformationMethod instance;
        HideReturnsTransformationMethod() : base(new[] { '\r' }, new[] { '\uFEFF' }) { }
        public static HideReturnsTransformationMethod Instance => instance ?? (instance = new HideReturnsTransformationMethod());
    }

    public class SingleLineTransformationMethod : ReplacementTransformationMethod
    {
        static SingleLineTransformationMethod instance;
        SingleLineTransformationMethod() : base(new[] { '\n', '\r' }, new[] { ' ', '\uFEFF' }) { }
        public static SingleLineTransformationMethod Instance => instance ?? (instance = new SingleLineTransformationMethod());
    }
}
