/*
 * Reads and writes the notification switch and time in the user profile, retrieving the profile on
 * each access and storing it on each set. Active is the inverse of the stored disabled flag.
 */
using System;
using MobileBackend.UserData;

namespace Mobile.Settings
{
	public class NotificationTimeViewModel
	{
		public bool IsNotificationActive
		{
			get { return !UserProfile.Retrieve().isUserNotificationDisabled; }
			set
			{
				var userProfile = UserProfile.Retrieve();
				userProfile.isUserNotificationDisabled = !value;
				userProfile.Store();
			}
		}

		public DateTime NotificationTime
		{
			get { return UserProfile.Retrieve().pushNotificationTime.ToUniversalTime(); }
			set
			{
				var userProfile = UserProfile.Retrieve();
				// Stored as UTC, and the getter converts to universal time again, so callers also
				// get UTC back.
				userProfile.pushNotificationTime = value.ToUniversalTime();
				userProfile.Store();
			}
		}
	}
}
