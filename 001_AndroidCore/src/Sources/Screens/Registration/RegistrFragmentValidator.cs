/*
 * Validates the text fields of the sign-up, sign-in and forgot-password screens and shows
 * per-field feedback. ScrType picks the rules. Validate decides whether the next button is
 * enabled, while UpdateErrors works out the password error and hands each field to its
 * FieldErrorToggler, which sets the helper text, its colour and the right-hand icon.
 * InitValidatableField wires an EditText so focus changes refresh feedback, text changes re-run
 * Validate and the editor action ends editing. The view fields and ScrType are assigned outside
 * this class, ScrType before CreateErrorToggler, and togglers only take part once added to
 * errorTogglers.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Android.Support.V4.App;
using Android.Support.V7.Widget;

using SolvoVia.Common;

using Mobile.Core.Tools;
using Mobile.Tools;

using Android.Core.Sources.Utils;
using Android.Core.Sources.Utils.Extension;
using Static = Android.Core.Sources.Utils.FontsUtil;


namespace Android.Core.Sources.Screens.Registration
{
    public class RegistrFragmentValidator : RegistrationFrgBase
    {
        public enum ScreenType
        {
            SignUp,
            SignIn,
            Forgot,
        }

        protected TextView nextStepButt;
        protected SwitchCompat policySwitcher;
        protected TextView firstNameErrorTv;
        protected TextView lastNameErrorTv;
        protected TextView emailErrorTv;
        protected TextView passwordErrorTv;
        protected TextView passwordConfirmErrorTv;
        protected EditText firstNameTv;
        protected EditText lastNameTv;
        protected EditText emailTv;
        protected EditText passwordTv;
        protected EditText confirmPasswordTv;
        protected FrameLayout waitProgress;

        /// <summary>
        /// Holds one toggler per field, looked up by its EditText; the capacity matches the five
        /// field types.
        /// </summary>
        protected List<FieldErrorToggler> errorTogglers = new List<FieldErrorToggler> (5);

        protected ScreenType ScrType {get;set;}

        protected void ShowWaitProgress (bool show)
        {
            waitProgress.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Password fields take the error worked out in UpdateErrors, since it depends on both
        /// password fields and the screen. Other fields judge their own text through IsErrorOn.
        /// </summary>
        protected void ToggleConcretFieldError (FieldErrorToggler toggler, bool passwordError, bool start)
        {
            if (toggler.FieldViewType == FieldErrorToggler.FieldType.Password ||
                    toggler.FieldViewType == FieldErrorToggler.FieldType.ConfirmedPassword)
            {
                toggler.ToggleError(passwordError, start);
            }
            else
            {
                toggler.ToggleError(toggler.IsErrorOn(), start);
            }
        }

        /// <summary>
        /// Sign-in only needs a non-empty password, and forgot-password only a valid email. For
        /// sign-up, the password must be non-empty, equal to the confirmation and of valid length,
        /// both names must be filled, and the policy check must pass.
        /// </summary>
        protected bool Validate()
        {
            if (ScrType == ScreenType.SignIn)
            {
                return !TextUtils.IsEmpty(passwordTv.Text);
            }
            else if (ScrType == ScreenType.Forgot)
            {
                return Utils.Utils.IsValidEmail(emailTv.Text);
            }

            // With no policy switch the check passes; with one, it passes only when the agbEnabled
            // setting is on and the switch is checked.
            bool policyChecked = policySwitcher == null || (Application.mobileConfig.registration.agbEnabled && policySwitcher.Checked);

            return !TextUtils.IsEmpty(passwordTv.Text) &&
                passwordTv.Text.Equals(confirmPasswordTv.Text) &&
                !TextUtils.IsEmpty(firstNameTv.Text) &&
                !TextUtils.IsEmpty(lastNameTv.Text)
                && policyChecked
                && PasswordLengthValid (passwordTv);
        }

        /// <summary>
        /// Length is only enforced when requiresCharacterNumber is set. Then 6 to 12 characters
        /// pass inclusive: 5 fails, 6 and 12 pass, and 13 fails.
        /// </summary>
        public static bool PasswordLengthValid (EditText passTv)
        {
            return !Application.mobileConfig.registration.requiresCharacterNumber || (passTv.Text.Length >= 6 && passTv.Text.Length <= 12);
        }

        /// <summary>
        /// Computes one password error flag for the screen and applies it. In sign-up, a mismatch
        /// counts only when the confirmation field itself is being updated and is non-empty. For
        /// example, password "abc123" with confirmation "abc124" gives an error for the
        /// confirmation field, but not in a call with et null. A non-null et must have a toggler in
        /// errorTogglers, otherwise the lookup yields null and the toggle call throws a
        /// NullReferenceException.
        /// </summary>
        protected void UpdateErrors(EditText et, bool start = false)
        {
            bool passFieldHasError = false;
            switch (this.ScrType)
            {
                case ScreenType.SignIn:
                    passFieldHasError = TextUtils.IsEmpty(passwordTv.Text);
                    break;

                case ScreenType.Forgot:
                    passFieldHasError = false;
                    break;

                default:
                    passFieldHasError = TextUtils.IsEmpty(passwordTv.Text)
                        || (et == confirmPasswordTv && !confirmPasswordTv.Text.IsNullOrEmpty() && !passwordTv.Text.Equals(confirmPasswordTv.Text))
                        || !PasswordLengthValid (passwordTv);
                    break;
            }

            if (et != null)
            {
                FieldErrorToggler toggler = errorTogglers.Find((errorToggler) => errorToggler.container.Equals(et));
                ToggleConcretFieldError(toggler, passFieldHasError, start); // Toggle password error also while neither of the password fields is focused, because of different lengths of strings in password and confirmPassword edit texts
            }
            else
            {
                foreach (FieldErrorToggler toggler in errorTogglers)
                {
                    ToggleConcretFieldError(toggler, passFieldHasError, start);
                }
            }
        }

        /// <summary>
        /// Styles one field and hooks its events. passwordTv and confirmPasswordTv must be assigned
        /// first, since the handlers compare against them.
        /// </summary>
        protected void InitValidatableField(EditText et, string hint)
        {
            et.Background.SetColorFilter(Resources.GetColor(Resource.Color.register_edit_text_background_color), PorterDuff.Mode.SrcAtop);

            et.Hint = hint;

            int editTextSize = Resources.GetInteger(Resource.Integer.registr_edittext_size);
            FontsUtil.applyCustomFont (et, FontsUtil.BaufraRegular, null, editTextSize);

            et.FocusChange += (object sender, View.FocusChangeEventArgs args) =>
            {
                // The confirmation's feedback depends on the password, so a focus change on the
                // password refreshes the confirmation first.
                if (et == passwordTv)
                    UpdateErrors(confirmPasswordTv);

                UpdateErrors(et, args.HasFocus);
            };
            // Every keystroke re-runs the full Validate, so the next button tracks the current
            // input on each field.
            et.TextChanged += (a, b) => SetNextButtonEnabled(Validate());
            et.EditorAction += (a, b) =>
            {
                OnEditingEnded(et);
            };
        }

        /// <summary>
        /// Clearing focus fires the FocusChange handler added in InitValidatableField, which
        /// refreshes this field's feedback.
        /// </summary>
        protected virtual void OnEditingEnded(EditText et)
        {
            Utils.Utils.HideKeyboard(et, false);
            et.ClearFocus();
            var toggler = errorTogglers.Find((errorToggler) => errorToggler.container.Equals(et));
            toggler?.IsErrorOn();
        }

        /// <summary>
        /// Enabled state and branding style are always changed together.
        /// </summary>
        protected void SetNextButtonEnabled (bool enabled)
        {
            nextStepButt.Enabled = enabled;
            if (enabled)
            {
                nextStepButt.AddBrandingRoundedFillStyle();
            }
            else
            {
                nextStepButt.AddBrandingRoundedFillDisabledStyle();
            }
        }

        /// <summary>
        /// The toggler copies the current ScrType, so ScrType must be set first. The result is not
        /// added to errorTogglers here.
        /// </summary>
        protected FieldErrorToggler CreateErrorToggler (EditText container, TextView errorTv, FieldErrorToggler.FieldType fieldType)
        {
            Static.SetRegistrationValueFontSize(container);
            Static.SetExamplesFontSize(errorTv);

            return new FieldErrorToggler (container, errorTv, fieldType, this.ScrType);
        }

        /// <summary>
        /// Needs the fragment's view for its context. The dialog can't be cancelled, so OK is the
        /// only way out: it pops the back stack and, on the sign-up screen, starts the sign-in
        /// flow.
        /// </summary>
        protected void ShowP6Dialog (string title, string message)
        {
            new Android.App.AlertDialog.Builder(this.View.Context)
                    .SetTitle(FontsUtil.getFontStyledString(title, FontsUtil.BaufraDemibold))
                    .SetMessage(FontsUtil.getFontStyledString(message, FontsUtil.BaufraRegular))
                    .SetPositiveButton(CommonResources.ButtonText.Ok, (object sender, DialogClickEventArgs args) =>
                    {
                        mActivity.SupportFragmentManager.PopBackStack ();
                        if (ScrType == ScreenType.SignUp)
                            mActivity.StartSigninFlow();
                    })
                    .SetCancelable(false)
                    .Create()
                    .AdjustDialogStyleAndShow(Activity);
        }

        /// <summary>
        /// Passing disable as true turns every given view off; false turns them back on.
        /// </summary>
        protected void DisableField (View[] fields, bool disable)
        {
            foreach (var field in fields)
            {
                field.Enabled = !disable;
            }
        }

        /// <summary>
        /// Only the sign-in screen counts as dark, which selects a different unfocused icon for the
        /// email and password fields.
        /// </summary>
        private static bool IsDarkBackground (ScreenType type)
        {
            return type == ScreenType.SignIn;
        }

        /// <summary>
        /// Owns the feedback for one EditText and its helper TextView. A focused field shows the
        /// neutral message, and an unfocused empty field shows nothing. Otherwise the helper shows
        /// the error or the valid message, with a matching colour and icon.
        /// </summary>
        public class FieldErrorToggler
        {
            public enum FieldType
            {
                FirstName = 0,
                LastName,
                Email,
                Password,
                ConfirmedPassword,
            }

            public FieldType FieldViewType {get;}
            public EditText container;
            private readonly TextView errorTv;

            /// <summary>
            /// Drawable resource ids for the right-hand icon. Name fields leave them at 0, which
            /// Android treats as no icon.
            /// </summary>
            int drawableRightUnfocused, drawableRightFocused, drawableRightCorrect, drawableRightWrong;
            string errorMessage, validMessage, neutralMessage;

            /// <summary>
            /// This default applies only until the public constructor overwrites it.
            /// </summary>
            readonly ScreenType screenType = ScreenType.SignUp;

            FieldErrorToggler (EditText container, TextView errorTv, FieldType type)
            {
                this.container = container;
                this.errorTv = errorTv;
                FieldViewType = type;

            }

            /// <summary>
            /// Screen type is set before InitDrawablesAndMessages because the icon choice depends
            /// on it; the field is then drawn in its initial state.
            /// </summary>
            public FieldErrorToggler (EditText container, TextView errorTv, FieldType type, ScreenType scrType) : this (container, errorTv, type)
            {
                this.screenType = scrType;

                FontsUtil.applyCustomFont(errorTv, FontsUtil.BaufraRegular);
                FontsUtil.applyCustomFont (container, FontsUtil.BaufraRegular);

                InitDrawablesAndMessages();
                ToggleError(false);
            }

            private void InitDrawablesAndMessages()
            {
                switch (FieldViewType)
                {
                    case FieldType.FirstName:
                        // Name and email fields use their label as every message, so only colour,
                        // visibility and icon show the state.
                        errorMessage = validMessage = neutralMessage = Localized.Profile.FirstName;
                        break;
                    case FieldType.LastName:
                        errorMessage = validMessage = neutralMessage = Localized.Profile.LastName;
                        break;
                    case FieldType.Email:
                        errorMessage = validMessage = neutralMessage = Localized.Autorization.SignUp.Email;
                        drawableRightFocused = Resource.Drawable.email_signin_focus;
                        drawableRightUnfocused = RegistrFragmentValidator.IsDarkBackground (screenType) ? Resource.Drawable.email_signin_normal : Resource.Drawable.email_signin_focus;
                        drawableRightCorrect = Resource.Drawable.email_correct;
                        drawableRightWrong = Resource.Drawable.email_wrong;
                        break;
                    case FieldType.Password:

                        RefreshPasswordMessages ();

                        drawableRightFocused = Resource.Drawable.pass_signin_focus;
                        drawableRightUnfocused = RegistrFragmentValidator.IsDarkBackground (screenType) ? Resource.Drawable.pass_signin_normal : Resource.Drawable.pass_signin_focus;
                        drawableRightCorrect = Resource.Drawable.pass_correct;
                        drawableRightWrong = Resource.Drawable.pass_wrong;
                        break;
                    case FieldType.ConfirmedPassword:
                        errorMessage = Localized.Autorization.SignUp.PasswordsDoNotMatch;
                        validMessage = Localized.Autorization.SignUp.PasswordConfirmed;
                        neutralMessage = Localized.Autorization.SignUp.ConfirmPassword;
                        drawableRightUnfocused = RegistrFragmentValidator.IsDarkBackground (screenType) ? Resource.Drawable.pass_signin_normal : Resource.Drawable.pass_signin_focus;
                        drawableRightFocused = Resource.Drawable.pass_signin_focus;
                        drawableRightCorrect = Resource.Drawable.pass_correct;
                        drawableRightWrong = Resource.Drawable.pass_wrong;
                        break;
                }
            }

            /// <summary>
            /// The password error text follows the current length. With requiresCharacterNumber
            /// set, "abc" gives the restrictions text, while a 6-to-12-character password gives the
            /// mismatch text. With the setting off, the mismatch text is always used.
            /// </summary>
            void RefreshPasswordMessages ()
            {
                if (FieldViewType == FieldType.Password)
                {
                    errorMessage = PasswordLengthValid (container) ? Localized.Autorization.SignUp.PasswordsDoNotMatch : Localized.Autorization.SignUp.PasswordRestrictions;
                    validMessage = neutralMessage = Localized.Autorization.SignIn.Password;
                }
            }

            /// <summary>
            /// Refreshes the password messages first so the text matches the current input. A
            /// focused field returns early, so errors never show while the field has focus. Passing
            /// start as true shows the valid state instead of the error.
            /// </summary>
            public void ToggleError (bool on, bool start = false)
            {
                RefreshPasswordMessages ();

                // The hint colour is reset on every call, undoing the transparent hint set while
                // the field was focused.
                container.SetHintTextColor(errorTv.Context.Resources.GetColor(Resource.Color.bronze_dark));

                if (container.HasFocus)
                {
                    errorTv.SetTextColor (Application.Current.Colors.PrimaryCorporate.ToAndroidColor());
                    errorTv.Visibility = ViewStates.Visible;
                    errorTv.Text = neutralMessage;
                    container.SetHintTextColor(errorTv.Context.Resources.GetColor(Resource.Color.transparent));
                    container.SetCompoundDrawablesWithIntrinsicBounds(0 ,0, drawableRightFocused, 0);
                    return;
                }
                container.SetCompoundDrawablesWithIntrinsicBounds(0 ,0, drawableRightUnfocused, 0);

                errorTv.Visibility = ViewStates.Invisible;

                if (TextUtils.IsEmpty(container.Text))
                    return;

                if (on && !start)
                {
                    errorTv.Visibility = ViewStates.Visible;
                    errorTv.SetTextColor(Android.Graphics.Color.ParseColor("#e6625f"));
                    errorTv.Text = errorMessage;
                    container.SetCompoundDrawablesWithIntrinsicBounds(0 ,0, drawableRightWrong, 0);
                }
                else
                {
                    errorTv.Visibility = ViewStates.Visible;
                    errorTv.Text = validMessage;
                    errorTv.SetTextColor(Android.Graphics.Color.ParseColor("#5fc835"));
                    container.SetCompoundDrawablesWithIntrinsicBounds(0 ,0, drawableRightCorrect, 0);
                }
            }

            /// <summary>
            /// Only name and email fields judge themselves: names are in error when empty, and
            /// email when Validator rejects it. Password fields always return false, since their
            /// error comes from UpdateErrors.
            /// </summary>
            public bool IsErrorOn ()
            {
                var text = GetContainerText ();

                switch (FieldViewType)
                {
                    case FieldType.FirstName:
                        return TextUtils.IsEmpty(text);
                    case FieldType.LastName:
                        return TextUtils.IsEmpty(text);
                    case FieldType.Email:
                        return !Validator.IsEmailValid(text);
                }
                return false;
            }

            string GetContainerText()
            {
                return container.Text;
            }
        }
    }
}
