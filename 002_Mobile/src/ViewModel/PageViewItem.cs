/*
 * One tutorial page, holding a title, a description with its line breaks detected, and an image
 * name adjusted for each platform.
 */
using Mobile.Core.Tools.Extentions;

namespace Mobile.ViewModel
{
	public struct PageViewItem
	{
		public const string AndroidPrefix = "tut_";
		public readonly string AndroidImageName;
		public readonly string IOSImagePath;

		public readonly string Title;
		public readonly string Description;

		public PageViewItem (string imageName, string title, string description)
		{
			// For example, "welcome" becomes "tut_welcome" on Android and
			// "Images/Controller/Sign/Tutorial/welcome" on iOS.
			AndroidImageName = AndroidPrefix + imageName;
			IOSImagePath = "Images/Controller/Sign/Tutorial/" + imageName;
			Title = title;
			Description = description.DetectNewLine();
		}
	}
}
