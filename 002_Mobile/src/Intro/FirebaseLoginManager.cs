/*
 * Handles sign-in from a link token. SetToken stores the token, TokenLoginNeeded reports whether
 * one is pending, and LoginViaToken uses it. After any attempt the token is cleared, whether it
 * succeeded, failed or threw. A successful login sets NeedsResourceDownloading so later steps know
 * resources must be fetched.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Mobile.Tools;
using MobileBackend.UserData;

namespace Mobile.Intro
{
	/// <summary>
	/// <para>Manager class for handling firebase login process.</para>
	/// </summary>
	public static class FirebaseLoginManager
	{
		/// <summary>
		/// Set to true after a successful token login.
		/// </summary>
		public static bool NeedsResourceDownloading;

		public static string USER_KEY = "user";

		/// <summary>
		/// token that is passed when link is open.
		/// </summary>
		static string token = null;

		/// <summary>
		/// True only while a non-empty token is waiting to be used.
		/// </summary>
		public static bool TokenLoginNeeded => !string.IsNullOrEmpty(FirebaseLoginManager.token);

		/// <summary>
		/// Login with link token set by SetToken
		/// </summary>
		/// <returns>Task</returns>
		public static async Task<Error> LoginViaToken()
		{
			try
			{
				var signResult = await UserProfile.TokenLogin(token);
				// Cleared before the result is checked, so a failed token is never retried
				// automatically.
				token = null;
				if (signResult.success)
				{
					NeedsResourceDownloading = true;
					return null;
				}
				else if (signResult.errorMessage != null)
				{
					// A server message becomes a specific error. Any other failure falls through
					// to the generic LoginFailed.
					return SignError.Create(signResult.errorMessage);
				} 
			}
			catch (Exception e)
			{
				token = null;
				Debug.WriteLine("Exception while logging via token, {0}", e);
			}

			return SignError.User.LoginFailed;
		}

		public static void CancelTokenLogin() => token = null;

		public static void SetToken(string linkToken) => token = linkToken;


		public static bool ShouldShowReloginAlert => UserProfile.Retrieve().isLoggedIn;
		/// <summary>
		/// Anonymous accounts get a different alert text from registered ones.
		/// </summary>
		public static string GetLogoutMessage() => UserProfile.Retrieve().registrationData.isAnonymous ?
			Localized.Profile.TokenSignAnonymAlertMessage : Localized.Profile.TokenSignAlertMessage;
	}
}
