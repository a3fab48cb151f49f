/*
 * Puts an on-screen keyboard view inside an activity in place of the system keyboard, and types
 * its keys into whatever field the activity reports as focused. The activity must implement
 * IFocusedViewProvider, or no listeners are created. RegisterEditText attaches listeners so that
 * touching or clicking a field shows this view. Key presses reach KeyboardActionListener.OnKey,
 * which edits the focused text or calls the public callbacks. Every state change (skip, answer,
 * continue, restricted keys) rebuilds the layout through reinitKeyboard, which re-applies the
 * allowed-key restriction when it is on.
 */
using Android.App;
using Android.Content;
using Android.InputMethodServices;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Core.Sources.Utils;
using System;
using Android.OS;
using System.Collections.Generic;

namespace Android.Core.Sources.Keyboard
{
    /// <inheritdoc />
    public class CustomKeyboard : BaseKeyboardView
    {
        /// <summary>
        /// 66 and 67 match Android's KEYCODE_ENTER and KEYCODE_DEL, and -1 matches
        /// Keyboard.KEYCODE_SHIFT; the 300-range codes are only understood by OnKey below.
        /// </summary>
        public const int CodeEnter = 66;
        public const int CodeDelete = 67;
        public const int Shift = -1;
        public const int CodeSkipOrAnswer = 300;
        public const int CodeGiveUp = 301;
        public const int CodeMicrophone = 302;
        /** Key value for disabled keys */
        public const int DISABLED_KEY_CODE = -2;

        /// <summary>
        /// The listeners stay null when init returns early, so RegisterEditText then attaches
        /// nulls.
        /// </summary>
        KeyboardActionListener mActionListener;
        ClickListenter mClickListenter;
        FirstOnTouchListener mFirstTouchListener;
        FocusChangeListener mFocusChangeListener;
        OnTouchListener mTouchListener;
        public Action OnMicrophoneClick;
        public Action OnEnterClick;
        public Action OnSkipClick;
        public Action OnGiveUpClick;
        public Action OnShowKeyboard;
        public EventHandler OnCharacterButtonPressed;
        /// <summary>
        /// Remembered so that reinitKeyboard can apply the same restriction again after rebuilding
        /// the layout.
        /// </summary>
        private IEnumerable<char> mKeysToAllow;

        /// <inheritdoc />
        public CustomKeyboard(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            init();
        }

        /// <inheritdoc />
        public CustomKeyboard(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            init();
        }

        void init()
        {
            // The action listener casts Context to IFocusedViewProvider, so nothing is wired up
            // for any other context.
            if (!(Context is IFocusedViewProvider))
            {
                return;
            }

            mActionListener = new KeyboardActionListener(this);
            mTouchListener = new OnTouchListener(this);
            mClickListenter = new ClickListenter(this);
            mFocusChangeListener = new FocusChangeListener(this);
            mFirstTouchListener = new FirstOnTouchListener(this);

            var activity = (Activity)Context;
            // Keeps the system soft keyboard hidden for the whole window, so only this view
            // appears.
            activity.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            reinitKeyboard();
            setOnKeyboardActionListener(mActionListener);
        }

        public void SetSkipModeEnabled(bool enabled)
        {
            // Skips the layout rebuild when the value does not change.
            if (mIsSkipEnabled == enabled)
            {
                return;
            }

            mIsSkipEnabled = enabled;
            reinitKeyboard();
        }

        public bool onBackPressed()
        {
            // Returns true when back was used to close this keyboard, so the caller can stop
            // handling it.
            if (isCustomKeyboardVisible())
            {
                hideCustomKeyboard();
                return true;
            }

            return false;
        }

        public void SkipOrAnswerClick()
        {
            // Skip takes priority; answer and continue are only checked when skip is off.
            if (mIsSkipEnabled)
            {
                OnSkipClick();
            }
            else if (mIsAnswerEnabled || mIsContinueEnabled)
            {
                // The answer key is turned off before OnEnterClick runs, so a second tap does not
                // call it again.
                SetAnswerKeyEnabled(false);
                OnEnterClick();
            }
        }

        public void RestoreKeyboardLayout()
        {
            // The flag is cleared before the rebuild, so reinitKeyboard does not restore the
            // restriction.
            setShowDisabled(false);
            reinitKeyboard();
        }

