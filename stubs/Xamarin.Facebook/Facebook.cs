// Stand-in for Xamarin.Facebook.Android (Core and Login): Xamarin.Facebook and Xamarin.Facebook.Login.
// Plain: no Facebook app or network; the login manager reports the outcome of a login straight to
// the registered callback. Which outcome that is, is decided in LoginManager.NextLoginOutcome only:
// a success with an access token for the test account named by the setting
// SOLVOVIA_FACEBOOK_TEST_ACCOUNT (default facebook-test-user), the one the replacement server signs in.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Xamarin.Facebook
{
    public static class FacebookSdk
    {
        public static void SdkInitialize(Context applicationContext)
        {
        }
    }

    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException()
        {
        }

        public FacebookException(string message) : base(message)
        {
        }
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create()
        {
            return new CallbackManagerImpl();
        }

        private sealed class CallbackManagerImpl : Java.Lang.Object, ICallbackManager
        {
            // No Facebook activity is ever started, so no activity result belongs to Facebook.
            public bool OnActivityResult(int requestCode, int resultCode, Intent data)
            {
                return false;
            }
        }
    }

    public sealed class AccessToken : Java.Lang.Object
    {
        public AccessToken(string token, string userId)
        {
            Token = token;
            UserId = userId;
        }

        public string Token { get; }
        public string UserId { get; }
    }
}

namespace Xamarin.Facebook.Login
{
    public sealed class LoginResult : Java.Lang.Object
    {
        public LoginResult(AccessToken accessToken, ICollection<string> recentlyGrantedPermissions, ICollection<string> recentlyDeniedPermissions)
        {
            AccessToken = accessToken;
            RecentlyGrantedPermissions = recentlyGrantedPermissions;
            RecentlyDeniedPermissions = recentlyDeniedPermissions;
        }

        public AccessToken AccessToken { get; }
        public ICollection<string> RecentlyGrantedPermissions { get; }
        public ICollection<string> RecentlyDeniedPermissions { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        private static readonly LoginManager instance = new LoginManager();

        private IFacebookCallback callback;

        protected LoginManager()
        {
        }

        public static LoginManager Instance => instance;

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            this.callback = callback;
        }

        public void LogOut()
        {
        }

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            LoginResult result = NextLoginOutcome(activity, permissions);
            if (result == null)
            {
                callback?.OnCancel();
            }
            else
            {
                callback?.OnSuccess(result);
            }
        }

        public const string DefaultTestAccount = "facebook-test-user";

        /// <summary>
        /// The single place that decides how a login ends (null would mean the user cancelled it): the
        /// test account signs in, its access token being the account's name, with the permissions asked for.
        /// </summary>
        private static LoginResult NextLoginOutcome(Activity activity, ICollection<string> permissions)
        {
            string account = Environment.GetEnvironmentVariable("SOLVOVIA_FACEBOOK_TEST_ACCOUNT");
            if (string.IsNullOrWhiteSpace(account))
                account = DefaultTestAccount;
            return new LoginResult(new AccessToken(account, account), new List<string>(permissions ?? new string[0]), new List<string>());
        }
    }
}
