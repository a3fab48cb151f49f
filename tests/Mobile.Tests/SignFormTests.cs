/*
 * Runs the sign-in, password-reminder and sign-up view models directly, without screens, on the
 * platform that App.Started sets up once. Submit turns each outcome into one integer: the code of
 * the error the form returned, or SENT when the call reached the network and failed there because
 * the configured server answers nothing. Rows with more than one bad field show which check the
 * form makes first.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.ViewMode.Intro;
using Mobile.Core.ViewModel.Intro;
using Mobile.Intro;
using Mobile.Tools;
using SolvoVia.Web;
using Xunit;
using static Mobile.Tools.SignError.User;

namespace Mobile.Tests
{
    /// <summary>
    /// The checks the sign-in, password-reminder and sign-up screens make before anything is
    /// sent. No server answers, so a form that passes its checks ends in a network error.
    /// </summary>
    public class SignFormTests
    {
        /// <summary>
        /// Stands for a form that got past its checks; Submit returns it only from the network
        /// exception branch.
        /// </summary>
        const int SENT = 0;

        /// <summary>The error code the form stops at, or SENT once it went on to the server.</summary>
        static async Task<int> Submit(Func<Task<Error>> submit)
        {
            await App.Started();
            try
            {
                var error = await submit();
                // A form that neither stops at a check nor throws must still return an error
                // object, and a null one fails the test.
                Assert.NotNull(error);
                return error.Code;
            }
            catch (RpcClientException e) when (e.uiMessage == RpcClientException.UiMessage.NETWORK)
            {
                // Only an RpcClientException with the NETWORK message lands here; any other
                // exception propagates and fails the test.
                return SENT;
            }
        }

        [Theory]
        [InlineData("ann@example.org", "secret1", SENT)]
        [InlineData(null, "secret1", EMPTY_EMAIL_ERROR_CODE)]
        [InlineData("   ", "secret1", EMPTY_EMAIL_ERROR_CODE)]
        [InlineData("", "", EMPTY_EMAIL_ERROR_CODE)]
        [InlineData("ann@example", "secret1", INVALID_EMAIL_ERROR_CODE)]
        [InlineData("ann@exa mple.org", "secret1", INVALID_EMAIL_ERROR_CODE)]
        [InlineData("ann.example.org", "", INVALID_EMAIL_ERROR_CODE)]
        [InlineData("ann@example.org", null, EMPTY_PASSWORD_ERROR_CODE)]
        [InlineData("ann@example.org", "  ", EMPTY_PASSWORD_ERROR_CODE)]
        public async Task SignInStopsAtTheFirstBadField(string email, string password, int expected)
        {
            // Rows such as a malformed email with an empty password expect the email error,
            // showing the email is checked before the password.
            Assert.Equal(expected, await Submit(() => new SigninViewModel(email) { Password = password }.SignIn()));
        }

        [Theory]
        [InlineData("ann@example.org", SENT)]
        [InlineData(null, EMPTY_EMAIL_ERROR_CODE)]
        [InlineData(" ", EMPTY_EMAIL_ERROR_CODE)]
        [InlineData("ann@example", INVALID_EMAIL_ERROR_CODE)]
        public async Task PasswordReminderNeedsAWellFormedEmail(string email, int expected)
        {
            var viewModel = new ForgotPasswordViewModel(email);

            // The same view model is inspected after Remind, because the attempt sets its field
            // state.
            Assert.Equal(expected, await Submit(viewModel.Remind));
            // A refused address also turns the field red.
            Assert.Equal(expected == SENT ? "Images/Controller/Sign/email_signup_normal" : "Images/Controller/Sign/email_wrong",
                viewModel.CurrentTextFieldState.ImagePath);
        }

        [Theory]
        [InlineData("ann@example.org", "secret1", "secret1", null)]
        [InlineData("ann@example.org", "sixsix", "sixsix", null)]
        [InlineData("ann@example.org", "twelve-chars", "twelve-chars", null)]
        [InlineData(null, "secret1", "secret1", SignUpFieldType.Email)]
        [InlineData("ann@example", "secret1", "secret1", SignUpFieldType.Email)]
        [InlineData("ann@example.org", "short", "short", SignUpFieldType.Password)]
        [InlineData("ann@example.org", "thirteen-char", "thirteen-char", SignUpFieldType.Password)]
        [InlineData("ann@example.org", null, null, SignUpFieldType.Password)]
        [InlineData("ann@example.org", "secret1", "secret2", SignUpFieldType.ConfirmPassword)]
        public async Task SignUpMarksTheFirstBadField(string email, string password, string confirmation, SignUpFieldType? expected)
        {
            await App.Started();
            // The password rows pin the accepted length: 6 and 12 characters pass, 5 and 13 are
            // marked, under the length rule the test branding turns on.
            var viewModel = new SignupViewModel(email) { Password = password, PasswordConfirmation = confirmation };
            SignUpFieldType? marked = null;
            // The handler fails if it is raised a second time, so at most one field may ever be
            // marked.
            viewModel.InvalidFieldFound += (sender, args) =>
            {
                Assert.Null(marked);
                marked = args.FieldType;
            };

            // IsValidFields must be true exactly when no field is expected to be marked.
            Assert.Equal(expected == null, viewModel.IsValidFields());
            Assert.Equal(expected, marked);
        }
    }
}