        /// <summary>
        /// Loads a fresh layout and marks letters a–z and '-' as disabled unless they are allowed.
        /// Allowed keys are lowercased first; with "Ab" the set is {a, b}, so 'c' and '-' get
        /// DISABLED_KEY_CODE. Digits and special keys such as Shift (-1 cast to char) fall outside
        /// the range and stay active. The keyboard is also shown if it is hidden.
        /// </summary>
        public void DisableAllKeysExceptAllowed(IEnumerable<char> keysToAllow)
        {
            mKeysToAllow = keysToAllow;
            var keyboard = new Android.InputMethodServices.Keyboard(Context, Resource.Xml.qwerty_business);
            var c = new HashSet<char>();
            foreach (var key in keysToAllow)
            {
                c.Add(char.ToLower(key));
            }

            foreach (var key in keyboard.Keys)
            {
                var keyChar = (char)key.Codes[0];
                if (!c.Contains(keyChar) && ((keyChar >= 'a') && (keyChar <= 'z') || keyChar == '-'))
                {
                    // OnKey ignores this code, so pressing the key does nothing.
                    key.Codes[0] = DISABLED_KEY_CODE;
                }
            }

            setKeyboard(keyboard);
            setShowDisabled(true);

            if (!isCustomKeyboardVisible())
            {
                showCustomKeyboard(null);
            }
        }

        public void SetAnswerKeyEnabled(bool enabled)
        {
            if (mIsAnswerEnabled != enabled)
            {
                mIsAnswerEnabled = enabled;
                reinitKeyboard();
            }
        }

        public void SetContinueKeyEnabled(bool enabled)
        {
            if (mIsContinueEnabled != enabled)
            {
                mIsContinueEnabled = enabled;
                reinitKeyboard();
            }
        }

        private void reinitKeyboard()
        {
            var keyboard = new Android.InputMethodServices.Keyboard(Context, Resource.Xml.qwerty_business);
            setKeyboard(keyboard);
            if (mShowDisabled)
            {
                // No recursion: DisableAllKeysExceptAllowed loads its own layout and never calls
                // back into reinitKeyboard.
                DisableAllKeysExceptAllowed(mKeysToAllow);
            }
            else
            {
                setShowDisabled(false);
            }
        }

        public void SetOnEnterClick(Action onEnterClick)
        {
            OnEnterClick = onEnterClick;
        }

        public void SetOnShowKeyboardAction(Action onShowKeyboar)
        {
            OnShowKeyboard = onShowKeyboar;
        }

        public bool isCustomKeyboardVisible()
        {
            return Visibility == ViewStates.Visible;
        }

