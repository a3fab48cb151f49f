/*
 * Contract for home-page items that offer practice and detail actions.
 */
namespace Mobile.Interface
{
    public interface IHomePageActions
    {
        void Practice();

        void Detail();
    }
}
