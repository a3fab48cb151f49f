/*
 * Lists one personal-dictionary sort option for each LearningItemSortingType. Each option starts
 * with the sort type and order stored in the user profile. Picking the selected option again
 * reverses its order, and picking another one moves the selection there. ApplySorting writes the
 * selected option's type and order back to the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Tools;
using Mobile.Core.ViewModel;
using static Mobile.Tools.Localized.Home;
using MobileBackend.DictionaryApi;

namespace Mobile.Home
{
    public class PersonalDictionarySortViewModel : ListViewModel<PersonalDictionarySortByItem>
    {
        public List<PersonalDictionarySortByItem> SortByModels { get; set; }

        protected override Task<List<PersonalDictionarySortByItem>> FetchModels()
        {
            // The list is built once and later fetches return the same instances, so selections
            // made in memory survive a refresh.
            if (SortByModels == null)
            {
                SortByModels = new List<PersonalDictionarySortByItem>();
                foreach(var sortType in (LearningItemSortingType[])Enum.GetValues(typeof(LearningItemSortingType)))
                {
                    SortByModels.Add(PersonalDictionarySortByItem.Create(sortType));
                }
            }
            return Task.FromResult(SortByModels);
        }

        /// <summary>
        /// Valid only after FetchModels has built the list.
        /// </summary>
        public int SortByModelsCount { get { return SortByModels.Count; } }

        /// <summary>
        /// If no option is selected yet, selected is null and the chosen item simply becomes
        /// selected. Switching options keeps each option's own order. For example, tapping a
        /// selected ascending option makes it descending.
        /// </summary>
        public void SelectItem(PersonalDictionarySortByItem item)
        {
            var selected = SortByModels.FirstOrDefault(x => x.Selected);
            if (selected == item)
            {
                // Reverse current sort order.
                selected.SortingOrder = selected.SortingOrder == SortingOrder.ASCENDING
                                        ? SortingOrder.DESCENDING
                                        : SortingOrder.ASCENDING;
            }
            else
            {
                // Select new sort type
                for (var i = 0; i < SortByModels.Count; i++)
                {
                    var model = SortByModels[i];
                    model.Selected = false;
                }
                item.Selected = true;
            }
        }

        public void SelectItem(IndexPath indexPath)
        {
            SelectItem(GetModel(indexPath));
        }

        /// <summary>
        /// Needs exactly one selected option; it reads the first one it finds.
        /// </summary>
        public void ApplySorting()
        {
            var selected = SortByModels.FirstOrDefault(x => x.Selected);
            MobileBackend.UserData.UserProfile.SetLearningItemSorting(selected.Type, selected.SortingOrder);
        }
    }

    public class PersonalDictionarySortByItem
    {
        public string Title { get; set; }
        public bool Selected { get; set; }
        public SortingOrder SortingOrder { get; set; }
        public LearningItemSortingType Type { get; private set; }

        /// <summary>
        /// Only the stored sort type starts selected, but every option starts with the stored
        /// order.
        /// </summary>
        public static PersonalDictionarySortByItem Create(LearningItemSortingType type)
        {
            return new PersonalDictionarySortByItem
            {
                Title = GetTitle(type),
                Type = type,
                Selected = MobileBackend.UserData.UserProfile.Retrieve().learningItemSorting.sortBy == type,
                SortingOrder = MobileBackend.UserData.UserProfile.Retrieve().learningItemSorting.order
            };
        }

        /// <summary>
        /// Sort types without a case here get an empty title.
        /// </summary>
        private static string GetTitle(LearningItemSortingType type)
        {
            switch (type)
            {
                case LearningItemSortingType.ADDED_DATE:
                    return PersonalDictionary.Date;
                case LearningItemSortingType.LEARNING_PROGRESS:
                    return PersonalDictionary.LearningProgress;
                case LearningItemSortingType.ALPHABETICALLY:
                    return PersonalDictionary.Alphabetic;
            }

            return string.Empty;
        }
    }
}
