/*
 * Loads the user's active notifications and wraps each one in a view model that derives its dialog
 * type and button titles from the notification's buttons. A single button makes an info
 * notification with only an OK title. Otherwise the first two buttons are sorted into positive and
 * negative by their type.
 */
using MobileBackend.UserData;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Mobile.Core.ViewModel.Home
{
	public class UserNotificationsViewModel
	{
		public List<UserNotificationViewModel> Models;

		public bool ShowNotifications
		{
			get{ 
				return Models != null && Models.Count > 0; 
			}
		}

		public string NotificationsCount
		{
			get{
				return Models != null ? Models.Count.ToString () : string.Empty;
			}
		}

		/// <summary>
		/// Models is replaced with an empty list before the await, so during the fetch
		/// ShowNotifications is false and the count reads "0".
		/// </summary>
		public async Task FetchAsync()
		{
			Models = new List<UserNotificationViewModel> ();
			List<UserNotification> userNotificationList = await UserNotification.GetAllActive ();
			for (int i = 0; i < userNotificationList.Count; i++)
			{
				Models.Add (new UserNotificationViewModel(userNotificationList[i]));
			}
		}

	}

	public class UserNotificationViewModel : ViewModel<UserNotification>
	{
		public UserNotificationViewModel (UserNotification userNotification) : base(userNotification) 
		{
		}
		public enum NotificationType
		{
			Info,
			Register
		}

		public NotificationType Type ()
		{
			// Any count other than one, including zero, gives Register.
			return Model.buttons.Length == 1 ? NotificationType.Info : NotificationType.Register;
		}
		public bool ShowCloseButton
		{
			get{ 
			return true; 
			}
		}
		/// <summary>
		/// With two or more buttons, it takes button 0 if that button is of type Register,
		/// otherwise button 1. For example, [Text, Register] gives the second button's name. At
		/// least one button must exist.
		/// </summary>
		public string PositiveButtonTitle ()
		{
			if (Model.buttons.Length == 1)
			{
				return string.Empty;
			}
			return Model.buttons [0].type == UserNotification.NotificationButton.ButtonType.Register  ? Model.buttons [0].name : Model.buttons [1].name;
		}

		public string NegativeButtonTitle ()
		{
			if (Model.buttons.Length == 1)
			{
				return string.Empty;
			}
			// Mirrors PositiveButtonTitle, but selects the button of type Text.
			return Model.buttons [0].type == UserNotification.NotificationButton.ButtonType.Text  ? Model.buttons [0].name : Model.buttons [1].name;
		}

		public string OkButtonTitle ()
		{
			// Only a single-button notification has an OK title.
			if (Model.buttons.Length == 1)
			{
				return Model.buttons [0].name ;
			}
			return string.Empty;
		}

		public string BaufraDescription
		{
			get{ 
				// Wraps the description in a font tag for display as HTML.
				return "<font face=\"baufra\" size=\"4\">" + Model.description + "</font>";
			}
		}
	}
}
