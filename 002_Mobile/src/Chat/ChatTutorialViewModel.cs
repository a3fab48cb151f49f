using System.Linq;
using Mobile.Core.Tools.Extentions;
using MobileBackend.UserData;
using Mobile.ViewModel;

namespace Mobile.Chat
{
	public sealed class ChatTutorialViewModel
	{

		public readonly ChatTutorialPageViewItem[] Items;

		/// <summary>
		/// Gets or sets a value indicating whether the tutorial was shown. Is stored in the user profile
		/// </summary>
		/// <value><c>true</c> if the tutorial is shown; otherwise, <c>false</c>.</value>
		public static bool IsTutorialShown
		{
			get
			{
				// Each get and set loads the stored profile again, and a set writes it back at
				// once.
				return UserProfile.Retrieve().isChatTutorialShown;
			}
			set
			{
				var profile = UserProfile.Retrieve();
				profile.isChatTutorialShown = value;
				profile.Store();
			}
		}

		public ChatTutorialViewModel(string resourcePath)
		{
			// Throws on a null path, since the loader then returns null.
			Items = ChatTutorialXMLLoader.LoadTutorialItems(resourcePath).ToArray();
		}

		public int PageCount
		{
			get { return Items.Length; }
		}
	}
}
