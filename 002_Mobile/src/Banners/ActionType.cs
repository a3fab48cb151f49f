/*
 * Enumerates the two action kinds used with banners: book details and the feature list.
 */
namespace Mobile.Banners
{
    public enum ActionType
    {
        ShowBookDetails,
        ShowFeatureList
    }
}
