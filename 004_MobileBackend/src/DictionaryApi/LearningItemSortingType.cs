/*
 * Sets the field and the direction for sorting learning items.
 */
namespace MobileBackend.DictionaryApi
{
	public enum LearningItemSortingType
	{
		ALPHABETICALLY,
		ADDED_DATE,
		LEARNING_PROGRESS
	}

	public enum SortingOrder
	{
		ASCENDING,
		DESCENDING
	}
}
