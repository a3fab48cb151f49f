/*
 * Offers British and American English as a single-choice list backed by the user profile. Each
 * entry starts selected when it matches the stored dialect. Choosing an entry clears the other one
 * and stores the new dialect, if a profile exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Mobile.Core;
using Mobile.Core.ViewModel;
using MobileBackend.UserData;
using Mobile.Tools;
using SolvoVia;
using Mobile.Core.Tools;

namespace Mobile.Intro
{
	public class PrefferableEnglishViewModel : ListViewModel<PrefferableEnglisModel>
	{
		public List<PrefferableEnglisModel> PrefferableEnglishModels { get; set; }

		public PrefferableEnglishViewModel()
		{
			var models = new List<PrefferableEnglisModel>();

			var userData = UserProfile.Retrieve();
			// With no stored profile, neither entry starts selected.
			models.Add(new PrefferableEnglisModel(EnglishDialect.British, userData != null && userData.GetEnglishDialect() == EnglishDialect.British));
			models.Add(new PrefferableEnglisModel(EnglishDialect.American, userData != null && userData.GetEnglishDialect() == EnglishDialect.American));
			PrefferableEnglishModels = models;
		}

		public void SelectPrefferableEnglish(int index)
		{
			// Picking the entry that is already selected does nothing, so the dialect is not
			// written again.
			if (PrefferableEnglishModels[index].Selected)
				return;

			for (int i = 0; i < PrefferableEnglishModels.Count; i++)
			{
				// Exactly one entry, the one at index, ends up selected.
				PrefferableEnglishModels[i].Selected = index == i ? true : false;
			}

			var userData = UserProfile.Retrieve();
			if (userData != null)
				UserProfile.SetEnglishDialect(PrefferableEnglishModels[index].EnglishDialect);
		}

		protected override Task<List<PrefferableEnglisModel>> FetchModels()
		{
			// Returns the same list instance, so selection changes show up in the fetched models.
			return Task.FromResult(PrefferableEnglishModels);
		}
	}
}
