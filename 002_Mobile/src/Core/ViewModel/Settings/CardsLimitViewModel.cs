/*
 * Offers the choices for the maximum number of cards in a practice session and reads and stores
 * the chosen limit on the user profile.
 */
using MobileBackend.UserData;
using MobileBackend.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile.Core.ViewModel.Settings
{
    public class CardsLimitViewModel
    {

        public List<int> CardsCount
        {
            get
            {
                // The stored limit is added when it is not one of the preset steps, and the list
                // is then sorted. For example, 12 gives 0, 5, 10, 12, 15 … 50.
                var cardsCount = new List<int> { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50 };
                if (!cardsCount.Contains(maxCardsLimit))
                {
                    cardsCount.Add(maxCardsLimit);
                }
                cardsCount.Sort();
                return cardsCount;
            }
        }

        public int maxCardsLimit
        {
            get
            {
                 return  UserProfile.Retrieve().maxExercisesInPracticeSession;
            }
            // The setter writes the value to the retrieved profile and persists it with Store.
            set
            {
                var userProfile = UserProfile.Retrieve();
                userProfile.maxExercisesInPracticeSession = value;
                userProfile.Store();
            }
        }
    }
}
