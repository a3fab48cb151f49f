/*
 * Checks the authentication service's rules through the app's client after the test server is up.
 * Register builds registration data with a new user id and a password made from email, plain
 * password and branding, and asserts the server accepts it. ServerLog reads the server's log file
 * from its data folder, where the tests find the sign-in token written for a new user and the text
 * of outgoing mail. The tests cover emails that differ only in case, the password check, token
 * sign-in, forgotten passwords and the Facebook test account.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MobileBackend.UserData;
using SolvoVia.Authentication;
using SolvoVia.Authentication.Server;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using SolvoVia.Web;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The authentication service's rules, called through the app's client as UserProfile calls it.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// An expression-bodied property, so each use reads the client's shared instance again.
        /// </summary>
        private static IAuthenticationService auth => AuthenticationServiceClient.instance;

        private static async Task<UserProfileData.RegistrationData> Register(string email, string password)
        {
            await TestServer.Started();
            // Password.Create is given the email and the branding as well as the plain text; the
            // login test signs in with a differently cased email and still expects success.
            var registration = new UserProfileData.RegistrationData(UserId.GenerateNew(), TestServer.branding, UserOrigin.Android)
                .SetEmail(email).SetPassword(Password.Create(email, password, TestServer.branding));
            // The local profile is passed along with the registration, as the app itself does.
            Assert.True((await auth.RegisterUser(registration, UserProfile.Retrieve())).success);
            return registration;
        }

        private static async Task<string> ServerLog()
        {
            return File.ReadAllText(Path.Combine((await TestServer.Started()).dataFolder, "server.log"));
        }

        [Fact]
        public async Task TakenEmail_IsNotFree_AndRefusedToAnotherAccount()
        {
            await TestServer.Started();
            // The address is free before registering; after it, a differently cased form is
            // reported taken and refused, so emails are compared without regard to case.
            Assert.True(await auth.CheckEmailIsFree("ann@example.org"));
            await Register("ann@example.org", "secret1");

            var second = await auth.RegisterUser(new UserProfileData.RegistrationData(UserId.GenerateNew(), TestServer.branding, UserOrigin.Android)
                .SetEmail("Ann@Example.org").SetPassword(Password.Create("Ann@Example.org", "other1", TestServer.branding)), UserProfile.Retrieve());

            Assert.False(await auth.CheckEmailIsFree("ANN@example.org"));
            Assert.False(second.success);
            Assert.Equal(AuthApiResult.userAlreadyExistsRegistrationFailMessage, second.errorMessage);
        }

        [Fact]
        public async Task Login_ChecksThePasswordHash()
        {
            var registration = await Register("bob@example.org", "secret2");

            var wrong = await auth.Login("bob@example.org", Password.Create("bob@example.org", "secret3", TestServer.branding), UserProfile.Retrieve());
            var right = await auth.Login("Bob@example.org", Password.Create("Bob@example.org", "secret2", TestServer.branding), UserProfile.Retrieve());

            Assert.False(wrong.success);
            Assert.Equal(AuthApiResult.loginFailMessage, wrong.errorMessage);
            Assert.True(right.success);
            Assert.Equal(registration.userId, right.userId);
        }

        [Fact]
        public async Task TokenLogin_AcceptsOnlyTheTokenTheServerLogged_AsDoesForgotPassword()
        {
            var registration = await Register("cid@example.org", "secret4");
            // Takes the token from the line the server logs for the new user; Groups[1] is the \w+
            // capture after "sign-in token".
            var token = Regex.Match(await ServerLog(), $"New user {registration.userId} cid@example.org: sign-in token (\\w+)").Groups[1].Value;

            // A prefixed token is refused, while the exact logged token signs in as the registered
            // user.
            Assert.False((await auth.TokenLogin("not-" + token, UserProfile.Retrieve())).success);
            Assert.Equal(registration.userId, (await auth.TokenLogin(token, UserProfile.Retrieve())).userId);
            // An unknown address gives the not-found message; for the registered one, the log gets
            // a mail whose link carries the same sign-in token.
            Assert.Equal(AuthApiResult.forgotPasswordUserNotFoundByEmailFailMessage, (await auth.ForgotPassword("nobody@example.org")).errorMessage);
            Assert.True((await auth.ForgotPassword("cid@example.org")).success);
            Assert.Contains($"Mail to cid@example.org: to choose a new password, sign in with the link parameter user={token}", await ServerLog());
        }

        [Fact]
        public async Task FacebookLogin_SignsInOnlyTheTestAccount_TheSameOneEachTime()
        {
            await TestServer.Started();

            // Two sign-ins with the configured test account must give the same user id; any other
            // account id is refused.
            var first = await auth.FacebookLogin(ServerSettings.DEFAULT_FACEBOOK_TEST_ACCOUNT, UserProfile.Retrieve());
            var again = await auth.FacebookLogin(ServerSettings.DEFAULT_FACEBOOK_TEST_ACCOUNT, UserProfile.Retrieve());

            Assert.True(first.success);
            Assert.Equal(first.userId, again.userId);
            Assert.False((await auth.FacebookLogin("someone-else", UserProfile.Retrieve())).success);
        }
    }
}
