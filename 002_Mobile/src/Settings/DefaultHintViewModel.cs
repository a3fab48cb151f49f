/*
 * Backs the settings list for the default hint: translation, definition or none. Rows follow the
 * fixed order built in the constructor. Saving writes the row's hint into the profile's
 * defaultHint, and selection is worked out by finding that stored hint's position among the items
 * again.
 */
using System;
using Mobile.Core.ViewModel;
using MobileBackend.UserData;
using System.Linq;
using SolvoVia.UserData;
using System.Collections.Generic;
using Mobile.Core.Tools;
using SolvoVia.Common;

namespace Mobile.Settings
{
	public class DefaultHintViewModel
	{
		private List<HintSettingItem> pv_items;

		public int Count
		{
			get { return pv_items.Count; }
		}

		public string GetTitle(IndexPath indexPath)
		{
			return pv_items.ElementAt(indexPath.Row).Title;
		}

		public List<string> GetTitles ()
		{
			return pv_items.Select (a => a.Title).ToList ();
		}

		public string GetImageName(IndexPath indexPath)
		{ 
			return pv_items.ElementAt(indexPath.Row).ImagePath;
		}

		public void SaveDefaultHint(IndexPath indexPath)
		{
			var userProfile = UserProfile.Retrieve ();
			userProfile.defaultHint = pv_items.ElementAt (indexPath.Row).Hint;
			userProfile.Store ();
		}

		public bool IsSelected(IndexPath indexPath)
		{
			UserDefaultHint current = UserProfile.Retrieve ().defaultHint;
			// Projects the items to their hints and looks up the stored hint's position; a hint
			// not in the list gives -1, which matches no row.
			return pv_items
				.Select (item => item.Hint)
				.ToList ()
				.IndexOf (current) == indexPath.Row;
		}

		public DefaultHintViewModel()
		{
			// The order here is row order: 0 is translation, 1 is definition and 2 is none.
			var items = new List<HintSettingItem>();
			items.Add(HintSettingItem.TranslationHintSettingItem());
			items.Add(HintSettingItem.DefinitionHintSettingItem());
			items.Add(HintSettingItem.NoHintSettingItem());
			this.pv_items = items;
		}
	}
}
