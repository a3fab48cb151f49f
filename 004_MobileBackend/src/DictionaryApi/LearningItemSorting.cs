/*
 * Holds a fixed sort key and direction for learning items; the parameterless constructor defaults
 * to alphabetical, ascending.
 */
namespace MobileBackend.DictionaryApi
{
    public class LearningItemSorting
    {
        public readonly LearningItemSortingType sortBy;
        public readonly SortingOrder order;

        public LearningItemSorting()
        {
            this.sortBy = LearningItemSortingType.ALPHABETICALLY;
            this.order = SortingOrder.ASCENDING;
        }

        public LearningItemSorting(LearningItemSortingType sortBy, SortingOrder order)
        {
            this.sortBy = sortBy;
            this.order = order;
        }
    }
}
