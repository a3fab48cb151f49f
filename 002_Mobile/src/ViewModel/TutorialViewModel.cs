/*
 * Loads the tutorial pages from the given resource path once, at construction, into a fixed array
 * whose length is the page count.
 */
using Mobile.Core.Model;
using Mobile.Core.Tools.Extentions;
using Mobile.Core.ViewModel;
using Mobile.Tools;
using MobileBackend.UserData;

namespace Mobile.ViewModel
{
	public sealed class TutorialViewModel
	{
		public readonly PageViewItem[] Items;

		public TutorialViewModel(string resourcePath)
		{
			Items = TutorialXMLLoader.LoadTutorialItems (resourcePath).ToArray();
		}

		public int PageCount
		{
			get { return Items.Length; }
		}
	}
}
