/*
 * Lists the user's badges, loaded from the stored profile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileBackend.UserData.Gamification;
using MobileBackend.UserData;
using Mobile.Core.Tools;
using Mobile.ViewModel;
using Mobile.Tools;

namespace Mobile.Core.ViewModel.Statistics
{
	using Badge = MobileBackend.UserData.Gamification.Badge;

	public class BadgesListViewModel : ListViewModel<Badge, BadgeViewModel>
	{
		protected override Task<List<Badge>> FetchModels()
		{
			// Copies the profile's badges into a new list on a background task, so the caller gets
			// a snapshot of the profile's badge collection.
			return Task.Factory.StartNew (() => {
				
				return new List<Badge>(UserProfile.Retrieve().badges);
			});
		}

        const int kBadgesCount = 6;
    }
}