        public void showCustomKeyboard(View v)
        {
            // OnShowKeyboard fires only when the view goes from hidden to visible, not on repeated
            // calls.
            if (Visibility != ViewStates.Visible)
            {
                OnShowKeyboard?.Invoke();
            }

            Visibility = ViewStates.Visible;
            Enabled = true;

            // A null view, as passed from DisableAllKeysExceptAllowed, skips hiding the system
            // keyboard.
            if (v != null)
            {
                ((InputMethodManager)Context.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(v.WindowToken, 0);
            }
        }

        public void hideCustomKeyboard()
        {
            Visibility = ViewStates.Gone;
            Enabled = false;
        }

        public void RegisterEditText(EditText editText)
        {
            editText.OnFocusChangeListener = mFocusChangeListener;
            editText.SetOnClickListener(mClickListenter);
            editText.SetOnTouchListener(mFirstTouchListener);
        }

        private class FocusChangeListener : JavaInnerClasss<CustomKeyboard>, View.IOnFocusChangeListener
        {
            public FocusChangeListener(CustomKeyboard outer) : base(outer)
            {
            }

            public void OnFocusChange(View v, bool hasFocus)
            {
            }
        }

        private class ClickListenter : JavaInnerClasss<CustomKeyboard>, View.IOnClickListener
        {
            public ClickListenter(CustomKeyboard outer) : base(outer)
            {
            }

            public void OnClick(View v)
            {
                ((EditText)v).SetCursorVisible(true);
                Outer.showCustomKeyboard(v);
            }
        }

        private class FirstOnTouchListener : JavaInnerClasss<CustomKeyboard>, View.IOnTouchListener
        {
            public FirstOnTouchListener(CustomKeyboard outer) : base(outer)
            {
            }

            /// <summary>
            /// On the first touch of an unfocused field, InputType is set to Null while the event
            /// is handled. The field then takes focus and places the cursor without asking for the
            /// system keyboard, and the old type is restored afterwards. Once focused, touches go
            /// to OnTouchListener instead. Returning true consumes the event.
            /// </summary>
            public bool OnTouch(View v, MotionEvent e)
            {
                var editText = (EditText)v;
                var hasFocus = editText.IsFocused;

                if (hasFocus)
                {
                    Outer.mTouchListener.OnTouch(v, e);
                }
                else
                {
                    var inputType = editText.InputType;
                    editText.InputType = InputTypes.Null;
                    editText.OnTouchEvent(e);
                    editText.InputType = inputType;
                    editText.SetCursorVisible(true);
                }

                return true;
            }
        }

        private class OnTouchListener : JavaInnerClasss<CustomKeyboard>, View.IOnTouchListener
        {
            public OnTouchListener(CustomKeyboard outer) : base(outer)
            {
            }

            public bool OnTouch(View v, MotionEvent e)
            {
                // Shows this keyboard if it is hidden, then passes the touch on so that cursor
                // placement still works.
                if (!Outer.isCustomKeyboardVisible())
                {
                    Outer.showCustomKeyboard(v);
                }

                v.OnTouchEvent(e);
                return true;
            }
        }

        private class KeyboardActionListener : JavaInnerClasss<CustomKeyboard>, KeyboardView.IOnKeyboardActionListener
        {
            private readonly IFocusedViewProvider mFocusedViewProvider;

            public KeyboardActionListener(CustomKeyboard parrent) : base(parrent)
            {
                mFocusedViewProvider = (IFocusedViewProvider)parrent.Context;
            }

            public void OnKey(Keycode primaryCode, Keycode[] keyCodes)
            {
                var focusCurrent = mFocusedViewProvider.GetFocusedView();
                IEditable editable = focusCurrent.EditableText;
                // SelectionStart is -1 when there is no selection, so it is clamped to 0.
                int start = Math.Max(0, focusCurrent.SelectionStart);

                switch ((int)primaryCode)
                {
                    case DISABLED_KEY_CODE:
                        break;
                    case Shift:
                        // Reads the shift key's own toggle state, so each tap flips the view's
                        // shifted flag to match.
                        var keyboard = Outer.GetKeyboard();
                        var keyShift = keyboard.Keys[keyboard.ShiftKeyIndex];
                        Outer.setShifted(keyShift.On);
                        break;
                    case CodeDelete:
                        Outer.OnCharacterButtonPressed?.Invoke(Outer, EventArgs.Empty);
                        // Deletes the single character before the cursor; with the cursor at 0
                        // nothing changes.
                        if (editable != null && start > 0)
                        {
                            editable.Delete(start - 1, start);
                        }
                        break;
                    case CodeEnter:
                        Outer.OnEnterClick();
                        break;
                    case CodeSkipOrAnswer:
                        Outer.SkipOrAnswerClick();
                        break;
                    case CodeGiveUp:
                        Outer.OnGiveUpClick();
                        break;
                    case CodeMicrophone:
                        Outer.OnMicrophoneClick();
                        break;
                    default:
                        Outer.OnCharacterButtonPressed?.Invoke(Outer, EventArgs.Empty);
                        // Selection and text are read again after the event handler runs, so the
                        // insert uses their current values.
                        start = Math.Max(0, focusCurrent.SelectionStart);
                        editable = focusCurrent.EditableText;
                        var clickedSymbol = Java.Lang.Character.ToString((char)primaryCode);
                        editable.Insert(start, Outer.isShifted() ? clickedSymbol.ToUpper() : clickedSymbol);
                        // Shift lasts for one character: after "a" is inserted as "A", the next
                        // key is lowercase again.
                        Outer.setShifted(false);
                        break;
                }
            }

            /// <summary>
            /// The remaining keyboard events are not used.
            /// </summary>
            public void OnPress(Keycode primaryCode)
            {
            }

            public void OnRelease(Keycode primaryCode)
            {
            }

            public void OnText(Java.Lang.ICharSequence text)
            {
            }

            public void SwipeDown()
            {
            }

            public void SwipeLeft()
            {
            }

            public void SwipeRight()
            {
            }

            public void SwipeUp()
            {
            }
        }
    }
}
