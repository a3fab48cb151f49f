/*
 * Holds one tutorial page and derives both platform image references from one name: "intro" gives
 * "tut_intro" on Android and "Images/Controller/Chat/intro" on iOS. The description goes through
 * DetectNewLine before it is stored.
 */
using Mobile.Tools;
using static Mobile.Tools.Localized;
using MobileBackend.UserData;

namespace Mobile.Chat
{
	public struct ChatTutorialPageViewItem
	{

		public const string AndroidPrefix = "tut_";

		public readonly string AndroidImageName;
		public readonly string IOSImagePath;
		public readonly string Title;
		public readonly string Description;

		public ChatTutorialPageViewItem(string imageName, string title, string description)
		{
			AndroidImageName = AndroidPrefix + imageName; // IGNORE LOC WARNING
			IOSImagePath = "Images/Controller/Chat/" + imageName; // IGNORE LOC WARNING
			Title = title;
			Description = Mobile.Core.Tools.Extentions.StringExtentions.DetectNewLine(description);
		}
	}
}
