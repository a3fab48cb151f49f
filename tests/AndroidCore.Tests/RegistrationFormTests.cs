/*
 * Builds the registration validator over real EditText and TextView pairs on the running app's
 * current activity, then reads its verdict: Validate for the next button, or a field's label after
 * UpdateErrors. Each case makes a fresh Form inside Host.Run after Device.Start, so the activity
 * exists and the branding Device writes is loaded, which asks for the terms and a password of 6 to
 * 12 characters. The cases pin the length bounds, the name and confirmation checks, and what
 * sign-in and the password reminder leave out.
 */
using System.Collections.Generic;
using Android.App;
using Android.Core.Sources.Screens.Registration;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Mobile.Tools;
using Xunit;
using static Android.Core.Sources.Screens.Registration.RegistrFragmentValidator;

namespace AndroidCore.Tests
{
    /// <summary>
    /// What the sign-up, sign-in and password-reminder screens decide on their own before anything
    /// is sent: whether the next button is enabled, and the label under a password field.
    /// </summary>
    public class RegistrationFormTests
    {
        /// <summary>The validator of the registration screens, over fields made on the running app's screen.</summary>
        sealed class Form : RegistrFragmentValidator
        {
            /// <summary>
            /// Keeps each field with the label its error toggler drives, so Label can find both by
            /// field type.
            /// </summary>
            readonly Dictionary<FieldErrorToggler.FieldType, (EditText field, TextView label)> fields = new Dictionary<FieldErrorToggler.FieldType, (EditText, TextView)>();

            /// <summary>
            /// A null termsAccepted leaves policySwitcher unset, and the SignUp case with "sixsix"
            /// expects the button still to be enabled then; true or false builds a switch already
            /// in that state.
            /// </summary>
            public Form(ScreenType type, string firstName, string lastName, string email, string password, string confirmation, bool? termsAccepted)
            {
                ScrType = type;
                firstNameTv = Field(FieldErrorToggler.FieldType.FirstName, firstName);
                lastNameTv = Field(FieldErrorToggler.FieldType.LastName, lastName);
                emailTv = Field(FieldErrorToggler.FieldType.Email, email);
                passwordTv = Field(FieldErrorToggler.FieldType.Password, password);
                confirmPasswordTv = Field(FieldErrorToggler.FieldType.ConfirmedPassword, confirmation);
                if (termsAccepted.HasValue)
                    policySwitcher = new SwitchCompat(Host.CurrentActivity) {Checked = termsAccepted.Value};
            }

            /// <summary>
            /// Makes the field and its label on the current activity and adds a toggler for them to
            /// errorTogglers; the constructor calls this for all five types, so the name fields
            /// exist on sign-in too.
            /// </summary>
            EditText Field(FieldErrorToggler.FieldType type, string text)
            {
                var field = new EditText(Host.CurrentActivity) {Text = text};
                var label = new TextView(Host.CurrentActivity);
                fields[type] = (field, label);
                errorTogglers.Add(CreateErrorToggler(field, label, type));
                return field;
            }

            /// <summary>
            /// Read afresh each time, so Validate sees whatever the fields hold at that moment.
            /// </summary>
            public bool NextEnabled => Validate();

            /// <summary>The label under a field once it is checked, as when it loses the focus; null when none shows.</summary>
            public string Label(FieldErrorToggler.FieldType type)
            {
                // Runs the check a field gets on losing the focus, which sets its label's text and
                // visibility.
                UpdateErrors(fields[type].field);
                // A label that is not Visible counts as no label, whatever text it still holds.
                return fields[type].label.Visibility == ViewStates.Visible ? fields[type].label.Text : null;
            }
        }

        /// <summary>
        /// SignIn needs only a password: a malformed address with "x" is enabled, a good address
        /// with none is not. Forgot needs only a valid address and ignores the password. SignUp:
        /// "sixsix" (6) and "twelve-chars" (12) pass, "short" (5) and "thirteen-char" (13) fail, as
        /// do a mismatched confirmation, either empty name or an unchecked switch.
        /// </summary>
        [Theory]
        [InlineData(ScreenType.SignIn, "", "", "not an address", "x", "", null, true)]
        [InlineData(ScreenType.SignIn, "", "", "ann@example.org", "", "", null, false)]
        [InlineData(ScreenType.Forgot, "", "", "ann@example.org", "", "", null, true)]
        [InlineData(ScreenType.Forgot, "", "", "ann.example.org", "secret1", "", null, false)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "secret1", "secret1", true, true)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "sixsix", "sixsix", null, true)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "twelve-chars", "twelve-chars", true, true)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "short", "short", true, false)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "thirteen-char", "thirteen-char", true, false)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "secret1", "secret2", true, false)]
        [InlineData(ScreenType.SignUp, "Ann", "", "ann@example.org", "secret1", "secret1", true, false)]
        [InlineData(ScreenType.SignUp, "", "Lee", "ann@example.org", "secret1", "secret1", true, false)]
        [InlineData(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", "secret1", "secret1", false, false)]
        public void TheNextButtonIsEnabledOnlyForACompleteForm(ScreenType type, string firstName, string lastName, string email, string password, string confirmation, bool? termsAccepted, bool enabled)
        {
            // Starts the app once for the run; later calls return at once.
            Device.Start();
            Assert.Equal(enabled, Host.Run(() => new Form(type, firstName, lastName, email, password, confirmation, termsAccepted).NextEnabled));
        }

        [Fact]
        public void ThePasswordLabelsSayWhatIsWrong()
        {
            Device.Start();
            // Always a complete sign-up with the terms accepted, so only the password and its
            // confirmation change the label.
            string Label(string password, string confirmation, FieldErrorToggler.FieldType type) =>
                Host.Run(() => new Form(ScreenType.SignUp, "Ann", "Lee", "ann@example.org", password, confirmation, true).Label(type));

            // Five characters are below the minimum, so the password's label gives the
            // restrictions.
            Assert.Equal(Localized.Autorization.SignUp.PasswordRestrictions, Label("short", "", FieldErrorToggler.FieldType.Password));
            // A valid password shows the field's caption rather than no label.
            Assert.Equal(Localized.Autorization.SignIn.Password, Label("secret1", "", FieldErrorToggler.FieldType.Password));
            Assert.Equal(Localized.Autorization.SignUp.PasswordsDoNotMatch, Label("secret1", "secret2", FieldErrorToggler.FieldType.ConfirmedPassword));
            Assert.Equal(Localized.Autorization.SignUp.PasswordConfirmed, Label("secret1", "secret1", FieldErrorToggler.FieldType.ConfirmedPassword));
            // With an empty confirmation the confirmation's label is hidden, so Label returns
            // null.
            Assert.Null(Label("secret1", "", FieldErrorToggler.FieldType.ConfirmedPassword));
        }
    }
}
