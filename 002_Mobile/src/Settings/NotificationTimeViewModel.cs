using System;
using MobileBackend.UserData;

namespace Mobile.Settings
{
	/// <summary>
	/// Each setter reads the profile, changes one field and stores it at once.
	/// </summary>
	public class NotificationTimeViewModel
	{
		public bool IsNotificationActive
		{
			get { return !UserProfile.Retrieve().isUserNotificationDisabled; }
			set
			{
				var tmp = UserProfile.Retrieve();
				tmp.isUserNotificationDisabled = !value;
				tmp.Store();
			}
		}

		public DateTime NotificationTime
		{
			// The time is stored and returned in UTC; callers convert for display.
			get { return UserProfile.Retrieve().pushNotificationTime.ToUniversalTime(); }
			set
			{
				var tmp = UserProfile.Retrieve();
				tmp.pushNotificationTime = value.ToUniversalTime();
				tmp.Store();
			}
		}
	}
}
