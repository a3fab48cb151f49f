/*
 * A labeled registration input made from an inflated layout with a label, an edit text and a click
 * overlay. InitValidatableField sets the hint and wires focus and text events. The label shows
 * while the field is focused or non-empty, and losing focus runs Validator and updates IsValid,
 * which raises OnValidityChange only when the result flips. SetClick turns the field into a
 * tappable, non-editable control through the overlay, and this container, not the child edit text,
 * saves and restores the text.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Core.Sources.Utils;

namespace Android.Core.Sources.Widgets
{
    public class RegEditText : FrameLayout
    {

        /// <summary>
        /// Returns an error message for invalid text; null or empty means the text is valid.
        /// </summary>
        public delegate string ValidateField(String text);
        public Action OnValidityChange;

        public TextView mLabel { get; private set; }
        public EditText mEditText { get; private set; }
        private View mClickOverlay;
        private bool isValid = false;

        public ValidateField Validator;

        private string mHint;
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            private set
            {
                // OnValidityChange fires only when the value actually changes.
                if (value != isValid)
                {
                    isValid = value;
                    if (OnValidityChange != null)
                    {
                        OnValidityChange();
                    }
                }
                isValid = value;
            }
        }


        public RegEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public RegEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        protected override IParcelable OnSaveInstanceState()
        {
            var bundle = new Bundle();

            // Always call superclass's saved instance state
            bundle.PutParcelable("superState", base.OnSaveInstanceState());
            // The inner edit text has SaveEnabled off, so its text survives only through this
            // bundle entry.
            bundle.PutString("mEditText", mEditText.Text);
            return bundle;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is Bundle bundle)
            {
                var savedState = bundle.GetParcelable("superState") as IParcelable;

                // Always call super class restore instance state
                base.OnRestoreInstanceState(savedState);
                // State that is not a Bundle is ignored, so nothing is restored from it.
                mEditText.Text = bundle.GetString("mEditText");
            }
        }

        public void SetText(String text)
        {
            mEditText.Text = text;
            // Assigns the backing field directly, so text set here does not raise
            // OnValidityChange.
            isValid = Validate();
        }

        public override bool PerformClick()
        {
            // Clicks are routed to the overlay, so only handlers added through SetClick receive
            // them.
            return mClickOverlay.PerformClick();
        }

        public void SetClick(EventHandler click)
        {
            mClickOverlay.Visibility = ViewStates.Visible;
            // Each call adds another click handler and another long-click handler. The overlay
            // becomes visible and the edit text unfocusable so touches land on the overlay, and
            // long clicks are passed on to the edit text.
            mClickOverlay.Click += click;
            mClickOverlay.LongClick += (a, b) =>
            {
                mEditText.PerformLongClick();
            };
            mEditText.Focusable = false;
            mEditText.FocusableInTouchMode = false;
        }

        private void Initialize()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.reg_dit_text, this, true);
            mLabel = FindViewById<TextView>(Resource.Id.label);
            mLabel.Visibility = ViewStates.Invisible;
            mEditText = FindViewById<EditText>(Resource.Id.edit_text);
            // Turns off the child's own state saving; OnSaveInstanceState stores the text instead.
            mEditText.SaveEnabled = false;
            mClickOverlay = FindViewById(Resource.Id.click_overlay);
        }

        public void InitValidatableField(String hint)
        {
            mHint = hint;
            mLabel.Text = hint;
            mEditText.Background.SetColorFilter(Resources.GetColor(Resource.Color.light_grey), PorterDuff.Mode.SrcAtop);
            mEditText.Hint = hint;
            int size = Resources.GetInteger(Resource.Integer.registr_edittext_size);
            FontsUtil.applyCustomFont(mEditText, FontsUtil.BaufraRegular, null, size);
            FontsUtil.applyCustomFont(mLabel, FontsUtil.BaufraRegular);

            // On focus loss the label visibility is updated before Validate changes the label
            // text, so the hint set there still shows the previous label text.
            mEditText.FocusChange += (object sender, View.FocusChangeEventArgs args) =>
            {
                this.SetLabelVisibility(args.HasFocus);
                if (!args.HasFocus)
                {
                    IsValid = Validate();
                }
            };
            mEditText.TextChanged += (a, b) =>
            {
                this.SetLabelVisibility(true);
            };
        }

        public Boolean Validate()
        {
            // Without a Validator, any text counts as valid.
            String error = Validator != null ? Validator(mEditText.Text) : null;
            if (!String.IsNullOrEmpty(error))
            {
                // An error turns the label red and replaces its text; success turns it green and
                // restores the hint.
                mLabel.SetTextColor(Resources.GetColor(Resource.Color.red));
                mLabel.Text = error;
            }
            else
            {
                mLabel.SetTextColor(Resources.GetColor(Resource.Color.green));
                mLabel.Text = mHint;
            }
            return String.IsNullOrEmpty(error);
        }

        private void SetLabelVisibility(bool hasFocus)
        {
            // The label hides only when the field is unfocused and empty, and its text then moves
            // into the hint so the same words stay on screen. Example: an unfocused, empty field
            // whose label still holds the hint shows that hint inside the field.
            bool invisible = !hasFocus && String.IsNullOrEmpty(mEditText.Text);
            mLabel.Visibility = invisible ? ViewStates.Invisible : ViewStates.Visible;
            mEditText.Hint = invisible ? mLabel.Text : "";
        }
    }
}
